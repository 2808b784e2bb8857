/*
 * Shows a lock screen sized to the owner window after a period of inactivity, bound to the one
 * user passed in. Result becomes true once that user passes the password check, or simply confirms
 * when no password is set. The constructor fixes the user in a disabled combo box and hides the
 * password field for users without a password. Cancelling a window that is not topmost opens a
 * topmost copy and pumps the dispatcher so the copy appears before this window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Login
{
    /// <summary>
    /// Öffnet sich, wenn das Programm für längere Zeit nicht genutzt wurde.
    /// Dann muss sich der Nutzer erneut authentifizieren
    /// </summary>
    public partial class UserNewLogin : Window
    {
        /// <summary>
        /// The caller reads this after ShowDialog returns; it stays false unless Ok succeeds.
        /// </summary>
        public bool Result = false;


        #region Form - Events
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="usr"></param>
        public UserNewLogin(UserData usr)
        {
            InitializeComponent();

            BitmapImage bmi = new System.Windows.Media.Imaging.BitmapImage(new Uri(BralaLia.GetSetting(BralaLia.mibelixSettings.Wallpaper)));

            imgBack.Viewbox = new System.Windows.Rect(0, 0, bmi.Width, bmi.Height);
            imgBack.Viewport = new System.Windows.Rect(0, 0, bmi.Width, bmi.Height);
            imgBack.ImageSource = bmi;

            // The window takes the owner's current size so that it covers the owner completely.
            Owner = Global.Owner;
            Height = Global.Owner.ActualHeight;
            Width = Global.Owner.ActualWidth;

            lblHeader.Content = BralaLia.GetSetting(BralaLia.mibelixSettings.Suchw) + " nach Inaktivität abgemeldet";

            User = usr;
            cboUser.Items.Add(User.UserName);
            cboUser.Text = User.UserName;
            cboUser.IsEnabled = false;

            // Without a password the field is hidden, and Ok takes that hidden state as the signal
            // to skip the check.
            if (User.HasPassword == false)
            {
                txtPwd.Visibility = Visibility.Hidden;
                lblPwd.Visibility = Visibility.Hidden;
                lblTitel.Text = "Sie haben längere Zeit MIBELIX-BanCo nicht genutzt und eingestellt, dass dann das Programm gesperrt wird." + System.Environment.NewLine + "Dieser Benutzer hat kein Passwort." + System.Environment.NewLine + "Bitte klicken Sie auf 'Ok', um mit MIBELIX-BanCo weiter zu arbeiten."; ;
            }


        }
        /// <summary>
        /// aktueller Nutzer
        /// </summary>
        private UserData User { get; set; }

        /// <summary>
        /// OK gedrückt
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            Ok();
        }
        /// <summary>
        /// Cancel gedrückt
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            Result = false;

            // Cancel does not unlock. A window that is not topmost replaces itself with a topmost
            // copy for the same user, so the lock screen stays in front; a topmost copy simply
            // closes with Result false.
            if (Topmost == false)
            {
                UserNewLogin frmLog = new UserNewLogin(User);
                frmLog.Topmost = true;
                frmLog.Show();
                //Wichitg!!!! sleep sonst wird die Form nicht angezeigt
                for (int i = 0; i < 5; i++)
                {
                    System.Threading.Thread.Sleep(50);
                    DoEvents();
                }
            }

            this.Close();
        }
        /// <summary>
        /// Ok wurde gedrückt
        /// </summary>
        private void Ok()
        {
            UserData usr = User;

            // The check runs only while the field is visible; an empty entry or a wrong password
            // keeps the window open with Result still false.
            if(txtPwd.Visibility == Visibility.Visible)
            {
                if(txtPwd.Password.Length == 0)
                {
                    MessageBox.Show("Bitte geben Sie das Passwort ein","Passwort");
                    txtPwd.Focus();
                    return;
                }
                // usr is a local variable because CheckPassword takes its argument by ref, which a
                // property cannot be passed as.
                if(Mibelix.Banco.Login.Procs.CheckPassword(ref usr, txtPwd.Password) == false)
                {
                    MessageBox.Show("Das eingegebene Passwort ist falsch","Passwort");
                    txtPwd.Password = "";
                    txtPwd.Focus();
                    return;
                }

            }

            Result = true;
            this.Close();
        }
        #endregion		//Form - Events

        #region AKLibHelper
        private static Action EmptyDelegate = delegate () { };
        /// <summary>
        /// Synchronously invoking empty delegates at Background and then Render priority makes the
        /// dispatcher first run queued work of higher priority, such as layout and rendering; any
        /// exception is ignored.
        /// </summary>
        private void DoEvents()
        {
            try
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                new System.Threading.ThreadStart(delegate { }));
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, EmptyDelegate);
            }
            catch
            {

            }

        }
        #endregion
    }
}
