using System.Xml;
using System.Xml.Serialization;

namespace Mibelix.WebScraping.ControlFile
{
	/// <summary>
	/// Element der ControlFile
	/// </summary>
	[XmlRoot(ElementName = "element")]
	public class ControlElement : BaseXmlElement
	{
		/// <summary>
		/// Holds the raw text, which may be "datasource:key". InnerText returns it resolved without
		/// an input format.
		/// </summary>
		private string _innerText = "";

		/// <summary>
		/// Element-Attribut 'name' // input,select,action
		/// </summary>
		[XmlAttribute("name")]
		public string Name { get; set; }

		/// <summary>
		/// Element-Attribut 'optional'
		/// </summary>
		[XmlAttribute("optional")]
		[System.ComponentModel.DefaultValue(false)]
		public bool Optional { get; set; } = false;

		/// <summary>
		/// Element-Attribut 'isdataiterator'
		/// </summary>
		[XmlAttribute("isdataiterator")]
		[System.ComponentModel.DefaultValue(false)]
		public bool IsDataIterator { get; set; } = false;

		/// <summary>
		/// Element-Node 'description'
		/// </summary>
		[XmlElement("description")]
		public string Description { get; set; }

		/// <summary>
		/// Element-Node 'htmldata' (http://...)
		/// </summary>
		[XmlIgnore]
		public string HtmlData { get; set; }

		/// <summary>
		/// Element-Node 'htmldata' (CDATA[...])
		/// </summary>
		[XmlElement("htmldata")]
		public XmlCDataSection HtmlCData
		{
			// A null HtmlData is written as an empty CDATA section. Reading the file back then
			// gives an empty string, not null.
			get => new XmlDocument().CreateCDataSection(HtmlData);
			set => HtmlData = value.Value;
		}

		/// <summary>
		/// Element-Node 'innertext'
		/// </summary>
		[XmlElement("innertext")]
		public string InnerText
		{
			get => GetElementValue(_innerText);
			set => _innerText = value;
		}

		/// <summary>
		/// Element-Node 'xpath'
		/// </summary>
		[XmlElement("xpath")]
		public string XPath { get; set; }

		/// <summary>
		/// Element-Node 'attributes'
		/// </summary>
		[XmlElement("attributes")]
		public ControlAttributes Attributes { get; set; } = new ControlAttributes();

		/// <summary>
		/// Element-Node 'action'-Collection
		/// </summary>
		[XmlArray("actions")]
		[XmlArrayItem("action", typeof(ControlAction))]
		public System.Collections.Generic.List<ControlAction> Actions { get; set; } = new System.Collections.Generic.List<ControlAction>();

		/// <summary>
		/// The prefix must be written in lower case exactly as shown, or the text is used as a
		/// literal.
		/// </summary>
		[XmlIgnore]
		public bool IsInnerTextDataSource => _innerText.StartsWith("datasource:");

		[XmlIgnore]
		public string InnerTextDataSourceKey
		{
			get { return IsInnerTextDataSource ? _innerText.Replace("datasource:", "") : ""; }
		}
	}
}
