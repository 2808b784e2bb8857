namespace Mibelix.Banco.Enumerations
{
    /// <summary>
    /// Werte der Spalte Typ in der Tabelle DepotVerlauf. Saldo (0) sind die Depotsalden, wie sie
    /// clsDbConvert.ConvertDepotSalden900 aus den alten Daten (Typ 30) mit Typ 0 übernimmt.
    /// </summary>
    public enum DepotVerlaufTypen
    {
        Saldo = 0
    }
}
