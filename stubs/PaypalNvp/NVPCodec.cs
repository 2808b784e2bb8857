// Stub: stands in for NVPCodec of the PayPal NVP SDK (not served by NuGet).
// Name/value list of one NVP request or response: Encode() gives "NAME=value&..." with URL-encoded
// values, Decode() reads such a string back; RecordCount counts the indexed list entries (L_xxx0, L_xxx1, ...).
using System.Collections.Specialized;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace Mibelix.Banco.Paypal.NVP
{
    internal class NVPCodec : NameValueCollection
    {
        private static readonly Regex rxListe = new Regex(@"^L_\D+(\d+)$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Alle Paare als NVP-Zeichenkette
        /// </summary>
        public string Encode()
        {
            StringBuilder sb = new StringBuilder();
            foreach (string sKey in AllKeys)
            {
                if (sb.Length > 0) sb.Append('&');
                sb.Append(HttpUtility.UrlEncode(sKey, Encoding.UTF8)).Append('=').Append(HttpUtility.UrlEncode(this[sKey], Encoding.UTF8));
            }
            return sb.ToString();
        }

        /// <summary>
        /// NVP-Zeichenkette in die Liste lesen
        /// </summary>
        public void Decode(string nvpstring)
        {
            Clear();
            if (string.IsNullOrEmpty(nvpstring)) return;
            foreach (string sPaar in nvpstring.Split('&'))
            {
                if (sPaar.Length == 0) continue;
                int iPos = sPaar.IndexOf('=');
                string sKey = iPos < 0 ? sPaar : sPaar.Substring(0, iPos);
                string sValue = iPos < 0 ? "" : sPaar.Substring(iPos + 1);
                this[HttpUtility.UrlDecode(sKey, Encoding.UTF8)] = HttpUtility.UrlDecode(sValue, Encoding.UTF8);
            }
        }

        /// <summary>
        /// Anzahl der Listeneinträge: höchster Index eines L_-Feldes plus 1
        /// </summary>
        public int RecordCount
        {
            get
            {
                int iAnz = 0;
                foreach (string sKey in AllKeys)
                {
                    Match m = rxListe.Match(sKey);
                    if (m.Success && int.TryParse(m.Groups[1].Value, out int i) && i + 1 > iAnz) iAnz = i + 1;
                }
                return iAnz;
            }
        }
    }
}
