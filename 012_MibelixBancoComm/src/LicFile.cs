using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Comm
{
    /// <summary>
    /// Lizenzdatei (Banco10.dat im Programmdaten-Ordner): die Freischalt-Daten des Benutzers als
    /// Zeilen "Name=Wert", mit Crypter verschlüsselt. Beim Laden und Speichern wird der Zustand
    /// aus den gespeicherten Daten bestimmt: Testzeitraum ab dem ersten Start, einmalige
    /// Verlängerung, Test einer höheren Version, EBICS-Modultest und neuer PC.
    /// </summary>
    internal class LicFile
    {
        #region Konstanten

        private const int TEST_TAGE = 30;       // Testzeitraum ab dem ersten Start
        private const int RESTART_TAGE = 14;    // Verlängerung / Test einer höheren Version
        private const int MODULTEST_TAGE = 14;  // Test des EBICS-Moduls
        private const int NEUER_PC_TAGE = 14;   // erneute Freischaltung auf einem neuen PC
        private const string DATEI_NAME = "Banco10.dat";

        #endregion

        #region Daten

        private bool mNeuerPcAbgelaufen = false;

        internal UserDaten User;
        internal bool UserLoaded = false;
        internal string LicenseFile;

        #endregion

        #region Konstruktoren

        internal LicFile(UserDaten user) : this(user, false)
        {
        }

        internal LicFile(UserDaten user, bool withoutLoad)
        {
            User = user;
            LicenseFile = BralaLia.GetSetting(BralaLia.mibelixSettings.PathFixData) + DATEI_NAME;
            if (!withoutLoad)
            {
                LadeUser();
            }
        }

        #endregion

        #region Laden und Speichern

        /// <summary>
        /// Liest die Lizenzdatei; false, wenn sie fehlt oder nicht lesbar ist.
        /// </summary>
        internal bool LadeUser()
        {
            try
            {
                if (string.IsNullOrEmpty(LicenseFile) || !File.Exists(LicenseFile))
                {
                    Log.Add("LadeUser: Lizenzdatei nicht vorhanden " + LicenseFile);
                    UserLoaded = false;
                    return false;
                }
                if (!LeseDaten(File.ReadAllText(LicenseFile)))
                {
                    Log.Add("LadeUser: Lizenzdatei nicht lesbar " + LicenseFile);
                    UserLoaded = false;
                    return false;
                }
                UserLoaded = true;
                // LastDatum ist der letzte Tag, an dem das Programm lief: er rückt nur vor
                if (string.Compare(MibelixProcs.TodayHbci(), User.LastDatum) > 0)
                {
                    User.LastDatum = MibelixProcs.TodayHbci();
                    SaveUser(true, false);
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Add("LadeUser: " + ex.Message);
                UserLoaded = false;
                return false;
            }
        }

        /// <summary>
        /// Übernimmt die Daten einer Lizenzdatei einer früheren Version (deren Inhalt).
        /// </summary>
        internal bool LadeOldUser(string LicData)
        {
            try
            {
                return !string.IsNullOrEmpty(LicData) && LeseDaten(LicData);
            }
            catch (Exception ex)
            {
                Log.Add("LadeOldUser: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Schreibt die Lizenzdatei. mitLog speichert das dauerhafte Protokoll mit; geprueft
        /// vermerkt darin, dass der Server die Freischaltung eben bestätigt hat.
        /// </summary>
        internal bool SaveUser(bool mitLog = true, bool geprueft = false)
        {
            if (!UserLoaded || User == null || string.IsNullOrEmpty(LicenseFile))
            {
                return false;
            }
            try
            {
                mibelixCommState basis = BasisState();
                if (geprueft)
                {
                    Log.SetLog("Freischaltung vom Server bestätigt: " + ((int)basis).ToString());
                }
                PruefeZustand(basis);
                if (string.IsNullOrEmpty(User.LicenseFileId))
                {
                    User.LicenseFileId = Guid.NewGuid().ToString("N");
                }
                User.LicFileVer++;

                StringBuilder sb = new StringBuilder();
                Schreibe(sb, "LicenseFileId", User.LicenseFileId);
                Schreibe(sb, "LicFileVer", User.LicFileVer.ToString());
                Schreibe(sb, "State", ((int)basis).ToString());
                Schreibe(sb, "TestVer", ((int)User.TestVer).ToString());
                Schreibe(sb, "RestartVer", ((int)User.RestartVer).ToString());
                Schreibe(sb, "RestartDatum", User.RestartDatum);
                Schreibe(sb, "StartDatum", User.StartDatum);
                Schreibe(sb, "LastDatum", User.LastDatum);
                Schreibe(sb, "CheckDatum", User.CheckDatum);
                Schreibe(sb, "ZahlDatum", User.ZahlDatum);
                Schreibe(sb, "DatumPruefeDaten", User.DatumPruefeDaten);
                Schreibe(sb, "Module", User.Module.ToString());
                Schreibe(sb, "Modul1Test", User.Modul1Test);
                Schreibe(sb, "AnzLiz", User.AnzLiz.ToString());
                Schreibe(sb, "SysInfo", User.SysInfo);
                Schreibe(sb, "SysInfoChgDatum", User.SysInfoChgDatum);
                Schreibe(sb, "Anrede", User.Anrede);
                Schreibe(sb, "Vorname", User.Vorname);
                Schreibe(sb, "Nachname", User.Nachname);
                Schreibe(sb, "Strasse", User.Strasse);
                Schreibe(sb, "PLZ", User.PLZ);
                Schreibe(sb, "Ort", User.Ort);
                Schreibe(sb, "EMail", User.EMail);
                Schreibe(sb, "BankName", User.BankName);
                Schreibe(sb, "BLZ", User.BLZ);
                Schreibe(sb, "KundenNr", User.KundenNr);
                Schreibe(sb, "DateiNr", User.DateiNr.ToString());
                Schreibe(sb, "SperrInfo", User.SperrInfo);
                Schreibe(sb, "Gutschein", User.Gutschein);
                Schreibe(sb, "SofortKey", User.SofortKey);
                Schreibe(sb, "BasisKonto", User.BasisKonto);
                Schreibe(sb, "OldAnzPlaetze", User.OldAnzPlaetze.ToString());
                Schreibe(sb, "OldModule", User.OldModule.ToString());
                Schreibe(sb, "OldRegVer", ((int)User.PayData.OldRegVer).ToString());
                Schreibe(sb, "OldVerNr", User.PayData.OldVerNr);
                Schreibe(sb, "PayData", User.PayData.PayDataString);
                if (mitLog)
                {
                    Schreibe(sb, "Log", Log.Gespeichert);
                }

                string pfad = Path.GetDirectoryName(Path.GetFullPath(LicenseFile));
                if (!Directory.Exists(pfad))
                {
                    Directory.CreateDirectory(pfad);
                }
                File.WriteAllText(LicenseFile, Crypter.Encrypt(sb.ToString(), null));
                return true;
            }
            catch (Exception ex)
            {
                Log.Add("SaveUser: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Verlängerung des Testzeitraums per Code: die Codes vergibt allein der Support des
        /// Herstellers, hier gibt es nichts, wogegen ein Code geprüft werden könnte; jeder Code
        /// wird abgelehnt.
        /// </summary>
        internal bool RestartCode(string code)
        {
            Log.SetLog("RestartCode: Code nicht anerkannt " + code);
            SaveUser(true, false);
            return false;
        }

        /// <summary>
        /// Offline-Freischaltung per Code (offline.txt): auch diese Codes vergibt allein der
        /// Hersteller, und was sich hier aus den Daten des Benutzers bilden ließe, kann jeder
        /// selbst bilden; jeder Code wird abgelehnt.
        /// </summary>
        internal static bool OfflineCode(string code)
        {
            Log.SetLog("OfflineCode: Code nicht anerkannt " + code);
            return false;
        }

        private bool LeseDaten(string inhalt)
        {
            string text;
            try
            {
                text = Crypter.Decrypt(inhalt.Trim(), null);
            }
            catch (Exception)
            {
                return false;
            }
            Dictionary<string, string> werte = new Dictionary<string, string>();
            foreach (string zeile in text.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int pos = zeile.IndexOf('=');
                if (pos > 0)
                {
                    werte[zeile.Substring(0, pos)] = Uri.UnescapeDataString(zeile.Substring(pos + 1).TrimEnd('\r'));
                }
            }
            if (!werte.ContainsKey("State"))
            {
                return false;
            }

            User.LicenseFileId = Wert(werte, "LicenseFileId");
            User.LicFileVer = GetInt(Wert(werte, "LicFileVer"));
            User.TestVer = (mibelixCommState)GetInt(Wert(werte, "TestVer"));
            User.RestartVer = (mibelixCommState)GetInt(Wert(werte, "RestartVer"));
            User.RestartDatum = Wert(werte, "RestartDatum");
            User.StartDatum = Wert(werte, "StartDatum");
            User.LastDatum = Wert(werte, "LastDatum");
            User.CheckDatum = Wert(werte, "CheckDatum");
            User.ZahlDatum = Wert(werte, "ZahlDatum");
            User.DatumPruefeDaten = Wert(werte, "DatumPruefeDaten");
            User.Module = GetInt(Wert(werte, "Module"));
            User.Modul1Test = Wert(werte, "Modul1Test");
            User.AnzLiz = GetInt(Wert(werte, "AnzLiz"));
            User.SysInfo = Wert(werte, "SysInfo");
            User.SysInfoChgDatum = Wert(werte, "SysInfoChgDatum");
            User.Anrede = Wert(werte, "Anrede");
            User.Vorname = Wert(werte, "Vorname");
            User.Nachname = Wert(werte, "Nachname");
            User.Strasse = Wert(werte, "Strasse");
            User.PLZ = Wert(werte, "PLZ");
            User.Ort = Wert(werte, "Ort");
            User.EMail = Wert(werte, "EMail");
            User.BankName = Wert(werte, "BankName");
            User.BLZ = Wert(werte, "BLZ");
            User.KundenNr = Wert(werte, "KundenNr");
            User.DateiNr = GetInt(Wert(werte, "DateiNr"));
            User.SperrInfo = Wert(werte, "SperrInfo");
            User.Gutschein = Wert(werte, "Gutschein");
            User.SofortKey = Wert(werte, "SofortKey");
            User.BasisKonto = Wert(werte, "BasisKonto");
            User.OldAnzPlaetze = GetInt(Wert(werte, "OldAnzPlaetze"));
            User.OldModule = GetInt(Wert(werte, "OldModule"));
            User.PayData.OldRegVer = (mibelixCommState)GetInt(Wert(werte, "OldRegVer"));
            User.PayData.OldVerNr = Wert(werte, "OldVerNr");
            User.PayData.PayDataString = Wert(werte, "PayData");
            if (werte.ContainsKey("Log"))
            {
                Log.Gespeichert = werte["Log"];
            }
            User.IsRestartTest = false;
            mNeuerPcAbgelaufen = false;
            PruefeZustand((mibelixCommState)GetInt(werte["State"]));
            return true;
        }

        private static string Wert(Dictionary<string, string> werte, string name)
        {
            string wert;
            return werte.TryGetValue(name, out wert) ? wert : "";
        }

        private static void Schreibe(StringBuilder sb, string name, string wert)
        {
            sb.Append(name + "=" + Uri.EscapeDataString(wert ?? "") + "\n");
        }

        #endregion

        #region Zustand

        /// <summary>
        /// Der Zustand, der in der Datei steht: die freigeschaltete Version auch während eines
        /// Tests einer höheren Version; Test und abgelaufener Test ergeben sich aus den Daten.
        /// </summary>
        private mibelixCommState BasisState()
        {
            mibelixCommState state = User.State;
            if (User.IsRestartTest || mNeuerPcAbgelaufen)
            {
                state = User.RegVer;
            }
            if (state == mibelixCommState.TestStarted || state == mibelixCommState.TestOver)
            {
                state = mibelixCommState.NotStarted;
            }
            return state;
        }

        private void PruefeZustand(mibelixCommState basis)
        {
            User.IsRestartTest = false;
            User.IsModulTest = false;
            mNeuerPcAbgelaufen = false;
            User.State = basis;
            User.RestTage = 0;
            if (basis == mibelixCommState.Blocked)
            {
                return;
            }
            if (basis >= mibelixCommState.RegBasis)
            {
                User.RegVer = basis;
                // Neuer PC: die Freischaltung muss innerhalb der Frist erneuert werden
                if (!BralaLia.IsUSBVersion && !string.IsNullOrEmpty(User.SysInfo) &&
                    User.SysInfo != GetSysCheckSum(User.EMail))
                {
                    if (string.IsNullOrEmpty(User.SysInfoChgDatum))
                    {
                        User.SysInfoChgDatum = MibelixProcs.TodayHbci();
                        Log.SetLog("Neuer PC erkannt");
                    }
                    User.RestTage = RestTage(User.SysInfoChgDatum, NEUER_PC_TAGE);
                    if (User.RestTage == 0)
                    {
                        mNeuerPcAbgelaufen = true;
                        User.State = mibelixCommState.TestOver;
                    }
                    return;
                }
                if ((User.Module & 1) == 0 && !string.IsNullOrEmpty(User.Modul1Test))
                {
                    int modulTage = RestTage(User.Modul1Test, MODULTEST_TAGE);
                    if (modulTage > 0)
                    {
                        User.IsModulTest = true;
                        User.RestTage = modulTage;
                    }
                }
                // Test einer höheren Version
                if (User.RestartVer > basis)
                {
                    int tage = RestTage(User.RestartDatum, RESTART_TAGE);
                    if (tage > 0)
                    {
                        User.IsRestartTest = true;
                        User.TestVer = User.RestartVer;
                        User.RestTage = tage;
                        User.State = mibelixCommState.TestStarted;
                    }
                }
                return;
            }

            // nicht freigeschaltet: Testzeitraum ab dem ersten Start, einmal verlängerbar
            if (string.IsNullOrEmpty(User.StartDatum))
            {
                User.StartDatum = MibelixProcs.TodayHbci();
            }
            int rest = RestTage(User.StartDatum, TEST_TAGE);
            if (!string.IsNullOrEmpty(User.RestartDatum))
            {
                rest = Math.Max(rest, RestTage(User.RestartDatum, RESTART_TAGE));
            }
            if (rest > 0)
            {
                User.State = mibelixCommState.TestStarted;
                User.RestTage = rest;
            }
            else
            {
                User.State = mibelixCommState.TestOver;
            }
        }

        /// <summary>
        /// Verbleibende Tage einer Frist ab datum ("yyyyMMdd"), gezählt bis zum späteren von heute
        /// und LastDatum; ein unlesbares Datum oder eines in der Zukunft zählt als abgelaufen.
        /// </summary>
        private int RestTage(string datum, int frist)
        {
            DateTime start = MibelixProcs.ConvHbci2Date(datum);
            DateTime heute = MibelixProcs.ConvHbci2Date(User.LastDatum);
            if (heute < DateTime.Today) heute = DateTime.Today;
            if (start == DateTime.MinValue || start > DateTime.Today)
            {
                return 0;
            }
            int rest = frist - (int)(heute - start).TotalDays;
            return rest > 0 ? rest : 0;
        }

        #endregion

        #region Statische Hilfen

        /// <summary>
        /// Zahl aus Text; nicht lesbar ergibt 0.
        /// </summary>
        internal static int GetInt(string text)
        {
            int wert;
            if (!string.IsNullOrEmpty(text) && int.TryParse(text.Trim(), out wert))
            {
                return wert;
            }
            return 0;
        }

        /// <summary>
        /// Prüfsumme dieses Systems (Rechnername) zusammen mit der E-Mail-Adresse; die USB-Version
        /// hängt nur an der E-Mail-Adresse.
        /// </summary>
        internal static string GetSysCheckSum(string email)
        {
            string system = BralaLia.IsUSBVersion ? "USB" : Environment.MachineName;
            return GetHashSha1(system.ToUpperInvariant() + "|" + (email ?? "").ToLowerInvariant()).Substring(0, 8);
        }

        /// <summary>
        /// SHA-1 des Textes (UTF-8) als Hex-Text in Großbuchstaben.
        /// </summary>
        internal static string GetHashSha1(string wert)
        {
            using (SHA1 sha = SHA1.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(wert ?? ""));
                return BitConverter.ToString(hash).Replace("-", "");
            }
        }

        /// <summary>
        /// Sechsstellige Kennzahl eines Tages für den Support (Admin); RestartCode nimmt sie nicht an.
        /// </summary>
        internal static string GetHashRestart(DateTime datum)
        {
            string hash = GetHashSha1(MibelixProcs.ConvDate2Hbci(datum));
            return (Convert.ToUInt32(hash.Substring(0, 8), 16) % 1000000).ToString("000000");
        }

        #endregion
    }
}
