/*
 * Edits the layout colors as strings. ShowOptions, called from the constructor, copies each color
 * from the serializer's Farben, Tabellen and Seiten groups into the FarbString of its picker
 * control. SaveOptions writes every picker back to the same property. The two methods mirror each
 * other line for line, so a new color needs a picker in the XAML and one line in each method;
 * otherwise it is shown but not saved, or saved but not shown.
 */
using Mibelix.Banco.Exe.Layout;
using Mibelix.Banco.Option;
using Mibelix.Banco.Wizard;
using System.Windows.Controls;

namespace Mibelix.Banco.Exe.Layout
{
	/// <summary>
	/// Interaktionslogik für tabFarben.xaml
	/// </summary>
	public partial class tabFarben : MibelixWizardPage {
		public tabFarben() {
			// The pickers are filled right after InitializeComponent, because the named controls
			// exist only from that point on.
			InitializeComponent();
			ShowOptions();
		}

		/// <summary>
		/// Returns the root grid named grd in the XAML.
		/// </summary>
		public Grid GetGrid() {
			return grd;
		}
		/// <summary>
		/// Returns true without doing anything, because the constructor has already filled the
		/// pickers.
		/// </summary>
		public override bool OnLoad() {
			return true;
		}
		/// <summary>
		/// No validation takes place, so any color string from the pickers is accepted.
		/// </summary>
		public override bool Plausi() {
			return true;
		}
		/// <summary>
		/// Only assigns properties on the serializer's color set; nothing in this method writes to
		/// disk.
		/// </summary>
		public void SaveOptions() {
			// General colors (group Farben).
			BralaLia.Serializer.Colors.Farben.KontenUndFunktionen = cpFunktionen.FarbString;
			BralaLia.Serializer.Colors.Farben.AuswahlKontoUndZahlung = cpAuswahl.FarbString;
			BralaLia.Serializer.Colors.Farben.Grafik = cpGrafik.FarbString;
			BralaLia.Serializer.Colors.Farben.Hintergrund = cpHintergrund.FarbString;
			BralaLia.Serializer.Colors.Farben.MenuFarbe = cpMenu.FarbString;
			BralaLia.Serializer.Colors.Farben.TextFarbe = cpText.FarbString;
			BralaLia.Serializer.Colors.Farben.FunktionUngewaehlt = cpUngewaehlt.FarbString;

			// Table colors (group Tabellen), one picker per property.
			BralaLia.Serializer.Colors.Tabellen.Details = cpTabDetails.FarbString;
			BralaLia.Serializer.Colors.Tabellen.ZeileGerade = cpTabGerade.FarbString;
			BralaLia.Serializer.Colors.Tabellen.Tabellenkopf = cpTabKopf.FarbString;
			BralaLia.Serializer.Colors.Tabellen.Tabellenkopflinie = cpTabKopflinie.FarbString;
			BralaLia.Serializer.Colors.Tabellen.ZeileMarkiert = cpTabMarkiert.FarbString;
			BralaLia.Serializer.Colors.Tabellen.TextFarbe = cpTabText.FarbString;
			BralaLia.Serializer.Colors.Tabellen.TextFarbeMarkiert = cpTabTextMarkiert.FarbString;
			BralaLia.Serializer.Colors.Tabellen.ZeileUngerade = cpTabUngerade.FarbString;
			BralaLia.Serializer.Colors.Tabellen.ZeileUngelesen = cpTabZeileUngelesen.FarbString;
			BralaLia.Serializer.Colors.Tabellen.NegativerBetrag = cpTabNegativerSaldo.FarbString;
			BralaLia.Serializer.Colors.Tabellen.NegativerBetragMarkiert = cpTabNegativMarkiert.FarbString;

			// Page colors (group Seiten). Picker names do not always match the property names, for
			// example cpPageDepot goes to Wertpapiere and cpPageZahlverkehr to Zahlungsverkehr, so
			// pair them by line and not by name.
			BralaLia.Serializer.Colors.Seiten.Auftraege = cpPageAuftraege.FarbString;
			BralaLia.Serializer.Colors.Seiten.Wertpapiere = cpPageDepot.FarbString;
			BralaLia.Serializer.Colors.Seiten.Einzelauftraege = cpPageEinzel.FarbString;
			BralaLia.Serializer.Colors.Seiten.Nachrichten = cpPageNachrichten.FarbString;
			BralaLia.Serializer.Colors.Seiten.Planung = cpPagePlanung.FarbString;
			BralaLia.Serializer.Colors.Seiten.Sammel = cpPageSammel.FarbString;
			BralaLia.Serializer.Colors.Seiten.Uebersicht = cpPageUebersicht.FarbString;
			BralaLia.Serializer.Colors.Seiten.Umsaetze = cpPageUmsaetze.FarbString;
			BralaLia.Serializer.Colors.Seiten.Zahlungsverkehr = cpPageZahlverkehr.FarbString;
			BralaLia.Serializer.Colors.Seiten.Zusatz = cpPageZusatz.FarbString;
		}

