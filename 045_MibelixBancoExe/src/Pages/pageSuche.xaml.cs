/*
 * Searches the user's database tables for a text and lists each matching row in grdDaten, with
 * table, field, matched content, account, date, amount and Vwz. Suche chooses the tables,
 * SucheInTabelle walks the rows of each table, and AddRS applies the account rights and appends
 * the visible hits. A progress window with a cancel button sets mbCancel, and the loops check it
 * after each table and each row. Clicking a single result makes zeigeDetails load that row into
 * rsDetail and show its details in grdDetails. With no single selection, pZeigeDetailMarkierung
 * shows totals instead. Context-menu actions read mSelTable and rsDetail, so they act on the most
 * recently clicked row. Earlier search texts are kept in a static string shared by every instance
 * of the page.
 */
using Mibelix.Banco.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Mibelix.Banco.Exe.Pages
    {
    /// <summary>
    /// Interaction logic for pageSuche.xaml
    /// </summary>
    public partial class pageSuche : MibelixPageBase
        {
        /// <summary>
        /// Search history as entries that each end in '|', for example "Miete|Strom|"; because it
        /// is static, it outlives the page.
        /// </summary>
        static string SuchTexte = "";
        bool mbGefunden = false;
        bool mbCancel;
        int mSelID;
        string mSelTable;

        /// <summary>
        /// Record of the last clicked result. It is created when the page loads, reopened by
        /// zeigeDetails, read by the payment actions and closed on unload.
        /// </summary>
        Db.RecordSet rsDetail;
        MibelixProgress prog;
        /// <summary>
        /// Index of the amount column; it must match the column that AddRS writes the Betrag value
        /// into.
        /// </summary>
        const int COL_BET = 5;

        public pageSuche()
            {
            InitializeComponent();

            dock.Init(spDock);
            tbUnten.Add("_Ok", "ok");
            tbUnten.Add("_Drucken", "drucken", "druck");

            grdDaten.Init(MibelixGridBase.eModus.Details | MibelixGridBase.eModus.popUp | MibelixGridBase.eModus.popUpChg);
            grdDetails.Init(MibelixGridBase.eModus.details | MibelixGridBase.eModus.popUp);
            }

        private void MibelixPage_Loaded(object sender, RoutedEventArgs e)
            {
            rsDetail = new RecordSet();

            // Suchtexte laden
            if (SuchTexte != "")
                {
                String[] vt = SuchTexte.Split('|');
                foreach (String s in vt)
                    {
                    // Skips the empty piece after the trailing '|'.
                    if (s != "")
                        cboSuchText.Items.Add(s);
                    }
                }

            cboSuchText.Focus();
            }

        public override void Aktualisiere()
            {}

        public override bool PageClosing()
            {
            return true;
            }

        public override void Drucken()
            {
            // Tells the print dialog whether there is a selection to print.
            bool fUebergebe = (grdDaten.SelectedRows.Count > 0);
            DruckOptionen Dru = clsDruck.WähleDruckBereich(DruckModus.Normal, fUebergebe, grdDaten);
            if (Dru.Result)
                {
                String[] PageHeader = new String[] { "Suchergebnisse", cboSuchText.Text };
                String[] Header1 = clsDruck.GetHeader("Suchergebnisse für", "Suchtext:", cboSuchText.Text);
                String[] Footer = clsDruck.GetFooter();
                String[] Header2 = new String[0];

                grdDaten.Druck(Dru, Header1, PageHeader, Footer, Header2);
                }
            }

        public override void RefreshLayout()
            {}

        public override void KontoChanged()
            {}

        private void tbUnten_Click(string key)
            {
            switch (key)
                {
                case "ok":
                    clsPages.Zurueck();
                    break;

                case "drucken":
                    Drucken();
                    break;
                }
            }

        private void cmdSuche_Click(object sender, RoutedEventArgs e)
            {
            Suche();
            }

        // Callback für Popup-Menü
        public void PopupClick(string Key)
            {
            switch (Key)
                {
                case "editEmpf":
                    clsForms.ShowEmpfWindow(mSelID);
                    break;

                case "zahlEmpf":
                    ZahlungAnEmpf();
                    break;

                case "zahlUms":
                    ZahlungAusUms();
                    break;

                case "drucken":
                    Drucken();
                    break;
                }
            }

        private void Suche()
            {
            mbGefunden = false;

            // Search texts of fewer than 2 characters do nothing, and the previous results stay in
            // place.
            if (cboSuchText.Text.Length > 1)    // Mindestens 2 Zeichen
                {
                // This is a substring test. A text that forms the end of an earlier entry, for
                // example "te" after "Miete|", counts as already present and is not added again.
                if (!SuchTexte.Contains(cboSuchText.Text + "|"))
                    {
                    SuchTexte += cboSuchText.Text + "|";
                    cboSuchText.Items.Add(cboSuchText.Text);
                    }

                grdDaten.Init(MibelixGridBase.eModus.Details | MibelixGridBase.eModus.popUp | MibelixGridBase.eModus.popUpChg);
                grdDaten.Clear();

                // Reset before each run, so a cancel from the previous search does not stop this
                // one.
                mbCancel = false;
                prog = new MibelixProgress("Datenbank durchsuchen", "");
                prog.Cancel += new MibelixProgress.CancelEventHandler(prog_Cancel);
                prog.Show();

                grdDaten.Init(MibelixGridBase.eModus.Details | MibelixGridBase.eModus.popUp | MibelixGridBase.eModus.popUpChg);

                // GetTables returns the table names separated by '|'.
                String s = User.Db.GetTables();

                // Alle Tabellen?

                String[] vt = s.Split('|');
                int iZeige = vt.Length;
                // With fewer than 10 table names the search is aborted, and the progress window is
                // closed before returning.
                if (iZeige < 10)
                    {
                    BralaLia.MsgBox("Es wurden nur " + iZeige.ToString() + " Tabellen gefunden!", "Suche");
                    prog.Close();
                    prog = null;
                    return;
                    }
                // Index 0 means all tables. The listed configuration and account tables are
                // skipped, and progress is the table's position as a percentage; for example,
                // table 5 of 20 gives 25.
                if (cboSuche.SelectedIndex == 0)
                    {
                    for (int i = 1; i <= iZeige; i++)
                        {
                        String sTable = vt[i - 1];
                        switch (sTable)
                            {
                            case "Daten":
                                break;

                            case "Optionen":
                                break;

                            case "Benutzer":
                                break;

                            case "BankDaten":
                                break;

                            case "Konten":
                                break;

                            case "Protokolle":
                                break;

                            case "Auswertungen":
                                break;

                            default:
                                prog.Text = sTable + " durchsuchen";
                                prog.Progress = 100 * i / iZeige;

                                SucheInTabelle(sTable);
                                break;
                            }

                        if (mbCancel) break;
                        }
                    }
                else
                    {
                    // A single chosen table is searched by its displayed name; Sammelaufträge also
                    // pulls in its single items from SammelEinzel.
                    String sTable = cboSuche.Text;
                    prog.Text = sTable + " durchsuchen";
                    SucheInTabelle(sTable);
                    if (sTable == "Sammelaufträge")
                        {
                        sTable = "SammelEinzel";
                        SucheInTabelle(sTable);
                        }
                    }

                // Above 2000 hits the user is asked first, and answering No clears the results
                // without showing them.
                if (grdDaten.Rows > 2000)
                    {
                    if (MessageBox.Show("Es wurden " + grdDaten.Rows.ToString() + " Ergebnisse gefunden." + Environment.NewLine + "Eine Anzeige dieser vielen Suchergebnisse kann ggf. mehrere Minuten dauern." + Environment.NewLine + "Möchten Sie alle Ergebnisse anzeigen?", "Suchergebnisse", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                        {
                        grdDaten.Clear();
                        prog.Close();
                        prog = null;
                        return;
                        }
                    }

                if (grdDaten.Rows > 200)
                    {
                    prog.Text = "Es wurden " + grdDaten.Rows.ToString() + " Ergebnisse gefunden. Diese werden jetzt angezeigt. Dies kann einige Zeit dauern. Bitte warten Sie.";
                    prog.Progress = 100;
                    }
                // The rows are bound to the grid only after all tables have been searched. The
                // summary then shows the totals, because nothing is selected yet.
                grdDaten.SetItemSource(false);
                pZeigeDetailMarkierung();

                prog.Close();
                prog = null;
                }
            }

        private void SucheInTabelle(string sTable)
            {
            String sField = "";
            String sWert = "";

            RecordSet rs = new RecordSet();
            // The case-sensitivity checkbox is cast directly, so it needs a definite checked
            // state.
            bool fGross = (bool)chkCaseSensitiv.IsChecked;
            String sSuche = cboSuchText.Text;

            rs.Open("SELECT * FROM " + sTable, User.Db);
            // Rows are scanned only when State() reports 1. The record is closed either way.
            if (rs.State() == 1)
                {
                int iCount = 0;
                while (!rs.EOF)
                    {
                    // SearchRow reports whether the row contains the text and returns the matching
                    // field name and value through the ref parameters.
                    if (rs.SearchRow(sSuche, ref sField, ref sWert, fGross))
                        {
                        mbGefunden = true;
                        AddRS(sTable, rs, sField, sWert);
                        }
                    rs.MoveNext();
                    ++iCount;
                    // Every 100 rows the progress text shows the row count, for example "Umsätze
                    // durchsuchen .. 300".
                    if (iCount % 100 == 0) prog.Text = sTable + " durchsuchen .. " + iCount.ToString();
                    if (mbCancel) break;
                    }
                }
            rs.Close();
            }

        /// <summary>
        /// Rows with a KontoID above 0 are added only if the user has the showByCounting right for
        /// that account. Rows from Umsätze also need showUmsatz, so a refused hit is silently
        /// dropped. Rows with no account get an empty account column.
        /// </summary>
        private void AddRS(string sTable, RecordSet rs, string sFeld, string sInhalt)
            {
            string sKonto = "";

            // Zugriffsrechte ?
            int iKontoID = rs.GetLong("KontoID");
            if (iKontoID > 0)
                {
                if (BralaLia.Rechte.HasRight(Option.BralaLia.mibelixRights.showByCounting, iKontoID))
                    {
                    if (User.Konten.Exists(iKontoID))
                        {
                        sKonto = User.Konten.ItemByID(iKontoID).KontoName;
                        }
                    else
                        sKonto = "(Konto inaktiv)";
                    }
                else
                    return;     // Anzeige verweigert
                }

            if (sTable == "Umsätze")
                {
                if (!BralaLia.Rechte.HasRight(Option.BralaLia.mibelixRights.showUmsatz, iKontoID))
                    return;     // hier gilt aber gesondertes Anzeigerecht
                }

            String sDate;
            // The date falls back from Buchungsdatum to AusfDatum to Datum, whichever is first
            // non-empty, because the tables use different date columns.
            sDate = rs.GetValue("Buchungsdatum");
            if (sDate == "")
                {
                sDate = rs.GetValue("AusfDatum");
                if (sDate == "") sDate = rs.GetValue("Datum");
                }
            String sBet = rs.GetValue("Betrag");

            // Tabs in the matched content are replaced by spaces before the text goes into the
            // grid cell.
            sInhalt = sInhalt.Replace('\t', ' ');

            int iZeile = grdDaten.Rows;
            grdDaten.Rows += 1;
            grdDaten.SetText(iZeile, 0, sTable);
            grdDaten.SetText(iZeile, 1, sFeld);
            grdDaten.SetText(iZeile, 2, sInhalt);
            grdDaten.SetText(iZeile, 3, sKonto);
            grdDaten.SetText(iZeile, 4, sDate);
            grdDaten.SetText(iZeile, 5, sBet);
            grdDaten.SetText(iZeile, 6, rs.GetValue("Vwz"));
            // The row's record ID is attached so that a grid click can hand it to zeigeDetails.
            grdDaten.SetRowData(iZeile, rs.GetLong("ID"));
            }

        private void prog_Cancel()
            {
            mbCancel = true;
            }

        // Zeigt Details
        private void zeigeDetails(int Row, int ID)
            {
            // The previous detail record is closed before mSelTable and mSelID take the new row.
            if (rsDetail.State() == 1) rsDetail.Close();

            mSelTable = grdDaten.GetText(Row, "Tabelle");
            mSelID = ID;

            // Details appear only for exactly one selected row; otherwise the summary of the
            // selection replaces them.
            if (grdDaten.SelectedRows.Count == 1)
                {
                dock.Items[2].Title = "Details";

                rsDetail.Open("SELECT * FROM " + mSelTable + " WHERE ID = " + mSelID.ToString(), User.Db);

                switch (mSelTable)
                    {
                    case "Aufträge":
                        if (!rsDetail.EOF) clsGrid.GridFillAuftrDetails(grdDetails, rsDetail);
                        grdDetails.Visibility = System.Windows.Visibility.Visible;
                        break;

                    case "Umsätze":
                        if (!rsDetail.EOF) clsGrid.GridFillUmsDetails(grdDetails, rsDetail, false);
                        grdDetails.Visibility = System.Windows.Visibility.Visible;
                        break;

                    case "UmsZusatz":
                        String sBuchID = rsDetail.GetValue("BuchungsID");
                        if (sBuchID != "")
                            {
                            // An UmsZusatz hit shows the Umsätze row with the same BuchungsID,
                            // reopening rsDetail; single quotes are doubled for the SQL literal.
                            rsDetail.Open("SELECT * FROM Umsätze WHERE BuchungsID = '" + sBuchID.Replace("'", "''") + "'", User.Db);
                            if (rsDetail.State() == 1)
                                {
                                if (!rsDetail.EOF) clsGrid.GridFillUmsDetails(grdDetails, rsDetail, false);
                                grdDetails.Visibility = System.Windows.Visibility.Visible;
                                }
                            }
                        break;

                    case "Bestand":
                        if (!rsDetail.EOF) clsGrid.GridFillBestandDetails(grdDetails, rsDetail);
                        grdDetails.Visibility = System.Windows.Visibility.Visible;
                        break;

                    case "Sammelaufträge":
                    case "SammelEinzel":
                        if (mSelTable == "Sammelaufträge")
                            {
                            clsSammel.ZeigeEinzelDaten(grdDetails, mSelID, true, true, false);
                            }
                        else
                            {
                            // For a single item, mSelID becomes its parent's SammelID, and
                            // rsDetail is reopened on that Sammelaufträge row so the title can
                            // show the parent's name.
                            mSelID = rsDetail.GetLong("SammelID"); // Help-Rekord bezieht sich auf Einzel
                            clsSammel.ZeigeEinzelDaten(grdDetails, mSelID, true, true, false);
                            rsDetail.Open("SELECT * FROM Sammelaufträge WHERE ID = " + mSelID.ToString(), User.Db);
                            }
                        dock.Items[2].Title = "Details des Sammelauftrags " + rsDetail.GetValue("Name");
                        grdDetails.Visibility = System.Windows.Visibility.Visible;
                        break;

                    default:
                        // Tables without a detail view hide the details grid.
                        grdDetails.Visibility = System.Windows.Visibility.Hidden;
                        break;
                    }
                }
            else
                {
                // leere Grid anzeigen
                pZeigeDetailMarkierung();
                }
            }

        /// <summary>
        /// Totals the amount column, of the selected rows when any are selected and otherwise of
        /// all results. Positive amounts go to plussumme, and the magnitude of every other amount
        /// goes to minussumme; for example, 100 and -30 give plus 100, minus 30, sum 70. The detail
        /// grid is cleared and rebuilt on every call.
        /// </summary>
        public void pZeigeDetailMarkierung()
            {
            double betrag = 0.0;
            double plussumme = 0.0;
            double minussumme = 0.0;
            double summe = 0.0;

            bool fMarkiert = false;
            if (grdDaten.SelectedRows.Count > 0)
                {
                fMarkiert = true;
                }

            grdDetails.Init(MibelixGridBase.eModus.popUp | MibelixGridBase.eModus.details);
            grdDetails.Clear();
            grdDetails.Rows = 0;

            if (fMarkiert)
                {
                for (int i = 0; i < grdDaten.SelectedRowNumbers.Count; i++)
                    {
                    int iRow = grdDaten.SelectedRowNumbers[i];
                    String sBet = grdDaten.GetText(iRow, COL_BET);
                    // Empty or blank amount cells, such as those from tables without a Betrag
                    // column, are skipped.
                    if (!String.IsNullOrWhiteSpace(sBet))
                        {
                        betrag = MibelixProcs.BetragWert(sBet);
                        if (betrag > 0.0) plussumme += betrag;
                        else minussumme -= betrag;
                        summe += betrag;
                        }
                    }

                dock.Items[2].Title = "Summe der markierten Zeilen";
                clsGrid.AddGridRow(grdDetails, "Markierte Zeilen", grdDaten.SelectedRows.Count.ToString());
                }
            else
                {
                if (mbGefunden)
                    {
                    for (int i = 0; i < grdDaten.Rows; i++)
                        {
                        String sBet = grdDaten.GetText(i, COL_BET);
                        // On this path only null cells are skipped, so blank cells are passed to
                        // BetragWert.
                        if (sBet != null)
                            {
                            betrag = MibelixProcs.BetragWert(sBet);
                            if (betrag > 0.0) plussumme += betrag;
                            else minussumme -= betrag;
                            summe += betrag;
                            }
                        }

                    dock.Items[2].Title = "Summe aller Suchergebnisse";
                    clsGrid.AddGridRow(grdDetails, "Anzahl Suchergebnisse", grdDaten.Rows.ToString());
                    }
                else
                    {
                    clsGrid.AddGridRow(grdDetails, "Keine Suchergebnisse", "");
                    }
                }

            clsGrid.AddGridRow(grdDetails, "Summe der Zahlungen", MibelixProcs.FormatBetragOut(plussumme));
            clsGrid.AddGridRow(grdDetails, "Summe der Lastschriften", MibelixProcs.FormatBetragOut(minussumme));
            clsGrid.AddGridRow(grdDetails, "Summe der Beträge", MibelixProcs.FormatBetragOut(summe));

            grdDetails.SetItemSource(false);
            }

        /// <summary>
        /// Menu entries depend on the table of the last clicked row; Drucken is always offered.
        /// </summary>
        private void zeigePopup(MibelixContextMenu menu)
            {
            if (mSelTable != "")
                {
                switch (mSelTable)
                    {
                    case "Empfänger":
                        menu.AddMenu("Empfänger bearbeiten", "editEmpf");
                        menu.AddSeparator();
                        menu.AddMenu("Zahlung an Empfänger", "zahlEmpf");
                        menu.AddSeparator();
                        break;


                    case "Umsätze":
                        menu.AddMenu("Zahlung erstellen", "zahlUms");
                        menu.AddSeparator();
                        break;
                    }
                }
            menu.AddMenu("Drucken", "drucken");
            }

        private void ZahlungAnEmpf()
            {
            // Pays from the active account to the bank details stored in the clicked Empfänger
            // row.
            clsPages.ZahlungAusDaten(User.AktivKontoId, rsDetail.GetValue("KontoNummer"), rsDetail.GetValue("Bankleitzahl"), rsDetail.GetValue("Name"), "", "", 0, false);
            }

        private void ZahlungAusUms()
            {
            // Prefills a payment from the clicked Umsatz row, including its account, amount, Vwz
            // and category.
            clsPages.ZahlungAusDaten(rsDetail.GetLong("KontoID"), rsDetail.GetValue("KontoNummer"), rsDetail.GetValue("BLZ_Konto"), rsDetail.GetValue("Name"), rsDetail.GetValue("Betrag"), rsDetail.GetValue("Vwz"), rsDetail.GetLong("Kategorie"), false);
            }

        private void grdDaten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
            {
            // The menu is rebuilt on each popup, so its entries follow the current mSelTable.
            MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
            zeigePopup(menu);
            grdDaten.CtxMenu = menu.GetContextMenu;
            }

        private void grdDaten_PopupClick(string key)
            {
            PopupClick(key);
            }

        private void grdDaten_GridClicked(int Row, int ID)
            {
            zeigeDetails(Row, ID);
            }

        private void cboSuchText_KeyDown(object sender, KeyEventArgs e)
            {
            if (e.Key == Key.Return)
                {
                // Marking the key as handled keeps Return from reaching the combo box's default
                // handling.
                e.Handled = true;
                Suche();
                }
            }

        private void MibelixPageBase_Unloaded(object sender, RoutedEventArgs e)
            {
            // Releases the detail record that was opened during the page's lifetime.
            rsDetail.Close();
            rsDetail = null;
            }

        private void CboSuchText_SelectionChanged(object sender, SelectionChangedEventArgs e)
            {}

        private void Dock_MenuClick(string ItemKey, string MenuKey)
            {
            // Only the results dock item has menu entries: column options, search within the grid
            // and CSV export.
            if (ItemKey == "suchergebnisse")
                {
                if (MenuKey == "tabanpassen")
                    {
                    grdDaten.ZeigeOptions(true);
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
        }
    }
