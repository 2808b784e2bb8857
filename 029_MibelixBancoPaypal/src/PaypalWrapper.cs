/*
 * Wraps PayPal NVP calls for a balance query and a transaction search, and returns both as
 * PaypalResult. The date-based and timestamp-based entry points all end in
 * DoHoleUmsaetzeByTimestamp, which pages backwards through TransactionSearch. It moves the end
 * bound to older timestamps, merges pages by transaction ID, raises OnProgress and may ask through
 * a WPF dialog whether to go on. SearchTransactions sends one request, GetPaypalResult turns the
 * numbered L_ fields into items, and, when Details is set, GetTransactionDetails fills each item.
 * The ignore lists loaded from Paypal.ini in the constructor filter the items.
 * mSeiteAeltesterZeitstempel is shared between GetPaypalResult and the paging loop, and sbLog
 * collects text for GetLog.
 */
using Mibelix.Banco.Paypal.NVP;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;

namespace Mibelix.Banco.Paypal
{
    using NVP;

    /// <summary>
    ///API Wrapper für PayPal NVP 
    /// </summary>
    public class PaypalWrapper
    {
        #region Enums

        /// <summary>
        /// SetCredentials writes this value into the Environment of every NVP credential set it
        /// builds.
        /// </summary>
        private const string ENVIRONMENT = "live";
        private const string SUCCESS = "Success";
        private const string SUCCESS_WITH_WARNING = "SuccessWithWarning";
        private const string FAILURE = "Failure";

        #endregion

        #region Ctor

        /// <summary>
        /// Konstruktor
        /// </summary>
        public PaypalWrapper()
        {
            // Reads the ignore lists from section "ignore" of Paypal.ini in the assembly's folder.
            // Any exception is swallowed, so the lists keep whatever was read before the failure.
            try
            {
                string sPath = Assembly.GetExecutingAssembly().Location;
                sPath = Path.GetDirectoryName(sPath);
                string sIniFile = Path.Combine(sPath, @"Paypal.ini");
                string sValue;
                // Keys type0 to type19 are each checked on their own, so gaps in the numbering are
                // allowed; keys from type20 on are never read.
                for (int i = 0; i < 20; i++)
                {
                    sValue = ClsIniFile.ReadIniValue(sIniFile, "ignore", "type" + i.ToString());
                    // Values are stored lowercased and trimmed because GetPaypalResult compares
                    // them against the lowercased PayPal type.
                    if (!string.IsNullOrEmpty(sValue)) IgnoreTypes.Add(sValue.ToLower().Trim());
                }
                for (int i = 0; i < 20; i++)
                {
                    sValue = ClsIniFile.ReadIniValue(sIniFile, "ignore", "status" + i.ToString());
                    if (!string.IsNullOrEmpty(sValue)) IgnoreStatus.Add(sValue.ToLower().Trim());
                }
            }
            catch (Exception)
            {
                //ignore
            }
        }

        #endregion

        #region Public Properties
        /// <summary>
        /// Paypal API Credentials
        /// </summary>
        public Credentials Credentials { get; set; }

        /// <summary>
        /// Ereignis beim Abholen der Umsätze 
        /// </summary>
        public event EventHandler<ProgressEventArgs> OnProgress;

        /// <summary>
        /// Paypal
        /// </summary>
        public static string ProxyHost { get; set; }

        public static int ProxyPort { get; set; }

        public static string ProxyUsername { get; set; }

        public static string ProxyPassword { get; set; }

        #endregion

        #region Private Variabls
        /// <summary>
        /// Grows for the life of the instance; AppendLog only appends and GetLog returns the whole
        /// text.
        /// </summary>
        private StringBuilder sbLog = new StringBuilder();
        private bool mDetails = false;
        /// <summary>
        /// Number of newly merged items after which the paging loop shows the dialog, but only for
        /// searches starting at the 2000-01-01 base date.
        /// </summary>
        private int MAX_ANZAHL_UMS = 500;
        /// <summary>
        /// Oldest timestamp of any row in the last search page, including rows that were dropped.
        /// </summary>
        private string mSeiteAeltesterZeitstempel = null;
        #endregion

