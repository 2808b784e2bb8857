/*
 * Dialog for editing the ribbon favourites and related menu options. The constructor receives
 * every available entry as a '|'-separated string, and ShowCurrent fills the favourites list from
 * the stored setting, puts the remaining entries in the available list and loads the checkboxes
 * and combo boxes. The add and remove buttons move items between the two lists, and the up and
 * down buttons reorder the favourites. OK writes everything back and sets Result to true; Cancel
 * closes with Result still false.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.DockControls
{
	/// <summary>
	/// Interaktionslogik für frmRibbonAnpassen.xaml
	/// </summary>
	public partial class frmRibbonAnpassen : Window
	{
		private string AllFavs = "";
		public bool Result = false;
		//=================================================
		public frmRibbonAnpassen(string allFavs)
		{
			InitializeComponent();
			AllFavs = allFavs;
			// AllFavs must be assigned before this call, since ShowCurrent splits it to build the
			// available list.
			ShowCurrent();
			this.Background = BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.Form1);
			lstFavoriten.Background = this.Background;
			lstVerfuegbar.Background = this.Background;
		}
		//=================================================
		private void ShowCurrent()
		{
			// verfügbare Elemente lesen
			string f1 = BralaLia.GetSetting(BralaLia.mibelixSettings.menuFavs);
			string[] favs = f1.Split('|');
			string[] alls = AllFavs.Split('|');
			foreach (string fav in favs)
			{
				string toDel = fav;
				// The stored short names are replaced by their display texts so they match entries
				// in the available list and are shown under those names.
				if (fav == "Konten") toDel = "Konten verwalten";
				else if (fav == "Benutzerwechsel") toDel = "Benutzer wechseln";
				lstFavoriten.Items.Add(toDel);
				for (int i = 0; i < alls.Length; i++)
				{ // Gleiche löschen
					if (toDel == alls[i])
					{
						// Matches are blanked rather than removed, which keeps the indexes valid;
						// blank entries, including empty parts from "a||b", are skipped below.
						alls[i] = "";
					}
				}
			}
			foreach(string all in alls)
			{
				if(!string.IsNullOrEmpty(all))
				{
					lstVerfuegbar.Items.Add(all);
				}
			}
			chkGrundfunktionen.IsChecked = BralaLia.Flag.MenuGrundfunktionen;
			chkShow.IsChecked = BralaLia.GetFlag(BralaLia.mibelixFlags.MenuFav_Open);
			if (BralaLia.GetFlag(BralaLia.mibelixFlags.Online))
				cboAbruf.SelectedIndex = 0;
			else
				cboAbruf.SelectedIndex = 1;
			chkMinimized.IsChecked = BralaLia.GetFlag(BralaLia.mibelixFlags.MenuMinimized);
			string size = BralaLia.GetSetting(BralaLia.mibelixSettings.menu_FontSize);
			int iSize;
			int.TryParse(size, out iSize);
			// Values that do not parse or fall outside 9..15 become 12, and the index is size
			// minus 9, so 12 selects index 3; btnOk_Click adds 9 back.
			if (iSize < 9 || iSize > 15) iSize = 12;
			cboFontSize.SelectedIndex = iSize - 9;
			chkMinimized.IsChecked = BralaLia.GetFlag(BralaLia.mibelixFlags.MenuMinimized);
		}
		//=================================================
		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			StringBuilder sb = new StringBuilder();
			foreach (string s in lstFavoriten.Items)
			{
				// The separator goes only between items, giving "A|B|C", the same format that
				// ShowCurrent splits.
				if (sb.Length > 0) sb.Append("|");
				sb.Append(s);
			}
			string liste = sb.ToString();
			BralaLia.Setting.MenuFavs = liste;
			BralaLia.Flag.MenuGrundfunktionen = (bool)chkGrundfunktionen.IsChecked;
			BralaLia.Flag.MenuAutoShow = (bool)chkShow.IsChecked;
			bool o = true;
			// Index 0 means online; any other selection stores offline.
			if (cboAbruf.SelectedIndex > 0) o = false;
			BralaLia.SetFlag(BralaLia.mibelixFlags.Online, o);
			BralaLia.Flag.MenuMinimized = (bool)chkMinimized.IsChecked;
			if (cboFontSize.SelectedIndex >= 0)
			{
				int size = cboFontSize.SelectedIndex + 9;
				BralaLia.SetSetting(BralaLia.mibelixSettings.menu_FontSize, size.ToString());
			}
			Result = true;
			Close();
		}
		//=================================================
		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
		//=================================================
		private void btnOben_Click(object sender, RoutedEventArgs e)
		{
			int i = lstFavoriten.SelectedIndex;
			// This also skips the first item, which cannot move up, and the case with no selection
			// (-1).
			if (i > 0)
			{
				object obj = lstFavoriten.SelectedItem;
				lstFavoriten.Items.RemoveAt(i);
				lstFavoriten.Items.Insert(i - 1, obj);
				// Reselecting the moved item lets repeated clicks keep moving it.
				lstFavoriten.SelectedItem = obj;
			}

		}
		//=================================================
		private void btnUnten_Click(object sender, RoutedEventArgs e)
		{
			int i = lstFavoriten.SelectedIndex;
			if (i >= 0 && i < lstFavoriten.Items.Count - 1)
			{
				object obj = lstFavoriten.SelectedItem;
				lstFavoriten.Items.RemoveAt(i);
				lstFavoriten.Items.Insert(i + 1, obj);
				lstFavoriten.SelectedItem = obj;
			}
		}
		//=================================================
		private void btnHinzu_Click(object sender, RoutedEventArgs e)
		{
			object o = lstVerfuegbar.SelectedItem;
			if (o != null)
			{
				int index = lstVerfuegbar.SelectedIndex;

				lstVerfuegbar.Items.RemoveAt(lstVerfuegbar.SelectedIndex);
				lstFavoriten.Items.Add(o);
				if (lstVerfuegbar.Items.Count > 0)
				{
					// Selection stays at the same position, or moves to the new last item; e.g.
					// removing index 4 of 5 leaves 4 items, so index 3 is selected.
					if (index < lstVerfuegbar.Items.Count)
					{
						lstVerfuegbar.SelectedIndex = index;
					}
					else
					{
						lstVerfuegbar.SelectedIndex = index - 1;
					}
				}
			}
		}
		//=================================================
		private void btnEntf_Click(object sender, RoutedEventArgs e)
		{
			object o = lstFavoriten.SelectedItem;
			if (o != null)
			{
				int index = lstFavoriten.SelectedIndex;
				lstFavoriten.Items.RemoveAt(lstFavoriten.SelectedIndex);
				// A removed favourite is appended to the end of the available list, not returned
				// to its earlier position.
				lstVerfuegbar.Items.Add(o);
				if (lstFavoriten.Items.Count > 0)
				{
					if (index < lstFavoriten.Items.Count)
					{
						lstFavoriten.SelectedIndex = index;
					}
					else
					{
						lstFavoriten.SelectedIndex = index - 1;
					}
				}
			}
		}
		//=================================================
	}
}
