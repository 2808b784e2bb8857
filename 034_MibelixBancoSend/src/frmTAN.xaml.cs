/*
 * Shows a TAN dialog for one bank order and hands the outcome back through the public fields
 * Result and TAN. The caller fills BankID, Challenge, ChaText, ChaHHD, Grafik, CardNr, AuftrDaten
 * and Modus before showing it. Window_Loaded then renders the challenge text, sizes the window and
 * fills the order summary. Depending on Modus it also shows a flicker code, a photo or QR image, a
 * chipTAN USB reader flow or a decoupled wait panel. System.Timers timers defer or repeat work,
 * and their callbacks reach the UI through the Dispatcher, while the public DecoupledStatus and
 * DecoupledFinished let other code report a decoupled release check.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.OpticTanWpf;
using Mibelix.Banco.Option;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Sepa;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.WpfControls;
using System.Timers;
using System.Windows.Interop;
using System.IO;
using Mibelix.Banco.Chipcard;


namespace Mibelix.Banco.Send
{
    /// <summary>
    /// TAN-Eingabe
    /// </summary>
    public partial class frmTAN : Window
	{
		/// <summary>
		/// Selects which TAN procedure the dialog renders; GetGrafikSize, LoadPos and zeigeGrafik
		/// branch on it, and Zweischritt means no graphic column at all.
		/// </summary>
		public enum eModus : int
		{
			  ChipUsb			= 0
			, Optic				= 1
			, Photo				= 2
			, QR				= 3
			, Zweischritt		= 4
			, OpticToUSB		= 5
			, Decoupled			= 6
			, ChipUsbVonManuell = 7
			, PinTest			= 8
		}

		/// <summary>
		/// Compared against each account's BankID to find the institute name for the
		/// account-management orders in zeigeDaten.
		/// </summary>
		public int		BankID;
		/// <summary>
		/// Outcome read by the caller after closing: true only through OK or DecoupledFinished,
		/// reset to false in Window_Loaded and by Cancel.
		/// </summary>
		public bool		Result;
		/// <summary>
		/// Trimmed TAN from the password box, or the literal "ok" after a decoupled release;
		/// Window_Loaded resets it to empty.
		/// </summary>
		public string	TAN;
		/// <summary>
		/// Order text for the rich text box; its &lt;br&gt;, &lt;b&gt;, &lt;/b&gt; and &lt;p&gt;
		/// markup is turned into formatting by SetChallengeText, an empty string hides the box, and
		/// its length drives SetHeight, which reads Length directly, so it must not be null.
		/// </summary>
		public string	Challenge;
		public string	ChaText;
		/// <summary>
		/// Encoded challenge for the graphic modes: HHD flicker data for Optic, Base64 image data
		/// for Photo and QR when Grafik is null, reader data for ChipUsb; blank means no graphic
		/// column.
		/// </summary>
		public string	ChaHHD;
		public string	CardNr;
		/// <summary>
		/// Applied as the TAN box's MaxLength only when a challenge text is present.
		/// </summary>
		public int		TANMaxLen;
		/// <summary>
		/// Raw image bytes for photoTAN or QR; when set they win over decoding ChaHHD as Base64.
		/// </summary>
		public byte[]	Grafik = null;
		// Für decoupled
		System.Timers.Timer mTimer = null;
		/// <summary>
		/// Seconds left until the next automatic decoupled status check; it drops by one per tick
		/// and is reset to 5 after each check.
		/// </summary>
		Int32				decoupledCounter = 5;
		// optisch
		public MibelixAuftrag AuftrDaten;
		public eModus Modus;
		/// <summary>
		/// Reader identifier passed to every MibelixChipTANUSB call.
		/// </summary>
		public string Kartenleser = "";

		/// <summary>
		/// Width of the text side, 550 on work areas narrower than 1100 pixels and 700 otherwise;
		/// set only when a graphic is shown.
		/// </summary>
		private double BaseWidth;
		/// <summary>
		/// Width of the graphic column, 0 without a graphic; LoadPos reads it, so GetGrafikSize has
		/// to run first.
		/// </summary>
		double colWidthGrafik;

		public frmTAN()
		{
			Log.Add("frmTAN: Konstruktor");
			InitializeComponent();

			Owner = Global.Owner;

			// The background image URI comes from the settings; BeginInit and EndInit bracket the
			// source assignment so the image is built once the URI is set.
			BitmapImage img = new BitmapImage();
			img.BeginInit();
			img.UriSource = new Uri(BralaLia.GetSetting(BralaLia.mibelixSettings.BgFarbe));
			img.EndInit();

			this.imgBack.Source = img;
			this.imgBack.Stretch = Stretch.Fill;

			// The challenge box and flicker control get the same brush so they blend into the
			// window.
			this.Background	= BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.Clr_SendTANBackGround);
			this.txtChallenge.Background = this.Background;
			this.optTanCtrl.Background = this.Background;

		}

		private void cmdCancel_Click(object sender, RoutedEventArgs e)
		{
			// The timer is stopped first so no decoupled check or deferred chipTAN start fires
			// while the question box is open.
			if (mTimer != null)
			{
				mTimer.Stop();
				Log.Add("frmTAN: Timer stop");
			}
			Log.Add("frmTAN: Cancel clicked");
			if (Modus == eModus.Decoupled)
			{
				// In decoupled mode the order may still be released in the bank's app, so the user
				// may keep waiting; Yes restarts the countdown unless manual checking is on and
				// leaves the window open with Result unchanged.
				if (MessageBox.Show( "Damit MIBELIX-BanCo den Status des Auftrags korrekt ermitteln kann brechen Sie den Vorgang bitte in der App ab." + Environment.NewLine
					+ Environment.NewLine
					+ "Möchten Sie auf die Rückmeldung durch das Institut warten?", "Abbrechen", MessageBoxButton.YesNo, MessageBoxImage.Question)
					== MessageBoxResult.Yes)
				{
					Log.Add("Decoupled: Auf Antwort Institut warten");
					if (!BralaLia.Flag.DecoupledManuell) 
					{ 
						Log.Add("Decoupled: Timer wieder starten"); 
						mTimer.Start();
					}
					e.Handled = true;
					return;
				}
			}
			Result = false;
			Close ();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Restores only the saved position; the size is computed below.
			BralaLia.FormLoadOnlyPos("SendTANForm", this);
			this.txtTAN.IsChecked = BralaLia.Flag.ShowTan;
			this.txtTAN.UseUpperCase = BralaLia.Flag.TANGrossbuchstaben;
			// Without order text only a generic title is shown and the rich text box is hidden.
			if (Challenge == "")
			{
				this.tbTitel.Text = "Ihr Institut hat für diesen Auftrag eine TAN angefordert.";
				this.txtChallenge.Visibility = Visibility.Hidden;
			}
			else
			{	// Challenge ( = Auftragstext) immer anzeigen
				this.tbTitel.Text = "Bitte geben Sie für den unten stehenden Auftrag die angeforderte TAN ein:";
				// In decoupled mode the label keeps its XAML text instead of ChaText.
				if (!(Modus == eModus.Decoupled)) 
				{
					this.tbChallengeLabel.Text = ChaText;
				}
					this.txtTAN.MaxLength = TANMaxLen;
				SetChallengeText ();
				this.txtChallenge.Visibility = Visibility.Visible;
				this.tbChallengeLabel.Visibility = Visibility.Visible;
				this.txtChallenge.Foreground = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.Clr_SendTANAufrText);
			}
			// Reset here so a window closed any way other than OK or DecoupledFinished reports
			// failure.
			Result = false;
			TAN = "";
			// SetHeight needs Challenge, zeigeDaten lays out the columns and starts any mode
			// timer, and focus goes to the TAN box last, after the Caps Lock warning.
			SetHeight ();
			zeigeDaten ();
			CheckCapsLock ();
			txtTAN.SetFocus ();
		}

		private void cmdOk_Click(object sender, RoutedEventArgs e)
		{
			Log.Add("frmTAN: OK clicked");
			OK();
		}

		private void Window_Unloaded(object sender, RoutedEventArgs e)
		{
			// Persists the show-TAN, HHD 1.4 and uppercase choices for the next dialog.
			BralaLia.SetFlag(BralaLia.mibelixFlags.ShowTAN, this.txtTAN.IsChecked);
			BralaLia.Flag.UseChipTANHHD14 = this.chkChipUsbHhd14.IsChecked.Value;
			BralaLia.Flag.TANGrossbuchstaben = this.txtTAN.UseUpperCase;
		}

		private void MibelixFormBase_Closed(object sender, EventArgs e)
		{
			Log.Add("frmTAN Closed");
			BralaLia.FormSavePos("SendTANForm", this);
		}
	
		private void OK()
		{
			Log.Add("frmTAN: OK");
			Result = true;
			// Surrounding blanks are dropped; only the length reaches the log, never the TAN
			// itself.
			TAN = txtTAN.Password.Trim();
			Log.Add("frmTAN: TAN-Länge = " + TAN.Length.ToString());
			Close ();
		}
		private void SetHeight()
		{
			// Uses the work area of the screen the window is on, found through its Win32 handle.
			int ScreenHeight = System.Windows.Forms.Screen.FromHandle((new WindowInteropHelper(this).Handle)).WorkingArea.Height;
			Log.Add("TAN SetHeight: screenHeight = " + ScreenHeight.ToString() + " / Challenge.Length = " + Challenge.Length.ToString());
			// Long order texts get a taller window on taller screens: 350 characters on a 1040
			// pixel work area give 800, on 850 give 730, on 750 give 640; 250 characters on 750
			// give 640. Short texts and work areas of 700 pixels or less keep the XAML height.
			if (Challenge.Length > 300)
			{
				if (ScreenHeight > 900) { this.Height = 800; }
				else if (ScreenHeight > 800) { this.Height = 730; }
				else if (ScreenHeight > 700) { this.Height = 640; }
			}
			else if (Challenge.Length > 200)
			{
				if (ScreenHeight > 700) { this.Height = 640; }
			}
		}

		/// <summary>
		/// prüft auf aktivierte Feststelltaste
		/// </summary>
		private void CheckCapsLock()
		{
			// The warning appears only when message boxes are enabled, and the same flag is passed
			// on to MsgBox.
			if (BralaLia.GetFlag(BralaLia.mibelixFlags.ShowMsgBoxes))
			{
				if (Keyboard.IsKeyToggled(System.Windows.Input.Key.CapsLock))
				{
					string Msg = "Die Feststelltaste ist aktiviert." + Environment.NewLine
						+ Environment.NewLine
						+ "Sie sollten die Feststelltaste deaktivieren, bevor Sie die TAN eingeben.";
					BralaLia.MsgBox(Msg, "Feststelltaste ist aktiviert", MessageBoxButton.OK, MessageBoxImage.Exclamation, BralaLia.mibelixFlags.ShowMsgBoxes);
				}
			}
		}

		// optisches Verfahren
		private void ShowOpticTAN(String ChaHHD)
		{
			Log.Add("ChallengeHHD: >" + ChaHHD + "<");
			string hhdVersion;
			string startcode;
			string param1;
			string param2;
			string param3;

			// Only a successful split reaches the flicker control; a failure leaves it empty and
			// is just logged.
			if (SplitChallengeHHD(ChaHHD, out hhdVersion, out startcode, out param1, out param2, out param3))
			{
				Log.Add("HHDVersion: " + hhdVersion);
				Log.Add("StartCode : " + startcode);
				Log.Add("Param1    : " + param1);
				Log.Add("Param2    : " + param2);
				Log.Add("Param3    : " + param3);
				Log.Add("ShowOptic");
				optTanCtrl.ShowOptic(hhdVersion, startcode, param1, param2, param3);
			}
			else
			{
				Log.Add("SplitChallengeHHD: False");
			}
		}

		//photoTAN
		private void ShowPhotoTAN()
		{
			// Prefers the delivered image bytes; otherwise ChaHHD is treated as Base64 image data,
			// but only when it is longer than 20 characters.
			if (Grafik != null)
			{
				Log.Add("  ShowPhotoTAN aus Grafik : " + Grafik.Length.ToString());
				try
				{
					using (MemoryStream ms = new MemoryStream(Grafik))
					{
						// OnLoad decodes the whole image at once, so the MemoryStream can be
						// disposed when the using block ends.
						this.imgTan.Source = BitmapFrame.Create(ms, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
						this.imgTan.Stretch = System.Windows.Media.Stretch.Uniform;
					}
				}
				catch (Exception ex)
				{
					// A bad image is reported but does not close the window, so the TAN can still
					// be typed.
					MessageBox.Show("photoTAN-Grafik konnte nicht erzeugt werden:\n" +ex.Message);
				}
			}
			else
			{
				Log.Add("  ShowPhotoTAN aus base64 : " + ChaHHD.Length.ToString());
				if (ChaHHD.Length > 20)
				{
					// Only the first 20 characters go to the log.
					Log.Add("  ShowPhotoTAN : " + ChaHHD.Substring(0, 20));
					try
					{
						byte[] tanGrafik = Convert.FromBase64String(ChaHHD);
						using (MemoryStream ms = new MemoryStream(tanGrafik))
						{
							this.imgTan.Source = BitmapFrame.Create(ms, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
							this.imgTan.Stretch = System.Windows.Media.Stretch.Uniform;
						}
					}
					catch (Exception ex)
					{
						MessageBox.Show("photoTAN-Grafik konnte nicht aus Base64-String erzeugt werden:\n" + ex.Message);
					}
				}
			}
		}
		private void ShowQRTAN()
		{
			// Unlike ShowPhotoTAN, nothing is shown when ChaHHD is 20 characters or shorter, even
			// if Grafik holds an image.
			if (ChaHHD.Length > 20)
			{
				Log.Add("  ShowQRTAN : " + ChaHHD.Substring(0, 20));
				if (Grafik != null)
				{
					try
					{
						using (MemoryStream ms = new MemoryStream(Grafik))
						{
							this.imgTan.Source = BitmapFrame.Create(ms, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
						}
					}
					catch (Exception ex)
					{
						MessageBox.Show("TAN-Grafik QR konnte nicht erzeugt werden:\n" + ex.Message);
					}
				}
				else
				{
					try
					{
						byte[] tanGrafik = Convert.FromBase64String(ChaHHD);
						using (MemoryStream ms = new MemoryStream(tanGrafik))
						{
							this.imgTan.Source = BitmapFrame.Create(ms, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
						}
					}
					catch (Exception ex)
					{
						MessageBox.Show("TAN-Grafik QR konnte nicht aus Base64-String erzeugt werden:\n"+ex.Message);
					}
				}
			}
		}
		/// <summary>
		/// Runs on the timer thread when started from zeigeGrafik and on the UI thread from the
		/// regenerate button, so window updates go through Dispatcher.BeginInvoke. Each pass builds
		/// a new MibelixChipTANUSB and reads its Result right away; a missing card, a missing
		/// reader or another error asks the user, and OK or Yes loops again.
		/// </summary>
		private void ShowChipTanUsb()
		{
			bool retry = false;
			Log.Add("  ShowChipTAN USB : ChaHHD=" + ChaHHD);
			if (Kartenleser != null)
			{
				Log.Add("  ShowChipTAN USB : Kartenleser=" + Kartenleser);
			}
			do
			{
				retry = false;
				MibelixChipTANUSB chipTan;
				eResult eResult = eResult.Error;

				// gemanuelltes Abschicken des Auftrags über die App
				if (Modus == eModus.ChipUsbVonManuell)
				{
					// The manual path builds the reader data from the order itself: Challenge,
					// segment code, counter-account IBAN and amount; an empty IBAN falls back to
					// the account number.
					string IBAN = AuftrDaten.GegenKonto.IBAN;
					if (String.IsNullOrEmpty(IBAN)) { IBAN = AuftrDaten.GegenKonto.Nummer; }
					Log.Add("  ChipUsbVonManuell: Challen = " + Challenge);
					Log.Add("  ChipUsbVonManuell: Kennung = " + AuftrDaten.Kennung);
					Log.Add("  ChipUsbVonManuell: IBAN    = " + IBAN);
					Log.Add("  ChipUsbVonManuell: Betrag  = " + AuftrDaten.Betrag.Wert);
					chipTan = new MibelixChipTANUSB(Challenge, Kartenleser, AuftrDaten.Kennung, IBAN, AuftrDaten.Betrag.Wert);
					eResult = chipTan.Result;
				}
				// gewöhnliche chipTAN USB-Anzeige
				else
				{
					// The usual path passes the bank's HHD data unchanged.
					chipTan = new MibelixChipTANUSB(this.ChaHHD, Kartenleser);
					eResult = chipTan.Result;
				}

				Log.Add("  ShowChipTAN USB : Result = " + eResult.ToString());
				if (eResult == eResult.NoChipcard)
				{
					Log.Add("  ShowChipTAN USB : NoChipcard");
					if (MessageBox.Show("Bitte stecken Sie die angegebene Chipkarte in Ihren Leser", "chipTAN USB", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
					{
						Log.Add("  ShowChipTAN USB : Retry");
						retry = true;
					}
				}
				else if (eResult == eResult.NoReader)
				{
					Log.Add("  ShowChipTAN USB : NoReader");
					if (MessageBox.Show("Bitte schließen Sie Ihren Kartenleser an und stecken Sie die angegebene Chipkarte in Ihren Leser", "chipTAN USB", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
					{
						Log.Add("  ShowChipTAN USB : Retry");
						retry = true;
					}
				}
				else if (eResult == eResult.OK)
				{
					Log.Add("  ShowChipTAN USB : OK");
					// The TAN read from the reader is put into the box and confirmed as if typed,
					// on the UI thread.
					this.Dispatcher.BeginInvoke(new Action(() =>
					{
						this.txtTAN.Password = chipTan.TAN;
						OK();
					}));
				}
				else if (eResult == eResult.Busy)
				{
					// Busy and Cancel end the loop without a message, leaving the regenerate
					// button as the way to try again.
					Log.Add("  ShowChipTAN USB : Besetzt");
				}
				else if (eResult == eResult.Cancel)
				{
					Log.Add("  ShowChipTAN USB : Cancel");
				}
				else
				{
					Log.Add("  ShowChipTAN USB : Fehler : " + chipTan.Error);
					if (MessageBox.Show("Fehler beim Zugriff auf den Kartenleser bei ChipTAN USB:" + Environment.NewLine
						+ chipTan.Error + Environment.NewLine
						+ Environment.NewLine + "Möchten Sie es erneut versuchen?", "Fehler bei chipTAN USB", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
					{
						Log.Add("  ShowChipTAN USB : Retry");
						retry = true;
					}
				}

			} while (retry);
			Log.Add("ShowChipTAN USB: ende retry - ShowButton TAN neu erzeugen");
			// Runs after every exit from the loop, so the user can start another reader pass.
			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				this.btnChipUsbNeu.Visibility = Visibility.Visible;
			}));
		}

		/// <summary>
		/// Splits an HHD challenge into version, start code and up to three data elements. The
		/// length prefix decides the version: two decimal digits matching the rest mean 1.3,
		/// otherwise three matching digits mean 1.4. Example: a 27-character string starting "25"
		/// is 1.3, a 126-character string starting "123" is 1.4. Returns true once the first
		/// element reads a nonzero length, or when the start code ends the string; later elements
		/// failing still return true.
		/// </summary>
		private Boolean SplitChallengeHHD(string ChaHHD, out string HHDVersion, out string StartCode, out string Param1, out string Param2, out string Param3)
		{
			HHDVersion = "";
			StartCode = "";
			Param1 = "";
			Param2 = "";
			Param3 = "";
			int tDatenLng;
			long Result;
			int pos;
			bool retValue = false;
			tDatenLng = MibelixProcs.StringToInt(ChaHHD.Substring(0, 2));
			if (tDatenLng != ChaHHD.Length - 2)
			{
				// If neither prefix fits, a message is shown and false is returned with all
				// outputs empty.
				tDatenLng = MibelixProcs.StringToInt(ChaHHD.Substring(0, 3));
				if (tDatenLng != ChaHHD.Length - 3)
				{
					BralaLia.MsgBox("Länge Challenge HHD nicht korrekt" + Environment.NewLine + ChaHHD + " Länge = " + tDatenLng.ToString(), "HbSend.frmTAN");
					Log.Add("Länge Challenge HHD nicht korrekt" + Environment.NewLine + ChaHHD + " Länge = " + tDatenLng.ToString());
				}
				else
				{
					HHDVersion = "14";
					pos = 3;
					// In 1.4 the next two characters are read as hex; values above 127 lose 128
					// and four characters are skipped before the start code, so "87" is 135 and
					// gives 7 start-code characters. Otherwise pos stays at 3 and the start code
					// stays empty.
					tDatenLng = Convert.ToInt32(ChaHHD.Substring(pos, 2), 16);
					if (tDatenLng > 127)
					{
						tDatenLng -= 128;
						pos += 4;
						StartCode = ChaHHD.Substring(pos, tDatenLng);
						pos += tDatenLng;
					}
					// A zero length ends parsing with false.
					if (tDatenLng != 0)
					{
						if (pos < ChaHHD.Length)
						{
							Result = LeseHHD(ref pos, ref Param1);
							if (Result != 0)
							{
								retValue = true;
							}
							// Each further element is read only while the previous one gave a
							// nonzero length and characters remain.
							if (Result != 0 & pos < ChaHHD.Length)
							{
								Result = LeseHHD(ref pos, ref Param2);
								if (Result != 0 & pos < ChaHHD.Length) LeseHHD(ref pos, ref Param3);
							}
						}
						else retValue = true;
					}
				}
			}
			else
			{
				// In 1.3 the start code is itself a length-prefixed element read by LeseHHD from
				// position 2.
				HHDVersion = "13";
				pos = 2;
				tDatenLng = LeseHHD(ref pos, ref StartCode);
				if (tDatenLng != 0)
				{
					if (pos < ChaHHD.Length)
					{
						Result = LeseHHD(ref pos, ref Param1);
						if (Result != 0) retValue = true;
						if (Result != 0 & pos < ChaHHD.Length) LeseHHD(ref pos, ref Param2);
					}
					else retValue = true;
				}
			}
			return retValue;
		}

		/// <summary>
		/// Reads one element at pos from the field ChaHHD: two decimal digits give the length, that
		/// many characters go into Wert and pos moves past them. Example: at pos 2 in a string with
		/// "08" there followed by eight characters it returns 8 and leaves pos at 12. Returns 0
		/// when fewer than two characters remain or the length is outside 0 to 36.
		/// </summary>
		private int LeseHHD(ref int pos, ref string Wert)
		{
			if (pos > ChaHHD.Length - 2)
				return 0;
			else
			{
				int rtnValue = MibelixProcs.StringToInt(ChaHHD.Substring(pos, 2));
				pos += 2;
				// An out-of-range length is reported and returns 0, with pos already moved past
				// the two digits and Wert left unchanged.
				if (rtnValue < 0 || rtnValue > 36)
				{
					BralaLia.MsgBox("Länge in ChallengeHHD nicht korrekt" + Environment.NewLine + ChaHHD + " / Pos = " + pos.ToString() + " / Länge = " + rtnValue.ToString(), "HbSend.frmTAN");
					Log.Add("Länge in ChallengeHHD nicht korrekt" + Environment.NewLine + ChaHHD + " / Pos = " + pos.ToString() + " / Länge = " + rtnValue.ToString());
					rtnValue = 0;
				}
				else
				{
					Wert = ChaHHD.Substring(pos, rtnValue);
					// Returning 1 instead of 0 in the case below keeps the callers' nonzero tests
					// true.
					pos += rtnValue;
					// Spezialfall LXD: Länge 0 nicht angegeben, aber Wert vorhanden
					if (pos >= ChaHHD.Length && rtnValue == 0)
						rtnValue = 1;
				}
				return rtnValue;
			}
		}
		/// <summary>
		/// Fills the order summary and prepares the graphic side; GetGrafikSize must precede
		/// LoadPos because LoadPos uses the column width it sets, and zeigeGrafik then starts the
		/// mode display and its timer.
		/// </summary>
		private void zeigeDaten()
		{
			bool kein = false;
			string Institut = "";

			GetGrafikSize();
			LoadPos();
			zeigeGrafik();

			Log.Add(" ShowTANWindow: Kennung = " + AuftrDaten.Kennung);
			// Account queries and dialog setup get a strong customer authentication text instead
			// of order data.
			if ((AuftrDaten.Kennung == "HKIDN") || (AuftrDaten.Kennung == "HKSYN")
				|| (AuftrDaten.Kennung == "HKKAZ") || (AuftrDaten.Kennung == "HKCAZ") || (AuftrDaten.Kennung == "HKSAL")
				|| (AuftrDaten.Kennung == "HKEKA")) // HKEKA = Kontoauszug abrufen
			{
				this.tbTitel.Text = "Starke Kunden-Authentifizierung erforderlich";
				switch (AuftrDaten.Kennung)
				{
				case "HKEKA":
					this.tbAuftrag.Text = "Aktueller Vorgang: Kontoauszug abrufen";
					break;
				case "HKEKP":
					this.tbAuftrag.Text = "Aktueller Vorgang: pdf-Kontoauszug abrufen";
					break;
				case "HKIDN":
					this.tbAuftrag.Text = "Aktueller Vorgang: Dialogaufbau zum Institut";
					break;
				case "HKKAZ":
				case "HKCAZ":
					this.tbAuftrag.Text = "Aktueller Vorgang: Umsatz-Abfrage";
					break;
				case "HKSAL":
					this.tbAuftrag.Text = "Aktueller Vorgang: Salden-Abfrage";
					break;
				case "HKSYN":
					this.tbAuftrag.Text = "Aktueller Vorgang: Synchronisierung";
					break;
				}
				this.tbDatenTitel.Visibility = Visibility.Collapsed;

				AddDaten("Aufgrund Sicherheitsbstimmungen muss bei");
				AddDaten("Ihrem Institut auch bei einem reinen Konto-Abruf");
				AddDaten("in bestimmten Abständen eine TAN eingegeben werden.");
				AddDaten("");
				AddDaten("Ihr Institut hat für diesen Vorgang eine TAN angefordert.");
				// For dialog setup the bank entry supplies the institute name and its accounts;
				// without a matching bank only the account name is shown.
				if (AuftrDaten.Kennung == "HKIDN")
				{
					this.tbKonto.Text = Environment.NewLine + "Institut";
					clsBank bank = Global.BankSend.ItemByid(Global.BankId);
					if (bank == null)
					{
						this.tbKontoDaten.Text = Environment.NewLine + AuftrDaten.Konto.Name;
						this.tbKonto.Text = Environment.NewLine + "Institut";
					}
					else
					{
						this.tbKonto.Text = "Institut" + Environment.NewLine + "Konten";
						this.tbKontoDaten.Text = bank.BankName + Environment.NewLine + bank.KontoListe;
					}
				}
				else
				{
					this.tbKonto.Text = Environment.NewLine + "Konto";
					this.tbKontoDaten.Text = Environment.NewLine + AuftrDaten.Konto.Name + Environment.NewLine + AuftrDaten.Konto.Nummer + " / " + AuftrDaten.Konto.BLZ;
				}
				Log.Add(" ShowTANWindow: SCA Konto = " + this.tbKontoDaten.Text);
			}
			else // SEPA-Aufträge
			{
				// Account-management segments switch to an institute line without account details
				// once a global account list exists; the first account with this BankID supplies
				// the name, and if none matches the name stays empty.
				switch (AuftrDaten.Kennung)
				{
				case "DKPAE":
				case "DKTLF":
				case "HKPAE":
				case "HKPSP":
				case "HKTLF":
				case "HKTSY":
					if (Global.Konten != null)
					{
						kein = true;
						// Items is indexed from 1 to Count inclusive.
						for (int i = 1; i <= Global.Konten.Count; i += 1)
						{
							if (Global.Konten.Items[i].BankID == this.BankID)
							{
								Institut = Global.Konten.Items[i].BankName;
								break;
							}
						}
					}
					break;
				}

				// The activation-transfer text takes precedence over the other two titles.
				if (clsFreischalt.IsFreischaltung)
					this.tbAuftrag.Text = "Überweisung des Freischaltbetrags von Konto:";
				else if (kein)
					this.tbAuftrag.Text = HbciSegmente.GetSegmentText(AuftrDaten.Kennung) + " für Institut " + Institut;
				else
					this.tbAuftrag.Text = HbciSegmente.GetSegmentText(AuftrDaten.Kennung) + " für Konto:";
				if (kein)
				{
					this.tbKonto.Text = "";
					this.tbKontoDaten.Text = "";
					this.tbDatenTitel.Text = "";
				}
				else
				{
					this.tbKonto.Text = "Name:" + Environment.NewLine + "Konto-Nr.:" + Environment.NewLine + "BLZ:";
					this.tbKontoDaten.Text = AuftrDaten.Konto.Name + Environment.NewLine + AuftrDaten.Konto.Nummer + Environment.NewLine + AuftrDaten.Konto.BLZ;
				}

				if (kein)
				{
					if (AuftrDaten.Kennung == "HKTSY")
					{
						this.tbDatenLabel.Text = "Bitte beachten Sie:";
						AddDaten("Für die TAN-Generator-Synchronisierung wird eine TAN mit ATC benötigt.");
						AddDaten("Bitte entnehmen Sie der Bedienungsanleitung Ihres TAN-Generators,");
						AddDaten("wie Sie den ATC anzeigen lassen können.");
					}
				}
				else
				{
					// Collective orders show name, the Turnus value as order count and the total
					// amount; HKKDM shows subject and text; anything else shows payee, BIC/IBAN,
					// amount and purpose.
					if (AuftrDaten.Sammel)
					{
						AddDaten("Name:", AuftrDaten.Name);
						AddDaten("Aufträge:", AuftrDaten.Turnus.ToString());
						AddDaten("Betrag:", AuftrDaten.Betrag.Waehrung + " " + AuftrDaten.Betrag.Wert);
					}
					else if (AuftrDaten.Kennung == "HKKDM")
					{
						AddDaten("Betreff:", AuftrDaten.Name);
						AddDaten("Text:", AuftrDaten.Verwendungszweck);
					}
					else
					{
						AddDaten("Empfänger:", AuftrDaten.Empfaenger);
						AddDaten("BIC/IBAN:", AuftrDaten.GegenKonto.BLZ + " / " + SepaCheck.FormatIBAN(AuftrDaten.GegenKonto.Nummer, false));
						AddDaten("Betrag:", AuftrDaten.Betrag.Waehrung + " " + MibelixProcs.FormatBetragOut(AuftrDaten.Betrag.Wert));
						AddDaten("Verwendungszweck:", AuftrDaten.Verwendungszweck);
					}
				}
			}
		}

		/// <summary>
		/// Sets window width and graphic column width from Modus and screen width. Example: a 1280
		/// pixel work area in Photo mode gives 700 plus 300, so 1000; a 1024 pixel one in ChipUsb
		/// mode gives 550 plus 320, so 870, and a 10 pixel colGrafik. Zweischritt or a blank ChaHHD
		/// gives a 700 wide window with no graphic column.
		/// </summary>
		private void GetGrafikSize()
		{
			if (Modus == eModus.Zweischritt || String.IsNullOrWhiteSpace(ChaHHD))
			{ // keine Grafik
				colWidthGrafik = 0;
				this.colSplit1.Width = new GridLength(0);
				this.colSplit2.Width = new GridLength(0);
				Width = 700;
			}
			else
			{
				// Modes without a branch below, such as Decoupled with a challenge, keep 350.
				colWidthGrafik = 350;
				int ScreenWidth = System.Windows.Forms.Screen.FromHandle((new WindowInteropHelper(this).Handle)).WorkingArea.Width;
				if (ScreenWidth < 1100)
				{
					BaseWidth = 550;
					this.colGrafik.Width = new GridLength(10);
				}
				else
				{
					BaseWidth = 700;
				}

				if (Modus == eModus.Optic)
				{
					colWidthGrafik = 300;
					this.Width = BaseWidth + colWidthGrafik;
				}
				else if (Modus == eModus.Photo)
				{
					colWidthGrafik = 300;
				}
				else if (Modus == eModus.QR)
				{
					colWidthGrafik = 300;
				}
				else if (Modus == eModus.ChipUsb || Modus == eModus.ChipUsbVonManuell)
				{
					colWidthGrafik = 320;
				}
				// Optic already set its width above; every other graphic mode sets it here.
				if (Modus != eModus.Optic)
				{
					this.Width = BaseWidth + colWidthGrafik;
				}
			}
		}

		private void zeigeGrafik()
		{
			Log.Add("frmTAN: zeigeGrafik");
			// The no-graphic branch also hosts the decoupled panel, where the order has no TAN box
			// or OK button and waits for release instead.
			if (Modus == eModus.Zweischritt || (String.IsNullOrWhiteSpace(ChaHHD) && Grafik == null))
			{ // keine Grafik
				if (Modus == eModus.Decoupled)
				{
					Log.Add("zeigeGrafik: Decoupled");
					this.pinpad.Visibility = Visibility.Hidden;
					this.rowTan.Height = new GridLength(0);
					this.tbTAN.Visibility = Visibility.Hidden;
					this.txtTAN.Visibility = Visibility.Hidden;
					this.cmdOk.Visibility = Visibility.Collapsed;
					this.spDecoupled.Visibility = Visibility.Visible;
					// Ticks every second for TimerElapsedDecoupled; with manual checking saved
					// from before, the timer is created but not started.
					mTimer = new System.Timers.Timer();
					mTimer.Interval = 1000;
					mTimer.Elapsed += new ElapsedEventHandler(TimerElapsedDecoupled);
					if (BralaLia.Flag.DecoupledManuell)
					{
						Log.Add("zeigeGrafik: Decoupled Manuell checked");
						this.chkDecoupledManuell.IsChecked = true;
						zeigeDecoupledManuell();
					}
					else
					{
						Log.Add("zeigeGrafik: Start Timer");
						mTimer.Start();
					}
				}
			}
			else
			{
				// Optic parses and shows the flicker code at once; the 300 ms timer then resizes
				// the control once on the UI thread.
				if (Modus == eModus.Optic)
				{
					ShowOpticTAN(ChaHHD);
					this.grdOpticTAN.Visibility = Visibility.Visible;
					if (!String.IsNullOrEmpty(CardNr))
					{
						this.tbKartennummer.Text = "Kartennummer: " + CardNr;
					}
					// muss zunächst unsichtbar sein, damit erst das Label dargestellt wird, sonst bleibt es sichtbar
					mTimer = new System.Timers.Timer();
					mTimer.Interval = 300;
					mTimer.Elapsed += new ElapsedEventHandler(TimerElapsedShowOpticTan);
					mTimer.Start();
				}
				else if (Modus == eModus.Photo)
				{
					this.grdPhotoTAN.Visibility = Visibility.Visible;
					ShowPhotoTAN();
				}
				else if (Modus == eModus.QR)
				{
					this.grdPhotoTAN.Visibility = Visibility.Visible;
					ShowQRTAN();
				}
				else if (Modus == eModus.ChipUsb || Modus == eModus.ChipUsbVonManuell)
				{
					// The reader flow replaces manual entry, so the TAN row, pin pad and OK button
					// are hidden.
					this.grdChipUsb.Visibility = Visibility.Visible;
					if (!String.IsNullOrEmpty(CardNr))
					{
						this.tbKarteChipUsb.Text = "Kartennummer: " + CardNr;
					}
					Log.Add("UseChipTANHHD1.4 = " + BralaLia.Flag.UseChipTANHHD14.ToString());
					this.chkChipUsbHhd14.IsChecked = BralaLia.Flag.UseChipTANHHD14;
					this.rowTan.Height = new GridLength(0);
					this.rowPinPad.Height = new GridLength(0);
					this.txtTAN.Visibility = Visibility.Hidden;
					this.tbTAN.Visibility = Visibility.Hidden;
					this.cmdOk.Visibility = Visibility.Collapsed;

					// The 100 ms delay lets Window_Loaded finish before the reader is driven; the
					// reader call then runs on the timer thread.
					mTimer = new System.Timers.Timer();
					mTimer.Interval = 100;
					mTimer.Elapsed += new ElapsedEventHandler(TimerElapsedShowChipTanUsb);
					mTimer.Start();
				}
			}
		}
		/// <summary>
		/// Stops and drops the timer before the long reader call so it does not fire again.
		/// </summary>
		private void TimerElapsedShowChipTanUsb(Object sender, ElapsedEventArgs e)
		{
			mTimer.Stop();
			mTimer = null;
			ShowChipTanUsb();
		}

		private void TimerElapsedShowOpticTan(Object sender, ElapsedEventArgs e)
		{
			// Stop and null happen on the UI thread. mTimer stays set until then, so a second
			// Elapsed event queued before that finds it null and does nothing.
			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				if (mTimer == null) return;
				mTimer.Stop();
				mTimer = null;
				optTanCtrl.SetSize();
			}));
		}
		/// <summary>
		/// Each tick is marshalled to the UI thread; from 5 the ticks show 4, 3, 2 and 1 seconds,
		/// and the fifth stops the timer, runs the online check and resets to 5. The timer is not
		/// restarted here; DecoupledStatus, the cancel question or the manual checkbox restart it.
		/// </summary>
		private void TimerElapsedDecoupled(Object sender, ElapsedEventArgs e)
		{
			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				decoupledCounter--;
				if (decoupledCounter > 0)
				{
					this.tbDecoupledTime.Text = "Nächste Prüfung auf Freigabe in " + decoupledCounter.ToString() + " Sekunden.";
				}
				else
				{
					this.tbDecoupledTime.Text = "Prüfung auf Freigabe erfolgt aktuell";
					mTimer.Stop();
					// A failed check only changes the text; the window stays open for the user to
					// cancel.
					if (!clsTAN.DecoupledCheckStatusOnline())
					{
						this.tbDecoupledTime.Text = "Fehler bei der Prüfung auf Freigabe - bitte brechen Sie den Vorgang ab.";
					};
					decoupledCounter = 5;
				}
			}));
		}

		/// <summary>
		/// Appends a line to the data column, without a leading newline for the first one.
		/// </summary>
		private void AddDaten(string Text)
		{
			if (this.tbDaten.Text == "")
				this.tbDaten.Text = Text;
			else
				this.tbDaten.Text = this.tbDaten.Text + Environment.NewLine + Text;
		}
		/// <summary>
		/// Appends label and value together, so label lines and data lines stay aligned row by row.
		/// </summary>
		private void AddDaten(string Text, string Daten)
		{
			if (this.tbDatenLabel.Text == "")
				this.tbDatenLabel.Text = Text;
			else
				this.tbDatenLabel.Text = this.tbDatenLabel.Text + Environment.NewLine + Text;
			if (this.tbDaten.Text == "")
				this.tbDaten.Text = Daten;
			else
				this.tbDaten.Text = this.tbDaten.Text + Environment.NewLine + Daten;
		}

		/// <summary>
		/// Pin pad keys are appended at the end, uppercased when the box forces capitals, and the
		/// caret moves after the last character.
		/// </summary>
		private void pinpad_Click(object sender, MibelixPinPad.mibelixKeyPressEventArgs e)
		{
			if (this.txtTAN.UseUpperCase)
			{
				this.txtTAN.Password = this.txtTAN.Password + e.Key.ToUpper();
			}
			else
			{
				this.txtTAN.Password = this.txtTAN.Password + e.Key;
			}
			this.txtTAN.SelectionStart = this.txtTAN.Password.Length;
			this.txtTAN.SetFocus();
		}

		private void txtTAN_KeyDown(object sender, KeyEventArgs e)
		{
			// Enter confirms the TAN the same way as the OK button.
			if (e.Key == Key.Enter)
			{
				e.Handled = true;
				OK();
			}
		}

		/// <summary>
		/// Turns the challenge markup into a FlowDocument: &lt;br&gt; becomes a newline first, then
		/// text collects in sb and is flushed as a normal run at &lt;b&gt;, as a bold run at
		/// &lt;/b&gt;, and at &lt;p&gt; the paragraph is closed and a new one started. Example:
		/// "Pay &lt;b&gt;10 EUR&lt;/b&gt;" gives a normal run "Pay " and a bold run "10 EUR".
		/// </summary>
		private void SetChallengeText()
		{
			Paragraph p = new Paragraph();
			this.txtChallenge.Document.Blocks.Clear();
			string tChallenge = Challenge.Replace("<br>", System.Environment.NewLine);
			StringBuilder sb = new StringBuilder();

			for (int i = 0; i < tChallenge.Length; i++)
			{
				// Tags are recognised only when at least three characters follow the '<'; a '<'
				// there that starts none of the three tags is skipped without being copied.
				if (i < tChallenge.Length - 3 && tChallenge[i] == '<')
				{
					if (tChallenge.Substring(i, 3) == "<b>")
					{
						AddText(p, sb, false);
						i += 2; // Skip the tag characters
					}
					else if (tChallenge.Substring(i, 4) == "</b>")
					{
						AddText(p, sb, true);
						i += 3; // Skip the tag characters
					}
					else if (tChallenge.Substring(i, 3) == "<p>")
					{
						AddText(p, sb, false);
						this.txtChallenge.Document.Blocks.Add(p);
						i += 2; // Skip the tag characters
						p = new Paragraph();
					}
				}
				else
				{
					sb.Append(tChallenge[i]);
				}
				this.txtChallenge.Document.Blocks.Add(p);
			}

			// Text after the last tag is flushed as a normal run.
			if (sb.Length > 0) // Add any remaining text
			{
				AddText(p, sb, false);
			}
			// Short challenges get extra top margin, 30 in decoupled mode and 20 otherwise.
			if (Challenge.Length < 120)
			{
				if (Modus == eModus.Decoupled) this.txtChallenge.Margin = new Thickness(0, 30, 0, 0); else this.txtChallenge.Margin = new Thickness(0, 20, 0, 0);
			}
		}

		/// <summary>
		/// Flushes sb into p as one run, bold if asked, and clears it; an empty builder adds
		/// nothing, so adjacent tags create no empty runs.
		/// </summary>
		private void AddText(Paragraph p, StringBuilder sb, bool bold)
		{
			if (sb.Length > 0)
			{
				Run run = new Run(sb.ToString());

				if (bold)
				{
					run.FontWeight = FontWeights.Bold;
				}
				p.Inlines.Add(run);
				sb.Clear();
			}
		}

		private void OptTanCtrl_SizeChanged(object sender, SizeChangedEventArgs e)
		{
		}

		/// <summary>
		/// Starts a fresh reader pass on the UI thread, for example after the HHD 1.4 setting
		/// changed.
		/// </summary>
		private void BtnChipUsbNeu_Click(object sender, RoutedEventArgs e)
		{
			ShowChipTanUsb();
		}


		/// <summary>
		/// Stores the HHD 1.4 choice at once and shows the regenerate button, since a pass already
		/// made is not redone automatically.
		/// </summary>
		private void ChkChipUsbHhd14_Checked(object sender, RoutedEventArgs e)
		{
			BralaLia.Flag.UseChipTANHHD14 = this.chkChipUsbHhd14.IsChecked.Value;
			Log.Add("Checked: UseChipTANHHD1.4 = " + BralaLia.Flag.UseChipTANHHD14.ToString());
			this.btnChipUsbNeu.Visibility = Visibility.Visible;
			Log.Add("ShowButton TAN neu erzeugen");
		}

		/// <summary>
		/// Places the graphic column left or right from the saved flag and moves grdRechts to grid
		/// column 1 or 5 beside it; the 10 pixel splitter is dropped without a graphic.
		/// </summary>
		private void LoadPos()
		{
			int split = 10;

			// keine Grafik
			if (Modus == eModus.Zweischritt || String.IsNullOrWhiteSpace(ChaHHD))
			{
				split = 0;
			}
			// Grafik links
			if (BralaLia.Flag.TANGrafikLinks)
			{
				this.colTanGrafikLinks.Width = new GridLength(colWidthGrafik);
				this.colTanGrafikRechts.Width = new GridLength(0);
				this.colSplit1.Width = new GridLength(split);
				this.colSplit2.Width = new GridLength(0);
				this.grdRechts.SetValue(Grid.ColumnProperty, 1);
				this.btnChangePos.Content = "rechts anzeigen >>";
			}
			// Grafik rechts
			else
			{
				this.colTanGrafikLinks.Width = new GridLength(0);
				this.colTanGrafikRechts.Width = new GridLength(colWidthGrafik);
				this.colSplit1.Width = new GridLength(0);
				this.colSplit2.Width = new GridLength(split);
				this.grdRechts.SetValue(Grid.ColumnProperty, 5);
				this.btnChangePos.Content = "<< links anzeigen";
			}
		}

		private void btnChangePos_Click(object sender, RoutedEventArgs e)
		{
			// The flipped flag lives in the global settings, so the chosen side holds for later
			// dialogs too.
			BralaLia.Flag.TANGrafikLinks = !BralaLia.Flag.TANGrafikLinks;
			LoadPos();
		}

		/// <summary>
		/// Manual mode stops the countdown; leaving it restarts the timer, which continues from the
		/// current counter value.
		/// </summary>
		private void chkDecoupledManuell_Click(object sender, RoutedEventArgs e)
		{
			BralaLia.Flag.DecoupledManuell = this.chkDecoupledManuell.IsChecked.Value;
			if (this.chkDecoupledManuell.IsChecked.Value)
			{
				Log.Add("Decoupled: Timer gestoppt");
				mTimer.Stop();
			}
			else
			{
				Log.Add("Decoupled: Timer gestartet");
				mTimer.Start();
			}
			zeigeDecoupledManuell();
		}

		/// <summary>
		/// Shows the check button and instructions in manual mode, otherwise hides them and clears
		/// the status text.
		/// </summary>
		private void zeigeDecoupledManuell()
		{
			if (this.chkDecoupledManuell.IsChecked.Value)
			{
				this.btnDecoupledStatus.Visibility = Visibility.Visible;
				this.tbDecoupledTime.Text = "Bitte klicken Sie auf 'Jetzt Freigabe prüfen', sobald die Freigabe in der App erfolgt ist oder entfernen Sie den Haken wieder, um alle 5 Sekunden auf Freigabe zu prüfen.";
			}
			else
			{
				this.btnDecoupledStatus.Visibility = Visibility.Hidden;
				this.tbDecoupledTime.Text = "";
			}
		}

		/// <summary>
		/// Runs the same online check as the end of the countdown and resets the counter; the timer
		/// stays stopped.
		/// </summary>
		private void btnDecoupledStatus_Click(object sender, RoutedEventArgs e)
		{
			this.tbDecoupledTime.Text = "Prüfung auf Freigabe erfolgt aktuell";
			mTimer.Stop();
			if (!clsTAN.DecoupledCheckStatusOnline())
			{
				this.tbDecoupledTime.Text = "Fehler bei der Prüfung auf Freigabe - bitte brechen Sie den Vorgang ab.";
			}
			decoupledCounter = 5;
		}

		/// <summary>
		/// Public entry for other code to report that the release is still outstanding; on the UI
		/// thread it resets the countdown and restarts the timer unless manual mode is on.
		/// </summary>
		public void DecoupledStatus()
		{
			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				Log.Add("frmTAN: DecoupledStatus: Start");
				this.tbDecoupledTime.Text = "Freigabe noch nicht erfolgt";
				decoupledCounter = 5;
				if (this.chkDecoupledManuell.IsChecked.Value)
				{
					Log.Add("frmTAN: DecoupledStatus: Manuell");
				}
				else
				{
					Log.Add("frmTAN: DecoupledStatus: Start Timer");
					mTimer.Start();
				}
			}));
		}
		/// <summary>
		/// Public entry to end a decoupled wait successfully: Result true and TAN "ok" are set on
		/// the UI thread before closing, so the caller sees them afterwards.
		/// </summary>
		public void DecoupledFinished()
		{
			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				Log.Add("frmTAN: DecoupledFinished");
				Result = true;
				TAN = "ok";
				Close();
			}));
		}
	}
}
