/*
 * Computes the due dates of recurring payments and writes a collective run as Sammelaufträge
 * headers with SammelEinzel rows. SaveSammel walks the pots in Global.IDs, creates or reuses a
 * header through NeuerSammel, writes each payment with SaveEinzel, then recomputes the header's
 * count and total with UpdateSammel. SaveEinzel picks the executed date with GetNextTermin or
 * GetLastTermin, depending on Global.bWiederholen, and both step through the dates with Weiter.
 * All shared state lives in Global: the form's date, name and account grid, the mode, the target
 * header and the log.
 */
using System;
using System.Collections.Generic;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.WpfControls;

namespace Mibelix.Banco.Sammellauf
{
    /// <summary>
    /// Termine der wiederkehrenden Zahlungen und das Speichern des Sammellaufs als Sammelauftrag.
    /// Turnus wie in Zahlungen: 0 einmalig, positiv Monate, negativ Wochen, 13/26/52 alle
    /// 28/14/7 Tage.
    /// </summary>
    public static class Berechnung
    {
        #region Termine
        /// <summary>
        /// Termin ab NextTermin, der im Monat von Termin oder später liegt (der fällige Termin des
        /// Laufs); nach LastDate oder ohne gültigen NextTermin DateTime.MinValue.
        /// </summary>
        public static DateTime GetNextTermin(DateTime Termin, DateTime NextTermin, DateTime LastDate, Int32 Turnus)
        {
            // MinValue is the "not due" result that callers receive.
            if (NextTermin == DateTime.MinValue) return DateTime.MinValue;
            // Comparing against the first day of Termin's month lets any date in that month count,
            // even one after Termin's day. Example: Termin 15.03, NextTermin 10.01, Turnus 1: n=1
            // gives 10.02, which is before 01.03; n=2 gives 10.03 and stops, so the result is
            // 10.03.
            DateTime dMonat = new DateTime(Termin.Year, Termin.Month, 1);
            DateTime d = NextTermin;
            // Each step is computed from NextTermin with the multiplier n rather than by adding to
            // d, so month-end days do not drift: 31.01 plus 2 months is 31.03, not 28.03. Turnus 0
            // skips the loop and returns NextTermin unchanged, and n caps the number of steps.
            for (int n = 1; Turnus != 0 && d < dMonat && n < 100000; n++)
                d = Weiter(NextTermin, Turnus, n);
            // Only the dates are compared. SaveEinzel passes DateTime.MaxValue, so it sets no end
            // limit.
            if (d.Date > LastDate.Date) return DateTime.MinValue;
            return d;
        }

        /// <summary>
        /// Beim Wiederholen: letzter Termin ab Erstmals, der nicht nach Termin liegt (ohne
        /// Erstmals ab NextTermin); liegt schon der erste nach Termin, dieser.
        /// </summary>
        public static DateTime GetLastTermin(DateTime Termin, DateTime NextTermin, DateTime Erstmals, Int32 Turnus)
        {
            // Erstmals is preferred as the anchor, so the series is counted from its first
            // execution.
            DateTime dStart = Erstmals > DateTime.MinValue ? Erstmals : NextTermin;
            if (dStart == DateTime.MinValue) return DateTime.MinValue;
            DateTime d = dStart;
            // The loop stops at the first step after Termin, and d keeps the last one not after
            // it. Example: Erstmals 05.01, Turnus 1, Termin 20.03: 05.02 and 05.03 are accepted,
            // 05.04 breaks, and the result is 05.03. With Turnus 0 the start date is returned.
            for (int n = 1; Turnus != 0 && n < 100000; n++)
            {
                DateTime dNext = Weiter(dStart, Turnus, n);
                if (dNext.Date > Termin.Date) break;
                d = dNext;
            }
            return d;
        }

