/*
 * Synchronisation page. OnLoad shows a QR code built from a fixed prefix and Global.gGuid,
 * disables Next and starts the shared timer with a five-second countdown. Each tick updates the
 * label. When the countdown runs out, the timer stops and the web service is asked whether that
 * GUID is synchronised. On success, the GUID is set as standard in the current user's AppGUIDs and
 * WeiterClick is called; otherwise the countdown restarts. Plausi stops the timer and always
 * returns true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Mibelix.Banco.Controls;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;
using Microsoft.Win32;
using System.Threading;
using System.Data.SqlClient;
using System.Data.Sql;

using Mibelix.Banco.QR;

using ZXing;
using ZXing.QrCode;
using System.Drawing;
using ZXing.Common;
using System.Drawing.Imaging;
using System.Net.Cache;
using System.Windows.Threading;
using System.Web.Services;
using System.Windows.Forms;
using Messagebox = System.Windows.MessageBox;


namespace Mibelix.Banco.QRWiz
{
    public partial class Synchronisieren : MibelixWizardPage
    {
        private const String API_KEY = "YOUR-API-KEY";
        /// <summary>
        /// Countdown shared by OnLoad and Timer_Elapsed; it is reset to 5 on each load and after
        /// each failed check.
        /// </summary>
        int Seconds = 5;
        public Synchronisieren()
        {
            InitializeComponent();

        }

        public void Timer_Elapsed(object sender, EventArgs e)
        {
            string sStep = "Start";
            sStep = "Seconds";

            sStep = "Seconds 2 " + Seconds.ToString();

            sStep = "Seconds 3 " + Seconds.ToString();
            try
            {
                // The post-decrement puts the old value in the text. Starting from 5, the ticks
                // show 5, 4, 3, 2 and 1; on the sixth tick Seconds falls to -1 and the label shows
                // the check text instead.
                string sCountdown = "Synchronisierung prüfen in " + Seconds-- + " Sekunden";
                lblTimer.Content = Seconds < 0 ? "Synchronisierung prüfen" : sCountdown;

                if (Seconds < 0)
                {
                    sStep = "Stop Timer";
                    // Stopped before the service call so the countdown does not run on while the
                    // answer is handled; it restarts only on a negative answer.
                    Global.dTimer.Stop();
                    sStep = "Check Synch";
                    bool Synch = Webdienst.IsSynchronised(Global.gGuid);
                    sStep = "Synch = " + Synch.ToString();
                    if (Synch)
                    {
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

                        sStep = "Synch new App 1";
                        AppGuid appNew = new AppGuid();
                        sStep = "Synch new App 2";
                        appNew.GUID = Global.gGuid;
                        sStep = "Synch new App 3";
                        BralaLia.Serializer.CurUser.AppGUIDs.SetStandard(appNew);

                        sStep = "Synch new App Weiter";
                        Global.frm.wiz.WeiterClick();
                        sStep = "Synch new App Close";
                        Close();
                    }
                    else
                    {
                        Global.dTimer.Start();
                        Seconds = 5;
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                    }
                }
            }
            catch (Exception exc)
            {
                // sStep holds the last step reached, so the message shows where the tick failed.
                Messagebox.Show("Ein Fehler ist aufgetreten : " + sStep + "\r\n" + exc.ToString(), "Synchronisierung", MessageBoxButton.OK);
            }
        }
        public Grid GetGrid()
        {
            return grd;
        }
        public override bool OnLoad()
        {

            string IP = "MIBELIX-BanCo QR Synch:" + Global.gGuid;
            Bitmap qrCodeImage = Global.CreateQrCode(IP);
            imgSynch.Source = Global.BitmapToImageSource(qrCodeImage);

            Global.frm.wiz.EnableButton(MibelixWizardButton.NEXT, false);

            Seconds = 5;
            Global.dTimer.Start();

            return true;
        }

        public override bool Plausi()
        {
            Global.dTimer.Stop();
            return true;
        }
        private void MibelixWizardPage_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
