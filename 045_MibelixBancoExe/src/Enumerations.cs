using Mibelix.Banco.Comm;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

// Werte der Datenbankspalten, die die Klassen des Hauptprogramms (User, cls*, DemoDaten) lesen und
// schreiben. Wo dieselbe Spalte schon eine Konstante (BanCoKonstanten) oder eine Aufzählung eines
// anderen Teils hat, verweist der Wert darauf, damit eine Spalte nur einen Wert je Bedeutung hat.

namespace Mibelix.Banco.Exe
{
    #region Umsätze
    /// <summary>Spalte LeseStatus der Umsätze: 0 = gelesen (alles andere zählt als neu).</summary>
    public enum mibelixUmsLesen
    {
        none = (int)MibelixEStatic.LeseStatus.gelesen
    }

    /// <summary>Spalte LeseStatus der Umsätze (BanCoKonstanten.UMS_LESESTATUS_*).</summary>
    public enum mibelixReadStatus
    {
        eRead = (int)MibelixEStatic.LeseStatus.gelesen,
        eUnread = (int)MibelixEStatic.LeseStatus.neu
    }

    /// <summary>Spalte LeseStatus der Umsätze für die Anzahl neuer Umsätze im Menü.</summary>
    public enum eUmsatzRead
    {
        Old = (int)MibelixEStatic.LeseStatus.gelesen
    }

    /// <summary>Bits der Spalte EditStatus der Umsätze: Bit 2 = Splitbuchung (UMS_EDITSTATUS_SPLIT).</summary>
    public enum mibelixEditStatusFlags
    {
        eSplitBuchung = (int)MibelixEStatic.UmsEditStatus.Split
    }

    /// <summary>Spalte Typ der Tabelle UmsZusatz: 1 = Teil einer Splitbuchung (UMSZUS_TYP_SPLIT).</summary>
    public enum mibelixAdditionalRecord
    {
        eUmsatzZusatz = (int)MibelixEStatic.UmsZusatzTyp.Split
    }

    /// <summary>Regeltypen, mit denen frmRegelEdit geöffnet wird (wie clsRegeln.enTyp).</summary>
    internal static class clsUmsatzRegeln
    {
        public enum enUmsRegelTyp
        {
            SplitBuchung = (int)clsRegeln.enTyp.SPLIT
        }
    }
    #endregion

    #region Auszüge
    /// <summary>
    /// Spalte Flags der Tabelle Auszüge: 128 = neu abgeholt, noch nicht gelesen (AUSZ_FLAG_NEU,
    /// so setzen ihn Abruf und Demodaten); gelesene Auszüge haben 0.
    /// </summary>
    public enum eAuszugRead
    {
        Gelesen = 0,
        Neu = BanCoKonstanten.AUSZ_FLAG_NEU
    }

    /// <summary>Spalte Flags der Tabelle Auszüge beim Zählen neuer Auszüge je Konto.</summary>
    public enum mibelixAuszugLoadFlag
    {
        Lesevorgang = (int)eAuszugRead.Neu
    }
    #endregion

    #region Bestand
    /// <summary>Spalte Status der Tabelle Bestand für Planungen: 4 = erledigt (BE_STATUS_ERL).</summary>
    public enum mibelixBestStatus
    {
        bstOK = BanCoKonstanten.BE_STATUS_ERL
    }

    /// <summary>
    /// Spalte Flags der Tabelle Bestand. Bei geplanten Eingängen ist Bit 1 (BE_FLG_NEU_EINGANG) das
    /// einzige Kennzeichen, das das Programm setzt (der Parser nach dem Abgleich mit einem Umsatz).
    /// </summary>
    public enum mibelixBestandFlag
    {
        NurStorno = BanCoKonstanten.BE_FLG_NEU_EINGANG
    }

    /// <summary>
    /// Spalte Typ der Tabelle Bestand für Planungen, wie pagePlanung sie bearbeitet: geplante
    /// Ausgänge öffnen die zweite Art (Ausgänge), geplante Eingänge die erste.
    /// </summary>
    public enum PlanFormType
    {
        Dauerauftrag = BanCoKonstanten.BE_TYP_PLAN_AUS,
        Sammelauftrag = BanCoKonstanten.BE_TYP_PLAN_EIN
    }

    /// <summary>
    /// Spalte Typ der Tabelle Bestand für Planungen (clsUms.NeuePlanung, PlanEmpfLegitim):
    /// 32 Eingang, 40 Ausgang, 41 Lastschrift, 48 legitimierter Empfänger.
    /// </summary>
    public enum mibelixLoopType
    {
        eIn = BanCoKonstanten.BE_TYP_PLAN_EIN,
        eOut = BanCoKonstanten.BE_TYP_PLAN_AUS,
        eLast = BanCoKonstanten.BE_TYP_PLAN_LAS,
        eLimit = BanCoKonstanten.BE_TYP_PLAN_EMP
    }

