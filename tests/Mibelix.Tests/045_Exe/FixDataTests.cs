/*
 * Checks the template files in the FixData folder beside the test binaries against what the
 * program's code expects of them. Database templates are copied to a temp file and opened through
 * the program's Connection, and their rows are read through RecordSet's private OpenSQLite. The
 * tests close the connection and delete the copy in finally, so the template itself is never
 * modified. The Options.aop10 tests read grid and dock layout XML. Grid table keys are resolved
 * through ModusValues, which reads the eModus constants from the exe's metadata; every enum name
 * sharing a used value must then have a table.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Xml.Linq;
using System.Xml.Serialization;
using Mibelix.Banco.Db;
using Mibelix.Banco.Serialize;
using Xunit;

namespace Mibelix.Tests
{
    /// <summary>
    /// FixData beside the program. The templates are opened through the program's Connection as
    /// DbTests does (the Linux SQLite.Interop can't set a password, so the key-on-first-open path
    /// of Connection.OpenSQLite runs only on Windows). CurrentUser names a WPF type
    /// (GridColumn.WidthUnit), so Options.aop10 is checked for the keys the code asks for.
    /// </summary>
    public class FixDataTests
    {
        /// <summary>
        /// The templates have to be copied into the output folder next to the test assembly.
        /// </summary>
        static readonly string FixData = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FixData");

        /// <summary>
        /// The copy overwrites because GetTempFileName has already created the target file; the
        /// caller owns the returned Connection and must Close it.
        /// </summary>
        static Connection OpenCopy(string name, string path)
        {
            File.Copy(Path.Combine(FixData, name), path, true);
            var sql = new SQLiteConnection("Data Source=" + path);
            sql.Open();
            return new Connection(sql);
        }

        /// <summary>
        /// OpenSQLite is non-public, so it is invoked by reflection; SQL errors surface wrapped in
        /// a TargetInvocationException and fail the test.
        /// </summary>
        static RecordSet Load(string sql, Connection db)
        {
            var rs = new RecordSet();
            typeof(RecordSet).GetMethod("OpenSQLite", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(rs, new object[] { sql, db });
            return rs;
        }

        /// <summary>
        /// Names and values of MibelixGridBase.eModus read from the exe's metadata (Mono can't load
        /// the enum: its declaring type is a WPF UserControl).
        /// </summary>
        static Dictionary<string, int> ModusValues()
        {
            // Disposing the PEReader also closes the exe file stream.
            using (var pe = new PEReader(File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MIBELIXBanCo10.exe"))))
            {
                MetadataReader md = pe.GetMetadataReader();
                // Only a nested eModus whose declaring type is MibelixGridBase matches; the IsNil
                // check skips top-level types, and Single throws if none or several match.
                TypeDefinition modus = md.TypeDefinitions.Select(md.GetTypeDefinition).Single(t => md.GetString(t.Name) == "eModus"
                    && !t.GetDeclaringType().IsNil && md.GetString(md.GetTypeDefinition(t.GetDeclaringType()).Name) == "MibelixGridBase");
                var values = new Dictionary<string, int>();
                // An enum's instance field value__ has no default value and is skipped; each
                // literal's constant blob is read as a 4-byte int, matching an int-based enum.
                foreach (FieldDefinition f in modus.GetFields().Select(md.GetFieldDefinition))
                    if (!f.GetDefaultValue().IsNil)
                        values[md.GetString(f.Name)] = md.GetBlobReader(md.GetConstant(f.GetDefaultValue()).Value).ReadInt32();
                // Keyed by name, so several names may map to one value; callers find aliases by
                // searching for equal values.
                return values;
            }
        }

        [Fact]
        public void HbLeer10_OpensWithVersion1000_AndTakesTheStartPathQueries()
        {
            string path = Path.GetTempFileName();
            Connection db = OpenCopy("HbLeer10.new", path);
            try
            {
                // A fresh database: a single Optionen row with version 1000, an empty password and
                // rule version 0.
                RecordSet rs = Load("SELECT * FROM Optionen", db);
                Assert.Equal(1, rs.RecordCount);
                Assert.Equal(1000, rs.GetLong("Version"));
                Assert.Equal("", rs.GetValue("Passwort"));
                Assert.Equal(0, rs.GetLong("RegelVersion"));
                // Each start query must run against the template schema and return no rows; a
                // table or column the schema lacks makes Load throw and fails the test.
                foreach (string sql in new[] {
                    "SELECT * FROM Daten WHERE Typ = 21", "SELECT * FROM Benutzer", "SELECT * FROM Konten ORDER BY Nr", "SELECT * FROM BankDaten",
                    "SELECT * FROM Kategorien ORDER BY Parent", "SELECT * FROM Regeln ORDER BY Nr", "SELECT * from Kostenstellen", "SELECT * FROM Farben",
                    "SELECT Typ, KontoID FROM Aufträge where Typ = 1", "SELECT Lesestatus, KontoID FROM Umsätze where LeseStatus <> 0",
                    "SELECT Flags, KontoID FROM Auszüge where Flags = 1", "SELECT Kennung, Turnus, KontoID FROM Sammelaufträge where Kennung = 'HKSUB'",
                    "SELECT * FROM SammelEinzel WHERE SammelID = 1", "SELECT * FROM Bestand WHERE Typ = 14", "SELECT * FROM DepotVerlauf" })
                    Assert.Equal(0, Load(sql, db).RecordCount);

                // clsRegeln.AddKat: the code sets the ID itself and leaves columns unset (NULL)
                rs = Load("SELECT * FROM Kategorien", db);
                // Kategorien is empty (the ORDER BY Parent query returned no rows), so after the
                // insert the reloaded set's current row is this one.
                rs.AddNew();
                rs.SetLong("ID", 50);
                rs.SetValue("Kategorie", "Miete");
                rs.Update();
                // Reloading reads what was stored rather than the RecordSet's in-memory row.
                rs = Load("SELECT * FROM Kategorien", db);
                Assert.Equal(50, rs.GetLong("ID"));
                // The unset columns read as 0 and false through GetLong and GetBool.
                Assert.Equal(0, rs.GetLong("Parent"));
                Assert.False(rs.GetBool("Einnahmen"));

                // pageWiederkehrend.ZeigeZahlungZeile reads the payment's group as the second "Gruppe" of the join
                db.Execute("INSERT INTO Empfänger (ID) VALUES (1)");
                // The Empfänger row gets no Gruppe, so the value 3 read as Gruppe1 can only come
                // from Zahlungen.
                db.Execute("INSERT INTO Zahlungen (ID, EmpfID, Gruppe) VALUES (1, 1, 3)");
                Assert.Equal(3, Load("SELECT * FROM Empfänger E INNER JOIN Zahlungen Z ON Z.EmpfID = E.ID", db).GetLong("Gruppe1"));

                // SetValue throws on a column the table lacks: the balance answer (034 clsResult.ResultSAL),
                // the demo accounts (DemoDaten.GiroKonto) and the depot order parser (028 Depot) write these
                foreach (string[] tc in new[] { new[] { "Konten", "SaldoVorgemerkt", "Kreditlinie", "BetragVerfügbar", "DAStand", "TUStand" },
                    new[] { "DepotOrder", "LimitArt", "LimitMenge", "LimitStatus" } })
                {
                    // tc[0] is the table name and the rest are its columns; AddNew without Update
                    // writes nothing, so only the columns' existence is tested.
                    rs = Load("SELECT * FROM " + tc[0], db);
                    rs.AddNew();
                    // Every column gets the string 1; the write only has to be accepted.
                    foreach (string col in tc.Skip(1)) rs.SetValue(col, "1");
                }
            }
            finally { db.Close(); File.Delete(path); }
        }

        [Fact]
        public void Userdat10_HoldsAnEmptyUserList()
        {
            string path = Path.GetTempFileName();
            Connection db = OpenCopy("Userdat10.new", path);
            try
            {
                // The user list starts empty; one active user is added and read back through the
                // Aktiv filter, which shows SetBool(true) stored as 1.
                RecordSet rs = Load("SELECT * FROM UserDaten", db);
                Assert.Equal(0, rs.RecordCount);
                rs.AddNew();
                rs.SetLong("UserID", 7);
                rs.SetValue("Name", "Hans");
                rs.SetBool("Aktiv", true);
                rs.Update();
                rs = Load("SELECT * FROM UserDaten WHERE Aktiv = 1", db);
                Assert.Equal(7, rs.GetLong("UserID"));
                // The unset Pfad column reads as an empty string.
                Assert.Equal("", rs.GetValue("Pfad"));
            }
            finally { db.Close(); File.Delete(path); }
        }

        [Fact]
        public void DemoKontoauszuege_LiegenWieDieAuszugsseiteSieLiest()
        {
            // pageKontoAuszuege: Kennung + CR LF abschneiden, Rest ist MT940 des Demo-Girokontos (MibelixMT940 braucht BralaLia)
            string sta = File.ReadAllText(Path.Combine(FixData, "DemoKontoAuszug.sta"));
            Assert.StartsWith("MIBELIXBanCo_EKA-1", sta);
            // Length + 2 skips the identifier and the CR LF after it; with LF-only line endings
            // :20: would be off by one and this fails.
            Assert.StartsWith(":20:", sta.Substring("MIBELIXBanCo_EKA-1".Length + 2));
            // The :25: account field of the demo giro account must appear with CR LF line endings.
            Assert.Contains(":25:10020030/12345678\r\n", sta);
            // The PDFs are only checked for the %PDF- header; reading binary as text is enough for
            // that ASCII prefix.
            foreach (string pdf in new[] { "DemoKontoAuszug2.pdf", "MIBELIX-BanCo10Handbuch.pdf", "MIBELIX-BanCo10 Neuerungen.pdf" })
                Assert.StartsWith("%PDF-", File.ReadAllText(Path.Combine(FixData, pdf)));
        }

        [Fact]
        public void DemoRechnungskonto_UmsStandIstEinDatum()
        {
            // MibelixKontoGrid.AddKonto zeigt UmsStand in der Spalte Umsätze als Datum (JJJJMMTT)
            string path = Path.GetTempFileName();
            Connection db = OpenCopy("HbLeer10.new", path);
            try
            {
                // RechnungsKonto is private and static in the exe assembly, reached through a type
                // from that assembly, and fills the given RecordSet for the account number 1.
                RecordSet rs = Load("SELECT * FROM Konten", db);
                typeof(Mibelix.Banco.Send.MibelixHbciAdmin).Assembly.GetType("Mibelix.Banco.Exe.DemoDaten.DemoDaten")
                    .GetMethod("RechnungsKonto", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { 1, rs });
                // The expected date is today's, yyyyMMdd, so 5 March 2024 would read 20240305.
                Assert.Equal(DateTime.Today.ToString("yyyyMMdd"), rs.GetValue("UmsStand"));
            }
            finally { db.Close(); File.Delete(path); }
        }

        [Fact]
        public void AllUsers_Deserializes()
        {
            AllUsers all;
            // XmlSerializer fills AllUsers from the template's XML.
            using (var r = new StreamReader(Path.Combine(FixData, "AllUsers.au10")))
                all = (AllUsers)new XmlSerializer(typeof(AllUsers)).Deserialize(r);
            Assert.False(all.Flag.UpdateBeimBeenden);
            Assert.Equal("", all.Setting.PathUserData);
            // Assert.Empty throws on null, so Reader must be a list that exists and holds no
            // readers.
            Assert.Empty(all.Readers.Reader);
        }

        [Fact]
        public void Options_HoldsTheDockPagesAndGridKeysTheCodeAsksFor()
        {
            // Layout must be Standard, the name the code asks for.
            XElement opt = XDocument.Load(Path.Combine(FixData, "Options.aop10")).Root;
            Assert.Equal("Standard", (string)opt.Element("Option").Element("Setting").Element("Layout"));
            // bars returns a page's DockBar keys in file order; Single throws when the page is
            // missing or duplicated, which is what fails the test, since ToArray never returns
            // null.
            Func<string, string[]> bars = page => opt.Element("DockBars").Elements("DockPage").Single(p => (string)p.Element("Key") == page)
                .Element("PageDockBars").Elements("DockBar").Select(b => (string)b.Element("Key")).ToArray();
            // The main menu page must have exactly two bars.
            Assert.Equal(2, bars("MainMenu").Length);
            // The whole Uebersicht list is compared, so bar order and count must match exactly.
            Assert.Equal(new[] { "Konten", "Grafik", "Zahlung", "Daten1", "Daten2", "Hinweise" }, bars("Uebersicht"));
            Assert.Contains("header", bars("Auswertung"));
            Assert.Contains("daten", bars("Vertraege"));
            Assert.Contains("zahl", bars("Wiederkehrend"));
            // the Key of every MibelixDock/MibelixStartSeite (a missing page makes DockBars return null)
            foreach (string page in new[] { "Auftraege", "Depot", "DepotKauf", "DepotOrderbuch", "EmpfListe", "Freistell", "Handy", "Kategorien",
                "Kontenverwaltung", "Kontoauszuege", "Kundenmeldung", "PlanEingang", "Planung", "Rechnungen", "RegelSplit", "Sammel", "SammelBestand",
                "SammelRuecklastschrift", "SammelSplitten", "Suche", "Template", "UebersichtEigeneVorlage", "Umsaetze", "Umsatzvorschau", "UmsNeue",
                "Zahlung", "Zahlungsverkehr", "Zugaenge" })
                Assert.NotNull(bars(page));

            // eModus names share values, so eModus.X.ToString() may give any name of X's value
            var tables = opt.Element("Grid").Element("Tables").Elements("GridTable").ToDictionary(t => (string)t.Element("Key"));
            // ToDictionary throws on a duplicated table key or a missing Key element; these three
            // keys are asked for by literal name rather than through eModus.
            foreach (string key in new[] { "Umsätze2", "Kontoauszug2", "Konto_Übersicht" })
                Assert.True(tables.ContainsKey(key), key);
            // The eModus names the code passes as grid modes; each must exist in the enum, or
            // modus[name] throws KeyNotFoundException.
            var used = new[] { "Bestand1", "Bestand2", "Bestand3", "Bestand4", "Terminplaner1", "Terminplaner2", "UmsEingang", "UmsAkt", "UmsZahlung",
                "UmsNeuLes", "UmsNeuStart", "EmpfaengerFav", "EmpfaengerZ", "GridVertikal", "SammelEinzel", "UmsatzVorschau", "UmsatzVorschauStart",
                "eRechnung", "Start_Rechnungen", "SplitBuchung", "Split_Ums", "Kontenmedien", "Regeln", "FilterKat", "nurRegeln", "SammelSplitten",
                "SammelSplittenEinzel", "Rueck_Sammel", "Rueck_SammelUms", "Rueck_SammelEinzel", "RechteUser", "Sendebericht", "ReadOnly", "Sammelbestand",
                "Vertraege", "Freistell", "MultiPay", "MultiPay_Historie", "MultiPay_Summe", "debitCredit", "querydata", "Konto", "ebDepot", "ebDepotDetails",
                "ebDepotSums", "Popup", "popUpChg", "popUp", "Auftragslisten", "ZahlungenListe", "Übersicht", "StartSeiteAlteAufträge", "StartSeiteNeueAufträge",
                "EtikettenHinzufügen", "Zahlungsverkehr", "ebicsProtokoll", "Readonly_Selection_MultiCell", "Konto_Gruppen", "Chipkarte", "Datei", "Haushalt",
                "UnkatUmsaetze", "BudgetVorschau", "EmpfEdit", "ZahlEdit", "SendKontoNeu", "SendBestandLast", "SendListe", "SendTANMedien", "VopErgebnis",
                "Truncate", "Depotorderbuch", "DepotorderbuchDetails", "Bauspar", "details", "Kategorien" };
            Dictionary<string, int> modus = ModusValues();
            // If two names share one value, enum-to-string may return either, so both need a
            // table: a used name plus one alias means two keys required.
            foreach (string name in used)
                foreach (string alias in modus.Keys.Where(n => modus[n] == modus[name]))
                    Assert.True(tables.ContainsKey(alias), name + " = " + alias);
            // pageSuche: Details | popUp | popUpChg, and it reads the table of a hit from "Tabelle"
            int suche = modus["Details"] | modus["popUp"] | modus["popUpChg"];
            // When no eModus name has the combined value, this loop checks nothing; tables[alias]
            // throws if an alias has no table.
            foreach (string alias in modus.Keys.Where(n => modus[n] == suche))
                Assert.Contains("Tabelle", tables[alias].Element("Columns").Elements("GridColumn").Select(c => (string)c.Element("Name")));
        }

        [Fact]
        public void Options_DockBars_TragenDieKeysDerMenueHandler()
        {
            XElement opt = XDocument.Load(Path.Combine(FixData, "Options.aop10")).Root;
            // Each tuple is page, bar key and position; IndexOf gives -1 for a missing key, so a
            // missing key fails as well as a misplaced one, e.g. einzel must be the fourth bar of
            // Sammel.
            Func<string, string[]> bars = page => opt.Element("DockBars").Elements("DockPage").Single(p => (string)p.Element("Key") == page)
                .Element("PageDockBars").Elements("DockBar").Select(b => (string)b.Element("Key")).ToArray();
            // MibelixDockBase.AddControlsToItems gibt Bar i das i-te Kind von spDock; MenuClick erkennt das Grid am ItemKey
            foreach (var t in new[] { ("Auftraege", "tab", 0), ("Suche", "suchergebnisse", 1), ("Sammel", "sammel", 0), ("Sammel", "einzel", 3),
                ("SammelSplitten", "sammel", 1), ("RegelSplit", "header", 0), ("PlanEingang", "header", 0), ("PlanEingang", "eingang", 2),
                ("Kontenverwaltung", "konten", 0), ("SammelRuecklastschrift", "sammel", 2), ("SammelRuecklastschrift", "einzel", 3), ("UmsNeue", "umsätze", 0) })
                Assert.True(Array.IndexOf(bars(t.Item1), t.Item2) == t.Item3, t.ToString());
            // For umsvorschau only presence is required, not position.
            Assert.Contains("umsvorschau", bars("Umsatzvorschau"));
        }

        [Fact]
        public void RegelImport_AddKat_SpeichertSofort_SoDassFindLastIDSieSieht()
        {
            string path = Path.GetTempFileName();
            Connection db = OpenCopy("HbLeer10.new", path);
            try
            {
                // clsRegeln.ImportKatUndRegeln nimmt die nächste neue ID aus clsDb.FindLastID
                var kat = new Mibelix.Banco.Procs.KategorieDaten { ID = 900, Name = "Neu", SuchWorte = "12" };
                // AddKat is private and static in clsRegeln, found through clsDb's assembly; it
                // receives the Kategorien RecordSet and the category, and the test itself never
                // calls Update.
                typeof(Mibelix.Banco.Exe.clsDb).Assembly.GetType("Mibelix.Banco.Exe.clsRegeln").GetMethod("AddKat", BindingFlags.NonPublic | BindingFlags.Static)
                    .Invoke(null, new object[] { Load("SELECT * FROM Kategorien", db), kat });
                // GetMax reads the table, so 900 shows AddKat stored the row itself; the
                // template's Kategorien is empty, so no higher ID can mask it.
                Assert.Equal(900, db.GetMax("ID", "Kategorien"));
            }
            finally { db.Close(); File.Delete(path); }
        }

        [Fact]
        public void Options_NotizIstBearbeitbarWoGridAfterEditSieSpeichert()
        {
            // Maps each table key to its column elements.
            var tables = XDocument.Load(Path.Combine(FixData, "Options.aop10")).Root.Element("Grid").Element("Tables").Elements("GridTable")
                .ToDictionary(t => (string)t.Element("Key"), t => t.Element("Columns").Elements("GridColumn").ToList());
            // Covers every name sharing a value with Übersicht, EmpfEdit or UmsatzVorschau plus
            // the literal Umsätze2; each table needs exactly one Notiz column, and that column's
            // Flag, read as int, must have Edit set in ColumnFlags.
            Dictionary<string, int> modus = ModusValues();
            // Aufträge, Empfängerliste, Umsatzvorschau (MibelixDataGrid) und Umsatzliste (Umsätze2)
            foreach (string key in modus.Keys.Where(n => new[] { "Übersicht", "EmpfEdit", "UmsatzVorschau" }.Any(u => modus[n] == modus[u])).Append("Umsätze2"))
                Assert.True(new Mibelix.Banco.Grids.ColumnFlags((int)tables[key].Single(c => (string)c.Element("Name") == "Notiz").Element("Flag")).Edit, key);
        }

        [Fact]
        public void Options_OffeneAuftraegeHabenVorneDieStatusBildspalte()
        {
            // First takes each table's leading column and throws for a table without columns.
            var tables = XDocument.Load(Path.Combine(FixData, "Options.aop10")).Root.Element("Grid").Element("Tables").Elements("GridTable")
                .ToDictionary(t => (string)t.Element("Key"), t => t.Element("Columns").Elements("GridColumn").First());
            // The leading column's Type must have the Img bit for every alias of the three modes.
            Dictionary<string, int> modus = ModusValues();
            // clsGridAuftrag.GridFillAuftr und GridFillAuftrStartSeite schreiben den Status in Spalte 0
            foreach (string key in modus.Keys.Where(n => new[] { "Übersicht", "ZahlungenListe", "StartSeiteNeueAufträge" }.Any(u => modus[n] == modus[u])))
                Assert.True(new Mibelix.Banco.Grids.ColumnTypes((int)tables[key].Element("Type")).Img, key);
        }

        [Fact]
        public void Options_SammelSplittenEinzel_SpaltenWieFrmSammelSplittenSieFuellt()
        {
            var cols = XDocument.Load(Path.Combine(FixData, "Options.aop10")).Root.Element("Grid").Element("Tables").Elements("GridTable")
                .Single(t => (string)t.Element("Key") == "SammelSplittenEinzel").Element("Columns").Elements("GridColumn").ToList();
            // grdDetails: 0 Haken, 1 Name, 2 IBAN, 3 BIC, 4 Kategorie, 5 Betrag, 6 Notiz, 7 Vwz
            Assert.True(new Mibelix.Banco.Grids.ColumnTypes((int)cols[0].Element("Type")).CHK);
            // Index 5 is Betrag in grdDetails' numbering, and a count of exactly 8 puts Vwz last
            // at index 7.
            Assert.Equal("Betrag", (string)cols[5].Element("Name"));
            Assert.Equal(8, cols.Count);
        }

        [Fact]
        public void Options_StartseiteUndZahlZusatz_SpaltenWieClsGridAuftragSieFuellt()
        {
            // Column names are joined with commas and compared as one string, so names, order and
            // count must all match.
            var tables = XDocument.Load(Path.Combine(FixData, "Options.aop10")).Root.Element("Grid").Element("Tables").Elements("GridTable")
                .ToDictionary(t => (string)t.Element("Key"), t => string.Join(",", t.Element("Columns").Elements("GridColumn").Select(c => (string)c.Element("Name"))));
            // Each expected list applies to every name sharing the mode's value.
            Dictionary<string, int> modus = ModusValues();
            // GridFillAuftrStartSeite und GridFillAuftrZahlZusatz schreiben nach Spaltennummer
            foreach (var t in new[] { ("StartSeiteNeueAufträge", "Status,von Konto,Notiz,Auftrag"), ("StartSeiteAlteAufträge", "Datum,von Konto,Notiz,Auftrag"),
                ("EtikettenHinzufügen", "Datum,von Konto,auf Konto,Name,Verwendungszweck,Betrag") })
                foreach (string key in modus.Keys.Where(n => modus[n] == modus[t.Item1]))
                    Assert.Equal(t.Item2, tables[key]);
        }

        [Fact]
        public void Options_KIM_HatSpalten_Fuer_Datum_Und_Titel()
        {
            // Maps each table key to its column count.
            var tables = XDocument.Load(Path.Combine(FixData, "Options.aop10")).Root.Element("Grid").Element("Tables").Elements("GridTable")
                .ToDictionary(t => (string)t.Element("Key"), t => t.Element("Columns").Elements("GridColumn").Count());
            // Only names whose value equals Truncate | Text are checked, and each must have
            // exactly two columns.
            Dictionary<string, int> modus = ModusValues();
            // frmKIM: Init(Truncate | Text), Spalte 0 Bank bzw. Datum, Spalte 1 Titel (danach folgt RowData)
            foreach (string key in modus.Keys.Where(n => modus[n] == (modus["Truncate"] | modus["Text"])))
                Assert.Equal(2, tables[key]);
        }

        /// <summary>
        /// Each offered code must survive code to name to code; if two codes shared one display
        /// name, GetBoerse would return the same code for both and one assertion would fail.
        /// </summary>
        [Fact]
        public void Depot_JedeAngeboteneBoerse_GibtIhrenCodeZurueck()
        {
            // PageDepotKauf shows GetBoerseBezeichnung of the SetBoerse codes and puts GetBoerse of the chosen name into the order
            foreach (string code in Mibelix.Banco.Exe.clsDepot.SetBoerse())
                Assert.Equal(code, Mibelix.Banco.Exe.clsDepot.GetBoerse(Mibelix.Banco.Exe.clsDepot.GetBoerseBezeichnung(code)));
        }
    }
}
