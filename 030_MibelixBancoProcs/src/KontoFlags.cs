using Mibelix.Banco.Option;

namespace Mibelix.Banco.Procs
{
    /// <summary>
    /// Bits der Spalte Abruf in der Tabelle Konten: was beim Kontoabruf geholt wird.
    /// </summary>
    public enum mibelixKontoAbruf
    {
        Umsatz = BanCoKonstanten.KTO_ABRUF_UMS,     // Umsatzvergangenheit
        Saldo = BanCoKonstanten.KTO_ABRUF_SDO,      // Kontostand
        Sammler = BanCoKonstanten.KTO_ABRUF_DAB,    // Daueraufträge
        Termin = BanCoKonstanten.KTO_ABRUF_TUB,     // Terminüberweisungen
        Depot = BanCoKonstanten.KTO_ABRUF_DEP,      // Depot
        Auszug = BanCoKonstanten.KTO_ABRUF_EKA      // elektronischer Kontoauszug
    }

    /// <summary>
    /// Bits der Spalte Flags in der Tabelle Konten.
    /// </summary>
    public enum mibelixFlagsKonto
    {
        NotLagerfrist = BanCoKonstanten.KTO_FLAG_CHECK_LAS,     // Lastschriften nicht auf Rückgabefrist prüfen
        EbicsSignatur = BanCoKonstanten.KTO_FLAG_EBICS_SIG      // EBICS-Aufträge mit eigener Unterschrift
    }

    /// <summary>
    /// Bits der Spalte Flags in der Tabelle Bank.
    /// </summary>
    public enum mibelixFlagsBank
    {
        Sepaupdate = BanCoKonstanten.BANK_FLAG_UPD_NO_CHK,          // Konten nicht automatisch aus der UPD übernehmen
        Rohdatenabholen = BanCoKonstanten.BANK_FLAG_NO_CAMT,        // Umsätze als Rohdaten statt CAMT holen
        OpticChipTanUSB = BanCoKonstanten.BANK_FLAG_OPT_CHIP_USB    // TAN-Verfahren über optisches chipTAN per USB
    }
}
