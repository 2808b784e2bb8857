/*
 * Shows the budgets stored in the Planung table with Typ 0 as a hierarchical grid, one row per
 * category that has a budget: top-level categories on level 0 and their child categories on level
 * 1. ZeigeDaten first reads all budgets into a dictionary keyed by category ID, holding the budget
 * ID and the formatted yearly amount from Jahresbetrag, and then rebuilds the grid row by row
 * through ZeigeZeile. Every action ends by rebuilding the whole grid, whether it is new, edit,
 * double-click or Aktualisiere.
 */
using System;
using System.Collections.Generic;
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Pages
{
    /// <summary>
    /// Budgetplanung: die Budgets (Tabelle Planung, Typ 0) je Kategorie im Hierarchie-Grid mit
    /// ihrem Jahresbetrag, den das Grid in zugeklappten Oberkategorien summiert (ab Spalte 1);
    /// Neu über die Budget-Frage, Bearbeiten mit frmBudgetNeu, Drucken über das Grid.
    /// </summary>
    public partial class pageBudgetplanung
    {
        #region Konstruktor
        public pageBudgetplanung()
        {
            InitializeComponent();
            dock.Init(spDock, spHeader);
            tbUnten.Add("_Neu", "neu", "neu", "Budget planen oder neu anlegen");
            tbUnten.Add("_Bearbeiten", "edit", "edit", "Das markierte Budget bearbeiten");
            ZeigeDaten();
        }
        #endregion

        #region IPage Members
        public override void Aktualisiere()
        {
            ZeigeDaten();
        }

        public override void Drucken()
        {
            DruckOptionen opt = clsDruck.WähleDruckBereich(DruckModus.Tabelle);
            if (!opt.Result) return;
            grdDaten.Druck(opt, clsDruck.GetHeaderNurTitel("Budgetplanung"), new string[] { "Budgetplanung" }, clsDruck.GetFooter(), new string[0]);
        }
        #endregion

        #region Daten
        /// <summary>
        /// Oberkategorien mit Budget auf Ebene 0, ihre Unterkategorien darunter auf Ebene 1.
        /// </summary>
        private void ZeigeDaten()
        {
            Dictionary<int, string[]> budgets = new Dictionary<int, string[]>();
            using (RecordSet rs = new RecordSet("SELECT * FROM Planung WHERE Typ = 0", User.Db))
            {
                // If two budgets share a KatID, the later record overwrites the earlier one, so
                // each category shows at most one budget.
                for (rs.MoveFirst(); !rs.EOF; rs.MoveNext())
                    budgets[rs.GetLong("KatID")] = new string[] { rs.GetLong("ID").ToString(), MibelixProcs.Betrag2String(Jahresbetrag(rs)) };
            }
            grdDaten.Init(MibelixGridBase.eModus.Budgetplanung, true);
            grdDaten.Clear();
            // The row count is reset to zero because ZeigeZeile appends each new row at the
            // current count.
            grdDaten.Rows = 0;
            foreach (KategorieDaten kat in User.Kategorien.Items)
            {
                ZeigeZeile(kat, 0, budgets);
                foreach (KategorieDaten sub in kat.Childs) ZeigeZeile(sub, 1, budgets);
            }
            grdDaten.SetItemSource();
        }

        private void ZeigeZeile(KategorieDaten kat, int ebene, Dictionary<int, string[]> budgets)
        {
            // Categories without a budget get no row; a child is still added on level 1 even when
            // its parent has no budget.
            if (!budgets.ContainsKey(kat.ID)) return;
            int zeile = grdDaten.Rows;
            grdDaten.Rows = zeile + 1;
            // The row data is the budget ID, which the Bearbeiten button reads back through
            // GetRowData.
            grdDaten.SetRowData(zeile, int.Parse(budgets[kat.ID][0]));
            grdDaten.SetOutlineLevel(zeile, ebene);
            grdDaten.SetText(zeile, 0, kat.Name);
            grdDaten.SetText(zeile, 1, budgets[kat.ID][1]);
        }

        /// <summary>
        /// Betrag je Turnus (Monate, 0 einmalig) aufs Jahr; individuell (999): die Monatswerte des
        /// laufenden Jahres aus Individuell (Sätze "Monatswerte*…*Jahr", tab-getrennt).
        /// </summary>
        private static double Jahresbetrag(RecordSet rs)
        {
            int turnus = rs.GetLong("Turnus");
            // The amount per interval is multiplied by the number of intervals per year: Turnus 3
            // with Betrag 100 gives 12 / 3 = 4, so 400; Turnus 0 counts once.
            if (turnus != 999) return MibelixProcs.BetragWert(rs.GetValue("Betrag")) * (turnus > 0 ? 12 / turnus : 1);
            double d = 0;
            foreach (string satz in rs.GetValue("Individuell").Split('\t'))
            {
                string[] f = satz.Split('*');
                // The last field is the year, and only sets for the current year count:
                // "10*20*<current year>" adds 30.
                if (f[f.Length - 1] != DateTime.Today.Year.ToString()) continue;
                for (int i = 0; i < f.Length - 1; i++) d += MibelixProcs.BetragWert(f[i]);
            }
            return d;
        }
        #endregion

        #region Ereignisse
        private void tbUnten_Click(string key)
        {
            // With no row selected, the edit button does nothing and the grid is not reloaded.
            if (key == "neu") Global.MainWin.DoBudgetplanung();
            else if (grdDaten.Row >= 0) Bearbeiten(grdDaten.GetRowData(grdDaten.Row));
            else return;
            ZeigeDaten();
        }

        private void grdDaten_GridDblClicked(int Row, int ID)
        {
            Bearbeiten(ID);
            ZeigeDaten();
        }

        private void Bearbeiten(int ID)
        {
            // IDs of zero or below open no dialog; the dialog is modal, so the reload that follows
            // sees the saved changes.
            if (ID > 0) new frmBudgetNeu(new clsBudgetData { ID = ID, Edit = true }).ShowDialog();
        }
        #endregion
    }
}
