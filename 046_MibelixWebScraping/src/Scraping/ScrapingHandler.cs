/*
 * Drives an embedded WebView2 browser through the pages of a control route. Each main navigation,
 * frame navigation, source change, page-script message or finished download decides whether the
 * ControlFileHandler moves on to its next page, and then calls HandlePage. HandlePage reads the
 * current HTML, from the held frame if there is one, into an HtmlAgilityPack document. It waits
 * until every required element of the page is found, then runs each element's actions: injected
 * scripts, data parsing, link navigation or page skips. Shared fields such as the held frame, the
 * last navigation id, the download flag and the current element tie these handlers together, and
 * results, errors, downloads and click timeouts reach the host only through the public events.
 */
using HtmlAgilityPack;
using HtmlDocument = HtmlAgilityPack.HtmlDocument;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Mibelix.WebScraping.App;
using Mibelix.WebScraping.ControlFile;
using Mibelix.WebScraping.Forms;
using Mibelix.WebScraping.Web;

namespace Mibelix.WebScraping.Scraping
{

    /// <summary>
    /// Zentrale Komponente für die Web-Automatisierung
    /// </summary>
    internal class ScrapingHandler : IDisposable
    {
        /// <summary>
        /// Set once Dispose has run; it makes repeated Dispose calls do nothing and makes
        /// DownloadStarting ignore any later download.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Raised with the WebView2 error status as text when a main or frame navigation fails
        /// outside a download, unless the status is one of the program-specific ones that are only
        /// logged.
        /// </summary>
        public event EventHandler<WebErrorOccurredEventArgs> WebErrorOccurred;

        /// <summary>
        /// Raised once a download reaches Completed or Interrupted; for an interruption the args
        /// also carry the interrupt reason.
        /// </summary>
        public event EventHandler<DownloadCompletedEventArgs> DownloadCompleted;

        /// <summary>
        /// Raised when the action timer runs out after a Click or Download action without a
        /// navigation start or page message having stopped it.
        /// </summary>
        public event EventHandler ActionTimeoutTriggered;

        /// <summary>
        /// Raised for each Data action with the parsed data, its header and the current route
        /// mapping as JSON.
        /// </summary>
        public event EventHandler<ResultDataParsedEventArgs> ResultDataParsed;

        /// <summary>
        /// Carries the exception text of any failure caught in the event handlers, or the message
        /// text when a required page is not recognised.
        /// </summary>
        public event EventHandler<ScrapingErrorOccurredEventArgs> ScrapingErrorOccurred;

        /// <summary>
        /// True from the moment a Download or DownloadUrl script has run until the download's state
        /// handler sees it end; while true, navigation starts leave the control page unchanged and
        /// failed navigations are not reported.
        /// </summary>
        public bool IsDownloading { get; set; }

        #region Private Fields

        /// <summary>
        /// Host form and the controls found on it by name in SetWebScrapingControls; the panel,
        /// button and label may stay null, and the members that use them then skip them.
        /// </summary>
        Form _form = null;
        MibelixWebView _mibelixWebView = null;
        WebScrapingUserControl _webScrapingUserControl = null;
        Panel _pnlDebugInfo = null;
        Button _btnNextControlElement = null;
        Label _lblControlPageInfo = null;

        ControlFileHandler _controlFileHandler = null;

        /// <summary>
        /// Element currently being handled. SelectPageElementsAsync or a one-step click sets it for
        /// each element, HandlePage clears it, and the page info label shows it.
        /// </summary>
        ControlElement _element = null;
        /// <summary>
        /// Parsed snapshot of the page or frame HTML, rebuilt by InitHtmlDocument; node lookups and
        /// the XPaths placed into scripts come from this snapshot, not from the live DOM.
        /// </summary>
        HtmlDocument _htmlDoc = null;

        /// <summary>
        /// Counter inserted into data-iterator inner texts that contain placeholders. IsControlPage
        /// raises it by one for each check of a page that has a data-iterator element, and resets
        /// it to 1 for any other page.
        /// </summary>
        int _dataIteratorPage = 1;

        /// <summary>
        /// Frame whose HTML and scripts are used instead of the main document.
        /// Frame_NavigationStarting takes it; each main navigation start clears it, and so does
        /// loading a page that declares no frame.
        /// </summary>
        CoreWebView2Frame _webViewFrame = null;
        /// <summary>
        /// Latest download operation; while it is non-null, failed navigations are not reported as
        /// web errors. Each navigation start clears it.
        /// </summary>
        CoreWebView2DownloadOperation _downloadOperation = null;

        /// <summary>
        /// Last navigation id seen by the main or frame navigation-start handler; a start that
        /// repeats this id counts as a continuation and advances only waiting pages.
        /// </summary>
        ulong _navigationId = 0;

        /// <summary>
        /// Created only after CoreWebView2 initialisation; until then the start and stop methods
        /// find it null and do nothing.
        /// </summary>
        System.Windows.Forms.Timer _actionTimer = null;

        #endregion

        /// <summary>
        /// ctor
        /// </summary>
        public ScrapingHandler()
        {
        }

        /// <summary>
        /// Needs a ControlFileHandler whose current route is already set, because the progress bar
        /// is sized from CurrentRoute.Pages.Count during construction.
        /// </summary>
        public ScrapingHandler(Form form, ControlFileHandler controlFileHandler)
        {
            // Order matters here. The control file handler must be set before
            // SetWebScrapingControls reads the route's page count for the progress bar, and
            // SetMibelixWebView uses the web view found there.
            this._form = form;
            this._controlFileHandler = controlFileHandler;

            this.SetForm();
            this.SetWebScrapingControls();
            this.SetMibelixWebView();

            // Registered last; clears the held frame whenever the control file handler loads a
            // page that declares no frame.
            this.SetControlFileHandler();
        }

        /// <summary>
        /// Dtor
        /// </summary>
        ~ScrapingHandler()
        {
            // Finalizer path with disposing false: the web view is left alone and only the flag is
            // set.
            this.Dispose(false);
        }

        #region MibelixWebView

        /// <summary>
        /// The subscription comes before InitAsync, so the completion handler is attached when
        /// initialisation ends. Because this async void method is called from the constructor, the
        /// constructor returns before initialisation finishes, and no browser event handler exists
        /// yet at that point.
        /// </summary>
        async void SetMibelixWebView()
        {

            this._mibelixWebView.CoreWebView2InitializationCompleted += this.mibelixWebView_CoreWebView2InitializationCompleted;
            await this._mibelixWebView.InitAsync();

        }

