/*
 * An empty type with only a parameterless constructor.
 */
namespace Mibelix.Banco.NetApi
{
    public class clsResult
    {
        public clsResult() { }
    }
}
