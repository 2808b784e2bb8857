/*
 * Adds signature, environment and a timeout to the base username and password.
 * PaypalWrapper.SetCredentials fills the signature and environment.
 */
using Mibelix.Banco.Paypal.NVP.Base;
using System;

namespace Mibelix.Banco.Paypal.NVP
{
    /// <summary>
    /// Anmeldeinformationen 
    /// </summary>
    internal class Credentials : Base.Credentials
    {
        public string Signature { get; set; }

        public string Environment { get; set; }


        /// <summary>
        /// The default of 360000 equals six minutes if counted in milliseconds, as the inline note
        /// says.
        /// </summary>
        private int _Timeout = 360000; //6 Min

        public int Timeout
        {
            get
            {
                return _Timeout;
            }

            set
            {
                // A negative value is ignored and the previous timeout kept; zero is accepted.
                if (value >= 0) _Timeout = value;
            }
        }
    }
}
