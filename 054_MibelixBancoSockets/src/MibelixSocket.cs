/*
 * Wraps one client connection whose mode Connect picks: a plain TCP socket with asynchronous
 * writes and a chained read loop, or an HTTPS mode in which each Send posts the data
 * base64-encoded and the base64 response body comes back as received data. Subscribers get
 * received bytes both raw and as an uppercase hex string, and failures in the network paths are
 * mostly turned into OnError calls rather than exceptions. Callers set URL, Port, UseSSL and
 * TestServer, call Connect, then Send and later Disconnect. URL, the mode flags, the socket, its
 * stream and the read buffer are shared by all the callbacks. A separate WebClient path downloads
 * files with progress and completion events.
 */
using Mibelix.Banco.Sockets;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Mibelix.Banco.Sockets
{
    /// <summary>
    /// Socket and HTTP completions run on thread-pool callbacks, so most events are raised off the
    /// thread that called Connect or Send.
    /// </summary>
    public class MibelixSocket
    {
        #region Delegates
        /// <summary>
        /// length is the character count of data; for received data FireOnReceive passes the hex
        /// text and the byte count times two.
        /// </summary>
        public delegate void OnReceiveDel(string data, int length);
        [System.Runtime.InteropServices.ComVisible(false)]
        public delegate void OnReceiveBytesDel(byte[] data);
        public delegate void OnSentDel(string data, int length);
        public delegate void OnErrorDel(int code, string description, string source);
        public delegate void OnConnectDel();
        public delegate void OnDisconnectDel();
        public delegate void CompleteDel();
        public delegate void OnInformationDel(string description);
        public delegate void ProgressDel(int percent);
        /// <summary>
        /// The handler decides by setting accept; that value becomes the TLS validation result.
        /// certificate holds subject, issuer, effective date, expiration date and hash joined by
        /// '~'.
        /// </summary>
        public delegate void OnValidateCertificateDel(string errors, string certificate, ref bool accept);
        #endregion

        #region Eigenschaften
        public string URL { get; set; }
        public int Port { get; set; }
        /// <summary>
        /// When true, Send posts over HTTPS instead of writing to the socket, and Connected reports
        /// mConnected rather than the socket state.
        /// </summary>
        public bool UseSSL { get; set; }
        /// <summary>
        /// Makes both certificate callbacks accept a certificate despite policy errors, and lets
        /// the address-prefix rule in Connect select comm mode.
        /// </summary>
        public bool TestServer { get; set; }
        #endregion

        #region Daten
        /// <summary>
        /// Read by Connected only when UseSSL is set; plain socket mode asks the socket itself.
        /// </summary>
        private bool mConnected = false;
        /// <summary>
        /// Lets the completion handler treat an error that follows CancelDownload as a normal
        /// completion.
        /// </summary>
        private bool mCancelDL = false;
        /// <summary>
        /// Offset in mReadBuffer where the next read starts; it is reset to 0 before each send and
        /// before each re-armed receive, so every read fills the buffer from its start.
        /// </summary>
        private int mBytesRead = 0;
        /// <summary>
        /// Set by ProxyData and read only by PostDataOverHttp.
        /// </summary>
        private string mProxyUser = "", mProxyPwd = "";
        /// <summary>
        /// Held around BeginWrite in Send and around EndWrite in SocketEndSend, so a new write
        /// cannot start while a completion is being processed.
        /// </summary>
        private readonly object mSendLock = new object();
        /// <summary>
        /// Latest WebClient created by Download, kept for CancelDownload and the progress handler;
        /// before any download it is null, and CancelDownload swallows the resulting exception.
        /// </summary>
        private WebClient m_wc;
        #endregion

        #region Events
        public event OnReceiveBytesDel OnReceiveBytes;
        public event CompleteDel Complete;
        public event OnConnectDel OnConnect;
        public event OnDisconnectDel OnDisconnect;
        public event OnErrorDel OnError;
        public event OnInformationDel OnInformation;
        public event OnReceiveDel OnReceive;
        public event OnSentDel OnSent;
        public event ProgressDel Progress;
        public event OnValidateCertificateDel OnValidateCertificate;
        #endregion


        #region Download
        /// <summary>
        /// Starts an asynchronous download of URL into the file path File and returns at once;
        /// progress goes to Progress and the end to Complete or OnError. Failures while starting,
        /// such as a malformed URI, are reported with source "Download".
        /// </summary>
        public void Download(string URL, string File)
        {
            // Reset so that a cancel from an earlier download cannot turn a later failure into
            // Complete.
            mCancelDL = false;
            try
            {
                // Accept certificate for Download 
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CertificateValidationCallback);
                // Assigned to both the using variable and m_wc so the field keeps a reference for
                // cancellation.
                using (WebClient wc = m_wc = new WebClient())
                {
                    // Handlers are attached before the download starts so no early progress or
                    // completion event is missed.
                    m_wc.DownloadProgressChanged += wc_DownloadProgressChanged;
                    m_wc.DownloadFileCompleted += wc_DownloadFileCompleted;
                    m_wc.DownloadFileAsync(new Uri(URL), File);
                }
            }
            catch (Exception ex)
            {
                FireOnError(ex, "Download");
            }
        }

        /// <summary>
        /// The flag is set before CancelAsync so the completion handler already sees it when the
        /// cancelled download finishes.
        /// </summary>
        public void CancelDownload()
        {
            try
            {
                mCancelDL = true;
                m_wc.CancelAsync();
            }
            catch
            {

            }
        }


        /// <summary>
        /// Forwards the percentage to Progress; an exception thrown by the subscriber cancels the
        /// download instead of propagating into WebClient.
        /// </summary>
        private void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (Progress != null)
            {
                try
                {
                    Progress(e.ProgressPercentage);

                }
                catch (Exception)
                {
                    m_wc.CancelAsync();
                }
            }
            else
            {
                // No progress handler subscribed; the download simply continues.
            }
        }

        /// <summary>
        /// Success raises Complete; an error while mCancelDL is set also raises Complete, so a user
        /// cancel looks like a finished download; any other error goes to OnError. An exception
        /// thrown by a Complete subscriber is caught and reported too.
        /// </summary>
        private void wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    if (mCancelDL)
                    {
                        if (Complete != null) Complete();
                    }
                    else
                    {
                        FireOnError(e.Error);
                    }
                }
                else
                {
                    if (Complete != null) Complete();

                }
            }
            catch (Exception ex)
            {
                FireOnError(ex);
            }

        }

        #endregion


        #region Connect
        /// <summary>
        /// In comm mode and HTTPS mode only flags change and OnConnect fires synchronously, with no
        /// traffic until Send. In plain mode the TCP connect is asynchronous and OnConnect fires
        /// later from SocketEndConnect.
        /// </summary>
        public void Connect()
        {
            // Comm mode is chosen for one fixed host name, or for a fixed address prefix when
            // TestServer is set. A null URL fails at StartsWith and, with no try block here, the
            // exception reaches the caller.
            if (URL == "comm.vendor.example") 
                mCommSend = true;
            else if (URL.StartsWith("192.168.74.") && TestServer)
                mCommSend = true;
            else
                mCommSend = false;


            if (mCommSend)
            {
                // Forcing UseSSL routes Send through PostDataOverHttp and makes Connected return
                // mConnected.
                UseSSL = true;
                mConnected = true;
                FireOnConnect();
            }
            else if (UseSSL)
            {
                mConnected = true;
                FireOnConnect();
            }
            else
            {
                // A port outside 1 to 60000 is replaced by 3000 and written back to the property;
                // for example Port 0 connects to 3000.
                if (Port < 1 || Port > 60000) Port = 3000;
                Status("Socket-Connect " + URL + ":" + Port.ToString());
                SocketConnect(URL, Port);
            }
        }

        /// <summary>
        /// Acts only in plain mode or comm mode; in HTTPS mode without comm mode it changes
        /// nothing, so mConnected stays true.
        /// </summary>
        public void Disconnect()
        {

            try
            {
                if (!UseSSL || mCommSend)
                {
                    mConnected = false;
                    // SocketDisconnect returns early when no socket was created, as in comm mode
                    // entered through Connect.
                    SocketDisconnect();
                }


            }
            catch (Exception ex)
            {
                FireOnError(ex);
            }
        }



        private void FireOnConnect()
        {
            if (OnConnect != null) OnConnect();
        }


        private void FireOnDisconnect()
        {
            if (OnDisconnect != null) OnDisconnect();
        }


        /// <summary>
        /// Copies the first length bytes, so subscribers get an array that the next read into
        /// mReadBuffer does not overwrite. OnReceiveBytes runs first, then OnReceive; for bytes
        /// 0x0A 0xFF it gets "0AFF" with length 4.
        /// </summary>
        private void FireOnReceive(byte[] buffer, int length)
        {
            if (OnReceive != null || OnReceiveBytes != null)
            {
                byte[] b = new byte[length];
                Array.Copy(buffer, b, length);
                if (OnReceiveBytes != null) OnReceiveBytes(b);
                if (OnReceive != null) OnReceive(ConvertToHex(b), length * 2);
            }
        }

        /// <summary>
        /// Each byte becomes one char by a direct cast, so unlike OnReceive this text is not hex;
        /// byte 0x41 gives "A". In HTTPS mode the bytes are the base64 body, so the text is base64.
        /// </summary>
        protected void FireOnSent(byte[] buffer, int length)
        {
            if (OnSent != null)
            {
                StringBuilder sb = new StringBuilder(length);
                for (int i = 0; i < length; i++)
                {
                    sb.Append((char)buffer[i]);
                }
                OnSent(sb.ToString(), length);
            }
        }

        #endregion
        #region Proxy
        /// <summary>
        /// The third parameter is ignored; the values take effect on the next PostDataOverHttp.
        /// </summary>
        public void ProxyData(string UserName, string Password, string reserve)
        {
            mProxyUser = UserName;
            mProxyPwd = Password;
        }

        #endregion

        #region HTTP Sends
        private const string HTTP_CONTENT_TYPE = "application/octet-stream";
        private const string HTTP_METHOD = "POST";

        /// <summary>
        /// Expects two hex digits per byte; an odd trailing digit is dropped, so "0AF" sends one
        /// byte 0x0A. Invalid hex is reported by ConvertFromHex, which returns null to
        /// Send(byte[]).
        /// </summary>
        public void Send(string data)
        {
            try
            {

                this.Send(ConvertFromHex(data));
            }
            catch (Exception ex)
            {
                FireOnError(ex);
            }
        }

        /// <summary>
        /// HTTPS mode posts the data; plain mode starts an asynchronous write under mSendLock and
        /// passes data as the state so SocketEndSend can report it through OnSent.
        /// </summary>
        public void Send(byte[] data)
        {
            try
            {
                mBytesRead = 0;
                if (UseSSL)
                {
                    PostDataOverHttp(data);
                }
                else
                {
                    lock (mSendLock)
                    {
                        try
                        {
                            // Before a successful connect mNetworkStream is null; the resulting
                            // exception is reported with source "Send 2" and followed by
                            // Disconnect.
                            mNetworkStream.BeginWrite(data, 0, data.Length, SocketEndSend, data);
                        }
                        catch (Exception ex)
                        {
                            FireOnError(ex, "Send 2");
                            Disconnect();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                FireOnError(ex);
            }
        }

        public bool Connected()
        {
            if (UseSSL)
                return mConnected;
            else
            {
                return mSocket != null && mSocket.Connected;
            }
        }

        /// <summary>
        /// The body is the base64 text of data encoded as UTF-8 and sent as octet-stream. The
        /// request stream is requested asynchronously; GetRequestStreamCallback writes it and
        /// GetResponseCallback delivers the reply.
        /// </summary>
        private void PostDataOverHttp(byte[] data)
        {
            try
            {
                // Convert data to a base 64 string for the request body.
                string base64String = System.Convert.ToBase64String(data);


                // Ensure that the url begins with the "https" scheme. Without it, 
                // the web request may fail.
                if (!URL.StartsWith("https"))
                {
                    // The prefix is stored back into URL, so later sends find it already present
                    // and add it only once.
                    URL = @"https:\\" + URL;
                }


                // Create a new web request for the specified URL and specify that the
                // request will be using the POST protocol.
                HttpWebRequest webReq = (HttpWebRequest)WebRequest.Create(new Uri(URL));
                // Accept certificate for Mibelix-Server 
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CertificateValidationCallback);



                // With a system proxy, its URI is logged and default credentials are used, unless
                // ProxyData supplied a user; then that one credential goes to both server and
                // proxy, and the logged password is masked with asterisks.
                if (webReq.Proxy != null)
                {
                    Uri proxyUri = webReq.Proxy.GetProxy(new Uri(URL));

                    Status(" URI:   " + proxyUri.ToString());
                    // Use the system's proxy
                    webReq.UseDefaultCredentials = true;
                    webReq.Proxy.Credentials = CredentialCache.DefaultCredentials;

                    if (!string.IsNullOrEmpty(mProxyUser))
                    {
                        Status(" UserName: " + mProxyUser);
                        Status(" Password: " + (string.IsNullOrEmpty(mProxyPwd) ? "" : "********"));
                        webReq.UseDefaultCredentials = false;
                        webReq.Credentials = new NetworkCredential(mProxyUser, mProxyPwd);
                        webReq.Proxy.Credentials = new NetworkCredential(mProxyUser, mProxyPwd);
                        Status(" Cred Dom: " + webReq.Proxy.Credentials.GetCredential(new Uri(URL), "Basic").Domain);
                        Status(" Cred Nam: " + webReq.Proxy.Credentials.GetCredential(new Uri(URL), "Basic").UserName);
                        Status(" NTLM Pwd: " + webReq.Proxy.Credentials.GetCredential(new Uri(URL), "NTLM").UserName);
                    }

                }


                // ContentLength below is taken from this same array that GetRequestStreamCallback
                // writes, so both always agree.
                byte[] postArray = Encoding.UTF8.GetBytes(base64String);

                webReq.Method = HTTP_METHOD;
                webReq.ContentType = HTTP_CONTENT_TYPE;
                webReq.ContentLength = postArray.Length;
                // StateObject carries the request and body across the two asynchronous callbacks.
                webReq.BeginGetRequestStream(new AsyncCallback(GetRequestStreamCallback), new StateObject()
                {
                    HttpWebRequest = webReq,
                    PostData = postArray
                });
            }
            catch (Exception ex)
            {
                FireOnError(ex, "PostDataOverHttp");
                Disconnect();
            }
        }

        /// <summary>
        /// Sends data as the request body as is, without base64 encoding or content headers,
        /// through the same callback chain as PostDataOverHttp.
        /// </summary>
        private void SendCommData(byte[] data)
        {
            try
            {

                // Ensure that the url begins with the "https" scheme. Without it, 
                // the web request may fail.
                if (!URL.StartsWith("https"))
                {
                    URL = @"https:\\" + URL;
                }


                // Create a new web request for the specified URL and specify that the
                // request will be using the POST protocol.
                WebRequest webReq = WebRequest.Create(new Uri(URL));
                // Any proxy is given the process's default network credentials.
                if (webReq.Proxy != null) webReq.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                byte[] postArray = data;
                webReq.BeginGetRequestStream(new AsyncCallback(GetRequestStreamCallback), new StateObject()
                {
                    HttpWebRequest = (HttpWebRequest)webReq,
                    PostData = postArray
                });
            }
            catch (Exception ex)
            {
                FireOnError(ex);
                Disconnect();
            }
        }

        #endregion

        #region Fire Error
        /// <summary>
        /// Reports with code 0 and the exception's own Source; an exception thrown by the
        /// subscriber is swallowed, so reporting never throws into a callback.
        /// </summary>
        protected void FireOnError(Exception ex)
        {
            try
            {
                if (OnError != null) OnError(0, ex.Message, ex.Source);
            }
            catch (Exception)
            {
                //Keep it silent, we can't do anything if we can't display the error to the user
            }
        }

        protected void FireOnError(Exception ex, string Source)
        {
            try
            {
                if (OnError != null) OnError(0, ex.Message, Source);
            }
            catch (Exception)
            {
                //Keep it silent, we can't do anything if we can't display the error to the user
            }
        }

        /// <summary>
        /// Variant with an explicit code, used for WebException status values.
        /// </summary>
        protected void FireOnError(int code, Exception ex, string Source)
        {
            try
            {
                if (OnError != null) OnError(code, ex.Message, Source);
            }
            catch (Exception)
            {
                //Keep it silent, we can't do anything if we can't display the error to the user
            }
        }
        #endregion

        #region Callback's HTTPS
        /// <summary>
        /// Writes the body, closes the request stream, raises OnSent and begins the response. A
        /// WebException is mapped to a German source label for trust failure, name resolution
        /// failure or a proxy 407, then Disconnect runs.
        /// </summary>
        private void GetRequestStreamCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                StateObject reqState = asynchronousResult.AsyncState as StateObject;

                // End the stream request operation
                HttpWebRequest webRequest = reqState.HttpWebRequest;
                Stream postStream = webRequest.EndGetRequestStream(asynchronousResult);

                byte[] postArray = reqState.PostData;

                postStream.Write(postArray, 0, postArray.Length);
                // Closing the request stream finishes the body before BeginGetResponse is called.
                postStream.Close();

                FireOnSent(postArray, postArray.Length);

                // Start the web request
                webRequest.BeginGetResponse(
                         new AsyncCallback(GetResponseCallback),
                         reqState);

            }
            catch (WebException webex)
            {


                // The code is the numeric WebExceptionStatus, not an HTTP status.
                int Code = (int)webex.Status;
                string Source = "GetRequestStreamCallback";

                if (webex.Status == WebExceptionStatus.TrustFailure)
                {
                    Source = "Zertifikat ungültig";
                }
                else if (webex.Status == WebExceptionStatus.NameResolutionFailure)
                {
                    Source = "URL ungültig";
                }
                else if (webex.Status == WebExceptionStatus.ProtocolError && webex.Message.Contains("(407"))
                {
                    Source = "Proxy-Fehler";
                }

                FireOnError(Code, webex, Source);
                Disconnect();
            }
            catch (Exception ex)
            {
                FireOnError(ex, "GetRequestStreamCallback");
                Disconnect();
            }
        }

        /// <summary>
        /// Reads the whole response as text, decodes it from base64 and raises the receive events.
        /// A WebException is reported and the method returns without calling Disconnect.
        /// </summary>
        private void GetResponseCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                StateObject reqState = asynchronousResult.AsyncState as StateObject;
                HttpWebRequest webRequest = reqState.HttpWebRequest;

                //Get the Response
                HttpWebResponse resp = null;
                try
                {
                    resp = (HttpWebResponse)webRequest.EndGetResponse(asynchronousResult);
                }
                catch (WebException wex)
                {
                    int Code = 0;
                    if (resp != null)
                    {
                        Code = (int)(resp.StatusCode);
                    }
                    // An inner AuthenticationException is reported first; the checks below may
                    // report the same failure again, so one failure can produce two OnError calls.
                    if (wex.InnerException != null && wex.InnerException is System.Security.Authentication.AuthenticationException)
                    {
                        FireOnError(Code, (System.Security.Authentication.AuthenticationException)wex.InnerException, "HTTPS Exception");
                    }

                    if (wex.Response == null)
                    {
                        FireOnError(Code, wex, "Response = null");
                    }
                    else
                    {
                        // When the error carries a response whose status is OK, nothing is
                        // reported.
                        if (wex.Response is HttpWebResponse response && response.StatusCode != HttpStatusCode.OK)
                            FireOnError(Code, wex, "URL");
                    }

                    return;
                }


                Stream streamResponse = resp.GetResponseStream();
                StreamReader streamRead = new StreamReader(streamResponse);
                string responseString = streamRead.ReadToEnd();

                //Close the stream object
                streamResponse.Close();
                streamRead.Close();

                // Release the HttpWebResponse
                resp.Close();

                // The body must be valid base64, or the FormatException reaches the outer catch,
                // OnError and Disconnect; "AAE=" decodes to bytes 0x00 0x01.
                byte[] data = Convert.FromBase64String(responseString);

                FireOnReceive(data, data.Length);
            }
            catch (Exception ex)
            {
                FireOnError(ex);
                Disconnect();
            }
        }

        /// <summary>
        /// Set as the process-wide ServicePointManager callback by Download and PostDataOverHttp. A
        /// certificate without policy errors passes; otherwise errors and chain statuses are
        /// logged, TestServer accepts, and else OnValidateCertificate decides. With no subscriber,
        /// or on any exception, the certificate is rejected.
        /// </summary>
        public bool CertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            try
            {
                bool accepted = false;
                if (sslPolicyErrors == SslPolicyErrors.None) return true;

                Status("PolicyError: " + sslPolicyErrors.ToString());

                for (int i = 0; i < chain.ChainStatus.Length; i++)
                    Status("Chain-Status " + i.ToString() + " :" + chain.ChainStatus[i].Status.ToString());

                if (!accepted)
                {
                    if (TestServer) return true;
                    if (OnValidateCertificate != null)
                    {

                        string c = certificate.Subject + "~" + certificate.Issuer + "~" + certificate.GetEffectiveDateString() + "~" + certificate.GetExpirationDateString() + "~" + certificate.GetCertHashString();
                        bool accept = false;
                        string errors = sslPolicyErrors.ToString();
                        // Each Status call gets the growing text, for example
                        // "RemoteCertificateChainErrors | UntrustedRoot" after the first chain
                        // entry.
                        for (int i = 0; i < chain.ChainStatus.Length; i++) Status(errors = errors + " | " + chain.ChainStatus[i].Status.ToString());
                        OnValidateCertificate(errors, c, ref accept);
                        return accept;
                    }
                }
                return accepted;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region Socket
        private Socket mSocket = null;
        /// <summary>
        /// Largest amount taken by one read; a longer message arrives as several OnReceive calls.
        /// </summary>
        private const int BUFFERSIZE = 4096;
        private byte[] mReadBuffer = null;


        /// <summary>
        /// Sends progress and diagnostic text to OnInformation when subscribed.
        /// </summary>
        void Status(string Text)
        {
            if (OnInformation != null) OnInformation(Text);
        }


        private NetworkStream mNetworkStream = null;

        /// <summary>
        /// Allocates a fresh read buffer, resolves the address, creates a socket of the matching
        /// family and begins the connect; SocketEndConnect does the rest. Name lookup is
        /// synchronous and takes the first address returned.
        /// </summary>
        private void SocketConnect(string address, int port)
        {

            mReadBuffer = null;
            mReadBuffer = new byte[BUFFERSIZE];
            try
            {
                Status("SocketConnect " + address + ":" + port.ToString());

                // Dns.GetHostAddress does some funky lookups which causes a delay before connecting
                // Try to short circuit the discovery if the address is already in the form of an IP address.
                IPAddress ip;
                if (!IPAddress.TryParse(address, out ip))
                {
                    // if not, then do DNS lookup.
                    IPHostEntry hostEntry = Dns.GetHostEntry(address);
                    ip = hostEntry.AddressList[0];
                }


                IPEndPoint ipep = new IPEndPoint(ip, port);


                // The socket family follows the resolved endpoint, so an IPv6 address gets an IPv6
                // socket when the OS supports it.
                if (Socket.OSSupportsIPv6 && (ipep.AddressFamily == AddressFamily.InterNetworkV6))
                    mSocket = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);
                else
                    mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);


                mSocket.BeginConnect(ipep, SocketEndConnect, null);



            }
            catch (Exception ex)
            {
                FireOnError(ex, "SocketConnect");
            }
        }




        /// <summary>
        /// Wo names the current step so errors carry a source like "SocketEndConnect NW Stream".
        /// The stream does not own the socket; SocketDisconnect closes the socket itself.
        /// </summary>
        private void SocketEndConnect(IAsyncResult ar)
        {
            string Wo = "Start";
            try
            {
                mSocket.EndConnect(ar);
                Wo = "NW Stream";
                mNetworkStream = new NetworkStream(mSocket, false);

                if (mCommSend)
                {
                    Wo = "CommSend";
                    mSslStream = new SslStream(mNetworkStream, false, ValidateServerCertificate, null);

                    try
                    {
                        mSslStream.AuthenticateAsClient(URL,
                            new X509CertificateCollection(),
                            mCommProtocol,
                            false);
                    }
                    catch (Exception ex)
                    {

                        // A failed handshake with Tls is retried once with Ssl3 by reconnecting
                        // from scratch; mCommProtocol keeps Ssl3 for later connects, and a second
                        // failure reports both the exception and its inner exception.
                        if (mCommProtocol == SslProtocols.Tls)
                        {
                            mCommProtocol = SslProtocols.Ssl3;
                            SocketConnect(URL, Port);
                        }
                        else
                        {
                            FireOnError(ex, "SocketEndConnect AuthenticateAsClient");
                            FireOnError(ex.InnerException, "InnerException ");
                        }
                        return;
                    }
                }

                Wo = "FireOnConnect";
                FireOnConnect();
                Wo = "Receive";
                // The first read starts only after OnConnect, so subscribers are in place before
                // data events arrive.
                SocketReceive();
            }
            catch (Exception ex)
            {
                FireOnError(ex, "SocketEndConnect " + Wo);
            }
        }

        /// <summary>
        /// Shuts down and closes the socket, ignoring errors; OnDisconnect fires outside comm mode
        /// even when shutdown throws.
        /// </summary>
        private void SocketDisconnect()
        {
            
            if (mSocket == null) return;
            try
            {

                Status("SocketDisConnect");

                mSocket.Shutdown(SocketShutdown.Both);
                mSocket.Close();

                mConnected = false;
            }
            catch
            {

            }
            if (!mCommSend)
                FireOnDisconnect();
        }

        /// <summary>
        /// Completes the write on the stream for the current mode while holding mSendLock, then
        /// reports the whole buffer passed as state through OnSent.
        /// </summary>
        private void SocketEndSend(IAsyncResult ar)
        {
            lock (mSendLock)
            {
                try
                {
                    if (mCommSend)
                    {
                        mSslStream.EndWrite(ar);
                    }
                    else
                        mNetworkStream.EndWrite(ar);

                    byte[] o = ar.AsyncState as byte[];
                    FireOnSent(o, o.Length);
                }
                catch (Exception ex)
                {
                    FireOnError(ex);
                    Disconnect();
                }
            }

        }


        /// <summary>
        /// Keeps one read pending at a time; SocketEndReceive starts the next one after delivering
        /// data.
        /// </summary>
        private void SocketReceive()
        {
            try
            {
                if (mCommSend)
                {
                    if (mSslStream.CanRead)
                    {
                        // Reads into the buffer at mBytesRead with the remaining space; since
                        // mBytesRead is 0 here, that is the full 4096 bytes.
                        mSslStream.BeginRead(mReadBuffer, mBytesRead, BUFFERSIZE - mBytesRead, SocketEndReceive, null);
                    }
                }
                else if (mNetworkStream.CanRead)
                {
                    mNetworkStream.BeginRead(mReadBuffer, mBytesRead, BUFFERSIZE - mBytesRead, SocketEndReceive, null);
                }
                else
                {
                    Status("CanRead = false");
                }
            }
            catch (Exception ex)
            {
                FireOnError(ex, "SocketReceive");
                Disconnect();
            }
        }


        /// <summary>
        /// A read of 0 bytes means the peer closed, so Disconnect runs. ObjectDisposedException
        /// after a local close ends the loop quietly; other errors are reported and disconnect.
        /// </summary>
        private void SocketEndReceive(IAsyncResult ar)
        {
            try
            {
                Int32 read = 0;
                if (mCommSend)
                    read = mSslStream.EndRead(ar);
                else
                    read = mNetworkStream.EndRead(ar);

                if (read == 0)
                {
                    Disconnect();
                    return;
                }

                FireOnReceive(mReadBuffer, read);
                // The next read is armed only while Connected is true, which in plain mode means
                // the socket still reports connected.
                if (Connected())
                {
                    mBytesRead = 0;
                    SocketReceive();
                }
            }
            catch (ObjectDisposedException)
            {
                //Ignoring this exception as the connection is intentionally closed
            }
            catch (Exception ex)
            {
                FireOnError(ex);
                Disconnect();
            }
        }





        /// <summary>
        /// Two hex digits per byte, case-insensitive; "0aFF" gives 0x0A 0xFF. Bad input or null is
        /// reported with source "SocketNet.ConvertFromHex" and yields null.
        /// </summary>
        private byte[] ConvertFromHex(string sHex)
        {
            try
            {
                byte[] ba = new byte[sHex.Length / 2];
                int rex = 0;
                for (int n = 0; n < sHex.Length / 2; n++)
                {
                    ba[n] = byte.Parse(sHex.Substring(rex, 2), System.Globalization.NumberStyles.HexNumber);
                    rex += 2;
                }
                return ba;

            }
            catch (Exception ex)
            {
                FireOnError(ex, "SocketNet.ConvertFromHex");

                return null;
            }
        }

        /// <summary>
        /// BitConverter yields "0A-FF"; removing dashes gives "0AFF", uppercase. An empty array
        /// gives an empty string. Each call also sends a timestamped Status line.
        /// </summary>
        private string ConvertToHex(byte[] ba)
        {

            try
            {
                Status("ConvertToHex: " + DateTime.Now.ToString());

                string hex = BitConverter.ToString(ba);

                return hex.Replace("-", "");
            }
            catch (Exception ex)
            {
                // A failure is shown in a WPF message box as well as reported through OnError.
                System.Windows.MessageBox.Show(ex.Message, "SocketNet.ConvertToHex");
                FireOnError(ex, "SocketNet.ConvertToHex");
                return null;
            }

        }
        #endregion

        #region Communitation Mode

        /// <summary>
        /// Set only by Connect; selects the SslStream paths in connect, send and receive and
        /// suppresses OnDisconnect.
        /// </summary>
        private bool mCommSend
        {
            get; set;
        }

        private SslStream mSslStream = null;
        /// <summary>
        /// Starts as Tls and is switched to Ssl3 after a failed handshake in SocketEndConnect.
        /// </summary>
        private SslProtocols mCommProtocol = SslProtocols.Tls;


        /// <summary>
        /// Begins an asynchronous connect on mSocket as SocketConnect does, and separately opens a
        /// TcpClient to the same address and port, completes a TLS handshake, writes a fixed UTF-8
        /// greeting and closes it. Errors are reported with source "Comm Connect".
        /// </summary>
        private void CommConnect(string address, int port)
        {

            try
            {
                Status("CommConnect " + address + ":" + port.ToString());

                // Dns.GetHostAddress does some funky lookups which causes a delay before connecting
                // Try to short circuit the discovery if the address is already in the form of an IP address.
                IPAddress ip;
                if (!IPAddress.TryParse(address, out ip))
                {
                    // if not, then do DNS lookup.
                    IPHostEntry hostEntry = Dns.GetHostEntry(address);
                    ip = hostEntry.AddressList[0];
                }


                IPEndPoint ipep = new IPEndPoint(ip, port);


                if (Socket.OSSupportsIPv6 && (ipep.AddressFamily == AddressFamily.InterNetworkV6))
                    mSocket = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);
                else
                    mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);


                mSocket.BeginConnect(ipep, SocketEndConnect, null);

                TcpClient client = new TcpClient(address, port);
                SslStream ssl = new SslStream(client.GetStream(), false, ValidateServerCertificate, null);
                ssl.AuthenticateAsClient(address.ToString());


                // Encode a test message into a byte array.
                byte[] message = Encoding.UTF8.GetBytes("Hello from the client." );
                // Send hello message to the server. 
                ssl.Write(message);
                ssl.Flush();
                // Close client.
                client.Close();
                Console.WriteLine("Client closed.");





            }
            catch (Exception ex)
            {
                FireOnError(ex, "Comm Connect");
            }
        }

        /// <summary>
        /// Used for SslStream handshakes; accepts certificates without policy errors, or any
        /// certificate when TestServer is set, and never consults OnValidateCertificate.
        /// </summary>
        private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None) return true;
            if (TestServer) return true;

            return false;
        }


        #endregion

    }
}
