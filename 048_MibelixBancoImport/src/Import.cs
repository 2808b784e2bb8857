using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Sepa;
using System.Xml;
using System.Xml.Linq;


namespace Mibelix.Banco.Import
{
    /// <summary>
    /// Has only static members. The import state lives in the private fields at the end of the
    /// class and in Global, so one import runs at a time and each Parse call replaces the results
    /// of the one before.
    /// </summary>
    public static class Import
    {        
        /// <summary>
        /// When true, CheckCSV maps the columns from the header names through AllocateCSVFields,
        /// and GetCSVHeaderLine searches files of unknown layout for their header with
        /// FindHeaderPos. When false, neither step runs and gCSVFields keeps whatever mapping it
        /// already holds.
        /// </summary>
        public static bool mbAllocateFields { get; set; }

        /// <summary>
        /// Exposes bZuord. It becomes true when CheckCSV could not map the header to columns. In
        /// that case the Parse methods return true without reading any rows, so a caller must read
        /// this flag to tell that case apart from a real import.
        /// </summary>
        public static bool Zuordnung
        {
            get { return bZuord; }
            set { bZuord = value; }
        }

        /// <summary>
        /// Entry point for account rows. It resets gUms and the detected balance, passes the file
        /// to the parser that matches Global.gFormat and, in an interactive import whose columns
        /// were mapped, post-processes balances and DEM amounts. A format with no case here leaves
        /// the result false.
        /// </summary>
        public static bool ParseUms(string sFile)
        {
            // Line joining in ReadLine is switched on for every row import. IsMilesAndMore can
            // switch it off again for its layout while the header is detected.
            mbLF = true;
            mFile = sFile;
            bool bOk = false;
            // Cleared so that a balance found in an earlier file does not carry over. The header
            // recognizers and ReadSaldo fill it again when the file carries a balance.
            Global.mmSaldo = "";
            Global.gOptions.Saldo = true;
            // A fresh list, so each parser below starts empty even when it only appends.
            Global.gUms = new List<MibelixUmsatz>();
            switch (Global.gFormat)
            {
                case Global.eFormat.CSV:    
                    bOk = ParseUmsCSV(sFile);
                    break;
                case Global.eFormat.QIF:
                    bOk = ParseUmsQIF(sFile);
                    break;
                case Global.eFormat.OFX:
                    bOk = ParseUmsOFX(sFile);
                    break;
                case Global.eFormat.MT940:
                    bOk = ParseUmsMT940(sFile);
                    break;
                case Global.eFormat.CAMT:
                    bOk = ParseUmsCAMT(sFile);
                    break;
            }
            // gsResult collects a text trace of the whole run. The row count is appended whichever
            // format was parsed.
            Global.gsResult = Global.gsResult + Environment.NewLine +"ParseUms Count " + Global.gUms.Count.ToString();
            // An autoimport shows no dialogs and skips the balance and currency post-processing
            // below.
            if (!Global.IsAutoImport)
            {
                // bZuord true means the rows were never read. For every format a true result with
                // mapped columns comes only with at least one row in gUms, so CheckUmsSaldo can
                // safely read index 0.
                if (bOk && !bZuord && Global.gbShowMBGespImport)
                {
                    CheckUmsSaldo();
                    Global.gsResult = Global.gsResult + Environment.NewLine + "CheckUmsSaldo Count " + Global.gUms.Count.ToString();
                    string s = "";
                    // CheckUmsWaehrung converts DEM rows in place and reports whether it found
                    // any. The notice text built here is kept only in s.
                    if (CheckUmsWaehrung()) s = Environment.NewLine + Environment.NewLine + "DEM-Beträge wurden in EUR-Beträge umgerechnet.";
                    // Screenscraping imports write the count into the trace instead of the info
                    // text.
                    if (Global.gImport != Global.eImport.Screenscraping)
                    {
                        Global.sImportZahlInfo = "Es wurden " + Global.gUms.Count().ToString() + " Umsatzzeilen gefunden.";
                    }
                    else
                        Global.gsResult = Global.gsResult + Environment.NewLine + "Es wurden " + Global.gUms.Count().ToString() + " Umsatzzeilen gefunden";
                }
                else if (!bOk && (Global.gImport != Global.eImport.Screenscraping) && !Global.gbChangeGespImport)
                    MessageBox.Show("Es wurden keine Umsätze gefunden!", Global.gName, MessageBoxButton.OK,
                        MessageBoxImage.Exclamation);
            }

            return bOk;
        }

        /// <summary>
        /// Parses a CSV statement. GetCSVHeaderLine positions the reader right after the header and
        /// returns that line, CheckCSV detects the delimiter and maps the columns, and AddUmsaetze
        /// reads the rows. Returns true only when at least one row was kept, or when the mapping
        /// failed and bZuord is set.
        /// </summary>
        private static bool ParseUmsCSV(string sFile)
        {
            // Starts a new trace and replaces the text of any earlier run.
            Global.gsResult = "Ums parsen";
            // Restarts the running number that AddUmsatz assigns to LaufNr, so the first kept row
            // gets "0".
            iLfdNr = 0;
            using (StreamReader sr = GetStreamReader(sFile))
            {
                // GetStreamReader has already shown a message when it returns null.
                if (sr == null) return false;

                Global.gsResult = Global.gsResult + Environment.NewLine + "Header ermitteln";
                string sLine = GetCSVHeaderLine(sr);
                // Only the header text is changed. A column name holding the euro sign is
                // therefore compared with "EUR" in its place, while data rows keep the sign.
                sLine = sLine.Replace("€", "EUR");
                Global.gsResult = Global.gsResult + Environment.NewLine + "Header: " + sLine;
                // An empty header means the file ended before the header position that
                // GetCSVHeaderLine chose.
                if (sLine.Length < 1) return false;
                if (!CheckCSV(sLine, sr)) return false;
                // The columns could not be mapped, so no rows are read. Returning true leaves it
                // to the caller to check Zuordnung.
                if (bZuord) return true;
                Global.gUms = new List<MibelixUmsatz>();
                Global.gsResult = Global.gsResult + Environment.NewLine + "Umsätze lesen";

                // For files that no recognizer knew, AddUmsaetze starts at the first line of the
                // file. Any lines above the data, including the header itself, pass through
                // AddUmsatz and are kept only if they carry a valid booking date and an amount.
                if (mHeader)
                {
                    // StreamReader reads ahead of its stream into a buffer. If that buffer were
                    // not discarded, the next ReadLine would still return text from the old
                    // position after the seek.
                    sr.DiscardBufferedData();
                    sr.BaseStream.Seek(0, SeekOrigin.Begin);
                    sr.BaseStream.Position = 0;
                }
                AddUmsaetze(sr);
            }
            return Global.gUms.Count > 0;
        }
        
        /// <summary>
        /// Identifies the file layout from its first 15 lines and returns the header line. Each
        /// recognizer sets ipos to the 1-based number of the header line and may set mmSaldo and
        /// the layout flags. The first recognizer that matches wins, so their order matters. The
        /// reader is then rewound and ipos lines are read again, which leaves it positioned on the
        /// first data row.
        /// </summary>
        private static string GetCSVHeaderLine(StreamReader sr)
        {
            // Fifteen slots cover every line index the recognizers below look at. Lines past the
            // end of the file become "", so the index lookups cannot fail on short files.
            string[]        surr        = new string[15];
            int             ipos        = 0;
            // The layout flags are cleared for every file, and only the recognizers below set them
            // again.
            mHeader = false;
            mbCheckBetragType = false;
            mbMusterdepotImport = false;

            // The first lines also go into the trace, which helps diagnose files that were not
            // recognized.
            for (ipos = 0; ipos < 15; ipos++)
            {
                if (!sr.EndOfStream)
                {
                    surr[ipos] = sr.ReadLine();
                    Global.gsResult = Global.gsResult + Environment.NewLine + surr[ipos];
                }
                else
                    surr[ipos] = "";
            }

            // bIsAmex and Global.bIsBoA are only ever set to true by the recognizers, so they have
            // to be cleared here first.
            bIsAmex = false;
            Global.bIsBoA = false;
            // Default for recognizers that match without setting a position: the header is the
            // first line.
            ipos = 1;
            // The empty blocks only stop the chain. Each recognizer has already set ipos and its
            // state through the ref argument.
            if (IsVWBank(surr, ref ipos)) { }
            else if (IsAmex(surr, ref ipos)) { }
            else if (IsDKB(surr, ref ipos)) { }
            else if (IsBarclay(surr, ref ipos)) { }
            else if (IsMilesAndMore(surr, ref ipos))
            {
                // The second layout in IsMilesAndMore already reads the balance from its fourth
                // line. For the other layouts the balance is searched for in the rest of the file.
                if (string.IsNullOrEmpty(Global.mmSaldo))
                {
                    // Reads from where the 15-line scan stopped. The reader is rewound below, so
                    // the position lost here does not matter.
                    string sFile = sr.ReadToEnd();
                    // Splitting on '\r' leaves a leading '\n' on every row of a CRLF file, which
                    // Trim removes.
                    string[] rows = sFile.Split('\r');
                    
                    for (int i = 0; i < rows.Count(); i++)
                    {
                        string sLine = rows[i].Trim();
                        // Finds the first row that contains the label "Saldo:" followed by four
                        // semicolons.
                        if (sLine.IndexOf("Saldo:;;;;") > -1)
                        {
                            // ReadSaldo takes the field after the first ';', which is empty here.
                            // Example: "Saldo:;;;;1.234,56 EUR" gives "" from ReadSaldo. The
                            // fallback below then removes the label and every ';', leaving
                            // "1.234,56 EUR", and strips "EUR" and quotes to get "1.234,56".
                            ReadSaldo(sLine);
                            if (string.IsNullOrEmpty(Global.mmSaldo))
                            {
                                sLine = sLine.Replace("Saldo:", "");
                                sLine = sLine.Replace(";", "");
                                // All semicolons were removed above, so this split yields one
                                // element holding the whole remaining text.
                                string[] strarr = sLine.Split(';');
                                if (strarr.Length != 0) Global.mmSaldo = strarr[0].Replace("EUR", "").Replace("\"", "").Trim();
                            }
                            // Only the first balance row counts.
                            break;
                        }
                    }
                }

            }
            else if (IsBoA(surr, ref ipos))
            {
            }
            else if (surr[0].IndexOf("Kontonummer:;") > -1 && surr[4].IndexOf("Kontostand vom") > -1)
            {
                // Takes the value after the ":;" separator in the fifth line. Example: "Kontostand
                // vom X:;1.234,56 EUR" gives "1.234,56 EUR". Unlike ReadSaldo, this path does not
                // remove the currency text.
                int i = surr[4].IndexOf(":;");
                if(i>0)
                {
                    Global.mmSaldo = surr[4].Substring(i+2);
                }
                // The header is on the seventh line.
                ipos = 7;
            }
            // Audi VISA Card
            else if (surr[0].IndexOf("Kontoinhaber") > -1 && surr[2].IndexOf("Audi VISA Card") > -1)
                ipos = 7;
            // SWK
            else if (surr[1].IndexOf("Umsätze Girokonto") > -1 && surr[2].IndexOf("Neuer Kontostand") > -1)
                ipos = 5;
            // SWK Tagesgeldkonto
            else if (surr[2].IndexOf("Umsätze Tagesgeld PLUS-Konto") > -1)
                ipos = 6;
            // Sparda Münster Top-Zinskonto
            else if (surr[0].IndexOf("Umsätze Top-Zinskonto") > -1 && surr[2].IndexOf("Letzter Kontostand") > -1)
                ipos = 5;
            // Sparda VISA
            else if (surr[0].IndexOf("Umsatzanzeige vom") > -1)
                ipos = 7;
            // Sparda VISA/Girokonto
            else if (surr[0].IndexOf("Umsatzanzeige;Datei erstellt am") > -1)
                ipos = 14;
            // COMMERZBANK Girokonto und Mastercard
            else if (surr[0].IndexOf("Kontoumsätze netbank") > -1)
                ipos = 11;
            else if (surr[0].IndexOf("Kontoauszug bis") > -1)
                ipos = 12;
            // windata.csv
            else if (surr[0].IndexOf("windata Begünstigte (Inland)") > -1)
            {
                // The header is on the third line.
                ipos = 3;
            }
            // Musterdepot_0005.csv
            else if (surr[5].IndexOf("Stück/Nom.") > -1)
            {
                // The header is on the sixth line.
                ipos = 6;
                // Tells AddDepot to skip rows whose quantity column holds one of the total labels
                // it checks for.
                mbMusterdepotImport = true;
            }
            else
            {
                // Marks a file of generic layout. ParseUmsCSV then rewinds and reads the rows from
                // the very first line.
                mHeader = true;
                if (mbAllocateFields)
                {
                    // FindHeaderPos tests every line against the configured header names and
                    // returns the first line that maps, or 1.
                    ipos = FindHeaderPos(sr);
                } 
                else
                    ipos = 1;
                
            }
            sr.DiscardBufferedData();
            sr.BaseStream.Seek(0, SeekOrigin.Begin);
            sr.BaseStream.Position = 0;
            string slines;
            slines = "";
            for (int i = 0; i < ipos; i++)
                slines = sr.ReadLine() ?? "";
            if (Global.gImport == Global.eImport.Screenscraping)
                Global.gsLog = Global.gsLog + "Import Screenscraping CSV Header : " + slines + Environment.NewLine;
            return slines;
        }

        /// <summary>
        /// Recognizes the layout by "Kontoinhaber" in the first line, a balance label in the fourth
        /// line and "Zeitraum" in the fifth. Example: a fourth line "Saldo (EUR);1.234,56;" loses
        /// its label, then surrounding spaces and semicolons, and gives "1.234,56". The header is
        /// on the seventh line.
        /// </summary>
        private static bool IsVWBank(string[] sLine, ref int iHeader)
        {
            if (sLine[0].IndexOf("Kontoinhaber") < 0) return false;
            else if (sLine[4].IndexOf("Zeitraum") > -1 && sLine[3].IndexOf("Saldo (EUR)") > -1)
            {
                Global.mmSaldo = sLine[3].Replace("Saldo (EUR)", "").Trim().Trim(new[]{';'});
                iHeader = 7;
                Global.gsLog = Global.gsLog + "IsVWBank : TRUE : " + sLine[3] + " : " + sLine[4] + "\r\n";
                Global.gsLog = Global.gsLog + "Saldo ermittelt : " + Global.mmSaldo + "\r\n";
                return true;
            }
            else 
                return false;
        }

