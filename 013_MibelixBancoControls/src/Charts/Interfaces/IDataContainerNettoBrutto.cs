/*
 * IDispatch-only COM contract for a chart data container: a settable ChartTitel, createYear and
 * addYear for DataItemYear entries, and createRandom taking a start year and a count.
 */
using Mibelix.Banco.Controls.Charts;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Controls.Charts.Interfaces;

[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
public interface IDataContainerNettoBrutto
{
    string ChartTitel { get; set; }
    DataItemYear createYear(int year);
    void addYear(DataItemYear year);
    void createRandom(int startYear, int count);

}