		/// <summary>
		/// Same order as SaveOptions, so a line missing from either method is easy to spot.
		/// </summary>
		private void ShowOptions() {
			cpFunktionen.FarbString = BralaLia.Serializer.Colors.Farben.KontenUndFunktionen;
			cpAuswahl.FarbString = BralaLia.Serializer.Colors.Farben.AuswahlKontoUndZahlung;
			cpGrafik.FarbString = BralaLia.Serializer.Colors.Farben.Grafik;
			cpHintergrund.FarbString = BralaLia.Serializer.Colors.Farben.Hintergrund;
			cpMenu.FarbString = BralaLia.Serializer.Colors.Farben.MenuFarbe;
			cpText.FarbString = BralaLia.Serializer.Colors.Farben.TextFarbe;
			cpUngewaehlt.FarbString = BralaLia.Serializer.Colors.Farben.FunktionUngewaehlt;

			// Table group, mirroring the assignments in SaveOptions.
			cpTabDetails.FarbString = BralaLia.Serializer.Colors.Tabellen.Details;
			cpTabGerade.FarbString = BralaLia.Serializer.Colors.Tabellen.ZeileGerade;
			cpTabKopf.FarbString = BralaLia.Serializer.Colors.Tabellen.Tabellenkopf;
			cpTabKopflinie.FarbString = BralaLia.Serializer.Colors.Tabellen.Tabellenkopflinie;
			cpTabMarkiert.FarbString = BralaLia.Serializer.Colors.Tabellen.ZeileMarkiert;
			cpTabText.FarbString = BralaLia.Serializer.Colors.Tabellen.TextFarbe;
			cpTabTextMarkiert.FarbString = BralaLia.Serializer.Colors.Tabellen.TextFarbeMarkiert;
			cpTabUngerade.FarbString = BralaLia.Serializer.Colors.Tabellen.ZeileUngerade;
			cpTabZeileUngelesen.FarbString = BralaLia.Serializer.Colors.Tabellen.ZeileUngelesen;
			cpTabNegativerSaldo.FarbString = BralaLia.Serializer.Colors.Tabellen.NegativerBetrag;
			cpTabNegativMarkiert.FarbString = BralaLia.Serializer.Colors.Tabellen.NegativerBetragMarkiert;

			// Page group, with the same picker-to-property pairs as in SaveOptions.
			cpPageAuftraege.FarbString = BralaLia.Serializer.Colors.Seiten.Auftraege;
			cpPageDepot.FarbString = BralaLia.Serializer.Colors.Seiten.Wertpapiere;
			cpPageEinzel.FarbString = BralaLia.Serializer.Colors.Seiten.Einzelauftraege;
			cpPageNachrichten.FarbString = BralaLia.Serializer.Colors.Seiten.Nachrichten;
			cpPagePlanung.FarbString = BralaLia.Serializer.Colors.Seiten.Planung;
			cpPageSammel.FarbString = BralaLia.Serializer.Colors.Seiten.Sammel;
			cpPageUebersicht.FarbString = BralaLia.Serializer.Colors.Seiten.Uebersicht;
			cpPageUmsaetze.FarbString = BralaLia.Serializer.Colors.Seiten.Umsaetze;
			cpPageZahlverkehr.FarbString = BralaLia.Serializer.Colors.Seiten.Zahlungsverkehr;
			cpPageZusatz.FarbString = BralaLia.Serializer.Colors.Seiten.Zusatz;
		}
	}
}
