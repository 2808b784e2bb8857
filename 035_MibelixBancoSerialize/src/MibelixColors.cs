/*
 * Holds one layout's colors as hex text in three groups and turns them into WPF brushes or
 * normalized hex text. Each color class resolves a requested color the same way: a private
 * GetValue maps an enum name onto one stored property, then the shared static helpers ToRgb,
 * ToBrush and ToHex parse that text. Parsing accepts leading '#' characters and either six hex
 * digits or eight digits whose first two are dropped. Anything else falls back to a default text
 * and finally to black. The enum lookups depend on member order, so the member named after a
 * property must stay first in its block.
 */
using System;
using System.Globalization;
using System.Windows.Media;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Serialize
{
    #region MibelixColors

    /// <summary>
    /// Ein Layout (Datei &lt;Layout&gt;.ac10): Programmfarben, Tabellenfarben und Seitenfarben.
    /// Alle Farben werden als Hex-Text "RRGGBB" (ohne '#') gespeichert, wie MibelixColorPicker.FarbString.
    /// </summary>
    public class MibelixColors
    {
        /// <summary>
        /// The three parts are created with their start colors, so a new layout already has a value
        /// for every color before anything is assigned.
        /// </summary>
        public BanCoColors Farben = new BanCoColors();
        public GridColors Tabellen = new GridColors();
        public PageColors Seiten = new PageColors();

        /// <summary>
        /// Macht aus "RRGGBB" einen Pinsel; ein leerer oder ungültiger Text gibt sFallback.
        /// </summary>
        internal static Brush ToBrush(string sHex, string sFallback)
        {
            // Tries the stored text, then the fallback, then black. For example, ToBrush("xyz",
            // "FFFFFF") gives white and ToBrush(null, "nope") gives black. Each call builds a new
            // SolidColorBrush.
            byte[] rgb = ToRgb(sHex) ?? ToRgb(sFallback) ?? new byte[] { 0, 0, 0 };
            return new SolidColorBrush(Color.FromRgb(rgb[0], rgb[1], rgb[2]));
        }

        /// <summary>
        /// Returns the bytes red, green and blue, or null when the text cannot be read as a color;
        /// the callers use null to choose their fallback.
        /// </summary>
        internal static byte[] ToRgb(string sHex)
        {
            if (string.IsNullOrEmpty(sHex)) return null;
            // Spaces around the text go first, then TrimStart removes every leading '#', so
            // "##1E5A96" is read like "1E5A96".
            string s = sHex.Trim().TrimStart('#');
            // "AARRGGBB" wird ohne Alpha genommen
            if (s.Length == 8) s = s.Substring(2);
            int iVal;
            // Only exactly six digits pass: five or seven digits, or a character such as 'G', give
            // null. Lowercase is accepted. Six digits are at most 0xFFFFFF, so the int cannot
            // overflow.
            if (s.Length != 6 || !int.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out iVal)) return null;
            // Each cast keeps the lowest byte of its shift. "1E5A96" is 0x1E5A96 and gives 0x1E,
            // 0x5A (from 0x1E5A) and 0x96.
            return new byte[] { (byte)(iVal >> 16), (byte)(iVal >> 8), (byte)iVal };
        }

        /// <summary>
        /// Gibt den Hex-Text zurück, bei leerem oder ungültigem Wert sFallback.
        /// </summary>
        internal static string ToHex(string sHex, string sFallback)
        {
            byte[] rgb = ToRgb(sHex);
            if (rgb == null) return sFallback;
            // Rebuilds the text from the parsed bytes in uppercase, so "#1e5a96" and "FF1E5A96"
            // both come back as "1E5A96". The fallback is returned unparsed.
            return rgb[0].ToString("X2") + rgb[1].ToString("X2") + rgb[2].ToString("X2");
        }
    }

    #endregion

    #region BanCoColors

    /// <summary>
    /// Die sieben Layout-Farben des Programms (Seite "Farben" im Layout-Assistenten). Jede
    /// Farbbezeichnung aus eColors gehört zu einer dieser Farben.
    /// </summary>
    public class BanCoColors
    {
        /// <summary>
        /// GetValue maps a name to a stored color by position. Each block starts with the member
        /// named like a property, and every later member up to the next block start shares that
        /// property. A member inserted anywhere joins the block it lands in, and one added at the
        /// end belongs to FunktionUngewaehlt.
        /// </summary>
        public enum eColors
        {
            // Hintergrund
            Hintergrund, Background, eBackground, BACKGR, FormsBack, FormsHinter, FormBackDark, Form1,
            HintergrundForm, WinHintergrund, Window, Windows, cltWindow, Hauptfenster, Dialog, Dialoghintergrund,
            Standard, Mitte, Grid, grdBackground, Dock, PaneBackgroundColor, BackGrndContainer1, INNENFLAECHE,
            HintergrundListen, ListenKontoBackground, MIBELIX_BRUSH_BACK, Mibelix10_04_Hintergrund, MibelixGraue2,
            Control, ControlLightLight, controls, cbWpfControlsBox, TextBox, FarbeVollbild, clrEinstellungen,
            Nichtzugeordnet, hellGrau, colHellBlau, Farbe5,
            // Schrift
            TextFarbe, Schrift, Schriftfarbe, farbeText, colText, cltWindowText, TabellenFont, grdFontColor,
            ToolbarFont, TabTextForeground, MitteVordergrund, Baumvorderzeile, mibelixTextColorOeffentlich,
            Almostblack, Clr_SendTANAufrText, xferGrueniText, LightTextColorOnDarkBackground, Suche_Suchtext,
            // Menü
            MenuFarbe, MenuBack, MenuBackground, BackMenu, MenuForeground, FontMenu, MAIN,
            // Konten und Funktionen
            KontenUndFunktionen, farbeFunktion, Header, colTitle, Toolbar, ToolBar, Banner, Banking, KACHELHEADER,
            ActiveCaption, ColDark1, eColSend, BrushMessage, Clr_SendTANBackGround, clsUmsatz_Tag, VIOLA3,
            // Auswahl Konto und Zahlung
            AuswahlKontoUndZahlung, ColLight1, KontoBackground_MarkiertInaktiv, xferGrueni, MediumTürkis,
            // Grafik
            Grafik, Saldo,
            // Funktion nicht gewählt
            FunktionUngewaehlt, FieldUnfocus
        }

        /// <summary>
        /// Start values of a new instance, one property per block of eColors.
        /// </summary>
        public string KontenUndFunktionen { get; set; } = "1E5A96";
        public string AuswahlKontoUndZahlung { get; set; } = "C8DCF0";
        public string Grafik { get; set; } = "3C78B4";
        public string Hintergrund { get; set; } = "FFFFFF";
        public string MenuFarbe { get; set; } = "F0F0F0";
        public string TextFarbe { get; set; } = "000000";
        public string FunktionUngewaehlt { get; set; } = "A0A0A0";

        /// <summary>
        /// Der Hex-Text "RRGGBB" der Layout-Farbe, zu der eColor gehört.
        /// </summary>
        public string GetColorAsHex(eColors eColor)
        {
            // An unreadable stored value gives "FFFFFF", not the stored text.
            return MibelixColors.ToHex(GetValue(eColor), "FFFFFF");
        }

        public Brush GetColor(eColors eColor)
        {
            // Same lookup as GetColorAsHex; an unreadable value gives a white brush.
            return MibelixColors.ToBrush(GetValue(eColor), "FFFFFF");
        }

        private string GetValue(eColors eColor)
        {
            // Block starts are tested from last to first, so the first test that passes names the
            // block. Saldo lies past Grafik but before FunktionUngewaehlt and gets Grafik, while
            // Window fails every test and gets Hintergrund.
            if (eColor >= eColors.FunktionUngewaehlt) return FunktionUngewaehlt;
            if (eColor >= eColors.Grafik) return Grafik;
            if (eColor >= eColors.AuswahlKontoUndZahlung) return AuswahlKontoUndZahlung;
            if (eColor >= eColors.KontenUndFunktionen) return KontenUndFunktionen;
            if (eColor >= eColors.MenuFarbe) return MenuFarbe;
            if (eColor >= eColors.TextFarbe) return TextFarbe;
            return Hintergrund;
        }
    }

    #endregion

    #region GridColors

    /// <summary>
    /// Die Tabellenfarben (Seite "Tabellen" im Layout-Assistenten).
    /// </summary>
    public class GridColors
    {
        /// <summary>
        /// Ordered in blocks like eColors: GetValue gives each member the property of the nearest
        /// block start at or before it. Details comes first, so DelData1 shares it.
        /// </summary>
        public enum eGridColors
        {
            Details, DelData1,
            ZeileGerade, Gerade, GeradeZeile, ClGerade,
            ZeileUngerade, Ungerade, UnGeradeZeile, ClUngerade,
            Tabellenkopf, TabKopf, ClKlTabellenkopf, Raste,
            Tabellenkopflinie, TabKopflinie, ClKlTabellenkopflinie, RasteLinie, TabellenHorizontalLinie,
            TabellenVertikalLinie, LinieHorizontal, LinieVertikal, Horizontal, Vertikal, TabHLine, TabVLine,
            TabLine, ClLinieDetail, ClLinieText,
            ZeileMarkiert, ClMarkiert, SelDel, TabellenkopfMarkiert, TabKopfMarkiert, ClTabkopfMarkiert, RasteMarkiert,
            TextFarbe, TextColor, Schrift, ClTabText,
            TextFarbeMarkiert, TextColorMarkiert, ClTabTextMarkiert,
            ZeileUngelesen, Ungelesen, ClUngelesen,
            NegativerBetrag, BetragNegativ, ClNegativerBetrag, Buchungen_Betrag,
            NegativerBetragMarkiert, ClNegativerBetragMarkiert
        }

        /// <summary>
        /// Start values of a new instance, one property per block of eGridColors.
        /// </summary>
        public string Details { get; set; } = "DCE6F0";
        public string ZeileGerade { get; set; } = "FFFFFF";
        public string ZeileUngerade { get; set; } = "F0F4F8";
        public string Tabellenkopf { get; set; } = "E6E6E6";
        public string Tabellenkopflinie { get; set; } = "B4B4B4";
        public string ZeileMarkiert { get; set; } = "C8DCF0";
        public string TextFarbe { get; set; } = "000000";
        public string TextFarbeMarkiert { get; set; } = "000000";
        public string ZeileUngelesen { get; set; } = "FFF5C8";
        public string NegativerBetrag { get; set; } = "C80000";
        public string NegativerBetragMarkiert { get; set; } = "C80000";

        public Brush GetColor(eGridColors eColor)
        {
            // An unreadable stored value gives a white brush.
            return MibelixColors.ToBrush(GetValue(eColor), "FFFFFF");
        }

        private string GetValue(eGridColors eColor)
        {
            // Tested from the last block start downwards. Buchungen_Betrag lies between
            // NegativerBetrag and NegativerBetragMarkiert and gets NegativerBetrag, and
            // TabellenkopfMarkiert falls in the ZeileMarkiert block.
            if (eColor >= eGridColors.NegativerBetragMarkiert) return NegativerBetragMarkiert;
            if (eColor >= eGridColors.NegativerBetrag) return NegativerBetrag;
            if (eColor >= eGridColors.ZeileUngelesen) return ZeileUngelesen;
            if (eColor >= eGridColors.TextFarbeMarkiert) return TextFarbeMarkiert;
            if (eColor >= eGridColors.TextFarbe) return TextFarbe;
            if (eColor >= eGridColors.ZeileMarkiert) return ZeileMarkiert;
            if (eColor >= eGridColors.Tabellenkopflinie) return Tabellenkopflinie;
            if (eColor >= eGridColors.Tabellenkopf) return Tabellenkopf;
            if (eColor >= eGridColors.ZeileUngerade) return ZeileUngerade;
            if (eColor >= eGridColors.ZeileGerade) return ZeileGerade;
            return Details;
        }
    }

    #endregion

    #region PageColors

    /// <summary>
    /// Die Farben der Hauptseiten; Unterseiten nehmen die Farbe ihrer Gruppe (BralaLia.GetPageColor).
    /// </summary>
    public class PageColors
    {
        /// <summary>
        /// Start values of a new instance. Zahlungsverkehr and Einzelauftraege begin equal but are
        /// stored separately.
        /// </summary>
        public string Uebersicht { get; set; } = "1E5A96";
        public string Umsaetze { get; set; } = "2D7D46";
        public string Zahlungsverkehr { get; set; } = "B45A14";
        public string Einzelauftraege { get; set; } = "B45A14";
        public string Sammel { get; set; } = "8C5A14";
        public string Auftraege { get; set; } = "A03232";
        public string Planung { get; set; } = "6E3C96";
        public string Wertpapiere { get; set; } = "14828C";
        public string Nachrichten { get; set; } = "5A5A5A";
        public string Zusatz { get; set; } = "465A78";

        /// <summary>
        /// Unlike the other color classes, an unreadable value here falls back to black, not white.
        /// </summary>
        public Brush GetColor(BralaLia.mibelixPages page)
        {
            switch (page)
            {
                case BralaLia.mibelixPages.Uebersicht: return MibelixColors.ToBrush(Uebersicht, "000000");
                case BralaLia.mibelixPages.Umsaetze: return MibelixColors.ToBrush(Umsaetze, "000000");
                case BralaLia.mibelixPages.Zahlungsverkehr: return MibelixColors.ToBrush(Zahlungsverkehr, "000000");
                // The page names and property names differ here: Zahlung reads Einzelauftraege and
                // Depot reads Wertpapiere.
                case BralaLia.mibelixPages.Zahlung: return MibelixColors.ToBrush(Einzelauftraege, "000000");
                case BralaLia.mibelixPages.Sammel: return MibelixColors.ToBrush(Sammel, "000000");
                case BralaLia.mibelixPages.Auftraege: return MibelixColors.ToBrush(Auftraege, "000000");
                case BralaLia.mibelixPages.Planung: return MibelixColors.ToBrush(Planung, "000000");
                case BralaLia.mibelixPages.Depot: return MibelixColors.ToBrush(Wertpapiere, "000000");
                case BralaLia.mibelixPages.Nachrichten: return MibelixColors.ToBrush(Nachrichten, "000000");
                case BralaLia.mibelixPages.Zusatz: return MibelixColors.ToBrush(Zusatz, "000000");
                // Any other page value gets black.
                default: return Brushes.Black;
            }
        }
    }

    #endregion
}
