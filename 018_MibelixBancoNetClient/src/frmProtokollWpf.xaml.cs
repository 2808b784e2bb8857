/*
 * Window that shows an EBICS protocol in several views: a running text of all entries, a text and
 * a table of upload orders only, a table of failed orders, and the raw order data as text. The
 * constructor does all the work, handing the protocol entries to ShowProtokoll and writing
 * orderData's string form into the last view. ShowProtokoll gets each upload entry's status text
 * through GetStatus, which picks one of two mapping paths depending on the sign of the result
 * code. The selected tab is tracked in mTab so btnCopy_Click knows which text to put on the
 * clipboard.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Mibelix.Banco.Procs;

namespace Mibelix.Banco.NetClient
{
    /// <summary>
    /// Interaction logic for frmProtokollWpf.xaml
    /// </summary>
    public partial class frmProtokollWpf : Window
    {
        /// <summary>
        /// Outcome classes an entry is sorted into; GetStatus gives the three success variants the
        /// same display text, and Failed also sends the entry into the error table.
        /// </summary>
        enum eOrderState
        {
            None = 0,
            Succeeded = 1,
            SucceededInfo = 2,
            SucceededWarning = 3,
            Failed = 4,
            Indeterminate = 5,
        }


        /// <summary>
        /// Mirrors the tab order by index; TabControl_SelectionChanged maps SelectedIndex 0 to 4
        /// onto these values.
        /// </summary>
        enum eTab
        {
            protokoll = 0,
            nurAuftraege = 1,
            tabelle = 2,
            fehler = 3,
            original = 4
        }


        /// <summary>
        /// Starts at protokoll, the value for tab index 0, so a copy before any tab change takes
        /// the full protocol text.
        /// </summary>
        eTab mTab = eTab.protokoll;

        public frmProtokollWpf(Galvira.EBICS.EbicsProtocolEntries protocolEntries, Galvira.EBICS.EbicsDataBuffer orderData)
        {
            InitializeComponent();

            Init();

            ShowProtokoll(protocolEntries); 

            txtOrigProtokoll.Text = orderData.ToString();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Init()
        {
        }

        /// <summary>
        /// Queues the append on the window's dispatcher with BeginInvoke, so the text appears
        /// asynchronously; calls made in sequence keep their order because they share the same
        /// priority.
        /// </summary>
        void AddOrder(string text)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                txtOrders.AppendText(text + Environment.NewLine);
            }));
        }

        void AddProtokoll(string text)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                txtProtokoll.AppendText(text + Environment.NewLine);
            }));
        }

        /// <summary>
        /// Skips entries of order type PTK and HAC entirely. Every other entry gets a block in the
        /// protocol text, and those that clsEbics.IsUploadOrder accepts also get a fuller block in
        /// the orders text plus a table row.
        /// </summary>
        private void ShowProtokoll(Galvira.EBICS.EbicsProtocolEntries entries)
        {
            Log.Add("Einträge: " + entries.Count.ToString());

            foreach (Galvira.EBICS.EbicsProtocolEntry entry in entries)
            {
                if (entry.OrderType != "PTK" && entry.OrderType != "HAC")
                {

                    AddProtokoll(entry.TimeStamp.ToShortDateString() + ": " + entry.OrderText);
                    AddProtokoll("     " + entry.TimeStamp.ToShortTimeString() + ":   " + entry.ResultText);
                    AddProtokoll("              " + entry.ActionText);
                    if (!string.IsNullOrEmpty(entry.DisplayFile)) AddProtokoll(entry.DisplayFile);
                    AddProtokoll("_______________________________________________");

                    Log.Add(entry.TimeStamp.ToString() + ":" + entry.OrderText + " / " + entry.ResultText + " / " + entry.ActionText);

                    if (clsEbics.IsUploadOrder(entry.OrderType))
                    {
                        AddOrder(entry.TimeStamp.ToShortDateString() + ": " + entry.OrderText);
                        AddOrder("     " + entry.TimeStamp.ToShortTimeString() + ":   " + entry.ResultText);
                        AddOrder("              " + entry.ActionText);
                        AddOrder(entry.ActionDescription);
                        AddOrder(entry.Text);
                        if (!string.IsNullOrEmpty(entry.DisplayFile)) AddOrder(entry.DisplayFile);
                        AddOrder("_______________________________________________");

                        clsEntry e = new clsEntry();

                        eOrderState orderState;

                        // GetStatus returns the display text and passes back the classified state
                        // through the out parameter, which decides below whether the row also goes
                        // into the error table.
                        e.Status = GetStatus(entry, out orderState);
                        e.Datum = MibelixProcs.ConvDate2String(entry.TimeStamp);
                        e.Uhrzeit = entry.TimeStamp.ToShortTimeString();
                        e.ActionText = entry.ActionText;
                        e.OrderText = entry.OrderText;
                        e.ResultText = entry.ResultText;
                        e.Text = entry.Text;

                        grdOrders.Items.Add(e);

                        // A failed upload makes the error tab visible, and the same clsEntry
                        // object is shared by both tables.
                        if (orderState == eOrderState.Failed)
                        {
                            tabError.Visibility = Visibility.Visible;
                            grdErrors.Items.Add(e);
                        }
                    }
                }
            }
            // Selecting the first row of each filled table puts an entry in focus; an empty table
            // is left without a selection.
            if (grdOrders.Items.Count > 0)
            {
                grdOrders.SelectedIndex = 0;
            }

            if (grdErrors.Items.Count > 0)
            {
                grdErrors.SelectedIndex = 0;
            }
        }

     

        /// <summary>
        /// A non-negative ResultCode is classified by GetOrderStateFromResultCode; a negative one
        /// falls back to the action text and external reason code. Example: ResultCode 22 gives
        /// SucceededWarning and the text "erfolgreich", while ResultCode 2 gives Failed and
        /// "Fehler".
        /// </summary>
        private string GetStatus(Galvira.EBICS.EbicsProtocolEntry entry, out eOrderState orderState )
        {
            eOrderState state = eOrderState.None;
            bool forceStatusUpdate;

            if (entry.ResultCode >= 0)
            {
                state = GetOrderStateFromResultCode(
                    entry.ResultCode, out forceStatusUpdate);
            }
            else
            {
                state = GetOrderStateFromActionTextHAC(
                    entry.ActionText, entry.ExternalReasonCode,
                    out forceStatusUpdate);
            }

            orderState = state;

            switch (state)
            {
                case eOrderState.None:
                    return "unbekannt";

                case eOrderState.Succeeded:
                    return "erfolgreich";

                case eOrderState.SucceededInfo:
                    return "erfolgreich";

                case eOrderState.SucceededWarning:
                    return "erfolgreich";

                case eOrderState.Failed:
                    return "Fehler";

                case eOrderState.Indeterminate:
                    return "unbestimmt";
            }

            // Reached only if the state lies outside the enum's named values.
            return "unbekannt";
        }



        /// <summary>
        /// Maps known result codes onto outcome classes. Any other code, such as 3, triggers
        /// Debug.Fail in debug builds and is returned as Indeterminate, displayed as "unbestimmt".
        /// The out flag is always false on this path.
        /// </summary>
        private static eOrderState GetOrderStateFromResultCode(
		    int nResultCode, out bool fForceStatusUpdate)
	    {
		    eOrderState orderState;

		    switch (nResultCode)
		    {
			    // Success...
			    case -1:
			    case 1:
			    case 4:
			    case 5:
			    case 21:
                case 24:
			    case 39:
			    case 40:
			    case 47:

				    orderState = eOrderState.Succeeded;
				    break;

			    // Success, but with info...
			    case 33:
			    case 38:
				    orderState = eOrderState.SucceededInfo;
				    break;

			    // Success, but with info...
			    case 42:
			    case 43:
			    case 45:
			    case 46:
			    case 57:
				    orderState = eOrderState.SucceededInfo;
				    break;

			    // Success, but with warning...
			    case 7:
			    case 22:
			    case 23:
			    case 26:
			    case 29:
				    orderState = eOrderState.SucceededWarning;
				    break;

			    // Failure...
			    case 2:
			    case 25:
			    case 27:
			    case 28:
			    case 30:
			    case 31:
			    case 32:
			    case 34:
			    case 35:
			    case 36:
			    case 37:
			    case 44:
			    case 51:
			    case 52:
			    case 53:
			    case 54:
			    case 55:
			    case 56:
			    case 58:
			    case 71:
			    case 72:
				    orderState = eOrderState.Failed;
				    break;

			    default:
                    System.Diagnostics.Debug.Fail("OnDownloadProtocol: Unknown EBICS ResultCode!");
				    orderState = eOrderState.Indeterminate;
				    break;
		    }

		    fForceStatusUpdate = false;
		    return orderState;
	    }



        /// <summary>
        /// Transfer and signature steps are judged by their external reason code. The final
        /// positive and negative markers fix Succeeded or Failed and set the out flag. ADDITIONAL,
        /// ORDER_HAC_FINAL and any unlisted text leave the state at None, shown as "unbekannt";
        /// unlike the code mappings, an unlisted action text raises no Debug.Fail.
        /// </summary>
        private static eOrderState GetOrderStateFromActionTextHAC(
	    string sActionText, string sExternalReasonCode,
	    out bool fForceStatusUpdate)
        {
            eOrderState orderState = eOrderState.None;

            fForceStatusUpdate = false;

            switch (sActionText)
            {
                case "FILE_UPLOAD":
                case "FILE_DOWNLOAD":
                case "ES_UPLOAD":
                case "ES_DOWNLOAD":
                case "ES_VERIFICATION":
                case "VEU_FORWARDING":
                case "VEU_VERIFICATION":
                case "VEU_VERIFICATION_END":
                case "VEU_CANCEL_ORDER":
                    orderState = GetOrderStateFromExternalReasonCode(sExternalReasonCode);
                    break;

                case "ORDER_HAC_FINAL_POS":
                    orderState = eOrderState.Succeeded;
                    fForceStatusUpdate = true;
                    break;

                case "ORDER_HAC_FINAL_NEG":
                    orderState = eOrderState.Failed;
                    fForceStatusUpdate = true;
                    break;

                case "ADDITIONAL":
                case "ORDER_HAC_FINAL":
                    break;
            }

            return orderState;
        }



        /// <summary>
        /// A null reason code yields None, and a known code maps to its class, for example DS0A to
        /// SucceededWarning and AM21 to Failed. Any other string hits Debug.Fail and returns
        /// Indeterminate.
        /// </summary>
        private static eOrderState GetOrderStateFromExternalReasonCode(string sExternalReasonCode)
        {
            if (sExternalReasonCode == null)
            {
                return eOrderState.None;
            }

            switch (sExternalReasonCode)
            {
                case "DS01":
                case "DS07":
                case "TS01":
                case "TS04":
                    return eOrderState.Succeeded;

                case "DS02":
                case "DS05":
                case "DS06":
                case "TD01":
                    return eOrderState.SucceededInfo;

                case "DS0A":
                case "DS15":
                case "DS26":
                case "ID01":
                    return eOrderState.SucceededWarning;

                case "AM21":
                case "DS03":
                case "DS04":
                case "DS08":
                case "DS09":
                case "DS10":
                case "DS11":
                case "DS12":
                case "DS13":
                case "DS14":
                case "DS16":
                case "DS17":
                case "DS18":
                case "DS19":
                case "DS20":
                case "DS21":
                case "DS22":
                case "DS23":
                case "DS24":
                case "DS25":
                case "DS27":
                case "DS0B":
                case "DS0C":
                case "DS0D":
                case "DS0E":
                case "DS0F":
                case "DS0G":
                case "DS0H":
                case "TA01":
                case "TD02":
                case "TD03":
                    return eOrderState.Failed;

                default:
                    System.Diagnostics.Debug.Fail("Unknown EBICS ExternalReasonCode!");
                    break;
            }

            return eOrderState.Indeterminate;
        }

        /// <summary>
        /// Shows the selected entry's full Text in the details box; when the selection is cleared,
        /// the previous text stays in place.
        /// </summary>
        private void grdOrders_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            clsEntry d = grdOrders.SelectedItem as clsEntry;
            if (d != null)
            {
                txtDetails.Text = d.Text;
            }
        }

        /// <summary>
        /// Works like the orders table handler, but for the error table and its own details box.
        /// </summary>
        private void grdErrors_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            clsEntry d = grdErrors.SelectedItem as clsEntry;
            if (d != null)
            {
                txtErrorDetails.Text = d.Text;
            }
        }

        /// <summary>
        /// Copies the text behind the tab tracked in mTab; for the two table tabs this is the
        /// details text of the selected entry, not the table rows.
        /// </summary>
        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.Clear();

            if (mTab == eTab.protokoll)
            {
                Clipboard.SetText(txtProtokoll.Text);
            }
            else if (mTab == eTab.nurAuftraege)
            {
                Clipboard.SetText(txtOrders.Text);
            }
            else if (mTab == eTab.tabelle)
            {
                Clipboard.SetText(txtDetails.Text);
            }
            else if (mTab == eTab.fehler)
            {
                Clipboard.SetText(txtErrorDetails.Text);
            }
            else if (mTab == eTab.original)
            {
                Clipboard.SetText(txtOrigProtokoll.Text);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Any other index leaves mTab unchanged.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tabs.SelectedIndex == 0)
            {
                mTab = eTab.protokoll;
            }
            else if (tabs.SelectedIndex == 1)
            {
                mTab = eTab.nurAuftraege;
            }
            else if (tabs.SelectedIndex == 2)
            {
                mTab = eTab.tabelle;
            }
            else if (tabs.SelectedIndex == 3)
            {
                mTab = eTab.fehler;
            }
            else if (tabs.SelectedIndex == 4)
            {
                mTab = eTab.original;
            }

            // Marking the routed event as handled stops it from bubbling further up to ancestor
            // elements.
            e.Handled = true;


        }

       /// <summary>
       /// Row object bound to both tables; Status holds GetStatus's display text, Datum a date
       /// converted by MibelixProcs.ConvDate2String, and Text the detail shown below the selected
       /// row.
       /// </summary>
       internal class clsEntry
        {
            public string Status { get; set; }
            public string Datum { get; set; }
            public string Uhrzeit  { get; set; }
            public string ActionText { get; set; }
            public string OrderText { get; set; }
            public string ResultText { get; set; }
            public string Text { get; set; }
        }
    }
}
