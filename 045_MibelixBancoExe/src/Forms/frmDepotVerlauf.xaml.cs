/*
 * Shows the saldo history of one account: the DepotVerlauf rows of type Saldo for mKontoID, sorted
 * by date, in a two-column grid. Toolbar keys reach tbUnten_Click, which calls the edit, add,
 * delete or close-out action. Each of these hands off to clsDepotSaldo or runs a DELETE, then
 * rebuilds the grid with zeigeDaten. zeigeDaten also sets mAbgeschlossen from the loaded rows, and
 * that flag blocks Edit and Neu. The Loaded handler must set up the grid columns before the first
 * zeigeDaten call.
 */
using Mibelix.Banco;
using Mibelix.Banco.Db;
using Mibelix.Banco.Enumerations;
using Mibelix.Banco.Exe.Forms;
using System;
using Mibelix.Banco.Procs;
using System.Data;
using System.Windows;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;

namespace Mibelix.Banco.Exe.Forms
{
    public partial class frmDepotVerlauf : MibelixFormBase
    {
        public string Saldo;
        public string Datum;

        /// <summary>
        /// Account whose history is shown. It is set once in the constructor and used in the query,
        /// in AddSaldo and in Abschluss.
        /// </summary>
        int mKontoID;

        /// <summary>
        /// True once zeigeDaten has loaded a row with DepotID -1. It is reset on every reload.
        /// </summary>
        bool mAbgeschlossen = false;

        public frmDepotVerlauf(int kontoID)
        {
            InitializeComponent();
            // Each entry pairs a label with the key string that tbUnten_Click later receives.
            tbUnten.Add("_Ändern", "edit");
            tbUnten.Add("_Hinzufügen", "new");
            tbUnten.Add("_Löschen", "delete");
            tbUnten.Add("_Abschließen", "abschluss", "rechte");
            tbUnten.Add("_Schließen", "ok");
            this.mKontoID = kontoID;
        }

        private void tbUnten_Click(string key)
        {
            // Keys match those registered in the constructor. Any other key does nothing.
            switch (key)
            {
                case "edit":
                    Edit();
                    break;
                case "new":
                    Neu();
                    break;
                case "delete":
                    Delete();
                    break;
                case "abschluss":
                    Abschluss();
                    break;
                case "ok":
                    this.Close();
                    break;
            }
        }

        void Edit()
        {
            if (mAbgeschlossen)
                return;
            // Editing needs exactly one selected row. No selection or several selected rows do
            // nothing.
            if (grdDepot.SelectedRows.Count == 1)
            {
                // The selected value is the row data set in zeigeDaten, so it is the DepotVerlauf
                // ID.
                int rowId = grdDepot.SelectedRows[0];
                clsDepotSaldo.EditSaldo(rowId);
                zeigeDaten();
            }
        }

        void Delete()
        {
            if (grdDepot.SelectedRows.Count <= 0)
                return;
            // No is the default result, so only an explicit Yes goes on to delete.
            if (System.Windows.MessageBox.Show("Möchten Sie die markierten Zeilen löschen?", "Löschen", System.Windows.MessageBoxButton.YesNo,
                MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                return;
            // One DELETE statement runs per selected ID. The grid is reloaded once, after all of
            // them.
            for (int w = 0; w < grdDepot.SelectedRows.Count; w++)
            {
                int rowId = grdDepot.SelectedRows[w];
                User.Db.Execute("DELETE FROM DepotVerlauf WHERE ID = " + rowId);
            }
            zeigeDaten();
        }

        void Neu()
        {
            if (mAbgeschlossen)
                return;
            // A new entry starts with the saldo "0,00", written with a decimal comma.
            clsDepotSaldo.AddSaldo(mKontoID, "0,00");
            zeigeDaten();
        }

        void Abschluss()
        {
            // After the close-out, the reload finds the row with DepotID -1 and shows tbAbschluss.
            clsDepotSaldo.Abschluss(mKontoID);
            zeigeDaten();
        }

        private void MibelixFormBase_Loaded(object sender, RoutedEventArgs e)
        {
            // Column order sets the grid layout: Datum is column 0 and Saldo is column 1, matching
            // the SetText indexes in zeigeDaten.
            DataTable tabelle = new DataTable();
            tabelle.Columns.Add("Datum");
            tabelle.Columns.Add("Saldo");
            grdDepot.Clear();
            grdDepot.Init(tabelle, true);
            zeigeDaten();
        }

        void zeigeDaten()
        {
            // The state is reset first, so it reflects only the rows loaded now.
            tbAbschluss.Visibility = Visibility.Hidden;
            mAbgeschlossen = false;
            int rowIndex = 0;
            RecordSet rs = new RecordSet("SELECT * FROM DepotVerlauf WHERE Typ = " + (int)DepotVerlaufTypen.Saldo + " AND KontoID = " + mKontoID + " ORDER BY Datum", User.Db);
            grdDepot.Clear();
            // The grid is sized to the record count before it is filled row by row.
            grdDepot.Rows = rs.RecordCount;
            while (!rs.EOF)
            {
                grdDepot.SetText(rowIndex, 0, rs.GetValue("Datum"));
                grdDepot.SetText(rowIndex, 1, MibelixProcs.FormatBetragOut(rs.GetValue("Saldo")));
                // The ID is stored as row data, so selections give back database IDs for Edit and
                // Delete.
                grdDepot.SetRowData(rowIndex, rs.GetLong("ID"));
                rowIndex++;
                // DepotID -1 marks a close-out entry. One such row is enough to lock editing and
                // adding.
                if (rs.GetLong("DepotID") == -1)
                {
                    mAbgeschlossen = true;
                    tbAbschluss.Visibility = Visibility.Visible;
                }
                rs.MoveNext();
            }
            grdDepot.SetItemSource(false);
        }
    }
}
