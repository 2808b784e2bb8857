/*
 * IDispatch-only COM contract repeating the shared data container members: ChartTitel, createYear,
 * addYear and createRandom(startYear, count).
 */
using Mibelix.Banco.Controls.Charts;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Controls.Charts.Interfaces;

[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
public interface IDataContainerNettobelastung
{
    string ChartTitel { get; set; }
    DataItemYear createYear(int year);
    void addYear(DataItemYear year);
    void createRandom(int startYear, int count);

}
