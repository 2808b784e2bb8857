/*
 * Shows a pending update's file date, size in MB, list of changes and information link on a wizard
 * page. Init must hand in the clsUpdate before OnLoad reads it, and closing the page drops that
 * reference again.
 */
using Mibelix.Banco.Wizard;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace Mibelix.Banco.Update
{
	/// <summary>
	/// Interaction logic for Daten.xaml
	/// </summary>
	public partial class Daten : MibelixWizardPage
	{
		private clsUpdate mUpdate = null;

		public Daten()
		{
			InitializeComponent();
		}
		//#################################################################################################
		public void Init(clsUpdate upd)
		{
			// Stored only; nothing is read until OnLoad.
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
			try
			{
				Log.Add("Daten.OnLoad");
				Log.Add("Datum = " + mUpdate.FileDate);
				Log.Add("Größe = " + mUpdate.Size);
				Log.Add("InfoURL = " + mUpdate.InfoUrl);

				lblDatum.Content = "Datum: " + mUpdate.FileDate;
				lblSize.Content = "Größe: " + mUpdate.Size + " MB";
				// Cleared first so a repeated OnLoad does not list the changes twice.
				lstChanges.Items.Clear();
				foreach (string entry in mUpdate.Changes)
				{
					lstChanges.Items.Add(entry);
				}
				// Throws on a null or relative address; the catch then reports it and returns
				// false, though date and size are already shown.
				lnkInfos.NavigateUri = new System.Uri(mUpdate.InfoUrl);
				return true;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString(), "Update.Daten.OnLoad");
				return false;
			}
		}
		//#################################################################################################
		public override bool Plausi()
		{
			// No input to check, so the wizard may always move on.
			return true;
		}
		//####################################################################################
		private void MibelixWizardPage_Closing(object sender, CancelEventArgs e)
		{
			mUpdate = null;
		}
		//#################################################################################
		private void lnkInfos_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
			// Marks the event handled so it is not routed any further.
			e.Handled = true;
		}
	}
}
