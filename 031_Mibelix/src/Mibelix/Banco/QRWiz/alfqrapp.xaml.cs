/*
 * Main wizard window. Each constructor runs InitializeComponent and then Init. Init registers this
 * window in Global.frm, adds the Start and Synchronisieren pages, and creates the one-second
 * DispatcherTimer whose ticks go to the Synchronisieren page. The timer is only created here; the
 * page starts it when it loads. Finish sets Global.Result to OK, and the close button sets it to
 * empty, before the window closes. Window_Closed then closes the pages and stops and discards the
 * timer.
 */
using QRWiz.de.alfcloud.www;
using System;
using System.Windows;
using System.Windows.Controls;

using Mibelix.Banco.Controls;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;
using Microsoft.Win32;
using System.Data.SqlClient;
using System.Data.Sql;
using Mibelix.Banco.QR;

using ZXing;
using ZXing.QrCode;
using ZXing.Common;
using System.Drawing.Imaging;
using System.Net.Cache;
using System.Windows.Threading;
using ZXing.QrCode.Internal;

namespace Mibelix.Banco.QRWiz
{
    /// <summary>
    /// Interaktionslogik für alfqrapp.xaml
    /// </summary>
    public partial class MibelixQRApp : Window
    {
        public Start s = new Start();
        public Install i = new Install();
        public Synchronisieren sy = new Synchronisieren();

        public MibelixQRApp()
        {
            InitializeComponent();
            Init();
        }
        public MibelixQRApp(string Guid)
        {
            InitializeComponent();

            // Stored before Init so the Synchronisieren page can later put this value into its QR
            // code.
            Global.gGuid = Guid;

            Init();
        }

        public MibelixQRApp(bool doInstall)
        {
            InitializeComponent();
            Init();
            // Keeps only the first page and re-adds Synchronisieren after it.
            IsInstalliert(!doInstall);
        }
        public string Result
        {
            get { return Global.Result; }
        }
        private void Init()
        {
            Global.frm = this;

            this.Owner = wiz.Owner;
            this.MaxWidth = wiz.MaxWidth;
            this.MaxHeight = wiz.MaxHeight;

            wiz.BtnCloseClicked += OnWizardCloseClick;
            wiz.BtnFinishClicked += OnWizardFinishClick;

            wiz.AddPage("Start", s);
            wiz.AddPage("Synchronisieren", sy);
            Global.dTimer = new DispatcherTimer();
            // The interval is 1000 milliseconds, so the countdown on the Synchronisieren page
            // drops by one each second.
            Global.dTimer.Interval = new TimeSpan(0, 0, 0, 0, 1000);
            Global.dTimer.Tick += sy.Timer_Elapsed;
        }
        public void IsInstalliert(bool IsInstalliert)
        {
            Global.frm.wiz.RemoveAllPagesAfter(0);
            if (IsInstalliert)
            {
                Global.frm.wiz.AddPage("Synchronisieren", sy);
            }
            else
            {
                Global.frm.wiz.AddPage("Synchronisieren", sy);
            }
        }
        private void OnWizardCloseClick(object sender, EventArgs e)
        {
            Global.Result = Global.RESULT_NOK;
            Close();
        }

        private void OnWizardFinishClick(object sender, EventArgs e)
        {
            Global.Result = Global.RESULT_OK;
            Close();
        }
        private void Window_Closed(object sender, EventArgs e)
        {
            s.Close();
            i.Close();
            sy.Close();

            // Stopped and cleared so no tick reaches a page that has already been closed.
            if (Global.dTimer != null)
            {
                Global.dTimer.Stop();
                Global.dTimer = null;
            }
        }

    }
}
