/*
 * Reads this bank's JSON rows into booked entries, using field 1 as the booking date, field 0 as
 * the value date, field 2 as the purpose and field 3 as the amount.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Scraping
{
    internal class Scrape_Barclay_Tagesgeld : ScrapeBaseClass
    {
        /// <summary>
        /// Left empty, so the default export file and control route stay in effect.
        /// </summary>
        protected override void SetFileNames()
        {
        }

        protected override void ReadUmsFromJson(string json)
        {
            Log.Add("ReadUmsFromJson: Barclay Tagesgeld");
            List<List<string>> mySales = JsonConvert.DeserializeObject<List<List<string>>>(json);

            if (mySales == null)
            {
                Log.Add("  JsonConvert = null");
            }
            else
            {
                // 0: Datum     1: Buchung / 2: Verwendungszweck
                // 3: Betrag

                foreach (List<string> item in mySales)
                {
                    // Fields 0 to 3 are read, so all four must be present.
                    if (item.Count > 3)
                    {
                        MibelixUmsatz ums = new MibelixUmsatz();

                        // Zweck
                        ums.VWZ.Add(item[2]);

                        // Betrag
                        string betrag = item[3];
                        // The amount string goes to Procs.GetAmount unchanged, with no slash split
                        // as in the base reader.
                        Procs.GetAmount(betrag, ref ums);

                        // Datum
                            Procs.GetBuchung(item[1], ref ums);

                        // Field 0 is the value date, while the booking date above comes from field
                        // 1.
                        Procs.GetWertstellung(item[0], ref ums);


                        Log.Add(" Betrag = " + ums.Betrag + " Datum = " + ums.Buchungsdatum);

                        Global.Umsaetze.Add(ums);
                    }
                    else
                    {
                        // Shorter rows are only logged and produce no entry.
                        Log.Add("ReadUmsFromJson: item.Count = " + item.Count.ToString());
                        Log.Add("ReadUmsFromJson: item = " + item);
                    }
                }
            }
        }
    }
}
