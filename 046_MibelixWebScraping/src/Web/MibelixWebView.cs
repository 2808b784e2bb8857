/*
 * Extends the WinForms WebView2 control with steps the scraping flow runs in order. InitAsync
 * creates the browser environment with the user-data path and proxy flags from WebViewEnvironment,
 * scripts are then registered to run on each new document, and page HTML is read back from the
 * main document or a frame. Reading into HtmlSource passes the text through AppSupport checks and
 * optional regex replacements such as amount masking. The script-loading methods and
 * ExecuteScriptAsync without a frame use CoreWebView2 directly, so they need InitAsync to have
 * completed first.
 */
using Mibelix.WebScraping.Properties;
using Mibelix.WebScraping.App;
using Mibelix.WebScraping.Scraping;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Mibelix.WebScraping.Web
{
    public class MibelixWebView : WebView2
    {
        #region "Properties"

        /// <summary>
        /// Returns null while the control is not placed on a form.
        /// </summary>
        public System.Windows.Forms.Form Form
        {
            get
            {
                return this.FindForm();
            }
        }

        public string HtmlSource { get; private set; } = "";
        #endregion



        #region "Init"

        public MibelixWebView() : base()
        {
        }

        public async Task InitAsync()
        {
            await this.EnsureCoreWebView2();
        }

        private async Task EnsureCoreWebView2()
        {
            CoreWebView2EnvironmentOptions options = new CoreWebView2EnvironmentOptions();
            this.SetProxySettings(options);
            // WebViewEnvironment values are read here, so they must be set before InitAsync; a
            // null UserDataPath lets WebView2 choose its default folder.
            var env = await CoreWebView2Environment.CreateAsync(null, WebViewEnvironment.UserDataPath, options);
            await this.EnsureCoreWebView2Async(env);
        }

        private void SetProxySettings(CoreWebView2EnvironmentOptions options)
        {
            // Auto-detect takes precedence over a configured host, and with neither no proxy
            // argument is passed. A host and port such as proxy:8080 become
            // --proxy-server="proxy:8080". Credentials are not put into the arguments; only the
            // need for them is logged.
            if (WebViewEnvironment.ProxyServerAutoDetect)
            {
                options.AdditionalBrowserArguments = $"--proxy-auto-detect";
            }
            else
            {
                if (WebViewEnvironment.ProxyServerHost != "")
                {
                    options.AdditionalBrowserArguments = $"--proxy-server=\"{WebViewEnvironment.ProxyServerHost}:{WebViewEnvironment.ProxyServerPort}\"";
                    AppSupport.WriteDebugLog("ProxyServer: " + options.AdditionalBrowserArguments);
                    AppSupport.WriteWebRecordingLog("ProxyServer: " + options.AdditionalBrowserArguments);

                    if (WebViewEnvironment.IsProxyAuthenticationRequired)
                    {
                        AppSupport.WriteDebugLog("ProxyServer: ProxyAuthenticationRequired");
                        AppSupport.WriteWebRecordingLog("ProxyServer: ProxyAuthenticationRequired");
                    }
                }
            }
        }

        public async Task LoadWebScrapingScriptAsync()
        {
            // WebScraping
            string script = Resources.alfwebscraping;
            string customScript = null;

            // The three flags are checked in turn and each overwrites customScript, so if several
            // are set the last one, Santander, wins. The chosen script is appended after the base
            // script on a new line, so both are registered as one script.
            if (AppGlobal.Settings.IsAdac)
            {
                customScript = Resources.ws90001002;
            }
            if (AppGlobal.Settings.IsMilesAndMore)
            {
                customScript = Resources.ws90002000;
            }
            if (AppGlobal.Settings.IsSantander)
            {
                customScript = Resources.ws50033300;
            }            

            if (customScript != null)
            {
                script += "\r\n" + customScript;
            }

            // Registered scripts run in every document created afterwards, not in the page already
            // loaded.
            await this.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(script);
        }

        public async Task LoadCustomWebScrapingScriptAsync(string blz)
        {
            // Looks up a resource named "ws" plus the given code. GetString returns null when no
            // such resource exists, and then nothing is registered.
            string customScript = Resources.ResourceManager.GetString("ws" + blz);
            if (customScript != null)
            {
                await this.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(customScript);
            }
        }

        public async Task StartMutationObserverAsync()
        {
            string script = ScriptManager.GetScript_StartMutationObserver();

            await this.ExecuteScriptAsync(script);

            AppSupport.WriteWebRecordingLog("StartMutationObserverAsync");
        }

        public async Task<string> GetPageHtmlSourceAsync()
        {
            string htmlSource = "";

            if (this.CoreWebView2 != null)
            {
                // ExecuteScriptAsync returns the script result JSON-encoded; Regex.Unescape turns
                // escape sequences such as \n and \" back into characters.
                htmlSource = await this.CoreWebView2.ExecuteScriptAsync("document.documentElement.outerHTML");
                htmlSource = Regex.Unescape(htmlSource);
            }

            // Returns "" when the browser core is not yet created.
            return htmlSource;
        }

        public async Task SetPageHtmlSourceAsync()
        {
            // The cast picks the list overload, since a bare null would also match the frame
            // overload.
            await this.SetPageHtmlSourceAsync((List<CodeReplacement>)null);
        }

        public async Task SetPageHtmlSourceAsync(List<CodeReplacement> replacements)
        {
            if (this.CoreWebView2 != null)
            {
                // HtmlSource stays unchanged when CoreWebView2 is null. Otherwise the text is
                // unescaped, checked by AppSupport and then passed through the replacements, which
                // may be null.
                HtmlSource = await this.CoreWebView2.ExecuteScriptAsync("document.documentElement.outerHTML");
                HtmlSource = Regex.Unescape(HtmlSource);
                HtmlSource = AppSupport.CheckHtmlSource(HtmlSource);
                HtmlSource = AppSupport.DoHtmlReplacements(HtmlSource, replacements);
            }
        }

        public async Task SetPageHtmlSourceAsync(CoreWebView2Frame frame)
        {
            await this.SetPageHtmlSourceAsync(frame, null);
        }

        public async Task SetPageHtmlSourceAsync(CoreWebView2Frame frame, List<CodeReplacement> replacements)
        {
            if (frame != null)
            {
                HtmlSource = await frame.ExecuteScriptAsync("document.documentElement.outerHTML");
                HtmlSource = Regex.Unescape(HtmlSource);
                HtmlSource = AppSupport.CheckHtmlSource(HtmlSource);
                HtmlSource = AppSupport.DoHtmlReplacements(HtmlSource, replacements);
            }
        }

        /// <summary>
        /// A null frame runs the script in the main document, which needs CoreWebView2 to exist.
        /// </summary>
        public async Task<string> ExecuteScriptAsync(CoreWebView2Frame frame, string script)
        {
            if (frame != null)
            {
                return await frame.ExecuteScriptAsync(script);
            }
            else
            {
                return await this.CoreWebView2.ExecuteScriptAsync(script);
            }
        }
        #endregion
    }


    /// <summary>
    /// A regex pattern and its replacement text, handed in lists to AppSupport.DoHtmlReplacements
    /// for page HTML.
    /// </summary>
    public class CodeReplacement
    {
        public string Pattern { get; set; }

        public string Replacement { get; set; }

        public static CodeReplacement AmountReplacement()
        {
            // Matches an amount with optional thousands dots and a two-digit comma part, followed
            // by EUR, Euro, € or &euro;. For example, "1.234,56 EUR" matches in full, currency
            // included, and the replacement text is six asterisks.
            return new CodeReplacement { Pattern = @"(?<amount>(?:\d{1,3}(?:\.?\d{3})*(?:,\d{2})?))[ ]?(?:EUR|Euro|€|&euro;)", Replacement = "******" };
        }
    }
}
