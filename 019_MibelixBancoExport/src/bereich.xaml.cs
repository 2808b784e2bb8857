/*
 * Lets the user pick the date range for an export wizard step and turns that choice into
 * Global.gVon and Global.gBis. Four radio buttons select one of four choices: all data, an
 * explicit from/to pair, everything since the last export, or a named range from ctlBereich.
 * GetPeriod and SetPeriod store and restore the choice as a semicolon-separated string whose first
 * field is the kind, 0 to 3. Plausi writes the dates when the page is validated. The bLoaded flag
 * keeps date and range events raised before OnLoad from changing which radio button is checked.
 */
namespace Mibelix.Banco.Export
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Mibelix.Banco.Parser;
    using Mibelix.Banco.Procs;
    using Mibelix.Banco.Option;
    using Mibelix.Banco.Wizard;

    public partial class Bereich :MibelixWizardPage
    {
        /// <summary>
        /// Set by OnLoad. Until then, date and range changes leave the radio selection as it is, so
        /// setup done before the page loads does not move it.
        /// </summary>
        bool bLoaded;

        /// <summary>
        /// The parameters are ignored. A button click in the range control selects the named-range
        /// option, but only once bChange is true, and shows the control's from and to text.
        /// </summary>
        private void MenuClickHandler(string s, int i, string s2)
        {
            if(bChange) rbBereich.IsChecked = true;
            lblBereich.Content = "von: " + ctlBereich.DatumVon + " bis: " + ctlBereich.DatumBis;
        }
        /// <summary>
        /// Becomes true only after the constructor has assigned the initial range, so a click
        /// handler run before that does not check rbBereich.
        /// </summary>
        private bool bChange = false;
        public Bereich()
        {
            InitializeComponent();
            ctlBereich.ButtonClick += MenuClickHandler;
            ctlBereich.Bereich = "aktueller Monat";
            bChange = true;
        }

        public Grid GetGrid()
        {
            return this.grd;
        }

        public string GetPeriod()
        {
            // Kind 1 carries both dates as current-culture short date strings, and an unset picker
            // counts as today. Kinds 0 and 2 keep two empty fields, and kind 3 carries the range
            // text.
            if (rbAlle.IsChecked.Value) return "0;;";
            else if (rbVon.IsChecked.Value) return "1;" + (dtVon.SelectedDate ?? System.DateTime.Now.Date).ToShortDateString() + ";" + (dtBis.SelectedDate ?? System.DateTime.Now.Date).ToShortDateString(); 
            else if (rbLastExport.IsChecked.Value) return "2;;";
            else return "3;" + ctlBereich.Bereich; 
        }

        public override bool OnLoad()
        {
            bLoaded = true;
            return true;
        }
        public override bool Plausi()
        {
            if (rbVon.IsChecked.Value)
            {
                Global.gVon = dtVon.SelectedDate.HasValue ? dtVon.SelectedDate.Value : System.DateTime.Now.Date;
                Global.gBis = dtBis.SelectedDate.HasValue ? dtBis.SelectedDate.Value : System.DateTime.Now.Date;
                // A reversed pair collapses to a single day at the from date.
                if (Global.gBis < Global.gVon) Global.gBis = Global.gVon;
            }
            else if (rbLastExport.IsChecked.Value)
            {
                Global.gVon = DateTime.MinValue;
                Global.gBis = DateTime.MaxValue;
            }
            else if (rbBereich.IsChecked.Value)
            {
                Global.gVon = ctlBereich.DatumVonAsDate;
                Global.gBis = ctlBereich.DatumBisAsDate;
            }
            else
            {
                Global.gVon = DateTime.MinValue;
                Global.gBis = DateTime.MaxValue;
            }
            // Without the export permission, the start is moved forward to now minus the number
            // parsed from Global.gsExportBeschr, counted in days.
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Export, false)) return true;
            else
            {
                int iMonate = MibelixProcs.StringToInt(Global.gsExportBeschr);
                DateTime dtCheck = DateTime.Now.AddDays(-iMonate);
                if (Global.gVon < dtCheck) Global.gVon = dtCheck;
            }
            return true;
        }

        public string GetPeriod(int ind)
        { 
            return this.ctlBereich.Bereich;
        }

        public void SetPeriod(string sPeriod)
        {
            string[] period = sPeriod.Split(new char[] {';'});
            switch (Convert.ToInt16(period[0]))
            {
                case 0 : rbAlle.IsChecked = true; break;
                case 1 : 
                    rbVon.IsChecked = true; 
                    dtVon.DisplayDate = Convert.ToDateTime(period[1]);
                    dtBis.DisplayDate = Convert.ToDateTime(period[2]);
                    dtVon.SelectedDate = dtVon.DisplayDate;
                    dtBis.SelectedDate = dtBis.DisplayDate;
                break;
                case 2 : rbLastExport.IsChecked = true; break;
            case 3 : 
                    rbBereich.IsChecked = true;
                    // davor wurden die Menüwerte als Index gespeichert. Ab 1.1 sollen die Texte gespeichert werden
                    short iBereich = 0;
                    // A numeric field is the older index format, so "3;1" restores "letzter
                    // Monat". Any other text is used as the range name directly.
                    if ( Int16.TryParse(period[1], out iBereich)) ctlBereich.Bereich = this.GetBereichFromIndex(period[1]);
                    else ctlBereich.Bereich = period[1];
                    Global.gVon = ctlBereich.DatumVonAsDate;
                    Global.gBis = ctlBereich.DatumBisAsDate;
                    break; 
            }
        }

        private void dtVon_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (bLoaded) rbVon.IsChecked = true;
        }

        private void dtBis_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (bLoaded) rbVon.IsChecked = true;
        }

        public string GetBereichFromIndex(string sBereich)
        {
            try
            {
                // Index 5 maps to six months and index 7 to twelve. Any other number or unparsable
                // text falls back to the current calendar year.
                switch (Convert.ToInt16(sBereich))
                {
                    case 0: return "aktueller Monat";
                    case 1: return "letzter Monat";
                    case 2: return "letzte 2 Monate";
                    case 3: return "letzte 3 Monate";
                    case 4: return "letzte 4 Monate";
                    case 5: return "letzte 6 Monate";
                    case 6: return "letzte 9 Monate";
                    case 7: return "letzte 12 Monate";
                }
                return "aktuelles Kalenderjahr";
            }
            catch
            {
                return "aktuelles Kalenderjahr";
            }
        }

        private void ctlBereich_SelectionChanged()
        {
            lblBereich.Content = ctlBereich.DatumVon + " - " + ctlBereich.DatumBis;
            if (bLoaded) rbBereich.IsChecked = true;
        }
    }
}
