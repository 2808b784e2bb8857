/*
 * Names of the values a data source can supply to control file attributes, such as login data,
 * account identifiers and date ranges.
 */
namespace Mibelix.WebScraping
{
    public enum DataSourceKey
    {
        Anmeldename,
        Passwort,
        PIN,
        Kontonummer,
        Iban,
        IbanFormatiert,
        Zeitraum,
        Startdatum,
        Enddatum,
        Auswertungsdatum,
        AuswahlBundeslaender,
        AuswahlBadenWuerttemberg,
        AuswahlBerlin,
        AuswahlFirmenkunden,
        KontonummerL4,
    }
}
