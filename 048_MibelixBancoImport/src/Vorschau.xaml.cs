using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Import
{
    /// <summary>
    /// Vorschau der gelesenen Daten. Für Empfänger, Mandatsreferenzen und Kategorien ist sie die
    /// letzte Seite vor dem Ergebnis ("Übernehmen") und schreibt die Daten; Umsätze und Zahlungen
    /// übernimmt die Optionsseite.
    /// </summary>
    public partial class Vorschau : MibelixWizardPage
    {
        #region init
        public Vorschau()
        {
            InitializeComponent();
        }

        public Grid GetGrid()
        {
            return grd;
        }

        public override bool OnLoad()
        {
            ShowPreview();
            return true;
        }

        public override bool Plausi()
        {
            if (Global.gImport == Global.eImport.Umsätze || Global.gImport == Global.eImport.Zahlung) return true;
            Write();
            return true;
        }
        #endregion

        #region Vorschau
        /// <summary>Füllt die Tabelle mit den gelesenen Daten der aktuellen Importart.</summary>
        public void ShowPreview()
        {
            System.Collections.IEnumerable rows = null;
            switch (Global.gImport)
            {
                case Global.eImport.Empfänger:
                    rows = Global.gEmpf.Select(e => new { Name = e.Name1, e.IBAN, e.BIC, e.Betrag, Verwendungszweck = e.VWZ.AsString, e.Mandatsref }).ToList();
                    break;
                case Global.eImport.Mandat:
                    rows = Global.gMandat.Select(m => new { Name = m.Name1, m.IBAN, m.Mandatsref, Datum = m.DtOfSgntr, m.Sequenz }).ToList();
                    break;
                case Global.eImport.Kategorien:
                    rows = Global.gKategorie.Select(k => new { Kategorie = k.Name, k.Einnahme }).ToList();
                    break;
                case Global.eImport.OPOS:
                    rows = Global.gOPOS.Select(o => new { o.Name, o.BelegNr, o.Betrag, o.Faellig, Verwendungszweck = o.VWZ.AsString }).ToList();
                    break;
                case Global.eImport.Depot:
                case Global.eImport.DepotUms:
                    rows = Global.gDepot.Select(d => new { d.WPName, d.WKN, d.ISIN, d.Anzahl, d.Kurs, d.Währung, d.Datum }).ToList();
                    break;
                case Global.eImport.Zahlung:
                    List<MibelixAuftrag> l = new List<MibelixAuftrag>();
                    if (Global.gAuftraege != null) foreach (List<MibelixAuftrag> la in Global.gAuftraege) if (la != null) l.AddRange(la);
                    rows = l.Select(a => new { Name = a.Empfaenger, Betrag = a.Betrag != null ? a.Betrag.Wert : "", a.Verwendungszweck, a.AusfDatum }).ToList();
                    break;
                default:
                    rows = Global.gUms.Select(u => new { Datum = MibelixProcs.ConvHbci2DateString(u.Buchungsdatum), Betrag = u.Betrag.Wert, Name = u.Name.AsString, Verwendungszweck = u.VWZ.AsString }).ToList();
                    break;
            }
            grdVorschau.ItemsSource = rows;
            lblInfo.Text = Global.sImportZahlInfo;
        }
        #endregion

        #region Schreiben
        /// <summary>
        /// Schreibt Empfänger, Mandatsreferenzen und Kategorien; das Ergebnis steht in Global.gsInfo.
        /// </summary>
        public void Write()
        {
            try
            {
                int iAnz = 0;
                switch (Global.gImport)
                {
                    case Global.eImport.Empfänger:
                        iAnz = WriteEmpfaenger();
                        Global.gsInfo = iAnz.ToString() + " Empfänger wurden übernommen.";
                        break;
                    case Global.eImport.Mandat:
                        iAnz = WriteMandate();
                        Global.gsInfo = iAnz.ToString() + " Mandatsreferenzen wurden übernommen.";
                        break;
                    case Global.eImport.Kategorien:
                        MibelixKategorie kat = new MibelixKategorie();
                        foreach (MibelixKategorieDaten k in Global.gKategorie) kat.Add(k);
                        iAnz = kat.WriteToDB(Global.gDB);
                        Global.gsInfo = iAnz.ToString() + " Kategorien wurden übernommen.";
                        break;
                    default:
                        return;
                }
                Global.gResult = iAnz > 0 ? 1 : 0;
            }
            catch (Exception e)
            {
                Global.gsInfo = "Beim Übernehmen ist ein Fehler aufgetreten: " + e.Message;
                Global.gResult = 0;
            }
        }

        /// <summary>Neue Empfänger (gleicher Name und gleiches Konto werden übersprungen).</summary>
        private int WriteEmpfaenger()
        {
            int iAnz = 0;
            HashSet<string> vorhanden = new HashSet<string>();
            using (RecordSet rsAlt = new RecordSet("Select * from Empfänger", Global.gDB))
            {
                rsAlt.MoveFirst();
                while (!rsAlt.EOF)
                {
                    vorhanden.Add(rsAlt.GetValue("Name") + "\t" + rsAlt.GetValue("KontoNummer"));
                    rsAlt.MoveNext();
                }
            }
            RecordSet rs = new RecordSet("Select * from Empfänger where ID = 0", Global.gDB);
            int newID = Global.GetMax("ID", "Empfänger", true);
            foreach (Empfaenger e in Global.gEmpf)
            {
                string sName = string.IsNullOrEmpty(e.Name2) ? e.Name1 : e.Name1 + "\t" + e.Name2;
                if (string.IsNullOrEmpty(sName) || !vorhanden.Add(sName + "\t" + e.IBAN)) continue;
                rs.AddNew();
                rs.SetLong("ID", newID++);
                rs.SetLong("Typ", e.Typ);
                rs.SetValue("Name", sName);
                rs.SetValue("KontoNummer", e.IBAN ?? "");
                rs.SetValue("Bankleitzahl", e.BIC ?? "");
                rs.SetLong("BankLand", 280);
                rs.SetValue("BankName", e.Bankname ?? "");
                rs.SetValue("BankOrt", e.Bankort ?? "");
                rs.SetValue("Betrag", string.IsNullOrEmpty(e.Betrag) ? "" : MibelixProcs.FormatBetrag(e.Betrag));
                rs.SetValue("VWZ", e.VWZ.AsString);
                rs.SetValue("MandatsRef", e.Mandatsref ?? "");
                rs.SetValue("Strasse", e.Strasse ?? "");
                rs.SetValue("Ort", e.Ort ?? "");
                rs.SetValue("Datum", MibelixProcs.TodayHbci());
                iAnz++;
            }
            if (iAnz > 0) rs.Update();
            rs.Close();
            return iAnz;
        }

        /// <summary>Mandatsreferenz bei vorhandenen Empfängern gleichen Namens (und gleicher IBAN, falls angegeben).</summary>
        private int WriteMandate()
        {
            int iAnz = 0;
            using (RecordSet rs = new RecordSet("Select * from Empfänger", Global.gDB))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    string sName = rs.GetValue("Name").Split('\t')[0].Trim();
                    Mandat m = Global.gMandat.FirstOrDefault(x => string.Equals((x.Name1 ?? "").Trim(), sName, StringComparison.OrdinalIgnoreCase)
                        && (string.IsNullOrEmpty(x.IBAN) || x.IBAN.Replace(" ", "") == rs.GetValue("KontoNummer").Replace(" ", "")));
                    if (m != null && !string.IsNullOrEmpty(m.Mandatsref))
                    {
                        rs.SetValue("MandatsRef", m.Mandatsref);
                        rs.Update();
                        iAnz++;
                    }
                    rs.MoveNext();
                }
            }
            return iAnz;
        }
        #endregion
    }
}
