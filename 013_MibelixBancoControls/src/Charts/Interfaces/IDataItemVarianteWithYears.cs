/*
 * Repeats the IDataItemVariante members and adds addYear, so one item takes both typed values and
 * DataItemYear entries; it is a separate interface, not derived from IDataItemVariante.
 */
using Mibelix.Banco.Controls.Charts.Enums;
using Mibelix.Banco.Controls.Charts;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Controls.Charts.Interfaces;

[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
public interface IDataItemVarianteWithYears
{
    string Text { get; set; }
    void add(EnumDataContainerValues type, double value);
    void addYear(DataItemYear year);

}
