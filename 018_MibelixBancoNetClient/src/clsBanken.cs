using System.Collections.Generic;

namespace Mibelix.Banco.NetClient
{
    /// <summary>
    /// The banks of one send run with the progress counters: Requests is the number of orders,
    /// Progress the number handled so far (Global.ShowProgress shows Progress / Requests).
    /// CancelSend asks the running send to stop.
    /// </summary>
    public class clsBanken : List<clsBankDaten>
    {
        public int Requests { get; set; }

        public int Progress { get; set; }

        public bool CancelSend { get; set; }
    }
}
