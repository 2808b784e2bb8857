/*
 * A wizard page that offers optNeu, optAlt and optBak, and selects optNeu by default in Init. Each
 * Checked handler immediately swaps the wizard's remaining tabs. Plausi only intervenes for
 * optBak: it reserves the next database name, runs a MibelixBackup in backup2Create mode, and
 * advances on result 1 (backup tabs) or 2 (later pages removed). Any other result keeps the user
 * on this page.
 */
using Mibelix.Banco.Backup;
using Mibelix.Banco.Wizard;
using System.Windows.Controls;

namespace Mibelix.Banco.Login
{
   public partial class NeuUser : MibelixWizardPage
   {
      public NeuUser () => InitializeComponent ();
      public void Init(Wizard wiz)
      {
         Wiz = wiz;
         // Wiz is assigned first because checking optNeu can raise optNeu_Checked, which calls Wiz
         // without a null check.
         optNeu.IsChecked = true;
      }
      public Grid GetGrid () => grd;
      public override bool OnLoad () => true;
      public override bool Plausi ()
      {
         if (optBak.IsChecked.Value)
         {
            var name = UserList.NextDbName;
            UserList.DbFileBackup = name;
            var dlg = new MibelixBackup (eModus.backup2Create, name);
            dlg.ShowDialog ();
            int res = dlg.Result;
            dlg.Close ();
            if (res == 1)
            {
               Wiz.ShowTabsBackupDb (UserList.DbFileBackup);
               return true;
            }
            else if (res == 2)
            {
               Wiz.RemoveAllAfterCurrent ();
               return true;
            }
            else
               return false;
         }
         else
            return true;
      }
      public Wizard Wiz { get; set; }
      private void optAlt_Checked (object sender, System.Windows.RoutedEventArgs e)
      {
         Wiz.ShowTabsAlteDaten ();
      }

      private void optNeu_Checked (object sender, System.Windows.RoutedEventArgs e)
      {
         Wiz.ShowTabsNeuUser ();
      }

      private void optBak_Checked (object sender, System.Windows.RoutedEventArgs e)
      {
         Wiz.ShowTabsBackupDb (UserList.NextDbName);
      }
   }
}
