/*
 * Carries an HTTP request and its body between asynchronous request callbacks.
 */
using System.Net;

namespace Mibelix.Banco.Sockets
{
    public class StateObject
    {
        public HttpWebRequest HttpWebRequest { get; set; }
        public byte[] PostData { get; set; }

    }
}
