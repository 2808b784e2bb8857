/*
 * Wizard start page that fetches the update information and lets the user continue only when an
 * update exists. Init must supply the wizard and the clsUpdate object before OnLoad runs. OnLoad
 * disables Next, subscribes to DownloadFinished and starts DownloadIni. The handler does its work
 * through Dispatcher.Invoke, unsubscribes, calls CheckUpdate and then sets the text and the Next
 * button. Plausi repeats that result, and closing the page clears mUpdate so that a late callback
 * does nothing.
 */
using System;
using System.ComponentModel;
using System.Windows;

using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Update
{
	/// <summary>
	/// Willkommensseite des Update-Assistenten: lädt die update.ini und zeigt, ob ein Update vorliegt.
	/// Weiter geht es nur, wenn ein Update verfügbar ist.
	/// </summary>
	public partial class Start : MibelixWizardPage
	{
		private clsUpdate mUpdate = null;
		private MainWindow mWiz = null;
		private bool mbUpdate = false;

		public Start()
		{
			InitializeComponent();
		}
		//#################################################################################################
		public void Init(MainWindow wiz, clsUpdate upd)
		{
			mWiz = wiz;
			mUpdate = upd;
		}
		//#################################################################################################
		public System.Windows.Controls.Grid GetGrid()
		{
			return grd;
		}
		//#################################################################################################
		public override bool OnLoad()
		{
			Log.Add("Start.OnLoad");
			mbUpdate = false;
			lblInfo.Text = "Update-Informationen werden geladen ...";
			mWiz.wiz.EnableButton(MibelixWizardButton.NEXT, false);
			// Subscribed before DownloadIni is called so that the completion cannot arrive before
			// a handler is attached. The handler removes itself, so each load leaves at most one
			// subscription.
			mUpdate.DownloadFinished += Update_DownloadFinished;
			mUpdate.DownloadIni();
			return true;
		}
		//#################################################################################################
		private void Update_DownloadFinished()
		{
			Dispatcher.Invoke(new Action(() =>
			{
				if (mUpdate == null) return;
				mUpdate.DownloadFinished -= Update_DownloadFinished;
				mbUpdate = mUpdate.CheckUpdate();
				Log.Add("UpdateExists = " + mbUpdate.ToString());
				if (mbUpdate)
					lblInfo.Text = "Ein Update (Version " + mUpdate.Version + " vom " + mUpdate.FileDate + ") ist verfügbar." + Environment.NewLine + "Klicken Sie auf 'Weiter', um die Details anzuzeigen.";
				else if (mUpdate.IsVersionToOld)
					lblInfo.Text = "Für Ihre installierte Version ist kein Update mehr verfügbar. Bitte installieren Sie die aktuelle Version.";
				else
					lblInfo.Text = "Ihre Version ist aktuell. Es ist kein Update verfügbar.";
				mWiz.wiz.EnableButton(MibelixWizardButton.NEXT, mbUpdate);
			}));
		}
		//#################################################################################################
		public override bool Plausi()
		{
			return mbUpdate;
		}
		//####################################################################################
		private void MibelixWizardPage_Closing(object sender, CancelEventArgs e)
		{
			// A DownloadFinished arriving after closing finds null and returns at once.
			mUpdate = null;
		}
	}
}