        /// <summary>
        /// Runs once initialisation ends and wires every browser event the scraping flow uses. If
        /// CoreWebView2 is null, nothing is wired, no timer is created and no page is ever handled.
        /// </summary>
        async void mibelixWebView_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {

            AppSupport.WriteLog("WebView_CoreWebView2InitializationCompleted");

            if (this._mibelixWebView.CoreWebView2 == null) return;

            this._mibelixWebView.CoreWebView2.SourceChanged += this.CoreWebView2_SourceChanged;

            this._mibelixWebView.CoreWebView2.NavigationStarting += this.CoreWebView2_NavigationStarting;
            this._mibelixWebView.CoreWebView2.NavigationCompleted += this.CoreWebView2_NavigationCompleted;
            this._mibelixWebView.CoreWebView2.DOMContentLoaded += this.CoreWebView2_DOMContentLoaded;

            this._mibelixWebView.CoreWebView2.WebMessageReceived += this.CoreWebView2_WebMessageReceived;

            // The "*" filter with context All makes WebResourceRequested fire for every request of
            // every resource type; both resource handlers only write debug log lines.
            this._mibelixWebView.CoreWebView2.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
            this._mibelixWebView.CoreWebView2.WebResourceRequested += this.CoreWebView2_WebResourceRequested;
            this._mibelixWebView.CoreWebView2.WebResourceResponseReceived += this.CoreWebView2_WebResourceResponseReceived;

            this._mibelixWebView.CoreWebView2.DownloadStarting += this.CoreWebView2_DownloadStarting;

            this._mibelixWebView.CoreWebView2.FrameCreated += this.CoreWebView2_FrameCreated;

            this._mibelixWebView.CoreWebView2.BasicAuthenticationRequested += this.CoreWebView2_BasicAuthenticationRequested;

            if (AppGlobal.Settings.IsDevToolsWindowVisible)
            {
                this._mibelixWebView.CoreWebView2.OpenDevToolsWindow();
            }

            // The timer is created here, so action timeouts can only start after initialisation.
            this.InitActionTimer();

            await this._mibelixWebView.LoadWebScrapingScriptAsync();

        }

