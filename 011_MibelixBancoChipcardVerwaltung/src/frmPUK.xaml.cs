/*
 * Dialog for unlocking a PIN: it asks for the PUK and a new PIN, entered twice. OK accepts only
 * when all three boxes are filled and both PIN entries match. It then exposes PIN and PUK and sets
 * DialogResult true, which GetPUK uses to copy both values into Global.
 */
using Mibelix.Banco.Option;
using Mibelix.Banco.Misc;
using System.Windows.Controls;
using System.Windows;
using Mibelix.Banco.Chipcard;
using Mibelix.Banco.Controls;

namespace Mibelix.Banco.ChipcardVerwaltung
{
   /// <summary>
   /// Interaction logic for frmPUK.xaml
   /// </summary>
   public partial class frmPUK : System.Windows.Window
   {
      #region "Ini ..."

      private string mPIN = "" ;
      private string mPUK = "";
      public frmPUK()
      {
         InitializeComponent();
         this.pbPUK.SetFocus();
      }

      public string PIN
      {
         get { return mPIN; }
      }

      public string PUK
      {
         get { return mPUK; }
      }
      #endregion

      private void btnOK_Click(object sender, RoutedEventArgs e)
      {
          // Checks run in order: PUK, PIN, confirmation, then equality. The first failure warns,
          // focuses that box and keeps the dialog open.
          if (string.IsNullOrEmpty(pbPUK.Password))
         {
             MessageBox.Show("Bitte geben Sie das PUK ein!", "PIN entsperren", MessageBoxButton.OK, MessageBoxImage.Warning);
            pbPUK.Focus();
            return;
         }

         if (string.IsNullOrEmpty(pbPIN1.Password))
         {
             MessageBox.Show("Bitte geben Sie das PIN ein!", "PIN entsperren", MessageBoxButton.OK, MessageBoxImage.Warning);
            pbPIN1.Focus();
            return;
         }

         if (string.IsNullOrEmpty(pbPIN2.Password))
         {
             MessageBox.Show("Bitte geben Sie das PIN zur Kontrolle ein!", "PIN entsperren", MessageBoxButton.OK, MessageBoxImage.Warning);
            pbPIN2.Focus();
            return;
         }

         if (pbPIN1.Password != pbPIN2.Password)
         {
             MessageBox.Show("Die eingegebenen PINs waren nicht identisch!", "PIN entsperren", MessageBoxButton.OK, MessageBoxImage.Warning);
            pbPIN2.Focus();
            return;
         }

         // Set only after every check passes, so a cancelled dialog leaves both properties empty.
         mPIN = pbPIN1.Password ;
         mPUK = pbPUK.Password;


         Global.WriteLog("Verwaltung: PUK", "frmPUK", "OK");
         DialogResult = true;
      }

      /// <summary>
      /// Mirrors the PUK box's check state onto both PIN boxes, keeping all three alike.
      /// </summary>
      private void pbPUK_CheckBoxClicked(bool bChecked)
      {
         pbPIN1.IsChecked = bChecked;
         pbPIN2.IsChecked = bChecked;
      }
   }
}
