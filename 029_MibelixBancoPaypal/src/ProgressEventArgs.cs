using System;

namespace Mibelix.Banco.Paypal
{
    /// <summary>
    /// Arg während des Zugriffs auf Paypal 
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        /// <summary>
        /// laufende Nummer bei Retrieve Details 
        /// </summary>
        public int Records { get; set; }

        /// <summary>
        /// Abbrechen
        /// </summary>
        public bool Cancel { get; set; }
    }
}
