/*
 * Page skeleton built on MibelixPageBase. The constructor loads the XAML, hooks the dock to spDock
 * and puts one entry with an empty caption and key on the bottom toolbar. Loading the page and
 * switching the account both lead to ZeigeDaten, and PageClosing always lets the page close.
 */
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe.Pages
{
    /// <summary>
    /// Interaktionslogik für pagetemplate.xaml
    /// </summary>
    public partial class page : MibelixPageBase
    {
        public page()
        {
            InitializeComponent();
            dock.Init(spDock);
            tbUnten.Add("", "");
        }

        private void MibelixPage_Loaded(object sender, RoutedEventArgs e)
        {
            ZeigeDaten();
        }

        public override void Aktualisiere()
        {
        }

        #region IPage Members
        public override void Drucken()
        {
            // Uses list print mode and passes no selection flag and no grid.
            DruckOptionen kOptionen = clsDruck.WähleDruckBereich(DruckModus.Liste, null, null);
        }

        public override void KontoChanged()
        {
            ZeigeDaten();
        }

        public override bool PageClosing()
        {
            return true;
        }

        public override void RefreshLayout()
        {
        }
        #endregion

        private void ZeigeDaten()
        {
        }

        private void tbUnten_Click(string key)
        {
        }

    }
}