    /// <summary>
    /// Spalte Typ (Tabelle Bestand) und Typ (Tabelle Zahlungen), die clsDb beim Aufräumen und beim
    /// Übernehmen der Empfänger verwendet.
    /// </summary>
    public enum enuPayType
    {
        /// <summary>Tabelle Zahlungen: Zahlung eines Empfängers (ZAHL_TYP_EMPF).</summary>
        Empfaenger = BanCoKonstanten.ZAHL_TYP_EMPF,
        /// <summary>Tabelle Bestand: terminierte SEPA-Überweisung der Bank (HICSB).</summary>
        SepaUeberwTermin = BanCoKonstanten.BE_TYP_SEPA_TU_ONLINE,
        /// <summary>Tabelle Bestand: terminierte SEPA-Lastschrift der Bank (HIDBS).</summary>
        SepaLastSchrNeu = BanCoKonstanten.BE_TYP_SEPA_LAS_ONLINE
    }

    /// <summary>Spalte Status der Tabelle Bestand: überfällige Lastschrift als erledigt markiert.</summary>
    public enum enuPayState
    {
        STATKorrigiert = BanCoKonstanten.BE_STATUS_ERL
    }

    /// <summary>
    /// Spalte Typ der Tabelle Bestand für manuell ausgeführte Aufträge (Status 8), wie clsManuell
    /// sie in Aufträge umsetzt: wiederkehrend (Turnus) oder einmalig.
    /// </summary>
    public static class clsGV
    {
        public enum ebAuftragsTyp
        {
            atTU = BanCoKonstanten.BE_TYP_DA_MANUELL,           // Dauerauftrag (HKDAE / HKTUE)
            atTS = BanCoKonstanten.BE_TYP_TU_MANUELL,           // Terminüberweisung (HKTUE)
            atUS = BanCoKonstanten.BE_TYP_SEPA_DA_MANUELL,      // SEPA-Dauerauftrag (HKCCS, HKCDE)
            atUA = BanCoKonstanten.BE_TYP_SEPA_TU_MANUELL,      // SEPA-Terminüberweisung (HKCCS, HKCSE)
            atDS = BanCoKonstanten.BE_TYP_SEPA_LAS_DA_MAN,      // SEPA-Dauerlastschrift (Kennung, HKDSE)
            atEL = BanCoKonstanten.BE_TYP_SEPA_LAS_TU_MAN,      // SEPA-Terminlastschrift (Kennung, HKDSE)
            atLS = BanCoKonstanten.BE_TYP_LAS_DA,               // Dauerlastschrift (HKLAS)
            atLA = BanCoKonstanten.BE_TYP_LAS_TU,               // Terminlastschrift (HKLAS)
            atCTU = atUS,
            atCTS = atUA
        }
    }
    #endregion

    #region Aufträge
    /// <summary>
    /// Geschäftsvorfälle, deren gesendete Abrufe clsDb.DeleteOldAuftraege löscht; der Name ist die
    /// Kennung in der Tabelle Aufträge.
    /// </summary>
    public enum enuKennung
    {
        HKSAL, HKKAZ, HKCAZ, HKDAB, HKWPD, HKTUB, HKEKA, HKKAU, DKKKU, DKKKS, HKCSB, HKCDB, HKDBS
    }

    /// <summary>Spalte Typ der Tabelle Aufträge: 1 = gesendet (AUFT_TYP_GESENDET).</summary>
    public enum enuTate
    {
        Nachricht = BanCoKonstanten.AUFT_TYP_GESENDET
    }

    /// <summary>Spalte Typ der Tabelle Aufträge: 0 = offener, noch nicht gesendeter Auftrag.</summary>
    public enum eOnlCmdMode
    {
        Normal = BanCoKonstanten.AUFT_TYP_OFFEN
    }

    /// <summary>Spalte Status der Tabelle Aufträge (AUFT_STATUS_*), wie clsGrid sie anzeigt.</summary>
    public static class MibelixAufträge
    {
        public enum MibelixStatus
        {
            sendebereit = BanCoKonstanten.AUFT_STATUS_OK,
            zurückgestellt = BanCoKonstanten.AUFT_STATUS_STOP,
            warnung = BanCoKonstanten.AUFT_STATUS_WARN,
            fehler = BanCoKonstanten.AUFT_STATUS_ERROR,
            bearbeitet = BanCoKonstanten.AUFT_STATUS_SUCCESS
        }
    }

