/*
 * Wizard page that lists the chip card readers reported by the card interface and lets the user
 * choose a reader and either the PC/SC or the CT-API protocol. ShowAvailableReaders fills the list
 * and Global.gReaders. Plausi stores the chosen name in Global.gReader after a trial connect, sets
 * Global.bFromProtokoll, which the auto-detection page reads when it loads, and clears that page's
 * grid. SetProtokoll restores the protocol from the stored settings, and the radio buttons set
 * Global.gProtokoll and call Global.gfrm.SetWizard.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Chipcard;
using Mibelix.Banco.Controls;

namespace Mibelix.Banco.CardReader
{
	public partial class Protokoll: MibelixWizardPage
	{

		public Protokoll()
		{
			this.InitializeComponent();
		}

		public Grid GetGrid()
		{
			return grd;
		}

		/// <summary>
		/// Aufruf OnLoad
		/// </summary>
		/// <returns></returns>
		public override bool OnLoad()
		{
			Global.gfrm.wiz.Rotate = false;
			ShowAvailableReaders();
			return true;
		}

		/// <summary>
		/// Aufruf Plausi
		/// </summary>
		/// <returns></returns>
		public override bool Plausi()
		{
			// Without any reader the page cannot pass.
			if(Global.gReaders == null || Global.gReaders.Count() < 1)
				return false;

			// ShowAvailableReaders selects index 0, so there is a selection whenever readers were
			// listed.
			Global.gReader = lstReaders.Items[lstReaders.SelectedIndex].ToString();

			// Any connection left over from earlier is disconnected and closed before the trial
			// connect.
			if(Global.gAktReader != null)
			{
				if(Global.gAktReader.iCard != null)
				{
					if(Global.gAktReader.Connected)
						Global.gAktReader.Disconnect();
				}
			}
			try
			{
				if(Global.gAktReader != null)
					Global.gAktReader.CloseConnection();

				// Trial connect to the chosen reader; the reader is disposed at the end of the
				// using block, and any exception fails the page.
				using(Global.gAktReader = new MibelixCardReader())
				{
					Global.gAktReader.iCard.Connect(Global.gReader, SHARE.Shared, PROTOCOL.anyProcol);
					if(Global.gAktReader.Connected)
						Global.gAktReader.Disconnect();
				}
			}
			catch(Exception e)
			{
				Global.WriteLog("Protokoll", "Plausi", e.Message);
				MessageBox.Show(e.ToString(), "Protokoll", MessageBoxButton.OK, MessageBoxImage.Hand);
				return false;
			}
			// Clears the auto-detection grid so rows from an earlier run are not shown again.
			Global.gfrm.ae.grdReaders.Items.Clear();
			Global.WriteLog("Protokoll", "Reader", Global.gReader);
			Global.bFromProtokoll = true;
			return true;
		}

		/// <summary>
		/// Protokoll aus Seriaizer holen
		/// </summary>
		public void SetProtokoll()
		{
			// A negative index means no reader has been stored yet, so PC/SC is used; otherwise
			// the first stored reader's UsePCSC flag decides.
			if(Global.ReaderInd < 0)						//Noch Standard im Serializer
			{
				Global.gProtokoll = Global.eProtokoll.pcsc;	//Standard bei Option erweitert
				rbPCSC.IsChecked = true;
			}
			else
			{
				if(Global.mSerializer.AllUsers.Readers.Reader[0].UsePCSC)
					Global.gProtokoll = Global.eProtokoll.pcsc;
				else
					Global.gProtokoll = Global.eProtokoll.ctapi;

				if(Global.gProtokoll == Global.eProtokoll.ctapi)
					rbCTAPI.IsChecked = true;
				else
					rbPCSC.IsChecked = true;
			}
		}

		public void  ShowAvailableReaders()
		{
			lstReaders.Items.Clear();
			// A temporary reader is used only to query the reader names; Global.gAktReader is null
			// afterwards.
			using(Global.gAktReader = new MibelixCardReader())
			{
				Global.gReaders = Global.gAktReader.iCard.ListReaders();
				Global.gAktReader.iCard.Disconnect(DISCONNECT.Reset);
			}
			Global.gAktReader = null;
			String s = "";
			string sTitel = "Bitte wählen Sie, ob die Kommunikation zum Chipkartenleser " + Environment.NewLine +
											"über das PC/SC- oder CT-API-Protokoll stattfinden soll.";
			if(Global.gReaders == null || Global.gReaders.Count() < 1)
			{
				s = "Es konnte kein Chipkartenleser gefunden werden.\n\nBitte installieren Sie ggf. die Chipkartenleser-Software erneut";
				rbPCSC.Visibility = Visibility.Hidden;
				rbCTAPI.Visibility = Visibility.Hidden;
				lstReaders.Visibility = Visibility.Hidden;
				lblProtokoll.Visibility = Visibility.Hidden;
				Global.WriteLog("Protokoll", "Reader", "Es konnte kein Chipkartenleser gefunden werden");
				lblInfo.Content = s;
				// With no reader, the protocol controls are hidden and wizard button 1 is
				// disabled.
				Global.gfrm.wiz.EnableButton(1, false);
			}
			else
			{
				if(Global.gReaders.Count() < 2)
				{
					s = "Das folgende Kartenlesergerät wurden auf dem Rechner gefunden.\n\n";
					Global.WriteLog("Protokoll", "Reader", Global.gReaders[0]);
				}
				else
				{
					s = "Folgende Kartenlesergeräte wurde auf dem Rechner gefunden.\r\nBitte wählen Sie einen Kartenleser aus.\n\n";
					for(Int32 i = 0; i < Global.gReaders.Count(); i++)
					{
						Global.WriteLog("Protokoll", "Reader " + (i + 1).ToString(), Global.gReaders[i]);
					}
				}
				Global.gfrm.wiz.EnableButton(1, true);
				rbPCSC.Visibility = Visibility.Visible;
				rbCTAPI.Visibility = Visibility.Visible;
				lstReaders.Visibility = Visibility.Visible;
				lblProtokoll.Visibility = Visibility.Visible;
				lblInfo.Content = s;
				lblProtokoll.Content = sTitel;
				foreach(String s1 in Global.gReaders)
				{
					lstReaders.Items.Add(s1);
				}
				lstReaders.SelectedIndex = 0;
			}
		}

		private void rbCTAPI_Click(object sender, RoutedEventArgs e)
		{
			Global.gProtokoll = Global.eProtokoll.ctapi;
			Global.gfrm.SetWizard();
		}

		private void rbPCSC_Click(object sender, RoutedEventArgs e)
		{
			Global.gProtokoll = Global.eProtokoll.pcsc;
			Global.gfrm.SetWizard();
		}

	}
}
