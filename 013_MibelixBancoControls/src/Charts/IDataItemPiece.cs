/*
 * IDispatch interface for one labelled Double value with a read/write Exploded flag.
 */
using System;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Controls.Charts
{
    #region DataItemPiece

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataItemPiece
    {
        string Text { get; set; }
        Double Value { get; set; }
        bool Exploded { get; set; }
    }

    #endregion
}