    /// <summary>Spalte Status der Tabelle Sammelaufträge: 0 = wartet auf das Senden.</summary>
    public enum eStatusDauerSamm
    {
        Wartet = BanCoKonstanten.SAMMEL_STATUS_OFFEN
    }

    /// <summary>
    /// Spalte Typ der Tabellen OffeneUmsätze (0 gesendeter Auftrag, 1 ungebuchter Umsatz aus MT942)
    /// und Aufträge (0 offene Einreichung) in der Umsatzvorschau.
    /// </summary>
    public enum eUmsatzVorschau
    {
        Sent = BanCoKonstanten.OFF_TYP_GESENDET,
        MT942 = BanCoKonstanten.OFF_TYP_MT942
    }
    #endregion

    #region Daten, Banken, Depot
    public static partial class clsDb
    {
        /// <summary>Spalte Typ der Tabelle Daten: Einstellungen der Umsatzvorschau (DAT_TYP_UMS_VORSCHAU).</summary>
        public enum enumDaten
        {
            UmsVorSettings = BanCoKonstanten.DAT_TYP_UMS_VORSCHAU
        }
    }

    /// <summary>Spalte Typ der Tabelle Daten: Zeitpunkt und Text des letzten Kontoabrufs.</summary>
    public enum enuDatenTyp
    {
        LetzterAbruf = BanCoKonstanten.DAT_TYP_LETZTER_ABRUF
    }

    /// <summary>Spalte Typ der Tabelle Daten: Bankmeldungen (KIM), Flag 0 = ungelesen.</summary>
    public enum mibelixDatenTyp
    {
        KIMNachr = BanCoKonstanten.DAT_TYP_KIM
    }

    /// <summary>
    /// Spalte Typ der Tabelle Daten: Auszugspfad, Infos des Instituts (KIM) und die E-Mail-Adresse
    /// der Kommunikation (DAT_TYP_COMMMAIL, sonst von niemandem geschrieben).
    /// </summary>
    public enum eDaten
    {
        AuszugPath = BanCoKonstanten.DAT_TYP_AUSZUG_PFAD,
        BscNews = (int)mibelixDatenTyp.KIMNachr,
        Email = BanCoKonstanten.DAT_TYP_COMMMAIL
    }

    /// <summary>Spalte Typ der Tabelle Daten: Wurzelpfad der Umsatzbelege (DAT_TYP_BELEG_PFAD).</summary>
    public enum mibelixData
    {
        eUmsatzRootPath = BanCoKonstanten.DAT_TYP_BELEG_PFAD
    }

    /// <summary>
    /// Spalte Typ der Tabelle Daten für die Benutzer-Optionen der Rechteverwaltung (frmRechteOptionen,
    /// Forms.enmDatenTyp verweist hierher): Is4Augen ist der Schalter des Vier-Augen-Prinzips
    /// (DAT_TYP_VIER_AUGEN), UserOption die Protokollierung "UserBuch\tUserSend" (eigener Typ 31,
    /// kein anderer Daten-Typ des Programms benutzt ihn).
    /// </summary>
    public enum bralaLiaenTyp
    {
        Is4Augen = BanCoKonstanten.DAT_TYP_VIER_AUGEN,
        UserOption = 31
    }

    /// <summary>Spalte Typ der Tabelle DepotVerlauf: 0 = Depotsaldo.</summary>
    public enum mibelixDVerl
    {
        SALDO = (int)Mibelix.Banco.Enumerations.DepotVerlaufTypen.Saldo
    }

    /// <summary>Bits der Spalte Flags der Tabelle Banken: Umsätze nicht als CAMT (HKCAZ) abrufen.</summary>
    public enum BankFlags
    {
        BFBankUmsCAZ = BanCoKonstanten.BANK_FLAG_NO_CAMT
    }
    #endregion

    #region Kommunikation
    /// <summary>
    /// Zustände der Kommunikation (Comm.User.State), ab denen ein Kunde als echter, freigeschalteter
    /// Kunde gilt: real ist die kleinste freigeschaltete Version (RegBasis).
    /// </summary>
    public static class mibelixAccess
    {
        public const mibelixCommState real = mibelixCommState.RegBasis;
    }

    #endregion
}

namespace Mibelix.Banco.Exe.Forms
{
    public partial class frmKontoEdit
    {
        /// <summary>
        /// Seite, die das Konto-Fenster zeigt (Index der Seiten eines Online-Kontos: 0 Konto-Daten,
        /// 1 Zugänge / Medien, 2 PIN, 3 Limits, 4 Abruf, 5 Anschrift).
        /// </summary>
        public enum KontoEditMode
        {
            OnlyKontozugang = 1,
            OnlyKontoAbfr = 4
        }
    }
}

