/*
 * Holds WPF value converters for the banco grids, each turning a bound cell value into display
 * text, a brush or an image source. Most read shared static state on Global at conversion time,
 * such as the active account type, the grid mode, the planning flag and the category, account,
 * colour and image lists. That state must be set before the bindings refresh, or the cells show
 * results for the old mode. Several converters are one-way because their ConvertBack throws
 * NotSupportedException, while the others hand the value or its text back unchanged.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Data;
using System.Globalization;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Grids
{
    #region <Data-Converter>
    /// <summary>
    /// Ignores the bound value and picks a placeholder text only from Global.gAktivKontoTyp and
    /// Global.gModus.
    /// </summary>
    public class KeinDataTextConverter : IValueConverter
    {
        public Object Convert(Object value,
            Type targetType,
            Object parameter,
            CultureInfo culture)
        {
            // With no active account, every mode except Vertraege returns KEINE_DATEN before the
            // switch, so Vertraege still reaches its own text.
            if (Global.gAktivKontoTyp == mibelixKontoTyp.Keine && Global.gModus != MibelixGridBase.eModus.Vertraege)
                return Global.KEINE_DATEN;
            switch (Global.gModus)
            {
                // In the two depot modes, a Wertpapier or Fondsverwaltung account breaks out to
                // the general KEINE_DATEN, and any other account type gets KEINE_DATEN_KONTO.
                case MibelixGridBase.eModus.Depot2:
                case MibelixGridBase.eModus.DepotOrderbuch:
                    if (Global.gAktivKontoTyp != mibelixKontoTyp.Wertpapier && 
                        Global.gAktivKontoTyp != mibelixKontoTyp.Fondsverwaltung)
                        return Global.KEINE_DATEN_KONTO;
                    break;
                case MibelixGridBase.eModus.UmsVorschau:
                    // For example, a Zeitgeld account in UmsVorschau gives KEINE_DATEN_UMS_KONTO,
                    // while any other non-empty type gives KEINE_DATEN.
                    if (Global.gAktivKontoTyp == mibelixKontoTyp.Wertpapier ||
                        Global.gAktivKontoTyp == mibelixKontoTyp.Fondsverwaltung ||
                        Global.gAktivKontoTyp == mibelixKontoTyp.Zeitgeld)
                        return Global.KEINE_DATEN_UMS_KONTO;
                    return Global.KEINE_DATEN;
                case MibelixGridBase.eModus.Vertraege:
                    return Global.KEINE_DATEN_VERTRAEGE;
            }

            return Global.KEINE_DATEN;
        }
        public Object ConvertBack(Object value,
            Type targetType,
            Object parameter,
            CultureInfo culture)
        {
            return value;
        }
    }
    /// <summary>
    /// Expects values[0] to be an ID that is looked up in Global.gKat and values[1] to be a Boolean
    /// that marks a split booking.
    /// </summary>
    public class MultiKategorieConverter : IMultiValueConverter
    {
        public Object Convert(Object[] values,
            Type targetType,
            Object parameter,
            CultureInfo culture)
        {
        try
        {
            Int16 i = 0;
            // If values[1] is not a Boolean, the cast throws and the catch returns the text of
            // values[0], or null when values[0] is null.
            Boolean b = (Boolean)values[1];
            // A true flag wins over any ID, so a split row always shows "(Splitbuchung)".
            if (b)
                return ("(Splitbuchung)");
            // ID 0 shows as empty. Text that is not an Int16, such as "abc" or "40000", is
            // returned as its own text at the end.
            if (Int16.TryParse(values[0].ToString(), out i))
            {
                switch (i)
                {
                    case 0:
                        return "";
                    default:
                        if (Global.gKat != null)
                            return (Global.gKat.NameByID(i));
                        else
                            return "";
                }
            }
            return values[0].ToString();
        }
        catch
        {
          return values[0]?.ToString();
        }
        }
        public Object[] ConvertBack(Object value,
            Type[] targetType,
            Object parameter,
            CultureInfo culture)
        {
            return new Object[] { value.ToString() };
        }
    }
    /// <summary>
    /// Turns an account ID into the account name, with fallbacks for unknown, missing or inactive
    /// accounts.
    /// </summary>
    public class KontoIDToNameConverter : IValueConverter
    {
        public Object Convert(Object value,
            Type targetType,
            Object parameter,
            CultureInfo culture)
        {
            Int16 i = 0;
            try
            {
                // Non-numeric values come back unchanged. A null value throws in ToString and the
                // outer catch returns it as is.
                if (Int16.TryParse(value.ToString(), out i))
                {
                    try
                    {
                        // Before the account list is loaded, the raw bound value is shown.
                        if (Global.gKonten == null)
                            return (value);
                        String s = Global.gKonten.KontoNameByID(i);
                        // An empty name returns the parsed Int16 rather than the original text, so
                        // "07" shows as 7.
                        if (String.IsNullOrEmpty(s))
                            return i;
                        else
                            return s;
                    }
                    catch
                    {
                        // An exception from the active list is taken to mean an inactive account.
                        // With no inactive name found, 12 becomes "(Konto 12 inaktiv)".
                        if (Global.gKontenInaktiv != null)
                        {
                            String s2 = Global.gKontenInaktiv.KontoNameByID(i);
                            if (String.IsNullOrEmpty(s2))
                                return ("(Konto " + value?.ToString() + " inaktiv)");
                            else
                                return s2;
                        }
                        return ("(Konto " + value?.ToString() + " inaktiv)");

                    }
                }
                else
                    return value;
            }
            catch
            {
                return value;
            }
        }
        public Object ConvertBack(Object value,
            Type targetType,
            Object parameter,
            CultureInfo culture)
        {
            return value;
        }
    }
    /// <summary>
    /// Maps a numeric repetition code to its German display text.
    /// </summary>
    public class TurnusConverter : IValueConverter
    {
        public Object Convert(object value,
            Type targetType,
            object parameter, 
            CultureInfo culture)
        {
            Int32 i;

            // A failed parse leaves i at 0, so non-numeric text shows as "einmalig". Only numbers
            // missing from the list reach the final line, where 7 shows as "7".
            Int32.TryParse(value.ToString(), out i);
            switch (i)
            {
                // -2 gives an empty cell, and both -1 and 0 show "einmalig".
                case -2:
                    return "";
                case -1:
                    return "einmalig";
                case 0:
                    return "einmalig";
                case 1:
                    return "jeden Monat";
                case 2:
                    return "jeden 2. Monat";
                case 3:
                    return "jedes Quartal";
                case 4:
                    return "jeden 4. Monat";
                case 5:
                    return "jeden 5. Monat";
                case 6:
                    return "jedes Halbjahr";
                case 9:
                    return "jeden 9. Monat";
                case 12:
                    return "jedes Jahr";
                // 13, 26 and 52 produce week-based texts, so codes above 12 are not month counts.
                case 13:
                    return "jede 4. Woche";
                case 26:
                    return "jede 2. Woche";
                case 52:
                    return "jede Woche";
                case 999:
                    return "Individuell";
            }

            return value.ToString();
        }
        
        public Object ConvertBack(Object value,
            Type targetType,
            Object parameter,
            CultureInfo culture)
        {
            return value;
        }
    }
    /// <summary>
    /// Looks up a colour entry by the numeric flag and returns an opaque brush, or null for no
    /// brush.
    /// </summary>
    public class UmsFlagToColorConverter : IValueConverter
    {
        public Object Convert(Object value,
            Type targetType,
            Object parameter,
            CultureInfo culture)
        {
            Int16 i = 0;
            if (value == null)
                return null;
            if (String.IsNullOrEmpty(value.ToString()))
                return null;
    
                // A failed parse leaves i at 0, which is still passed to FarbeByRef.
                Int16.TryParse(value.ToString(), out i);
                Mibelix.Banco.Option.clsFarbe fFarbe = Mibelix.Banco.Option.BralaLia.Farben.Typ(1).FarbeByRef(i);
                if (fFarbe != null)
                {
                    // The colour is split into bytes in machine order. On a little-endian machine,
                    // 0x00FF8000 gives bytes 00, 80, FF, so red is 0, green 128 and blue 255, and
                    // alpha is fixed at 255.
                    Byte[] b = BitConverter.GetBytes(fFarbe.Color);
                    return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, b[0], b[1], b[2]));
                }
           
            // Returning null when no entry matches leaves the binding target with no brush.
            return null;
        }
        public Object ConvertBack(Object value,
            Type targetType,
            Object parameter,
            CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    #endregion

    #region <IWExCoverter>
    /// <summary>
    /// Builds a brush from hex colour text and falls back to a transparent brush on any error.
    /// </summary>
    public class CellColorConverter : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo info)
        {
            try
            {
                System.Windows.Media.Color c = new System.Windows.Media.Color();

                string val = value.ToString();
                int valLen = val.Length;
                //Hex codes from color
                int blue = int.Parse(val.Substring(valLen - 2), NumberStyles.HexNumber);
                int green = int.Parse(val.Substring(valLen - 4, 2), NumberStyles.HexNumber);
                int red = int.Parse(val.Substring(valLen - 6, 2), NumberStyles.HexNumber);

                //Create color from hex codes
                c = System.Windows.Media.Color.FromRgb((byte)red, (byte)green, (byte)blue);
                return new System.Windows.Media.SolidColorBrush(c);
            }
            catch
            {
                // Text shorter than six characters, non-hex digits or a null value throw. The cell
                // then gets fully transparent white, so no colour shows.
                return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 255, 255, 255));
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo info)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
    /// <summary>
    /// Picks a status icon name from the value, with a code table that depends on the planning flag
    /// and the grid mode.
    /// </summary>
    public class StatusToImageConverter : IValueConverter
    {
        public Object Convert(Object value,
            Type targetType,
            Object parameter,
            CultureInfo culture)

        {
            String s = "";

            // The planning flag takes precedence over the mode, and here only 0, 4 and 16 get an
            // icon.
            if (Global.gPlanung)
            {
                switch (value.ToString())
                {
                    case "0":
                        s = "Planung_gelb";
                        break;
                    case "4":
                        s = "Planung_gruen";
                        break;
                    case "16":
                        s = "Planung_rot";
                        break;
                }
            }
            else
            {
                // In the two Auswertung modes, the toolbar Image object is returned directly
                // rather than a Uri. Codes other than 0 and 1 give null.
                if (Global.gModus == MibelixGridBase.eModus.Ausw_Gespeichert ||
                    Global.gModus == MibelixGridBase.eModus.Auswertung_Details)
                {
                    switch (value.ToString())
                    {
                        case "0":
                            return Global.gImages.ToolbarByName("auswertung").Image;
                        case "1":
                            return Global.gImages.ToolbarByName("edit").Image;
                    }
                    return (null);
                }
                else
                {
                    if (Global.gModus == MibelixGridBase.eModus.VopErgebnis)
                    {
                        switch (value.ToString())
                        {
                            case "1":
                                s = "Planung_gruen";
                                break;
                            case "2":
                                s = "Planung_gelb";
                                break;
                            case "3":
                                s = "Planung_rot";
                                break;
                            case "4":
                                s = "SendFehler";
                                break;
                        }
                    }
                    else
                    {
                        // Codes 2, 8 and 256 are listed but leave s empty, so they show no icon,
                        // just like unlisted codes.
                        switch (value.ToString())
                        {
                            case "0":
                                s = "SendOk";
                                break;
                            case "1":
                                s = "SendStop";
                                break;
                            case "2":
                                break;
                            case "3":
                                s = "SendFehler";
                                break;
                            case "5":
                                s = "SendOk";
                                break;
                            case "8":
                                break;
                            case "256":
                                break;
                        }
                    }
                }
            }

            // An empty name or an unloaded image list yields null. Otherwise the UriSource of the
            // named grid icon is returned.
            if (s != "" && Global.gImages != null)
                return Global.gImages.GridIconByName(s).Image.UriSource;
            else
                return null;
        }
        public Object ConvertBack(Object value,
            Type targetType,
            Object parameter,
            CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

   #endregion
}
