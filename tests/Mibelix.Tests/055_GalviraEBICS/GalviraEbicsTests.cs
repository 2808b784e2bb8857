/*
 * These tests run the ZV EBICS contact folder and endpoint classes against a loopback HTTPS
 * HttpListener that replays queued responses. The constructor picks a free port and installs the
 * test certificate. It replaces the process-wide certificate validation callback so that only that
 * certificate is accepted, and it starts Bedienen on a background task; Dispose closes the
 * listener and restores the previous callback. Each test enqueues (status, body) pairs in the
 * order its requests will arrive, runs one operation, then compares the recorded request lines and
 * the parsed result. Jwt builds a token whose subject carries the base URI the endpoints call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Galvira.EBICS;
using Galvira.EBICS.ZV;
using Galvira.Json;
using Xunit;

namespace Mibelix.Tests
{
    /// <summary>
    /// EBICS-Kontaktordner "ZV": Basis-URI aus dem JWT-Subject, Token-Anfrage, JSON-Fehlerantworten,
    /// gegen einen HTTPS-HttpListener auf 127.0.0.1 (Endpoints nimmt nur https an).
    /// </summary>
    public class GalviraEbicsTests : IDisposable
    {
        // Selbst signiertes Testzertifikat (RSA 1024, PKCS#12 ohne Passwort), nur für diesen Listener.
        const string PFX = "MIIFWAIBAzCCBSIGCSqGSIb3DQEHAaCCBRMEggUPMIIFCzCCAgsGCSqGSIb3DQEHAaCCAfwEggH4MIIB9DCCAfAGCyqGSIb3DQEMCgEDoIIBuDCCAbQGCiqGSIb3DQEJFgGgggGkBIIBoDCCAZwwggEFAhRFTFC2GiP6jFbIQ0NCUsBZq+Xz5zANBgkqhkiG9w0BAQsFADAMMQowCAYDVQQDDAF4MCAXDTI2MTIxMzE3NTE0MloYDzIxMjYxMTE5MTc1MTQyWjAMMQowCAYDVQQDDAF4MIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQCsC79pBpZjxjK3fksDNBJbyXwB/YXiL2w+K6geQUEJeE38kdptVi4f7gAvvDUC0MND07SwjBNWhH8vM31cD3jlvU0c50L+qjoRiQpFw2KMdnRO8uH2pnW1onOpQG9GzRfyNpFXENyq2v1ClDK3/xa5ynlKc6xhhRzmDtwVQKXMRwIDAQABMA0GCSqGSIb3DQEBCwUAA4GBAJO8vZr7s7ZFn4c1l4EUzwetTBku0GtjS0rdQ0LQGPQdWuORjg9IfRGjjCyc5Fer3WveffFKzJUjSqA6sM9iZRRUQS2gMaresSy+L6FUffC9guBgXfC8ykvfzJhWeddZwv8ZKnBFNOmVrCRmJBrTjIgRcgb4SpjSZCPj8La8oeHpMSUwIwYJKoZIhvcNAQkVMRYEFDJRPQe9udZbEJEcBSdfaSyq+Bq0MIIC+AYJKoZIhvcNAQcBoIIC6QSCAuUwggLhMIIC3QYLKoZIhvcNAQwKAQKgggKlMIICoTAbBgoqhkiG9w0BDAEDMA0ECIrtO0FoWUfFAgEBBIICgLskrw9P6hNrl46hAVhU/YrUgzQuU3HggDk5+Qt7DhAJZjvFfnwnrvLOncOXjwOHs7mBeXTDE0Dyta/RYRRPAgGwdOr+uMgf4tsVWqcO2K5aDgLgZShoUcPapxjawVV4TJxHrBrmdh0b7RxTE1D0jWTUv4tJkVH+rUaFLQ1OOhX/5MRMldYOnCf7RsJkHH7vdIR+xBJ0cn8UCmiTmM2m7vl6aQlGfcQpaPhrNdM6xWdEdwXB/yaxZazDh/jj9kS6Z8saUufv4YcGq6vDfWuaX4wA03faGlRjBiQmg7Gxrz8PCBh22sTpK+KrUIpn9hqk1xrWRAQgB+uKEyz+36SA1gEJFQs/A3JcIy9dzEl1wulnbDXRVv16IV1hoHX9WT4NgNpy+LdRjMb/GePnWgZ8Z4uLAROkcKZuO1qHttltwRM9BneTHul4gU4vv3t4RQO+jH3QmXHwnx43f5CYSNW25tk2rZ1e6sKdITsU8vslWgwdsO8h7ng1gnHCL6Cf4OOPY1gDa9o/G4SZehjPoDfjt3BLLpw6I5un4LgPtUR523ylnyH8+X01HbWr57rvkDrU6uWXyc5ffRf/RNG4Em7/R5216kye8KDBf9KhTRN1snXswLt7I3wA9V+i4CsqhhwFb9diBM9IpJu7b2VIEE7eUKo5VP5rZXkyJmErflcvwOvGJNx5pWeYV6qcElMjjnORkERN4ex9DhbgThgovRIIzP4TX8aSM0gf7c6PRxS5F6mEiOmd620scrO5/GYovUazfndBpfSqWaA0lCXq8gks9REHv77+CJLr+iI5G/v0ukhpTVrgwiOeRz5EJm1lmj2gNkqkf0bX2XXvq3hh0N0CQDUxJTAjBgkqhkiG9w0BCRUxFgQUMlE9B7251lsQkRwFJ19pLKr4GrQwLTAhMAkGBSsOAwIaBQAEFKzql3xEgesh9Km3v3SgFKaN0FliBAgq2hda7Dgh6w==";

        readonly HttpListener _listener = new HttpListener();
        readonly X509Certificate2 _cert = new X509Certificate2(Convert.FromBase64String(PFX), "");
        /// <summary>
        /// The previous global callback is saved here so Dispose can put it back.
        /// ServicePointManager state is shared by the whole process.
        /// </summary>
        readonly RemoteCertificateValidationCallback _alterCallback = ServicePointManager.ServerCertificateValidationCallback;
        readonly List<string> _anfragen = new List<string>();   // "METHODE Pfad|Authorization|Rumpf"
        /// <summary>
        /// Exactly one entry is dequeued per incoming request, in order. Tests therefore enqueue
        /// the token response before the response for the call that follows it.
        /// </summary>
        readonly Queue<KeyValuePair<int, string>> _antworten = new Queue<KeyValuePair<int, string>>();
        readonly string _basis;

        public GalviraEbicsTests()
        {
            // Binding port 0 and stopping the listener yields a free port for the HttpListener
            // prefix.
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            // The base ends in "/zv/", so relative paths resolve below it, for example "contacts"
            // becomes "/zv/contacts" as the tests assert.
            _basis = "https://127.0.0.1:" + port + "/zv/";
            _listener.Prefixes.Add("https://127.0.0.1:" + port + "/");
            // Monos HttpListener nimmt das Serverzertifikat aus diesem Feld (sonst aus ~/.mono/httplistener).
            typeof(HttpListener).GetField("certificate", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(_listener, _cert);
            _listener.Start();
            // Only a certificate whose hash equals the test certificate's passes validation, so
            // the self-signed listener is accepted.
            ServicePointManager.ServerCertificateValidationCallback = (s, c, ch, e) => c.GetCertHashString() == _cert.GetCertHashString();
            // xUnit creates a new instance for each test, so every test gets its own listener,
            // port and queues, and the serve loop runs only for that instance.
            Task.Run(() => Bedienen());
        }

        void Bedienen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                // GetContext throws once Dispose has closed the listener, and the loop ends there.
                try { ctx = _listener.GetContext(); } catch { return; }
                // The whole request body is read before the request is recorded as "METHOD
                // path|Authorization|body", so GET and DELETE entries end with an empty body.
                string rumpf = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                lock (_anfragen) _anfragen.Add(ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath + "|" + ctx.Request.Headers["Authorization"] + "|" + rumpf);
                var antwort = _antworten.Dequeue();
                byte[] daten = Encoding.UTF8.GetBytes(antwort.Value);
                ctx.Response.StatusCode = antwort.Key;
                ctx.Response.OutputStream.Write(daten, 0, daten.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
            ServicePointManager.ServerCertificateValidationCallback = _alterCallback;
        }

        static string Jwt(string subject)
        {
            // This is base64url: standard Base64 with the padding stripped and '+' and '/'
            // replaced by '-' and '_'.
            Func<string, string> b64url = s => Convert.ToBase64String(Encoding.UTF8.GetBytes(s)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            // Only the header and the "sub" claim are built; the third part is the literal text
            // "sig".
            return b64url("{\"alg\":\"HS256\"}") + "." + b64url("{\"sub\":\"" + subject + "\"}") + ".sig";
        }

        [Fact]
        public void KontakteLadenHoltTokenUndLiestDieListe()
        {
            string apiToken = Jwt(_basis);
            var folder = new EbicsContactFolderZV(apiToken, new EbicsFileSpoolerCredentials { UserName = "anna m", Password = "p&w" });
            _antworten.Enqueue(new KeyValuePair<int, string>(200, "{\"access_token\":\"AT1\"}"));
            _antworten.Enqueue(new KeyValuePair<int, string>(200, "[{\"HostID\":\"H1\",\"PartnerID\":\"P1\",\"SecurityMediumType\":\"SecureApplication\"}]"));

            EbicsContact[] kontakte = folder.LoadAllContacts();

            // The token request is form-encoded with grant_type=password and percent-encoded
            // credentials (space becomes %20, '&' becomes %26). It is authorized with the API
            // token as Bearer; the contacts GET then uses the returned access token AT1.
            Assert.Equal("POST /zv/oauth/token|Bearer " + apiToken + "|grant_type=password&username=anna%20m&password=p%26w", _anfragen[0]);
            Assert.Equal("GET /zv/contacts|Bearer AT1|", _anfragen[1]);
            Assert.Equal("H1", Assert.Single(kontakte).HostID);
            Assert.Equal("P1", kontakte[0].PartnerID);
            Assert.Same(folder, kontakte[0].ContactFolder);
        }

        [Fact]
        public void LoeschenMitFehlerantwortWirftMitDetails()
        {
            var folder = new EbicsContactFolderZV(Jwt(_basis), new EbicsFileSpoolerCredentials { UserName = "u", Password = "p" });
            _antworten.Enqueue(new KeyValuePair<int, string>(200, "{\"access_token\":\"AT2\"}"));
            _antworten.Enqueue(new KeyValuePair<int, string>(404, "{\"code\":\"E404\",\"message\":\"unbekannt\"}"));

            // Remove fetches a token, then sends DELETE to contacts/{HostID}/{PartnerID}. The 404
            // becomes an Exception whose message is "HttpError:404", a newline, then "Details:"
            // and the raw JSON body.
            var ex = Assert.Throws<Exception>(() => folder.Remove(new EbicsContact { HostID = "H1", PartnerID = "P1" }));

            Assert.Equal("DELETE /zv/contacts/H1/P1|Bearer AT2|", _anfragen[1]);
            Assert.Equal("HttpError:404" + Environment.NewLine + "Details:{\"code\":\"E404\",\"message\":\"unbekannt\"}", ex.Message);
        }

        [Fact]
        public void AbgelehnterTokenBrichtAnfrageAbUndLiefertFehlerobjekt()
        {
            // A password token parameter with the wrong password is used. The 401 on the token
            // request stops the call: only that request is recorded, its JSON is parsed into
            // ErrorResponse, and the empty diagnostic comes back as null.
            var dienst = new ZVServiceEndpoints(new AdminEndpoints(Jwt(_basis)), AdminEndpoints.MakePasswordTokenParameter("u", "falsch"));
            _antworten.Enqueue(new KeyValuePair<int, string>(401, "{\"code\":\"invalid_grant\",\"diagnostic\":\"\"}"));

            HttpJsonResponse antwort = dienst.GetContacts();

            Assert.Single(_anfragen);
            Assert.Equal(401, antwort.HttpStatus);
            Assert.Equal("invalid_grant", antwort.ErrorResponse.Code);
            Assert.Null(antwort.ErrorResponse.Diagnostic);
        }

        [Fact]
        public void FehlerseiteOhneJsonGibtLeereAntwort()
        {
            // This endpoint is built straight from a Uri, so no token request is made. The HTML
            // 500 page yields a failed response with no JSON and no error object, and no exception
            // is thrown.
            var dienst = new ZVServiceEndpoints(new Uri(_basis));
            _antworten.Enqueue(new KeyValuePair<int, string>(500, "<html>Fehler</html>"));

            HttpJsonResponse antwort = dienst.GetContacts();

            Assert.False(antwort.HttpSuccess);
            Assert.Null(antwort.JsonResponse);
            Assert.Null(antwort.ErrorResponse);
        }

        [Fact]
        public void SubjectMussAbsoluteHttpsUrlSein()
        {
            // A subject that is not a URL fails JWT parsing with JsonJwtException, and an http
            // subject raises ArgumentException. MakeUri joins the path segments with slashes after
            // the host.
            Assert.Throws<JsonJwtException>(() => new AdminEndpoints(Jwt("kein-url")));
            Assert.Throws<ArgumentException>(() => new AdminEndpoints(Jwt("http://127.0.0.1/zv")));
            Assert.Equal("https://h/contacts/A/B", Endpoints.MakeUri(new Uri("https://h"), "contacts", "A", "B").AbsoluteUri);
        }
    }
}