namespace Mibelix.Banco.Exe.DemoDaten
{
    // Werte, die DemoDaten in die Tabellen der Demo-Datenbank schreibt. Jeder Wert ist derjenige,
    // den das Programm für dieselbe Spalte selbst schreibt und liest.

    #region Banken und Konten
    /// <summary>Spalte Sicherheitsmedium der Tabelle BankDaten (0 Chipkarte, 1 Datei).</summary>
    public enum enumHBCIMedium
    {
        HBCI_MEDIUM__CHIPCARD = (int)HbMedium.CHIP,
        HBCI_MEDIUM__FILE = (int)HbMedium.DISK
    }

    /// <summary>Spalte SicherheitsModus der Tabelle BankDaten (HbSecModus).</summary>
    public enum enumSicModi
    {
        Sm_Rdh = (int)HbSecModus.RDH,
        Sm_HBCI_Chipkarte = (int)HbSecModus.DDV,
        Sm_PinTan_220 = (int)HbSecModus.HBCI_PIN_TAN,
        Sm_EBICS = (int)HbSecModus.EBICS
    }

    /// <summary>Spalte KontoTyp der Tabelle Konten (mibelixKontoTyp).</summary>
    public enum enumKontoTyp
    {
        KtoTyp__Giro = (int)mibelixKontoTyp.Normal,
        KtoTyp__OffLine = (int)mibelixKontoTyp.Offline,
        KtoTyp__Depot = (int)mibelixKontoTyp.Depot,
        KtoTyp__DepotOffline = (int)mibelixKontoTyp.DepotOffline,
        KtoTyp__Rechnung = (int)mibelixKontoTyp.Rechnung,
        KtoTyp__Bauspar = (int)mibelixKontoTyp.Bauspar
    }

    /// <summary>
    /// Spalte OnlineKonto der Tabelle Konten: 0 = offline, -1 = online (wie die Kontenübernahme aus
    /// der UPD in 034 clsParams sie anlegt; 99 wäre Screen-Scraping).
    /// </summary>
    public enum enumOnlineTyp
    {
        OnT_OffLine = 0,
        OnT_Online = -1
    }
    #endregion

    #region Bestand und Aufträge
    /// <summary>Spalte Typ der Tabelle Bestand (BanCoKonstanten.BE_TYP_*).</summary>
    public enum enumFinanzAuftrag
    {
        Ft_Übweisung = BanCoKonstanten.BE_TYP_TU_ONLINE,
        Ft_SepaTerminUeberw = BanCoKonstanten.BE_TYP_SEPA_TU_ONLINE,
        Ft_SepaSammellastschrift = BanCoKonstanten.BE_TYP_SEPA_LAS_ONLINE,
        Ft_SepaEinzelDauer = BanCoKonstanten.BE_TYP_SEPA_DA_ONLINE,
        Ft_EinzelTermin = BanCoKonstanten.BE_TYP_TU_MANUELL,
        Ft_SepaLastVariableZeit = BanCoKonstanten.BE_TYP_SEPA_LAS_DA_MAN,  // Kennung HKDDE
        Ft_SepaLastschrift = BanCoKonstanten.BE_TYP_SEPA_LAS_TU_MAN,       // Kennung HKDSE
        Ft_LastDatenträger = BanCoKonstanten.BE_TYP_LAS_DA,
        Ft_SepaSammelLastBLZKtoNeu = BanCoKonstanten.BE_TYP_SAMMEL_VORSCHAU // einmalige Sammelbuchung
    }

    /// <summary>Spalte Status der Tabelle Aufträge (AUFT_STATUS_*), wie clsGrid sie anzeigt.</summary>
    public enum enumAuftragStatus
    {
        AS_DatenaustauschBereit = BanCoKonstanten.AUFT_STATUS_OK,      // sendebereit
        AS_PinTanZurückgestellt = BanCoKonstanten.AUFT_STATUS_STOP,    // zurückgestellt
        AS_Aktiv = BanCoKonstanten.AUFT_STATUS_SUCCESS                  // ausgeführt
    }

    /// <summary>Spalte Flags der Tabelle Sammelaufträge: keine Kennzeichen (256 wäre "Ausführung durch das Programm").</summary>
    public enum enumSammelFlags
    {
        SFlags__Ohne_BLZKtoKtr = 0
    }

