/*
 * Static helpers for stored evaluations and their charts. SetChart caches display settings taken
 * from a wizard in static fields and applies them to a chart. The other methods turn stored codes
 * and account IDs into German display text, read a splitter position from the Auswertungen table,
 * and upgrade an older stored evaluation string. A stored evaluation is text whose fields are
 * separated by NUL characters, and its graphic settings are joined by semicolons.
 */
using Mibelix.Banco.Auswertung;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;

namespace Mibelix.Banco.Exe
{
    public static class clsAuswertung
    {
        public static int gAnzahlAuswertungen = 0;
        public static List<AuswData> gListAusw = new List<AuswData>();
        public static int gAktAusw = 0;
        public static List<string> gAusCol;
        public static List<string> gAusName;
        public static List<string> gGeladeneAusw;

        public const string KEINE_GESP_AUSW = "Keine gespeichete Auswertungen vorhanden";
        public const string START_AUSW_TEXT = "Grafik auf der Übersichtsseite";
        public const string INFO_VORTEXT = "Auswertung: ";
        // Wird benutzt bei der Startseite des AusswertungsWizard
        public const string INFO_NEU_AUSW = "Neue Auswertung ";

        /// <summary>
        /// Chart state shared by all SetChart calls. It stays null, 0 or false until a wizard is
        /// passed in once, and later calls without a wizard reuse the values from the last wizard
        /// call.
        /// </summary>
        private static Controls.Charts.DataContainerBanco dc = null;
        private static int ChartTypeAsInt = 0;
        private static bool ShowLabels = false;
        private static bool ShowLegend = false;
        private static bool ScaleX = false;
        private static bool ScaleY = false;
        private static AuswData  ausw = null;

        public static void SetChart(MibelixChart chart, Mibelix.Banco.Auswertung.BraneRel wiz = null)
        {
            // With a wizard, the wizard chart's type, labels, legend and X zoom plus the
            // evaluation's Y zoom are captured before anything is applied.
            if (wiz != null)
            {
                dc = wiz.GetChartData;
                MibelixChart achart = wiz.GetChart();
                ChartTypeAsInt = achart.ChartTypeAsInt;
                ShowLabels = achart.ShowLabels;
                ShowLegend = achart.ShowLegend;
                ScaleX = achart.ZoomedX;
                ausw = wiz.AuswertungData;
                ScaleY = ausw.YZoomed;
            }

            // Data is shown only once some wizard has supplied it, but the display settings below
            // are applied either way.
            if (dc != null)
                chart.showData(dc);
            chart.ChartTypeAsInt = ChartTypeAsInt;
            chart.ShowLabels = ShowLabels;
            chart.ShowLegend = ShowLegend;
            chart.ScaleChartX(chart.ActualWidth, ScaleX);
            // ScaleY can only become true inside the wizard branch after ausw was read, so ausw is
            // set whenever GrafikMin and GrafikMax are used here.
            if (ScaleY)
                chart.ScaleChart(ausw.GrafikMin, ausw.GrafikMax, true);
            else
                chart.ScaleChart(0, 0, false);
        }

        // Ersetzt die Kontonummern durch die Kontobezeichnung
        public static string GetKonto(string sKonten)
        {
            StringBuilder kn = new StringBuilder();
            // "-1" stands for all accounts and is not looked up.
            if (sKonten == "-1")
                return "alle";
            // Each semicolon-separated entry that parses as an ID found in User.Konten is replaced
            // by its KontoName, and anything else is kept as written. For example, "3;x" with
            // account 3 named Giro gives "Giro, x".
            string[] konto = sKonten.Split(new Char[] { ';' });
            int kt = 0;
            for (int k = 0; k < konto.Length; k++)
            {
                try
                {
                    if (int.TryParse(konto[k], out kt))
                    {
                        KontoDaten kto = User.Konten.ItemByID(kt);
                        if (kto != null)
                            kn.Append(kto.KontoName);
                        else
                            kn.Append(konto[k]);
                    }
                    else
                        kn.Append(konto[k]);
                }
                catch
                {
                    // A failing lookup keeps the raw entry, so one bad ID doesn't stop the others.
                    kn.Append(konto[k]);
                }
                // The separator goes only between entries, never after the last one.
                if (k < konto.Length - 1)
                    kn.Append(", ");
            }
            return kn.ToString();
        }

