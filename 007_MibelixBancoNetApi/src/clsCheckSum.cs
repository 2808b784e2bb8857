using Mibelix.Banco.Option;

namespace Mibelix.Banco.NetApi
{
    /// <summary>
    /// Lizenzprüfung der Schnittstelle. Ob sie genutzt werden darf, entscheidet der Lizenzstand des
    /// Hauptprogramms (Funktion ActiveX, die externe Schnittstelle); ohne diese Freigabe gilt kein
    /// Schlüssel und jede Funktion wird abgewiesen.
    /// </summary>
    internal static class clsCheckSum
    {
        private static string mKey = "";

        internal static bool SetKey(string Key)
        {
            mKey = Key ?? "";
            return IsLicensed;
        }

        private static bool IsLicensed
        {
            get { return mKey != "" && BralaLia.IsAllowed(BralaLia.mibelixFunctions.ActiveX); }
        }

        public static bool IsAllowed(enFunctions Funktion)
        {
            return Funktion != enFunctions.None && IsLicensed;
        }

        /// <summary>
        /// Version, für die die Lizenz gilt: die laufende Version des Hauptprogramms; ohne Lizenz leer.
        /// </summary>
        public static string RegVers
        {
            get { return IsLicensed ? BralaLia.GetSetting(BralaLia.mibelixSettings.mibelixBuildDate) : ""; }
        }
    }
}
