/*
 * Wizard page for the evaluation period, chosen either through the Bereich control or through two
 * date pickers. Plausi checks the choice and writes Global.Bereich, Von, Bis and Bereiche. It then
 * loads the uncategorised bookings. If none are found, it moves the wizard past the Umsätze step
 * and disables that step's button.
 */
using System;
using System.Windows;
using AFR = Mibelix.Banco.Globals;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Budgetlauf
{
  public partial class Zeitraum : MibelixWizardPage
  {
    bool _skipPlausi = false;

    public Zeitraum()
    {
      InitializeComponent();
    }

    #region Felder

    public System.Windows.Controls.Grid GetGrid()
    {
      return grd;
    }

    #endregion
    public override bool OnLoad()
    {
      return true;
    }

    public override bool Plausi()
    {
      if (_skipPlausi)
        return true;
      bool bAlle = false;
      if (rbBereich.IsChecked == true)
      {
         // The range "alle" switches loading to all uncategorised bookings without a date limit.
         bAlle = (ctlBereich.Bereich == "alle");
        ctlBereich.CurrentMonth = (bool)chkThisMonth.IsChecked;
        Global.Bereich = ctlBereich.Bereich;
        Global.Von = ctlBereich.DatumVonAsDate;
        Global.Bis = ctlBereich.DatumBisAsDate;
      }
      else
      {
        // Custom dates clear Global.Bereich, so only Von and Bis describe the period.
        Global.Bereich = "";
        // Rejects the range if no date has been picked in either picker.
        if (!dtVon.SelectedDate.HasValue || !dtBis.SelectedDate.HasValue)
        {
          MessageBox.Show("Ungültiges Zeitraum!", "Automatische Budgetlauf", MessageBoxButton.OK, MessageBoxImage.Warning);
          return false;
        }
        Global.Von = dtVon.SelectedDate.Value;
        Global.Bis = dtBis.SelectedDate.Value;
        
      }
      // Counts calendar months inclusively and ignores the day: 15 Jan to 3 Mar of one year gives
      // 3 - 1 = 2, plus 1 = 3. It is set before the check below, so it changes even when the range
      // is rejected.
      Global.Bereiche = DateDiff("m", Global.Von, Global.Bis) + 1;
      // Equal dates are rejected as well as reversed ones.
      if (Global.Von >= Global.Bis)
      {
        MessageBox.Show("Ungültiges Zeitraum!", "Automatische Budgetlauf", MessageBoxButton.OK, MessageBoxImage.Warning);
        return false;
      }
      Global.frm.u.ShowUnkategorisierteUmsaetze(bAlle);
      if (!Global.bHasUnkategorisierteUmsaetze)
      { // Umsätze-Tab überspringen
        // While the wizard moves on, any Plausi call returns true at once; the flag is cleared
        // afterwards so later checks run normally.
        _skipPlausi = true;
        // nur logisches Umschalten       
        Global.frm.wiz.WeiterClick();
        // Button des Schrittes sperren
        Global.frm.wiz.Enable(2, false);
        _skipPlausi = false;
      }
      else
       // Button des Schrittes freigeben
        Global.frm.wiz.Enable(2, true);

      return true;
    }

    /// <summary>
    /// "m" gives the difference in month numbers, "d" the rounded total days and "y" the difference
    /// in years; any other unit returns 0.
    /// </summary>
    private int DateDiff(string Einheit, DateTime von, DateTime bis)
    {
      int iReturn = 0;
      switch (Einheit)
      {
        case "m":
          iReturn = ((bis.Year - von.Year) * 12) + bis.Month - von.Month;
          break;
        case "d":
          iReturn = Convert.ToInt32((bis - von).TotalDays);
          break;

        case "y":
          iReturn = bis.Year - von.Year;
          break;

      }
      return iReturn;
    }

    private void dtVon_LostFocus(object sender, RoutedEventArgs e)
    {
      
    }

    private void dtBis_LostFocus(object sender, RoutedEventArgs e)
    {
     
    }

    /// <summary>
    /// Picking a date in either picker checks rbVon, so Plausi takes the custom-date path; a change
    /// in the Bereich control checks rbBereich instead.
    /// </summary>
    private void dtVon_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      rbVon.IsChecked = true;
    }

    private void dtBis_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      rbVon.IsChecked = true;
    }

    private void ctlBereich_SelectionChanged()
    {
      rbBereich.IsChecked = true;
    }
  }
}
