/*
 * Declares two IDispatch interfaces for chart variants. Both accept Double values keyed by
 * EnumDataContainerValues and carry a Text label, and the WithYears form can also take
 * DataItemYear objects through addYear.
 */
using Mibelix.Banco.Controls.Charts.Enums;
using System;
using System.Windows.Forms.DataVisualization.Charting;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Controls.Charts
{
    #region DataItemVarianteWithYears

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataItemVarianteWithYears
    {
        void add(EnumDataContainerValues type, Double value);
        void addYear(DataItemYear year);
        string Text { get; set; }
    }

    #endregion

    #region DataItemVariante

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataItemVariante
    {
        void add(EnumDataContainerValues type, Double value);
        string Text { get; set; }
    }

    #endregion
}
