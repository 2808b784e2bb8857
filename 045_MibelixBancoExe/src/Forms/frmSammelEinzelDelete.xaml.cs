/*
 * Modal dialog that asks what should happen to single orders of a collective order and returns the
 * choice through Option and SammelID. A constructor stores the credit/debit flag, the
 * multi-selection flag or the ID of a whole collective order. Init then labels the radio buttons
 * for that case, fills the combo of existing collective orders, hides rows that do not apply and
 * shrinks the window to match. On OK the checked radio button is mapped to an option code, while
 * the handlers keep the combo's enabled state in step with the selection.
 */
using System;
using System.Linq;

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
  /// Interaktionslogik für frmSammelEinzelDelete.xaml
  /// </summary>
  public partial class frmSammelEinzelDelete : Window
  {
    /// <summary>
    /// Option code set on OK: 0 delete, 1 convert to single orders, 2 new collective order, 3
    /// existing collective order, 4 instant transfer, -1 when nothing is checked.
    /// </summary>
    private int mOption = 0;
    private int mSammelID = 0;
    /// <summary>
    /// A nonzero value switches Init to the whole-collective-order wording and is passed on to
    /// FillSammelCbo.
    /// </summary>
    private int mDelSammelID = 0;
    private bool mbGutschrift = true;
    private bool mbMulti = false;
    /// <summary>
    /// Becomes true in Window_Loaded, so the handlers ignore events raised while Init is still
    /// setting up the controls, such as the SelectedIndex assignment.
    /// </summary>
    private bool mLoaded = false;

    public frmSammelEinzelDelete()
    {
      InitializeComponent();
      Init();
    }

    public frmSammelEinzelDelete(bool bGutschrift = true, bool bMulti = false)
    {
      InitializeComponent();
      mbGutschrift = bGutschrift;
      mbMulti = bMulti;
      Init();
    }

    /// <summary>
    /// The fields are set before Init because Init reads them to choose the labels and which rows
    /// to show.
    /// </summary>
    public frmSammelEinzelDelete(bool bGutschrift, int ID)
    {
      InitializeComponent();
      mbGutschrift = bGutschrift;
      mbMulti = false;
      mDelSammelID = ID;
      Title = "Sammelauftrag löschen";
      Width = 540;
      Init();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      mLoaded = true;
    }

    private void Init()
    {
      Background = BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.Mibelix10_04_Hintergrund);

      tbUnten.Background = Background;

      Owner = Global.MainWin;

      cbSammel.IsEnabled = false;

      // Counts the rows hidden from the default layout; each hidden row takes 22 units off the
      // window height.
      int tmp = 0;

      // The instant transfer option is shown only when mbGutschrift is true.
      rbEchtzeit.Visibility = mbGutschrift ? Visibility.Visible : Visibility.Collapsed;

      if (mDelSammelID != 0)
      {
        rbdel.Content = "Alle Einzelaufträge des Sammelauftrags löschen";
        rbAuftrag.Content = mbGutschrift ? "Alle Einzelaufträge des Sammelauftrags in Einzelüberweisungen umwandeln" : "Alle Einzelaufträge des Sammelauftrags in Einzellastschriften umwandeln";
        rbEchtzeit.Content = "Alle Einzelaufträge in Echtzeitüberweisungen umwandeln";
        rbNewSammel.Visibility = Visibility.Collapsed;
        rbSammel.Content = "Alle Einzelaufträge des Sammelauftrags einem vorhandenen Sammelauftrag hinzufügen";
        // One row, for the hidden rbNewSammel.
        tmp += 1;
      }
      else if (mbMulti)
      {
        rbdel.Content = "Markierte Einzelaufträge aus dem Sammelauftrag löschen";
        rbAuftrag.Content = mbGutschrift ? "Markierte Einzelaufträge in Einzelüberweisungen umwandeln" : "Markierte Einzelaufträge in Einzellastschriften umwandeln";
        rbEchtzeit.Content = "Markierte Einzelaufträge in Echtzeitüberweisungen umwandeln";
        rbNewSammel.Content = "Markierte Einzelaufträge einem neuen Sammelauftrag hinzufügen";
        rbSammel.Content = "Markierte Einzelaufträge einem vorhandenen Sammelauftrag hinzufügen";
      }
      else
      {
        rbdel.Content = "Markierten Einzelauftrag aus dem Sammelauftrag löschen";
        rbAuftrag.Content = mbGutschrift ? "Markierten Einzelauftrag in Einzelüberweisung umwandeln" : "Markierten Einzelauftrag in Einzellastschrift umwandeln";
        rbEchtzeit.Content = "Markierten Einzelauftrag in Echtzeitüberweisung umwandeln";
        rbNewSammel.Content = "Markierten Einzelauftrag einem neuen Sammelauftrag hinzufügen";
        rbSammel.Content = "Markierten Einzelauftrag einem vorhandenen Sammelauftrag hinzufügen";
      }

      clsSammel.FillSammelCbo(cbSammel, mbGutschrift, mDelSammelID);

      if (cbSammel.Items.Count < 1)
      {
        rbSammel.Visibility = Visibility.Collapsed;
        cbSammel.Visibility = Visibility.Collapsed;
        // Two rows, for the radio button and the combo.
        tmp += 2;
      }
      else cbSammel.SelectedIndex = 0;

      if (rbEchtzeit.Visibility != Visibility.Visible)
        tmp++;

      if (tmp > 0)
      {
        // Example: a debit in whole-order mode with no existing collective orders gives tmp = 1 +
        // 2 + 1 = 4, so the height drops by 88.
        Height -= (tmp * 22);
      }

      tbUnten.Add("OK", "ok");
      tbUnten.Add("Abbrechen", "cancel");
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

    private void tbUnten_Click(string key)
    {
      switch (key)
      {
        case "ok":
          // The first checked radio button in this order decides the result, and -1 is used if
          // none is checked.
          if (rbdel.IsChecked.Value) mOption = 0;
          else if (rbAuftrag.IsChecked.Value) mOption = 1;
          else if (rbEchtzeit.IsChecked.Value) mOption = 4;
          else if (rbNewSammel.IsChecked.Value)
          {
            // SammelID is set to -1 for this option instead of a combo value.
            mOption = 2; mSammelID = -1;
          }
          else if (rbSammel.IsChecked.Value)
          {
            mOption = 3;
            ComboBoxItem item = (ComboBoxItem)cbSammel.SelectedItem;
            // The selected item's Tag holds the ID; if it does not parse, TryParse sets SammelID
            // to 0.
            int.TryParse(item.Tag.ToString(), out mSammelID);
          }
          else
            mOption = -1;

          // Setting DialogResult closes the modal window and makes ShowDialog return true; cancel
          // closes without setting it, so ShowDialog returns false.
          DialogResult = true;
          break;
        case "cancel":
          Close();
          break;
      }
    }

    private void rbAuftrag_Checked(object sender, RoutedEventArgs e)
    {
      // Skipped before load and when the combo is empty, since the combo is then hidden.
      if (!mLoaded || cbSammel.Items.Count < 1) return;
      cbSammel.IsEnabled = false;
    }

    private void rbEchtzeit_Click(object sender, RoutedEventArgs e)
    {
      if (!mLoaded || cbSammel.Items.Count < 1) return;
      cbSammel.IsEnabled = false;
    }

    private void rbSammel_Checked(object sender, RoutedEventArgs e)
    {
      if (!mLoaded || cbSammel.Items.Count < 1) return;
      cbSammel.IsEnabled = true;
    }

    private void rbNewSammel_Checked(object sender, RoutedEventArgs e)
    {
      if (!mLoaded || cbSammel.Items.Count < 1) return;
      cbSammel.IsEnabled = false;
    }

    private void rbdel_Checked(object sender, RoutedEventArgs e)
    {
      if (!mLoaded || cbSammel.Items.Count < 1) return;
      cbSammel.IsEnabled = false;
    }

    private void cbSammel_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Picking an entry after load also checks the existing-collective-order option.
      if (!mLoaded) return;
      rbSammel.IsChecked = true;
    }
  }
}
