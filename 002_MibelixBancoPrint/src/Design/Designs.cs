using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

namespace Mibelix.Banco.Print.Design
{
	/// <summary>
	/// Ein geladenes Design: Seitenränder und die Stile nach Namen.
	/// </summary>
	[Serializable]
	public class PrintDesign
	{
		private readonly Dictionary<string, Style> m_Styles = new Dictionary<string, Style>(StringComparer.OrdinalIgnoreCase);

		public string Name { get; set; } = "Standard";
		public int MarginLeft { get; set; } = 150;
		public int MarginRight { get; set; } = 150;
		public int MarginTop { get; set; } = 100;
		public int MarginBottom { get; set; } = 100;

		internal void AddStyle(Style style)
		{
			m_Styles[style.Name] = style;
		}

		/// <summary>
		/// Liefert den Stil mit dem Namen, sonst den ersten seiner Art ("table10" -> "table1"),
		/// sonst einen Stil mit den Vorgabewerten.
		/// </summary>
		public Style GetStyle(string name)
		{
			Style style;
			if (m_Styles.TryGetValue(name, out style)) return style;
			string kind = Regex.Replace(name, "[0-9]+$", "");
			if (m_Styles.TryGetValue(kind + "1", out style)) return style;
			style = new Style(name);
			m_Styles[name] = style;
			return style;
		}
	}

	/// <summary>
	/// Lädt die Design-Datei, die für alle Seiten gilt.
	/// Aufbau: &lt;design name=".."&gt;&lt;page marginleft=".." .../&gt;&lt;style name="table1" font="Arial" size="8" .../&gt;...&lt;/design&gt;
	/// </summary>
	public static class Designs
	{
		private static PrintDesign m_DefaultDesign = new PrintDesign();

		public static string Filename { get; private set; }
		public static bool LargeFonts { get; private set; }

		public static PrintDesign DefaultDesign
		{
			get { return m_DefaultDesign; }
		}

		public static void Load(string filename, bool largeFonts)
		{
			// Die Aufrufer setzen Windows-Pfade zusammen ("..\Print\print1.xml").
			if (!File.Exists(filename))
				filename = filename.Replace('\\', Path.DirectorySeparatorChar);

			XmlDocument doc = new XmlDocument();
			doc.Load(filename);

			PrintDesign design = new PrintDesign();
			XmlElement root = doc.DocumentElement;
			if (root.Attributes["name"] != null) design.Name = root.Attributes["name"].Value;
			XmlNode page = root.SelectSingleNode("page");
			if (page != null)
			{
				design.MarginLeft = IntAttr(page, "marginleft", design.MarginLeft);
				design.MarginRight = IntAttr(page, "marginright", design.MarginRight);
				design.MarginTop = IntAttr(page, "margintop", design.MarginTop);
				design.MarginBottom = IntAttr(page, "marginbottom", design.MarginBottom);
			}
			foreach (XmlNode node in root.SelectNodes("style"))
				design.AddStyle(Style.FromXml(node, largeFonts));

			m_DefaultDesign = design;
			Filename = filename;
			LargeFonts = largeFonts;
		}

		private static int IntAttr(XmlNode node, string name, int def)
		{
			XmlAttribute a = node.Attributes[name];
			return a == null ? def : int.Parse(a.Value);
		}
	}
}
