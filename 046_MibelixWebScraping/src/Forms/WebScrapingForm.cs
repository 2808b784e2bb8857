/*
 * Hosts the scraping user control in a window whose position, size, icon and top-most flag come
 * from AppGlobal.Settings when it is constructed. The form reports how it was closed through
 * DialogResult. The control's cancel button and a plain close both give Cancel, while CloseForm
 * gives Ignore, so the caller can tell a close by the program from a cancel by the user. Size
 * changes are written to the log, once per drag-resize rather than on every step.
 */
using Mibelix.WebScraping.App;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Mibelix.WebScraping.Forms
{
    public partial class WebScrapingForm : Form
    {
        #region "Init"

        /// <summary>
        /// True only between ResizeBegin and ResizeEnd, so Resize skips logging while the user
        /// drags the border.
        /// </summary>
        private bool resizeBegin = false;

        public WebScrapingForm()
        {
            // Must run first: the settings below change the designer's size, and the cancel button
            // only exists after this call.
            InitializeComponent();

            this.SetLocation();
            this.SetIcon();
            this.SetTopMost();

            // Lets the control's cancel button close the whole form.
            this.webScrapingUserControl.btnCancel.Click += BtnCancel_Click;
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void WebScrapingForm_Load(object sender, EventArgs e)
        {
        }

        private void WebScrapingForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A close by the title bar or Alt+F4 leaves DialogResult at None, and mapping it to
            // Cancel makes every user-initiated close read as a cancel. Ignore, set by CloseForm,
            // passes through unchanged.
            if (this.DialogResult == DialogResult.None)
            {
                this.DialogResult = DialogResult.Cancel;
            }

            e.Cancel = false;
        }


        private void SetLocation()
        {
            // A saved location switches to manual placement. Center-screen is used only when
            // neither location nor size is saved.
            if (AppGlobal.Settings.WebViewFormLocation != null || AppGlobal.Settings.WebViewFormSize != null)
            {
                if (AppGlobal.Settings.WebViewFormLocation != null)
                {
                    this.StartPosition = FormStartPosition.Manual;
                    this.Location = (Point)AppGlobal.Settings.WebViewFormLocation;
                }
                if (AppGlobal.Settings.WebViewFormSize != null)
                {
                    this.Size = (Size)AppGlobal.Settings.WebViewFormSize;
                }
            }
            else
            {
                this.StartPosition = FormStartPosition.CenterScreen;
            }

            // The size is clamped to the screen's working area. For example, a saved 1600x1200 on
            // a 1366x728 area becomes 1366x728. A dimension whose working-area value is 0 is left
            // as it is.
            Rectangle workingRectangle = AppSupport.GetScreenWorkingArea(this);
            int w = this.Size.Width;
            int h = this.Size.Height;

            // Breite überprüfen
            if (workingRectangle.Width > 0)
            {
                if (this.Size.Width > workingRectangle.Width)
                {
                    w = workingRectangle.Width;
                }
            }

            // Höhe überprüfen
            if (workingRectangle.Height > 0)
            {
                if (this.Size.Height > workingRectangle.Height)
                {
                    h = workingRectangle.Height;
                }
            }

            this.Size = new Size(w, h);  // ReSize erzwingen
        }

        private void SetIcon()
        {
            // Programs or BanCo versions not matched here keep the designer's default icon.
            if (AppGlobal.Settings.MibelixProgram == MibelixProgram.BanCo)
            {
                if (AppGlobal.Settings.BanCoVersion == BanCoVersion.BanCo9)
                {
                    this.Icon = Properties.Resources.BanCo9;
                }
                if (AppGlobal.Settings.BanCoVersion == BanCoVersion.BanCo10)
                {
                    this.Icon = Properties.Resources.BanCo10;
                }
            }
            if (AppGlobal.Settings.MibelixProgram == MibelixProgram.Bas)
            {
                this.Icon = Properties.Resources.MibelixBas32;
            }
        }

        private void SetTopMost()
        {
            this.TopMost = AppGlobal.Settings.IsWebViewFormTopMost;
        }
        #endregion



        #region "Methoden"

        public void CloseForm()
        {
            // Ignore, not Cancel, marks that the program ended the session itself, and FormClosing
            // leaves it unchanged.
            this.DialogResult = DialogResult.Ignore;
            this.Close();
        }
        #endregion


        #region "Form Events"

        private void WebScrapingForm_Resize(object sender, EventArgs e)
        {
            // Maximize, restore and the forced resize in SetLocation raise Resize without
            // ResizeBegin, so they are logged here.
            if (!this.resizeBegin)
            {
                AppSupport.WriteLog(string.Format("WebScrapingForm_Resize: {0}", this.Size.ToString()));
            }
        }

        private void WebScrapingForm_ResizeEnd(object sender, EventArgs e)
        {
            this.resizeBegin = false;
            AppSupport.WriteLog(string.Format("WebScrapingForm_ResizeEnd: {0}", this.Size.ToString()));
        }

        private void WebScrapingForm_ResizeBegin(object sender, EventArgs e)
        {
            this.resizeBegin = true;
        }
        #endregion

    }
}
