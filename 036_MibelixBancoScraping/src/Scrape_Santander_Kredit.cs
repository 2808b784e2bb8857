/*
 * Reads this bank's JSON rows, with a date, two text fields and an amount, into booked entries
 * whose currency is always EUR.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Mibelix.Banco.Parser;

namespace Mibelix.Banco.Scraping
{
    internal class Scrape_Santander_Kredit : ScrapeBaseClass
    {
        protected override void SetFileNames()
        {
        }


        protected override void ReadUmsFromJson(string json)
        {
            List<List<string>> mySales = JsonConvert.DeserializeObject<List<List<string>>>(json);

            if (mySales == null)
            {
                Log.Add("  JsonConvert = null");
            }
            else
            {
                foreach (List<string> item in mySales)
                {
                    // Fields 0 to 3 are read, so the row must have at least four
                    // fields.
                    if (item.Count > 3)
                    {
                        MibelixUmsatz ums = new MibelixUmsatz();

                        // Betrag
                        string betrag = item[3];

                        // GetAmount runs first, but the currency set below replaces whatever it
                        // stored, so every entry from this reader ends up in EUR.
                        Procs.GetAmount(betrag, ref ums);

                        // Zweck

                        ums.VWZ.Add(item[2]);
                        // The purpose receives field 2 before field 1.
                        ums.VWZ.Add(item[1]);
                        Procs.GetBuchung(item[0], ref ums);
                        // Field 0 serves as both the booking date and the value date.
                        Procs.GetWertstellung(item[0], ref ums);
                        ums.Betrag.Waehrung = "EUR";

                        Global.Umsaetze.Add(ums);
                    }
                    else
                    {
                        Log.Add("ReadUmsFromJson: item.Count = " + item.Count.ToString());
                        Log.Add("ReadUmsFromJson: item = " + item);
                    }
                }
            }
        }
    }
}
