/*
 * Replaces @…@ placeholders in a text with values derived from today's date, formatted with German
 * culture so month names come out in German. Get finds each token with the regular expression and
 * hands it to Wert, which maps a fixed set of names to date strings. Wert returns null for any
 * other name, and such tokens stay in the text unchanged.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Mibelix.Banco.Parser
{
    /// <summary>
    /// Ersetzt die Platzhalter im Verwendungszweck (Menü "Platzhalter" von MibelixText) durch Werte
    /// zum heutigen Datum, z.B. "Miete @MONATLA@ @JJ@" zu "Miete März 2025". Unbekannte
    /// Platzhalter bleiben stehen.
    /// </summary>
    public static class AutoText
    {
        private static readonly CultureInfo mDe = new CultureInfo("de-DE");
        private static readonly Regex mPlatzhalter = new Regex("@[A-Z0-9/+\\- ]+@");

        public static string Get(string text)
        {
            // A text without any @ skips the regular expression and is returned as given,
            // including null.
            if (string.IsNullOrEmpty(text) || text.IndexOf('@') < 0)
                return text;
            // Read once, so every placeholder in the same text uses the same day.
            DateTime heute = DateTime.Today;
            return mPlatzhalter.Replace(text, m => Wert(m.Value, heute) ?? m.Value);
        }

        private static string Wert(string p, DateTime d)
        {
            // All offsets are computed up front for every case. AddMonths keeps the day where it
            // can and otherwise moves to the last day of the target month.
            DateTime mNext = d.AddMonths(1), mLast = d.AddMonths(-1);
            DateTime qNext = d.AddMonths(3), qLast = d.AddMonths(-3);
            switch (p)
            {
                case "@DATUMLAN@": return d.ToString("dd.MM.yyyy", mDe);
                case "@DATUMK@": return d.ToString("dd.MM.yy", mDe);
                case "@JJ@": return d.ToString("yyyy", mDe);
                case "@J@": return d.ToString("yy", mDe);
                case "@MONATLA@": return d.ToString("MMMM", mDe);
                case "@M@": return d.ToString("MM", mDe);
                case "@M/J@": return d.ToString("MM/yy", mDe);
                case "@W@": return Woche(d).ToString();
                case "@WW@": return Woche(d).ToString("00");
                case "@Q@": return Quartal(d).ToString();
                case "@H@": return (d.Month <= 6 ? 1 : 2).ToString();
                case "@MONAT+1@": return mNext.ToString("MMMM", mDe);
                case "@M+1@": return mNext.ToString("MM", mDe);
                case "@M+1/JJ@": return mNext.ToString("MM/yy", mDe);
                case "@MONAT+1 JJJJ@": return mNext.ToString("MMMM yyyy", mDe);
                case "@MONAT-1@": return mLast.ToString("MMMM", mDe);
                case "@M-1@": return mLast.ToString("MM", mDe);
                case "@M-1/JJ@": return mLast.ToString("MM/yy", mDe);
                case "@MONAT-1 JJJJ@": return mLast.ToString("MMMM yyyy", mDe);
                case "@Q+1@": return Quartal(qNext).ToString();
                case "@Q+1/JJ@": return Quartal(qNext) + "/" + qNext.ToString("yy", mDe);
                case "@Q-1@": return Quartal(qLast).ToString();
                case "@Q-1/JJ@": return Quartal(qLast) + "/" + qLast.ToString("yy", mDe);
            }
            return null;
        }

        private static int Quartal(DateTime d)
        {
            // Integer division maps months 1–3 to 1, 4–6 to 2 and so on; month 5 gives (5 + 2) / 3
            // = 2.
            return (d.Month + 2) / 3;
        }

        private static int Woche(DateTime d)
        {
            return mDe.Calendar.GetWeekOfYear(d, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
        }
    }
}
