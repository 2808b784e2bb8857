/*
 * Lists the saved import definitions (rows of Typ 120 in the Daten table, each a tab-separated
 * string) and replays a chosen one into the import wizard. FillGrid turns each row into an Imports
 * item for grdImport, using GetImportType and GetImportFormat for the display columns, and sets
 * the button states from the row count. DoImport(id) reads the row again, writes its fields into
 * Global flags and into the other wizard pages, and then does one of two things. When
 * Global.gbChangeGespImport is false it parses and writes the import at once. When the flag is
 * true it only shows the options page. btnChange_Click sets that flag before loading a row for
 * editing, and OnLoad clears it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Sammellauf;

namespace Mibelix.Banco.Import
{
    /// <summary>
    /// Interaktionslogik für gesp.xaml
    /// </summary>
    public partial class GespImport : MibelixWizardPage
    {
        // === Private Variablen ===
        #region Private Variablen
        private string mFormat = "";
        #endregion

        // === Konstruktor ===
        public GespImport() 
        {
            // Creates grd, grdImport and the buttons from the XAML, so it must run before any
            // member below reads them.
            InitializeComponent();
        }

        // === Private Objekte ===
        #region Private Objekte
        public Grid GetGrid() { return grd; }
        #endregion

        // === Member-Methoden ===
        #region Öffentliche Member-Methoden
        public override bool OnLoad() 
        {
            // With the flag cleared, any later DoImport runs the saved import straight through
            // instead of only loading it into the wizard, until btnChange_Click sets the flag
            // again.
            Global.gbChangeGespImport = false;

            return true;
        }
        public override bool Plausi() 
        {
            // An empty list lets the page pass validation; otherwise the selected saved import is
            // run, and its success decides the result.
            if (grdImport.Items.Count < 1) return true;
            else return DoImport();
        }
        /// <summary>
        /// Beim Ändern kann eine Plausi prüfen, ob der Name, der beim Ändern noch im Assistent besteht,
        /// schon vorhanden ist.
        /// </summary>
        public bool Exists(string sName)
        {
            // Checks every row with exact string equality and returns true on the first row whose
            // name matches.
            foreach (Imports item in grdImport.Items)
            {
                if (item.Name == sName) return true;
            }
            return false;
        }

        public void FillGrid() 
        {
            Imports import;
            string[] sa;
            int typ;
            int i = 0;

            // Any exception in the loop ends the filling early, so the grid keeps only the rows
            // added before the failure.
            try
            {
                // Cleared first so that calling again, as btnDelete_Click does after a delete,
                // does not duplicate rows.
                grdImport.Items.Clear();
                RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + 120, Global.gDB);

                rs.MoveFirst();
                while (!rs.EOF)
                {
                    import = new Imports();
                    // Field layout as read by DoImport: 0 name, 1 type code, 2 and 7 passed to
                    // SetKonto, 3 format, 4 file, 5 UTF-8 flag, 6 profile, and from 8 on
                    // type-specific options.
                    sa = rs.GetValue("Daten").Split('\t');
                    typ = rs.GetLong("Typ");
                    import.ID = rs.GetLong("ID");
                    import.Name = sa.Length > 0 ? sa[0] : "";
                    Int16 ivalue = 0;
                    // TryParse guards the conversion, so a missing or non-numeric type field shows
                    // "unbekannt" instead of throwing. A numeric code with no mapping shows an
                    // empty string.
                    if (sa.Length > 1 && Int16.TryParse(sa[1], out ivalue))
                        import.Type = GetImportType(Convert.ToInt16(sa[1]));
                    else import.Type = "unbekannt";
                    import.Format = sa.Length > 3 ? GetImportFormat(sa[3]) : "";
                    import.File = sa.Length > 4 ? sa[4] : "";
                    Global.gfrmImport.a.Add(import.Name, import.ID);

                    grdImport.Items.Add(import);
                    rs.MoveNext();
                    // i counts the loaded rows and decides the enabled state below.
                    i++;
                }

                // Selecting row 0 gives the change, delete and run handlers a valid SelectedIndex
                // to index into Items.
                if (i > 0)
                {
                    Global.gfrmImport.s.EnableGespImport(true);
                    grdImport.SelectedIndex = 0;
                    btnChange.IsEnabled = true;
                    btnDelete.IsEnabled = true;
                    btnDo.IsEnabled = true;
                }
                else
                {
                    // With no rows the buttons are disabled, so their handlers never index an
                    // empty Items collection.
                    Global.gfrmImport.s.EnableGespImport(false);
                    btnChange.IsEnabled = false;
                    btnDelete.IsEnabled = false;
                    btnDo.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                // The full exception text, including the stack trace, is shown to the user.
                MessageBox.Show("Ein Fehlert ist aufgetreten:\r\n" + ex.ToString(),
                    "Export: FillGrid", MessageBoxButton.OK, MessageBoxImage.Error);

            }
        }

        /// <summary>
        /// Counts the rows currently in the grid, not the rows in the database.
        /// </summary>
        public int Count() { return grdImport.Items.Count; }
        #endregion
        #region Private Member-Methoden
        /// <summary>
        /// Maps the numeric type code to a display name, for example 5 to "Offene Posten". Codes 6,
        /// 7 and anything outside 0–5, 8 and 9 give an empty string.
        /// </summary>
        private string GetImportType(int type)
        {
            string s = "";

            switch (type)
            {
                case 0: s = "Umsätze"; break;
                case 1: s = "Empfänger"; break;
                case 2: s = "Mandatsreferenz"; break;
                case 3: s = "Zahlungen"; break;
                case 4: s = "Kategorien"; break;
                case 5: s = "Offene Posten"; break;
                case 8: s = "Depotbestände"; break;
                case 9: s = "Depotumsätze"; break;
            }
            return s;
        }
       
        /// <summary>
        /// Only the part before the first '\0' is used as the format code, so "8\0rest" becomes
        /// "CAMT". A non-numeric or empty code throws inside the try and yields "". Unmapped codes
        /// such as 2 or 6 also yield "".
        /// </summary>
        private string GetImportFormat(string format)
        {
            string s = "";
            string[] sa;
            sa = format.Split('\0');
            try
            {
                switch (Convert.ToInt16(sa[0]))
                {
                    case 1: s = "CSV"; break;
                    case 8: s = "CAMT"; break;
                    case 5: s = "OFX"; break;
                    case 3: s = "QIF"; break;
                    case 4: s = "MT940"; break;
                    case 7: s = "XML"; break;
                }
            }
            catch
            {
            }
            return s;
        }

        /// <summary>
        /// Runs the row currently selected in the grid through DoImport(int).
        /// </summary>
        private bool DoImport() 
        {
            Imports import = new Imports();
            import = (Imports)grdImport.Items[grdImport.SelectedIndex];
            return DoImport(import.ID);
        }
        #endregion

        // === Öffentliche Member-Methoden ===
        #region Öffentliche Member-Methoden
        /// <summary>
        /// Liest eine importiert, die in der Daten-Tabelle als 'Typ' steht.
        /// Der Typ ist im Daten-Teil.
        /// </summary>
        public bool DoImport(int id) 
        {
            // Reads the row fresh from the database, so changes made since FillGrid are used.
            RecordSet rs = new RecordSet("Select * from Daten where ID = " + id, Global.gDB);
            string s;
            string[] sa;


            rs.MoveFirst();
            // An unknown ID, for example a row deleted elsewhere, shows a warning and fails
            // without changing any state.
            if (rs.EOF) 
            {
                MessageBox.Show("Konnte gespeicherte Import nicht finden!", "Export",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            s = rs.GetValue("Daten");
            sa = s.Split('\t');
            rs.Close();
            // Split of an empty string gives a one-element array, so without this return the sa[1]
            // read below would fail.
            if (s == "") return false;

            // Reset so that a type not handled below leaves mFormat empty, and btnChange_Click
            // then skips re-setting the format.
            mFormat = "";
            // Only the codes 0, 8 and 3 are prepared here. Any other code leaves Global.gImport
            // and the pages as they were. A non-numeric code throws a FormatException that is not
            // caught in this method.
            switch (Convert.ToInt16(sa[1])) 
            {
                // Needs at least nine fields, indexes 0 to 8. Fields 9 and 10 are optional.
                case 0:		// Umsaetze

                    Global.gImport = Global.eImport.Umsätze;
                    Global.gfrmImport.k.FillKontoGrid(false);
                    Global.gfrmImport.k.SetKonto(sa[2], sa[7]);
                    Global.gfrmImport.f.SetFormat(sa[3]);
                    // During an automatic import the file name already in Global.gDateiname is
                    // kept. Only an interactive run takes the stored path.
                    if (!Global.IsAutoImport) Global.gDateiname = sa[4];
                    Global.gfrmImport.d.txtDatei.Text = Global.gDateiname;
                    Global.gbUTF8 = sa[5] == "1" ? true : false;
                    Global.gbNoDelUmsTag = sa[7] == "1" ? true : false;
                    Global.gfrmImport.v.chkDelUmsTag.IsChecked = Global.gbNoDelUmsTag;
                    Global.gbRegelAbgleich = sa[8] == "1" ? true : false;
                    Global.gfrmImport.o.chkRegel.IsChecked = Global.gbRegelAbgleich;
                    Global.gbUTF8 = sa[5] == "1" ? true : false;
                    mFormat = sa[3];
                    // A row with fewer fields keeps the current gbQIFFormat and gbAutoKonto values
                    // and radio buttons.
                    if (sa.Length > 9) 
                    {
                        Global.gbQIFFormat = sa[9] == "1" ? true : false;
                        Global.gfrmImport.f.rbQIFTT.IsChecked = Global.gbQIFFormat;
                    }
                    if (sa.Length > 10)
                    {
                        Global.gbAutoKonto = sa[10] == "1" ? true : false;
                        Global.gfrmImport.k.rbAutoKonto.IsChecked = Global.gbAutoKonto;
                    }
                    // The profile is applied last. If it fails, the method returns false before
                    // anything is parsed.
                    if (!Global.gfrmImport.fe.SetProfile(sa[6])) return false;
                    break;

                // Same field use as the Umsätze case, but the account grid is filled with true and
                // the optional fields 9 and 10 are not read.
                case 8:             // Depot

                    Global.gImport = Global.eImport.Depot;
                    Global.gfrmImport.k.FillKontoGrid(true);
                    Global.gfrmImport.k.SetKonto(sa[2], sa[7]);
                    Global.gfrmImport.f.SetFormat(sa[3]);
                    if (!Global.IsAutoImport) Global.gDateiname = sa[4];
                    Global.gfrmImport.d.txtDatei.Text = Global.gDateiname;
                    Global.gbUTF8 = sa[5] == "1" ? true : false;
                    Global.gbNoDelUmsTag = sa[7] == "1" ? true : false;
                    Global.gfrmImport.v.chkDelUmsTag.IsChecked = Global.gbNoDelUmsTag;
                    Global.gbRegelAbgleich = sa[8] == "1" ? true : false;
                    Global.gfrmImport.o.chkRegel.IsChecked = Global.gbRegelAbgleich;
                    Global.gbUTF8 = sa[5] == "1" ? true : false;
                    mFormat = sa[3];
                    if (!Global.gfrmImport.fe.SetProfile(sa[6])) return false;
                    break;

                // Needs at least fifteen fields, indexes 0 to 14. When index 15 exists, fields 16
                // to 18 are read as well.
                case 3:		// Zahlungen

                    Global.gImport = Global.eImport.Zahlung;
                    Global.gfrmImport.k.FillKontoGrid(false);
                    Global.gfrmImport.k.SetKonto(sa[2], sa[7]);
                    Global.gfrmImport.f.SetFormat(sa[3]);
                    if (!Global.IsAutoImport) Global.gDateiname = sa[4];
                    // Called before the XML branch, which reads lstBox.Visibility to decide where
                    // the file name goes.
                    Global.gfrmImport.d.SetInput();
                    // For XML with the list box visible, the file name becomes the only list
                    // entry. Every other case puts it in the text box.
                    if (Global.gFormat == Global.eFormat.XML)
                    {
                        if (Global.gfrmImport.d.lstBox.Visibility == Visibility.Visible)
                        {
                            Global.gfrmImport.d.lstFile.Items.Clear();
                            Global.gfrmImport.d.lstFile.Items.Add(Global.gDateiname);

                        }
                        else Global.gfrmImport.d.txtDatei.Text = Global.gDateiname;
                    }
                    else Global.gfrmImport.d.txtDatei.Text = Global.gDateiname;
                    Global.gbUTF8 = sa[5] == "1" ? true : false;
                    // Each option is true only for the exact text "1". Any other value, including
                    // "", gives false.
                    Global.gOptions.XMLPassThrough = sa[8] == "1" ? true : false;
                    Global.gOptions.XMLDelete = sa[9] == "1" ? true : false;
                    Global.gOptions.XMLCopy = sa[10] == "1" ? true : false;
                    Global.gfrmImport.o.rbSammel.IsChecked = sa[12] == "1" ? true : false;
                    Global.gfrmImport.o.rbGut.IsChecked = sa[13] == "1" ? true : false;
                    Global.gOptions.Sammel = sa[12] == "1";
                    Global.gOptions.GutLast = sa[13] == "1";
                    Global.gfrmImport.o.spSammelEinz.Visibility =
                        Global.gOptions.Sammel ? Visibility.Visible : Visibility.Collapsed;
                    Global.gfrmImport.o.spGutLast.Visibility =
                        Global.gOptions.GutLast ? Visibility.Visible : Visibility.Collapsed;
                    Global.gfrmImport.d.txtCopy.Text = sa[11];
                    Global.gfrmImport.o.cbTyp.SelectedIndex = MibelixProcs.StringToInt(sa[14]);
                    mFormat = sa[3];
                    // Reads back the radio state set from sa[12] just above, so it matches
                    // Global.gOptions.Sammel.
                    Global.IsAutoSammelImport = Global.gfrmImport.o.rbSammel.IsChecked.Value;
                    if (sa.Length > 15) 
                    {
                        // Bestand is only ever set to true here, so a true value left from an
                        // earlier run stays when field 15 is not "1".
                        if (sa[15] == "1") 
                        {
                            Global.gfrmImport.o.rbBestand.IsChecked = true;
                            Global.gOptions.Bestand = true;
                        }
                        Global.gfrmImport.o.rbSofort.IsChecked = sa[16] == "1" ? true : false;
                        Global.gfrmImport.o.rbDate.IsChecked = sa[17] == "1" ? true : false;
                        Global.gfrmImport.o.rbFile.IsChecked = sa[18] == "1" ? true : false;
                        Global.gfrmImport.o.spDate.Visibility = System.Windows.Visibility.Visible;
                    }
                    if (!Global.gfrmImport.fe.SetProfile(sa[6])) return false;
                    break;

            
            }
            // Headless path: the file is parsed and the results written without the user stepping
            // through the wizard.
            if (!Global.gbChangeGespImport)
            {
                // Import ohne Dialog.
                Import.mbAllocateFields = true;
                Global.gbShowMBGespImport = false;
                // The return value is not used. Only a failing Parse aborts the run.
                Global.gfrmImport.d.FilesExist();
                if (!Global.gfrmImport.d.Parse()) return false;

                // Wenn von Hand das Ablaufdatum setzen
                string AusfDatum = "01.01.1990";
                // Over both order lists, the first non-empty execution date found replaces the
                // default. Later orders do not change it, because only the default or "" is
                // overwritten.
                if (Global.gAuftraege != null) 
                {
                    for (int k = 0; k < 2; k++) 
                    {
                        foreach (MibelixAuftrag auf in Global.gAuftraege[k]) 
                        {
                            clsVorschau vs = new clsVorschau();
                            if (AusfDatum == "01.01.1990" | AusfDatum == "")
                                AusfDatum = auf.AusfDatum;
                        }
                    }
                }
                // An empty date falls back to now. Otherwise the date text is converted through
                // ConvHbci2Date before parsing.
                DateTime dAmDeffault = AusfDatum != "" ? Convert.ToDateTime(MibelixProcs.ConvHbci2Date(AusfDatum)) : DateTime.Now;
                // Because DateTime.Now includes the time of day, a date of today at midnight is
                // also earlier than now, so past dates and today both become tomorrow.
                if (dAmDeffault < DateTime.Now) dAmDeffault = DateTime.Now.AddDays(1);
                Global.gfrmImport.o.dtAm.SelectedDate = dAmDeffault;

                Global.gfrmImport.v.Write();

                // Hier nicht mehr die Optionen setzen, wenn die Optionsdatei beim Laden gelöscht wurde!
                // Dann würde die Option überlagert werden.
                //
                bool bSetOptions = false;
                // Only Zahlung, unless XMLPassThrough is set, and Umsätze can turn bSetOptions on.
                // Every other type leaves the options unwritten.
                switch (Global.gImport) 
                {
                    case Global.eImport.Empfänger: break;
                    case Global.eImport.Mandat: break;
                    case Global.eImport.Kategorien: break;
                    case Global.eImport.OPOS: break;
                    case Global.eImport.DepotUms: break;
                    case Global.eImport.Depot: break;

                    case Global.eImport.Zahlung:

                        if (Global.gOptions.XMLPassThrough) break;
                        bSetOptions = true;
                        break;

                    case Global.eImport.Umsätze:    // Hier auf diese Art, da sonst mit FormatAnpassung().. eine 
                                                    // Referenz ungültig wurde. Argh...

                        int Start = MibelixProcs.StringToInt(Global.gUms[0].Buchungsdatum);
                        int Ende = MibelixProcs.StringToInt(Global.gUms[Global.gUms.Count - 1].Buchungsdatum);
                        bool Desc = (Start > Ende);
                        List<MibelixUmsatz> nSortiert = null;
                        if (Desc)
                            nSortiert = Global.gUms.OrderByDescending(l => decimal.Parse(l.LaufNr)).ToList();
                        else
                            nSortiert = Global.gUms.OrderBy(l => l.Buchungsdatum).ToList();

                        // Other code reads Global.gUms, so the sorted list must replace it rather
                        // than stay local.
                        Global.gUms = nSortiert; // Wichtig, dass das Original auch aktualisiert wird!
                        // For MT940 with automatic account matching, the options are written only
                        // when gbOptionRemoved is set.
                        if (Global.gFormat == Global.eFormat.MT940 &&
                            Global.gbAutoKonto &&
                            !Global.gbOptionRemoved) 
                        {
                            // Nicht setzen!
                        }
                        else bSetOptions = true;

                        break;
                }
                if (bSetOptions)
                {
                    Global.gfrmImport.o.Write(false);	// Ohne Plausi, ohne Dialog
                }
                // Set back to true because it was turned off for the duration of the headless run.
                Global.gbShowMBGespImport = true;
                // Collected info text is shown only for interactive runs, never during an
                // automatic import.
                if (!string.IsNullOrEmpty(Global.gsInfo) && !Global.IsAutoImport)
                    MessageBox.Show(Global.gsInfo, "Import", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                // Format nicht neu setzen, die Umsätze müssen sich dann nicht neu laden!

                Global.gfrmImport.o.ShowOptions();
            }
            
            return true;
        }
        #endregion

        /// <summary>
        /// Sets the change flag before DoImport, so the row is only loaded and not run. DoImport
        /// must come before the switch, because the switch reads the Global.gImport it sets and
        /// SetFormat uses the mFormat it stores. A type DoImport does not handle leaves
        /// Global.gImport at its previous value.
        /// </summary>
        private void btnChange_Click(object sender, RoutedEventArgs e) 
        {
            Imports import = (Imports)grdImport.Items[grdImport.SelectedIndex];
            Global.gbChangeGespImport = true;
            Global.gGespImportID = import.ID;
            DoImport();
            MessageBox.Show("Der gespeicherte Import '" + import.Name + 
                "' wurde in den Assistent geladen. Folgen Sie dem Assistenten, um die gewünschten Änderungen vorzunehmen.",
                "Gespeicherte Import bearbeiten", MessageBoxButton.OK, MessageBoxImage.Information);
            Global.gfrmImport.i.txtName.Text = import.Name;
            // Selects the matching type radio button and sets Global.IndexDatei to 2 or 3 for each
            // type.
            switch (Global.gImport) 
            {
                case Global.eImport.Umsätze:
                    Global.gfrmImport.s.rbUms.IsChecked = true;
                    Global.IndexDatei = 3;
                    break;

                case Global.eImport.Empfänger:
                    Global.gfrmImport.s.rbEmpf.IsChecked = true;
                    Global.IndexDatei = 2;
                    break;

                case Global.eImport.Mandat:
                    Global.gfrmImport.s.rbMandat.IsChecked = true;
                    Global.IndexDatei = 2;
                    break;

                case Global.eImport.Kategorien:
                    Global.gfrmImport.s.rbKat.IsChecked = true;
                    Global.IndexDatei = 2;
                    break;

                case Global.eImport.Depot:
                    Global.gfrmImport.s.rbDepot.IsChecked = true;
                    Global.IndexDatei = 3;
                    break;

                case Global.eImport.DepotUms:
                    Global.gfrmImport.s.rbDepotUms.IsChecked = true;
                    Global.IndexDatei = 3;
                    break;

                case Global.eImport.Zahlung:
                    Global.gfrmImport.s.rbZahlungen.IsChecked = true;
                    Global.IndexDatei = 3;
                    break;
            }
            Global.gfrmImport.SetImport();
            // The format is applied again after SetImport so that the stored format is the one
            // shown.
            if (mFormat != "") Global.gfrmImport.f.SetFormat(mFormat);
            Global.gfrmImport.i.chkName.IsChecked = true;
            // Restarts the wizard at its first page with every page already filled from the saved
            // row.
            Global.gfrmImport.wiz.ShowPage(0);
        }

        /// <summary>
        /// Deletes only after the user answers Yes. FillGrid then reloads the list and re-evaluates
        /// which buttons are enabled.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e) 
        {
            if (MessageBox.Show("Möchten Sie den markierten Import wirklich löschen?", "Import löschen",
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) 
            {
                Imports import = (Imports)grdImport.Items[grdImport.SelectedIndex];
                Global.gDB.Execute("DELETE FROM Daten WHERE ID=" + import.ID);
                FillGrid();
            }
        }

        /// <summary>
        /// Global.gbGespImport is true only for the duration of this run, and the success value of
        /// DoImport is not used.
        /// </summary>
        private void btnDo_Click(object sender, RoutedEventArgs e) 
        {
            Imports import = new Imports();
            import = (Imports)grdImport.Items[grdImport.SelectedIndex];
            Global.gbGespImport = true;
            DoImport(import.ID);
            Global.gbGespImport = false;
        }
    }
}
