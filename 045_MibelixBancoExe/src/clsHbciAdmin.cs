/*
 * Runs HBCI administration jobs such as bank key update, PIN change, PIN or key locking, TAN
 * media, TAN generator sync, parameter fetch and access synchronisation, plus fetching the
 * returnable direct debits. Most methods follow one sequence: a yes/no question, clsSend.SendInit,
 * a call on clsSend.Send, and on success reloading the accounts and refreshing the window.
 * clsSend.Send is used only after SendInit returned true, and several paths finish with
 * SendFinished. Failures mostly end quietly with false or no message.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Exe.Pages;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Send;
using System.Windows;

namespace Mibelix.Banco.Exe
    {
    public static class clsHbciAdmin
        {
        /// <summary>
        /// After a yes, sends the bank key job; SendFinished and the success message are reached
        /// only when the job succeeds.
        /// </summary>
        public static void HbciBankKeys(int BankID)
            {
            if (BralaLia.MsgBox("Möchten Sie die Bankschlüssel auf Ihrem Sicherheitsmedium online aktualisieren?", "Bankschlüssel", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {

                if (clsSend.SendInit())
                    {

                    if (clsSend.Send.HbciAdmin(MibelixHbciAdmin.AdminModus.BankKey, BankID, User.Db, User.Konten, Global.MainWin))
                        {
                        BralaLia.MsgBox("Auftrag erfolgreich durchgeführt");
                        clsSend.SendFinished();
                        
                        }
                    }
                }
            }

        /// <summary>
        /// PIN/TAN offline changes the PIN online; every other mode changes the security medium
        /// PIN. Returns true only after a successful online PIN change.
        /// </summary>
        public static bool HbciChangePIN(int BankID, HbSecModus modus)
            {
            bool bResult = false;
            RecordSet rs = new RecordSet();
            // The bank row loaded here is where a stored PIN is read and updated.
            if (clsDb.SucheBankByID(BankID, rs) == false)
                {
                BralaLia.MsgBox("Bank nicht gefunden", "HbciChangePIN");
                return false;
                }
            if (modus == HbSecModus.PinTanOffline)
                {
                if (BralaLia.MsgBox("Möchten Sie Ihre PIN online ändern?", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                    if (clsSend.SendInit())
                        {
                        string NewPin;
                        if (clsSend.Send.HbciChangeOnlinePin(BankID, User.Db, Global.MainWin, out NewPin))
                            {
                            bResult = true;
                            // A stored PIN is replaced with the new one; an empty stored PIN stays
                            // empty.
                            if (rs.GetValue("PIN") != "")
                                {
                                rs.SetValue("PIN", NewPin);
                                rs.Update();
                                BralaLia.MsgBox("Die PIN-Vorgabe in der Datenbank wurde ebenfalls geändert.");
                                }
                            }
                        }
                    }
                }
            else
                {
                if (clsSend.SendInit())
                    {
                    if (clsSend.Send.HbciChangeMediumPin(BankID, User.Db))
                        {
                        // After a medium PIN change a stored PIN is cleared, and the user is asked
                        // to enter the new one if needed.
                        if (rs.GetValue("PIN") != "")
                            {
                            rs.SetValue("PIN", "");
                            rs.Update();
                            BralaLia.MsgBox("Die PIN-Vorgabe in der Datenbank wurde gelöscht. Falls Sie diese benötigen, geben Sie bitte hier auch die neue PIN ein.");
                            }
                        }
                    }
                }
            rs.Close();
            return bResult;
            }

        /// <summary>
        /// Maps a Kennung to an admin mode and a question; bMsg false skips the question. Returns
        /// true only when the job succeeds, after accounts and the account list are reloaded.
        /// </summary>
        public static bool HbciAdmin(string Kennung, int BankID, bool bMsg = true)
            {
            string sFrage = "";
            MibelixHbciAdmin.AdminModus Modus = MibelixHbciAdmin.AdminModus.Unknown;
            // Only HK segment codes are checked against the allowed transactions; the internal
            // keys Param, Sync, Sync0 and Anon skip this check.
            if (Kennung.StartsWith("HK")) // wenn nur Segmentnummer angegeben
                {
                if (clsGVs.HbGVErlaubt(Kennung, false, 0) == false)
                    {
                    BralaLia.MsgBox(Hbci.HbciSegmente.GetSegmentText(Kennung) + " wird für Ihr Konto oder von Ihrem Institut per HBCI/FinTS nicht unterstützt");
                    return false;
                    }
                }
            switch (Kennung)
                {
                case "HKPSA":
                    sFrage = "Ihre PIN online entsperren?";
                    Modus = MibelixHbciAdmin.AdminModus.PinSperreAufheben;
                    break;
                case "HKPSP":
                    sFrage = "Ihre PIN online sperren?";
                    Modus = MibelixHbciAdmin.AdminModus.PinSperren;
                    break;
                case "HKSSP":
                    sFrage = "Ihre Schlüssel online sperren?";
                    Modus = MibelixHbciAdmin.AdminModus.LockKeys;
                    break;
                case "HKTAB":
                    sFrage = "Ihre TAN-Medien abrufen?";
                    Modus = MibelixHbciAdmin.AdminModus.TanMedien;
                    break;
                case "HKTSY":
                    sFrage = "Ihren TAN-Generator synchronisieren?";
                    Modus = MibelixHbciAdmin.AdminModus.TanSync;
                    break;
                case "Param":
                    sFrage = "die Parameter online aktualisieren?";
                    Modus = MibelixHbciAdmin.AdminModus.SendBankParams;
                    break;
                case "Sync":
                case "Sync0":
                    sFrage = "Ihren Zugang synchronisieren?";
                    Modus = MibelixHbciAdmin.AdminModus.Sync;
                    break;
                case "Anon":
                    sFrage = "die Bankparameter online abrufen?";
                    Modus = MibelixHbciAdmin.AdminModus.AnonParams;
                    break;
                }
            // Any Kennung without a case also lands here and returns false.
            if (Modus == MibelixHbciAdmin.AdminModus.Unknown)
                {
                MessageBox.Show("Dieser Auftrag " + Kennung + " kann nicht versendet werden.", "HbciAdmin");
                return false;
                }
            // Starts as Yes so a call with bMsg false goes straight to sending.
            MessageBoxResult mr = MessageBoxResult.Yes;
            if (bMsg)
                mr = BralaLia.MsgBox("Möchten Sie " + sFrage, Global.ProgrammName, MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (mr == MessageBoxResult.Yes)
                {
                if (clsSend.SendInit())
                    {
                    if (clsSend.Send.HbciAdmin(Modus, BankID, User.Db, User.Konten, Global.MainWin))
                        {
                        User.FillKonten();
                        Global.MainWin.RefreshKonten(true);
                        clsSend.SendFinished();
                        return true;
                        }
                    }
                // After a yes, a failed SendInit or job still ends in SendFinished.
                clsSend.SendFinished();
                }
            return false;
            }

        /// <summary>
        /// bezeichnung stays empty unless the send call fills it; true only on success, after the
        /// accounts are reloaded.
        /// </summary>
        public static bool GetTanMediumBez(int BankID, out string bezeichnung)
            {
            bezeichnung = "";
            if (BralaLia.MsgBox("Möchten Sie Ihre TAN-Medium-Bezeichnung online abrufen ? ", Global.ProgrammName, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {

                if (clsSend.SendInit())
                    {
                    if (clsSend.Send.GetTANBezeichnung(BankID, User.Db, Global.MainWin, out bezeichnung))
                        {
                        BralaLia.MsgBox("Auftrag erfolgreich durchgeführt");
                        User.FillKonten();
                        clsSend.SendFinished();
                        return true;
                        }
                    }
                clsSend.SendFinished();
                }

            return false;
            }

        /// <summary>
        /// Synchronises without asking and refreshes the current page on success.
        /// </summary>
        public static void HbciSync(int BankID)
            {
            if (clsHbciAdmin.HbciAdmin("Sync", BankID, false))
                {
                User.FillKonten();
                Global.CurrentPage.Aktualisiere();
                }
            }

        public static void HbciZeigeIniBrief(int BankID)
            {
            // The result of the INI letter call is not checked.
            if (clsSend.SendInit())
                {
                clsSend.Send.HbciIniBrief(BankID, User.Db);
                }
            }

        public static bool HbciFirstInit(int BankID)
            {
            return false;
            }


        public static void StartChipVerwaltung()
            {
            // Starts the chip card program from the BanCo folder with no arguments.
            Global.StartProgram(Global.PathBanCo + "MibelixChipkarte10.exe", "");
            }


        /// <summary>
        /// Explains why the stock of returnable debits is needed and fetches it with the last flag
        /// false; success is only logged.
        /// </summary>
        public static bool LastschriftWiderspruchBestand(int BankID, int KontoID)
            {
            Log.Add("Lastschrift-WiderspruchBestand: Start");
            if (BralaLia.MsgBox("Um einer Lastschrift zu widersprechen, muss zuerst der Bestand an rückgabefähigen Lastschriften online vom Institut geholt werden.\r\nMöchten Sie diesen Bestand nun abrufen?", "Lastschrift widersprechen",
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                MibelixLastWiderspruch ll = new MibelixLastWiderspruch();
                Log.Add("Lastschrift-WiderspruchBestand: Bestand holen");
                if (ll.BestandHolen(BankID, KontoID, User.Db, User.Konten, Global.MainWin, false))
                    {
                    Log.Add("Lastschrift-WiderspruchBestand: erfolgreich");
                    }
                }
            return false;
            }


        /// <summary>
        /// Same fetch as LastschriftWiderspruchBestand with a plainer question and the last flag
        /// true; success is only logged.
        /// </summary>
        public static bool LastschriftBestand(int BankID, int KontoID)
            {
            Log.Add("Lastschrift-Bestand: Start");
            if (BralaLia.MsgBox("Möchten Sie jetzt den Bestand an rückgabefähigen Lastschriften online vom Institut abrufen?", "Lastschriften abrufen",
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                MibelixLastWiderspruch ll = new MibelixLastWiderspruch();
                Log.Add("Lastschrift-Bestand: Bestand holen");
                if (ll.BestandHolen(BankID, KontoID, User.Db, User.Konten, Global.MainWin, true))
                    {
                    Log.Add("Lastschrift-Bestand: erfolgreich");
                    }
                }
            return false;
            }

        }
    }
