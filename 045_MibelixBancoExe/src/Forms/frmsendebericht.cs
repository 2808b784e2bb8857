/*
 * Shows sent orders (Typ equal to AUFT_TYP_GESENDET) whose Flags value has bit 1 set in a grid of
 * account name, order text and error text. Clicking a row loads that order's full details into a
 * second grid. The constructor adds the OK and log toolbar buttons. On load the list is filled
 * before a version check that may close the window. The log button first offers the current notes
 * and opens the send logs only if the user declines.
 */
using System;
using System.Windows;
using System.Data;
using System.Windows.Controls;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Grids;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Db;

namespace Mibelix.Banco.Exe.Forms
{
    public partial class frmSendeBericht : MibelixFormBase
    {
        public frmSendeBericht()
        {
            InitializeComponent();

            this.tbUnten.Add("_Ok", "ok");
            this.tbUnten.Add("_Protokolle anzeigen", "log", "sendeprotokoll");
        }

        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    {
                        this.Close();
                        break;
                    }
                case "log":
                    {
                        // Answering Yes shows only the current notes; the send logs open only on
                        // No, so the user must click again to see them.
                        if (MessageBox.Show("Möchten Sie vor Anzeige der Sendeprotokolle die aktuellen Hinweise zu bekannten Problemen lesen?" + Environment.NewLine + Environment.NewLine + "Eventuell ist dieses Problem bereits bekannt und es gibt hierfür eine Lösung.", "Aktuelle Hinweise", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            Global.ZeigeAktuelleHinweise();
                        }
                        else
                        {
                            clsForms.ShowSendeprotokolle(this);
                        }
                        break;
                    }
            }
        }

        private void MibelixFormBase_Loaded(object sender, RoutedEventArgs e)
        {
            zeigeDaten();

            // The grid is filled before the version check, so it is loaded even when the window
            // closes right away.
            if (frmVersionHinweis.CheckVersion())
                this.Close();
        }

        private void zeigeDaten()
        {
            int row = 0;
            // SQL drops rows with Flags 0, and the loop below keeps only rows with bit 1 set:
            // Flags 2 is fetched but skipped, while Flags 3 is shown.
            Db.RecordSet rsAuftr = new Mibelix.Banco.Db.RecordSet("SELECT * FROM Aufträge WHERE Typ = " + Option.BanCoKonstanten.AUFT_TYP_GESENDET.ToString() + " AND Flags <> 0", User.Db);
            if (rsAuftr.State() == 1) // OPEN
            {
                rsAuftr.MoveFirst();
                grdDaten.Init(MibelixGridBase.eModus.Sendebericht);
                while (!rsAuftr.EOF)
                {
                    if ((rsAuftr.GetLong("Flags") & 1) != 0)
                    {
                        // The row count grows by one before SetText so that index row exists; row
                        // advances only for kept records.
                        grdDaten.Rows = row + 1;
                        grdDaten.SetText(row, 0, User.Konten.ItemByID(rsAuftr.GetLong("KontoID")).KontoName);
                        grdDaten.SetText(row, 1, clsHbSubs.HbAuftragsText(rsAuftr));
                        string errText = rsAuftr.GetValue("ErrText");
                        errText = errText.Replace('\t', ' ');
                        grdDaten.SetText(row, 2, errText);
                        // The stored order ID is what GridClicked later hands to zeigeDetails.
                        grdDaten.SetRowData(row, rsAuftr.GetLong("ID"));
                        row++;
                    }
                    rsAuftr.MoveNext();
                }
                // The item source is bound once, after all rows are written.
                grdDaten.SetItemSource(false);
            }
        }

        private void GrdDaten_GridClicked(int Row, int ID)
        {
            zeigeDetails(ID);
        }

        private void zeigeDetails(int ID)
        {
            // An ID of 0 or below skips the lookup, leaving the details grid unchanged.
            if (ID > 0)
            {
                Db.RecordSet rsAuftr = new Mibelix.Banco.Db.RecordSet("SELECT * FROM Aufträge WHERE ID = " + ID.ToString(), User.Db);
                if (rsAuftr.State() == 1) // OPEN
                {
                    rsAuftr.MoveFirst();
                    grdDetails.Init(MibelixGridBase.eModus.Details);
                    clsGrid.GridFillAuftrDetails(grdDetails, rsAuftr);
                    rsAuftr.Close();
                }
                rsAuftr = null;
            }
        }

        private void btnAktuell_Click(object sender, RoutedEventArgs e)
        {
            Global.ZeigeAktuelleHinweise();
        }
    }
}
