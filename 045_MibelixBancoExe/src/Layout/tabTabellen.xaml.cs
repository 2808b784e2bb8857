using Mibelix.Banco.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Wizard;
using System;
using System.Windows.Controls;

namespace Mibelix.Banco.Exe.Layout
{
	/// <summary>
	/// Interaktionslogik für tabellen.xaml
	/// </summary>
	public partial class Tabellen : MibelixWizardPage {
		public Tabellen()
		{
			InitializeComponent();
			ShowOptions();
		}

		public Grid GetGrid()
		{
			return grd;
		}
		public override bool OnLoad()
		{
			return true;
		}
		public override bool Plausi()
		{
			return true;
		}
		public void SaveOptions()
		{
			// Mindesthöhe für Zeilen
			ComboBoxItem row = cboMinHeight.SelectedItem as ComboBoxItem;
			if (row != null)
			{
				string s = row.Content.ToString();
				// Only the first two characters are parsed, so an entry such as "24 px" gives 24.
				// A single-character entry is parsed whole.
				if (s.Length > 1) s = s.Substring(0, 2);
				int height = 0;
				// If parsing fails, height stays 0 and 0 is stored. ShowOptions later treats that
				// as out of range.
				Int32.TryParse(s, out height);
				BralaLia.Setting.RowMinHeight = height;
			}

			// Schriftgröße in der Tabelle
			row = null;
			row = cboGrid.SelectedItem as ComboBoxItem;
			if (row != null)
			{
				string s = row.Content.ToString();
				if (s.Length > 1) s = s.Substring(0, 2);
				int font = 0;
				Int32.TryParse(s, out font);
				BralaLia.Setting.GridFontSize = font;
			}
			// The grid font is applied right away, reading it back through CurUser.Option.Setting
			// rather than BralaLia.Setting.
			AldaTraSettings.SetGridFontSize(BralaLia.Serializer.CurUser.Option.Setting.GridFontSize);

			// Anzeige von linien in den Tabellen
			BralaLia.Setting.GridLines = cboLines.SelectedIndex;
		}

		private void ShowOptions()
		{
			// Mindesthöhe für Zeilen
			int height = BralaLia.Setting.RowMinHeight;
			// Heights outside 16 to 30 fall back to the automatic height, and then to 24 if that
			// is also out of range.
			if (height < 16 || height > 30)
			{
				height = BralaLia.Setting.RowMinHeightAuto;
				if (height < 16 || height > 30) height = 24;
			}
			for (int i = 0; i < cboMinHeight.Items.Count; i++)
			{
				ComboBoxItem row = cboMinHeight.Items[i] as ComboBoxItem;
				string s = row.Content.ToString();
				// An entry is matched only if its text equals the number exactly, so "24" matches
				// 24 but "24 px" does not, and then nothing is selected.
				if (height.ToString() == s)
				{
					cboMinHeight.SelectedIndex = i;
					break;
				}
			}

			// Schriftgröße in der Tabelle
			int font = BralaLia.Setting.GridFontSize;
			// Sizes outside 8 to 20 are shown as 12.
			if (font < 8 || font > 20)
			{
				font = 12;
			}
			for (int i = 0; i < cboGrid.Items.Count; i++)
			{
				ComboBoxItem row = cboGrid.Items[i] as ComboBoxItem;
				string s = row.Content.ToString();
				if (font.ToString() == s)
				{
					cboGrid.SelectedIndex = i;
					break;
				}
			}

			// Anzeige von linien in den Tabellen
			cboLines.SelectedIndex = BralaLia.Setting.GridLines;
		}
	}
}
