/*
 * A plain data record with an ID, a Parent ID, name, number and flags; ToString returns Name, so
 * list controls show it.
 */
namespace Mibelix.Banco.Grids
{
    public class MibelixKostenstelle
    {
        public int ID { get; set; }
        public int Parent { get; set; }
        public string Name { get; set; }
        public int Nr { get; set; }
        public bool Einnahmen { get; set; }
        public int Flag { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
