/*
 * Static helpers used across the application: logging shortcuts, a proxied test request, TLS
 * setup, message boxes, version lookups, HTML clean-up and rewriting, IBAN grouping and screen
 * working-area lookups for WPF windows and Windows Forms forms. The helpers keep no state of their
 * own. Logging goes through AppGlobal.AppLogger and WebRecordingLogger of the calling thread and
 * does nothing when they are not set. The proxy request reads its host, port and credentials from
 * WebViewEnvironment.
 */
using Mibelix.WebScraping.Web;
using HtmlAgilityPack;
using HtmlDocument = HtmlAgilityPack.HtmlDocument;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Interop;
using System.Windows.Forms;

namespace Mibelix.WebScraping.App
{
    class AppSupport
    {
        /// <summary>
        /// Each logging helper checks the thread's logger first, so calls made before a logger
        /// exists are dropped silently.
        /// </summary>
        public static void WriteLog(string message)
        {
            if (AppGlobal.AppLogger != null)
            {
                AppGlobal.AppLogger.WriteInfo(message);
            }
        }

        public static void WriteDebugLog(string message)
        {
            if (AppGlobal.AppLogger != null)
            {
                AppGlobal.AppLogger.WriteDebug(message);
            }
        }

        public static void WriteErrorLog(string message)
        {
            if (AppGlobal.AppLogger != null)
            {
                AppGlobal.AppLogger.WriteError(message);
            }
        }

        /// <summary>
        /// ex.ToString() includes the exception type, message and stack trace, so the whole trace
        /// ends up in the error log.
        /// </summary>
        public static void WriteErrorLog(Exception ex)
        {
            WriteErrorLog(ex.ToString());
        }

        /// <summary>
        /// Writes to the separate recording logger rather than the application log.
        /// </summary>
        public static void WriteWebRecordingLog(string message)
        {
            if (AppGlobal.WebRecordingLogger != null)
            {
                AppGlobal.WebRecordingLogger.WriteInfo(message);
            }
        }

        /// <summary>
        /// Requests url through the proxy from WebViewEnvironment and logs the status code. The
        /// response body is read only for a non-OK status and written to the debug output.
        /// Exceptions, including those HttpWebRequest raises for error status codes, are logged and
        /// not rethrown.
        /// </summary>
        public static void DoProxyWebRequest(string url)
        {
            SetTls();

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            WebProxy proxy = new WebProxy(WebViewEnvironment.ProxyServerHost, WebViewEnvironment.ProxyServerPort);

            // Credentials are attached only when a user name is set; an empty name sends the
            // request without proxy authentication.
            if (WebViewEnvironment.ProxyServerUsername != "")
            {
                proxy.Credentials = new NetworkCredential(WebViewEnvironment.ProxyServerUsername, WebViewEnvironment.ProxyServerPassword);
            }

            request.Proxy = proxy;

            try
            {
                var response = (HttpWebResponse)request.GetResponse();
                AppSupport.WriteLog("ProxyRequest: " + response.StatusCode.ToString());

                if (response.StatusCode == HttpStatusCode.OK)
                {
                }
                else
                {
                    AppSupport.WriteLog("ProxyRequest: " + response.StatusDescription);

                    using (var stream = response.GetResponseStream())
                    {

                        StreamReader readStream = new StreamReader(stream);
                        var responseText = readStream.ReadToEnd();
                        Debug.WriteLine(responseText);
                    }
                }
                response.Close();
            }
            catch (Exception ex)
            {
                AppSupport.WriteErrorLog(ex);
            }
        }

        public static void SetTls()
        {
            try
            {
                // Assignment replaces the whole allowed set rather than adding to it, so only the
                // two listed versions stay enabled. If it fails, the failure is logged and the
                // previous setting remains.
                ServicePointManager.SecurityProtocol =
                    (SecurityProtocolType)0xC00 |  //Tls12
                    (SecurityProtocolType)0x3000;  //Tls13
            }
            catch (Exception ex)
            {
                AppSupport.WriteLog("SetTls: " + ex.ToString());
            }
        }

