/*
 * Wizard page that finds chip card readers and lets the user pick a default one. OnLoad copies the
 * timeouts from Global into the page, and also the reader name when it was chosen on the protocol
 * page. StartAutoErkennung then empties Global.glReader and checks readers. Under CT-API it tries
 * every ct*.dll driver in the system folders; under PC/SC it connects only to the reader named in
 * Global.gReader. Each working reader adds one clsLeser row to grdReaders and one
 * MibelixCardReader to Global.glReader, so the row index matches the list index. Grid clicks set
 * the default row and switch capability flags, and Plausi stores the default reader and the
 * timeouts through Global.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.IO;
using Mibelix.Banco.Chipcard;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Controls;

namespace Mibelix.Banco.CardReader
{
	public partial class AutoErkennung : MibelixWizardPage
	{
		/// <summary>
		/// Set from the progress dialog's Canceled flag; once true, the CT-API driver scan stops at
		/// the next driver file.
		/// </summary>
		bool mCancel = false;
		/// <summary>
		/// Manufacturer names that GetHersteller compares, in this order, with reader names; the
		/// first match wins.
		/// </summary>
		private string[] Hersteller = new string[] {"Reiner","Kobil","Cherry","Omnikey","SCM Microsystems"};
		/// <summary>
		/// True when the CT-API scan found no working driver and a manual page was added; Plausi
		/// then accepts the page without a default reader.
		/// </summary>
		private bool bManuel;
		/// <summary>
		/// Progress dialog shown during the CT-API scan; while it is null, SetProgress and
		/// CloseProgress do nothing.
		/// </summary>
		private MibelixProgress prg;

		public AutoErkennung()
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
			// When coming from the protocol page, show the reader chosen there and clear the hint
			// text.
			if(Global.bFromProtokoll)
			{
				lblReader.Content = "Kartenleser: " + Global.gReader;
				lblInfo.Content = "";
			}
			txtT1.Text = Global.gTime1;
			txtT2.Text = Global.gTime2;
			// Marks auto-detection as running; StartAutoErkennung clears the flag when it
			// finishes.
			Global.bAuto = true;

			return true;
		}

		/// <summary>
		/// Aufruf Plausi
		/// </summary>
		/// <returns></returns>
		public override bool Plausi()
		{
			bool bChecked = false;
			Int32 iInd = 0;

			// The manual path has no rows to check, so the page passes at once.
			if(bManuel == true)
			{
				Global.bFromProtokoll = false;
				return true;
			}

			if(grdReaders.Items == null)
				return false;

			// Finds the first row flagged as default and selects it. iInd then holds its index,
			// which also indexes Global.glReader because rows and readers are added in pairs.
			foreach(clsLeser l in grdReaders.Items)
			{
				if(l.isStandard)
				{
					bChecked = true;
					grdReaders.SelectedIndex = iInd;
					break;
				}
				iInd++;
			}
			if(bChecked == false)
			{
				MessageBox.Show("Bitte markieren Sie Ihren gewünschten Standardleser und klicken Sie auf 'Fertigstellen'", "Kartenleser einrichten", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return false;
			}
			// The timeouts are stored only once a default reader is present.
			Global.gTime1 = txtT1.Text;
			Global.gTime2 = txtT2.Text;

			//Leser weghängen, für den der Standardeintrag gesetzt wurde
			clsLeser c = (clsLeser)grdReaders.Items[grdReaders.SelectedIndex];
			Global.gAktReader = Global.glReader[iInd];
			bool bResult = Global.WriteSerializer(c);

			Global.gfrm.wiz.Rotate = false;
			// Rotation is switched on only when Global.gReaders lists more than one reader, unless
			// both Global.bHBCI and Global.bPINTAN are set.
			if(Global.gReaders.Count() > 1)
			{
				if(!(Global.bHBCI && Global.bPINTAN))
				{
					Global.gfrm.wiz.Rotate = true;
				}
				
			}

			// The page passes only if Global.WriteSerializer reports success for the chosen row.
			return bResult;
		}

		/// <summary>
		/// AutoErkennung einleiten
		/// </summary>
		public void StartAutoErkennung()
		{
			if(DoAutoErkennung() == true)
			{
				// PC/SC always yields a single row, so the hint asks only for driver options; with
				// several CT-API rows it asks for a default reader.
				if(Global.gProtokoll == Global.eProtokoll.pcsc || grdReaders.Items.Count == 1)
					lblInfo.Content = "Wählen Sie den gewünschten Gerätetreiber aus der Liste aus." + Environment.NewLine +
												"Aktivieren Sie 'Sichere PIN' wenn Sie die Eingabe über die Kartenleser-Tastatur wünschen." + Environment.NewLine + 
												"Klicken Sie auf 'Fertigstellen' um die Kartenleser-Einrichtung zu speichern.";
				else
					lblInfo.Content = "Bitte markieren Sie Ihren gewünschten Standardleser und klicken Sie auf" + Environment.NewLine +
											"'Fertigstellen'";
			}
			// Cleared even when detection failed.
			Global.bAuto = false;
		}

		/// <summary>
		/// Unterscheiden in welchem Protokoll man ist
		/// </summary>
		/// <returns></returns>
		public bool DoAutoErkennung()
		{
			// The list is emptied and replaced, so results from an earlier run never mix with this
			// one.
			Global.glReader.Clear();
			Global.glReader = new List<MibelixCardReader>();

			if(Global.gProtokoll == Global.eProtokoll.ctapi)
				return DoAutoErkennungCTAPI();
			else
				return DoAutoErkennungPCSC();
		}

		/// <summary>
		/// AutoErkennung im CTAPI-Protokoll
		/// </summary>
		/// <returns></returns>
		private bool DoAutoErkennungCTAPI()
		{
			string sTreiber = "";

			try
			{
				// Column 1 and the test label are shown only for CT-API.
				grdReaders.Columns[1].Visibility = Visibility.Visible;
				lblTest.Visibility = Visibility.Visible;
				string sSystem = "";
				clsLeser l = null;

				NewProgress("Kartenleser für BanCo einrichten", "", false);

				Global.WriteLog("AutoErkennung-CTAPI", "Start", "");
				Global.gAktReader = new MibelixCardReader();

				//Anzahl der CT-API-Treiber
				int iCount = 0;
				// Counts the drivers loaded in the second pass, for the progress percentage.
				int iCount1 = 1;

				// The first pass only counts loadable drivers in the system folder and in the
				// 32-bit system folder, so the second pass can show progress against that total.
				for(int i=0;i<2;i++)
				{
					if(i < 1)
						sSystem = System.Environment.SystemDirectory;
					else
						sSystem = Environment.GetFolderPath(System.Environment.SpecialFolder.SystemX86);


					foreach(string s in Directory.GetFiles(sSystem, "ct*.dll"))
					{
						if(Alfctapi.LoadCTAPITreiber(s) == true)
						{
							iCount++;
							Alfctapi.FreeCTAPITreiber();
						}
					}
				}

				for(int i=0;i<2;i++)
				{
					if(i < 1)
						sSystem = System.Environment.SystemDirectory;
					else
						sSystem = Environment.GetFolderPath(System.Environment.SpecialFolder.SystemX86);


					//Schleife über alle CT-API-Treiber im System
					foreach(string s in Directory.GetFiles(sSystem, "ct*.dll"))
					{
						// break leaves only this folder's loop; the next folder's loop then stops
						// at its first file because mCancel stays true.
						if(mCancel == true)
						{
							break;
						}
						Global.WriteLog("AutoErkennung-CTAPI - 1", "Treiber", s);
						Global.gAktReader = new MibelixCardReader();

						sTreiber = s;
						if(Alfctapi.LoadCTAPITreiber(s) == true)
						{
							// Integer percentage: with 3 loadable drivers the first gives 1*100/3
							// = 33 and the third gives 100.
							SetProgress(iCount1++ * 100 / iCount, s);
							
							mCancel = prg.Canceled;
							lblTest.Content = "Prüfe '" + s + "'";
							Global.WriteLog("AutoErkennung-CTAPI", "Treiber", s);
							//soweit ok soll nun getestet werden ob es auch mit einem kartenleser harmoniert
							if (Global.TestCTAPIReader() == true)
							{
								mCancel = prg.Canceled;
								Global.WriteLog("AutoErkennung-CTAPI", "Treiber", "Test OK");
								l = new clsLeser();
								l.Reader = Global.gReader;
								l.Driver = s;
								l.Port = "1";
								l.Hersteller = GetHersteller(l.Reader);

								//Ist es möglich eine Verbindung zum Kartenleser herzustellen?
								Global.gAktReader.iCard.Connect(Global.gReader, SHARE.Shared, PROTOCOL.anyProcol);
								// Without a connection this driver gets no row and the scan goes
								// on with the next file.
								if(!Global.gAktReader.Connected)
								{
									Global.WriteLog("AutoErkennung-CT-API", "IsConnected", "False");
									continue;
								}

								// Capabilities are checked while connected; HBCI is set to true
								// for every CT-API row that is added.
								l.isSecurePIN = Global.gAktReader.HasSPE();
								l.IsSecoder = Global.gAktReader.IsSecoder();
								l.IsHBCI = true;
								l.IsChipTAN = Global.gAktReader.IsChipTAN();

								Global.gAktReader.Disconnect();

								grdReaders.Items.Add(l);
								Global.glReader.Add(Global.gAktReader);
								Global.WriteLog("AutoErkennung-CTAPI", "Driver added", s);
								bManuel = false;
							}
							Global.WriteLog("AutoErkennung-CTAPI", "Treiber", "Release");
							Alfctapi.FreeCTAPITreiber();
							Global.gAktReader.Disconnect();
							Global.gAktReader.Dispose();
						}
					}
				}

				//Am Ende soll die Progressbar und das Modul mit der bereits verwendeten Kartenleser-Kombination geschlossen werden
				CloseProgress();
				lblTest.Visibility = Visibility.Hidden;

				// No row found: a manual page is appended, the next button is renamed, bManuel
				// lets Plausi pass, and the wizard moves on by itself.
				if(grdReaders.Items.Count < 1)
				{
					Global.gfrm.wiz.ChangeNextName(2, "Weiter >>");
					Global.gfrm.wiz.AddPage("Manuel", Global.gfrm.m, "Fertigstellen");
					bManuel = true;
					Global.WriteLog("AutoErkennung-CT-API", "keine passende Treiber-Chipkartenleser-Kombination", "");
					lblInfo.Content = "Es wurde keine passende Treiber-Chipkartenleser-Kombination gefunden";
					MessageBox.Show("Die automatische Erkennung konnte keine passende Treiber-Chipkartenleser-Kombination finden. \r\nBitte versuchen Sie den Kartenleser manuell einzurichten.", 
													"AutoErkennung", MessageBoxButton.OK, MessageBoxImage.Exclamation);

					Global.bAuto = false;
					Global.gfrm.wiz.WeiterClick();
				}
				else
				{
					lblInfo.Content = "Folgende Kartenlesertreiber wurde auf dem Rechner gefunden.";
					// Preselects the row whose driver equals the stored Global.gDriver.
					CheckStandard();
				}
			}
			catch(Exception e)
			{
				// Any exception closes the progress dialog and shows the driver being checked as
				// the message title.
				CloseProgress();
				Global.WriteLog("AutoErkennung-CT-API", "Catch", e.Message);
				MessageBox.Show(e.ToString(), sTreiber, MessageBoxButton.OK, MessageBoxImage.Hand);
				lblTest.Visibility = Visibility.Hidden;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Bei PC/SC ist eigentlich immer eindeutig, welcher Kartenleser gewählt ist
		/// </summary>
		/// <returns></returns>
		private bool DoAutoErkennungPCSC()
		{
			try
			{
				Global.WriteLog("AutoErkennung-PC/SC", "Start", "");
				// Checks only the reader chosen on the protocol page, so at most one row is added,
				// and it is marked as default at once.
				using(Global.gAktReader = new MibelixCardReader())
				{
					//Ist es möglich eine Verbindung zum Kartenleser herzustellen?
					Global.gAktReader.iCard.Connect(Global.gReader, SHARE.Shared, PROTOCOL.anyProcol);
					if(!Global.gAktReader.Connected)
					{
						Global.WriteLog("AutoErkennung-PC/SC", "IsConnected", "False");
						MessageBox.Show("Verbindung zur Chipkarte konnte nicht hergestellt werden", "Erkennung PC/SC", MessageBoxButton.OK, MessageBoxImage.Hand);
						return false;
					}

					clsLeser l = new clsLeser();
					l.Reader = Global.gReader;
					l.IsSecoder = Global.gAktReader.IsSecoder();
					l.IsHBCI = l.IsSecoder;			//Alle Secoder sind auch HBCI-fähig
					// Secure PIN entry is checked only for Secoder readers; for other readers
					// isSecurePIN is left unset here.
					if(l.IsHBCI)
					{
						l.isSecurePIN = Global.gAktReader.HasSPE();
					}
					// The reader name also serves as the driver name.
					l.Driver = Global.gReader;
					l.isStandard = true;
					l.Port = "1";
					l.IsChipTAN = Global.gAktReader.IsChipTAN();
					l.Hersteller = GetHersteller(l.Reader);
				
					grdReaders.Items.Add(l);
					Global.glReader.Add(Global.gAktReader);
				}
				Global.WriteLog("AutoErkennung: PC/SC", "Reader added", Global.gReader);
			}
			catch(Exception e )
			{
				MessageBox.Show(e.ToString(), "AutoErkennung", MessageBoxButton.OK, MessageBoxImage.Hand);
				Global.WriteLog("AutoErkennung-PC/SC", "Catch", e.ToString());
				return false;
			}
			return true;
		}

		/// <summary>
		/// Case-insensitive substring search: for example, a reader named 'usb kobil 1' yields
		/// 'Kobil'. Returns an empty string when no name matches.
		/// </summary>
		private string GetHersteller(string sReader)
		{
			foreach(string s in Hersteller)
			{
				if(sReader.ToUpper().IndexOf(s.ToUpper()) > -1)
					return s;
			}
			return "";
		}

		/// <summary>
		/// Column 0 works like a radio button: it clears the default flag on every row and sets it
		/// on the selected one. The last three columns switch chipTAN, HBCI and secure PIN on and
		/// off for the selected row. Any exception, such as a click with no current column or no
		/// selection, is ignored.
		/// </summary>
		private void grdReaders_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				DataGrid d = (DataGrid)sender;
				if(d.CurrentColumn.DisplayIndex == 0)
				{
					//nur den angeklickten Leser als Standard markieren, alle anderen auf false
					foreach(clsLeser l in grdReaders.Items)
					{
						l.isStandard = false;
					}

					clsLeser b = (clsLeser)grdReaders.Items[grdReaders.SelectedIndex];
					b.isStandard = true;
				}
				else if(d.CurrentColumn.DisplayIndex == d.Columns.Count - 1)
				{
					clsLeser b = (clsLeser)grdReaders.Items[grdReaders.SelectedIndex];
					b.IsChipTAN = !(b.IsChipTAN);
				}
				else if(d.CurrentColumn.DisplayIndex == d.Columns.Count - 2)
				{
					clsLeser b = (clsLeser)grdReaders.Items[grdReaders.SelectedIndex];
					b.IsHBCI = !(b.IsHBCI);
				}
				else if(d.CurrentColumn.DisplayIndex == d.Columns.Count - 3)
				{
					clsLeser b = (clsLeser)grdReaders.Items[grdReaders.SelectedIndex];
					b.isSecurePIN = !(b.isSecurePIN);
				}
			}
			catch{}
		}

		private void btnTimeout_Click(object sender, RoutedEventArgs e)
		{
			Timeout t = new Timeout(Global.gTime1, Global.gTime2);
			t.ShowDialog();
			// The times are copied back only if the dialog set a DialogResult.
			if(t.DialogResult != null)
			{
				Global.gTime1 = t.Time1;
				Global.gTime2 = t.Time2;
			}
		}

		/// <summary>
		/// Only the first matching row is flagged. With no match, no row is the default and Plausi
		/// refuses the page.
		/// </summary>
		private void CheckStandard()
		{
			foreach(clsLeser l in grdReaders.Items)
			{
				if(l.Driver == Global.gDriver)
				{
					l.isStandard = true;
					break;
				}
			}
		}

		#region TextBox-Checks
		/// <summary>
		/// Uses WPF Key enum values: D0 to D9 are 34 to 43, NumPad0 to NumPad9 are 74 to 83, and
		/// Back is 2. Any other key returns false.
		/// </summary>
		private bool ValidateNumber(int key)
		{
			//Ziffern und Ziffern im Num-Block
			if(key < 34 || key > 43 && key < 74 || key > 83)
			{
				if(key == 2)			//Rücktaste
					return true;
				else
					return false;
			}

			return true;
		}

		/// <summary>
		/// Turns the digit key into its value and appends it to the end of the current text. For
		/// example, text '5' plus D7 (41) gives 7, and '57' parses to 57, which is within 60. Keys
		/// below 3, including Back, always pass; text that does not parse as a short fails.
		/// </summary>
		private bool CheckMax(string sIN, int key, int max)
		{
			short i = 0;
			if(key < 3)					//Wird eh nicht eingegeben, sollte aber bereinigt werden
				return true;

			if(key < 44)
				key -= 34;
			else if(key < 84)
				key -= 74;
			else
				return false;

			if(short.TryParse((sIN + key.ToString()), out i))
				return (i <= max);
			else
				return false;
		}

		private void txtT1_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			bool bValid = ValidateNumber((int)e.Key);
			if(bValid)
				e.Handled = !CheckMax(txtT1.Text, (int)e.Key, 60);
		}

		private void txtT2_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			bool bValid = ValidateNumber((int)e.Key);
			if (bValid)
				e.Handled = !CheckMax(txtT2.Text, (int)e.Key, 15);
		}
		#endregion

		private void Image_MouseDown(object sender, MouseButtonEventArgs e)
		{
			string s = "MIBELIX-BanCo 8 unterstützt den Secoder-Standard für Chipkartenlesegeräte, " +
				"sofern das Kreditinstitut und Ihr Chipkartenlesegerät dieses Format ebenfalls unterstützen. Der Secoder-Standard wurde vom deutschen Zentralen Kreditausschuss (ZKA) entwickelt. Er" +
				" zeichnet sich durch besondere Sicherheitsmerkmale aus: eine eingebaute Firewall," +
				" die die Karte und die Geheimzahl des Nutzers schützt und ein Display, das die" +
				" Transaktionsdaten (Zahlungsempfänger und Betrag) zur Kontrolle anzeigt. Das " +
				"Secoder-Verfahren muss von der jeweiligen Bank sowie der Homebanking-Software " +
				"aktiv unterstützt werden. " +
				"Außerdem ist die Eingabe der PIN auf dem Lesegerät zwingend. Da der Secoder-Standard zwingend Tastatur und Display vorsieht, entsprechen derartige Kartenleser" +
				" immer auch mindestens der Sicherheitsklasse 3.";

			MessageBox.Show(s, "Secoder", MessageBoxButton.OK, MessageBoxImage.Asterisk);
		}

		private void imgHBCI_MouseDown(object sender, MouseButtonEventArgs e)
		{
			string sText = "MIBELIX-BanCo kann gleichzeitig zwei Kartenlesergeräte unterstützen, einen Kartenleser für das HBCI-Verfahren mit Chipkarte und einen für das chipTAN-USB Verfahren.\r\n\r\n" + 
										" Aktivieren Sie diese Option falls Sie den gewählten Kartenleser für das HBCI-Verfahren mit Chipkarte verwenden möchten." +
										"\r\n\r\nFalls die Option „ChipTAN-USB“ bei der automatischen Erkennung aktiviert wurde, bedeutet dies, dass dieser Kartenleser auch für das chipTAN-USB Verfahren verwendet werden kann.";
			MessageBox.Show(sText, "HBCI Kartenleser", MessageBoxButton.OK, MessageBoxImage.Asterisk);
		}

		private void imgChipTAN_MouseDown(object sender, MouseButtonEventArgs e)
		{
			string sText = "MIBELIX-BanCo kann gleichzeitig zwei Kartenlesergeräte unterstützen, einen Kartenleser für das HBCI-Verfahren mit Chipkarte und einen für das chipTAN-USB Verfahren.\r\n\r\n" +
										"Aktivieren Sie diese Option falls Sie den gewählten Kartenleser für das chipTAN-USB Verfahren verwenden möchten." +
										"\r\n\r\nFalls die Option „HBCI“ bei der automatischen Erkennung aktiviert wurde, bedeutet dies, dass dieser Kartenleser auch für das HBCI-Verfahren mit Chipkarte verwendet werden kann.";
			MessageBox.Show(sText, "chipTAN-USB Kartenleser", MessageBoxButton.OK, MessageBoxImage.Asterisk);
		}

		/// <summary>
		/// mCancel is reset from the new dialog's Canceled flag.
		/// </summary>
		public void NewProgress(string sTitel, string sText, bool bCancel)
		{
			prg = new MibelixProgress(sTitel, sText, bCancel);
			prg.MinWidth = 400;
			mCancel = prg.Canceled;
			prg.Show();
		}

		/// <summary>
		/// Progress-Dialog schließen.
		/// </summary>
		public void CloseProgress()
		{
			if(prg == null)
				return;

			prg.Close();
			prg = null;
		}

		public void SetProgress(double iPcnt, string Text = "")
		{
			if(prg == null)
				return;

			prg.Progress = iPcnt;
			prg.Text = Text;

		}
	}
}
