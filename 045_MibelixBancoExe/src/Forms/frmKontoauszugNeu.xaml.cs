/*
 * A dialog that adds a new account statement or edits an existing one, working on a RecordSet the
 * caller provides in rsDaten. Edit chooses the mode. In edit mode, Loaded fills the fields from
 * the current row. For a new statement, the year defaults to the current one. Ok validates the
 * number, the year and, when needed, the file. It then writes the row and calls Update. Pressing
 * the OK button or Return both run Ok and close on success. A statement's content is either
 * written into the database or stored as a file path. mbInDb tracks which of the two applies.
 */
namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaction Logic for frmKontoauszugNeu.xaml
    /// </summary>
    public partial class frmKontoauszugNeu
    {

        /// <summary>
        /// True when the statement content sits in the Auszug column rather than as a file path. In
        /// edit mode it comes from the row; for a new statement it comes from the AuszugInDB flag.
        /// </summary>
        private bool mbInDb;


        public bool Edit;
        public bool Result;

        /// <summary>
        /// The caller must set this before the dialog loads. Loaded reads it when editing, and Ok
        /// calls AddNew on it when adding.
        /// </summary>
        public Mibelix.Banco.Db.RecordSet rsDaten;

        public frmKontoauszugNeu()
        {
            InitializeComponent();
            tbUnten.Add("_Ok", "ok");
            tbUnten.Add("_Abbrechen", "cancel");
        }




        private void tbUnten_Click( string key )
        {

            if ( key == "ok" ) {
                if ( !Ok() )
                    return;

                Result = true;
            }

            Close();
        }

        private void cmdDatei_Click( object sender, System.Windows.RoutedEventArgs e )
        {

            var dlg = new Microsoft.Win32.OpenFileDialog();

            dlg.Filter = "Auszugs-Dateien (*.pdf/*.sta)|*.pdf;*.sta|Alle Dateien|*.*";
            dlg.FileName = txtDatei.Text;

            // The file box changes only when the dialog returns true.
            if ( dlg.ShowDialog().Value )
                txtDatei.Text = dlg.FileName;
        }

        private void MibelixFormBase_Loaded( object sender, System.Windows.RoutedEventArgs e )
        {

            if ( Edit ) {
                // zu editierenden Auszug Daten anzeigen

                txtJahr.Text = rsDaten.GetValue("Jahr");
                txtNr.Text = rsDaten.GetLong("AuszugsNummer").ToString();

                // The stored Auszug value is resolved against the user's statement root path to
                // get the full file name.
                txtDatei.Text = Option.BralaLia.GetFullPath(User.AuszugRootPath, rsDaten.GetValue("Auszug"));

                Title = "Kontoauszug ändern";

                // InDb equal to 1 marks content stored in the database. Its file cannot be
                // replaced here, so the file controls are disabled.
                mbInDb = rsDaten.GetLong("InDb") == 1;
                if ( mbInDb ) {
                    txtDatei.IsEnabled = false;
                    cmdDatei.IsEnabled = false;
                }
            } else {
                // neuen Kontoauszug erfassen, deshalb Datenpunkte leer lassen
                mbInDb = Option.BralaLia.Flag.AuszugInDB;

                Title = "Kontoauszug hinzufügen";
                txtJahr.Text = System.DateTime.Today.Year.ToString();
            }
            Result = false;
        }

        /// <summary>
        /// Drops the record set reference once the dialog unloads.
        /// </summary>
        private void MibelixFormBase_Unloaded( object sender, System.Windows.RoutedEventArgs e )
        {

            rsDaten = null;
        }

        private bool Ok()
        {

            int i = Procs.MibelixProcs.StringToInt(txtNr.Text);

            if ( i < 1 ) {
                Option.BralaLia.MsgBox("Bitte geben Sie eine gültige Auszugsnummer ein!");
                txtNr.Focus();
                return false;
            } else {
                int j = Procs.MibelixProcs.StringToInt(txtJahr.Text);
                // Any year from 1900 up is accepted, with no upper limit.
                if ( j < 1900 ) {
                    Option.BralaLia.MsgBox("Bitte geben Sie ein gültiges Jahr ein!");
                    txtJahr.Focus();
                    return false;
                } else {
                    // A file is required for a new statement and for a statement stored as a path.
                    if (!mbInDb || !Edit) {
                        if ( txtDatei.Text == "" ) {
                            Option.BralaLia.MsgBox("Bitte geben Sie einen Dateinamen ein!");
                            txtDatei.Focus();
                            return false;
                        } else if ( !System.IO.File.Exists(txtDatei.Text) ) {
                            Option.BralaLia.MsgBox("Die Datei existiert nicht!");
                            return false;
                        }
                    }

                    if ( !Edit ) {
                        // NEU
                        rsDaten.AddNew();
                        // The new ID is one more than what clsDb.FindLastID returns for "Auszüge".
                        // For example, 41 gives 42.
                        rsDaten.SetLong("ID", clsDb.FindLastID("Auszüge") + 1);
                        rsDaten.SetValue("Erstellart", "manuell hinzugefügt");
                        rsDaten.SetLong("KontoID", User.AktivKontoId);

                        // The extension check ignores case, so "X.PDF" gets Format 3. Everything
                        // else, including .sta, gets Format 1.
                        if ( txtDatei.Text.ToLower().EndsWith(".pdf") )
                            rsDaten.SetLong("Format", 3);
                        else
                            rsDaten.SetLong("Format", 1);

                        if ( mbInDb )
                            rsDaten.SetLong("InDb", 1);
                        else
                            rsDaten.SetLong("InDb", 0);

                        // For database storage, the file content goes into the Auszug column, and
                        // Auszugname gets only the bare file name, so "C:\d\a.pdf" becomes
                        // "a.pdf".
                        if ( mbInDb ) {
                            if ( txtDatei.Text.ToLower().EndsWith(".pdf") ) {
                                clsAuszug.WritePdfFileToDB(rsDaten, "Auszug", txtDatei.Text);
                            } else {
                                clsAuszug.WriteTextFileToDB(rsDaten, "Auszug", txtDatei.Text);
                            }


                            rsDaten.SetValue("Auszugname", System.IO.Path.GetFileName(txtDatei.Text));
                        } else {
                            // With AuszugRelativ set, the path is stored relative to the user's
                            // statement root. Otherwise the full path is stored.
                            if ( User.AuszugRelativ ) {
                                rsDaten.SetValue("Auszug", Option.BralaLia.GetRelativePath(txtDatei.Text, User.AuszugRootPath));
                            } else {
                                rsDaten.SetValue("Auszug", txtDatei.Text);
                            }

                            rsDaten.SetValue("Auszugname", Option.BralaLia.GetRelativePath(txtDatei.Text));
                        }
                    } else if (!mbInDb) {
                        // ÄNDERN

                        if ( User.AuszugRelativ ) {
                            rsDaten.SetValue("Auszug", Option.BralaLia.GetRelativePath(txtDatei.Text, User.AuszugRootPath));
                        } else {
                            rsDaten.SetValue("Auszug", txtDatei.Text);
                        }

                        rsDaten.SetValue("Auszugname", Option.BralaLia.GetRelativePath(txtDatei.Text));
                    }

                    // Every successful path sets the year and number last and then commits the row
                    // with Update.
                    rsDaten.SetValue("Jahr", txtJahr.Text);
                    rsDaten.SetLong("AuszugsNummer", i);
                    rsDaten.Update();
                    return true;
                }
            }
        }

        private void MibelixFormBase_PreviewKeyDown( object sender, System.Windows.Input.KeyEventArgs e )
        {

            // Marking Return as handled stops it from reaching the buttons. If Ok fails, the
            // dialog stays open.
            if (e.Key == System.Windows.Input.Key.Return || e.Key == System.Windows.Input.Key.Return) {
                e.Handled = true;

                if ( Ok() ) {
                    Result = true;
                    Close();
                }
            }
        }
    }
}
