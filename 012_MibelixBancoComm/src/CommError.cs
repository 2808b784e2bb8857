/*
 * Keeps the last communication error code and text in shared static properties. Every Error
 * instance reads them live and formats them as "Text (Code)".
 */
namespace Mibelix.Banco.Comm
{
    internal static class CommError
    {
        public static mibelixCommFehler Code   { get; set; }
        public static string				Text   { get; set; }
    }

    public class Error
    {
        public mibelixCommFehler Code { get { return CommError.Code; } }
        public string Text { get { return CommError.Text; } }
        public override string ToString()
        {
            return Text + " (" + Code.ToString() + ")";
        }
    }
}
