/*
 * Decrypts a bank response for one job, then walks its segments once, in the order they were
 * received. Each segment is routed by its identifier into state shared through the dialog: bank
 * parameters (BPD), user parameters and accounts (UPD), access data, the job's status, messages
 * and answer segments, and the dialog's error collector. Status segments drive the job status
 * through the warning and error handlers. These handlers can end the dialog, set a resume point,
 * request an instant-payment status query or abort sending. After the loop, first-message checks
 * may show dialogs to the user. Changed BPD are then refreshed and saved, and changed UPD are
 * passed to the account check.
 */
using Mibelix.Banco.Crypt;
using Mibelix.Banco.Option;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MibelixKonto = Mibelix.Banco.Hbci.MibelixUPDKonto;

namespace Mibelix.Banco.Hbci
{
    /// <summary>
    /// Diese Klasse enthält die Verarbeitung der Response-Nachricht der Bank.
    /// </summary>
    internal class MibelixResponse
    {

        #region Functions

        #region ParseResponse
        /// <summary>
        ///  Auswertung der erhaltenen Response.
        /// </summary>
        /// <param name="message">erhaltene Response-Nachricht</param>
        public void ParseResponse(byte[] message, MibelixHbciAuftrag Auftr, MibelixDialogBase dlg)
        {
            // BPDchanged is set only by HIBPA and decides whether the BPD are refreshed and saved
            // after the loop. UPDChange is set only by HIUPD and gates the call to
            // Upd.CheckIfHKSPASend at the end.
            bool BPDchanged = false;
            bool UPDChange = false;
            // needIPStatus carries state from one segment to a later one. Each HIRMS resets it
            // through its out parameter, and warnings 3045/3047 on a non-status job set it. HIIPM
            // and HIIPZ read it afterwards, so it only has an effect when that HIRMS comes before
            // them in the segment list. A later HIRMS without those codes clears it again.
            bool needIPStatus = false;
            MibelixZugang Zugang = dlg.Zugang;
            MibelixSendData SendData = dlg.SendData;
            MibelixBPD Bpd = dlg.Bpd;
            MibelixUPD Upd = dlg.Upd;
            MibelixTANVerfahren TanVer = dlg.AktivesTANVerfahren;
            HbciError Error = dlg.Error;

            // Response-Nachricht entschlüsseln

            if (Zugang.Modus == HbSecModus.HBCI_PINTAN || dlg.SecMed == null)
            {
                // PIN/TAN access, or a dialog without a security medium, uses the PIN/TAN
                // decryption. Every other case goes through the security medium below.
                Auftr.AntwortNachricht = Globals.DecryptPinTan(message, Zugang);
            }
            else
            {
                try
                {
                    // The crypt object is built around the dialog's security medium, which
                    // performs the decryption.
                    Mibelix.Banco.Crypt.MibelixCrypt Crypt = new Mibelix.Banco.Crypt.MibelixCrypt(dlg.SecMed);
                    MibelixNachrichtBase nachricht = Crypt.Decrypt(message);
                    // A null result aborts sending with the chipcard error text and dumps the
                    // medium's log, but only while the chipcard log setting is off. With the
                    // setting on, nothing is logged here. In both cases the null result is stored
                    // and stops processing below.
                    if (nachricht == null && !BralaLia.SettAllUser.Setting.ChipcardLog)
                    {
                        dlg.DoAbortSend("Decypt: " + Mibelix.Banco.Chipcard.MibelixError.GetErrortext());
                        Log.AddNewLine();
                        Log.Add(dlg.SecMed.Log);
                        Log.AddNewLine();
                    }
                    // The result is stored even when it is null, so the null check that follows
                    // ends the evaluation.
                    Auftr.AntwortNachricht = nachricht;
                }
                catch (Exception e)
                {
                    // An exception is logged and swallowed. AntwortNachricht is not assigned on
                    // this path and keeps its previous value, so the null check below stops
                    // processing only if it was already null.
                    Log.Add("ParseResponse: Fehler bei der Entschlüsselung");
                    Log.Add("ParseResponse: " + e.ToString());
                }
            }

            // Without a decrypted message, without a segment list, or with zero segments, nothing
            // else runs: no status changes, no BPD save and no dialog-init check.
            if (Auftr.AntwortNachricht == null)
            {
                Log.Error("ParseResponse", "AntwortNachricht = null");
                return;
            }
            // The decrypted message is logged before any segment is evaluated.
            Log.Read("entschlüsselt", Auftr.AntwortNachricht.ToString());
            if (Auftr.AntwortNachricht.Segmente == null)
            {
                return;
            }
            if (Auftr.AntwortNachricht.Segmente.Count <= 0)
                return;

            // Achtung HNSHA kann unter einigen Umständen (z.B. Fehler) im Dialog 1 kommen
            bool ersteNachricht = SendData.NachrichtenNr == 1;
            // Only the dialog's first message (NachrichtenNr 1) passes the bank keys to the
            // security medium. Dialogs of the key-length type are excluded. The returned key
            // length is stored in Zugang.KeyLen.
            if (ersteNachricht)
            {
                if (dlg.SecMed != null && dlg.DialogTyp != MibelixDialogTyp.BankKeysLength)
                {
                    Log.AddWithDate("WriteBankKeys");
                    Zugang.KeyLen = dlg.SecMed.WriteBankKeys(Auftr.AntwortNachricht);
                    // The medium's log is written only when a nonzero key length came back and the
                    // chipcard log setting is off.
                    if (Zugang.KeyLen != 0 && !BralaLia.SettAllUser.Setting.ChipcardLog)
                    {
                        Log.Add("WriteBankKeys:");
                        Log.Add(dlg.SecMed.Log);
                        Log.AddNewLine();
                    }
                }
            }

            // Segments are handled in received order. This matters because HIUPA clears the UPD
            // before the following HIUPD segments add accounts, HIBPA clears the BPD before later
            // parameter segments are added, and HIRMS must precede HIIPM/HIIPZ for needIPStatus to
            // count.
            foreach (MibelixSegment SegResp in Auftr.AntwortNachricht.Segmente)
            {
                switch (SegResp.Kennung)
                {
                    // The header segment is used only on the first message. It supplies the dialog
                    // ID from data element group DE19 and adds the dialog-end job to the dialog.
                    case "HNHBK":
                        if (SendData.NachrichtenNr == 1)
                        {
                            SendData.DialogID = SegResp.GetValue(Elements.DatenelementGruppeDE19);
                            dlg.AddDlgEndAuftrag();
                        }
                        break;
                    // BPD
                    case "HIBPA":
                        // A new HIBPA replaces the stored BPD entirely. Clearing first means
                        // parameter segments later in the same message (default branch) land in
                        // the new set.
                        Bpd.Clear();
                        Bpd.AddSegment(SegResp);
                        Bpd.Changed = true;
                        BPDchanged = true;
                        break;
                    // globale Fehlerinformation zum Auftrag
                    case "HIRMG":
                        // HIRMG elements can end the dialog and set the job status; see
                        // WerteAusHIRMG.
                        WerteAusHIRMG(SegResp, Auftr, Error, SendData);
                        break;
                    // Status Informationen zum Auftrag
                    case "HIRMS":
                        {
                            // The error element is determined before the status is evaluated, so
                            // the error collector already points at the faulty input field when
                            // errors are added. Error.Zugang is set so the error object has the
                            // current access data.
                            MibelixStatusSegment StatusSeg = new MibelixStatusSegment(SegResp);
                            Error.Zugang = dlg.Zugang;
                            BestimmeFehlerElement(StatusSeg, Auftr, Error);
                            Auftr.StatusSegmente.Add(StatusSeg);
                            WerteAusHIRMS(StatusSeg, Auftr, Zugang, Error, dlg, out needIPStatus);
                        }
                        break;
                    // Konto Info der UPD
                    case "HISPA":
                        // HISPA only updates IBAN and BIC of accounts that are already in the UPD.
                        ParseResponseSPA(Auftr, SegResp, Upd);
                        break;
                    // UPD
                    case "HIUPA":
                        // HIUPA starts a new UPD: it clears the old data and takes the version
                        // into the access data. Zugang.UPDChanged and Upd.Changed mark the UPD as
                        // new.
                        Upd.Clear();
                        Upd.AddUPA(SegResp);
                        Zugang.UPDVersion = Upd.UPDVersion;
                        Zugang.UPDChanged = true;
                        Log.Info("Neue UPD empfangen. Version = " + Upd.UPDVersion.ToString());
                        Upd.Changed = true;
                        break;
                    // UPD
                    case "HIUPD":
                        // Each HIUPD adds one account to the current UPD. The flag enables the
                        // account check after the loop.
                        UPDChange = true;
                        Upd.AddUPD(SegResp);
                        break;
                    case "HISYN":
                        {
                            // HISYN delivers a new customer system ID. It is kept in the access
                            // data and persisted through HbciConfigFile under the bank code and
                            // user ID.
                            MibelixElement ele = SegResp.GetElement(Elements.SystemID);
                            Zugang.KundenSystemID = ele.ValueEscaped;
                            Log.Add("Neue KundenSystemID übermittelt: " + Zugang.KundenSystemID);
                            HbciConfigFile.SetKundensystemID(Zugang.BLZ, Zugang.Benutzerkennung, Zugang.KundenSystemID);
                        }
                        break;
                    case "HIKIM": // Kontoinformationen
                        // HIKIM segments are only collected in dlg.KIM and not evaluated here.
                        dlg.KIM.Add(SegResp);
                        break;
                    case "HITAN":
                        // HITAN evaluation is delegated to clsTAN together with the active TAN
                        // method and the dialog.
                        clsTAN.WerteAusHITAN(SegResp, Auftr, TanVer, dlg);
                        break;
                    case "HIWPO":
                        WerteAusHIWPO(SegResp, Auftr);
                        break;
                    case "HIEKA":
                    // Both statement segment types share one handler that promotes the job status
                    // and keeps the segment.
                    case "HIEKP":
                        WerteAusAuszug(SegResp, Auftr);
                        break;
                    // HIIPM passes sammler = true and HIIPZ passes false. Both use needIPStatus
                    // from an earlier HIRMS of this message.
                    case "HIIPM":
                        WerteAusIPAntwort(SegResp, Auftr, needIPStatus, dlg, true);
                        break;
                    case "HIIPZ":
                        WerteAusIPAntwort(SegResp, Auftr, needIPStatus, dlg, false);
                        break;
                    case "HIIPS":
                        WerteAusHIIPS(SegResp, Auftr);
                        break;
                    case "HIVOO":
                        WerteAusHIVOO(SegResp, Auftr);
                        break;
                    case "HIVPP":
                        WerteAusHIVPP(SegResp, Auftr, dlg);
                        break;
                    // Signature head, signature end and message end segments carry nothing
                    // evaluated here and are skipped.
                    case "HNSHA": // Signaturabschluss
                    case "HNSHK":
                    case "HNHBS": // Nur 2.12, kein Fehler in 2.12
                        break;
                    default:
                        // Because && binds tighter than ||, this reads as (six characters ending
                        // in S) or HIKOM or HISHV. Example: "HIKAZS" goes to the BPD, "HIKAZ"
                        // (five characters) becomes an answer segment, and any other length is
                        // dropped.
                        if (SegResp.Kennung.Length == 6 && SegResp.Kennung.EndsWith("S")
                            || SegResp.Kennung == "HIKOM" || SegResp.Kennung == "HISHV")
                        {
                            Bpd.AddSegment(SegResp);
                        }
                        else if (SegResp.Kennung.Length == 5)
                        {
                            Auftr.AntwortSegmente.Add(SegResp);
                        }
                        break;
                }
            }
            // The dialog-init check runs after all segments, so it sees every status segment and
            // error of the first message.
            if (ersteNachricht)
            {
                CheckDlgInitError(Auftr, dlg);
            }
            if (BPDchanged)
            {
                // The BPD are refreshed and saved under bank code and HBCI version only when an
                // HIBPA arrived in this message.
                Bpd.Refresh(true, true);
                Bpd.Save(Zugang.BLZ, Zugang.HbciVersion, Globals.PathAppData);
            }
            // The account check runs only when an HIUPD arrived, the UPD hold at least one
            // account, and the dialog is not anonymous.
            if (UPDChange && Upd.Konten.Count > 0
                && dlg.DialogTyp != MibelixDialogTyp.Anonym)
            {
                Upd.CheckIfHKSPASend(dlg);
            }
        }
        #endregion

