/*
 * Combines the WebView with a status banner, a progress panel and a debug panel, and exposes
 * methods the scraping flow calls to drive them. Panel visibility is chosen once on Load from
 * AppGlobal.Settings. SetWebViewReadOnly then locks or unlocks the browser and recolours the
 * banner, whose background a 50 ms timer keeps fading in and out.
 */
using Mibelix.WebScraping.App;
using Mibelix.WebScraping.Web;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Mibelix.WebScraping.Forms
{
    public partial class WebScrapingUserControl : UserControl
    {
        #region "Properties"

        public bool IsDownloading { get; set; }
        #endregion

        #region "Fields"
        private int _alpha = 255;
        private bool _fadeOut = true;
        #endregion

        #region "Constructor"

        public WebScrapingUserControl()
        {
            InitializeComponent();
        }

        private void WebScrapingUserControl_Load(object sender, EventArgs e)
        {
            // In one-step execution the debug panel is shown and the browser is disabled, so the
            // page is changed only by the stepped actions.
            this.ShowDebugInfoPanel(AppGlobal.Settings.IsOneStepExecution);
            this.ShowProgressInfoPanel(AppGlobal.Settings.IsProgressInfoVisible);
        }

        private void ShowDebugInfoPanel(bool show)
        {
            this.pnlDebugInfo.Visible = show;
            this.mibelixWebView.Enabled = !show;
        }

        private void ShowProgressInfoPanel(bool show)
        {
            this.pnlProgressInfo.Visible = show;
        }

        public void InitProgressBar(int min, int max)
        {
            this.progressBar1.Minimum = min;
            this.progressBar1.Maximum = max;
        }

        /// <summary>
        /// ProgressBar.Value throws ArgumentOutOfRangeException when progressValue lies outside the
        /// range set by InitProgressBar.
        /// </summary>
        public void UpdateProgress(int progressValue, string progressText)
        {
            this.progressBar1.Value = progressValue;
            this.lblProgressInfo.Text = progressText;
        }


        /// <summary>
        /// Disabling the WebView keeps user input out while fields are filled automatically, and
        /// the banner tells the user which mode is active.
        /// </summary>
        public void SetWebViewReadOnly(bool isReadOnly)
        {
            this.mibelixWebView.Enabled = !isReadOnly;
            this.SetReadOnlyInfo(isReadOnly);
        }


        private void SetReadOnlyInfo(bool isReadOnly)
        {
            if (AppGlobal.Settings.IsWebViewReadOnlyInfoVisible)
            {
                this.pnlReadOnlyInfo.Visible = true;

                if (isReadOnly)
                {
                    // These assignments set an opaque colour; the timer's next tick reapplies its
                    // current alpha to it.
                    this.lblReadOnlyInfo.BackColor = Color.OrangeRed;
                    this.lblReadOnlyInfo.Text = "+++ Bitte nichts eintragen, die Felder werden automatisch befüllt +++";
                }
                else
                {
                    this.lblReadOnlyInfo.BackColor = Color.LimeGreen;
                    this.lblReadOnlyInfo.Text = "+++ Bitte geben Sie die erforderlichen Daten ein +++";
                }
            }
            else
            {
                this.pnlReadOnlyInfo.Visible = false;
            }
        }
        #endregion


        #region "Form Events"

        /// <summary>
        /// Closing on cancel is handled by WebScrapingForm, which subscribes to the same button's
        /// Click.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Alpha steps by 10 between 45 and 255. From 255 it falls to 245, 235 … 55, 45, holds one
        /// tick while turning, then rises to 255 and turns again. Only the alpha changes; the RGB
        /// part is taken from the label's current colour.
        /// </summary>
        private void readOnlyInfoTimer_Tick(object sender, EventArgs e)
        {
            if (_fadeOut)
            {
                if (_alpha > 50)
                {
                    _alpha -= 10;
                }
                else
                {
                    _fadeOut = false;
                }
            }
            else
            {
                if (_alpha <= 245)
                {
                    _alpha += 10;
                }
                else
                {
                    _fadeOut = true;
                }
            }

            this.lblReadOnlyInfo.BackColor = Color.FromArgb(_alpha, this.lblReadOnlyInfo.BackColor);
        }

        #endregion
    }
}
