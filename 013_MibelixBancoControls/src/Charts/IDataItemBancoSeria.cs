/*
 * IDispatch interface for a named chart series with an Int32 colour. Points are added as x/y pairs
 * with an axis label, optionally each with its own Int32 colour.
 */
using System;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Controls.Charts
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataItemBancoSeria
    {
        string SeriaName { get; set; }
        Int32 ColorAsRgb { get; set; }
        void addDataPoint(Double xValue, Double yValue, String AxisLabel);
        void addDataPointWithColor(Double xValue, Double yValue, String AxisLabel, Int32 ColorAsRgb);
    }
}
