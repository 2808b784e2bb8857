using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe
{
    /// <summary>
    /// Werte der Planung in der Tabelle Bestand: Status und Typ (Kategorie) einer Planung,
    /// wie clsGrid.GridFillPlanung sie auswertet.
    /// </summary>
    internal static class clsPlanung
    {
        /// <summary>
        /// Spalte Status: 4 = erledigt (wird bei "erledigte" gezeigt, sonst ausgeblendet).
        /// </summary>
        public enum PlanStatus
        {
            stat_closed = BanCoKonstanten.BE_STATUS_ERL,
        }

        /// <summary>
        /// Spalte Typ: 32 = geplanter Zahlungseingang (GridFillPlanungEingang).
        /// </summary>
        public enum PlanCategories
        {
            ct_Eingang = BanCoKonstanten.BE_TYP_PLAN_EIN,
        }
    }
}
