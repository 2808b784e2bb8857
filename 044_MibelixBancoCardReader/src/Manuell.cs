/*
 * Wizard page for entering a card reader by hand: a hint across all three columns, then rows for
 * the driver path with a browse button, the port and the name, and a secure-PIN check box. OnLoad
 * prefills the driver from Global.gDriver. Plausi validates the input, builds a clsLeser, switches
 * Global.gProtokoll to CT-API and saves the reader through Global.WriteSerializer, whose result
 * decides whether the wizard may move on.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.CardReader
{
	/// <summary>
	/// Manuelle Einrichtung, wenn die Erkennung keinen Leser fand: CT-API-Treiber (DLL), Port und
	/// Name des Lesers werden von Hand angegeben und als Standardleser gespeichert.
	/// </summary>
	public class Manuell : MibelixWizardPage
	{
		private Grid grd = new Grid { Margin = new Thickness(10) };
		private TextBox txtTreiber = new TextBox();
		private TextBox txtPort = new TextBox { Text = "1", Width = 60, HorizontalAlignment = HorizontalAlignment.Left };
		private TextBox txtLeser = new TextBox();
		private CheckBox chkPIN = new CheckBox { Content = "Sichere PIN (Eingabe über die Tastatur des Kartenlesers)" };

		public Manuell()
		{
			// Row 0 holds the hint, rows 1 to 3 the fields and row 4 the check box; the columns
			// are label, stretching input and browse button.
			for (int i = 0; i < 5; i++) grd.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grd.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			grd.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			grd.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			TextBlock info = new TextBlock { Text = "Bitte geben Sie den Gerätetreiber (CT-API) Ihres Kartenlesers und den Anschluss an.", TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 10) };
			Grid.SetColumnSpan(info, 3);
			grd.Children.Add(info);
			Feld(1, "Treiber (DLL):", txtTreiber);
			Button btnSuche = new Button { Content = "...", Width = 30, Margin = new Thickness(4, 3, 0, 3) };
			btnSuche.Click += btnSuche_Click;
			Grid.SetRow(btnSuche, 1);
			Grid.SetColumn(btnSuche, 2);
			grd.Children.Add(btnSuche);
			Feld(2, "Port:", txtPort);
			Feld(3, "Bezeichnung:", txtLeser);
			Grid.SetRow(chkPIN, 4);
			Grid.SetColumn(chkPIN, 1);
			chkPIN.Margin = new Thickness(0, 6, 0, 0);
			grd.Children.Add(chkPIN);
			Content = grd;
		}

		/// <summary>
		/// Leaves the label in column 0 by default and puts the text box in column 1 of the same
		/// row.
		/// </summary>
		private void Feld(int zeile, string text, TextBox txt)
		{
			TextBlock tb = new TextBlock { Text = text, Margin = new Thickness(0, 3, 8, 3), VerticalAlignment = VerticalAlignment.Center };
			Grid.SetRow(tb, zeile);
			Grid.SetRow(txt, zeile);
			Grid.SetColumn(txt, 1);
			txt.Margin = new Thickness(0, 3, 0, 3);
			grd.Children.Add(tb);
			grd.Children.Add(txt);
		}

		public Grid GetGrid() { return grd; }

		public override bool OnLoad()
		{
			// Fills only an empty box, so a path typed or chosen earlier survives a return to this
			// page.
			if (txtTreiber.Text == "") txtTreiber.Text = Global.gDriver;
			return true;
		}

		public override bool Plausi()
		{
			// File.Exists is false for an empty path too, so a blank driver is rejected here.
			if (!File.Exists(txtTreiber.Text))
			{
				MessageBox.Show("Bitte wählen Sie die Treiber-Datei (CT-API) Ihres Kartenlesers aus.", "Kartenleser einrichten", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return false;
			}
			int port;
			// "0", "-1" or "abc" are rejected; there is no upper limit.
			if (!int.TryParse(txtPort.Text, out port) || port < 1)
			{
				MessageBox.Show("Bitte geben Sie den Anschluss (Port) des Kartenlesers an.", "Kartenleser einrichten", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return false;
			}
			clsLeser l = new clsLeser();
			l.Driver = txtTreiber.Text;
			l.Port = port.ToString();
			// A blank name falls back to the driver file name without extension, e.g.
			// C:\Treiber\leser.dll gives "leser".
			l.Reader = txtLeser.Text.Trim() != "" ? txtLeser.Text.Trim() : Path.GetFileNameWithoutExtension(txtTreiber.Text);
			l.isSecurePIN = chkPIN.IsChecked == true;
			l.IsHBCI = true;
			l.isStandard = true;
			// Must be set before WriteSerializer, which derives UsePCSC from gProtokoll; the
			// protocol stays CT-API even when saving fails.
			Global.gProtokoll = Global.eProtokoll.ctapi;
			return Global.WriteSerializer(l);
		}

		private void btnSuche_Click(object sender, RoutedEventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Title = "Treiber des Kartenlesers (CT-API)";
			dlg.Filter = "CT-API-Treiber (*.dll)|*.dll|Alle Dateien (*.*)|*.*";
			// Cancelling the dialog leaves the current text unchanged.
			if (dlg.ShowDialog() == true) txtTreiber.Text = dlg.FileName;
		}
	}
}
