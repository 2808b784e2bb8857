/*
 * IDispatch interface for a year entry whose single call takes a Double keyed by an
 * EnumDataContainerValues member.
 */
using Mibelix.Banco.Controls.Charts.Enums;
using System;
using System.Windows.Forms.DataVisualization.Charting;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Controls.Charts
{
    #region DataItemYear

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataItemYear
    {
        void add(EnumDataContainerValues type, Double value);
    }

       #endregion
}
