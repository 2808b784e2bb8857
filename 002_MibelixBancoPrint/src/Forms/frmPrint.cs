/*
 * Runs a modal print dialog for a document owned by a print preview form. The user picks an
 * installed printer, margins, page range, copies, collation and duplex, and clicking print writes
 * these into the preview's PrintDocument and closes with DialogResult.OK. Selecting a printer
 * checks whether it can print duplex and loads that printer's saved options from
 * PrinterOptionsHandler, or falls back to 10 mm margins and simplex. On print, the chosen options
 * are saved back through the same handler before the document settings are applied. Validation
 * parses the page range text straight into PageRange entries, so PageRange is cleared before each
 * attempt.
 */
#region

using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Windows.Forms;
using Mibelix.Banco.Print.PrinterOptions;
using Mibelix.Banco.Print.Properties;

#endregion

namespace Mibelix.Banco.Print.Forms
{
    internal class frmPrint : Form
    {
        /// <summary>
        /// Stays null if construction in Init throws. Every use goes through ?., so saving is then
        /// skipped and each printer shows the default values.
        /// </summary>
        private PrinterOptionsHandler _pOptHdl = null;
        private bool m_AllowSelection = false;

        private bool m_AllowSomePages = false;

        /// <summary>
        /// Only the preview constructor sets this. PrintDocument, PrintDirector and the
        /// current-page range all read through it, so a form built with the parameterless
        /// constructor cannot print.
        /// </summary>
        private frmPrintPreview m_PrintPreview;

        public frmPrint()
        {
            // Init must run after InitializeComponent because it fills and repositions controls
            // created there.
            InitializeComponent();

            try
            {
                picCollateTrue.Image = Resources.printer_collate;
                picCollateFalse.Image = Resources.printer_not_collate;
            }
            catch (Exception)
            {
            }

            Init();
        }

        internal frmPrint(frmPrintPreview form)
            : this()
        {
            m_PrintPreview = form;
        }

        internal bool AllowSelection
        {
            get => m_AllowSelection;
            set
            {
                m_AllowSelection = value;
                // Also enables or disables the matching radio button, so the caller controls
                // whether the range can be chosen.
                optSelection.Enabled = value;
            }
        }

        internal bool AllowSomePages
        {
            get => m_AllowSomePages;
            set
            {
                m_AllowSomePages = value;
                optSomePages.Enabled = value;
            }
        }

        internal PrintDocumentEx PrintDocument => m_PrintPreview.PrintDocument;

        internal PrintDirector PrintDirector => m_PrintPreview.PrintDirector;

        private int MarginLeft
        {
            get => (int) nudMarginLeft.Value;
            set => nudMarginLeft.Value = value;
        }

        /// <summary>
        /// Reads and writes nudMarginRight, the control whose label lblRight is captioned as the
        /// top margin.
        /// </summary>
        private int MarginTop
        {
            get => (int) nudMarginRight.Value;
            set => nudMarginRight.Value = value;
        }

        private string SelectedPrinter
        {
            // Throws if nothing is selected, so callers such as cmdPrint_Click check
            // SelectedItems.Count first.
            get => LvwPrinters.SelectedItems[0].Text.Trim();
            set
            {
                // The match ignores case and the item's surrounding spaces, and every matching
                // item is selected. If nothing matches, the selection stays unchanged.
                foreach (ListViewItem item in LvwPrinters.Items)
                {
                    if (item.Text.Trim().ToUpper() == value.ToUpper())
                    {
                        item.Focused = true;
                        item.Selected = true;
                        item.EnsureVisible();
                    }
                }
            }
        }

        private PrintRange PrintRange
        {
            get
            {
                if (optAllPages.Checked) return PrintRange.AllPages;
                if (optSelection.Checked) return PrintRange.Selection;
                // Falls through to SomePages whenever neither of the other two buttons is checked.
                return PrintRange.SomePages;
            }
            set
            {
                switch (value)
                {
                    case PrintRange.AllPages:
                        optAllPages.Checked = true;
                        break;
                    case PrintRange.Selection:
                        optSelection.Checked = true;
                        break;
                    case PrintRange.SomePages:
                        optSomePages.Checked = true;
                        break;
                }
            }
        }

        private string SomePages
        {
            get => txtSomePages.Text;
            set => txtSomePages.Text = value;
        }

        private short Copies
        {
            get => (short) nudCopies.Value;
            set => nudCopies.Value = value;
        }

        private bool Collate
        {
            get => chkCollate.Checked;
            set => chkCollate.Checked = value;
        }

        private void DlgPrint_Load(object sender, EventArgs e)
        {
            SelectedPrinter = new PrinterSettingsEx().PrinterName;
        }

