/*
 * Changes the column types of an existing SQL Server database to nvarchar by running fixed ALTER
 * TABLE ... ALTER COLUMN statements that are held in static string arrays, one array per table.
 * AlterColumns is the only public entry point. It checks the connection, opens a progress window,
 * and runs the arrays in the order they are added to its list. When a statement fails, it records
 * the statement text and carries on. Some arrays contain dynamic T-SQL that finds and drops a
 * default constraint before the column that constraint depends on is altered, so the order of
 * entries inside and across the arrays matters. The progress window is kept in the static field
 * prg: NewProgress sets it, SetProgress updates it and CloseProgress clears it.
 */
using Mibelix.Banco.Option;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Mibelix.Banco.Db
{
    /// <summary>
    /// All members are static, so every call to AlterColumns shares the same statement arrays and
    /// the same progress window reference.
    /// </summary>
    static public class MibelixConvert
    {
        /// <summary>
        /// Progress window of the current run. It is null outside a run. CloseProgress resets it to
        /// null, and SetProgress needs it to be non-null.
        /// </summary>
        static MibelixProgress prg;
        /// <summary>
        /// Changes the column types of the tables listed below, one ALTER statement at a time. It
        /// returns false when Db is null, when Db is not a SQL Server database, or when an
        /// exception escapes the per-statement handling, or when some single statements failed. In
        /// every other case it returns true. bVerbose only controls the message boxes, not the work
        /// done.
        /// </summary>
        static public bool AlterColumns(Connection Db, out string sError, bool bVerbose=false)
        {
            // sError stays empty on every path except the outer catch and failed statements, so the
            // early false returns for a missing or non-SQL-Server database leave it empty.
            sError = "";
            // This check runs before any progress window is created, so leaving here needs no
            // cleanup.
            if (Db == null)
            {
                // The warning says the database is not open. It is shown only in verbose mode, and
                // the result is false either way.
                if (bVerbose) MessageBox.Show("Die Datenbank ist nicht geöffnet!", 
                    "SQL-Server: Spaltendefinitionen aktualisieren", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            // The statements use SQL Server syntax (bracketed names, DECLARE,
            // sys.default_constraints, EXECUTE of a built string), so only that database type is
            // accepted.
            if (Db.DBType != eDBType.SQL_Server)
            {
                if (bVerbose) MessageBox.Show("Die Spaltendefinitionen können nur mit die SQL-Server Lösung geändert werden!",
                    "SQL-Server: Spaltendefinitionen aktualisieren", MessageBoxButton.OK, MessageBoxImage.Warning);
                // This returns before the progress window opens, so CloseProgress is not needed on
                // this path.
                return false;
            }
            // cnt counts the tables whose name could be read from their first statement. It drives
            // the percentage shown in the progress window.
            int cnt = 0;
            // This is the number of arrays that produce a progress step: the 25 tables added below
            // plus Zahlungsverkehr, but not Drop_Constraint. If a table array is added or removed,
            // this number must change too, or the last step will no longer land exactly on 100.
            int max = 26;
            // This holds the table name shown as the progress text. It is taken from the first
            // statement of each array.
            string sTable = "";
            // i1 and i2 are the start and end index of the table name inside that first statement.
            int i1 = 0;
            int i2 = 0;
            try
            {
                // Öffnet die Fortschrittsanzeige
                NewProgress($"SQL-Server Datenbank: Spaltendefinitionen aktualisieren", "Start", false);

                // Fehlerliste
                List<string> Errors = new List<string>();

                // The list order is the execution order. Arrays run one after another, and
                // statements inside an array run from first to last.
                List<string[]> allTables = new List<string[]>();
                // Drop_Constraint comes first, so the default constraint on BankDaten.KundenID is
                // already gone when the BankDaten array later alters KundenID.
                allTables.Add(Drop_Constraint);
                // From here on, each added array stands for one table and gives one progress step.
                allTables.Add(Aufträge);
                allTables.Add(Auszüge);
                allTables.Add(BankDaten);
                allTables.Add(Benutzer);
                allTables.Add(Bestand);
                allTables.Add(Daten);
                allTables.Add(Depot);
                allTables.Add(DepotOrder);
                allTables.Add(DepotVerlauf);
                allTables.Add(Empfänger);
                allTables.Add(Farben);
                allTables.Add(Gruppen);
                allTables.Add(Kategorien);
                // Konten holds 43 statements, but like every table it still moves the progress bar
                // by a single step of 4 percent.
                allTables.Add(Konten);
                allTables.Add(Kostenstellen);
                allTables.Add(OffeneUmsätze);
                allTables.Add(Optionen);
                allTables.Add(Planung);
                allTables.Add(Rechnungen);
                allTables.Add(Regeln);
                allTables.Add(Sammelaufträge);
                allTables.Add(SammelEinzel);
                allTables.Add(Umsätze);
                allTables.Add(UmsZusatz);
                // Zahlungen contains its own constraint drops, each placed directly before the
                // ALTER of the column that constraint depends on.
                allTables.Add(Zahlungen);

                // Each run drops at most one default constraint on Zahlungsverkehr, because the
                // SELECT into @var0 keeps only one name. Fifteen runs remove up to fifteen such
                // constraints. With 10 present, runs 1 to 10 each drop one and runs 11 to 15 find
                // @var0 NULL and do nothing. These runs happen before the loop, so before any
                // other statement, and they sit outside the per-statement catch: a failure here
                // jumps to the outer catch.
                for (int i = 0; i < 15; i++) Db.Execute(Drop_Constraint_ZV[0]);

                // Zahlungsverkehr is added after the constraint runs and ends up last in the list,
                // as the 26th progress step. There cnt is 25, and 25 * 100 / 25 gives 100.
                allTables.Add(Zahlungsverkehr);

                // Each entry is either the constraint-only array or one table's array of
                // statements.
                foreach (string[] tbl in allTables)
                {
                    // This comparison checks array references. Only the Drop_Constraint instance
                    // is skipped, because it has no table name to show and must not use up a
                    // progress step.
                    if (tbl != Drop_Constraint)
                    {
                        // In "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN ...", "[dbo]" starts at 11.
                        // Adding 7 skips "[dbo]", the dot and the opening bracket, which gives 18,
                        // the "A" of the name. The offset depends only on ".[" following "[dbo]",
                        // so a space after TABLE, as in Farben, does not matter.
                        i1 = tbl[0].IndexOf("[dbo]") + 7; 
                        // "ALTER COLUMN" starts at 28 in the same example. Subtracting 2 steps
                        // back over the single space to the closing bracket at 26. Substring
                        // excludes that end index, so the bracket is not included. This needs
                        // exactly one space between the closing bracket and ALTER COLUMN in each
                        // array's first statement.
                        i2 = tbl[0].IndexOf("ALTER COLUMN") -2;
                        // If the first statement lacks "[dbo]" or "ALTER COLUMN", i1 becomes 6 or
                        // i2 becomes -3. The check then fails, and the label and cnt stay
                        // unchanged for that array.
                        if (i2 > i1)
                        {
                            // With the example above, Substring(18, 26 - 18) yields the eight
                            // characters "Aufträge".
                            sTable = tbl[0].Substring(i1, i2 - i1);
                            // Postfix ++ makes the first table 0 percent. The thirteenth table,
                            // with cnt 12, gives 1200 / 25 = 48. The division is on integers, so
                            // the fraction is cut off before the value becomes a double.
                            SetProgress((cnt++) * 100 / (max - 1), sTable);
                        }
                    }
                    // Every statement of the array runs, including the single one in
                    // Drop_Constraint. Drop-then-alter pairs rely on this order.
                    for (int i = 0; i < tbl.Length; i++)
                    {
                        // Each statement has its own catch, so one failure does not stop the rest
                        // of the table or later tables. This method wraps the statements in no
                        // transaction of its own.
                        try
                        {

                            // Db.Execute receives the raw statement text. All statements are fixed
                            // strings from this class.
                            Db.Execute(tbl[i]);
                        }
                        catch
                        {
                            // The failed statement text is kept in Errors and reported through
                            // sError afterwards.
                            Errors.Add(tbl[i]);
                        }
                    }
                }
                // The progress window is closed before any result dialog appears. Because prg is
                // then null, a second CloseProgress in the outer catch returns at once.
                CloseProgress();
                // Any collected failure makes the whole call return false, even if all other
                // statements were applied.
                if (Errors.Count > 0)
                {
                    // Each failed statement takes one line, with its inner tabs kept as they are,
                    // so the caller can tell which columns were not changed.
                    sError = string.Join("\r\n", Errors);
                    // The verbose warning lists the same text that is returned in sError.
                    if (bVerbose) MessageBox.Show($"Einige Spaltendefinitionen konnten nicht aktualisiert werden:\r\n\r\n{sError}",
                        "SQL-Server: Spaltendefinitionen aktualisieren", MessageBoxButton.OK, MessageBoxImage.Warning);
                    // sError is always non-empty on this path, because Errors holds at least one
                    // statement.
                    return false;
                }
                // The success message is shown only in verbose mode, and only when the loop ends
                // with an empty Errors list.
                if (bVerbose) MessageBox.Show("Die Spaltendefinitionen wurde erfoglreich aktuaslisiert.",
                    "SQL-Server: Spaltendefinitionen aktualisieren", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // An exception can get here while prg is already null, for example when a dialog
                // after the normal close throws or when NewProgress failed before assignment.
                // CloseProgress handles that by returning at once.
                CloseProgress();
                // The full exception text, including the stack trace, is shown, not only its
                // message.
                if (bVerbose) MessageBox.Show($"Ein Fehler ist aufgetreten!\r\nBitte versuchen Sie es erneut\r\n\r\n{ex.ToString()}",
                    "SQL-Server: Spaltendefinitionen aktualisieren", MessageBoxButton.OK, MessageBoxImage.Error);
                // Unlike the per-statement path, sError holds the exception text here, not
                // statement texts.
                sError = ex.ToString();
                return false;
            }
            // This is reached only when every statement in the loop succeeded and no exception
            // escaped.
            return true;
        }
        /// <summary>
        /// Creates the progress window and stores it in prg. Pair each call with CloseProgress,
        /// because a second call overwrites prg without closing the earlier window. bCancel is
        /// passed through unchanged, and AlterColumns passes false.
        /// </summary>
        static private void NewProgress(string sTitel,string sText, bool bCancel)
        {
            // The window starts with the given title and text. SetProgress later replaces the text
            // with table names.
            prg = new MibelixProgress(sTitel, sText, bCancel);
            // The minimum width of 400 keeps the window at least that wide whatever title and
            // label it gets.
            prg.MinWidth = 400;
            prg.Show();
        }
        /// <summary>
        /// Closes the progress window of the current run and forgets it. It can be called any
        /// number of times.
        /// </summary>
        static private void CloseProgress()
        {
            // A null prg means no window is open or it was already closed, so a repeat call does
            // nothing.
            if (prg == null) return;
            prg.Close();
            // Clearing the field makes later CloseProgress calls no-ops. SetProgress must not be
            // called after this, because it reads prg without a null check.
            prg = null;
        }
        /// <summary>
        /// Updates the open progress window. It needs a prior NewProgress. dPcnt runs from 0 to 100
        /// as AlterColumns computes it. The default label is not used by the caller shown, which
        /// always passes the table name.
        /// </summary>
        static private void SetProgress(double dPcnt, string sText= "Fortschritt: ")
        {
            // The percentage is set before the text, so both change for the same table step.
            prg.Progress = dPcnt;
            prg.Text = sText;
        }
        /// <summary>
        /// Aufträge is the first table after the constraint array, so it shows as 0 percent. All
        /// its columns become nvarchar(max). Its first entry supplies the label "Aufträge" through
        /// the index arithmetic in AlterColumns.
        /// </summary>
        static string[] Aufträge =
        {
            "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [Kennung]\t\t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [EmpfKonto]\t\t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [EmpfBLZ]\t\t\t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [BankLand]\t\t\t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [Betrag]\t\t\t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [Währung]\t\t\t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [Name]\t\t\t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [Vwz]\t\t\t\t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [AusfDatum]\t\t\t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [DatumVon]\t\t\t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [DatumBis]\t\t\t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [TextSchl]\t\t\t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [Zeiteinheit]\t\t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [AuftragsID]\t\t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [Memo]\t\t\t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [TAN]\t\t\t\t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [ErrText]\t\t\t[nvarchar](max) ",

            "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [Datum]\t\t\t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [Zeit]\t\t\t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [Signatur]\t\t\t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [GläubigerID]\t\t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [Mandatsref]\t\t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [EndToEndId]\t\t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [Notiz]\t\t\t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [Zusatz]\t\t\t[nvarchar](max) "
        };

        /// <summary>
        /// Jahr is set to nvarchar(4). If existing values are longer, SQL Server refuses the change
        /// and the statement ends up in Errors, while the other Auszüge columns still run.
        /// </summary>
        static string[] Auszüge =
        {
            "ALTER TABLE[dbo].[Auszüge] ALTER COLUMN [Jahr]\t\t\t[nvarchar](4) ",
		    "ALTER TABLE[dbo].[Auszüge] ALTER COLUMN [Erstellart]  \t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[Auszüge] ALTER COLUMN [Datum]  \t\t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[Auszüge] ALTER COLUMN [DatumVon]  \t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[Auszüge] ALTER COLUMN [DatumBis]  \t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[Auszüge] ALTER COLUMN [Auszug]  \t\t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[Auszüge] ALTER COLUMN [InfoRechnung]  \t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[Auszüge] ALTER COLUMN [InfoKunde]  \t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[Auszüge] ALTER COLUMN [AuszugName] \t[nvarchar](max) "
        };
        /// <summary>
        /// The KundenID default constraint on this table is dropped by Drop_Constraint before these
        /// statements run. Benutzerkennung gets a fixed length of 64, and the rest become
        /// nvarchar(max).
        /// </summary>
        static string[] BankDaten =
        {
            "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [Benutzerkennung]\t[nvarchar](64) ",
            "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [MediumName]  \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [KundenID] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [Bankleitzahl] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [BankName]\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [Kommunikationsadresse]  \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [Zusatz]  \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [SicherheitsDatei] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [PIN]\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [Versionen] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [INIBriefDatum] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [INIBriefUhrzeit]  \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [GVs]\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [TAN]\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [TANVerfahren]\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [TANVerfErlaubt]  \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [TANMediumBez]\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [FreistellBetrag]  \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [TANMedien]\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [BankKey1]  \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [BankKey2]  \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [EbicsVersion]  \t[nvarchar](max) "
        };
        /// <summary>
        /// There is no space between COLUMN and the bracketed name. T-SQL accepts that, and the
        /// label is still read correctly because only "[dbo]" and "ALTER COLUMN" are searched. Name
        /// and Pwd get fixed lengths of 80 and 104.
        /// </summary>
        static string[] Benutzer =
        {
            "ALTER TABLE[dbo].[Benutzer] ALTER COLUMN[Name]\t[nvarchar](80) ",
		    "ALTER TABLE[dbo].[Benutzer] ALTER COLUMN[Pwd] \t[nvarchar](104) ",
		    "ALTER TABLE[dbo].[Benutzer] ALTER COLUMN[Rechte] \t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[Benutzer] ALTER COLUMN[Medien] \t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[Benutzer] ALTER COLUMN[Zusatz] \t[nvarchar](max)"
        };
        /// <summary>
        /// All Bestand columns become nvarchar(max). The uneven tabs inside the strings are only
        /// whitespace to SQL Server.
        /// </summary>
        static string[] Bestand =
        {
            "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [Kennung]\t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [EmpfKonto] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [EmpfBLZ] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [Name] \t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [Währung] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [Betrag] \t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [Textschl] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [Vwz]\t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [Notiz]\t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [AusfDatum]\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [AuftragsID]\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [Erstmals] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [Zeiteinheit]\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [Letztmals] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [Memo]\t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [EndToEndId]\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [Zusatz] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [Abgleich] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [BuchungsID]\t[nvarchar](max) "
        };
        /// <summary>
        /// Brackets let names such as Key, a T-SQL reserved word, be used as column names in these
        /// statements.
        /// </summary>
        static string[] Daten =
        {
            "ALTER TABLE[dbo].[Daten] ALTER COLUMN [Datum]\t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Daten] ALTER COLUMN [Zeit] \t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Daten] ALTER COLUMN [Titel] \t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Daten] ALTER COLUMN [Daten] \t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Daten] ALTER COLUMN [SQL] \t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Daten] ALTER COLUMN [Key]\t\t[nvarchar](max)"
        };
        /// <summary>
        /// All twenty Depot columns, including the exchange and fee columns, become nvarchar(max).
        /// </summary>
        static string[] Depot =
        {
            "ALTER TABLE[dbo].[Depot] ALTER COLUMN [Anzahl]\t\t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Depot] ALTER COLUMN [Saldo] \t\t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Depot] ALTER COLUMN [Waehrung] \t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Depot] ALTER COLUMN [WKN]\t\t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Depot] ALTER COLUMN [ISIN]\t\t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Depot] ALTER COLUMN [WPName]\t\t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Depot] ALTER COLUMN [WPArt]\t\t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Depot] ALTER COLUMN [KursPreis]\t\t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Depot] ALTER COLUMN [KursWaehrung] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Depot] ALTER COLUMN [KursDatum]\t\t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Depot] ALTER COLUMN [KursZeit] \t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Depot] ALTER COLUMN [KursBoerse]\t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Depot] ALTER COLUMN [KaufPreis]\t\t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Depot] ALTER COLUMN [KaufDatum] \t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Depot] ALTER COLUMN [Qualifier] \t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Depot] ALTER COLUMN [Saldo_Code]\t\t[nvarchar](max) ",

            "ALTER TABLE[dbo].[Depot] ALTER COLUMN [xchgWaehrung1]\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Depot] ALTER COLUMN [xchgWaehrung2]\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Depot] ALTER COLUMN [xchgKurs] \t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Depot] ALTER COLUMN [Gebuehren]\t\t[nvarchar](max) "
        };
        /// <summary>
        /// Indentation inside the array does not matter. Only the first entry is used for the
        /// progress label.
        /// </summary>
        static string[] DepotOrder =
        {
            "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [AuftragsID]\t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [Ordernummer] \t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [WKN] \t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [ISIN] \t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [WPName] \t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [Boerse] \t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [Menge] \t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [Kaufpreis] \t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [Einheit] \t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [Waehrung] \t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [LimitMenge] \t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [LimitArt] \t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [LimitStatus] \t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [Gueltigkeit]\t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [GueltDatum] \t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [Sonder] \t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [Zusatz] \t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [Fon] \t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [OrderID] \t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [Datum] \t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [Zeit] \t[nvarchar](max) "
        };
        /// <summary>
        /// This short table still counts as a full progress step, the same as the large ones.
        /// </summary>
        static string[] DepotVerlauf =
        {
            "ALTER TABLE[dbo].[DepotVerlauf] ALTER COLUMN [Anzahl]\t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[DepotVerlauf] ALTER COLUMN [Saldo] \t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[DepotVerlauf] ALTER COLUMN [KursPreis] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[DepotVerlauf] ALTER COLUMN [Datum] \t\t[nvarchar](max) "
        };
        /// <summary>
        /// All fifteen Empfänger columns become nvarchar(max).
        /// </summary>
        static string[] Empfänger =
        {
            "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [Name]\t\t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [KontoNummer] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [Bankleitzahl] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [BankName] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [BankOrt] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [Strasse] \t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [Ort]\t\t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [Telefon]\t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [Notiz] \t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [Datum] \t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [Skonto] \t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [Memo] \t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [Betrag] \t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [VWZ] \t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [Mandatsref] \t[nvarchar](max) "
        };
        /// <summary>
        /// A single statement, with a space after TABLE, which the relative offset in AlterColumns
        /// handles. Name is limited to 64 characters.
        /// </summary>
        static string[] Farben = { "ALTER TABLE [dbo].[Farben] ALTER COLUMN [Name]\t\t\t\t[nvarchar](64) " };
        /// <summary>
        /// Keywords are not case-sensitive in T-SQL, so "Alter TABLE" runs. The label parsing only
        /// needs the uppercase "ALTER COLUMN", which is present.
        /// </summary>
        static string[] Gruppen = { "Alter TABLE [dbo].[Gruppen] ALTER COLUMN [Name] [nvarchar](64)" };
        /// <summary>
        /// A tab separates COLUMN from the column name. The label parsing only needs the single
        /// space before "ALTER COLUMN".
        /// </summary>
        static string[] Kategorien =
        {
            "ALTER TABLE [dbo].[Kategorien] ALTER COLUMN\t[Kategorie]\t[nvarchar](max)",
            "ALTER TABLE [dbo].[Kategorien] ALTER COLUMN\t[Zusatz]\t\t[nvarchar](max)"
        };
        /// <summary>
        /// The largest array, with 43 statements. A failure in one of them does not stop the
        /// others.
        /// </summary>
        static string[] Konten =
        {
            "ALTER TABLE[dbo].[Konten] ALTER COLUMN [KontoNummer]\t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [KontoName] \t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [BLZ_Konto] \t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [UnterKonto] \t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [KundenID] \t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [IBAN]\t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [BIC] \t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [Name]\t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [Strasse] \t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [Ort] \t\t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [Kontowährung] \t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [Kontoproduktbezeichnung]\t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [KontolimitArt] \t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [KontolimitBetrag] \t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [KontolimitWährung] \t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [Saldo] \t\t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [SaldoVorgemerkt] \t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [Kreditlinie] \t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [BetragVerfügbar] \t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [GVs] \t\t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [UmsStand] \t\t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [DAStand] \t\t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [TUStand] \t\t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [SaldoStand]\t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [SaldoDatum] \t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [SaldoZeit] \t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [SaldoAbruf] \t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [KontoMax] \t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [KontoMin] \t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [AuszugDatum] \t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [AuszugNext] \t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [AnlageGrenze] \t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [Icon] \t\t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [Medien] \t\t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [Notiz] \t\t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [Sollzins] \t\t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [Habenzins] \t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [Ueberziehungszins]\t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [KontoInfos] \t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [EbicsOrders] \t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [BenutzerMedien]\t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [AuszugPfad] \t[nvarchar](max) ",
             "ALTER TABLE[dbo].[Konten] ALTER COLUMN [PIN]\t[nvarchar](max) "
        };
        /// <summary>
        /// A single-statement table. The tab after COLUMN is whitespace to SQL Server.
        /// </summary>
        static string[] Kostenstellen = { "ALTER TABLE [dbo].[Kostenstellen] ALTER COLUMN\t[Name] [nvarchar](max)" };
        /// <summary>
        /// All OffeneUmsätze columns become nvarchar(max).
        /// </summary>
        static string[] OffeneUmsätze =
        {
            "ALTER TABLE[dbo].[OffeneUmsätze] ALTER COLUMN [Buchungsdatum]\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[OffeneUmsätze] ALTER COLUMN [Wertstellungsdatum] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[OffeneUmsätze] ALTER COLUMN [KontoNummer] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[OffeneUmsätze] ALTER COLUMN [KontoWährung] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[OffeneUmsätze] ALTER COLUMN [BLZ_Konto] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[OffeneUmsätze] ALTER COLUMN [UnterKonto] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[OffeneUmsätze] ALTER COLUMN [Name]\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[OffeneUmsätze] ALTER COLUMN [Währung] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[OffeneUmsätze] ALTER COLUMN [Betrag]\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[OffeneUmsätze] ALTER COLUMN [Vwz]\t\t[nvarchar](max) "
        };
        /// <summary>
        /// All three Optionen columns become nvarchar(max).
        /// </summary>
        static string[] Optionen =
        {
            "ALTER TABLE[dbo].[Optionen] ALTER COLUMN [Passwort]\t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[Optionen] ALTER COLUMN [Benutzer] \t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[Optionen] ALTER COLUMN [Zusatz]\t[nvarchar](max) "
        };
        /// <summary>
        /// Betrag gets a fixed length of 32 and can fail on longer existing values. The other
        /// Planung columns become nvarchar(max).
        /// </summary>
        static string[] Planung =
        {
            "ALTER TABLE[dbo].[Planung] ALTER COLUMN [Betrag]\t\t\t[nvarchar](32) ",
            "ALTER TABLE[dbo].[Planung] ALTER COLUMN [Notiz] \t\t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Planung] ALTER COLUMN [Erstmals] \t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Planung] ALTER COLUMN [Zeiteinheit] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Planung] ALTER COLUMN [Letztmals] \t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Planung] ALTER COLUMN [Individuell] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Planung] ALTER COLUMN [Anpassung] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Planung] ALTER COLUMN [AutoZeit] \t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Planung] ALTER COLUMN [Zusatz1] \t\t[nvarchar](max) ",

            "ALTER TABLE[dbo].[Planung] ALTER COLUMN [Zusatz2] \t\t[nvarchar](max) "
        };
        /// <summary>
        /// All five Rechnungen columns become nvarchar(max).
        /// </summary>
        static string[] Rechnungen =
        {
            "ALTER TABLE[dbo].[Rechnungen] ALTER COLUMN [Skonto]\t\t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[Rechnungen] ALTER COLUMN [SkontoDatum] \t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[Rechnungen] ALTER COLUMN [Faellig] \t\t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[Rechnungen] ALTER COLUMN [Notiz] \t\t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[Rechnungen] ALTER COLUMN [AuftragDatum] \t[nvarchar](max) "
        };
        /// <summary>
        /// All three Regeln columns become nvarchar(max).
        /// </summary>
        static string[] Regeln =
        {
            "ALTER TABLE[dbo].[Regeln] ALTER COLUMN [Regel]\t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[Regeln] ALTER COLUMN [Daten] \t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[Regeln] ALTER COLUMN [Zusatz]\t[nvarchar](max) "
        };
        /// <summary>
        /// All Sammelaufträge columns, including Xml, become nvarchar(max).
        /// </summary>
        static string[] Sammelaufträge =
        {
            "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [Kennung] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [NextTermin] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [Name] \t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [Währung] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [Betrag] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [AusfDatum] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [RefNr] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [Datum] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [Zeit] \t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [AuftragsID]\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [GläubigerID] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [Sequenz] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [Xml]\t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [Zusatz] \t[nvarchar](max) "
        };
        /// <summary>
        /// The spacing differs between entries, but only the first entry, which has one space
        /// before ALTER COLUMN, is parsed for the label. Extra spaces elsewhere are harmless to SQL
        /// Server.
        /// </summary>
        static string[] SammelEinzel =
        {
            "ALTER TABLE [dbo].[SammelEinzel] ALTER COLUMN  [Kennung] [nvarchar](max) ",
		    "ALTER TABLE [dbo].[SammelEinzel] ALTER COLUMN  [BLZ_Empf] [nvarchar](max) ",
		    "ALTER TABLE[dbo].[SammelEinzel] ALTER COLUMN  [Konto_Empf] [nvarchar](max) ",
		    "ALTER TABLE[dbo].[SammelEinzel]  ALTER COLUMN [Name] [nvarchar](max) ",
		    "ALTER TABLE[dbo].[SammelEinzel] ALTER COLUMN  [Währung] [nvarchar](max) ",
		    "ALTER TABLE[dbo].[SammelEinzel]  ALTER COLUMN [Betrag] [nvarchar](max) ",
		    "ALTER TABLE[dbo].[SammelEinzel] ALTER COLUMN  [Vwz] [nvarchar](max) ",
		    "ALTER TABLE[dbo].[SammelEinzel]  ALTER COLUMN [TextSchl] [nvarchar](max) ",
		    "ALTER TABLE[dbo].[SammelEinzel]  ALTER COLUMN [NextTermin] [nvarchar](max) ",
		    "ALTER TABLE[dbo].[SammelEinzel]  ALTER COLUMN [Zusatz] [nvarchar](max) ",
		    "ALTER TABLE[dbo].[SammelEinzel]  ALTER COLUMN [Mandatsref] [nvarchar](max) ",
		    "ALTER TABLE[dbo].[SammelEinzel]  ALTER COLUMN [EndToEndId] [nvarchar](max) "
        };
        /// <summary>
        /// With 31 statements this is the second-largest table. Every column becomes nvarchar(max).
        /// </summary>
        static string[] Umsätze =
        {
           "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [BuchungsID]\t\t[nvarchar](max) ",
		   "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [KontoNummer] \t\t[nvarchar](max) ",
		   "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [KontoWährung] \t[nvarchar](max) ",
		   "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [BLZ_Konto] \t\t[nvarchar](max) ",
		   "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Name]\t\t\t[nvarchar](max) ",
		   "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Währung] \t\t[nvarchar](max) ",
		   "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Betrag]\t\t\t[nvarchar](max) ",
		   "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [SaldoVor] \t\t[nvarchar](max) ",
		   "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [SaldoNach] \t\t[nvarchar](max) ",
		   "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Vwz]\t\t\t[nvarchar](max) ",
		   "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Notiz] \t\t\t[nvarchar](max) ",
		   "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Wertstellungsdatum] \t[nvarchar](max) ",

            "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Buchungsdatum] \t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [AuswDatum] \t\t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Buchungstext] \t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [BuchungsSchlüssel] \t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Primanota] \t\t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Referenz] \t\t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Bankreferenz] \t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [GVCode] \t\t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Datei] \t\t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Regeln] \t\t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Netto] \t\t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Gebuehr] \t\t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [EndToEndId] \t[nvarchar](max) ",

            "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Zusatz] \t\t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [MandatsRef] \t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [GläubigerID] \t[nvarchar](max) ",
		    "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [SEPA] \t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Name_Original] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Vwz_Original] \t[nvarchar](max) "
        };
        /// <summary>
        /// All twelve UmsZusatz columns become nvarchar(max).
        /// </summary>
        static string[] UmsZusatz =
        {
            "ALTER TABLE[dbo].[UmsZusatz] ALTER COLUMN [BuchungsID]\t\t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[UmsZusatz] ALTER COLUMN [KontoNummer] \t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[UmsZusatz] ALTER COLUMN [BLZ_Konto] \t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[UmsZusatz] ALTER COLUMN [Betrag]\t\t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[UmsZusatz] ALTER COLUMN [SaldoVor] \t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[UmsZusatz] ALTER COLUMN [SaldoNach] \t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[UmsZusatz] ALTER COLUMN [Name]\t\t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[UmsZusatz] ALTER COLUMN [Vwz]\t\t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[UmsZusatz] ALTER COLUMN [Wertstellungsdatum] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[UmsZusatz] ALTER COLUMN [Buchungsdatum] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[UmsZusatz] ALTER COLUMN [AuswDatum] \t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[UmsZusatz] ALTER COLUMN [Notiz] \t\t\t[nvarchar](max) "
        };
        /// <summary>
        /// The two drop statements each look up a default constraint on Zahlungen by name pattern.
        /// In LIKE, each underscore matches any single character. Each drop sits directly before
        /// the ALTER of the column whose default it removes. The MwSt and Zuletzt ALTERs state NULL
        /// explicitly, so those columns end up nullable.
        /// </summary>
        static string[] Zahlungen =
        {
            "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [Kennung]\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [Währung] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [Betrag]\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [Vwz]\t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [TextSchl] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [Erstmals] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [NextTermin] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [Letztmals] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [Datum] \t\t[nvarchar](max) ",

            "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [Notiz]\t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [Daten]\t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [Zusatz]\t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [EndToEndId] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [Mandatsref] \t[nvarchar](max) ",

            "DECLARE @var0 nvarchar(128) " +
            "SELECT @var0 = name FROM sys.default_constraints WHERE parent_object_id = object_id(N'dbo.Zahlungen') " +
            "AND name like '%Zahlungen__MwSt%'; " +
            "IF @var0 IS NOT NULL EXECUTE('ALTER TABLE [dbo].[Zahlungen] DROP CONSTRAINT [' + @var0 + ']')",

            "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [MwSt] \t\t[nvarchar](max)  NULL",

            "DECLARE @var0 nvarchar(128) " +
            "SELECT @var0 = name FROM sys.default_constraints WHERE parent_object_id = object_id(N'dbo.Zahlungen') " +
            "AND name like '%Zahlungen__Zulet%'; " +
            "IF @var0 IS NOT NULL EXECUTE('ALTER TABLE [dbo].[Zahlungen] DROP CONSTRAINT [' + @var0 + ']')",

            "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [Zuletzt] \t[nvarchar](max) NULL" 


        };
        /// <summary>
        /// The 15 runs of Drop_Constraint_ZV clear its default constraints before these statements
        /// execute. That is why this array is added to the list only after those runs.
        /// </summary>
        static string[] Zahlungsverkehr =
        {
            "ALTER TABLE[dbo].[Zahlungsverkehr] ALTER COLUMN [Betrag]\t\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Zahlungsverkehr] ALTER COLUMN [AuftragsId] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Zahlungsverkehr] ALTER COLUMN [GutLast] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Zahlungsverkehr] ALTER COLUMN [AusführungsDatum] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Zahlungsverkehr] ALTER COLUMN [ErstellDatum]\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Zahlungsverkehr] ALTER COLUMN [Einreichername]\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Zahlungsverkehr] ALTER COLUMN [ZusatzInfo] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Zahlungsverkehr] ALTER COLUMN [DateiId] \t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Zahlungsverkehr] ALTER COLUMN [HashWert]\t[nvarchar](max) ",
            "ALTER TABLE[dbo].[Zahlungsverkehr] ALTER COLUMN [Zusatz]\t[nvarchar](max) "
        };
        static string[] Drop_Constraint =
        {
            "DECLARE @var0 nvarchar(128) " +
            "SELECT @var0 = name FROM sys.default_constraints WHERE parent_object_id = object_id(N'dbo.BankDaten') " +
            "AND name like '%KundenID%'; " +
            "IF @var0 IS NOT NULL EXECUTE('ALTER TABLE [dbo].[BankDaten] DROP CONSTRAINT [' + @var0 + ']')"

        };
        /// <summary>
        /// Works like Drop_Constraint, but for Zahlungsverkehr. It is never added to the list:
        /// AlterColumns runs its only entry 15 times before the loop, removing at most one matching
        /// constraint per run.
        /// </summary>
        static string[] Drop_Constraint_ZV =
        {
            "DECLARE @var0 nvarchar(128) " +
            "SELECT @var0 = name FROM sys.default_constraints WHERE parent_object_id = object_id(N'dbo.Zahlungsverkehr') " +
            "AND name like '%Zahlungsv%'; " +
            "IF @var0 IS NOT NULL EXECUTE('ALTER TABLE [dbo].[Zahlungsverkehr] DROP CONSTRAINT [' + @var0 + ']')"
        };
    }
}
