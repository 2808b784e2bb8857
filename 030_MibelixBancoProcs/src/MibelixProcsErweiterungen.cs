/*
 * Each method passes its argument unchanged to the MibelixProcs method of the same name, so the
 * results, the defaults and the handling of null match it exactly. Calling an extension method on
 * a null string does not throw, so for example a null text with .BetragWert() yields 0, because
 * the wrapped method checks for null itself.
 */
using System;

namespace Mibelix.Banco.Procs
{
    /// <summary>
    /// Die Umwandlungen aus MibelixProcs in der Schreibweise als Erweiterung, z.B.
    /// rs.GetValue("Betrag").BetragWert() oder dat.ConvHbci2Date().
    /// </summary>
    public static class MibelixProcsErweiterungen
    {
        public static double BetragWert(this string Betrag)
        {
            // "1.234,56" contains a comma, so the dots are removed and the result is 1234.56,
            // whereas "1.5" has no comma and gives 1.5.
            return MibelixProcs.BetragWert(Betrag);
        }

        public static string Betrag2String(this double Betrag)
        {
            return MibelixProcs.Betrag2String(Betrag);
        }

        public static string ConvDate2Hbci(this DateTime Datum)
        {
            return MibelixProcs.ConvDate2Hbci(Datum);
        }

        public static DateTime ConvHbci2Date(this string HbciDatum)
        {
            // Null or fewer than 8 characters gives DateTime.MinValue.
            return MibelixProcs.ConvHbci2Date(HbciDatum);
        }

        public static string ConvHbci2DateString(this string HbciDatum)
        {
            return MibelixProcs.ConvHbci2DateString(HbciDatum);
        }

        public static string ConvTime2String(this string HbciZeit)
        {
            return MibelixProcs.ConvTime2String(HbciZeit);
        }

        public static int StringToInt(this string Text)
        {
            // Only the leading sign and digits count, so "-7x" gives -7.
            return MibelixProcs.StringToInt(Text);
        }

        public static string Left(this string Text, int Anzahl)
        {
            // A negative Anzahl becomes 0, so "abc".Left(-1) gives "".
            return MibelixProcs.Left(Text, Anzahl);
        }

        public static string Right(this string Text, int Anzahl)
        {
            // "abcdef".Right(2) gives "ef", and a negative Anzahl gives "".
            return MibelixProcs.Right(Text, Anzahl);
        }

        public static string FormatBetrag(this string Betrag)
        {
            return MibelixProcs.FormatBetrag(Betrag);
        }

        public static string FormatBetragOut(this string Betrag)
        {
            // The number is parsed first, so "1234,5" is shown as "1.234,50".
            return MibelixProcs.FormatBetragOut(Betrag);
        }

        public static string FormatBetragOut(this double Betrag)
        {
            return MibelixProcs.FormatBetragOut(Betrag);
        }

        public static string ConvDate2String(this DateTime Datum)
        {
            return MibelixProcs.ConvDate2String(Datum);
        }
    }
}
