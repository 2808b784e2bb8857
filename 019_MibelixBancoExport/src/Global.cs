/*
 * Holds the process-wide state shared by the export wizard pages and the export routines, along
 * with a few helpers. The state covers the selected export kind, format and date range, the option
 * flags that the Datei page copies from its checkboxes, file names, counters, the progress window,
 * and the result and message of the last run. SetProgress links running exports to the progress
 * window, and GetBereich turns a range label into start and end dates. CreateDirectoryIfNeeded
 * prepares a target path, and WriteProtokoll appends lines to a log file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.Export
{
    public static class Global
    {
        public static MibelixExport gfrmExport;
        public static Mibelix.Banco.Db.Connection gDB;
        public static MibelixKonten gKonten;
        public static MibelixKategorien gKat;
        public static List<MibelixKostenstelle> gKostenstelle;
        public static eExport gExport;
        public static eDaten gDaten;
        public static eFormat gFormat;
        public static string gOFXVersion;
        public static string gCAMTVersion;
        public static BralaLia.mibelixSettings gBancoPathFlag;
        public static MibelixSerializer Serializer;
        public static DateTime gVon;
        public static DateTime gBis;
        public static bool gbExpEmpfZahlungen;
        public static bool gbKatAufsplitten;
        /// <summary>
        /// When true, the Datei page skips file-name validation and does not copy its option flags.
        /// </summary>
        public static bool gbClipboard;
        public static string gsClipboard;
        public static bool gbAutoExport;
        public static bool gbSofortExport;
        public static bool gbApp;
        public static string gsExportBeschr;
        public static int gExpFelder;
        public static string gFeldNamen;
        public static string gTrennzeichen;
        public static bool gbMultiDatei;
        public static bool gbMultiWorksheet;
        public static bool gbBuchungstag;
        public static bool gbUmsSplit;
        public static bool gbUmsUngebucht;
        public static bool gbMT940Warn;
        public static bool gbVerbose;
        public static bool gbNameDT;
        public static bool gbUmsValuta;
        public static bool gbUTF8;
        public static bool gbNotizVWZ;
        public static bool gbVWZKurz;
        public static bool gbFileOpen;
        /// <summary>
        /// Result of the last export. DoExport returns it, and it is set to true directly only for
        /// export kinds without their own routine.
        /// </summary>
        public static bool gbOK;
        public static bool gbAutoADO;
        public static bool gbADOSql;
        public static string pwdSql;
        public static bool gbQIFFormat;
        public static string gsPathFixData;
        public static string gsPathAppData;
        public static string gSelBackCol;
        public static string gsPathRoot;
        public static string gsPathImEx;
        public static string gDateiname;
        /// <summary>
        /// Set to the same trimmed name as gDateiname when the Datei page is validated.
        /// </summary>
        public static string gBaseDateiname;
        public static string gDefaultExtension;
        public static string gFilter;
        public static int gAnzExports;
        public static int gAnzUngebuchteExports;
        public static int gAnzExportFiles;
        public static int gAnzExportFiles2;
        /// <summary>
        /// Created and closed by DoExport for every export kind except Access. It is null between
        /// runs.
        /// </summary>
        public static MibelixProgress gProgress;

        public static int IndexDatei = 0;
        /// <summary>
        /// When true, the Datei page shows chkDoGesp, and the export runs only if that box is
        /// checked.
        /// </summary>
        public static bool gbChangeGespExport = false;
        public static int gGespExportID = 0;
        public static IList<bool> gbChecked = new List<bool>();
        public static IList<long> gSort = new List<long>();
        public static string gespSort = "";
        /// <summary>
        /// Reused by WriteProtokoll, which opens and closes it on every call, so no file stays open
        /// between log lines.
        /// </summary>
        private static StreamWriter sr = null;
        public static string gUmsID = "";
        public static List<MibelixUmsatz> glUms = new List<MibelixUmsatz>();
        public static int gKontoID = 0;
        public static bool gbUms = false;
        /// <summary>
        /// Message from the last export, shown by the Datei page after a failed run when it is not
        /// blank.
        /// </summary>
        public static string gsInfo = "";
        /// <summary>
        /// Copied from the progress window on every SetProgress call, so callers can read it after
        /// each update.
        /// </summary>
        public static bool gbCancel = false;

        public enum eDaten : int
        {
            dUMS = 1,
            dEMP = 2,
            dSAM = 3,
            dKTO = 4,
            dAUS = 5,
            dKAT = 6,
            dUEB = 7,
            dTAN = 8,
            dWKZ = 9,
            dZSS = 10,
            dXML = 11,
            dDTI = 12,
            dMAN = 13,
            dAPP = 14,
        }

        public enum eExport : int
        {
            Umsätze = 0,
            Empfänger = 1,
            Konto = 2,
            Access = 3,
            ADO = 4,
            Depot = 5,
            Kategorien = 6,
            TANListe = 7,
            Gespeichert = 8,
            App = 9,
            Auto = 10,
            /// <summary>
            /// TAN is an alias with the same value as TANListe.
            /// </summary>
            TAN = TANListe,
        }

        /// <summary>
        /// Typ der Zeilen in der Tabelle "Daten", die gespeicherte Exporte halten: Auto (9) läuft beim
        /// Programmende, AppExport (109) ist der Sofort-Export, AutoApp (118) ist beides.
        /// </summary>
        public enum eDataTyp : int
        {
            Auto = 9,
            Export = 100,
            AppExport = 109,
            AutoApp = 118,
        }

        /// <summary>
        /// Kontoarten der Kontenauswahl; die Werte sind die von mibelixKontoTyp, in den die Seite
        /// sie umwandelt (Bank und Umsatz: Online-Konto, Sparen: Bausparkonto).
        /// </summary>
        public enum KontoTyp : int
        {
            Umsatz = 0x1,
            Bank = 0x1,
            Depot = 0xC,     // Online- und Offline-Depot
            Sparen = 0x80,
            Alle = 0xFFFFFF,
        }

        public enum eFormat : int
        {
            CSV = 1,
            DTA = 2,
            /// <summary>
            /// DTAUS is an alias with the same value as DTA.
            /// </summary>
            DTAUS = DTA,
            QIF = 3,
            MT940 = 4,
            OFX = 5,
            DATEV = 6,
            XML = 7,
            CAMT = 8,
            XLS = 9,
        }

        public enum eImport : int
        {
            Umsätze = 0,
            Empfänger = 1,
            Mandat = 2,
            Zahlung = 3,
            Kategorien = 4,
        }

        public enum eWizardPage : int
        {
            Start = 1,
            Konto = 2,
            Format = 3,
            Felder = 4,
            Bereich = 5,
            Passwort = 6,
            Config = 7,
            Datei = 8,
            Export = 9,
            ExpName = 10,
            Error = 99,
        }

        /// <summary>
        /// Pushes the percentage and text to the progress window and reads back whether the user
        /// cancelled. When no window exists, nothing happens and gbCancel is not changed.
        /// </summary>
        public static void SetProgress(double dPcnt, string sText = "Fortschritt: ")
        {
            if (gProgress == null) return;
            gProgress.Progress = dPcnt;
            gProgress.Text = sText;
            gbCancel = gProgress.Canceled;
        }

        /// <summary>
        /// Converts a range label into dVon and dBis. An unknown label leaves both unchanged. The
        /// rolling ranges end either at the close of the previous month or, when bAktuellerMonat is
        /// set, at the close of the current month. Example: in month M, "letzte 3 Monate" gives the
        /// first day of M-3 to the last day of M-1. With the flag it gives the first day of M-2 to
        /// the last day of M.
        /// </summary>
        public static void GetBereich(string sBereich, ref DateTime dVon, ref DateTime dBis, bool bAktuellerMonat = false)
        {
            DateTime dHeute = DateTime.Today;
            DateTime dErster = new DateTime(dHeute.Year, dHeute.Month, 1);
            // nVerschiebung moves the start back one extra month when the current month is
            // excluded, so every rolling range still covers N whole months.
            int nVerschiebung = 1;
            int nEnde = 0;
            if (bAktuellerMonat)
            {
                nVerschiebung = 0;
                nEnde = 1;
            }
            // With nEnde 0 this is the last day of the previous month. With nEnde 1 it is the last
            // day of the current month.
            DateTime dEnde = dErster.AddMonths(nEnde).AddDays(-1);
            switch (sBereich)
            {
                // The single-month and calendar-year labels ignore bAktuellerMonat.
                case "aktueller Monat":
                    dVon = dErster;
                    dBis = dErster.AddMonths(1).AddDays(-1);
                    break;
                case "letzter Monat":
                    dVon = dErster.AddMonths(-1);
                    dBis = dErster.AddDays(-1);
                    break;
                case "letzte 2 Monate":
                    dVon = dErster.AddMonths(-(1 + nVerschiebung));
                    dBis = dEnde;
                    break;
                case "letzte 3 Monate":
                    dVon = dErster.AddMonths(-(2 + nVerschiebung));
                    dBis = dEnde;
                    break;
                case "letzte 4 Monate":
                    dVon = dErster.AddMonths(-(3 + nVerschiebung));
                    dBis = dEnde;
                    break;
                case "letzte 6 Monate":
                    dVon = dErster.AddMonths(-(5 + nVerschiebung));
                    dBis = dEnde;
                    break;
                case "letzte 9 Monate":
                    dVon = dErster.AddMonths(-(8 + nVerschiebung));
                    dBis = dEnde;
                    break;
                case "letzte 12 Monate":
                    dVon = dErster.AddMonths(-(11 + nVerschiebung));
                    dBis = dEnde;
                    break;
                case "letzte 24 Monate":
                    dVon = dErster.AddMonths(-(23 + nVerschiebung));
                    dBis = dEnde;
                    break;
                case "letzte 36 Monate":
                    dVon = dErster.AddMonths(-(35 + nVerschiebung));
                    dBis = dEnde;
                    break;
                case "letzte 48 Monate":
                    dVon = dErster.AddMonths(-(47 + nVerschiebung));
                    dBis = dEnde;
                    break;
                case "aktuelles Kalenderjahr":
                    dVon = new DateTime(dHeute.Year, 1, 1);
                    dBis = new DateTime(dHeute.Year, 12, 31);
                    break;
                case "letztes Kalenderjahr":
                    dVon = new DateTime(dHeute.Year - 1, 1, 1);
                    dBis = new DateTime(dHeute.Year - 1, 12, 31);
                    break;
            }
        }

        /// <summary>
        /// Checks that the drive of a local path exists and creates the file's directory if it is
        /// missing. It returns false after showing a message when the drive is absent or any step
        /// throws.
        /// </summary>
        public static bool CreateDirectoryIfNeeded(string sFile)
        {
            try
            {
                if (sFile.Length > 2)
                {
                    // Paths starting with two backslashes are network paths and skip the drive
                    // check.
                    if (sFile.Substring(0, 2) != "\\\\")
                    {
                        // Trimming turns a root such as "C:\" into "C:" before the existence test.
                        string sLaufwerk = Directory.GetDirectoryRoot(sFile).Trim('\\');
                        if (!Directory.Exists(sLaufwerk))
                        {
                            MessageBox.Show("Das Laufwerk >" + sLaufwerk + "< existiert nicht.", "Gespeicherten Export ändern", MessageBoxButton.OK, MessageBoxImage.Error);
                            return false;
                        }
                    }
                }
                // The directory of the file, not the file itself, is created, together with any
                // missing parent directories.
                if (!Directory.Exists(Path.GetDirectoryName(sFile)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(sFile) + "\\");
                }
                return true;
            }
            catch
            {
                // Any exception from the checks or the creation ends up here, and the directory
                // part is repeated in the message.
                string sPfad = Path.GetDirectoryName(sFile);
                MessageBox.Show("Das Pfad >" + sPfad + "< konnte nicht erstellt werden!", "Export", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Appends one timestamped line to BanCo.log and closes the file again. Any I/O error goes
        /// to the caller.
        /// </summary>
        public static void WriteProtokoll(string sText)
        {
            // The file name is appended to gsPathAppData with no separator, so that path is
            // expected to end with one.
            sr = new StreamWriter(gsPathAppData + "BanCo.log", true);
            sr.WriteLine(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss : ") + sText);
            sr.Close();
        }
    }
}