        /// <summary>
        /// Sucht in der Bankmeldung das Fehlerelement und setzt darauf die Fehlerelement im dlg.Error
        /// </summary>
        /// <param name="StatusSeg"></param>
        /// <param name="auftrag"></param>
        private void BestimmeFehlerElement(MibelixStatusSegment StatusSeg, MibelixHbciAuftrag auftrag, HbciError error)
        {
            // Maps error elements of an HIRMS to the input field that caused them, by looking up
            // the sent segment they refer to. elem and subelem hold the parsed reference of the
            // last element seen. When several error elements match, the last one decides
            // error.ErrorElement.
            int elem = 0;
            int subelem = 0;
            // BezugsSegment is used directly as an index into the sent message's segments. It must
            // be greater than 0 and less than their count, otherwise nothing is set.
            if (StatusSeg.BezugsSegment > 0)
            {
                if (StatusSeg.BezugsSegment < auftrag.AuftragsNachricht.Segmente.Count)
                {
                    string kennung = auftrag.AuftragsNachricht.Segmente[StatusSeg.BezugsSegment].Kennung;
                    foreach (MibelixStatusElement el in StatusSeg.StatusElemente)
                    {
                        if (el.Status == MibelixHbciStatus.Error)
                        {
                            if (!string.IsNullOrEmpty(el.BezugsElement))
                            {
                                // A reference such as "11,3" gives elem 11 and subelem 3, while
                                // "4" gives elem 4 and subelem 0. int.Parse throws a
                                // FormatException on a non-numeric reference.
                                if (el.BezugsElement.Contains(','))
                                {
                                    var teile = el.BezugsElement.Split(',');
                                    elem = int.Parse(teile[0]);
                                    subelem = int.Parse(teile[1]);
                                }
                                else
                                {
                                    elem = int.Parse(el.BezugsElement);
                                    subelem = 0;
                                }
                                if (elem > 0)
                                {
                                    switch (kennung)
                                    {
                                        // For identification segments, element 2 maps to the bank
                                        // code, 3 to the user ID and 4 to the customer system ID.
                                        // Other elements leave ErrorElement unchanged.
                                        case "HKIDN":
                                            switch (elem)
                                            {
                                                case 2:
                                                    error.ErrorElement = HbElementTyp.BLZ;
                                                    break;
                                                case 3:
                                                    error.ErrorElement = HbElementTyp.Benutzerkennung;
                                                    break;
                                                case 4:
                                                    error.ErrorElement = HbElementTyp.KundenSystemID;
                                                    break;
                                            }
                                            break;
                                        // For the signature head, only element 11 counts:
                                        // subelement 1 means the bank code and subelement 3 the
                                        // TAN method.
                                        case "HNSHK":
                                            switch (elem)
                                            {
                                                case 11:
                                                    if (subelem == 1)
                                                        error.ErrorElement = HbElementTyp.BLZ;
                                                    else if (subelem == 3)
                                                        error.ErrorElement = HbElementTyp.TANVerfahren;
                                                    break;
                                            }
                                            break;
                                        case "HNSHA":
                                            {
                                                // For the signature end, only element 4, subelement
                                                // 1 is mapped, and it marks the PIN as wrong.
                                                bool fehler = (elem == 4 && subelem == 1);
                                                if (fehler)
                                                {
                                                    error.ErrorElement = HbElementTyp.PIN;
                                                }
                                            }
                                            break;
                                    }
                                }
                                else
                                {
                                    // When the reference parses to 0 or less, the bank's text is
                                    // searched for an invalid customer system ID instead.
                                    if (el.Text.Contains("Kundensystem-ID ungültig"))
                                    {
                                        error.ErrorElement = HbElementTyp.KundenSystemID;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        #region WerteAusHIRMG
        /// <summary>
        /// Auswertung der globlen Meldung im HIRMG Segment der Antwort.
        /// </summary>
        /// <param name="seg">HIRMG-Segment der Response</param>
        private void WerteAusHIRMG(MibelixSegment seg, MibelixHbciAuftrag Auftr, HbciError Error, MibelixSendData SendData)
        {

            // The status segment is added to the job so that CheckDlgInitError sees it later.
            // Unlike HIRMS, every element becomes a job message, relevant or not.
            MibelixStatusSegment StatusSeg = new MibelixStatusSegment(seg);

            Auftr.StatusSegmente.Add(StatusSeg);
            Log.Add("Empfangene Nachricht auswerten");
            foreach (MibelixStatusElement el in StatusSeg.StatusElemente)
            {
                Auftr.Meldungen.Add(el.IntCode, el.Text, seg.Kennung, el.Params);
                Log.ValueNachricht("", "HIRMG:" + el.Code + ":" + el.Text + ":" + el.Params);
                // Branches are checked in order, so the specific codes win over the general >=
                // 9000 case. Example: 9941 adds "TAN falsch" and ends the dialog, but leaves the
                // job status unchanged. 9942 and 3916 likewise only record the bank text, without
                // a duplicate check, and end the dialog.
                if (el.IntCode == 9800)
                {
                    SendData.DialogEnde = true;
                    Auftr.Status = MibelixHbciStatus.Error;
                }
                else if (el.IntCode == 100)
                {
                    SendData.DialogEnde = true;
                }
                else if (el.IntCode == 10 && Auftr.Typ == MibelixAuftragsTyp.Anonym)
                {
                    Auftr.Status = MibelixHbciStatus.Success;
                }
                else if (el.IntCode == 9941)
                {
                    Error.AddError("TAN falsch", el.IntCode);
                    SendData.DialogEnde = true;
                }
                else if (el.IntCode == 9942)
                {
                    Error.AddError(el.Text, el.IntCode);
                    SendData.DialogEnde = true;
                }
                else if (el.IntCode == 3916)
                {
                    Error.AddError(el.Text, el.IntCode);
                    SendData.DialogEnde = true;
                }
                else if (el.IntCode >= 9000)
                {
                    Auftr.Status = MibelixHbciStatus.Error;
                    if (!Error.Contains(el.IntCode, el.Text))
                    {
                        Error.AddError(el.Text, el.IntCode);
                    }
                }
                // 3938 is checked outside the chain, so it always marks the job as failed and
                // records the error once.
                if (el.IntCode == 3938)
                {
                    Auftr.Status = MibelixHbciStatus.Error;
                    if (!Error.Contains(el.IntCode, el.Text))
                    {
                        Error.AddError(el.Text, el.IntCode);
                    }
                }
            }
        }
        #endregion
        #region WerteAusHIRMS
        /// <summary>
        /// Auswertung der Meldungen im HIRMS Segment der Antwort.
        /// </summary>
        /// <param name="seg">HIRMS-Segment der Response.</param>
        public void WerteAusHIRMS(MibelixStatusSegment seg, MibelixHbciAuftrag auftr, MibelixZugang Zugang, HbciError Error, MibelixDialogBase dlg, out bool needIPStatus)
        {
            // The out value always starts as false for each HIRMS. Only 3045/3047 on a non-status
            // job can set it.
            needIPStatus = false;
            foreach (MibelixStatusElement el in seg.StatusElemente)
            {
                if (string.IsNullOrEmpty(el.Params))
                {
                    Log.Info(el.Text + " (" + el.Code + ")");
                }
                else
                {
                    Log.Info(el.Text + ": " + el.Params + " (" + el.Code + ")");
                }
                Log.ValueNachricht("", "HIRMS:" + el.Code + ":" + el.Text + ":" + el.Params);
                // Only elements flagged relevant are kept as job messages, while every element is
                // logged.
                if (el.IsRelevant)
                {
                    auftr.Meldungen.Add(el.IntCode, el.Text, seg.Kennung, el.Params);
                }
                // A success element promotes the job to Success unless its code is 30 or 25 or the
                // job is a status query. A Warning or Error set earlier is never overwritten.
                // Example: status Unsent plus code 20 gives Success, but status Warning plus code
                // 20 stays Warning.
                if (el.Status == MibelixHbciStatus.Success
                    && el.IntCode != 30 && el.IntCode != 25
                    && auftr.Typ != MibelixAuftragsTyp.IPStatus)
                {
                    if (auftr.Status != MibelixHbciStatus.Warning
                        && auftr.Status != MibelixHbciStatus.Error)
                    {
                        Log.Add("Auftrags-Status auf Success setzen wegen " + el.Code
                            + " Auftrags-Typ = " + auftr.Typ.ToString());
                        auftr.Status = MibelixHbciStatus.Success;
                    }
                }
                else if (el.Status == MibelixHbciStatus.Warning)
                {
                    WerteAusWarnung(el, auftr, Zugang, Error, seg, ref needIPStatus);
                }
                else if (el.Status == MibelixHbciStatus.Error)
                {
                    WerteAusFehler(el, auftr, Zugang, Error, dlg);
                }
                // When the job has failed and has an attached instant-payment job, that job takes
                // over the status and gets the element's message at the front. Codes 3045/3047 are
                // excluded. Because this tests the job status, every later element of the segment
                // is also prepended once the job is in Error.
                if (auftr.ipAuftrag != null && auftr.Status == MibelixHbciStatus.Error
                    // wenn IP-Status -> bereits eingereicht
                    && el.IntCode != 3045 && el.IntCode != 3047)
                {
                    Log.Add("  Setze IP-Auftragsstatus: " + auftr.Status.ToString());
                    auftr.ipAuftrag.Status = auftr.Status;
                    auftr.ipAuftrag.Meldungen.AddFirst(el.IntCode, el.Text, seg.Kennung, el.Params);
                }
            }
        }

        /// <summary>
        /// Behandlung der Warnungen
        /// </summary>
        /// <param name="el"></param>
        /// <param name="auftr"></param>
        /// <param name="Zugang"></param>
        /// <param name="Error"></param>
        /// <param name="seg"></param>
        /// <param name="needIPStatus"></param>
        public void WerteAusWarnung(MibelixStatusElement el, MibelixHbciAuftrag auftr,
            MibelixZugang Zugang, HbciError Error, MibelixStatusSegment seg, ref bool needIPStatus)
        {
            // Each warning code has its own handling. Unknown codes fall through to the generic
            // warning status.
            switch (el.IntCode)
            {
                // 3040 with a parameter stores it as the resume point and sets DoAufsetzPunkt on
                // the job. Without a parameter the warning has no effect.
                case 3040:
                    if (!string.IsNullOrEmpty(el.Params))
                    {
                        Log.Add("Code 3040 Parameter Aufsetzpunkt: " + el.Params);
                        auftr.DoAufsetzPunkt = true;
                        auftr.AufsetzPunkt = el.Params;
                    }
                    break;
                // For a status-query job, each 3045/3047 increments the counter. Counts 1 to 9 set
                // the job back to Unsent. The tenth sets Error and rewrites the element to 9999
                // with a fixed text, which also lets the IP propagation in WerteAusHIRMS run for
                // it. For any other job, a status query is requested instead.
                case 3045:
                case 3047:
                    // Status abfragen
                    Log.Add(el.Code + " - SEPA-Status-Abfrage");
                    if (auftr.Typ == MibelixAuftragsTyp.IPStatus)
                    {
                        auftr.IPStatusCount++;
                        Log.Add("  IP-Status-Count " + auftr.IPStatusCount.ToString());
                        if (auftr.IPStatusCount < 10)
                        {
                            auftr.Status = MibelixHbciStatus.Unsent;
                        }
                        else
                        {
                            auftr.Status = MibelixHbciStatus.Error;
                            el.IntCode = 9999;
                            el.Text = "Status der Echtzeitüberweisung unklar. Bitte prüfen Sie Ihre Umsätze!";
                            auftr.Meldungen.Add(el.IntCode, el.Text, "HIRMS", "");
                            Log.Info(el.Text);
                        }
                    }
                    else
                        needIPStatus = true;
                    break;
                case 3091:
                    {
                        // 3091 VOP nicht nötig.
                        Log.Info("Code 3091 - VOP nicht nötig. " + auftr.VopStatus.ToString());
                        // NotNeeded makes a later HIVPP in the same or a following response return
                        // immediately.
                        auftr.VopStatus = MibelixHbciAuftrag.eVopStatus.NotNeeded;
                    }
                    break;
                case 3920:
                    {
                        // The TAN method is taken from the first three characters of the parameter
                        // only when none is set yet and the parameter has at least three
                        // characters. The full parameter is always stored as the list of allowed
                        // methods.
                        if (string.IsNullOrEmpty(Zugang.TANVerfahren))
                        {
                            if (el.Params.Length > 2)
                            {
                                Zugang.TANVerfahren = MibelixProcs.Left(el.Params, 3);
                            }
                        }
                        Zugang.TanVerfErlaubt = el.Params;
                        // The job is lowered to Warning only when 3920 is the sole element of its
                        // segment.
                        if (seg.StatusElemente.Count == 1) // Nur dieser Code im Segment
                        {
                            // zu komisch, unterschiedliche Verhalten wann diese Meldung kommt führt 
                            // in manchen Banken zu Problemen. Jetzt nur noch als Warnung.
                            auftr.Status = MibelixHbciStatus.Warning;
                            Log.Add("Nur dieses Status-Segment: Status = Warning");
                        }
                    }
                    break;
                // 3938 arriving as a warning is treated like an error, the same way it is in
                // HIRMG.
                case 3938:
                    {
                        auftr.Status = MibelixHbciStatus.Error;
                        if (!Error.Contains(el.IntCode, el.Text))
                        {
                            Error.AddError(el.Text, el.IntCode);
                        }
                    }
                    break;
                case 3955:
                    {
                        Log.Add("3955 - Decoupled Freigabe über anderen Kanal");
                        // These codes reset the static decoupled flag of clsTAN. 3955 always
                        // resets it, while 3956 resets it only while clsTAN.DecoupledStatus is
                        // set.
                        clsTAN.DecoupledFinished = false;
                    }
                    break;
                case 3956:
                    {
                        Log.Add("3956 - Decoupled Freigabe noch ausstehend");
                        if (clsTAN.DecoupledStatus)
                        {
                            clsTAN.DecoupledFinished = false;
                        }
                    }
                    break;
                default:
                    // A relevant warning without specific handling sets Warning, unless the job
                    // already is Success or Error. The first of these states to be reached
                    // therefore stays.
                    if (el.IsRelevant)
                    {
                        if (auftr.Status != MibelixHbciStatus.Success
                            && auftr.Status != MibelixHbciStatus.Error)
                        {
                            auftr.Status = MibelixHbciStatus.Warning;
                            Log.Add("Auftrags-Status auf Warnung setzen wegen " + el.Code
                                + " Auftrags-Typ = " + auftr.Typ.ToString());
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Behandlung der Fehler
        /// </summary>
        /// <param name="el"></param>
        /// <param name="auftr"></param>
        /// <param name="Zugang"></param>
        /// <param name="Error"></param>
        /// <param name="dlg"></param>
        public void WerteAusFehler(MibelixStatusElement el, MibelixHbciAuftrag auftr,
            MibelixZugang Zugang, HbciError Error, MibelixDialogBase dlg)
        {
            // Gerätebezeichnung unbekannt --> weitere Versuche vermeiden!
            if (el.IntCode == 9955)
            {
                // A 9955 without the device text is only logged, with no status change and no
                // error entry.
                Log.Add("9955 erkannt ");
                if (el.Text.Contains("Gerätebezeichnung"))
                {
                    // The error is recorded and a modal message box asks the user to fetch the TAN
                    // medium name again. The job status is not changed here.
                    Error.AddError("Gerätebezeichnung unbekannt", 9955);
                    Log.Add("9955 - Gerätebezeichnung erkannt");
                    MessageBox.Show("Ihre TAN-Medium-Bezeichnung ist nicht mehr aktuell." + Environment.NewLine
                        + "Vermutlich haben Sie diese über die Homepage geändert." + Environment.NewLine
                        + "Bitte wechseln Sie in die Kontenverwaltung und rufen Sie dort die TAN-Medium-Bezeichnung neu ab. ('Verwalten > Konten > Konten verwalten')", "TAN-Medium-Bezeichnung");
                }
            }
            // Anmeldung fehlgeschlagen -> Anmeldekennung oder PIN falsch
            else if (el.IntCode == 9040 && el.Text.Contains("Anmeldung fehlgeschlagen"))
            {
                Log.Add("9040 erkannt ");
                // A failed login is put first in the error list. The job status is not set to
                // Error on this path.
                Error.AddFirstError(el.Text + " - Anmeldekennung oder PIN falsch", el.IntCode);
                // Only during dialog initialisation is sending aborted. For other jobs the error
                // is just recorded.
                if (auftr.Kennung == "HKIDN") // Dialoginitialisierung
                {
                    // mit dieser Meldung ist es sinnlos einen Dialog aufzubauen
                    // --> Abbruch
                    Log.Add("Dialog abbrechen");
                    dlg.DoAbortSend(el.Text);
                }
            }
            else
            {
                // Every other error, including 9040 without the login text, fails the job. It also
                // cancels payee verification, drops a pending resume point and records the error
                // once.
                auftr.Status = MibelixHbciStatus.Error;
                Log.Add("Auftrags-Status auf Fehler setzen wegen " + el.Code
                    + " Auftrags-Typ = " + auftr.Typ.ToString());
                auftr.VopStatus = MibelixHbciAuftrag.eVopStatus.Cancel;
                auftr.DoAufsetzPunkt = false;
                if (!Error.Contains(el.IntCode, el.Text))
                {
                    Error.AddError(el.Text, el.IntCode);
                }
                if (auftr.Typ == MibelixAuftragsTyp.IPStatus)
                {
                    // Status-query jobs additionally show a modal warning, because the outcome of
                    // the instant payment is then unknown.
                    MessageBox.Show("Bei der Prüfung des Status der Echtzeitüberweisung trat ein Fehler auf. Der Status ist deshalb unklar. Bitte prüfen Sie, ob die Echtzeitüberweisung ausgeführt wurde.",
                        "Echtzeitüberweisung", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }
        #endregion

        #region ParseResponseSPA
        /// <summary>
        /// Auswertung auf die Anfrage nach Kontoinformationen (Kontonummer/IBAN)
        /// </summary>
        /// <param name="Auftr">Auftragsdaten der Anfrage</param>
        /// <param name="seg">Antwortsegment</param>
        /// <param name="upd">User-Parameter des Benutzers</param>
        private void ParseResponseSPA(MibelixHbciAuftrag Auftr, MibelixSegment seg, MibelixUPD upd)
        {
            // Each international account connection in the segment is matched against the UPD
            // accounts.
            List<MibelixElement> spaElElements = seg.ElementeFrom(Elements.KontoverbindungInternational);

            foreach (MibelixElement accountElement in spaElElements)
            {
                string iban = accountElement.GetSubElementValue(SubElements.IBAN, 0);
                string bic = accountElement.GetSubElementValue(SubElements.BIC, 0);
                string account = accountElement.GetSubElementValue(SubElements.Kontonummer, 0);
                string subaccount = accountElement.GetSubElementValue(SubElements.Unterkontomerkmal, 0);
                Log.Add("IBAN: " + iban);
                Log.Add("BIC: " + bic);
                foreach (MibelixKonto k in upd.Konten)
                {
                    // ACHTUNG bei MT940 werden maximal 27 Stellen übermittelt und bei der IBAN vorangestellte '0'
                    // abgeschnitten. Deshalb wird auch die Kontonummer mit abgeglichen.
                    if (k.Nummer == account && k.Unterkonto == subaccount)
                    {
                        k.IBAN = iban;
                        k.BIC = bic;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs after the first message and turns known init failures into message boxes. It walks
        /// all status segments collected for the job, both HIRMG and HIRMS.
        /// </summary>
        private void CheckDlgInitError(MibelixHbciAuftrag Auftr, MibelixDialogBase dlg)
        {
            Log.AddWithDate("CheckDlgInitError");
            foreach (MibelixStatusSegment StatusSeg in Auftr.StatusSegmente)
            {
                foreach (MibelixStatusElement el in StatusSeg.StatusElemente)
                {
                    // 3916 reaches dlg.Error through the HIRMG branch, which records it.
                    if (dlg.Error.Contains(3916))
                    {
                        Log.Add("Code 3916 erkannt für " + dlg.Zugang.Benutzerkennung);
                        MessageBox.Show("Ihr Institut hat gemeldet, dass eine PIN-Änderung nötig ist." + Environment.NewLine
                        + Environment.NewLine
                        + "Bitte ändern Sie die PIN über die Homepage der" + Environment.NewLine
                        + dlg.Zugang.BankName,
                        "PIN-Änderung", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    // Only error elements from HIRMS are checked, and the text is compared in
                    // lower case.
                    if (el.Status == MibelixHbciStatus.Error)
                    {
                        if (StatusSeg.Kennung == "HIRMS")
                        {
                            if (el.Text.ToLower().Contains("anmeldung fehlgeschlagen"))
                            {
                                Log.Add("Anmeldung fehlgeschlagen erkannt für " + dlg.Zugang.Benutzerkennung);
                                MessageBox.Show("Ihr Instiutut meldet: " + Environment.NewLine
                                    + el.Text + Environment.NewLine
                                    + "Sie verwenden die Anmeldekennung" + Environment.NewLine
                                    + dlg.Zugang.Benutzerkennung + Environment.NewLine + Environment.NewLine
                                    + "Bitte prüfen Sie, ob diese korrekt ist und versuchen Sie sich mit dieser Kennung über die Homepage anzumelden.",
                                    dlg.Zugang.BankName, MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                    }
                }
            }
            // The cancel dialog appears only when the job failed and the dialog was marked as
            // ended. HIRMG 9800 is one case that sets both.
            if (Auftr.Status == MibelixHbciStatus.Error && dlg.SendData.DialogEnde)
            {
                dlg.Error.ShowDlgCancel();
            }
        }

        /// <summary>
        /// Verarbeitung des Auftrags-Segments für die WP-Order (Order für Wertpapierkäufe oder Verkäufe).
        /// </summary>
        /// <param name="seg">WP-Order-Segment-Antwort</param>
        /// <param name="auftr">Aktueller Auftrag</param>
        private void WerteAusHIWPO(MibelixSegment seg, MibelixHbciAuftrag auftr)
        {
            // With "J", a modal form is shown instead of keeping the segment as an answer. If the
            // user confirms, the bank's order ID is written into the job's own segment and
            // DoAufsetzPunkt is set. If the user declines, the segment is discarded.
            if (seg.GetValue(Elements.Nachbearbeitungspflicht) == "J")
            {
                Log.Info("WP-Order: erneutes Senden erforderlich");
                frmInfos frm = new frmInfos(seg, auftr);
                frm.ShowDialog();
                if (frm.Result)
                {
                    string orderId = seg.GetValue(Elements.AuftragsIdentifikationen);
                    Log.AddValue("AuftragsID", orderId);
                    auftr.AuftragsSegment.SetValue(Elements.AuftragsIdentifikationen, orderId);
                    auftr.DoAufsetzPunkt = true;
                }
            }
            else
            {
                // Without that flag, the segment is kept as an ordinary answer segment.
                auftr.AntwortSegmente.Add(seg);
            }
        }

        private void WerteAusAuszug(MibelixSegment seg, MibelixHbciAuftrag auftr)
        {
            // This relies on the ordering of MibelixHbciStatus. Any status below Warning becomes
            // Success when a statement arrives, while Warning and Error are kept.
            if (auftr.Status < MibelixHbciStatus.Warning)
            {
                Log.Add("WerteAusAuszug: Status von " + auftr.Status.ToString() + " auf Success geändert");
                auftr.Status = MibelixHbciStatus.Success;
            }
            // The statement segment is always kept, whatever the status.
            auftr.AntwortSegmente.Add(seg);
        }

        private void WerteAusIPAntwort(MibelixSegment seg, MibelixHbciAuftrag auftr, bool needIPStatus, MibelixDialogBase dlg, bool sammler)
        {
            // Stores the bank's order ID on the job. A status query is added only when an earlier
            // HIRMS of this message requested one. The sammler flag is passed through unchanged.
            auftr.AuftragsDaten.AuftragsId = seg.GetValue(Elements.AuftragsIdentifikationen);
            Log.Add("Auftrags-ID: " + auftr.AuftragsDaten.AuftragsId);
            if (needIPStatus)
            {
                GVs.AddIPStatusAbfrage(dlg, auftr, sammler);
            }
        }

        private void WerteAusHIIPS(MibelixSegment seg, MibelixHbciAuftrag auftr)
        {
            auftr.AuftragsDaten.AuftragsId = seg.GetValue(Elements.AuftragsIdentifikationen);
            Log.Add("WerteAusHIIPS: Auftrags-ID " + auftr.AuftragsDaten.AuftragsId);
            // The SEPA status is logged with its text both to the info log and to the dated log.
            int sepaStatus = seg.GetIntValue(Elements.ZahlungsDienstleisterSEPA);
            Log.Info(" SEPA-Status: " + sepaStatus.ToString() + " " + GetSepaStatus(sepaStatus));
            Log.AddWithDate(" SEPA-Status: " + sepaStatus.ToString() + " " + GetSepaStatus(sepaStatus));
            // The attached instant-payment job is updated only when it exists and the status is
            // positive. Example: 7 gives Success, 3 or 4 give Warning without a message, and 1, 2,
            // 6, 8, 9 or any other positive value give Error with the status text placed first.
            if (auftr.ipAuftrag != null && sepaStatus > 0)
            {
                if (sepaStatus == 7)
                {
                    auftr.ipAuftrag.Status = MibelixHbciStatus.Success;
                    auftr.ipAuftrag.Meldungen.AddFirst(sepaStatus, GetSepaStatus(sepaStatus), "HIRMS", "");
                }
                else if (sepaStatus == 3 || sepaStatus == 4)
                {
                    auftr.ipAuftrag.Status = MibelixHbciStatus.Warning;
                }
                else
                {
                    auftr.ipAuftrag.Status = MibelixHbciStatus.Error;
                    auftr.ipAuftrag.Meldungen.AddFirst(sepaStatus, GetSepaStatus(sepaStatus), "HIRMS", "");
                }
            }
        }

        private string GetSepaStatus(int status)
        {
            // Returns the display text for a SEPA status. Values without a case, such as 5, yield
            // "unbekannt".
            switch (status)
            {
                case 1: return "In Terminierung";
                case 2: return "Abgelehnt von erster Inkassostelle";
                case 3: return "In Bearbeitung";
                case 4: return "Creditoren-seitig verarbeitet, Buchung veranlasst";
                case 6: return "Auftrag fehlgeschlagen";
                case 7: return "Auftrag ausgeführt; Geld für den Zahlungsempfänger verfügbar";
                case 8: return "Abgelehnt durch Zahlungsdienstleister des Zahlers";
                case 9: return "Abgelehnt durch Zahlungsdienstleister des Zahlungsempfängers";
                default: return "unbekannt";
            }
        }

        /// <summary>
        /// Verarbeitung des Auftrags-Segments für die Anfrage des VOPResultats.
        /// </summary>
        /// <param name="seg">VOPResultat-Segment-Antwort</param>
        /// <param name="auftr">Aktueller Auftrag</param>
        private void WerteAusHIVPP(MibelixSegment seg, MibelixHbciAuftrag auftr, MibelixDialogBase dlg)
        {
            // A prior 3091 in the same or an earlier response has already set NotNeeded, so the
            // segment is ignored. The payment status object is created on first use and shared
            // with HIVOO.
            Log.Add("WerteAusHIVPP Status " + auftr.VopStatus.ToString());
            if (auftr.VopStatus == MibelixHbciAuftrag.eVopStatus.NotNeeded)
                return;
            if (auftr.PaymentStatus == null)
            {
                auftr.PaymentStatus = new MibelixPaymentStatus();
            }
            MibelixPaymentStatus vop = auftr.PaymentStatus;
            string id = seg.GetValue(Elements.VOPId);
            Log.Add("HIVPP: VOP ID = " + id);
            vop.VOPID = id;
            // The ID decides between three paths: "notprovided" requires confirmation without
            // result details, an empty ID leads to a wait and a new poll, and any other value
            // carries the verification result.
            if (id == "notprovided")
            {
                auftr.VopStatus = MibelixHbciAuftrag.eVopStatus.MustConfirm;
            }
            else if (id == "")
            {
                Log.Add("VOP-ID leer, Anfrage nochmal senden");
                // The job is first set to Cancel and switches to Polling only if the wait
                // completes. The polling ID is kept for the next request.
                auftr.DoAufsetzPunkt = false;
                auftr.VopStatus = MibelixHbciAuftrag.eVopStatus.Cancel;
                auftr.VopPollingID = seg.GetValue(Elements.PollingId);
                Log.Add("VopPollingID = " + auftr.VopPollingID);
                int wait = seg.GetIntValue(Elements.EmpfohlenerWartezeitBei_notcovered);
                Log.Add("Wartezeit " + wait.ToString());
                // The recommended wait is clamped. Example: 45 becomes 20, 0 becomes 3 and 7 stays
                // 7.
                if (wait > 20)
                    wait = 20;
                if (wait < 1)
                    wait = 3;
                if (WaitAndShowProgress(wait, dlg))
                {
                    auftr.VopStatus = MibelixHbciAuftrag.eVopStatus.Polling;
                }
                Log.Add("VopStatus " + auftr.VopStatus.ToString());
            }
            else
            {
                // The explanatory text, the recommended wait and the job ID are kept for the
                // confirmation step.
                vop.Aufklaerungstext = seg.GetValue(Elements.Klartext);
                vop.Wartezeit = seg.GetIntValue(Elements.EmpfohlenerWartezeitBei_notcovered);
                Log.Add("HIVPP: Text = " + vop.Aufklaerungstext);
                vop.AuftragID = auftr.AuftragsID;
                Log.Add("HIVPP: AuftragID = " + vop.AuftragID.ToString());
                string ctryValSEPADaten = seg.GetValue(Elements.CtryValSEPADaten);
                // Without pain data a single result entry is built from the segment. Amount,
                // payee, purpose, count and control sum are taken from the job itself.
                if (string.IsNullOrEmpty(ctryValSEPADaten))
                {
                    Log.Add("HIVPP: pain = leer");
                    MibelixPSRAuftrag p = vop.Add;
                    p.Auftrag.GegenKonto.IBAN = seg.GetValue(Elements.Kontoverbindung, SubElements.IBAN);
                    if (string.IsNullOrEmpty(p.Auftrag.GegenKonto.IBAN))
                    {
                        // Gegenkonto wird shon nicht zurück gemeldet wenn Namensprüfung ergibt, dass der Name falsch ist.
                        p.Auftrag.GegenKonto.IBAN = auftr.AuftragsDaten.GegenKonto.IBAN;
                    }
                    p.Name = seg.GetValue(Elements.Kontoverbindung, SubElements.Name);
                    p.Status = seg.GetValue(Elements.Kontoverbindung, SubElements.VOPResultatVerifizierung);
                    p.StatusAsString = seg.GetValue(Elements.Kontoverbindung, SubElements.AntwortCodeStatusReport);
                    p.Auftrag.Empfaenger = auftr.AuftragsDaten.Empfaenger;
                    p.Auftrag.Betrag.Waehrung = auftr.AuftragsDaten.Betrag.Waehrung;
                    p.Auftrag.Betrag.Wert = auftr.AuftragsDaten.Betrag.Wert;
                    p.Auftrag.Verwendungszweck = auftr.AuftragsDaten.Verwendungszweck;
                    p.Anzahl = auftr.AnzahlAuftr;
                    p.CtrlSumme = auftr.AuftragsDaten.Betrag.Wert;
                    vop.Anzahl = auftr.AnzahlAuftr;
                    vop.CtrlSumme = auftr.AuftragsDaten.Betrag.Wert;
                    Log.Add("HIVPP: Prüfergebnis " + p.Reason);
                }
                else
                {
                    Log.Add("HIVPP: pain Länge " + ctryValSEPADaten.Length.ToString());
                    // A parse failure is only logged. The entries that were parsed are still used.
                    if (!vop.Parse(ctryValSEPADaten))
                    {
                        Log.AddWithDate("Parse = false");
                        Log.Add(Mibelix.Banco.Parser.Logger.Log);
                    }
                    Log.Add("HIVPP: Count = " + vop.Auftraege.Count.ToString());
                    // With exactly one parsed entry and no amount, the job's amount is filled in.
                    if (vop.Auftraege.Count == 1 && string.IsNullOrEmpty(vop.Auftraege[0].Auftrag.Betrag.Wert))
                    {
                        Log.Add("1 Auftrag und Betrag in pain leer: lese aus Auftrag");
                        vop.Auftraege[0].Auftrag.Betrag.Wert = auftr.AuftragsDaten.Betrag.Wert;
                    }
                }
                // Any result with a real ID ends in MustConfirm, so the user has to confirm the
                // verification outcome.
                auftr.VopStatus = MibelixHbciAuftrag.eVopStatus.MustConfirm;
            }
        }

        /// <summary>
        /// Warte vorgegebene Zeit und zeige Fortschritt an (f. VOP-Auftrag).
        /// </summary>
        /// <param name="wartezeit">Wartezeit in Sekunden</param>
        /// <returns>Ergebnis des Wartens, false wenn nicht gewartet werden konnte</returns>
        private bool WaitAndShowProgress(int wartezeit, MibelixDialogBase dlg)
        {
            try
            {
                // Only a standard dialog can wait. Any other dialog type returns false, and an
                // exception is shown in a message box and also yields false.
                MibelixDialogStandard dlgMibelix = dlg as MibelixDialogStandard;
                if (dlgMibelix != null)
                {
                    // The result of DoWaitEvent decides whether the VOP job switches to Polling.
                    return dlgMibelix.DoWaitEvent(wartezeit);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString(), "WaitAndShowProgress");
            }
            return false;
        }

        private void WerteAusHIVOO(MibelixSegment seg, MibelixHbciAuftrag auftr)
        {
            Log.Add("WerteAusHIVOO");
            // Works like HIVPP but has no NotNeeded check and no polling path. An empty ID takes
            // the branch with details.
            if (auftr.PaymentStatus == null)
            {
                auftr.PaymentStatus = new MibelixPaymentStatus();
            }
            MibelixPaymentStatus vop = auftr.PaymentStatus;
            string id = seg.GetValue(Elements.VOPId);
            Log.Add("HIVOO: VOP ID = " + id);
            // Both branches end in MustConfirm. Only the non-"notprovided" branch stores the text
            // and the job ID.
            vop.VOPID = id;
            if (id == "notprovided")
            {
                auftr.VopStatus = MibelixHbciAuftrag.eVopStatus.MustConfirm;
            }
            else
            {
                vop.Aufklaerungstext = seg.GetValue(Elements.Klartext);
                Log.Add("HIVOO: Text = " + vop.Aufklaerungstext);
                vop.AuftragID = auftr.AuftragsID;
                Log.Add("HIVOO: AuftragID = " + vop.AuftragID.ToString());
                auftr.VopStatus = MibelixHbciAuftrag.eVopStatus.MustConfirm;
            }
        }

        #endregion
    }
}
