/*
 * Modal dialog that collects a PIN from the password box or the on-screen pin pad. OK copies the
 * password into PIN and sets DialogResult true, which GetPIN uses to return it. Closing any other
 * way leaves PIN empty.
 */
using Mibelix.Banco.Option;
using Mibelix.Banco.Misc;
using System.Windows.Controls;
using System.Windows;
using System;
using Mibelix.Banco.Chipcard;
using Mibelix.Banco.WpfControls;

namespace Mibelix.Banco.ChipcardVerwaltung
{
   /// <summary>
   /// Interaction logic for frmPIN.xaml
   /// </summary>
   public partial class frmPIN : System.Windows.Window
    {
      #region "Ini"
      private string mPin = "";
      private bool _bOK = false;

        public frmPIN()
      {
         InitializeComponent();
         this.pbPassword.Focus();
      }

        public frmPIN(String Text)
        {
            InitializeComponent();
            this.pbPassword.SetFocus();
            lblCard.Content = Text;
            // Sets the log folder so the WriteLog calls in this dialog reach the configured file.
            Global.gsPathAppData = BralaLia.GetSetting(BralaLia.mibelixSettings.DataSigByPath);
        }

      public bool OK
      {
         get { return _bOK; }
      }

      public string PIN
      {
         get { return mPin; }
      }

      private void btnOK_Click(object sender, System.Windows.RoutedEventArgs e)
      {
         mPin = pbPassword.Password;
         // Only records whether the PIN is empty, never its digits.
         Global.WriteLog("frmPIN", "Eingabe", ((mPin.Length < 1) ? "PIN leer" : "PIN vorhanden"));
         _bOK = true;
         DialogResult = true;
      }

      private void pp_Click(object sender, MibelixPinPad.mibelixKeyPressEventArgs e)
      {
         // Each pad key is appended to the end of the current password.
         pbPassword.Password += e.Key;

         Global.WriteLog("frmPIN", "Eingabe", "Key pressed");
      }
      #endregion
   }
}
