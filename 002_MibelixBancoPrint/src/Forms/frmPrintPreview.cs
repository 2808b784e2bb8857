/*
 * Preview window that renders one page of the PrintDirector's pages at a time into a scrolling
 * picture box. The constructor fills the optional block tree and shows page 1. Paging, zoom and
 * tree selection all go through ShowPage, which clamps the number, updates the label and arrows,
 * and swaps the bitmap. The toolbar passes the same director to the print dialog and
 * Print.PrintPages, to PdfExport, or to Print.SaveImages. Printing and image export share one
 * lazily created print document.
 */
#region

using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Mibelix.Banco.Print.Helpers;
using Mibelix.Banco.Print.Objects;
using Mibelix.Banco.Print.Properties;

#endregion

namespace Mibelix.Banco.Print.Forms
{
    /// <summary>
    /// Die Vorschau: zeigt die aufgebauten Seiten einzeln (zoombar), links optional die Blöcke zum
    /// Springen; von hier wird gedruckt, als PDF oder als Bilder gespeichert.
    /// </summary>
    internal class frmPrintPreview : Form
    {
        private readonly PrintDirector m_PrintDirector;
        private PrintDocumentEx m_PrintDocument = null;
        /// <summary>
        /// One-based number of the page on screen; ShowPage keeps it at least 1 even when there are
        /// no pages.
        /// </summary>
        private int m_CurrentPage = 1;
        /// <summary>
        /// Scale factor for the rendered page; ShowPage passes 96 times this value when it renders
        /// the bitmap.
        /// </summary>
        private float m_Zoom = 0.75F;

        internal frmPrintPreview(PrintDirector pd)
        {
            m_PrintDirector = pd;
            InitializeComponent();

            try
            {
                // If the icon fails to load, the error is ignored and the form keeps its default
                // icon.
                Icon = Resources.MIBELIX_BANCO_10;
            }
            catch (Exception)
            {
            }

            Text = "Druckvorschau - " + (pd.DocumentName ?? "");
            tvBlocks.Visible = pd.ShowTreeview;
            // Hidden blocks get no node; each node's Tag holds its block, which
            // tvBlocks_AfterSelect uses to jump to the block's start page.
            foreach (Block block in pd._blocks.Values)
            {
                if (block.Visible)
                    tvBlocks.Nodes.Add(new TreeNode(block.Name) { Tag = block });
            }
            ShowPage(1);
        }

        #region Properties

        internal PrintDirector PrintDirector => m_PrintDirector;

        /// <summary>
        /// Das Dokument für Drucker und Druckdialog; erst bei Bedarf angelegt, weil es den
        /// Drucker anspricht.
        /// </summary>
        internal PrintDocumentEx PrintDocument
        {
            get
            {
                // Created once and kept, so settings chosen in the print dialog stay on this
                // instance for later prints and for the image export.
                if (m_PrintDocument == null)
                    m_PrintDocument = new PrintDocumentEx();
                return m_PrintDocument;
            }
        }

        internal int CurrentPage => m_CurrentPage;

        internal int PageCount => m_PrintDirector.Pages.Count;

        #endregion

        /// <summary>
        /// Zeigt Seite number (wird auf 1..Seitenzahl begrenzt).
        /// </summary>
        internal void ShowPage(int number)
        {
            // The number is clamped to PageCount first and then to 1, so an empty document ends on
            // page 1 with the label showing no pages and both arrows disabled.
            if (number > PageCount) number = PageCount;
            if (number < 1) number = 1;
            m_CurrentPage = number;
            lblPage.Text = PageCount == 0 ? "keine Seiten" : "Seite " + number + " von " + PageCount;
            cmdPrev.Enabled = number > 1;
            cmdNext.Enabled = number < PageCount;

            // Each call renders a new bitmap. The old one is disposed only after the new one is
            // assigned, so the picture box never holds a disposed image.
            Image old = picPage.Image;
            picPage.Image = PageCount == 0 ? null : m_PrintDirector.Pages.Item(number).ToBitmap(96F * m_Zoom);
            if (old != null) old.Dispose();
        }

        #region Events

        private void cmdPrev_Click(object sender, EventArgs e)
        {
            ShowPage(m_CurrentPage - 1);
        }

        private void cmdNext_Click(object sender, EventArgs e)
        {
            ShowPage(m_CurrentPage + 1);
        }

        private void cmdZoomIn_Click(object sender, EventArgs e)
        {
            // Zoom grows by 25% per click while it is below 3, so from 0.75 it runs 0.94, 1.17,
            // 1.46, 1.83, 2.29, 2.86, then one last step to about 3.58.
            if (m_Zoom < 3F) m_Zoom *= 1.25F;
            ShowPage(m_CurrentPage);
        }

        private void cmdZoomOut_Click(object sender, EventArgs e)
        {
            // Zoom shrinks by the same factor while it is above 0.3: 0.75, 0.6, 0.48, 0.38, 0.31,
            // then about 0.25, where it stops.
            if (m_Zoom > 0.3F) m_Zoom /= 1.25F;
            ShowPage(m_CurrentPage);
        }

        private void tvBlocks_AfterSelect(object sender, TreeViewEventArgs e)
        {
            Block block = e.Node.Tag as Block;
            if (block != null) ShowPage(block.StartPage);
        }

