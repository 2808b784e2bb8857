using Mibelix.Banco.Option;

namespace Mibelix.Banco.NetApi
{
    /// <summary>
    /// Licence check of the interface. Whether it may be used is decided by the main program's
    /// licence state (function ActiveX, the external interface); without that, no key is valid and
    /// every function is refused.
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
        /// Version the licence is valid for: the running version of the main program; empty without a licence.
        /// </summary>
        public static string RegVers
        {
            get { return IsLicensed ? BralaLia.GetSetting(BralaLia.mibelixSettings.mibelixBuildDate) : ""; }
        }
    }
}
