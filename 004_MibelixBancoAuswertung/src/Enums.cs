namespace Mibelix.Banco.Auswertung
{
    /// <summary>
    /// Kennungen besonderer Zeilen einer Auswertung (RowKey): Umbuchung wie die Pseudo-Kategorie
    /// MibelixKategorien.ID_UMB (-2), Sammelbuchung die Summenzeile (-4), GesamtSaldo die
    /// Gesamt-Zwischensumme (-5).
    /// </summary>
    public enum eKat
    {
        Umbuchung = -2,
        Sammelbuchung = -4,
        GesamtSaldo = -5
    }

    /// <summary>
    /// Art der Tabelle, die AuswDataTable.GetData liefert; der Wert ist die erste Zahlenspalte.
    /// Source ist die Tabelle mit den Beträgen ab Spalte 1.
    /// </summary>
    public static class DataTableType
    {
        public const int Source = 1;
    }
}
