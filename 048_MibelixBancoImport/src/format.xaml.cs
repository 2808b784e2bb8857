/*
 * Lets an import wizard page choose the file format for an import. Each radio-button handler
 * writes the chosen format, the matching settings path flags and the state of grdQIFDatum into
 * static fields of Global. Most handlers then refresh the import form through SetCommonOptions.
 * ShowFormats decides which formats are offered for the current Global.gImport and preselects one.
 * GetFormat packs the selection into a string and SetFormat restores it from such a string, so
 * both must keep the same layout. Most handlers reach into Global.gfrmImport, so it should be
 * assigned before a format is checked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;
using Mibelix.Banco.Controls;

namespace Mibelix.Banco.Import
{
    /// <summary>
    /// Interaktionslogik für Format.xaml
    /// </summary>
    public partial class Format : MibelixWizardPage
    {
        public Format()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the grd element itself, a reference type, so callers work on the live layout.
        /// </summary>
        public Grid GetGrid()
        {
            return this.grd;
        }

        /// <summary>
        /// Copies the state of rbQIFTT into Global.gbQIFFormat when the page loads, using the same
        /// mapping as rbQIFTT_Checked. The cast requires IsChecked to be true or false, not null.
        /// </summary>
        public override bool OnLoad()
        {
            Global.gbQIFFormat = (bool)(rbQIFTT.IsChecked);
            return true;
        }

        /// <summary>
        /// Accepts the page in every case; nothing on it is validated.
        /// </summary>
        public override bool Plausi()
        { return true; }

        /// <summary>
        /// Back and forward navigation need no work on this page.
        /// </summary>
        public void OnWizardBackClick()
        { return; }

        public void OnWizardForwardClick()
        { return; }

        /// <summary>
        /// Serialises the selection as the enum's integer, a NUL separator and a suffix. For QIF
        /// the suffix is "0" when rbQIFMM is checked and "1" otherwise; every other format gets
        /// ";". With QIF at a value of 4 and MM checked, the result is "4", NUL, "0".
        /// </summary>
        public string GetFormat()
        {
            string format = "" + (int)Global.gFormat + "\0";

            switch (Global.gFormat)
            {
                case Global.eFormat.QIF:
                    if ((bool)(rbQIFMM.IsChecked))
                        format += "0";
                    else
                        format += "1";
                    break;

                default:
                    format += ";";
                    break;
            }
            return format;
        }

        public void SetFormat(string format)
        {
            // Splitting on NUL puts the integer in element 0 and the suffix in element 1. A string
            // without NUL yields only element 0.
            string[] format_split = format.Split('\0');

            // A value that matches no case below leaves the buttons and Global.gFormat unchanged.
            int format_int = MibelixProcs.StringToInt(format_split[0]);

            switch (format_int)
            {
                case (int)Global.eFormat.CSV:
                    rbCSV.IsChecked = true;
                    Global.gFormat = Global.eFormat.CSV;
                    // The CSV handler is also called directly with null arguments, which it
                    // ignores. This applies its path and option settings even when rbCSV was
                    // already checked, since WPF raises no Checked event for an unchanged value.
                    rbCSV_Checked(null, null);
                    break;

                case (int)Global.eFormat.CAMT:
                    rbCAMT.IsChecked = true;
                    Global.gFormat = Global.eFormat.CAMT;
                    break;

                case (int)Global.eFormat.OFX:
                    rbOFX.IsChecked = true;
                    Global.gFormat = Global.eFormat.OFX;
                    break;

                case (int)Global.eFormat.MT940:
                    rbMT940.IsChecked = true;
                    Global.gFormat = Global.eFormat.MT940;
                    break;

                case (int)Global.eFormat.QIF:
                    rbQIF.IsChecked = true;
                    // Element 1 must exist here, and GetFormat always writes it. "0" selects
                    // rbQIFMM; anything else, such as "1", selects rbQIFTT, mirroring GetFormat.
                    rbQIFMM.IsChecked = (format_split[1] == "0");
                    rbQIFTT.IsChecked = (format_split[1] != "0");
                    Global.gFormat = Global.eFormat.QIF;
                    break;

                case (int)Global.eFormat.XML:
                    rbXML.IsChecked = true;
                    Global.gFormat = Global.eFormat.XML;
                    break;
            }
        }


        /// <summary>
        /// Shows only the formats valid for Global.gImport and checks a default. Hidden keeps a
        /// button's layout slot, while Collapsed frees it. An import type without a case leaves
        /// every button as it was.
        /// </summary>
        public void ShowFormats() 
        {
            switch (Global.gImport)
            {
                // Umsätze offers CSV, QIF with grdQIFDatum, MT940, OFX and CAMT.
                case Global.eImport.Umsätze:
                    rbCSV.Visibility = Visibility.Visible;
                    rbQIF.Visibility = Visibility.Visible;
                    grdQIFDatum.Visibility = Visibility.Visible;
                    rbMT940.Visibility = Visibility.Visible;
                    rbOFX.Visibility = Visibility.Visible;
                    rbDTAUS.Visibility = Visibility.Collapsed;
                    rbDTAZV.Visibility = Visibility.Collapsed;
                    rbXML.Visibility = Visibility.Collapsed;
                    rbCAMT.Visibility = Visibility.Visible;
                    rbCSV.IsChecked = true;
                    break;

                case Global.eImport.Empfänger:
                    rbCSV.Visibility = Visibility.Visible;
                    rbQIF.Visibility = Visibility.Hidden;
                    grdQIFDatum.Visibility = Visibility.Hidden;
                    rbMT940.Visibility = Visibility.Hidden;
                    rbOFX.Visibility = Visibility.Hidden;
                    rbDTAUS.Visibility = Visibility.Hidden;
                    rbDTAZV.Visibility = Visibility.Hidden;
                    rbXML.Visibility = Visibility.Hidden;
                    rbCAMT.Visibility = Visibility.Hidden;
                    rbCSV.IsChecked = true;
                    break;

                // Kategorien is the only type besides Umsätze that shows QIF and grdQIFDatum.
                case Global.eImport.Kategorien:
                    rbCSV.Visibility = Visibility.Visible;
                    rbQIF.Visibility = Visibility.Visible;
                    grdQIFDatum.Visibility = Visibility.Visible;
                    rbMT940.Visibility = Visibility.Hidden;
                    rbOFX.Visibility = Visibility.Hidden;
                    rbDTAUS.Visibility = Visibility.Hidden;
                    rbDTAZV.Visibility = Visibility.Hidden;
                    rbXML.Visibility = Visibility.Hidden;
                    rbCAMT.Visibility = Visibility.Hidden;
                    rbCSV.IsChecked = true;
                    break;

                case Global.eImport.Mandat:
                    rbCSV.Visibility = Visibility.Visible;
                    rbQIF.Visibility = Visibility.Hidden;
                    grdQIFDatum.Visibility = Visibility.Hidden;
                    rbMT940.Visibility = Visibility.Hidden;
                    rbOFX.Visibility = Visibility.Hidden;
                    rbDTAUS.Visibility = Visibility.Hidden;
                    rbDTAZV.Visibility = Visibility.Hidden;
                    rbXML.Visibility = Visibility.Hidden;
                    rbCAMT.Visibility = Visibility.Hidden;
                    rbCSV.IsChecked = true;
                    break;

                // Zahlung offers CSV and XML, with CSV preselected.
                case Global.eImport.Zahlung:
                    rbCSV.Visibility = Visibility.Visible;
                    rbQIF.Visibility = Visibility.Collapsed;
                    grdQIFDatum.Visibility = Visibility.Collapsed;
                    rbMT940.Visibility = Visibility.Collapsed;
                    rbOFX.Visibility = Visibility.Collapsed;
                    rbDTAUS.Visibility = Visibility.Collapsed;
                    rbDTAZV.Visibility = Visibility.Collapsed;
                    rbXML.Visibility = Visibility.Visible;
                    rbCAMT.Visibility = Visibility.Collapsed;
                    rbCSV.IsChecked = true;
                    break;

                // Ausland has no CSV button, so DTAZV is preselected instead. This is the only
                // case that does not check rbCSV.
                case Global.eImport.Ausland:
                    rbCSV.Visibility = Visibility.Collapsed;
                    rbQIF.Visibility = Visibility.Collapsed;
                    grdQIFDatum.Visibility = Visibility.Collapsed;
                    rbMT940.Visibility = Visibility.Collapsed;
                    rbOFX.Visibility = Visibility.Collapsed;
                    rbDTAUS.Visibility = Visibility.Collapsed;
                    rbDTAZV.Visibility = Visibility.Visible;
                    rbXML.Visibility = Visibility.Visible;
                    rbCAMT.Visibility = Visibility.Collapsed;
                    rbDTAZV.IsChecked = true;
                    break;

                // OPOS, Depot and DepotUms each offer CSV alone.
                case Global.eImport.OPOS:
                    rbCSV.Visibility = Visibility.Visible;
                    rbQIF.Visibility = Visibility.Collapsed;
                    grdQIFDatum.Visibility = Visibility.Collapsed;
                    rbMT940.Visibility = Visibility.Collapsed;
                    rbOFX.Visibility = Visibility.Collapsed;
                    rbDTAUS.Visibility = Visibility.Collapsed;
                    rbDTAZV.Visibility = Visibility.Collapsed;
                    rbXML.Visibility = Visibility.Collapsed;
                    rbCAMT.Visibility = Visibility.Collapsed;
                    rbCSV.IsChecked = true;
                    break;

                case Global.eImport.Depot:
                    rbCSV.Visibility = Visibility.Visible;
                    rbQIF.Visibility = Visibility.Collapsed;
                    grdQIFDatum.Visibility = Visibility.Collapsed;
                    rbMT940.Visibility = Visibility.Collapsed;
                    rbOFX.Visibility = Visibility.Collapsed;
                    rbDTAUS.Visibility = Visibility.Collapsed;
                    rbDTAZV.Visibility = Visibility.Collapsed;
                    rbXML.Visibility = Visibility.Collapsed;
                    rbCAMT.Visibility = Visibility.Collapsed;
                    rbCSV.IsChecked = true;
                    break;

                case Global.eImport.DepotUms:
                    rbCSV.Visibility = Visibility.Visible;
                    rbQIF.Visibility = Visibility.Collapsed;
                    grdQIFDatum.Visibility = Visibility.Collapsed;
                    rbMT940.Visibility = Visibility.Collapsed;
                    rbOFX.Visibility = Visibility.Collapsed;
                    rbDTAUS.Visibility = Visibility.Collapsed;
                    rbDTAZV.Visibility = Visibility.Collapsed;
                    rbXML.Visibility = Visibility.Collapsed;
                    rbCAMT.Visibility = Visibility.Collapsed;
                    rbCSV.IsChecked = true;
                    break;
            }
        }

        /// <summary>
        /// Sets CSV as the format, loads both CSV path flags, disables grdQIFDatum and clears
        /// chkXMLDurch on gfrmImport.d before calling SetCommonOptions.
        /// </summary>
        private void rbCSV_Checked(object sender, RoutedEventArgs e)
        {
            // Any exception in this handler is swallowed, which can leave Global partly updated.
            try
            {
                // Until Global.gfrmImport is assigned, the handler does nothing, so a Checked
                // event raised earlier changes no Global state.
                if (Global.gfrmImport == null) return;

                Global.gFormat = Global.eFormat.CSV;
                Global.gBancoPathFlag = BralaLia.mibelixSettings.umsaetzeImportCSV;
                Global.gBancoPathFlag_old = BralaLia.mibelixSettings.umsaetzeImportCSV_Old;
                grdQIFDatum.IsEnabled = false;
                Global.gfrmImport.d.chkXMLDurch.IsChecked = false;

                SetCommonOptions();

            }
            catch
            {
            }
        }

        /// <summary>
        /// MT940 sets both the current and old path flags from its settings and disables
        /// grdQIFDatum, like CSV and CAMT.
        /// </summary>
        private void rbMT940_Checked(object sender, RoutedEventArgs e)
        {
            Global.gFormat = Global.eFormat.MT940;
            Global.gBancoPathFlag = BralaLia.mibelixSettings.umsaetzeImportMT940;
            Global.gBancoPathFlag_old = BralaLia.mibelixSettings.umsaetzeImportMT940_Old;
            grdQIFDatum.IsEnabled = false;

            SetCommonOptions();
        }

        /// <summary>
        /// QIF is the only handler that enables grdQIFDatum. Every other handler disables it,
        /// except OFX outside Umsätze.
        /// </summary>
        private void rbQIF_Checked(object sender, RoutedEventArgs e)
        {
            Global.gFormat = Global.eFormat.QIF;
            Global.gBancoPathFlag = BralaLia.mibelixSettings.umsaetzeImportQIF;
            Global.gBancoPathFlag_old = BralaLia.mibelixSettings.umsaetzeImportQIF_Old;
            grdQIFDatum.IsEnabled = true;

            SetCommonOptions();
        }

        /// <summary>
        /// OFX sets a path flag and disables grdQIFDatum only for Umsätze; for any other import
        /// type, gBancoPathFlag keeps its previous value. gBancoPathFlag_old is never touched here.
        /// </summary>
        private void rbOFX_Checked(object sender, RoutedEventArgs e)
        {
            Global.gFormat = Global.eFormat.OFX;  // Dateiformat
            if (Global.gImport == Global.eImport.Umsätze)
            {
                Global.gBancoPathFlag = BralaLia.mibelixSettings.umsaetzeImportOFX;
                // As in SetCommonOptions, this call is skipped during automatic import, but
                // nothing here catches an exception from it.
                if (!Global.IsAutoImport) Global.gfrmImport.SetImportPath();
                grdQIFDatum.IsEnabled = false;
            }

            // Unlike SetCommonOptions, these calls run without try/catch, so an exception, or a
            // null Global.gfrmImport, propagates to the caller.
            Global.gfrmImport.d.SetInput();
            Global.gfrmImport.k.CheckOption();
        }

        /// <summary>
        /// MM maps to false and TT to true, the same mapping OnLoad uses and the same split as the
        /// "0" and "1" suffix in GetFormat.
        /// </summary>
        private void rbQIFMM_Checked(object sender, RoutedEventArgs e)
        {
            Global.gbQIFFormat = false;
        }

        private void rbQIFTT_Checked(object sender, RoutedEventArgs e)
        {
            Global.gbQIFFormat = true;
        }

        private void rbCAMT_Checked(object sender, RoutedEventArgs e)
        {
            Global.gFormat = Global.eFormat.CAMT;  // Dateiformat
            Global.gBancoPathFlag = BralaLia.mibelixSettings.umsaetzeImportCAMT;
            Global.gBancoPathFlag_old = BralaLia.mibelixSettings.umsaetzeImportCAMT_Old;
            grdQIFDatum.IsEnabled = false;

            SetCommonOptions();
        }

        /// <summary>
        /// DTAUS updates only the current path flag; gBancoPathFlag_old keeps whatever an earlier
        /// handler stored.
        /// </summary>
        private void rbDTAUS_Checked(object sender, RoutedEventArgs e)
        {
            Global.gFormat = Global.eFormat.DTAUS;
            Global.gBancoPathFlag = BralaLia.mibelixSettings.umsaetzeImportDTAUS;
            grdQIFDatum.IsEnabled = false;

            SetCommonOptions();
        }

        private void rbDTAZV_Checked(object sender, RoutedEventArgs e)
        {
            // DTAZV, like DTAUS, leaves gBancoPathFlag_old as it was and takes its current flag
            // from the ausländerImportDTAZV setting.
            Global.gFormat = Global.eFormat.DTAZV;
            Global.gBancoPathFlag = BralaLia.mibelixSettings.ausländerImportDTAZV;
            grdQIFDatum.IsEnabled = false;

            SetCommonOptions();
        }

        private void rbXML_Checked(object sender, RoutedEventArgs e)
        {
            // XML takes its current flag from ausländerImportXML and its old flag from
            // umsaetzeImportCAMT_Old.
            Global.gFormat = Global.eFormat.XML;
            Global.gBancoPathFlag = BralaLia.mibelixSettings.ausländerImportXML;
            Global.gBancoPathFlag_old = BralaLia.mibelixSettings.umsaetzeImportCAMT_Old;
            grdQIFDatum.IsEnabled = false;

            SetCommonOptions();
        }

        /// <summary>
        /// Refreshes the import form after a format change. The import path is set first unless
        /// Global.IsAutoImport is true, then gfrmImport.d.SetInput and gfrmImport.k.CheckOption
        /// run. An exception from an earlier call skips the later ones, and the empty catch hides
        /// it from the calling handler.
        /// </summary>
        private void SetCommonOptions()
        {
            try
            {
                if (!Global.IsAutoImport) Global.gfrmImport.SetImportPath();
                Global.gfrmImport.d.SetInput();
                Global.gfrmImport.k.CheckOption();
            }
            catch { }
        }
    }
}
