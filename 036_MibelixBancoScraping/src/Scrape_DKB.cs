/*
 * Scraper that works through an export directory and turns scraped JSON rows into MibelixUmsatz
 * entries. SetFileNames sets controlRoute and makes sure exportPath exists. ReadUmsFromJson
 * expects a list of string rows and maps column 0 to the value date, 1 to the booking date, 2 to
 * the purpose text, 3 to the amount and 4 to the currency. Each resulting entry is appended to
 * Global.Umsaetze.
 */
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Scraping.ScrapingService;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using static Mibelix.Banco.Procs.MibelixProcs;

namespace Mibelix.Banco.Scraping
{
    class Scrape_DKB : ScrapeBaseClass
    {
        protected override void SetFileNames()
        {
            controlRoute = "export";
            try
            {
                // Errors while checking or creating the directory are caught and logged instead of
                // being passed to the caller.
                if (Directory.Exists(exportPath))
                {
                    Log.Add("Export-Verzeichnis existiert: " + exportPath);
                }
                else
                {
                    Log.Add("Export-Verzeichnis erstellen: " + exportPath);
                    Directory.CreateDirectory(exportPath);
                }
            }
            catch (Exception e) { Log.Add("Export-Verzeichnis: " + e.ToString()); }
        }
        protected override void ReadUmsFromJson(string json)
        {
            var mySales = Newtonsoft.Json.JsonConvert.DeserializeObject<List<List<string>>>(json);
            if (mySales == null) Log.Add("  JsonConvert = null");
            else
            foreach (var item in mySales)
            {
                    // Index 4 is read, so rows with fewer than five columns are logged and
                    // skipped.
                    if (item.Count > 4)
                    {
                        MibelixUmsatz ums = new MibelixUmsatz();
                        ums.VWZ.Add(item[2]);
                        string betrag = item[3];
                        // An amount like "12,50/xy" (slash at 5, length 8) is cut to "12,50". The
                        // 2 characters after the slash go into VWZ only when at least two follow
                        // it.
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
                        Procs.GetBuchung(item[1], ref ums);
                        Procs.GetWertstellung(item[0], ref ums);
                        ums.Betrag.Waehrung = item[4];
                        Global.Umsaetze.Add(ums);
                    }
                    else
                    {
                        Log.Add("ReadUmsFromJson: item.Count = " + item.Count);
                        Log.Add("ReadUmsFromJson: item = " + item);
                    }
            }
        }
    }
}
