using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Mibelix.Banco.Print.PrinterOptions
{
	/// <summary>
	/// Gemerkte Einstellungen eines Druckers (Ränder in mm, Duplex).
	/// </summary>
	[Serializable]
	public class PrinterOption
	{
		public string Name { get; set; }
		public int MarginLeft { get; set; } = 10;
		public int MarginRight { get; set; } = 10;
		public bool Duplex { get; set; }
		public bool DuplexOverLongSide { get; set; } = true;
	}

	/// <summary>
	/// Liest und schreibt die Druckereinstellungen je Drucker in
	/// %APPDATA%\Mibelix\PrinterOptions.xml.
	/// </summary>
	public class PrinterOptionsHandler
	{
		private static string m_Filename = null;
		private readonly List<PrinterOption> m_Options;

		public PrinterOptionsHandler()
		{
			m_Options = new List<PrinterOption>();
			if (File.Exists(Filename))
			{
				using (FileStream fs = new FileStream(Filename, FileMode.Open, FileAccess.Read))
					m_Options = (List<PrinterOption>)new XmlSerializer(typeof(List<PrinterOption>)).Deserialize(fs);
			}
		}

		/// <summary>
		/// Die Datei der Einstellungen; lässt sich (z.B. für Tests) umsetzen.
		/// </summary>
		public static string Filename
		{
			get
			{
				if (m_Filename == null)
					m_Filename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mibelix", "PrinterOptions.xml");
				return m_Filename;
			}
			set { m_Filename = value; }
		}

		/// <summary>
		/// Löscht die gespeicherten Einstellungen (etwa wenn die Datei nicht lesbar ist).
		/// </summary>
		public static void clear()
		{
			try
			{
				if (File.Exists(Filename))
					File.Delete(Filename);
			}
			catch (Exception)
			{
			}
		}

		public PrinterOption getPrinterOption(string name)
		{
			return m_Options.Find(o => string.Equals(o.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		public void savePrinterOption(PrinterOption option)
		{
			m_Options.RemoveAll(o => string.Equals(o.Name, option.Name, StringComparison.OrdinalIgnoreCase));
			m_Options.Add(option);
		}

		public void saveAllPrinterOptions()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Filename));
			using (FileStream fs = new FileStream(Filename, FileMode.Create, FileAccess.Write))
				new XmlSerializer(typeof(List<PrinterOption>)).Serialize(fs, m_Options);
		}
	}
}
