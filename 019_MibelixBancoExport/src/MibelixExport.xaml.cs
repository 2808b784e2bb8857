/*
 * Runs a page-based export wizard whose settings live in the shared Global state rather than in
 * this window. Each constructor stores the database connection and, optionally, a transaction
 * selection in Global. Init then wires the grids and wizard events, loads accounts and categories,
 * and builds the page sequence. The constructors that take an eExportParams then call SetParams to
 * turn the call mode into Global flags, and LoadExport to run that mode directly; this may step
 * the wizard forward or close the window without user input. SetExportPath and SetExport read only
 * Global and the page controls, so calling them again rebuilds the file defaults and the page
 * list. Window_Closed closes every page and resets the call flags, because Global outlives the
 * window.
 */
using System;
using System.IO;
using System.Windows;
using System.Collections.Generic;
using Mibelix.Banco;
using Mibelix.Banco.Option;
using Mibelix.Banco.Db;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Export
{
    public partial class MibelixExport : Window
    {
        /// <summary>
        /// One instance of each wizard page is created with the window. SetExport adds these same
        /// instances to the wizard each time it rebuilds the page list, so a page keeps its control
        /// state across rebuilds.
        /// </summary>
        public Start s = new Start();
        public Konto k = new Konto();
        public Datei d = new Datei();
        public Format f = new Format();
        public Felder fe = new Felder();
        public Bereich b = new Bereich();
        public Passwort p = new Passwort();
        public AutoExport a = new AutoExport();
        public GespExport g = new GespExport();
        public ExportName n = new ExportName();

        /// <summary>
        /// Without a connection argument, Init works with whatever connection Global.gDB already
        /// holds.
        /// </summary>
        public MibelixExport()
        {
            InitializeComponent();
            Init();
        }

        public MibelixExport(Mibelix.Banco.Db.Connection db)
        {
            InitializeComponent();
            // The connection must be stored before Init, because Init fills the account list and
            // categories from Global.gDB.
            Global.gDB = db;
            Init();
        }

        public MibelixExport(eExportParams eParam, Mibelix.Banco.Db.Connection db)
        {
            InitializeComponent();
            Global.gDB = db;

            // Init must come first, so the pages and grids exist. SetParams must come before
            // LoadExport, because LoadExport only branches on the flags that SetParams sets.
            Init();
            SetParams(eParam);
            LoadExport();
        }
        public MibelixExport(eExportParams eParam, Mibelix.Banco.Db.Connection db, string sID, int KontoID)
        {
            InitializeComponent();
            Global.gDB = db;
            // The ID is stored before Init, because SetExport, called from Init, adds the
            // Exportname page only while Global.gUmsID is empty. Setting gbUms makes LoadExport
            // take the DoExportUmsWithID path.
            Global.gUmsID = sID;

            Global.gKontoID = KontoID;
            Global.gbUms = true;

            Init();
            SetParams(eParam);
            LoadExport();
        }

        public MibelixExport(eExportParams eParam, Mibelix.Banco.Db.Connection db, List<MibelixUmsatz> lUms, int KontoID)
        {
            InitializeComponent();
            Global.gDB = db;
            // This variant passes a list instead of an ID and leaves Global.gUmsID unchanged;
            // Window_Closed resets that value to empty.
            Global.glUms = lUms;

            Global.gKontoID = KontoID;
            Global.gbUms = true;

            Init();
            SetParams(eParam);
            LoadExport();
        }

        /// <summary>
        /// The value is stored in Global rather than in the window, so it is shared with other
        /// code. Window_Closed does not reset it, so it carries over to the next wizard.
        /// </summary>
        public Boolean KategorieSplitten
        {
          get { return Global.gbKatAufsplitten; }
          set { Global.gbKatAufsplitten = value; }
        }

        void Init()
        {
            // Global.gfrmExport gives other code a reference to this running window; Window_Closed
            // clears it again.
            Owner = wiz.Owner;
        
            Global.gfrmExport = this;

            Global.Serializer = BralaLia.Serializer;
            Global.gbVerbose = true;

            // The selection-highlight brushes are overridden for both focused and unfocused
            // states, so selected grid rows keep the same marking colour when the grid loses
            // focus.
            Resources[SystemColors.HighlightBrushKey] = wiz.GridColors.ZeileMarkiert;
            Resources[SystemColors.InactiveSelectionHighlightBrushKey] = wiz.GridColors.ZeileMarkiert;

            k.grdKonten.DataContext = wiz.GridColors;
            wiz.SetGridColors(k.grdKonten);
            k.grdKonten.RowHeight = wiz.RowHeight();

            fe.grdFelder.DataContext = wiz.GridColors;
            wiz.SetGridColors(fe.grdFelder);
            fe.grdFelder.RowHeight = wiz.RowHeight();

            g.grdExport.DataContext = wiz.GridColors;
            wiz.SetGridColors(g.grdExport);
            g.grdExport.RowHeight = wiz.RowHeight();

            wiz.BtnBackClicked    += new EventHandler(OnWizardBackClick);
            wiz.BtnForwardClicked += new EventHandler(OnWizardForwardClick);
            wiz.BtnCloseClicked   += new EventHandler(OnWizardCloseClick);

            // The Start page must be the first page added, because SetExport removes every page
            // except the first before it adds the pages for the chosen export type.
            wiz.AddPage("Start", s, "");
          
            Global.gKonten = new MibelixKonten();
            Global.gKonten.Fill(Global.gDB);

            Global.gKat = new MibelixKategorien(Global.gDB);
            
            // The path flag starts at the CSV export setting; SetExportPath then uses it to choose
            // which setting to read and which file defaults to apply.
            Global.gBancoPathFlag = BralaLia.mibelixSettings.optExpPath;

            g.FillGrid();
            // SetPaths must run before SetExportPath, because SetExportPath falls back to
            // Global.gsPathAppData when no export path is configured.
            SetPaths();
            SetExportPath();
            SetExport();

            s.EnableExports();
            f.EnableFormats();

            // The separator index is applied only when the setting can be parsed as a short; for
            // example, "2" selects the third separator entry. An empty or non-numeric value leaves
            // the combo box as it is and skips ShowPage(0).
            String sValue = BralaLia.GetSetting(BralaLia.mibelixSettings.optSeparatorIndex);

            if (sValue != "")
            {
              short tk = 0;
                                    
              if (Int16.TryParse(sValue, out tk))
              {
                f.cboTrenn.SelectedIndex = tk;
                wiz.ShowPage(0);
              }
            }

            a.SetOptions();
        }

        /// <summary>
        /// Shows the full exception text and marks the exception as handled, so the application
        /// keeps running after the message.
        /// </summary>
        void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            String s = "Ein Fehler ist aufgetreten:\n" + e.Exception.ToString();
            System.Windows.MessageBox.Show(s, "Export-Assistent", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            e.Handled = true;
        }

        void SetParams(eExportParams eParam)
        {
          try
          {
            // All mode flags are cleared first, so at most one mode is active afterwards. A mode
            // value without a case leaves every flag false.
            Global.gbClipboard      = false;
            Global.gbAutoExport     = false;
            Global.gbAutoADO        = false;
            Global.gbADOSql         = false;
            Global.gbSofortExport   = false;

            Global.gbApp            = false;

            // Parameter aus Aufruf in Flags aufteilen
            switch (eParam)
            {
              case eExportParams.auto:      Global.gbAutoExport     = true;   break;
              case eExportParams.autoado:   Global.gbAutoADO        = true;   break;
              case eExportParams.clipboard: Global.gbClipboard      = true;   break;
              case eExportParams.sofort:    Global.gbSofortExport   = true;   break;
              case eExportParams.sql:       Global.gbADOSql         = true;   break;
            }

            // Prüfung Standard-Lizenz
            if (!BralaLia.IsAllowed(BralaLia.mibelixFunctions.anExport, false))  
                Global.gsExportBeschr = 90.ToString();
          }
          catch { }
        }

        /// <summary>
        /// A transaction selection (gbUms) takes priority over every mode flag. The clipboard and
        /// sql flags have no branch of their own here; the clipboard flag is only acted on inside
        /// DoExportUmsWithID.
        /// </summary>
        void LoadExport()
        {
          // Parameter-abhängiges Laden des Exports 
          if      (Global.gbUms)            DoExportUmsWithID();
          else if (Global.gbAutoExport)     DoAutoExport();
          else if (Global.gbSofortExport)   DoSofortExport();
          else if (Global.gbAutoADO)        DoADOExport();
        }

        void DoExportUmsWithID()
        {
          // The range, account and export-name pages are hidden because the transactions and the
          // account were already passed to the constructor. The wizard then returns to the first
          // page and advances one step.
          wiz.Visible("Bereich", Visibility.Collapsed);
          wiz.Visible("Konto", Visibility.Collapsed);
          wiz.Visible("Exportname", Visibility.Collapsed);
          wiz.ShowPage(0);
        
          wiz.WeiterClick();

          if (Global.gbClipboard)
              DoSaveToClipboard();
        }

        /// <summary>
        /// Advances three more pages without user input, then closes the window.
        /// </summary>
        void DoSaveToClipboard()
        {
            wiz.WeiterClick();
            wiz.WeiterClick();
            wiz.WeiterClick();
            this.Close();
        }

        void DoAutoExport()
        {
          // Takes the ID of the first Daten row whose Typ is 9 or 118. If there is no such row,
          // nothing is exported and the window stays open.
          RecordSet RS = new RecordSet("Select * from Daten where Typ = " + 9 + " or Typ = " +
                                        118, Global.gDB);

          RS.MoveFirst();
          
          if (!RS.EOF)
          {
            int id =  RS.GetLong("ID");
            RS.Close();

            // Verbose output is turned off for this unattended run, and the default file name from
            // SetExportPath becomes the base file name for the export.
            Global.gbVerbose = false;
            Global.gBaseDateiname = Global.gDateiname;
            Global.gbNameDT = BralaLia.Flag.ExpNameDT;

            g.DoExport(id);
            this.Close();
          }
        }

        void DoSofortExport()
        {
          // Same lookup as DoAutoExport, but with Typ 109 or 118. Unlike DoAutoExport, the window
          // is closed whether or not a row was found.
          RecordSet RS = new RecordSet("Select * from Daten where Typ = " + 109 + " or Typ = " +
                                        118, Global.gDB);

          RS.MoveFirst();
          String sErr = "";
          
          if (!RS.EOF)
          {
            int id = RS.GetLong("ID");
            RS.Close();
            
            Global.gbVerbose = false;
            Global.gBaseDateiname = Global.gDateiname;
            Global.gbNameDT = BralaLia.Flag.ExpNameDT;

            g.DoExport(id);
          }
          else
          {
              // When no matching row exists, the user is shown step-by-step instructions for
              // setting up an instant export.
              sErr = "Bitte definieren Sie im MIBELIX-BanCo Export-Assistenten unter 'Konfiguration' einen beliebigen zuvor gespeicherten Export als 'Sofort-Export'." + Environment.NewLine + Environment.NewLine +
                          "So gehen Sie dabei vor:" + Environment.NewLine + Environment.NewLine +
                          "1. Führen Sie über 'Datei > Export' zunächst den gewünschten Export aus." + Environment.NewLine +
                          "2. Speichern Sie im letzten Fenster den Export." + Environment.NewLine +
                           "3. Öffnen Sie erneut 'Datei > Export'." + Environment.NewLine +
                          "4. Wählen Sie 'Automatischen Export konfigurieren'." + Environment.NewLine +
                          "5. Klicken Sie auf 'Weiter'." + Environment.NewLine + "6. Wählen Sie unten den nach Klick auf 'Sofort-Export' auszuführenden Export." + Environment.NewLine +
                          "7. Klicken Sie auf 'Weiter', um den Export zu speichern.";

              System.Windows.MessageBox.Show(sErr, "Sofort-Export");
          }

          this.Close();
        }

        void DoADOExport()
        {
          Export.DoExportACCESS();
          this.Close();
        }

        void SetPaths()
        {
            Global.gsPathFixData= BralaLia.GetSetting(BralaLia.mibelixSettings.optPathFixData);
            Global.gsPathAppData= BralaLia.GetSetting(BralaLia.mibelixSettings.optPathAppData);
            Global.gsPathRoot = BralaLia.GetSetting(BralaLia.mibelixSettings.optPathRoot);
        }

        public void SetExportPath()
        {
            String si = d.txtDatei.Text.Trim();  
        
            if (si.Trim().Length > 0)
              si = Path.GetDirectoryName(si) + "\\" + Path.GetFileNameWithoutExtension(si);
            else
              si = "";

            // The export folder is read from the setting that Global.gBancoPathFlag names. If it
            // is empty or null, the AppData path is used instead. A trailing backslash is then
            // appended if missing; for example, "C:\Daten" becomes "C:\Daten\".
            Global.gsPathImEx = BralaLia.GetSetting(Global.gBancoPathFlag);

            if (Global.gsPathImEx == "" || Global.gsPathImEx == null)  
                Global.gsPathImEx = Global.gsPathAppData;

          if (Global.gsPathImEx[Global.gsPathImEx.Length - 1] != '\\')            
            Global.gsPathImEx += "\\";

          // Each path flag sets the file dialog filter, the default extension and the default file
          // name inside the export folder. Any flag without its own case gets the Excel defaults.
          switch (Global.gBancoPathFlag)
          {
            case BralaLia.mibelixSettings.optExpPath:
              Global.gFilter = "kommagetrennte Werte (*.csv)|*.csv|Alle Dateien (*.*)|*.*";
              Global.gDefaultExtension = ".csv";

              // Category exports get their own default file name, Export_Kat.csv, instead of
              // Export.csv; the QIF case below does the same.
              if (Global.gDaten == Global.eDaten.dKAT)
                Global.gDateiname = Global.gsPathImEx + "Export_Kat.csv";
              else
                Global.gDateiname = Global.gsPathImEx + "Export.csv";
              break;

            case BralaLia.mibelixSettings.optMT940Path:
              Global.gFilter = "SWIFT MT 940 (*.sta)|*.sta|Alle Dateien (*.*)|*.*";
              Global.gDefaultExtension = ".sta";
              Global.gDateiname = Global.gsPathImEx + "Export.sta";
              break;

            case BralaLia.mibelixSettings.optMibelixPath:
              Global.gFilter = "MIBELIX-Datenbank (*.adb)|*.adb";
              Global.gDefaultExtension = ".adb";
              Global.gDateiname = Global.gsPathImEx + "Export.adb";
              break;

            case BralaLia.mibelixSettings.optADOPath:
              Global.gFilter = "ADO-Datenbank (*.mdb)|*.mdb";
              Global.gDefaultExtension = ".mdb";
 
              if (Global.gsPathImEx.Substring(Global.gsPathImEx.Length - 3) != ".mdb")
                  Global.gDateiname = Global.gsPathImEx + "ADOExport.mdb";
              else 
                  Global.gDateiname = Global.gsPathImEx;

              break;

            case BralaLia.mibelixSettings.optDepotPath:
              Global.gFilter = "kommagetrennte Werte (*.csv)|*.csv|Alle Dateien (*.*)|*.*";
              Global.gDefaultExtension = ".csv";
              Global.gDateiname = Global.gsPathImEx + "Export_Depot.csv";
              break;

            case BralaLia.mibelixSettings.optQIFPath:
              Global.gFilter = "QIF Dateien (*.qif)|*.qif|Alle Dateien (*.*)|*.*";
              Global.gDefaultExtension = ".qif";

              if (Global.gDaten == Global.eDaten.dKAT)
                Global.gDateiname = Global.gsPathImEx + "Export_Kat.qif";
              else
                Global.gDateiname = Global.gsPathImEx + "Export.qif";

              break;

            case BralaLia.mibelixSettings.optOFXPath:
              Global.gFilter = "OFX Dateien (*.ofx)|*.ofx|Alle Dateien (*.*)|*.*";
              Global.gDefaultExtension = ".ofx";
              Global.gDateiname = Global.gsPathImEx + "Export.ofx";
              break;

            case BralaLia.mibelixSettings.optATXPath:
              Global.gFilter = "TXT Dateien (*.txt)|*.txt|Alle Dateien (*.*)|*.*";
              Global.gDefaultExtension = ".txt";
              Global.gDateiname = Global.gsPathImEx + "DATEV.txt";
              break;

            case BralaLia.mibelixSettings.optCamtPath:
              Global.gFilter = "XML Dateien (*.xml)|*.xml|Alle Dateien (*.*)|*.*";
              Global.gDefaultExtension = ".xml";
              Global.gDateiname = Global.gsPathImEx + "Export_CAMT.xml";
              break;

            default:
              Global.gFilter = "XML Dateien (*.xls)|*.xml|Alle Dateien (*.*)|*.*";
              Global.gDefaultExtension = ".xls";
              Global.gDateiname = Global.gsPathImEx + "Export_Excel.xls";

              break;
          }

          // While a saved export is being edited, its base file name is kept instead of the
          // default that was just built.
          if (Global.gbChangeGespExport)
            d.Filename = Global.gBaseDateiname;
          else
            d.Filename = Global.gDateiname;
        }

        public void SetExport()
        {
          // All pages except Start are removed first. The optional format buttons and the file
          // options are hidden, and IndexDatei is set to 0, before the chosen export type adds its
          // own pages.
          wiz.RemoveAllButFirstPage();

          SetFormats(false);
          Global.IndexDatei = 0;

          d.ShowOptions(Visibility.Hidden, Visibility.Hidden, Visibility.Hidden, Visibility.Hidden, Visibility.Hidden, false);

          switch (Global.gExport)
          {
            case Global.eExport.Umsätze:
              wiz.AddPage("Konto", k, "");
              wiz.AddPage("Format", f, "");
              wiz.AddPage("Bereich", b, "");
              wiz.AddPage("Felder", fe, "");
              // IndexDatei records the position of the Datei page: Start 0, Konto 1, Format 2,
              // Bereich 3, Felder 4, Datei 5. In the same way, the other types below count Start
              // as position 0.
              wiz.AddPage("Datei", d, "Starten");

              // The Exportname page is added only when no single transaction ID was passed in.
              if (Global.gUmsID == "")
                wiz.AddPage("Exportname", n, "Neuer Export");

              // While a saved export is being edited, the format, account and field lists are not
              // refilled.
              if (!Global.gbChangeGespExport)
              {
                SetFormats();
                k.FillKontoGrid();
              }

              d.ShowOptions(Visibility.Visible, Visibility.Visible, Visibility.Visible, Visibility.Visible, Visibility.Visible, false);
              Global.IndexDatei = 5;
              break;

            case Global.eExport.Empfänger:
              wiz.AddPage("Format", f, "");
              wiz.AddPage("Felder", fe, "");
              wiz.AddPage("Datei", d, "Starten");
              wiz.AddPage("Exportname", n, "Neuer Export");

              if (!Global.gbChangeGespExport)
              {
                fe.FillFelder();
                f.ShowFormats();
              }

              Global.IndexDatei = 3;
              break;

            case Global.eExport.Depot:
              wiz.AddPage("Konto", k, "");
              wiz.AddPage("Format", f, "");
              wiz.AddPage("Felder", fe, "");
              wiz.AddPage("Datei", d, "Starten");
              wiz.AddPage("Exportname", n, "Neuer Export");

              if (!Global.gbChangeGespExport)
              {
                k.FillKontoGrid();
                fe.FillFelder();
                f.ShowFormats();
              }

              Global.IndexDatei = 4;
              break;

            case Global.eExport.Kategorien:
              wiz.AddPage("Format", f, "");
              wiz.AddPage("Felder", fe, "");
              wiz.AddPage("Datei", d, "Starten");
              wiz.AddPage("Exportname", n, "Neuer Export");

              if (!Global.gbChangeGespExport)
              {
                fe.FillFelder();
                f.ShowFormats();
              }

              Global.IndexDatei = 3;
              break;

            case Global.eExport.Access:
              wiz.AddPage("Passwort", p, "");
              wiz.AddPage("Datei", d, "Starten");
              wiz.AddPage("Exportname", n, "Neuer Export");
              Global.IndexDatei = 2;
              break;

            case Global.eExport.Gespeichert:
              wiz.AddPage("Export", g, "");
              break;

            case Global.eExport.Auto:
              wiz.AddPage("Konfiguration", a, "");
              break;

            case Global.eExport.ADO:
              wiz.AddPage("Konto", k, "");
              wiz.AddPage("Datei", d, "Starten");
              wiz.AddPage("Exportname", n, "Neuer Export");
              k.FillKontoGrid();
              Global.IndexDatei = 2;
              break;

            case Global.eExport.App:
              wiz.AddPage("Konto", k, "");
              wiz.AddPage("Bereich", b, "");
              wiz.AddPage("Passwort", p, "Starten");
              k.FillKontoGrid();
              break;

            case Global.eExport.TANListe:
              wiz.AddPage("Datei", d, "Starten");
              wiz.AddPage("Exportname", n, "Neuer Export");
              break;
          }
        }

        /// <summary>
        /// With false, the six optional format buttons are hidden for every export type. With true,
        /// they are shown only for Umsätze; any other type returns early, so the buttons stay
        /// hidden from the earlier call in SetExport.
        /// </summary>
        void SetFormats(bool bAllVisible = true)
        {
          if (!bAllVisible)
          {
            f.rbDatev.Visibility     = Visibility.Hidden;
            f.rbMT940.Visibility     = Visibility.Hidden;
            f.rbOFX.Visibility       = Visibility.Hidden;
            f.rbQIF.Visibility       = Visibility.Hidden;
            f.rbQIFMM.Visibility     = Visibility.Hidden;
            f.rbQIFTT.Visibility     = Visibility.Hidden;
        }
        else
        {
            if (Global.gExport != Global.eExport.Umsätze)
              return;

            f.rbDatev.Visibility    = Visibility.Visible;
            f.rbMT940.Visibility    = Visibility.Visible;
            f.rbOFX.Visibility      = Visibility.Visible;
            f.rbQIF.Visibility      = Visibility.Visible;
            f.rbQIFMM.Visibility    = Visibility.Visible;
            f.rbQIFTT.Visibility    = Visibility.Visible;
        }
      }

        void OnWizardBackClick(object sender, EventArgs e)
        {

        }

        void OnWizardForwardClick(object sender, EventArgs e)
        {
          int i = wiz.GetCurrentPage();
        }

        public void ClickForward()
        {
          OnWizardForwardClick(null, null);
        }

        void OnWizardCloseClick(object sender, EventArgs e)
        {
            // The export-name page gets its WindowClosing call before the window itself closes.
            n.WindowClosing();
            Close();
        }

        void Window_Closed(object sender, EventArgs e)
        {
            // Every page instance is closed together with the window.
            f.Close();
            fe.Close();
            k.Close();
            s.Close();
            b.Close();
            p.Close();
            g.Close();
            d.Close();
            n.Close();
            a.Close();

            // The call-mode flags, the transaction selection and the window reference are reset in
            // Global, so the next wizard does not inherit this window's mode. Global.gKontoID is
            // set to -1.
            Global.gbClipboard = false;
            Global.gbAutoExport = false;
            Global.gbAutoADO = false;
            Global.gbSofortExport = false;
            Global.gbApp = false;
            Global.gUmsID = "";
            Global.gKontoID = -1;
            Global.gbUms = false;
            Global.gfrmExport = null;
            Global.gbChangeGespExport = false;
        }
    }
}
