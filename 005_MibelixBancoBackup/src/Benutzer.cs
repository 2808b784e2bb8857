/*
 * Shows, as a backup wizard page, the users read from Userdat10.udb in the app-data folder.
 * FillBenutzerGrid opens the user database through Global.OpenUserDB, reads Global.gUserDB if it
 * is set, fills the grid with one clsBenutzer per UserDaten row in UserId order, then closes that
 * connection and sets it to null. Plausi lets the wizard go on only when the grid has at least one
 * row.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Mibelix.Banco.Db;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Backup
{
    /// <summary>
    /// Seite "Benutzer": zeigt die Benutzer aus Userdat10.udb, deren Daten gesichert werden.
    /// Gesichert wird jede Zeile von grdBenutzer.
    /// </summary>
    public class Benutzer : MibelixWizardPage
    {
        public DataGrid grdBenutzer = new DataGrid();

        public Benutzer()
        {
            Grid grd = new Grid();
            // Row 0 sizes to the caption and row 1 takes the remaining height for the grid.
            grd.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grd.RowDefinitions.Add(new RowDefinition());
            TextBlock tb = new TextBlock();
            tb.Text = "Die Daten folgender Benutzer werden gesichert:";
            tb.Margin = new Thickness(10);
            grd.Children.Add(tb);

            grdBenutzer.AutoGenerateColumns = false;
            grdBenutzer.IsReadOnly = true;
            grdBenutzer.CanUserAddRows = false;
            grdBenutzer.Margin = new Thickness(10);
            grdBenutzer.Columns.Add(new DataGridTextColumn { Header = "Benutzer", Binding = new Binding("Benutzer"), Width = 160 });
            // The star width lets the database path take whatever width the two fixed columns (160
            // and 200) leave.
            grdBenutzer.Columns.Add(new DataGridTextColumn { Header = "Datenbank", Binding = new Binding("Path"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            grdBenutzer.Columns.Add(new DataGridTextColumn { Header = "Einstellungen", Binding = new Binding("INIFile"), Width = 200 });
            Grid.SetRow(grdBenutzer, 1);
            grd.Children.Add(grdBenutzer);
            Content = grd;
        }

        /// <summary>
        /// Liest alle Benutzer aus Userdat10.udb im Anwendungsdaten-Verzeichnis
        /// </summary>
        public void FillBenutzerGrid()
        {
            // Clearing first keeps repeated calls from adding the same users twice; if reading
            // throws, the rows added before the error stay in the grid.
            grdBenutzer.Items.Clear();
            try
            {
                Global.OpenUserDB(Global.gsPathAppData + "Userdat10.udb");
                // If no connection is set, the grid stays empty, and Plausi later refuses to
                // continue.
                if (Global.gUserDB != null)
                {
                    RecordSet rs = new RecordSet("SELECT * FROM UserDaten ORDER BY UserId", Global.gUserDB);
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        clsBenutzer ben = new clsBenutzer();
                        ben.ID = rs.GetLong("UserID");
                        ben.Benutzer = rs.GetValue("Name");
                        ben.Path = rs.GetValue("Pfad");
                        ben.INIFile = rs.GetValue("INIDatei");
                        grdBenutzer.Items.Add(ben);
                        rs.MoveNext();
                    }
                    rs.Close();
                    Global.gUserDB.Close();
                    Global.gUserDB = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Benutzer lesen");
            }
        }

        /// <summary>
        /// Loading the page does not read users; the grid shows whatever FillBenutzerGrid put there
        /// last.
        /// </summary>
        public override bool OnLoad()
        {
            return true;
        }

        public override bool Plausi()
        {
            if (grdBenutzer.Items.Count > 0) return true;
            MessageBox.Show("Es wurden keine Benutzer gefunden.", "Datensicherung");
            return false;
        }
    }
}
