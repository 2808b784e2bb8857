/*
 * Static settings read by MibelixWebView when it creates the browser environment, so they must be
 * assigned before InitAsync. BrowserVersion queries the installed WebView2 runtime and reports
 * failures to the user.
 */
using Mibelix.WebScraping.App;
using Microsoft.Web.WebView2.Core;
using System;
using System.Windows.Forms;

namespace Mibelix.WebScraping.Web
{
    public class WebViewEnvironment
    {
        #region "Properties"

        public static string UserDataPath { get; set; } = null; // standard: c:\users\<username>\appdata\local\microsoft\edge\applicationcache\<<Namen des Hostprozesses>>

        public static string BrowserVersion
        {
            get
            {
                string browserVersion = "";
                try
                {
                    // Each read queries the runtime again. A missing loader DLL shows its own
                    // message, and any other failure, such as no runtime installed, shows the
                    // runtime download prompt. In both cases "" is returned.
                    browserVersion = CoreWebView2Environment.GetAvailableBrowserVersionString();
                }
                catch (System.DllNotFoundException ex)
                {
                    AppSupport.WriteErrorLog(ex);
                    AppSupport.ShowErrorMessageBox(ex.Message);
                }
                catch (Exception ex)
                {
                    AppSupport.WriteErrorLog(ex);
                    AppSupport.ShowWebView2RuntimeDownloadMessageBox();
                }

                return browserVersion;
            }
        }

        public static bool ProxyServerAutoDetect { get; set; } = false;

        public static string ProxyServerHost { get; set; } = "";

        /// <summary>
        /// Defaults to 0 and is written after the host in the proxy argument only when the host is
        /// not empty.
        /// </summary>
        public static int ProxyServerPort { get; set; }

        public static string ProxyServerUsername { get; set; } = "";

        public static string ProxyServerPassword { get; set; } = "";

        internal static bool IsProxyAuthenticationRequired
        {
            get
            {
                // Only the user name decides; a password alone does not count.
                return (ProxyServerUsername != "");
            }
        }


        public static string Username_401 { get; set; } = "";

        public static string Password_401 { get; set; } = "";
        #endregion
    }
}
