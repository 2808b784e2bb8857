// Teil der Vertragsverwaltungs-Schnittstelle (Mibelix.Vvw): die Datenklassen, mit denen Banco
// (039 Vorschau) seine Umsätze an die Vertragserkennung (KategorienVvw) gibt und die erkannten
// Verträge zurückbekommt.
using System.Collections.Generic;

namespace Mibelix.Vvw.Handler
{
    public class BancoHandler
    {
        #region Umsatz
        /// <summary>
        /// Ein Umsatz aus Banco: Buchungsdatum im HBCI-Format "yyyyMMdd", Betrag als Zahl
        /// (Ausgaben negativ). Vertragsart und Vertragsnummer füllt KategorienVvw.SchreibeUmsaetze.
        /// </summary>
        public class UmsatzObject
        {
            public string Buchungsdatum { get; set; }
            public string Verwendungszweck { get; set; }
            public string Name { get; set; }
            public double Betrag { get; set; }
            public string Waehrung { get; set; }
            public string IBAN { get; set; }
            public string GVCode { get; set; }
            public int KontoID { get; set; }

            // von der Erkennung geschrieben
            public Mibelix.Vvw.Classes.MyEnums.EnumItemType Vertragsart { get; set; }
            public string Vertragsnummer { get; set; }
        }
        #endregion

        #region Vertrag
        /// <summary>
        /// Ein erkannter Vertrag, mit dem Konto, von dem er bezahlt wird.
        /// </summary>
        public class VertraegeBanCo : Mibelix.Vvw.Kategorien.VertraegeBanCo
        {
            public int KontoID { get; set; }
        }
        #endregion

        public BancoHandler()
        {
        }
    }
}
