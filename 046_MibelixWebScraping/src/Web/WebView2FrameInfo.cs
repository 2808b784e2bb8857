/*
 * Groups a WebView2 frame with its URL, captured HTML and navigation id; it holds data only.
 */
using Microsoft.Web.WebView2.Core;

namespace Mibelix.WebScraping.Web
{
    class WebView2FrameInfo
    {
        public CoreWebView2Frame Frame { get; set; }

        public string FrameUrl { get; set; }

        public string HtmlSource { get; set; }

        public ulong NavigationId { get; set; }
    }
}
