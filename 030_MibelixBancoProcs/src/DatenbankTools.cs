namespace Mibelix.Banco.Procs
{
    /// <summary>
    /// Datenbank-Hilfen; 039 holt sie mit "using static" herein, ruft aber (noch) keine davon auf.
    /// Die Abfragen selbst stehen in Mibelix.Banco.Db (Connection, RecordSet) und in MibelixProcs.
    /// </summary>
    public static class DatenbankTools
    {
    }
}
