/*
 * Builds FinTS/HBCI order rows ("Aufträge") for the user's accounts in the database, checks them
 * against pending and archived orders, and passes them to the confirmation dialog or to clsSend.
 * Most Add helpers append a row to a RecordSet the caller owns: they call AddNew, take the ID from
 * a ref counter seeded with clsDb.FindLastID("Aufträge") + 1, and stamp the row with
 * SetAuftrBaseData. A batch built in one recordset therefore gets consecutive IDs and is written
 * by one Update. Other helpers open their own recordset and write a single row at once. Every
 * fresh row is Typ atNeu with Status psError, and CheckNeueAuftraege and NeueAuftraegeOK both
 * select on exactly that pair. The refresh paths run AktualisiereKonto for each account, then
 * CheckNeueAuftraege, then HbAuftragNeu or clsSend.HbDoSend.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Exe.Pages;
using System;
using System.Linq;
using System.Windows;
using Mibelix.Banco.Print;
using Mibelix.Banco.WpfControls;
using static Mibelix.Banco.Option.BralaLia;
using Mibelix.Banco.Import;
using System.Windows.Controls;

namespace Mibelix.Banco.Exe
{
    /// <summary>
    /// Static class with no fields of its own. All shared state lives in the Aufträge, Konten,
    /// Bestand and Zahlungsverkehr tables, in User (active account, account list, database) and in
    /// the BralaLia flags and rights, so calls from different pages see each other's rows only
    /// through the database.
    /// </summary>
    public static class clsGVs
    {
        //-------
        // Alle Abrufe :
        //---------------
        public static void AlleAktualisieren(bool bAsk = true, int gruppe = -1)
        {
            // Queues the refresh orders of every online account the user may update, optionally
            // limited to one group, and then either shows the new-orders dialog (bAsk true) or
            // sends at once. A gruppe of -1 matches every group. Any exception ends the run with a
            // message box titled with the method name instead of propagating to the caller.
            try
            {
                bool bKontenMarkiert = false;
                bool allowed = false;
                MibelixProgress mibelixProgress = null;
                RecordSet rsKonten, rsAuftr;
                bool haengt = false;
                
                int i = 0;

                // When HasRightOne fails, the method ends without building anything and without a
                // message of its own.
                if (BralaLia.Rechte.HasRightOne(BralaLia.mibelixRights.RightUpdate, true))
                {
                    // rsKonten holds every account row so that AktualisiereKonto can Find each
                    // account and read its Abruf bits and statement settings. rsAuftr is an
                    // Aufträge recordset that is only appended to, and the rows collect in it
                    // until the single Update after the loop.
                    rsKonten = new RecordSet("SELECT * FROM Konten", User.Db);
                    rsAuftr = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                    // This is the first free ID. It is passed by ref to every helper, and each
                    // helper that appends a row consumes one value, so all orders of this run get
                    // consecutive IDs without another trip to the database.
                    int AuftrID = clsDb.FindLastID("Aufträge") + 1;

                    // The progress window appears only with more than 10 accounts. Its percentage
                    // is 100 * i / User.Konten.Count in integer arithmetic, so the 3rd qualifying
                    // account out of 12 shows 25, and accounts that are skipped do not advance it.
                    if (User.Konten.Items.Count > 10)
                    {
                        mibelixProgress = new MibelixProgress();
                        mibelixProgress.Show("Erzeuge Abruf-Aufträge", "", true);
                    }

                    foreach (KontoDaten k in User.Konten.Items)
                    {
                        // The per-account right decides only whether this account is looked at.
                        // Unlike the HasRightOne gate above, a missing right here just skips the
                        // account silently.
                        if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.RightUpdate, k.KontoID))
                            allowed = true;
                        else
                            allowed = false;

                        if (allowed)
                        {
                            // Offline accounts and accounts of another group are skipped and do
                            // not set bKontenMarkiert. An account only counts as marked once it
                            // reaches AktualisiereKonto, even if that call then adds no row.
                            if (k.IsOnlineKonto && (gruppe == -1 || k.Gruppe == gruppe))
                            {
                                bKontenMarkiert = true;
                                if (mibelixProgress != null)
                                {
                                    i++;
                                    mibelixProgress.Progress = (100 * i) / User.Konten.Count;
                                    mibelixProgress.Text = k.KontoName;
                                }

                                // bShowWarning is false, so an account without Abruf bits adds
                                // nothing and produces no message. The same cursors and ID counter
                                // are reused for every account.
                                AktualisiereKonto(rsKonten, rsAuftr, k.KontoID, ref AuftrID , false);
                            }
                        }
                    }
                    rsKonten.Close();
                    rsKonten = null;
                    // The helpers only call AddNew and set fields. This Update is what writes all
                    // orders of the run, so it must come after the loop and before Close.
                    rsAuftr.Update();
                    rsAuftr.Close();
                    rsAuftr = null;

                    if (mibelixProgress != null)
                    {
                        mibelixProgress.Close();
                        mibelixProgress = null;
                    }

                    // When no account qualified, nothing more happens and no message is shown.
                    // MarkierteKontenAktualisieren reports that case instead.
                    if(bKontenMarkiert)
                    {
                        // Runs before the dialog so that older pending refresh orders identical to
                        // the new ones are removed first, or the user is asked about other
                        // duplicates. Its return value is ignored here, so the dialog still
                        // follows a No answer.
                        clsGVs.CheckNeueAuftraege();
                        if (bAsk)
                        {
                            // HbAuftragNeu returns true only when the user chose to go to the
                            // orders page, and its out parameter (received in haengt) tells
                            // whether something was sent. The current page is refreshed only when
                            // neither happened.
                            if (!clsGVs.HbAuftragNeu(true, out haengt))
                            {
                                if(! haengt)
                                {
                                    Global.CurrentPage.Aktualisiere();
                                }
                            }
                        }
                        else
                        {
                            // Without bAsk, the queued orders are sent straight away. When
                            // HbDoSend returns false, the message points the user to the orders
                            // list, where the orders that were not sent remain.
                            if (!clsSend.HbDoSend(true))
                                MessageBox.Show("Die Aufträge, die nicht gesendet werden konnten, befinden sich in der Auftragsliste.", Global.ProgrammName);
                        }   
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "AlleAktualisieren");
            }
        }

        /// <summary>
        /// Single-account version of the refresh. It opens its own cursors and ID counter, lets the
        /// caller choose whether warnings are shown, writes the rows with one Update, and then
        /// opens the new-orders dialog in refresh-only mode. The dialog appears only if rows were
        /// queued and CheckNeueAuftraege did not end with a No or an error. It returns
        /// AktualisiereKonto's result, so true means the account was processed, not that anything
        /// was sent.
        /// </summary>
        static public bool AktualisiereKontoById(int KontoID, bool bShowWarning)
        {
            RecordSet rsKonten = new RecordSet("SELECT * FROM Konten",User.Db);
            RecordSet rsAuftr = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
            int AuftrID = clsDb.FindLastID("Aufträge") + 1;

            bool bRetVal = AktualisiereKonto(rsKonten, rsAuftr, KontoID, ref AuftrID, bShowWarning);

            rsAuftr.Update(); // Alle Aufträge in die Db schreiben
            rsKonten.Close();
            rsAuftr.Close();

            if (bRetVal)
            {
                if (CheckNeueAuftraege())
                {
                    HbAuftragNeu(true);
                }
            }

            return bRetVal;
        }

        /// <summary>
        /// Reads the account's Abruf bitmask from rsKonten and appends one refresh order to rsAuftr
        /// for each set bit whose transaction the bank allows. It returns false when the update
        /// right is missing, rsKonten is not open, the ID is not found, the account is not in
        /// User.Konten, or a PayPal account lacks the PayPal function. The caller owns both
        /// recordsets and must call Update on rsAuftr afterwards.
        /// </summary>
        static public bool AktualisiereKonto(RecordSet rsKonten, RecordSet rsAuftr, int KontoID, ref int AuftrID, bool bShowWarning)
        {
            int i;
            string DatumToday;
            string UmsatzERE;
            string sTimeStamp="";

            if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.RightUpdate, KontoID, bShowWarning))
            {
                if (rsKonten.State() == 1) // adOpen
                {
                    // Find moves the shared rsKonten cursor onto this account's row. EOF
                    // afterwards means the ID is absent, and every later read (Abruf, AuszugDatum,
                    // AuszugTurnus, AuszugNext) relies on this positioning.
                    rsKonten.Find("ID", KontoID.ToString());
                    if (!rsKonten.EOF)
                    {
                        i = rsKonten.GetLong("Abruf");
                        // The bool & evaluates both sides. With bShowWarning false, an account
                        // with no Abruf bits gets no message, adds no rows, and the method still
                        // returns true.
                        if (i == 0 & bShowWarning)
                        {
                            BralaLia.MsgBox("Für dieses Konto sind in der Kontenverwaltung keine Abruf-Aufträge definiert.");
                            return false;
                        }

                        // The Konten row alone is not enough: the account must also be in the
                        // loaded User.Konten list, otherwise the user is told it is inactive.
                        KontoDaten kd = User.Konten.ItemByID( KontoID);
                        if(kd == null)
                        {
                            MessageBox.Show("Konto inaktiv: " + KontoID.ToString(), "AktualisiereKonto");
                            return false;
                        }

                        
                        // Crypto accounts use only bits 1, 2 and 4. Each set bit queues one DKBUM
                        // order whose Turnus holds the bit value, so Abruf 5 gives two rows with
                        // Turnus 1 and 4. If the crypto function is not allowed, nothing is queued
                        // and true is still returned.
                        if (kd.KontoTyp == mibelixKontoTyp.Kryptokonto)
                        {
                            if (BralaLia.IsAllowed(mibelixFunctions.GetKryptoUmsatz, true))
                            {
                                if ((i & 1) == 1) clsGVs.AddDKBUMWithRS(rsAuftr, KontoID, 1, ref AuftrID, false);
                                if ((i & 2) == 2) clsGVs.AddDKBUMWithRS(rsAuftr, KontoID, 2, ref AuftrID, false);
                                if ((i & 4) == 4) clsGVs.AddDKBUMWithRS(rsAuftr, KontoID, 4, ref AuftrID, false);
                            }
                         }
                        else
                        {  
                            // For PayPal accounts the licensed function is checked first, and the
                            // method returns false without queuing anything when it is missing.
                            // Other account types go straight to the bit tests.
                            if( kd.KontoTyp == mibelixKontoTyp.PayPal )
                            {
                                if (! BralaLia.IsAllowed(mibelixFunctions.GetPayPalUmsatz, true))
                                {
                                    return false;
                                }
                            }

                            // Bits for non-crypto accounts: 1 turnovers, 2 balance, 4 the HKCDB
                            // fetch, 8 the HKCSB fetch, 16 depot, 32 statement. For example, Abruf
                            // 35 (32+2+1) tries turnover, balance and statement. Each helper
                            // checks for itself whether its kennung is allowed, so a set bit does
                            // not guarantee a row.
                            if ((i & 1) == 1) // SEPAUmsatzAbfrage
                            {
                                // sTimeStamp is always empty at this point. The start date comes
                                // from MibelixProcs, which reads the database, and is passed as
                                // DatumVon with DatumBis left empty.
                                UmsatzERE = MibelixProcs.GetUmsAbfrageAbDatum(KontoID, sTimeStamp, User.Db, User.IsSqlServer);
                                clsGVs.AddKontoumsaetzeOptional(rsAuftr, KontoID, ref AuftrID, false, false, UmsatzERE, "", sTimeStamp);
                            }
                            if ((i & 2) == 2)
                            {
                                clsGVs.AddSaldenabfrageOptional(rsAuftr, KontoID, ref AuftrID, false);
                            }
                            if ((i & 4) == 4)
                            {
                                clsGVs.AddDAHolenOptional(rsAuftr, KontoID, ref AuftrID, false);
                            }
                            if ((i & 8) == 8)
                            {
                                clsGVs.AddTUHolenOptional(rsAuftr, KontoID, ref AuftrID, false);
                            }
                            if ((i & 16) == 16)
                            {
                                clsGVs.AddDepotabfrageOptional(rsAuftr, KontoID, ref AuftrID);
                            }
                            if ((i & 32) == 32) // Kontoauszug
                            {
                                // The statement settings are read from the current rsKonten row,
                                // which Find positioned above. AddAuszugHolenOptional then decides
                                // from them whether a statement is due today.
                                DatumToday = rsKonten.GetValue("AuszugDatum");
                                clsGVs.AddAuszugHolenOptional(rsAuftr, KontoID, ref AuftrID, DatumToday, rsKonten.GetLong("AuszugTurnus"), rsKonten.GetValue("AuszugNext"));
                            }
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Queues a full account query. A balance query is always attempted. Depot accounts get
        /// HKWPD, or DKFAF when HKWPD is not allowed. All other accounts get turnovers plus the
        /// HKCDB and HKCSB fetches. The ItemByID result is used without a null check, so KontoID
        /// must be in User.Konten.
        /// </summary>
        static public void KontoAbfrage(RecordSet rsAuftr, int KontoID, ref int AuftrID)
        {
            clsGVs.AddSaldenabfrageOptional(rsAuftr, KontoID, ref AuftrID);

            if (User.Konten.ItemByID(KontoID).KontoTyp == mibelixKontoTyp.Depot)
            {
                if (clsGVs.HbGVErlaubt("HKWPD", false, KontoID))
                {
                    clsGVs.AddDepotAbfrageRS(rsAuftr, KontoID, ref AuftrID);
                }
                else if (clsGVs.HbGVErlaubt("DKFAF", false, KontoID))
                {
                    clsGVs.AddDekaDepotAbfrageRS(rsAuftr, KontoID, ref AuftrID);
                }

            }
            else
            {
                clsGVs.AddKontoumsaetzeOptional(rsAuftr, KontoID, ref AuftrID );
                clsGVs.AddDAHolenOptional( rsAuftr, KontoID, ref AuftrID);
                clsGVs.AddTUHolenOptional( rsAuftr, KontoID, ref AuftrID );

            }
        }

        /// <summary>
        /// Stamps the fields every new order shares. Typ atNeu together with Status psError is the
        /// marker that CheckNeueAuftraege looks for and that NeueAuftraegeOK clears. A caller that
        /// needs a different status must set it after this call, as AuslandAuftragErstellen does.
        /// </summary>
        public static void SetAuftrBaseData( RecordSet rs, string Kennung, int KontoID)
        {
            rs.SetValue("Kennung", Kennung);
            rs.SetLong("Typ", (int)mibelixAuftragTyp.atNeu);
            rs.SetLong("KontoID", KontoID);
            rs.SetLong("Status", (int)mibelixAuftragStatus.psError);
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());
        }
        /// <summary>
        /// Pattern shared by the AddGV_ helpers that take a recordset. With Edit false, a row is
        /// appended and one ID is consumed. With Edit true, the base data goes into the recordset's
        /// current row and AuftrID stays unchanged. Exceptions are shown in a message box and not
        /// rethrown, so a batch loop carries on.
        /// </summary>
        public static void AddGV_HKSAL( RecordSet rs, int KontoID, ref int AuftrID, bool Edit = false )
        {
            try
            {
                if (!Edit)
                {
                    rs.AddNew();
                    rs.SetLong("ID", AuftrID);
                    AuftrID++;
                }
                SetAuftrBaseData(rs, "HKSAL", KontoID);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "AddSaldenabfrage");
            }
        }
        /// <summary>
        /// Same append-or-edit pattern as AddGV_HKSAL, writing kennung DKKKS.
        /// </summary>
        public static void AddGV_DKKKS( RecordSet rs, int KontoID, ref int AuftrID, bool Edit = false )
        {
            try
            {
                if (!Edit)
                {
                    rs.AddNew();
                    rs.SetLong("ID", AuftrID);
                    AuftrID++;
                }
                SetAuftrBaseData(rs, "DKKKS", KontoID);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "Add DKKKS");
            }
        }
        /// <summary>
        /// Same append-or-edit pattern as AddGV_HKSAL, writing kennung HKKKS.
        /// </summary>
        public static void AddGV_HKKKS( RecordSet rs, int KontoID, ref int AuftrID, bool Edit = false )
        {
            try
            {
                if (!Edit)
                {
                    rs.AddNew();
                    rs.SetLong("ID", AuftrID);
                    AuftrID++;
                }
                SetAuftrBaseData(rs, "HKKKS", KontoID);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "Add HKKKS");
            }
        }
        /// <summary>
        /// Picks the first allowed balance kennung in the order HKSAL, DKKKS, HKKKS. When none is
        /// allowed, nothing is appended and AuftrID stays the same. The checks pass bShow false, so
        /// the user never sees a message from here.
        /// </summary>
        static public void AddSaldenabfrageOptional(RecordSet rsAuftr, int KontoID, ref int AuftrID, bool Edit = false)
        {
            if (clsGVs.HbGVErlaubt("HKSAL", false, KontoID))
                clsGVs.AddGV_HKSAL(rsAuftr, KontoID, ref AuftrID, Edit); 
            else if (clsGVs.HbGVErlaubt("DKKKS", false, KontoID)) //AddDKKKS
                clsGVs.AddGV_DKKKS(rsAuftr, KontoID, ref AuftrID, Edit);
            else if (clsGVs.HbGVErlaubt("HKKKS", false, KontoID)) //AddHKKKS
                clsGVs.AddGV_HKKKS(rsAuftr, KontoID, ref AuftrID, Edit);

        }
        /// <summary>
        /// Depot query with HKWPD preferred over DKFAF. There is no Edit parameter, so this variant
        /// always appends a row when one of the two is allowed.
        /// </summary>
        static public void AddDepotabfrageOptional(RecordSet rsAuftr, int KontoID, ref int AuftrID) //AddDepotAbfrage
        {
            if (clsGVs.HbGVErlaubt("HKWPD", false, KontoID))
            {
                clsGVs.AddDepotAbfrageRS(rsAuftr, KontoID, ref AuftrID);
            }
            else if (clsGVs.HbGVErlaubt("DKFAF", false, KontoID))
            {
                clsGVs.AddDekaDepotAbfrageRS(rsAuftr, KontoID, ref AuftrID);
            }
        }
        /// <summary>
        /// Standalone depot query that opens its own recordset, computes its own ID and writes
        /// immediately. With Edit true, no row is appended, so the kennung goes into whatever row
        /// the fresh recordset is positioned on. If neither kennung is allowed, the appended row
        /// receives only its ID before Update.
        /// </summary>
        static public void AddDepotAbfrage(int KontoID, bool Edit = false) //AddDepotAbfrage
        {
            try
            {
                RecordSet rsAuftr = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                if (!Edit)
                {
                    int AuftrID = clsDb.FindLastID("Aufträge") + 1;
                    rsAuftr.AddNew();
                    rsAuftr.SetLong("ID", AuftrID);
                }
                if (clsGVs.HbGVErlaubt("HKWPD", false, KontoID))
                {
                    clsGVs.SetAuftrBaseData(rsAuftr, "HKWPD", KontoID);
                }
                else if (clsGVs.HbGVErlaubt("DKFAF", false, KontoID))
                {
                    clsGVs.SetAuftrBaseData(rsAuftr, "DKFAF", KontoID);
                }
                rsAuftr.Update();
                rsAuftr.Close();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "AddDepotAbfrage");
            }
        }
        /// <summary>
        /// Appends or edits an HKWPD row in the caller's recordset without checking whether the
        /// kennung is allowed. Callers in this class check HbGVErlaubt first.
        /// </summary>
        static public void AddDepotAbfrageRS(RecordSet rs, int KontoID, ref int AuftrID, bool Edit = false) //AddGV_HKWPD
        {
            try
            {
                if (!Edit)
                {
                    rs.AddNew();
                    rs.SetLong("ID", AuftrID);
                    AuftrID++;
                }
                SetAuftrBaseData(rs, "HKWPD", KontoID);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "Add HKWPD");
            }
        }
        /// <summary>
        /// Same as AddDepotAbfrageRS, but writes kennung DKFAF.
        /// </summary>
        static public void AddDekaDepotAbfrageRS(RecordSet rs, int KontoID, ref int AuftrID, bool Edit = false)  //AddGV_DKFAF
        {
            try
            {
                if (!Edit)
                {
                    rs.AddNew();
                    rs.SetLong("ID", AuftrID);
                    AuftrID++;
                }
                SetAuftrBaseData(rs, "DKFAF", KontoID);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "Add DKFAF");
            }
        }
        /// <summary>
        /// Appends the HKCDB fetch only if it is allowed. AddGV_HKCDB checks again and also
        /// requires IBAN/BIC data for the account.
        /// </summary>
        static public void AddDAHolenOptional(RecordSet rsAuftr, int KontoID, ref int AuftrID, bool Edit = false) //AddDauerauftraegeHolen
        {
            if (clsGVs.HbGVErlaubt("HKCDB", false, KontoID))
                clsGVs.AddGV_HKCDB(rsAuftr, KontoID, ref AuftrID, Edit);
        }
        /// <summary>
        /// Copies a stored Bestand row into the order row being built, so that a deletion order
        /// carries the bank's data. Erstmals maps to DatumVon, Letztmals to DatumBis, and the
        /// Bestand's ID goes into BestandID. The two flags add the schedule fields and the mandate
        /// fields.
        /// </summary>
        static private void SetAuftrFromBestand(RecordSet rs, RecordSet rsBestand, bool Dauerauftrag, bool lastschrift)
        {
            rs.SetValue("EmpfKonto", rsBestand.GetValue("EmpfKonto"));
            rs.SetValue("EmpfBLZ", rsBestand.GetValue("EmpfBLZ"));
            rs.SetValue("Name", rsBestand.GetValue("Name"));
            rs.SetValue("Betrag", rsBestand.GetValue("Betrag"));
            rs.SetValue("Währung", rsBestand.GetValue("Währung"));
            rs.SetLong("BestandID", rsBestand.GetLong("ID"));
            rs.SetValue("Vwz", rsBestand.GetValue("Vwz"));
            rs.SetValue("DatumVon", rsBestand.GetValue("Erstmals"));
            rs.SetValue("DatumBis", rsBestand.GetValue("Letztmals"));
            rs.SetValue("AuftragsID", rsBestand.GetValue("AuftragsID"));
            rs.SetValue("AusfDatum", rsBestand.GetValue("AusfDatum"));
            if (Dauerauftrag)
            {
                // Erstmals is read as an HBCI date string. For a monthly unit (ZeitEinheit "M"),
                // characters 6 and 7 give the day, so a value ending in "15" yields AusfTag 15.
                // This assumes the string is at least eight characters long, otherwise Substring
                // throws.
                string ErstesDatum = rsBestand.GetValue("Erstmals");
                string ZE = rsBestand.GetValue("ZeitEinheit");
                if (ZE == "M")
                {
                    int ErsterTag = MibelixProcs.StringToInt(ErstesDatum.Substring(6, 2));
                    rs.SetLong("AusfTag", ErsterTag);
                }
                else if (ZE == "W")
                {
                    // For a weekly unit, AusfTag is the HBCI day-of-week number of the first
                    // execution date. Any other unit leaves AusfTag unset but still copies
                    // ZeitEinheit and Turnus.
                    DateTime dateT = MibelixProcs.ConvHbci2Date(ErstesDatum);
                    rs.SetLong("AusfTag", (int)MibelixProcs.HbciDayOfWeek(dateT));
                }
                rs.SetValue("ZeitEinheit", rsBestand.GetValue("ZeitEinheit"));   
                rs.SetLong("Turnus", rsBestand.GetLong("Turnus"));
            }
            // For direct debits, clsManuell splits the Bestand's Memo into the mandate reference,
            // which is returned, and the creditor ID, which comes back through the out parameter.
            // Both are stored on the order.
            if (lastschrift)
            {
                string GläubigerID;
                string memo = rsBestand.GetValue("Memo");
                rs.SetValue("MandatsRef", clsManuell.GetMandatFromBestandMemo(memo, out GläubigerID));
                rs.SetValue("GläubigerID", GläubigerID);
            }
        }
        /// <summary>
        /// Turnover order. Neu switches the kennung from HKKAZ to HKKAN. The dates are written as
        /// given, with empty strings meaning no bound set here, and TimeStamp is kept in Memo.
        /// </summary>
        static public void AddGV_HKKAZ( RecordSet rs, int KontoID, ref int AuftrID,
                                        bool Neu = false, 
                                        bool Edit = false,
                                        string DatumVon = "", string DatumBis = "",
                                        string TimeStamp = "")
        {
            try
            {
                if (!Edit)
                {
                    rs.AddNew();
                    rs.SetLong("ID", AuftrID);
                    AuftrID++;
                }
                if (Neu)
                    SetAuftrBaseData(rs, "HKKAN", KontoID);
                else
                    SetAuftrBaseData(rs, "HKKAZ", KontoID);
                rs.SetValue("DatumVon", DatumVon);
                rs.SetValue("DatumBis", DatumBis);
                rs.SetValue("Memo", TimeStamp);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "Add Umsatzabfrage");
            }
        }
        /// <summary>
        /// HKCAZ variant. It writes the dates before the base data, which is harmless because
        /// SetAuftrBaseData does not touch them. The TimeStamp parameter is accepted but only the
        /// dates are stored.
        /// </summary>
        static public void AddGV_HKCAZ( RecordSet rs, int KontoID, ref int AuftrID, 
                                        bool Edit = false,
                                        string DatumVon = "", string DatumBis = "",
                                        string TimeStamp = "")
        {
            try
            {
                if (!Edit)
                {
                    rs.AddNew();
                    rs.SetLong("ID", AuftrID);
                    AuftrID++;
                }
                rs.SetValue("DatumVon", DatumVon);
                rs.SetValue("DatumBis", DatumBis);
                SetAuftrBaseData(rs, "HKCAZ", KontoID);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "Add CAZ");
            }
        }
        /// <summary>
        /// DKKKU variant: base data plus the two dates, with no Neu or TimeStamp handling.
        /// </summary>
        static public void AddGV_DKKKU( RecordSet rs, int KontoID, ref int AuftrID ,
                                     bool Edit = false,
                                     string DatumVon = "", string DatumBis = "")
        {
            try
            {
                if (!Edit)
                {
                    rs.AddNew();
                    rs.SetLong("ID", AuftrID);
                    AuftrID++;
                }
                SetAuftrBaseData(rs, "DKKKU", KontoID);
                rs.SetValue("DatumVon", DatumVon);
                rs.SetValue("DatumBis", DatumBis);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "Add KKU");
            }
        }
        /// <summary>
        /// HKKKU variant, identical to AddGV_DKKKU except for the kennung.
        /// </summary>
        static public void AddGV_HKKKU( RecordSet rs, int KontoID, ref int AuftrID, 
                                        bool Edit = false, 
                                        string DatumVon = "", string DatumBis = "")
        {
            try
            {
                if (!Edit)
                {
                    rs.AddNew();
                    rs.SetLong("ID", AuftrID);
                    AuftrID++;
                }
                SetAuftrBaseData(rs, "HKKKU", KontoID);
                rs.SetValue("DatumVon", DatumVon);
                rs.SetValue("DatumBis", DatumBis);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "Add KKU");
            }
        }
        /// <summary>
        /// Chooses exactly one turnover kennung for the account, or none. For an account not in
        /// User.Konten it returns without appending. For a PayPal account, HbGVErlaubt allows only
        /// HKKAZ and HKSAL, so the result is an HKKAZ row whichever branch runs.
        /// </summary>
        static public void AddKontoumsaetzeOptional(RecordSet rsAuftr, 
                                                    int KontoID, 
                                                    ref int AuftrID, 
                                                    bool Neu = false,
                                                    bool Edit = false,
                                                    string DatumVon = "", string DatumBis = "",
                                                    string TimeStamp = "")
        {
            KontoDaten kd = User.Konten.ItemByID(KontoID);
            if(kd == null)
            {
                return;
            }
            // With the BFBankUmsCAZ bit clear, an allowed HKCAZ is taken first. With the bit set,
            // the order becomes HKKAZ, DKKKU, HKCAZ, HKKKU, so HKCAZ is used only when neither
            // HKKAZ nor DKKKU is allowed.
            if ((kd.BankFlags & (int) BankFlags.BFBankUmsCAZ) == 0)       // CAZ verfügbar
            {
                if (clsGVs.HbGVErlaubt("HKCAZ", false, KontoID))      
                {
                    clsGVs.AddGV_HKCAZ(rsAuftr, KontoID, ref AuftrID, Edit, DatumVon, DatumBis, TimeStamp);
                    return;
                }
            }
            if (clsGVs.HbGVErlaubt("HKKAZ", false, KontoID))
                clsGVs.AddGV_HKKAZ(rsAuftr, KontoID, ref AuftrID, Neu, Edit, DatumVon, DatumBis, TimeStamp);
            else if (clsGVs.HbGVErlaubt("DKKKU", false, KontoID))
                clsGVs.AddGV_DKKKU(rsAuftr, KontoID, ref AuftrID, Edit, DatumVon, DatumBis);
            else if (clsGVs.HbGVErlaubt("HKCAZ", false, KontoID))
                clsGVs.AddGV_HKCAZ(rsAuftr, KontoID, ref AuftrID, Edit, DatumVon, DatumBis, TimeStamp);
            else if (clsGVs.HbGVErlaubt("HKKKU", false, KontoID))
                clsGVs.AddGV_HKKKU(rsAuftr, KontoID, ref AuftrID, Edit, DatumVon, DatumBis);
        }
        /// <summary>
        /// Standalone crypto order: writes one DKBUM row at once with art stored in Turnus and both
        /// dates empty. When DKBUM is not allowed, nothing is opened or written.
        /// </summary>
        static public void AddDKBUM(int KontoID, int art, bool Edit = false) // Kryptokonto
        {
            try
            {
                if (clsGVs.HbGVErlaubt("DKBUM", false, KontoID))
                {
                    RecordSet rsAuftr = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                    if (!Edit)
                    {
                        int AuftrID = clsDb.FindLastID("Aufträge") + 1;
                        rsAuftr.AddNew();
                        rsAuftr.SetLong("ID", AuftrID);
                    }
                    clsGVs.SetAuftrBaseData(rsAuftr, "DKBUM", KontoID);
                    rsAuftr.SetLong("Turnus", art);
                    rsAuftr.SetValue("DatumVon", "");
                    rsAuftr.SetValue("DatumBis", "");
                    rsAuftr.Update();
                    rsAuftr.Close();
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "Add DKBUM");
            }
        }
        /// <summary>
        /// Batch form of AddDKBUM for the caller's recordset. Unlike most helpers it has no
        /// try/catch, so an exception reaches the caller. In the refresh paths that caller is
        /// AlleAktualisieren's or MarkierteKontenAktualisieren's handler.
        /// </summary>
        static public void AddDKBUMWithRS(RecordSet rs, int KontoID, int art, ref int AuftrID, bool Edit = false) // Kryptokonto
        {
            if (clsGVs.HbGVErlaubt("DKBUM", false, KontoID))
            {
                if (!Edit)
                {
                    rs.AddNew();
                    rs.SetLong("ID", AuftrID);
                    AuftrID++;
                }
                clsGVs.SetAuftrBaseData(rs, "DKBUM", KontoID);
                rs.SetLong("Turnus", art);
                rs.SetValue("DatumVon", "");
                rs.SetValue("DatumBis", "");
            }
        }
        /// <summary>
        /// Writes one HKKAU row immediately in its own recordset. It does not check HbGVErlaubt
        /// itself.
        /// </summary>
        static public void AddGV_HKKAU(int KontoID)
        {
            try
            {
                RecordSet rsAuftr = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                int AuftrID = clsDb.FindLastID("Aufträge") + 1;
                rsAuftr.AddNew();
                rsAuftr.SetLong("ID", AuftrID);
                SetAuftrBaseData(rsAuftr, "HKKAU", KontoID);
                rsAuftr.Update();
                rsAuftr.Close();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "Add KKU");
            }
        }
        /// <summary>
        /// Decides whether a statement order is due and whether it uses HKEKP or HKEKA. AuszTurnus
        /// &gt; 0 means "every AuszTurnus days since AuszDatum". Otherwise the stored AuszugNext
        /// date decides. Each step is logged so the decision can be traced. When neither kennung is
        /// allowed, only a log line is written.
        /// </summary>
        static private void AddAuszugHolenOptional(RecordSet rsAuftr, int KontoID, ref int AuftrID, string AuszDatum, long AuszTurnus, string AuszugNext)
        {
            try
            {
                bool bEKP = false;
                bool bEKA = clsGVs.HbGVErlaubt("HKEKA", false, KontoID);

                Log.Add("AddAuszugHolenOptional: AuszTurnus = " + AuszTurnus.ToString() + " AuszDatum = " + AuszDatum);
                // HKEKP is used on its own when HKEKA is not allowed. When both are allowed, the
                // flagKontoauszugMT940Holen setting picks HKEKP. If only HKEKA is allowed, bEKP
                // stays false.
                if (clsGVs.HbGVErlaubt("HKEKP", false, KontoID))
                {
                    if (!bEKA)
                    {
                        bEKP = true;
                        Log.Add("AddAuszugHolenOptional: Nur noch EKP erlaubt");
                    }
                    else
                    {
                        bEKP = BralaLia.GetFlag(mibelixFlags.flagKontoauszugMT940Holen);
                        Log.Add("AddAuszugHolenOptional: Flag EKP = " + bEKP.ToString());
                    }
                }
                if (bEKP || bEKA)
                {
                    Log.Add("AddAuszugHolenOptional: Allowed");
                    // A missing AuszDatum means no statement has been fetched yet, so one is
                    // queued right away. After queuing, SetAuszugAbrufDatum records the date that
                    // the next run compares against.
                    if (AuszTurnus > 0)
                    {
                        if (string.IsNullOrEmpty(AuszDatum))
                        {
                            clsGVs.AddGV_AuszugAbruf(rsAuftr, KontoID, ref AuftrID, 0, "", 0, bEKP);
                            clsDb.SetAuszugAbrufDatum(KontoID);
                        }
                        else
                        {
                            DateTime dateE = MibelixProcs.ConvHbci2Date(AuszDatum);
                            // Whole days since the last fetch are compared with the interval. With
                            // a turnus of 7, a fetch 6 days ago is not due, and one 7 or 8 days
                            // ago is.
                            if ((DateTime.Today - dateE).Days >= AuszTurnus)
                            {
                                Log.Add("AddAuszugHolenOptional: AddGV");
                                clsGVs.AddGV_AuszugAbruf(rsAuftr, KontoID, ref AuftrID, 0, "", 0, bEKP);
                                clsDb.SetAuszugAbrufDatum(KontoID);
                            }
                        }
                    }
                    else
                    {
                        // In this branch the code itself stores no date. Any AuszugNext earlier
                        // than the fixed cutoff in the code is replaced by today, so the statement
                        // is queued at once.
                        Log.Add("AddAuszugHolenOptional: AuszugNext = " + AuszugNext);
                        DateTime dateN = MibelixProcs.ConvHbci2Date(AuszugNext);
                        if (dateN < new DateTime(2010, 1, 1))
                            dateN = DateTime.Today;
                        if (DateTime.Today >= dateN)
                        {
                            clsGVs.AddGV_AuszugAbruf(rsAuftr, KontoID, ref AuftrID, 0, "", 0, bEKP);
                        }
                    }
                }
                else
                {
                    Log.Add("AddAuszugHolenOptional: NotAllowed");
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "Add AuszugHolen");
            }
        }
        /// <summary>
        /// Always appends a new row; there is no Edit mode. HKEKP is taken when bEKP is set.
        /// Otherwise HKEKA is used if allowed, then HKEKP if allowed, and HKEKA stays as the
        /// default when neither is. AusfTag, AusfDatum and BestandID carry the statement number,
        /// year and request ID. The calls in this class pass 0, "" and 0.
        /// </summary>
        static public void AddGV_AuszugAbruf( RecordSet rs, int KontoID, ref int AuftrID, int AuszugsNummer, string Jahr, 
                                        int ReqID, bool bEKP)
        {
            try
            {
                rs.AddNew();
                rs.SetLong("ID", AuftrID);
                AuftrID++;

                string sKennung = "HKEKA";

                if (bEKP)
                    sKennung = "HKEKP";
                else if (clsGVs.HbGVErlaubt("HKEKA", false, KontoID))
                    sKennung = "HKEKA";
                else if (clsGVs.HbGVErlaubt("HKEKP", false, KontoID))
                    sKennung = "HKEKP";

                clsGVs.SetAuftrBaseData(rs, sKennung, KontoID);
                rs.SetLong("AusfTag", AuszugsNummer);
                rs.SetValue("AusfDatum", Jahr);
                rs.SetLong("BestandID", ReqID);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "Add AuszugAbruf");
            }
        }

        /// <summary>
        /// Appends the HKCSB fetch only if it is allowed. AddGV_HKCSB repeats that check and also
        /// requires IBAN/BIC data.
        /// </summary>
        static public void AddTUHolenOptional(RecordSet rsAuftr, int KontoID, ref int AuftrID, bool Edit = false) //AddTerminueberweisungHolen
        {
            if (clsGVs.HbGVErlaubt("HKCSB", false, KontoID))
                clsGVs.AddGV_HKCSB(rsAuftr, KontoID, ref AuftrID, Edit);
        }
        /// <summary>
        /// Duplicate check for freshly entered payments: nothing is deleted automatically, and the
        /// archive comparison is switched on.
        /// </summary>
        static public bool CheckNeueZahlung()
        {
            return clsGVs.CheckNeueAuftraege(false, true);
        }
        /// <summary>
        /// Compares every new row (atNeu, psError) with the pending rows of the same Typ and, for
        /// payments, with the archive of the last 31 days. It returns true when there is nothing to
        /// check or everything is accepted. It returns false when the user declines a duplicate or
        /// an exception occurs. With Löschen true, every older pending order matching a new one is
        /// deleted without asking.
        /// </summary>
        static public bool CheckNeueAuftraege(bool Löschen = false, bool neueZahlung = false)
        {
            try
            {
                int i;
                string strF;
                bool retVal;
                RecordSet rsNeu = new RecordSet("SELECT * FROM Aufträge WHERE Typ = " + ((int)mibelixAuftragTyp.atNeu).ToString() + 
                                                    " AND Status = " + ((int)mibelixAuftragStatus.psError).ToString(), User.Db);
                // With no new rows, or a recordset that did not open, there is nothing to compare,
                // and the method reports success.
                if (rsNeu.State() != 1 || rsNeu.RecordCount == 0)
                {
                    rsNeu.Close();
                    return true;
                }
                // Pending rows share Typ atNeu but have any status other than psError, so they are
                // orders confirmed earlier and not yet sent.
                RecordSet rsHaengend = new RecordSet("SELECT * FROM Aufträge WHERE Typ = " + ((int)mibelixAuftragTyp.atNeu).ToString() + 
                                                " AND Status <> " + ((int)mibelixAuftragStatus.psError).ToString(), User.Db);

                retVal = true;
                i = 0;
                rsNeu.MoveFirst();
                while (!rsNeu.EOF)
                {
                    // Every new row is compared with every pending row using the full field set. i
                    // counts matching pairs, so one new order that matches two pending ones adds
                    // 2.
                    if (rsHaengend.RecordCount > 0)
                    {
                        rsHaengend.MoveFirst();
                        while (!rsHaengend.EOF)
                        {
                            if (clsGVs.CompareAuftraege(rsHaengend, rsNeu, true))
                            {
                                if (Löschen)
                                {
                                    rsHaengend.Delete(true);
                                    i++;
                                }
                                else    // bei Auftrag neu anlegen, wird der gleiche Abruf sowieso ersetzt, kann vorher gelöscht werden, sonst halt nicht
                                {
                                    string Kennung = rsHaengend.GetValue("Kennung");
                                    // Refresh kennungen listed in IsAbrufAuftrag are deleted
                                    // silently unless the row has status psZwischenspeicher.
                                    // Repeating a balance query therefore replaces the old one,
                                    // while a repeated transfer is counted and asked about below.
                                    if (rsHaengend.GetLong("status") != (int)mibelixAuftragStatus.psZwischenspeicher && clsGVs.IsAbrufAuftrag(Kennung))
                                        rsHaengend.Delete(true);
                                    else
                                        i++;
                                }
                            }
                            rsHaengend.MoveNext();
                        }
                    }

                    // The archive check runs only for calls through CheckNeueZahlung, only with
                    // the ZahlCheckDoppelt flag, and only for rows whose amount parses above zero.
                    if(neueZahlung && BralaLia.Flag.ZahlCheckDoppelt)
                    {
                        if (MibelixProcs.BetragWert(rsNeu.GetValue("Betrag")) > 0)
                        {
                            // Archived rows of the same kennung whose Datum is after today minus
                            // 31 days. Single quotes in the kennung are doubled so the SQL literal
                            // stays intact.
                            RecordSet rsArchiv = new RecordSet("SELECT * FROM Aufträge WHERE Typ = " + ((int)mibelixAuftragTyp.atArchiv).ToString() +
                                                                " AND Kennung = '" + rsNeu.GetValue("Kennung").Replace("'", "''") + "'" +
                                                                " AND Datum > '" + MibelixProcs.ConvDate2Hbci(DateTime.Today.AddDays(-31)) + "'", User.Db);

                            if (rsArchiv.RecordCount > 0)
                            {
                                while (!rsArchiv.EOF)
                                {
                                    // The archive comparison uses the reduced field set (account,
                                    // kennung, recipient account and BLZ, amount, execution date,
                                    // purpose), because archived rows need not match in the other
                                    // fields.
                                    if (clsGVs.CompareAuftraege( rsNeu, rsArchiv ,false))
                                    {
                                        // Answering No deletes the new payment, closes all three
                                        // recordsets and aborts the whole check with false. Any
                                        // other answer stops scanning the archive for this payment
                                        // only, and the outer loop continues with the next new
                                        // row.
                                        if (BralaLia.MsgBox(
                                            "Eine Zahlung mit diesen Daten wurde in den letzten 30 Tagen bereits mit MIBELIX-BanCo ausgeführt." + Environment.NewLine +
                                            "Die Zahlung wurde am " + MibelixProcs.ConvHbci2DateString(rsArchiv.GetValue("Datum")) + " gesendet." + Environment.NewLine + Environment.NewLine +
                                            "Möchten Sie diese Zahlung trotzdem ausführen?", "Neue Zahlung", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, BralaLia.mibelixFlags.DblEntriesQuestionOnSend) == System.Windows.MessageBoxResult.No)
                                        {
                                            rsNeu.Delete(true);
                                            rsNeu.Close();
                                            rsArchiv.Close();
                                            rsHaengend.Close();
                                            return false; // ganze Funktion abbrechen
                                        }
                                        break;
                                    }
                                    rsArchiv.MoveNext();
                                }
                            }
                            rsArchiv.Close();
                        }
                    }

                    rsNeu.MoveNext();
                }

                // The question is asked once for all matches, with a singular or plural text
                // depending on i. Answering No reruns the check with Löschen true, which deletes
                // the matching older pending orders, and the method returns false. In Löschen mode
                // i is still counted but no question is asked.
                if (i > 0)
                {
                    if (!Löschen)
                    {
                        if (i == 1)
                        {
                            strF = "Dieser Auftrag existiert bereits bei den offenen Aufträgen." + Environment.NewLine + "Soll er trotzdem nochmals hinzugefügt werden?";
                        }
                        else
                        {
                            strF = i + " dieser Aufträge existieren bereits bei den offenen Aufträgen." + Environment.NewLine + "Sollen sie trotzdem nochmal hinzugefügt werden?";
                        }
                        if (BralaLia.MsgBox(strF, "Neue Aufträge", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.No)
                        {
                            clsGVs.CheckNeueAuftraege(true);
                            retVal = false;
                        }
                    }
                }
                rsHaengend.Close();
                rsNeu.Close();
                return retVal;
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "CheckNeueAufträge");
                return false;
            }
        }
        /// <summary>
        /// Returns true only if every compared field is equal. The values are compared as strings
        /// with ordinal !=, so "12,50" and "12,5" count as different amounts. The first mismatch
        /// returns false at once. With checkAlles, name, date range, time unit, mandate reference
        /// and execution day must also match.
        /// </summary>
        static private bool CompareAuftraege(RecordSet rsAlt, RecordSet rsNeu, bool checkAlles )
        {
            if (rsNeu.GetLong("KontoID") != rsAlt.GetLong("KontoID"))
                return false;
            if (rsNeu.GetValue("Kennung") != rsAlt.GetValue("Kennung"))
                return false;
            if (rsNeu.GetValue("EmpfKonto") != rsAlt.GetValue("EmpfKonto"))
                return false;
            if (rsNeu.GetValue("EmpfBLZ") != rsAlt.GetValue("EmpfBLZ"))
                return false;

            if (rsNeu.GetValue("Betrag") != rsAlt.GetValue("Betrag"))
                return false;

            if (rsNeu.GetValue("AusfDatum") != rsAlt.GetValue("AusfDatum"))
                return false;

            if (rsNeu.GetValue("Vwz") != rsAlt.GetValue("Vwz"))
                return false;

            if(checkAlles)  // nur, wenns aus der Datenbank stammt
            {
                if (rsNeu.GetValue("Name") != rsAlt.GetValue("Name"))
                    return false;

                if (rsNeu.GetValue("DatumVon") != rsAlt.GetValue("DatumVon")) // Zeitraum oder Dauer Einrichten/Ändern
                    return false;
                if (rsNeu.GetValue("DatumBis") != rsAlt.GetValue("DatumBis")) // Zeitraum oder Dauer Einrichten/Ändern
                    return false;

                if (rsNeu.GetValue("Zeiteinheit") != rsAlt.GetValue("Zeiteinheit")) // Dauer Einrichten
                    return false;

                if (rsNeu.GetValue("Mandatsref") != rsAlt.GetValue("Mandatsref")) // Lastschrift Bestand löschen
                    return false;
                if (rsNeu.GetLong("AusfTag") != rsAlt.GetLong("AusfTag"))
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Answers whether the account may use the segment GV. KontoID 0 means the active account.
        /// EBICS accounts are decided by clsEbics. PayPal accounts accept only HKKAZ and HKSAL. All
        /// other accounts use their own GVErlaubt list. With bShow true, a refusal also shows a
        /// message naming the segment via SegmentText.
        /// </summary>
        static public bool HbGVErlaubt(string GV, bool bShow = true, int KontoID = 0)
        {
            if (KontoID == 0)
                KontoID = User.AktivKontoId;

            KontoDaten kd = User.Konten.ItemByID(KontoID);
            // An ID not found in User.Konten counts as allowed, so the Add helpers still create
            // rows for such an account.
            if( kd == null )
            {
                return true;
            }

            if (kd.SecModus == HbSecModus.Ebics)
            {
                return clsEbics.EbicsGVErlaubt(GV, bShow, KontoID);
            }
            else
            {
                // For PayPal the switch returns for the two accepted kennungen. Every other
                // kennung falls through to the optional message and then to the final false.
                if (kd.KontoTyp == mibelixKontoTyp.PayPal)
                {
                    switch (GV)
                    {
                        case "HKKAZ":
                        case "HKSAL":
                            return true;
                    }
                    if (bShow)
                        BralaLia.MsgBox("Der Geschäftsvorfall \"" + SegmentText(GV) + "\" kann für das PayPal-Konto nicht durchgeführt werden.",
                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    if( kd.GVErlaubt(GV))
                    {
                        return true;
                    }
                    if (bShow)
                    {
                        BralaLia.MsgBox("Der Geschäftsvorfall \"" + SegmentText(GV) + "\" kann für das aktuell gewählte Konto nicht durchgeführt werden.",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// True means the active account's bank may no longer be used for payments. With no active
        /// account it answers false, so callers carry on.
        /// </summary>
        static public bool IsAktuellesKontoNotForPayAnymore()
        {
            if(User.AktivKonto == null)
            {
                return false;
            }

            bool ok = User.Konten.CanBeUsedForPayment(User.AktivKonto.BLZ_Bank);
            return ! ok;
        }
        /// <summary>
        /// Resets the new orders to Status 0 after they are shown or sent, so that later
        /// CheckNeueAuftraege and NeueAuftraegeOK calls no longer treat them as new. With atStart,
        /// rows with status psZwischenspeicherErfolg are reset as well.
        /// </summary>
        static public void NeueAuftraegeOK(bool atStart = false)
        {
            try
            {
                string stat;
                if(atStart)
                {
                    stat = "(Status = " + ((int)mibelixAuftragStatus.psError).ToString() 
                         + " OR Status = " + ((int)mibelixAuftragStatus.psZwischenspeicherErfolg).ToString() +")";
                }
                else
                {
                    stat = "Status = " + ((int)mibelixAuftragStatus.psError).ToString();
                }

                RecordSet rsNeu = new RecordSet("SELECT * FROM Aufträge WHERE Typ = " + ((int)mibelixAuftragTyp.atNeu).ToString() + " AND " + stat, User.Db);
                if (rsNeu.State() == 1)
                {
                    if (rsNeu.RecordCount > 0)
                    {
                        rsNeu.MoveFirst();
                        while (!rsNeu.EOF)
                        {
                            // Status auf 0 setzen, beim nächsten Senden wird er angezeigt
                            rsNeu.SetLong("Status", 0 /*adPosSuccess*/);
                            rsNeu.MoveNext();
                        }
                        // The single Update after the loop writes the status changes. It runs only
                        // when at least one row was found.
                        rsNeu.Update();
                    }
                    rsNeu.Close();
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "HbNeueAuftraegeOK");
            }
        }
        /// <summary>
        /// Queues a deletion order for a stored bank record. It returns true only when such an
        /// order was written. Announced deposits and withdrawals whose eight-character execution
        /// date is today or earlier are removed locally instead, and the method returns false.
        /// </summary>
        static public bool LoescheOnlineBestand(RecordSet rsBestand)
        {
            int i =  rsBestand.GetLong("Typ");
            if( (mibelixBestandTyp) i == mibelixBestandTyp.typEinzahlung ||
                (mibelixBestandTyp) i == mibelixBestandTyp.typAuszahlung)
            {
                string AusfDatumAnkuendigung = rsBestand.GetValue("AusfDatum");
                // Dates of any other length skip the local delete and go on to the freshness
                // check.
                if(AusfDatumAnkuendigung.Length == 8)
                {
                    DateTime date = MibelixProcs.ConvHbci2Date(AusfDatumAnkuendigung);
                    if( date <= DateTime.Today )
                    {
                        rsBestand.Delete(true);
                        return false;
                    }
                }
            }
            
            // CheckBestandAktuell returns false for stale records, after asking whether to refetch
            // and possibly sending the fetch. In that case no deletion order is queued.
            if (clsGVs.CheckBestandAktuell(rsBestand))  // es wird der aktuelle Datenbestand der Bank abgerufen
            {
                switch (rsBestand.GetLong("Typ"))
                {
                    case (int)mibelixBestandTyp.typEinzahlung:
                        // HbGVErlaubt is called here with bShow true and the default KontoID, so
                        // the active account decides, not the Bestand's KontoID, and a refusal is
                        // shown to the user. The bool from the AddGV_ call is not used.
                        if (clsGVs.HbGVErlaubt("HKCSL", true))
                        {
                            clsGVs.AddGV_HKCSL(rsBestand);
                            return true;
                        }
                        break;
                    case (int)mibelixBestandTyp.typDauerauftrag:
                        if (clsGVs.HbGVErlaubt("HKCDL", true))
                        {
                            clsGVs.AddGV_HKCDL(rsBestand);
                            return true;
                        }
                        break;
                    case (int)mibelixBestandTyp.typAuszahlung:
                        if (clsGVs.HbGVErlaubt("HKDSL", true))
                        {
                            clsGVs.AddGV_HKDSL(rsBestand);
                            return true;
                        }
                        break;
                    case (int)mibelixBestandTyp.typLastschrift:
                        if (clsGVs.HbGVErlaubt("HKDDL", true))
                        {
                            clsGVs.AddGV_HKDDL(rsBestand);
                            return true;
                        }
                        break;
                }
            }
            return false;
        }
        /// <summary>
        /// Builds an HKLSW order from a turnover row and writes it at once. Booking date, amount,
        /// currency, counterpart account, BLZ and name are copied, and the Primanota goes into
        /// Memo.
        /// </summary>
        static public void AddGV_HKLSW(RecordSet rsUms)
        {
            try
            {
                RecordSet rsAuftr = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                int AuftrID = clsDb.FindLastID("Aufträge") + 1;
                rsAuftr.AddNew();
                rsAuftr.SetLong("ID", AuftrID);
                clsGVs.SetAuftrBaseData(rsAuftr, "HKLSW", rsUms.GetLong("KontoID"));
                rsAuftr.SetValue("AusfDatum", rsUms.GetValue("Buchungsdatum"));
                string Betrag = rsUms.GetValue("Betrag");
                // Only a leading minus is removed, so "-12,50" becomes "12,50". Any other text
                // passes through unchanged.
                if (Betrag.StartsWith("-"))
                    Betrag = Betrag.Substring(1);
                rsAuftr.SetValue("Betrag", Betrag);
                rsAuftr.SetValue("Währung", rsUms.GetValue("Währung"));
                rsAuftr.SetValue("EmpfKonto", rsUms.GetValue("KontoNummer"));
                rsAuftr.SetValue("EmpfBLZ", rsUms.GetValue("BLZ_Konto"));
                rsAuftr.SetValue("Name", rsUms.GetValue("Name"));
                rsAuftr.SetValue("Memo", rsUms.GetValue("Primanota"));

                rsAuftr.Update();
                rsAuftr.Close();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "Add LSW");
            }
        }
        /// <summary>
        /// Same as AddGV_HKLSW, field for field, but writes kennung HKDSW.
        /// </summary>
        static public void AddGV_HKDSW(RecordSet rsUms)
        {
            try
            {
                RecordSet rsAuftr = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                int AuftrID = clsDb.FindLastID("Aufträge") + 1;
                rsAuftr.AddNew();
                rsAuftr.SetLong("ID", AuftrID);
                clsGVs.SetAuftrBaseData(rsAuftr, "HKDSW", rsUms.GetLong("KontoID"));
                rsAuftr.SetValue("AusfDatum", rsUms.GetValue("Buchungsdatum"));
                string Betrag = rsUms.GetValue("Betrag");
                if(Betrag.StartsWith("-"))
                    Betrag = Betrag.Substring(1);
                rsAuftr.SetValue("Betrag", Betrag);
                rsAuftr.SetValue("Währung", rsUms.GetValue("Währung"));
                rsAuftr.SetValue("EmpfKonto", rsUms.GetValue("KontoNummer"));
                rsAuftr.SetValue("EmpfBLZ", rsUms.GetValue("BLZ_Konto"));
                rsAuftr.SetValue("Name", rsUms.GetValue("Name"));
                rsAuftr.SetValue("Memo", rsUms.GetValue("Primanota"));

                rsAuftr.Update();
                rsAuftr.Close();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "Add DSW");
            }
        }
        /// <summary>
        /// Tells whether a stored record reflects the bank's current data. The types in the first
        /// switch are always current. Any other record is stale when its status is not 0 or it has
        /// no AuftragsID. In that case the user is asked whether to refetch, and the method returns
        /// false whatever the answer.
        /// </summary>
        static public bool CheckBestandAktuell(RecordSet rsBestand)
        {
            string AuftrNr = rsBestand.GetValue("AuftragsID");
            string AufTyp;
            int AuftrID;

            switch (rsBestand.GetLong("Typ"))
            {
                case (int)mibelixBestandTyp.typGiro:
                case (int)mibelixBestandTyp.typSchließung:
                case (int)mibelixBestandTyp.typÜberzugSVerw:
                case (int)mibelixBestandTyp.typNoPosition:
                case (int)mibelixBestandTyp.typDepot:
                    return true;    // immer aktuell
            }
            if (rsBestand.GetLong("status") != 0 || AuftrNr == "") // nicht aktuell
            {
                // Only the label of the question depends on the type. Every type other than
                // standing orders and typAuszahlung is called a Terminüberweisung.
                if ((mibelixBestandTyp)rsBestand.GetLong("Typ") == mibelixBestandTyp.typDauerauftragAlt || (mibelixBestandTyp)rsBestand.GetLong("Typ") == mibelixBestandTyp.typDauerauftrag)
                    AufTyp = "Der Dauerauftrag";
                else if ((mibelixBestandTyp)rsBestand.GetLong("Typ") == mibelixBestandTyp.typAuszahlung)
                    AufTyp = "Die Lastschrift";
                else
                    AufTyp = "Die Terminüberweisung";

                if (BralaLia.MsgBox(AufTyp +
                                    " ist nicht aktuell und kann deshalb nicht geändert oder gelöscht werden." + 
                                    "\nMöchten Sie nun den Bestand neu abrufen?",
                                "Bestand nicht aktuell",
                                System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
                {
                    // The refetch kennung follows the type: deposit HKCSB, standing order HKCDB,
                    // withdrawal HKDBS, direct debit HKDDB. Other types, such as
                    // typDauerauftragAlt, only get a message and no row.
                    RecordSet rsAuftr =  new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                    AuftrID = clsDb.FindLastID("Aufträge") + 1;
                    int KontoID = rsBestand.GetLong("KontoID");
                    if ((mibelixBestandTyp)rsBestand.GetLong("Typ") == mibelixBestandTyp.typEinzahlung)
                        clsGVs.AddGV_HKCSB(rsAuftr, KontoID, ref AuftrID, false);
                    else if ((mibelixBestandTyp)rsBestand.GetLong("Typ") == mibelixBestandTyp.typDauerauftrag)
                        clsGVs.AddGV_HKCDB(rsAuftr, KontoID, ref AuftrID, false);
                    else if ((mibelixBestandTyp)rsBestand.GetLong("Typ") == mibelixBestandTyp.typAuszahlung)
                        clsGVs.AddGV_HKDBS(rsAuftr, KontoID, ref AuftrID, false);
                    else if ((mibelixBestandTyp)rsBestand.GetLong("Typ") == mibelixBestandTyp.typLastschrift)
                        clsGVs.AddGV_HKDDB(rsAuftr, KontoID, ref AuftrID, false);
                    else
                        BralaLia.MsgBox("Typ nicht unterstützt = " + rsBestand.GetLong("Typ").ToString());

                    // Update and the immediate send below run even when the type had no refetch
                    // order.
                    rsAuftr.Update();
                    rsAuftr.Close();

                    // The fetch is sent straight away instead of waiting in the orders list. When
                    // sending fails, the user is told where the unsent orders are.
                    if (!clsSend.HbDoSend(true))
                        BralaLia.MsgBox("Die Aufträge, die nicht gesendet werden konnten, befinden sich in der Auftragsliste.", 
                            Global.ProgrammName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                }
            }
            else
                return true;

            return false;
        }
        /// <summary>
        /// Writes one HKCMB row at once without checking HbGVErlaubt. With Edit true, no row is
        /// appended, so the kennung goes into whatever row the fresh recordset is on.
        /// </summary>
        static public void AddGV_HKCMB(int KontoID, bool Edit = false)
        {
            try
            {
                RecordSet rsAuftr = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                if (!Edit)
                {
                    int AuftrID = clsDb.FindLastID("Aufträge") + 1;
                    rsAuftr.AddNew();
                    rsAuftr.SetLong("ID", AuftrID);
                }
                SetAuftrBaseData(rsAuftr, "HKCMB", KontoID);
                rsAuftr.Update();
                rsAuftr.Close();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "Add DSW");
            }
        }
        /// <summary>
        /// Appends the HKCSB fetch only when CheckAndGetIbanBic succeeds for the account and the
        /// kennung is allowed. Otherwise the recordset and AuftrID are left untouched.
        /// </summary>
        static public void AddGV_HKCSB(RecordSet rs, int KontoID, ref int AuftrID, bool Edit = false)    // EmpfangeTerminueberweisung
        {
            try
            {
                if (clsDb.CheckAndGetIbanBic(KontoID, true))
                {
                    if (clsGVs.HbGVErlaubt("HKCSB", false, KontoID))
                    {
                        if (!Edit)
                        {
                            rs.AddNew();
                            rs.SetLong("ID", AuftrID);
                            AuftrID++;
                        }
                        SetAuftrBaseData(rs, "HKCSB", KontoID);
                    }
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "Add CSB");
            }
        }
        /// <summary>
        /// Works on the active account. If either HKBAZ or DKBAZ is allowed, the row is written
        /// with kennung HKBAZ. The row is appended before its ID is read, and it is written at
        /// once.
        /// </summary>
        static public void AddGV_HKBAZ()     // HoleBankMeldungen
        {
            try
            {    
                int KontoID = User.AktivKontoId;
                if (clsDb.CheckAndGetIbanBic(KontoID, true))
                {
                    if (clsGVs.HbGVErlaubt("HKBAZ", false, KontoID) || clsGVs.HbGVErlaubt("DKBAZ", false, KontoID))
                    {
                        RecordSet rsAuftr = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                        rsAuftr.AddNew();
                        int AuftrID = clsDb.FindLastID("Aufträge") +1;
                        rsAuftr.SetLong("ID", AuftrID);
                        clsGVs.SetAuftrBaseData(rsAuftr, "HKBAZ", KontoID);
                        rsAuftr.Update();
                        rsAuftr.Close();
                    }
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "Add HKBAZ");
            }
        }
        /// <summary>
        /// Same checks and append-or-edit pattern as AddGV_HKCSB, writing kennung HKCDB.
        /// </summary>
        static public void AddGV_HKCDB(RecordSet rs, int KontoID, ref int AuftrID, bool Edit = false)
        {
            try
            {
                if (clsDb.CheckAndGetIbanBic(KontoID, true))
                {
                    if (clsGVs.HbGVErlaubt("HKCDB", false, KontoID))
                    {
                        if( !Edit )
                        {
                            rs.AddNew();
                            rs.SetLong("ID", AuftrID);
                            AuftrID++;
                        }
                        SetAuftrBaseData(rs, "HKCDB", KontoID);
                    }
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "Add CDB");
            }
        }
        /// <summary>
        /// Deletion order for a stored transfer: base data, then the Bestand fields without
        /// schedule or mandate. It returns true after writing and false after a shown exception.
        /// </summary>
        static public bool AddGV_HKCSL(RecordSet rsBestand)
        {
            try
            {
                RecordSet rsAuftr = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                int AuftrID = clsDb.FindLastID("Aufträge") + 1;
                rsAuftr.AddNew();
                rsAuftr.SetLong("ID", AuftrID);
                SetAuftrBaseData(rsAuftr, "HKCSL", rsBestand.GetLong("KontoID"));
                SetAuftrFromBestand(rsAuftr, rsBestand, false, false);

                rsAuftr.Update();
                rsAuftr.Close();

                return true;
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "Add CSL");
                return false;
            }
        }
        /// <summary>
        /// Deletion order for a stored standing order, copying the schedule fields. retVal is never
        /// set after its initial false, and LoescheOnlineBestand does not use the result.
        /// </summary>
        static public bool AddGV_HKCDL(RecordSet rsBestand)
        {
            try
            {
                bool retVal = false;

                RecordSet rsAuftr = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                int AuftrID = clsDb.FindLastID("Aufträge") + 1;
                rsAuftr.AddNew();
                rsAuftr.SetLong("ID", AuftrID);
                SetAuftrBaseData(rsAuftr, "HKCDL", rsBestand.GetLong("KontoID"));
                SetAuftrFromBestand(rsAuftr, rsBestand, true, false);

                rsAuftr.Update();
                rsAuftr.Close();

                return retVal;
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "Add DALoeschen");
                return false;
            }
        }
        /// <summary>
        /// Deletion order for a stored direct debit, copying both the schedule and the mandate
        /// fields. Like AddGV_HKCDL, its return value stays at the initial false.
        /// </summary>
        static public bool AddGV_HKDDL(RecordSet rsBestand)
        {
            try
            {
                bool retVal = false;
                RecordSet rsAuftr = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                int AuftrID = clsDb.FindLastID("Aufträge") + 1;
                rsAuftr.AddNew();
                rsAuftr.SetLong("ID", AuftrID);
                SetAuftrBaseData(rsAuftr, "HKDDL", rsBestand.GetLong("KontoID"));
                SetAuftrFromBestand(rsAuftr, rsBestand, true, true);

                rsAuftr.Update();
                rsAuftr.Close();

                return retVal;
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "Add DDL");
                return false;
            }
        }
        /// <summary>
        /// Deletion order for a stored withdrawal: mandate fields are copied, schedule fields are
        /// not. It returns true once written.
        /// </summary>
        static public bool AddGV_HKDSL(RecordSet rsBestand)
        {
            try
            {
                RecordSet rsAuftr = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                int AuftrID = clsDb.FindLastID("Aufträge") + 1;
                rsAuftr.AddNew();
                rsAuftr.SetLong("ID", AuftrID);
                SetAuftrBaseData(rsAuftr, "HKDSL", rsBestand.GetLong("KontoID"));
                SetAuftrFromBestand(rsAuftr, rsBestand, false, true);

                rsAuftr.Update();
                rsAuftr.Close();   

                return true;
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "Add DSL");
                return false;
            }
        }
        /// <summary>
        /// Queues both direct-debit stock fetches where allowed. Each is checked on its own, so
        /// zero, one or two rows may be appended and AuftrID advances accordingly.
        /// </summary>
        static public void HoleBestandLast(RecordSet rs, int KontoID, ref int AuftrID, bool Edit)
        {
            if (clsGVs.HbGVErlaubt("HKDBS", false, KontoID))
            {
                clsGVs.AddGV_HKDBS(rs, KontoID, ref AuftrID,Edit);
            }
            if (clsGVs.HbGVErlaubt("HKDDB", false, KontoID))
            {
                clsGVs.AddGV_HKDDB(rs, KontoID, ref AuftrID, Edit);
            }
        }
        /// <summary>
        /// Appends or edits an HKDBS row without checking HbGVErlaubt. Edit has no default here,
        /// unlike the other helpers.
        /// </summary>
        static public void AddGV_HKDBS(RecordSet rs, int KontoID, ref int AuftrID, bool Edit)     // Hole Bestand Last
        {
            try
            {
                if(!Edit)
                {
                    rs.AddNew();
                    rs.SetLong("ID", AuftrID);
                    AuftrID++;
                }
                SetAuftrBaseData(rs, "HKDBS", KontoID);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "Add DBS");
            }
        }
        /// <summary>
        /// Same as AddGV_HKDBS, but writes kennung HKDDB.
        /// </summary>
        static public void AddGV_HKDDB(RecordSet rs, int KontoID, ref int AuftrID, bool Edit)     // Hole Bestand Last
        {
            try
            {
                if (!Edit)
                {
                    rs.AddNew();
                    rs.SetLong("ID", AuftrID);
                    AuftrID++;
                }
                SetAuftrBaseData(rs, "HKDDB", KontoID);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "Add DDB");
            }
        }


        /// <summary>
        /// Writes one HKDMB row at once, only if it is allowed for the account. Otherwise nothing
        /// happens and no message is shown.
        /// </summary>
        static public void AddGV_HKDMB(int KontoID)
        {
            try
            {
                if (clsGVs.HbGVErlaubt("HKDMB", false, KontoID))
                {
                    RecordSet rsAuftr = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                    int AuftrID = clsDb.FindLastID("Aufträge") + 1;
                    rsAuftr.AddNew();
                    rsAuftr.SetLong("ID", AuftrID);
                    SetAuftrBaseData(rsAuftr, "HKDMB", KontoID);
                    rsAuftr.Update();
                    rsAuftr.Close();
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "Add DMB");
            }
        }
        /// <summary>
        /// Writes one HKBMB row at once if it is allowed. The Edit parameter does not change
        /// anything here.
        /// </summary>
        static public void AddGV_HKBMB(int KontoID, bool Edit = false)
        {
            try
            {
                if (clsGVs.HbGVErlaubt("HKBMB", false, KontoID))
                {
                    RecordSet rsAuftr = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                    int AuftrID = clsDb.FindLastID("Aufträge") + 1;
                    rsAuftr.AddNew();
                    rsAuftr.SetLong("ID", AuftrID);
                    SetAuftrBaseData(rsAuftr, "HKBMB", KontoID);
                    rsAuftr.Update();
                    rsAuftr.Close();
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "Add HKBMB");
            }
        }
        /// <summary>
        /// Queues an HKZDF order for a payment file in Zahlungsverkehr on the active account. It
        /// returns true once the row is written. It returns false when the IBAN/BIC check fails,
        /// neither kennung is allowed, the file row is missing or an exception occurs.
        /// </summary>
        static public bool AddGV_HKZDF(int ZahlID, string AusfDatum)
        {
            try
            {
                int KontoID = User.AktivKontoId;
                if (clsDb.CheckAndGetIbanBic(KontoID, true))
                {
                    // Without a KontoID argument, the active account decides. When both checks
                    // fail, HKZDF is checked again with bShow true so that the user sees the
                    // reason.
                    if (clsGVs.HbGVErlaubt("HKZDF", false) || clsGVs.HbGVErlaubt("DKZDF", false))
                    {
                        RecordSet rsZv = new RecordSet("SELECT * FROM Zahlungsverkehr WHERE ID = " + ZahlID.ToString(), User.Db);
                        if (rsZv.EOF)
                        {
                            MessageBox.Show("Zahlungsverkehrsdatei nicht gefunden: " + ZahlID.ToString(), "AddGV_ZDF");
                            return false;
                        }
                        RecordSet rsAuftr = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                        rsAuftr.AddNew();
                        int AuftrID = clsDb.FindLastID("Aufträge") + 1;
                        rsAuftr.SetLong("ID", AuftrID);
                        SetAuftrBaseData(rsAuftr, "HKZDF", KontoID);
                        rsAuftr.SetLong("BestandID", ZahlID);
                        rsAuftr.SetValue("AusfDatum", AusfDatum);
                        // The file's record count goes into Turnus and its total amount into
                        // Betrag, so the order row summarises the file without copying its
                        // entries.
                        rsAuftr.SetLong("Turnus", rsZv.GetLong("Anzahl"));
                        rsAuftr.SetValue("Betrag", rsZv.GetValue("Betrag"));

                        rsAuftr.Update();
                        rsAuftr.Close();
                        rsZv.Close();
                        return true;
                    }
                    else
                        clsGVs.HbGVErlaubt("HKZDF", true);
                }
                return false;
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "Add ZDF");
                return false;
            }
        }
        /// <summary>
        /// Same flow as AddGV_HKZDF with kennung HKZDL, but without an execution date and without a
        /// result value. Missing files and refused kennungen only produce messages.
        /// </summary>
        static public void AddGV_HKZDL(int ZahlID)
        {
            try
            {
                int KontoID = User.AktivKontoId;
                if (clsDb.CheckAndGetIbanBic(KontoID, true))
                {
                    if (clsGVs.HbGVErlaubt("HKZDL", false) || clsGVs.HbGVErlaubt("DKZDL", false))
                    {
                        RecordSet rsZv = new RecordSet("SELECT * FROM Zahlungsverkehr WHERE ID = " + ZahlID.ToString(), User.Db);
                        if (rsZv.EOF)
                        {
                            MessageBox.Show("Zahlungsverkehrsdatei nicht gefunden: " + ZahlID.ToString(), "AddGV_ZDF");
                            return;
                        }
                        RecordSet rsAuftr = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                        rsAuftr.AddNew();
                        int AuftrID = clsDb.FindLastID("Aufträge") + 1;
                        rsAuftr.SetLong("ID", AuftrID);
                        SetAuftrBaseData(rsAuftr, "HKZDL", KontoID);
                        rsAuftr.SetLong("BestandID", ZahlID);
                        rsAuftr.SetLong("Turnus", rsZv.GetLong("Anzahl"));
                        rsAuftr.SetValue("Betrag", rsZv.GetValue("Betrag"));
                        rsAuftr.Update();
                        rsAuftr.Close();
                        rsZv.Close();
                    }
                    else
                    {
                        clsGVs.HbGVErlaubt("HKZDL", true);
                    }
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "Add ZDL");
            }
        }
        /// <summary>
        /// Queues the deletion of a bulk order stored at the bank and optionally shows the
        /// new-orders dialog. Without the dialog it returns true after writing. With the dialog it
        /// returns HbAuftragNeu's result, which is true only when the user chose to go to the
        /// orders page.
        /// </summary>
        static public bool SammelBestandLoeschen(int KontoID, string Kennung, string AuftragsID, string EinrDatum, string AusfDatum, int Anzahl, string Summe, bool zeigeAuftragsFenster = true)  // SammelBestandLoeschen
        {
            try
            {
                
                // The deletion kennung is built from characters 2 and 3 of Kennung, so "HKCME"
                // becomes "HKCML". Kennung must have at least four characters, and only the five
                // listed results are accepted.
                string sTyp = "HK" + Kennung.Substring(2, 2) + "L";
                switch (sTyp)
                {
                    case "HKBML":
                    case "HKCML":
                    case "HKDML":
                    case "HKSLL":
                    case "HKTSL":
                        break;
                    default:
                        BralaLia.MsgBox("Kennung " + Kennung + " wird nicht unterstützt.", "Sammelbestand löschen");
                        return false;
                }

                RecordSet rsAuftr = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                int AuftrID = clsDb.FindLastID("Aufträge") + 1;
                rsAuftr.AddNew();
                rsAuftr.SetLong("ID", AuftrID);
                SetAuftrBaseData(rsAuftr, sTyp, KontoID);
                rsAuftr.SetValue("AuftragsID", AuftragsID);
                rsAuftr.SetValue("DatumVon", EinrDatum);
                rsAuftr.SetValue("DatumBis", AusfDatum);
                rsAuftr.SetLong("Turnus", Anzahl);
                rsAuftr.SetValue("Betrag", Summe);
                // The currency comes from the account, which must be in User.Konten. The dates,
                // count and sum are stored in the generic DatumVon, DatumBis, Turnus and Betrag
                // columns.
                rsAuftr.SetValue("Währung", User.Konten.ItemByID(KontoID).KontoWährung);
                rsAuftr.Update();
                rsAuftr.Close();
                if (zeigeAuftragsFenster)
                {
                    clsGVs.CheckNeueAuftraege();
                    return clsGVs.HbAuftragNeu();
                }
                return true;
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "SammelBestandLöschen");
                return false;
            }
        }
        /// <summary>
        /// Opens the editor that matches the order's kennung. Orders imported with SendDirekt
        /// cannot be edited and only produce a message. Unknown kennungen, and IDs that
        /// sucheAuftrag does not find, do nothing. The result is true except where HoleUmsätze
        /// returns false.
        /// </summary>
        static public bool EditAuftrag(int ID)  // EditAuftrag
        {
            RecordSet rsAuftr = new RecordSet();
            if (clsDb.sucheAuftrag(ID, rsAuftr))
            {
                int KontoID = rsAuftr.GetLong("KontoID");
                if (rsAuftr.GetLong("SendDirekt") > 0)
                {
                    BralaLia.MsgBox("Dieser Auftrag kann nicht geändert werden. Beim Import wurde gewählt, dass die XML-Datei unverändert gesendet werden soll.");
                }
                else
                {
                    // The bulk kennungen go to SammelEdit with mode 1 or 2 as listed. Single
                    // payments go to ZahlungEdit, with 0 as the second argument and the order ID.
                    switch (rsAuftr.GetValue("Kennung"))
                    {
                        case "HKAUB":        // editLandesueberweisung
                        case "HKAUP":        // editLandesueberweisung
                        case "HKBSE":        // editUeberweisung
                        case "HKCCS":        // editUeberweisung
                        case "HKCSE":        // Sepaumbuchung
                        case "HKDSE":        // editUeberweisung
                        case "HKCDE":        // editDauerauftrag
                        case "HKCUM":        // editUmbuchung
                        case "HKDSC":        // editLastschrift
                        case "HKCDN":        // editDauerauftrag
                        case "HKIPZ":        // Instant Payment
                        case "HKUMB":        // editUmbuchung
                                    clsPages.ZahlungEdit(KontoID, 0, ID);
                            break;

                        case "HKCCM":        // editSammelLastschrift
                        case "HKCME":        // editSammelLastschrift
                            pageSammelauftraege.SammelEdit(KontoID, rsAuftr.GetLong("SammelID"), 1);
                            break;

                        case "HKBME":        // editSammelÜberweisung
                        case "HKDME":
                        case "HKDMC":
                            pageSammelauftraege.SammelEdit(KontoID, rsAuftr.GetLong("SammelID"), 2);
                            break;

                        case "HKKDM":        //editKundenmeldung ID
                            pageKundenmeldung.Edit(ID);
                            break;
                        case "HKPPD":
                            pageHandy.Edit(ID);
                            break;
                        // The balance query reopens its fetch form for this order ID, and the
                        // method returns true whatever the form does.
                        case "HKSAL":
                            frmBestandHolen.HoleSaldo(true, ID);
                            return true;
                        case "DKKKU":
                        case "HKKAZ":
                        case "HKCAZ":
                            // This is the only case in which the form's result becomes the
                            // method's result.
                            return frmBestandHolen.HoleUmsätze(true, ID);
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Shorthand for the full overload with bNurAbruf false, discarding whether anything was
        /// sent.
        /// </summary>
        static public bool HbAuftragNeu()
        {
            bool haengt;
            return clsGVs.HbAuftragNeu(false, out haengt);
        }

        /// <summary>
        /// Shorthand that passes bNurAbruf through and discards the sent flag.
        /// </summary>
        static public bool HbAuftragNeu(bool bNurAbruf)
        {
            bool haengt;
            return clsGVs.HbAuftragNeu(bNurAbruf, out haengt);
        }

        /// <summary>
        /// Shows or sends the new orders. It returns true only when the confirmation dialog was
        /// shown and the user chose to go to the orders page. bWasSent reports whether HbDoSend
        /// succeeded. On every path the data-changed flag and the order count display are updated
        /// at the end.
        /// </summary>
        static public bool HbAuftragNeu(bool bNurAbruf, out bool bWasSent)
        {
            bWasSent = false;
            bool netz = false;
            clsPages.Refresh(BralaLia.mibelixPages.AuftraegeNeuPage);

            // Refresh-only batches with the OnlAbrufSofortSnd flag are sent without a dialog.
            // NeueAuftraegeOK is not called on this path, unlike the other two.
            if (BralaLia.Flag.OnlAbrufSofortSnd & bNurAbruf)
            {
                if (clsSend.HbDoSend(true))
                    bWasSent = true;
            }
            else if( BralaLia.Flag.ShowAuftragNeu )
            { 
                frmAuftragNeu zeigAu = new frmAuftragNeu();
                zeigAu.ShowDialog();
                if (zeigAu.SendNow)
                {
                    if (clsSend.HbDoSend(true))
                        bWasSent = true;
                }
                // Runs whether or not the user sent from the dialog, so the shown orders are no
                // longer treated as new afterwards.
                NeueAuftraegeOK();
                netz = zeigAu.GotoAuftraege;

                // The orders page is refreshed if it is already open, and navigated to otherwise.
                if (netz)
                {
                    if (Global.CurrentPage is pageAuftraege)
                        Global.CurrentPage.Aktualisiere();
                    else
                        Global.MainWin.NavigateToPage(mibelixPages.AuftraegePage);
                }
            }
            else
                NeueAuftraegeOK();

            User.DataChanged = true;
            clsAnzeige.ZeigeAnzahlAufträge();
            return netz;
        }


        /// <summary>
        /// Like AlleAktualisieren, but it skips accounts flagged kfUnsichtbar, tells the user when
        /// no account qualified, updates the order count display, and ignores the result of
        /// HbDoSend. The right check comes before the online check here, but the accounts processed
        /// are the same.
        /// </summary>
        static public void MarkierteKontenAktualisieren(bool bAsk = true, int gruppe = -1)   // MarkierteKontenAktualisieren
        {
            try
            {
                bool kontenMarkiert = false;
                MibelixProgress mibelixProgress = null;
                bool haengt = false;
                int i = 0;

                if (BralaLia.Rechte.HasRightOne(BralaLia.mibelixRights.RightUpdate, true))
                {
                    if(User.Konten.Items.Count > 10)
                    {
                        mibelixProgress = new MibelixProgress("Erzeuge Abruf-Aufträge", "", true);
                        mibelixProgress.Show();
                    }

                    RecordSet rsAuftr = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                    RecordSet rsKonten = new RecordSet("SELECT * FROM Konten", User.Db); 
                    int AuftrID = clsDb.FindLastID("Aufträge") + 1;
                    for( int j = 0; j < User.Konten.Items.Count; ++j)
                    {
                        KontoDaten kd = User.Konten.Items[j];
                        // Both conditions must hold: the account is not hidden, and the group
                        // matches (gruppe -1 matches any group).
                        if ((kd.KontoFlags & (int)KontoFlags.kfUnsichtbar) == 0 &&  //nicht versteckt
                            (gruppe == -1 || kd.Gruppe == gruppe))
                        {
                            int KontoID = kd.KontoID;
                            if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.RightUpdate, KontoID))
                            {
                                if (kd.IsOnlineKonto)
                                {
                                    if (mibelixProgress != null)
                                    {
                                        i++;
                                        // The progress formula is the same as in
                                        // AlleAktualisieren: integer percent of User.Konten.Count,
                                        // advanced only for processed accounts.
                                        mibelixProgress.Progress = (100 * i) / User.Konten.Count;
                                        mibelixProgress.Text = kd.KontoName;
                                    }
                                    clsGVs.AktualisiereKonto(rsKonten, rsAuftr, KontoID, ref AuftrID, false);
                                    kontenMarkiert = true;
                                }
                            }
                        }
                    }
                    rsAuftr.Update();
                    rsAuftr.Close();
                    rsKonten.Close();

                    if (mibelixProgress != null)
                    {
                        mibelixProgress.Close();
                    }

                    // Without any processed account, the user gets a message that no accounts are
                    // marked on the overview page, and nothing is checked or sent.
                    if(kontenMarkiert)
                    {
                        clsGVs.CheckNeueAuftraege();
                        if (bAsk)
                        {
                            if (!clsGVs.HbAuftragNeu(true, out haengt))
                            {
                                if(!haengt)
                                    Global.CurrentPage.Aktualisiere();
                            }
                        }
                        else
                        {
                            // The send result is not used here, so failures produce no message
                            // from this method.
                            clsSend.HbDoSend(true);
                        }
                        clsAnzeige.ZeigeAnzahlAufträge();
                    }
                    else
                        BralaLia.MsgBox("Auf der Übersichtsseite sind keine Konten für den Abruf markiert.");        
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "MarkierteKontenAktualisieren");
            }
        }
        /// <summary>
        /// Lists the 13 refresh kennungen that CheckNeueAuftraege may replace silently. HKKAN,
        /// HKKKU, DKKKS alternatives such as HKKKS, DKFAF and DKBUM are not in the list, so their
        /// duplicates are counted and asked about instead.
        /// </summary>
        static public bool IsAbrufAuftrag(string Kennung)
        {
            return ( Kennung == "HKSAL" || Kennung == "HKKAZ" || Kennung == "HKDAB" || Kennung == "HKTUB"
                || Kennung == "HKCDB" || Kennung == "HKCSB" || Kennung == "HKWPD" || Kennung == "DKKKU" || Kennung == "DKKKS"
                || Kennung == "HKEKA" || Kennung == "HKEKP" || Kennung == "HKKAU" || Kennung == "HKCAZ");
        }
        /// <summary>
        /// Returns the readable segment name that HbGVErlaubt uses in its refusal messages.
        /// </summary>
        static public string SegmentText(string Kennung)
        {
            return HbciSegmente.GetSegmentText(Kennung);
        }
        /// <summary>
        /// Writes a foreign payment as an HKAUP or HKAUB row, chosen by zahl.AuslandAUP. With Edit,
        /// the existing row with ID is opened and overwritten, keeping its ID. Otherwise a new row
        /// gets the next free ID. Exceptions are shown in a message box and not rethrown.
        /// </summary>
        static public void AuslandAuftragErstellen(MibelixZahlform zahl, bool Edit, int ID)
        {
            try
            {
                RecordSet rsAuftr;
                if (Edit)
                {
                    rsAuftr = new RecordSet("select * from Aufträge where ID = " + ID.ToString(), User.Db);
                }
                else
                {
                    rsAuftr = new RecordSet("select * from Aufträge", User.Db);
                    rsAuftr.AddNew();
                    rsAuftr.SetLong("ID", clsDb.FindLastID("Aufträge") + 1);
                }
                if (zahl.AuslandAUP)
                {
                    SetAuftrBaseData(rsAuftr, "HKAUP", zahl.KontoId);
                }
                else
                {
                    SetAuftrBaseData(rsAuftr, "HKAUB", zahl.KontoId);
                }
                // This comes after SetAuftrBaseData so that it overrides psError. A row set to
                // psAngekommen is not picked up by CheckNeueAuftraege or NeueAuftraegeOK, because
                // both filter on psError.
                if (BralaLia.GetFlag(mibelixFlags.flagSofortUpload))
                    rsAuftr.SetLong("Status", (int)mibelixAuftragStatus.psAngekommen);
                // Memo holds the zahl.DTAZV text. BankLand is always written empty.
                rsAuftr.SetValue("Memo", zahl.DTAZV);
                rsAuftr.SetValue("Betrag", zahl.Betrag);
                rsAuftr.SetValue("Währung", zahl.Währung);
                rsAuftr.SetValue("Name", zahl.EmpfName);
                rsAuftr.SetValue("BankLand", "");
                rsAuftr.SetValue("EmpfBLZ", zahl.EmpfBLZ);
                rsAuftr.SetValue("EmpfKonto", zahl.EmpfKontoNr);
                rsAuftr.SetValue("Vwz", zahl.Vwz);
                rsAuftr.SetLong("KategorieID", zahl.Kategorie);
                rsAuftr.SetValue("Notiz", zahl.Notiz);

                // A signature naming the current user is stored only when User.SaveBuch is set.
                if (User.SaveBuch)
                    rsAuftr.SetValue("Signatur", clsUserSave.AuftrSetSavedUser(User.UserName, "", User.SaveBuch, User.SaveSend));

                rsAuftr.Update();
                rsAuftr.Close();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "HKAUBAuftragErstellen");
            }
        }
        /// <summary>
        /// Fetches the building-society account overview through the admin channel rather than by
        /// queuing an order row. It returns true only after SendInit and HbciAdmin both succeed.
        /// The permission check uses the active account, and the KontoID parameter is not used.
        /// </summary>
        static public bool BausparHoleUebersicht(int KontoID, int BankID)
        {
            if (!HbGVErlaubt("DKBKU", false))
            {
                BralaLia.MsgBox("Übersicht der Bausparkonten abrufen wird für Ihr Konto oder von Ihrem Institut per HBCI/FinTS nicht unterstützt");
            }
            else
            {
                if (clsSend.SendInit())
                {
                    // The static admin mode is set immediately before the HbciAdmin call that uses
                    // "DKBKU" and the given BankID.
                    Mibelix.Banco.Send.MibelixHbciAdmin.Modus = Mibelix.Banco.Send.MibelixHbciAdmin.AdminModus.BausparDetails;
                    if (clsSend.Send.HbciAdmin("DKBKU", BankID,User.Db, User.Konten,Global.Comm, Global.MainWin))
                    {
                        BralaLia.MsgBox("Auftrag erfolgreich durchgeführt");
                        clsSend.SendFinished();
                        return true;
                    }
                }
                // SendFinished is also called when SendInit or HbciAdmin fails, so every path
                // through the else branch ends the send session.
                clsSend.SendFinished();
            }
            return false;
        }
    }
}
