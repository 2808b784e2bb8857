/*
 * Lets the user pick one import file or a list of files, checks them, copies the page's checkbox
 * settings into shared `Global` state and starts the parser that matches the import type. SetInput
 * decides whether the single-file text box or the file list is shown, and `lstBox` visibility then
 * steers `Count`, `GetFilename`, `IsMultiFile` and FilesExist. Plausi runs FilesExist, which also
 * fills `mFiles` and `Global.gDateiname`, then resets and refills `Global.gOptions` and calls
 * Parse. When `Global.gbChangeGespImport` is set, the existence checks and parsing are skipped.
 */
#region Imports

using Mibelix.Banco.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Utility;
using Mibelix.Banco.Wizard;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.IO;

#endregion Imports

namespace Mibelix.Banco.Import
{
    /// <summary>
    /// Interaktionslogik für Datei.xaml
    /// </summary>
    public partial class Datei : MibelixWizardPage
    {
        #region Constructors

        public Datei()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Interactions

        /// <summary>
        /// Return Grid-Control
        /// </summary>
        /// <returns>MibelixGrid</returns>
        public Grid GetGrid()
        {
            return grd;
        }

        /// <summary>
        /// The grouping checkbox and its info text are shown only in list mode. The checkbox stays
        /// enabled only if more than one file is listed and it was already enabled, so a disable
        /// made earlier by DoChecked is kept.
        /// </summary>
        public override bool OnLoad()
        {
            chkImportSammelToOne.Visibility = lstBox.Visibility;
            txtInfo.Visibility = lstBox.Visibility;
            chkImportSammelToOne.IsEnabled = lstFile.Items.Count > 1 && chkImportSammelToOne.IsEnabled;
            txtInfo.IsEnabled = chkImportSammelToOne.IsEnabled;
            txtUTF8.Text =
                "Falls Sie eine UTF-8-kodierte Datei importieren möchten, setzen Sie das Häkchen." + Environment.NewLine +
                "UTF-8 ('8-Bit UCS Transformation Format') ist die am weitesten verbreitete Kodierung für Unicode-Zeichen." +
                "Sie hat eine zentrale Bedeutung als globale Zeichenkodierung im Internet und wird anstelle einer ASCII-Kodierung verwendet.";
            return true;
        }

