using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Sepa
{
    /// <summary>
    /// Prüfungen und Umwandlungen für SEPA: IBAN (Länge je Land, Prüfziffer Modulo 97), BIC (Aufbau),
    /// Gläubiger-ID (Prüfziffer Modulo 97), IBAN aus Kontonummer und BLZ und zurück. Die BIC zu einer
    /// deutschen BLZ kommt aus der Bankleitzahl-Datenbank (blz.ai10, Tabelle banken8) im Programmordner.
    /// Der Text des letzten Fehlers steht in ErrorText.
    /// </summary>
    public static class SepaCheck
    {
        #region Felder
        /// <summary>
        /// Text des letzten Fehlers einer Prüfung; leer, wenn die letzte Prüfung gelang.
        /// </summary>
        public static string ErrorText { get; private set; } = "";

        // IBAN-Längen der SEPA-Länder
        private static readonly Dictionary<string, int> mIbanLaenge = new Dictionary<string, int>
        {
            { "AD", 24 }, { "AT", 20 }, { "BE", 16 }, { "BG", 22 }, { "CH", 21 }, { "CY", 28 }, { "CZ", 24 },
            { "DE", 22 }, { "DK", 18 }, { "EE", 20 }, { "ES", 24 }, { "FI", 18 }, { "FR", 27 }, { "GB", 22 },
            { "GI", 23 }, { "GR", 27 }, { "HR", 21 }, { "HU", 28 }, { "IE", 22 }, { "IS", 26 }, { "IT", 27 },
            { "LI", 21 }, { "LT", 20 }, { "LU", 20 }, { "LV", 21 }, { "MC", 27 }, { "MT", 31 }, { "NL", 18 },
            { "NO", 15 }, { "PL", 28 }, { "PT", 25 }, { "RO", 24 }, { "SE", 24 }, { "SI", 19 }, { "SK", 24 },
            { "SM", 27 }, { "VA", 22 }
        };

        private static readonly Regex mIbanMuster = new Regex("^[A-Z]{2}[0-9]{2}[A-Z0-9]{11,30}$");
        private static readonly Regex mBicMuster = new Regex("^[A-Z]{4}[A-Z]{2}[A-Z0-9]{2}([A-Z0-9]{3})?$");
        private static readonly Regex mGidMuster = new Regex("^[A-Z]{2}[0-9]{2}[A-Z0-9]{3}[A-Z0-9]{1,28}$");
        #endregion

        #region IBAN
        /// <summary>
        /// Prüft Aufbau und Länge (je Land) einer IBAN in elektronischer Form (ohne Leerzeichen,
        /// Großbuchstaben); mit bPruefziffer auch die Prüfziffer nach Modulo 97.
        /// </summary>
        public static bool IsIBAN(string sIBAN, bool bPruefziffer)
        {
            ErrorText = "";
            if (string.IsNullOrEmpty(sIBAN) || !mIbanMuster.IsMatch(sIBAN))
            {
                ErrorText = "Die IBAN hat nicht das richtige Format.";
                return false;
            }
            int len;
            if (mIbanLaenge.TryGetValue(sIBAN.Substring(0, 2), out len) && sIBAN.Length != len)
            {
                ErrorText = "Die IBAN muss für " + sIBAN.Substring(0, 2) + " " + len + " Zeichen lang sein.";
                return false;
            }
            if (bPruefziffer && Modulo97(sIBAN.Substring(4) + sIBAN.Substring(0, 4)) != 1)
            {
                ErrorText = "Die Prüfziffer der IBAN ist falsch.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Prüft die IBAN mit Prüfziffer. Bei einer gültigen deutschen IBAN steht danach in sBIC die
        /// BIC der Bank aus der Bankleitzahl-Datenbank; wird keine gefunden, bleibt sBIC (leerer
        /// Puffer wird "").
        /// </summary>
        public static bool CheckIBANBIC(string sIBAN, ref string sBIC)
        {
            bool ok = IsIBAN(sIBAN, true);
            if (ok && sIBAN.StartsWith("DE"))
            {
                string bic = GetBICFromBLZ(sIBAN.Substring(4, 8));
                if (!string.IsNullOrEmpty(bic))
                    sBIC = bic;
            }
            if (string.IsNullOrWhiteSpace(sBIC))
                sBIC = "";
            return ok;
        }

        /// <summary>
        /// Gruppen zu 4 Zeichen ("DE89 3704 0044 ..."), mit bKompakt die elektronische Form ohne
        /// Leerzeichen. Was keine IBAN ist, bleibt unverändert.
        /// </summary>
        public static string FormatIBAN(string sIBAN, bool bKompakt)
        {
            if (string.IsNullOrEmpty(sIBAN))
                return "";
            string iban = sIBAN.Replace(" ", "").ToUpperInvariant();
            if (!mIbanMuster.IsMatch(iban))
                return sIBAN;
            if (bKompakt)
                return iban;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < iban.Length; i += 4)
            {
                if (i > 0) sb.Append(' ');
                sb.Append(iban.Substring(i, Math.Min(4, iban.Length - i)));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Zerlegt eine gültige deutsche IBAN in Kontonummer (10 Stellen) und BLZ (8 Stellen).
        /// Andere Werte lassen beide unverändert und geben false.
        /// </summary>
        public static bool GetKontoNrFromIBAN(string sIBAN, ref string sKtoNr, ref string sBLZ)
        {
            if (sIBAN == null || !sIBAN.StartsWith("DE") || !IsIBAN(sIBAN, true))
                return false;
            sBLZ = sIBAN.Substring(4, 8);
            sKtoNr = sIBAN.Substring(12, 10);
            return true;
        }

        /// <summary>
        /// Bildet aus BLZ (8 Stellen) und Kontonummer (bis 10 Stellen) die deutsche IBAN und sucht die
        /// BIC zur BLZ. Gibt die IBAN zurück, "" bei falscher Eingabe (ErrorText sagt warum).
        /// </summary>
        public static string GetIBANandBICFromKonto(string sBLZ, string sKonto, ref string sIBAN, ref string sBIC)
        {
            ErrorText = "";
            sBLZ = (sBLZ ?? "").Trim();
            sKonto = (sKonto ?? "").Trim();
            if (sBLZ.Length != 8 || !IsNumeric(sBLZ) || sKonto.Length == 0 || sKonto.Length > 10 || !IsNumeric(sKonto))
            {
                ErrorText = "Bankleitzahl oder Kontonummer ist ungültig.";
                sIBAN = "";
                sBIC = "";
                return "";
            }
            string bban = sBLZ + sKonto.PadLeft(10, '0');
            int pz = 98 - Modulo97(bban + "DE00");
            sIBAN = "DE" + pz.ToString("00") + bban;
            sBIC = GetBICFromBLZ(sBLZ);
            return sIBAN;
        }

        /// <summary>
        /// Ist sKontoOrIBAN schon eine IBAN, bleibt sie, und eine deutsche bekommt in sBLZorBIC ihre
        /// BIC, wenn dort noch keine steht. Sonst werden Kontonummer und BLZ in IBAN und BIC gewandelt.
        /// </summary>
        public static void GetIBANandBIC(ref string sKontoOrIBAN, ref string sBLZorBIC)
        {
            string konto = (sKontoOrIBAN ?? "").Replace(" ", "");
            if (IsIBAN(konto, true))
            {
                sKontoOrIBAN = konto;
                if (!IsBIC(sBLZorBIC))
                {
                    string bic = "";
                    CheckIBANBIC(konto, ref bic);
                    sBLZorBIC = bic;
                }
                return;
            }
            string iban = "", bic2 = "";
            if (GetIBANandBICFromKonto(sBLZorBIC, konto, ref iban, ref bic2) != "")
            {
                sKontoOrIBAN = iban;
                sBLZorBIC = bic2;
            }
        }

        /// <summary>
        /// Rest nach Modulo 97 einer Zeichenfolge, Buchstaben als 10 (A) bis 35 (Z).
        /// </summary>
        private static int Modulo97(string s)
        {
            int rest = 0;
            foreach (char c in s)
            {
                int wert = char.IsDigit(c) ? c - '0' : c - 'A' + 10;
                rest = (wert > 9 ? rest * 100 + wert : rest * 10 + wert) % 97;
            }
            return rest;
        }
        #endregion

        #region BIC
        /// <summary>
        /// Aufbau einer BIC: 4 Buchstaben Bank, 2 Buchstaben Land, 2 Zeichen Ort, optional 3 Zeichen Filiale.
        /// </summary>
        public static bool IsBIC(string sBIC)
        {
            return !string.IsNullOrEmpty(sBIC) && mBicMuster.IsMatch(sBIC);
        }

        /// <summary>
        /// Prüft die BIC (Leerzeichen entfernt, Großbuchstaben zurückgegeben) und, wenn eine IBAN
        /// angegeben ist, dass ihr Land dem der IBAN entspricht.
        /// </summary>
        public static bool CheckBIC(ref string sBIC, string sIBAN)
        {
            ErrorText = "";
            sBIC = (sBIC ?? "").Replace(" ", "").ToUpperInvariant();
            if (!IsBIC(sBIC))
            {
                ErrorText = "Die BIC hat nicht das richtige Format.";
                return false;
            }
            if (!string.IsNullOrEmpty(sIBAN) && sIBAN.Length > 1 && sBIC.Substring(4, 2) != sIBAN.Substring(0, 2).ToUpperInvariant())
            {
                ErrorText = "Das Land der BIC passt nicht zur IBAN.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// BIC zur BLZ aus der Bankleitzahl-Datenbank; "" wenn sie fehlt oder die BLZ unbekannt ist.
        /// </summary>
        private static string GetBICFromBLZ(string sBLZ)
        {
            Connection conn = null;
            try
            {
                string sBase = BralaLia.GetSetting(BralaLia.mibelixSettings.sdProgrammordner) + BanCoKonstanten.BLZ_DB;
                if (!File.Exists(sBase))
                    return "";
                conn = new Connection(sBase, "", true, false);
                using (var cmd = new System.Data.SQLite.SQLiteCommand("SELECT BIC FROM " + BanCoKonstanten.BLZ_DB_TAB + " WHERE BLZ = @blz", conn.consql))
                {
                    cmd.Parameters.AddWithValue("@blz", sBLZ);
                    object o = cmd.ExecuteScalar();
                    return o == null || o == DBNull.Value ? "" : o.ToString().Trim();
                }
            }
            catch
            {
                return "";
            }
            finally
            {
                if (conn != null) conn.Close();
            }
        }
        #endregion

        #region Gläubiger-ID
        /// <summary>
        /// Gläubiger-ID: Land, 2 Prüfziffern, 3 Zeichen Geschäftsbereich, nationale Kennung (in
        /// Deutschland 18 Zeichen insgesamt). Die Prüfziffern werden über nationale Kennung + Land +
        /// Prüfziffern nach Modulo 97 geprüft; der Geschäftsbereich zählt nicht mit.
        /// </summary>
        public static bool CheckGlaubigerID(string ID)
        {
            ErrorText = "";
            if (string.IsNullOrEmpty(ID) || ID.Length > 35 || !mGidMuster.IsMatch(ID))
            {
                ErrorText = "Die Gläubiger-ID hat nicht das richtige Format.";
                return false;
            }
            if (ID.StartsWith("DE") && ID.Length != 18)
            {
                ErrorText = "Die Gläubiger-ID muss 18 Zeichen lang sein.";
                return false;
            }
            if (Modulo97(ID.Substring(7) + ID.Substring(0, 4)) != 1)
            {
                ErrorText = "Die Prüfziffer der Gläubiger-ID ist falsch.";
                return false;
            }
            return true;
        }
        #endregion

        #region Hilfen
        /// <summary>
        /// true, wenn der Text nur aus Ziffern besteht (und nicht leer ist).
        /// </summary>
        public static bool IsNumeric(string s)
        {
            if (string.IsNullOrEmpty(s)) return false;
            foreach (char c in s)
                if (c < '0' || c > '9') return false;
            return true;
        }
        #endregion
    }
}
