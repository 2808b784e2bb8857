/*
 * Edits the proxy settings held in BralaLia.Setting and BralaLia.Flag. Window_Loaded fills the
 * controls from them, the two checkbox handlers enable or disable the dependent fields, and OK
 * writes the values back and then calls BralaLia.SetProxy. The password is stored hex-encrypted
 * via clsSubCrypt and is decrypted only for display.
 */
using System.Windows;
using Mibelix.Banco.Controls;

namespace Mibelix.Banco.Option
{
	public partial class frmProxy : Window
	{
		public frmProxy()
		{
			this.InitializeComponent();
		}

		private void CmdOk_Click(object sender, RoutedEventArgs e)
		{
			BralaLia.Flag.ProxyUseProxy = chkUseProxy.IsChecked.Value;
			// With the proxy off, only this flag is saved, and the stored address, port,
			// credentials and auth flag keep their old values.
			if (BralaLia.Flag.ProxyUseProxy)
			{
				BralaLia.Setting.ProxyAdresse = txtIp.Text;
				BralaLia.Setting.ProxyUsername = txtName.Text;
				BralaLia.Setting.ProxyPort = txtPort.Text;
				BralaLia.Setting.ProxyPassword = Login.clsSubCrypt.EncryptToHex(txtPasswort.Password);
				BralaLia.Flag.ProxyNeedAuth = chkProxyAuth.IsChecked.Value;
			}
			BralaLia.SetProxy(null);
			Close();
		}

		private void CmdCancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Both boxes start as true, so loading a stored false is a real change of state.
			chkUseProxy.IsChecked = true;
			chkProxyAuth.IsChecked = true;
			txtIp.Text = BralaLia.Setting.ProxyAdresse;
			txtName.Text = BralaLia.Setting.ProxyUsername;
			txtPort.Text = BralaLia.Setting.ProxyPort;
			txtPasswort.Password = Login.clsSubCrypt.DecryptFromHex(BralaLia.Setting.ProxyPassword);
			chkUseProxy.IsChecked = BralaLia.Flag.ProxyUseProxy;
			chkProxyAuth.IsChecked = BralaLia.Flag.ProxyNeedAuth;
		}

		private void ChkUseProxy_Checked(object sender, RoutedEventArgs e)
		{
			var enabled = chkUseProxy.IsChecked.Value;
			txtIp.IsEnabled = enabled;
			txtPort.IsEnabled = enabled;
			chkProxyAuth.IsEnabled = enabled;
			if (!enabled) chkProxyAuth.IsChecked = false;
		}

		private void ChkProxyAuth_Checked(object sender, RoutedEventArgs e)
		{
			var enabled = chkProxyAuth.IsChecked.Value;
			txtName.IsEnabled = enabled;
			txtPasswort.IsEnabled = enabled;
		}
	}
}
