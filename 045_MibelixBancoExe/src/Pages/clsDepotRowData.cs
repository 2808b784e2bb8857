/*
 * Plain data holder for one depot row: three integer keys set together by one constructor, and
 * three text fields assigned separately afterwards.
 */
namespace Mibelix.Banco.Exe.Pages
{
    public class clsDepotRowData
    {
        /// <summary>
        /// Leaves every integer at zero and every text field null.
        /// </summary>
        public clsDepotRowData()
        { }
        public clsDepotRowData(int id, int commid, int rownumber)
        {
            ID = id;
            CommID = commid;
            RowNumber = rownumber;
        }

        public int ID { get; set; }
        public int CommID { get; set; }
        public int RowNumber { get; set; }
        public string wkn { get; set; }
        public string isin { get; set; }
        public string name { get; set; }
    }
}
