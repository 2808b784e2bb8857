/*
 * Runs one web-scraping fetch of bank transactions into the Global lists and reports whether any
 * data arrived. DoUmsaetze sets the paths and date range, then blocks in a ConnWin dialog. The
 * dialog's load callback, StartScrapingByForm, sets up the WebView2 scraper, loads and
 * version-checks the control file, fills in the login and date values and starts the scrape.
 * Scraper events log progress and parse JSON results or a downloaded CSV into Global.Umsaetze,
 * Global.UmsUngebucht or Global.Saldo. On completion they close the dialog so DoUmsaetze can
 * return IsSuccessful. Subclasses change the export file or control route in SetFileNames and the
 * row layouts in the two virtual JSON readers.
 */
using System;
using System.Linq;
using Mibelix.WebScraping;
using Newtonsoft.Json;
using System.Collections.Generic;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Import;
using Mibelix.WebScraping.ControlFile;
using Mibelix.Banco.Scraping.ScrapingService;
using System.Windows;
using Mibelix.WebScraping.Web;
using System.IO;
using System.Net.WebSockets;
using System.Windows.Documents;
using System.IO.Compression;

namespace Mibelix.Banco.Scraping
{
    internal class ScrapeBaseClass
    {
        /// <summary>
        /// Created in InitMibelixWebView while the dialog loads. DoUmsaetze reads its log after the
        /// dialog closes.
        /// </summary>
        private MibelixWebScraper mibelixWebScraper = null;
        private string logPath = "";
        private string userDataPath = "";
        protected string exportPath = "";
        private string controlPath = "";
        private string xmlFile = "";
        /// <summary>
        /// Result file name under exportPath. Subclasses may replace it in SetFileNames, which runs
        /// before SetSettings reads it.
        /// </summary>
        protected string exportFile = "SscExport.csv";

        /// <summary>
        /// Set only while the dialog is open. The progress and completion handlers check it before
        /// use, and DoUmsaetze clears it once ShowDialog returns.
        /// </summary>
        private ConnWin mfrm;
        protected string controlRoute = "";

        /// <summary>
        /// Becomes true when the scraper parses any result data or a downloaded result file exists.
        /// DoUmsaetze returns it.
        /// </summary>
        private bool IsSuccessful = false;
        /// <summary>
        /// Filled by the ControlFileLoaded handler. LoadControlFile treats a value still at 0 as a
        /// failed load.
        /// </summary>
        private int mControlFileVersion = 0;

        private string mMinDLLVersion = "";

        /// <summary>
        /// Folder prefix that is joined with the BLZ to name the control file on the server:
        /// "banco", the version digits and a backslash.
        /// </summary>
        private string BanCoServerVersion
        {
            get
            {
                return "banco" + BanCo.Version8DigitsShort.ToString() + "\\";
            }
        }

        const string API_KEY = "YOUR_API_KEY";