        /// <summary>
        /// Both early `false` returns happen before any shared state is changed. After that,
        /// `Global.gOptions` is cleared and rebuilt from the checkboxes, so nothing from an earlier
        /// pass survives.
        /// </summary>
        public override bool Plausi()
        {
            bool retVal = false;
            if (!Global.gbChangeGespImport)
            {
                if (FilesExist() == false)
                    return false;
            }
            // The copy target directory matters only for XML payment imports with the copy box
            // ticked; in every other case `txtCopy` is not looked at.
            if (Global.gFormat == Global.eFormat.XML && Global.gImport == Global.eImport.Zahlung)
            {
                if ((chkXMLCopy.IsChecked.Value && !Directory.Exists(txtCopy.Text)))
                {
                    MessageBox.Show("Bitte wählen Sie ein gültiges Verzeichnis aus!", "XML Datei nach Import im folgenden Verzeichnis kopieren", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }
            Import.mbAllocateFields = true;
            // Clear runs before the three XML flags are written, so any option not set here starts
            // from its cleared value.
            Global.gOptions.Clear();
            Global.gOptions.XMLPassThrough = chkXMLDurch.IsChecked.Value;
            Global.gOptions.XMLDelete = chkXMLDelete.IsChecked.Value;
            Global.gOptions.XMLCopy = chkXMLCopy.IsChecked.Value;
            Global.gbUTF8 = chkUTF8.IsChecked.Value;
            if (!Global.gbChangeGespImport)
            {
                // `Zuordnung` is reset before parsing, and the preview opens only if Parse
                // succeeds and `Zuordnung` is still false afterwards.
                Import.Zuordnung = false;
                retVal = Parse();
                if (retVal && !Import.Zuordnung)
                    Global.gfrmImport.v.ShowPreview();
            }
            else
                retVal = true;
            return retVal;
        }

        /// <summary>
        /// Picks the parser from `Global.gImport`. Every branch except `Zahlung` reads the single
        /// path in `txtDatei`; `Zahlung` gets `mFiles`, which may hold several paths. An import
        /// type with no case leaves the result `false`. `bIsAmex` and `sImportZahlInfo` are reset
        /// before each run.
        /// </summary>
        public bool Parse()
        {
            Import.bIsAmex = false;
            bool retVal = false;
            Global.sImportZahlInfo = "";
            switch (Global.gImport)
            {
                case Global.eImport.Umsätze:
                    // Fields are inserted only when XML pass-through is off.
                    if (!chkXMLDurch.IsChecked.Value)
                        Global.gfrmImport.InsertField(false);
                    retVal = Import.ParseUms(txtDatei.Text);
                    break;

                case Global.eImport.Empfänger:
                    retVal = Import.ParseEmpf(txtDatei.Text);
                    break;

                case Global.eImport.Mandat:
                    retVal = Import.ParseMandat(txtDatei.Text);
                    break;

                case Global.eImport.Kategorien:
                    retVal = Import.ParseKategorie(txtDatei.Text);
                    break;

                case Global.eImport.OPOS:
                    retVal = Import.ParseOPOS(txtDatei.Text);
                    break;

                case Global.eImport.Depot:
                    retVal = Import.ParseDepot(txtDatei.Text);
                    break;

                case Global.eImport.DepotUms:
                    retVal = Import.ParseDepotUms(txtDatei.Text);
                    break;
                
                case Global.eImport.Ausland:
                    retVal = Import.ParseAusland(txtDatei.Text);
                    break;

                case Global.eImport.Zahlung:
                    if (!chkXMLDurch.IsChecked.Value)
                        Global.gfrmImport.InsertField(false);
                    // Sets the pass-through option again so it matches the checkbox even when
                    // Parse is called without Plausi having run first.
                    Global.gOptions.XMLPassThrough = chkXMLDurch.IsChecked.Value;
                    // `mFiles` is filled by FilesExist, so that call must come first for the
                    // current selection to be used.
                    retVal = Import.ParseZahlung(mFiles);
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Returns the caller's `bMulti` unchanged unless the list is visible with at least two
        /// entries. In that case the result is true only if the grouping checkbox is enabled and
        /// unchecked. For example, with 3 files and the box ticked the result is false, because the
        /// files are merged into one order; with the box unticked it is true.
        /// </summary>
        public bool IsMultiFile(bool bMulti)
        {
            if (lstBox.Visibility != Visibility.Visible)
                return bMulti;
            if (lstFile.Items.Count < 2)
                return bMulti;
            return lstFile.Items.Count > 1 && chkImportSammelToOne.IsEnabled && chkImportSammelToOne.IsChecked.Value == false;
        }
        public string Filename
        {
            get
            {
                return txtDatei.Text;
            }
            set
            {
                txtDatei.Text = value;
            }
        }

        /// <summary>
        /// In list mode an index outside `0..Count-1` gives an empty string. In single mode the
        /// text box path is returned whatever `i` is.
        /// </summary>
        public string GetFilename(int i)
        {
            if (lstBox.Visibility == Visibility.Visible)
            {
                if (i < lstFile.Items.Count && i > -1)
                    return lstFile.Items[i].ToString();
                else
                    return "";
            }
            else
                return txtDatei.Text;
        }

        /// <summary>
        /// In single mode this is always 1, even when the text box is empty.
        /// </summary>
        public int Count
        {
            get
            {
                if (lstBox.Visibility == Visibility.Visible)
                    return lstFile.Items.Count;
                else
                    return 1;
            }
        }

        /// <summary>
        /// The copy controls start collapsed and are shown only in the XML payment branch.
        /// </summary>
        public void SetInput()
        {
            // Defaults for XML import
            chkXMLCopy.Visibility = Visibility.Collapsed;
            txtCopy.Visibility = Visibility.Collapsed;
            btnCopy.Visibility = Visibility.Collapsed;

            // List mode needs three things: a payment import, XML format and the DTA import right,
            // plus the `Sammel` right. Without the `Sammel` right, the single-file controls are
            // used but the grouping panel is still shown.
            if (Global.gImport == Global.eImport.Zahlung && BralaLia.IsAllowed(BralaLia.mibelixFunctions.MibelixB_Import_DTA, false) && Global.gFormat == Global.eFormat.XML)
            {
                if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.MibelixB_Import_DTA_Sammel, false))
                {
                    lstBox.Visibility = Visibility.Visible;
                    btnFind.Visibility = Visibility.Collapsed;
                    txtDatei.Visibility = Visibility.Collapsed;
                }
                else
                {
                    lstBox.Visibility = Visibility.Collapsed;
                    btnFind.Visibility = Visibility.Visible;
                    txtDatei.Visibility = Visibility.Visible;
                }
                spSammel.Visibility = Visibility.Visible;
                chkImportSammelToOne.Content = "XML-Dateien zu einem Sammelauftrag zusammenfassen.";
                chkXMLDelete.Content = "XML Datei nach Import löschen";
                txtInfo.Text = "Bitte beachten Sie, dass in diesem Fall der Sammelaftrag dem ersten in den XML-Dateien enthaltenen Konto zugeordnet wird.";

                chkXMLCopy.Visibility = Visibility.Visible;
                txtCopy.Visibility = Visibility.Visible;
                btnCopy.Visibility = Visibility.Visible;
            }
            else
            {
                // Every other combination uses single-file mode, hides the grouping panel and
                // switches the labels to DTA wording.
                lstBox.Visibility = Visibility.Collapsed;
                btnFind.Visibility = Visibility.Visible;
                txtDatei.Visibility = Visibility.Visible;
                spSammel.Visibility = Visibility.Collapsed;
                chkImportSammelToOne.Content = "DTA-Dateien zu einem Sammelauftrag zusammenfassen.";
                chkXMLDelete.Content = "DTA Datei nach Import löschen";
                txtInfo.Text = "Bitte beachten Sie, dass in diesem Fall der Sammelaftrag dem ersten in den DTA-Dateien enthaltenen Konto zugeordnet wird.";
            }
        }

        #endregion Interactions

        #region Utilities

        /// <summary>
        /// Each list path is followed by "§", the last one included, e.g. "a.xml§b.xml§". In single
        /// mode it holds only the text box path, with no separator.
        /// </summary>
        internal string mFiles = "";          // Dateien des Imports, mehrere mit "§" getrennt (Vorschau: XML durchreichen)

        /// <summary>
        /// Goes through every list entry instead of stopping at the first missing one, so one
        /// warning is shown per missing file. The result is false if the list is empty or any file
        /// is missing. When `Global.gbChangeGespImport` is set, no warnings are shown and the
        /// result is true, but `mFiles` and `gDateiname` are still rebuilt.
        /// </summary>
        public bool FilesExist()
        {
            bool retVal = true;
            if (lstBox.Visibility == Visibility.Visible)
            {
                mFiles = "";
                if (lstFile.Items.Count == 0 && !Global.gbChangeGespImport)
                {
                    MessageBox.Show("Bitte wählen Sie mindestens eine Datei aus!", "Import-Assistent", MessageBoxButton.OK, MessageBoxImage.Warning);
                    retVal = false;
                }
                Global.gDateiname = "";
                for (int i = 0; i < lstFile.Items.Count; i++)
                {
                    // `gDateiname` takes the first list entry only.
                    if (Global.gDateiname == "")
                        Global.gDateiname = lstFile.Items[i].ToString();
                    if (!File.Exists(lstFile.Items[i].ToString()) && !Global.gbChangeGespImport)
                    {
                        MessageBox.Show("Die Datei " + lstFile.Items[i].ToString() + " existiert nicht!", "Import-Assistent", MessageBoxButton.OK, MessageBoxImage.Warning);
                        retVal = false;
                    }
                    mFiles = mFiles + lstFile.Items[i].ToString() + "§";
                }
            }
            else
            {
                if (!File.Exists(txtDatei.Text) && !Global.gbChangeGespImport)
                {
                    MessageBox.Show("Die Datei " + txtDatei.Text + " existiert nicht!", "Import-Assistent", MessageBoxButton.OK, MessageBoxImage.Warning);
                    retVal = false;
                }
                mFiles = txtDatei.Text;
                Global.gDateiname = txtDatei.Text;
            }

            return retVal;
        }

        #endregion Utilities
        #region Events
        
        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            AddFile(false);
        }

        /// <summary>
        /// With `bList` true, every chosen file not already in the list is appended and selected.
        /// After each addition the grouping checkbox is enabled again once the list has more than
        /// one entry, which can undo a disable made by DoChecked. With `bList` false, the chosen
        /// path simply replaces the text box content.
        /// </summary>
        private void AddFile(bool bList)
        {
            string retVal = "";
            string[] s = new string[0];
            if (MibelixFileDialog.OpenFileDialog(txtDatei.Text, "ADO.", "mdb", "", Global.gsPathFixData, ref retVal, ref s, bList))
            {
                if (bList)
                {
                    foreach (string sx in s)
                    {
                        if (lstFile.Items.IndexOf(sx) < 0)
                        {
                            lstFile.Items.Add(sx);
                            lstFile.SelectedIndex = lstFile.Items.Count - 1;
                            chkImportSammelToOne.IsEnabled = lstFile.Items.Count > 1;
                            txtInfo.IsEnabled = chkImportSammelToOne.IsEnabled;
                        }
                    }
                }
                else
                    txtDatei.Text = retVal;
            }
        }

        #endregion Events
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            AddFile(true);
        }

