using System.Xml.Serialization;

namespace Mibelix.WebScraping.ControlFile
{
	/// <summary>
	/// Mapping-Element der ControlFile
	/// </summary>
	public class ControlMapping
	{
		/// <summary>
		/// Xml-Attribut 'routename'
		/// </summary>
		[XmlAttribute("routename")]
		public string RouteName { get; set; }

		/// <summary>
		/// Xml-Node-Text 'Mapping'
		/// </summary>
		[XmlText]
		public string Text { get; set; }
	}
}
