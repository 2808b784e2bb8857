/*
 * Turns due scheduled payments (Bestand rows with Status 8, and due collective orders) into bank
 * orders at program start, and rewrites the Remind.dat file that lists each user's pending
 * scheduled orders. CheckManuellAuftraege drives this flow: for each due Bestand row,
 * DoManuellAuftrag either books straight into Umsätze for Dtaus-type accounts via DoOfflineBuchung
 * or inserts an Aufträge row. After that, one-off rows are deleted and recurring rows are moved
 * forward by DANextTermin. Due collective orders are inserted through clsSammel, then
 * WriteRemindDatei runs and a dialog offers to send. SEPA debit types are checked against a lead
 * date from clsSepa, and their mandate reference and creditor ID share the Memo field, split at a
 * tab.
 */
using System;
using System.IO;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.WpfControls;


namespace Mibelix.Banco.Exe
{
    public static class clsManuell
    {
        #region Einzel

        /// <summary>
        /// Erstelle einen Auftrag von einem Eintrag der Tabelle Bestand
        /// </summary>
        /// <param name="rsBestand">Bestand-RecordSet</param>
        /// <param name="bOffline">gibt an, ob der Auftrag für ein Offline-Konto angelegt wurde</param>
        /// <returns>true wenn ein Auftrag angelegt wurde</returns>
        public static bool DoManuellAuftrag(RecordSet rsBestand, out bool bOffline)
        {
            // Set before the try so the out value is defined even when an exception makes the
            // method return false.
            bOffline = false;
            try
            {
                bool bOK = false;
                // Only the row created by AddNew below is written through this recordset.
                RecordSet rsAuftrag = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                var konto = User.Konten.ItemByID(rsBestand.GetLong("KontoID"));
                // For an unknown account nothing is created and false is returned, so the caller
                // leaves the Bestand row as it is.
                if (konto != null)
                {
                    // Dtaus accounts are booked directly as turnover; the Aufträge recordset is
                    // then left unused but is still closed below.
                    if (konto.KontoTyp == mibelixKontoTyp.adDtaus)
                    {
                        bOK = DoOfflineBuchung(rsBestand);
                        bOffline = true;
                    }
                    else
                    {
                        string HKTag = "";
                        rsAuftrag.AddNew();
                        // The new ID is the highest existing ID plus one, for example 41 gives 42.
                        rsAuftrag.SetLong("ID", clsDb.FindLastID("Aufträge") + 1);
                        rsAuftrag.SetValue("EmpfKonto", rsBestand.GetValue("EmpfKonto"));
                        rsAuftrag.SetValue("EmpfBLZ", rsBestand.GetValue("EmpfBLZ"));
                        rsAuftrag.SetValue("Name", rsBestand.GetValue("Name"));
                        rsAuftrag.SetValue("Betrag", rsBestand.GetValue("Betrag"));
                        rsAuftrag.SetValue("Währung", rsBestand.GetValue("Währung"));
                        rsAuftrag.SetLong("BestandID", rsBestand.GetLong("ID"));
                        rsAuftrag.SetValue("Vwz", rsBestand.GetValue("Vwz"));
                        rsAuftrag.SetLong("KategorieID", rsBestand.GetLong("Kategorie"));
                        rsAuftrag.SetValue("TextSchl", rsBestand.GetValue("TextSchl"));
                        rsAuftrag.SetValue("Notiz", rsBestand.GetValue("Notiz"));

                        // Maps the type to a tag: LS or LA gives HKLAS, US or UA gives HKCCS, DS
                        // or EL uses the stored Kennung, and every other type gives HKCCS.
                        int t = rsBestand.GetLong("Typ");
                        if (t == (int)clsGV.ebAuftragsTyp.atLS || t == (int)clsGV.ebAuftragsTyp.atLA)
                            HKTag = "HKLAS";
                        else if (t == (int)clsGV.ebAuftragsTyp.atUS || t == (int)clsGV.ebAuftragsTyp.atUA)
                            HKTag = "HKCCS";
                        else if (t == (int)clsGV.ebAuftragsTyp.atDS || t == (int)clsGV.ebAuftragsTyp.atEL)
                        {
                            // A stored Kennung is used only when it is exactly five characters
                            // long; an empty value or one of, say, four characters becomes HKDSE.
                            HKTag = rsBestand.GetValue("Kennung");
                            if (string.IsNullOrWhiteSpace(HKTag))
                                HKTag = "HKDSE";
                            else if (HKTag.Length != 5)
                                HKTag = "HKDSE";
                            //Mandat
                            string glaeubID;
                            string mem = "";
                            if (!string.IsNullOrEmpty(rsBestand.GetValue("Memo"))) mem = rsBestand.GetValue("Memo");
                            // The memo holds the creditor ID before the first tab and the mandate
                            // reference after it; without a tab both come back empty.
                            rsAuftrag.SetValue("MandatsRef", GetMandatFromBestandMemo(mem, out glaeubID));
                            rsAuftrag.SetValue("GläubigerID", glaeubID);
                            rsAuftrag.SetValue("AusfDatum", rsBestand.GetValue("AusfDatum"));
                        }
                        else
                        {
                            HKTag = "HKCCS";
                        }
                        clsGVs.SetAuftrBaseData(rsAuftrag, HKTag, rsBestand.GetLong("KontoID"));
                        Log.Add("DoManuell: Online-Auftrag angelegt: " + HKTag);
                        // Saved only on the online path, after the tag-specific fields and the
                        // base data are set.
                        rsAuftrag.Update();
                        bOK = true;
                    }
                }
                // Reached on both paths, but not when an exception jumps to the catch.
                rsAuftrag.Close();
                return bOK;
            }
            catch (Exception ex)
            {
                // Errors are shown to the user and reported as false, so CheckManuellAuftraege
                // neither counts nor deletes the row.
                MessageBox.Show(ex.Message, "DoManuellAuftrag");
                return false;
            }
        }
        #endregion

