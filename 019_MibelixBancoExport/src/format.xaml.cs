/*
 * Lets the user pick the export file format and its options on a WPF wizard page, and keeps that
 * choice in shared static fields on Global (gFormat, gBancoPathFlag, gOFXVersion, gCAMTVersion,
 * gTrennzeichen, gbQIFFormat) for the rest of the export. Each format radio button's Checked
 * handler sets the format, chooses the path setting, shows or collapses the "Felder" page, calls
 * SetExportPath and enables only the option controls that format uses. GetFormat packs the choice
 * into a string of the format number, a NUL character and one option. SetFormat reads that string
 * back and runs the matching handler. ShowFormats, called from OnLoad, hides formats that do not
 * apply to the current Global.gExport.
 */
namespace Mibelix.Banco.Export
{
  using System;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Markup;

  /// <summary>
  /// Interaction logic for Format.xaml
  /// </summary>
  public partial class Format : Wizard.MibelixWizardPage, IComponentConnector
  {
    public Format()
    {
      InitializeComponent();
      // CSV is the default, so GetFormat yields a CSV string even if no radio button has been
      // checked yet.
      Global.gFormat = Global.eFormat.CSV;
    }

    /// <summary>
    /// Grid
    /// </summary>
    public System.Windows.Controls.Grid GetGrid()
    {
      return this.grd;
    }

    /// <summary>
    /// OnLoad
    /// </summary>
    public override bool OnLoad()
    {
      ShowFormats();
      return true;
    }

    /// <summary>
    /// Plausi
    /// </summary>
    public override bool Plausi()
    {
      Global.gfrmExport.d.SetExtension(false);
      // Stores the separator chosen in cboTrenn so other code can read it from
      // Global.gTrennzeichen.
      Global.gTrennzeichen = GetTrennzeichen();
      return true;
    }

    /// <summary>
    /// OnWizardBackClick
    /// </summary>
    public void OnWizardBackClick()
    {
    }

    /// <summary>
    /// OnWizardForwardClick
    /// </summary>
    public void OnWizardForwardClick()
    {
    }

    /// <summary>
    /// GetFormat
    /// </summary>
    public string GetFormat()
    {
      // The string is the numeric enum value followed by a NUL separator. SetFormat turns the
      // number back into a format through the codes 1, 3, 4, 5, 6, 8 and 9, so a saved string only
      // round-trips if eFormat's values match those codes.
      string returnValue = ((int)Global.gFormat).ToString() + '\0';

      switch (Global.gFormat)
      {
        case Global.eFormat.CSV:
          returnValue += this.cboTrenn.Text;
          break;
        case Global.eFormat.OFX:
          returnValue += this.cboOFXVersion.Text;
          break;
        case Global.eFormat.CAMT:
          returnValue += this.cboCAMTVersion.Text;
          break;
        // DATEV always stores ";" as its option, whatever cboTrenn shows.
        case Global.eFormat.DATEV:
          returnValue += ";";
          break;
        // XLS, MT940, QIF and any other format without a case get no option, so the string ends
        // with the NUL, and Split then gives an empty second part.
        case Global.eFormat.XLS:
          break;
      }
      return returnValue;
    }

