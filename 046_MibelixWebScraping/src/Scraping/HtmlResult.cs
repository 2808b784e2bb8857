/*
 * Plain holder for three strings named data, header and mapping; it has no logic.
 */
namespace Mibelix.WebScraping.Scraping
{
    class HtmlResult
    {
        public string Data { get; set; }

        public string Header { get; set; }

        public string Mapping { get; set; }
    }
}
