/*
 * Shows a MibelixZahlform for confirmation before it is added to the transactions, with ShowForm
 * filling its date, amount, counterparty, IBAN and purpose into labels. Both constructors lead to
 * ShowForm: the two-argument one calls it directly, and the parameterless one calls it on Loaded.
 * OK sets Result. When the save-recipient expander is visible, OK also takes SaveThisEmpf from the
 * embedded options control and saves its options. The expander and its popup are kept open or
 * closed together.
 */
using System.Windows;
using System.Windows.Controls;

using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Sepa;

namespace Mibelix.Banco.WpfControls
{
    /// <summary>
    /// Interaction logic for FrmZahlungOffNeu.xaml
    /// </summary>
    public partial class frmZahlungOffNeu : Window
    {
        /// <summary>
        /// Stays false unless OK is clicked, so closing the window any other way reports no
        /// confirmation.
        /// </summary>
        private bool mbResult = false;

        /// <summary>
        /// Here zahlForm is not set yet, so ShowForm runs on Loaded, once it is set.
        /// </summary>
        public frmZahlungOffNeu()
        {
            InitializeComponent();
            Owner = Global.Owner;
            // If zahlForm is still null when the window loads, ShowForm is skipped and the labels
            // keep their XAML content.
            Loaded += (s, e) => { if (zahlForm != null) ShowForm(); };
        }//constructor

        public frmZahlungOffNeu(KontoDaten konto, MibelixZahlform zahl)
        {
            this.Konto = konto;
            this.zahlForm = zahl;
            // Konto and zahlForm are plain properties and can be set first, but ShowForm must run
            // after InitializeComponent because it writes into the named controls.
            InitializeComponent();
            Owner = Global.Owner;
            ShowForm();
        }//constructor

        public KontoDaten Konto { get; set; }

        public MibelixZahlform zahlForm { get; set; }

        public bool Result
        {
            get
            {
                return mbResult;
            }
        }//Result

        public bool SaveThisEmpf { get; set; }

        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            mbResult = true;
            if (expEmpfSave.Visibility == Visibility.Visible)
            {
                SaveThisEmpf = empfOptions.SaveThisEmpf;
                empfOptions.SaveOptions();
            }
            else
                SaveThisEmpf = false;
            this.Close();
        }//cmdOk_Click

        private void ShowForm()
        {
            switch (zahlForm.Typ)
            {
                case MibelixZahlform.MibelixZahlTyp.Gut:
                    lblAuftrag.Content = "Diese Einzahlung wird den Umsätzen hinzugefügt";
                    break;
                case MibelixZahlform.MibelixZahlTyp.Last:
                    lblAuftrag.Content = "Diese Auszahlung wird den Umsätzen hinzugefügt";
                    break;
                // An Umb payment hides the save-recipient expander, so OK then always leaves
                // SaveThisEmpf false.
                case MibelixZahlform.MibelixZahlTyp.Umb:
                    lblAuftrag.Content = "Diese Umbuchung wird den Umsätzen hinzugefügt";
                    expEmpfSave.Visibility = Visibility.Collapsed;
                    lblName.Content = "Konto-Name:";
                    break;
            }
            if (Konto != null)
            {
                lblKontoName.Content = Konto.KontoName;
            }

            lblDatum.Content = MibelixProcs.ConvHbci2DateString(zahlForm.AusfDatum);
            lblBetrag.Content = MibelixProcs.FormatBetragOut(zahlForm.Betrag);
            lblBic.Content = zahlForm.EmpfBLZ;
            lblEmpfName.Content = zahlForm.EmpfName;
            lblIban.Content = SepaCheck.FormatIBAN(zahlForm.EmpfKontoNr, false);
            lblVwz.Text = zahlForm.Vwz;
            chkShow.IsChecked = BralaLia.Flag.ZahlShowOfflineWin;
        }//ShowForm

        private void expEmpfSave_Expanded(object sender, RoutedEventArgs e)
        {
            popOpt.IsOpen = true;
        }

        private void expEmpfSave_Collapsed(object sender, RoutedEventArgs e)
        {
            popOpt.IsOpen = false;
        }

        private void empfOptions_PopupClose()
        {
            popOpt.IsOpen = false;
            this.expEmpfSave.IsExpanded = false;
        }

    }//class
}//namespace
