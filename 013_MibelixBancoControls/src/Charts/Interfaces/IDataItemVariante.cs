/*
 * IDispatch COM contract for a labelled item that receives double values tagged by an
 * EnumDataContainerValues member through add.
 */
using Mibelix.Banco.Controls.Charts.Enums;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Controls.Charts.Interfaces;

[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
public interface IDataItemVariante
{
    string Text { get; set; }
    void add(EnumDataContainerValues type, double value);

}
