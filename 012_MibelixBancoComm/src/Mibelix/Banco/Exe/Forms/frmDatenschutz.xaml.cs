/*
 * Shows a fixed data-protection notice. The constructor loads the XAML, paints the background with
 * the full-screen colour from the shared colour table and fills txtDaten with four paragraphs. The
 * close button only closes the window. A left mouse press on the linked text block opens the full
 * privacy statement outside the program.
 */
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Mibelix.Banco.Exe.Forms
{
	/// <summary>
	/// Interaction logic for frmDatenschutz.xaml
	/// </summary>
	public partial class frmDatenschutz : Window
	{
		public frmDatenschutz()
		{
			InitializeComponent();
			this.Background = BralaLia.Serializer.Colors.Farben.GetColor( BanCoColors.eColors.FarbeVollbild );

			// Each paragraph ends with Environment.NewLine twice, so the paragraphs show as
			// separate blocks with one empty line between them.
			txtDaten.Text = "Die MIBELIX AG, Musterstraße 1, 12345 Musterstadt, Vorstand Max Mustermann, erhebt Ihre Daten zum Zweck der Vertragsdurchführung, zur Erfüllung ihrer vertraglichen und vorvertraglichen Pflichten." + System.Environment.NewLine + System.Environment.NewLine +
							"Die Datenerhebung und Datenverarbeitung ist für die Durchführung des Vertrags erforderlich, entsprechend DSGVO Artikel 6 Absatz 1 b. Eine Weitergabe der Daten an Dritte findet nicht statt. Die Daten werden gelöscht, sobald sie für den Zweck ihrer Verarbeitung nicht mehr erforderlich sind, unter Beachtung der gesetzlichen Archivierungspflichten." + System.Environment.NewLine + System.Environment.NewLine +
							"Sie haben das Recht, der Verwendung Ihrer Daten jederzeit zu widersprechen. Zudem sind Sie berechtigt, Auskunft der bei uns über Sie gespeicherten Daten zu beantragen sowie bei Unrichtigkeit der Daten die Berichtigung oder bei unzulässiger Datenspeicherung die Löschung der Daten zu fordern. Ihnen steht ein Beschwerderecht bei der Aufsichtsbehörde zu." + System.Environment.NewLine + System.Environment.NewLine +
							"Für mehr Informationen lesen Sie bitte die Datenschutzerklärung der MIBELIX AG.";
		}

		private void btnClose_Click( object sender, RoutedEventArgs e )
		{
			this.Close();
		}

		private void txtDatenschutz_PreviewMouseLeftButtonDown( object sender, System.Windows.Input.MouseButtonEventArgs e )
		{
			// The address goes straight to Process.Start, so opening it depends on the system
			// having a handler for web addresses. The preview event fires before the text block
			// handles the press itself.
			Process.Start( "https://www.vendor.example/shop/datenschutz-2.html" );
		}
	}
}
