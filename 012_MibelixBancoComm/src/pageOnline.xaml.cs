/*
 * Wizard page where the user confirms the terms and starts the online activation. OnLoad decides
 * whether a payment is part of it. Plausi checks the checkbox, then returns the result of
 * clsOnline.StartOnline with that payment flag, so OnLoad must have run first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Comm {
    public partial class pageOnline : MibelixWizardPage
    {
        private UserDaten mUser = null;
        public MibelixComm mComm = null;
        private bool bZahlung = false;

        public pageOnline(UserDaten user, MibelixComm comm)
        {
            InitializeComponent();
            mUser = user;
            mComm = comm;
        }

        /// <summary>
        /// Returns the grid of this page
        /// </summary>
        public Grid GetGrid()
        {
            return grd;
        }

        public override bool Plausi() {
            if (!chkAGB.IsChecked.Value) {
                MessageBox.Show("Bitte bestätigen Sie, dass Sie die AGB und die Widerrufserklärung der MIBELIX AG gelesen haben.", "Freischaltung");
                return false;
            }

            return clsOnline.StartOnline(mComm, bZahlung, null);
        }

        public override bool OnLoad()
        {
            // Check if the Banco price is positive
            if(MibelixProcs.BetragWert(mUser.KaufPreis)>0 && !Global.ManuellerKauf)
            {
                // A payment is requested
                tbZahlung.Visibility = Visibility.Visible;
                // A payment is requested only for a positive price and only when
                // Global.ManuellerKauf is not set.
                bZahlung = true;
            }
            else
            {
                // No payment is requested
                tbZahlung.Visibility = Visibility.Hidden;
                bZahlung = false;
            }

            return true;
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Opens the link with the system's default handler and marks the event handled, so the
            // page does not navigate itself.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

    }

}
