/*
 * Shows a fixed German privacy notice in a window that takes the application's window colour and
 * belongs to the main window. A close button dismisses it. A left mouse press on the text element
 * wired to txtDatenschutz_PreviewMouseLeftButtonDown opens a web page through Process.Start,
 * outside this window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Diagnostics;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaktionslogik für frmDatenschutz.xaml
    /// </summary>
    public partial class frmDatenschutz : Window
    {
        public frmDatenschutz()
        {
            InitializeComponent();
            this.Owner = Global.MainWin;
            this.Background = Mibelix.Banco.Option.BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.Windows);
            // The text is joined from literals with "\r\n" between paragraphs, so each paragraph
            // after the first begins after a blank line.
            this.txtDaten.Text = "Die MIBELIX AG, Musterstraße 1, 12345 Musterstadt, Vorstand Max Mustermann, erhebt Ihre Daten zum Zweck der Vertragsdurchführung, zur Erfüllung ihrer vertraglichen und vorvertraglichen Pflichten.\r\n" +
                "\r\nDie Datenerhebung und Datenverarbeitung ist für die Durchführung des Vertrags erforderlich, entsprechend DSGVO Artikel 6 Absatz 1 b. Eine Weitergabe der Daten an Dritte findet nicht statt. Die Daten werden gelöscht, sobald sie für den Zweck ihrer Verarbeitung nicht mehr erforderlich sind, unter Beachtung der gesetzlichen Archivierungspflichten.\r\n" +
                "\r\nSie haben das Recht, der Verwendung Ihrer Daten jederzeit zu widersprechen. Zudem sind Sie berechtigt, Auskunft der bei uns über Sie gespeicherten Daten zu beantragen sowie bei Unrichtigkeit der Daten die Berichtigung oder bei unzulässiger Datenspeicherung die Löschung der Daten zu fordern. Ihnen steht ein Beschwerderecht bei der Aufsichtsbehörde zu." +
                "\r\n" +
                "\r\nFür mehr Informationen lesen Sie bitte die Datenschutzerklärung der MIBELIX AG.";
        }



        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The handler is on the tunnelling Preview event, so it runs before the element handles
        /// the press. It does not mark the event as handled, and it starts the page on every
        /// left-button press.
        /// </summary>
        private void txtDatenschutz_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) => Process.Start("https://www.vendor.example/shop/datenschutz-2.html");
    }
}
