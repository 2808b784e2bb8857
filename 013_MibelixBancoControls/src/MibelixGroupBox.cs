/*
 * Group box with the shared font and foreground, a transparent background that lets the parent
 * show through, and a one-pixel border. Setup errors are swallowed.
 */
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Controls
{

  public class MibelixGroupBox : GroupBox
  {
    public MibelixGroupBox()
    {
      try
      {

        FontSize = AldaTraSettings.FONT_SIZE;
        FontFamily = AldaTraSettings.FONT_FAMILY;
        Foreground = AldaTraSettings.Foreground;
        Background = System.Windows.Media.Brushes.Transparent;
        BorderThickness = new Thickness(1);

      }
      catch 
      {
      }
    }

  }
}
