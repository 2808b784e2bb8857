using Mibelix;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows;

namespace Mibelix.Banco.Exe
{
    #region Klasse clsFramework

    internal class clsFramework
    {
        #region Framework-Prüfung durchführen

        // Entry point for the runtime version checking.
        // Attempts to retrieve the version from the registry; if successful, enforces minimum version requirements (4.7).
        // Exceptions during registry access or version checking are caught and logged.

        /// <summary>
        /// Prüft die installierte .Net-Framework-Version.
        /// </summary>
        public static void Check()
        {
            // Prüfe die installierte .Net (Framework) Version
            try
            {
                // get the version from the registy
                Version NetVersion = GetVersionFromRegistry();

                Log.Add("Environment Net Version = " + Environment.Version?.ToString());
                Log.Add("Registry Net Version = " + NetVersion?.ToString());

                // The warning covers versions below 4.7. Any version 5.x or higher passes
                // regardless of its minor number. A missing key reads as 0.0 and triggers the
                // warning.
                if (NetVersion.Major < 4 || (NetVersion.Major < 5 && NetVersion.Minor < 7))
                {
                    MessageBox.Show("Auf Ihrem System ist nur das Microsoft .Net Framework " + NetVersion.Major + "." + NetVersion.Minor + " installiert.\r\nDamit Sie alle Funktionen von MIBELIX-BanCo nutzen können, wird mindestens Version 4.7 benötigt. Bitte führen Sie ein Windows-Update durch", "Microsoft Framework");
                }
            }
            catch (Exception expt)
            {
                Log.Add("Exception bei Check Framework: " + expt.Message);
            }
        }

        #endregion

        #region Registry-Zugriff auf den DotNetFramework

        // Reads the highest installed .NET Framework version from the Windows Registry.
        // Specifically targets the "Release" DWORD value within the v4\Full subkey.
        // Converts the internal integer release key into a readable Version object via CheckFor45PlusVersion.
        // Returns a 0.0.0.0 version if the framework or the specific release key is missing.

        private static Version GetVersionFromRegistry()
        {
            // The 32-bit registry view is opened explicitly, so the same key is read whatever the
            // process bitness.
            using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).
                OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
            {
                if (ndpKey != null && ndpKey.GetValue("Release") != null)
                {
                    Log.Add(".NET Framework Version 4.5 oder höher gefunden");
                    // The Version value is logged only. If it is missing, ToString throws a
                    // NullReferenceException, which Check catches, and no warning is shown.
                    var ss = ndpKey.GetValue("Version").ToString();
                    Log.Add(" Version = " + ss);
                    // Release is read as a DWORD, so the cast to int matches its stored type.
                    return CheckFor45PlusVersion((int)ndpKey.GetValue("Release"));
                }
                else
                {
                    Log.Add(".NET Framework Version 4.5 oder höher nicht gefunden");
                    return new Version(0, 0, 0, 0);
                }
            }
        }

        // Maps a specific .NET release DWORD key to its corresponding human-readable version number.
        // Uses a sequential "greater than or equal" check against known Microsoft-defined release keys.
        // Supports identification for versions ranging from .NET 4.0 up to .NET 4.8.
        // Is used to standardize the registry output before the application performs version comparisons.

        internal static Version CheckFor45PlusVersion(int releaseKey)
        {
            // The thresholds are checked from highest to lowest, so the first match is the newest
            // version the key reaches. For example, 461808 gives 4.7.2, and any key below 378389
            // falls through to 4.0.
            if (releaseKey >= 528040)
                return new Version(4, 8, 0, 0);
            if (releaseKey >= 461808)
                return new Version(4, 7, 2, 0);
            if (releaseKey >= 461308)
                return new Version(4, 7, 1, 0);
            if (releaseKey >= 460798)
                return new Version(4, 7, 0, 0);
            if (releaseKey >= 394802)
                return new Version(4, 6, 2, 0);
            if (releaseKey >= 394254)
                return new Version(4, 6, 1, 0);
            if (releaseKey >= 393295)
                return new Version(4, 6, 0, 0);
            if (releaseKey >= 379893)
                return new Version(4, 5, 2, 0);
            if (releaseKey >= 378675)
                return new Version(4, 5, 1, 0);
            if (releaseKey >= 378389)
                return new Version(4, 5, 0, 0);
            return new Version(4, 0, 0, 0);
        }
        #endregion
    }
    #endregion
}
