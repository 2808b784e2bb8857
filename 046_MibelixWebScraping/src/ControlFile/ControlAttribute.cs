/*
 * Wraps a text value from the control file that may refer to a data source. A raw value starting
 * with "datasource:" is resolved through the thread's AppGlobal.DataSourceValues each time Value
 * is read, so "datasource:Iban" returns whatever is stored under key "Iban". Other values are
 * returned unchanged.
 */
using Mibelix.WebScraping.App;
using System.Xml.Serialization;

namespace Mibelix.WebScraping.ControlFile
{
    public class ControlAttribute
    {
        private string _value = "";

        [XmlText]
        public string Value
        {
            get
            {
                return GetValue(_value);
            }
            set
            {
                _value = value;
            }
        }

        [XmlIgnore]
        public bool IsValueDataSource => _value.StartsWith("datasource:");

        [XmlIgnore]
        public string ValueDataSourceKey => IsValueDataSource ? _value.Replace("datasource:", "") : "";

        protected string GetValue(string value)
        {
            if (value.StartsWith("datasource:"))
            {
                var key = value.Replace("datasource:", "");
                return AppGlobal.DataSourceValues.GetValue(key);
            }
            return value;
        }
    }
}
