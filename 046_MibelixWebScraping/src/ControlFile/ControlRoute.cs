using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mibelix.WebScraping.ControlFile
{
	/// <summary>
	/// Route der Steuerdatei
	/// </summary>
	public class ControlRoute
	{
		/// <summary>
		/// Route-Attribut 'name' (Routen-Id)
		/// </summary>
		[XmlAttribute("name")]
		public string Name { get; set; }

		/// <summary>
		/// Route-Attribut 'starturl' (URL mit Port)
		/// </summary>
		[XmlAttribute("starturl")]
		public string StartUrl { get; set; }

		/// <summary>
		/// Route-Element 'page'-Collection
		/// </summary>
		[XmlArray("pages")]
		[XmlArrayItem("page", typeof(ControlRoutePage))]
		public List<ControlRoutePage> Pages { get; set; } = new List<ControlRoutePage>();

		/// <summary>
		/// CheckRoutes reports an empty route as an error.
		/// </summary>
		[XmlIgnore]
		public bool IsEmpty
		{
			get => Pages.Count == 0;
		}
	}
}
