/*
 * Asks the user for a PIN or password in a modal window linked to a bank entry and returns the
 * typed value through the public Result and PIN fields once the window has closed. The constructor
 * sets the title, medium, wallpaper and background. Window_Loaded shows the bank name and account
 * list, warns about Caps Lock and puts focus in the PIN box. The OK button, the Enter key and the
 * on-screen pin pad all feed the same password box, and only OK() sets Result to true.
 */
using System;
using System.Windows;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Option;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Mibelix.Banco.Send
{
    /// <summary>
    /// Interaction logic for frmPIN.xaml
    /// </summary>
    public partial class frmPIN : Window
    {
        public frmPIN(int bankId, String titel, String medium)
        {
            InitializeComponent();
            Owner = Global.Owner;
            mBankID = bankId;
            // A null or empty title leaves mTitel null, so Window_Loaded keeps the title text
            // defined in the XAML.
            if (!String.IsNullOrEmpty(titel)) mTitel = titel;
            mMedium = medium;
            BitmapImage bi3 = new BitmapImage();
            bi3.BeginInit();
            // The setting must hold an absolute URI string, because the Uri(string) constructor
            // throws on a relative path.
            bi3.UriSource = new Uri(BralaLia.GetSetting(BralaLia.mibelixSettings.stWallpaperSend));
            bi3.EndInit();
            imgBack.Source = bi3;
            imgBack.Stretch = Stretch.Fill;

            this.Background = BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.colHellBlau);
        }
        /// <summary>
        /// Callers read Result and PIN after the window has closed; Result stays false on Cancel or
        /// when the window is closed any other way.
        /// </summary>
        public bool Result = false;
        public String PIN = "";
        private int mBankID;
        private String mTitel;
        private String mMedium;

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            Result = false;
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            CheckCapsLock();
            if (!String.IsNullOrEmpty(mTitel)) tbTitel.Text = mTitel;
            tbMedium.Text = mMedium;
            tbKonto.Text = "";
            // A bank id of 0 means no bank is given: the account field stays cleared and the
            // institution field keeps its XAML content.
            if (mBankID != 0)
            {
                clsBank bank = Global.BankSend.ItemByid(mBankID);
                if (bank != null)
                {
                    tbInstitut.Text = bank.BankName;
                    tbKonto.Text = bank.KontoListe;
                }
            }
            txtPIN.SetFocus();
        }

        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            OK();
        }

        private void OK()
        {
            // An empty password keeps the window open and sends focus back to the box, so Result
            // can never be true with an empty PIN.
            if (txtPIN.Password.Length < 1) {
                MessageBox.Show("Bitte geben Sie eine gültige PIN bzw. ein gültiges Passwort ein.", "PIN-Eingabe", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                txtPIN.SetFocus();
            } 
            else {
                this.Result = true;
                this.PIN = txtPIN.Password;
                Close();
            }
        }

        private void CheckCapsLock()
        {
            // The warning only runs when this flag is set, and the same flag is passed to MsgBox
            // along with the message.
            if (BralaLia.GetFlag(BralaLia.mibelixFlags.mibelixNoCapsLock))
            {
                if (System.Windows.Input.Keyboard.IsKeyToggled(System.Windows.Input.Key.Capital))
                {
                    String s = "Die Feststelltaste ist aktiviert." + Environment.NewLine + Environment.NewLine + "Sie sollten die Feststelltaste deaktivieren, bevor Sie die PIN / das Passwort eingeben.";
                    BralaLia.MsgBox(s, "Feststelltaste ist aktiviert", MessageBoxButton.OK, MessageBoxImage.Exclamation, BralaLia.mibelixFlags.mibelixNoCapsLock);
                }
            }
        }

        private void pinpad_Click(object sender, WpfControls.MibelixPinPad.mibelixKeyPressEventArgs e)
        {
            // Each pin pad key is appended to the end of the password, and the caret is moved
            // after it so further typing continues there.
            this.txtPIN.Password += e.Key;
            txtPIN.SelectionStart = this.txtPIN.Password.Length;
            txtPIN.SetFocus();
        }

        /// <summary>
        /// Prüfung der PIN - Fenster aufrufen
        /// </summary>
        public void ShowDlg()
        {
            // BeginInvoke only queues the dialog, so ShowDlg returns at once, before the user has
            // answered. Result and PIN are valid only after the window has closed.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Owner = Global.Owner;
                this.ShowDialog();
            }));
        }

        private void txtPIN_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return) {
                // Marking the event handled keeps Enter from reaching other handlers after OK()
                // may already have closed the window.
                e.Handled = true;
                OK();
            }
        }
    }
}
