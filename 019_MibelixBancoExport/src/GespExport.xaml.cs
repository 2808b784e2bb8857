/*
 * Lists the saved export definitions stored in the Daten table and lets the user run, edit or
 * delete one. FillGrid reads each record's tab-separated Daten text and shows its name, type,
 * format, period and file in grdExport. It also hands name/ID pairs and auto-export positions to
 * the wizard's other pages. DoExport(int) splits a stored record and pushes its fields into the
 * shared wizard pages and Global settings. It then runs the export unless
 * Global.gbChangeGespExport is set, in which case btnChange_Click only preloads the wizard for
 * editing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Mibelix.Banco.Db;

namespace Mibelix.Banco.Export
{
    /// <summary>
    /// Interaktionslogik für GespExport.xaml
    /// </summary>
    public partial class GespExport : Mibelix.Banco.Wizard.MibelixWizardPage
    {
        /// <summary>
        /// Format field (index 3) of the record last loaded by DoExport(int). btnChange_Click
        /// re-applies it to the format page after the export type radio button has been set.
        /// </summary>
        private string mFormat = "";
        public GespExport()
        {
            InitializeComponent();
        }

        public Grid GetGrid()
        {
            return this.grd;
        }

        override public bool OnLoad()
        {
            // Clears edit mode when the page is shown, so a later Plausi or btnDo_Click runs the
            // export instead of only loading it into the wizard.
            Global.gbChangeGespExport = false;

            return true;
        }
        override public bool Plausi()
        {
            // With no saved exports the page passes; otherwise leaving it runs the selected export
            // and returns its result.
            if (grdExport.Items.Count < 1)
                return true;

            return DoExport() ;
        }
        public bool Exists(string sName)
        {
            // Linear search with an exact, case-sensitive comparison of the displayed names.
            foreach (Exports e in grdExport.Items)
            {
                if (e.Name == sName)
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Filtert die Tabelle "Daten" und zeigt alle Einträge an, die einen Export beinhalten.
        /// </summary>
        public void FillGrid()
        {
            try
            {
                // Both the grid and the name/ID list on page a are rebuilt from scratch, so
                // repeated calls (for example after a delete) never duplicate entries.
                grdExport.Items.Clear();
                Global.gfrmExport.a.Clear();
                RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = "
                                                + ((int)Global.eDataTyp.Export).ToString()
                                                + " or Typ = " + ((int)Global.eDataTyp.Auto).ToString()
                                                + " or Typ = " + ((int)Global.eDataTyp.AppExport).ToString()
                                                + " or Typ = " + ((int)Global.eDataTyp.AutoApp).ToString(), Global.gDB);
                string[] sDaten;
                int indAutoExport;
                int indAppAutoExport;
                int iTyp;
                int ind;

                indAutoExport = indAppAutoExport = ind = 0;

                rs.MoveFirst();
                while (!rs.EOF)
                {
                    Exports e = new Exports();
                    // Daten layout as read here and in DoExport: 0 name, 1 export type code, 2
                    // account IDs, 3 format, 4 fields, 5 period, 7 file name, 8 options or
                    // password. Missing trailing fields are shown as empty text.
                    sDaten = rs.GetValue("Daten").Split('\t');
                    iTyp = rs.GetLong("Typ");

                    e.ID = rs.GetLong("ID");
                    e.Name = sDaten[0];

                    short test = 0;
                    if (sDaten.Length > 1)
                    {
                        // A type field that is missing or not a 16-bit number shows as
                        // "unbekannt". A number without a known type shows as an empty string.
                        if (Int16.TryParse(sDaten[1], out test))
                            e.Type = GetExportType(Convert.ToInt16(sDaten[1]));
                        else
                            e.Type = "unbekannt";
                    }
                    else
                        e.Type = "unbekannt";
                    e.Format = sDaten.Length > 3 ? GetExportFormat(sDaten[3]) : "";
                    e.Period = sDaten.Length > 5 ? GetExportPeriod(sDaten[5]) : "";
                    e.File = sDaten.Length > 7 ? sDaten[7] : "";

                    Global.gfrmExport.a.Add(e.Name, e.ID);

                    // indAutoExport ends as the zero-based position of the last Auto/AutoApp row,
                    // and stays 0 if there is none. indAppAutoExport ends as the one-based
                    // position of the last AppExport/AutoApp row, 0 if none. Example: rows typed
                    // Export, Auto, AppExport give 1 and 3.
                    if (iTyp == (int)Global.eDataTyp.Auto || iTyp == (int)Global.eDataTyp.AutoApp)
                        indAutoExport = ind;
                    if (iTyp == (int)Global.eDataTyp.AppExport || iTyp == (int)Global.eDataTyp.AutoApp)
                        indAppAutoExport = ind+1;

                    grdExport.Items.Add(e);

                    rs.MoveNext();
                    ind += 1;
                }

                // ind counts the rows read; with at least one row the first is selected and the
                // action buttons are enabled.
                if (ind>0)
                {
                    Global.gfrmExport.s.EnableAutoExport(true);
                    Global.gfrmExport.a.EnableExports(true, indAutoExport, indAppAutoExport);
                    grdExport.SelectedIndex = 0;

                    btnChange.IsEnabled = true;
                    btnDelete.IsEnabled = true;
                    btnDo.IsEnabled = true;
                }
                else
                {
                    Global.gfrmExport.s.EnableAutoExport(false);
                    // Empty list: auto export is disabled and -1 is passed for both positions.
                    Global.gfrmExport.a.EnableExports(false,-1,-1);

                    btnChange.IsEnabled = false;
                    btnDelete.IsEnabled = false;
                    btnDo.IsEnabled = false;
                }
            }
            catch (Exception err)
            {
                // Any error while reading is reported in a message box and leaves the grid as far
                // as it was filled.
                MessageBox.Show(err.Message, "Export: FillGrid", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Gibt die Anzahl an gespeicherten Export zurück
        /// </summary>
        public int Count()
        {
            return grdExport.Items.Count;
        }

        /// <summary>
        /// Gibt den Exporttyp als string zurück. Wird verwendet, um den gespeicherten Export in einer Tabelle anzuzeigen
        /// </summary>
        private string GetExportType(int type)
        {
            // Maps a Global.eExport code to its display text; codes not listed return an empty
            // string.
            string s = "";
            switch (type)
            {
                case (int)(Global.eExport.Umsätze):
                    s = "Umsätze";
                    break;
                case (int)(Global.eExport.Empfänger):
                    s = "Empfänger";
                    break;
                case (int)(Global.eExport.ADO):
                    s = "komplette Konto";
                    break;
                case (int)(Global.eExport.Access):
                    s = "Datenbank";
                    break;
                case (int)(Global.eExport.Depot):
                    s = "Depotdaten";
                    break;
                    case (int)(Global.eExport.Kategorien):
                    s = "Kategorien";
                    break;
                case (int)(Global.eExport.TAN):
                    s = "TAN-Liste";
                    break;
            }
            return s;
        }
        /// <summary>
        /// Gibt das Format als string zurück. Wird verwendet, um den gespeicherten Export in einer Tabelle anzuzeigen
        /// </summary>
        /// <param name="format"></param>
        private string GetExportFormat(string format)
        {
            string s = "";
            // The stored format is the numeric format code, optionally followed by a NUL-separated
            // sub-value that only OFX and CAMT display. Example: the OFX code followed by "\0" and
            // "2" shows "OFX:2".
            string[] arr = format.Split('\0');
            try
            { 
                switch (Convert.ToInt16(arr[0]))
                {
                    case (int)(Global.eFormat.CSV):
                        s = "CSV";
                        break;
                    case (int)(Global.eFormat.DTAUS):
                        s = "DTAUS";
                        break;
                    case (int)(Global.eFormat.QIF):
                        s = "QIF";
                        break;
                    case (int)(Global.eFormat.MT940):
                        s = "MT940";
                        break;
                    case (int)(Global.eFormat.OFX):
                        s = "OFX";
                        if (arr.Length > 1)
                            s += ":" + arr[1];
                        break;
                    case (int)(Global.eFormat.CAMT):
                        s = "CAMT";
                        if (arr.Length > 1)
                            s += ":" + arr[1];
                        break;
                }
            }
            catch
            { }
            return s;
        }
        /// <summary>
        /// Gibt den Exportzeitraum als string zurück. Wird verwendet, um den gespeicherten Export in einer Tabelle anzuzeigen
        /// </summary>
        private string GetExportPeriod(string period)
        {
            // Period text is semicolon-separated with the mode first: "0" means all, "3" a year or
            // range index, any other mode a from/to pair.
            string[] arr = period.Split(';');

            if (arr.Count() == 0)
                return "";

            if (arr[0] == "0")
                return "alle";

            if (arr[0] == "3")
            {
                if (arr.Count() > 1)
                {
                    short iJahr = 0;
                    if (Int16.TryParse(arr[1], out iJahr))
                    {
                        // Values above 2000 are shown as a year ("3;2021" gives "2021"). Smaller
                        // numbers are treated as an index and page b turns them into the range's
                        // name ("3;4" asks for index "4"). A non-number is shown unchanged.
                        if (iJahr > 2000)
                            return iJahr.ToString();
                        else
                            return Global.gfrmExport.b.GetBereichFromIndex(arr[1]);
                    }
                    else
                        return arr[1];
                }
            }
            else
            {
                // Example: "1;A;B" gives "von A bis B", "1;A" gives "von A", and a lone mode gives
                // the empty string.
                if (arr.Count() > 2)
                    return "von " + arr[1] + " bis " + arr[2];
                else
                {
                    if (arr.Count() > 1)
                        return "von " + arr[1];
                }
            }
                
            return "";
        }
        /// <summary>
        /// Extracts a saved export and replaces everything in our saved settings with the info from the selected saved export
        /// </summary>
        private bool DoExport()
        {
            Exports e = new Exports();
            // Reads the record behind the selected grid row and runs it through DoExport(int) with
            // its stored ID.
            e = (Exports)grdExport.Items[grdExport.SelectedIndex];

            return DoExport(e.ID);
        }

        public bool DoExport(int id)
        {
            // bRet is cleared only for export types that cannot run; it blocks the final export
            // step.
            bool bRet = true;

            RecordSet rs = new RecordSet("Select * from Daten where ID = " + id.ToString(), Global.gDB);

            rs.MoveFirst();
            if (rs.EOF)
            {
                MessageBox.Show("Konnte gespeicherte Export nicht finden", "Export", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            string Daten = rs.GetValue("Daten");
            string[] arr = Daten.Split('\t');
            rs.Close();

            // An empty Daten value ends here after the record has already been closed.
            if (Daten == "")
                return false;

           
            mFormat = "";
            // In edit mode nothing is written to the protocol, since no export is run.
            if (!Global.gbChangeGespExport)
                Global.WriteProtokoll("Gespeicherte Export ausführen: " + arr[0]);

            // The field at index 1 decides which wizard pages receive values. Pages with a list
            // are filled before their selection is applied: FillKontoGrid before SetKontos and
            // FillFelder before SetFelder. The separator is read from page f only after SetFormat
            // has set it.
            switch (Convert.ToInt16(arr[1]))
            {
                case (int)Global.eExport.Umsätze:
                    Global.gExport = Global.eExport.Umsätze;
                    Global.gfrmExport.k.FillKontoGrid();
                    Global.gfrmExport.k.SetKontos(arr.Length > 2 ? arr[2] : "");
                    Global.gfrmExport.f.SetFormat(arr.Length > 3 ? arr[3] : "");
                    Global.gTrennzeichen = Global.gfrmExport.f.GetTrennzeichen();
                    // Global.gespSort holds the stored field string only while the page setters in
                    // this switch run; it is cleared again right after the switch.
                    Global.gespSort = arr.Length > 4 ? arr[4] : "";
                    Global.gfrmExport.fe.FillFelder();
                    Global.gfrmExport.fe.SetFelder(arr.Length > 4 ? arr[4] : "");
                    Global.gfrmExport.b.SetPeriod(arr.Length > 5 ? arr[5] : "");
                    Global.gfrmExport.d.Filename = arr.Length > 7 ? arr[7] : "";
                    Global.gDateiname = arr.Length > 7 ? arr[7] : "";
                    // The base file name starts equal to the stored file name for every type that
                    // has one.
                    Global.gBaseDateiname = Global.gDateiname;
                    Global.gfrmExport.d.SetOptions(arr.Length > 8 ? arr[8] : "");
                    // Only this type falls back to "1" when no format is stored; the other types
                    // fall back to an empty string.
                    mFormat = arr.Length > 3 ? arr[3] : "1";    // Used by change
                    break;
                case (int)Global.eExport.Empfänger:
                    Global.gExport = Global.eExport.Empfänger;
                    mFormat = arr.Length > 3 ? arr[3] : "";    // Used by change
                    Global.gfrmExport.f.SetFormat(arr.Length > 3 ? arr[3] : "");
                    Global.gTrennzeichen = Global.gfrmExport.f.GetTrennzeichen();
                    Global.gespSort = arr.Length > 4 ? arr[4] : "";
                    Global.gfrmExport.fe.FillFelder();
                    Global.gfrmExport.fe.SetFelder(arr.Length > 4 ? arr[4] : "");
                    Global.gfrmExport.d.Filename = arr.Length > 7 ? arr[7] : "";
                    Global.gDateiname = arr.Length > 7 ? arr[7] : "";
                    Global.gBaseDateiname = Global.gDateiname;
                    break;
                case (int)Global.eExport.ADO:
                    MessageBox.Show("Diese Export ist leider noch nicht verfügbar!", "Komplette Daten eines Kontos exportieren", MessageBoxButton.OK, MessageBoxImage.Information);
                    bRet = false;
                    break;
                case (int)Global.eExport.Access:
                    Global.gExport = Global.eExport.Access;
                    Global.gfrmExport.d.Filename = arr.Length > 7 ? arr[7] : "";
                    Global.gDateiname = arr.Length > 7 ? arr[7] : "";
                    Global.gBaseDateiname = Global.gDateiname;
                    // Index 8 holds the password for this type; for Umsätze the same index is
                    // passed to d.SetOptions.
                    Global.gfrmExport.p.SetPassword(arr.Length > 8 ? arr[8] : "");
                    break;
                case (int)Global.eExport.Depot:
                    Global.gExport = Global.eExport.Depot;
                    mFormat = arr.Length > 3 ? arr[3] : "";    // Used by change
                    Global.gfrmExport.k.FillKontoGrid();
                    Global.gfrmExport.k.SetKontos(arr.Length > 2 ? arr[2] : "");
                    Global.gfrmExport.f.SetFormat(arr.Length > 3 ? arr[3] : "");
                    Global.gTrennzeichen = Global.gfrmExport.f.GetTrennzeichen();
                    Global.gespSort = arr.Length > 4 ? arr[4] : "";
                    Global.gfrmExport.fe.FillFelder();
                    Global.gfrmExport.fe.SetFelder(arr.Length > 4 ? arr[4] : "");
                    Global.gfrmExport.d.Filename = arr.Length > 7 ? arr[7] : "";
                    Global.gDateiname = arr.Length > 7 ? arr[7] : "";
                    Global.gBaseDateiname = Global.gDateiname;
                    break;
                case (int)Global.eExport.Kategorien:
                    Global.gExport = Global.eExport.Kategorien;
                    mFormat = arr.Length > 3 ? arr[3] : "";    // Used by change
                    Global.gespSort = arr.Length > 4 ? arr[4] : "";
                    Global.gfrmExport.fe.FillFelder();
                    Global.gfrmExport.f.SetFormat(arr.Length > 3 ? arr[3] : "");
                    Global.gTrennzeichen = Global.gfrmExport.f.GetTrennzeichen();
                    Global.gfrmExport.fe.SetFelder(arr.Length > 4 ? arr[4] : "");
                    Global.gfrmExport.d.Filename = arr.Length > 7 ? arr[7] : "";
                    Global.gDateiname = arr.Length > 7 ? arr[7] : "";
                    Global.gBaseDateiname = Global.gDateiname;
                    break;
                case (int)Global.eExport.TAN:
                    MessageBox.Show("Diese Export ist leider noch nicht verfügbar!", "TAN-Liste exportieren", MessageBoxButton.OK, MessageBoxImage.Warning);
                    bRet = false;
                    break;
                default:
                    // An unknown type code changes no page and still reaches the export step below
                    // with the settings already present.
                    break;
            }
            Global.gespSort = "";
            
            // Runs the export through page d only when the type is supported and the wizard is not
            // in edit mode. Global.gsInfo is shown afterwards unless an automatic export is
            // running.
            if (bRet && !Global.gbChangeGespExport)  // Export ausführen
            {
                Global.gfrmExport.d.DoExport();
                if (!Global.gbAutoExport)       // keine Infoanzeige bei AutoExport
                {
                    if (!string.IsNullOrEmpty(Global.gsInfo))
                        MessageBox.Show(Global.gsInfo, "Export", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            return true;
        }
        private void btnChange_Click(object sender, RoutedEventArgs e)
        {
            if (grdExport.SelectedIndex < 0)
                return;

            Exports Test;

            Test = (Exports)grdExport.Items[grdExport.SelectedIndex];
            if (Test == null)
                return;

            // Edit mode and the record ID must be set before DoExport so it only loads the record.
            // The ID tells later wizard steps which record is being changed.
            Global.gbChangeGespExport = true;
            Global.gGespExportID = Test.ID;

            DoExport(Test.ID);
            MessageBox.Show("Der gespeicherte Export '" + Test.Name + "' wurde in den Assistent geladen. Folgen Sie dem Assistenten, um die gewünschten Änderungen vorzunehmen.", "Gespeicherte Export bearbeiten", MessageBoxButton.OK, MessageBoxImage.Information);
            Global.gfrmExport.n.txtName.Text = Test.Name;

            // Selects the radio button on page s matching the type DoExport just set; Access
            // exports use rbAccess, and other types select none.
            switch (Global.gExport)
            {
                case Global.eExport.Umsätze:
                    Global.gfrmExport.s.rbUms.IsChecked = true;
                    break;
                case Global.eExport.Empfänger:
                     Global.gfrmExport.s.rbEmpf.IsChecked = true;
                   break;
                case Global.eExport.Depot:
                    Global.gfrmExport.s.rbDepot.IsChecked = true;
                      break;
                case Global.eExport.Kategorien:
                     Global.gfrmExport.s.rbKat.IsChecked = true;
                    break;
                case Global.eExport.Access:
                    Global.gfrmExport.s.rbAccess.IsChecked = true;
                    break;
            }

            // Re-applies the loaded format after the radio button change; mFormat holds what
            // DoExport read from index 3.
            Global.gfrmExport.f.SetFormat(mFormat);
            // Global.IndexDatei is a wizard page index, and a positive value renames that page's
            // next button.
            if (Global.IndexDatei > 0)
                Global.gfrmExport.wiz.ChangeNextName(Global.IndexDatei, "Weiter >>");
         }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (grdExport.SelectedIndex < 0)
                return;

            Exports Test;
            Test = (Exports)grdExport.Items[grdExport.SelectedIndex];
            if (Test == null)
                return;

            if (MessageBox.Show("Möchten Sie den markierten Export wirklich löschen?", "Export löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Deletes by record ID, then FillGrid reloads the list, resets the selection to
                // the first row and updates the buttons.
                Global.gDB.Execute("DELETE FROM Daten WHERE ID=" + Test.ID.ToString() );
                FillGrid();
            }
        }

        private void btnDo_Click(object sender, RoutedEventArgs e)
        {
            if (grdExport.SelectedIndex < 0)
                return;

            Exports Test;
            Test = (Exports)grdExport.Items[grdExport.SelectedIndex];
            if (Test == null)
                return;

            Test = (Exports)grdExport.Items[grdExport.SelectedIndex];
            // Runs the selected export directly; whether it only loads depends on
            // Global.gbChangeGespExport, which OnLoad resets.
            DoExport(Test.ID);
        }
    }
}
