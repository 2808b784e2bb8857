namespace Mibelix.Banco.Procs
{
    /// <summary>
    /// Bits der Spalte Abruf in der Tabelle Konten: was beim Kontoabruf geholt wird
    /// (dieselben Werte wie BanCoKonstanten.KTO_ABRUF_*).
    /// </summary>
    public enum mibelixKontoAbruf
    {
        Umsatz = 0x01,      // Umsatzvergangenheit
        Saldo = 0x02,       // Kontostand
        Sammler = 0x04,     // Daueraufträge
        Termin = 0x08,      // Terminüberweisungen
        Depot = 0x10,       // Depot
        Auszug = 0x20       // elektronischer Kontoauszug
    }

    /// <summary>
    /// Bits der Spalte Flags in der Tabelle Konten (BanCoKonstanten.KTO_FLAG_*).
    /// </summary>
    public enum mibelixFlagsKonto
    {
        NotLagerfrist = 0x0008,     // Lastschriften nicht auf Rückgabefrist prüfen (KTO_FLAG_CHECK_LAS)
        EbicsSignatur = 0x0800      // EBICS-Aufträge mit eigener Unterschrift (KTO_FLAG_EBICS_SIG)
    }

    /// <summary>
    /// Bits der Spalte Flags in der Tabelle Bank (BanCoKonstanten.BANK_FLAG_*).
    /// </summary>
    public enum mibelixFlagsBank
    {
        Sepaupdate = 0x08,          // Konten nicht automatisch aus der UPD übernehmen (BANK_FLAG_UPD_NO_CHK)
        Rohdatenabholen = 0x10,     // Umsätze als Rohdaten statt CAMT holen (BANK_FLAG_NO_CAMT)
        OpticChipTanUSB = 0x20      // TAN-Verfahren über optisches chipTAN per USB (BANK_FLAG_OPT_CHIP_USB)
    }
}
