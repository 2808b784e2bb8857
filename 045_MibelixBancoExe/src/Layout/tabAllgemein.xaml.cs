/*
 * Builds the layout choice page. ShowOptions lists each top-level *.ac10 file from the shared
 * layouts folder, sorted by its label, then adds EigenesLayout.ac10 from the current user's folder
 * if it is there, and preselects the entry whose key matches the saved setting. Choosing an entry
 * applies it through the serializer, recolors the preview blocks and shows either the customize
 * link or the template link. The template link copies the chosen template into the user folder as
 * EigenesLayout.ac10 and opens the EigenesLayout dialog. A confirmed dialog saves the own layout
 * as the setting, writes the colors and rebuilds the list.
 */
using Mibelix.Banco.Option;
using Mibelix.Banco.Wizard;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Exe.Layout
{
	/// <summary>
	/// Interaktionslogik für allgemein.xaml
	/// </summary>
	public partial class Allgemein : MibelixWizardPage {
		private List<RowData> mList = new List<RowData>();
		/// <summary>
		/// Set to true by ShowOptions once EigenesLayout.ac10 is found in the user folder; decides
		/// whether the template link asks before overwriting it.
		/// </summary>
		private bool mUserLayoutExists = false;
		/// <summary>
		/// Key (file name without extension) of the entry last chosen in cboLayout; both link
		/// handlers use it to choose the file to copy and to decide whether customizing is allowed.
		/// </summary>
		private string mLayout = "";

		public Allgemein()
		{
			InitializeComponent();
			mainMenu.Page = BralaLia.mibelixPages.allgemein;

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
		}

		private void ShowOptions()
		{
			//cboLayout
			cboLayout.Items.Clear();
			// Saved layout key, compared against each file key to preselect the matching entry.
			string s = BralaLia.Setting.Layout;

			//Alle vorhandenen Layouts
			string path = BralaLia.Paths.Layouts;
			// Directory.GetFiles throws if the folder does not exist, so the layouts folder must
			// be present.
			string[] files = Directory.GetFiles(path, "*.ac10");
			// Sized to the file count, so every slot is filled before the sort compares Name
			// values.
			clsLayout[] sort = new clsLayout[files.Length];
			int i = 0;

			foreach (string file in files)
			{
				string txt = Path.GetFileNameWithoutExtension(file);
				sort[i] = new clsLayout();
				sort[i].Layout = txt;
				// Only the label changes; the key stays "Standard", so it still matches the
				// setting and the file name.
				if (txt == "Standard") txt = "MIBELIX-BanCo Standard";
				sort[i].Name = txt;
				i += 1;
			}
			// Sorts by the label with culture-aware comparison, so "Standard" is placed under
			// "MIBELIX-BanCo Standard".
			Array.Sort(sort, delegate (clsLayout x, clsLayout y) { return x.Name.CompareTo(y.Name); });

			foreach (clsLayout layout in sort)
			{
				cboLayout.Items.Add(layout);

				if (layout.Layout == s)
				{
					cboLayout.SelectedItem = layout;
				}
			}

			//Das eigene Layout vorhanden
			path = BralaLia.Paths.CurUser;
			// The user's own layout comes after the sorted templates, so when it exists it is the
			// last entry.
			files = Directory.GetFiles(path, "*.ac10");

			foreach (string file  in files)
			{
				string txt = Path.GetFileNameWithoutExtension(file);
				// Any other .ac10 file in the user folder is ignored.
				if (txt == "EigenesLayout")
				{
					clsLayout layout = new clsLayout();
					layout.Layout = txt;
					layout.Name = txt;
					mUserLayoutExists = true;
					cboLayout.Items.Add(layout);
					if (txt == s)
					{
						cboLayout.SelectedItem = layout;
					}
				}
			}

			// Runs when no key is saved or the saved key matched no file. The setting becomes the
			// first sorted entry, but the combo box selection is not changed here. With an empty
			// list the setting stays as it was.
			if (String.IsNullOrEmpty(s) || cboLayout.SelectedIndex < 0)
			{
				if (cboLayout.Items.Count > 0)
				{
					clsLayout layout = cboLayout.Items[0] as clsLayout;
					BralaLia.Setting.Layout = layout.Layout;
				}
			}

			mainMenu.PreviewLayout = true;
		}
		
		private void CboLayout_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			clsLayout l = cboLayout.SelectedItem as clsLayout;
			if (l != null)
			{
				mLayout = l.Layout;
				// The new layout is applied first, so the colors read below for tbVor1 and tbVor2
				// come from the chosen layout.
				BralaLia.Serializer.SetLayout(l.Layout);
				mainMenu.PreviewLayout = true;
				header1.Page = BralaLia.mibelixPages.allgemein;
				tbVor1.Background = BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.farbeFunktion);
				tbVor2.Background = BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.farbeFunktion);
				tbVor1.Foreground = BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.farbeText);
				tbVor2.Foreground = BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.farbeText);

				//Anpassung nur bei eigenem Layout möglich
				if (mLayout == "EigenesLayout")
				{
					tbAnpassen.Visibility = Visibility.Visible;
					tbVorlage.Visibility = Visibility.Collapsed;
				}
				else
				{
					tbAnpassen.Visibility = Visibility.Collapsed;
					tbVorlage.Visibility = Visibility.Visible;
				}
			}
		}

		private void LnkAnpassen_Click(object sender, RoutedEventArgs e)
		{
			// Repeats the visibility rule, so the dialog opens only for the own layout.
			if (mLayout == "EigenesLayout")
			{
				ShowLayoutWizard();
			}
		}
		private void ShowLayoutWizard()
		{
			EigenesLayout dlg = new EigenesLayout();
			dlg.ShowDialog();

			// Checked after the modal dialog closes; on cancel nothing is saved and the list is
			// not rebuilt.
			if (dlg.Result)
			{
				//Eigenes Layout wurde bearbeitet, ist auf jeden Fall schon aktuell
				mLayout = "EigenesLayout";
				BralaLia.Setting.Layout = mLayout;
				BralaLia.Serializer.WriteColors(BralaLia.Paths.CurUser);

				//Layoutliste muss neu aufgebaut werden
				ShowOptions();
			}
		}

		private void LnkVorlage_Click(object sender, RoutedEventArgs e)
		{
			// Paths are joined by plain concatenation, so Paths.Layouts and Paths.CurUser must end
			// with a directory separator.
			if (mUserLayoutExists)
			{
				if (mLayout != "UserLayout")
				{
					//Warnung, dass die Änderungen im eigenen Layout gelöscht werden
					if (MessageBox.Show("Möchten Sie das bereits angepasste eigene Layout 'EigenesLayout' überschreiben?",
										"Überschreiben",
										MessageBoxButton.YesNo,
										MessageBoxImage.Question) == MessageBoxResult.Yes)
					{
						//Alte EigenesLayout.ac10 löschen
						File.Delete(BralaLia.Paths.CurUser + "EigenesLayout.ac10");

						//Gewählte Vorlage in EigenesLayout.ac10 umbenennen
						File.Copy(BralaLia.Paths.Layouts + mLayout + ".ac10",
								  BralaLia.Paths.CurUser + "EigenesLayout.ac10");

						//Als jetziges EigenesLayout setzen
						ShowLayoutWizard();
					}
				}
				else
				{
					ShowLayoutWizard();
				}
			}
			else
			{
				//Gewählte Vorlage in EigenesLayout.ac10 umbenennen
				File.Copy(BralaLia.Paths.Layouts + mLayout + ".ac10",
							BralaLia.Paths.CurUser + "EigenesLayout.ac10");

				//Als jetziges EigenesLayout setzen
				ShowLayoutWizard();
			}
		}
	}
	/// <summary>
	/// Combo box entry that pairs the file key (Layout) with its label (Name); ToString returns the
	/// label because the items are added as objects.
	/// </summary>
	class clsLayout
	{
		public string Name { get; set; }
		public string Layout { get; set; }

		public override string ToString()
		{
			return Name;
		}
	}
}
