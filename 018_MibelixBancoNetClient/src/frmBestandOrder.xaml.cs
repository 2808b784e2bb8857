/*
 * Dialog that lists orders awaiting signature for one bank in a grid and lets the user release or
 * cancel a selected one, or fetch the list again. The constructor keeps the bank ID, EBICS
 * contact, security medium and order array. Window_Loaded fills the grid through zeigeDaten, which
 * CmdAbruf_Click calls again after replacing the array with the result of clsEbicsSend.SendHVZ.
 * Release and cancel are disabled after each fill and enabled by a grid click; they then send the
 * chosen order with SendHVE or SendHVS, using the same contact and medium.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Mibelix.Banco.Procs;
using Mibelix.Banco.Exe;

namespace Mibelix.Banco.NetClient
{
    /// <summary>
    /// Interaction logic for frmBestandOrder.xaml
    /// </summary>
    public partial class frmBestandOrder : Window
    {
        const string TXT_NEIN = "nein";

        /// <summary>
        /// Column indexes for the grid cells written in zeigeDaten.
        /// </summary>
        const int COL_ANZ = 0;
        const int COL_ART = 1;
        const int COL_BET = 2;
        const int COL_DAT = 3;
        const int COL_NAM = 4;
        const int COL_ERS = 5;
        const int COL_INF = 6;


        int mBankID;
        Galvira.EBICS.EbicsContact mContact;
        Galvira.EBICS.IEbicsSecurityMedium mSecMedium; 
        Galvira.EBICS.EbicsOrderDetails[] mSignOrders { get; set; }

        public bool Result = false;

        public frmBestandOrder(int BankID, Galvira.EBICS.EbicsContact contact,
                                   Galvira.EBICS.IEbicsSecurityMedium secMedium, 
                                   Galvira.EBICS.EbicsOrderDetails[] signOrders)
        {
            InitializeComponent();
            mSignOrders = signOrders;
            mBankID = BankID;
            mContact = contact;
            mSecMedium = secMedium;
        }


        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            zeigeDaten();
        }

        /// <summary>
        /// Rebuilds the grid from mSignOrders with one row per order; a null array leaves the grid
        /// empty but still bound.
        /// </summary>
        private void zeigeDaten()
        {
            int n = 0;

            Log.Add("BestandOrder.zeigeDaten Start");

            grdDaten.Init(Grids.MibelixGridBase.eModus.ebicsProtokoll);

            if (mSignOrders != null)
            {
                grdDaten.Rows = mSignOrders.Length;
                Log.Add("BestandOrder.zeigeDaten Rows = " + mSignOrders.Length.ToString());

                foreach (Galvira.EBICS.EbicsOrderDetails d in mSignOrders)
                {
                    Log.Add("BestandOrder.zeigeDaten Anz = " + d.TotalOrders.ToString());

                    grdDaten.SetText(n, COL_ANZ, d.TotalOrders.ToString());
                    grdDaten.SetText(n, COL_ART, d.OrderType);

                    if (d.ScheduledDate.Kind == DateTimeKind.Unspecified)
                    {
                    }

                    // A scheduled date before 2020, such as an unset DateTime whose year is 1, is
                    // shown as "ohne Datum" instead of a date.
                    if (d.ScheduledDate.Year < 2020)
                    {
                        grdDaten.SetText(n, COL_DAT, "ohne Datum");
                    }
                    else
                    {
                        grdDaten.SetText(n, COL_DAT, d.ScheduledDate.ToShortDateString());
                    }

                    grdDaten.SetText(n, COL_BET, MibelixProcs.FormatBetragOut((double)d.TotalAmount));

                    grdDaten.SetText(n, COL_NAM, d.OriginatorInfo.Name);

                    grdDaten.SetText(n, COL_INF, d.SigningInfo);

                    grdDaten.SetText(n, COL_ERS, d.OriginatorInfo.Timestamp.ToShortDateString());
                    // Stores the order's index in mSignOrders as the row's data;
                    // CmdFreigeben_Click reads it back with GetRowData to pick the order.
                    grdDaten.SetRowData(n, n);
                    n++;
                }
            }
            grdDaten.SetItemSource(false);
            // Both action buttons stay off until GrdDaten_GridClicked runs, so nothing is sent
            // before a row has been chosen.
            cmdFreigeben.IsEnabled = false;
            cmdStornieren.IsEnabled = false;
        }

        private void CmdFreigeben_Click(object sender, RoutedEventArgs e)
        {
            int row = grdDaten.Row;
            int orderNo = grdDaten.GetRowData(row);
            Log.Add("BestandOrder.Freigeben Row = " + row.ToString() + " Nr = " + orderNo.ToString());

            // The stored index is checked against the array bounds before the confirmation prompt,
            // so an out-of-range value sends nothing.
            if (orderNo >= 0 && orderNo < mSignOrders.Length)
            {
                if (MessageBox.Show("Möchten Sie diesen Auftrag freigeben?", "Freigeben", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Galvira.EBICS.EbicsOrderDetails det = mSignOrders[orderNo];

                    Log.Add("BestandOrder.Freigeben Send Anz=" + det.TotalOrders.ToString() + " Amount= " + det.TotalAmount.ToString());

                    clsEbicsSend.SendHVE(mBankID, mContact, mSecMedium, det);
                }
            }
        }

        private void CmdStornieren_Click(object sender, RoutedEventArgs e)
        {
            int row = grdDaten.Row;
            // Here the grid row itself is used as the array index, bounded by the array length.
            if (row >= 0 && row < mSignOrders.Length)
            {
                if (MessageBox.Show("Möchten Sie diesen Auftrag stornieren?", "Stornieren", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Galvira.EBICS.EbicsOrderDetails det = mSignOrders[row];
                    clsEbicsSend.SendHVS(mBankID, mContact, mSecMedium, det);
                }
            }
        }


        private void GrdDaten_GridClicked(int Row, int ID)
        {
            cmdFreigeben.IsEnabled = true;
            cmdStornieren.IsEnabled = true;
        }

        private void CmdAbruf_Click(object sender, RoutedEventArgs e)
        {
            // The returned array replaces the current one as a whole before the grid is redrawn.
            mSignOrders = clsEbicsSend.SendHVZ(mBankID, mContact, mSecMedium);
            zeigeDaten();
        }
    }
}
