/*
 * Provides a wizard page that shows licence status texts from mUser.LizInfo and lets the user
 * confirm activation. After the user confirms the seat count, a SysInfo request is sent. On
 * success the page copies the licence version, modules and server seat count into the user,
 * records the machine checksum, clears the change date and saves. It then clears HasInfo and moves
 * the wizard to the "Fertig" page. On failure it shows the comm error text.
 */
using Mibelix.Banco.Comm;
using Mibelix.Banco.Controls;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Comm 
{
    /// <summary>
    /// Interaktionslogik für pageStartLizenzen.xaml
    /// </summary>

    public partial class pageStartLizenzen : Mibelix.Banco.Wizard.MibelixWizardPage
    {

        private UserDaten mUser = null;

        public Mibelix.Banco.Comm.Wizard mWiz = null;
        public MibelixComm mComm = null;

        public pageStartLizenzen(Mibelix.Banco.Comm.Wizard wiz, UserDaten user, MibelixComm comm)
        {
            InitializeComponent();
            mWiz = wiz;
            mUser = user;
            mComm = comm;
        }

        public void Init()
        {

        }

        public Grid GetGrid()
        {
            return grd;
        }

        public override bool OnLoad()
        {
            // StatusText is given the display name of the registered version, so the status line
            // names that version.
            tbStatus.Text =  mUser.LizInfo.StatusText(mUser.VersionName(mUser.LizInfo.RegVer));
            tbPlaetze.Text = mUser.LizInfo.PlaetzeText;
            tbKaufen.Text = mUser.LizInfo.KaufenText;
            tbMeldung.Text = mUser.LizInfo.Meldung;
            return true;
        }

        public override bool Plausi()
        {
            return true;
        }

        private void lnkFreischalt_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Hiermit bestätige ich, dass ich MIBELIX-BanCo nur auf so vielen PCs installiert habe und nutze wie ich Lizenzen gekauft habe.", "Bestätigung", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                mComm.Modus = mibelixCommModus.SysInfo;
                mComm.Send();
                if (mComm.Result == mibelixCommResult.Success)
                {
                    // These values come from LizInfo as filled by the send just made, and they are
                    // copied before SaveUser so that they are persisted.
                    mUser.State = mUser.LizInfo.RegVer;
                    mUser.Module = mUser.LizInfo.Module;
                    mUser.AnzLiz = mUser.LizInfo.PlaetzeServer;
                    // This uses the same mail-keyed checksum as the offline request, binding the
                    // stored licence to this machine.
                    mUser.SysInfo = LicFile.GetSysCheckSum(mUser.EMail);
                    mUser.SysInfoChgDatum = "";
                    mComm.mLicFile.SaveUser(true);
                    // HasInfo is reset only after the save.
                    mUser.LizInfo.HasInfo = false;
                    // The last tab's Next is prepared first, and then the wizard jumps to the page
                    // named "Fertig".
                    mWiz.ShowLastTabNext();
                    mWiz.wiz.ShowPage("Fertig");

                }
                else
                {
                    MessageBox.Show(mComm.Error.Text, "Freischaltung", MessageBoxButton.OK, MessageBoxImage.Error);
                }

            }

        }

    }

}
