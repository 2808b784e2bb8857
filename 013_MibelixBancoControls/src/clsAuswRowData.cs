namespace Mibelix.Banco.Controls
{
    /// <summary>
    /// Zeilendaten des Detailgrids der Auswertung: die ID des Umsatzes, seine BuchungsID und,
    /// bei Umbuchungen/Splitbuchungen, die ID der Zeile in UmsZusatz.
    /// </summary>
    public class clsAuswRowData
    {
        #region Konstruktor
        public clsAuswRowData()
        { }
        public clsAuswRowData(int id, string buchungsID)
        {
            ID = id;
            BuchungsID = buchungsID;
        }
        #endregion

        #region Public
        public int ID { get; set; }
        public string BuchungsID { get; set; }
        public int ZusID { get; set; }
        #endregion
    }
}
