using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Spalten Status und LeseStatus der Tabelle Umsätze, wie frmUmsNeue sie beim Schließen setzt:
    /// Status 1 = neu abgeholt, 0 = alt; LeseStatus 2 = vom Benutzer als ungelesen markiert (bleibt),
    /// 0 = keine Markierung (gelesen).
    /// </summary>
    internal enum eStatusMark
    {
        Old = 0,
        Unmark = 0,
        Read = 2,
    }

    /// <summary>
    /// Spalte Flags der Umsätze: 1 = als Lastschrift markiert (MibelixWriteToDB, "Las+").
    /// </summary>
    internal enum eUmsFlags
    {
        bePlanned = 1,
    }

    internal static class MibelixFarbenObj
    {
        /// <summary>
        /// Markierungen der Umsätze (Flags) im Kontextmenü: keine, rot, grün, gelb.
        /// </summary>
        public enum eStatusFlag
        {
            keine = Mibelix.Banco.Grids.eFarben.keine,
            rot = Mibelix.Banco.Grids.eFarben.rot,
            gruen = Mibelix.Banco.Grids.eFarben.gruen,
            gelb = Mibelix.Banco.Grids.eFarben.gelb,
        }
    }

    internal static class MibelixFarben
    {
        /// <summary>
        /// Farbtypen von BralaLia.Farben.Typ(); Status sind die Markierungsfarben der Umsätze.
        /// </summary>
        public enum eFarbenTypen
        {
            Status = BanCoKonstanten.FARB_TYP_UMS,
            Umsaetze = BanCoKonstanten.FARB_TYP_UMS,
        }

        /// <summary>
        /// Feste Markierungsfarben ohne eigene Farbverwaltung (Rot im niedrigsten Byte), wie in
        /// frmPlanEingang.
        /// </summary>
        public enum eFarben
        {
            hellrot = 0x3030FF,
            hellgruen = 0x24D424,
            hellgelb = 0x40E5FE,
        }
    }
}
