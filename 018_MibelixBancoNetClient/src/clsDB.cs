/*
 * Database helpers for the client's HBCI and EBICS jobs, working through the Mibelix RecordSet
 * layer on Global.DbConn. CountRequests filters pending orders in Aufträge by order code and by
 * the user's rights, and collects the IDs that may be sent. LoescheAuftraege deletes such orders
 * by status. EbicsSaveContactToDB inserts or updates an EBICS contact in BankDaten: it finds an
 * existing row through SucheBank and takes IDs for new rows from GetNextID. The file pair stores
 * the same contact next to its security medium. The Suche* helpers leave the passed record set on
 * the matching row, so callers read or update that row right after a true result. Many methods
 * catch exceptions, log them and return false, 0 or nothing instead of throwing.
 */
using Mibelix.Banco.Db;
using System;
using System.Collections.Generic;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Galvira.EBICS;
using System.IO;
using System.Text;

namespace Mibelix.Banco.NetClient
{
    static class clsDb
    {
        /// <summary>
        /// falsche Kennung wird im FinTS gefiltert
        /// </summary>
        public static int CountRequests(int KontoID, int Status, List<int> Aufträge)
        {
            // iCount always equals the number of IDs this call appends to Aufträge. Entries
            // already in the list are kept, so a caller that reuses one list gets the combined IDs
            // but only this call's count.
            int iCount = 0;
            Log.Add("  CountRequests");
            // Only HBCI-type jobs of this account with the given status are read; the Kennung
            // switch below then decides for each row.
            Db.RecordSet rsRequest = new RecordSet("SELECT * FROM Aufträge WHERE KontoID = " + KontoID.ToString() + " AND Typ = " + ((int)clsConst.eJob.Hbci).ToString() + " AND Status = " + Status.ToString(), Global.DbConn);
            while (!rsRequest.EOF)
            {
                string sKennung = rsRequest.GetValue("Kennung");
                Log.Add("    Kennung = " + sKennung);
                bool bSend = false;
                // The codes fall into one read group that needs R_Abruf and several send groups
                // that need R_Senden. A code not listed here leaves bSend false, so the row is
                // neither counted nor collected, and nothing is logged.
                switch (sKennung)
                {
                    case "HKCAZ":
                    case "HKKAZ":
                    case "HKSAL":
                    case "HKEKA":
                    case "HKEKP":
                        //  Abfrage benötigt Leserecht
                        if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.R_Abruf, KontoID))
                            bSend = true;
                        else
                        {
                            Log.Add("Kein Recht für Abruf von KontoID = " + KontoID.ToString());
                        }
                        break;

                    // HKSUB through HKIPZ all need the send right; the blank lines only group the
                    // codes.
                    case "HKSUB":

                    case "HKCCM":
                    case "HKCCS":
                    case "HKCME":
                    case "HKCSE":

                    case "HKDSE":
                    case "HKDSC":
                    case "HKIPZ":
                        if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.R_Senden, KontoID))
                            bSend = true;
                        else
                            Log.Add("Kein Recht für Senden von KontoID = " + KontoID.ToString());
                        break;

