/*
 * Runs the file step of the export wizard: it shows the options that fit the chosen export kind
 * and format, checks the target file, and starts the export. ShowOptions is called with
 * visibilities and loads the checkbox states from the saved BralaLia.Flag values. OnLoad then
 * adjusts the visibilities for the current format. Plausi copies only the boxes that are both
 * checked and visible into Global and BralaLia.Flag, then calls DoExport. DoExport dispatches on
 * Global.gExport and reports success through Global.gbOK.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Mibelix.Banco.Option;
using Mibelix.Banco.Utility;

namespace Mibelix.Banco.Export
{
    /// <summary>
    /// Interaktionslogik für Datei.xaml
    /// </summary>

    public partial class Datei
    {
        public Datei()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Hands the page's root grid grd to callers that place or inspect the page content.
        /// </summary>
        public Grid GetGrid()
        {
            return grd;
        }

        /// <summary>
        /// Holds the chkDoGesp choice. Plausi refreshes it only when not exporting to the
        /// clipboard, so in clipboard mode it keeps its last value, or false if it was never set.
        /// </summary>
        private bool bDoGespExport = false;
        private void MibelixWizardPage_Activated(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Sets visibilities from the global format and export kind and always returns true. Boxes
        /// not touched here keep the visibility that ShowOptions gave them.
        /// </summary>
        public override bool OnLoad()
        {
            //MT940
            chkMT940Warn.Visibility = (Global.gFormat == Global.eFormat.MT940) ? Visibility.Visible : Visibility.Collapsed;

            // The box for running the saved export appears only while a saved export is being
            // changed, which is the same condition Plausi tests before exporting.
            chkDoGesp.Visibility = (Global.gbChangeGespExport) ? Visibility.Visible : Visibility.Collapsed;

            // The per-format option boxes are adjusted only for transaction exports. For other
            // export kinds they stay as ShowOptions left them.
            if (Global.gExport == Global.eExport.Umsätze)
            {
                switch (Global.gFormat)
                {
                    case Global.eFormat.QIF:
                    case Global.eFormat.CSV:
                        chkUngebUms.Visibility = Visibility.Visible;
                        chkSplitt.Visibility = Visibility.Visible;
                        chkNotizAnVWZ.Visibility = Visibility.Collapsed;
                        chkVWZKurz.Visibility = Visibility.Collapsed;
                        break;
                    case Global.eFormat.OFX:
                        chkUngebUms.Visibility = Visibility.Visible;
                        chkSplitt.Visibility = Visibility.Collapsed;
                        chkNotizAnVWZ.Visibility = Visibility.Collapsed;
                        chkVWZKurz.Visibility = Visibility.Collapsed;
                        break;
                    // XLS sets no visibility for chkUngebUms, so that box keeps its earlier state
                    // for Excel exports.
                    case Global.eFormat.XLS:
                        chkSplitt.Visibility = Visibility.Visible;
                        chkNotizAnVWZ.Visibility = Visibility.Collapsed;
                        chkVWZKurz.Visibility = Visibility.Collapsed;
                        break;
                    case Global.eFormat.CAMT:
                        chkUngebUms.Visibility = Visibility.Collapsed;
                        chkSplitt.Visibility = Visibility.Collapsed;
                        chkNotizAnVWZ.Visibility = Visibility.Visible;
                        chkVWZKurz.Visibility = Visibility.Visible;
                        break;
                    // Formats without their own case hide all four transaction options, so Plausi
                    // will read them as unset.
                    default:
                        chkUngebUms.Visibility = Visibility.Collapsed;
                        chkSplitt.Visibility = Visibility.Collapsed;
                        chkNotizAnVWZ.Visibility = Visibility.Collapsed;
                        chkVWZKurz.Visibility = Visibility.Collapsed;
                        break;
                }
            }
            return true;
        }
        /// <summary>
        /// Validates the page and runs the export. It returns false when the file name is blank,
        /// when the directory cannot be prepared, or when the export fails.
        /// </summary>
        public override bool Plausi()
        {
            // In clipboard mode no file name is needed, so validation and the copying of option
            // flags are skipped entirely.
            if (!Global.gbClipboard)
            {
                if (txtDatei.Text.Trim() == "")
                {
                    MessageBox.Show("Bitte geben Sie die Name der Exportdatei ein", "Export", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
                // Stops before any flags change if the drive is missing or the directory cannot be
                // created. CreateDirectoryIfNeeded has already shown the message.
                if (!Global.CreateDirectoryIfNeeded(txtDatei.Text.Trim())) return false;
                // Each flag requires the box to be both checked and visible. A hidden box with a
                // stale checked state therefore never turns an option on.
                Global.gbMultiDatei = ((chkMultiDatei.IsChecked == true) && (chkMultiDatei.Visibility == Visibility.Visible));
                Global.gbNameDT = ((chkNameDT.IsChecked == true) && (chkNameDT.Visibility == Visibility.Visible));
                Global.gbUmsValuta = ((chkUmsValuta.IsChecked == true) && (chkUmsValuta.Visibility == Visibility.Visible));
                Global.gbBuchungstag = ((chkBuchungstag.IsChecked == true) && (chkBuchungstag.Visibility == Visibility.Visible));
                Global.gbUmsSplit = ((chkSplitt.IsChecked == true) && (chkSplitt.Visibility == Visibility.Visible));
                Global.gbUmsUngebucht = ((chkUngebUms.IsChecked == true) && (chkUngebUms.Visibility == Visibility.Visible));
                Global.gbMT940Warn = ((chkMT940Warn.IsChecked == true) && (chkMT940Warn.Visibility == Visibility.Visible));
                Global.gbUTF8 = ((chkUTF8.IsChecked == true) && (chkUTF8.Visibility == Visibility.Visible));
                Global.gbNotizVWZ = ((chkNotizAnVWZ.IsChecked == true) && (chkNotizAnVWZ.Visibility == Visibility.Visible));
                Global.gbVWZKurz = ((chkVWZKurz.IsChecked == true) && (chkVWZKurz.Visibility == Visibility.Visible));
                bDoGespExport = ((chkDoGesp.IsChecked == true) && (chkDoGesp.Visibility == Visibility.Visible));
                Global.gDateiname = txtDatei.Text.Trim();
                // Both names start from the same trimmed text the user entered.
                Global.gBaseDateiname = Global.gDateiname;
                BralaLia.Flag.ExpMultiDatei = Global.gbMultiDatei;
                BralaLia.Flag.ExpNameDT = Global.gbNameDT;
                BralaLia.Flag.ExpUmsValuta = Global.gbUmsValuta;
                BralaLia.Flag.ExpBuchungstag = Global.gbBuchungstag;
                BralaLia.Flag.ExUTF8 = Global.gbUTF8;
                // The saved-export choice is persisted only when its box could be shown. Otherwise
                // the stored setting stays unchanged.
                if(Global.gbChangeGespExport) BralaLia.Flag.ExDoGespExport = bDoGespExport;
                BralaLia.Flag.ExpCamtAddNotizToVWZ = Global.gbNotizVWZ;
                BralaLia.Flag.ExpVwzKurz = Global.gbVWZKurz;
            }

            bool bRet = true;

            // Exports unless a saved export is being changed and the user left chkDoGesp
            // unchecked. In that case gsInfo is cleared and only the info display is refreshed.
            if (!Global.gbChangeGespExport || (Global.gbChangeGespExport && bDoGespExport))
            {
                bRet = DoExport();
                if (!bRet)
                {
                    if (Global.gsInfo.Trim() != "") MessageBox.Show(Global.gsInfo, "Export", MessageBoxButton.OK, MessageBoxImage.Information);
                    // After a failed export, when gbUms is set, the whole export window is closed
                    // instead of leaving the wizard open.
                    if (Global.gbUms) Global.gfrmExport.Close();
                }
                else Global.gfrmExport.n.SetInfo();
            }
            else 
            { 
                Global.gsInfo = ""; 
                Global.gfrmExport.n.SetInfo();
            }

            return bRet;
        }

        /// <summary>
        /// Runs the export selected by Global.gExport and returns Global.gbOK. gbOK is assigned
        /// here only in the default branch, so for the other kinds the result is whatever gbOK
        /// holds after the called routine returns.
        /// </summary>
        public bool DoExport()
        {
            if (Global.gExport != Global.eExport.Access)
            {
                // Every export except Access gets a progress window here, and it is closed again
                // under the same condition after the switch. Global.SetProgress updates this
                // window and does nothing while it is null.
                Global.gProgress = new Banco.Option.MibelixProgress("Export", "");
                Global.gProgress.MinWidth = this.Width - 200d;
                Global.gProgress.Show();
            }

            // Cleared before the export so Plausi's message only shows text produced by this run.
            Global.gsInfo = "";

            switch (Global.gExport)
            {
                case Global.eExport.Umsätze:
                    {
                        if (Global.gbUms)
                            Export.DoExportUmsMitID();
                        else
                            Export.DoExportUms();
                        break;
                    }
                case Global.eExport.Empfänger:
                    {
                        Export.DoExportEmpf();
                        break;
                    }
                case Global.eExport.Depot: // Wertpapiere
                    {
                        Export.DoExportDepot();
                        break;
                    }
                case Global.eExport.Kategorien:
                    {
                        Export.DoExportKat();
                        break;
                    }
                case Global.eExport.Access:
                    {
                        Export.DoExportACCESS();
                        break;
                    }
                // Export kinds without a branch, for example Konto or ADO, do nothing and count as
                // success.
                default:
                    {
                        Global.gbOK = true;
                        break;
                    }
            }

            if (Global.gExport != Global.eExport.Access)
            {
                Global.gProgress.Close();
                Global.gProgress = null;
            }

            // Remembers the directory of the typed file name under the settings key held in
            // Global.gBancoPathFlag.
            if (txtDatei.Text.Trim() != "")
                BralaLia.SetSetting(Global.gBancoPathFlag, Path.GetDirectoryName(txtDatei.Text));

            // The CSV separator choice is stored only after a successful CSV export, as the index
            // of the separator combo box.
            if (Global.gFormat == Global.eFormat.CSV && Global.gbOK)
                BralaLia.SetSetting(BralaLia.mibelixSettings.ExpTrennzeichen, Global.gfrmExport.f.cboTrenn.SelectedIndex.ToString());

            return Global.gbOK;
        }
        public void SetExtension(bool bADO = false)
        {
            string s, s2;
            s = txtDatei.Text.Trim();
            if (s == "") return;
            // Rebuilds the path from its directory and bare file name, so only the extension
            // changes.
            s2 = Path.GetDirectoryName(s) + "\\" + Path.GetFileNameWithoutExtension(s);

            // Only the ADO branch also sets the default extension and filter that btnFind_Click
            // passes to the save dialog.
            if (bADO)
            {
                txtDatei.Text = s2 + ".mdb";
                Global.gDefaultExtension = ".mdb";
                Global.gFilter = "ADO-Datenbank (*.mdb)|*.mdb";
                return;
            }

            // CAMT and XLS have no case here, so for them the file name keeps its current
            // extension.
            switch ((int)Global.gFormat)
            {
                case (int)Global.eFormat.CSV:
                    txtDatei.Text = s2 + ".csv";
                    break;
                case (int)Global.eFormat.DATEV:
                    txtDatei.Text = s2 + ".csv";
                    break;
                case (int)Global.eFormat.DTA:
                    txtDatei.Text = s2 + ".dat";
                    break;
                case (int)Global.eFormat.MT940:
                    txtDatei.Text = s2 + ".sta";
                    break;
                case (int)Global.eFormat.OFX:
                    txtDatei.Text = s2 + ".ofx";
                    break;
                case (int)Global.eFormat.QIF:
                    txtDatei.Text = s2 + ".qif";
                    break;
                case (int)Global.eFormat.XML:
                    txtDatei.Text = s2 + ".xml";
                    break;
            }
        }

        /// <summary>
        /// Exposes the raw, untrimmed text of the file field.
        /// </summary>
        public string Filename
        {
            get { return txtDatei.Text; }
            set { txtDatei.Text = value; }
        }
        /// <summary>
        /// Reads a semicolon-separated string in which "1" means checked. Position 0 is multi-file
        /// and position 1 is split, so at least two parts are expected. An optional position 2 is
        /// the unbooked-transactions flag. Example: "1;0;1" checks multi-file, unchecks split and
        /// turns on unbooked transactions.
        /// </summary>
        public void SetOptions(string sOptions)
        {
            string[] sOption = sOptions.Split(';');
            chkMultiDatei.IsChecked = (sOption[0] == "1");
            chkSplitt.IsChecked = sOption[1] == "1";
            if (sOption.Length > 2)
            {
                chkUngebUms.IsChecked = sOption[2] == "1";
                Global.gbUmsUngebucht = sOption[2] == "1";
            }

            // The globals are synced from the boxes, because the click handlers do not fire when
            // IsChecked is set from code.
            Global.gbMultiDatei = (bool)chkMultiDatei.IsChecked;
            Global.gbUmsSplit = (bool)chkSplitt.IsChecked;
        }
        /// <summary>
        /// Applies the visibilities chosen by the caller and then restores every saved checkbox
        /// state from BralaLia.Flag, so the page opens with the user's last choices.
        /// </summary>
        public void ShowOptions(Visibility vUms, Visibility vSplit, Visibility vUngeb, Visibility vMT940, Visibility vExcel, bool bShow = false)
        {
            chkMultiDatei.Visibility = vUms;
            chkSplitt.Visibility = vSplit;
            chkUngebUms.Visibility = vUngeb;
            chkMT940Warn.Visibility = vMT940;
            // The value-date option is offered only for transaction exports, whatever the caller
            // passes in.
            chkUmsValuta.Visibility = (Global.gExport == Global.eExport.Umsätze) ? Visibility.Visible : Visibility.Collapsed;

            chkMultiDatei.IsChecked = BralaLia.Flag.ExpMultiDatei;
            chkNameDT.IsChecked = BralaLia.Flag.ExpNameDT;
            chkUmsValuta.IsChecked = BralaLia.Flag.ExpUmsValuta;
            chkUTF8.IsChecked = BralaLia.Flag.ExUTF8;
            chkDoGesp.IsChecked = BralaLia.Flag.ExDoGespExport;
            chkNotizAnVWZ.IsChecked = BralaLia.Flag.ExpCamtAddNotizToVWZ;
            chkVWZKurz.IsChecked = BralaLia.Flag.ExpVwzKurz;
            ShowCheckBoxes(bShow);
        }
        /// <summary>
        /// Controls the booking-day box. It is shown only when bShow is true and feature33 is
        /// allowed, and it is enabled only while multi-file export is checked.
        /// </summary>
        public void ShowCheckBoxes(bool bShow = false)
        {
            // Unchecking as well as hiding keeps Plausi from carrying a booking-day flag into
            // Global.
            if (!bShow)
            {
                chkBuchungstag.IsChecked = false;
                chkBuchungstag.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.feature33, false))
                {
                    chkBuchungstag.Visibility = Visibility.Visible;
                    // The saved booking-day choice is restored only while the box is enabled,
                    // meaning multi-file export is on.
                    chkBuchungstag.IsEnabled = (bool)chkMultiDatei.IsChecked;
                    chkBuchungstag.IsChecked = BralaLia.Flag.ExpBuchungstag && chkBuchungstag.IsEnabled;
                }
                else chkBuchungstag.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Opens the save dialog from the current text with the default extension and filter held
        /// in Global. The field is overwritten only when the dialog reports success.
        /// </summary>
        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            string s = "";
            if (MibelixFileDialog.SaveFileDialog(txtDatei.Text, "Export.", Global.gDefaultExtension, Global.gFilter, Global.gsPathAppData, ref s, true, true)) txtDatei.Text = s;
        }

        /// <summary>
        /// Keeps Global.gbMultiDatei current and ties the booking-day box to the multi-file choice.
        /// The booking-day box is enabled only with feature33 allowed and disabled as soon as
        /// multi-file is off.
        /// </summary>
        private void chkMultiDatei_Click(object sender, RoutedEventArgs e)
        {
            Global.gbMultiDatei = ((bool)chkMultiDatei.IsChecked);
            if (Global.gbMultiDatei)
            {
                if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.feature33, false))
                    chkBuchungstag.IsEnabled = true;

                // Multi-file and multi-worksheet output exclude each other. chkMultiExcel_Checked
                // clears this box in the same way.
                chkMultiExcel.IsChecked = false;
                
            }
            else 
            {
                chkBuchungstag.IsEnabled = false;

            }
        }

        private void chkSplitt_Checked(object sender, RoutedEventArgs e)
        {
            Global.gbUmsSplit = (bool)chkSplitt.IsChecked;
        }

        /// <summary>
        /// Stores the multi-worksheet choice and clears multi-file when it is turned on.
        /// </summary>
        private void chkMultiExcel_Checked(object sender, RoutedEventArgs e)
        {
            Global.gbMultiWorksheet = (bool)chkMultiExcel.IsChecked;
            if (Global.gbMultiWorksheet)
                chkMultiDatei.IsChecked = false;
        }

        private void chkNameDT_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
