/*
 * Runs the import wizard window, and also a windowless screen-scraping parse of transactions. The
 * constructor chosen sets the mode. The database constructors go through InitialiseImport and
 * Init. These load accounts, categories and creditor IDs into Global, register the wizard button
 * handlers, resolve the file paths and call SetImport to build the page sequence for
 * Global.gImport. InsertField, AddOption, InsertOption and AddRemovePage later cut and rebuild the
 * tail of that sequence. Nearly all state lives in static Global fields shared with the pages and
 * the parser, so Window_Closed resets the mode flags for the next run.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using Mibelix.Banco.WpfControls;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Mibelix.Banco.Import
{
    /// <summary>
    /// The Import wizard main object
    /// </summary>
    public partial class ElleRa : System.Windows.Window
    {
        #region members

        /// <summary>
        /// The ten page objects are created by field initializers, which run before any constructor
        /// body. This lets InitialiseImport set their radio buttons and visibility before
        /// InitializeComponent and Init are called. SetImport and the page-editing methods reuse
        /// these same instances whenever they rebuild the page list.
        /// </summary>
        public Start s = new Start();
        public Konto k = new Konto();
        public Format f = new Format();
        public Felder fe = new Felder();
        public Datei d = new Datei();        
        public Info i = new Info();
        public Option o = new Option();
        public Vorschau v = new Vorschau();
        public GespImport g = new GespImport();
        public AutoImport a = new AutoImport();
        #endregion
        #region constructors

        /// <summary>
        /// elleRa ctor
        /// </summary>
        public ElleRa()
        {
            // This constructor only loads the XAML: Init is not run, so no pages are added, no
            // handlers are wired and no Global state is set.
            InitializeComponent();            
        }

        /// <summary>
        /// Global.gDB must be set before Init, because Init loads accounts, categories and creditor
        /// IDs through it. Unlike InitialiseImport, this path leaves gImport and the MultiPay and
        /// OPOS flags as they are.
        /// </summary>
        public ElleRa(Mibelix.Banco.Db.Connection db)
        {
            InitializeComponent();
            Global.gDB = db;
            Init();
        }

        /// <summary>
        /// The supplied accounts and signature are stored in Global before the import is
        /// initialised. Window_Closed resets gSignatur to empty afterwards.
        /// </summary>
        public ElleRa(Mibelix.Banco.Db.Connection db, string sOption, MibelixKonten Konten, string Signatur = "" )
        {
            Global.gKonten = Konten;
            Global.gSignatur = Signatur;
            InitialiseImport(db, sOption);                        
        }

        /// <summary>
        /// This works like the previous constructor but leaves Global.gKonten and Global.gSignatur
        /// untouched.
        /// </summary>
        public ElleRa(Mibelix.Banco.Db.Connection db, string sOption)
        {            
            InitialiseImport(db, sOption);
        }

        /// <summary>
        /// Builds the wizard through InitialiseImport, marks the run with gbGespImport and stores
        /// the callback. It then runs Import.DoAutoImport only when sOption is exactly "auto"; any
        /// other option returns false. With "auto", InitialiseImport takes its plain branch. The
        /// window is closed before returning in both cases.
        /// </summary>
        public bool DoAutoImport(Mibelix.Banco.Db.Connection db, string sOption, Global.CallbackDelegate callback)
        {            
            bool bRes = false;
            InitialiseImport(db, sOption);
            Global.gDB = db;
            Global.gfrmImport = this;            
            Global.mCallback = callback;
            Global.gbGespImport = true;
            if (sOption == "auto")
            {
                // Init ran already in InitialiseImport; a second one adds the pages again.
                bRes = Import.DoAutoImport();
            }
            Close();            
            return bRes;
        }

        /// <summary>
        /// Screen-scraping mode parses sImportFile into Global.gUms without showing the wizard.
        /// gImport is switched to Screenscraping for the duration, so Init skips page building and
        /// database loading, and the previous value is restored at the end. The results are exposed
        /// through GetScreenscrapingUms, SSCSaldo, Result, ResultString and Protokoll.
        /// </summary>
        public ElleRa(string sImportFile, string sKonto = "")
        {                    
            InitializeComponent();
            Global.eImport eImportPrev = Global.gImport;
            Global.gImport = Global.eImport.Screenscraping;
            // The log header comes from the version resource and last write time of ValnoZo.dll in
            // the current working directory, not the executable's folder.
            // FileVersionInfo.GetVersionInfo throws FileNotFoundException if the file is not
            // there.
            string sExe = System.IO.Directory.GetCurrentDirectory() + "\\ValnoZo.dll";
            FileVersionInfo v = FileVersionInfo.GetVersionInfo(sExe);
            FileInfo fi = new FileInfo(sExe);
            Global.gsLog = "File: " + v.FileDescription + ", Version number: " + v.FileVersion + ", LastWriteTime = " + fi.LastWriteTime.ToString() + "\r\n";
            Global.gsSSCKonto = sKonto;
            // Only the last four characters of the account go into the log. For example,
            // "DE0012345678" logs "5678", while an account of four characters or fewer is logged
            // whole.
            if (sKonto.Length > 4) Global.gsLog += "Import Screenscraping Umsätze : " + sKonto.Substring(sKonto.Length - 4) + Environment.NewLine;
            else Global.gsLog += "Import Screenscraping Umsätze : " + sKonto + Environment.NewLine;
            Init();
            Import.mbAllocateFields = true;
            Import.ParseUms(sImportFile);
            // The scraped closing balance, when present, is written only to the first
            // transaction's SchlussSaldo. With no parsed transactions it is dropped.
            if (!string.IsNullOrEmpty(Global.mmSaldo) && Global.gUms.Count > 0)
            {
                Global.gUms[0].SchlussSaldo.Wert = Global.mmSaldo;
            }
            foreach (var ums in Global.gUms)
            {
                string sRepl = ums.VWZ.AsString;
                // Each pass turns double spaces into single ones, so a run of n spaces becomes
                // ceil(n/2). Eight spaces go 8, 4, 2, 1, but nine go 9, 5, 3, 2, so runs longer
                // than eight keep more than one space.
                for (int ix = 0; ix < 3; ix++)
                    sRepl =  sRepl.Replace("  ", " ");
                ums.VWZ.AsString = sRepl;                
            }           
            Global.gsResult += Environment.NewLine + "End Parsen: Count: " + Global.gUms.Count.ToString();
            Global.gImport = eImportPrev;
            // The window is closed without being shown; the parsed transactions stay in Global.
            Close();            
        }

        /// <summary>
        /// Returns the shared Global.gUms list itself, not a copy, after logging its count to
        /// gsResult.
        /// </summary>
        public List<Mibelix.Banco.Parser.MibelixUmsatz> GetScreenscrapingUms()
        {
            Global.gsResult += Environment.NewLine + "Global.gUms " + Global.gUms.Count.ToString();
            return Global.gUms;
        }

        public string SSCSaldo
        {
            // Every "--" is removed from the saldo text, so "--250,00" becomes "250,00".
            get { return Global.mmSaldo.Replace("--", ""); }
        }

        /// <summary>
        /// Result, ResultString and Protokoll read shared Global fields, so they show the latest
        /// run in the process, not only this instance's.
        /// </summary>
        public int Result
        {
            get
            { 
                return Global.gResult;                    
            }
        }

        public string ResultString
        {
            get
            {
                return Global.gsResult;
            }
        }

        public string Protokoll
        {
            get
            {
                return Global.gsLog;
            }
        }
        #endregion
        /// <summary>
        /// Resets the MultiPay and OPOS flags first. For "multipay" or "opos" it presets the Start
        /// page's radio button and Global.gImport before Init, so SetImport builds the matching
        /// page list. It then moves the wizard past the Start page with button 0 disabled. Any
        /// other option gets the plain setup, with gImport left as it was.
        /// </summary>
        private void InitialiseImport(Mibelix.Banco.Db.Connection db, string sOption)
        {            
            Global.gbMultiPay = false;
            Global.gbOPOS = false;
            if (sOption == "multipay")
            { 
                Global.gbMultiPay = true;
                s.rbZahlungen.IsChecked = true;
                Global.gImport = Global.eImport.Zahlung;
                InitializeComponent();
                Global.gDB = db;                
                Init();
                // These wizard calls need the pages Init has just added, so they must follow it.
                wiz.Enable(0, false);
                wiz.WeiterClick();
                wiz.EnableButton(0, false);
                o.SetMultipay();               
            } else if (sOption == "opos")
            {
                Global.gbOPOS = true;
                s.rbOPOS.IsChecked = true;
                k.rbAutoKonto.Visibility = Visibility.Collapsed;
                Global.gImport = Global.eImport.OPOS;
                InitializeComponent();
                Global.gDB = db;
                Init();
                wiz.Enable(0, false);
                wiz.WeiterClick();
                wiz.EnableButton(0, false);
            }
            else
            {
                InitializeComponent();
                Global.gDB = db;
                Init();
            }
        }

        #region eventhandler

        /// <summary>
        /// Ties the window to the wizard's owner, size limits and colours. Unless running as a
        /// screen scraper, it then does the full wizard setup. The order in that branch matters:
        /// gBancoPathFlag is set before SetImportPath reads it, and SetPaths fills gsPathAppData,
        /// which SetImportPath falls back to. SetImport runs last because it depends on gImport,
        /// which may still change to Empfänger when no account exists.
        /// </summary>
        private void Init()
        {
            this.Owner = wiz.Owner;
            Global.gfrmImport = this;
            this.MaxWidth = wiz.MaxWidth;
            this.MaxHeight = wiz.MaxHeight;
            Global.gKontoID = Convert.ToInt16(BralaLia.GetSetting(BralaLia.mibelixSettings.AllOpt_LetztesKonto));
            this.Resources[System.Windows.SystemColors.HighlightBrushKey] = wiz.GridColors.ZeileMarkiert;
            this.Resources[System.Windows.SystemColors.InactiveSelectionHighlightBrushKey] = wiz.GridColors.ZeileMarkiert;
            SetGridLayout(fe.grdBanCo, true);
            SetGridLayout(fe.grdIn, true);
            SetGridLayout(fe.grdZuord, true);
            SetGridLayout(v.grdVorschau, false);
            SetGridLayout(g.grdImport, true);            

            if (Global.gImport != Global.eImport.Screenscraping)
            {
                wiz.BtnCloseClicked += OnWizardCloseClick;
                wiz.BtnFinishClicked += OnWizardFinishClick;
                wiz.BtnBackClicked += OnWizardBackClick;
                wiz.AddPage("Start", s, "");
                // Accounts, options, categories and creditor IDs are loaded again from Global.gDB
                // on every wizard start. This replaces whatever objects Global held before.
                Global.gKonten = new MibelixKonten();
                Global.gKonten.Fill(Global.gDB);
                Global.gOptions = new Global.ShowImportOptions();
                Global.gKat = new MibelixKategorien(Global.gDB);
                Global.gKatParser = new MibelixKategorie();
                Global.gGlaeubigerID = new clsGlaeubigerID();
                Global.gGlaeubigerID.Load(Global.gDB);
                Global.gBancoPathFlag = BralaLia.mibelixSettings.AllOpt_PfadImExCSV;
                Global.gBancoPathFlag_old = BralaLia.mibelixSettings.AllOpt_PfadImEx;
                Global.sImportZahlInfo = "";
                k.FillKontoGrid(false);
                // With no account in the list, transaction and payment imports are disabled and
                // the wizard falls back to a payee import.
                if (k.cboKonto.Items.Count < 1)
                {
                    s.rbUms.IsEnabled = false;
                    s.rbZahlungen.IsEnabled = false;
                    s.rbEmpf.IsChecked = true;
                    Global.gImport = Global.eImport.Empfänger;
                }
                g.FillGrid();
                // OPOS, depot and the XML checkbox on the Datei page are enabled only with the
                // matching function rights; the XML checkbox shares the OPOS right.
                s.rbOPOS.IsEnabled = BralaLia.IsAllowed(BralaLia.mibelixFunctions.ALFOPOS_Start, false);
                s.rbDepot.IsEnabled = BralaLia.IsAllowed(BralaLia.mibelixFunctions.ALFBMU_Wertpapiererfassung, false);
                d.chkXMLDurch.IsEnabled = BralaLia.IsAllowed(BralaLia.mibelixFunctions.ALFOPOS_Start, false);
                Global.gFormat = Global.eFormat.CSV;
                SetPaths();
                SetImportPath();
                SetImport();
                Global.SetLookAndFeel();
                                
            }
            else
            {
                // Screen scraping needs only the paths and the CSV format: no pages, handlers or
                // database objects are set up.
                SetPaths();
                Global.gFormat = Global.eFormat.CSV;
            }
        }

        /// <summary>
        /// Applies the wizard's colour scheme, row height and selection brush to one grid.
        /// AlternateRow is passed on to the wizard's colour setup, and of the five grids Init sets
        /// up, only the preview grid gets false.
        /// </summary>
        private void SetGridLayout(DataGrid grd, bool AlternateRow)
        {            
            grd.DataContext = wiz.GridColors;
            wiz.SetGridColors(grd, AlternateRow);
            grd.RowHeight = wiz.RowHeight();
            // Setting both highlight keys keeps selected rows the same colour when the grid loses
            // focus.
            grd.Resources[System.Windows.SystemColors.HighlightBrushKey] = wiz.GridColors.ZeileMarkiert;
            grd.Resources[System.Windows.SystemColors.InactiveSelectionHighlightBrushKey] = wiz.GridColors.ZeileMarkiert;
        }
        /// <summary>
        /// Shows the full exception text in an error box and sets Handled, so the dispatcher does
        /// not end the application.
        /// </summary>
        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            string message = "Ein Fehler ist aufgetreten:\n" + e.Exception.ToString();
            MessageBox.Show(message, "Import-Assistent", MessageBoxButton.OK, MessageBoxImage.Error);
            e.Handled = true;
        }

        private void OnWizardBackClick(object sender, EventArgs e)
        {
            // In MultiPay and OPOS mode the Start page was skipped. Reaching the Format page again
            // therefore re-applies the EnableButton(0, false) state that InitialiseImport set.
            if (Global.gbMultiPay || Global.gbOPOS)
            {
                if (wiz.GetPage() == f)
                {
                    wiz.EnableButton(0, false);
                }
            }
        }

        private void OnWizardCloseClick(object sender, EventArgs e)
        {
            // When the current page is the last one, i.WindowClosing runs before the window
            // closes, whichever page that last one is.
            if (wiz.GetCurrentPage() == wiz.Count()-1)
                i.WindowClosing();
            Close();
        }

        private void OnWizardFinishClick(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// close all pages and reset the global import state
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {                   
            s.Close();
            k.Close();
            f.Close();
            fe.Close();
            d.Close();
            i.Close();
            o.Close();
            v.Close();
            g.Close();
            a.Close();
            // Clearing gfrmImport and the mode flags keeps a later run from seeing this window or
            // its MultiPay or OPOS mode. gImport itself is not reset here, and InitialiseImport
            // overrides it only for "multipay" and "opos".
            Global.gfrmImport = null;
            Global.gbMultiPay = false;
            Global.gbOPOS = false;
            Global.gSignatur = "";
            Global.gOptions.Clear();
            Global.gbChangeGespImport = false;                       
        }

        /// <summary>
        /// Reads the fixed-data, app-data and data-file roots from the settings and creates the two
        /// gradient brushes kept in Global. SetImportPath relies on gsPathAppData set here.
        /// </summary>
        private void SetPaths()
        {
            Global.gsPathFixData = BralaLia.GetSetting(BralaLia.mibelixSettings.AllOpt_FIXDatename);
            Global.gsPathAppData = BralaLia.GetSetting(BralaLia.mibelixSettings.AllOpt_AppdataPath);
            Global.gsPathRoot = BralaLia.GetSetting(BralaLia.mibelixSettings.AllOpt_DatafilePath);
            Global.scbVerlauf1 = new SolidColorBrush(Color.FromRgb(215, 235, 250));
            Global.scbVerlauf2 = new SolidColorBrush(Color.FromRgb(255, 255, 255));
        }

        public void SetImportPath()
        {
            // The import folder falls back in three steps: first the setting for gBancoPathFlag,
            // then the setting for gBancoPathFlag_old, then the app-data path. A null or empty
            // value counts as missing at each step.
            Global.gsPathImEx = BralaLia.GetSetting(Global.gBancoPathFlag);
            if (Global.gsPathImEx == "" || Global.gsPathImEx == null) Global.gsPathImEx = BralaLia.GetSetting(Global.gBancoPathFlag_old);
            if (Global.gsPathImEx == "" || Global.gsPathImEx == null) Global.gsPathImEx = Global.gsPathAppData; // Anwenderpfad
            // The flag picks the open-file filter and default extension, and in every format case
            // the start file name is the resolved folder. Setup, user and unknown flags leave
            // gFilter, gDefaultExtension and gDateiname unchanged, so d.Filename then gets the
            // previous gDateiname.
            switch (Global.gBancoPathFlag)
            {
                case BralaLia.mibelixSettings.AllOpt_PfadImExCSV:
                    Global.gFilter = "kommagetrennte Werte (*.csv)|*.csv|Alle Dateien (*.*)|*.*";
                    Global.gDefaultExtension = ".csv";
                    Global.gDateiname = Global.gsPathImEx;
                    break;
                case BralaLia.mibelixSettings.AllOpt_PfadImExSWI:
                    Global.gFilter = "SWIFT MT 940 (*.sta)|*.sta|SWI Dateien (*.swi)|*.swi|Alle Dateien (*.*)|*.*";
                    Global.gDefaultExtension = ".sta";
                    Global.gDateiname = Global.gsPathImEx;
                    break;
                case BralaLia.mibelixSettings.AllOpt_PfadImExQIF:
                    Global.gFilter = "QIF Dateien (*.qif)|*.qif|Alle Dateien (*.*)|*.*";
                    Global.gDefaultExtension = ".qif";
                    if (Global.gDaten == Global.eDaten.dKAT) Global.gDateiname = Global.gsPathImEx;
                    else Global.gDateiname = Global.gsPathImEx;
                    break;
                case BralaLia.mibelixSettings.AllOpt_PfadImExOFX:
                    Global.gFilter = "OFX Dateien (*.ofx)|*.ofx|Alle Dateien (*.*)|*.*";
                    Global.gDefaultExtension = ".ofx";
                    Global.gDateiname = Global.gsPathImEx;
                    break;
                case BralaLia.mibelixSettings.AllOpt_PfadImExXML:
                case BralaLia.mibelixSettings.AllOpt_PfadImExXMLCT:
                    Global.gFilter = "XML Format (*.xml)|*.xml|Alle Dateien (*.*)|*.*";
                    Global.gDefaultExtension = ".xml";
                    Global.gDateiname = Global.gsPathImEx;
                    break;
                case BralaLia.mibelixSettings.AllOpt_PfadImExDTA:
                case BralaLia.mibelixSettings.AllOpt_PfadDTASend:
                    Global.gFilter = "DTA-Datei (*.dta)|*.dta|Alle Dateien (*.*)|*.*";
                    Global.gDefaultExtension = ".dta";
                    Global.gDateiname = Global.gsPathImEx;
                    break;
                case BralaLia.mibelixSettings.AllOpt_SetupFiles:
                    break;
                case BralaLia.mibelixSettings.AllOpt_UserFiles:
                    break;
                default:
                    break;
            }
            d.Filename = Global.gDateiname;
        }

        /// <summary>
        /// Rebuilds the page list for Global.gImport behind the kept Start page. A normal run adds
        /// Vorschau and/or Optionen, the one before Info captioned "_Übernehmen", then Info with
        /// "_Neuer Import". Editing a saved import (gbChangeGespImport) drops Vorschau and captions
        /// Info "_Speichern". Each data case also sets Global.gDaten, which SetImportPath reads as
        /// well.
        /// </summary>
        public void SetImport()
        {
            wiz.RemoveAllButFirstPage();
            switch (Global.gImport)
            {
                // Umsätze is the only type that shows the preview's chkDelUmsTag; every other data
                // branch collapses it.
                case Global.eImport.Umsätze:
                    wiz.AddPage("Format", f, "");
                    wiz.AddPage("Konto", k, "");                    
                    wiz.AddPage("Datei", d, "");
                    if (!Global.gbChangeGespImport)
                    {
                        wiz.AddPage("Vorschau", v, "");
                        wiz.AddPage("Optionen", o, "_Übernehmen");
                        wiz.AddPage("Info", i, "_Neuer Import");
                    }
                    else
                    {
                        wiz.AddPage("Optionen", o, "");
                        wiz.AddPage("Info", i, "_Speichern");
                        k.CheckOption();
                        k.FillKontoGrid(false);
                    }                    
                    f.ShowFormats();
                    v.chkDelUmsTag.Visibility = Visibility.Visible;
                    Global.gDaten = Global.eDaten.dUMS;
                    break;
                case Global.eImport.Empfänger:
                    wiz.AddPage("Format", f, "");                    
                    wiz.AddPage("Datei", d, "");
                    if (!Global.gbChangeGespImport)
                    {
                        wiz.AddPage("Vorschau", v, "_Übernehmen");
                        wiz.AddPage("Info", i, "_Neuer Import");
                    }
                    else
                    {
                        wiz.AddPage("Info", i, "_Speichern");
                    }
                    f.ShowFormats();
                    v.chkDelUmsTag.Visibility = Visibility.Collapsed;
                    Global.gDaten = Global.eDaten.dEMP;
                    break;
                case Global.eImport.Mandat:
                    wiz.AddPage("Format", f, "");
                    wiz.AddPage("Datei", d, "");
                    if (!Global.gbChangeGespImport)
                    {
                        wiz.AddPage("Vorschau", v, "_Übernehmen");
                        wiz.AddPage("Info", i, "_Neuer Import");
                    }
                    else
                    {
                        wiz.AddPage("Info", i, "_Speichern");
                    }
                    f.ShowFormats();
                    v.chkDelUmsTag.Visibility = Visibility.Collapsed;
                    Global.gDaten = Global.eDaten.dMAN;
                    break;
                case Global.eImport.Kategorien:
                    wiz.AddPage("Format", f, "");                    
                    wiz.AddPage("Datei", d, "");
                    if (!Global.gbChangeGespImport)
                    {
                        wiz.AddPage("Vorschau", v, "_Übernehmen");
                        wiz.AddPage("Info", i, "_Neuer Import");
                    }
                    else
                    {
                        wiz.AddPage("Info", i, "_Speichern");
                    }
                    f.ShowFormats();
                    v.chkDelUmsTag.Visibility = Visibility.Collapsed;
                    Global.gDaten = Global.eDaten.dKAT;
                    break;
                case Global.eImport.Zahlung:
                    wiz.AddPage("Format", f, "");
                    if (!Global.gbMultiPay) wiz.AddPage("Konto", k, "");
                    wiz.AddPage("Datei", d, "");
                    if (!Global.gbChangeGespImport)
                    {
                        wiz.AddPage("Vorschau", v, "");
                        wiz.AddPage("Optionen", o, "_Übernehmen");
                        wiz.AddPage("Info", i, "_Neuer Import");
                        k.FillKontoGrid(false);
                    }
                    else
                    {
                        wiz.AddPage("Optionen", o, "");
                        wiz.AddPage("Info", i, "_Speichern");
                    }                                      
                    f.ShowFormats();
                    v.chkDelUmsTag.Visibility = Visibility.Collapsed;
                    Global.gDaten = Global.eDaten.dZSS;
                    break;
                case Global.eImport.Ausland:
                    wiz.AddPage("Format", f, "");
                    wiz.AddPage("Konto", k, "");
                    wiz.AddPage("Datei", d, "");
                    if (!Global.gbChangeGespImport)
                    {
                        wiz.AddPage("Vorschau", v, "");
                        wiz.AddPage("Info", i, "_Neuer Import");
                        k.FillKontoGrid(false);
                    }
                    else
                    {
                        wiz.AddPage("Info", i, "_Speichern");
                    }
                    f.ShowFormats();
                    v.chkDelUmsTag.Visibility = Visibility.Collapsed;
                    // Foreign payments share the payment data kind dZSS with Zahlung.
                    Global.gDaten = Global.eDaten.dZSS;
                    break;
                case Global.eImport.OPOS:
                    wiz.AddPage("Format", f, "");
                    wiz.AddPage("Konto", k, "");
                    wiz.AddPage("Datei", d, "");
                    if (!Global.gbChangeGespImport)
                    {
                        wiz.AddPage("Vorschau", v, "_Übernehmen");
                        wiz.AddPage("Info", i, "_Neuer Import");
                    }
                    else
                    {
                        wiz.AddPage("Info", i, "_Speichern");
                    }
                    if (!Global.gbChangeGespImport)
                    {
                        k.FillKontoGrid(false);
                    }                                        
                    f.ShowFormats();
                    v.chkDelUmsTag.Visibility = Visibility.Collapsed;
                    Global.gDaten = Global.eDaten.dOPS;
                    break;
                case Global.eImport.Depot:
                    wiz.AddPage("Format", f, "");                
                    wiz.AddPage("Konto", k, "");
                    wiz.AddPage("Datei", d, "");
                    if (!Global.gbChangeGespImport)
                    {
                        wiz.AddPage("Vorschau", v, "_Übernehmen");
                        wiz.AddPage("Info", i, "_Neuer Import");
                        // Depot and DepotUms pass true to FillKontoGrid; every other call in this
                        // class passes false.
                        k.FillKontoGrid(true);
                    }
                    else
                    {                        
                        wiz.AddPage("Info", i, "_Speichern");
                    }                   
                    f.ShowFormats();
                    v.chkDelUmsTag.Visibility = Visibility.Collapsed;
                    Global.gDaten = Global.eDaten.dDEP;
                    break;
                case Global.eImport.DepotUms:
                    wiz.AddPage("Format", f, "");
                    wiz.AddPage("Konto", k, "");
                    wiz.AddPage("Datei", d, "");
                    if (!Global.gbChangeGespImport)
                    {
                        wiz.AddPage("Vorschau", v, "_Übernehmen");
                        wiz.AddPage("Info", i, "_Neuer Import");
                        k.FillKontoGrid(true);
                        // Init set Global.gfrmImport to this window, so this reaches the same
                        // Konto page as k.
                        Global.gfrmImport.k.CheckOption();
                    }
                    else
                    {
                        wiz.AddPage("Info", i, "_Speichern");
                    }
                    f.ShowFormats();
                    v.chkDelUmsTag.Visibility = Visibility.Collapsed;
                    Global.gDaten = Global.eDaten.dDEP;
                    break;
                // Saved and automatic imports get a single page after Start, and d.SetInput below
                // still runs for them.
                case Global.eImport.Gespeichert:
                    wiz.AddPage("Import", g, "");
                    break;
                case Global.eImport.Auto:
                    wiz.AddPage("Auto", a, "");
                    break;
            }
            d.SetInput();       
        }

        /// <summary>
        /// Drops every page after index iPage, then appends Optionen only when bAdd is set. Info
        /// with "_Neuer Import" is always appended last.
        /// </summary>
        public void AddRemovePage(int iPage, bool bAdd)
        {
            wiz.RemoveAllPagesAfter(iPage);
            if (bAdd) wiz.AddPage("Optionen", o, "_Übernehmen");
            wiz.AddPage("Info", i, "_Neuer Import");
        }

        /// <summary>
        /// Rebuilds everything after the Datei page. With bInsert the Felder page comes before
        /// Vorschau, Optionen and Info; without it the list goes straight to Vorschau.
        /// </summary>
        public void InsertField(bool bInsert)
        {                               
            wiz.RemoveAllPagesAfter("Datei");
            if (bInsert)
            {
                wiz.AddPage("Felder", fe, "");
                wiz.AddPage("Vorschau", v, "");
                wiz.AddPage("Optionen", o, "_Übernehmen");
            }
            else
            {
                wiz.AddPage("Vorschau", v, "");
                wiz.AddPage("Optionen", o, "_Übernehmen");
            }
            wiz.AddPage("Info", i, "_Neuer Import");
        }

        /// <summary>
        /// Cuts the list after Vorschau and re-adds Optionen and Info. The cut goes through
        /// Global.gfrmImport.wiz but the additions go through this window's wiz, which are the same
        /// object only while gfrmImport points to this window.
        /// </summary>
        public void AddOption()
        {
            Global.gfrmImport.wiz.RemoveAllPagesAfter("Vorschau");            
            wiz.AddPage("Optionen", o, "_Übernehmen");
            wiz.AddPage("Info", i, "_Neuer Import");
        }

        public void RemovePage(string sPage)
        {
            wiz.RemovePage(sPage);
        }

        /// <summary>
        /// With bInsert, the tail after Vorschau is rebuilt as in AddOption. Without it, Optionen
        /// is removed only for payee, category and mandate imports; other import types keep their
        /// pages.
        /// </summary>
        public void InsertOption(bool bInsert)
        {
            if (bInsert)
            {
                wiz.RemoveAllPagesAfter("Vorschau");
                wiz.AddPage("Optionen", o, "_Übernehmen");
                wiz.AddPage("Info", i, "_Neuer Import");
            }
            else
            {
                if (Global.gImport == Global.eImport.Empfänger || Global.gImport == Global.eImport.Kategorien || Global.gImport == Global.eImport.Mandat) wiz.RemovePage("Optionen");
            }
        }

        /// <summary>
        /// Reports progress through the shared Global.prg display and appends the text to gsResult.
        /// When no display exists, nothing is recorded, not even the result text. Any exception is
        /// discarded, so progress reporting cannot interrupt the caller.
        /// </summary>
        public void SetProgress(double iPcnt, string Text = "")
        {
            try
            {
                if (Global.prg == null) return;
                Global.prg.Progress = iPcnt;
                Global.prg.Text = Text;
                Global.gsResult += Environment.NewLine + Text;
            }
            catch { }
        }
        #endregion
    }
}
