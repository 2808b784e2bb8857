using Mibelix.Banco.Option;

namespace Mibelix.Banco.Send
{
    // Werte der Datenbankspalten, die das Senden schreibt und liest.

    #region Aufträge
    /// <summary>Spalte Typ der Tabelle Aufträge: 0 = offener Auftrag.</summary>
    internal enum AuftragsTyp
    {
        Hbci = BanCoKonstanten.AUFT_TYP_OFFEN
    }

    /// <summary>
    /// Spalte Status der Tabelle Aufträge: 0 = sendebereit, 5 = neue Aufträge für "nur neue
    /// senden" (clsDb.LöscheNeueAufträge löscht Status 5).
    /// </summary>
    internal enum mibelixAuftragStatus
    {
        ZuSenden = 0,
        AddRequest = 5
    }

    /// <summary>
    /// Spalte Status der Tabelle Aufträge nach der Rückmeldung der Bank. Entwurf ist wieder
    /// sendebereit (ohne Flag kip wird er beim nächsten Senden wieder hervorgeholt).
    /// </summary>
    internal enum StatusArt
    {
        Entwurf = BanCoKonstanten.AUFT_STATUS_OK,
        Fehlerfrei = BanCoKonstanten.AUFT_STATUS_SUCCESS,
        OKmitFehler = BanCoKonstanten.AUFT_STATUS_WARN,
        Fehler = BanCoKonstanten.AUFT_STATUS_ERROR
    }

    /// <summary>Bits der Spalte Flags der Tabelle Aufträge (Bit 1 wertet der Sendebericht aus).</summary>
    internal enum FlagArt
    {
        kip = 1
    }

    /// <summary>Spalte Beleg der Tabelle Aufträge: 1 = Gutschrift-Beleg, 3 = Lastschrift-Beleg.</summary>
    internal enum BelegArt
    {
        Gutschrift = BanCoKonstanten.AUFT_BELEG_GUT,
        Lastschrift = BanCoKonstanten.AUFT_BELEG_LAST
    }

    /// <summary>Werte für Aufträge (Typ/Status) und offene Umsätze (Typ) beim Screen-Scraping.</summary>
    internal enum mibelixStatus
    {
        Auftrag = 0,
        Daten = 1,
        Fertig = (int)StatusArt.Fehlerfrei,
        Error = (int)StatusArt.Fehler
    }
    #endregion

    #region Offene Umsätze
    /// <summary>Spalte Typ der Tabelle OffeneUmsätze: 0 = gesendeter Auftrag, 1 = ungebuchter Umsatz.</summary>
    internal enum OffeneUmsatzTyp
    {
        Auftrag = BanCoKonstanten.OFF_TYP_GESENDET,
        Ungebucht = BanCoKonstanten.OFF_TYP_MT942
    }

    /// <summary>Spalte Status der Tabelle OffeneUmsätze: 0 = noch nicht bearbeitet.</summary>
    internal enum UmsatzStatus
    {
        Unbekannt = 0
    }
    #endregion

    #region Bestand
    /// <summary>
    /// Spalte Typ der Tabelle Bestand (BanCoKonstanten.BE_TYP_*), dieselben Typen, die der
    /// Bestandsabruf (clsDb.WriteBestandToDb) für HICDB, HICSB und HIDBS schreibt. Die Spalte Status
    /// ist Mibelix.Banco.BestandStatus (045).
    /// </summary>
    internal enum BestandTyp
    {
        Dauerauf = BanCoKonstanten.BE_TYP_SEPA_DA_ONLINE,
        Einmalige = BanCoKonstanten.BE_TYP_SEPA_TU_ONLINE,
        Einzel = BanCoKonstanten.BE_TYP_SEPA_LAS_ONLINE,
        Sammel = BanCoKonstanten.BE_TYP_SEPA_LAS_ONLINE
    }
    #endregion

    #region Konten, Banken, Daten
    /// <summary>
    /// Bits der Spalte Abruf der Tabelle Konten: 0x01 Umsätze, 0x02 Salden, 0x04 Daueraufträge,
    /// 0x08 Termine, 0x10 Depot.
    /// </summary>
    [System.Flags]
    internal enum AbrufModus
    {
        optKontoauszug = BanCoKonstanten.KTO_ABRUF_UMS,
        optLimKum = BanCoKonstanten.KTO_ABRUF_SDO,
        optKontoauszugCamtDtaus = BanCoKonstanten.KTO_ABRUF_DAB,
        optKontoauszugCamtBasis = BanCoKonstanten.KTO_ABRUF_TUB,
        optDepot = BanCoKonstanten.KTO_ABRUF_DEP
    }

    /// <summary>Spalte OnlineKonto der Tabelle Konten: 99 = Screen-Scraping-Konto.</summary>
    internal enum mibelixOnlineModus
    {
        SSC = BanCoKonstanten.KTO_ONLINE_SSC
    }

    /// <summary>Bits der Spalte Flags der Tabelle Banken (die Bits 2 bis 5 setzt die Kontobearbeitung).</summary>
    internal enum mibelixBankFlags
    {
        BenutzerKIDGleich = 0x01
    }

    /// <summary>Spalte Typ der Tabelle Daten.</summary>
    internal enum DatenArt
    {
        Kim = BanCoKonstanten.DAT_TYP_KIM
    }
    #endregion
}
