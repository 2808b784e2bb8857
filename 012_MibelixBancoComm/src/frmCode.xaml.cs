using System.Windows;

namespace Mibelix.Banco.Comm
{
    /// <summary>
    /// Fragt den Code zur Verlängerung des Testzeitraums ab; Result ist leer bei Abbruch.
    /// </summary>
    public partial class frmCode : Window
    {
        public string Result { get; private set; } = "";

        public frmCode()
        {
            InitializeComponent();
        }

        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            Result = txtCode.Text.Trim();
            this.Close();
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            Result = "";
            this.Close();
        }
    }
}
