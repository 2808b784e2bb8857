/*
 * Converts between PayPal's formats and the HBCI-style strings used in results. Amounts become
 * decimal-comma strings, and PayPal timestamps become "yyyyMMdd" dates and "HHmmss" times. Null
 * input to the PayPal-side converters returns null, which callers turn into "" with ??.
 */
using System;

namespace Mibelix.Banco.Paypal
{
    public class Convert
    {
        public static string FixBetrag(string val)
        {
            if (val == null) return null;
            // Thousands commas are removed before the dot becomes the decimal comma; in the other
            // order every comma would be lost. For example, "1,234.56" becomes "1234.56" and then
            // "1234,56".
            val = val.Replace(",", "");
            val = val.Replace(".", ",");
            return val;
        }

        public static DateTime HbciToDate(string date)

        {
            // Expects at least eight leading digits in yyyyMMdd form, e.g. "20161104"; shorter or
            // non-numeric input throws.
            int iYear = int.Parse(date.Substring(0, 4));
            int iMonth = int.Parse(date.Substring(4, 2));
            int iDay = int.Parse(date.Substring(6, 2));
            return new DateTime(iYear, iMonth, iDay);
        }

        public static string DateToHbci(DateTime date)
        {
            return date.ToString("yyyyMMdd");
        }

        public static string PaypalDateToHbciDate(string val)
        {
            if (val == null) return val;
            // With the trailing Z removed, the clock values are kept as written and not shifted to
            // local time: "2016-11-04T23:24:59Z" gives "20161104" here and "232459" in the time
            // converter below.
            val = val.TrimEnd('Z');
            return DateTime.Parse(val).ToString("yyyyMMdd");
        }

        public static string PaypalDateToHbciTime(string val)
        {
            if (val == null) return val;
            val = val.TrimEnd('Z');
            return DateTime.Parse(val).ToString("HHmmss");
        }
    }
}
