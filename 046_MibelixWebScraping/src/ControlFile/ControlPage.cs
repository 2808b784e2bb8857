using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace Mibelix.WebScraping.ControlFile
{
	/// <summary>
	/// Seite der ControlFile
	/// </summary>
	public class ControlPage
	{
		/// <summary>
		/// Page-Attribut 'id'
		/// </summary>
		[XmlAttribute("id")]
		public string Id { get; set; }

		/// <summary>
		/// Page-Attribut 'optional'
		/// </summary>
		[XmlAttribute("optional")]
		[DefaultValue(false)]
		public bool Optional { get; set; } = false;

		/// <summary>
		/// Page-Attribut 'visible'
		/// </summary>
		[XmlAttribute("visible")]
		[DefaultValue(true)]
		public bool Visible { get; set; } = true;

		/// <summary>
		/// Page-Attribut 'readonly'
		/// </summary>
		[XmlAttribute("readonly")]
		[DefaultValue(true)]
		public bool ReadOnly { get; set; } = true;

		/// <summary>
		/// Page-Attribut 'url' (http://www.site.com/directory/page.html)
		/// </summary>
		[XmlAttribute("url")]
		public string Url { get; set; } = "";

		/// <summary>
		/// Page-Attribut 'frameurl' (http://www.site.com/directory/page.html)
		/// </summary>
		[XmlAttribute("frameurl")]
		public string FrameUrl { get; set; } = "";

		/// <summary>
		/// Page-Attribut 'waitingurl' (http://www.site.com/directory/page.html)
		/// </summary>
		[XmlAttribute("waitingurl")]
		public string WaitingUrl { get; set; } = "";

		/// <summary>
		/// Page-Attribut 'targeturl' (http://www.site.com/directory/page.html)
		/// </summary>
		[XmlAttribute("targeturl")]
		public string TargetUrl { get; set; } = "";

		/// <summary>
		/// Page-Attribut 'mutationid'
		/// </summary>
		[XmlAttribute("mutationid")]
		public string MutationId { get; set; } = "";

		/// <summary>
		/// Page-Attribut 'delay' (Millisekunden)
		/// </summary>
		[XmlAttribute("delay")]
		[DefaultValue(0)]
		public int Delay { get; set; } = 0;

		/// <summary>
		/// Page-Element 'element'-Collection
		/// </summary>
		[XmlArray("elements")]
		[XmlArrayItem("element", typeof(ControlElement))]
		public List<ControlElement> Elements { get; set; } = new List<ControlElement>();

		/// <summary>
		/// Not read from the XML and not computed here. HasDataIterator2 derives the same thing
		/// from the elements.
		/// </summary>
		[XmlIgnore]
		public bool HasDataIterator { get; set; }

		[XmlIgnore]
		public bool HasDataIterator2
		{
			get => Elements.Any(x => x.IsDataIterator);
		}

		/// <summary>
		/// A page counts as framed or waiting only when the matching URL is not empty.
		/// </summary>
		[XmlIgnore]
		public bool HasFrame
		{
			get => FrameUrl != "";
		}

		[XmlIgnore]
		public bool IsWaitingPage
		{
			get => WaitingUrl != "";
		}
	}
}
