/*
 * Shows the stored PIN of an account or its bank and lets the user change the PIN of the security
 * medium. zeigePin fills the password box and the button from the Zugang data. cmdPin_Click
 * changes the PIN through the EBICS or HBCI routine and refreshes the view on success. Typing into
 * the empty PIN box first requires a database password, which CheckDbPwd checks.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;

#pragma warning disable CA1416
namespace Mibelix.Banco.Exe.Tabs
{
    /// <summary>
    /// Interaktionslogik für KontoEditPin.xaml
    /// </summary>
    public partial class KontoEditPin
    {
        public KontoEdit.clsZugangsDaten Zugang;

        public KontoEditPin(KontoEdit.clsZugangsDaten zugang)
        {
            InitializeComponent();
            Zugang = zugang;
        }

        public Grid GetGrid()
        {
            return grd;
        }

        public override bool OnLoad()
        {
            return true;
        }

        public override bool Plausi()
        {
            return true;
        }

        private void cmdPin_Click(object sender, RoutedEventArgs e)
        {
            // EBICS and all other modes use separate change routines, and the view is refreshed
            // only when the change reports success.
            if (Zugang.Modus == HbSecModus.Ebics)
            {
                if (clsEbics.ChangePIN(Zugang.BankID))
                    zeigePin();
            }
            else if (clsHbciAdmin.HbciChangePIN(Zugang.BankID, Zugang.Modus))
                zeigePin();
        }

        public void zeigePin()
        {
            // Ssl mode offers no PIN change; otherwise the button label depends on whether the
            // medium is a security file or a chip card.
            if (Zugang.Modus == HbSecModus.Ssl)
            {
                cmdPin.Visibility = Visibility.Hidden;
            }
            else
            {
                cmdPin.Visibility = Visibility.Visible;
                if (Zugang.Medium == HbMedium.Sec)
                    cmdPin.Content = "PIN der Sicherheitsdatei ändern";
                else
                    cmdPin.Content = "PIN der Chipkarte ändern";
            }

            // Cleared first so a failed lookup leaves the box empty. SSC accounts read the PIN
            // from the account record and always hide the button; all others read it from the bank
            // record.
            pwdPin.Password = "";
            if (Zugang.SscKonto)
            {
                RecordSet rsKonto = new RecordSet();
                if (clsDb.SucheKontoByID(Zugang.KontoID, rsKonto))
                {
                    pwdPin.Password = rsKonto.GetValue("PIN");
                    rsKonto.Close();
                }
                cmdPin.Visibility = Visibility.Hidden;
            }
            else
            {
                RecordSet rsBank = new RecordSet();
                if (clsDb.SucheBankByID(Zugang.BankID, rsBank))
                {
                    pwdPin.Password = rsBank.GetValue("PIN");
                    rsBank.Close();
                }
            }
        }

        /// <summary>
        /// Returns true once the database has a password. Each time the user answers Yes, User.Edit
        /// runs and the check repeats; a No answer returns false.
        /// </summary>
        private bool CheckDbPwd(string sMsg)
        {
            bool bRetry;

            // if bRetry is true, set up to go around again
            do
            {
                bRetry = false;

                if (User.HasPassword)
                    return true;

                if (BralaLia.MsgBox("Sie können aus Sicherheitsgründen nur dann " + sMsg + " speichern, wenn es ein Passwort für diese Datenbank gibt.\nMöchten Sie nun ein Passwort vergeben?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    User.Edit();
                    bRetry = true;
                }
            } while (bRetry);

            return false;
        }

        private void pwdPin_KeyDown(object sender, KeyEventArgs e)
        {
            // Only a keystroke into an empty box is checked, and without a database password that
            // key is swallowed.
            if (pwdPin.Password == "")
            {
                if (!CheckDbPwd("die PIN"))
                    e.Handled = true;
            }
        }
    }
}
#pragma warning restore CA1416
