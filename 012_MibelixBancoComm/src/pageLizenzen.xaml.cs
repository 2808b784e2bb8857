/*
 * Wizard page that shows license status, seats and purchase texts from mUser.LizInfo and can force
 * a waiting time before the user may continue. When LizInfo.Sekunden exceeds 3, Init disables
 * wizard button 3 and starts a one-second DispatcherTimer. The tick handler counts SekundenUebrig
 * down and enables the button again at zero. Plausi lets the wizard go on only if a price per seat
 * is known.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Mibelix.Banco.Procs;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Comm
{
    public partial class pageLizenzen : MibelixWizardPage
    {
        private UserDaten mUser = null;
        public Wizard mWiz = null;
        public MibelixComm mComm = null;
        System.Windows.Threading.DispatcherTimer mTimer = new System.Windows.Threading.DispatcherTimer();

        public pageLizenzen(Wizard wiz, UserDaten user, MibelixComm comm)
        {
            InitializeComponent();
            mWiz = wiz;
            mUser = user;
            mComm = comm;
        }

        public void Init()
        {
            this.tbStatus.Text = mUser.LizInfo.StatusText(mUser.VersionName(mUser.LizInfo.RegVer));
            this.tbPlaetze.Text = mUser.LizInfo.PlaetzeText;
            this.tbKaufen.Text = mUser.LizInfo.KaufenText;
            this.tbMeldung.Text = mUser.LizInfo.Meldung;

            Log.Add("LizenzInfo: " + mUser.LizInfo.PlaetzeText);
            Log.Add("LizenzInfo: Sekunden " + mUser.LizInfo.Sekunden.ToString());

            // Check if a waiting time is required
            if(mUser.LizInfo.Sekunden > 3)
            {
                // 9999 marks that no tick has run yet; the first tick replaces it with the real
                // count.
                mUser.LizInfo.SekundenUebrig = 9999;
                mTimer = new System.Windows.Threading.DispatcherTimer();
                mTimer.Tick += new EventHandler(dispatcherTimer_Tick);
                mTimer.Interval = new TimeSpan(0, 0, 1);
                mTimer.Start();

                mWiz.wiz.EnableButton(3, false);

            }


        }



        /// <summary>
        /// Returns the grid of this page
        /// </summary>
        public Grid GetGrid()
        {
            return grd;
        }

        public override bool OnLoad()
        {

            return true;
        }


        public override bool Plausi()
        {
            // An empty price, or one that BetragWert evaluates to 0, blocks the page.
            if(string.IsNullOrEmpty(mUser.LizInfo.PreisProPlatz) || MibelixProcs.BetragWert(mUser.LizInfo.PreisProPlatz) == 0)
            {
                MessageBox.Show("Der Preis für weitere Plätze konnte leider nicht ermittelt werden. Bitte wenden Sie sich an den Support.",
                        "Weitere Plätze",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                return false;
            }

            return true;
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // On the first tick the count is capped at 100, so Sekunden 250 gives 100. The timer
            // is stopped while the modal message box is open, so no ticks run during it.
            if (mUser.LizInfo.SekundenUebrig == 9999)
            {
                mUser.LizInfo.SekundenUebrig = mUser.LizInfo.Sekunden;
                if (mUser.LizInfo.SekundenUebrig > 100)
                    mUser.LizInfo.SekundenUebrig = 100;
                mTimer.Stop();
                MessageBox.Show(mUser.LizInfo.SekundenMsgText,
                    "Lizenz-Hinweis",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                mTimer.Start();
            }

            // With Sekunden 5, the first tick leaves 4, and four more ticks reach 0 and re-enable
            // button 3.
            mUser.LizInfo.SekundenUebrig--;

            if (mUser.LizInfo.SekundenUebrig > 0)
            {
                tbSekunden.Text = mUser.LizInfo.SekundenText;
            }
            else
            {
                mTimer.Stop();
                mWiz.wiz.EnableButton(3, true);
                tbSekunden.Text = "";
            }
        }

    }
}
