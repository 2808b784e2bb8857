/*
 * A wizard page that builds its XAML content, calls ShowEmpf, and reports success from both OnLoad
 * and Plausi, so it never blocks loading or validation; GetGrid hands callers the grid named grd.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Mibelix.Banco;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.WpfControls;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.WpfControls
{
  /// <summary>
  /// Interaction logic for Empf.xaml
  /// </summary>
  public partial class Empf : MibelixWizardPage
  {
    private List<RowData> mList = new List<RowData>();

    public Empf()
    {
      InitializeComponent();
      ShowEmpf();
    }

    public System.Windows.Controls.Grid GetGrid()	
    {
      return grd;
    }

    public override bool OnLoad()
    {
      return true;
    }

    /// <summary>
    /// The unconditional true means any input on this page is accepted when the plausibility check
    /// runs.
    /// </summary>
    public override bool Plausi()
    {
      return true;
    }

    public void Save()
    {
    }

    private void ShowEmpf()
    {
    }

    private void txtBankOrt_ManipulationStarted(object sender, System.Windows.Input.ManipulationStartedEventArgs e)
    {

    }
  }
}
