/*
 * A wizard page whose Plausi decides, from three radio choices, whether the wizard may advance.
 * With optAlt checked it passes at once. With optUmz checked it opens MibelixBackup in backup mode
 * and passes only when the dialog returns 1. Otherwise the dialog creates a backup under the next
 * database name, and the wizard either shows the backup tabs (1) or drops all later pages (2). Any
 * other result keeps the user on this page.
 */
using Mibelix.Banco.Backup;
using Mibelix.Banco.Wizard;
using System.Windows.Controls;

namespace Mibelix.Banco.Login
{
   public partial class DatenAlt : MibelixWizardPage
   {
      public DatenAlt () => InitializeComponent ();
      /// <summary>
      /// Until this runs, Wiz is null and the Checked handlers leave the tabs unchanged.
      /// </summary>
      public void Init(Wizard wiz)
      {
         Wiz = wiz;
      }
      public Grid GetGrid () => grd;
      public override bool OnLoad () => true;
      public override bool Plausi () 
      {
         if (optAlt.IsChecked.Value)
            return true;
         else
         {
            if (optUmz.IsChecked.Value)
            {
               var dlg = new MibelixBackup (eModus.backup);
               dlg.ShowDialog ();
               int res = dlg.Result;
               dlg.Close ();
               if (res == 1)
                  return true;
            }
            else 
            {
               // The name is stored in UserList.DbFileBackup before the dialog opens, and it is
               // read back from there when the backup tabs are shown.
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
            }
            return false;
         }
      }
      public Wizard Wiz { get; set; }
      private void optAlt_Checked (object sender, System.Windows.RoutedEventArgs e)
      {
         // This guard skips Checked events raised before Init, for example during
         // InitializeComponent.
         if (Wiz != null)
            Wiz.ShowTabsFirstAlteDaten ();
      }

      private void optUmz_Checked (object sender, System.Windows.RoutedEventArgs e)
      {
         if (Wiz != null)
            Wiz.ShowTabsFirstUmzug ();
      }
   }
}