        /// <summary>
        /// Blocks until the dialog closes. Any exception is recorded as a critical error and gives
        /// false.
        /// </summary>
        public bool DoUmsaetze(string dataPath, string text)
        {
            try
            {
                this.controlPath = dataPath;
                this.logPath = Path.Combine(dataPath, "WebViewLog.txt");
                this.userDataPath = Path.Combine(dataPath, "webview2\\");
                this.exportPath = dataPath;

                this.xmlFile = "wv_" + Global.Zugang.BLZ + ".xml";
                this.controlRoute = "default";

                // Only for BLZ 10011001 does an empty start date default to one year before today.
                // Other banks keep an empty start date.
                if ( Global.Zugang.BLZ == "10011001" && String.IsNullOrEmpty(Global.VonDatum)) 
                {
                    DateTime date = DateTime.Today;
                    date = date.AddYears(-1);
                    Global.VonDatum = date.ToString("dd.MM.yyyy");
                }

                // An empty end date defaults to today, in the same dd.MM.yyyy form as the start
                // date.
                if (String.IsNullOrEmpty(Global.BisDatum))
                {
                    DateTime date = DateTime.Now;
                    Global.BisDatum = date.ToString("dd.MM.yyyy");
                }

                Log.Add("DoUmsaetze: Von Datum   " + Global.VonDatum);
                Log.Add("DoUmsaetze: Bis Datum   " + Global.BisDatum);

                // Only the booked list is reset here. The JSON and CSV readers fill it during the
                // scrape.
                Global.Umsaetze = new List<Parser.MibelixUmsatz>();
                // ShowDialog blocks until a handler calls DoClose or the user cancels. The scrape
                // itself is started from the window's Loaded event through StartScrapingByForm.
                mfrm = new ConnWin(text, "Initialisieren", new ConnWin.CallbackStart(this.StartScrapingByForm));

                mfrm.ShowDialog();
                Log.Add("  Form closed");

                Log.Add("-------------------mibelixWebScraping-Log------------------");
                Log.Add(mibelixWebScraper.GetLog());
                Log.Add("-------------------mibelixWebScraping-Log Ende------------------");

                mfrm = null;

                return this.IsSuccessful;
            }
            catch (Exception ex)
            {
                Global.Error.AddError("DoUmsaetze Error: " + ex.Message + "|" + ex.StackTrace, errCodes.Critical);
                return false;
            }
        }

        /// <summary>
        /// Gives the scraper a log file only when Global.WriteLogFile is set. It wires all five
        /// handlers before any control file is loaded, so the version and result events reach this
        /// class.
        /// </summary>
        private void InitMibelixWebView()
        {
            if (Global.WriteLogFile)
            {
                mibelixWebScraper = new MibelixWebScraper(logPath);
            }
            else
            {
                mibelixWebScraper = new MibelixWebScraper(null);
            }

            mibelixWebScraper.Settings.MibelixProgram = MibelixProgram.BanCo;
            mibelixWebScraper.Settings.BanCoVersion = BanCoVersion.BanCo10;

            mibelixWebScraper.ControlFileLoaded += MibelixWebScraper_ControlFileLoaded;
            mibelixWebScraper.NextControlPageLoaded += MibelixWebScraper_NextControlPageLoaded;
            mibelixWebScraper.ResultDataParsed += MibelixWebScraper_ResultDataParsed;
            mibelixWebScraper.DownloadCompleted += MibelixWebScraper_DownloadCompleted;
            mibelixWebScraper.ProcessCompleted += MibelixWebScraper_ProcessCompleted;

            mibelixWebScraper.Settings.IsWebViewReadOnly = true;
            mibelixWebScraper.Settings.IsWebViewReadOnlyInfoVisible = true;
            mibelixWebScraper.Settings.ActionTimeout = 20000;
        }

        /// <summary>
        /// Must run before InitMibelixWebView so the scraper's browser picks up the user data
        /// folder.
        /// </summary>
        private void SetWebViewEnvironment()
        {
            SetUserDataPath();
        }

        private void SetUserDataPath()
        {
            // Set on the WebViewEnvironment type itself rather than on a scraper instance, so it
            // has to be in place before the scraper is built.
            WebViewEnvironment.UserDataPath = userDataPath;
        }

        /// <summary>
        /// Hook for subclasses. It runs after the scraper exists and before SetSettings, so changes
        /// to exportFile and controlRoute made here are the ones passed to the scraper.
        /// </summary>
        protected virtual void SetFileNames()
        {
        }

        private void SetProxyServer()
        {
            WebViewEnvironment.ProxyServerHost = "192.168.74.XX";
            WebViewEnvironment.ProxyServerPort = 3128;
            WebViewEnvironment.ProxyServerUsername = "name";
            WebViewEnvironment.ProxyServerPassword = "pass";
        }

