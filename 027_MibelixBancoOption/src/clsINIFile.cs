using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Mibelix.Banco.Option
{
    /// <summary>
    /// Lesen und Schreiben von INI-Dateien ([Sektion] / Schlüssel=Wert), wie
    /// GetPrivateProfileString/WritePrivateProfileString: Sektion und Schlüssel ohne Beachtung der
    /// Groß-/Kleinschreibung, die Datei in der ANSI-Codepage.
    /// </summary>
    public static class clsINIFile
    {
        #region Lesen

        /// <summary>
        /// Wert eines Schlüssels; "" wenn Datei, Sektion oder Schlüssel fehlen.
        /// </summary>
        public static string ReadIniValue(string sIniFile, string sSection, string sKey)
        {
            if (string.IsNullOrEmpty(sIniFile) || !File.Exists(sIniFile)) return "";
            bool bInSection = false;
            foreach (string sZeile in File.ReadAllLines(sIniFile, Encoding.Default))
            {
                string s = sZeile.Trim();
                if (IsSection(s))
                {
                    bInSection = SameName(SectionName(s), sSection);
                    continue;
                }
                int iPos = s.IndexOf('=');
                if (bInSection && iPos > 0 && SameName(s.Substring(0, iPos), sKey))
                    return s.Substring(iPos + 1).Trim();
            }
            return "";
        }

        #endregion

        #region Schreiben

        /// <summary>
        /// Schreibt Schlüssel=Wert in die Sektion; fehlende Datei oder Sektion wird angelegt.
        /// sKey = null löscht die ganze Sektion, sValue = null löscht den Schlüssel.
        /// </summary>
        public static void WriteIniValue(string sIniFile, string sSection, string sKey, string sValue)
        {
            List<string> lZeilen = new List<string>();
            if (File.Exists(sIniFile)) lZeilen.AddRange(File.ReadAllLines(sIniFile, Encoding.Default));

            // Sektion suchen: iStart = Zeile der Überschrift, iEnd = erste Zeile danach, die nicht mehr dazugehört
            int iStart = -1;
            int iEnd = lZeilen.Count;
            for (int i = 0; i < lZeilen.Count; i++)
            {
                string s = lZeilen[i].Trim();
                if (!IsSection(s)) continue;
                if (iStart >= 0)
                {
                    iEnd = i;
                    break;
                }
                if (SameName(SectionName(s), sSection)) iStart = i;
            }

            if (sKey == null)
            {
                if (iStart >= 0) lZeilen.RemoveRange(iStart, iEnd - iStart);
            }
            else
            {
                if (iStart < 0)
                {
                    if (sValue == null) return;
                    lZeilen.Add("[" + sSection + "]");
                    iStart = lZeilen.Count - 1;
                    iEnd = lZeilen.Count;
                }
                int iKey = -1;
                for (int i = iStart + 1; i < iEnd; i++)
                {
                    string s = lZeilen[i].Trim();
                    int iPos = s.IndexOf('=');
                    if (iPos > 0 && SameName(s.Substring(0, iPos), sKey))
                    {
                        iKey = i;
                        break;
                    }
                }
                if (sValue == null)
                {
                    if (iKey >= 0) lZeilen.RemoveAt(iKey);
                }
                else if (iKey >= 0)
                {
                    lZeilen[iKey] = sKey + "=" + sValue;
                }
                else
                {
                    // hinter dem letzten Eintrag der Sektion einfügen, Leerzeilen bleiben dahinter
                    int iIns = iEnd;
                    while (iIns > iStart + 1 && lZeilen[iIns - 1].Trim() == "") iIns--;
                    lZeilen.Insert(iIns, sKey + "=" + sValue);
                }
            }
            File.WriteAllLines(sIniFile, lZeilen.ToArray(), Encoding.Default);
        }

        #endregion

        #region Hilfsfunktionen

        private static bool IsSection(string s)
        {
            return s.StartsWith("[") && s.EndsWith("]");
        }

        private static string SectionName(string s)
        {
            return s.Substring(1, s.Length - 2);
        }

        private static bool SameName(string s1, string s2)
        {
            return string.Equals(s1.Trim(), (s2 ?? "").Trim(), StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }
}
