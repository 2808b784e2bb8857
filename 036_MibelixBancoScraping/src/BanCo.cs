using System;
using System.Reflection;

namespace Mibelix.Banco.Scraping
{
    /// <summary>
    /// Versionsangaben des laufenden Programms für den Steuerdatei-Dienst.
    /// </summary>
    internal static class BanCo
    {
        /// <summary>
        /// Programmversion als achtstellige Zahl, je Teil zwei Stellen: 10.0.5.12 ergibt 10000512.
        /// </summary>
        public static long Version8DigitsShort
        {
            get
            {
                Version v = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;
                return (long)(v.Major % 100) * 1000000 + (v.Minor % 100) * 10000 + (Math.Max(v.Build, 0) % 100) * 100 + Math.Max(v.Revision, 0) % 100;
            }
        }
    }
}
