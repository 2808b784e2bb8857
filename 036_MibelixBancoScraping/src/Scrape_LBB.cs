/*
 * Scraper that sets its export file name and parses scraped JSON rows into MibelixUmsatz entries.
 * Its columns differ from the DKB parser: booking date, amount, then two text columns. The fourth
 * column marks pending rows, which go to Global.UmsUngebucht instead of Global.Umsaetze. No value
 * date or currency is set here.
 */
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Scraping.ScrapingService;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using static Mibelix.Banco.Procs.MibelixProcs;

namespace Mibelix.Banco.Scraping
{
    class Scrape_LBB : ScrapeBaseClass
    {
        protected override void SetFileNames()
        {
            exportFile = "adac.xlsx";
        }

        protected override void ReadUmsFromJson(string json)
        {
            // Any exception while parsing is logged, and rows appended before the failure stay in
            // the global lists.
            try
            {
                var mySales = Newtonsoft.Json.JsonConvert.DeserializeObject<List<List<string>>>(json);
                if (mySales == null) Log.Add("  JsonConvert = null");
                else
                {
                    Log.Add("ReadUmsFromJson: mySales.Count = " + mySales.Count);
                    foreach (var item in mySales)
                    {
                        Log.Add("ReadUmsFromJson: item.Count = " + item.Count);
                        // Index 3 is the highest read, so rows need at least four columns; shorter
                        // rows are only logged.
                        if (item.Count > 3)
                        {
                            MibelixUmsatz ums = new MibelixUmsatz();
                            Procs.GetBuchung(item[0], ref ums);
                            string betrag = item[1];
                            // Text after the slash is kept in VWZ only when two or more characters
                            // follow it; the amount keeps only the part before the slash.
                            if (betrag.Contains("/"))
                            {
                                int nPos = betrag.IndexOf("/");
                                if (nPos < betrag.Length - 2)
                                {
                                    ums.VWZ.Add(Right(betrag, betrag.Length - nPos - 1));
                                }
                                betrag = Left(betrag, nPos);                                
                            }
                            Procs.GetAmount(betrag, ref ums);
                            ums.VWZ.Add(item[2]);
                            ums.VWZ.Add(item[3]);
                            // The value is compared in lowercase, so "Vorgemerkt" or "VORGEMERKT"
                            // also sends the row to the unbooked list.
                            if (item[3].ToLower() == "vorgemerkt")
                            {
                                Log.Add("ReadUmsFromJson: Vorgemerkter Umsatz: " + item[0] + " " + item[1]);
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
            catch (Exception e) { Log.Add("ReadUmsFromJson: " + e.ToString()); }
        }
    }


}
