/*
 * First wizard page. Init reads the licence state from UserDaten and picks one status message,
 * colour and set of optional panels for blocked, expired, changed-system, registered or
 * unregistered users. Plausi validates the page: it stores the customer answer or, after a system
 * change, asks the server through MibelixComm whether the registration still holds. The restart
 * link either extends the test once, ends a higher-version test, or accepts a six-character code.
 * It saves through mComm.mLicFile and refreshes the texts.
 */
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Wizard;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Mibelix.Banco.Comm
{
	/// <summary>
	/// Interaction logic for pageStart.xaml
	/// pageStart is the first page of the wizard.
	/// </summary>
	public partial class pageStart : MibelixWizardPage
	{
		private UserDaten mUser = null;		// Die Userdaten werden als Referenz ?bergeben
											// Alle ?nderungen gehen sofort ins Original

		public Wizard mWiz = null;		// Wizard

		public MibelixComm mComm = null;	// MibelixComm, wird an frmNachricht ?bergeben

		/// <summary>
		/// Only stores the references; the status texts are filled in when Init runs.
		/// </summary>
		public pageStart( Wizard wiz, UserDaten user, MibelixComm comm )
		{
			this.InitializeComponent();

			mWiz = wiz;
			mUser = user;
			mComm = comm;
		}

		public void Init()
		{
			string progName = BralaLia.GetSetting( BralaLia.mibelixSettings.OptionProgname );

			// The optional panels are reset first, because Init runs again after the restart link
			// ends a higher-version test.
			spKunde.Visibility = System.Windows.Visibility.Collapsed;
			spGesperrt.Visibility = System.Windows.Visibility.Collapsed;
			tbRestart.Visibility = System.Windows.Visibility.Collapsed;
			tbRestartLink.Visibility = System.Windows.Visibility.Collapsed;


			// In other modes, tbTitel keeps the text it already has. A blocked user gets a
			// different title below.
			if ( Global.Mode == WizMode.PrgStart || Global.Mode == WizMode.BetaTest )
			{
				tbTitel.Text = "Herzlich Willkommen bei " + progName;
			}

			// The branches are checked in order: blocked, test over, changed system, registered,
			// then unregistered. So a blocked or expired state wins over a changed PC, and a
			// changed PC replaces the registered view.
			if ( mUser.State == mibelixCommState.Blocked )
			{
				tbTitel.Text = "Wichtiger Hinweis zu " + progName ;
				tbStatus.Text = "Ihre Version ist gesperrt\n\n" + 
								"Grund für die Sperrung:\n\n" +
								mUser.SperrInfo;

				tbStatus.Foreground = Brushes.DarkRed ;
				spGesperrt.Visibility = System.Windows.Visibility.Visible;
			}
			else if ( mUser.State == mibelixCommState.TestOver )
			{
				tbStatus.Text = "Der Testzeitraum ist abgelaufen.\r\n\r\n" +
								"Bitte schalten Sie " + progName + " frei, um das Programm weiter nutzen zu können.\n" +
								"Der Testzeitraum beginnt mit dem ersten Start von " + progName;
				tbStatus.Foreground = Brushes.DarkRed ;

				tbRestart.Visibility = System.Windows.Visibility.Visible;
				tbRestartLink.Visibility = System.Windows.Visibility.Visible;

				// An empty RestartDatum means no extension has been taken yet, and
				// lnkRestart_Click then grants it without a code. Once RestartDatum is set, the
				// link asks for a code.
				if ( mUser.RestartDatum == "" )
				{
					tbRestart.Text = "Sie können den Testzeitraum einmalig um 14 Tage verlängern.\n" +
									 "Falls Sie weitere Verlängerungen benötigen kontaktieren Sie bitte den Support.";
				}
				else
				{
					// Text für Verlängerung mit Code
					tbRestart.Text = "Bei Bedarf kann der Testzeitraum durch einen Code verlängert werden." + System.Environment.NewLine +
									 "Diesen Code erhalten Sie vom Support. Nutzen Sie dafür das Kontaktformular auf unserer Homepage.";
					tbRestartLinkText.Text = "Klicken Sie hier, um den Code einzugeben.";
				}
			}
			else if ( !string.IsNullOrWhiteSpace( mUser.SysInfoChgDatum ) )
			{
				// Shown for a changed system whenever the user is neither blocked nor expired,
				// even if already registered. Plausi then rechecks the registration.
				tbStatus.Text = "Sie haben " + progName + " auf einem neuen PC oder einer neuen Festplatte / einem neuen Datenträger installiert.\r\n" +
								"Deshalb muss die Freischaltung erneuert werden.\n\n" +
								"Bitte schalten Sie " + progName + " innerhalb der nächsten " + mUser.RestTage.ToString() + " Tage erneut frei, indem Sie auf 'Weiter' klicken.";
				tbStatus.Foreground = Brushes.DarkRed;
			}
			else if ( mUser.State >= mibelixCommState.RegBasis )
			{
				// Wenn bereits freigeschaltet war
				tbStatus.Text = mUser.StatusText;
				// Reached only with a blank SysInfoChgDatum and a state at or above RegBasis, a
				// check that relies on the numeric order of mibelixCommState.
				tbStatus.Foreground = Brushes.DarkGreen;
				tbPlaetze.Text = mUser.PlaetzeText;

				if ( mUser.Module == 1 )
				{
					tbModul.Text = "Zusätzlich freigeschaltet: EBICS-Modul";
				}

				if (mUser.IsModulTest)
				{
					tbModulTest.Text = "Sie können das EBICS-Modul noch " + mUser.RestTage.ToString() + " Tage testen.";
				}

				// RegBasis is the lowest level counted as registered here. BasisKonto is added to
				// the text only when it is non-empty.
				if ( mUser.State == mibelixCommState.RegBasis )
				{
					tbBasis.Text = "Sie können nur mit einem Konto" + System.Environment.NewLine;
					if ( mUser.BasisKonto != "" ) tbBasis.Text += "(Konto: " + mUser.BasisKonto + ")" + System.Environment.NewLine;
					tbBasis.Text += "online arbeiten und nur Überweisungen, Saldenabfrage und Umsatzabfrage online abschicken.";
					tbUpgrade.Text = "Klicken Sie auf Weiter, um die Basis-Version weiterzunutzen oder eine höhere Version zu testen oder zu kaufen.";
					tbBasis.Visibility = System.Windows.Visibility.Visible;
				}
				else
				{
					if ( mUser.IsRestartTest )
					{
						tbUpgrade.Text = "Klicken Sie auf Weiter, um die Version weiter zu testen oder günstig freizuschalten.";
					}
					else
					{
						// RegBusiness gets no offer to move to a higher version.
						if ( mUser.State != mibelixCommState.RegBusiness )
						{
							tbUpgrade.Text = "Klicken Sie auf Weiter, um kostengünstig auf eine höhere Version umzusteigen, weitere Arbeitsplätze zu kaufen oder Ihre Freischalt-Daten anzuzeigen oder zu ändern.";
						}
						else
						{
							tbUpgrade.Text = "Klicken Sie auf Weiter, um weitere Arbeitsplätze zu kaufen oder Ihre Freischalt-Daten anzuzeigen oder zu ändern.";
						}
					}


				}
			}
			else
			{
				// Neu registrieren
				if ( mUser.TestVer == mibelixCommState.NotStarted )
				{
					// Erste Verwendung
					if ( mUser.PayData.OldRegVer >= mibelixCommState.RegBasis )
					{
						// Earlier licence: detailText adds the seat count. Business shows any
						// count above zero, so 3 gives " mit 3 Arbeitsplätzen". Professional and
						// above, checked after Business, shows only counts above one, so a count
						// of 1 adds nothing.
						string detailText = "";

						if ( mUser.PayData.OldRegVer == mibelixCommState.RegBusiness )
						{
							if ( mUser.OldAnzPlaetze > 0 )
							{
								detailText = " mit " + mUser.OldAnzPlaetze.ToString() + " Arbeitsplätzen";
							}
						}
						else if ( mUser.PayData.OldRegVer >= mibelixCommState.RegProfessional )
						{
							if ( mUser.OldAnzPlaetze > 1 )
							{
								detailText = " für " + mUser.OldAnzPlaetze.ToString() + " Arbeitsplätze";
							}
						}

						tbTestVersion.Text = "Sie hatten zuletzt die " + mUser.VersionName( mUser.PayData.OldRegVer ) + detailText + " freigeschaltet.";

						if ( mUser.OldModule == 1 )
						{
							tbTestVersion.Text += System.Environment.NewLine + "Sie hatten zusätzlich das EBICS-Modul freigeschaltet.";
						}

						tbUpgrade.Text = "Bitte klicken Sie 'Weiter', um die neue Version zu testen oder freizuschalten." ;
					}
					else
					{
						// No earlier licence: ask whether the user is already a customer. Plausi
						// insists on an answer while this panel is visible.
						spKunde.Visibility = System.Windows.Visibility.Visible;
					}
				}
				else
				{
					// More than eight remaining days shows green, so 9 is green and 8 is orange.
					if ( mUser.RestTage > 8 )
						tbStatus.Foreground = Brushes.DarkGreen;
					else
						tbStatus.Foreground = Brushes.DarkOrange;

					// During a restart test, both the registered version and the tested higher
					// version are shown, and the link lets the user end the test early.
					if ( mUser.IsRestartTest )
					{
						tbStatus.Text = "Sie haben die " + mUser.VersionName( mUser.RegVer ) + " freigeschaltet";

						tbRestart.Visibility = System.Windows.Visibility.Visible;
						tbRestart.Text = "Sie können die " + mUser.VersionName( mUser.RestartVer ) + " noch " + mUser.RestTage.ToString() + " Tage testen.";

						tbRestartLink.Visibility = System.Windows.Visibility.Visible;
						tbRestartLinkText.Text = "Um diesen Test vorzeitig zu beenden, klicken Sie bitte hier";
					}
					else
					{
						tbStatus.Text = "Sie können " + progName + " noch " + mUser.RestTage.ToString() + " Tage testen.";
						tbTestVersion.Text = "Sie testen den Funktionsumfang der " + mUser.VersionName( mUser.TestVer );
					}
				}
			}
		}

		public Grid GetGrid()
		{
			return grd;
		}

		/// <summary>
		/// Returns false only when the customer question is unanswered. Otherwise the wizard may
		/// continue even if the registration check fails.
		/// </summary>
		public override bool Plausi()
		{
			// Get data from controls an transfer it to UserDaten !
			if ( spKunde.Visibility == System.Windows.Visibility.Visible )
			{
				if ( rbKundeJa.IsChecked == false && rbKundeNein.IsChecked == false )
				{
					BralaLia.MsgBox( "Bitte wählen Sie, ob Sie bereits Kunde von MIBELIX-BanCo sind." );
					return false;
				}
				else
				{
					mUser.IsKunde = rbKundeJa.IsChecked.Value ;
					mWiz.IsKundeSetTabs( rbKundeJa.IsChecked.Value ) ;
				}
			}
			else if ( !string.IsNullOrWhiteSpace( mUser.SysInfoChgDatum ) )
			{
				// After a system change, a confirmed registration makes the wizard call
				// ShowLastTabNext.
				if ( CheckIfReg( mComm ) )
				{
					mWiz.ShowLastTabNext();
				}
			}

			return true;
		}

		public override bool OnLoad()
		{
			return true;
		}

		// Get version info
		private string CommBetaVersion()
		{
			// Reads the product version from the version resource of this assembly's file on disk.
			System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
			System.Diagnostics.FileVersionInfo fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo( assembly.Location );

			return fileVersionInfo.ProductVersion;
		}

		private bool CheckIfReg( MibelixComm comm )
		{
			// Without an e-mail address and a first name, no server call is made.
			if ( string.IsNullOrEmpty( comm.User.EMail ) ||
				 string.IsNullOrEmpty( comm.User.Vorname ) ) return false;

			// Result, Error and User are read right after Send returns.
			comm.Modus = mibelixCommModus.CheckUser;
			comm.Send();

			if ( comm.Result == mibelixCommResult.Error )
			{
				// An error with code 0 is not shown to the user.
				if ( (int)comm.Error.Code != 0 )
				{
					MessageBox.Show( comm.Error.Text, "Freischaltung" );
				}
			}

			// Plausi calls this only while mUser.SysInfoChgDatum is non-blank. So a true result
			// needs that field to be blank after Send, as well as a registered state on comm.User.
			if ( comm.User.State >= mibelixCommState.RegBasis && string.IsNullOrWhiteSpace( mUser.SysInfoChgDatum ) )
			{
				return true;
			}
			else
				return false;
		}

		private void lnkRestart_Click( object sender, RoutedEventArgs e )
		{
			// The three cases match the texts Init set: no extension yet, a running higher-version
			// test, or an expired test that needs a code.
			if ( mUser.RestartDatum == "" )
			{
				CodeOk();
			}
			else if ( mUser.IsRestartTest )
			{
				if ( MessageBox.Show( "Möchten Sie den Test der höheren Version jetzt bereits beenden und " +
									  "Ihre freigeschaltete Version weiternutzen?",
										"Test beenden", MessageBoxButton.YesNo, MessageBoxImage.Question ) == MessageBoxResult.Yes )
				{
					// Ending the test falls back to the registered version, then saves and reruns
					// Init to redraw the page.
					mUser.State = mUser.RegVer;
					mUser.RestartVer = mibelixCommState.NotStarted;
					mUser.IsRestartTest = false;

					mComm.mLicFile.SaveUser( true, false );

					Init();
				}
			}
			else
			{
				var frmCode = new frmCode();
				frmCode.ShowDialog();

				// A blank result, as from cancelling, does nothing. The else below belongs to the
				// length check, so only a non-blank code of the wrong length gets the length
				// message.
				if ( !string.IsNullOrWhiteSpace( frmCode.Result ) )
					if ( frmCode.Result.Length == 6 )
					{
						// RestartCode decides whether the code is valid. On success, the same
						// CodeOk path as the free extension runs.
						if ( mComm.mLicFile.RestartCode( frmCode.Result ) )
						{
							CodeOk();
						}
						else
						{
							MessageBox.Show( "Der eingegebene Code ist nicht gültig.", "Code ungültig" );
						}
					}
					else
					{
						MessageBox.Show( "Die Länge des eingegebenen Codes ist nicht gültig. Dieser muss 6-stellig sein.", "Code ungültig" );
					}
			}
		}

		// 2021-03-30: Code wurde angenommen
		private void CodeOk()
		{
			// Records the extension day in the TodayHbci format and saves it before the message
			// box and page update.
			mUser.RestartDatum = MibelixProcs.TodayHbci();
			mComm.mLicFile.SaveUser( true, false );

			BralaLia.MsgBox( "Der Testzeitraum wurde verlängert.", "Freischaltung" );

			tbStatus.Text = "Sie können " + BralaLia.GetSetting( BralaLia.mibelixSettings.OptionProgname ) + 
							" noch " + mUser.RestTage.ToString() + " Tage testen.";
			// Hidden, unlike the Collapsed used in Init, keeps the space of the restart texts so
			// the layout does not shift.
			tbRestart.Visibility = System.Windows.Visibility.Hidden;
			tbRestartLink.Visibility = System.Windows.Visibility.Hidden;
		}

		/// <summary>
		/// Opens frmNachricht with the shared MibelixComm as a modal dialog.
		/// </summary>
		private void lnkGesperrt_Click( object sender, RoutedEventArgs e )
		{
			frmNachricht nachricht = new frmNachricht( mComm );
			nachricht.ShowDialog();
		}
	}
}
