/*
 * Lets the user pick which accounts an evaluation covers, as a wizard page. The grid of clsKonto
 * rows is filled either from the account list that Global.gKonten puts into cboKonto or, when the
 * inactive checkbox is ticked, straight from the konten table. Both paths filter by a type mask
 * chosen from Global.gAusw.Variante. SetKonten re-ticks rows from the selection saved in
 * Global.gAusw, and Plausi writes the ticked rows back there together with a KontoID summary. Row
 * clicks and the select-all box keep each other in step through the DoCheckEvent flag.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;
using Mibelix.Banco;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Db;

namespace Mibelix.Banco.Auswertung
{
    /// <summary>
    /// Interaction logic for Konto.xaml
    /// </summary>
    public partial class Konto : MibelixWizardPage
    {
        /// <summary>
        /// While false, the select-all handlers return at once, so CheckIfAllChecked can set the
        /// box without re-ticking or clearing every row.
        /// </summary>
        bool DoCheckEvent = true;
        public Konto()
        {
            InitializeComponent();
        }
        public System.Windows.Controls.Grid GetGrid()
        {
            return grd;
        }
        public override bool OnLoad()
        {
            return true;
        }
        public override bool Plausi()
        {
            // Rebuilds the stored selection from scratch so accounts unticked since the last pass
            // are dropped.
            Global.gAusw.KontenClear();
            foreach (clsKonto k in grdKonten.Items)
            {
                if (k.isChecked)
                { Global.gAusw.KontoSet(k); }
            }
            // KontoID sums up the selection: -1 means every listed account, a real ID means
            // exactly one, and 0 means several but not all. With 4 rows and 4 ticked it is -1, and
            // with 1 of 4 ticked it is that row's ID. An empty grid with nothing ticked also gives
            // 0 == 0 and so -1.
            if (Global.gAusw.KontoCount == grdKonten.Items.Count)
                Global.gAusw.KontoID = -1;
            else if (Global.gAusw.KontoCount == 1)
                Global.gAusw.KontoID = Global.gAusw.KontoGet(0).KontoID;
            else
            {
                // Reached only when the count is neither all rows nor one, so zero ticked rows
                // must be caught here before 0 is stored.
                if (Global.gAusw.KontoCount == 0) //mindestens ein Konto kkennzeichnen
                {
                    MessageBox.Show("Bitte wählen Sie ein Konto aus", Global.WizardTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return false;
                }
                Global.gAusw.KontoID = 0;
            }
            return true;
        }
        public void ShowInaktivKonten()
        {
            // The mask value depends only on whether the variant is Kontostand, and it is ANDed
            // with KontoTyp in the query.
            mibelixKontoTyp ek = 0;
            if (Global.gAusw.Variante == Global.eVariante.Kontostand)
                ek = (mibelixKontoTyp)207;
            else ek = (mibelixKontoTyp)195;
            // Accounts with a negative Nr are the ones FillKontoGridAlleKonten marks as inactive;
            // the checkbox is shown only if at least one such account matches the mask.
            using (RecordSet rs = new RecordSet("select id from konten where nr < 0 AND ((KontoTyp & " + ek.ToString() + ") != 0) ", Global.gDB))
            {
                rs.MoveFirst();
                chkInaktivKonto.Visibility = (rs.RecordCount > 0) ? Visibility.Visible : Visibility.Hidden;
            }
            // A hidden checkbox falls back to the plain list even if it is still ticked.
            if (chkInaktivKonto.Visibility == Visibility.Visible && chkInaktivKonto.IsChecked.Value)
                FillKontoGridAlleKonten();
            else FillKontoGrid();
        }
        public void FillKontoGrid()
        {
            grdKonten.Items.Clear();
            cboKonto.Items.Clear();
            int i = 0;
            mibelixKontoTyp ek = 0;
            if (Global.gAusw.Variante == Global.eVariante.Kontostand)
                ek = (mibelixKontoTyp)207;
            else
                ek = (mibelixKontoTyp)195;
            // Fills cboKonto with KontoDaten items; the loop below turns each one into a grid row,
            // so the combo box acts as the source list.
            Global.gKonten.Anzeige(cboKonto, false, ek, (BralaLia.mibelixRights)3);
            i = 0;
            for (; i < cboKonto.Items.Count; i++)
            {
                KontoDaten kto = (KontoDaten)cboKonto.Items[i];
                clsKonto k = new clsKonto
                {
                    isChecked = true,
                    Kontonummer = kto.KontoNummer,
                    Kontoname = kto.KontoName,
                    KontoID = kto.KontoID,
                    BankID = kto.BankID,
                    Waehrung = kto.KontoWährung,
                    Typ = kto.KontoTyp
                };
                // An empty name falls back to the account number so the row still shows a label.
                if (k.Kontoname == "")
                    k.Kontoname = k.Kontonummer;
                // In change modes rows start unticked, so that SetKonten can tick only the
                // accounts saved with the evaluation.
                if (Global.gModus == Global.eModus.ChangeStart || Global.gModus == Global.eModus.Change)
                    k.isChecked = false;
                grdKonten.Items.Add(k);
            }
            // Re-applies a ticked select-all box to the newly built rows.
            if (chkSelectAll.IsChecked.Value)
                chkSelectAll_Checked(null, null);
        }
        public void FillKontoGridAlleKonten()
        {
            grdKonten.Items.Clear();
            mibelixKontoTyp ek = 0;
            int i = 0;
            if (Global.gAusw.Variante == Global.eVariante.Kontostand)
                ek = (mibelixKontoTyp)207;
            else
                ek = (mibelixKontoTyp)195;
            // Active accounts (Nr > 0) come first in Nr order, then the inactive ones (Nr < 0)
            // from the second query. Rows with Nr equal to zero match neither query.
            using (RecordSet rs = new RecordSet("select * from konten where ((KontoTyp & " + ek.ToString() + ") != 0) and Nr > 0 order by Nr ASC  ", Global.gDB))
            {
                rs.MoveFirst();
                i = rs.RecordCount;
                while (!rs.EOF)
                {
                    clsKonto k = new clsKonto
                    {
                        isChecked = true,
                        Inaktiv = false,
                        Kontonummer = rs.GetValue("KontoNummer"),
                        Kontoname = rs.GetValue("KontoName"),
                        KontoID = rs.GetLong("ID"),
                        BankID = rs.GetLong("BankID"),
                        Waehrung = rs.GetValue("KontoWährung")
                    };
                    if (k.Kontoname == "")
                        k.Kontoname = k.Kontonummer;
                    if (k.Inaktiv)
                        k.Kontoname = "(" + k.Kontoname + ", Inaktiv)";
                    if (Global.gModus == Global.eModus.ChangeStart || Global.gModus == Global.eModus.Change)
                        k.isChecked = false;
                    grdKonten.Items.Add(k);
                    rs.MoveNext();
                }
            }

            // Rows read here get Inaktiv set, and their names are wrapped as "(name, Inaktiv)".
            using (RecordSet rs = new RecordSet("select * from konten where ((KontoTyp & " + ek.ToString() + ") != 0) and Nr < 0 order by Nr ASC  ", Global.gDB))
            {
                rs.MoveFirst();
                i = rs.RecordCount;
                while (!rs.EOF)
                {
                    clsKonto k = new clsKonto
                    {
                        isChecked = true,
                        Inaktiv = true,
                        Kontonummer = rs.GetValue("KontoNummer"),
                        Kontoname = rs.GetValue("KontoName"),
                        KontoID = rs.GetLong("ID"),
                        BankID = rs.GetLong("BankID"),
                        Waehrung = rs.GetValue("KontoWährung")
                    };
                    if (k.Kontoname == "")
                        k.Kontoname = k.Kontonummer;
                    if (k.Inaktiv)
                        k.Kontoname = "(" + k.Kontoname + ", Inaktiv)";
                    if (Global.gModus == Global.eModus.ChangeStart || Global.gModus == Global.eModus.Change)
                        k.isChecked = false;
                    grdKonten.Items.Add(k);
                    rs.MoveNext();
                }
            }

        }
        /// <summary>
        /// Restores the inactive checkbox from the saved state, then runs its click logic to refill
        /// the grid and re-apply the saved selection.
        /// </summary>
        public void SetKonten2()
        {
            chkInaktivKonto.IsChecked = Global.gAusw.InaktivKonto;
            chkInaktivKonto_Click(null, null);
        }
        public void SetKonten()
        {
            chkSelectAll.IsChecked = false;
            // A negative KontoID is the all-accounts value written by Plausi, so select-all is
            // ticked instead of matching IDs.
            if (Global.gAusw.KontoID < 0)
            {
                chkSelectAll.IsChecked = true;
                // The handler is called directly so the rows get ticked even when no Checked event
                // follows the assignment.
                chkSelectAll_Checked(this, null);
            }
            else
            {
                // Only ticks matching rows and never clears any; saved accounts with no row in the
                // grid are passed over.
                foreach (clsKonto k in Global.gAusw.Konten)

                {
                    if (Global.gAusw.Konten != null)
                    {
                        foreach (clsKonto ck in grdKonten.Items)
                        {
                            if (ck.KontoID == k.KontoID)
                            {
                                ck.isChecked = true;
                                break;
                            }
                        }
                    }
                }
            }
        }

        private void chkSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            if (!DoCheckEvent) return;
            foreach (clsKonto k in grdKonten.Items)
                k.isChecked = true;
        }

        private void chkSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!DoCheckEvent) return;
            foreach (clsKonto k in grdKonten.Items)
                k.isChecked = false;
        }


        private void DataRowMouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                // If the lookup or cast throws, for example with no row selected, the toggle is
                // skipped but the select-all box is still brought in line.
                clsKonto kc = (clsKonto)grdKonten.Items[grdKonten.SelectedIndex];
                kc.isChecked = !kc.isChecked;
            }
            catch { }
            CheckIfAllChecked();
        }
        void CheckIfAllChecked()
        {
            // Stays true only if every row is ticked; an empty grid gives true.
            bool b = true;
            foreach (clsKonto k in grdKonten.Items)
                b = b && k.isChecked && b;
            // Blocks the select-all handlers while the box is set. With one of three rows unticked
            // the box turns off, but the other two rows keep their ticks.
            DoCheckEvent = false;
            chkSelectAll.IsChecked = b;
            DoCheckEvent = true;
        }


        private void chkInaktivKonto_Click(object sender, RoutedEventArgs e)
        {
            // Stores the choice in the shared state before refilling, then SetKonten restores the
            // saved ticks on the new rows.
            Global.gAusw.InaktivKonto = chkInaktivKonto.IsChecked.Value;
            if (chkInaktivKonto.IsChecked.Value)
                FillKontoGridAlleKonten();
            else FillKontoGrid();
            SetKonten();
        }
    }
}
