/*
 * IDispatch COM contract bundling chart rendering settings: boolean display and module flags,
 * horizontal and vertical DPI, chart width and height, an EnumImageFormats output format and a
 * background color that also has an integer-format variant.
 */
using Mibelix.Banco.Controls.Charts.Enums;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Controls.Charts.Interfaces
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IRemoteConfig
    {
        bool IsEigennutzung { get; set; }

        bool OnlyBlackAndWhite { get; set; }

        bool ShowValuesInGraph { get; set; }

        bool WithoutFirstYear { get; set; }

        bool HasModulB { get; set; }

        bool HasModulV { get; set; }

        bool HasModulZ { get; set; }

        int DpiX { get; set; }

        int DpiY { get; set; }

        int ChartWidth { get; set; }

        int ChartHeight { get; set; }

        EnumImageFormats imgFormat { get; set; }

        int BackgroundColor { get; set; }

        /// <summary>
        /// BackgroundColor (in Integer Format)
        /// </summary>
        int BackgroundColorAsInt { get; set; }
    }
}
