/*
 * Each test wires MibelixSocket's events to local variables and a ManualResetEventSlim, starts the
 * operation, then blocks on that event with a timeout before asserting, because results only
 * arrive through callbacks. The server side runs on Task.Run and returns what it received, so a
 * test checks both the reply the socket got and the bytes it sent. Listener() supplies a port the
 * socket accepts. The tests cover a raw TCP exchange with a hex payload, a refused connection, an
 * HTTPS POST over TLS 1.2 with Base64 bodies, and a download into a file.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Mibelix.Banco.Sockets;
using Xunit;

namespace Mibelix.Tests
{
    // MibelixSocket gegen Server auf 127.0.0.1, die der Test selbst startet.
    public class SocketTests
    {
        /// <summary>
        /// Binding to port 0 lets the system choose a free port; a port above 60000 is released
        /// with Stop and the loop tries again, so the listener that is returned is still started.
        /// </summary>
        private static TcpListener Listener()
        {
            // Connect() setzt Ports über 60000 auf 3000 zurück
            while (true)
            {
                TcpListener l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                if (((IPEndPoint)l.LocalEndpoint).Port <= 60000) return l;
                l.Stop();
            }
        }

        /// <summary>
        /// Both the receive and the error handler set done, so a test waiting on done wakes on
        /// either outcome. Error text is built as "source: description", which is why the
        /// refused-connection test checks only a prefix.
        /// </summary>
        private static MibelixSocket Sock(ManualResetEventSlim done, Action<byte[]> empfang, Action<string> fehler)
        {
            MibelixSocket sock = new MibelixSocket();
            sock.OnReceiveBytes += b => { empfang(b); done.Set(); };
            sock.OnError += (c, d, s) => { fehler(s + ": " + d); done.Set(); };
            return sock;
        }

        [Fact]
        public void Tcp_SendetHexUndEmpfaengt()
        {
            TcpListener l = Listener();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            Task<string> server = Task.Run(() =>
            {
                using (TcpClient c = l.AcceptTcpClient())
                {
                    NetworkStream ns = c.GetStream();
                    // Read may return fewer bytes than asked for, so the loop keeps reading until
                    // exactly five have arrived. The server then answers with the two ASCII bytes
                    // of "OK".
                    byte[] b = new byte[5];
                    int n = 0;
                    while (n < 5) n += ns.Read(b, n, 5 - n);
                    ns.Write(new byte[] { 0x4F, 0x4B }, 0, 2);
                    // The short sleep keeps the connection open so the reply reaches the client
                    // before the using block closes the TcpClient.
                    Thread.Sleep(200);
                    return Encoding.ASCII.GetString(b);
                }
            });
            var done = new ManualResetEventSlim();
            byte[] antwort = null; string fehler = null;
            MibelixSocket sock = Sock(done, b => antwort = b, f => fehler = f);
            // Send is only called after OnConnect fires. If that wait times out, fehler becomes
            // the assertion message, so a connect error shows up in the failure.
            var verbunden = new ManualResetEventSlim();
            sock.OnConnect += () => verbunden.Set();
            sock.URL = "127.0.0.1"; sock.Port = port;
            sock.Connect();
            Assert.True(verbunden.Wait(5000), fehler);
            // Send takes a hex string: "48616C6C6F" is the five ASCII bytes of "Hallo", which the
            // server returns as its result.
            sock.Send("48616C6C6F");
            Assert.True(done.Wait(5000));
            Assert.Null(fehler);
            Assert.Equal("OK", Encoding.ASCII.GetString(antwort));
            Assert.Equal("Hallo", server.Result);
            sock.Disconnect();
            l.Stop();
        }

        [Fact]
        public void Tcp_KeinServer_MeldetFehler()
        {
            // The port is reserved and freed again at once, so nothing is listening there and the
            // socket must report the failure through OnError.
            TcpListener l = Listener();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            var done = new ManualResetEventSlim();
            string fehler = null;
            MibelixSocket sock = Sock(done, b => { }, f => fehler = f);
            sock.URL = "127.0.0.1"; sock.Port = port;
            sock.Connect();
            Assert.True(done.Wait(5000));
            // The failure is reported with SocketEndConnect as its source, and afterwards
            // Connected() is false.
            Assert.StartsWith("SocketEndConnect", fehler);
            Assert.False(sock.Connected());
        }

        // selbstsigniertes Testzertifikat CN=127.0.0.1 (PFX, Passwort "x")
        private const string PFX =
            "MIIDfAIBAzCCA0YGCSqGSIb3DQEHAaCCAzcEggMzMIIDLzCCAiYGCSqGSIb3DQEHBqCCAhcwggITAgEAMIICDAYJKoZIhvcNAQcB" +
            "MBsGCiqGSIb3DQEMAQMwDQQIB7CzmFchLGcCAQGAggHg8fXsNeGEXheT4hpxwVO7tSvl9BmW+QtmeoG7AlFFKUaJlSi8HPeQ+ebg" +
            "j41Ga70MZznEjUhDufWbdqQr13K/swbMiFlZTZ57L4ALWJ/vdjmzIW58IjM3hyjmODL3ShC5dmxDYgR3Qu2bJgIrd5z3RD2b4nQD" +
            "J5WJt3/7W6MTkGT93E1ZXKmgBoEKZplamMCAi3K0BTqVojAtv3e4P72NPAMWarcoTRdVf+9brZzggaQnbVQjZdh8SRKHY06NgvxZ" +
            "Am7W21hBMK3q/G99zZ0H8jlpJ7GkVFnut5i21nrtQQ/0OXc0FdPbNMiiOIlU1fHZ/LPIX4vzydzh6xyus4V7QvouU+AR4QwWpDgM" +
            "pz94IsS69FLx7EG95bk0cTN7+h1WwJZEUKrqEHTCEsAakm7yC78R/EU+GPNbXaJENkseFSDdf1/OyzRAFMCudlNeGWzpy2EfSmZ/" +
            "zf3ACkySh58orDAUZdzsomiuku/wzG8sHS2aOsqrod+siJ9R93eTmMqYU0IP772JLZ625eDG9H5V8505OwuDzJ7EFSQMwRmcVsjP" +
            "xbrb1jSEGYamz+2YREvmb9We3ToQku7CZmq7+ONHJkYcNQ6Qop1TZh0cMgpy0ntTjRkUI5ECJiFtMcfXCXiKMIIBAQYJKoZIhvcN" +
            "AQcBoIHzBIHwMIHtMIHqBgsqhkiG9w0BDAoBAqCBszCBsDAbBgoqhkiG9w0BDAEDMA0ECF5UWNZ1/fFuAgEBBIGQPbGPFZULgZsX" +
            "sAN+Rezi87J0ZvLQahpxW0p2kjAjy0NJJ22TP/8KZhohkbOSUpUwB58dsD4aULUMHdXD1HVMSk2/IFe1j7EhJp7NwH3V889acLPJ" +
            "etmpV6N8aPLK5bvq0p0EZleR+2upBz6Tt7dC2vgu8twEqeVfGhcpnC8KI6hbv/8M6LNVKZUr343NidXrMSUwIwYJKoZIhvcNAQkV" +
            "MRYEFGMCjTnEDmF1+TIGjLX5hjdXAECxMC0wITAJBgUrDgMCGgUABBTsGB/o0bdNn79goai/D3zhnWnaYQQIXKnfOziKLME=";

        [Fact]
        public void Https_PostetBase64UndEmpfaengt()
        {
            X509Certificate2 cert = new X509Certificate2(Convert.FromBase64String(PFX), "x");
            TcpListener l = Listener();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            Task<string> server = Task.Run(() =>
            {
                using (TcpClient c = l.AcceptTcpClient())
                using (SslStream ssl = new SslStream(c.GetStream()))
                {
                    // The server authenticates with TLS 1.2 only and requires no client
                    // certificate. The last argument turns off the revocation check.
                    ssl.AuthenticateAsServer(cert, false, System.Security.Authentication.SslProtocols.Tls12, false);
                    // Kopf bis Leerzeile, dann Content-Length Bytes Rumpf
                    var kopf = new StringBuilder();
                    while (!kopf.ToString().EndsWith("\r\n\r\n")) kopf.Append((char)ssl.ReadByte());
                    // The header is read one byte at a time up to the blank line. Content-Length
                    // is then taken from its header line (15 is the length of "Content-Length:"),
                    // and exactly that many body bytes are read.
                    int len = 0;
                    foreach (string z in kopf.ToString().Split('\n'))
                        if (z.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) len = int.Parse(z.Substring(15).Trim());
                    byte[] rumpf = new byte[len];
                    int n = 0;
                    while (n < len) n += ssl.Read(rumpf, n, len - n);
                    // The reply body is Base64 of the UTF-8 text "Antwort". The test expects
                    // OnReceiveBytes to deliver the decoded bytes.
                    string body = Convert.ToBase64String(Encoding.UTF8.GetBytes("Antwort"));
                    byte[] resp = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body);
                    ssl.Write(resp);
                    ssl.Flush();
                    Thread.Sleep(200);
                    // The server returns the method word from the first header line plus the
                    // decoded request body. Sending "Anfrage" thus yields "POST Anfrage", which
                    // shows the socket posts its payload as Base64.
                    return kopf.ToString().Split(' ')[0] + " " + Encoding.UTF8.GetString(Convert.FromBase64String(Encoding.ASCII.GetString(rumpf)));
                }
            });
            var done = new ManualResetEventSlim();
            byte[] antwort = null; string fehler = null;
            MibelixSocket sock = Sock(done, b => antwort = b, f => fehler = f);
            sock.UseSSL = true; sock.TestServer = true;
            sock.URL = "https://127.0.0.1:" + port + "/";
            sock.Connect();
            // Unlike the TCP test, there is no OnConnect wait: Connected() is expected to be true
            // as soon as Connect returns.
            Assert.True(sock.Connected());
            sock.Send(Encoding.UTF8.GetBytes("Anfrage"));
            Assert.True(done.Wait(10000));
            Assert.Null(fehler);
            Assert.Equal("Antwort", Encoding.UTF8.GetString(antwort));
            Assert.Equal("POST Anfrage", server.Result);
            l.Stop();
        }

        [Fact]
        public void Download_SchreibtDatei()
        {
            // Listener only picks a free port here. It is stopped so that HttpListener can bind
            // the same port.
            TcpListener frei = Listener();
            int port = ((IPEndPoint)frei.LocalEndpoint).Port;
            frei.Stop();
            HttpListener http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + port + "/");
            http.Start();
            // The server answers a single request with fixed INI text and an explicit
            // ContentLength64, then closes the response.
            Task.Run(() =>
            {
                HttpListenerContext ctx = http.GetContext();
                byte[] b = Encoding.UTF8.GetBytes("[Update]\r\nVersion=10\r\n");
                ctx.Response.ContentLength64 = b.Length;
                ctx.Response.OutputStream.Write(b, 0, b.Length);
                ctx.Response.Close();
            });
            string datei = Path.GetTempFileName();
            var done = new ManualResetEventSlim();
            string fehler = null;
            MibelixSocket sock = new MibelixSocket();
            sock.Progress += p => { };
            // Download reports the end through Complete rather than OnReceiveBytes, so done is
            // tied to Complete. Progress gets an empty handler.
            sock.Complete += () => done.Set();
            sock.OnError += (c, d, s) => { fehler = d; done.Set(); };
            sock.Download("http://127.0.0.1:" + port + "/update.ini", datei);
            Assert.True(done.Wait(5000));
            Assert.Null(fehler);
            // The file must contain exactly the text served, including the CRLF line ends.
            Assert.Equal("[Update]\r\nVersion=10\r\n", File.ReadAllText(datei));
            http.Stop();
            File.Delete(datei);
        }
    }
}