    /// <summary>Spalte Status der Tabelle DepotOrder (clsDepot.DEPOT_STATUS_*).</summary>
    public enum enumOrderStatus
    {
        Erfasst = clsDepot.DEPOT_STATUS_VORGEMERKT,
        zur_Löschung = clsDepot.DEPOT_STATUS_STREICHUNG_VORGEMERKT,
        storniert = clsDepot.DEPOT_STATUS_K_GESTRICHEN
    }
    #endregion

    #region Umsätze
    /// <summary>
    /// Status der Umsätze (0 = alt) und Typ der OffeneUmsätze (0 gesendeter Auftrag ohne Buchung,
    /// 1 ungebuchter Umsatz aus MT942).
    /// </summary>
    public enum enumFbType
    {
        FB_Umsatz = (int)BralaLia.mibelixUmsStatus.alt,
        FB_OffenerUms = BanCoKonstanten.OFF_TYP_GESENDET,
        FB_offenerUms_ohneBuchung = BanCoKonstanten.OFF_TYP_GESENDET,
        FB_offenerUms_mitBuchung = BanCoKonstanten.OFF_TYP_MT942
    }

    /// <summary>Spalte Einnahme der Umsätze: 1 = Einnahme.</summary>
    public enum enumEinnahme
    {
        Einnahme__Ja = 1
    }

    /// <summary>Spalte Flags der Umsätze: Bit 0 (Lastschrift, UMS_FLAG_LAS_WARN).</summary>
    public enum enumFlags
    {
        Flags__Bit0 = BanCoKonstanten.UMS_FLAG_LAS_WARN
    }

    /// <summary>Spalte Kategorie der Umsätze: Ausgabe ohne Kategorie (MibelixKategorien.ID_LEER_AUS).</summary>
    public enum enumKategorie
    {
        Kategorie_Uneindeutig = MibelixKategorien.ID_LEER_AUS
    }

    /// <summary>Spalte EditStatus der Umsätze: Bit 1 = geändert.</summary>
    public enum enumUmsEditStatus
    {
        Ums_geaendert = (int)MibelixEStatic.UmsEditStatus.Geaendert
    }

    /// <summary>
    /// Spalte Typ der Tabelle UmsZusatz (1 = Splitbuchung); DemoDaten schreibt denselben Wert als Typ
    /// der gesendeten Aufträge (AUFT_TYP_GESENDET = 1).
    /// </summary>
    public enum enumUmsZusatz
    {
        ZusT_Splittbuchung = (int)MibelixEStatic.UmsZusatzTyp.Split
    }
    #endregion

    #region Empfänger und Zahlungen
    /// <summary>Spalte Typ der Tabelle Empfänger: Inland mit IBAN/BIC (EMP_TYP_INLAND_NEU).</summary>
    public enum enumEmpfTyp
    {
        ET_OnlineÜberweisung = BanCoKonstanten.EMP_TYP_INLAND_NEU
    }

    /// <summary>
    /// Spalte Typ der Tabelle Zahlungen: 10 Rechnung (ZAHL_TYP_RECH); wiederkehrende Zahlungen
    /// (MultiPay) sind Gutschriften (ZAHL_TYP_GUT, pageWiederkehrend zeigt Typ 1 und 2).
    /// </summary>
    public enum enumNeueZahlung
    {
        ZlgTyp__Dauerauftrag = BanCoKonstanten.ZAHL_TYP_GUT,
        ZlgTyp__Terminauftrag = BanCoKonstanten.ZAHL_TYP_GUT,
        ZlgTyp__Rechnung = BanCoKonstanten.ZAHL_TYP_RECH
    }
    #endregion

    #region Daten und Auswertungen
    /// <summary>
    /// Spalte Typ der Tabelle Daten (KIM, Freistellung, Gläubiger-IDs wie 041 clsGlaeubigerID) und
    /// der Tabelle Auswertungen (0 = gespeicherte Auswertung; 1 hieße "in der Sitzung geöffnet").
    /// </summary>
    public enum enumDaten
    {
        Daten_KIM = BanCoKonstanten.DAT_TYP_KIM,
        Daten_Freistell = BanCoKonstanten.DAT_TYP_FREISTELL,
        Daten_GläubigerID = (int)Mibelix.Banco.Serialize.mibelixRecordTypes.GlaeubigerId,
        Daten_AuswertungStandard = BanCoKonstanten.AUSW_TYP_STANDARD,
        Daten_AuswertungVgl = BanCoKonstanten.AUSW_TYP_STANDARD,
        Daten_Auswertung_KontoLinie = BanCoKonstanten.AUSW_TYP_STANDARD
    }
    #endregion
}
