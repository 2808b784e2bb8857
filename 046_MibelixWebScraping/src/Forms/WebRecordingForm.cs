/*
 * Hosts a WebView2 browser in a WinForms window, records the user's clicks, inputs and downloads
 * as an XML control file, and logs navigations, web messages and HTML sources along the way. The
 * constructor starts WebView initialization, and only the initialization-completed handler wires
 * the CoreWebView2 events and loads the scraping script. Recording begins from the start button,
 * or from Load for BanCo and Bas. It creates a fresh control file with one route and then
 * navigates to the start URL. Each completed main or named-frame navigation adds a page and
 * injects the event-listener script. Web messages from that script add elements to the page added
 * last or to the sending frame's page. Ending the recording serializes the control file to
 * "<recordingId>.xml" in the recording path.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Mibelix.WebScraping;
using Mibelix.WebScraping.Scraping;
using Mibelix.WebScraping.Web;
using Mibelix.WebScraping.Properties;
using Mibelix.WebScraping.App;
using Mibelix.WebScraping.ControlFile;

namespace Mibelix.WebScraping.Forms
{
	internal class WebRecordingForm : Form
	{
		#region Fields

		private Panel panel1;
		private Panel pnlRecordingControl;
		private Label label1;
		private TextBox tbStartUrl;
		private Button btnStartRecording;
		private Button btnSelectResult;
		private Button btnEndRecording;
		private Label lblWebRecordingLogPath;
		private Label label2;
		private Button btnSavePage;
		private MibelixWebView mibelixWebView;
		private Panel pnlRecordingControlBas;
		private Button btnSavePage2;
		private Button btnEndRecording2;
		private Button btnSaveScreenshot;

		private string _startUrl = "";
		private string _recordingPath = "";
		/// <summary>
		/// Set on each main NavigationStarting and used in page ids ("page" + id, e.g. navigation 3
		/// gives "page3") and in screenshot file names.
		/// </summary>
		private ulong _navigationId = 0; // erste navigationId ist null
		private string _recordingId = "";
		/// <summary>
		/// Holds only the latest download, so the StateChanged handler reports the state of that
		/// one even if an earlier download raises the event.
		/// </summary>
		private CoreWebView2DownloadOperation _downloadOperation = null;
		/// <summary>
		/// Replacement rules passed to AppSupport.DoHtmlReplacements for logged messages, logged
		/// HTML sources and each element's HtmlData.
		/// </summary>
		private List<CodeReplacement> _replacements = null;
		/// <summary>
		/// The control file being built. CreateControlFile replaces it on each start, and
		/// SaveControlFile writes it.
		/// </summary>
		private ControlFile.ControlFile _controlFile = null;
		private ControlRoute _controlRoute = null;
		/// <summary>
		/// The page that receives main-document elements. It is reassigned by every
		/// AddControlFilePage call, so elements land on the page added last.
		/// </summary>
		private ControlPage _controlPage = null;
		/// <summary>
		/// The frame page added last, used by frame elements when no page matches the sending
		/// frame.
		/// </summary>
		private ControlPage _controlFramePage = null;
		/// <summary>
		/// The previous mutationObserverCallback message, used to drop repeats. It is reset after
		/// each main navigation and after each recorded event message, so the next callback is
		/// recorded even if it equals an older one.
		/// </summary>
		private WebRecordingMessage _lastMutationObserverCallbackMessage = new WebRecordingMessage();
		/// <summary>
		/// Named frames of the current main document. It stays null until the first main
		/// NavigationStarting and is replaced by a new list on every main navigation start.
		/// </summary>
		private List<WebView2FrameInfo> _frameInfos = null;

		private IContainer components = null;

		#endregion


		#region Constructors

		/// <summary>
		/// InitMibelixWebView is async void and returns at its first await. The constructor does
		/// not wait for the WebView, and events are wired later in the initialization-completed
		/// handler.
		/// </summary>
		public WebRecordingForm(string recordingPath, string recordingId, string startUrl, List<CodeReplacement> replacements)
		{
			_recordingPath = recordingPath;
			_recordingId = recordingId;
			_startUrl = startUrl;
			_replacements = replacements;
			// The fields are set before InitializeComponent because the Load handler, which runs
			// later, copies _startUrl and _recordingPath into the controls.
			InitializeComponent();
			InitForm();
			SetLocation();
			SetIcon();
			SetTopMost();
			CheckAssemblyVersion();
			CheckWebView2RuntimeVersion();
			InitMibelixWebView();
		}

		#endregion

		#region Form

		/// <summary>
		/// BanCo and Bas get the small toolbar (end, save page, screenshot) and start recording on
		/// Load. Every other program gets the full toolbar with the start URL box and start button.
		/// </summary>
		private void InitForm()
		{
			if (AppGlobal.Settings.MibelixProgram == MibelixProgram.BanCo || AppGlobal.Settings.MibelixProgram == MibelixProgram.Bas)
			{
				pnlRecordingControl.Visible = false;
				pnlRecordingControlBas.Visible = true;
			}
			else
			{
				pnlRecordingControl.Visible = true;
				pnlRecordingControlBas.Visible = false;
			}
		}

		/// <summary>
		/// Location is applied only together with FormStartPosition.Manual, which the form needs to
		/// honour it. Size is applied independently, so either setting may be stored alone.
		/// </summary>
		private void SetLocation()
		{
			if (AppGlobal.Settings.WebViewFormLocation.HasValue || AppGlobal.Settings.WebViewFormSize.HasValue)
			{
				if (AppGlobal.Settings.WebViewFormLocation.HasValue)
				{
					this.StartPosition = FormStartPosition.Manual;
					this.Location = AppGlobal.Settings.WebViewFormLocation.Value;
				}
				if (AppGlobal.Settings.WebViewFormSize.HasValue)
				{
					this.Size = AppGlobal.Settings.WebViewFormSize.Value;
				}
			}
		}

		/// <summary>
		/// Only BanCo and Bas get a specific icon; other programs keep the form's default icon.
		/// </summary>
		private void SetIcon()
		{
			if (AppGlobal.Settings.MibelixProgram == MibelixProgram.BanCo)
			{
				this.Icon = Resources.BanCo10;
			}
			if (AppGlobal.Settings.MibelixProgram == MibelixProgram.Bas)
			{
				this.Icon = Resources.MibelixBas32;
			}
		}

		private void SetTopMost()
		{
			this.TopMost = AppGlobal.Settings.IsWebViewFormTopMost;
		}

		private async void InitMibelixWebView()
		{
			await this.mibelixWebView.InitAsync();
		}

		/// <summary>
		/// For BanCo and Bas there is no start button, so recording starts here with the URL given
		/// to the constructor.
		/// </summary>
		private void WebRecordingForm_Load(object sender, EventArgs e)
		{
			this.tbStartUrl.Text = _startUrl;
			this.lblWebRecordingLogPath.Text = _recordingPath;
			if (AppGlobal.Settings.MibelixProgram == MibelixProgram.BanCo || AppGlobal.Settings.MibelixProgram == MibelixProgram.Bas)
			{
				StartRecordingBas();
			}
		}

		#endregion


		#region WebView

		/// <summary>
		/// Every CoreWebView2 handler is attached here rather than in the constructor, because
		/// CoreWebView2 exists only after initialization has completed.
		/// </summary>
		private async void webView21_CoreWebView2InitializationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2InitializationCompletedEventArgs e)
		{
			AppSupport.WriteWebRecordingLog("WebView_CoreWebView2InitializationCompleted");

			// dev-tools
			if (AppGlobal.Settings.IsDevToolsWindowVisible)
			{
				mibelixWebView.CoreWebView2.OpenDevToolsWindow();
			}

			// CoreWebView2-Events
			mibelixWebView.CoreWebView2.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
			mibelixWebView.CoreWebView2.NavigationStarting += CoreWebView2_NavigationStarting;
			mibelixWebView.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;
			mibelixWebView.CoreWebView2.DOMContentLoaded += CoreWebView2_DOMContentLoaded;
			mibelixWebView.CoreWebView2.WebMessageReceived += CoreWebView2_WebMessageReceived;
			mibelixWebView.CoreWebView2.WebResourceRequested += CoreWebView2_WebResourceRequested;
			mibelixWebView.CoreWebView2.WebResourceResponseReceived += CoreWebView2_WebResourceResponseReceived;
			mibelixWebView.CoreWebView2.DownloadStarting += CoreWebView2_DownloadStarting;
			mibelixWebView.CoreWebView2.FrameCreated += CoreWebView2_FrameCreated;
			mibelixWebView.CoreWebView2.BasicAuthenticationRequested += CoreWebView2_BasicAuthenticationRequested;

			await mibelixWebView.LoadWebScrapingScriptAsync();
		}

		private void CoreWebView2_BasicAuthenticationRequested(object sender, Microsoft.Web.WebView2.Core.CoreWebView2BasicAuthenticationRequestedEventArgs e)
		{
			AppSupport.WriteWebRecordingLog($"CoreWebView2_BasicAuthenticationRequested: {e.Challenge}: {e.Uri}");
		}

		private void CoreWebView2_DOMContentLoaded(object sender, Microsoft.Web.WebView2.Core.CoreWebView2DOMContentLoadedEventArgs e)
		{
			AppSupport.WriteWebRecordingLog("CoreWebView2_DOMContentLoaded: " + e.NavigationId.ToString());
		}

		/// <summary>
		/// Unnamed frames are skipped because frames are looked up by Name in GetFrameInfo. If two
		/// frames share a name, lookups find only the first entry.
		/// </summary>
		private void CoreWebView2_FrameCreated(object sender, CoreWebView2FrameCreatedEventArgs e)
		{
			AppSupport.WriteWebRecordingLog("CoreWebView2_FrameCreated: " + e.Frame.Name);
			if (e.Frame.Name == "")
			{
				return;
			}
			else
			{
				e.Frame.NavigationStarting += Frame_NavigationStarting;
				e.Frame.NavigationCompleted += Frame_NavigationCompleted;
				e.Frame.WebMessageReceived += Frame_WebMessageReceived;
				e.Frame.Destroyed += Frame_Destroyed;
				_frameInfos.Add(new WebView2FrameInfo
				{
					Frame = e.Frame,
				});
			}
		}

		/// <summary>
		/// If the frame is not in the list, GetFrameInfo returns null and Remove(null) leaves the
		/// list unchanged.
		/// </summary>
		private void Frame_Destroyed(object sender, object e)
		{
			CoreWebView2Frame frame = (CoreWebView2Frame)sender;
			WebView2FrameInfo frameInfo = GetFrameInfo(frame);
			_frameInfos.Remove(frameInfo);
		}

		/// <summary>
		/// The stored navigation id and URL later become the frame page id ("page" + NavigationId)
		/// and its FrameUrl.
		/// </summary>
		private void Frame_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
		{
			AppSupport.WriteWebRecordingLog("Frame_NavigationStarting: " + e.NavigationId.ToString() + ", " + e.Uri);
			CoreWebView2Frame frame = (CoreWebView2Frame)sender;
			WebView2FrameInfo frameInfo = GetFrameInfo(frame);
			if (frameInfo != null)
			{
				frameInfo.NavigationId = e.NavigationId;
				frameInfo.FrameUrl = e.Uri;
			}
		}

		/// <summary>
		/// The frame page is added even when the navigation failed. Its HTML is logged and the
		/// listener script is injected after the configured delay, in that order.
		/// </summary>
		private async void Frame_NavigationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e)
		{
			AppSupport.WriteWebRecordingLog("Frame_NavigationCompleted: " + e.NavigationId.ToString() + ", " + e.IsSuccess.ToString());
			await LogMibelixMessageAsync();
			CoreWebView2Frame frame = (CoreWebView2Frame)sender;
			AddControlFileFramePage(frame);

			// javascript ausführen lässt ein webcontext-menü verschwinden
			// deshalb delay vorher
			await Task.Delay(AppGlobal.Settings.ExecutionDelay);
			if (e.IsSuccess)
			{
			}
			else
			{
				AppSupport.WriteWebRecordingLog("Frame_NavigationCompleted: WebErrorOccurred: " + e.WebErrorStatus.ToString());
			}

			// html-source
			await SaveFrameHtmlSource(frame);

			// javascript an das frame anhängen
			await SetWebRecordingEventListenerAsync(frame);
		}

		/// <summary>
		/// Only "webRecordingEventHandler" messages are handled. The main page source is refreshed
		/// and the frame's HTML is logged before the element is added to that frame's page.
		/// </summary>
		private async void Frame_WebMessageReceived(object sender, Microsoft.Web.WebView2.Core.CoreWebView2WebMessageReceivedEventArgs e)
		{
			CoreWebView2Frame frame = (CoreWebView2Frame)sender;
			string message = e.TryGetWebMessageAsString();
			WebRecordingMessage webMessage = WebRecordingMessage.ParseMessage(message);
			if (webMessage.Data != "")
			{
			}
			if (webMessage.Action == "webRecordingEventHandler")
			{
				AppSupport.WriteWebRecordingLog("Frame_WebMessageReceived: {" + DoReplacements(message) + "}");
				await mibelixWebView.SetPageHtmlSourceAsync(_replacements);
				await SaveFrameHtmlSource(frame);
				AddControlElement(frame, webMessage);
			}
		}

		/// <summary>
		/// Starting a main navigation, including a redirect, drops all tracked frames of the
		/// previous document.
		/// </summary>
		private void CoreWebView2_NavigationStarting(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationStartingEventArgs e)
		{
			AppSupport.WriteWebRecordingLog("CoreWebView2_NavigationStarting: " + e.NavigationId.ToString() + ", " + e.Uri);
			if (e.IsRedirected)
			{
				AppSupport.WriteWebRecordingLog("CoreWebView2_NavigationStarting: e.IsRedirected: " + e.IsRedirected.ToString());
			}
			if (_navigationId != e.NavigationId)
			{
				_navigationId = e.NavigationId;
			}
			_frameInfos = new List<WebView2FrameInfo>();
		}

		/// <summary>
		/// Adds "page&lt;navigationId&gt;" with an empty mutation id before the delay, so elements
		/// reported during the delay go to this page. The mutation observer starts only on success,
		/// but the source is logged and the listener is injected either way.
		/// </summary>
		private async void CoreWebView2_NavigationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e)
		{
			AppSupport.WriteWebRecordingLog("CoreWebView2_NavigationCompleted: " + e.NavigationId.ToString() + ", " + e.IsSuccess.ToString());
			await LogMibelixMessageAsync();
			AddControlFilePage("page" + _navigationId.ToString(), "");

			// javascript ausführen lässt ein webcontext-menü verschwinden
			// deshalb delay vorher
			await Task.Delay(AppGlobal.Settings.ExecutionDelay);
			await mibelixWebView.SetPageHtmlSourceAsync(_replacements);
			if (e.IsSuccess)
			{
				// mutation observer starten
				await mibelixWebView.StartMutationObserverAsync();
			}
			else
			{
				AppSupport.WriteWebRecordingLog("CoreWebView2_NavigationCompleted: WebErrorOccurred: " + e.WebErrorStatus.ToString());
			}

			// html-source
			SavePageHtmlSource();

			_lastMutationObserverCallbackMessage = new WebRecordingMessage();

			// javascript anhängen
			// muss am Ende stehen, sonst klappt nur etwa jede 2. aufrufliste
			await SetWebRecordingEventListenerAsync();
		}

		/// <summary>
		/// Handles two actions from the main document. "webRecordingEventHandler" records a user
		/// event on the current page. "mutationObserverCallback" re-injects the listener so it
		/// reaches new DOM nodes and records a new page only when WebRecordingMessage.Equals finds
		/// the message differs from the previous callback.
		/// </summary>
		private async void CoreWebView2_WebMessageReceived(object sender, Microsoft.Web.WebView2.Core.CoreWebView2WebMessageReceivedEventArgs e)
		{
			string message = e.TryGetWebMessageAsString();
			WebRecordingMessage webMessage = WebRecordingMessage.ParseMessage(message);
			if (webMessage.Data != "")
			{
			}

			if (webMessage.Action == "webRecordingEventHandler")
			{
				AppSupport.WriteWebRecordingLog("CoreWebView2_WebMessageReceived: {" + DoReplacements(message) + "}");
				await mibelixWebView.SetPageHtmlSourceAsync(_replacements);
				SavePageHtmlSource();
				_lastMutationObserverCallbackMessage = new WebRecordingMessage();
				AddControlElement(webMessage);
			}

			if (webMessage.Action == "mutationObserverCallback")
			{
				await SetWebRecordingEventListenerAsync();
				if (!webMessage.Equals(_lastMutationObserverCallbackMessage))
				{
					AppSupport.WriteWebRecordingLog("CoreWebView2_WebMessageReceived: {" + DoReplacements(message) + "}");

					// The mutation page reuses the id "page<navigationId>" and gets Data without
					// '#' as MutationId; for example, Data "#dlg1" gives MutationId "dlg1". The
					// element that follows lands on this new page.
					AddControlFilePage("page" + _navigationId.ToString(), webMessage.Data.Replace("#", ""));
					AddControlElement(webMessage);
				}
				_lastMutationObserverCallbackMessage = webMessage;
			}
		}

		private void CoreWebView2_WebResourceRequested(object sender, Microsoft.Web.WebView2.Core.CoreWebView2WebResourceRequestedEventArgs e)
		{
			AppSupport.WriteWebRecordingLog($"CoreWebView2_WebResourceRequested: {e.ResourceContext}: {e.Request.Uri}");
		}

		private void CoreWebView2_WebResourceResponseReceived(object sender, Microsoft.Web.WebView2.Core.CoreWebView2WebResourceResponseReceivedEventArgs e)
		{
			AppSupport.WriteWebRecordingLog($"CoreWebView2_WebResourceResponseReceived: {e.Request.Uri}: {e.Response.StatusCode}");
		}

		/// <summary>
		/// The download location is not changed; only its URI is recorded as a Download element
		/// with an empty name on the current page.
		/// </summary>
		private void CoreWebView2_DownloadStarting(object sender, Microsoft.Web.WebView2.Core.CoreWebView2DownloadStartingEventArgs e)
		{
			_downloadOperation = e.DownloadOperation;
			AppSupport.WriteLog("CoreWebView2_DownloadStarting: downloadOperation.Uri: " + _downloadOperation.Uri);
			AppSupport.WriteLog("CoreWebView2_DownloadStarting: downloadOperation.ResultFilePath: " + _downloadOperation.ResultFilePath);
			_downloadOperation.StateChanged += DownloadOperation_StateChanged;
			AddControlElement("", "download", _downloadOperation.Uri);
		}

		private void DownloadOperation_StateChanged(object sender, object e)
		{
			AppSupport.WriteLog("DownloadOperation_StateChanged: downloadOperation.State: " + _downloadOperation.State.ToString());
		}

		#endregion

		#region WebRecording-Toolbar

		/// <summary>
		/// The control file is created before navigating, so the NavigationCompleted handler has a
		/// route to add pages to. The button is disabled afterwards, because another click would
		/// call CreateControlFile again and discard the pages recorded so far.
		/// </summary>
		private void btnStartRecording_Click(object sender, EventArgs e)
		{
			_startUrl = this.tbStartUrl.Text;
			AppSupport.WriteWebRecordingLog("StartRecording: " + _startUrl);

			// controlfile
			CreateControlFile();

			// start url
			if (_startUrl != "")
			{
				// proxy
				CheckProxy();

				// navigate
				mibelixWebView.Source = new Uri(_startUrl);
				this.btnStartRecording.Enabled = false;
			}
			else
			{
				// An empty URL throws after the control file has already been replaced.
				throw new ScrapingException("Start-URL leer.");
			}
		}

		/// <summary>
		/// Injects the result-selection script into the main document only, not into frames.
		/// </summary>
		private async void btnSelectResult_Click(object sender, EventArgs e)
		{
			string script = ScriptManager.GetScript_SetWebRecordingResultEventListener();
			await mibelixWebView.ExecuteScriptAsync(script);
		}

		private void btnEndRecording_Click(object sender, EventArgs e)
		{
			EndRecording();
		}

		private void btnSavePage_Click(object sender, EventArgs e)
		{
			SavePage();
		}

		

		#endregion

		#region Form-Recording-Toolbar

		private void btnEndRecording2_Click(object sender, EventArgs e)
		{
			EndRecording();
		}

		private void btnSavePage2_Click(object sender, EventArgs e)
		{
			SavePage();
		}

		private void btnSaveScreenshot_Click(object sender, EventArgs e)
		{
			SaveScreenshot();
		}

		#endregion

		#region Web-Stuff
		private async Task PrintMibelixLogoAsync()
		{
			string script = ScriptManager.GetScript_PrintMibelixLogo();
			await mibelixWebView.ExecuteScriptAsync(script);
		}

		/// <summary>
		/// Passes the form's title text to the script that ScriptManager builds.
		/// </summary>
		private async Task LogMibelixMessageAsync()
		{
			string script = ScriptManager.GetScript_LogMibelixMessage(this.Text);
			await mibelixWebView.ExecuteScriptAsync(script);
		}
		#endregion

		#region proxy
		/// <summary>
		/// When the WebView environment reports that proxy authentication is required, AppSupport
		/// sends a request for the start URL before the WebView navigates.
		/// </summary>
		private void CheckProxy()
		{
			if (WebViewEnvironment.IsProxyAuthenticationRequired)
			{

				AppSupport.DoProxyWebRequest(_startUrl);
			}
		}
		#endregion


		#region Methods

		private string DoReplacements(string source)
		{
			return AppSupport.DoHtmlReplacements(source, _replacements);
		}

		/// <summary>
		/// Logs mibelixWebView.HtmlSource, which SetPageHtmlSourceAsync fills. Callers await that
		/// first; otherwise an older source would be logged.
		/// </summary>
		private void SavePageHtmlSource()
		{
			SavePageHtmlSource(mibelixWebView.Source.AbsoluteUri);
		}

		private void SavePageHtmlSource(string url)
		{
			AppSupport.WriteWebRecordingLog("HtmlSource: " + url + Environment.NewLine + mibelixWebView.HtmlSource);
		}

		/// <summary>
		/// ExecuteScriptAsync returns the HTML as a JSON string literal. Regex.Unescape turns
		/// escapes such as \n and \" back into characters before CheckHtmlSource and the
		/// replacements run. Untracked frames are not logged.
		/// </summary>
		private async Task SaveFrameHtmlSource(CoreWebView2Frame frame)
		{
			WebView2FrameInfo frameInfo = GetFrameInfo(frame);
			if (frameInfo != null)
			{
				string htmlSource = await frameInfo.Frame.ExecuteScriptAsync("document.documentElement.outerHTML");
				htmlSource = Regex.Unescape(htmlSource);
				htmlSource = AppSupport.CheckHtmlSource(htmlSource);
				htmlSource = AppSupport.DoHtmlReplacements(htmlSource, _replacements);
				AppSupport.WriteWebRecordingLog("FrameHtmlSource: " + frameInfo.FrameUrl + Environment.NewLine + htmlSource);
			}
		}

		private async Task SetWebRecordingEventListenerAsync()
		{
			string script = ScriptManager.GetScript_SetWebRecordingEventListener();
			await mibelixWebView.ExecuteScriptAsync(script);
		}

		/// <summary>
		/// With a null frame the script goes to the main document, the same as the overload without
		/// parameters.
		/// </summary>
		private async Task SetWebRecordingEventListenerAsync(CoreWebView2Frame frame)
		{
			string script = ScriptManager.GetScript_SetWebRecordingEventListener();
			if (frame != null)
			{
				await frame.ExecuteScriptAsync(script);
			}
			else
			{
				await mibelixWebView.ExecuteScriptAsync(script);
			}
		}

		/// <summary>
		/// Frames are matched by Name, not by reference, so a recreated frame with the same name
		/// finds the existing entry.
		/// </summary>
		private WebView2FrameInfo GetFrameInfo(CoreWebView2Frame frame)
		{
			WebView2FrameInfo ret = _frameInfos.FirstOrDefault(x => x.Frame.Name == frame.Name);
			return ret;
		}

		/// <summary>
		/// Builds version "1" with a single route named "default" that starts at _startUrl and has
		/// an empty page list. Any control file built earlier is replaced.
		/// </summary>
		private void CreateControlFile()
		{
			_controlFile = new ControlFile.ControlFile();
			_controlFile.Version = "1";
			_controlFile.Routes = new List<ControlRoute>();
			_controlFile.Routes.Add(_controlRoute = new ControlRoute());
			_controlRoute.Name = "default";
			_controlRoute.StartUrl = _startUrl;
			_controlFile.Pages = new List<ControlPage>();
		}

		/// <summary>
		/// Adds the same id both as a route page and as a page definition, using the main view's
		/// current URL. The new page becomes _controlPage, so the elements that follow are added to
		/// it.
		/// </summary>
		private void AddControlFilePage(string pageId, string mutationId)
		{
			ControlRoutePage controlRoutePage = new ControlRoutePage();
			controlRoutePage.Id = pageId;
			_controlRoute.Pages.Add(controlRoutePage);
			_controlPage = new ControlPage();
			_controlPage.Id = pageId;
			_controlPage.Url = mibelixWebView.Source.AbsoluteUri;
			_controlPage.Visible = true;
			_controlPage.MutationId = mutationId;
			_controlFile.Pages.Add(_controlPage);
		}

		/// <summary>
		/// A frame page has the main document's URL as Url and the frame's URL as FrameUrl. Nothing
		/// is added for untracked frames.
		/// </summary>
		private void AddControlFileFramePage(CoreWebView2Frame frame)
		{
			WebView2FrameInfo frameInfo = GetFrameInfo(frame);
			if (frameInfo != null)
			{
				string pageId = "page" + frameInfo.NavigationId.ToString();
				ControlRoutePage controlRoutePage = new ControlRoutePage();
				controlRoutePage.Id = pageId;
				_controlRoute.Pages.Add(controlRoutePage);
				_controlFramePage = new ControlPage();
				_controlFramePage.Id = pageId;
				_controlFramePage.Url = mibelixWebView.Source.AbsoluteUri;
				_controlFramePage.FrameUrl = frameInfo.FrameUrl;
				_controlFramePage.Visible = true;
				_controlFile.Pages.Add(_controlFramePage);
			}
		}

		/// <summary>
		/// Returns the first page whose id matches the frame's last navigation, or null when the
		/// frame is untracked or no page has that id.
		/// </summary>
		private ControlPage GetControlFileFramePage(CoreWebView2Frame frame)
		{
			ControlPage ret = null;
			WebView2FrameInfo frameInfo = GetFrameInfo(frame);
			if (frameInfo != null)
			{
				string pageId = "page" + frameInfo.NavigationId.ToString();
				ret = _controlFile.Pages.FirstOrDefault(x => x.Id == pageId);
			}
			return ret;
		}

		private void AddControlElement(WebRecordingMessage webMessage)
		{
			AddControlElement(webMessage.TagName, webMessage.Type, webMessage.Data);
		}

		/// <summary>
		/// Maps action types: "click" becomes Click, "download" becomes Download, and any other
		/// value, including an empty one, becomes Input; for example "change" gives Input. The
		/// element always goes to _controlPage.
		/// </summary>
		private void AddControlElement(string name, string actionType, string data)
		{
			ControlElement controlElement = new ControlElement();
			controlElement.Name = name;
			controlElement.HtmlData = DoReplacements(data);
			ControlAction controlAction = new ControlAction();
			if (actionType == "click")
			{
				controlAction.Type = ActionType.Click;
			}
			else if (actionType == "download")
			{
				controlAction.Type = ActionType.Download;
			}
			else
			{
				controlAction.Type = ActionType.Input;
			}
			controlElement.Actions.Add(controlAction);
			_controlPage.Elements.Add(controlElement);
		}

		private void AddControlElement(CoreWebView2Frame frame, WebRecordingMessage webMessage)
		{
			AddControlElement(frame, webMessage.TagName, webMessage.Type, webMessage.Data);
		}

		/// <summary>
		/// Uses the same action-type mapping as the main-document overload but chooses the target
		/// page from the sending frame.
		/// </summary>
		private void AddControlElement(CoreWebView2Frame frame, string name, string actionType, string data)
		{
			ControlElement controlElement = new ControlElement();
			controlElement.Name = name;
			controlElement.HtmlData = DoReplacements(data);
			ControlAction controlAction = new ControlAction();
			if (actionType == "click")
			{
				controlAction.Type = ActionType.Click;
			}
			else if (actionType == "download")
			{
				controlAction.Type = ActionType.Download;
			}
			else
			{
				controlAction.Type = ActionType.Input;
			}
			controlElement.Actions.Add(controlAction);
			// Frame elements go to the page of the frame that sent the message, or to the frame
			// page added last if none is found. Before any frame navigation has completed,
			// _controlFramePage is null.
			ControlPage controlFramePage = GetControlFileFramePage(frame) ?? _controlFramePage;
			controlFramePage.Elements.Add(controlElement);
		}

		private void SaveControlFile()
		{
			// Save errors are logged and shown, and the form stays open so the recording is kept.
			try
			{
				XmlAttributeOverrides xmlAttributeOverrides = new XmlAttributeOverrides();
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(ControlFile.ControlFile), xmlAttributeOverrides);
				XmlSerializerNamespaces xmlNamespaces = new XmlSerializerNamespaces();
				// The empty prefix and namespace stop the serializer from adding xsi and xsd
				// namespace declarations to the root element.
				xmlNamespaces.Add("", "");
				XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
				xmlWriterSettings.IndentChars = "\x9";
				xmlWriterSettings.Indent = true;
				// The file is named "<recordingId>.xml" and is overwritten on every save.
				string filePath = Path.Combine(_recordingPath, _recordingId + ".xml");
				using (XmlWriter xmlWriter = XmlWriter.Create(filePath, xmlWriterSettings))
				{
					xmlSerializer.Serialize(xmlWriter, _controlFile, xmlNamespaces);
				}
			}
			catch (Exception ex)
			{
				AppSupport.WriteErrorLog(ex);
				MessageBox.Show("Die Steuerdatei konnte nicht gespeichert werden: " + ex.Message, "MIBELIX-WebRecording", MessageBoxButtons.OK, MessageBoxIcon.Error);
				// The end buttons have DialogResult.OK, which the form receives before the Click
				// handler runs. Setting None here cancels that close.
				this.DialogResult = DialogResult.None;
			}
		}

		/// <summary>
		/// Refreshes the WebView's HTML source and then logs it, in that order, so the log shows
		/// the current page.
		/// </summary>
		private async void SavePage()
		{
			AppSupport.WriteWebRecordingLog("SavePage");

			// page html
			await mibelixWebView.SetPageHtmlSourceAsync(_replacements);
			SavePageHtmlSource();
		}

		/// <summary>
		/// The file is created before the capture, so a failed capture can leave an empty PNG. The
		/// message box appears only after the capture has finished.
		/// </summary>
		private async void SaveScreenshot()
		{
			string path = GetScreenshotFilePath();
			using (var fs = new FileStream(path, FileMode.Create))
			{
				await mibelixWebView.CoreWebView2.CapturePreviewAsync(Microsoft.Web.WebView2.Core.CoreWebView2CapturePreviewImageFormat.Png, fs);
			}
			MessageBox.Show("Ein Screenshot der aktuellen Seite wurde erstellt.", "MIBELIX-WebRecording", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
		}

		/// <summary>
		/// The DevTools method returns JSON whose "data" field is a base64 image. It is decoded,
		/// loaded as a Bitmap and saved under the plain page file name, overwriting any earlier
		/// file.
		/// </summary>
		private async void SaveScreenshot2()
		{
			string path = Path.Combine(_recordingPath, _recordingId + "_page" + _navigationId.ToString() + ".png");
			
			string ret = await mibelixWebView.CoreWebView2.CallDevToolsProtocolMethodAsync("Page.captureScreenshot", "{}");
			JObject jo = JObject.Parse(ret);
			JToken data = jo["data"];
			string data_str = data.ToString();

			byte[] bmp = Convert.FromBase64String(data_str);
			MemoryStream ms = new MemoryStream(bmp);
			Bitmap image = (Bitmap)Image.FromStream(ms);
			image.Save(path);
		}

		/// <summary>
		/// With recordingId "r1" and navigation 4, the first file is "r1_page4.png". The pattern
		/// "r1_page4*.png" then matches one file, giving "r1_page4_1.png", and with two matches the
		/// next is "r1_page4_2.png".
		/// </summary>
		private string GetScreenshotFilePath()
		{
			string path = $"{_recordingId}_page{_navigationId}.png";
			string pattern = $"{_recordingId}_page{_navigationId}*.png";
			string[] files = Directory.GetFiles(_recordingPath, pattern);
			if (files.Length > 0)
			{
				path = $"{_recordingId}_page{_navigationId}_{files.Length}.png";
			}
			string ret = Path.Combine(_recordingPath, path);
			return ret;
		}

		/// <summary>
		/// The log entry is written even when saving failed.
		/// </summary>
		private void EndRecording()
		{
			SaveControlFile();
			AppSupport.WriteWebRecordingLog("EndRecording");
		}

		/// <summary>
		/// Does the same as the start button but uses the constructor's URL and leaves the button
		/// state alone.
		/// </summary>
		private void StartRecordingBas()
		{
			AppSupport.WriteWebRecordingLog("StartRecording: " + _startUrl);

			// controlfile
			CreateControlFile();

			// start url
			if (_startUrl != "")
			{
				// proxy
				CheckProxy();
				mibelixWebView.Source = new Uri(_startUrl);
			}
			else
			{
				throw new ScrapingException("Start-URL leer.");
			}
		}

		private void CheckAssemblyVersion()
		{
			AppSupport.WriteWebRecordingLog("Assembly-Version: " + AppSupport.GetAssemblyVersion());
		}

		private void CheckWebView2RuntimeVersion()
		{
			string ret = WebViewEnvironment.BrowserVersion;
			AppSupport.WriteWebRecordingLog("Runtime-Version: " + ret);
		}

		/// <summary>
		/// Reads a sample HTML file from the startup folder, runs CheckHtmlSource on it and writes
		/// the result to log\webrecording under the same name.
		/// </summary>
		private void TestCheckHtmlSource()
		{
			string name = "sample_scraping_mit_js_html.txt";
			string filePath = Path.Combine(Application.StartupPath, name);
			string resultPath = Path.Combine(Application.StartupPath, $@"log\webrecording\" + name);
			string html = File.ReadAllText(filePath);

			html = AppSupport.CheckHtmlSource(html);

			File.WriteAllText(resultPath, html);
		}

		#endregion


		#region Designer

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Both toolbars are docked at the bottom, and InitForm shows only one of them. The handler
		/// wired to CoreWebView2InitializationCompleted is the point where all later WebView events
		/// get attached.
		/// </summary>
		private void InitializeComponent()
		{
			this.panel1 = new Panel();
			this.mibelixWebView = new MibelixWebView();
			this.pnlRecordingControl = new Panel();
			this.btnSavePage = new Button();
			this.lblWebRecordingLogPath = new Label();
			this.label2 = new Label();
			this.btnEndRecording = new Button();
			this.btnSelectResult = new Button();
			this.btnStartRecording = new Button();
			this.tbStartUrl = new TextBox();
			this.label1 = new Label();
			this.pnlRecordingControlBas = new Panel();
			this.btnSavePage2 = new Button();
			this.btnEndRecording2 = new Button();
			this.btnSaveScreenshot = new Button();
			this.panel1.SuspendLayout();
			((ISupportInitialize)(this.mibelixWebView)).BeginInit();
			this.pnlRecordingControl.SuspendLayout();
			this.pnlRecordingControlBas.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.mibelixWebView);
			this.panel1.Dock = DockStyle.Fill;
			this.panel1.Location = new Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Padding = new Padding(10);
			this.panel1.Size = new Size(1234, 598);
			this.panel1.TabIndex = 0;
			// 
			// mibelixWebView
			// 
			this.mibelixWebView.CreationProperties = null;
			this.mibelixWebView.DefaultBackgroundColor = Color.White;
			this.mibelixWebView.Dock = DockStyle.Fill;
			this.mibelixWebView.Location = new Point(10, 10);
			this.mibelixWebView.Name = "mibelixWebView";
			this.mibelixWebView.Size = new Size(1214, 578);
			this.mibelixWebView.TabIndex = 0;
			this.mibelixWebView.ZoomFactor = 1D;
			this.mibelixWebView.CoreWebView2InitializationCompleted += new EventHandler<CoreWebView2InitializationCompletedEventArgs>(this.webView21_CoreWebView2InitializationCompleted);
			// 
			// pnlRecordingControl
			// 
			this.pnlRecordingControl.Controls.Add(this.btnSavePage);
			this.pnlRecordingControl.Controls.Add(this.lblWebRecordingLogPath);
			this.pnlRecordingControl.Controls.Add(this.label2);
			this.pnlRecordingControl.Controls.Add(this.btnEndRecording);
			this.pnlRecordingControl.Controls.Add(this.btnSelectResult);
			this.pnlRecordingControl.Controls.Add(this.btnStartRecording);
			this.pnlRecordingControl.Controls.Add(this.tbStartUrl);
			this.pnlRecordingControl.Controls.Add(this.label1);
			this.pnlRecordingControl.Dock = DockStyle.Bottom;
			this.pnlRecordingControl.Location = new Point(0, 598);
			this.pnlRecordingControl.Name = "pnlRecordingControl";
			this.pnlRecordingControl.Padding = new Padding(10);
			this.pnlRecordingControl.Size = new Size(1234, 110);
			this.pnlRecordingControl.TabIndex = 1;
			// 
			// btnSavePage
			// 
			this.btnSavePage.Location = new Point(830, 42);
			this.btnSavePage.Name = "btnSavePage";
			this.btnSavePage.Size = new Size(174, 23);
			this.btnSavePage.TabIndex = 7;
			this.btnSavePage.Text = "Aktuelle Seite speichern";
			this.btnSavePage.UseVisualStyleBackColor = true;
			this.btnSavePage.Click += new EventHandler(this.btnSavePage_Click);
			// 
			// lblWebRecordingLogPath
			// 
			this.lblWebRecordingLogPath.AutoSize = true;
			this.lblWebRecordingLogPath.Location = new Point(119, 47);
			this.lblWebRecordingLogPath.Name = "lblWebRecordingLogPath";
			this.lblWebRecordingLogPath.Size = new Size(56, 13);
			this.lblWebRecordingLogPath.TabIndex = 6;
			this.lblWebRecordingLogPath.Text = "[Log-Pfad]";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new Point(13, 47);
			this.label2.Name = "label2";
			this.label2.Size = new Size(50, 13);
			this.label2.TabIndex = 5;
			this.label2.Text = "Log-Pfad";
			// 
			// btnEndRecording
			// 
			this.btnEndRecording.DialogResult = DialogResult.OK;
			this.btnEndRecording.Location = new Point(662, 42);
			this.btnEndRecording.Name = "btnEndRecording";
			this.btnEndRecording.Size = new Size(149, 23);
			this.btnEndRecording.TabIndex = 4;
			this.btnEndRecording.Text = "Aufzeichnung beenden";
			this.btnEndRecording.UseVisualStyleBackColor = true;
			this.btnEndRecording.Click += new EventHandler(this.btnEndRecording_Click);
			// 
			// btnSelectResult
			// 
			this.btnSelectResult.Location = new Point(830, 13);
			this.btnSelectResult.Name = "btnSelectResult";
			this.btnSelectResult.Size = new Size(174, 23);
			this.btnSelectResult.TabIndex = 3;
			this.btnSelectResult.Text = "Ergebnistabelle auswählen";
			this.btnSelectResult.UseVisualStyleBackColor = true;
			this.btnSelectResult.Click += new EventHandler(this.btnSelectResult_Click);
			// 
			// btnStartRecording
			// 
			this.btnStartRecording.Location = new Point(662, 13);
			this.btnStartRecording.Name = "btnStartRecording";
			this.btnStartRecording.Size = new Size(149, 23);
			this.btnStartRecording.TabIndex = 2;
			this.btnStartRecording.Text = "Aufzeichnung starten";
			this.btnStartRecording.UseVisualStyleBackColor = true;
			this.btnStartRecording.Click += new EventHandler(this.btnStartRecording_Click);
			// 
			// tbStartUrl
			// 
			this.tbStartUrl.Location = new Point(122, 13);
			this.tbStartUrl.Name = "tbStartUrl";
			this.tbStartUrl.Size = new Size(520, 20);
			this.tbStartUrl.TabIndex = 1;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new Point(12, 16);
			this.label1.Name = "label1";
			this.label1.Size = new Size(54, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Start-URL";
			// 
			// pnlRecordingControlBas
			// 
			this.pnlRecordingControlBas.Controls.Add(this.btnSaveScreenshot);
			this.pnlRecordingControlBas.Controls.Add(this.btnSavePage2);
			this.pnlRecordingControlBas.Controls.Add(this.btnEndRecording2);
			this.pnlRecordingControlBas.Dock = DockStyle.Bottom;
			this.pnlRecordingControlBas.Location = new Point(0, 708);
			this.pnlRecordingControlBas.Name = "pnlRecordingControlBas";
			this.pnlRecordingControlBas.Padding = new Padding(10);
			this.pnlRecordingControlBas.Size = new Size(1234, 53);
			this.pnlRecordingControlBas.TabIndex = 2;
			// 
			// btnSavePage2
			// 
			this.btnSavePage2.Location = new Point(196, 13);
			this.btnSavePage2.Name = "btnSavePage2";
			this.btnSavePage2.Size = new Size(180, 23);
			this.btnSavePage2.TabIndex = 1;
			this.btnSavePage2.Text = "Aktuelle Seite speichern";
			this.btnSavePage2.UseVisualStyleBackColor = true;
			this.btnSavePage2.Click += new EventHandler(this.btnSavePage2_Click);
			// 
			// btnEndRecording2
			// 
			this.btnEndRecording2.DialogResult = DialogResult.OK;
			this.btnEndRecording2.Location = new Point(10, 13);
			this.btnEndRecording2.Name = "btnEndRecording2";
			this.btnEndRecording2.Size = new Size(180, 23);
			this.btnEndRecording2.TabIndex = 0;
			this.btnEndRecording2.Text = "Aufzeichnung beenden";
			this.btnEndRecording2.UseVisualStyleBackColor = true;
			this.btnEndRecording2.Click += new EventHandler(this.btnEndRecording2_Click);
			// 
			// btnSaveScreenshot
			// 
			this.btnSaveScreenshot.Location = new Point(383, 13);
			this.btnSaveScreenshot.Name = "btnSaveScreenshot";
			this.btnSaveScreenshot.Size = new Size(178, 23);
			this.btnSaveScreenshot.TabIndex = 2;
			this.btnSaveScreenshot.Text = "Screenshot erstellen";
			this.btnSaveScreenshot.UseVisualStyleBackColor = true;
			this.btnSaveScreenshot.Click += new EventHandler(this.btnSaveScreenshot_Click);
			// 
			// WebRecordingForm
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(1234, 761);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.pnlRecordingControl);
			this.Controls.Add(this.pnlRecordingControlBas);
			this.Name = "WebRecordingForm";
			this.Text = "MIBELIX-WebRecording";
			this.Load += new EventHandler(this.WebRecordingForm_Load);
			this.panel1.ResumeLayout(false);
			((ISupportInitialize)(this.mibelixWebView)).EndInit();
			this.pnlRecordingControl.ResumeLayout(false);
			this.pnlRecordingControl.PerformLayout();
			this.pnlRecordingControlBas.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion
	}
}
