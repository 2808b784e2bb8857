namespace Mibelix.Banco.Db
{
    #region Interfaces
    /// <summary>
    /// COM-Schnittstelle von Connection (ClassInterfaceType.None). Kein Aufrufer im Programm
    /// spricht Connection über diese Schnittstelle an, daher ohne Mitglieder.
    /// </summary>
    public interface IConHelper
    {
    }

    /// <summary>
    /// COM-Schnittstelle von RecordSet (ClassInterfaceType.None). Kein Aufrufer im Programm
    /// spricht RecordSet über diese Schnittstelle an, daher ohne Mitglieder.
    /// </summary>
    public interface IRSHelper
    {
    }
    #endregion
}
