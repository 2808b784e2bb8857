/*
 * Backs a user control for foreign-payment fields: text boxes with drop-down buttons open their
 * context menus, and picking a menu item copies its header, or a two-character prefix of it, into
 * the box. Refresh fills the fee and payment-type boxes with their first menu entry when they are
 * empty. Three close paths raise the Close event, and the instructions button hides the hosting
 * popup while a dialog is shown.
 */
using Mibelix.Banco.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Mibelix.Banco.WpfControls
{
    /// <summary>
    /// Interaktionslogik für MibelixAusland.xaml
    /// </summary>
    public partial class MibelixAusland : UserControl
    {
        /// <summary>
        /// Raised by the header icon, the popup close button and the close button; each of them
        /// checks for null because the event may have no subscribers.
        /// </summary>
        public delegate void DelegateClose();
        public event DelegateClose Close;

        /// <summary>
        /// Hosting popup, set from outside; when it is null, CmdWeisung_Click shows its dialog
        /// without hiding or reopening anything.
        /// </summary>
        public Popup popAusland = null;

        public MibelixAusland()
        {
            InitializeComponent();
        }

        public void Refresh()
        {
            // Prüfung der Felder
            if (txtAusEntgelt.Text.Length == 0)
            {
                // Calls the click handler directly with the first menu item, so that item must
                // exist and be a MenuItem; its header becomes both the text and the tooltip.
                this.mnuAuslandEntgelt_Click(txtAusEntgelt.ContextMenu.Items[0], new RoutedEventArgs());
            }
            if (txtAusZahlungsart.Text.Length == 0)
            {
                this.mnuAuslandZahlArt_Click(txtAusZahlungsart.ContextMenu.Items[0], new RoutedEventArgs());
            }
        }

        private void mnuAusEmpfLand_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mnu = sender as MenuItem;
            // Keeps only the first two characters of the header, e.g. a header "DE Germany" yields
            // "DE"; a header shorter than two characters makes Substring throw.
            txtAusEmpfLand.Text = mnu.Header.ToString().Substring(0, 2);
        }

        private void mnuAusBankLand_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mnu = sender as MenuItem;
            txtAusBankLand.Text = mnu.Header.ToString().Substring(0, 2);
        }

        private void mnuAuslandZahlArt_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mnu = sender as MenuItem;
            txtAusZahlungsart.Text = mnu.Header.ToString();
            txtAusZahlungsart.ToolTip = mnu.Header.ToString();
        }

        private void mnuAuslandEntgelt_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mnu = sender as MenuItem;
            txtAusEntgelt.Text = mnu.Header.ToString();
            txtAusEntgelt.ToolTip = mnu.Header.ToString();
        }

        private void txtAusEmpfLand_ButtonClick(object sender, EventArgs e)
        {
            this.ShowContextMenu(sender);
        }

        private void txtAusZahlungsart_ButtonClick(object sender, EventArgs e)
        {
            this.ShowContextMenu(sender);
        }

        private void txtAusEntgelt_ButtonClick(object sender, EventArgs e)
        {
            this.ShowContextMenu(sender);
        }

        /// <summary>
        /// Any failure is swallowed, for example when the sender is not an MibelixText or has no
        /// context menu. In that case no menu opens.
        /// </summary>
        private void ShowContextMenu(object sender)
        {
            try
            {
                MibelixText t = sender as MibelixText;
                ContextMenu mnu = t.ContextMenu;
                mnu.PlacementTarget = t;
                mnu.IsOpen = true;
            }
            catch
            {
                // Kein Kontextmenü
            }
        }
        private void Header_IconClick(string key)
        {
            if (this.Close != null)
            {
                this.Close();
            }
        }

        private void CmdAusPopClose_Click(object sender, RoutedEventArgs e)
        {
            if (this.Close != null)
            {
                this.Close();
            }
        }

        private void CmdWeisung_Click(object sender, RoutedEventArgs e)
        {
            if (this.popAusland != null)
            {
                // The popup is closed before the dialog opens and reopened once ShowDialog
                // returns.
                this.popAusland.IsOpen = false;
            }
            frmWeisungen frm = new frmWeisungen();
            frm.ShowDialog();
            frm = null;
            if (this.popAusland != null)
            {
                this.popAusland.IsOpen = true;
            }
        }

        private void CmdClose_Click(object sender, RoutedEventArgs e)
        {
            if (this.Close != null)
            {
                this.Close();
            }
        }
    }
}
