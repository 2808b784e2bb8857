using System.Collections.Generic;

namespace Mibelix.Banco.Paypal
{
    /// <summary>
    /// Outcome of one call: the acknowledgement plus either transactions or error entries.
    /// </summary>
    public class PaypalResult
    {
        /// <summary>
        /// Konstror
        /// </summary>
        public PaypalResult()
        {
            // Items is never null after construction, so entries can be added or counted without a
            // check.
            Items = new List<PaypalResultItem>();
        }

        /// <summary>
        /// gibt zurück, ob der Aufruf erfolgreich war 
        /// Es wird "Unknown" nicht unterstützt 
        /// </summary>
        public Response Response { get; internal set; }

        /// <summary>
        /// Liste mit den einzelnen Umsätzen
        /// </summary>
        public List<PaypalResultItem> Items { get; internal set; }
    }
}
