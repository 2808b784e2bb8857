/*
 * Holds one account's bank, balance, access and PayPal data as plain properties, and derives what
 * the account can do from them. IsSammelKonto and IsZahlKonto branch on SecModus: for EBICS they
 * search the EbicsOrders text, and for every other mode they search the GVs text. Both searches go
 * through GVErlaubt or EbicsOrderErlaubt, which only test whether a code occurs anywhere in that
 * text.
 */
namespace Mibelix.Banco.Procs
{
    /// <summary>
    /// Ein Konto mit Bank-, Saldo- und Zugangsdaten, wie MibelixKonten.Fill es aus Konten und
    /// BankDaten füllt. Beträge und Daten stehen als Text wie in der Datenbank ("1234,56",
    /// "yyyyMMdd").
    /// </summary>
    public class KontoDaten
    {
        public int KontoID { get; set; }
        public int Nr { get; set; }
        public int Gruppe { get; set; }
        public int BankID { get; set; }
        public string KontoName { get; set; }
        public string KontoNummer { get; set; }
        public string UnterKonto { get; set; }
        public string BLZ_Konto { get; set; }
        public string BLZ_Bank { get; set; }
        public string IBAN { get; set; }
        public string BIC { get; set; }
        public string KontoWährung { get; set; }
        public string BankName { get; set; }
        public string Benutzer { get; set; }
        public string KundenID { get; set; }
        public string Inhaber { get; set; }
        public string Strasse { get; set; }
        public string Ort { get; set; }
        public string Icon { get; set; }
        public mibelixKontoTyp KontoTyp { get; set; }
        public HbSecModus SecModus { get; set; }
        public int OnlineModus { get; set; }
        public int HBCIVersion { get; set; }
        public int BankFlags { get; set; }
        public int KontoFlags { get; set; }
        public string Medien { get; set; }
        public string GVs { get; set; }
        public string EbicsOrders { get; set; }
        public bool NurErlaubteGVs { get; set; }
        public bool HasRightUms { get; set; }

        #region Saldo und Umsätze
        public string Saldo { get; set; }
        public string SaldoStand { get; set; }
        public string SaldoZeit { get; set; }
        public string SaldoAbruf { get; set; }
        public string SaldoAbrufZeit { get; set; }
        public string SaldoUms { get; set; }
        public string UmsStand { get; set; }
        public int UmsZeitraum { get; set; }
        public string UmsDatumVon { get; set; }
        public string UmsDatumBis { get; set; }
        public string KontoMin { get; set; }
        public string KontoMax { get; set; }
        public string AnlageGrenze { get; set; }
        public int SammelEinzelPosten { get; set; }
        public int Gegenkonto { get; set; }
        #endregion

        #region PayPal
        public string ApiPassword { get; set; }
        public string ApiKey { get; set; }
        #endregion

        /// <summary>
        /// Teiltext-Suche in GVs, z.B. "HKCCS".
        /// </summary>
        public bool GVErlaubt(string GV)
        {
            // This is a plain substring test, so a code also matches inside a longer entry. GVs
            // must be set before this is called, because IndexOf is called on it directly and a
            // null GVs throws.
            return GVs.IndexOf(GV) > -1;
        }
        /// <summary>
        /// Teiltext-Suche in EbicsOrders, z.B. "CCT".
        /// </summary>
        public bool EbicsOrderErlaubt(string order)
        {
            // The same substring rule applies here. The EBICS branches below test for an empty
            // list first, so this is only reached when EbicsOrders holds text.
            return EbicsOrders.IndexOf(order) > -1;
        }

        public bool IsOnlineKonto
        {
            get
            {
                // This uses exact equality, not a bit test, so combined types must be listed one
                // by one. KontoTyp 0x5 (Normal | Depot, MibelixKtGiroUndDepot) gives true, but 0x3
                // (Normal | Offline, ktKonto) gives false.
                return KontoTyp == mibelixKontoTyp.Normal || KontoTyp == mibelixKontoTyp.Depot || KontoTyp == mibelixKontoTyp.PayPal || KontoTyp == mibelixKontoTyp.Bauspar || KontoTyp == mibelixKontoTyp.MibelixKtGiroUndDepot;
            }
        }

        /// <summary>
        /// Sammelaufträge möglich; bei EBICS gilt eine leere Auftragsliste als alles erlaubt.
        /// </summary>
        public bool IsSammelKonto
        {
            get
            {
                if (SecModus == HbSecModus.EBICS)
                {
                    // The null or empty check short-circuits, so an EBICS account with no order
                    // list counts as a batch account.
                    return string.IsNullOrEmpty(EbicsOrders) || EbicsOrderErlaubt("CCT") || EbicsOrderErlaubt("CDD");
                }
                // Any one of these codes found in GVs is enough. GVs must not be null here.
                return GVErlaubt("HKBME") || GVErlaubt("HKCCM") || GVErlaubt("HKCME") || GVErlaubt("HKDMC") || GVErlaubt("HKDME");
            }
        }

        /// <summary>
        /// Überweisungen oder Lastschriften möglich; bei EBICS gilt eine leere Auftragsliste als
        /// alles erlaubt.
        /// </summary>
        public bool IsZahlKonto
        {
            get
            {
                if (SecModus == HbSecModus.EBICS)
                {
                    // Unlike IsSammelKonto, AZV also counts here. An account with only "AZV" is a
                    // payment account but not a batch account.
                    return string.IsNullOrEmpty(EbicsOrders) || EbicsOrderErlaubt("AZV") || EbicsOrderErlaubt("CCT") || EbicsOrderErlaubt("CDD");
                }
                // HKDME and HKBME also appear in IsSammelKonto, so an account that offers them
                // passes both checks.
                return GVErlaubt("HKCCS") || GVErlaubt("HKUMB") || GVErlaubt("HKCUM") || GVErlaubt("HKAOM") ||
                       GVErlaubt("HKDSE") || GVErlaubt("HKDME") || GVErlaubt("HKBSE") || GVErlaubt("HKBME");
            }
        }

        /// <summary>
        /// Anzeigetext in den Kontenauswahl-Listen.
        /// </summary>
        public override string ToString()
        {
            // When KontoName is null or empty, the list shows the account number instead. The
            // result is null when both are null.
            if (string.IsNullOrEmpty(KontoName))
                return KontoNummer;
            return KontoName;
        }
    }
}
