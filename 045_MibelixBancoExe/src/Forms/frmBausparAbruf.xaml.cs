/*
 * Dialog for picking a Bauspar account and queuing requests for it. On load, cboKonto is filled
 * through User.Konten.Anzeige, limited to Bauspar accounts and the rightAufOrder right, and the
 * active account is preselected. Changing the selection updates lblStand with the date turnovers
 * were last fetched. Ok adds one clsGVs.AddDKBUM entry per ticked box, then calls
 * CheckNeueAuftraege, closes the dialog and calls HbAuftragNeu.
 */
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Db;
using Mibelix.Banco.Controls;
using Mibelix.Banco.DockControls;

namespace Mibelix.Banco.Exe.Forms {
    /// <summary>
    /// Interaction logic for frmBausparAbruf.xaml
    /// </summary>
    public partial class frmBausparAbruf : MibelixFormBase {

        public frmBausparAbruf() {
            InitializeComponent();
            // The keys "ok" and "cancel" are the strings tbUnten_Click switches on, so both places
            // must match.
            tbUnten.Add("_Ok", "ok");
            tbUnten.Add("_Abbrechen", "cancel");
        }

        void tbUnten_Click(string key) {
            switch (key) {
                case "ok": {
                    Ok();
                    break;
                }
                case "cancel": {
                    this.Close();
                    break;
                }
            }
        }

        private void cboKonto_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            KontoDaten k = cboKonto.SelectedItem as KontoDaten;
            // There are three outcomes: no selection clears the label, an empty UmsStand shows a
            // "never fetched" text, and otherwise the stored value is formatted through
            // ConvHbci2DateString.
            if (k == null) {
                lblStand.Text = "";
                return;
            }
            else if (string.IsNullOrEmpty(k.UmsStand)) {
                lblStand.Text = "Für dieses Konto wurden noch keine Umsätze geholt.";
                return;
            }

            lblStand.Text = "Die letzten Umsätze für dieses Konto wurden am " +
                            MibelixProcs.ConvHbci2DateString(k.UmsStand) + " geholt.";
        }

        #region Toolbar-Aktionen
        private void MibelixFormBase_Loaded(object sender, RoutedEventArgs e) {
            lblStand.Visibility = System.Windows.Visibility.Hidden;

            User.Konten.Anzeige(this.cboKonto, true, mibelixKontoTyp.MibelixKtBauspar, BralaLia.mibelixRights.rightAufOrder);
            int kontoID = User.AktivKontoId;

            // Selects the first entry whose KontoID equals User.AktivKontoId, which raises
            // SelectionChanged and fills lblStand. If the active account is not among the listed
            // accounts, nothing is preselected.
            for (int i = 0; i < cboKonto.Items.Count; i++) {
                KontoDaten k = cboKonto.Items[i] as KontoDaten;
                if (k != null) {
                    if (k.KontoID == kontoID) {
                        cboKonto.SelectedIndex = i;
                        return;
                    }
                }
            }

        }

        private void Ok() {
            KontoDaten k = cboKonto.SelectedItem as KontoDaten;
            // With no account selected, Ok does nothing and the dialog stays open.
            if (k != null) {
                // The codes passed per checkbox are chkSpar 1, chkKredit 2 and chkDarlehen 4. Each
                // ticked box adds its own entry.
                if ((bool)chkSpar.IsChecked)
                    clsGVs.AddDKBUM(k.KontoID, 1, false);
                if ((bool)chkKredit.IsChecked)
                    clsGVs.AddDKBUM(k.KontoID, 2, false);                    
                if ((bool)chkDarlehen.IsChecked)
                    clsGVs.AddDKBUM(k.KontoID, 4, false);
                // This runs only after all entries are added. HbAuftragNeu(true) is called after
                // Close, so it runs with this dialog already closed.
                clsGVs.CheckNeueAuftraege(false, false);
                this.Close();
                clsGVs.HbAuftragNeu(true);
            }
        }
        #endregion

    }
}
