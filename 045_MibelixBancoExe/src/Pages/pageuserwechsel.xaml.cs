/*
 * Shows a page whose constructor tries to load a background image from a configured setting, while
 * every overridden hook is empty and PageClosing always returns true.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe.Pages
{
    /// <summary>
    /// Interaktionslogik für pageUserWechsel.xaml
    /// </summary>
    public partial class pageUserWechsel : MibelixPageBase
    {
        public pageUserWechsel()
        {
            InitializeComponent();
            // Any exception from reading the setting, building the Uri or loading the image is
            // swallowed, so the page is still created, just without a background.
            try
            {
                imgBack.ImageSource = new BitmapImage(new Uri(BralaLia.GetSetting(BralaLia.mibelixSettings.BANCO_EXE_LOGIN_BACKGROUND)));
            }
            catch
            {
            }
        }

        public override Boolean PageClosing()
        {
            return true;
        }

        /// <summary>
        /// Aktualisiere, Drucken, KontoChanged and RefreshLayout are left empty, so calling them
        /// changes nothing on this page.
        /// </summary>
        public override void Aktualisiere()
        {
        }

        public override void Drucken()
        {
        }

        public override void KontoChanged()
        {
        }

        public override void RefreshLayout()
        {
        }
    }
}
