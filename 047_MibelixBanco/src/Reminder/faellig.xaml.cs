/*
 * Wizard page that lists a reminder's due orders and lets the user start the main executable,
 * snooze the reminder or stop it for these orders. Init has to run before any event handler,
 * because the handlers use the reminder and main window it stores. Closing the page sets the
 * stored reminder to null. The combo box index is the shared state: Init sets it from the
 * reminder, and both the selection handler and the snooze button write it back. Each snooze click
 * creates its own DispatcherTimer, which fires once to restore the main window from the tray.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Input;
using Mibelix.Banco.Option;
using System.Windows;
using System.Diagnostics;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Reminder
{
    public partial class Faellig : MibelixWizardPage
    {
        private bool mbLoaded = false;
        /// <summary>
        /// Reminder passed to Init; it supplies the due list and the snooze index, and it receives
        /// removals and the chosen index.
        /// </summary>
        private clsReminder mReminder;
        private MibelixWizard mWiz;
        /// <summary>
        /// Main window passed to Init; used to go to and come back from the tray and to set the
        /// tray tooltip text.
        /// </summary>
        private MainWindow mMainWin;

        #region Init

        public Faellig()
        {
            InitializeComponent();
        }

        #endregion

        #region Methoden

        public Grid GetGrid()
        {
            return grd;
        }

        /// <summary>
        /// Reports the page as valid in every case.
        /// </summary>
        public override bool Plausi()
        {
            return true;
        }

        public override bool OnLoad()
        {
            return true;
        }

        /// <summary>
        /// Binds the list view to the reminder's due orders and restores the snooze choice. With no
        /// due orders, the list and snooze panels collapse and only the hint panel shows. Any
        /// exception is shown in a message box, and mbLoaded then stays false.
        /// </summary>
        public void Init(MainWindow main, clsReminder remind)
        {
            try
            {
                this.mMainWin = main;
                this.mReminder = remind;
                this.lvFaellig.ItemsSource = remind.FaelligeAuftraege;
                this.cboErneut.SelectedIndex = remind.Erneut;
                if (remind.FaelligeAuftraege.Count == 0)
                {
                    this.spErneut.Visibility = Visibility.Collapsed;
                    this.spFaellig.Visibility = Visibility.Collapsed;
                    this.spHinweis.Visibility = Visibility.Visible;
                }
                else
                {
                    this.spErneut.Visibility = Visibility.Visible;
                    this.spFaellig.Visibility = Visibility.Visible;
                    this.spHinweis.Visibility = Visibility.Collapsed;
                }

                mbLoaded = true;
            }
            catch (Exception ex)
            {
                
                MessageBox.Show("Fehler:\n" + ex.ToString(), "Reminder_InitFaellig");
            }
        }

        #endregion

        #region Events

        private void MibelixWizardPage_Closing(object sender, CancelEventArgs e)
        {
            this.mReminder = null;
        }

        /// <summary>
        /// Keeps the reminder's snooze index in step with the combo box.
        /// </summary>
        private void cboErneut_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            mReminder.Erneut = this.cboErneut.SelectedIndex;
        }

        /// <summary>
        /// For a USB install, the directory comes from the registry value USB and must exist; a
        /// separator is added when needed. Otherwise the IniPath setting is joined directly to the
        /// file name, so that setting must already end with a separator. Each step is logged, and
        /// any failure is logged and shown to the user.
        /// </summary>
        private void cmdStart_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Log.Add("Start BanCo: Start");
                
                if (mReminder.IsUsbVersion)
                {
                    Log.Add("Start BanCo: Is USB");
                    string path = this.mReminder.RegistryGetValue("USB");
                    Log.Add("Start BanCo: Pfad = " + path);
                    if (string.IsNullOrEmpty(path) || !System.IO.Directory.Exists(path))
                    {
                        System.Windows.MessageBox.Show("USB-Version nicht gefunden. Bitte starten Sie MIBELIX-BanCo manuell", "Reminder");
                    }
                    else
                    {
                        // Adds a separator before the file name, e.g. "E:\BanCo" becomes
                        // "E:\BanCo\MIBELIXBanCo10.exe".
                        if (!path.EndsWith("\\"))
                            path += "\\";
                        path += "MIBELIXBanCo10.exe";
                        Log.Add("Start BanCo: File = " + path);
                        System.Diagnostics.Process.Start(path);
                    }
                }
                else
                {
                    string path = BralaLia.GetSetting(BralaLia.mibelixSettings.IniPath) + "MIBELIXBanCo10.exe";
                    Log.Add("Start BanCo: File = " + path);
                    System.Diagnostics.Process.Start(path);
                }
            }
            catch(Exception ex)
            {
                Log.Add("Start BanCo: " + ex.ToString());
                System.Windows.MessageBox.Show("MIBELIX-BanCo konnte nicht gestartet werden:" + Environment.NewLine + ex.Message, "Reminder");
            }
        }

        /// <summary>
        /// The last combo entry stops reminders for these orders: the window goes to the tray with
        /// a notice, and the remind data is read again. Indexes 0 to 6 map to snooze intervals; for
        /// example, index 3 gives 30 minutes.
        /// </summary>
        private void cmdErneut_Click(object sender, RoutedEventArgs e)
        {
            string time = "";
            // A new timer is created on every click, so several snoozes can run at once, each
            // firing once.
            System.Windows.Threading.DispatcherTimer dispatcherTimer = new DispatcherTimer();
            if (cboErneut.SelectedIndex == cboErneut.Items.Count - 1)  //nie wieder!
            {
                mReminder.DoNotRemind();
                mMainWin.ToTray("Sie werden an diese fälligen Aufträge nicht wieder erinnert - erst wenn neue Aufträge fällig sind.", false);
                mMainWin.ToolTipText.Text = "Es gibt fällige Aufträge in MIBELIX-BanCo.\nSie werden erst wieder erinnert,\nwenn neue Aufträge fällig sind.";
                Log.Add("DoNotRemind - Remind.dat neu einlesen");
                mReminder.ReadRemindDat(true);
            }
            else
            {
                // An index that matches none of these branches leaves Interval at its default of
                // zero and time empty.
                if (cboErneut.SelectedIndex == 0)
                {
                    dispatcherTimer.Interval = new TimeSpan(0, 1, 0);
                    time = "1 Minute";
                }
                else if (cboErneut.SelectedIndex == 1)
                {
                    dispatcherTimer.Interval = new TimeSpan(0, 5, 0);
                    time = "5 Minuten";
                }
                else if (cboErneut.SelectedIndex == 2)
                {
                    dispatcherTimer.Interval = new TimeSpan(0, 10, 0);
                    time = "10 Minuten";
                }
                else if (cboErneut.SelectedIndex == 3)
                {
                    dispatcherTimer.Interval = new TimeSpan(0, 30, 0);
                    time = "30 Minuten";
                }
                else if (cboErneut.SelectedIndex == 4)
                {
                    dispatcherTimer.Interval = new TimeSpan(1, 0, 0);
                    time = "1 Stunde";
                }
                else if (cboErneut.SelectedIndex == 5)
                {
                    dispatcherTimer.Interval = new TimeSpan(2, 0, 0);
                    time = "2 Stunden";
                }
                else if (cboErneut.SelectedIndex == 6)
                {
                    dispatcherTimer.Interval = new TimeSpan(5, 0, 0);
                    time = "5 Stunden";
                }
                mMainWin.ToTray("Sie werden in "+time+" wieder an die fälligen Aufträge erinnert.", true);
                // The wake time is computed from the local clock. For example, at 14:20:00 with a
                // 10-minute interval it shows 14:30:00, in the culture's long time format.
                mMainWin.ToolTipText.Text = "Es gibt fällige Aufträge in MIBELIX-BanCo.\nSie werden um " + (DateTime.Now + dispatcherTimer.Interval).ToLongTimeString() + " Uhr wieder erinnert.";
                dispatcherTimer.Tick += dispatcherTimer_Tick;
                dispatcherTimer.Start();
            }
            // Stored in both branches, so a later Init with this reminder restores the same
            // choice.
            mReminder.Erneut = cboErneut.SelectedIndex;
        }

        /// <summary>
        /// Brings the main window back from the tray, then stops the timer that fired and detaches
        /// this handler, so it never fires twice.
        /// </summary>
        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            mMainWin.FromTray();
            DispatcherTimer dt = (sender as DispatcherTimer);
            dt.Stop();
            dt.Tick -= dispatcherTimer_Tick;
        }

        #endregion

        /// <summary>
        /// Handles a click on a row's delete image: it removes that order, writes the change and
        /// redraws the list.
        /// </summary>
        private void imgDelete_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Image img;
            img = sender as Image;
            if (img != null)
            {
                int nr = 0;
                // Tag carries the bound ID. A non-numeric tag or 0 removes nothing.
                int.TryParse(img.Tag.ToString(), out nr);
                if (nr != 0) mReminder.RemoveAuftragAndWrite(nr);
                // Rebinds so the view shows the reminder's current list; it is the same list object,
                // refilled, so the view is refreshed too.
                this.lvFaellig.ItemsSource = mReminder.FaelligeAuftraege;
                this.lvFaellig.Items.Refresh();
            }
        }
    }
}