        #region Init

        /// <summary>
        /// überprüft und erstellt beim Programmstart die fälligen manuellen Aufträge
        /// </summary>
        /// <returns></returns>
        public static bool CheckManuellAuftraege()
        {
            string sAusfDatum;
            long ID; //BestandsID
            // Online orders; a non-zero value later opens the new-orders dialog.
            int NAnz = 0; //Anzahl manuell erstellter Online-Aufträge
            // Offline bookings; counted only for the information message.
            int AAnz = 0; //Anzahl für Offline-Konten erstellter Aufträge (für Msg-Box)
            bool bDelete;
            bool bResult = false;

            Log.Add("CheckManuellAuftraege Start");
            DateTime dA;
            try
            {
                // Uses the same Status 8 filter that WriteRemindDatei uses to build the reminder
                // entries.
                RecordSet rsBestand = new RecordSet("SELECT * FROM Bestand WHERE Status = 8", User.Db);
                rsBestand.MoveFirst();
                while (!rsBestand.EOF)
                {
                    // True means the cursor is advanced at the end of this pass; it is set false
                    // after a delete so MoveNext is skipped for that row.
                    bDelete = true;
                    sAusfDatum = rsBestand.GetValue("AusfDatum");
                    dA = MibelixProcs.ConvHbci2Date(sAusfDatum);
                    int Typ = rsBestand.GetLong("Typ");
                    // For DS and EL, the due check uses the date returned by
                    // SEPAGetManuellVorlaufDatum from the Kennung and the mandate's sequence, not
                    // the stored execution date.
                    if (Typ == (int)clsGV.ebAuftragsTyp.atDS || Typ == (int)clsGV.ebAuftragsTyp.atEL)
                    {
                        string sGBT = rsBestand.GetValue("Memo");
                        string seq = pGetSequenzFromBestandMemo(sGBT);
                        dA = clsSepa.SEPAGetManuellVorlaufDatum(dA, rsBestand.GetValue("Kennung"), seq);
                    }

                    // Rows dated in the future produce no order and are simply passed over.
                    if (dA <= DateTime.Today)
                    {
                        ID = rsBestand.GetLong("ID");
                        // If creation fails, the row is left unchanged and the loop moves on.
                        if (DoManuellAuftrag(rsBestand, out bool offAuftrag))
                        {
                            if (offAuftrag) AAnz++; else NAnz++;

                            // The non-short-circuit | gives the same result as || here. TS, LA, UA
                            // and EL are always one-off, so the row is deleted once its order
                            // exists.
                            if (Typ == (int)clsGV.ebAuftragsTyp.atTS | Typ == (int)clsGV.ebAuftragsTyp.atLA
                                | Typ == (int)clsGV.ebAuftragsTyp.atUA | Typ == (int)clsGV.ebAuftragsTyp.atEL)
                            {
                                //einmalige Aufträge
                                rsBestand.Delete(true);
                                bDelete = false;
                            }
                            else if (Typ == (int)clsGV.ebAuftragsTyp.atTU | Typ == (int)clsGV.ebAuftragsTyp.atLS
                                | Typ == (int)clsGV.ebAuftragsTyp.atUS | Typ == (int)clsGV.ebAuftragsTyp.atDS)
                            {
                                // Recurring types with Turnus 0 are treated as one-off and
                                // deleted.
                                if (rsBestand.GetLong("Turnus") == 0)
                                {
                                    //einmalige Aufträge
                                    rsBestand.Delete(true);
                                    bDelete = false;
                                }
                                else
                                {
                                    Log.Add("   DANextTermin " + MibelixProcs.ConvDate2String(dA));
                                    // bDelete receives DANextTermin's Deleted flag, so MoveNext
                                    // runs at the end of this pass only when that call reports the
                                    // row deleted.
                                    DANextTermin(rsBestand, out bDelete);
                                }
                            }
                            else
                            {
                                // An unrecognised type is logged and its row is deleted, after the
                                // order has already been created.
                                Log.Add("!! Unbekannter Typ = " + Typ.ToString() + " Auftrag wird gelöscht!!");
                                rsBestand.Delete(true);
                                bDelete = false;
                            }
                        }
                    }
                    // Advances only when bDelete is true, following the rule the inline note gives
                    // for deleted rows.
                    if (bDelete) rsBestand.MoveNext(); //dann löschen nicht vorziehn
                }
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message, "CheckManuellAuftraege: Bestand"); }

