/*
 * Another IDispatch-only data container contract with the same title, year-creation, year-adding
 * and createRandom members as the other IDataContainer interfaces.
 */
using Mibelix.Banco.Controls.Charts;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Controls.Charts.Interfaces;

[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
public interface IDataContainerNettoNetto
{
    string ChartTitel { get; set; }
    DataItemYear createYear(int year);
    void addYear(DataItemYear year);
    void createRandom(int startYear, int count);

}
