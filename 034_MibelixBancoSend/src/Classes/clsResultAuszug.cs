/*
 * Handles the bank's replies to statement orders. For each HIEKA or HIEKP answer segment it
 * extracts the year, number, period, format and content (STA text or PDF bytes) into a
 * clsAuszugsDaten. It then writes that either as a file under the statement folder or into the
 * Auszüge table, and creates or updates a matching Auszüge row. ResultEKA and ResultEKP decide the
 * store once per reply, resolve the folder and the relative-path base, parse and save each segment
 * in order, and finally call AuszugSetNext. ResultKAU merges statement overview segments into
 * Auszüge rows. rsAufträge must already be positioned on the order's row, since BestandID,
 * KontoID, AusfTag and AusfDatum are read from its current row.
 */
namespace Mibelix.Banco.Send.Classes
{
    using System;
    using System.IO;
    using System.Windows;

    using Mibelix.Banco.Db;
    using Mibelix.Banco.Hbci;
    using Mibelix.Banco.Parser;
    using Mibelix.Banco.Procs;
    using Mibelix.Banco.Option;
    using Log = Mibelix.Banco.Send.Log;

    /// <summary>
    /// Holds no state of its own; everything shared between the methods travels through parameters,
    /// the record sets passed in, and Global.Db.
    /// </summary>
    internal static class clsResultAuszug
    {
        /// <summary>
        /// Antwort auf Anforderung des elektronischen Kontoauszugs per ftp
        /// </summary>
        /// <param name="auftr"></param>
        /// <param name="KontoID"></param>
        /// <param name="rsAufträge"></param>
        public static void ResultEKA(MibelixHbciAuftrag auftr, int KontoID, RecordSet rsAufträge)
        {
            // Stays empty when statements go into the database; SaveAuszug only reads it on the
            // file path.
            string PfadAuszugRoot = "";
            // An empty reply does nothing at all, including no rescheduling through AuszugSetNext.
            if (auftr.AntwortSegmente.Count > 0)
            {
                Log.Add(" ResultEKA: Auszüge: " + auftr.AntwortSegmente.Count.ToString());
                // The flag is read once per reply, so every statement of one reply goes to the
                // same store.
                bool SaveInDB = Mibelix.Banco.Option.BralaLia.GetFlag(BralaLia.mibelixFlags.AuszgSaveInDB);  // true = Datenbank
                Log.Add(" SaveInDB= " + SaveInDB.ToString());

                if (!SaveInDB)  // Pfad
                {
                    // If the configured folder is missing, the user is told and the program path
                    // is used instead; calling this once per reply keeps that message from
                    // repeating for each segment.
                    PfadAuszugRoot = GetAuszugPfadRoot();
                }

                // Base for the relative paths stored in Auszüge.Auszug in file mode; it is read in
                // database mode too but is not used for the stored value there.
                string PfadRelativeTo = AuszugRootLesen();
                Log.Add(" Pfad Root Rel To= " + PfadRelativeTo);


                // The index i reaches SaveAuszug as AzNr; only the segment at index 0 may update
                // the order's existing statement entry.
                for (var i = 0; i < auftr.AntwortSegmente.Count; i++)
                {
                    MibelixSegment segR = auftr.AntwortSegmente[i];
                    if (segR.Kennung == "HIEKA")
                    {
                        clsAuszugsDaten daten;
                        // Creates a fresh daten for this segment, falling back to order data and
                        // bank messages for year and number when the segment has none.
                        ResultEKASegment(i, segR, out daten, auftr);    // EKAOutDat
                        SaveAuszug(i, daten, auftr, SaveInDB, PfadAuszugRoot, PfadRelativeTo, rsAufträge);
                    }
                    else
                    {
                        Log.Add("Falsches Antwort-Segment: " + segR.Kennung);
                    } // ist immer nur 1x HIEKA

                }

                // Runs once, after every segment of the reply has been saved.
                AuszugSetNext(rsAufträge, KontoID);
            }
        } // ResultEKA

