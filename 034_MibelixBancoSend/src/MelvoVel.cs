using System;
using Microsoft.Win32;

namespace Mibelix.Utilities
{
    /// <summary>
    /// Hilfsdaten über das System für die Kopfzeile des Sendelogs (Log.GetLog).
    /// </summary>
    internal static class MelvoVel
    {
        internal static class clsWinVersion
        {
            /// <summary>
            /// Name der Windows-Version (ProductName aus der Registry) mit Versionsnummer und
            /// 32/64 Bit; ohne Registry-Eintrag die Versionsangabe der Laufzeit.
            /// </summary>
            public static string Name
            {
                get
                {
                    string name = null;
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                    {
                        if (key != null) name = key.GetValue("ProductName") as string;
                    }
                    if (String.IsNullOrEmpty(name)) name = Environment.OSVersion.VersionString;
                    else name += " (" + Environment.OSVersion.Version.ToString() + ")";
                    return name + (Environment.Is64BitOperatingSystem ? " 64 Bit" : " 32 Bit");
                }
            }
        }
    }
}
