/*
 * A window that adds up five amount fields and shows how many of them are non-zero along with
 * their formatted total. On OK it copies that total into the MibelixText assigned to txtBox and
 * sets Result. Closing is turned into hiding, so the same instance can be shown again.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Mibelix.Banco;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.WpfControls;

namespace Mibelix.Banco.WpfControls
{
  /// <summary>
  /// Interaction logic for FrmRechnungen.xaml
  /// </summary>
  public partial class frmRechnungen : Window
  {
    public bool Result
    {
      get;
      set;
    }

    /// <summary>
    /// Must be assigned before OK is clicked, because btnOK_Click writes the total into it.
    /// </summary>
    public MibelixText txtBox
    {
      get;
      set;
    }

    public frmRechnungen()
    {
      InitializeComponent();
      Owner = Global.Owner;
      this.Background = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.INNENFLAECHE);
    }

    private void btnOK_Click(object sender, RoutedEventArgs e)
    {
      Result = true;
      txtBox.Text = txtSumme.Text;
      Hide();
    }

    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
      Hide();
    }

    private void txtBetrag_Changed()
    {
      BerechneSumme();
    }

    /// <summary>
    /// Only non-zero fields are counted, so amounts of 10, 0, 5.5, 0 and 0 give a total of 15.5 and
    /// a count of 2.
    /// </summary>
    private void BerechneSumme()
    {
      int x = 0;
      double zwSumme = txtBetrag1.Betrag;
      zwSumme += txtBetrag2.Betrag;
      zwSumme += txtBetrag3.Betrag;
      zwSumme += txtBetrag4.Betrag;
      zwSumme += txtBetrag5.Betrag;
      if (txtBetrag1.Betrag != 0) x++;
      if (txtBetrag2.Betrag != 0) x++;
      if (txtBetrag3.Betrag != 0) x++;
      if (txtBetrag4.Betrag != 0) x++;
      if (txtBetrag5.Betrag != 0) x++;

      txtAnzahl.Text = x.ToString();
      txtSumme.Text = MibelixProcs.Betrag2String(zwSumme);
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
        Hide();
        e.Cancel = true;
    }

  }
}
