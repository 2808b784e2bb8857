/*
 * Holds shared static values for the controls and computes cash-discount (Skonto) texts and
 * amounts. SkontoText fills a text pattern with the percentage, the discount amount from
 * SkontoBetrag and the currency. SkontoBetrag and SkontoRestBetrag parse the percentage and split
 * an amount into the discount part and the remaining part.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.WpfControls
{
    public static class Global
    {
        public static Window Owner = null;
        
        /// <summary>
        /// Eight slots, each starting as an empty string rather than null.
        /// </summary>
        public static string[] AuslandWeisung = new string[] { "", "", "", "", "", "", "", "" };
        public static string AuslandZusatz { get; set; } = "";

        /// <summary>
        /// The default pattern when neither the caller nor the settings give a usable one; "@%@"
        /// becomes the percentage, so skonto "3" gives "BETRAG ABZGL 3 % SKONTO".
        /// </summary>
        public static string SKONTO_TEXT = "BETRAG ABZGL @%@ % SKONTO";
        public static string SkontoText(string skonto, string betrag, string waehrung, string pattern = "")
        {
            //if pattern is empty, use skonto pattern from the SEPA-settings
            string sb = SkontoBetrag(skonto, betrag);
            // Pattern choice runs caller, then the SkontoText setting, then SKONTO_TEXT. After
            // that "@%@", "@B@" and "@W@" are replaced by the percentage, the computed discount
            // and the currency.
            if (string.IsNullOrEmpty(pattern))
            {
                pattern = BralaLia.Setting.SkontoText;
                //2023-10-16: a minimal length check because of the old invalid setting "-text-" in its settings
                if (string.IsNullOrEmpty(pattern) || pattern.Length < 5)
                {
                    pattern = SKONTO_TEXT;

                }
            }
            //return skontotext in german payment-statement standard
            string skontotext = pattern.Replace("@%@", skonto).Replace("@B@", sb).Replace("@W@", waehrung);
            return skontotext;
        }
        /// <summary>
        /// Returns the discount amount, for example "2" on 100 gives 2, formatted by Betrag2String.
        /// An unparsable percentage, or one outside the open range 0 to 90, returns the input
        /// amount unchanged.
        /// </summary>
        public static string SkontoBetrag(string skontoString, string betrag)
        {
            double skonto = 0;
            if (double.TryParse(skontoString, out skonto))
            {
                // Both bounds are exclusive, so 0 and 90 fall through to returning the full
                // amount.
                if((skonto) >  0 && skonto < 90)
                {
                    double zahl = MibelixProcs.BetragWert(betrag);
                    zahl = (skonto / 100) * zahl;
                    return MibelixProcs.Betrag2String(zahl);
                }
            }
            return betrag;
        }
        /// <summary>
        /// Returns the amount left after the discount, for example "2" on 100 gives 98. It uses the
        /// same range rule and the same fallback to the unchanged amount as SkontoBetrag.
        /// </summary>
        public static string SkontoRestBetrag(string skontoString, string betrag)
        {
            double skonto = 0;
            if (double.TryParse(skontoString, out skonto))
            {
                if ((skonto) > 0 && skonto < 90)
                {
                    double zahl = MibelixProcs.BetragWert(betrag);
                    zahl = (1 - (skonto / 100)) * zahl;
                    return MibelixProcs.Betrag2String(zahl);
                }
            }
            return betrag;
        }

    }
}
