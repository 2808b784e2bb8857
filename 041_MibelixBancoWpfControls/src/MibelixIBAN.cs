/*
 * Provides a WPF input control for an IBAN that is split into a four-character prefix box
 * (txtIBAN) and either a BLZ box plus an account box for numbers starting with "DE", or a single
 * box (txtIbanAusland) for other countries. The Text property joins the boxes into one uppercase
 * string, and its setter goes through SetIBAN to clean the input and spread it back over the
 * boxes. TextChanged handlers switch between the two layouts, move focus forward and call
 * CheckIBAN, which validates through SepaCheck and colours the boxes. When the BLZ, account or
 * prefix box loses focus, MakeIBAN asks SepaCheck to compute the IBAN from BLZ and account. The
 * result is written back through Text, and IBANSelected is raised with the BIC. The mbNoCheck flag
 * is set while SetIBAN writes, so the handlers that fire during those writes skip validation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Mibelix.Banco;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Sepa;
using System.Text.RegularExpressions;

namespace Mibelix.Banco.WpfControls
{
    /// <summary>
    /// Interaction logic for MibelixIBAN.xaml
    /// </summary>
    public partial class MibelixIBAN : UserControl
    {		
		#region Properties

        /// <summary>
        /// Reads and writes the DataSource of the BLZ box directly, so the control keeps no copy of
        /// the connection itself.
        /// </summary>
        public Db.Connection DataSourceBLZ
        {
            get
            {
                return txtBLZ.DataSource;
            }
            set
            {
                txtBLZ.DataSource = value;
            }
        }

        /// <summary>
        /// The getter reads only the prefix box, while the setter writes the same value to the
        /// prefix, BLZ and account boxes; the foreign box is not touched.
        /// </summary>
        public bool Lastschrift
        {
            get
            {
                return txtIBAN.Lastschrift;
            }
            set
            {
                txtIBAN.Lastschrift = value;
                txtBLZ.Lastschrift = value;
                txtKonto.Lastschrift = value;
            }
        }

        //************************************************************************
        public bool NurAusland
        {
            get 
            {
                return mNurAusland;
            }
            // The order matters: turning NurAusland off first forces domestic mode while
            // mNurAusland is still true, and turning it on forces foreign mode. For example, true
            // to false runs IsInland = true and then stores false, so the second test is skipped.
            // The hint text is refreshed last, once the new value is stored.
            set
            {
                if (mNurAusland && !value)
                    IsInland = true;
                mNurAusland = value;
                if (mIsInland && mNurAusland)
                    IsInland = false;
                SetHinweisText();
            }
        }
        #endregion
		
        #region Events
        /// <summary>
        /// Shared handler shape for BLZSelected and IBANSelected; for IBANSelected the Entry
        /// carries only the BIC found by MakeIBAN.
        /// </summary>
        public delegate void EntrySelectedEventHandler(object sender, Entry e);
        //Der Event, wenn ein Eintrag in der Autocomplete Liste ausgewählt wird!
        public event EntrySelectedEventHandler BLZSelected;

        /// <summary>
        /// Raised when Return is pressed in the account box.
        /// </summary>
        public delegate void MoveNextEventHandler();
        public event MoveNextEventHandler MoveNext;

        public event EntrySelectedEventHandler IBANSelected;
        #endregion

        #region Members
        /// <summary>
        /// Starts true, and the IsInland setter acts only on a change, so the first switch that
        /// does any work is the one to foreign mode.
        /// </summary>
        private bool mIsInland = true;
        private bool mNurAusland = false;
        /// <summary>
        /// Set by SetIBAN for the length of its writes, so the TextChanged handlers fired by those
        /// writes return from CheckIBAN early.
        /// </summary>
        private bool mbNoCheck = false;
        private Entry mBLZSel = new Entry();
        #endregion

        #region Constructor
        /// <summary>
        /// InitializeComponent must run first, because the event hookup and SetHinweisText both use
        /// the named child boxes.
        /// </summary>
        public MibelixIBAN()
        {
            InitializeComponent();
            txtBLZ.EntrySelected += new MibelixText.EntrySelectedEventHandler(txtBLZ_EntrySelected);
            SetHinweisText();
        }
        #endregion

        #region cntl_Paste

        /// <summary>
        /// Routes clipboard text through the Text setter, so it is cleaned and split like any other
        /// value; invalid text here gives no message box.
        /// </summary>
        private void Paste(object sender, ExecutedRoutedEventArgs e)
        {
            if (Clipboard.ContainsText())
                Text = Clipboard.GetText();
        }

        /// <summary>
        /// Re-raises the BLZ box's autocomplete selection with this control as sender; FocusHandled
        /// is left unchanged.
        /// </summary>
        void txtBLZ_EntrySelected(object sender, Entry e, ref bool FocusHandled)
        {
            if (BLZSelected != null)
                BLZSelected(this, e);
        }

        #endregion
		
        #region Set/Get Text

        public void SetFocus()
        {
            txtIBAN.SetFocus();
        }

        /// <summary>
        /// Example in domestic mode: "de12" + "12345678" + "0123456789" gives
        /// "DE12123456780123456789". In foreign mode only the prefix and the foreign box are
        /// joined.
        /// </summary>
        public string Text
        {
            get
            {
                if (IsInland)
                {
                    return (txtIBAN.Text + txtBLZ.Text + txtKonto.Text).ToUpper();
                }
                else
                {
                    return (txtIBAN.Text + txtIbanAusland.Text).ToUpper();
                }
            }
            set
            {
                SetIBAN(value);
            }
        }

        private bool IsInland
        {
            get
            {
                return mIsInland;
            }
            // Does work only when the value really changes. The foreign box is Hidden and keeps
            // its layout slot, while the BLZ and account boxes are Collapsed and give their space
            // up.
            set
            {
                if (value != mIsInland)
                {
                    mIsInland = value;
                    if (value)
                    {
                        txtBLZ.Visibility = Visibility.Visible;
                        txtKonto.Visibility = Visibility.Visible;
                        txtIbanAusland.Visibility = Visibility.Hidden;
                        // Splits foreign text back into BLZ and account only when it has more than
                        // 8 characters. For example, "123456780123456789" becomes BLZ "12345678"
                        // and account "0123456789"; shorter text leaves both boxes unchanged.
                        if (txtIbanAusland.Text.Length > 8)
                        {
                            txtKonto.Text = txtIbanAusland.Text.Substring(8);
                            txtBLZ.Text = txtIbanAusland.Text.Substring(0, 8);
                        }
                        // Autocomplete for bank codes is switched on again each time domestic mode
                        // is entered.
                        txtBLZ.AutoComplete = eAutoCompleteModus.BLZ;
                    }
                    else
                    {
                        txtIbanAusland.Visibility = Visibility.Visible;
                        txtBLZ.Visibility = Visibility.Collapsed;
                        txtKonto.Visibility = Visibility.Collapsed;
                        // Joins BLZ and account into the single box, so nothing typed is lost by
                        // the switch.
                        txtIbanAusland.Text = txtBLZ.Text + txtKonto.Text;
                        // Fills the width left beside the prefix box, clamped to 50..400. For
                        // example, width 300 and prefix 60 give 230, while 500 - 60 - 10 = 430 is
                        // cut to 400.
                        double w = this.ActualWidth - txtIBAN.Width - 10;
                        if (w < 50)
                            w = 50;
                        else if (w > 400)
                            w = 400;
                        txtIbanAusland.Width = w;
                        if (mNurAusland)
                            txtIbanAusland.Titel = " oder nur Kontonummer";
                        else
                            txtIbanAusland.Titel = "Bankleitzahl/Kontonummer";
                    }
                }
            }
        }

        /// <summary>
        /// Empty or whitespace input clears all four boxes. Other text has separators removed and,
        /// if SepaCheck.IsIBAN accepts it, is split by country. Text that is not accepted is placed
        /// in the foreign box only when NurAusland is set; otherwise the boxes keep their old
        /// contents.
        /// </summary>
        private void SetIBAN(string iban)
        {
            // Writing the boxes below fires their TextChanged handlers, and this flag keeps those
            // handlers from validating half-filled fields.
            mbNoCheck = true;
            if (string.IsNullOrWhiteSpace(iban))
            {
                txtIBAN.Text = "";
                txtBLZ.Text = "";
                txtKonto.Text = "";
                txtIbanAusland.Text = "";
            }
            else
            {
                iban = CheckIbanChars(iban);
                if (SepaCheck.IsIBAN(iban, false))
                {
                    // The first four characters (country and check digits) always go to the prefix
                    // box.
                    txtIBAN.Text = iban.Substring(0, 4);
                    if (iban.StartsWith("DE"))
                    {
                        IsInland = true;
                        // Length above 11 keeps Substring(4, 8) in range, and above 12 leaves at
                        // least one account character. For example, a 22-character DE number gives
                        // BLZ from characters 4..11 and a 10-character account.
                        if (iban.Length > 11)
                            txtBLZ.Text = iban.Substring(4, 8);
                        else
                            txtBLZ.Text = "";
                        if (iban.Length > 12)
                            txtKonto.Text = iban.Substring(12);
                        else
                            txtKonto.Text = "";
                    }
                    else
                    {
                        IsInland = false;
                        txtIbanAusland.Text = iban.Substring(4);
                    }
                }
                else if (mNurAusland)
                {
                    txtIbanAusland.Text = iban;
                }
            }
            mbNoCheck = false;
        }

        /// <summary>
        /// Keeps only ASCII letters and digits, for example "DE12 1234-5678" becomes
        /// "DE1212345678".
        /// </summary>
        private string CheckIbanChars(string text)
        {
            return Regex.Replace(text, "[^0-9a-zA-Z]", string.Empty);
        }

        #endregion

        #region entry grd
        /// <summary>
        /// From two characters on, the prefix decides the mode ("DE" means domestic). At exactly
        /// four characters the number is validated, and focus jumps to the next box only if the
        /// caret sits at the end with no selection, that is, while typing straight through. Below
        /// two characters the mode falls back to domestic unless NurAusland is set.
        /// </summary>
        private void txtIBAN_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtIBAN.Text.Length > 1)
            {
                if (txtIBAN.Text.StartsWith("DE"))
                    IsInland = true;
                else
                    IsInland = false;
                if (txtIBAN.Text.Length == 4)
                {
                    CheckIBAN();
                    if (txtIBAN.SelectionLength == 0 && txtIBAN.SelectionStart == 4)
                    {
                        if (IsInland)
                            txtBLZ.SetFocus();
                        else
                            txtIbanAusland.SetFocus();
                    }
                }
            }
            else
            {
                IsInland = !NurAusland;
            }
        }

        /// <summary>
        /// After the eighth BLZ character, with the caret at the end, focus moves on to the account
        /// box; every change is validated, in either mode.
        /// </summary>
        private void txtBLZ_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (IsInland)
            {
                if (txtBLZ.Text.Length == 8)
                {
                    if (txtBLZ.SelectionLength == 0 && txtBLZ.SelectionStart == 8)
                    {
                        txtKonto.SetFocus();
                    }
                }
            }
            CheckIBAN();
        }

        private void txtKonto_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Unlike the other handlers, this one clears mbNoCheck before checking, so this call
            // and any later CheckIBAN calls run their checks.
            mbNoCheck = false;
            CheckIBAN();
        }
        #endregion
        #region checkIBAN
        /// <summary>
        /// Hides the error line first, so it stays hidden while checks are suppressed or fields are
        /// incomplete. Nothing is coloured until the minimum lengths are met: prefix 4, BLZ 8 and
        /// account 9 for domestic numbers, or prefix 4 and foreign box 11 otherwise. For example, a
        /// 9-digit account "012345678" is the first length that triggers the check.
        /// </summary>
        private void CheckIBAN()
        {
            string iban = Text;
            string errText = "";
            tbError.Visibility = Visibility.Hidden;
            if (mbNoCheck)
                return;
            if (IsInland)
            {
                if (txtIBAN.Text.Length < 4 || txtBLZ.Text.Length < 8 || txtKonto.Text.Length < 9)
                    return;
                else if (SepaCheck.CheckIBANBIC(iban, ref errText))
                    ShowOk();
                else
                {
                    ShowError();
                }
            }
            else
            {
                if (txtIBAN.Text.Length < 4 || txtIbanAusland.Text.Length < 11)
                    return;
                else if (SepaCheck.CheckIBANBIC(iban, ref errText))
                    ShowOk();
                else
                {
                    ShowError();
                }
            }
        }

        /// <summary>
        /// Marks all four boxes red and shows the error line; CheckIBAN hides that line again at
        /// the start of its next run.
        /// </summary>
        private void ShowError()
        {
            txtIBAN.Foreground = Brushes.Red;
            txtBLZ.Foreground = Brushes.Red;
            txtKonto.Foreground = Brushes.Red;
            txtIbanAusland.Foreground = Brushes.Red;
            tbError.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Only resets the colours, because CheckIBAN has already hidden the error line before
        /// calling this.
        /// </summary>
        private void ShowOk()
        {
            txtIBAN.Foreground = Brushes.Black;
            txtBLZ.Foreground = Brushes.Black;
            txtKonto.Foreground = Brushes.Black;
            txtIbanAusland.Foreground = Brushes.Black;
        }
        #endregion

        #region grd focus
        private void txtKonto_LostFocus(object sender, RoutedEventArgs e)
        {
            MakeIBAN();
        }

        /// <summary>
        /// Runs only in domestic mode when the BLZ has 8 characters, the prefix is not a full 4
        /// characters and the account has more than 2. If SepaCheck returns an IBAN, it is written
        /// through Text, which also fills the prefix box, and IBANSelected is raised with an Entry
        /// holding only the BIC. An empty result marks the fields as errors.
        /// </summary>
        private void MakeIBAN()
        {
            if (IsInland)
            {
                if (txtBLZ.Text.Length == 8 && txtIBAN.Text.Length != 4)
                {
                    if (txtKonto.Text.Length > 2)
                    {
                        string iban = "";
                        string bic = "";
                        SepaCheck.GetIBANandBICFromKonto(txtBLZ.Text, txtKonto.Text, ref iban, ref bic);
                        if (!string.IsNullOrEmpty(iban))
                        {
                            Text = iban;
                            Entry entry = new Entry();
                            entry.BIC = bic;
                            if (IBANSelected != null)
                                IBANSelected(this, entry);
                        }
                        else
                        {
                            ShowError();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Left or Backspace at the start of the account box moves the caret to the end of the BLZ
        /// box, and Handled stops the key there. Return raises MoveNext without marking the key
        /// handled.
        /// </summary>
        private void txtKonto_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Left || e.Key == Key.Back)
            {
                if (txtKonto.SelectionStart == 0)
                {
                    txtBLZ.SetFocus();
                    txtBLZ.SelectionStart = txtBLZ.Text.Length;
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Return)
            {
                if (MoveNext != null)
                    MoveNext();
            }
        }

        /// <summary>
        /// Arrow and Backspace keys at the edges of the BLZ box move the caret into the
        /// neighbouring box. Return moves on to the account box only in domestic mode.
        /// </summary>
        private void txtBLZ_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Left)
            {
                if (txtBLZ.SelectionStart == 0)
                {
                    txtIBAN.SetFocus();
                    txtIBAN.SelectionStart = txtIBAN.Text.Length;
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Right)
            {
                if (txtBLZ.SelectionStart == txtBLZ.Text.Length)
                {
                    txtKonto.SetFocus();
                    txtKonto.SelectionStart = 0;
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Back)
            {
                if (txtBLZ.SelectionStart == 0)
                {
                    txtIBAN.SetFocus();
                    txtIBAN.SelectionStart = txtIBAN.Text.Length;
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Return)
            {
                if (mIsInland)
                {
                    txtKonto.SetFocus();
                }
            }
        }

        /// <summary>
        /// Right at the end of the prefix jumps into the BLZ box. Ctrl+V (left Ctrl only) is taken
        /// over: the clipboard must pass CheckIbanClipboard before it goes through Text. The key is
        /// marked handled even when the text is rejected, so raw text is never pasted into the box.
        /// </summary>
        private void txtIBAN_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Right)
            {
                if (txtIBAN.SelectionStart == txtIBAN.Text.Length)
                {
                    txtBLZ.SetFocus();
                    txtBLZ.SelectionStart = 0;
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.V && Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                if (Clipboard.ContainsText())
                {
                    string iban = Clipboard.GetText();
                    if (CheckIbanClipboard(iban))
                    {
                        Text = iban;
                    }
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Uppercases the BLZ before trying to compute the IBAN from it.
        /// </summary>
        private void txtBLZ_LostFocus(object sender, RoutedEventArgs e)
        {
            txtBLZ.Text = txtBLZ.Text.ToUpper();
            MakeIBAN();
        }

        /// <summary>
        /// Uppercases the prefix and then tries MakeIBAN; any exception from either step is caught
        /// and dropped.
        /// </summary>
        private void txtIBAN_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                txtIBAN.Text = txtIBAN.Text.ToUpper();
                MakeIBAN();
            }
            catch { }
        }

        #endregion

        #region contextmenü

        /// <summary>
        /// Copies the joined, uppercase value from Text rather than a single box.
        /// </summary>
        private void mnuCopy_Click(object sender, RoutedEventArgs e)
        {
            MibelixProcs.SetClipboardText(Text);
        }

        /// <summary>
        /// Uses the same check as Ctrl+V, so an invalid clipboard gives a message and leaves the
        /// boxes unchanged.
        /// </summary>
        private void mnuPaste_Click(object sender, RoutedEventArgs e)
        {
            if (Clipboard.ContainsText())
            {
                string iban = Clipboard.GetText();
                if (CheckIbanClipboard(iban))
                {
                    Text = iban;
                }
            }
        }

        private void mnuBLZCopy_Click(object sender, RoutedEventArgs e)
        {
            MibelixProcs.SetClipboardText(txtBLZ.Text);
        }

        /// <summary>
        /// Pastes raw clipboard text into the BLZ box without cleaning; the box's TextChanged
        /// handler then validates it.
        /// </summary>
        private void mnuBLZPaste_Click(object sender, RoutedEventArgs e)
        {
            if (Clipboard.ContainsText())
                txtBLZ.Text = Clipboard.GetText();
        }

        private void mnuKtoCopy_Click(object sender, RoutedEventArgs e)
        {
            MibelixProcs.SetClipboardText(txtKonto.Text);
        }

        private void mnuKtoPaste_Click(object sender, RoutedEventArgs e)
        {
            if (Clipboard.ContainsText())
                txtKonto.Text = Clipboard.GetText();
        }


        /// <summary>
        /// Opens the prefix box's context menu on a right click; any exception, such as a missing
        /// menu, is swallowed.
        /// </summary>
        private void txtIBAN_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.RightButton == MouseButtonState.Pressed)
                {
                    txtIBAN.ContextMenu.IsOpen = true;
                }
            }            
            catch { }
        }
        private void txtIBAN_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #region Hinweis
        /// <summary>
        /// In NurAusland mode the hint explains the account-only entry. Otherwise the general hint
        /// is set only while the prefix is empty or "DE", and in any other case the existing text
        /// stays.
        /// </summary>
        private void SetHinweisText()
        {
            if (mNurAusland)
            {
                tbHinweis.Text = "Bitte geben Sie eine IBAN ein. Falls Sie nur eine Kontonummer haben, geben Sie diese bitte " +
                    "im zweiten Feld ein und lassen Sie das Feld 'IBAN' leer.";
            }
            else if (txtIBAN.Text == "" || txtIBAN.Text == "DE")
            {
                tbHinweis.Text = "Bitte geben Sie eine IBAN ein. Bei deutschen Konten können Sie auch nur Bankleitzahl und " +
                    "Kontonummer in den entsprechenden Feldern eingeben und die IBAN wird automatisch berechnet. " +
                    "Über das Kontextmenü (rechte Maustaste) können Sie die IBAN kopieren oder einfügen.";
            }
        }
        #endregion
		
        #region UserControl
        /// <summary>
        /// Below 25 times the font size in width, the grid height follows the control: 5 less above
        /// 30, 3 less above 10, and unchanged at 10 or less. Wider controls use automatic height
        /// (NaN).
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.NewSize.Width < txtBLZ.FontSize * 25)
            {
                if (e.NewSize.Height > 30)
                    grdMain.Height = e.NewSize.Height - 5;
                else if (e.NewSize.Height > 10)
                    grdMain.Height = e.NewSize.Height - 3;
            }
            else
            {
                grdMain.Height = Double.NaN;
            }
            // For the foreign box width, control 500 with prefix 60 gives 430, which is above 400
            // and becomes 380. A control of 800 gives 730, which becomes 550, and a control of 100
            // gives 30, which is raised to 50.
            double w = e.NewSize.Width - txtIBAN.Width - 10;
            if (w < 50)
                w = 50;
            else if (w > 600)
                w = 550;
            else if (w > 400)
                w -= 50;
            txtIbanAusland.Width = w;
        }

        /// <summary>
        /// Left or Backspace at the start of the foreign box returns the caret to the end of the
        /// prefix box.
        /// </summary>
        private void txtIbanAusland_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Left)
            {
                if (txtIbanAusland.SelectionStart == 0)
                {
                    txtIBAN.SetFocus();
                    txtIBAN.SelectionStart = txtIBAN.Text.Length;
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Back)
            {
                if (txtIbanAusland.SelectionStart == 0)
                {
                    txtIBAN.SetFocus();
                    txtIBAN.SelectionStart = txtIBAN.Text.Length;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Every edit of the foreign box is validated, unless mbNoCheck is set.
        /// </summary>
        private void txtIbanAusland_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckIBAN();
        }

        /// <summary>
        /// Removes only spaces, then accepts the text if SepaCheck.IsIBAN does. A rejected "DE"
        /// value whose length is not 22 gets a length message, and every other rejection gets a
        /// general message. For example, "DE12 1234" becomes "DE121234" (8 characters) and shows
        /// the length message.
        /// </summary>
        private bool CheckIbanClipboard(string iban)
        {
            iban = iban.Replace(" ", "");
            if (SepaCheck.IsIBAN(iban, false))
            {
                return true;
            }
            else
            {
                if (iban.StartsWith("DE"))
                {
                    if (iban.Length != 22)
                    {
                        MessageBox.Show("Die IBAN hat nicht die korrekte Länge!", "IBAN ungültig");
                        return false;
                    }
                }

                MessageBox.Show("In der Zwischenablage wurde keine gültige IBAN gefunden.", "IBAN ungültig");
                return false;
            }
        }
        #endregion
    }
}
