/*
 * Image subclass that adds nothing; its constructor keeps the base defaults.
 */
using System.Windows.Controls;

namespace Mibelix.Banco.Controls
{
    public class MibelixImage : Image
    {
        public MibelixImage()
        {
        }


    }
}
