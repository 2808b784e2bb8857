/*
 * Lists the seven base colours that SeriesHandler.setColors turns into colour and grayscale fills.
 */
namespace Mibelix.Banco.Controls.Charts.Enums
{
    public enum EnumSeriesColors
    {
        Orange,
        Green,
        Red,
        Blue,
        Purple,
        Gray,
        Yellow
    }    
}
