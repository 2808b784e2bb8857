namespace Mibelix.Banco.Parser
{
    /// <summary>Werte der Spalte Typ der Tabelle UmsZusatz.</summary>
    public enum eUmsZusatzTyp
    {
        Spl = 1
    }

    /// <summary>Bits der Spalte EditStatus der Tabelle Umsätze.</summary>
    public enum eEditStatus
    {
        Keine = 0,
        Geaendert = 1,
        Splitt = 2
    }
}