            Log.Add(" CheckManuellAuftraege Sammel");
            //bestehende Sammler 
            try
            {
                // Only collective orders with a non-zero Turnus and Status 0 are checked.
                RecordSet rsSammler = new RecordSet("SELECT * FROM Sammelaufträge " + "WHERE Turnus <> 0 AND Status = " + 0.ToString(), User.Db);
                if (rsSammler.State() == RecordSet.mibelixDbState.adStateOpen)
                {
                    while (!rsSammler.EOF)
                    {
                        dA = MibelixProcs.ConvHbci2Date(rsSammler.GetValue("AusfDatum"));
                        var kennung = rsSammler.GetValue("Kennung");
                        // For HKBME, HKDME and HKDMC, the due date is shifted by the SEPA lead
                        // time using the row's Sequenz.
                        if (kennung == "HKBME" | kennung == "HKDME" | kennung == "HKDMC")
                        {
                            var sequenz = rsSammler.GetValue("Sequenz");
                            dA = clsSepa.SEPAGetManuellVorlaufDatum(dA, kennung, sequenz);
                        }

                        if (dA <= DateTime.Today)
                        {
                            // Each due collective order counts as one online order for the dialog.
                            ++NAnz;
                            clsSammel.AuftragEinfügen(rsSammler, 0);
                            // A negative Turnus is set to 0 after insertion, which removes the row
                            // from this query and from the Remind.dat selection on later runs.
                            if ((long)rsSammler.GetLong("Turnus") < 0)
                            {
                                rsSammler.SetLong("Turnus", (int)0);
                                rsSammler.Update();
                            }
                        }
                        rsSammler.MoveNext();
                    }
                }
                rsSammler.Close();
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message, "CheckManuellAuftraege: Sammel"); }

            // Runs after both loops, so the file reflects the dates moved forward and the rows
            // deleted above.
            WriteRemindDatei();
            
            Log.Add(" CheckMultiPay");
            clsSammel.CheckMultipayFaelligkeit();

            Log.Add(" CheckManuellAuftraege Anz=" + NAnz.ToString());
            // Offline bookings are already in Umsätze, so they are only reported.
            if (AAnz > 0)
            {
                //Auftrag wurde für ein Offline-Konto gemacht
                BralaLia.MsgBox("Es wurde(n) " + AAnz.ToString() + " manuelle Buchung(en) auf Offline-Konten automatisch angelegt");
            }

