/*
 * Scraper whose only override sets controlRoute to "export" and makes sure the export directory
 * exists, creating it when it is missing.
 */
using Mibelix.Banco.Procs;
using System;
using System.IO;
using static Mibelix.Banco.Procs.MibelixProcs;

namespace Mibelix.Banco.Scraping
{
    class Scrape_Lufthansa : ScrapeBaseClass
    {
        protected override void SetFileNames()
        {
            controlRoute = "export";
            // Failures while checking or creating exportPath are caught and logged instead of
            // being passed to the caller.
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
