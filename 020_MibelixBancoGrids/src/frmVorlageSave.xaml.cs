/*
 * Dialog that asks for a name and an Option value before a template is saved. Option starts at 1,
 * one radio button sets it to 1 and the other sets it to 0. The second button is enabled only when
 * the constructor gets true.
 */
using System.Windows;

using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.Grids
{
  public partial class frmVorlageSave: Window
  {
    public frmVorlageSave(bool Overwrite)
    {
      InitializeComponent();
      Background = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.KontoBackground_MarkiertInaktiv);
      tbUnten.Background = Background;

      // Option 0 can only be picked when Overwrite is true.
      rbOld.IsEnabled = Overwrite;
      txtTitel.Focus();
      tbUnten.Add("OK", "ok");
      tbUnten.Add("Abbrechen", "cancel");

    } // frmVorlageSave

    #region Properties

    private int mOption = 1;
    public int Option
    {
      get { return mOption; }
      set { mOption = value; }
    }

    public string SaveName
    {
      get { return txtTitel.Text.Trim(); }
      set { txtTitel.Text = value; }
    } // SaveName

    #endregion

    #region Click

    private void tbUnten_Click(string key)
    {
      switch (key)
      {
        case "ok":
          // With Option 0 the length check is skipped, so even an empty name is accepted.
          if (txtTitel.Text.Trim().Length < 2 && mOption>0)
          {
            System.Windows.MessageBox.Show("Bitte mindestens 2 Zeichen für den Namen eingeben!", "Vorlage speichern");
            break;
          }
          // Setting DialogResult to true closes the window and returns true from ShowDialog.
          DialogResult = true;
          break;
        case "cancel":
          Close();
          break;
      } // switch

    } // tbUnten_Click

    private void rbNew_Click(object sender, RoutedEventArgs e)
    {
      mOption = 1;
    } // rbNew_Click


    private void rbOld_Click(object sender, RoutedEventArgs e)
    {
      mOption = 0;
    } // rbOld_Click

    #endregion

  } // frmVorlageSave

} // Namespace
