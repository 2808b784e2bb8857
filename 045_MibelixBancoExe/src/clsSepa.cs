/*
 * Provides SEPA helpers for the main program: checks and formatting of IBAN, BIC and creditor IDs
 * delegated to SepaCheck, BIC lookup from a bank table, and filtering of text down to allowed
 * characters. It parses direct-debit mandate strings and counts business days forward or backward
 * to find earliest execution and latest submission dates. AusfDatumCheck and SEPACheckLastDatum
 * build on SEPAVorlaufDatum and ask or warn the user through message boxes.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Text.RegularExpressions;
using Mibelix.Banco.Db;
using Mibelix.Utilities;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Sepa;

namespace Mibelix.Banco.Exe
{
    public static class clsSepa
    {
        // Convert BLZ into BIC, using the given Bank DB
        public static string GetBICFromBLZ(string sBLZ, Connection dbBLZ)
        {
            string BIC = "";
            // A null BLZ becomes an empty string and single quotes are doubled for the SQL
            // literal. The BIC of the first matching row is returned, or "" when there is none.
            RecordSet rst = new RecordSet("SELECT * FROM banken8 WHERE [BLZ] = '" + (sBLZ ?? "").Replace("'", "''") + "'", dbBLZ);
            if (rst.RecordCount > 0)
            {
                rst.MoveFirst();
                BIC = rst.GetValue("BIC");
            }
            rst.Close();

            return BIC;
        }


        // check the format of BIC/IBAN
        public static bool IsIBAN(string sIBAN)
        {
            return SepaCheck.IsIBAN(sIBAN, true);
        }
        public static bool IsBIC(string sBIC)
        {
            return SepaCheck.IsBIC(sBIC);
        }


        // Check Umwandlung in SEPA-Zeichen
        public static string SEPACheckZeichen(string Text, int lenText = 0, bool AllowDbSplit = false)
        {
            // Each character is filtered by GetGueltigeZeichenAsString. When lenText is non-zero,
            // the result is cut to that length and then trimmed. For example, "Ab#cd" with lenText
            // 3 becomes "Abc".
            int i;
            string ret = "";

            for (i = 0; i < Text.Length; i++) ret += GetGueltigeZeichenAsString(Text[i], AllowDbSplit);
            if (lenText != 0) ret = ret.Substring(0, Math.Min(lenText, ret.Length)).Trim();

            return ret;

        }

        /// <summary>
        /// Accepts letters, number-pad digits and top-row digits, which rests on each of these Key
        /// ranges being contiguous.
        /// </summary>
        public static Boolean IsKeyValidForIbanBic(Key key)
        {
            if (key >= Key.A && key <= Key.Z)
            {
                return true;
            }
            else if (key >= Key.NumPad0 && key <= Key.NumPad9)
            {
                return true;
            }
            else if (key >= Key.D0 && key <= Key.D9)
            {
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Returns the character unchanged when it is allowed and "" otherwise. Allowed are ASCII
        /// letters and digits, the listed punctuation, umlauts and ß, and a tab only when
        /// AllowDbSplit is true.
        /// </summary>
        private static string GetGueltigeZeichenAsString(char zeichen, bool AllowDbSplit)
        {

            string strZeichen = zeichen.ToString();
            Regex regexcheckZeichen = new Regex("[ /?+\\-\\.():&*$%äÄöÖüÜß]");

            if (regexcheckZeichen.IsMatch(strZeichen))
            {
                return strZeichen;
            }

            regexcheckZeichen = new Regex("^[a-zA-Z0-9]+$");
            if (regexcheckZeichen.IsMatch(strZeichen))
            {
                return strZeichen;
            }
            if (zeichen == '\t')
            {
                if (AllowDbSplit) return strZeichen;
            }
            return "";
        }


        // Mandatsreferenz für SEPA-Lastschrift
        // Main: MandRef\tdat\tseq, z.B. "0001456\t06.11.2015\tFRST")
        public static string GetMandatsRef(string MandRef, out string Datum, out string Sequenz)
        {
            // Missing parts give empty strings. For example, "0001456" alone returns that
            // reference with empty date and sequence.
            string ret;
            string[] Parts;

            Parts = MandRef.Split('\t');
            ret = Parts[0];
            Datum = "";
            if (Parts.Length > 1) Datum = Parts[1];
            Sequenz = "";
            if (Parts.Length > 2) Sequenz = Parts[2];
            // Known sequence codes are replaced by German display text; any other code is returned
            // as it stands.
            switch (Sequenz)
            {
                case "FRST":
                    Sequenz = "Erstmalig";
                    break;
                case "RCUR":
                    Sequenz = "Wiederkehrend";
                    break;
                case "FNAL":
                    Sequenz = "Letztmalig";
                    break;
                case "OOFF":
                    Sequenz = "Einmalig";
                    break;
            }
            return ret;
        }

        // Sequenz aus der Mandatsreferenz lesen, Format wie vorher
        public static string GetSequenzFromMandRef(string MandRef)
        {
            string[] Parts;

            Parts = MandRef.Split('\t');
            // Returns the raw sequence code such as "FRST", not the display text of GetMandatsRef.
            if (Parts.Length > 2) return Parts[2];
            return "";
        }

        // Formatiert IBAN/BIC-Nummer in kleinen Gruppen à 4 Zeichen
        public static string FormatIBAN(string sIBAN)
        {
            return SepaCheck.FormatIBAN(sIBAN, false);
        }

        /// <summary>
        /// Moves Datum by |Vorlauf| business days, forward for a positive value and backward for a
        /// negative one. Because of the do-while loop, Vorlauf 0 still moves one day forward.
        /// </summary>
        public static DateTime SEPAVorlaufDatum(DateTime Datum, int Vorlauf)
        {
            DateTime Ret;
            int i, j;

            if (Vorlauf < 0)
            {
                j = -Vorlauf;
                i = -1;
            }
            else
            {
                j = Vorlauf;
                i = 1;
            }

            Ret = Datum;
            // Dates in or before the year 2000 are returned unchanged.
            if (Ret.Year > 2000)
            {
                do
                {
                    Ret = Ret.AddDays(i);
                    // Weekend days are skipped in the walking direction. For example, stepping
                    // forward from a Friday reaches Saturday and then jumps 2 days to Monday,
                    // while stepping backward from a Monday reaches Sunday and then jumps 2 days
                    // back to Friday.
                    if (Ret.DayOfWeek == DayOfWeek.Sunday)
                    {
                        if (i == 1) Ret = Ret.AddDays(1);
                        else Ret = Ret.AddDays(-2);
                    }
                    else if (Ret.DayOfWeek == DayOfWeek.Saturday)
                    {
                        if (i == 1) Ret = Ret.AddDays(2);
                        else Ret = Ret.AddDays(-1);
                    }

                    // Four fixed calendar days are also skipped. The two December days lead to the
                    // 27th when going forward and to the 24th when going backward.
                    if (Ret.Month == 1 & Ret.Day == 1) Ret = Ret.AddDays(i);
                    else if (Ret.Month == 5 & Ret.Day == 1) Ret = Ret.AddDays(i);
                    else if (Ret.Month == 12 & Ret.Day == 25)
                    {
                        if (i == -1) Ret = Ret.AddDays(-1);
                        else Ret = Ret.AddDays(2);
                    }
                    else if (Ret.Month == 12 & Ret.Day == 26)
                    {
                        if (i == -1) Ret = Ret.AddDays(-2);
                        else Ret = Ret.AddDays(1);
                    }
                    j--;
                } while (j > 0);
                return Ret;
            }
            else return Datum;
        }

        public static DateTime SEPAVorlaufDatum(DateTime Datum, bool lastschrift)
        {
            // The value is one business day. For a direct debit requested from 12:00 on (Hour >
            // 11), it is two.
            int value = 1;
            if (lastschrift)
            {
                if (DateTime.Now.Hour > 11)
                {
                    //nach 11 Uhr: diesen Tag mitzäheln
                    value++;
                }
            }
            return SEPAVorlaufDatum(Datum, value);
        }

        /// <summary>
        /// Returns false only when the user cancels. newDatum stays null when no change is needed
        /// or the user answers No, and it holds the proposed HBCI date when the user answers Yes.
        /// </summary>
        public static bool AusfDatumCheck(string ausfDatum, bool lastschrift, out string newDatum)
        {
            newDatum = null;

            DateTime selectedDate = MibelixProcs.ConvHbci2Date(ausfDatum);
            DateTime today = DateTime.Today;
            if (lastschrift)
            {
                // For direct debits the earliest accepted date is tomorrow, not today.
                today = today.AddDays(1);
            }
            if (selectedDate < today)
            {
                DateTime nextpossibledate = clsSepa.SEPAVorlaufDatum(DateTime.Today, lastschrift);
                if (nextpossibledate > selectedDate)
                {
                    newDatum = MibelixProcs.ConvDate2Hbci(nextpossibledate);
                    MessageBoxResult ret = System.Windows.MessageBox.Show("Sie möchten einen Auftrag mit Ausführungsdatum " + MibelixProcs.ConvHbci2DateString(ausfDatum) + " senden." + Environment.NewLine + "Soll das Datum auf den nächsten möglichen Termin " + MibelixProcs.ConvHbci2DateString(newDatum) + " geändert werden?", "Datum ungültig", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                    if (ret == MessageBoxResult.Cancel)
                    {
                        return false;
                    }
                    if (ret == MessageBoxResult.No)
                    {
                        newDatum = null;
                    }
                }
            }
            return true;
        }

        public static bool SEPACheckLastDatum(DateTime AusfDatum, string Kennung, string Sequenz = "")
        {
            DateTime dt;

            // Fails with an explanation when the latest submission date computed from the lead
            // time already lies before today.
            dt = SEPAGetManuellVorlaufDatum(AusfDatum, Kennung, Sequenz);
            if (dt < DateTime.Today)
            {
                BralaLia.MsgBox("Bei SEPA-Lastschriften gibt es je nach Institut und Lastschrift-Art verschiedene Vorlaufzeiten." + "\n" +
                    "Sie möchten, dass diese Lastschrift am " + MibelixProcs.ConvDate2String(AusfDatum) + " eingezogen wird." + "\n" +
                    "Dafür müsste die Lastschrift spätestens am " + MibelixProcs.ConvDate2String(dt) + " an das Institut gesendet werden." + "\n" +
                    "Bitte korrigieren Sie das Einzugsdatum.");
                return false;
            }
            else return true;
        }

        public static DateTime SEPAGetManuellVorlaufDatum(DateTime Datum, string Kennung, string Sequenz = "")
        {
            DateTime dt;
            int i;

            dt = DateTime.Today;
            i = BralaLia.Setting.LastschriftVorlaufzeit;
            // Lead times outside 1 to 30 are replaced by 3. For example, with 3 and a Monday due
            // date, the backward walk passes Friday and Thursday and returns Wednesday.
            if (i < 1 || i > 30) i = 3;
            dt = clsSepa.SEPAVorlaufDatum(Datum, -i);
            return dt;
        }


        // Check SEPA-ID
        public static bool CheckGlaeubigerID(string ID)
        {
            return SepaCheck.CheckGlaubigerID(ID);
        }

        // Get IBAN- and BIC-Code from Konto- and BLZ-Code
        public static void GetIBANAndBIC(ref string sKontoOrIBAN, ref string sBLZorBIC)
        {
            SepaCheck.GetIBANandBIC(ref sKontoOrIBAN, ref sBLZorBIC);
        }

        // rekonstruiert Konto & BLZ aus IBAN
        public static bool GetKontoFromIBAN(string sIBAN, out string sBLZ, out string sKtoNr)
        {
            sBLZ = "";
            sKtoNr = "";
            return SepaCheck.GetKontoNrFromIBAN(sIBAN, ref sKtoNr, ref sBLZ);
        }

    }
}
