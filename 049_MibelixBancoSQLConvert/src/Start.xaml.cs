/*
 * Start page of the conversion wizard: it does no checks and no loading work, since Plausi and
 * OnLoad both return true unconditionally, and its two hyperlink handlers pass the clicked link's
 * URI to the operating system to open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Controls;
using Mibelix.Banco.SQLConvert;

namespace Mibelix.Banco.SQLConvert
{
    /// <summary>
    /// Interaktionslogik für Start.xaml
    /// </summary>
    public partial class Start : MibelixWizardPage
    {
        // Returns the grid of current page.
        public System.Windows.Controls.Grid GetGrid()
        {
            return grd;
        }

        public Start()
        {
            InitializeComponent();
        }

        public override bool Plausi()
        {
            return true;
        }

        public override bool OnLoad()
        {
            return true;
        }
        /// <summary>
        /// Process.Start with the URI string lets the shell pick the registered handler for the
        /// link, such as the default browser; the handler below does the same for its own link.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(e.Uri.ToString());
        }

        private void CryptHyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(e.Uri.ToString());
        }
    }
}
