/*
 * A wizard page offering four start choices (demo, new user, old data, Umstieg), each of which
 * re-arranges the wizard's tabs as soon as it is checked. Plausi and OnLoad always return true, so
 * the page never blocks navigation. A hyperlink in the page opens its target outside the
 * application.
 */
using Mibelix.Banco.Wizard;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Mibelix.Banco.Login
{
   public partial class UmstiegAnleitung : MibelixWizardPage
   {
      public UmstiegAnleitung () => InitializeComponent ();
      public void Init (Wizard wiz)
      {
         Wiz = wiz;
      }

      public Grid GetGrid () => grd;
      public override bool Plausi () => true;
      public override bool OnLoad () => true;
      public Wizard Wiz { get; set; }
      private void optDemo_Checked (object sender, System.Windows.RoutedEventArgs e)
      {
         // The guard skips Checked events raised before Init has supplied the wizard.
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

      private void Hyperlink_RequestNavigate (object sender, RequestNavigateEventArgs e)
      {
         // Handled is set so the hosting control does not try to navigate to the link itself.
         Process.Start (new ProcessStartInfo (e.Uri.AbsoluteUri));
            e.Handled = true;
      }
   }
}
