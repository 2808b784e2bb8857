using QRWiz.de.alfcloud.www;

namespace Mibelix.Banco.QRWiz
{
    /// <summary>
    /// Calls of the pairing service for the QR wizard
    /// </summary>
    public static class Webdienst
    {
        /// <summary>
        /// True once the app has taken the GUID; errors of the service go to the caller.
        /// </summary>
        public static bool IsSynchronised(string guid)
        {
            return new AppSynchService().isSynchronized(guid);
        }
    }
}