        /// <summary>
        /// Stores the loaded file's version and minimum DLL version. LoadControlFile reads both
        /// right after each call to mibelixWebScraper.LoadControlFile.
        /// </summary>
        private void MibelixWebScraper_ControlFileLoaded(object sender, ControlFileLoadedEventArgs e)
        {
            // version and minDllVersion are properties defined in the
            // the control file settings (<info />), 

            Log.Add("Control-File: Version = " + e.Version);
            Log.Add("Control-File: Min-Version = " + e.MinDllVersion);

            mControlFileVersion = MibelixProcs.StringToInt(e.Version);
            mMinDLLVersion = e.MinDllVersion;
        }

        private void MibelixWebScraper_NextControlPageLoaded(object sender, NextControlPageLoadedEventArgs e)
        {
            if (mfrm != null)
            {
                mfrm.AppendText("Schritt: " + e.PageIndex.ToString());
            }
        }

        private void MibelixWebScraper_ResultDataParsed(object sender, ResultDataParsedEventArgs e)
        {


            Log.Add("MibelixWebScraper_ResultDataParsed");

            Log.Add("MibelixWebScraper_ResultDataParsed: " + e.ResultDataType.ToString());
            Log.Add(e.Data);

            this.IsSuccessful = true;

            // Success is already set before the type is checked. Balance data updates the saldo,
            // and booked and pending sales go to their own readers. Any other type is only logged.
            if (e.ResultDataType == Mibelix.WebScraping.ControlFile.ResultDataType.Balance)
            {
                Procs.GetSaldoFromNode(e.Data);

                Log.Add("ReadSaldo: Saldo = " + Global.Saldo.Wert );
            }
            else if ( e.ResultDataType == ResultDataType.Sales)
            {
                ReadUmsFromJson(e.Data);
            }
            else if (e.ResultDataType == ResultDataType.PendingSales)
            {
                ReadVorgemerktFromJson(e.Data);
            }
        }

        private void MibelixWebScraper_DownloadCompleted(object sender, DownloadCompletedEventArgs e)
        {
            // The downloaded file is parsed right away, and ReadUmsFromCsv replaces
            // Global.Umsaetze rather than adding to it.
            mfrm.AppendText("DownloadCompleted: " + e.ResultFilePath);

            ReadUmsFromCsv(e.ResultFilePath);
        }

        private void MibelixWebScraper_ProcessCompleted(object sender, ProcessCompletedEventArgs e)
        {
            // A failed run adds its error text to the log line. Either way the dialog is closed,
            // which lets DoUmsaetze return.
            string s = "MibelixWebScraper_ProcessCompleted: " + (e.IsSuccess).ToString();
            if (!(e.IsSuccess))
            {
                s = s + ": " + e.Error.ToString();
            }

            Log.Add(s);

            if (mfrm != null)
            {
                mfrm.DoClose();
            }
        }

        /// <summary>
        /// Order matters: the user data path is set before the scraper is built, and SetFileNames
        /// runs before SetSettings. The control file must pass LoadControlFile before credentials
        /// are set and scraping starts.
        /// </summary>
        private void StartScrapingByForm()
        {
            SetWebViewEnvironment();
            InitMibelixWebView();

            // A null or empty WebView2 runtime version means the runtime is not installed. The
            // user is then told, a critical error is recorded and the dialog is closed, so
            // DoUmsaetze returns false.
            if (mibelixWebScraper != null && mibelixWebScraper.WebView2RuntimeVersion != null && mibelixWebScraper.WebView2RuntimeVersion != "")
            {
                Log.Add("WebViewRuntimeVersion : " + mibelixWebScraper.WebView2RuntimeVersion);

                SetFileNames();
                SetSettings();

                if (LoadControlFile())
                {
                    SetDataSourceValues();
                    StartScraping();
                }
                else
                {
                    if ( mfrm != null)
                    {
                        mfrm.DoClose();
                    }
                }
            }
            else
            {
                Log.Add("Fehler: mibelixWebScraper = null: " + (mibelixWebScraper == null).ToString());
                if (mibelixWebScraper != null)
                {
                    Log.Add("      : WebViewRuntimeVersion : " + (mibelixWebScraper.WebView2RuntimeVersion == null).ToString());
                }
                System.Windows.MessageBox.Show("Die benötigte Komponente (Microsoft Edge Webview Runtime) ist noch nicht installiert." + Environment.NewLine +
                                    "Sobald diese installiert ist können Sie den Abruf neu versuchen.", "Screenscraping Abruf");

                Global.Error.AddError("Benötigte Komponente noch nicht installiert.", errCodes.Critical);

                mfrm.DoClose();
            }
        }

