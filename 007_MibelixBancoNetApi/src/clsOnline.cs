/*
 * Collects orders for one send run and drives the transfer. Init clears the list and opens the
 * shared connection, and Add registers an order for an account. Send transmits the pending orders
 * through the send library and copies results into each collected order. It also keeps the
 * returned MT940 texts by order ID for later lookup through MT940. GetStatus reads one order's
 * stored status back from the database.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Mibelix.Banco.Option;
using Mibelix.Banco.Send;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Db;

namespace Mibelix.Banco.NetApi
{
    public class clsOnline
    {
        private List<clsAuftrag> mCol = new List<clsAuftrag>();

        /// <summary>
        /// Passed to HbDoSend as bAskIfSend; mbAutoClose is passed as bAutoClose.
        /// </summary>
        private bool mbAskBeforeSend;
        private bool mbAskRememberPIN;

        private bool mbAutoClose;
        private bool mbSendMany;

        /// <summary>
        /// Replaced by each Send. It is null before the first Send, so MT940 needs a prior Send.
        /// </summary>
        private Dictionary<int, string> MT940Results;

        public clsAuftrag Add(int KontoID)
        {
            clsAuftrag AuftrData = new clsAuftrag();
            AuftrData.KontoID = KontoID;
            mCol.Add(AuftrData);
            return AuftrData;
        }

        public bool Init()
        {
            mCol.Clear();
            mbSendMany = false;

            return Global.OpenDB();
        }

        /// <summary>
        /// Results are copied into the collected orders only when sending succeeded. Unsent
        /// requests are deleted, if requested, and the connection is closed in either case.
        /// </summary>
        public bool Send(bool DeleteUnsendRequests)
        {
            bool ok = false;
            if (HbDoSend(mbAskBeforeSend, mbAutoClose, out MT940Results)) {
                foreach (clsAuftrag item in mCol) {
                    item.SetResults();
                    // Only turnover requests receive an MT940 text, and only when the send
                    // returned one under their AuftragsID.
                    if (item.IsUmsAbruf) {
                        if (MT940Results.ContainsKey(item.AuftragsID)) {
                            MT940Results.TryGetValue(item.AuftragsID, out string mt940);
                            item.MT940 = mt940;
                        }
                    }
                }
                ok = true;
            }
            if (DeleteUnsendRequests) {
                Global.DeleteOffenAuftr();
            }
            Global.CloseDB();
            return ok;
        }


        ///-----------------------------------------------------------------------------
        /// <summary>
        /// Create and Send all prepared requests (Aufträge)
        /// </summary>
        /// <returns>true, wenn alles ok</returns>
        ///-----------------------------------------------------------------------------
        private bool HbDoSend(bool bAskIfSend, bool bAutoClose, out Dictionary<int, string> MT940Results)
        {
            // Assigned first, so the out dictionary is empty rather than unassigned when sending
            // is refused or no connection opens.
            MT940Results = new Dictionary<int, string>();
            try {
                bool bOk = false;
                bool bIstOffline = false;

                if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.MibelixHBCISend)) {
                    MibelixSend Send = new MibelixSend();

                    if (Global.OpenDB()) {
                        MibelixKonten Konten = new MibelixKonten(Global.Db);
                        bOk = Send.SendX(Global.Db, Konten, out bIstOffline, bAskIfSend, bAutoClose, out MT940Results);
                        Konten = null;
                    }
                }
                else {
                    MessageBox.Show("Sende-Vorgang nicht erlaubt!", "HbDoSend");
                }
                // An offline result counts as success. Otherwise the SendX result is returned
                // unchanged, and ErrCodes.UserAbort is recorded whichever value it has.
                if (bIstOffline)
                    bOk = true;
                else {
                    Global.Error.SetLastError(ErrCodes.UserAbort, "");
                }
                return bOk;
            }
            catch (Exception Exc) {
                MessageBox.Show("Abbruch des Sendevorgangs!"+Environment.NewLine+"Fehler: "+Exc.Message);
                return false;
            }
        }

        /// <summary>
        /// Looks up a text kept by the last Send. An unknown ID gives an empty string.
        /// </summary>
        public string MT940(int AuftragsID)
        {
            if (MT940Results.ContainsKey(AuftragsID)) {
                MT940Results.TryGetValue(AuftragsID, out string mt940);
                return mt940;
            }
            return "";
        }

        /// <summary>
        /// The stored order status (BanCoKonstanten AUFT_STATUS_*) is mapped to Success, Warning and
        /// Error; any other stored status returns Empty.
        /// </summary>
        public int GetStatus(int AuftragsID)
        {
            eStatus Status = eStatus.Empty;

            // Opens the shared connection itself and closes it at the end, so a connection left
            // open by Init is closed here as well.
            Global.OpenDB();
            RecordSet rs = new RecordSet("select * from Aufträge where ID = " + AuftragsID, Global.Db);
            if (rs != null && !rs.EOF) {
                switch (rs.GetLong("Status")) {
                    case BanCoKonstanten.AUFT_STATUS_SUCCESS:
                        Status = eStatus.Success;
                        break;
                    case BanCoKonstanten.AUFT_STATUS_WARN:
                        Status = eStatus.Warning;
                        break;
                    case BanCoKonstanten.AUFT_STATUS_ERROR:
                        Status = eStatus.Error;
                        break;
                }
            }
            rs.Close();
            Global.CloseDB();
            return (int)Status;
        }
    }
}
