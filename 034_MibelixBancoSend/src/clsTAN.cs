/*
 * Collects a TAN from the user for a bank order by choosing a dialog mode from the TAN type and
 * opening a frmTAN window hosted by Global.frmConn. DlgEnterTAN hands each type to one GetTAN*
 * method. Some of these first try a chipTAN USB path when bit value 32 of Global.BankFlags is set,
 * then fall back to ShowTANWindow or ShowTANWindowGrafik. The window created last is kept in the
 * static field frm, which the decoupled status callback later drives. No TAN is reported as an
 * empty string, and decoupled approval as "ok".
 */
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Parser;
using System;
using System.Windows;

namespace Mibelix.Banco.Send
{
    internal static class clsTAN
    {
        /// <summary>
        /// Last TAN window created by ShowTANWindow or ShowTANWindowGrafik. It is replaced on each
        /// call and shared with DecoupledStatusCallback, so a status report acts on whichever
        /// window was opened most recently.
        /// </summary>
        static frmTAN frm;

        #region TAN Dialoge
        /// <summary>
        /// Arguments a type does not use are dropped: grafik only reaches Photo and QR, while
        /// cardNr and kartenleser only reach Optical, ChipTAN and Zweischritt. A type not matched
        /// here yields an empty string, the same value callers get for a cancelled entry.
        /// </summary>
        public static string DlgEnterTAN(MibelixAuftrag daten, MibelixTANVerfahren tanVerf, MibelixDialogBase.MibelixTANTyp typ, string challenge, string challengeHHD, string cardNr, byte[] grafik, string kartenleser)
        {
            if (typ == MibelixDialogBase.MibelixTANTyp.Decoupled)
            {
                return GetTAN_Decoupled(daten, tanVerf, challenge);
            }
            else if (typ == MibelixDialogBase.MibelixTANTyp.Optical)
            {
                return GetTANOptic(daten, tanVerf, challenge, challengeHHD, cardNr, kartenleser);
            }
            else if (typ == MibelixDialogBase.MibelixTANTyp.Photo)
            {
                return GetTANPhoto(daten, tanVerf, challenge, challengeHHD, grafik);
            }
            else if (typ == MibelixDialogBase.MibelixTANTyp.QR)
            {
                return GetTANQR(daten, tanVerf, challenge, challengeHHD, grafik);
            }
            else if (typ == MibelixDialogBase.MibelixTANTyp.ChipTAN)
            {
                return GetTANChipUSB(daten, tanVerf, challenge, challengeHHD, cardNr, kartenleser);
            }
            else if (typ == MibelixDialogBase.MibelixTANTyp.Zweischritt)
            {
                return GetTAN2Schritt(daten, tanVerf, challenge, challengeHHD, cardNr, kartenleser);
            }
            return "";
        }

        /// <summary>
        /// Keeps TANs out of the log. Null or empty becomes "(leer)" and any other value "***"
        /// whatever its length, so a log shows only whether something was entered.
        /// </summary>
        static string MaskTAN(string tan)
        {
            return string.IsNullOrEmpty(tan) ? "(leer)" : "***";
        }

