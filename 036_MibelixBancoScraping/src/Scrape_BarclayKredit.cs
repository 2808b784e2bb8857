/*
 * Scraper that overrides only SetFileNames from ScrapeBaseClass to set exportFile to a spreadsheet
 * name; everything else comes from the base class.
 */
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Scraping.ScrapingService;
using System.Windows;
using System.Windows.Controls;
using static Mibelix.Banco.Procs.MibelixProcs;

namespace Mibelix.Banco.Scraping
{
    class Scrape_BarclayKredit : ScrapeBaseClass
    {
        protected override void SetFileNames()
        {
            exportFile = "barclays.xlsx";
        }
    }


}
