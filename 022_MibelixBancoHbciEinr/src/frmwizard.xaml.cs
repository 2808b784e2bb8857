/*
 * Hosts the setup wizard for a bank access. It builds six pages in a fixed order and forwards
 * requests from the pages for button state, page removal and visibility of the medium page to the
 * wizard control. Both the Close and Finish buttons end in CloseAll, which tears down every page,
 * but only Finish sets Result to true.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;
using Mibelix.Banco.Hbci.Chip;
namespace Mibelix.Banco.Hbci.Einr
{
	/// <summary>
	/// Interaction logic for frmWizard.xaml
	/// </summary>
	public partial class frmWizard : Window
	{
        bool mbResult = false;
        Start tabStart;
        Verfahren tabVerfahren;
        Medium tabMedium;
        Institut tabInstitut;
        Zugang tabZugang;
        Fertig tabFertig;

        public frmWizard()
		{
            DoInit();
		}

        public bool Result
        {
            get { return this.mbResult; }
        }

        public bool DemoDaten
        {
            get;
            set;
        }

        private void DoInit()
        {
            InitializeComponent();

            tabStart = new Start();
            // Verfahren and Zugang receive this window so they can call its public helpers, while
            // Medium gets the wizard control itself.
            tabVerfahren = new Verfahren(this);
            tabMedium = new Medium(wiz);
            tabInstitut = new Institut();
            tabZugang = new Zugang(this);
            tabFertig = new Fertig();

            // Pages are added in the order the user steps through them. The first argument is the
            // same name that SetMediumVisible passes to wiz.Visible.
            wiz.AddPage("Willkommen", tabStart, "");
            wiz.AddPage("Verfahren", tabVerfahren, "");
            wiz.AddPage("Medium", tabMedium, "");
            wiz.AddPage("Institut", tabInstitut, "");
            wiz.AddPage("Zugangsdaten", tabZugang, "");
            wiz.AddPage("Fertig", tabFertig, "");
        }

        private void wiz_BtnCloseClicked(object sender, System.EventArgs e)
        {
            CloseAll();
        }

        private void wiz_BtnForwardClicked(object sender, System.EventArgs e)
        {
        }

        private void CloseAll()
        {
            // The institution page releases its bank database connection first, before the wizard
            // pages are closed and the references dropped.
            tabInstitut.OnClose();

            wiz.CloseAllPages();
            tabStart.Close();
            tabVerfahren.Close();
            tabMedium.Close();
            tabInstitut.Close();
            tabZugang.Close();
            tabFertig.Close();

            tabStart = null;
            tabVerfahren = null;
            tabMedium = null;
            tabInstitut = null;
            tabZugang = null;
            tabFertig = null;
            this.Close();
        }

        public void RemoveAllAfterCurrent()
        {
            // Removes every page that follows the one currently shown.
            wiz.RemoveAllPagesAfter(wiz.GetCurrentPage());
        }

        public void EnableButton(int button, bool bEnable)
        {
            wiz.EnableButton(button, bEnable);
        }

        public void SetMediumVisible(Visibility vis)
        {
            wiz.Visible("Medium", vis);
        }

        private void wiz_BtnFinishClicked(object sender, EventArgs e)
        {
            // Result is set before teardown because CloseAll also serves the Close button and
            // leaves Result unchanged.
            this.mbResult = true;
            CloseAll();
        }
    }
}
