/*
 * Exercises control-file loading, walking and saving through ControlFileHandler, HTML parsing
 * through MibelixWebScraper, and the library's embedded resources. Every test touching the
 * library's global state runs its body through OnOwnThread, which queues it to one background
 * worker started by the static constructor. That worker first fills AppGlobal's thread-static
 * Settings and DataSourceValues if they are empty, then runs queued actions one after another.
 * Tests therefore share that thread's state; for example, the Anmeldename value set in one test
 * stays set for later ones. Results arrive through events, and the assertions right after each
 * call rely on the handlers having run by then.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.ExceptionServices;
using System.Threading;
using Mibelix.WebScraping;
using Mibelix.WebScraping.ControlFile;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Mibelix.Tests
{
  // 046 keeps Settings and DataSourceValues [ThreadStatic]; .NET fills them on the first thread that
  // touches them, Mono on none. So every test here runs on one own thread (as the program runs on its
  // UI thread), which sets them once if the runtime left them empty.
  // No WebView2 at run time: control files, HTML parsing and the embedded resources only.
  public class WebScrapingTests
  {
    /// <summary>
    /// One route, default, visits login then umsaetze; the login input's value
    /// datasource:Anmeldename is resolved from the stored values, umsaetze waits 500 and refers to
    /// datasource:PIN, and the mapping names three result columns.
    /// </summary>
    const string CONTROL_FILE =
      "<alfwebscraping version=\"2\" mindllversion=\"1.0\">" +
      "<routes><route name=\"default\" starturl=\"https://bank.example/login\"><pages><page id=\"login\" /><page id=\"umsaetze\" /></pages></route></routes>" +
      "<pages>" +
      "<page id=\"login\" url=\"https://bank.example/login\"><elements><element name=\"input\"><description>Anmeldename</description>" +
      "<attributes><id>user</id></attributes><actions><action type=\"input\" value=\"datasource:Anmeldename\" /></actions></element></elements></page>" +
      "<page id=\"umsaetze\" url=\"https://bank.example/umsaetze\" delay=\"500\"><elements><element name=\"pin\"><innertext>datasource:PIN</innertext></element></elements></page>" +
      "</pages>" +
      "<mappings><mapping routename=\"default\">Datum,Text,Betrag</mapping></mappings>" +
      "</alfwebscraping>";

    [Fact]
    public void Steuerdatei_LadenRouteDurchlaufenUndSpeichern()
    {
      OnOwnThread(() =>
      {
        // Replacing the only unset datasource reference with a literal text leaves nothing
        // unresolved, so loading reports no errors; the next test keeps it and gets the PIN error.
        string path = TempFile(CONTROL_FILE.Replace("datasource:PIN", "Kontostand"));
        // The value is stored on this worker thread and read by the handler, which resolves the
        // login action to max.
        new MibelixWebScraper().SetDataSourceValue(DataSourceKey.Anmeldename, "max");

        var handler = new ControlFileHandler();
        var errors = new List<string>();
        string version = null;
        int completed = 0;
        handler.ScrapingErrorOccurred += (s, e) => errors.Add(e.Error);
        handler.ControlFileLoaded += (s, e) => version = e.Version;
        handler.ControlRouteCompleted += (s, e) => completed++;

        // Load reports its version through ControlFileLoaded and problems through
        // ScrapingErrorOccurred rather than by throwing.
        handler.LoadControlFile(path, "default", false);
        Assert.Empty(errors);
        Assert.Equal("2", version);
        Assert.Equal(new[] { "Datum", "Text", "Betrag" }, handler.CurrentRouteMapping);

        // Each NextControlPage call moves to the route's next page: login, then umsaetze, then
        // false once the route is done.
        Assert.True(handler.NextControlPage());
        Assert.Equal("login", handler.CurrentPage.Id);
        Assert.Equal("user", handler.CurrentPage.Elements[0].Attributes.Id.Value);
        Assert.Equal("max", handler.CurrentPage.Elements[0].Actions[0].Value);
        Assert.Equal(ActionType.Input, handler.CurrentPage.Elements[0].Actions[0].Type);

        Assert.True(handler.NextControlPage());
        Assert.Equal("umsaetze", handler.CurrentPage.Id);
        Assert.Equal(1, handler.CurrentPageIndex);
        // ExecutionDelay follows the current page's delay attribute, here 500.
        Assert.Equal(500, handler.ExecutionDelay);

        // Running past the last page marks the route completed and raises ControlRouteCompleted
        // exactly once.
        Assert.False(handler.NextControlPage());
        Assert.True(handler.CurrentRouteCompleted);
        Assert.Equal(1, completed);

        // Save round trip: a page written by SaveControlFile reads back with its attributes and actions.
        var file = new Mibelix.WebScraping.ControlFile.ControlFile { Version = "3", Routes = new List<ControlRoute>(), Pages = new List<ControlPage>() };
        // A route named export refers to page p1, which carries a download action and two waiting
        // URLs joined by a bar.
        file.Routes.Add(new ControlRoute { Name = "export", StartUrl = "https://bank.example" });
        file.Routes[0].Pages.Add(new ControlRoutePage { Id = "p1" });
        var element = new ControlElement { Name = "a", HtmlData = "<a id=\"csv\">CSV</a>" };
        element.Attributes.Id = new ControlAttribute { Value = "csv" };
        element.Actions.Add(new ControlAction { Type = ActionType.Download });
        file.Pages.Add(new ControlPage { Id = "p1", Url = "https://bank.example/export", WaitingUrl = "https://bank.example/wait|https://bank.example/ok" });
        file.Pages[0].Elements.Add(element);

        // The file is saved and then loaded by a fresh handler for route export.
        string saved = Path.GetTempFileName();
        handler.SaveControlFile(saved, file);
        var reloaded = new ControlFileHandler();
        reloaded.LoadControlFile(saved, "export", false);
        Assert.True(reloaded.NextControlPage());
        ControlElement back = reloaded.CurrentPage.Elements[0];
        Assert.Equal("csv", back.Attributes.Id.Value);
        // HTML markup in HtmlData survives the write and read unchanged.
        Assert.Equal("<a id=\"csv\">CSV</a>", back.HtmlData);
        Assert.Equal(ActionType.Download, back.Actions[0].Type);
        // A page with WaitingUrl set reads back as a waiting page.
        Assert.True(reloaded.CurrentPage.IsWaitingPage);
        Assert.False(reloaded.NextControlPage());
        File.Delete(path);
        File.Delete(saved);
      });
    }

    [Fact]
    public void Steuerdatei_FehlendeRouteUndDataSourceWerteWerdenGemeldet()
    {
      OnOwnThread(() =>
      {
        string path = TempFile(CONTROL_FILE);
        var handler = new ControlFileHandler();
        var errors = new List<string>();
        handler.ScrapingErrorOccurred += (s, e) => errors.Add(e.Error);

        // The file has no route export, yet the unset PIN reference is still reported, so that
        // check runs over the pages whatever the route.
        handler.LoadControlFile(path, "export", false);

        // Route error first, then the data source error; Contains allows more text around the
        // second message.
        Assert.Equal(2, errors.Count);
        Assert.Equal("Route 'export' nicht gefunden.", errors[0]);
        Assert.Contains("DataSource-Wert 'PIN' wurde nicht gesetzt.", errors[1]);
        File.Delete(path);
      });
    }

    [Fact]
    public void Steuerdatei_FehlerhafteDateiLiefertNochDieVersion()
    {
      OnOwnThread(() =>
      {
        // The page's delay is not a number, so loading fails, while the root still carries version
        // 7 and minimum DLL version 9.9.
        string path = TempFile("<alfwebscraping version=\"7\" mindllversion=\"9.9\"><pages><page id=\"x\" delay=\"bald\" /></pages></alfwebscraping>");
        var handler = new ControlFileHandler();
        ControlFileLoadedEventArgs loaded = null;
        handler.ControlFileLoaded += (s, e) => loaded = e;

        // CheckControlFileVersion raises ControlFileLoaded with the version data even when the
        // file does not load.
        handler.CheckControlFileVersion(path);

        // A failed load leaves the handler without a control file.
        Assert.False(handler.HasControlFile);
        Assert.Equal("7", loaded.Version);
        Assert.Equal("9.9", loaded.MinDllVersion);
        Assert.NotNull(loaded.Error);
        File.Delete(path);
      });
    }

    // An empty control file (e.g. a failed download) is reported through ControlFileLoaded, not thrown.
    [Fact]
    public void Steuerdatei_LeereDateiWirdGemeldet()
    {
      OnOwnThread(() =>
      {
        string path = TempFile("");
        var handler = new ControlFileHandler();
        ControlFileLoadedEventArgs loaded = null;
        handler.ControlFileLoaded += (s, e) => loaded = e;

        handler.CheckControlFileVersion(path);

        // An empty file gives an empty version string and a non-null error.
        Assert.Equal("", loaded.Version);
        Assert.NotNull(loaded.Error);
        File.Delete(path);
      });
    }

    [Fact]
    public void HtmlParser_TabelleWirdZuKopfUndZeilen()
    {
      // The header comes from th cells; the two non-breaking spaces in the text cell collapse to
      // one space, and both colspan rows have fewer than three td cells.
      const string html = "<html><body><table>" +
        "<thead><tr><th>Datum</th><th>Text</th><th>Betrag</th></tr></thead>" +
        "<tbody><tr><td>01.02.2024</td><td>Miete&nbsp;&nbsp;Februar</td><td>-750,00 EUR</td></tr>" +
        "<tr><td colspan=\"2\">Summe</td><td>-750,00 EUR</td></tr><tr><td colspan=\"3\">Ende</td></tr></tbody>" +
        "</table></body></html>";

      // Header and Data come back as JSON array strings, parsed here with JArray.
      ResultDataParsedEventArgs result = Parse(html, ResultDataType.Sales);

      Assert.Equal(new[] { "Datum", "Text", "Betrag" }, JArray.Parse(result.Header).ToObject<string[]>());
      JArray rows = JArray.Parse(result.Data);
      Assert.Equal(1, rows.Count);   // rows with fewer than three cells are dropped
      Assert.Equal(new[] { "01.02.2024", "Miete Februar", "-750,00 EUR" }, rows[0].ToObject<string[]>());
    }

    [Fact]
    public void HtmlParser_SaldoVerbrauchtIstNegativ()
    {
      // Verbraucht marks a used amount, returned with a minus sign and its number text kept:
      // 1.234,56 EUR becomes -1.234,56 EUR.
      ResultDataParsedEventArgs result = Parse("<div><span>Kreditkarte</span> <span>Verbraucht 1.234,56 EUR</span></div>", ResultDataType.Balance);
      Assert.Equal(new[] { "-1.234,56 EUR" }, JArray.Parse(result.Data).ToObject<string[]>());

      // Text with an amount but without that keyword yields no balance at all.
      result = Parse("<div>Keine Angaben 12,00 EUR</div>", ResultDataType.Balance);
      Assert.Empty(JArray.Parse(result.Data));
    }

    [Fact]
    public void Ressourcen_SkriptUndIconsSindEingebettet()
    {
      // Reads resources only, so it runs on the test thread without OnOwnThread.
      var resources = new ResourceManager("Mibelix.WebScraping.Properties.Resources", typeof(MibelixWebScraper).Assembly);
      string script = resources.GetString("alfwebscraping");
      // every function ScriptManager calls in the page
      foreach (string name in new[] { "startMutationObserver", "setInputValue", "setSelectValue", "setClick", "navigateFromLinkUrl",
        "setEmptyAction", "setNonePointerMode", "setInputDelay", "setWebRecordingEventListener", "setWebRecordingResultEventListener",
        "printMibelixLogo", "logMibelixMessage" })
        Assert.Contains("function " + name + "(", script);
      Assert.NotNull(resources.GetString("ws50033300"));
      // BanCo10 must come back from the resources as an Icon object.
      Assert.IsType<System.Drawing.Icon>(resources.GetObject("BanCo10"));
    }

    /// <summary>
    /// result is set by the event handler on the worker; if ParseHtmlResult raises no event it
    /// stays null and the caller's asserts fail.
    /// </summary>
    static ResultDataParsedEventArgs Parse(string html, ResultDataType type)
    {
      ResultDataParsedEventArgs result = null;
      OnOwnThread(() =>
      {
        var scraper = new MibelixWebScraper();
        scraper.ResultDataParsed += (s, e) => result = e;
        scraper.ParseHtmlResult(html, type);
      });
      return result;
    }

    /// <summary>
    /// Writes UTF-8 without a byte order mark; empty content leaves an empty file.
    /// </summary>
    static string TempFile(string content)
    {
      string path = Path.GetTempFileName();
      File.WriteAllText(path, content);
      return path;
    }

    /// <summary>
    /// Unbounded queue with a single consumer, so queued actions run strictly in order.
    /// </summary>
    static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();

    /// <summary>
    /// Runs once, before the class is first used, and starts the only thread that ever runs queued
    /// actions.
    /// </summary>
    static WebScrapingTests()
    {
      new Thread(() =>
      {
        // GetValue on a thread-static field reads this thread's value, so the check and fill apply
        // to the worker only; CreateInstance with true also allows a non-public constructor.
        Type global = typeof(MibelixWebScraper).Assembly.GetType("Mibelix.WebScraping.App.AppGlobal");
        foreach (string name in new[] { "Settings", "DataSourceValues" })
        {
          FieldInfo field = global.GetField(name, BindingFlags.Static | BindingFlags.NonPublic);
          if (field.GetValue(null) == null)
            field.SetValue(null, Activator.CreateInstance(field.FieldType, true));
        }
        // GetConsumingEnumerable blocks waiting for work for the life of the process; IsBackground
        // lets the test host exit anyway, and OnOwnThread catches every exception, so a failing
        // test never ends this loop.
        foreach (Action action in Queue.GetConsumingEnumerable()) action();
      }) { IsBackground = true }.Start();
    }

    /// <summary>
    /// Blocks until the worker has run the action and rethrows its exception here; a queued action
    /// must not call OnOwnThread itself, because the single worker would then wait on its own queue
    /// forever.
    /// </summary>
    static void OnOwnThread(Action action)
    {
      Exception error = null;
      using (var done = new ManualResetEventSlim())
      {
        // finally sets the event even when the action throws, so the caller never hangs; error is
        // written before Set and read only after Wait returns.
        Queue.Add(() => { try { action(); } catch (Exception ex) { error = ex; } finally { done.Set(); } });
        done.Wait();
      }
      // ExceptionDispatchInfo rethrows on the test thread with the original stack trace, so xUnit
      // reports the real failure.
      if (error != null)
        ExceptionDispatchInfo.Capture(error).Throw();
    }
  }
}