            // The dialog appears only when online orders were created; bResult becomes true only
            // if the user chooses to go to the orders page.
            if (NAnz > 0)
            {
                var frm = new Forms.frmAuftragNeu();
                frm.Anzahl = NAnz;
                frm.ShowDialog();
                if (frm.SendNow)
                {
                    Log.Add(" CheckManuellAuftraege SendNow");
                    // HbDoSend returning false shows a hint that unsent orders remain in the order
                    // list.
                    if (!clsSend.HbDoSend(true, false, false))
                        BralaLia.MsgBox("Die Aufträge, die nicht gesendet werden konnten, befinden sich in der Auftragsliste.");
                }
                clsGVs.NeueAuftraegeOK(false);
                if (frm.GotoAuftraege)
                {
                    Log.Add(" CheckManuellAuftraege GotoAufträge");
                    clsPages.NavigateToPage(BralaLia.mibelixPages.pAuftraege);
                    bResult = true;
                }

                User.DataChanged = true;
                clsAnzeige.ZeigeAnzahlAufträge();
            }
            Log.Add(" CheckManuellAuftraege Result = " + bResult.ToString());
            return bResult;
        }

        /// <summary>
        /// Moves a recurring Bestand row's execution date forward by Turnus months (ZeitEinheit M)
        /// or Turnus weeks (W) and saves it. If the new date passes Letztmals, it asks whether to
        /// delete the row. AddMonths clamps to the month's length, so a start on day 31 plus one
        /// month lands on the last day of a shorter month.
        /// </summary>
        public static void DANextTermin(RecordSet rsBestand, out bool Deleted)
        {
            Deleted = false;
            try
            {
                DateTime dAusf = MibelixProcs.ConvHbci2Date(rsBestand.GetValue("AusfDatum"));
                int Tag_Monat;
                string sZeiteinheit = rsBestand.GetValue("ZeitEinheit").Trim();
                Tag_Monat = rsBestand.GetLong("Turnus");
                if (sZeiteinheit == "M")
                {
                    dAusf = dAusf.AddMonths((int)Tag_Monat);
                    rsBestand.SetValue("AusfDatum", MibelixProcs.ConvDate2Hbci(dAusf));
                    rsBestand.Update();
                    Deleted = false;
                }
                else if (sZeiteinheit == "W")
                {
                    // With Turnus 2, for example, the date moves forward 14 days.
                    dAusf = dAusf.AddDays(Tag_Monat * 7);
                    rsBestand.SetValue("AusfDatum", MibelixProcs.ConvDate2Hbci(dAusf));
                    rsBestand.Update();
                    Deleted = false;
                }
                else
                {
                    // Any other unit only shows a message; the date is not changed, but the
                    // Letztmals check below still runs on the old date.
                    BralaLia.MsgBox("Ungültige Zeiteinheit: " + sZeiteinheit, "DANextTermin");
                }

                // An empty Letztmals means the order has no end date.
                if (rsBestand.GetValue("Letztmals") != "")
                {
                    if (dAusf > MibelixProcs.ConvHbci2Date(rsBestand.GetValue("Letztmals")))
                    {
                        string strKonto = User.Konten.ItemByID(rsBestand.GetLong("KontoID")).KontoName;

                        // Answering No keeps the row with its advanced date, and Deleted stays
                        // false.
                        if (BralaLia.MsgBox("Der manuelle Dauerauftrag an " + clsDb.DbSplitWert(rsBestand.GetValue("Name"), 1) + ", Betrag " + rsBestand.GetValue("Betrag") + " für das Konto " + strKonto + " hat sein letztes Ausführungsdatum erreicht." + "\nSoll er nach letztmaliger Ausführung gelöscht werden?", "Manueller Auftrag", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            rsBestand.Delete(true);
                            Deleted = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message, "DANextTermin"); }
        }

        #endregion


        /// <summary>
        /// Reads the Remind value from a per-user registry key whose name ends in 10.
        /// Registry.GetValue returns null when the key is missing and "" when only the value is
        /// missing, and the caller's IsNullOrWhiteSpace check covers both cases.
        /// </summary>
        private static string USBRemindPath
        {
            get
            {
                var key = "HKEY_CURRENT_USER\\SOFTWARE\\MIBELIX AG\\MIBELIX-BanCo" + 10.ToString();
                string path = (string)Microsoft.Win32.Registry.GetValue(key, "Remind", "");
                return path;
            }
        }

        /// <summary>
        /// schreibt die Remind.dat mit den Zeitschaltungsaufträgen des aktuellen Benutzers neu
        /// </summary>
        public static void WriteRemindDatei()
        {
            try
            {
                string[] felder;
                string sDatum;
                // The default folder is the app-data path. In the USB version the registry path
                // plus a backslash is used instead, and nothing is written when no path is
                // configured.
                string path = Global.PathAppData;
                Log.Add(" WriteRemindDatei Start");
                Log.Add("  für User " + User.UserId.ToString() + " " + User.UserName);
                if (BralaLia.IsUSBVersion)
                {
                    Log.Add("  USB-Version");
                    path = USBRemindPath;
                    Log.Add("  Path = <" + path + ">");
                    if (string.IsNullOrWhiteSpace(path))
                    {
                        Log.Add("  lokaler Reminder nicht installiert -> EXIT");
                        return;
                    }
                    path += "\\";
                }
                Log.Add("  Remind.dat-Path = " + path);
                DateTime dA;
                string kennung;
                // New content goes to Remind.dat.new first and replaces Remind.dat only at the
                // end, so the old file is kept until the new one is complete.
                using (var sw = new StreamWriter(path + "Remind.dat.new"))
                {
                    if (!File.Exists(path + "Remind.dat"))
                    {
                        Log.Add("  alte Remind.dat nicht vorhanden");
                    }
                    else
                    {
                        Log.Add("  alte Remind.dat einlesen");
                        using (var sr = new StreamReader(path + "Remind.dat"))
                        {
                            string zeile = sr.ReadLine();
                            while (zeile != null)
                            {
                                felder = zeile.Split(';');
                                // Lines with more than five fields and a non-empty user field that
                                // belongs to another user are copied. The current user's lines are
                                // dropped and rebuilt below, and shorter lines are dropped.
                                if (felder.Length > 5)
                                {
                                    //Einträge anderer Benutzer übernehmen
                                    if (felder[2] != "" && felder[2] != User.UserId.ToString())
                                    {
                                        sw.WriteLine(zeile);
                                    }
                                }
                                zeile = sr.ReadLine();
                            }
                        }
                    }

                    Log.Add("  Bestand-Tabelle");
                    RecordSet rsBestand = new RecordSet("SELECT * FROM Bestand WHERE Status = 8", User.Db);
                    rsBestand.MoveFirst();
                    while (!rsBestand.EOF)
                    {
                        sDatum = rsBestand.GetValue("AusfDatum");
                        int kontoID = rsBestand.GetLong("KontoID");
                        Log.Add("  Datum = " + sDatum + " / KontoID = " + kontoID.ToString() + " / KontoAktiv = " + User.Konten.Exists(kontoID).ToString());
                        // Rows whose account is not in User.Konten get no entry.
                        if (User.Konten.Exists(kontoID))
                        {
                            int Typ = rsBestand.GetLong("Typ");
                            // These types are written with their stored execution date and their
                            // Typ.
                            if (Typ == (int)clsGV.ebAuftragsTyp.atTU | Typ == (int)clsGV.ebAuftragsTyp.atLS
                                | Typ == (int)clsGV.ebAuftragsTyp.atLA | Typ == (int)clsGV.ebAuftragsTyp.atTS
                                | Typ == (int)clsGV.ebAuftragsTyp.atUS | Typ == (int)clsGV.ebAuftragsTyp.atUA)
                            {
                                sw.WriteLine(MakeEntry(sDatum, "B", rsBestand.GetLong("ID"), Typ));
                            }
                            else if (Typ == (int)clsGV.ebAuftragsTyp.atDS | Typ == (int)clsGV.ebAuftragsTyp.atEL)
                            {
                                // For DS and EL the lead date is written instead; an empty Kennung
                                // defaults to HKDSE, with no five-character check as in
                                // DoManuellAuftrag.
                                dA = MibelixProcs.ConvHbci2Date(sDatum);
                                string seq = pGetSequenzFromBestandMemo(rsBestand.GetValue("Memo"));
                                kennung = "HKDSE";
                                if (!string.IsNullOrWhiteSpace(rsBestand.GetValue("Kennung"))) kennung = rsBestand.GetValue("Kennung");
                                dA = clsSepa.SEPAGetManuellVorlaufDatum(dA, kennung, seq);
                                sDatum = MibelixProcs.ConvDate2Hbci(dA);
                                Log.Add("  Datum SEPALasVorlauf = " + sDatum);
                                sw.WriteLine(MakeEntry(sDatum, "B", rsBestand.GetLong("ID"), Typ));
                            }
                        }
                        rsBestand.MoveNext();
                    }
                    rsBestand.Close();

                    Log.Add("  Sammelaufträge");
                    RecordSet rsSammler = new RecordSet("SELECT * FROM Sammelaufträge WHERE Status = 0 AND Turnus <> 0", User.Db);
                    if (rsSammler.State() == RecordSet.mibelixDbState.adStateOpen)
                    {
                        while (!rsSammler.EOF)
                        {
                            sDatum = rsSammler.GetValue("AusfDatum");
                            if (User.Konten.Exists(rsSammler.GetLong("KontoID")))
                            {
                                kennung = rsSammler.GetValue("Kennung");
                                int art;
                                // art is 0 for HKSUB, HKCME and HKCCM and 1 otherwise; it is
                                // written as the type field of the S entries.
                                if (kennung == "HKSUB" | kennung == "HKCME" | kennung == "HKCCM") art = 0; else art = 1;
                                if (kennung == "HKDME" | kennung == "HKBME" | kennung == "HKDMC")
                                {
                                    dA = MibelixProcs.ConvHbci2Date(sDatum);
                                    string sequenz = rsSammler.GetValue("Sequenz");
                                    dA = clsSepa.SEPAGetManuellVorlaufDatum(dA, kennung, sequenz);
                                    sDatum = MibelixProcs.ConvDate2Hbci(dA);
                                }
                                sw.WriteLine(MakeEntry(sDatum, "S", rsSammler.GetLong("ID"), art));
                            }
                            else
                            {
                                Log.Add("  Konto inaktiv : Datum = " + sDatum + " / KontoID = " + rsSammler.GetLong("KontoID").ToString());
                            }
                            rsSammler.MoveNext();
                        }
                    }
                }

                Log.Add("  Datei kopieren");
                // Rotation order: remove .old, rename the current file to .old, then rename .new.
                // File.Move fails when the target exists, which is why the old copy is deleted
                // first.
                if (File.Exists(path + "Remind.dat.old")) File.Delete(path + "Remind.dat.old");
                if (File.Exists(path + "Remind.dat")) File.Move(path + "Remind.dat", path + "Remind.dat.old");
                if (File.Exists(path + "Remind.dat.new"))
                {
                    Log.Add("  Remind.dat.new umbenennen");
                    File.Move(path + "Remind.dat.new", path + "Remind.dat");
                }
                Log.Add(" WriteRemindDatei Ende");
            }
            catch (Exception ex)
            {
                // The full exception text is both logged and shown, and the files are left in
                // whatever state the failure reached.
                Log.Add("WriteRemindDatei : " + ex.ToString());
                MessageBox.Show(ex.ToString(), "WriteRemindDatei");
            }
        }
        
        /// <summary>
        /// hängt einen Datensatz an die Remind.dat an (wird für jeden Zeitschaltungsauftrag aufgerufen)
        /// </summary>
        /// <param name="Datum">Ausführungstag-String</param>
        /// <param name="art">Einzel- oder Sammelauftrag = S</param>
        /// <param name="ID">Bestand-ID bzw. Sammelauftrags-ID</param>
        /// <param name="Typ">Auftragstyp</param>
        /// <returns></returns>
        private static string MakeEntry(string Datum, string art, long ID, long Typ)
        {
            string[] data = new string[7];
            data[0] = "H";
            data[1] = Datum;
            data[2] = User.UserId.ToString();
            data[3] = art;
            data[4] = Convert.ToString(ID);
            data[5] = Convert.ToString(Typ);
            data[6] = User.UserName;
            
            Log.Add("  Eintrag geschrieben: Art=" + art + " ID=" + ID.ToString() );
            return string.Join(";", data);
        }

        #region DoOfflineBuchung

        /// <summary>
        /// Diese Funktion wird für manuell angelegte Zahlungen für Offline-Konten ausgeführt
        /// </summary>
        /// <param name="rsBestand">angelegter Bestand (als Auftrag)</param>
        /// <returns>true, wenn Buchung erfolgreich</returns>
        public static bool DoOfflineBuchung(RecordSet rsBestand)
        {
            try
            {
                string ausfDatum;
                RecordSet rsDtaus = new RecordSet("SELECT * FROM Umsätze WHERE ID = 0", User.Db);
                rsDtaus.AddNew();
                // Uses the same highest-ID-plus-one scheme as the order rows.
                rsDtaus.SetLong("ID", clsDb.FindLastID("Umsätze") + 1);
                rsDtaus.SetLong("LeseStatus", (int)1);
                var KontoID = rsBestand.GetLong("KontoID");
                rsDtaus.SetLong("KontoID", KontoID);
                rsDtaus.SetValue("BLZ_Konto", rsBestand.GetValue("EmpfBLZ"));
                rsDtaus.SetValue("KontoNummer", rsBestand.GetValue("EmpfKonto"));
                rsDtaus.SetValue("KontoWährung", "");
                rsDtaus.SetValue("Name", rsBestand.GetValue("Name"));
                rsDtaus.SetValue("Betrag", rsBestand.GetValue("Betrag"));
                rsDtaus.SetValue("Währung", rsBestand.GetValue("Währung"));
                rsDtaus.SetValue("Vwz", rsBestand.GetValue("Vwz"));
                ausfDatum = rsBestand.GetValue("AusfDatum");
                // The booking, value and evaluation dates all take the scheduled execution date.
                rsDtaus.SetValue("Buchungsdatum", ausfDatum);
                rsDtaus.SetValue("WertstellungsDatum", ausfDatum);
                rsDtaus.SetValue("AuswDatum", ausfDatum);
                rsDtaus.SetValue("Buchungstext", "Offline-Buchung");
                // The booking ID is derived per account and execution date.
                rsDtaus.SetValue("BuchungsID", clsDb.GetNextBuchungsID(KontoID, ausfDatum));
                rsDtaus.SetLong("Status", (int)4);
                rsDtaus.SetLong("Kategorie", rsBestand.GetLong("Kategorie"));
                rsDtaus.SetValue("Notiz", rsBestand.GetValue("Notiz"));
                rsDtaus.Update();
                // Balances are recalculated from the execution date onward, then the account list
                // is reloaded so the new balance is visible.
                MibelixProcs.UmsBerechneSaldoAb(KontoID, User.Db, ausfDatum);
                User.FillKonten();
                return true;
            }
            catch (Exception ex)
            {
                // On failure false is returned; the caller then neither counts nor deletes the
                // Bestand row.
                MessageBox.Show(ex.Message, "modManuell: DoOfflineBuchung");
                return false;
            }
        }
        #endregion

        #region SendManuellAuftrag
        /// <summary>
        /// Diese Funktion wird für als verfügbar angelegte Auftragsarten ausgeführt,
        ///     wenn die Start-Funkton versagt hat
        /// </summary>
        /// <param name="rsBestand">Zu löschender/aktualiserender Bestands-Record</param>
        /// <param name="bOnlineDA">Fehler des DA nur lokal:true, Onlinefehler=false</param>
        /// <returns>true, wenn Erfolg</returns>
        public static bool SendManuellAuftrag(RecordSet rsBestand, bool bOnlineDA)
        {
            try
            {
                RecordSet rsAuftrag = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                rsAuftrag.AddNew();
                rsAuftrag.SetLong("ID", clsDb.FindLastID("Aufträge") + 1);
                var KontoID = rsBestand.GetLong("KontoID");
                rsAuftrag.SetValue("EmpfKonto", rsBestand.GetValue("EmpfKonto"));
                rsAuftrag.SetValue("EmpfBLZ", rsBestand.GetValue("EmpfBLZ"));
                rsAuftrag.SetValue("Name", rsBestand.GetValue("Name"));
                rsAuftrag.SetValue("Betrag", rsBestand.GetValue("Betrag"));
                rsAuftrag.SetValue("Währung", rsBestand.GetValue("Währung"));
                rsAuftrag.SetLong("BestandID", rsBestand.GetLong("ID"));
                rsAuftrag.SetValue("Vwz", rsBestand.GetValue("Vwz"));
                rsAuftrag.SetLong("KategorieID", rsBestand.GetLong("Kategorie"));
                rsAuftrag.SetValue("TextSchl", rsBestand.GetValue("TextSchl"));
                rsAuftrag.SetValue("EndToEndId", rsBestand.GetValue("EndToEndId"));
                rsAuftrag.SetValue("AusfDatum", rsBestand.GetValue("AusfDatum"));
                rsAuftrag.SetValue("ZeitEinheit", rsBestand.GetValue("ZeitEinheit"));
                rsAuftrag.SetLong("Turnus", (int)rsBestand.GetLong("Turnus"));
                int iAusftag;
                // AusfTag is copied first and replaced below only for monthly orders whose value
                // is outside 1 to 99.
                iAusftag = rsBestand.GetLong("AusfTag");
                rsAuftrag.SetLong("AusfTag", iAusftag);
                // In that case the day comes from the characters at positions 6 and 7 of the
                // stored date string; a shorter string throws and ends in the catch, which returns
                // false.
                if (iAusftag < 1 | iAusftag > 99)
                {
                    if (rsBestand.GetValue("ZeitEinheit") == "M")
                        rsAuftrag.SetLong("AusfTag", MibelixProcs.StringToInt((string)rsBestand.GetValue("AusfDatum").Substring(6, 2)));
                }
                rsAuftrag.SetValue("DatumVon", rsBestand.GetValue("Erstmals"));
                rsAuftrag.SetValue("DatumBis", rsBestand.GetValue("Letztmals"));
                int t = rsBestand.GetLong("Typ");
                string HKTag = "";
                // TU gives HKDAE when bOnlineDA is set, otherwise HKTUE. TS gives HKTUE, CTU gives
                // HKCDE or HKCSE, and CTS gives HKCSE. Every other type is treated as a debit with
                // Kennung or HKDSE plus mandate data.
                if (t == (int)clsGV.ebAuftragsTyp.atTU)
                { //Terminüberweisung
                    if (bOnlineDA) HKTag = "HKDAE"; else HKTag = "HKTUE";
                }
                else if (t == (int)clsGV.ebAuftragsTyp.atTS)
                    HKTag = "HKTUE";
                else if (t == (int)clsGV.ebAuftragsTyp.atCTU)
                {
                    if (bOnlineDA) HKTag = "HKCDE"; else HKTag = "HKCSE";
                }
                else if (t == (int)clsGV.ebAuftragsTyp.atCTS)
                    HKTag = "HKCSE";
                else
                {
                    if (!string.IsNullOrWhiteSpace(rsBestand.GetValue("Kennung")))
                        HKTag = rsBestand.GetValue("Kennung");
                    else
                        HKTag = "HKDSE";
                    string sGläub;
                    string mem = "";
                    if (!string.IsNullOrWhiteSpace(rsBestand.GetValue("Memo"))) mem = rsBestand.GetValue("Memo");
                    rsAuftrag.SetValue("MandatsRef", GetMandatFromBestandMemo(mem, out sGläub));
                    // If the memo holds no creditor ID, the one stored for the account is loaded
                    // through clsGlaeubigerID.
                    if (sGläub == "")
                    {
                        var frmd = new clsGlaeubigerID();
                        frmd.Load(User.Db);
                        sGläub = frmd.GetIDByKonto(KontoID);
                    }
                    rsAuftrag.SetValue("GläubigerID", sGläub);
                }
                clsGVs.SetAuftrBaseData(rsAuftrag, HKTag, KontoID);
                rsAuftrag.Update();
                // Returns the result of HbDoSend, so true only when the send step reports success,
                // not merely when the row was saved.
                return clsSend.HbDoSend(true, false, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "SendManuellAuftrag");
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Splits the memo at the first tab: "A\tB" sets GläubigerID to "A" and returns "B". An
        /// empty memo or one without a tab gives two empty strings.
        /// </summary>
        public static string GetMandatFromBestandMemo(string sMemo, out string GläubigerID)
        {
            GläubigerID = "";
            if (sMemo != "")
            {
                int i = sMemo.IndexOf('\t');
                if (i > -1)
                {
                    GläubigerID = sMemo.Substring(0, i);
                    return sMemo.Substring(i + 1);
                }
            }
            return "";
        }
        
        /// <summary>
        /// Passes only the mandate reference to clsSepa to get the sequence; the creditor ID is
        /// discarded.
        /// </summary>
        private static string pGetSequenzFromBestandMemo(string Memo)
        {
            string GläubigerID;
            var sMandat = GetMandatFromBestandMemo(Memo, out GläubigerID);
            return clsSepa.GetSequenzFromMandRef(sMandat);
        }
    }
}
