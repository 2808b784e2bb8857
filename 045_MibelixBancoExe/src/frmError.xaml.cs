/*
 * Shows an exception in a dialog with its short message on top and the full text below. The copy
 * button puts the window title and the full exception text on the clipboard, then confirms with a
 * message box.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Exe
{
  /// <summary>
  /// Interaction logic for frmError.xaml
  /// </summary>
  public partial class frmError : Window
  {
    Exception mEx;

    public frmError(Exception ex, string title)
    {
      InitializeComponent();
      Title = title;
      tbMessage.Text = ex.Message;
      txtError.Text = ex.ToString();
      mEx = ex;
    }

    private void btnOk_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }

    private void btnCopy_Click(object sender, RoutedEventArgs e)
    {
      Clipboard.Clear();
      Clipboard.SetText(Title + Environment.NewLine + mEx.ToString());
      MessageBox.Show("Die Fehlermeldung wurde in die Zwischenablage kopiert.", "Kopiert");
    }
  }
}
