/*
 * Final wizard page that only shows the outcome. OnLoad builds the status text from the shared
 * UserDaten, and Plausi always returns true, so finishing is never blocked.
 */
using System;
using System.Windows.Controls;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Comm
{
    public partial class pageFertig : MibelixWizardPage
    {
        private UserDaten mUser = null;

        public pageFertig(UserDaten user)
        {
            InitializeComponent();

            mUser = user;
        }
        //-----------------------------------------------------------------------
        public Grid GetGrid()
        {
            return grd;
        }
        //-----------------------------------------------------------------------
        public override Boolean Plausi()
        {
            return true;
        }
        //-----------------------------------------------------------------------
        public override Boolean OnLoad()
        {
            tbStatus.Text = mUser.StatusText;
            if(mUser.State == mibelixCommState.Blocked)
            {
                tbStatus.Foreground = System.Windows.Media.Brushes.DarkRed;
            }

            // Optional text is appended after a blank line only when it is not empty.
            string test = mUser.PlaetzeText;
            if (!string.IsNullOrEmpty(test))
                tbStatus.Text += "\n\n" + test;

            if (mUser.Module == 1)
                tbStatus.Text += "\n\nZusätzlich freigeschaltet: EBICS-Modul";

            // tbRechnung is hidden when there is no price, when the price is "0,00", or when the
            // chosen version was marked free.
            if (string.IsNullOrEmpty(mUser.KaufPreis) || mUser.KaufPreis == "0,00" || mUser.VersionIsKostenlos)
                tbRechnung.Visibility = System.Windows.Visibility.Hidden;

            return true;
        }
    }
}