        /// <summary>
        /// Builds the file name, writes the file when not saving into the database, then creates or
        /// updates the Auszüge row; AzNr is the segment's index in the reply.
        /// </summary>
        private static void SaveAuszug(int AzNr, clsAuszugsDaten daten, MibelixHbciAuftrag auftr
                                       , bool SaveInDB, string PfadAuszugRoot, string PfadRelativeTo
                                       , RecordSet rsAufträge)
        {
            // Remains empty in database mode and is passed on to the entry methods, which only use
            // it in file mode.
            string PfadAuszug = "";
            Log.Add(" Auszug#" + AzNr.ToString() + "  Nr=" + daten.Nummer.ToString()
                               + " Von/Bis=" + daten.VonDatum + "/" + daten.BisDatum);

            // *** Auszug schreiben      
            // Plan A: Nummer aus Jahr und Nummer
            string dateiname;
            // The account number comes from the order data itself, not from the KontoID parameter
            // of the caller.
            string kontoNr = auftr.AuftragsDaten.Konto.Nummer;
            string StaName;
            // Name cases: without a number the period forms the name; numbers below 1000 are
            // padded to three digits (7 becomes 007), and larger ones are used as they are (1234
            // stays 1234).
            if (daten.Nummer == 0)
            {
                StaName = kontoNr + "_" + daten.VonDatum + "_" + daten.BisDatum;
                // The name is already fixed from the period; an 8-character VonDatum then gives
                // its 5th and 6th characters (marked as month) as the number, e.g. "xxxx03xx"
                // gives 3. CreateAuszugEintrag therefore searches by number instead of always
                // appending.
                if (daten.VonDatum.Length == 8)
                    daten.Nummer = MibelixProcs.StringToInt(daten.VonDatum.Substring(4, 2));   // Monat zur Kennung
            }
            else if (daten.Nummer < 1000)
            {
                StaName = kontoNr + "_" + daten.Jahr + "_" + daten.Nummer.ToString().PadLeft(3, '0');
            }
            else
            {
                StaName = kontoNr + "_" + daten.Jahr + "_" + daten.Nummer.ToString();
            }

            // Format 3 means PDF content, which ResultEKP always sets; every other format is saved
            // with the .sta extension.
            if (daten.Format == 3) dateiname = StaName + ".pdf"; else dateiname = StaName + ".sta";

            int BestandID, KontoID_;
            if (!SaveInDB)
            {
                PfadAuszug = GetAuszugPfad(PfadAuszugRoot, kontoNr);

                if (File.Exists(PfadAuszug + dateiname))
                {
                    Log.Add("   Datei existiert: " + dateiname);
                    MessageBoxResult erg;
                    // With several answer segments the user is not asked; a clash always leads to
                    // a suffixed name, so one run neither prompts repeatedly nor replaces earlier
                    // files.
                    if (auftr.AntwortSegmente.Count > 1) { erg = MessageBoxResult.No; }
                    else
                    {
                        erg = BralaLia.MsgBox("Die Datei '" + dateiname + "' existiert bereits. Möchten Sie dies überschreiben?"
                                              , "Kontoauszug"
                                              , MessageBoxButton.YesNo, MessageBoxImage.Question);
                        Log.Add("   Überschreiben? : " + erg.ToString());
                    }

                    if (erg == MessageBoxResult.No)
                    {
                        // Tries suffixes _1 to _99 until a name is free; if N.sta and N_1.sta
                        // exist the result is N_2.sta. After 99 tries the name ending in _99 is
                        // kept, whether or not it exists; a Yes answer keeps the original name, so
                        // that file is written over.
                        var i = 0;
                        while (File.Exists(PfadAuszug + dateiname) && i < 99)
                        {
                            i++;
                            if (daten.Format == 3) dateiname = StaName + "_" + i.ToString() + ".pdf"; else dateiname = StaName + "_" + i.ToString() + ".sta";
                        }
                    }
                }
                Log.Out(dateiname + " speichern");


                Log.Add(" Auszug speichern: " + PfadAuszug + dateiname);
                try
                {
                    if (daten.Format == 1)
                    {
                        // Format 1 is saved as text with a fixed prefix in front of the STA data;
                        // other STA text is saved as is, and PDF data is written as raw bytes.
                        File.WriteAllText(PfadAuszug + dateiname, "MIBELIXBanCo_EKA-1" + daten.sta);
                    }
                    else if (daten.pdf == null && daten.sta != null)
                    {
                        File.WriteAllText(PfadAuszug + dateiname, daten.sta);
                    }
                    else
                    {
                        // A missing PDF is reported before the write; the write is still
                        // attempted, and any exception from it is logged and shown by the catch
                        // below.
                        if (daten.pdf == null)
                        {
                            MessageBox.Show("Übermittelter Auszug ist leer", "ResultEKP", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                        File.WriteAllBytes(PfadAuszug + dateiname, daten.pdf);
                    }
                }
                catch (Exception err)
                {
                    Log.Add("File.Write: " + err.ToString());
                    MessageBox.Show("Auszug konnte nicht als Datei geschrieben werden:\n" + err.Message);
                }
            }
            // BestandID and KontoID come from the current row of the order record set; a BestandID
            // of 0 means no existing statement entry is tied to the order, so one is looked up or
            // created. The entry belongs to the first statement of the reply only; further
            // statements are looked up or created the same way, so they do not overwrite it.
            BestandID = rsAufträge.GetLong("BestandID");
            KontoID_ = rsAufträge.GetLong("KontoID");

            // Example: a reply with three HIEKA segments on an order whose BestandID is 12 updates
            // entry 12 from segment 0 and runs CreateAuszugEintrag for segments 1 and 2.
            if (BestandID == 0 || AzNr > 0)
            {
                Log.Add("   BestandID = 0");
                CreateAuszugEintrag(KontoID_, daten, dateiname, SaveInDB, PfadRelativeTo, PfadAuszug);
            }
            else
            {
                Log.Add("   BestandID <> 0");
                UpdateAuszugEintrag(BestandID, SaveInDB, daten, PfadRelativeTo, PfadAuszug, dateiname);
            }
        }

        /// <summary>
        /// Reuses an Auszüge row with the same account, number, year and period, or appends one
        /// with the next ID. In both cases it stores the content or the relative path plus format,
        /// name and flags.
        /// </summary>
        private static void CreateAuszugEintrag(int KontoID, clsAuszugsDaten daten, string Datei
                                                , bool SaveInDB, string PfadRelativeTo, string PfadAusz)
        {
            bool NEU = false;
            RecordSet rsAuszug = new RecordSet();
            Log.Add(" CreateAuszugEintrag: Nummer=" + daten.Nummer.ToString()
                   + " / Jahr=" + daten.Jahr + " / DatumVon=" + daten.VonDatum + " / DatumBis=" + daten.BisDatum);

            // Without a number the query only opens the account's rows; NEU forces a new row
            // whatever rows already exist.
            if (daten.Nummer == 0)
            {
                rsAuszug.Open("SELECT * FROM Auszüge WHERE KontoID = " + KontoID.ToString(), Global.Db);
                NEU = true;
            }
            else
            {
                rsAuszug.Open("SELECT * FROM Auszüge WHERE KontoID = " + KontoID.ToString()
                    + " AND AuszugsNummer = " + daten.Nummer.ToString(), Global.Db);

                // A row matches only with the same Jahr and, when its DatumBis is not empty,
                // identical DatumVon and DatumBis; rows with empty DatumBis never match. The break
                // leaves the record set on the matched row, so the setters below change it, while
                // reaching the end sets NEU.
                while (!rsAuszug.EOF)
                {
                    if (rsAuszug.GetValue("Jahr") == daten.Jahr)
                    {
                        string dbvon = rsAuszug.GetValue("DatumVon");
                        string dbbis = rsAuszug.GetValue("DatumBis");
                        Log.Add("  DB: ID: " + rsAuszug.GetLong("ID").ToString() + " / DatumVon: " + dbvon + " / DatumBis : " + dbbis);
                        if (dbbis != "")
                        { // Datum in DB vorhanden
                            if (dbvon == daten.VonDatum && dbbis == daten.BisDatum)
                            {
                                Log.Add("   Eintrag gefunden");
                                break;
                            }
                        }
                    }
                    rsAuszug.MoveNext();
                }
                NEU = rsAuszug.EOF;
            }

            if (NEU)
            {
                // The new ID is one more than clsDb.FindLastID returns for the table; it is
                // assigned here, not by the database.
                int ID = clsDb.FindLastID("Auszüge") + 1;
                Log.Add("   Neuer Eintrag in DB mit ID " + ID.ToString());
                rsAuszug.AddNew();
                rsAuszug.SetLong("ID", ID);
                rsAuszug.SetLong("KontoID", KontoID);
                rsAuszug.SetLong("Auszugsnummer", daten.Nummer);
                rsAuszug.SetValue("Jahr", daten.Jahr);
                rsAuszug.SetLong("Abholung", daten.Abholung);
                // Only new rows get Quittung 1, Erstellart "Internet", Abholung and the two info
                // texts; a reused row keeps its values for these.
                rsAuszug.SetLong("Quittung", 1);
                rsAuszug.SetValue("DatumVon", daten.VonDatum);
                rsAuszug.SetValue("DatumBis", daten.BisDatum);
                rsAuszug.SetValue("Erstellart", "Internet");
                rsAuszug.SetValue("InfoRechnung", daten.InfoRech);
                rsAuszug.SetValue("InfoKunde", daten.InfoKunde);
            }

            // The fields from here on are written for new and reused rows alike, so a matching
            // entry gets the new content, format and name.
            if (SaveInDB)
            {
                rsAuszug.SetLong("InDB", 1);
                // PDF bytes are stored as Base64 text in the Auszug column and STA text as
                // received; with a null pdf the Auszug column is not written for a PDF statement.
                if (daten.Format == 3)
                {
                    if (daten.pdf == null)
                    {
                        MessageBox.Show("Übermittelter pdf-Auszug ist leer", "CreateAuszugEintrag", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else
                    {
                        rsAuszug.SetValue("Auszug", Convert.ToBase64String(daten.pdf));
                    }
                }
                else
                {
                    rsAuszug.SetValue("Auszug", daten.sta);
                }
            }
            else
            {
                rsAuszug.SetLong("InDB", 0);
                // In file mode the column holds the file's path relative to the root that
                // AuszugRootLesen returned.
                rsAuszug.SetValue("Auszug", Mibelix.Banco.Option.BralaLia.GetRelativePath(PfadAusz + Datei, PfadRelativeTo));
            }
            rsAuszug.SetLong("Format", daten.Format);
            rsAuszug.SetValue("Auszugname", Datei);
            // Every entry created or updated here or in UpdateAuszugEintrag gets Flags 128.
            rsAuszug.SetLong("Flags", 128);
            rsAuszug.Update();
            rsAuszug.Close();
        }

        /// <summary>
        /// Rewrites content or path, format, name, flags and period of the row whose ID is
        /// BestandID; number and year of that row are left as they are.
        /// </summary>
        private static void UpdateAuszugEintrag(int BestandID, bool SaveInDB, clsAuszugsDaten daten, string PfadRelativeTo, string PfadAusz, string Datei)
        {
            RecordSet rsAuszug = new RecordSet("SELECT * FROM Auszüge WHERE ID = " + BestandID.ToString(), Global.Db);

            // Nothing happens, not even a message, unless State() returns 1.
            if (rsAuszug.State() == 1)
            {
                if (!rsAuszug.EOF)
                {
                    if (SaveInDB)
                    {
                        rsAuszug.SetLong("InDB", 1);
                        // Unlike CreateAuszugEintrag, the content type is chosen by whether sta is
                        // empty rather than by Format: a null or empty sta stores pdf as Base64.
                        if (String.IsNullOrEmpty(daten.sta))
                        {
                            rsAuszug.SetValue("Auszug", Convert.ToBase64String(daten.pdf));
                        }
                        else
                        {
                            rsAuszug.SetValue("Auszug", daten.sta);
                        }
                    }
                    else
                    {
                        rsAuszug.SetLong("InDB", 0);
                        rsAuszug.SetValue("Auszug", Mibelix.Banco.Option.BralaLia.GetRelativePath(PfadAusz + Datei, PfadRelativeTo));
                    }
                    rsAuszug.SetLong("Format", daten.Format);
                    rsAuszug.SetValue("Auszugname", Datei);
                    rsAuszug.SetLong("Flags", 128);
                    rsAuszug.SetValue("DatumVon", daten.VonDatum);
                    rsAuszug.SetValue("DatumBis", daten.BisDatum);
                    rsAuszug.Update();
                }
                else MessageBox.Show("Fehler: DB-Eintrag nicht gefunden. ID = " + BestandID.ToString(), "HbSend: ResultEKA/EKP: UpdateAuszugEinrag");
                rsAuszug.Close();
            }
        }

        /// <summary>
        /// Setzt das nächste Auszugsdatum, wenn der Auftrag nur einmal ausgeführt werden sollte.
        /// </summary>
        /// <remarks>Tag: 
        /// Zahl > 0 = Abstand in Tagen von heute
        /// Zahl &lt;= 0 = Tag im Monat
        /// Wenn Tag zu groß ist, wird auf den 28. gesetzt
        /// </remarks>
        private static void AuszugSetNext(RecordSet rsAufträge, int KontoID)
        {
            // Only orders with AusfTag 0 and an empty AusfDatum count as one-time orders; for all
            // others the account's dates stay unchanged.
            if (rsAufträge.GetLong("AusfTag") == 0 && rsAufträge.GetValue("AusfDatum") == "")   // einzelner Auftrag
            {
                RecordSet rsKonto = new RecordSet();
                if (clsDb.SucheKontoByID(KontoID, rsKonto))
                {
                    // AuszugDatum records today in the form produced by MibelixProcs.TodayHbci.
                    rsKonto.SetValue("AuszugDatum", MibelixProcs.TodayHbci());
                    Log.Add("   AuszugTurnus = " + rsKonto.GetLong("AuszugTurnus").ToString());

                    DateTime nachdm;
                    int zahl = rsKonto.GetLong("AuszugTurnus");
                    // Example: an AuszugTurnus of 7 sets the next date to today plus 7 days.
                    if (zahl > 0)                          // positive Zahl sind Tage
                    {
                        nachdm = DateTime.Today.AddDays(zahl);
                    }
                    else                                // negative Zahl ist Tag im Monat
                    {
                        int tagderzahlung = Math.Abs(zahl);
                        // 0 becomes day 1 and -31 becomes day 28. A day not after today's day
                        // moves to next month: with -15 on the 20th the result is the 15th of next
                        // month, on the 10th the 15th of this month. The 28 cap keeps the DateTime
                        // below valid in every month.
                        if (tagderzahlung < 1) tagderzahlung = 1; else if (tagderzahlung > 28) tagderzahlung = 28;
                        if (tagderzahlung <= DateTime.Today.Day) nachdm = DateTime.Today.AddMonths(1); else nachdm = DateTime.Today;
                        nachdm = new DateTime(nachdm.Year, nachdm.Month, tagderzahlung);
                    }
                    Log.Add("   AuszugNext = " + Convert.ToString(nachdm));

                    // Update writes AuszugDatum and AuszugNext together; the account record set is
                    // closed afterwards.
                    rsKonto.SetValue("AuszugNext", MibelixProcs.ConvDate2Hbci(nachdm));
                    rsKonto.Update();
                    rsKonto.Close();
                }
                else
                {
                    // An unknown account is only logged; no exception and no message box.
                    Log.Add("AuszugSetNext : Konto nicht gefunden");
                }
            }
        }
        #region ### EKP ###
        /// <summary>
        /// Same flow as ResultEKA for HIEKP segments; eKPindex lets each segment take its year and
        /// number from the next unused 3900 message.
        /// </summary>
        public static void ResultEKP(MibelixHbciAuftrag auftr, int KontoID, RecordSet rsAufträge)
        {
            string PfadAuszugRoot = "";
            if (auftr.AntwortSegmente.Count > 0)
            {
                Log.Add(" ResultEKP: Auszüge: " + auftr.AntwortSegmente.Count.ToString());
                bool SaveInDB = Mibelix.Banco.Option.BralaLia.GetFlag(BralaLia.mibelixFlags.AuszgSaveInDB);
                Log.Add(" SaveInDB= " + Convert.ToString(SaveInDB));

                if (!SaveInDB) // Pfad
                {
                    PfadAuszugRoot = GetAuszugPfadRoot();
                }

                string PfadRelativeTo = AuszugRootLesen();

                // Start index in auftr.Meldungen.Items for the next 3900 search; ResultEKPSegment
                // moves it past each message it uses, so two segments without a year take the
                // first and the second fitting message.
                int eKPindex = 0;
                for (var i = 0; i < auftr.AntwortSegmente.Count; i++)
                {
                    MibelixSegment segR = auftr.AntwortSegmente[i];
                    if (segR.Kennung == "HIEKP")    // ekpOutDat
                    {
                        clsAuszugsDaten daten;
                        ResultEKPSegment(i, segR, out daten, auftr, ref eKPindex);
                        SaveAuszug(i, daten, auftr, SaveInDB, PfadAuszugRoot, PfadRelativeTo, rsAufträge);
                    }
                    else
                    {
                        Log.Add("Falsches Antwort-Segment: " + segR.Kennung);
                    }

                }
                AuszugSetNext(rsAufträge, KontoID);
            }
        } // ResultEKP
        #endregion
        #region ### Auszugpfad ###
        /// <summary>
        /// Returns the configured statement folder; if it does not exist, the user is told and the
        /// program path is returned without checking it.
        /// </summary>
        private static string GetAuszugPfadRoot()
        {
            string PfadRoot = BralaLia.GetSetting(BralaLia.mibelixSettings.Auszug);
            Log.Add(" Pfad: " + PfadRoot);
            if (!Directory.Exists(PfadRoot)) // Angegebenes Verzeichis prüfen
            {
                Log.Out("Der Pfad " + PfadRoot + "für neue Kontoauszüge existiert nicht!");
                Log.Out("Auszug wird in " + BralaLia.GetSetting(BralaLia.mibelixSettings.ProgPath) + " geschrieben.");
                MessageBox.Show("Der Pfad \n" + PfadRoot + "\nfür neue Kontoauszüge existiert nicht!" + Environment.NewLine
                                +"Der Auszug wird in\n" + BralaLia.GetSetting(BralaLia.mibelixSettings.ProgPath) + "\ngespeichert.\n\n"
                               +"Bitte prüfen Sie den eingestellten Pfad über 'Mehr' bei 'Kontoauszüge'.",
                                "Kontoauszug speichern",
                                MessageBoxButton.OK, MessageBoxImage.Information);
                PfadRoot = BralaLia.GetSetting(BralaLia.mibelixSettings.ProgPath);
            }
            return PfadRoot;
        }

        /// <summary>
        /// Pfad für den Kontoauszug, ggf. mit Unterverzeichnis je Konto
        /// </summary>
        private static string GetAuszugPfad(string PfadRoot, string KontoNr)
        {
            // A trailing backslash is added so names can be appended directly; "X" becomes "X\".
            if (!PfadRoot.EndsWith("\\")) { PfadRoot += "\\"; }
            string PfadAuszug = PfadRoot;
            // With AuszgUseSubDir set, each account gets a subfolder named by its account number,
            // created on demand; if it still does not exist afterwards, the root is used.
            if (BralaLia.Flag.AuszgUseSubDir)
            {
                PfadAuszug += KontoNr + "\\";
                Log.Out(PfadAuszug);
                if (!Directory.Exists(PfadAuszug))
                {
                    Directory.CreateDirectory(PfadAuszug);
                    if (!Directory.Exists(PfadAuszug))
                    {
                        Log.Out("### Pfad für Kontoauszug konnte nicht erstellt werden");
                        PfadAuszug = PfadRoot;
                    }
                }
            }
            return PfadAuszug;
        }
        #endregion

        // -------------------------
        public static void ResultKAU(MibelixHbciAuftrag auftr, int KontoID)
        {
            // Merges statement overview segments into the account's Auszüge rows. For each segment
            // it finds the row with the same year and number or appends one, then sets number,
            // year, Abholung, Quittung and Erstellart.
            Log.Add("ResultKAU: Count = " + auftr.AntwortSegmente.Count.ToString());
            if (auftr.AntwortSegmente.Count > 0)
            {
                RecordSet rsOut = new RecordSet("SELECT * FROM Auszüge WHERE KontoID = " + KontoID.ToString(), Global.Db);
                // Read once and counted up locally, so several new rows from one reply get
                // consecutive IDs.
                int LastBestand = clsDb.FindLastID("Auszüge");

                if (rsOut.State() == 1)
                {
                    foreach (MibelixSegment seg in auftr.AntwortSegmente)
                    {
                        int Nr = seg.GetIntValue(Elements.Auszugsnummer);
                        string Jahr = seg.GetValue(Elements.Auszugsjahr);

                        // The scan restarts at the first row for every segment; an empty record
                        // set goes straight to appending.
                        if (!rsOut.EOF)
                        {
                            rsOut.MoveFirst();
                            while (!rsOut.EOF)
                            {
                                if (rsOut.GetValue("Jahr") == Jahr && rsOut.GetLong("Auszugsnummer") == Nr)
                                {
                                    break;
                                }
                                rsOut.MoveNext();
                            }
                        }
                        // Ending at EOF means no match; the new row gets an empty Auszug and
                        // Auszugname, since the overview carries no statement content.
                        if (rsOut.EOF)
                        {
                            rsOut.AddNew();
                            LastBestand++;
                            rsOut.SetLong("ID", LastBestand);
                            rsOut.SetValue("Auszug", "");
                            rsOut.SetValue("Auszugname", "");
                            rsOut.SetLong("KontoID", KontoID);
                        }
                        rsOut.SetLong("Auszugsnummer", Nr);
                        rsOut.SetValue("Jahr", Jahr);
                        int Abl = 0;
                        // Abholung becomes 1 only for the value "J" and 0 for anything else.
                        if (seg.GetValue(Elements.Abholung) == "J") Abl = 1;
                        rsOut.SetLong("Abholung", Abl);
                        rsOut.SetLong("Quittung", seg.GetIntValue(Elements.Quittungsmittel));
                        rsOut.SetValue("Erstellart", seg.GetValue(Elements.Erstellart));
                    }
                    // Update is called once after all segments, not once per segment.
                    rsOut.Update();
                    rsOut.Close();
                }
                else Log.Out("FEHLER: ResultKAU: rs.Open : State = not open");
            }
        }

        /// <summary>
        /// Returns the ID of the account's row with the given year and number, or 0 when there is
        /// none or State() is not 1; the match is done by scanning, not in the query.
        /// </summary>
        private static int FindAuszug(string Jahr, int AuszugNr, int KontoID)
        {
            int BestandID = 0;

            RecordSet rsAuszug = new RecordSet("SELECT * FROM Auszüge WHERE KontoID = " + KontoID.ToString(), Global.Db);
            if (rsAuszug.State() == 1)
            {

                rsAuszug.MoveFirst();
                while (!rsAuszug.EOF)
                {
                    if (rsAuszug.GetValue("Jahr") == Jahr && rsAuszug.GetLong("Auszugsnummer") == AuszugNr)
                    {
                        BestandID = rsAuszug.GetLong("ID");
                        Log.Add("  FindAuszug: Auszug gefunden: " + BestandID.ToString());
                        break;
                    }
                    rsAuszug.MoveNext();
                }
                rsAuszug.Close();
            }
            rsAuszug = null;
            return BestandID;
        }

        // ---------------------
        private static bool ResultEKASegment(int nr, MibelixSegment seg, out clsAuszugsDaten daten, MibelixHbciAuftrag auftrag)
        {
            // Fills a new clsAuszugsDaten from a HIEKA segment; any exception is logged, false is
            // returned, and daten keeps whatever was set before the exception.
            Log.Add("ResultEKASegment");
            daten = new clsAuszugsDaten();
            try
            {
                Log.Add(" SegVer = " + seg.Version.ToString());
                daten.Format = seg.GetIntValue(Elements.EKAFormat);
                Log.Add(" Format = " + daten.Format.ToString());
                daten.VonDatum = seg.GetValue(Elements.DatumRange, SubElements.Von);
                daten.BisDatum = seg.GetValue(Elements.DatumRange, SubElements.Bis);
                Log.Add(" #" + nr.ToString() + " / " + daten.VonDatum + " / " + daten.BisDatum);

                daten.Jahr = seg.GetValue(Elements.Jahr);
                daten.Nummer = seg.GetIntValue(Elements.Auszugsnummer);
                // Only when both year and number are missing are both taken from the order's
                // AusfDatum and AusfTag; if just one is missing, the other keeps its segment
                // value.
                if (daten.Jahr == "" && daten.Nummer == 0)
                {
                    Log.Add(" Nr/Jahr aus Auftrag lesen");
                    daten.Jahr = auftrag.AuftragsDaten.AusfDatum;
                    daten.Nummer = MibelixProcs.StringToInt(auftrag.AuftragsDaten.AusfTag);
                }
                Log.Add(" Nr=" + daten.Nummer.ToString() + " / Jahr=" + daten.Jahr);

                // Only logged; the later fallbacks may still fill the number and year.
                if (daten.Jahr == "" | daten.Nummer == 0)
                {
                    Log.Add(" Jahr/Nummer leer!");
                }

                if (daten.Format == 3)
                {
                    // For PDF the binary element bytes are kept; the log shows the first 60
                    // characters of the element's text form.
                    daten.pdf = seg.GetBinaryBytes(Elements.Auszug);
                    Log.Add(" PDF : " + MibelixProcs.Left(seg.GetValue(Elements.Auszug), 60));
                }
                else
                {
                    daten.sta = seg.GetValue(Elements.Auszug);
                    Log.Add(" STA : " + MibelixProcs.Left(daten.sta, 60));
                    // Still without a number, an MT940 statement gets it from its first
                    // transaction.
                    GetEKANummer(daten);

                    if (daten.Nummer == 0)
                    {
                        // Last fallback for the number: a 3900 message containing "Auszugsnummer"
                        // with at least three space-separated words; its second word is parsed,
                        // e.g. words W, 17, X give 17. Each matching message overwrites the
                        // result, so the last one wins.
                        if (auftrag.Meldungen.Contains(3900))   // Auszugsnummer
                        {
                            foreach (MibelixMeldung m in auftrag.Meldungen.Items)
                            {
                                if (m.Code == 3900 && m.Text.Contains("Auszugsnummer"))
                                {
                                    Log.Add("Auszugsnummer aus Rückmeldung 3900: " + m.Text);
                                    var teile = m.Text.Split(' ');
                                    if (teile.Length > 2)
                                    {
                                        Log.Add(" 2. Text = " + teile[1]);
                                        daten.Nummer = MibelixProcs.StringToInt(teile[1]);
                                        Log.Add("Nummer = " + daten.Nummer.ToString());
                                    }
                                }
                            }
                        }
                    }

                }

                daten.InfoRech = seg.GetValue(Elements.InfoKreditInst);
                daten.InfoKunde = seg.GetValue(Elements.InfoKunde);
                Log.Add(" InfoRech: " + MibelixProcs.Left(daten.InfoRech, 60));

                Log.Add(" Neuer Auszug: Nr=" + daten.Nummer.ToString() + " / Jahr=" + daten.Jahr + " Von=" + daten.VonDatum + " Bis=" + daten.BisDatum);
                // Without a year, the first four characters of VonDatum are used.
                if (daten.Jahr == "")
                {
                    daten.Jahr = MibelixProcs.Left(daten.VonDatum, 4);
                }

                return true;
            }
            catch (Exception err)
            {
                Log.Add("Result: " + err.ToString());
                return false;
            }
        } // ResultEKASegment

        /// <summary>
        /// Acts only when Nummer is 0 and Format is 1; it parses sta and takes AuszugNr of the
        /// first transaction, and with no transactions Nummer stays 0.
        /// </summary>
        private static void GetEKANummer(clsAuszugsDaten a)
        {
            if (a.Nummer == 0)   // ungültig
            {
                Log.Add(" EKA: keine Auszugsnummer");
                if (a.Format == 1)  // MT940-Format
                {
                    Log.Add(" EKA: MT940-Format");
                    Log.Add(" EKA: ParseFromMT940: " + MibelixProcs.Left(a.sta, 20) + "..." + MibelixProcs.Right(a.sta, 20));
                    MibelixMT940 mt940 = new MibelixMT940(a.sta);

                    if (mt940.Umsaetze.Count > 0)
                    {
                        Log.Add(" EKA: MT940 geparsed");
                        a.Nummer = MibelixProcs.StringToInt(mt940.Umsaetze[0].AuszugNr);
                        Log.Add(" EKA: Auszugsnummer " + a.Nummer.ToString());
                    }
                    else
                    {
                        Log.Add(" EKA: ParseFromMT940 = False");
                    }
                }
            }
        }

        #region ### EKP ###

        /// <summary>
        /// Result of EKP-Auftrag
        /// For request of electronic account info via ftp or email
        /// </summary>
        private static bool ResultEKPSegment(int nr, MibelixSegment seg, out clsAuszugsDaten daten
                                              , MibelixHbciAuftrag auftr, ref int startMeldung)
        {
            // Always treated as PDF. The year and number come from the segment, else the next
            // fitting 3900 message from startMeldung on, else the order fields, else today's year.
            daten = new clsAuszugsDaten();
            Log.Add("ResultEKPSegment");
            Log.Add(" SegVer = " + seg.Version.ToString());

            daten.Format = 3;
            daten.Jahr = seg.GetValue(Elements.Jahr);
            daten.Nummer = seg.GetIntValue(Elements.Auszugsnummer);
            daten.VonDatum = seg.GetValue(Elements.DatumRange, SubElements.Von);
            daten.BisDatum = seg.GetValue(Elements.DatumRange, SubElements.Bis);

            if (daten.Jahr == "")
            {
                Log.Add(" Jahr leer, Rückmeldungen prüfen");
                for (int i = startMeldung; i < auftr.Meldungen.Items.Count; i++)
                {
                    MibelixMeldung status = auftr.Meldungen.Items[i];
                    if (status.Code == 3900)
                    {
                        string Meld3900 = status.Text;
                        Log.Add(" Code = 3900 " + Meld3900);
                        // Fixed positions: after "Auszug " the characters 7 to 9 hold the number
                        // and 11 to 14 the year, so text beginning "Auszug 012 " followed by four
                        // year characters gives number 12.
                        if (Meld3900.StartsWith("Auszug") && Meld3900.Length > 15)
                        {
                            daten.Jahr = Meld3900.Substring(11, 4);   // YYYY
                            daten.Nummer = MibelixProcs.StringToInt(Meld3900.Substring(7, 3));
                            Log.Add(" Auszug " + daten.Nummer.ToString() + " / " + daten.Jahr);

                            // Moves the start past the used message so the next segment cannot
                            // reuse it; without a match startMeldung stays unchanged.
                            startMeldung = i + 1;
                            Log.Add(" StartMeldung = " + startMeldung.ToString() + " / " + auftr.Meldungen.Count.ToString());
                            break;
                        }
                    }
                }

                // The order fields apply only when the messages gave neither year nor number;
                // today's year is the final fallback for the year alone.
                if (daten.Jahr == "" && daten.Nummer == 0)
                {
                    Log.Add(" Nr/Jahr aus Auftrag lesen");
                    daten.Jahr = auftr.AuftragsDaten.AusfDatum;
                    daten.Nummer = MibelixProcs.StringToInt(auftr.AuftragsDaten.AusfTag);
                }
                if (daten.Jahr == "")
                {
                    daten.Jahr = DateTime.Today.Year.ToString();
                }
            }

            // Version 1 always carries Base64 text, later versions only when
            // auftr.AuszugBase64Kodiert is set; a FormatException from invalid Base64 is not
            // caught in this method or in ResultEKP.
            if (seg.Version == 1)
            {
                daten.pdf = Convert.FromBase64String(seg.GetValue(Elements.Auszug));
            }
            else
            {
                if (auftr.AuszugBase64Kodiert)
                {
                    Log.Add("Auszug ist Base64 kodiert");
                    daten.pdf = Convert.FromBase64String(seg.GetValue(Elements.Auszug));
                }
                else { daten.pdf = seg.GetBinaryBytes(Elements.Auszug); }
            }

            Log.Add(" Neuer Auszug: Nr=" + daten.Nummer.ToString() + " / Jahr=" + daten.Jahr + " von=" + daten.VonDatum + " / bis=" + daten.BisDatum);
            // Logs the first 30 characters of the bytes decoded with the system's default
            // encoding.
            Log.Add(" Auszug.pdf=" + MibelixProcs.Left(System.Text.Encoding.Default.GetString(daten.pdf), 30));
            return true;
        } // ResultEKPSegment
        #endregion
        #region ### Lese Auszug-Verzeichnis ###
        /// <summary>
        /// Reads the base folder for relative statement paths from the Daten row whose Typ is 11;
        /// an empty value or "root" gives the DataPath setting instead.
        /// </summary>
        public static string AuszugRootLesen()
        {
            string PfadRoot = "";
            RecordSet rsDaten = new RecordSet("SELECT * FROM Daten WHERE Typ = " + 11.ToString(), Global.Db);
            if (!rsDaten.EOF) { PfadRoot = rsDaten.GetValue("Daten"); rsDaten.Close(); }
            Log.Add("AuszugRootLesen: >" + PfadRoot + "<");
            if (PfadRoot == "" || PfadRoot == "root") return BralaLia.GetSetting(BralaLia.mibelixSettings.DataPath);
            else return PfadRoot;
        }
        #endregion
    }

    /// <summary>
    /// Daten von HIKAZ bzw. HIEKA/HIEKP.
    /// </summary>
    internal class clsAuszugsDaten
    {
        /// <summary>Jahr des Auszugs.</summary>
        public string Jahr;

        /// <summary>
        /// Auszugsnummer.
        /// </summary>
        public int Nummer;

        /// <summary>
        /// 1 = Quittung gedruckt.
        /// </summary>
        public string Quittung;

        /// <summary>
        /// 1 = wird abgeholt.
        /// </summary>
        public int Abholung;

        /// <summary>
        /// Datum, falsch YYMMDD.
        /// </summary>
        public string Datum;

        /// <summary>
        /// Uhrzeit, hh:mm:ss
        /// </summary>
        public string Uhrzeit;

        /// <summary>
        /// Internet-Auszug oder schriftlich angefordert.
        /// </summary>
        public string Erstellart;

        /// <summary>
        /// STA-Datensatz.
        /// </summary>
        public string sta;

        /// <summary>
        /// PDF-Datensatz.
        /// </summary>
        public byte[] pdf;

        /// <summary>
        /// Period as received from the DatumRange element; it is compared as text with DatumVon in
        /// the database, and SaveAuszug reads the month from characters 5 and 6 of an 8-character
        /// value.
        /// </summary>
        public string VonDatum;

        /// <summary>
        /// Compared as text with DatumBis when CreateAuszugEintrag looks for a matching row.
        /// </summary>
        public string BisDatum;

        /// <summary>
        /// Bank info text from the InfoKreditInst element; it is written to InfoRechnung only when
        /// a new row is appended.
        /// </summary>
        public string InfoRech;

        /// <summary>
        /// Customer info text; like InfoRech it is written only to newly appended rows.
        /// </summary>
        public string InfoKunde;
        
        /// <summary>
        /// 3 means PDF bytes in pdf; 1 is MT940 text, which gets a fixed prefix when written to a
        /// file; other values are STA text. The value is stored in the Format column.
        /// </summary>
        public int Format;
    }
}