    /// <summary>
    /// SetFormat
    /// </summary>
    public void SetFormat(string sFormat)
    {
      // f[0] is the format number. f[1] exists only if the string has a NUL, so the OFX and CAMT
      // branches check f.Length before reading it.
      string[] f = sFormat.Split('\0');

      // Convert.ToInt16 throws on an empty or non-numeric first part. A number with no case leaves
      // the format and the controls as they are.
      switch (Convert.ToInt16(f[0]))
      {
        case 1:
          Global.gFormat = Global.eFormat.CSV;
          this.rbCSV.IsChecked = true;
          // The handler is called directly because WPF raises Checked only when IsChecked changes.
          // If the button were already checked, its side effects would otherwise not run.
          rbCSV_Checked(null, null);
          break;

        case 4:
          Global.gFormat = Global.eFormat.MT940;
          this.rbMT940.IsChecked = true;
          rbMT940_Checked(null, null);
          break;

        case 3:
          Global.gFormat = Global.eFormat.QIF;
          this.rbQIF.IsChecked = true;
          rbQIF_Checked(null, null);
          break;

        case 5:
          Global.gFormat = Global.eFormat.OFX;
          this.rbOFX.IsChecked = true;
          // Maps the saved OFX version to a combo index: "200" gives 1, "202" gives 2 and anything
          // else gives 0. The index is set before rbOFX_Checked so that the handler copies the
          // restored version into gOFXVersion.
          if (f.Length > 1)
          {
            switch (f[1])
            {
              case "200":
                cboOFXVersion.SelectedIndex = 1;
                break;
              case "202":
                cboOFXVersion.SelectedIndex = 2;
                break;
              default:
                cboOFXVersion.SelectedIndex = 0;
                break;
            }
          }
          rbOFX_Checked(null, null);
          break;

        case 6:
          Global.gFormat = Global.eFormat.DATEV;
          this.rbDatev.IsChecked = true;
          rbDatev_Checked(null, null);
          break;

        case 8:
          Global.gFormat = Global.eFormat.CAMT;
          this.rbCAMT.IsChecked = true;
          // "053.001.08" selects index 1 and any other saved CAMT version falls back to index 0.
          // As with OFX, this happens before the handler reads the selected item.
          if (f.Length > 1)
          {
            switch (f[1])
            {
              case "053.001.08":
                cboCAMTVersion.SelectedIndex = 1;
                break;
              default:
                cboCAMTVersion.SelectedIndex = 0;
                break;
            }
          }
          rbCAMT_Checked(null, null);
          break;

        case 9:
          Global.gFormat = Global.eFormat.XLS;
          this.rbXLS.IsChecked = true;
          rbXLS_Checked(null, null);
          break;
      }
    }


    /// <summary>
    /// GetTrennzeichen
    /// </summary>
    public string GetTrennzeichen()
    {
      // "Tabulator" becomes a tab character. Any other entry is cut to its first character, so ";"
      // stays ";". Empty text makes Substring throw.
      if (this.cboTrenn.Text == "Tabulator")
        return "\t";
      else
        return this.cboTrenn.Text.Substring(0, 1);
    }

    /// <summary>
    /// ShowFormats
    /// </summary>
    public void ShowFormats()
    {
      // Umsätze shows every format, and Kategorien shows only QIF and its date grid. Empfänger and
      // Depot hide all of them, so only CSV stays, because it is never touched here. Hidden keeps
      // each control's layout space, unlike Collapsed. An eExport value with no case leaves
      // visibility unchanged.
      switch (Global.gExport)
      {
        case Global.eExport.Umsätze:
          rbQIF.Visibility = Visibility.Visible;
          grdQIFDatum.Visibility = Visibility.Visible;
          rbMT940.Visibility = Visibility.Visible;
          rbDatev.Visibility = Visibility.Visible;
          rbCAMT.Visibility = Visibility.Visible;
          cboCAMTVersion.Visibility = Visibility.Visible;
          rbOFX.Visibility = Visibility.Visible;
          cboOFXVersion.Visibility = Visibility.Visible;
          rbXLS.Visibility = Visibility.Visible;
          break;
        case Global.eExport.Empfänger:
          rbQIF.Visibility = Visibility.Hidden;
          grdQIFDatum.Visibility = Visibility.Hidden;
          rbMT940.Visibility = Visibility.Hidden;
          rbDatev.Visibility = Visibility.Hidden;
          rbCAMT.Visibility = Visibility.Hidden;
          cboCAMTVersion.Visibility = Visibility.Hidden;
          rbOFX.Visibility = Visibility.Hidden;
          cboOFXVersion.Visibility = Visibility.Hidden;
          rbXLS.Visibility = Visibility.Hidden;
          break;
        case Global.eExport.Kategorien:
          rbQIF.Visibility = Visibility.Visible;
          grdQIFDatum.Visibility = Visibility.Visible;
          rbMT940.Visibility = Visibility.Hidden;
          rbDatev.Visibility = Visibility.Hidden;
          rbCAMT.Visibility = Visibility.Hidden;
          cboCAMTVersion.Visibility = Visibility.Hidden;
          rbOFX.Visibility = Visibility.Hidden;
          cboOFXVersion.Visibility = Visibility.Hidden;
          rbXLS.Visibility = Visibility.Hidden;
          break;
        case Global.eExport.Depot:
          rbQIF.Visibility = Visibility.Hidden;
          grdQIFDatum.Visibility = Visibility.Hidden;
          rbMT940.Visibility = Visibility.Hidden;
          rbDatev.Visibility = Visibility.Hidden;
          rbCAMT.Visibility = Visibility.Hidden;
          cboCAMTVersion.Visibility = Visibility.Hidden;
          rbOFX.Visibility = Visibility.Hidden;
          cboOFXVersion.Visibility = Visibility.Hidden;
          rbXLS.Visibility = Visibility.Hidden;
          break;
      }
    }

