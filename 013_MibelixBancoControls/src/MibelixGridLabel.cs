/*
 * Label for grid cells. It uses the grid font size instead of FONT_SIZE and centres itself and its
 * content vertically, with no try/catch.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Mibelix.Banco.Controls
{
  public class MibelixGridLabel : Label
  {
    public MibelixGridLabel()
    {
      FontSize = AldaTraSettings.FONT_SIZE_GRID;
      FontFamily = AldaTraSettings.FONT_FAMILY;
      VerticalAlignment = VerticalAlignment.Center;
      VerticalContentAlignment = VerticalAlignment.Center;
    }
   }
}
