/*
 * Drives a scraping run from a control file and relays its progress to the caller through events.
 * Init (or the constructor taking a log path) creates the control file handler, sets up the global
 * logger and records the WebView2 runtime version; DoScraping then subscribes to that handler,
 * loads the control file named in Settings and, for a non-empty route, builds a ScrapingHandler on
 * a form and starts it. Events from both handlers are forwarded to this class's own events, and
 * every end or error path goes through HandleProcessCompleted. That method closes the form,
 * disposes the scraping handler and raises ProcessCompleted. Settings, data source values, loggers
 * and proxy options live in shared static state (AppGlobal, WebViewEnvironment), so they apply
 * beyond this instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Mibelix.WebScraping.App;
using Mibelix.WebScraping.Web;
using Mibelix.WebScraping.Forms;
using Mibelix.WebScraping.Scraping;
using Mibelix.WebScraping.ControlFile;


namespace Mibelix.WebScraping
{
  /// <summary>
  /// The Guid attribute gives the class a fixed GUID, which is used when the class is exposed to
  /// COM.
  /// </summary>
  [Guid("911590A8-E5C0-449C-BA07-C0FFB05C5A45")]
  public class MibelixWebScraper
  {
    /// <summary>
    /// ControlFileLoaded and NextControlPageLoaded are forwarded from the control file handler, and
    /// DownloadCompleted from the scraping handler. ResultDataParsed comes from the scraping
    /// handler or is raised directly by ParseHtmlResult. ProcessCompleted is raised by
    /// HandleProcessCompleted and by the modeless StartWebRecording when it fails.
    /// </summary>
    public event ControlFileLoadedEventHandler ControlFileLoaded;
    public event NextControlPageLoadedEventHandler NextControlPageLoaded;
    public event ResultDataParsedEventHandler ResultDataParsed;
    public event DownloadCompletedEventHandler DownloadCompleted;
    public event ProcessCompletedEventHandler ProcessCompleted;


    //---------------------------------
    public Settings Settings { get { return AppGlobal.Settings; } }

    /// <summary>
    /// Stays null until Init runs; DoScraping treats an empty string as a missing runtime.
    /// </summary>
    public string WebView2RuntimeVersion { get; private set; }

    #region 

    /// <summary>
    /// Created by Init, so Init must run before any scraping or loading call; the same instance is
    /// passed to each ScrapingHandler.
    /// </summary>
    ControlFileHandler _controlFileHandler = null;
    /// <summary>
    /// Stays null until DoScraping finds a usable route or CheckControlElement runs; each of these
    /// replaces it with a new handler.
    /// </summary>
    ScrapingHandler _scrapingHandler = null;

    /// <summary>
    /// Set on every failed completion and never cleared here, so later DoScraping calls on the same
    /// instance return without doing anything.
    /// </summary>
    bool _breakScraping = false;

    /// <summary>
    /// Remembers which ControlFileHandler already has the relay lambdas, so repeated loads or runs
    /// do not subscribe twice; a new handler created by Init is subscribed again on its next use.
    /// </summary>
    ControlFileHandler _eventsSubscribedHandler = null;

    #endregion


    //--------------------------------------------------------------------------
    public MibelixWebScraper()
    {
    }

    public MibelixWebScraper(string logPath)
    {
      Init(logPath);
    }

    //---------------------------------------
    public void Init( string logPath)
    {
      // Drops any handler from a previous run, and the new control file handler means
      // SetControlFileEvents will subscribe once more.
      _scrapingHandler = null;
      _controlFileHandler = new ControlFileHandler();

      InitLogger( logPath);

      CheckAssemblyVersion();
      CheckWebView2RuntimeVersion();
    }

    //------------------------------------------
    void InitLogger( string logPath)
    {
      // Replaces the global logger at Info level; SetExecutionMode can change the level later.
      AppGlobal.AppLogger = new AppLogger( logPath, NLog.LogLevel.Info);

      // A line of 40 dashes marks the start of a new session in the log.
      AppSupport.WriteLog(new String('-', 40));
    }

    //------------------------------------------
    void CheckAssemblyVersion()
    {
      AppSupport.WriteLog("Assembly-Version: " + AppSupport.GetAssemblyVersion());
    }

    //---------------------------------------------
    void CheckWebView2RuntimeVersion()
    {
      // If the value is empty, DoScraping later reports a missing runtime through ProcessCompleted
      // instead of starting.
      WebView2RuntimeVersion = WebViewEnvironment.BrowserVersion;

      AppSupport.WriteLog("Runtime-Version: " + WebView2RuntimeVersion);
    }

    //---------------------------------
    void SetControlFileEvents()
    {
      if (_eventsSubscribedHandler == _controlFileHandler)
        return;
      _eventsSubscribedHandler = _controlFileHandler;

      _controlFileHandler.ControlFileLoaded += (s, e) =>
      {
        ControlFileLoaded?.Invoke(s, e);
      };

      _controlFileHandler.NextControlPageLoaded += (s, e) =>
      {
        // The page index is zero-based, and this needs _scrapingHandler to exist already.
        UpdateProgress(e.PageIndex, e.PageId);

        NextControlPageLoaded?.Invoke(s, e);
      };

      _controlFileHandler.ControlRouteCompleted += (s, e) =>
      {
        // When a download is still running or the current page has a data iterator, the process
        // does not end here; otherwise the end of the route is the end of the process.
        if (_scrapingHandler != null && (_scrapingHandler.IsDownloading || _controlFileHandler.CurrentPage.HasDataIterator))
        {
          //wird im Event DownloadCompleted abgefragt
        }
        else
          HandleProcessCompleted();
      };

      _controlFileHandler.ScrapingErrorOccurred += (s, e) =>
      {
        HandleProcessCompleted( false, e.Error, true);
      };
    }
    //--------------------------------------------
    void SetWebScrapingEvents()
    {
      _scrapingHandler.ResultDataParsed += (s, e) =>
      {
        ResultDataParsed?.Invoke(s, e);
      };

      _scrapingHandler.ScrapingErrorOccurred += (s, e) =>
      {
        HandleProcessCompleted(false, e.Error, true);
      };

      _scrapingHandler.ActionTimeoutTriggered += (s, e) =>
      {
        HandleProcessCompleted(false, "Action-Timeout ausgelöst.", true);
      };

      _scrapingHandler.DownloadCompleted += (s, e) =>
      {
        // Forwards the download first, then ends the process only if the route is already done;
        // any non-empty InterruptReason turns that end into a failure with the reason in its
        // message.
        DownloadCompleted?.Invoke(s, e);

        if( _controlFileHandler.CurrentRouteCompleted)
        {
          if (e.InterruptReason != "")
            HandleProcessCompleted(false, "DownloadCompleted.InterruptReason: " + e.InterruptReason, true);
          else
            HandleProcessCompleted();
        }
      };

      _scrapingHandler.WebErrorOccurred += (s, e) =>
      {
        HandleProcessCompleted(false, "WebErrorOccurred: " + e.WebErrorStatus, true);
      };
    }
    //-------------------------------
    void HandleProcessCompleted()
    {
      // A success still reports an Error object, here a ScrapingException with an empty message.
      HandleProcessCompleted(true, "", true  );
    }
    //--------------------------------------------
    void HandleProcessCompleted(bool isSuccess, string error, bool closeWebView)
    {
      HandleProcessCompleted(isSuccess, false, error, closeWebView);
    }
    //--------------------------------------------
    void HandleProcessCompleted( bool isSuccess, bool userCanceled, string error, bool closeWebView)
    {
      // Only failures set the flag that stops later runs.
      if (!isSuccess)
        _breakScraping = true;

      if (closeWebView)
        CloseWebViewForm();

      // The handler is disposed but not set to null, so the null checks in CloseWebViewForm and
      // HideWebViewForm still reach the disposed instance.
      if( _scrapingHandler != null)
        _scrapingHandler.Dispose();

      // Error is always filled, even on success, so subscribers must read IsSuccess rather than
      // test Error for null.
      ProcessCompleted?.Invoke( this, new ProcessCompletedEventArgs() { IsSuccess = isSuccess, UserCanceled = userCanceled, Error = new ScrapingException(error) });
    }

    //--------------------------------------------------------------
    public void CreateControlFile( string controlFilePath)
    {
      _controlFileHandler.CreateTestControlFile( controlFilePath);
    }

    //----------------------------------------------------------------
    public void SetDataSourceValue( DataSourceKey key, string value)
    {
      AppGlobal.DataSourceValues.Add( key, value);
    }

    //----------------------------------------------------------------
    public void SetDataSourceValue( DataSourceKey key, bool value)
    {
      // This overload stores the bool under the enum's name as a string, whereas the string
      // overload passes the key itself.
      AppGlobal.DataSourceValues.Add( key.ToString(), value);
    }

    //-----------------------------------------------------------------
    public void SetDataSourceValue( string key, string value)
    {
      AppGlobal.DataSourceValues.Add( key, value);
    }

    //----------------------------------------------------------------
    public void SetDataSourceValue( string key, bool value)
    {
      AppGlobal.DataSourceValues.Add( key, value);
    }

    //---------------------------------------
    void SetStandardExecutionMode()
    {
      // Standard mode logs at Info and keeps the browser form hidden; Debug mode logs at Debug and
      // shows it.
      AppGlobal.AppLogger.SetLogLevel( NLog.LogLevel.Info);
      Settings.IsWebViewFormVisible = false;
    }

    //-------------------------------------
    void SetDebugExecutionMode()
    {
      AppGlobal.AppLogger.SetLogLevel(NLog.LogLevel.Debug);
      Settings.IsWebViewFormVisible = true;
    }

    //-------------------------------------------
    public void SetExecutionMode(ExecutionMode mode)
    {
      // Modes other than Standard and Debug are only stored, and the log level and form visibility
      // stay as they were.
      Settings.ExecutionMode = mode;

      if (mode == ExecutionMode.Standard)
        SetStandardExecutionMode();
      else if (mode == ExecutionMode.Debug)
        SetDebugExecutionMode();
    }

    //--------------------------------------
    public void DoScraping()
    {
      if (this.WebView2RuntimeVersion == "")
      {
        // The web view is not closed here because none exists yet.
        this.HandleProcessCompleted( false, "Microsoft Edge WebView2 Runtime nicht installiert oder die WebView2Loader.dll nicht gefunden.", false);
      }
      else
      {
        if( _breakScraping)
          return;

        WebScrapingForm frm = new WebScrapingForm();
        // Lets a user closing the form be reported as a cancellation.
        frm.FormClosed += WebScrapingForm_FormClosed;

        DoScraping(frm);
      }
    }

    //------------------------------
    private void WebScrapingForm_FormClosed( object sender, FormClosedEventArgs e)
    {
      WebScrapingForm webScrapingForm = sender as WebScrapingForm;
      // The close counts as a cancel only when the form's result is Cancel and the user closed it;
      // closes done from code are ignored.
      if( webScrapingForm.DialogResult == System.Windows.Forms.DialogResult.Cancel && e.CloseReason == System.Windows.Forms.CloseReason.UserClosing)
      {
        webScrapingForm.Hide();

        // Reported with userCanceled true; closeWebView is false because this form is the one
        // already closing.
        HandleProcessCompleted(false, true, "UserCanceled", false);
      }
    }

    //---------------------------------------------
    public void DoScraping( System.Windows.Forms.Form frm)
    {
      if (this.WebView2RuntimeVersion == "")
      {
        this.HandleProcessCompleted(false, "Microsoft Edge WebView2 Runtime nicht installiert oder die WebView2Loader.dll nicht gefunden.", false);
      }
      else
      {
        if (_breakScraping)
          return;

        try
        {
          // Subscribes before loading, so ControlFileLoaded from this load reaches the caller.
          SetControlFileEvents();

          LoadControlFile();

          // Scraping starts only if no failure occurred during loading and the selected route
          // exists and has content.
          if (!_breakScraping && _controlFileHandler.CurrentRoute != null && !_controlFileHandler.CurrentRoute.IsEmpty)
          {
            // A new handler and a new set of event subscriptions are made for each run on the
            // given form.
            _scrapingHandler = new ScrapingHandler( frm, _controlFileHandler);
            SetWebScrapingEvents();

            StartScraping();
          }
        }
        catch(Exception ex)
        {
          AppSupport.WriteErrorLog(ex);
          // Any exception during setup or start ends the process as failed and closes the form.
          HandleProcessCompleted( false, ex.ToString(), true);
        }
      }
    }

    //----------------------------
    void LoadControlFile() 
    {
      // Uses the path and route stored in the shared Settings.
      _controlFileHandler.LoadControlFile( Settings.ControlFilePath, Settings.ControlRoute, false);
    }

    //------------------------------------------------
    public void LoadControlFile( string path)
    {
      try
      {
        SetControlFileEvents();
        // Checks only the control file version; a failure here is reported without touching the
        // web view.
        _controlFileHandler.CheckControlFileVersion( path);
      }
      catch (Exception ex)
      {
        AppSupport.WriteErrorLog(ex);
        HandleProcessCompleted(false, ex.ToString(), false);
      }
    }

    //---------------------------------
    void StartScraping()
    {
      //prüfen ob Proxy Authorisierung nötig
      CheckProxy( _controlFileHandler.CurrentRoute.StartUrl);

      // Any proxy request is made before scraping starts.
      _scrapingHandler.StartScraping();
    }

    //-------------------------------------------------------------------------
    void UpdateProgress(int pageIndex, string pageId)
    {
      // For example, pageIndex 0 in a route of 5 pages gives "Seite 1 von 5" with progress value
      // 1.
      string message = string.Format("Seite {0} von {1}", pageIndex + 1, _controlFileHandler.CurrentRoute.Pages.Count);
      _scrapingHandler.UpdateProgressInfo(pageIndex + 1, message);
    }

    //---------------------------------------
    void HideWebViewForm()
    {
      if(_scrapingHandler != null)
        _scrapingHandler.HideForm();
    }

    //-----------------------------------
    void CloseWebViewForm()
    {
      if( _scrapingHandler != null)
        _scrapingHandler.CloseForm();
    }

    //---------------------------
    void CloseWebView()
    {
      CloseWebViewForm();
    }


    //-------------------------------------
    void CheckProxy( string url)
    {
      //prüfen ob Proxy Authorisierung nötig
      if (WebViewEnvironment.IsProxyAuthenticationRequired)
        AppSupport.DoProxyWebRequest( url);
    }


    //-------------------------------------
    public void SetProxyServerAutoDetect()
    {
      // Clears no stored host or credentials; SetProxyServer turns auto-detect off again.
      WebViewEnvironment.ProxyServerAutoDetect = true;
    }

    //----------------------------------------------------------
    public void SetProxyServer(string host, int port)
    {
      // Sends empty credentials, which replace any username and password set before.
      SetProxyServer(host, port, "", "");
    }

    //---------------------------------------------------------------------------
    public void SetProxyServer(string host, int port, string username, string password)
    {
      WebViewEnvironment.ProxyServerAutoDetect = false;    
      WebViewEnvironment.ProxyServerHost = host;
      WebViewEnvironment.ProxyServerPort = port;
      WebViewEnvironment.ProxyServerUsername = username;
      WebViewEnvironment.ProxyServerPassword = password;
    }

    //-----------------------------------------------------------------------
    public void StartWebRecording( string recordingPath, string recordingId, string startUrl)
    {
      StartWebRecording(recordingPath, recordingId, startUrl, null);
    }

    //-----------------------------------------------------------------------
    public void StartWebRecording(string recordingPath, string recordingId, string startUrl, List<CodeReplacement> replacements)
    {
      try
      {
        // Each recording gets its own log file, e.g. recordingId "r1" logs to r1.txt under
        // recordingPath.
        string logPath = Path.Combine(recordingPath, recordingId + ".txt");
        AppGlobal.WebRecordingLogger = new AppLogger(logPath, NLog.LogLevel.Info);

        WebRecordingForm frm = new WebRecordingForm( recordingPath, recordingId, startUrl, replacements);
        // Modeless, so this returns at once; only setup errors reach ProcessCompleted.
        frm.Show();
      }
      catch (Exception ex)
      {
        AppSupport.WriteErrorLog(ex);
        ProcessCompleted?.Invoke(this, new ProcessCompletedEventArgs() {IsSuccess = false, Error = ex });
      }
    }
    //-------------------------------------------------------------------------------------------------------------------------
    public System.Windows.Forms.DialogResult StartWebRecording( System.Windows.Forms.Form owner, string recordingPath, string recordingId, string startUrl, List<CodeReplacement> replacements)
    {
      System.Windows.Forms.DialogResult dlgResult = System.Windows.Forms.DialogResult.None;

      try
      {
        string logPath = Path.Combine( recordingPath, recordingId + ".txt");
        AppGlobal.WebRecordingLogger = new AppLogger( logPath, NLog.LogLevel.Info);

        WebRecordingForm frm = new WebRecordingForm( recordingPath, recordingId, startUrl, replacements);
        // Modal over owner; the form's result is returned, and Abort stands for an exception
        // during setup.
        dlgResult = frm.ShowDialog( owner);
      }
      catch (Exception ex)
      {
        AppSupport.WriteErrorLog(ex);
        dlgResult = System.Windows.Forms.DialogResult.Abort;
      }

      return dlgResult;
    }

    //-------------------------------------------------------------------------------------------
    public void ParseHtmlResult( string htmlSource, ResultDataType dataType)
    {
      // Parses at once on the caller's thread and reports through ResultDataParsed without any
      // scraping handler; Mapping is left unset.
      HtmlParser parser = new HtmlParser();
      HtmlResult result = parser.ParseResult( htmlSource, dataType);

      if (ResultDataParsed != null)
      {
        ResultDataParsed(this, new ResultDataParsedEventArgs()
        {
          ResultDataType = dataType,
          Data = result.Data,
          Header = result.Header
        });
      }
    }

    //---------------------------------------------------------------------------------------------------
    public void CheckControlElement(string htmlSource, ControlElement element)
    {
      // Loads the control file from Settings, then builds a handler on a new WebScrapingForm with
      // no event subscriptions, so results and errors of the check are not forwarded.
      LoadControlFile();

      WebScrapingForm frm = new WebScrapingForm();
      _scrapingHandler = new ScrapingHandler(frm, _controlFileHandler);

      _scrapingHandler.CheckControlElement(htmlSource, element);
    }

    //------------------------------------
    public void WriteLog( string message)
    {
      AppSupport.WriteLog( message);
    }
    //-------------------------------------------
    public void WriteDebugLog( string message)
    {
      AppSupport.WriteDebugLog( message);
    }
    //-------------------------------------------
    public void WriteErrorLog( string message)
    {
      AppSupport.WriteErrorLog( message);
    }

    //---------------------------
    public string GetLog()
    {
      string log = "";

      // Returns an empty string when no logger was set up.
      if( AppGlobal.AppLogger != null)
        log = AppGlobal.AppLogger.GetMemoryLog();

      return log;
    }
  }

  #region public

  //----------------
  public class ProcessCompletedEventArgs : EventArgs
  {
    /// <summary>
    /// IsSuccess and UserCanceled are both true only for no case; a user cancel comes with
    /// IsSuccess false.
    /// </summary>
    public bool IsSuccess { get; set; }
    public bool UserCanceled { get; set; }
    public Exception Error { get; set; }
  }
  //----------------
  public class ScrapingErrorOccurredEventArgs : EventArgs
  {
    public string Error { get; set; }
  }
  //-------------------
  public class ProcessErrorOccurredEventArgs : EventArgs
  {
    public Exception Error { get; set; }
  }

  //---------------------
  public class ControlFileLoadedEventArgs
  {
    public string ControlFileSource { get; set; }
    public string Version { get; set; }
    public string MinDllVersion { get; set; }

    public Exception Error { get; set;}
  }
  //-----------------------------
  public class ControlRouteCompletedEventArgs : EventArgs
  {

  }
  //--------------------------------
  public class NextControlPageLoadedEventArgs : EventArgs
  {
    public string PageId { get; set; }
    public int PageIndex { get; set; }
  }
  //------------------------------
  public class ResultDataParsedEventArgs : EventArgs
  {
    public ResultDataType ResultDataType { get; set; }
    public string Data { get; set; }
    public string Header { get; set; }
    public string Mapping { get; set; }
  }
  //------------------------------
  public class DownloadCompletedEventArgs : EventArgs
  {
    /// <summary>
    /// Defaults to an empty string so the InterruptReason comparison in the DownloadCompleted relay
    /// needs no null check.
    /// </summary>
    public string Url { get; set; } = "";


    public long BytesReceived { get; set; }
    public string ResultFilePath { get; set; } = "";
    public string InterruptReason { get; set; } = "";
  }
  //--------------------------------
  public class WebErrorOccurredEventArgs : EventArgs
  {
    public string WebErrorStatus { get; set; }
  }

  #endregion
}
