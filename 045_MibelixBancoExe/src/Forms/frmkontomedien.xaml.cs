/*
 * A dialog that adds an access medium (a BankDaten row) to an account or changes it, depending on
 * which option button is checked. The caller sets Edit and AlleKonten before the window loads. The
 * Loaded handler adapts the texts and options and fills the combo box with BankDaten rows not yet
 * linked to the access. Ok_Click chooses by Edit and the checked option: it creates an HBCI, EBICS
 * or PIN/TAN medium, or it links an existing row through clsDb.AddMedium. It then stores
 * Zugang.BankID in ResultBankID and closes. Cancel leaves ResultBankID at 0.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe.Tabs.KontoEdit;
using Mibelix.Banco.Hbci.Einr;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Send;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaction logic for frmKontoMedien.xaml
    /// </summary>
    public partial class frmKontoMedien : MibelixFormBase
    {
        /// <summary>
        /// True changes the account's medium, false adds one. It is read in the Loaded handler and
        /// in Ok_Click, so set it before the window is shown.
        /// </summary>
        public bool Edit = false;
        public clsZugangsDaten Zugang;
        /// <summary>
        /// After OK this holds Zugang.BankID, after cancel 0.
        /// </summary>
        public int ResultBankID = 0;
        /// <summary>
        /// When adding, applies the medium to every account of the current access instead of only
        /// Zugang.KontoID, and disables the options for new HBCI, EBICS and TAN media.
        /// </summary>
        public bool AlleKonten = false;

        public frmKontoMedien(clsZugangsDaten zugang)
        {
            InitializeComponent();
            Zugang = zugang;
            // The keys "ok" and "cancel" are what tbUnten_Click switches on.
            tbUnten.Add("_Ok", "ok");
            tbUnten.Add("_Abbrechen", "cancel");
        }

        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "cancel":
                    {
                        ResultBankID = 0;
                        Close();
                        break;
                    }
                case "ok":
                    {
                        Ok_Click();
                        break;
                    }
            }
        }
        /// <summary>
        /// Runs MibelixHbciEinr.MediumChange for BankId and returns its result. On success it
        /// reloads the accounts. If there are now more accounts than the count taken before the
        /// change (for example 3 before and 4 after), it calls clsHbSubs.KontoAbfrageNeueKonten,
        /// and then it refreshes the current page.
        /// </summary>
        public bool ChangeMedium(int BankId)
        {
            long cnt = User.Konten.Count;
            int kontoId = Zugang.KontoID;
            MibelixHbciEinr einrichter = new MibelixHbciEinr();
            if (einrichter.MediumChange(User.Db, Global.MainWin, BankId))
            {
                User.FillKonten();
                if (User.Konten.Count > cnt)
                    clsHbSubs.KontoAbfrageNeueKonten();
                Global.CurrentPage.Aktualisiere();
                return true;
            }
            return false;
        }

        private void Ok_Click()
        {
            if (Edit)
            {   // Medien ändern
                if ((bool)optAlt.IsChecked)
                {   // vorhandenem Institut zuordnen
                    if (cboMedien.SelectedIndex > -1)
                    {
                        clsMedium m = cboMedien.SelectedItem as clsMedium;
                        if (m != null)
                        {
                            RecordSet rs = new RecordSet();
                            // The account row gets the chosen BankID, AddMedium receives the new
                            // and old ids, and Zugang.BankID is updated last, so ResultBankID
                            // reports the new id.
                            if (clsDb.SucheKontoByID(Zugang.KontoID, rs))
                            {
                                rs.SetLong("BankID", m.ID);
                                rs.Update();
                            }
                            clsDb.AddMedium(rs, m.ID, Zugang.BankID);
                            rs.Close();
                            Zugang.BankID = m.ID;
                        }
                    }
                    else
                    {
                        BralaLia.MsgBox("Bitte wählen Sie ein Institut oder einen Zugang aus.");
                        cboMedien.Focus();
                        return;
                    }
                }
                else if ((bool)optNeuEbics.IsChecked)
                { // neues EBICS-Medium
                    NewEbicsMedium();
                }
                else
                {   // Medium ändern
                    // With an existing access, its medium is changed through ChangeMedium. Then
                    // the account's stored BankID and the old id are passed to AddMedium. With
                    // BankID 0 a new HBCI medium is created instead.
                    int BankID = Zugang.BankID;
                    if (BankID > 0)
                    {   // vorhandenen Zugang auswählen
                        ChangeMedium(Zugang.BankID);

                        RecordSet rs = new RecordSet();
                        if (clsDb.SucheKontoByID(Zugang.KontoID, rs))
                        {
                            clsDb.AddMedium(rs, rs.GetLong("BankID"), BankID);
                            rs.Close();
                        }
                    }
                    else
                    {
                        NewHbciMedium();
                    }
                }
            }
            else
            {   // Medien hinzufügen
                if ((bool)optNeuHbci.IsChecked)
                {   // neues Medium anlegen
                    NewHbciMedium();
                }
                else if ((bool)optNeuTan.IsChecked)
                {   // neuen TAN-Zugang anlegen
                    pAddTanMedium();
                }
                else if ((bool)optAlt.IsChecked)
                {   // vorhandenem Institut zuordnen
                    if (cboMedien.SelectedIndex > -1)
                    {
                        clsMedium m = cboMedien.SelectedItem as clsMedium;
                        if (m != null)
                        {
                            // With AlleKonten every account of the current access gets the medium,
                            // otherwise only Zugang.KontoID.
                            if (AlleKonten)
                                pAddMediumToBank(Zugang.BankID, m.ID);
                            else
                            {
                                RecordSet rs = new RecordSet();
                                if (clsDb.SucheKontoByID(Zugang.KontoID, rs))
                                    clsDb.AddMedium(rs, m.ID, Zugang.BankID);
                            }
                        }
                    }
                    else
                    {
                        BralaLia.MsgBox("Bitte wählen Sie ein Institut oder einen Zugang aus, den Sie hinzufügen möchten.");
                        cboMedien.Focus();
                        return;
                    }
                }
                else if ((bool)optNeuEbics.IsChecked)
                { // neues EBICS-Medium
                    NewEbicsMedium();
                }
                else
                {
                    BralaLia.MsgBox("Bitte wählen Sie eine Option.");
                    return;
                }
            }
            // Reached by every branch that does not return early; NewEbicsMedium may already have
            // closed the window.
            ResultBankID = Zugang.BankID;
            Close();
        }
        /// <summary>
        /// Lists every BankDaten row except the current access and the ids already in
        /// Zugang.Medien, with the text "Bankleitzahl / MediumName / BankName". When nothing is
        /// left, a plain text placeholder becomes the only item and both the combo box and optAlt
        /// are disabled.
        /// </summary>
        private void FillInstitute()
        {
            RecordSet rs = new RecordSet("SELECT * FROM BankDaten", User.Db);
            cboMedien.Items.Clear();
            long bankid = Zugang.BankID;
            string name;
            // Rows are read only when State() returns 1.
            if (rs.State() == 1)
            {
                while (!rs.EOF)
                {
                    int curID = rs.GetLong("ID");
                    if (bankid != curID && !MediumExists(curID))
                    {
                        name = rs.GetValue("MediumName");
                        var m = new clsMedium
                        {
                            Text = rs.GetValue("Bankleitzahl") + " / " + name + " / " + rs.GetValue("BankName"),
                            ID = rs.GetLong("ID")
                        };
                        cboMedien.Items.Add(m);
                        m = null;
                    }
                    rs.MoveNext();
                }
                rs.Close();
            }
            if (cboMedien.Items.Count == 0)
            {
                cboMedien.IsEnabled = false;
                // The placeholder is a string, not a clsMedium, so the "as clsMedium" cast in
                // Ok_Click yields null for it.
                cboMedien.Items.Add("(keine weiteren Medien vorhanden)");
                cboMedien.SelectedIndex = 0;
                optAlt.IsEnabled = false;
            }
        }
        /// <summary>
        /// KontoID stays 0 with AlleKonten, else it is the dialog's account. MediumAdd may change
        /// BankID through ref. Zugang.BankID takes that value only if it was 0, so an existing
        /// access keeps its id.
        /// </summary>
        private void NewHbciMedium()
        {
            int KontoID = 0;
            int BankID = Zugang.BankID;
            MibelixHbciEinr einrichter = new MibelixHbciEinr();
            if (!AlleKonten)
            {
                KontoID = Zugang.KontoID;
            }
            if (einrichter.MediumAdd(User.Db, Global.MainWin, KontoID, ref BankID))
            {
                if (Zugang.BankID == 0)
                {
                    Zugang.BankID = BankID;
                }
            }
            einrichter = null;
        }

        /// <summary>
        /// Runs only if IsAllowed returns true for NewMedium. It reloads the accounts when
        /// EbicsAdmin succeeds and closes the dialog either way.
        /// </summary>
        private void NewEbicsMedium()
        {
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.NewMedium, true))
            {   // EBICS
                if (clsEbics.EbicsAdmin(EbicsAdm.MediumNew, Zugang.BankID))
                {
                    User.FillKonten();
                }
                Close();
            }
        }

        /// <summary>
        /// Only when the current access has SicherheitsModus 2 does this copy its connection and
        /// TAN fields into a new BankDaten row. It then links every account of the old access to
        /// that row. The message is shown and true returned in every case.
        /// </summary>
        private bool pAddTanMedium()
        {
            RecordSet neu = new RecordSet("SELECT * FROM BankDaten WHERE ID = 0", User.Db);
            RecordSet alt = new RecordSet("SELECT * FROM BankDaten WHERE ID = " + Zugang.BankID, User.Db);
            if (alt.GetLong("SicherheitsModus") == 2)
            {
                neu.AddNew();
                neu.SetValue("Benutzerkennung", alt.GetValue("Benutzerkennung"));
                neu.SetValue("KundenID", alt.GetValue("KundenID"));
                neu.SetLong("UPDVersion", alt.GetLong("UPDVersion"));
                neu.SetLong("HBCIVersion", alt.GetLong("HBCIVersion"));
                neu.SetLong("BankLand", alt.GetLong("BankLand"));
                neu.SetValue("Bankleitzahl", alt.GetValue("Bankleitzahl"));
                neu.SetValue("BankName", alt.GetValue("BankName"));
                neu.SetValue("Kommunikationsadresse", alt.GetValue("Kommunikationsadresse"));
                neu.SetLong("Port", alt.GetLong("Port"));
                neu.SetLong("Flags", alt.GetLong("Flags"));
                neu.SetLong("Sicherheitsmedium", alt.GetLong("Sicherheitsmedium"));
                neu.SetLong("SicherheitsModus", alt.GetLong("SicherheitsModus"));
                neu.SetValue("GVs", alt.GetValue("GVs"));
                neu.SetValue("TANVerfErlaubt", alt.GetValue("TANVerfErlaubt"));
                neu.SetValue("TANVerfahren", alt.GetValue("TANVerfahren"));
                // The new id is one more than clsDb.FindLastID("BankDaten"); for example 7 gives
                // 8.
                neu.SetLong("ID", clsDb.FindLastID("BankDaten") + 1);
                // The old row's TANMedien text moves into TANMediumBez, and the new row starts
                // with empty TANMedien and a placeholder name.
                neu.SetValue("TANMediumBez", alt.GetValue("TANMedien"));
                neu.SetValue("TANMedien", "");
                neu.SetValue("MediumName", "(neues TAN-Verfahren)");
                neu.Update();
                RecordSet konto = new RecordSet("SELECT * FROM Konten WHERE BankID = " + Zugang.BankID, User.Db);
                if (konto.State() == 1)
                {
                    konto.MoveFirst();
                    while (!konto.EOF)
                    {
                        // After Update, neu still holds the id just set, so each account is linked
                        // to the new row.
                        clsDb.AddMedium(konto, neu.GetLong("ID"), Zugang.BankID);
                        konto.MoveNext();
                    }
                    konto.Close();
                    konto = null;
                }
            }
            neu.Close();
            BralaLia.MsgBox("Das neue TAN-Medium wurde allen Konten hinzugefügt, die bisher das alte TAN-Verfahren genutzt haben. Sie können nun das TAN-Verfahren dieses neuen Mediums wählen.");
            return true;

        }

        /// <summary>
        /// Counts the accounts of oldBankID for which AddMedium returns true, and reports the count
        /// only if it is at least one.
        /// </summary>
        private void pAddMediumToBank(int oldBankID, int NewBankID)
        {
            int cnt = 0;
            RecordSet rs = new RecordSet("SELECT * FROM Konten WHERE BankID = " + oldBankID, User.Db);
            if (rs.State() == 1)
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    if (clsDb.AddMedium(rs, NewBankID, oldBankID))
                        cnt++;
                    rs.MoveNext();
                }
                rs.Close();
            }
            if (cnt > 0)
                BralaLia.MsgBox("Dieser Zugang / dieses Medium wurde " + cnt + " Konten hinzugefügt.");

        }

        /// <summary>
        /// Zugang.Medien is a tab-separated list of ids; for example "3\t5" with ID 5 gives true. A
        /// null or empty list gives false.
        /// </summary>
        private bool MediumExists(int ID)
        {
            if (!string.IsNullOrEmpty(Zugang.Medien))
            {
                string[] parts = Zugang.Medien.Split('\t');
                foreach (string s in parts)
                {
                    int i = MibelixProcs.StringToInt(s);
                    if (i == ID)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        private void MibelixFormBase_Loaded(object sender, RoutedEventArgs e)
        {
            if (Edit)
            {   // Standardset für ändern
                tbTitel.Text = "Bitte wählen Sie das Medium, das Sie dem Konto zuordnen möchten. Falls Sie z. B. eine neue Chipkarte für Ihren Zugang erhalten haben, wählen Sie 'Neues Medium'.";
                Title = "Medium ändern";
                optNeuTan.Visibility = Visibility.Collapsed;
            }
            else
            {   // Standardeinstellung für hinzufügen
                Title = "Medium hinzufügen";
                tbTitel.Text = "Bitte wählen Sie, ob Sie ein vorhandenes Medium (Institut) hinzufügen oder ein neues Medium anlegen möchten";
                // The TAN option is offered only for a PinTan access.
                if (Zugang.Modus != HbSecModus.PinTan)
                    optNeuTan.Visibility = Visibility.Collapsed;
                if (AlleKonten)
                {   // für alle Konten hinzufügen, kein neues HBCI-Medium möglich
                    optNeuHbci.IsEnabled = false;
                    optNeuEbics.IsEnabled = false;
                    optNeuTan.Visibility = Visibility.Collapsed;
                    optAlt.IsChecked = true;
                }
            }
            FillInstitute();
        }

        /// <summary>
        /// Choosing an entry checks optAlt, so OK links the chosen medium.
        /// </summary>
        private void CboMedien_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            optAlt.IsChecked = true;
        }
    }

    /// <summary>
    /// Combo box item; ToString supplies the displayed text.
    /// </summary>
    class clsMedium
    {
        public int ID;
        public string Text;

        public override string ToString()
        {
            return Text;
        }
    }
}