                    case "HKSLA":
                    case "HKBME":
                    case "HKDMC":
                    case "HKDME":
                        //  Lastschift benötigt Recht für DailySend
                        if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.R_Senden, KontoID))
                            bSend = true;
                        else
                            Log.Add("Kein Recht für Senden von KontoID = " + KontoID.ToString());
                        break;

                    case "HKAUB":
                        if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.R_Senden, KontoID))
                            bSend = true;
                        else
                            Log.Add("Kein Recht für Senden von KontoID = " + KontoID.ToString());
                        break;
                }

                // A row is counted only when its right check passed. A missing right is logged,
                // and the order stays in the table untouched.
                if (bSend)
                {
                    iCount++;
                    // The collected IDs let the caller process exactly the orders that were
                    // counted here.
                    int ID = rsRequest.GetLong("ID");
                    Aufträge.Add(ID);
                }
                rsRequest.MoveNext();
            }

            return iCount;
        }


        /// <summary>
        /// Kontakt-Daten in Datei speichern
        /// </summary>
        /// <param name="contact"></param>
        public static void EbicsSaveContactToFile(EbicsContact contact)
        {
            // Errors from ContactName, the path or Save are only logged, so the caller gets no
            // signal that the file was not written.
            try
            {
                Log.Add("Schreibe Kontakt in Datei");
                if (contact.SecurityMediumType == EbicsSecurityMediumType.File)
                {
                    Log.Add(contact.ContactName.ToString());

                    // The file name is the medium ID with .contact appended, e.g. keys/user1 gives
                    // keys/user1.contact. EbicsReadContactFromFile builds the same name, which is
                    // what pairs the two methods.
                    string path = contact.SecurityMediumID + ".contact";

                    Log.Add("  Datei        = " + path);
                    contact.Save(path, contact.Version);
                }
                else
                    Log.Add("Chipkarte - nicht schreiben");
            }
            catch (Exception Err)
            {
                Log.Add("  Fehler:" + Err.ToString());
            }
        }
        
        /// <summary>
        /// Kontakt-Daten aus Datei lesen
        /// </summary>
        /// <param name="contact"></param>
        private static void EbicsReadContactFromFile(EbicsContact contact)
        {
            try
            {
                Log.Add("Lese Kontakt aus Datei");
                if (contact.SecurityMediumType == EbicsSecurityMediumType.File)
                {
                    Log.Add(contact.ContactName.ToString());

                    string path = contact.SecurityMediumID + ".contact";

                    Log.Add("  Datei        = " + path);
                    // A missing file is not an error; the contact keeps its current in-memory
                    // data.
                    if (File.Exists(path))
                    {
                        Log.Add("  Existiert - Load");
                        contact.Load(path, contact.Version);
                    }
                }
                else
                    Log.Add("Chipkarte - nicht lesen");
            }
            catch (Exception Err)
            {
                Log.Add("  Fehler:" + Err.ToString());
            }
        }
        
        /// <summary>
        /// Kontakt-Daten in Datenbank speichern
        /// </summary>
        /// <param name="contact"></param>
        public static int EbicsSaveContactToDB(EbicsContact contact)
        {
            // Returns the BankDaten ID of the written row, or 0 when any step throws, because the
            // exception is caught below.
            try
            {
                Log.Add("Schreibe Kontakt in Datenbank");
                Log.Add(contact.ContactName.ToString());

                int BankID;
                // All BankDaten rows are loaded so SucheBank can scan them. A match leaves this
                // record set on that row, and the SetValue calls below then overwrite it.
                Db.RecordSet Bank = new RecordSet("SELECT * FROM BankDaten", Global.DbConn);
                string sUserID = contact.UserID.ToString();
                string sBLZ = contact.HostID.ToString();
                // A contact is identified by the pair UserID and HostID, so the same user at
                // another host gets its own row.
                if (SucheBank(Bank, sUserID, sBLZ))
                {
                    Log.Add("Kontakt in Datenbank gefunden");
                    BankID = Bank.GetLong("ID");
                }
                else
                {
                    Log.Add("Neuer Kontakt");
                    Bank.AddNew();
                    // New rows take max(ID)+1 from GetNextID, and Nr gets the same number: with a
                    // highest ID of 7, the new row gets ID 8 and Nr 8.
                    BankID = clsDb.GetNextID("BankDaten", Global.DbConn);
                    Bank.SetLong("ID", BankID);
                    Bank.SetLong("Nr", BankID);
                    Bank.SetLong("Flags", (int)clsConst.eBanFlags.None);
                }
                Log.Add("  BankID       = " + BankID.ToString());
                
                // The whole contact is serialized in the H005 format, whatever contact.Version
                // holds, and stored as Base64 in GVs.
                EbicsDataBuffer buf = contact.ToBuffer(EbicsVersion.H005);
                string base64 = buf.ToBase64();
                Log.Add("  WriteContactToGVs: " + base64.Length.ToString());
                Bank.SetValue("GVs", base64);
                Bank.SetValue("Benutzerkennung", sUserID);
                Bank.SetValue("Bankleitzahl", sBLZ);
                // BankName receives the HostID as well, so both columns hold the same text.
                Bank.SetValue("BankName", sBLZ);
                Bank.SetValue("MediumName", contact.ContactName);
                Bank.SetValue("KundenID", contact.PartnerID);
                Bank.SetValue("Kommunikationsadresse", contact.HostURL.ToString());
                Bank.SetLong("Sicherheitsmedium", (int)contact.SecurityMediumType);
                Bank.SetValue("EbicsVersion", EbicsVersionConverter.ToString(contact.Version));
                // Versions are stored as integer enum values: HbciVersion holds the EBICS version
                // and Port the authentication version. Further down, KeyLen holds the encryption
                // version and BankLand the signature version.
                Bank.SetLong("HbciVersion", (int)contact.Version);
                Bank.SetLong("Port", (int)contact.AuthenticationVersion);
                
                // Sicherheitsmodus is set to the fixed value 30 on every save, for new and
                // existing rows alike.
                Bank.SetLong("Sicherheitsmodus", 30);
                Log.Add("  ContactName  = " + contact.ContactName);
                Log.Add("  UserID       = " + contact.UserID);
                Log.Add("  PartnerID    = " + contact.PartnerID);
                Log.Add("  Version      = " + contact.Version.ToString());
                Log.Add("  AuthVersion  = " + contact.AuthenticationVersion.ToString());
                Log.Add("  SignVersion  = " + contact.SignatureVersion.ToString());
                Log.Add("  EncrVersion  = " + contact.EncryptionVersion.ToString());

                if (contact.SecurityMediumType == EbicsSecurityMediumType.File)
                {
                    Uri relPath;
                    // Both URIs must be absolute, otherwise the Uri constructor throws and the
                    // method returns 0. MakeRelativeUri expresses the key file relative to
                    // Global.PathBanCoRoot, and UnescapeDataString turns escapes such as %20 back
                    // into spaces.
                    Uri appUri = new Uri(Global.PathBanCoRoot);
                    Uri fileUri = new Uri(contact.SecurityMediumID);
                    relPath = appUri.MakeRelativeUri(fileUri);
                    string unescapedPath = Uri.UnescapeDataString(relPath.ToString()).ToString();
                    Bank.SetValue("SicherheitsDatei", unescapedPath);
                    Log.Add("  Datei        = " + unescapedPath);
                }
                else if (contact.SecurityMediumType == EbicsSecurityMediumType.SmartCard)
                {
                    // A smart card's medium ID is stored as is; any other medium type clears the
                    // column.
                    Bank.SetValue("SicherheitsDatei", contact.SecurityMediumID);
                    Log.Add("  Chipkarte    = " + contact.SecurityMediumID);
                }
                else
                {
                    Bank.SetValue("SicherheitsDatei", "");
                    Log.Add("Interne Schlüsselspeicherung");
                }
                // The PIN column is cleared on every save.
                Bank.SetValue("PIN", "");
                Bank.SetLong("KeyLen", (int)contact.EncryptionVersion);
                Bank.SetLong("BankLand", (int)contact.SignatureVersion);

                //  falls kein Kontakt vorher - Banken-Schlüssel sind leer
                if (contact.BankAuthenticationPubKey != null && contact.BankEncryptionPubKey != null)
                {
                    // Both keys must be present. If either one is null, both columns are cleared,
                    // so a half-set pair is never stored. 8096 is only the initial capacity; the
                    // streams grow as Save writes.
                    MemoryStream AuthStream = new MemoryStream(8096);
                    MemoryStream EncrStream = new MemoryStream(8096);
                    contact.BankAuthenticationPubKey.Save(AuthStream, contact.Version);
                    contact.BankEncryptionPubKey.Save(EncrStream, contact.Version);
                    Log.Add("  AuthKey.Leng = " + AuthStream.Length.ToString());
                    Log.Add("  EncrKey.Leng = " + EncrStream.Length.ToString());

                    byte[] bAuth = new byte[AuthStream.Length];
                    byte[] bEncr = new byte[EncrStream.Length];
                    // Save leaves each stream positioned at its end, so each is rewound before its
                    // bytes are read.
                    AuthStream.Seek(0, SeekOrigin.Begin);
                    EncrStream.Seek(0, SeekOrigin.Begin);
                    AuthStream.Read(bAuth, 0, (int)AuthStream.Length);
                    EncrStream.Read(bEncr, 0, (int)EncrStream.Length);
                    // The saved bytes are turned into text one byte per character with ASCII
                    // decoding before being stored.
                    string sAuthBase64 = System.Text.Encoding.ASCII.GetString(bAuth);
                    string sEncrBase64 = System.Text.Encoding.ASCII.GetString(bEncr);
                    Log.Add("  BankKeys in DB setzen");
                    Bank.SetValue("BankKey1", sAuthBase64);
                    Bank.SetValue("BankKey2", sEncrBase64);
                }
                else
                {
                    Log.Add("  BankKeys leer");
                    Bank.SetValue("BankKey1", "");
                    Bank.SetValue("BankKey2", "");
                }
                // Update writes either the new row from AddNew or the changes to the row that
                // SucheBank found.
                Bank.Update();
                return BankID;
            }
            catch (Exception Err)
            {
                Log.Add("  Fehler:" + Err.ToString());
                return 0;
            }
        }


        /// <summary>
        /// nach Bank in Datenbank suchen
        /// </summary>
        private static bool SucheBank(RecordSet rs, string Benutzer, string BLZ)
        {
            // MoveFirst makes the search independent of where the cursor was. On true the cursor
            // stays on the match; on false it ends at EOF. The comparison is exact and
            // case-sensitive.
            rs.MoveFirst();
            while (!rs.EOF)
            {
                if (rs.GetValue("Benutzerkennung") == Benutzer)
                    if (rs.GetValue("Bankleitzahl") == BLZ)
                        return true;
                rs.MoveNext();
            }
            return false;
        }


        /// <summary>
        /// nach Konto in Datenbank suchen (EBICS)
        /// </summary>
        private static bool SucheKonto(RecordSet rs, string Konto, string BLZ, string AccountID)
        {
            // Same scan as SucheBank, except that a match also needs KundenID to equal AccountID.
            rs.MoveFirst();
            while (!rs.EOF)
            {
                if (rs.GetValue("Kontonummer") == Konto)
                    if (rs.GetValue("BLZ_Konto") == BLZ)
                        if (rs.GetValue("KundenID") == AccountID)
                            return true;
                rs.MoveNext();
            }
            return false;
        }


        public static bool SucheKontoMitWaehrung(RecordSet rs, string Konto, string BLZ, string waehrung)
        {
            // All three columns must match, so a row with the same number and BLZ in another
            // currency is skipped.
            rs.MoveFirst();
            while (!rs.EOF)
            {
                if (rs.GetValue("Kontonummer") == Konto && rs.GetValue("BLZ_Konto") == BLZ && rs.GetValue("KontoWährung") == waehrung)
                    return true;
                rs.MoveNext();
            }
            return false;
        }


        public static bool SucheKontoInDb(RecordSet rs, string Konto, string BLZ)
        {
            // Matches the first row with this account number and BLZ, whatever its currency or
            // KundenID.
            rs.MoveFirst();
            while (!rs.EOF)
            {
                if (rs.GetValue("Kontonummer") == Konto)
                    if (rs.GetValue("BLZ_Konto") == BLZ)
                        return true;
                rs.MoveNext();
            }
            return false;
        }

        /// <summary>
        /// Deletes HBCI-type orders with the given status across every account. Any database error
        /// is swallowed without a log entry.
        /// </summary>
        public static void LoescheAuftraege(int status)
        {
            //  Requesttabelle löschen
            try
            {
                Global.DbConn.Execute("DELETE FROM Aufträge WHERE Typ = " + ((int)clsConst.eJob.Hbci).ToString() + " AND Status = " + status.ToString());
            }
            catch
            {
            }
        }


        /// <summary>
        /// Nächste freie ID in Tabelle ermitteln
        /// </summary>
        public static int GetNextID(string table, Db.Connection db)
        {
            // Any exception from GetMax yields 1; otherwise a highest ID of 41 gives 42.
            try
            {
                int iID = 0;
                Db.RecordSet mRs = new Db.RecordSet();
                iID = mRs.GetMax("ID", table, db);
                return iID + 1;
            }
            catch (System.Exception)
            {
                return 1;
            }
        }

        /// <summary>
        /// In einer Tabelle das MAX-Feld ermitteln
        /// </summary>
        public static int GetNextID(string sKey, string sTabelle, Db.Connection Db)
        {
            // Unlike the overload above, the caller chooses the key column, and exceptions from
            // GetMax reach the caller.
            Db.RecordSet mRs = new Db.RecordSet();
            int i = mRs.GetMax(sKey, sTabelle, Db);
            mRs = null;
            return (i + 1);
        }


        /// <summary>
        /// Saldo im Konto setzen
        /// </summary>
        public static bool SaveSaldoToKonto(int KontoID, string Saldo, string SaldoStand, string SaldoZeit)
        {
            // Returns false, with a log entry, for an unknown KontoID, for a null Saldo (Length
            // throws) or for any database error.
            try
            {
                Log.Add("  SaveSaldoToKonto " + KontoID.ToString());
                Db.RecordSet rsKonto = new RecordSet("SELECT * FROM Konten WHERE ID = " + KontoID.ToString(), Global.DbConn);
                if (rsKonto.RecordCount == 0 || rsKonto.EOF)
                {
                    Log.Add("Konto nicht gefunden: " + KontoID.ToString());
                    return false;
                }

                // The SaldoStand column always gets the current time and SaldoAbruf today's date,
                // even when no balance is passed. The SaldoStand parameter goes into SaldoDatum
                // instead.
                rsKonto.SetValue("SaldoStand", MibelixProcs.NowHbci());
                rsKonto.SetValue("SaldoAbruf", MibelixProcs.TodayHbci());
                // An empty Saldo records only that a fetch took place, and keeps the previous
                // balance, date and time.
                if (Saldo.Length > 0)
                {
                    rsKonto.SetValue("Saldo", Saldo);
                    rsKonto.SetValue("SaldoDatum", SaldoStand);
                    rsKonto.SetValue("SaldoZeit", SaldoZeit);
                }
                rsKonto.Update();
                return true;
            }
            catch (Exception Err)
            {
                Log.Add("Fehler: " + Err.ToString());
                return false;
            }
        }

        /// <summary>
        /// wird für EBICS benötigt
        /// </summary>
        public static bool SucheKontoByID(int KontoID, Mibelix.Banco.Db.RecordSet rsKonto)
        {
            // The caller's record set is reopened on this query and left on the found row, so the
            // caller reads the account from it afterwards.
            rsKonto.Open("SELECT * FROM Konten WHERE ID = " + KontoID.ToString(), Global.DbConn);
            rsKonto.MoveFirst();
            if (rsKonto.EOF == false)
                return true;
            else
                return false;
        }


        /// <summary>
        /// Konto-Daten in DB finden
        /// </summary>
        public static bool SucheKontoByIBAN(string iban, RecordSet rsKonto)
        {
            // A null IBAN is searched as an empty string. Each single quote is doubled for the SQL
            // literal, e.g. A'B becomes 'A''B'.
            rsKonto.Open("SELECT * FROM Konten WHERE IBAN = '" + (iban ?? "").Replace("'", "''") + "'", Global.DbConn);
            rsKonto.MoveFirst();
            if (rsKonto.EOF)
            {
                Log.Add("SucheKontoByIBAN: nicht gefunden " + iban);
                return false;
            }
            else
            {
                // Several rows can carry the same IBAN; the set is left on the first one, and only
                // the count is logged.
                Log.Add("SucheKontoByIBAN: gefunden Count = " + rsKonto.RecordCount.ToString());
                return true;
            }
        }
    }
}
