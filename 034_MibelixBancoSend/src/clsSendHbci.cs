/*
 * Sends the pending HBCI jobs of one bank that have a given status over a MibelixDialogStandard
 * dialog. Send loads the access data, may ask the user to insert the chip card or data medium,
 * then opens the dialog, wires its events and initializes it. FillAuftraege turns each matching
 * Aufträge row into a job and adds automatic balance and turnover jobs through AutoAbruf. After
 * dlg.Send, CheckErrors reads Global.LastErrorCode and the dialog errors and may offer a new
 * server URL or start AutoSync; the responses are evaluated only when it returns true. Shared
 * state sits in Global: LastErrorCode, Sent, ErrorsToShow, frmConn and AktivKontoId.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

using Mibelix.Banco.Db;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Send
{
    /// <summary>
    /// Static holder for the send flow and its dialog event handlers; it keeps no fields of its
    /// own, so all state between calls lives in Global and in the dialog object.
    /// </summary>
    static class clsSendHbci
    {
        /// <summary>
        /// Result is !bErrors. It is false after a dialog error, a failed Init, an exception, or
        /// when evaluating the responses reports errors. When the access data cannot be loaded, or
        /// when no job was sent, bErrors stays false and the method returns true.
        /// </summary>
        public static bool Send(int Status, clsBank Bank)
        {
            // Holds the name of the current stage so the catch block can report where the
            // exception happened; it stays empty for failures before job filling.
            string strPos = "";
            // Declared outside the try so the catch block can still add the dialog's HBCI log when
            // the exception comes after construction.
            MibelixDialogStandard dlg = null;

            try
            {
                bool bErrors = false;
                MibelixZugang objZugang = new MibelixZugang();

                // Fills objZugang from the bank's stored access record; when that fails, only a
                // log line is written and the method ends with true.
                if (clsDb.HbSetZugangByID(objZugang, Bank, true))
                {
                    Log.Add("ShowInsertMedium = " + Mibelix.Banco.Option.BralaLia.Flag.ShowInsertMedium.ToString());

                    if (Mibelix.Banco.Option.BralaLia.Flag.ShowInsertMedium)
                    {
                        InsertMedium(objZugang);
                    }

                    // Constructing the dialog already sets its Status; on Fehler the method
                    // returns before any handler is attached, so there is nothing to unhook.
                    dlg = new MibelixDialogStandard(objZugang);
                    Log.Add("Neuer Dialog: Status = " + dlg.Status.ToString());

                    if (dlg.Status == MibelixHbciStatus.Fehler)
                    {
                        Log.Add("Fehler bei neuem Dialog: " + dlg.Error.ToString());
                        Log.HbciLogAdd(dlg.GetLog());
                        return false;
                    }

                    // Handlers are attached before Init so that any info, TAN or progress event
                    // raised during Init reaches them.
                    InitEvents(dlg);
                    if (dlg.Init()) // auch HKSPA / Kundensystem
                    {
                        strPos = "FillRequests";
                        Log.Add("FillAufträge");

                        // False here covers three cases: no matching rows, the user cancelling
                        // after a failed job, or an exception while building jobs. In each case
                        // nothing is sent.
                        if (FillAuftraege(Bank, Status, dlg)) // auch HBCI-Updates
                        {
                            Log.Add("Dialog.Auftraege.Count = " + dlg.Auftraege.Count.ToString());

                            // Count can be zero even after FillAuftraege returned true, for
                            // example when the only row's builder returned null and the user chose
                            // to continue.
                            if (dlg.Auftraege.Count > 0)
                            {
                                strPos = "Hb.Send";
                                Log.Add("Dialog.Send");
                                dlg.Send();

                                // Copied into the global before CheckErrors, which branches on
                                // Global.LastErrorCode and whose URL helpers may rewrite it.
                                Global.LastErrorCode = dlg.Error.MaxErrorCode;

                                // A false result means a new URL was stored or a sync made the
                                // responses unusable, so they are not evaluated.
                                if (CheckErrors(Bank, dlg))
                                {
                                    // HbFillAuftrag schon weiter oben erfolgt

                                    strPos = "AntwortAuswerten";
                                    // The result is ORed with the old value, so once Global.Sent
                                    // is true, a later call with nothing sent cannot reset it.
                                    Global.Sent = clsResult.AntwortAuswerten(dlg, out bErrors, false, Bank, 1) | Global.Sent;
                                    Global.ErrorsToShow |= bErrors;
                                }

                                // Runs whether or not the responses were evaluated.
                                clsFreischalt.CheckPay();

                                strPos = "HbCheckParamUpdate";
                                // Runs after CheckErrors on every send, so parameter data from a
                                // failed dialog is also checked.
                                clsParams.CheckParamUpdate(dlg, Bank, false); // WIRD AUCH BEI FEHLERN AUSGEFÜHRT - EVENTUELL MIT NEUEN BPD
                            }

                            else Log.Add("Request-Count = 0");
                        }

                        else // Sendevorgang abgebrochen -> loop
                        {
                            Log.Out("Sendevorgang abgebrochen");
                            Log.Out("Send.Send - keine Aufträge zum Senden");
                        }

                        // Unhooked before the log is copied; this also detaches the dialog from
                        // clsTAN's static event.
                        ClearEvents(dlg);
                        Log.HbciLogAdd(dlg.GetLog());
                    }
                    else
                    {
                        // The failed-Init path must also unhook, since InitEvents already
                        // subscribed the dialog to clsTAN.DecoupledCheckStatusEvent.
                        ClearEvents(dlg);
                        Log.Add("dlg.Init = false");
                        Log.Add("Fehler bei neuem Dialog: " + dlg.Error.ToString());
                        Log.HbciLogAdd(dlg.GetLog());
                        return false;
                    }
                }
                else
                {
                    Log.Add("HbSetZugangByID = False");
                }


                strPos = "RememberPIN";

                // bErrors keeps its initial false unless AntwortAuswerten set it.
                return !bErrors;
            }
            catch (Exception ex)
            {
                // Logs the stage name set before the failing step, e.g. "Hb.Send" when dlg.Send
                // threw.
                Log.Add("SendHbci.Send: Exception Pos = " + strPos);
                Log.Add("SendHbci.Send: Exception = " + ex.ToString());

                if (dlg != null)
                {
                    Log.HbciLogAdd(dlg.GetLog());
                }

                // The user sees the same stage name as the log, then the method returns false.
                System.Windows.MessageBox.Show("Abbruch des Sendevorgangs!" + Environment.NewLine + "Fehler: "
                    + ex.Message + Environment.NewLine + "Fehlerposition: " + strPos, "HbSend: SendHbci.Send",
                    MessageBoxButton.OK, MessageBoxImage.Hand);

                return false;
            }
        }

        /// <summary>
        /// Subscribes ten handlers. ClearEvents must remove exactly the same set; removing with a
        /// new delegate instance works because delegates with the same target and method compare
        /// equal.
        /// </summary>
        private static void InitEvents(MibelixDialogStandard dlg)
        {
            dlg.ShowInfo += new MibelixDialogBase.ShowInfoEventHandler(Dlg_ShowInfo);
            dlg.SocketFehler += new MibelixDialogBase.SocketFehlerEventHandler(Dlg_SocketFehler);
            dlg.Finished += new MibelixDialogBase.FinishedEventHandler(Dlg_Finished);
            dlg.Refresh += new MibelixDialogBase.RefreshEventHandler(Dlg_Refresh);
            dlg.EnterTAN += new MibelixDialogBase.EnterTANEventHandler(clsTAN.DlgEnterTAN);
            dlg.Progress += new MibelixDialogBase.ProgressEventHandler(Dlg_Progress);
            dlg.DecoupledStatus += new MibelixDialogBase.DecoupledStatusEventHandler(clsTAN.DecoupledStatusCallback);
            // The direction is reversed here: a static clsTAN event invokes this dialog's
            // DecoupledSendStatusAbfrage, so the static event keeps a reference to the dialog
            // until ClearEvents removes it.
            clsTAN.DecoupledCheckStatusEvent += new clsTAN.DecoupledCheckStatusOnlineDelegate(dlg.DecoupledSendStatusAbfrage);
            dlg.VOPEvent += new MibelixDialogStandard.VopEventHandler(Dlg_VOPEvent);
            dlg.WaitEvent += new MibelixDialogStandard.WaitEventHandler(Dlg_WaitEvent);
        }

        /// <summary>
        /// Hands the wait time from the dialog to the connection window; the bool from
        /// WaitAndShowProgress goes back to the dialog unchanged.
        /// </summary>
        private static bool Dlg_WaitEvent(int wartezeit)
        {
            return Global.frmConn.WaitAndShowProgress(wartezeit);
        }

        /// <summary>
        /// Mirror of InitEvents; a handler added there but missing here would stay attached after
        /// the send.
        /// </summary>
        private static void ClearEvents(MibelixDialogStandard dlg)
        {
            dlg.ShowInfo -= new MibelixDialogBase.ShowInfoEventHandler(Dlg_ShowInfo);
            dlg.SocketFehler -= new MibelixDialogBase.SocketFehlerEventHandler(Dlg_SocketFehler);
            dlg.Finished -= new MibelixDialogBase.FinishedEventHandler(Dlg_Finished);
            dlg.Refresh -= new MibelixDialogBase.RefreshEventHandler(Dlg_Refresh);
            dlg.EnterTAN -= new MibelixDialogBase.EnterTANEventHandler(clsTAN.DlgEnterTAN);
            dlg.Progress -= new MibelixDialogBase.ProgressEventHandler(Dlg_Progress);
            dlg.DecoupledStatus -= new MibelixDialogBase.DecoupledStatusEventHandler(clsTAN.DecoupledStatusCallback);
            clsTAN.DecoupledCheckStatusEvent -= new clsTAN.DecoupledCheckStatusOnlineDelegate(dlg.DecoupledSendStatusAbfrage);
            dlg.VOPEvent -= new MibelixDialogStandard.VopEventHandler(Dlg_VOPEvent);
            dlg.WaitEvent -= new MibelixDialogStandard.WaitEventHandler(Dlg_WaitEvent);
        }



        /// <summary>
        /// Builds the window from the job's PaymentStatus and VopOptOut, shows it through frmConn
        /// and returns the window's Result to the dialog as the user's decision.
        /// </summary>
        private static bool Dlg_VOPEvent(MibelixHbciAuftrag auftr)
        {
            frmVop vopWindow = CreateVopWindow(auftr.PaymentStatus, auftr.VopOptOut);
            Global.frmConn.ShowVopWindow(vopWindow);
            return vopWindow.Result;
        }

        /// <summary>
        /// Creates Global.frmConn on first use, so it is not null when Dlg_VOPEvent calls
        /// ShowVopWindow.
        /// </summary>
        private static frmVop CreateVopWindow(Mibelix.Banco.Parser.MibelixPaymentStatus paymentStatus, bool vopOptOut)
        {
            if (Global.frmConn == null)
            {
                Global.frmConn = new ConnWin();
            }

            return Global.frmConn.CreateVopWindow(paymentStatus, vopOptOut);
        }

        /// <summary>
        /// Forwards the dialog's percentage to the global progress display.
        /// </summary>
        private static void Dlg_Progress(int prozent)
        {
            Global.SetProgress(prozent);
        }

        /// <summary>
        /// Walks all Aufträge rows of type Hbci with the given status and adds a job to
        /// dlg.Auftraege for each row of this bank that passes the account checks. It then appends
        /// automatic jobs through AutoAbruf. It returns true once any row reached the builder
        /// switch, and false when there are no rows, the user cancels, or an exception occurs.
        /// </summary>
        private static bool FillAuftraege(clsBank Bank, int Status, MibelixDialogStandard dlg)
        {
            string strKontoNummer;
            KontoDaten objKonto;
            bool bErrorAtAll = false;
            int lngAuftragsID = 0;

            try
            {
                // Both values are integers, so the SQL is built by concatenation, e.g. Typ = <Hbci
                // value> And Status = 1.
                RecordSet rstAuftraege = new RecordSet("SELECT * FROM Aufträge WHERE Typ = " + ((int)AuftragsTyp.Hbci) + " And Status = " + Status, Global.Db);

                // With no rows at all AutoAbruf is not run either, so no automatic jobs are sent.
                if (rstAuftraege.EOF)
                {
                    Log.Add("FillRequests : EOF, keine Aufträge");
                    return false;
                }

                // All three dictionaries are used as sets of account IDs. KontenDabei holds
                // accounts that got a job here. SaldoAuftr and UmsAuftr are passed to the balance
                // and turnover builders, and AutoAbruf skips any account already in them.
                Dictionary<int, bool> KontenDabei = new Dictionary<int, bool>();
                Dictionary<int, bool> SaldoAuftr = new Dictionary<int, bool>();
                Dictionary<int, bool> UmsAuftr = new Dictionary<int, bool>();
                MibelixHbciAuftrag objAuftrag = null;

                while (!rstAuftraege.EOF)
                {
                    int lngKontoID = rstAuftraege.GetLong("KontoID");
                    objKonto = null;

                    // The right only controls the account lookup; without it objKonto stays null
                    // and the row is skipped silently, with no message.
                    bool isRecht = Mibelix.Banco.Option.BralaLia.Rechte.HasRight(BralaLia.mibelixRights.UmsMitSenden, lngKontoID);

                    if (isRecht)
                    {
                        objKonto = Global.Konten.ItemByID(lngKontoID);
                        // The user has the right but the account is not in Global.Konten; the row
                        // is reported and then skipped, because objKonto is null at the next
                        // check.
                        if (objKonto == null)
                        {
                            strKontoNummer = rstAuftraege.GetValue("Kennung");
                            lngAuftragsID = rstAuftraege.GetLong("ID");
                            Log.Add("cKonto == null für " + strKontoNummer + " / ID = " + lngAuftragsID + " KontoID = " + lngKontoID);

                            System.Windows.MessageBox.Show("Für diesen Auftrag mit Kennung " + strKontoNummer + " ("
                                + HbciSegmente.GetSegmentText(strKontoNummer) + ") und ID " + lngAuftragsID + " ist das zugehörige Konto (mit ID "
                                + lngKontoID + ") nicht vorhanden oder aktuell nicht aktiv/sichtbar.", "FillRequests: Konto ungültig");
                        }
                    }

                    // The account must belong to this bank and also appear in Bank.Konten; rows of
                    // other banks stay for their own Send call.
                    if (objKonto != null && (objKonto.BankID == Bank.BankID) && IsSendeKonto(lngKontoID, Bank))
                    {
                        // AktivKontoId 0 means all accounts. Otherwise only that account's rows
                        // are sent; e.g. with AktivKontoId 5, rows for accounts 5 and 7 give a job
                        // only for 5.
                        if (Global.AktivKontoId == 0 || Global.AktivKontoId == lngKontoID)
                        {
                            // From here on the return value is true, so it means at least one row
                            // for this bank and account was reached, not that a job was built.
                            bErrorAtAll = true; // Nicht zurücksetzen!
                            objAuftrag = null;
                            string strKennung = "";
                            strKennung = rstAuftraege.GetValue("Kennung");
                            lngAuftragsID = rstAuftraege.GetLong("ID");
                            string strVon = rstAuftraege.GetValue("DatumVon");
                            string strBis = rstAuftraege.GetValue("DatumBis");

                            // The Kennung picks the clsFillAuftrag builder. Unsupported codes show
                            // a message, HKDSC does nothing, and unknown codes are only logged;
                            // all of these leave objAuftrag null and lead to the
                            // continue-or-cancel prompt below.
                            switch (strKennung)
                            {
                                case "HKBAZ":
                                case "DKBAZ":

                                    objAuftrag = clsFillAuftrag.BAZ(objKonto);
                                    break;

                                case "HKCAZ":

                                    // Passes the date range, the turnover set and the bank
                                    // parameters; dlg.Bpd is available because Init has already
                                    // run.
                                    objAuftrag = clsFillAuftrag.CAZ(objKonto, strVon, strBis, UmsAuftr, dlg.Bpd);
                                    break;

                                case "HKCDB":

                                    objAuftrag = clsFillAuftrag.CDB(objKonto);
                                    break;

                                case "HKCSB":

                                    objAuftrag = clsFillAuftrag.CSB(objKonto);
                                    break;

                                case "HKDBS":
                                case "HKDDB":

                                    objAuftrag = clsFillAuftrag.DBS(objKonto);
                                    break;

                                case "HKCMB":
                                case "HKBMB":
                                case "HKDMB":

                                    objAuftrag = clsFillAuftrag.SammelBestand(objKonto);
                                    break;

                                case "HKDSW":

                                    objAuftrag = clsFillAuftrag.DSW(objKonto, rstAuftraege);
                                    break;

                                case "HKEKA":

                                    objAuftrag = clsFillAuftrag.EKA(objKonto, rstAuftraege);
                                    break;

                                case "HKEKP":

                                    objAuftrag = clsFillAuftrag.EKP(objKonto, rstAuftraege);
                                    break;

                                case "HKKAN":

                                    System.Windows.MessageBox.Show("HKKAN wird nicht unterstützt", "MIBELIX-BanCo");
                                    break;

                                case "HKKAU":

                                    objAuftrag = clsFillAuftrag.KAU(objKonto);
                                    break;

                                case "HKKAZ":

                                    objAuftrag = clsFillAuftrag.KAZ(objKonto, strVon, strBis, UmsAuftr, dlg.Bpd);
                                    break;

                                case "HKKDM":

                                    objAuftrag = clsFillAuftrag.KDM(objKonto, rstAuftraege);
                                    break;

                                case "HKKKS":

                                    objAuftrag = clsFillAuftrag.KKS(objKonto);
                                    break;

                                case "HKKKU":

                                    objAuftrag = clsFillAuftrag.KKU(objKonto, strVon, strBis, UmsAuftr);
                                    break;

                                case "HKLSW":

                                    System.Windows.MessageBox.Show("HKLSW wird nicht unterstützt", "MIBELIX-BanCo");
                                    break;

                                case "HKPPD":

                                    objAuftrag = clsFillAuftrag.PPD(objKonto, rstAuftraege);
                                    break;

                                case "HKSAL":

                                    objAuftrag = clsFillAuftrag.SAL(objKonto, SaldoAuftr);
                                    break;

                                case "HKSLB":

                                    System.Windows.MessageBox.Show("HKSLB wird nicht unterstützt", "MIBELIX-BanCo");
                                    break;

                                case "HKTSB":

                                    System.Windows.MessageBox.Show("HKTSB wird nicht unterstützt", "MIBELIX-BanCo");
                                    break;

                                case "HKUMB":

                                    objAuftrag = clsFillAuftrag.UMB(objKonto, rstAuftraege);
                                    break;

                                case "HKZDF":
                                case "DKZDF":

                                    objAuftrag = clsFillAuftrag.ZDF(objKonto, rstAuftraege, dlg.Bpd);
                                    break;

                                case "HKZDL":
                                case "DKZDL":

                                    objAuftrag = clsFillAuftrag.ZDL(objKonto, rstAuftraege, dlg.Bpd);
                                    break;

                                case "DKFAF":

                                    objAuftrag = clsFillAuftrag.FAF(objKonto);
                                    break;

                                // V 5.5 - Einzelaufträge

                                case "HKCCS": // HBCI SEPA Überweisung
                                case "HKCSA":
                                case "HKCSE":
                                case "HKCDE":
                                case "HKCDL":
                                case "HKCDN":
                                case "HKCSL":
                                case "HKCUM":
                                case "HKIPD": // schon V6
                                case "HKIPT": // schon V6
                                case "HKIPZ": // schon V6
                                case "HKAUP": // Kundenauftrag
                                    
                                    // One builder serves this whole group, and the Kennung is
                                    // passed so it can tell the job kinds apart.
                                    objAuftrag = clsFillAuftrag.EinzelAuftrag(objKonto, rstAuftraege, strKennung);
                                    break;

                                case "HKDDE": // HBCI SEPA Terminierte Überweisung (Einzelauftrag)
                                case "HKDDL":
                                case "HKDDN":

                                    objAuftrag = clsFillAuftrag.DauerEinzelLastschrift(objKonto, rstAuftraege);
                                    break;

                                case "HKDSA":
                                case "HKDSE":
                                case "HKDSL":

                                    objAuftrag = clsFillAuftrag.EinzelLastschrift(objKonto, rstAuftraege, dlg.Bpd);
                                    break;

                                case "HKBSE":
                                case "HKBSL":

                                    objAuftrag = clsFillAuftrag.FirmenEinzelLastschrift(objKonto, rstAuftraege, dlg.Bpd);
                                    break;

                                case "HKDSC":

                                    break;

                                // V5.5 - Sammelaufträge

                                case "HKCCM":
                                case "HKCME":
                                case "HKBME":
                                case "HKDME":
                                case "HKDMC":
                                case "HKIPM":

                                    objAuftrag = clsFillAuftrag.Sammelauftrag(objKonto, rstAuftraege, strKennung, dlg.Bpd);
                                    break;

                                case "HKCML":
                                case "HKBML":
                                case "HKDML":

                                    objAuftrag = clsFillAuftrag.SammelLoeschen(objKonto, rstAuftraege);
                                    break;

                                case "HKAOM":
                                case "HKAUB":

                                    objAuftrag = clsFillAuftrag.AUB(objKonto, rstAuftraege);
                                    break;

                                // V6 - Wertpapier

                                case "HKWPD":

                                    objAuftrag = clsFillAuftrag.WPD(objKonto);
                                    break;

                                case "HKWPO":

                                    objAuftrag = clsFillAuftrag.WPO(objKonto, rstAuftraege);
                                    break;

                                case "HKWPS":

                                    objAuftrag = clsFillAuftrag.WPS(objKonto, rstAuftraege);
                                    break;

                                case "HKWPR":

                                    objAuftrag = clsFillAuftrag.WPR(objKonto, rstAuftraege);
                                    break;

                                case "HKWPK":

                                    objAuftrag = clsFillAuftrag.WPK(objKonto, rstAuftraege);
                                    break;

                                // V6 - Termingeschäfte

                                case "HKWSD":

                                    objAuftrag = clsFillAuftrag.WSD(objKonto, rstAuftraege);
                                    break;

                                case "HKWSO":
                                case "HKOAN":
                                    
                                    objAuftrag = clsFillAuftrag.WSO(objKonto);
                                    break;

                                    // BUM - Bankengruppenmitteilungen

                                case "DKBUM":

                                    // BUM takes the row's Turnus column as a number besides the
                                    // turnover set.
                                    objAuftrag = clsFillAuftrag.BUM(objKonto, rstAuftraege.GetLong("Turnus"), UmsAuftr);
                                    break;


                                // V5.6 - Komfortsignatur
                                case "DKKKS":

                                    objAuftrag = clsFillAuftrag.KKS(objKonto);
                                    break;

                                // V5.6 - Komfortsignatur
                                case "DKKKU":

                                    objAuftrag = clsFillAuftrag.KKU(objKonto, strVon, strBis, UmsAuftr);
                                    break;

                                default:

                                    Log.Out("FillRequests: Auftrag " + strKennung + " NICHT gesendet");
                                    break;
                            }

                            // Only a non-null job is added; the account is recorded once in
                            // KontenDabei so AutoAbruf can consider it.
                            if (objAuftrag != null)
                            {
                                if (!KontenDabei.ContainsKey(lngKontoID))
                                {
                                    KontenDabei.Add(lngKontoID, true);
                                }

                                // Links the job to its table row so response handling can find it.
                                objAuftrag.AuftragsID = lngAuftragsID;

                                // A builder's Kennung is kept only if it has exactly five
                                // characters; otherwise the row's code is used, e.g. an empty
                                // Kennung from the BAZ builder becomes "DKBAZ" for a DKBAZ row.
                                if (string.IsNullOrEmpty(objAuftrag.Kennung) || !(objAuftrag.Kennung.Length == 5))
                                {
                                    objAuftrag.Kennung = strKennung;
                                }

                                dlg.Auftraege.Add(objAuftrag);

                                // Called right after the job is added, so any receipt job directly
                                // follows the job it belongs to.
                                AddQuittungOptional(strKennung, dlg, lngKontoID);
                            }
                            else
                            {
                                // Yes continues with the next row. No returns false, so Send does
                                // not call dlg.Send, even though earlier jobs are already in
                                // dlg.Auftraege.
                                MessageBoxResult eOut = System.Windows.MessageBox.Show("Bei der Vorbereitung des Sendens eines Auftrags ist ein Fehler aufgetreten. Dieser Auftrag wird nicht versendet:" + strKennung
                                    + Environment.NewLine + Environment.NewLine + "Möchten Sie die übrigen Aufträge ggf. trotzdem versenden?", "Send.FillAuftraege", MessageBoxButton.YesNo, MessageBoxImage.Warning);

                                if (eOut == MessageBoxResult.No)
                                {
                                    return false;
                                }
                            }
                        }
                    }

                    rstAuftraege.MoveNext();
                }


                // Runs after the loop, when the sets show which accounts already have jobs and
                // which already have balance or turnover jobs.
                AutoAbruf(KontenDabei, SaldoAuftr, UmsAuftr, dlg);
                rstAuftraege.Close();
                return bErrorAtAll;
            }
            catch (Exception ex)
            {
                // Any exception while building jobs cancels the whole send, because false makes
                // Send skip dlg.Send.
                BralaLia.MsgBox("Bei der Vorbereitung des Sendens eines Auftrags ist untenstehender Fehler aufgetreten. Der Sendevorgang wird abgebrochen."
                    + Environment.NewLine + ex.Message, "Send.FillRequests");

                Log.Add("FillRequest: Exception: \n" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// For HKEKA and HKEKP jobs, reads the QuittungBenötigt value from the bank parameter
        /// segment HIEKAS or HIEKPS. Only the value "J" adds an extra HKQTG job; every other code
        /// returns without any change.
        /// </summary>
        private static void AddQuittungOptional(string kennung, MibelixDialogBase dlg, int KontoID)
        {
            // + 28.03.2013 - 5.6 +++

            if (kennung == "HKEKA" || kennung == "HKEKP")
            {
                string strParameter;

                if (kennung == "HKEKA")
                {
                    strParameter = dlg.Bpd.GetValue("HIEKAS", Elements.AbruftKontoinformationenParameter, SubElements.QuittungBenötigt);
                }
                else
                {
                    strParameter = dlg.Bpd.GetValue("HIEKPS", Elements.AbruftKontoinformationenParameter, SubElements.QuittungBenötigt);
                }

                Log.Add("AddQuittungOptional QuittungBenötigt = " + strParameter);

                if (strParameter == "J")
                {
                    MibelixHbciAuftrag objAuftrag = new MibelixHbciAuftrag();
                    objAuftrag.Kennung = "HKQTG";
                    // The negated account ID is the same convention AutoAbruf uses for jobs that
                    // do not come from a table row.
                    objAuftrag.AuftragsID = -KontoID;
                    dlg.Auftraege.Add(objAuftrag);

                    Log.Add("HKQTG Quittung hinzugefügt");
                }
            }
            // - 28.03.2013 - 5.6 ---
        }

        /// <summary>
        /// Prompts are shown only when the mode is not PinTan2Step. A chip card always gets a
        /// prompt, naming the reader if one is set. A security file gets a prompt only when the PIN
        /// is not empty and the file lies on a removable drive.
        /// </summary>
        public static void InsertMedium(MibelixZugang zugang)
        {
            if (zugang.Modus != HbSecModus.PinTan2Step)
            {
                if (zugang.Medium == HbMedium.Chipkarte)
                {
                    Log.Add("InsertMedium: Chipkarte");

                    Log.Add("InsertMedium: Show");

                    // With no reader configured, the message omits the reader name.
                    if (string.IsNullOrEmpty(zugang.Kartenleser))
                    {
                        BralaLia.MsgBox("Bitte stecken Sie Ihre Chipkarte für " + zugang.BankName + " ins Lesegerät.",
                            "Chipkarte", MessageBoxButton.OK, BralaLia.mibelixFlags.UserAction | BralaLia.mibelixFlags.ImportantMessage
                            | BralaLia.mibelixFlags.DoNotSendToHbLog | BralaLia.mibelixFlags.WriteOnlyToLog);
                    }
                    else
                    {
                        BralaLia.MsgBox("Bitte stecken Sie Ihre Chipkarte für " + zugang.BankName + " in den Kartenleser " + zugang.Kartenleser + ".",
                            "Chipkarte", MessageBoxButton.OK, BralaLia.mibelixFlags.UserAction | BralaLia.mibelixFlags.ImportantMessage
                        | BralaLia.mibelixFlags.DoNotSendToHbLog | BralaLia.mibelixFlags.WriteOnlyToLog);
                    }
                }
                else if (zugang.PIN != "")
                {
                    // For a path starting with two backslashes, no drive type is checked and no
                    // prompt is shown.
                    if (zugang.Sicherheitsdatei.StartsWith("\\\\"))
                    {
                        Log.Add("InsertMedium: UNC-Pfad");
                    }
                    else
                    {
                        try
                        {

                            // The drive is taken from the root of the file's path, e.g. a file
                            // under E:\ is checked through drive E:\.
                            DriveInfo diInfo = new DriveInfo(Directory.GetDirectoryRoot(zugang.Sicherheitsdatei));
                            if (diInfo.DriveType == DriveType.Removable)
                            {
                                Log.Add("InsertMedium: Show");
                                BralaLia.MsgBox("Bitte legen Sie den Datenträger mit Ihrer Sicherheitsdatei " + zugang.Sicherheitsdatei + " für " + zugang.BankName + " ein.",
                                    "Sicherheitsdatei", MessageBoxButton.OK, BralaLia.mibelixFlags.UserAction | BralaLia.mibelixFlags.ImportantMessage
                                | BralaLia.mibelixFlags.DoNotSendToHbLog | BralaLia.mibelixFlags.WriteOnlyToLog);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A bad path or drive only writes a log line; the send goes on without
                            // a prompt.
                            Log.Add("InsertMedium: " + ex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called after connection or access errors. It looks up the bank's current server data by
        /// mode and bank code, and returns true only when the user accepted new data that was then
        /// stored. Every other outcome returns false, with a message in all cases except an empty
        /// URL from the lookup.
        /// </summary>
        private static bool CheckNewUrl(clsBank Bank, MibelixDialogBase dlg)
        {
            // + 04.01.2017 - 6.3 +++

            string strURL;
            string strVersion;
            // Shared opening text for all three messages below.
            string strMeldung = "Es konnte keine Verbindung zum HBCI/FinTS-Server unter der URL" + Environment.NewLine + Bank.URL + Environment.NewLine + "hergestellt werden." + Environment.NewLine + Environment.NewLine;

            if (Global.SucheHbciBlz(Bank.Modus, Bank.BLZ, out strURL, out strVersion))
            {
                if (string.IsNullOrEmpty(strURL))
                {
                    // The lookup found an entry without a URL; the method returns false without
                    // telling the user.
                    return false;
                }

                // Dots are removed before conversion, so "3.0" becomes "30" and can be compared
                // with Bank.HBCIVersion.
                int lngHBCIVersion = MibelixProcs.StringToInt(strVersion.Replace(".", ""));

                // Die URL hat sich nicht geändert und BB-Fehler und wir ermöglichen 3K -> Info an Nutzer
                if (strURL == Bank.URL && lngHBCIVersion <= Bank.HBCIVersion)
                {
                    MessageBox.Show(strMeldung + "Ihre Zugangs-Daten sind aktuell. Bitte prüfen Sie Ihre Internet-Verbindung und die Einstellungen in Ihrer Firewall."
                    + " Eventuell gibt es auch temporäre Probleme bei Ihrem Institut. Bitte versuchen Sie es später wieder.", "MIBELIX-BanCo",
                    MessageBoxButton.OK, MessageBoxImage.Hand);

                    // Only code 19999 is remapped here; any other code stays as it is.
                    if (Global.LastErrorCode == 19999)
                    {
                        Global.LastErrorCode = 19997;
                    }
                }
                else
                {                                        
                    string strZusatz = "";

                    // The version line is added only when it differs, so a change of URL alone
                    // shows just the URL.
                    if(lngHBCIVersion != Bank.HBCIVersion)
                    {
                        strZusatz = "HBCI-Version = " + strVersion + Environment.NewLine;
                    }

                    // The default button is No, so pressing Enter keeps the old data.
                    if (MessageBox.Show(strMeldung + "Es wurden neue Zugangs-Daten für Ihr Institut gefunden:" + Environment.NewLine + "URL = " + strURL
                        + Environment.NewLine + strZusatz + Environment.NewLine + "Möchten Sie diese übernehmen?", "Neue Zugangsdaten für " + Bank.BankName
                        , MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        clsDb.DbWriteNewUrl(Bank, strURL, lngHBCIVersion, dlg);

                        // After storing, 19999 is remapped to 20912, the code that CheckErrors
                        // also handles as a server correction.
                        if (Global.LastErrorCode == 19999)
                        {
                            Global.LastErrorCode = 20912;
                        }

                        return true;
                    }
                }

            }

            else
            {
                MessageBox.Show(strMeldung + "Bitte prüfen Sie die URL, Ihre Internet-Verbindung und die Einstellungen in Ihrer Firewall."
                    + " Eventuell gibt es auch temporäre Probleme bei Ihrem Institut. Bitte versuchen Sie es später wieder.", "MIBELIX-BanCo",
                    MessageBoxButton.OK, MessageBoxImage.Hand);

                if (Global.LastErrorCode == 19999)
                {
                    Global.LastErrorCode = 19997;
                }
            }

            return false;
            // - 04.01.2017 - 6.3 ---
        }

        /// <summary>
        /// Compares the URL sent in the bank parameter data with the stored one and offers to store
        /// it. This only happens when the data belongs to this bank code. It returns true only when
        /// the user accepts.
        /// </summary>
        private static bool CheckNewBpdUrl(clsBank Bank, MibelixDialogBase dlg)
        {
            // + 04.01.2017 - 6.3 +++
            string strURLNeu;

            if (dlg.Bpd.BLZ == Bank.BLZ)
            {
                // PinTan access uses the PinTan URL from the parameters; other modes use the HBCI
                // address.
                if (Bank.Modus == HbSecModus.PinTan2Step)
                {
                    strURLNeu = dlg.Bpd.UrlPinTan.ToLower();
                    Log.Add("CheckNewBpdUrl: URL-PinTan in BPD = " + strURLNeu);

                    if (strURLNeu.StartsWith("https?:") && strURLNeu.Length > 9)
                    {
                        strURLNeu = strURLNeu.Substring(9);
                    }
                    else if (strURLNeu.StartsWith("https:") && strURLNeu.Length > 9)
                    {
                        strURLNeu = strURLNeu.Substring(8);
                    }

                    // These two steps align the trailing slash with the stored URL, so a
                    // difference in the slash alone does not trigger the prompt.
                    if (strURLNeu.EndsWith("/") && !Bank.URL.EndsWith("/"))
                    {
                        strURLNeu = strURLNeu.Substring(0, strURLNeu.Length - 1);
                    }

                    if (!strURLNeu.EndsWith("/") && Bank.URL.EndsWith("/"))
                    {
                        strURLNeu += "/";
                    }
                }

                else
                {
                    strURLNeu = dlg.Bpd.UrlHbci.ToLower();
                }
                
                // Empty values, values equal to the stored URL (ignoring case) and values starting
                // with "/" are ignored.
                if (!string.IsNullOrEmpty(strURLNeu) && strURLNeu != Bank.URL.ToLower() && !strURLNeu.StartsWith("/"))
                {
                    Log.Add("CheckNewBpdUrl: URL Zugang = " + Bank.URL.ToLower());
                    Log.Add("CheckNewBpdUrl: URL BPD    = " + strURLNeu);

                    if (MessageBox.Show("Das Institut hat eine neue URL für HBCI/FinTS übermittelt:" + Environment.NewLine + Environment.NewLine + "URL bisher = " + Bank.URL
                        + Environment.NewLine + "URL neu = " + strURLNeu + Environment.NewLine + Environment.NewLine + "Möchten Sie diese neue URL übernehmen?", Bank.BankName
                        , MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        // This overload is given no version, unlike the call in CheckNewUrl.
                        clsDb.DbWriteNewUrl(Bank, strURLNeu, dlg);
                        return true;
                    }
                }
            }

            return false;
            // - 04.01.2017 - 6.3 ---
        }

        #region Events

        /// <summary>
        /// The direct cast throws if the sender is another type; a null sender passes the cast and
        /// skips the log line.
        /// </summary>
        private static void Dlg_Finished(object dialog)
        {
            MibelixDialogBase mibelixDialogBase = (MibelixDialogBase)dialog;

            if (mibelixDialogBase != null)
            {
                Log.Add("Dialog_Finished");
            }
        }

        /// <summary>
        /// Refreshes the log display whenever the dialog asks for it.
        /// </summary>
        private static void Dlg_Refresh()
        {
            Log.Refresh();
        }

        /// <summary>
        /// Only the description reaches the status line; source is not used.
        /// </summary>
        private static void Dlg_SocketFehler(string source, string description)
        {
            Log.Status("Dialog_SocketFehler: " + description);
        }

        /// <summary>
        /// Dialog info text goes to the output log.
        /// </summary>
        private static void Dlg_ShowInfo(string sInfo)
        {
            Log.Out(sInfo);
        }

        /// <summary>
        /// Linear scan of the bank's account list; true as soon as the ID matches one entry.
        /// </summary>
        private static bool IsSendeKonto(int KontoID, clsBank Bank)
        {
            for (int Ind = 0; Ind < Bank.Konten.Count; Ind++)
            {
                if (KontoID == Bank.Konten[Ind].KontoID)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Decides after dlg.Send whether Send should evaluate the responses. It first handles the
        /// code in Global.LastErrorCode, then checks the dialog errors for the sync codes. It
        /// returns false when a new URL was stored or when the 9210 sync path ran.
        /// </summary>
        private static bool CheckErrors(clsBank bank, MibelixDialogBase dlg)
        {
            if (Global.LastErrorCode == 20912 || Global.LastErrorCode == 19999)
            {
                // 19999 - Es konnte keine Verbindung zum HBCI-Server hergestellt werden
                // 20912 - dialogInit (vom Banking-Server wurde mitgeteilt, dass der verwendete HBCI-Zugang falsch ist und im BPD eine Korrektur angegeben ist)

                if (CheckNewUrl(bank, dlg))
                {
                    return false;
                }

                // Reached when the user declined or the lookup found nothing; the URL from the
                // bank parameters is offered next.
                if (CheckNewBpdUrl(bank, dlg))
                {
                    return false;
                }
            }
            else if (Global.LastErrorCode == 9955) // HBCI/FinTS-Authentifizierungsvorgang gültig. Bitte Jobart und Tanmedium prüfen
            {
                // Checks the TAN medium name against the bank parameters and the access data.
                MibelixHbciAdmin.CheckTANMediumBez(bank, true, dlg.Bpd, dlg.Zugang);
            }
            else
            {
                // For all other codes the BPD URL is still offered, but its result is ignored and
                // evaluation goes on.
                CheckNewBpdUrl(bank, dlg);
            }

            // Checked after the URL handling, so a dialog can get both a URL prompt and a sync.
            if (dlg.Error.Contains(9391))
            {
                // 10.11.2015: Sync-Meldung beim ersten Start (bzw. nach Neuregistrierung)
                Log.Add("Fehler-Code 9390/9391 : Auto-Sync");
                // Runs the sync with a prompt first; whatever the outcome, true is returned so the
                // responses are still evaluated.
                AutoSync(bank, dlg, true);

                // 04.10.2015: nach Sync soll neu gesendet werden, da ansonsten Umsätze etc. nicht gesendet werden
                return true;
            }
            else if (dlg.Error.Contains(9210, "Kundensystem-ID ungültig.")) // Kundensystem-ID ungültig. Bitte synchronisieren!
            {
                Log.Add("Fehler-Meldung Kundensystem-ID");
                AutoSync(bank, dlg, true);
                // Unlike the 9391 case, the responses are not evaluated after this sync.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds automatic balance and turnover jobs when Global.SaldenAutom or Global.UmsAutom is
        /// set. Only accounts already in KontoDabei are considered, and accounts already in
        /// SaldoAuftr or UmsAuftr are skipped for that kind. The Abruf column of the account row
        /// must also allow it.
        /// </summary>
        private static void AutoAbruf(Dictionary<int, bool> KontoDabei,
            Dictionary<int, bool> SaldoAuftr, Dictionary<int, bool> UmsAuftr, MibelixDialogStandard dlg)
        {
            // AutoAbruf:
            // - für Konten die ohne Aufträge im dlg sind, den HKSAL und HKCAZ Umsatzauftrag aufrufen
            // - um die gesamte Online-Menge anzuzeigen, nicht bis lastSaldoDate sondern mit VonDatum="" !!! SAVE SASL CheckSalden

            Mibelix.Banco.Hbci.MibelixHbciAuftrag objAuftrag;

            if (Global.SaldenAutom || Global.UmsAutom)
            {
                for (int Ind = 0; Ind < Global.Konten.Count; Ind++)
                {
                    int KontoID = Global.Konten.Items[Ind].KontoID;

                    // Only accounts that got at least one job from the table in this run are
                    // considered.
                    if (KontoDabei.ContainsKey(KontoID))
                    {
                        KontoDaten oKonto = Global.Konten.Items[Ind];

                        // Four conditions must all hold: the account has no balance job yet, HKSAL
                        // is allowed for the account, the user has the Salden right, and the
                        // account row has bit 2 set in Abruf.
                        if (Global.SaldenAutom && !SaldoAuftr.ContainsKey(KontoID))
                        {
                            if (oKonto.GVErlaubt("HKSAL"))
                            {
                                if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Salden, KontoID))
                                {
                                    RecordSet rstKonten = new RecordSet();
                                    if (clsDb.SucheKontoByID(KontoID, rstKonten))
                                    {
                                        if ((rstKonten.GetLong("Abruf") & 2) == 2)
                                        {
                                            objAuftrag = clsFillAuftrag.MakeAuftrag(oKonto);
                                            // Negated account ID, so this job is not linked to any
                                            // Aufträge row.
                                            objAuftrag.AuftragsID = -KontoID;
                                            objAuftrag.Kennung = "HKSAL";
                                            dlg.Auftraege.Add(objAuftrag);
                                        }

                                        rstKonten.Close();
                                    }

                                }
                            }
                        }

                        if (Global.UmsAutom && !UmsAuftr.ContainsKey(KontoID))
                        {
                            // The turnover fetch checks the same Salden right as the balance
                            // fetch.
                            if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Salden, KontoID))
                            {
                                RecordSet rstKonten = new RecordSet();
                                if (clsDb.SucheKontoByID(KontoID, rstKonten))
                                {
                                    // Bit 1 of Abruf enables this turnover fetch, separate from
                                    // bit 2 used for balances.
                                    if ((rstKonten.GetLong("Abruf") & 1) == 1)
                                    {
                                        string VonDatum = "";
                                        // The start date comes from GetUmsAbfrageAbDatum for this
                                        // account, not from a table row.
                                        VonDatum = MibelixProcs.GetUmsAbfrageAbDatum(KontoID, "", Global.Db, Global.IsSqlServer);

                                        objAuftrag = clsFillAuftrag.MakeAuftrag(oKonto);
                                        objAuftrag.VonDatum = VonDatum;
                                        objAuftrag.AuftragsID = -KontoID;

                                        // HKCAZ is chosen first only when BankFlags bit 16 is
                                        // clear; otherwise HKKAZ is preferred. For example, with
                                        // bit 16 set and both allowed, the job becomes HKKAZ.
                                        if ((oKonto.BankFlags & 16) == 0 && oKonto.GVErlaubt("HKCAZ"))
                                        {
                                            Log.Add("Auto-Abruf CAMT für Konto " + oKonto.KontoNummer);
                                            objAuftrag.Kennung = "HKCAZ";
                                        }
                                        else if (oKonto.GVErlaubt("HKKAZ"))
                                        {
                                            objAuftrag.Kennung = "HKKAZ";
                                        }
                                        else if (oKonto.GVErlaubt("HKCAZ"))
                                        {
                                            objAuftrag.Kennung = "HKCAZ";
                                        }
                                        else
                                        {
                                            // Neither code is allowed: the prepared job is dropped
                                            // and the loop moves to the next account.
                                            continue;
                                        }

                                        dlg.Auftraege.Add(objAuftrag);
                                    }

                                    rstKonten.Close();
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Auto Synchronisation

        /// <summary>
        /// AutoSync
        /// </summary>
        public static bool AutoSync(clsBank bank, MibelixDialogBase dlgBase, bool showMessage)
        {
            // Runs a separate sync dialog with the same access data and security medium as the
            // failed dialog. It returns true only when the sync status is NOK_DlgEnd or higher; a
            // declined prompt, a failed Init, a lower status or an exception all give false.
            Log.Add("AutoSync");

            try
            {
                // With showMessage false the sync starts without asking; with true it runs only if
                // the user answers Yes.
                if (showMessage == false || (showMessage == true &&
                    MessageBox.Show("Ihr Institut hat gemeldet, dass eine Synchronisierung nötig ist." + Environment.NewLine + Environment.NewLine +
                    "Möchten Sie jetzt eine Synchronisierung durchführen?", "Synchronisierung?", MessageBoxButton.YesNo, MessageBoxImage.Question) ==
                    MessageBoxResult.Yes))
                {
                    // Only the info, socket-error and finished handlers are attached; TAN,
                    // progress and wait events are not wired for this dialog.
                    MibelixDialogSync dlg = new MibelixDialogSync(dlgBase.Zugang, dlgBase.SecMed);

                    dlg.ShowInfo += new MibelixDialogBase.ShowInfoEventHandler(Dlg_ShowInfo);
                    dlg.SocketFehler += new MibelixDialogBase.SocketFehlerEventHandler(Dlg_SocketFehler);
                    dlg.Finished += new MibelixDialogBase.FinishedEventHandler(Dlg_Finished);

                    if (dlg.Init())
                    {
                        dlg.Send();

                        Log.Add("AutoSync: Status = " + dlg.Status.ToString());

                        // Success depends on the enum order: every status at or above NOK_DlgEnd
                        // counts as a completed sync.
                        if (dlg.Status >= MibelixHbciStatus.NOK_DlgEnd)
                        {
                            Log.Add("AutoSync: Erfolgreich");
                            BralaLia.MsgBox("Die Synchronisierung war erfolgreich!");
                            // Parameter data is checked with the sync dialog, since that is where
                            // the new data arrived.
                            clsParams.CheckParamUpdate(dlg, bank, false);
                            return true;
                        }
                        else
                        {
                            Log.Out("Fehler bei Synchronisierung");
                        }
                    }
                    // Reached only when the sync did not succeed; the success path returns before
                    // the log is copied.
                    Log.HbciLogAdd(dlg.GetLog());
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged without a message to the user, and the caller gets false.
                Log.Add(ex.ToString());
                return false;
            }

            return false;
        }

        #endregion
    }
}