        private void cmdPrint_Click(object sender, EventArgs e)
        {
            if (LvwPrinters.SelectedItems.Count == 0) return;
            // CheckPlausi adds entries to PageRange while validating, so clearing first stops
            // entries from an earlier or failed click from piling up.
            PrintDocument.PrinterSettings.PageRange.Clear();
            if (CheckPlausi())
            {
                PrinterOption prOpt = new PrinterOption();
                prOpt.Name = SelectedPrinter;
                prOpt.MarginLeft = (int) nudMarginLeft.Value;
                prOpt.MarginRight = (int) nudMarginRight.Value;
                prOpt.Duplex = chkDuplex.Checked;
                prOpt.DuplexOverLongSide = optLangeSeite.Checked;

                // The option is stored under the printer name, with the value of nudMarginRight
                // kept as MarginRight.
                _pOptHdl?.savePrinterOption(prOpt);
                try
                {
                    // If the save throws, the static clear is called, and printing still goes
                    // ahead with the values on screen.
                    _pOptHdl?.saveAllPrinterOptions();
                }
                catch (Exception)
                {
                    PrinterOptionsHandler.clear();
                }

                // Margins come from the numeric fields in whole units as entered. No conversion
                // from the millimetre captions is done here.
                PrintDocument.DefaultPageSettings.Margins.Left = MarginLeft;
                PrintDocument.DefaultPageSettings.Margins.Top = MarginTop;
                PrintDocument.PrinterSettings.PrinterName = SelectedPrinter;
                PrintDocument.PrinterSettings.PrintRange = PrintRange;
                PrintDocument.PrinterSettings.SomePages = SomePages;
                PrintDocument.PrinterSettings.Copies = Copies;
                PrintDocument.PrinterSettings.Collate = Collate;
                // Duplex is used only when the printer supports it and it is ticked. Otherwise
                // the document is set to simplex. Long side maps to Vertical, short side to
                // Horizontal.
                if (chkDuplex.Enabled && chkDuplex.Checked)
                {
                    PrintDocument.PrinterSettings.Duplex = optLangeSeite.Checked ? Duplex.Vertical : Duplex.Horizontal;
                }
                else
                {
                    PrintDocument.PrinterSettings.Duplex = Duplex.Simplex;
                }

                // Setting DialogResult before Close lets the caller of ShowDialog tell print from
                // cancel.
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void cmdCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void cmdPageSettings_Click(object sender, EventArgs e)
        {
            PageSetupDialog dlgPageSetup = new PageSetupDialog
            {
                ShowNetwork = true,
                AllowMargins = false,
                AllowOrientation = false,
                AllowPaper = true,
                AllowPrinter = true,
                Document = PrintDocument
            };
            dlgPageSetup.ShowDialog();
        }

        private void txtCopies_ValueChanged(object sender, EventArgs e)
        {
            // Collation only matters for several copies, so the checkbox is enabled only when the
            // count is above 1.
            chkCollate.Enabled = Copies > 1;
        }

        private void chkCollate_CheckedChanged(object sender, EventArgs e)
        {
            // The two pictures sit on top of each other, and exactly one is shown to preview the
            // collated or uncollated order.
            if (chkCollate.Checked)
            {
                picCollateTrue.Visible = true;
                picCollateFalse.Visible = false;
            }
            else
            {
                picCollateFalse.Visible = true;
                picCollateTrue.Visible = false;
            }
        }

        private void optSomePages_CheckedChanged(object sender, EventArgs e)
        {
            // Fires both when the button is checked and when it is unchecked, so the text box is
            // enabled only for SomePages. Focus has no effect while the box is disabled.
            txtSomePages.Enabled = PrintRange == PrintRange.SomePages;
            txtSomePages.Focus();
        }

        private void Init()
        {
            Icon = Resources.MIBELIX_BANCO_10;

            try
            {
                ImageList1.Images.Add(Resources.printer);
                ilstSmall.Images.Add(Resources.printer_small);
            }
            catch (Exception)
            {
            }

            try
            {
                // If the handler cannot be created, the static clear runs and _pOptHdl stays null.
                _pOptHdl = new PrinterOptionsHandler();
            }
            catch (Exception)
            {
                PrinterOptionsHandler.clear();
            }

            // Each installed printer becomes an item using image index 0 from the lists filled
            // above.
            foreach (string name in PrinterSettings.InstalledPrinters)
            {
                LvwPrinters.Items.Add(name, 0);
            }

            // Centres each numeric field on its label. With designer sizes, label top 129 and
            // height 20 with field height 22 gives 129 + (20 - 22) / 2 = 128.
            nudMarginLeft.Top = lblLeft.Top + (lblLeft.Height - nudMarginLeft.Height) / 2;
            nudMarginRight.Top = lblRight.Top + (lblRight.Height - nudMarginRight.Height) / 2;
            nudCopies.Top = lblCopies.Top + (lblCopies.Height - nudCopies.Height) / 2;
            // Gives the help label the space below the text box. With designer sizes this is 170 -
            // (59 + 22 + 10) - 3 - 10 = 66.
            lblPages.Height = grpPages.Height - (txtSomePages.Top + txtSomePages.Height + 10) -
                              grpPages.Padding.Top - grpPages.Padding.Bottom;
        }

        private bool CheckPlausi()
        {
            bool ret = true;
            // Only SomePages can fail. AllPages and Selection fill PageRange directly and always
            // return true.
            if (PrintRange == PrintRange.SomePages && !CheckSomePages())
            {
                MessageBox.Show(
                    @"Die Syntax für den Seitenbereich ist ungültig." + "\r\n" +
                    @"Einzelseiten müssen durch Semikola und Seitenbereiche durch Bindestriche getrennt werden." +
                    "\r\n" +
                    @"Zum Beispiel: 1;3;5-12", "Title",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation);
                // Focuses and selects the faulty text so the user can retype it at once.
                txtSomePages.Focus();
                txtSomePages.SelectAll();
                ret = false;
            }
            else if (PrintRange == PrintRange.AllPages)
            {
                SetAllPages();
            }
            else if (PrintRange == PrintRange.Selection)
            {
                // Selection prints just the page currently shown in the preview.
                PrintDocument.PrinterSettings.PageRange.Add(m_PrintPreview.CurrentPage);
            }

            return ret;
        }

        private bool CheckSomePages()
        {
            try
            {
                // For example, "1;3;5-12" splits into "1", "3" and "5-12". Empty or blank segments
                // such as the middle one in "1;;3" are skipped.
                string[] pagesSet = SomePages.Split(';');
                foreach (string page in pagesSet)
                {
                    if (page.Trim().Length > 0) // page isn't empty or white space
                    {
                        int pos = page.IndexOf('-');
                        // A dash anywhere after the first character marks a range. "5-12" has pos
                        // 1, giving from "5" and to "12", and Add(5, 12) is called.
                        if (pos > 0) // it's a set
                        {
                            // from
                            int pageFrom;
                            string pFrom = page.Substring(0, pos);
                            if (IsNumeric(pFrom))
                                pageFrom = int.Parse(pFrom);
                            else
                                throw new Exception();

                            // to
                            int pageTo;
                            // Text after the first dash is taken whole, so "5-8-9" gives "8-9",
                            // which is not numeric and fails.
                            string pTo = page.Substring(pos + 1);
                            if (IsNumeric(pTo))
                                pageTo = int.Parse(pTo);
                            else
                                throw new Exception();

                            // A reversed range such as "7-3" is rejected.
                            if (pageFrom > pageTo)
                                throw new Exception();
                            PrintDocument.PrinterSettings.PageRange.Add(pageFrom, pageTo);
                        }
                        else // it's one
                        {
                            if (!IsNumeric(page))
                                throw new Exception();
                            // A value that passes IsNumeric but is not an integer, such as "1.5",
                            // makes int.Parse throw, and the catch below turns that into false.
                            PrintDocument.PrinterSettings.PageRange.Add(int.Parse(page));
                        }
                    }
                }

                return true;
            }
            catch (Exception)
            {
                // Any thrown exception means invalid syntax. Entries added before the failure stay
                // in PageRange until the next clear in cmdPrint_Click.
                return false;
            }
        }

        private bool IsNumeric(object Expression)
        {
            bool isNum;
            double retNum;

            // Parses with invariant culture and NumberStyles.Any, so signs, decimals, thousands
            // separators and surrounding spaces count as numeric.
            isNum = double.TryParse(Convert.ToString(Expression), System.Globalization.NumberStyles.Any,
                System.Globalization.NumberFormatInfo.InvariantInfo, out retNum);
            return isNum;
        }

        private void SetAllPages()
        {
            // Covers page 1 through the count of pages the PrintDirector holds.
            PrintDocument.PrinterSettings.PageRange.Add(1, PrintDirector.Pages.Count);
        }

        private void frmPrint_Load(object sender, EventArgs e)
        {
            try
            {
                var defaultPrinter = new PrinterSettings().PrinterName;
                // Selecting the default printer raises ItemSelectionChanged, which loads that
                // printer's saved options or the defaults.
                SelectedPrinter = defaultPrinter;

                // Called by hand because setting Checked to its current value raises no
                // CheckedChanged, and the side buttons would otherwise keep their designer state.
                chkDuplex_CheckedChanged(null, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                // Load errors are only written to the console, and the dialog still opens.
                Console.WriteLine(ex.Message);
            }
        }

        private void cmdPrinterSettings_Click(object sender, EventArgs e)
        {
            try
            {
                string printerName = SelectedPrinter;
                // Check for previous changes...
                if (printerName != Global.ChangedPrinterName) Global.RestorePrinterSettings();

                // The printer is recorded as changed only when the properties dialog returns true.
                if (PrinterProperties.OpenPrinterPropertiesDialog(this, printerName, ref Global.ChangedPrinter))
                    Global.ChangedPrinterName = printerName;
            }
            catch (Exception)
            {
            }
        }

        private void LvwPrinters_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            if (e.IsSelected)
            {
                // PrinterName is switched briefly just to read CanDuplex for the selected printer,
                // then restored so the document keeps its printer until print is clicked.
                string lastPrinter = PrintDocument.PrinterSettings.PrinterName;
                PrintDocument.PrinterSettings.PrinterName = SelectedPrinter;
                // Disabling the group also makes chkDuplex.Enabled read false, which
                // cmdPrint_Click uses to force simplex.
                grpDuplex.Enabled = PrintDocument.PrinterSettings.CanDuplex;
                PrintDocument.PrinterSettings.PrinterName = lastPrinter;

                PrinterOption prOpt = _pOptHdl?.getPrinterOption(SelectedPrinter);
                if (prOpt != null)
                {
                    nudMarginLeft.Value = prOpt.MarginLeft;
                    nudMarginRight.Value = prOpt.MarginRight;
                    chkDuplex.Checked = prOpt.Duplex;
                    optLangeSeite.Checked = prOpt.DuplexOverLongSide;
                    // Set explicitly so the pair stays consistent even if the stored option leaves
                    // both unchecked.
                    optKurzeSeite.Checked = !optLangeSeite.Checked;
                }
                else
                {
                    // Printers with no stored option get 10 mm margins and simplex, with the long
                    // side preselected.
                    nudMarginLeft.Value = 10;
                    nudMarginRight.Value = 10;
                    chkDuplex.Checked = false;
                    optLangeSeite.Checked = true;
                }
            }
        }

        private void chkDuplex_CheckedChanged(object sender, EventArgs e)
        {
            // The flip side only matters for duplex, so both buttons follow the checkbox.
            optKurzeSeite.Enabled = chkDuplex.Checked;
            optLangeSeite.Enabled = chkDuplex.Checked;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Vom Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            ImageList1 = new System.Windows.Forms.ImageList(components);
            Panel1 = new System.Windows.Forms.Panel();
            grpDuplex = new System.Windows.Forms.GroupBox();
            optKurzeSeite = new System.Windows.Forms.RadioButton();
            optLangeSeite = new System.Windows.Forms.RadioButton();
            chkDuplex = new System.Windows.Forms.CheckBox();
            GroupBox1 = new System.Windows.Forms.GroupBox();
            cmdPrinterSettings = new System.Windows.Forms.Button();
            nudMarginRight = new System.Windows.Forms.NumericUpDown();
            nudMarginLeft = new System.Windows.Forms.NumericUpDown();
            cmdPageSettings = new System.Windows.Forms.Button();
            Label6 = new System.Windows.Forms.Label();
            Label5 = new System.Windows.Forms.Label();
            lblRight = new System.Windows.Forms.Label();
            lblLeft = new System.Windows.Forms.Label();
            LvwPrinters = new System.Windows.Forms.ListView();
            ilstSmall = new System.Windows.Forms.ImageList(components);
            GroupBox3 = new System.Windows.Forms.GroupBox();
            nudCopies = new System.Windows.Forms.NumericUpDown();
            chkCollate = new System.Windows.Forms.CheckBox();
            lblCopies = new System.Windows.Forms.Label();
            picCollateTrue = new System.Windows.Forms.PictureBox();
            picCollateFalse = new System.Windows.Forms.PictureBox();
            grpPages = new System.Windows.Forms.GroupBox();
            lblPages = new System.Windows.Forms.Label();
            txtSomePages = new System.Windows.Forms.TextBox();
            optSomePages = new System.Windows.Forms.RadioButton();
            optSelection = new System.Windows.Forms.RadioButton();
            optAllPages = new System.Windows.Forms.RadioButton();
            cmdPrint = new System.Windows.Forms.Button();
            cmdCancel = new System.Windows.Forms.Button();
            Panel1.SuspendLayout();
            grpDuplex.SuspendLayout();
            GroupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize) nudMarginRight).BeginInit();
            ((System.ComponentModel.ISupportInitialize) nudMarginLeft).BeginInit();
            GroupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize) nudCopies).BeginInit();
            ((System.ComponentModel.ISupportInitialize) picCollateTrue).BeginInit();
            ((System.ComponentModel.ISupportInitialize) picCollateFalse).BeginInit();
            grpPages.SuspendLayout();
            SuspendLayout();
            // 
            // ImageList1
            // 
            ImageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            ImageList1.ImageSize = new System.Drawing.Size(32, 32);
            ImageList1.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // Panel1
            // 
            Panel1.BackColor = System.Drawing.Color.WhiteSmoke;
            Panel1.Controls.Add(grpDuplex);
            Panel1.Controls.Add(GroupBox1);
            Panel1.Controls.Add(GroupBox3);
            Panel1.Controls.Add(grpPages);
            Panel1.Location = new System.Drawing.Point(8, 8);
            Panel1.Name = "Panel1";
            Panel1.Size = new System.Drawing.Size(466, 455);
            Panel1.TabIndex = 1;
            // 
            // grpDuplex
            // 
            grpDuplex.Controls.Add(optKurzeSeite);
            grpDuplex.Controls.Add(optLangeSeite);
            grpDuplex.Controls.Add(chkDuplex);
            grpDuplex.Location = new System.Drawing.Point(16, 386);
            grpDuplex.Name = "grpDuplex";
            grpDuplex.Size = new System.Drawing.Size(434, 60);
            grpDuplex.TabIndex = 4;
            grpDuplex.TabStop = false;
            grpDuplex.Text = "         ";
            // 
            // optKurzeSeite
            // 
            optKurzeSeite.AutoSize = true;
            optKurzeSeite.Location = new System.Drawing.Point(224, 25);
            optKurzeSeite.Name = "optKurzeSeite";
            optKurzeSeite.Size = new System.Drawing.Size(196, 20);
            optKurzeSeite.TabIndex = 2;
            optKurzeSeite.Text = "Blatt über kurze Seite drehen";
            optKurzeSeite.UseVisualStyleBackColor = true;
            // 
            // optLangeSeite
            // 
            optLangeSeite.AutoSize = true;
            optLangeSeite.Checked = true;
            optLangeSeite.Location = new System.Drawing.Point(11, 25);
            optLangeSeite.Name = "optLangeSeite";
            optLangeSeite.Size = new System.Drawing.Size(198, 20);
            optLangeSeite.TabIndex = 1;
            optLangeSeite.TabStop = true;
            optLangeSeite.Text = "Blatt über lange Seite drehen";
            optLangeSeite.UseVisualStyleBackColor = true;
            // 
            // chkDuplex
            // 
            chkDuplex.AutoSize = true;
            chkDuplex.Location = new System.Drawing.Point(11, 0);
            chkDuplex.Name = "chkDuplex";
            chkDuplex.Size = new System.Drawing.Size(191, 20);
            chkDuplex.TabIndex = 0;
            chkDuplex.Text = "Beidseitig drucken (Duplex)";
            chkDuplex.UseVisualStyleBackColor = true;
            chkDuplex.CheckedChanged += chkDuplex_CheckedChanged;
            // 
            // GroupBox1
            // 
            GroupBox1.Controls.Add(cmdPrinterSettings);
            GroupBox1.Controls.Add(nudMarginRight);
            GroupBox1.Controls.Add(nudMarginLeft);
            GroupBox1.Controls.Add(cmdPageSettings);
            GroupBox1.Controls.Add(Label6);
            GroupBox1.Controls.Add(Label5);
            GroupBox1.Controls.Add(lblRight);
            GroupBox1.Controls.Add(lblLeft);
            GroupBox1.Controls.Add(LvwPrinters);
            GroupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            GroupBox1.Location = new System.Drawing.Point(16, 8);
            GroupBox1.Name = "GroupBox1";
            GroupBox1.Size = new System.Drawing.Size(434, 190);
            GroupBox1.TabIndex = 1;
            GroupBox1.TabStop = false;
            GroupBox1.Text = "Drucker";
            // 
            // cmdPrinterSettings
            // 
            cmdPrinterSettings.FlatStyle = System.Windows.Forms.FlatStyle.System;
            cmdPrinterSettings.Location = new System.Drawing.Point(283, 125);
            cmdPrinterSettings.Name = "cmdPrinterSettings";
            cmdPrinterSettings.Size = new System.Drawing.Size(142, 28);
            cmdPrinterSettings.TabIndex = 13;
            cmdPrinterSettings.Text = "Eigenschaften";
            cmdPrinterSettings.Click += cmdPrinterSettings_Click;
            // 
            // nudMarginRight
            // 
            nudMarginRight.Location = new System.Drawing.Point(128, 157);
            nudMarginRight.Name = "nudMarginRight";
            nudMarginRight.Size = new System.Drawing.Size(48, 22);
            nudMarginRight.TabIndex = 12;
            nudMarginRight.Value = new decimal(new[] {10, 0, 0, 0});
            // 
            // nudMarginLeft
            // 
            nudMarginLeft.Location = new System.Drawing.Point(128, 128);
            nudMarginLeft.Name = "nudMarginLeft";
            nudMarginLeft.Size = new System.Drawing.Size(48, 22);
            nudMarginLeft.TabIndex = 11;
            nudMarginLeft.Value = new decimal(new[] {10, 0, 0, 0});
            // 
            // cmdPageSettings
            // 
            cmdPageSettings.FlatStyle = System.Windows.Forms.FlatStyle.System;
            cmdPageSettings.Location = new System.Drawing.Point(283, 154);
            cmdPageSettings.Name = "cmdPageSettings";
            cmdPageSettings.Size = new System.Drawing.Size(142, 28);
            cmdPageSettings.TabIndex = 8;
            cmdPageSettings.Text = "Seite einrichten";
            cmdPageSettings.Visible = false;
            cmdPageSettings.Click += cmdPageSettings_Click;
            // 
            // Label6
            // 
            Label6.Location = new System.Drawing.Point(182, 158);
            Label6.Name = "Label6";
            Label6.Size = new System.Drawing.Size(56, 20);
            Label6.TabIndex = 6;
            Label6.Text = "mm";
            Label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // Label5
            // 
            Label5.Location = new System.Drawing.Point(182, 129);
            Label5.Name = "Label5";
            Label5.Size = new System.Drawing.Size(56, 20);
            Label5.TabIndex = 5;
            Label5.Text = "mm";
            Label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblRight
            // 
            lblRight.Location = new System.Drawing.Point(16, 158);
            lblRight.Name = "lblRight";
            lblRight.Size = new System.Drawing.Size(106, 20);
            lblRight.TabIndex = 2;
            lblRight.Text = "Oberer Rand:";
            lblRight.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblLeft
            // 
            lblLeft.BackColor = System.Drawing.Color.WhiteSmoke;
            lblLeft.Location = new System.Drawing.Point(16, 129);
            lblLeft.Name = "lblLeft";
            lblLeft.Size = new System.Drawing.Size(106, 20);
            lblLeft.TabIndex = 1;
            lblLeft.Text = "&Linker Rand:";
            lblLeft.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // LvwPrinters
            // 
            LvwPrinters.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            LvwPrinters.HideSelection = false;
            LvwPrinters.LargeImageList = ImageList1;
            LvwPrinters.Location = new System.Drawing.Point(11, 18);
            LvwPrinters.MultiSelect = false;
            LvwPrinters.Name = "LvwPrinters";
            LvwPrinters.Size = new System.Drawing.Size(414, 104);
            LvwPrinters.SmallImageList = ilstSmall;
            LvwPrinters.TabIndex = 0;
            LvwPrinters.UseCompatibleStateImageBehavior = false;
            LvwPrinters.View = System.Windows.Forms.View.List;
            LvwPrinters.ItemSelectionChanged += LvwPrinters_ItemSelectionChanged;
            // 
            // ilstSmall
            // 
            ilstSmall.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            ilstSmall.ImageSize = new System.Drawing.Size(16, 16);
            ilstSmall.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // GroupBox3
            // 
            GroupBox3.BackColor = System.Drawing.Color.WhiteSmoke;
            GroupBox3.Controls.Add(nudCopies);
            GroupBox3.Controls.Add(chkCollate);
            GroupBox3.Controls.Add(lblCopies);
            GroupBox3.Controls.Add(picCollateTrue);
            GroupBox3.Controls.Add(picCollateFalse);
            GroupBox3.FlatStyle = System.Windows.Forms.FlatStyle.System;
            GroupBox3.Location = new System.Drawing.Point(263, 204);
            GroupBox3.Name = "GroupBox3";
            GroupBox3.Size = new System.Drawing.Size(184, 170);
            GroupBox3.TabIndex = 3;
            GroupBox3.TabStop = false;
            GroupBox3.Text = "Exemplare";
            // 
            // nudCopies
            // 
            nudCopies.Location = new System.Drawing.Point(127, 23);
            nudCopies.Name = "nudCopies";
            nudCopies.Size = new System.Drawing.Size(36, 22);
            nudCopies.TabIndex = 5;
            nudCopies.Value = new decimal(new[] {1, 0, 0, 0});
            nudCopies.ValueChanged += txtCopies_ValueChanged;
            // 
            // chkCollate
            // 
            chkCollate.Checked = true;
            chkCollate.CheckState = System.Windows.Forms.CheckState.Checked;
            chkCollate.Enabled = false;
            chkCollate.FlatStyle = System.Windows.Forms.FlatStyle.System;
            chkCollate.Location = new System.Drawing.Point(24, 64);
            chkCollate.Name = "chkCollate";
            chkCollate.Size = new System.Drawing.Size(135, 16);
            chkCollate.TabIndex = 3;
            chkCollate.Text = "S&ortieren";
            chkCollate.CheckedChanged += chkCollate_CheckedChanged;
            // 
            // lblCopies
            // 
            lblCopies.Location = new System.Drawing.Point(24, 24);
            lblCopies.Name = "lblCopies";
            lblCopies.Size = new System.Drawing.Size(80, 20);
            lblCopies.TabIndex = 0;
            lblCopies.Text = "An&zahl:";
            lblCopies.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // picCollateTrue
            // 
            picCollateTrue.Image = Resources.printer_collate;
            picCollateTrue.Location = new System.Drawing.Point(27, 104);
            picCollateTrue.Name = "picCollateTrue";
            picCollateTrue.Size = new System.Drawing.Size(97, 46);
            picCollateTrue.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            picCollateTrue.TabIndex = 2;
            picCollateTrue.TabStop = false;
            // 
            // picCollateFalse
            // 
            picCollateFalse.Image = Resources.printer_not_collate;
            picCollateFalse.Location = new System.Drawing.Point(24, 103);
            picCollateFalse.Name = "picCollateFalse";
            picCollateFalse.Size = new System.Drawing.Size(102, 47);
            picCollateFalse.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            picCollateFalse.TabIndex = 4;
            picCollateFalse.TabStop = false;
            picCollateFalse.Visible = false;
            // 
            // grpPages
            // 
            grpPages.Controls.Add(lblPages);
            grpPages.Controls.Add(txtSomePages);
            grpPages.Controls.Add(optSomePages);
            grpPages.Controls.Add(optSelection);
            grpPages.Controls.Add(optAllPages);
            grpPages.FlatStyle = System.Windows.Forms.FlatStyle.System;
            grpPages.Location = new System.Drawing.Point(16, 204);
            grpPages.Name = "grpPages";
            grpPages.Padding = new System.Windows.Forms.Padding(10, 3, 3, 10);
            grpPages.Size = new System.Drawing.Size(238, 170);
            grpPages.TabIndex = 2;
            grpPages.TabStop = false;
            grpPages.Text = "Seitenbereich";
            // 
            // lblPages
            // 
            lblPages.BackColor = System.Drawing.Color.WhiteSmoke;
            lblPages.Dock = System.Windows.Forms.DockStyle.Bottom;
            lblPages.Location = new System.Drawing.Point(10, 84);
            lblPages.Margin = new System.Windows.Forms.Padding(10, 0, 3, 0);
            lblPages.Name = "lblPages";
            lblPages.Size = new System.Drawing.Size(225, 76);
            lblPages.TabIndex = 4;
            lblPages.Text = "Einzelseiten müssen durch Semikola und Seitenbereiche durch Bindestriche getrennt werden, wie z.B.: 1;3;5-12";
            // 
            // txtSomePages
            // 
            txtSomePages.Enabled = false;
            txtSomePages.Location = new System.Drawing.Point(72, 59);
            txtSomePages.Name = "txtSomePages";
            txtSomePages.Size = new System.Drawing.Size(133, 22);
            txtSomePages.TabIndex = 3;
            // 
            // optSomePages
            // 
            optSomePages.FlatStyle = System.Windows.Forms.FlatStyle.System;
            optSomePages.Location = new System.Drawing.Point(8, 61);
            optSomePages.Name = "optSomePages";
            optSomePages.Size = new System.Drawing.Size(103, 16);
            optSomePages.TabIndex = 2;
            optSomePages.Text = "&Seiten:";
            optSomePages.CheckedChanged += optSomePages_CheckedChanged;
            // 
            // optSelection
            // 
            optSelection.FlatStyle = System.Windows.Forms.FlatStyle.System;
            optSelection.Location = new System.Drawing.Point(8, 40);
            optSelection.Name = "optSelection";
            optSelection.Size = new System.Drawing.Size(165, 16);
            optSelection.TabIndex = 1;
            optSelection.Text = "A&ktuelle Seite";
            // 
            // optAllPages
            // 
            optAllPages.Checked = true;
            optAllPages.FlatStyle = System.Windows.Forms.FlatStyle.System;
            optAllPages.Location = new System.Drawing.Point(8, 21);
            optAllPages.Name = "optAllPages";
            optAllPages.Size = new System.Drawing.Size(152, 16);
            optAllPages.TabIndex = 0;
            optAllPages.TabStop = true;
            optAllPages.Text = "&Alles";
            // 
            // cmdPrint
            // 
            cmdPrint.FlatStyle = System.Windows.Forms.FlatStyle.System;
            cmdPrint.Location = new System.Drawing.Point(23, 475);
            cmdPrint.Name = "cmdPrint";
            cmdPrint.Size = new System.Drawing.Size(202, 28);
            cmdPrint.TabIndex = 2;
            cmdPrint.Text = "&Drucken";
            cmdPrint.Click += cmdPrint_Click;
            // 
            // cmdCancel
            // 
            cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            cmdCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            cmdCancel.Location = new System.Drawing.Point(257, 475);
            cmdCancel.Name = "cmdCancel";
            cmdCancel.Size = new System.Drawing.Size(202, 28);
            cmdCancel.TabIndex = 3;
            cmdCancel.Text = "Abbrechen";
            cmdCancel.Click += cmdCancel_Click;
            // 
            // frmPrint
            // 
            AcceptButton = cmdPrint;
            AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            BackColor = System.Drawing.Color.WhiteSmoke;
            CancelButton = cmdCancel;
            ClientSize = new System.Drawing.Size(486, 513);
            Controls.Add(cmdCancel);
            Controls.Add(cmdPrint);
            Controls.Add(Panel1);
            Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmPrint";
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "Drucken";
            Load += frmPrint_Load;
            Panel1.ResumeLayout(false);
            grpDuplex.ResumeLayout(false);
            grpDuplex.PerformLayout();
            GroupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize) nudMarginRight).EndInit();
            ((System.ComponentModel.ISupportInitialize) nudMarginLeft).EndInit();
            GroupBox3.ResumeLayout(false);
            GroupBox3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize) nudCopies).EndInit();
            ((System.ComponentModel.ISupportInitialize) picCollateTrue).EndInit();
            ((System.ComponentModel.ISupportInitialize) picCollateFalse).EndInit();
            grpPages.ResumeLayout(false);
            grpPages.PerformLayout();
            ResumeLayout(false);
        }
        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ImageList ImageList1;
        private System.Windows.Forms.Panel Panel1;
        private System.Windows.Forms.GroupBox GroupBox1;
        private System.Windows.Forms.ListView LvwPrinters;
        private System.Windows.Forms.GroupBox grpPages;
        private System.Windows.Forms.Label lblPages;
        private System.Windows.Forms.GroupBox GroupBox3;
        private System.Windows.Forms.Label lblCopies;
        private System.Windows.Forms.Label lblLeft;
        private System.Windows.Forms.Label lblRight;
        private System.Windows.Forms.Label Label5;
        private System.Windows.Forms.Label Label6;
        private System.Windows.Forms.CheckBox chkCollate;
        private System.Windows.Forms.RadioButton optSomePages;
        private System.Windows.Forms.RadioButton optAllPages;
        private System.Windows.Forms.Button cmdPageSettings;
        private System.Windows.Forms.RadioButton optSelection;
        private System.Windows.Forms.Button cmdPrint;
        private System.Windows.Forms.Button cmdCancel;
        private System.Windows.Forms.TextBox txtSomePages;
        private System.Windows.Forms.PictureBox picCollateTrue;
        internal System.Windows.Forms.PictureBox picCollateFalse;
        private System.Windows.Forms.NumericUpDown nudMarginLeft;
        /// <summary>
        /// Captioned by lblRight as the top margin. It feeds MarginTop and is saved as MarginRight
        /// in the printer options.
        /// </summary>
        private System.Windows.Forms.NumericUpDown nudMarginRight;

        private System.Windows.Forms.NumericUpDown nudCopies;
        private System.Windows.Forms.Button cmdPrinterSettings;
        /// <summary>
        /// Enabled per printer according to CanDuplex when a list item is selected.
        /// </summary>
        private System.Windows.Forms.GroupBox grpDuplex;
        private System.Windows.Forms.RadioButton optKurzeSeite;
        private System.Windows.Forms.RadioButton optLangeSeite;
        private System.Windows.Forms.CheckBox chkDuplex;
        private System.Windows.Forms.ImageList ilstSmall;
    }
}
