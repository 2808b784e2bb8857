/*
 * IDispatch-only data container contract carrying the shared title, createYear, addYear and
 * createRandom members used by the other container interfaces.
 */
using Mibelix.Banco.Controls.Charts;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Controls.Charts.Interfaces;

[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
public interface IDataContainerSteuervorteil
{
    string ChartTitel { get; set; }
    DataItemYear createYear(int year);
    void addYear(DataItemYear year);
    void createRandom(int startYear, int count);

}
