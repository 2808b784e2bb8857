/*
 * Describes one named style from the design file and turns it into fonts. FromXml reads a style
 * node and keeps the defaults for any missing attributes. GetFont builds one Font per eFont
 * variant and caches it for this style. Sizes are given in points and converted to 1/10 mm units,
 * matching drawing at one pixel per 1/10 mm, so 9 pt becomes 31.75 units.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Xml;

namespace Mibelix.Banco.Print.Design
{
	/// <summary>
	/// Ein Stil aus der Design-Datei (Skin\Print\printN.xml), z.B. "table1", "header1", "spacer1".
	/// Längen in 1/10 mm, Schriftgrößen in Punkt.
	/// </summary>
	[Serializable]
	public class Style
	{
		// 1 Punkt = 25,4 / 72 mm = 3,528 Einheiten zu 1/10 mm
		internal const float UNITS_PER_POINT = 254F / 72F;

		/// <summary>
		/// This field is not serialized, so a deserialized style starts with a null cache; GetFont
		/// recreates the dictionary before it is used.
		/// </summary>
		[NonSerialized]
		private Dictionary<eFont, Font> m_Fonts = new Dictionary<eFont, Font>();

		#region Properties

		public string Name { get; set; }
		public string FontName { get; set; } = "Arial";
		public float FontSize { get; set; } = 9F;
		public bool Bold { get; set; }
		public bool Italic { get; set; }
		public Color Forecolor { get; set; } = Color.Black;
		public Color Backcolor { get; set; } = Color.White;
		public Color Bordercolor { get; set; } = Color.Gray;
		public Color Alternatecolor { get; set; } = Color.White;
		public Color Headercolor { get; set; } = Color.LightGray;
		public Color Highlightcolor { get; set; } = Color.Gainsboro;
		public int CellPadding { get; set; } = 8;
		public int CellSpacing { get; set; } = 0;
		public int BorderWidth { get; set; } = 1;
		public int MaxImageHeight { get; set; } = 600;
		/// <summary>
		/// Feste Höhe (Abstandshalter, Bildzeilen); 0 = aus dem Inhalt.
		/// </summary>
		public int Height { get; set; }
		/// <summary>
		/// Linie unter Überschriften bzw. Seitenkopf in 1/10 mm; 0 = keine.
		/// </summary>
		public int LineWidth { get; set; }

		#endregion

		public Style()
		{
		}

		public Style(string name)
		{
			Name = name;
		}

		/// <summary>
		/// Liest die Attribute eines &lt;style&gt;-Knotens; fehlende behalten den Vorgabewert.
		/// </summary>
		internal static Style FromXml(XmlNode node, bool largeFonts)
		{
			Style style = new Style(Attr(node, "name", ""));
			style.FontName = Attr(node, "font", style.FontName);
			// The invariant culture makes "8.5" mean eight and a half whatever the machine's
			// decimal separator is; a value that cannot be parsed throws.
			style.FontSize = float.Parse(Attr(node, "size", "9"), CultureInfo.InvariantCulture);
			// bool.Parse accepts only true or false, in any letter case; any other value throws.
			style.Bold = bool.Parse(Attr(node, "bold", "false"));
			style.Italic = bool.Parse(Attr(node, "italic", "false"));
			// Colors go through ColorTranslator.FromHtml, so they may be written as #RRGGBB or as
			// a color name.
			style.Forecolor = ColorAttr(node, "color", style.Forecolor);
			style.Backcolor = ColorAttr(node, "backcolor", style.Backcolor);
			style.Bordercolor = ColorAttr(node, "bordercolor", style.Bordercolor);
			style.Alternatecolor = ColorAttr(node, "alternatecolor", style.Alternatecolor);
			style.Headercolor = ColorAttr(node, "headercolor", style.Headercolor);
			style.Highlightcolor = ColorAttr(node, "highlightcolor", style.Highlightcolor);
			// These default strings repeat the property initializers; if one side changes alone,
			// styles loaded from XML differ from styles created by name.
			style.CellPadding = int.Parse(Attr(node, "cellpadding", "8"));
			style.CellSpacing = int.Parse(Attr(node, "cellspacing", "0"));
			style.BorderWidth = int.Parse(Attr(node, "borderwidth", "1"));
			style.MaxImageHeight = int.Parse(Attr(node, "maximageheight", "600"));
			style.Height = int.Parse(Attr(node, "height", "0"));
			style.LineWidth = int.Parse(Attr(node, "linewidth", "0"));
			return style;
		}

		private static string Attr(XmlNode node, string name, string def)
		{
			XmlAttribute a = node.Attributes[name];
			return a == null ? def : a.Value;
		}

		private static Color ColorAttr(XmlNode node, string name, Color def)
		{
			XmlAttribute a = node.Attributes[name];
			return a == null ? def : ColorTranslator.FromHtml(a.Value);
		}

		/// <summary>
		/// Die Schrift des Stils, abgewandelt nach eFont; Größe in Einheiten zu 1/10 mm
		/// (GraphicsUnit.Pixel, gezeichnet wird mit 1 Pixel = 1/10 mm).
		/// </summary>
		public Font GetFont(eFont font)
		{
			if (m_Fonts == null) m_Fonts = new Dictionary<eFont, Font>();
			Font f;
			if (m_Fonts.TryGetValue(font, out f)) return f;

			string name = FontName;
			float size = FontSize;
			// This starts from the style's own Bold and Italic flags. Each listed case below
			// replaces it, so only variants not listed, such as Default, keep those flags.
			FontStyle fs = (Bold ? FontStyle.Bold : FontStyle.Regular) | (Italic ? FontStyle.Italic : FontStyle.Regular);
			switch (font)
			{
				case eFont.Normal_Bold:
				case eFont.Important:
				case eFont.Statistics:
				case eFont.foBold:
					fs = FontStyle.Bold;
					break;
				case eFont.Small:
					// Small is 1.5 pt below the style size and always regular, e.g. 9 pt becomes
					// 7.5 pt.
					size = FontSize - 1.5F;
					fs = FontStyle.Regular;
					break;
				case eFont.foItalic:
					fs = FontStyle.Italic;
					break;
				case eFont.Normal:
				case eFont.foNormal:
					fs = FontStyle.Regular;
					break;
				// The Arial variants ignore FontName and FontSize entirely.
				case eFont.Arial_8_Bold:
					name = "Arial"; size = 8F; fs = FontStyle.Bold;
					break;
				case eFont.Arial_8_Italic:
					name = "Arial"; size = 8F; fs = FontStyle.Italic;
					break;
				case eFont.Arial_9_Bold:
					name = "Arial"; size = 9F; fs = FontStyle.Bold;
					break;
			}
			// Because the unit is Pixel, 8 pt becomes 8 × 254 / 72 ≈ 28.2 units, about 2.8 mm.
			f = new Font(name, size * UNITS_PER_POINT, fs, GraphicsUnit.Pixel);
			// Later calls return this same instance, and text items on built pages keep references
			// to it.
			m_Fonts[font] = f;
			return f;
		}
	}
}
