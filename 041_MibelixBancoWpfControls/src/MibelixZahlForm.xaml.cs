using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Mibelix.Banco.Db;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using Mibelix.Banco.QR;
using static Mibelix.Banco.Serialize.BanCoColors;
using Mibelix.Banco.Sepa;

namespace Mibelix.Banco.WpfControls
{
    /// <summary>
    /// Interaktionslogik für MibelixZahlform.xaml
    /// </summary>
    public partial class MibelixZahlform : UserControl
    {
        /// <summary>
        /// Key names the action: this control raises "empfchanged", "clear", "send", "save",
        /// "split" and "KatChanged". ID carries the recipient id for "empfchanged", the category id
        /// for "KatChanged" and 0 otherwise. Cancel starts false and is passed by reference: after
        /// "send" or "save" a handler that sets it to true keeps the form from being cleared, while
        /// for "clear", "split", "empfchanged" and "KatChanged" the returned value is ignored.
        /// </summary>
        public delegate void ButtonClickEventHandler(string Key, int ID, ref bool Cancel);

        /// <summary>
        /// Every raise site in this control checks for null first, so with no subscriber the
        /// buttons still validate and clear but nothing is sent or stored by a host.
        /// </summary>
        public event ButtonClickEventHandler ButtonClick;
        /// <summary>
        /// The underlying values are Gut 0, Last 1, Umb 2, LastBasis 3, LastCor1 4 and LastFirmen
        /// 5, and each later name is an alias of one of them, so comparisons cannot tell Einzahlung
        /// from Gut or Lastschrift from LastBasis. Last (1) is a different value from the three
        /// specific debit kinds, which matters because the code checks both.
        /// </summary>
        public enum MibelixZahlTyp
        {
            Gut,
            Last,
            Umb,
            LastBasis,
            LastCor1,
            LastFirmen,
            // andere Namen: Offline-Buchungen (Einzahlung = Gut, Auszahlung = Last), Wiederkehrende
            Einzahlung = Gut,
            Auszahlung = Last,
            Umbuchung = Umb,
            eZAHLUNG = Gut,
            eEINZUG = Last,
            // Lastschrift-Arten nach der Kennung, die die Aufrufer senden:
            // HKDSE Basis, HKDSC COR1, HKBSE Firmen (B2B)
            Lastschrift = LastBasis,
            Abbuchung = LastBasis,
            Firmenlastschrift = LastCor1,
            G_V = LastCor1,
            EZLastschrift = LastFirmen,
            FirmenLend = LastFirmen
        }
        /// <summary>
        /// The numbers are compared directly elsewhere: CheckInhalt demands an account for values
        /// up to 7 (Ueberw 0 to Echtzeit 5 and Ausland 7), GVErlaubt shows send and save for values
        /// below 10, and Refresh forces EUR for 0 to 4. Offline (10) and the higher modes fall
        /// outside these ranges. Every name after Freischalt is an alias and carries the value of
        /// the mode it points to.
        /// </summary>
        public enum MibelixZahlModus
        {
            Ueberw,
            Dauer,
            Termin,
            Last,
            Umbuch,
            Echtzeit,
            Ausland = 7,
            Offline = 10,
            Split = 20,
            Wiederk = 30,
            EmpfZahl = 50,
            Sammel = 55,
            SAMassen = 60,
            Rechnung = 70,
            Freischalt = 99,
            // andere Namen derselben Modi
            Ueberweisung = Ueberw,
            Einzel = Ueberw,
            Auszahl = Ueberw,
            moEinzelZahlung = Ueberw,
            DAuftrag = Dauer,
            Normal = Dauer,                     // HKCDE/HKCDN: Dauerauftrag mit Turnus
            TUeberweisung = Termin,
            Umb = Termin,                       // HKCSE/HKCSA: terminiert
            Lastschrift = Last,
            Einzug = Last,
            DTA = Last,
            Umbuchung = Umbuch,
            Umbucher = Umbuch,
            UmbIn = Umbuch,
            moUmbuchung = Umbuch,
            OfflineBuchung = Offline,
            OfflineBuch = Offline
        }

        /// <summary>
        /// Main database connection handed over in Init; all Empfänger, Zahlungen and Konten
        /// queries and the recipient, Gläubiger-ID and category lookups use it.
        /// </summary>
        private Connection mDbConn;
        /// <summary>
        /// Bank-code database opened by OpenBLZDb; it feeds the IBAN and BIC autocompletes and the
        /// bank list grid.
        /// </summary>
        private Connection mBLZConn;
        /// <summary>
        /// Current mode; the Modus setter, FillEmpfById and chkEchtzeit_Click write it, the last
        /// two without running the setter's follow-up steps.
        /// </summary>
        private MibelixZahlModus mModus;
        /// <summary>
        /// Current payment type; the Modus setter forces it for transfer-like and debit modes, and
        /// mnuLastArt_Click switches it between the three debit kinds.
        /// </summary>
        private MibelixZahlTyp mTyp;
        /// <summary>
        /// Only the Echtzeit page value is compared; it enables the instant-payment checkbox and
        /// the offline amount flag in Refresh.
        /// </summary>
        private BralaLia.mibelixPages mPage;

        /// <summary>
        /// One recordset shared by the account grid (ShowKonten) and the bank grid
        /// (txtBIC_ButtonClick); opening either replaces the recordset of the other.
        /// </summary>
        private RecordSet mRsGrid = null;

        /// <summary>
        /// Set by Refresh when the interval row is shown; CheckInhalt runs CheckDatum only when it
        /// is true and the Manuell getter requires it.
        /// </summary>
        bool mbTurnusVisible = false;
        /// <summary>
        /// Category id of the form; 0 after Clear means no category.
        /// </summary>
        int mKategorie;
        /// <summary>
        /// True when Refresh laid out the mandate fields (debit mode, or debit type outside offline
        /// and split); CheckInhalt then runs CheckLastschrift instead of CheckAusland.
        /// </summary>
        private bool mbLastschrift = false;
        /// <summary>
        /// Set by the amount and Vwz TextChanged handlers and reset by the Betrag and Vwz setters
        /// and by Clear, so UserChanged reports typing after the last programmatic fill.
        /// </summary>
        private bool mUserChanged = false;
        /// <summary>
        /// Id of the ordering own account; 0 means none chosen, which CheckInhalt rejects for modes
        /// up to 7.
        /// </summary>
        private int mKontoId = 0;

        /// <summary>
        /// Category list from Init; used to turn mKategorie into a display name.
        /// </summary>
        private Mibelix.Banco.Procs.MibelixKategorien mKats;
        /// <summary>
        /// Own accounts from Init; looked up by mKontoId for IBAN comparisons, foreign order data
        /// and the confirmation dialogs.
        /// </summary>
        private Mibelix.Banco.Procs.MibelixKonten mKonten;

        /// <summary>
        /// Id of the stored Empfänger row the form is tied to; 0 lets SaveEmpf search by IBAN or
        /// name or create a new row.
        /// </summary>
        private int mEmpfID = 0;
        /// <summary>
        /// Id of the Zahlungen template row last loaded or saved; SaveEmpf opens it to update the
        /// template.
        /// </summary>
        private int mZahlID = 0;
        /// <summary>
        /// Target own account of an offline Umbuchung; the Modus and Typ setters clear it, together
        /// with the name, when leaving that combination.
        /// </summary>
        private int mUmbID = 0;
        /// <summary>
        /// Bank name and place of the recipient bank, filled from a BLZ selection or a stored
        /// recipient and written to Empfänger by SaveEmpf.
        /// </summary>
        private string mEmpfBankName = "";
        private string mEmpfBankOrt = "";

        /// <summary>
        /// First IBAN found by the clipboard scan in CheckAutoEPay.
        /// </summary>
        private string mAutoEPayIban = "";
        /// <summary>
        /// Backing value of GlaeubigerId; may hold an id that failed the check, while tbGID then
        /// shows a placeholder.
        /// </summary>
        private string mGlaeubigerID = "";

        /// <summary>
        /// Copy of the auto-suggest flag read in Init; Refresh uses it to pick the name
        /// autocomplete mode or none.
        /// </summary>
        private bool mbAutoComplete = true;
        /// <summary>
        /// Whether the AUP checkbox may be offered at all; the row is shown only when this is true
        /// and the mode is Ausland.
        /// </summary>
        private bool mAuslandAUPErlaubt = false;

        /// <summary>
        /// Current collapsed state of the data-import buttons; GVErlaubt = false forces it to true.
        /// </summary>
        private bool mDatenCollapsed = false;
        /// <summary>
        /// The user's own last toggle, kept apart so that GVErlaubt = true can restore it after a
        /// forced collapse.
        /// </summary>
        private bool mDatenCollapsedByUser = false;

        /// <summary>
        /// Whether sending and saving are offered; when false only the QR export is left.
        /// </summary>
        private bool mGVErlaubt = true;

        /// <summary>
        /// Stays true until Init receives a non-null connection, so a host can tell whether Init
        /// still has to run.
        /// </summary>
        public bool NeedInitialize { get; set; } = true;

        public MibelixZahlform()
        {
            // The pickers are set before any property access so that AusfDatum and EndDatum have a
            // value even before the control is loaded.
            InitializeComponent();

            dtpAusfDatum.SelectedDate = DateTime.Now;
            dtpDatumBis.SelectedDate = DateTime.Now;

            // The amount control reports a discount text through this event, and the handler
            // appends it to the purpose text.
            txtBetrag.SkontoAbzug += new MibelixText.SkontoEventHandler(txtBetrag_SkontoAbzug);

            // Makes the toolbar overflow arrow disappear when there is nothing to overflow, see
            // FixupToolBarOverflowArrow.
            FixupToolBarOverflowArrow(toolBar);
        }

        /// <summary>
        /// Forwards the discount text from the amount control to pVwzZeigeSkonto, which decides
        /// whether and where it is appended.
        /// </summary>
        private void txtBetrag_SkontoAbzug(string skontoText)
        {
            pVwzZeigeSkonto(skontoText);
        }

        /// <summary>
        /// Setting Handled stops WPF from treating the exception as unhandled, so the process keeps
        /// running after the message box.
        /// </summary>
        private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            e.Handled = true;
            string sText = "Ein Fehler ist aufgetreten:\n" + e.Exception.ToString();
            MessageBox.Show(sText, "WPF Zahlform", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Called when an autocomplete entry for the name is chosen; what is copied depends on the
        /// mode, and FocusHandled reports back that focus was already moved.
        /// </summary>
        private void txtName_EntrySelected(object sender, Entry e, ref bool FocusHandled)
        {
            try
            {
                // For an offline Umbuchung the entry is an own account, so its id goes to mUmbID
                // and mEmpfID is reset because no stored recipient is involved.
                if (mModus == MibelixZahlModus.Offline && mTyp == MibelixZahlTyp.Umb)
                {
                    txtName.Text = e.Name;
                    txtIBAN.Text = e.IBAN;
                    txtBIC.Text = e.BIC;
                    mEmpfID = 0;
                    mUmbID = e.ID;
                }
                else if (mModus == MibelixZahlModus.Ausland)
                {
                    // Foreign payments reload the whole recipient from the database, because the
                    // foreign details live in the Memo and Zusatz columns that the entry does not
                    // carry.
                    FillEmpfById(e.ID, e.ZahlId);
                }
                else
                {
                    // The flag decides whether the stored amount is offered again; otherwise the
                    // amount is blanked so an old value is not sent by mistake.
                    if (BralaLia.Flag.ZahlEmpfBetrag)
                    {
                        txtBetrag.Text = e.Betrag;
                    }
                    else
                    {
                        txtBetrag.Text = "";
                    }
                    txtIBAN.Text = e.IBAN;
                    txtBIC.Text = e.BIC;
                    // Goes through the Vwz setter so that tabs in the stored text become line
                    // breaks or spaces to fit the current line count.
                    Vwz = e.Vwz;
                    txtNotiz.Text = e.Notiz;
                    txtReferenz.Text = e.Ref;
                    txtTextSchl.Text = e.TextSchl;
                    // The MandatsRef setter splits the tab-separated reference, date and sequence
                    // parts.
                    MandatsRef = e.MandRef;
                    mEmpfID = e.ID;
                    mZahlID = e.ZahlId;
                    mKategorie = e.KatId;
                    // mKats is only set by Init; before that this line throws and the catch below
                    // shows the exception text.
                    txtKategorie.Text = mKats.NameByID(mKategorie);
                    txtBetrag.Skonto = e.Skonto;
                    mEmpfBankName = e.BankName;
                    mEmpfBankOrt = e.Ort;

                    // Invoice mode tells the host about the new recipient so it can react, for
                    // instance to reload recipient-specific data.
                    if (mModus == MibelixZahlModus.Rechnung)
                    {
                        if (ButtonClick != null)
                        {
                            bool cancel = false;
                            ButtonClick("empfchanged", mEmpfID, ref cancel);
                        }
                    }
                    // Focus goes to the amount, the next field a user usually fills after picking
                    // a recipient.
                    txtBetrag.SetFocus();
                    FocusHandled = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Name_EntrySelected");
            }
        }

        /// <summary>
        /// Execution date as HBCI text from ConvDate2Hbci, or an empty string when the picker has
        /// no date; the setter converts back with ConvHbci2Date.
        /// </summary>
        public string AusfDatum
        {
            get
            {
                if (!dtpAusfDatum.SelectedDate.HasValue) return "";
                else return MibelixProcs.ConvDate2Hbci(dtpAusfDatum.SelectedDate.Value);
            }
            set
            {
                dtpAusfDatum.SelectedDate = MibelixProcs.ConvHbci2Date(value);
            }
        }

        /// <summary>
        /// The setter stores the permission and shows the AUP checkbox row only when the current
        /// mode is Ausland; Refresh repeats the same rule when the mode changes.
        /// </summary>
        public bool AuslandAUPErlaubt
        {
            get
            {
                return mAuslandAUPErlaubt;
            }
            set
            {
                mAuslandAUPErlaubt = value;
                if (value && mModus == MibelixZahlModus.Ausland)
                {
                    grdAuslandAUP.Visibility = Visibility.Visible;
                } else
                {
                    grdAuslandAUP.Visibility = Visibility.Hidden;
                }
            }
        }

        public bool AuslandAUP
        {
            get
            {
                // A checked but hidden box counts as false, so the DTAZV getter and setter fall
                // back to the DTAZV format outside Ausland or without permission.
                return grdAuslandAUP.Visibility == Visibility.Visible && chkAuslandAUP.IsChecked.Value;
            }
            set
            {
                chkAuslandAUP.IsChecked = value;
            }
        }

        /// <summary>
        /// Amount text normalised through BetragWert and Betrag2String, so any accepted input style
        /// is returned in one format; a blank field gives an empty string.
        /// </summary>
        public string Betrag
        {
            get
            {
                if (string.IsNullOrWhiteSpace(txtBetrag.Text))
                {
                    return "";
                }
                else
                {
                    double d = MibelixProcs.BetragWert(txtBetrag.Text);
                    return MibelixProcs.Betrag2String(d);
                }
            }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    txtBetrag.Text = "";
                }
                else
                {
                    // Only digits, '.' and ',' survive, so symbols, spaces and signs are stripped;
                    // a value with dots but no comma is taken as decimal point, so "12.50" becomes
                    // "12,50", while "1.234,50" keeps its dots because it already has a comma.
                    string sValue = System.Text.RegularExpressions.Regex.Replace(value, "[^0-9.,]", string.Empty);
                    if (sValue.Contains('.') && !sValue.Contains(','))
                    {
                        sValue = sValue.Replace('.', ',');
                    }
                    txtBetrag.Text = MibelixProcs.FormatBetragOut(sValue);
                }
                // Reset after the text assignment, because setting txtBetrag.Text fires
                // TextChanged, which sets mUserChanged to true; in the other order a programmatic
                // fill would count as typing.
                mUserChanged = false;
            }
        }

