using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Data;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Grids
{
    #region Betrag

    /// <summary>
    /// Betrag (decimal, double oder Text) zur Anzeige mit Tausenderpunkt und zwei Stellen, z.B.
    /// 1234.5 als "1.234,50". Leere Werte (null, DBNull, "") bleiben leer, nicht lesbarer Text
    /// bleibt unverändert.
    /// </summary>
    public class BetragFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double? d = Betrag(value);
            if (d == null) return (value == null || value is DBNull) ? "" : value;
            return MibelixProcs.FormatBetragOut(d.Value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        /// <summary>
        /// Zahlenwert eines Zellwerts; null bei leerem oder nicht lesbarem Wert.
        /// </summary>
        public static double? Betrag(object value)
        {
            if (value == null || value is DBNull) return null;
            if (value is decimal) return (double)(decimal)value;
            if (value is double) return (double)value;
            if (value is int) return (int)value;
            string s = value.ToString().Trim();
            if (s == "") return null;
            double d;
            if (double.TryParse(s, NumberStyles.Number, CultureInfo.GetCultureInfo("de-DE"), out d)) return d;
            return null;
        }
    }

    /// <summary>Betragsspalten der Auswertungen (wie BetragFormatConverter).</summary>
    public class AuswertungBetragFormatConverter : BetragFormatConverter
    {
    }

    /// <summary>Betragsspalten der Rechnungen (wie BetragFormatConverter).</summary>
    public class RechnungBetragFormatConverter : BetragFormatConverter
    {
    }

    /// <summary>Betragsspalten der Rücklastschrift-Umsätze (wie BetragFormatConverter).</summary>
    public class UmsBetragFormatConverter : BetragFormatConverter
    {
    }

    /// <summary>Betragsspalten der Budgetplanung (wie BetragFormatConverter).</summary>
    public class BudgetBetragFormatConverter : BetragFormatConverter
    {
    }

    /// <summary>
    /// true, wenn der Betrag der Zelle negativ ist (DataTrigger für rote Schrift).
    /// </summary>
    public class IsBetragNegative : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double? d = BetragFormatConverter.Betrag(value);
            return d != null && d.Value < 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }

    /// <summary>
    /// Vorzeichen einer Depot-Differenz: 1 (grün) bei Gewinn, -1 (rot) bei Verlust, sonst 0.
    /// </summary>
    public class GetDepotDiffVorzeichen : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double? d = BetragFormatConverter.Betrag(value);
            if (d == null || d.Value == 0) return 0;
            return d.Value > 0 ? 1 : -1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }

    /// <summary>
    /// Farbe eines Sammelauftrags-Betrags: 1 (rot) bei negativem Betrag, sonst 0 (schwarz).
    /// </summary>
    public class GetSammelColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double? d = BetragFormatConverter.Betrag(value);
            return (d != null && d.Value < 0) ? 1 : 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }

    #endregion

    #region Datum

    /// <summary>
    /// Datum zur Anzeige im kurzen Datumsformat: DateTime direkt, HBCI-Datum ("yyyyMMdd...")
    /// über die ersten acht Zeichen. Anderes bleibt unverändert.
    /// </summary>
    public class DateTimeFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value is DBNull) return "";
            if (value is DateTime) return ((DateTime)value).ToString("d");
            string s = value.ToString();
            if (s.Length >= 8)
            {
                DateTime d = MibelixProcs.ConvHbci2Date(s);
                if (d != DateTime.MinValue) return d.ToString("d");
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }

    /// <summary>
    /// Buchungs-/Wertstellungsdatum der Umsätze (HBCI "yyyyMMdd") als "dd.MM.yyyy".
    /// </summary>
    public class UmsatzDateTimeFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value is DBNull) return "";
            if (value is DateTime) return ((DateTime)value).ToString("dd.MM.yyyy");
            string s = MibelixProcs.ConvHbci2DateString(value.ToString());
            return s == "" ? value : s;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }

    #endregion

    #region Sonstige

    /// <summary>
    /// IBAN in Vierergruppen, z.B. "DE89370400440532013000" als "DE89 3704 0044 0532 0130 00";
    /// ConvertBack entfernt die Leerzeichen wieder.
    /// </summary>
    public class IBANFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value is DBNull) return "";
            string s = value.ToString().Replace(" ", "");
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (i > 0 && i % 4 == 0) sb.Append(' ');
                sb.Append(s[i]);
            }
            return sb.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? "" : value.ToString().Replace(" ", "");
        }
    }

    /// <summary>
    /// Einträge der ComboBox einer Zelle (AddComboBoxColumn): der Zellwert "Zeile:Auswahl" nennt
    /// die Zeile, deren Einträge SetCBItems in Global.CBItems abgelegt hat. Ohne Zeilenangabe
    /// gelten die ersten abgelegten Einträge.
    /// </summary>
    public class ItemsSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (Global.CBItems.Count == 0) return null;
            int row;
            string[] s = (value == null) ? new string[0] : value.ToString().Split(':');
            if (s.Length < 2 || !int.TryParse(s[0], out row))
                return Global.CBItems[0].Items;
            CBColumnItems itms = Global.CBItems.LastOrDefault(c => c.Row == row);
            return itms != null ? itms.Items : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }

    #endregion
}
