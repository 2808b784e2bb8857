using System;
using System.IO;

namespace Mibelix.Banco.Paypal
{
    /// <summary>
    /// Liest Werte aus einer INI-Datei ([Sektion] / Schlüssel=Wert)
    /// </summary>
    internal class ClsIniFile
    {
        #region Public Methods

        /// <summary>
        /// Wert eines Schlüssels; "" wenn Datei, Sektion oder Schlüssel fehlen.
        /// Sektion und Schlüssel ohne Beachtung der Groß-/Kleinschreibung
        /// </summary>
        public static string ReadIniValue(string sIniFile, string sSection, string sKey)
        {
            if (!File.Exists(sIniFile)) return "";
            bool bInSection = false;
            foreach (string sZeile in File.ReadAllLines(sIniFile, System.Text.Encoding.Default))
            {
                string s = sZeile.Trim();
                if (s.StartsWith("[") && s.EndsWith("]"))
                {
                    bInSection = string.Equals(s.Substring(1, s.Length - 2).Trim(), sSection, StringComparison.OrdinalIgnoreCase);
                    continue;
                }
                int iPos = s.IndexOf('=');
                if (bInSection && iPos > 0 && string.Equals(s.Substring(0, iPos).Trim(), sKey, StringComparison.OrdinalIgnoreCase))
                    return s.Substring(iPos + 1).Trim();
            }
            return "";
        }

        #endregion
    }
}
