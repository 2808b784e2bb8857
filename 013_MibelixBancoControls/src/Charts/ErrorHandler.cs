/*
 * Creating an instance shows a modal error box with the exception's message and stack trace; the
 * constructor returns only after the user closes the box, and the object keeps no state.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Mibelix.Banco.Controls.Charts
{
    public class ErrorHandler
    {
        public ErrorHandler(Exception ex)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Leider ist ein Fehler aufgetreten. Bitte setzen Sie sich mit dem MIBELIX-Support (01234/5678-90) ");
            sb.Append("in Verbindung.\n\n")
                .Append("Fehler: " + ex.Message + "\n\n")
                .Append("Trace: " + ex.StackTrace);

            MessageBox.Show(sb.ToString(), "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
