using Mibelix.WebScraping.App;
using System;
using System.Collections.Generic;

namespace Mibelix.WebScraping.Scraping
{
	/// <summary>
	/// Holds the data-source values by key. Setting Iban or Kontonummer also fills their derived
	/// keys, so later lookups find both the raw and the derived form.
	/// </summary>
	internal class DataSourceValues
	{
		private Dictionary<string, object> _values = new Dictionary<string, object>();

		/// <summary>
		/// Sets the value of the specified key.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="value">The value.</param>
		public void Add(string key, bool value)
		{
			Add(key, value.ToString().ToLower());
		}

		/// <summary>
		/// Sets the value of the specified key.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="value">The value.</param>
		public void Add(DataSourceKey key, string value)
		{
			Add(key.ToString(), value);
		}

		/// <summary>
		/// Sets the value of the specified key.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="value">The value.</param>
		public void Add(string key, string value)
		{
			// The formatted IBAN is stored before the raw key, so it is recomputed every time Iban
			// is set.
			if (key == DataSourceKey.Iban.ToString())
				_values[DataSourceKey.IbanFormatiert.ToString()] = AppSupport.FormatIban(value);

			if (key == DataSourceKey.Kontonummer.ToString())
			{
				// Keeps only the last four digits, e.g. "1234567890" gives "7890"; shorter values
				// are kept whole. An empty or null value leaves any older KontonummerL4 as it was.
				if (!string.IsNullOrEmpty(value))
					_values[DataSourceKey.KontonummerL4.ToString()] = value.Length < 4 ? value : value.Substring(value.Length - 4);
			}

			_values[key] = value;
		}

		/// <summary>
		/// Returns the value of the specified key.
		/// </summary>
		/// <param name="key">The key.</param>
		public string GetValue(string key)
		{
			// A missing key and a null value both come back as an empty string, so callers cannot
			// tell them apart.
			if (_values.ContainsKey(key) && _values[key] != null)
				return _values[key].ToString();
			else
				return "";
		}

		public bool ContainsKey(string key)
		{
			return _values.ContainsKey(key);
		}
	}
}
