/*
 * Reads and writes the banking database for a send run through Global.Db. It loads a bank's access
 * data from BankDaten into a MibelixZugang, checks the security file against the configured mode,
 * and stamps orders as sent. It also rewrites Sammelaufträge and Bestand from the response
 * segments of an HBCI order, and stores and prunes log entries in Protokolle. New rows get their
 * IDs from the table's current maximum ID, counted up per row. Most lookups hand back a
 * caller-owned RecordSet positioned on the found row.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Send;
using Mibelix.Banco.Option;
using Mibelix.Banco.Misc;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Crypt;

namespace Mibelix.Banco.Send
{
    static class clsDb
    {

        /// <summary>
        /// Liest die Bankdaten aus der Datenbank mittels der BankID
        /// </summary>
        /// <param name="zugang">MibelixZugang für den Versand</param>
        /// <param name="Bank">Die Bank, für die ausgeführt wird</param>
        /// <param name="needPin">PIN muss bei Bedarf nachgefragt werden</param>
        /// <returns>true, wenn erfolgreich; false sonst</returns>
        public static Boolean HbSetZugangByID(MibelixZugang zugang, clsBank Bank, Boolean needPin = true)
        {
            // aktPos names the current step, so the log entry and the message in the catch block
            // tell where reading failed.
            String aktPos = "start";

            try
            {
                RecordSet rsBank = new RecordSet();

                if (zugang != null)
                {
                    aktPos = "SucheBank";

                    // As a side effect, a found bank also sets the shared Global.BankId and
                    // Global.BankFlags.
                    if (clsDb.SucheBankByID(Bank.BankID, rsBank))
                    {
                        Global.BankId = Bank.BankID;
                        Global.BankFlags = rsBank.GetLong("Flags");

                        aktPos = "BLZ";
                        zugang.BLZ = rsBank.GetValue("Bankleitzahl");
                        zugang.BankName = rsBank.GetValue("BankName");

                        aktPos = "ListeSendeKonten";
                        zugang.Konten = clsSend.ListeSendeKonten(Bank, false);

                        aktPos = "PIN";
                        zugang.PIN = rsBank.GetValue("PIN");

                        // The log records only whether a PIN is stored and its length, never the
                        // PIN itself.
                        if (String.IsNullOrEmpty(zugang.PIN))
                        {
                            Log.Add("PIN nicht gespeichert, needPin = " + needPin.ToString());
                        }
                        else
                        {
                            Log.Add("PIN gespeichert, Länge " + zugang.PIN.Length.ToString() + " Zeichen");
                        }

                        aktPos = "Benutzer";
                        zugang.Benutzerkennung = rsBank.GetValue("Benutzerkennung");
                        aktPos = "KundenID";

                        // A KundenID already set on the clsBank object takes precedence over the
                        // stored one.
                        if (String.IsNullOrEmpty(Bank.KundenID))
                        {
                            zugang.KundenID = rsBank.GetValue("KundenID");
                        }
                        else
                        {
                            zugang.KundenID = Bank.KundenID;
                        }

                        // bei der DKB ist Benutzerkennung = KundenID
                        if(zugang.BLZ == "12030000")
                        {
                            // This runs after both KundenID branches, so it overrides either
                            // source for this bank code.
                            zugang.KundenID = zugang.Benutzerkennung;
                        }



                        aktPos = "URL";
                        String sURL = rsBank.GetValue("Kommunikationsadresse");

                        if (sURL.StartsWith("/")) sURL = sURL.Substring(1);      // manche URLs haben ein führendes "/" und das ist falsch

                        // The stripped URL is written back and saved, so the cleanup persists. For
                        // example, "/host/path" becomes "host/path" both in the row and in
                        // zugang.URL.
                        rsBank.SetValue("Kommunikationsadresse", sURL);
                        rsBank.Update();

                        zugang.URL = sURL;

                        aktPos = "Port";
                        zugang.Port = rsBank.GetLong("Port");

                        aktPos = "HBCIVersion";
                        zugang.HbciVersion = rsBank.GetLong("HBCIVersion");

                        aktPos = "Medium";
                        zugang.Medium = (HbMedium)rsBank.GetLong("Sicherheitsmedium");
                        zugang.Modus = (HbSecModus)rsBank.GetLong("Sicherheitsmodus");

                        // PIN/TAN mode forces the medium to PinTan whatever is stored, so the file
                        // branch below is skipped for it.
                        if(zugang.Modus == HbSecModus.PinTan)
                        {
                            zugang.Medium = HbMedium.PinTan;
                        }

                        aktPos = "Datei";
                        // For a file medium the stored path is resolved to a full path. The file
                        // check is skipped during first initialisation, and a false result from
                        // CheckDatei aborts the whole call with false.
                        if (zugang.Medium == HbMedium.Datei)
                        {
                            zugang.Sicherheitsdatei = BralaLia.GetFullPath(rsBank.GetValue("SicherheitsDatei"));

                            if (!clsFirstInit.IsInit)
                            {
                                if (!(zugang.Modus == HbSecModus.PinTan))
                                {
                                    if (!CheckDatei(zugang.Modus, zugang.Sicherheitsdatei, rsBank)) return false;
                                }

                            }
                        }
                        else
                        {
                            zugang.Sicherheitsdatei = rsBank.GetValue("SicherheitsDatei");
                        }

                        // BPDVersion is reset to 0, while UPDVersion keeps the stored value.
                        zugang.BPDVersion = 0;
                        zugang.UPDVersion = rsBank.GetLong("UPDVersion");
                        zugang.TANVerfahren = "";
                        zugang.TanVerfErlaubt = "";
                        zugang.TANVerfahren = rsBank.GetValue("TANVerfahren");
                        zugang.TanVerfErlaubt = rsBank.GetValue("TANVerfErlaubt");
                        zugang.TanMediumBezeichnung = rsBank.GetValue("TANMediumBez");
                        zugang.Kartenleser = rsBank.GetValue("Kartenleser");
                        zugang.Flags = rsBank.GetLong("Flags");

                        rsBank.Close();
                        rsBank = null;

                        if (zugang.Medium == HbMedium.Chipcard)
                        {
                            // Smartcard, kein PIN-Abfrage, da Kartenleser die Daten liefert
                            needPin = false;
                        }

                        // The PIN dialog opens only when a PIN is needed and none is stored. Its
                        // result becomes the method's result.
                        if (needPin && String.IsNullOrWhiteSpace(zugang.PIN))
                        {
                            if(Global.GetPIN(zugang, ""))
                            {
                                return true;
                            }
                            else
                            {
                                Log.Add("SetZugangByID: GetPIN = false");
                                return false;                                
                            }
                        }
                        else
                        {
                            return true;
                        }


                    }
                    else
                    {
                        // An unknown BankID, including 0, which SucheBankByID rejects without a
                        // query, ends with a message and false.
                        MessageBox.Show("Bank nicht gefunden", "HbSend.HbSetUser");
                        return false;
                    }

                }
                else
                {
                    // A null zugang ends with a message and false, without any database access.
                    MessageBox.Show("Online-Funktionen nicht verfügbar: Global.Hb = null", "MibelixHbSend.dll: HbSetUser");
                    return false;
                }
            }
            catch (System.Exception err)
            {
                // Any exception is logged with the step and shown to the user. The method then
                // returns false instead of rethrowing.
                Log.Add("HbSetUserByID Exexption at " + aktPos);
                Log.Add(err.ToString());

                MessageBox.Show("Fehler beim Lesen der BankDaten bei " + aktPos + ":\n\n" + err.Message, "Send.SetUserByID");
                return false;
            }
        }



        /// <summary>
        /// Sucht die Bank mit der angegebenen BankID im RecordSet "BankDaten"
        /// </summary>
        /// <param name="BankID">ID der Bank</param>
        /// <param name="rsBank">Das gefunden RecordSet der Bank</param>
        /// <returns>true, wenn gefunden, sonst false</returns>
        public static Boolean SucheBankByID(int BankID, RecordSet rsBank)
        {
            // BankID 0 counts as not found and no query runs. On success rsBank stays open on the
            // bank row, and the caller is responsible for updating and closing it.
            if (BankID != 0)
            {
                rsBank.Open("SELECT * FROM BankDaten WHERE ID = " + BankID.ToString(), Mibelix.Banco.Send.Global.Db);
                rsBank.MoveFirst();

                if (!rsBank.EOF)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sucht das Konto mit der angegebenen KontoID im RecordSet "Konten"
        /// </summary>
        /// <param name="KontoID">ID des Kontos</param>
        /// <param name="rsKonto">Das gefunden RecordSet des Kontos</param>
        /// <returns>true, wenn gefunden, sonst false</returns>
        public static Boolean SucheKontoByID(int KontoID, RecordSet rsKonto)
        {

            // Unlike SucheBankByID there is no check for ID 0, so the query always runs. On
            // success rsKonto stays open on the account row.
            rsKonto.Open("SELECT * FROM Konten WHERE ID = " + KontoID.ToString(), Mibelix.Banco.Send.Global.Db);
            rsKonto.MoveFirst();

            if (!rsKonto.EOF)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the order's Typ to 1, stamps the current date and time, and expands VWZ through
        /// AutoText. It never calls Update, so the caller must save the row.
        /// </summary>
        public static void SetAuftragAsSent(RecordSet rsAuftr)
        {
            try
            {
                rsAuftr.SetLong("Typ", 1);
                rsAuftr.SetValue("Datum", MibelixProcs.TodayHbci());
                rsAuftr.SetValue("Zeit", MibelixProcs.NowHbci());

                rsAuftr.SetValue("VWZ", Parser.AutoText.Get(rsAuftr.GetValue("VWZ")));
                
                // The signature is rewritten only when saving the sender is enabled and the order
                // has a non-empty Betrag.
                if (UserSave.SaveSend )
                {
                    String sBetrag = rsAuftr.GetValue("Betrag");
                    if (sBetrag != "")
                    {
                        String sSignatur = rsAuftr.GetValue("Signatur");
                        Log.Add("Signatur = " + sSignatur);

                        String sKennung = "";
                        String sName = "";
                        Boolean fromDB = false;
                        Mibelix.Banco.Exe.clsUserSave.AuftrGetSavedUser(sSignatur, out sKennung, out sName);

                        // The name looked up from the old signature is replaced by the current
                        // UserSave.Name, so the stored name always comes from UserSave.
                        sName = UserSave.Name;

                        // fromDB is true only when the old signature yielded a Kennung.
                        if (! String.IsNullOrEmpty( sKennung))
                        {
                            fromDB = true;
                        }

                        String sSignaturNeu = Mibelix.Banco.Exe.clsUserSave.AuftrSetSavedUser(sKennung, sName, fromDB, UserSave.SaveSend);
                        Log.Add("Signatur neu = " +  sSignaturNeu);

                        rsAuftr.SetValue("Signatur", sSignaturNeu);
                    }
                }

            }
            catch (System.Exception err)
            {
                // Errors are shown but not rethrown, so any fields set before the failure stay set
                // on the record.
                MessageBox.Show(err.Message, "Send.SetAuftragAsSent");
            }

        }

        /// <summary>
        /// Alle Aufträge, die ein gesetztes Flag haben werden gelöscht, da für diese
        /// Auftrage beim erfolgreichen Versand das Flag gelöscht wird.
        /// </summary>
        public static void HbAuftraegeFlagsOK()
        {
            // Only rows with Typ 0 and any flag bit set are read.
            RecordSet rsAuftr = new RecordSet("SELECT * FROM Aufträge WHERE Flags <> 0 AND Typ = " + "0",
                Mibelix.Banco.Send.Global.Db);

            rsAuftr.MoveFirst();
            while(!rsAuftr.EOF)
            {
                // Only rows whose lowest bit is set are changed. The rows are not deleted.
                if((rsAuftr.GetLong("Flags") & 1) == 1)
                {
                    // The mask 65534 clears bit 0, keeps bits 1 to 15, and drops any higher bits.
                    // For example, Flags 3 becomes 2.
                    rsAuftr.SetLong("Flags", rsAuftr.GetLong("Flags") & 65534);
                    rsAuftr.Update();
                }

                rsAuftr.MoveNext();
            }

            rsAuftr.Close();
        }

        public static void LöscheNeueAufträge()
        {
            // This removes every order with Status 5 in the table, whatever its bank or account.
            Mibelix.Banco.Send.Global.Db.Execute("DELETE FROM Aufträge WHERE Status = " + "5");
        }

        public static int FindLastID(String sTable)
        {
            int lastID;

            RecordSet rs = new RecordSet();

            // This is the plain maximum. Callers add 1 themselves for new rows.
            lastID = rs.GetMax("ID", sTable, Mibelix.Banco.Send.Global.Db);

            rs = null;

            return lastID;

        }

        public static int GetNextNr(String sTable)
        {
            int nr;

            RecordSet rs = new RecordSet();

            // This is the maximum Nr plus one. For example, a highest Nr of 7 gives 8.
            nr = rs.GetMax("Nr", sTable, Mibelix.Banco.Send.Global.Db);

            rs = null;
            nr++;

            return nr;
        }

        /// <summary>
        /// Prüft, ob die Datei mit dem angegebenen Modus korreliert, wenn nicht
        /// wird gefragt, ob der Modus umgestellt werden soll
        /// </summary>
        /// <param name="Modus">Sicherheitsmodus des BankZugangs</param>
        /// <param name="Datei">Sicherheitsdatei</param>
        /// <param name="rsBank">RecordSet mit den BankDaten</param>
        /// <returns>true, kann weitergehen, false bei Fehler</returns>
        private static Boolean CheckDatei(HbSecModus Modus, String Datei, RecordSet rsBank)
        {
            // A missing file is logged and reported, and the result is false.
            if (!System.IO.File.Exists(Datei))
            {
                Log.Add("Sicherheitsdatei nicht gefunden: " + Datei);
                BralaLia.MsgBox("Sicherheitsdatei nicht gefunden:" + Environment.NewLine + Datei 
                    + Environment.NewLine + Environment.NewLine + "Bitte überprüfen Sie, ob die Datei vorhanden ist und ändern Sie " 
                    + "ggf. den Pfad zur Datei ab über 'Verwalten > Konten verwalten' > 'Ändern' > 'Zugänge / Medien'.");
                return false;
            }

            // The format is taken from the file itself via MibelixSecMed, not from the stored
            // mode.
            eDiskFormat dfTyp = new MibelixSecMed().Disk.GetDiskFormat(Datei);

            // Files of these formats are rejected outright, with no offer to change the mode.
            if (dfTyp == eDiskFormat.DKB || dfTyp == eDiskFormat.KeyFile
                || dfTyp == eDiskFormat.LBBW || dfTyp == eDiskFormat.MidFile
                || dfTyp == eDiskFormat.XmlMid)
            {
                Log.Add("Sicherheitsdatei: " + Datei);
                Log.Add("Keine Datei von MIBELIX. Typ = " + dfTyp.ToString());
                System.Windows.MessageBox.Show("Die Datei" + Environment.NewLine + Datei + Environment.NewLine
                    + "ist keine Sicherheitsdatei von MIBELIX-BanCo." +
                      Environment.NewLine + "Bitte prüfen Sie, ob dies die korrekte Datei ist oder ob diese eventuell beschädigt ist.",
                    "CheckDatei", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }


            HbSecModus typModus;
            String sTyp;

            // Maps the detected format to a security mode and a label for the question below. Any
            // other format maps to Undefined, with the label "unbekannt".
            if(dfTyp == eDiskFormat.OS2)
            {
                typModus = HbSecModus.RDH1;
                sTyp = "RDH-1";
            }
            else if(dfTyp == eDiskFormat.ALFOS2)
            {
                typModus = HbSecModus.RDH2;
                sTyp = "RDH-2";
            }
            else if(dfTyp == eDiskFormat.MIBELIX1716)
            {
                typModus = HbSecModus.RDH10;
                sTyp = "RDH-10";
            }
            else if(dfTyp == eDiskFormat.MIBELIX1720)
            {
                typModus = HbSecModus.RAH10;
                sTyp = "RAH-10";
            }
            else
            {
                typModus = HbSecModus.Undefined;
                sTyp = "unbekannt";

            }

            // When the file matches the configured mode, the method continues without asking.
            if(typModus == Modus)
            {
                // alles OK, kann fortgesetzt werden
                return true;
            }

            // The question defaults to No. Only Yes leads on, and anything else returns false.
            if(BralaLia.MsgBox("Diese Sicherheitsdatei ist eine Datei für den Sicherheitsmodus " + sTyp + Environment.NewLine
                + "Ihr Zugang ist aktuell mit anderem Sicherheitsmodus eingerichtet." + Environment.NewLine +
                "Möchten Sie die Datei verwenden und den Modus umstellen?",
                "Datei-Modus", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                Log.Add("Sicherheitsdatei: " + Datei);
                Log.Add("Typ = " + dfTyp.ToString() + " aktueller Modus = " + Modus.ToString() + " neuer Modus " + typModus.ToString());
                // The new mode is written to the bank row and saved there.
                Modus = typModus;
                rsBank.SetLong("Sicherheitsmodus", (int)Modus);
                rsBank.Update();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Verdoppelt Hochkommas, damit ein Text sicher in SQL eingesetzt werden kann
        /// </summary>
        private static String SqlText(String value)
        {
            // Doubles single quotes so the value fits inside a quoted SQL literal. For example,
            // O'Neil becomes O''Neil, and null stays null.
            if (value == null) return null;
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Schreibt Bestandsdaten in die Datenbank in "Sammelaufträge"
        /// </summary>
        /// <param name="Kennung">Segment-Kennung</param>
        /// <param name="KtoID">KontoID, für die Bestand gelesen wurde</param>
        /// <param name="auftr">HbciAuftrag des Auftrags</param>
        public static void WriteSammelBestandToDb(String Kennung, int KtoID, MibelixHbciAuftrag auftr)
        {
            // Earlier Typ 10 rows for this Kennung and account are deleted first, so a repeated
            // fetch replaces them instead of adding duplicates.
            Mibelix.Banco.Send.Global.Db.Execute("DELETE FROM Sammelaufträge WHERE " +
                "Typ = " + "10" +
                " AND Kennung = '" + SqlText(Kennung) + "'" +
                " AND KontoID = " + KtoID.ToString());

            // IDs count up from the current maximum. With a maximum of 41 and three segments, the
            // new rows get 42, 43 and 44.
            int lastId = FindLastID("Sammelaufträge");

            if (auftr.AntwortSegmente.Count > 0)
            {
                // The query selects by ID 0 and serves as the target recordset for AddNew.
                RecordSet rs = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = 0", Mibelix.Banco.Send.Global.Db);

                foreach (MibelixSegment seg in auftr.AntwortSegmente)
                {
                    rs.AddNew();
                    rs.SetValue("Kennung", Kennung);
                    lastId++;
                    rs.SetLong("ID", lastId);
                    rs.SetLong("Typ", 10);
                    rs.SetLong("KontoID", KtoID);

                    // Each response segment becomes one row, with dates, order ID, count, amount
                    // and currency read from its elements.
                    rs.SetValue("AusfDatum", seg.GetValue(Elements.SammSEPAausfuehrDatum));
                    rs.SetValue("Datum", seg.GetValue(Elements.SammSEPAeinreichDatum));
                    rs.SetValue("AuftragsID", seg.GetValue(Elements.SammSEPAAuftragsidentifikation));
                    rs.SetLong("Anzahl", seg.GetIntValue(Elements.SammSEPAanzahlSEPA));
                    rs.SetValue("Betrag", MibelixProcs.FormatBetrag(seg.GetValue(Elements.SammSEPApreis, SubElements.betrag)));
                    rs.SetValue("Währung", seg.GetValue(Elements.SammSEPApreis, SubElements.waehrung));
                }

                // A single Update after the loop, followed by Close.
                rs.Update();
                rs.Close();
            }

        }

        /// <summary>
        /// Stores the new URL and HBCI version, informs the user, and closes the record before
        /// syncing against the new URL. Nothing happens when the bank is not found.
        /// </summary>
        public static void DbWriteNewUrl(clsBank bank, String url, int hbciVersion, MibelixDialogBase dlg)
        {
            RecordSet rs = new RecordSet();

            if (clsDb.SucheBankByID(bank.BankID, rs))
            {
                rs.SetValue("Kommunikationsadresse", url);
                rs.SetLong("HBCIVersion", hbciVersion);
                rs.Update();
                MessageBox.Show("Die Zugangs-Daten wurden geändert. Es wird jetzt eine Synchronisierung durchgeführt." + Environment.NewLine 
                    + "Danach können Sie die Aufträge erneut versenden.", 
                    "Daten aktualisiert", MessageBoxButton.OK, MessageBoxImage.Information);
                rs.Close();
                rs = null;

                Global.SyncByURL(bank, url, dlg);
            }
        }

        /// <summary>
        /// Same as the overload above, but the stored HBCI version stays unchanged.
        /// </summary>
        public static void DbWriteNewUrl(clsBank bank, String url, MibelixDialogBase dlg)
        {
            RecordSet rs = new RecordSet();

            if (clsDb.SucheBankByID(bank.BankID, rs))
            {
                Log.Add("DbWriteNewUrl: " + url);
                rs.SetValue("Kommunikationsadresse", url);
                rs.Update();
                MessageBox.Show("Die URL wurde erfolgreich geändert. Es wird jetzt eine Synchronisierung durchgeführt.", 
                    "URL aktualisiert", MessageBoxButton.OK, MessageBoxImage.Information);
                rs.Close();
                rs = null;

                Global.SyncByURL(bank, url, dlg);
            }
        }

        /// <summary>
        /// Schreibt Bestandsdaten in die Datenbank in "Bestand"
        /// </summary>
        /// <param name="Kennung">Segment-Kennung</param>
        /// <param name="KtoID">KontoID, für die Bestand gelesen wurde</param>
        /// <param name="hbciAuftr">HbciAuftrag des Auftrags</param>
        public static void WriteBestandToDb(String Kennung, int KtoID, MibelixHbciAuftrag hbciAuftr, Boolean isLast = false)
        {
            String aktPos = "";
            try
            {
                // Kategorien, Notizen vormerken
                Log.Add("WriteBestandToDb: Kennung = " + Kennung);

                // Category and note are remembered per AuftragsID before the old rows are deleted,
                // so that the new rows can get them back.
                Dictionary<String, int> dicKategorien = new Dictionary<string, int>();
                Dictionary<String, String> dicNotizen = new Dictionary<string, string>();
                RecordSet rsBestand = new RecordSet("SELECT * FROM Bestand WHERE Kennung = '" + SqlText(Kennung) + "' AND KontoID = " + KtoID.ToString(), Global.Db);

                while (!rsBestand.EOF)
                {
                    if(rsBestand.GetLong("Status") < 8)
                    {
                        // Gelöscht-Status nicht bearbeiten
                        try
                        {
                            // Both Adds share one try block. For a repeated AuftragsID the first
                            // Add throws, so the first row's values are kept for both maps.
                            dicKategorien.Add(rsBestand.GetValue("AuftragsID"), rsBestand.GetLong("Kategorie"));
                            dicNotizen.Add(rsBestand.GetValue("AuftragsID"), rsBestand.GetValue("Notiz"));
                        }
                        catch (Exception)
                        {
                            // doppelter Eintrag - ignorieren
                        }
                    }

                    rsBestand.MoveNext();
                }

                rsBestand.Close();
                rsBestand = null;


                int iTyp = 0;
                String sKennungErg = "";
                // Segment-Kennung ist die ASK-Version, die Bestände stehen aber in einem "Abrufsegment"
                int iZusatzTyp = 0;

                // Picks the rows to delete, the Typ to store and the parsed list to read. HICDB
                // also removes HIDAB rows and stores Typ 6, and HICSB also removes HITUB rows and
                // stores Typ 4. HIDBS and HIDDB store Typ 5 and 7 and read list index 1 instead of
                // 0.
                switch (Kennung)
                {

                    case "HICDB":
                        sKennungErg = "(Kennung = '" + Kennung + "' OR Kennung = 'HIDAB')";
                        iTyp = 6;
                        break;
                    case "HICSB":
                        sKennungErg = "(Kennung = '" + Kennung + "' OR Kennung = 'HITUB')";
                        iTyp = 4;
                        break;
                    case "HIDBS":
                        sKennungErg = "Kennung = '" + Kennung + "'";
                        iTyp = 5;
                        iZusatzTyp = 1;
                        break;
                    case "HIDDB":
                        sKennungErg = "Kennung = '" + Kennung + "'";
                        iTyp = 7;
                        iZusatzTyp = 1;
                        break;
                }

                // All old rows for this account and these codes are removed before the new
                // response is written.
                Global.Db.Execute("DELETE FROM Bestand WHERE " +
                    sKennungErg +
                    " AND KontoID = " + KtoID.ToString());


                Log.Add("AntwortSegmente.Count = " + hbciAuftr.AntwortSegmente.Count.ToString());

                int lastId = FindLastID("Bestand");

                if (hbciAuftr.AntwortSegmente.Count > 0)
                {
                    RecordSet rs = new RecordSet("SELECT * FROM Bestand WHERE ID = 0", Global.Db);

                    for (int idx = 0; idx < hbciAuftr.AntwortSegmente.Count; idx++)
                    {
                        MibelixSegment seg = hbciAuftr.AntwortSegmente[idx];

                        // Each segment carries one SEPA XML document, which is parsed into order
                        // lists indexed by iZusatzTyp.
                        String xml = seg.GetValue(Elements.SEPADatei);

                        Log.Add("XML Länge = " + xml.Length.ToString());

                        if (!String.IsNullOrEmpty(xml))
                        {
                            MibelixSepa sepa = new MibelixSepa();

                            sepa.Parse(xml, true);

                            List<MibelixAuftrag>[] auftraege = sepa.Auftraege;

                            Log.Add("Seg " + idx.ToString() + ": Aufträge: " + auftraege[0].Count.ToString());

                            // die Abfrage-Auftragsdaten liste enthält nur einen Auftrag
                            if (auftraege != null && auftraege.Length > 0 && auftraege[iZusatzTyp].Count > 0)
                            {
                                MibelixAuftrag abr = auftraege[iZusatzTyp][0];

                                rs.AddNew();
                                rs.SetLong("ID", ++lastId);
                                rs.SetValue("Kennung", Kennung);
                                rs.SetLong("Typ", iTyp);
                                rs.SetLong("KontoID", KtoID);
 
                                // The IBAN is stored in EmpfKonto and the BIC in EmpfBLZ.
                                rs.SetValue("EmpfKonto", abr.GegenKonto.IBAN);
                                rs.SetValue("EmpfBLZ", abr.GegenKonto.BIC);

                                aktPos = "Name";
                                rs.SetValue("Name", abr.Empfaenger);

                                 aktPos = "Betrag";
                                rs.SetValue("Betrag", MibelixProcs.FormatBetrag(abr.Betrag.Wert));
                                aktPos = "Whr";
                                rs.SetValue("Währung", abr.Betrag.Waehrung);
                                aktPos = "Textschl";
                                rs.SetValue("TextSchl", abr.PurposeCode);
                                rs.SetValue("VWZ", abr.GetAllVWZ());

                                String received = seg.GetValue(Elements.received, SubElements.Datum);
                                aktPos = "AusfDatum";
                                // When the parsed date is empty or starts with "1999", the
                                // segment's received date is used instead.
                                if( String.IsNullOrEmpty(abr.AusfDatum) || abr.AusfDatum.StartsWith("1999"))
                                {
                                    rs.SetValue("AusfDatum", received);
                                }
                                else
                                {
                                    rs.SetValue("AusfDatum", abr.AusfDatum);
                                }


                                Log.Add("  AusfDatum = " + rs.GetValue("AusfDatum"));

                                String sID = seg.GetValue(Elements.Auftragsidentifikation);
                                rs.SetValue("AuftragsID", sID);

                                aktPos = "ZeitEinh";
                                rs.SetValue("ZeitEinheit", seg.GetValue(Elements.FristDblStdauftrag, SubElements.Zeiteinheit));
                                rs.SetLong("Turnus", seg.GetIntValue(Elements.FristDblStdauftrag, SubElements.turnus));
                                rs.SetLong("AusfTag", seg.GetIntValue(Elements.FristDblStdauftrag, SubElements.ausfTag));
                                // Erstmals is always the received date of the segment, not a date
                                // from the XML.
                                rs.SetValue("Erstmals", received);
                                aktPos = "Letztmals";
                                rs.SetValue("Letztmals", seg.GetValue(Elements.FristDblStdauftrag, SubElements.letztmals));

                                rs.SetValue("EndToEndId", abr.EndToEndID);

                                // A field value of "J" is stored as true, and anything else as
                                // false.
                                rs.SetBool("Aenderbar", seg.GetValue(Elements.aenderbareFelderVorhanden) == "J");
                                rs.SetBool("Loeschbar", seg.GetValue(Elements.loeschbarkeitVorhanden) == "J");

                                // alte Werte für Kategorie, Notiz wieder herstellen
                                if(dicKategorien.ContainsKey(sID))
                                {
                                    rs.SetLong("Kategorie", dicKategorien[sID]);
                                }
                                if(dicNotizen.ContainsKey(sID))
                                {
                                    rs.SetValue("Notiz", dicNotizen[sID]);
                                }

                                if(isLast)
                                {
                                    // Gläubiger-ID, MandRef, DtOfSgntr in "Memo" nutzen, um im letzten Abruf die LS überschreiben zu können.
                                    Log.Add("WriteBestandToDb: GID = " + abr.GläubigerID + " / MandRef = " + abr.Mandatsref);
                                    // Stores Gläubiger-ID, Mandatsref and DtOfSgntr in one field,
                                    // separated by tabs.
                                    rs.SetValue("Memo", abr.GläubigerID + "\t" + abr.Mandatsref + "\t" + abr.DtOfSgntr);
                                }
                            }
                            else
                            {
                                // fehlende Parser-Infos ausgeben
                                Log.AddParserLog();
                            }
                        }

                    }

                    aktPos = "Update";
                    // One Update after all segments. Rows are only written when there was at least
                    // one segment.
                    rs.Update();
                    rs.Close();
                }
            }
            catch (Exception err)
            {
                // Failures are only logged, with no message, so some old rows may already be
                // deleted without replacements.
                Log.Add("WriteBestandToDb: Exception at Pos = " + aktPos);
                Log.Add(err.ToString());
            }
        }

        public static void WriteLogToDb()
        {
            try
            {
                Log.Add("WriteLogToDb: Start");
                // Without a database nothing is written and nothing is deleted.
                if(Global.Db == null) return;

                String sTage = BralaLia.GetSetting(BralaLia.mibelixSettings.ErrProtDays);

                // The retention setting in days falls back to 14 when it is empty, and also when
                // it is below 0 or above 90.
                if(String.IsNullOrEmpty(sTage))
                {
                    sTage = "14";
                }

                int nTage = MibelixProcs.StringToInt(sTage);

                if(nTage < 0 || nTage > 90)
                {
                    nTage = 14;
                }

                Log.Add("WriteLogToDb: Zeitraum " + sTage + " / Tage " + nTage.ToString());

                // A retention of 0 skips storing the current log, but the deletion below still
                // runs and then removes every entry dated before today.
                if (nTage > 0)
                {
                    RecordSet rs = new RecordSet("SELECT * FROM Protokolle WHERE ID = 0", Global.Db);


                    rs.AddNew();
                    // The new row's ID is the current maximum ID plus one.
                    rs.SetLong("ID", FindLastID("Protokolle") + 1);
                    rs.SetLong("Typ", 0);
                    rs.SetValue("Datum", MibelixProcs.TodayHbci());
                    rs.SetValue("Zeit", MibelixProcs.NowHbci());

                    rs.SetValue("Daten", Log.GetLog());
                    rs.SetValue("Titel", Log.Titel);

                    rs.Update();
                    rs.Close();
                }

                Log.Add("WriteLogToDb: DELETE FROM Protokolle WHERE Datum < " + MibelixProcs.ConvDate2Hbci(System.DateTime.Today.AddDays(-nTage)));

                // alte Protokolle löschen
                Global.Db.Execute("DELETE FROM Protokolle WHERE Datum < " + MibelixProcs.ConvDate2Hbci(System.DateTime.Today.AddDays(-nTage)));
            }
            catch (Exception ex)
            {
                // The error message gives the log size in characters and in whole kB. For example,
                // 5000 characters show as 4 kB through integer division.
                int nLen = Log.GetLog().Length;
                
                MessageBox.Show("Beim Schreiben von Protokollen in die Datenbank gab es diesen Fehler:" + Environment.NewLine + ex.Message
                    + Environment.NewLine + "Länge " + nLen.ToString() + ",  " + (nLen / 1024).ToString() + " kB", 
                    "Protokoll", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

    }
}