        /// <summary>
        /// Looks for account data in the clipboard when the trigger flag is on, offers to open the
        /// epay dialog and returns true only when the user agreed and the dialog ran.
        /// </summary>
        public bool CheckAutoEPay()
        {
            if (BralaLia.GetFlag(BralaLia.mibelixFlags.TREnblTriggerEPay))
            {
                MibelixEPay epay = new MibelixEPay();
                if (epay.ScanAutoEPay())
                {
                    if (BralaLia.MsgBox("In der Zwischenablage wurden Kontodaten gefunden. Möchten Sie jetzt die E.Pay-Funktion starten, um diese Daten ins Zahlungsformular zu übernehmen?",
                        "E.Pay: Kontodaten gefunden", MessageBoxButton.YesNo, BralaLia.mibelixFlags.TREnblTriggerEPay) == MessageBoxResult.Yes)
                    {
                        ShowEPay(epay);
                        // The first IBAN item found by the scan is kept in mAutoEPayIban.
                        mAutoEPayIban = epay.cboIBAN.Items[0].ToString();
                        epay = null;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Foreign-payment data as one string: the getter builds it from the form fields, the
        /// setter fills the form from such a string. Outside Ausland, and on any exception, the
        /// getter returns an empty string.
        /// </summary>
        public string DTAZV
        { 
            get
            {
                try
                {
                    if (mModus == MibelixZahlModus.Ausland)
                    {
                        // MibelixDTAZVDaten collects the order from the form; which text format it
                        // is written in depends on AuslandAUP below.
                        MibelixDTAZVDaten d = new MibelixDTAZVDaten();
                        d.Betrag.Wert = Betrag;
                        d.Betrag.Waehrung = Währung;
                        d.GegenKonto.IBAN = EmpfKontoNr;
                        d.GegenKonto.BIC = EmpfBLZ;
                        d.VWZ.Add(Vwz);
                        KontoDaten kd;
                        // Ordering account details come from the own-account list; if the list is
                        // missing or the id is unknown, the Konto and Auftraggeber name stay
                        // unset.
                        if (mKonten != null)
                        {
                            kd = mKonten.ItemByID(mKontoId);
                            if (kd != null)
                            {
                                d.Konto.IBAN = kd.IBAN;
                                d.Konto.BIC = kd.BIC;
                                d.Konto.BLZ = kd.BLZ_Konto;
                                d.Konto.Nummer = kd.KontoNummer;
                                d.Konto.Waehrung = kd.KontoWährung;
                                // Tabs are removed from the holder text before it is used as the
                                // ordering party name.
                                d.Auftraggeber.Name = kd.Inhaber.Replace("\t", "");
                            }
                        }
                        // SelectedDate.Value throws when no execution date is chosen; the catch
                        // below then makes the whole getter return an empty string.
                        d.AusfDatum = dtpAusfDatum.SelectedDate.Value;
                        d.Empfaenger.Name = txtName.Text;
                        d.Empfaenger.Strasse = ausland.txtAusEmpfStr.Text;
                        d.Empfaenger.Ort = ausland.txtAusEmpfOrt.Text;
                        d.Empfaenger.Land = ausland.txtAusEmpfLand.Text;
                        d.GegenBank.Name = ausland.txtAusBankNam.Text;
                        d.GegenBank.Strasse = ausland.txtAusBankStr.Text;
                        d.GegenBank.Ort = ausland.txtAusBankOrt.Text;
                        d.GegenBank.Land = ausland.txtAusBankLand.Text;
                        d.Auftraggeber.Strasse = ausland.txtAusAuftStr.Text;
                        d.Auftraggeber.Ort = ausland.txtAusAuftOrt.Text;
                        d.Auftraggeber.Land = "DE";
                        // Only the first two characters of the chosen fee and payment-type texts
                        // are stored; the setter restores the full menu text by prefix match.
                        // Texts of one character or empty are stored as an empty string.
                        if (ausland.txtAusEntgelt.Text.Length > 1) d.Entgelt = ausland.txtAusEntgelt.Text.Substring(0, 2);
                        else d.Entgelt = "";
                        if (ausland.txtAusZahlungsart.Text.Length > 1) d.Zahlungsart = ausland.txtAusZahlungsart.Text.Substring(0, 2);
                        else d.Zahlungsart = "";
                        
                        // Instruction keys 1 to 4 and the extra text are held in the static Global
                        // values, which this getter and setter exchange and Clear empties; index 0
                        // is not used here.
                        d.ZahlungsartCls.Weisungsschluessel1 = Global.AuslandWeisung[1];
                        d.ZahlungsartCls.Weisungsschluessel2 = Global.AuslandWeisung[2];
                        d.ZahlungsartCls.Weisungsschluessel3 = Global.AuslandWeisung[3];
                        d.ZahlungsartCls.Weisungsschluessel4 = Global.AuslandWeisung[4];
                        d.ZahlungsartCls.Zusatz = Global.AuslandZusatz;

                        // With AUP the order goes out as XML from MibelixHKAUP, otherwise as DTAZV
                        // text.
                        if (AuslandAUP)
                        {
                            MibelixHKAUP a = new MibelixHKAUP(d);
                            return a.GenerateXML();
                        }
                        else
                        {
                            MibelixDTAZV dtaZV = new MibelixDTAZV(d);
                            return dtaZV.DTAZV;
                        }
                    }
                    else
                        return "";
                }    
                catch
                {
                    return "";
                }
            }
            // The setter parses with the format picked by the current AuslandAUP value, so
            // AuslandAUP has to be set before DTAZV when an AUP string is loaded; an empty value
            // changes nothing.
            set 
            { 
                try
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        MibelixDTAZVDaten dtaZV;

                        if (AuslandAUP)
                        {
                            MibelixHKAUP a = new MibelixHKAUP(value);
                            dtaZV = a.Auftrag;
                        } else
                        {
                            MibelixDTAZV d = new MibelixDTAZV(value, false);
                            dtaZV = d.Data;
                        }

                        // A failed parse leaves dtaZV null and the form unchanged; exceptions are
                        // swallowed by the empty catch, which can leave the form partly filled.
                        if (dtaZV!=null)
                        {
                            Betrag = dtaZV.Betrag.Wert;
                            Währung = dtaZV.Betrag.Waehrung;
                            EmpfKontoNr = dtaZV.GegenKonto.IBAN;
                            EmpfBLZ = dtaZV.GegenKonto.BIC;
                            // Purpose lines are joined with tabs and handed to the Vwz setter,
                            // which turns them into lines or spaces for the current box height.
                            Vwz = dtaZV.VWZ.GetAll('\t').Trim();
                            // A date in the past is replaced by today, so loading an older order
                            // never puts a past execution date into the picker.
                            if (dtaZV.AusfDatum < DateTime.Today)
                            {
                                dtpAusfDatum.SelectedDate = DateTime.Today;
                            }
                            else
                            {
                                dtpAusfDatum.SelectedDate = dtaZV.AusfDatum;
                            }
                            ausland.txtAusBankNam.Text = dtaZV.GegenBank.Name;
                            ausland.txtAusBankStr.Text = dtaZV.GegenBank.Strasse;
                            ausland.txtAusBankOrt.Text = dtaZV.GegenBank.Ort;
                            ausland.txtAusBankLand.Text = dtaZV.GegenBank.Land;
                            ausland.txtAusEmpfStr.Text = dtaZV.Empfaenger.Strasse;
                            ausland.txtAusEmpfOrt.Text = dtaZV.Empfaenger.Ort;
                            ausland.txtAusEmpfLand.Text = dtaZV.Empfaenger.Land;
                            ausland.txtAusAuftStr.Text = dtaZV.Auftraggeber.Strasse;
                            ausland.txtAusAuftOrt.Text = dtaZV.Auftraggeber.Ort;
                            // Picks the first fee menu entry whose header starts with the stored
                            // code; an empty code matches the first entry because every string
                            // starts with the empty string, and no match leaves the field as it
                            // was.
                            foreach (MenuItem mi in ausland.txtAusEntgelt.ContextMenu.Items)
                            {
                                if (mi.Header.ToString().StartsWith(dtaZV.Entgelt))
                                {
                                    ausland.txtAusEntgelt.Text = mi.Header.ToString();
                                    break;
                                }
                            }
                            // Same prefix lookup for the payment type menu.
                            foreach (MenuItem mi in ausland.txtAusZahlungsart.ContextMenu.Items)
                            {
                                if (mi.Header.ToString().StartsWith(dtaZV.Zahlungsart))
                                {
                                    ausland.txtAusZahlungsart.Text = mi.Header.ToString();
                                    break;
                                }
                            }
                            // Writes the instruction keys back into the shared static values that
                            // the getter reads.
                            Global.AuslandWeisung[1] = dtaZV.ZahlungsartCls.Weisungsschluessel1;
                            Global.AuslandWeisung[2] = dtaZV.ZahlungsartCls.Weisungsschluessel2;
                            Global.AuslandWeisung[3] = dtaZV.ZahlungsartCls.Weisungsschluessel3;
                            Global.AuslandWeisung[4] = dtaZV.ZahlungsartCls.Weisungsschluessel4;
                            Global.AuslandZusatz = dtaZV.ZahlungsartCls.Zusatz.Trim();
                        }
                    }

                } catch
                {

                }
            }
        }

        /// <summary>
        /// Reads and writes txtBIC, trimmed both ways; a null value in the setter throws on Trim.
        /// </summary>
        public string EmpfBLZ
        {
            get
            {
                return txtBIC.Text.Trim();
            }
            set
            {
                txtBIC.Text = value.Trim();
            }
        }

        /// <summary>
        /// Stored recipient id; see mEmpfID.
        /// </summary>
        public int EmpfID
        {
            get
            {
                return mEmpfID;
            }
            set
            {
                mEmpfID = value;
            }
        }

        /// <summary>
        /// IBAN text returned and stored as typed, without trimming.
        /// </summary>
        public string EmpfKontoNr
        {
            get
            {
                return txtIBAN.Text;
            }
            set
            {
                txtIBAN.Text = value;
            }
        }

        /// <summary>
        /// Recipient name text.
        /// </summary>
        public string EmpfName
        {
            get
            {
                return txtName.Text;
            }
            set
            {
                txtName.Text = value;
            }
        }

        /// <summary>
        /// End date as HBCI text, only while the end-date checkbox is ticked and a date is chosen;
        /// otherwise an empty string.
        /// </summary>
        public string EndDatum
        {
            get
            {
                if (dtpDatumBis.IsChecked)
                {
                    if (!dtpDatumBis.SelectedDate.HasValue) return "";
                    else return MibelixProcs.ConvDate2Hbci(dtpDatumBis.SelectedDate.Value);
                }
                else
                {
                    return "";
                }
            }
            set
            {
                // Any 8-character value is taken as a date and ticks the checkbox; any other
                // length, for example an empty string, unticks it and leaves the date.
                if (value.Length == 8)
                {
                    dtpDatumBis.SelectedDate = MibelixProcs.ConvHbci2Date(value);
                    dtpDatumBis.IsChecked = true;
                }
                else dtpDatumBis.IsChecked = false;
            }
        }

        /// <summary>
        /// End-to-end reference, held in the reference text box.
        /// </summary>
        public string EndToEndId
        {
            get
            {
                return txtReferenz.Text;
            }
            set
            {
                txtReferenz.Text = value;
            }
        }

        /// <summary>
        /// The raw value is always stored, but tbGID shows it only if CheckGlaubigerID accepts it;
        /// otherwise the label shows a placeholder text.
        /// </summary>
        public string GlaeubigerId
        {
            get
            {
                return mGlaeubigerID;
            }
            set
            {
                mGlaeubigerID = value;
                if (SepaCheck.CheckGlaubigerID(value))
                    tbGID.Text = value;
                else
                    tbGID.Text = "noch keine ID gewählt";
            }
        }

        /// <summary>
        /// Toggles between a normal form and a QR-only form; the data-import buttons are refreshed
        /// at the end in both cases.
        /// </summary>
        public bool GVErlaubt
        {
            get
            {
                return mGVErlaubt;
            }
            set
            {
                mGVErlaubt = value;
                if (value)
                {
                    cmdQRExport.Visibility = Visibility.Collapsed;
                    // Modes below 10 get Send and Save; Offline (10) gets Save and Split; the
                    // higher modes keep their button visibility from Refresh.
                    if ((int)mModus < 10)
                    {
                        cmdSend.Visibility = Visibility.Visible;
                        cmdSave.Visibility = Visibility.Visible;
                    }
                    else if (mModus == MibelixZahlModus.Offline)
                    {
                        cmdSave.Visibility = Visibility.Visible;
                        cmdSplit.Visibility = Visibility.Visible;
                    }
                    // Restores the collapsed state the user chose, undoing the forced collapse
                    // from the false branch.
                    mDatenCollapsed = mDatenCollapsedByUser;
                }
                else
                {
                    // The false branch forces the data buttons collapsed and leaves only the QR
                    // export.
                    mDatenCollapsed = true;
                    cmdQRExport.Visibility = Visibility.Visible;
                    cmdSend.Visibility = Visibility.Collapsed;
                    cmdSave.Visibility = Visibility.Collapsed;
                }
                zeigeButtonsDaten();
            }
        }

        /// <summary>
        /// The id is always stored; the name appears only once Init has supplied the category list.
        /// </summary>
        public int Kategorie
        {
            get
            {
                return mKategorie;
            }
            set
            {
                mKategorie = value;
                if (mKats != null)
                    txtKategorie.Text = mKats.NameByID(mKategorie);
            }
        }

        /// <summary>
        /// Setting the own account also refreshes mode-dependent data and the right to change the
        /// booking date, so it should be set after Init and after Modus and Typ.
        /// </summary>
        public int KontoId
        {
            get
            {
                return mKontoId;
            }
            set
            {
                mKontoId = value;
                // For an offline Umbuchung the first other offline account is proposed as target;
                // mKonten must be set here, or Items throws.
                if (mModus == MibelixZahlModus.Offline && mTyp == MibelixZahlTyp.Umb)
                {
                    if (mKonten.Items.Count > 0) FillOfflineUmbKonto(0);
                }
                else if (mModus == MibelixZahlModus.Ausland)
                {
                    // For foreign payments the ordering party address is copied from the chosen
                    // account.
                    if (mKonten.Items.Count > 0) FillAuslandAuftraggeber(value);
                }

                // The hint grid is shown when the user lacks the right to change the booking date
                // for this account.
                if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.rtBuchungsDatumGeaendert, mKontoId))
                {
                    gridBuchNotAllowed.Visibility = Visibility.Hidden;
                }
                else
                {
                    gridBuchNotAllowed.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Mandate as "reference\tdate\tRCUR": the date part is empty without a picker date, so
        /// reference "M1" with no date gives "M1\t\tRCUR"; the third part is the constant RCUR
        /// whatever txtSequenz holds.
        /// </summary>
        public string MandatsRef
        {
            get
            {
                string sDatum = "";
                if (dtpMandat.SelectedDate.HasValue)
                {
                    sDatum = MibelixProcs.ConvDate2Hbci(dtpMandat.SelectedDate.Value);
                }
                return txtMandatsRef.Text + "\t" + sDatum + "\tRCUR";
            }
            set
            {
                // Null or empty input changes nothing; part 0 is the reference, part 1 the date
                // (today when missing) and part 2, if present, the sequence code.
                if (!string.IsNullOrEmpty(value))
                {
                    string[] sTeile = value.Split('\t');
                    txtMandatsRef.Text = sTeile[0];
                    DateTime dtMandat = DateTime.Today;
                    if (sTeile.Length > 1)
                    {
                        dtMandat = MibelixProcs.ConvHbci2Date(sTeile[1]);
                    }
                    dtpMandat.SelectedDate = dtMandat;
                    if (sTeile.Length > 2)
                    {
                        txtSequenz.Sequenz = sTeile[2];
                    }
                }
            }
        }

        /// <summary>
        /// True only when the interval row is shown and the second entry, "manuell", is selected;
        /// the setter selects index 1 or 0 of the two entries added in Init.
        /// </summary>
        public bool Manuell
        {
            get
            {
                return (mbTurnusVisible && cboManuell.SelectedIndex > 0);
            }
            set
            {
                // Changing the selection runs cboManuell_SelectionChanged, which refills the
                // interval list, so Manuell has to be set before Turnus or the chosen interval is
                // lost.
                if (value) cboManuell.SelectedIndex = 1;
                else cboManuell.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Enables or disables the online/manual selector; Clear enables it again.
        /// </summary>
        public bool ManuellEnabled
        {
            get
            {
                return cboManuell.IsEnabled;
            }
            set
            {
                cboManuell.IsEnabled = value;
            }
        }

        /// <summary>
        /// Mode changes rebuild the layout; assigning the current mode again does nothing, so no
        /// re-layout happens.
        /// </summary>
        public MibelixZahlModus Modus
        {
            get
            {
                return mModus;
            }
            set
            {
                if (mModus != value)
                {
                    // Leaving an offline Umbuchung drops the target account and its name so it
                    // cannot slip into another mode.
                    if (mModus == MibelixZahlModus.Offline && mTyp == MibelixZahlTyp.Umb && mUmbID != 0)
                    {
                        mUmbID = 0;
                        txtName.Text = "";
                    }
                    mModus = value;
                    // On the Echtzeit page a plain transfer becomes an instant payment when the
                    // checkbox is ticked.
                    if (mModus == MibelixZahlModus.Ueberw && mPage == BralaLia.mibelixPages.wfrmPageEchtzeit)
                    {
                        if (chkEchtzeit.IsChecked.Value) mModus = MibelixZahlModus.Echtzeit;
                    }
                    // Transfer-like modes are credit payments, so the type is forced to Gut.
                    if (mModus == MibelixZahlModus.Ueberw || mModus == MibelixZahlModus.Dauer || mModus == MibelixZahlModus.Termin ||
                        mModus == MibelixZahlModus.Ausland || mModus == MibelixZahlModus.Echtzeit)
                    {
                        mTyp = MibelixZahlTyp.Gut;
                    }
                    else if (mModus == MibelixZahlModus.Last)
                    {
                        // Debit mode keeps a specific debit kind already chosen, otherwise starts
                        // with LastBasis.
                        if (mTyp != MibelixZahlTyp.LastBasis &&
                            mTyp != MibelixZahlTyp.LastCor1 &&
                            mTyp != MibelixZahlTyp.LastFirmen)
                            mTyp = MibelixZahlTyp.LastBasis;
                    }
                    else if (mModus == MibelixZahlModus.Ausland)
                    {
                        FillAuslandAuftraggeber(mKontoId);
                    }
                    // Refresh lays out the rows first; FillTurnus then rebuilds the interval list
                    // for the new mode and selects its first entry.
                    Refresh();
                    FillTurnus();
                }
            }
        }

        public string Notiz
        {
            get
            {
                return txtNotiz.Text;
            }
            set
            {
                txtNotiz.Text = value;
            }
        }

        /// <summary>
        /// Ordering party place on the foreign-payment tab.
        /// </summary>
        public string Ort
        {
            get
            {
                return ausland.txtAusAuftOrt.Text;
            }
            set
            {
                ausland.txtAusAuftOrt.Text = value;
            }
        }

        /// <summary>
        /// Plain store; Refresh and Init read it for the Echtzeit handling, so it should be set
        /// before Init and Modus.
        /// </summary>
        public BralaLia.mibelixPages Page
        {
            get
            {
                return mPage;
            }
            set
            {
                mPage = value;
            }
        }

        /// <summary>
        /// Puts the cursor into the name field.
        /// </summary>
        public void SetFocus()
        {
            txtName.SetFocus();
        }

        /// <summary>
        /// Text of the sequence box; CheckLastschrift validates its Sequenz property instead.
        /// </summary>
        public string Sequenz
        {
            get
            {
                return txtSequenz.Text;
            }
            set
            {
                txtSequenz.Text = value;
            }
        }

        /// <summary>
        /// Discount text kept by the amount control.
        /// </summary>
        public string Skonto
        {
            get
            {
                return txtBetrag.Skonto;
            }
            set
            {
                txtBetrag.Skonto = value;
            }
        }

        /// <summary>
        /// Ordering party street on the foreign-payment tab.
        /// </summary>
        public string Strasse
        {
            get
            {
                return ausland.txtAusAuftStr.Text;
            }
            set
            {
                ausland.txtAusAuftStr.Text = value;
            }
        }

        /// <summary>
        /// Only a 4-character key other than "NONE" is returned; any other length, for example
        /// three characters, gives an empty string.
        /// </summary>
        public string TextSchl
        {
            get
            {
                if (txtTextSchl.Text.Length != 4 || txtTextSchl.Text == "NONE") return "";
                else return txtTextSchl.Text;
            }
            set
            {
                txtTextSchl.Text = value;
            }
        }

        /// <summary>
        /// Interval code of the selected entry: positive values count months, negative values weeks
        /// and 0 means one-off, as built by FillTurnus; no selection gives 0.
        /// </summary>
        public int Turnus
        {
            get
            {
                clsTurnus tu = cboTurnus.SelectedItem as clsTurnus;
                if (tu != null) return tu.Turnus;
                else return 0;
            }
            set
            {
                // Turnus = -2 selects "jede 2. Woche"; a value without an entry, such as 5, leaves
                // the selection unchanged.
                foreach (var o in cboTurnus.Items)
                {
                    clsTurnus tu = o as clsTurnus;
                    if (tu.Turnus == value)
                    {
                        cboTurnus.SelectedItem = o;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Unlike Modus, every assignment runs Refresh even if the value is unchanged.
        /// </summary>
        public MibelixZahlTyp Typ
        {
            get
            {
                return mTyp;
            }
            set
            {
                mTyp = value;
                Refresh();
                // Switching to an offline Umbuchung proposes the first other offline account;
                // switching away clears a target account chosen earlier.
                if (mModus == MibelixZahlModus.Offline && mTyp == MibelixZahlTyp.Umb)
                {
                    FillOfflineUmbKonto(0);
                }
                else if (mUmbID != 0)
                {
                    mUmbID = 0;
                    txtName.Text = "";
                }
            }
        }

        /// <summary>
        /// Target account id of an offline Umbuchung; see mUmbID.
        /// </summary>
        public int UmbID
        {
            get
            {
                return mUmbID;
            }
            set
            {
                mUmbID = value;
            }
        }

        /// <summary>
        /// True after the user typed into amount or purpose since the last programmatic fill or
        /// Clear.
        /// </summary>
        public bool UserChanged
        {
            get
            {
                return mUserChanged;
            }
        }

        /// <summary>
        /// Purpose text with every line break turned into a tab, the tab-separated form the
        /// database and DTAZV code use; for example "A\r\nB" becomes "A\tB".
        /// </summary>
        public string Vwz
        {
            get
            {
                // CRLF pairs are replaced first so that each break gives one tab, not two; Trim
                // then drops breaks and blanks at both ends before single CR and LF are replaced.
                string sVal = txtVwz.Text.Replace("\r\n", "\t").Trim();
                if (sVal.Contains('\r'))
                {
                    sVal = sVal.Replace('\r', '\t');
                }
                if (sVal.Contains('\n'))
                {
                    sVal = sVal.Replace('\n', '\t');
                }
                return sVal;
            }
            set
            {
                // Cut to 140 characters. Tabs become line breaks only if the box has more lines
                // than the text has tabs: with 3 lines "A\tB\tC" (2 tabs) gets line breaks, while
                // with 2 lines it gets spaces, and a single-line box always gets spaces.
                string sValue = MibelixProcs.Left(value, 140);
                if (txtVwz.Lines == 1) txtVwz.Text = sValue.Replace('\t', ' ');
                else if (txtVwz.Lines <= MibelixProcs.CountChar(sValue, '\t')) txtVwz.Text = sValue.Replace('\t', ' ');
                else txtVwz.Text = sValue.Replace('\t', '\n');
                // Reset after the assignment because setting the text raises TextChanged, which
                // marks a user change.
                mUserChanged = false;
            }
        }

        /// <summary>
        /// Currency code; only Ausland and Offline pass the typed text through, every other mode
        /// reports "EUR", and an empty box gives "EUR" too.
        /// </summary>
        public string Währung
        {
            get
            {
                if (string.IsNullOrEmpty(txtWährung.Text))
                {
                    return "EUR";
                }
                else if (mModus == MibelixZahlModus.Ausland || mModus == MibelixZahlModus.Offline)
                {
                    return txtWährung.Text;
                }
                else return "EUR";
            }
            set
            {
                txtWährung.Text = value;
            }
        }

        public int ZahlID
        {
            get
            {
                return mZahlID;
            }
            set
            {
                mZahlID = value;
            }
        }

        /// <summary>
        /// Empties the entry fields, foreign data, the shared instruction keys, the recipient and
        /// template ids and the unsent-payment stash. Dates, currency, interval, mUmbID and the
        /// Gläubiger-ID are left as they are.
        /// </summary>
        public void Clear(bool DoSetFocus = true)
        {
            try
            {
                txtBetrag.Text = "";
                txtBIC.Text = "";
                txtIBAN.Text = "";
                txtKategorie.Text = "";
                txtMandatsRef.Text = "";
                txtName.Text = "";
                txtNotiz.Text = "";
                txtReferenz.Text = "";
                txtSequenz.Text = "";
                txtTextSchl.Text = "";
                txtVwz.Text = "";
                mKategorie = 0;
                lblBankName.Content = "";
                // The discount is only wiped in invoice mode; elsewhere it survives Clear.
                if (mModus == MibelixZahlModus.Rechnung)
                {
                    txtBetrag.Skonto = "";
                }

                ausland.txtAusAuftOrt.Text = "";
                ausland.txtAusAuftStr.Text = "";
                ausland.txtAusBankLand.Text = "";
                ausland.txtAusBankNam.Text = "";
                ausland.txtAusBankOrt.Text = "";
                ausland.txtAusBankStr.Text = "";
                ausland.txtAusEmpfLand.Text = "";
                ausland.txtAusEmpfOrt.Text = "";
                ausland.txtAusEmpfStr.Text = "";
                Global.AuslandWeisung[1] = "";
                Global.AuslandWeisung[2] = "";
                Global.AuslandWeisung[3] = "";
                Global.AuslandWeisung[4] = "";
                Global.AuslandZusatz = "";
                if (DoSetFocus)
                {
                    txtName.SetFocus();
                }

                mEmpfID = 0;
                mZahlID = 0;
                mUserChanged = false;
                ManuellEnabled = true;
                // Empties the static stash so a cleared form is not refilled with the old payment
                // on the next load.
                clsOffeneZahlung.Clear();

                // Re-arms saving on unload, so the cleared state is what gets stashed next.
                clsOffeneZahlung.SaveByUnload = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Zahlform_Clear");
            }
        }

        /// <summary>
        /// Copies recipient, IBAN, BIC, normalised amount and purpose as five labelled lines;
        /// purpose lines keep their tab separators.
        /// </summary>
        public void CopyToClipboard()
        {
            string sText = "Empfänger: " + EmpfName + Environment.NewLine;
            sText += "IBAN: " + EmpfKontoNr + Environment.NewLine;
            sText += "BIC: " + EmpfBLZ + Environment.NewLine;
            sText += "Betrag: " + Betrag + Environment.NewLine;
            sText += "VWZ: " + Vwz + Environment.NewLine;
            MibelixProcs.SetClipboardText(sText);
        }

        /// <summary>
        /// Wires the control to its data; returns false after showing the exception message if any
        /// step fails. Page should be set before this call for the Echtzeit checkbox to be
        /// restored.
        /// </summary>
        public bool Init(Connection conn, MibelixKategorien kategorien, Mibelix.Banco.Procs.MibelixKonten konten, Mibelix.Banco.Procs.MibelixImages images)
        {
            try
            {
                // The QR library gets the same owner window as this assembly so its dialogs belong
                // to it.
                Mibelix.Banco.QR.Global.Owner = Global.Owner;
                // Starts with no Gläubiger-ID, which shows the placeholder text; CheckLastschrift
                // loads one on demand.
                GlaeubigerId = "";
                // Restores the collapsed state of the data buttons from the persisted flag.
                mDatenCollapsed = BralaLia.Flag.ZahlDatenButtonsCollapsed;
                // The bank-code database is opened before the main connection is stored; a failure
                // there is only reported and Init continues.
                OpenBLZDb();
                FillTurnus();

                // The selector holds exactly two entries, index 0 online and index 1 manual, which
                // the Manuell property relies on.
                cboManuell.Items.Clear();
                cboManuell.Items.Add("online");
                cboManuell.Items.Add("manuell");
                cboManuell.SelectedIndex = 0;

                mDbConn = conn;

                // Name, purpose and category autocompletes query the main connection.
                txtName.DataSource = conn;
                txtVwz.DataSource = conn;
                txtKategorie.DataSource = conn;
                txtKategorie.AutoComplete = eAutoCompleteModus.Kat;

                mKats = kategorien;
                mKonten = konten;

                // Read once here; a later change of the flag takes effect only after the next
                // Init.
                mbAutoComplete = BralaLia.GetFlag(BralaLia.mibelixFlags.TREnblAutoVorschlag);

                imgClear.Source = images.ToolbarByName("leeren").Image;
                imgEPay.Source = images.ToolbarByName("epay").Image;
                imgGid.Source = images.ToolbarByName("glaeubiger_id").Image;
                imgSave.Source = images.ToolbarByName("speichern").Image;
                imgSend.Source = images.ToolbarByName("senden").Image;
                imgSplit.Source = images.ToolbarByName("speichern").Image;
                imgSplitNeu.Source = images.ToolbarByName("new").Image;
                imgWebcam.Source = images.ToolbarByName("webcam").Image;
                imgZugferd.Source = images.ToolbarByName("zugferd").Image;
                imgPdf.Source = images.ToolbarByName("pdf_bild").Image;

                // Builds the layout for the current mode now that the data sources are present.
                Refresh();
                NeedInitialize = (conn == null);

                // Restores the instant-payment checkbox; setting IsChecked does not raise Click,
                // so mModus switches to Echtzeit only when Modus is next set to Ueberw or the user
                // clicks.
                if (mPage == BralaLia.mibelixPages.wfrmPageEchtzeit)
                {
                    chkEchtzeit.IsChecked = BralaLia.Flag.StartZahlEchtzeit;
                }

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "ShowEmpfaenger");
                return false;
            }
        }

        /// <summary>
        /// Stores the recipient in Empfänger and, when amount or purpose saving is on, a template
        /// in Zahlungen; returns false when nothing was stored or on an error, true otherwise.
        /// </summary>
        public bool SaveEmpf()
        {
            try
            {
                // An offline Umbuchung targets an own account, so no recipient is stored.
                if (mModus == MibelixZahlModus.Offline && mTyp == MibelixZahlTyp.Umb) return false;
                if (mModus != MibelixZahlModus.Offline)
                {
                    // Outside offline mode a name or an IBAN is required; an internal Umbuchung is
                    // rejected only after that check.
                    if (string.IsNullOrWhiteSpace(EmpfName) && string.IsNullOrWhiteSpace(EmpfKontoNr))
                    {
                        MessageBox.Show("Empfänger leer", "Zahlform_SaveEmpfänger");
                        return false;
                    }
                    else
                    {
                        if (mModus == MibelixZahlModus.Umbuch) return false;
                    }

                }
                // These option flags decide whether each save makes a new template row and whether
                // amount and purpose are kept.
                bool saveZahlungen = BralaLia.GetFlag(BralaLia.mibelixFlags.TREnblSpeicherZahlung);
                bool saveBetrag = BralaLia.GetFlag(BralaLia.mibelixFlags.TREnblSpeicherBetrag);
                bool saveVWZ = BralaLia.GetFlag(BralaLia.mibelixFlags.TREnblSpeicherVZW);
                bool bZahlNeu = false;

                RecordSet rsEmpf = new RecordSet();
                string IBAN = EmpfKontoNr;
                string BIC = EmpfBLZ;

                // Without a known id the recipient is searched by IBAN, or by name if the IBAN is
                // blank; SucheEmpfaenger leaves rsEmpf on the match so it can be updated.
                if (mEmpfID == 0)
                {
                    if (SucheEmpfaenger(EmpfName, IBAN, rsEmpf))
                    {
                        mEmpfID = rsEmpf.GetLong("ID");
                    }
                    else
                    {
                        // A new recipient also forces a new template row further down.
                        bZahlNeu = true;
                        rsEmpf.Open("SELECT * FROM Empfänger WHERE ID = 0", mDbConn);
                        RecordSet r = new RecordSet();
                        // The new id is the current maximum plus one, read with a separate
                        // recordset.
                        mEmpfID = r.GetMax("ID", "Empfänger", mDbConn) + 1;
                        r = null;
                        rsEmpf.AddNew();
                        rsEmpf.SetLong("ID", mEmpfID);
                        rsEmpf.SetValue("KontoNummer", IBAN);
                        rsEmpf.SetValue("Bankleitzahl", BIC);
                        rsEmpf.SetLong("BankLand", 280);
                    }
                }
                else
                {
                    rsEmpf.Open("SELECT * FROM Empfänger WHERE ID = " + mEmpfID.ToString(), mDbConn);
                    // The IBAN or BIC of a known recipient changed: Yes overwrites the stored row,
                    // No adds a new row with a fresh id and the new account data.
                    if (rsEmpf.GetValue("KontoNummer") != IBAN || rsEmpf.GetValue("Bankleitzahl") != BIC)
                    {
                        if (MessageBox.Show("Möchten Sie den aktuellen Empfänger ändern?", "Empfänger ändern", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                        {
                            rsEmpf.AddNew();
                            RecordSet r = new RecordSet();
                            mEmpfID = r.GetMax("ID", "Empfänger", mDbConn) + 1;
                            r = null;
                            rsEmpf.SetLong("ID", mEmpfID);
                            rsEmpf.SetLong("BankLand", 280);
                        }
                        rsEmpf.SetValue("KontoNummer", IBAN);
                        rsEmpf.SetValue("Bankleitzahl", BIC);
                    }
                }

                // Typ is set to 2 here and overwritten with 10 below for foreign payments;
                // FillEmpfById treats 10 as a foreign recipient.
                rsEmpf.SetLong("Typ", 2);
                rsEmpf.SetValue("BankName", mEmpfBankName);
                rsEmpf.SetValue("BankOrt", mEmpfBankOrt);
                rsEmpf.SetValue("Name", EmpfName);
                rsEmpf.SetValue("Datum", MibelixProcs.TodayHbci());
                // Increments the stored Anzahl column on every save.
                rsEmpf.SetLong("Anzahl", rsEmpf.GetLong("Anzahl") + 1);
                if (saveBetrag) rsEmpf.SetValue("Betrag", MibelixProcs.FormatBetrag(Betrag));
                else rsEmpf.SetValue("Betrag", "");
                if (saveVWZ) rsEmpf.SetValue("VWZ", Vwz);
                else rsEmpf.SetValue("VWZ", "");

                // Debit recipients keep their mandate string (reference, date, RCUR), foreign
                // recipients their full DTAZV string in Memo, which FillEmpfById reads back.
                if (mModus == MibelixZahlModus.Last || mTyp == MibelixZahlTyp.Last || mTyp == MibelixZahlTyp.LastBasis || mTyp == MibelixZahlTyp.LastCor1 || mTyp == MibelixZahlTyp.LastFirmen)
                {
                    rsEmpf.SetValue("MandatsRef", MandatsRef);
                }
                else if (mModus == MibelixZahlModus.Ausland)
                {
                    rsEmpf.SetLong("Typ", 10);
                    rsEmpf.SetValue("Memo", DTAZV);
                    rsEmpf.SetValue("Strasse", ausland.txtAusEmpfStr.Text);
                    rsEmpf.SetValue("Ort", ausland.txtAusEmpfOrt.Text);
                }
                if (mModus == MibelixZahlModus.Rechnung)
                {
                    rsEmpf.SetValue("Skonto", txtBetrag.Skonto);
                }
                rsEmpf.SetLong("KontoID", KontoId);

                rsEmpf.Update();
                rsEmpf.Close();
                rsEmpf = null;

                // Templates are not written in Wiederk mode or when neither amount nor purpose may
                // be saved.
                if (mModus != MibelixZahlModus.Wiederk && (saveBetrag || saveVWZ))
                {
                    bool bSave = true;
                    RecordSet rsZahl = new RecordSet();
                    // A new template row is made when the option asks for one per save or the
                    // recipient itself is new.
                    if (saveZahlungen || bZahlNeu)
                    {
                        RecordSet r = new RecordSet();
                        int iZahlID = r.GetMax("ID", "Zahlungen", mDbConn) + 1;
                        r = null;
                        rsZahl.Open("SELECT * FROM Zahlungen WHERE ID = 0", mDbConn);
                        rsZahl.AddNew();
                        rsZahl.SetLong("ID", iZahlID);
                        rsZahl.SetLong("Typ", 0);
                        rsZahl.SetLong("EmpfID", mEmpfID);
                    }
                    else
                    {
                        // Otherwise the template is found by its id or, without one, by recipient
                        // id among rows of Typ 0.
                        if (mZahlID != 0) rsZahl.Open("Select * from Zahlungen where Typ = 0 AND ID = " + mZahlID.ToString(), mDbConn);
                        else rsZahl.Open("Select * from Zahlungen where Typ = 0 AND EmpfID = " + mEmpfID.ToString(), mDbConn);
                        // The lookup is used only when State() returns 1; no row found means a new
                        // template row is added.
                        if (rsZahl.State() == 1)
                        {
                            if (rsZahl.EOF)
                            {
                                RecordSet r = new RecordSet();
                                int iZahlID = r.GetMax("ID", "Zahlungen", mDbConn) + 1;
                                r = null;
                                rsZahl.AddNew();
                                rsZahl.SetLong("ID", iZahlID);
                                rsZahl.SetLong("Typ", 0);
                                rsZahl.SetLong("EmpfID", mEmpfID);
                            }
                            else
                            {
                                int iCount = rsZahl.RecordCount;
                                // Several templates for one recipient are ambiguous, so none of
                                // them is overwritten.
                                if (iCount > 1)
                                {
                                    bSave = false;
                                }
                                else
                                {
                                    rsZahl.MoveFirst();
                                }
                            }
                        }
                    }
                    // Columns whose saving is off are written as empty values rather than left
                    // alone, so an old amount or purpose is removed from the template.
                    if (bSave)
                    {
                        if (saveBetrag)
                        {
                            rsZahl.SetValue("Währung", Währung);
                            rsZahl.SetValue("Betrag", MibelixProcs.FormatBetrag(Betrag));
                        }
                        else
                        {
                            rsZahl.SetValue("Währung", "");
                            rsZahl.SetValue("Betrag", "");
                        }
                        if (saveVWZ)
                        {
                            rsZahl.SetValue("Vwz", Vwz);
                            rsZahl.SetLong("Kategorie", Kategorie);
                            rsZahl.SetValue("TextSchl", TextSchl);
                            rsZahl.SetValue("EndToEndId", EndToEndId);
                        }
                        else
                        {
                            rsZahl.SetValue("Vwz", "");
                            rsZahl.SetLong("Kategorie", 0);
                            rsZahl.SetValue("TextSchl", "");
                            rsZahl.SetValue("EndToEndId", "");
                        }
                        rsZahl.SetValue("Notiz", Notiz);
                        rsZahl.SetValue("Datum", MibelixProcs.TodayHbci());
                        if (mModus == MibelixZahlModus.Ausland)
                        {
                            rsZahl.SetValue("Zusatz", DTAZV);
                        }
                        rsZahl.Update();
                        // Remembers the template id so the next save updates the same row.
                        mZahlID = rsZahl.GetLong("ID");
                    }
                    rsZahl.Close();
                    rsZahl = null;

                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "SaveEmpf");
                return false;
            }
        }

        /// <summary>
        /// Fills the account grid: with online = true all own accounts of usable kinds, otherwise
        /// the possible targets of an Umbuchung.
        /// </summary>
        private void ShowKonten(bool online = false)
        {
            try
            {
                if (online)
                {
                    headerKonten.Title = "Liste der eigenen Konten";
                    string sql = "";
                    // The SQLite and other-database queries differ only in the CONVERT(VARCHAR, …)
                    // wrapping of the text columns.
                    if (mDbConn.IsSQLite())
                    {
                        // Excludes clearing, insurance, other, building-savings and private-loan
                        // accounts, but takes clearing accounts back in when they have an account
                        // number or an IBAN.
                        sql = "SELECT * FROM Konten WHERE Nr > 0 AND ((KontoTyp <> " + ((int)Mibelix.Banco.Procs.mibelixKontoTyp.ktVerrechnungsKonto).ToString() +
                            " AND KontoTyp <> " + ((int)Mibelix.Banco.Procs.mibelixKontoTyp.ktVersicherung).ToString() +
                            " AND KontoTyp <> " + ((int)Mibelix.Banco.Procs.mibelixKontoTyp.ktAnderes).ToString() +
                            " AND KontoTyp <> " + ((int)Mibelix.Banco.Procs.mibelixKontoTyp.ktBausparen).ToString() +
                            " AND KontoTyp <> " + ((int)Mibelix.Banco.Procs.mibelixKontoTyp.ktPrivKredit).ToString() +
                            ") OR (KontoTyp = " + ((int)Mibelix.Banco.Procs.mibelixKontoTyp.ktVerrechnungsKonto).ToString() +
                            " AND (Kontonummer <> '' OR IBAN <> ''))) ORDER BY Nr";
                    }
                    else
                    {
                        sql = "SELECT * FROM Konten WHERE Nr > 0 AND ((KontoTyp <> " + ((int)Mibelix.Banco.Procs.mibelixKontoTyp.ktVerrechnungsKonto).ToString() +
                            " AND KontoTyp <> " + ((int)Mibelix.Banco.Procs.mibelixKontoTyp.ktVersicherung).ToString() +
                            " AND KontoTyp <> " + ((int)Mibelix.Banco.Procs.mibelixKontoTyp.ktAnderes).ToString() +
                            " AND KontoTyp <> " + ((int)Mibelix.Banco.Procs.mibelixKontoTyp.ktBausparen).ToString() +
                            " AND KontoTyp <> " + ((int)Mibelix.Banco.Procs.mibelixKontoTyp.ktPrivKredit).ToString() +
                            ") OR (KontoTyp = " + ((int)Mibelix.Banco.Procs.mibelixKontoTyp.ktVerrechnungsKonto).ToString() +
                            " AND (CONVERT(VARCHAR, KontoNummer)  <> '' OR CONVERT(VARCHAR, IBAN) <> ''))) ORDER BY Nr";
                    }
                    mRsGrid = new RecordSet(sql, mDbConn);
                }
                else if (mModus == MibelixZahlModus.Umbuch)
                {
                    headerKonten.Title = "Mögliche Konten für eine Umbuchung";
                    // Online Umbuchung: every own account except clearing, other, building-savings
                    // and private-loan kinds.
                    mRsGrid = new RecordSet("SELECT * FROM Konten WHERE Nr > 0 AND KontoTyp <> " + ((int)Mibelix.Banco.Procs.mibelixKontoTyp.ktVerrechnungsKonto).ToString()
                        + " AND KontoTyp <> " + ((int)Mibelix.Banco.Procs.mibelixKontoTyp.ktAnderes).ToString()
                        + " AND KontoTyp <> " + ((int)Mibelix.Banco.Procs.mibelixKontoTyp.ktBausparen).ToString()
                        + " AND KontoTyp <> " + ((int)Mibelix.Banco.Procs.mibelixKontoTyp.ktPrivKredit).ToString() + " ORDER BY Nr", mDbConn);
                }
                else
                {
                    headerKonten.Title = "Mögliche Konten für eine Umbuchung";
                    // Offline Umbuchung: only clearing accounts, and never the current account
                    // itself.
                    mRsGrid = new RecordSet("SELECT * FROM Konten WHERE Nr > 0 AND (ID <> " +
                        mKontoId.ToString()
                        + " AND KontoTyp = " + ((int)Mibelix.Banco.Procs.mibelixKontoTyp.ktVerrechnungsKonto).ToString()
                        + ") ORDER BY Nr", mDbConn);
                }
                // An empty result shows a message for transfer targets; the online list is shown
                // even when it is empty.
                if (mRsGrid.RecordCount == 0 && !online)
                {
                    MessageBox.Show("Es sind keine Konten für eine Umbuchung vorhanden.", MsgTitel);
                }
                else
                {
                    grdKonten.ItemsSource = mRsGrid.DataSource().DefaultView;
                    gridKonten.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "ShowKonten");
            }
        }

        /// <summary>
        /// Shows a modal QR dialog built from the current recipient, amount, purpose and reference.
        /// </summary>
        public void ShowQRCode()
        {
            MibelixQRDaten d = new MibelixQRDaten()
            {
                Betrag = Betrag,
                BIC = EmpfBLZ,
                Empfaenger = EmpfName,
                IBAN = EmpfKontoNr,
                Referenz = EndToEndId,
                VWZ = Vwz,
                Waehrung = Währung
            };
            MibelixQR qr = new MibelixQR(d);
            qr.ShowDialog();
        }

        #region Funktionen

        /// <summary>
        /// Checks the form step by step before send, save or split; the first failed step shows a
        /// message titled by mode, focuses the field and returns false.
        /// </summary>
        private bool CheckInhalt()
        {
            try
            {
                // Version limits come first so users without the feature are not asked for further
                // data.
                if (!CheckVersion()) return false;

                // Modes up to 7 (Ueberw to Ausland) go through an own account, so one must be
                // chosen; Offline (10) and higher skip this check.
                if ((int)mModus <= 7 && mKontoId == 0)
                {
                    MessageBox.Show("Bitte wählen Sie ein Konto für die Ausführung.", MsgTitel);
                    return false;
                }
                // Returns the foreign tab to its first page so the main fields are visible while
                // the checks run.
                if (mModus == MibelixZahlModus.Ausland && tabAusland.SelectedIndex>0)
                {
                    tabAusland.SelectedIndex = 0;
                }
                // Offline, split and EmpfZahl entries may be nameless; every other mode requires a
                // name.
                if (mModus!= MibelixZahlModus.Offline && mModus != MibelixZahlModus.Split && mModus!= MibelixZahlModus.EmpfZahl)
                {
                    if (txtName.Text.Length == 0)
                    {
                        if (mModus == MibelixZahlModus.Last || mTyp == MibelixZahlTyp.Last)
                            MessageBox.Show("Bitte geben Sie einen gültigen Namen des Zahlungspflichtigen ein.", MsgTitel);
                        else MessageBox.Show("Bitte geben Sie einen gültigen Empfänger-Namen ein.", MsgTitel);
                        txtName.SetFocus();
                        return false;
                    }
                }

                // (int)mModus > 0 exempts Ueberw (value 0) and its aliases from the purpose
                // requirement, while Echtzeit (5) and the other modes need a purpose.
                if (mModus != MibelixZahlModus.Offline && mModus != MibelixZahlModus.Split && (int)mModus>0 && txtVwz.Text.Length == 0)
                {
                    MessageBox.Show("Bitte geben Sie einen Verwendungszweck ein.", MsgTitel);
                    txtVwz.SetFocus();
                    return false;
                }
                if (mModus != MibelixZahlModus.Offline && mModus != MibelixZahlModus.Split && mModus != MibelixZahlModus.EmpfZahl)
                {
                    // IBAN and BIC checks may ask questions and may replace the BIC.
                    if (!CheckIban()) return false;

                    if (mKontoId != 0 && !string.IsNullOrWhiteSpace(EmpfKontoNr))
                    {
                        KontoDaten kd = mKonten.ItemByID(mKontoId);
                        if (kd != null)
                        {
                            // Sending to the account's own IBAN is allowed only after
                            // confirmation.
                            if (kd.IBAN == EmpfKontoNr)
                            {
                                string msg;
                                if (mModus == MibelixZahlModus.Last || mTyp == MibelixZahlTyp.Last)
                                    msg = "Die Lastschrift erfolgt für";
                                else msg = "Die Überweisung erfolgt auf";
                                if (BralaLia.MsgBox(msg + " ein Konto mit der gleichen IBAN wie das Auftragskonto. Möchten Sie die Zahlung trotzdem erstellen?",
                                    MessageBoxButton.YesNo) == MessageBoxResult.No)
                                {
                                    return false;
                                }
                            }
                            else if (mModus == MibelixZahlModus.Umbuch)
                            {
                                // In German IBANs characters 5 to 12 (index 4, length 8) are the
                                // bank code, so two German IBANs with different codes belong to
                                // different institutes and an Umbuchung between them needs
                                // confirmation.
                                if (kd.IBAN.Length > 12 && EmpfKontoNr.Length > 12 && EmpfKontoNr.StartsWith("DE"))
                                {
                                    if (kd.IBAN.Substring(4, 8) != EmpfKontoNr.Substring(4, 8))
                                    {
                                        if (BralaLia.MsgBox("Umbuchungen sind nur innerhalb eines Instituts möglich. Möchten Sie die Umbuchung trotzdem erstellen?",
                                            MessageBoxButton.YesNo) == MessageBoxResult.No)
                                        {
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // A non-German IBAN only triggers a notice when foreign payments are not
                    // licensed; the order can still be created.
                    if (!EmpfKontoNr.StartsWith("DE"))
                    {
                        if (!BralaLia.IsAllowed(BralaLia.mibelixFunctions.ttAusland))
                        {
                            BralaLia.MsgBox("Bitte beachten Sie, dass Sie mit Ihrer Version keine Zahlungen ins Ausland durchführen können. Der Auftrag wird angelegt, aber kann nicht versendet werden.");
                        }
                    }
                }
                // The amount must parse to a non-zero value except in EmpfZahl; a valid value is
                // rewritten in output format, which raises TextChanged and marks a user change.
                double dBetrag = MibelixProcs.BetragWert(txtBetrag.Text);

                if (dBetrag == 0d && !(mModus == MibelixZahlModus.EmpfZahl))
                {
                    MessageBox.Show("Bitte geben Sie einen gültigen Betrag ein.", MsgTitel);
                    txtBetrag.SetFocus();
                    return false;
                }
                if (dBetrag != 0d) txtBetrag.Text = MibelixProcs.FormatBetragOut(dBetrag);

                // Dates are checked only when the interval row is shown.
                if (mbTurnusVisible)
                {
                    if (!CheckDatum()) return false;
                }

                // Mandate checks and foreign checks are exclusive; an offline or split debit is
                // coloured as a debit but gets no mandate check.
                if (mbLastschrift)
                {
                    if (!CheckLastschrift()) return false;
                }
                else if (mModus == MibelixZahlModus.Ausland)
                {
                    if (!CheckAusland()) return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Zahlform_Clear");
                return false;
            }
        }

        /// <summary>
        /// Standing and scheduled orders and offline accounts need a licence; without it a notice
        /// is shown and the check fails.
        /// </summary>
        private bool CheckVersion()
        {
            if (mModus == MibelixZahlModus.Dauer || mModus == MibelixZahlModus.Termin)
            {
                if (!BralaLia.IsAllowed(BralaLia.mibelixFunctions.ttDauerauftrag))
                {
                    BralaLia.MsgBox("Daueraufträge und Terminüberweisungen sind in der Basis-Version nicht möglich. Sie benötigen hierfür eine höhere Version.");
                    return false;
                }
            }
            if (mModus == MibelixZahlModus.Offline)
            {
                if (!BralaLia.IsAllowed(BralaLia.mibelixFunctions.ttOfflinekonten))
                {
                    BralaLia.MsgBox("Offline-Konten sind in der Basis-Version nicht möglich. Sie benötigen hierfür eine höhere Version.");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks the foreign extras; each failure switches to the second tab so the field in
        /// question is visible.
        /// </summary>
        private bool CheckAusland()
        {
            try
            {
                // The currency must be a three-letter code.
                if (!(txtWährung.Text.Length == 3))
                {
                    MessageBox.Show("Bitte geben Sie eine gültige Währung ein.", MsgTitel);
                    txtWährung.SetFocus();
                    return false;
                }

                if (string.IsNullOrWhiteSpace(ausland.txtAusAuftStr.Text))
                {
                    MessageBox.Show("Bitte geben Sie eine Auftraggeber-Straße ein.", MsgTitel);
                    tabAusland.SelectedIndex = 1;
                    ausland.txtAusAuftStr.SetFocus();
                    return false;
                }

                if (string.IsNullOrWhiteSpace(ausland.txtAusAuftOrt.Text))
                {
                    MessageBox.Show("Bitte geben Sie einen Auftraggeber-Ort ein.", MsgTitel);
                    tabAusland.SelectedIndex = 1;
                    ausland.txtAusAuftOrt.SetFocus();
                    return false;
                }

                if (string.IsNullOrWhiteSpace(ausland.txtAusEmpfLand.Text) || string.IsNullOrWhiteSpace(ausland.txtAusEmpfOrt.Text) || string.IsNullOrWhiteSpace(ausland.txtAusEmpfStr.Text))
                {
                    MessageBox.Show("Bitte geben Sie alle Empfänger-Daten ein.", MsgTitel);
                    tabAusland.SelectedIndex = 1;
                    ausland.txtAusEmpfStr.SetFocus();
                    return false;
                }

                // Full bank address fields are required only when the BIC does not pass IsBIC.
                if (!SepaCheck.IsBIC(EmpfBLZ))
                {
                    if (string.IsNullOrWhiteSpace(ausland.txtAusBankLand.Text) || string.IsNullOrWhiteSpace(ausland.txtAusBankOrt.Text) ||
                            string.IsNullOrWhiteSpace(ausland.txtAusBankStr.Text) || string.IsNullOrWhiteSpace(ausland.txtAusBankNam.Text))
                    {
                        MessageBox.Show("Bitte geben Sie alle Daten des Empfänger-Kreditinstituts oder eine gültige BIC ein.", MsgTitel);
                        tabAusland.SelectedIndex = 1;
                        ausland.txtAusBankNam.SetFocus();
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Zahlform_Clear");
                return false;
            }
        }

        /// <summary>
        /// Checks the SEPA debit data: creditor id and sequence outside Wiederk and Sammel, then
        /// mandate reference and date.
        /// </summary>
        private bool CheckLastschrift()
        {
            try
            {
                if (mModus != MibelixZahlModus.Wiederk && mModus != MibelixZahlModus.Sammel)
                {
                    // A missing creditor id is first loaded from the stored ids for the account;
                    // if none is found or it fails the check, the selection dialog opens and
                    // cancelling it aborts.
                    if (string.IsNullOrWhiteSpace(GlaeubigerId))
                    {
                        clsGlaeubigerID gid = new clsGlaeubigerID();
                        gid.Load(mDbConn);
                        GlaeubigerId = gid.GetIDByKonto(mKontoId);
                        if (string.IsNullOrWhiteSpace(GlaeubigerId) || !SepaCheck.CheckGlaubigerID(GlaeubigerId))
                        {
                            frmGID fg = new frmGID(mDbConn, GlaeubigerId);
                            fg.ShowDialog();
                            if (fg.Result)
                            {
                                GlaeubigerId = fg.GlaeubigerID;
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                    // The sequence must be a 4-character code, as set by mnuSequenz_Click.
                    if (!(txtSequenz.Sequenz.Length == 4))
                    {
                        MessageBox.Show("Bitte wählen Sie eine gültige Sequenz.", MsgTitel);
                        txtSequenz.SetFocus();
                        return false;
                    }
                }

                if (string.IsNullOrWhiteSpace(txtMandatsRef.Text))
                {
                    MessageBox.Show("Bitte geben Sie eine gültige Mandatsreferenz ein.", MsgTitel);
                    txtMandatsRef.SetFocus();
                    return false;
                }

                // A future mandate date needs confirmation; an empty picker throws here and lands
                // in the catch, which also returns false.
                if (dtpMandat.SelectedDate.Value > DateTime.Today)
                {
                    if (MessageBox.Show("Das Ausstellungsdatum des Mandats liegt in der Zukunft. Dies wird in der Regel vom Institut abgelehnt. Möchen Sie das Datum trotzdem übernehmen?",
                       MsgTitel, MessageBoxButton.YesNo) == MessageBoxResult.No)
                    {
                        txtSequenz.SetFocus();
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Zahlform_Clear");
                return false;
            }
        }

        /// <summary>
        /// Checks execution and end dates; manual entries and Wiederk accept any date, other modes
        /// ask for confirmation on unusual dates.
        /// </summary>
        private bool CheckDatum()
        {
            IInputElement ent = Keyboard.FocusedElement;
            // Moving focus off a date picker's text box commits typed text into SelectedDate
            // before it is read.
            if (ent is DatePickerTextBox)
            {
                txtName.SetFocus();
            }

            if (!dtpAusfDatum.SelectedDate.HasValue)
            {
                MessageBox.Show("Bitte wählen Sie ein Ausführungsdatum.", MsgTitel);
                dtpAusfDatum.SetFocus();
                return false;
            }
            if (Manuell || mModus == MibelixZahlModus.Wiederk)
            {
                // es ist alles nach Wunsch
            }
            else
            {
                if (mModus == MibelixZahlModus.Offline)
                {
                    // Offline bookings more than 9 days ahead ask: today plus 9 passes, today plus
                    // 10 asks.
                    if (dtpAusfDatum.SelectedDate > DateTime.Today.AddDays(9))
                    {
                        if (MessageBox.Show("Das Datum liegt mehr als 10 Tage in der Zukunft.\nMöchten Sie das Datum trotzdem übernehmen?",
                            MsgTitel, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                        {
                            dtpAusfDatum.SetFocus();
                            return false;
                        }
                    }
                }
                else if (mModus == MibelixZahlModus.Rechnung)
                {
                    if (dtpAusfDatum.SelectedDate < DateTime.Today)
                    {
                        if (MessageBox.Show("Das Datum liegt in der Vergangenheit.\nMöchten Sie das Datum trotzdem übernehmen?",
                            MsgTitel, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                        {
                            dtpAusfDatum.SetFocus();
                            return false;
                        }
                    }
                }
                else if (mModus == MibelixZahlModus.Ausland)
                {
                    if (dtpAusfDatum.SelectedDate < DateTime.Today)
                    {
                        if (MessageBox.Show("Das Ausführungsdatum darf nicht in der Vergangenheit liegen.\nMöchten Sie das Datum trotzdem übernehmen?",
                            MsgTitel, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                        {
                            dtpAusfDatum.SetFocus();
                            return false;
                        }
                    }
                }
                else
                {
                    // Online orders for today or earlier ask, since they usually need one day of
                    // lead time.
                    if (dtpAusfDatum.SelectedDate < DateTime.Today.AddDays(1))
                    {
                        if (MessageBox.Show("Für die Online-Ausführung wird in den meisten Fällen mindestens ein Tag Vorlaufzeit benötigt.\nMöchten Sie das Datum trotzdem übernehmen?",
                            MsgTitel, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                        {
                            dtpAusfDatum.SetFocus();
                            return false;
                        }
                    }
                    // With an interval and an end date, both dates must fall on the same day of
                    // the month: a first run on the 15th and an end on the 14th is rejected.
                    if (Turnus > 0 && dtpDatumBis.IsChecked)
                    {
                        if (dtpDatumBis.SelectedDate.HasValue && dtpAusfDatum.SelectedDate.HasValue)
                        {
                            int iAusf = dtpDatumBis.SelectedDate.Value.Day;
                            if (iAusf != dtpAusfDatum.SelectedDate.Value.Day)
                            {
                                MessageBox.Show("Sie haben ein letztmaliges Datum gewählt, das kein Ausführungsdatum ist.\nBitte wählen Sie ein korrektes Ausführungsdatum (mit gleichem Tag wie das erstmalige Datum).",
                                    "Letzmaliges Datum");
                                dtpDatumBis.SetFocus();
                                return false;
                            }
                        }
                    }

                }
            }
            return true;
        }

        /// <summary>
        /// Looks up a recipient by IBAN, or by name when the IBAN is blank; quotes are doubled for
        /// the SQL literal. Returns true when a row was found and leaves rs open on the first one.
        /// </summary>
        private bool SucheEmpfaenger(string Name, string IBAN, RecordSet rs)
        {
            if (!string.IsNullOrWhiteSpace(IBAN))
            {
                rs.Open("SELECT * FROM Empfänger WHERE Kontonummer = '" + IBAN.Replace("'", "''") + "'", mDbConn);
                return (!rs.EOF);
            }
            else
            {
                rs.Open("SELECT * FROM Empfänger WHERE Name = '" + (Name ?? "").Replace("'", "''") + "'", mDbConn);
                return (!rs.EOF);
            }
        }

        /// <summary>
        /// Validates IBAN and BIC with SepaCheck. In Ausland mode only values that IsIBAN accepts
        /// are checked, so a foreign account number passes unchecked.
        /// </summary>
        private bool CheckIban()
        {
            string IBAN = EmpfKontoNr;
            string BIC = EmpfBLZ;
            if (mModus != MibelixZahlModus.Ausland || SepaCheck.IsIBAN(IBAN, true))
            {
                // Fewer than 10 characters is rejected for every IBAN.
                if (IBAN.Length < 10)
                {
                    MessageBox.Show("Die IBAN ist zu kurz. Bitte geben Sie eine gültige IBAN ein.");
                    txtIBAN.SetFocus();
                    return false;
                }
                if (IBAN.StartsWith("DE"))
                {
                    // German IBANs have 22 characters; shorter ones are rejected.
                    if (IBAN.Length < 22)
                    {
                        MessageBox.Show("Die IBAN ist zu kurz. Bitte geben Sie eine gültige IBAN ein.");
                        txtIBAN.SetFocus();
                        return false;
                    }
                    // CheckIBANBIC may put the BIC derived from the IBAN into the local BIC; an
                    // invalid IBAN can still be used after confirmation.
                    if (!SepaCheck.CheckIBANBIC(IBAN, ref BIC))
                    {
                        if (MessageBox.Show("Die IBAN ist ungültig.\n" + SepaCheck.ErrorText + "\nMöchten Sie diese IBAN trotzdem verwenden?",
                            "IBAN ungültig", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                        {
                            txtIBAN.SetFocus();
                            return false;
                        }
                    }

                    // A derived BIC is compared only if the user entered one; an empty BIC field
                    // stays empty.
                    if (!string.IsNullOrWhiteSpace(BIC) && BIC.Length > 7 && EmpfBLZ != "")
                    {
                        if (BIC != EmpfBLZ)
                        {
                            // An 8-character BIC and the same BIC with "XXX" appended count as
                            // equal, in either direction.
                            if (BIC.Length == 11 && EmpfBLZ.Length == 8 && BIC.EndsWith("XXX") && EmpfBLZ == BIC.Substring(0, 8))
                            {
                                // es ist ok
                            } else if (BIC.Length == 8 && EmpfBLZ.Length == 11 && EmpfBLZ.EndsWith("XXX") && BIC == EmpfBLZ.Substring(0, 8))
                            {
                                // es ist ok
                            }
                            else
                            {
                                // Yes replaces the entered BIC with the derived one, No keeps it,
                                // Cancel aborts.
                                MessageBoxResult result = MessageBox.Show("Sie verwenden die BIC " + EmpfBLZ + ".\nKorrekt wäre die BIC " + BIC + ".\nSoll die BIC geändert werden?",
                                    "BIC ungültig", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                                if (result == MessageBoxResult.Cancel)
                                {
                                    txtBIC.SetFocus();
                                    return false;
                                }
                                if (result == MessageBoxResult.Yes)
                                {
                                    EmpfBLZ = BIC;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Non-German IBANs get the IBAN check, then, if a BIC was entered, a BIC check
                    // against the IBAN.
                    if (!SepaCheck.CheckIBANBIC(IBAN, ref BIC))
                    {
                        if (MessageBox.Show("Die IBAN ist ungültig.\n" + SepaCheck.ErrorText + "\nMöchten Sie diese IBAN trotzdem verwenden?",
                            "IBAN ungültig", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                        {
                            txtIBAN.SetFocus();
                            return false;
                        }
                    }
                    BIC = EmpfBLZ;
                    if (!string.IsNullOrEmpty(BIC))
                    {
                        if (!SepaCheck.CheckBIC(ref BIC, IBAN))
                        {
                            if (MessageBox.Show("Die BIC ist ungültig.\n" + SepaCheck.ErrorText + "\nMöchten Sie diese BIC trotzdem verwenden?",
                                "BIC ungültig", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                            {
                                txtBIC.SetFocus();
                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Fills the form from the stored recipient empfId and, when zahlId &gt; 0, from that
        /// template; foreign recipients switch the form to Ausland mode.
        /// </summary>
        private void FillEmpfById(int empfId, int zahlId)
        {
            try
            {
                bool bAusland = false;
                RecordSet rs = new RecordSet("SELECT * FROM Empfänger WHERE ID = " + empfId.ToString(), mDbConn);
                if (rs.RecordCount >= 1)
                {
                    int iTyp = rs.GetLong("Typ");
                    // Typ 10 or 3 marks a recipient with foreign data; street and place are
                    // cleared first so that only data from this recipient shows up.
                    if (iTyp == 10 || iTyp == 3)
                    {
                        ausland.txtAusEmpfStr.Text = "";
                        ausland.txtAusEmpfOrt.Text = "";
                        string sMemo = rs.GetValue("Memo");
                        // The DTAZV setter fills the foreign fields from Memo, in the format
                        // chosen by the current AuslandAUP.
                        DTAZV = sMemo;
                        if (!string.IsNullOrWhiteSpace(sMemo))
                        {
                            bAusland = true;
                            if (mModus != MibelixZahlModus.Ausland)
                            {
                                // The mode field is set directly, which skips the Modus setter's
                                // Typ and FillTurnus steps; only the layout is rebuilt.
                                mModus = MibelixZahlModus.Ausland;
                                Refresh();
                            }
                        }
                        // Columns of the row fill only fields the Memo data left empty.
                        if (ausland.txtAusEmpfStr.Text == "") ausland.txtAusEmpfStr.Text = rs.GetValue("Strasse");
                        if (ausland.txtAusEmpfOrt.Text == "") ausland.txtAusEmpfOrt.Text = rs.GetValue("Ort");
                        if (ausland.txtAusBankNam.Text == "") ausland.txtAusBankNam.Text = rs.GetValue("BankName");
                        if (ausland.txtAusBankOrt.Text == "") ausland.txtAusBankOrt.Text = rs.GetValue("BankOrt");
                    }
                    txtName.Text = rs.GetValue("Name");
                    txtIBAN.Text = rs.GetValue("Kontonummer");
                    txtBIC.Text = rs.GetValue("Bankleitzahl");
                    string sBankName = rs.GetValue("BankName");
                    // A blank stored bank name keeps the one already known, while the place is
                    // always taken over.
                    if (!string.IsNullOrWhiteSpace(sBankName))
                    {
                        mEmpfBankName = sBankName;
                    }
                    mEmpfBankOrt = rs.GetValue("BankOrt");

                    string skonto = rs.GetValue("Skonto");
                    txtBetrag.Skonto = skonto;

                    // The mandate is loaded only for debit mode or for Sammel with the Last type.
                    if (mModus == MibelixZahlModus.Last || (mModus == MibelixZahlModus.Sammel && mTyp == MibelixZahlTyp.Last))
                    {
                        MandatsRef = rs.GetValue("MandatsRef");
                    }

                    mEmpfID = empfId;
                    rs.Close();
                    rs = null;
                    RecordSet rsZahl = null;

                    if (zahlId > 0)
                    {
                        rsZahl = new RecordSet("SELECT * FROM Zahlungen WHERE ID = " + zahlId.ToString(), mDbConn);
                    }

                    // Template values override the recipient-level data; the amount is copied as
                    // stored text, not through the Betrag setter.
                    if (rsZahl != null && !rsZahl.EOF)
                    {
                        txtBetrag.Text = rsZahl.GetValue("Betrag");
                        Vwz = rsZahl.GetValue("Vwz");
                        txtTextSchl.Text = rsZahl.GetValue("TextSchl");
                        txtReferenz.Text = rsZahl.GetValue("EndToEndId");
                        mKategorie = rsZahl.GetLong("Kategorie");
                        txtKategorie.Text = mKats.NameByID(mKategorie);
                        if (bAusland)
                        {
                            // For foreign recipients the template's Zusatz string is applied
                            // again, replacing what Memo set.
                            DTAZV = rsZahl.GetValue("Zusatz");
                            string sEntgelt = rsZahl.GetValue("Notiz");
                            txtWährung.Text = rsZahl.GetValue("Währung");
                            // A tab-separated Notiz with at least 6 parts holds the recipient
                            // country, bank name, bank street, bank country, payment type and fee
                            // in that order; otherwise it is an ordinary note.
                            if (sEntgelt.Contains('\t'))
                            {
                                string[] Werte = sEntgelt.Split('\t');
                                if (Werte.Length > 5)
                                {
                                    ausland.txtAusEmpfLand.Text = Werte[0];
                                    // The bank name part is appended to the text already in the
                                    // field.
                                    ausland.txtAusBankNam.Text += Werte[1];
                                    ausland.txtAusBankStr.Text = Werte[2];
                                    ausland.txtAusBankLand.Text = Werte[3];
                                    ausland.txtAusZahlungsart.Text = Werte[4];
                                    ausland.txtAusEntgelt.Text = Werte[5];
                                }
                            }
                            else
                            {
                                txtNotiz.Text = sEntgelt;
                            }
                        }
                        else
                        {
                            txtNotiz.Text = rsZahl.GetValue("Notiz");
                        }
                        rsZahl.Close();
                        rsZahl = null;
                    }
                    // Invoice mode tells the host about the new recipient.
                    if (mModus == MibelixZahlModus.Rechnung)
                    {
                        if (ButtonClick != null)
                        {
                            bool cancel = false;
                            ButtonClick("empfchanged", mEmpfID, ref cancel);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "FillEmpfById");
            }
        }

        #endregion

        /// <summary>
        /// Keeps the main grid's width between 1.5 and 3 times its height: 600×500 gives 600×400,
        /// and 1200×300 gives 900×300 (this width limit is not applied in Split mode).
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                if (e.NewSize.Width < 1.5 * e.NewSize.Height)
                {
                    grdMain.Width = e.NewSize.Width;
                    grdMain.Height = e.NewSize.Width / 1.5;
                }
                else if (e.NewSize.Width > 3 * e.NewSize.Height && mModus != MibelixZahlModus.Split)
                {
                    grdMain.Width = 3 * e.NewSize.Height;
                    grdMain.Height = e.NewSize.Height;
                }
                else
                {
                    grdMain.Width = e.NewSize.Width;
                    grdMain.Height = e.NewSize.Height;
                }

                // Line count and font sizes follow the new size.
                ResizeControls();
            }
            catch (Exception ex)
            {
                MessageBox.Show("UserControl_SizeChanged: " + ex.ToString(), "WPF-Zahlform");
            }
        }

        /// <summary>
        /// The name button opens the account list for Umbuchungen, or the modal recipient list
        /// otherwise; a chosen recipient is loaded with FillEmpfById.
        /// </summary>
        private void txtName_ButtonClick(object sender, EventArgs e)
        {
            if (mModus == MibelixZahlModus.Umbuch || (mModus == MibelixZahlModus.Offline && mTyp == MibelixZahlTyp.Umb))
            {
                if (gridKonten.Visibility == Visibility.Hidden)
                {
                    ShowKonten(false);
                }
                else gridKonten.Visibility = Visibility.Hidden;
            }
            else
            {
                frmEmpfListe frm = new frmEmpfListe(mDbConn, mKats, mKonten, true, 0);
                frm.ShowDialog();
                if (frm.Result)
                {
                    FillEmpfById(frm.EmpfId, frm.ZahlId);
                }
            }
        }

        private void txtName_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Clears the form, then tells the host; the Cancel value is not used.
        /// </summary>
        private void cmdClear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Clear();
                if (ButtonClick != null)
                {
                    bool cancel = false;
                    ButtonClick("clear", 0, ref cancel);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Zahlform_Clear");
            }
        }

        /// <summary>
        /// Send runs validation and confirmation, raises "send" and clears unless the host
        /// cancelled; Split mode keeps the values after sending.
        /// </summary>
        private void cmdSend_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CheckInhalt())
                    if (AskIfOk(true))
                    {
                        bool cancel = false;
                        if (ButtonClick != null) ButtonClick("send", 0, ref cancel);
                        if (mModus != MibelixZahlModus.Split && !cancel) Clear();
                    }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Zahlform_Send");
            }
        }

        /// <summary>
        /// Save works like Send but also clears in Split mode unless the host cancelled.
        /// </summary>
        private void cmdSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CheckInhalt())
                {
                    if (AskIfOk(false))
                    {
                        bool cancel = false;
                        if (ButtonClick != null) ButtonClick("save", 0, ref cancel);
                        if (!cancel) Clear();
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Zahlform_Save");
            }

        }

        /// <summary>
        /// Decides whether a validated payment may go ahead, possibly via a confirmation dialog,
        /// and stores the recipient when the options or the dialog ask for it. Returns false only
        /// when a dialog is declined or an exception occurs.
        /// </summary>
        private bool AskIfOk(bool bSend)
        {
            try
            {
                // Host-managed modes store the recipient only when that option is set and never
                // show a dialog.
                if (mModus == MibelixZahlModus.Rechnung || mModus == MibelixZahlModus.Sammel || mModus == MibelixZahlModus.Wiederk)
                {
                    if (BralaLia.GetFlag(BralaLia.mibelixFlags.TRSpeicherNeuerEmpf)) SaveEmpf();
                    return true;
                }

                // Split, SAMassen and EmpfZahl continue without a dialog and without storing the
                // recipient.
                if (mModus == MibelixZahlModus.Split || mModus == MibelixZahlModus.SAMassen || mModus == MibelixZahlModus.EmpfZahl)
                {
                    return true;
                }

                if (mModus == MibelixZahlModus.Offline)
                {
                    // Offline bookings show their confirmation dialog only with this flag; without
                    // it they fall through to the default at the end.
                    if (BralaLia.GetFlag(BralaLia.mibelixFlags.TREnblFrageOff))
                    {
                        // Shows the account id when it is not in the list before the dialog is
                        // built.
                        if (mKonten.ItemByID(mKontoId) == null) MessageBox.Show(" KontoId = " + KontoId.ToString(), "AskIfOk");
                        frmZahlungOffNeu frmfo = new frmZahlungOffNeu(mKonten.ItemByID(mKontoId), this);
                        frmfo.ShowDialog();
                        if (frmfo.Result && frmfo.SaveThisEmpf)
                            SaveEmpf();
                        return frmfo.Result;
                    }
                }
                else
                {
                    // With this flag every online payment shows the confirmation dialog, and its
                    // answer decides.
                    if (BralaLia.GetFlag(BralaLia.mibelixFlags.TRNeueZahlung))
                    {
                        if (mKonten.ItemByID(mKontoId) == null) MessageBox.Show(" KontoId = " + KontoId.ToString(), "AskIfOk");
                        frmZahlungNeu frmf = new frmZahlungNeu(mKonten.ItemByID(mKontoId), this, bSend);
                        frmf.ShowDialog();
                        if (frmf.Result && frmf.SaveThisEmpf)
                            SaveEmpf();
                        return frmf.Result;
                    }
                    // Without it, only sending from an account whose security mode is not PIN
                    // shows the dialog, and only when that flag is set.
                    if (bSend)
                    {
                        if (mKonten.ItemByID(mKontoId).SecModus != Mibelix.Banco.Procs.HbSecModus.hbSecPin)
                        {
                            if (BralaLia.GetFlag(BralaLia.mibelixFlags.TRBTANeueZahlung))
                            {
                                frmZahlungNeu frmf = new frmZahlungNeu(mKonten.ItemByID(mKontoId), this, bSend);
                                frmf.ShowDialog();
                                if (frmf.Result && frmf.SaveThisEmpf)
                                {
                                    SaveEmpf();
                                }
                                return frmf.Result;
                            }
                        }
                    }
                }

                // Default: store the recipient if the option says so and continue.
                if (BralaLia.GetFlag(BralaLia.mibelixFlags.TRSpeicherNeuerEmpf)) SaveEmpf();
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "AskIfOk");
                return false;
            }
        }

        /// <summary>
        /// Sets the purpose row height and line count from the control height; the thresholds for
        /// SAMassen are 100 lower because several rows are hidden there.
        /// </summary>
        private void ResizeControls()
        {
            try
            {
                if (mModus == MibelixZahlModus.SAMassen)
                {
                    if (this.ActualHeight < 150)
                    {
                        RowVwz.Height = new GridLength(1, GridUnitType.Star);
                        txtVwz.Lines = 1;
                    }
                    else if (this.ActualHeight < 200)
                    {
                        RowVwz.Height = new GridLength(1.7, GridUnitType.Star);
                        txtVwz.Lines = 2;
                    }
                    else if (this.ActualHeight < 250)
                    {
                        RowVwz.Height = new GridLength(2.4, GridUnitType.Star);
                        txtVwz.Lines = 3;
                    }
                    else
                    {
                        RowVwz.Height = new GridLength(3, GridUnitType.Star);
                        txtVwz.Lines = 4;
                    }
                }
                else
                {
                    // For example a height of 270 gives 2 lines and a 1.7-star row, and 360 gives
                    // 4 lines; the line count also governs how the Vwz setter splits tabs.
                    if (this.ActualHeight < 250)
                    {
                        RowVwz.Height = new GridLength(1, GridUnitType.Star);
                        txtVwz.Lines = 1;
                    }
                    else if (this.ActualHeight < 300)
                    {
                        RowVwz.Height = new GridLength(1.7, GridUnitType.Star);
                        txtVwz.Lines = 2;
                    }
                    else if (this.ActualHeight < 350)
                    {
                        RowVwz.Height = new GridLength(2.4, GridUnitType.Star);
                        txtVwz.Lines = 3;
                    }
                    else
                    {
                        RowVwz.Height = new GridLength(3, GridUnitType.Star);
                        txtVwz.Lines = 4;
                    }
                }

                // The foreign-payment hint font shrinks on narrow controls: below 550 pixels 8 pt,
                // below 650 pixels 10 pt.
                if (this.ActualWidth < 550)
                {
                    tbAuslandHinweis.FontSize = 8;
                }
                else if (this.ActualWidth < 650)
                {
                    tbAuslandHinweis.FontSize = 10;
                }
                else
                {
                    tbAuslandHinweis.FontSize = 12;
                }

                ResizeTurnus();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "WPF-Zahlform_ResizeControls");
            }
        }

        /// <summary>
        /// Rebuilds the interval list for the mode and selects the first entry: Dauer has no
        /// one-off entry, so it starts at monthly, and Termin offers only the one-off entry.
        /// </summary>
        private void FillTurnus()
        {
            cboTurnus.Items.Clear();
            if (mModus != MibelixZahlModus.Dauer)
            {
                cboTurnus.Items.Add(new clsTurnus { Text = "einmalig", Turnus = 0 });
            }
            if (mModus != MibelixZahlModus.Termin)
            {
                cboTurnus.Items.Add(new clsTurnus { Text = "jeden Monat", Turnus = 1 });
                cboTurnus.Items.Add(new clsTurnus { Text = "jeden 2. Monat", Turnus = 2 });
                cboTurnus.Items.Add(new clsTurnus { Text = "jeden 3. Monat", Turnus = 3 });
                cboTurnus.Items.Add(new clsTurnus { Text = "jeden 4. Monat", Turnus = 4 });
                cboTurnus.Items.Add(new clsTurnus { Text = "jedes Halbjahr", Turnus = 6 });
                cboTurnus.Items.Add(new clsTurnus { Text = "jedes Jahr", Turnus = 12 });
                cboTurnus.Items.Add(new clsTurnus { Text = "jede Woche", Turnus = -1 });
                cboTurnus.Items.Add(new clsTurnus { Text = "jede 2. Woche", Turnus = -2 });
                cboTurnus.Items.Add(new clsTurnus { Text = "jede 3. Woche", Turnus = -3 });
                cboTurnus.Items.Add(new clsTurnus { Text = "jede 4. Woche", Turnus = -4 });
                cboTurnus.Items.Add(new clsTurnus { Text = "jede 5. Woche", Turnus = -5 });
            }
            cboTurnus.SelectedIndex = 0;
        }

        /// <summary>
        /// Date picker font from the IBAN row height: half of it, clamped to 8..22, then reduced by
        /// a factor of 1.5 above 9. A 30-pixel row gives 15 and then 10, a 60-pixel row gives 22
        /// and then about 14.7, and rows up to 16 pixels give 8.
        /// </summary>
        private void ResizeTurnus()
        {
            double h = RowIBAN.ActualHeight;
            double fh = 8;
            if (h > 14)
            {
                fh = h / 2;
            }
            if (fh < 8)
                fh = 8;
            if (fh > 22)
                fh = 22;
            if (fh > 9) fh /= 1.5;
            dtpAusfDatum.FontSize = fh;
            dtpDatumBis.FontSize = fh;
        }

        /// <summary>
        /// Opens the bank-code database from the program folder and attaches it to the IBAN and BIC
        /// fields; a failure is only reported, which leaves those lookups without data.
        /// </summary>
        private void OpenBLZDb()
        {
            try
            {
                string sBase = BralaLia.GetSetting(BralaLia.mibelixSettings.sdProgrammordner) + "blz.ai10";
                mBLZConn = new Connection(sBase);
                txtIBAN.DataSourceBLZ = mBLZConn;
                txtIBAN.BLZSelected += new MibelixIBAN.EntrySelectedEventHandler(txtIBAN_BLZSelected);
                txtIBAN.IBANSelected += new MibelixIBAN.EntrySelectedEventHandler(txtIBAN_IBANSelected);
                txtBIC.AutoComplete = eAutoCompleteModus.BIC;
                txtBIC.DataSource = mBLZConn;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "BLZ-Datenbank öffnen");
            }
        }

        /// <summary>
        /// An IBAN suggestion brings its BIC along.
        /// </summary>
        private void txtIBAN_IBANSelected(object sender, Entry e)
        {
            txtBIC.Text = e.BIC;
        }

        /// <summary>
        /// A bank-code suggestion fills BIC and bank label and keeps name and place for SaveEmpf.
        /// </summary>
        private void txtIBAN_BLZSelected(object sender, Entry e)
        {
            txtBIC.Text = e.BIC;
            lblBankName.Content = e.Name + " " + e.Ort;
            mEmpfBankName = e.Name;
            mEmpfBankOrt = e.Ort;
        }

        /// <summary>
        /// Rebuilds the layout for the current mode and type: rows, titles, visible buttons, debit
        /// colouring, currency and autocomplete mode. Called after every change of mode or type and
        /// by Init.
        /// </summary>
        private void Refresh()
        {
            bool bLastschrift = false;

            SetColors();
            // One-off modes hide the interval row and set mbTurnusVisible to false, which also
            // switches off CheckDatum.
            if (mModus == MibelixZahlModus.Ueberw ||
                mModus == MibelixZahlModus.Echtzeit ||
                mModus == MibelixZahlModus.Split ||
                mModus == MibelixZahlModus.EmpfZahl ||
                mModus == MibelixZahlModus.Sammel ||
                mModus == MibelixZahlModus.SAMassen ||
                mModus == MibelixZahlModus.Umbuch ||
                mModus == MibelixZahlModus.Freischalt)
            {
                rowTurnus.Height = new GridLength(0);
                mbTurnusVisible = false;
                grdTurnus.Visibility = Visibility.Collapsed;
            }
            else
            {
                mbTurnusVisible = true;
                cboTurnus.Visibility = Visibility.Visible;
                rowTurnus.Height = new GridLength(1.1, GridUnitType.Star);
                grdTurnus.Visibility = Visibility.Visible;
                // The list is only built if empty; a mode change refills it through FillTurnus
                // after Refresh.
                if (cboTurnus.Items.Count == 0) FillTurnus();
                if (mModus == MibelixZahlModus.Termin)
                {
                    // Scheduled transfers have no interval column, only the date.
                    colTurnus.Width = new GridLength(0);
                }
                else colTurnus.Width = new GridLength(1, GridUnitType.Star);
                // An offline Umbuchung is locked to the one-off entry.
                if (mModus == MibelixZahlModus.Offline && mTyp == MibelixZahlTyp.Umb)
                {
                    cboTurnus.IsEnabled = false;
                    cboTurnus.SelectedIndex = 0;
                }
                else
                {
                    cboTurnus.IsEnabled = true;
                }
            }
            // Defaults that the mode branches below may override.
            cmdSplitNeu.Visibility = Visibility.Collapsed;
            cmdSplit.Visibility = Visibility.Collapsed;
            tbSave.Text = "Speichern";
            grdRef.Visibility = Visibility.Visible;
            txtWährung.Visibility = Visibility.Collapsed;
            txtBetrag.Offline = false;
            // SAMassen hides all rows except amount and purpose and takes its debit flag from the
            // type.
            if (mModus == MibelixZahlModus.SAMassen)
            {
                RowName.Height = new GridLength(0);
                RowIBAN.Height = new GridLength(0);
                RowRef.Height = new GridLength(0);
                RowNotiz.Height = new GridLength(0);
                RowLas.Height = new GridLength(0);
                ColButtons.Width = new GridLength(0);
                mbLastschrift = (mTyp == MibelixZahlTyp.Last);
                bLastschrift = mbLastschrift;
            }
            else if (mModus == MibelixZahlModus.Last || (mTyp == MibelixZahlTyp.Last && mModus != MibelixZahlModus.Offline && mModus != MibelixZahlModus.Split ))
            {
                mbLastschrift = true;
                bLastschrift = true;
                RowLas.Height = new GridLength(1, GridUnitType.Star);
                grdLas.Visibility = Visibility.Visible;
                if (mModus == MibelixZahlModus.Sammel || mModus == MibelixZahlModus.Wiederk)
                {
                    cmdGID.Visibility = Visibility.Collapsed;
                }
                else
                {
                    cmdGID.Visibility = Visibility.Visible;
                }
                RowName.Height = new GridLength(1, GridUnitType.Star);
                txtName.Titel = "Name des Zahlungspflichtigen";
                dtpAusfDatum.Titel = "Einzugsdatum";
                txtTextSchl.Visibility = Visibility.Collapsed;
                txtLastArt.Visibility = Visibility.Visible;
                dtpMandat.Visibility = Visibility.Visible;
                zeigeLastschriftArt();
            }
            else
            {
                // Every other case is a credit-style form, with the name title chosen by mode and
                // type.
                mbLastschrift = false;
                cmdGID.Visibility = Visibility.Collapsed;
                RowName.Height = new GridLength(1, GridUnitType.Star);
                RowIBAN.Height = new GridLength(1, GridUnitType.Star);
                RowRef.Height = new GridLength(1, GridUnitType.Star);
                RowLas.Height = new GridLength(0);
                grdLas.Visibility = Visibility.Collapsed;
                if (mModus == MibelixZahlModus.Offline && mTyp == MibelixZahlTyp.Umb)
                {
                    txtName.Titel = "Umbuchung auf Konto (Konto-Name)";
                }
                else if (mModus == MibelixZahlModus.Offline && mTyp == MibelixZahlTyp.Gut)
                {
                    txtName.Titel = "Einzahler-Name";
                }
                else
                {
                    txtName.Titel = "Empfänger-Name";
                }
                dtpAusfDatum.Titel = "Ausführungsdatum";
                txtTextSchl.Visibility = Visibility.Visible;
                txtLastArt.Visibility = Visibility.Collapsed;
                ColButtons.Width = new GridLength(120);
                // Offline and split debits get debit colouring without the mandate fields.
                if ((mModus == MibelixZahlModus.Offline && mTyp == MibelixZahlTyp.Last) ||
                    (mModus == MibelixZahlModus.Split && mTyp == MibelixZahlTyp.Last))
                {
                    bLastschrift = true;
                }
                if (mModus == MibelixZahlModus.Offline || mModus == MibelixZahlModus.Freischalt)
                {
                    RowRef.Height = new GridLength(0);
                    // The offline amount flag is set only on the Echtzeit page.
                    if (mPage == BralaLia.mibelixPages.wfrmPageEchtzeit)
                    {
                        txtBetrag.Offline = true;
                    } else
                    {
                        txtBetrag.Offline = false;
                    }
                }
                else if (mModus == MibelixZahlModus.Split)
                {
                    RowIBAN.Height = new GridLength(0);
                    RowRef.Height = new GridLength(0);
                    cmdSplitNeu.Visibility = Visibility.Visible;
                    tbSave.Text = "Ändern";
                }
                else if (mModus == MibelixZahlModus.EmpfZahl)
                {
                    RowIBAN.Height = new GridLength(0);
                    RowName.Height = new GridLength(0);
                }
                else if (mModus == MibelixZahlModus.Ausland)
                {
                    grdRef.Visibility = Visibility.Collapsed;
                    txtWährung.Visibility = Visibility.Visible;
                    cboTurnus.Visibility = Visibility.Hidden;
                    ausland.Refresh();
                }
            }
            // Colours the fields and background by bLastschrift, which can be true while
            // mbLastschrift is false.
            SetLastschrift(bLastschrift);
            // Host-managed modes never send directly; Offline books with Save (titled "Buchen")
            // and offers Split.
            if (mModus == MibelixZahlModus.EmpfZahl || mModus == MibelixZahlModus.Sammel ||
                mModus == MibelixZahlModus.Wiederk || mModus == MibelixZahlModus.Rechnung ||
                mModus == MibelixZahlModus.Split)
            {
                cmdSend.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (mModus == MibelixZahlModus.Offline)
                {
                    cmdSend.Visibility = Visibility.Collapsed;
                    cmdSplit.Visibility = Visibility.Visible;
                    tbSave.Text = "Buchen";
                }
                else
                {
                    cmdSend.Visibility = mGVErlaubt ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            // The online/manual selector is hidden where manual execution does not apply.
            if (mModus == MibelixZahlModus.Rechnung || mModus == MibelixZahlModus.Wiederk || mModus == MibelixZahlModus.Ausland ||
                mModus == MibelixZahlModus.Offline)
            {
                colManuell.Width = new GridLength(0);
            }
            else
            {
                colManuell.Width = new GridLength(1, GridUnitType.Star);
            }

            // Ausland shows the currency box, the hint, the tabs and the AUP row; the toolbar
            // spans 7 grid rows in this mode and 11 otherwise.
            if (mModus == MibelixZahlModus.Ausland)
            {
                txtIBAN.NurAusland = true;
                txtBetrag.Titel = "Betrag";
                spAuslandHinweis.Visibility = Visibility.Visible;
                RowTop.Height = new GridLength(34);
                tabAusland.Visibility = Visibility.Visible;
                txtName.MaxLength = 70;
                if (mAuslandAUPErlaubt)
                {
                    grdAuslandAUP.Visibility = Visibility.Visible;
                }
                else
                {
                    grdAuslandAUP.Visibility = Visibility.Hidden;
                }

                Grid.SetRowSpan(toolBarTray, 7);
            }
            else
            {
                txtBetrag.Waehrung = "EUR";
                tabAusland.SelectedIndex = 0;
                ausland.Visibility = Visibility.Hidden;
                txtIBAN.NurAusland = false;
                txtName.MaxLength = 140;
                spAuslandHinweis.Visibility = Visibility.Collapsed;
                grdAuslandAUP.Visibility = Visibility.Hidden;
                tabAusland.Visibility = Visibility.Hidden;
                // Modes 0 to 4 (Ueberw, Dauer, Termin, Last, Umbuch) are forced to EUR; Echtzeit
                // and the higher modes keep the currency text.
                if ((int)mModus >= 0 && (int)mModus <= 4) txtWährung.Text = "EUR";
                if (!string.IsNullOrWhiteSpace(txtWährung.Text) && txtWährung.Text != "EUR") txtBetrag.Titel = "Betrag in " + txtWährung.Text;
                else txtBetrag.Titel = "Betrag in Euro";
                RowTop.Height = new GridLength(5);
                Grid.SetRowSpan(toolBarTray, 11);
            }
            // The instant-payment checkbox area is made visible on the Echtzeit page.
            if (mPage == BralaLia.mibelixPages.wfrmPageEchtzeit)
            {
                spEchtzeit.Visibility = Visibility.Visible;
            }
            txtName.IsReadOnly = false;
            // The name autocomplete depends on the mode; for an offline Umbuchung the name is also
            // read-only so it can only be picked from the list.
            if (mbAutoComplete)
            {
                if (mModus == MibelixZahlModus.Offline && mTyp == MibelixZahlTyp.Umb)
                {
                    txtName.AutoComplete = eAutoCompleteModus.UmbOff;
                    txtName.IsReadOnly = true;
                }
                else if (mModus == MibelixZahlModus.Umbuch)
                {
                    txtName.AutoComplete = eAutoCompleteModus.Umbuch;
                }
                else
                {
                    txtName.AutoComplete = eAutoCompleteModus.Name;
                }
            }
            else
            {
                txtName.AutoComplete = eAutoCompleteModus.None;
            }
            // Freischalt shows the payment read-only: inputs disabled and button column and note
            // row hidden.
            if (mModus == MibelixZahlModus.Freischalt)
            {
                ColButtons.Width = new GridLength(0);
                RowNotiz.Height = new GridLength(0);
                txtName.IsEnabled = false;
                txtIBAN.IsEnabled = false;
                txtBIC.IsEnabled = false;
                txtBetrag.IsEnabled = false;
                txtVwz.IsEnabled = false;
            }
            // Split bookings have no import buttons.
            if (mModus == MibelixZahlModus.Split)
            {
                cmdApps.Visibility = Visibility.Collapsed;
                cmdWebcam.Visibility = Visibility.Collapsed;
                cmdPdf.Visibility = Visibility.Collapsed;
                cmdZugferd.Visibility = Visibility.Collapsed;
            }
            else
            {
            cmdApps.Visibility = Visibility.Visible;
            cmdWebcam.Visibility = Visibility.Visible;
            cmdPdf.Visibility = Visibility.Visible;
            cmdZugferd.Visibility = Visibility.Visible;
            }

            // Wiederk and Sammel hide the debit kind and sequence.
            if (mModus == MibelixZahlModus.Wiederk || mModus == MibelixZahlModus.Sammel)
            {
                txtLastArt.Visibility = Visibility.Hidden;
                txtSequenz.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Applies the configured toolbar text colour to all button labels and the instant-payment
        /// checkbox.
        /// </summary>
        private void SetColors()
        {
            var b = BralaLia.Serializer.Colors.Farben.GetColor(eColors.cbWpfControlsBox);
            tbSend.Foreground = b;
            tbSave.Foreground = b;
            tbSplit.Foreground = b;
            tbGID.Foreground = b;
            tbLast.Foreground = b;
            tbEpay.Foreground = b;
            tbClear.Foreground = b;
            tbApps.Foreground = b;
            tbWebcam.Foreground = b;
            tbPdf.Foreground = b;
            tbQRExport.Foreground = b;
            tbZugferd.Foreground = b;
            tbSplitNeu.Foreground = b;
            chkEchtzeit.Foreground = b;
        }

        /// <summary>
        /// Tells each input whether it is part of a debit and switches the background between two
        /// fixed colours.
        /// </summary>
        private void SetLastschrift(bool bLastschrift)
        {
            txtBetrag.Lastschrift = bLastschrift;
            txtBIC.Lastschrift = bLastschrift;
            txtIBAN.Lastschrift = bLastschrift;
            txtKategorie.Lastschrift = bLastschrift;
            txtName.Lastschrift = bLastschrift;
            txtNotiz.Lastschrift = bLastschrift;
            txtReferenz.Lastschrift = bLastschrift;
            txtTextSchl.Lastschrift = bLastschrift;
            txtVwz.Lastschrift = bLastschrift;
            if (bLastschrift)
            {
                canBack.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 196, 196));
            }
            else
            {
                canBack.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 229, 193));
            }
        }

        /// <summary>
        /// Opens the epay dialog on demand.
        /// </summary>
        private void cmdEPay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MibelixEPay epay = new MibelixEPay();
                ShowEPay(epay);
                epay = null;
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Zahlform_EPay");
            }
        }

        /// <summary>
        /// Copies only fields the dialog filled, and only with the epay right; the check runs after
        /// the dialog, so without the right the dialog opens but nothing is taken over.
        /// </summary>
        private void ShowEPay(MibelixEPay epay)
        {
            epay.ShowDialog();
            if (epay.Result)
            {
                if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.ttEPay))
                {
                    if (!string.IsNullOrWhiteSpace(epay.cboEmpf.Text)) txtName.Text = epay.cboEmpf.Text;
                    if (!string.IsNullOrWhiteSpace(epay.cboIBAN.Text)) txtIBAN.Text = epay.cboIBAN.Text;
                    if (!string.IsNullOrWhiteSpace(epay.cboBetrag.Text)) txtBetrag.Text = epay.cboBetrag.Text.Trim();
                    if (!string.IsNullOrWhiteSpace(epay.cboBIC.Text)) txtBIC.Text = epay.cboBIC.Text;
                    // Purpose text is set directly, not through the Vwz setter.
                    if (!string.IsNullOrWhiteSpace(epay.txtVWZ.Text)) txtVwz.Text = epay.txtVWZ.Text;
                    if (!string.IsNullOrWhiteSpace(epay.cboRef.Text)) txtReferenz.Text = epay.cboRef.Text;
                }
            }
        }

        /// <summary>
        /// Toggles the category popup, filling its grid from the category list when it opens.
        /// </summary>
        private void txtKategorie_ButtonClick(object sender, EventArgs e)
        {
            if (popKat.IsOpen)
            {
                popKat.IsOpen = false;
            }
            else
            {
                mKats.Show(grdKat);
                popKat.IsOpen = true;
            }
        }

        /// <summary>
        /// Lets the user pick or edit the creditor id; cancelling keeps the old one.
        /// </summary>
        private void cmdGID_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                frmGID fg = new frmGID(mDbConn, GlaeubigerId);
                fg.ShowDialog();
                if (fg.Result)
                {
                    GlaeubigerId = fg.GlaeubigerID;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Gläubiger-ID anzeigen");
            }
        }

        private void txtSequenz_ButtonClick(object sender, EventArgs e)
        {
            ShowContextMenu(sender);
        }

        /// <summary>
        /// The first four characters of the menu text become the sequence, matching the 4-character
        /// rule in CheckLastschrift.
        /// </summary>
        private void mnuSequenz_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            txtSequenz.Sequenz = mi.Header.ToString().Substring(0, 4);
        }

        /// <summary>
        /// Maps the chosen debit kind to mTyp directly, without Refresh; "Cor1/Eil" from
        /// zeigeLastschriftArt matches by its first four characters.
        /// </summary>
        private void mnuLastArt_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            txtLastArt.Text = mi.Header.ToString();
            if (txtLastArt.Text == "Basis") mTyp = MibelixZahlTyp.LastBasis;
            else if (txtLastArt.Text.Substring(0, 4) == "Cor1") mTyp = MibelixZahlTyp.LastCor1;
            else if (txtLastArt.Text == "Firmen") mTyp = MibelixZahlTyp.LastFirmen;
        }

        private void mnuTextSchl_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            txtTextSchl.Text = mi.Header.ToString();
        }

        /// <summary>
        /// Currency menu: also passes the code to the amount control.
        /// </summary>
        private void mnuWaehrung_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            txtWährung.Text = mi.Header.ToString();
            txtBetrag.Waehrung = txtWährung.Text;
        }

        /// <summary>
        /// Adjusts the date fields to the interval: the one-off entry hides the end date and names
        /// the start date by mode, and any interval shows the end date and names the start as the
        /// first run.
        /// </summary>
        private void cboTurnus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // In Dauer mode index 0 is the monthly entry, so the one-off branch is skipped there.
            if (cboTurnus.SelectedIndex == 0 && mModus != MibelixZahlModus.Dauer)
            {
                dtpDatumBis.Visibility = Visibility.Hidden;
                if (mModus == MibelixZahlModus.Offline) dtpAusfDatum.Titel = "Buchungsdatum";
                else if (mModus == MibelixZahlModus.Rechnung) dtpAusfDatum.Titel = "Fällig am";
                else if (mModus == MibelixZahlModus.Last) dtpAusfDatum.Titel = "Einzugsdatum";
                else dtpAusfDatum.Titel = "Ausführungsdatum";
            }
            else
            {
                // When the end date becomes visible again it is moved up to the start date if it
                // was earlier.
                if (dtpDatumBis.Visibility == Visibility.Hidden)
                {
                    if (dtpDatumBis.SelectedDate < dtpAusfDatum.SelectedDate)
                    {
                        dtpDatumBis.SelectedDate = dtpAusfDatum.SelectedDate;
                    }
                }
                dtpDatumBis.Visibility = Visibility.Visible;
                if (mModus == MibelixZahlModus.Wiederk)
                {
                    if (mTyp == MibelixZahlTyp.Gut) dtpAusfDatum.Titel = "Erstmalig";
                    else dtpAusfDatum.Titel = "Erster Einzug";
                }
                else
                {
                    dtpAusfDatum.Titel = "Erstmals";
                }
            }
        }

        /// <summary>
        /// Toggles the bank grid; opening it loads the whole bank table and replaces the shared
        /// grid recordset.
        /// </summary>
        private void txtBIC_ButtonClick(object sender, EventArgs e)
        {
            if (gridBanken.Visibility == Visibility.Hidden)
            {
                mRsGrid = new RecordSet("SELECT * FROM banken8", mBLZConn);
                grdBanken.ItemsSource = mRsGrid.DataSource().DefaultView;
                gridBanken.Visibility = Visibility.Visible;
            }
            else
            {
                gridBanken.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// A picked bank sets BIC and bank label and closes the grid.
        /// </summary>
        private void grdBanken_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataRowView dr = grdBanken.SelectedItem as DataRowView;
            if (dr != null)
            {
                txtBIC.Text = dr["BIC"].ToString();
                lblBankName.Content = dr["Bezeichnung"].ToString();
                gridBanken.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Split runs validation only, with no confirmation dialog and no clearing, then raises
        /// "split".
        /// </summary>
        private void cmdSplit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CheckInhalt())
                {
                    if (ButtonClick != null)
                    {
                        bool cancel = false;
                        ButtonClick("split", 0, ref cancel);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Zahlform_Split");
            }
        }

        /// <summary>
        /// Shows the debit kind of mTyp; every type other than LastBasis and LastCor1, Last (1)
        /// included, shows "Firmen".
        /// </summary>
        private void zeigeLastschriftArt()
        {
            if (mTyp == MibelixZahlTyp.LastBasis)
            {
                txtLastArt.Text = "Basis";
            }
            else if (mTyp == MibelixZahlTyp.LastCor1)
            {
                txtLastArt.Text = "Cor1/Eil";
            }
            else
            {
                txtLastArt.Text = "Firmen";
            }
        }

        /// <summary>
        /// Opens the debit kind menu at its field; any failure, such as a sender without a context
        /// menu, is ignored.
        /// </summary>
        private void txtLastArt_ButtonClick(object sender, EventArgs e)
        {
            try
            {
                MibelixText at = sender as MibelixText;
                ContextMenu cm = at.ContextMenu;
                cm.PlacementTarget = at;
                cm.IsOpen = true;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Changing online/manual rebuilds the interval list and resets its selection to the first
        /// entry.
        /// </summary>
        private void cboManuell_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FillTurnus();
        }

        /// <summary>
        /// Opens the context menu of the clicked field at that field; errors are ignored.
        /// </summary>
        private void ShowContextMenu(object sender)
        {
            try
            {
                MibelixText at = sender as MibelixText;
                ContextMenu cm = at.ContextMenu;
                cm.PlacementTarget = at;
                cm.IsOpen = true;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Message box title for the current mode, "Zahlung" for modes without their own title.
        /// </summary>
        private string MsgTitel
        {
            get
            {
                if (mModus == MibelixZahlModus.Ueberw) return "Überweisung";
                else if (mModus == MibelixZahlModus.Last) return "Lastschrift";
                else if (mModus == MibelixZahlModus.Dauer) return "Dauerauftrag";
                else if (mModus == MibelixZahlModus.Termin) return "Terminüberweisung";
                else if (mModus == MibelixZahlModus.Offline) return "Offline-Buchung";
                else if (mModus == MibelixZahlModus.Split) return "Splitbuchung";
                else if (mModus == MibelixZahlModus.Rechnung) return "Rechnung";
                else return "Zahlung";
            }
        }

        #region kategorie
        private void tvKat_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
            }
        }

        /// <summary>
        /// Takes a category from the autocomplete, closes the popup and tells the host; the name is
        /// replaced only when the entry has one, the id always.
        /// </summary>
        private void txtKategorie_EntrySelected(object sender, Entry e, ref bool FocusHandled)
        {
            if (popKat.IsOpen)
            {
                popKat.IsOpen = false;
            }
            if (!string.IsNullOrEmpty(e.Name)) txtKategorie.Text = e.Name;
            mKategorie = e.KatId;

            if (ButtonClick != null)
            {
                bool cancel = false;
                ButtonClick("KatChanged", mKategorie, ref cancel);
            }
        }
        #endregion

        #region TabEntfernen

        /// <summary>
        /// Return moves on along a chain: name, IBAN, BIC, amount, purpose, reference, mandate
        /// reference or note, category and back to name.
        /// </summary>
        private void txtReferenz_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (grdLas.Visibility == Visibility.Visible) txtMandatsRef.SetFocus();
                else if (txtNotiz.Visibility == Visibility.Visible) txtNotiz.SetFocus();
                e.Handled = true;
            }
        }

        private void txtBIC_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                txtBetrag.SetFocus();
                e.Handled = true;
            }
        }

        private void txtBetrag_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // While the calculator of the amount field is open, Return belongs to the calculator.
            if (e.Key == Key.Return && !txtBetrag.RechnerIsOpen)
            {
                txtVwz.SetFocus();
                e.Handled = true;
            }
        }

        private void txtNotiz_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                txtKategorie.SetFocus();
                e.Handled = true;
            }
        }

        private void txtKategorie_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (popKat.IsOpen)
            {
                popKat.IsOpen = false;
            }
            if (e.Key == Key.Return)
            {
                if (txtName.Visibility == Visibility.Visible) txtName.SetFocus();
                else txtBetrag.SetFocus();
                e.Handled = true;
            }
        }

        private void txtVwz_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // In a multi-line purpose box with text, Return is left to the box to start a new
                // line.
                if (txtVwz.Text == "" || txtVwz.Lines == 1)
                {
                    if (grdRef.Visibility == Visibility.Visible)
                    {
                        txtReferenz.SetFocus();
                    }
                    else txtNotiz.SetFocus();
                    e.Handled = true;
                }
            }
        }

        private void txtMandatsRef_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                txtNotiz.SetFocus();
                e.Handled = true;
            }
        }

        #endregion

        /// <summary>
        /// Appends the discount text to the purpose while it is under 110 characters and the option
        /// is on, on a new line when the box has a free line, otherwise after a space.
        /// </summary>
        private void pVwzZeigeSkonto(string skontoText)
        {
            if (txtVwz.Text.Length < 110 && BralaLia.GetFlag(BralaLia.mibelixFlags.TREnblSkonToVwz))
            {
                if (txtVwz.Lines > 1)
                {
                    // With 3 lines and 1 line break in the text, 1 < 3, so the text goes on a new
                    // line.
                    int i = MibelixProcs.CountChar(txtVwz.Text, '\n');
                    if (i < txtVwz.Lines)
                    {
                        txtVwz.Text = txtVwz.Text + "\n" + skontoText;
                    }
                    else
                    {
                        txtVwz.Text = txtVwz.Text + " " + skontoText;
                    }
                }
                else
                {
                    txtVwz.Text = txtVwz.Text + " " + skontoText;
                }
            }
        }

        /// <summary>
        /// Return in the name field moves on to the IBAN.
        /// </summary>
        private void txtName_PreKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                txtIBAN.SetFocus();
                e.Handled = true;
            }
        }

        private void txtWährung_ButtonClick(object sender, EventArgs e)
        {
            ShowContextMenu(sender);
        }

        private void txtTextSchl_ButtonClick(object sender, EventArgs e)
        {
            ShowContextMenu(sender);
        }

        /// <summary>
        /// Sets default dates and mandate date, applies the default discount, refills empty fields
        /// from the unsent-payment stash and applies the collapsed state of the data buttons.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!dtpAusfDatum.SelectedDate.HasValue)
            {
                dtpAusfDatum.SelectedDate = DateTime.Now;
                dtpDatumBis.SelectedDate = DateTime.Now;
                // Gives the mandate an empty reference with today's date.
                MandatsRef = "\t" + MibelixProcs.TodayHbci();
            }
            if (!dtpMandat.SelectedDate.HasValue)
            {
                dtpMandat.SelectedDate = DateTime.Today;
            }

            string sSkonto = BralaLia.GetSetting(BralaLia.mibelixSettings.TRskonto);
            if (!string.IsNullOrWhiteSpace(sSkonto))
                txtBetrag.Skonto = sSkonto;


            // Each value from the stash is used only where the form field is still empty, so
            // values set by the host before loading win.
            if (string.IsNullOrWhiteSpace(Betrag)) Betrag = clsOffeneZahlung.Betrag;
            if (string.IsNullOrWhiteSpace(EmpfName)) EmpfName = clsOffeneZahlung.Name;
            if (string.IsNullOrWhiteSpace(Vwz)) Vwz = clsOffeneZahlung.Vwz;
            if (string.IsNullOrWhiteSpace(EmpfKontoNr)) EmpfKontoNr = clsOffeneZahlung.Konto;
            if (string.IsNullOrWhiteSpace(EmpfBLZ)) EmpfBLZ = clsOffeneZahlung.BLZ;
            // Category 0 or -1 counts as not set.
            if (Kategorie == 0 || Kategorie == -1) Kategorie = clsOffeneZahlung.KatID;
            if (string.IsNullOrWhiteSpace(MandatsRef)) MandatsRef = clsOffeneZahlung.MandatsRef;

            // Re-arms saving into the stash when the control unloads.
            clsOffeneZahlung.SaveByUnload = true;

            zeigeButtonsDaten();
        }

        /// <summary>
        /// Moves focus from IBAN on to BIC.
        /// </summary>
        private void txtIBAN_MoveNext()
        {
            txtBIC.SetFocus();
        }

        /// <summary>
        /// Marks a user change and keeps only digits, ',', '.' and '-', so "12a,5" becomes "12,5";
        /// writing the filtered text back fires this handler once more, which finds nothing to
        /// remove and stops.
        /// </summary>
        private void txtBetrag_TextChanged(object sender, TextChangedEventArgs e)
        {
            mUserChanged = true;
            string sBetrag = "";
            string sText;
            sText = txtBetrag.Text;
            for (int i = 0; i < sText.Length; i++)
            {
                char ch = sText[i];
                if (ch >= '0' && ch <= '9' || ch == ',' || ch == '.' || ch == '-')
                {
                    sBetrag += ch;
                }
            }
            if (sBetrag != txtBetrag.Text) txtBetrag.Text = sBetrag;
        }

        /// <summary>
        /// Any purpose edit counts as a user change.
        /// </summary>
        private void txtVwz_TextChanged(object sender, TextChangedEventArgs e)
        {
            mUserChanged = true;
        }

        /// <summary>
        /// Takes the picked account as recipient or as offline Umbuchung target and closes the
        /// grid; errors while reading the row are ignored, and the grid is closed anyway.
        /// </summary>
        private void grdKonten_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataRowView dr = grdKonten.SelectedItem as DataRowView;
            if (dr != null)
            {
                try
                {
                    mEmpfID = 0;
                    if (mModus == MibelixZahlModus.Offline && mTyp == MibelixZahlTyp.Umb)
                    {
                        mUmbID = (int)dr["ID"];
                        txtName.Text = dr["Kontoname"].ToString();
                    }
                    else
                    {
                        txtName.Text = dr["Name"].ToString().Replace('\t', ' ');
                    }
                    txtIBAN.Text = dr["IBAN"].ToString();
                    txtBIC.Text = dr["BIC"].ToString();
                }
                catch (Exception)
                { }
                gridKonten.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Picks the first offline clearing account other than the current one as Umbuchung target;
        /// KontoId 0 means any such account, and every call in this file passes 0.
        /// </summary>
        private void FillOfflineUmbKonto(int KontoId)
        {
            if (mKonten != null)
            {
                mEmpfID = 0;
                foreach (KontoDaten kd in mKonten.Items)
                {
                    if (kd.KontoTyp == mibelixKontoTyp.ktVerrechnungsKonto)
                    {
                        if ((KontoId == 0 || kd.KontoID == KontoId) && kd.KontoID != mKontoId)
                        {
                            EmpfName = kd.KontoName;
                            EmpfKontoNr = kd.IBAN;
                            EmpfBLZ = kd.BIC;
                            mEmpfID = kd.KontoID;
                            mUmbID = kd.KontoID;
                            break;
                        }
                    }
                }
                // No match leaves mEmpfID at 0, which triggers the message.
                if (mEmpfID == 0 && mTyp == MibelixZahlTyp.Umb)
                {
                    MessageBox.Show("Es sind keine weiteren Offline-Konten für eine Umbuchung vorhanden.", MsgTitel);
                }
            }
        }

        /// <summary>
        /// Copies street and place of the own account into the ordering party fields; an unknown id
        /// changes nothing.
        /// </summary>
        private void FillAuslandAuftraggeber(int KontoId)
        {
            if (mKonten != null)
            {
                KontoDaten kd = mKonten.ItemByID(KontoId);
                if (kd != null)
                {
                    ausland.txtAusAuftStr.Text = kd.Strasse;
                    ausland.txtAusAuftOrt.Text = kd.Ort;
                }
            }
        }

        /// <summary>
        /// Toggles the foreign-payment info popup.
        /// </summary>
        private void imgInfoAusland_MouseUp(object sender, MouseButtonEventArgs e)
        {
            popInfoAusland.IsOpen = !popInfoAusland.IsOpen;
        }

        /// <summary>
        /// Stashes the unsent payment in the static clsOffeneZahlung when the control unloads, so
        /// the next load can restore it; host-managed modes keep nothing.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (mModus == MibelixZahlModus.Sammel || mModus == MibelixZahlModus.Rechnung || mModus == MibelixZahlModus.Wiederk)
            {
                return;
            }

            // A false SaveByUnload skips exactly one save, since it is set back to true right
            // after.
            if (clsOffeneZahlung.SaveByUnload)
            {
                clsOffeneZahlung.Betrag = Betrag;
                clsOffeneZahlung.Name = EmpfName;
                clsOffeneZahlung.Vwz = Vwz;
                clsOffeneZahlung.Konto = EmpfKontoNr;
                clsOffeneZahlung.BLZ = EmpfBLZ;
                clsOffeneZahlung.KatID = Kategorie;
                clsOffeneZahlung.MandatsRef = MandatsRef;
            }
            clsOffeneZahlung.SaveByUnload = true;
        }

        /// <summary>
        /// Toggles the list of own accounts.
        /// </summary>
        private void imgKonten_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (gridKonten.Visibility == Visibility.Visible)
            {
                gridKonten.Visibility = Visibility.Hidden;
            }
            else
            {
                ShowKonten(true);
            }
        }

        private void imgKontenClose_MouseUp(object sender, MouseButtonEventArgs e)
        {
            gridKonten.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Takes the category clicked in the popup grid, tells the host and closes the popup;
        /// errors are ignored.
        /// </summary>
        private void grdKat_GridClicked(int Row, int ID)
        {
            try
            {
                KategorieDaten kd = mKats.ItemById(ID);
                if (kd != null)
                {
                    txtKategorie.Text = kd.Name;
                    mKategorie = kd.ID;
                    if (ButtonClick != null)
                    {
                        bool cancel = false;
                        ButtonClick("KatChanged", mKategorie, ref cancel);
                    }
                    popKat.IsOpen = false;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Header close icon of the account grid.
        /// </summary>
        private void HeaderKonten_IconClick(string key)
        {
            gridKonten.Visibility = Visibility.Hidden;
        }

        private void HeaderBanken_IconClick(string key)
        {
            gridBanken.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Explains instant payment and possible extra fees.
        /// </summary>
        private void ImgInfoEchtzeit_MouseUp(object sender, MouseButtonEventArgs e)
        {
            MessageBox.Show("Wenn Ihr Institut dies unterstützt, wird diese Überweisung als Instant Payment (Echtzeitüberweisung) ausgeführt\nDie Zahlung ist dann fast sofort beim Empfänger. Dabei können durch Ihr Institut zusätzliche Kosten entstehen."
                , "Echtzeitüberweisung");
        }

        /// <summary>
        /// Scans a payment QR code with the camera, when licensed, and copies its six values;
        /// Betrag and Vwz go through their setters, which normalise amount and line breaks.
        /// </summary>
        private void cmdWebcam_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.ttQRScan, true))
                {
                    MibelixQR qr = new MibelixQR(MibelixQR.eModus.Scan);
                    MibelixQRDaten d = qr.ZahlDaten;
                    if (d != null)
                    {
                        EmpfName = d.Empfaenger;
                        EmpfKontoNr = d.IBAN;
                        EmpfBLZ = d.BIC;
                        Betrag = d.Betrag;
                        Vwz = d.VWZ;
                        EndToEndId = d.Referenz;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Kamera");
            }
        }

        /// <summary>
        /// Same import as the camera, but from a PDF or image.
        /// </summary>
        private void cmdPdf_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.ttQRScan, true))
                {
                    MibelixQR qr = new MibelixQR(MibelixQR.eModus.PdfBild);
                    MibelixQRDaten d = qr.ZahlDaten;
                    if (d != null)
                    {
                        EmpfName = d.Empfaenger;
                        EmpfKontoNr = d.IBAN;
                        EmpfBLZ = d.BIC;
                        Betrag = d.Betrag;
                        Vwz = d.VWZ;
                        EndToEndId = d.Referenz;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "PDF/Bild");
            }
        }

        /// <summary>
        /// Page 0 of the foreign tabs hides the extra fields and any other page shows them.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tabAusland.SelectedIndex == 0)
            {
                ausland.Visibility = Visibility.Hidden;
            }
            else
            {
                ausland.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Imports payment data with the MibelixQR Zugferd mode, when licensed.
        /// </summary>
        private void cmdZugferd_Click(object sender, RoutedEventArgs e)
        {
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.ttqrZugferd, true))
            {
                MibelixQR qr = new MibelixQR(MibelixQR.eModus.Zugferd);
                MibelixQRDaten d = qr.ZahlDaten;
                if (d != null)
                {
                    EmpfName = d.Empfaenger;
                    EmpfKontoNr = d.IBAN;
                    EmpfBLZ = d.BIC;
                    Betrag = d.Betrag;
                    Vwz = d.VWZ;
                    EndToEndId = d.Referenz;
                }
            }
        }

        /// <summary>
        /// QR export of the current payment, when licensed.
        /// </summary>
        private void cmdQRExport_Click(object sender, RoutedEventArgs e)
        {
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.ttqrExport, true))
            {
                ShowQRCode();
            }
        }

        /// <summary>
        /// Binds the overflow button's visibility to its IsEnabled state. The template part can
        /// only be found once the toolbar is loaded, so the binding runs now or once on Loaded, and
        /// the handler removes itself.
        /// </summary>
        internal static void FixupToolBarOverflowArrow(ToolBar toolBar)
        {
            Action fixup = () =>
            {
                System.Windows.Controls.Primitives.ButtonBase b = toolBar.Template.FindName("OverflowButton", toolBar) as System.Windows.Controls.Primitives.ButtonBase;
                if (b != null)
                {
                    b.SetBinding(UIElement.VisibilityProperty, new System.Windows.Data.Binding("IsEnabled") { RelativeSource = System.Windows.Data.RelativeSource.Self, Converter = new BooleanToVisibilityConverter() });
                }
            };
            if (toolBar.IsLoaded)
            {
                fixup();
            }
            else
            {
                RoutedEventHandler handler = null;
                handler = (sender, e) => { fixup(); toolBar.Loaded -= handler; };
                toolBar.Loaded += handler;
            }
        }

        /// <summary>
        /// Imports payment data handed over through the MibelixQR Apps mode, when licensed.
        /// </summary>
        private void cmdApps_Click(object sender, RoutedEventArgs e)
        {
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.ttQRScan, true))
            {
                MibelixQR qr = new MibelixQR(MibelixQR.eModus.Apps);
                MibelixQRDaten d = qr.ZahlDaten;
                if (d != null)
                {
                    EmpfName = d.Empfaenger;
                    EmpfKontoNr = d.IBAN;
                    EmpfBLZ = d.BIC;
                    Betrag = d.Betrag;
                    Vwz = d.VWZ;
                    EndToEndId = d.Referenz;
                }
            }
        }

        /// <summary>
        /// The user toggles the data buttons; the state is remembered for GVErlaubt, persisted in
        /// the flag and applied, then the icons are resized.
        /// </summary>
        private void imgDaten_MouseUp(object sender, MouseButtonEventArgs e)
        {
            mDatenCollapsed = !mDatenCollapsed;
            mDatenCollapsedByUser = mDatenCollapsed;
            BralaLia.Flag.ZahlDatenButtonsCollapsed = mDatenCollapsed;
            zeigeButtonsDaten();
            ResizeButtons();
        }

        /// <summary>
        /// Shows or hides the data-import buttons; when collapsed, the note about sending not being
        /// allowed appears if GVErlaubt is false.
        /// </summary>
        private void zeigeButtonsDaten()
        {
            if (mDatenCollapsed)
            {
                cmdApps.Visibility = Visibility.Collapsed;
                cmdEPay.Visibility = Visibility.Collapsed;
                cmdPdf.Visibility = Visibility.Collapsed;
                cmdWebcam.Visibility = Visibility.Collapsed;
                cmdZugferd.Visibility = Visibility.Collapsed;
                imgDatenClose.Visibility = Visibility.Collapsed;
                imgDatenOpen.Visibility = Visibility.Visible;
                if(mGVErlaubt)
                    tbGVNotAllowed.Visibility = Visibility.Collapsed;
                else
                    tbGVNotAllowed.Visibility = Visibility.Visible;
            } else
            {
                if (mModus == MibelixZahlModus.Split)
                {
                    cmdApps.Visibility = Visibility.Collapsed;
                    cmdPdf.Visibility = Visibility.Collapsed;
                    cmdWebcam.Visibility = Visibility.Collapsed;
                    cmdZugferd.Visibility = Visibility.Collapsed;
                }
                else
                {
                    cmdApps.Visibility = Visibility.Visible;
                    cmdPdf.Visibility = Visibility.Visible;
                    cmdWebcam.Visibility = Visibility.Visible;
                    cmdZugferd.Visibility = Visibility.Visible;
                }
                cmdEPay.Visibility = Visibility.Visible;
                imgDatenClose.Visibility = Visibility.Visible;
                imgDatenOpen.Visibility = Visibility.Collapsed;
                tbGVNotAllowed.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Chooses 16, 24 or 32 pixel icons from the toolbar height minus 20. The needed height is
        /// 170, plus 40 for debits, 10 for Ausland and 180 with expanded data buttons; 80 % of it
        /// is the lower limit. An expanded transfer needs 350 with a lower limit of 280, so a tray
        /// of 320 (h = 300) gives 24-pixel icons.
        /// </summary>
        private void ResizeButtons()
        {
            double h = toolBarTray.ActualHeight-20;
            double fOriginal = 170;
            if (mModus == MibelixZahlModus.Last)
            {
                fOriginal += 40;
            }
            else if (mModus == MibelixZahlModus.Ausland)
            {
                fOriginal += 10;
            }
            if (!(mDatenCollapsed || mModus == MibelixZahlModus.Split))
            {
                fOriginal += 180;
            }
            double fMin = fOriginal * 0.8;
            Console.WriteLine(h.ToString() + " " + fMin.ToString() + " " + fOriginal.ToString());
            if (h < fMin)
            {
                imgClear.Height = 16;
                imgGid.Height = 16;
                imgSave.Height = 16;
                imgSend.Height = 16;
                imgSplit.Height = 16;
                imgSplitNeu.Height = 16;
                imgApps.Height = 16;
                imgEPay.Height = 16;
                imgPdf.Height = 16;
                imgWebcam.Height = 16;
                imgZugferd.Height = 16;
            }
            else if (h < fOriginal)
            {
                imgClear.Height = 24;
                imgGid.Height = 24;
                imgSave.Height = 24;
                imgSend.Height = 24;
                imgSplit.Height = 24;
                imgSplitNeu.Height = 24;
                imgApps.Height = 24;
                imgEPay.Height = 24;
                imgPdf.Height = 24;
                imgWebcam.Height = 24;
                imgZugferd.Height = 24;
            }
            else
            {
                imgClear.Height = 32;
                imgGid.Height = 32;
                imgSave.Height = 32;
                imgSend.Height = 32;
                imgSplit.Height = 32;
                imgSplitNeu.Height = 32;
                imgApps.Height = 32;
                imgEPay.Height = 32;
                imgPdf.Height = 32;
                imgWebcam.Height = 32;
                imgZugferd.Height = 32;
            }

        }

        /// <summary>
        /// Recomputes icon sizes whenever the toolbar changes size.
        /// </summary>
        private void toolBarTray_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ResizeButtons();
        }

        /// <summary>
        /// Persists the checkbox and switches the mode field directly, without Refresh; unticking
        /// sets Ueberw whatever the previous mode was.
        /// </summary>
        private void chkEchtzeit_Click(object sender, RoutedEventArgs e)
        {
            BralaLia.Flag.StartZahlEchtzeit = chkEchtzeit.IsChecked.Value;
            if (chkEchtzeit.IsChecked.GetValueOrDefault())
            {
                mModus = MibelixZahlModus.Echtzeit;
            } else
            {
                mModus = MibelixZahlModus.Ueberw;
            }
        }
    }
}
