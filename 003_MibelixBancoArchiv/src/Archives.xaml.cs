/*
 * Lists the archive files (.aba10, .aba9, .aba8, .aba7) found in a chosen folder and, when one is
 * selected, opens it through clsSecure and shows its contents in a second list. SetFilename seeds
 * the folder from Global.gsBackupPfad, sets the default extension and file filter, and fills the
 * list; the browse button fills it again after a new folder is picked. ShowArchives and the
 * selection handler share mbClearInhalt, so that emptying the lists does not start an archive
 * read. Plausi passes the selected path to the wizard through Global.gResult.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Secure;
using Mibelix.Banco.Wizard;
using MessageBox = System.Windows.MessageBox;

namespace Mibelix.Banco.Archiv {
    public partial class Archives : MibelixWizardPage {
        #region Global
        /// <summary>
        /// OnLoad fills this from the Passwort column of the first row of Optionen; it stays empty
        /// when that table has no rows.
        /// </summary>
        private string mPass = "";
        /// <summary>
        /// While false, lstArchiv_SelectionChanged returns at once, so clearing the lists does not
        /// try to open an archive.
        /// </summary>
        private bool mbClearInhalt = true;
        #endregion

        #region init
        public Archives() {
            InitializeComponent();
        }

        public Grid GetGrid() {
            return grd;
        }

        public override Boolean OnLoad() {
            RecordSet rst = new RecordSet("Select * from Optionen", Global.gDB);
            rst.MoveFirst();
            if (!rst.EOF)
                mPass = rst.GetValue("Passwort");
            return true;
        }

        /// <summary>
        /// Returns false with no archive selected, so the wizard stays on this page. Otherwise it
        /// stores the chosen path in gResult and saves its folder as the default archive path.
        /// </summary>
        public override Boolean Plausi() {
            if (lstArchiv.SelectedIndex < 0)
                return false;
            else {
                Global.gResult = lstArchiv.Items[lstArchiv.SelectedIndex].ToString();
                if (Global.gModus == Global.eModus.Mod_LoadArchive) {
                    // In load mode the folder comes from Global.gfrm.a, with its trailing backslashes
                    // trimmed and one added back. In other modes it is the directory of the file
                    // named in Global.gfrm.d.
                    if (!string.IsNullOrEmpty(Global.gfrm.a.txtDatei.Text.Trim()))
                        BralaLia.Serializer.CurUser.Option.Setting.ExPathArchiv =
                            Global.gfrm.a.txtDatei.Text.Trim().TrimEnd(new char[]{'\\'}) + "\\";
                }
                else {
                    if (!string.IsNullOrEmpty(Global.gfrm.d.txtDatei.Text.Trim()))
                        BralaLia.Serializer.CurUser.Option.Setting.ExPathArchiv =
                            Path.GetDirectoryName(Global.gfrm.d.txtDatei.Text) + "\\";
                }
                // Last page: the wizard then reports Finish, and MibelixArchiv closes the window.
                return true;
            }
        }

        public void SetFilename() {
            txtDatei.Text = Global.gsBackupPfad;
            Global.gDefaultExtension = ".aba10";
            Global.gFilter = "BanCo Archiv (*.aba10)|*.aba10" +
                                "|Alle Dateien (*.*)|*.*";
            ShowArchives();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Lists the newest format first, then the older ones, each group in the order
        /// Directory.GetFiles returns it; txtDatei holds a folder here, not a file.
        /// </summary>
        private void ShowArchives() { //In auswahlbox die vorhandenen banco-Archive laden
            // Clearing lstArchiv while an item is selected raises SelectionChanged, which the
            // false flag turns into a no-op.
            mbClearInhalt = false;
            lstArchiv.Items.Clear();//Liste mit Archiven löschen
            lstInhalt.Items.Clear();//Liste mit Inhalt löschen
            mbClearInhalt = true;
            // A missing folder leaves both lists empty and nothing selected, so Plausi will refuse
            // to continue.
            if (!Directory.Exists(txtDatei.Text))
                return;
            //aktuelle banco-Archive in die Liste einfügen
            foreach (String fi in Directory.GetFiles(txtDatei.Text, "*.aba10"))
            {
                // A path is kept only if the extension text appears somewhere after its first
                // character.
                if (fi.IndexOf(".aba10") > 0)
                    lstArchiv.Items.Add(fi);
            }
            //ältere banco-Archive in die Liste einfügen
            foreach (String fi in Directory.GetFiles(txtDatei.Text, "*.aba9"))
            {
                if (fi.IndexOf(".aba9") > 0)
                    lstArchiv.Items.Add(fi);
            }
            //ältere banco-Archive in die Liste einfügen
            foreach (String fi in Directory.GetFiles(txtDatei.Text, "*.aba8"))
            {
                if (fi.IndexOf(".aba8") > 0)
                    lstArchiv.Items.Add(fi);
            }
            //ältere banco-Archive in die Liste einfügen
            foreach (String fi in Directory.GetFiles(txtDatei.Text, "*.aba7"))
            {
                if (fi.IndexOf(".aba7") > 0)
                    lstArchiv.Items.Add(fi);
            }
            // The flag is true again by now, so this selection makes the handler load the contents
            // of the first archive.
            if (lstArchiv.Items.Count > 0) {
                // erstes Archiv voreinstellen.
                lstArchiv.SelectedIndex = 0;
            }
        }
        #endregion

        #region Events
        private void btnFind_Click(object sender, RoutedEventArgs e) {
            FolderBrowserDialog fd = new FolderBrowserDialog();
            // The dialog starts at the parent of the typed path: "C:\Backup\" gives "C:\Backup".
            // For a root such as "C:\", GetDirectoryName returns null, so the text itself is used.
            if (txtDatei.Text != "") {
                if (!string.IsNullOrEmpty(Path.GetDirectoryName(txtDatei.Text)))
                    fd.SelectedPath = Path.GetDirectoryName(txtDatei.Text);
                else
                    fd.SelectedPath = txtDatei.Text;
            } else {
                fd.SelectedPath = Global.gsBackupPfad;
            }
            DialogResult r = fd.ShowDialog();
            if (r == System.Windows.Forms.DialogResult.OK) {
                // Trailing backslashes are trimmed and exactly one is added, so "C:\Backup" and
                // "C:\Backup\" both become "C:\Backup\".
                txtDatei.Text = fd.SelectedPath.TrimEnd(new char[]{'\\'}) + "\\";
                ShowArchives();
            }
        }

        /// <summary>
        /// Clears the contents list and then fills it with the Daten column of every Typ 99 row in
        /// the selected archive.
        /// </summary>
        private void lstArchiv_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (mbClearInhalt == false)
                return;
            lstInhalt.Items.Clear();
            if (lstArchiv.SelectedIndex < 0)
                return;
            Connection Conn = null;
            RecordSet rst = null;
            // All four known extensions open the connection the same way. The comparison is
            // case-sensitive, so a file named "X.ABA10" falls through to the message below.
            if (Path.GetExtension(lstArchiv.Items[lstArchiv.SelectedIndex].ToString()) == ".aba10")
                Conn = clsSecure.OpenConnection(lstArchiv.Items[lstArchiv.SelectedIndex].ToString());
            else if (Path.GetExtension(lstArchiv.Items[lstArchiv.SelectedIndex].ToString()) == ".aba9")
                Conn = clsSecure.OpenConnection(lstArchiv.Items[lstArchiv.SelectedIndex].ToString());
            else if (Path.GetExtension(lstArchiv.Items[lstArchiv.SelectedIndex].ToString()) == ".aba8")
                Conn = clsSecure.OpenConnection(lstArchiv.Items[lstArchiv.SelectedIndex].ToString());
            else if (Path.GetExtension(lstArchiv.Items[lstArchiv.SelectedIndex].ToString()) == ".aba7")
                Conn = clsSecure.OpenConnection(lstArchiv.Items[lstArchiv.SelectedIndex].ToString());
            else {
                MessageBox.Show("Es können keine ältere Archive geöffnet werden", "Archiv");
                return;
            }
            // Only rows of type 99 count as the archive's contents list.
            rst = new RecordSet("Select * from Daten where Typ = 99", Conn);
            rst.MoveFirst();
            while (!rst.EOF) {
                lstInhalt.Items.Add(rst.GetValue("Daten"));
                rst.MoveNext();
            }
            rst.Close();
            Conn.Close();
        }

        private void lstArchiv_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e) {

        }
        #endregion
    }
}