        public static string GetVariant(string sVariant)
        {
            var result = "";
            // Unlisted codes, such as "6", "8" or "9", give an empty string.
            switch (sVariant)
            {
                case "0":
                    result = "Gesamt-Einnahmen / Ausgaben";
                    break;
                case "1":
                    result = "Konto-Stand-Entwicklung";
                    break;
                case "2":
                    result = "Auswertung nach Kategorien";
                    break;
                case "3":
                    result = "Buchungen im Detail - Kategorien";
                    break;
                case "4":
                    result = "Auswertung nach Empfänger / Zahlungspfl.";
                    break;
                case "5":
                    result = "Buchungen im Detail - Empfänger";
                    break;
                case "7":
                    result = "Umsätze";
                    break;
                case "10":
                    result = "Gesamt Einnahmen";
                    break;
                case "11":
                    result = "Gesamt Ausgaben";
                    break;
            }
            return result;
        }

        public static string GetZeitraum(string arr, string von, string bis)
        {
            // Codes "0" to "11" name fixed periods, and any other code is shown as the explicit
            // date range from von and bis.
            switch (arr)
            {
                case "0":
                    return "aktuelles Kalenderjahr";
                case "1":
                    return "letztes Kalenderjahr";
                case "2":
                    return "aktueller Monat";
                case "3":
                    return "letzter Monat";
                case "4":
                    return "letzte 30 Tage";
                case "5":
                    return "aktuelles Quartal";
                case "6":
                    return "letztes Quartal";
                case "7":
                    return "letzte 3 Monate";
                case "8":
                    return "letzte 6 Monate";
                case "9":
                    return "letzte 9 Monate";
                case "10":
                    return "letzte 12 Monate";
                case "11":
                    return "alle";
                default:
                    return "von " + von + " bis " + bis;
            }
        }

        public static string GetZusammenfassung(string Zeit)
        {
            // Any code not listed gives an empty string.
            switch (Zeit)
            {
                case "1":
                    return "Monatsvergleich";
                case "3":
                    return "Quartalsvergleich";
                case "12":
                    return "Jahresvergleich";
                case "52":
                    return "Wochenvergleich";
                case "365":
                    return "Tagesvergleich";
            }
            return "";
        }

        public static double GetSplitterPos(int ID)
        {
            // Reads the Splitter column of the row with this ID. If no row matches, 0 is returned.
            using (RecordSet rs = new RecordSet($"Select * from Auswertungen where ID = {ID}", User.Db))
            {
                rs.MoveFirst();
                if (!rs.EOF)
                {
                    return rs.GetLong("Splitter");
                }
            }
            return 0;
        }

        public static int GetVariante(string sDaten)
        {
            int variante = 0;
            if (!string.IsNullOrEmpty(sDaten))
            {
                // Fields are separated by NUL characters, and the third field holds the variant
                // number. A null or empty string gives 0.
                string[] aus = sDaten.Split(new Char[] { (char)0 });
                variante = MibelixProcs.StringToInt(aus[2]);
            }
            return variante;
        }

        public static string ConvertStartAuswertung(string sDataOld)
        {
            string neueAuswertung = "";

            try
            {
                // Only the part before the first carriage return is converted, and the remaining
                // parts are joined back unchanged.
                string[] ausw = sDataOld.Split(new Char[] { (char)13 });
                neueAuswertung = ausw[0];

                // mit 0 zerlegen Titel, Datum, Variante, Version, Kategorien, Zeitraum, grf Daten
                string[] erg = neueAuswertung.Split(new Char[] { (char)0 });

                // Field 11 holds the graphic settings. If it is missing, sGrf is empty and the
                // later assignment to erg[11] fails into the catch.
                string sGrf = erg.Length > 11 ? erg[11] : "";

                string[] grf = sGrf.Split(new Char[] { ';' }); // Grafikdaten immer mit ; getrennt
                // Builds exactly ten settings: entries 0 to 6 are copied from the old ones, and 7
                // to 9 get fixed values.
                string[] neu = new string[10];
                for (int i = 0; i < 10; i++)
                {
                    switch (i)
                    {
                        case 7: // Kontostand für Tagesvergleich 0.. nein
                            neu[i] = "1";
                            break;
                        case 8: // Flächenausfüllung
                            neu[i] = "0";
                            break;
                        case 9: // fakturiert Abfrage umsetzen  4 to 0
                            neu[i] = "0";
                            break;
                        default:
                            // If the old settings have fewer than seven entries, this index fails
                            // and the catch returns the input unchanged.
                            neu[i] = grf[i];
                            break;
                    }
                }
                sGrf = string.Join(";", neu);
                erg[11] = sGrf;
                // The string "\0" is the same NUL separator used for the split.
                string sNeu = String.Join("\0", erg);
                ausw[0] = sNeu;
                neueAuswertung = string.Join("\r", ausw);
            }
            catch
            {
                // Any failure returns the input unchanged, so the string is either fully converted
                // or not touched at all.
                return sDataOld;
            }
            return neueAuswertung;
        }


    }
}