        /// <summary>
        /// Reacts to URL changes of the main view only for BanCo with the MilesAndMore or VWFS
        /// setting, and only on a waiting page. When the new URL matches WaitingUrl, the page
        /// advances, the form visibility and read-only state follow the new page, and HandlePage
        /// runs after ExecutionDelay if a page is left.
        /// </summary>
        async void CoreWebView2_SourceChanged(object sender, CoreWebView2SourceChangedEventArgs e)
        {
            AppSupport.WriteLog("WebView_SourceChanged: " + this._mibelixWebView.Source.AbsoluteUri);
            try
            {
                if (AppGlobal.Settings.MibelixProgram == MibelixProgram.BanCo)
                {
                    if (this._controlFileHandler.CurrentPage != null)
                    {
                        if (AppGlobal.Settings.IsMilesAndMore || AppGlobal.Settings.IsVWFS)
                        {
                            if (this._controlFileHandler.CurrentPage.IsWaitingPage)
                            {
                                if (this._mibelixWebView.Source.AbsoluteUri.CheckWaitingUrl(this._controlFileHandler.CurrentPage.WaitingUrl))
                                {
                                    AppSupport.WriteLog("WebView_SourceChanged: IsWaitingUrl=true");

                                    this._controlFileHandler.NextControlPage();
                                    this.SetWebViewFormVisibility();
                                    this.SetWebViewReadOnly();


                                    // The pause comes before the HTML is read; CurrentPage is
                                    // checked again afterwards because NextControlPage can leave
                                    // it null.
                                    await Task.Delay(this._controlFileHandler.ExecutionDelay);

                                    if (this._controlFileHandler.CurrentPage != null)
                                    {
                                        AppSupport.WriteLog("WebView_SourceChanged: HandlePage");
                                        await HandlePage();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception mm)
            {
                HandleScrapingError(mm);
            }
        }

        /// <summary>
        /// For BAS only, answers an HTTP basic authentication challenge with the stored credentials
        /// when a user name is set; in every other case the response stays as WebView2 provides it.
        /// </summary>
        void CoreWebView2_BasicAuthenticationRequested(object sender, CoreWebView2BasicAuthenticationRequestedEventArgs e)
        {

            AppSupport.WriteLog(string.Format("CoreWebView2_BasicAuthenticationRequested: {0}: {1}", e.Challenge, e.Uri));

            if (AppGlobal.Settings.MibelixProgram == MibelixProgram.Bas)
            {
                if (WebViewEnvironment.Username_401 != "")
                {
                    AppSupport.WriteLog("CoreWebView2_BasicAuthenticationRequested: SetBasicAuthenticationResponse");
                    e.Response.UserName = WebViewEnvironment.Username_401;
                    e.Response.Password = WebViewEnvironment.Password_401;
                }
            }

        }

        /// <summary>
        /// Every new frame gets both frame navigation handlers; which frame is used for scraping is
        /// decided later, in Frame_NavigationStarting.
        /// </summary>
        private void CoreWebView2_FrameCreated(object sender, CoreWebView2FrameCreatedEventArgs e)
        {

            AppSupport.WriteLog(string.Format("WebView_FrameCreated: {0}", e.Frame.Name));

            e.Frame.NavigationStarting += this.Frame_NavigationStarting;
            e.Frame.NavigationCompleted += this.Frame_NavigationCompleted;
           
        }

        /// <summary>
        /// Until a frame is held, a frame navigation only selects one: on a page with HasFrame, the
        /// first frame whose URI matches FrameUrl becomes _webViewFrame, and the page is not
        /// advanced on that call. Once a frame is held, a start in any subscribed frame runs the
        /// same page-advance rules as CoreWebView2_NavigationStarting, except that the held frame
        /// is kept.
        /// </summary>
        private void Frame_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            AppSupport.WriteLog(string.Format("Frame_NavigationStarting: NavigationId={0}, IsRedirected={1}, {2}", e.NavigationId, e.IsRedirected, e.Uri));

            try
            {

                if (this._webViewFrame == null)
                {
                    if (this._controlFileHandler.CurrentPage != null && this._controlFileHandler.CurrentPage.HasFrame)
                    {
                        if (e.Uri.CheckWaitingUrl(this._controlFileHandler.CurrentPage.FrameUrl))
                        {
                            this._webViewFrame = (CoreWebView2Frame)sender;
                        }
                    }
                }
                else
                {
                    this._downloadOperation = null;

                    this.StopActionTimer();

                    if (this._navigationId != e.NavigationId)
                    {
                        this._navigationId = e.NavigationId;

                        if (IsDownloading)
                        {

                        }
                        else
                        {
                            if (this._controlFileHandler.CurrentPage != null && this._controlFileHandler.CurrentPage.HasDataIterator)
                            {
                            }
                            else
                            {
                                if (this._controlFileHandler.CurrentPage != null && this._controlFileHandler.CurrentPage.IsWaitingPage)
                                {
                                    if (e.Uri.CheckWaitingUrl(this._controlFileHandler.CurrentPage.WaitingUrl))
                                    {
                                        this._controlFileHandler.NextControlPage();
                                    }
                                }
                                else
                                {
                                    this._controlFileHandler.NextControlPage();
                                }
                            }
                        }
                    }
                    else
                    {
                        if (this._controlFileHandler.CurrentPage != null && this._controlFileHandler.CurrentPage.IsWaitingPage)
                        {
                            if (e.Uri.CheckWaitingUrl(this._controlFileHandler.CurrentPage.WaitingUrl))
                            {
                                this._controlFileHandler.NextControlPage();
                            }
                        }
                    }

                    this.UpdateControlPageInfo();

                    this.SetWebViewFormVisibility();
                    this.SetWebViewReadOnly();

                }
            }
            catch (Exception mm)
            {
                HandleScrapingError(mm);
            }


        }

        /// <summary>
        /// Acts only while a frame is held. After ExecutionDelay, a successful load runs
        /// HandlePage, which then reads the frame's HTML; a failure is reported unless a download
        /// is in progress or a download operation is stored.
        /// </summary>
        private async void Frame_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {

            AppSupport.WriteLog(string.Format("Frame_NavigationCompleted: NavigationId={0}, IsSuccess={1}, HttpStatusCode={2}", e.NavigationId, e.IsSuccess, e.HttpStatusCode));

            try
            {

                if (this._webViewFrame != null)
                {

                    await Task.Delay(this._controlFileHandler.ExecutionDelay);

                    if (e.IsSuccess)
                    {
                        if (this._controlFileHandler.CurrentPage != null)
                        {
                            AppSupport.WriteLog("Frame_NavigationCompleted: HandlePage");
                            await HandlePage();
                        }
                    }
                    else
                    {
                        if (IsDownloading || this._downloadOperation != null)
                        {

                        }
                        else
                        {
                            AppSupport.WriteLog("Frame_WebErrorOccurred: " + e.WebErrorStatus.ToString());
                            this.WebErrorOccurred?.Invoke(this, new WebErrorOccurredEventArgs { WebErrorStatus = e.WebErrorStatus.ToString() });
                        }
                    }
                }
            }
            catch (Exception mm)
            {
                HandleScrapingError(mm);
            }

           
        }

        /// <summary>
        /// Each main navigation start drops the held frame and the stored download operation and
        /// stops the action timer. A new id advances the control page unless a download runs, the
        /// page has a data iterator, or it is a waiting page whose WaitingUrl does not match the
        /// URI. A repeated id, as for a redirect, advances only a waiting page whose WaitingUrl
        /// matches.
        /// </summary>
        private void CoreWebView2_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {

            AppSupport.WriteLog(string.Format("WebView_NavigationStarting: NavigationId={0}, IsRedirected={1}, {2}", e.NavigationId, e.IsRedirected, e.Uri));

            this._downloadOperation = null;
            this._webViewFrame = null;

            this.StopActionTimer();

            if (this._navigationId != e.NavigationId)
            {
                this._navigationId = e.NavigationId;

                if (IsDownloading)
                {

                }
                else
                {
                    if (this._controlFileHandler.CurrentPage != null && this._controlFileHandler.CurrentPage.HasDataIterator)
                    {
                    }
                    else
                    {
                        if (this._controlFileHandler.CurrentPage != null && this._controlFileHandler.CurrentPage.IsWaitingPage)
                        {
                            if (e.Uri.CheckWaitingUrl(this._controlFileHandler.CurrentPage.WaitingUrl))
                            {
                                this._controlFileHandler.NextControlPage();
                            }
                        }
                        else
                        {
                            this._controlFileHandler.NextControlPage();
                        }
                    }
                }

            }
            else
            {
                if (this._controlFileHandler.CurrentPage != null && this._controlFileHandler.CurrentPage.IsWaitingPage)
                {
                    if (e.Uri.CheckWaitingUrl(this._controlFileHandler.CurrentPage.WaitingUrl))
                    {
                        this._controlFileHandler.NextControlPage();
                    }
                }
            }

            // Label, form visibility and read-only state follow whatever page is current after the
            // advance.
            this.UpdateControlPageInfo();

            this.SetWebViewFormVisibility();
            this.SetWebViewReadOnly();
        }

        /// <summary>
        /// Does nothing while a frame is held, because Frame_NavigationCompleted handles that case.
        /// A successful load on a waiting page is ignored until the main URL matches WaitingUrl,
        /// and the BAS authenticationPage is never handled here. Otherwise it waits ExecutionDelay,
        /// then runs HandlePage or reports the failure.
        /// </summary>
        private async void CoreWebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {

            try
            {

                AppSupport.WriteLog(string.Format("WebView_NavigationCompleted: NavigationId={0}, IsSuccess={1}, HttpStatusCode={2}", e.NavigationId, e.IsSuccess, e.HttpStatusCode));

                if (this._webViewFrame != null) return;

                if (e.IsSuccess)
                {
                    if (this._controlFileHandler.CurrentPage != null)
                    {
                        if (this._controlFileHandler.CurrentPage.IsWaitingPage)
                        {
                            if (!this._mibelixWebView.Source.AbsoluteUri.CheckWaitingUrl(this._controlFileHandler.CurrentPage.WaitingUrl))
                            {
                                AppSupport.WriteLog("WebView_NavigationCompleted: IsWaitingUrl=false");
                                return;
                            }
                        }
                    }
                }

                if (AppGlobal.Settings.MibelixProgram == MibelixProgram.Bas)
                {
                    if (this._controlFileHandler.CurrentPage != null && this._controlFileHandler.CurrentPage.Id == "authenticationPage")
                    {
                        AppSupport.WriteLog("WebView_NavigationCompleted: authenticationPage überspringen (BAS)");
                        return;
                    }
                }

                // The held frame is checked again after the pause, because a frame navigation
                // during the delay can set one; the frame handler then owns the page.
                await Task.Delay(this._controlFileHandler.ExecutionDelay);

                if (this._webViewFrame != null) return;

                if (e.IsSuccess)
                {
                    if (this._controlFileHandler.CurrentPage != null)
                    {
                        AppSupport.WriteLog("WebView_NavigationCompleted: HandlePage");
                        await HandlePage();
                    }
                }
                else
                {
                    if (IsDownloading || this._downloadOperation != null)
                    {

                    }
                    else
                    {
                        AppSupport.WriteLog("WebErrorOccurred: " + e.WebErrorStatus.ToString());
                        // These statuses are only logged and raise no WebErrorOccurred: Unknown
                        // and ValidAuthenticationCredentialsRequired for BAS, and Unknown for
                        // BanCo.
                        if (AppGlobal.Settings.MibelixProgram == MibelixProgram.Bas && (e.WebErrorStatus == CoreWebView2WebErrorStatus.Unknown || e.WebErrorStatus == CoreWebView2WebErrorStatus.ValidAuthenticationCredentialsRequired))
                        {
                            AppSupport.WriteLog("WebErrorOccurred: " + string.Format("Ausnahme {0}-Fehler (BAS)", e.WebErrorStatus.ToString()));
                        }
                        else if (AppGlobal.Settings.MibelixProgram == MibelixProgram.BanCo && e.WebErrorStatus == CoreWebView2WebErrorStatus.Unknown)
                        {
                            AppSupport.WriteLog("WebErrorOccurred: " + string.Format("Ausnahme {0}-Fehler (BanCo)", e.WebErrorStatus.ToString()));
                        }
                        else
                        {
                            this.WebErrorOccurred?.Invoke(this, new WebErrorOccurredEventArgs { WebErrorStatus = e.WebErrorStatus.ToString() });
                        }
                    }
                }
            }
            catch (Exception mm)
            {
                HandleScrapingError(mm);
            }
        }

        private void CoreWebView2_DOMContentLoaded(object sender, CoreWebView2DOMContentLoadedEventArgs e)
        {
        }

        /// <summary>
        /// Mutation Event ausgelöst
        /// </summary>
        private async void CoreWebView2_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {

                AppSupport.WriteLog("WebView_WebMessageReceived");

                // Any page message stops a pending action timeout, including messages that turn
                // out not to be the expected mutation callback.
                this.StopActionTimer();

                // TryGetWebMessageAsString throws when the page posted a non-string message; the
                // catch below turns that into a scraping error.
                string message = e.TryGetWebMessageAsString();
                WebMessage webMessage = WebMessage.ParseMessage(message);

                if (webMessage.Action == "mutationObserverCallback" && webMessage.Data != "")
                {
                    AppSupport.WriteLog("WebView_WebMessageReceived: {" + message + "}");
                }

                if (this._controlFileHandler.CurrentPage != null)
                {
                    if (webMessage.Action == "mutationObserverCallback")
                    {
                        // Only a mutationObserverCallback whose data equals the current page's
                        // MutationId goes on; on a waiting page, the main URL must also match
                        // WaitingUrl.
                        if (webMessage.Data == this._controlFileHandler.CurrentPage.MutationId)
                        {
                            if (this._controlFileHandler.CurrentPage.IsWaitingPage)
                            {
                                if (!this._mibelixWebView.Source.AbsoluteUri.CheckWaitingUrl(this._controlFileHandler.CurrentPage.WaitingUrl))
                                {
                                    AppSupport.WriteLog("WebView_WebMessageReceived: IsWaitingUrl=false");
                                    AppSupport.WriteLog("WebView_WebMessageReceived: " + this._mibelixWebView.Source.AbsoluteUri);
                                    return;
                                }
                            }

                            // A page with a data iterator stays current, so HandlePage checks it
                            // again with the raised iterator counter; any other page advances
                            // first.
                            if (!this._controlFileHandler.CurrentPage.HasDataIterator)
                            {
                                this._controlFileHandler.NextControlPage();
                            }

                            this.SetWebViewFormVisibility();
                            this.SetWebViewReadOnly();

                            await Task.Delay(this._controlFileHandler.ExecutionDelay);

                            if (this._controlFileHandler.CurrentPage != null)
                            {
                                AppSupport.WriteLog("WebView_WebMessageReceived: HandlePage");
                                await HandlePage();
                            }
                        }
                    }
                }
            }
            catch (Exception mm)
            {
                HandleScrapingError(mm);
            }
        }

        private void CoreWebView2_WebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            AppSupport.WriteDebugLog(string.Format("WebView_WebResourceRequested: {0}: {1}", e.ResourceContext, e.Request.Uri));
        }

        private void CoreWebView2_WebResourceResponseReceived(object sender, CoreWebView2WebResourceResponseReceivedEventArgs e)
        {
            AppSupport.WriteDebugLog(string.Format("WebView_WebResourceResponseReceived: {0}: {1}", e.Request.Uri, e.Response.StatusCode));
        }

        private void CoreWebView2_DownloadStarting(object sender, CoreWebView2DownloadStartingEventArgs e)
        {
            if (disposed) return;

            // The file is saved to ResultFilePath instead of the default download location. The
            // operation is kept so that a failed navigation during the download is not reported;
            // its own events read the operation that raised them.
            this._downloadOperation = e.DownloadOperation;
            e.ResultFilePath = AppGlobal.Settings.ResultFilePath;

            AppSupport.WriteLog("WebView_DownloadStarting: downloadOperation.Uri: " + this._downloadOperation.Uri);
            AppSupport.WriteLog("WebView_DownloadStarting: downloadOperation.ResultFilePath: " + this._downloadOperation.ResultFilePath);

            this._downloadOperation.BytesReceivedChanged += DownloadOperation_BytesReceivedChanged;
            this._downloadOperation.StateChanged += DownloadOperation_StateChanged;
        }

        private void DownloadOperation_BytesReceivedChanged(object sender, object e)
        {
            AppSupport.WriteLog("WebView_DownloadOperation_BytesReceivedChanged: downloadOperation.BytesReceived: " + ((CoreWebView2DownloadOperation)sender).BytesReceived.ToString());
        }

        /// <summary>
        /// Treats Completed and Interrupted the same way: it raises DownloadCompleted, clears
        /// IsDownloading and, unless the route is completed, advances to the next control page and
        /// handles it directly. Other states are only logged.
        /// </summary>
        private async void DownloadOperation_StateChanged(object sender, object e)
        {
            CoreWebView2DownloadOperation downloadOperation = (CoreWebView2DownloadOperation)sender;

            AppSupport.WriteLog("WebView_DownloadOperation_StateChanged: downloadOperation.State: " + downloadOperation.State.ToString());

            if (downloadOperation.State == CoreWebView2DownloadState.Interrupted)
            {
                AppSupport.WriteLog("WebView_DownloadOperation_StateChanged: downloadOperation.InterruptReason: " + downloadOperation.InterruptReason.ToString());
            }

            if (downloadOperation.State == CoreWebView2DownloadState.Completed ||
                downloadOperation.State == CoreWebView2DownloadState.Interrupted)
            {

                DownloadCompletedEventArgs args = new DownloadCompletedEventArgs()
                {
                    Url = downloadOperation.Uri,
                    ResultFilePath = downloadOperation.ResultFilePath,
                    BytesReceived = downloadOperation.BytesReceived
                };
                if (downloadOperation.State == CoreWebView2DownloadState.Interrupted)
                {
                    args.InterruptReason = downloadOperation.InterruptReason.ToString();
                }
                this.DownloadCompleted?.Invoke(this, args);

                this.IsDownloading = false;

                if (!this._controlFileHandler.CurrentRouteCompleted)
                {
                    this._controlFileHandler.NextControlPage();

                    if (this._controlFileHandler.CurrentPage != null)
                    {
                        await this.HandlePage();
                    }
                }
            }

        }

        /// <summary>
        /// The web view form is shown when the setting asks for it or the current page is marked
        /// Visible; either one is enough.
        /// </summary>
        private void SetWebViewFormVisibility()
        {
            if (AppGlobal.Settings.IsWebViewFormVisible || (this._controlFileHandler.CurrentPage != null && this._controlFileHandler.CurrentPage.Visible))
            {
                this._mibelixWebView.Form?.Show();
            }
            else
            {
                this._mibelixWebView.Form?.Hide();
            }
        }

        /// <summary>
        /// Read-only needs both the setting and the page's ReadOnly flag; with no current page the
        /// view stays editable.
        /// </summary>
        private void SetWebViewReadOnly()
        {
            if (AppGlobal.Settings.IsWebViewReadOnly && (this._controlFileHandler.CurrentPage != null && this._controlFileHandler.CurrentPage.ReadOnly))
            {
                this._webScrapingUserControl?.SetWebViewReadOnly(true);
            }
            else
            {
                this._webScrapingUserControl?.SetWebViewReadOnly(false);
            }
        }

        /// <summary>
        /// Both overloads write the error log and raise ScrapingErrorOccurred; this one passes
        /// ex.ToString(), so the stack trace goes along with the message.
        /// </summary>
        private void HandleScrapingError(Exception ex)
        {
            HandleScrapingError(ex.ToString());
        }

        private void HandleScrapingError(string error)
        {
            AppSupport.WriteErrorLog("ScrapingErrorOccurred: " + error);

            this.ScrapingErrorOccurred?.Invoke(this, new ScrapingErrorOccurredEventArgs() { Error = error });
        }

        #endregion

        #region Form

        private void SetForm()
        {
            this._form.Load += this.form_Load;
        }

        /// <summary>
        /// Shows the debug panel only in one-step mode and puts a waiting text in the info label
        /// until the first page is handled.
        /// </summary>
        void form_Load(object sender, EventArgs e)
        {
            this.ShowDebugInfoPanel(AppGlobal.Settings.IsOneStepExecution);

            this.UpdateControlFileInfo("Bitte warten Sie ...");
        }

        #endregion

        #region WebScrapingControls

        /// <summary>
        /// Searches the whole control tree of the form by control name. With a
        /// WebScrapingUserControl, the parts come from its fields and the progress bar is
        /// initialised; without it, each control is looked up on the form by name, and the casts
        /// require any found control to have the expected type.
        /// </summary>
        private void SetWebScrapingControls()
        {
            this._webScrapingUserControl = this._form.Controls.Find("webScrapingUserControl", true).FirstOrDefault() as WebScrapingUserControl;

            if (this._webScrapingUserControl != null)
            {
                this._mibelixWebView = this._webScrapingUserControl.mibelixWebView;
                this._pnlDebugInfo = this._webScrapingUserControl.pnlDebugInfo;
                this._btnNextControlElement = this._webScrapingUserControl.btnNextControlElement;
                this._lblControlPageInfo = this._webScrapingUserControl.lblControlPageInfo;

                // The range runs from 0 to the route's page count; a route with 5 pages gives 0 to
                // 5.
                this._webScrapingUserControl.InitProgressBar(0, this._controlFileHandler.CurrentRoute.Pages.Count);
            }
            else
            {
                this._mibelixWebView = (MibelixWebView)this._form.Controls.Find("mibelixWebView", true).FirstOrDefault();
                this._pnlDebugInfo = (Panel)this._form.Controls.Find("pnlDebugInfo", true).FirstOrDefault();
                this._btnNextControlElement = (Button)this._form.Controls.Find("btnNextControlElement", true).FirstOrDefault();
                this._lblControlPageInfo = (Label)this._form.Controls.Find("lblControlPageInfo", true).FirstOrDefault();
            }

            if (this._btnNextControlElement != null)
            {
                this._btnNextControlElement.Click += this.btnNextControlElement_Click;
            }

        }

        private async void btnNextControlElement_Click(object sender, EventArgs e)
        {
            AppSupport.WriteLog("NextElementButtonClicked");

            // In one-step mode, each click handles the next element of the current page. The start
            // value -1 makes the first click pick element 0; after the last element, clicks select
            // nothing. Without a current page, a click does nothing.
            if (this._controlFileHandler.CurrentPage == null) return;

            // Example with three elements: when _element is the second, index 1 becomes 2 and the
            // third runs; when _element is the third, index 2 is not below 2 and nothing is
            // selected.
            int elementIndex = -1;
            if (this._element != null)
            {
                elementIndex = this._controlFileHandler.CurrentPage.Elements.IndexOf(this._element);
            }

            if (elementIndex < this._controlFileHandler.CurrentPage.Elements.Count - 1)
            {
                elementIndex++;
                this._element = this._controlFileHandler.CurrentPage.Elements[elementIndex];
                await this.SelectPageElementAsync(this._element);
            }

            this._controlFileHandler.HasNextControlPage();
        }

        #endregion

        #region ControlFileHandler

        private void SetControlFileHandler()
        {
            this._controlFileHandler.NextControlPageLoaded += (s, e) =>
            {
                // A page that declares a frame keeps the held frame, so consecutive frame pages go
                // on using it.
                if (this._controlFileHandler.CurrentPage.HasFrame == false)
                {
                    this._webViewFrame = null;
                }
            };
        }

        #endregion

        #region HtmlParser

        /// <summary>
        /// Es wird der HTML-Code erstellt, der einer Webseite entspricht.
        /// Der HTML-Code ist im Objekt "HtmlAgilityPack.HtmlDocument" gespeichert.
        /// </summary>
        private void InitHtmlDocument()
        {
            // HtmlSource holds whatever SetPageHtmlSourceAsync last read, from the held frame or
            // the main document; the document is rebuilt from scratch on each call.
            this._htmlDoc = new HtmlDocument();
            this._htmlDoc.LoadHtml(this._mibelixWebView.HtmlSource);
        }

        #endregion

        #region ScrapingHandling

        /// <summary>
        /// Handles the current page once its HTML can be read, and returns at once when the view is
        /// disposed or no page is left. If IsControlPage confirms the page, a mutation observer
        /// starts when a MutationId is set, and outside one-step mode every element's actions run.
        /// Otherwise a waiting page is left for a later event, an optional page is skipped by a
        /// recursive call, and any other page raises ScrapingErrorOccurred.
        /// </summary>
        public async Task HandlePage()
        {
            if (this._mibelixWebView.IsDisposed) return;

            AppSupport.WriteLog("HandlePage: " + this._mibelixWebView.Source.AbsoluteUri);

            // Clearing the element keeps the info label at the page name until an element is
            // selected.
            this._element = null;

            if (this._controlFileHandler.CurrentPage == null) return;

            if (this._webViewFrame != null)
            {
                await this._mibelixWebView.SetPageHtmlSourceAsync(this._webViewFrame);
            }
            else
            {
                await this._mibelixWebView.SetPageHtmlSourceAsync();
            }
            // This first read feeds the label and the empty-page check; IsControlPage reads the
            // HTML again on each attempt.
            AppSupport.WriteDebugLog(this._mibelixWebView.HtmlSource);
            
            this.UpdateControlPageInfo();

            this.InitHtmlDocument();

            // Only one empty optional page is passed over here. A following page with no elements
            // goes to IsControlPage, which accepts it as soon as the URL matches, because no
            // element can fail.
            if (this._controlFileHandler.CurrentPage.Elements.Count == 0 && this._controlFileHandler.CurrentPage.Optional)
            {
                AppSupport.WriteLog("HandlePage: leere optionale Seite");

                this._controlFileHandler.NextControlPage();
                if (this._controlFileHandler.CurrentPage == null) return;
            }


            if (await this.IsControlPage())
            {
                if (this._controlFileHandler.CurrentPage.MutationId != "")
                {
                    await this.StartMutationObserverAsync();
                }

                // In one-step mode the elements run one per click of the next-element button
                // instead.
                if (AppGlobal.Settings.IsOneStepExecution)
                {
                }
                else
                {
                    if (this._mibelixWebView.CoreWebView2 != null)
                    {
                        await this.SelectPageElementsAsync();
                    }
                }
            }
            else
            {
                // A waiting page is neither skipped nor reported; a later source change,
                // navigation or mutation message moves the flow on.
                if (this._controlFileHandler.CurrentPage.IsWaitingPage)
                {
                }
                else if (this._controlFileHandler.CurrentPage.Optional)
                {
                    AppSupport.WriteLog("Es wird versucht eine optionale Seite zu überspringen.");
                    this._controlFileHandler.NextControlPage();
                    // Each skipped optional page adds one nesting level; the chain ends at a
                    // recognised page, at a page that is neither waiting nor optional, or when no
                    // page is left.
                    await this.HandlePage();
                }
                else
                {
                    // Raised directly, so unlike HandleScrapingError it writes no error log entry.
                    this.ScrapingErrorOccurred?.Invoke(this, new ScrapingErrorOccurredEventArgs() { Error = "Es konnten nicht alle HTML-Elemente gefunden werden." });
                }
            }

        }

        /// <summary>
        /// Liegt die Url des Quelltextes im Bereich der zu bearbeitenden Url?
        /// </summary>
        private bool IsSourceUrl()
        {
            // Substring match on the full URI: a page Url of "/start" matches any current address
            // that contains "/start", wherever it occurs, query included.
            return this._mibelixWebView.Source.AbsoluteUri.Contains(this._controlFileHandler.CurrentPage.Url);
        }

        /// <summary>
        /// Sind die HTML-Elemente enthalten, die einer Webseite entsprechen?
        /// Es werden die HTML-Elemente geprüft, die in der Control-Datei angegeben wurden.
        /// </summary>
        private async Task<bool> IsControlPage()
        {

            // Confirms the page in two steps: the URL must contain the page's Url, and then every
            // non-optional element must match a node in freshly read HTML.
            bool isControlPage = true;

            if (!this.IsSourceUrl())
            {
                isControlPage = false;
                AppSupport.WriteLog(string.Format("URL stimmt nicht überein: {0}", this._controlFileHandler.CurrentPage.Url));
                return isControlPage;
            }

            // The counter is raised before the first check. For example, three consecutive checks
            // of the same data-iterator page use the values 2, 3 and 4. HasDataIterator is set
            // back to false below when the iterator element is not found.
            if (this._controlFileHandler.CurrentPage.Elements.Any(x => x.IsDataIterator == true))
            {
                this._dataIteratorPage++;
                this._controlFileHandler.CurrentPage.HasDataIterator = true;
            }
            else
            {
                this._dataIteratorPage = 1;
            }

            // Up to 10 attempts, each rereading the HTML, with a 500 ms pause after a failed
            // attempt. An optional page gives up after the third failure, about 1 s of waiting;
            // any other page can wait about 5 s, since the tenth failure is also followed by a
            // pause.
            for (int retryCounter = 1; retryCounter <= 10; retryCounter++)
            {
                AppSupport.WriteLog("retryCounter: " + retryCounter.ToString());

                if (this._webViewFrame != null)
                {
                    await this._mibelixWebView.SetPageHtmlSourceAsync(this._webViewFrame);
                }
                else
                {
                    await this._mibelixWebView.SetPageHtmlSourceAsync();
                }

                this.InitHtmlDocument();

                // Reset for each attempt, so that a success on a later attempt is not spoiled by
                // an earlier failure.
                isControlPage = true;

                for (int i = 0; i < this._controlFileHandler.CurrentPage.Elements.Count; i++)
                {
                    ControlElement element = this._controlFileHandler.CurrentPage.Elements[i];

                    IEnumerable<HtmlNode> nodes = this._htmlDoc.DocumentNode.Descendants(element.Name);

                    bool checkElement = false;
                    foreach (HtmlNode node in nodes)
                    {
                        checkElement = this.IsControlElement(node, element);
                        if (checkElement == true)
                        {
                            AppSupport.WriteLog("Element gefunden: " + element.Description);
                            break;
                        }
                    }

                    // Wenn ein Element nicht gefunden wird, ist es keine ControlPage!!
                    if (!checkElement)
                    {
                        // A missing optional element is only logged and does not fail the page.
                        if (element.Optional)
                        {
                            AppSupport.WriteLog(string.Format("Ein optionales HTML-Element '{0}' wurde nicht gefunden.", element.Description));
                        }
                        else
                        {
                            isControlPage = false;
                            AppSupport.WriteLog(string.Format("HTML-Element '{0}' wurde nicht gefunden.", element.Description));
                        }
                        if (element.IsDataIterator)
                        {
                            this._controlFileHandler.CurrentPage.HasDataIterator = false;
                        }
                    }
                }

                if (isControlPage)
                {
                    break;
                }
                else
                {
                    if (retryCounter == 3 && this._controlFileHandler.CurrentPage.Optional)
                    {
                        break;
                    }
                    await Task.Delay(500);
                }
            }

            if (!isControlPage)
            {
                AppSupport.WriteLog("Es konnten nicht alle HTML-Elemente gefunden werden.");
            }
            return isControlPage;
        }

        /// <summary>
        /// Die Elemente im ControlPage-Element werden mit Hilfe des XPath-Ausdrucks
        /// auf einer Webseite selektiert.
        /// </summary>
        private async Task SelectPageElementsAsync()
        {
            // Runs the elements in list order, and each element's actions finish before the next
            // element starts; _element is set first, so the info label names it.
            if (this._mibelixWebView.IsDisposed) return;

            // The input delay is sent to the page once per page, before any element is touched.
            await this.SetInputDelayAsync();

            for (int i = 0; i < this._controlFileHandler.CurrentPage.Elements.Count; i++)
            {
                this._element = this._controlFileHandler.CurrentPage.Elements[i];
                await this.SelectPageElementAsync(this._element);
            }

            this._controlFileHandler.HasNextControlPage();
        }

        /// <summary>
        /// Acts on the first node of the element's tag name that IsControlElement accepts, taken
        /// from the snapshot of the last HTML read; if no node matches, the element's actions are
        /// skipped without an error.
        /// </summary>
        private async Task SelectPageElementAsync(ControlElement element)
        {
            if (this._mibelixWebView.IsDisposed) return;

            this.UpdateControlPageInfo();

            IEnumerable<HtmlNode> nodes = this._htmlDoc.DocumentNode.Descendants(element.Name);
            foreach (HtmlNode node in nodes)
            {
                bool checkElement = this.IsControlElement(node, element);
                if (checkElement)
                {
                    // Actions run in their listed order, each one awaited before the next.
                    foreach (ControlAction action in element.Actions)
                    {
                        await this.SelectElementAction(node, element, action);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Waits InputDelay before every action and checks disposal again after the wait. Empty
        /// only logs; Link navigates; Data parses the node; Download and DownloadUrl run a script
        /// and set IsDownloading; NextPage advances and handles the next page itself; every other
        /// type runs the script from CreateScript when it is not empty.
        /// </summary>
        private async Task SelectElementAction(HtmlNode node, ControlElement element, ControlAction action)
        {
            if (this._mibelixWebView.IsDisposed) return;

            AppSupport.WriteDebugLog("SelectElementAction: " + string.Format("Element: '{0}', Aktion: '{1}'.", node.OuterHtml, action.Type.ToString().ToLower()));

            await Task.Delay(AppGlobal.Settings.InputDelay);

            if (this._mibelixWebView.IsDisposed) return;

            if (action.Type == ActionType.Empty)
            {
                AppSupport.WriteLog("Element: " + element.Description + ", Empty-Aktion");
            }
            else if (action.Type == ActionType.Link)
            {

                // If the view already shows the target URL, it is reloaded; otherwise Source is
                // set. In both cases the navigation handlers take over from there.
                if (this._mibelixWebView.Source.AbsoluteUri == action.Value)
                {
                    this._mibelixWebView.Reload();
                }
                else
                {
                    this._mibelixWebView.Source = new Uri(action.Value);
                }
            }
            else if (action.Type == ActionType.Data)
            {
                this.ParseHtmlData(node.OuterHtml, action.DataType, element.IsDataIterator);
            }
            else if (action.Type == ActionType.Download)
            {
                string script = this.CreateScript(node, element, action);
                await this._mibelixWebView.ExecuteScriptAsync(this._webViewFrame, script);

                // Set only after the script has run; from then on, navigation starts leave the
                // control page unchanged until the download ends.
                this.IsDownloading = true;
            }
            else if (action.Type == ActionType.DownloadUrl)
            {
                string script = this.CreateScript(node, element, action);
                await this._mibelixWebView.ExecuteScriptAsync(this._webViewFrame, script);

                this.IsDownloading = true;
            }
            else if (action.Type == ActionType.NextPage)
            {
                // NextPage waits for no navigation: the page is advanced here and HandlePage is
                // awaited inside this action, so the element's remaining actions run only after
                // that nested handling ends.
                this.StopActionTimer();

                this._controlFileHandler.NextControlPage();

                this.SetWebViewFormVisibility();
                this.SetWebViewReadOnly();

                await Task.Delay(this._controlFileHandler.ExecutionDelay);

                await this.HandlePage();
            }
            else
            {
                string script = this.CreateScript(node, element, action);
                if (script != "")
                {
                    await this._mibelixWebView.ExecuteScriptAsync(this._webViewFrame, script);
                }
            }

            // Only Click and Download start the timeout; a navigation start or a page message
            // stops it before it fires.
            if (action.Type == ActionType.Click || action.Type == ActionType.Download)
            {
                this.StartActionTimer();
            }
        }

        /// <summary>
        /// Builds the script for one action. Input with an empty Value, Input on a tag name without
        /// a branch, or an action type without a case yields an empty string.
        /// </summary>
        private string CreateScript(HtmlNode node, ControlElement element, ControlAction action)
        {

            StringBuilder sb = new StringBuilder();
            switch (action.Type)
            {
                case ActionType.Empty:
                    sb.Append(ScriptManager.GetScript_SetEmptyAction());
                    break;
                case ActionType.Input:
                    if (action.Value == "")
                    {
                        break;
                    }
                    // The tag-name checks are separate ifs; a tag name matches at most one of
                    // them.
                    if (element.Name == "input")
                    {
                        // The checkbox test reads the type attribute from the control file, not
                        // from the page node; a checkbox gets Value as a boolean, any other input
                        // gets it as text.
                        if (element.Attributes.Type?.Value == "checkbox")
                        {
                            sb.Append(ScriptManager.GetScript_SetCheckBoxValue(node.XPath, action.ValueAsBoolean));
                        }
                        else
                        {
                            sb.Append(ScriptManager.GetScript_SetInputValue(node.XPath, action.Value));
                        }
                    }
                    if (element.Name == "select")
                    {
                        sb.Append(ScriptManager.GetScript_SetSelectValue(node.XPath, action.PropertyName, action.Value, action.Pattern));
                    }
                    if (element.Name == "textarea")
                    {
                        sb.Append(ScriptManager.GetScript_SetInputValue(node.XPath, action.Value));
                    }
                    // For a label, the value goes to the element its "for" attribute names, found
                    // by id in the parsed snapshot; without that attribute or without such an id,
                    // nothing is added.
                    if (element.Name == "label")
                    {
                        string value = node.GetAttributeValue("for", "");
                        if (value != "")
                        {
                            HtmlNode ownerNode = node.OwnerDocument.GetElementbyId(value);
                            if (ownerNode != null)
                            {
                                sb.Append(ScriptManager.GetScript_SetInputValue(ownerNode.XPath, action.Value));
                            }
                        }
                    }
                    break;
                case ActionType.Click:
                    sb.Append(ScriptManager.GetScript_SetClick(node.XPath));
                    break;
                case ActionType.Download:
                    sb.Append(ScriptManager.GetScript_SetClick(node.XPath));
                    break;
                case ActionType.DownloadUrl:
                    sb.Append(ScriptManager.GetScript_NavigateFromLinkUrl(node.XPath));
                    break;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Parses the node's outer HTML with HtmlParser and raises ResultDataParsed only if a
        /// handler is attached; the current route mapping is serialised to JSON with
        /// Newtonsoft.Json on each call.
        /// </summary>
        private void ParseHtmlData(string htmlSource, ResultDataType dataType, bool isDataIterator)
        {

            HtmlParser parser = new HtmlParser();

            HtmlResult result = parser.ParseResult(htmlSource, dataType);

            if (this.ResultDataParsed != null)
            {
                this.ResultDataParsed.Invoke(this, new ResultDataParsedEventArgs()
                {
                    ResultDataType = dataType,
                    Data = result.Data,
                    Header = result.Header,
                    Mapping = JsonConvert.SerializeObject(this._controlFileHandler.CurrentRouteMapping)
                });
            }
        }

        /// <summary>
        /// Im Quelltext einer Webseite gibt es Textbereiche, die später geladen werden, bsp. Flugbeschreibung.
        /// Der Mutation Observer wird eingesetzt, um diese Textbereiche später auswerten zu können.
        /// Sobald der Textbereich in den DOM-Baum eingefügt wird, löst der Mutation Observer das Ereignis
        /// mutationObserverCallback aus.
        /// </summary>
        private async Task StartMutationObserverAsync()
        {
            // This overload gets no frame argument, unlike the element scripts; the observer's
            // callback comes back as a web message carrying the MutationId and is handled in
            // CoreWebView2_WebMessageReceived.
            string script = ScriptManager.GetScript_StartMutationObserver(this._controlFileHandler.CurrentPage.MutationId);
            await this._mibelixWebView.ExecuteScriptAsync(script);
            AppSupport.WriteLog("StartMutationObserverAsync: " + this._controlFileHandler.CurrentPage.MutationId);
        }


        private async Task SetNonePointerModeAsync()
        {
            string script = ScriptManager.GetScript_SetNonePointerMode();
            await this._mibelixWebView.ExecuteScriptAsync(script);
        }

        private async Task SetInputDelayAsync()
        {
            string script = ScriptManager.GetScript_SetInputDelay(AppGlobal.Settings.InputDelay);
            await this._mibelixWebView.ExecuteScriptAsync(script);
        }

        /// <summary>
        /// Liegt ein HTML-Element in der Webseite vor, das dem HTML-Element in 
        /// der ControlPage entspricht?
        /// </summary>
        private bool IsControlElement(HtmlNode node, ControlElement element)
        {
            // Tries four tests in order and stops at the first success: equal id, all other
            // attributes equal, inner text, and XPath.
            bool isEqual = false;

            if (node.IsAttributeEqual("id", element.Attributes.Id))
            {
                isEqual = true;
            }

            // id and type are skipped, and every other attribute must match; one mismatch ends
            // this test with false, and if id and type are the only attributes it stays false.
            // Example: control attributes id "a" and class "btn" match a node with id "b" and
            // class "btn".
            if (!isEqual)
            {
                foreach (KeyValuePair<string, ControlAttribute> attribute in element.Attributes)
                {
                    if (attribute.Key == "id")
                    {
                        continue;
                    }

                    if (attribute.Key == "type")
                    {
                        continue;
                    }

                    if (node.IsAttributeEqual(attribute.Key, attribute.Value))
                    {
                        isEqual = true;
                        continue;
                    }
                    else
                    {
                        isEqual = false;
                        break;
                    }
                }
            }

            if (!isEqual)
            {
                if (!string.IsNullOrEmpty(node.InnerText) && !string.IsNullOrEmpty(element.InnerText))
                {
                    string source = element.InnerText;
                    string value = node.InnerText;

                    // Spaces and "&nbsp;" entities are removed only when the control text or the
                    // page text starts with "DE", and only from the page text. For example, page
                    // text "DE12 3456" becomes "DE123456", so the control file must hold such
                    // values without spaces.
                    if (!(string.IsNullOrEmpty(source) || !source.StartsWith("DE")) ||
                        !(string.IsNullOrEmpty(value) || !value.StartsWith("DE")))
                    {
                        value = value.Replace("&nbsp;","");
                        value = value.Replace(" ", "");
                    }

                    // With a data iterator, the control text is a format string filled with the
                    // counter and must equal the page text exactly. Example: "Seite {0}" with
                    // counter 3 becomes "Seite 3". A control text without "{" uses the regex test.
                    if (element.IsDataIterator && source.Contains("{"))
                    {
                        source = string.Format(source, this._dataIteratorPage);
                        if (value == source)
                        {
                            isEqual = true;
                        }
                    }
                    else
                    {
                        // IsValueEqual gets the page text first, so the control text serves as the
                        // regex pattern.
                        if (this.IsValueEqual(value, source))
                        {
                            isEqual = true;
                        }
                    }
                }
            }

            if (!isEqual)
            {
                // The XPath comparison is the last test and is reached only when id, attributes
                // and text all failed.
                if (node.IsXPathEqual(element.XPath))
                {
                    isEqual = true;
                }
            }

            return isEqual;
        }

        /// <summary>
        /// A regex search, not a whole-string comparison. The pattern "Weiter" matches "Weiter zur
        /// Kasse", and "Summe (EUR)" matches "Summe EUR" because the parentheses form a group. An
        /// invalid pattern makes Regex.Match throw ArgumentException.
        /// </summary>
        private bool IsValueEqual(string source, string value)
        {
            Match match = Regex.Match(source, value);
            return match.Success;
        }

        #endregion

        #region Debug/Info-Controls

        /// <summary>
        /// In one-step mode the debug panel is shown and the web view is disabled for mouse and
        /// keyboard input; otherwise the panel is hidden and the view enabled.
        /// </summary>
        private void ShowDebugInfoPanel(bool show)
        {
            if (this._pnlDebugInfo != null)
            {
                this._pnlDebugInfo.Visible = show;
            }

            this._mibelixWebView.Enabled = !show;
        }

        /// <summary>
        /// Example: page "login" with element "Benutzername" gives "Seite 'login'; Element
        /// 'Benutzername'"; with neither, the label is emptied.
        /// </summary>
        private void UpdateControlPageInfo()
        {
            StringBuilder sb = new StringBuilder();

            if (this._controlFileHandler.CurrentPage != null)
            {
                sb.AppendFormat("Seite '{0}'", this._controlFileHandler.CurrentPage.Id);
            }

            if (this._element != null)
            {
                if (sb.Length > 0)
                {
                    sb.Append("; ");
                }
                sb.AppendFormat("Element '{0}'", this._element.Description);
            }

            this.UpdateControlFileInfo(sb.ToString());
        }

        /// <summary>
        /// Public, so the host can write its own text; without the label nothing happens.
        /// </summary>
        public void UpdateControlFileInfo(string info)
        {
            if (this._lblControlPageInfo != null)
            {
                this._lblControlPageInfo.Text = info;
            }
        }

        /// <summary>
        /// Progress is shown only when the form contains the WebScrapingUserControl.
        /// </summary>
        public void UpdateProgressInfo(int progressValue, string info)
        {
            if (this._webScrapingUserControl != null)
            {
                this._webScrapingUserControl.UpdateProgress(progressValue, info);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Only sets the start URL; everything after it follows from the navigation events, so
        /// pages are handled only once the browser handlers are wired.
        /// </summary>
        public void StartScraping()
        {
            AppSupport.WriteLog("StartScraping: ControlRoute: " + this._controlFileHandler.ControlRoute);
            AppSupport.WriteLog("StartScraping: ExecutionDelay: " + AppGlobal.Settings.ExecutionDelay.ToString());
            AppSupport.WriteLog("StartScraping: InputDelay: " + AppGlobal.Settings.InputDelay.ToString());

            this._mibelixWebView.Source = new Uri(this._controlFileHandler.CurrentRoute.StartUrl);
        }

        /// <summary>
        /// Schließt des Form
        /// </summary>
        public void CloseForm()
        {
            // Closes only a WebScrapingForm whose web view has a CoreWebView2; in any other case
            // the call does nothing.
            if (this._form != null && this._mibelixWebView != null && this._mibelixWebView.CoreWebView2 != null)
            {
                if (this._form is WebScrapingForm)
                {
                    ((WebScrapingForm)this._form).CloseForm();
                }
            }
        }

        public void HideForm()
        {
            // Same conditions as CloseForm, but the form is only hidden.
            if (this._form != null && this._mibelixWebView != null && this._mibelixWebView.CoreWebView2 != null)
            {
                if (this._form is WebScrapingForm)
                {
                    this._form.Hide();
                }
            }
        }

        /// <summary>
        /// Runs the same node matching as the scraping flow against a separately parsed HTML
        /// string, leaves _htmlDoc untouched, and stops at the first accepted node. A data-iterator
        /// element is compared using the current counter value.
        /// </summary>
        public void CheckControlElement(string htmlSource, ControlElement element)
        {

            HtmlDocument htmlDoc = new HtmlDocument();
            htmlDoc.LoadHtml(htmlSource);

            IEnumerable<HtmlNode> nodes = htmlDoc.DocumentNode.Descendants(element.Name);
            
            foreach (HtmlNode node in nodes)
            {
                bool checkElement = this.IsControlElement(node, element);
                if (checkElement == true)
                {
                    break;
                }
            }
        }

        #endregion

        #region ActionTimer

        private void StartActionTimer()
        {
            AppSupport.WriteDebugLog("StartActionTimer");

            // No timeout starts in one-step mode, after the view is disposed, or before
            // initialisation has created the timer.
            if (AppGlobal.Settings.IsOneStepExecution)
            {
                return;
            }

            if (this._mibelixWebView.IsDisposed) return;

            if (this._actionTimer != null)
            {
                this._actionTimer.Start();
            }
        }

        private void StopActionTimer()
        {
            AppSupport.WriteDebugLog("StopActionTimer");
            if (this._actionTimer != null)
            {
                // Setting Enabled to false has the same effect as Stop; a later Start runs the
                // full interval again.
                this._actionTimer.Enabled = false;
            }
        }

        /// <summary>
        /// Nach jedem Typ=Click- bzw. Typ=Download-Element wird ein Timer gestartet, der abgebrochen wird,
        /// wenn eine neue Navigation beginnt oder eine Nachricht der Webseite eingeht.
        /// Wird kein neues Frame geladen, z.B. Rückgabeangebote, Sitzplatzdetails,
        /// dann wird das Ereignis "ActionTimeoutTriggered" nach einigen Sekunden ausgelöst.
        /// Das Ereignis startet dann das Scraping von der jeweiligen Seite mit dem nächsten Element.
        /// </summary>
        private void InitActionTimer()
        {
            // The interval is ActionTimeout in milliseconds, and this Windows Forms timer ticks on
            // the UI thread. Stopping inside the tick means each Start yields at most one
            // ActionTimeoutTriggered.
            this._actionTimer = new System.Windows.Forms.Timer();
            this._actionTimer.Interval = AppGlobal.Settings.ActionTimeout;
            this._actionTimer.Tick += (s, e) =>
            {
                this._actionTimer.Stop();
                this.ActionTimeoutTriggered?.Invoke(this, new EventArgs());
            };
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose(true) stops the timer and disposes the web view; the finalizer path only sets
        /// the flag. A second call returns at once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {

            if (this.disposed) return;

            if (disposing)
            {
                this.StopActionTimer();

                // After this, the IsDisposed checks in HandlePage and the action methods make any
                // pending work return early.
                this._mibelixWebView.Dispose();
            }

            this.disposed = true;
        }

        #endregion

    }

}