        #region Package Properties

        /// <summary>
        /// Ignores
        /// </summary>
        public List<string> IgnoreTypes = new List<string>();

        /// <summary>
        /// Matched exactly against the lowercased L_STATUS, as IgnoreTypes is against L_TYPE.
        /// Entries added by callers must therefore be lowercase and trimmed.
        /// </summary>
        public List<string> IgnoreStatus = new List<string>();
        /// <summary>
        /// Detailierte Ergebnisse abholen 
        /// </summary>
        public bool Details
        {
            // When true, every item of every search page costs one extra GetTransactionDetails
            // call.
            get
            {
                return mDetails;
            }
            set
            {
                mDetails = value;
            }
        }
        #endregion

        #region Public Methods


        /// <summary>
        /// Abfrage des Salor 
        /// </summary>
        /// <returns></returns>
        public PaypalResult HoleSaldo()
        {
            NVPAPICaller apiCaller;
            apiCaller = new NVPAPICaller();
            NVP.Credentials c = new NVP.Credentials();
            // Credentials must be set before calling; SetCredentials dereferences it.
            c = SetCredentials(this.Credentials);
            apiCaller.Credentials = c;

            NVPCodec encoder = new NVPCodec();
            // GetBalance uses API version 60.0; the searches below use 84.0.
            encoder["VERSION"] = "60.0";
            encoder["METHOD"] = "GetBalance";

            String pStrrequestforNvp = encoder.Encode();
            String pStresponsenvp = apiCaller.Call(pStrrequestforNvp);

            NVPCodec decoder = new NVPCodec();
            decoder.Decode(pStresponsenvp);

            // The ACK is parsed without regard to case; a missing ACK or one that is not a member
            // of Response makes Enum.Parse throw.
            Response result = (Response)Enum.Parse(typeof(Response), decoder["ACK"], true);

            PaypalResult paypalResult = new PaypalResult
            {
                Response = result
            };
            // Only Success yields a balance. SuccessWithWarning and Failure both take the else
            // branch and return just the first error fields. Only index 0 of the amount and
            // currency is read.
            if (result == Response.Success)
            {
                paypalResult.Items.Add(new PaypalResultItem
                {
                    Betrag = Convert.FixBetrag(decoder["L_AMT0"]) ?? "",
                    BuchungsDatum = Convert.PaypalDateToHbciDate(decoder["TIMESTAMP"]) ?? "",
                    BuchungsZeit = Convert.PaypalDateToHbciTime(decoder["TIMESTAMP"]) ?? "",
                    Waehrung = decoder["L_CURRENCYCODE0"] ?? "",
                    ErrorCode = decoder["L_ERRORCODE0"] ?? "",
                    ErrorShortMessage = decoder["L_SHORTMESSAGE0"] ?? "",
                    ErrorLongMessage = decoder["L_LONGMESSAGE0"] ?? "",

                });
                return paypalResult;
            }
            else
            {
                paypalResult.Items.Add(new PaypalResultItem
                {
                    ErrorCode = decoder["L_ERRORCODE0"] ?? "",
                    ErrorShortMessage = decoder["L_SHORTMESSAGE0"] ?? "",
                    ErrorLongMessage = decoder["L_LONGMESSAGE0"] ?? "",
                });
                return paypalResult;
            }

        }



        /// <summary>
        /// Abfrage der Umsätze von TO
        /// </summary>
        /// <param name="von"></param>
        /// <returns></returns>
        public PaypalResult HoleUmsaetze(string von)
        {
            DateTime dtBis = DateTime.Now;
            // Today as "yyyyMMdd"; the two-argument overload adds one day, so today's transactions
            // fall inside the range.
            string sTis = Convert.DateToHbci(dtBis);
            return HoleUmsaetze(von, sTis);
        }
        /// <summary>
        /// Abfrage der Umsätze von TO
        /// </summary>
        /// <param name="sFrom"></param>
        /// <returns></returns>
        public PaypalResult HoleUmsaetzeByTimestamp(string sFrom)
        {
            AppendLog(string.Format("HoleUmsaetzeByTimestamp sFrom:{0}", sFrom));
            // An empty end bound means the first search is sent without ENDDATE.
            return DoHoleUmsaetzeByTimestamp(sFrom, "");
        }

