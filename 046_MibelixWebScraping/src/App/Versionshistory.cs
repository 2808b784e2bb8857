/*
 * Declares a class whose only method, History, takes no arguments and does no work.
 */
using Mibelix.WebScraping.ControlFile;

namespace Mibelix.WebScraping.App
{
    class Versionshistory
    {
        public void History()
        {
        }
    }
}
