/*
 * MibelixNet is the entry point a host uses for EBICS and PayPal operations. The constructor
 * records paths and flags in the static Global state and writes version details to the log. It
 * then connects Global's events to private handlers, which pass each call on to this class's
 * public events. Almost every operation first calls Global.Init and stops with false, 0 or no
 * action if that fails. The EBICS operations then load the stored contact for a BankID and obtain
 * its security medium. Next they run a clsEbicsSend routine and report the outcome through Log and
 * message boxes.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Forms; //wg. IWin32Window
using Galvira.EBICS;
using Galvira.EBICS.Admin;
using Mibelix.Banco.Option;
using Mibelix.Banco.Db;
using System.Collections.Generic;
using Mibelix.Banco.Procs;
using System.Reflection;

namespace Mibelix.Banco.NetClient
{
    public class MibelixNet
    {
        /// <summary>
        /// Raised through AktionEvent whenever Global.AktionEvent fires. With no subscriber, the
        /// text is dropped.
        /// </summary>
        public event ShowActionDel ShowAction;
        public delegate void ShowActionDel(string text);

        public event StatusChangedDel StatusChanged;
        public delegate void StatusChangedDel(string text);

        public event ProgressDel Progress;
        public delegate void ProgressDel(int percent, string text);

        public event ProgressLastRowDel ProgressLastRow;
        public delegate void ProgressLastRowDel(string text);

        /// <summary>
        /// The host answers PIN requests through this event. Without a subscriber, GetPin returns
        /// an empty string.
        /// </summary>
        public event GetPinDel GetPinEvent;
        public delegate string GetPinDel(int BankID, string medium);

        public EbicsOrderDetails[] SignOrders { get; set; }

        /// <summary>
        /// The log is cleared first, so only this session's entries follow. The settings read here
        /// are kept in static Global fields, so a later instance replaces them.
        /// </summary>
        public MibelixNet(Db.Connection db)
        {
            Log.Clear();
            clsFreischalt.IsFreischalt = false;

            Global.DbConn = db;
            Global.PathBanCoRoot = BralaLia.GetSetting(BralaLia.mibelixSettings.BanCoRoot);
            Log.Add("  BanCoRoot=" + Global.PathBanCoRoot);
            Global.PathAppData = BralaLia.GetSetting(BralaLia.mibelixSettings.pathAppData);
            Log.Add("  AppData=" + Global.PathAppData);
            Log.Add("MIBELIX-BanCo-Version: " + BralaLia.GetSetting(BralaLia.mibelixSettings.programVersion));
            // The path and file name are joined without a separator, so the check only matches
            // when PathAppData ends with one. Once set here, SendSim is not cleared anywhere in
            // this class.
            if (File.Exists(Global.PathAppData + "SendSim.ini"))
            {
                Log.Add("  SendSim = true!!!");
                Global.SendSim = true;
            }

            // Trace aktivieren
            if (!Global.DebugLog)
            {
                Global.DebugLog = BralaLia.GetFlag(BralaLia.mibelixFlags.debugLog);
                if (Global.DebugLog)
                {
                    Global.PathLog = BralaLia.GetSetting(BralaLia.mibelixSettings.pathLog) + "MibelixNet.Log";
                }
            }

            Log.Add("");
            Log.Add("___________________________");
            Log.Add("MibelixNet gestartet");

            // Logs the product version of the assembly running this code and the version of the
            // assembly that defines EbicsVersion.
            Assembly sa = Assembly.GetExecutingAssembly();
            System.Diagnostics.FileVersionInfo myFileVersionInfo =
                System.Diagnostics.FileVersionInfo.GetVersionInfo(sa.Location);
            string dllVersion = myFileVersionInfo.ProductVersion;
            Log.Add("DLL-Version: " + dllVersion);
            var subVersion = typeof(EbicsVersion).Assembly.GetName().Version;
            Log.Add("Sub-Version: " + subVersion.ToString());
            Log.Add(" PathRoot=" + Global.PathBanCoRoot);

            // Each constructor call adds these handlers again to Global's events. The handlers of
            // earlier instances are not removed here.
            Global.ProgressEvent += ProgressEvent;
            Global.ProgressLastRow += ProgressLastRowEvent;
            Global.AktionEvent += AktionEvent;
            Global.StatusEvent += StatusEvent;
            Global.GetPinEvent += GetPin;
        }

        void AktionEvent(string text)
        {
            if (ShowAction != null)
                ShowAction(text);
        }

        void ProgressEvent(int prozent, string text)
        {
            if (Progress != null)
                Progress(prozent, text);
        }

        void ProgressLastRowEvent(string text)
        {
            if (ProgressLastRow != null)
                ProgressLastRow(text);
        }

        void StatusEvent(string text)
        {
            if (StatusChanged != null)
                StatusChanged(text);
        }

        /// <summary>
        /// Returns the first subscriber's answer when one exists. Otherwise it returns "", so
        /// callers receive an empty PIN rather than null.
        /// </summary>
        private string GetPin(int bankID, string medium)
        {
            if (GetPinEvent != null)
                return GetPinEvent(bankID, medium);
            return "";
        }

        ~MibelixNet()
        {
            try
            {
            }
            catch { }
        }

        /// <summary>
        /// Only drops the reference kept in Global.DbConn. The event subscriptions made in the
        /// constructor stay in place.
        /// </summary>
        public void Clear()
        {
            Log.Add("MibelixNet: Clear");
            if (Global.DbConn != null)
            {
                Log.Add("MibelixNet: Clear: DbConn = null");
                Global.DbConn = null;
            }
        }

        /// <summary>
        /// Gathers every matching account that has pending orders with the given status into one
        /// clsBankDaten and sends them in a single call. For PayPal, accounts are matched by
        /// KontoID. Otherwise they are matched by BankID. The &amp;&amp; operators bind tighter
        /// than ||, so the test reads as (IsPayPal and same KontoID) or (not IsPayPal and same
        /// BankID).
        /// </summary>
        public bool SendNeu(int Status, int BankID, int KontoID, bool IsPayPal)
        {
            Log.Add("  Send Status " + Status.ToString());
            if (Global.Init() == false)
            {
                Log.Add(" Init = False -> EXIT Send");
                return false;
            }

            Log.Add("Konten auslesen");
            clsKonten oKonten = new clsKonten(Global.DbConn, IsPayPal);
            clsBanken oBanksToSend = new clsBanken();
            clsBankDaten banken = new clsBankDaten();
            Log.Add("Konten-Schleife");
            foreach (KontoDaten konto in oKonten)
            {
                if (IsPayPal && (KontoID == konto.KontoID) || ((!IsPayPal) && (BankID == konto.BankID)))
                {
                    BralaLia.Rechte.SetKontoID(
                        konto.KontoID,
                        konto.BLZ_Konto,
                        konto.KontoNummer,
                        konto.UnterKonto,
                        false,
                        true);
                    // A fresh list is filled by CountRequests for each account. Its contents are
                    // not read in this method.
                    List<int> ids = new List<int>();
                    int count = clsDb.CountRequests(konto.KontoID, Status, ids);
                    // Every matching account adds to the total, including those with zero orders.
                    // Only accounts with orders are added to the group.
                    oBanksToSend.Requests += count;
                    Log.Add("Konto " + konto.KontoNummer + " Aufträge: " + count.ToString());
                    if (count > 0)
                    {
                        banken.BankID = konto.BankID;
                        banken.AnzAuftr += count;
                        banken.Konten.Add(konto);
                    }
                }            
            }
            // BankID is still 0 when no account with orders was found or the matched accounts have
            // BankID 0. That case is handled as PayPal.
            if (banken.BankID != 0)
            {
                // If the BankDaten query does not open, BankName and Modus keep their default
                // values.
                RecordSet r = new RecordSet("SELECT * FROM BankDaten WHERE ID = " + banken.BankID.ToString(), Global.DbConn);
                if (r.State() == RecordSet.stateValue.rsOpen)
                {
                    banken.BankName = r.GetValue("BankName");
                    banken.Modus = (HbSecModus)r.GetLong("Sicherheitsmodus");
                }                
            }
            else
            {
                banken.Modus = HbSecModus.PAYPAL;
                banken.BankName = "PayPal";
            }
            oBanksToSend.Add(banken);
            if (oBanksToSend.Count == 0)
            {
                Log.Add("BanksToSend = 0");
                System.Windows.MessageBox.Show("Es gibt keine EBICS- oder PayPal-Aufträge, die gesendet werden können.", "Mibelix-BanCo Send", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            bool retVal;
            // The Modus read from BankDaten, or PAYPAL set above, decides which sender handles the
            // single group.
            if (banken.Modus == HbSecModus.PAYPAL)
            {
                retVal = clsPayPal.PayPalSend(banken, Status, oBanksToSend);
            }
            else
            {
                retVal = clsEbicsSend.EbicsSendOrders(banken, Status, oBanksToSend, oKonten);
            }
            return retVal;
        }

        /// <summary>
        /// Send reads clsFreischalt.IsFreischalt while it runs. The flag is turned on only around
        /// that call. The result is true only when Send succeeds and clsFreischalt reports Success.
        /// </summary>
        public bool SendFreischalt(int Status)
        {
            clsFreischalt.IsFreischalt = true;
            bool retval = Send(Status);
            clsFreischalt.IsFreischalt = false;
            if (retval && clsFreischalt.Success)
                return true;
            return false;
        }

        /// <summary>
        /// Groups accounts with pending orders by BankID and sends the orders of each group.
        /// Returns false when nothing is pending or a group fails.
        /// </summary>
        public bool Send(int Status)
        {
            List<int> Auftr = null;
            Log.Add("  Send Status " + Status.ToString());
            if (Global.Init() == false)
            {
                Log.Add(" Init = False -> EXIT Send");
                return false;
            }

            Log.Add("Konten auslesen");
            // Unlike SendNeu, this always builds the account list with false, whatever account
            // types it then meets.
            clsKonten oKonten = new clsKonten(Global.DbConn, false);
            clsBanken oBanksToSend = new clsBanken();
            Log.Add("Konten-Schleife");
            foreach (KontoDaten konto in oKonten)
            {
                int KontoID = konto.KontoID;
                BralaLia.Rechte.SetKontoID(
                    KontoID,
                    konto.BLZ_Konto,
                    konto.KontoNummer,
                    konto.UnterKonto,
                    false,
                    true);
                // A new list is created for each account before counting that account's orders.
                Auftr = new List<int>();
                int count = clsDb.CountRequests(KontoID, Status, Auftr);
                oBanksToSend.Requests += count;
                Log.Add("Konto " + konto.KontoNummer + " Aufträge: " + count.ToString());
                if (count > 0)
                {
                    bool found = false;
                    // Finds the group for this account's bank by a linear search. For example,
                    // accounts A (bank 5, 2 orders), B (bank 5, 1) and C (bank 7, 0) give one
                    // group for bank 5 with AnzAuftr 3 and Konten [A, B]. C is skipped, and
                    // Requests becomes 3.
                    foreach (clsBankDaten banken in oBanksToSend)
                    {
                        if (banken.BankID == konto.BankID)
                        {
                            found = true;
                            banken.AnzAuftr += count;
                            banken.Konten.Add(konto);
                            break;
                        }
                    }
                    // The first account with orders for a bank creates its group. The name and
                    // mode come from BankDaten for a nonzero BankID. An account with BankID 0 and
                    // type PayPal gets PayPal settings instead. An account with BankID 0 and any
                    // other type keeps the defaults.
                    if (!found) // BankID nicht in oBanksToSend
                    {
                        clsBankDaten banken = new clsBankDaten();
                        banken.BankID = konto.BankID;
                        banken.Konten.Add(konto);
                        banken.AnzAuftr = count;
                        if (banken.BankID != 0)
                        {
                            RecordSet r = new RecordSet("SELECT * FROM BankDaten WHERE ID = " + konto.BankID.ToString(), Global.DbConn);
                            if (r.State() == RecordSet.stateValue.rsOpen)
                            {
                                banken.BankName = r.GetValue("BankName");
                                banken.Modus = (HbSecModus)r.GetLong("Sicherheitsmodus");
                            }
                        }
                        else if (konto.KontoTyp == mibelixKontoTyp.PayPal)
                        {
                            banken.Modus = HbSecModus.PAYPAL;
                            banken.BankName = "PayPal";
                        }
                        oBanksToSend.Add(banken);
                    }
                }
            }
            if (oBanksToSend.Count == 0)
            {
                Log.Add("BanksToSend = 0");
                System.Windows.MessageBox.Show("Es gibt keine EBICS- oder PayPal-Aufträge, die gesendet werden können.", "Mibelix-BanCo Send", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            // One failed group sets the result to false, but the loop goes on, so later groups are
            // still sent. True means every group succeeded.
            bool retVal = true;
            foreach (clsBankDaten banken in oBanksToSend)
            {
                if (banken.Modus == HbSecModus.PayPal)
                {
                    if (!clsPayPal.PayPalSend(banken, Status, oBanksToSend)) retVal = false;
                }
                else
                {
                    if (!clsEbicsSend.EbicsSendOrders(banken, Status, oBanksToSend, oKonten)) retVal = false;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Fetches the VEU overview for the bank. The result comes straight from
        /// clsEbicsSend.SendHVU.
        /// </summary>
        public bool SendHVU(int BankID)
        {
            if (Global.Init() == false) return false;
            Log.Add("VEU-Übersicht abrufen");
            Log.ShowAktion("VEU-Übersicht abrufen");
            bool retVal = clsEbicsSend.SendHVU(BankID);

            return retVal;
        }

        /// <summary>
        /// Runs the EBICS setup wizard and saves the new contact, using its database ID as the
        /// BankID. If the bank's authentication and encryption keys are already present, the
        /// accounts are fetched at once with HKD. Otherwise a message says the access has to be
        /// unlocked first, and the method returns true. Any exception is logged and turns into
        /// false.
        /// </summary>
        public bool Einr()
        {
            int ParentID = 0;
            try
            {
                Log.Add("EBICS-Einrichtung starten");
                if (Global.Init() == false) return false;

                // Extended logging is switched on here and stays on after the method returns.
                if (Global.ExtendedLog == false)
                {
                    Log.Add("  Trace + ExtendedLog aktivieren");
                    Global.ExtendedLog = true;
                }                
                EbicsWizard wizard;
                MibelixContactFolder contactFolder = new MibelixContactFolder();
                EbicsContact newContact;
                EbicsContact[] Contacts = null;
                // The wizard receives an empty folder and no existing contacts.
                wizard = new EbicsWizard(contactFolder, Contacts);
                Log.Add("Wizard starten");                
                newContact = wizard.NewContact(null, null, "MIBELIX-BanCo EBICS-Einrichtung");
                Log.Add(wizard.TraceText);
                if (newContact == null)
                {
                    Log.Add("Einrichtung abgebrochen");
                    return false;
                }

                // An ID of 0 means the contact was not saved, and the method stops with false.
                ParentID = clsDb.EbicsSaveContactToDB(newContact);
            
                if (ParentID != 0)
                {
                    if (newContact.BankAuthenticationPubKey != null && newContact.BankEncryptionPubKey != null)
                    {
                        Log.ShowAktion("Konten abrufen");
                        clsBankDaten bankInfo = new clsBankDaten();
                        bankInfo.BankID = ParentID;
                        bankInfo.Modus = HbSecModus.EBICS;
                        // A settable-floppy medium maps to Disk. Every other medium type maps to
                        // Chip.
                        if (newContact.SecurityMediumType == EbicsSecurityMediumType.SettableFloppy)
                            bankInfo.Medium = clsBankDaten.eMedium.Disk;
                        else 
                            bankInfo.Medium = clsBankDaten.eMedium.Chip;

                        bankInfo.BankName = newContact.ContactName;

                        // The medium is built from the new contact and bankInfo. If none is
                        // returned, the account fetch is skipped and the result is false.
                        IEbicsSecurityMedium secMedium = clsEbics.EbicsGetSecMedium(newContact, bankInfo);
                        if (secMedium == null)
                        {
                            Log.Add("  secMedium == null: EXIT");
                            return false;
                        }

                        bool retval = clsEbicsSend.EbicsSendHKD(ParentID, newContact, secMedium);

                        Log.Add("  Result = " + retval.ToString());
                        return retval;
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Die Einrichtung des Zugangs war erfolgreich. Sobald dieser vom Institut freigeschaltet ist, " +
        "können Sie den Zugang in MIBELIX-BanCo über 'Verwalten > Konten > Zugänge/Medien' synchronisieren.", "MIBELIX-BanCo");

                        return true;
                    }
                }
                else
                {
                    Log.Add("  BankID = 0: EXIT");
                    return false;
                }
            }
            catch (Exception e)
            {
                Log.Add("  Einr: Fehler: " + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Follows the same wizard and save steps as Einr but never sends HKD. It returns the saved
        /// contact's ID, or 0 on cancel, failed save, failed Init or exception. The message shown
        /// depends on whether the bank keys are already present.
        /// </summary>
        public int NeuesMedium()
        {
            int ResultID = 0;
            try
            {
                Log.Add("EBICS: neues Medium");
                if (Global.Init() == false) return 0;

                if (Global.ExtendedLog == false)
                {
                    Log.Add("  Trace + ExtendedLog aktivieren");
                    Global.ExtendedLog = true;
                }
                EbicsWizard wizard;
                MibelixContactFolder contactFolder = new MibelixContactFolder();
                EbicsContact newContact;
                EbicsContact[] Contacts = null;
                wizard = new EbicsWizard(contactFolder, Contacts);
                Log.Add("Wizard starten");
                newContact = wizard.NewContact(null, null, "MIBELIX-BanCo EBICS-Einrichtung");
                if (newContact == null)
                {
                    Log.Add("Einrichtung abgebrochen");
                    return 0;
                }

                ResultID = clsDb.EbicsSaveContactToDB(newContact);

                if (ResultID != 0)
                {
                    if (newContact.BankAuthenticationPubKey != null && newContact.BankEncryptionPubKey != null)
                    {
                        System.Windows.MessageBox.Show("Das Medium wurde erfolgreich angelegt.", "MIBELIX-BanCo");
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Das Medium wurde erfolgreich angelegt. Sobald dieser Zugang vom " +
                            "Institut freigeschaltet ist, können Sie das Medium synchronisieren und dann verwenden.", "MIBELIX-BanCo");
                    }
                    return ResultID;
                }
                else
                {
                    Log.Add("  BankID = 0: EXIT");
                    return 0;
                }
            }
            catch (Exception e)
            {
                Log.Add("  Einr: Fehler: " + e.ToString());
                return 0;
            }
        }

        /// <summary>
        /// Searches all accounts for the given KontoID and works on the first match only. It sends
        /// HPD and then HKD only if HPD succeeded. It returns false when no account matches, or
        /// when the contact or medium cannot be obtained.
        /// </summary>
        public bool Params(int KontoID)
        {
            if (Global.Init() == false) return false;
            Log.Add("EBICS-Parameter abrufen");
            Log.ShowAktion("EBICS-Parameter abrufen");
            clsKonten oKonten = new clsKonten(Global.DbConn);
            clsBankDaten bankInfo = new clsBankDaten();
            foreach (KontoDaten konto in oKonten)
            {
                if (konto.KontoID == KontoID)
                {
                    Log.Add("Kontakt lesen und setzen");
                    // Only BankID is set on bankInfo before the contact and medium are looked up.
                    bankInfo.BankID = konto.BankID;

                    EbicsContact contact = clsEbics.EbicsLeseKontakt(bankInfo);
                    if (contact == null) return false;

                    IEbicsSecurityMedium secMedium = clsEbics.EbicsGetSecMedium(contact, bankInfo);
                    if (secMedium == null)
                    {
                        Log.Add("  secMedium == null: EXIT");
                        return false;
                    }
                    bool retval = clsEbicsSend.EbicsSendHPD(konto.BankID, contact, secMedium);
                    if (retval) retval = clsEbicsSend.EbicsSendHKD(konto.BankID, contact, secMedium);
                    return retval;
                }
            }
            return false;
        }

        /// <summary>
        /// The date range is handed over through Global before the synchronous fetch starts,
        /// because ProtokollSynchron receives only the BankID. The result is true whenever no
        /// exception occurs. An exception shows its message and returns false.
        /// </summary>
        public bool Protokoll(int BankID, string VonDatum, string BisDatum)
        {
            try
            {
                Log.Add("EBICS-Protokoll abrufen");
                if (Global.Init() == false) return false;
                Global.ProtokollVonDatum = VonDatum;
                Global.ProtokollBisDatum = BisDatum;
                clsEbicsSend.ProtokollSynchron(BankID);
                return true;
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message, "EBICS.Protokoll");
                return false;
            }
        }

        /// <summary>
        /// Reads the contact and medium and fetches the bank keys. A success message appears only
        /// when the fetch returns true. An exception is logged in full, shown in a message box and
        /// turned into false.
        /// </summary>
        public bool GetBankKeys(int BankID, bool bExitEXE)
        {
            try
            {
                Log.Add("  SyncBankKeys: BankID = " + BankID.ToString());
                if (Global.Init() == false) return false;
                
                clsBankDaten bankInfo = new clsBankDaten();
                bankInfo.BankID = BankID;

                EbicsContact contact = clsEbics.EbicsLeseKontakt(bankInfo);
                if (contact == null)
                {
                    Log.Add("  contact == null: EXIT");
                    return false;
                }
                IEbicsSecurityMedium secMedium = clsEbics.EbicsGetSecMedium(contact, bankInfo);
                if (secMedium == null)
                {
                    Log.Add("  secMedium == null: EXIT");
                    return false;
                }
                if (clsEbicsSend.GetBankKeys(BankID, contact, secMedium))
                {
                    System.Windows.MessageBox.Show("Abruf der Bankschlüssel erfolgreich", "MIBELIX-BanCo");
                    return true;
                }
                return false;
            }
            catch (Exception e1)
            {
                Log.Add("FEHLER: " + e1.ToString());
                System.Windows.MessageBox.Show("Beim Abruf der Bankschlüssel ist folgender Fehler aufgetreten:\n" + e1.ToString());
                return false;
            }
        }

        /// <summary>
        /// Refreshes accounts and access data with HKD. A success box appears only when HKD returns
        /// true. Exceptions are logged and shown in full.
        /// </summary>
        public bool Sync(int BankID)
        {
            try
            {
                if (Global.Init() == false) return false;
          Log.Add("HKD - Konten/Zugang aktualisieren");
                clsBankDaten bankInfo = new clsBankDaten();
                bankInfo.BankID = BankID;

                EbicsContact contact = clsEbics.EbicsLeseKontakt(bankInfo);
                if (contact == null)
                {
                    Log.Add("  contact == null: EXIT");
                    return false;
                }

                IEbicsSecurityMedium secMedium = clsEbics.EbicsGetSecMedium(contact, bankInfo);
                if (secMedium == null)
                {
                    Log.Add("  secMedium == null: EXIT");
                    return false;
                }

                bool retval = clsEbicsSend.EbicsSendHKD(BankID, contact, secMedium);

                Log.Add("  Result = " + retval.ToString());
                if (retval)
                {
                    System.Windows.MessageBox.Show("Aktualisierung des Zugangs erfolgreich", "MIBELIX-BanCo");
                }
                return retval;
            }
            catch (Exception e1)
            {
                Log.Add("FEHLER: " + e1.ToString());
                System.Windows.MessageBox.Show("Beim Abruf der Konten ist folgender Fehler aufgetreten:\n" + e1.ToString());
                return false;
            }
        }
        /// <summary>
        /// Fetches the bank keys first and sends HKD only when that succeeds. A failed key fetch
        /// returns false without a message of its own here.
        /// </summary>
        public bool BankKeysAndSync(int BankID)
        {
            try
            {
                if (Global.Init() == false) return false; 
                Log.Add("BankKeys and Sync");
            Log.ShowStatus("Bankschlüssel holen");
                clsBankDaten bankInfo = new clsBankDaten();
                bankInfo.BankID = BankID;

                EbicsContact contact = clsEbics.EbicsLeseKontakt(bankInfo);
                if (contact == null)
                {
                    Log.Add("  contact == null: EXIT");
                    return false;
                }

                IEbicsSecurityMedium secMedium = clsEbics.EbicsGetSecMedium(contact, bankInfo);
                if (secMedium == null)
                {
                    Log.Add("  secMedium == null: EXIT");
                    return false;
                }

                Log.Add("  EbicsSendSyncBankKeys");
                if (clsEbicsSend.GetBankKeys(BankID, contact, secMedium))
                {
                    bool retval = clsEbicsSend.EbicsSendHKD(BankID, contact, secMedium);

                    Log.Add("  Result = " + retval.ToString());
                    if (retval)


                    {
                        System.Windows.MessageBox.Show("Synchronisierung des Zugangs erfolgreich");
                    }
                    return retval;
                }
                return false;
                }
            catch (Exception e1)
            {
                Log.Add("FEHLER: " + e1.ToString());
                System.Windows.MessageBox.Show("Bei der Synchronisierung des Zugangs ist folgender Fehler aufgetreten:\n" + e1.ToString());
                return false;
            }
        }

        /// <summary>
        /// Passes the stored contact to the library's password dialog, with no owner window. The
        /// dialog's result is returned as it stands.
        /// </summary>
        public bool ChangePIN(int BankID)
        {
            if (Global.Init() == false) return false;
            Log.Add("ChangePIN");
            clsBankDaten bankInfo = new clsBankDaten();
            bankInfo.BankID = BankID;

            EbicsContact contact = clsEbics.EbicsLeseKontakt(bankInfo);

            bool retval = Galvira.EBICS.Admin.EbicsChangePasswordForm.ChangePassword(null, "PIN ändern", contact);
            return retval;
        }

        /// <summary>
        /// Attaches the medium to the contact before the INI letter is generated from it. Nothing
        /// is returned, so Init or contact failures end the method silently.
        /// </summary>
        public void PrintIniBrief(int BankID)
        {
            if (Global.Init() == false) return;
            Log.Add("Print INI");
            clsBankDaten bankInfo = new clsBankDaten();
            bankInfo.BankID = BankID;

            EbicsContact contact = clsEbics.EbicsLeseKontakt(bankInfo);
            if (contact == null) return;
            // The medium is not checked for null before AdoptSecurityMedium.
            IEbicsSecurityMedium secMedium = clsEbics.EbicsGetSecMedium(contact, bankInfo);
            contact.AdoptSecurityMedium(secMedium);

            Galvira.EBICS.Admin.EbicsAdmin.GenerateUserKeysIniLetter(contact);
        }

        public void UpgradeKeys(int BankID)
        {
            // The log title is set before Init, so it changes even when the method stops early.
            Log.Titel = "EBICS Schlüsseländerung";
            Log.Add("Upgrade Keys");
            if (Global.Init() == false) return;
            clsBankDaten bankInfo = new clsBankDaten();
            bankInfo.BankID = BankID;

            EbicsContact contact = clsEbics.EbicsLeseKontakt(bankInfo);
            if (contact == null) return;
            IEbicsSecurityMedium secMedium = clsEbics.EbicsGetSecMedium(contact, bankInfo);
            contact.AdoptSecurityMedium(secMedium);

            Log.Add("UpgradeKeys - showForm");
            Log.Add("Upgrade Keys aufrufen");
            // A null order and an order without success both show the same advice message. Only a
            // successful order causes the contact, now holding the new keys, to be saved back to
            // the database. The transaction trace is logged whenever an order came back.
            EbicsOrder order = Galvira.EBICS.Admin.EbicsAdmin.UpgradeKeys(null, contact);

            if (order == null)
            {
                Log.Add("UpgradeKeys nicht erfolgreich - order == null");
                System.Windows.MessageBox.Show("Schlüssel-Länge erhöhen war nicht erfolgreich." + Environment.NewLine +
                    "Bei generellen Problemen oder wenn Sie EBICS-Version 2.3 nutzen, müssen Sie den Zugang bei der Bank zurücksetzen lassen " +
                    "und neue Schlüssel einreichen.", "Schlüssel-Länge erhöhen");
            }
            else
            {
                if (order.Success)
                {
                    Log.Add("UpgradeKeys erfolgreich - Write Contact to DB");
                    clsDb.EbicsSaveContactToDB(contact);
                }
                else
                {
                    System.Windows.MessageBox.Show("Schlüssel-Länge erhöhen war nicht erfolgreich." + Environment.NewLine +
                        "Bei generellen Problemen oder wenn Sie EBICS-Version 2.3 nutzen, müssen Sie den Zugang bei der Bank zurücksetzen lassen " +
                        "und neue Schlüssel einreichen.", "Schlüssel-Länge erhöhen");
                    Log.Add("UpgradeKeys nicht erfolgreich");
                    clsResult.EbicsShowResults(order);
                }
                Log.AddEbics("UpgradeKeys", order.TransactionTraceText);
            }
            Log.Add("UpgradeKeys - hideForm");
        }

        /// <summary>
        /// Fetches the VEU orders and shows them. The medium is released afterwards, but only when
        /// GetAndShowVEU returns normally. The result is true whenever contact and medium were
        /// available, whatever the VEU fetch achieved.
        /// </summary>
        public bool GetAndShowSignOrders(int BankID)
        {           
            if (Global.Init() == false) return false;

            clsBankDaten bankInfo = new clsBankDaten();
            bankInfo.BankID = BankID;

            Log.Add("Kontakt lesen und setzen");
            EbicsContact contact = clsEbics.EbicsLeseKontakt(bankInfo);
            if (contact == null) return false;

            IEbicsSecurityMedium secMedium = clsEbics.EbicsGetSecMedium(contact, bankInfo);
            if (secMedium == null)
            {
                Log.Add("  secMedium == null: EXIT");
                return false;
            }

            clsEbicsSend.GetAndShowVEU(
                BankID, contact, secMedium);

            secMedium.Release();
            return true;
        }

        /// <summary>
        /// Same as GetAndShowSignOrders but calls the VoP variant of the VEU display. The medium is
        /// released afterwards, and the result does not depend on the display's outcome.
        /// </summary>
        public bool GetAndShowSignOrdersWithVop(int BankID)
        {
            if (Global.Init() == false) return false;

            clsBankDaten bankInfo = new clsBankDaten();
            bankInfo.BankID = BankID;

            Log.Add("Kontakt lesen und setzen");
            EbicsContact contact = clsEbics.EbicsLeseKontakt(bankInfo);
            if (contact == null) return false;

            IEbicsSecurityMedium secMedium = clsEbics.EbicsGetSecMedium(contact, bankInfo);
            if (secMedium == null)
            {
                Log.Add("  secMedium == null: EXIT");
                return false;
            }

            clsEbicsSend.GetAndShowVEUWithVoP(BankID, contact, secMedium);
            
            secMedium.Release();
            return true;
        }

        /// <summary>
        /// Returns the text gathered by Log since the constructor cleared it.
        /// </summary>
        public string GetLog()
        {
            return Log.GetLog();
        }

        /// <summary>
        /// Fetches the subscriber data with HTD. An information box appears only on success.
        /// Exceptions are logged, shown in full and turned into false.
        /// </summary>
        public bool SendHTD(int BankID)
        {
            try
            {
                if (Global.Init() == false)
                    return false;
                Log.Add("HTD - Teilnehmerdaten abrufen");
                clsBankDaten bankInfo = new clsBankDaten();
                bankInfo.BankID = BankID;

                EbicsContact contact = clsEbics.EbicsLeseKontakt(bankInfo);
                if (contact == null)
                {
                    Log.Add("  contact == null: EXIT");
                    return false;
                }

                IEbicsSecurityMedium secMedium = clsEbics.EbicsGetSecMedium(contact, bankInfo);
                if (secMedium == null)
                {
                    Log.Add("  secMedium == null: EXIT");
                    return false;
                }

                bool retval = clsEbicsSend.EbicsSendHTD(BankID, contact, secMedium);

                Log.Add("  Result = " + retval.ToString());
                if (retval)
                {
                    System.Windows.MessageBox.Show("Abruf der Teilnehmerdaten erfolgreich", "MIBELIX-BanCo",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }
                return retval;
            }
            catch (Exception e1)
            {
                Log.Add("FEHLER: " + e1.ToString());
                System.Windows.MessageBox.Show("Beim Abruf der Konten ist folgender Fehler aufgetreten:\n" + e1.ToString());
                return false;
            }
        }
    }
}
