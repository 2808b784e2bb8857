/*
 * Scraper that overrides only SetFileNames, setting controlRoute to "export" and creating
 * exportPath when it does not yet exist.
 */
using Mibelix.Banco.Procs;
using System;
using System.IO;
using static Mibelix.Banco.Procs.MibelixProcs;

namespace Mibelix.Banco.Scraping
{
    class Scrape_Santander_Giro : ScrapeBaseClass
    {
        protected override void SetFileNames()
        {
            controlRoute = "export";
            // Any exception from the directory check or creation is logged, so setup continues
            // without the directory.
            try
            {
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
    }
}
