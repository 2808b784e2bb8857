/*
 * Processes the results of EBICS downloads and uploads. It unpacks zipped account statements (BKA)
 * into folders and registers them in the Auszüge table. It parses MT940, MT942 and CAMT data,
 * handing booked items to MibelixWriteToDB and writing pending items into OffeneUmsätze. It also
 * turns the bank's return codes into an order status. All work goes through the shared
 * Global.DbConn connection, the BralaLia settings and flags, and the Log and progress display. For
 * statements, EbicsResultBKA calls SaveAuszug for each zip entry, which resolves the folder via
 * GetAuszugPfadRoot and GetAuszugPfad and records the file via CreateAuszugEintrag and
 * AuszugFindKonto; only after that does AuszugSetNext schedule the next fetch. For orders,
 * EbicsResults derives status and text and passes them to SetAuftragStatus, which updates the
 * Aufträge row; the statement and transaction entry points catch their own exceptions and only log
 * them or show a message box.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Galvira.EBICS;
using System.IO;
using Mibelix.Banco.Option;
using System.Diagnostics;
using System.IO.Compression;
using System.Data;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using System.Windows;
using Mibelix.Banco.Parser;

namespace Mibelix.Banco.NetClient
{
    /// <summary>
    /// Static helper class without fields; all state lives in the database, in Global, in BralaLia
    /// and in the account objects passed in.
    /// </summary>
    static class clsResult
    {
        /// <summary>
        /// BKA-Ergebnis verarbeiten
        /// </summary>
        /// <param name="orderData"></param>
        public static void EbicsResultBKA(EbicsDataBuffer orderData, KontoDaten Konto, clsKonten konten)
        {
            // The whole run is wrapped so that a failure opening the archive is shown in a message
            // box instead of propagating; in that case AuszugSetNext is skipped and the next fetch
            // date stays unchanged.
            try
            {
                Global.ShowProgress("Kontoauszüge auswerten");
                // Only the first 40 hex characters are logged; if the hex form of the buffer is
                // shorter, Substring throws and the catch below reports it like an unzip error.
                Log.Add("Order-Data:" + orderData.ToHex().Substring(0, 40));
                // The order data is read as a zip archive whose entries are the single statement
                // files; a buffer that is not a valid zip makes the ZipArchive constructor throw.
                var archive = new ZipArchive((Stream)orderData.OpenRead());
                Log.Add("Anzahl zip-Einträge: " + archive.Entries.Count.ToString());
                // SaveAuszug catches its own errors, so a failing entry is reported and the loop
                // goes on with the next one.
                foreach (var entry in archive.Entries)
                {
                    SaveAuszug(entry, Konto, konten);
                }
                // Runs once after all entries, whether or not each one was saved, stamping the
                // fetch date and computing the next due date.
                AuszugSetNext(Konto);
            }
            catch (Exception ex)
            {
                Log.Add("EbicsResultBKA:Catch: " + ex.ToString());
                System.Windows.MessageBox.Show("Beim Auswerten (entzippen) der Kontoauszüge ist folgender Fehler aufgetreten:\n\n" + ex.Message, "EBICS-Kontoauszüge", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Abholdatum und nächsten Auszugstermin im Konto setzen
        /// </summary>
        /// <param name="Konto"></param>
        private static void AuszugSetNext(KontoDaten Konto)
        {
            Log.Add("AuszugSetNext");
            RecordSet rs = new RecordSet();
            // The account row is loaded by its ID into rs; if it is missing nothing is changed and
            // only a log line is written.
            if (clsDb.SucheKontoByID(Konto.KontoID, rs))
            {
                rs.SetValue("AuszugDatum", MibelixProcs.TodayHbci());
                Log.Add("   AuszugTurnus = " + rs.GetLong("AuszugTurnus").ToString());
                DateTime nextDate;
                // AuszugTurnus has two modes: a positive value is an interval in days, zero or a
                // negative value is the negated day of the month, so -10 means the 10th.
                int turnus = rs.GetLong("AuszugTurnus");
                if (turnus > 0)
                {
                    // Turnus in Tagen
                    nextDate = DateTime.Today.AddDays(turnus);
                }
                else
                {
                    // Tag im Monat
                    int tag = Math.Abs(turnus);
                    // The day is clamped to 1..28 so the DateTime constructor below is valid in
                    // every month, February included; a Turnus of 0 therefore means the 1st.
                    if (tag < 1) tag = 1;
                    else if (tag > 28) tag = 28;
                    // If the target day is still ahead in this month the current month is used,
                    // otherwise the next one. Example: today is the 15th and Turnus is -10, so 10
                    // is not greater than 15 and the result is the 10th of next month; with Turnus
                    // -20 it is the 20th of this month.
                    if (tag > DateTime.Today.Day)
                        nextDate = DateTime.Today;
                    else
                        nextDate = DateTime.Today.AddMonths(1);
                    // Only year and month are taken from nextDate, so the day from AddMonths
                    // (which can shift at month end) is always replaced by the clamped day.
                    nextDate = new DateTime(nextDate.Year, nextDate.Month, tag);
                }
                Log.Add("   AuszugNext = " + Convert.ToString(nextDate));
                // Both dates are stored in the format produced by MibelixProcs, then the row is
                // written and closed.
                rs.SetValue("AuszugNext", MibelixProcs.ConvDate2Hbci(nextDate));
                rs.Update();
                rs.Close();
            }
            else
            {
                Log.Add("AuszugSetNext : Konto nicht gefunden");
            }
        }

        /// <summary>
        /// Auszugs-Name einlesen und speichern
        /// </summary>
        /// <param name="aZipEntry"></param>
        private static void SaveAuszug(ZipArchiveEntry aZipEntry, KontoDaten Konto, clsKonten konten)
        {
            // Any error for this entry is logged and shown, then swallowed, so EbicsResultBKA
            // continues with the remaining entries.
            try
            {
                string PfadRoot = "";
                string PfadAuszug = "";

                // Pfad-Root
                PfadRoot = GetAuszugPfadRoot();
                // The root is resolved for every entry, so a missing configured folder triggers
                // its message box once per statement file.
                Log.Add(" Auszug Pfad Root: " + PfadRoot);

                // Name
                string Name = aZipEntry.Name;

                // Pfad Auszug
                PfadAuszug = GetAuszugPfad(PfadRoot, Konto.KontoNummer);
                // PfadAuszug always ends with a backslash, because both the root and the account
                // subfolder get one, so the file name is appended by plain concatenation.
                Log.Add( " Pfad Auszug: " + PfadAuszug);

                // Existiert die Datei bereits?
                if(File.Exists(PfadAuszug + Name))
                    {
                        Log.Add( "   Datei existiert: " + Name); 
                    // Answering Yes keeps the original name and the existing file is overwritten
                    // below; answering No leads to a numbered name.
                    MessageBoxResult res = System.Windows.MessageBox.Show("Die Datei '" + Name + "' existiert bereits. Möchten Sie dies überschreiben?", "Kontoauszug", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    Log.Add( "   Überschreiben? : " + res.ToString());
                        if (res == MessageBoxResult.No)
                        {
                            // nein, also umbenennen
                            int cnt = 0;
                        string alterName = Name;
                        // Each try appends to the unchanged original name, so "a.pdf" becomes
                        // "a.pdf_1.pdf", then "a.pdf_2.pdf". After 99 tries the loop stops even if
                        // "_99" exists.
                        while (File.Exists(PfadAuszug + Name) && cnt<99)
                            {
                                cnt++;
                            Name = alterName + "_" + cnt.ToString() + ".pdf";
                            }
                        }
                    }

                // Datei speichern
                Global.ShowProgress(Name + " speichern");
                Log.Add( " Auszug speichern: " + PfadAuszug + Name);
                // Overwrite is true, so both the Yes answer and an exhausted rename loop replace
                // the existing file. The entry is then registered with number 0;
                // CreateAuszugEintrag lets AuszugFindKonto take number and account from the final
                // file name.
                aZipEntry.ExtractToFile(PfadAuszug + Name, true);

                // Anzeigetabelle Auszüge füllen
                CreateAuszugEintrag(0, Konto.KontoID, Name, PfadAuszug, konten);
            }
            catch (Exception ex)
            {
                Log.Add("Ebics SaveAuszug: " + ex.ToString());
                System.Windows.MessageBox.Show("Beim Auswerten (entzippen) eines Kontoauszugs ist folgender Fehler aufgetreten:\n\n" + ex.Message, "EBICS-Kontoauszüge", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Basis-Pfad für neue Kontoauszüge ermitteln
        /// </summary>
        /// <returns></returns>
        private static string GetAuszugPfadRoot()
        {
            string pfad = BralaLia.GetSetting(BralaLia.mibelixSettings.EbicsAuszugPfad);
            Log.Add(" Pfad: " + pfad);
            // If the configured EBICS statement folder does not exist, the user is told and the
            // general data path is used instead; that fallback path is not checked for existence.
            if (!Directory.Exists(pfad))
            {
                System.Windows.MessageBox.Show("Der Pfad \n" + pfad + "\nfür neue Kontoauszüge existiert nicht!" + Environment.NewLine + "Auszug wird in " + BralaLia.GetSetting(BralaLia.mibelixSettings.DatenPfad) + " geschrieben.", "ResultEKA/P: Kontoauszug schreiben");
                pfad = BralaLia.GetSetting(BralaLia.mibelixSettings.DatenPfad);
            }
            // A trailing backslash is ensured so callers can append subfolder and file names by
            // plain concatenation.
            if (!pfad.EndsWith("\\"))
            {
                pfad += "\\";
            }
            return pfad;
        }

        /// <summary>
        /// Pfad für den Auszug ermitteln, ggf. mit Unterverzeichnis für das Konto
        /// </summary>
        /// <param name="PfadRoot"></param>
        /// <param name="KontoNr"></param>
        /// <returns></returns>
        private static string GetAuszugPfad(string PfadRoot, string KontoNr)
        {
            string pfad;
            // With the AuszugSubDir flag each account gets its own folder, named after its account
            // number, under the root. For example, root "<root>\" and number "123" give
            // "<root>\123\".
            if (BralaLia.GetFlag(BralaLia.mibelixFlags.AuszugSubDir))
            {
                pfad = PfadRoot + KontoNr + "\\";
                Log.Add("Pfad mit Subdir:" + pfad);
                if (!Directory.Exists(pfad))
                {
                    // If the folder still does not exist after creation, statements go to the root
                    // instead; an exception thrown by CreateDirectory itself reaches the catch in
                    // SaveAuszug.
                    Directory.CreateDirectory(pfad);
                    if (!Directory.Exists(pfad))
                    {
                        Log.Add("### Pfad für Kontoauszug konnte nicht erstellt werden");
                        pfad = PfadRoot;
                    }
                }
            }
            else
            {
                pfad = PfadRoot;
            }
            return pfad;
        }

        /// <summary>
        /// Basis-Pfad der Auszüge aus der Datenbank lesen
        /// </summary>
        /// <returns></returns>
        public static string AuszugRootLesen()
        {
            string pfad = "";
            // The base path is kept in the Daten table in the row with Typ 11; only the first
            // matching row is read.
            RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + 11.ToString(), Global.DbConn);
            if (!rs.EOF)
            {
                pfad = rs.GetValue("Daten");
                rs.Close();
            }
            // An empty or missing database value falls back to the AuszugPfad setting.
            if (pfad == "")
                return BralaLia.GetSetting(BralaLia.mibelixSettings.AuszugPfad);
            else
                return pfad;
        }

        /// <summary>
        /// Auszug-Eintrag in Datenbank schreiben, sofern nicht bereits vorhanden
        /// </summary>
        /// <param name="ID"></param>
        private static void CreateAuszugEintrag(int Nummer, int KontoID, string Datei, string PfadAusz, clsKonten konten)
        {
            bool newRecord = false;
            RecordSet rs = new RecordSet();

            // The year is the current calendar year at import time, not a date from the statement,
            // and is used both for matching and for new rows.
            string Jahr = DateTime.Today.Year.ToString();
            Log.Add(" CreateAuszugEintrag: Nummer=" + Nummer.ToString() + " / Jahr=" + Jahr );

            // May replace both Nummer and KontoID with values taken from the file name; the values
            // passed in stay when the name yields nothing.
            AuszugFindKonto(ref Nummer, ref KontoID, Datei, konten);
            if (Nummer == 0)
            {
                // Without a statement number there is nothing to match, so every such file gets a
                // new row; the query only provides a recordset to add to.
                rs.Open("SELECT * FROM Auszüge WHERE KontoID = " + KontoID.ToString(), Global.DbConn);
                newRecord = true;
            }
            else
            {
                rs.Open("SELECT * FROM Auszüge WHERE KontoID = " + KontoID.ToString() + " AND AuszugsNummer = " + Nummer.ToString(), Global.DbConn);
                // Rows with the same account and number are scanned for one in the current year;
                // when found, rs stays on that row and the fields below update it.
                while (!rs.EOF)
                {
                    if (rs.GetValue("Jahr") == Jahr)
                    {
                        Log.Add("   Eintrag gefunden");
                        break;
                    }
                    rs.MoveNext();
                }
                // EOF means no row for this year exists, so a new one is appended; this keeps one
                // row per account, number and year. Example: number 5 fetched in two different
                // years gives two rows, while fetching it twice in one year updates the first row.
                newRecord = rs.EOF;
            }
            if (newRecord)
            {
                // The new ID is the largest ID in Auszüge plus one, read just before insertion.
                int ID = FindLastID("Auszüge") + 1;
                Log.Add("   Neuer Eintrag in DB mit ID " + ID.ToString());

                // neuer Datensatz erstellen
                rs.AddNew();
                rs.SetLong("ID", ID);
                rs.SetLong("KontoID", KontoID);
                rs.SetLong("Auszugsnummer", Nummer);
                rs.SetValue("Jahr", Jahr);
                rs.SetLong("Abholung", 0);
                rs.SetLong("Quittung", 1);
                rs.SetValue("DatumVon", "");
                rs.SetValue("DatumBis", "");
                rs.SetValue("Erstellart", "EBICS");
                rs.SetValue("InfoRechnung", "");
                rs.SetValue("InfoKunde", "");
            }
            // These fields are written for new and existing rows alike, so a re-imported file
            // replaces the stored path and file name.
            rs.SetLong("InDB", 0);
            rs.SetValue("Auszug", PfadAusz + Datei);
            rs.SetLong("Format", 3);
            rs.SetValue("Auszugname", Datei);
            rs.SetLong("Flags", 128);
            rs.Update();
            rs.Close();
        }

        /// <summary>
        /// Aus Datei-Name das Konto rekonstruieren
        /// </summary>
        /// <param name="Nummer"></param>
        /// <param name="KontoID"></param>
        /// <param name="Datei"></param>
        /// <param name="konten"></param>
        internal static void AuszugFindKonto(ref int Nummer, ref int KontoID, string Datei, clsKonten konten)
        {
            string IBAN = "";

            Log.Add("AuszugFindKonto: " + KontoID.ToString() + " / " + Datei);

            // Datei-Name zerlegen
            string[] arr = Datei.Split(new char[] { '_' });
            Log.Add("AuszugFindKonto: arr.Length " + arr.Length.ToString());
            // The file name is split at underscores; only names with at least six parts are
            // examined, shorter ones leave Nummer and KontoID unchanged.
            if (arr.Length > 5)
            {
                Log.Add("AuszugFindKonto: " + arr[1]  + " / " + arr[2] + " / " + arr[4]);
                // In the standard layout the second part is "BKA" and the third is a 22-character
                // IBAN, the length of a German IBAN.
                if (arr[1] == "BKA" && arr[2].Length == 22)
                {
                    // Standard-Dateiname
                    IBAN = arr[2];
                }
                else
                {
                    // Suche nach streng formatiertem IBAN
                    for (int i = 0; i < arr.Length; i++)
                    {
                        // Otherwise the first part that has 22 characters and starts with "DE" is
                        // taken as the IBAN.
                        if (arr[i].Length == 22 && arr[i].StartsWith("DE"))
                        {
                            IBAN = arr[i];
                            break;
                        }
                    }
                }
                // KontoID ermitteln, falls noch nicht gefunden
                if(IBAN!="")
                {
                    bool bFound = false;
                    Log.Add("Suche nach IBAN " + IBAN);
                    RecordSet rs = new RecordSet();
                    // The database is asked first; the in-memory account list is only searched
                    // when no database account has this IBAN.
                    if (clsDb.SucheKontoByIBAN(IBAN, rs))
                    {
                        Log.Add("Konto gefunden: " + rs.GetLong("ID").ToString() + " " + rs.GetValue("KontoName"));
                        KontoID = rs.GetLong("ID");
                    }
                    else
                    {
                        // Liste der Konten durchsuchen
                        Log.Add("Suche in Kontenliste nach IBAN " + IBAN);
                        foreach (KontoDaten konto in konten)
                        {
                            // The comparison is exact, so an IBAN stored with spaces or in lower
                            // case does not match.
                            if (konto.IBAN == IBAN)
                            {
                                Log.Add("Konto in Kontenliste gefunden: " + konto.KontoID.ToString() + " " + konto.KontoName);
                                KontoID = konto.KontoID;
                                bFound = true;
                                break;
                            }
                        }
                        // When nothing matches, every known account with its IBAN is logged to
                        // help find the mismatch, and KontoID keeps its incoming value.
                        if (!bFound)
                        {
                            foreach (KontoDaten konto in konten)
                            {
                                Log.Add("  " + konto.KontoID.ToString() + ">" + konto.IBAN + "<  " + konto.KontoName);
                            }
                        }
                    }
                    rs.Close();
                }
                // ggf. Auszugs-Nummer übernehmen
                if (arr[4].Length > 1 && arr[4].Length < 7)
                {
                    // The fifth part becomes the statement number when it has 2 to 6 characters
                    // and StringToInt returns a positive value. Example: parts "X", "BKA",
                    // "<IBAN>", "Y", "12", "Z.pdf" give Nummer 12.
                    int num = MibelixProcs.StringToInt(arr[4]);
                    if (num > 0)
                    {
                        Log.Add("Nummer übernehmen: " + num.ToString());
                        Nummer = num;
                    }
                }
            }
        }

        /// <summary>
        /// Ergebnis-Protokolle anzeigen
        /// </summary>
        /// <param name="aOrder"></param>
        public static void EbicsShowResults(EbicsOrder aOrder)
        {
            string errTxt = "";
            Log.Add("  EbicsShowResult: Start");
            if (aOrder.TechnicalReturnCode != null)
            {
                // The technical code is reported when it is not "000000" or when there is no
                // business code, so even "000000" is shown if it is the only feedback.
                if ((aOrder.TechnicalReturnCode.ReturnCode != "000000")
                    || (aOrder.BusinessReturnCode == null))
                {
                    Log.Add(aOrder.TechnicalReturnCode.ToString());
                    errTxt = aOrder.TechnicalReturnCode.ToString();
                }
            }

            if (aOrder.BusinessReturnCode != null)
            {
                Log.Add(aOrder.BusinessReturnCode.ToString());
                // When both texts are present they are joined by a line break.
                if (errTxt.Length > 0) errTxt += "\r\n";
                errTxt +=aOrder.BusinessReturnCode.ToString();
            }

            // A message box appears only when there is something to report.
            if (errTxt.Length > 0)
            {
                MessageBox.Show("Rückmeldung des Instituts:\r\n" + errTxt);
            }

            // The full transaction trace is logged only with extended logging.
            if (Global.ExtendedLog)
            {
                Log.Add( "-------Trace Order--------");
                Log.Add(aOrder.TransactionTraceText);
            }
        }

        /// <summary>
        /// Ergebnis-Rückmeldung auswerten
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="aOrder"></param>
        /// <param name="beleg"></param>
        /// <param name="gutschrift"></param>
        /// <returns></returns>
        public static bool EbicsResults(int ID, EbicsOrder aOrder, bool beleg, bool gutschrift)
        {
            int status;
            string Text;

            // Delegates to the full overload and discards the status and text it returns.
            return EbicsResults(ID, aOrder, out status, out Text, beleg, gutschrift);
        }

        /// <summary>
        /// Ergebnis-Rückmeldung auswerten
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="aOrder"></param>
        /// <param name="beleg"></param>
        /// <param name="gutschrift"></param>
        /// <returns></returns>
        public static bool EbicsResults(int ID, EbicsOrder aOrder, out int status, out string Text, bool beleg, bool gutschrift)
        {
            // Status starts at 3, which the log calls error; 4 is success, and the return value
            // below treats 4 and 2 as success.
            status = 3;
            Text = "";
            string eCode = "";

            if (aOrder.BusinessReturnCode != null)			// ******* Business-return-code? ReturnCode
            {
                Log.Add("Business-Return-Code: " + aOrder.BusinessReturnCode.ReturnCode);
                if (aOrder.BusinessReturnCode.OK)
                {
                    Log.Add( "Business-Return-Code OK: status = success");
                    status = 4;
                }
                else
                {
                    Log.Add( "Business-Return-Code NOT OK: status = error");
                    status = 3;
                }
                // The bank's own report text is preferred; without one, a text is looked up
                // through the code's symbolic name, with the flag true here and false for the
                // technical code below.
                if (aOrder.BusinessReturnCode.ReportText != null)      // ReportText
                {
                    Text = aOrder.BusinessReturnCode.ReportText;
                    Log.Add(" Business-ReportText = " + Text);
                }
                else
                {
                    // ansonsten eigenen Text herstellen
                    string CodeName = EbicsReturnCode.GetSymbolicName( aOrder.BusinessReturnCode.ReturnCode, true);
                    Log.Add(" SymbolicName = " + CodeName);
                    Text = EbicsReturnCode.GetReportText(CodeName, true);
                }
                // eCode holds the business code first; the technical code replaces it only on a
                // technical failure or when no business code was set. If no text was found and the
                // code is 090005, a fixed no-download-data text is used.
                eCode = aOrder.BusinessReturnCode.ReturnCode;
                // gibt es ggf. keine Daten
                if (Text.Length == 0)
                    if (aOrder.BusinessReturnCode.ReturnCode == "090005") Text = "Keine Download-Daten verfügbar";
            }

            if (aOrder.TechnicalReturnCode != null)				// **** Technical-Return-Code?
            {
                // The technical code can only change the status when the business code already set
                // it to 4; with no business code, or a failed one, the status stays 3 whatever the
                // technical result.
                if (status != 3)
                {
                    if (aOrder.TechnicalReturnCode.OK)
                    {
                        Log.Add( "Technical-Return-Code OK: status = success");
                        status = 4;
                    }
                    else
                    {
                        // Here status is always 4, so a technical code that is not OK but reports
                        // Success keeps success; any other technical result turns it to error and
                        // makes its code the reported one.
                        if (aOrder.TechnicalReturnCode.Success && (status == 4))
                        {
                            // nichts ändern
                            Log.Add( "Business-Return-Code Success: status nicht ändern");
                        }
                        else
                        {
                            Log.Add( "Business-Return-Code NOT OK: status = error");
                            status = 3;
                            eCode = aOrder.TechnicalReturnCode.ReturnCode;
                        }
                    }
                }
                // The technical text is appended to the business text without a separator.
                if (aOrder.TechnicalReturnCode.ReportText != null)		// ReportText
                {
                    Log.Add(" Technical-ReportText = " + aOrder.TechnicalReturnCode.ReportText);
                    Text += aOrder.TechnicalReturnCode.ReportText;
                }
                else
                {
                    // ansonsten eigenen Text herstellen
                    string CodeName = EbicsReturnCode.GetSymbolicName( aOrder.TechnicalReturnCode.ReturnCode, false);
                    Log.Add(" SymbolicName = " + CodeName);
                    Text += EbicsReturnCode.GetReportText(CodeName, false);
                }
                if (eCode == "") eCode = aOrder.TechnicalReturnCode.ReturnCode;
            }

            // The deciding code is appended in parentheses, so the no-data case reads "Keine
            // Download-Daten verfügbar (090005)".
            if (eCode != "") Text += " (" + eCode + ")";
            // In send simulation the outcome is forced to success with a fixed notice, after the
            // real codes were evaluated and logged.
            if (Global.SendSim)
            {
                Text = "SendSim - Auftrag als erfolgreich gekennzeichnet, aber nicht gesendet!!!";
                status = 4;
            }
            Log.ShowProgress("Rückmeldung: " + Text);

            // Auftragsstatus setzen
            if (ID != 0)
                {
                // Only reached for a non-zero ID; a failed update is logged but does not change
                // the return value.
                Log.Add("  Auftrags-Status setzen");
                if (!SetAuftragStatus(ID, status, Text, beleg, gutschrift))
                {
                    Log.Add(" SetAuftragsStatus= false");
                }
            }

            if (Global.ExtendedLog)
            {
                Log.Add( "-------Trace Order--------");
                Log.Add(aOrder.TransactionTraceText);
            }
            // The result depends only on the status, not on whether the order row could be
            // updated.
            if ((status == 4) || (status == 2))     // success oder PartlySuccess
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Ebics-Auswertung Kontoumsätze MT940/950
        /// </summary>
        /// <param name="mt"></param>
        public static void EbicsResultSTA(string mt, KontoDaten Konto, bool bAbrufZugang, bool SaveSaldo)
        {
            try
            {
                // When bAbrufZugang is set, neither the MT940 file copy nor the raw dump in the
                // log is made.
                if(!bAbrufZugang)
                {
                    if (BralaLia.GetFlag(BralaLia.mibelixFlags.EbicsSaveMt94X))          // wenn das gesetzt ist, wird das MT940 in die Datei geschrieben
                    {
                        EbicsWriteMT940(mt, Konto);
                    }
                }

                if (Global.ExtendedLog && !bAbrufZugang)
                {
                    Log.Add("______________");
                    Log.Add("MT940=" + mt);
                }

                Log.Add("  ParseFromMT940Ebics mt.length=" + mt.Length.ToString());
                Log.Add("  Parse für Konto " + Konto.KontoNummer + " Währung " + Konto.KontoWährung);
                // The parser gets the account number and currency along with the raw text.
                MibelixMT940 statement = new MibelixMT940(mt, Konto.KontoNummer, Konto.KontoWährung);
                Log.ShowProgress(statement.Count.ToString() + " Umsätze gefunden");
                if (statement.Count > 0)
                {
                    // Umsätze -> in Datenbank schreiben
                    if (Global.ExtendedLog)
                    {
                        // The per-item dump has its own catch, so a missing name or amount only
                        // ends the dump, not the import.
                        try
                        {
                            foreach (MibelixUmsatz ums in statement.Umsaetze)
                            {
                                Log.Add("Datum/Name/Betrag: " + ums.Buchungsdatum + " / " + ums.Name.GetFirst() + " / " + ums.Betrag.Wert);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Add("FEHLER: " + ex.ToString());
                        }
                    }

                    Log.ShowProgress("In Datenbank schreiben");
                    MibelixWriteToDB write = new MibelixWriteToDB();
                    // ParserCallback forwards the writer's progress texts to the progress display.
                    write.CallbackEvent += ParserCallback;
                    // SaveSaldo is passed through unchanged to the writer.
                    write.WriteEBICSToDatabase(Konto.KontoID,statement.Umsaetze, Global.DbConn, SaveSaldo);
                    Log.Add("Nach WriteToDatabase: Global.DbConn null = " + (Global.DbConn == null).ToString());
                    if (Global.ParserLog || Global.ExtendedLog)
                    {
                        Log.Add("----------- Parser-Log -----------");
                        Log.Add(Mibelix.Banco.Parser.Logger.Log);
                        Log.Add("--------- Ende Parser-Log --------");
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors end the import with a log entry only; unlike the statement path, no
                // message box is shown.
                Log.Add("FEHLER: " + ex.ToString());
            }
        }

        private static void ParserCallback(int Status, double percent, string text)
        {
            // Only the text is used; the status and percentage arguments are ignored.
            Log.ShowProgress(text);
        }

        /// <summary>
        /// CAMT Umsätze abrufen
        /// </summary>
        /// <param name="camtString"></param>
        public static void EbicsResultCamtUms(string camtString, KontoDaten Konto, bool SaveSaldo)
        {
            try
            {
                Log.ShowProgress("CAMT-Umsätze auswerten");
                Log.Add("CAMT-Parsen für Konto " + Konto.KontoID.ToString() + " IBAN = " + Konto.IBAN);

                Log.Add("  Parse für IBAN " + Konto.IBAN + " Währung " + Konto.KontoWährung);
                // Parsed against the account's IBAN and currency, while the C52 and C53 paths pass
                // only the IBAN.
                Mibelix.Banco.Parser.MibelixCAMT statement = new Mibelix.Banco.Parser.MibelixCAMT(camtString, Konto.IBAN, Konto.KontoWährung);
                int count = statement.Count;
                if (count == 0)
                {
                    Log.ShowProgress("Es wurden keine CAMT-Umsätze gefunden");
                }
                else
                {
                    Log.ShowProgress(count.ToString() + " Umsätze übernehmen");

                    // Umsätze -> in Datenbank schreiben
                    Log.ShowProgress("Umsätze in Datenbank schreiben");
                    Mibelix.Banco.Parser.MibelixWriteToDB wr = new Mibelix.Banco.Parser.MibelixWriteToDB();
                    wr.CallbackEvent += ParserCallback;
                    // Booked items go through the same MibelixWriteToDB writer as the MT940 path.
                    wr.WriteEBICSToDatabase(Konto.KontoID,statement.Umsaetze, Global.DbConn, SaveSaldo);
                }
                // The statement is closed whether or not items were found.
                statement.Close();

                if (Global.ExtendedLog || Global.ParserLog)
                {
                    Log.AddNewLine();
                    Log.Add("Parser-Protokoll:");
                    Log.Add(Mibelix.Banco.Parser.Logger.Log);
                }
            }
            catch (Exception ex)
            {
                Log.Add("EbicsResultCamtUms:Catch: " + ex.ToString());
            }
        }

        /// <summary>
        /// CAMT-Umsätze auswerten
        /// </summary>
        /// <param name="camtString"></param>
        public static void EbicsResultC52(string camtString, KontoDaten Konto)
        {
            try
            {
                Log.ShowProgress("Vorgemerkte CAMT-Umsätze C54 auswerten");
                Log.Add("CAMT-Parsen für Konto " + Konto.KontoID.ToString() + " IBAN = " + Konto.IBAN);

                MibelixCAMT statement = new MibelixCAMT(camtString, Konto.IBAN);
                int count = statement.Count;
                if (count == 0)
                {
                    Log.ShowProgress("Es wurden keine CAMT-Umsätze gefunden");
                }
                else
                {
                    Log.ShowProgress(count.ToString() + " vorgemerkte Umsätze übernehmen");

                    // Umsätze -> in Datenbank schreiben
                    Log.ShowProgress("Vorgemerkte Umsätze in Datenbank schreiben");
                    // Items from this path are stored as pending entries through
                    // WriteUngebuchteUms instead of through MibelixWriteToDB.
                    WriteUngebuchteUms(statement.Umsaetze, Konto);
                }
                statement.Close();

                if(Global.ExtendedLog || Global.ParserLog)
                {
                    Log.Add(Mibelix.Banco.Parser.Logger.Log);
                }
            }
            catch (Exception ex)
            {
                Log.Add("EbicsResultCamtUms:Catch: " + ex.ToString());
            }
        }

        /// <summary>
        /// CAMT-Umsätze auswerten
        /// </summary>
        /// <param name="bufCamt"></param>
        static void EbicsResultC53(EbicsDataBuffer bufCamt, KontoDaten Konto, bool SaveSaldo)
        {
            try
            {
                Log.ShowProgress("CAMT-Umsätze auswerten");
                // The block below compares the first four bytes with the ZIP local file header
                // signature; other data is not imported and only a short hex prefix is logged.
                Log.Add("Order-Data:" + bufCamt.ToHex().Substring(0, 40));

                // ist das ein PKZip?
                if (bufCamt[0] == 80 && bufCamt[1] == 75 && bufCamt[2] == 3 && bufCamt[3] == 4)
                {               
                    // Kompression
                    int komp = bufCamt[8] * 256 + bufCamt[9];
                    // The header fields come from fixed offsets of the ZIP local file header;
                    // sizes and lengths are assembled little-endian. For example, bytes 26 and 27
                    // of 12 and 0 give a name length of 12.
                    Log.Add("Komprimierung = " + komp.ToString());
                    // Dateigröße
                    int filelen = bufCamt[18] + bufCamt[19] * 256 + bufCamt[20] * 65536 + bufCamt[21] * 16777216;
                    Log.Add("FileLen = " + filelen.ToString());
                    // Dateigröße entpackt
                    int UncompressedSize = bufCamt[22] + bufCamt[23] * 256 + bufCamt[24] * 65536 + bufCamt[25] * 16777216;
                    Log.Add("Uncompressed Size = " + UncompressedSize.ToString());
                    // Dateiname-Länge
                    int fnl = bufCamt[26] + bufCamt[27] * 256;
                    Log.Add("FileNameLen = " + fnl.ToString());
                    // Länge extra Felder
                    int extraLen = bufCamt[28] + bufCamt[29] * 256;
                    Log.Add("ExtraLen = " + extraLen.ToString());
                    // Dateiname
                    byte[] fname = new byte[fnl];
                    Array.Copy(bufCamt.Bytes, 30, fname, 0, fnl);
                    Log.ShowProgress("Datei-Name: " + Encoding.Default.GetString(fname));
                    // Offset Dateianfang
                    int filestart = 30 + fnl + extraLen;
                    // The data would start after the 30-byte fixed header plus name and extra
                    // field, e.g. 30 + 12 + 0 = 42.
                    Log.Add("FileStart = " + filestart.ToString());

                    Log.ShowProgress("CAMT-Datensatz auswerten");
                    // Umsätze extrahieren und in DB schreiben
                    Log.Add("CAMT-Parsen für Konto " + Konto.KontoID.ToString() + " IBAN = " + Konto.IBAN);
                    // The parser receives the whole buffer converted to a string, header bytes
                    // included.
                    Mibelix.Banco.Parser.MibelixCAMT statement = new Mibelix.Banco.Parser.MibelixCAMT(bufCamt.ToString(), Konto.IBAN);
                    int count = statement.Count;
                    if (count == 0)
                    {
                        Log.ShowProgress("Es wurden keine CAMT-Umsätze gefunden");
                    }
                    else
                    {
                        Log.ShowProgress(count.ToString() + " Umsätze übernehmen");

                        // Umsätze -> in Datenbank schreiben
                        Log.ShowProgress("Umsätze in Datenbank schreiben");
                        Mibelix.Banco.Parser.MibelixWriteToDB wr = new Mibelix.Banco.Parser.MibelixWriteToDB();
                        wr.CallbackEvent += ParserCallback;
                        wr.WriteEBICSToDatabase(Konto.KontoID, statement.Umsaetze, Global.DbConn, SaveSaldo);
                    }
                    statement.Close();
                    if(Global.ExtendedLog || Global.ParserLog)
                    {
                        Log.Add(Mibelix.Banco.Parser.Logger.Log);
                    }
                }
                else
                {
                    Log.Add("Keine Zip-Datei: " + bufCamt.ToHex().Substring(0, 20));
                }
            }
            catch (Exception ex)
            {
                Log.Add("PayPalResultC53:Catch: " + ex.ToString());
            }
        }

        /// <summary>
        /// MT940-Datei zum Einlesen schreiben
        /// </summary>
        /// <param name="mt"></param>
        /// <param name="Konto"></param>
        private static void EbicsWriteMT940(string mt, KontoDaten Konto)
        {
            try
            {
           
                Log.Add("EBICS-MT940-Datei schreiben");
                string pfad = BralaLia.GetSetting(BralaLia.mibelixSettings.EbicsSaveMt94XPath);
                string format = BralaLia.GetSetting(BralaLia.mibelixSettings.EbicsSaveMt94XFormat);
                bool replace = BralaLia.GetFlag(BralaLia.mibelixFlags.EbicsSaveMt94XReplace);

                Log.Add( "  Pfad   =" + pfad);
                Log.Add( "  Format =" + format);
                Log.Add( "  Replace=" + replace.ToString());

                if (Directory.Exists(pfad))
                {
                    string datei = Konto.KontoNummer;
                    // Format "1" appends today's date and "2" date and time; any other value keeps
                    // only the account number. Format "1" thus gives "<Kontonummer>_<today>.sta".
                    switch (format)
                    {
                        case "1":
                            datei += "_" + MibelixProcs.TodayHbci();
                            break;
                        case "2":
                            datei += "_" + MibelixProcs.TodayHbci() + "_" + MibelixProcs.NowHbci();
                            break;
                    }
                    datei += ".sta";

                    Log.Add("  Datei =" + datei);
                    if (replace)
                    {
                        // With the replace flag, the intermediate balance tags :60M: and :62M: are
                        // rewritten as the final balance tags :60F: and :62F: of the MT940 format
                        // before writing.
                        mt = mt.Replace(":60M:", ":60F:");
                        mt = mt.Replace(":62M:", ":62F:");
                    }
                    // The file is opened for appending, so downloads that get the same file name
                    // accumulate in one file instead of replacing it.
                    using (StreamWriter fLog = new StreamWriter(Path.Combine(pfad, datei), true))
                    {
                        fLog.Write(mt);
                    }
                }
                else
                {
                    Log.Add("EBICS-Datei schreiben: Pfad existiert nicht");
                }
            }
            catch (Exception ex)
            {
                Log.Add("FEHLER: " + ex.ToString());
            }
        }

        /// <summary>
        /// Aktuelles Datum in Konto-Table schreiben
        /// </summary>
        /// <param name="KontoID"></param>
        /// <returns></returns>
        private static bool SaveUmsStandToKonto(int KontoID)
        {
            RecordSet rs = new RecordSet("SELECT * FROM Konten WHERE ID = " + KontoID.ToString(), Global.DbConn);
            // Returns false when the account does not exist; otherwise today's date is stamped
            // into UmsStand.
            if (rs.RecordCount == 0 || rs.EOF)
            {
                Log.Add("Konto nicht gefunden: " + KontoID.ToString());
                return false;
            }
            rs.SetValue("UmsStand", MibelixProcs.TodayHbci());
            rs.Update();
            return true;
        }

        /// <summary>
        /// Letzten ID finden
        /// </summary>
        /// <param name="sTable"></param>
        /// <returns></returns>
        public static int FindLastID(string sTable)
        {
            RecordSet rs = new RecordSet();
            // Returns the largest ID in the table; callers add one to get the next free ID.
            int ID = rs.GetMax("ID",sTable, Global.DbConn);
            rs = null;
            return ID;
        }

        /// <summary>
        /// MT942-Umsätze abrufen
        /// </summary>
        /// <param name="mt"></param>
        public static void EbicsResultVMK(string mt, KontoDaten Konto)
        {
            try
            {
                if (Global.ExtendedLog)
                {
                    Log.Add("______________");
                    Log.Add("MT942=" + mt);
                }

                Log.Add("  ParseFromMT942Ebics");
                string blz = Konto.BLZ_Konto;
                if (string.IsNullOrEmpty(blz))
                {
                    // CAMT
                    blz = Konto.BIC;
                }

                Log.ShowProgress("Vormerkposten auswerten und in Datenbank schreiben");
                // The MT942 text is parsed without account data; WriteUngebuchteUms filters the
                // items by account afterwards.
                Mibelix.Banco.Parser.MibelixMT942 st = new Mibelix.Banco.Parser.MibelixMT942(mt);

                Log.Add("MT942 Count = " + st.Umsaetze.Count.ToString());
                WriteUngebuchteUms(st.Umsaetze, Konto);

            }
            catch (Exception ex)
            {
                Log.Add("FEHLER: " + ex.ToString());
            }
        }

        /// <summary>
        /// Vorgemerkte Umsätze in Datenbank schreiben
        /// </summary>
        /// <param name="umsaetze"></param>
        /// <param name="Konto"></param>
        private static void WriteUngebuchteUms(List<Mibelix.Banco.Parser.MibelixUmsatz> umsaetze, KontoDaten Konto)
        {
            try
            {
                // alte Umsätze löschen
                Log.Add("WriteUngebuchteUms: Delete = " + BralaLia.Flag.EbicsVmkDeleteOld.ToString());
                Log.Add("WriteUngebuchteUms: Konto.KontoID = " + Konto.KontoID.ToString() + " / Nummer = " + Konto.KontoNummer);
                // With EbicsVmkDeleteOld, all earlier pending rows of Typ 1 for this account are
                // removed first, even if the new list turns out empty, so the table reflects only
                // the latest download.
                if (BralaLia.Flag.EbicsVmkDeleteOld)
                {
                    Global.DbConn.Execute("DELETE FROM OffeneUmsätze WHERE KontoID = " + Konto.KontoID.ToString() + " AND Typ = " + 1.ToString());
                }

                Log.Add("WriteUngebuchteUms: Count = " + umsaetze.Count.ToString());
                // Neue Umsätze eintragen
                if (umsaetze.Count > 0)
                {
                    Log.Add("WriteUngebuchteUms: New Recordset");
                    RecordSet rs = new RecordSet("SELECT * FROM OffeneUmsätze WHERE KontoID = " + Konto.KontoID.ToString(), Global.DbConn);
                    // The first ID is fetched once and then counted up locally for each added row.
                    int id = clsDb.GetNextID("OffeneUmsätze", Global.DbConn);
                    Log.Add("WriteUngebuchteUms: For each");
                    foreach (Mibelix.Banco.Parser.MibelixUmsatz ums in umsaetze)
                    {
                        // Items with an empty amount, or with an account number different from
                        // this account, are skipped.
                        if (ums.Betrag.Wert != "" && UngebuchtIsKonto(ums, Konto))
                        {
                            Log.Add("WriteUngebuchteUms: Add " + ums.Betrag.Wert + " / " + ums.VWZ.GetAll('\t'));
                            rs.AddNew();
                            rs.SetLong("ID", id);
                            id++;
                            rs.SetLong("Typ", 1);
                            rs.SetLong("Status", 0);
                            rs.SetLong("KontoID", Konto.KontoID);
                            rs.SetValue("KontoNummer", ums.GegenKonto.Nummer);
                            rs.SetValue("BLZ_Konto", ums.GegenKonto.BLZ);
                            rs.SetValue("Betrag", ums.Betrag.Wert);
                            rs.SetValue("Währung", ums.Betrag.Waehrung);
                            // Name and purpose lines are stored as single strings joined with
                            // tabs.
                            rs.SetValue("Name", ums.Name.GetAll('\t'));
                            rs.SetValue("VWZ", ums.VWZ.GetAll('\t'));
                            rs.SetValue("BuchungsDatum", ums.Buchungsdatum);
                            rs.SetValue("Wertstellungsdatum", ums.Wertstellungsdatum);
                        }
                    }
                    // Update is called once after all rows were added, and only when the list was
                    // not empty.
                    rs.Update();
                    rs.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Add("WriteUngebuchteUms: Exception: " + ex.ToString());
                MessageBox.Show("Fehler beim Schreiben der Vormerkposten: " + Environment.NewLine + ex.Message, "WriteUngebuchteUms");
            }
        }

        /// <summary>
        /// Prüfung, ob die Kontonummer aus dem Vormerk-Ums mit dem aktuellen Konto übereinstimmt (camt54)
        /// </summary>
        /// <param name="ums"></param>
        /// <param name="konto"></param>
        /// <returns></returns>
        private static bool UngebuchtIsKonto(MibelixUmsatz ums, KontoDaten konto)
        {
            // Items without their own account number cannot be checked and are accepted; otherwise
            // only an exact match with the account number counts.
            if (ums.Konto != null && ums.Konto.Nummer != null && ums.Konto.Nummer != "")
            {
                if (konto.KontoNummer == ums.Konto.Nummer)
                {
                    Log.Add("IsKonto: " + ums.Konto.Nummer);
                    return true;
                }
                else return false;
            }
            else return true;
        }

        /// <summary>
        /// Auftragsstatus setzen
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="status"></param>
        /// <param name="ErrText"></param>
        /// <param name="beleg"></param>
        /// <returns></returns>
        public static bool SetAuftragStatus(int ID, int status, string ErrText, bool beleg, bool gutschrift)
        {
            try
            {
                // Reset first, so Success is true only after this call records status 4 while
                // clsFreischalt.IsFreischalt is set.
                clsFreischalt.Success = false;

                Log.Add("  Auftrags-Status setzen: ID = " + ID.ToString() + " / Status = " + status.ToString());
                RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE ID = " + ID.ToString(), Global.DbConn);

                // A missing order row gives false without changing anything.
                if (rs.RecordCount == 0 || rs.EOF) 
                {
                    Log.Add("Auftrag nicht gefunden: " + ID.ToString());
                    return false;
                }

                rs.SetLong("Status", status);
                rs.SetValue("ErrText", ErrText);
                // On success the order gets Typ 1 and today's date and time; with beleg, Beleg
                // becomes 1 for a credit (gutschrift) and 3 for a direct debit.
                if (status == 4)
                {
                    // Typ, Datum / Uhrzeit setzen
                    rs.SetLong("Typ", 1);
                    rs.SetValue("Datum", MibelixProcs.TodayHbci());
                    rs.SetValue("Zeit", MibelixProcs.NowHbci());
                    if (beleg)
                    {
                        if (gutschrift)
                        {
                            // Gutschrift
                            Log.Add("Beleg-Flag setzen");
                            rs.SetLong("Beleg", 1);
                        }
                        else
                        {
                            // Lastschrift
                            Log.Add("Lastschrift: Beleg-Flag setzen");
                            rs.SetLong("Beleg", 3);
                        }
                    }

                    // Signatur
                    if (UserSave.SaveSend)
                    {
                        Log.Add(" SaveSend");
                        string Signatur;
                        string User;
                        string Bankname;
                        bool bLastUser = false;

                        // nur bei Zahlung
                        string Betrag = rs.GetValue("Betrag");
                        // Signature handling only applies to orders with an amount.
                        if (Betrag != "")
                        {
                            // bestehende Zeile holen
                            Signatur = rs.GetValue("Signatur");
                            Log.Add("Signatur = " + Signatur);
                            // The saved user and bank name are read from the existing Signatur;
                            // the bank name is then replaced by the current UserSave.Name, and
                            // bLastUser is set only when a previous user was stored.
                            Mibelix.Banco.Exe.clsUserSave.AuftrGetSavedUser(Signatur, out User, out Bankname);

                            // aktuellen User setzen
                            Bankname = UserSave.Name;

                            // ist es der letzte User?
                            if (!string.IsNullOrEmpty(User))
                            {
                                bLastUser = true;
                            }

                            // neue Zeile bauen
                            string newSig = Mibelix.Banco.Exe.clsUserSave.AuftrSetSavedUser(User, Bankname, bLastUser, UserSave.SaveSend);
                            Log.Add("Signatur neu = " + newSig);
                            rs.SetValue("Signatur", newSig);
                        }
                    }

                    //  Freischaltung
                    if (clsFreischalt.IsFreischalt)
                    {
                        clsFreischalt.Success = true;
                    }
                }
                else if (status==3)     // Fehler
                {
                    // Löschflag setzen
                    int flags = rs.GetLong("Flags") | 1;
                    // On error bit 0 of Flags is set and the other bits are kept, e.g. 6 becomes
                    // 7.
                    rs.SetLong("Flags", flags);
                }
                // Any other status only changes Status and ErrText.
                rs.Update();
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and shown in full, and the caller gets false.
                Log.Add("  SetAuftragStatus: Exception: " + ex.ToString());
                MessageBox.Show(ex.ToString(), "SetAuftragStatus");
                return false;
            }

        }

        /// <summary>
        /// Ebics-Protokolle auswerten
        /// </summary>
        /// <param name="protocolEntries"></param>
        /// <param name="orderData"></param>
        public static void ProtokollResult(EbicsProtocolEntries protocolEntries, EbicsDataBuffer orderData)
        {
            // Opens the protocol dialog modally; the call returns only after the user closes it.
            frmProtokollWpf wpf = new frmProtokollWpf(protocolEntries, orderData);
            wpf.ShowDialog();
        }
    }
}
