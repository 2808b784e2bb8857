/*
 * Holds the environment, port, three-token flag and URL of one API endpoint, all fixed in the
 * constructor. It also derives a web host name from the URL.
 */
namespace Mibelix.Banco.Paypal.NVP
{
    using System;

    internal class Endpoint
    {
        private readonly string _Environment;
        private readonly string _Port;
        private readonly bool _IsThreeToken;
        private readonly string _Url;


        public Endpoint(string environment, string port, bool isThreeToken, string url)
        {
            _Environment = environment;
            _Port = port;
            _IsThreeToken = isThreeToken;
            _Url = url;
        }

        public string Environment
        {
            get { return _Environment; }
        }

        public string Port
        {
            get { return _Port; }
        }

        public bool IsThreeToken
        {
            get { return _IsThreeToken; }
        }

        public string Url
        {
            get { return _Url; }
        }

        /// <summary>
        ///  WEb.host bauen 
        /// </summary>
        public string WebHost
        {
            get
            {
                return "www" + new Uri(_Url).Host.Substring("api".Length);
            }
        }
    }
}
