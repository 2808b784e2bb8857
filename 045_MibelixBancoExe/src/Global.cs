/*
 * Holds the executable's shared state: paths read from settings, the communication object, the
 * main window and the current page. Init hands the shared images and the main window as owner to
 * the static holders of other modules and reads the paths. It then renews the bank code database
 * copy in the all-users folder from the program folder and deletes an old chipcard log.
 * Programmende runs the exit steps in a fixed order and returns false as soon as a question or a
 * page stops the exit. The remaining methods open dialogs, files or web pages and show any failure
 * in a message box, and SetRowAutoHeight derives a minimum row height from the communication
 * state.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows;
using Mibelix.Banco;
using Mibelix.Banco.Db;
using Mibelix.Banco.Comm;
using Mibelix.Banco.Chipcard;
using Mibelix.Banco.Exe;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Exe.Pages;
using Mibelix.Banco.Export;
using Mibelix.Banco.Login;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Sammellauf;
using Mibelix.Banco.WpfControls;

namespace Mibelix.Banco.Exe
{
    public static class Global
    {
        public static Connection Db_BLZ;

        /// <summary>
        /// Each path setting has file names appended to it with no separator, so its value must end
        /// with a path separator for names such as "blz.ai10" to form valid paths.
        /// </summary>
        public static string PathFixData; // progpath
        public static string PathAppData; // AppData
        public static string PathAllUser; // ProgramData
        public static string PathSkin;    // skinpath
        public static string ProgrammName; // programm name
        public static string PathBanCo; // Sicherungspfad

        /// <summary>
        /// Init sets Comm.Owner without a null check, so Comm must be assigned before Init runs.
        /// SetRowAutoHeight handles null and then keeps its default height.
        /// </summary>
        public static MibelixComm Comm;
        /// <summary>
        /// Init passes whatever this holds at call time to the owner fields of the other modules,
        /// and Programmende uses its frame and dock unguarded, so it must be set before either
        /// call.
        /// </summary>
        public static MainWindow MainWin = null;
        public static MibelixPageBase CurrentPage = null;
        public static pageAuswertung pageAusw = null;

        public static bool CancelUnload = false;

        /// <summary>
        /// Created once when the class is set up and shared by reference with the docking and login
        /// modules in Init, so all of them work on the same image collection.
        /// </summary>
        public static MibelixImages Images = new MibelixImages();

        public static bool Init()
        {
            Log.Add("Global.Init");

            // Filled from the skin setting, the same value that is stored in PathSkin a few steps
            // later.
            Images.Fill(BralaLia.GetSetting(BralaLia.mibelixSettings.DatSkin));

            Mibelix.Banco.DockControls.Global.Images = Images;
            Mibelix.Banco.Login.Global.Images = Images;

            Mibelix.Banco.DockControls.Global.Owner = MainWin;
            Mibelix.Banco.Grids.Global.Owner = MainWin;
            Mibelix.Banco.Wizard.Global.Owner = MainWin;
            BralaLia.Owner = MainWin;
            Mibelix.Banco.Login.Global.Owner = MainWin;
            Comm.Owner = MainWin;
            WpfControls.Global.Owner = MainWin;

            ProgrammName = BralaLia.GetSetting(BralaLia.mibelixSettings.ProgrammName);
            PathBanCo = BralaLia.GetSetting(BralaLia.mibelixSettings.PathBanCo);

            PathFixData = BralaLia.GetSetting(BralaLia.mibelixSettings.PathFixData);
            PathAppData = BralaLia.GetSetting(BralaLia.mibelixSettings.PathAppData);
            PathAllUser = BralaLia.GetSetting(BralaLia.mibelixSettings.PathAllUser);
            PathSkin = BralaLia.GetSetting(BralaLia.mibelixSettings.DatSkin);

            Log.Add("BLZ Datenbank prüfen");
            // The copy in the all-users folder is renewed on every start: any existing copy is
            // deleted and the program folder's file is copied over it. If the delete fails,
            // File.Copy without overwrite throws because the target still exists, and that error
            // is only logged, so the older copy stays in place.
            if (File.Exists(PathFixData + "blz.ai10"))
            {
                if (File.Exists(PathAllUser + "blz.ai10"))
                {
                    try
                    {
                        Log.Add("BLZ Datenbank löschen");
                        File.Delete(PathAllUser + "blz.ai10");
                        Log.Add("Vorhandene BLZ Datenbank gelöscht");
                    }
                    catch (Exception ex)
                    {
                        Log.Add("Die Bankleitzahl - Datenbank kann nicht gelöscht oder kopiert werden.");
                        Log.Add(ex.Message);
                    }
                }
                try
                {
                    Log.Add("Copy BLZ Datenbank");
                    File.Copy(PathFixData + "blz.ai10", PathAllUser + "blz.ai10");
                }
                catch (Exception ex)
                {
                    Log.Add("Fehler beim Kopieren der Bankleitzahl - Datenbank");
                    Log.Add(ex.Message);
                }
            }
            else
            {
                // A missing source file only shows a message. Init still goes on and returns true.
                Log.Add("BLZ Datenbank nicht gefunden");
                MessageBox.Show("Bankleitzahl-Datenbank nicht gefunden:\n" + PathFixData + "blz.ai10", "Init");
            }

            // This delete sits outside any try block, so an exception here leaves Init instead of
            // being logged.
            if (File.Exists(PathAppData + "Chipcard.log"))
            {
                Log.Add("Chipcard.log löschen");
                File.Delete(PathAppData + "Chipcard.log");
            }
            // Every path that does not throw returns true, including the one where the bank code
            // database was not found.
            return true;
        }

        /// <summary>
        /// Programmende abarbeiten
        /// </summary>
        /// <param name="CloseSilently">
        /// true, wenn ohne Rückfragen beendet werden soll (z.B. beim Logout)</param>
        /// <returns>
        /// true, wenn Programm beendet werden soll
        /// false, wenn Programm nicht beendet werden soll (z.B. weil in anderem Fenster Daten noch nicht gespeichert sind)</returns>
        public static bool Programmende(bool CloseSilently)
        {
            Log.Add("EXIT: Programmende Start");

            // The open-orders question comes first. If the user chooses to send and sending fails,
            // or the user cancels, the exit stops before any other step has run.
            if (!OffeneAuftrFragen(CloseSilently))
            {
                Log.Add("EXIT: OffeneAuftrFragen = false");
                return false;
            }

            Log.Add("EXIT: CheckCardInserted");
            // The card-in-reader warning runs only on interactive exits and only while this flag
            // is set. The same flag is passed on to the message box.
            if (!CloseSilently && BralaLia.GetFlag(BralaLia.mibelixFlags.Hinweis_Gelesen11))
            {
                // With no card reader configured, the hardware check is skipped and only logged.
                if (BralaLia.Serializer.AllUsers.Readers.Reader.Count == 0)
                {
                    Log.Add("EXIT: Kein Leser eingerichtet");
                }
                else
                {
                    Log.Add("EXIT: reader.IsCardInserted");
                    MibelixCardReader Reader = new MibelixCardReader();
                    if (Reader.IsCardInserted())
                    {
                        Log.Add("EXIT: CardIsInserted");
                        // OK continues the exit with the card still in the reader. Cancel aborts
                        // it.
                        if (BralaLia.MsgBox("Ihre Chipkarte befindet sich noch im Lesegerät.", "Chipkarte", MessageBoxButton.OKCancel, BralaLia.mibelixFlags.Hinweis_Gelesen11)
                            == MessageBoxResult.Cancel)
                        {
                            Log.Add("EXIT: CardInserted: Cancel");
                            return false;
                        }
                    }
                }
            }

            // The page title is saved before the page is asked to close, so it stays stored even
            // when PageClosing then refuses and the exit is aborted.
            if (CurrentPage != null)
            {
                string pageTitle = BralaLia.GetPageTitle(CurrentPage.Page);
                BralaLia.SetSetting(BralaLia.mibelixSettings.PageProgramBeenden, pageTitle);
            }

            Log.Add("EXIT: LoescheFenster");
            // PageClosing is the last step that can stop the exit. Sending open orders and saving
            // the page setting have already happened by then and are not undone.
            if (CurrentPage != null && !CurrentPage.PageClosing())
            {
                Log.Add("EXIT: PageClosing = false, Page = " + CurrentPage.Title);
                return false;
            }

            // The automatic fetch at the end of the program runs once no question or page can
            // stop the exit any more.
            if (!CloseSilently) clsSend.AutoAbruf(true);

            // Silent exits such as a logout never run the automatic exports. They run after
            // the fetch, so they hold the transactions it brought.
            if (!CloseSilently)
            {
                Log.Add("EXIT: StartADOExport");
                StartADOExport();
                Log.Add("EXIT: StartAutoExport");
                StartAutoExport();
            }

            // From here on nothing can cancel the exit. Every remaining step runs and the method
            // returns true.
            MainWin.fraMain.Content = null;

            MainWin.mainDock.SaveLayout();

            // The user and account lists are cleared only after the logout, so the logout still
            // sees them.
            User.Logout(true);

            clsAuszug.DeletePdfFiles();

            CurrentPage = null;
            pageAusw = null;

            User.Konten = null;
            User.Kategorien = null;

            Log.Add("EXIT: Programmende End");
            return true;
        }

        /// <summary>
        /// Bei offenen Aufträgen fragen, ob abgeschickt werden sollen
        /// </summary>
        /// <param name="CloseSilently"></param>
        /// <returns>true, wenn abgeschickt oder nicht gefragt wurde</returns>
        private static bool OffeneAuftrFragen(bool CloseSilently)
        {
            // Interactive exits only, and never with demo data. Without the OffAuftrFragen flag no
            // question is asked and the exit goes on.
            if (!CloseSilently && !User.IsDemoDaten && BralaLia.Flag.OffAuftrFragen)
            {

                // The type and status enums are written into the SQL as their integer values, so
                // the query returns every order row of the account-orders type that is still open.
                RecordSet rstOffeneAufträge = new RecordSet("SELECT * FROM Aufträge WHERE Typ = " + ((int)BralaLia.eAuftragTyp.KontoAufträge).ToString() + " AND Status = " + ((int)BralaLia.eAuftragStatus.OffenerAuftrag).ToString(), User.Db);
                if (rstOffeneAufträge.RecordCount > 0)
                {
                    Log.Add("EXIT: OffeneAuftrFragen : Count = " + rstOffeneAufträge.RecordCount.ToString());
                    int count = 0;
                    rstOffeneAufträge.MoveFirst();
                    while (!rstOffeneAufträge.EOF)
                    {
                        int KontoID = rstOffeneAufträge.GetLong("KontoID");
                        // Only orders the user could actually send are counted: the account must
                        // be in User.Konten and the user needs both the order right and the send
                        // right for it. For example, three open orders with one on an account
                        // lacking the send right gives a count of 2, and the question says 2.
                        if (User.Konten.Exists(KontoID)
                            && BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Auftraege, KontoID)
                            && BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Senden, KontoID))
                        {
                            count++;
                        }
                        rstOffeneAufträge.MoveNext();
                    }
                    rstOffeneAufträge.Close();
                    // With no sendable orders no question is shown and true is returned, even
                    // though open rows exist.
                    if (count > 0)
                    {
                        // Yes sends through HbDoSend and aborts the exit if sending fails. No
                        // continues the exit without sending. Cancel aborts it.
                        MessageBoxResult iResult = BralaLia.MsgBox("Es gibt " + count.ToString() + " offene Aufträge. Möchten Sie diese vor Beenden des Programms abschicken?", "Offene Aufträge",
                            MessageBoxButton.YesNoCancel, MessageBoxImage.Question, BralaLia.mibelixFlags.Hinweis_Gelesen3);
                        if (iResult == MessageBoxResult.Yes)
                        {
                            if (!clsSend.HbDoSend(false,false, false))
                                return false;
                        }
                        else if (iResult == MessageBoxResult.Cancel)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// ADO Export beim Programmende starten
        /// </summary>
        private static void StartADOExport()
        {
            try
            {
                // Runs only when the automatic ADO export flag is set. Without it the method does
                // nothing.
                if (BralaLia.Flag.ExAutoADO)
                {
                    Log.Add("EXIT: AutoADO Flag gesetzt");
                    // The non-short-circuit & asks for both rights every time. The export needs
                    // the turnover right and the balance right for all accounts, and without both
                    // the user gets a message instead.
                    bool right = BralaLia.Rechte.HasRightAll(BralaLia.mibelixRights.Umsatz) &
                        BralaLia.Rechte.HasRightAll(BralaLia.mibelixRights.Saldo);
                    if (right)
                    {
                        if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.ExportADO, false))
                        {
                            Log.Add("EXIT: Start autoado");
                            // Constructing MibelixExport with StartAuto is what triggers the
                            // export here.
                            MibelixExport fmExport = new MibelixExport(eExportParams.StartAuto, User.Db);
                        }
                    }
                    else
                        BralaLia.MsgBox("Um Daten zu exportieren, benötigen Sie das Recht, für alle Konten Umsätze und Salden zu sehen");
                }
            }
            catch (Exception ex)
            {
                // Any exception is shown and swallowed, so a failed export never stops
                // Programmende from finishing the exit.
                MessageBox.Show(ex.Message, "StartADOExport");
            }
        }

        /// <summary>
        /// AutoExport starten
        /// </summary>
        private static void StartAutoExport()
        {
            try
            {
                // Works like StartADOExport but is driven by the program-end export flag, is
                // checked against the file export function and starts the export with EndAuto.
                if (BralaLia.Flag.ExAutoPrgEnd)
                {
                    Log.Add("EXIT: AutoExport Flag gesetzt");
                    bool right = BralaLia.Rechte.HasRightAll(BralaLia.mibelixRights.Umsatz) &
                        BralaLia.Rechte.HasRightAll(BralaLia.mibelixRights.Saldo);
                    if (right)
                    {
                        if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.ExportDatei, false))
                        {
                            Log.Add("EXIT: Start Export");
                            // As in StartADOExport, constructing the export object starts the
                            // export. The variable itself is not used afterwards.
                            MibelixExport fmExport = new MibelixExport(eExportParams.EndAuto, User.Db);
                        }
                    }
                    else
                        BralaLia.MsgBox("Um Daten zu exportieren, benötigen Sie das Recht, für alle Konten Umsätze und Salden zu sehen");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "StartAutoExport");
            }
        }

        /// <summary>
        /// Starts the given file or program with its arguments. A failed start is shown with the
        /// path and the error, and then false is returned instead of an exception.
        /// </summary>
        public static bool StartProgram(string path, string arguments)
        {
            try
            {
                Process Prog = new Process();
                Prog.StartInfo.FileName = path;
                Prog.StartInfo.Arguments = arguments;
                Prog.Start();
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Start von\n" + path + "\n" + ex.Message, "StartProgram");
                return false;
            }
        }

        public static void Taschenrechner()
        {
            // Shown modally with no catch, so an error while creating or showing the dialog
            // reaches the caller.
            frmRechner newDlg = new frmRechner();
            newDlg.ShowDialog();
        }

        public static void Verbindungstest()
        {
            try
            {
                frmVerbindungstest newDlg = new frmVerbindungstest();
                newDlg.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Anzeigen des Verbindungs-Tests:\n" + ex.Message, "ZeigeSupport");
            }
        }

        public static void ZeigeSupport()
        {

            try
            {
                // A failure to open the page is shown in a message box and not passed on. The
                // other web page methods below follow the same pattern.
                Process.Start("https://www.homebanking.example/support.html");

            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Anzeigen der Support-Seite\n" + ex.Message, "ZeigeSupport");

            }
        }

        public static void ZeigeAktuelleHinweise()
        {
            try
            {
                Process.Start("https://www.homebanking.example/aktuelles");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Anzeigen der aktuellen Hinweise\n" + ex.Message, "ZeigeAktuelleHinweise");
            }
        }

        /// <summary>
        /// Handbuch anzeigen
        /// </summary>
        public static void ZeigeHandbuch()
        {
            try
            {
                // StartProgram already catches start errors and shows its own message, so this
                // catch only covers building the path. The file name is appended directly to
                // PathFixData.
                string Datei = PathFixData + "MIBELIX-BanCo10Handbuch.pdf";
                Global.StartProgram(Datei, "");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Anzeigen des Handbuchs\n" + ex.Message, "ZeigeHandbuch");
            }
        }

        /// <summary>
        /// Neuerungen anzeigen
        /// </summary>
        public static void ZeigeNeuerungen()
        {
            try
            {
                // Like ZeigeHandbuch, a failed start is reported by StartProgram, which shows the
                // full file path.
                string Datei = PathFixData + "MIBELIX-BanCo10 Neuerungen.pdf";
                Global.StartProgram(Datei, "");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Anzeigen der Neuerungen\n" + ex.Message, "ZeigeNeuerungen");
            }
        }

        /// <summary>
        /// Updates anzeigen
        /// </summary>
        public static void ZeigeUpdates()
        {
            try
            {
                Process.Start("https://www.homebanking.example/forum/viewforum.php?f=1");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Anzeigen der Updates\n" + ex.Message, "ZeigeUpdates");
            }
        }


        /// <summary>
        /// HP anzeigen
        /// </summary>
        public static void ZeigeHP()
        {
            try
            {
                Process.Start("https://www.homebanking.example");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Anzeigen der Internet-Seite\n" + ex.Message, "ZeigeHP");
            }
        }


        /// <summary>
        /// FAQ zeigen
        /// </summary>
        public static void ZeigeFaq()
        {
            try
            {
                Process.Start("https://www.homebanking.example/faq");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Anzeigen der FAQ\n" + ex.Message, "ZeigeFaq");
            }
        }


        /// <summary>
        /// Willkommens-Info ab Version 10.0.0 anzeigen
        /// </summary>
        public static bool ZeigeWillkommen()
        {
            Log.Add("pageUebersicht: Show Willkommen 10");
            frmWillkommen newDlg = new frmWillkommen();
            newDlg.ShowDialog();
            // A positive result from the welcome dialog starts the customising mode of the
            // overview page, but only if that page exists at the moment.
            if (newDlg.Result)
            {
                if (clsPages.pgUebersicht != null)
                {
                    clsPages.pgUebersicht.StartAnpassen();
                }
            }

            // The dialog's result is returned whether or not the overview page was there to act on
            // it.
            return newDlg.Result;
        }




        /// <summary>
        /// Forum zeigen
        /// </summary>
        public static void ZeigeForum()
        {
            try
            {
                Process.Start("https://forum.homebanking.example");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Anzeigen des Forums\n" + ex.Message, "ZeigeForum");
            }
        }


        /// <summary>
        /// FestgeldPartner zeigen
        /// </summary>
        public static void ZeigeFestgeld()
        {
            try
            {
                Process.Start("https://festgeld.fmh.de/");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Anzeigen der Festgeld-Seite\n" + ex.Message, "ZeigeFestgeld");
            }
        }

        /// <summary>
        /// TagesgeldPartner zeigen
        /// </summary>
        public static void ZeigeTagesgeld()
        {
            try
            {
                Process.Start("https://tagesgeld.fmh.de/");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Anzeigen der Tagesgeld-Seite\n" + ex.Message, "ZeigeTagesgeld");
            }
        }

        /// <summary>
        /// Baufi-Partner zeigen
        /// </summary>
        public static void ZeigeBaufi()
        {

            try
            {
                Process.Start("https://finanzierung.example/");

            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Anzeigen der Support-Seite\n" + ex.Message, "ZeigeSupport");

            }
        }

        // Rowhöhe in Abhängigkeit vom Kommunikationsstatus
        public static void SetRowAutoHeight()
        {

            // Kept as the default when no communication object exists, so the row height is still
            // set to 26.
            int iTestVer = 26;

            if (Global.Comm != null)
            {
                mibelixCommState eCommVar = Global.Comm.User.State;
                // Compares the enum's underlying values. While the state lies below the CHBCI
                // dialog init, the stored TestVer is used instead. For example, a State below that
                // point with TestVer ALFHBCI_DIALOG_INIT gives 22.
                if (eCommVar < mibelixCommState.CHBCI_DIALOG_INIT)
                {
                    eCommVar = Global.Comm.User.TestVer;
                }

                // MIBELIX gives 22 and NET gives 24. Every other state, CHBCI included, gives 26.
                switch (eCommVar)
                {
                    case mibelixCommState.ALFHBCI_DIALOG_INIT:
                        {
                            iTestVer = 22;
                            break;
                        }
                    case mibelixCommState.NETHBCI_DIALOG_INIT:
                        {
                            iTestVer = 24;
                            break;
                        }
                    default:
                        {
                            iTestVer = 26;
                            break;
                        }
                }
            }

            // The derived height is written to the shared setting in every case, including when
            // Comm is null.
            BralaLia.Setting.RowMinHeightAuto = iTestVer;
        }
    }

}
