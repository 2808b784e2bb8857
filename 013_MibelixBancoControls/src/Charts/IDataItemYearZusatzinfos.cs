/*
 * IDispatch interface with one call taking a text string. Its attribute is written fully
 * qualified, so the file needs no InteropServices using.
 */
using Mibelix.Banco.Controls.Charts.Enums;
using System.Windows.Forms.DataVisualization.Charting;

namespace Mibelix.Banco.Controls.Charts
{
    #region DataItemYearZusatzinfos

    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataItemYearZusatzinfos
    {
        void addText(string text);
    }

    #endregion
}
