/*
 * Wizard page that lets the user choose one saved export to run automatically and one as the
 * instant export. It stores that choice in the Typ column of each row in the Daten table. The
 * owner calls Clear, then Add once for each saved export, then EnableExports and SetOptions.
 * Plausi then maps each combo position back to its row ID through mIDs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Export
{
    /// <summary>
    /// Konfiguration: welcher gespeicherte Export beim Programmende automatisch läuft (Typ Auto)
    /// und welcher der Sofort-Export ist (Typ AppExport); ein Export, der beides ist, bekommt AutoApp.
    /// </summary>
    public partial class AutoExport : MibelixWizardPage
    {
        /// <summary>
        /// Runs parallel to the combo entries: mIDs[i] is shown at cboAuto index i and at cboSofort
        /// index i + 1, because cboSofort has a placeholder first entry.
        /// </summary>
        private List<int> mIDs = new List<int>();

        public AutoExport()
        {
            InitializeComponent();
        }

        public Grid GetGrid()
        {
            return grd;
        }

        public override bool OnLoad()
        {
            return true;
        }

        /// <summary>
        /// Schreibt den Typ jedes gespeicherten Exports nach der Auswahl neu.
        /// </summary>
        public override bool Plausi()
        {
            try
            {
                BralaLia.Flag.ExAutoPrgEnd = (chkAuto.IsChecked == true);
                for (int i = 0; i < mIDs.Count; i++)
                {
                    // For example, with three exports, cboAuto index 1 and cboSofort index 2, only
                    // i = 1 matches both and becomes AutoApp. The others fall back to Export.
                    bool bAuto = (i == cboAuto.SelectedIndex);
                    bool bSofort = (i + 1 == cboSofort.SelectedIndex);
                    // Every export that was not chosen is reset to plain Export, so the previous
                    // automatic or instant export loses that role.
                    Global.eDataTyp typ = Global.eDataTyp.Export;
                    if (bAuto && bSofort) typ = Global.eDataTyp.AutoApp;
                    else if (bAuto) typ = Global.eDataTyp.Auto;
                    else if (bSofort) typ = Global.eDataTyp.AppExport;

                    RecordSet rs = new RecordSet("select * from Daten where ID = " + mIDs[i].ToString(), Global.gDB);
                    rs.MoveFirst();
                    // A missing row is skipped, and a row that already has the right Typ is not
                    // written again.
                    if (!rs.EOF && rs.GetLong("Typ") != (int)typ)
                    {
                        rs.SetLong("Typ", (int)typ);
                        rs.Update();
                    }
                    rs.Close();
                }
                // Reloads the list of saved exports so the new types appear there.
                Global.gfrmExport.g.FillGrid();
                MessageBox.Show("Die Einstellungen wurden gespeichert.", "Automatischer Export", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception e)
            {
                MessageBox.Show("Die Einstellungen konnten nicht gespeichert werden:" + Environment.NewLine + e.Message, "Automatischer Export", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        public void Clear()
        {
            mIDs.Clear();
            cboAuto.Items.Clear();
            cboSofort.Items.Clear();
            // This placeholder takes index 0, which is why Add shifts the cboSofort positions by
            // one.
            cboSofort.Items.Add("(kein Sofort-Export)");
        }

        public void Add(string sName, int id)
        {
            mIDs.Add(id);
            cboAuto.Items.Add(sName);
            cboSofort.Items.Add(sName);
        }

        /// <summary>
        /// indAutoExport zählt ab 0, indAppAutoExport ab 1 (0 = kein Sofort-Export).
        /// </summary>
        public void EnableExports(bool b, int indAutoExport, int indAppAutoExport)
        {
            chkAuto.IsEnabled = b;
            cboAuto.IsEnabled = b;
            cboSofort.IsEnabled = b;
            // When disabled, cboAuto selects nothing (-1) and cboSofort selects the placeholder
            // (0). Plausi then matches no index and sets every export to Export.
            cboAuto.SelectedIndex = b ? indAutoExport : -1;
            cboSofort.SelectedIndex = b ? indAppAutoExport : 0;
        }

        public void SetOptions()
        {
            chkAuto.IsChecked = BralaLia.Flag.ExAutoPrgEnd;
        }
    }
}
