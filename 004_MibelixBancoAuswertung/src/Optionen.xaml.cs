/*
 * Applies the user's evaluation options and runs the evaluation when the wizard leaves this page.
 * Plausi copies the two check boxes and the name field into the shared Global.gAusw settings,
 * opens the transaction recordset when needed, and then returns the result of
 * Berechnung.DoAuswertung. SetOptions copies the same three values from gAusw back into the
 * controls. SetAuswDataString writes all of gAusw into Global.gAuswData as one record of fields
 * separated by ';'.
 */
using System;
using System.Windows;
using System.Windows.Controls;


using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Auswertung
{
    public partial class Optionen : MibelixWizardPage
    {
        public Optionen() : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the page's root grid grd so a caller can reach its layout.
        /// </summary>
        public Grid GetGrid()
        {
            return this.grd;
        }

        /// <summary>
        /// Does no setup and always returns true, so loading this page never stops the wizard.
        /// </summary>
        public override bool OnLoad()
        {
            return true;
        }

        /// <summary>
        /// Returns false only when the transaction recordset can't be opened for a variant other
        /// than Kontostand; otherwise it returns whatever DoAuswertung returns.
        /// </summary>
        public override bool Plausi()
        {
            Global.UpdateUmsZusatz();
            Global.gAusw.Umbuchung = chkUmbuch.IsChecked.Value;
            Global.gAusw.EinzelKto = chkEinzelKto.IsChecked.Value;

            // In ChangeStart mode the recordset is opened for every variant, with the last
            // argument false for Kontostand. Only a failure for a non-Kontostand variant stops the
            // page.
            if (Global.gModus == Global.eModus.ChangeStart)
            {
                if (!Global.OpenUmsatzRecordset(Global.gAusw.KontoID, Global.gAusw.dVon, Global.gAusw.dBis, Global.gAusw.Variante != Global.eVariante.Kontostand) && Global.gAusw.Variante != Global.eVariante.Kontostand) return false;
                else
                {
                    Global.gAusw.Name = txtAuswName.Text;
                    return Berechnung.DoAuswertung(false);
                }
            }
            else
            {
                // In every other mode the Kontostand variant skips opening the recordset entirely.
                if(Global.gAusw.Variante != Global.eVariante.Kontostand)
                {
                    if (!Global.OpenUmsatzRecordset(Global.gAusw.KontoID, Global.gAusw.dVon, Global.gAusw.dBis, true)) return false;
                }
                Global.gAusw.Name = txtAuswName.Text;
                return Berechnung.DoAuswertung(false);
            }
        }

        public void SetOptions()
        {
            chkEinzelKto.IsChecked = Global.gAusw.EinzelKto;
            chkUmbuch.IsChecked = Global.gAusw.Umbuchung;
            txtAuswName.Text = Global.gAusw.Name;
        }
        
        /// <summary>
        /// Fields are joined with ';' and lists inside a field use ':' or '~', so a list never
        /// splits the record.
        /// </summary>
        private void SetAuswDataString()
        {
            string auswString = "";
            Global.gAuswData = Global.gAusw.Name + ";";
            Global.gAuswData += (int)Global.gAusw.Variante + ";";
            Global.gAuswData += Global.gAusw.Darstellung + ";";
            // Writes -1 when rbVon is checked and 0 otherwise.
            Global.gAuswData += Global.gfrmAusw.z.rbVon.IsChecked.Value ? "-1;" : "0;";
            Global.gAuswData += Global.gAusw.Bereich + ";";
            Global.gAuswData += Global.gAusw.dVon.ToShortDateString() + ";";
            Global.gAuswData += Global.gAusw.dBis.ToShortDateString() + ";";
            Global.gAuswData += Global.gAusw.KontoID + ";";

            // Each account ID is followed by ':', so IDs 3 and 7 give "3:7:;".
            foreach (clsKonto konto in Global.gAusw.Konten)
            {
                auswString += konto.KontoID + ":";
            }

            Global.gAuswData += auswString + ";";

            Global.gAuswData += Global.gAusw.Umbuchung ? "1;" : "0;";
            Global.gAuswData += Global.gAusw.NullAnzeigen ? "1;" : "0;";
            Global.gAuswData += Global.gAusw.EinzelKto ? "1;" : "0;";
            Global.gAuswData += Global.gAusw.HauptKatSumme ? "1;" : "0;";
            Global.gAuswData += Global.gAusw.Notizen ? "1;" : "0;";
            auswString = "";
            string e = "";
            string oLevel = "";

            // The loop runs once per entry in AuswahlIDs and pads shorter lists. IDs [5,9], Empf
            // ["A"] and no levels give "5~9", "A~" and "0~0" once the last '~' is trimmed. A null
            // AuswahlIDs leaves all three fields empty.
            if (Global.gAusw.AuswahlIDs != null)
            {
                for (int x = 0; x < Global.gAusw.AuswahlIDs.Count; x++)
                {
                    auswString += Global.gAusw.AuswahlIDs.Count > x ? Global.gAusw.AuswahlIDs[x] + "~" : "0~";
                    e += Global.gAusw.AuswahlEmpf.Count > x ? Global.gAusw.AuswahlEmpf[x] + "~" : "~";
                    oLevel += Global.gAusw.OutlineLevel.Count > x ? Global.gAusw.OutlineLevel[x] + "~" : "0~";
                }
                if (auswString.Length > 0) auswString = auswString.Substring(0, auswString.Length - 1);
                if (e.Length > 0) e = e.Substring(0, e.Length - 1);
                if (oLevel.Length > 0) oLevel = oLevel.Substring(0, oLevel.Length - 1);
            }

            Global.gAuswData += auswString + ";";
            Global.gAuswData += e + ";";
            Global.gAuswData += oLevel + ";";
            Global.gAuswData += Global.gAusw.Kostenstelle + ";";
            Global.gAuswData += Global.gAusw.AnzeigeUms ? "1;" : "0;";
            Global.gAuswData += Global.gAusw.AktMonth ? "1;" : "0;";
            Global.gAuswData += Global.gAusw.NoSaldo ? "1;" : "0;";

            Global.GetChartLookAndFeel();
            // Semicolons in GraphSettings become '~' so they can't split the record.
            Global.gAuswData += Global.gAusw.GraphSettings.Replace(";", "~");
            Global.gAuswData += ";" + Global.gAusw.BisString + ";";

        }

    }
}
