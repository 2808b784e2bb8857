/*
 * A wizard page with four radio choices (demo, new user, old data, Umstieg), each of which
 * reshapes the wizard's tabs when checked. Because Plausi and OnLoad always return true, the
 * selection alone decides the route.
 */
using Mibelix.Banco.Wizard;
using System.Windows.Controls;

namespace Mibelix.Banco.Login
{
   public partial class UmstiegStart : MibelixWizardPage
   {
      public UmstiegStart () => InitializeComponent ();
      public void Init(Wizard wiz)
      {
         Wiz = wiz;
      }

      public Grid GetGrid () => grd;
      public override bool Plausi () => true;
      public override bool OnLoad () => true;
      public Wizard Wiz { get; set; }
      private void optDemo_Checked (object sender, System.Windows.RoutedEventArgs e)
      {
         // Checked events that arrive before Init finds Wiz null, and the tabs stay as they are.
         if (Wiz != null) 
            Wiz.ShowTabsDemoDaten ();

      }

      private void optNeu_Checked (object sender, System.Windows.RoutedEventArgs e)
      {
         if (Wiz != null)
            Wiz.ShowTabsFirstUser ();
      }

      private void optAlteDaten_Checked (object sender, System.Windows.RoutedEventArgs e)
      {
         if (Wiz != null)
            Wiz.ShowTabsFirstUmzugOderAlt ();
      }

      private void optUmstieg_Checked (object sender, System.Windows.RoutedEventArgs e)
      {
         if (Wiz != null)
            Wiz.ShowTabsUmstieg ();
      }
   }
}
