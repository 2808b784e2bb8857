/*
 * Runs the preview page of the Sammellauf wizard. SetOptions shows or hides the option checkboxes
 * by mode and the Online flag. Plausi copies the visible options into Global flags and saves
 * through Berechnung.SaveSammel. Choosing a row recomputes that row's projected account balance.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Sammellauf
{
  public partial class Vorschau : Wizard.MibelixWizardPage
  {
    public Vorschau()
    {
      InitializeComponent();
    }
    public Grid GetGrid()
    {
      return grd;
    }
    public override bool Plausi()
    {
      // Each flag is true only if its checkbox is checked and visible, so options hidden by
      // SetOptions stay false.
      Global.bSammelVerwaltung = chkSAV.IsChecked == true && chkSAV.Visibility == Visibility.Visible;
      Global.bBegleit = chkBegleit.IsChecked == true && chkBegleit.Visibility == Visibility.Visible;
      return Berechnung.SaveSammel(chkAsSent.IsChecked == true);
    }
    public override bool OnLoad()
    {
      return true;
    }
    public void SetOptions(bool Online)
    {
      if (Global.gModus == Global.eModus.modSammel)
      {
        // Hidden keeps the space in the layout, while Collapsed in the Online branch removes it;
        // that branch also collapses chkOverwrite.
        chkSAV.Visibility = Visibility.Hidden;
        chkBegleit.Visibility = Visibility.Hidden;
        chkAsSent.Visibility = Visibility.Hidden;
      }
      else if (Online == true)
      {
        chkBegleit.Visibility = Visibility.Collapsed;
        chkAsSent.Visibility = Visibility.Collapsed;
        chkOverwrite.Visibility = Visibility.Collapsed;
      }
      else
      {
        chkBegleit.Visibility = Visibility.Visible;
        chkAsSent.Visibility = Visibility.Visible;
      }
    }
    public int KontoID(int iRow)
    {
      // Items must be clsVorschau objects, and iRow must be a valid grid index.
      clsVorschau oLine = (clsVorschau)grdSammel.Items[iRow];
      return (int)oLine.GetID;
    }
    private void cboKonto_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      clsVorschau item = (clsVorschau)grdSammel.SelectedItem;
      if (item != null)
      {
        int iAccountID = item.GetID;
        double eSaldo = MibelixProcs.BetragWert(Global.gKonten.ItemByID(iAccountID).Saldo);
        // With gGutLas 0 the amount is subtracted: for Saldo 100 and Betrag 30, Stand becomes 70;
        // any other value gives 130.
        if (Global.gGutLas == 0)
          item.Stand = MibelixProcs.FormatBetragOut(eSaldo - MibelixProcs.BetragWert(item.Betrag));
        else
          item.Stand = MibelixProcs.FormatBetragOut(eSaldo + MibelixProcs.BetragWert(item.Betrag));
        // The item is put back at its index so the grid shows the new Stand.
        grdSammel.Items[grdSammel.SelectedIndex] = item; // UI aktualisieren
      }
    }
  }
}
