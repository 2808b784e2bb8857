/*
 * Shows the payment files stored in the Zahlungsverkehr table for the active account in a grid and
 * sets which toolbar buttons are enabled, based on the account type and the permitted business
 * transactions. From there the user can fetch the list from the bank, release all or only the
 * selected files with a new date, delete selected files at the institute, or remove entries from
 * the local list only. zeigeDaten rebuilds the grid and runs on load, on refresh and on account
 * change. Each row keeps its record ID as row data and a ZahlDatei with amount and date keyed by
 * that ID. The release and delete actions read these to fill the confirmation dialog before
 * queuing orders through clsGVs. The toolbar keys and the grid popup keys lead to the same action
 * methods.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;

using Mibelix.Banco.Controls;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Db;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Exe;
using Mibelix.Banco.Exe.Pages;

using clsAnzeige = Mibelix.Banco.Exe.clsAnzeige;
using clsGVs = Mibelix.Banco.Exe.clsGVs;

namespace Mibelix.Syleno.Exe.Pages
{
    /// <summary>
    /// this page shows it's `payment orders` - I know we mix pain and hbci terms ...
    /// </summary>
    public partial class pageZahlungsverkehr : MibelixPageBase
    {
        /// <summary>
        /// Column indexes that zeigeDaten writes each record field into, from the count of payments
        /// up to the file id (DateiId).
        /// </summary>
        private const int COL_ANZ = 0;
        private const int COL_TYP = 1;
        private const int COL_BET = 2;
        private const int COL_DAT = 3;
        private const int COL_NAM = 4;
        private const int COL_ERS = 5;
        private const int COL_INF = 6;
        private const int COL_DID = 7;
        
        public pageZahlungsverkehr()
            :base()
        {
            InitializeComponent();
            dock.Init(spDock, spHeader);

            // The second argument is the key that tbUnten_Click switches on; zeigeDaten and
            // grdDaten_GridClicked look up the same keys to enable or disable the buttons.
            tbUnten.Add("A_bruf"    , "abruf"   , "abruf"       , "Liste der Zahlungen vom Server abrufen");
            tbUnten.Add("Alle freigeben", "alle", "freigeben", "Alle Zahlungen freigeben");
            tbUnten.Add("Markierte freigeben", "mark", "markiertefreigeben", "Markierte Zahlungen freigeben");
            tbUnten.Add("_Löschen"   , "delete"  , "delete"      , "Markierte Zahlungen auf dem Server löschen");
            // The "zusatz" popup is not handled in tbUnten_Click; tbUnten_Popup builds its menu,
            // and tbUnten_PopupClick handles the items.
            tbUnten.AddPopup("_Mehr ...", "zusatz", "Klicken Sie hier für weitere Funktionen ...");
        } // ctor (domain child page)

        private void MibelixPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The grid is filled only when the page is loaded, not in the constructor.
            zeigeDaten();
        } // MibelixPage_Loaded

        /// <summary>
        /// is called by the system once in a while to give this class the
        /// chance to prevent page form closing
        /// </summary>
        /// <returns>true if page can close</returns>
        public override bool PageClosing()
        {
            // The page holds no pending edits, so closing is never blocked.
            return true;
        } // PageClosing

        /// <summary>
        /// refresh page when cchild page cchanges data
        /// </summary>
        public override void Aktualisiere()
        {
            zeigeDaten();
        } // Aktualisiere

        /// <summary>
        /// shows `are you sure: dialog and prints grid`
        /// </summary>
        public override void Drucken()
        {
            // Tells WähleDruckBereich whether any rows are selected.
            bool bDrucken = grdDaten.SelectedRows.Count > 0 ? true : false;
            DruckOptionen opt = clsDruck.WähleDruckBereich(DruckModus.Tabelle, bDrucken, grdDaten);
            // The user cancelled the print dialog, so nothing is printed.
            if (false == opt.Result) return;

            string[] titelZeile = new string[1] { "Zahlungsverkehrsdateien" };
            string[] Header = clsDruck.GetHeader();
            string[] Footer = clsDruck.GetFooter();
            string[] Optionen = new string[0];

            grdDaten.Druck(opt, Header, titelZeile, Footer, Optionen);
        } // Drucken

        /// <summary>
        /// reshow list when user account changes
        /// </summary>
        public override void KontoChanged()
        {
            zeigeDaten();
        } // KontoChanged

        public override void RefreshLayout()
        {
        } // RefreshLayout

        /// <summary>
        /// toolbar buttons pressed
        /// </summary>
        /// <param name="key">key of button pressed</param>
        private void tbUnten_Click(string key)
        {
            // Keys not listed here are ignored.
            switch (key)
            {
                case "abruf": Abruf(); break;
                case "alle": Alle(); break;
                case "mark": Markierte(); break;
                case "delete": Loeschen(); break;
            } // switch
        } // tbUnten_Click

        /// <summary>
        /// popup menu functions
        /// </summary>
        /// <param name="key">menu key to show for further specification</param>
        private void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            // The menu is rebuilt on every popup and has a single entry; its "print" key is
            // handled by tbUnten_PopupClick.
            MibelixContextMenu mnu = new MibelixContextMenu(clickEvent);
            mnu.AddMenu("Drucken", "print");
            tbUnten.SetContextMenu(mnu.GetContextMenu);
        } // tbUnten_Popup

        /// <summary>
        /// popup menu functions to main list
        /// </summary>
        /// <param name="key">menu key to show for further specification</param>
        private void tbUnten_PopupClick(string key)
        {
            switch (key)
            {
                case "print":
                    Drucken();
                    break;
            }
        }  // tbUnten_PopupClick

        /// <summary>
        /// grid clicked
        /// </summary>
        /// <param name="Row">grid row clicked</param>
        /// <param name="ID">id of grid element clicked</param>
        private void grdDaten_GridClicked(int Row, int ID)
        {
            // zeigeDaten disables delete and mark after every reload, so these two buttons become
            // available only once a row has been clicked.
            tbUnten.Button("delete").IsEnabled = true;
            tbUnten.Button("mark").IsEnabled = true;
        } // grdDaten_GridClicked

        /// <summary>
        /// show the data of payment orders left to send to institute
        /// </summary>
        private void zeigeDaten()
        {
            string sName;
            // With no accounts, only the fetch button is disabled; the title and the other buttons
            // keep their state until the record set is read.
            if (User.Konten.Count > 0)
            {
                KontoDaten kt = User.AktivKonto;
                if (null != kt)
                {
                    sName = kt.KontoName;
                    // The text is reset on every call because the EBICS branch below renames the
                    // button to "VEU (EBICS)".
                    tbUnten.Button("abruf").Text = "Abruf";
                    if (kt.KontoTyp == mibelixKontoTyp.Sparkonto)
                    {
                        tbTitel.Text = "";
                        tbUnten.Button("abruf").IsEnabled = false;
                    }
                    else if (kt.SecModus == HbSecModus.EBICSInitNoKeys)
                    {
                        tbTitel.Text = $"EBICS-Zugang. Bitte nutzen Sie 'VEU' um Aufträge zu verwalten";
                        tbUnten.Button("abruf").IsEnabled = true;
                        tbUnten.Button("abruf").Text = "VEU (EBICS)";
                    }
                    else
                    {
                        int HbciVersion = kt.HBCIVersion;
                        // HKBAZ is checked first and DKBAZ only as a fallback; IsSparkasseDK
                        // repeats this pair of checks to detect the DKBAZ-only case.
                        if(clsGVs.HbGVErlaubt("HKBAZ", false))
                        {
                            tbTitel.Text = "Abruf wird unterstützt";
                            tbUnten.Button("abruf").IsEnabled = true;
                        }
                        else if(clsGVs.HbGVErlaubt("DKBAZ", false))
                        {
                            // Sparkasse DK abrufen
                            tbTitel.Text = "Abruf wird unterstützt";
                            tbUnten.Button("abruf").IsEnabled = true;
                        }
                        else
                        {
                            tbTitel.Text = "Abruf von diesem Konto nicht unterstützt";
                            tbUnten.Button("abruf").IsEnabled = false;
                        }
                    }
                }
                else tbTitel.Text = "Abruf nicht möglich";
            }
            else
            {
                tbUnten.Button("abruf").IsEnabled = false;
            }

            int row = 0;
            // The query uses the integer AktivKontoId, so only the active account's files are
            // listed.
            RecordSet rs = new RecordSet("SELECT * FROM Zahlungsverkehr WHERE KontoID = " + User.AktivKontoId.ToString(), User.Db);
            // The grid is reset before filling, so rows from a previously shown account never
            // remain.
            grdDaten.Init(MibelixDataGrid.eModus.Zahlungsverkehr);
            grdDaten.Clear();
            grdDaten.Rows = 0;
            // The record set is read only when State() returns 1; otherwise the grid stays empty
            // and the buttons keep their previous state.
            if (rs.State() == 1)
            {
                // An empty result disables every action except fetch.
                if (rs.EOF)
                {
                    tbUnten.Button("delete").IsEnabled = false;
                    tbUnten.Button("alle").IsEnabled = false;
                    tbUnten.Button("mark").IsEnabled = false;
                }
                else
                {
                    // The record count overwrites the support message set above.
                    tbTitel.Text = rs.RecordCount.ToString() + " Zahlungen verfügbar";
                    while (!rs.EOF)
                    {
                        // The grid grows one row at a time before that row's cells are written.
                        grdDaten.Rows = row + 1;
                        int id = rs.GetLong("ID");
                        // The record ID stored here is what GetRowData returns and what
                        // SelectedRows yields, so the release and delete methods pass it on as the
                        // order ID.
                        grdDaten.SetRowData(row, id);
                        
                        grdDaten.SetText(row, COL_ANZ, rs.GetLong("Anzahl").ToString());
                        grdDaten.SetText(row, COL_TYP, rs.GetValue("GutLast"));
                        grdDaten.SetText(row, COL_BET, MibelixProcs.FormatBetragOut(rs.GetValue("Betrag")));
                        grdDaten.SetText(row, COL_DAT, rs.GetValue("AusführungsDatum")); //Ausführungsdatum == Wertstellungsdatum, nicht Ausführung!
                        grdDaten.SetText(row, COL_NAM, rs.GetValue("Einreichername"));
                        string sErstell = rs.GetValue("ErstellDatum");
                        // Cuts the creation date at its first colon when that colon sits past
                        // index 3. A colon at index 13 keeps the first 13 characters. A colon at
                        // index 0 to 3, or none (IndexOf gives -1), leaves the text unchanged.
                        if(sErstell.IndexOf(":") > 3)
                        {
                            sErstell = sErstell.Substring(0, sErstell.IndexOf(":"));
                        }
                        grdDaten.SetText(row, COL_ERS, sErstell);
                        grdDaten.SetText(row, COL_INF, rs.GetValue("ZusatzInfo"));
                        grdDaten.SetText(row, COL_DID, rs.GetValue("DateiId"));
                        // Parsed amount and date for this row, kept under the record ID so that
                        // Alle and GetSumme can total them without re-reading the table.
                        ZahlDatei zd = new ZahlDatei();
                        zd.Betrag = MibelixProcs.BetragWert(rs.GetValue("Betrag"));
                        zd.Datum = MibelixProcs.ConvHbci2Date(rs.GetValue("AusführungsDatum"));
                        grdDaten.SetRowDataAsObject(id, zd);
                        zd = null;
                        ++row;
                        rs.MoveNext();
                    }
                    // After a fill, only "release all" is enabled; delete and mark wait for a row
                    // click.
                    tbUnten.Button("delete").IsEnabled = false;
                    tbUnten.Button("alle").IsEnabled = true;
                    tbUnten.Button("mark").IsEnabled = false;
                }
            }
            grdDaten.SetItemSource(false);
        } // zeigeDaten
        
        /// <summary>
        /// Abruf - fetch tramsactions from BANK server
        /// </summary>
        private void Abruf()
        {
            // Without an active account the call does nothing.
            if (null != User.AktivKonto)
            {
                if (User.AktivKonto.SecModus == HbSecModus.EBICSInitNoKeys)
                {
                    EbicsVEU();
                }
                else
                {
                    // First adds an HKBAZ order, then runs CheckNeueAuftraege and
                    // HbAuftragNeu(true), then refreshes the displayed order count.
                    clsGVs.AddGV_HKBAZ();
                    clsGVs.CheckNeueAuftraege(false, false);
                    clsGVs.HbAuftragNeu(true);
                    clsAnzeige.ZeigeAnzahlAufträge();
                }
            }
        } // Abruf

        /// <summary>
        /// all available payment orders 
        /// </summary>
        private void Alle()
        {
            if (grdDaten.Rows > 0)
            {
                // Sums the amount over all rows. Datum ends as the date of the last row that has a
                // ZahlDatei, or stays the default DateTime if no row has one.
                double dSumme = 0;
                DateTime Datum = new DateTime();
                for(int i = 0; i < grdDaten.Rows; i++)
                {
                    int ID = grdDaten.GetRowData(i);
                    ZahlDatei zd = grdDaten.GetRowDataAsObject(ID) as ZahlDatei;
                    if (null != zd)
                    {
                        dSumme += zd.Betrag;
                        Datum = zd.Datum;
                    }
                }

                // The fourth argument false opens the dialog for release rather than deletion; the
                // last argument tells it whether the account is a DKBAZ-only one.
                frmZahlverkehrDatum df = new frmZahlverkehrDatum(grdDaten.Rows, dSumme, Datum, false, IsSparkasseDK /*Sparkassen-Direktkontakt*/);
                df.ShowDialog();
                if (df.Result)
                {
                    for (int i = 0; i < grdDaten.Rows; i++)
                    {
                        // Queues one HKZDF per row with the date chosen in the dialog. Its return
                        // value is ignored here, and HbAuftragNeu runs even if nothing was queued.
                        clsGVs.AddGV_HKZDF(grdDaten.GetRowData(i), df.DatumNeu);
                    }
                    clsGVs.HbAuftragNeu();
                }
            }
        } // Alle

        /// <summary>
        /// return amount for all selected payment orders
        /// </summary>
        /// <param name="Datum"></param>
        /// <returns></returns>
        private double GetSumme(ref DateTime Datum)
        {
            // Totals the amounts of the selected rows. Datum is overwritten with the date of each
            // selected row that has data, so the last one wins; it is left unchanged when none has
            // data.
            double rc = 0;
            for (int i = 0; i < grdDaten.SelectedRows.Count; i++)
            {
                int ID = grdDaten.SelectedRows[i];
                ZahlDatei zd = grdDaten.GetRowDataAsObject(ID) as ZahlDatei;
                if (null != zd)
                {
                    rc += zd.Betrag;
                    Datum = zd.Datum;
                }
            }
            return rc;
        } // GetSumme

        /// <summary>
        /// selected payment orders
        /// </summary>
        private void Markierte()
        {
            if (grdDaten.SelectedRows.Count > 0)
            {
                // The results of AddGV_HKZDF are ORed together, so HbAuftragNeu runs only when at
                // least one order was queued.
                bool AuftragGesendet = false;
                DateTime Datum = new DateTime(); 
                double dSumme = GetSumme(ref Datum);
                                
                frmZahlverkehrDatum df = new frmZahlverkehrDatum(grdDaten.SelectedRows.Count, dSumme, Datum, false, IsSparkasseDK /*Sparkassen-Direktkontakt*/);
                df.ShowDialog();
                if (df.Result)
                {
                    for (int i = 0; i < grdDaten.SelectedRows.Count; i++)
                    {
                        AuftragGesendet |= clsGVs.AddGV_HKZDF(grdDaten.SelectedRows[i], df.DatumNeu);
                    }
                    if (AuftragGesendet)
                    {
                        clsGVs.HbAuftragNeu();
                    }
                }
            }
        } // Markierte

        /// <summary>
        /// Loeschen auftrag from BANK
        /// </summary>
        private void Loeschen()
        {
            if (grdDaten.SelectedRows.Count > 0)
            {
                DateTime Datum = new DateTime();
                double dSumme = GetSumme(ref Datum);
                // Nothing happens unless the selected amounts total more than zero. This also
                // covers a selection with no ZahlDatei at all, whose total stays 0.
                if (dSumme > 0)
                {
                    // Nachfrage: tatsächlich löschen?
                    frmZahlverkehrDatum df = new frmZahlverkehrDatum(grdDaten.SelectedRows.Count, dSumme, Datum, true, false);
                    df.ShowDialog();
                    if(df.Result)
                    {
                        for (int i = 0; i < grdDaten.SelectedRows.Count; i++)
                        {
                            // Queues one HKZDL order per selected ID through LoescheZahlung.
                            LoescheZahlung(grdDaten.SelectedRows[i]);
                        }
                        clsGVs.HbAuftragNeu();
                    }
                    
                }
            }
        } // Loeschen

        /// <summary>
        /// Removes the selected entries from the local table only, without any order to the bank;
        /// it is reached only through the grid popup key "liste".
        /// </summary>
        private void ListeLoeschen()
        {
            if (grdDaten.SelectedRows.Count > 0)
            {
                MessageBoxResult mbr = MessageBox.Show("Möchten Sie diesen Listen-Eintrag löschen?", "Aus Liste löschen", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (mbr == MessageBoxResult.No)
                    return;

                for (int i = 0; i < grdDaten.SelectedRows.Count; i++)
                {
                    int id = grdDaten.SelectedRows[i];
                    User.Db.Execute("DELETE FROM Zahlungsverkehr WHERE ID = " + id.ToString());
                }
                // The grid is rebuilt from the table so the removed rows disappear and the buttons
                // are reset.
                zeigeDaten();
            }
        }  // ListeLoeschen

        private void LoescheZahlung(int ID)
        {
            clsGVs.AddGV_HKZDL(ID);
        } // LoescheZahlung

        /* Ereignisbehandlung für Dockmenüs */
        private void Dock_MenuClick(string ItemKey, string MenuKey)
        {
            // Dock menu keys that map to grid functions; other keys are ignored.
            if (MenuKey == "tabanpassen")
            {
                grdDaten.ZeigeOptions();
            }
            else if (MenuKey == "tabsuche")
            {
                grdDaten.Search();
            }
            else if (MenuKey == "tabexport")
            {
                grdDaten.ExportCSV(false);
            }
        } // Dock_MenuClick

        private void grdDaten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            MibelixContextMenu mnu = new MibelixContextMenu(clickEvent);
            // false requests the full menu, with every action entry enabled only while rows are
            // selected; this includes fetch, which itself needs no selection.
            zeigePopup(false, mnu);
            grdDaten.CtxMenu = mnu.GetContextMenu;
        } // grdDaten_Popup

        private void grdDaten_PopupClick(string key)
        {
            PopupClick(key);
        } // grdDaten_PopupClick

        private void zeigePopup(bool bMehr, MibelixContextMenu menu)
        {
            bool bAktiv;
            if (grdDaten.SelectedRows.Count > 0)
                bAktiv = true;
            else
                bAktiv = false;

            // With bMehr set, only the print entry is added.
            if (!bMehr)
            {

                menu.AddMenu("Abruf", "abruf", bAktiv);
                menu.AddSeparator();
                menu.AddMenu("Alle freigeben", "alle", bAktiv);
                menu.AddMenu("Markierte freigeben", "mark", bAktiv);
                menu.AddSeparator();
                menu.AddMenu("Datei beim Institut Löschen", "delete", bAktiv);
                menu.AddSeparator();
                menu.AddMenu("Eintrag nur aus Liste löschen", "liste", bAktiv);
                menu.AddSeparator();
            }

            // Printing stays enabled without a selection, because Drucken can print the whole
            // table.
            menu.AddMenu("Drucken", "drucken");
        } // zeigePopup

        private void PopupClick(string Key)
        {
            switch (Key)
            {
                case "abruf": Abruf(); break;
                case "alle": Alle(); break;
                case "drucken": Drucken(); break;
                case "mark": Markierte(); break;
                case "delete": Loeschen(); break;
                case "liste": ListeLoeschen(); break;
            }
        } // PopupClick

        /// <summary>
        /// True only when HKBAZ is not permitted but DKBAZ is, which matches the second branch of
        /// the fetch check in zeigeDaten.
        /// </summary>
        private bool IsSparkasseDK
        {
            get 
            { 
                if (!clsGVs.HbGVErlaubt("HKBAZ", false) && clsGVs.HbGVErlaubt("DKBAZ", false))
                    return true;
                else
                    return false;
            }
        } // IsSparkasseDK

        private void EbicsVEU()
        {
            if (null != User.AktivKonto)
            {
                // The VEU handling is delegated with the active account.
                clsEbics.EbicsVEU(User.AktivKonto);
            }
        } // EbicsVEU
    } // class pageZahlungsverkehr

    /// <summary>
    /// DateStamped Payment Order has double value
    /// </summary>
    class ZahlDatei
    {
        /// <summary>
        /// Filled once per row in zeigeDaten: Datum via ConvHbci2Date and Betrag via BetragWert;
        /// read back by Alle and GetSumme for the dialog totals.
        /// </summary>
        public DateTime Datum;  // Ausfuehrungsdatum
        public double Betrag;

        /// <summary>
        /// ctor
        /// </summary>
        public ZahlDatei()
        {

        }
    } // class ZahlDatei
} // namespace
