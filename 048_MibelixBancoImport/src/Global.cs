/*
 * Holds the import wizard's shared state in static fields and the helpers that work on it.
 * LoadHeadersFromConfig fills the heading lists, first with built-in names and then with extra
 * names from an optional ini file next to the program. The conversion helpers turn amounts into
 * comma-decimal strings without thousands separators and turn dates into yyyyMMdd, giving "" for
 * anything invalid. GetKatID, GetKostenstelleID and GetMax read through gDB, so that connection
 * must be set before they are called. Messages pile up in gsResult, FindDelimiter stores its
 * result in gTrennzeichen, and gbQIFFormat decides how ConvQIFDate2HBCI reads day and month.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Media;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using Mibelix.Banco.WpfControls;

namespace Mibelix.Banco.Import
{
    /// <summary>
    /// Gemeinsamer Zustand des Import-Assistenten: Seiten, Parser und Schreibroutinen tauschen
    /// Einstellungen, Ergebnisse und Meldungen über diese statischen Felder aus.
    /// </summary>
    public static class Global
    {
        #region Typen
        /// <summary>Rückmeldung des automatischen Imports: Fehler, erfolgreiche Importe, Protokolltext.</summary>
        public delegate void CallbackDelegate(int iError, int iImpOk, string sText);

        /// <summary>Nummern wie in gespeicherten Importen (Feld 1 der Zeile in Daten).</summary>
        public enum eImport : int
        {
            /// <summary>
            /// Every member has an explicit value, so moving or inserting members does not renumber
            /// the others; changing a value would make existing saved imports mean a different
            /// kind.
            /// </summary>
            Umsätze = 0,
            Empfänger = 1,
            Mandat = 2,
            Zahlung = 3,
            Kategorien = 4,
            OPOS = 5,
            Gespeichert = 6,
            Auto = 7,
            Depot = 8,
            DepotUms = 9,
            Ausland = 10,
            Kontoauszug = 11,
            Screenscraping = 12,
        }

        /// <summary>Gleiche Nummern wie im Export.</summary>
        public enum eFormat : int
        {
            /// <summary>
            /// The values have gaps, so code that casts integers to this type must not expect every
            /// number in the range to be a named member.
            /// </summary>
            CSV = 1,
            DTAUS = 2,
            QIF = 3,
            MT940 = 4,
            OFX = 5,
            XML = 7,
            CAMT = 8,
            DTAZV = 10,
        }

        /// <summary>
        /// The values are explicit and have gaps; casting an unlisted integer gives an unnamed enum
        /// value, not an error.
        /// </summary>
        public enum eDaten : int
        {
            dUMS = 1,
            dEMP = 2,
            dKAT = 6,
            dWKZ = 9,
            dZSS = 10,
            dMAN = 13,
            dDEP = 15,
            dOPS = 16,
        }

        /// <summary>
        /// Spaltennummern der CSV-Felder in der Importdatei; -1 = nicht vorhanden.
        /// </summary>
        public class csvFields
        {
            /// <summary>
            /// Each int field is one column index; Clear finds them by reflection, so a new public
            /// int field added here is reset to -1 without further code.
            /// </summary>
            public int Anzahl, Art, BIC, BLZ, BankName, BankOrt, Betrag, Betrag_Typ, Boerse, BuchDat, BuchText,
                Datei, Datum, DtOfSgntr, Einheit, Einnahmen, EndToEndID, Erstmal, Faellig, Flags, GID, Gruppe,
                Haben, IBAN, ISIN, Kat, KatName, KaufDatum, KaufPreis, Konto, Kostenstelle, KursDatum,
                KursDatumZeit, KursPreis, KursZeit, Letztmal, LfdNr, Mandatsref, Name1, Name2, Notiz, OrderNr,
                Ort, Primanota, SSCKonto, Saldo, SaldoNach, SaldoVor, Sequenz, Soll, Soll_Haben, Status, Strasse,
                Telefon, TextSchl, Turnus, Typ, UnterKat, WKN, Waehrung, WertDat, WpName, beleg_nr,
                split_Betrag, split_Kat, split_Kost, split_UnterKat, split_name, split_vwz;

            /// <summary>Spalten der Verwendungszweckzeilen 1 bis 14</summary>
            public int[] VWZIndex = new int[14];

            /// <summary>
            /// Calling Clear here means a new instance starts with every column absent (-1),
            /// because the default 0 would be a valid first column.
            /// </summary>
            public csvFields()
            {
                Clear();
            }

            /// <summary>Setzt alle Spalten auf -1.</summary>
            public void Clear()
            {
                // GetFields returns the public fields, and only those of exactly type int are set,
                // so the int[] VWZIndex is skipped here and reset by the loop below.
                foreach (System.Reflection.FieldInfo fi in typeof(csvFields).GetFields())
                {
                    if (fi.FieldType == typeof(int)) fi.SetValue(this, -1);
                }
                // All 14 purpose-line slots are marked absent, independent of the reflection pass.
                for (int i = 0; i < VWZIndex.Length; i++) VWZIndex[i] = -1;
            }
        }

        /// <summary>Welche Optionen die Optionsseite zeigt bzw. gewählt hat.</summary>
        public class ShowImportOptions
        {
            public bool XMLPassThrough;
            public bool XMLDelete;
            public bool XMLCopy;
            public bool Bestand;
            public bool GutLast;
            public bool Profil;
            public bool Saldo;
            public bool Sammel;

            public void Clear()
            {
                XMLPassThrough = XMLDelete = XMLCopy = Profil = Saldo = false;   // Sammel, GutLast, Bestand: Wahl der Optionsseite (Multipay, gespeicherter Import) bleibt
            }
        }
        #endregion

        #region Felder
        /// <summary>
        /// SetLookAndFeel sets this window's Background; while it is null that method does nothing.
        /// </summary>
        public static ElleRa gfrmImport;
        /// <summary>
        /// The shared connection for GetKatID, GetKostenstelleID and GetMax; it must be assigned
        /// before any of them runs.
        /// </summary>
        public static Mibelix.Banco.Db.Connection gDB;
        public static MibelixKonten gKonten;
        public static MibelixKategorien gKat;
        /// <summary>
        /// GetKatID creates this field and grsKat on first use and reuses them in later calls.
        /// </summary>
        public static MibelixKategorie gKatParser;
        public static List<MibelixKategorieDaten> gKategorie = new List<MibelixKategorieDaten>();
        public static RecordSet grsKat;
        public static clsGlaeubigerID gGlaeubigerID;
        public static eImport gImport;
        public static eFormat gFormat = eFormat.CSV;
        public static eDaten gDaten = eDaten.dUMS;
        public static BralaLia.mibelixSettings gBancoPathFlag;
        public static BralaLia.mibelixSettings gBancoPathFlag_old;
        public static ShowImportOptions gOptions = new ShowImportOptions();
        /// <summary>
        /// Built through the constructor, so all columns start at -1.
        /// </summary>
        public static csvFields gCSVFields = new csvFields();
        public static int gAnzahlCSVFields = 0;
        /// <summary>
        /// Starts as ';' and is overwritten only when FindDelimiter finds a candidate character.
        /// </summary>
        public static string gTrennzeichen = ";";

        public static List<MibelixUmsatz> gUms = new List<MibelixUmsatz>();
        public static List<Empfaenger> gEmpf = new List<Empfaenger>();
        public static List<Mandat> gMandat = new List<Mandat>();
        public static List<OPOS> gOPOS = new List<OPOS>();
        public static List<Depot> gDepot = new List<Depot>();
        /// <summary>
        /// This array is not allocated here and stays null until it is assigned.
        /// </summary>
        public static List<MibelixAuftrag>[] gAuftraege;
        public static MibelixDTAZVDaten gDTAZVData;

        public static string gName = "MIBELIX-BanCo Import";
        public static string gsPathImEx = "";
        public static string gsPathAppData = "";
        public static string gsPathFixData = "";
        public static string gsPathRoot = "";
        public static string gDateiname = "";
        public static string gDefaultExtension = "";
        public static string gFilter = "";
        /// <summary>
        /// LoadHeadersFromConfig and CheckQIFDates append to this, each message preceded by a line
        /// break, so earlier messages are kept.
        /// </summary>
        public static string gsResult = "";
        public static string gsLog = "";
        /// <summary>
        /// CheckQIFDates replaces this text rather than appending to it.
        /// </summary>
        public static string gsInfo = "";
        public static string sImportZahlInfo = "";
        public static string gSignatur = "";
        public static string gsSSCKonto = "";
        public static string mmSaldo = "";
        /// <summary>
        /// Starts as an empty array, not null, so Length and loops work before it is filled.
        /// </summary>
        public static string[] gsKontoID = new string[0];

        public static int gResult = 0;
        public static int ProfilID = 0;
        public static int IndexDatei = 0;
        public static int gKontoID = 0;
        public static int gGespImportID = 0;
        public static int gFlagMarker = 0;

        public static bool gbChangeGespImport = false;
        public static bool gbShowMBGespImport = false;
        public static bool gbGespImport = false;
        public static bool gbAutoKonto = false;
        /// <summary>
        /// Chooses the order in ConvQIFDate2HBCI: false reads month first, true reads day first.
        /// </summary>
        public static bool gbUTF8 = false;
        public static bool gbQIFFormat = false;
        public static bool gbRegelAbgleich = false;
        public static bool gbNoDelUmsTag = false;
        public static bool gbFlagMarker = false;
        public static bool gbHasQIFKat = false;
        public static bool gbMultiPay = false;
        public static bool gbOPOS = false;
        public static bool gbOptionRemoved = false;
        public static bool bIsBoA = false;
        /// <summary>
        /// When set, NewProgress shows no progress window.
        /// </summary>
        public static bool IsAutoImport = false;
        public static bool IsAutoSammelImport = false;

        /// <summary>
        /// Stays null until a caller assigns it.
        /// </summary>
        public static CallbackDelegate mCallback;
        /// <summary>
        /// The progress window currently open; NewProgress replaces it and CloseProgress sets it
        /// back to null.
        /// </summary>
        public static MibelixProgress prg;
        public static SolidColorBrush scbVerlauf1;
        public static SolidColorBrush scbVerlauf2;

        /// <summary>Zeilen in einer CSV-Datei, die Split-Buchungen einer Hauptbuchung einklammern.</summary>
        public const string UMS_SPLIT_START = "UMS_SPLIT_START";
        /// <summary>
        /// UMS_SPLIT_END is the closing partner of UMS_SPLIT_START.
        /// </summary>
        public const string UMS_SPLIT_END = "UMS_SPLIT_END";
        #endregion

        #region Spaltennamen
        /// <summary>
        /// Mögliche Spaltenüberschriften (in Großbuchstaben, ohne "&amp;") je Feld; AllocateCSVFields
        /// ordnet eine Spalte zu, wenn ihre Überschrift in der Liste steht.
        /// </summary>
        public static List<string> sAnzahl = new List<string>(), sArt = new List<string>(), sBIC = new List<string>(),
            sBLZ = new List<string>(), sBankName = new List<string>(), sBankOrt = new List<string>(), sBelegNr = new List<string>(),
            sBetrag = new List<string>(), sBetrag_Typ = new List<string>(), sBoerse = new List<string>(), sBuchDat = new List<string>(),
            sBuchText = new List<string>(), sDateOfSig = new List<string>(), sDatei = new List<string>(), sDatum = new List<string>(),
            sEinheit = new List<string>(), sEinnahmen = new List<string>(), sEndToEndID = new List<string>(), sErstmal = new List<string>(),
            sFaellig = new List<string>(), sFlags = new List<string>(), sGID = new List<string>(), sGruppe = new List<string>(),
            sHaben = new List<string>(), sIBAN = new List<string>(), sISIN = new List<string>(), sKategorie = new List<string>(),
            sKategorieName = new List<string>(), sKaufDatum = new List<string>(), sKaufPreis = new List<string>(),
            sKostenstelle = new List<string>(), sKtoNr = new List<string>(), sKursDatum = new List<string>(),
            sKursDatumZeit = new List<string>(), sKursPreis = new List<string>(), sKursZeit = new List<string>(),
            sLetztmal = new List<string>(), sLfdNr = new List<string>(), sMandat = new List<string>(), sName1 = new List<string>(),
            sName2 = new List<string>(), sNotiz = new List<string>(), sOrt = new List<string>(), sPrimanota = new List<string>(),
            sSSCKonto = new List<string>(), sSaldo = new List<string>(), sSaldoNach = new List<string>(), sSaldoVor = new List<string>(),
            sSequenz = new List<string>(), sSoll = new List<string>(), sSoll_Haben = new List<string>(), sSplitBetrag = new List<string>(),
            sSplitKat = new List<string>(), sSplitKost = new List<string>(), sSplitName = new List<string>(),
            sSplitUnterKat = new List<string>(), sSplitVWZ = new List<string>(), sStatus = new List<string>(),
            sStrasse = new List<string>(), sTelefon = new List<string>(), sTextSchl = new List<string>(), sTurnus = new List<string>(),
            sTyp = new List<string>(), sUnterKategorie = new List<string>(), sVWZ = new List<string>(), sWKN = new List<string>(),
            sWPName = new List<string>(), sWaeh = new List<string>(), sWertDat = new List<string>();

        /// <summary>Name der Datei mit weiteren Spaltennamen (neben dem Programm): Zeilen "Feld=NAME1;NAME2".</summary>
        public const string HEADER_CONFIG = "ImportHeader.ini";

        /// <summary>
        /// Füllt die Spaltennamen: die Namen der Felder des Import- und Exportassistenten und
        /// gängige Bank-Spaltennamen, dazu Zeilen "Feld=NAME;NAME" aus HEADER_CONFIG, falls vorhanden
        /// (Feld ist der Name der Liste ohne "s", z. B. "Betrag=UMSATZ IN EUR").
        /// false nur, wenn die Datei da ist, aber nicht gelesen werden kann.
        /// </summary>
        public static bool LoadHeadersFromConfig()
        {
            // SetHeader clears each list before filling it, so calling this again starts from the
            // built-in names and does not pile up ini entries.
            SetHeader(sName1, "NAME", "NAME 1", "GEGEN NAME 1", "EMPFÄNGERNAME", "EMPFÄNGER", "AUFTRAGGEBER", "BEGÜNSTIGTER/ZAHLUNGSPFLICHTIGER", "NAME ZAHLUNGSBETEILIGTER", "ZAHLUNGSEMPFÄNGER", "BEGÜNSTIGTER / AUFTRAGGEBER", "AUFTRAGGEBER / BEGÜNSTIGTER");
            SetHeader(sName2, "NAME 2", "GEGEN NAME 2");
            SetHeader(sKtoNr, "KONTONUMMER", "GEGEN KONTONUMMER", "KONTO", "KONTONR");
            SetHeader(sIBAN, "IBAN", "IBAN/KONTONUMMER", "KONTONUMMER/IBAN", "IBAN ZAHLUNGSBETEILIGTER", "IBAN AUFTRAGGEBER");
            SetHeader(sBLZ, "BLZ", "BANKLEITZAHL", "GEGEN BLZ");
            SetHeader(sBIC, "BIC", "BIC/BANKLEITZAHL", "BIC (SWIFT-CODE)", "BIC ZAHLUNGSBETEILIGTER", "BIC AUFTRAGGEBER");
            SetHeader(sBankName, "BANK", "GEGEN BANK", "INSTITUT", "EXPORT-BANKNAME", "BANKNAME");
            SetHeader(sBankOrt, "BANKORT", "INSTITUT-ORT");
            SetHeader(sBetrag, "BETRAG", "UMSATZ", "BETRAG (EUR)", "BETRAG (€)", "BETRAG IN EUR", "AMOUNT");
            SetHeader(sBetrag_Typ, "BETRAG TYP", "BETRAGSTYP");
            SetHeader(sSoll, "SOLL", "AUSGANG", "BELASTUNG");
            SetHeader(sHaben, "HABEN", "EINGANG", "GUTSCHRIFT");
            SetHeader(sSoll_Haben, "SOLL/HABEN", "S/H");
            SetHeader(sWaeh, "WÄHRUNG", "WAEHRUNG", "CURRENCY", "KURSWÄHRUNG");
            SetHeader(sBuchDat, "BUCHUNGSDATUM", "BUCHUNGSTAG", "BUCHTAG", "BOOKING DATE");
            SetHeader(sWertDat, "VALUTA", "WERTSTELLUNG", "WERTSTELLUNGSDATUM", "VALUTADATUM");
            SetHeader(sDatum, "DATUM", "DATE");
            SetHeader(sSaldoVor, "SALDO VOR", "SALDO DAVOR");
            SetHeader(sSaldoNach, "SALDO NACH", "SALDO DANACH");
            SetHeader(sSaldo, "SALDO");
            SetHeader(sBuchText, "BUCHUNGSTEXT", "UMSATZART", "VORGANG");
            SetHeader(sTextSchl, "TEXTSCHLÜSSEL", "GESCHÄFTSVORFALLCODE", "GVC");
            SetHeader(sKategorie, "KATEGORIE");
            SetHeader(sKategorieName, "VOLLSTÄNDIGE KATEGORIE", "KATEGORIE-NAME");
            SetHeader(sUnterKategorie, "UNTERKATEGORIE");
            SetHeader(sEinnahmen, "EINNAHMEN", "EINNAHME/AUSGABE");
            SetHeader(sNotiz, "NOTIZ", "NOTIZEN");
            // The numbered purpose headings are all in this one list, so each of them counts as a
            // purpose-line heading.
            SetHeader(sVWZ, "VERWENDUNGSZWECK", "VERWENDUNGSZWECK GESAMT", "VERWENDUNGSZWECK 1", "VERWENDUNGSZWECK 2", "VERWENDUNGSZWECK 3",
                "VERWENDUNGSZWECK 4", "VERWENDUNGSZWECK 5", "VWZ", "BUCHUNGSDETAILS");
            SetHeader(sLfdNr, "LFD. NR.", "LFDNR", "NR");
            SetHeader(sMandat, "MANDATSREFERENZ", "MANDATSREF");
            SetHeader(sDateOfSig, "DATUM DER MANDATSREFERENZ", "AUSSTELLUNGSDATUM", "MANDATSDATUM");
            SetHeader(sGID, "GLÄUBIGER ID", "GLÄUBIGER-ID", "GLÄUBIGERID");
            SetHeader(sEndToEndID, "ENDTOENDID", "ENDTOEND-ID", "KUNDENREFERENZ");
            SetHeader(sPrimanota, "PRIMANOTA");
            SetHeader(sFlags, "FLAGS", "MARKER");
            SetHeader(sKostenstelle, "KOSTENSTELLE");
            SetHeader(sDatei, "URSPRUNGSDATEINAME", "DATEI");
            SetHeader(sStrasse, "STRASSE", "STRAßE");
            SetHeader(sOrt, "ORT");
            SetHeader(sTelefon, "TELEFON");
            SetHeader(sSequenz, "SEQUENZ");
            SetHeader(sTyp, "TYP", "AUFTRAGSART");
            SetHeader(sErstmal, "ERSTMALS");
            SetHeader(sLetztmal, "LETZTMALS");
            SetHeader(sTurnus, "TURNUS");
            SetHeader(sFaellig, "FÄLLIG", "FÄLLIGKEIT");
            SetHeader(sGruppe, "GRUPPE");
            SetHeader(sStatus, "STATUS");
            SetHeader(sBelegNr, "BELEGNUMMER", "BELEG-NR.", "BELEGNR");
            SetHeader(sSSCKonto, "KARTENNUMMER", "KONTO-NR.");
            SetHeader(sSplitBetrag, "SPLIT BETRAG", "SPLITBETRAG");
            SetHeader(sSplitKat, "SPLIT KATEGORIE");
            SetHeader(sSplitUnterKat, "SPLIT UNTERKATEGORIE");
            SetHeader(sSplitKost, "SPLIT KOSTENSTELLE");
            SetHeader(sSplitName, "SPLIT NAME");
            SetHeader(sSplitVWZ, "SPLIT VERWENDUNGSZWECK");
            SetHeader(sISIN, "ISIN");
            SetHeader(sWKN, "WKN");
            SetHeader(sWPName, "WERTPAPIERNAME", "WPNAME", "BEZEICHNUNG");
            SetHeader(sArt, "WERTPAPIERART", "ART");
            SetHeader(sAnzahl, "ANZAHL", "STÜCK", "NOMINALE");
            SetHeader(sEinheit, "EINHEIT");
            SetHeader(sKursPreis, "KURS", "KURSPREIS");
            SetHeader(sKursDatum, "KURSDATUM");
            SetHeader(sKursZeit, "KURSZEIT");
            SetHeader(sKursDatumZeit, "KURSDATUM/-ZEIT", "KURSZEITPUNKT");
            SetHeader(sKaufPreis, "KAUFPREIS", "EINSTANDSKURS");
            SetHeader(sKaufDatum, "KAUFDATUM");
            SetHeader(sBoerse, "BÖRSE", "BOERSE", "HANDELSPLATZ");

            try
            {
                // The ini file is looked up in the application's base directory, not in the
                // current working directory.
                string sFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, HEADER_CONFIG);
                if (File.Exists(sFile))
                {
                    foreach (string sLine in File.ReadAllLines(sFile))
                    {
                        // A line is skipped if it has no '=', has '=' as its first character
                        // (empty key) or starts with ';'; for "Betrag=UMSATZ IN EUR", i is 6.
                        int i = sLine.IndexOf('=');
                        if (i < 1 || sLine.StartsWith(";")) continue;
                        // The key is trimmed and prefixed with "s", and GetField looks up public
                        // fields case-sensitively, so "Betrag" finds sBetrag but "betrag" finds
                        // nothing; for account numbers the key must be "KtoNr".
                        System.Reflection.FieldInfo fi = typeof(Global).GetField("s" + sLine.Substring(0, i).Trim());
                        // Unknown keys are ignored without a message. So are fields of another
                        // type: the key "ImportZahlInfo" finds the string field sImportZahlInfo,
                        // and the type test rejects it.
                        if (fi == null || fi.FieldType != typeof(List<string>)) continue;
                        List<string> l = (List<string>)fi.GetValue(null);
                        foreach (string s in sLine.Substring(i + 1).Split(';'))
                        {
                            // Names are normalized the same way as the built-in ones (trimmed,
                            // upper case, '&' removed). For " Umsatz in EUR ;" the result is
                            // "UMSATZ IN EUR", and the empty piece after the ';' is skipped. A
                            // name already in the list is not added twice.
                            string sName = s.Trim().ToUpper().Replace("&", "");
                            if (sName != "" && !l.Contains(sName)) l.Add(sName);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // When the file cannot be read, the built-in names filled above are still in
                // place; only the ini additions are missing.
                gsResult += Environment.NewLine + "LoadHeadersFromConfig: " + e.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Replaces the whole contents of the list with the names given.
        /// </summary>
        private static void SetHeader(List<string> l, params string[] namen)
        {
            l.Clear();
            l.AddRange(namen);
        }
        #endregion

        #region Umwandlungen
        /// <summary>
        /// Entfernt Währungszeichen, Leerzeichen und Buchstaben aus einem Betrag; ein nachgestelltes
        /// Minus wird vorangestellt ("12,50-" wird "-12,50", "EUR 1.234,00" wird "1.234,00").
        /// </summary>
        public static string BetragBereinigen(string sBetrag)
        {
            if (string.IsNullOrEmpty(sBetrag)) return "";
            // Keeps only digits, ',', '.', '-' and '+'; everything else, letters and currency
            // signs included, is dropped, so "12,50 €-" becomes "12,50-".
            string s = new string(sBetrag.Where(c => char.IsDigit(c) || c == ',' || c == '.' || c == '-' || c == '+').ToArray());
            // A trailing minus is moved to the front only if there is no leading one: "12,50-"
            // becomes "-12,50", while "-12,50-" stays as it is.
            if (s.EndsWith("-") && !s.StartsWith("-")) s = "-" + s.Substring(0, s.Length - 1);
            // Only a leading '+' is removed; a '+' in any other position stays.
            if (s.StartsWith("+")) s = s.Substring(1);
            return s;
        }

        /// <summary>
        /// Betrag in HBCI-Schreibweise (Komma als Dezimalzeichen, ohne Tausenderpunkte):
        /// "1,234.56" und "1.234,56" werden "1234,56", "-12.5" wird "-12,5". Ein einzelnes
        /// Trennzeichen mit genau drei folgenden Ziffern gilt als Tausendertrenner.
        /// </summary>
        public static string ConvQIFBetragToHBCI(string sBetrag)
        {
            string s = BetragBereinigen(sBetrag);
            if (s == "") return "";
            int iKomma = s.LastIndexOf(',');
            int iPunkt = s.LastIndexOf('.');
            char cDez = ' ';
            // If both separators occur, the one that comes last is the decimal mark: in "1,234.56"
            // the comma is at 1 and the point at 5, so the point is decimal and the result is
            // "1234,56".
            if (iKomma > -1 && iPunkt > -1) cDez = iKomma > iPunkt ? ',' : '.';
            else if (iKomma > -1 || iPunkt > -1)
            {
                // With only one kind of separator, it is decimal only if it occurs once and is not
                // followed by exactly three characters. "12.5" becomes "12,5", "1.234" becomes
                // "1234" and "1.234.567" becomes "1234567".
                char c = iKomma > -1 ? ',' : '.';
                int iPos = Math.Max(iKomma, iPunkt);
                bool bEinmal = s.IndexOf(c) == iPos;
                if (bEinmal && s.Length - iPos - 1 != 3) cDez = c;
            }
            // cDez stays ' ' when there is no decimal mark; that never matches a kept character,
            // so only digits and the sign are copied.
            string sRet = "";
            foreach (char c in s)
            {
                if (c == cDez) sRet += ",";
                else if (c != ',' && c != '.') sRet += c;
            }
            return sRet;
        }

        /// <summary>
        /// Same result as ConvQIFBetragToHBCI.
        /// </summary>
        public static string ConvQIFBetrag2HBCI(string sBetrag)
        {
            return ConvQIFBetragToHBCI(sBetrag);
        }

        /// <summary>
        /// QIF-Datum nach JJJJMMTT: "MM/TT/JJJJ", "MM/TT'JJ" oder, wenn gbQIFFormat gesetzt ist,
        /// "TT.MM.JJJJ"/"TT/MM/JJ". Zweistellige Jahre sind 20JJ. Ungültiges ergibt "".
        /// </summary>
        public static string ConvQIFDate2HBCI(string sDatum)
        {
            if (string.IsNullOrEmpty(sDatum)) return "";
            // An apostrophe counts as a date separator and spaces are removed: "12/31'24" becomes
            // the parts 12, 31 and 24.
            string[] a = sDatum.Trim().Replace("'", "/").Replace(" ", "").Split('/', '.', '-');
            if (a.Length != 3) return "";
            int i1, i2, iJahr;
            if (!int.TryParse(a[0], out i1) || !int.TryParse(a[1], out i2) || !int.TryParse(a[2], out iJahr)) return "";
            // A two-digit year is read as 20xx, so "24" gives 2024 and "99" gives 2099.
            if (iJahr < 100) iJahr += 2000;
            // With gbQIFFormat false, "31/12/2024" takes month 31; MakeHbciDate rejects that with
            // "", and CheckQIFDates counts such entries.
            int iTag = gbQIFFormat ? i1 : i2;
            int iMonat = gbQIFFormat ? i2 : i1;
            return MakeHbciDate(iJahr, iMonat, iTag);
        }

        /// <summary>
        /// CSV-Datum nach JJJJMMTT: "TT.MM.JJJJ", "TT.MM.JJ", "JJJJ-MM-TT", "JJJJMMTT", "TT/MM/JJJJ",
        /// eine angehängte Uhrzeit wird übergangen. Ungültiges ergibt "".
        /// </summary>
        public static string ConvertDate2HBCI(string sDatum)
        {
            if (string.IsNullOrEmpty(sDatum)) return "";
            string s = sDatum.Trim().Replace("\"", "");
            // Cuts at the first space or 'T' after the first character, so "2024-03-05T10:00"
            // becomes "2024-03-05" and "05.03.2024 10:00" becomes "05.03.2024".
            int iLeer = s.IndexOfAny(new char[] { ' ', 'T' });
            if (iLeer > 0) s = s.Substring(0, iLeer);
            // Eight digits are read as yyyyMMdd ("20240305"); int.Parse cannot throw here because
            // every character is a digit.
            if (s.Length == 8 && s.All(char.IsDigit))
                return MakeHbciDate(int.Parse(s.Substring(0, 4)), int.Parse(s.Substring(4, 2)), int.Parse(s.Substring(6, 2)));
            string[] a = s.Split('.', '/', '-');
            if (a.Length != 3) return "";
            int i0, i1, i2;
            if (!int.TryParse(a[0], out i0) || !int.TryParse(a[1], out i1) || !int.TryParse(a[2], out i2)) return "";
            // A four-character first part means year first. Otherwise the order is day, month,
            // year, so "05.03.24" gives 2024, 3, 5 and the result "20240305"; month-first input is
            // not recognized.
            if (a[0].Length == 4) return MakeHbciDate(i0, i1, i2);
            if (i2 < 100) i2 += 2000;
            return MakeHbciDate(i2, i1, i0);
        }

        private static string MakeHbciDate(int iJahr, int iMonat, int iTag)
        {
            // Month and year are range-checked before DaysInMonth, which throws for values outside
            // those ranges; the || stops early, so this order matters. For example 2023-02-29
            // fails because DaysInMonth is 28.
            if (iMonat < 1 || iMonat > 12 || iTag < 1 || iJahr < 1 || iJahr > 9999 || iTag > DateTime.DaysInMonth(iJahr, iMonat)) return "";
            return iJahr.ToString("0000") + iMonat.ToString("00") + iTag.ToString("00");
        }

        /// <summary>true, wenn sDatum ein gültiges Datum JJJJMMTT ist.</summary>
        public static bool CheckBuchungsdatum(string sDatum)
        {
            DateTime d;
            // Needs exactly the yyyyMMdd form that MakeHbciDate produces, parsed with the
            // invariant culture; null or "" gives false.
            return !string.IsNullOrEmpty(sDatum) && DateTime.TryParseExact(sDatum, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out d);
        }

        /// <summary>
        /// Nach dem QIF-Lesen: Umsätze ohne gültiges Datum deuten auf das falsche Datumsformat
        /// (MM/TT statt TT.MM); sie werden gezählt und gemeldet.
        /// </summary>
        public static void CheckQIFDates()
        {
            // Counts every entry in gUms; when none is invalid, gsInfo and gsResult are left
            // unchanged.
            int iFalsch = gUms.Count(u => !CheckBuchungsdatum(u.Buchungsdatum));
            if (iFalsch > 0)
            {
                gsInfo = iFalsch.ToString() + " Umsätze haben kein gültiges Datum. Bitte prüfen Sie das Datumsformat (MM/TT/JJJJ oder TT.MM.JJJJ).";
                gsResult += Environment.NewLine + gsInfo;
            }
        }

        /// <summary>Zeilenumbrüche und Tabulatoren werden Leerzeichen.</summary>
        public static string CleanVWZ(string sVWZ)
        {
            if (sVWZ == null) return "";
            // "\r\n" is replaced as a pair first, so a Windows line break becomes one space, not
            // two: "a\r\nb" becomes "a b".
            return sVWZ.Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ').Replace('\t', ' ').Trim();
        }

        /// <summary>
        /// Trennzeichen einer CSV-Zeile: das häufigste von ';', Tabulator, ',' und '|' außerhalb von
        /// Anführungszeichen; " " wenn keines vorkommt. Setzt gTrennzeichen.
        /// </summary>
        public static string FindDelimiter(string sLine)
        {
            if (string.IsNullOrEmpty(sLine)) return " ";
            char[] kandidaten = { ';', '\t', ',', '|' };
            int[] anzahl = new int[kandidaten.Length];
            bool bInAnf = false;
            foreach (char c in sLine)
            {
                // A quote switches the in-quote state, so separators inside quoted fields are not
                // counted; a doubled quote switches twice and leaves the state as it was.
                if (c == '"') bInAnf = !bInAnf;
                else if (!bInAnf)
                {
                    int i = Array.IndexOf(kandidaten, c);
                    if (i > -1) anzahl[i]++;
                }
            }
            int iMax = 0;
            // Because the comparison is strictly greater, a tie goes to the earlier candidate in
            // the order ; tab , |. So "a;b,c;d,e", with two of each, gives ';'.
            for (int i = 1; i < anzahl.Length; i++) if (anzahl[i] > anzahl[iMax]) iMax = i;
            // When no candidate occurs, " " is returned and gTrennzeichen keeps its previous
            // value.
            if (anzahl[iMax] == 0) return " ";
            gTrennzeichen = kandidaten[iMax].ToString();
            return gTrennzeichen;
        }

        public static bool isNumeric(string s)
        {
            // Hands the test to clsGlobal.isNumeric.
            return clsGlobal.isNumeric(s);
        }

        /// <summary>"E", "EINNAHME(N)", "J", "JA", "1", "TRUE", "+" bedeuten Einnahme.</summary>
        public static bool IsKatEinnahme(string s)
        {
            // Null counts as empty; any value not listed, "" included, means expense.
            string sWert = (s ?? "").Trim().ToUpper();
            return sWert == "E" || sWert == "EINNAHME" || sWert == "EINNAHMEN" || sWert == "J" || sWert == "JA" || sWert == "1" || sWert == "TRUE" || sWert == "+";
        }
        #endregion

        #region Datenbank
        /// <summary>
        /// Kategorie-ID zum (vollständigen) Namen; Einnahme oder Ausgabe nach dem Vorzeichen des
        /// Betrags. bNeu: eine fehlende Kategorie wird angelegt.
        /// </summary>
        public static int GetKatID(string sKat, string sBetrag, bool bNeu)
        {
            // An empty name gives 0 without touching the database.
            if (string.IsNullOrEmpty(sKat)) return 0;
            if (gKatParser == null) gKatParser = new MibelixKategorie();
            if (grsKat == null) grsKat = new RecordSet("Select * from Kategorien", gDB);
            // The amount counts as income unless it starts with '-' after trimming, so "-12,50" is
            // an expense and an empty or null amount counts as income.
            bool bEin = !(sBetrag ?? "").Trim().StartsWith("-");
            return gKatParser.GetKatID(sKat, bEin, grsKat, gDB, bNeu);
        }

        /// <summary>ID der Kostenstelle mit diesem Namen oder dieser Nummer, sonst 0.</summary>
        public static int GetKostenstelleID(string sName)
        {
            if (string.IsNullOrEmpty(sName)) return 0;
            string s = sName.Trim();
            // The table is read again on every call, and the using block disposes the record set
            // on the early return too.
            using (RecordSet rs = new RecordSet("Select * from Kostenstellen", gDB))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    // The name matches after trimming and without regard to case; the number must
                    // match the trimmed input exactly. The first matching row wins.
                    if (string.Equals(rs.GetValue("Name").Trim(), s, StringComparison.OrdinalIgnoreCase) || rs.GetValue("Nr") == s)
                        return rs.GetLong("ID");
                    rs.MoveNext();
                }
            }
            return 0;
        }

        /// <summary>Größter Wert der Spalte; bNext: der nächste freie (Größter + 1).</summary>
        public static int GetMax(string sKey, string sTable, bool bNext)
        {
            // With bNext, a largest value of 41 gives 42.
            int i = gDB.GetMax(sKey, sTable);
            return bNext ? i + 1 : i;
        }
        #endregion

        #region Oberfläche
        /// <summary>Fortschrittsfenster (nicht beim automatischen Import und beim Screenscraping).</summary>
        public static void NewProgress(string sTitel, string sText, bool bCancel)
        {
            // In these modes the method returns without touching a progress window that is already
            // open.
            if (IsAutoImport || gImport == eImport.Screenscraping) return;
            // The previous window is closed first; otherwise replacing prg would leave it open
            // with no reference to it.
            CloseProgress();
            prg = new MibelixProgress(sTitel, sText, bCancel);
            prg.Show();
        }

        public static void CloseProgress()
        {
            // The null check makes repeated calls harmless, and setting prg to null afterwards
            // turns the next call into a no-op.
            if (prg == null) return;
            prg.Close();
            prg = null;
        }

        /// <summary>Hintergrund des Assistenten als Verlauf der beiden Verlaufsfarben.</summary>
        public static void SetLookAndFeel()
        {
            // Without the window or either color, the background stays as it is.
            if (gfrmImport == null || scbVerlauf1 == null || scbVerlauf2 == null) return;
            // An angle of 90 degrees gives a vertical gradient, from scbVerlauf1 at the top to
            // scbVerlauf2 at the bottom.
            gfrmImport.Background = new LinearGradientBrush(scbVerlauf1.Color, scbVerlauf2.Color, 90);
        }
        #endregion
    }
}
