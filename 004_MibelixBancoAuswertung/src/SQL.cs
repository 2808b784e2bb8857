/*
 * Builds SQL text for evaluation queries on Umsätze, DepotVerlauf and UmsZusatz. The account
 * number picks the filter: a positive number filters one KontoID, a negative one uses the
 * Null-Konto helpers controlled by InaktivKonto, and zero uses the accounts listed in
 * Global.gAusw.Konten. A von later than DateTime.MinValue adds an inclusive date range with both
 * ends converted by MibelixProcs. All values are concatenated into the text, and most methods read
 * Global.gAusw for the cost centre, account list and inactive flag.
 */
using Mibelix.Banco.Procs;
using System;
using System.Linq;

namespace Mibelix.Banco.Auswertung
{
    public static class SQL
    {
        /// <summary>
        /// Example: iKontoNr 7 with von = DateTime.MinValue and no cost centre gives "SELECT * FROM
        /// [Umsätze] WHERE [KontoID] = 7 ORDER BY AuswDatum, BuchungsID".
        /// </summary>
        public static string MakeSelectString(int iKontoNr, DateTime von, DateTime bis)
        {
            string sSQL = "";
            
            if (von > DateTime.MinValue)
            {
                if (iKontoNr > 0)
                    sSQL = "SELECT * FROM [Umsätze] WHERE [KontoID] = " + iKontoNr.ToString() + " AND [AuswDatum] >= '" + MibelixProcs.ConvDate2Hbci(von) +"' AND [AuswDatum] <= '" + MibelixProcs.ConvDate2Hbci(bis) + "' ";
                else if (iKontoNr < 0)
                    sSQL = "SELECT * FROM [Umsätze] WHERE " + MakeNullKontoSelectString() + " AND [AuswDatum] >= '" + MibelixProcs.ConvDate2Hbci(von) + "' AND [AuswDatum] <= '" + MibelixProcs.ConvDate2Hbci(bis) + "' ";
                else
                    sSQL = "SELECT * FROM [Umsätze] WHERE " + MakeKontoSelectString() + " AND [AuswDatum] >= '" + MibelixProcs.ConvDate2Hbci(von) + "' AND [AuswDatum] <= '" + MibelixProcs.ConvDate2Hbci(bis) + "' ";

                // Only this branch tolerates a null Global.gAusw. The branch without dates reads
                // Kostenstelle directly, so Global.gAusw must be set there.
                if (Global.gAusw != null && Global.gAusw.Kostenstelle > 0)
                    sSQL += " AND Kostenstelle = " + Global.gAusw.Kostenstelle.ToString();

                // BuchungsID as second key fixes the order of bookings that share the same date.
                sSQL += " ORDER BY AuswDatum, BuchungsID";
            }
            else
            {
                if (iKontoNr > 0)
                    sSQL = "SELECT * FROM [Umsätze] WHERE [KontoID] = " + iKontoNr.ToString();
                else if (iKontoNr < 0)
                    sSQL = "SELECT * FROM [Umsätze] WHERE " + MakeNullKontoSelectString();
                else
                    sSQL = "SELECT * FROM [Umsätze] WHERE " + MakeKontoSelectString();

                if (Global.gAusw.Kostenstelle > 0)
                    sSQL += " AND Kostenstelle = " + Global.gAusw.Kostenstelle.ToString();

                sSQL += " ORDER BY AuswDatum, BuchungsID";
            }

            return sSQL;
        }

