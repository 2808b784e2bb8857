/*
 * Defines an ElementBase subtype whose objects start empty, take a given Value, or pass a string
 * or byte message and position to the ElementBase constructor.
 */
namespace Mibelix.Banco.Hbci
{
    public class MibelixSubElement:ElementBase
    {
        public MibelixSubElement()
        {
        }

        public MibelixSubElement(string val)
        {
            this.Value = val;
        }

        public MibelixSubElement(string msg, int Position):base(msg, Position)
        {
        }

        public MibelixSubElement(byte[] msg, int Position):base(msg, Position)
        {
        }
    }
}
