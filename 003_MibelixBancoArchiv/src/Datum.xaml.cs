/*
 * A wizard page that collects the cutoff date and two options for archiving and stores them in
 * Global when the page is confirmed. The label shows the full database file name with ".bka9"
 * appended, for example "C:\Data\banco.mdb" becomes "C:\Data\banco.mdb.bka9".
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Archiv {
    public partial class Datum : MibelixWizardPage
    {

        public Datum() {
            InitializeComponent();
        }

        public Grid GetGrid() {
            return grd;
        }

        public override Boolean OnLoad() {
            lblSich.Content = Path.GetDirectoryName(Global.gDBName) + "\\" +
                              Path.GetFileName(Global.gDBName) + ".bka9";
            dtVon.SelectedDate = DateTime.Now;
            dtVon.DisplayDate = DateTime.Now;
            return true;
        }

        public override Boolean Plausi() {
            // The wizard cannot continue until a date is chosen.
            if (!dtVon.SelectedDate.HasValue) {
                return false;
            }
            Global.gDatumBis = dtVon.SelectedDate.Value;
            Global.gEntfern = chk2.IsChecked.Value;
            Global.gSichern = chk1.IsChecked.Value;
            return true;
        }

    }
}
