/*
 * Drives the first page of the Sammellauf wizard: it prepares the group list, date and order name,
 * and checks the page before moving on. Plausi behaves differently by Global.gModus: in modSammel
 * it runs clsLauf.DoSammellauf and returns that result, otherwise it requires a name and stores
 * the repeat choice in Global.bWiederholen.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Sammellauf
{
  public partial class Start : Wizard.MibelixWizardPage
  {
    public Start()
    {
      InitializeComponent();
    }
    public Grid GetGrid()
    {
      return grd;
    }
    public override bool Plausi()
    {
      if (Global.gModus == Global.eModus.modSammel)
      {
        return clsLauf.DoSammellauf();
      }
      else
      {
        if (txtName.Text.Trim() == "")
        {
          // An empty or blank name blocks the page and shows a warning.
          MessageBox.Show("Bitte geben Sie den Namen des Sammelauftrags ein!", "Sammelauftrag erstellen", MessageBoxButton.OK, MessageBoxImage.Warning);
          return false;
        }
        else
        {
          // The repeat flag counts only when the checkbox is visible, so a checked but hidden box
          // leaves it false.
          Global.bWiederholen = chkRepeat.IsChecked == true && chkRepeat.Visibility == Visibility.Visible;
          return true;
        }
      }
    }
    public override bool OnLoad()
    {
      return true;
    }
    public void FillGroups()
    {
      ComboBoxItem li = new ComboBoxItem();
      // Tag -1 marks the "alle Gruppen" entry, which is added first so that selecting index 0
      // picks it.
      li.Tag = -1;
      li.Content = "alle Gruppen";
      cboGroup.Items.Add(li);
      // Only groups with Typ = -1 are listed, each tagged with its ID.
      RecordSet rs = new RecordSet("Select * from Gruppen where Typ = -1", Global.gDB);
      rs.MoveFirst();
      while (rs.EOF == false)
      {
        li = new ComboBoxItem();
        li.Tag = rs.GetLong("ID");
        li.Content = rs.GetValue("Name");
        cboGroup.Items.Add(li);
        rs.MoveNext();
      }
      rs.Close();
      cboGroup.SelectedIndex = 0;
    }
    public void SetDate()
    {
      dt.SelectedDate = dt.DisplayDate;
    }
    public void SetSammelName()
    {
      if (Global.gModus == Global.eModus.modSammel)
      {
        // In modSammel the name comes from Global.gSammelName and is locked.
        txtName.Text = Global.gSammelName;
        txtName.IsEnabled = false;
      }
      else
        txtName.Text = ("Sammellauf_" + MibelixProcs.ConvDate2Hbci(System.DateTime.Now));
    }
    private void chkRepeat_Click(object sender, RoutedEventArgs e)
    {
      // Unlike Plausi, this ignores visibility; Plausi later sets the flag again.
      Global.bWiederholen = (bool)chkRepeat.IsChecked;
    }
  }
}
