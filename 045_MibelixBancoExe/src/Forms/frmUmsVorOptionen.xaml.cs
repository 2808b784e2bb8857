/*
 * Options dialog for the turnover preview. On load it copies the shared clsUmsVorschau.Settings
 * into checkboxes and into a grid of the user's accounts. On Ok it writes them back and calls
 * clsUmsVorschau.SaveSettings. The grid holds clsKonto rows whose IsChecked raises change
 * notifications, so select-all and row clicks update the check column. An empty Settings.Konten
 * list stands for all accounts, both when filling the grid and when saving it. Result tells the
 * caller whether Ok was pressed.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaktionslogik für frmUmsVorOptionen.xaml
    /// </summary>
    public partial class frmUmsVorOptionen : MibelixFormBase
    {
        public bool Result = false;

        public frmUmsVorOptionen()
        {
            InitializeComponent();

            // Setting the highlight brush resource to transparent keeps selected items in this
            // window from being painted in the system selection colour.
            this.Resources[SystemColors.HighlightBrushKey] = System.Windows.Media.Brushes.Transparent;
            
            tbUnten.Add("_Ok", "ok");
            tbUnten.Add("_Abbrechen", "cancel");
        }

        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    clsUmsVorschau.Settings.Dauerauftraege = chkDA.IsChecked.Value;
                    clsUmsVorschau.Settings.OffeneAuftraege = chkOffeneAuf.IsChecked.Value;
                    clsUmsVorschau.Settings.GesendeteAuftraege = chkGesendeteAuf.IsChecked.Value;
                    clsUmsVorschau.Settings.Terminueberweisungen = chkTU.IsChecked.Value;
                    clsUmsVorschau.Settings.Ungebuchte = chkUngebucht.IsChecked.Value;
                    clsUmsVorschau.Settings.UseSaldoAusUms = chkSaldoUms.IsChecked.Value;
                    clsUmsVorschau.Settings.BisEndeAktuellerMonat = chkMonat.IsChecked.Value;
                    clsUmsVorschau.Settings.AlleKontenStandard = chkAlleKontenStandard.IsChecked.Value;

                    // The account selection is written into Settings before SaveSettings so that
                    // the save includes it.
                    SaveKonten();

					clsUmsVorschau.SaveSettings();

                    Result = true;
                    break;

                case "cancel":
                    break;
            }

            Close();
        }

        private void MibelixFormBase_Loaded(object sender, RoutedEventArgs e)
        {
            chkDA.IsChecked = clsUmsVorschau.Settings.Dauerauftraege;
            chkOffeneAuf.IsChecked = clsUmsVorschau.Settings.OffeneAuftraege;
            chkGesendeteAuf.IsChecked = clsUmsVorschau.Settings.GesendeteAuftraege;
            chkTU.IsChecked = clsUmsVorschau.Settings.Terminueberweisungen;
            chkUngebucht.IsChecked = clsUmsVorschau.Settings.Ungebuchte;
            chkSaldoUms.IsChecked = clsUmsVorschau.Settings.UseSaldoAusUms;
            chkMonat.IsChecked = clsUmsVorschau.Settings.BisEndeAktuellerMonat;
            chkAlleKontenStandard.IsChecked = clsUmsVorschau.Settings.AlleKontenStandard;             

            FillKontoGrid();
            
            grdKonten.RowHeight = 20;
            grdKonten.GridLinesVisibility = DataGridGridLinesVisibility.None;

            // This runs after the stored settings are applied, so without the licence feature a
            // stored true is overridden and the option is locked off.
            if (!BralaLia.IsAllowed(BralaLia.mibelixFunctions.allowTerminUmsatzView))
            {
                chkUngebucht.IsChecked = false;
                chkUngebucht.IsEnabled = false;
                chkUngebucht.Content = "Ungebuchte Umsätze anzeigen (ab Profi-Version)";
            }
        }

        public void FillKontoGrid()
        {
            // Clearing first lets the grid be refilled without duplicate rows. KontoIsChecked
            // reads the stored Settings.Konten, not the current grid state.
            grdKonten.Items.Clear();

            foreach (var item in User.Konten.Items)
            {
                var k = new clsKonto()
                {
                    KontoID = item.KontoID,
                    Kontoname = item.KontoName,
                    IsChecked = KontoIsChecked(item.KontoID)
                };

                grdKonten.Items.Add(k);
            }
        }

        private bool KontoIsChecked(int KontoID)
        {
            // An empty list means no restriction, so every account starts checked. Otherwise only
            // the listed IDs do: for example, Konten {3, 7} checks accounts 3 and 7.
            if (clsUmsVorschau.Settings.Konten.Count == 0)
            {
                return true;
            }
            else
            {
                return clsUmsVorschau.Settings.Konten.Contains(KontoID);
            }
        }

        /// <summary>
        /// Row model for the account grid. Only IsChecked notifies, so only the checkbox column
        /// follows changes made from code.
        /// </summary>
        internal class clsKonto : INotifyPropertyChanged
        {
            public bool IsChecked { get => _isChecked; set { _isChecked = value; OnChanged("IsChecked"); } }
            public string Kontonummer { get; set; }
            public string Kontoname { get; set; }
            public int KontoID { get; set; }
            public int BankID { get; set; }
            
            private bool _isChecked = false;
            
            public event PropertyChangedEventHandler PropertyChanged;
            private void OnChanged(string prop)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
            }
        }

        private void chkSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            foreach (clsKonto item in grdKonten.Items)
            {
                item.IsChecked = true;
            }
        }

        private void chkSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (clsKonto item in grdKonten.Items)
            {
                item.IsChecked = false;
            }
        }

        private void grdKonten_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // A click anywhere on a row toggles its checkbox. With no selected row,
                // SelectedIndex is -1, the indexer throws, and the empty catch leaves everything
                // unchanged.
                clsKonto item = (clsKonto)grdKonten.Items[grdKonten.SelectedIndex];
                item.IsChecked = !item.IsChecked;
            }
            catch
            {
            }
        }

        private void SaveKonten()
        {
            // Collapses the grid into Settings.Konten. When every row is checked, the list is left
            // empty, which KontoIsChecked reads as all accounts, so accounts added later also
            // start checked here. Otherwise the list holds exactly the checked IDs: rows 1 and 3
            // of 3 checked give {1, 3}. An empty grid counts as all checked.
            bool alleKonten = true;
            foreach (clsKonto item in grdKonten.Items)
            {
                if (!item.IsChecked)
                {
                    alleKonten = false;
                    break;
                }
            }

            if (alleKonten)
            {
                clsUmsVorschau.Settings.Konten.Clear();
            }
            else
            {
                // Cleared before adding so that IDs from the previous save are neither kept nor
                // duplicated.
                clsUmsVorschau.Settings.Konten.Clear();
                foreach (clsKonto item in grdKonten.Items)
                {
                    if (item.IsChecked)
                    {
                        clsUmsVorschau.Settings.Konten.Add(item.KontoID);
                    }
                }
            }
        }
    }
}