        /// <summary>n-ter Termin nach dStart.</summary>
        public static DateTime Weiter(DateTime dStart, Int32 Turnus, Int32 n)
        {
            // The values 13, 26 and 52 mean fixed day cycles and are checked first; as positive
            // numbers they would otherwise be taken as months.
            switch (Turnus)
            {
                case 13: return dStart.AddDays(28 * n);
                case 26: return dStart.AddDays(14 * n);
                case 52: return dStart.AddDays(7 * n);
            }
            // A negative Turnus counts weeks: Turnus -2 with n=3 gives -7 * -2 * 3 = 42 days.
            if (Turnus < 0) return dStart.AddDays(-7 * Turnus * n);
            // A positive Turnus counts months; AddMonths clamps to the last day of a shorter
            // month.
            return dStart.AddMonths(Turnus * n);
        }
        #endregion

        #region Speichern
        /// <summary>
        /// Schreibt die fälligen Zahlungen (Global.IDs, ein Topf je Vorschauzeile) als
        /// Sammelaufträge mit ihren Einzelaufträgen. Im Modus modSammel kommen sie in den
        /// Sammelauftrag Global.SammelID. Mit bAsSent wird bei jeder Zahlung der nächste Termin
        /// gesetzt (einmalige Zahlungen gehen in die Historie), sonst nach dem Senden des Sammelauftrags
        /// (SammelID). Global.SammelID ist danach der
        /// zuletzt beschriebene Sammelauftrag, Global.Log der Bericht.
        /// </summary>
        public static bool SaveSammel(bool bAsSent)
        {
            try
            {
                // Value throws if no date is selected; the catch below then reports the error.
                DateTime Termin = Global.gfrm.s.dt.SelectedDate.Value;
                // gGutLas 1 selects HKCCM; any other value selects HKDME, and only HKDME gets a
                // creditor ID and a sequence in NeuerSammel.
                String sKennung = Global.gGutLas == 1 ? "HKCCM" : "HKDME";
                // iZeile counts only non-empty pots, so the n-th non-empty pot reads the n-th grid
                // row.
                Int32 iZeile = 0;
                for (Int32 iTopf = 0; iTopf < Global.IDs.Count; iTopf++)
                {
                    if (Global.IDs[iTopf].Count == 0) continue;
                    Int32 iKonto = Global.KontoID;
                    // A positive account in the grid row wins over Global.KontoID; the bounds
                    // check covers grids with fewer rows than pots.
                    if (iZeile < Global.gfrm.v.grdSammel.Items.Count && Global.gfrm.v.KontoID(iZeile) > 0)
                        iKonto = Global.gfrm.v.KontoID(iZeile);
                    iZeile++;

                    Int32 iSammel = Global.SammelID;
                    String sName = Global.gfrm.s.txtName.Text;
                    if (Global.gModus != Global.eModus.modSammel || iSammel == 0)
                    {
                        if (Global.IDs.Count > 1) sName += "_" + GetSequenzName(iTopf);
                        iSammel = NeuerSammel(sName, sKennung, iKonto, Termin, GetSequenzName(iTopf));
                    }
                    Double dSumme = 0;
                    foreach (Int32 ID in Global.IDs[iTopf])
                        dSumme += SaveEinzel(ID, iSammel, sKennung, Termin, bAsSent);
                    UpdateSammel(iSammel);
                    Global.SammelID = iSammel;
                    Global.Log += DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " Sammellauf " + sName + ": " +
                        Global.IDs[iTopf].Count.ToString() + " Zahlungen, Summe " + MibelixProcs.Betrag2String(dSumme) +
                        (bAsSent ? ", als gesendet markiert" : "") + Environment.NewLine;
                }
                return true;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(), "Sammellauf speichern",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Maps the pot index to a SEPA sequence type: 0 OOFF, 1 FRST, 3 FNAL, and 2 or any higher
        /// index RCUR.
        /// </summary>
        private static String GetSequenzName(Int32 iTopf)
        {
            switch (iTopf)
            {
                case 0: return "OOFF";
                case 1: return "FRST";
                case 3: return "FNAL";
                default: return "RCUR";
            }
        }

        /// <summary>
        /// Kopf wie frmSammelNeu (Typ 16); eine Lastschrift bekommt die Gläubiger-ID des Kontos und
        /// die Sequenz ihres Topfs.
        /// </summary>
        private static Int32 NeuerSammel(String sName, String sKennung, Int32 iKonto, DateTime Termin, String sSequenz)
        {
            // The new ID is the current maximum plus 1.
            Int32 ID = Global.gDB.GetMax("ID", "SammelAufträge") + 1;
            using (RecordSet rs = new RecordSet("Select * from SammelAufträge where ID = 0", Global.gDB))
            {
                rs.AddNew();
                rs.SetLong("ID", ID);
                rs.SetValue("Name", sName);
                // The header starts open with count 0 and amount "0,00"; UpdateSammel fills them
                // in after the single orders are written.
                rs.SetLong("status", BanCoKonstanten.SAMMEL_STATUS_OFFEN);
                rs.SetValue("RefNr", "");
                rs.SetValue("AusfDatum", MibelixProcs.ConvDate2Hbci(Termin));
                rs.SetValue("Kennung", sKennung);
                rs.SetLong("Flags", 0);
                rs.SetLong("KontoID", iKonto);
                rs.SetValue("Währung", "EUR");
                rs.SetLong("Anzahl", 0);
                rs.SetValue("Betrag", "0,00");
                rs.SetLong("Typ", BanCoKonstanten.SAMMEL_TYP_SEPA);
                if (sKennung == "HKDME")
                {
                    clsGlaeubigerID gid = new clsGlaeubigerID();
                    gid.Load(Global.gDB);
                    rs.SetValue("GläubigerID", gid.GetIDByKonto(iKonto));
                    rs.SetValue("Sequenz", sSequenz);
                }
                rs.Update();
            }
            return ID;
        }

        /// <summary>Ein Einzelauftrag aus Zahlung und Empfänger; gibt den Betrag zurück.</summary>
        private static Double SaveEinzel(Int32 ZahlID, Int32 iSammel, String sKennung, DateTime Termin, bool bAsSent)
        {
            Double dBetrag = 0;
            // Recipient columns are aliased with an E prefix so they do not clash with Z.* columns
            // such as Name.
            using (RecordSet rsZ = new RecordSet("SELECT Z.*, E.Name AS EName, E.KontoNummer AS EKonto, E.Bankleitzahl AS EBLZ, E.MandatsRef AS EMandatsref FROM Zahlungen Z INNER JOIN Empfänger E ON E.ID = Z.EmpfID WHERE Z.ID = " + ZahlID.ToString(), Global.gDB))
            {
                rsZ.MoveFirst();
                // An unknown payment ID writes nothing and adds 0 to the sum.
                if (rsZ.EOF) return 0;
                dBetrag = MibelixProcs.BetragWert(rsZ.GetValue("Betrag"));
                using (RecordSet rsN = new RecordSet("Select * from SammelEinzel where ID = 0", Global.gDB))
                {
                    rsN.AddNew();
                    rsN.SetLong("ID", Global.gDB.GetMax("ID", "SammelEinzel") + 1);
                    rsN.SetValue("Konto_Empf", rsZ.GetValue("EKonto"));
                    rsN.SetValue("BLZ_Empf", rsZ.GetValue("EBLZ"));
                    rsN.SetValue("Name", rsZ.GetValue("EName"));
                    rsN.SetValue("Betrag", rsZ.GetValue("Betrag"));
                    rsN.SetValue("Währung", rsZ.GetValue("Währung"));
                    rsN.SetValue("TextSchl", rsZ.GetValue("TextSchl"));
                    rsN.SetValue("Vwz", rsZ.GetValue("Vwz"));
                    rsN.SetLong("SammelID", iSammel);
                    rsN.SetLong("ZahlID", ZahlID);
                    rsN.SetValue("Kennung", sKennung);
                    rsN.SetLong("Kategorie", rsZ.GetLong("Kategorie"));
                    rsN.SetValue("zusatz", "");
                    rsN.SetValue("EndToEndId", rsZ.GetValue("EndToEndId"));
                    rsN.SetValue("Mandatsref", rsZ.GetValue("EMandatsref"));
                    rsN.Update();
                }
                // nur Werte über das Recordset, die ID ist eine Zahl
                Int32 Turnus = rsZ.GetLong("Turnus");
                // When repeating, the executed date is the last one not after Termin; otherwise it
                // is the due date in Termin's month, with no end limit.
                DateTime dAusf = Global.bWiederholen
                    ? GetLastTermin(Termin, MibelixProcs.ConvHbci2Date(rsZ.GetValue("NextTermin")), MibelixProcs.ConvHbci2Date(rsZ.GetValue("Erstmals")), Turnus)
                    : GetNextTermin(Termin, MibelixProcs.ConvHbci2Date(rsZ.GetValue("NextTermin")), DateTime.MaxValue, Turnus);
                // Marked as sent: a one-time payment (Turnus 0) moves to Flags 2, the history. A
                // recurring one keeps Flags 0, and its NextTermin moves one step past the executed
                // date, e.g. 10.03 with Turnus 1 becomes 10.04.
                if (bAsSent)
                {
                    using (RecordSet rsU = new RecordSet("SELECT * FROM Zahlungen WHERE ID = " + ZahlID.ToString(), Global.gDB))
                    {
                        rsU.MoveFirst();
                        if (!rsU.EOF)
                        {
                            if (Turnus == 0)
                                rsU.SetLong("Flags", 2);
                            else
                            {
                                rsU.SetLong("Flags", 0);
                                rsU.SetValue("NextTermin", MibelixProcs.ConvDate2Hbci(Weiter(dAusf, Turnus, 1)));
                            }
                            rsU.Update();
                        }
                    }
                }
                else
                    // gesendet rückt clsSammel.MultiPayNachSend die Zahlung über Zuletzt (den ausgeführten Termin) hinaus weiter
                    using (RecordSet rsU = new RecordSet("SELECT * FROM Zahlungen WHERE ID = " + ZahlID.ToString(), Global.gDB))
                    {
                        rsU.MoveFirst();
                        if (!rsU.EOF)
                        {
                            // Links the payment to its header and stores the executed date, which
                            // the later advance after sending relies on.
                            rsU.SetLong("SammelID", iSammel);
                            rsU.SetValue("Zuletzt", MibelixProcs.ConvDate2Hbci(dAusf));
                            rsU.Update();
                        }
                    }
            }
            return dBetrag;
        }

        /// <summary>Anzahl und Summe des Sammelauftrags aus seinen Einzelaufträgen.</summary>
        private static void UpdateSammel(Int32 iSammel)
        {
            // Counts every row of the header, including rows that were written in earlier runs.
            Int32 iAnzahl = 0;
            Double dSumme = 0;
            using (RecordSet rsE = new RecordSet("SELECT * FROM SammelEinzel WHERE SammelID = " + iSammel.ToString(), Global.gDB))
            {
                rsE.MoveFirst();
                while (!rsE.EOF)
                {
                    dSumme += MibelixProcs.BetragWert(rsE.GetValue("Betrag"));
                    iAnzahl++;
                    rsE.MoveNext();
                }
            }
            using (RecordSet rs = new RecordSet("SELECT * FROM SammelAufträge WHERE ID = " + iSammel.ToString(), Global.gDB))
            {
                rs.MoveFirst();
                // If the header is missing, nothing is updated.
                if (rs.EOF) return;
                rs.SetLong("Anzahl", iAnzahl);
                rs.SetValue("Betrag", MibelixProcs.Betrag2String(dSumme));
                rs.Update();
            }
        }
        #endregion
    }
}
