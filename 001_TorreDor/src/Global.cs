/*
 * Holds the shared state and the server calls for the remote-maintenance consent: one comm object,
 * the customer flag, the consent flags and the user's e-mail. Init must run first, because it
 * creates mComm and sets Mail and IsKunde. SendCommDSGCheck reads the stored consent into
 * EigeneKonten, FremdeKonten and Zustimmung. The two send methods submit a consent or a revocation
 * through the same comm object. StartFernwartung looks for the maintenance program in two folders
 * and launches the first one it finds.
 */
#region Using-Direktiven

using System;
using System.Reflection;
using System.IO;
using System.Windows;
using System.Diagnostics;

using Mibelix.Banco.Option;
using Mibelix.Banco.Comm;
using MessageBox = System.Windows.MessageBox;

#endregion Using-Direktiven

namespace TorreDor
{
    public static class Global
    {
        #region Felder

        /// <summary>
        /// Only Init assigns this field; every send method reuses this one instance and changes its
        /// Modus, and sometimes User.EMail, before calling Send.
        /// </summary>
        private static MibelixComm mComm = null;
        /// <summary>
        /// True only when Init read both a non-blank e-mail and a non-blank customer number; when
        /// false, the status check returns false without contacting the server, and the send
        /// methods put their own address into the request.
        /// </summary>
        public static bool      IsKunde = false;
        /// <summary>
        /// Set by SendCommDSGCheck as EigeneKonten OR FremdeKonten, so consent for either kind of
        /// account counts.
        /// </summary>
        public static bool      Zustimmung = false;
        public static bool      EigeneKonten = false;
        public static bool      FremdeKonten = false;
        /// <summary>
        /// Assembly name without the ".exe" extension, filled in by Init.
        /// </summary>
        public static string    MyExeName = "";

        /// <summary>
        /// E-mail read from the comm user in Init; the own-accounts window pre-fills its text box
        /// with it.
        /// </summary>
        public static string    Mail = "";

        private const string TV_EXE = "TorreDor.exe";

        private const string DS_PDF = "BanCo Datenschutzvereinbarung_Auftragsverarbeitung.pdf";

        #endregion Felder

        #region Methods

        public static void Init()
        {
            try
            {
                MyExeName = Assembly.GetExecutingAssembly().GetName().Name;
                mComm = new MibelixComm();
                Mail = mComm.User.EMail;
                if (!string.IsNullOrWhiteSpace(Mail) && !string.IsNullOrWhiteSpace(mComm.User.KundenNr))
                {
                    IsKunde = true;
                }
                else
                    IsKunde = false;
            } 
            catch (Exception ex)
            {
                // After an error the fields that were not yet reached keep their earlier values;
                // IsKunde is assigned last, so on a first run it stays false.
                MessageBox.Show(ex.Message, "Fernwartung_Init");
            }
        }

        /// <summary>
        /// Datenschutzstatus abfragen
        /// </summary>
        /// <returns>true, wenn ein Status vorhanden ist; ansonsten false</returns>
        public static bool SendCommDSGCheck()
        {
            try
            {
                // Also resets Zustimmung, so a non-customer never keeps an earlier consent flag.
                if(!IsKunde)
                {
                    Zustimmung = false;
                    return false;
                }
                mComm.Modus = mibelixCommModus.nurPruefen;
                mComm.Send(mibelixCommDSG.Status);
                if(mComm.Result == mibelixCommResult.OK)
                {
                    // Example: Eigene true and Auftrag false give Zustimmung true, and MainWindow
                    // then opens the window for existing own-account consent.
                    EigeneKonten = mComm.DSG.Eigene;
                    FremdeKonten = mComm.DSG.Auftrag;
                    Zustimmung = EigeneKonten || FremdeKonten;
                    return Zustimmung;
                }
                // A non-OK result leaves all three flags unchanged.
                return false;
            } 
            catch (Exception ex)
            {
                MessageBox.Show("Es ist ein Fehler aufgetreten:\n" + ex.ToString(), "Fernwartung: Status abfragen");
                // Rethrows after showing the message; MainWindow.Window_Loaded catches the
                // exception.
                throw;
            }
        }

        /// <summary>
        /// Zustimmung zur Datenschutzvereinbarung übermitteln
        /// </summary>
        /// <param name="Mail">E-Mail-Adresse</param>
        /// <returns>bool Erfolg</returns>
        public static bool SendCommDSG(string Mail)
        {
            mComm.Modus = mibelixCommModus.nurPruefen;
            // The parameter Mail hides the static field here, so a non-customer's typed address is
            // sent; customers keep the address read in Init.
            if (!IsKunde)
                mComm.User.EMail = Mail;
            mComm.Send(mibelixCommDSG.Zustimmung);
            if (mComm.Result == mibelixCommResult.OK)
            {
                MessageBox.Show("Die Zustimmung wurde erfolgreich an den MIBELIX-BanCo Support übermittelt. Sie können jetzt die Fernwartung starten.", "Zustimmung");
                return true;
            }
            else
            {
                // The error is shown without a title, and false is returned to the caller.
                MessageBox.Show(mComm.Error.ToString());
                return false;
            }
        }

        /// <summary>
        /// Widerruf übermitteln
        /// </summary>
        /// <returns>bool Erfolg</returns>
        public static bool SendCommDSGWiderruf()
        {
            mComm.Modus = mibelixCommModus.nurPruefen;
            // Here Mail is the static field, so the address sent is the one read in Init.
            if (!IsKunde)
                mComm.User.EMail = Mail;
            mComm.Send(mibelixCommDSG.Widerruf);
            if (mComm.Result == mibelixCommResult.OK)
            {
                MessageBox.Show("Der Widerruf wurde erfolgreich an den MIBELIX-BanCo Support übermittelt.", "Widerruf");
                return true;
            }
            else
            {
                MessageBox.Show(mComm.Error.ToString());
                return false;
            }
        }

        /// <summary>
        /// Pfad der PDF-Datei
        /// </summary>
        public static string Pdf
        {
            get
            {
                // Appends the file name directly to the DocPath setting and adds no separator
                // between them.
                return BralaLia.GetSetting(BralaLia.mibelixSettings.DocPath) + DS_PDF;
            }
        }
        /// <summary>
        /// Starte die Fernwartung
        /// Die Fernwartung liegt im eigenen Verzeichnis oder im BanCo-Programm Verzeichnis. 
        /// Sofern BanCo nicht installiert ist, muss zunächst BanCo installiert werden
        /// </summary>
        public static bool StartFernwartung()
        {
            try
            {
                // First looks for the program in the running program's own folder.
                string fwExe = AppDomain.CurrentDomain.BaseDirectory + TV_EXE;
                if (File.Exists(fwExe))
                {
                    Process.Start(fwExe);
                    return true;
                }
                // Falls back to the folder named by the EXEPath setting, again joined by plain
                // concatenation.
                fwExe = BralaLia.GetSetting(BralaLia.mibelixSettings.EXEPath) + TV_EXE;
                if (File.Exists(fwExe))
                {
                    Process.Start(fwExe);
                    return true;
                }
                MessageBox.Show("Die Fernwartung für MIBELIX-BanCo wurde nicht gefunden. Bitte wenden Sie sich an den Support oder installieren Sie die aktuelle Version von MIBELIX-BanCo","Fernwartung");
                return false;
            }
            catch (Exception ex)
            {
                // Errors, for example from Process.Start, are shown and reported as false, so
                // cmdStart_Click keeps its window open.
                MessageBox.Show(ex.Message, "Starte Fernwartung");
                return false;
            }
        }
        #endregion Methods
    }
}
