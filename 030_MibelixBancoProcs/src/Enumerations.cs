namespace Mibelix.Banco.Procs
{
    // Dieselben Werte wie in 007 (Mibelix.Banco.NetApi, Enumerations.cs). Die NetApi-Bibliothek
    // verweist auf das Hauptprogramm, daher stehen die Typen des Hauptprogramms hier.

    /// <summary>
    /// Art des Mediums, auf welchem die Schlüssel gespeichert sind
    /// </summary>
    public enum HbMedium
    {
        CHIP = 0,     // Kryptokarte
        DISK = 1,     // Diskette, Dateisystem
        NONE = 2
    }

    /// <summary>
    /// Sicherheitsmodi; die Werte stehen so in BankDaten.SicherheitsModus.
    /// </summary>
    public enum HbSecModus
    {
        RDH = 0,      // RDH-Verfahren
        DDV = 1,      // DDV-Verfahren
        HBCI_PIN_TAN = 2,   // HBCI mit PIN/TAN
        RDH_3 = 5,
        RDH_5 = 6,
        RDH_2 = 7,
        RDH_7 = 8,
        RDH_9 = 9,
        OFFLINE = 10,
        RDH_10 = 11,

        RAH_7 = 20,
        RAH_9 = 21,
        RAH_10 = 22,

        EBICS = 30,
        PAYPAL = 40,

        SSC_DKB = 100,
        SSC = 101,
    }

    /// <summary>
    /// Kontoarten als Bits; die Werte stehen so in Konten.KontoTyp.
    /// </summary>
    public enum mibelixKontoTyp
    {
        None = 0x0,         // unbekannter Kontotyp
        Normal = 0x1,       // normales Online-Konto
        Offline = 0x2,      // Offline-Konto
        Depot = 0x4,        // Depot
        DepotOffline = 0x8, // Offline-Depot
        Geldkarte = 0x10,   // reines Auszahlungskonto
        Rechnung = 0x20,    // Kreditkarte von Visa, Carecard etc.
        PayPal = 0x40,      // PayPal-Konto
        Bauspar = 0x80,     // Bausparkonto
        Alle = 0xFFFFFF     // alle Kontotypen
    }
}
