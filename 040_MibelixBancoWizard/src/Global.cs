/*
 * Holds one shared, settable window reference reachable from any code.
 */
using System.Windows;


namespace Mibelix.Banco.Wizard
{
    public static class Global
    {
        public static Window Owner;
    }
}