        /// <summary>
        /// Abfrage der Umsätze von TO
        /// </summary>
        /// <param name="sFrom"></param>
        /// <param name="sTo"></param>
        /// <returns></returns>
        public PaypalResult HoleUmsaetzeByTimestamp(string sFrom, string sTo)
        {
            AppendLog(string.Format("HoleUmsaetzeByTimestamp sFrom:{0}, sTo:{1}", sFrom, sTo));
            return DoHoleUmsaetzeByTimestamp(sFrom, sTo);
        }

        /// <summary>
        /// Abfragen der Umsätze mit Zeitstempel anstatt Datum 
        /// </summary>
        private PaypalResult DoHoleUmsaetzeByTimestamp(string sFrom, string sTo)
        {
            //wiederhole, solange der code SuccessWithWarning bleibt.
            Response result = Response.SuccessWithWarning;

            DateTime dtBaseDate = new DateTime(2000, 1, 1); ;
            // Formats with unpadded hours, minutes and seconds, giving for instance
            // "2000-01-01T0:0:0". HoleUmsaetze produces exactly this string when its start date is
            // empty.
            string sBaseDate = dtBaseDate.ToString("yyyy-MM-ddTH:m:s");

            // The too-many dialog is armed only when the start equals the base date string. That
            // happens when HoleUmsaetze gets an empty start, or when a caller passes that same
            // string.
            bool bWarning_100_überschritten = (sFrom == sBaseDate);
            int iWarning_eingeblendet = 0;
            // Item count at the last dialog; iDiff below measures growth since then.
            int iBisher = 0;
            int iDiff = 0;
            PaypalResult paypalResult = new PaypalResult();
            // Reset so that a leftover value from an earlier query cannot move this query's bound.
            mSeiteAeltesterZeitstempel = null;
            string sVorherigesTo = null;
            // Paging loop: as long as the search answers SuccessWithWarning, the next request is
            // sent with the end bound moved back to the oldest timestamp held so far, or, when that
            // does not move it, to the oldest one seen in the last page. It ends on Success, on
            // Failure, on cancel or when the bound stops moving.
            while (result == Response.SuccessWithWarning)
            {
                if (paypalResult.Items.Count > 0)
                {
                    // The end bound becomes the smallest timestamp string among the merged items;
                    // for same-format ISO timestamps this is the oldest.
                    sTo = paypalResult.Items.Min(t => t.PaypalTimestamp);
                    sTo.TrimEnd('Z');
                }
                // If the bound did not move, the last page's oldest row is used instead, when
                // nothing is merged yet or that row is older than the bound. Rows dropped by the
                // filters still count here. For example, bound "2016-11-04T23:00:00Z" with every
                // row of the page ignored and the oldest at "2016-11-04T20:00:00Z" gives a new
                // bound of "2016-11-04T20:00:00Z".
                if (mSeiteAeltesterZeitstempel != null && sTo == sVorherigesTo && (paypalResult.Items.Count == 0 || string.CompareOrdinal(mSeiteAeltesterZeitstempel, sTo) < 0))
                    sTo = mSeiteAeltesterZeitstempel;
                // Stops when the bound would repeat the previous request, so the same page is
                // never fetched twice in a row. The result then stays SuccessWithWarning.
                if (sVorherigesTo != null && sTo == sVorherigesTo) break;
                sVorherigesTo = sTo;
                PaypalResult r = SearchTransactions(sFrom, sTo);
                foreach (PaypalResultItem item in r.Items)
                {
                    // Items already merged from an earlier page are skipped by transaction ID. The
                    // check scans the whole list for each new item.
                    if (paypalResult.Items.Exists(t => t.BuchungsId == item.BuchungsId)) continue; //bereits vorhanden
                    paypalResult.Items.Add(item);
                }
                //Progress
                ProgressEventArgs e = new ProgressEventArgs
                {
                    Records = paypalResult.Items.Count
                };
                // Records is the total merged so far; a handler can set Cancel to stop after this
                // page.
                if (OnProgress != null) OnProgress(this, e);
                // Assigned before the cancel check, so a cancelled run reports the last page's
                // response.
                result = r.Response;

                if (e.Cancel) break;

                iDiff = paypalResult.Items.Count - iBisher;
                // Fires only when more than 500 items arrived since the last dialog. With the base
                // start and 600 new items, the dialog appears.
                if (bWarning_100_überschritten && iDiff > MAX_ANZAHL_UMS)
                {
                    int anzahlAberufene = paypalResult.Items.Count;
                    PaypalResultItem o = paypalResult.Items[anzahlAberufene - 1];
                    DateTime dtTest = DateTime.Now;
                    // Turns the last merged item's "yyyyMMdd" date into "dd.MM.yyyy", e.g.
                    // "20161104" gives "04.11.2016". A BuchungsDatum shorter than eight characters
                    // throws here, outside the try.
                    string sdtTest = o.BuchungsDatum.Substring(6, 2) + "." + o.BuchungsDatum.Substring(4, 2) + "." + o.BuchungsDatum.Substring(0, 4);
                    DateTime.TryParse(sdtTest, out dtTest);
                    try
                    {
                        int iOption = ZeigeMaxUms(anzahlAberufene, sdtTest);
                        // Option 0, which is also the form's default, sets Success and so ends
                        // paging with the items gathered. Any other option resets the counter, so
                        // paging goes on and the dialog returns after another 500 new items.
                        if (iOption == 0)//alle
                        {
                            result = Response.Success;
                            bWarning_100_überschritten = false;
                        }
                        else  //anders Zeitraum setzen 
                        {
                            iBisher = paypalResult.Items.Count;
                            iWarning_eingeblendet = 1;
                        }
                    }
                    catch (Exception)
                    {
                        // If the dialog throws, for example when no WPF window can be shown on
                        // this thread, prompting is turned off and paging continues.
                        bWarning_100_überschritten = false;
                    }
                }
            }
            paypalResult.Response = result;
            // Sorted ascending by Date. Items without a timestamp carry DateTime.MinValue and come
            // first; OrderBy keeps equal dates in their merged order.
            paypalResult.Items = paypalResult.Items.OrderBy(t => t.Date).ToList();
            return paypalResult;
        }

