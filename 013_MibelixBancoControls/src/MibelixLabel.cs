/*
 * Label with the shared font and foreground, a transparent background and top-left placement with
 * centred content. It wraps an optional "LabelStyle" resource in a new Style.
 */
namespace Mibelix.Banco.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    public class MibelixLabel : Label
  {
    public MibelixLabel()
    {
      try
      {
        FontSize = AldaTraSettings.FONT_SIZE;
        FontFamily = AldaTraSettings.FONT_FAMILY;
        VerticalAlignment = VerticalAlignment.Top;
        VerticalContentAlignment = VerticalAlignment.Center;
        HorizontalAlignment = HorizontalAlignment.Left;
        this.Foreground = AldaTraSettings.Foreground;
        this.Background = System.Windows.Media.Brushes.Transparent;

        var labelStyle = new System.Windows.Style();
        labelStyle.TargetType = typeof(Label);
        // During construction the label is not yet in a tree, so only its own or application
        // resources can match. If nothing matches, TryFindResource returns null and the Style adds
        // nothing.
        labelStyle.BasedOn = this.TryFindResource("LabelStyle") as Style;
        Style = labelStyle;

      }
      catch 
      {
        
        
      }
    }
  }
}
