/*
 * Builds the rows of the Vorschau grid for a collective run and records which payment rows take
 * part. DoSammellauf picks the credit-transfer or the direct-debit path from Global.gGutLas. Both
 * paths read the date and group from the Start page and query matching payments. They keep the
 * rows due in the month of the chosen date and store their payment IDs and recipient IDs in
 * Global.IDs and Global.EmpfIDs. They then add clsVorschau rows together with the account list and
 * a projected balance. Global.gfrm must already be set by the window's Init and its pages filled.
 * Each path returns false after a message box when nothing is due or an exception occurs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Parser;


namespace Mibelix.Banco.Sammellauf
{
    public static class clsLauf
    {
        /// <summary>
        /// Returns true once the preview grid has been refilled.
        /// </summary>
        public static bool DoSammellauf()
        {
            if (Global.gGutLas == 1)
                return DoSammellaufGutschrift();
            else
                return DoSammellaufLastschrift();
        }

        private static bool DoSammellaufGutschrift()
        {
            try
            {
                // The array is sized for four buckets to match the debit path, but only index 0 is
                // used here.
                Int32[] iAnz = new Int32[4];
                DateTime NextTermin;
                // If no date is selected, .Value throws, and the catch block below turns that into
                // an error message and false.
                DateTime Termin = Global.gfrm.s.dt.SelectedDate.Value;
                Double dSumme = 0;
                String sSQL = "SELECT * FROM Zahlungen Z INNER JOIN Empfänger E ON E.ID = Z.EmpfID and Z.Typ = " + ((Int32)Global.eRecType.UEBERWEISUNG_EU).ToString() + " and (Z.Flags = 0";
                if (Global.bWiederholen)
                    sSQL += " or Z.Flags = " + ((Int32)Global.eFlags.WIEDERHOLEN).ToString() + ")";
                else
                    sSQL += ")";

                // Index 0 of the group combo means no group filter. Any other selection appends
                // its Tag as the group value.
                if (Global.gfrm.s.cboGroup.SelectedIndex > 0)
                {
                    ComboBoxItem b = (ComboBoxItem)Global.gfrm.s.cboGroup.SelectedItem;
                    sSQL += " and Z.Gruppe = " + b.Tag?.ToString();
                }

                // The lists are replaced on every run, so IDs from an earlier preview are dropped
                // even if this run finds nothing. IDs[0][k] and EmpfIDs[0][k] always describe the
                // same payment row.
                Global.IDs = new List<List<Int32>>();
                Global.IDs.Add(new List<Int32>());		// Überweisung
                Global.EmpfIDs = new List<List<Int32>>();
                Global.EmpfIDs.Add(new List<Int32>());   // Überweisung

                RecordSet rs = new RecordSet(sSQL, Global.gDB);
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    DateTime LastDate = new DateTime(2099, 1, 1);
                    if (!String.IsNullOrWhiteSpace(rs.GetValue("Letztmals")))
                    {
                        LastDate = MibelixProcs.ConvHbci2Date(rs.GetValue("Letztmals"));
                    }
                    // When Global.bWiederholen is set, the date comes from GetLastTermin, bounded
                    // by Erstmals, instead of GetNextTermin bounded by Letztmals.
                    if (Global.bWiederholen)
                        NextTermin = Berechnung.GetLastTermin(Termin, MibelixProcs.ConvHbci2Date(rs.GetValue("NextTermin")), MibelixProcs.ConvHbci2Date(rs.GetValue("Erstmals")), rs.GetLong("Turnus"));
                    else
                        NextTermin = Berechnung.GetNextTermin(Termin, MibelixProcs.ConvHbci2Date(rs.GetValue("NextTermin")),LastDate, rs.GetLong("Turnus"));
                    // A row is due when its computed date falls in the month and year of the
                    // chosen date and is not after it. Example: with 20 May chosen, 5 May is due,
                    // but 25 May and 5 April are not.
                    if (NextTermin.Month == Termin.Month && NextTermin.Year == Termin.Year && NextTermin <= Termin && NextTermin > DateTime.MinValue)
                    {
                        dSumme += MibelixProcs.BetragWert(rs.GetValue("Betrag"));
                        Global.IDs[0].Add(rs.GetLong("ID"));
                        Global.EmpfIDs[0].Add(rs.GetLong("EmpfID"));
                        iAnz[0]++;
                    }

                    rs.MoveNext();
                }

                // When nothing is due, the grid keeps its old rows, but Global.IDs has already
                // been emptied.
                if (iAnz[0] < 1)
                {
                    MessageBox.Show("Es wurden keine fälligen Aufträge gefunden.", "Sammellauf erstellen", MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }

                //	Daten in Ausführungsliste drucken
                Global.gfrm.v.grdSammel.Items.Clear();
                // The whole transfer run shows as a single grid row, so the sequence column is
                // hidden.
                Global.gfrm.v.ColSequenz.Visibility = Visibility.Collapsed;
                clsVorschau zz = new clsVorschau();
                zz.Anzahl = (Int32)iAnz[0];
                zz.Betrag = MibelixProcs.FormatBetragOut(dSumme);
                List<String> konti = new List<String>();
                List<Int32> iIDKonti = new List<Int32>();
                GetKonten(ref konti, ref iIDKonti);
                zz.Konten = konti;
                zz.iID = iIDKonti;
                // The projected balance is the first listed account's balance minus the total.
                // Example: a balance of 1000 and a total of 250 give 750. Without any account the
                // result is -250.
                if (iIDKonti.Count > 0)
                    zz.Stand = MibelixProcs.FormatBetragOut(Convert.ToDouble(Global.gKonten.ItemByID((Int32)iIDKonti[0]).Saldo) - dSumme);
                else
                    zz.Stand = MibelixProcs.FormatBetragOut(-dSumme);

                Global.gfrm.v.grdSammel.Items.Add(zz);
            }
            catch (Exception ex)
            {
                String s;
                s = "Ein Fehler ist aufgetreten:\r\n" + ex.ToString();
                MessageBox.Show(s, "Sammelüberweisunglauf erstellen", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        private static bool DoSammellaufLastschrift()
        {
            try
            {
                Int32 iInd;
                Int32[] iAnz = new Int32[4];
                // Buckets are indexed as in GetSequenzAsInt: 0 one-off, 1 first, 2 recurring, 3
                // final.
                Double[] dSummen = new Double[4];
                DateTime NextTermin;
                DateTime Termin = Global.gfrm.s.dt.SelectedDate.Value;
                String sSQL = "SELECT * FROM Zahlungen Z INNER JOIN Empfänger E ON E.ID = Z.EmpfID and Z.Typ = " + ((Int32)Global.eRecType.LASTSCHRIFT).ToString() + " and (Z.Flags = 0";
                if (Global.bWiederholen)
                    sSQL += " or Z.Flags = " + ((Int32)Global.eFlags.WIEDERHOLEN).ToString() + ")";
                else
                    sSQL += ")";

                if (Global.gfrm.s.cboGroup.SelectedIndex > 0)
                {
                    ComboBoxItem b = (ComboBoxItem)Global.gfrm.s.cboGroup.SelectedItem;
                    sSQL += " and Z.Gruppe = " + b.Tag?.ToString();
                }

                // Four parallel list pairs are created, one per sequence bucket, so IDs[i] and
                // EmpfIDs[i] line up entry by entry.
                Global.IDs = new List<List<Int32>>();
                Global.IDs.Add(new List<Int32>());
                Global.IDs.Add(new List<Int32>());
                Global.IDs.Add(new List<Int32>());
                Global.IDs.Add(new List<Int32>());
                Global.EmpfIDs = new List<List<Int32>>();
                Global.EmpfIDs.Add(new List<Int32>());
                Global.EmpfIDs.Add(new List<Int32>());
                Global.EmpfIDs.Add(new List<Int32>());
                Global.EmpfIDs.Add(new List<Int32>());

                iInd = 0;
                Int32 EmpfID = 0;
                RecordSet rs = new RecordSet(sSQL, Global.gDB);
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    DateTime LastDate = new DateTime(2099, 1, 1);
                    if (!String.IsNullOrWhiteSpace(rs.GetValue("Letztmals")))
                    {
                        LastDate = MibelixProcs.ConvHbci2Date(rs.GetValue("Letztmals"));
                    }
                    if (Global.bWiederholen)
                        NextTermin = Berechnung.GetLastTermin(Termin, MibelixProcs.ConvHbci2Date(rs.GetValue("NextTermin")), MibelixProcs.ConvHbci2Date(rs.GetValue("Erstmals")), rs.GetLong("Turnus"));
                    else
                        NextTermin = Berechnung.GetNextTermin(Termin, MibelixProcs.ConvHbci2Date(rs.GetValue("NextTermin")), LastDate, rs.GetLong("Turnus"));
                    if (NextTermin.Month == Termin.Month && NextTermin.Year == Termin.Year && NextTermin <= Termin && NextTermin > DateTime.MinValue)
                    {
                        //		Einzug gefunden, 
                        EmpfID = rs.GetLong("EmpfID");
                        // This runs one extra database query per due payment to read the
                        // recipient's mandate reference.
                        iInd = GetSequenzAsInt(EmpfID);
                        iAnz[iInd]++;
                        dSummen[iInd] += MibelixProcs.BetragWert(rs.GetValue("Betrag"));
                        Global.IDs[iInd].Add(rs.GetLong("ID"));
                        Global.EmpfIDs[iInd].Add(EmpfID);
                    }

                    rs.MoveNext();
                }

                // Only an empty result in all four buckets counts as having nothing due.
                if (iAnz[0] + iAnz[1] + iAnz[2] + iAnz[3] == 0)
                {
                    MessageBox.Show("Es wurden keine fälligen Aufträge gefunden.", "Sammellauf erstellen", MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }

                //	Daten in Ausführungsliste drucken
                Global.gfrm.v.grdSammel.Items.Clear();
                clsVorschau zz = new clsVorschau();
                List<String> konti = new List<String>();
                List<Int32> iIDKonti = new List<Int32>();
                GetKonten(ref konti, ref iIDKonti);
                // Each non-empty bucket gets its own grid row, in bucket order. All rows share the
                // same konti and iIDKonti list instances.
                for (Int32 i = 0; i < 4; i++)
                {
                    if (iAnz[i] > 0)
                    {
                        zz = new clsVorschau();
                        zz.Sequenz = GetSequenzFromIndex(i);
                        zz.Anzahl = (Int32)iAnz[i];
                        zz.Konten = konti;
                        zz.iID = iIDKonti;
                        zz.Betrag = MibelixProcs.FormatBetragOut(dSummen[i]);
                        if (iIDKonti.Count > 0)
                        {
                            // Index 0 preselects the first account for the row.
                            zz.Index = 0;
                            zz.Konto = Global.gKonten.ItemByID(iIDKonti[0]).KontoName;
                            // Debits raise the balance instead of lowering it. Example: a balance
                            // of 1000 plus a bucket total of 250 shows 1250. Without any account,
                            // the bucket total alone is shown.
                            zz.Stand = MibelixProcs.FormatBetragOut(Convert.ToDouble(Global.gKonten.ItemByID(iIDKonti[0]).Saldo) + dSummen[i]);
                        }
                        else
                            zz.Stand = MibelixProcs.FormatBetragOut(dSummen[i]);

                        Global.gfrm.v.grdSammel.Items.Add(zz);
                    }
                }
            }
            catch (Exception ex)
            {
                String s;
                s = "Ein Fehler ist aufgetreten:\r\n" + ex.ToString();
                MessageBox.Show(s, "Sammellastschriftlauf erstellen", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the sequence code derived from the recipient's Mandatsref, or an empty string
        /// when no recipient row has that ID.
        /// </summary>
        private static String GetSequenz(Int32 EmpfID)
        {
            RecordSet rs = new RecordSet("Select * from Empfänger where ID = " + EmpfID.ToString(), Global.gDB);
            rs.MoveFirst();
            if (!rs.EOF)
            {
                //	OOFF, FRST, RCUR, FNAL
                String s = MandatsRef.Sequenz(rs.GetValue("Mandatsref"));
                return s;
            }
            return String.Empty;

        }

        /// <summary>
        /// Maps the sequence code to a bucket index. Any code other than OOFF, FRST or FNAL, and a
        /// missing recipient, both fall into bucket 2, recurring.
        /// </summary>
        private static Int32 GetSequenzAsInt(Int32 EmpfID)
        {
            RecordSet rs = new RecordSet("Select * from Empfänger where ID = " + EmpfID.ToString(), Global.gDB);
            rs.MoveFirst();
            if (!rs.EOF)
            {
                //	OOFF, FRST, RCUR, FNAL
                String s = MandatsRef.Sequenz(rs.GetValue("Mandatsref"));
                if (s == "OOFF")
                    return 0;
                else if (s == "FRST")
                    return 1;
                else if (s == "FNAL")
                    return 3;
                else
                    return 2;
            }
            return 2;

        }

        /// <summary>
        /// Turns a bucket index into the German label shown in the grid. Index 2 and any other
        /// value not listed give "Wiederkehrend".
        /// </summary>
        private static String GetSequenzFromIndex(Int32 iInd)
        {
            switch (iInd)
            {
                case 0:
                    return "Einmalig";
                case 1:
                    return "Erstmalig";
                case 3:
                    return "Letztmalig";
                default:
                    return "Wiederkehrend";
            }
        }

        /// <summary>
        /// Both lists are filled in the order of the Option page's account combo, so the first
        /// entry is the account used for the projected balances. Every combo item must be a
        /// KontoDaten, or the foreach cast throws. In modSammel mode only the first account whose
        /// KontoID equals Global.KontoID is added. If none matches, both lists stay empty.
        /// </summary>
        private static void GetKonten(ref List<String> sK, ref List<Int32> ID)
        {

            foreach (KontoDaten k in Global.gfrm.o.cboKonto.Items)
            {
                if (Global.gModus == Global.eModus.modSammel)
                {
                    if (k.KontoID == Global.KontoID)
                    {
                        sK.Add(k.KontoName);
                        ID.Add(k.KontoID);
                        break;
                    }
                }
                else
                {
                    sK.Add(k.KontoName);
                    ID.Add(k.KontoID);
                }
            }
        }
    }
}
