/*
 * Dialog for editing two settings folders, one for the current user and one for all users. The
 * caller sets CurUser and AllUser, shows the window, then reads Result and the two properties. OK
 * adds a trailing backslash to both paths before closing. The browse buttons replace one box with
 * a folder picked in a folder browser.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.IO;

namespace ConvertTo7
{
    /// <summary>
    /// Interaktionslogik für frmPfade.xaml
    /// </summary>
    public partial class frmPfade : Window {

        public frmPfade () {
            InitializeComponent ();
        }

        public string CurUser {
            get {
                return this.txtCur.Text;
            }
            set {
                this.txtCur.Text = value;
            }
        }

        public string AllUser {
            get {
                return this.txtAll.Text;
            }
            set {
                this.txtAll.Text = value;
            }
        }

        /// <summary>
        /// Stays false unless OK was clicked, so closing the window by any other means reports
        /// false through the field's default.
        /// </summary>
        public Boolean Result {
            get {
                return mResult;
            }
        }

        private void cmdOk_Click (object sender, RoutedEventArgs e) {
            // Adds the trailing separator so callers can append a file name directly, e.g.
            // "C:\Data" becomes "C:\Data\".
            if ( !this.txtCur.Text.EndsWith ( "\\" ) ) this.txtCur.Text += "\\";
            if ( !this.txtAll.Text.EndsWith ( "\\" ) ) this.txtAll.Text += "\\";
            mResult = true;
            this.Close ();
        }

        private void cmdCancel_Click (object sender, RoutedEventArgs e) {
            mResult = false;
            this.Close ();
        }

        private Boolean mResult;

        private void cmdCur_Click (object sender, RoutedEventArgs e) {
            GetPath ( false );
        }

        private void cmdAll_Click (object sender, RoutedEventArgs e) {
            GetPath ( true );
        }

        private void GetPath (Boolean bAllUser) {
            System.Windows.Forms.FolderBrowserDialog Dialog = new System.Windows.Forms.FolderBrowserDialog ();
            Dialog.Description = "Bitte wählen Sie den gewünschten Pfad für die Einstellungen aus";
            // The picker starts in the folder of the current-user path for both buttons. With a
            // trailing backslash, GetDirectoryName returns the path without it, e.g. "C:\Data\"
            // gives "C:\Data".
            Dialog.SelectedPath = System.IO.Path.GetDirectoryName ( this.CurUser );

            // On Cancel, neither box is changed.
            if ( Dialog.ShowDialog () == System.Windows.Forms.DialogResult.Cancel ) return;

            if ( bAllUser ) this.AllUser = Dialog.SelectedPath;
            else this.CurUser = Dialog.SelectedPath;
        }
    }
}
