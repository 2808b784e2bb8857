/*
 * Derives a check box that takes its font and brushes from AldaTraSettings, keeps it in the tab
 * order, pins it to the top of its slot and centres its content on a white background.
 */
using System.Windows.Controls;

namespace Mibelix.Banco.Controls
{
    public class MibelixCheckBox : CheckBox
    {
        #region Instance Management
        /// <summary>
        /// Construct the object.
        /// </summary>
        public MibelixCheckBox()
        {
            // If reading any settings value throws, the assignments after it are skipped and keep
            // their CheckBox defaults, because the catch swallows the exception.
            try {
                FontSize       = AldaTraSettings.FONT_SIZE;
                FontFamily     = AldaTraSettings.FONT_FAMILY;
                IsTabStop      = true;
                VerticalAlignment         = System.Windows.VerticalAlignment.Top;
                VerticalContentAlignment  = System.Windows.VerticalAlignment.Center;
                // Border and text use the same settings brush.
                BorderBrush    = AldaTraSettings.Foreground;
                Foreground     = AldaTraSettings.Foreground;
                Background     = System.Windows.Media.Brushes.White;
            }
            catch {}
        }
        #endregion //Instance Management
    }
}
