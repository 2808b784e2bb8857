/*
 * Lets the user write a free-text message and sends it to support through MibelixComm in Message
 * mode, thanking the user only when the result is Success.
 */
using Mibelix.Banco.Procs;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Comm
{
    /// <summary>
    /// Interaction logic for frmNachricht.xaml
    /// </summary>
    public partial class frmNachricht : Window
    {
        private MibelixComm mComm = null;
        
        public frmNachricht(MibelixComm comm)
        {
            InitializeComponent();
            mComm = comm;
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            // Texts of 30 characters or fewer are rejected; after a send the window closes whether
            // or not it succeeded.
            if (txtNachricht.Text.Length>30)
            {
                mComm.Modus = mibelixCommModus.Message;
                mComm.SupportData.Text = txtNachricht.Text;
                mComm.Send();

                if (mComm.Result==mibelixCommResult.Success)
                {
                    MessageBox.Show("Danke für Ihre Nachricht. Der Support wird sich bei Ihnen per E-Mail melden.", "Nachricht erhalten", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }

                this.Close();
            }
            else
            {
                MessageBox.Show("Bitte geben Sie eine Nachricht ein.", "Nachricht", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void txtNachricht_TextChanged(object sender, TextChangedEventArgs e)
        {
            int n = txtNachricht.SelectionStart;
            // Colons are stripped as they are typed and the caret is put back at its earlier
            // offset; reassigning Text fires this handler again, but the second pass finds no
            // colon and stops.
            if (txtNachricht.Text.Contains(":"))
            {
                txtNachricht.Text = txtNachricht.Text.Replace(":", "");
                txtNachricht.SelectionStart = n;
            }
        }
    }
}
