/*
 * Same member set as IDataContainerNettoBrutto but declared as a separate IDispatch-only COM
 * interface, so late-bound callers reach the members by name at run time.
 */
using Mibelix.Banco.Controls.Charts;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Controls.Charts.Interfaces;

[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
public interface IDataContainerNettoBruttoNetto
{
    string ChartTitel { get; set; }
    DataItemYear createYear(int year);
    void addYear(DataItemYear year);
    void createRandom(int startYear, int count);

}