        /// <summary>
        /// Dialog bei zu vielen Umsätzen (eigene Methode: die Abfrage selbst braucht so kein WPF)
        /// </summary>
        private int ZeigeMaxUms(int iAnzahl, string sDatum)
        {
            frmMaxUmsWPF frm = new frmMaxUmsWPF(iAnzahl, sDatum);
            // Blocks until the window is closed; WPF windows need an STA thread.
            frm.ShowDialog();
            return frm.Option;
        }

        /// <summary>
        /// Abfrage der Umsätze von TO
        /// </summary>
        /// <param name="von"></param>
        /// <param name="bis">Enddatum dieses Datums (kommt wohl zusätzlich an ... aber auch egal)</param>
        /// <returns></returns>
        public PaypalResult HoleUmsaetze(string von, string bis)
        {
            // An empty start becomes the 2000-01-01 base date, which arms the too-many dialog in
            // the loop.
            DateTime dtFrom = string.IsNullOrEmpty(von) ? new DateTime(2000, 1, 1) : Convert.HbciToDate(von);
            DateTime dtTo = DateTime.MaxValue;
            if (string.IsNullOrEmpty(bis))
                dtTo = DateTime.Now;
            else
            {
                dtTo = Convert.HbciToDate(bis);
                // The end date is moved to midnight of the next day so that the whole end day is
                // included. For example, "20161104" gives "2016-11-05T0:0:0".
                dtTo = dtTo.AddDays(1);
            }
            string sFrom = dtFrom.ToString("yyyy-MM-ddTH:m:s");
            string sTo = dtTo.ToString("yyyy-MM-ddTH:m:s");
            return DoHoleUmsaetzeByTimestamp(sFrom, sTo);
        }

