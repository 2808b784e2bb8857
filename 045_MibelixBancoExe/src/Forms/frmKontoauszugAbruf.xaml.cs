/*
 * A dialog that asks which account statement to fetch: the marked one, the newest, or one given by
 * year and number. The constructor hides the row for the marked option when ShowSelected is false
 * and preselects the newest instead. Ok validates the input, then sets Modus along with Auszug and
 * Jahr. The caller reads these fields and Result after the dialog closes. Result stays false
 * unless Ok passes.
 */
namespace Mibelix.Banco.Exe.Forms
{
    public partial class frmKontoauszugAbruf
    {
        public int Auszug;

        public string Jahr;
        public bool Result;


        public enum eMode
        {
            Markiert,
            Neuester,
            Bestimmt
        }



        public eMode Modus;

        public frmKontoauszugAbruf(bool ShowSelected)
        {
            InitializeComponent();
            tbUnten.Add("_Ok", "ok");
            tbUnten.Add("_Abbrechen", "cancel");

            // Setting the grid row height to 0 hides the marked-statement option entirely.
            if ( ShowSelected ) {
                optSelected.IsChecked = true;
            } else {
                rowSelected.Height = new System.Windows.GridLength(0d);
                optNeuester.IsChecked = true;
            }
        }


        private void tbUnten_Click( string key )
        {

            if ( key == "ok" ) {
                // If validation fails, the dialog stays open, and Result remains false.
                if ( !Ok() )
                    return;

                Result = true;
            }
            // Cancel and any other key close the dialog with Result false, the value set in
            // Loaded.
            Close();
        }

        private void MibelixFormBase_Loaded( object sender, System.Windows.RoutedEventArgs e )
        {

            txtJahr.Text = System.DateTime.Today.Year.ToString();
            txtAuszugNr.Text = "";
            Result = false;
        }

        private bool Ok()
        {

            if ( optSelected.IsChecked.Value ) {
                // In marked mode, Auszug and Jahr keep their earlier values.
                Modus = eMode.Markiert;
            } else if ( optNeuester.IsChecked.Value ) {
                Modus = eMode.Neuester;
                // The newest mode clears the number and year, so the caller sees 0 and "".
                Auszug = 0;
                Jahr = "";

            } else {
                Modus = eMode.Bestimmt;
                int i = Procs.MibelixProcs.StringToInt(txtJahr.Text);
                // Accepts years 1990 to 2100 inclusive, so 1989 is rejected and 1990 passes.
                if ( i < 1990 | i > 2100 ) {
                    Option.BralaLia.MsgBox("Bitte geben Sie ein gültiges Jahr ein!");
                    txtJahr.Focus();
                    return false;
                }


                int j = Procs.MibelixProcs.StringToInt(txtAuszugNr.Text);

                // A number of 0 or below is rejected.
                if ( j < 1 ) {
                    Option.BralaLia.MsgBox("Bitte geben Sie eine gültige Auszugsnummer ein!");
                    txtAuszugNr.Focus();
                    return false;
                }

                Auszug = j;
                Jahr = txtJahr.Text;

            }
            return true;
        }

        /// <summary>
        /// Typing a statement number automatically selects the option for a specific statement.
        /// </summary>
        private void TxtAuszugNr_TextChanged( object sender, System.Windows.Controls.TextChangedEventArgs e )
        {

            optAuszug.IsChecked = true;
        }
    }
}
