/*
 * Fills a transaction grid and separate print collections from a RecordSet, turning each booking
 * row into a MibelixUmsatz through GetUms. Fill and FillBasisUms reset shared state through
 * ResetValues and reload the column layout when the key changed. They then walk the record set,
 * adding each GetUms result to _umsaetze and _umsaetzeKomplett, while GetUms adds to
 * Global.gEinnahmen, gAusgaben and gEndSaldo. FillBasisUms and FillBasisUmsForDruck replace
 * bookings older than 90 days with one-line placeholder rows. GetUms reads split parts from the
 * shared mRSZusatz through AddSplitBuchungen and builds detail lines through AddDetails, and both
 * add to mAnzDetailRows; callers reset UmsCount before each loop because GetUms numbers rows from
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Imaging;

using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;
using Mibelix.Banco.Db;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.WpfControls;


namespace Mibelix.Banco.Grids
{
    //-------------------------------------------------------------------------------
    public partial class MibelixUmsGrid_Detail 
    {
        //---------------------------------------------------------------------------
        /// <summary>
        /// Fill grid with datarecord set
        /// </summary>
        /// <param name="sKey"></param>
        /// <param name="rs"></param>
        //---------------------------------------------------------------------------
        private void Fill(string sKey, RecordSet rs)
        {
            // position names the step in progress; the catch at the end puts it into the error
            // message, so a failure can be traced to the step that was running.
            string position = "Start";
            mAnzDetailRows = 0;

            try
            {
                // lMark holds the marking colour refs. Entry 0 is 0. When the UmsMark function is
                // allowed, the refs of every type-1 colour from Global.gFarben follow; otherwise
                // the three fixed eFarben values yellow, red and green follow.
                lMark = new List<int>();
                lMark.Add(0);
                // farbige Markierungen holen
                if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.UmsMark))
                {
                    for (int i = 0; i < Global.gFarben.Typ(1).Count; i++)
                    {
                        clsFarbe f = Global.gFarben.Typ(1).Farbe(i);
                        lMark.Add(f.Ref);
                    }
                }
                else
                {
                    lMark.Add((int)eFarben.gelb);
                    lMark.Add((int)eFarben.rot);
                    lMark.Add((int)eFarben.gruen);
                }
                position = "Markierung gefüllt";
                mbInit = true;
                // mCancelLoad is cleared here and checked after each row of the loop below, so a
                // cancel from an earlier load does not stop this one.
                mCancelLoad = false;

                bool cols = false;
                bool bChanged = false;

                // Columns are rebuilt when the key differs from the last fill. With the same key
                // they are also rebuilt when either the current or the previous mbPayPalKonto flag
                // is set and the two differ or mPayPalShort is set. For example, same key, flag
                // true before and now, and mPayPalShort false means no rebuild.
                bChanged = (mKey != sKey);
                if (!bChanged)
                {
                    if (mbPayPalKonto || mbPayPalKonto_old)
                    {
                        bChanged = (mbPayPalKonto != mbPayPalKonto_old || mPayPalShort);
                    }
                }

                // mKey is updated before the rebuild, so the next call compares against this key
                // even if LoadColumns returns null and the method leaves early.
                mKey = sKey;

                if (bChanged)
                {
                    position = "LoadColumns";
                    // The loaded layout is stored in Global.UmsGT and adjusted by the tax and
                    // account column checks before SetColumns applies it to the grid. A null
                    // layout ends the fill before any reset or row is loaded.
                    Global.UmsGT = LoadColumns();
                    if (Global.UmsGT != null)
                    {
                        position = "CheckSteuerColumn";
                        CheckSteuerColumn(Global.UmsGT);
                        position = "CheckKontoColumn";
                        CheckKontoColumn(Global.UmsGT); // Haupt-Col = Konto abschalten, wenn Umsätze eines Kontos
                        position = "SetColumns";
                        SetColumns(Global.UmsGT);
                    }
                    else
                        return;
                }
                else if (mbPayPalKonto != mbPayPalKonto_old)
                {
                    position = "Not LoadColumns";
                    // Without a rebuild, only the grid column headed "Gebühr" is adjusted. It
                    // takes the Visible flag of the lColumns entry of that name, and it stays
                    // hidden unless mbPayPalKonto is set and mPayPalShort is not.
                    ColumnFlags colsflags = new ColumnFlags();
                    foreach (GridColumn gc in lColumns)
                    {
                        if (gc.Name == "Gebühr")
                        {
                            colsflags = new ColumnFlags(gc.Flag);
                            break;
                        }
                    }

                    foreach (DataGridColumn column in aGrid.Columns)
                    {
                        if (column.Header.ToString() == "Gebühr")
                        {
                            if (mbPayPalKonto && !mPayPalShort)
                                column.Visibility = colsflags.Visible ? Visibility.Visible : Visibility.Hidden;
                            else
                                column.Visibility = Visibility.Hidden;
                        }
                    }
                }
                else
                {
                    position = "CheckKontoColumnVisibility";
                    CheckKontoColumnVisibility(mbSuche); // Haupt-Col = Konto abschalten, wenn Umsätze eines Kontos
                }

                // The flag is saved so the next fill can tell whether it changed.
                mbPayPalKonto_old = mbPayPalKonto;

                // A failure in ResetValues is caught and ignored, so the rows are still loaded.
                try
                {
                    ResetValues(rs, bChanged);
                }
                catch { }

                int umscount = 0;
                rs.MoveFirst();
                // Rows go into the collection from the "umsaetze" resource unless that collection
                // holds more items than _umsaetze, which ResetValues has just cleared; in that
                // case _umsaetze itself is used. The chosen collection becomes _umsaetze after the
                // loop.
                Umsaetze ums = (Umsaetze)this.FindResource("umsaetze");
                if (ums.Count > _umsaetze.Count)
                    ums = _umsaetze;

                // lNotizen collects each distinct non-empty Notiz for the autocomplete popup.
                lNotizen = new List<string>();

                // An empty record set gets a single placeholder row with zero row heights; its
                // no-data text depends on mbShowNoUms. cols marks this case, so no row is selected
                // or marked read later.
                if (rs.EOF)
                {
                    MibelixUmsatz u = new MibelixUmsatz();
                    u.IsEmpty = true;
                    u.VisIsEmpty = Visibility.Visible;
                    u.VisShowDetails = Visibility.Collapsed;
                    u.IsNotEmpty = false;
                    u.KeineDaten = mbShowNoUms ? Global.KEINE_DATEN_UMS_KONTO : Global.KEINE_DATEN_UMS;
                    u.IsExpanded = true;
                    u.VisIsExpanded = Visibility.Visible;
                    u.DetailWidth = this.ActualWidth - 3f;
                    _umsaetze.Add(u);
                    mGrid.RowHeight = 0.0f;
                    mGrid.MinRowHeight = 0.0f;
                    cols = true;
                }
                else 
                {
                    position = "Fill Umsätze";
                    mGrid.MinRowHeight = SetRowHeight();
                    mGrid.RowHeight = mGrid.MinRowHeight;
                    // The right is checked here against the KontoID of the first row; GetUms
                    // checks it again for each row's own KontoID.
                    bool hasRightOnAccount = BralaLia.Rechte.HasRight(
                        BralaLia.mibelixRights.ConnectWithViewRights, rs.GetLong("KontoID"));
                    
                    // In descending order the first row carries the latest SaldoNach, so it is
                    // taken as the end balance. In ascending order GetUms overwrites gEndSaldo
                    // with each row's Saldo, leaving the last row's value.
                    if (!mbColSortAsc)
                    {
                        Global.gEndSaldo = MibelixProcs.BetragWert(rs.GetValue("SaldoNach"));
                    }
                    UmsCount = 0;
                    // UmsCount is reset because GetUms numbers rows from it, so numbering starts
                    // at 0.
                    DetailsWidth = GetDetailsWidth(rs.RecordCount);
                    while (!rs.EOF)
                    {
                        MibelixUmsatz ums1 = GetUms(rs, hasRightOnAccount, true, true);
                        if (ums1 != null)
                        {
                            ums.Add(ums1);
                            _umsaetzeKomplett.Add(_umsaetze[_umsaetze.Count - 1]);
                            if (!string.IsNullOrEmpty(ums1.Notiz))
                            {
                                if (!lNotizen.Contains(ums1.Notiz))
                                    lNotizen.Add(ums1.Notiz);
                            }
                            umscount++;
                        }

                        try
                        {
                            rs.MoveNext();
                        }
                        catch { }

                        // The cancel flag is checked after each row, so the rows read so far stay
                        // in the grid.
                        if (mCancelLoad)
                        {
                            break;
                        }
                    }

                    // With no single account (mKontoID 0), the end balance is recomputed across
                    // all accounts and replaces the value set above.
                    if (mKontoID == 0)
                        GetSaldoAllKonten();
                    // The currency of the first row, prefixed with a space, becomes the account
                    // currency text.
                    if (ums.Count > 0)
                        mKontoWaehrung = " " + ums[0].Währung;

                    position = "SetKontoColumnVisibility 2";
                }

                List<GridEntry> entry = new List<GridEntry>();
                // Notes are sorted by length, then alphabetically, and fed to the popup as Notiz
                // entries. For example, "Miete", "Abo" and "Bar" become "Abo", "Bar", "Miete".
                IEnumerable<string> query = lNotizen.OrderBy(x => x.Length).ThenBy(x=>x);
                lNotizen = new List<string>();
                foreach (string str in query)
                {
                    lNotizen.Add(str);
                    GridEntry ge = new GridEntry(eAutoCompleteModus.Notiz, str);
                    entry.Add(ge);
                }
                lstPopup.ItemsSource = entry;

                position = "SetSortColumn";
                try
                {
                    SetSortColumn();
                }
                catch { position = "SetSortColumn:Catch"; }
                try
                {
                    position = "Find Kategorie column";
                    // mKatCol takes the display index of the grid column at position 5 only after
                    // a rebuild; otherwise the earlier value stays.
                    if (bChanged) // nur für ungespeicherten Spaltenaufbau notwendig
                        mKatCol = aGrid.Columns[5].DisplayIndex;
                }
                catch { position = "Find Kategorie column: Catch"; }

                position = "Set Umsätze";
                _umsaetze = ums;
                // mDoUmsSelChanged is held false while the selection is set by code and set true
                // again at the end, also when nothing was selected.
                mDoUmsSelChanged = false;
                // A grid that holds only the no-data placeholder, or no rows at all, is neither
                // marked read nor given a selection.
                if (!cols && _umsaetze.Count > 0)
                {
                    if (!mbUmsReadManual)
                    {
                        position = "MarkAllAsRead";
                        MarkAllAsRead();
                    }
                    // select current line
                    aGrid.SelectedItems.Clear();
                    // In ascending order the last row is selected, otherwise the first, and mRow
                    // records that index. For example, 12 rows in ascending order give index 11.
                    if (mbColSortAsc)
                    {
                        position = "Select last Ums";
                        aGrid.SelectedItem = _umsaetze[_umsaetze.Count - 1];
                        aGrid.SelectedIndex = _umsaetze.Count - 1;
                        _umsaetze[_umsaetze.Count - 1].IsSelected = true;
                        mRow = _umsaetze.Count - 1;
                    }
                    else
                    {
                        position = "Select first Ums";
                        aGrid.SelectedItem = _umsaetze[0];
                        aGrid.SelectedIndex = 0;
                        _umsaetze[0].IsSelected = true;
                        mRow = 0;
                    }
                }
                mDoUmsSelChanged = true;
            }
            catch (Exception e)
            {
                MessageBox.Show(FEHLER + position + "\r\n" + e.ToString(), "MibelixUmsGrid_Detail:Fill", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Fill Umsaetze for print
        /// </summary>
        /// <param name="sKey"></param>
        /// <param name="rs"></param>
        private void FillForDruck(string sKey, RecordSet rs)
        {
            try
            {
                // Printing uses its own _druckumsaetze collection, so the grid's rows and
                // selection stay untouched. An empty record set shows a message and leaves the
                // collection empty.
                _druckumsaetze = new Umsaetze();
                rs.MoveFirst();
                if (rs.EOF)
                {
                    MessageBox.Show("Es wurden im gewählten Zeitraum keine Umsätze zum Drucken gefunden.", "Umsätze drucken", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                bool hasRightOnAccount = BralaLia.Rechte.HasRight(
                    BralaLia.mibelixRights.ConnectWithViewRights, rs.GetLong("KontoID"));
                MibelixUmsatz ums = new MibelixUmsatz();
                UmsCount = 0;
                while (!rs.EOF)
                {
                    // GetUms runs with bSums true, so each printed row is also added to
                    // Global.gEinnahmen or gAusgaben, and bMarkRead keeps its default. Every row
                    // is flagged IsSelected, and rows that GetUms filters out (null) are skipped.
                    ums = GetUms(rs, hasRightOnAccount, true);
                    if(ums != null)
                    {
                        ums.IsSelected = true;
                        _druckumsaetze.Add(ums);
                    }
                    try{rs.MoveNext();}
                    catch { }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(FEHLER + e.ToString(), "MibelixUmsGrid_Detail:FillForDruck", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Fill basic umsatz datarows before date = today - 90 days
        /// </summary>
        /// <param name="sKey"></param>
        /// <param name="rs"></param>
        private void FillBasisUms(string sKey, RecordSet rs)
        {
            try
            {
                mbInit = true;
                mAnzDetailRows = 0;
                // Here cols means the layout is rebuilt, which happens only when the key changed;
                // unlike Fill, no tax or account column checks are applied.
                bool cols = (mKey != sKey);
                mKey = sKey;
                if (cols)
                {
                    Mibelix.Banco.Serialize.GridTable gt = LoadColumns();
                    if (gt != null)
                    {
                        SetColumns(gt);
                        Global.UmsGT = gt;
                    }
                    else
                        return;
                }
                // ResetValues has no inner try here, so a failure goes to the outer catch and no
                // rows are loaded.
                ResetValues(rs, cols);

                DateTime now = DateTime.Today;
                // The cutoff is today minus 90 days, converted to the same integer form as each
                // row's Buchungsdatum. Both go through StringToInt, so the comparison relies on
                // that date text ordering numerically.
                int iDateLine = MibelixProcs.StringToInt(MibelixProcs.ConvDate2Hbci(now.AddDays(-90)));
                int ersDatum = 0;

                // prg is created in both cases but shown only when rows exist; Close runs after
                // either case.
                MibelixProgress prg = new MibelixProgress();
                MibelixUmsatz ums = new MibelixUmsatz();
                rs.MoveFirst();
                if (rs.EOF)
                {
                    ums.IsEmpty = true;
                    ums.VisIsEmpty = Visibility.Visible;
                    ums.VisShowDetails = Visibility.Collapsed;
                    ums.IsNotEmpty = false;
                    ums.KeineDaten = mbShowNoUms ? Global.KEINE_DATEN_UMS_KONTO : Global.KEINE_DATEN_UMS;
                    ums.IsExpanded = true;
                    ums.VisIsExpanded = Visibility.Visible;
                    ums.DetailWidth = this.ActualWidth - 3f;
                    _umsaetze.Add(ums);
                    mGrid.RowHeight = 0.0f;
                    mGrid.MinRowHeight = 0.0f;
                }
                else
                {
                    mGrid.MinRowHeight = SetRowHeight();
                    mGrid.RowHeight = mGrid.MinRowHeight;
                    prg.Show("Umsatz-Anzeige", " ", false);
                    // The Cancel event goes to CancelLoad, and the loop stops once mCancelLoad is
                    // true.
                    prg.Cancel += new MibelixProgress.CancelEventHandler(CancelLoad);

                    bool hasRightOnAccount = BralaLia.Rechte.HasRight(
                        BralaLia.mibelixRights.ConnectWithViewRights, rs.GetLong("KontoID"));
                    
                    UmsCount = 0;
                    DetailsWidth = GetDetailsWidth(rs.RecordCount);
                    while (!rs.EOF)
                    {
                        string vDatum = rs.GetValue("Buchungsdatum");
                        ersDatum = MibelixProcs.StringToInt(vDatum);
                        // A row older than the cutoff becomes a merged placeholder showing only
                        // its date and Global.UMS_HIDE_TEXT. It skips GetUms, so it adds nothing
                        // to the totals, takes no row number and has no details. For example, a
                        // booking 100 days old is collapsed, while one 30 days old is shown in
                        // full.
                        if (ersDatum < iDateLine)
                        {
                            ums = new MibelixUmsatz();
                            ums.IsMerged = true;
                            ums.BasisUmsText = "   " + MibelixProcs.ConvHbci2DateString(vDatum) + " : " + Global.UMS_HIDE_TEXT;
                            // Placeholder rows use GetDetailsWidth(0) instead of the width based
                            // on the record count.
                            ums.DetailWidth =  GetDetailsWidth(0);
                            _umsaetze.Add(ums);
                            _umsaetzeKomplett.Add(ums);
                        }
                        else
                        {
                            ums = GetUms(rs, hasRightOnAccount, true, true);
                            if (ums != null)
                            {
                                _umsaetze.Add(ums);
                                _umsaetzeKomplett.Add(_umsaetze[_umsaetze.Count - 1]);
                            }
                        }
                        rs.MoveNext();
                        if (mCancelLoad)
                        {
                            break;
                        }
                    }
                }

                prg.Close();

                // Sorting is reapplied, and the display index of column 5 is always stored here,
                // not only after a rebuild.
                SetSortColumn();
                mKatCol = aGrid.Columns[5].DisplayIndex;
            }
            catch (Exception e)
            {
                MessageBox.Show(FEHLER + e.ToString(), "MibelixUmsGrid_Detail:FillBasis", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Fill basic umsatz datarows for print before date = today - 90 days
        /// </summary>
        /// <param name="sKey"></param>
        /// <param name="rs"></param>
        private void FillBasisUmsForDruck(string sKey, RecordSet rs)
        {
            try
            {
                // The cached layout is loaded only if none exists yet; the grid's columns are not
                // changed.
                if (Global.UmsGT == null)
                {
                    Global.UmsGT = LoadColumns();
                }

                DateTime now = DateTime.Today;
                int iDateLine = MibelixProcs.StringToInt(MibelixProcs.ConvDate2Hbci(now.AddDays(-90)));
                int ersDatum = 0;

                // As in FillForDruck, rows go into _druckumsaetze and each is flagged IsSelected,
                // collapsed placeholders included.
                _druckumsaetze = new Umsaetze();
                rs.MoveFirst();
                if (rs.EOF)
                {
                    MessageBox.Show("Es wurde keine Umsätze gefunden.", "FillBasisUmsForDruck", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                bool hasRightOnAccount = BralaLia.Rechte.HasRight(
                    BralaLia.mibelixRights.ConnectWithViewRights, rs.GetLong("KontoID"));
                
                MibelixUmsatz ums = new MibelixUmsatz();
                UmsCount = 0;
                while (!rs.EOF)
                {
                    string vDatum = rs.GetValue("Buchungsdatum");
                    ersDatum = MibelixProcs.StringToInt(vDatum);
                    // Rows older than 90 days become placeholders with their date and the hide
                    // text. Newer ones go through GetUms with bSums true, which adds them to the
                    // global totals, and with bMarkRead false.
                    if (ersDatum < iDateLine)
                    {
                        ums = new MibelixUmsatz();
                        ums.IsMerged = true;
                        ums.IsSelected = true;
                        ums.BasisUmsText = "   " + MibelixProcs.ConvHbci2DateString(vDatum) + " : " + Global.UMS_HIDE_TEXT;
                        _druckumsaetze.Add(ums);
                    }
                    else
                    {
                        ums = GetUms(rs, hasRightOnAccount, true, false);
                        if (ums != null)
                        {
                            ums.IsSelected = true;
                            _druckumsaetze.Add(ums);
                        }
                    }
                    rs.MoveNext();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(FEHLER + e.ToString(), "MibelixUmsGrid_Detail:FillBasisForDruck", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Berechne den Saldo aller Konten zum Anzeigezeitpunkt
        /// </summary>
        private void GetSaldoAllKonten()
        {
            // The result is the sum of one balance per run of equal KontoID in _umsaetze, so the
            // rows of each account must be contiguous; an empty list leaves 0.
            Global.gEndSaldo = 0.0;
            if (_umsaetze.Count < 1)
                return;

            int start = 0;
            int end = _umsaetze.Count;
            int lastKontoID = _umsaetze[0].KontoID;
            MibelixUmsatz ums = null;
            MibelixUmsatz last = null;

            // In descending order the first row of each run holds its latest balance, so that row
            // is added when the KontoID changes. In ascending order the last row of a run holds
            // it, so the previous row is added at each change and the final row after the loop.
            if (!mbColSortAsc)
                Global.gEndSaldo = _umsaetze[0].Saldo;

            // For example, descending rows A 100, A 90, B 50, B 40 give 100 + 50 = 150. Ascending
            // rows A 90, A 100, B 40, B 50 add 100 at the change and 50 after the loop, also
            // giving 150.
            for (int i = start; i < end; i++)
            {
                ums = _umsaetze[i];
                if (ums.KontoID != lastKontoID)
                {
                    if (mbColSortAsc)
                        Global.gEndSaldo += last.Saldo;
                    else
                        Global.gEndSaldo += ums.Saldo;
                }
                lastKontoID = ums.KontoID;
                last = ums;
            }
            if (mbColSortAsc)
                Global.gEndSaldo += last.Saldo;
        }

        /// <summary>
        /// Sichtbarkeit Spalte "Konto" abhängig davon ob alle oder nur eines ausgegeben wird
        /// </summary>
        private void SetKontoColumnVisibility()
        {
            // Without a cached layout nothing changes, not even the grid column.
            if (Global.UmsGT == null)
                return;

            // Grid column 2 is hidden when a single account is shown (mKontoID above 0) and
            // visible otherwise.
            aGrid.Columns[2].Visibility = mKontoID > 0 ? Visibility.Hidden : Visibility.Visible;
            bool flag = mKontoID > 0;
            // Bit 1 of the Flag of each layout column named "Konto" is set for a single account
            // and cleared otherwise. The checks make both steps idempotent: for all accounts Flag
            // 5 becomes 4, and for one account Flag 4 becomes 5 while 5 stays 5.
            foreach (GridColumn gc in Global.UmsGT.Columns)
            {
                if (gc.Name == "Konto")
                {
                    if (flag)
                    {
                        if ((gc.Flag & 1) != 1)
                            gc.Flag |= 1;
                    }
                    else
                    {
                        if ((gc.Flag & 1) == 1)
                            gc.Flag ^= 1;
                    }
                }
            }
        }

        /// <summary>
        /// Setze Anfangswerte aller Variablen
        /// </summary>
        /// <param name="rs"></param>
        /// <param name="bInitKat"></param>
        private void ResetValues(RecordSet rs, bool bInitKat)
        {
            // mGesUms takes the record count before any row is read.
            mGesUms = rs.RecordCount;

            mTop = 0.0;
            mLeft = 0.0;

            // Outside search mode the previous mRS is closed and rs is kept as mRS, so it stays
            // open until the next reset. In search mode mRS is left as it is and rs is not stored.
            if (!mbSuche)
            {
                if (mRS != null) mRS.Close();
                mRS = rs;
            }

            // The global totals restart at zero because GetUms adds to them for each row read with
            // bSums.
            Global.gEinnahmen = 0.0;
            Global.gAusgaben = 0.0;
            Global.gEndSaldo = 0.0;
            Global.gSumme = true;

            // The category grid is re-initialised from Global.gKat in selection mode and given a
            // fixed width of 400.
            grdKat.Init(Global.gKat, MibelixGridBase.eKategorieModus.Auswahl, false, false);
            grdKat.Width = 400.0;

            // Both row collections are emptied; Fill and FillBasisUms then refill them from rs.
            _umsaetze.Clear();
            _umsaetzeKomplett.Clear();

            ResetImage();
        }

        private void ResetImage()
        {
            // BitmapImage properties such as UriSource may only be set between BeginInit and
            // EndInit. The finished image from Global.uriPlus is put back into imgImageCol.
            BitmapImage bi3 = new BitmapImage();
            bi3.BeginInit();
            bi3.UriSource = Global.uriPlus;
            bi3.EndInit();

            imgImageCol.Source = bi3;
        }

        /// <summary>
        /// Belegung von Umsatz mit Werten aus rs
        /// </summary>
        /// <param name="rs"></param>
        /// <param name="bSaldo"></param>
        /// <param name="bSums"></param>
        /// <param name="bMarkRead"></param>
        private MibelixUmsatz GetUms(RecordSet rs, bool bSaldo, bool bSums = false, bool bMarkRead = false)
        {
            MibelixUmsatz ums = new MibelixUmsatz();

            double dbetrag = 0.0;
            string saldonach = "";
            string part = "";
            string[] array = new string[0];
            string split = "";

            // When mbPayPalKonto and mPayPalShort are both set, a row whose Buchungstext is
            // "Gebühr" returns null, and every caller skips null results.
            if (mbPayPalKonto)
            {
                if (mPayPalShort)
                {
                    if (rs.GetValue("Buchungstext") == "Gebühr")
                        return null;
                }
            }            
            ums.ID = rs.GetLong("ID");
            ums.UmbID = rs.GetLong("UmbID");
            ums.KontoID = rs.GetLong("KontoID");
            // bSaldo is recomputed from this row's KontoID, so whether the balance is shown
            // follows the right on each row's own account rather than the value passed in.
            bSaldo = Banco.Option.BralaLia.Rechte.HasRight(Banco.Option.BralaLia.mibelixRights.ConnectWithViewRights, ums.KontoID);
            ums.Datei = rs.GetValue("Datei");
            ums.Flags = rs.GetLong("Flags");
            ums.Steuer = rs.GetLong("Steuer");
            ums.FlagToolTip = GetFlagToolTip(ums.Flags, ums.Datei);
            ums.EditStatus = rs.GetLong("EditStatus");

            // Bit value 2 of EditStatus marks a split booking. Split rows show the split indicator
            // and start without details.
            ums.IsSplit = ((ums.EditStatus & 2) == 2) ? true : false;
            ums.VisIsSplit = ums.IsSplit ? Visibility.Visible : Visibility.Collapsed;
            ums.ShowDetails = !ums.IsSplit;
            ums.VisShowDetails = ums.ShowDetails ? Visibility.Visible : Visibility.Collapsed;
            
            ums.BuchungsID = rs.GetValue("BuchungsID");
            ums.Buchungsdatum = rs.GetValue("Buchungsdatum");
            ums.Wertstellungsdatum = rs.GetValue("Wertstellungsdatum");
            ums.Kategorie = rs.GetLong("Kategorie");
            // Split rows get a fixed category label; their full category text comes later from the
            // split parts.
            if (ums.IsSplit)
                ums.KatName = "(Splitbuchung)";
            else
            {
                ums.KatName = Global.gKat.NameByID(ums.Kategorie);
                ums.KatFullName = Global.gKat.FullName(ums.Kategorie);
            }

            // Name parts are tab-separated. In short mode only the first part is shown, otherwise
            // all parts are joined with spaces, so "A\tB" gives "A" or "A B". FullName always
            // holds the joined form.
            string[] arrName = rs.GetValue("Name").Split('\t');
            if (mbUmsNameKurz)
            {
                if (arrName != null)
                    ums.Name = arrName[0];
            }
            else
                ums.Name = string.Join(" ", arrName);
            ums.FullName = rs.GetValue("Name").Replace('\t', ' ');

            part = rs.GetValue("VWZ");
            array = part.Split('\t');
            // Only the first purpose line is shown in short mode or when extended details are on.
            // The remaining lines are also placed in detail rows by AddDetails, and the tooltip
            // keeps every line, one per line break.
            if (mbUmsVWZKurz || bUmsShowDetailsExtended)
            {
                ums.Verwendungszweck = array[0];
            }
            else
                ums.Verwendungszweck = string.Join(" ", array);
            ums.VWZToolTip = part.Replace('\t'.ToString(), Environment.NewLine);
            ums.VWZToolTipNull = ums.VWZToolTip;

            ums.Notiz = rs.GetValue("Notiz");

            ums.BetragAsString = rs.GetValue("Betrag");
            dbetrag = MibelixProcs.BetragWert(ums.BetragAsString);
            // Zero and positive amounts go to Haben and negative ones to Soll. For example, -12.50
            // sets Soll to -12.50 and leaves Haben at its default.
            if (dbetrag >= 0.0)
                ums.Haben = dbetrag;
            else
                ums.Soll = dbetrag;
            ums.Betrag = dbetrag;

            ums.Gebuehr = MibelixProcs.BetragWert(rs.GetValue("Gebuehr"));

            saldonach = rs.GetValue("SaldoNach");
            ums.Saldo = MibelixProcs.BetragWert(saldonach);
            ums.SaldoVor = MibelixProcs.BetragWert(rs.GetValue("SaldoVor"));
            // With the right, SaldoShow is the balance text, or empty when SaldoNach is empty.
            // Without it, Global.BETRAG_NO_SHOW replaces the balance.
            if (bSaldo)
            {
                if (string.IsNullOrEmpty(saldonach))
                    ums.SaldoShow = "";
                else
                    ums.SaldoShow = ums.Saldo.ToString();
            }
            else
            {
                ums.SaldoShow = Global.BETRAG_NO_SHOW;
            }

            split = ums.Buchungsdatum;
            ums.Währung = rs.GetValue("Währung");
            ums.Buchungstext = rs.GetValue("BuchungsText");
            ums.Kontonummer = rs.GetValue("Kontonummer");
            ums.BLZ_Konto = rs.GetValue("BLZ_Konto");
            ums.Primanota = rs.GetValue("Primanota");
            ums.EndToEndID = rs.GetValue("EndToEndID");
            ums.GVCode = rs.GetValue("GVCode");
            ums.IsRead = rs.GetLong("LeseStatus");
            ums.Kostenstelle = rs.GetLong("Kostenstelle");
            ums.AuszugNummer = rs.GetLong("AuszugNummer");
            ums.SeitenNummer = rs.GetLong("SeitenNummer");

            // RowNumber takes UmsCount before it is incremented, so after a reset to 0 the rows
            // are numbered 0, 1, 2 and so on; filtered rows take no number.
            ums.RowNumber = UmsCount++;
            ums.IsEmpty = false;
            ums.VisIsEmpty = Visibility.Collapsed;
            ums.IsNotEmpty = !ums.IsSplit;
            // IsAuswertung is true whenever AuswDatum is not empty.
            ums.IsAuswertung = !string.IsNullOrEmpty(rs.GetValue("AuswDatum"));

            ums.VisIsExpanded = Visibility.Collapsed;

            // With bSums, each amount is added to the income or the expense total. In ascending
            // order gEndSaldo is overwritten with each row's balance, so the last row read
            // provides it.
            if (bSums)
            {
                if (dbetrag < 0.0)
                    Global.gAusgaben += dbetrag;
                else
                    Global.gEinnahmen += dbetrag;

                if (mbColSortAsc)
                    Global.gEndSaldo = ums.Saldo;
            }

            // Split parts are read from mRSZusatz. Their category names form KatFullName, and
            // their count is added to mAnzDetailRows.
            if (ums.IsSplit)
            {
                // Splitbuchungen holen
                string KatFullName = "";
                ums.SplitBuchungen = AddSplitBuchungen(ums.KontoID, ums.BuchungsID, ref KatFullName);
                ums.KatFullName = KatFullName;
                mAnzDetailRows += ums.SplitBuchungen.Count;
            }

            // The name and purpose arrays split above are passed on, so the detail rows can show
            // their further parts.
            ums.Details = AddDetails(ums, arrName, array);
            // With extended details, a row can expand only if it has detail rows and mbCanExpand
            // is set; otherwise mbCanExpand alone decides.
            if (bUmsShowDetailsExtended)
                ums.CanExpand = ums.Details.Count > 0 && mbCanExpand;
            else
                ums.CanExpand = mbCanExpand;
            ums.VisCanExpand = ums.CanExpand ? Visibility.Visible : Visibility.Collapsed;

            // ShowDetails is set again here from bUmsShowDetails, replacing the value set after
            // the split check; split rows never show either kind of details.
            ums.ShowDetails = bUmsShowDetails && !ums.IsSplit;
            ums.VisShowDetails = ums.ShowDetails ? Visibility.Visible : Visibility.Collapsed;
            ums.ShowDetailsExtended = bUmsShowDetailsExtended && !ums.IsSplit;
            ums.VisShowDetailsExtended = ums.ShowDetailsExtended ? Visibility.Visible : Visibility.Collapsed;
            
            // The row's detail width is DetailsWidth minus 3, as for the no-data placeholder row.
            ums.DetailWidth = DetailsWidth - 3f;
            
            ums.ShowToolTip = Global.grdCustom.ShowToolTip;

            // Each row stores the minimum grid row height that the caller set before the loop.
            ums.ZeilenHoehe = mGrid.MinRowHeight;
            return ums;
        }

        private List<MibelixSplitBuchung> AddSplitBuchungen(int KontoID, string buchID, ref string KatFullName)
        {
            List<MibelixSplitBuchung> sb = new List<MibelixSplitBuchung>();
            MibelixSplitBuchung singlesb = new MibelixSplitBuchung();

            KatFullName = "";

            // Find always searches from the first row, and BuchungsIDs (date plus daily counter)
            // repeat across accounts, so the first row of this account and booking is sought here.
            mRSZusatz.MoveFirst();
            // The first loop skips to the first row of this account and booking, and the second
            // collects rows while both still match. The parts of one booking must therefore be
            // adjacent in mRSZusatz; with no match, the list comes back empty.
            while (!mRSZusatz.EOF && (mRSZusatz.GetLong("KontoID") != KontoID || mRSZusatz.GetValue("BuchungsID") != buchID))
                mRSZusatz.MoveNext();
            while (!mRSZusatz.EOF)
            {
                singlesb = new MibelixSplitBuchung();
                singlesb.ID = mRSZusatz.GetLong("ID");
                singlesb.Kategorie = mRSZusatz.GetLong("Kategorie");
                singlesb.KatName = Global.gKat.NameByID(singlesb.Kategorie);
                KatFullName += singlesb.KatName + "\r\n";
                singlesb.Kostenstelle = mRSZusatz.GetLong("Kostenstelle");
                singlesb.KostenstelleName = "";
                singlesb.Name = mRSZusatz.GetValue("Name");
                // Vz. wird auch von SplitBuchungen übernommen
                singlesb.VWZ = mRSZusatz.GetValue("VWZ");
                singlesb.Betrag = mRSZusatz.GetValue("Betrag");
                double dbetrag = MibelixProcs.BetragWert(singlesb.Betrag);
                // Amounts are kept as text. A zero or positive amount fills Haben and clears Soll,
                // a negative one does the reverse, and BetragAsDouble holds the parsed value.
                if (dbetrag >= 0.0)
                {
                    singlesb.Haben = singlesb.Betrag;
                    singlesb.Soll = "";
                }
                else
                {
                    singlesb.Soll = singlesb.Betrag;
                    singlesb.Haben = "";
                }
                singlesb.IBAN = mRSZusatz.GetValue("Kontonummer");
                singlesb.BetragAsDouble = MibelixProcs.BetragWert(mRSZusatz.GetValue("Betrag"));
                singlesb.Notiz = mRSZusatz.GetValue("Notiz");

                sb.Add(singlesb);

                mRSZusatz.MoveNext();
                // Reading stops at the first row that belongs to another booking or account.
                if (mRSZusatz.GetValue("BuchungsID") != buchID || mRSZusatz.GetLong("KontoID") != KontoID)
                {
                    break;
                }
            }
            // The trailing line break after the last category name is removed, so
            // "Miete\r\nStrom\r\n" becomes "Miete\r\nStrom".
            if (KatFullName.Length > 2)
                KatFullName = KatFullName.Substring(0, KatFullName.Length - 2);
            return sb;
        }

        private List<MibelixUmsatzDetails> AddDetails(MibelixUmsatz ums, string[] arrName, string[] arrVWZ)
        {
            List<MibelixUmsatzDetails> details = new List<MibelixUmsatzDetails>();
            MibelixUmsatzDetails det = new MibelixUmsatzDetails();

            // The row count is UmsZeilen - 1 when UmsZeilen is set, otherwise one less than the
            // number of purpose lines. For example, UmsZeilen 4 gives three rows, and UmsZeilen 0
            // with three purpose lines gives two. The initial 2 is always replaced.
            int iMax = 2;
            if (UmsZeilen > 0)
                iMax = UmsZeilen - 1;
            else
                iMax = arrVWZ.Length - 1;

            for (int i = 0; i < iMax; i++)
            {
                det = new MibelixUmsatzDetails();
                mAnzDetailRows++;
                // Row 0 shows the parent category, the second name part and arrVWZ[1]. Row 1 shows
                // Buchungstext, the account number and BLZ_Konto joined by "/", and arrVWZ[2].
                // Each later row i shows only arrVWZ[i + 1], or empty text when there are fewer
                // parts.
                switch (i)
                {
                    case 0:
                        det.KatName = Global.gKat.ParentName(ums.Kategorie);
                        det.Name = (arrName.Length > 1) ? arrName[1] : "";
                        det.VWZ = (arrVWZ.Length > 1) ? arrVWZ[1] : "";
                        details.Add(det);
                        mAnzDetailRows++;
                        break;
                    case 1:
                        det.KatName = ums.Buchungstext;
                        det.Name = ums.Kontonummer + "/" + ums.BLZ_Konto;
                        det.VWZ = (arrVWZ.Length > 2) ? arrVWZ[2] : "";
                        details.Add(det);
                        mAnzDetailRows++;
                        break;
                    default:
                        det.VWZ = (arrVWZ.Length > i + 1) ? arrVWZ[i + 1] : "";
                        details.Add(det);
                        mAnzDetailRows++;
                        break;
                }
                // Each detail row takes visKontoColumnVisibility as the visibility of its account
                // column.
                det.KtoColumnVis = visKontoColumnVisibility;
            }
            // mAnzDetailRows is raised for each detail row, and by three more for a non-split
            // booking.
            if (!ums.IsSplit)
                mAnzDetailRows += 3;

            return details;
        }

        /// <summary>
        /// Kostenstellenname anhand der ID holen
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        private string GetKostenstelle(int ID)
        {
            // Looks up the Kostenstellen row with this ID and returns its Name, or an empty string
            // when no row exists; the record set is disposed on both paths.
            using (RecordSet rsZusatz = new RecordSet("select * from Kostenstellen where ID = " + ID.ToString(), mDB))
            {
                rsZusatz.MoveFirst();
                if (!rsZusatz.EOF)
                {
                    return rsZusatz.GetValue("Name");
                }
            }
            return "";
        }
    }
}
