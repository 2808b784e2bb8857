/*
 * Resolves a control-file value: text starting with "datasource:" is replaced by the global data
 * source value for the rest of the text, and any other text is returned unchanged.
 */
using Mibelix.WebScraping.App;
using System;

namespace Mibelix.WebScraping.ControlFile
{
	public class BaseXmlElement
	{
		protected string GetElementValue(string value)
		{
			return GetElementValue(value, "");
		}

		protected string GetElementValue(string value, string inputFormat)
		{
			string result = value;

			if (value.StartsWith("datasource:"))
			{
				string key = value.Replace("datasource:", "");
				result = AppGlobal.DataSourceValues.GetValue(key);

				if (result != "" && inputFormat != "")
				{
					// Formatting a string argument ignores the format, so only Startdatum and
					// Enddatum change, after being parsed to DateTime; an unknown key yields ""
					// and skips formatting.
					result = string.Format($"{{0:{inputFormat}}}", result);

					if (key == DataSourceKey.Startdatum.ToString() || key == DataSourceKey.Enddatum.ToString())
					{
						if (DateTime.TryParse(AppGlobal.DataSourceValues.GetValue(key), out DateTime objVal))
							result = string.Format($"{{0:{inputFormat}}}", objVal);
					}
				}
			}

			return result;
		}
	}
}
