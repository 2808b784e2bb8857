/*
 * Runs the first-time setup of an HBCI bank access through one of three paths: PIN/TAN, chip card,
 * or key file on disk. DoHbciFirstInit stores the call's inputs in static fields and opens the
 * connection window, which calls back into ContinueFirstInit. That method repeats the
 * mode-specific setup for as long as clsSend.CheckAndAskConnRetry asks for a retry. Each path
 * chains online dialogs in a fixed order: bank keys, then customer keys where needed, then
 * synchronisation, then account parameters. Every dialog shares the static Zugang, gets its result
 * from its Status, and writes its log through Dlg_Finished.
 */
using Mibelix.Banco.Crypt;
using Mibelix.Banco.Db;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Misc;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Interop;

namespace Mibelix.Banco.Send
{
    /// <summary>
    /// Holds all state for one setup run in static fields, so only one setup can be in progress at
    /// a time.
    /// </summary>
    static class clsFirstInit
    {
        /// <summary>
        /// Starts as the caller's choice and is cleared by FirstInitDisk once the file exists, so a
        /// connection retry does not create the key file a second time.
        /// </summary>
        private static bool NeuesMedium;
        /// <summary>
        /// Set to true when a setup run starts; nothing in this class sets it back to false.
        /// </summary>
        public static bool IsInit = false;
        /// <summary>
        /// Written by ContinueFirstInit and read back by DoHbciFirstInit after the connection
        /// window returns.
        /// </summary>
        private static bool Result;

        /// <summary>
        /// Every static field that ContinueFirstInit reads is set before ShowNewConnWin, because
        /// that callback reads them. The return value and FalschElement are read after
        /// ShowNewConnWin returns, so they hold whatever the callback stored by then.
        /// Global.frmConn is cleared afterwards so that no reference to the closed window remains.
        /// </summary>
        public static bool DoHbciFirstInit(clsBank bank, bool bNeuesMedium, bool readerPinPad, out HbElementTyp FalschElement)
        {
            Log.Clear();
            NeuesMedium = bNeuesMedium;
            Bank = bank;
            ReaderHasPinPad = readerPinPad;
            Result = false;
            IsInit = true;
            Global.ShowNewConnWin(new ConnWin.SendeFensterCallback(ContinueFirstInit));
            NeuesMedium = bNeuesMedium;
            FalschElement = mFalschElement;
            Global.frmConn = null;
            return Result;
        }

        /// <summary>
        /// Access data shared by every dialog in this class; the caller fills it before
        /// DoHbciFirstInit, and the setup paths update fields such as PIN and UPDVersion.
        /// </summary>
        public static MibelixZugang Zugang = new MibelixZugang();
        static clsBank Bank = null;

