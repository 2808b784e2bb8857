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
        NONE = 2,

        // andere Schreibweisen der Aufrufer
        Chip = CHIP, Chipkarte = CHIP, _Chipkarte = CHIP, Chipcard = CHIP, CHIPCARD = CHIP, Cipcard = CHIP,
        HMEDIUM_CHIPCARD = CHIP, hbmChipcard = CHIP,
        Datei = DISK, Disk = DISK, DiskDatei = DISK, Diskette = DISK, mibelixDiskette = DISK, File = DISK,
        HMEDIUM_DIR = DISK, Sec = DISK, SOFTPSE = DISK,     // Sicherheitsdatei (Soft-PSE)
        NoCard = NONE, Online = NONE, PinTan = NONE, _PinTan = NONE, hbmPinTan = NONE, hbmPinTan3 = NONE,
        Institut = NONE,    // kein eigenes Medium, z.B. PayPal

        RDH = 3,            // RDH-Datenträger in der Einrichtung (022)
        HMEDIUM_SECCOS = 4  // SECCOS-Karte in der Einrichtung (022)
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

        // andere Schreibweisen der Aufrufer
        Rdh = RDH, HBCI_RDH1 = RDH, RDH1 = RDH, Einfach = RDH,
        HBCI_DDV = RDH,         // KontoEditZugang.ModusName zeigt dafür "RDH-1"
        Ddv = DDV, _DDV = DDV, DDV1 = DDV, HBCI_DDV1 = DDV,
        HBCI_PINTAN = HBCI_PIN_TAN, PinTan = HBCI_PIN_TAN, Pintan = HBCI_PIN_TAN, PINTAN = HBCI_PIN_TAN,
        PIN_TAN = HBCI_PIN_TAN, _PinTan = HBCI_PIN_TAN, PIN = HBCI_PIN_TAN, hbSecPin = HBCI_PIN_TAN,
        mibelixPIN = HBCI_PIN_TAN, PinTan2Step = HBCI_PIN_TAN, PinTanOnline = HBCI_PIN_TAN, PinTanOffline = HBCI_PIN_TAN,
        Zka = HBCI_PIN_TAN,     // ZKA-PIN/TAN: keine Sicherheitsdatei, TAN-Verfahren nötig
        Gesichert = HBCI_PIN_TAN, HBCI = HBCI_PIN_TAN,
        HbSecModusSoft = HBCI_PIN_TAN,  // ohne Schlüsseldatei
        HBCI_RDH3 = RDH_3, HBCI_RDH5 = RDH_5,
        HBCI_RDH = RDH_2, HBCI_RDH2 = RDH_2, RDH2 = RDH_2,   // ModusName zeigt für HBCI_RDH "RDH-2"
        HBCI_RDH7 = RDH_7, RDH7 = RDH_7, RDH_7e = RDH_7, RDHChip = RDH_7,
        HBCI_RDH9 = RDH_9, RDH9 = RDH_9,
        HBCI_RDH10 = RDH_10, RDH10 = RDH_10, RDH_10e = RDH_10, RDHNew = RDH_10,
        HBCI_RAH7 = RAH_7, RAH7 = RAH_7,
        HBCI_RAH9 = RAH_9, RAH9 = RAH_9,
        HBCI_RAH10 = RAH_10, RAH10 = RAH_10,
        _Keyfile = RAH_10, mibelixPIN_EB = RAH_10,  // obere Grenze der HBCI-Verfahren
        mibelixPIN_MD5 = OFFLINE,
        Ebics = EBICS, HBCI_EBICS = EBICS, SEC_EBICS = EBICS, Sec_Ebics = EBICS, _EBICS = EBICS, Ebics_T = EBICS,
        EBICS_OTA = EBICS, EBICSInitNoKeys = EBICS, EbicsChipCard = EBICS, HsmEbics = EBICS, UtfPIN = EBICS, Banco = EBICS,
        PayPal = PAYPAL, PAYPALAPI = PAYPAL, Ssl = PAYPAL,
        Sec_KeinSicherheit = PAYPAL,    // PayPal ohne Bankeintrag
        Sec_DKBSSC = SSC_DKB, FTAPIPlain = SSC_DKB,
        Sec_SSC = SSC, Ssc = SSC, FTAPIEncode = SSC,

        Gemalto = 12,           // Schlüsseldatei im Gemalto-Format
        SyncKE = 13,            // Synchronisierung mit Schlüsseleinreichung
        SyncUser = 14,
        SECURITY_MODE_WAP = 15, // altes WAP-Verfahren, nur noch zum Umstellen
        HBCI4Java = 16,         // Schlüsseldatei von HBCI4Java
        Sec_Abgelehnt = 98,     // Senden abgelehnt (kein Institut zum Konto)
        Unknown = 99,           // noch nicht gelesen, passt zu keinem Zugang
        Undefined = Unknown,
        MoKontost = 102,        // Screen-Scraping, Kontostandvergleich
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
        Alle = 0xFFFFFF,    // alle Kontotypen

        // andere Schreibweisen der Aufrufer
        Keine = None, Nichts = None, MibelixKtNichts = None, unbekannt = None, Unknown = None, _ImAlias = None,
        ktAlle = None,      // MibelixKonten.Fill: None lädt alle
        Giro = Normal, giro = Normal, GiroKonto = Normal, Girokonto = Normal, kto_giro = Normal, ktGiro = Normal,
        ktBank = Normal, Online = Normal, mibelixOnlineKonto = Normal, MibelixKtGiro = Normal, mibelixKontoGiro = Normal,
        mibelixKontoTypGiro = Normal, aBank = Normal, urBank = Normal, mibelixKT_Bank = Normal, mibelixKT_Sammel = Normal,
        alfgirokonto = Normal, Valuta = Normal, EbicsKonto = Normal, Privat = Normal,
        eOffline = Offline, tOfflineKonto = Offline, OfflineKonto = Offline, OFFBUCH = Offline, mibelixKT_Offline = Offline,
        mibelixOffline = Offline, mibelixTypeOffline = Offline, mibelixKontoGiroOffline = Offline, KontoOffline = Offline,
        MibelixKtOffline_Giro = Offline, adDtaus = Offline, atFinTS = Offline, VistenkontoKonto = Offline, Konto = Offline,
        Verrechnung = Offline, ktVerrechnungsKonto = Offline,   // Offline-Konto als Gegenkonto für Umbuchungen
        DEPOT = Depot, Wertpapier = Depot, ktDepot = Depot, aDepot = Depot, DKK = Depot, DepotLZB = Depot,
        mibelixDepotKonto = Depot, MibelixKtDepot = Depot, mibelixTypeDepot = Depot, mibelixKontoPaperbank = Depot,
        mibelixKontoPaperbankoffline = Depot,
        OfflineDepot = DepotOffline, mibelixOfflineDepotKonto = DepotOffline, MibelixKtOffline_Depot = DepotOffline,
        urDepot = DepotOffline, NonFints = DepotOffline, Fondsverwaltung = DepotOffline, ktDepotSammel = DepotOffline,
        mibelixManuellKonto = DepotOffline, mibelixKontoOffline = DepotOffline, atFidaV3 = DepotOffline,
        rChipcard = Geldkarte, ktBargeld = Geldkarte,
        Abrechnung = Rechnung, CreditCard = Rechnung, ktCredit = Rechnung, ktKK = Rechnung, KontoRechnung = Rechnung,
        OfflineRechnung = Rechnung, Rechnungen = Rechnung, OffLinePersonen = Rechnung, MibelixKtPostuebersicht0 = Rechnung,
        ktPaypal = PayPal, mibelixPayPalKonto = PayPal, MibelixKtPayPal = PayPal, atPayPal = PayPal,
        ktBausparen = Bauspar, MibelixKtBauspar = Bauspar, mibelixBausparkasse = Bauspar, mibelixTypeBausparen = Bauspar,
        mibelixKt_all = Alle, mibelixKT_ALL = Alle, eAll = Alle, gesamt = Alle, konAktive = Alle,
        MibelixKtGiroUndDepot = Normal | Depot, mibelixOnlineDepotkonto = Normal | Depot,   // Online- und Depot-Konto
        ktKonto = Normal | Offline, LIST_Giro = Normal | Offline,
        LIST_Portefolio = Depot | DepotOffline,

        Spar = 0x100,           // Spar-, Tagesgeld-, Festgeldkonto
        Sparkonto = Spar, ktSpar = Spar, ktSparen = Spar, mibelixKontoTypSpar = Spar, LIST_Sparen = Spar,
        Tagesgeld = Spar, Festgeld = Spar, Zeitgeld = Spar,
        Versicherung = 0x200, ktVersicherung = Versicherung, VERS = Versicherung,
        Anderes = 0x400, ktAnderes = Anderes,
        PrivKredit = 0x800, ktPrivKredit = PrivKredit,
        Fremd = 0x1000, ktFremd = Fremd,                // Konto eines anderen Inhabers
        OfflineBauspar = 0x2000,
        mibelixNurSepaKonto = 0x4000,                   // nur für SEPA-Daten, ohne Bankzugang
        Kryptokonto = 0x8000,
        KIV = 0x10000,
        Login = 0x20000,                                // nur Anmeldung, kein Senden
        Datex = 0x40000,
        mibelixZweiZweigeZweiKonten = 0x80000,
        mibelixZweiZweigeEinKonto = 0x100000,

        // Gruppen-Bits außerhalb von Alle: eAll & ~(...) lässt alle Kontotypen stehen
        eGiroAlle = 0x1000000,
        eAllHbciAccounts = 0x2000000,
        eAlleFinanzen = 0x4000000
    }
}
