/*
 * Main window of the repair tool. Building it loads the background image from the BKP setting and
 * runs the login, whose database path, on success, prefills txtDb. Every button works on the path
 * in txtDb: choosing a file, compacting, full repair and account repair through DBRepair, and a
 * direct delete of Bestand rows. Exceptions that reach the dispatcher are shown in a message box
 * and marked handled, so the window stays open. Out mirrors text to the output box and to Log.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Mibelix.Banco.Db;
using Mibelix.Banco.Login;
using Mibelix.Banco.Option;
using Mibelix.Banco.Secure;

namespace DbRepair
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window {

        public MainWindow () {

            // Subscribed first, so exceptions thrown later in handlers on this dispatcher end in
            // the message box instead of closing the application.
            this.Dispatcher.UnhandledException += OnDispatcherUnhandledException;

            InitializeComponent ();

            System.Windows.Media.Imaging.BitmapImage src = new System.Windows.Media.Imaging.BitmapImage ();
            src.BeginInit ();
            // The Uri constructor needs an absolute path or URI here; a relative setting throws
            // out of the constructor.
            src.UriSource = new Uri (BralaLia.GetSetting (BralaLia.mibelixSettings.BKP));
            src.EndInit ();
            this.imgBack.Source = src;
            this.imgBack.Stretch = System.Windows.Media.Stretch.Fill;

            Int32 UserId = 0;
            string UserName = "";
            string Db = "";

            MibelixLogin Login = new MibelixLogin ();
            // Login fills the three refs. The database path is used only when it returns true,
            // while Disconnect runs in both cases.
            if ( Login.Login ( ref UserId, ref UserName, ref Db ) ) {
                this.txtDb.Text = Db;
            }
            Login.Disconnect ();
            Login = null;

        }

        /// <summary>
        /// Invoke runs the update on the box's UI thread, so this can be called from worker
        /// threads. The text goes to the log after the screen update. Any failure is dropped
        /// silently.
        /// </summary>
        private void Out (string Text) {
            try {
                this.txtOut.Dispatcher.Invoke ( () => {
                    this.txtOut.AppendText ( Text + "\n" );
                    this.txtOut.Focus ();
                    // Moving the caret to the end and scrolling keeps the newest line visible.
                    this.txtOut.CaretIndex = this.txtOut.Text.Length;
                    this.txtOut.ScrollToEnd ();
                }, System.Windows.Threading.DispatcherPriority.Render );
                Log.DoLog ( Text );
            } catch {
            }

        }

        private void OnDispatcherUnhandledException (object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e) {
            String Message = "Ein Fehler ist aufgetreten:\n" + e.Exception.ToString ( );
            MessageBox.Show ( Message, "Fehler - Convert", MessageBoxButton.OK, MessageBoxImage.Error );
            // Marking the exception handled stops WPF from ending the application after the
            // message.
            e.Handled = true;
        }

        private void cmdCancel_Click (object sender, RoutedEventArgs e) {
            this.Close ();
        }

        private void cmdDb_Click (object sender, RoutedEventArgs e) {
            try {
                OpenFileDialog Dialog = new OpenFileDialog ();

                Dialog.DefaultExt = ".alfdb10";
                Dialog.Filter = "MIBELIX-BanCo 10 Datenbank (.alfdb10)|*.alfdb10";
                string Path = "";
                try {
                    // An invalid path in the box makes GetDirectoryName throw; the empty catch
                    // leaves Path empty, and the next line falls back to "c:".
                    Path = System.IO.Path.GetDirectoryName ( this.txtDb.Text );
                } catch {
                }
                if ( String.IsNullOrWhiteSpace ( Path ) ) Path = "c:";
                Dialog.InitialDirectory = Path;
                // Prefilling the file name makes the dialog preselect the current database.
                Dialog.FileName = System.IO.Path.GetFileName ( this.txtDb.Text );

                if ( Dialog.ShowDialog ( ) == true ) {
                    this.txtDb.Text = Dialog.FileName;
                }

            } catch ( Exception ex ) {
                MessageBox.Show ( ex.Message, "DbRepair.Db_Click" );
            }
        }

        private void cmdVacuum_Click (object sender, RoutedEventArgs e) {
            if ( File.Exists ( this.txtDb.Text ) ) {
                Connection Conn = clsSecure.OpenConnection ( this.txtDb.Text );
                // Only success shows a message; on false nothing is shown, but the connection is
                // still closed.
                if ( Conn.Vacuum ( ) ) {
                    MessageBox.Show ( "Die Datenbank wurde erfolgreich komprimiert", "DbRepair" );
                }
                Conn.Close ( );
                Conn = null;
            } else {
                MessageBox.Show ( "Die Datenbank wurde nicht gefunden", "DbRepair" );
            }
        }

        private void cmdRepair_Click (object sender, RoutedEventArgs e) {
            Boolean DoLog = this.chkLog.IsChecked.Value;

            // The checkbox state is passed as the second argument. A message appears only when the
            // repair returns true.
            if ( DBRepair.RepairDatabase ( this.txtDb.Text, DoLog ) ) {
                MessageBox.Show ( "Die Datenbank wurde erfolgreich repariert." );
            }
        }

        private void cmdKonten_Click (object sender, RoutedEventArgs e) {
            if ( DBRepair.RepairKonten ( this.txtDb.Text ) ) {
                MessageBox.Show ( "Die Konten wurden erfolgreich repariert." );
            }
        }

        private void CmdSpezial_Click (object sender, RoutedEventArgs e) {

            if ( File.Exists ( this.txtDb.Text ) ) {
                Connection Conn = clsSecure.OpenConnection ( this.txtDb.Text );
                // Removes every row of Bestand whose Typ is 0. The success message follows right
                // after the connection is closed.
                Conn.Execute ( "DELETE FROM Bestand WHERE Typ = 0" );
                Conn.Close ( );
                Conn = null;

                MessageBox.Show ( "Reparatur erfolgreich. Bitte beenden Sie das Tool und starten Sie MIBELIX-BanCo." );
            } else {
                MessageBox.Show ( "Die Datenbank wurde nicht gefunden", "DbRepair" );
            }

        }
    }
}
