/*
 * A dialog whose Option reports 0 after rbAll and 1 after rbSelected, and 0 if neither fires. OK
 * or Enter sets DialogResult to true, while the close buttons and Escape close the window without
 * setting it.
 */
using System.Windows;
using System.Windows.Input;

namespace Mibelix.Banco.Grids
{
	public partial class frmCSVExport : Window
	{
        private int _option = 0;
        public frmCSVExport()
		{
            // DataContext is set before InitializeComponent so the XAML bindings resolve against
            // the shared grid settings from the start.
            this.DataContext = Global.grdCustom;
			this.InitializeComponent();
            Owner = Global.Owner;
        }

        public int Option
        {
            get { return _option; }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter takes the same path as the OK button, and Handled stops the key from
                // reaching the focused control.
                btnOK_Click(null, null);
                e.Handled = true;
            }
            else if(e.Key == Key.Escape) Close();
        }

        #region checked changed
        //----------------------
        // Optionen
        //----------------------

        private void rbAll_Checked(object sender, RoutedEventArgs e)
        {
            _option = 0;
        }
        private void rbSelected_Checked(object sender, RoutedEventArgs e)
        {
            _option = 1;
        }
        #endregion
        //ok
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Only this path sets DialogResult to true; closing any other way leaves it unset.
            DialogResult = true;
            this.Close();
        }


        private void btnClose_Click_1(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
