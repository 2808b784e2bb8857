using Mibelix.WebScraping.App;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Mibelix.WebScraping.ControlFile
{
	/// <summary>
	/// Action-Element der ControlFile
	/// </summary>
	[XmlRoot(ElementName = "action")]
	public class ControlAction : BaseXmlElement
	{
		/// <summary>
		/// Holds the raw attribute text, which may be "datasource:key". Value returns the resolved
		/// text.
		/// </summary>
		private string _value = "";

		/// <summary>
		/// Aktionsparameter 'type' (ActionType)
		/// </summary>
		[XmlIgnore]
		public ActionType Type { get; set; } = ActionType.Empty;

		/// <summary>
		/// Aktionsparameter 'type' (ActionType)
		/// </summary>
		[XmlAttribute("type")]
		public string TypeAsString
		{
			get => Type.ToString().ToLower();
			set
			{
				// An unknown or empty type string sets the enum's default value, because TryParse
				// gives the default on failure.
				Enum.TryParse(value, true, out ActionType type);
				Type = type;
			}
		}

		/// <summary>
		/// Aktionsparameter 'datatype' (ResultDataType)
		/// </summary>
		[XmlIgnore]
		public ResultDataType DataType { get; set; } = ResultDataType.Sales;

		/// <summary>
		/// Aktionsparameter 'datatype' (ResultDataType)
		/// </summary>
		[XmlAttribute("datatype")]
		public string DataTypeAsString
		{
			get => DataType.ToString().ToLower();
			set
			{
				// An unknown datatype falls back to the enum's default, which does not have to be
				// the Sales set in the initializer.
				Enum.TryParse(value, true, out ResultDataType type);
				DataType = type;
			}
		}

		/// <summary>
		/// Aktionsparameter 'propertyname'
		/// </summary>
		[XmlAttribute("propertyname")]
		[DefaultValue("")]
		public string PropertyName { get; set; } = "";

		/// <summary>
		/// Aktionsparameter 'value' (mit DataSource u. Inputformat)
		/// </summary>
		[XmlAttribute("value")]
		public string Value
		{
			get => GetElementValue(_value, InputFormat);
			set => _value = value;
		}

		/// <summary>
		/// Aktionsparameter 'value' als Boolean
		/// </summary>
		[XmlIgnore]
		public bool ValueAsBoolean
		{
			// Only the exact lower-case string "true" counts as true.
			get => Value == "true" ? true : false;
		}

		/// <summary>
		/// Aktionsparameter 'pattern'
		/// </summary>
		[XmlAttribute("pattern")]
		[DefaultValue("")]
		public string Pattern { get; set; } = "";

		/// <summary>
		/// Aktionsparameter 'inputformat'
		/// </summary>
		[XmlAttribute("inputformat")]
		[DefaultValue("")]
		public string InputFormat { get; set; } = "";

		/// <summary>
		/// Works on the raw text, so the check does not need the data source to be filled.
		/// </summary>
		[XmlIgnore]
		public bool IsValueDataSource => _value.StartsWith("datasource:");

		[XmlIgnore]
		public string ValueDataSourceKey
		{
			get { return IsValueDataSource ? _value.Replace("datasource:", "") : ""; }
		}
	}
}