        private void cmdPrint_Click(object sender, EventArgs e)
        {
            try
            {
                using (frmPrint dlg = new frmPrint(this))
                {
                    dlg.AllowSelection = true;
                    dlg.AllowSomePages = true;
                    // Only an OK from the dialog prints; errors from the dialog or from printing
                    // appear as a message and the preview stays open.
                    if (dlg.ShowDialog(this) == DialogResult.OK)
                        Print.PrintPages(m_PrintDirector, PrintDocument);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Drucken", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        private void cmdPdf_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Filter = "PDF-Dateien (*.pdf)|*.pdf";
                dlg.FileName = (m_PrintDirector.DocumentName ?? "Druck") + ".pdf";
                if (!string.IsNullOrEmpty(m_PrintDirector.EmailDirectory))
                    dlg.InitialDirectory = m_PrintDirector.EmailDirectory;
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    // A null range writes every page; the finished file is then opened with the
                    // application registered for PDF files.
                    PdfExport.Write(m_PrintDirector, dlg.FileName, null);
                    Process.Start(dlg.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "PDF", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
        }

        private void cmdImage_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Filter = "PNG-Bilder (*.png)|*.png";
                dlg.FileName = (m_PrintDirector.DocumentName ?? "Druck") + ".png";
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    // Clears any page range left on the shared print document by an earlier print
                    // dialog, so that range does not restrict the image export.
                    PrintDocument.PrinterSettings.PageRange.Clear();
                    Print.SaveImages(m_PrintDirector, PrintDocument, dlg.FileName, ImageFormat.Png);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Bilder", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
        }

        private void cmdClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // ShowPage creates the page bitmap and this form owns it, so it is disposed here
                // together with the designer components.
                if (picPage.Image != null) picPage.Image.Dispose();
                if (components != null) components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Vom Designer generierter Code

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            tsTools = new ToolStrip();
            cmdPrint = new ToolStripButton();
            cmdPdf = new ToolStripButton();
            cmdImage = new ToolStripButton();
            cmdPrev = new ToolStripButton();
            lblPage = new ToolStripLabel();
            cmdNext = new ToolStripButton();
            cmdZoomOut = new ToolStripButton();
            cmdZoomIn = new ToolStripButton();
            cmdClose = new ToolStripButton();
            tvBlocks = new TreeView();
            pnlPage = new Panel();
            picPage = new PictureBox();
            tsTools.SuspendLayout();
            pnlPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize) picPage).BeginInit();
            SuspendLayout();
            // 
            // tsTools
            // 
            tsTools.Items.AddRange(new ToolStripItem[] {cmdPrint, cmdPdf, cmdImage, new ToolStripSeparator(), cmdPrev, lblPage, cmdNext,
                new ToolStripSeparator(), cmdZoomOut, cmdZoomIn, new ToolStripSeparator(), cmdClose});
            tsTools.Name = "tsTools";
            cmdPrint.Text = "&Drucken...";
            cmdPrint.Click += cmdPrint_Click;
            cmdPdf.Text = "&PDF...";
            cmdPdf.Click += cmdPdf_Click;
            cmdImage.Text = "&Bilder...";
            cmdImage.Click += cmdImage_Click;
            cmdPrev.Text = "<";
            cmdPrev.Click += cmdPrev_Click;
            lblPage.Text = "Seite";
            cmdNext.Text = ">";
            cmdNext.Click += cmdNext_Click;
            cmdZoomOut.Text = "-";
            cmdZoomOut.Click += cmdZoomOut_Click;
            cmdZoomIn.Text = "+";
            cmdZoomIn.Click += cmdZoomIn_Click;
            cmdClose.Text = "&Schließen";
            cmdClose.Click += cmdClose_Click;
            // 
            // tvBlocks
            // 
            tvBlocks.Dock = DockStyle.Left;
            tvBlocks.Name = "tvBlocks";
            tvBlocks.Width = 200;
            tvBlocks.HideSelection = false;
            tvBlocks.AfterSelect += tvBlocks_AfterSelect;
            // 
            // pnlPage
            // 
            pnlPage.AutoScroll = true;
            pnlPage.BackColor = Color.DimGray;
            pnlPage.Controls.Add(picPage);
            pnlPage.Dock = DockStyle.Fill;
            pnlPage.Name = "pnlPage";
            // 
            // picPage
            // 
            picPage.Location = new Point(20, 20);
            picPage.Name = "picPage";
            picPage.SizeMode = PictureBoxSizeMode.AutoSize;
            // 
            // frmPrintPreview
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            ClientSize = new Size(900, 760);
            Controls.Add(pnlPage);
            Controls.Add(tvBlocks);
            Controls.Add(tsTools);
            Name = "frmPrintPreview";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Druckvorschau";
            tsTools.ResumeLayout(false);
            tsTools.PerformLayout();
            ((System.ComponentModel.ISupportInitialize) picPage).EndInit();
            pnlPage.ResumeLayout(false);
            pnlPage.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private System.ComponentModel.IContainer components;
        private ToolStrip tsTools;
        private ToolStripButton cmdPrint;
        private ToolStripButton cmdPdf;
        private ToolStripButton cmdImage;
        private ToolStripButton cmdPrev;
        private ToolStripLabel lblPage;
        private ToolStripButton cmdNext;
        private ToolStripButton cmdZoomOut;
        private ToolStripButton cmdZoomIn;
        private ToolStripButton cmdClose;
        private TreeView tvBlocks;
        private Panel pnlPage;
        private PictureBox picPage;
    }
}
