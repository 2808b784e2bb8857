using System.Xml.Serialization;

namespace Mibelix.WebScraping.ControlFile
{
	/// <summary>
	/// Route-Element der ControlFile
	/// </summary>
	public class ControlRoutePage
	{
		/// <summary>
		/// Route-Attribut 'id'
		/// </summary>
		[XmlAttribute("id")]
		public string Id { get; set; }

		/// <summary>
		/// Aktueller Index 
		/// </summary>
		[XmlIgnore]
		public int PageIndex { get; set; }
	}
}
