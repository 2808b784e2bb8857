/*
 * Hosts the update wizard: the constructor sets up the log file, builds the three pages, gives
 * them one shared clsUpdate and adds them to the wizard control. UpdateStarted is set by the
 * download page and read by the caller once the modal dialog closes. Both the close button and
 * window closing run CloseAll.
 */
using System;

using System.Windows;
using System.Windows.Threading;
using System.ComponentModel;

using Mibelix.Banco.Wizard;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Update
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
        private Start tabStart;
        private Daten tabDaten;


        private Download tabDownload;
        private clsUpdate mUpdate;
        public bool UpdateStarted = false;
		public MainWindow(string blz)
		{
            try
            {
                // Registered first, so exceptions that escape later handlers on this window's
                // dispatcher are shown in a message box and swallowed instead of ending the
                // process.
                this.Dispatcher.UnhandledException += OnDispatcherUnhandledException;
                this.InitializeComponent();
                // If the setting is empty, PathLog stays empty, so StartLog and every Log.Add
                // write nothing; otherwise Update.log is appended directly, so the setting must
                // end with a path separator.
                Log.PathLog = BralaLia.GetSetting(BralaLia.mibelixSettings.LogPath);
                if(string.IsNullOrEmpty(Log.PathLog))
                {
                    MessageBox.Show("Pfad für Update-Log ungültig");
                }
                else
                {
                    Log.PathLog += "Update.log";
                }
                Log.StartLog("Update gestartet");

                this.Title = BralaLia.GetSetting(Option.BralaLia.mibelixSettings.Application) +
                        " Update-Assistent";

                tabStart = new Start();
                tabDaten = new Daten();
                tabDownload = new Download();

                mUpdate = new clsUpdate();
                mUpdate.CommBlz = blz;
                // Init before AddPage: AddPage loads the first page at once (Start.OnLoad needs mWiz/mUpdate).
                tabStart.Init(this, mUpdate);
                tabDaten.Init(mUpdate);
                tabDownload.Init(this, mUpdate);

                Log.Add("AddPages");
                wiz.AddPage("Willkommen", tabStart);
                wiz.AddPage("Details", tabDaten);
                wiz.AddPage("Download", tabDownload);

                Log.Add("MainWindow loaded");
            }
            catch (Exception exc)
            {
                // A setup failure is only shown; the window still opens with whatever pages were
                // added before the exception.
                MessageBox.Show(exc.ToString(), "MibelixUpdate_MainWindow");
            }

        }

        #region wiz events --------------------------------------------
        private void wiz_BtnCloseClicked(object sender, EventArgs e)
        {
                CloseAll();
                Close();
        }

        private void wiz_BtnForwardClicked(object sender, EventArgs e)
        {

        }
        #endregion wiz events -----------------------------------------
        /// <summary>
        /// Drops the shared clsUpdate and page references and asks the wizard to close all of its
        /// pages.
        /// </summary>
        private void CloseAll()
        {
            Log.Add("CloseAll");
            mUpdate = null;
            wiz.CloseAllPages();
            tabStart = null;
            tabDaten = null;
            tabDownload = null;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            CloseAll();
        }
        void OnDispatcherUnhandledException(object sender,
            System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Process unhandled exception
            string text = "Ein Fehler ist aufgetreten:\n" + e.Exception.ToString();
            MessageBox.Show(text, "Fehler beim Update", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            // Prevent default unhandled exception processing
            e.Handled = true;
        }

    }
}
