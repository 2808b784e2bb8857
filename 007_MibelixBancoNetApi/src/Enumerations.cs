namespace Mibelix.Banco.NetApi
{
    /// <summary>
    /// Banco API error codes
    /// </summary>
    public enum ErrCodes
    {
        /// <summary>
        /// Kein Fehler
        /// </summary>
        NoError,
        /// <summary>
        /// Nicht eingeloggt
        /// </summary>
        NotLoggedIn,
        /// <summary>
        /// Benutzer hat Vorgang abgebrochen
        /// </summary>
        UserAbort,
        /// <summary>
        /// Es ist bereits ein Benutzer eingeloggt
        /// </summary>
        AlreadyLoggedIn,
        /// <summary>
        /// Benutzer nicht gefunden
        /// </summary>
        UserNotFound,
        /// <summary>
        /// Passwort ungültig
        /// </summary>
        InvalidPassword,
        /// <summary>
        /// Fehler beim Öffnen der Datenbank
        /// </summary>
        OpenDatabase,
        /// <summary>
        /// Benutzer hat keine Rechte für diese Funktion
        /// </summary>
        NoRights,
        /// <summary>
        /// Funktion ungültig
        /// </summary>
        FunctionInvalid,
        /// <summary>
        /// Die vorhandene Registrierung ist für diese Funktion nicht gültig
        /// </summary>
        KeyInvalid,
        /// <summary>
        /// Die aktuelle Version ist nicht für die vorhandene Registrierung gültig.
        /// Prüfen Sie gegebenenfalls auf Updates.
        /// </summary>
        VersionInvalid,
        /// <summary>
        /// In der Datenbank sind keine Benutzer vorhanden
        /// </summary>
        NoUsers,
        /// <summary>
        /// Unspezifizierter Fehler
        /// </summary>
        Unspecified
    }
    /// <summary>
    /// Art des Mediums, auf welchem die Schlüssel gespeichert sind
    /// </summary>
    public enum HbMedium
    {
        /// <summary>
        /// The numbers are given explicitly, so keep them as they are when adding members.
        /// </summary>
        CHIP = 0,     // Kryptokarte
        DISK = 1,     // Diskette, Dateisystem
        NONE = 2
    }

    /// <summary>
    /// Sicherheitsmodi
    /// </summary>
    public enum HbSecModus
    {
        /// <summary>
        /// The values are explicit and not continuous. Numbers 3 and 4, 12 to 19, and other gaps
        /// belong to no member, so a cast from int can yield a value with no name.
        /// </summary>
        RDH = 0,      // RDH-Verfahren
        DDV = 1,      // DDV-Verfahren
        HBCI_PIN_TAN = 2,   // HBCI mit PIN/TAN
        /// <summary>
        /// The RDH variants are not numbered in version order. For example, RDH_2 is 7 while RDH_3
        /// is 5, so do not compare them by size.
        /// </summary>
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

        /// <summary>
        /// These codes start at 100, away from the HBCI range.
        /// </summary>
        SSC_DKB = 100,
        SSC = 101,
    }

    /// <summary>
    /// The values are single bits, so kinds can be combined with | and tested with &amp;. None (0)
    /// matches no bit.
    /// </summary>
    public enum mibelixKontoTyp
    {
        /// <summary>
        /// unbekannter Kontotyp
        /// </summary>
        None = 0x0,
        /// <summary>
        /// normales Online-Konto
        /// </summary>
        Normal = 0x1,
        /// <summary>
        /// Offline-Konto
        /// </summary>
        Offline = 0x2,
        /// <summary>
        /// Depot
        /// </summary>
        Depot = 0x4,
        /// <summary>
        /// Offline-Depot
        /// </summary>
        DepotOffline = 0x8,
        /// <summary>
        /// reines Auszahlungskonto
        /// </summary>
        Geldkarte = 0x10,
        /// <summary>
        /// Kreditkarte von Visa, Carecard etc.
        /// </summary>
        Rechnung = 0x20,

        /// <summary>
        /// PayPal-Konto
        /// </summary>
        PayPal = 0x40,

        /// <summary>
        /// Bausparkonto
        /// </summary>
        Bauspar = 0x80,
        /// <summary>
        /// Typ-Bit 0x100 (im Hauptprogramm Spar-, Tagesgeld-, Festgeldkonto), online abrufbar
        /// </summary>
        k5 = 0x100,
        /// <summary>
        /// alle Kontotypen
        /// </summary>
        Alle = 0xFFFFFF,
        // Namen der NetApi-Demo (024) für dieselben Typen
        Mibelix_KT_Online = Normal,
        Mibelix_KT_Offline = Offline,
        Mibelix_KT_Depot = Depot,
        Mibelix_KT_OfflineDepot = DepotOffline,
        Mibelix_KT_PayPal = PayPal
    }
    /// <summary>
    /// Error occured at...
    /// </summary>
    public enum eErrorElement
    {
        /// <summary>
        /// The values are explicit and start at 0 for the amount field.
        /// </summary>
        Betrag = 0,
        VWZ = 1,
        EmpfKonto = 2,
        EmpfBLZ = 3,
        TextSchl = 4,
        Waehrung = 5
    }

    /// <summary>
    /// The implicit values 0 to 3 match the first four eZahlTyp members by position and meaning.
    /// Keep both enums in the same order.
    /// </summary>
    public enum eSammelTyp
    {
        Ueberweisung,
        BasisLast,
        FirmenLast,
        Cor1Last,
        // Name der NetApi-Demo (024): Sammel-Lastschrift
        EinzugSammel = BasisLast
    }

    public enum eStatus
    {
        /// <summary>
        /// Empty is 0, so a default-initialised status reads as Empty.
        /// </summary>
        Empty = 0,
        Ready = 1,
        Unsent = 2,
        Sent = 3,
        Error = 4,
        Warning = 5,
        Success = 6,
        /// <summary>
        /// Spalte Status der Tabelle Aufträge für neue Aufträge: 0 = sendebereit, was MibelixSend.SendX sendet
        /// </summary>
        NeuAbruf = 0,
        // Namen der NetApi-Demo (024) für dieselben Zustände
        Mibelix_Auftr_BereitZumSenden = Ready,
        Mibelix_Auftr_NichtGesendet = Unsent,
        Mibelix_Auftr_GesendetKeineRueckantwort = Sent,
        Mibelix_Auftr_Fehlerrueckmeldung = Error,
        Mibelix_Auftr_Warnungrueckmeldung = Warning,
        Mibelix_Auftr_Erfolgreich = Success
    }

    /// <summary>
    /// Spalte Typ der Tabelle Aufträge (wie im Hauptprogramm): 0 = offener Auftrag
    /// </summary>
    internal enum mibelixAuftrsTyp
    {
        Request = 0
    }

    /// <summary>
    /// Spalte Typ der Tabelle OffeneUmsätze (wie im Hauptprogramm): 1 = ungebuchter Umsatz
    /// </summary>
    internal enum mibelixOffeneUmsatzTyp
    {
        Ungebucht = 1
    }
    /// <summary>
    /// Überweisungstypen
    /// </summary>
    public enum eZahlTyp
    {
        /// <summary>
        /// Inländische Überweisung in Euro
        /// </summary>
        Ueberweisung,
        /// <summary>
        /// Basislastschrift
        /// </summary>
        BasisLastschrift,
        /// <summary>
        /// Firmenlastschrift
        /// </summary>
        FirmenLastschrift,
        /// <summary>
        /// COR1-Lastschrift
        /// </summary>
        Cor1Lastschrift,
        /// <summary>
        /// Terminüberweisung
        /// </summary>
        TerminUeberweisung,
        /// <summary>
        /// Auslandsüberweisung / SEPA Inland
        /// </summary>
        Auslandsueberweisung
    }

    /// <summary>
    /// This is a bit-flag set. Each function has one bit, so several can be held and tested in one
    /// value.
    /// </summary>
    internal enum enFunctions
    {
        None = 0x0,
        Konten = 0x1,
        UmsDB = 0x2,
        OnlineUms = 0x4,
        OnlineSaldo = 0x8,
        Ueberweisung = 0x10,
        Ausland = 0x20,
        BasisLas = 0x40,
        FirmenLas = 0x80,
        Cor1Las = 0x100,
        /// <summary>
        /// The collective orders take the next bits after the single-payment kinds. New functions
        /// need 0x800 and up.
        /// </summary>
        SammelUeberweisung = 0x200,
        SammelLastschrift = 0x400
    }
}
