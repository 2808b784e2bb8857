using QRWiz.de.alfcloud.www;

namespace Mibelix.Banco.QRWiz
{
    /// <summary>
    /// Aufrufe des Kopplungsdienstes für den QR-Assistenten
    /// </summary>
    public static class Webdienst
    {
        /// <summary>
        /// True, sobald die App die GUID übernommen hat; Fehler des Dienstes gehen an den Aufrufer.
        /// </summary>
        public static bool IsSynchronised(string guid)
        {
            return new AppSynchService().isSynchronized(guid);
        }
    }
}