        /// <summary>
        /// Zeigt ein TAN-Fenster an
        /// </summary>
        /// <param name="Daten"></param>
        /// <param name="Text"></param>
        /// <param name="ChallengeHHD"></param>
        /// <returns>tan</returns>
        public static string ShowTANWindow(MibelixAuftrag Daten, MibelixTANVerfahren tanVerf, frmTAN.eModus TanModus, string Text = "", string ChallengeHHD = "", string CardNr = "", string kartenleser = "")
        {
            try
            {
                var bankid = Global.BankId;

                Log.Add(" ShowTANWindow: Start Neu");
                Log.Add(" ShowTANWindow: TANModus = " + TanModus.ToString());
                Log.Add(" ShowTANWindow: ChallengeHHD=" + ChallengeHHD);
                Log.Add(" ShowTANWindow: Text=" + Text);
                Log.Add(" ShowTANWindow: CardNr=" + CardNr);
                Log.Add(" ShowTANWindow: frmConn=null " + (Global.frmConn == null).ToString());

                frm = CreateTanWindow();
                if (frm == null)
                {
                    Log.Add(" frm == null !!!!");
                }
                else
                {
                    Log.Add(" ShowTANWindow: CreatedTANWindow ");
                }

                // All inputs are set on the window before it is shown. Challenge carries the
                // display text and ChaHHD the challenge data. When tanVerf is null, ChaText and
                // TANMaxLen keep the window's own values.
                frm.BankID = bankid;
                frm.Challenge = ""; //Challenge für chipTAN USB auf Text setzen
                frm.Challenge = Text;
                frm.CardNr = CardNr;
                frm.Kartenleser = kartenleser;

                if (tanVerf != null)
                {
                    frm.ChaText = tanVerf.Text;
                    frm.TANMaxLen = tanVerf.TANMaxLen;
                }
                frm.ChaHHD = ChallengeHHD;
                frm.Modus = TanModus;
                frm.AuftrDaten = Daten;
                Log.Add("  ShowTANWindow .Show");
                // Result and TAN are read as soon as this call returns, so the checks below
                // evaluate whatever the window holds at that point.
                Global.frmConn.ShowTanWindow(frm); 

                Log.Add("  Result = " + frm.Result.ToString() + " / TAN = " + MaskTAN(frm.TAN));
                // Decoupled mode has no TAN to type: a positive Result becomes the fixed string
                // "ok", and anything else becomes an empty string.
                if (TanModus == frmTAN.eModus.Decoupled)
                {
                    Log.Add(" ShowTANWindow: Decoupled");
                    if (frm.Result)
                    {
                        return "ok";
                    }
                    return "";
                }
                else
                {
                    // A TAN counts only when the window reports success and the TAN is not empty.
                    // A confirmed dialog with an empty field still ends in the empty-string return
                    // below.
                    if (frm.Result && frm.TAN != "")
                    {
                        Log.Add(" ShowTANWindow: SetTAN");
                        // For orders with Kennung "HKTSY" the user is also asked for an ATC. The
                        // answer is logged, and the method goes on to return the TAN either way.
                        if (Daten.Kennung == "HKTSY")
                        {
                            string test = Option.BralaLia.InputBox("Bitte geben Sie den ATC ein. Wie Sie diesen auslesen entnehmen Sie bitte der Bedienungsanleitung Ihres TAN-Generators", HbciSegmente.GetSegmentText(Daten.Kennung), false);
                            if (test != "")
                            {
                                Log.Add("  ShowTANWindow ATC = " + test);
                            }
                        }

                        Log.Add("  ShowTANWindow Return true");
                        Log.Add("Eingegebene TAN: " + MaskTAN(frm.TAN));
                        Log.Out("Eingegebene TAN: " + MaskTAN(frm.TAN));
                        return frm.TAN;
                    }

                }
                Log.Add("  ShowTANWindow Return false");
                return "";
            }
            catch (Exception exc)
            {
                // Any failure while preparing or showing the window is shown to the user with the
                // full exception text, logged, and reported to the caller as no TAN.
                System.Windows.MessageBox.Show("Fehler beim Anzeigen des TAN-Fensters:" + Environment.NewLine + exc.ToString(),
                    "TAN-Fenster", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                Log.Add("ShowTANWindow: " + exc.ToString());
                return "";
                
            }


        }

        /// <summary>
        /// Zeigt ein TAN-Fenster an
        /// </summary>
        /// <param name="Daten"></param>
        /// <param name="Text"></param>
        /// <returns>tan</returns>
        public static string ShowTANWindowGrafik(MibelixAuftrag Daten, MibelixTANVerfahren tanVerf, frmTAN.eModus TanModus, string Text,
            string challengeHHD, byte[] Grafik)
        {
            // Follows the ShowTANWindow flow, but the window gets the image bytes in Grafik and no
            // card number or reader, and there is no decoupled branch. It returns an empty string
            // early when no window was created, and its catch only logs, with no message box.
            try
            {
                int bankid = Global.BankId;

                Log.Add(" ShowTANWindowGrafik: Start Neu");
                Log.Add(" ShowTANWindow: TANModus = " + TanModus.ToString());
                Log.Add(" ShowTANWindow: Text=" + Text);
                // Grafik.Length throws for a null array, which lands in the catch and returns an
                // empty string. The callers in this class only pass a non-empty array.
                Log.Add(" ShowTANWindow: Grafik.Length=" + Grafik.Length.ToString());

                frm = CreateTanWindow();
                if (frm == null)
                {
                    Log.Add("TAN-Fenster = null");
                    return "";
                }
                frm.BankID = bankid;
                frm.Challenge = ""; //Challenge für chipTAN USB auf Text setzen
                frm.Challenge = Text;
                frm.ChaHHD = challengeHHD;
                frm.Grafik = Grafik;
                if (tanVerf != null)
                {
                    frm.ChaText = tanVerf.Text;
                    frm.TANMaxLen = tanVerf.TANMaxLen;
                }
                frm.Modus = TanModus;
                frm.AuftrDaten = Daten; //(für Datenspeicherung wenn es nicht klappt)
                Log.Add("  ShowTANWindow .Show");
                Global.frmConn.ShowTanWindow(frm);

                Log.Add("  Result = " + frm.Result.ToString() + " / TAN = " + MaskTAN(frm.TAN));
                if (frm.Result && frm.TAN != "")
                {
                    Log.Add(" ShowTANWindow: SetTAN");
                    if (Daten.Kennung == "HKTSY")
                    {
                        string test = Option.BralaLia.InputBox("Bitte geben Sie den ATC ein. Wie Sie diesen auslesen entnehmen Sie bitte der Bedienungsanleitung Ihres TAN-Generators", HbciSegmente.GetSegmentText(Daten.Kennung), false);
                        if (test != "")
                        {
                            Log.Add("  ShowTANWindow ATC = " + test);
                        }
                    }


                    Log.Add("  ShowTANWindow Return true");
                    Log.Add("Eingegebene TAN: " + MaskTAN(frm.TAN));
                    Log.Out("Eingegebene TAN: " + MaskTAN(frm.TAN));
                    return frm.TAN;
                }
                Log.Add("  ShowTANWindow Return false");
                return "";
            }
            catch (Exception exc)
            {

                Log.Add("ShowTANWindowGrafik: " + exc.ToString());
                return "";
            }


        }

        #endregion

        /// <summary>
        /// Creates the ConnWin host on first use and stores it in Global.frmConn, so both Show
        /// methods have a host for their ShowTanWindow call. The window itself comes from that
        /// host.
        /// </summary>
        static frmTAN CreateTanWindow()
        {
            if (Global.frmConn == null)
            {
                Global.frmConn = new ConnWin();
            }
            return Global.frmConn.CreateTanWindow();

        }

        public static string GetTAN2Schritt(MibelixAuftrag daten, MibelixTANVerfahren tv, string text,
            string challenge, string cardNr, string kartenleser)
        {
            Log.Add(" GetTAN2Schritt TechID = " + tv.TechID);
            // Only technique id "HHD1.3.0" with bit value 32 of Global.BankFlags set, and only for
            // Kennung "HKIDN", tries chipTAN USB first. A result longer than 3 characters counts
            // as a TAN. An empty or shorter answer falls through to the manual window, so the user
            // may see two dialogs.
            if (tv.TechID == "HHD1.3.0")
            {
                if ((Global.BankFlags & 32) == 32)
                {
                    Log.Add(" GetTAN2Schritt: UseChipTAN USB, falls möglich");
                    Log.Add(" Kennung = " + daten.Kennung);
                    if (daten.Kennung == "HKIDN")
                    {
                        string tanX = GetTANChipUSBVonManuell(daten, tv, text, challenge, cardNr, kartenleser);
                        if (tanX != null && tanX.Length > 3)
                        {
                            Log.Add(" erfolgreich -> return");
                            return tanX;
                        }
                        Log.Add(" nicht erfolgreich -> manuelle Anzeige");
                    }
                }
            }
            // An empty display text is replaced by the challenge. The challenge is also passed as
            // ChallengeHHD, while card number and reader are passed as empty strings.
            if (string.IsNullOrEmpty(text))
            {
                text = challenge;
            }
            return ShowTANWindow(daten, tv, frmTAN.eModus.Zweischritt, text, challenge, "",""); //Optisch in ein Grafische Anzeige


        }
        public static string GetTANOptic(MibelixAuftrag daten, MibelixTANVerfahren tv,
            string text, string challenge, string cardNr, string kartenleser)
        {
            Log.Add(" GetTANOptic: BankFlags = " + Global.BankFlags.ToString());
            // With bit value 32 of Global.BankFlags set, the optical challenge is first sent to
            // chipTAN USB. As in GetTAN2Schritt, only a result longer than 3 characters is
            // accepted. Otherwise the optical window opens with the original challenge and card
            // number.
            if ((Global.BankFlags & 32) == 32)
            {
                string lastRet = ConvertOpticToChipTANUSB(daten, tv, text, challenge, cardNr, kartenleser);
                if (lastRet != null && lastRet.Length > 3)
                {
                    Log.Add(" erfolgreich -> return");
                    return lastRet;
                }
                Log.Add(" nicht erfolgreich -> Optische Anzeige");
            }
            return ShowTANWindow(daten, tv, frmTAN.eModus.Optic, text, challenge, cardNr, ""); //Optisch in ein Grafische Anzeige
        }
        public static string GetTANPhoto(MibelixAuftrag daten, MibelixTANVerfahren tv, string challenge, string challengeHHD, byte[] Grafik)
        {
            Log.Add(" GetTANPhoto: Start, Len Challenge = " + challenge.Length.ToString());
            Log.Add(" ChText: " + challenge);
            // A missing or empty image falls back to the plain window, which shows only the text
            // and challenge data. Otherwise the image window shows the picture.
            if (Grafik == null || Grafik.Length == 0)
            {
                Log.Add(" kein Challenge HHD (keine Grafik)");
                return ShowTANWindow(daten, tv, frmTAN.eModus.Photo, challenge, challengeHHD, "", "");
            }
            else
            {
                return ShowTANWindowGrafik(daten, tv, frmTAN.eModus.Photo, challenge, challengeHHD, Grafik);
            }
        }
        /// <summary>
        /// GetTan für QR Vorgang
        /// </summary>
        /// <param name="Challenge"></param>
        /// <returns></returns>
        public static string GetTANQR(MibelixAuftrag daten, MibelixTANVerfahren tv, string Challenge, string challengeHHD, byte[] Grafik)
        {
            Log.Add(" GetTANQR: Start, Len Challenge = " + Challenge.Length.ToString());


            // Same choice as GetTANPhoto, in QR mode.
            if (Grafik == null || Grafik.Length == 0)
            {
                Log.Add(" kein Challenge HHD");
                return ShowTANWindow(daten, tv, frmTAN.eModus.QR, Challenge, challengeHHD, "", "");
            }
            else

            {
                return ShowTANWindowGrafik(daten, tv, frmTAN.eModus.QR, Challenge, challengeHHD, Grafik);

            }
        }

        public static string GetTANChipUSB(MibelixAuftrag daten, MibelixTANVerfahren tv,
            string text, string Challenge, string cardNr, string kartenleser)
        {
            Log.Add(" GetTANChipUSB: Start, Len Challenge = " + Challenge.Length.ToString());
            Log.Add(" Challenge: " + Challenge);
            //Abfrage ob Smartcard eingesteckt
            if (Option.BralaLia.Flag.ShowInsertMedium)
            {
                // Runs only when the ShowInsertMedium option flag is set. A blocking message asks
                // for the chip card before the window opens, naming the bank for Global.BankId if
                // Global.BankSend finds it, else leaving the name blank.
                Log.Add("GetTANChipUSB: InsertMedium: Show");
                string bankname = "";
                clsBank b = Global.BankSend.ItemByid(Global.BankId);
                if (b != null)
                {
                    bankname = b.BankName;
                }

                System.Windows.MessageBox.Show("Bitte stecken Sie Ihre Chipkarte für " + bankname + " für chipTAN USB ins Lesegerät.",
                    "Chipkarte", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                Log.Add("GetTANChipUSB: InsertMedium bestätigt");
            }


            Log.Add("GetTANChipUSB: ShowTANWindow");
            string tan = ShowTANWindow(daten, tv, frmTAN.eModus.ChipUsb, text, Challenge, cardNr,kartenleser);

            Log.Add("GetTANChipUSB: TAN zurückgegeben = " + MaskTAN(tan));
            return tan;

        }

        public static string GetTANChipUSBVonManuell(MibelixAuftrag daten, MibelixTANVerfahren tv,
            string text, string challenge, string cardNr, string kartenleser)
        {
            // The challenge argument is replaced by text, so the window below receives the same
            // string as display text and as challenge data, in mode ChipUsbVonManuell.
            challenge = text;

            Log.Add(" GetTANChipUSBVonManuell: Start, Len Challenge = " + challenge.Length.ToString());
            Log.Add(" Challenge: " + challenge);
            //Abfrage ob Smartcard eingesteckt
            if (Option.BralaLia.Flag.ShowInsertMedium)
            {
                Log.Add("GetTANChipUSB: InsertMedium: Show");
                System.Windows.MessageBox.Show("Bitte stecken Sie Ihre Chipkarte für chipTAN USB ins Lesegerät.",
                    "Chipkarte", System.Windows.MessageBoxButton.OK);
            }


            string tan = ShowTANWindow(daten, tv, frmTAN.eModus.ChipUsbVonManuell, text, challenge, cardNr,kartenleser);

            Log.Add("GetTANChipUSBVonManuell: TAN zurückgegeben = " + MaskTAN(tan));
            return tan;

        }

        public static string ConvertOpticToChipTANUSB(MibelixAuftrag daten, MibelixTANVerfahren tv, 
            string text, string challenge, string cardNr, string kartenleser)
        {
            Log.Add(" ConvertOpticToChipTANUSB: Start");
            string newChallenge;
            // Left(challenge, 6) is compared with "CHLGUC". Only for such a challenge is the part
            // from index 8 up to the marker "CHLGTEXT" kept. A different prefix passes the
            // challenge on unchanged.
            if (Procs.MibelixProcs.Left(challenge, 6) == "CHLGUC")
            {
                //Komfort optische Challenge
                int pos = challenge.IndexOf("CHLGTEXT");
                // Example: "CHLGUC12ABCDCHLGTEXTxyz" has the marker at 12, so Substring(8, 4)
                // gives "ABCD". If the marker is missing (-1) or starts at or before index 8, the
                // whole challenge is used.
                if (pos > 8)
                {
                    newChallenge = challenge.Substring(8, pos - 8);
                }
                else
                {
                    newChallenge = challenge;
                }

            }
            else
            {
                newChallenge = challenge;
            }
            return GetTANChipUSB(daten, tv, text, newChallenge, cardNr, kartenleser);
        }
        public static string GetTAN_Decoupled(MibelixAuftrag daten, MibelixTANVerfahren tv, string Challenge)
        {
            Log.Add(" GetTAN Decoupled: Start, Len Challenge = " + Challenge.Length.ToString());
            Log.Add(" Challenge: " + Challenge);
            return ShowTANWindow(daten, tv, frmTAN.eModus.Decoupled, Challenge, "", "");
        }

        /// <summary>
        /// Forwards a decoupled status report to the window in frm: finished calls
        /// DecoupledFinished, otherwise DecoupledStatus. It relies on a TAN window having been
        /// created before the first report, since frm starts out null.
        /// </summary>
        public static void DecoupledStatusCallback(bool finished)
        {
            Log.Add("Send: DecoupledStatusCB: Start finished = " + finished.ToString());
            if (finished)
            {
                frm.DecoupledFinished();
            }
            else
            {
                frm.DecoupledStatus();
            }
            Log.Add("Send: DecoupledStatusCB: End");
        }

        /// <summary>
        /// CheckStatus for Decoupled
        /// </summary>
        /// <returns></returns>
        public static bool DecoupledCheckStatusOnline()
        {
            Log.Add("DecoupledCheckStatusOnline: Start");
            // With no subscriber this logs and returns false. With several subscribers, the result
            // of the last handler invoked is returned, as for any multicast delegate.
            if (DecoupledCheckStatusEvent != null)
            {
                return DecoupledCheckStatusEvent();
            }
            Log.Add("DecoupledCheckStatusOnline: NULL !!");
            return false;
        }
        /// <summary>
        /// Signature of the online status check for decoupled approvals. Nothing in this class
        /// subscribes, so the handler must be attached from outside.
        /// </summary>
        public delegate bool DecoupledCheckStatusOnlineDelegate();
        public static event DecoupledCheckStatusOnlineDelegate DecoupledCheckStatusEvent;
    }
}
