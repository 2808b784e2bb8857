using Mibelix.Banco.Option;

namespace Mibelix.Banco
{
    // Steht im Namensraum Mibelix.Banco, damit 045 (Mibelix.Banco.Exe.*) und 034 (Mibelix.Banco.Send)
    // dieselbe Aufzählung ohne using finden.

    #region Bestand
    /// <summary>
    /// Spalte Status der Tabelle Bestand (Werte wie BanCoKonstanten.BE_STATUS_*, Anzeige in
    /// clsGrid.GridFillBestand: aktuell, neu, geändert, gelöscht, erledigt, manuell).
    /// </summary>
    public enum BestandStatus
    {
        /// <summary>Neu angelegt durch einen gesendeten Auftrag (HKCDE, HKCSE, HKDSE ...).</summary>
        Vorhanden = BanCoKonstanten.BE_STATUS_NEU,
        /// <summary>Geändert durch einen gesendeten Änderungsauftrag (HKCDN, HKCSA ...).</summary>
        Aktiv = BanCoKonstanten.BE_STATUS_CHG,
        /// <summary>Gelöscht durch einen gesendeten Löschauftrag; bleibt bis zum nächsten Bestandsabruf.</summary>
        Änderung = BanCoKonstanten.BE_STATUS_DEL,
        /// <summary>Manuelle Ausführung durch das Programm (clsManuell liest Status = 8).</summary>
        MANUELL = BanCoKonstanten.BE_STATUS_MAN,
        /// <summary>Spalte Status der Tabelle Aufträge: zurückgestellt ("Auftrag sperren" setzt 1).</summary>
        GESPERRT = BanCoKonstanten.AUFT_STATUS_STOP
    }
    #endregion
}

namespace Mibelix.Banco.Exe
{
    #region Bestand
    /// <summary>
    /// Spalte Typ der Tabelle Bestand (BanCoKonstanten.BE_TYP_*). Als Grundtyp von
    /// clsGrid.GridFillBestand wählt 6 alle Daueraufträge (1, 6, 8, 12) und 4 alle
    /// Terminüberweisungen (0, 2, 4, 9, 13).
    /// </summary>
    public enum BesTyp
    {
        TERMINUEBERWEISUNG = BanCoKonstanten.BE_TYP_SEPA_TU_ONLINE,
        EIGENE_DA_LAUFEND = BanCoKonstanten.BE_TYP_SEPA_DA_ONLINE,
        EIGENE_DA_EINMALIG = BanCoKonstanten.BE_TYP_DA_MANUELL,
        EIGENE_DA_WIEDERHOLT = BanCoKonstanten.BE_TYP_SEPA_DA_MANUELL,
        ONLINE_DA_EINMALIG = BanCoKonstanten.BE_TYP_SEPA_TU_MANUELL,
        /// <summary>manuelle SEPA-Dauerlastschrift, 14 (clsZahlung: HKDDE)</summary>
        DAUERLASTSCHRIFT_MUENCHEN = BanCoKonstanten.BE_TYP_SEPA_LAS_DA_MAN,
        /// <summary>manuelle SEPA-Terminlastschrift, 15 (clsZahlung: HKDSE)</summary>
        TERMINLASTSCHRIFT_MUENCHEN = BanCoKonstanten.BE_TYP_SEPA_LAS_TU_MAN,
        DAUERLASTSCHRIFT_BERLIN = BanCoKonstanten.BE_TYP_LAS_DA,
        TERMINLASTSCHRIFT_BERLIN = BanCoKonstanten.BE_TYP_LAS_TU
    }
    #endregion

    #region Konten
    /// <summary>
    /// Bits der Spalte Flags der Tabelle Konten: Zahlungsart standardmäßig manuell
    /// (BanCoKonstanten.KTO_FLAG_DA/TU/LAS_MANUELL).
    /// </summary>
    public enum KontoEigenschaft
    {
        ManuellEin = BanCoKonstanten.KTO_FLAG_DA_MANUELL,
        ManuellUeb = BanCoKonstanten.KTO_FLAG_TU_MANUELL,
        ManuellLast = BanCoKonstanten.KTO_FLAG_LAS_MANUELL
    }

    /// <summary>Bits der Spalte Flags der Tabelle Konten: Bit 0 = Konto ausgeblendet.</summary>
    public enum KontoFlags
    {
        kfUnsichtbar = BanCoKonstanten.KTO_FLAG_START_HIDE
    }

    /// <summary>
    /// Bits der Spalte Flags der Tabelle Konten: IBAN/BIC des Kontos nicht mehr prüfen
    /// (BanCoKonstanten.KTO_FLAG_CHECK_IBAN).
    /// </summary>
    public enum enuKontoFlags
    {
        AutoCreate = BanCoKonstanten.KTO_FLAG_CHECK_IBAN
    }
    #endregion
}