        /// <summary>
        /// Same account and date logic as MakeSelectString, but on DepotVerlauf, always limited to
        /// the Wertpapier type, with no cost-centre filter and ordered by Datum.
        /// </summary>
        public static string MakeDatenSelectString(int iKontoNr, DateTime von, DateTime bis)
        {
            string sSQL = "";
            if (von > DateTime.MinValue)
            {
                if (iKontoNr > 0)
                    sSQL = "SELECT * FROM [DepotVerlauf] WHERE Typ = " + (int)Global.eDepotVerlaufTyp.Wertpapier + " and  [KontoID] = " + iKontoNr.ToString() + " AND [Datum] >= '" + MibelixProcs.ConvDate2Hbci(von) + "' AND [Datum] <= '" + MibelixProcs.ConvDate2Hbci(bis) + "' ";
                else if (iKontoNr < 0)
                    sSQL = "SELECT * FROM [DepotVerlauf] WHERE Typ = " + (int)Global.eDepotVerlaufTyp.Wertpapier + " and  " + MakeDatenNullKontoSelectString() + " AND [Datum] >= '" + MibelixProcs.ConvDate2Hbci(von) + "' AND [Datum] <= '" + MibelixProcs.ConvDate2Hbci(bis) + "' ";
                else
                    sSQL = "SELECT * FROM [DepotVerlauf] WHERE Typ = " + (int)Global.eDepotVerlaufTyp.Wertpapier + " and " + MakeDatenKontoSelectString() + " AND [Datum] >= '" + MibelixProcs.ConvDate2Hbci(von) + "' AND [Datum] <= '" + MibelixProcs.ConvDate2Hbci(bis) + "' ";

                sSQL += " ORDER BY Datum";
            }
            else
            {
                if (iKontoNr > 0)
                    sSQL = "SELECT * FROM [DepotVerlauf] WHERE Typ = " + (int)Global.eDepotVerlaufTyp.Wertpapier + " and  [KontoID] = " + iKontoNr.ToString();
                else if (iKontoNr < 0)
                    sSQL = "SELECT * FROM [DepotVerlauf] WHERE Typ = " + (int)Global.eDepotVerlaufTyp.Wertpapier + " and   " + MakeDatenNullKontoSelectString();
                else
                    sSQL = "SELECT * FROM [DepotVerlauf] WHERE Typ =" + (int)Global.eDepotVerlaufTyp.Wertpapier + " and   " + MakeDatenKontoSelectString();

                sSQL += " ORDER BY [Datum]";
            }

            return sSQL;
        }

        /// <summary>
        /// Example: Konten with IDs 3 and 8 give "([KontoID] = 3 OR [KontoID] = 8)". Without an
        /// evaluation or account list, it falls back to every positive KontoID.
        /// </summary>
        public static string MakeKontoSelectString()
        {
            string sWhere = "(";

            if (Global.gAusw == null) {

                return " KontoID > 0";
            
            } else if (Global.gAusw.Konten == null)
            {
                return " KontoID > 0";
            }

            foreach (clsKonto typ in Global.gAusw.Konten)
            {
                sWhere += "[KontoID] = " + typ.KontoID.ToString() +  " OR ";
            }

            // Removes the trailing " OR " (four characters) after the last account. The length
            // check leaves the lone "(" untouched when the loop added nothing.
            if(sWhere.Length > 4)
                sWhere = sWhere.Substring(0, sWhere.Length-4);

            sWhere += ")";

            return sWhere;
        }

        /// <summary>
        /// With InaktivKonto set, every positive account ID matches. Otherwise only accounts whose
        /// konten.nr is not -1 match. The column is qualified with the table name.
        /// </summary>
        public static string MakeNullKontoSelectString()
        {
            if (Global.gAusw != null && Global.gAusw.InaktivKonto)
                return "Umsätze.kontoid  > 0";
            else
                return "Umsätze.kontoid in (select id from konten where nr <> -1)";
        }

        /// <summary>
        /// Builds the same OR list as MakeKontoSelectString but has no null fallback, so
        /// Global.gAusw and its Konten must be set.
        /// </summary>
        public static string MakeDatenKontoSelectString()
        {
            string sWhere = "(";

            foreach (clsKonto typ in Global.gAusw.Konten)
            {
                sWhere += "[KontoID] = " + typ.KontoID.ToString() + " OR ";
            }
            if (sWhere.Length > 4)
                sWhere = sWhere.Substring(0, sWhere.Length - 4);

            sWhere += ")";

            return sWhere;
        }

        /// <summary>
        /// DepotVerlauf version of MakeNullKontoSelectString. It reads InaktivKonto without a null
        /// check, so Global.gAusw must be set.
        /// </summary>
        public static string MakeDatenNullKontoSelectString()
        {
            if (Global.gAusw.InaktivKonto)
                return "DepotVerlauf.KontoID  > 0";
            else
                return "DepotVerlauf.KontoID in (select id from konten where nr <> -1)";
        }

        /// <summary>
        /// Adds a category filter before the first ORDER BY, or at the end if there is none.
        /// Because it starts with AND, the input must already have a WHERE clause. Example: "...
        /// [KontoID] = 7 ORDER BY AuswDatum" becomes "... [KontoID] = 7 AND [KATEGORIE] &lt;&gt; -2
        /// ORDER BY AuswDatum". Replace affects every occurrence of "ORDER BY".
        /// </summary>
        public static string MakeSelectString_Umbuchung(string sql)
        {
            int inPos = sql.IndexOf("ORDER BY");
            if (inPos < 0)
                return sql + " AND [KATEGORIE] <> -2";

            return sql.Replace("ORDER BY", "AND [KATEGORIE] <> -2 ORDER BY");
        }

