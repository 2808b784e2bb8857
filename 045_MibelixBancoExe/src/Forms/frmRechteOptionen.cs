/*
 * Edits the save-user-on-booking, save-user-on-sending and four-eyes options of the current user.
 * Loaded sets the checkboxes from the User flags, and checking four-eyes forces both save options
 * on and locks them. Ok writes the checkbox states into the User flags, then into two rows of the
 * Daten table selected by Typ, and then refreshes the main window title. Cancel or any other key
 * closes the form without saving.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Secure;
using System.Windows;

namespace Mibelix.Banco.Exe.Forms
{
    public partial class frmRechteOptionen : MibelixFormBase
    {
        public frmRechteOptionen()
        {
            InitializeComponent();
            tbUnten.Add("_Ok", "ok");
            tbUnten.Add("_Abbrechen", "cancel");
        }

        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    FlagsSave();
                    // Runs after FlagsSave so that the title reflects the flags just stored.
                    User.SetMainWinTitle();
                    break;
            }
            Close();
        }

        private void FlagsSave()
        {
            User.SaveBuch = chkSaveUserBuch.IsChecked.Value;
            User.SaveSend = chkSaveUserSend.IsChecked.Value;
            string s = "";
            // Each option set is stored in one Daten row per Typ. When no row exists, a new one is
            // added with ID one above the current highest.
            RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + ((long)enmDatenTyp.x4Augen).ToString(), User.Db);
            if (rs.EOF)
            {
                rs.AddNew();
                rs.SetLong("ID", clsDb.FindLastID("Daten") + 1);
                rs.SetLong("Typ", (long)enmDatenTyp.x4Augen);
            }
            // The row stores tab-joined tokens. Both options give "UserBuch\tUserSend", only
            // booking gives "UserBuch\t", only sending gives "UserSend", and neither gives "".
            if (User.SaveBuch)
                s = "UserBuch" + "\t";
            if (User.SaveSend)
                s = s + "UserSend";
            rs.SetValue("Daten", s);
            rs.Update();
            rs.Close();

            User.Is4AugenPrinzip = chk4Augen.IsChecked.Value;
            rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + ((long)enmDatenTyp.x4AugenPrinzip).ToString(), User.Db);
            if (rs.EOF)
            {
                rs.AddNew();
                rs.SetLong("ID", clsDb.FindLastID("Daten") + 1);
                rs.SetLong("Typ", (long)enmDatenTyp.x4AugenPrinzip);
            }
            // When active, the row holds a plain "AKTIVIERT". Otherwise it holds the value
            // clsSecure.SubEncrypt returns for "KEIN4AUGEN".
            if (User.Is4AugenPrinzip)
            {
                rs.SetValue("Daten", "AKTIVIERT");
            }
            else
            {
                rs.SetValue("Daten", clsSecure.SubEncrypt("KEIN4AUGEN"));
            }
            rs.Update();
            rs.Close();
        }

        private void MibelixFormBase_Loaded(object sender, RoutedEventArgs e)
        {
            // The checkboxes only ever get set to true here, so any unset flag leaves the designer
            // default in place.
            if (User.SaveBuch)
                chkSaveUserBuch.IsChecked = true;
            if (User.SaveSend)
                chkSaveUserSend.IsChecked = true;
            // With four-eyes active, both save options are shown as on and locked, and FlagsSave
            // then stores them as true.
            if (User.Is4AugenPrinzip)
            {
                chk4Augen.IsChecked = true;
                chkSaveUserBuch.IsChecked = true;
                chkSaveUserSend.IsChecked = true;
                chkSaveUserBuch.IsEnabled = false;
                chkSaveUserSend.IsEnabled = false;
            }
        }

        private void chk4Augen_Click(object sender, RoutedEventArgs e)
        {
            if (chk4Augen.IsChecked.Value)
            {
                chkSaveUserBuch.IsChecked = true;
                chkSaveUserSend.IsChecked = true;
                chkSaveUserBuch.IsEnabled = false;
                chkSaveUserSend.IsEnabled = false;
            }
            else
            {
                // Unchecking four-eyes restores the stored User flags rather than the checkbox
                // states that were shown before it was checked.
                chkSaveUserBuch.IsChecked = User.SaveBuch;
                chkSaveUserSend.IsChecked = User.SaveSend;
                chkSaveUserBuch.IsEnabled = true;
                chkSaveUserSend.IsEnabled = true;
            }
        }
    }
}