        /// <summary>
        /// Asks, in German, whether required system components should be downloaded. On OK the link
        /// from AppConst is opened with the system's default handler.
        /// </summary>
        public static void ShowWebView2RuntimeDownloadMessageBox()
        {
            var sb = new StringBuilder();
            sb.AppendLine("Um Internetseiten auslesen zu können werden Systemkomponenten von Microsoft benötigt.");
            sb.AppendLine("Diese müssen jetzt einmalig manuell heruntergeladen und installiert werden.");
            sb.AppendLine("");
            sb.AppendLine("Möchten Sie diese jetzt herunterladen?");

            var result = MessageBox.Show(sb.ToString(), "MIBELIX-WebScraping", MessageBoxButtons.OKCancel, MessageBoxIcon.Error);
            if (result == DialogResult.OK)
            {
                AppSupport.WriteLog("WebView2RuntimeDownloadUrl: https://go.microsoft.com/fwlink/p/?LinkId=2124703");
                Process.Start(AppConst.WebView2RuntimeDownloadUrl);
            }
        }

        public static void ShowErrorMessageBox(string msg)
        {
            var result = MessageBox.Show(msg, "MIBELIX-WebScraping", MessageBoxButtons.OK, MessageBoxIcon.Error);
            if (result == DialogResult.OK)
            {
            }
        }

        public static Version AppVersion()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        }

        /// <summary>
        /// Parses the HTML and replaces the content of every non-empty style, script and svg
        /// element with the placeholder from AppConst, keeping the tags themselves. For example,
        /// &lt;script&gt;run()&lt;/script&gt; becomes &lt;script&gt;ENTFERNT&lt;/script&gt;; empty
        /// elements stay as they are. The document is then serialised again.
        /// </summary>
        public static string CheckHtmlSource(string source)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(source);

            var tagNames = new[] { "style", "script", "svg" };
            foreach (var tagName in tagNames)
            {
                var nodes = doc.DocumentNode.Descendants(tagName);
                foreach (var node in nodes)
                {
                    if (node.InnerLength > 0)
                    {
                        node.InnerHtml = AppConst.Placeholder_ENTFERNT;
                    }
                }
            }

            return doc.DocumentNode.OuterHtml;
        }

        /// <summary>
        /// Applies the replacements in list order, so each pattern sees the output of the ones
        /// before it. A null list returns the source unchanged.
        /// </summary>
        public static string DoHtmlReplacements(string source, List<CodeReplacement> replacements)
        {
            if (replacements != null)
            {
                foreach (var replacement in replacements)
                {
                    // Patterns containing "euro" use a named group "amount", and only that text is
                    // swapped inside each match. For example, match "12,50 euro" with amount
                    // "12,50" and replacement "X" gives "X euro". string.Replace swaps every
                    // occurrence of the amount text within the match.
                    if (replacement.Pattern.Contains("euro"))
                    {
                        source = Regex.Replace(source, replacement.Pattern, x =>
                        {
                            return x.Value.Replace(x.Groups["amount"].Value, replacement.Replacement);
                        });
                    }
                    else
                    {
                        // Other patterns use ordinary .NET substitution syntax, so $1 or ${name}
                        // in the replacement refers to a captured group.
                        source = Regex.Replace(source, replacement.Pattern, replacement.Replacement);
                    }
                }
            }
            return source;
        }

        public static string FormatIban(string iban)
        {
            // Adds a space after each full group of four characters and trims the trailing one.
            // For example, "DE1234567890" becomes "DE12 3456 7890 " and then "DE12 3456 7890".
            return Regex.Replace(iban, ".{4}", "$0 ").Trim();
        }

        public static string GetAssemblyVersion()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            var fv = FileVersionInfo.GetVersionInfo(assembly.Location);
            return $@"{assembly.GetName().Version} ({fv.FileVersion})";
        }

        public static System.Drawing.Rectangle GetScreenWorkingArea(System.Windows.Window window)
        {
            // A WPF window has no Screen lookup of its own, so its native handle is used to find
            // the monitor. WorkingArea excludes taskbars.
            var hwnd = new WindowInteropHelper(window).Handle;
            var rect = Screen.FromHandle(hwnd).WorkingArea;
            return rect;
        }

        public static System.Drawing.Rectangle GetScreenWorkingArea(System.Windows.Forms.Form form)
        {
            var rect = Screen.FromControl(form).WorkingArea;
            return rect;
        }
    }
}