        /// <summary>
        /// Chooses the setup path from Zugang: PIN/TAN mode is checked first, then chip medium, and
        /// anything else goes to the disk path. Global.LastErrorCode and NeueKonten are reset on
        /// every attempt, so a retry does not see values left over from the previous try. Any
        /// exception is logged and shown rather than passed on, because this method runs as the
        /// window callback.
        /// </summary>
        public static void ContinueFirstInit()
        {
            try
            {
                bool bRetry;

                do
                {
                    Global.LastErrorCode = 0;
                    NeueKonten = false;

                    Log.Out("--- Erst-Einrichtung ---");
                    Global.Connected = true;

                    if (Zugang.Modus == HbSecModus.PinTan)
                    {
                        Result = FirstInitPinTan(Bank);
                    }
                    else if (Zugang.Medium == HbMedium.Chip)
                    {
                        Result = FirstInitChip(Bank);
                    }
                    else
                    {
                        Result = FirstInitDisk(Bank);
                    }

                    // The user can repeat the whole attempt after a connection problem; Result
                    // keeps the value of the last attempt only.
                    bRetry = clsSend.CheckAndAskConnRetry();
                }
                while (bRetry == true);

                if (Result == true)
                {
                    // After a successful setup, error code 3932 offers a PIN change through the
                    // admin dialog, using the HKPAE business transaction in PIN-change mode.
                    if (Global.LastErrorCode == 3932)
                    {
                        if (Mibelix.Banco.Option.BralaLia.MsgBox("Für diesen Zugang ist eine PIN-Änderung nötig. Möchten Sie diese nun durchführen?", "PIN-Änderung", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
                        {
                            MibelixHbciAdmin.AdminGV = "HKPAE";
                            MibelixHbciAdmin.Modus = MibelixHbciAdmin.AdminModus.PinAenderung;
                            MibelixHbciAdmin.DoHbciAdmin();
                        }
                    }
                }

                // SendOver receives the final result before the window is closed, and the window
                // is closed only when Global.SendFinished is set.
                clsSend.SendOver(Result);

                if (Global.SendFinished) Global.frmConn.DoClose();
            }
            catch (Exception e)
            {
                Log.Add("FirstInit: Exception = " + e.ToString());
                System.Windows.MessageBox.Show(e.Message, "Send.FirstInit");
            }
        }

        /// <summary>
        /// Sets up a key-file access. If a new medium is requested, it first gets a confirmed PIN
        /// and the anonymous bank keys, then creates the file. Next it fetches the bank keys, sends
        /// the customer keys unless the skip rule applies, synchronises, and fetches account data.
        /// Returns true once synchronisation succeeds, even if the later account-data fetch fails;
        /// that failure is only shown to the user.
        /// </summary>
        private static bool FirstInitDisk(clsBank bank)
        {
            bool bRetVal = false;
            bool bHasError = false;
            string NewPin;
            HbciError error;
            MibelixSecMed secMed;

            bool KeysSent = false;

            Log.Titel = "Kontoeinrichtung Datei";

            if (NeuesMedium)
            {
                if (!GetNewPin("PIN/Passwort für die neue Sicherheitsdatei ein", out NewPin))
                {
                    Log.Add("GetNewPin = false");
                    return false;
                }
                // The new PIN must be in Zugang before NewDisk, which copies it into the file as
                // the medium PIN.
                Zugang.PIN = NewPin;

                Log.Out("___Bankschlüssel holen - Länge bestimmen___");
                Log.Aktion("Bankschlüssel online holen");
                if (!SendAnonymBankKeys(bank, out error))
                {
                    Log.Out("Fehler beim Abruf der Bankschlüssel");
                    Log.Add(error.ToString());

                    error.Show("Fehler beim Abruf der Bankschlüssel");
                    return false;
                }

                Log.Aktion("Sicherheitsdatei erzeugen");
                Log.Out("Sicherheitsdatei erzeugen");

                Log.Out("Verfahren: " + Zugang.Verfahren + " / Schlüssel-Länge " + Zugang.KeyLen.ToString() + " Bit");

                // NewDisk reports its own failure to the user, so this path returns without
                // showing a further message.
                if (!NewDisk(out error))
                {
                    return false;
                }

                NeuesMedium = false;
            }

            Log.Out("___Bankschlüssel holen___");
            Log.Aktion("Bankschlüssel online holen");

            // secMed comes back from the bank-keys dialog and is passed by ref to SendKeys, which
            // keeps it unless it is null.
            if (SendGetBankKeys(bank, out error, out secMed))
            {
                if (ValidateBankKey())
                {
                    bool bDB;
                    // Looks only at the fourth character of the BLZ; for example, "10070000" gives
                    // '7'. A BLZ shorter than four characters makes Substring throw, and
                    // ContinueFirstInit catches that.
                    bDB = Zugang.BLZ.Substring(3, 1) == "7";
                    if (bDB) { Log.Add("  Deutsche Bank"); }
                    // In Einfach mode with that BLZ no customer keys are sent, and KeysSent stays
                    // false for the error handling below.
                    if ((Zugang.Modus == HbSecModus.Einfach) & bDB)
                    {
                        Log.Add("  Deutsche Bank RDH-1 - keine Schlüssel senden");
                    }
                    else
                    {
                        Log.Add("  Modus = " + Zugang.Modus.ToString());
                        if (!SendKeys(bank, out error, ref secMed, out KeysSent))
                        {
                            return false;
                        }
                    }
                    Log.Out("SendKeys = True");

                    // UPDVersion is set to zero before synchronising; SendSync then hands the
                    // dialog to clsParams.CheckParamUpdate.
                    Zugang.UPDVersion = 0;

                    Log.Aktion("Synchronisierung");
                    Global.ResetProgress();
                    if (SendSync(bank, secMed, out error))
                    {
                        // Account data is fetched only if Zugang.UPDChanged is false after
                        // synchronisation.
                        if (!Zugang.UPDChanged)
                        {
                            Log.Aktion("Konto-Daten holen");
                            if (SendParamsAktualisieren(bank, secMed, out error))
                            {
                                Log.Out("Sendevorgang erfolgreich beendet");
                                bRetVal = true;
                            }
                            else
                            {
                                error.Show("Fehler beim Holen der Konto-Daten:");
                            }
                        }

                        bRetVal = true;
                    }
                    else
                    {
                        // FalscheDaten has already told the user which field is wrong, so false is
                        // returned without showing the general error.
                        if (FalscheDaten(error)) return false;
                        // If keys were sent in this same run, a failed synchronisation still
                        // counts as success.
                        if (KeysSent) { bRetVal = true; }
                        else
                        {
                            bHasError = true;
                            KeysSent = false;
                            // For 9310 and 9330 the user may resend the keys, and the method then
                            // returns SendKeys' result. If the user declines, bHasError is cleared
                            // so no second message appears, and the method returns false.
                            if (error.Contains(9310) || error.Contains(9330))
                            {
                                string mldg = "";
                                if (error.Contains(9310))
                                    mldg = "Ihre Schlüssel sind beim Kreditinstitut noch nicht hinterlegt.";
                                else
                                    mldg = "Ihre Schlüssel sind beim Kreditinstitut gesperrt.";
                                if (BralaLia.MsgBox(mldg + Environment.NewLine + Environment.NewLine + "Möchten Sie Ihre Schlüssel jetzt nochmal an das Kreditinstitut schicken?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                                {
                                    if (SendKeys(bank, out error, ref secMed, out KeysSent)) { return true; }
                                    else return false;
                                }
                                bHasError = false;
                            }
                            else if (error.Contains(9320))
                            {
                                // Im Kundensystem sind bereits gültige Signierschlüssel vorhanden
                                bRetVal = true;
                            }
                        }
                        // For 9320, bHasError stays true, so the error is shown even though the
                        // method returns true. Any other error code is shown and gives false.
                        if (bHasError) { error.Show("Fehler bei der Synchronisierung:"); }
                    }
                }
            }
            else
            {
                error.Show("Fehler beim Holen der Bankschlüssel:");
            }
            return bRetVal;
        }

        /// <summary>
        /// Chip-card setup first gets the card PIN by dialog when the reader has no PIN pad. It
        /// then decides whether customer keys must be sent and hands over to one of the two chip
        /// paths.
        /// </summary>
        private static bool FirstInitChip(clsBank bank)
        {
            bool DoSendKeys, bDB, result = false;
            string sPin;
            Log.Titel = "Kontoeinrichtung Chipkarte";

            Log.Add("FirstInitChip: Start");
            Log.Add("FirstInitChip: KundenID vor Init = " + Zugang.KundenID);
            Log.Add("FirstInitChip: Modus = " + Zugang.Modus.ToString());

            Log.Add("FirstInitChip: ReaderHasPinPad = " + ReaderHasPinPad.ToString());
            // With a PIN-pad reader, Zugang.PIN is left as it is; the PIN is not asked for here.
            if (!ReaderHasPinPad)
            {
                if (Global.GetPIN("Chipkarte", out sPin))
                {
                    Zugang.PIN = sPin;
                }
                else
                {
                    Log.Add("FirstInitChip: PIN-Eingabe abgebrochen");
                    return false;
                }
            }

            // RAH7 never sends keys. RAH9, RDH_9 and Einfach skip sending only when the fourth BLZ
            // character is '7'; every other case sends keys.
            if (Zugang.Modus == HbSecModus.RAH7)
            {
                Log.Add("  RAH-7: keine Schlüssel senden");
                DoSendKeys = false;
            }
            else
            {
                bDB = Zugang.BLZ.Substring(3, 1) == "7";
                Log.Add("  BLZ = " + Zugang.BLZ + "  bDB = " + bDB.ToString());
                if (((Zugang.Modus == HbSecModus.RAH9) || (Zugang.Modus == HbSecModus.RDH_9)
                    || (Zugang.Modus == HbSecModus.Einfach)) & bDB)
                {
                    DoSendKeys = false;
                    Log.Add("  Deutsche Bank RDH-1/9 / RAH-9");
                }
                else
                {
                    DoSendKeys = true;
                }
            }
            Log.Add("FirstInitChip: DoSendKeys = " + DoSendKeys.ToString());

            if (DoSendKeys)
            {
                result = FirstInitChipSendKeys(bank);
            }
            else
            {
                result = FirstInitChipNoKeySend(bank);
            }
            Log.Add("FirstInitChip: result = " + result.ToString());
            return result;
        }

        /// <summary>
        /// Chip setup that sends customer keys. The flow matches FirstInitDisk, except that no
        /// new-medium step exists and account data is fetched without checking UPDChanged.
        /// </summary>
        private static bool FirstInitChipSendKeys(clsBank bank)
        {
            bool bDB;
            HbciError error;
            bool bRetVal = false;
            string mldg;

            bool KeysSent = false;

            Log.Add("FirstInitChipSendKeys: start");

            bool bHasError = false;

            Log.Out("Bankschlüssel online holen");
            Log.Aktion("Bankschlüssel online holen");

            if (SendGetBankKeys(bank, out error, out MibelixSecMed secMed))
            {
                // secMed is cleared after fetching the bank keys, so SendKeys takes the medium
                // from its own dialog (see SendKeys, where a null secMed is replaced by
                // dlg.SecMed).
                secMed = null;

                if (ValidateBankKey())
                {
                    // This flag is passed as SendKeys' bPrintIni: the INI-letter prompt is skipped
                    // only for RDH10 and DDV.
                    if ((Zugang.Modus == HbSecModus.RDH10) || (Zugang.Modus == HbSecModus.DDV))
                    {
                        bDB = false;
                    }
                    else
                    {
                        bDB = true;
                    }

                    if (!SendKeys(bank, out error, ref secMed, out KeysSent, bDB))
                    {
                        Log.Add("SendKeys = false");
                        return false;
                    }

                    Zugang.UPDVersion = 0;

                    Log.Aktion("Synchronisierung");
                    Global.ResetProgress();
                    if (SendSync(bank, secMed, out error))
                    {
                        // Cleared again so that the parameter dialog gets a null medium, as in the
                        // PIN/TAN path.
                        secMed = null;

                        Log.Aktion("Konto-Daten holen");
                        if (SendParamsAktualisieren(bank, secMed, out error))
                        {
                            Log.Out("Sendevorgang erfolgreich beendet");
                            bRetVal = true;
                        }
                        else
                        {
                            error.Show("Fehler beim Holen der Konto-Daten:");
                        }

                        // As in the disk path, reaching this line means synchronisation succeeded,
                        // so true is returned whatever the account-data fetch gave.
                        bRetVal = true;
                    }
                    else
                    {
                        if (FalscheDaten(error)) return false;
                        // KeysSent is true only if SendKeys reached at least PreparingFinished in
                        // this run.
                        if (KeysSent) bRetVal = true;
                        else
                        {
                            bHasError = true;
                            KeysSent = false;
                            if (error.Contains(9310) || error.Contains(9330))
                            {
                                if (error.Contains(9310))
                                    mldg = "Ihre Schlüssel sind beim Kreditinstitut noch nicht hinterlegt.";
                                else
                                    mldg = "Ihre Schlüssel sind beim Kreditinstitut gesperrt.";
                                if (BralaLia.MsgBox(mldg + Environment.NewLine + Environment.NewLine + "Möchten Sie Ihre Schlüssel jetzt nochmal an das Kreditinstitut schicken?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                                {
                                    if (SendKeys(bank, out error, ref secMed, out KeysSent)) return true;
                                    else return false;
                                }
                                bHasError = false;
                            }
                            else if (error.Contains(9320))
                            {
                                // Im Kundensystem sind bereits gültige Signierschlüssel vorhanden
                                bRetVal = true;
                            }
                        }
                        if (bHasError)
                        {
                            error.Show("Fehler bei der Synchronisierung:");
                        }
                    }
                }
            }
            else
            {
                error.Show("Fehler beim Holen der Bankschlüssel:");
            }
            return bRetVal;
        }

        /// <summary>
        /// Chip setup without sending keys: bank keys, then synchronisation, with no account-data
        /// fetch. The bank-keys medium goes straight to SendSync. The 9310/9330/9320 handling is
        /// the same as in the other paths, except that there is no KeysSent shortcut.
        /// </summary>
        private static bool FirstInitChipNoKeySend(clsBank bank)
        {
            HbciError error;

            Log.Add("FirstInitChipNoKeySend: start");

            bool result = false;

            Log.Out("Bankschlüssel online holen");
            Log.Aktion("Bankschlüssel online holen");
            if (SendGetBankKeys(bank, out error, out MibelixSecMed secMed))
            {
                if (ValidateBankKey())
                {
                    Zugang.UPDVersion = 0;

                    Log.Aktion("Synchronisierung");
                    Global.ResetProgress();
                    if (SendSync(bank, secMed, out error))
                    {
                        result = true;
                    }
                    else
                    {
                        if (FalscheDaten(error)) return false;
                        // KeysSent is local here and only receives SendKeys' out value when the
                        // user resends keys.
                        bool bHasError = true;
                        bool KeysSent = false;

                        if (error.Contains(9310) || error.Contains(9330))
                        {
                            string mldg;
                            if (error.Contains(9310))
                                mldg = "Ihre Schlüssel sind beim Kreditinstitut noch nicht hinterlegt.";
                            else
                                mldg = "Ihre Schlüssel sind beim Kreditinstitut gesperrt.";
                            if (BralaLia.MsgBox(mldg + Environment.NewLine + Environment.NewLine + "Möchten Sie Ihre Schlüssel jetzt nochmal an das Kreditinstitut schicken?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            {
                                if (SendKeys(bank, out error, ref secMed, out KeysSent)) return true;
                                else return false;
                            }
                            bHasError = false;
                        }
                        else if (error.Contains(9320))
                        {
                            // Im Kundensystem sind bereits gültige Signierschlüssel vorhanden
                            result = true;
                        }

                        if (bHasError)
                        {
                            error.Show("Fehler bei der Synchronisierung:");
                        }
                    }
                }
            }
            else
            {
                error.Show("Fehler beim Holen der Bankschlüssel:");
            }
            return result;
        }

        /// <summary>
        /// PIN/TAN setup needs no keys or medium; both dialogs get a null secMed. After
        /// synchronisation it checks the TAN method, performs a PIN change if the bank asked for
        /// one, and fetches account data. Only a successful account-data fetch gives true on the
        /// normal path.
        /// </summary>
        private static bool FirstInitPinTan(clsBank bank)
        {
            bool retVal = false;
            HbciError error;
            bool ChangePin = false;

            Log.Add("FirstInitPinTan: Start");
            Log.Titel = "Kontoeinrichtung PIN/TAN";
            Log.Aktion("Synchronisierung");
            if (SendSync(bank, null, out error))
            {
                Log.Out("Synchronisierung erfolgreich beendet");

                // The error object is read even after a successful sync, because 3932 can arrive
                // as a message on a sync that succeeded.
                if (error.Contains(3932))
                {
                    Log.Add("PIN-Änderung erforderlich (3932)");
                    ChangePin = true;
                }

                if (CheckTANVerfahren())
                {
                    if (ChangePin)
                    {
                        // A failed PIN change is only logged; account data is still fetched.
                        if (!DoChangePin())
                        {
                            Log.Add("Fehler bei DoChangePIN");
                        }
                    }
                    Log.Aktion("Konto-Daten holen");
                    if (SendParamsAktualisieren(bank, null, out error))
                    {
                        Log.Out("Sendevorgang erfolgreich beendet");
                        retVal = true;
                        // NeueKonten is reset in ContinueFirstInit and is expected to be set to
                        // true while account data is processed; if it is still false, the user is
                        // warned that no accounts arrived, but the result stays true.
                        if (!NeueKonten)
                        {
                            System.Windows.MessageBox.Show("Der Zugang wurde erfolgreich eingerichtet. Das Institut hat aber keine Konten übermittelt." + Environment.NewLine + "Dies liegt in der Regel an falschen Zugangsdaten. Bitte prüfen Sie Ihre Daten und fragen Sie beim Institut nach.", "Einrichtung");
                        }
                    }
                    else
                    {
                        error.Show("Fehler beim Holen der Konto-Daten:");
                    }
                }
            }
            else if (error.Contains(9955))
            {
                if (BralaLia.MsgBox("Das gewählte TAN-Verfahren ist nicht zulässig." + Environment.NewLine +
                   "Es wurde automatisch folgendes TAN-Verfahren gewählt:" + Zugang.TANVerfahren + Environment.NewLine +
                   "Der Online-Vorgang wird nun erneut durchgeführt.", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    if (SendSync(bank, null, out error))
                    {
                        Log.Out("Sendevorgang erfolgreich beendet");
                        retVal = true;
                    }
                    else if (!FalscheDaten(error))
                    {
                        error.Show("Fehler bei der Synchronisierung:");
                    }
                }
            }
            else if (!FalscheDaten(error))
            {
                error.Show("Fehler bei der Synchronisierung:");
            }
            return retVal;
        }

        /// <summary>
        /// Sends the customer keys through the send-keys dialog and can then offer to print the INI
        /// letter. The return value is not the send outcome: true means the caller should go on to
        /// synchronise. False is returned only when the bank rejects a user field, or when sending
        /// failed and the user then declines to synchronise. KeysSent reports the real outcome, and
        /// when Init fails it stays false and error stays null.
        /// </summary>
        private static bool SendKeys(clsBank bank, out HbciError error, ref MibelixSecMed secMed, out bool KeysSent, bool bPrintIni = true)
        {
            bool retVal = false;

            Log.Add("SendKeys Start with bPrintIni = " + bPrintIni.ToString());

            KeysSent = false;
            Log.Out("___Kundenschlüssel senden___");
            Log.Aktion("Kundenschlüssel senden");

            error = null;

            MibelixDialogSendKeys dlg = new MibelixDialogSendKeys(Zugang, secMed);
            dlg.ShowInfo += Dlg_ShowInfo;
            dlg.SocketFehler += Dlg_SocketFehler;
            dlg.Finished += Dlg_Finished;

            if (dlg.Init())
            {
                dlg.Send();
                // A medium passed in by the caller is kept; only a null one is replaced by the
                // dialog's medium, which the caller then receives through ref.
                if (secMed == null)
                {
                    Log.Add("SendKeys SecMed übernehmen");
                    secMed = dlg.SecMed;
                }
                error = dlg.Error;
                Log.Add("SendKeys Status = " + dlg.Status.ToString());
                if (!(dlg.Status < MibelixDialogStatusEnum.PreparingFinished))
                {
                    KeysSent = true;
                    // The key length is stored in the database only for disk media, after a
                    // successful send.
                    if (Zugang.Medium == HbMedium.Disk)
                    {
                        WriteKeyLen(Zugang.KeyLen);
                    }
                    retVal = true;
                }
                else
                {
                    Log.Out("Fehler beim Schlüssel senden");

                    // With no messages from the bank, nothing is shown here, and control goes on
                    // to the INI-letter and sync prompts.
                    if (error.Count > 0)
                    {
                        Log.Out("Rückmeldungen existieren");
                        if (FalscheDaten(error))
                        {
                            Log.Out("SendKeys = False (FD)");
                            return false;
                        }
                        else
                        {
                            error.Show("Die Schlüssel konnten nicht gesendet werden. Eventuell wurden sie schon gesendet.");
                        }
                    }
                }
            }

            // The INI-letter prompt appears whether or not the send succeeded. A chip card must
            // log in successfully before its letter is produced, and a null medium only writes a
            // log entry.
            if (bPrintIni)
            {
                Log.Add("SendKeys PrintIni");
                if (MessageBox.Show("Möchten Sie jetzt den INI-Brief für Ihre Schlüssel erzeugen und drucken?" + Environment.NewLine +
                    "Sie müssen den INI-Brief einmal an Ihr Institut schicken, damit die Schlüssel freigeschaltet werden.", "INI-Brief", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    Log.Add("SendKeys PrintIni = yes");

                    if (secMed == null)
                    {
                        Log.Add("secMed == null !");
                    }
                    else
                    {
                        if (Zugang.Medium == HbMedium.Disk)
                        {
                            Log.Add("SendKeys Disk.IniBrief");
                            secMed.Disk.IniBrief();
                        }
                        else if (Zugang.Medium == HbMedium.Chip)
                        {
                            if (secMed.Chip.Login(true))
                            {
                                Log.Add("SendKeys PrintIni Chip");
                                secMed.Chip.IniBrief();
                            }
                        }
                    }
                }
            }

            // Because && short-circuits, the sync prompt appears only when sending failed; after a
            // successful send the method returns true without asking.
            if (!retVal && (BralaLia.MsgBox("Möchten Sie jetzt versuchen, eine Synchronisierung zu senden?",
                    "Synchronisierung", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No))
            {
                Log.Out("SendKeys = False (User Exit)");
                return false;
            }
            else return true;
        }

        /// <summary>
        /// Shows a correction message and returns true when the bank names the user ID, BLZ or
        /// customer ID as the faulty element. Any other element returns false with no message, so
        /// callers go on to their general error display.
        /// </summary>
        private static bool FalscheDaten(HbciError error)
        {
            switch (error.ErrorElement)
            {
                case HbElementTyp.BenutzerId1:
                    BralaLia.MsgBox("Die Benutzerkennung ist falsch! Bitte korrigieren Sie diese!");
                    return true;
                case HbElementTyp.BLZ:
                    BralaLia.MsgBox("Die Bankleitzahl ist falsch! Bitte korrigieren Sie diese!");
                    return true;
                case HbElementTyp.KundenId:
                    BralaLia.MsgBox("Die Kunden-Id ist falsch! Bitte korrigieren Sie diese!");
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Always returns true after logging; callers still branch on it.
        /// </summary>
        public static bool ValidateBankKey()
        {
            Log.Add("ValidateBankKey = true");
            return true;
        }

        /// <summary>
        /// Updates the record of the bank given by Global.BankId, not Zugang. KeyLen is always
        /// written; the profile is written only for NeuesProfil of 0 or more, with -1 meaning leave
        /// it unchanged, and the card number only when it is not empty. If no record is found, only
        /// a log entry is written.
        /// </summary>
        public static void WriteKeyLen(int KeyLen, string CardNr = "", int NeuesProfil = -1)
        {
            RecordSet Rs = new RecordSet();
            Log.Add("WriteKeyLen - Start");
            if (clsDb.SucheBankByID(Global.BankId, Rs))
            {
                Log.Add("WriteKeyLen - Bank gefunden - Bank = " + Rs.GetValue("Bankleitzahl") + "/" + Rs.GetValue("BankName"));
                Log.Add("WriteKeyLen - KeyLen = " + KeyLen.ToString());
                Rs.SetLong("KeyLen", KeyLen);
                if (NeuesProfil > -1)
                {
                    Log.Add("WriteKeyLen - Neues Profil in DB = " + NeuesProfil.ToString());
                    Rs.SetLong("Sicherheitsmodus", NeuesProfil);
                }
                if (CardNr != "")
                {
                    Log.Add("WriteKeyLen - CardNr=" + CardNr);
                    Rs.SetValue("SicherheitsDatei", CardNr);
                }
                Log.Add("WriteKeyLen - Update");
                Rs.Update();
                Rs.Close();
            }
            else
                Log.Add("WriteKeyLen - Bank nicht gefunden! - BankID = " + Global.BankId.ToString());

            Log.Add("WriteKeyLen - End");
        }

        /// <summary>
        /// Reset to false at the start of each attempt and read after a PIN/TAN account-data fetch.
        /// </summary>
        internal static bool NeueKonten = false;
        /// <summary>
        /// Defaults to true, so without a DoHbciFirstInit call the chip path does not ask for a
        /// PIN.
        /// </summary>
        static bool ReaderHasPinPad = true;
        /// <summary>
        /// Passed out by DoHbciFirstInit; nothing in this class assigns it.
        /// </summary>
        static HbElementTyp mFalschElement;

        /// <summary>
        /// Loads the bank parameter data for the access's BLZ and HBCI version and lets
        /// clsParams.CheckTANVerf decide with the last argument set to true; a false result skips
        /// the account-data fetch in FirstInitPinTan.
        /// </summary>
        private static bool CheckTANVerfahren()
        {
            Log.Add("CheckTANVerfahren: start");

            MibelixBPD bpd = new MibelixBPD();
            bpd.Load(Zugang.BLZ, Zugang.HbciVersion);

            bool result = clsParams.CheckTANVerf(Zugang, bpd, Bank, true);
            return result;
        }

        /// <summary>
        /// Returns true and has no other effect.
        /// </summary>
        private static bool GetTANVerf()
        {
            bool bRetVal = true;

            return bRetVal;
        }

        /// <summary>
        /// Asks twice for the new PIN, then runs the PIN-change dialog without an Init call.
        /// Success is a status at or beyond PreparingFinished; a failure shows the dialog's error.
        /// Cancelling the PIN entry returns false without contacting the bank.
        /// </summary>
        private static bool DoChangePin()
        {
            bool result = false;
            HbciError error;
            string NewPin;


            if (GetNewPin("neue Online-PIN", out NewPin))
            {
                Log.Aktion("PIN-Änderung durchführen");
                Log.Aktion("Online PIN-Änderung");

                MibelixDialogPinAendern dlg = new MibelixDialogPinAendern(Zugang);

                dlg.ShowInfo += Dlg_ShowInfo;
                dlg.SocketFehler += Dlg_SocketFehler;
                dlg.Finished += Dlg_Finished;

                dlg.Send(NewPin);

                error = dlg.Error;
                if (!(dlg.Status < MibelixDialogStatusEnum.PreparingFinished))
                {
                    Log.Out("PIN-Änderung erfolgreich");
                    result = true;
                }
                else
                {
                    Log.Add("DoChangePin: SendAdmin = false");
                    error.Show("Fehler bei der PIN-Änderung:");
                }
            }
            return result;
        }

        /// <summary>
        /// Runs the synchronisation dialog. error is given a fresh object first, so callers can
        /// call Contains on it even when Init fails. clsParams.CheckParamUpdate runs before the
        /// status check, so parameter data is handled even for a failed synchronisation.
        /// </summary>
        private static bool SendSync(clsBank Bank, MibelixSecMed secMed, out HbciError error)
        {
            error = new HbciError();

            Log.Add("FirstInit: Sync");

            if (secMed == null)
            {
                Log.Add("SendSync: SecMed == null");
            }

            MibelixDialogSync dlg = new MibelixDialogSync(Zugang, secMed);

            dlg.ShowInfo += Dlg_ShowInfo;
            dlg.SocketFehler += Dlg_SocketFehler;
            dlg.Finished += Dlg_Finished;

            if (dlg.Init())
            {
                dlg.Send();
                Log.Add("FirstInit: Status = " + dlg.Status.ToString());

                error = dlg.Error;

                clsParams.CheckParamUpdate(dlg, Bank);

                if (!(dlg.Status < MibelixDialogStatusEnum.PreparingFinished))
                {
                    return true;
                }
                else
                {
                    Log.Out("Fehler bei Synchronisierung");
                }
            }
            return false;
        }

        /// <summary>
        /// Fetches account parameters with TAN support. The dialog is hooked to clsTAN for TAN
        /// entry and decoupled status, and clsTAN's static DecoupledCheckStatusEvent is hooked to
        /// this dialog. The static event is unhooked on both the Init-success and Init-failure
        /// paths; otherwise it would keep the finished dialog referenced and route later status
        /// checks to it.
        /// </summary>
        private static bool SendParamsAktualisieren(clsBank Bank, MibelixSecMed secMed, out HbciError error)
        {
            error = new HbciError();

            Log.Add("FirstInit: Params");

            MibelixDialogParams dlg = new MibelixDialogParams(Zugang, secMed);

            dlg.ShowInfo += Dlg_ShowInfo;
            dlg.SocketFehler += Dlg_SocketFehler;
            dlg.Finished += Dlg_Finished;
            dlg.EnterTAN += clsTAN.DlgEnterTAN;
            dlg.DecoupledStatus += clsTAN.DecoupledStatusCallback;

            clsTAN.DecoupledCheckStatusEvent += dlg.DecoupledSendStatusAbfrage;

            if (dlg.Init())
            {
                dlg.Send();
                error = dlg.Error;

                clsParams.CheckParamUpdate(dlg, Bank);

                clsTAN.DecoupledCheckStatusEvent -= dlg.DecoupledSendStatusAbfrage;

                if (!(dlg.Status < MibelixDialogStatusEnum.PreparingFinished))
                {
                    return true;
                }
                else if (Bank.BankName.ToLower().Contains("commerz"))
                {
                    Log.Add("Fehler bei Commerzbank: " + dlg.Error.MaxErrorText);
                    if (dlg.Zugang.IsPinTan && dlg.Error.Contains(9340, "Signatur"))
                    {
                        Log.Add("Meldung zu PIN/TAN angezeigt");
                        MessageBox.Show("Sie versuchen einen Zugang bei der Commerzbank mit PIN/TAN einzurichten. Die Commerzbank meldet " + dlg.Error.MaxErrorText + Environment.NewLine +
                            "Diese bedeutet in der Regel, dass der Zugang bei der Commerzbank noch nicht für HBCI/FinTS mit PIN/TAN freigegeben ist. Bitte wenden Sie sich an die Commerzbank",
                            "Commerzbank mit PIN/TAN",
                            MessageBoxButton.OK,
                            MessageBoxImage.Asterisk);
                    }
                }
            }
            else
            {
                clsTAN.DecoupledCheckStatusEvent -= dlg.DecoupledSendStatusAbfrage;
            }
            return false;
        }

        /// <summary>
        /// Asks for the bank keys with only Zugang and no security medium; FirstInitDisk uses this
        /// before NewDisk, which reads Zugang.KeyLen. Bank is not used here.
        /// </summary>
        private static bool SendAnonymBankKeys(clsBank Bank, out HbciError error)
        {
            error = new HbciError();

            Log.Add("DoHbciAdmin: AnonymBankKeys");

            MibelixDialogBankKeysLength dlg = new MibelixDialogBankKeysLength(Zugang);

            dlg.ShowInfo += Dlg_ShowInfo;
            dlg.SocketFehler += Dlg_SocketFehler;
            dlg.Finished += Dlg_Finished;

            if (dlg.Init())
            {
                dlg.Send();

                error = dlg.Error;

                if (!(dlg.Status < MibelixDialogStatusEnum.PreparingFinished))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Fetches the bank keys and hands out the dialog's medium even when the status shows
        /// failure, so the out value may be set while false is returned.
        /// </summary>
        private static bool SendGetBankKeys(clsBank Bank, out HbciError error, out MibelixSecMed secMed)
        {
            error = new HbciError();
            secMed = null;

            Log.Add("SendGetBankKeys: Start");
            MibelixDialogBankKeys dlg = new MibelixDialogBankKeys(Zugang);

            dlg.ShowInfo += Dlg_ShowInfo;
            dlg.SocketFehler += Dlg_SocketFehler;
            dlg.Finished += Dlg_Finished;

            if (dlg.Init())
            {
                dlg.Send();
                secMed = dlg.SecMed;

                Log.Add("SendGetBankKeys: Status = " + dlg.Status.ToString());
                error = dlg.Error;
                Log.Add("SendGetBankKeys: Error.Count = " + error.Count.ToString());
                if (!(dlg.Status < MibelixDialogStatusEnum.PreparingFinished))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Shared Finished handler for every dialog here. It appends the dialog's HBCI log and sets
        /// Global.Result from the same PreparingFinished rule; objects that are not dialogs are
        /// ignored.
        /// </summary>
        private static void Dlg_Finished(object dialog)
        {
            MibelixDialogBase dlg = dialog as MibelixDialogBase;
            if (dlg != null)
            {
                Log.HbciLogAdd(dlg.GetLog());
                if (!(dlg.Status < MibelixDialogStatusEnum.PreparingFinished))
                {
                    Global.Result = true;
                }
                else
                {
                    Global.Result = false;
                }
            }
        }

        private static void Dlg_SocketFehler(string source, string description)
        {
            Log.Status("SocketFehler: " + description);
        }

        private static void Dlg_ShowInfo(string sInfo)
        {
            Log.Out(sInfo);
        }

        /// <summary>
        /// Creates a new key file from Zugang. The file-format version follows the mode: RDH_7e
        /// gives v13, RDH_10e or RAH_10 give v32, RDH_3 gives v6, and every other mode gives v3.
        /// PIN, user ID, file name, mode, key length and BLZ are copied in before Disk.NewDisk,
        /// which is called with false. A failure is logged and shown, and error stays empty.
        /// </summary>
        private static bool NewDisk(out HbciError error)
        {
            Log.Out(Zugang.Sicherheitsdatei);

            error = new HbciError();
            MibelixSecMed newSecMed = new MibelixSecMed();

            if (Zugang.Modus == HbSecModus.RDH_7e)
            {
                newSecMed.User.SecVersion = eVersion.v13;
            }
            else if (Zugang.Modus == HbSecModus.RDH_10e || Zugang.Modus == HbSecModus.RAH_10)
            {
                newSecMed.User.SecVersion = eVersion.v32;
            }
            else if (Zugang.Modus == HbSecModus.RDH_3)
            {
                newSecMed.User.SecVersion = eVersion.v6;
            }
            else
            {
                newSecMed.User.SecVersion = eVersion.v3;
            }

            newSecMed.User.MediumPIN = Zugang.PIN;
            newSecMed.User.Benutzerkennung = Zugang.Benutzerkennung;
            newSecMed.User.DiskFileName = Zugang.Sicherheitsdatei;
            newSecMed.User.Modus = Zugang.Modus;

            newSecMed.User.KeyLen = Zugang.KeyLen;
            newSecMed.User.BLZ = Zugang.BLZ;

            bool bRet = newSecMed.Disk.NewDisk(false);
            if (!bRet)
            {
                Log.Out("Fehler beim Anlegen der neuen Datei");
                Log.Add(newSecMed.Error.ErrorAsString);
                System.Windows.MessageBox.Show("Fehler beim Anlegen der neuen Sicherheitsdatei:" + Environment.NewLine + newSecMed.Error.ErrorAsString, "Neue Datei");
            }

            return bRet;
        }

        /// <summary>
        /// Asks for the PIN twice and returns true only when both entries match. Cancelling either
        /// entry returns false. A mismatch asks whether to try again: Yes restarts the loop with
        /// both prompts, No returns false. pin can hold the first entry even when false is
        /// returned.
        /// </summary>
        private static bool GetNewPin(string text, out string pin)
        {
            string pin2;

            Log.Add("GetNewPin");

            while (true)
            {
                if (Global.GetNewPINOnce(Zugang, "Bitte geben Sie " + text, out pin))
                {
                    if (Global.GetNewPINOnce(Zugang, "Bitte geben Sie zur Kontrolle erneut " + text, out pin2))
                    {
                        if (pin == pin2)
                        {
                            return true;
                        }
                        else
                        {
                            if (System.Windows.MessageBox.Show("Die eingegebenen PINs waren nicht identisch. Möchten Sie diese erneut eingeben?", "Neue PIN/Passwort vergeben", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                            {
                                Log.Add("PIN nicht identisch");
                                return false;
                            }
                            else continue;
                        }
                    }
                }
                // Reached when either PIN prompt is cancelled; the loop runs again only through
                // the continue after a mismatch.
                return false;
            }
        }
    }
}
