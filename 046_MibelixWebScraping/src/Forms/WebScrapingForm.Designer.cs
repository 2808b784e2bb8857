using System;
using System.Windows.Forms;

namespace Mibelix.WebScraping.Forms
{
    partial class WebScrapingForm
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.webScrapingUserControl = new Mibelix.WebScraping.Forms.WebScrapingUserControl();
            this.SuspendLayout();
            // 
            // webScrapingUserControl
            // 
            this.webScrapingUserControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webScrapingUserControl.IsDownloading = false;
            this.webScrapingUserControl.Location = new System.Drawing.Point(0, 0);
            this.webScrapingUserControl.Name = "webScrapingUserControl";
            this.webScrapingUserControl.Size = new System.Drawing.Size(1384, 961);
            this.webScrapingUserControl.TabIndex = 0;
            // 
            // WebScrapingForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1384, 961);
            this.Controls.Add(this.webScrapingUserControl);
            this.Name = "WebScrapingForm";
            this.Text = "MIBELIX-WebScraping";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.WebScrapingForm_FormClosing);
            this.Load += new System.EventHandler(this.WebScrapingForm_Load);
            this.ResizeBegin += new System.EventHandler(this.WebScrapingForm_ResizeBegin);
            this.ResizeEnd += new System.EventHandler(this.WebScrapingForm_ResizeEnd);
            this.Resize += new System.EventHandler(this.WebScrapingForm_Resize);
            this.ResumeLayout(false);

        }

        #endregion
        private WebScrapingUserControl webScrapingUserControl;
    }
}
