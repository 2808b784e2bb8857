/*
 * Shows a payment order read-only so the user can confirm it before it is sent or stored in the
 * order list. The order and the debited account arrive through zahlForm and Konto. They come
 * either via the three-argument constructor, which fills the labels at once, or via the properties
 * set before Loaded. OK records the confirmation in Result, passes on the recipient-save choice,
 * and can turn off future display of this dialog.
 */
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Sepa;

namespace Mibelix.Banco.WpfControls
{
    /// <summary>
    /// Zeigt eine Überweisung zur Bestätigung an.
    /// </summary>
    public partial class frmZahlungNeu : Window
    {
        #region Eigenschaften
        /// <summary>
        /// When null, the account labels keep their designed content.
        /// </summary>
        public KontoDaten Konto { get; set; }
        /// <summary>
        /// ShowForm reads this without a null check, so it must be set before the labels are
        /// filled.
        /// </summary>
        public MibelixZahlform zahlForm { get; set; }
        /// <summary>
        /// Selects both the execution text and which display flag OK clears.
        /// </summary>
        public bool SendNow { get; set; }
        /// <summary>
        /// Set to true only by cmdOk_Click; closing the window any other way leaves it false.
        /// </summary>
        public bool Result
        {
            get { return mbResult; }
        }
        public bool SaveThisEmpf { get; set; }
        #endregion
        #region private Felder
        private bool mbResult = false;
        #endregion

        public frmZahlungNeu()
        {
            InitializeComponent();
            Owner = Global.Owner;
            // Filling waits for Loaded because the properties are assigned after this constructor
            // returns.
            Loaded += (s, e) => { if (zahlForm != null) ShowForm(); };
        }
        public frmZahlungNeu(KontoDaten konto, MibelixZahlform zahl, bool bSend)
        {
            Konto = konto;
            zahlForm = zahl;
            SendNow = bSend;
            // InitializeComponent has to run before ShowForm so that the labels exist.
            InitializeComponent();
            Owner = Global.Owner;
            ShowForm();
        }

        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            mbResult = true;
            SaveThisEmpf = empfOptions.SaveThisEmpf;
            empfOptions.SaveOptions();
            // ShowForm ticks chkShow, so only an explicit untick turns the dialog off:
            // ZeigeUeberweisung is cleared for immediate sending and ZeigeSave for saving.
            if ((bool)!chkShow.IsChecked)
            {
                if (SendNow)
                    BralaLia.SetFlag(BralaLia.mibelixFlags.ZeigeUeberweisung, false);
                else
                    BralaLia.SetFlag(BralaLia.mibelixFlags.ZeigeSave, false);
            }
            Close();
        }
        private void ShowForm()
        {

            switch (zahlForm.Modus)
            {
                case MibelixZahlform.MibelixZahlModus.Ueberw:
                    lblAuftrag.Content = "Überweisung";
                    break;
                case MibelixZahlform.MibelixZahlModus.Echtzeit:
                    lblAuftrag.Content = "Echtzeitüberweisung";
                    break;
                case MibelixZahlform.MibelixZahlModus.Dauer:
                    lblAuftrag.Content = "Dauerauftrag";
                    break;
                case MibelixZahlform.MibelixZahlModus.Termin:
                    lblAuftrag.Content = "Terminüberweisung";
                    break;
                case MibelixZahlform.MibelixZahlModus.Last:
                    // Direct debits take their caption from Typ, and an unlisted Typ leaves
                    // lblAuftrag unchanged; only this mode shows the mandate reference.
                    switch (zahlForm.Typ)
                    {
                        case MibelixZahlform.MibelixZahlTyp.LastBasis:
                            lblAuftrag.Content = "Basis-Lastschrift";
                            break;
                        case MibelixZahlform.MibelixZahlTyp.LastCor1:
                            lblAuftrag.Content = "Eil-Lastschrift (Cor1)";
                            break;
                        case MibelixZahlform.MibelixZahlTyp.LastFirmen:
                            lblAuftrag.Content = "Firmen-Lastschrift";
                            break;
                    }
                    lblMandatsRef.Content = zahlForm.MandatsRef;
                    lblMandatsRef.Visibility = Visibility.Visible;
                    lblMRef.Visibility = Visibility.Visible;
                    break;
                case MibelixZahlform.MibelixZahlModus.Umbuch:
                    lblAuftrag.Content = "Umbuchung";
                    break;
                case MibelixZahlform.MibelixZahlModus.Ausland:
                    lblAuftrag.Content = "Auslandsüberweisung";
                    break;
            }
            // A manual order takes precedence over SendNow and shows its converted execution date.
            if (zahlForm.Manuell)
            {
                lblAusf.Content = "Dieser manuelle Auftrag wird am " + MibelixProcs.ConvHbci2DateString(zahlForm.AusfDatum) + " ausgeführt.";
            }
            else if (SendNow)
                lblAusf.Content = "Dieser Auftrag wird sofort versendet.";
            else
                lblAusf.Content = "Dieser Auftrag wird in der Auftragsliste gespeichert.";

            if (Konto != null)
            {
                lblKontoName.Content = Konto.KontoName;
                lblKonto.Content = Konto.IBAN + " / " + Konto.BIC;
                lblName.Content = Konto.Inhaber;
            }
            lblBetrag.Content = MibelixProcs.FormatBetragOut(zahlForm.Betrag);
            lblBic.Content = zahlForm.EmpfBLZ;
            lblEmpfName.Content = zahlForm.EmpfName;
            lblIban.Content = SepaCheck.FormatIBAN(zahlForm.EmpfKontoNr, false);
            lblRef.Content = zahlForm.EndToEndId;
            // Tabulator wird einfach durch einem Zeilenumbruch ersetzt
            lblVwz.Text = AutoText.Get(zahlForm.Vwz.Replace("\t", "\n"));
            // Reset on every call, so opting out has to be chosen again each time.
            chkShow.IsChecked = true;
        }

        /// <summary>
        /// Keeps the popup in step with the expander.
        /// </summary>
        private void expEmpfSave_Expanded(object sender, RoutedEventArgs e)
        {
            popOpt.IsOpen = true;
        }

        private void expEmpfSave_Collapsed(object sender, RoutedEventArgs e)
        {
            popOpt.IsOpen = false;
        }

        /// <summary>
        /// Collapsing the expander triggers expEmpfSave_Collapsed, which sets IsOpen to false again
        /// with no further effect.
        /// </summary>
        private void empfOptions_PopupClose()
        {
            popOpt.IsOpen = false;
            expEmpfSave.IsExpanded = false;
        }
    }
}
