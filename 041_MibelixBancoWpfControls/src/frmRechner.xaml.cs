using System.Windows;
using System.Windows.Input;

namespace Mibelix.Banco.WpfControls
{
    /// <summary>
    /// Interaction logic for frmRechner.xaml
    /// </summary>
    public partial class frmRechner : Window
    {
        #region Public Constructors

        public frmRechner()
        {
            InitializeComponent();
            Owner = Global.Owner;
            // The calculator writes its results into txtBetrag.
            rechner.txtBox = txtBetrag;
            Background = Option.BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.Hintergrund);
            rechner.Background = Option.BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.Hintergrund);
        }

        #endregion Public Constructors

        #region Private Methods

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        //Button: Kopiert den Inhalt von txtBetrag in die Zwischenablage
        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(txtBetrag.Text);
        }

        //Änderungsevent bei txtBetrag
        private void txtBetrag_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Operator keys and Enter go to the calculator and are marked handled so they never
            // reach the text box; focus is then put back on txtBetrag so typing can continue.
            if (e.Key == Key.OemPlus || //Pluszeichen
                e.Key == Key.Add ||     //Pluszeichen am NumPad
                e.Key == Key.OemMinus || //Minuszeichen
                e.Key == Key.Subtract ||  //Minuszeichen am NumPad
                e.Key == Key.Multiply ||  //Multiplikation
                e.Key == Key.Divide ||    //Division
                e.Key == Key.Return)      //Return-Taste / Enter-Taste
            {
                rechner.KeyPressed(e.Key);
                e.Handled = true;
                txtBetrag.SetFocus();
            }
        }

        /// <summary>
        /// Focus starts in the amount field so input can begin without a click.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtBetrag.SetFocus();
        }
        #endregion Private Methods
    }
}