    /// <summary>
    /// EnableFormats
    /// </summary>
    public void EnableFormats()
    {
      // Each button is enabled only if Option.BralaLia.IsAllowed approves the given function. OFX
      // and XLS are checked against the QIF function. CSV and MT940 are not changed here.
      this.rbQIF.IsEnabled = Option.BralaLia.IsAllowed(Option.BralaLia.mibelixFunctions.QIF, false);
      this.rbDatev.IsEnabled = Option.BralaLia.IsAllowed(Option.BralaLia.mibelixFunctions.DATEV, false);
      this.rbCAMT.IsEnabled = Option.BralaLia.IsAllowed(Option.BralaLia.mibelixFunctions.CAMT, false);
      this.rbOFX.IsEnabled = Option.BralaLia.IsAllowed(Option.BralaLia.mibelixFunctions.QIF, false);
      this.rbXLS.IsEnabled = Option.BralaLia.IsAllowed(Option.BralaLia.mibelixFunctions.QIF, false);
    }

    /// <summary>
    /// rbCSV.Checked
    /// </summary>
    private void rbCSV_Checked(object sender, RoutedEventArgs e)
    {
      // step records the last stage reached, so the error box names where the exception happened.
      // The exception is shown and not rethrown.
      string step = "Start";
      try
      {
        // Returns before changing any state when the export form is not yet set. The other Checked
        // handlers have no such check.
        if (Global.gfrmExport == null)
          return;
        Global.gFormat = Global.eFormat.CSV;
        // Every handler that sets gBancoPathFlag does so before calling SetExportPath.
        Global.gBancoPathFlag = Option.BralaLia.mibelixSettings.XF_MibelixUmsatzCSVExportPath;
        step = "Wizard";

        // Only CSV and XLS show the "Felder" page. The other formats collapse it.
        Global.gfrmExport.wiz.Visible("Felder", Visibility.Visible);
        step = "SetExportPath";

        Global.gfrmExport.SetExportPath();
        step = "ShowCheckBoxes";

        Global.gfrmExport.d.ShowCheckBoxes(false);
        step = "Datum";

        // Across the handlers, the QIF date grid is enabled only for QIF, and the separator combo
        // only for CSV.
        this.grdQIFDatum.IsEnabled = false;
        step = "CBO";

        this.cboTrenn.IsEnabled = true;
      }
      catch (Exception ex)
      {
        MessageBox.Show("rbCSV_Checked: " + step, ex.ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    /// <summary>
    /// rbMT940.Checked
    /// </summary>
    private void rbMT940_Checked(object sender, RoutedEventArgs e)
    {
      Global.gFormat = Global.eFormat.MT940;
      Global.gBancoPathFlag = Option.BralaLia.mibelixSettings.XF_MibelixUmsatzMT940ExportPath;
      Global.gfrmExport.wiz.Visible("Felder", Visibility.Collapsed);
      Global.gfrmExport.SetExportPath();
      Global.gfrmExport.d.ShowCheckBoxes(false);
      this.grdQIFDatum.IsEnabled = false;
      this.cboTrenn.IsEnabled = false;
    }

    /// <summary>
    /// rbQIF.Checked
    /// </summary>
    private void rbQIF_Checked(object sender, RoutedEventArgs e)
    {
      Global.gFormat = Global.eFormat.QIF;
      Global.gBancoPathFlag = Option.BralaLia.mibelixSettings.XF_MibelixUmsatzQIFExportPath;
      Global.gfrmExport.wiz.Visible("Felder", Visibility.Collapsed);
      Global.gfrmExport.SetExportPath();
      Global.gfrmExport.d.ShowCheckBoxes(false);
      this.grdQIFDatum.IsEnabled = true;
      this.cboTrenn.IsEnabled = false;
    }

    /// <summary>
    /// rbOFX.Checked
    /// </summary>
    private void rbOFX_Checked(object sender, RoutedEventArgs e)
    {
      Global.gFormat = Global.eFormat.OFX;
      // For exports other than Umsätze, OFX changes only gFormat and the ShowCheckBoxes call. The
      // path, the version and the enabled controls keep their earlier values.
      if (Global.gExport == Global.eExport.Umsätze)
      {
        Global.gfrmExport.wiz.Visible("Felder", Visibility.Collapsed);
        Global.gBancoPathFlag = Option.BralaLia.mibelixSettings.XF_MibelixUmsatzOFXExportPath;
        Global.gfrmExport.SetExportPath();
        // Casting SelectedItem to ComboBoxItem and reading Content throws if nothing is selected.
        ComboBoxItem cbi = (ComboBoxItem)this.cboOFXVersion.SelectedItem;
        Global.gOFXVersion = cbi.Content.ToString();
        this.grdQIFDatum.IsEnabled = false;
        this.cboTrenn.IsEnabled = false;
      }
      Global.gfrmExport.d.ShowCheckBoxes(false);
    }

    /// <summary>
    /// rbDatev.Checked
    /// </summary>
    private void rbDatev_Checked(object sender, RoutedEventArgs e)
    {
      Global.gFormat = Global.eFormat.DATEV;
      if (Global.gExport == Global.eExport.Umsätze)
      {
        Global.gfrmExport.wiz.Visible("Felder", Visibility.Collapsed);
        Global.gBancoPathFlag = Option.BralaLia.mibelixSettings.XF_MibelixUmsatzDATEVExportPath;
        Global.gfrmExport.SetExportPath();
        this.grdQIFDatum.IsEnabled = false;
        this.cboTrenn.IsEnabled = false;
      }
      Global.gfrmExport.d.ShowCheckBoxes(false);
    }

    /// <summary>
    /// rbQIFMM.Checked
    /// </summary>
    private void rbQIFMM_Checked(object sender, RoutedEventArgs e)
    {
      // gbQIFFormat is false for the MM radio button and true for the TT one.
      Global.gbQIFFormat = false;
    }

    /// <summary>
    /// rbQIFTT.Checked
    /// </summary>
    private void rbQIFTT_Checked(object sender, RoutedEventArgs e)
    {
      Global.gbQIFFormat = true;
    }

    /// <summary>
    /// rbCAMT.Checked
    /// </summary>
    private void rbCAMT_Checked(object sender, RoutedEventArgs e)
    {
      Global.gFormat = Global.eFormat.CAMT;
      // Copies the selected CAMT version into gCAMTVersion before the path is set. With no
      // selection, cbi is null and the next line throws.
      ComboBoxItem cbi = (ComboBoxItem)this.cboCAMTVersion.SelectedItem;
      Global.gCAMTVersion = cbi.Content.ToString();
      Global.gfrmExport.wiz.Visible("Felder", Visibility.Collapsed);
      Global.gBancoPathFlag = Option.BralaLia.mibelixSettings.XF_MibelixUmsatzCAMTExportPath;
      Global.gfrmExport.SetExportPath();
      Global.gfrmExport.d.ShowCheckBoxes(true);
      this.grdQIFDatum.IsEnabled = false;
      this.cboTrenn.IsEnabled = false;
    }

    /// <summary>
    /// cboOFXVersion.SelectionChanged
    /// </summary>
    private void cboOFXVersion_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Keeps gOFXVersion in step with the combo, including when SetFormat changes SelectedIndex.
      // WPF raises SelectionChanged only when the selection actually changes.
      ComboBoxItem cbi = (ComboBoxItem)this.cboOFXVersion.SelectedItem;
      Global.gOFXVersion = cbi.Content.ToString();
    }

    /// <summary>
    /// cboCAMTVersion.SelectionChanged
    /// </summary>
    private void cboCAMTVersion_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Like the OFX handler, this keeps gCAMTVersion current whenever the CAMT combo selection
      // changes.
      ComboBoxItem cbi = (ComboBoxItem)this.cboCAMTVersion.SelectedItem;
      Global.gCAMTVersion = cbi.Content.ToString();
    }

    /// <summary>
    /// rbXLS.Checked
    /// </summary>
    private void rbXLS_Checked(object sender, RoutedEventArgs e)
    {
      // XLS shows the "Felder" page like CSV but does not call ShowCheckBoxes, so the setting left
      // by the previous handler stays in effect.
      Global.gFormat = Global.eFormat.XLS;
      Global.gfrmExport.wiz.Visible("Felder", Visibility.Visible);
      Global.gBancoPathFlag = Option.BralaLia.mibelixSettings.XF_MibelixUmsatzXLSExportPath;
      Global.gfrmExport.SetExportPath();
      this.grdQIFDatum.IsEnabled = false;
      this.cboTrenn.IsEnabled = false;
    }
  } // Class
} // Namespace
