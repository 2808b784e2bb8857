/*
 * Application-wide static slots for a shared image set and an owner window.
 */
using System.Windows;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Login
{
    public static class Global
    {
        public static Banco.Procs.MibelixImages Images;
        public static Window Owner;
    }
}
