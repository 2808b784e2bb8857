/*
 * Passes a JSON string it receives to the debug log; ComVisible is what WebView2 requires of an
 * object handed to page script.
 */
using Mibelix.WebScraping.App;
using System.Runtime.InteropServices;


namespace Mibelix.WebScraping.Web
{
    [ComVisible(true)]
    public class JavascriptConsoleLogger
    {
        public void LogMessage(string json)
        {
            AppSupport.WriteDebugLog(json);
        }
    }
}
