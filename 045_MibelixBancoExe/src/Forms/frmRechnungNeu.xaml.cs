/*
 * A WPF window for entering a new invoice or editing a stored one. Each invoice is kept as two
 * rows: a Zahlungen row with the payment details and a Rechnungen row that links to it and adds
 * the account, Skonto and due date. The payment fields live in the mibelixZahl control, while the
 * account combo box and the Skonto amount and date sit on the form itself. SetData takes a
 * clsRechnungData snapshot after loading, and CheckChanged compares against it before the form
 * steps to another invoice, starts a new one or closes, so unsaved edits can be saved first.
 * Saving goes through Plausi and then SaveRechnung or ChangeRechnung, chosen by mbEdit, and
 * afterwards refreshes the invoice page and takes over its list of IDs.
 */
using Mibelix.Banco.Db;
using System;
using System.Collections.Generic;
using System.Windows;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.WpfControls;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaction logic for frmRechnungNeu.xaml
    /// </summary>
    public partial class frmRechnungNeu : MibelixFormBase
    {
        /// <summary>
        /// True while the form works on a stored invoice, which makes saving update rows instead of
        /// inserting them. Save and DoNew clear it, and Toggle sets it again.
        /// </summary>
        private bool mbEdit = false;

        /// <summary>
        /// Snapshot of the field values at the last load or save, compared by CheckChanged. It
        /// stays null until SetData first runs.
        /// </summary>
        private clsRechnungData mData;
        private int mRechID = 0;
        /// <summary>
        /// Follows the combo box through cboKonto_SelectionChanged. Zero means no account, which
        /// Plausi rejects.
        /// </summary>
        private int mKontoID = 0;
        private int mZahlID = 0;
        /// <summary>
        /// Index of mRechID within RechIDs. It is -1 when List.IndexOf does not find the ID.
        /// </summary>
        private int mPosID = 0;
        /// <summary>
        /// Numeric value of txtsKonto, kept current by txtsKonto_TextChanged and passed into every
        /// snapshot and comparison.
        /// </summary>
        private double dSkonto = 0;
        /// <summary>
        /// Set by every Save call, whether or not the save succeeded, and read by callers through
        /// Reshow.
        /// </summary>
        private bool mReshow = false;
        /// <summary>
        /// Order used for stepping back and forward. It is replaced by the page's list after each
        /// successful save.
        /// </summary>
        List<int> RechIDs = new List<int>();

        /// <summary>
        /// An ID above zero opens that invoice for editing, and zero starts a blank one.
        /// RechnungIDs supplies the order that Toggle walks through.
        /// </summary>
        public frmRechnungNeu(string SQL, List<int> RechnungIDs, int ID = 0)
        {
            InitializeComponent();

            mRechID = ID;
            mbEdit = ID > 0;
            RechIDs = RechnungIDs;

            // Runs after InitializeComponent because it uses the named controls from the XAML.
            Init();
        }

        public bool Reshow { get{return mReshow; } }

        void Init()
        {
            this.Background = BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.VIOLA3);
            tbUnten.Background = this.Background;
            Owner = Global.MainWin;
            mibelixZahl.Background = Background;

            mibelixZahl.Init(User.Db, User.Kategorien, User.Konten, Global.Images);
            mibelixZahl.Modus = MibelixZahlform.MibelixZahlModus.Rechnung;
            // The account list must be filled before ShowData, which looks in it for the stored
            // KontoID.
            FillCboKonto();
            if (mbEdit)
            {
                Title = "Rechnung bearbeiten";
                ShowData();
            }
            else
            {
                // A blank form also gets a snapshot, so CheckChanged can later notice anything
                // typed in.
                SetData();
            }
            // FillCboKonto collapses lblNoKonto only when at least one account exists. So the
            // navigation buttons appear only in edit mode with accounts present, while Close is
            // always added.
            if (mbEdit && lblNoKonto.Visibility == Visibility.Collapsed)
            {
                tbUnten.Add("Zurück", "back", "rueck");
                tbUnten.Add("Weiter", "forward", "vor");
                tbUnten.Add("Neu", "neu", "new");
            }
            tbUnten.Add("Schließen", "cancel");
            mibelixZahl.Focus();

        }

        /// <summary>
        /// Lists the offline person accounts. With none, the payment control is disabled and a
        /// notice is shown. Otherwise the "keine Zuordnung" entry goes in at index 0, so real
        /// accounts start at index 1.
        /// </summary>
        void FillCboKonto()
        {
            User.Konten.Anzeige(cboKonto, false, mibelixKontoTyp.OffLinePersonen);
            if (cboKonto.Items.Count == 0)
            {
                lblNoKonto.Visibility = Visibility.Visible;
                cboKonto.Visibility = Visibility.Collapsed;
                mibelixZahl.IsEnabled = false;
            }
            else
            {
                lblNoKonto.Visibility = Visibility.Collapsed;
                cboKonto.Visibility = Visibility.Visible;
                mibelixZahl.IsEnabled = true;
                // Selecting this string entry makes "as KontoDaten" return null, so
                // cboKonto_SelectionChanged sets mKontoID to 0, and SaveRechnung writes KontoID 0
                // for index 0.
                cboKonto.Items.Insert(0, "keine Zuordnung");
            }
        }

        /// <summary>
        /// Loads the invoice mRechID together with its payment row, joined on ZahlID. It fills the
        /// payment control, the account choice and the Skonto fields, and then retakes the
        /// snapshot.
        /// </summary>
        void ShowData()
            {
            try
            {
                RecordSet R = new RecordSet("SELECT * FROM Rechnungen R INNER JOIN Zahlungen Z ON R.ZahlID = Z.ID where R.ID = " + mRechID.ToString(), User.Db);
                R.MoveFirst();
                if (R.EOF == false)
                {
                    // The control is emptied first so no value from the previously shown invoice
                    // survives.
                    mibelixZahl.Clear(true);
                    mibelixZahl.EmpfID = R.GetLong("EmpfID");
                    mibelixZahl.EmpfBLZ = R.GetValue("Bankleitzahl");
                    // The recipient's account number and name are looked up in Empfänger by the
                    // stored EmpfID.
                    mibelixZahl.EmpfKontoNr = clsSammel.GetFieldValue("Empfänger", "KontoNummer", "ID", R.GetValue("EmpfID"));
                    mibelixZahl.EmpfName = clsSammel.GetFieldValue("Empfänger", "Name", "ID", R.GetValue("EmpfID"));
                    mibelixZahl.Betrag = R.GetValue("Betrag");
                    mibelixZahl.Währung = R.GetValue("Währung");
                    mibelixZahl.Vwz = R.GetValue("Vwz");
                    mibelixZahl.Notiz = R.GetValue("Notiz");
                    mibelixZahl.AusfDatum = R.GetValue("Faellig");
                    mibelixZahl.Turnus = R.GetLong("Turnus");
                    mibelixZahl.Kategorie = R.GetLong("Kategorie");
                    mibelixZahl.EndDatum = R.GetValue("Letztmals");
                    mibelixZahl.EndToEndId = R.GetValue("EndToEndID");

                    mRechID = R.GetLong("ID");
                    mKontoID = R.GetLong("KontoID");
                    mZahlID = R.GetLong("ZahlID");
                    // The loop starts at 1 to skip the placeholder. If no account matches, the
                    // current selection stays as it is.
                    for (int Pos = 1; Pos < cboKonto.Items.Count; ++Pos)
                    {
                        KontoDaten K = cboKonto.Items[Pos] as KontoDaten;
                        if (K.KontoID == mKontoID)
                        {
                            cboKonto.SelectedItem = K;
                            break;
                        }
                    }

                    txtsKonto.Text = MibelixProcs.FormatBetragOut(R.GetValue("Skonto"));
                    // dSkonto is set here directly so the SetData call below sees the loaded
                    // amount.
                    dSkonto = MibelixProcs.BetragWert(txtsKonto.Text);
                    // An empty SkontoDatum falls back to today, so dtSkonto always holds a value.
                    // The .Value reads below and in SetData depend on that.
                    if (R.GetValue("SkontoDatum") != "")
                        dtSkonto.SelectedDate = MibelixProcs.ConvHbci2Date(R.GetValue("SkontoDatum"));
                    else
                        dtSkonto.SelectedDate = DateTime.Now;
                    dtSkonto.DisplayDate = dtSkonto.SelectedDate.Value;

                    // The snapshot is taken only after every field is filled, so the loaded state
                    // counts as unchanged.
                    SetData();
                }
                // This runs even when no row was found. An ID missing from RechIDs gives -1, and
                // stepping forward from -1 lands on index 0.
                mPosID = RechIDs.IndexOf(mRechID);
                R.Close();
            }
            catch { }

        }

        /// <summary>
        /// The Skonto date is read through .Value, so dtSkonto must have a selected date when this
        /// runs.
        /// </summary>
        void SetData()
        {
            mData = new clsRechnungData(mibelixZahl, dSkonto, mKontoID, MibelixProcs.ConvDate2String(dtSkonto.SelectedDate.Value));
        }

        /// <summary>
        /// Handles buttons raised by the payment control. A failed Save sets Cancel to report the
        /// failure back to the control.
        /// </summary>
        private void mibelixZahl_ButtonClick(string Key, int ID, ref bool Cancel)
        {
            switch (Key)
            {
                case "save":
                    if (!Save()) Cancel = true;
                    break;
                case "clear":
                    DoNew();
                    break;
                case "empfchanged":
                    // Takes the Skonto stored for the newly chosen recipient. The TextChanged
                    // handler then updates dSkonto.
                    txtsKonto.Text = mibelixZahl.Skonto;
                    break;

            }
        }

        /// <summary>
        /// The keys match those registered with tbUnten.Add in Init.
        /// </summary>
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "back":
                    Toggle(false);
                    break;
                case "forward":
                    Toggle(true);
                    break;
                case "neu":
                    DoNew();
                    break;
                case "cancel":
                    DoClose();
                    break;
            }
        }

        /// <summary>
        /// Runs only once pending edits are saved or discarded. Clearing mbEdit makes the next save
        /// insert new rows.
        /// </summary>
        void DoNew()
        {
            if (!CheckChanged()) return;
            mibelixZahl.Clear(true);
            txtsKonto.Text = "";
            mbEdit = false;
        }

        /// <summary>
        /// Steps through RechIDs with wraparound. With three IDs, forward from index 2 goes to 0
        /// and back from 0 goes to 2. From -1, back goes to the last index.
        /// </summary>
        void Toggle(bool forward)
        {
            try
            {
                if (!CheckChanged()) return;
                if (forward)
                    mPosID = mPosID == RechIDs.Count - 1 ? 0 : mPosID + 1;
                else
                    mPosID = mPosID < 1 ? RechIDs.Count - 1 : mPosID - 1;

                mRechID = RechIDs[mPosID];
                mbEdit = true;
                ShowData();
        
                // Highlights the newly shown invoice in the list on the current page.
                SelectRechnung();
            }
            catch { }
        }

        void DoClose()
        {
            if (!CheckChanged()) return;
            Close();
        }

        void AddRechnung()
        {
            // The explicit cast requires Global.CurrentPage to be a pageRechnung or null.
            Mibelix.Banco.Exe.Pages.pageRechnung P = (Mibelix.Banco.Exe.Pages.pageRechnung)Global.CurrentPage;
            if(P != null)
            {
                P.AddRechnung(mRechID);
            }
        }

        void SelectRechnung()
        {
            Mibelix.Banco.Exe.Pages.pageRechnung P = (Mibelix.Banco.Exe.Pages.pageRechnung)Global.CurrentPage;
            if (P != null)
            {
                P.SelectEinzel(mRechID);
            }
        }
        
        void UpdateRechnung()
        {
            Mibelix.Banco.Exe.Pages.pageRechnung P = (Mibelix.Banco.Exe.Pages.pageRechnung)Global.CurrentPage;
            if (P != null)
            {
            }
        }

        /// <summary>
        /// Asks whether to keep the edits only when the form differs from the last snapshot. Saving
        /// goes to ChangeRechnung or SaveRechnung depending on mbEdit. The snapshot is then
        /// renewed. It returns false when the kept edits could not be checked or saved.
        /// </summary>
        bool CheckChanged()
        {
            if (mData != null)
            {
                string sDat = "";
                // Without a Skonto date, an empty string is compared instead, so the check still
                // runs.
                if (dtSkonto.SelectedDate.HasValue)
                    sDat = MibelixProcs.ConvDate2String(dtSkonto.SelectedDate.Value);
                if (!mData.Check(mibelixZahl, dSkonto, mKontoID, sDat))
                {
                    if(MessageBox.Show("Der Auftrag wurde geändert. Möchten Sie die Änderungen übernehmen?", "Änderungen vorhanden", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // A failed check or save returns false, so the pending navigation, reset
                        // or close is stopped. Answering No falls through and returns true, which
                        // discards the edits.
                        if (!Plausi()) return false;
                        bool bRes = mbEdit ? ChangeRechnung() : SaveRechnung();
                        if (!bRes) return false;
                        SetData();
                    }
                }
            }
            return true;
        }

        bool Save()
        {
            // Plausi runs first so no row is written for data it rejects.
            if (!Plausi()) return false;

            bool bRes = false;
            if (mbEdit)
                bRes = ChangeRechnung();
            else
                bRes = SaveRechnung();
            if(bRes)
            {
                // After a successful save the Skonto box is emptied. After a failure it keeps the
                // typed amount.
                txtsKonto.Text = "";
                User.DataChanged = true;
            }
            // Saves the current Skonto text in the user's settings: empty after success, the
            // entered value after failure.
            BralaLia.Serializer.CurUser.Option.Setting.Skonto = txtsKonto.Text;
            mReshow = true;
            // This block runs whether or not the save succeeded.
            if(mData != null)
            {
                string sDat = "";
                if (dtSkonto.SelectedDate.HasValue)
                    sDat = MibelixProcs.ConvDate2String(dtSkonto.SelectedDate.Value);
                mData.Clear(dSkonto, mibelixZahl.AusfDatum, mKontoID, sDat);
            }

            // After any save the form is in insert mode, so another save creates a new invoice
            // unless Toggle reloads one.
            mbEdit = false;

            return bRes;

        }

        /// <summary>
        /// Checks the form before saving: a due date more than one calendar month back needs
        /// confirmation, an account is required, and a nonzero Skonto needs a valid date.
        /// </summary>
        bool Plausi()
        {
            DateTime dat = MibelixProcs.ConvHbci2Date(mibelixZahl.AusfDatum);
            if(dat < DateTime.Today.AddMonths(-1))
            {
                if (MessageBox.Show("Das erstmalige Datum liegt mehr als 1 Monat in der Vergangenheit. Möchten Sie die Änderungen trotzdem übernehmen?", "Änderungen vorhanden", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) return false;
            }
            if (mKontoID < 1)
            {
                MessageBox.Show("Diese Rechnung ist keinem Konto zugeordnet. Bitte das passende Verrechnungskonto auswählen.", "Änderungen vorhanden", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            string g = txtsKonto.Text;
            // Casting a missing SelectedDate throws, which lands in the catch and keeps the save
            // from going ahead.
            if (MibelixProcs.BetragWert(g) != 0)
                {
                try
                {
                    MibelixProcs.ConvDate2Hbci((DateTime)dtSkonto.SelectedDate);
                }
                catch
                {
                    MessageBox.Show("Sie haben einen Skonto-Wert ohne gültiges Skonto-Datum eingegeben. Bitte wählen Sie das Skonto-Datum aus oder löschen Sie den Skonto-Eintrag.", "Skonto", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    dtSkonto.Focus();
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Inserts a new Zahlungen row and a Rechnungen row that points to it. The recipient is
        /// saved first so a newly entered one has an EmpfID to write.
        /// </summary>
        bool SaveRechnung()
        {
            int zahlID = 0;
            int empfID = 0;
            
            try
            {
                empfID = mibelixZahl.EmpfID;
                mibelixZahl.Skonto = txtsKonto.Text;
                mibelixZahl.SaveEmpf();
                // EmpfID is read again because SaveEmpf can give the recipient a new ID.
                empfID = mibelixZahl.EmpfID;

                using (RecordSet recZahl = new RecordSet("Select * from Zahlungen", User.Db))
                {
                    recZahl.AddNew();
                    // The new ID is one above the highest existing one, for example 41 gives 42.
                    // It is kept in zahlID to link the invoice row below.
                    zahlID = clsDb.FindLastID("Zahlungen") + 1;
                    recZahl.SetLong("ID", zahlID);
                    recZahl.SetLong("Nr", clsDb.DbGetNextNr("Zahlungen"));
                    recZahl.SetLong("EmpfID", empfID);
                    recZahl.SetLong("KontoID", mKontoID);
                    recZahl.SetLong("Typ", 10);
                    recZahl.SetValue("Betrag", MibelixProcs.FormatBetrag(mibelixZahl.Betrag));
                    recZahl.SetValue("Währung", mibelixZahl.Währung);
                    recZahl.SetValue("Vwz", mibelixZahl.Vwz);
                    recZahl.SetValue("TextSchl", mibelixZahl.TextSchl);
                    recZahl.SetLong("Kategorie", mibelixZahl.Kategorie);
                    recZahl.SetValue("Erstmals", mibelixZahl.AusfDatum);
                    recZahl.SetValue("Letztmals", mibelixZahl.EndDatum);
                    recZahl.SetValue("NextTermin", mibelixZahl.AusfDatum);
                    recZahl.SetLong("Turnus", mibelixZahl.Turnus);
                    recZahl.SetValue("Notiz", mibelixZahl.Notiz);
                    recZahl.SetValue("EndToEndId", mibelixZahl.EndToEndId);
                    recZahl.Update();
                }
                using (RecordSet recRechnung = new RecordSet("select * from Rechnungen", User.Db))
                {
                    recRechnung.AddNew();
                    recRechnung.SetLong("ID", clsDb.FindLastID("Rechnungen") + 1);
                    recRechnung.SetLong("ZahlID", zahlID);
                    recRechnung.SetLong("EmpfID", empfID);
                    // Index 0 is the "keine Zuordnung" placeholder, which is stored as KontoID 0.
                    if (cboKonto.SelectedIndex == 0)
                        recRechnung.SetLong("KontoID", 0);
                    else
                        recRechnung.SetLong("KontoID", (cboKonto.SelectedItem as KontoDaten).KontoID);
                    recRechnung.SetLong("Typ", 1);
                    string sS = txtsKonto.Text;
                    // Skonto and its date are written only for a nonzero amount. Otherwise the new
                    // row keeps the columns' defaults.
                    if(MibelixProcs.BetragWert(sS) != 0)
                    {
                        recRechnung.SetValue("Skonto", txtsKonto.Text);
                        recRechnung.SetValue("SkontoDatum", MibelixProcs.ConvDate2Hbci((DateTime)dtSkonto.SelectedDate));
                    }
                    recRechnung.SetValue("Faellig", mibelixZahl.AusfDatum);
                    recRechnung.SetValue("Notiz", mibelixZahl.Notiz);
                    recRechnung.SetLong("Flags", 2);
                    recRechnung.Update();
                }

                // Refreshing the page and taking its ID list lets back and forward navigation
                // include the new invoice.
                Mibelix.Banco.Exe.Pages.pageRechnung P = (Mibelix.Banco.Exe.Pages.pageRechnung)Global.CurrentPage;
                if(P != null)
                {
                    P.Aktualisiere();
                    RechIDs = P.RechIDs;
                }
                
                mibelixZahl.Clear(true);
            }
            catch (Exception e)
            {
                // Returning false tells Save or CheckChanged that nothing was saved.
                MessageBox.Show(clsSammel.MB_FEHLER + e.ToString(), "SaveEinzel: Speichern", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Updates the payment and invoice rows whose IDs ShowData loaded into mZahlID and mRechID.
        /// If a row is not found, that update is skipped.
        /// </summary>
        bool ChangeRechnung()
        {
            int empfID = 0;
            try
            {
                empfID = mibelixZahl.EmpfID;
                mibelixZahl.Skonto = txtsKonto.Text;
                mibelixZahl.SaveEmpf();
                empfID = mibelixZahl.EmpfID;

                using (RecordSet recZahl = new RecordSet("Select * from Zahlungen where ID = " + mZahlID.ToString(), User.Db))
                {
                    recZahl.MoveFirst();
                    if (recZahl.EOF == false)
                    {
                        recZahl.SetLong("EmpfID", empfID);
                        recZahl.SetLong("KontoID", mKontoID);
                        recZahl.SetLong("Typ", 10);
                        recZahl.SetValue("Betrag", MibelixProcs.FormatBetrag(mibelixZahl.Betrag));
                        recZahl.SetValue("Währung", mibelixZahl.Währung);
                        recZahl.SetValue("Vwz", mibelixZahl.Vwz);
                        recZahl.SetValue("TextSchl", mibelixZahl.TextSchl);
                        recZahl.SetValue("Notiz", mibelixZahl.Notiz);
                        recZahl.SetLong("Kategorie", mibelixZahl.Kategorie);
                        recZahl.SetValue("Erstmals", mibelixZahl.AusfDatum);
                        recZahl.SetValue("Letztmals", mibelixZahl.EndDatum);
                        recZahl.SetValue("NextTermin", mibelixZahl.AusfDatum);
                        recZahl.SetLong("Turnus", mibelixZahl.Turnus);
                        recZahl.SetValue("EndToEndId", mibelixZahl.EndToEndId);
                        recZahl.Update();
                    }
                }
                using (RecordSet recRechnung = new RecordSet("select * from Rechnungen where ID = " + mRechID.ToString(), User.Db))
                {
                    recRechnung.MoveFirst();
                    if (recRechnung.EOF == false)
                    {
                        // This relies on a KontoDaten item being selected. The placeholder string
                        // would make the cast throw and end up in the catch below.
                        recRechnung.SetLong("KontoID", ((KontoDaten)cboKonto.SelectedItem).KontoID);
                        recRechnung.SetLong("EmpfID", empfID);
                        recRechnung.SetLong("ZahlID", mZahlID);
                        recRechnung.SetLong("Typ", 1);
                        string sS = txtsKonto.Text;
                        // Unlike the insert path, a zero amount empties both Skonto columns, so a
                        // removed discount does not stay in the row.
                        if (MibelixProcs.BetragWert(sS) != 0)
                        {
                            recRechnung.SetValue("Skonto", txtsKonto.Text);
                            recRechnung.SetValue("SkontoDatum", MibelixProcs.ConvDate2Hbci((DateTime)dtSkonto.SelectedDate));
                        }
                        else
                        {
                            recRechnung.SetValue("Skonto", "");
                            recRechnung.SetValue("SkontoDatum", "");
                        }
                        recRechnung.SetValue("Faellig", mibelixZahl.AusfDatum);
                        recRechnung.SetValue("Notiz", mibelixZahl.Notiz);
                        recRechnung.SetLong("Flags", 2);
                        recRechnung.Update();
                    }
                }
                Mibelix.Banco.Exe.Pages.pageRechnung P = (Mibelix.Banco.Exe.Pages.pageRechnung)Global.CurrentPage;
                if(P != null)
                {
                    P.Aktualisiere();
                    RechIDs = P.RechIDs;
                }
                
                mibelixZahl.Clear(true);
                // Turnus is set back to 0 after clearing, ready for the next entry.
                mibelixZahl.Turnus = 0;
            }
            catch (Exception e)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + e.ToString(), "ChangeEinzel: Speichern", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        private void cboKonto_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // A null selection, as while the list is being rebuilt, leaves mKontoID unchanged.
                if(cboKonto.SelectedItem != null)
                {
                    KontoDaten K = cboKonto.SelectedItem as KontoDaten;
                    mKontoID = K != null ? K.KontoID : 0;
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + "Das Konto konnte nicht ermittelt werden!\r\n" + ex.ToString());
                mKontoID = 0;
            }
        }

        /// <summary>
        /// Creates a new offline account and rebuilds the list from scratch, so the new account
        /// appears and the placeholder is inserted again at index 0.
        /// </summary>
        private void btnKonto_Click(object sender, RoutedEventArgs e)
        {
            clsHbSubs.NeuesOfflineKonto(mibelixKontoTyp.OffLinePersonen);
            cboKonto.Items.Clear();
            FillCboKonto();
        }

        /// <summary>
        /// Keeps dSkonto equal to the parsed box content, which the snapshot compares and stores.
        /// </summary>
        private void txtsKonto_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            dSkonto = MibelixProcs.BetragWert(txtsKonto.Text);
        }
    }
}