        /// <summary>
        /// Removes the selected entry and moves the selection to the first item. The grouping
        /// checkbox's enabled state is recomputed from the list count even when nothing was
        /// selected.
        /// </summary>
        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            if (lstFile.SelectedIndex > -1)
            {
                lstFile.Items.RemoveAt(lstFile.SelectedIndex);
                lstFile.SelectedIndex = 0;
            }
            chkImportSammelToOne.IsEnabled = lstFile.Items.Count > 1;
            txtInfo.IsEnabled = chkImportSammelToOne.IsEnabled;
        }

        private void chkXMLDurch_Checked(object sender, RoutedEventArgs e)
        {
            DoChecked(false);
        }

        private void chkXMLDurch_Unchecked(object sender, RoutedEventArgs e)
        {
            DoChecked(true);
        }

        /// <summary>
        /// The flag is inverted by the callers: ticking pass-through passes false, which disables
        /// grouping and calls `AddRemovePage(4, false)`. Unticking passes true for both. The wizard
        /// call is skipped while `Global.gfrmImport` is null.
        /// </summary>
        private void DoChecked(bool bChecked)
        {
            chkImportSammelToOne.IsEnabled = bChecked;
            txtInfo.IsEnabled = chkImportSammelToOne.IsEnabled;
            if (Global.gfrmImport != null)
                Global.gfrmImport.AddRemovePage(4, bChecked);
        }

        /// <summary>
        /// An empty result from the folder dialog leaves the current copy directory unchanged.
        /// </summary>
        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            var s = BralaLia.BrowseFolder(txtCopy.Text, txtCopy.Text);
            if (s != "")
                txtCopy.Text = s;
        }
    }
}
