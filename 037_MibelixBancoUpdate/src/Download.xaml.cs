/*
 * Wizard page that downloads the chosen update file, shows progress and log lines, and on success
 * starts the downloaded program after a signature check. Init must run before OnLoad, because
 * OnLoad builds the remote name and local target from the shared clsUpdate and disables buttons on
 * the owning MainWindow's wizard. Socket events drive the page: Progress moves the bar,
 * OnInformation and OnError append text, and Complete verifies, launches and closes the window.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Diagnostics;
using System.ComponentModel;

using Mibelix.Banco.Wizard;
using Mibelix.Banco.Sockets;

namespace Mibelix.Banco.Update
{
	/// <summary>
	/// Interaction logic for Download.xaml
	/// </summary>
	public partial class Download : MibelixWizardPage
	{
		public Download()
		{
			this.InitializeComponent();

            
        }

        public void Init(MainWindow wiz, clsUpdate upd)
        {
            mUpdate = upd;
            mWiz = wiz;
        }

        private clsUpdate mUpdate;

        MibelixSocket mSock;

        private MainWindow mWiz;
        /// <summary>
        /// Set only by the cancel button and checked first in mSock_Complete, so a cancelled
        /// download never reaches the signature check or the process start.
        /// </summary>
        bool mCancel = false;
        private void mSock_OnInformation(string description)
        {
            AddText(description);
        }

        private void mSock_OnError(int code, string description, string source)
        {
            AddText(description);
            MessageBox.Show("Fehler:\n" + description);
        }

        private void mSock_Progress(int percent)
        {
            prgBar.Value = percent;
            lblPercent.Content = percent.ToString() + " %";

        }

        private void mSock_Complete()
        {
            if (mCancel) return;

            AddText("Download erfolgreich beendet");
            prgBar.Value = 100;
            lblPercent.Content = "100 %";

            // The window closes whether or not the signature passes; on failure UpdateStarted
            // stays false, which is what the wizard's caller receives.
            if (clsCheckSignature.Check(mUpdate.UpdatePath + mUpdate.FileName))
            {
                mWiz.UpdateStarted = true;

                Log.Add("Starte Update " + mUpdate.FileName);
                Process.Start(new ProcessStartInfo(mUpdate.UpdatePath + mUpdate.FileName));
            }

            mWiz.Close();
        }

        public Grid GetGrid()
        {
            return grd;
        }

        public override bool OnLoad()
        {
            mSock = new MibelixSocket();
            Mibelix.Banco.Option.BralaLia.SetProxy(mSock);
            mSock.Complete += mSock_Complete;
            mSock.Progress += mSock_Progress;
            mSock.OnError += mSock_OnError;
            mSock.OnInformation += mSock_OnInformation;
            AddText("Download starten");
            AddText("https://www.updates.example/Update/Update10/" + mUpdate.FileName);
            mSock.Download("https://www.updates.example/Update/Update10/" + mUpdate.FileName, mUpdate.UpdatePath + mUpdate.FileName);
            AddText("Download gestartet");
            // Wizard buttons 0 and 1 are disabled for the rest of this page's life; nothing here
            // turns them back on.
            mWiz.wiz.EnableButton(0, false);
            mWiz.wiz.EnableButton(1, false);
            return true;
        }

        public override bool Plausi()
        {
            return true;
        }


        private void MibelixWizardPage_Closing(object sender, CancelEventArgs e)
        {
            mUpdate = null;
        }

        private void AddText(string Text)
        {
            txtProgress.AppendText(Text + "\n");
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            mCancel = true;
            AddText("Download abgebrochen");
            mSock.CancelDownload();
        }
    }

}
