/*
 * Reads this bank's JSON rows of date, type, amount and optional status into booked or pending
 * entries, and sets the result file name to adac.xlsx. Rows whose status is "vorgemerkt" go to
 * Global.UmsUngebucht, and all others go to Global.Umsaetze.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Scraping
{
    internal class Scrape_ADAC : ScrapeBaseClass
    {
        protected override void SetFileNames()
        {
            // Replaces the default SscExport.csv that SetSettings would otherwise pass to the
            // scraper.
            this.exportFile = "adac.xlsx";
        }

        protected override void ReadUmsFromJson(string json)
        {
            // One try covers the whole loop, so an exception on a row stops the remaining rows
            // while entries already added stay.
            try
            {
                List<List<string>> mySales = JsonConvert.DeserializeObject<List<List<string>>>(json);

                if (mySales == null)
                {
                    Log.Add("  JsonConvert = null");
                }
                else
                {
                    Log.Add("ReadUmsFromJson: mySales.Count = " + mySales.Count.ToString());

                    foreach (List<string> item in mySales)
                    {
                        // item ist per Zeile in der Tabelle
                        // 0: Datum / 1: Art
                        // 2: Betrag

                        Log.Add("ReadUmsFromJson: item.Count = " + item.Count.ToString());

                        // item[3] (status) is read below only when present, so a row with
                        // three fields is taken as a booked entry.
                        if ( item.Count > 2 )
                        {
                            MibelixUmsatz ums = new MibelixUmsatz();

                            Procs.GetBuchung(item[0], ref ums);

                            string betrag = item[2];

                            // A first character that is not an ASCII digit is replaced by a minus
                            // sign; for example, "−12,50" becomes "-12,50", and a leading "+" is
                            // turned into "-" too. Strings of two characters or fewer are left as
                            // they are.
                            if (betrag.Length > 2 )
                            {
                                char c = betrag[0];

                                Log.Add("Betrag " + betrag + " Char <" + c + "> " + ((int)c).ToString());
                                if ( c < '0' || c > '9')
                                {
                                    betrag = "-" + betrag.Substring(1);
                                }
                            }

                            // Same slash split as in the base reader: the text after the slash
                            // goes into the purpose, and the part before it is parsed as the
                            // amount.
                            if (betrag.Contains("/"))
                            {
                                int loc = betrag.IndexOf("/");
                                if (loc < betrag.Length - 2)
                                {
                                    ums.VWZ.Add(MibelixProcs.Right(betrag, betrag.Length - loc - 1));
                                }
                                betrag = MibelixProcs.Left(betrag, loc);
                            }

                            Procs.GetAmount(betrag, ref ums);

                            ums.VWZ.Add(item[1]);
                            if (item.Count > 3) ums.VWZ.Add(item[3]);

                            // The status is compared in lower case, so "Vorgemerkt" also counts as
                            // pending. The status text is kept in the purpose as well.
                            if (item.Count > 3 && item[3].ToLower() == "vorgemerkt")
                            {
                                Log.Add("ReadUmsFromJson: Vorgemerkter Umsatz: " + item[0] + " " + item[2]);
                                Global.UmsUngebucht.Add(ums);
                            }
                            else
                            {
                                Global.Umsaetze.Add(ums);
                            }
                        }
                        else
                        {
                            Log.Add("ReadUmsFromJson: item = " + item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Add("ReadUmsFromJson: " + ex.ToString());
            }

        }
    }
}
