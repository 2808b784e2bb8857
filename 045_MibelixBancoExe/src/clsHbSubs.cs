/*
 * Builds German display text for pending bank orders from one row of an Aufträge record set, and
 * phrases standing-order intervals. It also runs the new-account workflow: a rights or demo-data
 * check, the account dialog, then HBCI setup, access synchronisation or EBICS initialisation, and
 * optionally balance queries for the new online accounts before sending. It further shows
 * institute messages (KIM) stored in the Daten table, computes a cut-off date 90 days before the
 * last transaction for hiding older ones, and detects new transactions by comparing the highest
 * transaction ID with the one kept on User. The methods keep no state of their own and read and
 * change the static User and Global objects, for example User.Konten, User.Db, Global.CurrentPage
 * and Global.MainWin.
 */
namespace Mibelix.Banco.Exe
    {
    using System;
    using System.Data;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Forms;

    using Mibelix.Banco.Parser;
    using Mibelix.Banco.Db;
    using Mibelix.Banco.Controls;
    using Mibelix.Banco.Option;
    using Mibelix.Banco.Procs;
    using Mibelix.Banco.Send;
    using Mibelix.Banco.Exe.Pages;
    using Mibelix.Banco.Exe.Forms;
    using frmKontoNeu = Mibelix.Banco.Exe.Forms.frmKontoNeu;
    using Mibelix.Banco.Export;



    /// <summary>
    /// Static helpers without fields; every call works through User, Global, the open database and
    /// the dialogs it creates.
    /// </summary>
    public static class clsHbSubs
        {
        /// <summary>
        /// gibt einen lesbaren String aus aus den DBWerten des aktuellen Datensatzes einer  DbAuftraege-Tabelle 
        /// ohne Vornamen des Empfängers (im Überweisungsmedium zweite Zeile),
        /// ohne Hinweis, dass der Auftrag noch bearbeitet wird (wenn Flag 32)
        /// </summary>
        public static string HbAuftragsText(RecordSet rs)
            {
            // Any exception from reading fields or formatting is shown in a message box titled
            // AuftragsText and turns into an empty string, so the caller always gets a string
            // back.
            try
                {
                string text;
                // Formatted amount and currency joined by one space; shared by most of the
                // transfer and bulk-order cases below.
                string sBetrag = MibelixProcs.FormatBetragOut(rs.GetValue("Betrag")) + " " + rs.GetValue("Währung");
                string sBEmpfName0 = rs.GetValue("Name");
                // Only the part DbSplitWert returns for index 1 goes into the sentence, while
                // sBEmpfName0 keeps the whole Name value for the cases that print it unchanged.
                string sName = " an " + clsDb.DbSplitWert(sBEmpfName0, 1);
                string sEmpfKonto = " auf Konto " + clsSepa.FormatIBAN(rs.GetValue("EmpfKonto"));
                string sVwz = " (" + clsDb.DbSplitWert(rs.GetValue("Vwz"), 1) + ")";
                string sDatum = rs.GetValue("AusfDatum");
                // Turnus means different things per order kind: the number of orders in bulk
                // orders, the ISIN/WKN switch for securities, the turnover type for DKBUM and the
                // interval count for standing orders.
                int iTurnus = rs.GetLong("Turnus");
                string sKennung = rs.GetValue("Kennung");

                // text starts as the plain segment text and sGvText gets ": " appended, so each
                // case picks either "segment am date: ..." (from text) or "segment: ..." (from
                // sGvText); a Kennung without a case returns the bare segment text.
                string sGvText = clsGVs.SegmentText(sKennung);

                text = sGvText;
                sGvText += ": ";
                switch (sKennung)
                    {
                    // Umsätze holen mit Richtung und Zeitraum
                    case "DKBUM":
                        // Turnus 1 gives savings turnovers and 2 credit turnovers; any other
                        // value, including 0, falls to loan turnovers.
                        if (iTurnus == 1)
                            text = "Spar-Umsätze abrufen"; // DKBUM dient auch dem Abruf von Spar-Umsätzen
                        else if (iTurnus == 2)
                            text = "Kredit-Umsätze abrufen"; // DKBUM dient auch dem Abruf von Kredit-Umsätzen
                        else
                            text = "Darlehens-Umsätze abrufen"; // dito
                        break;

                    case "DKKKU":
                        // An empty DatumVon means everything available; with only DatumVon the
                        // text says "ab", with both dates it gives a range, each converted from
                        // HBCI form for display.
                        if (rs.GetValue("DatumVon") == "")
                            text = "alle vorhandenen Kreditkarten-Umsätze holen";
                        else
                            if (rs.GetValue("DatumBis") == "")
                                text = "Kreditkarten-Umsätze ab " + MibelixProcs.ConvHbci2DateString(rs.GetValue("DatumVon")) + " holen";
                            else
                                text = "Kreditkarten-Umsätze vom " + MibelixProcs.ConvHbci2DateString(rs.GetValue("DatumVon")) + " bis " + MibelixProcs.ConvHbci2DateString(rs.GetValue("DatumBis")) + " holen";
                        break;


                    // Überweisungen
                    case "HKAUB": //  Auslandsüberweisung
                        // Plain transfer layout: "segment: amount an name auf Konto IBAN
                        // (purpose)".
                        text = sGvText + sBetrag + sName + sEmpfKonto + sVwz;
                        break;

                    case "HKAUP":
                        text = sGvText + sBetrag + sName + sEmpfKonto + sVwz;
                        break;


                    case "HKBME":
                        // Bulk order: the full Name value, then the total amount and the count
                        // from Turnus, e.g. Turnus 3 ends the text with "(3 Aufträge)".
                        text = sGvText + sBEmpfName0 + " " + sBetrag + " (" + iTurnus.ToString() + " Aufträge)";
                        break;


                    case "HKBML":
                        text = sGvText + sBetrag + " (" + iTurnus.ToString() + " Aufträge)";
                        break;


                    case "HKBSE":
                        // Dated order: builds on text without the colon, so the colon follows the
                        // execution date instead of the segment name.
                        text = text + " am " + MibelixProcs.ConvHbci2DateString(sDatum) + ": " + sBetrag + sName + sEmpfKonto + sVwz;
                        break;


                    case "HKBSL":
                        text = sGvText + sBetrag + sName + sEmpfKonto + sVwz;
                        break;


                    case "HKCAZ":
                        // Same date logic as DKKKU, but the dated variants keep the segment text
                        // as prefix instead of fixed wording.
                        if (rs.GetValue("DatumVon") == "")
                            text = "alle vorhandenen Kontoumsätze (CAMT) holen";
                        else
                            if (rs.GetValue("DatumBis") == "")
                                text = text + " ab " + MibelixProcs.ConvHbci2DateString(rs.GetValue("DatumVon"));
                            else
                                text = text + " vom " + MibelixProcs.ConvHbci2DateString(rs.GetValue("DatumVon")) + " bis " + MibelixProcs.ConvHbci2DateString(rs.GetValue("DatumBis"));
                        break;


                    case "HKCCM":
                        text = sGvText + sBEmpfName0 + " " + sBetrag + " (" + iTurnus.ToString() + " Aufträge)";
                        break;


                    case "HKCCS":
                    case "HKIPZ":
                        text = sGvText + sBetrag + sName + sEmpfKonto + sVwz;
                        break;

                    case "HKCDE":
                        // Standing order: " (ab " opens the bracket and suff closes it;
                        // ZeitEinheit "M" with Turnus 6 gives "(ab date jedes Halbjahr)".
                        string suff = " " + HbDATurnusText(rs.GetValue("ZeitEinheit"), iTurnus) + ")";
                        text = sGvText + sBetrag + sName + sEmpfKonto + " (ab " + MibelixProcs.ConvHbci2DateString(rs.GetValue("DatumVon")) + suff;
                        break;

                    case "HKCDL":
                        suff = " " + HbDATurnusText(rs.GetValue("ZeitEinheit"), iTurnus) + ")";
                        text = sGvText + sBetrag + sName + sEmpfKonto + " (ab " + MibelixProcs.ConvHbci2DateString(rs.GetValue("DatumVon")) + suff;
                        break;


                    case "HKCDN":
                        suff = " " + HbDATurnusText(rs.GetValue("ZeitEinheit"), iTurnus) + ")";
                        text = sGvText + sBetrag + sName + sEmpfKonto + " (ab " + MibelixProcs.ConvHbci2DateString(rs.GetValue("DatumVon")) + suff;
                        break;


                    case "HKCME":
                        text = sGvText + sBEmpfName0 + " " + sBetrag + " (" + iTurnus.ToString() + " Aufträge)";
                        break;


                    case "HKCML":
                        text = sGvText + sBetrag + " (" + iTurnus.ToString() + " Aufträge)";
                        break;


                    case "HKCSA":
                        text = sGvText + sBetrag + sName + sEmpfKonto + sVwz;
                        break;


                    case "HKCSE":
                        text = text + " am " + MibelixProcs.ConvHbci2DateString(sDatum) + ": " + sBetrag + sName + sEmpfKonto + sVwz;
                        break;


                    case "HKCSL":
                        text = sGvText + sBetrag + sName + sEmpfKonto + sVwz;
                        break;


                    case "HKCUM":
                        text = sGvText + sBetrag + sName + sEmpfKonto + sVwz;
                        break;


                    case "HKDDE":
                        text = text + " am " + MibelixProcs.ConvHbci2DateString(sDatum) + ": " + sBetrag + sName + sEmpfKonto + sVwz;
                        break;


                    case "HKDMC":
                        text = sGvText + sBEmpfName0 + " " + sBetrag + " (" + iTurnus.ToString() + " Aufträge)";
                        break;


                    case "HKDME":
                        text = sGvText + sBEmpfName0 + " " + sBetrag + " (" + iTurnus.ToString() + " Aufträge)";
                        break;


                    case "HKDML":
                        text = sGvText + sBetrag + " (" + iTurnus.ToString() + " Aufträge)";
                        break;


                    case "HKDSA":
                        text = sGvText + sBetrag + sName + sEmpfKonto + sVwz;
                        break;


                    case "HKDSC":
                        text = text + " am " + MibelixProcs.ConvHbci2DateString(sDatum) + ": " + sBetrag + sName + sEmpfKonto + sVwz;
                        break;


                    case "HKDSE":
                        text = text + " am " + MibelixProcs.ConvHbci2DateString(sDatum) + ": " + sBetrag + sName + sEmpfKonto + sVwz;
                        break;


                    case "HKDSL":
                        text = sGvText + sBetrag + sName + sEmpfKonto + sVwz;
                        break;


                    case "HKDSW":
                        text = sGvText + sBetrag + sName + sEmpfKonto + sVwz;
                        break;


                    case "HKEKA":
                        // A nonzero AusfTag is printed with "/" and the raw AusfDatum value; zero
                        // asks for the current statement.
                        if (rs.GetLong("AusfTag") != 0)
                            text = sGvText + rs.GetLong("AusfTag").ToString() + "/" + sDatum;
                        else
                            text = sGvText + "aktuellen Auszug";
                        break;


                    case "HKKAZ":
                        if (rs.GetValue("DatumVon") == "")
                            text = "alle vorhandenen Kontoumsätze holen";
                        else
                            if (rs.GetValue("DatumBis") == "")
                            text = text + " ab " + MibelixProcs.ConvHbci2DateString(rs.GetValue("DatumVon"));
                        else
                            text = text + " vom " + MibelixProcs.ConvHbci2DateString(rs.GetValue("DatumVon")) + " bis " + MibelixProcs.ConvHbci2DateString(rs.GetValue("DatumBis"));
                        break;


                    case "HKKDM":
                        text = sGvText + sBEmpfName0;
                        break;


                    case "HKPPD":
                        // EmpfKonto holds a phone number here, so it is shown raw without IBAN
                        // formatting.
                        text = sGvText + sBetrag + " auf Handynummer " + rs.GetValue("EmpfKonto");
                        break;


                    case "HKUEB":
                        text = sGvText + sBetrag + sName + sEmpfKonto + sVwz;
                        break;


                    case "HKUMB":
                        text = sGvText + sBetrag + sName + sEmpfKonto + sVwz;
                        break;


                    case "HKWPK":
                        // Ignores the segment text; Turnus 1 labels Memo as ISIN, any other value
                        // as WKN.
                        text = "Wertpapier-Kurs abfragen ";
                        if (iTurnus == 1) // iTurnus 1 = ISIN 2 = WKN
                            text += "ISIN ";
                        else
                            text += "WKN ";
                        text += rs.GetValue("Memo");
                        break;


                    case "HKWPO":
                        // Securities order: amount followed by the full Name value after "von".
                        text = sGvText + sBetrag + " von " + sBEmpfName0;
                        break;


                    case "HKWPS":
                        text = sGvText + sBetrag + " " + sBEmpfName0;
                        break;


                    case "HKWSD":
                        // Same ISIN/WKN switch as HKWPK, but prefixed with the segment text.
                        if (iTurnus == 1) // iTurnus 1 = ISIN 2 = WKN
                            text = sGvText + "ISIN ";
                        else
                            text = sGvText + "WKN ";
                        text += rs.GetValue("Memo");
                        break;

                    case "HKZDF":
                    case "HKZDL":
                    case "DKZDF":
                    case "DKZDL":
                        // Text keeps the segment name and appends total amount and order count
                        // from Turnus.
                        text = text + " mit Betrag " + sBetrag + " Anzahl Aufträge " + rs.GetLong("Turnus").ToString();
                        break;
                    }

                return text;
                }
            catch (Exception ex)
                {
                System.Windows.MessageBox.Show(ex.Message, "AuftragsText");
                return "";
                }
            }


        /// <summary>
        /// Maps a time unit and interval count to wording; units other than "M" and "W" return an
        /// empty string, which leaves HbAuftragsText with the suffix " )".
        /// </summary>
        public static string HbDATurnusText(string sZeiteinheit, int Turnus)
            {
            string sTurnus = "";
            switch (sZeiteinheit)
                {
                case "M":
                    // Months 1, 6 and 12 have fixed phrases; any other count is numbered, e.g. 3
                    // gives "jeden 3. Monat".
                    switch (Turnus)
                        {
                        case 1:
                            sTurnus = "jeden Monat";
                            break;

                        case 6:
                            sTurnus = "jedes Halbjahr";
                            break;

                        case 12:
                            sTurnus = "jedes Jahr";
                            break;

                        default:
                            sTurnus = "jeden " + Turnus.ToString() + ". Monat";
                            break;
                        }
                    break;

                case "W":
                    // Weeks: 1 gives "jede Woche", 2 gives "jede 2. Woche".
                    if (Turnus == 1)
                        sTurnus = "jede Woche";
                    else
                        sTurnus = "jede " + Turnus.ToString() + ". Woche";
                    break;
                }


            return sTurnus;
            }

        /// <summary>
        /// Asks whether to query the new accounts; on yes, balance queries are queued and sent, on
        /// no the new-account workflow starts again, so the two methods can call each other in a
        /// chain.
        /// </summary>
        public static void KontoAbfrageNeueKonten()
            {
            frmNeuesKontoAbruf frm = new frmNeuesKontoAbruf();
            frm.ShowDialog();
            if (frm.Result == true)
                {
                if (frm.Abruf)
                    {
                    // Opens Aufträge filtered to ID 0 as the record set that clsGVs.KontoAbfrage
                    // adds query rows to.
                    RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                    // The next free ID is computed once and passed by ref, so each KontoAbfrage
                    // call can move it on and rows for several accounts don't share an ID.
                    int ID = clsDb.FindLastID("Aufträge") + 1;

                    for (int i = 0; i < User.Konten.Items.Count; i++)
                        {
                        KontoDaten k = User.Konten.Items[i];
                        if (k.IsOnlineKonto)
                            {
                            // Only online accounts whose Saldo is still empty get a balance query.
                            if (k.Saldo == "")
                                {
                                clsGVs.KontoAbfrage(rs, k.KontoID, ref ID);
                                }
                            }
                        }
                    // The added rows are written and the set closed before sending starts.
                    rs.Update();
                    rs.Close();
                    clsSend.HbDoSend(true, true, false);
                    }

                else
                    {
                    NeuesKontoNeueBank(0);
                    }
                }
            }

        /// <summary>  
        /// Neues Konto
        /// </summary>
        public static void NeuesKontoNeueBank(int BankID = 0)
            {
            // Switches to the account management page unless no page is shown or it is already
            // that page.
            if (Global.CurrentPage != null && Global.CurrentPage is pageKontenverwaltung == false)
                clsPages.NavigateToPage(BralaLia.mibelixPages.Kontenverwaltung);
            bool bAbfrage = false;
            // Opens all bank rows or only the given bank; the KontoOnline case reads
            // SicherheitsModus from the row the set is positioned on.
            RecordSet rs = new RecordSet();
            // Account count before the dialog; a larger count afterwards shows that accounts were
            // added.
            int iCount = User.Konten.Items.Count;
            if (BankID == 0)
                rs.Open("SELECT * FROM BankDaten", User.Db);
            else
                rs.Open("SELECT * FROM BankDaten WHERE ID = " + BankID.ToString(), User.Db);

            // All further steps, including stopping and resetting the timer, run only when
            // CheckNeuesKonto allows a new account.
            if (CheckNeuesKonto())
                {
                clsTimer.Stop();

                frmKontoNeu frm = new frmKontoNeu();
                frm.KontoTyp = mibelixKontoTyp.Unknown; // alten Typ löschen
                frm.BankId = BankID;
                // Result is static, so it is reset to Cancel before the dialog; closing without a
                // choice matches no case below.
                frmKontoNeu.Result = frmKontoNeu.eResult.Cancel;
                frm.ShowDialog();
                clsPages.Refresh(Option.BralaLia.mibelixPages.Start);

                switch (frmKontoNeu.Result)
                    {
                    // bAbfrage marks the outcomes after which a balance query for the new accounts
                    // is offered.
                    case frmKontoNeu.eResult.HbciEinr:
                        HbciEinrichten();
                        bAbfrage = true;
                        break;

                    case frmKontoNeu.eResult.KontoOnline:
                        // At the chosen access (BankID, rs): PIN/TAN fetches parameters, other modes synchronise the access.
                        if ((HbSecModus)rs.GetLong("SicherheitsModus") == HbSecModus.PinTanOnline)
                            clsHbciAdmin.HbciAdmin("Param", BankID);
                        else
                            clsHbciAdmin.HbciAdmin("Sync0", BankID);

                        break;

                    case frmKontoNeu.eResult.Offline:
                        User.FillKonten();
                        if (Global.CurrentPage != null)
                            Global.CurrentPage.Aktualisiere();
                        Global.MainWin.RefreshKonten(true);
                        break;

                    case frmKontoNeu.eResult.PayPal:
                        User.FillKonten();
                        if (Global.CurrentPage != null)
                            Global.CurrentPage.Aktualisiere();
                        Global.MainWin.RefreshKonten(true);
                        bAbfrage = true;
                        break;

                    case frmKontoNeu.eResult.Ssc:
                        User.FillKonten();
                        if (Global.CurrentPage != null)
                            Global.CurrentPage.Aktualisiere();
                        Global.MainWin.RefreshKonten(true);
                        bAbfrage = true;
                        break;

                    case frmKontoNeu.eResult.Ebics:
                        // Accounts and pages are refreshed only when EBICS initialisation reports
                        // success.
                        if (clsEbics.EbicsAdmin(EbicsAdm.Initialize, 0))
                            {
                            User.FillKonten();
                            if (Global.CurrentPage != null)
                                Global.CurrentPage.Aktualisiere();
                            Global.MainWin.RefreshKonten(true);
                            bAbfrage = true;
                            }
                        break;
                    }


                // Only when accounts were added: the query is offered for the marked outcomes and
                // DataChanged is set in every such case.
                if (User.Konten.Items.Count > iCount)
                    {
                    if (bAbfrage)
                        {
                        KontoAbfrageNeueKonten();
                        }
                    User.DataChanged = true;
                    }
                clsTimer.Reset();
                }
            }


        /// <summary>  
        /// Neues Konto
        /// </summary>
        public static void NeuesOfflineKonto(mibelixKontoTyp KontoTyp)
            {
            frmKontoNeu frm = new frmKontoNeu();
            frm.KontoTyp = KontoTyp;
            frmKontoNeu.Result = frmKontoNeu.eResult.Cancel;
            frm.ShowDialog();
            switch (frmKontoNeu.Result)
                {
                case frmKontoNeu.eResult.Offline:
                    User.FillKonten();
                    Global.CurrentPage.Aktualisiere();
                    break;
                }
            }


        /// <summary>
        /// Demo data goes to its own dialog; otherwise, with the accounts right, up to two existing
        /// accounts always allow a new one, and from three on the bUpgrade or bZusätzlichesKonto
        /// function must be allowed.
        /// </summary>
        private static bool CheckNeuesKonto()
            {
            if (User.IsDemoDaten)
                {
                return CheckNeuesKontoDemoDaten();
                }

            if (BralaLia.Rechte.HasRightKonten())
                {
                if (User.Konten.Items.Count < 3)
                    return true;
                if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.bUpgrade, false))
                    return true;
                if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.bZusätzlichesKonto, true))
                    return true;
                }
            else
                {
                // Without the right a message is shown and false returned.
                BralaLia.MsgBox("Sie besitzen nicht die nötigen Rechte, um neue Konten einzurichten");
                }
            return false;
            }

        /// <summary>
        /// Returns true only if the dialog is confirmed with DemoDaten chosen; confirming without
        /// it switches the user through User.Change and returns false, so no account dialog opens
        /// on the demo data.
        /// </summary>
        private static bool CheckNeuesKontoDemoDaten()
            {
            frmDemoNeuesKonto frm = new frmDemoNeuesKonto();
            frm.Owner = Global.MainWin;

            frm.ShowDialog();
            if (frm.Result == true)
                {
                if (frm.DemoDaten)
                    return true;
                User.Change(Global.MainWin.ribbon);
                }
            return false;

            }


        public static void CheckNewKIM()
            {
            try
                {
                // Only runs when the NeueKIMMeldungen flag is set, and shows only messages whose
                // Flag is 0.
                if (BralaLia.GetFlag(BralaLia.mibelixFlags.NeueKIMMeldungen))
                    {

                    RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + ((int)mibelixDatenTyp.KIMNachr).ToString() + " AND Flag = 0", User.Db);
                    // State 1 is taken as an open record set; otherwise nothing is shown and the
                    // set is not closed here.
                    if (rs.State() == 1)
                        {
                        rs.MoveFirst();
                        // The dialog appears only if at least one message row exists.
                        if (rs.EOF == false)
                            {
                            frmKIM frm = new frmKIM(rs);
                            frm.ShowDialog();
                            }
                        rs.Close();
                        }
                    }
                }
            catch (Exception ex)
                {
                System.Windows.MessageBox.Show(ex.Message, "CheckNewKIM");
                }
            }


        public static void zeigeKIM()
            {
            try
                {
                // Lists every institute message, newest first, regardless of Flag.
                RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + ((int)mibelixDatenTyp.KIMNachr).ToString() + " ORDER BY Datum DESC", User.Db);
                if (rs.State() == 1)
                    {
                    rs.MoveFirst();
                    if (rs.EOF == true)
                        BralaLia.MsgBox("Es sind keine Meldungen eines Instituts vorhanden!");
                    else
                        {
                        frmKIM frm = new frmKIM(rs);
                        frm.ShowDialog();
                        // After the dialog the shown message count is updated.
                        clsAnzeige.ZeigeAnzahlNachrichten();
                        }
                    rs.Close();
                    }
                }
            catch (Exception ex)
                {
                System.Windows.MessageBox.Show(ex.Message, "zeigeKIM");
                }
            }


        /// <summary>
        /// Returns true with LastDatum set to the HBCI date 90 days before the last transaction
        /// date, unless bKeinen90Tage is allowed or the user ID is 999; then it returns false with
        /// an empty LastDatum.
        /// </summary>
        public static bool UmsDoHide(out string LastDatum)
            {
            LastDatum = "";
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.bKeinen90Tage, false) == false)
                {
                if (User.UserId != 999)  // DemoBanCo
                    {
                    // A year before 2000 is treated as not yet loaded; the date is then read from
                    // the database and kept on User for later calls.
                    if (User.LastUmsDatum.Year < 2000)
                        User.LastUmsDatum = GetMaxUmsDatum();
                    DateTime dt = User.LastUmsDatum.AddDays(-90);
                    LastDatum = MibelixProcs.ConvDate2Hbci(dt);
                    return true;
                    }
                }
            return false;
            }


        public static DateTime GetMaxUmsDatum()
            {
            RecordSet rs = new RecordSet();
            string stemp = rs.GetMax("Buchungsdatum", "Umsätze", User.Db).ToString();
            // An 8-character maximum is parsed as an HBCI date; any other length falls back to 30
            // days before today.
            if (stemp.Length == 8)
                return MibelixProcs.ConvHbci2Date(stemp);
            else
                return DateTime.Today.AddDays(-30);
            }


        public static int GetMaxUmsID()
            {
            RecordSet rs = new RecordSet();
            // Highest ID in UmsWithoutAdd, used by HasNewUms as the change marker.
            int ID = rs.GetMax("ID", "UmsWithoutAdd", User.Db);
            return ID;
            }


        public static bool HasNewUms()
            {
            int ID = GetMaxUmsID();
            // Reports new transactions when the maximum ID is 0 or differs from the stored one,
            // and stores it; stored 120 and maximum 125 give true, and a second call with 125
            // gives false.
            if (ID == 0 | ID != User.LastUmsId)
                {
                User.LastUmsId = ID;
                return true;
                }
            return false;
            }


        /// <summary>
        /// Runs the HBCI setup wizard and updates the application only when Start reports success.
        /// </summary>
        private static void HbciEinrichten()
            {
            Hbci.Einr.MibelixHbciEinr frmEinr = new Mibelix.Banco.Hbci.Einr.MibelixHbciEinr();
            if (frmEinr.Start(User.Db, Global.MainWin))
                {
                User.FillKonten();
                // If accounts exist but none is active (ID below 1), the first account becomes
                // active.
                if (User.Konten.Count > 0 && User.Konten.AktivKontoID < 1)
                    {
                    User.SetzeAktivesKonto(User.Konten.Items[0]);
                    }

                if (Global.CurrentPage != null)
                    {
                    // The overview page is not refreshed here; other pages are, then the display
                    // and account list.
                    if (Global.CurrentPage is pageUebersicht == false)
                        {
                        Global.CurrentPage.Aktualisiere();
                        }

                    }
                clsAnzeige.AktualisiereAnzeige(false);
                Global.MainWin.RefreshKonten(true);
                }
            }


        /// <summary>
        /// wird immer aufgerufen, wenn irgend ein Button geklickt wird (ausser NavigateTo...)
        /// es wird geprüft, ob am Installationsort irgend ein Konto eingerichtet wurde
        /// </summary>
        /// <returns> true, wenn kein Konto (@installation) gefunden wurde</returns>
        public static bool CheckKeinKonto()
            {
            // Demo data and archive never count as "no account".
            if (User.IsDemoDaten || User.Archiv )
                return false;
            // With no accounts the method returns true even when bank rows exist, and starts the
            // new-account workflow only when BankDaten has no row.
            if (User.Konten.Items.Count == 0)
                {
                RecordSet rs = new RecordSet("SELECT * FROM BankDaten", User.Db);
                rs.MoveFirst();
                if (rs.EOF)  // Bankverbindung noch nicht eingerichtet
                    {
                    NeuesKontoNeueBank(0);
                    }
                rs.Close();
                return true;
                }
            return false;
            }


        /// <summary>
        /// Konto-Combobox auf gewünschtes Konto setzen
        /// </summary>
        public static void SetzeCboKontoById(MibelixComboBox cboKonto, int KontoID)
            {
            // Selects the first item whose KontoID matches; items that aren't KontoDaten are
            // skipped and no match leaves the selection unchanged.
            for (int i = 0; i < cboKonto.Items.Count; i++)
                {
                KontoDaten k = cboKonto.Items[i] as KontoDaten;
                if (k != null)
                    {
                    if (KontoID == k.KontoID)
                        {
                        cboKonto.SelectedIndex = i;
                        break;
                        }
                    }
                }
            }
        }    public class KostenDaten
            {
            public int ID;
            public string Name;
            /// <summary>
            /// Returns Name, so lists and combo boxes display it.
            /// </summary>
            public override string ToString()
                {
                return Name;
                }
            }
    }
