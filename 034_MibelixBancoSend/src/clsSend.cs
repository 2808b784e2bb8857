/*
 * Collects pending payment orders from the Aufträge table, groups them into send entries per bank
 * connection, and hands each entry to the HBCI, EBICS or screen-scraping sender. DoSend reads the
 * orders of one status sorted by KontoID. It checks each account with KontoNotAllowed and each
 * order with AuftragCanSend, then files the account into the shared Global.BankSend list through
 * AddSscKonto, AddDkbSscKonto or AddBankToSend. After sorting that list and showing the send list,
 * SendBanken walks it by index and picks a sender from each entry's Modus, and the whole pass
 * repeats while CheckAndAskConnRetry returns true. SendOver then sets Global.SendFinished, and
 * DoSend closes the connection window; flags such as AbortSend, LastErrorCode and frmConn are
 * shared state between these steps and the senders.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using Mibelix.Banco.Db;
using Mibelix.Banco.Comm;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;
using System.Linq;
using static Mibelix.Banco.Option.BralaLia;

namespace Mibelix.Banco.Send
{
    /// <summary>
    /// Holds no fields of its own, so every method reads and writes the shared Global send list,
    /// flags and connection window.
    /// </summary>
    internal static class clsSend
    {
        /// <summary>
        /// Returns the result of SendBanken, or false on an early exit (no accounts, a refused
        /// account, nothing to send) or on an exception. The out flag bNurAbruf stays true only
        /// while every permitted order is a pure retrieval. With status AddRequest and bDelete set,
        /// the new orders are deleted after the send.
        /// </summary>
        public static bool DoSend(int status, out bool bNurAbruf, bool bDelete = false, bool bAskIfSend = true)
        {
            RecordSet rs;

            // Remembers the account of the previous record. Because the query sorts by KontoID,
            // the account lookup and the licence check run once for each run of records that share
            // a KontoID, not once per record.
            int lastKontoID = -1;
            // Kept across records of the same account; null when the account is not among the
            // active accounts, which makes its orders be skipped.
            KontoDaten kd = null;
            int KontoID;
            // Filled per record by AuftragCanSend: Zahl is that order's transfer amount and Last
            // its debit amount, each 0 when the order moves no money of that kind.
            Double Zahl = 0;
            Double Last = 0;
            int nAnzahlAktiv = 0;
            clsBank Bank = null;
            bool bConnRetry;
            // Names the current stage, so the exception message can show where the send stopped.
            string pos = "";
            bool SSC, SscDkb;
            bool bNACHRET = false;
            bool tmpChk;
            bool SSCAnz = false;
            SSC = false;
            SscDkb = false;

            bNurAbruf = true;
            try
            {
                Log.Add("DoSend: Start");
                // Cleared before each run because SendBanken and the send list both set it and
                // SendBanken stops at the next entry when it is true.
                Global.AbortSend = false;
                pos = "Start";
                clsDb.HbAuftraegeFlagsOK();
                // Without any active account, nothing is read; the caller gets false while
                // bNurAbruf is still true.
                if (Global.Konten.Count == 0)
                {
                    MessageBox.Show("Keine aktiven Konten vorhanden!", "HbSend: DoSend");
                    return false;
                }
                // The list is global, and the Add methods merge orders into entries they find in
                // it, so entries left over from an earlier run must not remain.
                Global.BankSend.Clear();
                bNurAbruf = true;
                // Reset here; AddBankToSend sets it when it creates an EBICS entry for an order
                // that is not a pure retrieval.
                Global.EbicsOrderSent = false;
                pos = "BeFor";
                Log.Add("DoSend: Konten " + Global.Konten.Count.ToString());
                // Only payment-type orders of the requested status are read, and the ORDER BY
                // KontoID is what lets the account caching below work.
                rs = new RecordSet("SELECT * FROM Aufträge WHERE Typ = " + ((int)mibelixAuftragsTyp.Zahlung).ToString() + " AND Status = " + status.ToString() + " ORDER BY KontoID", Global.Db);
                Log.Add("DoSend: Aufträge zu senden: " + rs.RecordCount.ToString());
                while (!rs.EOF)
                {
                    KontoID = (int)rs.GetLong("KontoID");
                    // Reset for every record, so each permitted order is routed on its own with a
                    // count of 1. Example: three permitted orders of one account make three calls
                    // to the Add method, each adding 1 to that entry's AnzAuftr.
                    nAnzahlAktiv = 0;
                    Log.Add("DoSend: Aufträge für KontoID = " + KontoID.ToString());
                    // The account lookup and the licence check run only when the KontoID changes
                    // from the previous record.
                    if (KontoID != lastKontoID)
                    {
                        lastKontoID = KontoID;
                        kd = Global.Konten.ItemByID(KontoID);
                        // An inactive account only gets a log line; kd stays null, so the order
                        // below is neither checked nor counted.
                        if (kd == null)
                        {
                            Log.Add("Konto mit ID " + KontoID.ToString() + " inaktiv");
                        }
                        else
                        {
                            // A refused account ends the whole run with false, not just this
                            // account; KontoNotAllowed has already shown the reason.
                            if (KontoNotAllowed(KontoID, kd))
                            {
                                Log.Add("DoSend: KontoNotAllowed");
                                return false;
                            }
                        }
                    }
                    // Reset so that a skipped order leaves the retrieval flag passed on to
                    // AddBankToSend at true.
                    tmpChk = true;
                    if (kd != null)
                    {
                        //Ist der Auftrag erlaubt? Und ist er zu senden?
                        Log.Add("Auftrag für Konto " + kd.KontoName + " " + rs.GetValue("Kennung"));
                        // Only a permitted order is counted. tmpChk comes back false for orders
                        // that move money or place an order, and the AND makes one such order turn
                        // the whole run into a real send.
                        if (AuftragCanSend(rs, KontoID, out Zahl, out Last, out tmpChk))
                        {
                            bNurAbruf = bNurAbruf && tmpChk;
                            nAnzahlAktiv++;
                        }
                    }

                    // Both route flags are cleared per record because IsSscKonto only ever sets
                    // them to true.
                    SSC = false;
                    SscDkb = false;
                    if (nAnzahlAktiv > 0)
                    {
                        // IsSscKonto may set nAnzahlAktiv to 0 when the screen-scraping route is
                        // not licensed; the next check then drops the order.
                        if (IsSscKonto(kd, ref nAnzahlAktiv, ref SscDkb, ref SSC))
                        {
                            Log.Add("DoSend: IsSscKonto");
                        }
                    }

                    if (nAnzahlAktiv > 0)
                    {
                        // The route is chosen in this order: plain screen scraping, then the
                        // Sec_DKBSSC variant, else the regular bank entry. IsSscKonto returns at
                        // its first match, so at most one of the two flags is set.
                        if (SSC)
                        {
                            Bank = AddSscKonto(kd, nAnzahlAktiv, Zahl, Last);
                        }
                        else if (SscDkb)
                        {
                            Bank = AddDkbSscKonto(kd, nAnzahlAktiv, Zahl, Last);
                        }
                        else
                        {
                            // The retrieval flag of this order decides the entry's NurAbruf, and
                            // the out flag reports whether the new entry has several media; it
                            // goes to the send list as SSCAnz.
                            AddBankToSend(kd, nAnzahlAktiv, Zahl, Last, out SSCAnz, tmpChk);
                        }
                        if (Bank != null)
                        {
                            Log.Add("DoSend: BankID=" + Bank.BankID.ToString() + " " + Bank.BankName + " Konten " + Bank.Konten.Count.ToString());
                        }
                    }
                    rs.MoveNext();
                }
                Log.Add("BanksToSend = " + Global.BankSend.Count.ToString());
                // When no order could be grouped, the user is told and the run ends with false
                // before any dialog or connection.
                if (Global.BankSend.Count == 0)
                {
                    MessageBox.Show("Es gibt keine Aufträge, die gesendet werden können.", "Send.DoSend");
                    return false;
                }
                Log.Add("DoSend: Sort");
                // Sorts the entries by clsBank's own ordering; SendBanken later sends them in this
                // order.
                Global.BankSend.Sort();
                // Cleared here and set again by SendOver or by a cancelled send list; DoSend waits
                // for it after the send loop.
                Global.SendFinished = false;

                // In activation mode the log title is left as it is, and below the send list and
                // the connection window are skipped.
                if (clsFreischalt.IsFreischaltung)
                {
                }
                else
                {
                    if (bNurAbruf)
                    {
                        Log.Titel = "Konten abrufen";
                    }
                    else
                    {
                        Log.Titel = "Aufträge senden";
                    }
                }
                pos = "Before Do";
                //Senden
                do
                {

                    // Each pass clears the error code so that CheckAndAskConnRetry judges only the
                    // errors of this pass.
                    Global.LastErrorCode = 0;
                    bConnRetry = false;
                    Log.Aktion("Aufträge senden");
                    pos = "SendeListe";
                    Log.Add("DoSend - vor SendeListe.zeige");
                    // Totals and progress are reset per pass, so a retry does not add to the
                    // counts of the failed pass.
                    Global.GesamtAuftr = 0;
                    Global.GesamtSuccess = 0;
                    Global.ResetProgress();
                    // Activation mode sends at once, without the send list dialog or a connection
                    // window.
                    if (clsFreischalt.IsFreischaltung)
                    {
                        Log.Add("DoSend - Freischaltung - SendBanken");
                        bNACHRET = SendBanken(status);
                    }
                    else
                        if (frmSendeListe.zeige(SSCAnz))
                    {
                        // Reached when the user confirmed the send list.
                        pos = "ShowConnWin";
                            // The connection window is shown when the ShowComm flag is set or when
                            // real orders are sent. For a pure retrieval without that flag a
                            // ConnWin is only created, so frmConn is still set for the Finished
                            // and Close calls made later.
                            if (BralaLia.GetFlag(mibelixFlags.ShowComm) || !bNurAbruf)
                        {
                            Log.Add("DoSend - ShowNewConnWin");
                            Global.ShowNewConnWin(Global.eSendModus.Normal, bNurAbruf);
                        }
                        else
                        {
                            Global.frmConn = new ConnWin();
                        }
                        Log.Add("DoSend - SendBanken");
                        bNACHRET = SendBanken(status);
                    }
                    else
                    {
                        // The user cancelled the send list: the run counts as finished and
                        // aborted, and bNACHRET keeps its value from any earlier pass.
                        Log.Add("DoSend: SendFinished (SendeListe)");
                        Global.SendFinished = true;
                        Global.AbortSend = true;
                    }
                    // Only the error code 19999 can lead to a retry, and only if the user answers
                    // Yes; then the whole pass, send list included, runs again.
                    bConnRetry = CheckAndAskConnRetry();
                }
                while (bConnRetry);
                // The follow-up communication check runs only after a normal run that was not
                // aborted.
                if (!Global.AbortSend)
                {
                    if (!clsFreischalt.IsFreischaltung)
                    {
                        clsFreischalt.CommCheckNew();
                    }
                }
                // Closes the connection state and sets SendFinished.
                SendOver(bNACHRET);
                // Waits for Global.SendFinished, which SendOver sets just above.
                while (!Global.SendFinished)
                {
                }
                // The window reference is cleared so that the next run, and SendOver in it, start
                // without the old window.
                if (Global.frmConn != null)
                {
                    Global.frmConn.Close();
                    Global.frmConn = null;
                }
                // New orders are deleted only when both the AddRequest status and the bDelete
                // request apply; other statuses keep their orders.
                if (status == (int)mibelixAuftragStatus.AddRequest && bDelete)
                {
                    clsDb.LöscheNeueAufträge();
                }
                // The result is true only when the last pass of SendBanken reported no failed
                // bank.
                return bNACHRET;

            }
            catch (Exception Ex)
            {
                // The message adds the stage from pos; the method then returns false.
                MessageBox.Show("DoSend: Abbruch des Sendevorgangs!" + Environment.NewLine
                    + "Fehler: " + Ex.Message
                    + Environment.NewLine + "Pos=" + pos,
                    "HbSend: DoSend",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

        }
        /// <summary>
        /// Returns true when orders for this account must not be sent, after showing the reason.
        /// Three checks run in turn: in the basic licence state only the basic account may send, a
        /// PayPal-type account needs the PayPalVG function, and an EBICS account needs the EBICS
        /// module unless the app runs in activation mode.
        /// </summary>
        private static bool KontoNotAllowed(int KontoID, KontoDaten konto)
        {
            // The enum values are compared as integers.
            if ((int)Global.Comm.User.State == (int)mibelixCommState.syBasis)
            {
                if (clsFreischalt.CheckKontoInactive(KontoID))
                {
                    Log.Add("  Konto nicht Basis-Konto");
                    KontoDaten basiskonto;
                    string AnzeigeKonto;
                    // The account to name in the message comes from AktivKontoId; when that
                    // account is missing or inactive, the stored basic account number of Comm is
                    // shown.
                    basiskonto = Global.Konten.ItemByID(Global.AktivKontoId);
                    if (basiskonto == null)
                    {
                        Log.Add("  Aufträge für Konto " + konto.KontoNummer + " Basis-Konto inaktiv oder nicht vorhanden");
                        AnzeigeKonto = Global.Comm.BasisKonto;
                    }
                    else
                    {
                        Log.Add("  Aufträge für Konto " + konto.KontoNummer + " Basis-Konto " + basiskonto.KontoNummer);
                        AnzeigeKonto = basiskonto.KontoNummer;
                    }
                    BralaLia.MsgBox("Sie versuchen Aufträge für das Konto " + konto.KontoNummer + " zu senden."
                        + Environment.NewLine
                        + "Mit der Basis-Version können Sie aber nur Aufträge für das Konto " + AnzeigeKonto + " senden.");
                    return true;
                }
            }
            // This check runs in every licence state, not only in the basic one.
            if (konto.KontoTyp == mibelixKontoTyp.PayPal)
            {
                if (!BralaLia.IsAllowed(mibelixFunctions.PayPalVG))
                {
                    Log.Add("  PayPal nicht erlaubt");
                    BralaLia.MsgBox("Sie versuchen Aufträge für ein PayPal-Konto zu senden."
                        + Environment.NewLine
                        + "Mit der Basis-Version können Sie aber nur Aufträge für das Konto "
                        + Global.Konten.ItemByID(Global.AktivKontoId).KontoNummer + " senden.");
                    return true;
                }
            }
            // In activation mode EBICS accounts pass without the module check.
            if (konto.SecModus == HbSecModus.Sec_Ebics && !clsFreischalt.IsFreischaltung)
            {
                if (!BralaLia.IsAllowed(mibelixFunctions.EBICS))
                {
                    Log.Add("  EBICS nicht erlaubt");
                    MessageBox.Show("Sie möchten EBICS-Aufträge versenden, aber das EBICS-Modul ist nicht freigeschaltet.",
                        "EBICS");
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Decides whether an account takes a screen-scraping route and reports it through the ref
        /// flags, returning true only when one was set. The first branch needs bank code 12030000,
        /// an account number longer than 10 characters and the DKKKU business transaction; the
        /// second needs the SSC online mode. When the matching function is not licensed, anz is set
        /// to 0, which makes DoSend drop the order.
        /// </summary>
        private static bool IsSscKonto(KontoDaten konto, ref int anz, ref bool SscDkb, ref bool Ssc)
        {
            // Example: an account at bank code 12030000 with a 12-character number and DKKKU
            // allowed sets SscDkb when SSC is licensed; with 10 characters it falls through to the
            // online-mode check.
            if (konto.BLZ_Bank == "12030000")
            {
                if (konto.KontoNummer.Length > 10)
                {
                    if (konto.GVErlaubt("DKKKU"))
                    {
                        if (BralaLia.IsAllowed(mibelixFunctions.SSC))
                        {
                            SscDkb = true;
                            return true;
                        }
                        else
                        {
                            Log.Add("DoSend - DKB-Screenscraping - nicht erlaubt");
                            anz = 0;
                        }
                    }
                }
            }

            // Also reached when the first branch refused the licence, so its anz = 0 still stands
            // even if this branch returns true.
            if (konto.OnlineModus == (int)mibelixOnlineModus.SSC)
            {
                Log.Add("  Screenscraping");
                if (BralaLia.IsAllowed(mibelixFunctions.SSCG))
                {
                    Ssc = true;
                    return true;
                }
                else
                {
                    Log.Add("DoSend - Screenscraping - nicht erlaubt");
                    anz = 0;
                }
            }

            return false;
        }
        /// <summary>
        /// Files the account into a screen-scraping entry of its own, one per account, and adds
        /// this order's count to it. Example: KontoID 17 creates an entry with BankID -17, and the
        /// next order of account 17 finds that entry and raises its AnzAuftr by 1.
        /// </summary>
        private static clsBank AddSscKonto(KontoDaten konto, int anz, double dZahl, double dLast)
        {
            //Screenscraping
            bool Found = false;
            Log.Add("DoSend - SSC Konto");
            clsBank Bank = null;
            // When no entry matches, Bank ends as the last list item, and the Add call below
            // replaces it.
            for (int i = 0; i < Global.BankSend.Count; i++)
            {
                Bank = Global.BankSend.Items[i];
                // The lookup compares BankID with the negated KontoID, which is what a newly
                // created entry stores, so later orders of the same account join that entry.
                if (Bank.BankID == -konto.KontoID && Bank.Modus == HbSecModus.Sec_SSC)
                {
                    Found = true;
                    break;
                }
            }
            Log.Add("DoSend - Found=" + Found.ToString());
            if (!Found)
            {
                Bank = Global.BankSend.Add();
                Bank.BankName = konto.BankName;
                Bank.Modus = HbSecModus.Sec_SSC;
                Bank.BankID = -konto.KontoID;
            }
            // AddKonto is called for every order routed here, each time with that order's amounts.
            Bank.AddKonto(konto, dZahl, dLast);
            Bank.AnzAuftr = Bank.AnzAuftr + anz;
            return Bank;
        }
        /// <summary>
        /// Keys the entry by the real BankID together with Sec_DKBSSC. All such accounts of one
        /// bank share one entry, separate from a regular HBCI entry of the same bank, which has
        /// another Modus.
        /// </summary>
        private static clsBank AddDkbSscKonto(KontoDaten konto, int anz, double dZahl, double dLast)
        {
            //DKB-Kreditkarten-Konto: Es sind zwei Banken einzurichten: HBCI (urspr. eingerichtetes Konto)
            //                                                          Screenscraping (neu)
            bool Found = false;
            Log.Add("DoSend - DKB Kreditkartenkonto");
            clsBank Bank = null;
            // The search only matches entries of mode Sec_DKBSSC, so a regular entry with the same
            // BankID is never reused here.
            for (int i = 0; i < Global.BankSend.Count; i++)
            {
                Bank = Global.BankSend.Items[i];
                if (Bank.BankID == konto.BankID && Bank.Modus == HbSecModus.Sec_DKBSSC)
                {
                    Found = true;
                    break;
                }
            }
            Log.Add("DoSend - Found=" + Found.ToString());
            if (!Found)
            {
                Bank = Global.BankSend.Add();
                Bank.BankID = konto.BankID;
                Bank.BankName = konto.BankName;
                Bank.Modus = HbSecModus.Sec_DKBSSC;
            }
            Bank.AddKonto(konto, dZahl, dLast);
            Bank.AnzAuftr = Bank.AnzAuftr + anz;
            return Bank;
        }
        /// <summary>
        /// Finds the entry for this account's bank and customer ID, or creates one and loads the
        /// bank's connection data from the database. On a match the order count is added and
        /// NurAbruf is ANDed in. bMultiMed is true only when a newly created entry ends up with
        /// several tab-separated media.
        /// </summary>
        private static clsBank AddBankToSend(KontoDaten konto, int anz, double dZahl, double dLast, out bool bMultiMed, bool bNurAbruf)
        {
            RecordSet rsBanken = new RecordSet();
            bool Found = false;
            string KundenID;
            clsBank Bank = null;
            bMultiMed = false;
            // Starts with the account's own customer ID; the EBICS rule below may replace it with
            // the ID of an existing entry.
            KundenID = konto.KundenID;
            for (int i = 0; i < Global.BankSend.Count; i++)
            {
                clsBank Bk = Global.BankSend.Items[i];
                // The replaced ID is kept for the comparisons in this and all later iterations of
                // the loop.
                if (konto.SecModus == HbSecModus.Sec_Ebics && Bk.BankID == konto.BankID && Bk.Modus == HbSecModus.Sec_Ebics)
                {
                    // For EBICS the customer ID of an existing EBICS entry of the same bank is
                    // used as the key, so every EBICS account of that bank joins the first such
                    // entry found.
                    KundenID = Bk.KundenID;
                }
                // For banks with the BenutzerKIDGleich flag or code 12030000 only the BankID is
                // compared. Example: two accounts of one bank with customer IDs A and B share one
                // entry when the flag is set and get two entries when it is not.
                if ((Bk.Flags & (long)mibelixBankFlags.BenutzerKIDGleich) != 0 || Bk.BLZ == "12030000")
                {
                    Log.Add("  Bank-Flag: Benutzer = Kunden-ID, KID nicht vergleichen");
                    if (Bk.BankID == konto.BankID)
                    {
                        Found = true;
                        Bank = Bk;
                        break;
                    }
                }
                else
                {
                    // Otherwise the bank and the customer ID must both match.
                    if (Bk.BankID == konto.BankID && Bk.KundenID == KundenID)
                    {
                        Found = true;
                        Bank = Bk;
                        break;
                    }
                    else
                    {
                        // The last fallback finds no-security entries, which the PayPal branch
                        // below keys by -KontoID.
                        if (Bk.Modus == HbSecModus.Sec_KeinSicherheit && Bk.BankID == -konto.KontoID)
                        {
                            Found = true;
                            Bank = Bk;
                            break;
                        }
                    }
                }
            }
            if (Found)
            {
                // A found entry receives the amounts only through AddKonto; its Zahl and Last
                // fields are set only when an entry is created.
                Bank.AnzAuftr = Bank.AnzAuftr + anz;
                Bank.AddKonto(konto, dZahl, dLast);
                Bank.NurAbruf = Bank.NurAbruf && bNurAbruf;
            }
            else
            {
                // New entry: the count, the amounts and the retrieval flag of this first order
                // start its totals.
                Bank = Global.BankSend.Add();
                Bank.BankID = konto.BankID;
                Bank.KundenID = KundenID;
                Bank.BankName = konto.BankName;
                Bank.AddKonto(konto, dZahl, dLast);
                Bank.AnzAuftr = anz;
                Bank.Zahl = dZahl;
                Bank.Last = dLast;
                Bank.NurAbruf = bNurAbruf;
                // SucheBankByID fills rsBanken with the bank row when the BankID is found.
                if (clsDb.SucheBankByID(Bank.BankID, rsBanken))
                {
                    Bank.Flags = rsBanken.GetLong("Flags");
                    Bank.Modus = (HbSecModus)rsBanken.GetLong("Sicherheitsmodus");
                    // With this flag the stored user ID replaces the customer ID, which is why
                    // entries with the flag are matched by BankID alone above.
                    if ((Bank.Flags & (long)mibelixBankFlags.BenutzerKIDGleich) != 0)
                    {
                        Log.Add("  Bank-Flag: Benutzer = Kunden-ID");
                        Bank.KundenID = rsBanken.GetValue("Benutzerkennung");
                    }
                    if (Bank.BLZ == "12030000")
                    {
                        Log.Add("  DKB: Benutzer = Kunden-ID");
                        Bank.KundenID = rsBanken.GetValue("Benutzerkennung");
                    }
                    if (Bank.Modus == HbSecModus.Sec_Ebics)
                    {
                        // Set only when an EBICS entry is created; a later order that joins the
                        // entry does not set it.
                        if (!bNurAbruf) Global.EbicsOrderSent = true;
                    }
                    Bank.URL = rsBanken.GetValue("Kommunikationsadresse");
                    Bank.Medium = (HbMedium)rsBanken.GetLong("Sicherheitsmedium");
                    Bank.MediumName = rsBanken.GetValue("MediumName");
                    Bank.TANVerf = rsBanken.GetValue("TANVerfahren");
                    Bank.TANVerfErlaubt = rsBanken.GetValue("TANVerfErlaubt");
                    Bank.TANMediumBez = rsBanken.GetValue("TANMediumBez");
                    Bank.TANMedien = rsBanken.GetValue("TANMedien");
                    Bank.BLZ = rsBanken.GetValue("Bankleitzahl");
                    Bank.HBCIVersion = rsBanken.GetLong("HBCIVersion");
                    // Takes the account's media when the entry has none. Otherwise CheckMedien
                    // narrows the entry's list to the account's media it contains, or to "-" when
                    // none match. Example: entry "A\tB" and account "B\tC" give "B".
                    if (string.IsNullOrEmpty(Bank.Medien)) Bank.Medien = konto.Medien; else if (Bank.Medien!=konto.Medien) CheckMedien(ref Bank.Medien, konto.Medien);
                    // A tab means more than one medium is left, and DoSend passes this on to the
                    // send list as SSCAnz.
                    if (Bank.Medien.Contains('\t')) bMultiMed = true;
                    rsBanken.Close();
                }
                else
                {
                    // With no bank row, a PayPal-type account gets a no-security entry keyed by
                    // -KontoID, which the fallback search above finds again; any other account
                    // gets a message and the rejected mode.
                    if (konto.KontoTyp == mibelixKontoTyp.PayPal)
                    {
                        Bank.Modus = HbSecModus.Sec_KeinSicherheit;
                        Bank.Medium = HbMedium.Institut;
                        Bank.BankID = -konto.KontoID;

                    }
                    else
                    {
                        BralaLia.MsgBox("Zu Konto " + konto.KontoName + " wurde das zugehörige Institut nicht gefunden!"
                            + Environment.NewLine + "Bitte überprüfen Sie die Konto-Daten in der Kontenverwaltung",
                            "HbSend.DoSend", MessageBoxButton.OK,
                            MessageBoxImage.Hand);
                        Bank.Modus = HbSecModus.Sec_Abgelehnt;
                    }
                }
                rsBanken = null;
                // A rejected entry keeps a count of 0, so SendBanken skips it.
                if (Bank.Modus == HbSecModus.Sec_Abgelehnt) Bank.AnzAuftr = 0;
            }
            return Bank;
        }
        /// <summary>
        /// Sends every entry of Global.BankSend in list order and returns true when no sender
        /// reported a failure, false on an exception. An entry with AnzAuftr 0 is skipped. After
        /// each entry, AbortSend stops the loop, so the current bank is finished before the stop.
        /// With axSend set, the closing summary message is not shown.
        /// </summary>
        public static bool SendBanken(int Status, bool axSend = false)
        {
            bool bFehler = false;
            try
            {
                Log.Add("SendBanken: " + Global.BankSend.Count.ToString());
                for (int i = 0; i < Global.BankSend.Count; i++)
                {
                    Global.SetProgress(0);
                    // The active index is set before the sender runs, so other code reading
                    // BankSend.Active sees the entry being sent.
                    Global.BankSend.Active = i;
                    clsBank Bank = Global.BankSend.Items[i];
                    Log.NextBank(Bank);
                    if (Bank.AnzAuftr > 0)
                    {
                        Log.zeigeBankAktion(Bank.BankName);
                        Log.Add("DoSend - SendBank " + Bank.BankName);

                        // The branches rely on the numeric order of HbSecModus: modes below
                        // Sec_Ebics go to HBCI, Sec_Ebics and Sec_KeinSicherheit go to EBICS, and
                        // modes from Sec_DKBSSC upward go to screen scraping. A mode that matches
                        // none of them is skipped and counts as no error.
                        if (Bank.Modus < HbSecModus.Sec_Ebics)
                        {
                            if (!clsSendHbci.Send(Status, Bank))
                            {
                                bFehler = true;
                            }
                        }
                        else if (Bank.Modus == HbSecModus.Sec_Ebics || Bank.Modus == HbSecModus.Sec_KeinSicherheit)
                        {
                            if (!clsEbics.SendNeu(Status, Bank))
                            {
                                bFehler = true;
                            }
                        }
                        else if (Bank.Modus >= HbSecModus.Sec_DKBSSC)
                        {
                            if (!clsSsc.SSCSend(Status, Bank))
                            {
                                bFehler = true;
                            }
                        }
                    }
                    if (Global.AbortSend)
                    {
                        break;

                    }
                }
                // The summary of all banks is shown once, after the loop has stopped.
                if (!axSend)
                {
                    clsResult.ZeigeGesamtMessage();
                }
                return (!bFehler);
            }
            catch (Exception Ex)
            {
                MessageBox.Show("Abbruch des Sendevorgangs!" + Environment.NewLine
                        + "Fehler: " + Ex.Message,
                        "HbSend: SendBanken");
                Log.Add("SendBanken: Exception:");
                Log.Add(Ex.ToString());
                return false;
            }

        }
        /// <summary>
        /// Decides for one order record whether it may be sent, by its Kennung. Most codes need a
        /// licensed function (IsAllowed), a user right for the account (Rechte.HasRight), and for
        /// payments also UserSave.CanSendAuftrag. The out amounts start at 0, so Zahl or Last ends
        /// equal to this order's Betrag. bNurAbruf turns false for orders that move money or place
        /// an order. An exception is logged and shown, and the order counts as refused.
        /// </summary>
        private static bool AuftragCanSend(RecordSet rs,
            int KontoID,
            out Double Zahl,
            out Double Last,
            out bool bNurAbruf)
        {
            Zahl = 0;
            Last = 0;
            bNurAbruf = true;
            try
            {
                Double Betrag;
                string Kennung;

                // The amount field is a string and is converted by BetragWert before it is added
                // to Zahl or Last.
                Betrag = MibelixProcs.BetragWert(rs.GetValue("Betrag"));
                Kennung = rs.GetValue("Kennung");

                switch (Kennung)
                {
                    // Retrieval codes need only the retrieval right; they add no amount and leave
                    // bNurAbruf true.
                    case "HKSAL":
                    // Kontabestandsabfrage
                    case "HKKAZ":
                    // Abrufen St.-Auszüge (camt)
                    case "HKKAN":
                        // Konto-Informationen
                        if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_ABRUF, KontoID)) { return true; }
                        return false;

                    // A recipient account starting with "DE" passes directly. Any other recipient
                    // also needs the HKAOM function; without it the user gets a message and the
                    // order is refused.
                    case "HKCCS":
                        //Einzelüberweisung (SEPA)
                        if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_SEPAEINZELUEBERWEISUNG, KontoID))
                        {
                            if (UserSave.CanSendAuftrag(rs, true))
                            {
                                string empfkto;
                                empfkto = rs.GetValue("EmpfKonto");
                                if (empfkto.StartsWith("DE"))
                                {
                                    Zahl = Zahl + Betrag;
                                    bNurAbruf = false;
                                    return true;
                                }
                                else
                                {
                                    if (BralaLia.IsAllowed(mibelixFunctions.HKAOM, false))
                                    {
                                        Zahl = Zahl + Betrag;
                                        bNurAbruf = false;
                                        return true;
                                    }
                                    else
                                    {
                                        Log.Add("NotAllowed: SEPA-Überweisung an " + empfkto);
                                        MessageBox.Show("Sie möchten eine Überweisung ins Ausland durchführen."
                                            + " Dies wird von Ihrer Version nicht unterstützt.");
                                        return false;
                                    }
                                }

                            }
                        }
                        // A break leads to the final return false, so the order is refused.
                        break;

                    // Needs the function and the transfer right; it adds no amount but still
                    // counts as more than a retrieval.
                    case "HKKDM":
                        //Elektron. Kontoauszug
                        if (BralaLia.IsAllowed(mibelixFunctions.HKKDM))
                        {
                            if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_SEPAEINZELUEBERWEISUNG, KontoID))
                            {
                                bNurAbruf = false;
                                return true;
                            }
                        }
                        break;
                    // The three instant-payment codes share one licence and add to Zahl.
                    case "HKIPD":
                    case "HKIPT":
                    case "HKIPZ":
                        //Inlandszahlung DE SEPA
                        if (BralaLia.IsAllowed(mibelixFunctions.SEPA_Instant))
                        {
                            if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_SEPAEINZELUEBERWEISUNG, KontoID))
                            {
                                if (UserSave.CanSendAuftrag(rs, true))
                                {
                                    Zahl = Zahl + Betrag;
                                    bNurAbruf = false;
                                    return true;
                                }
                            }
                        }
                        break;
                    case "HKCSE":
                        //SEPA-Sammelüberweisung
                        if (BralaLia.IsAllowed(mibelixFunctions.HKCSE))
                        {
                            if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_SEPAEINZELUEBERWEISUNG, KontoID))
                            {
                                if (UserSave.CanSendAuftrag(rs, true))
                                {
                                    Zahl = Zahl + Betrag;
                                    bNurAbruf = false;
                                    return true;
                                }
                            }
                        }
                        break;
                    // These debit codes add their amount to Last, not to Zahl.
                    case "HKDSE":
                    case "HKBSE":
                    case "HKDSC":
                        //SEPA-Sammelbelastung
                        if (BralaLia.IsAllowed(mibelixFunctions.HKDSE))
                        {
                            if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_SEPAEINZELUEBERWEISUNG, KontoID))
                            {
                                if (UserSave.CanSendAuftrag(rs, true))
                                {
                                    Last = Last + Betrag;
                                    bNurAbruf = false;
                                    return true;
                                }
                            }
                        }
                        break;
                    case "HKCCM":
                    case "HKCME":
                    case "HKDME":
                    case "HKBME":
                    case "HKDMC":
                        //SEPA-Massenüberweisung
                        if (BralaLia.IsAllowed(mibelixFunctions.SEPASammelmassenzahlungen))
                        {
                            if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_SEPAEINZELUEBERWEISUNG, KontoID))
                            {
                                if (UserSave.CanSendAuftrag(rs, true))
                                {
                                    // HKCCM and HKCME are credit transfers and add to Zahl; HKDME,
                                    // HKBME and HKDMC add to Last.
                                    if (Kennung == "HKCCM" || Kennung == "HKCME") Zahl = Zahl + Betrag; else Last = Last + Betrag;
                                    bNurAbruf = false;
                                    return true;
                                }
                            }
                        }
                        break;
                    case "HKAOM":
                    case "HKAUB":
                    case "HKAUP":
                        //Auslands-Überweisung (SWIFT)
                        if (BralaLia.IsAllowed(mibelixFunctions.HKAOM))
                        {
                            if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_SEPAEINZELUEBERWEISUNG, KontoID))
                            {
                                if (UserSave.CanSendAuftrag(rs, true))
                                {
                                    Zahl = Zahl + Betrag;
                                    bNurAbruf = false;
                                    return true;
                                }
                            }
                        }
                        break;
                    // A depot retrieval: needs the WPD function and the retrieval right, adds no
                    // amount and leaves bNurAbruf true.
                    case "HKWPD":
                        //Abruf der Depotaufstellung
                        if (BralaLia.IsAllowed(mibelixFunctions.WPD, false))
                        {
                            if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_ABRUF, KontoID))
                            {
                                return true;
                            }
                        }
                        break;
                    // Of the depot codes only HKWPO and HKWPS clear bNurAbruf; none of them adds
                    // an amount.
                    case "HKWPK":
                    case "HKWPO":
                    case "HKWPR":
                    case "HKWPS":
                    case "HKOAN":
                    case "HKWSO":
                        //Depot-Management
                        if (BralaLia.IsAllowed(mibelixFunctions.WPK, false))
                        {
                            if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_SEPAEINZELUEBERWEISUNG, KontoID))
                            {
                                if (Kennung == "HKWPO" || Kennung == "HKWPS") bNurAbruf = false;
                                return true;
                            }
                        }
                        break;
                    // Transfers between accounts use the HKCSE licence and add to Zahl.
                    case "HKUMB":
                    case "HKCUM":
                        //SEPA-Umbuchung
                        if (BralaLia.IsAllowed(mibelixFunctions.HKCSE))
                        {
                            if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_SEPAEINZELUEBERWEISUNG, KontoID))
                            {
                                if (UserSave.CanSendAuftrag(rs, true))
                                {
                                    Zahl = Zahl + Betrag;
                                    bNurAbruf = false;
                                    return true;
                                }
                            }
                        }
                        break;
                    // These codes pass without any licence or right check; all clear bNurAbruf,
                    // and only HKZDF and DKZDF add to Zahl.
                    case "HKZDF":
                    case "HKZDL":
                    case "DKZDF":
                    case "DKZDL":
                        //Beitreibungsauftrag Einzug
                        bNurAbruf = false;
                        if (Kennung == "HKZDF" || Kennung == "DKZDF")
                        {
                            Zahl = Zahl + Betrag;
                        }
                        return true;

                    // Card retrievals need the card function and the retrieval right and leave
                    // bNurAbruf true.
                    case "HKKAU"://Kartenabrechnung nur anfordern
                    case "HKEKA"://Abruf Saldo Girocard
                    case "HKEKP"://Abruf Saldo Girocard Sparkasse
                        if (BralaLia.IsAllowed(mibelixFunctions.Kreditkartenabrechnungen))
                        {
                            if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_ABRUF, KontoID))
                            {
                                return true;
                            }
                        }
                        break;
                    // Needs only the transfer right, with no licence check, and adds to Zahl.
                    case "HKPPD":
                        //PayPal-Verfügung
                        if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_SEPAEINZELUEBERWEISUNG, KontoID))
                        {
                            Zahl = Zahl + Betrag;
                            bNurAbruf = false;
                            return true;
                        }
                        break;
                    // These codes need the mass-payment function and only the retrieval right;
                    // they add no amount and keep bNurAbruf true.
                    case "HKDBS":
                    case "HKDMB":
                    case "HKBMB":
                    case "HKCMB":
                        //SEPA-Sammelmassen-Lastschrift
                        if (BralaLia.IsAllowed(mibelixFunctions.SEPASammelmassenzahlungen))
                        {
                            if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_ABRUF, KontoID))
                            {
                                return true;
                            }
                        }
                        break;
                    // These codes check the HKCSE licence and the retrieval right; they add no
                    // amount.
                    case "HKCSB":
                    case "HKCDB":
                        //SEPA-Sammellastschrift einreichen
                        if (BralaLia.IsAllowed(mibelixFunctions.HKCSE))
                        {
                            if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_ABRUF, KontoID))
                            {
                                return true;
                            }
                        }
                        break;

                    case "DKKKU":
                        //Vormerkpositionen anfordern
                        if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_ABRUF, KontoID))
                        {
                            return true;
                        }
                        break;
                    // Codes without their own case are matched by prefix, and the order matters:
                    // "HKCD" before "HKCS", and the exact "HKDSW" before the "HKDS" prefix, so
                    // HKDSW takes its own licence and adds no amount. Any code that matches none
                    // of these returns true without any check.
                    default:
                        if (Kennung.StartsWith("HKCD"))
                        {
                            if (BralaLia.IsAllowed(mibelixFunctions.HKCSE, false))
                            {
                                if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_SEPAEINZELUEBERWEISUNG, KontoID))
                                {
                                    Zahl = Zahl + Betrag;
                                    bNurAbruf = false;
                                    return true;
                                }
                            }
                        }
                        else if (Kennung.StartsWith("HKCS"))
                        {
                            if (BralaLia.IsAllowed(mibelixFunctions.HKCSE, false))
                            {
                                if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_SEPAEINZELUEBERWEISUNG, KontoID))
                                {
                                    Zahl = Zahl + Betrag;
                                    bNurAbruf = false;
                                    return true;
                                }
                            }
                        }
                        else if (Kennung == "HKDSW")
                        {
                            if (BralaLia.IsAllowed(mibelixFunctions.HKDSW))
                            {
                                if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_SEPAEINZELUEBERWEISUNG, KontoID))
                                {
                                    bNurAbruf = false;
                                    return true;
                                }
                            }
                        }
                        else if (Kennung.StartsWith("HKDS"))
                        {
                            if (BralaLia.IsAllowed(mibelixFunctions.HKDSE))
                            {
                                if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_SEPAEINZELUEBERWEISUNG, KontoID))
                                {
                                    Last = Last + Betrag;
                                    bNurAbruf = false;
                                    return true;
                                }
                            }
                        }
                        else
                        {
                            return true;
                        }
                        break;
                }
            }
            catch (Exception Ex)
            {
                Log.Add("AuftragCanSend : " + Ex.ToString());
                MessageBox.Show(Ex.ToString(), "Send.AuftragCanSend");
            }
            // Reached after a break or after an exception.
            return false;
        }
        /// <summary>
        /// Runs the same checks as AuftragCanSend over all orders of one account and status. It
        /// returns how many are permitted and sums Zahl and Last over them. Unlike AuftragCanSend,
        /// a refused foreign transfer only shows its message, and the loop goes on. Of the instant
        /// codes only HKIPZ has a case; HKIPD and HKIPT reach the default branch and are counted
        /// there.
        /// </summary>
        private static int CountRequests(int KontoID, int Status, out Double Zahl, out Double Last, out bool bNurAbruf)
        {
            int Anzahl = 0;
            Zahl = 0;
            Last = 0;
            bNurAbruf = true;
            Double Betrag;
            string Kennung;
            RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE KontoID = " + KontoID.ToString()
                + " AND Typ = " + ((int)mibelixAuftragsTyp.Zahlung).ToString()
                + " AND Status = " + Status.ToString(), Global.Db);
            // The record set is moved to its first row before the loop reads it.
            rs.MoveFirst();
            while (!rs.EOF)
            {
                Betrag = MibelixProcs.BetragWert(rs.GetValue("Betrag"));
                Kennung = rs.GetValue("Kennung");

                switch (Kennung)
                {
                    case "HKSAL":
                    // Kontabestandsabfrage
                    case "HKKAZ":
                    // Abrufen St.-Auszüge (camt)
                    case "HKKAN":
                        // Konto-Informationen
                        if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_ABRUF, KontoID)) Anzahl++;
                        break;

                    case "HKCCS":
                        if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_SEPAEINZELUEBERWEISUNG, KontoID))
                        {
                            if (UserSave.CanSendAuftrag(rs, true))
                            {
                                string empfkto;
                                empfkto = rs.GetValue("EmpfKonto");
                                if (empfkto.StartsWith("DE"))
                                {
                                    Anzahl++;
                                    Zahl = Zahl + Betrag;
                                    bNurAbruf = false;
                                }
                                else
                                {
                                    if (BralaLia.IsAllowed(mibelixFunctions.HKAOM, false))
                                    {
                                        Anzahl++;
                                        Zahl = Zahl + Betrag;
                                        bNurAbruf = false;
                                    }
                                    else
                                    {
                                        Log.Add("NotAllowed: SEPA-Überweisung an " + empfkto);
                                        MessageBox.Show("Sie möchten eine Überweisung ins Ausland durchführen."
                                            + " Dies wird von Ihrer Version nicht unterstützt.");
                                    }
                                }

                            }
                        }
                        break;
                    case "HKKDM":
                        //Anzeigen elektronische Kontoauszüge
                        if (BralaLia.IsAllowed(mibelixFunctions.HKKDM))
                        {
                            if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_SEPAEINZELUEBERWEISUNG, KontoID))
                            {
                                Anzahl++;
                                bNurAbruf = false;
                            }
                        }
                        break;
                    case "HKIPZ":
                        //Inlandszahlung DE SEPA
                        if (BralaLia.IsAllowed(mibelixFunctions.SEPA_Instant))
                        {
                            if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_SEPAEINZELUEBERWEISUNG, KontoID))
                            {
                                if (UserSave.CanSendAuftrag(rs, true))
                                {
                                    Anzahl++;
                                    Zahl = Zahl + Betrag;
                                    bNurAbruf = false;
                                }
                            }
                        }
                        break;
                    case "HKCSE":
                        //SEPA-Sammelüberweisung
                        if (BralaLia.IsAllowed(mibelixFunctions.HKCSE))
                        {
                            if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_SEPAEINZELUEBERWEISUNG, KontoID))
                            {
                                if (UserSave.CanSendAuftrag(rs, true))
                                {
                                    Anzahl++;
                                    Zahl = Zahl + Betrag;
                                    bNurAbruf = false;
                                }
                            }
                        }
                        break;
                    case "HKDSE":
                    case "HKBSE":
                    case "HKDSC":
                        //SEPA-Sammelbelastung
                        if (BralaLia.IsAllowed(mibelixFunctions.HKDSE))
                        {
                            if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_SEPAEINZELUEBERWEISUNG, KontoID))
                            {
                                if (UserSave.CanSendAuftrag(rs, true))
                                {
                                    Anzahl++;
                                    Last = Last + Betrag;
                                    bNurAbruf = false;
                                }
                            }
                        }
                        break;
                    case "HKCCM":
                    case "HKCME":
                    case "HKDME":
                    case "HKBME":
                    case "HKDMC":
                        //SEPA-Massenüberweisung
                        if (BralaLia.IsAllowed(mibelixFunctions.SEPASammelmassenzahlungen))
                        {
                            if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_SEPAEINZELUEBERWEISUNG, KontoID))
                            {
                                if (UserSave.CanSendAuftrag(rs, true))
                                {
                                    Anzahl++;
                                    if (Kennung == "HKCCM" || Kennung == "HKCME") Zahl = Zahl + Betrag; else Last = Last + Betrag;
                                    bNurAbruf = false;
                                }
                            }
                        }
                        break;
                    case "HKAOM":
                    case "HKAUB":
                    case "HKAUP":
                        //Auslands-Überweisung (SWIFT)
                        if (BralaLia.IsAllowed(mibelixFunctions.HKAOM))
                        {
                            if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_SEPAEINZELUEBERWEISUNG, KontoID))
                            {
                                if (UserSave.CanSendAuftrag(rs, true))
                                {
                                    Anzahl++;
                                    Zahl = Zahl + Betrag;
                                    bNurAbruf = false;
                                }
                            }
                        }
                        break;
                    case "HKWPD":
                        if (BralaLia.IsAllowed(mibelixFunctions.WPD, false))
                        {
                            if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_ABRUF, KontoID)) Anzahl++;
                        }
                        break;
                    case "HKWPK":
                    case "HKWPO":
                    case "HKWPR":
                    case "HKWPS":
                    case "HKOAN":
                    case "HKWSO":
                        if (BralaLia.IsAllowed(mibelixFunctions.WPK, false))
                        {
                            if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_SEPAEINZELUEBERWEISUNG, KontoID))
                            {
                                Anzahl++;
                                if (Kennung == "HKWPO" || Kennung == "HKWPS") bNurAbruf = false;
                            }
                        }
                        break;
                    case "HKUMB":
                    case "HKCUM":
                        if (BralaLia.IsAllowed(mibelixFunctions.HKCSE))
                        {
                            if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_SEPAEINZELUEBERWEISUNG, KontoID))
                            {
                                if (UserSave.CanSendAuftrag(rs, true))
                                {
                                    Anzahl++;
                                    Zahl = Zahl + Betrag;
                                    bNurAbruf = false;
                                }
                            }
                        }
                        break;
                    case "HKZDF":
                    case "HKZDL":
                    case "DKZDF":
                    case "DKZDL":
                        // Like in AuftragCanSend, these codes are counted without any licence or
                        // right check.
                        Anzahl++;
                        bNurAbruf = false;
                        if (Kennung == "HKZDF" || Kennung == "DKZDF")
                        {
                            Zahl = Zahl + Betrag;
                        }
                        break;

                    case "HKKAU"://Kartenabrechnung nur anfordern
                    case "HKEKA"://Abruf Saldo Girocard
                    case "HKEKP"://Abruf Saldo Girocard Sparkasse
                        if (BralaLia.IsAllowed(mibelixFunctions.Kreditkartenabrechnungen))
                        {
                            if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_ABRUF, KontoID)) Anzahl++;
                        }
                        break;
                    case "HKPPD":
                        if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_SEPAEINZELUEBERWEISUNG, KontoID))
                        {
                            Anzahl++;
                            Zahl = Zahl + Betrag;
                            bNurAbruf = false;
                        }
                        break;
                    case "HKDBS":
                    case "HKDMB":
                    case "HKBMB":
                    case "HKCMB":
                        if (BralaLia.IsAllowed(mibelixFunctions.SEPASammelmassenzahlungen))
                        {
                            if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_ABRUF, KontoID)) Anzahl++;
                        }
                        break;
                    case "HKCSB":
                    case "HKCDB":
                        if (BralaLia.IsAllowed(mibelixFunctions.HKCSE))
                        {
                            if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_ABRUF, KontoID)) Anzahl++;
                        }
                        break;

                    case "DKKKU":
                        //Vormerkpositionen anfordern
                        if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_ABRUF, KontoID)) Anzahl++;
                        break;
                    default:
                        if (Kennung.StartsWith("HKCD"))
                        {
                            if (BralaLia.IsAllowed(mibelixFunctions.HKCSE, false))
                            {
                                if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_SEPAEINZELUEBERWEISUNG, KontoID))
                                {
                                    Anzahl++;
                                    Zahl = Zahl + Betrag;
                                    bNurAbruf = false;
                                }
                            }
                        }
                        else if (Kennung.StartsWith("HKCS"))
                        {
                            if (BralaLia.IsAllowed(mibelixFunctions.HKCSE, false))
                            {
                                if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_SEPAEINZELUEBERWEISUNG, KontoID))
                                {
                                    Anzahl++;
                                    Zahl = Zahl + Betrag;
                                    bNurAbruf = false;
                                }
                            }
                        }
                        else if (Kennung == "HKDSW")
                        {
                            if (BralaLia.IsAllowed(mibelixFunctions.HKDSW))
                            {
                                if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_SEPAEINZELUEBERWEISUNG, KontoID))
                                {
                                    Anzahl++;
                                    bNurAbruf = false;
                                }
                            }
                        }
                        else if (Kennung.StartsWith("HKDS"))
                        {
                            if (BralaLia.IsAllowed(mibelixFunctions.HKDSE))
                            {
                                if (BralaLia.Rechte.HasRight(mibelixRights.RIGHT_SEPAEINZELUEBERWEISUNG, KontoID))
                                {
                                    Anzahl++;
                                    Last = Last + Betrag;
                                    bNurAbruf = false;
                                }
                            }
                        }
                        else Anzahl++;
                        break;
                }
                rs.MoveNext();
            }
            // The record set is closed before returning.
            rs.Close();
            return Anzahl;
        }
        /// <summary>
        /// Always writes a separator line; the text goes to the output and the action display only
        /// when it is not empty.
        /// </summary>
        private static void zeigeCommAktion(string Text = "")
        {
            Log.Out("_______________________________________________________");
            if (Text != "")
            {
                Log.Out(Text);
                Log.Aktion(Text);
            }
        }
        /// <summary>
        /// Returns true only when the last error code is 19999 and the user then answers Yes. For
        /// that code it first shows a warning about the connection and then asks whether to retry.
        /// Every other code, 0 included, returns false without a dialog.
        /// </summary>
        public static bool CheckAndAskConnRetry()
        {
            Log.Add("CheckAndAskConnRetry: LastCode=" + Global.LastErrorCode.ToString());
            if (Global.LastErrorCode == 19999)
            {
                MessageBox.Show("Es gab Probleme mit dem Verbindungsaufbau."
                    + " Bitte überprüfen Sie Ihre Internet-Verbindung.",
                    "Sendevorgang", MessageBoxButton.OK, MessageBoxImage.Hand);
                if (MessageBox.Show("Möchten Sie jetzt nochmal versuchen," + " die Aufträge zu senden?",
                    "Sendevorgang", MessageBoxButton.YesNo, MessageBoxImage.Question)
                    == MessageBoxResult.Yes)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Marks the end of a send: the connection window is told it is finished when one exists,
        /// the connected flag and the status line are cleared, and SendFinished is set.
        /// </summary>
        public static void SendOver(bool NoErrors)
        {
            if (Global.frmConn != null)
            {
                Global.frmConn.Finished();
            }
            Global.Connected = false;
            Log.Aktion("Sendevorgang beendet");
            Log.Status("");
            Global.SendFinished = true;
        }

        /// <summary>
        /// Joins the names of the entry's accounts with ", ", looking each one up through
        /// Global.Konten by KontoID. With Klammer the text is wrapped, singular or plural by count.
        /// Example: two accounts Giro and Spar give "(Konten: Giro, Spar)", and one account gives
        /// "(Konto: Giro)".
        /// </summary>
        public static string ListeSendeKonten(clsBank Bank, bool Klammer = true)
        {
            string Liste;
            string ret = "";
            for (int i = 0; i < Bank.Konten.Count; i++)
            {
                if (ret != "") ret += ", ";
                ret += Global.Konten.ItemByID(Bank.Konten[i].KontoID).KontoName;
            }
            if (Klammer)
            {
                if (Bank.Konten.Count > 1) Liste = "(Konten: "; else Liste = "(Konto: ";
                return Liste + ret + ")";
            }
            else return ret;
        }
        /// <summary>
        /// Sends the orders with status ZuSenden, without deleting any, and returns true whatever
        /// DoSend reports.
        /// </summary>
        public static bool DoSendX(bool bAskIfSend, bool bAutoClose)
        {
            bool bNurAbruf;
            DoSend((int)mibelixAuftragStatus.ZuSenden, out bNurAbruf, false, bAskIfSend);
            return true;
        }
        /// <summary>
        /// CommConnect and Connected are true only while Comm.Send runs, and the connection window
        /// is closed afterwards. If Send throws, the lines after it do not run, so both flags stay
        /// true and the window stays open.
        /// </summary>
        public static void ContinueSendComm()
        {
            clsFreischalt.CommConnect = true;
            Global.Connected = true;
            Global.Comm.Send();
            Global.Connected = false;
            clsFreischalt.CommConnect = false;
            Global.frmConn.Close();
        }
        /// <summary>
        /// Narrows the bank's tab-separated media list to the account media it contains, keeping
        /// the account's order. The test is a substring test, so "AB" in the bank list also keeps
        /// an account entry "A". When nothing matches, sBank becomes "-" and false is returned.
        /// Example: bank "A\tB" and account "B\tC" give "B" and true.
        /// </summary>
        private static bool CheckMedien(ref string sBank, string sKonto)
        {
            string[] MediaArray;
            string MediaReturn = "";
            MediaArray = sKonto.Split('\t');
            for (int i = 0; i < MediaArray.Length; i++)
            {
                if (sBank.Contains(MediaArray[i])) {
                    // A tab goes between kept entries only, so a single match has no tab and the
                    // caller does not see several media.
                    if (MediaReturn == "") MediaReturn = MediaArray[i]; else MediaReturn = MediaReturn + '\t' + MediaArray[i];
                }
            }
            if (MediaReturn != "") {
            sBank = MediaReturn;
            return true; } else { 
            sBank ="-";
            return false;
            }
        }
    }
}
