/*
 * Fetches balances and transactions by screen scraping for every account of a bank access and
 * records the outcome of the pending orders. SSCSend logs and delegates to SSCSendNeu. SSCSendNeu
 * loads each account's credentials into one shared MelvoVel instance, reads that account's orders
 * with the requested status from Aufträge, and runs Ssc.Send for each order it keeps. After a
 * successful send, SSCResult writes the balance and dates to Konten, passes the transactions to
 * MibelixWriteToDB, and WriteUngebuchteUms replaces the pending entries in OffeneUmsätze. The PIN
 * and progress callbacks are attached to Ssc only while one account's orders are processed.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Scraping;
using System;
using Mibelix.Banco.Option;
using Mibelix.Banco.Parser;

namespace Mibelix.Banco.Send
{
    static class clsSsc
    {


        /// <summary>
        /// Einstieg für den Abruf über Screenscraping
        /// </summary>
        public static bool SSCSend(int Status, clsBank Bank)
        {
            Log.Add("SSCSend: Start");
            Log.Out("Screenscaping-Verfahren");
            Log.Aktion(Bank.BankName);

            // The result is whatever SSCSendNeu returns.
            return SSCSendNeu(Status, Bank);
        }

        /// <summary>
        /// Neue Schnittstelle zum Abruf über Screenscraping.
        /// </summary>
        /// <returns></returns>
        public static bool SSCSendNeu(int Status, clsBank Bank)
        {
            // iNrSend counts orders across all accounts of this call and is not reset per account.
            // It is compared with Bank.AnzAuftr to detect further orders.
            int iNrSend = 0;
            bool ret;
            // Becomes true once an order query opens for any account, even if every send
            // afterwards fails.
            bool bSetAuftrStatus = false;
            // The date range lives outside both loops. Orders that do not set it reuse the range
            // of the last DKKKU or HKKAZ order, or empty strings if there was none yet.
            string DatumVon = "";
            string DatumBis = "";

            Log.Add("SSCSend: Start");
            Log.Out("Screenscaping-Verfahren");
            Log.Aktion(Bank.BankName);

            // A single instance serves all accounts. Its Zugang fields are overwritten only when
            // the account record is found, otherwise the previous account's values remain.
            MelvoVel Ssc = new MelvoVel();

            //**** Neue SSC-Version ***************************************************
            Log.Add("SSCSend: Anzahl Konten: " + Bank.Konten.Count.ToString());
            for (int Kto = 0; Kto < Bank.Konten.Count; Kto++)
            {
                // bSaldo is reset for each account. SSCResult sets it once a balance has been
                // stored.
                bool bSaldo = false;
                bool bGeloescht;
                KontoDaten Konto = Global.Konten.ItemByID(Bank.Konten[Kto].KontoID);
                if (Konto == null)
                {
                    Log.Add("SSCSend: Konto = null : " + Bank.Konten[Kto].KontoID.ToString());
                    // A missing account ends the whole loop, so later accounts of this
                    // bank are not fetched.
                    break;
                }

                //Aufträge einlesen
                Log.Add("SSCSend: " + Kto.ToString() + " Konto: " + Konto.KontoName);
                RecordSet rsKt = new RecordSet();
                if (clsDb.SucheKontoByID(Bank.Konten[Kto].KontoID, rsKt))
                {
                    Ssc.Zugang.Username = Konto.Benutzer;
                    Ssc.Zugang.Password = rsKt.GetValue("PIN");
                    Ssc.Zugang.BLZ = Konto.BLZ_Bank;
                    Ssc.Zugang.BankName = Konto.BankName;
                    Ssc.Zugang.Branch = Konto.Medien;
                    Ssc.Zugang.SubAccountNr = Konto.UnterKonto;
                    Ssc.Zugang.Iban = Konto.IBAN;

                    rsKt.Close();

                    //Bei Kontostandvergleich die Kundendaten aus der Bank nehmen.
                    if (Bank.Modus == HbSecModus.MoKontost)
                    {
                        // In balance-comparison mode the PIN from the bank record replaces the
                        // account PIN, provided the bank record exists.
                        RecordSet rsBank = new RecordSet();
                        if (clsDb.SucheBankByID(Bank.BankID, rsBank))
                        {
                            Ssc.Zugang.Password = rsBank.GetValue("PIN");
                            rsBank.Close();
                        }
                    }
                }
                Global.BankId = Bank.BankID;

                Ssc.Zugang.AccountNr = Konto.KontoNummer;
                // A depot account is reported and skipped before its orders are read, so its
                // orders keep their status.
                if (Konto.KontoTyp == mibelixKontoTyp.Depot)
                {
                    System.Windows.MessageBox.Show("Depot-Konten können über Screenscraping leider nicht abgerufen werden." + Environment.NewLine + Konto.KontoName, "Screenscraping");
                    Log.Add("SSCSend: Depot-Konto");
                    continue;
                }

                Log.Add("SSCSend: Benutzer = " + Ssc.Zugang.Username);
                // Only the password length goes to the log.
                if (Ssc.Zugang.Password != null && Ssc.Zugang.Password.Length > 0)
                {
                    Log.Add("SSCSend: Passwort gespeichert " + Ssc.Zugang.Password.Length.ToString() + " Zeichen");
                }
                Log.Add("SSCSend: KontoNr  = " + Ssc.Zugang.AccountNr);
                Log.Add("SSCSend: IBAN     = " + Ssc.Zugang.Iban);
                RecordSet rsCon = new RecordSet("SELECT * FROM Aufträge WHERE KontoID = " + Konto.KontoID.ToString() + " AND Typ = " + ((int)mibelixStatus.Auftrag).ToString() + " AND Status = " + Status.ToString(), Global.Db);
                if (rsCon.State() == 1) //adStateOpen
                {
                    bSetAuftrStatus = true;
                    // Subscribed per account and removed again after that account's orders, so the
                    // handlers are never attached twice.
                    Ssc.GetPin += Ssc_GetPin;
                    Ssc.Progress += Ssc_Progress;
                    Log.Add("SSCSend: Anzahl Aufträge für KontoID " + Konto.KontoID.ToString() + ": " + rsCon.RecordCount.ToString());
                    while (!rsCon.EOF)
                    {
                        bGeloescht = false;
                        ret = true;
                        iNrSend++; //für GetKontostand
                        Log.Add("SSCSend: NrSend = " + iNrSend.ToString());

                        string sKennung = rsCon.GetValue("Kennung");
                        if (sKennung == "DKKKU" || sKennung == "HKKAZ")
                        {
                            //** Saldo und Umsätze abrufen *********************************************
                            Log.Add("SSCSend: " + sKennung + " send");
                            DatumVon = rsCon.GetValue("DatumVon");
                            DatumBis = rsCon.GetValue("DatumBis");
                        }
                        else if (sKennung == "DKKKS" || sKennung == "HKSAL")
                        {
                            //** Nur Saldo abrufen *********************************************************
                            if (bSaldo)
                            {
                                // A balance-only order is dropped if a balance was already stored
                                // for this account during this call.
                                Log.Add("SSCSend: Saldo schon geholt");
                                ret = false;
                            }

                            // It is also dropped while later orders are counted. Example: AnzAuftr
                            // = 2 with HKSAL read first gives iNrSend = 1 < 2, so it is deleted.
                            // Read second, it gives 2, which is not less, so it is sent unless a
                            // balance was already stored.
                            if (iNrSend < Bank.AnzAuftr)
                            {
                                Log.Add("SSCSend: Weiterer Auftrag vorhanden");
                                ret = false;
                            }

                            if (ret)
                            {
                                Log.Add("SSCSendDKB: DKKKS send");
                            }
                            else
                            {
                                Log.Add("SSCSend: DKKKS/HKSAL löschen");
                                // After a deletion MoveNext is skipped, because bGeloescht is
                                // checked at the end of the loop body.
                                rsCon.Delete(true);
                                bGeloescht = true;
                            }
                        }
                        // ret stays true for transaction orders, for kept balance orders and for
                        // any other Kennung. All of these are sent with the current date range.
                        if (ret)
                        {
                            Log.Add("SSCSend: DatumVon = " + MibelixProcs.ConvHbci2DateString(DatumVon));
                            Log.Add("SSCSend: DatumBis = " + MibelixProcs.ConvHbci2DateString(DatumBis));

                            if (Ssc.Send(DatumVon, DatumBis))
                            {
                                Log.Out("______________________");
                                Log.Out("erfolgreich");
                                Log.Out("Anzahl Umsätze = " + Ssc.Umsaetze.Count.ToString());
                                SSCResult(Ssc, Konto.KontoID, ref bSaldo, DatumBis);
                                // On success the order is set to Fertig and to Typ 1, with an
                                // empty error text.
                                pSetAuftragStatus(rsCon, true, (int)mibelixStatus.Fertig, "");
                                bSetAuftrStatus = true;
                            }
                            else
                            {
                                Log.Add("SSCSend: .Send = False");
                                Log.Add("SSCSend: SetAuftragsStatus");
                                // On failure the order is set to Error with the scraper's error
                                // text. The break ends only this account's order loop, and the
                                // next account is still processed.
                                pSetAuftragStatus(rsCon, false, (int)mibelixStatus.Error, Ssc.Error.Text);
                                Log.Add("---- SSC-Protokoll bei Fehler: ----");
                                Log.Add(Ssc.GetLog);
                                break;
                            }

                        }

                        Log.AddWithoutDate(Ssc.GetLog);

                        if (!bGeloescht)
                        {
                            rsCon.MoveNext();
                        }
                    }

                    // Progress is set to 100 even after a break, before the handlers are detached
                    // and the recordset is closed.
                    Global.SetProgress(100);
                    Ssc.GetPin -= Ssc_GetPin;
                    Ssc.Progress -= Ssc_Progress;
                    rsCon.Close();
                }
            }
            Log.Add("SSCSend: End");
            return bSetAuftrStatus;
        }

        /// <summary>
        /// neuer Callback seit 08.05.2018
        /// </summary>
        /// <param name="percent"></param>
        /// <param name="text"></param>
        private static void Ssc_Progress(int percent, string text)
        {
            // Forwards the scraper's percentage to the global progress display and its text to the
            // action line.
            Global.SetProgress(percent);
            Log.Aktion(text);
        }

        /// <summary>
        /// Anfrage Passwort bzw. NeuPasswort
        /// neu seit 8.5.2018
        /// </summary>
        /// <param name="text"></param>
        /// <param name="header"></param>
        /// <returns></returns>
        private static string Ssc_GetPin(string text, string header)
        {
            string pin;
            // The prompt text and header are passed to Global.GetPIN as one tab-separated string
            // through the ref parameter. The modified value is returned when GetPIN reports
            // success, otherwise an empty string.
            pin = text + "\t" + header;
            if (Global.GetPIN(ref pin))
            {
                return pin;
            }
            else
                return "";
        }

        /// <summary>
        /// Umsätze verarbeiten
        /// </summary>
        /// <param name="ssc"></param>
        /// <param name="KontoID"></param>
        /// <param name="bSaldo"></param>
        /// <param name="DatumBis"></param>
        private static void SSCResult(MelvoVel ssc, int KontoID, ref bool bSaldo, string DatumBis)
        {
            RecordSet rsKto = new RecordSet();
            Log.Add(" Result: Start ");
            Log.Add(" Result: Saldo = " + ssc.Saldo.Wert);
            Log.Add(" Result: Datum = " + ssc.Saldo.Datum);
            // Global.Sent is set as soon as result processing starts, even if the account record
            // is not found.
            Global.Sent = true;

            if (clsDb.SucheKontoByID(KontoID, rsKto))
            {
                // An empty balance value leaves the stored balance untouched and bSaldo false.
                if (ssc.Saldo.Wert != "")
                {
                    bSaldo = true;
                    rsKto.SetValue("Saldo", ssc.Saldo.Wert);
                    rsKto.SetValue("SaldoDatum", ssc.Saldo.Datum);
                    rsKto.SetValue("SaldoAbruf", MibelixProcs.TodayHbci());
                    rsKto.SetValue("SaldoStand", MibelixProcs.NowHbci());
                }

                Log.Add(" Result: Umsatz.Count = " + ssc.Umsaetze.Count.ToString());
                // UmsStand is set to today in both branches. Without transactions only the account
                // record is updated.
                if (ssc.Umsaetze.Count == 0)
                {
                    rsKto.SetValue("UmsStand", MibelixProcs.TodayHbci());
                    rsKto.Update();
                }
                else
                {
                    rsKto.SetValue("UmsStand", MibelixProcs.TodayHbci());
                    if (bSaldo)
                    {
                        // The date check only decides what gets logged. No balance is recalculated
                        // here, and the raw balance value is passed on to WriteSSCToDatabase below
                        // in either case.
                        if (String.IsNullOrEmpty(DatumBis) || DatumBis == MibelixProcs.TodayHbci())
                        {
                            Log.Add(" Result: SchlussSaldo = " + ssc.Saldo.Wert);
                        }
                        else
                            Log.Add(" Result: Nicht bis heute, Salden werden nicht berechnet: DatumBis=" + DatumBis);

                    }
                    // The account record is updated before the transactions are written, so
                    // balance and dates are stored even if writing the transactions fails.
                    rsKto.Update();

                    //umsätze und Saldo zugleich speichern
                    Log.Add(" Result: WriteToDB ");
                    Log.Out("Umsätze auswerten");

                    MibelixWriteToDB wtd = new MibelixWriteToDB();
                    // Parser messages are routed to clsResult.ParserCallback while the
                    // transactions are written.
                    wtd.CallbackEvent += clsResult.ParserCallback;
                    wtd.WriteSSCToDatabase(KontoID, ssc.Umsaetze, Global.Db, ssc.Saldo.Wert);

                    if (BralaLia.Flag.ParserLog)
                    {
                        Log.Add("________Parser-Log_______");
                        Log.Add(Logger.Log + Environment.NewLine);
                        Log.Add("________Parser-Log-Ende_______");
                    }
                }

                // The pending transactions are written after the account record is closed, whether
                // or not booked transactions arrived. When the account is not found, nothing
                // beyond the message happens.
                rsKto.Close();

                //ungebuchte Umsätze
                WriteUngebuchteUms(ssc, KontoID);
            }
            else
                BralaLia.MsgBox("Konto nicht gefunden: ID = " + KontoID.ToString(), "Result SSC");
        }

        /// <summary>
        /// Ungebuchte Umsätze zum Konto schreiben
        /// </summary>
        /// <param name="ssc"></param>
        /// <param name="KontoID"></param>
        private static void WriteUngebuchteUms(MelvoVel ssc, int KontoID)
        {
            try
            {
                Log.Add("WriteUngebuchteUms: " + ssc.UmsaetzeUngebucht.Count.ToString());
                Log.Add("  Alte Einträge löschen");
                // Old pending entries of this account are deleted first, so an empty list from the
                // scraper clears them.
                Global.Db.Execute("DELETE FROM OffeneUmsätze WHERE KontoID = " + KontoID.ToString() + " AND Typ = " + ((int)(mibelixStatus.Daten)).ToString());

                if (ssc.UmsaetzeUngebucht.Count > 0)
                {
                    RecordSet rsUngeb = new RecordSet("SELECT * FROM OffeneUmsätze WHERE KontoID = " + KontoID.ToString(), Global.Db);
                    // New IDs continue from the table's last ID, one per stored entry. Entries
                    // with an empty amount are skipped and use no ID.
                    int LastID = clsDb.FindLastID("OffeneUmsätze");
                    for (int i = 0; i < ssc.UmsaetzeUngebucht.Count; i++)
                    {
                        MibelixUmsatz u = ssc.UmsaetzeUngebucht[i];
                        if (string.IsNullOrEmpty(u.Betrag.Wert) == false)
                        {
                            Log.Add(i.ToString() + ": " + u.Betrag?.ToString() + " / " + u.VWZ.GetFirst());
                            rsUngeb.AddNew();
                            LastID++;
                            rsUngeb.SetLong("ID", LastID);
                            // New entries get Typ 1, Status 0 and empty counter-account fields.
                            // Name and reference lines are joined with tabs.
                            rsUngeb.SetLong("Typ", 1);
                            rsUngeb.SetLong("Status", 0);
                            rsUngeb.SetLong("KontoID", KontoID);
                            rsUngeb.SetValue("KontoNummer", "");
                            rsUngeb.SetValue("BLZ_Konto", "");
                            rsUngeb.SetValue("Betrag", u.Betrag.Wert);
                            // The currency is always stored as EUR, whatever the scraped amount
                            // carries.
                            rsUngeb.SetValue("Währung", "EUR");
                            rsUngeb.SetValue("Name", u.Name.GetAll('\t'));
                            rsUngeb.SetValue("VWZ", u.VWZ.GetAll('\t'));
                            rsUngeb.SetValue("BuchungsDatum", u.Buchungsdatum);
                            rsUngeb.SetValue("Wertstellungsdatum", u.Wertstellungsdatum);
                        }
                    }
                    rsUngeb.Update();
                    rsUngeb.Close();
                }
            }
            catch (Exception ex)
            {
                // Errors are only shown, so SSCResult and the order loop continue.
                System.Windows.MessageBox.Show(ex.ToString(), "SSC:WriteUngebuchteUms");
            }
        }

        /// <summary>
        /// Aufträge werden nur nach Kontoabruf auf bearbeitet umgestellt
        /// </summary>
        /// <param name="rsAuftr"></param>
        /// <param name="bSent">true = Msg erzeugt, muss versendet werden</param>
        /// <param name="Status"></param>
        /// <param name="ErrText"></param>
        private static void pSetAuftragStatus(RecordSet rsAuftr, bool bSent, int Status, string ErrText)
        {
            // Updates the current row of the caller's recordset without closing it or moving the
            // cursor, so the caller's MoveNext afterwards advances to the next order.
            rsAuftr.SetLong("Status", Status);
            if (bSent) rsAuftr.SetLong("Typ", 1);
            //für Debug
            rsAuftr.SetValue("ErrText", ErrText);
            rsAuftr.SetValue("Datum", MibelixProcs.TodayHbci());
            rsAuftr.SetValue("Zeit", MibelixProcs.NowHbci());
            rsAuftr.Update();
        }

        /// <summary>
        /// Prüfung ob Auftrag abgeschlossen ist
        /// </summary>
        /// <param name="AuftrID"></param>
        /// <param name="bSent">true = Msg erzeugt, muss versendet werden</param>
        /// <param name="Status"></param>
        /// <param name="ErrText"></param>
        private static void pSetAuftragStatus(int AuftrID, bool bSent, int Status, string ErrText)
        {
            // Opens its own recordset for the order with this ID. If the order is not found,
            // nothing is written and the recordset is still closed.
            RecordSet rsAuftr = new RecordSet("SELECT * FROM Aufträge WHERE ID = " + AuftrID.ToString(), Global.Db);
            if (!rsAuftr.EOF)
            {
                rsAuftr.SetLong("Status", Status);
                if (bSent) rsAuftr.SetLong("Typ", 1);
                rsAuftr.SetValue("ErrText", ErrText);
                rsAuftr.SetValue("Datum", MibelixProcs.TodayHbci());
                rsAuftr.SetValue("Zeit", MibelixProcs.NowHbci());
                rsAuftr.Update();
            }
            rsAuftr.Close();
            rsAuftr = null;
        }

        /// <summary>
        /// Text verschlüsseln mit Platzhaltern
        /// </summary>
        /// <param name="sIn"></param>
        /// <param name="Start"></param>
        /// <param name="Ende"></param>
        /// <returns></returns>
        private static string HideString(string sIn, int Start = 0, int Ende = 0)
        {
            string ret;

            // Start is raised to at least 1 and Ende is clamped to the string length. When Start
            // is not less than the length, the input is returned unchanged.
            if (Start <= 0) Start = 1;
            if (Ende <= 0) Ende = sIn.Length;
            if (Ende > sIn.Length) Ende = sIn.Length;
            if (Start > 0 & Start < sIn.Length)
                ret = sIn.Substring(0, Start - 1) + new string('*', Ende - Start) + sIn.Substring(Ende);
            else
                ret = sIn;
            return ret;
        }
    }
}