        /// <summary>
        /// UmsZusatz version. The dates first pass through ToShortDateString, so the current
        /// culture's short date format goes to ConvDateString2Hbci. The zero-account case reuses
        /// MakeKontoSelectString. Both branches read Kostenstelle without a null check.
        /// </summary>
        public static string MakeSelectStringZusatz(int iKontoNr, DateTime von, DateTime bis)
        {
            string sSQL = "";
            if (von > DateTime.MinValue)
            {
                if (iKontoNr > 0)
                    sSQL = "SELECT * FROM [UmsZusatz] WHERE [KontoID] = " + iKontoNr.ToString() + " AND [AuswDatum] >= '" + MibelixProcs.ConvDateString2Hbci(von.ToShortDateString()) + "' AND [AuswDatum] <= '" + MibelixProcs.ConvDateString2Hbci(bis.ToShortDateString()) + "'";
                else if (iKontoNr < 0)
                    sSQL = "SELECT * FROM [UmsZusatz] WHERE " + MakeNullKontoZusatzSelectString() + " AND [AuswDatum] >= '" + MibelixProcs.ConvDateString2Hbci(von.ToShortDateString()) + "' AND [AuswDatum] <= '" + MibelixProcs.ConvDateString2Hbci(bis.ToShortDateString()) + "'";
                else
                    sSQL = "SELECT * FROM [UmsZusatz] WHERE " + MakeKontoSelectString() + " AND [AuswDatum] >= '" + MibelixProcs.ConvDateString2Hbci(von.ToShortDateString()) + "' AND [AuswDatum] <= '" + MibelixProcs.ConvDateString2Hbci(bis.ToShortDateString()) + "'";

                if (Global.gAusw.Kostenstelle > 0)
                    sSQL += " AND Kostenstelle = " + Global.gAusw.Kostenstelle.ToString();
                
                sSQL += " ORDER BY [AuswDatum]";
            }
            else
            {
                if (iKontoNr > 0)
                    sSQL = "SELECT * FROM [UmsZusatz] WHERE [KontoID] = " + iKontoNr.ToString();
                else if (iKontoNr < 0)
                    sSQL = "SELECT * FROM [UmsZusatz] WHERE " + MakeNullKontoZusatzSelectString();
                else
                    sSQL = "SELECT * FROM [UmsZusatz] WHERE " + MakeKontoSelectString();
                
                if (Global.gAusw.Kostenstelle > 0)
                    sSQL += " AND Kostenstelle = " + Global.gAusw.Kostenstelle.ToString();
                
                sSQL += " ORDER BY [AuswDatum]";
            }

            return sSQL;
        }

        public static string MakeNullKontoZusatzSelectString()
        {
            if (Global.gAusw.InaktivKonto)
                return " UmsZusatz.kontoid > 0 ";
            else
                return " UmsZusatz.kontoid in (select id from konten where nr <> -1) ";
        }

        /// <summary>
        /// Earliest Buchungsdatum for the same account choice, with no date or cost-centre filter.
        /// MakeMaxString mirrors it for the latest.
        /// </summary>
        public static string MakeMinString(int iKontoNr)
        {
            string sSQL = "";
            if (iKontoNr > 0)
                sSQL = "SELECT MIN (Buchungsdatum) FROM [Umsätze] WHERE [KontoID] = " + iKontoNr.ToString();
            else if (iKontoNr < 0)
                sSQL = "SELECT MIN (Buchungsdatum) FROM [Umsätze] WHERE " + MakeNullKontoSelectString();
            else
                sSQL = "SELECT MIN (Buchungsdatum) FROM [Umsätze] WHERE " + MakeKontoSelectString();

            return sSQL;
        }

        public static string MakeMaxString(int iKontoNr)
        {
            string sSQL = "";
            if (iKontoNr > 0)
                sSQL = "SELECT MAX (Buchungsdatum) FROM [Umsätze] WHERE [KontoID] = " + iKontoNr.ToString();
            else if (iKontoNr < 0)
                sSQL = "SELECT MAX (Buchungsdatum) FROM [Umsätze] WHERE " + MakeNullKontoSelectString();
            else
                sSQL = "SELECT MAX (Buchungsdatum) FROM [Umsätze] WHERE " + MakeKontoSelectString();

            return sSQL;
        }
    }
}