        /// <summary>
        /// The control file is wv_ plus the BLZ plus .xml in the data folder, and the result file
        /// is exportFile in exportPath.
        /// </summary>
        private void SetSettings()
        {
            string file = Path.Combine(this.controlPath, xmlFile);
            string exportfile = Path.Combine(exportPath, exportFile);

            mibelixWebScraper.Settings.ControlFilePath = file;
            mibelixWebScraper.Settings.ResultFilePath = exportfile;
            mibelixWebScraper.Settings.ControlRoute = controlRoute;
            mibelixWebScraper.Settings.IsWebViewFormVisible = true;
            mibelixWebScraper.Settings.ExecutionDelay = 2500;

            // Extended logging switches the scraper to debug execution mode.
            if (Global.ExtendedLog)
            {
                this.mibelixWebScraper.SetExecutionMode(ExecutionMode.Debug);
            }
        }

        /// <summary>
        /// Passes the account credentials, account numbers and date range to the scraper under the
        /// DataSourceKey names as strings.
        /// </summary>
        private void SetDataSourceValues()
        {
            mibelixWebScraper.SetDataSourceValue(DataSourceKey.Anmeldename.ToString(), Global.Zugang.Username);
            mibelixWebScraper.SetDataSourceValue(DataSourceKey.Passwort.ToString(), Global.Zugang.Password);
            mibelixWebScraper.SetDataSourceValue(DataSourceKey.Startdatum.ToString(), Global.VonDatum);
            mibelixWebScraper.SetDataSourceValue(DataSourceKey.Enddatum.ToString(), Global.BisDatum);
            mibelixWebScraper.SetDataSourceValue(DataSourceKey.Kontonummer.ToString(), Global.Zugang.AccountNr);
            mibelixWebScraper.SetDataSourceValue(DataSourceKey.Iban.ToString(), Global.Zugang.Iban);

        }

