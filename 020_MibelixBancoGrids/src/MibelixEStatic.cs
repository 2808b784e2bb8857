using Mibelix.Banco.Option;

namespace Mibelix.Banco.Grids
{
    /// <summary>
    /// Feste Werte der Umsatz-Tabellen, wie sie die Grids in SQL und Bitmasken verwenden.
    /// </summary>
    public static class MibelixEStatic
    {
        /// <summary>Spalte Typ der Tabelle UmsZusatz.</summary>
        public enum UmsZusatzTyp { Edit = 0, Split = BanCoKonstanten.UMSZUS_TYP_SPLIT }

        /// <summary>Bits der Spalte EditStatus der Umsätze (Bit 2 = Splitbuchung).</summary>
        public enum UmsEditStatus { Keine = 0, Geaendert = 1, Split = BanCoKonstanten.UMS_EDITSTATUS_SPLIT }

        /// <summary>Spalte LeseStatus der Umsätze: 0 gelesen, 1 neu abgeholt, 2 als ungelesen markiert.</summary>
        public enum LeseStatus { gelesen = BanCoKonstanten.UMS_LESESTATUS_READ, neu = BanCoKonstanten.UMS_LESESTATUS_UNREAD, unlesen = 2 }
    }

    /// <summary>
    /// Feste Markierungsfarben (Flags der Umsätze) ohne eigene Farbverwaltung, wie im
    /// Kontextmenü: rot = 4, grün = 5, gelb = 6.
    /// </summary>
    public enum eFarben { keine = 0, rot = BanCoKonstanten.UMS_FLAG_MARK_ROT, gruen = BanCoKonstanten.UMS_FLAG_MARK_GRU, gelb = BanCoKonstanten.UMS_FLAG_MARK_GEL }

    /// <summary>
    /// Spalten der Rechnungsliste (eModus.Rechnungen) in der Reihenfolge der Tabelle:
    /// Ankreuz "+", Fällig am, Empfänger (trägt bei Hinweiszeilen den Hinweistext), ...
    /// </summary>
    public enum GridCol_Rechnungen { Sel = 0, Faellig = 1, Fehler = 2 }
}
