/*
 * Wizard page that lets the user unlock by voucher code, by a four-part instant key, or by
 * choosing to pay, and checks that choice in Plausi before the wizard moves on. Plausi writes the
 * entered code onto the shared user data, sets the comm object's mode and calls Send, then judges
 * the outcome from the comm result, the refreshed price data or the user state. The radio-button
 * handlers only show or hide the voucher and key panels. The key boxes' handlers move focus
 * between the four parts and split a pasted key across them.
 */
using Mibelix.Banco.Option;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Wizard;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Mibelix.Banco.Comm
{
    /// <summary>
    /// Interaction logic for pageKey.xaml
    /// </summary>
    public partial class pageKey : MibelixWizardPage
    {
        public Wizard mWiz = null;
        private UserDaten mUser = null;
        public MibelixComm mComm = null;

        /// <summary>
        /// The wizard, user data and comm object are kept for Plausi, which dereferences all three.
        /// </summary>
        public pageKey(Wizard wiz, UserDaten user, MibelixComm comm)
        {
            InitializeComponent();
            mWiz = wiz;
            mUser = user;
            mComm = comm;
        }

        public Grid GetGrid()
        {
            return grdMain;
        }

        public override bool OnLoad()
        {
            return true;
        }

        /// <summary>
        /// Returns whether the page may be left; the checked radio button picks the branch, and the
        /// pay option passes without any check or send.
        /// </summary>
        public override bool Plausi()
        {
            if (rbGutschein.IsChecked.Value)
            {
                string tmpGS = txtGutschein.Text;
                // Codes shorter than three characters are rejected before anything is sent; only
                // the length is checked.
                if (tmpGS.Length < 3)
                {
                    MessageBox.Show("Bitte geben Sie einen gültigen Gutscheincode ein.", "Gutschein");
                    return false;
                }

                mUser.Gutschein = tmpGS;
                // The price before redemption comes from the version's pay entry when one exists,
                // else from the stored purchase price, so it can be compared after the reply.
                string gsPreis = mUser.KaufPreis;
                clsPayVersion pv = mUser.PayData.GetPayByVersion(mUser.KaufVersion);
                if (pv != null)
                    gsPreis = pv.Preis;

                // Modus must be set before Send, which takes no arguments; the key branch uses the
                // same comm object with another mode.
                mComm.Modus = mibelixCommModus.PayData;
                mComm.Send();

                if (mComm.Result == mibelixCommResult.Success)
                {
                    mUser.PayData.GetPayByVersion(mUser.KaufVersion);
                        // The pay data is read again after the send; if the version's price string
                        // changed, e.g. from 49 to 39, the user is told and KaufPreis becomes 39.
                        pv = mUser.PayData.GetPayByVersion(mUser.KaufVersion);
                        if (pv != null)
                        {
                            if (gsPreis != pv.Preis)
                            {
                                BralaLia.MsgBox("Gutschein-Code gültig." + Environment.NewLine +
                                                    "Der Preis für die " + mUser.VersionName(mUser.KaufVersion) + Environment.NewLine +
                                                    "beträgt damit " + Environment.NewLine +
                                                    pv.Preis + " statt " + gsPreis + " Euro.");
                                mUser.KaufPreis = pv.Preis;
                            }
                        }

                        // A successful send passes even when no matching version or no price
                        // change is found.
                        return true;
                }
                else
                    return false;
            }
            else if (rbKey.IsChecked.Value)
            {
                string tmpKEY = GetSofortKey();
                // GetSofortKey always adds three dashes, so empty boxes still give length 3;
                // passing needs at least 13 typed characters across the four boxes.
                if (tmpKEY.Length < 16)
                {
                    MessageBox.Show("Bitte geben Sie einen gültigen Sofort-Freischalt-Key ein.", "Freischalt-Key");
                    return false;
                }

                mUser.SofortKey = tmpKEY;

                // The state is saved so that a rise after the send can be detected; the comparison
                // uses the enum's numeric order.
                mibelixCommState pLastState = mUser.State;

                mComm.Modus = mibelixCommModus.SendUserData;
                mComm.Send();

                if (mUser.State > pLastState)
                {
                    // When the state advanced, the wizard is sent towards its last tab; a plain
                    // success without a state change still passes.
                    mWiz.ShowLastTabNext();
                    return true;
                }
                else if (mComm.Result == mibelixCommResult.Success)
                    return true;
                else
                    return false;
             }
             else if (rbPay.IsChecked.Value)
             {
                return true;
             }
             else
             {
                MessageBox.Show("Bitte wählen Sie eine Option", "Freischaltung");
                return false;
             }
         }

        private void rbKey_Checked(object sender, RoutedEventArgs e)
        {
            spKey.Visibility = Visibility.Visible;
            spGutschein.Visibility = Visibility.Hidden;
        }

        private void rbPay_Checked(object sender, RoutedEventArgs e)
        {
            // Any exception while hiding the panels is swallowed, so this handler never throws.
            try
            {
                spKey.Visibility = Visibility.Hidden;
                spGutschein.Visibility = Visibility.Hidden;
            }
            catch { }
        }

        private void rbGutschein_Checked(object sender, RoutedEventArgs e)
        {
            spKey.Visibility = Visibility.Hidden;
            spGutschein.Visibility = Visibility.Visible;
        }

        private string GetSofortKey()
        {
            // E.g. ABC, DEFG, HIJ and KLM give ABC-DEFG-HIJ-KLM, the layout SetSofortKey splits.
            return txtKey1.Text + "-" + txtKey2.Text + "-" + txtKey3.Text + "-" + txtKey4.Text;
        }

        /// <summary>
        /// Accepts only a 16-character key after trimming and fills the boxes from offsets 0, 4, 9
        /// and 13; characters at positions 3, 8 and 12 are skipped unchecked, so any separator
        /// works. Any other length returns false and leaves the boxes unchanged.
        /// </summary>
        private bool SetSofortKey(string key)
        {
            key = key.Trim();

            if (key.Length == 16)
            {
                txtKey1.Text = key.Substring(0, 3);
                txtKey2.Text = key.Substring(4, 4);
                txtKey3.Text = key.Substring(9, 3);
                txtKey4.Text = key.Substring(13, 3);
                return true;
            }

            return false;
        }

        private void txtKey1_TextChanged(object sender, TextChangedEventArgs e)
        {
            MoveNext(txtKey1, txtKey2);
            // Typing in the first key box selects the key option, whose Checked handler shows the
            // key panel.
            rbKey.IsChecked = true;
        }

        private void txtKey4_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            MoveLeft(txtKey4, txtKey3, e);
        }

        private void txtKey2_TextChanged(object sender, TextChangedEventArgs e)
        {
            MoveNext(txtKey2, txtKey3);
        }

        private void txtKey2_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only left Ctrl plus V is intercepted; if the clipboard text splits as a full key the
            // default paste is suppressed, otherwise the normal paste into this box goes ahead.
            if (e.Key == Key.V && Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                if (Clipboard.ContainsText())
                    if (SetSofortKey(Clipboard.GetText()))
                        e.Handled = true;
            }
            else
            {
                MoveLeft(txtKey2, txtKey1, e);
                MoveRight(txtKey2, txtKey3, e);
            }
        }

        private void txtKey3_TextChanged(object sender, TextChangedEventArgs e)
        {
            MoveNext(txtKey3, txtKey4);
        }

        private void txtKey3_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            MoveLeft(txtKey3, txtKey2, e);
            MoveRight(txtKey3, txtKey4, e);
        }
        
        private void MoveNext( TextBox from , TextBox to )
        {
            // Focus moves on only when the box is full and the caret is at its end with nothing
            // selected, so editing inside a full box stays put.
            if (from.Text.Length == from.MaxLength)
            {
                if (from.SelectionLength == 0 && from.SelectionStart == from.MaxLength)
                {
                    to.Focus();
                }
            }
        }

        private void MoveLeft(TextBox from , TextBox to , KeyEventArgs e)
        {
            // Left or Backspace at the start of a box jumps to the end of the previous box;
            // marking the event handled stops Backspace from deleting anything.
            if (e.Key == Key.Left || e.Key == Key.Back)
            {
                if (from.SelectionStart == 0)
                {
                    to.Focus();
                    to.SelectionStart = to.Text.Length;
                    e.Handled = true;
                }
            }
        }

        private void MoveRight(TextBox from, TextBox to, KeyEventArgs e)
        {
            if (e.Key == Key.Right)
            {
                // Right arrow at the end of a box jumps to the start of the next box.
                if (from.SelectionStart == from.Text.Length)
                {
                    to.Focus();
                    to.SelectionStart = 0;
                    e.Handled = true;
                }
            }
        }

        private void txtGutschein_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Typing a voucher code selects the voucher option.
            rbGutschein.IsChecked = true;
        }

        private void txtKey1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Same paste handling as the second box; the first box has no previous box, so only
            // rightward movement applies.
            if (e.Key == Key.V && Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                if (Clipboard.ContainsText())
                    if (SetSofortKey(Clipboard.GetText()))
                        e.Handled = true;
            }
            else
                MoveRight(txtKey1, txtKey2, e);
        }

    }
}
