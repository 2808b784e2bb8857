/*
 * Shows an icon and a text as a yes/no question and records the answer in Result. When the window
 * unloads, it writes the checkbox state back to the showframeRibbonUnsichtbar flag.
 */
using Mibelix.Banco.Option;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Interaktionslogik für frmRibbonAuto.xaml
    /// </summary>
    public partial class frmRibbonAuto : Window
    {
        public string Key = "";
        /// <summary>
        /// Result stays false unless Ja is clicked, so closing the window any other way counts as
        /// no.
        /// </summary>
        public bool Result = false;
        public frmRibbonAuto(BitmapImage img, string text)
        {
            InitializeComponent();
            imgIcon.Source = img;
            tbFunktion.Text = text;
            // The checkbox starts from the stored flag, so closing the window without changing it
            // writes the same value back.
            chkShow.IsChecked = BralaLia.GetFlag(BralaLia.mibelixFlags.showframeRibbonUnsichtbar);

            this.Background = Option.BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.Hauptfenster);
        }

        private void btnJa_Click(object sender, RoutedEventArgs e)
        {
            Result = true;
            Close();
        }

        private void btnNein_Click(object sender, RoutedEventArgs e)
        {
            Result = false;
            Close();
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            BralaLia.SetFlag(BralaLia.mibelixFlags.showframeRibbonUnsichtbar, chkShow.IsChecked.Value);
        }
    }
}
