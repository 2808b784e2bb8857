/*
 * Shows two combo boxes for picking a row display filter and, for filter index 5 only, a period of
 * 1 to 24 months. The setters store the values in fields and push them into the combo boxes
 * through zeigeWerte, which also runs on Loaded. The getters read the combo boxes, not the fields.
 * Any selection change raises Changed, including changes made by zeigeWerte itself.
 */
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Grids;

namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Interaction logic for MibelixGridAuswahl.xaml
    /// </summary>
    public partial class MibelixGridAuswahl : UserControl
    {
        public delegate void ChangedEventHandler();
        public event ChangedEventHandler Changed;

        private int mAnzeige = 0;               // 0..5 Zeilenbezogen Anzeigefilter
        private int mMonate = 6;                // 1..24 Monate für Zeitraum-Auswahl

        public MibelixGridAuswahl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            zeigeWerte();
        }

        public int Anzeige
        {
            get
            {
                // Returns the live selection; it is -1 if nothing is selected.
                return cboAnzeige.SelectedIndex;
            }

            set
            {
                mAnzeige = value;
                zeigeWerte();
            }
        }

        public int Monate
        {
            get
            {
                // The list holds 1 to 24 months at indices 0 to 23, so index 11 returns 12. With
                // no selection it returns 0.
                return cboMonate.SelectedIndex + 1;
            }

            set
            {
                mMonate = value;
                // Out-of-range input falls back to 6; for example, 30 or 0 both become 6.
                if (mMonate < 1 || mMonate > 24)
                {
                    mMonate = 6;
                }

                zeigeWerte();
            }
        }

        private void cboAnzeige_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 5 is the only filter that uses a month period, so the month box is hidden for
            // every other index.
            if (cboAnzeige.SelectedIndex == 5)
            {
                cboMonate.Visibility = Visibility.Visible;
            }
            else
            {
                cboMonate.Visibility = Visibility.Collapsed;
            }

            if (Changed != null)
            {
                Changed();
            }
        }

        private void cboMonate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Changed != null)
            {
                Changed();
            }
        }

        private void zeigeWerte()
        {
            cboAnzeige.SelectedIndex = mAnzeige;

            // The 24 entries are added only on the first call, so repeated zeigeWerte calls do not
            // duplicate them.
            if (cboMonate.Items.Count == 0)
            {
                for (int curMonat = 1; curMonat < 25; curMonat++)
                {
                    cboMonate.Items.Add(curMonat.ToString() + " Monate");
                }
            }

            // Maps months back to a zero-based index; for example, 6 selects index 5.
            cboMonate.SelectedIndex = mMonate - 1;
        }
    }
}
