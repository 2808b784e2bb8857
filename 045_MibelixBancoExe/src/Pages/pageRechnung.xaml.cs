/*
 * Shows bills in a grid, either for the active account or for all accounts, and lets the user
 * create, edit, delete, copy, mark, reassign and execute them against a paying account picked in
 * cboKonto. ZeigeDaten reloads the grid through clsRechnung and refills the ID, sum and
 * merged-text lists by ref. After most changes the page reloads, reapplies a marking, and then
 * recalculates sums through ShowSums, which also sets button states, picks a reference account and
 * rewrites the status label. The mLoaded flag keeps the combo box handlers idle until the first
 * load, and _UpdateSums lets programmatic selection skip sum recalculation.
 */
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Mibelix.Banco.Exe.Pages
{
    /// <summary>
    /// Interaktionslogik für pageRechnung.xaml
    /// </summary>
    public partial class pageRechnung : MibelixPageBase
    {
        #region private Members

        /// <summary>
        /// Set only after the first ZeigeDaten in Init and in the Loaded handler; until then
        /// cboShow and cboKonto selection events are ignored.
        /// </summary>
        bool mLoaded = false;
        /// <summary>
        /// Result of the last clsRechnung.ZeigeDaten call; it enables the csv, print and
        /// account-reassignment menu entries.
        /// </summary>
        bool mDatenDa = false;
        /// <summary>
        /// Holds the ID of a double-clicked row only while Change runs; -1 tells Change to use the
        /// first selected row instead.
        /// </summary>
        int mDoubleClickID = -1;
        /// <summary>
        /// Last marking key chosen from the btn menu, reapplied after status and account changes;
        /// -1 means none, and DoMarkierung ignores negative keys.
        /// </summary>
        int mFilterKey = -1;
        /// <summary>
        /// Account IDs returned by clsRechnung.AnzahlVerechnungsKonten; its Count is passed to
        /// every balance refresh, and its entries fill the reassignment submenu.
        /// </summary>
        List<int> _VerechKonten = new List<int>();
        /// <summary>
        /// Selected-row count as of the last EnableButtons call; ShowPopup uses it to enable the
        /// status, copy and reassignment entries.
        /// </summary>
        int _iRechSelected = 0;

        /// <summary>
        /// Filled by ref in ZeigeDaten and handed to frmRechnungNeu together with RechnungIDs.
        /// </summary>
        string mSQL = "";
        /// <summary>
        /// Header brush looked up in Init and passed to every load; it is null if the resource is
        /// not found, because the lookup uses an as cast.
        /// </summary>
        SolidColorBrush scb;

        /// <summary>
        /// These three lists are replaced with new instances before each load and then filled by
        /// ref by clsRechnung.ZeigeDaten.
        /// </summary>
        List<int> RechnungIDs = new List<int>();
        List<string> sMerged = new List<string>();
        List<double> dSumme = new List<double>();

        /// <summary>
        /// Total of the marked bills, written by clsRechnung.ShowSums; a non-zero value switches
        /// the status label to the total and the balance after sending, and Senden passes it to the
        /// send dialog.
        /// </summary>
        double _Summe = 0;
        /// <summary>
        /// Cleared by SelectEinzel while it selects a row, so the grid click and header handlers
        /// skip ShowSums during that call.
        /// </summary>
        bool _UpdateSums = true;

        /// <summary>
        /// Mirrors the user option for adding the Skonto text to the payment reference;
        /// ToggleSkonto keeps the two in step.
        /// </summary>
        bool mSkonto = false;
        /// <summary>
        /// When true, the Loaded handler applies marking key 12 after loading.
        /// </summary>
        bool mFill = false;

        /// <summary>
        /// Active account looked up in KontoChanged and Init; its Gegenkonto preselects the paying
        /// account in cboKonto.
        /// </summary>
        KontoDaten kdRechKonto = null;
        #endregion
        #region Constructors

        public pageRechnung()
        {
            InitializeComponent();
            Init();
        }

        /// <summary>
        /// Init runs before mFill is assigned; this causes no problem because mFill is read only in
        /// the Loaded handler.
        /// </summary>
        public pageRechnung(bool bFill)
        {
            InitializeComponent();
            Init();

            mFill = bFill;

        }
        #endregion
        #region public methods
        /// <summary>
        /// Remembers the selected row IDs and reselects them after the reload, so a refresh does
        /// not lose the user's selection.
        /// </summary>
        public override void Aktualisiere()
        {
            List<int> SelIds = new List<int>();
            if (grdDaten.SelectedRowIDs.Count > 0)
                SelIds = grdDaten.SelectedRows;

            ZeigeDaten();

            if (SelIds.Count > 0)
                grdDaten.SelectRowsWithID(SelIds);
        }
        /// <summary>
        /// Returns without printing when the range dialog is cancelled; otherwise it prints the
        /// grid with the common header and footer lines around the page title and the amount
        /// footer.
        /// </summary>
        public override void Drucken()
        {
            DruckOptionen opt = clsDruck.WähleDruckBereich(DruckModus.Count, grdDaten);
            if (!opt.Result)
                return;


            // header
            string[] header = new[] { "Fällige Rechnungen" };

            string[] sKartenNr = clsDruck.GetHeader();
            string[] sKartenNrStop = clsDruck.GetFooter();

            string[] footer = new[] { "Betrag" };

            grdDaten.Druck(opt, sKartenNr, header, sKartenNrStop, footer);

        }


        /// <summary>
        /// If the active account is a single account that is not a bill account (and its ID is not
        /// 0), the page switches User.AlleKonten to true and shows all bills rather than filtering
        /// by that account.
        /// </summary>
        public override void KontoChanged()
        {
            if (User.AlleKonten || User.AktivKonto?.KontoTyp == Procs.mibelixKontoTyp.Rechnungen || User.AktivKontoId == 0)
            {
                ZeigeDaten();
            }
            else
            {
                User.AlleKonten = true;
                ZeigeDaten();
            }

            // Still filtered to one account: preselect that account's Gegenkonto as the paying
            // account in cboKonto.
            if (!User.AlleKonten)
            {

                kdRechKonto = User.Konten.ItemByID(User.AktivKontoId);
                int iRef = kdRechKonto != null ? kdRechKonto.Gegenkonto : 0;
                if (iRef > 0)
                {
                    cboKonto.SelectKontoWithID(iRef);

                }
            }
            // The handler is called directly with null arguments only to rewrite the status label;
            // it ignores sender and e.
            cboKonto_SelectionChanged(null, null);

        }
        public override bool PageClosing()
        {
            return true;
        }

        public override void RefreshLayout()
        {
        }

        /// <summary>
        /// Returns the list object of the latest load; a caller that keeps the reference still
        /// holds the old list after the next ZeigeDaten, because each load replaces it.
        /// </summary>
        public List<int> RechIDs { get { return RechnungIDs; } }

        public void AddRechnung(int ID)
        {
            try
            {
                
            }
            catch { }
        }

        /// <summary>
        /// Turns _UpdateSums off around the selection so that any grid click or header handler
        /// triggered by it skips ShowSums, then turns it back on.
        /// </summary>
        public void SelectEinzel(int ID)
        {
            _UpdateSums = false;
            grdDaten.SelectRowWithID(ID);
            _UpdateSums = true;
        }
        #endregion
        #region Initialisierungen

        /// <summary>
        /// The order matters: the grid is initialised and scb resolved before ZeigeDaten uses them,
        /// and mLoaded is set only after that first load so combo handlers cannot reload earlier.
        /// The final steps mirror KontoChanged by preselecting the active account's Gegenkonto and
        /// rewriting the label.
        /// </summary>
        void Init()
        {
            dock.Init(spDock, spHeader);

            // cboKonto lists only Giro accounts; Senden and the status label read the paying
            // account from it.
            User.Konten.Anzeige(cboKonto, false, Procs.mibelixKontoTyp.Giro);

            FillToolBar();

            clsRechnung.SetContextMenu(btn, MenuClickHandler);

            grdDaten.Init(MibelixGridBase.eModus.eRechnung);

            grdDaten.SelectionMode = DataGridSelectionMode.Extended;

            grdDaten.SetColumnVisibility("Auftragsdatum", Visibility.Hidden);

            scb = grdDaten.TryFindResource("KontoGridHeaderBackgroundBrush") as SolidColorBrush;

            _VerechKonten = clsRechnung.AnzahlVerechnungsKonten();

            mSkonto = BralaLia.Serializer.CurUser.Option.Flag.RechSkontoInVwz;

            ZeigeDaten();


            mLoaded = true;

            clsRechnung.bFirstLoad = false;

            if (!User.AlleKonten)
            {

                kdRechKonto = User.Konten.ItemByID(User.AktivKontoId);
                int iRef = kdRechKonto != null ? kdRechKonto.Gegenkonto : 0;
                if (iRef > 0)
                {
                    cboKonto.SelectKontoWithID(iRef);

                }
            }
            cboKonto_SelectionChanged(null, null);
        }


        /// <summary>
        /// The second argument of each Add is the key that tbUnten_Click switches on; "zusatz"
        /// opens a popup built by ShowPopup through tbUnten_Popup.
        /// </summary>
        void FillToolBar()
        {
            tbUnten.Add("_Neu", "neu", "new");
            tbUnten.Add("_Ändern", "change", "edit");
            tbUnten.Add("_Löschen", "delete");
            tbUnten.Add("A_usführen", "send", "senden");
            tbUnten.AddPopup("_Mehr ...", "zusatz");

        }
        #endregion



        /// <summary>
        /// Loads the data again now that the page is shown; with mFill set, it then applies marking
        /// key 12, which also recalculates the sums.
        /// </summary>
        void MibelixPage_Loaded(object sender, RoutedEventArgs e)
        {

            mLoaded = true;

            ZeigeDaten();

            if (mFill)
                DoMarkierung(12);
        }

        /// <summary>
        /// KontoID 0 asks for bills of all accounts; cboShow.SelectedIndex picks the view, where
        /// index 0 is the view in which Ausführen and Ändern can be enabled.
        /// </summary>
        void ZeigeDaten()
        {
            RechnungIDs = new List<int>();
            dSumme = new List<double>();
            sMerged = new List<string>();

            int KontoID = User.AlleKonten == false ? User.AktivKontoId : 0;
            mDatenDa = clsRechnung.ZeigeDaten(grdDaten, KontoID, cboShow.SelectedIndex, scb, ref mSQL, ref RechnungIDs, ref dSumme, ref sMerged);
        }

        #region toolbar functions
        void tbUnten_Click(string key)
        {

            switch (key)
            {
                case "send":
                    Senden();
                    break;
                case "neu":
                    New();
                    break;
                case "change":
                    Change();
                    break;
                case "delete":
                    Delete();
                    break;
                case "zusatz":
                    break;
            }
        }

        /// <summary>
        /// Opens the editor with ID 0 for a new bill; only when the dialog reports Reshow does it
        /// reload and refresh the list and balances of the Verrechnungskonten.
        /// </summary>
        void New()
        {
            frmRechnungNeu frmRN = new frmRechnungNeu(mSQL, RechnungIDs, 0);
            frmRN.ShowDialog();
            if (frmRN.Reshow)
            {
                ZeigeDaten();
                _VerechKonten = clsRechnung.AnzahlVerechnungsKonten();
                clsRechnung.VerechnungKontoSaldoAktualisieren(_VerechKonten.Count);
            }

        }

        /// <summary>
        /// A double-clicked row takes precedence; otherwise the first selected row is edited, and
        /// nothing happens without a selection.
        /// </summary>
        void Change()
        {
            List<int> Selected = grdDaten.SelectedRows;
            int TypID = mDoubleClickID;
            if (mDoubleClickID < 0)
            {
                if (Selected.Count < 1)
                    return;

                TypID = Selected[0];
            }

            frmRechnungNeu frmRN = new frmRechnungNeu(mSQL, RechnungIDs, TypID);
            frmRN.ShowDialog();
            if (frmRN.Reshow)
            {
                ZeigeDaten();
                _VerechKonten = clsRechnung.AnzahlVerechnungsKonten();
                clsRechnung.VerechnungKontoSaldoAktualisieren(_VerechKonten.Count);
            }
        }

        /// <summary>
        /// Asks once for all selected rows, with a plural text when there are several, and then
        /// deletes each row by ID. Afterwards it reloads, recalculates sums and reapplies marking
        /// key 2 before the account balances are refreshed.
        /// </summary>
        void Delete()
        {

            List<int> Selected = grdDaten.SelectedRows;
            if (Selected.Count < 1)
                return;

            string quest = Selected.Count > 1 ? "Möchten Sie die " + Selected.Count.ToString() + " markierten Rechnungen wirklich löschen?" : "Möchten Sie die markierte Rechnung wirklich löschen?";

            if (MessageBox.Show(quest, "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                foreach (int i in Selected)
                {
                    User.Db.Execute("DELETE FROM Rechnungen WHERE ID=" + i.ToString());
                }

                ZeigeDaten();
                ShowSums();
                DoMarkierung(2);

                clsRechnung.VerechnungKontoSaldoAktualisieren(_VerechKonten.Count);

            }
        }


        /// <summary>
        /// Needs both a selection and a paying account in cboKonto. The send dialog gets that
        /// account, the marked total and the selected IDs.
        /// </summary>
        void Senden()
        {
            List<int> Selected = grdDaten.SelectedRows;
            if (Selected.Count < 1)
                return;

            KontoDaten kd = cboKonto.SelectedItem as KontoDaten;
            if (kd == null)
                return;

            frmRechnungSend frmS = new frmRechnungSend(kd.KontoID, _Summe, Selected);
            frmS.ShowDialog();

            if ((bool)frmS.DialogResult)
            {
                int KontoIDAusf = frmS.KontoID;

                // For executed orders, each bill goes first through clsRechnung.UpdateRechnung;
                // only when that returns false is the bill set to status 1 here, with the
                // executing account and today's date as the order date.
                if (frmS.Ausgefuehrt)
                {
                    foreach (int ID in Selected)
                    {
                        if (!clsRechnung.UpdateRechnung(ID))
                            User.Db.Execute("UPDATE Rechnungen SET Status = 1, KontoIDAusf = " + KontoIDAusf.ToString() + ", AuftragDatum = '" + MibelixProcs.TodayHbci() + "' WHERE ID=" + ID.ToString());

                    }   // für jede Rechnung
                }
                else
                {
                    // Not executed: each bill still goes through UpdateRechnung, but no fallback
                    // status is written.
                    foreach (int ID in Selected)
                    {
                        clsRechnung.UpdateRechnung(ID);
                    }
                }

                // Reloads, recalculates sums and reapplies marking key 2, then refreshes the
                // balances and the displayed order count.
                ZeigeDaten();
                ShowSums();
                DoMarkierung(2);
                clsRechnung.VerechnungKontoSaldoAktualisieren(_VerechKonten.Count);
                clsAnzeige.ZeigeAnzahlAufträge(); 

            }

        }


        void NeuKonto()
		{
            clsHbSubs.NeuesOfflineKonto(Procs.mibelixKontoTyp.Rechnungen);
        }


		/// <summary>
		/// Status 0 moves bills back to due (menu key "Status") and 1 marks them done (menu key
		/// "Erledigt"). Rows whose ID is not above 0 are skipped, and the page is refreshed only if
		/// at least one row was updated, with the last marking key reapplied.
		/// </summary>
		void ChangeStatus(int status)
        {
            
            bool bSomethingDone = false;
            List<int> Selected = grdDaten.SelectedRows;
            foreach (int ID in Selected)
            {
                if (ID > 0)
                {
                    User.Db.Execute("UPDATE Rechnungen SET Status = " + status.ToString() + " WHERE ID=" + ID.ToString());
                    bSomethingDone = true;
                }

            }

            if (bSomethingDone)
            {

                ZeigeDaten();
                ShowSums();
                DoMarkierung(mFilterKey);

                clsRechnung.VerechnungKontoSaldoAktualisieren(_VerechKonten.Count);

            }
        }


        /// <summary>
        /// For each selected bill, its payment row (joined through ZahlID) is copied first and then
        /// the bill itself, pointing at the new payment. New IDs start one above the highest ID of
        /// each table and increase per copied bill. Example: highest Zahlungen ID 40 and Rechnungen
        /// ID 17 with two bills selected gives payments 41 and 42 and bills 18 and 19, with ZahlID
        /// 41 and 42.
        /// </summary>
        void Copy()
        {

            List<int> _Selected = grdDaten.SelectedRows;

            if (_Selected.Count < 1)
                return;

            int iZahlID = clsDb.FindLastID("Zahlungen") + 1;
            int iRechID = clsDb.FindLastID("Rechnungen") + 1;
            bool TransOffen = false;

            try
            {
                // All copies are written in one transaction, so an error leaves no payment row
                // without its bill.
                TransOffen = User.Db.BeginTrans();

                foreach (int RowID in _Selected)
                {

                    // The join makes the payment columns (Betrag, Vwz, Turnus and others) and the
                    // bill columns readable from one record; a bill without a matching payment
                    // returns no row, is skipped, and uses up no ID.
                    Db.RecordSet recR = new Db.RecordSet("SELECT * FROM Rechnungen R INNER JOIN Zahlungen Z ON R.ZahlID = Z.ID where R.ID = " + RowID.ToString(), User.Db);

                    recR.MoveFirst();
                    if (!recR.EOF)
                    {

                        using (Db.RecordSet recZ = new Db.RecordSet("Select * from Zahlungen", User.Db))
                        {

                            recZ.AddNew();
                            recZ.SetLong("ID", iZahlID);
                            recZ.SetLong("Typ", recR.GetLong("Typ"));
                            recZ.SetLong("EmpfID", recR.GetLong("EmpfID"));
                            recZ.SetLong("KontoID", recR.GetLong("KontoID"));
                            recZ.SetValue("Betrag", recR.GetValue("Betrag"));
                            recZ.SetValue("Währung", recR.GetValue("Währung"));
                            recZ.SetValue("Vwz", recR.GetValue("Vwz"));
                            recZ.SetLong("Turnus", recR.GetLong("Turnus"));
                            recZ.SetValue("Datum", recR.GetValue("Datum"));
                            recZ.SetValue("Erstmals", recR.GetValue("Erstmals"));
                            recZ.SetValue("NextTermin", recR.GetValue("NextTermin"));
                            recZ.SetLong("Kategorie", recR.GetLong("Kategorie"));
                            recZ.SetValue("TextSchl", recR.GetValue("TextSchl"));
                            recZ.Update();
                        }


                        using (Db.RecordSet recRNEU = new Db.RecordSet("select * from Rechnungen", User.Db))
                        {

                            recRNEU.AddNew();
                            recRNEU.SetLong("ID", iRechID);
                            recRNEU.SetLong("Typ", recR.GetLong("Typ"));
                            recRNEU.SetLong("EmpfID", recR.GetLong("EmpfID"));
                            recRNEU.SetLong("KontoID", recR.GetLong("KontoID"));
                            recRNEU.SetLong("ZahlID", iZahlID);
                            recRNEU.SetLong("Flags", recR.GetLong("Flags"));
                            recRNEU.SetValue("Skonto", recR.GetValue("Skonto"));
                            recRNEU.SetValue("SkontoDatum", recR.GetValue("SkontoDatum"));
                            recRNEU.SetValue("Faellig", recR.GetValue("Faellig"));
                            recRNEU.SetValue("Notiz", recR.GetValue("Notiz"));
                            recRNEU.SetLong("Status", recR.GetLong("Status"));
                            recRNEU.Update();
                        }

                        iZahlID++;
                        iRechID++;

                    }
                }
                // TransOffen is reset right after the commit, so an exception from the refresh
                // below does not trigger a rollback of work that is already committed.
                User.Db.CommitTrans();
                TransOffen = false;

                Aktualisiere();
                ShowSums();
            }
            catch (Exception ex)
            {
                // Rolls back only when BeginTrans reported an open transaction.
                if (TransOffen) User.Db.RollbackTrans();
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "Rechnung kopieren", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        #endregion

        /// <summary>
        /// The ID is set only for the duration of Change and then reset to -1, so later toolbar
        /// edits use the selection again.
        /// </summary>
        void grdDaten_GridDblClicked(int Row, int ID)
        {
            mDoubleClickID = ID;
            Change();
            mDoubleClickID = -1;
        }

        void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            ShowPopup(key, clickEvent, false);
        }

        /// <summary>
        /// The menu is rebuilt on every open, so its entries reflect the current view, selection
        /// count and data state; the keys are handled by PopupClick. bGrid decides whether the menu
        /// is attached to the grid or to the toolbar.
        /// </summary>
        void ShowPopup(string key, MibelixContextMenu.PopupClickEvent clickEvent, bool bGrid = true)
        {
            MibelixContextMenu cxm = new MibelixContextMenu(clickEvent);
            cxm.AddMenu("Neu", "new");
            cxm.AddMenu("Ändern", "change");
            cxm.AddMenu("Löschen", "delete", tbUnten.Button("delete").IsEnabled);
            cxm.AddSeparator();

            // Views other than 0 offer moving bills back to due (status 0); view 0 offers marking
            // them done (status 1).
            if (cboShow.SelectedIndex > 0)
                cxm.AddMenu("Rechnung(en) zu fällige Rechnungen verschieben", "Status", _iRechSelected > 0);
            else
                cxm.AddMenu("Rechnung(en) als erledigt markieren", "Erledigt", _iRechSelected > 0);

            cxm.AddSeparator();

            if (_iRechSelected > 0 && cboShow.SelectedIndex < 1)
            {
                cxm.AddMenu("Rechnung(en) kopieren", "Copy");
                cxm.AddSeparator();
            }
            cxm.AddMenu("Neues Rechnungskonto anlegen", "kto_neu");

            // Reassignment is offered only in view 0, when data is loaded, at least one
            // Verrechnungskonto exists and rows are selected.
            if (cboShow.SelectedIndex == 0)
            {
                if (mDatenDa && _VerechKonten.Count > 0 && _iRechSelected > 0)
                {
                    // Common account of the checked rows, or -1 when they differ or none are
                    // checked; AddKonten uses it to choose the entries.
                    int KtoNr = IsMultiVerechKonto();
                    MenuItem miKonto = cxm.AddMenu("Rechnungskonto ändern", "zuordtop", cboShow.SelectedIndex == 0);
                    AddKonten(cxm, miKonto, KtoNr);
                    cxm.AddSeparator();
                }
            }

            cxm.AddMenu("Rechnungskonten aktualisieren", "AktKonto");

            cxm.AddSeparator();
            cxm.AddMenu("Ausführen", "Ausfuehren", tbUnten.Button("send").IsEnabled);
            cxm.AddSeparator();
            cxm.AddMenu("Tabelle als csv exportieren", "csv", mDatenDa);
            cxm.AddSeparator();
            cxm.AddMenu("Drucken", "print", mDatenDa);
            cxm.AddSeparator();
            cxm.AddCheckBox("'Abzgl. Skonto' im Verwendungszweck hinzufügen", "skonto", mSkonto);

            if (bGrid)
                grdDaten.CtxMenu = cxm.GetContextMenu;
            else
                tbUnten.SetContextMenu(cxm.GetContextMenu);

        }


        /// <summary>
        /// Fixed keys map to the page's actions; any other key is tried as a dynamic reassignment
        /// key.
        /// </summary>
        void PopupClick(string key)
        {
            switch (key)
            {
                case "new":
                    New();
                    break;
                case "delete":
                    Delete();
                    break;
                case "change":
                    Change();
                    break;
                case "Status":
                    ChangeStatus(0);
                    break;
                case "Erledigt":
                    ChangeStatus(1);
                    break;
                case "Copy":
                    Copy();
                    break;
                case "Ausfuehren":
                    Senden();
                    break;
                case "AktKonto":
                    clsRechnung.VerechnungKontoSaldoAktualisieren(_VerechKonten.Count);
                    break;
                case "kto_neu":
                    NeuKonto();
                    break;
				case "print":
					Drucken();
					break;
                case "csv":
                    grdDaten.ExportCSV(false);
                    break;
                case "skonto":
                    ToggleSkonto();
                    break;

                default:
                    // Keys built by AddKonten look like "zuord:7" and assign the selected bills to
                    // account 7; "zuord:0" removes the assignment. The length check keeps
                    // Substring safe, and a suffix that is not a number is ignored.
                    if (key.Length > 6)
                    {
                        if (key.Substring(0, 6) == "zuord:")
                        {
                            int KtoNr = 0;
                            if (int.TryParse(key.Substring(6), out KtoNr))
                            {
                                Zuordnen(KtoNr);
                                clsRechnung.VerechnungKontoSaldoAktualisieren(_VerechKonten.Count);
                                DoMarkierung(mFilterKey);
                            }
                        }
                    }
                    break;
            }


        }

        /// <summary>
        /// Writes the new state straight into the user options, and the next ShowPopup shows it as
        /// the check box state.
        /// </summary>
        void ToggleSkonto()
        {
            mSkonto = !mSkonto;
            BralaLia.Serializer.CurUser.Option.Flag.RechSkontoInVwz = mSkonto;
        }


        /// <summary>
        /// With KtoNr -1 (mixed accounts or nothing checked), every known account is offered
        /// together with "keine Zuordnung". With a single account, for example 5, "keine Zuordnung"
        /// and all accounts except 5 are offered. With 0, "keine Zuordnung" is left out. IDs that
        /// User.Konten cannot resolve are skipped.
        /// </summary>
        void AddKonten(MibelixContextMenu cxm, MenuItem mi, int KtoNr)
        {
            if (KtoNr != 0)
            {
                cxm.AddMenu(mi, "keine Zuordnung", "zuord:0");
                cxm.AddSeparator(mi);
            }

            KontoDaten kd;
            for (int i = 0; i < _VerechKonten.Count; i++)
            {
                kd = User.Konten.ItemByID(_VerechKonten[i]);
                if (kd != null)
                {
                    if (KtoNr < 0)
                        cxm.AddMenu(mi, kd.KontoName, "zuord:" + kd.KontoID.ToString());
                    else if (kd.KontoID != KtoNr)
                        cxm.AddMenu(mi, kd.KontoName, "zuord:" + kd.KontoID.ToString());
                }
            }

        }



        /// <summary>
        /// Looks only at rows whose "+" column is checked, not at the selection. Checked rows with
        /// KontoID 3, 3 give 3; 3 and 4 return -1 at the second row; no checked row leaves the
        /// start value -1.
        /// </summary>
        int IsMultiVerechKonto()
        {
            int NrAktKonto = -1;
            for (int i = 0; i < grdDaten.Rows; i++)
            {
                if (grdDaten.GetBool(i, "+"))
                {
                    clsRechnungGridDO oRD = grdDaten.GetRowDataAsObject(i) as clsRechnungGridDO;
                    if (oRD != null)
                    {
                        if (NrAktKonto != -1 && oRD.KontoID != NrAktKonto)
                        {
                            return -1;
                        }
                        NrAktKonto = oRD.KontoID;
                    }
                }
            }
            return NrAktKonto;
        }

        /// <summary>
        /// Applies to the selected rows, which can differ from the checked rows that
        /// IsMultiVerechKonto looked at; KtoID 0 clears the assignment.
        /// </summary>
        void Zuordnen(int KtoID)
        {
            List<int> Selected = grdDaten.SelectedRows;
            foreach (int ID in Selected)
            {
                User.Db.Execute("UPDATE Rechnungen set KontoID = " + KtoID.ToString() + " WHERE ID=" + ID.ToString());
            }

            ZeigeDaten();
        }

        void grdDaten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            ShowPopup(key, clickEvent, true);
        }

        /// <summary>
        /// The Auftragsdatum column is hidden in view 0 and shown in the other views, and then the
        /// data for the new view is loaded.
        /// </summary>
        void cboShow_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mLoaded)
            {
                grdDaten.SetColumnVisibility("Auftragsdatum", cboShow.SelectedIndex == 0 ? Visibility.Hidden : Visibility.Visible);
                ZeigeDaten();
            }
        }

        /// <summary>
        /// With a non-zero marked total, the label shows the checked-row count, the total and the
        /// paying account's balance minus the total; for example, balance 1000 and total 250 shows
        /// 750 after sending. Without an account it shows only the total in EUR. With a zero total
        /// it shows the account balance with its date and time, or an empty text when no account is
        /// chosen.
        /// </summary>
        void cboKonto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (!mLoaded)
                return;

            int MarkierteAnz = grdDaten.CheckedRowNumbers.Count();
            string s = "";

            KontoDaten kd = cboKonto.SelectedItem as KontoDaten;

            if (_Summe != 0)
            {
                if (kd != null)
                {
                    double d = kd.Saldo.BetragWert();
                    s = MarkierteAnz.ToString() + " Rechnung(en) mit Gesamtbetrag " + kd.KontoWährung + " " + _Summe.FormatBetragOut() + ". Kontostand nach Senden " + kd.KontoWährung + " " + (d - _Summe).FormatBetragOut();
                }
                else 
                {
                    s = MarkierteAnz.ToString() + " Rechnung(en) mit Gesamtbetrag EUR " + _Summe.FormatBetragOut();
                }
            }
            else
            {
                if (kd != null)
                    s = "Saldo vom " + kd.SaldoStand.ConvHbci2DateString() + " um " + kd.SaldoZeit.ConvTime2String() + " Uhr " + kd.KontoWährung + " " + kd.Saldo.FormatBetragOut();
            }
            lblDaten.Content = s;
        }



        /// <summary>
        /// btn works as a menu button: its drop-down is closed and the context menu set by
        /// clsRechnung.SetContextMenu is opened instead.
        /// </summary>
        private void btn_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                btn.IsDropDownOpen = false;

                ((ComboBox)sender).ContextMenu.IsOpen = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "Bereich-Mouse Down", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        /// <summary>
        /// The menu item's Tag becomes the marking key; if it does not parse, TryParse leaves
        /// mFilterKey at 0, which DoMarkierung still applies. btn holds a single item with the
        /// chosen caption, prefixed with the parent item's header for submenu entries. Exceptions
        /// are swallowed.
        /// </summary>
        private void MenuClickHandler(object sender, RoutedEventArgs e)
        {
            try
            {
                btn.Items.Clear();
                MenuItem tmp = (MenuItem)sender;

                int.TryParse(tmp.Tag.ToString(), out mFilterKey);

                if (tmp.Parent is MenuItem MI)
                {
                    btn.Items.Add(MI.Header.ToString() + ": " + tmp.Header.ToString());
                }
                else
                {
                    btn.Items.Add(((MenuItem)sender).Header.ToString());
                }
                btn.SelectedIndex = 0;

                DoMarkierung(mFilterKey);
            }
            catch { }
        }
        /// <summary>
        /// Negative keys, such as the initial -1, are ignored, and nothing happens while the grid
        /// RowHeight is below 5.
        /// </summary>
        private void DoMarkierung(int Key)
        {
            if (Key < 0)
                return;

            if (grdDaten.RowHeight < 5)
                return;

            clsRechnung.DoMarkierung(Key, grdDaten);

            ShowSums();

        }

        /// <summary>
        /// _Summe must be updated before SetReferenzKonto, because that method ends by rewriting
        /// the label from _Summe. EnableButtons also refreshes _iRechSelected for the next popup.
        /// </summary>
        private void ShowSums()
        {
            if (grdDaten.RowHeight < 5)
                return;

            clsRechnung.ShowSums(grdDaten, ref sMerged, ref _Summe);
            EnableButtons();

            SetReferenzKonto();

        }

        /// <summary>
        /// When all checked bills share one account above 0, that account's Gegenkonto becomes the
        /// paying account; mixed (-1) or unassigned (0) bills leave cboKonto unchanged. The label
        /// is rewritten in every case.
        /// </summary>
        private void SetReferenzKonto()
        {
            if (_VerechKonten.Count > 0)
            {
                int iRich = IsMultiVerechKonto();
                if (iRich > 0)
                {
                    KontoDaten kd = User.Konten.ItemByID(iRich);
                    if (kd != null)
                        if (kd.Gegenkonto > 0)
                            cboKonto.SelectKontoWithID(kd.Gegenkonto);
                }
            }
            cboKonto_SelectionChanged(null, null);
        }

        /// <summary>
        /// Ausführen and Ändern need a selection in view 0; Löschen needs only a selection, in any
        /// view.
        /// </summary>
        private void EnableButtons()
        {
            _iRechSelected = grdDaten.SelectedRows.Count;

            bool b1 = _iRechSelected > 0;
            bool b2 = cboShow.SelectedIndex == 0;

            tbUnten.Button("send").IsEnabled = b1 & b2;
            tbUnten.Button("delete").IsEnabled = b1;
            tbUnten.Button("change").IsEnabled = b1 & b2;
        }


        void dock_MenuClick(string ItemKey, string MenuKey)
        {
            switch (MenuKey)
            {

                case "tabanpassen":
                    // Passes whether a view other than 0 is shown and the dock height minus 40 as
                    // the space available for the options.
                    grdDaten.ZeigeOptions((cboShow.SelectedIndex > 0), (spDock.Height - 40));
                    break;

                case "tabsuche":
                    grdDaten.Search();
                    break;

                case "tabexport":
                    grdDaten.ExportCSV(false);
                    break;

            }

        }

        /// <summary>
        /// Recalculates sums unless SelectEinzel is selecting a row.
        /// </summary>
        void grdDaten_GridBaseHeaderClicked(bool Checked)
        {
            if (_UpdateSums)
                ShowSums();
        }

        void grdDaten_GridClicked(int Row, int ID)
        {
            if (_UpdateSums)
                ShowSums();
        }

        /// <summary>
        /// Sets the button states as soon as the grid has loaded, before any click has run
        /// ShowSums.
        /// </summary>
        private void grdDaten_GridLoaded()
        {
            EnableButtons();
        }


    }

    public class clsRowData
    {
        public int ID { get; set; }
        public int Row { get; set; }
        public string Data { get; set; }
        public int KontoID { get; set; }

        public clsRowData() { }
    }



}
