/*
 * Lets the user choose which payment tabs are shown and whether favourites sit on the right. The
 * tab choice is stored as a bit mask in BralaLia.Setting.ZahlTabs.
 */
using System.Windows;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaktionslogik für frmZahlOptionen.xaml
    /// </summary>
    public partial class frmZahlOptionen : MibelixFormBase
    {
        public bool Result = false;

        public frmZahlOptionen()
        {
            InitializeComponent();

            tbUnten.Add("_Ok", "ok");
            tbUnten.Add("_Abbrechen", "cancel");
        }

        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    // Each checkbox adds one bit: Fav 1, Emp 2, Ueb 4, Las 8, Ums 16. For example,
                    // Fav and Ueb checked gives 5.
                    int tabs = 0;
                    if (chkFav.IsChecked.Value) tabs = 1;
                    if (chkEmp.IsChecked.Value) tabs += 2;
                    if (chkUeb.IsChecked.Value) tabs += 4;
                    if (chkLas.IsChecked.Value) tabs += 8;
                    if (chkUms.IsChecked.Value) tabs += 16;

                    BralaLia.Setting.ZahlTabs = tabs;
                    BralaLia.Flag.ZahlFavRechts = chkPosition.IsChecked.Value;
                    
                    Result = true;
                    break;

                case "cancel":
                    break;
            }

            Close();
        }

        private void MibelixFormBase_Loaded(object sender, RoutedEventArgs e)
        {
            // Tests each bit of the stored mask, so 5 checks Fav and Ueb. A clear bit leaves that
            // checkbox at its initial state rather than unchecking it.
            int tabs = BralaLia.Setting.ZahlTabs;
            if ((tabs & 1) == 1) chkFav.IsChecked = true;
            if ((tabs & 2) == 2) chkEmp.IsChecked = true;
            if ((tabs & 4) == 4) chkUeb.IsChecked = true;
            if ((tabs & 8) == 8) chkLas.IsChecked = true;
            if ((tabs & 16) == 16) chkUms.IsChecked = true;

            chkPosition.IsChecked = BralaLia.Flag.ZahlFavRechts;
        }
    }
}
