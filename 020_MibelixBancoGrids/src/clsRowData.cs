/*
 * Pairs an integer ID with an arbitrary data object; the constructor sets both, and both stay
 * writable.
 */
namespace Mibelix.Banco.Grids
{
    public class clsRowData
    {
        public clsRowData(int id, object data)
        {
            ID = id;
            Data = data;
        }
        public int ID { get; set; }
        public object Data { get; set; }
    }
}
