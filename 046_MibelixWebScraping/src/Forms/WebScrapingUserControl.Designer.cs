namespace Mibelix.WebScraping.Forms
{
    partial class WebScrapingUserControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pnlDebugInfo = new System.Windows.Forms.Panel();
            this.lblControlPageInfo = new System.Windows.Forms.Label();
            this.btnNextControlElement = new System.Windows.Forms.Button();
            this.pnlWebView = new System.Windows.Forms.Panel();
            this.mibelixWebView = new Mibelix.WebScraping.Web.MibelixWebView();
            this.pnlProgressInfo = new System.Windows.Forms.Panel();
            this.lblProgressInfo = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.pnlReadOnlyInfo = new System.Windows.Forms.Panel();
            this.lblReadOnlyInfo = new System.Windows.Forms.Label();
            this.readOnlyInfoTimer = new System.Windows.Forms.Timer(this.components);
            this.pnlDebugInfo.SuspendLayout();
            this.pnlWebView.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mibelixWebView)).BeginInit();
            this.pnlProgressInfo.SuspendLayout();
            this.pnlReadOnlyInfo.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlDebugInfo
            // 
            this.pnlDebugInfo.Controls.Add(this.lblControlPageInfo);
            this.pnlDebugInfo.Controls.Add(this.btnNextControlElement);
            this.pnlDebugInfo.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlDebugInfo.Location = new System.Drawing.Point(0, 354);
            this.pnlDebugInfo.Name = "pnlDebugInfo";
            this.pnlDebugInfo.Padding = new System.Windows.Forms.Padding(10);
            this.pnlDebugInfo.Size = new System.Drawing.Size(883, 82);
            this.pnlDebugInfo.TabIndex = 1;
            // 
            // lblControlPageInfo
            // 
            this.lblControlPageInfo.AutoSize = true;
            this.lblControlPageInfo.Location = new System.Drawing.Point(13, 10);
            this.lblControlPageInfo.MinimumSize = new System.Drawing.Size(500, 0);
            this.lblControlPageInfo.Name = "lblControlPageInfo";
            this.lblControlPageInfo.Size = new System.Drawing.Size(500, 13);
            this.lblControlPageInfo.TabIndex = 1;
            this.lblControlPageInfo.Text = "ControlPage.Info";
            // 
            // btnNextControlElement
            // 
            this.btnNextControlElement.Location = new System.Drawing.Point(13, 35);
            this.btnNextControlElement.Name = "btnNextControlElement";
            this.btnNextControlElement.Size = new System.Drawing.Size(180, 23);
            this.btnNextControlElement.TabIndex = 0;
            this.btnNextControlElement.Text = "Nächste Aktion ausführen";
            this.btnNextControlElement.UseVisualStyleBackColor = true;
            // 
            // pnlWebView
            // 
            this.pnlWebView.Controls.Add(this.mibelixWebView);
            this.pnlWebView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlWebView.Location = new System.Drawing.Point(0, 45);
            this.pnlWebView.Name = "pnlWebView";
            this.pnlWebView.Padding = new System.Windows.Forms.Padding(5);
            this.pnlWebView.Size = new System.Drawing.Size(883, 309);
            this.pnlWebView.TabIndex = 2;
            // 
            // mibelixWebView
            // 
            this.mibelixWebView.AllowExternalDrop = true;
            this.mibelixWebView.CreationProperties = null;
            this.mibelixWebView.DefaultBackgroundColor = System.Drawing.Color.White;
            this.mibelixWebView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mibelixWebView.Location = new System.Drawing.Point(5, 5);
            this.mibelixWebView.Name = "mibelixWebView";
            this.mibelixWebView.Size = new System.Drawing.Size(873, 299);
            this.mibelixWebView.TabIndex = 0;
            this.mibelixWebView.ZoomFactor = 1D;
            // 
            // pnlProgressInfo
            // 
            this.pnlProgressInfo.Controls.Add(this.lblProgressInfo);
            this.pnlProgressInfo.Controls.Add(this.btnCancel);
            this.pnlProgressInfo.Controls.Add(this.progressBar1);
            this.pnlProgressInfo.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlProgressInfo.Location = new System.Drawing.Point(0, 436);
            this.pnlProgressInfo.Name = "pnlProgressInfo";
            this.pnlProgressInfo.Padding = new System.Windows.Forms.Padding(10);
            this.pnlProgressInfo.Size = new System.Drawing.Size(883, 74);
            this.pnlProgressInfo.TabIndex = 3;
            // 
            // lblProgressInfo
            // 
            this.lblProgressInfo.AutoSize = true;
            this.lblProgressInfo.Location = new System.Drawing.Point(14, 14);
            this.lblProgressInfo.Name = "lblProgressInfo";
            this.lblProgressInfo.Size = new System.Drawing.Size(31, 13);
            this.lblProgressInfo.TabIndex = 2;
            this.lblProgressInfo.Text = "[Info]";
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(688, 38);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(182, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Abbrechen";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // progressBar1
            // 
            this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar1.Location = new System.Drawing.Point(13, 45);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(668, 10);
            this.progressBar1.TabIndex = 0;
            // 
            // pnlReadOnlyInfo
            // 
            this.pnlReadOnlyInfo.AutoSize = true;
            this.pnlReadOnlyInfo.Controls.Add(this.lblReadOnlyInfo);
            this.pnlReadOnlyInfo.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlReadOnlyInfo.Location = new System.Drawing.Point(0, 0);
            this.pnlReadOnlyInfo.Name = "pnlReadOnlyInfo";
            this.pnlReadOnlyInfo.Padding = new System.Windows.Forms.Padding(5);
            this.pnlReadOnlyInfo.Size = new System.Drawing.Size(883, 45);
            this.pnlReadOnlyInfo.TabIndex = 2;
            // 
            // lblReadOnlyInfo
            // 
            this.lblReadOnlyInfo.BackColor = System.Drawing.Color.OrangeRed;
            this.lblReadOnlyInfo.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblReadOnlyInfo.Location = new System.Drawing.Point(5, 5);
            this.lblReadOnlyInfo.Name = "lblReadOnlyInfo";
            this.lblReadOnlyInfo.Padding = new System.Windows.Forms.Padding(10);
            this.lblReadOnlyInfo.Size = new System.Drawing.Size(873, 35);
            this.lblReadOnlyInfo.TabIndex = 0;
            this.lblReadOnlyInfo.Text = "ReadOnly-Info";
            this.lblReadOnlyInfo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // readOnlyInfoTimer
            // 
            this.readOnlyInfoTimer.Enabled = true;
            this.readOnlyInfoTimer.Interval = 50;
            this.readOnlyInfoTimer.Tick += new System.EventHandler(this.readOnlyInfoTimer_Tick);
            // 
            // WebScrapingUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlWebView);
            this.Controls.Add(this.pnlDebugInfo);
            this.Controls.Add(this.pnlProgressInfo);
            this.Controls.Add(this.pnlReadOnlyInfo);
            this.Name = "WebScrapingUserControl";
            this.Size = new System.Drawing.Size(883, 510);
            this.Load += new System.EventHandler(this.WebScrapingUserControl_Load);
            this.pnlDebugInfo.ResumeLayout(false);
            this.pnlDebugInfo.PerformLayout();
            this.pnlWebView.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.mibelixWebView)).EndInit();
            this.pnlProgressInfo.ResumeLayout(false);
            this.pnlProgressInfo.PerformLayout();
            this.pnlReadOnlyInfo.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Panel pnlWebView;
        public Mibelix.WebScraping.Web.MibelixWebView mibelixWebView;
        public System.Windows.Forms.Label lblControlPageInfo;
        public System.Windows.Forms.Button btnNextControlElement;
        public System.Windows.Forms.Panel pnlDebugInfo;
        private System.Windows.Forms.Panel pnlProgressInfo;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label lblProgressInfo;
        public System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Panel pnlReadOnlyInfo;
        private System.Windows.Forms.Label lblReadOnlyInfo;
        private System.Windows.Forms.Timer readOnlyInfoTimer;
    }
}
