/*
 * Selects the "export" control route and makes sure the export folder exists before SetSettings
 * passes the result path to the scraper. The default export file name is kept.
 */
using System;

namespace Mibelix.Banco.Scraping
{
    internal class Scrape_C24 : ScrapeBaseClass
    {
        protected override void SetFileNames()
        {
            this.controlRoute = "export";

            // Directory prüfen / ggf. erstellen
            try
            {
                // A failure to check or create the folder is only logged, and the scrape still
                // goes ahead.
                if (System.IO.Directory.Exists(exportPath))
                {
                    Log.Add("Export-Verzeichnis existiert: " + exportPath);
                }
                else
                {
                    Log.Add("Export-Verzeichnis erstellen: " + exportPath);
                    System.IO.Directory.CreateDirectory(exportPath);
                }
            }
            catch (Exception ex)
            {
                Log.Add("Export-Verzeichnis: " + ex.ToString());
            }
        }
    }
}
