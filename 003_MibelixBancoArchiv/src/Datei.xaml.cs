/*
 * A wizard page where the user enters the archive file, or a folder in load mode. SetFilename
 * proposes a name that depends on Global.gModus, and the browse button opens a save dialog or, in
 * load mode, a folder picker. Plausi checks the entry against the mode and asks the user to
 * confirm overwriting or creating a file. It may switch Global.gModus from Mod_OldArchive to
 * Mod_NewArchive, and it stores the accepted name in Global.gDateiname.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Utility;
using Mibelix.Banco.Wizard;
using MessageBox = System.Windows.MessageBox;

namespace Mibelix.Banco.Archiv {
    public partial class Datei : MibelixWizardPage
    {
        public Datei() {
            InitializeComponent();
        }

        public Grid GetGrid() {
            return grd;
        }

        public override Boolean OnLoad() {
            return true;
        }

        public override Boolean Plausi() {
            if (txtDatei.Text.Trim() == "") {
                MessageBox.Show("Bitte geben Sie einen Dateiname ein.", "Dateiname eingeben", 
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            // For a new archive, an existing file needs a Yes to overwrite; No, Cancel or closing
            // the box keeps the wizard on this page.
            if (Global.gModus == Global.eModus.Mod_NewArchive) {
                if (File.Exists(txtDatei.Text))
                    if (MessageBox.Show("Die Datei " + txtDatei.Text + " existiert bereits!" + Environment.NewLine +
                        "Soll Sie überschrieben werden?",
                        "Daten archivieren", MessageBoxButton.YesNoCancel, 
                        MessageBoxImage.Question) != MessageBoxResult.Yes)
                            return false;
            } else if (Global.gModus == Global.eModus.Mod_OldArchive) {
                // A missing file for an old archive may be created. Answering Yes switches the
                // mode to Mod_NewArchive, so the following steps treat it as a new archive.
                if (!(File.Exists(txtDatei.Text))) {
                    if (MessageBox.Show("Die Datei " + txtDatei.Text + " existiert nicht!" + Environment.NewLine +
                        "Soll Sie angelegt werden?",
                        "Daten archivieren", MessageBoxButton.YesNoCancel, 
                        MessageBoxImage.Question) != MessageBoxResult.Yes)
                            return false;
                    Global.gModus = Global.eModus.Mod_NewArchive;
                }
            } else if (Global.gModus == Global.eModus.Mod_LoadArchive) {
                // Load mode takes either an existing file or an existing folder.
                if (!File.Exists(txtDatei.Text) && !Directory.Exists(txtDatei.Text)) {
                    MessageBox.Show("Die Datei " + txtDatei.Text + " existiert nicht!",
                        "Daten archivieren", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return false;
                }
            } else 
                return false;
            Global.gDateiname = txtDatei.Text;
            return true;
        }

        public void SetFilename() {
            string[] FileNames;
            switch (Global.gModus) {
            case Global.eModus.Mod_NewArchive:
                // The proposed name is the backup path, then the database name without its
                // extension, "_Archiv_", the converted current date and ".aba10". Nothing is
                // inserted between the path and the name, so Global.gsBackupPfad must already end
                // in a separator.
                txtDatei.Text = Global.gsBackupPfad + Path.GetFileNameWithoutExtension(Global.gDBName) + 
                    "_Archiv_" + MibelixProcs.ConvDateString2Hbci(DateTime.Now.ToShortDateString()) + ".aba10";
                Global.gDefaultExtension = ".aba10";
                Global.gFilter = "BanCo Archiv (*.aba10)|*.aba10" +
                                 "|Alle Dateien (*.*)|*.*";
                break;
            case Global.eModus.Mod_OldArchive:
                // ".aba10".Substring(1) is "aba10", so the pattern is "*aba10". The first match
                // found is proposed, and with no match a new dated name is built as for a new
                // archive.
                FileNames = Directory.GetFiles(Global.gsBackupPfad, "*" + ".aba10".Substring(1));
                if (FileNames.Count() >  0)
                    txtDatei.Text = FileNames[0];
                else
                    txtDatei.Text = Global.gsBackupPfad + Path.GetFileNameWithoutExtension(Global.gDBName) + 
                        "_Archiv_" + MibelixProcs.ConvDateString2Hbci(DateTime.Now.ToShortDateString()) + ".aba10";
                Global.gDefaultExtension = ".aba10";
                Global.gFilter = "BanCo Archiv (*.aba10)|*.aba10";
                Global.gFilter += "|BanCo Archiv (*.aba9)|*.aba9";
                Global.gFilter += "|BanCo Archiv (*.aba8)|*.aba8" +
                                 "|Alle Dateien (*.*)|*.*";
                break;
            }
        }

        /// <summary>
        /// Returns false only when the file exists and the user does not answer Yes; otherwise it
        /// returns true.
        /// </summary>
        private Boolean FileExists() {
            if (File.Exists(txtDatei.Text))
                if (MessageBox.Show("Die Datei " + txtDatei.Text + " existiert bereits!" +
                                    Environment.NewLine + "Soll Sie überschrieben werden?",
                        "Daten archivieren", MessageBoxButton.YesNoCancel, MessageBoxImage.Question) !=
                    MessageBoxResult.Yes)
                    return false;
            return true;
        }

        /// <summary>
        /// In load mode this picks a folder; in the other modes it opens a save dialog that
        /// suggests the dated default name.
        /// </summary>
        private void btnFind_Click(object sender, RoutedEventArgs e) {
            if (Global.gModus == Global.eModus.Mod_LoadArchive)
                ChoseDirectory();
            else {
                String Dateiname = "";
                String defFilename = Path.GetFileNameWithoutExtension(Global.gDBName) +
                    "_Archiv_" + MibelixProcs.ConvDateString2Hbci(DateTime.Now.ToShortDateString()) + ".aba10";
                if(MibelixFileDialog.SaveFileDialog(txtDatei.Text, defFilename,
                    Global.gDefaultExtension, Global.gFilter, Global.gsPathAppData,
                    ref Dateiname, false, true)) {
                    String ext = Path.GetExtension(Dateiname);
                    // Any other extension gets ".aba10" appended rather than replaced: "x.txt"
                    // becomes "x.txt.aba10".
                    if ((ext != ".aba10") && (ext != ".aba8") && (ext != ".aba9"))
                        Dateiname += ".aba10";
                    txtDatei.Text = Dateiname;
                }
            }
        }

        /// <summary>
        /// If the root of the typed path does not exist, for example a missing drive, the dialog
        /// starts at the backup folder. A path containing "..\" is resolved against the current
        /// directory; any other path starts at its directory part.
        /// </summary>
        private void ChoseDirectory() {
            FolderBrowserDialog fd = new FolderBrowserDialog();
            DialogResult r;
            if (txtDatei.Text != "") {
                string root = Directory.GetDirectoryRoot(txtDatei.Text).TrimEnd(new char[]{'\\'});
                if (!Directory.Exists(root))
                    fd.SelectedPath = Global.gsBackupPfad;
                else {
                    if (txtDatei.Text.IndexOf(@"..\") > -1) {
                        string path = System.IO.Path.Combine(Directory.GetCurrentDirectory(), txtDatei.Text.Trim());
                        fd.SelectedPath = Path.GetFullPath(path);
                    } else
                        fd.SelectedPath = Path.GetDirectoryName(txtDatei.Text);
                }
            } else {
                fd.SelectedPath = Global.gsBackupPfad;
            }
            r = fd.ShowDialog();
            if (r == System.Windows.Forms.DialogResult.OK) {
                // A trailing backslash is appended so the text reads as a folder, which the
                // load-mode check in Plausi accepts through Directory.Exists.
                txtDatei.Text = fd.SelectedPath + "\\";
            }
        }
        
    }
}
