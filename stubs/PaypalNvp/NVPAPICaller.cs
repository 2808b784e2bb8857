// Stub: stands in for NVPAPICaller of the PayPal NVP SDK (not served by NuGet).
// Appends the API credentials to an encoded NVP request, POSTs it to the endpoint chosen by
// Credentials.Environment (three-token endpoint when a signature is given) and returns the response string.
// Uses PaypalWrapper.ProxyHost/ProxyPort/ProxyUsername/ProxyPassword when a proxy host is set.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Web;

[assembly: InternalsVisibleTo("Mibelix.Tests")]

namespace Mibelix.Banco.Paypal.NVP
{
    internal class NVPAPICaller
    {
        /// <summary>
        /// Bekannte Endpunkte je Umgebung (live/sandbox), mit Signatur (3-Token) oder Zertifikat
        /// </summary>
        internal static List<Endpoint> Endpoints = new List<Endpoint>
        {
            new Endpoint("live", "443", true, "https://api-3t.paypal.com/nvp"),
            new Endpoint("live", "443", false, "https://api.paypal.com/nvp"),
            new Endpoint("sandbox", "443", true, "https://api-3t.sandbox.paypal.com/nvp"),
            new Endpoint("sandbox", "443", false, "https://api.sandbox.paypal.com/nvp"),
        };

        public Credentials Credentials { get; set; }

        /// <summary>
        /// Sendet die NVP-Anfrage samt Zugangsdaten und gibt die NVP-Antwort zurück
        /// </summary>
        public string Call(string NvpRequest)
        {
            bool bThreeToken = !string.IsNullOrEmpty(Credentials.Signature);
            Endpoint ep = Endpoints.Find(e => string.Equals(e.Environment, Credentials.Environment, StringComparison.OrdinalIgnoreCase) && e.IsThreeToken == bThreeToken);
            if (ep == null) throw new InvalidOperationException("Kein PayPal-Endpunkt für Umgebung " + Credentials.Environment);

            string sBody = NvpRequest
                + "&USER=" + HttpUtility.UrlEncode(Credentials.Username ?? "", Encoding.UTF8)
                + "&PWD=" + HttpUtility.UrlEncode(Credentials.Password ?? "", Encoding.UTF8);
            if (bThreeToken) sBody += "&SIGNATURE=" + HttpUtility.UrlEncode(Credentials.Signature, Encoding.UTF8);
            byte[] daten = Encoding.UTF8.GetBytes(sBody);

            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(ep.Url);
            req.Method = "POST";
            req.ContentType = "application/x-www-form-urlencoded";
            req.ContentLength = daten.Length;
            req.Timeout = Credentials.Timeout;
            if (!string.IsNullOrEmpty(PaypalWrapper.ProxyHost))
            {
                WebProxy proxy = new WebProxy(PaypalWrapper.ProxyHost, PaypalWrapper.ProxyPort);
                if (!string.IsNullOrEmpty(PaypalWrapper.ProxyUsername))
                    proxy.Credentials = new NetworkCredential(PaypalWrapper.ProxyUsername, PaypalWrapper.ProxyPassword);
                req.Proxy = proxy;
            }
            using (Stream s = req.GetRequestStream())
            {
                s.Write(daten, 0, daten.Length);
            }
            using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
            using (StreamReader sr = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }
        }
    }
}
