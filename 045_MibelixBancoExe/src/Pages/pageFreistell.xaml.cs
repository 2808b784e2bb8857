/*
 * Keeps a list of entries, each with an institution, an amount, a note and an optional from/to
 * date. The list is shown in grdDaten and edited through text boxes and date pickers. In memory
 * the list lives in daten, and it is stored as one text value in the Daten table row with Typ 13:
 * entries are joined by tabs and fields by '~'. On load, zeigeDaten parses that value, or fills
 * the list from BankDaten when the query finds no row or its state is not 1; zeigeDatenInTabelle
 * then redraws the grid from daten. Save and Loesche rewrite the whole stored value through
 * SaveToDb after each change and refresh the sum shown in the dock item's title.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Grids;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe.Pages
{
    public partial class pageFreistell : MibelixPageBase
    {
        /// <summary>
        /// One list entry. Betrag stays as entered text and is parsed only to build the sum.
        /// VonDatum and BisDatum hold the strings from ConvDate2Hbci, or are empty.
        /// </summary>
        private class FreistellDaten
        {
            /// <summary>
            /// Links a grid row to its entry through the grid's row data. It is set to the entry's
            /// position in the stored string on load, or to daten.Count when Save appends an entry.
            /// </summary>
            public int ID;
            public string Institut;
            public string Betrag;
            public string Notiz;
            public string VonDatum;
            public string BisDatum;
        }

        /// <summary>
        /// Grid column indices. The grid order (bank, note, amount, from, to) differs from the
        /// stored field order (Institut, Betrag, Notiz, Von, Bis) used by SaveToDb and zeigeDaten.
        /// </summary>
        private const int COL_BNK   = 0;
        private const int COL_NOT   = 1;
        private const int COL_BET   = 2;
        private const int COL_VON   = 3;
        private const int COL_BIS   = 4;
        private const char TRENNZ   = '~';

        /// <summary>
        /// Set by a grid click, so the next Save overwrites the clicked entry instead of appending
        /// one; cleared again by Leeren and Loesche.
        /// </summary>
        private bool    mbEdit      = false;
        /// <summary>
        /// True once daten holds at least one entry; grid clicks fill the edit fields only while it
        /// is set.
        /// </summary>
        private bool    mbDaten     = false;
        List<FreistellDaten> daten  = new List<FreistellDaten>();

        //============================================================================

        public pageFreistell()
        {
            InitializeComponent();

            dock.Init(spDock);
            // The second argument is the key that tbDaten_Click and tbUnten_Click switch on.
            tbDaten.Add("_Speichern",       "save",     "speichern",    "Daten des Freistellungsauftrags speichern");
            tbDaten.Add("_Leeren",          "clear",    "leeren",       "Daten der Felder leeren");
            tbUnten.Add("_Löschen",         "delete",   "delete",       "Freistellungsauftrag löschen");
        }

        //============================================================================

        private void MibelixPage_Loaded(object sender, RoutedEventArgs e)
        {
            zeigeDaten();
        }

        //============================================================================

        public override bool PageClosing()
        {
            // Closing is always allowed. Each Save already writes to the database, so only input
            // that was never saved is dropped.
            return true;
        }

        //============================================================================

        public override void RefreshLayout()
        {
        }

        //============================================================================

        public override void Aktualisiere()
        {
        }

        //============================================================================

        public override void Drucken()
        {
            DruckOptionen opt = clsDruck.WähleDruckBereich(DruckModus.Tabelle);
            string[] titel = new string[] { "Freistellungsaufträge" };
            string[] header = clsDruck.GetHeaderNurTitel("Freistellungsaufträge");
            string[] footer = clsDruck.GetFooter();
            // An empty array, so no extra lines are printed after the table.
            string[] fuss = new string[0];

            grdDaten.Druck(opt, header, titel, footer, fuss);
        }

        //============================================================================

        public override void KontoChanged()
        {
        }

        //============================================================================

        private void tbDaten_Click(string key)
        {
            switch (key)
            {
                case "save":    Save();         break;
                case "clear":   Leeren();       break;
            }
        }

        //============================================================================

        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "delete":  Loesche();      break;
                case "print":   Drucken();      break;
            }
        }

        //============================================================================

        private void zeigeDaten()
        {
            string[] parts, subParts;
            double fSum = 0.0;
            int nr      = 0;

            try
            {
                // Reset before reloading; AddInstitut sets it again for each entry read or filled
                // in.
                mbDaten = false;

                daten.Clear();
                // Only the first row of type 13 is read; its Daten field carries the whole list.
                RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + 13, User.Db);
                if (rs.State() == 1)                    // komplett gelesen
                {
                    rs.MoveFirst();
                    // Filling from the banks happens only in memory; nothing is written until a
                    // save or delete calls SaveToDb.
                    if (rs.EOF)                         // wenn es keine Datensätze gibt, auffüllen mit den Banken
                    {
                        FillDefault();
                        foreach (FreistellDaten d in daten)
                            fSum += MibelixProcs.BetragWert(d.Betrag);
                    }
                    else
                    {
                        string s = rs.GetValue("Daten"); // ~ getrennt
                        // For example, "A~100~x~~\tB~50~~~\t" splits into three parts. The last
                        // part is empty because SaveToDb ends every entry with a tab.
                        parts = s.Split('\t');
                        for (int i = 0; i < parts.Length; i++)
                        {
                            subParts = parts[i].Split('~');
                            // The empty trailing part yields a single sub-part and is skipped
                            // here.
                            if (subParts.Length >= 4)
                            {
                                fSum += MibelixProcs.BetragWert(subParts[1]);
                                // Passing i as the ID renumbers entries by their stored position
                                // on every reload.
                                AddInstitut(i, subParts[0], subParts[1], subParts[2], subParts[3], subParts[4]);
                            }
                        }
                    }
                    rs.Close();
                }
                else
                    FillDefault();

                zeigeDatenInTabelle();

                MibelixDockItem item = dock.ItemByKey("freistell");
                if (item != null)
                {
                    // With amounts parsed as 100 and 50, the title shows "Summe: " plus
                    // Betrag2String(150).
                    item.TitleRight = "Summe: " + MibelixProcs.Betrag2String(fSum);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Freistell_zeigeDaten");
            }

        }

        //============================================================================

        private void zeigeDatenInTabelle()
        {
            int nr = 0;
            // The grid is reset and sized to daten.Count before SetRowData fills the rows by
            // index.
            grdDaten.Init(MibelixGridBase.eModus.Freistell);
            grdDaten.Clear();
            grdDaten.Rows = daten.Count;
            foreach (FreistellDaten d in daten)
            {
                SetRowData(nr, d);
                nr++;
            }
            grdDaten.SetItemSource(false);

        }
        //============================================================================

        private void AddInstitut(int nr, string sBank, string sBetrag, string sNotiz = "", string sVon = "", string sBis = "")
        {
            mbDaten = true;

            FreistellDaten d = new FreistellDaten();
            d.ID        = nr;
            d.Institut  = sBank;
            d.Betrag    = sBetrag;
            d.Notiz     = sNotiz;
            d.VonDatum  = sVon;
            d.BisDatum  = sBis;
            daten.Add(d);

        }

        //============================================================================

        private void Save()
        {
            string von = "", bis = "";
            FreistellDaten fDaten = null;

            if (mbEdit)
            {
                // Looks up the entry whose ID matches the current row's row data. If none matches,
                // fDaten stays null and nothing is saved.
                int id = grdDaten.GetRowData(grdDaten.Row);
                foreach (FreistellDaten d in daten)
                {
                    if (id == d.ID)
                    {
                        fDaten = d;
                        break;
                    }
                }
            }
            else
            {
                // A new entry is added to daten before its fields are filled, so SaveToDb below
                // already includes it.
                fDaten = new FreistellDaten();
                fDaten.ID = daten.Count;
                daten.Add(fDaten);
                mbDaten = true;
            }

            // A picker with no date gives an empty string, which SetRowData shows as a blank cell.
            if (dtpVon.SelectedDate.HasValue) von = MibelixProcs.ConvDate2Hbci(dtpVon.SelectedDate.Value);
            if (dtpBis.SelectedDate.HasValue) bis = MibelixProcs.ConvDate2Hbci(dtpBis.SelectedDate.Value);

            if (fDaten != null)
            {
                fDaten.Institut = txtInstitut.Text;
                fDaten.Betrag   = txtBetrag.Text;
                fDaten.Notiz    = txtNotiz.Text;
                fDaten.VonDatum = von;
                fDaten.BisDatum = bis;

                // Writes the whole list, then redraws the grid. IDs are not renumbered until the
                // next zeigeDaten.
                SaveToDb();
                zeigeDatenInTabelle();
            }
        }

        //============================================================================

        private void SetRowData(int row, FreistellDaten d)
        {
            grdDaten.SetText(row, COL_BNK, d.Institut);
            grdDaten.SetText(row, COL_BET, d.Betrag);
            grdDaten.SetText(row, COL_NOT, d.Notiz);
            // Stored dates are turned back into display text; empty ones stay blank instead of
            // being converted.
            if (string.IsNullOrWhiteSpace(d.VonDatum))
                grdDaten.SetText(row, COL_VON, "");
            else
                grdDaten.SetText(row, COL_VON, MibelixProcs.ConvHbci2DateString(d.VonDatum));
            if (string.IsNullOrWhiteSpace(d.BisDatum))
                grdDaten.SetText(row, COL_BIS, "");
            else
                grdDaten.SetText(row, COL_BIS, MibelixProcs.ConvHbci2DateString(d.BisDatum));
            // Stores the ID on the row, which Save, Loesche and the grid click use to find the
            // entry.
            grdDaten.SetRowData(row, d.ID);
        }

        //============================================================================

        private void Loesche()
        {
            int id;

            if (grdDaten.SelectedRows.Count > 0)
            {
                if (BralaLia.MsgBox("Möchten Sie die markierten Einträge löschen?", "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    // SelectedRows values are compared against entry IDs.
                    for (int i = 0; i < grdDaten.SelectedRows.Count; i++)
                    {
                        id = grdDaten.SelectedRows[i];
                        foreach (FreistellDaten d in daten)
                        {
                            if (d.ID == id)
                            {
                                // The break is required because continuing a foreach over daten
                                // after Remove would throw.
                                daten.Remove(d);
                                break;
                            }
                        }
                    }
                    SaveToDb();
                    // The reload renumbers IDs to the remaining entries' new positions.
                    zeigeDaten();
                    mbEdit = false;
                }
            }
        }

        //============================================================================

        private void Leeren()
        {
            txtBetrag.Text      = "";
            txtInstitut.Text    = "";
            txtNotiz.Text       = "";
            mbEdit              = false;
            // Clears the grid selection; together with mbEdit = false, the next Save appends a new
            // entry.
            grdDaten.Row        = -1;
        }

        //============================================================================

        private void SaveToDb()
        {
            StringBuilder sb = new StringBuilder();
            double fSum = 0.0;

            try
            {
                foreach (FreistellDaten d in daten)
                {
                    StringBuilder sb1 = new StringBuilder();
                    // Each entry becomes Institut~Betrag~Notiz~Von~Bis followed by a tab. For
                    // example, "A" with amount "100" and no note or dates gives "A~100~~~\t".
                    sb1.Append(d.Institut + '~');
                    sb1.Append(d.Betrag + '~');
                    sb1.Append(d.Notiz + '~');
                    sb1.Append(d.VonDatum + '~');
                    sb1.Append(d.BisDatum);
                    sb.Append(sb1.ToString() + '\t');
                    fSum += MibelixProcs.BetragWert(d.Betrag);
                }

                MibelixDockItem item = dock.ItemByKey("freistell");
                if (item != null)
                {
                    item.TitleRight = "Summe: " + MibelixProcs.Betrag2String(fSum);
                }

                RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + 13, User.Db);

                // With no type-13 row yet, a new row is created with the next free ID. Otherwise
                // the existing row's value is overwritten.
                if (rs.EOF)
                {
                    rs.AddNew();
                    rs.SetLong("Typ", 13);
                    rs.SetLong("ID", clsDb.FindLastID("Daten") + 1);
                }
                rs.SetValue("Daten", sb.ToString());
                rs.Update();
                rs.Close();
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message, "SaveToDB");
            }
        }

        //============================================================================

        private void FillDefault()
        {
            string sBank, sBetrag;

            int nr = 0;
            RecordSet rs = new RecordSet("SELECT * FROM BankDaten", User.Db);
            rs.MoveFirst();
            while (!rs.EOF)
            {
                sBank       = rs.GetValue("BankName");
                sBetrag     = rs.GetValue("FreistellBetrag");
                // One entry per bank in query order, with IDs 0, 1, 2 and so on; the note and
                // dates start empty.
                AddInstitut(nr, sBank, sBetrag, "", "", "");
                nr++;
                rs.MoveNext();
            }
        }

        //============================================================================

        private void grdDaten_GridClicked(int Row, int ID)
        {
            // Ignores clicks while the list is empty.
            if (mbDaten)
            {
                mbEdit              = true;
                txtInstitut.Text    = grdDaten.GetText(Row, COL_BNK);
                // The amount is reformatted through FormatBetragOut, the same formatting
                // TxtBetrag_LostFocus applies.
                txtBetrag.Text      = MibelixProcs.FormatBetragOut(grdDaten.GetText(Row, COL_BET));
                txtNotiz.Text       = grdDaten.GetText(Row, COL_NOT);
                string s            = grdDaten.GetText(Row, COL_VON);
                if (string.IsNullOrWhiteSpace(s))
                    dtpVon.SelectedDate = null;
                else
                {
                    // The displayed date is converted back to the stored string form and then to a
                    // DateTime.
                    DateTime d = MibelixProcs.ConvHbci2Date(MibelixProcs.ConvDateString2Hbci(s));
                    // Only years 2001 to 2998 are accepted; any other result clears the picker.
                    if (d.Year > 2000 && d.Year < 2999)
                    {
                        dtpVon.SelectedDate = d;
                    }
                    else
                        dtpVon.SelectedDate = null;
                }
                s = grdDaten.GetText(Row, COL_BIS);
                if (string.IsNullOrWhiteSpace(s))
                    dtpBis.SelectedDate = null;
                else
                {
                    // Same conversion and year check as for the from-date above.
                    DateTime d = MibelixProcs.ConvHbci2Date(MibelixProcs.ConvDateString2Hbci(s));
                    if (d.Year > 2000 && d.Year < 2999)
                    {
                        dtpBis.SelectedDate = d;
                    }
                    else
                        dtpBis.SelectedDate = null;
                }
            }
        }

        //============================================================================

        private void Dock_MenuClick(string ItemKey, string MenuKey)
        {
            // Menu keys arrive as strings; any other key is ignored.
            if (MenuKey == "tabanpassen")
                grdDaten.ZeigeOptions();
            else if (MenuKey == "tabsuche")
                grdDaten.Search();
            else if (MenuKey == "tabexport")
                grdDaten.ExportCSV();
        }

        //============================================================================

        private void TxtBetrag_LostFocus(object sender, RoutedEventArgs e)
        {
            // Normalizes the amount text when the field loses focus, so saved amounts share one
            // format.
            txtBetrag.Text = MibelixProcs.FormatBetragOut(txtBetrag.Text);
        }
    }
}
