/*
 * PIN entry dialog. The PIN is typed into the password box or added through the pin pad, and is
 * copied into PIN only when OK is pressed.
 */
using System.Windows;

namespace Mibelix.Banco.Hbci.Chip
{
	/// <summary>
	/// Interaction logic for frmPIN.xaml
	/// </summary>
	public partial class frmPIN : Window
	{
		private string mPin = "";

		public frmPIN()
		{
			InitializeComponent();
			pbPassword.Focus();
		}

		public frmPIN(string Text)
		{
			InitializeComponent();
			pbPassword.SetFocus();
			lblCard.Content = Text;
		}

		public string PIN { get { return mPin; } }

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			mPin = pbPassword.Password;
			DialogResult = true;
		}

		/// <summary>
		/// Each pad key's text is appended to the password box.
		/// </summary>
		private void pp_Click(object sender, Mibelix.Banco.WpfControls.MibelixPinPad.mibelixKeyPressEventArgs e)
		{
			pbPassword.Password += e.Key;
		}
	}
}
