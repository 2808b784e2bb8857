/*
 * Lets the user pair the application's target field names with the columns of a delimited import
 * file, then parses that file using the pairing. When the page loads it fills three lists:
 * grdBanCo gets the target names for the data kind in Global.gDaten, grdIn gets the file's header
 * columns with a preview value from the second line, and cboProfil gets the stored profiles.
 * btnZuord_Click and btnZuordDel_Click move rows between those lists and the pairing grid
 * grdZuord. Profiles are rows of the Daten table with Typ 8, holding the name, a type tag and one
 * "column;target;header" entry per pairing, all separated by tabs. SaveProfile writes them and
 * btnLoad_Click rebuilds grdZuord from them; Plausi turns grdZuord into column indices in
 * Global.gCSVFields and then runs the parser chosen by Global.gImport.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Db;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Import
{
    /// <summary>
    /// Interaction logic for Felder.xaml
    /// </summary>
    public partial class Felder : MibelixWizardPage
    {
        /// <summary>
        /// btnZuord_Click and btnLoad_Click leave this target name in grdBanCo after it is
        /// assigned, so any number of file columns can be paired with it. AllocateFields has no
        /// case for it, so such pairings set no column index.
        /// </summary>
        const String STR_SONSTIGES = "(sonstiges)";
        /// <summary>
        /// Row type shared by all three grids. grdBanCo rows carry only NameBanCo. grdIn rows carry
        /// NameIn (header text), Vorschau (value from the preview line), ID (zero-based column
        /// index) and Pos (one-based). grdZuord rows combine the target's NameBanCo with the
        /// column's NameIn, Vorschau and ID.
        /// </summary>
        public class clsGridRowItem
        {
            public string NameBanCo { get; set; }
            public string NameIn { get; set; }
            public string Vorschau { get; set; }
            public int ID { get; set; }
            public int Pos { get; set; }
        }

        /// <summary>
        /// Target names for Global.eDaten.dUMS. These exact strings are the keys of the switch in
        /// AllocateFields and are also stored in saved profiles, where btnLoad_Click matches them
        /// again by text. Changing one therefore changes both the field it fills and whether older
        /// profiles still match. Entries without a case in AllocateFields, such as "Auszugnummer",
        /// can be paired but set no column index.
        /// </summary>
        String[] Umsaetze = { "Name 1", "Name 2", "IBAN/Kontonummer", "BIC/Bankleitzahl",
                                     "Export-Bankname", "Export-Kontonummer", "Betrag", "Währung", 
                                     "Verwendungszweck", "Wertstellungsdatum", "Buchungsdatum", "Saldo davor", 
                                     "Saldo danach", "Buchungstext", "Textschlüssel", "Kategorie", "Kategorie-Name", 
                                     "Notizen", "Anzahl Splittbuchungen", "Auszugnummer", "Auszugseite",
                                     "Buchungs-ID", "Verwendungszweck 2", "Verwendungszweck 3",
                                     "Verwendungszweck 4", "Verwendungszweck 5",
                                     "Mandatsreferenz", "Gl\u00e4ubiger-ID", "Primanota", "EndToEndID"
                                   };
        Int64[] UmsIndex = { 0, 1, 2, 3 , 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29 };

        /// <summary>
        /// Target names for dEMP; LoadBanCoGrid also offers this list for dMAN.
        /// </summary>
        String[] Empfaenger = { "Name 1", "Name 2", "IBAN/Kontonummer", "BIC/Bankleitzahl", "Institut",
                                        "Institut-Ort", "Betrag", "Währung", "Verwendungszweck", "Stra\u00dfe", "Ort", "Telefon",
                                        "Mandatsreferenz", "Ausstellungsdatum", "Sequenz", "Notizen" };
        Int64[] EmpfIndex = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15 };

        /// <summary>
        /// Target names for dKAT, filling Einnahmen and Kat in AllocateFields.
        /// </summary>
        String[] Kategorien = { "Einnahmen", "Kategorie" };
        Int64[] KatIndex = { 0, 1 };

        /// <summary>
        /// Target list offered when Global.gDaten is dWKZ.
        /// </summary>
        String[] MultiPay = { "Bezeichnung", "Name", "IBAN/Kontonummer", "BIC/Bankleitzahl", "Institut",
                               "Institut-Ort", "Betrag", "Währung", "Erstmals", "Letztmals", "Turnus", "Fällig", "Textschlüssel", "Gruppe", "Verwendungszweck" };
        Int64[] MultiPayIndex = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9,10,11,12,13,14 };

        /// <summary>
        /// Target list for dZSS. "Art", "Gläubiger-ID", "MsgId" and "PmtInfId" have no case in
        /// AllocateFields.
        /// </summary>
        String[] Zahlungen = { "Art", "IBAN/Kontonummer", "BIC/Bankleitzahl", "Betrag", "Währung", "Erstmals", "Letztmals", 
                                       "Turnus", "Fällig", "Verwendungszweck", "Name", "Mandatsreferenz", "Mandatsdatum", "Sequenz",
                                       "Gläubiger-ID", "MsgId", "PmtInfId"};
        Int64[] ZahlIndex = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15 };


        /// <summary>
        /// Target list for dOPS. "Kundennummer", "BelegNr" and "Datum" have no case in
        /// AllocateFields, while "Name" fills Name1 and "Verwendungszweck" fills the first VWZIndex
        /// slot.
        /// </summary>
        String[] OPOS = { "Kundennummer", "Verwendungszweck", "Name", "BelegNr", "Betrag", "Währung", "Datum", "Fällig" };
        Int64[] OPOSIndex = { 0, 1, 2, 3, 4, 5, 6, 7 };

        /// <summary>
        /// Target list for dDEP, matched in AllocateFields by its exact spelling, including
        /// "EInheit".
        /// </summary>
        String[] Depot = { "Bezeichnung", "WKN", "ISIN", "Anzahl", "EInheit", "Kauf Kurs", "Kauf Datum", "Kurs", "Kurs Datum", "Kurs Uhrzeit", "Börse" };
        Int64[] DepotIndex = { 0, 1, 2, 3, 4, 5, 6, 7,8,9,10,11 };

        public Felder()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Gives callers the page's root grid control, declared in the XAML as grd.
        /// </summary>
        public Grid GetGrid()
        {
            return (Grid)grd;
        }

        /// <summary>
        /// Does no setup here; the grids and the profile list are filled by grd_Loaded once the
        /// grid is loaded.
        /// </summary>
        public override bool OnLoad()
        {
            return true;
        }

        /// <summary>
        /// Returns false without parsing when grdZuord holds no pairing. Otherwise it fills
        /// Global.gCSVFields from the pairings, calls the parser for the selected import kind and
        /// passes on that parser's result.
        /// </summary>
        public override bool Plausi()
        {
            Import.bIsAmex = false;
            bool bOk = false;

            if (grdZuord.Items.Count < 1)
            {
                MessageBox.Show("Bitte die Felder zuordnen.", "Felder zuordnen", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            else
            {
                // Rebuilds Global.gCSVFields from the current pairings before any parser is
                // called.
                AllocateFields();
                Import.mbAllocateFields = false;

                // The parser is chosen by Global.gImport, whereas the target list came from
                // Global.gDaten. An import kind without a case here leaves bOk false, so Plausi
                // returns false.
                switch (Global.gImport)
                {
                    case Global.eImport.Umsätze:            bOk = Import.ParseUms(Global.gDateiname); break;
                    case Global.eImport.Empfänger:          bOk = Import.ParseEmpf(Global.gDateiname); break;
                    case Global.eImport.Mandat:             bOk = Import.ParseMandat(Global.gDateiname); break;
                    case Global.eImport.Kategorien:         bOk = Import.ParseKategorie(Global.gDateiname); break;
                    case Global.eImport.Zahlung:            bOk = Import.ParseZahlung(Global.gDateiname); break;
                    case Global.eImport.OPOS:               bOk = Import.ParseOPOS(Global.gDateiname); break;
                    case Global.eImport.Depot:              bOk = Import.ParseDepot(Global.gDateiname); break;
                }

                // The preview on the import form is shown only when the parser reported success.
                if (bOk)
                {
                    Global.gfrmImport.v.ShowPreview();
                }
                return bOk;
            }
        }

        /// <summary>
        /// Saves the current pairings as a new profile under sName. If the combo list already holds
        /// an entry with exactly the same text, "keine" included, the save stops with a message.
        /// Example: the name "Konto A" with one pairing of column 3 to "Betrag", whose header is
        /// "Amount", is stored as "Konto A", tab, the type tag, tab, "3;Betrag;Amount".
        /// </summary>
        public void SaveProfile(String sName)
        {
            foreach (ComboBoxItem cbi in cboProfil.Items)
            {
                if (cbi.Content.ToString() == sName)
                {
                    MessageBox.Show("Einen Profil mit diesen Namen existiert bereits.", "Profil speichern", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
            }
            
            String sTyp = "";
            // As in LoadProfiles, mandates use the payee tag.
            switch (Global.gDaten)
            {
                case Global.eDaten.dUMS:    sTyp = Constants.EXP_FELD_UMS; break;
                case Global.eDaten.dEMP:    sTyp = Constants.EXP_FELD_EMP; break;
                case Global.eDaten.dMAN:    sTyp = Constants.EXP_FELD_EMP; break;
                case Global.eDaten.dKAT:    sTyp = Constants.EXP_FELD_KAT; break;
                case Global.eDaten.dWKZ:    sTyp = Constants.EXP_FELD_WKZ; break;
                case Global.eDaten.dZSS:    sTyp = Constants.EXP_FELD_ZSS; break;
                case Global.eDaten.dOPS:    sTyp = Constants.EXP_FELD_OPS; break;
                case Global.eDaten.dDEP:    sTyp = Constants.EXP_FELD_DEP; break;
                // A data kind without a tag is not saved, and no message is shown.
                default: return;
            }

            // Slots 0 and 1 hold the name and the type tag, so the pairings start at slot 2.
            int i = 2;
            string[] arr = new string[grdZuord.Items.Count + 2];
            arr[0] = sName;
            arr[1] = sTyp;
            foreach (clsGridRowItem item in grdZuord.Items)
            {
                // btnLoad_Click splits first on tab and then on ';' and reads the first three
                // parts, so header and target texts must contain neither character.
                arr[i] = item.ID.ToString() + ";" + item.NameBanCo + ";" + item.NameIn;
                i++;
            }
            var result = String.Join('\t'.ToString(), arr);

            
            RecordSet rs = new RecordSet();
            int iID = Global.GetMax("ID", "Daten", true);
            // Typ 8 is the value that LoadProfiles and btnLoad_Click filter on. Single quotes in
            // the text are doubled so they stay inside the quoted SQL literal. The date is written
            // in the current culture's short date format.
            String sSQL = "INSERT INTO Daten (ID, Daten, Datum, Typ) VALUES (" + iID.ToString() + ", '" + result.Replace("'", "''") + "', '" + DateTime.Now.ToShortDateString() + "', " + 8.ToString() + ")";
            Global.gDB.Execute(sSQL);
            // The new ID becomes the active profile, just as btnLoad_Click sets it when a profile
            // is loaded.
            Global.ProfilID = iID;
        }
        /// <summary>
        /// Rebuilds Global.gCSVFields from grdZuord: for each pairing, the field named by the
        /// target text is set to the file column index in ID. Several target texts share one field;
        /// for example "Name", "Name 1" and "Empfängername" all set Name1. When two pairings hit
        /// the same field, the later row in grdZuord wins. Texts without a case are ignored.
        /// </summary>
        private void AllocateFields()
        {
            Global.gCSVFields = new Global.csvFields();
            Global.gCSVFields.Clear();
            foreach (clsGridRowItem gr in grdZuord.Items)
            {
                switch (gr.NameBanCo)
                {
                    case "Kontonummer":                 Global.gCSVFields.Konto = gr.ID; break;
                    case "IBAN/Kontonummer":            Global.gCSVFields.IBAN = gr.ID; break;
                    case "Bankleitzahl":                Global.gCSVFields.BLZ = gr.ID; break;
                    case "BIC/Bankleitzahl":            Global.gCSVFields.BIC = gr.ID; break;
                    case "Empfängername":               Global.gCSVFields.Name1 = gr.ID; break;
                    case "Name":                        Global.gCSVFields.Name1 = gr.ID; break;
                    case "Name 1":                      Global.gCSVFields.Name1 = gr.ID; break;
                    case "Name 2":                      Global.gCSVFields.Name2 = gr.ID; break;
                    case "Institut":                    Global.gCSVFields.BankName = gr.ID; break;
                    case "Stra\u00dfe":                 Global.gCSVFields.Strasse = gr.ID; break;
                    case "Ort":                         Global.gCSVFields.Ort = gr.ID; break;
                    case "Telefon":                     Global.gCSVFields.Telefon = gr.ID; break;
                    case "Verwendungszweck":            Global.gCSVFields.VWZIndex[0] = gr.ID; break;
                    case "Verwendungszweck 1":          Global.gCSVFields.VWZIndex[0] = gr.ID; break;
                    // The slot index is the number in the text minus one, so "Verwendungszweck 3"
                    // fills VWZIndex[2].
                    case "Verwendungszweck 2":          Global.gCSVFields.VWZIndex[1] = gr.ID; break;
                    case "Verwendungszweck 3":          Global.gCSVFields.VWZIndex[2] = gr.ID; break;
                    case "Verwendungszweck 4":          Global.gCSVFields.VWZIndex[3] = gr.ID; break;
                    case "Verwendungszweck 5":          Global.gCSVFields.VWZIndex[4] = gr.ID; break;
                    case "Verwendungszweck 6":          Global.gCSVFields.VWZIndex[5] = gr.ID; break;
                    case "Verwendungszweck 7":          Global.gCSVFields.VWZIndex[6] = gr.ID; break;
                    case "Verwendungszweck 8":          Global.gCSVFields.VWZIndex[7] = gr.ID; break;
                    case "Verwendungszweck 9":          Global.gCSVFields.VWZIndex[8] = gr.ID; break;
                    case "Verwendungszweck 10":         Global.gCSVFields.VWZIndex[9] = gr.ID; break;
                    case "Verwendungszweck 11":         Global.gCSVFields.VWZIndex[10] = gr.ID; break;
                    case "Verwendungszweck 12":         Global.gCSVFields.VWZIndex[11] = gr.ID; break;
                    case "Verwendungszweck 13":         Global.gCSVFields.VWZIndex[12] = gr.ID; break;
                    case "Verwendungszweck 14":         Global.gCSVFields.VWZIndex[13] = gr.ID; break;
                    case "Buchungsdatum":               Global.gCSVFields.BuchDat = gr.ID; break;
                    case "Wertstellungsdatum":          Global.gCSVFields.WertDat = gr.ID; break;
                    case "Betrag":                      Global.gCSVFields.Betrag = gr.ID; break;
                    case "Währung":                     Global.gCSVFields.Waehrung = gr.ID; break;
                    case "Saldo davor":                 Global.gCSVFields.SaldoVor = gr.ID; break;
                    case "Saldo danach":                Global.gCSVFields.SaldoNach = gr.ID; break;
                    case "Buchungstext":                Global.gCSVFields.BuchText = gr.ID; break;
                    case "Kategorie":                   Global.gCSVFields.Kat = gr.ID; break;
                    case "Kategorie-Name":              Global.gCSVFields.KatName = gr.ID; break;
                    case "Einnahmen":                   Global.gCSVFields.Einnahmen = gr.ID; break;

                    case "Institut-Ort":                Global.gCSVFields.BankOrt = gr.ID; break;
                    case "Erstmals":                    Global.gCSVFields.Erstmal = gr.ID; break;
                    case "Letztmals":                   Global.gCSVFields.Letztmal = gr.ID; break;
                    case "Turnus":                      Global.gCSVFields.Turnus = gr.ID; break;
                    case "Fällig":                      Global.gCSVFields.Faellig = gr.ID; break;
                    case "Textschlüssel":               Global.gCSVFields.TextSchl = gr.ID; break;
                    case "Gruppe":                      Global.gCSVFields.Gruppe = gr.ID; break;
                    case "Mandatsreferenz":             Global.gCSVFields.Mandatsref = gr.ID; break;
                    // "Mandatsdatum" from the dZSS list and "Ausstellungsdatum" from the payee
                    // list both fill DtOfSgntr.
                    case "Mandatsdatum":                Global.gCSVFields.DtOfSgntr = gr.ID; break;
                    case "Ausstellungsdatum":           Global.gCSVFields.DtOfSgntr = gr.ID; break;
                    case "Sequenz":                     Global.gCSVFields.Sequenz = gr.ID; break;

                    case "Bezeichnung":                 Global.gCSVFields.WpName = gr.ID; break;
                    case "WKN":                         Global.gCSVFields.WKN = gr.ID; break;
                    case "ISIN":                        Global.gCSVFields.ISIN = gr.ID; break;
                    case "Anzahl":                      Global.gCSVFields.Anzahl = gr.ID; break;
                    case "EInheit":                     Global.gCSVFields.Einheit = gr.ID; break;
                    case "Kauf Kurs":                   Global.gCSVFields.KaufPreis = gr.ID; break;
                    case "Kauf Datum":                  Global.gCSVFields.WpName = gr.ID; break;
                    case "Kurs":                        Global.gCSVFields.KursPreis = gr.ID; break;
                    case "Kurs Datum":                  Global.gCSVFields.KursDatum = gr.ID; break;
                    case "Kurs Uhrzeit":                Global.gCSVFields.KursPreis = gr.ID; break;
                    case "Börse":                       Global.gCSVFields.Boerse = gr.ID; break;
                }
            }
        }

        /// <summary>
        /// Rebuilds cboProfil for the current data kind. It first adds a "keine" entry tagged -1.
        /// It then adds one entry for each Daten row with Typ 8 whose second tab-separated part
        /// equals this kind's tag, showing the first part as the name and carrying the row ID as
        /// the tag. The load and delete buttons are enabled only when at least one stored profile
        /// is listed.
        /// </summary>
        private void LoadProfiles()
        {
            String sTyp = "";
            String sDaten = "";
            switch (Global.gDaten)
            {
                 case Global.eDaten.dUMS: sTyp = Constants.EXP_FELD_UMS; break;
                case Global.eDaten.dEMP:  sTyp = Constants.EXP_FELD_EMP; break;
                case Global.eDaten.dMAN:  sTyp = Constants.EXP_FELD_EMP; break;
                case Global.eDaten.dKAT: sTyp = Constants.EXP_FELD_KAT; break;
                case Global.eDaten.dWKZ: sTyp = Constants.EXP_FELD_WKZ; break;
                case Global.eDaten.dZSS: sTyp = Constants.EXP_FELD_ZSS; break;
                case Global.eDaten.dOPS: sTyp = Constants.EXP_FELD_OPS; break;
                case Global.eDaten.dDEP: sTyp = Constants.EXP_FELD_DEP; break;
                // An unknown data kind returns before the list is cleared, so the old entries
                // stay.
                default: return;
            }

            cboProfil.Items.Clear();
            string[] arr;
            ComboBoxItem cbi = new ComboBoxItem();
            cbi.Tag = -1;
            cbi.Content = "keine";
            cboProfil.Items.Add(cbi);

            RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + 8.ToString(), Global.gDB);
            rs.MoveFirst();
            while (!rs.EOF)
            {
                // Trim also strips tabs, so a profile saved with an empty name loses its leading
                // separator. Its tag then lands in part 0, and the row is not listed.
                sDaten = rs.GetValue("Daten").Trim();
                if (sDaten != "")
                {
                    arr = sDaten.Split('\t');
                    // Rows without any tab are skipped.
                    if (arr.Length > 1)
                    {
                        if (arr[1] == sTyp)
                        {
                            cbi = new ComboBoxItem();
                            cbi.Tag = rs.GetLong("ID");
                            cbi.Content = arr[0];
                            cboProfil.Items.Add(cbi);
                        }
                    }
                }
                rs.MoveNext();
            }
            rs.Close();

            cboProfil.SelectedIndex = 0;
            btnDelete.IsEnabled = (cboProfil.Items.Count < 2 ? false : true);
            btnLoad.IsEnabled = btnDelete.IsEnabled;
        }

        /// <summary>
        /// Selects the stored profile whose tag text equals profileID and loads it through
        /// btnLoad_Click, so cboProfil must already have been filled by LoadProfiles. Empty input
        /// or a number below 1 means no profile and returns true without changes. An ID that is not
        /// in the list, for example one saved for another data kind, shows a warning and returns
        /// false.
        /// </summary>
        public bool SetProfile(string profileID)
        {
            if (String.IsNullOrEmpty(profileID))
                return true;

            if (MibelixProcs.StringToInt(profileID) < 1)
                return true;

            foreach (ComboBoxItem cbi in cboProfil.Items)
            {
                // The comparison is on text: "012" does not match a tag whose text is "12".
                if (cbi.Tag.ToString() == profileID)
                {
                    cboProfil.SelectedItem = cbi;
                    btnLoad_Click(null,null);
                    return true;
                }
            }

            MessageBox.Show("Das gespeicherte Zuordnung die Importfelder konnte nicht gefunden werden!", "Gespeicherte Import laden", MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }

        /// <summary>
        /// Refills grdBanCo with the target list for Global.gDaten, in array order. An unknown kind
        /// returns before clearing and leaves the grid as it was.
        /// </summary>
        private void LoadBanCoGrid()
        {
            String[] arrNames;
            switch (Global.gDaten)
            {
                case Global.eDaten.dUMS: arrNames = this.Umsaetze; break;
                case Global.eDaten.dEMP: arrNames = this.Empfaenger; break;
                case Global.eDaten.dMAN: arrNames = this.Empfaenger; break;
                case Global.eDaten.dKAT: arrNames = this.Kategorien; break;
                case Global.eDaten.dWKZ: arrNames = this.MultiPay; break;
                case Global.eDaten.dZSS: arrNames = this.Zahlungen; break;
                case Global.eDaten.dOPS: arrNames = this.OPOS; break;
                case Global.eDaten.dDEP: arrNames = this.Depot; break;
                default: return;
            }

            grdBanCo.Items.Clear();
            for (int i = 0; i < arrNames.Length; i++)
            {
                clsGridRowItem gr = new clsGridRowItem();
                gr.NameBanCo = arrNames[i];
                grdBanCo.Items.Add(gr);
            }
        }

        /// <summary>
        /// Reads the header line and the first data line of Global.gDateiname with the system
        /// default encoding, removes all double quotes, and splits both on the first character of
        /// Global.gTrennzeichen. Each header part becomes a grdIn row with its preview value and
        /// its zero-based index in ID. Because quotes are removed before splitting, a separator
        /// inside a quoted value still splits that value.
        /// </summary>
        private void LoadImportGrid()
        {
            grdIn.Items.Clear();

            try
            {
                using (var swRead = new StreamReader(Global.gDateiname, Encoding.Default))
                {
                    String sLine = swRead.ReadLine().Replace("\"", "");  // Titelzeile für Felder
                    String sVorschau = "";
                    if (!swRead.EndOfStream)
                        sVorschau = swRead.ReadLine().Replace("\"", ""); // Vorschauzeile;
                    else
                        sVorschau = sLine; // Nur eine Zeile, Skip und dann gleich EOF
                    String[] arrFeld = sLine.Split(Global.gTrennzeichen[0]);
                    String[] arrVorschau = sVorschau.Split(Global.gTrennzeichen[0]);
                    for (int i = 0; i < arrFeld.Count(); i++)
                    {
                        clsGridRowItem gr = new clsGridRowItem();
                        gr.Pos = i + 1;
                        gr.NameIn = arrFeld[i];
                        // The preview line must have at least as many parts as the header.
                        // Otherwise this index throws, the catch ends the method, and grdIn keeps
                        // only the columns added before.
                        gr.Vorschau = arrVorschau[i];
                        gr.ID = i;
                        grdIn.Items.Add(gr);
                    }
                }
            }
            catch
            {
                // Any read error, including an empty file where ReadLine returns null, ends
                // loading without a message; grdIn keeps whatever was added.
                return;
            }
        }
        /// <summary>
        /// Loads the selected profile. When "keine" is selected it instead resets the page: the
        /// profile list, target list and file columns are reloaded and grdZuord is emptied.
        /// SetProfile calls this with null arguments, and neither argument is used.
        /// </summary>
        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            if (cboProfil.SelectedIndex == 0) // KEIN PROFIL, neu!
            {
                // Reloading the list also picks up profiles saved since the page was opened.
                LoadProfiles();
                LoadBanCoGrid();
                LoadImportGrid();

                grdZuord.Items.Clear();
                btnZuord.IsEnabled = true;
                btnZuordDel.IsEnabled = false;
                btnDelete.IsEnabled = false;
                Global.gfrmImport.InsertOption( true );
            }
            else
            {
                try
                {
                    // Each saved entry becomes a pairing again. Its target is taken out of
                    // grdBanCo, and the first file column with the same header text is taken out
                    // of grdIn and supplies the preview.
                    grdZuord.Items.Clear();

                    LoadBanCoGrid();
                    LoadImportGrid();
                    ComboBoxItem cbi = (ComboBoxItem)cboProfil.SelectedItem;
                    RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE ID = " + cbi.Tag?.ToString(), Global.gDB);
                    rs.MoveFirst();
                    if (!rs.EOF)
                    {
                        Global.ProfilID = rs.GetLong("ID");
                        String sDaten = rs.GetValue("Daten");
                        if (sDaten != "")
                        {
                            String[] arr = sDaten.Split('\t');

                            //Skip Header, Typ
                            for (int i = 2; i < (arr.Count()); i++)
                            {
                                // Empty parts, such as the one after a trailing tab, are skipped.
                                if (arr[i].Trim().Length == 0)
                                    continue;

                                // An entry with fewer than three ';' parts, or with a non-numeric
                                // index, throws. The catch then returns with the pairings added so
                                // far, without closing the record set or updating the buttons.
                                String[] arr2 = arr[i].Split(';');
                                clsGridRowItem gr = new clsGridRowItem();
                                gr.NameBanCo = arr2[1];
                                gr.NameIn = arr2[2];
                                // The column index comes from the profile, not from the current
                                // file; header texts are matched only to find the preview. An
                                // entry whose header is missing from the current file is therefore
                                // still added, with no preview and its saved index.
                                gr.ID = Convert.ToInt32(arr2[0]);

                                for (int k = 0; k < grdBanCo.Items.Count; k++)
                                {
                                    clsGridRowItem bz = (clsGridRowItem)grdBanCo.Items[k];
                                    if (bz.NameBanCo == gr.NameBanCo && gr.NameBanCo != STR_SONSTIGES)
                                    {
                                        grdBanCo.Items.RemoveAt(k); 
                                        break;
                                    }
                                }
                                for (int k = 0; k < grdIn.Items.Count; k++)
                                {
                                    clsGridRowItem imp = (clsGridRowItem)grdIn.Items[k];
                                    if (imp.NameIn == gr.NameIn)
                                    {
                                        gr.Vorschau = imp.Vorschau;
                                        grdIn.Items.RemoveAt(k); 
                                        break;
                                    }
                                }

                                grdZuord.Items.Add(gr);
                            }
                        }
                    }
                    rs.Close();
                    btnDelete.IsEnabled = true;
                    // Pairing stays possible only while more than one target and at least one file
                    // column remain.
                    btnZuord.IsEnabled = (grdBanCo.Items.Count > 1 && grdIn.Items.Count > 0 ? true : false);

                    Global.gfrmImport.InsertOption( false );
                }
                catch
                { 
                   return; 
                }
            }
        }

        /// <summary>
        /// Whatever the answer to the prompt, the options are marked as changed, except when Yes is
        /// answered while "keine" is selected.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Möchten Sie den gewählten Profil wirklich löschen?", "Import", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // The "keine" entry at index 0 is not a stored profile and is never deleted.
                if (cboProfil.SelectedIndex < 1)
                    return;
                // The profile row is deleted by the record ID held in the item's tag, and then the
                // entry is removed from the list.
                ComboBoxItem cbi = (ComboBoxItem)cboProfil.Items[cboProfil.SelectedIndex];
                Global.gDB.Execute("DELETE FROM Daten WHERE ID = " + cbi.Tag?.ToString());
                cboProfil.Items.RemoveAt(cboProfil.SelectedIndex);
                // Index 0 is never removed here, so "keine" remains and becomes selected again.
                if (cboProfil.Items.Count > 0)
                    cboProfil.SelectedIndex = 0;
            }

            Global.gOptions.Profil = true;
        }

        /// <summary>
        /// Undoes the selected pairing by adding a fresh target row and a fresh file-column row to
        /// the ends of grdBanCo and grdIn, not to their earlier positions. The column row keeps its
        /// header, preview and index, but its Pos is not restored. Both lists then select their
        /// first row, and pairing is enabled again.
        /// </summary>
        private void btnZuordDel_Click(object sender, RoutedEventArgs e)
        {
            if (grdZuord.SelectedIndex < 0)
            {
                MessageBox.Show("Bitte eine gewählte Zuordnung markieren.", "Felder zuordnen", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            clsGridRowItem Banco = new clsGridRowItem();
            clsGridRowItem Import = new clsGridRowItem();

            clsGridRowItem item = (clsGridRowItem)grdZuord.SelectedItem;
            Banco.NameBanCo = item.NameBanCo;
            Import.NameIn = item.NameIn;
            Import.Vorschau = item.Vorschau;
            Import.ID = item.ID;

            grdBanCo.Items.Add(Banco);
            grdIn.Items.Add(Import);

            grdZuord.Items.Remove(item);
            grdBanCo.SelectedIndex = 0;
            grdIn.SelectedIndex = 0;

            btnZuord.IsEnabled = true;
            Global.gOptions.Profil = true;
        }

        /// <summary>
        /// Pairs the selected target with the selected file column as a new grdZuord row carrying
        /// the column's index. The column always leaves grdIn; the target leaves grdBanCo unless it
        /// is STR_SONSTIGES. Example: target "Betrag" with column ID 6 adds a row that
        /// AllocateFields later turns into Global.gCSVFields.Betrag = 6. The button stays enabled
        /// while file columns remain.
        /// </summary>
        private void btnZuord_Click(object sender, RoutedEventArgs e)
        {
            if (grdBanCo.SelectedIndex < 0)
            {
                MessageBox.Show("Bitte eine verfügbare Feld auswählen.", "Felder zuordnen", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            if (grdIn.SelectedIndex < 0)
            {
                MessageBox.Show("Bitte eine CSV Feld auswählen.", "Felder zuordnen", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            clsGridRowItem Banco = (clsGridRowItem)grdBanCo.SelectedItem;
            clsGridRowItem Import = (clsGridRowItem)grdIn.SelectedItem;

            {
                clsGridRowItem item = new clsGridRowItem();
                item.NameBanCo = Banco.NameBanCo;
                item.NameIn = Import.NameIn;
                item.Vorschau = Import.Vorschau;
                item.ID = Import.ID;

                grdZuord.Items.Add(item);
                if (Banco.NameBanCo != STR_SONSTIGES)
                    grdBanCo.Items.Remove(Banco);
                grdIn.Items.Remove(Import);
                btnZuord.IsEnabled = (grdIn.Items.Count > 0 ? true : false);
                Global.gOptions.Profil = true;
            }
        }

        /// <summary>
        /// Shows a help message that names the application through Global.gName.
        /// </summary>
        private void btnInfo_Click(object sender, RoutedEventArgs e)
        {
            String sMsg = Global.gName + " erkennt die Header der zu importierenden Datei nicht. Bitte ordnen Sie die verfügbaren Felder den Feldern in der Importdatei zu oder wählen Sie ein gespeichertes Profil aus.";
            MessageBox.Show(sMsg, "Import", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }


        /// <summary>
        /// Fills the profile list, target list and file columns once the root grid has loaded;
        /// btnLoad_Click repeats the same three steps when "keine" is selected.
        /// </summary>
        private void grd_Loaded(object sender, RoutedEventArgs e)
        {
            LoadProfiles();
            LoadBanCoGrid();
            LoadImportGrid();
        }

    }
}
