/*
 * Shared constants: route names used by the settings, a download link and the placeholder that
 * replaces removed HTML content.
 */
namespace Mibelix.WebScraping
{
    public static class AppConst
    {
        public const string DefaultRoute = "default";

        public const string ExportRoute = "export";

        internal const string WebView2RuntimeDownloadUrl = "https://go.microsoft.com/fwlink/p/?LinkId=2124703";

        internal const string Placeholder_ENTFERNT = "ENTFERNT";
    }
}