        /// <summary>
        /// Returns true only when all of these hold: a control file with a non-zero version is
        /// loaded, its minimum DLL version is not above this DLL's, and the server sends no extra
        /// message. Each failure sets Global.Error for the caller.
        /// </summary>
        private bool LoadControlFile()
        {
            mfrm.AppendText("Steuerdatei laden");

            string controlFile = mibelixWebScraper.Settings.ControlFilePath;

            ScrapingControlFile service = new ScrapingControlFile();

            // A missing local file is fetched first. If that download fails, the check after the
            // server query finds no file and returns false.
            if (!File.Exists(controlFile))
            {
                Log.Add("Steuerdatei existiert nicht");
                DownloadControlFile(service, controlFile);
            }

            Log.Add("Steuerdatei laden");
            mibelixWebScraper.LoadControlFile(controlFile);

            try
            {
                // Compares the server's version with the one the handler just stored; for example,
                // local 5 and server 6 triggers a new download and reload. Errors from the server
                // are only logged, and the local file is kept.
                int serverversion = service.getActualControlFileVersion(API_KEY, ProgramType.eBanco, BanCoServerVersion + Global.Zugang.BLZ);

                Log.Add("Steuerdatei Version auf Server = " + serverversion.ToString());

                if (serverversion > this.mControlFileVersion)
                {
                    mfrm.AppendText("Steuerdatei veraltet");

                    Log.Add("Steuerdatei veraltet " + mControlFileVersion.ToString());
                    DownloadControlFile(service, controlFile);

                    Log.Add("Steuerdatei neu laden");
                    mfrm.AppendText("Steuerdatei neu laden");
                    mibelixWebScraper.LoadControlFile(controlFile);
                }
            }
            catch (Exception ex)
            {
                Log.Add("Fehler bei Version auf Server: " + ex.ToString()); 
            }


            // Fails when no file could be written or the handler never stored a non-zero version.
            if (!File.Exists( controlFile) || this.mControlFileVersion == 0)
            {
                Global.Error.Code = errCodes.Critical;
                Global.Error.Text = "Steuerdatei konnte nicht geladen werden.";
                Log.Add("Steuerdatei nicht vorhanden oder nicht geladen");
                return false;
            }

            int minVersion = MibelixProcs.StringToInt(this.mMinDLLVersion.Replace(".", ""));
            int dllVersion = Global.DllVersion4Digits;

            Log.Add("minVersion = " + minVersion.ToString() + " / dllVersion = " + dllVersion.ToString());

            if ( minVersion > dllVersion )
            {
                Global.Error.Code = errCodes.ImportantMsg;
                // Update text from the server is preferred. An empty or failed lookup falls back
                // to a generic message naming the required version.
                string text = GetUpdateInformation(service);
                if (String.IsNullOrEmpty(text))
                {
                    Global.Error.Text = "Sie benötigen ein Update auf Version " + this.mMinDLLVersion;
                }
                else
                {
                    Global.Error.Text = text;
                }
                return false;
            }

            // Any non-empty extra message from the server stops the fetch and reaches the user
            // through Global.Error as an important message.
            if (GetExtraInformation(service))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Overwrites the local file only when the server reports a version above 0. Exceptions are
        /// logged and swallowed, leaving the file as it was.
        /// </summary>
        private void DownloadControlFile(ScrapingControlFile service, string file)
        {
            try
            {
                mfrm.AppendText("Steuerdatei vom Server laden");
                Response response = service.getActualControlFile(API_KEY, ProgramType.eBanco, BanCoServerVersion + Global.Zugang.BLZ);

                if (response.Version > 0)
                {
                    File.WriteAllText(file, response.ControlFileContent);
                }
            }
            catch (Exception ex)
            {
                Log.Add("DownloadControlFile: " + ex.ToString());
            }
        }

        private bool GetExtraInformation(ScrapingControlFile service)
        {
            try
            {
                string extraInfo = service.getExtraInformation(API_KEY, ProgramType.eBanco, Global.Zugang.BLZ);
                if (!String.IsNullOrEmpty(extraInfo))
                {
                    Global.Error.Code = errCodes.ImportantMsg;
                    Global.Error.Text = extraInfo;
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Add("GetExtraInformation: " + ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// Returns an empty string when the call throws, which LoadControlFile treats the same as
        /// having no update text.
        /// </summary>
        private string GetUpdateInformation(ScrapingControlFile service)
        {
            try
            {
                string updateInfo = service.getUpdateInformation(API_KEY, ProgramType.eBanco, Global.Zugang.BLZ);
                return updateInfo;
            }
            catch (Exception ex)

            {
                Log.Add("DownloadControlFile: " + ex.ToString());
            }

            return "";
        }
        private void StartScraping()
        {
            mibelixWebScraper.DoScraping();
        }

        /// <summary>
        /// Each row is a list of strings: purpose, amount and optionally a booking date. Rows with
        /// fewer than two entries are logged and skipped.
        /// </summary>
        protected virtual void ReadUmsFromJson(string json)
        {
            List<List<string>> mySales = JsonConvert.DeserializeObject<List<List<string>>>(json);
            string lastdate = "";

            if (mySales == null)
            {
                Log.Add("  JsonConvert = null");
            }
            else
            {
                foreach (List<string> item in mySales)
                {
                    if (item.Count > 1)
                    {
                       
                        MibelixUmsatz ums = new MibelixUmsatz();

                        // Zweck
                        ums.VWZ.Add(item[0]);

                        // Betrag
                        // 2 Monaco-CreditCard_20230126.json = 766.0
                        // 3 Monaco-CreditCard_20230126.json = -6.00 EUR / 9198.00 EUR

                        string betrag = item[1];

                        // With "-6.00 EUR / 9198.00 EUR" the slash is at index 10 and the length
                        // is 23. The 12 characters after the slash go to MibelixProcs.Right for
                        // the purpose, and Left keeps the first 10 for the amount.
                        if ( betrag.Contains("/"))
                        {
                            // bei Kreditkarte wird hier einmal der offene Betrag bei Fälligkeit und danach der aktuelle 
                            // Kredit rahmen angezeigt. 
                            int loc = betrag.IndexOf("/");
                            // At least two characters must follow the slash. Otherwise nothing is
                            // added to the purpose, but the amount is still cut at the slash.
                            if ( loc < betrag.Length - 2)
                            {
                                ums.VWZ.Add(MibelixProcs.Right(betrag, betrag.Length - loc - 1));
                            }
                            betrag = MibelixProcs.Left(betrag, loc);
                        }

                        Procs.GetAmount(betrag, ref ums); 

                        // Datum
                        if (item.Count > 2)
                        {
                            Procs.GetBuchung(item[2], ref ums);
                            lastdate = ums.Buchungsdatum;
                        }
                        else
                        {
                            // A row without a date reuses the last dated row's booking date, or an
                            // empty string if no dated row came before it.
                            ums.Buchungsdatum = lastdate;
                        }

                        Global.Umsaetze.Add(ums);
                    }
                    else
                    {
                        Log.Add("ReadUmsFromJson: item.Count = " + item.Count.ToString());
                        Log.Add("ReadUmsFromJson: item = " + item );
                    }
                }
            }
        }
        
       
        /// <summary>
        /// Same row layout, amount splitting and date carry-over as ReadUmsFromJson, but entries
        /// are added to Global.UmsUngebucht and each date is logged.
        /// </summary>
        protected virtual void ReadVorgemerktFromJson(string json)
        {
            Log.Add("ReadVorgemerktFromJson");

            List<List<string>> mySales = JsonConvert.DeserializeObject<List<List<string>>>(json);
            string lastdate = "";

            if (mySales == null)
            {
                Log.Add("  JsonConvert = null");
            }
            else
            {
                Log.Add("ReadVorgemerkt: mySales.Count = " + mySales.Count.ToString());


                foreach (List<string> item in mySales)
                {

                    if (item.Count > 1)
                    {
                         
                        MibelixUmsatz ums = new MibelixUmsatz();

                        // Zweck
                        ums.VWZ.Add(item[0]);

                        // Betrag
                        // 2 Monaco-CreditCard_20230126.json = 766.0
                        // 3 Monaco-CreditCard_20230126.json = -6.00 EUR / 9198.00 EUR

                        string betrag = item[1];

                        if ( betrag.Contains("/"))
                        {
                            // bei Kreditkarte wird hier einmal der offene Betrag bei Fälligkeit und danach der aktuelle 
                            // Kredit rahmen angezeigt. 
                            int loc = betrag.IndexOf("/");
                            if ( loc < betrag.Length - 2)
                            {
                                ums.VWZ.Add(MibelixProcs.Right(betrag, betrag.Length - loc - 1));
                            }
                            betrag = MibelixProcs.Left(betrag, loc);
                        }

                        Procs.GetAmount(betrag, ref ums); 

                        // Datum
                        if (item.Count > 2)
                        {
                            Procs.GetBuchung(item[2], ref ums);
                            lastdate = ums.Buchungsdatum;
                        }
                        else
                        {
                            ums.Buchungsdatum = lastdate;
                        }

                        Log.Add("ReadVorgemerkt: Datum = " + ums.Buchungsdatum);

                        Global.UmsUngebucht.Add(ums);
                    }
                    else
                    {
                        Log.Add("ReadVorgemerkt: item.Count = " + item.Count.ToString());
                        Log.Add("ReadVorgemerkt: item = " + item);
                    }
                }
            }
        }

        /// <summary>
        /// Reads a downloaded result file, keeps only the entries in the requested period and
        /// replaces Global.Umsaetze with them. A missing file changes nothing.
        /// </summary>
        private void ReadUmsFromCsv(string file)
        {
            // CSV-Datei aus HVB / Unicredit

            try
            {
                Log.Add("ReadUmsFromCsv: Start");

                if (File.Exists(file))
                {
                    // Success is set as soon as the file exists, even if its content turns out to
                    // be an error message.
                    this.IsSuccessful = true;
                    Log.Add("ReadUmsFromCsv: File = " + file);

                    string content = File.ReadAllText(file);

                    Log.AddSeparator();
                    Log.Add("Inhalt CSV-Datei:");
                    Log.AddWithoutDatum(content);
                    Log.AddSeparator();

                    // When the content holds the bank's error about the account open date, the
                    // import ends with a hint to choose a later start date. The file is then kept,
                    // not deleted.
                    if ( content.Contains("from must be equal or after account open date"))
                    {
                        MessageBox.Show("Der Abruf kann erst ab dem Eröffnungsdatum des Kontos erfolgen. Bitte führen Sie den Abruf erneut durch und wählen Sie als erstmaliges Datum ein passendes Datum" + Environment.NewLine + content,
                                        "Ungültiges erstmaliges Datum", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    ElleRa import = new ElleRa(file, "");
                    List<MibelixUmsatz> list = import.GetScreenscrapingUms();

                    Log.Add("ReadUmsFromCsv: in CSV: Umsätze.Count = " + list.Count.ToString());

                    Log.AddSeparator();
                    Log.Add("Import-Protokoll:");
                    Log.AddWithoutDatum(import.Protokoll);
                    Log.AddSeparator();

                    if ((Global.Zugang.BLZ == "50033300" || Global.Zugang.BLZ == "27020000" || Global.Zugang.BLZ == "12030000")) // HYPO: Saldo nur im CSV enthalten
                    {
                        Log.Add("ReadUmsFromCsv: Saldo = " + import.SSCSaldo);
                        Global.Saldo.Wert = import.SSCSaldo;
                    }

                    List<MibelixUmsatz> list2 = new List<MibelixUmsatz>();

                    foreach (var item in list)
                    {
                        if ( Procs.IsBuchungInZeitraum(item))
                        {
                            // Das Programm kann zu früh wieder ins CSV reinexportieren.
                            list2.Add(item);
                        }
                    }

                    Log.Add("ReadUmsFromCsv: im Zeitraum: Umsätze.Count = " + list2.Count.ToString());

                    // Replaces rather than appends, so entries parsed from JSON earlier in this
                    // run are dropped.
                    Global.Umsaetze = list2;
                    Log.Add("ReadUmsFromCsv: CSV-Datei löschen");
                    // Deleted only after a full import. The early return above and any exception
                    // leave the file in place.
                    File.Delete(file);
                }

                Log.Add("ReadUmsFromCsv: Ende");
            }
            catch (Exception ex)
            {
                // The error is shown and logged together with the current and assembly
                // directories. The method then returns normally, so the scrape goes on.
                System.Windows.MessageBox.Show("Fehler beim Lesen der Umsätze aus CSV-Datei:\n" + ex.Message, "Screenscraping.ReadUmsFromCsv", MessageBoxButton.OK, MessageBoxImage.Error);
                Log.Add("ReadUmsFromCsv: " + ex.ToString());
                Log.Add("Current Dir : " + System.IO.Directory.GetCurrentDirectory());
                Log.Add("Assembly Dir: " + System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));
            }
        }
    }
}
