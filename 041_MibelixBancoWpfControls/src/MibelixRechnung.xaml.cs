/*
 * Shows an invoice line made of three text fields: the invoice amount and a discount percentage
 * are entered, and the net amount is computed into the third field. Either input's TextChanged
 * handler calls BerechneBetrag, which parses both inputs, writes the result back and raises
 * Changed. Recalculation only starts once the control has fired its Loaded event. ShowTitel can
 * blank the captions of all three fields.
 */
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.WpfControls
{
    /// <summary>
    /// Interaktionslogik für MibelixRechnung.xaml
    /// </summary>
    public partial class MibelixRechnung : UserControl
    {      
        /// <summary>
        /// Parameterless notification raised after each successful recalculation, so listeners read
        /// Betrag themselves.
        /// </summary>
        public delegate void DelChanged();    

        public event DelChanged Changed;
        public MibelixRechnung()
        {
            InitializeComponent();
        }

        bool mShowTitel = true;
        /// <summary>
        /// Stays false until UserControl_Loaded, so text set before the control is loaded neither
        /// recalculates nor raises Changed.
        /// </summary>
        bool mbLoaded = false;
        /// <summary>
        /// Parsed from the displayed result text on every read, so it reflects whatever txtBetrag
        /// currently shows.
        /// </summary>
        public double Betrag
        {
            get
            {
                return MibelixProcs.BetragWert(txtBetrag.Text);
            }
        }

        public bool ShowTitel
        {
            get
            {
                return mShowTitel;
            }
            set
            {
                mShowTitel = value;
                // Only false changes the captions; setting true stores the flag but does not
                // restore the cleared titles.
                if (value == false)
                {
                    txtBetrag.Titel = "";
                    txtRechnung.Titel = "";
                    txtSkonto.Titel = "";
                }
            }
        }
        /// ********************************************************************
        /// <summary>
        /// Ändere des Betrages, berechnung ober ganze Zeile !!
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// ********************************************************************
        private void txtRechnung_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (mbLoaded)
            {
                BerechneBetrag();
            }
        }
        /// *******************************************************************
        /// <summary>
        /// Berechne Betrag
        /// </summary>
        /// ******************************************************************
        void BerechneBetrag()
        {
            try
            {
                double rechnung = MibelixProcs.BetragWert(txtRechnung.Text);
                double betrag = rechnung;
                double skonto = MibelixProcs.BetragWert(txtSkonto.Text);
                // The discount is applied only when it lies strictly between zero and the invoice
                // amount: 200 with 3 gives 6 off and 194, while 200 with 100, or any negative
                // discount, leaves 200 unchanged.
                if (skonto != 0 && rechnung != 0)
                {
                    double abzug = rechnung * skonto / 100;
                    if (abzug > 0 && abzug < rechnung)
                        betrag = rechnung - abzug;
                }
                txtBetrag.Text = MibelixProcs.Betrag2String(betrag);
                // Any exception from parsing or formatting is swallowed, leaving txtBetrag as it
                // was and Changed not raised.
                if (Changed != null) Changed();
            }
            catch
            {
            }
        }
        /// *************************************************************
        /// <summary>
        /// Ändere des Betrages, berechnung ober ganze Zeile !!
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// ************************************************************
        private void txtSkonto_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (mbLoaded)
            {
                BerechneBetrag();
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            mbLoaded = true;           
        }
    }
}
