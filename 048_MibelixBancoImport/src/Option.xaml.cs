using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Import
{
    /// <summary>
    /// Optionen und Übernahme der gelesenen Umsätze (mit Regelabgleich) und Zahlungen (als
    /// Aufträge, sofort, terminiert oder mit dem Datum aus der Datei).
    /// </summary>
    public partial class Option : MibelixWizardPage
    {
        #region init
        public Option()
        {
            InitializeComponent();
        }

        public Grid GetGrid()
        {
            return grd;
        }

        public override bool OnLoad()
        {
            ShowOptions();
            return true;
        }

        /// <summary>"Übernehmen": schreibt die Daten.</summary>
        public override bool Plausi()
        {
            return Write(true);
        }
        #endregion

        #region Anzeige
        /// <summary>Zeigt nur die Optionen, die zur Importart gehören.</summary>
        public void ShowOptions()
        {
            bool bUms = (Global.gImport == Global.eImport.Umsätze);
            bool bZlg = (Global.gImport == Global.eImport.Zahlung);
            chkRegel.Visibility = bUms ? Visibility.Visible : Visibility.Collapsed;
            spSammelEinz.Visibility = (bZlg && Global.gOptions.Sammel) ? Visibility.Visible : Visibility.Collapsed;
            spGutLast.Visibility = (bZlg && Global.gOptions.GutLast) ? Visibility.Visible : Visibility.Collapsed;
            spTyp.Visibility = bZlg ? Visibility.Visible : Visibility.Collapsed;
            rbBestand.Visibility = (bZlg && Global.gOptions.Bestand) ? Visibility.Visible : Visibility.Collapsed;
            spDate.Visibility = bZlg ? Visibility.Visible : Visibility.Collapsed;
            if (dtAm.SelectedDate == null) dtAm.SelectedDate = DateTime.Today.AddDays(1);
        }

        /// <summary>Zahlungen aus der Multipay-Datei: Sammel- und Gut/Last-Auswahl anbieten.</summary>
        public void SetMultipay()
        {
            Global.gOptions.Sammel = true;
            Global.gOptions.GutLast = true;
            ShowOptions();
        }
        #endregion

        #region Schreiben
        /// <summary>
        /// Übernimmt die gelesenen Daten. bPlausi: mit Prüfung und Meldungen (Assistent); false beim
        /// gespeicherten Import ohne Dialog. Das Ergebnis steht in Global.gsInfo.
        /// </summary>
        public bool Write(bool bPlausi)
        {
            try
            {
                int iKontoID = Global.gfrmImport.k.GetKontoID("", "");
                switch (Global.gImport)
                {
                    case Global.eImport.Umsätze:
                        if (Global.gUms == null || Global.gUms.Count == 0)
                        {
                            Global.gsInfo = "Es wurden keine Umsätze übernommen.";
                            return !bPlausi;
                        }
                        Global.gbRegelAbgleich = (chkRegel.IsChecked == true);
                        Global.gbNoDelUmsTag = (Global.gfrmImport.v.chkDelUmsTag.IsChecked == true);
                        MibelixWriteToDB wdb = new MibelixWriteToDB();
                        bool bOk = wdb.WriteToDatabase(iKontoID, Global.gUms, Global.gDB, Global.gbRegelAbgleich, true, Global.gbNoDelUmsTag);
                        Global.gResult = bOk ? 1 : 0;
                        Global.gsInfo = bOk ? Global.gUms.Count.ToString() + " Umsätze wurden verarbeitet." : "Die Umsätze konnten nicht übernommen werden.";
                        return bOk || !bPlausi;

                    case Global.eImport.Zahlung:
                        if (bPlausi && rbDate.IsChecked == true && (dtAm.SelectedDate == null || dtAm.SelectedDate.Value.Date <= DateTime.Today))
                        {
                            MessageBox.Show("Bitte wählen Sie ein Ausführungsdatum in der Zukunft.", Global.gName, MessageBoxButton.OK, MessageBoxImage.Warning);
                            return false;
                        }
                        int iAnz = WriteAuftraege(iKontoID);
                        Global.gResult = iAnz > 0 ? 1 : 0;
                        Global.gsInfo = iAnz.ToString() + " Aufträge wurden in die Auftragsliste übernommen.";
                        return true;
                }
            }
            catch (Exception e)
            {
                Global.gsResult += Environment.NewLine + "Option.Write: " + e.Message;
                if (bPlausi) MessageBox.Show("Beim Übernehmen ist ein Fehler aufgetreten:" + Environment.NewLine + e.Message, Global.gName, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Schreibt jede gelesene Zahlung als offenen Einzelauftrag in die Tabelle Aufträge: Liste 0
        /// Überweisungen (HKCCS, terminiert HKCSE), Liste 1 Lastschriften (HKDSE, Firmen HKBSE).
        /// </summary>
        private int WriteAuftraege(int iKontoID)
        {
            if (Global.gAuftraege == null) return 0;
            int iAnz = 0;
            RecordSet rs = new RecordSet("Select * from Aufträge where ID = 0", Global.gDB);
            int newID = Global.GetMax("ID", "Aufträge", true);
            for (int k = 0; k < Global.gAuftraege.Length && k < 2; k++)
            {
                if (Global.gAuftraege[k] == null) continue;
                foreach (MibelixAuftrag auf in Global.gAuftraege[k])
                {
                    bool bLast = (k == 1);
                    string sAusf = "";
                    if (rbDate.IsChecked == true && dtAm.SelectedDate != null) sAusf = MibelixProcs.ConvDate2Hbci(dtAm.SelectedDate.Value);
                    else if (rbFile.IsChecked == true) sAusf = auf.AusfDatum;
                    if (sAusf != null && sAusf.CompareTo(MibelixProcs.TodayHbci()) <= 0) sAusf = "";

                    rs.AddNew();
                    rs.SetLong("ID", newID++);
                    rs.SetLong("KontoID", iKontoID);
                    if (bLast) rs.SetValue("Kennung", cbTyp.SelectedIndex == 1 ? "HKBSE" : "HKDSE");
                    else rs.SetValue("Kennung", string.IsNullOrEmpty(sAusf) ? "HKCCS" : "HKCSE");
                    if (!string.IsNullOrEmpty(sAusf)) rs.SetValue("AusfDatum", sAusf);
                    rs.SetValue("Name", auf.Empfaenger ?? auf.Name ?? "");
                    rs.SetValue("Betrag", auf.Betrag != null ? MibelixProcs.FormatBetrag(auf.Betrag.Wert) : "");
                    rs.SetValue("Währung", auf.Betrag != null && !string.IsNullOrEmpty(auf.Betrag.Waehrung) ? auf.Betrag.Waehrung : "EUR");
                    rs.SetValue("Vwz", auf.Verwendungszweck ?? "");
                    rs.SetValue("EmpfKonto", auf.GegenKonto != null ? auf.GegenKonto.IBAN ?? "" : "");
                    rs.SetValue("EmpfBLZ", auf.GegenKonto != null ? auf.GegenKonto.BIC ?? "" : "");
                    rs.SetValue("TextSchl", auf.TextSchl ?? "");
                    rs.SetValue("EndToEndId", auf.EndToEndID ?? "");
                    rs.SetValue("Notiz", auf.Notiz ?? "");
                    if (bLast)
                    {
                        rs.SetValue("MandatsRef", auf.Mandatsref ?? "");
                        rs.SetValue("GläubigerID", auf.GläubigerID ?? "");
                    }
                    rs.SetValue("Datum", MibelixProcs.TodayHbci());
                    rs.SetValue("Zeit", MibelixProcs.NowHbci());
                    iAnz++;
                }
            }
            if (iAnz > 0) rs.Update();
            rs.Close();
            return iAnz;
        }
        #endregion
    }
}
