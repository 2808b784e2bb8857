/*
 * Dialog that asks whether the marked logs should be sent, and collects a problem description and
 * a reply e-mail address. One constructor can prefill the address. On Send, the inputs are checked
 * in order, the address is stored, and the dialog closes with a positive result. The caller can
 * then read Email and LogText.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;


namespace Mibelix.Banco.Exe.Forms
{
	public partial class frmSend : MibelixFormBase
	{
		#region Datenelemente

		/// <summary>
		/// Empty unless passed in. It takes the text box's value only after a successful send.
		/// </summary>
		private string _eMail = "";
		#endregion

		#region Ereignisse

		public frmSend()
		{
			this.InitializeComponent();
			
			this.Owner = (Window)Global.MainWin;
			this.Background = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.Background);
		
			this.WriteLabels();
		}

		public frmSend(string eMail)
		{
			this.InitializeComponent();
			
			this.Owner = (Window)Global.MainWin;
			this.Background = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.Background);
			
			this._eMail = eMail;
			this.WriteLabels();
		}
		
		/// <summary>
		/// E-Mailadresse des Kunden
		/// </summary>
		public string Email { get { return this._eMail; } }
		
		///<summary>
		/// Von Benutzer eingegebene Logbeschreibung
		/// für die ausgewählten Protokolle
		///</summary>
		public string LogText
		{
			// Strips ':', '+' and '@' from the description. For example, "Fehler: a+b@c" becomes
			// "Fehler abc".
			get
			{
				var str = this.txtInfo.Text;
				str = str.Replace(":", "");
				str = str.Replace("+", "");
				str = str.Replace("@", "");
				return str;
			}
		}

		#endregion

		#region Routinen

		/// <summary>
		/// Labels mit Informationen beschreiben
		/// </summary>
		private void WriteLabels()
		{
			this.lblInfo.Text = "Möchten Sie die markierten Protokolle an die MIBELIX AG senden?" +
				"\r\nBitte schicken Sie uns nur dann Protokolle wenn Sie dazu vom MIBELIX-BanCo Support aufgefordert werden." +
				" Bitte beschreiben Sie das Problem kurz im unteren Feld (maximal 255 Zeichen).";
			// Without a preset address, the cursor is placed in the e-mail box. With one, the box
			// is filled in and stays editable.
			if (string.IsNullOrEmpty(this._eMail))
			{
				this.lblInfo2.Text = "Damit wir Ihnen per E-Mail antworten können, geben Sie bitte Ihre E-Mail-Adresse ein.";
				this.txtEmail.Focus();
			}
			else
			{
				this.lblInfo2.Text = "Antworten erhalten Sie an folgende E-Mail-Adresse:";
				this.txtEmail.Text = this._eMail;
				this.lblInfo3.Text = "Sie können diese E-Mail-Adresse bei Bedarf ändern";
			}
		}
		
		#endregion
		


		#region Window_Events

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Checks run in order, and each failure shows its own warning and keeps the dialog open.
		/// </summary>
		private void btnSend_Click(object sender, RoutedEventArgs e)
		{
			// Text für den Fehler eingegeben?
			if (string.IsNullOrEmpty(this.txtInfo.Text))
			{
				MessageBox.Show("Bitte geben Sie die Fehlerbeschreibung ein!",
					"Protokoll an MIBELIX AG senden", MessageBoxButton.OK, MessageBoxImage.Warning);
			}
			// E-Mail eingegeben?
			else if (string.IsNullOrEmpty(this.txtEmail.Text))
			{
				MessageBox.Show("Bitte geben Sie die E-Mail - Adresse ein.",
					"Protokoll an MIBELIX AG senden", MessageBoxButton.OK, MessageBoxImage.Warning);
			}
			// E-Mail gültig?
			else if (this.txtEmail.Text.IndexOf("@") < 0 ||
				this.txtEmail.Text.IndexOf(".") < 0 ||
				this.txtEmail.Text.Length < 6)
			{
				MessageBox.Show("Bitte geben Sie eine gültige E-Mail - Adresse ein.",
					"Protokoll an MIBELIX AG senden", MessageBoxButton.OK, MessageBoxImage.Warning);
			}
			else
			{
				// E-Mail übergeben
				this._eMail = this.txtEmail.Text;
				// Fenster schließen mit Erfolgsresultat
				this.DialogResult = true;
			}
		}
		#endregion

	}
}
