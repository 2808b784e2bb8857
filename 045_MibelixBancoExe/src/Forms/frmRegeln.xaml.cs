/*
 * Shows the stored rules in a grid and lets the user create, edit, delete, reorder, apply, import,
 * export and restore them. zeigeRegeln rebuilds the grid from the Regeln table, using the type
 * combo, the account filter mKontoID and the search text mSuchText. Toolbar buttons, toolbar
 * popups and the grid's context menu all hand string keys to one of two switch dispatchers, which
 * call the action methods. Most actions that change rules call CheckSort, which renumbers Nr
 * consecutively in Stand, Nr order. They then call zeigeRegeln, which sets mbKeineRegeln; the
 * Loaded handler and the context menu read that flag.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Parser;
using MibelixUmsatz = Mibelix.Banco.Parser.MibelixUmsatz;
using Mibelix.Banco.Procs;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaktionslogik für frmRegeln.xaml
    /// </summary>
    public partial class frmRegeln : MibelixFormBase
    {
        /// <summary>
        /// Holds one grid row's pending renumbering while DoSort runs: the grid row index, the new
        /// Nr, the Nr currently shown and the rule ID taken from the row data.
        /// </summary>
        private class RegelSort
        {
            public int Row;
            public int Nr;
            public int NrAlt;
            public int ID;
        }


       /// <summary>
       /// Grid column positions for number, account, rule text, action and origin; zeigeRegeln
       /// writes the same positions as the literal indexes 0 to 4.
       /// </summary>
       private const int COL_NR = 0;
       private const int COL_KTO = 1;
       private const int COL_REG = 2;
       private const int COL_ZUW = 3;
       private const int COL_URS = 4;


        /// <summary>
        /// Anwenden sets this to true just before hiding the form; the toolbar's cancel key sets it
        /// to false before closing.
        /// </summary>
        public bool ReShow = false;

        /// <summary>
        /// Account filter for the list and the preset account handed to frmRegelEdit; 0 means no
        /// account filter, and cboKonto_SelectionChanged never stores a negative value.
        /// </summary>
        private int mKontoID = 0;
        /// <summary>
        /// Set by zeigeRegeln when its filtered query returns no rows at all, before the search
        /// text is applied; it disables Ändern and Löschen in the context menu and lets the Loaded
        /// handler offer the default rules.
        /// </summary>
        private bool mbKeineRegeln = false;
        /// <summary>
        /// Search text that zeigeRegeln applies only when it is longer than two characters; it is
        /// compared case-insensitively with the rule text and the action text.
        /// </summary>
        private string mSuchText = "";
        private bool mRefreshUms = false;

        /// <summary>
        /// Builds the lower toolbar. The keys "kat_neu" and "zusatz" open popups built in
        /// tbUnten_Popup; the other keys go straight to tbUnten_Click.
        /// </summary>
        public frmRegeln()
        {

            Log.Add("frmRegeln Start");
            InitializeComponent();

            tbUnten.AddPopup( "Neu", "kat_neu");
            tbUnten.Add("_Ändern", "edit");
            tbUnten.Add("_Löschen", "delete");
            tbUnten.AddPopup("_Mehr ...", "zusatz"); 
            tbUnten.Add("_Schließen", "cancel");


            Log.Add("frmRegeln Konstuktor fertig");

        }



        #region überschriebene Methoden

        /// <summary>
        /// Dispatches toolbar keys. Keys that start with "neu" carry the rule type as a number
        /// after the three-letter prefix.
        /// </summary>
        private void tbUnten_Click(string key)
        {
            switch (key)
            {

                case "edit":
                    Edit();
                    break;

                case "delete":
                    Loesche();

                    break;

                case "anwenden":
                    Anwenden(false);
                    break;

                case "anwAlle":
                    Anwenden(true);
                    break;

                case "import":
                    Import();
                    break;

                case "export":
                    clsRegeln.ExportRegeln();
                    break;

                case "standard":
                    Standard();
                    break;

                case "cancel":
                    ReShow = false;
                    Close();
                    break;

                default:
                    // For example, "neu3" gives Substring(3) = "3" and calls Neu(3).
                    if (key.StartsWith("neu"))
                        Neu(key.Substring(3).StringToInt());
                    break;

            }

        }

        /// <summary>
        /// Clears the grid and fills it again from the database. It builds the SQL filter, reads
        /// the rules in Stand, Nr order and works out a readable rule text and action text for each
        /// one. Rules that fail the search are skipped, and each shown rule becomes a grid row
        /// whose row data is the rule ID. Any exception is shown in a message box, and the grid is
        /// left as filled up to that point.
        /// </summary>
        private void zeigeRegeln()
        {
            try
            {
                int row = 0;
                bool bShow;
                bool bSearch;
                string sRegel = "";
                string sAktion = "";
                string su = "";
                Log.Add("frmRegeln zeigeRegeln");
                grdRegeln.Clear();
                // The grid stays hidden while it is being rebuilt and is made visible again on
                // each path that finishes the listing.
                grdRegeln.Visibility = Visibility.Hidden;
                grdRegeln.Init(MibelixGridBase.eModus.Regeln);
                grdRegeln.AllowDragDrop = true;

                grdRegeln.Rows = 1;

                // The type combo is offset by one, so SelectedIndex 0 gives -1, which adds no type
                // condition, and SelectedIndex 3 gives Typ = 2.
                int ltType = cboTyp.SelectedIndex - 1;
                string lstSQL = "SELECT * FROM Regeln";
                // Three cases: type filter only, account filter only, or both conditions joined
                // with AND.
                if (ltType != -1 || mKontoID != 0)
                {
                    if (ltType > -1 && mKontoID == 0)
                        lstSQL = lstSQL + " WHERE Typ = " + ltType.ToString();
                    else if (ltType == -1 && mKontoID > 0)
                        lstSQL = lstSQL + " WHERE KontoID = " + mKontoID.ToString();
                    else
                        lstSQL = lstSQL + " WHERE Typ = " + ltType.ToString() + " AND KontoID = " + mKontoID.ToString();
                } // if
                // Rules with Stand 0 are listed before those with Stand > 0, and Nr orders them
                // within each group; CheckSort numbers them in the same order, so the shown Nr
                // follows the list position.
                lstSQL += " ORDER BY Stand, Nr";
                RecordSet rstUmsDays = new Db.RecordSet(lstSQL, User.Db);
                // The grid is filled only when State() returns 1; otherwise the grid stays hidden
                // and mbKeineRegeln keeps its earlier value.
                if (rstUmsDays.State() == 1)
                {
                    rstUmsDays.MoveFirst();
                    if (rstUmsDays.EOF)
                    {
                        // This counts as "no rules" even when only the current type or account
                        // filter excludes them.
                        mbKeineRegeln = true;
                        grdRegeln.Visibility = Visibility.Visible;
                        grdRegeln.SetItemSource(false);
                    }
                    else
                    {
                        mbKeineRegeln = false;
                        // A search needs more than two characters; upper-casing both sides makes
                        // the Contains test case-insensitive.
                        if ((!string.IsNullOrWhiteSpace(mSuchText)) && (mSuchText.Length > 2))
                        {
                            bSearch = true;
                            su = mSuchText.ToUpper();
                        }
                        else
                        {
                            bSearch = false;
                            su = "";
                        }
                        while (!rstUmsDays.EOF)
                        {
                            sRegel = clsRegeln.RegelText(rstUmsDays.GetValue("Regel"));

                            // What KatID means depends on Typ: a category ID for type 0, an
                            // account ID for type 1, a VWZ line number for type 2 and a colour
                            // reference for type 3.
                            int cid = rstUmsDays.GetLong("KatID");
                            switch (rstUmsDays.GetLong("Typ"))
                            {
                                case 0:
                                    // NameByID returning an empty string is taken to mean the
                                    // category no longer exists.
                                    if (User.Kategorien.NameByID(cid) == "")
                                        sAktion = "Kategorie " + cid.ToString() + " EXISTIERT NICHT MEHR!";
                                    else
                                        sAktion = "Kategorie " + User.Kategorien.NameByID(cid) + " zuweisen";
                                    break;

                                case 1:
                                    // ItemByID returns null for accounts it cannot resolve; such
                                    // rules are shown as inactive or deleted.
                                    KontoDaten k = User.Konten.ItemByID(cid);
                                    if (k == null)
                                        sAktion = "Konto INAKTIV oder GELÖSCHT!";
                                    else
                                        sAktion = "Gegenbuchung auf Konto " + k.KontoName + " erstellen";
                                    break;

                                case 2:
                                    sAktion = "Empfänger aus VWZ-Zeile " + cid.ToString() + " lesen";
                                    break;

                                case 3:
                                    if (BralaLia.Farben.Typ(1).FarbeByRef(cid) == null)
                                        sAktion = "Farbe EXISTIERT NICHT!";
                                    else
                                        sAktion = "Umsatz markieren: " + BralaLia.Farben.Typ(1).FarbeByRef(cid).Name;
                                    break;

                                case 4:
                                    string bid;
                                    string fn, kontoId;
                                    // For type 4 the Daten field holds the account ID and the
                                    // booking ID, separated by a tab. The first eight characters
                                    // of the booking ID are converted into the date shown in the
                                    // text.
                                    string[] Split = rstUmsDays.GetValue("Daten").Split('\t');
                                    if (Split.Length > 1)
                                    {
                                        kontoId = Split[0];
                                        bid = Split[1];
                                        fn = MibelixProcs.ConvHbci2DateString(bid.Substring(0, 8));
                                        // The split template is looked up in UmsZusatz with Typ =
                                        // 1; quotes in the booking ID are doubled so that the
                                        // string literal stays intact.
                                        RecordSet VRst = new RecordSet("SELECT * FROM UmsZusatz WHERE KontoId = " +
                                            kontoId.StringToInt().ToString() + " AND BuchungsID = '" + bid.Replace("'", "''") + "' AND Typ = 1", User.Db);
                                        // The template counts as missing both when the query does
                                        // not return state 1 and when it returns no row.
                                        if (VRst.State() == 1)
                                        {
                                            if (VRst.EOF)
                                                sAktion = "Split-Vorlage EXISTIERT NICHT!";
                                            else
                                                sAktion = "Buchung anhand Vorlage vom " + fn + " aufsplitten";
                                            VRst.Close();
                                        }
                                        else
                                            sAktion = "Split-Vorlage EXISTIERT NICHT!";
                                        VRst = null;
                                    }
                                    else
                                        sAktion = "Regel UNGÜLTIG!";
                                    break;

                                case 6:
                                    sAktion = "Name zuweisen: " + rstUmsDays.GetValue("Daten");
                                    break;

                                case 5:
                                    sAktion = "Notiz zuweisen" + rstUmsDays.GetValue("Daten");
                                    break;

                            }
                            // A rule is shown when the search text occurs in either its rule text
                            // or its action text.
                            if (bSearch)
                            {
                                bShow = false;
                                if ((sRegel.ToUpper().Contains(su)) || (sAktion.ToUpper().Contains(su)))
                                    bShow = true;
                            }
                            else
                                bShow = true;
                            if (bShow)
                            {
                                // The grid grows by one row for each shown rule, so while a search
                                // is active the grid row index need not match the record position.
                                grdRegeln.Rows = row + 1;
                                grdRegeln.SetText(row, 0, rstUmsDays.GetLong("Nr").ToString());
                                int tid = rstUmsDays.GetLong("KontoID");
                                // KontoID 0 marks a rule that applies to all accounts.
                                if (tid == 0)
                                    grdRegeln.SetText(row, 1, "(alle)");
                                else
                                {
                                    KontoDaten k = User.Konten.ItemByID(tid);
                                    if (k == null)
                                    {
                                        grdRegeln.SetText(row, 1, "Konto inaktiv");
                                    }
                                    else
                                    {
                                        grdRegeln.SetText(row, 1, k.KontoName);
                                    }
                                    k = null;
                                }
                                grdRegeln.SetText(row, 2, sRegel);
                                // A Stand above 0 marks a rule as "MIBELIX"; a Stand of 0 marks it
                                // as "eigene".
                                if (rstUmsDays.GetLong("Stand") > 0)
                                    grdRegeln.SetText(row, 4, "MIBELIX");
                                else
                                    grdRegeln.SetText(row, 4, "eigene");
                                grdRegeln.SetText(row, 3, sAktion);
                                // The rule ID is kept as row data; Edit, DoSort, Anwenden and
                                // Loesche read it back from here instead of from the shown text.
                                grdRegeln.SetRowData(row, rstUmsDays.GetLong("ID"));
                                row++;
                            }
                            rstUmsDays.MoveNext();
                        }
                        grdRegeln.Visibility = Visibility.Visible;
                        grdRegeln.SetItemSource(false);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "zeigeRegeln");
            }
        }

        /// <summary>
        /// Edit works on the grid's current row by itself, so the row and ID arguments are not
        /// passed on.
        /// </summary>
        private void grdRegeln_GridDblClicked(int Row, int ID)
        {
            Edit();
        }

        #region DragDrop

        /// <summary>
        /// Only the row indexes are passed on; DoSort reads the Nr values and IDs from the grid
        /// itself.
        /// </summary>
        private void grdRegeln_AfterDragDrop(int RowDrag, int RowDrop, int IDDrag, int IDDrop)
        {
            DoSort(RowDrag, RowDrop);

        }
        #endregion



        /// <summary>
        /// A missing selection or a negative KontoID is stored as 0, which turns off the account
        /// filter, and the list is then rebuilt.
        /// </summary>
        private void cboKonto_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

            KontoDaten selKto = cboKonto.SelectedItem as KontoDaten;
            mKontoID = 0;
            if (selKto != null)
            {
                mKontoID = selKto.KontoID;
                if (mKontoID < 0) mKontoID = 0;
            }
            zeigeRegeln();

        }

        private void cboTyp_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The guard skips the rebuild while grdRegeln is still null.
            if (grdRegeln != null)
                zeigeRegeln();
        }


        /// <summary>
        /// CheckSort runs before the account combo is filled, so the numbering is consecutive
        /// before anything is listed. The default-rules question depends on mbKeineRegeln as left
        /// by the latest zeigeRegeln call, and it is asked only when no account filter is set.
        /// </summary>
        private void MibelixFormBase_Loaded(object sender, RoutedEventArgs e)
        {
            Log.Add("frmRegeln Loaded");

            grdRegeln.Visibility = Visibility.Hidden;

            CheckSort();

            grdRegeln.Visibility = Visibility.Visible;

            User.Konten.AnzeigeAlle(cboKonto, mibelixKontoTyp.kto_giro);

            if (mbKeineRegeln && mKontoID == 0)
            {
                if (BralaLia.MsgBox("Es sind keine Regeln vorhanden. Möchten Sie die Standard-Kategorien und Regeln verwenden?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // After the default rules are imported, the list is rebuilt so that they
                    // appear.
                    clsRegeln.ImportRegelnStd(false);
                    zeigeRegeln();
                }
            }

        }

        private void MibelixFormBase_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        #endregion


        #region Button-Aktionen

        /// <summary>
        /// Regel(n) löschen
        /// </summary>
        private void Loesche()
        {
            int lngRegelID;
            // SelectedRows yields the row-data IDs of the marked rows; only positive IDs are
            // deleted.
            int count = grdRegeln.SelectedRows.Count;
            if (count > 0)
            {
                if (BralaLia.MsgBox("Möchten Sie die markierten Regeln löschen?", "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == System.Windows.MessageBoxResult.Yes)
                {
                    for (int i = 0; i < count; i++)
                    {
                        lngRegelID = grdRegeln.SelectedRows[i];
                        if (lngRegelID > 0)
                            User.Db.Execute("DELETE FROM Regeln WHERE ID = " + lngRegelID.ToString());
                    }
                    // After deletion CheckSort closes the gaps left in the numbering, and
                    // zeigeRegeln then shows the new numbers.
                    CheckSort();
                    zeigeRegeln();
                }
            } // if
        }

        /// <summary>
        /// Regeln ändern
        /// </summary>
        private void Edit()
        {
            int oldStand;
            int newStand = 0;
            // The rule to edit is chosen by the row data of the grid's current row; if no record
            // matches, nothing is opened and the record set is only closed.
            int Id = grdRegeln.GetRowData(grdRegeln.Row);
            RecordSet rstRegeln = new RecordSet("SELECT * FROM Regeln WHERE ID = " + Id.ToString(), User.Db);
            if (!rstRegeln.EOF)
            {
                oldStand = rstRegeln.GetLong("Stand");
                // The open record set is handed to the dialog in edit mode, together with the
                // rule's type and the current account filter.
                Mibelix.Banco.Exe.Forms.frmRegelEdit ltfrm = (new frmRegelEdit(rstRegeln.GetLong("Typ"), mKontoID, rstRegeln, true, false));
                if (ltfrm.ShowDialog().Value)
                {
                    // Stand is read again from the same record set after the dialog closes; a
                    // change from above 0 to 0 moves the rule into the first group, so CheckSort
                    // then renumbers all rules.
                    newStand = rstRegeln.GetLong("Stand");
                    zeigeRegeln();
                    if ((oldStand > 0) && (newStand == 0))
                    {
                        CheckSort();
                    }
                    // RefreshUmsaetze asks for the current page to be refreshed as well.
                    if (ltfrm.RefreshUmsaetze)
                    {
                        Global.CurrentPage.Aktualisiere();
                    }
                }
            } // if (!rstRegeln.EOF)
            rstRegeln.Close();
        }




        /// <summary>
        /// Anlegen einer neuen Regel
        /// </summary>
        /// <param name="Typ">Gewünschter Typ der neuen Regel</param>
        private void Neu(int Typ)
        {
            // The dialog gets no record set and the new-rule flag. On OK, CheckSort gives the new
            // rule its consecutive number before the list is rebuilt.
            Mibelix.Banco.Exe.Forms.frmRegelEdit ltfrm = (new frmRegelEdit(Typ, mKontoID, null, false, false));
            if (ltfrm.ShowDialog().Value)
            {
                CheckSort();
                zeigeRegeln();
                if (ltfrm.RefreshUmsaetze)
                {
                    Global.CurrentPage.Aktualisiere();
                }
            }

        }


        /// <summary>
        /// Regeln auf alle vorhandenen Umsätze anwenden
        /// </summary>
        /// <param name="bAlle">      True: Alle Regeln anwenden          /  False: Nur markierte Regeln anwenden</param>
        private void Anwenden(bool bAlle)
        {
            // With bAlle the IDs come from every row currently in the grid, so a type, account or
            // search filter limits which rules are applied; otherwise they come from the marked
            // rows. When the grid is empty, or nothing is marked, no question is asked and RegIDs
            // stays null as it is passed to RegelnAnwenden.
            int[] RegIDs = null;
            int iRet;
            if (bAlle)
            {
                if (grdRegeln.Rows > 0)
                {
                    if (BralaLia.MsgBox("Möchten Sie alle Regeln auf alle vorhandenen Umsätze anwenden?\nDies kann einige Minuten dauern.",
                        MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        RegIDs = new int[grdRegeln.Rows];
                        for (int z = 0; z < grdRegeln.Rows; z++)
                        {
                            // Math.Abs is applied to every collected row-data value before it is
                            // used as a rule ID.
                            RegIDs[z] = Math.Abs(grdRegeln.GetRowData(z));
                        }
                    }
                    else
                    {
                        return;
                    }
                }
            }
            else
            {
                if (grdRegeln.SelectedRows.Count > 0)
                {

                    if (BralaLia.MsgBox("Möchten Sie die markierten Regeln auf alle vorhandenen Umsätze anwenden?",
                        MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {

                        RegIDs = new int[grdRegeln.SelectedRows.Count];

                        for (int j = 0; j < grdRegeln.SelectedRows.Count; j++)
                        {
                            RegIDs[j] = Math.Abs(grdRegeln.SelectedRows[j]);
                        }
                    }
                    else
                    {
                        return;
                    }
                }
            }


            // The form is hidden and ReShow is set before the rules run; the result is then
            // reported as a count of transactions.
            this.Hide();
            ReShow = true;
            iRet = RegelnAnwenden(RegIDs);
            // A count above 0 is reported and the current page is refreshed; a count of 0 only
            // shows the "no match" message.
            if (iRet > 0)
            {
                BralaLia.MsgBox("Die Regeln wurden auf " + iRet.ToString() + " Umsätze angewendet");
                Global.CurrentPage.Aktualisiere();
            }
            else
                BralaLia.MsgBox("Die Regeln trafen auf keine Umsätze zu und wurden nicht angewendet");
        }

        /// <summary>
        /// Loads every rule into a MibelixRegeln object and applies the given rule IDs, returning
        /// the count from UmsRegelnAnwenden. Any exception is shown in a message box and 0 is
        /// returned; the using block closes the rules record set on both paths.
        /// </summary>
        public static int RegelnAnwenden(int[] RegIDs)
        {
            int retVal = 0;
            MibelixUmsatz ltUms;
            MibelixRegeln Regs;
            try
            {
                using (RecordSet rstRegeln = new RecordSet("SELECT * FROM Regeln", User.Db))
                {
                    Regs = new MibelixRegeln(rstRegeln, false);
                    retVal = Regs.UmsRegelnAnwenden(RegIDs, null, 0, false, false);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.Message, "Regel anwenden", MessageBoxButton.OK);
                ltUms = new MibelixUmsatz();
            }
            return retVal;
        }

        /// <summary>
        /// Renumbers only the rows between the drag and drop positions. Dragging down from row 1
        /// (Nr 2) to row 4 (Nr 5) gives b = -1: the dragged rule takes Nr 5, and rows 2..4 move
        /// from Nr 3,4,5 to Nr 2,3,4. Dragging up from row 4 to row 1 (Nr 2) gives b = +1: the
        /// dragged rule takes Nr 2, and rows 1..3 move from Nr 2,3,4 to Nr 3,4,5. Each shifted row
        /// takes the Nr of its neighbour row, so only the shown Nr values are exchanged.
        /// </summary>
        private void DoSort(int RowDrag, int RowDrop)
        {
            int NrAlt;
            // b is the offset to the neighbour row whose Nr a shifted row takes; it is -1 when
            // dragging down and becomes 1 when dragging up.
            int b = -1;
            // The target number is read from the shown text of the drop row, not from the
            // database.
            int Nr = grdRegeln.GetText(RowDrop, 0).StringToInt();
            // The Nr of the drop row is only accepted if it lies from 1 to Rows. Any other
            // value leaves the order unchanged.
            if ((Nr > 0) && (Nr <= grdRegeln.Rows))
            {
                int min = RowDrag;
                int max = RowDrop;
                if (min > max)
                {
                    min = RowDrop;
                    max = RowDrag;
                    b = 1;
                }
                List<RegelSort> LiS = new List<RegelSort>();
                // The loop range is clamped to the existing grid rows, so GetText is only called
                // for indexes from 0 to Rows - 1.
                if (min < 0) min = 0;
                if (max >= grdRegeln.Rows) max = grdRegeln.Rows - 1;
                for (int i = min; i <= max; i++)
                {
                    RegelSort TmpRS = new RegelSort();
                    NrAlt = grdRegeln.GetText(i, 0).StringToInt();
                    TmpRS.NrAlt = NrAlt;
                    if (i == RowDrag)
                    {
                        TmpRS.Nr = Nr;
                    }
                    else
                    {
                        TmpRS.Nr = grdRegeln.GetText(i + b, 0).StringToInt();
                    }
                    TmpRS.ID = grdRegeln.GetRowData(i);
                    TmpRS.Row = i;
                    LiS.Add(TmpRS);
                }
                // One record set over all rules receives every change; each rule is found by ID
                // after MoveFirst, and a single Update writes the changes before the list is
                // rebuilt.
                RecordSet TmpRst = new RecordSet("SELECT * FROM Regeln", User.Db);
                for (int i = 0; i < LiS.Count; i++)
                {
                    RegelSort Item = LiS[i];
                    // Rows whose Nr does not change are not written.
                    if (Item.Nr != Item.NrAlt)
                    {
                        TmpRst.MoveFirst();
                        TmpRst.Find("ID", Item.ID.ToString());
                        if (!TmpRst.EOF)
                        {
                            TmpRst.SetLong("Nr", Item.Nr);
                        }
                    }
                }
                TmpRst.Update();
                TmpRst.Close();
                zeigeRegeln();
            }
        }

        private void Import()
        {
            // The dialog starts in Global.PathBanCo with the default rule file name preselected;
            // cancelling or an empty file name leaves everything unchanged.
            Microsoft.Win32.OpenFileDialog OpenFleDlg = new Microsoft.Win32.OpenFileDialog();
            OpenFleDlg.InitialDirectory = Global.PathBanCo;
            OpenFleDlg.FileName = "MIBELIXBanCo_Regeln.arg";
            OpenFleDlg.Filter = "Alle Dateien (*.*)|*.*|Regel-Datei (*.arg)|*.arg";
            if (OpenFleDlg.ShowDialog() == true && OpenFleDlg.FileName != "")
            {
                clsRegeln.DoImportRegeln(OpenFleDlg.FileName, false);
                zeigeRegeln();
            }
        }

        /// <summary>
        /// Standard-Regeln und Kategorien einlesen
        /// </summary>
        private void Standard()
        {
            // The first question confirms the import. Answering yes to the second question deletes
            // all categories and rules and reloads the cached category list; answering no imports
            // the defaults alongside the existing ones.
            if (BralaLia.MsgBox("Möchten Sie die Standard-Regeln und Kategorien in Ihre Datenbank einlesen?",  MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                if (BralaLia.MsgBox("Sollen die vorhandenen Regeln und Kategorien zuvor ALLE gelöscht werden?",  MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    User.Db.Execute("DELETE FROM Kategorien");
                    User.Db.Execute("DELETE FROM Regeln");
                    User.Kategorien.Fill(User.Db);
                }
                clsRegeln.ImportRegelnStd(false);
                zeigeRegeln();
            }
        }

        /// <summary>
        /// Renumbers all rules to 1, 2, 3 … in Stand, Nr order inside a transaction, and writes
        /// only when at least one Nr changed. For example, Nr values 1, 3, 4 become 1, 2, 3. The
        /// rollback runs only when BeginTrans reported an open transaction; the full exception text
        /// is then shown.
        /// </summary>
        public void CheckSort()
        {
            bool TransOffen = false;
            try
            {
                bool bSort = false;
                TransOffen = User.Db.BeginTrans();
                RecordSet ltRst = new RecordSet("SELECT * FROM Regeln ORDER BY Stand, Nr", User.Db);
                if (ltRst.State() == 1)
                {
                    int i = 1;
                    while (!ltRst.EOF)
                    {
                        // The rule already has its expected position number, so nothing is
                        // changed.
                        if (ltRst.GetLong("Nr") == i)
                        {
                        }
                        else
                        {
                            ltRst.SetLong("Nr", i);
                            bSort = true;
                        }
                        ltRst.MoveNext();
                        // i is the expected number for the next rule, counting from 1 across both
                        // Stand groups.
                        i++;
                    }
                    if (bSort)
                    {
                        ltRst.Update();
                    }
                    ltRst.Close();
                    User.Db.CommitTrans();
                    TransOffen = false;
                }
            }
            catch (Exception ex)
            {
                if (TransOffen)
                    User.Db.RollbackTrans();
                MessageBox.Show(ex.ToString(), "Regeln CheckSort");
            }
        }

        #endregion

        /// <summary>
        /// For "kat_neu" the menu lists one entry per rule type, with the key "neu" plus the
        /// numeric enum value, which the dispatchers later parse back. Every other popup key gets
        /// the shared action menu without Ändern and Löschen. The finished menu is attached to the
        /// toolbar.
        /// </summary>
        private void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
            if (key == "kat_neu")
            {
                menu.AddMenu("Neue Kategorie-Regel", "neu" + ((int)clsRegeln.enTyp.KAT).ToString());
                menu.AddMenu("Neue Farbmarkierungs-Regel", "neu" + ((int)clsRegeln.enTyp.FARBE).ToString());
                menu.AddMenu("Neue Gegenbuchungs-Regel", "neu" + ((int)clsRegeln.enTyp.KT_AUSZUG).ToString());
                menu.AddMenu("Neue Empfänger-Verwendungszweck-Regel", "neu" + ((int)clsRegeln.enTyp.VWZ_NAMEN).ToString());
                menu.AddMenu("Neue Splitbuchungs-Regel", "neu" + ((int)clsRegeln.enTyp.SPLIT).ToString());
                menu.AddMenu("Neue Notiz-Regel", "neu" + ((int)clsRegeln.enTyp.NOTIZ).ToString());
                menu.AddMenu("Neue Empfänger-Namen-Regel", "neu" + ((int)clsRegeln.enTyp.NAME).ToString());

            }
            else
            {
                zeigePopup(true, menu);
            }
            tbUnten.SetContextMenu(menu.GetContextMenu);
        }


        /// <summary>
        /// When bMehr is false, Ändern and Löschen are added first and are disabled when
        /// mbKeineRegeln is true; the remaining entries are the same for both menus.
        /// </summary>
        void zeigePopup(bool bMehr, MibelixContextMenu menu)
        {
            if (!bMehr)
            {
                menu.AddMenu("Ändern", "edit", !mbKeineRegeln);
                menu.AddSeparator();
                menu.AddMenu("Löschen", "delete", !mbKeineRegeln);
                menu.AddSeparator();
            }



            menu.AddMenu("Markierte Regeln anwenden", "anwenden");
            menu.AddMenu("Alle Regeln anwenden", "anwAlle");
            menu.AddSeparator();
            menu.AddMenu("Regeln und Kategorien importieren", "import");
            menu.AddMenu("Regeln und Kategorien exportieren", "export");
            menu.AddSeparator();

            menu.AddMenu("Standard-Regeln und Kategorien wiederherstellen", "standard");
        }


        private void tbUnten_PopupClick(string key)
        {
            PopupClick(key);
        }

        /// <summary>
        /// Dispatches the same keys as tbUnten_Click. The only difference is that "cancel" closes
        /// the form without resetting ReShow.
        /// </summary>
        void PopupClick(string key)
        {
            switch (key)
            {

                case "edit":
                    Edit();
                    break;

                case "delete":
                    Loesche();

                    break;

                case "anwenden":
                    Anwenden(false);
                    break;

                case "anwAlle":
                    Anwenden(true);
                    break;

                case "import":
                    Import();
                    break;

                case "export":
                    clsRegeln.ExportRegeln();
                    break;

                case "standard":
                    Standard();
                    break;

                case "cancel":
                    Close();
                    break;

                default:
                    if (key.StartsWith("neu"))
                        Neu(key.Substring(3).StringToInt());
                    break;

            }
        }

        /// <summary>
        /// The grid's context menu is built with bMehr false, so it also offers Ändern and Löschen.
        /// </summary>
        private void GrdRegeln_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
            zeigePopup(false, menu);
            grdRegeln.CtxMenu = menu.GetContextMenu;
        }

        private void GrdRegeln_PopupClick(string key)
        {
            PopupClick(key);
        }

        /// <summary>
        /// Every change of three or more characters stores the text and rebuilds the list. A
        /// shorter text clears the search and rebuilds only if a search was active, so typing the
        /// first two characters causes no rebuild.
        /// </summary>
        private void TxtSuche_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtSuche.Text.Length > 2)
            {
                mSuchText = txtSuche.Text;
                zeigeRegeln();
            }
            else
            {
                if (mSuchText != "")
                {
                    mSuchText = "";
                    zeigeRegeln();
                }
            }
        }
    }
}
