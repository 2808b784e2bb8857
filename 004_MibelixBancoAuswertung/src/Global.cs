/*
 * Keeps the state of the current evaluation in static fields and moves it between a stored text
 * record and the live objects: gAusw (the evaluation), gDB (the database), the transaction
 * recordsets, the chart and the evaluation form. FillParameters splits a saved parameter string
 * into gAusw fields, resolves the accounts and the date range, and applies the chart settings.
 * GetDataFromParameters and SaveAuswertung go the other way: they join the fields with NUL
 * characters and write them, together with the result grid, to the Auswertungen table. Most
 * methods read gDB and gAusw directly, so both must be set first. Many failures are swallowed or
 * written to the log file at sCurUserPath.
 */
using Mibelix.Banco.Db;
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Controls.Charts;
using System.Windows.Input;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.Auswertung
{
    public static class Global
    {
        /// <summary>
        /// Path of the log file that WriteProtokoll appends to. It must hold a usable file path
        /// before any entry is written, because the StreamWriter constructor throws on an empty
        /// path.
        /// </summary>
        public static string sCurUserPath = "";
        /// <summary>
        /// Writer that is opened and closed again for each WriteProtokoll call, so no file handle
        /// stays open between entries.
        /// </summary>
        private static System.IO.StreamWriter sr = null;
        /// <summary>
        /// Reserved negative row keys for special rows of the result grid, named by their
        /// constants: balance, empty, sum and intermediate balance.
        /// </summary>
        public const int ROWKEY_SALDO = -2;
        public const int ROWKEY_EMPTY = -3;
        public const int ROWKEY_SUMME = -4;
        public const int ROWKEY_ZWISCH_SALDO = -5;

        /// <summary>
        /// Texts shown when an evaluation has no data. The second one also tells the user that the
        /// previous evaluation is loaded again.
        /// </summary>
        public const string AUSW_KEINE_DATEN = "Diese Auswertung ergab keine Daten!";
        public const string AUSW_KEINE_DATEN_AKTUALISIEREN = "Für diesen Zeitraum gibt es keine Umsätze.\r\nDie Auswertung ergibt deshalb keine Daten.\r\nDie vorherige Auswertung wird wieder geladen.";

        public static bool SaveSQL = true;

        public static bool Busy = false;
        public static bool Cancel = false;
        public static bool ShowProgress = true;
        public static bool bAufgeklappt = true;
        /// <summary>
        /// Row labels for income and for expenses that have no category.
        /// </summary>
        public const string EIN_OHNE_KAT = "Einnahmen ohne Kategorie";
        public const string AUS_OHNE_KAT = "Ausgaben ohne Kategorie";

        public static string WizardTitle = "Auswertungs-Assistent";

        /// <summary>
        /// Header texts of computed columns. FillChartBereich compares header cells with
        /// COL_PCNTSUMME and COL_PCNTKAT to keep percentage columns out of the chart interval list.
        /// </summary>
        public const string COL_PCNTKAT = "% OberKat.";
        public const string COL_SUMME = "Summe";
        public const string COL_PCNTSUMME = "% Summe";
        public const string COL_SALDO = "Saldo";
        public const string COL_MEAN = "Durchschnitt";

        public const string RESULT_OK = "OK";
        public const string RESULT_NOK = "";

        /// <summary>
        /// Default list of display columns, separated by colons.
        /// </summary>
        public const string Ausw_Spalten = "Konto:Buchung:Name:Verwendungszweck:Notiz:Betrag:Saldo";

        public static MibelixKategorien mKat;
        public static List<clsChartIntervals> cIntervals;
        /// <summary>
        /// gAusw is the evaluation that nearly every method here reads and writes. gfrmAusw is the
        /// evaluation form; its pages z, vo and a are updated only when the form and the page are
        /// not null.
        /// </summary>
        public static DataContainerBanco gDC;
        public static BraneRel gfrmAusw;
        public static AuswData gAusw;

        public static bool gbLoad = false;
        /// <summary>
        /// Set by SaveAuswertung to true on success and to false when saving throws.
        /// </summary>
        public static bool gResult = false;
        public static string gAuswData = "";
        /// <summary>
        /// When set, FillParameters leaves the form's range radio alone, resolves the range text
        /// into dates, and turns the range "alle" into the full booking span of the account.
        /// </summary>
        public static bool gbBudget = false;

        public static int AnzahlNonDepotKonten = 0;
        public static int AnzahlNonDepotKontenInaktiv = 0;

        public static eVariante gVariante;
        /// <summary>
        /// The mode controls several branches. Start and ChangeStart suppress the no-transactions
        /// message and force Grafik to 1 when saving. SaveSitzung marks the saved row with Typ 1.
        /// </summary>
        public static eModus gModus;

        public enum eModus
        {
            Normal = 0,
            Zeitraum = 1,
            Auswahl = 2,
            Change = 3,
            Start = 4,
            ChangeStart = 5,
            Load = 6,
            SaveSitzung = 7
        }

        /// <summary>
        /// These numbers are persisted, both in field 2 of the parameter string and in the Variante
        /// column of Auswertungen, so existing values must keep their numbers.
        /// </summary>
        public enum eVariante
        {
            EinAus = 0,
            Kontostand = 1,
            KategorieVergleich = 2,
            KategorieUmsätze = 3,
            EmpfängerVergleich = 4,
            EmpfängerUmsätze = 5,
            Suche = 6,
            Umsätze = 7,
            KategorieEmpfänger = 8,
            EmpfängerKategorie = 9,
            Ein = 10,
            Aus = 11,
            // weitere Varianten der Auswertungsseite, des Drucks und der Startseite
            Kontosaldierung = 12,
            EinAusGrafisch = 13,
            Prognose = 14,
            EinAusKumuliert = 15,
            KontostandKumuliert = 16,
            Konten = 17,
            Kriterien = 18,
            Sankey = 19,
            BuchungenDetail = 20,
            BuchungenLaenger = 21,
            DepotPositionen = 22,
            DepotPositionenMonAb = 23,
            JahreAbsolut = 24,
            JahreRelativ = 25,
            MonateAbsolut = 26,
            MonateRelativ = 27,
            KategorienAbsolutUms = 28,
            KategorienMonAb = 29,
            Kategorie_Summierung_prozentual = 30,
            Kategorie_Differenz_Zeitraum = 31,
            Kategorie_Differenz_prozentual = 32
        }

        /// <summary>
        /// Darstellung (Intervall) einer Auswertung, wie Zeitraum sie in gAusw.Darstellung setzt.
        /// </summary>
        public enum eDarstellung
        {
            /// <summary>
            /// The values match the interval codes used by Zeitabschnitt and GetDarstellung.
            /// GetDarstellung also accepts 3 for quarters, which has no member here.
            /// </summary>
            Monat = 1,
            Jahr = 12,
            Woche = 52,
            Tag = 365
        }

        /// <summary>
        /// Werte der Spalte Typ in DepotVerlauf: 0 sind die Werte der Wertpapiere (Depot.WriteToDepotverlauf).
        /// </summary>
        public enum eDepotVerlaufTyp
        {
            Wertpapier = 0
        }

        /// <summary>
        /// Appended after the two grid sums in the KEY column by SaveAuswertung.
        /// </summary>
        public static string gLastBuchID = "";
        public static bool bOK = false;

        public static Connection gDB;

        /// <summary>
        /// rsUmsAll holds transactions from DateTime.MinValue up to an end date (GetAllUms). rsUms
        /// and rsDepotSaldo cover one date range (OpenUmsatzRecordset).
        /// </summary>
        public static RecordSet rsUmsAll;
        public static RecordSet rsUms;
        public static RecordSet rsDepotSaldo;
        public static RecordSet rsZus;

        /// <summary>
        /// Account cache. FillKonten and FillParameters fill it from gDB the first time it is
        /// needed and reuse it afterwards.
        /// </summary>
        public static MibelixKonten gKonten;
        public static DateTime gMinDateVon;
        public static DateTime gMinDateBis;
        /// <summary>
        /// FillParameters applies the stored chart settings only when this field is not null.
        /// </summary>
        public static MibelixChart gChart;

        /// <summary>
        /// Clears gAusw to "all accounts" (KontoID -1) and adds every cached account whose type
        /// flags fall inside an allowed mask. For the Kontostand variant the mask is depot plus
        /// settlement accounts; for every other variant it is giro, overnight money and settlement
        /// accounts.
        /// </summary>
        public static void FillKonten()
        {
            mibelixKontoTyp xKontoTyp = 0;
            if (gAusw.Variante == eVariante.Kontostand) { xKontoTyp = mibelixKontoTyp.Depot | mibelixKontoTyp.Abrechnung; }
            else { xKontoTyp = mibelixKontoTyp.Giro | mibelixKontoTyp.Tagesgeld | mibelixKontoTyp.Abrechnung; }

            // Fills the account cache lazily the first time it is needed.
            if (gKonten == null) { gKonten = new MibelixKonten(); gKonten.Fill(gDB); }

            gAusw.KontoID = -1;
            clsKonto k = new clsKonto();
            foreach (KontoDaten w in gKonten.Items)
            {
                // OR-ing the account type into the mask changes the mask only if the account has a
                // bit outside it. For example, a depot account under the EinAus variant adds the
                // Depot bit and is skipped, while an account with type 0 always passes.
                if ((w.KontoTyp | xKontoTyp) != xKontoTyp) { continue; }
                k = new clsKonto
                {
                    KontoID = w.KontoID,
                    Kontoname = w.KontoName,
                    Saldo = w.Saldo,
                    Waehrung = w.KontoWährung
                };
                gAusw.KontoSet(k);
            }
        }

        /// <summary>
        /// Fills in missing dates on type-0 rows of UmsZusatz whose Buchungsdatum is empty. It
        /// takes Buchungsdatum and AuswDatum from the first eight characters of BuchungsID and
        /// copies Betrag from the matching Umsätze row.
        /// </summary>
        public static void UpdateUmsZusatz()
        {
            RecordSet xrs = new RecordSet("Select * from UmsZusatz where Typ = 0 and Buchungsdatum = ''", gDB);
            try
            {
                string xBuchDat = "";
                if (xrs.RecordCount > 0)
                {
                    // Warns the user before long runs, meaning more than 100 rows.
                    if (xrs.RecordCount > 100) { System.Windows.MessageBox.Show("Bitte beachten Sie, dass die Umsatzdaten einmalig geprüft werden. \nDies kann bis zu einer Minute dauern.", "Update Umsätze", MessageBoxButton.OK, MessageBoxImage.Asterisk); }

                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                    // Runs all row edits inside one transaction, which is committed after Update.
                    gDB.BeginTrans();

                    // Loads Umsätze once and filters it for each extra row, instead of running one
                    // query per row.
                    RecordSet rs = new RecordSet("Select * from Umsätze", gDB);
                    
                    xrs.MoveFirst();
                    while (!xrs.EOF)
                    {
                        // A BuchungsID shorter than eight characters makes Substring throw, which
                        // ends the loop in the catch block.
                        xBuchDat = xrs.GetValue("BuchungsID").Substring(0, 8);
                        xrs.SetValue("Buchungsdatum", xBuchDat);
                        xrs.SetValue("AuswDatum", xBuchDat);
                        rs.MoveFirst();
                        // Apostrophes are doubled so that IDs containing them still form a valid
                        // filter string. The match must agree on both the booking ID and the
                        // account.
                        rs.Filter("BuchungsID = '" + xrs.GetValue("BuchungsID").Replace("'", "''") + "' AND KontoID = " + xrs.GetLong("KontoID").ToString());
                        rs.MoveFirst();
                        // If no transaction matches, the existing Betrag is kept.
                        if (!rs.EOF) { xrs.SetValue("Betrag", rs.GetValue("Betrag")); }
                        xrs.MoveNext();
                    }
                }
                xrs.Update();
                gDB.CommitTrans();
                xrs.Close();
            }
            catch
            {
                // After a failure it still tries to commit and close; errors from that attempt are
                // ignored.
                try { gDB.CommitTrans(); xrs.Close(); }
                catch { }
            }
            // The wait cursor is reset on both the success path and the failure path.
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Parses a saved parameter string into gAusw. Field order: 0 name, 1 KontoID, 2 variant, 3
        /// interval, 4 and 5 dates, 6 show transactions, 7 selection, 8 selection count, 9 range,
        /// 10 account IDs, 11 chart settings, 12 BisString, 13 and later flags, 17 cost centre. An
        /// empty string changes nothing. Any exception writes the last step marker and the raw
        /// string to the log and leaves gAusw partly filled.
        /// </summary>
        public static void FillParameters(string sData)
        {
            // Step marker; each section updates it so that the log entry shows where parsing
            // stopped.
            string l = "Start";
            try
            {
                if (sData != "")
                {
                    // Fields are NUL-separated, as GetDataFromParameters writes them. If that
                    // yields fewer than two parts, '#' is tried as the separator.
                    string[] x = sData.Split((char)0);
                    if (x.Length < 2) { x = sData.Split((char)35); }
                    gAusw.Name = (x.Length > 0) ? x[0] : "Neue Auswertung";
                    // Convert.ToInt16 throws on non-numeric text or on values above 32767, which
                    // sends the whole parse to the catch block.
                    gAusw.KontoID = (x.Length > 1) ? Convert.ToInt16(x[1]) : -1;
                    gAusw.Variante = (x.Length > 2) ? (eVariante)Convert.ToInt16(x[2]) : eVariante.Kontostand;
                    // The default interval 12 is the yearly one (see eDarstellung).
                    gAusw.Darstellung = (x.Length > 3) ? Convert.ToInt16(x[3]) : 12;
                    // A date string is first converted to HBCI form and then to a DateTime.
                    gAusw.dVon = (x.Length > 4) ? MibelixProcs.ConvHbci2Date(MibelixProcs.ConvDateString2Hbci(x[4])) : DateTime.Now;
                    gAusw.dBis = (x.Length > 5) ? MibelixProcs.ConvHbci2Date(MibelixProcs.ConvDateString2Hbci(x[5])) : DateTime.Now;
                    l = "6";
                    gAusw.AnzeigeUms = (x.Length > 6) ? GetAsBool(x[6]) : false;
                    // Field 8 is read without a length check, so a string with fewer than nine
                    // fields ends in the catch block under step "6".
                    gAusw.iAnzAuswahl = MibelixProcs.StringToInt(x[8]);
                    // A selection count of 1, with the form's page a present, replaces the stored
                    // selection with a call to GetAll(true). In that case field 7 is not read.
                    if (gAusw.iAnzAuswahl == 1 && gfrmAusw != null && gfrmAusw.a != null)
                    {
                        l = "GetAll";
                        gfrmAusw.a.GetAll(true);
                    }
                    else
                    {
                        l = "7";
                        if (x[7].Length > 0)
                        {
                            // The selection lists are recreated only when field 7 has content;
                            // otherwise the lists already in gAusw stay as they are.
                            gAusw.AuswahlIDs = new List<int>();
                            gAusw.AuswahlEmpf = new List<string>();
                            gAusw.AuswahlEmpfUpper = new List<string>();
                            short sTemp = 0;
                            // Tab-separated items. Category variants keep only values that parse
                            // as Int16. All other variants keep non-blank names, plus an
                            // upper-case copy of each name.
                            string[] xSerial = x[7].Split((char)9);
                            foreach (string s in xSerial)
                            {
                                if (gAusw.Variante == eVariante.KategorieEmpfänger || gAusw.Variante == eVariante.KategorieVergleich || gAusw.Variante == eVariante.KategorieUmsätze)
                                {
                                    if (Int16.TryParse(s, out sTemp))
                                    { gAusw.AuswahlIDs.Add(sTemp); }
                                }
                                else
                                {
                                    if (s.Trim().Length > 0)
                                    {
                                        gAusw.AuswahlEmpf.Add(s);
                                        gAusw.AuswahlEmpfUpper.Add(s.ToUpper());
                                    }
                                }
                            }
                        }
                    }
                    l = "9";
                    if (x.Length > 9)
                    {
                        // Field 9 is split on '~'. With two parts, a first part of "-1" means
                        // explicit dates and the range text is rebuilt from dVon and dBis; any
                        // other first part means the second part is a named range, and the form's
                        // range radio is checked.
                        string[] xBereich = x[9].Split((char)126);
                        if (xBereich.Length > 1)
                        {
                            if (xBereich[0] == "-1") { gAusw.Bereich = gAusw.dVon.ToString("dd.MM.yyyy") + " - " + gAusw.dBis.ToString("dd.MM.yyyy"); }
                            else
                            {
                                gAusw.Bereich = xBereich[1];
                                if (gfrmAusw != null && gfrmAusw.z != null) { gfrmAusw.z.rbBereich.IsChecked = true; }
                            }
                        }
                        else if (xBereich.Length == 1 && string.IsNullOrEmpty(xBereich[0]) || xBereich[0] == "-1")
                        {
                            if (gfrmAusw != null && gfrmAusw.z != null)
                            {
                                gAusw.Bereich = gAusw.dVon.ToString("dd.MM.yyyy") + " - " + gAusw.dBis.ToString("dd.MM.yyyy");
                                gfrmAusw.z.dtVon.DisplayDate = gAusw.dVon;
                                gfrmAusw.z.dtVon.SelectedDate = gAusw.dVon;
                                gfrmAusw.z.dtBis.DisplayDate = gAusw.dBis;
                                gfrmAusw.z.dtBis.SelectedDate = gAusw.dBis;
                                gfrmAusw.z.rbVon.IsChecked = true;
                            }
                        }
                        else if (xBereich.Length == 1 && string.IsNullOrEmpty(xBereich[0]) || xBereich[0].IndexOf("aktueller Tag") > 0)
                        {
                            gAusw.dBis = DateTime.Today;
                            if (gfrmAusw != null && gfrmAusw.z != null)
                            {
                                gAusw.Bereich = gAusw.dVon.ToString("dd.MM.yyyy") + " - " + DateTime.Today.ToString("dd.MM.yyyy");
                                gfrmAusw.z.dtVon.DisplayDate = gAusw.dVon;
                                gfrmAusw.z.dtVon.SelectedDate = gAusw.dVon;
                                gfrmAusw.z.dtBis.DisplayDate = DateTime.Today;
                                gfrmAusw.z.dtBis.SelectedDate = DateTime.Today;
                                gfrmAusw.z.rbToday.IsChecked = true;
                                gfrmAusw.z.rbVon.IsChecked = true;
                            }
                            else { gAusw.Bereich = gAusw.dVon.ToString("dd.MM.yyyy") + " - " + DateTime.Today.ToString("dd.MM.yyyy"); }
                        }
                        else
                        {
                            // Any other text becomes the range itself. Outside the start modes and
                            // budget mode, with the form present, the form shows it as a named
                            // range. Otherwise a text shorter than 3 characters is treated as an
                            // index, and longer text is turned into dates by MibelixBereich.
                            gAusw.Bereich = (x.Length > 9) ? x[9] : "";
                            if (gModus != eModus.Start && gModus != eModus.ChangeStart && !gbBudget && gfrmAusw != null && gfrmAusw.z != null) { gfrmAusw.z.rbBereich.IsChecked = true; }
                            else
                            {
                                if (gAusw.Bereich.Length < 3) { GetBereichFromIndex(); }
                                else
                                {
                                    MibelixBereich xBereich2 = new MibelixBereich();
                                    xBereich2.Bereich = gAusw.Bereich;
                                    gAusw.dVon = xBereich2.DatumVonAsDate;
                                    gAusw.dBis = xBereich2.DatumBisAsDate;
                                }
                            }
                        }
                    }
                    // For ranges ending on or before today, an index text is converted to its
                    // name. For example, "4" becomes "letzte 30 Tage" through GetBereichFromIndex.
                    if (gAusw.dBis <= DateTime.Today)
                    {
                        if (gAusw.Bereich.Length < 3) { GetBereichFromIndex(); }
                    } 
                    
                    l = "11";
                    // Field 11 holds the chart settings, which are applied at once when a chart
                    // exists.
                    gAusw.GraphSettings = (x.Length > 11) ? x[11] : "";
                    if (gChart != null) { SetChartLookAndFeel(); }
                    // An existing BisString is kept; field 12 only fills it when it is empty.
                    if (gAusw.BisString == "" || gAusw.BisString == null) { gAusw.BisString = (x.Length > 12) ? x[12] : ""; }
                    // When BisString contains "aktuell" after position 0 and Bereich is a date
                    // span, only the end of the range text moves to today; dBis itself stays as it
                    // is.
                    if (gAusw.BisString.IndexOf("aktuell") > 0 && (gAusw.Bereich.IndexOf(" - ") > 0)) { gAusw.Bereich = gAusw.dVon.ToString("dd.MM.yyyy") + " - " + DateTime.Today.ToString("dd.MM.yyyy"); }
                    gAusw.AktMonth = (x.Length > 13) ? GetAsBool(x[13]) : true;
                    gAusw.Umbuchung = (x.Length > 14) ? GetAsBool(x[14]) : false;
                    gAusw.HauptKatSumme = (x.Length > 15) ? GetAsBool(x[15]) : false;
                    gAusw.EinzelKto = (x.Length > 16) ? GetAsBool(x[16]) : false;
                    gAusw.NurEinKat = (x.Length > 19) ? GetAsBool(x[19]) : false;
                    // Field 20 is read only when NurEinKat is false, so the two flags are never
                    // both true.
                    gAusw.NurAusKat = (x.Length > 20 && (!gAusw.NurEinKat)) ? GetAsBool(x[20]) : false;
                    gAusw.HauptKatSumme = (x.Length > 15) ? GetAsBool(x[15]) : false;
                    l = "25";
                    gAusw.NurHauptKat = (x.Length > 25) ? GetAsBool(x[25]) : false;
                    gAusw.YZoomed = (x.Length > 26) ? GetAsBool(x[26]) : false;
                    gAusw.colPcnt = (x.Length > 21) ? GetAsBool(x[21]) : false;
                    gAusw.colSumme = (x.Length > 22) ? GetAsBool(x[22]) : false;
                    gAusw.InaktivKonto = (x.Length > 24) ? GetAsBool(x[24]) : false;
                    l = "AuswKonto";
                    // Field 10 holds account IDs separated by ';'. When the field is missing, the
                    // result is an array with one empty entry.
                    gAusw.AuswKonto = (x.Length > 10) ? x[10].Split((char)59) : "".Split((char)0);
                    // Explicit accounts are used when a specific KontoID is set and field 10 has
                    // content, or when inactive accounts are requested. Otherwise FillKonten loads
                    // the type-filtered default set.
                    if (((gAusw.KontoID != -1) && (gAusw.AuswKonto.Length > 0) && (x[10].Length > 0)) || (gAusw.InaktivKonto))
                    {
                        if (gKonten == null) { gKonten = new MibelixKonten(); gKonten.Fill(gDB); }
                        string s = "";
                        clsKonto cKonto = new clsKonto();
                        KontoDaten kd = new KontoDaten();
                        gAusw.KontenClear();
                        for (int x2 = 0; x2 < gAusw.AuswKonto.Length; x2++)
                        {
                            s = gAusw.AuswKonto[x2].Trim();
                            if (s != "")
                            {
                                // Looks the ID up in the cache first; if the cache does not have
                                // it, the row is read straight from the Konten table.
                                kd = gKonten.ItemByID(Convert.ToInt16(s));
                                if (kd != null)
                                {
                                    cKonto = new clsKonto
                                    {
                                        KontoID = kd.KontoID,
                                        Kontoname = kd.KontoName,
                                        Saldo = kd.Saldo,
                                        Waehrung = kd.KontoWährung
                                    };
                                    gAusw.KontoSet(cKonto);
                                    // The currency of the first resolved account becomes the
                                    // evaluation currency.
                                    if (gAusw.Waehrung == "") { gAusw.Waehrung = kd.KontoWährung; }
                                }
                                else
                                {
                                    using (RecordSet r = new RecordSet("Select * from Konten where ID = " + s, gDB))
                                    {
                                        r.MoveFirst();
                                        if (!r.EOF)
                                        {
                                            cKonto = new clsKonto
                                            {
                                                KontoID = r.GetLong("ID"),
                                                Kontoname = r.GetValue("KontoName"),
                                                Saldo = r.GetValue("Saldo"),
                                                Waehrung = r.GetValue("Kontowährung")
                                            };
                                            gAusw.KontoSet(cKonto);
                                            if (gAusw.Waehrung == "") { gAusw.Waehrung = r.GetValue("KontoWährung"); }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else { FillKonten(); }
                    // In budget mode, the range "alle" covers the span from the account's first
                    // booking date to its last.
                    if (gbBudget && (gAusw.Bereich == "alle"))
                    {
                        gAusw.dVon = GetFirstDateForKonto(gAusw.KontoID);
                        gAusw.dBis = GetLastDateForKonto(gAusw.KontoID);
                    }
                    // A missing field 17 leaves -1. A field that is present but not numeric gives
                    // 0, because TryParse writes 0 on failure.
                    short iT = -1;
                    if (x.Length > 17) { Int16.TryParse(x[17], out iT); }
                    gAusw.Kostenstelle = iT;
                }
            }
            catch { WriteProtokoll("FillParameters: " + l + ": " + sData); }
        }

        /// <summary>
        /// Turns a numeric range index 0 to 11 into its range name. Other numbers fall back to
        /// "aktuelles Kalenderjahr", and text that Convert.ToInt16 cannot parse falls back to
        /// "letzte 12 Monate".
        /// </summary>
        private static void GetBereichFromIndex()
        {
            try
            {
                switch (Convert.ToInt16(gAusw.Bereich))
                {
                    case 0: { gAusw.Bereich = "aktuelles Kalenderjahr"; break; }
                    case 1: { gAusw.Bereich = "letztes Kalenderjahr"; break; }
                    case 2: { gAusw.Bereich = "aktueller Monat"; break; }
                    case 3: { gAusw.Bereich = "letzter Monat"; break; }
                    case 4: { gAusw.Bereich = "letzte 30 Tage"; break; }
                    case 5: { gAusw.Bereich = "aktuelles Quartal"; break; }
                    case 6: { gAusw.Bereich = "letztes Quartal"; break; }
                    case 7: { gAusw.Bereich = "letzte 3 Monate"; break; }
                    case 8: { gAusw.Bereich = "letzte 6 Monate"; break; }
                    case 9: { gAusw.Bereich = "letzte 9 Monate"; break; }
                    case 10: { gAusw.Bereich = "letzte 12 Monate"; break; }
                    case 11: { gAusw.Bereich = "alle"; break; }
                    default: { gAusw.Bereich = "aktuelles Kalenderjahr"; break; }
                }
            }
            catch { gAusw.Bereich = "letzte 12 Monate"; }
        }

        /// <summary>
        /// Accepts the German and English boolean words and "0"/"1", case-insensitively. Anything
        /// else goes through Convert.ToBoolean and yields false on failure; for example "Wahr"
        /// gives true and "ja" gives false. Values written by bool.ToString ("True"/"False") read
        /// back correctly.
        /// </summary>
        private static bool GetAsBool(string s)
        {
            string us = s.ToUpper();
            if (us == "FALSCH") return false;
            else if (us == "FALSE") return false;
            else if (us == "WAHR") return true;
            else if (us == "TRUE") return true;
            else if (us == "0") return false;
            else if (us == "1") return true;
            else
            {
                try
                {
                    return Convert.ToBoolean(s);
                }
                catch { return false; }
            }           
        }

        /// <summary>
        /// Reads the background colour from the serializer's palette as a hex string, falling back
        /// to white "FFFFFF", and parses it in base 16. For example, "FFFFFF" gives 16777215. On
        /// any error the chart's background colour is left unchanged.
        /// </summary>
        public static void SetChartBackground()
        {
            try
            {
                string xHex = "FFFFFF";
                int xColor = 0;
                MibelixSerializer ser = BralaLia.Serializer;
                if (ser != null)
                {
                    xHex = ser.Colors.Farben.GetColorAsHex(BanCoColors.eColors.eBackground);
                    xColor = (int)Convert.ToUInt32(xHex, 16);
                }
                else
                {
                    xColor = (int)Convert.ToUInt32(xHex, 16);
                }
                gChart.BackgroundColorAreaAsRgb = xColor;
            }
            catch { }
        }

        /// <summary>
        /// Applies the ';'-separated GraphSettings to the chart: [2] chart type, [3] "0" for black
        /// and white, [4] legend, [5] labels, [7] sum only, [8] no balance, [9] X zoom, [10] grid
        /// lines, [11] comparison. Empty settings give the defaults. Fewer than six parts throw and
        /// also lead to the defaults, this time with the X scaling reset outside the start modes.
        /// </summary>
        public static void SetChartLookAndFeel()
        {
            try
            {
                SetChartBackground();
                if (string.IsNullOrEmpty(gAusw.GraphSettings.Trim()))
                {
                    gChart.BlackAndWhite = false;
                    gChart.ShowLegend = false;
                    gChart.ShowLabels = false;
                    gChart.ShowPercent = false;
                    gChart.ChartTypeAsInt = 0;
                }
                else
                {
                    string[] s = gAusw.GraphSettings.Split((char)59);
                    gChart.BlackAndWhite = (s[3] == "0") ? true : false;
                    gChart.ShowLegend = GetAsBool(s[4]);
                    gChart.ShowLabels = GetAsBool(s[5]);
                    gAusw.Gridlines = (s.Length > 10) ? GetAsBool(s[10]) : false;
                    gChart.GridLinesX = gAusw.Gridlines;

                    short i = 0;
                    if (short.TryParse(s[2], out i))
                    {
                        // The chart type is assigned only when it differs from the current one.
                        if (i != gChart.ChartTypeAsInt) { gChart.ChartTypeAsInt = i; }
                    }
                    if (s.Length > 7) { gAusw.NurSumme = (s[7] == "1") ? true : false; }
                    if (s.Length > 8) { gAusw.NoSaldo = (s[8] == "1") ? true : false; }
                    if (s.Length > 9) { gAusw.XZoomed = (s[9] == "1") ? true : false; }
                    if (s.Length > 11) { gAusw.Vergleich = (s[11] == "1") ? true : false; }
                    // Mirrors the applied options into the checkboxes of the form's page vo when
                    // that page exists.
                    if ((gfrmAusw != null && gfrmAusw.vo != null))
                    {
                        gfrmAusw.vo.chkNurSumme.IsChecked = gAusw.NurSumme;
                        gfrmAusw.vo.chkScaleGrafik.IsChecked = gAusw.XZoomed;
                        gfrmAusw.vo.chkNoSaldo.IsChecked = gAusw.NoSaldo;
                        gfrmAusw.vo.chkBesch.IsChecked = gChart.ShowLabels;
                        gfrmAusw.vo.rbVergleich.IsChecked = gAusw.Vergleich;
                        gfrmAusw.vo.rbVerlauf.IsChecked = !gAusw.Vergleich;
                    }
                }
            }
            catch
            {
                gChart.BlackAndWhite = false;
                gChart.ShowLegend = false;
                gChart.ShowLabels = false;
                gChart.ShowPercent = false;
                gChart.ChartTypeAsInt = 0;
                gAusw.XZoomed = false;
                if (gModus != eModus.ChangeStart && !(gModus == eModus.Start)) gChart.ScaleChartX(gChart.ActualWidth, false);
            }
        }

        /// <summary>
        /// Writes the chart state back into GraphSettings in the exact 12-part layout that
        /// SetChartLookAndFeel reads. Parts 0, 1 and 6 are constants, and black and white is stored
        /// inverted. A chart with all options off and type 0 gives "0;1;0;1;0;0;0;0;0;0;0;0".
        /// </summary>
        public static void GetChartLookAndFeel()
        {
            string[] s = new string[12] { "0", "1", gChart.ChartTypeAsInt.ToString(), (gChart.BlackAndWhite) ? "0" : "1", (gChart.ShowLegend) ? "1" : "0", (gChart.ShowLabels) ? "1" : "0", "0", (gAusw.NurSumme) ? "1" : "0",
                                          (gAusw.NoSaldo) ? "1" : "0", (gAusw.XZoomed) ? "1" : "0",(gAusw.Gridlines) ? "1" : "0", "0" };
            try { s[11] = (gAusw.Vergleich) ? "1" : "0"; }
            catch { }
            gAusw.GraphSettings = string.Join(";", s);
        }

        /// <summary>
        /// Builds the column label for a period start date. Code 1 gives the month name with a
        /// two-digit year, 12 the year, 365 the day, and 52 the German calendar week. Any other
        /// code, for example 3, falls through to a quarter label: May gives (5-1)/3+1 = 2, so
        /// "Quartal 2 - yy".
        /// </summary>
        public static string Zeitabschnitt(DateTime von, int iInterval)
        {
            switch (iInterval)
            {
                case 1: { return String.Format("{0:MMMM yy}", von); }
                case 12: { return String.Format("{0:yyyy}", von); }
                case 365: { return String.Format("{0:dd-MM-yy}", von); }   // Tag
                case 52:
                { // Woche
                    System.Globalization.CultureInfo xCUlturInfo = new System.Globalization.CultureInfo("de-DE");
                    System.Globalization.Calendar xCalendar = xCUlturInfo.Calendar;
                    System.Globalization.CalendarWeekRule xWeekRule = xCUlturInfo.DateTimeFormat.CalendarWeekRule;
                    DayOfWeek xFirstDayOfWeek = xCUlturInfo.DateTimeFormat.FirstDayOfWeek;
                    int iWeek = xCalendar.GetWeekOfYear(von, xWeekRule, xFirstDayOfWeek);
                    string text = "KW " + iWeek.ToString();
                    // A January date with week number 52 or 53 belongs to the previous year's last
                    // week, so the year is taken from eight days earlier. For example, a January 2
                    // counted as week 53 shows the previous year's two digits.
                    if (iWeek >= 52 && von.Month == 1) { text += String.Format(" - {0:yy}", von.AddDays(-8)); }   // Immer +/- 8 Tage innerhalb des Jahres, mit 52 oder 1 muss immer abgeschnitten werden
                    else { text += String.Format(" - {0:yy}", von); }
                    return text;
                }
            }
            // Quartal
            int iQ = (von.Month - 1) / 3 + 1;
            return "Quartal " + iQ.ToString() + String.Format(" - {0:yy}", von);
        }

        /// <summary>
        /// Closes any open transaction recordsets, then reopens both for the account and date
        /// range. Returns true only if rsUms has rows. When it is empty, a message is shown unless
        /// bShow is false or the mode is Start. With no gDB, it returns false and the old sets stay
        /// closed.
        /// </summary>
        public static bool OpenUmsatzRecordset(int iKontoID, DateTime dVon, DateTime dBis, bool bShow = true)
        {
            if (rsUms != null && rsUms.State() > 0) rsUms.Close();
            if (rsDepotSaldo != null && rsDepotSaldo.State() > 0) rsDepotSaldo.Close();
            if (gDB != null)
            {
                rsDepotSaldo = new RecordSet(SQL.MakeDatenSelectString(iKontoID, dVon, dBis), gDB);
                rsUms = new RecordSet(SQL.MakeSelectString(iKontoID, dVon, dBis), gDB);
                if (rsUms.RecordCount > 0) return true;
                else if (bShow && !(gModus == eModus.Start))
                {
                    System.Windows.Forms.MessageBox.Show("In diesem Zeitraum (" + dVon.ToShortDateString() + " bis " + dBis.ToShortDateString() + ") gibt es keine Umsätze!", WizardTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
            return false;
        }

        /// <summary>
        /// Loads every transaction of the account from DateTime.MinValue up to dBis into rsUmsAll.
        /// Returns true when at least one row exists.
        /// </summary>
        public static bool GetAllUms(int iKontoID, DateTime dVon, DateTime dBis)
        {
            if (rsUmsAll != null && rsUmsAll.State() > 0) rsUmsAll.Close();
            if (gDB != null)
            {
                rsUmsAll = new RecordSet(SQL.MakeSelectString(iKontoID, DateTime.MinValue, dBis), gDB);
                if (rsUmsAll.RecordCount > 0) return true;
            }
            return false;
        }

        /// <summary>
        /// Earliest booking date of the account. On SQLite the column is read by its name "MIN
        /// (Buchungsdatum)", falling back to "Buchungsdatum"; other providers read field 0. With no
        /// row or an empty value, the result is DateTime.MinValue.
        /// </summary>
        public static DateTime GetFirstDateForKonto(int iKontoID)
        {
            string xSQL = SQL.MakeMinString(iKontoID);
            RecordSet xrs = new RecordSet(xSQL, gDB);
            xrs.MoveFirst();
            if (!xrs.EOF)
            {
                if (gDB.IsSQLite())
                {
                    if (!string.IsNullOrEmpty(xrs.GetValue("MIN (Buchungsdatum)"))) { return MibelixProcs.ConvHbci2Date(xrs.GetValue("MIN (Buchungsdatum)")); }
                    else { if (!string.IsNullOrEmpty(xrs.GetValue("Buchungsdatum"))) { return MibelixProcs.ConvHbci2Date(xrs.GetValue("Buchungsdatum")); } }
                }
                else { if (xrs.GetField(0) != null) { return MibelixProcs.ConvHbci2Date(xrs.GetField(0)); } }
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Latest booking date of the account, read in the same way as GetFirstDateForKonto. The
        /// fallback is DateTime.Now, so callers always receive a usable end date.
        /// </summary>
        public static DateTime GetLastDateForKonto(int iKontoID)
        {
            string xSQL = SQL.MakeMaxString(iKontoID);
            RecordSet xrs = new RecordSet(xSQL, gDB);
            xrs.MoveFirst();
            if (!xrs.EOF)
            {
                if (gDB.IsSQLite())
                {
                    if (!string.IsNullOrEmpty(xrs.GetValue("MAX (Buchungsdatum)"))) { return MibelixProcs.ConvHbci2Date(xrs.GetValue("MAX (Buchungsdatum)")); }
                }
                else { if (xrs.GetField(0) != null) { return MibelixProcs.ConvHbci2Date(xrs.GetField(0)); } }
            }
            return DateTime.Now;
        }

        /// <summary>
        /// Earliest booking date overall, or across the accounts in AuswKonto when a specific
        /// KontoID is set. Only entries that parse as int go into the IN list. A trailing comma is
        /// trimmed, so {"3", ""} gives "in (3)". Returns DateTime.MinValue when there is no row.
        /// </summary>
        public static DateTime GetDateFirstUmsatz()
        {
            string xSQL = "Select MIN(Buchungsdatum) from Umsätze";
            if (gAusw.KontoID != -1 && gAusw.AuswKonto.Length > 0)
            {
                xSQL = "Select MIN(Buchungsdatum) from Umsätze where KontoId in (";
                for (int i = 0; i < gAusw.AuswKonto.Length; i++)
                {
                    int iKto;
                    if (int.TryParse(gAusw.AuswKonto[i].Trim(), out iKto)) { xSQL += iKto.ToString(); }
                    if (i < (gAusw.AuswKonto.Count()) - 1) { xSQL += ","; }
                }
                xSQL = xSQL.Trim();
                xSQL = xSQL.TrimEnd(',');
                xSQL += ")";
            }
            using (RecordSet xRs = new RecordSet(xSQL, gDB))
            {
                xRs.MoveFirst();
                if (!xRs.EOF)
                {
                    if (xRs.GetValue("MIN(Buchungsdatum)") != null) { return MibelixProcs.ConvHbci2Date(xRs.GetValue("MIN(Buchungsdatum)")); }
                }
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Saves the evaluation to Auswertungen. Daten holds the parameter string, a CRLF and the
        /// grid's cell texts. SQL holds per-cell SQL, SQLZusatz and Filter. KEY holds the
        /// horizontal sum, the vertical sum and gLastBuchID, then a tab and the row keys. The
        /// session row with ID 0 is deleted first, so a SaveSitzung lookup of ID 0 finds nothing
        /// and gets a new ID with Typ 1.
        /// </summary>
        public static void SaveAuswertung(bool bChartLookAndFeel = true)
        {
            try
            {
                gDB.Execute("Delete from Auswertungen where ID = 0");    // Alte Sitzungsdaten löschen
                string sData = GetDataFromParameters(bChartLookAndFeel);
                string sZus = "";
                string sKey = "";
                string sSQL = GetAuswSQL_Key(ref sKey, ref sZus);
                // The key string begins with the grid's horizontal and vertical sums and
                // gLastBuchID, followed by a tab and the per-row keys.
                sKey = gAusw.cData.SumHoriz().ToString() + ";" + gAusw.cData.SumVert().ToString() + ";" + gLastBuchID + "\t" + sKey;
                sData = sData + "\r\n" + sZus;
                string xSQL = "SELECT * FROM Auswertungen";
                if (gModus == eModus.SaveSitzung && gAusw.ID < 1) { xSQL += " WHERE ID = 0"; }    // Auswertungsdaten einer Sitzung speichern
                else { xSQL += " WHERE ID = " + gAusw.ID.ToString(); }

                RecordSet xrs = new RecordSet(xSQL, gDB);
                xrs.MoveFirst();
                if (xrs.EOF) //Neue Auswertung
                {
                    // Letzte ID holen
                    RecordSet xrs2 = new RecordSet();
                    // A new ID is the current maximum plus 1. It is stored in gAusw.ID so that
                    // later saves update the same row.
                    int xId = xrs2.GetMax("ID", "Auswertungen", gDB) + 1;
                    gAusw.ID = xId;
                    xrs.AddNew();
                    xrs.SetLong("ID", xId);
                    if (gModus == eModus.SaveSitzung) { xrs.SetLong("Typ", 1); }    //Sitzungsdaten speichern, wenn Typ = 1
                    // Start and ChangeStart always store Grafik as 1; other modes store
                    // gAusw.Grafik.
                    if (gModus == eModus.ChangeStart || gModus == eModus.Start) { xrs.SetLong("Grafik", 1); }    // Immer 1 bei Start
                    else { xrs.SetLong("Grafik", gAusw.Grafik); }
                }
                else
                {
                    gAusw.ID = xrs.GetLong("ID");
                    // For an existing row, Grafik is read back into gAusw before any mode-based
                    // override.
                    gAusw.Grafik = xrs.GetLong("Grafik");
                    if (gModus == eModus.SaveSitzung) { xrs.SetLong("Typ", 1); }    //Sitzungsdaten speichern, wenn Typ = 1
                    if (gModus == eModus.ChangeStart || gModus == eModus.Start) { xrs.SetLong("Grafik", 1); }
                }
                xrs.SetValue("Titel", gAusw.Name);
                xrs.SetLong("Variante", (int)gAusw.Variante);
                xrs.SetValue("SQL", sSQL);
                xrs.SetValue("KEY", sKey);
                xrs.SetValue("Daten", sData);
                // Datum holds the last booking date of the account in HBCI form.
                xrs.SetValue("Datum", MibelixProcs.ConvDate2Hbci(GetLastDateForKonto(gAusw.KontoID)));
                xrs.Update();
                xrs.Close();
                gResult = true;
            }
            catch (Exception ex)
            {
                // On failure gResult becomes false and the exception text is shown to the user.
                gResult = false;
                System.Windows.Forms.MessageBox.Show("Konnte Auswertung nicht speichern" + Environment.NewLine + ex.ToString(), "Auswertung speichern", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

            }
        }

        /// <summary>
        /// Builds the 27-field NUL-joined parameter string in the order that FillParameters reads.
        /// Booleans are written as "True"/"False", which GetAsBool reads back. Dates use
        /// ToShortDateString, so they follow the current culture. Field 11 is filled last with
        /// GraphSettings.
        /// </summary>
        public static string GetDataFromParameters(bool bChartLookAndFeel = true)
        {
            string[] s =
            {
                gAusw.Name,
                gAusw.KontoID.ToString(),
                ((int)gAusw.Variante).ToString(),
                gAusw.Darstellung.ToString(),
                gAusw.dVon.ToShortDateString(),
                gAusw.dBis.ToShortDateString(),
                gAusw.AnzeigeUms.ToString(),
                GetAuswahl(),
                gAusw.iAnzAuswahl.ToString(),
                gAusw.Bereich,
                GetKonten(),
                "",
                gAusw.BisString,
                gAusw.AktMonth.ToString(),
                gAusw.Umbuchung.ToString(),
                gAusw.HauptKatSumme.ToString(),
                gAusw.EinzelKto.ToString(),
                gAusw.Kostenstelle.ToString(),
                gAusw.NoSaldo.ToString(),
                gAusw.NurEinKat.ToString(),
                gAusw.NurAusKat.ToString(),
                gAusw.colPcnt.ToString(),
                gAusw.colSumme.ToString(),
                "",     //[23] Nicht mehr belegt
                gAusw.InaktivKonto.ToString(),
                gAusw.NurHauptKat.ToString(),
                gAusw.YZoomed.ToString()
            };
            // When true, GraphSettings is first refreshed from gChart, which then must not be
            // null; when false, the stored settings are written unchanged.
            if (bChartLookAndFeel) GetChartLookAndFeel();
            s[11] = gAusw.GraphSettings;
            return string.Join("\0", s);
        }

        /// <summary>
        /// Walks the result grid row by row and appends to both ref strings. Cell texts are joined
        /// by NUL, with CRLF after each row. Each cell adds "SQL;SQLZusatz;Filter", cells are
        /// joined by NUL and rows end with a tab. Each row key is "RowKey;0;RowData" followed by a
        /// tab. For example, a row with the cells A and B adds "A\0B\r\n" to sZusatz.
        /// </summary>
        private static string GetAuswSQL_Key(ref string sKey, ref string sZusatz)
        {
            string sSQL = "";
            int r, c;
            for (r = 0; r < gAusw.cData.Rows.Count; r++)
            {
                sZusatz = sZusatz + gAusw.Data(r, 0);
                sSQL = sSQL + gAusw.cData.Rows[r].Data(0).SQL + ";" + gAusw.cData.Rows[r].Data(0).SQLZusatz;
                sSQL = sSQL + ";" + gAusw.cData.Rows[r].Data(0).Filter;
                sKey = sKey + gAusw.cData.Rows[r].RowKey.ToString() + ";0;" + gAusw.cData.Rows[r].RowData.ToString() + "\t";
                for (c = 1; c < gAusw.cData.Columns; c++)
                {
                    sZusatz = sZusatz + "\0" + gAusw.Data(r, c);
                    sSQL = sSQL + "\0" + gAusw.cData.Rows[r].Data(c).SQL + ";" + gAusw.cData.Rows[r].Data(c).SQLZusatz;
                    sSQL = sSQL + ";" + gAusw.cData.Rows[r].Data(c).Filter;
                }
                sZusatz = sZusatz + "\r\n";
                sSQL += "\t";
            }
            return sSQL;
        }

        /// <summary>
        /// Maps the interval code to its comparison label and stores the label in
        /// gAusw.DarstellungString. Unknown codes give an empty string, which the title builders
        /// use to leave that part out.
        /// </summary>
        public static string GetDarstellung()
        {
            string sTemp = "";
            switch (gAusw.Darstellung)
            {
                case 1: sTemp = "Monatsvergleich"; break;
                case 3: sTemp = "Quartalsvergleich"; break;
                case 12: sTemp = "Jahresvergleich"; break;
                case 52: sTemp = "Wochenvergleich"; break;
                case 365: sTemp = "Tagesvergleich"; break;
            }
            gAusw.DarstellungString = sTemp;
            return sTemp;
        }

        /// <summary>
        /// Builds the account text and stores it in gAusw.Kontonamen. A positive KontoID looks up
        /// the account's name in gKonten, which must already be filled. A negative KontoID gives
        /// "alle Konten". For 0, each name in gAusw.Konten is listed with ", " after it, including
        /// the last one.
        /// </summary>
        public static string GetKontoNamen()
        {
            string sKonto = "";
            int i = 0;
            if (gAusw.KontoID > 0) sKonto = gKonten.ItemByID(gAusw.KontoID).KontoName;
            else if (gAusw.KontoID < 0) sKonto = "alle Konten";
            else
            {
                foreach (clsKonto k in gAusw.Konten)
                {
                    sKonto = sKonto + gAusw.KontoGet(i++).Kontoname + ", ";
                }
            }
            gAusw.Kontonamen = sKonto;
            return sKonto;
        }

        /// <summary>
        /// Joins the account IDs with ';' and no trailing separator; for example, IDs 3 and 5 give
        /// "3;5". This is the format that field 10 of FillParameters splits.
        /// </summary>
        private static string GetKonten()
        {
            string s = "";
            foreach (clsKonto k in gAusw.Konten) { s = s + k.KontoID.ToString() + ";"; }
            if (s.Length > 0) s = s.Substring(0, s.Length - 1);
            return s;
        }

        /// <summary>
        /// Serialises the selection for field 7, with each item followed by a tab. For example,
        /// category IDs 4 and 9 give "4\t9\t". The trailing empty part is dropped again when the
        /// string is parsed. Variants without a selection give an empty string.
        /// </summary>
        private static string GetAuswahl()
        {
            string sAuswahl = "";
            switch (gAusw.Variante)
            {
                case eVariante.EmpfängerVergleich:
                case eVariante.EmpfängerUmsätze:
                case eVariante.EmpfängerKategorie:
                    foreach (string s in gAusw.AuswahlEmpf) { sAuswahl = sAuswahl + s + (char)9; }
                    break;
                case eVariante.KategorieVergleich:
                case eVariante.KategorieUmsätze:
                case eVariante.KategorieEmpfänger:
                    foreach (int k in gAusw.AuswahlIDs) { sAuswahl = sAuswahl + k.ToString() + (char)9; }
                    break;
            }
            return sAuswahl;
        }

        public static void ChangeAuswertung(string sData)
        {
            FillParameters(sData);
        }

        /// <summary>
        /// Fills the combo box with the chart interval columns taken from header row 0. It adds the
        /// period columns from index 1 up to a limit that depends on the variant, then the last
        /// mSumHoriz columns except the percentage columns. For example, with 6 columns, a
        /// non-recipient variant and mSumHoriz 2, the limit is 3, giving columns 1, 2, 4 and 5. If
        /// nothing qualifies, the last column is used, and the first entry is selected.
        /// </summary>
        public static void FillChartBereich(MibelixComboBox cbo)
        {
            int x = 0;
            string k = "";
            // A new list is built on every call and becomes the combo box's ItemsSource.
            cIntervals = new List<clsChartIntervals>();
            cIntervals.Clear();
            clsChartIntervals c;
            int ii = 0;
            if (gAusw.Variante == eVariante.EmpfängerUmsätze) ii = (gAusw.cData.Columns == 3) ? (gAusw.cData.Columns - 1) : (gAusw.cData.Columns - 2);
            else ii = (gAusw.cData.Columns == 4) ? (gAusw.cData.Columns - 1) : (gAusw.cData.Columns - 3);

            for (x = 1; x < ii; x++)
            {
                c = new clsChartIntervals
                {
                    Interval = gAusw.Data(0, x),
                    Index = x
                };
                cIntervals.Add(c);
            }
            for (x = (gAusw.cData.Columns - gAusw.cData.mSumHoriz); x < gAusw.cData.Columns; x++)
            {
                k = gAusw.Data(0, x);
                if (k != COL_PCNTSUMME && k != COL_PCNTKAT)
                {
                    c = new clsChartIntervals
                    {
                        Interval = gAusw.Data(0, x),
                        Index = x
                    };
                    cIntervals.Add(c);
                }
            }
            if (cIntervals.Count < 1)
            {
                c = new clsChartIntervals
                {
                    Interval = gAusw.Data(0, (gAusw.cData.Columns - 1)),
                    Index = (gAusw.cData.Columns - 1)
                };
                cIntervals.Add(c);
            }

            cbo.ItemsSource = cIntervals;
            cbo.DisplayMemberPath = "Interval";
            cbo.SelectedValuePath = "Index";
            cbo.SelectedIndex = 0;
        }

        /// <summary>
        /// Title line in the form "Titel - range - interval - accounts - cost centre". When the
        /// form's date radio is checked, the range text is built from the date pickers and written
        /// back to gAusw.Bereich. The account and interval text are also stored in gAusw along the
        /// way. Any exception returns just the title.
        /// </summary>
        public static string VariantenString
        {
            get
            {
                try
                {
                    string sTemp = "";
                    string Titel = gAusw.Titel;
                    string sKontoNamen = "";
                    string sBereich = gAusw.Bereich;
                    string kost = "";
                    if (gfrmAusw != null)
                    {
                        if ((bool)gfrmAusw.z.rbVon.IsChecked)
                        {
                            sBereich = gfrmAusw.z.dtVon.DisplayDate.ToShortDateString();
                            if ((bool)gfrmAusw.z.rbBis.IsChecked) sBereich = sBereich + " bis " + gfrmAusw.z.dtBis.DisplayDate.ToShortDateString();
                            else sBereich = sBereich + " " + gfrmAusw.z.rbToday.Content;
                            gAusw.Bereich = sBereich;
                        }
                    }
                    sKontoNamen = GetKontoNamen();
                    sTemp = GetDarstellung();

                    // The cost centre's name is appended only for positive IDs that have a
                    // matching row.
                    if (gAusw.Kostenstelle > 0)
                    {
                        RecordSet xrs = new RecordSet("Select * from Kostenstellen where ID = " + gAusw.Kostenstelle.ToString(), gDB);
                        try
                        {
                            xrs.MoveFirst();
                            if (!xrs.EOF)
                            {
                                kost = " - Kostenstelle: " + xrs.GetValue("Name");
                            }
                        }
                        finally
                        {
                            if (xrs != null) ((IDisposable)xrs).Dispose();
                        }
                    }

                    if (sTemp != "") return Titel + " - " + sBereich + " - " + sTemp + " - " + sKontoNamen + kost;
                    else return Titel + " - " + sBereich + " - " + sKontoNamen + kost;
                }
                catch { return gAusw.Titel; }
            }
        }

        /// <summary>
        /// Longer variant of the title that also appends the selected IDs, each followed by a
        /// comma, and five settings concatenated without separators, for example
        /// "...TrueFalseFalseTrue-1". Any exception returns just the title.
        /// </summary>
        public static string VariantenInfoString
        {
            get
            {
                try
                {
                    string sTemp = "";
                    string Titel = gAusw.Titel;
                    string sKontoNamen = "";
                    string sEmpfänger = "";
                    string sBereich = gAusw.Bereich;
                    string sAll = "";
                    // The range text "Today" is replaced with the text currently shown on the
                    // form.
                    if (sBereich == "Today")
                    {
                        sBereich = GetBereich();
                    }
                    sKontoNamen = GetKontoNamen();
                    sTemp = GetDarstellung();
                    if (gAusw.AuswahlIDs != null && gAusw.AuswahlIDs.Count > 0)
                    {
                        foreach (int u in gAusw.AuswahlIDs)
                        {
                            sEmpfänger = sEmpfänger + u.ToString() + ",";
                        }
                    }

                    if (sTemp != "") sAll = Titel + " - " + sBereich + " - " + sTemp + " - " + sKontoNamen + " - " + sEmpfänger;
                    else sAll = Titel + " - " + sBereich + " - " + sKontoNamen + " - " + sEmpfänger;
                    sAll += gAusw.AktMonth.ToString();
                    sAll += gAusw.Umbuchung.ToString();
                    sAll += gAusw.EinzelKto.ToString();
                    sAll += gAusw.HauptKatSumme.ToString();
                    sAll += gAusw.Kostenstelle.ToString();
                    return sAll;
                }
                catch { return gAusw.Titel; }
            }
        }

        /// <summary>
        /// Reads the range text from the form: the range control's text when rbBereich is checked,
        /// otherwise the date pickers when rbVon is checked, otherwise empty. It needs gfrmAusw and
        /// its page z; the exception raised when they are missing is caught by the caller.
        /// </summary>
        private static string GetBereich()
        {
            string sB = "";
            if ((bool)gfrmAusw.z.rbBereich.IsChecked)
            {
                sB = gfrmAusw.z.ctlBereich.Bereich;
            }
            else if ((bool)gfrmAusw.z.rbVon.IsChecked)
            {
                sB = gfrmAusw.z.dtVon.DisplayDate.ToShortDateString();
                if ((bool)gfrmAusw.z.rbBis.IsChecked) sB = sB + " bis " + gfrmAusw.z.dtBis.DisplayDate.ToShortDateString();
                else sB = sB + " " + gfrmAusw.z.rbToday.Content;
            }
            return sB;
        }

        /// <summary>
        /// Appends one line to the log file at sCurUserPath, prefixed with the current time
        /// formatted as "dd.MM.yyyy HH:mm:ss: ".
        /// </summary>
        public static void WriteProtokoll(string sText)
        {
            sr = new System.IO.StreamWriter(sCurUserPath, true);
            sr.WriteLine(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss: ") + sText);
            sr.Close();
        }
    }
}
