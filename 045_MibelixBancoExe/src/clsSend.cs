/*
 * Runs an online banking send or fetch and handles what follows it in the main window. HbDoSend
 * checks that online functions and send rights are available, creates the shared Send instance
 * through SendInit and pauses the idle lock timer. It then calls MibelixSend.Send, refreshes data,
 * pages and dialogs when new transactions arrived, and releases Send through SendFinished.
 * AutoAbruf decides at program start or end whether to start an automatic fetch. HbDoSend calls
 * CheckPlanEingangNeu and CheckNewFav only when new transactions came in, and after every run it
 * filters unread bank messages against the stored bank data.
 */
using System;
using System.Windows;
using Mibelix.Banco.Comm;
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Send;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe
{
    public static class clsSend
    {
        /// <summary>
        /// Holds the one active send run; a non-null value means a run is in progress. SendInit
        /// creates it and SendFinished sets it back to null.
        /// </summary>
        public static MibelixSend Send;

        /// <summary>
        /// Returns the result of MibelixSend.Send. It also returns false when no new transactions
        /// arrived, when the function or the rights are missing (a message box is shown), or when
        /// an exception is caught.
        /// </summary>
        public static bool HbDoSend(bool NurNeue, bool bDelete = false, bool bAskIfSend = true)
        {
            try
            {
                bool bNewUms = false;
                bool bNurAbruf;
                WindowState prevState = Global.MainWin.WindowState;
                bool bRet;
                bool bOK = false;
                mibelixCommState CommState = mibelixCommState.Begin;

                Log.Add("HbDoSend NurNeue=" + NurNeue.ToString());
                if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.SendOnline))
                {
                    // Either right is enough: plain online sending or sending orders.
                    bRet = BralaLia.Rechte.HasRightOne(BralaLia.mibelixRights.SendOnline) || BralaLia.Rechte.HasRightOne(BralaLia.mibelixRights.SendOnlineAuftraege);
                    if (bRet)
                    {
                        // Refuses a second run while one is active, so two sends never share the
                        // same MibelixSend instance.
                        if (Send != null)
                        {
                            BralaLia.MsgBox("Sendevorgang aktiv!", Global.ProgrammName);
                            return false;
                        }
                        // The communication state is captured before sending so the main menu is
                        // rebuilt only if the run changed it.
                        CommState = Global.Comm.User.State;
                        SendInit();

                        // The progress handler is attached only for the duration of the Send call
                        // and detached right after it, so a later run does not forward progress
                        // twice.
                        Send.Progress += Send_Progress;

                        Global.MainWin.SendStart();

                        // The idle lock timer is paused so the program cannot lock during a long
                        // online session; it is restarted after the run, on the normal path and
                        // in the catch block.
                        clsTimer.Stop();
                        // bNewUms and bNurAbruf come back from the send and decide all of the
                        // post-processing below. bNurAbruf appears to mean the run only fetched
                        // data without sending orders.
                        bOK = Send.Send(User.Db, User.Konten, Global.Comm, Global.MainWin, NurNeue, out bNewUms, out bNurAbruf, bDelete, bAskIfSend, User.UserId, User.SaveSend, User.UserName);
                        Send.Progress -= Send_Progress;

                        Global.MainWin.SendFinished();
                        if (bNewUms)
                        {
                            // Everything in this branch runs only when new transactions were
                            // received.
                            User.DataChanged = true;
                            clsDb.DatenLetzterAbrufSave(User.LetzterAbrufText);
                            clsPages.Refresh(BralaLia.mibelixPages.Startseite);
                            // For example, a first successful contact may move the state away from
                            // Begin; only such a change needs a menu refresh.
                            if (CommState != Global.Comm.User.State)
                            {
                                Global.MainWin.mainMenu.RefreshMenu();
                            }
                            CheckPlanEingangNeu();
                            // With the flag set, the new-transactions dialog is shown, and the
                            // window is restored first if it is minimised. Otherwise every
                            // transaction with status neu is set straight to alt in the database.
                            if (BralaLia.GetFlag(BralaLia.mibelixFlags.NeueUmsaetzeAnzeigen))
                            {
                                if (Global.MainWin.WindowState == WindowState.Minimized) Global.MainWin.WindowState = prevState;
                                frmUmsNeue f = new frmUmsNeue();
                                f.SendOk = bOK;
                                f.ShowDialog();
                            }
                            else User.Db.Execute("Update Umsätze set status = " + ((int)BralaLia.mibelixUmsStatus.alt).ToString() + " where status = " + ((int)BralaLia.mibelixUmsStatus.neu).ToString());

                            User.FillKonten();
                            clsGVs.NeueAuftraegeOK(false);
                            clsAnzeige.AktualisiereAnzeige(false);
                            clsHbSubs.CheckNewKIM();
                            CheckNewFav();
                            Log.Add("DruckAnfrageBeleg: NurAbruf = " + bNurAbruf.ToString());
                            // The receipt-print question is asked only when the run sent something
                            // and did not only fetch, and only while FragenAufRechnung is set.
                            if (!bNurAbruf)
                            {
                                if (BralaLia.GetFlag(BralaLia.mibelixFlags.FragenAufRechnung))
                                {
                                    clsDruck.DruckAnfrageBeleg(true);
                                }
                            }
                            clsDb.DeleteOldAuftraege();
                            Global.CurrentPage.Aktualisiere();
                            // The send report opens here only when the send failed and bDelete is
                            // false.
                            if (bOK | bDelete)
                            {

                            }
                            else
                            {
                                clsForms.ShowSendebericht();
                            }
                        }
                        else
                        {
                            // Without new transactions the run counts as failed for the caller,
                            // even if Send.Send returned true.
                            bOK = false;
                            clsGVs.NeueAuftraegeOK(false);
                            if (Send.ErrorsToShow)
                            {
                                clsForms.ShowSendebericht();
                            }
                        }
                        // Bank messages are checked while Send is still set; it is cleared only
                        // after this.
                        CheckAndShowMIBELIXNews();
                        SendFinished();
                        clsTimer.Start();
                    }
                    else
                    {
                        BralaLia.MsgBox("Sie besitzen nicht die nötigen Rechte, um Aufträge zu senden oder Konten abzurufen");
                    }
                }
                else
                {
                    BralaLia.MsgBox("Online-Funktionen nicht verfügbar.");
                }
                return bOK;
            }
            catch (Exception ex)
            {
                // The catch block undoes the UI and timer changes of the try block. It clears Send
                // so the next call is not refused with "Sendevorgang aktiv!".
                Log.Add("clsSend.HbDoSend: " + ex.ToString());
                MessageBox.Show("Fehler beim Senden!\nFehler: " + ex.Message, "MIBELIX-BanCo.exe.clsSend.HbDoSend", MessageBoxButton.OK, MessageBoxImage.Warning);
                Global.MainWin.SendFinished();
                SendFinished();
                clsTimer.Start();
                return false;
            }
        }

        /// <summary>
        /// Forwards percent values from MibelixSend to the main window's progress display.
        /// </summary>
        private static void Send_Progress(int prozent)
        {
            Global.MainWin.Send_Progress(prozent);
        }

        /// <summary>
        /// Creates the instance only when none exists. It copies the user's SQL Server and
        /// four-eyes settings into it, and it always returns true.
        /// </summary>
        public static bool SendInit()
        {
            if (Send == null)
            {
                Send = new MibelixSend();
                Send.IsSqlServer = User.IsSqlServer;
                Send.Is4Augen = User.Is4AugenPrinzip;
            }
            return true;
        }

        /// <summary>
        /// Must be called after every run; otherwise HbDoSend refuses all later sends.
        /// </summary>
        public static void SendFinished()
        {
            Send = null;
        }

        /// <summary>
        /// Automatic fetch as set in frmAutoAbruf: AUTOABRUF_ABRUFART 0 means off, anything else
        /// fetches all accounts; AUTOABRUF_WANN 0 fetches at program start, 1 at program end. At
        /// start the dialog shows the first time and while AutoAbrufAnzeigen is set.
        /// </summary>
        public static bool AutoAbruf(bool bProgrammende = false)
        {
            bool bOnlineAccess = false;
            bool bShowFrm = false;
            bool bDoSend = false;
            int turnus;
            bool bRet = false;
            bool bSilent = false;

            // Demo data and archive databases never fetch automatically.
            if ((!(User.IsDemoDaten) & !(User.Archiv)))
            {
                if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.AutoAbruf, false))
                {
                    // A fetch is only considered when at least one account is an online account.
                    for (int i = 0; i <= (User.Konten.Items.Count - 1); i++)
                    {
                        if (User.Konten.Items[i].IsOnlineKonto)
                        {
                            bOnlineAccess = true;
                            break;
                        }
                    }
                    if (bOnlineAccess)
                    {
                        int art = MibelixProcs.StringToInt(BralaLia.GetSetting(BralaLia.mibelixSettings.AUTOABRUF_ABRUFART));
                        bool bFirstShown = BralaLia.GetFlag(BralaLia.mibelixFlags.AutoAbrufFirstShown);
                        turnus = MibelixProcs.StringToInt(BralaLia.GetSetting(BralaLia.mibelixSettings.AUTOABRUF_WANN));
                        // The dialog is never shown at program end.
                        bShowFrm = !bProgrammende && BralaLia.GetFlag(BralaLia.mibelixFlags.AutoAbrufAnzeigen);
                        Log.Add("AutoAbruf: Show=" + bShowFrm.ToString());
                        // The dialog is also forced on the very first start, while AutoAbrufFirstShown
                        // is still unset.
                        if (bShowFrm || (!bProgrammende && !bFirstShown))
                        {
                            User.StartProgress(0);
                            frmAutoAbruf f = new frmAutoAbruf();
                            f.Owner = Global.MainWin;
                            f.ShowDialog();

                            if (!bFirstShown) BralaLia.SetFlag(BralaLia.mibelixFlags.AutoAbrufFirstShown, true);
                            // If the dialog was confirmed, both settings are read again because it
                            // may have changed them. Cancelling sets art to 0 and skips the fetch
                            // for this call only.
                            if (f.Result)
                            {
                                art = MibelixProcs.StringToInt(BralaLia.GetSetting(BralaLia.mibelixSettings.AUTOABRUF_ABRUFART));
                                turnus = MibelixProcs.StringToInt(BralaLia.GetSetting(BralaLia.mibelixSettings.AUTOABRUF_WANN));
                            }
                            else art = 0;
                        }
                        Log.Add("AutoAbruf: Art=" + art.ToString() + " / Wann=" + turnus.ToString());
                        if (art > 0)
                        {
                            // The setting must match the moment of the call. For example,
                            // AUTOABRUF_WANN = 1 with bProgrammende = false gives 1 == 0, so
                            // nothing is fetched at start.
                            bDoSend = turnus == (bProgrammende ? 1 : 0);
                            if (bDoSend)
                            {
                                Log.Add("AutoAbruf durchführen");
                                // The date of the last automatic fetch is stored before fetching.
                                BralaLia.SetSetting(BralaLia.mibelixSettings.AutoAbrufDatum, MibelixProcs.TodayHbci());
                                bSilent = false;
                                User.StartProgress(0);
                                clsGVs.AlleAktualisieren(bSilent);
                                // True only when a fetch was actually started.
                                bRet = true;
                            }
                        }
                    }
                }
                else
                {
                    // When the function is not allowed in this version, a separate AutoAbrufArt
                    // setting is checked. If it or AutoAbrufShow is active, both are reset after
                    // the notice, so the notice appears once.
                    int art = MibelixProcs.StringToInt(BralaLia.GetSetting(BralaLia.mibelixSettings.AutoAbrufArt));
                    if (art > 0 || BralaLia.Flag.AutoAbrufShow)
                    {
                        MessageBox.Show("Sie haben den automatischen Abruf beim Programmstart aktiviert. Dies ist erst ab der Spezial-Version möglich. Die Option wurde automatisch deaktiviert. Um dies zu nutzen, können Sie Ihre Version auf eine höhere Version upgraden über 'Extras > Freischaltung'.", "Automatischer Abruf", MessageBoxButton.OK, MessageBoxImage.Information);
                        BralaLia.Setting.AutoAbrufArt = "0";
                        BralaLia.Flag.AutoAbrufShow = false;
                    }
                }
            }
            return bRet;
        }

        // benötigt für online banking
        // einmaliges Kopieren der Gegenkonten aus Umsatzliste -> Favoriten
        private static void CheckNewFav()
        {
            try
            {
                RecordSet rsEmpf = new RecordSet();
                // The copy runs only while the Empfänger table is still empty and more than 50
                // transactions exist. After the first copy fills the table, it is not repeated.
                if (rsEmpf.SelectCount("SELECT COUNT(*) FROM Empfänger", User.Db) == 0)
                {
                    //' erstes Update
                    RecordSet rsUms = new RecordSet();
                    int count = rsUms.SelectCount("SELECT COUNT(*) FROM Umsätze", User.Db);
                    rsUms.Close();
                    if (count > 50)
                    {
                        clsDb.ReadEmpfFavFromUms(true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are shown to the user and not rethrown, so the send post-processing
                // continues.
                MessageBox.Show(ex.Message, "Exe.clsSend.CheckNewFav");
            }
        }

        // Banknachrichten prüfen:
        // nur ungelesene und relevante anzeigen, rest als gelesen markieren
        public static void CheckAndShowMIBELIXNews()
        {
            if (Global.Comm.Infos.CountUnread > 0)
            {
                foreach (clsFileInfo info in Global.Comm.Infos.Infos)
                {
                    if (!info.IsRead)
                    {
                        // A message is checked against the bank data when it names a BLZ, a bank
                        // name or a URL. Messages with none of the three stay unread and are
                        // always shown.
                        if (!(string.IsNullOrEmpty(info.BankBLZ) && string.IsNullOrEmpty(info.BankName)) || !string.IsNullOrEmpty(info.BankURL))
                        {
                            CheckIfInfoShow(info);
                        }
                    }
                }

                // CountUnread is read again because CheckIfInfoShow may have marked messages as
                // read.
                if (Global.Comm.Infos.CountUnread > 0)
                {
                    Global.Comm.ShowInfos();
                    clsAnzeige.ZeigeAnzahlNachrichten();
                }
            }
            // The setup wizard opens while the communication user is still in state Begin;
            // otherwise licence information is shown.
            if (Global.Comm.User.State == mibelixCommState.Begin)
            {
                Global.Comm.ShowWizard(false);
            }
            else
            {
                Global.Comm.ShowLizenzen();
            }
        }

        /// <summary>
        /// Marks the message as read when no stored bank matches it. If the BankDaten table is
        /// empty, nothing is marked and the message stays visible.
        /// </summary>
        private static void CheckIfInfoShow(clsFileInfo info)
        {
            RecordSet rs = new RecordSet("SELECT * FROM BankDaten", User.Db);
            if (rs.RecordCount > 0)
            {
                bool bFound = false;
                while (!(rs.EOF))
                {
                    string blz = rs.GetValue("Bankleitzahl");
                    string bankName = rs.GetValue("BankName").ToLower();
                    string bankURL = rs.GetValue("Kommunikationsadresse").ToLower();
                    // The cursor is moved before comparing, so a match found by break leaves the
                    // loop without another move.
                    rs.MoveNext();
                    // try to match one parameter
                    if (!string.IsNullOrWhiteSpace(info.BankBLZ))
                    {
                        // Only the first non-blank field of the message is compared. A message
                        // with a BLZ is matched by exact BLZ alone, and its name and URL are
                        // ignored.
                        if (blz == info.BankBLZ)
                        {
                            bFound = true;
                            break;
                        }
                    }
                    else if (!string.IsNullOrWhiteSpace(info.BankName))
                    {
                        // Name and URL match case-insensitively as substrings. For example, the
                        // message name "Nord" matches a stored "Bank Nord Mitte".
                        if (bankName.Contains(info.BankName.ToLower()))
                        {
                            bFound = true;
                            break;
                        }
                    }
                    else if (!string.IsNullOrWhiteSpace(info.BankURL))
                    {
                        if (bankURL.Contains(info.BankURL.ToLower()))
                        {
                            bFound = true;
                            break;
                        }
                    }
                }
                if (!bFound) info.MarkAsRead();
            }
        }

        // Am Programmanfang und nach Abruf prüfen, ob neue Umsätze aufgetreten sind, für die ein DAFÜ-Umsatz angelegt werden müsste
        private static void CheckPlanEingangNeu()
        {
            // Runs only when the DAFÜ function is allowed and DafueShowStart is set.
            if (!BralaLia.IsAllowed(BralaLia.mibelixFunctions.Dafue, false)) return;
            if (!BralaLia.GetFlag(BralaLia.mibelixFlags.DafueShowStart)) return;

            //alle neuen Umsätze
            RecordSet rsUms = new RecordSet("SELECT * FROM Umsätze WHERE Status = " + ((int)BralaLia.mibelixUmsStatus.neu).ToString() + " AND Einnahme = 1 ORDER BY KontoID, BuchungsID", User.Db);
            if (rsUms.State() == 1) //rstOpen
            {
                rsUms.MoveFirst();
                if (!rsUms.EOF)
                {
                    //alle DAFü-Umsätze
                    RecordSet rsPlan = new RecordSet("SELECT * FROM Bestand WHERE Typ = " + ((int)BralaLia.mibelixBestandTyp.DafueUms).ToString(), User.Db);
                    if (rsPlan.State() == 1) //rstOpen
                    {
                        rsPlan.MoveFirst();
                        // The dialog opens only when there are both new income transactions and
                        // DAFÜ entries to assign them to.
                        if (!rsPlan.EOF)
                        {
                            //Fenster anzeigen
                            frmPlanEingang f = new frmPlanEingang();
                            f.Owner = Global.MainWin;
                            // The form works on these open record sets. The references are cleared
                            // after the dialog, and both sets are closed here.
                            f.rsUms = rsUms;
                            f.rsPlan = rsPlan;
                            f.Faellig = false;
                            f.ShowDialog();
                            f.rsUms = null;
                            f.rsPlan = null;
                        }
                        rsPlan.Close();
                    }
                }
                rsUms.Close();
            }
        }
    }
}
