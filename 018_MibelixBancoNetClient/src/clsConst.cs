using Mibelix.Banco.Option;

namespace Mibelix.Banco.NetClient
{
    /// <summary>
    /// Werte der Spalten, die der Netz-Client in Aufträge, BankDaten und Sammelaufträge liest
    /// und schreibt; sie sind dieselben wie im Hauptprogramm (BanCoKonstanten).
    /// </summary>
    static class clsConst
    {
        /// <summary>Spalte Typ der Tabelle Aufträge: 0 = offener, noch nicht gesendeter Auftrag.</summary>
        public enum eJob
        {
            Hbci = BanCoKonstanten.AUFT_TYP_OFFEN
        }

        /// <summary>Spalte Flags der Tabelle BankDaten (BANK_FLAG_*); ein neuer Kontakt hat keines.</summary>
        public enum eBanFlags
        {
            None = 0
        }

        /// <summary>
        /// Spalte Turnus der Sammelaufträge: Anzahl Monate; -1 = einmalig zum Termin (wie
        /// clsSammel.GetTurnusAsLong des Hauptprogramms), 0 = kein Turnus.
        /// </summary>
        public enum eZahlTurnus
        {
            Manuell = -1,
            Keiner = 0,
            Monatlich = 1,
            Monate2 = 2,
            Monate3 = 3,
            Monate6 = 6,
            Monate12 = 12
        }
    }

    /// <summary>Spalte Status der Tabelle Aufträge nach dem Senden (AUFT_STATUS_*; clsResult.SetAuftragStatus).</summary>
    enum eResult
    {
        Data0030 = BanCoKonstanten.AUFT_STATUS_ERROR,
        Ok = BanCoKonstanten.AUFT_STATUS_SUCCESS
    }

    /// <summary>Spalte Status der Umsätze: 1 = neuer Umsatz (UMS_STATUS_NEU).</summary>
    enum eUmsatz
    {
        Umsatz = BanCoKonstanten.UMS_STATUS_NEU
    }

    /// <summary>Spalte Typ der Tabelle Aufträge für Abrufe (HKSAL/HKKAZ): offene Aufträge wie bei EBICS (Typ 0).</summary>
    enum eAuftr
    {
        Kontoauszug = BanCoKonstanten.AUFT_TYP_OFFEN
    }
}
