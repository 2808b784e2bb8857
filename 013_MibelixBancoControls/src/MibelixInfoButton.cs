/*
 * Info icon built as an Image, not a Button. It is 18 by 18, loads Info.png from the application's
 * resources and shows a hand cursor. It has no Click event, so callers must handle mouse events
 * themselves. Load errors are swallowed, leaving the image empty.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Mibelix.Banco.Controls
{
    public class MibelixInfoButton : System.Windows.Controls.Image
    {
        public MibelixInfoButton()
        {
            try
            {
                Height = AldaTraSettings.BUTTON_HEIGHT_INFO;
                Width = AldaTraSettings.BUTTON_HEIGHT_INFO;
                Uri uri = new Uri("/MIBELIXBanCo10;component/Resources/Info.png", UriKind.Relative);
                BitmapImage bi = new BitmapImage(uri);
                this.Source = bi;
                this.Cursor = Cursors.Hand;
            }
            catch 
            {
                
            }
        }



    }
}
