/*
 * Shows a start page that loads a background image from a configured path and switches between
 * prepared splash images as a progress value is reported. Each progress call forces a render pass
 * so the change appears at once. The other page hooks do nothing, and closing is always allowed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe.Pages
{
    /// <summary>
    /// Interaktionslogik für pageStart.xaml
    /// </summary>
    public partial class pageStart : MibelixPageBase
    {

        /// <summary>
        /// No-op callback whose only job is to be queued on the dispatcher at render priority.
        /// </summary>
        static Action EmptyDelegate = delegate() { };

        public pageStart()
        {
            this.InitializeComponent();
            try
            {
                // Any failure here, such as a missing setting, a bad URI or an unreadable image,
                // is logged and leaves the page without a background.
                BitmapImage bi3 = new BitmapImage(new Uri(BralaLia.GetSetting(BralaLia.mibelixSettings.acf_imgBack)));
                imgBack.Viewbox = new Rect(0, 0, bi3.Width, bi3.Height);
                imgBack.Viewport = new Rect(0, 0, bi3.Width, bi3.Height);
                imgBack.ImageSource = bi3;
            }
            catch (Exception ex1)
            {
                Log.Add("pageStart: " + ex1.ToString());
            }
          }

        public void Progress(int prozent)
        {
            // Only 10 to 90 in steps of ten change the image; values such as 15 or 100 keep the
            // current one.
            switch (prozent)
            {
                case 10: imgSplash.Source = imgSplash10.Source; break;
                case 20: imgSplash.Source = imgSplash20.Source; break;
                case 30: imgSplash.Source = imgSplash30.Source; break;
                case 40: imgSplash.Source = imgSplash40.Source; break;
                case 50: imgSplash.Source = imgSplash50.Source; break;
                case 60: imgSplash.Source = imgSplash60.Source; break;
                case 70: imgSplash.Source = imgSplash70.Source; break;
                case 80: imgSplash.Source = imgSplash80.Source; break;
                case 90: imgSplash.Source = imgSplash90.Source; break;
            }
            // Invoking the empty delegate at Render priority makes the dispatcher run pending
            // rendering first, so the new image shows before this returns.
            imgSplash.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, EmptyDelegate);
         }
        /// <summary>
        /// Returning true lets the page close at any time.
        /// </summary>
        public override bool PageClosing()
        { return true; }
        public override void Aktualisiere()
        { }
        public override void Drucken()
        { }

        public override void KontoChanged()
        {}

        public override void RefreshLayout()
        {}

    }
}