        #endregion

        #region Private Methods


        /// <summary>
        /// Holt eine Prealabiste von Umsätzen 
        /// Details werden ermittlt, falls notwendig 
        /// </summary>
        /// <param name="sFrom"></param>
        /// <param name="sTo"></param>
        /// <returns></returns>
        private PaypalResult SearchTransactions(string sFrom, string sTo)
        {
            NVPAPICaller apiCaller;
            apiCaller = new NVPAPICaller();
            NVP.Credentials c = new NVP.Credentials();
            c = SetCredentials(this.Credentials);
            apiCaller.Credentials = c;

            NVPCodec encoder = new NVPCodec();
            encoder["VERSION"] = "84.0";
            encoder["METHOD"] = "TransactionSearch";
            encoder["TRXTYPE"] = "Q";
            // STARTDATE is always sent; ENDDATE only when a bound exists.
            encoder["STARTDATE"] = sFrom;
            if (!string.IsNullOrEmpty(sTo))
            {
                encoder["ENDDATE"] = sTo;
            }

            AppendLog(string.Format("SearchTransactions STARTDATE:{0}, ENDDATE:{1}", sFrom, sTo));

            String strrequestForNVP = encoder.Encode();

            String strresponseNVP = apiCaller.Call(strrequestForNVP);

            NVPCodec decoder = new NVPCodec();
            decoder.Decode(strresponseNVP);

            // This call also replaces mSeiteAeltesterZeitstempel with this page's oldest
            // timestamp, which the paging loop reads next.
            PaypalResult r = GetPaypalResult(decoder);

            if (mDetails)
            {
                // Progress here counts details fetched within this page, from 1 upward, unlike the
                // merged total raised by the paging loop.
                int i = 1;
                foreach (PaypalResultItem item in r.Items)
                {
                    //Progress
                    ProgressEventArgs e = new ProgressEventArgs
                    {
                        Records = i++
                    };
                    if (OnProgress != null) OnProgress(this, e);
                    GetTransactionDetails(item);  //Details  
                }
            }
            Console.WriteLine("Details Decoder.RecordCount:" + decoder.RecordCount.ToString());
            return r;
        }

        /// <summary>
        /// Abholung der Details zu Umsätzen --> muss pro Einzelne Ums zugegriffen werden ...
        /// </summary>
        /// <param name="ppri"></param>
        private void GetTransactionDetails(PaypalResultItem ppri)
        {
            NVPAPICaller apiCaller;
            apiCaller = new NVPAPICaller();
            NVP.Credentials c = new NVP.Credentials();
            c = SetCredentials(this.Credentials);
            apiCaller.Credentials = c;

            NVPCodec encoder = new NVPCodec();
            encoder["VERSION"] = "84.0";
            encoder["METHOD"] = "GetTransactionDetails";
            // Only SUBJECT and NOTE are taken from the reply, both URL-decoded, into the item's
            // Details.
            encoder["TRANSACTIONID"] = ppri.BuchungsId;

            String strrequestForNVP = encoder.Encode();

            String strresponseNVP = apiCaller.Call(strrequestForNVP);

            NVPCodec decoder = new NVPCodec();
            decoder.Decode(strresponseNVP);

            ppri.Details.Subject = HttpUtility.UrlDecode(decoder.Get("SUBJECT"));
            ppri.Details.Note = HttpUtility.UrlDecode(decoder.Get("NOTE"));

            AppendLog("SUBJECT: " + ppri.Details.Subject + ", NOTE: " + ppri.Details.Note);

            Console.WriteLine("Details Decoder.RecordCount:" + decoder.RecordCount.ToString());
        }


        /// <summary>
        /// Test mit HTML Decoden  -- Parameter Special 
        /// </summary>
        /// <param name="sIn"></param>
        /// <returns></returns>
        private string DecodeHTML(string sIn)
        {
            // Returns its input unchanged.
            string s = sIn;
            return s;
        }

