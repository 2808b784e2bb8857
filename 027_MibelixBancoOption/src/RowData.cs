/*
 * Plain holder pairing a flag with a display text and group name.
 */
namespace Mibelix.Banco.Option
{
    public class RowData
    {
        public BralaLia.mibelixFlags Flag { get; set; } 
        public string Text { get; set; }
        public string GroupName { get; set; }
    }
}
