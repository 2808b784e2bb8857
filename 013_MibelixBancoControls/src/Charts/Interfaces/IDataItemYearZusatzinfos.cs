/*
 * IDispatch COM contract whose single member, addText, hands strings to the implementing object.
 */
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Controls.Charts.Interfaces;

[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
public interface IDataItemYearZusatzinfos
{
    void addText(string text);
}
