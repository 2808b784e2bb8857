/*
 * Last wizard page of the export. It shows the message of the finished run and, when the checkbox
 * is ticked, saves the export settings as a tab-separated record in the Daten table. Plausi and
 * WindowClosing both go through Save, which checks the name and then calls SaveExport. SaveExport
 * collects the settings from the other pages of Global.gfrmExport. When an existing export is
 * being edited (gbChangeGespExport), its row gGespExportID is overwritten instead of adding a new
 * one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Export
{
    /// <summary>
    /// Letzte Seite: zeigt das Ergebnis und speichert den Export auf Wunsch unter einem Namen
    /// (Tabelle Daten; Aufbau wie ihn GespExport.DoExport liest).
    /// </summary>
    public partial class ExportName : MibelixWizardPage
    {
        public ExportName()
        {
            InitializeComponent();

            lblInfoBot.Text = "Sie können jetzt über:" + Environment.NewLine +
                                    "'Neuer Export':     weitere Daten exportieren oder " + Environment.NewLine +
                                    "'Schließen':          das Export-Fenster schließen.";
        }

        public Grid GetGrid()
        {
            return this.grd;
        }

        public override bool OnLoad()
        {
            // Beim Bearbeiten eines gespeicherten Exports wird immer gespeichert.
            if (Global.gbChangeGespExport)
            {
                chkName.IsChecked = true;
                // The last page's Next button is relabelled "Speichern" because saving is forced
                // in edit mode.
                Global.gfrmExport.wiz.ChangeNextName(Global.gfrmExport.wiz.Count() - 1, "Speichern");
                lblInfoBot.Visibility = Visibility.Collapsed;
            }
            else
                lblInfoBot.Visibility = Visibility.Visible;

            Global.gfrmExport.wiz.EnableButton(0, false);
            return true;
        }

        public override bool Plausi()
        {
            return Save();
        }

        /// <summary>
        /// Zeigt die Meldung des letzten Exports.
        /// </summary>
        public void SetInfo()
        {
            lblInfoTop.Text = Global.gsInfo;
        }

        /// <summary>
        /// Speichert beim Schließen, wenn gewünscht.
        /// </summary>
        public void WindowClosing()
        {
            Save();
        }

        private bool Save()
        {
            // When saving is not wanted, nothing is written, edit mode ends and the page counts as
            // done.
            if (chkName.IsChecked != true)
            {
                Global.gbChangeGespExport = false;
                return true;
            }
            if (txtName.Text.Trim() == "")
            {
                MessageBox.Show("Bitte geben Sie dem Export einen Namen!", "Export speichern", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            // The duplicate check runs only for new exports, so an edited export can keep its own
            // name.
            if (!Global.gbChangeGespExport && Global.gfrmExport.g.Exists(txtName.Text))
            {
                MessageBox.Show("Ein Export mit diesem Namen ist schon gespeichert.", "Export speichern", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            bool bRet = SaveExport();
            // Unticking here makes the WindowClosing call after a successful Plausi return at once
            // instead of saving twice.
            chkName.IsChecked = false;
            Global.gbChangeGespExport = false;
            return bRet;
        }

        /// <summary>
        /// 0 Name, 1 Exportart, 2 Konten, 3 Format, 4 Felder, 5 Zeitraum, 7 Datei, 8 Optionen (Access: Kennwort).
        /// </summary>
        private bool SaveExport()
        {
            try
            {
                // Index 6 stays empty so fields 7 and 8 keep their positions.
                string[] saData = new string[9];
                saData[0] = txtName.Text;
                saData[1] = ((int)Global.gExport).ToString();
                saData[2] = Global.gfrmExport.k.GetSelectedIDs();
                saData[3] = Global.gfrmExport.f.GetFormat();
                saData[4] = Global.gfrmExport.fe.GetSortString();
                saData[5] = Global.gfrmExport.b.GetPeriod();
                saData[6] = "";
                saData[7] = Global.gBaseDateiname;
                if (Global.gExport == Global.eExport.Access)
                    saData[8] = Global.gfrmExport.p.GetPassword();
                else
                    saData[8] = (Global.gbMultiDatei ? "1" : "0") + ";" + (Global.gbUmsSplit ? "1" : "0") + ";" + (Global.gbUmsUngebucht ? "1" : "0");

                RecordSet rs = null;
                if (!Global.gbChangeGespExport)
                {
                    // Opens Daten filtered on ID 0 and appends a new row to it.
                    rs = new RecordSet("select * from Daten where ID = 0", Global.gDB);
                    rs.AddNew();
                    // The new ID is the current maximum plus one, for example 7 gives 8. New rows
                    // start as Typ Export, and AutoExport changes that later.
                    int max = Global.gDB.GetMax("ID", "Daten") + 1;
                    rs.SetLong("ID", max);
                    rs.SetLong("Typ", (int)Global.eDataTyp.Export);
                }
                else
                    rs = new RecordSet("select * from Daten where ID = " + Global.gGespExportID.ToString(), Global.gDB);

                rs.SetValue("Daten", String.Join("\t", saData));
                // The date is stored as text in the current culture's short date format.
                rs.SetValue("Datum", DateTime.Now.ToShortDateString());
                rs.Update();
                rs.Close();

                // Reloads the list of saved exports and clears the name so the next save starts
                // empty.
                Global.gfrmExport.g.FillGrid();
                txtName.Text = "";
            }
            catch (Exception e)
            {
                // Shows the full exception text, including the stack trace.
                MessageBox.Show("Der Export konnte nicht gespeichert werden:" + Environment.NewLine + e.ToString(), "Export speichern",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }
    }
}
