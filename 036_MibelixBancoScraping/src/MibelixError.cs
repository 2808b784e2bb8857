/*
 * Holds one error code and text. AddError overwrites both, so only the latest error survives, and
 * it also writes that error to the log.
 */
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Scraping
{
    public class MibelixError
    {
        public errCodes Code;
        public string Text;
        public void AddError(string errorMessage, errCodes errorCode)
        {
            Text = errorMessage;
            Code = errorCode;
            Log.Add("AddError: " + Code.ToString() + " " + errorMessage);
        }
    }

}
