/*
 * Window hosting the chip-card setup wizard. DoInit builds all five pages but adds only Start and
 * Medium. LoadWizard either keeps just those two when Global.NewChipcardOnly is set, or appends
 * the institute, access and finish pages. Both Close and Finish go through CloseAll, which
 * releases the card reader connection and the bank database, then closes the pages and the window.
 * Result becomes true only via Finish.
 */
using Mibelix.Banco.Wizard;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Hbci.Chip
{
    public partial class frmWizard : Window
    {
        private bool mbResult = false;
        public bool Result { get { return mbResult; } }
        public bool DemoDaten { get; set; }

        // current forms
        private Medium tabMedium;
        private Institut tabInstitut;
        private Zugang tabZugang;
        private Fertig tabFertig;
        private Start tabStart;

        public frmWizard()
        {
            DoInit();
        }

        private void DoInit()
        {
            InitializeComponent();
            // Set to true each time the window is built, so the full page sequence appears only if
            // the flag is cleared before LoadWizard runs.
            Global.NewChipcardOnly = true;

            tabStart = new Start();
            tabStart.Init(this);

            tabMedium = new Medium(wiz);
            tabInstitut = new Institut();
            tabZugang = new Zugang();
            tabFertig = new Fertig();

            wiz.AddPage("Start", tabStart, "");
            wiz.AddPage("Medium", tabMedium, "");
        }

        public void LoadWizard()
        {
            // Both branches first call RemoveAllPagesAfter(1), so the later pages are added again
            // from that state on each call.
            if (Global.NewChipcardOnly) wiz.RemoveAllPagesAfter(1);
            else
            {
                wiz.RemoveAllPagesAfter(1);
                wiz.AddPage("Institut", tabInstitut, "");
                wiz.AddPage("Zugangsdaten", tabZugang, "");
                wiz.AddPage("Fertig", tabFertig, "");
            }
        }

        // public routines
        #region
        public void EnableButton(int button, bool enabled)
        {
            wiz.EnableButton(button, enabled);
        }
        #endregion

        // private routines
        #region
        private void wiz_BtnCloseClicked(object sender, EventArgs e)
        {
            CloseAll();
        }

        private void wiz_BtnForwardClicked(object sender, EventArgs e)
        {

        }

        private void CloseAll()
        {
            // The reader connection and the institute page's database are released before the
            // pages are closed and the fields cleared.
            Global.mReader.CloseConnection();
            tabInstitut.OnClose();

            wiz.CloseAllPages();
            tabStart.Close();
            tabMedium.Close();
            tabInstitut.Close();
            tabZugang.Close();
            tabFertig.Close();
            tabStart = null;
            tabMedium = null;
            tabInstitut = null;
            tabZugang = null;
            tabFertig = null;

            Close();
        }

        public void SetMediumVisible(Visibility vis)
        {
            wiz.Visible("Medium", vis);
        }

        private void wiz_BtnFinishClicked(object sender, EventArgs e)
        {
            // Set before CloseAll, so the caller sees true once the window has closed.
            mbResult = true;
            CloseAll();
        }
        #endregion
    }
}
