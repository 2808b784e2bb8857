/*
 * Frame that differs from the base only in being a tab stop.
 */
using System.Windows.Controls;

namespace Mibelix.Banco.Controls
{
    public class MibelixFrame : Frame
    {
        public MibelixFrame()
        {
            IsTabStop = true;
        }

    }
}
