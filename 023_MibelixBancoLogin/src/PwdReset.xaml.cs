/*
 * Runs a WPF dialog that restores access to a password-protected database; the caller sets User,
 * and optionally NotRegistered, before showing it. The user first asks for a code, which
 * MibelixComm sends in SendPWD mode together with the user name and database id. The code typed
 * into txtCode is then compared with a checksum computed locally from today's date, a fixed
 * phrase, the user name, the database mail and the id. Only on a match are two new password
 * entries read and handed to Procs.ChangePassword. A user who knows the current password can
 * instead open EditWindow.
 */
using Mibelix.Banco.Comm;
using Mibelix.Banco.Option;
using System;
using System.Windows;

namespace Mibelix.Banco.Login
{
    /// <summary>
    /// Interaktionslogik für PwdReset.xaml
    /// </summary>
    public partial class PwdReset : Window
    {
        public PwdReset()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Must be set before the window loads, since Window_Loaded and every handler dereference
        /// it; Cancel sets it back to null.
        /// </summary>
        public UserData User { get; set; }
        /// <summary>
        /// When true, Window_Loaded hides both the request and reset groups and shows
        /// tbNotRegistered instead.
        /// </summary>
        public bool NotRegistered { get; set; }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            User = null;
            Close();
        }

        private void lnkSetOption_Click(object sender, RoutedEventArgs e)
        {
            // The file check comes first so that no password is asked for when the database path
            // points nowhere.
            if (System.IO.File.Exists(User.DbPath))
            {
                string Pwd = BralaLia.InputBox("Bitte geben Sie das Passwort ein:", "Passwort",true);
                // CheckPassword takes its user argument by ref, and a property cannot be passed by
                // ref, so a local variable is used.
                UserData lUser = User;
                if (Procs.CheckPassword(ref lUser, Pwd))
                {
                    EditWindow fm = new EditWindow();
                    fm.Pwd = Pwd;
                    fm.ShowOnly = false;
                    fm.User = User;                   
                    fm.ShowDialog();
                    // The reset dialog closes once EditWindow returns, whatever was done there.
                    Close();
                }
                else
                   MessageBox.Show("Passwort falsch, bitte versuchen Sie es erneut!");
            }
            else 
                MessageBox.Show("Datenbank nicht gefunden.");
        }

        private bool CommSendPWD(string Benutzer, string ID)
        {
            try
            {
                MibelixComm lCM = new MibelixComm();
                // Error code 999 on the newly created connection ends the request at once with
                // false.
                if ((int)lCM.Error.Code == 999) { return false; }
                lCM.Modus = mibelixCommModus.SendPWD;
                // The mail goes to lCM.User.EMail while CheckKey hashes User.DbMail, so the
                // request is refused unless both addresses are equal.
                if (lCM.User.EMail != User.DbMail)
                {
                    MessageBox.Show("Diese Version ist freigeschaltet auf die E-Mail-Adresse " + lCM.User.EMail 
                        + "\nDiese Datenbank wurde aber zuletzt geöffnet mit der Freischalt-E-Mail-Adresse " + User.DbMail 
                        + "\nEine Code-Anforderung ist deshalb nicht möglich. Bitte wenden Sie sich an den Support oder ändern Sie Ihre Freischalt-Daten.");
                    return false;
                }
                lCM.User.PwdId = ID;
                lCM.User.PwdBenutzer = Benutzer;
                lCM.Send();
                if (lCM.Result == mibelixCommResult.RetOK)
                {
                    MessageBox.Show("Sie erhalten eine E-Mail mit dem angeforderten Code an die Adresse\n"
                        + lCM.User.EMail,"Passwort zurücksetzen");
                }
                lCM = null;
                // True means the request was sent; only a RetOK result brings the confirmation
                // message.
                return true;
            }
            catch (Exception lEx)
            {

                MessageBox.Show(lEx.Message);
                return false;
            }
        }

        private void cmdCode_Click(object sender, RoutedEventArgs e)
        {
            CommSendPWD(User.UserName, User.DbId.ToString());
        }

        private void cmdReset_Click(object sender, RoutedEventArgs e)
        {
            string ID = User.DbId.ToString();
            // A code matches only on the day it was derived, because CheckKey includes today's
            // date.
            if (CheckKey(this.txtCode.Text, User.UserName, User.DbMail, ID))
            {
                string Pwd1 = BralaLia.InputBox("Bitte geben Sie das neue Passwort ein:", "Neues Passwort",true);
                string Pwd2 = BralaLia.InputBox("Bitte geben Sie das neue Passwort zur Kontrolle nochmal ein:", "Neues Passwort",true);
                if (Pwd1 == Pwd2)
                {
                    // Lengths below 3 are rejected, so "ab" shows the too-short message and the
                    // dialog stays open.
                    if (Pwd1.Length < 3)
                        MessageBox.Show("Das Passwort ist zu kurz");
                    else
                        if (Procs.ChangePassword(User.DbPath, Pwd1, true))
                    {
                        MessageBox.Show("Das Passwort wurde erfolgreich geändert. Bitte verwenden Sie jetzt das neue Passwort.");
                        Close();
                    }

                }
                else
                    MessageBox.Show("Die eingegebenen Passwörter waren nicht identisch");
            }
            else
                MessageBox.Show("Der Code ist nicht korrekt.");
        }

        private bool CheckKey(string Key, string Benutzer, string EMail, string ID)
        {
            string Today = Mibelix.Banco.Procs.MibelixProcs.TodayHbci();
            // The order is date, fixed phrase, user name, mail, id; changing any part or the order
            // changes the expected code.
            string S = Today + "PWD RESET BANCO" + Benutzer + EMail + ID;
            if (Key == this.GetCheckSum(S))
                return true;
            else
                return false;
        }

        private string GetCheckSum(string Key)
        {
            int I = 0;
            int J = 0;
            for (int i = 0; i < Key.Length; ++i)
            {
                char c = Key[i];
                byte b = (byte)c;
                I = I + (b * (byte)("ZSQKBDXUAPUHBCEWTHLFAYMVQITWLPDAPLMCETJFGDSREADGTDOPMXQJUZXSTJHBJGFZFHJVPHFXEQTHBBJHGHLKHBHNJTZHJGDFDKLHJKLHFECVHKJGKÖPJNBHFFBFDYASQWEDGHUJMMK")[i] * (i + 1) * 17);
                J = J + (b * (byte)("ZSQKBDXUAPUHBCEWTHLFAYMVQITWLPDAPLMCETJFGDSREADGTDOPMXQJUZXSTJHBJGFZFHJVPHFXEQTHBBJHGHLKHBHNJTZHJGDFDKLHJKLHFECVHKJGKÖPJNBHFFBFDYASQWEDGHUJMMK")[i + 1] * (i + 1) * 31);
            }
            // Each sum becomes upper-case hex and its last six digits are kept, giving a
            // 12-character code; for example I = 0x1A2B3C4D yields "2B3C4D".
            var SI = I.ToString("X");
            var SJ = J.ToString("X");
            string Result = SI.Substring(SI.Length - 6) + SJ.Substring(SJ.Length - 6);
            return Result;
        }

        private void cmdOpen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the database folder in the shell; any failure is ignored.
                System.Diagnostics.Process.Start(System.IO.Path.GetDirectoryName(User.DbPath));
            }
            catch (Exception)
            {
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            tbDb.Text = User.DbPath;
            if (NotRegistered)
            {
                grpAnfordern.Visibility = Visibility.Collapsed;
                grpReset.Visibility = Visibility.Collapsed;
                tbNotRegistered.Visibility = Visibility.Visible;
            }
        }
    }
}
