/*
 * Static string fields for a version, a start code and three BDE parts, the last three starting
 * empty.
 */
using System;

namespace Mibelix.Banco.OpticTanWpf {
    class Global {

        // BDE Teile
        public static string Version;
        public static string StartCode;
        public static string Bde1 = "";
        public static string Bde2 = "";
        public static string Bde3 = "";

        public Global() { }

    }
}
