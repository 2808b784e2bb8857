/*
 * Runs one administrative HBCI dialog per call, chosen by the static Modus field: a caller sets
 * Modus (and TSYCardNr if needed) and calls DoHbciAdmin, which finds the bank, branches to one
 * Send method, then writes the log to the database and closes the send window. Most Send methods
 * load a fresh access for the bank with clsDb.HbSetZugangByID, build the matching dialog, hook the
 * shared handlers with AddEvents, call Init and Send, unhook with ClearEvents and report the
 * outcome in a message box. The outcome also lands in the static Result flag, which both the
 * DoHbciAdmin cases and the Finished handler write. CheckTANMediumBez is a separate entry point
 * that fetches the TAN media list when a bank needs a medium name, and stores the chosen name.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Mibelix.Banco.Hbci;
using Mibelix.Banco.Option;

using Mibelix.Banco.Procs;
using Mibelix.Banco.Db;

namespace Mibelix.Banco.Send
{
    public static class MibelixHbciAdmin
    {
        /// <summary>
        /// Die HBCI-Dialoge die hier verarbeitet werden sollen
        /// </summary>
        public enum AdminModus
        { 
            /// <summary>
            /// None is 0 and the following names take 1 to 14 in order; the alias names further
            /// down add no new values.
            /// </summary>
            None,
            BankSchluesselAbruf,  
            BausparDetails,       
            BPDAnonymHolen,       
            Parameter,           
            PinAenderung,        
            PinSperren,         
            PinSperreAufheben,   
            Profilwechsel,      
            Protokoll,           
            SchluesselSperren,   
            Synchronisierung,   
            TanBezeichnung,     
            TanMedien,           
            TanGenSync,
            // Namen der Aufrufer (045 clsHbciAdmin) für dieselben Dialoge
            Unknown = None,
            /// <summary>
            /// An alias has the same value as its target, so DoHbciAdmin's case for the target name
            /// also handles it; a separate case label for an alias would not compile, because it
            /// would duplicate a value.
            /// </summary>
            BankKey = BankSchluesselAbruf,
            LockKeys = SchluesselSperren,
            TanSync = TanGenSync,
            SendBankParams = Parameter,
            Sync = Synchronisierung,
            AnonParams = BPDAnonymHolen,
            // Namen des HBCI-Administrators (021): Synchronisierung, Konten (UPD) holen, PIN ändern
            mibelixSyncAdmin = Synchronisierung,
            mibelixGetRequestKonten = Parameter,
            mibelixChangePIN = PinAenderung
        }

        /// <summary>
        /// Read only by the switch in DoHbciAdmin, so it must be set before that call; it is not
        /// reset afterwards.
        /// </summary>
        public static AdminModus Modus;
        /// <summary>
        /// Set to true at the start of DoHbciAdmin and back to false at its end.
        /// </summary>
        public static bool IsAdmin { get; set; }

        /// <summary>
        /// Zugang zur Bank für die administrativen Dialoge
        /// </summary>
        public static MibelixZugang Zugang = new MibelixZugang();

        /// <summary>
        /// Liste der Statussegmente aus dem Statusprotokoll
        /// </summary>
        public static List<MibelixSegment> StatiSegs = new List<MibelixSegment>();

        /// <summary>
        /// Name der Gruppe zum Aktualisieren
        /// </summary>
        public static string AdminGV;
        /// <summary>
        /// CheckTANMediumBez sets bTABName after a successful TAN media run and stores sTABName as
        /// the bank's medium name when it is not an empty string.
        /// </summary>
        public static bool bTABName = false;
        public static string sTABName;
        /// <summary>
        /// Card number chosen with "Synchronisieren" in the TAN media list; it replaces the prompt in
        /// SendHKTSY and is cleared after the TAN media run.
        /// </summary>
        public static string TSYCardNr;

        /// <summary>
        /// Verzweigung für alle Admin-Dialoge
        /// </summary>
        public static void DoHbciAdmin()
        {
            IsAdmin = true;
            // Everything passed to Log.Add goes into the internal send log, which
            // clsDb.WriteLogToDb saves at the end of this method.
            Log.Add("DoHbciAdmin: Start BankID = " + Global.BankId.ToString());

            // If the bank is not in the send list, a bare clsBank carrying only the ID is used
            // instead, so the Send methods can still load the access from the database by that ID.
            clsBank Bank = Global.BankSend.ItemByid(Global.BankId);
            if (Bank == null)
            {
                Log.Add("DoHbciAdmin: Bank = null");
                Bank = new clsBank();
                Bank.BankID = Global.BankId;
            }

            // For values that have alias names, Enum.ToString may print any one of the names that
            // share the value.
            Log.Add("DoHbciAdmin:  " + Modus.ToString());
            // SendFinished only goes back to true further down when a send window exists.
            Global.SendFinished = false;
            // Cases that do not assign a return value (anonymous BPD, protocol, key lock, the TAN
            // cases) leave Result to Dlg_Finished or CheckTANMediumBez.
            Result = false;

            Global.Connected = true;
            switch (Modus)
            {
                case AdminModus.None:
                    break;
                case AdminModus.BankSchluesselAbruf:
                    Result = SendGetBankKeys(Bank);
                    break;
                // Profilwechsel sends nothing here. Result stays false.
                case AdminModus.BausparDetails:
                    KontoDaten konto = Global.Konten.ItemByID(Global.Konten.AktivKontoID);
                    MibelixHbciAuftrag bku = konto != null ? clsFillAuftrag.MakeAuftrag(konto) : null;
                    // The && short-circuits: with no active account or no order, Result is false
                    // and nothing is sent, so konto is not null whenever Result is true on the
                    // next line.
                    Result = bku != null && SendAuftrag(Bank, bku, "DKBKU");
                    // die Antwort speichern, wo frmkontobauspar sie liest
                    if (Result) clsResult.ResultBKU(bku, konto.KontoID, Global.Db);
                    break;
                case AdminModus.BPDAnonymHolen:
                    // SendAnonym reports through message boxes and returns nothing, so Result here
                    // depends on Dlg_Finished.
                    SendAnonym(Bank, true);
                    break;
                case AdminModus.Parameter:
                    Result = SendParamsAktualisieren(Bank);
                    break;
                case AdminModus.PinAenderung:
                    Result = SendPinAenderung(Bank);
                    break;
                case AdminModus.PinSperren:
                    Result = SendAuftrag(Bank, new MibelixHbciAuftrag(), "HKPSP");
                    break;
                case AdminModus.PinSperreAufheben:
                    Result = SendAuftrag(Bank, new MibelixHbciAuftrag(), "HKPSA");
                    break;
                case AdminModus.Profilwechsel:
                    break;
                case AdminModus.Protokoll:
                    // The bool returned by GetProtokoll is dropped; the HIPRO segments it gathers
                    // are kept in StatiSegs.
                    GetProtokoll(Bank);
                    break;
                case AdminModus.SchluesselSperren:
                    SendSchluesselSperren(Bank);
                    break;
                case AdminModus.Synchronisierung:
                    Result = SendSync(Bank);
                    break;
                case AdminModus.TanBezeichnung:
                    SendHKTAB(Bank, null);
                    break;
                case AdminModus.TanMedien:
                    // SendHKTAB shows the list form before it returns.
                    SendHKTAB(Bank, null);
                    // "Synchronisieren" in der Liste: Karte aus TSYCardNr, danach vergessen
                    if (Modus == AdminModus.TanGenSync) SendHKTSY(Bank);
                    TSYCardNr = null;
                    break;
                case AdminModus.TanGenSync:
                    SendHKTSY(Bank);
                    break;
            }


            // Runs for every mode, including None and cancelled prompts.
            clsDb.WriteLogToDb();

            Global.Connected = false;

            if (Global.frmConn != null)
            {
                Log.Aktion("Sendevorgang beendet");
                Log.Status("");
                Global.SendFinished = true;
                // The window is closed here even if Dlg_Finished has already asked it to close.
                Global.frmConn.DoClose();
            }

            IsAdmin = false;

        }

        /// <summary>
        /// Synchronises a TAN generator. The prompts run in a fixed order: card number, then
        /// sequence number, then ATC, then TAN. The bank parameters decide which prompts are
        /// needed. An empty answer to any prompt cancels silently, before any dialog is built.
        /// </summary>
        private static void SendHKTSY(clsBank Bank)
        {
            string sGenName = "";
            string sGenFolgeNummer = "";
            Log.Add("DoHbciAdmin: HKTSY");

            string sATC, sTAN, sText;
            // Die BPD gehören zu BLZ und FinTS-Version des Zugangs.
            MibelixZugang zugang = new MibelixZugang();
            // Without an access for the bank the method ends without a message and nothing is
            // sent.
            if (!clsDb.HbSetZugangByID(zugang, Bank, true)) return;
            MibelixBPD bpd = new MibelixBPD();
            // The bank parameters for the access's BLZ and HBCI version are loaded from the
            // application data folder; they decide which prompts follow.
            bpd.Load(zugang.BLZ, zugang.HbciVersion, BralaLia.GetSetting(BralaLia.mibelixSettings.PathAppData),false,false);
            sText = HbciSegmente.GetSegmentText("HKTSY");
            Log.Aktion(sText);

            // A card number already held in TSYCardNr (chosen in the TAN media list) replaces the prompt.
            if (string.IsNullOrEmpty(TSYCardNr))
            {
                // The card number prompt appears only when the parameters hold "J" for this sync
                // mode element; a card number given through TSYCardNr is used whatever that value
                // is.
                if (bpd.GetValue("HKTSY", Elements.C07_SyncMode, SubElements.C03_KartennummerBenoetigt) == "J")
                {
                    sGenName = BralaLia.InputBox(sText, "Bitte geben Sie die Karten-Nummer ein", false);
                    if (sGenName == "") return;
                }
            }
            else sGenName = TSYCardNr;
            if (bpd.GetValue("HKTSY", Elements.C07_SyncMode, SubElements.C04_FolgenummerBenoetigt) == "J")
            {
                sGenFolgeNummer = BralaLia.InputBox(sText, "Bitte geben Sie die Karten-Folgenummer ein", false);
                if (sGenFolgeNummer == "") return;
            }

            // ATC and TAN are always asked for, whatever the bank parameters say.
            sATC = BralaLia.InputBox(sText, "Bitte geben Sie den ATC ein. Wie Sie diesen auslesen entnehmen Sie bitte der Bedienungsanleitung Ihres TAN-Generators", false);
            if (sATC == "") return;
            sTAN = BralaLia.InputBox(sText, "Bitte geben Sie die zugehörige TAN ein", false);
            if (sTAN == "") return;

            MibelixDialogHKTSY Dlg = new MibelixDialogHKTSY(zugang);
            Dlg.ATC = sATC;
            Dlg.TAN = sTAN;
            Dlg.KartenFolgeNummer = sGenFolgeNummer;
            Dlg.KartenNummer = sGenName;
            // Only the info, socket error and finished handlers are attached here, not the TAN
            // handlers that AddEvents adds, and this method never detaches them.
            Dlg.ShowInfo += Dlg_ShowInfo;
            Dlg.SocketFehler += Dlg_SocketFehler;
            Dlg.Finished += Dlg_Finished;
            // No result is checked after Send; Result is set by Dlg_Finished.
            if (Dlg.Init())
            {
                Dlg.Send();
            }
        }
  
        internal static bool SendHKTAB(clsBank Bank, MibelixZugang zugang)
        {
            Log.Aktion("TAN-Medien abrufen");

            // CheckTANMediumBez passes its own access; DoHbciAdmin passes null, and only then is
            // an access loaded and the window title set.
            if (zugang == null)
            {
                Log.Titel = "TAN-Medien abrufen";
                zugang = new MibelixZugang();
                if (!clsDb.HbSetZugangByID(zugang, Bank, true))
                {
                    Log.Add("SendHKTAN: HbSetZugangByID = false");
                    return false;
                }
            }

            MibelixDialogHKTAB Dlg = new MibelixDialogHKTAB(zugang);
            Dlg.ShowInfo += Dlg_ShowInfo;
            Dlg.SocketFehler += Dlg_SocketFehler;
            Dlg.Finished += Dlg_Finished;
            if (Dlg.Init())
            {
                Dlg.Send();
                // Status values above eError count as success everywhere in this class, so the
                // order of MibelixHbciStatus matters.
                if (Dlg.Status > MibelixHbciStatus.eError)
                {
                    frmTANMedien frm = new frmTANMedien(Dlg);
                    frm.ShowDialog();
                    return true;
                }
                else
                {
                    Dlg.Error.Show("TAN-Medien abrufen");
                    return false;
                }  
            }

            return false;
        }

        internal static void SendAnonym(clsBank Bank, bool showMessage)
        {
            Log.Titel = "Bankparameter abrufen";
            Log.Aktion("Bankparameter abrufen");

            // With BankID 0 the shared Zugang is used as it stands, without being loaded from the
            // database.
            if (Bank.BankID != 0)
            {
                clsDb.HbSetZugangByID(Zugang, Bank, false);
            }
              
            MibelixDialogAnonym Dlg = new MibelixDialogAnonym(Zugang);
            AddEvents(Dlg);
            if (Dlg.Init())
            {
                Dlg.Send();

                // Only eError is reported as a failure here, so every other status takes the
                // success branch; showMessage has an effect only for a stored bank.
                if (Dlg.Status == MibelixHbciStatus.eError)
                {
                    Dlg.Error.Show("Fehler bei anonymem Dialog:");
                }
                else
                {
                    if (Bank.BankID != 0 && showMessage)
                    {
                        MessageBox.Show("Die Bankparameter wurden erfolgreich abgerufen.", "Bankparameter", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
            }

            // Detached after both outcomes of Init, so the dialog is not left on
            // clsTAN.DecoupledCheckStatusEvent.
            ClearEvents(Dlg);
        }

        private static void Dlg_Refresh()
        {
            Log.Refresh();
        }

        private static bool SendSync(clsBank bank)
        {
            Log.Titel = "Synchronisierung";
            Log.Aktion("Synchronisierung");

            Log.Add("DoHbciAdmin: Sync");
            MibelixZugang zugang = new MibelixZugang();
            Log.Add("SendSync: SetZugang");
            // If the access cannot be loaded, the method returns false without a message.
            if (clsDb.HbSetZugangByID(zugang, bank, true))
            {
                MibelixDialogSync Dlg = new MibelixDialogSync(zugang);
                // The constructor can already leave the dialog in eError; that case is logged and
                // returned before AddEvents, so there is nothing to detach.
                if (Dlg.Status == MibelixHbciStatus.eError)
                {
                    Log.Add("Fehler bei neuem Dialog: " + Dlg.Error.ToString());
                    Log.HbciLogAdd(Dlg.GetLog());
                    return false;
                }

                AddEvents(Dlg);
                if (Dlg.Init())
                {
                    Log.Add("SendSync: Send");
                    Dlg.Send();
                    Log.Add("SendSync: Dlg.Status = " + Dlg.Status.ToString());
                    ClearEvents(Dlg);

                    Log.Add("SendSync: CheckParamUpdate");
                    // Parameter updates and initialization feedback are processed for every status
                    // after Send, failures included.
                    clsParams.CheckParamUpdate(Dlg, bank, false);
                    clsResult.CheckDlgInitRueckmeldungen(Dlg, bank);

                    // Only eDialogFinished counts as success here, unlike the > eError check in
                    // other methods; any other status returns false and only eError shows the
                    // error.
                    if (Dlg.Status == MibelixHbciStatus.eDialogFinished)
                    {
                        MessageBox.Show("Die Synchronisierung wurde erfolgreich durchgeführt.", "Synchronisierung", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return true;
                    }
                    else if (Dlg.Status == MibelixHbciStatus.eError)
                    {
                        Dlg.Error.Show("Fehler bei der Synchronisierung:");
                    }
                }
                else 
                { 
                    ClearEvents(Dlg); 
                }
            } 
            return false;
        }

        private static bool SendPinAenderung(clsBank Bank)
        {
            Log.Titel = "Online PIN-Änderung";
            Log.Aktion("Online PIN-Änderung");

            Log.Add("DoHbciAdmin: SendPinAenderung");
            MibelixZugang zugang = new MibelixZugang();
            if (clsDb.HbSetZugangByID(zugang, Bank, true))
            {
                string sNewPIN;
                // When GetNewPIN returns false, no dialog is built and the method returns false.
                if (Global.GetNewPIN(zugang, out sNewPIN))
                {
                    MibelixDialogPinAendern Dlg = new MibelixDialogPinAendern(zugang);
                    AddEvents(Dlg);
                    if (Dlg.Init())
                    {
                        Dlg.Send(sNewPIN);
                        ClearEvents(Dlg);
                        // The message and the return value use the same > eError check; statuses
                        // below eError show no message and return false.
                        if (Dlg.Status > MibelixHbciStatus.eError)
                        {
                            MessageBox.Show("Die PIN / das Passwort wurde erfolgreich geändert.", "PIN ändern", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                        else if (Dlg.Status == MibelixHbciStatus.eError)
                        {
                            Dlg.Error.Show("Fehler beim Ändern der PIN:");
                        }

                        if (Dlg.Status > MibelixHbciStatus.eError)
                        {
                            // HbciChangeOnlinePin liest die neue PIN aus Zugang
                            zugang.PIN = sNewPIN;
                            // The static access is replaced only after a successful change, so a
                            // failed attempt leaves the old access with the old PIN.
                            Zugang = zugang;
                            return true;
                        }
                        else
                        {
                            // An error on the PIN change element is logged as an invalid customer
                            // system ID; the method returns false in any case.
                            if (Dlg.Error.ErrorElement == HbElementTyp.eHKPAE)
                            {
                                Log.Add("Kundensystem-ID ungültig");
                            }
                        }
                    }
                    else { ClearEvents(Dlg); }
                }
            }

            return false;
        }

        /// <summary>
        /// Sends a single order in a standard dialog: PIN lock (HKPSP) and PIN unlock (HKPSA) without
        /// further data, the Bauspar overview (DKBKU) for the order's account.
        /// </summary>
        private static bool SendAuftrag(clsBank Bank, MibelixHbciAuftrag auftrag, string kennung)
        {
            string sText = HbciSegmente.GetSegmentText(kennung);
            Log.Titel = sText;
            Log.Aktion(sText);

            Log.Add("DoHbciAdmin: " + kennung);
            MibelixZugang zugang = new MibelixZugang();
            if (clsDb.HbSetZugangByID(zugang, Bank, true))
            {
                MibelixDialogStandard Dlg = new MibelixDialogStandard(zugang);
                // The order is added to a new standard dialog together with its identifier, and
                // the dialog is then sent.
                auftrag.Kennung = kennung;
                // ohne Konto besteht das Segment nur aus dem Kopf
                if (kennung != "DKBKU") auftrag.AuftragsSegment = new MibelixSegment(kennung, Dlg.Bpd);
                Dlg.Auftraege.Add(auftrag);
                AddEvents(Dlg);
                if (Dlg.Init())
                {
                    Dlg.Send();
                    Log.Add(kennung + ": Dlg.Status = " + Dlg.Status.ToString());
                    ClearEvents(Dlg);
                    if (Dlg.Status > MibelixHbciStatus.eError)
                    {
                        MessageBox.Show(sText + " wurde erfolgreich durchgeführt.", sText, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return true;
                    }
                    else if (Dlg.Status == MibelixHbciStatus.eError)
                    {
                        Dlg.Error.Show("Fehler bei " + sText + ":");
                    }
                    // Statuses below eError end here without a message.
                    return false;
                }
                ClearEvents(Dlg);
            }
            return false;
        }

        private static void SendSchluesselSperren(clsBank Bank)
        {
            Log.Titel = "Schlüssel sperren";
            Log.Aktion("Schlüssel sperren");

            Log.Add("DoHbciAdmin: HKSSP");
            MibelixZugang zugang = new MibelixZugang();
            Log.Add("Sperren: SetZugang");
            // If loading the access fails, nothing is sent and no message appears.
            if (clsDb.HbSetZugangByID(zugang, Bank, true))
            {
                MibelixDialogSchluesselSperren Dlg = new MibelixDialogSchluesselSperren(zugang);
                AddEvents(Dlg);
                if (Dlg.Init())
                {
                    Log.Add("Sperren: Send");
                    Dlg.Send();
                    Log.Add("Sperren: Dlg.Status = " + Dlg.Status.ToString());
                    // Only eDialogFinished shows the success message, and only eError shows the
                    // error; other statuses are logged and nothing else.
                    if (Dlg.Status == MibelixHbciStatus.eDialogFinished)
                    {
                        MessageBox.Show("Die Schlüssel wurden erfolgreich gesperrt.", "Schlüssel sperren", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else if (Dlg.Status == MibelixHbciStatus.eError)
                    {
                        Dlg.Error.Show("Fehler beim Sperren der Schlüssel:");
                    }
                }
                ClearEvents(Dlg);
            }
        }

        /// <summary>
        /// Must be mirrored by ClearEvents for the same dialog: the last subscription puts the
        /// dialog's handler on the static clsTAN event, so without the removal the dialog stays
        /// reachable and would also receive status checks started for later dialogs.
        /// </summary>
        public static void AddEvents(MibelixDialogBase dlg)
        {
            Log.Add("AddEvents");

            dlg.ShowInfo += Dlg_ShowInfo;
            dlg.SocketFehler += Dlg_SocketFehler;
            dlg.Finished += Dlg_Finished;
            // TAN entry and decoupled status updates go to clsTAN, so dialogs that need a TAN or
            // app confirmation get their input there.
            dlg.EnterTAN += clsTAN.DlgEnterTAN;

            dlg.DecoupledStatus += clsTAN.DecoupledStatusCallback;
            clsTAN.DecoupledCheckStatusEvent += dlg.DecoupledSendStatusAbfrage;
        }

        /// <summary>
        /// Removes exactly the handlers AddEvents adds; removing a handler that was never added has
        /// no effect, so calling this after a failed Init is harmless.
        /// </summary>
        public static void ClearEvents(MibelixDialogBase dlg)
        {
            Log.Add("ClearEvents");

            dlg.ShowInfo -= Dlg_ShowInfo;
            dlg.SocketFehler -= Dlg_SocketFehler;
            dlg.Finished -= Dlg_Finished;
            dlg.EnterTAN -= clsTAN.DlgEnterTAN;
            
            dlg.DecoupledStatus -= clsTAN.DecoupledStatusCallback;
            clsTAN.DecoupledCheckStatusEvent -= dlg.DecoupledSendStatusAbfrage;
        }

        private static void Dlg_Finished(object dialog)
        {
            // A direct cast: a non-dialog argument throws, a null argument skips the log and
            // Result steps, and the window is closed anyway.
            MibelixDialogBase dlg = (MibelixDialogBase)dialog;
            if (dlg != null)
            {
                // Moves the dialog's HBCI log and the internal log gathered so far into the log
                // text, then empties the internal part.
                Log.HbciLogAdd(dlg.GetLog());
                // Result is also written by DoHbciAdmin and CheckTANMediumBez, so whichever of
                // them writes last decides the final value.
                if (dlg.Status > MibelixHbciStatus.eError)
                {
                    Result = true;
                }
                else
                {
                    Result = false;
                }
            }
            if (Global.frmConn != null)
            {
                Global.frmConn.DoClose();
            }
        }

        private static void Dlg_SocketFehler(string source, string description)
        {
            // Only the description appears in the status line; source is not used.
            Log.Status("SocketFehler: " + description);
        }

        private static void Dlg_ShowInfo(string sInfo)
        {
            // Log.Out shows the text in the send window and adds it with a time stamp to the
            // window protocol and the log file.
            Log.Out(sInfo);
        }

        /// <summary>
        /// Shared outcome flag; DoHbciAdmin resets it to false before each run.
        /// </summary>
        public static bool Result = false;

        internal static void CheckTANMediumBez(clsBank Bank, bool bFehler9955, MibelixBPD bpd, MibelixZugang zugang)
        {
            // Only TAN procedure numbers of 900 and above are checked; for example "912" goes on
            // and "3" returns at once.
            if (MibelixProcs.StringToInt(Bank.TANVerf) < 900) return;
            MibelixTANVerfahren tanVerfahren = bpd.TANVerfByNumber(Bank.TANVerf);
            if (tanVerfahren != null)
            {
                // The medium is fetched when the bank requires a medium name and there is either
                // more than one active medium or error 9955; with one active medium and no 9955,
                // nothing happens.
                if ((tanVerfahren.AnzAktTANMedien > 1 | bFehler9955) &&
                    tanVerfahren.BezTANMediumErf)
                {
                    string sTANMedium;
                    // smsTAN procedures call the medium a phone name, which only changes the
                    // wording of the messages.
                    if (tanVerfahren.TechID == "smsTAN")
                        sTANMedium = "Telefonbezeichnung";
                    else 
                        sTANMedium = "TAN-Medium-Bezeichnung";

                    if (bFehler9955)
                    {
                        // Answering No ends the method without fetching anything; Yes goes on to
                        // the TAN media run.
                        if (MessageBox.Show("Ihre " + sTANMedium + " ist nicht mehr gültig." + "\n" +
                                            "Möchten Sie die Liste der gültigen Bezeichnungen jetzt abrufen, um ggf. eine neue zu verwenden?",
                                             "Fehler 9955", MessageBoxButton.YesNo) == MessageBoxResult.No)
                        {
                            return;
                        }
                    }
                    else
                    {
                        // Without error 9955 the user is only informed and the fetch follows
                        // without asking.
                        BralaLia.MsgBox("Für TAN-pflichtige Aufträge benötigen Sie bei " + Bank.BankName +  " eine " + sTANMedium + Environment.NewLine +
                                         "Diese wird nun online abgerufen.", sTANMedium + " fehlt");
                    }

                    Log.Aktion("TAN-Medien abrufen");
                    // The caller's access is passed on, so SendHKTAB does not load its own.
                    if (SendHKTAB(Bank, zugang))
                    {
                        Result = true;
                        bTABName = true;
                        // A name is written only if the record is found, and then to the bank
                        // object, the access and the database row at once; an empty name leaves
                        // all three unchanged.
                        if (sTABName != "")
                        {
                            RecordSet rs = new RecordSet();
                            if (clsDb.SucheBankByID(Bank.BankID, rs))
                            {
                                Bank.TANMediumBez = sTABName;
                                zugang.TanMediumBezeichnung = sTABName;
                                rs.SetValue("TANMediumBez", sTABName);
                                rs.Update();
                                rs.Close();
                            }
                        }
                    }
                }
            }
        }
        static bool SendParamsAktualisieren(clsBank bank)
        {
            Log.Titel = "Parameter aktualisieren";
            Log.Aktion("Parameter aktualisieren");

            Log.Add("SendParamsAktualisieren");
            // This local Zugang hides the static field, so the shared access is not changed here.
            MibelixZugang Zugang = new MibelixZugang();
            if (clsDb.HbSetZugangByID(Zugang, bank, true))
            {
                MibelixDialogParams Dlg = new MibelixDialogParams(Zugang);
                // As in SendSync, a dialog that fails in its constructor is logged and returned
                // before events are attached.
                if (Dlg.Status == MibelixHbciStatus.eError)
                {
                    Log.Add("Fehler bei neuem Dialog: " + Dlg.Error.ToString());
                    Log.HbciLogAdd(Dlg.GetLog());
                    return false;
                }


                AddEvents(Dlg);
                if (Dlg.Init())
                {
                    Dlg.Send();
                    ClearEvents(Dlg);
                    // Parameter updates and initialization feedback are processed whatever the
                    // status.
                    clsParams.CheckParamUpdate(Dlg, bank, false);
                    clsResult.CheckDlgInitRueckmeldungen(Dlg, bank);

                    if (Dlg.Status > MibelixHbciStatus.eError)
                    {
                        MessageBox.Show("Der Online-Zugang wurde erfolgreich aktualisiert.", "Parameter aktualisieren",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else if (Dlg.Status == MibelixHbciStatus.eError)
                    {
                        Dlg.Error.Show("Fehler bei Parameter aktualisieren::");
                    }

                    if (Dlg.Status > MibelixHbciStatus.eError)
                    {
                        return true;
                    }
                    else
                    {
                        // An error on the PIN change element is logged as an invalid customer
                        // system ID, as in SendPinAenderung.
                        if (Dlg.Error.ErrorElement == HbElementTyp.eHKPAE)
                        {
                            Log.Add("Kundensystem-ID ungültig");
                        }
                    }
                }
                else 
                { 
                    ClearEvents(Dlg); 
                }
            }

            return false;
        }

        private static bool SendGetBankKeys(clsBank Bank)
        {
            Log.Titel = "Bankschlüssel abrufen";
            Log.Aktion("Bankschlüssel abrufen");

            Log.Add("SendGetBankKeys: Start");
            // This local Zugang also hides the static field.
            MibelixZugang Zugang = new MibelixZugang();
            if (clsDb.HbSetZugangByID(Zugang, Bank, true))
            {
                MibelixDialogBankKeys Dlg = new MibelixDialogBankKeys(Zugang);
                AddEvents(Dlg);
                if (Dlg.Init())
                {
                    Dlg.Send();
                    Log.Add("SendGetBankKeys: Status = " + Dlg.Status.ToString());
                    Log.Add("SendGetBankKeys: Error.Count = " + Dlg.Error.Count.ToString());
                    // No message box is shown for either outcome; only the status and the error
                    // count go to the log.
                    if (Dlg.Status > MibelixHbciStatus.eError)
                    {
                        // Detached before this early return, so the dialog does not stay
                        // subscribed to clsTAN.DecoupledCheckStatusEvent.
                        ClearEvents(Dlg);
                        return true;
                    }
                }
                ClearEvents(Dlg);
            }

            return false;
        }

        private static bool GetProtokoll(clsBank Bank)
        {
            frmProtokollZeitraum frm = new frmProtokollZeitraum();
            frm.Owner = Global.Owner;
            // The date range comes first; if the form does not return true, nothing is sent and
            // the method returns false.
            frm.ShowDialog();

            if (frm.Result == true)
            {
                Log.Titel = "Statusprotokoll abrufen";
                Log.Aktion("Protokoll abrufen");

                Log.Add("DoHbciAdmin: Protokoll");
                MibelixZugang zugang = new MibelixZugang();
                Log.Add(" SetZugang");
                if (clsDb.HbSetZugangByID(zugang, Bank, true))
                {
                    MibelixDialogProtokoll Dlg = new MibelixDialogProtokoll(zugang);
                    if (Dlg.Status == MibelixHbciStatus.eError)
                    {
                        Log.Add("Fehler bei neuem Dialog: " + Dlg.Error.ToString());
                        Log.HbciLogAdd(Dlg.GetLog());
                        // This return skips ClearEvents, but it returns before AddEvents is
                        // called, so there is nothing to detach.
                        return false;
                    }


                    AddEvents(Dlg);
                    if (Dlg.Init())
                    {
                        Log.Add(" Send");
                        // The period chosen in the form limits the requested status protocol.
                        Dlg.Send(frm.VonDatum, frm.BisDatum);
                        Log.Add(" Dlg.Status = " + Dlg.Status.ToString());
                        ClearEvents(Dlg);
                        if (Dlg.Status > MibelixHbciStatus.eError)
                        {
                            MessageBox.Show("Das Statusprotokoll wurde erfolgreich abgerufen.", "Statusprotokoll abrufen",
                                MessageBoxButton.OK, MessageBoxImage.Asterisk);

                            // Only answer segments of the order at index 1 are read, and only
                            // those with identifier HIPRO are kept.
                            if (Dlg.Auftraege[1].AntwortSegmente.Count > 0)
                            {
                                foreach (MibelixSegment seg in Dlg.Auftraege[1].AntwortSegmente)
                                {
                                    if (seg.Kennung == "HIPRO")
                                    {
                                        StatiSegs.Add(seg);
                                    }
                                }
                            }
                            // True is returned after the success message even when no HIPRO
                            // segment was found.
                            return true;
                        }
                        else if (Dlg.Status == MibelixHbciStatus.eError)
                        {
                            Dlg.Error.Show("Fehler beim Abruf des Protokolls:");
                        }
                    }
                    else
                    {
                        ClearEvents(Dlg);
                    }
                }
            }

            return false;
        }
    }
}
