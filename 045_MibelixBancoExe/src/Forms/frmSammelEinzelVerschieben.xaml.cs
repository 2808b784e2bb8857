/*
 * Modal dialog that moves marked single orders either into a new collective order or into an
 * existing one picked from a combo box. The radio handlers set the option code (0 new, 1 existing)
 * and enable the combo only for the existing case. Choosing a combo entry stores its ID and checks
 * that option, and on OK the caller reads Option and SammelID.
 */
using System.Windows;
using System.Windows.Controls;

using Mibelix;
using Mibelix.Banco;
using Mibelix.Banco.Option;
using Mibelix.Banco.Db;
using Mibelix.Banco.Controls;

namespace Mibelix.Banco.Exe.Forms
{
  /// <summary>
  /// Interaktionslogik für frmSammelEinzelVerschieben.xaml
  /// </summary>
  public partial class frmSammelEinzelVerschieben : Window
  {
    private string mInfo = "";
    private bool mbGutschrift = true;
    private int mOption = 0;
    private int mSammelID = 0;
    /// <summary>
    /// Becomes true in Window_Loaded, so events fired while Init fills and preselects the combo
    /// change neither the option nor the ID.
    /// </summary>
    private bool mLoaded = false;

    public frmSammelEinzelVerschieben()
    {
      InitializeComponent();
      Init();
    }

    public frmSammelEinzelVerschieben(string sInfo, bool bGutschrift)
    {
      InitializeComponent();

      // Only this constructor sets the background colours.
      Background = BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.Mibelix10_04_Hintergrund);
      tbUnten.Background = Background;

      mInfo = sInfo;
      mbGutschrift = bGutschrift;
      Init();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      mLoaded = true;
    }

    /// <summary>
    /// Welche Option wurde ausgewählt
    /// </summary>
    public int Option
    {
      get { return mOption; }
      set { mOption = value; }
    }

    /// <summary>
    /// Wenn eine bestehende Sammel zugewiesen werden soll
    /// </summary>
    public int SammelID
    {
      get { return mSammelID; }
      set { mSammelID = value; }
    }

    private void Init()
    {
      Owner = Global.MainWin;

      clsSammel.FillSammelCbo(cbSammel, mbGutschrift, 0);
      cbSammel.IsEnabled = false;

      // With no existing collective orders, that option cannot be chosen.
      if (cbSammel.Items.Count == 0)
        rbSammel.IsEnabled = false;
      else
        cbSammel.SelectedIndex = 0;

      if (mInfo != "")
        head.Title = mInfo;
      else
        head.Title = "Möchten Sie die markierte Einzelaufträge:";

      tbUnten.Add("OK", "ok");
      tbUnten.Add("Abbrechen", "cancel");
    }

    private void tbUnten_Click(string key)
    {
      switch (key)
      {
        case "ok":

          // For an existing collective order, the ID is read again from the selected item's Tag,
          // here as a boxed int, and replaces the value stored by the selection handler.
          if (mOption == 1)
          {
            ComboBoxItem item = (ComboBoxItem)cbSammel.SelectedItem;
            mSammelID = (int)item.Tag;
          }


          DialogResult = true;
          break;
        case "cancel":
          Close();
          break;

      }
    }

    private void rbSammel_Checked(object sender, RoutedEventArgs e)
    {
      if (!mLoaded) return;
      mOption = 1;
      cbSammel.IsEnabled = true;
    }

    private void rbNewSammel_Checked(object sender, RoutedEventArgs e)
    {
      if (!mLoaded) return;
      mOption = 0;
      cbSammel.IsEnabled = false;
    }

    private void cbSammel_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (!mLoaded) return;

      ComboBoxItem cbItem = cbSammel.SelectedItem as ComboBoxItem;

      // If the Tag does not parse, mSammelID becomes 0.
      int.TryParse(cbItem.Tag.ToString(), out mSammelID);

      rbSammel.IsChecked = true;
    }
  }
}
