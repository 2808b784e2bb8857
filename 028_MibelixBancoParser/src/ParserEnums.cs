using Mibelix.Banco.Option;

namespace Mibelix.Banco.Parser
{
    /// <summary>Werte der Spalte Typ der Tabelle UmsZusatz.</summary>
    public enum eUmsZusatzTyp
    {
        Spl = BanCoKonstanten.UMSZUS_TYP_SPLIT
    }

    /// <summary>Bits der Spalte EditStatus der Tabelle Umsätze.</summary>
    public enum eEditStatus
    {
        Keine = 0,
        Geaendert = 1,
        Splitt = BanCoKonstanten.UMS_EDITSTATUS_SPLIT
    }
}
