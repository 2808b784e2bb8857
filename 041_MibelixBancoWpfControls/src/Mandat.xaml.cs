/*
 * A wizard page that builds its XAML content and calls ShowMandat; OnLoad and Plausi both return
 * true, so neither loading nor the plausibility check ever holds the wizard on this page, and
 * GetGrid gives callers the grid named grd.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Mibelix.Banco;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Sepa;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.WpfControls;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.WpfControls
{
  /// <summary>
  /// Interaction logic for Mandat.xaml
  /// </summary>
  public partial class Mandat : MibelixWizardPage
  {
    public Mandat()
    {
      InitializeComponent();
      ShowMandat();
    }

    public Grid GetGrid()
    {
      return grd;
    }

    public override bool OnLoad()
    {
      return true;
    }

    public override bool Plausi()
    {
      return true;
    }

    public void OnWizardBackClick()
    {
    }

    public void OnWizardForwardClick()
    {
    }

    public void SaveOptions()
    {
    }

    private void ShowMandat()
    {
    }
  }
}
