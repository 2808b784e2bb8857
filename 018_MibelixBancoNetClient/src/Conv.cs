/// <summary>
/// Conv turns an eight-character date string into a short dotted date and formats an amount string
/// with dot grouping and an optional leading minus. Characters 6–7, 4–5 and 2–3 of the date are
/// joined with dots, so "ABCDEFGH" becomes "GH.EF.CD". Any other length, or an exception, gives "".
/// </summary>
public static class Conv
{
    public static string Hbci2DateStringShort(string HbciDatum)
    {
        try
        {
            if (HbciDatum.Length == 8)
            {
                return (HbciDatum.Substring(6, 2) +
                    "." + HbciDatum.Substring(4, 2) +
                    "." + HbciDatum.Substring(2, 2));
            }
            else
                return ("");
        }
        catch
        {
            return "";
        }
    }

    //Tausender-Punkte und Vorzeichen des Euro-Betrags aufbereiten
    public static string FormatBetrag(string Betrag)
    {
        // Formatierten Euro-Betrag und Seperator bilden       
        string s = "";
        string sBetrag = "";
        string sSep = "";
        string sSeperator = "";
        string sInt = "";

        // Vorzeichen abtrennen
        if (Betrag.StartsWith("-"))
        {
            sSeperator = "-";
            s = Betrag.Substring(1);
        }
        else
            s = Betrag;

        int nL;

        nL = s.LastIndexOf(',');
        if (nL == -1)
            sInt = s;
        else
        {
            sInt = s.Substring(0, nL);
            sSep = s.Substring(nL);
        }
        // Tausender
        if (sInt.Length > 6)
            sInt = sInt.Insert(sInt.Length - 6, ".");
        if (sInt.Length > 3)
            sInt = sInt.Insert(sInt.Length - 3, ".");

        sBetrag = sSeperator + sInt + sSep;
        return sBetrag;
    }
}
