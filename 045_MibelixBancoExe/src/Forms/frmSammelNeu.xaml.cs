/*
 * Dialog window that creates or edits one collective SEPA order, a batch credit transfer or a
 * batch direct debit, kept as a row of the Sammelaufträge table. Each constructor only sets mode
 * fields and then calls Init. Init loads bank parameter data, filters the account list and selects
 * an account, adapts the title and panels to credit or debit, and then either loads the stored row
 * through ShowData or proposes a new name. Selecting an account fills mKtd, mKontoID, the creditor
 * ID and the type list, which later steps depend on. The OK button runs Plausi, then SaveSammel
 * for a new row or ChangeSammel for an existing one, and both write their fields through
 * SaveChanges.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;
using Mibelix.Banco.Db;
using Mibelix.Banco.Sepa;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.WpfControls;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaktionslogik für frmSammelNeu.xaml
    /// </summary>
    public partial class frmSammelNeu : Window
    {
        #region deklarations
        /// <summary>
        /// Account currently selected in cboKonto. Only cboKonto_SelectionChanged assigns it; Init
        /// reads it, and SaveChanges writes its SammelEinzelPosten back to the Konten table.
        /// </summary>
        private KontoDaten mKtd;

        private Boolean mbEdit = false;
        /// <summary>
        /// ID of the Sammelaufträge row being edited; it stays 0 for a new order.
        /// </summary>
        private int mSammelID = 0;
        /// <summary>
        /// True builds a batch credit transfer, which is the default; false builds a batch direct
        /// debit, which needs a creditor ID and a sequence type.
        /// </summary>
        private Boolean mbGutschrift = true;
        /// <summary>
        /// Creditor ID. It comes from the constructor, the lookup for the selected account, or the
        /// frmGID dialog.
        /// </summary>
        private string mGID = "";
        /// <summary>
        /// Mode value 2 gives a reduced form: Init hides the date and type panels, and Plausi
        /// accepts as soon as a name is entered.
        /// </summary>
        private int mModus = 0;
        /// <summary>
        /// HBCI-format date used only in mode 2; a value of 0 or less selects immediate execution
        /// instead of a date.
        /// </summary>
        private int mDate = 0;
        private int mKontoID = 0;
        /// <summary>
        /// Name as proposed or loaded. Plausi runs the uniqueness check only when the entered name
        /// differs from it.
        /// </summary>
        private string mName = "";
        /// <summary>
        /// Order identifier, taken from the constructor or the stored row. Init uses it to
        /// preselect cboTyp, and it is passed on to CheckSammelKennung.
        /// </summary>
        private string mKennung = "";
        /// <summary>
        /// Bank parameter data, loaded in Init for the active account.
        /// </summary>
        private MibelixBPD mbpd = new MibelixBPD();
        #endregion

        #region public
        public frmSammelNeu()
        {
            Init();
        }
        public frmSammelNeu(Boolean bGut)
        {
            mbGutschrift = bGut;
            Init();
        }
        /// <summary>
        /// Opens the form with a preset mode, creditor ID, identifier and date, for example mode 2
        /// with the reduced layout.
        /// </summary>
        public frmSammelNeu(Boolean bGut, int Modus, string GID, string Kennung, int iDate)
        {
            mbGutschrift = bGut;
            mModus = Modus;
            mGID = GID;
            mKennung = Kennung;
            mDate = iDate;
            Init();
        }
        /// <summary>
        /// Opens an existing order for editing; aktSammelID must be the ID of a Sammelaufträge row.
        /// </summary>
        public frmSammelNeu(Boolean bGut, Boolean bEdit, int aktSammelID)
        {
            mbEdit = bEdit;
            mSammelID = aktSammelID;
            mbGutschrift = bGut;
            Init();
        }
        /// <summary>
        /// Before each phase, step is set to that phase's name, so the warning shows where an
        /// exception occurred. The exception is not rethrown, and the window stays open in whatever
        /// state it reached.
        /// </summary>
        private void Init()
        {
            string step = "Start";
            try
            {
                this.InitializeComponent();
                this.Owner = Global.MainWin;
                this.Background = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.Farbe5);
                this.tbUnten.Background = this.Background;
                step = "Get BPDs";
                // The bank data is loaded only when the active account ID resolves to an entry in
                // User.Konten.
                if ((User.AktivKonto != null) || (User.AktivKontoId > 0))
                {
                    if (User.Konten.ItemByID(User.AktivKontoId) != null)
                        mbpd.Load(User.Konten.ItemByID(User.AktivKontoId).BLZ_Bank, User.Konten.ItemByID(User.AktivKontoId).HBCIVersion,
                                  Global.PathAppData, false, false);
                }
                this.chkEchtzeit.IsEnabled = BralaLia.IsAllowed(BralaLia.mibelixFunctions.flbSepaEzueb, false);
                this.dtAm.SelectedDate = DateTime.Now;
                step = "Fill Konten";
                User.Konten.Anzeige(this.cboKonto, false, mibelixKontoTyp.Girokonto, BralaLia.mibelixRights.Write);
                // The loop runs backwards so that RemoveAt does not shift the items not yet
                // visited. Online accounts that are not collective accounts are removed; offline
                // accounts and collective accounts stay in the list.
                for (int i= cboKonto.Items.Count -1; i > -1; i--)
                {
                    KontoDaten kto = cboKonto.Items[i] as KontoDaten;
                    if (!kto.IsSammelKonto && kto.IsOnlineKonto)
                        cboKonto.Items.RemoveAt(i);
                }
                step = "Select Konto";

                // In edit mode the account comes from the stored row, or the first entry if the
                // row is missing. Each selection raises cboKonto_SelectionChanged, which sets mKtd
                // and mKontoID.
                if (mbEdit)
                {
                    RecordSet rs = new RecordSet("Select * from Sammelaufträge where ID = " + this.mSammelID.ToString(), User.Db);
                    rs.MoveFirst();
                    if (rs.EOF)
                        this.cboKonto.SelectedIndex = 0;
                    else
                        this.cboKonto.SelectKontoWithID(rs.GetLong("KontoID"));
                }
                else
                    this.cboKonto.SelectKontoWithID(User.AktivKontoId);
                 

                if (this.mbGutschrift)
                {
                    if (!this.mbEdit)
                        this.Title = "Neue Sammelüberweisung anlegen";
                    else
                        this.Title = "Sammelüberweisung bearbeiten";
                    this.grdLas.Visibility = Visibility.Collapsed;
                    // The real-time transfer panel appears only when that function is licensed.
                    this.grdGut.Visibility = (BralaLia.IsAllowed(BralaLia.mibelixFunctions.flbSepaEzueb) ? Visibility.Visible : Visibility.Collapsed);
                }
                else
                {
                    step = "Get GID";
                    // Relies on mKtd having been set by the selection event raised above. For
                    // debits the creditor ID is looked up again for that account.
                    this.mGID = User.GID.GetIDByKonto(this.mKtd.KontoID);
                    this.txtGID.Text = mGID;
                    if (!this.mbEdit)
                    {
                        this.Title = "Neue Sammellastschrift anlegen";

                        // New debits default to a scheduled execution one day ahead. Plausi
                        // rejects any date that is not after today, so the proposed date passes at
                        // once.
                        this.rbAm.IsChecked = true;
                        this.rbAm_Click(null, null);
                        this.dtAm.SelectedDate = DateTime.Now.AddDays(1);
                    }
                    else
                        this.Title = "Sammellastschrift bearbeiten";
                    this.lblAusfuehren.Content = "Einziehen";
                    clsSammel.FillSequenzCombo(this.cboSequenz);
                    this.grdGut.Visibility = Visibility.Collapsed;
                }
                this.txtGID.BorderBrush = this.txtName.BorderBrush;

                clsSammel.FillTurnusCombo(this.cboTurnus);

                // For a new order, the generated name becomes mName. The single-entry checkbox
                // follows the account's SammelEinzelPosten: 2 checks it, 1 clears it, and 0 falls
                // back to the global flag.
                if (this.mbEdit)
                    this.ShowData();
                else
                {
                    this.txtName.Text = clsSammel.GetNewSammelName(mbGutschrift);
                    mName = this.txtName.Text;
                    if ((mKtd != null) && (mKtd.SammelEinzelPosten != 0))
                    {
                        this.chkSammel.IsChecked = (mKtd.SammelEinzelPosten == 2);
                    }
                    else
                    {
                        this.chkSammel.IsChecked = BralaLia.Flag.SammelEinzelbuchung;
                    }
                }
                // The checkbox mirrors the user option, and tbUnten_Click writes it back whichever
                // button is pressed.
                this.chkVOP.IsChecked = BralaLia.Serializer.CurUser.Option.Flag.VopOptOut;
                this.tbUnten.Add("OK", "ok");
                this.tbUnten.Add("Abbrechen", "cancel");

                // Mode 2 hides the date and type panels, shrinks the panel and shows the creditor
                // ID that was passed in. A positive mDate is converted from HBCI format and
                // scheduled; otherwise execution is immediate.
                if (this.mModus == 2)
                {
                    this.grdDatum.Visibility = Visibility.Collapsed;
                    this.grdGut.Visibility = Visibility.Collapsed;
                    this.grdLas.Visibility = Visibility.Collapsed;
                    this.sp.Height = 80;
                    this.txtGID.Text = this.mGID;
                    if (this.mDate > 0)
                    {
                        this.dtAm.SelectedDate = MibelixProcs.ConvHbci2Date(this.mDate.ToString());
                        this.rbAm.IsChecked = true;
                        this.rbAm_Click(null, null);
                    }
                    else
                    {
                        this.rbSofort.IsChecked = true;
                        this.rbSofort_Click(null, null);
                    }
                }

                // Each pair of identifiers maps to a cboTyp index from 0 to 2; an unknown
                // identifier leaves the selection unchanged.
                if (!string.IsNullOrEmpty(mKennung))
                {
                    switch (mKennung)
                    {
                        case "HKDME":
                        case "HKDSE":
                            cboTyp.SelectedIndex = 0;
                            break;
                        case "HKBME":
                        case "HKBSE":
                            cboTyp.SelectedIndex = 1;
                            break;
                        case "HKDMC":
                        case "HKDSC":
                            cboTyp.SelectedIndex = 2;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(step + " : " + ex.ToString(), "FrmSammelNeu: Init", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        #endregion

        #region private
        /// <summary>
        /// Copies the stored row for mSammelID into the controls. If the row is missing, nothing
        /// changes.
        /// </summary>
        private void ShowData()
        {
            RecordSet RSet = new RecordSet("Select * from Sammelaufträge where ID = " + this.mSammelID.ToString(), User.Db);
            RSet.MoveFirst();
            if (!RSet.EOF)
            {
                this.txtName.Text = RSet.GetValue("Name");
                mName = this.txtName.Text;
                this.txtGID.Text = RSet.GetValue("GläubigerID");
                // An empty stored creditor ID falls back to the one found for the account.
                if (string.IsNullOrEmpty(this.txtGID.Text.ToString()))
                    this.txtGID.Text = mGID;
                int kontoID = RSet.GetLong("KontoID");
                cboKonto.SelectKontoWithID(kontoID);
                // The identifier HKIPM marks a real-time order.
                if (RSet.GetValue("Kennung") == "HKIPM")
                    this.chkEchtzeit.IsChecked = true;
                string aDatum = RSet.GetValue("AusfDatum");
                mKennung = RSet.GetValue("Kennung");
                string sSequenz = RSet.GetValue("Sequenz");
                // The index order here matches the sequence array in SaveChanges, so a value saved
                // and reloaded selects the same entry. Unknown codes leave the combo unchanged.
                switch (sSequenz)
                {
                    case "FRST":
                        cboSequenz.SelectedIndex = 0;
                        break;
                    case "RCUR":
                        cboSequenz.SelectedIndex = 1;
                        break;
                    case "OOFF":
                        cboSequenz.SelectedIndex = 2;
                        break;
                    case "FNAL":
                        cboSequenz.SelectedIndex = 3;
                        break;
                    default:
                        break;
                }
                // Bit 0x100 is the same value, 256, that SaveChanges writes when rbBanCo is
                // checked.
                if ((RSet.GetLong("Flags") & 0x100) == 0x100)
                    this.rbBanCo.IsChecked = true;
                this.txtGID.Text = RSet.GetValue("GläubigerID");
                // An empty execution date means immediate execution. Debits cannot be immediate,
                // so for them the scheduled option is forced on.
                if (string.IsNullOrEmpty(aDatum))
                {
                    if (this.mbGutschrift)
                    {
                        this.rbSofort.IsEnabled = true;
                        this.rbSofort.IsChecked = true;
                        this.dtAm.SelectedDate = DateTime.Now;
                    }
                    else
                    {
                        this.rbSofort.IsEnabled = false;
                        this.rbSofort.IsChecked = false;
                        this.rbAm.IsEnabled = true;
                        this.rbAm.IsChecked = true;
                    }
                }
                else
                {
                    // A stored date always selects scheduled execution, and immediate stays
                    // selectable only for credits. The stored Turnus value is mapped back to a
                    // combo index.
                    this.rbSofort.IsEnabled = this.mbGutschrift;
                    this.rbSofort.IsChecked = false;
                    this.rbAm.IsEnabled = true;
                    this.rbAm.IsChecked = true;
                    this.grdManual.IsEnabled = true;
                    this.dtAm.DisplayDate = MibelixProcs.ConvHbci2Date(aDatum);
                    this.dtAm.SelectedDate = MibelixProcs.ConvHbci2Date(aDatum);
                    this.cboTurnus.IsEnabled = true;
                    this.cboTurnus.SelectedIndex = clsSammel.SelectTurnusCombo(RSet.GetLong("Turnus"));
                }
                // A stored Einzelposten value of 1 checks the single-entry checkbox.
                this.chkSammel.IsChecked = (RSet.GetLong("Einzelposten")==1);
            }
        }
        /// <summary>
        /// If Plausi fails, the window stays open for corrections. Otherwise it saves and stores
        /// the checkbox as the new global default. DialogResult becomes true only on success, and
        /// the window closes in either case.
        /// </summary>
        private void Save()
        {
            if (!this.Plausi()) return;
            bool bOk = false;
            mName = this.txtName.Text;
            if (this.mbEdit)
                bOk = ChangeSammel();
            else
                bOk = SaveSammel();
            BralaLia.Flag.SammelEinzelbuchung = (bool) this.chkSammel.IsChecked;
            if (bOk)
            {
                User.DataChanged = true;
                this.DialogResult = true;
            }
            Close();
        }
        private void btnCancel_Click(Object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// The option is written before dispatching, so Cancel keeps the changed checkbox as well.
        /// </summary>
        private void tbUnten_Click(string key)
        {
            BralaLia.Serializer.CurUser.Option.Flag.VopOptOut = this.chkVOP.IsChecked.Value;
            switch (key)
            {
                case "ok":
                    this.Save();
                    break;
                case "cancel":
                    this.DialogResult = false;
                    Close();
                    break;
            }
        }
        private void cboKonto_SelectionChanged(Object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // With no active account and no selection the first entry is selected, which raises
            // this event again and then sets mKtd in the other branch.
            if ((User.AktivKontoId == 0) && (this.cboKonto.SelectedIndex < 0))
            {
                if (cboKonto.Items.Count > 0)
                    cboKonto.SelectedIndex = 0;
            }
            else
            {
                // Each account change reloads the order types allowed for that account. It also
                // replaces the creditor ID with the account's own, discarding any manual entry.
                mKtd = this.cboKonto.SelectedItem as KontoDaten;
                if (mKtd != null)
                {
                    mKontoID = mKtd.KontoID;
                    clsSammel.FillSammelTypCombo(this.cboTyp, this.mKtd);
                    this.mGID = User.GID.GetIDByKonto(this.mKontoID);
                    this.txtGID.Text = mGID;
                    if (mKtd.SammelEinzelPosten != 0)
                    {
                        this.chkSammel.IsChecked = (mKtd.SammelEinzelPosten == 2);
                    }
                    else
                    {
                        this.chkSammel.IsChecked = BralaLia.Flag.SammelEinzelbuchung;
                    }
                }
            }
        }

        /// <summary>
        /// Collects every failing check, then shows all messages in one box. Focus ends on the last
        /// failing control. In mode 2 a non-empty name returns true at once, skipping every later
        /// check and discarding any account message already collected.
        /// </summary>
        private Boolean Plausi()
        {
            List<string> Texte = new List<string>();
            if (this.cboKonto.SelectedIndex < 0)
            {
                Texte.Add("Bitte wählen Sie das passenden Konto!");
                this.cboKonto.Focus();
            }
            string name = this.txtName.Text.Trim();
            if (string.IsNullOrEmpty(name))
            {
                Texte.Add("Bitte geben Sie den Name des Sammelauftrags ein!");
                this.txtName.Focus();
            }
            else if (mModus == 2) return true;
            // The uniqueness check runs only when a previous name exists and the name was changed.
            // CheckSammelName also receives mSammelID.
            if (mName != "")
            {
                if (mName != name)
                {
                    if (clsSammel.CheckSammelName(name, this.mSammelID))
                    {
                        Texte.Add("Einen Sammelauftrag mit Name '" + name + "' existiert bereits!");
                        this.txtName.Focus();
                    }
                }
            }
            if (!mbGutschrift)
            {
                string GID = this.txtGID.Text.ToString();
                if (string.IsNullOrEmpty(GID))
                {
                    Texte.Add("Bitte geben Sie Ihre Gläubiger - ID ein!");
                    this.txtGID.Focus();
                }
                else if (!SepaCheck.CheckGlaubigerID(GID))
                {
                    Texte.Add("Ihre Gläubiger - ID ist ungültig!");
                    this.txtGID.Focus();
                }
            }
            // Dates are compared as whole OLE Automation day numbers, so the time of day is
            // dropped. A missing date becomes 0 and always fails when scheduled. Example: today
            // 45000 and a selected date of today, 45000 <= 45000, is rejected; 45001 passes.
            var iAm = this.dtAm.SelectedDate.HasValue ? (int)this.dtAm.SelectedDate.Value.ToOADate() : 0;
            var iHeute = (int)DateTime.Today.ToOADate();
            if (!this.rbSofort.IsChecked.Value)
            {
                if (iAm <= iHeute)
                {
                    Texte.Add("Ausführungsdatum muss in der Zukunft liegen!");
                    this.dtAm.Focus();
                }
            }
            if (Texte.Count > 0)
            {
                string sMerge = "";
                foreach (var cur in Texte)
                {
                    sMerge += cur + System.Environment.NewLine;
                }
                MessageBox.Show(sMerge, "Fehler", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            mName = name;
            return true;
        }
        /// <summary>
        /// Inserts a new row. For a debit whose type list is empty, no identifier is determined, so
        /// the method returns false without showing a message.
        /// </summary>
        private Boolean SaveSammel()
        {
            string sKennung = "";
            if ((this.cboTyp.Items.Count > 0) || mbGutschrift)
            sKennung = clsSammel.CheckSammelKennung(this.mbGutschrift, this.cboTyp.Text, mKennung, 
                                                    this.rbBanCo.IsChecked.Value, this.rbSofort.IsChecked.Value,
                                                    this.chkEchtzeit.IsChecked.Value);
            if (string.IsNullOrEmpty(sKennung))
                return false;

            // KIV accounts skip the check of whether the business transaction is allowed for the
            // account.
            if ((User.Konten.ItemByID(mKontoID).KontoTyp == mibelixKontoTyp.KIV) ||
                clsGVs.HbGVErlaubt(sKennung, false, mKontoID))
            {
                var rs = new RecordSet("Select * from Sammelaufträge", User.Db);
                rs.AddNew();
                // A new ID of 0 is replaced by 1. After saving, the new ID is published in
                // gAktSammelID.
                int iSammelID = clsSammel.GetNewSammelID();
                if (iSammelID == 0) iSammelID++;
                rs.SetLong("ID", iSammelID);
                SaveChanges(rs, sKennung);
                rs.Close();
                clsSammel.gAktSammelID = iSammelID;
            }
            else
            {
                // The message appends a label to the identifier: HKIPM means real-time, HKCCM and
                // HKCME mean credit transfers, and anything else means direct debits.
                if (sKennung == "HKIPM")
                    sKennung += " :Echtzeitüberweisungen";
                else if ((sKennung == "HKCCM") || (sKennung == "HKCME"))
                    sKennung += ": Sammelüberweisungen";
                else
                    sKennung += ": Sammellastschriften";
                MessageBox.Show(sKennung + " werden für dieses Konto nicht unterstützt.", this.Title, MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Rewrites the existing row, then refreshes the batch details. If an order already exists
        /// for the batch, only the first matching Aufträge row is moved to the selected account.
        /// </summary>
        private Boolean ChangeSammel()
        {
            string sKennung = clsSammel.CheckSammelKennung(this.mbGutschrift, this.cboTyp.Text, mKennung,
                                                           this.rbBanCo.IsChecked.Value, this.rbSofort.IsChecked.Value, this.chkEchtzeit.IsChecked.Value);
            if (string.IsNullOrEmpty(sKennung))
                return false;
            if ((User.Konten.ItemByID(mKontoID).KontoTyp == mibelixKontoTyp.KIV) ||
                clsGVs.HbGVErlaubt(sKennung, false, mKontoID))
            {
                RecordSet rs = new RecordSet("Select * from Sammelaufträge where ID = " + this.mSammelID.ToString(), User.Db);
                rs.MoveFirst();
                SaveChanges(rs, sKennung);
                rs.Close();
                clsSammel.UpdateSammelDetails(mSammelID);

                if (clsSammel.DoesAuftragExist(this.mSammelID))
                {
                    using (RecordSet rsAuf = new RecordSet("Select * from Aufträge where SammelID = " + this.mSammelID.ToString(), User.Db))
                    {
                        rsAuf.MoveFirst();
                        if (!rsAuf.EOF)
                        {
                            rsAuf.SetLong("KontoID", this.mKontoID);
                            rsAuf.Update();
                        }
                    }
                }
            }
            else
            {
                // Unlike SaveSammel, the message here shows only the order kind; it keeps the
                // identifier only for HKIPM.
                if (this.mbGutschrift)
                {
                    if (sKennung == "HKIPM")
                        sKennung += " :Echtzeitüberweisungen";
                    else
                        sKennung = "Sammelüberweisungen";
                }
                else
                    sKennung = "Sammellastschriften";
                MessageBox.Show(sKennung + " werden für dieses Konto nicht unterstützt.", Title, MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Writes into the current record of rs, which the caller has positioned with AddNew or
        /// MoveFirst. Update runs here, and the caller closes the set.
        /// </summary>
        private void SaveChanges(RecordSet rs, string sKennung)
        {
            rs.SetLong("KontoID", mKontoID);
            rs.SetValue("Kennung", sKennung);
            rs.SetValue("Name", mName);
            rs.SetLong("Typ", 16);
            // Credit transfers always store an empty creditor ID.
            if (mbGutschrift)
                rs.SetValue("GläubigerID", "");
            else
                rs.SetValue("GläubigerID", this.txtGID.Text.ToString());
            // The chosen sequence in cboSequenz is stored in the index order used by ShowData;
            // without a selection RCUR is stored.
            if (!mbGutschrift)
            {
                string[] sequenzen = { "FRST", "RCUR", "OOFF", "FNAL" };
                int idx = this.cboSequenz.SelectedIndex;
                rs.SetValue("Sequenz", (idx >= 0 && idx < sequenzen.Length) ? sequenzen[idx] : "RCUR");
            }
            // Amount, currency and creation date and time are written only for new rows, so edits
            // keep the original values.
            if (!mbEdit)
            {
                rs.SetValue("Betrag", "0");
                rs.SetValue("Währung", "EUR");
                rs.SetValue("Datum", MibelixProcs.TodayHbci());
                rs.SetValue("Zeit", MibelixProcs.NowHbci());
            }
            // Immediate execution stores an empty AusfDatum and Turnus 0, which ShowData reads
            // back as immediate.
            if (this.rbSofort.IsChecked.Value)
            {
                rs.SetValue("AusfDatum", "");
                rs.SetLong("Turnus", 0);
            }
            else
            {
                rs.SetValue("AusfDatum", MibelixProcs.ConvDate2Hbci(this.dtAm.SelectedDate.Value));
                rs.SetLong("Turnus", clsSammel.GetTurnusAsLong(this.cboTurnus.SelectedIndex, true));
            }
            // 256 equals 0x100, the bit ShowData tests to restore rbBanCo.
            if (this.rbBanCo.IsChecked.Value)
                rs.SetLong("Flags", 256);
            else
                rs.SetLong("Flags", 0);

            // A signature is stored only under the four-eyes principle when SaveBuch is set.
            if (User.Is4AugenPrinzip)
            {
                if (User.SaveBuch)
                {
                    rs.SetValue("Signatur", clsUserSave.AuftrSetSavedUser(User.UserName, "", User.SaveBuch, User.SaveSend));
                }
            }
            // Einzelposten 1 is stored only when the box is both checked and enabled. The
            // account's SammelEinzelPosten becomes 2 or 1 and is written to Konten, so the next
            // dialog for that account uses it instead of the global flag. mKtd must be set here.
            if ((this.chkSammel.IsChecked.Value) && (this.chkSammel.IsEnabled))
            {
                rs.SetLong("Einzelposten", 1);
                mKtd.SammelEinzelPosten = 2;
            }
            else
            {
                rs.SetLong("Einzelposten", 0);
                mKtd.SammelEinzelPosten = 1;
            }
            rs.Update();
            User.Db.Execute("Update Konten set SammelEinzelposten = " + mKtd.SammelEinzelPosten.ToString()
                            + " where ID = " + mKtd.KontoID.ToString());
        }

        /// <summary>
        /// The date controls and the interval are enabled only while scheduled execution is chosen.
        /// </summary>
        private void rbAm_Click(Object sender, RoutedEventArgs e)
        {
            this.grdManual.IsEnabled = this.rbAm.IsChecked.Value;
            this.cboTurnus.IsEnabled = this.rbAm.IsChecked.Value;
        }

        /// <summary>
        /// Reads rbAm, not rbSofort, so both handlers leave the controls in the same state for a
        /// given choice.
        /// </summary>
        private void rbSofort_Click(Object sender, RoutedEventArgs e)
        {
            this.grdManual.IsEnabled = this.rbAm.IsChecked.Value;
            this.cboTurnus.IsEnabled = this.rbAm.IsChecked.Value;
        }

        private void cboTurnus_SelectionChanged(Object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

        }

        private void imgEchtzeit_MouseUp(Object sender, MouseButtonEventArgs e)
        {
            MessageBox.Show("Wenn Ihr Institut dies unterstützt, wird diese Sammelüberweisung als Instant Payment (Echtzeitüberweisung) ausgeführt.\r\n" +
                             "Die Zahlungen sind dann fast sofort bei den Empfängern. Dabei können durch Ihr Institut zusätzliche Kosten entstehen.",
                            "Echtzeitüberweisung", MessageBoxButton.OK, MessageBoxImage.Information);

        }

        /// <summary>
        /// Opens the creditor ID dialog modally, starting from the current value. Only an accepted
        /// result replaces mGID and the text box; errors are shown rather than rethrown.
        /// </summary>
        private void btnGID_Click(Object sender, RoutedEventArgs e)
        {
            try
            {
                var frm = new frmGID(User.Db, mGID);
                frm.ShowDialog();
                if (frm.Result)
                {
                    this.mGID = frm.GlaeubigerID;
                    this.txtGID.Text = this.mGID;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "Gläubiger-ID anzeigen", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void imgVOP_MouseUp(Object sender, MouseButtonEventArgs e)
        {
            MessageBox.Show("Ab Oktober 2025 muss bei Überweisungen eine Empfängerprüfung durch das Institut durchgeführt werden.\r\n"
                            + "Wenn diese Option aktiviert ist, wird bei Sammelaufträgen auf die Empfängerprüfung verzichtet, falls dies zulässig ist.\r\n"
                            + "Dies gilt nur für Geschäftskunden, nur für bestimmte Auftragsarten und nur für Sammelaufträge mit mehr als einem Auftrag.\r\n"
                            + "\r\nAchtung: Dadurch kann es sein, dass Aufträge nicht ausgeführt werden oder zusätzliche Kosten durch Rückbuchungen entstehen.\r\n",
                            "Empfängerprüfung");

        }
        #endregion
    }
}
