/*
 * Runs PaypalWrapper against a local HTTP listener that URL-decodes each form-encoded request into
 * a dictionary, records it in anfragen and replies with an NVP string built by the test's
 * callback. MitEndpunkt is the only way the tests reach the wrapper: it picks a free port, starts
 * the listener, points NVPAPICaller.Endpoints at it, runs the action and stops the listener
 * afterwards. Each test then checks both the parsed PaypalResult and the recorded requests,
 * including the paging that TransactionSearch needs when a page is cut off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Mibelix.Banco.Paypal;
using Mibelix.Banco.Paypal.NVP;
using Xunit;

namespace Mibelix.Tests
{
    // PaypalWrapper gegen einen NVP-Endpunkt auf 127.0.0.1, den der Test selbst startet.
    public class PaypalTests
    {
        /// <summary>
        /// One decoded request per call, in arrival order. xUnit builds a fresh class instance for
        /// each test, so every test starts with an empty list. The reply callbacks read its Count
        /// to cap runaway paging.
        /// </summary>
        private readonly List<Dictionary<string, string>> anfragen = new List<Dictionary<string, string>>();

        // Startet den Endpunkt, trägt ihn als "live"-Endpunkt ein, führt aktion aus, stoppt ihn.
        private void MitEndpunkt(Func<Dictionary<string, string>, string> antwort, Action<PaypalWrapper> aktion)
        {
            // Port 0 lets the OS choose a free port. The TcpListener is stopped right away so that
            // HttpListener can claim the same port number.
            TcpListener t = new TcpListener(IPAddress.Loopback, 0);
            t.Start();
            int port = ((IPEndPoint)t.LocalEndpoint).Port;
            t.Stop();
            string url = "http://127.0.0.1:" + port + "/nvp/";
            HttpListener l = new HttpListener();
            l.Prefixes.Add(url);
            l.Start();
            Task server = Task.Run(() =>
            {
                try
                {
                    while (true)
                    {
                        // GetContext blocks until a request arrives. After l.Stop() it throws, and
                        // the empty catch below ends the loop.
                        HttpListenerContext c = l.GetContext();
                        string body = new StreamReader(c.Request.InputStream).ReadToEnd();
                        var nvp = body.Split('&').Select(p => p.Split('=')).ToDictionary(p => WebUtility.UrlDecode(p[0]), p => WebUtility.UrlDecode(p[1]));
                        // The request is added before the callback runs, so the callback's
                        // anfragen.Count already includes the current request; the first request
                        // sees 1.
                        anfragen.Add(nvp);
                        byte[] b = Encoding.UTF8.GetBytes(antwort(nvp));
                        c.Response.OutputStream.Write(b, 0, b.Length);
                        c.Response.Close();
                    }
                }
                catch (Exception) { } // Stop() beendet GetContext
            });
            // Replaces the endpoint list with a single "live" entry for the local URL, so every
            // wrapper call lands on this listener.
            NVPAPICaller.Endpoints = new List<Endpoint> { new Endpoint("live", port.ToString(), true, url) };
            try
            {
                // The password contains '&', which the wrapper must encode for the request to
                // decode back to the same text.
                aktion(new PaypalWrapper { Credentials = new Mibelix.Banco.Paypal.Credentials { ApiUsername = "hans@x.de", ApiPassword = "p&w", ApiKey = "SIG" } });
            }
            finally
            {
                l.Stop();
                // The wait is bounded at five seconds so that a server task that fails to end
                // cannot hang the test run.
                server.Wait(5000);
            }
        }

        [Fact]
        public void Saldo_BetragUndZeitstempel()
        {
            PaypalResult r = null;
            // ':' and ',' arrive percent-encoded. The amount "1,234.50" must come out as
            // "1234,50": the thousands separator is dropped and the decimal point becomes a comma.
            // The timestamp is split into yyyyMMdd and HHmmss.
            MitEndpunkt(a => "TIMESTAMP=2016-11-04T23%3a24%3a59Z&ACK=Success&L_AMT0=1%2c234.50&L_CURRENCYCODE0=EUR", w => r = w.HoleSaldo());

            Assert.Equal(Response.Success, r.Response);
            PaypalResultItem s = r.Items.Single();
            Assert.Equal("1234,50", s.Betrag);
            Assert.Equal("20161104", s.BuchungsDatum);
            Assert.Equal("232459", s.BuchungsZeit);
            Assert.Equal("EUR", s.Waehrung);
            Dictionary<string, string> a = anfragen.Single();
            Assert.Equal("GetBalance", a["METHOD"]);
            Assert.Equal("hans@x.de|p&w|SIG", a["USER"] + "|" + a["PWD"] + "|" + a["SIGNATURE"]);
        }

        [Fact]
        public void FailureAck_LiefertFehler()
        {
            // A Failure reply with one indexed error entry, returned for every request; both the
            // balance call and the transaction call must surface it.
            string fehler = "ACK=Failure&L_ERRORCODE0=10002&L_SHORTMESSAGE0=Security%20error&L_SEVERITYCODE0=Error";
            PaypalResult saldo = null, ums = null;
            MitEndpunkt(a => fehler, w => { saldo = w.HoleSaldo(); ums = w.HoleUmsaetze("20161101", "20161105"); });

            foreach (PaypalResult r in new[] { saldo, ums })
            {
                Assert.Equal(Response.Failure, r.Response);
                Assert.Equal("10002", r.Items.Single().ErrorCode);
                Assert.Equal("Security error", r.Items[0].ErrorShortMessage);
                Assert.Null(r.Items[0].Betrag);
            }
            // One request per call proves that neither call pages or retries once ACK is Failure.
            Assert.Equal(2, anfragen.Count); // kein weiterer Abruf nach Failure
        }

        // TransactionSearch liefert höchstens 3 Einträge (neueste zuerst) und dann SuccessWithWarning;
        // der Wrapper fragt mit ENDDATE = ältester Zeitstempel weiter, bis Success kommt.
        [Fact]
        public void Umsaetze_BlaetternUeberDasLimit()
        {
            // The timestamps are in ascending order; index i becomes transaction ID Ti.
            string[] ts = { "2016-11-01T08:00:00Z", "2016-11-02T09:30:00Z", "2016-11-03T10:00:00Z", "2016-11-04T23:24:59Z", "2016-11-05T07:00:00Z" };
            string[] amt = { "10.00", "-12.30", "1,500.00", "-0.99", "5.00" };
            PaypalResult r = null;
            MitEndpunkt(a =>
            {
                // Caps the exchange so that a wrapper that keeps requesting the same page still
                // ends.
                if (anfragen.Count > 10) return "ACK=Failure"; // endet auch, falls der Wrapper nicht weiterkommt
                string ende = a.ContainsKey("ENDDATE") ? a["ENDDATE"] : "9";
                // Collects indices from newest to oldest whose timestamp is not after ENDDATE.
                // With the wrapper's first ENDDATE, the day after the range, all five match.
                int[] treffer = Enumerable.Range(0, 5).Reverse().Where(i => string.Compare(ts[i], ende) <= 0).ToArray();
                // More than three matches means the page is cut off, so the reply is
                // SuccessWithWarning; otherwise it is Success.
                StringBuilder sb = new StringBuilder("ACK=" + (treffer.Length > 3 ? "SuccessWithWarning&L_ERRORCODE0=11002" : "Success"));
                for (int n = 0; n < Math.Min(3, treffer.Length); n++)
                {
                    int i = treffer[n];
                    // n numbers the L_ fields within this page, while the ID keeps the global
                    // index i. Entry 2 is Canceled.
                    sb.AppendFormat("&L_TIMESTAMP{0}={1}&L_TRANSACTIONID{0}=T{2}&L_TYPE{0}=Payment&L_STATUS{0}={3}&L_AMT{0}={4}&L_CURRENCYCODE{0}=EUR",
                        n, WebUtility.UrlEncode(ts[i]), i, i == 2 ? "Canceled" : "Completed", WebUtility.UrlEncode(amt[i]));
                }
                return sb.ToString();
            }, w => r = w.HoleUmsaetze("20161101", "20161105"));

            // Trace: page 1 holds T4, T3 and T2 with a warning; the next ENDDATE is T3's
            // timestamp, because T2 is canceled. Page 2 holds T3, T2 and T1 with a warning; the
            // next ENDDATE is T1's timestamp. Page 3 holds T1 and T0 with Success.
            Assert.Equal(Response.Success, r.Response);
            // aufsteigend sortiert, ohne Doppelte, stornierter Umsatz T2 fehlt
            Assert.Equal("T0 T1 T3 T4", string.Join(" ", r.Items.Select(i => i.BuchungsId)));
            // The "1,500.00" amount belonged to the canceled T2, so no thousands grouping appears
            // in the result.
            Assert.Equal("10,00 -12,30 -0,99 5,00", string.Join(" ", r.Items.Select(i => i.Betrag)));
            Assert.Equal("20161104", r.Items[2].BuchungsDatum);
            // STARTDATE carries an unpadded time part.
            Assert.Equal("2016-11-01T0:0:0", anfragen[0]["STARTDATE"]);
            Assert.Equal("2016-11-06T0:0:0|2016-11-04T23:24:59Z|2016-11-02T09:30:00Z",
                string.Join("|", anfragen.Select(a => a["ENDDATE"])));
        }

        // Eine SuccessWithWarning-Seite nur mit stornierten Umsätzen: die nächste Anfrage endet
        // beim ältesten Zeitstempel dieser Seite, statt dieselbe Anfrage zu wiederholen.
        [Fact]
        public void Umsaetze_SeiteNurMitStornierten_BlaettertWeiter()
        {
            string[] ts = { "2016-11-01T08:00:00Z", "2016-11-02T09:30:00Z", "2016-11-03T10:00:00Z", "2016-11-04T23:24:59Z", "2016-11-05T07:00:00Z" };
            PaypalResult r = null;
            MitEndpunkt(a =>
            {
                if (anfragen.Count > 10) return "ACK=Failure";
                string ende = a.ContainsKey("ENDDATE") ? a["ENDDATE"] : "9";
                int[] treffer = Enumerable.Range(0, 5).Reverse().Where(i => string.Compare(ts[i], ende) <= 0).ToArray();
                StringBuilder sb = new StringBuilder("ACK=" + (treffer.Length > 3 ? "SuccessWithWarning&L_ERRORCODE0=11002" : "Success"));
                for (int n = 0; n < Math.Min(3, treffer.Length); n++)
                {
                    int i = treffer[n];
                    sb.AppendFormat("&L_TIMESTAMP{0}={1}&L_TRANSACTIONID{0}=T{2}&L_TYPE{0}=Payment&L_STATUS{0}={3}&L_AMT{0}=1.00&L_CURRENCYCODE{0}=EUR",
                        n, WebUtility.UrlEncode(ts[i]), i, i >= 2 ? "Canceled" : "Completed");
                }
                return sb.ToString();
            }, w => r = w.HoleUmsaetze("20161101", "20161105"));

            // Page 1 holds T4, T3 and T2, all canceled. Only an ENDDATE no later than T2's
            // timestamp leaves three or fewer matches, so a second request answered with Success
            // is what keeps the count at 2.
            Assert.Equal(Response.Success, r.Response);
            Assert.Equal("T0 T1", string.Join(" ", r.Items.Select(i => i.BuchungsId)));
            Assert.Equal(2, anfragen.Count);
        }
    }
}