        /// <summary>
        /// Recognizes two header styles by phrases in the lowercased first line and sets bIsAmex.
        /// That flag changes how AllocateCSVFields maps the name, category and purpose columns.
        /// IndexOf &gt; 0 means a phrase found at position 0 does not count.
        /// </summary>
        private static bool IsAmex(string[] sLine, ref int iHeader)
        {
            string s = sLine[0].ToLower();
            if (s.IndexOf("erscheint auf ihrer abrechnung als") > 0)
            {
                iHeader = 1;
                bIsAmex = true;
                return true;
            }
            else if (s.IndexOf("umsatzkategorie") > 0 && s.IndexOf("unterkategorie") > 0 && s.IndexOf("punkte") > 0)
            {
                iHeader = 1;
                bIsAmex = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Several single-line headers get an explicit false. They fall through to the later
        /// recognizers and, if none of those matches, to generic header detection. Multi-line
        /// layouts are told apart by their first and third lines, and those that carry a balance
        /// pass the third line to ReadSaldo.
        /// </summary>
        private static bool IsDKB(string[] sLine, ref int iHeader)
        {
            string s = sLine[0].ToLower();
            if (s.IndexOf(";bezahlung karte") > 0)
            {
                return false;
            }
            // DKB_Visa_fullexport.csv
            else if (s.IndexOf("id;datum;date time") > -1)
            {
                return false;
            }
            // DKB_Visa.csv
            else if (s.IndexOf("id;datum;datum und uhrzeit") > -1)
            {
                return false;
            }
            // DKB.csv
            else if (s.IndexOf("1buchungsdatum;2buchungsdatum") > -1)
            {
                return false;
            }
            // DKB_Visa.csv Alter Export vor Format-Anderung
            else if (s.IndexOf("datum;karte;beschreibung;betrag") > -1)
            {
                return false;
            }
            else if (s.IndexOf("kreditkartentransaktionen") > -1)
            {
                return false;
            }
            else
            {
                // A card layout: the first line mentions "karte" but not "karteneinsatz". If none
                // of the three cases below applies, ipos keeps the caller's value of 1 and the
                // method still returns true.
                if (s.IndexOf("karte") > -1 && s.IndexOf("karteneinsatz") < 0)
                {
                    if (s.IndexOf("******") > -1) // DKB_Visa_2.csv
                    {
                        if (sLine[2].IndexOf("seit der letzten Abrechnung") > -1)
                            iHeader = 7;
                        // DKB_Visa.csv altes Format Excel
                        else if (sLine[2].IndexOf("Zeitraum") > -1)
                            iHeader = 7;
                        else
                            iHeader = 8;
                    }
                    // DKB_Visa.csv Neuer Export ab Nov 2016
                    else if (s.IndexOf("visa") > -1)
                    {
                        // The balance comes from the third line and the header is on the fifth.
                        ReadSaldo(sLine[2]);
                        iHeader = 5;
                    }
                    // DKB_Visa_neu.csv Neues Format seit Juni 2017
                    else if (s.IndexOf("miles & more") > -1)
                    {
                        ReadSaldo(sLine[2]);
                        iHeader = 5;
                    }
                }
                // DKB.csv Neues Format seit Juni 2017
                else if (sLine[0].IndexOf("Girokonto") > -1 && sLine[2].IndexOf("Kontostand vom ") > -1)
                {
                    // An account layout with a balance line. The balance is read from the third
                    // line and the header is on the fifth.
                    ReadSaldo(sLine[2]);
                    iHeader = 5;
                }
                else
                    return false;
                Global.gsLog = Global.gsLog + "IsDKB : TRUE : " + s + "\r\n";
                return true;
            }
        }

        /// <summary>
        /// Recognizes four layouts by fixed labels on fixed lines. Only the first layout sets
        /// mbCheckBetragType, which makes GetBetrag negate amounts whose type column reads
        /// "LASTSCHRIFT".
        /// </summary>
        private static bool IsBarclay(string[] sLine, ref int iHeader)
        {
            if (sLine[1].IndexOf("Transaktionsansicht") > -1 && sLine[3].IndexOf("Kontonummer") > -1 &&
                sLine[5].IndexOf("Kontoname") > -1 && sLine[6].IndexOf("Kontotyp") > -1)
            {
                mbCheckBetragType = true;
                iHeader = 13;
            }
            else if (sLine[0].IndexOf("Kontodetails anzeigen") > -1 && sLine[2].IndexOf("Produkt ID") > -1)
                iHeader = 11;
            else if (sLine[1].IndexOf("Kontodetails anzeigen") > -1 && sLine[3].IndexOf("Produkt ID") > -1)
                iHeader = 12;
            else if (sLine[0].IndexOf("Kontouebersicht") > -1 && sLine[1].IndexOf("Shortcode") > -1)
                iHeader = 6;
            else
                return false;
            Global.gsLog = Global.gsLog + "IsBarclay : TRUE : " + sLine[0] + " : " + sLine[1] + "\r\n";
            return true;

        }

        /// <summary>
        /// Recognizes three layouts. The first switches off line joining in ReadLine, so every
        /// physical line is read as one row. The second takes the balance from its fourth line, and
        /// the third only sets the header position.
        /// </summary>
        private static bool IsMilesAndMore(string[] sLine, ref int iHeader)
        {
            if (sLine[0].IndexOf("Kartennummer(n)") > -1 && sLine[1].IndexOf("Servicekartennummer(n)") > -1)
            {
                mbLF = false;
                iHeader = 4;
            }
            else if (sLine[0].IndexOf("Kreditkarte:") > -1 && sLine[2].IndexOf("Zeitraum:") > -1 &&
                     sLine[3].IndexOf("Saldo:") > -1 && sLine[4].IndexOf("Datum:") > -1)
            {
                // Example: "Saldo:;1.234,56 EUR;" loses its label, then the outer semicolons, and
                // gives "1.234,56 EUR"; the currency text stays.
                Global.mmSaldo = sLine[3].Replace("Saldo:", "").Trim().Trim(new[]{';'});
                iHeader = 7;
            }
            else if (sLine[0].IndexOf("Kreditkartentransaktionen") > -1 && sLine[1].IndexOf("Kreditkarte;Kundennummer") > -1)
            {
                iHeader = 6;
            }
            else
                return false;
            Global.gsLog = Global.gsLog + "IsMilesAndMore : TRUE : " + sLine[0] + " : " + sLine[1] + "\r\n";
            return true;
        }

        /// <summary>
        /// Recognizes comma-separated layouts by their column labels, and each one sets the shared
        /// Global.bIsBoA flag. When the fifth line carries an ending balance, the text from its
        /// first quote onward becomes mmSaldo.
        /// </summary>
        private static bool IsBoA(string[] sLine, ref int iHeader)
        {
            if (sLine[0].IndexOf("Description,,Summary Amt.") > -1)
            {
                Global.bIsBoA = true;
                iHeader = 7;
            }
            else if (sLine[6].IndexOf("Date,Description,Amount,Running Bal.") > -1)
            {
                Global.bIsBoA = true;
                iHeader = 7;
            }
            else if (sLine[0].IndexOf("Posted Date,Reference Number,Payee,Address,Amount") > -1)
            {
                Global.bIsBoA = true;
                iHeader = 1;
            }
            else
                return false;
            if (sLine[4].IndexOf("Ending balance as of") > -1)
            {
                int i = sLine[4].IndexOf("\"");
                if (i > 0)
                {
                    // Example: Ending balance as of X,"1,234.56" gives "1,234.56" once the quotes
                    // are removed; the comma inside is kept as written.
                    Global.mmSaldo = sLine[4].Substring(i).Replace("\"", "").Trim();
                }
            }

            Global.gsLog = Global.gsLog + "IsBoA : TRUE : " + sLine[0] + " : " + sLine[1] + "\r\n";
            return true;
        }

        /// <summary>
        /// Takes the second field of a balance line, tries three separator forms in turn, and
        /// strips "EUR" and quotes. Example: "Kontostand;1.234,56 EUR" gives "1.234,56" on the
        /// first attempt. When no attempt yields a second field, mmSaldo keeps its previous value.
        /// </summary>
        private static void ReadSaldo(string sLine)
        {
            Global.gsLog = Global.gsLog + "ReadSaldo: " + sLine + "\r\n";
            string[] strarr = sLine.Split(';');
            if(strarr.Length>1) Global.mmSaldo = strarr[1].Replace("EUR", "").Replace("\"", "").Trim();
            else
            {
                // Quoted comma-separated form. Example: "Kontostand","1.234,56 EUR" becomes
                // "Kontostand;1.234,56 EUR" and yields "1.234,56".
                string stmp = sLine.Replace("\",\"", ";");
                strarr = stmp.Split(';');
                if (strarr.Length > 1) Global.mmSaldo = strarr[1].Replace("EUR", "").Replace("\"", "").Trim();
                else
                {
                    // An unquoted label followed by empty columns. Example: Kontostand,,,"1.234,56
                    // EUR" becomes Kontostand,,;1.234,56 EUR" after the first replace. Removing
                    // every ",," then leaves Kontostand;1.234,56 EUR", which yields "1.234,56".
                    stmp = sLine.Replace(",\"", ";");
                    if (stmp.IndexOf(",,")>0)
                    {
                        int ipos = 1;
                        while (ipos > 0)
                        {
                            stmp = stmp.Replace(",,", "");
                            ipos = stmp.IndexOf(",,");
                        }
                        stmp = stmp.Replace("\",", "");
                    }
                    strarr = stmp.Split(';');
                    if (strarr.Length > 1) Global.mmSaldo = strarr[1].Replace("EUR", "").Replace("\"", "").Trim();
                }
            }
            Global.gsLog = Global.gsLog + "Saldo ermittelt: " + Global.mmSaldo + "\r\n";
        }

        /// <summary>
        /// Finds the first line that AllocateCSVFields can map and returns its 1-based line number.
        /// Returns 1 when no line maps or the header configuration cannot be loaded. Each attempt
        /// asks FindDelimiter for that line's delimiter and overwrites gCSVFields and
        /// gAnzahlCSVFields, so after a miss they hold the mapping of the last line tried.
        /// </summary>
        private static int FindHeaderPos(StreamReader sr)
        {
            int     ipos = 0;
            string  sline = "";
            string  strenn = "";

            sr.DiscardBufferedData();
            sr.BaseStream.Seek(0, SeekOrigin.Begin);
            sr.BaseStream.Position = 0;
            if (Global.LoadHeadersFromConfig())
            {
                while (!sr.EndOfStream)
                {
                    if (sline != "")
                    {
                        strenn = Global.FindDelimiter(sline);
                        if (AllocateCSVFields(sline, strenn))
                        {
                            return ipos++;
                        }
                    }
                    ipos++;
                    sline = sr.ReadLine();
                }
            }
            else
                return (1);
            return (1);
        }

        /// <summary>
        /// Parses a QIF file with AddUmsaetzeQIF. gKategorie is replaced as well, because a
        /// category block inside the file is read into it.
        /// </summary>
        private static bool ParseUmsQIF(string sFile)
        {
            using (StreamReader sr = GetStreamReader(sFile))
            {
                iLfdNr = 0;
                Global.gUms = new List<MibelixUmsatz>();
                Global.gKategorie = new List<MibelixKategorieDaten>();
                if (sr == null) return false;
                AddUmsaetzeQIF(sr);
            }           
            if (Global.gUms.Count() > 0)
            {
                // Only the first row's account ID is set here, from GetKontoID called with empty
                // bank and account arguments.
                Global.gUms[0].Konto.ID = Global.gfrmImport.k.GetKontoID("", "");
                Global.CheckQIFDates();
            }
            return Global.gUms.Count() > 0;
        }

        /// <summary>
        /// Sets Global.gTrennzeichen via FindDelimiter and, when allocation is active, maps the
        /// columns. Returns false only when the delimiter or the configuration is missing. A failed
        /// column mapping returns true with bZuord set, so every caller must check bZuord after a
        /// true result.
        /// </summary>
        private static bool CheckCSV(string sLine, StreamReader sr, bool Verbose = true)
        {
            // Cleared first, so a failed mapping from an earlier file does not carry over.
            bZuord          = false;
            // FindDelimiter returning a single space means no delimiter was found.
            string sTrenn   = Global.FindDelimiter(sLine);
            if (sTrenn == " ")
            {
                // Retries once with the following line. That line is consumed from the reader, and
                // the mapping below uses it as the header.
                sLine = sr.ReadLine();
                sTrenn = Global.FindDelimiter(sLine);
            }

            if (sTrenn == " ")
            {
                // Screenscraping imports also copy the first 15 lines of the file into the trace.
                // Errors while reading them are ignored.
                if (Global.gImport == Global.eImport.Screenscraping)
                    {
                        MessageBox.Show("CSV Import nicht möglich: Trennzeichen!", Global.gName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        Global.gsResult = Global.gsResult + Environment.NewLine + "Das Trennzeichen konnte nicht ermittelt werden";
                        try
                        {
                            sr.DiscardBufferedData();
                            sr.BaseStream.Seek(0, SeekOrigin.Begin);
                            sr.BaseStream.Position = 0;
                            for (int i = 0; i < 15; i++)
                                Global.gsResult = Global.gsResult + Environment.NewLine + sr.ReadLine();
                        }
                        catch
                        {

                        }
                    }
                else
                {
                    // ParseEmpfCSV passes false on its first attempt, so no dialog appears before
                    // it retries with header detection.
                    if (Verbose)
                    {
                        MessageBox.Show("Das Trennzeichen konnte nicht ermittelt werden!", Global.gName, MessageBoxButton.OK, MessageBoxImage.Exclamation);                        
                    }
                    Global.gsResult = Global.gsResult + Environment.NewLine + "Das Trennzeichen konnte nicht ermittelt werden";
                }                
                return false;
            }
            else
            {
                Global.gsResult = Global.gsResult + Environment.NewLine + "Trennzeichen <" + sTrenn + ">";
                if (mbAllocateFields )
                {
                    // The configuration supplies the header name lists that AllocateCSVFields
                    // compares against.
                    if (!Global.LoadHeadersFromConfig())
                    {
                        if (Global.gImport == Global.eImport.Screenscraping)
                            MessageBox.Show("CSV Import nicht möglich: Konfigurationsdatei!", Global.gName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        else
                            MessageBox.Show("Konnte CSV-Konfigurationsdatei nicht öffnen!", Global.gName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        Global.gsResult = Global.gsResult + Environment.NewLine + "Konnte CSV-Konfigurationsdatei nicht öffnen";
                        return false;
                    } 
                    if (!AllocateCSVFields(sLine, sTrenn))
                    {
                        // InsertField(true) is called on the import form, and bZuord is set so
                        // that the Parse methods stop before reading rows.
                        Global.gfrmImport.InsertField(true);
                        bZuord = true;
                        if (Global.gImport == Global.eImport.Screenscraping)
                        {
                            Global.gsLog = Global.gsLog + "CSV Import nicht möglich: Felder!\r\n" + sLine;
                            MessageBox.Show("CSV Import nicht möglich: Felder!", Global.gName, MessageBoxButton.OK,
                                MessageBoxImage.Exclamation);
                        }
                        else
                            MessageBox.Show("Konnte CSV-Felder nicht zuweisen!", Global.gName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        Global.gsResult = Global.gsResult + Environment.NewLine + "Konnte CSV-Felder nicht zuweisen";
                        return true;
                    }
                    
                    // After a successful mapping, the "Felder" page is removed from the import
                    // form and the profile option is cleared.
                    Global.gfrmImport.RemovePage("Felder");
                    Global.gOptions.Profil = false;
                    Global.gsResult = Global.gsResult + Environment.NewLine + "CSV-Felder zugewiesen";
                }
                return true;
            }
        }

        /// <summary>
        /// Maps header names to column indexes in Global.gCSVFields and reports whether the columns
        /// the current import type needs were found. The header is uppercased, stripped of quotes
        /// and split with SplittLine, and each name is looked up in the name lists from Global. The
        /// nested if/else chain decides which list wins when a name appears in several, and
        /// continue stops a name from also being taken as a purpose column. It may also look up or
        /// create the flag colour in the database.
        /// </summary>
        private static bool AllocateCSVFields(string sLine, string sTrenn)
        {
            bool    bAdd    = false;
            int     ipos    = 0;
            int     ivwz    = 0;
            
            // Reset so that only a flags column named "MARKER" turns marker mode on. In marker
            // mode AddUmsatz replaces every non-zero flag with gFlagMarker.
            Global.gbFlagMarker = false;    

            // The checks below treat a negative index as a column that was not found.
            Global.gCSVFields.Clear();
            // SplittLine with bAnzFields true counts the header fields into gAnzahlCSVFields.
            // ReadLine and the Add loops use that count as the expected number of fields per row.
            Global.gAnzahlCSVFields = 0;
            string[] sFields = SplittLine(sLine.ToUpper().Replace("\"", ""), true);
            for (ipos = 0; ipos < sFields.Count(); ipos++)
            {
                // SplittLine leaves unused slots null, so the first null marks the end of the
                // header.
                if (sFields[ipos] == null) break;
                sFields[ipos] = sFields[ipos].Trim();
                // check for BOM
                if (ipos < 1 && sFields.Count() > 0)
                {
                    if (sFields[ipos].Length > 0)
                    {
                        if (sFields[ipos][0] > 127)
                        {
                            string ss = "";
                            for (int i = 0; i < sFields[ipos].Length; i++)
                            {
                                if (sFields[ipos][i] <= 127)
                                    ss = ss + sFields[ipos][i].ToString();
                            }
                            sFields[ipos] = ss;
                        }
                    }
                }

                // Names are compared without ampersands.
                sFields[ipos] = sFields[ipos].Replace("&", "");

                if (string.IsNullOrEmpty(sFields[ipos])) { }
                else
                {
                    // The bank-code check stands on its own, so a name in that list can still be
                    // matched by the checks after it.
                    if (Global.sBLZ.Contains(sFields[ipos])) Global.gCSVFields.BLZ = ipos;
                    // The BIC check starts the else chain. A name matched here is not tested
                    // against any later list.
                    if (Global.sBIC.Contains(sFields[ipos])) Global.gCSVFields.BIC = ipos;
                    else
                    {
                        if (Global.sKtoNr.Contains(sFields[ipos])) Global.gCSVFields.Konto = ipos;
                        // The IBAN to debit/credit checks form one chain, so a name is taken by
                        // the first of these lists that contains it.
                        if (Global.sIBAN.Contains(sFields[ipos])) Global.gCSVFields.IBAN = ipos;
                        else if (Global.sBetrag.Contains(sFields[ipos])) Global.gCSVFields.Betrag = ipos;
                        else if (Global.sBetrag_Typ.Contains(sFields[ipos])) Global.gCSVFields.Betrag_Typ = ipos;
                        else if (Global.sHaben.Contains(sFields[ipos])) Global.gCSVFields.Haben = ipos;
                        else if (Global.sSoll.Contains(sFields[ipos])) Global.gCSVFields.Soll = ipos;
                        else if (Global.sSoll_Haben.Contains(sFields[ipos])) Global.gCSVFields.Soll_Haben = ipos;
                        else
                        {
                            // Only the first booking-date column counts. For row imports the name
                            // stops here. For Depot and Zahlung imports it may also be taken as a
                            // value date, plain date or later column below.
                            if (Global.sBuchDat.Contains(sFields[ipos]) && Global.gCSVFields.BuchDat < 0)
                            {
                                Global.gCSVFields.BuchDat = ipos;
                                if(Global.gImport != Global.eImport.Depot && Global.gImport != Global.eImport.Zahlung)
                                    continue;
                            }
                            if (Global.sWertDat.Contains(sFields[ipos])) Global.gCSVFields.WertDat = ipos;
                            else if (Global.sWaeh.Contains(sFields[ipos])) Global.gCSVFields.Waehrung = ipos;
                            else if (Global.sSaldoVor.Contains(sFields[ipos])) Global.gCSVFields.SaldoVor = ipos;
                            else
                            {
                                // A closing-balance name is recorded and the name is still checked
                                // further.
                                if (Global.sSaldoNach.Contains(sFields[ipos])) Global.gCSVFields.SaldoNach = ipos;
                                // Name columns: the first match is kept, because both branches
                                // test Name1 < 0. Depot imports also use it as the security name.
                                // Except for category imports and for "BESCHREIBUNG", which also
                                // becomes a purpose column, the name stops here.
                                if (Global.sName1.Contains(sFields[ipos]))
                                {
                                    if (!bIsAmex && Global.gCSVFields.Name1 < 0)
                                        Global.gCSVFields.Name1 = ipos;
                                    else if (Global.gCSVFields.Name1 < 0)
                                        Global.gCSVFields.Name1 = ipos;
                                    if (Global.gImport == Global.eImport.Depot)
                                        Global.gCSVFields.WpName = ipos;
                                    if (Global.gImport != Global.eImport.Kategorien && sFields[ipos] != "BESCHREIBUNG")
                                        continue;
                                }
                                if (Global.sName2.Contains(sFields[ipos])) Global.gCSVFields.Name2 = ipos;
                                else if (Global.sBuchText.Contains(sFields[ipos])) Global.gCSVFields.BuchText = ipos;
                                else
                                {
                                    // Category and subcategory columns are not mapped for layouts
                                    // recognized by IsAmex, so those names can still become
                                    // purpose columns.
                                    if (!bIsAmex)
                                    {
                                        if (Global.sKategorie.Contains(sFields[ipos]))
                                        {
                                            Global.gCSVFields.Kat = ipos;
                                            continue;
                                        }
                                        if (Global.sUnterKategorie.Contains(sFields[ipos]))
                                        {
                                            Global.gCSVFields.UnterKat = ipos;
                                            continue;
                                        }
                                    }
                                    // Names for category text, bank data, address and income type
                                    // are checked in this order, and the first match wins.
                                    if (Global.sKategorieName.Contains(sFields[ipos])) Global.gCSVFields.KatName = ipos;
                                    else if (Global.sBankName.Contains(sFields[ipos])) Global.gCSVFields.BankName = ipos;
                                    else if (Global.sBankOrt.Contains(sFields[ipos])) Global.gCSVFields.BankOrt = ipos;
                                    else if (Global.sStrasse.Contains(sFields[ipos])) Global.gCSVFields.Strasse = ipos;
                                    else if (Global.sOrt.Contains(sFields[ipos])) Global.gCSVFields.Ort = ipos;
                                    else if (Global.sTelefon.Contains(sFields[ipos])) Global.gCSVFields.Telefon = ipos;
                                    else if (Global.sEinnahmen.Contains(sFields[ipos])) Global.gCSVFields.Einnahmen = ipos;
                                    else
                                    {
                                        // A due-date name is recorded and still checked further.
                                        if (Global.sFaellig.Contains(sFields[ipos])) Global.gCSVFields.Faellig = ipos;
                                        // The plain date column stops here, except in Depot
                                        // imports, where the same name may also match a later list
                                        // such as the purchase or rate date.
                                        if (Global.sDatum.Contains(sFields[ipos]))
                                        {
                                            Global.gCSVFields.Datum = ipos;
                                            if(Global.gImport != Global.eImport.Depot)
                                                continue;
                                        }
                                        // The long chain below covers payment, split, cost centre,
                                        // security and status columns. A name is taken by the
                                        // first list that contains it.
                                        if (Global.sLfdNr.Contains(sFields[ipos])) Global.gCSVFields.LfdNr = ipos;
                                        else if (Global.sErstmal.Contains(sFields[ipos])) Global.gCSVFields.Erstmal = ipos;
                                        else if (Global.sLetztmal.Contains(sFields[ipos])) Global.gCSVFields.Letztmal = ipos;
                                        else if (Global.sTurnus.Contains(sFields[ipos])) Global.gCSVFields.Turnus = ipos;
                                        else if (Global.sTextSchl.Contains(sFields[ipos])) Global.gCSVFields.TextSchl = ipos;
                                        else if (Global.sGruppe.Contains(sFields[ipos])) Global.gCSVFields.Gruppe = ipos;
                                        else if (Global.sNotiz.Contains(sFields[ipos])) Global.gCSVFields.Notiz = ipos;
                                        else if (Global.sMandat.Contains(sFields[ipos])) Global.gCSVFields.Mandatsref = ipos;
                                        else if (Global.sSequenz.Contains(sFields[ipos])) Global.gCSVFields.Sequenz = ipos;
                                        else if (Global.sDateOfSig.Contains(sFields[ipos])) Global.gCSVFields.DtOfSgntr = ipos;
                                        else if (Global.sGID.Contains(sFields[ipos])) Global.gCSVFields.GID = ipos;
                                        else if (Global.sTyp.Contains(sFields[ipos])) Global.gCSVFields.Typ = ipos;
                                        else if (Global.sEndToEndID.Contains(sFields[ipos])) Global.gCSVFields.EndToEndID = ipos;
                                        else if (Global.sPrimanota.Contains(sFields[ipos])) Global.gCSVFields.Primanota = ipos;
                                        else if (Global.sFlags.Contains(sFields[ipos])) { Global.gCSVFields.Flags = ipos; Global.gbFlagMarker = sFields[ipos] == "MARKER" ; }
                                        else if (Global.sDatei.Contains(sFields[ipos])) Global.gCSVFields.Datei = ipos;

                                        else if (Global.sSplitName.Contains(sFields[ipos])) Global.gCSVFields.split_name = ipos;
                                        else if (Global.sSplitVWZ.Contains(sFields[ipos])) Global.gCSVFields.split_vwz = ipos;
                                        else if (Global.sSplitKat.Contains(sFields[ipos])) Global.gCSVFields.split_Kat = ipos;
                                        else if (Global.sSplitKost.Contains(sFields[ipos])) Global.gCSVFields.split_Kost = ipos;
                                        else if (Global.sSplitUnterKat.Contains(sFields[ipos])) Global.gCSVFields.split_UnterKat = ipos;
                                        else if (Global.sSplitBetrag.Contains(sFields[ipos])) Global.gCSVFields.split_Betrag = ipos;
                                        else if (Global.sBelegNr.Contains(sFields[ipos])) Global.gCSVFields.beleg_nr = ipos;
                                        else if (Global.sSSCKonto.Contains(sFields[ipos])) Global.gCSVFields.SSCKonto = ipos;
                                        else if (Global.sKostenstelle.Contains(sFields[ipos])) Global.gCSVFields.Kostenstelle = ipos;
                                        else if (Global.sWPName.Contains(sFields[ipos])) Global.gCSVFields.WpName = ipos;
                                        else if (Global.sWKN.Contains(sFields[ipos])) Global.gCSVFields.WKN = ipos;
                                        else if (Global.sISIN.Contains(sFields[ipos])) Global.gCSVFields.ISIN = ipos;
                                        else if (Global.sAnzahl.Contains(sFields[ipos])) Global.gCSVFields.Anzahl = ipos;
                                        else if (Global.sKaufDatum.Contains(sFields[ipos])) Global.gCSVFields.KaufDatum = ipos;
                                        else if (Global.sEinheit.Contains(sFields[ipos])) Global.gCSVFields.Einheit = ipos;
                                        else if (Global.sKaufPreis.Contains(sFields[ipos])) Global.gCSVFields.KaufPreis = ipos;
                                        else if (Global.sKursDatum.Contains(sFields[ipos])) Global.gCSVFields.KursDatum = ipos;
                                        else if (Global.sKursZeit.Contains(sFields[ipos])) Global.gCSVFields.KursZeit = ipos;
                                        else if (Global.sKursDatumZeit.Contains(sFields[ipos])) Global.gCSVFields.KursDatumZeit = ipos;
                                        else if (Global.sKursPreis.Contains(sFields[ipos])) Global.gCSVFields.KursPreis = ipos;
                                        else if (Global.sBoerse.Contains(sFields[ipos])) Global.gCSVFields.Boerse = ipos;
                                        else if (Global.sArt.Contains(sFields[ipos])) Global.gCSVFields.Art = ipos;
                                        else if (Global.sSaldo.Contains(sFields[ipos])) Global.gCSVFields.Saldo = ipos;

                                        else if (Global.sStatus.Contains(sFields[ipos])) Global.gCSVFields.Status = ipos;

                                        else if (bIsAmex)
                                        {
                                            // For layouts recognized by IsAmex, only names listed
                                            // in sVWZ become purpose columns.
                                            if (Global.sVWZ.Contains(sFields[ipos]))
                                                Global.gCSVFields.VWZIndex[ivwz++] = ipos;
                                        }
                                        else if (  (Regex.IsMatch(sFields[ipos], "VWZ*") && !Regex.IsMatch(sFields[ipos], "SEPA-VWZ*"))
                                                || Regex.IsMatch(sFields[ipos], "VERWEND*")
                                                || Regex.IsMatch(sFields[ipos], "ZWECK*")
                                                || Regex.IsMatch(sFields[ipos], "BESCHREIBUNG*")
                                                || Regex.IsMatch(sFields[ipos], "UMSATZTEXT*")
                                                || Regex.IsMatch(sFields[ipos], "KUNDENNUMMER*")
                                                || Regex.IsMatch(sFields[ipos], "REFERENZNUMMER*"))
                                        {
                                            // The patterns are unanchored, and * repeats only the
                                            // character before it. So "VWZ*" matches any name
                                            // containing "VW" that does not contain "SEPA-VW", and
                                            // "ZWECK*" matches any name containing "ZWEC". Matches
                                            // fill VWZIndex in header order until it is full.
                                            if(ivwz < Global.gCSVFields.VWZIndex.Length)
                                                Global.gCSVFields.VWZIndex[ivwz++] = ipos;
                                        }
                                        else
                                        {
                                            // Names that no pattern caught still count as purpose
                                            // columns when they are listed in sVWZ.
                                            if (Global.sVWZ.Contains(sFields[ipos]))
                                                Global.gCSVFields.VWZIndex[ivwz++] = ipos;
                                        } 
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Without an amount column, the debit/credit column index is used as the amount
            // column.
            if (Global.gCSVFields.Betrag < 0 && Global.gCSVFields.Soll_Haben > -1)
                Global.gCSVFields.Betrag = Global.gCSVFields.Soll_Haben;

            // Requirements per import type. Rows need an amount source and a date. Recipients need
            // a name and an account number. Mandates need a name with account and bank data, or a
            // mandate reference. Payments need an account or IBAN. Categories need an income or
            // category column. Open items need a name and an amount. Holdings need a security
            // name, WKN or ISIN. A gImport value of 0 is treated the same as Screenscraping.
            if (Global.gImport == 0 || Global.gImport == Global.eImport.Screenscraping)
            {
                if ((Global.gCSVFields.Betrag > -1 || Global.gCSVFields.Haben > -1 || Global.gCSVFields.Soll > -1 ||
                     Global.gCSVFields.Soll_Haben > -1) && (Global.gCSVFields.BuchDat > -1 || Global.gCSVFields.WertDat > -1))
                    bAdd = true;
            }
            else if (Global.gImport == Global.eImport.Empfänger)
            {
                if (Global.gCSVFields.Name1 > -1 && Global.gCSVFields.Konto > -1) bAdd = true;
            }
            else if (Global.gImport == Global.eImport.Mandat)
            {
                if (Global.gCSVFields.Name1 > -1 &&
                    ((Global.gCSVFields.Konto > -1 || Global.gCSVFields.IBAN > -1) && (Global.gCSVFields.BLZ > -1 || Global.gCSVFields.BIC > -1) || Global.gCSVFields.Mandatsref > -1))
                    bAdd = true;
            }
            else if (Global.gImport == Global.eImport.Zahlung)
            {
                if (Global.gCSVFields.Konto > -1 || Global.gCSVFields.IBAN > -1 )
                    bAdd = true;
            }
            else if (Global.gImport == Global.eImport.Kategorien)
            {
                if (Global.gCSVFields.Einnahmen > -1 || Global.gCSVFields.Kat > -1)
                    bAdd = true;
            }
            else if (Global.gImport == Global.eImport.OPOS)
            {
                if (Global.gCSVFields.Name1 > -1 && Global.gCSVFields.Betrag > -1)
                    bAdd = true;
            }
            else if (Global.gImport == Global.eImport.Depot)
            {
                if (Global.gCSVFields.WpName > -1 || Global.gCSVFields.WKN > -1 || Global.gCSVFields.ISIN > -1)
                    bAdd = true;
            }
            else if (Global.gImport == Global.eImport.DepotUms)
            {
                // DepotUms fills gaps before the same identifier test as Depot: the booking text
                // is used as the type, the booking date as the rate date and the name as the
                // security name.
                if(Global.gCSVFields.Art < 0 && Global.gCSVFields.BuchText > -1)
                    Global.gCSVFields.Art = Global.gCSVFields.BuchText;
                if (Global.gCSVFields.KursDatum < 0 && Global.gCSVFields.BuchDat > -1)
                    Global.gCSVFields.KursDatum = Global.gCSVFields.BuchDat;
                if (Global.gCSVFields.WpName < 0 && Global.gCSVFields.Name1 > -1)
                    Global.gCSVFields.WpName = Global.gCSVFields.Name1;
                if (Global.gCSVFields.WpName > -1 || Global.gCSVFields.WKN > -1 || Global.gCSVFields.ISIN > -1)
                    bAdd = true;
            }
            // Runs when gbFlagMarker equals bAdd, which is true both for a mapped header with a
            // marker column and for a failed mapping without one. The first colour row named like
            // "grün…" or with the colour value given here supplies gFlagMarker from its Ref.
            if(Global.gbFlagMarker == bAdd && Global.gDB != null)
            {
                using (RecordSet rs = new RecordSet("Select * from Farben where Name like 'grün%' or Farbe = 2413604", Global.gDB))
                {
                    rs.MoveFirst();
                    if (!rs.EOF)
                    {
                        Global.gFlagMarker = rs.GetLong("Ref");
                    } else
                    {
                        // When no such row exists, one named "Erledigt" is inserted. GetMax plus
                        // one gives the next free number, so a highest ID of 12 yields 13; Ref is
                        // derived the same way and becomes gFlagMarker.
                        int iid = Global.gDB.GetMax("ID", "Farben") + 1;
                        int iref = Global.gDB.GetMax("Ref", "Farben") + 1;
                        rs.AddNew();
                        rs.SetLong("ID", iid);
                        rs.SetLong("Nr", 0);
                        rs.SetLong("Parent", 0);
                        rs.SetLong("Typ", 1);
                        rs.SetLong("Ref", iref);
                        rs.SetValue("Name", "Erledigt");
                        rs.SetLong("Farbe", 2413604);
                        rs.Update();
                        Global.gFlagMarker = iref;
                    }
                }
            }
            return bAdd;
        }
        
        public static void ResetUnallocatedFields()
        {
            
        } 

        /// <summary>
        /// Reads the data rows into gUms and returns how many it holds. Plain rows go through
        /// AddUmsatz. Rows between the UMS_SPLIT_START and UMS_SPLIT_END marker lines become splits
        /// of the last row through AddZusatz. When a split-amount column is mapped, rows with a
        /// split amount are grouped by their LfdNr column into one row with AddStarmoneyZusatz
        /// splits. Outside screenscraping, every row gets the account returned by the import form's
        /// GetKontoID.
        /// </summary>
        private static int AddUmsaetze(StreamReader sr)
        {
            // lade Datei und schreibe Daten in Global.gUms

            Global.gUms.Clear();
            bool bAddMulti = false;
            bool bAddedMulti = false;
            int iCount = 0;
            // An empty reader returns 0 before the progress window is opened.
            if (sr.EndOfStream) return 0;

            string sUms                 = sr.ReadLine();
            // Sized from the header count. SplittLine replaces it with its own 170-slot array on
            // every row.
            string[] sFields            = new string[Global.gAnzahlCSVFields];
            MibelixKonto cls_eigeneKonten   = new MibelixKonto();
            double dLength              = 0;
            double dRead                = 0;
            int ipos                    = 0;
            if (!(Global.gImport == Global.eImport.Screenscraping))
            {
                // One account is resolved for the whole file, and its number and bank code are
                // copied from Global.gKonten.
                ipos                                            = Global.gfrmImport.k.GetKontoID("", "");
            
                cls_eigeneKonten.ID                             = ipos;
                cls_eigeneKonten.Nummer                         = Global.gKonten.ItemByID(ipos).KontoNummer;
                cls_eigeneKonten.BLZ                            = Global.gKonten.ItemByID(ipos).BLZ_Konto;
                // The category recordset stays open in Global.grsKat for the whole loop and is
                // updated at the end.
                Global.grsKat                                   = new RecordSet("Select * from Kategorien", Global.gDB);
            }
            else
                Global.gsLog += "Parse Screenscraping Ums\r\n";
            // The file length is counted in bytes and the read length in characters without line
            // ends, so the progress percentage is an estimate.
            dLength                                             = sr.BaseStream.Length;
            dRead                                               = 0;
            Global.NewProgress("Lese Umsätze", "", true);
            // Leading empty lines are skipped. ReadLine here also joins rows that were broken
            // across lines.
            while (sUms == "")
            {
                if (sr.EndOfStream)
                {
                    break;
                }
                else
                    sUms = ReadLine(sr);
            }
            Global.gsResult = Global.gsResult + Environment.NewLine + "Zeile: " + sUms;
            // Continues while the current line is non-empty or more lines remain, so blank lines
            // inside the file are passed over and do not end the loop.
            while (sUms!= "" || !sr.EndOfStream)
            {
                if (sUms != "")
                {
                    Global.gsLog = Global.gsLog + "Add Screenscraping Ums: " + sUms + "\r\n";
                    dRead += sUms.Length;

                    // The marker lines only switch split mode. After START, the following rows
                    // become splits of the last row; END stops that.
                    if (sUms == Global.UMS_SPLIT_START || sUms == Global.UMS_SPLIT_END)
                    {
                        bAddMulti = (sUms == Global.UMS_SPLIT_START);
                    }
                    else
                    {
                        sFields = SplittLine(sUms);
                        // A row with fewer than three fields is skipped without being counted.
                        if (sFields[2] == null)
                        {
                            sUms = sr.EndOfStream ? "" : ReadLine(sr);
                            continue;
                        }
                        
                        // Split-export handling: a non-empty split amount means the row belongs to
                        // a split group.
                        if (Global.gCSVFields.split_Betrag > -1 && sFields.Length >= Global.gCSVFields.split_Betrag)
                        {
                            if (sFields[Global.gCSVFields.split_Betrag].Trim() != "")
                            {
                                // The first row of a group creates the main row and its first
                                // split from the same fields. AddUmsatz with bLfdNr true records
                                // the row's LfdNr in mLaufNr.
                                if (!bAddMulti)
                                {
                                    bAddMulti = true;
                                    AddUmsatz(sFields, cls_eigeneKonten, true);
                                    AddStarmoneyZusatz(sFields, cls_eigeneKonten);
                                }
                                else
                                {
                                    // 2012-09-29 DKB beginnt Finanzstatus-Umsätze mit dem Betrag des nächsten Zusatzes
                                    if (mLaufNr != sFields[Global.gCSVFields.LfdNr].Trim()) AddUmsatz(sFields, cls_eigeneKonten, true); 
                                    // Every further row of the group adds a split to the last row
                                    // in gUms. The line above first adds a new main row when the
                                    // LfdNr has changed.
                                    AddStarmoneyZusatz(sFields, cls_eigeneKonten);
                                }
                                // Stays true until a row with an empty split amount ends the
                                // group, so the rows of a group skip the plain handling below.
                                bAddedMulti = true;
                            }
                            else
                            {
                                // An empty split amount closes the group and clears the remembered
                                // LfdNr. The row itself is then handled as a plain row below.
                                bAddMulti = false;
                                mLaufNr = "";
                                bAddedMulti = false;
                            }
                        }
                        if (bAddedMulti) {}
                        else
                        {
                            // Outside split mode the row is added as a new row; inside split mode
                            // it becomes a split of the last row.
                            if (!bAddMulti)
                            {
                                if (AddUmsatz(sFields, cls_eigeneKonten))
                                    iCount++;
                            }
                            else
                                AddZusatz(sFields, cls_eigeneKonten);
                            // Progress is refreshed whenever the count is a multiple of 10,
                            // including on rows that did not change the count.
                            if (iCount % 10 == 0) Global.gfrmImport.SetProgress(dRead * 100 / dLength, iCount.ToString() + " Umsätze gelesen");
                        }
                    }
                }              
                sUms = sr.EndOfStream ? "" : ReadLine(sr);
            }
            Global.CloseProgress();
            // Writes back the category recordset opened at the start.
            if(!(Global.gImport == Global.eImport.Screenscraping))
                Global.grsKat.Update();

            return Global.gUms.Count();
        }

        /// <summary>
        /// Returns the next physical line. When mbLF is on, it keeps appending following lines
        /// until the row looks complete, without any separator between the joined parts. Any
        /// exception, such as one from a null line at the end of the file or an empty delimiter, is
        /// swallowed and the text read so far is returned.
        /// </summary>
        private static string ReadLine(StreamReader sr)
        {
            string sLine = sr.ReadLine();
            if (!mbLF) return sLine;
            try
            {
                // Counts the delimiters in the row. A complete row has gAnzahlCSVFields - 1 of
                // them.
                int iCountDelim = sLine.Count(x => x == Global.gTrennzeichen[0]);
                bool bReadAgain = iCountDelim < Global.gAnzahlCSVFields -1;
                int i = 0;
                // Comma files: a quoted field may contain line breaks, so lines are joined while
                // the number of '"' is odd. Example: 1,"Text (one quote) followed by more",5 gives
                // 1,"Textmore",5, which has two quotes.
                if(Global.gTrennzeichen == ",")
                {
                    // BoA-Umsätze oder Asgard-Bank WpUms ist nicht immer im Anführungszeichen
                    char c = '"';
                    int iCountAnfz = sLine.Count(f => f == c);
                    while(iCountAnfz % 2 != 0)
                    {
                        string sNext = sr.ReadLine();
                        if (sNext == null)
                            break;
                        sLine += sNext;
                        iCountAnfz = sLine.Count(f => f == c);
                    }
                }
                else
                {
                    // Other delimiters: lines are joined while the row has fewer than
                    // gAnzahlCSVFields - 1 delimiters, and quotes are turned into spaces. Example:
                    // with five fields, "a;b;c" (two delimiters) plus ";d;e" gives "a;b;c;d;e"
                    // with four.
                    while (bReadAgain)
                    {
                        sLine = sLine.Replace('"', ' ');
                        string sr1 = sr.ReadLine();
                        if (sr1 == null)
                            break;
                        sLine += sr1.Replace('"', ' ');
                        iCountDelim = sLine.Count(x => x == Global.gTrennzeichen[0]);
                        bReadAgain = iCountDelim < Global.gAnzahlCSVFields - 1;
                        i++;
                        // Caps the number of appended lines at gAnzahlCSVFields + 1.
                        if (i>Global.gAnzahlCSVFields)
                            break;
                    }
                }
                
            } catch { }
            return sLine;
        }

        /// <summary>
        /// Reads QIF records line by line. The first character of a line says what it holds, and
        /// '^' ends a record. A record is added only when one of its lines set bOk and it has both
        /// a booking date and an amount; its LaufNr comes from iLfdNr. A "!Type:Cat" header hands
        /// the reader to AddQIFKat.
        /// </summary>
        private static int AddUmsaetzeQIF(StreamReader sr)
        {           
            int iCount          = 0;
            bool bOk = false;
            string strLine      = sr.ReadLine();
            string sKontoName	= "";
            Global.gUms.Clear();
            MibelixUmsatz cUms		= new MibelixUmsatz();
            MibelixUmsatzSplit cUmsSplit = new MibelixUmsatzSplit();
            Global.grsKat       = new RecordSet("Select * from Kategorien", Global.gDB);
            double dLength      = sr.BaseStream.Length;
            double dRead        = 0;
            Global.NewProgress("Lese Umsätze", "", true);
            while (!sr.EndOfStream)
            {
                dRead += strLine.Length;
                if (strLine.Length > 0)
                {
                    switch (strLine[0])
                    {
                        case '!':
                            // AddQIFKat consumes the whole category block, including the section
                            // header that ends it.
                            if (strLine.ToUpper() == "!TYPE:CAT") AddQIFKat(sr);
                            break;
                        case 'D':
                            // The D line sets both the booking date and the value date.
                            cUms.Buchungsdatum = Global.ConvQIFDate2HBCI(strLine.Substring(1));
                            cUms.Wertstellungsdatum = cUms.Buchungsdatum;
                            break;
                        case 'T':
                            cUms.Betrag.Wert = Global.ConvQIFBetrag2HBCI(strLine.Substring(1));
                            bOk = true;
                            break;
                        case 'P':
                            // P adds a payee name, M a purpose line and N the reference, and each
                            // A line is appended to Notiz.
                            cUms.Name.Add(strLine.Substring(1));
                            bOk = true;
                            break;
                        case 'M':
                            cUms.VWZ.Add(strLine.Substring(1));
                            bOk = true;
                            break;
                        case 'N':
                            cUms.Bezugsreferenz = strLine.Substring(1);
                            bOk = true;
                            break;
                        case 'A':
                            cUms.Notiz = cUms.Notiz + strLine.Substring(1);
                            bOk = true;
                            break;
                        case 'L':
                            // L: text in brackets names an account; any other text is a category.
                            if (strLine.Length > 1)
                            {
                                if (strLine[1] == '[')
                                {
                                    // Gegenkonto
                                    if (cUms.Name.GetFirst() == "Opening Balance")
                                    {
                                        // In an "Opening Balance" record, the amount becomes the
                                        // starting balance.
                                        cUms.AnfangsSaldo.Wert = cUms.Betrag.Wert;
                                    }
                                    else
                                    {
                                        // Kategorie -2 goes together with a counter-account
                                        // instead of a category.
                                        cUms.Kategorie = -2;
                                        // Strips "L[" and "]". Example: "L[Savings]" has 10
                                        // characters, and Substring(2, 7) gives "Savings".
                                        sKontoName = strLine.Substring(2, strLine.Length - 3);
                                        // GetKontoIDFromName yields 0 when no account has that
                                        // name.
                                        cUms.GegenKonto.ID = GetKontoIDFromName (sKontoName);
                                    }
                                }
                                else
                                {
                                    cUms.KategorieString = strLine.Substring(1);
                                    // GetKatID gets the amount read so far for this record. If the
                                    // T line comes after the L line, that amount is still empty.
                                    cUms.Kategorie = Global.GetKatID(cUms.KategorieString, cUms.Betrag.Wert, false);
                                }
                                bOk = true;
                            }
                            break;
                        case 'S':
                            // subkat 
                            cUmsSplit.KatName = strLine.Substring(1);
                            // GetKatID gets the current split's amount. The '$' line that follows
                            // sets that amount afterwards.
                            cUmsSplit.KatID = Global.GetKatID(cUmsSplit.KatName, cUmsSplit.Betrag.Wert, true);
                            bOk = true;
                            break;
                        case 'E':
                            cUmsSplit.VWZ.Add(strLine.Substring(1));
                            bOk = true;
                            break;
                        case '$':
                            cUmsSplit.Betrag.Wert = Global.ConvQIFBetrag2HBCI(strLine.Substring(1));
                            // A split is kept only when its amount is non-zero and differs from
                            // the record's total. A split equal to the total is not stored. After
                            // a kept split, a new empty split is started for the next S, E and $
                            // lines.
                            if (cUmsSplit.Betrag.Wert != cUms.Betrag.Wert && MibelixProcs.BetragWert(cUmsSplit.Betrag.Wert) != 0)
                            {
                                cUms.Add(cUmsSplit);
                                cUmsSplit = new MibelixUmsatzSplit();
                            }
                            else
                                bOk = true;
                            break;
                        case '^':
                            // Ends the record. A record without valid content is discarded, and a
                            // new record is started either way.
                            if (bOk && cUms.Buchungsdatum != null && cUms.Betrag.Wert != null && cUms.Buchungsdatum != "" && cUms.Betrag.Wert != "")
                            {
                                cUms.LaufNr = iLfdNr++.ToString();
                                Global.gUms.Add(cUms);
                                iCount++;
                                bOk = false;
                            }
                            cUms = new MibelixUmsatz();
                            break;
                    }
                }
                // A failing progress update ends the import early and keeps the rows read so far.
                try
                {
                    if (iCount % 10 == 0) Global.gfrmImport.SetProgress(dRead * 100 / dLength,iCount.ToString() + " Umsätze gelesen");
                }
                catch 
                {
                    Global.CloseProgress();
                    return iCount;
                }
                strLine = sr.ReadLine();
            }
            // The loop stops after reading the last line without handling it, so a final "^" is
            // handled here.
            if ((strLine == "^" & bOk))
            {
                if ((cUms.Buchungsdatum != null && cUms.Betrag.Wert != null) &&
                 (cUms.Buchungsdatum != "" && cUms.Betrag.Wert != ""))
                {
                    cUms.LaufNr = iLfdNr++.ToString();
                    Global.gUms.Add(cUms);
                    iCount++;
                }
            }
            Global.CloseProgress();
            return iCount;
        }


        /// <summary>
        /// Returns the ID of the first account whose KontoName equals the name exactly, or 0 when
        /// there is none.
        /// </summary>
        private static int GetKontoIDFromName(string sKontoName)
        {
            int i = 0;
            for (int ipos = 0; ipos < Global.gKonten.Items.Count; ipos++)
            {
                if (Global.gKonten.Items[ipos].KontoName == sKontoName)
                {
                    i = Global.gKonten.Items[ipos].KontoID;
                    break;
                }
            }
            return i;
        }

        private static void AddQIFKat(StreamReader sr)
        {
            // Records that the file contained a category block.
            Global.gbHasQIFKat = true;
            string line = sr.ReadLine();
            bool bOk = false;
            MibelixKategorieDaten cls = new MibelixKategorieDaten();
            Global.gKategorie.Clear();
            while (!sr.EndOfStream)
            {
                // "!Type:Cat" lines are skipped, which lets ParseKategorieQIF start reading at the
                // top of the file.
                if (line != "!Type:Cat")
                {
                    switch (line[0])
                    {
                        case 'N':
                            bOk = true;
                            cls.Name = line.Substring(1);
                            break;
                        case 'I':
                            bOk = true;
                            cls.Einnahme = true;
                            break;
                        case 'E':
                            bOk = true;
                            cls.Einnahme = false;
                            break;
                        case '^':
                            // ende 
                            if (bOk && !string.IsNullOrEmpty(cls.Name))
                            {
                                Global.gKategorie.Add(cls);
                                cls = new MibelixKategorieDaten();
                                bOk = false;
                            }
                            break;
                        case '!':
                            if (line == "!Option:AutoSwitch") return;
                            if (line == "!Account") return;
                            if (line.Trim() == "!Type:Cash") return;
                            break;
                    }
                }
                line = sr.ReadLine();
            }
            // The loop exits without handling the last line, so a final "^" is handled here.
            if (line == "^" && bOk && !string.IsNullOrEmpty(cls.Name))
                Global.gKategorie.Add(cls);
        }

        /// <summary>
        /// Builds one row from the split fields using the column indexes in gCSVFields. The row is
        /// added to gUms when it has a valid booking date and an amount and its status is not
        /// "ABGELEHNT"; the method then returns true. With bLfdNr true, it stores the LfdNr column
        /// in mLaufNr for split grouping instead of assigning LaufNr. Any exception is logged to
        /// gsResult and the row is dropped.
        /// </summary>
        private static bool AddUmsatz(string[] sUms, MibelixKonto cKto, bool bLfdNr = false)
        {
            try
            {
                bool bAdd = true;
                short ikat;

                // Screenscraping with a configured account: only rows that belong to that account
                // are kept.
                if (Global.gImport == Global.eImport.Screenscraping && Global.gsSSCKonto != "" && Global.gCSVFields.SSCKonto > -1)
                {
                    Global.gsLog += "Check Konto, ";
                    try
                    {
                        // Compares the characters after the last 'x' of the masked number with the
                        // same number of trailing characters of gsSSCKonto. Example: "xxxx1234"
                        // gives "1234", which is compared with the last four characters. Without
                        // an 'x', the whole value is compared. Any error, such as a gsSSCKonto
                        // that is too short, drops the row.
                        string ssc = (sUms.Length >= Global.gCSVFields.SSCKonto && Global.gCSVFields.SSCKonto > -1) ? sUms[Global.gCSVFields.SSCKonto].Trim() : "";
                        int i = ssc.LastIndexOf("x") + 1;
                        int l = ssc.Length - i;
                        ssc = ssc.Substring(i);
                        Global.gsLog = Global.gsLog + "Compare : '" + ssc + "' and '" + Global.gsSSCKonto.Substring(Global.gsSSCKonto.Length - l) + "', ";
                        if (ssc != Global.gsSSCKonto.Substring(Global.gsSSCKonto.Length - l))
                        {
                            Global.gsLog += "Will not Import Ums\r\n";
                            return false;
                        }
                    }
                    catch
                    {
                        Global.gsLog += "Will not Import Ums\r\n";
                        return false;
                    }
                    Global.gsLog += "Import Ums\r\n";
                }
                
                ikat = 0;
                int c = sUms.Count() + 1;
                MibelixUmsatz cUms = new MibelixUmsatz();

                // Status column: "ABGELEHNT" marks the row to be dropped at the end, and the other
                // status text in the check is added as a purpose line.
                if (Global.gCSVFields.Status > -1)
                {
                    if (!string.IsNullOrEmpty(sUms[Global.gCSVFields.Status]))
                    {
                        string ss = sUms[Global.gCSVFields.Status].Trim().ToUpper();
                        if (ss == "ABGELEHNT" || ss == "VORGEMERKT: ")
                        {
                            Global.gsLog = Global.gsLog + "Status = " + ss + Environment.NewLine;
                            if (ss == "ABGELEHNT")
                            {
                                bAdd = false;
                            }
                            else
                            {
                                cUms.VWZ.Add(ss);
                            }
                        }
                    }
                }
                cUms.Konto = cKto;
                // Counter-account fields lose their apostrophes. A column that is not mapped gives
                // "".
                cUms.GegenKonto.Nummer = (sUms.Count() > Global.gCSVFields.Konto && Global.gCSVFields.Konto > -1) ? sUms[Global.gCSVFields.Konto].Trim().Replace("'", "") : "";
                cUms.GegenKonto.IBAN = (sUms.Count() > Global.gCSVFields.IBAN && Global.gCSVFields.IBAN > -1) ? sUms[Global.gCSVFields.IBAN].Trim().Replace("'", "") : "";
                cUms.GegenKonto.BLZ = (sUms.Count() > Global.gCSVFields.BLZ && Global.gCSVFields.BLZ > -1) ? sUms[Global.gCSVFields.BLZ].Trim() : "";

                // When a debit/credit column exists after the first column, dashes are removed
                // from both date fields in place. Example: "YYYY-MM-DD" becomes "YYYYMMDD".
                if (Global.gCSVFields.Soll_Haben > 0)
                {
                    if (sUms.Count() > Global.gCSVFields.BuchDat && Global.gCSVFields.BuchDat > -1)
                    {
                        if (sUms[Global.gCSVFields.BuchDat].IndexOf("-") > -1)
                        {
                            sUms[Global.gCSVFields.BuchDat] = sUms[Global.gCSVFields.BuchDat].Replace("-", "");
                        }
                    }
                    if (sUms.Count() > Global.gCSVFields.WertDat && Global.gCSVFields.WertDat > -1)
                    {
                        if (sUms[Global.gCSVFields.WertDat].IndexOf("-") > -1)
                        {
                            sUms[Global.gCSVFields.WertDat] = sUms[Global.gCSVFields.WertDat].Replace("-", "");
                        }
                    }
                }
                
                cUms.Buchungstext = (sUms.Count() > Global.gCSVFields.BuchText && Global.gCSVFields.BuchText > -1) ? sUms[Global.gCSVFields.BuchText].Trim().Replace("'", "") : "";
                // Both dates are converted by ConvertDate2HBCI. A missing column gives "".
                cUms.Buchungsdatum = (sUms.Count() > Global.gCSVFields.BuchDat && Global.gCSVFields.BuchDat > -1 && sUms[Global.gCSVFields.BuchDat] != null) ? Global.ConvertDate2HBCI(sUms[Global.gCSVFields.BuchDat].Trim()) : "";
                cUms.Wertstellungsdatum = (sUms.Count() > Global.gCSVFields.WertDat && Global.gCSVFields.WertDat > -1) ? Global.ConvertDate2HBCI(sUms[Global.gCSVFields.WertDat].Trim()) : "";

                // When neither date was found, the plain date column is used as it stands, without
                // conversion.
                if (cUms.Buchungsdatum == "" && cUms.Wertstellungsdatum == "") cUms.Buchungsdatum = (sUms.Count() > Global.gCSVFields.Datum && Global.gCSVFields.Datum > -1) ? sUms[Global.gCSVFields.Datum].Trim() : "";

                // GetBetrag also writes the cleaned amount texts back into sUms.
                cUms.Betrag.Wert = GetBetrag(sUms);
                if(c <5) Global.gsResult = Global.gsResult + Environment.NewLine + c.ToString() + ".Betrag: " + cUms.Betrag.Wert;

                cUms.Betrag.Waehrung = (sUms.Count() > Global.gCSVFields.Waehrung && Global.gCSVFields.Waehrung > -1) ? sUms[Global.gCSVFields.Waehrung].Trim() : "";
                // Opening and closing balances are cleaned by BetragBereinigen.
                cUms.AnfangsSaldo.Wert = (sUms.Count() > Global.gCSVFields.SaldoVor && Global.gCSVFields.SaldoVor > -1) ? Global.BetragBereinigen(sUms[Global.gCSVFields.SaldoVor]) : "";
                cUms.SchlussSaldo.Wert = (sUms.Count() > Global.gCSVFields.SaldoNach && Global.gCSVFields.SaldoNach > -1) ? Global.BetragBereinigen(sUms[Global.gCSVFields.SaldoNach]) : "";
                // Two name entries are always added, empty ones included, so the second name
                // column stays at index 1.
                cUms.Name.Add((sUms.Count() > Global.gCSVFields.Name1 && Global.gCSVFields.Name1 > -1) ? sUms[Global.gCSVFields.Name1].Trim() : "");
                cUms.Name.Add((sUms.Count() > Global.gCSVFields.Name2 && Global.gCSVFields.Name2 > -1) ? sUms[Global.gCSVFields.Name2].Trim() : "");

                // VWZIndex is filled from the start, so the first negative entry ends the list.
                for (int i = 0; i < Global.gCSVFields.VWZIndex.Count(); i++)
                {
                    if (Global.gCSVFields.VWZIndex[i] < 0)
                    {
                        break;
                    }
                    else
                        if (sUms.Count() > Global.gCSVFields.VWZIndex[i]) cUms.VWZ.Add(CleanVWZ(sUms[Global.gCSVFields.VWZIndex[i]]));
                }
                cUms.Buchungstext = (sUms.Count() > Global.gCSVFields.BuchText && Global.gCSVFields.BuchText > -1) ? sUms[Global.gCSVFields.BuchText].Trim() : "";
                // When no purpose column gave any text, the booking text is used as the purpose.
                if (cUms.VWZ.Count == 0 && cUms.Buchungstext != "")
                    cUms.VWZ.Add(cUms.Buchungstext);

                // Categories and cost centres are not set for screenscraping imports.
                if (!(Global.gImport == Global.eImport.Screenscraping))
                {
                    cUms.KategorieString = (sUms.Count() >= Global.gCSVFields.KatName && Global.gCSVFields.KatName > -1) ? sUms[Global.gCSVFields.KatName] : "";
                    // Separate category and subcategory columns: both empty gives 0, a category
                    // alone gives its ID, and both together give the ID of "Kat~UnterKat".
                    if (Global.gCSVFields.Kat > -1 && Global.gCSVFields.UnterKat > -1 && !(Global.gImport == Global.eImport.Screenscraping))
                    {
                        // BoA hat Kat und SubKat auf eigenen Spalten
                        if (sUms[Global.gCSVFields.Kat] == "" && sUms[Global.gCSVFields.UnterKat] == "")
                            cUms.Kategorie = 0;
                        else if (sUms[Global.gCSVFields.UnterKat] == "")
                            cUms.Kategorie = (sUms.Count() > Global.gCSVFields.Kat) ? Global.GetKatID(sUms[Global.gCSVFields.Kat], cUms.Betrag.Wert, true) : 0;
                        else
                            cUms.Kategorie = (sUms.Count() > Global.gCSVFields.Kat) ? Global.GetKatID(sUms[Global.gCSVFields.Kat] + "~" + sUms[Global.gCSVFields.UnterKat], cUms.Betrag.Wert, true) : 0;
                    }
                    else
                    {
                        if (Global.gCSVFields.Kat > -1)
                        {
                            // A numeric category is taken directly as the ID. Other text is looked
                            // up with GetKatID and, when it is not numeric, also kept as
                            // KategorieString.
                            if (short.TryParse(sUms[Global.gCSVFields.Kat], out ikat))
                                cUms.Kategorie = ikat;
                            else
                            {
                                if (!Global.isNumeric(sUms[Global.gCSVFields.Kat]))
                                    cUms.KategorieString = sUms[Global.gCSVFields.Kat];
                                cUms.Kategorie = Global.GetKatID(sUms[Global.gCSVFields.Kat], cUms.Betrag.Wert, true);
                            }
                        }
                        else
                        {
                            // Without a category column, the category-name column, if any, is
                            // looked up instead.
                            if (cUms.KategorieString != "" && !(Global.gImport == Global.eImport.Screenscraping))
                                cUms.Kategorie = Global.GetKatID(cUms.KategorieString, cUms.Betrag.Wert, true);
                            else
                                cUms.Kategorie = 0;
                        }
                    }
                    // A numeric cost centre is taken as the ID; other text is looked up with
                    // GetKostenstelleID.
                    if (Global.gCSVFields.Kostenstelle > -1)
                    {
                        if (short.TryParse(sUms[Global.gCSVFields.Kostenstelle], out ikat))
                            cUms.Kostenstelle = ikat;
                        else
                        {
                            cUms.Kostenstelle = Global.GetKostenstelleID(sUms[Global.gCSVFields.Kostenstelle]);
                        }
                    }
                }
                cUms.Notiz = (sUms.Count() >= Global.gCSVFields.Notiz && Global.gCSVFields.Notiz > -1) ? sUms[Global.gCSVFields.Notiz].Trim() : "";
                cUms.EndToEndID = (sUms.Count() >= Global.gCSVFields.EndToEndID && Global.gCSVFields.EndToEndID > -1) ? sUms[Global.gCSVFields.EndToEndID].Trim() : "";
                cUms.Primanota = (sUms.Count() >= Global.gCSVFields.Primanota && Global.gCSVFields.Primanota > -1) ? sUms[Global.gCSVFields.Primanota].Trim() : "";
                cUms.MandatsRef = (sUms.Count() >= Global.gCSVFields.Mandatsref && Global.gCSVFields.Mandatsref > -1) ? sUms[Global.gCSVFields.Mandatsref].Trim() : "";
                cUms.GlaubigerID = (sUms.Count() >= Global.gCSVFields.GID && Global.gCSVFields.GID > -1) ? sUms[Global.gCSVFields.GID].Trim() : "";
                cUms.GVCode = (sUms.Count() >= Global.gCSVFields.TextSchl && Global.gCSVFields.TextSchl > -1) ? sUms[Global.gCSVFields.TextSchl].Trim() : "";
                // In marker mode a non-zero flag value becomes gFlagMarker and zero stays 0.
                // Otherwise the value is taken as it stands.
                if (sUms.Count() >= Global.gCSVFields.Flags && Global.gCSVFields.Flags > -1)
                {
                    if (!Global.gbFlagMarker)
                        cUms.Flags = MibelixProcs.StringToInt(sUms[Global.gCSVFields.Flags].Trim()); 
                    else
                    {
                        cUms.Flags = MibelixProcs.StringToInt(sUms[Global.gCSVFields.Flags].Trim()) == 0 ? 0 : Global.gFlagMarker;
                    }

                }
                cUms.Datei = (sUms.Count() >= Global.gCSVFields.Datei && Global.gCSVFields.Datei > -1) ? sUms[Global.gCSVFields.Datei].Trim() : "";
                // A booking date that is not 8 characters long is replaced by the value date when
                // that one is 8 characters long.
                if (cUms.Buchungsdatum.Length != 8)
                {
                    if (cUms.Wertstellungsdatum.Length == 8) cUms.Buchungsdatum = cUms.Wertstellungsdatum;
                }
                clsGlobal.CheckSEPAVWZ(cUms);
                // The running number advances before the validity check below, so dropped rows
                // leave gaps. Example: if the first and third rows are kept and the second is
                // dropped, they get "0" and "2".
                if (bLfdNr) mLaufNr = sUms[Global.gCSVFields.LfdNr].Trim();
                else
                    cUms.LaufNr = iLfdNr++.ToString();
                // CheckBuchungsdatum decides whether the date is usable. A row with a bad date or
                // no amount is only logged.
                if (Global.CheckBuchungsdatum(cUms.Buchungsdatum) && !string.IsNullOrEmpty(cUms.Betrag.Wert) && bAdd)
                {
                    // Seite holds the row's index in gUms.
                    cUms.Seite = Global.gUms.Count;
                    Global.gUms.Add(cUms); return true;
                }
                else
                    Global.gsResult = Global.gsResult + Environment.NewLine + "Buch: " + cUms.Buchungsdatum + ", Betrag: " + cUms.Betrag.Wert;

            }
            catch (Exception ex)
            {
                Global.gsResult = Global.gsResult + Environment.NewLine + "Catch: " + ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Adds the fields as a split of the last row in gUms: the amount from GetBetrag, the two
        /// name columns and the purpose columns. Any error, including an empty gUms, is ignored and
        /// the split is lost.
        /// </summary>
        private static void AddZusatz(string[] sUms, MibelixKonto cKto)
        {
            try
            {
                MibelixUmsatz cUms = Global.gUms[Global.gUms.Count() - 1];
                MibelixUmsatzSplit cUmsSplit = new MibelixUmsatzSplit();

                cUmsSplit.Betrag.Wert = GetBetrag(sUms); ;
                cUmsSplit.Name.Add((sUms.Count() >= Global.gCSVFields.Name1 && Global.gCSVFields.Name1 > -1) ? sUms[Global.gCSVFields.Name1].Trim() : "");
                cUmsSplit.Name.Add((sUms.Count() >= Global.gCSVFields.Name2 && Global.gCSVFields.Name2 > -1) ? sUms[Global.gCSVFields.Name2].Trim() : "");

                for (int i = 0; i < Global.gCSVFields.VWZIndex.Count(); i++)
                {
                    if (Global.gCSVFields.VWZIndex[i] < 0)
                    {
                        break;
                    }
                    else
                        if (sUms.Count() > Global.gCSVFields.VWZIndex[i]) cUmsSplit.VWZ.Add(CleanVWZ(sUms[Global.gCSVFields.VWZIndex[i]]));
                }
                cUms.Add(cUmsSplit);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds one split-export line as a split of the last row. The category is looked up as
        /// "Kat/Unterkat". A numeric cost-centre value is stored on the split as its ID, and text is
        /// looked up as a cost centre.
        /// </summary>
        private static void AddStarmoneyZusatz(string[] sUms, MibelixKonto cKto)
        {
            try
            {
                // The last row is the main row that AddUmsatz created for the current group.
                MibelixUmsatz cUms = Global.gUms[Global.gUms.Count() - 1];
                MibelixUmsatzSplit cUmsSplit = new MibelixUmsatzSplit();

                cUmsSplit.Name.Add((sUms.Count() >= Global.gCSVFields.split_name && Global.gCSVFields.split_name > -1) ? sUms[Global.gCSVFields.split_name].Trim() : "");
                cUmsSplit.Betrag.Wert = (sUms.Count() >= Global.gCSVFields.split_Betrag && Global.gCSVFields.split_Betrag > -1) ? Global.BetragBereinigen(sUms[Global.gCSVFields.split_Betrag]) : "";
                string sKat = (sUms.Count() >= Global.gCSVFields.split_Kat && Global.gCSVFields.split_Kat > -1) ? sUms[Global.gCSVFields.split_Kat] : "";
                string sUKat = (sUms.Count() >= Global.gCSVFields.split_UnterKat && Global.gCSVFields.split_UnterKat > -1) ? sUms[Global.gCSVFields.split_UnterKat] : "";
                // An empty subcategory still leaves the slash in place, as in "Kat/".
                cUmsSplit.KatID = Global.GetKatID(sKat + "/" + sUKat, cUmsSplit.Betrag.Wert, true);
                if(Global.gCSVFields.split_Kost >-1)
                {
                    short kst = 0;
                    if (!short.TryParse(sUms[Global.gCSVFields.split_Kost], out kst))
                    {
                        cUmsSplit.Kostenstelle = Global.GetKostenstelleID(sUms[Global.gCSVFields.split_Kost]);
                    }
                    else
                        cUmsSplit.Kostenstelle = kst;
                }
                // The purpose text is added raw, without CleanVWZ.
                string svwz = (sUms.Count() >= Global.gCSVFields.split_vwz && Global.gCSVFields.split_vwz > -1) ? sUms[Global.gCSVFields.split_vwz] : "";
                cUmsSplit.VWZ.Add(svwz);
                cUms.Add(cUmsSplit);
            }
            catch
            {
            }
        }        

        /// <summary>
        /// Returns the row amount as text, taken from the amount column or from the debit and
        /// credit columns, with debits negative. Cleaned values are written back into sUms. An
        /// exception is logged to gsResult, and whatever was built so far is returned.
        /// </summary>
        private static string GetBetrag(string[] sUms)
        {
            string sBetrag = "";
            try
            {
                if (Global.gCSVFields.Betrag < 0)
                {
                    // BoA hat Soll/Haben oder zweimal Konto
                    // also ist Soll evnt zu Spalte BETRAG geworden
                    // oder Haben zu Spalte Betrag
                    // Das gilt auch für Soll_Haben
                    if (Global.gCSVFields.Soll > -1)
                    {
                        // Debit column: a non-zero value gets a leading '-' unless it already has
                        // one. Example: "12,50" gives "-12,50", and a zero value gives "".
                        sUms[Global.gCSVFields.Soll] = Global.BetragBereinigen(sUms[Global.gCSVFields.Soll]);
                        sBetrag = (MibelixProcs.BetragWert(sUms[Global.gCSVFields.Soll].Trim()) != 0) ? (sUms[Global.gCSVFields.Soll].Trim().IndexOf("-") < 0 ? "-" + sUms[Global.gCSVFields.Soll].Trim() : sUms[Global.gCSVFields.Soll].Trim()) : "";
                    }
                    // Credit column, used when the debit gave nothing. It is converted by
                    // ConvQIFBetragToHBCI and keeps its sign.
                    if ((sBetrag == "0,00" || sBetrag == "") && Global.gCSVFields.Haben > -1)
                    {
                        sUms[Global.gCSVFields.Haben] = Global.BetragBereinigen(sUms[Global.gCSVFields.Haben]);
                        sBetrag = Global.ConvQIFBetragToHBCI(sUms[Global.gCSVFields.Haben].Trim());
                    }
                }
                else
                {
                    sUms[Global.gCSVFields.Betrag] = Global.BetragBereinigen(sUms[Global.gCSVFields.Betrag]);
                    // A debit indicator "S" negates an unsigned amount. Example: "12,50" with "S"
                    // gives "-12,50".
                    if (Global.gCSVFields.Soll_Haben > -1)
                    {
                        if (sUms[Global.gCSVFields.Soll_Haben].Trim() == "S" && sUms[Global.gCSVFields.Betrag].IndexOf("-") < 0)
                            sUms[Global.gCSVFields.Betrag] = "-" + sUms[Global.gCSVFields.Betrag];
                    }
                    sBetrag = Global.ConvQIFBetragToHBCI(sUms[Global.gCSVFields.Betrag]);
                }
                // A zero or empty amount falls back to the debit and credit columns when they are
                // mapped.
                if (sBetrag == "0,00" || sBetrag == "")
                {
                    if (Global.gCSVFields.Soll > -1)
                    {
                        sUms[Global.gCSVFields.Soll] = Global.BetragBereinigen(sUms[Global.gCSVFields.Soll]);
                        sBetrag = (MibelixProcs.BetragWert(sUms[Global.gCSVFields.Soll].Trim()) != 0) ? (sUms[Global.gCSVFields.Soll].Trim().IndexOf("-") < 0 ? "-" + sUms[Global.gCSVFields.Soll].Trim() : sUms[Global.gCSVFields.Soll].Trim()) : "";
                    }
                    if ((sBetrag == "0,00" || sBetrag == "") && Global.gCSVFields.Haben > -1)
                    {
                        sUms[Global.gCSVFields.Haben] = Global.BetragBereinigen(sUms[Global.gCSVFields.Haben]);
                        sBetrag = Global.ConvQIFBetragToHBCI(sUms[Global.gCSVFields.Haben].Trim());
                    }
                }
                // For the first layout recognized by IsBarclay, a type of "LASTSCHRIFT" forces a
                // negative sign.
                if (mbCheckBetragType)
                {
                    if (Global.gCSVFields.Betrag_Typ > -1)
                    {
                        string s = sUms[Global.gCSVFields.Betrag_Typ].ToUpper();
                        switch (s)
                        {
                            case "LASTSCHRIFT":
                                if(sBetrag.IndexOf('-') < 0) sBetrag = "-" + sBetrag;
                                break;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Global.gsResult = Global.gsResult + Environment.NewLine + "GetBetrag:" + ex.Message;
            }
            return sBetrag;
        }


       
        #region MT940

        /// <summary>
        /// Parses the whole file with MibelixMT940 and takes its rows. A parse error with some rows
        /// read brings up a warning; with no rows, the message is left to ParseUms. With automatic
        /// account mapping on, CheckAutoKontoUms must resolve every row's account, or the import
        /// fails.
        /// </summary>
        private static bool ParseUmsMT940(string sFile)
        {
            using (StreamReader sr = GetStreamReader(sFile))
            {
                if (sr == null) return false;
                string s = sr.ReadToEnd();
                MibelixMT940 cMt940 = new MibelixMT940(s);
                if (!cMt940.Result && cMt940.Umsaetze.Count > 0)
                {
                    MessageBox.Show("Ein Fehler ist aufgetreten!\r\nEs kann sein, dass manche Umsätze nicht importiert werden konnten.\r\nBitte prüfen Sie die Importdatei.", "Umsätze im MT940-Format importieren"
                        , MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                Global.gUms = cMt940.Umsaetze;

                if (Global.gbAutoKonto)
                    if (!CheckAutoKontoUms())
                        return false;
            }
            if (Global.gbAutoKonto)
            {

            }

            return Global.gUms.Count > 0;
        }
        #endregion

        #region CAMT
        /// <summary>
        /// Same flow as MT940 but without the warning. GetStreamReader always opens CAMT files as
        /// UTF-8.
        /// </summary>
        private static bool ParseUmsCAMT(string sFile)
        {
            using (StreamReader sr = GetStreamReader(sFile))
            {
                if (sr == null) return false;
                string s = sr.ReadToEnd();
                MibelixCAMT cCamt = new MibelixCAMT(s);
                Global.gUms = cCamt.Umsaetze;              
            }
            if (Global.gbAutoKonto)
                if (!CheckAutoKontoUms())
                    return false;
            return Global.gUms.Count > 0;
        }
        #endregion

       #region OFX
        /// <summary>
        /// Parses an OFX file with AddUmsaetzeOFX. Only the first row's account ID is set
        /// afterwards, from GetKontoID with empty arguments.
        /// </summary>
        private static bool ParseUmsOFX(string sFile)
        {
            using (StreamReader sr = GetStreamReader(sFile))
            {
                Global.gUms = new List<MibelixUmsatz>();
                Global.gKategorie = new List<MibelixKategorieDaten>();
                if (sr == null) return false;
                AddUmsaetzeOFX(sr);
            }
            if (Global.gUms.Count() > 0) Global.gUms[0].Konto.ID = Global.gfrmImport.k.GetKontoID("", "");
            return Global.gUms.Count() > 0;
        }

        /// <summary>
        /// Scans OFX line by line. GetOFXTag names the tag at the start of each line, and ipos
        /// points at its '&gt;'. STMTTRN starts a new row, and /STMTTRN adds it when it has a date
        /// and an amount. Returns the number of rows added.
        /// </summary>
        private static int AddUmsaetzeOFX(StreamReader sr)
        {
            int i = 0;
            string sLine = sr.ReadLine();
            string sTag = "";
            int ipos = 0;
            Global.gUms.Clear();
            MibelixUmsatz cUms = new MibelixUmsatz();
            double dLength = 0;
            double dRead = 0;
            // A file that fits on one line is XML without line breaks. It is parsed and written
            // out again with one element per line, so the line scan below can work on it.
            if (sr.EndOfStream)
            {
                // Schwachsinn ist das nicht?!?! Wozu gibt's denn sonst xsl ?!?!
                // Ich will nicht wissen wie lange ich daran rumgefuscht habe...
                // 2019-11-17 Der Fehler war, dass die OFX-Datei eine zusätzliche Formatierung hatte (EncodingProvider)
                XDocument d = XDocument.Parse(sLine);
                StringBuilder sb = new StringBuilder();
                XmlWriterSettings settings = new XmlWriterSettings() { Indent = true, IndentChars = "", NewLineChars = "\r\n", NewLineHandling = NewLineHandling.Replace, };
                using (XmlWriter xw = XmlWriter.Create(sb, settings)) { d.Save(xw); }
                // Encoding.ASCII turns every non-ASCII character into '?', so names and purposes
                // lose umlauts.
                sr = new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes(sb.ToString())));
                sLine = sr.ReadLine();
            }
            dLength = sr.BaseStream.Length;
            dRead = 0;
            Global.NewProgress("Lese Umsätze", "", true);
            while (!sr.EndOfStream)
            {
                dRead += sLine.Length;
                if (sLine.Length > 0)
                {
                    sTag = GetOFXTag(sLine, ref ipos);
                    switch (sTag)
                    {
                        case "BANKID":
                            break;
                        case "ACCTID":
                            break;
                        case "CURDEF":
                            cUms.Betrag.Waehrung = sLine.Substring(ipos + 1);
                            break;
                        case "STMTTRN":
                            cUms = new MibelixUmsatz();
                            break;
                        case "DTPOSTED":
                            // Takes the first eight characters of the value. Example:
                            // "<DTPOSTED>YYYYMMDDhhmmss" gives "YYYYMMDD".
                            cUms.Buchungsdatum = sLine.Substring(ipos+1, 8);
                            break;
                        case "DTAVAIL":
                            cUms.Wertstellungsdatum = sLine.Substring(ipos + 1, 8);
                            break;
                        case "TRNAMT":
                            // The amount keeps its sign, and a closing tag on the same line is
                            // removed.
                            cUms.Betrag.Wert = sLine.Substring(ipos + 1).Replace("</TRNAMT>", "");
                            break;
                        case "NAME":
                            cUms.Name.Add(sLine.Substring(ipos + 1).Replace("</NAME>", ""));
                            break;
                        case "MEMO":
                            cUms.VWZ.Add(sLine.Substring(ipos + 1).Replace("</MEMO>", ""));
                            break;
                        case "REFNUM":
                            // REFNUM is added as another purpose line.
                            cUms.VWZ.Add(sLine.Substring(ipos + 1).Replace("</REFNUM>", ""));
                            break;
                        case "/STMTTRN":
                            if (cUms.Buchungsdatum != "" && cUms.Betrag.Wert != "")
                            {
                                cUms.LaufNr = i.ToString();
                                Global.gUms.Add(cUms);
                                i++;
                            }
                            break;

                    }
                }
                if (i % 10 == 0) Global.gfrmImport.SetProgress(dRead * 100 / dLength, i.ToString() + " Umsätze gelesen");
                // Leading tabs are removed so that indented lines start with '<'.
                sLine = sr.ReadLine().Trim(new char[]{ '\t'});
            }
            Global.CloseProgress();
            return i;
        }

        /// <summary>
        /// Returns the tag name between '&lt;' and the first '&gt;', and sets iPos to that '&gt;'.
        /// A line containing "&lt;/STMTTRN&gt;" anywhere gives "/STMTTRN", even when another tag
        /// comes first. A line that does not start with '&lt;' gives "", and so does an empty line,
        /// through the caught exception.
        /// </summary>
        static string GetOFXTag(string sLine, ref int iPos)
        {
            try
            {
                if (sLine[0] != '<')
                    return "";
                if (sLine.IndexOf("</STMTTRN>") > -1)
                    return "/STMTTRN";
                iPos = sLine.IndexOf('>');
                if (iPos < 0) return "";
                return sLine.Substring(1, iPos - 1);
            }
            catch
            {
                return "";
            }

        }
        #endregion

        #region EMPFÄNGER

        /// <summary>
        /// Recipients can only be read from CSV. The XML case leaves the result false.
        /// </summary>
        public static bool ParseEmpf(string sFile)
        {
            mFile = sFile;
            bool bOk = false;
            switch (Global.gFormat)
            {
                case Global.eFormat.CSV:
                    bOk = ParseEmpfCSV(sFile);
                    break;
                case Global.eFormat.XML:
                    break;
            }
            if (bOk && !bZuord && Global.gbShowMBGespImport)
            {
                Global.sImportZahlInfo = "Es wurden " + Global.gEmpf.Count().ToString() + " Empfängerzeilen gefunden.";
            }
            return bOk;
        }

        /// <summary>
        /// The first line is tried as the header without dialogs. If no delimiter or configuration
        /// is found, GetCSVHeaderLine's layout detection picks another header, which is checked
        /// again with dialogs. Returns true even when no recipient was read.
        /// </summary>
        private static bool ParseEmpfCSV(string sFile)
        {
            using (StreamReader sr = GetStreamReader(sFile))
            {
                if (sr == null) return false;
                string sLine = sr.ReadLine();
                if (!CheckCSV(sLine, sr, false))
                {
                    sLine = GetCSVHeaderLine(sr);
                    if (!CheckCSV(sLine, sr)) return false;
                }
                if (bZuord) return true;
                Global.gEmpf = new List<Empfaenger>();
                AddEmpfaenger(sr);
            }
            return true;
        }
        
        /// <summary>
        /// Reads recipient rows until the first empty line, so rows after a blank line are ignored.
        /// Every row read is kept, and IBAN and BIC are validated and filled in where possible.
        /// </summary>
        private static int AddEmpfaenger(StreamReader sr)
        {
            string sIBAN = "";
            string sBIC = "";
            string sKonto = "";
            string sBLZ = "";
            int iCount = 0;
            Global.gEmpf.Clear();
            Empfaenger cEmpf = new Empfaenger();
            string sLine = sr.ReadLine();
            int iLength = Global.gAnzahlCSVFields;
            string[] sFields = new string[Global.gAnzahlCSVFields];
            char[] trimChars = new char[] {' ','\0'}; 
            while (sLine != "")
            {
                cEmpf = new Empfaenger();
                sFields = SplittLine(sLine);
                for (int i = 0; i < iLength; i++)
                {
                    // Null slots within the header's field count become "", so Trim below does not
                    // fail on short rows.
                    if (sFields[i] == null) sFields[i] = "";
                }
                cEmpf.Name1 = (sFields.Count() > Global.gCSVFields.Name1 && Global.gCSVFields.Name1 > -1) ? sFields[Global.gCSVFields.Name1].Trim() : "";
                cEmpf.Name2 = (sFields.Count() > Global.gCSVFields.Name2 && Global.gCSVFields.Name2 > -1) ? sFields[Global.gCSVFields.Name2].Trim() : "";
                sKonto = (sFields.Count() > Global.gCSVFields.Konto && Global.gCSVFields.Konto > -1) ? sFields[Global.gCSVFields.Konto].Trim() : "";
                sBLZ = (sFields.Count() > Global.gCSVFields.BLZ && Global.gCSVFields.BLZ > -1) ? sFields[Global.gCSVFields.BLZ].Trim() : "";
                sIBAN = (sFields.Count() > Global.gCSVFields.IBAN && Global.gCSVFields.IBAN > -1) ? sFields[Global.gCSVFields.IBAN].Trim() : "";
                // The BIC loses spaces and NUL characters.
                sBIC = (sFields.Count() > Global.gCSVFields.BIC && Global.gCSVFields.BIC > -1) ? sFields[Global.gCSVFields.BIC].Trim(trimChars) : "";
                if (SepaCheck.IsBIC(sBIC)) cEmpf.BIC = sBIC;
                if (!string.IsNullOrEmpty(cEmpf.BIC))
                {
                    // Characters five and six of a BIC are its country code. With a German BIC the
                    // IBAN is kept only if it is valid; with a foreign BIC it is taken unchecked.
                    if (cEmpf.BIC.Substring(4, 2) == "DE")
                    {
                        if (SepaCheck.IsIBAN(sIBAN, true)) cEmpf.IBAN = sIBAN;
                    }
                    else
                    {
                        cEmpf.IBAN = sIBAN;
                    }

                }
                else
                {
                    if (SepaCheck.IsIBAN(sIBAN, true)) cEmpf.IBAN = sIBAN;
                }

                // Filling gaps: with an IBAN only, CheckIBANBIC derives the BIC into a
                // 12-character buffer. With a BIC only, the IBAN becomes "". With neither, both
                // are derived from BLZ and account number into 35- and 12-character buffers.
                if (cEmpf.IBAN != null && cEmpf.BIC == null)
                {
                    sBIC = "".PadRight(12, ' ');
                    SepaCheck.CheckIBANBIC(sIBAN, ref sBIC);
                    cEmpf.BIC = sBIC;
                }
                else if (cEmpf.IBAN == null && cEmpf.BIC != null)
                {
                    cEmpf.IBAN = "";
                    cEmpf.BIC = sBIC;
                }
                else if (cEmpf.IBAN == null && cEmpf.BIC == null)
                {
                    sIBAN = "".PadRight(35, ' ');
                    sBIC = "".PadRight(12, ' ');
                    SepaCheck.GetIBANandBICFromKonto(sBLZ, sKonto, ref sIBAN, ref sBIC);
                    cEmpf.IBAN = sIBAN;
                    cEmpf.BIC = sBIC;
                }

                // Typ becomes 2 for an IBAN starting with "DE" and 3 otherwise. An IBAN shorter
                // than two characters leaves Typ unchanged.
                if (cEmpf.IBAN.Length > 1)
                    cEmpf.Typ = cEmpf.IBAN.Substring(0, 2) == "DE" ? 2 : 3;
                cEmpf.Bankname = (sFields.Count() > Global.gCSVFields.BankName && Global.gCSVFields.BankName > -1) ? sFields[Global.gCSVFields.BankName].Trim() : "";
                cEmpf.Bankort = (sFields.Count() > Global.gCSVFields.BankOrt && Global.gCSVFields.BankOrt > -1) ? sFields[Global.gCSVFields.BankOrt].Trim() : "";
                for (int i = 0; i < Global.gCSVFields.VWZIndex.Count(); i++)
                {
                    if (Global.gCSVFields.VWZIndex[i] < 0)
                    {
                        break;
                    }
                    else
                        if (sFields.Count() > Global.gCSVFields.VWZIndex[i]) cEmpf.VWZ.Add(CleanVWZ(sFields[Global.gCSVFields.VWZIndex[i]]));
                }
                cEmpf.Strasse = (sFields.Count() > Global.gCSVFields.Strasse && Global.gCSVFields.Strasse > -1) ? sFields[Global.gCSVFields.Strasse].Trim() : "";
                cEmpf.Ort = (sFields.Count() > Global.gCSVFields.Ort && Global.gCSVFields.Ort > -1) ? sFields[Global.gCSVFields.Ort].Trim() : "";
                cEmpf.Telefon = (sFields.Count() > Global.gCSVFields.Telefon && Global.gCSVFields.Telefon > -1) ? sFields[Global.gCSVFields.Telefon].Trim() : "";
                cEmpf.Betrag = (sFields.Count() > Global.gCSVFields.Betrag && Global.gCSVFields.Betrag > -1) ? sFields[Global.gCSVFields.Betrag].Trim() : "";
                cEmpf.Währung = (sFields.Count() > Global.gCSVFields.Waehrung && Global.gCSVFields.Waehrung > -1) ? sFields[Global.gCSVFields.Waehrung].Trim() : "";
                cEmpf.Mandatsref = (sFields.Count() > Global.gCSVFields.Mandatsref && Global.gCSVFields.Mandatsref > -1) ? sFields[Global.gCSVFields.Mandatsref].Trim() : "";
                cEmpf.DtOfSgntr = (sFields.Count() > Global.gCSVFields.DtOfSgntr && Global.gCSVFields.DtOfSgntr > -1) ? sFields[Global.gCSVFields.DtOfSgntr].Trim() : "";
                cEmpf.Sequenz = (sFields.Count() > Global.gCSVFields.Sequenz && Global.gCSVFields.Sequenz > -1) ? sFields[Global.gCSVFields.Sequenz].Trim() : "";
                // The sequence text is normalized with GetSequenz.
                if(cEmpf.Sequenz!="") cEmpf.Sequenz = GetSequenz(cEmpf.Sequenz);
                cEmpf.Notiz = (sFields.Count() >= Global.gCSVFields.Notiz && Global.gCSVFields.Notiz > -1) ? sFields[Global.gCSVFields.Notiz].Trim() : "";
                // Every imported recipient starts with all of its check flags set to true.
                cEmpf.bAdd = true;
                cEmpf.BICOK = true;
                cEmpf.IBANOK = true;
                cEmpf.MandatOK = true;
                Global.gEmpf.Add(cEmpf);
                iCount++;
                sLine = !sr.EndOfStream ? sr.ReadLine() : "";
            }
            return iCount;
        }
        #endregion

        #region MANDAT
        /// <summary>
        /// Mandates can only be read from CSV. When none are found and gbShowMBGespImport is set, a
        /// message is shown.
        /// </summary>
        public static bool ParseMandat(string sFile)
        {
            mFile = sFile;
            bool bOk = false;
            switch (Global.gFormat)
            {
                case Global.eFormat.CSV:
                    bOk = ParseMandatCSV(sFile);
                    break;
                case Global.eFormat.XML:
                    break;
            }
            if (bOk && !bZuord && Global.gbShowMBGespImport)
            {
                Global.sImportZahlInfo = "Es wurden " + Global.gMandat.Count().ToString() + " Mandatsreferenzen gefunden.";
            }
            else if (!bOk && Global.gbShowMBGespImport)
                MessageBox.Show("Es wurden keine Mandatsreferenzen gefunden!", Global.gName, MessageBoxButton.OK,
                MessageBoxImage.Exclamation);
            return bOk;
        }

        private static bool ParseMandatCSV(string sFile)
        {
            using (StreamReader sr = GetStreamReader(sFile))
            {
                if (sr == null) return false;
                string sLine = sr.ReadLine();
                if (!CheckCSV(sLine, sr)) return false;
                if (bZuord) return true;
                Global.gMandat = new List<Mandat>();
                AddMandat(sr);
            }
            return Global.gMandat.Count > 0;
        }    

        /// <summary>
        /// Reads mandate rows with ReadLine, so broken rows are joined, until the first empty line.
        /// A mandate is kept only when it has both a reference and a sequence. Any exception shows
        /// the current line and ends the loop, and the mandates kept so far stay in the list.
        /// </summary>
        private static int AddMandat(StreamReader sr)
        {
            string sIBAN = "";
            string sBIC = "";
            string sKonto = "";
            string sBLZ = "";
            int iCount = 0;
            Global.gMandat.Clear();
            Mandat cMandat = new Mandat();
            string sLine = ReadLine(sr);
            string[] sFields = new string[Global.gAnzahlCSVFields];
            try
            {
                while (sLine != "")
                {
                    cMandat = new Mandat();
                    sFields = SplittLine(sLine);
                    cMandat.Name1 = (sFields.Count() > Global.gCSVFields.Name1 && Global.gCSVFields.Name1 > -1) ? sFields[Global.gCSVFields.Name1].Trim() : "";
                    cMandat.Name2 = (sFields.Count() > Global.gCSVFields.Name2 && Global.gCSVFields.Name2 > -1) ? sFields[Global.gCSVFields.Name2].Trim() : "";
                    sKonto = (sFields.Count() > Global.gCSVFields.Konto && Global.gCSVFields.Konto > -1) ? sFields[Global.gCSVFields.Konto].Trim() : "";
                    sBLZ = (sFields.Count() > Global.gCSVFields.BLZ && Global.gCSVFields.BLZ > -1) ? sFields[Global.gCSVFields.BLZ].Trim() : "";
                    sIBAN = (sFields.Count() > Global.gCSVFields.IBAN && Global.gCSVFields.IBAN > -1) ? sFields[Global.gCSVFields.IBAN].Trim() : "";
                    sBIC = (sFields.Count() > Global.gCSVFields.BIC && Global.gCSVFields.BIC > -1) ? sFields[Global.gCSVFields.BIC].Trim() : "";
                    // Both values are kept only when valid, and the gaps are filled in the same
                    // way as in AddEmpfaenger.
                    if (SepaCheck.IsIBAN(sIBAN, true)) cMandat.IBAN = sIBAN;
                    if (SepaCheck.IsBIC(sBIC)) cMandat.BIC = sBIC;

                    if (cMandat.IBAN != null && cMandat.BIC == null)
                    {
                        sBIC = "".PadRight(12, ' ');
                        SepaCheck.CheckIBANBIC(sIBAN, ref sBIC);
                        cMandat.BIC = sBIC;
                    }
                    else if (cMandat.IBAN == null && cMandat.BIC != null)
                    {
                        cMandat.IBAN = "";
                        cMandat.BIC = sBIC;
                    }
                    else if (cMandat.IBAN == null && cMandat.BIC == null)
                    {
                        sIBAN = "".PadRight(35, ' ');
                        sBIC = "".PadRight(12, ' ');
                        SepaCheck.GetIBANandBICFromKonto(sBLZ, sKonto, ref sIBAN, ref sBIC);
                        cMandat.IBAN = sIBAN;
                        cMandat.BIC = sBIC;
                    }
                    
                    cMandat.Mandatsref = (sFields.Count() > Global.gCSVFields.Mandatsref && Global.gCSVFields.Mandatsref > -1) ? sFields[Global.gCSVFields.Mandatsref].Trim() : "";
                    cMandat.DtOfSgntr = (sFields.Count() > Global.gCSVFields.DtOfSgntr && Global.gCSVFields.DtOfSgntr > -1) ? sFields[Global.gCSVFields.DtOfSgntr].Trim() : "";
                    cMandat.Sequenz = (sFields.Count() > Global.gCSVFields.Sequenz && Global.gCSVFields.Sequenz > -1) ? sFields[Global.gCSVFields.Sequenz].Trim() : "";
                    if(cMandat.Sequenz != "") cMandat.Sequenz = GetSequenz(cMandat.Sequenz);
                    if (cMandat.DtOfSgntr != "")
                    {
                        // A signature date whose converted value is below 20000000 is cleared.
                        // Otherwise the original text is kept, not the converted value. A
                        // conversion result that is not numeric throws and ends the loop through
                        // the catch below.
                        if (Convert.ToInt32(MibelixProcs.ConvDateString2Hbci(cMandat.DtOfSgntr)) < 20000000)
                            cMandat.DtOfSgntr = "";
                    }
                    
                    if (cMandat.Mandatsref != "" && cMandat.Sequenz != "")
                    {
                        Global.gMandat.Add(cMandat);
                        iCount++;
                    }
                    sLine = sr.EndOfStream ? "" : ReadLine(sr);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ein Fehler ist aufgetreten\r\n" + sLine + Environment.NewLine + ex.ToString(), "AddMandat", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            return iCount;
        }
        #endregion

        #region KATEGORIE
        /// <summary>
        /// Categories can come from CSV or from QIF. gKategorie is replaced before either parser
        /// runs.
        /// </summary>
        public static bool ParseKategorie(string sFile)
        {
            mFile = sFile;
            bool bOk = false;
            Global.gKategorie = new List<MibelixKategorieDaten>();
            switch (Global.gFormat)
            {
                case Global.eFormat.CSV:
                    bOk = ParseKategorieCSV(sFile);
                    break;
                case Global.eFormat.QIF:
                    bOk = ParseKategorieQIF(sFile);
                    break;

            }            
            if (bOk && !bZuord && Global.gbShowMBGespImport)
            {
                Global.sImportZahlInfo = "Es wurden " + Global.gKategorie.Count().ToString() + " Kategorien gefunden.";
            }
            return bOk;
        }

        /// <summary>
        /// Returns true even when no category was read.
        /// </summary>
        private static bool ParseKategorieCSV(string sFile)
        {
            using (StreamReader sr = GetStreamReader(sFile))
            {
                if (sr == null) return false;
                System.Text.Encoding encoding = sr.CurrentEncoding;
                string sLine = sr.ReadLine();
                if (!CheckCSV(sLine, sr)) return false;
                if (bZuord) return true;
                AddKategorie(sr);
            }
            return true;
        }

        /// <summary>
        /// Reads from the top of the file. AddQIFKat skips the "!Type:Cat" header line.
        /// </summary>
        private static bool ParseKategorieQIF(string sFile)
        {
            using (StreamReader sr = GetStreamReader(sFile))
            {
                if (sr == null) return false;
                AddQIFKat(sr);
            }
            return true;
        }

        /// <summary>
        /// Quotes are removed and each line is split directly at the delimiter instead of with
        /// SplittLine, so a delimiter inside quoted text also splits the field. Rows without a name
        /// are skipped, and reading stops at the first empty line.
        /// </summary>
        private static int AddKategorie(StreamReader sr)
        {
            int iCount = 0;
            Global.gKategorie.Clear();
            MibelixKategorieDaten cKat = new MibelixKategorieDaten();
            string sLine = sr.ReadLine().Replace("\"","");
            string[] sFields = new string[Global.gAnzahlCSVFields];
            while (sLine != "")
            {
                cKat        = new MibelixKategorieDaten();
                sFields     = sLine.Split(Global.gTrennzeichen[0]);
                cKat.Einnahme = (sFields.Count() > Global.gCSVFields.Einnahmen && Global.gCSVFields.Einnahmen > -1) ? Global.IsKatEinnahme(sFields[Global.gCSVFields.Einnahmen]) : false;
                cKat.Name   = (sFields.Count() > Global.gCSVFields.Kat && Global.gCSVFields.Kat > -1) ? sFields[Global.gCSVFields.Kat].Trim() : "";
                if (Global.gCSVFields.UnterKat > -1)
                {
                    if (!string.IsNullOrEmpty(cKat.Name))
                    {
                        // Example: "Haushalt" and "Strom" give "Haushalt:Strom". With an empty
                        // category value, only "Strom" is used.
                        cKat.Name += sFields.Count() > Global.gCSVFields.UnterKat ? ":" + sFields[Global.gCSVFields.UnterKat].Trim() : "";
                    }
                    else
                    {
                        cKat.Name = (sFields.Count() > Global.gCSVFields.UnterKat && Global.gCSVFields.UnterKat > -1) ? sFields[Global.gCSVFields.UnterKat].Trim() : "";
                    }
                }
                if (!string.IsNullOrEmpty(cKat.Name))
                {
                    Global.gKategorie.Add(cKat);
                    iCount++;
                }
                sLine = !sr.EndOfStream ? sr.ReadLine().Replace("\"", "") : "";
            }
            return iCount;
        }
        #endregion

        #region ZAHLUNGEN

        /// <summary>
        /// Line joining is switched off here. The CSV path switches it back on, and the XML path
        /// keeps it off.
        /// </summary>
        public static bool ParseZahlung(string sFile)
        {
            mbLF = false;
            mFile = sFile;
            bool bOk = false;
            switch (Global.gFormat)
            {
                case Global.eFormat.CSV:
                    bOk = ParseZahlungCSV(sFile);
                    break;
                case Global.eFormat.XML:
                    bOk = ParseZahlungXML(sFile);
                    break;
            }
            return bOk;
        }

        /// <summary>
        /// CSV payments all go into list 0 of gAuftraege. The reader is rewound, so the header line
        /// also passes through AddZahlung. A header whose amount column name has no digits or
        /// separators is dropped there, because ClearBetrag empties it. Returns true even with no
        /// payments and puts the count into sImportZahlInfo.
        /// </summary>
        private static bool ParseZahlungCSV(string sFile)
        {
            mbLF = true;
            using (StreamReader sr = GetStreamReader(sFile))
            {
                if (sr == null) return false;
                string sLine = sr.ReadLine();
                if (!CheckCSV(sLine, sr)) return false;
                if (bZuord) return true;
                Global.gAuftraege = new List<MibelixAuftrag>[2];
                Global.gAuftraege[0] = new List<MibelixAuftrag>();
                Global.gAuftraege[1] = new List<MibelixAuftrag>();
                sr.DiscardBufferedData();
                sr.BaseStream.Seek(0, SeekOrigin.Begin);
                sr.BaseStream.Position = 0;
                int iCount = AddZahlung(sr);
                Global.sImportZahlInfo = "Es wurden " + iCount.ToString() + " Zahlungen gefunden.";
            }
            return true;
        }

        /// <summary>
        /// Reads payment rows with ReadLine until the first empty line. A payment is kept when its
        /// amount is non-empty after ClearBetrag.
        /// </summary>
        private static int AddZahlung(StreamReader sr)
        {
            int         iCount  = 0;
            MibelixAuftrag  cZlg    = new MibelixAuftrag();
            string      sLine   = ReadLine(sr);
            string[]    sFields = new string[Global.gAnzahlCSVFields];
            Global.grsKat       = new RecordSet("Select * from Kategorien", Global.gDB);
            while (sLine != "")
            {
                cZlg = new MibelixAuftrag();
                sFields = SplittLine(sLine);
                cZlg.Empfaenger = (sFields.Count() > Global.gCSVFields.Name1 && Global.gCSVFields.Name1 > -1) ? sFields[Global.gCSVFields.Name1].Trim() : "";
                cZlg.GegenKonto.BLZ = (sFields.Count() > Global.gCSVFields.BLZ && Global.gCSVFields.BLZ > -1) ? sFields[Global.gCSVFields.BLZ].Trim().Replace(" ","") : "";
                cZlg.GegenKonto.Nummer = (sFields.Count() > Global.gCSVFields.Konto && Global.gCSVFields.Konto > -1) ? sFields[Global.gCSVFields.Konto].Trim() : "";
                cZlg.GegenKonto.BIC = (sFields.Count() > Global.gCSVFields.BIC && Global.gCSVFields.BIC > -1) ? sFields[Global.gCSVFields.BIC].Trim() : "";
                // Spaces are removed from the IBAN, as they are from the bank code above.
                cZlg.GegenKonto.IBAN = (sFields.Count() > Global.gCSVFields.IBAN && Global.gCSVFields.IBAN > -1) ? sFields[Global.gCSVFields.IBAN].Replace(" ", "") : "";
                cZlg.Betrag.Wert = (sFields.Count() > Global.gCSVFields.Betrag && Global.gCSVFields.Betrag > -1) ? sFields[Global.gCSVFields.Betrag].Trim() : "";
                cZlg.Betrag.Waehrung = (sFields.Count() > Global.gCSVFields.Waehrung && Global.gCSVFields.Waehrung > -1) ? sFields[Global.gCSVFields.Waehrung].Trim() : "";
                cZlg.Turnus = (sFields.Count() > Global.gCSVFields.Turnus && Global.gCSVFields.Turnus > -1) ? sFields[Global.gCSVFields.Turnus].Trim() : "";
                
                cZlg.TextSchl = (sFields.Count() > Global.gCSVFields.TextSchl && Global.gCSVFields.TextSchl > -1) ? sFields[Global.gCSVFields.TextSchl].Trim() : "";
                cZlg.Turnus = (sFields.Count() > Global.gCSVFields.Turnus && Global.gCSVFields.Turnus > -1) ? sFields[Global.gCSVFields.Turnus].Trim() : "";
                // Execution and due dates are converted by ConvDateString2Hbci.
                cZlg.AusfDatum = (sFields.Count() > Global.gCSVFields.Datum && Global.gCSVFields.Datum > -1) ? MibelixProcs.ConvDateString2Hbci(sFields[Global.gCSVFields.Datum].Trim()) : "";
                cZlg.Faellig = (sFields.Count() > Global.gCSVFields.Faellig && Global.gCSVFields.Faellig > -1) ? MibelixProcs.ConvDateString2Hbci(sFields[Global.gCSVFields.Faellig].Trim()) : "";
                
                cZlg.Mandatsref = (sFields.Count() > Global.gCSVFields.Mandatsref && Global.gCSVFields.Mandatsref > -1) ? sFields[Global.gCSVFields.Mandatsref].Trim() : "";
                cZlg.DtOfSgntr = (sFields.Count() > Global.gCSVFields.DtOfSgntr && Global.gCSVFields.DtOfSgntr > -1) ? MibelixProcs.ConvDateString2Hbci(sFields[Global.gCSVFields.DtOfSgntr].Trim()) : "";
                cZlg.SequenceTyp = (sFields.Count() > Global.gCSVFields.Sequenz && Global.gCSVFields.Sequenz > -1) ? sFields[Global.gCSVFields.Sequenz].Trim().ToUpper() : "";
                if (!string.IsNullOrEmpty(cZlg.SequenceTyp)) cZlg.SequenceTyp = GetSequenz(cZlg.SequenceTyp);
                cZlg.GläubigerID = (sFields.Count() > Global.gCSVFields.GID && Global.gCSVFields.GID > -1) ? sFields[Global.gCSVFields.GID].Trim() : "";
                cZlg.AuftragTyp = (sFields.Count() > Global.gCSVFields.Typ && Global.gCSVFields.Typ > -1) ? sFields[Global.gCSVFields.Typ].Trim() : "";

                cZlg.EmpfBankName = (sFields.Count() > Global.gCSVFields.BankName && Global.gCSVFields.BankName > -1) ? sFields[Global.gCSVFields.BankName].Trim() : "";
                cZlg.EmpfBankOrt = (sFields.Count() > Global.gCSVFields.BankOrt && Global.gCSVFields.BankOrt > -1) ? sFields[Global.gCSVFields.BankOrt].Trim() : "";
                cZlg.LfdNr = (sFields.Count() > Global.gCSVFields.LfdNr && Global.gCSVFields.LfdNr > -1) ? sFields[Global.gCSVFields.LfdNr].Trim() : "";
                cZlg.Turnus = (sFields.Count() > Global.gCSVFields.Turnus && Global.gCSVFields.Turnus > -1) ? sFields[Global.gCSVFields.Turnus].Trim() : "";
                cZlg.ErstmalsAusf = (sFields.Count() > Global.gCSVFields.Erstmal && Global.gCSVFields.Erstmal > -1) ? MibelixProcs.ConvDateString2Hbci(sFields[Global.gCSVFields.Erstmal].Trim()) : "";
                cZlg.LetztmalsAusf = (sFields.Count() > Global.gCSVFields.Letztmal && Global.gCSVFields.Letztmal > -1) ? MibelixProcs.ConvDateString2Hbci(sFields[Global.gCSVFields.Letztmal].Trim()) : "";
                cZlg.EndToEndID = (sFields.Count() > Global.gCSVFields.EndToEndID && Global.gCSVFields.EndToEndID > -1) ? sFields[Global.gCSVFields.EndToEndID].Trim() : "";

                cZlg.Notiz = (sFields.Count() > Global.gCSVFields.Notiz && Global.gCSVFields.Notiz > -1) ? sFields[Global.gCSVFields.Notiz].Trim() : "";
                cZlg.KategorieString = (sFields.Count() >= Global.gCSVFields.KatName && Global.gCSVFields.KatName > -1) ? sFields[Global.gCSVFields.KatName] : "";
                // An empty category gives 0; any other text is looked up with GetKatID.
                if (Global.gCSVFields.Kat > -1)
                {
                    if (sFields[Global.gCSVFields.Kat] == "")
                        cZlg.Kategorie = 0;
                    else 
                        cZlg.Kategorie = (sFields.Count() > Global.gCSVFields.Kat) ? Global.GetKatID(sFields[Global.gCSVFields.Kat], cZlg.Betrag.Wert, true) : 0;
                }
                string st = "";
                // The non-empty purpose columns are joined, each followed by a space. Example:
                // "a", "" and "b" give "a b ".
                for (int i = 0; i < Global.gCSVFields.VWZIndex.Count(); i++)
                {
                    if (Global.gCSVFields.VWZIndex[i] < 0)
                    {
                        break;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(sFields[Global.gCSVFields.VWZIndex[i]])) { }
                        else st = st + sFields[Global.gCSVFields.VWZIndex[i]] + " ";
                    }
                    
                }
                cZlg.Verwendungszweck = st;
                // With no IBAN column but an account column, IBAN and BIC are derived from the
                // bank code and account number.
                if (Global.gCSVFields.IBAN < 0 && Global.gCSVFields.Konto > -1 && Global.gCSVFields.IBAN != Global.gCSVFields.Konto)
                {
                    string sibanPad = "";
                    string sbicPad = "";
                    SepaCheck.GetIBANandBICFromKonto(cZlg.GegenKonto.BLZ, cZlg.GegenKonto.Nummer, ref sibanPad, ref sbicPad);
                    cZlg.GegenKonto.IBAN = sibanPad;
                    cZlg.GegenKonto.BIC = sbicPad;
                }
                // In that case the bank-code column is taken as the BIC.
                if (SepaCheck.IsIBAN(cZlg.GegenKonto.Nummer, true) && cZlg.GegenKonto.IBAN == "")      // *nummer enthält teilweise iban, drum in konto gesetzt
                {
                    cZlg.GegenKonto.IBAN = cZlg.GegenKonto.Nummer;
                    cZlg.GegenKonto.BIC = cZlg.GegenKonto.BLZ;
                }
                if (!string.IsNullOrEmpty(cZlg.Betrag.Wert))
                {
                    // A value with no digits or separators is emptied here, which drops the
                    // payment.
                    cZlg.Betrag.Wert = ClearBetrag(cZlg.Betrag.Wert);
                    if (cZlg.Betrag.Wert != "")
                    {
                        Global.gAuftraege[0].Add(cZlg);
                        iCount++;
                    }
                }
                sLine = !sr.EndOfStream ? ReadLine(sr) : "";
            }
            return iCount;
        }

        /// <summary>
        /// sFile may hold several paths separated by '§'. All are parsed into the same MibelixSepa,
        /// and its orders (index 0 transfers, 1 direct debits) replace gAuftraege. The import fails
        /// when there are no orders, when every amount is empty, when creditor IDs are not allowed,
        /// or when automatic account mapping fails.
        /// </summary>
        private static bool ParseZahlungXML(string sFile)
        {
            string[]            sFiles          = sFile.Split('§');
            string              s               = "";
            List<int> arrAufAnz = new List<int>();
            List<int> arrRucAnz = new List<int>();
            MibelixSepa             cSepa           = new MibelixSepa();
            // Pass-through sending refuses files that hold blocks for several accounts.
            if(Global.gOptions.XMLPassThrough)
            {
                if (IsMultiLogMultiKonto(sFiles))
                    return false;
            }         
            foreach (string ss in sFiles)
            {
                if (ss != "")
                {
                    using (StreamReader sr = GetStreamReader(ss))
                    {
                        if (sr == null) return false;
                        s = sr.ReadToEnd();
                        // All files are parsed into the same object, so its order lists accumulate
                        // across files.
                        cSepa.Parse(s, true);
                        arrAufAnz.Add(cSepa.Auftraege[0].Count);
                        arrRucAnz.Add(cSepa.Auftraege[1].Count);
                    }
                }
            }
            Global.gAuftraege = new List<MibelixAuftrag>[2];
            Global.gAuftraege[0] = new List<MibelixAuftrag>();
            Global.gAuftraege[1] = new List<MibelixAuftrag>();
            // The lists created just above are replaced by the parser's lists.
            Global.gAuftraege = cSepa.Auftraege;
            if (Global.gAuftraege[0].Count == 0 && Global.gAuftraege[1].Count == 0)
            {
                MessageBox.Show("Es wurde keine Einzelaufträge gefunden!", "Import Zahlungen", MessageBoxButton.OK,MessageBoxImage.Exclamation);
                return false;
            }
            else
            {
                int iNull = 0;
                int iCount = 0;
                for (int i = 0; i < 2; i++)
                {
                    foreach (MibelixAuftrag AufR in Global.gAuftraege[i])
                    {
                        if (AufR.Betrag.Wert == "")
                            iNull++;
                        iCount++;
                    }
                }
                Global.sImportZahlInfo = "Es wurden " + iCount.ToString() + " Zahlungen gefunden.";
                if (iNull == Global.gAuftraege[0].Count + Global.gAuftraege[1].Count)
                {
                    MessageBox.Show("Bitte beachten Sie, dass es sind keine Aufträge mit eine Betrag > 0!", "Import Zahlungen", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return false;
                }
                else               
                    if (!CheckMultipleGlaubigerIDAllowed(0))
                        return false;
                // CheckAutoKonto fills gsKontoID with the own accounts of the orders.
                if (Global.gbAutoKonto)
                    if (!CheckAutoKonto())
                        return false;
            }
            return true;
        }

        #endregion

        #region AUSLAND
        /// <summary>
        /// Foreign transfers can be read from DTAZV or XML, with line joining switched off.
        /// </summary>
        public static bool ParseAusland(string sFile)
        {
            mbLF = false;
            mFile = sFile;
            bool bOk = false;
            switch (Global.gFormat)
            {
                case Global.eFormat.DTAZV:
                    bOk = ParseAuslandDTAZV(sFile);
                    break;
                case Global.eFormat.XML:
                    bOk = ParseAuslandXML(sFile);
                    break;
            }
            return bOk;
        }

        /// <summary>
        /// Reads one foreign transfer. It fails when the amount, the counter IBAN or the BIC is
        /// missing, and any exception is shown in a dialog.
        /// </summary>
        private static bool ParseAuslandDTAZV(string sFile)
        {
            try
            {
                using (StreamReader sr = GetStreamReader(sFile))
                {
                    if (sr == null) return false;
                    string s = sr.ReadToEnd();
                    MibelixDTAZV cAusland = new MibelixDTAZV(s, true);
                    Global.gDTAZVData = cAusland.Data;
                    if (string.IsNullOrEmpty(Global.gDTAZVData.Betrag.Wert)) return false;
                    if (string.IsNullOrEmpty(Global.gDTAZVData.GegenKonto.IBAN) || string.IsNullOrEmpty(Global.gDTAZVData.GegenKonto.BIC)) return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(), "Import DTAZV", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
        }

        /// <summary>
        /// Same checks as ParseAuslandDTAZV, with the order read by MibelixHKAUP.
        /// </summary>
        private static bool ParseAuslandXML(string sFile)
        {
            try
            {
                using (StreamReader sr = GetStreamReader(sFile))
                {
                    if (sr == null) return false;
                    string s = sr.ReadToEnd();
                    MibelixHKAUP cXML = new MibelixHKAUP(s);
                    Global.gDTAZVData = cXML.Auftrag;
                    if (string.IsNullOrEmpty(Global.gDTAZVData.Betrag.Wert)) return false;
                    if (string.IsNullOrEmpty(Global.gDTAZVData.GegenKonto.IBAN) || string.IsNullOrEmpty(Global.gDTAZVData.GegenKonto.BIC)) return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(), "Import DTAZV", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
        }
        #endregion

        #region PRÜFUNGEN
        /// <summary>
        /// Returns true if two consecutive &lt;PmtInf&gt; blocks in one file carry different IBANs.
        /// The 22 characters read after &lt;IBAN&gt; are the length of a German IBAN. The scan
        /// starts after position 0, so a file beginning with &lt;PmtInf&gt; is not checked.
        /// A file that cannot be opened also returns true, so the import stops there.
        /// </summary>
        private static bool IsMultiLogMultiKonto(string[] sFiles)
        {
            string  sXml    = "";
            int     iPmtInf = 0;
            int     iIban   = 0;
            string  sIBAN   = "";
            foreach (string sFile in sFiles)
            {
                if (sFile != "")
                {
                    using (StreamReader sr = GetStreamReader(sFile))
                    {
                        if (sr == null) return true;
                        sXml = sr.ReadToEnd();
                        iPmtInf = sXml.IndexOf("<PmtInf>");
                        while (iPmtInf > 0)
                        {
                            // The first "<IBAN>" after the block start is taken as that block's
                            // account.
                            iIban = sXml.IndexOf("<IBAN>", iPmtInf);
                            // Six characters skip the "<IBAN>" tag itself.
                            sIBAN = sXml.Substring(iIban + 6, 22);
                            // Searching from ten characters on moves past the current
                            // eight-character tag to the next block. Example: blocks with IBANs A,
                            // A and B pass the first comparison and return true on the second.
                            iPmtInf = sXml.IndexOf("<PmtInf>", iPmtInf + 10);
                            if (iPmtInf > 0)
                            {
                                iIban = sXml.IndexOf("<IBAN>", iPmtInf);
                                if (sIBAN != sXml.Substring(iIban + 6, 22))
                                {
                                    MessageBox.Show("Die Datei '" + sFile + "' enthält mehrere logische Dateien für verschiedene Konten und kann nicht an der Bank weitergelietet werden.", "SEPA-XML-Datei nach Import unverändert an Bank senden", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// With the licensed function, any set of creditor IDs is allowed. Otherwise all direct
        /// debits in list 1 must share one creditor ID, and that ID must match the one stored for
        /// account 0 when both are set. An exception during the check allows the import.
        /// </summary>
        private static bool CheckMultipleGlaubigerIDAllowed(int iTyp)
        {
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.MultiGlaeubigerID, false))
                return true;
            try
            {
                if (IsMultiGlaeubigerID(iTyp))
                {
                    MessageBox.Show("Sie versuchen eine Datei mit mehreren Gläubiger-IDs zu importieren.\r\n\r\nSie können nur in der Business-Version Dateien mit mehreren Gläubiger-IDs importieren.", "Import", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                if (Global.gAuftraege[1].Count < 1) return true;
                MibelixAuftrag cAuftrag = Global.gAuftraege[1][0];
                string sGlaeubigerID = Global.gGlaeubigerID.GetIDByKonto(0);
                if (cAuftrag.GläubigerID != "" && cAuftrag.GläubigerID != sGlaeubigerID && sGlaeubigerID != "")
                {
                    MessageBox.Show("Sie versuchen eine Datei mit Gläubiger-ID '" + cAuftrag.GläubigerID + "' zu importieren, haben aber bereits diese Gläubiger-ID hinterlegt: '" + sGlaeubigerID + "'.\r\n\r\nSie können nur in der Business-Version mit mehreren Gläubiger-IDs pro Datenbank arbeiten.", "Import", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }
            catch
            {
            }
            return true;
        }

        /// <summary>
        /// Returns true at the first non-empty creditor ID that differs from the first one
        /// remembered; empty IDs are ignored. Example: "A", "", "A" gives false, and "A", "B" gives
        /// true.
        /// </summary>
        private static bool IsMultiGlaeubigerID(int iTyp)
        {
            string sGlaeubigerID = "";
            foreach (MibelixAuftrag cAuftrag in Global.gAuftraege[1])
            {
                if (sGlaeubigerID != "" && sGlaeubigerID != cAuftrag.GläubigerID && cAuftrag.GläubigerID != "")
                {
                    return true;
                }
                if (sGlaeubigerID == "" && cAuftrag.GläubigerID != null)
                    sGlaeubigerID = cAuftrag.GläubigerID;
            }
            return false;
        }

        /// <summary>
        /// Resolves the own account of every order from its IBAN and BIC through GetKontoID. It
        /// uses the transfer list if that has any orders, and otherwise the direct-debit list. A
        /// lookup happens only when the pair differs from the previous one, so each change adds one
        /// ID. Example: pairs P, P, Q with IDs 5 and 7 give "5§7§", which splits into "5", "7" and
        /// "". An unknown pair stops the import with a message.
        /// </summary>
        private static bool CheckAutoKonto()
        {
            int iTyp = Global.gAuftraege[0].Count > 0 ? 0 : 1;
            string sIBAN = Global.gAuftraege[iTyp][0].Konto.IBAN;
            string sBIC = Global.gAuftraege[iTyp][0].Konto.BIC;
            int iKontoID = Global.gfrmImport.k.GetKontoID(sBIC, sIBAN);
            if (iKontoID == 0)
            {
                MessageBox.Show("Die IBAN >" + sIBAN + "< und die BIC >" + sBIC + "< wurde nicht gefunden!\r\nBitte ein Konto aus der Liste auswählen.", "Zahlungen importieren", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            string sKontoIDs = iKontoID.ToString() + "§";
            foreach (MibelixAuftrag cAuftrag in Global.gAuftraege[iTyp])
            {
                if (sIBAN != cAuftrag.Konto.IBAN || sBIC != cAuftrag.Konto.BIC)
                {
                    sIBAN = cAuftrag.Konto.IBAN;
                    sBIC = cAuftrag.Konto.BIC;
                    iKontoID = Global.gfrmImport.k.GetKontoID(sBIC, sIBAN);
                    if (iKontoID == 0)
                    {
                        MessageBox.Show("Die IBAN >" + sIBAN + "< und die BIC >" + sBIC + "< wurde nicht gefunden!\r\nBitte ein Konto aus der Liste auswählen.", "Zahlungen importieren", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return false;
                    }
                    sKontoIDs = sKontoIDs + iKontoID.ToString() + "§";
                }
            }
            Global.gsKontoID = sKontoIDs.Split('§');
            return true;
        }

        /// <summary>
        /// Resolves each row's own account. The ID list starts with "0§", and every row appends its
        /// ID, including rows that repeat the previous account. Example: three rows of account 5
        /// give "0§5§5§5§", which splits into "0", "5", "5", "5" and "". A row without account
        /// data, or with an account that cannot be found, stops the import with a message.
        /// </summary>
        private static bool CheckAutoKontoUms()
        {
            string sKonto = "";
            string sBLZ = "";
            int iKontoID = 0;
            int iCount = 0;
            string sKontoIDs = iKontoID.ToString() + "§";
            foreach (MibelixUmsatz cUms in Global.gUms)
            {
                if (cUms.Konto != null)
                {
                    if ((cUms.Konto.IBAN != null && (sKonto != cUms.Konto.IBAN || sBLZ != cUms.Konto.BIC))
                        || (cUms.Konto.IBAN == null && (sKonto != cUms.Konto.Nummer || sBLZ != cUms.Konto.BLZ))
                        || iCount < 1)
                    {
                        iCount++;
                        // Without an IBAN, the lookup uses account number and bank code; otherwise
                        // it uses IBAN and BIC.
                        if (string.IsNullOrEmpty(cUms.Konto.IBAN))
                        {
                            sKonto = cUms.Konto.Nummer;
                            // Account numbers longer than ten characters lose their last two
                            // before the lookup. Example: a 12-character number keeps its first
                            // ten.
                            if (sKonto.Length > 10) sKonto = sKonto.Substring(0, sKonto.Length - 2);
                            sBLZ = cUms.Konto.BLZ;
                        }
                        else
                        {
                            sKonto = cUms.Konto.IBAN;
                            sBLZ = cUms.Konto.BIC;
                        }
                        iKontoID = Global.gfrmImport.k.GetKontoID(sBLZ, sKonto);
                        if (iKontoID == 0)
                        {
                            if (cUms.Konto.IBAN == null)
                                MessageBox.Show("Die Kontonummer >" + sKonto + "< und die Bankleitzahl >" + sBLZ + "< wurde nicht gefunden!" + Environment.NewLine + "Bitte ein Konto aus der Liste auswählen.", "Umsätze importieren", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            else
                                MessageBox.Show("Die IBAN >" + sKonto + "< und die BIC >" + sBLZ + "< wurde nicht gefunden!" + Environment.NewLine + "Bitte ein Konto aus der Liste auswählen.", "Umsätze importieren", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            return false;
                        }
                        cUms.Konto.ID = iKontoID;
                        sKontoIDs = sKontoIDs + iKontoID.ToString() + "§";
                    }
                    else
                    {
                        // The same account as the previous row reuses the ID that was already
                        // resolved.
                        if (cUms.Konto.IBAN == null || (sKonto == cUms.Konto.IBAN && sBLZ == cUms.Konto.BIC))
                        {
                            if (iKontoID == 0)
                            {
                                if (cUms.Konto.IBAN == null)
                                    MessageBox.Show("Die Kontonummer >" + sKonto + "< und die Bankleitzahl >" + sBLZ + "< wurde nicht gefunden!" + Environment.NewLine + "Bitte ein Konto aus der Liste auswählen.", "Umsätze importieren", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                else
                                    MessageBox.Show("Die IBAN >" + sKonto + "< und die BIC >" + sBLZ + "< wurde nicht gefunden!" + Environment.NewLine + "Bitte ein Konto aus der Liste auswählen.", "Umsätze importieren", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                return false;
                            }
                            cUms.Konto.ID = iKontoID;
                            sKontoIDs = sKontoIDs + iKontoID.ToString() + "§";
                        }
                        else
                        {
                            MessageBox.Show("Das Konto konnte nicht automatisch ermittelt werden!" + Environment.NewLine + "Bitte ein Konto aus der Liste auswählen.", "Umsätze importieren", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            return false;
                        }
                    }
                }
                else
                {
                    MessageBox.Show("Das Konto konnte nicht automatisch ermittelt werden!" + Environment.NewLine + "Bitte ein Konto aus der Liste auswählen.", "Umsätze importieren", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return false;
                }
            }
            Global.gsKontoID = sKontoIDs.Split('§');
            return true;
        }

        /// <summary>
        /// Keeps only digits, '.' and ','. Example: "-1.234,56 EUR" gives "1.234,56", so the minus
        /// sign is removed as well.
        /// </summary>
        private static string ClearBetrag(string sBetrag)
        {
            return Regex.Replace(sBetrag, "[^0-9.,]", "");
        }
        #endregion

        #region OPOS
        /// <summary>
        /// Open items can only be read from CSV. gOPOS is replaced before parsing.
        /// </summary>
        public static bool ParseOPOS(string sFile)
        {
            mFile = sFile;
            bool bOk = false;
            Global.gOPOS = new List<OPOS>();
            switch (Global.gFormat)
            {
                case Global.eFormat.CSV:
                    bOk = ParseOPOSCSV(sFile);
                    break;
            }

            if (bOk && !bZuord && Global.gbShowMBGespImport)
            {
                Global.sImportZahlInfo = "Es wurden " + Global.gOPOS.Count().ToString() + " offene Posten gefunden.";
            }
            return bOk;
        }

        private static bool ParseOPOSCSV(string sFile)
        {
            using (StreamReader sr = GetStreamReader(sFile))
            {
                if (sr == null) return false;
                string sLine = sr.ReadLine();
                if (!CheckCSV(sLine, sr)) return false;
                if (bZuord) return true;
                AddOPOS(sr);
            }
            return true;
        }

        /// <summary>
        /// Reads open items until the first empty line. An item is kept only when it has both an
        /// amount and a name.
        /// </summary>
        private static int AddOPOS(StreamReader sr)
        {
            int iCount = 0;
            Global.gOPOS.Clear();
            OPOS cOPOS = new OPOS();
            string sLine = sr.ReadLine();
            string[] sFields = new string[Global.gAnzahlCSVFields];
            while (sLine != "")
            {
                cOPOS = new OPOS();
                sFields = SplittLine(sLine);
                cOPOS.Name = (sFields.Count() > Global.gCSVFields.Name1 && Global.gCSVFields.Name1 > -1) ? sFields[Global.gCSVFields.Name1].Trim() : "";
                cOPOS.BelegNr = (sFields.Count() > Global.gCSVFields.beleg_nr && Global.gCSVFields.beleg_nr > -1) ? sFields[Global.gCSVFields.beleg_nr].Trim() : "";
                cOPOS.Datum = (sFields.Count() > Global.gCSVFields.Datum && Global.gCSVFields.Datum > -1) ? sFields[Global.gCSVFields.Datum].Trim() : "";
                cOPOS.Faellig = (sFields.Count() > Global.gCSVFields.Faellig && Global.gCSVFields.Faellig > -1) ? sFields[Global.gCSVFields.Faellig].Trim() : "";            
                cOPOS.Betrag = (sFields.Count() > Global.gCSVFields.Betrag && Global.gCSVFields.Betrag > -1) ? sFields[Global.gCSVFields.Betrag].Trim() : "";
                cOPOS.Währung = (sFields.Count() > Global.gCSVFields.Waehrung && Global.gCSVFields.Waehrung > -1) ? sFields[Global.gCSVFields.Waehrung].Trim() : "";
                for (int i = 0; i < Global.gCSVFields.VWZIndex.Count(); i++)
                {
                    if (Global.gCSVFields.VWZIndex[i] < 0)
                        break;
                    else
                        if (sFields.Count() > Global.gCSVFields.VWZIndex[i]) cOPOS.VWZ.Add(CleanVWZ(sFields[Global.gCSVFields.VWZIndex[i]]));
                }
                if (cOPOS.Betrag != "" && cOPOS.Name != "")
                {
                    Global.gOPOS.Add(cOPOS);
                    iCount++;
                }
                sLine = !sr.EndOfStream ? sr.ReadLine() : "";
            }
            return iCount;
        }
        #endregion

        #region DEPOT
        /// <summary>
        /// Holdings can only be read from CSV, and the count shown afterwards comes from gDepot.
        /// </summary>
        public static bool ParseDepot(string sFile)
        {
            mFile = sFile;
            bool bOk = false;
            Global.gOPOS = new List<OPOS>();
            switch (Global.gFormat)
            {
                case Global.eFormat.CSV:
                    bOk = ParseDepotCSV(sFile);
                    break;
            }

            if (bOk && !bZuord && Global.gbShowMBGespImport)
            {
                Global.sImportZahlInfo = "Es wurden " + Global.gDepot.Count().ToString() + " Depotbestände gefunden.";
            }
            return bOk;
        }

        /// <summary>
        /// Uses GetCSVHeaderLine, so known layouts, and the one that sets mbMusterdepotImport, are
        /// detected before the columns are mapped.
        /// </summary>
        private static bool ParseDepotCSV(string sFile)
        {
            using (StreamReader sr = GetStreamReader(sFile))
            {
                if (sr == null) return false;
                string sLine = GetCSVHeaderLine(sr);
                Global.gsResult = Global.gsResult + Environment.NewLine + "Header: " + sLine;
                if (sLine.Length < 1) return false;
                if (!CheckCSV(sLine, sr)) return false;
                if (bZuord) return true;
                Global.gDepot = new List<Depot>();
                AddDepot(sr);
            }
            return true;
        }

        /// <summary>
        /// Reads holding rows until the first empty line. A row is kept when it has a security
        /// name, a WKN or an ISIN.
        /// </summary>
        private static int AddDepot(StreamReader sr)
        {
            int iCount = 0;
            Global.gDepot.Clear();
            Depot cDepot = new Depot();
            string sLine = sr.ReadLine();
            string[] sFields = new string[Global.gAnzahlCSVFields];
            while (sLine != "")
            {
                cDepot = new Depot();
                sFields = SplittLine(sLine);
                cDepot.WPName = (sFields.Count() > Global.gCSVFields.WpName && Global.gCSVFields.WpName > -1) ? sFields[Global.gCSVFields.WpName].Trim() : "";
                cDepot.WKN = (sFields.Count() > Global.gCSVFields.WKN && Global.gCSVFields.WKN > -1) ? sFields[Global.gCSVFields.WKN].Trim() : "";
                cDepot.ISIN = (sFields.Count() > Global.gCSVFields.ISIN && Global.gCSVFields.ISIN > -1) ? sFields[Global.gCSVFields.ISIN].Trim() : "";
                cDepot.Anzahl = (sFields.Count() > Global.gCSVFields.Anzahl && Global.gCSVFields.Anzahl > -1) ? sFields[Global.gCSVFields.Anzahl].Trim() : "";
                cDepot.Einheit = (sFields.Count() > Global.gCSVFields.Einheit && Global.gCSVFields.Einheit > -1) ? sFields[Global.gCSVFields.Einheit].Trim() : "";
                cDepot.Kurs = (sFields.Count() > Global.gCSVFields.KursPreis && Global.gCSVFields.KursPreis > -1) ? sFields[Global.gCSVFields.KursPreis].Trim() : "";
                cDepot.KaufKurs = (sFields.Count() > Global.gCSVFields.KaufPreis && Global.gCSVFields.KaufPreis > -1) ? sFields[Global.gCSVFields.KaufPreis].Trim() : "";
                cDepot.Währung = (sFields.Count() > Global.gCSVFields.Waehrung && Global.gCSVFields.Waehrung > -1) ? sFields[Global.gCSVFields.Waehrung].Trim() : "";
                cDepot.KaufDatum = (sFields.Count() > Global.gCSVFields.KaufDatum && Global.gCSVFields.KaufDatum > -1) ? sFields[Global.gCSVFields.KaufDatum].Trim() : "";
                cDepot.Datum = (sFields.Count() > Global.gCSVFields.KursDatum && Global.gCSVFields.KursDatum > -1) ? sFields[Global.gCSVFields.KursDatum].Trim() : "";
                cDepot.Uhrzeit = (sFields.Count() > Global.gCSVFields.KursZeit && Global.gCSVFields.KursZeit > -1) ? sFields[Global.gCSVFields.KursZeit].Trim() : "";

                cDepot.DatumZeit = (sFields.Count() > Global.gCSVFields.KursDatumZeit && Global.gCSVFields.KursDatumZeit > -1) ? sFields[Global.gCSVFields.KursDatumZeit].Trim() : "";
                cDepot.Boerse = (sFields.Count() > Global.gCSVFields.Boerse && Global.gCSVFields.Boerse > -1) ? sFields[Global.gCSVFields.Boerse].Trim() : "";
                cDepot.OrderNr = (sFields.Count() > Global.gCSVFields.OrderNr && Global.gCSVFields.OrderNr > -1) ? sFields[Global.gCSVFields.OrderNr].Trim() : "";

                cDepot.Art = (sFields.Count() > Global.gCSVFields.Art && Global.gCSVFields.Art > -1) ? sFields[Global.gCSVFields.Art].Trim() : "";
                cDepot.Saldo = (sFields.Count() > Global.gCSVFields.Saldo && Global.gCSVFields.Saldo > -1) ? sFields[Global.gCSVFields.Saldo].Trim() : "";
                if (!(string.IsNullOrEmpty(cDepot.WPName) && string.IsNullOrEmpty(cDepot.WKN)) || !string.IsNullOrEmpty(cDepot.ISIN)) 
                {
                    // A combined date-time column is split only when a separate date or time is
                    // missing.
                    if (Global.gCSVFields.KursDatumZeit > -1)
                    {
                        if (string.IsNullOrEmpty(cDepot.Datum) || string.IsNullOrEmpty(cDepot.Uhrzeit))
                            SplitDepotDatum(cDepot);
                    }
                    else if (Global.gCSVFields.KursDatum > -1)
                    {
                        if (!string.IsNullOrEmpty(cDepot.Datum))
                        {
                            // Dates longer than eight characters are converted directly.
                            if (cDepot.Datum.Length > 8)
                                cDepot.Datum = MibelixProcs.ConvDateString2Hbci(cDepot.Datum);
                            else
                            if (cDepot.Datum.Length == 8 && cDepot.Datum.IndexOf(".") > 0)
                            {
                                // A date like "dd.mm.yy" has "20" inserted before the year, giving
                                // "dd.mm.20yy". It is then converted, and Einheit is set to "%".
                                cDepot.Datum = cDepot.Datum.Substring(0, 6) + "20" + cDepot.Datum.Substring(6);
                                cDepot.Datum = MibelixProcs.ConvDateString2Hbci(cDepot.Datum);
                                cDepot.Einheit = "%";
                            }
                        }
                    }
                    // The exchange name is replaced by its short code.
                    cDepot.Boerse = GetBoerse(cDepot.Boerse);
                    if (!mbMusterdepotImport)
                    {
                        Global.gDepot.Add(cDepot);
                        iCount++;
                    }
                    else
                    {
                        // For that layout, rows whose quantity column holds one of the three total
                        // labels are skipped.
                        if (cDepot.Anzahl != "Depotwert" && cDepot.Anzahl != "Kaufwert" && cDepot.Anzahl != "Veränderung")
                        {
                            Global.gDepot.Add(cDepot);
                            iCount++;
                        }
                    }
                }
                sLine = !sr.EndOfStream ? sr.ReadLine() : "";
            }
            return iCount;
        }

        /// <summary>
        /// Splits "YYYY-MM-DD/hh:mm" into Datum "YYYYMMDD" and Uhrzeit "hhmm00". Values with any
        /// other number of '/' are left unchanged.
        /// </summary>
        private static void SplitDepotDatum(Depot cls)
        {
            string[] strarr = cls.DatumZeit.Split('/');
            if(strarr.Length == 2)
            {
                cls.Datum = strarr[0].Replace("-", "");
                cls.Uhrzeit = strarr[1].Replace(":", "") + "00";
            }
        }

        /// <summary>
        /// Maps exchange names to four-letter codes. Any name containing "XETRA" is first reduced
        /// to "XETRA". Unknown names are cut to four characters, so "Sonstige" gives "Sons", and
        /// shorter names are returned as they are.
        /// </summary>
        public static string GetBoerse(string Bezeichnung)
        {
            if (Bezeichnung.IndexOf("XETRA") > -1) Bezeichnung = "XETRA";
            switch (Bezeichnung)
            {
                case "Tradegate":
                    return "TGAT";
                case "Euronext Amsterdam":
                    return "XAMS";
                case "American Stock Exchange":
                    return "XASE";
                case "ASX Operations PTY Limited":
                    return "XASX";
                case "Athens Stock Exchange":
                    return "XATH";
                case "Barcelona Stock Exchange":
                    return "XBAR";
                case "Berlin":
                    return "XBER";
                case "Bolsa de Valores de Bilbao":
                    return "XBIL";
                case "Stock Exchange of Thailand":
                    return "XBKK";
                case "Boston Stock Exchange":
                    return "XBOS";
                case "Berne Stock Exchange":
                    return "XBRN";
                case "Bremen":
                    return "XBRE";
                case "Euronext Brussles":
                    return "XBRU";
                case "Budapest Stock Exchange":
                    return "XBUD";
                case "XCAG":
                    return "XCAG";
                case "Commodities Exchange Center":
                    return "XCEC";
                case "Chicago Stock Exchange, INC.":
                    return "XCHI";
                case "Copenhagen Stock Exchange":
                    return "XCSE";
                case "Irish Stock Exchange":
                    return "XDUB";
                case "Düsseldorf":
                    return "XDUS";
                case "XESR":
                    return "XESR";
                case "XETRA":
                    return "XETR";
                case "XEUN":
                    return "XEUN";
                case "Fukuoka Stock Exchange":
                    return "XFKA";
                case "Societe du Nouveau Marche":
                    return "XFMN";
                case "Frankfurt":
                    return "XFRA";
                case "Hamburg":
                    return "XHAM";
                case "Hannover":
                    return "XHAN";
                case "The Helsinki Stock Exchange":
                    return "XHEL";
                case "Hong Kong Futures Exchange LTD":
                    return "XHKF";
                case "Hong Kong Stock Exchange LTD":
                    return "XHKG";
                case "Zürich Börse":
                    return "XISM";
                case "Istanbul Stock Exchange":
                    return "XIST";
                case "Jakarta Stock Exchange":
                    return "XJKZ";
                case "Johannesburg Securities Exchange":
                    return "XJSE";
                case "Kuala Lumpur Stock Exchange":
                    return "XKLS";
                case "Korea Stock Exchange":
                    return "XKOR";
                case "XLIL":
                    return "XLIL";
                case "Euronext Lisboa":
                    return "XLIS";
                case "London Stock Exchange":
                    return "XLON";
                case "Luxembourg Stock Exchange":
                    return "XLUX";
                case "Lyon Börse":
                    return "XLYO";
                case "Mid America Commodity Exchange":
                    return "XMAC";
                case "Bolsa de Madrid":
                    return "XMAD";
                case "Euronext Paris - MATIF":
                    return "XMAT";
                case "Borsa Italiana S.P.A.":
                    return "XMIL";
                case "Euronext Paris - MONEP":
                    return "XMON";
                case "Montreal Exchange":
                    return "XMOO";
                case "München":
                    return "XMUN";
                case "Nantes Börse":
                    return "XNAN";
                case "NQLX (NASDAQ LIFFE)":
                    return "XNQL";
                case "New York Stock Exchange":
                    return "XNYS";
                case "New Zealand Stock Exchange":
                    return "XNZE";
                case "OM Stockholm Exchange":
                    return "XOME";
                case "Osaka Securities Exchange":
                    return "XOSE";
                case "Oslo Borsd":
                    return "XOSL";
                case "OTC Bulletin Board":
                    return "XOTC";
                case "Euronext Paris S.A.":
                    return "XPAR";
                case "Philapelphia Board of Trade":
                    return "XPBT";
                case "Philapelphia Stock Exchange":
                    return "XPHL";
                case "Philapelphia Options Exchange":
                    return "XPHO";
                case "Pacific Stock Exchange INC.":
                    return "XPSE";
                case "Sapporo Stock Exchange":
                    return "XSAP";
                case "Singapore Exchange":
                    return "XSES";
                case "Shenzhen Stock Exchange":
                    return "XSHE";
                case "Shanghai Stock Exchange":
                    return "XSHG";
                case "XSSI":
                    return "XSSI";
                case "XSSE":
                    return "XSSE";
                case "XSZO":
                    return "XSZO";
                case "Stuttgart":
                    return "XSTU";
                case "Swiss Exchange":
                    return "XSWX";
                case "Tradepoint Financial Networks PLC":
                    return "XTFN";
                case "Tokyo Stock Exchange":
                    return "XTKS";
                case "Toronto Stock Exchange":
                    return "XTSE";
                case "Bolsa de Valencia":
                    return "XVAL";
                case "Wiener Wertpapierbörse":
                    return "XVIE";
                case "Warsaw Stock Exchange":
                    return "XWAR";
                case "Wiener Börse AG":
                    return "XWBO";
                case "Außerbörslich":
                    return "OTCO";
                case "Börsenplatz vom ausführenden Institut bestimmt (im Heimatmarkt)":
                    return "FREE";
                case "Theoretischer Wert":
                    return "THEO";
                case "Verkäufer":
                    return "VEND";
                default:
                    return Bezeichnung.Length > 4 ? Bezeichnung.Substring(0, 4) : Bezeichnung;
            }
        }
        #endregion

        #region DEPOTUMS
        /// <summary>
        /// Holding transactions reuse ParseDepotCSV. AllocateCSVFields fills the column gaps that
        /// are specific to DepotUms.
        /// </summary>
        public static bool ParseDepotUms(string sFile)
        {
            mFile = sFile;
            bool bOk = false;
            switch (Global.gFormat)
            {
                case Global.eFormat.CSV:
                    bOk = ParseDepotCSV(sFile);
                    break;
            }

            if (bOk && !bZuord && Global.gbShowMBGespImport)
            {
                Global.sImportZahlInfo = "Es wurden " + Global.gDepot.Count().ToString() + " Depotumsätze gefunden.";
            }
            return bOk;
        }
        #endregion

        #region AUTOIMPORT
        /// <summary>
        /// Sets Global.gDB and reports whether an autoimport is configured, meaning a Daten row of
        /// Typ 121 exists. It returns the watched folder and a file filter. If the folder is
        /// missing, a dialog offers either to delete the configuration (Option 1) or to choose a
        /// new folder, which is saved. Cancelling returns false.
        /// </summary>
        public static bool IsAutoImportActivated(Connection db, out string Verzeichnis, out string Filter)
        {
            Global.gDB = db;
            Verzeichnis = "";
            Filter = "";
            using (var rs = new RecordSet("Select * from Daten where Typ = 121", Global.gDB))
            {
                rs.MoveFirst();
                if(rs.EOF)
                {
                    return false;
                }
                int iBankID = rs.GetLong("BankID");
                int iID = rs.GetLong("ID");
                using (var rs1 = new RecordSet("Select * from Daten where ID = " + iBankID.ToString(), Global.gDB))
                {
                    rs1.MoveFirst();
                    if (rs1.EOF)
                    {
                        return false;
                    }
                    string s = rs1.GetValue("Daten");
                    if (s == "") return false;
                    // Fields are split at tabs, and at '§' when the text has no tab.
                    string[] datenarr = s.Split('\t');
                    if (datenarr.Length < 2) datenarr = s.Split('§');
                    // The filter is built from the extension of the fifth field. Example: a fifth
                    // field ending in "name.csv" gives "*.csv".
                    Filter = "*" + Path.GetExtension(datenarr[4]);
                    Verzeichnis = rs.GetValue("Titel");
                    if (!Directory.Exists(Verzeichnis))
                    {
                        frmAutoImport f = new frmAutoImport(Verzeichnis);
                        f.ShowDialog();
                        if (f.DialogResult.Value)
                        {
                            if (f.Option == 1)
                            {
                                Global.gDB.Execute("Delete from Daten where ID = " + iID.ToString());
                                return false;
                            }
                            Verzeichnis = f.Verzeichnis;
                            rs.SetValue("Titel", Verzeichnis);
                            rs.Update();
                            return true;
                        }
                        return false;

                    }
                }
            }
            return true;    
        }

        /// <summary>
        /// Imports every file in the watched folder with DoImport(BankID). Successfully imported
        /// files are deleted, and failed ones stay where they are. The callback receives the counts
        /// of failures and successes and one result line per file.
        /// </summary>
        public static bool DoAutoImport()
        {
            
            try
            {
                Global.gsResult = "";
                Global.gResult = 0;
                using (RecordSet rs = new RecordSet("Select * from Daten where Typ = 121", Global.gDB))
                {
                    rs.MoveFirst();
                    if (rs.EOF)
                    {
                        Global.mCallback (0, 0, "Das Autoimport konnte nicht ermittelt werden!");
                        return false;
                    }
                    // Set so that ParseUms shows no dialogs and skips its post-processing during
                    // the run.
                    Global.IsAutoImport = true;
                    string sFolder = rs.GetValue("Titel");
                    string sTarget = rs.GetValue("Daten");
                    // With Flag 0, no target folder is needed and an imported file is only
                    // deleted. Otherwise it is copied into the target folder first.
                    bool bCopy = rs.GetLong("Flag") == 0;
                    if (!Directory.Exists(sFolder))
                    {
                        MessageBox.Show("Das zu überwachende Verzeichnis '" + sFolder + "' existiert nicht!", "Autoimport ausführen", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return false;
                    }
                    if (!bCopy && !Directory.Exists(sTarget))
                    {
                        MessageBox.Show("Das verschieben Verzeichnis '" + sTarget + "' existiert nicht!", "Autoimport ausführen", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return false;
                    }
                    int iBankID = rs.GetLong("BankID");

                    int iError = 0;
                    int iImpOk = 0;
                    string sListOk = "";
                    string sFile = "";
                    foreach (string s in Directory.EnumerateFiles(sFolder))
                    {
                        // Global.gDateiname is set before each DoImport call.
                        Global.gDateiname = s;
                        sFile = Path.GetFileName(s);
                        if (Global.gfrmImport.g.DoImport(iBankID))
                        {
                            if (!bCopy)
                                File.Copy(s, sTarget + sFile, true); 
                            File.Delete (s);
                            sListOk = sListOk + sFile + ": " + Global.gsInfo + "\r\n";
                            iImpOk++;
                        }
                        else
                        {
                            sListOk = sListOk + sFile + ": konnte nicht importiert werden!\r\n";
                            iError++;
                        }
                    }

                    if(Global.mCallback != null)
                        Global.mCallback(iError, iImpOk, sListOk);
                    Global.gsResult = AutoImportResult();
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show("Ein Fehler ist aufgetreten!\r\n" + ex.ToString(), "Autoimport ausführen", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            Global.IsAutoImport = false;
            return true;
        }

        /// <summary>
        /// Sets gResult to 1 and returns a name for row and payment imports. Any other import type
        /// gives 0 and "".
        /// </summary>
        private static string AutoImportResult()
        {
            switch (Global.gImport)
            {
                case Global.eImport.Umsätze:
                    Global.gResult = 1;
                    return ("Umsätze");
                case Global.eImport.Zahlung:
                    Global.gResult = 1;
                    if (Global.IsAutoSammelImport)
                        return ("Sammel");
                    return ("Einzel");
            }
            Global.gResult = 0;
            return "";
        }
        #endregion
        #region DATEN
        /// <summary>
        /// Splits a row at Global.gTrennzeichen into a fixed array of 170 slots. Unused slots stay
        /// null, and the slot after the last field is "". A delimiter inside a quoted field stays
        /// in the field. Example: x;"a;1";c gives "x", "a;1", "c". With bAnzFields true, every
        /// field also increments gAnzahlCSVFields. Any exception ends parsing and keeps the fields
        /// found so far.
        /// </summary>
        private static string[] SplittLine(string s, bool bAnzFields = false)
        {
            string[]    sarr = new string[170];
            int         iPos    = 0;
            int         iPos2   = 0;
            // When there are fewer quotes than fields and the line starts with a quote, that first
            // quote is removed, and a last quote as well if present.
            int         iAnf    = s.Count(f => f == '"');
            if (iAnf < Global.gAnzahlCSVFields && iAnf > 0)
            {
                if (s.Substring(0, 1) == "\"")
                {
                    s = s.Substring(1);
                    if (s.Substring(s.Length - 1, 1) == "\"")
                    {
                        s = s.Substring(0, s.Length - 1);
                    }
                }
            }
            try
            {
                while (s != "")
                {
                    if (bAnzFields)
                        Global.gAnzahlCSVFields++;
                    iPos++;
                    if (s.Substring(0, 1) == "\"")
                    {
                        // A quoted field ends at a quote followed by the delimiter. Quotes inside
                        // the field are removed.
                        iPos2 = s.IndexOf("\"" + Global.gTrennzeichen, 1);
                        if (iPos2 > -1)
                        {
                            sarr[iPos - 1] = s.Substring(1, iPos2 - 1).Replace("\"", ""); ;
                            s = s.Substring(iPos2 + 1);
                            if (Global.gTrennzeichen == "")
                            {
                                iPos2 = s.IndexOf("\"");
                                s = s.Substring(iPos2);
                            }
                            else
                            {
                                // The delimiter after the closing quote is skipped. A quoted field
                                // at the end of the line ends the parsing here.
                                if (s[0] == Global.gTrennzeichen[0]) s = s.Substring(1);
                                    // dann sind wir mit dem Parsen fertig und können an der Schleife vorbei gehen
                                else if (s == "") return sarr;
                            }
                        }
                        else
                        {
                            // A closing quote that is not followed by a delimiter makes the rest
                            // of the line one last field without quotes. Example: "ab"c;d gives
                            // abc;d.
                            iPos2 = s.IndexOf("\"", 1);
                            if (iPos2 > -1)
                            {
                                sarr[iPos - 1] = s.Replace("\"", ""); ;
                                s = "";
                            }
                            else
                            {
                                if (iPos == 0)
                                {
                                    sarr[iPos - 1] = s.Replace("\"", "");
                                    s = "";
                                }
                                else
                                {
                                    // With no closing quote at all, the quotes are dropped and the
                                    // same slot is parsed again as an unquoted field.
                                    s = s.Replace("\"", "");
                                    iPos--;
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no delimiter, the whole line becomes one field.
                        if (Global.gTrennzeichen == "")
                        {
                            sarr[iPos - 1] = s;
                            s = "";
                        }
                        else
                        {
                            iPos2 = s.IndexOf(Global.gTrennzeichen);
                            if (iPos2 > -1)
                            {
                                sarr[iPos - 1] = s.Substring(0, iPos2);
                                s = s.Substring(iPos2 + 1);
                            }
                            else
                            {
                                sarr[iPos - 1] = s;
                                s = "";
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            sarr[iPos] = "";
            return sarr;
        }

        /// <summary>
        /// Opens the file as UTF-8 for screenscraping, for CAMT or when gbUTF8 is set, and
        /// otherwise with Encoding.Default. This StreamReader constructor also follows a byte-order
        /// mark at the start of the file. If opening fails, a message is shown and null is
        /// returned, which every caller checks.
        /// </summary>
        private static StreamReader GetStreamReader(string sFile)
        {
            try
            {
                if (Global.gbUTF8 || Global.gImport == Global.eImport.Screenscraping || Global.gFormat == Global.eFormat.CAMT)
                    return new StreamReader(sFile, Encoding.UTF8);
                else
                    return new StreamReader(sFile, Encoding.Default);                
            }
            catch
            {
                MessageBox.Show("Konnte die Importdatei nicht öffnen. Bitte überprüfen Sie, ob die Datei bereits geöffnet ist", "Import", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return null;
            }
        }

        /// <summary>
        /// Clears a closing balance when the next row repeats it and has an amount, so only the
        /// last of a run keeps it. Example: balances 100, 100, 80 become "", 100, 80.
        /// </summary>
        private static void CheckUmsSaldo()
        {
            string s = Global.gUms[0].SchlussSaldo.Wert;
            string sNext = "";
            for (int i = 1; i < Global.gUms.Count; i++)
            {
                sNext = Global.gUms[i].SchlussSaldo.Wert;
                if (sNext == s)
                {
                    if (Global.gUms[i].Betrag.Wert != "") Global.gUms[i - 1].SchlussSaldo.Wert = "";
                }
                s = sNext;
            }
        }

        /// <summary>
        /// Multiplies the amount, and any non-empty balances, of every DEM row by kurs and relabels
        /// them as EUR. The product is written with double.ToString, so it keeps all of its digits
        /// and the current culture's decimal separator. Returns whether any row was converted.
        /// </summary>
        private static bool CheckUmsWaehrung()
        {
            double kurs = 0.5105166428425566;
            bool b = false;
            double d = 0;
            foreach (MibelixUmsatz cUms in Global.gUms)
            {
                if (cUms.Betrag.Waehrung == "DEM")
                {
                    b = true;
                    d = MibelixProcs.BetragWert(cUms.Betrag.Wert) * kurs;
                    cUms.Betrag.Wert = d.ToString();
                    cUms.Betrag.Waehrung = "EUR";
                    if (cUms.AnfangsSaldo.Wert != "")
                    {
                        d = MibelixProcs.BetragWert(cUms.AnfangsSaldo.Wert) * kurs;
                        cUms.AnfangsSaldo.Wert = d.ToString();
                        cUms.AnfangsSaldo.Waehrung = "EUR";
                    }
                    if (cUms.SchlussSaldo.Wert != "")
                    {
                        d = MibelixProcs.BetragWert(cUms.SchlussSaldo.Wert) * kurs;
                        cUms.SchlussSaldo.Wert = d.ToString();
                        cUms.SchlussSaldo.Waehrung = "EUR";
                    }
                }
            }
            return b;

        }

        /// <summary>
        /// After Global.CleanVWZ, "&lt;BR&gt;" is turned into a tab.
        /// </summary>
        private static string CleanVWZ(string sVWZ)
        {
            sVWZ = Global.CleanVWZ(sVWZ);
            return sVWZ.Replace("<BR>", "\t");
        }

        /// <summary>
        /// Maps sequence synonyms, compared in upper case, to OOFF, RCUR, FNAL or FRST, checked in
        /// that order. Example: "w" gives "RCUR" and "1" gives "OOFF". Unknown text is returned
        /// unchanged in its original case, and null gives "" through the catch.
        /// </summary>
        public static string GetSequenz(string seq)
        {
            try
            {
                string sSeq = seq.ToUpper();
                if (Array.IndexOf(Seq_OOFF, sSeq) > -1) seq = "OOFF";
                else if (Array.IndexOf(Seq_RCUR, sSeq) > -1) seq = "RCUR";
                else if (Array.IndexOf(Seq_FNAL, sSeq) > -1) seq = "FNAL";
                else if (Array.IndexOf(Seq_FRST, sSeq) > -1) seq = "FRST";
            }
            catch
            {
                return "";
            }
            return seq;
        }

        /// <summary>
        /// Holds the path last passed to one of the Parse entry points.
        /// </summary>
        private static string mFile = "";
        /// <summary>
        /// LfdNr of the current split group. AddUmsaetze compares it to start a new main row and
        /// clears it when a group ends.
        /// </summary>
        private static string mLaufNr = "";
        /// <summary>
        /// Running number for LaufNr. It is reset only by ParseUmsCSV and ParseUmsQIF.
        /// </summary>
        private static int iLfdNr = 0;
        /// <summary>
        /// True after a failed column mapping in CheckCSV, and cleared at the start of every
        /// CheckCSV call.
        /// </summary>
        private static bool bZuord = false;
        /// <summary>
        /// True when GetCSVHeaderLine found no known layout, so that ParseUmsCSV reads the rows
        /// from the first line of the file.
        /// </summary>
        private static bool mHeader = false;
        /// <summary>
        /// Turns on line joining in ReadLine. It is set by ParseUms, ParseZahlung, ParseZahlungCSV,
        /// ParseAusland and IsMilesAndMore; the other imports keep the last value set.
        /// </summary>
        private static bool mbLF = true;
        /// <summary>
        /// Set only for the first layout recognized by IsBarclay. It makes GetBetrag check the type
        /// column.
        /// </summary>
        private static bool mbCheckBetragType = false;
        /// <summary>
        /// Set by GetCSVHeaderLine for the holdings layout. It makes AddDepot skip the total rows.
        /// </summary>
        private static bool mbMusterdepotImport = false;

        /// <summary>
        /// The synonym lists are compared after ToUpper, so every entry has to be in upper case.
        /// </summary>
        public static string[] Seq_FRST = new string[] { "ERSTMALIG", "FRST", "E", "FIRST" };
        public static string[] Seq_OOFF = new string[] { "EINMALIG", "OOFF", "1" };
        public static string[] Seq_RCUR = new string[] { "WIEDERKEHREND", "RCUR", "W" };
        public static string[] Seq_FNAL = new string[] { "LETZTMALIG", "FNAL", "L","FINAL", "LAST"  };

        /// <summary>
        /// Set by IsAmex and reset only in GetCSVHeaderLine, so an import that skips header
        /// detection keeps the last value.
        /// </summary>
        public static bool bIsAmex = false;
        #endregion


    }
}
