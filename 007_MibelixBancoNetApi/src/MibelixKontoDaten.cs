/*
 * Holds one account's data as loaded by clsKonten.Fill and derives from it which orders the
 * account supports. GVErlaubt and EbicsOrderErlaubt test by substring search in the stored code
 * lists. IsSammelKonto and IsZahlKonto consult the EBICS list when SecModus is EBICS and the HBCI
 * list otherwise. ToString shows the account name and falls back to the number.
 */
using System;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.NetApi
{
    public class MibelixKontoDaten
    {
        public string KontoNummer { get; set; }

        public string KontoWährung { get; set; }

        public string BLZ_Konto { get; set; }

        public string BLZ_Bank { get; set; }

        public string UnterKonto { get; set; }

        public string BankName { get; set; }

        public string Benutzer { get; set; }

        public string KontoName { get; set; }

        public string UmsStand { get; set; }

        public string SaldoStand { get; set; }

        public string SaldoAbruf { get; set; }

        public string Saldo { get; set; }

        public string SaldoZeit { get; set; }

        public string KontoMin { get; set; }

        public string KontoMax { get; set; }

        public string AnlageGrenze { get; set; }

        public int OnlineModus { get; set; }

        public int BankFlags { get; set; }

        public int KontoFlags { get; set; }

        public int BankID { get; set; }

        public int KontoID { get; set; }

        public int Gruppe { get; set; }

        public string KundenID { get; set; }

        /// <summary>
        /// The code list searched by GVErlaubt. Fill may replace it with the list from the
        /// account's bank row.
        /// </summary>
        public string GVs { get; set; }

        public string Inhaber { get; set; }

        public bool NurErlaubteGVs { get; set; }

        public int HBCIVersion { get; set; }

        public string BPD { get; set; }

        public string Icon { get; set; }

        public mibelixKontoTyp KontoTyp { get; set; }

        public string LimitArt { get; set; }

        public string LimitBetrag { get; set; }

        public string Medien { get; set; }

        /// <summary>
        /// A plain field rather than a property; Fill copies the UmsZeitraum column into it.
        /// </summary>
        public int UmsZeitraum = 0;

        public string IBAN { get; set; }

        public string BIC { get; set; }

        public string Strasse { get; set; }

        public string Ort { get; set; }

        public string EbicsOrders { get; set; }

        public HbSecModus SecModus { get; set; }

        public string ApiPassword { get; set; }

        public string ApiKey { get; set; }

        /// <summary>
        /// Uses a substring match, so a code found anywhere in the list counts. For example, GVs
        /// "HKCCS;HKSAL" with GV "HKSAL" returns true. GVs must not be null.
        /// </summary>
        public bool GVErlaubt(string GV)
        {
            int p = GVs.IndexOf(GV);
            if (p > -1)
                return true;
            else
                return false;
        }
        /// <summary>
        /// The same substring test against EbicsOrders. The EBICS branches below check the list for
        /// empty before calling it.
        /// </summary>
        public bool EbicsOrderErlaubt(string order)
        {
            int p = EbicsOrders.IndexOf(order);
            if (p > -1)
                return true;
            else
                return false;
        }

        /// <summary>
        /// True only for the five account types listed; every other KontoTyp counts as not online.
        /// </summary>
        public bool IsOnlineKonto
        {
            get {
                if (KontoTyp == mibelixKontoTyp.Normal || KontoTyp == mibelixKontoTyp.Depot || KontoTyp == mibelixKontoTyp.PayPal || KontoTyp == mibelixKontoTyp.Bauspar || KontoTyp == mibelixKontoTyp.k5)
                    return true;
                else
                    return false;
            }
        }


        /// <summary>
        /// For EBICS, an empty order list counts as allowed; otherwise CCT or CDD must appear. For
        /// other security modes, one of the five collective codes must appear in GVs.
        /// </summary>
        public bool IsSammelKonto
        {
            get {

                if (SecModus == HbSecModus.EBICS) {
                    if (string.IsNullOrEmpty(EbicsOrders)) {
                        return true;
                    }
                    else {
                        if (EbicsOrderErlaubt("CCT") || EbicsOrderErlaubt("CDD")) {
                            return true;
                        }
                        else
                            return false;
                    }
                }
                else {
                    if (GVErlaubt("HKBME") || GVErlaubt("HKCCM") ||
                        GVErlaubt("HKCME") || GVErlaubt("HKDMC") ||
                        GVErlaubt("HKDME")) {
                        return true;
                    }
                    else {
                        return false;
                    }
                }
            }
        }
        /// <summary>
        /// Follows the same scheme as IsSammelKonto with a wider code set. For EBICS it accepts an
        /// empty list or AZV, CCT or CDD. Otherwise it accepts any of eight transfer and debit
        /// codes, tested in two groups.
        /// </summary>
        public bool IsZahlKonto
        {
            get {
                if (SecModus == HbSecModus.EBICS) {
                    if (string.IsNullOrEmpty(EbicsOrders)) {
                        return true;
                    }
                    else {
                        if (EbicsOrderErlaubt("AZV") || EbicsOrderErlaubt("CCT") || EbicsOrderErlaubt("CDD")) {
                            return true;
                        }
                        else
                            return false;
                    }
                }
                else {
                    if (GVErlaubt("HKCCS") ||
                    GVErlaubt("HKUMB") || GVErlaubt("HKCUM") ||
                    GVErlaubt("HKAOM")) {
                        return true;
                    }
                    else if (GVErlaubt("HKDSE") || GVErlaubt("HKDME") ||
                             GVErlaubt("HKBSE") || GVErlaubt("HKBME")) {
                        return true;
                    }
                    else {
                        return false;
                    }
                }
            }
        }

        public MibelixKontoDaten()
        {
        }

        public MibelixKontoDaten(string kontoNummer, string kontoName, int kontoId)
        {
            KontoNummer = kontoNummer;
            KontoName = kontoName;
            KontoID = kontoId;
        }

        public override string ToString()
        {
            if (string.IsNullOrEmpty(KontoName))
                return KontoNummer;
            return KontoName;
        }

    }
}