        /// <summary>
        /// Rückgabewert aus azu fordernder Liste (auf attribut L_ mit Nummer, als L_TRANSACTIONID0 etc.) schreiben 
        /// </summary>
        /// <param name="decoder"></param>
        /// <returns></returns>
        private PaypalResult GetPaypalResult(NVPCodec decoder)
        {

            PaypalResult paypalResult = new PaypalResult();

            // Reset per page, so afterwards it holds the oldest timestamp of this page only,
            // including rows filtered out below.
            mSeiteAeltesterZeitstempel = null;
            Response result = (Response)Enum.Parse(typeof(Response), decoder["ACK"], true);
            // Reads the numbered fields L_…0 up to RecordCount-1. A missing field gives null and
            // later becomes "".
            for (int i = 0; i < decoder.RecordCount; i++)
            {
                string L_TRANSACTIONID = decoder["L_TRANSACTIONID" + i.ToString()];
                string L_NAME = decoder["L_NAME" + i.ToString()];
                string L_EMAIL = decoder["L_EMAIL" + i.ToString()];
                string L_TIMESTAMP = decoder["L_TIMESTAMP" + i.ToString()];
                string L_TYPE = decoder["L_TYPE" + i.ToString()];
                string L_STATUS = decoder["L_STATUS" + i.ToString()];
                string L_AMT = decoder["L_AMT" + i.ToString()];
                string L_FEEAMT = decoder["L_FEEAMT" + i.ToString()];
                string L_NETAMT = decoder["L_NETAMT" + i.ToString()];
                string L_CURRENCYCODE = decoder["L_CURRENCYCODE" + i.ToString()];
                string L_ERRORCODE = decoder["L_ERRORCODE" + i.ToString()];
                string L_SHORTMESSAGE = decoder["L_SHORTMESSAGE" + i.ToString()];
                string L_LONGMESSAGE = decoder["L_LONGMESSAGE" + i.ToString()];

                // DateTime.Parse converts a trailing Z timestamp to local time. Date can therefore
                // differ from BuchungsDatum and BuchungsZeit, which keep the UTC clock values;
                // Date only drives the final sort.
                DateTime dt = L_TIMESTAMP != null ? DateTime.Parse(L_TIMESTAMP) : DateTime.MinValue;
                // Ordinal comparison orders same-format ISO timestamps chronologically:
                // "2016-11-04T20:00:00Z" is less than "2016-11-04T23:00:00Z".
                if (L_TIMESTAMP != null && (mSeiteAeltesterZeitstempel == null || string.CompareOrdinal(L_TIMESTAMP, mSeiteAeltesterZeitstempel) < 0))
                    mSeiteAeltesterZeitstempel = L_TIMESTAMP;

                try
                {
                    AppendLog(string.Format("L_TRANSACTIONID:{0}, L_STATUS:{1}, L_TYPE:{2}, L_NAME:{3}, L_EMAIL:{4}, L_TIMESTAMP:{5}, L_AMT:{6}, L_CURRENCYCODE:{7}", L_TRANSACTIONID, L_STATUS, L_TYPE, L_NAME, L_EMAIL, L_TIMESTAMP, L_AMT, L_CURRENCYCODE));
                }
                catch (Exception)
                {
                    //ignore -- falls die Felder noch nicht maximal voll-ausgefüllt sind 
                }


                //wichtge felder aussortieren 
                if (L_TYPE != null)
                {
                    // Rows are dropped if their type or status is on an ignore list, or if their
                    // status is missing or "canceled" in any case. Only the rows left become
                    // items.
                    if (IgnoreTypes.Contains(L_TYPE.ToLower()))
                        continue;
                    if (L_STATUS != null && IgnoreStatus.Contains(L_STATUS.ToLower()))
                        continue;
                    //nur wichtge felder anzeigen  
                    if (L_STATUS != null && L_STATUS.ToLower() != "canceled")
                    {
                        //an item hinzufügen  
                        PaypalResultItem item = new PaypalResultItem
                        {
                            PaypalTimestamp = L_TIMESTAMP ?? "",
                            BuchungsId = L_TRANSACTIONID ?? "",
                            Name = L_NAME ?? "",
                            Email = L_EMAIL ?? "",
                            Typ = L_TYPE ?? "",
                            Status = L_STATUS ?? "",
                            Betrag = Convert.FixBetrag(L_AMT) ?? "",
                            Gebuehr = Convert.FixBetrag(L_FEEAMT) ?? "",
                            NettoBetrag = Convert.FixBetrag(L_NETAMT) ?? "",
                            Waehrung = L_CURRENCYCODE ?? "",
                            Date = dt,
                            BuchungsDatum = Convert.PaypalDateToHbciDate(L_TIMESTAMP) ?? "",
                            BuchungsZeit = Convert.PaypalDateToHbciTime(L_TIMESTAMP) ?? "",
                            ErrorCode = L_ERRORCODE ?? "",
                            ErrorLongMessage = L_LONGMESSAGE ?? "",
                            ErrorShortMessage = L_SHORTMESSAGE ?? "",

                        };
                        paypalResult.Items.Add(item);
                    }
                }
                else
                {
                    // Rows without a type become items only when the whole response is a Failure,
                    // and then they carry just the error fields.
                    if (result == Response.Failure)
                    {
                        try
                        {
                            AppendLog(string.Format("L_ERRORCODE:{0}, L_SHORTMESSAGE:{1}, L_LONGMESSAGE:{2}", L_ERRORCODE, L_SHORTMESSAGE, L_LONGMESSAGE));
                        }
                        catch (Exception)
                        {
                            //ignore -- falls die Felder noch nicht maximal voll-ausgefüllt sind 
                        }

                        PaypalResultItem item = new PaypalResultItem
                        {
                            ErrorCode = L_ERRORCODE ?? "",
                            ErrorLongMessage = L_LONGMESSAGE ?? "",
                            ErrorShortMessage = L_SHORTMESSAGE ?? "",
                        };
                        paypalResult.Items.Add(item);
                    }
                }
            }

            AppendLog(string.Format("ACK:{0}", decoder["ACK"]));
            // The first error entry, including its severity, is logged separately for failed
            // responses.
            if (result == Response.Failure)
            {
                try
                {
                    AppendLog(string.Format("L_ERRORCODE0:{0}, L_SHORTMESSAGE0:{1}, L_LONGMESSAGE0:{2}, L_SEVERITYCODE0:{3}", decoder["L_ERRORCODE0"], decoder["L_SHORTMESSAGE0"], decoder["L_LONGMESSAGE0"], decoder["L_SEVERITYCODE0"]));
                }
                catch (Exception)
                {
                    //ignore -- falls die Felder noch nicht maximal voll-ausgefüllt sind 
                }
            }
            paypalResult.Response = result;
            return paypalResult;
        }


        /// <summary>
        /// Credentials 
        /// </summary>
        /// <param name="credentials"></param>
        /// <returns></returns>
        private NVP.Credentials SetCredentials(Credentials credentials)
        {
            // Null credentials throw here. ApiKey becomes the signature, and the environment is
            // always "live".
            return new NVP.Credentials
            {
                Username = credentials.ApiUsername,
                Password = credentials.ApiPassword,
                Signature = credentials.ApiKey,
                Environment = ENVIRONMENT,
            };
        }

        #endregion

        #region Public Methods


        /// <summary>
        /// Gibt die Logdatei zurück, in welcher Fehler und Details zu den Zugriffen im Package-Ordner gespeichert sind
        /// </summary>
        /// <returns></returns>
        public string GetLog()
        {
            // Returns everything logged since this instance was created.
            return sbLog.ToString();
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Logging failures are swallowed so that they never interrupt a query.
        /// </summary>
        private void AppendLog(string log)
        {
            try
            {
                sbLog.AppendLine(log);
            }
            catch (Exception)
            {
                //ignore
            }
        }
        #endregion

    }
}
