/*
 * Shows an account's or search's transactions in a grid, refreshes them in place and builds the
 * lists that are printed. Refresh runs the query held in mSQLUms and hands the recordset to Fill
 * or FillBasisUms, depending on mbBasis. RefreshRow re-reads one selected transaction and swaps
 * the new object into both _umsaetze and _umsaetzeKomplett at the same position. RefreshKategorien
 * and RefreshNotizen re-run mSQLUms and patch single fields of the existing objects. Druck fills
 * _druckumsaetze from a fresh query, the marked rows or the displayed list, and passes it to
 * MibelixDruck.DruckUms. A grid row height of zero makes UmsList return an empty list and makes
 * the two field refreshers do nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using MibelixProcs = Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Print;


namespace Mibelix.Banco.Grids
{
    public partial class MibelixUmsGrid_Detail : MibelixGridBase
    {
        private int mGesUms = 0;
        /// <summary>
        /// When true, Refresh and Druck fill through FillBasisUms / FillBasisUmsForDruck instead of
        /// Fill / FillForDruck.
        /// </summary>
        private Boolean mbBasis = false;
        private DispatcherTimer aTimer;
        /// <summary>
        /// Copied from the current user's options on every Refresh, so option changes take effect
        /// at the next Refresh.
        /// </summary>
        private Boolean mbUmsReadManual = false;
        /// <summary>
        /// Set in Refresh and true only when the user option is on and at least one of the two
        /// detail display flags is set.
        /// </summary>
        private Boolean mbMehrzeilig = false;
        private Boolean mbArchiv = false;
        private Boolean mbOfflineKonto = false;
        private Boolean mbPayPalKonto = false;
        private Boolean mbPayPalKonto_old = false;
        private Boolean mPayPalShort = false;
        private Boolean mbShowNoUms = false;
        private MibelixBereich mBereich = null;
        private MibelixUmsatz umsKat;
        private RowDefinitionCollection rdc;
        private int mKontoID = 0;
        private int _KatID = 0;
        private bool mbSuche = false;
        /// <summary>
        /// Search criteria; Druck compares its Konto with mKontoID to decide whether the print
        /// header must describe another account.
        /// </summary>
        private MibelixUmsSuche mSuche = new MibelixUmsSuche();
        int LastSuchKonto = 0;
        bool LastSuchGruppe = false;
        private Boolean mKostenstelleFilled = false;
        private int mKostenstelle = 0;
        private Boolean mHasKostenstelle = false;
        private string mSuchHeader = "";
        private bool mCancelLoad = false;
        private bool mbLoaded = false;
        private Boolean mDetailsclicked = false;
        /// <summary>
        /// Reopened by RefreshRow for the account of the refreshed transaction, after the previous
        /// recordset is closed.
        /// </summary>
        private RecordSet mRSZusatz = new RecordSet();
        /// <summary>
        /// Query re-executed by Refresh, RefreshKategorien and RefreshNotizen, so all three work on
        /// the same selection of rows.
        /// </summary>
        private string mSQLUms = "";
        private string sKategorie = "";
        private int OldKategorie = 0;
        private string OldKatName = "";
        private string OldKatFullName = "";
        /// <summary>
        /// Sort direction used by the sorting helpers; Druck ANDs it with the print flag, so
        /// printing can switch it from true to false and it stays that way afterwards.
        /// </summary>
        private Boolean UmsAbsteigend = false;
        private DataGridCellInfo editCellInfo;
        private DataGridColumn editColumn;
        private Boolean mbCancelEdit = false;
        private MibelixUmsatz editUms;
        private String UmsRootPath = "";
        private Boolean mbDoNotizChange = false;
        private Visibility visKontoColumnVisibility = Visibility.Collapsed;
        private bool bAcceptKat = true;
        private bool bFoundKat = true;
        private bool mKeyUp = false;
        private bool mKeyDown = false;
        private int UmsCount = 0;
        private Boolean mbUmsVWZKurz = false;
        private Boolean mbUmsNameKurz = false;
        private Boolean bRenewColumnVisibility = false;
        private Boolean bRenewColumnWidths = false;
        private double DetailsWidth = 0;
        private Boolean bUmsShowDetails = false;
        private Boolean bUmsShowDetailsPopup = false;
        private Boolean bUmsShowDetailsExtended = false;
        private int UmsZeilen = 0;
        private Boolean mbAutoRegel = false;
        private List<int> lMark = new List<int>();
        private bool bDoFilter = false;
        private Boolean mbVorlage = false;
        private string msVorlage = "";
        private Boolean mbCanExpand = false;
        private string msSchnellSucheAlle = "";
        private string msSchnellSuche = "";
        private List<string> lNotizen = new List<string>();
        private List<int> lUnterKats = new List<int>();
        private String TextUmlaute = "";
        private String Text2Umlaute = "";
        private bool mbUmlaute = true;
        private int iExport = 0;
        private Boolean mAdjustColumnWidths = true;
        private List<Boolean> bOptions = new List<bool>();
        private List<int> lDesignIndex = new List<int>();
        /// <summary>
        /// Second list of transactions; RefreshRow keeps its entry for the refreshed ID pointing at
        /// the same new object that is put into _umsaetze.
        /// </summary>
        private List<MibelixUmsatz> _umsaetzeKomplett = new List<MibelixUmsatz>();
        /// <summary>
        /// Transactions behind the grid; the UmsList getter returns a sorted copy via SortUmsaetze,
        /// while the setter stores the given list unsorted.
        /// </summary>
        private Umsaetze _umsaetze;
        /// <summary>
        /// Transactions handed to MibelixDruck; rebuilt by Druck on each print, sometimes as the
        /// same list object as _umsaetze.
        /// </summary>
        private Umsaetze _druckumsaetze;

        #region Controls


        #endregion

        #region Delegates



        #endregion

        #region Events

        public event GridDoubleClickEventHandler GridDblClicked;
        public event GridClickEventHandler GridClicked;
        public event GridPopupClickEventHandler PopupClicked;
        public event RefreshUnreadEventHandler RefreshUnread;
        public event RefreshSumsEventHandler RefreshSums;
        public event RefreshKategorienEventHandler RefreshKats;

        #endregion

        #region public members

        /// <summary>
        /// A grid row height of 0 yields a fresh empty Umsaetze instead of the stored rows.
        /// </summary>
        public Umsaetze UmsList
        {
            get
            {
                if (aGrid.RowHeight == 0) return new Umsaetze();

                return SortUmsaetze(_umsaetze);
            }
            set { _umsaetze = value; }
        }

        public Umsaetze DruckUms
        {
            get { return _druckumsaetze; }
        }

        public Boolean AutoRegel
        {
            get { return mbAutoRegel; }
        }

        #endregion

        #region contructor

        public MibelixUmsGrid_Detail()
        {
            Init();
        }

        #endregion

        /// <summary>
        /// Only records that the details area was clicked; the double-click handler clears the flag
        /// again.
        /// </summary>
        private void DetailsMouseKlick(object sender, MouseEventArgs args)
        {
            mDetailsclicked = true;
        }

        private void DetailsMouseDoubleKlick(object sender, MouseEventArgs args)
        {
            mDetailsclicked = false;
            // Forwards to the grid's double-click handler; the cast needs the arguments to really
            // be MouseButtonEventArgs, otherwise it throws InvalidCastException.
            aGrid_MouseDoubleClick(aGrid, (MouseButtonEventArgs)args);
        }

        public void ShowContextMenu()
        {
            ShowPopup(true);
        }

        public void setFocus()
        {
        }

        public MibelixProcs.MibelixKategorien Kategorien
        {
            set
            {
                // Stored globally, so every reader of Global.gKat sees the new categories, then
                // the category grid is reinitialised in selection mode.
                Global.gKat = value;
                grdKat.Init(Global.gKat, MibelixGridBase.eKategorieModus.Auswahl, false, false); // alle Kategorien
            }
        }

        public bool ReloadColumns
        {
            set
            {
                // Only true has an effect: it clears the key and both tables so the columns are
                // rebuilt on the next fill; false does nothing.
                if (value)
                {
                    mKey = "";
                    mGridTable = null;
                    mTable = new DataTable();
                }
            }
        }

        public void RefreshGrid()
        {
            MibelixUmsatz aUms = aGrid.SelectedItem as MibelixUmsatz;
            if (aUms != null)
            {
                // The details popup is hidden before the details are shown again; without a
                // selected transaction nothing happens.
                if (bUmsShowDetailsPopup && Exop_Ums_Details != null) Exop_Ums_Details.SetVisibility = Visibility.Hidden;
                ShowExpandableDetails(aUms);
            }
        }

        /// <summary>
        /// "späte Füllung"
        /// </summary>
        public void Refresh()
        {
            mbUmsReadManual = Serialiser.CurUser.Option.Flag.UmsReadManual;
            // Example: UmsMehrzeilig on but neither UmsShowDetailsInGrid nor
            // UmsShowDetailsExtended set gives false, so rows stay single-line.
            mbMehrzeilig = Serialiser.CurUser.Option.Flag.UmsMehrzeilig && (BralaLia.Flag.UmsShowDetailsInGrid || BralaLia.Flag.UmsShowDetailsExtended);
            mbUmsVWZKurz = Serialiser.CurUser.Option.Flag.UmsVwzKurz;
            mbUmsNameKurz = Serialiser.CurUser.Option.Flag.UmsNameKurz;

            using (RecordSet rs = new RecordSet(mSQLUms, mDB))
            {
                // Subscribed before filling so that status changes of the item container generator
                // during the fill reach ItemContainerChange.
                aGrid.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerChange);
                if (mbBasis)
                    FillBasisUms(mKey, rs);
                else
                    Fill(mKey, rs);
                aGrid.Focus();
                // Clears any override cursor so the normal cursor returns once the fill is done.
                Mouse.OverrideCursor = null;
            }
        }

        public void RefreshRow()
        {
            try
            {
                // Re-reads only the first selected ID from the database; any exception in this
                // method, including one from this query, is caught and ignored.
                using (RecordSet rs = new RecordSet("Select * from Umsätze where ID = " + SelectedRows[0].ToString(), mDB))
                {
                    mAnzDetailRows = 0;
                    Boolean bGetKommentar = false;

                    rs.MoveFirst();
                    // Cleared while the row object is being replaced and set back to true just
                    // before the new object is selected.
                    mDoUmsSelChanged = false;
                    int iIndex = -1;
                    MibelixUmsatz ums = null;

                    if (!rs.EOF)
                    {
                        if (mRSZusatz != null) mRSZusatz.Close();
                        // Extra data is loaded for the account of the re-read transaction, ordered
                        // by ID.
                        mRSZusatz = new RecordSet("select * from UmsZusatz where KontoID = " + rs.GetLong("KontoID").ToString() + " order by ID", mDB);

                        for (int i = 0; i < _umsaetze.Count; i++)
                        {
                            if (SelectedRows.Count < 1) break;

                            if (_umsaetze[i].ID == SelectedRows[0])
                            {
                                // Comment data is read only when the user has the DDData right on
                                // this transaction's account.
                                bGetKommentar = BralaLia.Rechte.HasRight(BralaLia.mibelixRights.DDData, rs.GetLong("KontoID"));

                                ums = GetUms(rs, bGetKommentar, false, false);

                                iIndex = i;
                                ums.IsSelected = true;
                                // The new object takes over the expanded state of the old one, and
                                // its detail visibility is derived from that state.
                                ums.IsExpanded = _umsaetze[i].IsExpanded;
                                ums.VisIsExpanded = ums.IsExpanded ? Visibility.Visible : Visibility.Collapsed;
                                // Remove then insert at the same index keeps the position; a
                                // transaction found at index 3 is again at index 3.
                                _umsaetze.RemoveAt(iIndex);
                                _umsaetze.Insert(iIndex, ums);
                                break;
                            }

                        }

                        // remove from/insert into _umsaetzeKomplett
                        if (iIndex > -1)
                        {
                            // Runs only if the ID was found in _umsaetze, and inserts that same
                            // object so both lists share one reference.
                            for (int i = 0; i < _umsaetzeKomplett.Count; i++)
                            {
                                if (SelectedRows.Count < 1) break;

                                if (_umsaetzeKomplett[i].ID == ums.ID)
                                {
                                    _umsaetzeKomplett.RemoveAt(i);
                                    _umsaetzeKomplett.Insert(i, _umsaetze[iIndex]);
                                    break;
                                }

                            }
                        }


                    }
                    mDoUmsSelChanged = true;
                    // If the ID was not found, ums is still null and the grid selection is
                    // cleared.
                    aGrid.SelectedItem = ums;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Copies the shown fields into the existing object at index instead of replacing it, and
        /// sets RowNumber to that index.
        /// </summary>
        private void UpdateAfterDetails(int index, MibelixUmsatz ums)
        {
            _umsaetze[index].RowNumber = index;
            _umsaetze[index].Verwendungszweck = ums.Verwendungszweck;
            _umsaetze[index].Betrag = ums.Betrag;
            _umsaetze[index].BetragAsString = ums.BetragAsString;
            _umsaetze[index].Soll = ums.Soll;
            _umsaetze[index].Haben = ums.Haben;
            _umsaetze[index].Kontonummer = ums.Kontonummer;
            _umsaetze[index].BLZ_Konto = ums.BLZ_Konto;
            _umsaetze[index].Name = ums.Name;
            _umsaetze[index].FullName = ums.FullName;
            _umsaetze[index].Kategorie = ums.Kategorie;
            _umsaetze[index].KatFullName = ums.KatFullName;
            _umsaetze[index].KatName = ums.KatName;
            _umsaetze[index].Notiz = ums.Notiz;
            _umsaetze[index].Buchungsdatum = ums.Buchungsdatum;
            _umsaetze[index].BuchungsID = ums.BuchungsID;
            _umsaetze[index].Datei = ums.Datei;
            _umsaetze[index].Steuer = ums.Steuer;
        }

        public void RefreshKategorien()
        {
            if (mGrid.RowHeight == 0) return;
            using (RecordSet rs = new RecordSet(mSQLUms, mDB))
            {
                foreach (MibelixUmsatz ums in _umsaetze)
                {
                    rs.MoveFirst();
                    // Each lookup starts again at the first record before searching by ID;
                    // transactions missing from the result are left unchanged.
                    rs.Find("ID", ums.ID.ToString());

                    if (!rs.EOF)
                    {
                        ums.Kategorie = rs.GetLong("Kategorie");
                        // The category name is updated only for transactions that are not split
                        // and whose category still exists; otherwise the old KatName stays.
                        if (!ums.IsSplit)
                        {
                            if (Global.gKat.ItemById((int)ums.Kategorie) != null) ums.KatName = Global.gKat.NameByID((int)ums.Kategorie);
                        }
                    }
                }
            }
        }

        public void RefreshNotizen()
        {
            if (mGrid.RowHeight == 0) return;
            using (RecordSet rs = new RecordSet(mSQLUms, mDB))
            {
                foreach (MibelixUmsatz ums in _umsaetze)
                {
                    rs.MoveFirst();
                    rs.Find("ID", ums.ID.ToString());

                    if (!rs.EOF)
                    {
                        // Only the note is taken from the database; all other fields of the object
                        // keep their current values.
                        ums.Notiz = rs.GetValue("Notiz");
                    }
                }
            }
        }

        public void FinishEditing()
        {
            // Does nothing unless an edit is in progress; any exception while the edit column is
            // switched is ignored.
            if (mbEdit)
            {
                try
                {
                    editColumn.IsReadOnly = true;
                    DataGridRow editingRow = mGrid.ItemContainerGenerator.ContainerFromIndex(mEditRow) as DataGridRow;
                    FrameworkElement editingElement = editCellInfo.Column.GetCellContent(editCellInfo.Item);
                    DataGridCellEditEndingEventArgs commitEdit = new DataGridCellEditEndingEventArgs(aGrid.Columns[mEditCol], editingRow, editingElement, DataGridEditAction.Commit);
                    editColumn.IsReadOnly = false;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Dispatcher exception
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Shows the full exception text after the FEHLER prefix; Handled = true stops the
            // exception from ending the application.
            String sErr = FEHLER + e.Exception.ToString();
            MessageBox.Show(sErr, "MibelixUmsGrid_Detail", MessageBoxButton.OK, MessageBoxImage.Error);

            e.Handled = true;
        }
        /// <summary>
        /// Alle Buchungen, die dem jeweiligen Kriterium entsprechen können so gedruckt werden wie sie im Grid dargestellt werden.
        /// Vor dem Druck wird ein Select auf die restlichen Daten des Kontos oder der Suche durchgeführt
        /// </summary>
        /// <param name="opt"></param>
        /// <param name="Header"></param>
        /// 
        /// <param name="BlockHeader"></param>
        /// <param name="Footer"></param>
        /// <param name="sSumme"></param>
        public void Druck(DruckOptionen opt, string[] Header, string[] BlockHeader, string[] Footer, string[] sSumme)
        {
            // A row height below 5 means the grid is not shown as filled, so nothing is printed.
            if (aGrid.RowHeight < 5) return;

            Boolean bAbw = (BralaLia.Flag.UmsDruckAbsteigend ? !UmsAbsteigend : UmsAbsteigend);

            // Range printing re-queries the account for opt.Zeitraum instead of using the rows
            // already in the grid.
            if (opt.Bereich == DruckBereich.Bereich)
            {
                // Descending order is kept only if the print flag allows it; the change persists
                // in the field.
                UmsAbsteigend = (UmsAbsteigend && BralaLia.Flag.UmsDruckAbsteigend);
                string sBasSQL = "";

                // Both variants differ only in the last argument passed to GetRS.
                if (opt.Darstellung == DruckDarstellung.Auszug)
                    sBasSQL = GetRS(mKontoID, opt.Zeitraum, false, true);
                else
                    sBasSQL = GetRS(mKontoID, opt.Zeitraum, false, false);

                using (RecordSet rs = new RecordSet(sBasSQL, mDB))
                {
                    if (mbBasis)
                        FillBasisUmsForDruck(mKey, rs);
                    else
                        FillForDruck(mKey, rs);

                    // An empty result ends the print here, before sorting and before MibelixDruck
                    // is called.
                    if (_druckumsaetze.Count == 0) return;

                    _druckumsaetze = SortUmsaetze(_druckumsaetze);

                    // In this branch only single-line printing reaches MibelixDruck, and null is
                    // passed in place of mTable.
                    if (opt.Einzeilig)
                    {
                        MibelixDruck.DruckUms(mGrid, _druckumsaetze, null, opt, SelectedRowNumbers, lColumns, BlockHeader, Header, Footer, sSumme, false, aGrid.Columns[2].Visibility == Visibility.Visible);
                    }
                }
            }
            else
            {
                // Multi-line printing of marked rows collects the list from GetSortedUms(true) and
                // flags every entry as selected.
                if (!opt.Einzeilig && (opt.Bereich == DruckBereich.Markierung))
                {
                    _druckumsaetze = new Umsaetze();
                    int iAnzUms = _umsaetze.Count;
                    List<MibelixUmsatz> lSortedUms = GetSortedUms(true);
                    foreach (MibelixUmsatz asUms in lSortedUms)
                    {
                        asUms.IsSelected = true;
                        _druckumsaetze.Add(asUms);
                    }

                    // nach ID sortieren
                    if (opt.Darstellung == DruckDarstellung.Auszug)
                    {
                        // OrderBy is stable, so transactions with equal BuchungsID keep their
                        // previous order; for example, IDs 7, 3, 7 become 3, 7, 7 with both 7s in
                        // their old order.
                        List<MibelixUmsatz> lSortedList = _druckumsaetze.OrderBy(si => si.BuchungsID).ToList();
                        _druckumsaetze = new Umsaetze();
                        foreach (MibelixUmsatz asUms in lSortedList)
                        {
                            _druckumsaetze.Add(asUms);
                        }
                    }
                }
                else
                {
                    if (opt.Darstellung == DruckDarstellung.Auszug)
                    {
                        // The whole displayed list is ordered by BuchungsID and then passed
                        // through SortUmsaetze.
                        List<MibelixUmsatz> lSortedList = _umsaetze.OrderBy(si => si.BuchungsID).ToList();
                        _druckumsaetze = new Umsaetze();
                        foreach (MibelixUmsatz asUms in lSortedList)
                        {
                            _druckumsaetze.Add(asUms);
                        }

                        _druckumsaetze = SortUmsaetze(_druckumsaetze);

                    }
                    else
                    {

                        // Same restriction of descending order as in the range branch.
                        UmsAbsteigend = (UmsAbsteigend && BralaLia.Flag.UmsDruckAbsteigend);
                        if (opt.Bereich == DruckBereich.Markierung)
                        {
                            MibelixUmsatz asUms;
                            // All IsSelected flags are cleared first, then set only for the grid's
                            // selected items, so the print sees exactly the current selection.
                            for (int i = 0; i < _umsaetze.Count; i++)
                            {
                                asUms = mGrid.Items[i] as MibelixUmsatz;
                                asUms.IsSelected = false;
                            }

                            foreach (MibelixUmsatz aUms in aGrid.SelectedItems)
                            {
                                aUms.IsSelected = true;
                            }

                            // The displayed list itself is printed without resorting, and
                            // selection marks are carried on its objects.
                            _druckumsaetze = _umsaetze;
                        }
                        else
                            _druckumsaetze = SortUmsaetze(_umsaetze);

                        // With the account column visible the rows may come from several accounts,
                        // so the header names no single account.
                        Boolean bKontoSpalte = IsKontoSpalteVisible();
                        // im Header den 3. Eintrag (sKonto) bei Kontospalte anders belegen
                        if (bKontoSpalte)
                        {
                            Header[1] = "Alle Konten";
                            Header[2] = "";
                        }
                        else if (mbSuche && mSuche.Konto != 0)
                        {
                            // The header is rebuilt only when the searched account differs from
                            // the grid's own account.
                            if (mSuche.Konto != mKontoID)
                            {
                                Header = GetHeaderUms(Header);
                            }
                        }

                        // Unlike the single-line range print, this call passes mTable.
                        MibelixDruck.DruckUms(mGrid, _druckumsaetze, mTable, opt, SelectedRowNumbers, lColumns, BlockHeader, Header, Footer, sSumme, false, aGrid.Columns[2].Visibility == Visibility.Visible);
                    }
                }
            }
        }

        /// <summary>
        /// 28.01.2017
        /// </summary>
        /// <param name="Header"></param>
        /// <returns></returns>
        private String[] GetHeaderUms(String[] Header)
        {
            string sInstitut, sBLZ, sKtoNummer, sRecordsetFilter;

            // The header is built from the account chosen in the search; the passed array is
            // changed in place and the same array is returned.
            MibelixProcs.KontoDaten aKto = Global.gKonten.ItemByID(mSuche.Konto);

            sInstitut = "Institut: " + aKto.BankName;
            sBLZ = "BLZ " + aKto.BLZ_Konto;
            sRecordsetFilter = aKto.IBAN;
            // A non-empty IBAN is printed in formatted form; with an empty IBAN the account number
            // is used instead, for example "Konto: " + KontoNummer + " / " + KontoName.
            if (sRecordsetFilter != "") sKtoNummer = "Konto: " + Banco.Sepa.SepaCheck.FormatIBAN(sRecordsetFilter, false) + " / " + aKto.KontoName;
            else sKtoNummer = "Konto: " + aKto.KontoNummer + " / " + aKto.KontoName;

            // Writes indices 1 to 3, and index 4 only when the owner flag is set, so the array
            // needs at least four elements, or five with the flag.
            Header[1] = sKtoNummer;
            Header[2] = sInstitut;
            Header[3] = "";

            if (BralaLia.Flag.DruckUmsKontoinhaber)
            {
                Header[4] = "Kontoinhaber " + aKto.Inhaber;
            }

            return Header;
        }



    }
}
