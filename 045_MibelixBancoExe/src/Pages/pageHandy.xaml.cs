/*
 * Lets the user enter, edit and delete mobile top-up orders for the HBCI business transaction
 * "HKPPD" on a giro account, with existing orders listed in grdDaten. Picking an account checks
 * whether the transaction is allowed and then reads the providers from the stored bank parameters
 * into cboProvider. Picking a provider fills cboBetrag either with min/max bounds for a free
 * amount or with a fixed list, which also locks typing. On Ok, CheckOk validates the form and
 * OnlineAuftrag writes the row to the Aufträge table. Edit opens a fresh page whose mbEdit and
 * mEditID make that write update an existing row instead of inserting one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe.Classes;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Controls;
using Key = System.Windows.Input.Key;

namespace Mibelix.Banco.Exe.Pages
{
	public partial class pageHandy : MibelixPageBase
	{
		/// <summary>
		/// Set only by Edit; switches OnlineAuftrag from inserting to updating row mEditID, and
		/// makes Ok always navigate back.
		/// </summary>
		private bool mbEdit = false;
		/// <summary>
		/// True while the selected provider allows only fixed amounts; cboBetrag_PreviewKeyDown
		/// then swallows every key, so the amount can only be picked from the list.
		/// </summary>
		private bool mbLocked = false;
		/// <summary>
		/// Row ID of the order being edited; stays 0 for a new order.
		/// </summary>
		private int mEditID = 0;

		public pageHandy()
		{
			InitializeComponent();
			dock.Init(spDock);
			// The keys "ok" and "delete" are the strings tbUnten_Click compares against.
			tbUnten.Add("_Ok", "ok");
			tbUnten.Add("_Löschen", "delete");
			// The account combo lists giro accounts only.
			User.Konten.Anzeige(cboKonto, false, mibelixKontoTyp.GiroKonto);
		}

		//--------------------------------------------------------------------------------------------------------------
		#region Page-Routinen

		public override bool PageClosing()
		{
			return true;
		}

		private void MibelixPage_Loaded(object sender, RoutedEventArgs e)
		{
			zeigeDaten();
		}

		#endregion

		public override void Aktualisiere()
		{
		    
		}

		public override void Drucken()
		{
			DruckOptionen b = clsDruck.WähleDruckBereich(DruckModus.DruckGrid, null, null);
		}

		/// <summary>
		/// If the combo shows an account other than the active one, the active one is reselected,
		/// which raises cboKonto_SelectionChanged and reloads the providers.
		/// </summary>
		public override void KontoChanged()
		{
			//Konto per Vorbelegung gesetzt ?
			if(cboKonto.SelectedItem is KontoDaten k)
				if(k.KontoID != User.AktivKontoId)
					//Std-Konto aktivieren :
					foreach(KontoDaten k2 in cboKonto.Items)
						if (k2 != null)
							if(k2.KontoID == User.AktivKontoId)
							{
								cboKonto.SelectedItem = k2;
								break;
							}
			zeigeDaten();
		}

		public override void RefreshLayout()
		{
		    
		}

		private void tbUnten_Click(string key)
		{
			if (key == "ok")
            {
				if (CheckOk())
				{
					// The order is written before any navigation; for a new order the page stays
					// open only when clsGVs.HbAuftragNeu() returns true.
					OnlineAuftrag();
					if (mbEdit) clsPages.Zurueck();
					else if (!clsGVs.HbAuftragNeu()) clsPages.Zurueck();
				}
            }
			else if (key == "delete")
				Loeschen();
		}

        private void cboKonto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
			if (!(cboKonto.SelectedItem is KontoDaten k)) return;
			User.SetzeAktivesKonto(k.KontoID);
            // Both combos are cleared and disabled first, so they stay empty and disabled unless
            // LadeBPD finds providers.
            cboProvider.Items.Clear();
            cboBetrag.Items.Clear();
            cboProvider.IsEnabled = false;
            cboBetrag.IsEnabled = false;
            //Prüfen, ob GV "HKPPD" vom Konto/Bank unterstützt wird :
			if (clsGVs.HbGVErlaubt("HKPPD", false, 0)) LadeBPD();
			else
            {
                //GV wird nicht unterstützt : Hbci-Ok-Button sperren
                tbUnten.Button("ok").IsEnabled = false;
                tbHinweis.Text = "Handy-Aufladung wird von diesem Konto (über HBCI/FinTS) nicht unterstützt";
            }
            zeigeDaten();
        }

		private void LadeBPD()
		{
			MibelixBPD bpd = new MibelixBPD();
			if (!(User.AktivKonto is KontoDaten k)) return;
			// Bank parameters are looked up by the account's bank code and HBCI version.
			bpd.Load(k.BLZ_Bank, k.HBCIVersion, Global.PathAppData, false, true);
            string bpd17 = bpd.GetValue("HIPPDS", Elements.Hbci);
            // An empty value means no HIPPDS parameters are stored for this bank, so Ok stays
            // disabled.
            if (bpd17 == "")
            {
                tbUnten.Button("ok").IsEnabled = false;
                tbHinweis.Text = "Keine Bankparameter gefunden. Bitte rufen Sie Ihr Konto ab, um Bankparameter zu erhalten.";
                return;
            }
            tbUnten.Button("ok").IsEnabled = true;
            // The value is split on ':' and read in groups of seven: field 0 provider code, 1
            // name, 3 "J" for a free amount, 4 and 5 min and max, 6 allowed amounts; e.g. the
            // second provider starts at i = 7, with its name in s1[8]. The field count must be a
            // multiple of seven, or the last group indexes past the array.
            string[] s1 = bpd17.Split(':');
            for (int i = 0; i < s1.Length; i += 7)
            {
                cProvider p = new cProvider();
                if (s1[i + 3] == "J")	//Freie Betragswahl
                {
                    p.FreieBetragswahl = true;
                    p.MinBetrag = s1[i + 4];
                    p.MaxBetrag = s1[i + 5];
                }
                else
                {
                    p.FreieBetragswahl = false;
                    p.ErlaubteBetraege = s1[i + 6];
                }
                p.Name = s1[i + 1];
                p.Provider = s1[i];
                cboProvider.Items.Add(p);
                p = null;
            }
            if (cboProvider.Items.Count > 0)
            {
                cboProvider.IsEnabled = true;
                cboBetrag.IsEnabled = true;
                // Selecting index 0 raises cboProvider_SelectionChanged, which fills the amount
                // list for the first provider.
                cboProvider.SelectedIndex = 0;
            }
		}

		private void OnlineAuftrag()
        {
            try
            {
                RecordSet rs = new RecordSet();
	            if (mbEdit)
	            {
		            rs.Open("SELECT * FROM Aufträge WHERE ID = " + mEditID, User.Db);
	            }
	            else
	            {
		            // ID = 0 opens an empty recordset to append to; the new ID is the highest
		            // existing ID plus one.
		            rs.Open("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
		            rs.AddNew();
		            rs.SetLong("ID", clsDb.FindLastID("Aufträge") + 1);
	            }
	            // Without a selected provider this returns before Update, so nothing is stored.
	            if (!(cboProvider.SelectedItem is cProvider p)) return;
	            clsGVs.SetAuftrBaseData(rs, "HKPPD", User.AktivKontoId);
                rs.SetValue("EmpfKonto", txtHandy.Text);
                // The provider code is kept in the EmpfBLZ column and the phone number in
                // EmpfKonto; zeigeAuftrag reads them back the same way to reselect the provider.
                rs.SetValue("EmpfBLZ", p.Provider);
                rs.SetValue("Name", "");
                rs.SetValue("Betrag", cboBetrag.Text);
                rs.SetValue("Währung", User.AktivKonto.KontoWährung);
                rs.SetValue("Vwz", "");
                rs.SetValue("Notiz", txtNotiz.Text);
                rs.Update();
            }
            catch(Exception g)
            {
                // Errors are only shown; the caller still navigates, since this method returns no
                // status.
                MessageBox.Show(g.Message, "OnlineAuftrag");
            }
		}		

		private bool CheckOk()
        {
			//Hinweis: die Checks für cboProvider und cboBetrag sind überflüssig, da die Buttons
			//ggf. gar nicht erst freigeschaltet werden

			txtHandy.Text = txtHandy.Text.Trim();
			// "01701234567" passes; "1701234567" fails on the leading zero and "0170123" on
			// length.
			if (txtHandy.Text.Length < 10 || !txtHandy.Text.StartsWith("0") || !MibelixProcs.IsNumeric(txtHandy.Text))
			{
				BralaLia.MsgBox("Bitte geben Sie eine gültige Handy-Nummer ein (Format '01701234567')");
				txtHandy.Focus();
				return false;
			}
			if (cboProvider.SelectedItem is cProvider p && p.FreieBetragswahl)
			{
				// Only free amounts are checked, inclusively against the bounds: with min "5,00"
				// and max "50,00", 4,99 is rejected and 5,00 accepted.
				cboBetrag.Text = MibelixProcs.FormatBetrag(cboBetrag.Text);
				if (MibelixProcs.BetragWert(cboBetrag.Text) < MibelixProcs.BetragWert(p.MinBetrag) || MibelixProcs.BetragWert(cboBetrag.Text) > MibelixProcs.BetragWert(p.MaxBetrag))
				{
					BralaLia.MsgBox("Bitte geben Sie einen Betrag zwischen " + MibelixProcs.Betrag2String(MibelixProcs.BetragWert(p.MinBetrag))
					      + " und " + MibelixProcs.Betrag2String(MibelixProcs.BetragWert(p.MaxBetrag)) + " ein.");
					cboBetrag.Focus();
					return false;
				}
			}
			return true;
		}

		private void txtHandy_KeyPress(int KeyAscii)
		{
			//Nur Ziffern
			if (KeyAscii == 8) { }
			else if (KeyAscii < 48 | KeyAscii > 57) KeyAscii = 0;
		}

		//Aufruf von aussen, um Änderung eines Handy-Auftrags hier anzuzeigen
		public static void Edit(int ID)
		{
			RecordSet rs = new RecordSet();
			if (clsDb.sucheAuftrag(ID, rs))
			{
				pageHandy p = new pageHandy();
                clsPages.NavigateToPage(p);
				// The edit state is set on the new instance before zeigeAuftrag; the provider is
				// reselected only if cboProvider already holds the stored code.
				p.mbEdit = true;
				p.mEditID = ID;
				p.zeigeAuftrag(rs);
				p.tbUnten.Button("ok").Text = "_Ändern";
				rs.Close();
			}
		}

        private void zeigeDaten()
        {
			RecordSet rs = new RecordSet();
            // Fills the grid with orders of type Handy only.
            clsGridAuftrag.GridFillAuftr(grdDaten, ref rs, true, false, clsGridAuftrag.AuftragsTyp.Handy);
			rs.Close();
        }

		private void Loeschen()
		{
			int nr = grdDaten.SelectedRows.Count;
			if (nr > 0)
			{
				if (BralaLia.MsgBox("Möchten Sie die " + nr + " markierten Einträge löschen?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
				{
					for (int i = 0; i < nr; ++i)
					{
						// Each selected row entry is used directly as the order ID in the DELETE.
						int iD = grdDaten.SelectedRows[i];
						User.Db.Execute("DELETE FROM Aufträge WHERE ID = " + iD);
					}
					zeigeDaten();
				}
			}
		}

		private void cboBetrag_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// When locked, even Tab and Backspace are swallowed.
			if (mbLocked) e.Handled = true;
			else
			{
				if (e.Key == Key.Tab || e.Key == Key.Delete || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Back) { }	//Tab|Delete|Links|Rechts|Backspace
				else switch (e.Key)
				{
					case Key.OemComma:
					case Key.Decimal:
						// Only one comma may be entered as decimal separator.
						if (cboBetrag.Text.Contains(",")) e.Handled = true;		//Komma darf nicht doppelt eingegeben werden
						break;
					case Key.OemPeriod:			//Punkt als Dezimaltrenner zulassen
						// A period becomes a comma inserted at the caret: "125" with the caret at
						// 2 gives "12,5" with the caret at 3; the period itself is always
						// swallowed.
						if (!cboBetrag.Text.Contains(","))
						{
							MibelixTextBox txtBox = (MibelixTextBox)cboBetrag.Template.FindName("PART_EditableTextBox", cboBetrag);
							int l_i = txtBox.SelectionStart;
							if (l_i == 0) cboBetrag.Text = "," + cboBetrag.Text;
							else if (l_i == cboBetrag.Text.Length) cboBetrag.Text += ",";
							else cboBetrag.Text = cboBetrag.Text.Substring(0, l_i) + "," + cboBetrag.Text.Substring(l_i);
							txtBox.SelectionStart = l_i + 1;
						}
						e.Handled = true;
						break;
					default:
						// Any other key passes only if it is a digit on the main row or the
						// numpad.
						if ((e.Key < Key.D0 || e.Key > Key.D9) && (e.Key < Key.NumPad0 || e.Key > Key.NumPad9)) e.Handled = true;	
						break;
				}
			}
		}
		
		private void cboProvider_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (!(cboProvider.SelectedItem is cProvider p)) return;
			cboBetrag.Items.Clear();
			if (p.FreieBetragswahl)
			{
				tbHinweis.Text = "Bitte geben Sie einen Betrag zwischen " + p.MinBetrag + " und " + p.MaxBetrag + " ein.";
				// For a free amount the bounds are offered as suggestions and typing stays
				// allowed.
				cboBetrag.Items.Add(p.MinBetrag);
				cboBetrag.Items.Add(p.MaxBetrag);
				mbLocked = false;
			}
			else
			{
				// The fixed amounts are loaded whenever the list is not empty, including a single
				// allowed amount.
				if (!string.IsNullOrEmpty(p.ErlaubteBetraege))
				{
					mbLocked = true;
					// Fixed amounts are separated by ';' and the first one is preselected; if the
					// list is empty, mbLocked and the hint keep their previous values.
					string[] s = p.ErlaubteBetraege.Split(';');
					for (int i = 0; i < s.Length; ++i)
					{
						cboBetrag.Items.Add(MibelixProcs.FormatBetrag(s[i]));
					}
					cboBetrag.SelectedIndex = 0;
					tbHinweis.Text = "Bitte wählen Sie einen Betrag aus.";
				}
			}
		}

		//--------------------------------------------------------------------------------------------------------------------
		//Grid-Clicked
		private void grdDaten_GridClicked(int Row, int ID)
		{
			//Prüfen, ob mehrere Zeilen ausgewählt wurden :
			long l_i = grdDaten.SelectedRows.Count;
			// Delete is enabled when the first selected ID is nonzero; a single selection loads
			// that order only into an empty form, so typed input is not overwritten.
			if (l_i > 0)
			{
				ID = grdDaten.SelectedRows[0];
				if (ID != 0)
				{
					tbUnten.Button("delete").IsEnabled = true;		//Button: Löschen
					if (l_i == 1)
                    {
						if (txtHandy.Text == "")
						{
							RecordSet rs = new RecordSet();
							if(clsDb.sucheAuftrag(ID, rs))
							{
								zeigeAuftrag(rs);
								rs.Close();
							}
                        }
					}
				}
				else tbUnten.Button("delete").IsEnabled = false;
			}
			else tbUnten.Button("delete").IsEnabled = false;
		}

		private void zeigeAuftrag(RecordSet rs)
		{
			txtHandy.Text = rs.GetValue("EmpfKonto");
			cboBetrag.Text = rs.GetValue("Betrag");
			txtNotiz.Text = rs.GetValue("Notiz");
			string empfBLZ = rs.GetValue("EmpfBLZ");
			//Provider suchen, falls er in der Liste vorhanden ist ..
			for (int i = 0; i < cboProvider.Items.Count; ++i)
			{
				if (!(cboProvider.Items[i] is cProvider p)) continue;
				if (empfBLZ != p.Provider) continue;
				// The amount is set again because selecting the provider rebuilds the amount list
				// and, for fixed amounts, selects its first entry, replacing the stored amount.
				cboProvider.SelectedIndex = i;
				cboBetrag.Text = rs.GetValue("Betrag");
				return;
			}
		}

        private void Dock_MenuClick(string ItemKey, string MenuKey)
        {
			// The dock menu keys open column options, grid search or a CSV export.
			if (MenuKey == "tabanpassen")
			{
				grdDaten.ZeigeOptions(true, 0);
			}
			else if (MenuKey == "tabsuche")
			{
				grdDaten.Search();
			}
			else if (MenuKey == "tabexport")
			{
				grdDaten.ExportCSV(false);
			}
        }
	}

	/// <summary>
	/// One provider read from the HIPPDS parameters; amounts stay strings as read, and ToString
	/// returns Name so the combo shows the provider's name.
	/// </summary>
	class cProvider
    {
		public string Provider;
		public string MinBetrag;
		public string MaxBetrag;
		public string Name;
		public bool FreieBetragswahl;
		public string ErlaubteBetraege;

		public override string ToString()
        {
			return Name;
        }
    }
}
