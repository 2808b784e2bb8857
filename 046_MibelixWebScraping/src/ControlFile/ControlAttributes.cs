/*
 * Maps an element's HTML attributes by name to ControlAttribute objects and serializes them
 * itself. On reading, each child element of the attributes node becomes one entry, keyed by its
 * lowercased tag name and holding its inner text. The Id, Name and Type properties read through
 * GetAttribute, which yields null for a missing key. They write through SetAttribute, which adds
 * or replaces an entry.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Mibelix.WebScraping.ControlFile
{
	/// <summary>
	/// Attribute-eines-HTML-Element (Control)
	/// </summary>
	[XmlRoot("attributes")]
	public class ControlAttributes : Dictionary<string, ControlAttribute>, IXmlSerializable
	{
		public enum Attribute
		{
			id = 0,
			name = 1,
			type = 2
		}

		#region Properties

		[XmlIgnore]
		public ControlAttribute Id
		{
			get => GetAttribute("id");
			set => SetAttribute("id", value);
		}

		[XmlIgnore]
		public ControlAttribute Name
		{
			get { return GetAttribute("name"); }
			set { SetAttribute("name", value); }
		}


		public ControlAttribute Type
		{
			get { return GetAttribute("type"); }
			set { SetAttribute("type", value); }
		}

		#endregion

		#region IXmlSerializable

		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Deserialisieren einer Attribut-Liste
		/// </summary>
		/// <param name="reader">XmlReader der Attribut-Liste</param>
		public void ReadXml(XmlReader reader)
		{
			// A self-closing <attributes/> has no children or end tag, so only that node is
			// consumed and the reader is left after it for the serializer.
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return;
			}

			XmlDocument doc = new XmlDocument();
			// ReadNode consumes the whole attributes element with its children, leaving the reader
			// past its end tag.
			XmlNode node = doc.ReadNode(reader);

			foreach (XmlNode item in node.ChildNodes)
			{
				if (item.NodeType == XmlNodeType.Element)
				{
					string key = item.Name.ToLower();
					ControlAttribute attribute = new ControlAttribute();
					attribute.Value = item.InnerText;

					// Add throws on a duplicate key, so child elements that differ only in case,
					// such as Id and id, make deserialization fail.
					Add(key, attribute);
				}
			}
		}

		/**
		 * Serialisiert die Liste
		 */
		public void WriteXml(XmlWriter writer)
		{
			foreach (KeyValuePair<string, ControlAttribute> item in this)
			{
				// Writes each entry as a child element, as ReadXml reads them, so the written form
				// reads back into the same entries.
				writer.WriteElementString(item.Key, item.Value.Value);
			}
		}

		#endregion

		public ControlAttribute GetAttribute(string key)
		{
			if (ContainsKey(key))
				return this[key];

			return null;
		}

		public void SetAttribute(Attribute key, ControlAttribute attribute)
		{
			this[key.ToString()] = attribute;
		}

		public void SetAttribute(string key, ControlAttribute attribute)
		{
			this[key] = attribute;
		}
	}
}
