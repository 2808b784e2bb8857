/*
 * A wizard start page where checking one of four options tells the owning Wizard which set of tabs
 * to show. Init must run first; until then Wiz is null and the Checked handlers do nothing. Plausi
 * and OnLoad always return true.
 */
using Mibelix.Banco.Wizard;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Login
{
    /// <summary>
    /// Interaction logic for Start.xaml
    /// </summary>
    public partial class Start : Mibelix.Banco.Wizard.MibelixWizardPage
    {
        public Start()
        {
            InitializeComponent();
        }

        public void Init(Wizard wiz)
        {
            Wiz = wiz;
        }

        public Grid GetGrid()
        {
            // Hands out the grid declared in XAML as grd.
            return grd;
        }

        public override bool Plausi()
        {
            return true;
        }

        public override bool OnLoad()
        {
            return true;
        }

        public Wizard Wiz { get; set; }

        private void optDemo_Checked(object sender, RoutedEventArgs e)
        {
            // The null check skips any Checked event raised before Init sets Wiz.
            if (Wiz != null) Wiz.ShowTabsDemoDaten();
        }

        private void optNeu_Checked(object sender, RoutedEventArgs e)
        {
            if (Wiz != null) Wiz.ShowTabsFirstUser();
        }

        private void optAlteDaten_Checked(object sender, RoutedEventArgs e)
        {
            if (Wiz != null) Wiz.ShowTabsFirstUmzugOderAlt();
        }

        private void optUmstieg_Checked(object sender, RoutedEventArgs e)
        {
            if (Wiz != null) Wiz.ShowTabsUmstieg();
        }
    }
}
