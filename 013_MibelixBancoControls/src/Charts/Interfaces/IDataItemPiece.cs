/*
 * IDispatch COM contract for one chart item holding label Text, a double Value and a bool Exploded
 * flag.
 */
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Controls.Charts.Interfaces
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataItemPiece
    {
        string Text { get; set; }
        double Value { get; set; }
        bool Exploded { get; set; }

    }
}
