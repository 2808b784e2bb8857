/*
 * IDispatch COM contract for a named chart series with an integer RGB color; points arrive as x/y
 * double pairs with an axis label, and addDataPointWithColor also takes a per-point integer color.
 */
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Controls.Charts.Interfaces
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataItemBancoSeria
    {
        string SeriaName { get; set; }
        int ColorAsRgb { get; set; }

        void addDataPoint(double xValue, double yValue, string AxisLabel);


        void addDataPointWithColor(double xValue, double yValue, string AxisLabel, int ColorAsRgb);
    }
}
