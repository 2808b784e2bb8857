/*
 * Fetches PayPal balances and transactions for a bank's accounts and stores them. PayPalSend walks
 * each account, builds a PaypalWrapper with that account's API credentials, and works through the
 * account's statement orders of the requested status. HKKAZ rows fetch transactions, after a
 * balance first when one is needed. HKSAL rows fetch the balance, or are deleted when the account
 * already has one. Results set order status through PayPalSetStatus, balances are saved to the
 * account, and transactions become MibelixUmsatz rows plus separate fee rows written through
 * MibelixWriteToDB. The static mBanken lets the wrapper's progress callback see the cancel flag
 * while a send runs.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Paypal;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.NetClient
{
    static class clsPayPal
    {
        /// <summary>
        /// Set for the duration of PayPalSend so paypal_OnProgress can read CancelSend; it is
        /// cleared after each account and at the end.
        /// </summary>
        static clsBanken mBanken;

        /// <summary>
        /// Returns true once all accounts have been walked, including after a cancel. Any exception
        /// is logged, shown in a message box and turned into false. Anz numbers the orders across
        /// all accounts.
        /// </summary>
        public static bool PayPalSend(clsBankDaten Bank, int Status, clsBanken Banken)
        {
            try
            {
                int Anz = 0;
                mBanken = Banken;
                Log.ShowStatus("PayPal: " + Bank.AnzAuftr.ToString() + " Aufträge senden");
                clsCounter.AddFuncCount("PAY");
                Log.ShowAktion("Aufträge an " + Bank.BankName + " senden");

                foreach (KontoDaten Konto in Bank.Konten)
                {
                    // Reset for each account; a non-empty sSaldoDatum marks that this account's
                    // balance was already fetched in this run.
                    string sSaldoDatum = "";
                    string sSaldo = "";

                    Log.Add("_______________ PayPal  _________________");
                    Log.Add("  Konto: " + Konto.KontoNummer + " / " + Konto.KontoName);
                    // A fresh wrapper per account, so the wrapper log added after the loop covers
                    // only this account.
                    PaypalWrapper Paypal = new PaypalWrapper();
                    Paypal.OnProgress += paypal_OnProgress;
                    Paypal.Credentials = new Mibelix.Banco.Paypal.Credentials
                    {
                        ApiUsername = Konto.KontoNummer,
                        ApiPassword = Konto.ApiPassword,
                        ApiKey = Konto.ApiKey
                    };
                    // Only the lengths of the credentials are logged, not their values.
                    Log.Add("  ApiPassword = **** " + Konto.ApiPassword.Length.ToString());
                    Log.Add("  ApiKey      = **** " + Konto.ApiKey.Length.ToString());

                    Paypal.Details = Option.BralaLia.Flag.PayPalDetailsAbruf;
                    Log.Add("  Details-Abruf  = " + Paypal.Details.ToString());

                    //Schleife Aufträge des Bankkontos
                    RecordSet Auftr = new RecordSet("SELECT * FROM Aufträge WHERE KontoID = " + Konto.KontoID.ToString() + " AND Typ = " + ((int)eAuftr.Kontoauszug).ToString() + " AND Status = " + Status.ToString() + " ORDER BY Kennung DESC", Global.DbConn);

                    mBanken = Banken;
                    // Descending order on Kennung puts HKSAL rows before HKKAZ rows ('S' sorts
                    // after 'K'). The balance order therefore runs first, and later HKKAZ rows for
                    // the same account reuse its balance instead of fetching it again.
                    Auftr.MoveFirst();

                    while (!Auftr.EOF)
                    {
                        // Cancel is checked before each order. The break ends only this account's
                        // loop, so each remaining account stops at its first row.
                        if (Banken.CancelSend) break;
                        int iID = (int)Auftr.GetLong("ID");
                        string sKennung = Auftr.GetValue("Kennung");

                        Log.AddNewLine();
                        Anz++;
                        Log.Add("---#" + Anz.ToString() + "  Kennung = " + sKennung + "  ID = " + iID.ToString() + "---");
                        switch (sKennung)
                        {
                            case "HKKAZ":
                                {
                                    string Von = Auftr.GetValue("DatumVon");
                                    string Bis = Auftr.GetValue("DatumBis");
                                    Log.Add("  Von = " + Von);
                                    Log.Add("  Bis = " + Bis);
                                    // The balance is fetched ahead of the transactions only when
                                    // none exists yet for this account and the range is open or
                                    // ends today. AuftrID 0 keeps it from writing an order status.
                                    // Requests and Progress both rise so that the extra call
                                    // leaves the percentage consistent.
                                    if (PayPalNeedSaldo(Bis, sSaldoDatum))
                                    {
                                        PayPalSendSAL(Paypal, Konto, 0, ref sSaldoDatum, ref sSaldo);
                                        Banken.Progress++;
                                        Banken.Requests++;
                                        Global.ShowProgress(Banken);
                                    }
                                    Log.Add("HKKAZ: SaldoDatum = " + sSaldoDatum);
                                    // The balance is handed to the write only when one was fetched
                                    // and the range ends today; if Bis is yesterday, for example,
                                    // it is cleared even though an earlier HKSAL fetched it.
                                    if (string.IsNullOrEmpty(sSaldoDatum) || !PayPalUmsAbrufBisHeute(Bis)) sSaldo = "";
                                    // With this empty TimeStamp, PayPalSendKAZ takes the
                                    // date-range fetch.
                                    string TimeStamp = "";
                                    Log.Add("  Memo = " + TimeStamp);
                                    PayPalSendKAZ(Paypal, Konto, Von, Bis, iID, sSaldo, TimeStamp);
                                    break;
                                }
                            case "HKSAL":
                                {
                                    // A balance already fetched for this account makes the HKSAL
                                    // order redundant, so its row is deleted. Otherwise the
                                    // balance is fetched under the order's ID so that its status
                                    // is recorded.
                                    if (sSaldoDatum.Length != 0)
                                    {
                                        AuftragLoeschen(iID);
                                    }
                                    else
                                    {
                                        PayPalSendSAL(Paypal, Konto, iID, ref sSaldoDatum, ref sSaldo);
                                    }
                                    break;
                                }
                        }//Switch sKennung

                        // Progress advances once per order row, whichever Kennung it had.
                        Banken.Progress++;
                        Global.ShowProgress(Banken);

                        //Nächer Auftrag
                        Auftr.MoveNext();
                    }

                    Log.AddNewLine();
                    Log.Add("____PayPal-Log____");
                    Log.Add(Paypal.GetLog());
                    mBanken = null;
                }
                mBanken = null;
                Log.Add("PayPalSend beendet");
                return true;
            }
            catch (Exception e)
            {
                Log.Add("FEHLER: " + e.ToString());
                MessageBox.Show("Fehler beim PayPal-Abruf: " + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Shows the running record count and sets Cancel once the user cancels; this depends on
        /// mBanken being set, which holds only during PayPalSend.
        /// </summary>
        private static void paypal_OnProgress(object sender, Mibelix.Banco.Paypal.ProgressEventArgs e)
        {
            Log.ShowProgressLastRow("Bitte warten - Umsätze werden übermittelt. Bisher: " + e.Records.ToString());
            if (mBanken.CancelSend) e.Cancel = true;
        }

        /// <summary>
        /// The first result item carries the balance amount, date and time; they are saved to the
        /// account and returned through the refs. On failure the refs stay unchanged and false is
        /// returned. An order status is written only when AuftrID is positive.
        /// </summary>
        private static bool PayPalSendSAL(PaypalWrapper paypal, KontoDaten Konto, int AuftrID, ref string SaldoDatum, ref string Saldo)
        {
            Log.ShowStatus("PayPal-Saldo abrufen");
            PaypalResult Result = paypal.HoleSaldo();
            if (AuftrID > 0)
            {
                PayPalSetStatus(AuftrID, Result);
            }
            if (Result.Response == Response.Success)
            {
                Saldo = Result.Items[0].Betrag;
                SaldoDatum = Result.Items[0].BuchungsDatum;
                string SaldoZeit = Result.Items[0].BuchungsZeit;
                Log.Add("  Saldo: " + SaldoDatum + " " + Result.Items[0].Betrag);
                clsDb.SaveSaldoToKonto(Konto.KontoID, Saldo, SaldoDatum, SaldoZeit);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Picks the timestamp fetch or the date-range fetch. An exception from either is only
        /// logged and leaves Result null.
        /// </summary>
        private static bool PayPalSendKAZ(PaypalWrapper paypal, KontoDaten Konto, string Von, string Bis, int AuftrID, string Saldo, string TimeStamp)
        {
            Log.ShowStatus("PayPal-Umsätze abrufen");
            Log.Add("  Von: " + Von + " Bis: " + Bis);
            PaypalResult Result = null;
            if (paypal.Details)
            {
                Log.ShowProgress("Für jeden Umsatz werden zusätzlich die Details abgerufen");
            }
            Log.ShowProgress("Bitte warten - Umsätze werden übermittelt");

            if (!string.IsNullOrEmpty(TimeStamp))
            {
                try
                {
                    Log.Add("  paypal.HoleUmsaetzeByTimestamp : " + TimeStamp);
                    Result = paypal.HoleUmsaetzeByTimestamp(TimeStamp, "");
                }
                catch
                {
                    Log.Add("Catch bei paypal.HoleUmsaetzeByTimeStamp()");
                }
            }
            else
            {
                try
                {
                    Log.Add("  paypal.HoleUmsaetze");
                    Result = paypal.HoleUmsaetze(Von, Bis);
                }
                catch (Exception e)
                {
                    Log.Add("Catch bei paypal.HoleUmsaetze()");
                    Log.Add(e.Message);
                }
            }
            try
            {
                Log.ShowProgress("Antwort auswerten");
                // If the fetch threw, Result is null, so PayPalSetStatus returns early and the
                // Items access throws; the catch below logs this and returns false. An empty item
                // list returns false whatever the response status.
                PayPalSetStatus(AuftrID, Result);
                if (Result.Items.Count != 0)
                {
                    if (Result.Response == Response.Success || Result.Response == Response.WarningWithSuccess)
                    {
                        PayPalResultKAZ(Result, Saldo, Konto, TimeStamp);
                        return true;
                    }
                    else
                    {
                        Log.ShowProgress("Keine Umsätze übermittelt");
                        return false;
                    }
                }
                else
                {
                    Log.ShowProgress("Antwort leer");
                    return false;
                }
            }
            catch (Exception e)
            {
                Log.Add("UmsResult:Catch: " + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Receives write progress from MibelixWriteToDB and shows it as the last row, e.g. text
        /// plus "  42 %".
        /// </summary>
        public static void Callback(int Status, double pcnt, string Text)
        {
            try
            {
                Log.ShowProgressLastRow(Text + "  " + pcnt.ToString() + " %");
            }
            catch (Exception) { };
        }

        /// <summary>
        /// A response that is neither success nor warning-with-success keeps the Data0030 status
        /// and takes code and messages from the first item, e.g. short "S", long "L", code "X1"
        /// gives "S: L (X1)". Success gives "Auftrag erfolgreich (0010)". A null result returns
        /// after the " SetStatus" line, and ID 0 only shows the message without storing it.
        /// </summary>
        static void PayPalSetStatus(int ID, PaypalResult Result)
        {
            Log.Add(" SetStatus");
            int Status = (int)eResult.Data0030;
            string sMeld = "";
            string sCode = "";
            if (Result == null) return;

            Log.Add(" Status: " + Result.Response.ToString());
            if (Result.Response == Response.Success || Result.Response == Response.WarningWithSuccess)
            {
                Status = (int)eResult.Ok;
                sCode = "0010";
                sMeld = "Auftrag erfolgreich";
            }
            else
            {
                sCode = Result.Items[0].ErrorCode;
                sMeld = Result.Items[0].ErrorShortMessage;
                sMeld = sMeld + ": " + Result.Items[0].ErrorLongMessage;
            }
            if (sCode != "") sMeld = sMeld + " (" + sCode + ")";
            Log.ShowStatus(sMeld);

            if (ID != 0)
            {
                Log.Add(" Rückmeldung: " + sMeld);
                clsResult.SetAuftragStatus(ID, Status, sMeld, false, false);
            }
        }

        /// <summary>
        /// Requests a balance only while none is known for the account, and then only when the
        /// range is open or ends today.
        /// </summary>
        static bool PayPalNeedSaldo(string Bis, string SaldoDatum)
        {
            Log.Add("PayPalNeedSaldo: Bis/SaldoDatum = " + Bis + " / " + SaldoDatum);
            if (string.IsNullOrEmpty(SaldoDatum))
                return PayPalUmsAbrufBisHeute(Bis);
            else
                return false;
        }

        /// <summary>
        /// An empty Bis counts as today; otherwise Bis must match the TodayHbci string exactly, so
        /// both must use the same date format.
        /// </summary>
        static bool PayPalUmsAbrufBisHeute(string Bis)
        {
            if (string.IsNullOrEmpty(Bis)) return true;
            if (MibelixProcs.TodayHbci() == Bis)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A failed delete is shown in a message box and not rethrown, so the order loop goes on.
        /// </summary>
        static private void AuftragLoeschen(int ID)
        {
            try
            {
                Global.DbConn.Execute("DELETE FROM Aufträge WHERE ID=" + ID.ToString());
            }
            catch (Exception e)
            {
                MessageBox.Show("Fehler beim Löschen eines Auftrags: " + e.ToString());
            }
        }

        /// <summary>
        /// Converts each PayPal item into a transaction row, plus a fee row when a fee is present,
        /// and writes them all in one call together with the balance.
        /// </summary>
        static void PayPalResultKAZ(PaypalResult Result, string Saldo, KontoDaten Konto, string TimeStamp)
        {
            try
            {
                int Zaehler = 0;
                int Anz = 0;
                List<MibelixUmsatz> Daten = new List<MibelixUmsatz>();

                Log.Add(" Umsätze auswerten");
                Log.ShowProgress(Result.Items.Count.ToString() + " Umsätze gelesen");

                Log.ShowProgress("Umsätze übernehmen ");
                // The last row is refreshed every 50 items, i.e. at items 50, 100, 150 and so on.
                Zaehler = 50;
                Anz = 0;
                foreach (PaypalResultItem Item in Result.Items)
                {
                    Anz ++;
                    Zaehler --;
                    if (Zaehler <= 0)
                    {
                        Log.ShowProgressLastRow("Umsätze übernehmen " + Anz.ToString());
                        Zaehler = 50;
                    }

                    MibelixUmsatz Zeile = new MibelixUmsatz();
                    Zeile.Betrag.Wert = Item.Betrag;
                    Zeile.Betrag.Waehrung = Item.Waehrung;
                    Zeile.Buchungsdatum = Item.BuchungsDatum;
                    // Each item has a single date, which serves as both booking and value date.
                    Zeile.Wertstellungsdatum = Item.BuchungsDatum;
                    string s;
                    // Without a type only the status is used; with type "Payment" and status
                    // "Completed" the text is "Payment | Completed".
                    if (string.IsNullOrEmpty(Item.Typ))
                    {
                        s = Item.Status;
                    }
                    else
                    {
                        s = Item.Typ + " | " + Item.Status;
                    }
                    string sId = Item.BuchungsId;
                    if (string.IsNullOrEmpty(sId)) sId = "";
                    // Purpose lines are [Email, type/status, id] when an email is present and
                    // [type/status, id] otherwise.
                    if (string.IsNullOrEmpty(Item.Email))
                    {
                        Zeile.VWZ.Add(s);
                        Zeile.VWZ.Add(sId);
                    }
                    else
                    {
                        Zeile.VWZ.Add(Item.Email);
                        Zeile.VWZ.Add(s);
                        Zeile.VWZ.Add(sId);
                    }
                    // Subject and note are appended only under the same flag that set the
                    // wrapper's Details, and only when they are not blank.
                    if (Option.BralaLia.Flag.PayPalDetailsAbruf)
                    {
                        if (!string.IsNullOrWhiteSpace(Item.Details.Subject))
                        {
                            Zeile.VWZ.Add(Item.Details.Subject);
                            Log.Add(" Subject = " + Item.Details.Subject + " für " + Item.Name + " am " + Item.BuchungsDatum);
                        }
                        if (!string.IsNullOrWhiteSpace(Item.Details.Note))
                        {
                            Zeile.VWZ.Add(Item.Details.Note);
                            Log.Add(" Note = " + Item.Details.Note + " für " + Item.Name + " am " + Item.BuchungsDatum);
                        }
                    }
                    Zeile.Name.Add(Item.Name);
                    Zeile.Buchungstext = Item.Typ;
                    Zeile.Netto.Wert = Item.NettoBetrag;
                    Zeile.Gebuehr.Wert = Item.Gebuehr;
                    Zeile.Primanota = Item.BuchungsId;
                    // The first 16 characters of the timestamp go to Ref and the rest to BankRef,
                    // e.g. 20 characters split as 16 and 4; the string needs at least 16
                    // characters.
                    if (!string.IsNullOrEmpty(Item.PaypalTimestamp))
                    {
                        Zeile.Ref = Item.PaypalTimestamp.Substring(0, 16);
                        Zeile.BankRef = Item.PaypalTimestamp.Substring(16);
                    }
                    Zeile.Status = (int)eUmsatz.Umsatz;
                    Daten.Add(Zeile);
                    // A fee row is added only when the fee text is not empty and not "0,00". For
                    // example, "0,35" adds a second row with the fee as its amount, text "Gebühr",
                    // AuftID -1 and the same references.
                    if (!string.IsNullOrEmpty(Item.Gebuehr)) if (Item.Gebuehr != "0,00")
                    {
                        MibelixUmsatz Geb = new MibelixUmsatz();
                        Geb.Betrag.Wert = Item.Gebuehr;
                        Geb.Betrag.Waehrung = Item.Waehrung;
                        Geb.Buchungsdatum = Item.BuchungsDatum;
                        Geb.Wertstellungsdatum = Item.BuchungsDatum;
                        Geb.Buchungstext = Item.Typ;
                        Geb.Name.Add(Item.Name);
                        Geb.VWZ.Add(Item.Email);
                        Geb.VWZ.Add("Gebühr");
                        Geb.Buchungstext = "Gebühr";
                        Geb.AuftID = -1;
                        Geb.Primanota = Item.BuchungsId;
                        if (!string.IsNullOrEmpty(Item.PaypalTimestamp))
                        {
                            Geb.Ref = Item.PaypalTimestamp.Substring(0, 16);
                            Geb.BankRef = Item.PaypalTimestamp.Substring(16);
                        }
                        Daten.Add(Geb);
                    }

                }//foreach
                Log.Add(" Anzahl Umsätze: " + Daten.Count.ToString());
                Log.ShowProgress("Umsätze in Datenbank schreiben");
                // A null account or connection only raises a message box at this point.
                if (Konto == null || Global.DbConn == null)
                {
                    MessageBox.Show("Konto oder DB == null","PayPal");
                }
                MibelixWriteToDB MibelixWrite = new MibelixWriteToDB();
                // Routes the writer's progress reports to Callback for display.
                MibelixWrite.CallbackEvent += new MibelixWriteToDB.CallbackEventHandler(Callback);
                // An empty Saldo means no balance is handed over with the transactions.
                MibelixWrite.WritePayPalToDatabase(Konto.KontoID, Daten, Global.DbConn, Saldo);
                Log.Add(" Umsätze in Datenbank geschrieben");
                // The parser log is appended only when ParserLog was set by Global.Init.
                if (Global.ParserLog)
                {
                    Log.Add("---Parser-Protokoll---");
                    Log.Add(Mibelix.Banco.Parser.Logger.Log);
                }
                Log.Add(" Umsätze auswerten beendet");
            }
            catch (Exception e)
            {
                // Errors are shown and logged but not rethrown, so PayPalSendKAZ still returns
                // true after a failed write.
                MessageBox.Show(e.ToString(), "PayPal");
                Log.Add("PayPalResultKAZ:Catch: " + e.ToString());
            }
        }

    }
}
