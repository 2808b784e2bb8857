/*
 * Lets the user choose which optional pages are shown and how mouse-over behaves, stored in
 * BralaLia.Flag and BralaLia.Setting. The constructor loads the current values and collapses each
 * page checkbox whose function is not allowed. OK writes back only the visible checkboxes plus the
 * always-shown ones, and sets Result; both buttons close the form.
 */
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaction logic for frmOptionenMenu.xaml
    /// </summary>
    public partial class frmOptionenMenu : MibelixFormBase
    {
        /// <summary>
        /// Becomes true only after OK, for callers to read once the dialog has closed.
        /// </summary>
        public bool Result = false;

        public frmOptionenMenu()
        {
            InitializeComponent();

            tbUnten.Add("_Ok", "ok");
            tbUnten.Add("_Abbrechen", "cancel");

            // A page checkbox is shown only if its function is allowed. Otherwise it is collapsed
            // and its stored flag is not loaded.
            if (Mibelix.Banco.Option.BralaLia.IsAllowed(Option.BralaLia.mibelixFunctions.background_sammelauf))
                chkSammel.IsChecked = Mibelix.Banco.Option.BralaLia.Flag.AnzPageSammel;
            else
                chkSammel.Visibility = Visibility.Collapsed;

            if (Mibelix.Banco.Option.BralaLia.IsAllowed(Option.BralaLia.mibelixFunctions.frmZahlungsverkehr))
                chkZahlVerkehr.IsChecked = Mibelix.Banco.Option.BralaLia.Flag.AnzPageZahlVerkehr;
            else
                chkZahlVerkehr.Visibility = Visibility.Collapsed;

            if (Mibelix.Banco.Option.BralaLia.IsAllowed(Option.BralaLia.mibelixFunctions.tabHaushalt_faktisch))
                chkPlanung.IsChecked = Mibelix.Banco.Option.BralaLia.Flag.AnzPagePlanung;
            else
                chkPlanung.Visibility = Visibility.Collapsed;

            if (Mibelix.Banco.Option.BralaLia.IsAllowed(Option.BralaLia.mibelixFunctions.tabDepotÜbersicht))
                chkDepot.IsChecked = Mibelix.Banco.Option.BralaLia.Flag.AnzPageDepot;
            else
                chkDepot.Visibility = Visibility.Collapsed;

            chkZusatz.IsChecked = Mibelix.Banco.Option.BralaLia.Flag.AnzPageZusatz;

            // The combo box index is used directly as the stored integer, so the item order must
            // match the setting's values.
            cboMouseOver.SelectedIndex = Mibelix.Banco.Option.BralaLia.Setting.FunkMouseOver;

            Result = false;
        }

        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    // Skipping collapsed checkboxes leaves the stored flags of disallowed pages
                    // unchanged.
                    if (chkSammel.Visibility == Visibility.Visible) Mibelix.Banco.Option.BralaLia.Flag.AnzPageSammel = (bool)chkSammel.IsChecked;
                    if (chkZahlVerkehr.Visibility == Visibility.Visible) Mibelix.Banco.Option.BralaLia.Flag.AnzPageZahlVerkehr = (bool)chkZahlVerkehr.IsChecked;
                    if (chkPlanung.Visibility == Visibility.Visible) Mibelix.Banco.Option.BralaLia.Flag.AnzPagePlanung = (bool)chkPlanung.IsChecked;
                    if (chkDepot.Visibility == Visibility.Visible) Mibelix.Banco.Option.BralaLia.Flag.AnzPageDepot = (bool)chkDepot.IsChecked;

                    Mibelix.Banco.Option.BralaLia.Flag.AnzPageZusatz = (bool)chkZusatz.IsChecked;
                    Mibelix.Banco.Option.BralaLia.Setting.FunkMouseOver = cboMouseOver.SelectedIndex;

                    Result = true;
                    break;
            }

            // This runs for every key, so cancel simply closes the dialog with Result still false.
            this.Close();
        }
    }
}
