/*
 * IDispatch COM contract for a per-year item that takes double values keyed by an
 * EnumDataContainerValues member.
 */
using Mibelix.Banco.Controls.Charts.Enums;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Controls.Charts.Interfaces;

[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
public interface IDataItemYear
{
    void add(EnumDataContainerValues type, double value);

}
