/*
 * Pairs a display text with an integer id for combo box entries; ToString returns the text.
 */
namespace Mibelix.Banco.Import
{
    public class CboboxItem
    {
        public string Text { get; set; }
        public int Value { get; set; }
        public override string ToString()
        {
            return Text;
        }
    }
}
