/*
 * Collects search text and a case setting and hands each search to the owner's callback, which
 * does the searching and returns whether a match was found. The search button's caption holds the
 * state: "_Suchen" means the next search starts from the beginning, "_Weitersuchen" means it
 * continues. Closing the window sends Global.EXIT_SUCHE to the callback.
 */
using System;

namespace Mibelix.Banco.Grids
{
    public partial class frmSuche : System.Windows.Window
    {
        public delegate bool CallbackDelegate(bool CaseSensitive, string Text, bool FromStart);
        private CallbackDelegate _callback;
        public frmSuche()
        {
            InitializeComponent();
            this.Owner = Global.Owner;
            txtSuche.Focus();
        }

        public frmSuche(CallbackDelegate callback)
        {
            InitializeComponent();
            this.Owner = Global.Owner;
            txtSuche.Focus();

            _callback = callback;
        }

        /// <summary>
        /// Lets the owner run the next search without a click, under the same caption rules as the
        /// button.
        /// </summary>
        public void Weitersuchen()
        {
            btnSuche_Click(null, null);
        }

        private void btnClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        private bool mbCase = false;
        private void btnSuche_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Blank or whitespace-only text starts no search and leaves the caption unchanged.
            if (String.IsNullOrEmpty(txtSuche.Text.Trim()))
                return;

            lblSuchEnde.Visibility = System.Windows.Visibility.Hidden;
            bool bFromStart = btnSuche.Content.ToString() == "_Suchen";

            btnSuche.Content = "_Weitersuchen";

            // A false result means no further match: the end label appears, and the next search
            // starts from the top again.
            if(!_callback(mbCase, txtSuche.Text, bFromStart))
            {
                lblSuchEnde.Visibility = System.Windows.Visibility.Visible;
                btnSuche.Content = "_Suchen";
            }
        }

        private void chkCase_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            mbCase = chkCase.IsChecked.Value;
        }

        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // With Ctrl held, only Ctrl+F searches, and any other Ctrl combination, including
            // Ctrl+Return or Ctrl+Escape, is ignored. F3 searches with or without Ctrl.
            if ((e.KeyboardDevice.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(System.Windows.Input.Key.RightCtrl)) ||
                 e.Key == System.Windows.Input.Key.F3)
            {
                switch(e.Key)
                {
                    case System.Windows.Input.Key.F:
                    case System.Windows.Input.Key.F3:
                        btnSuche_Click(null, null);
                        e.Handled = true;
                        break;
                }
            }
            else if (e.Key == System.Windows.Input.Key.Return)
            {
                btnSuche_Click(null, null);
                e.Handled = true;
            }
            else if(e.Key == System.Windows.Input.Key.Escape)
                this.Close();
        }

        private void txtSuche_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Any key in the search box resets to searching from the start, since the text may
            // have changed. The Ctrl key itself does not, so repeated Ctrl+F goes on searching.
            if (e.Key == System.Windows.Input.Key.LeftCtrl || e.Key == System.Windows.Input.Key.RightCtrl) return;
            btnSuche.Content = "_Suchen";
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            // Runs on every close, by Escape or by btnClose, so the callback gets the exit marker
            // however the dialog ends.
            _callback(false, Global.EXIT_SUCHE, false);
        }
    }
}
