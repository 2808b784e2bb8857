/*
 * Tests whether the server entered in tbUrl is reachable and shows the outcome as a check or exit
 * icon plus a text in tbResult. Setting URL starts a 100 ms timer. On its first tick, off the UI
 * thread, the timer stops and queues CheckURL on the dispatcher at background priority. CheckURL
 * chooses one of three checks: an HBCI check handed to the OnCheckHbciServer event, an EBICS check
 * that needs a non-empty HTTP response body, or otherwise a ping of the URL's host. Blz, PinTan
 * and the two Is...Server flags are read when the check runs, not when URL is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;using System.Windows.Media.Imaging;

using System.Net.NetworkInformation;
using System.Timers;



namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Interaction logic for MibelixConnTest.xaml
    /// </summary>
    public partial class MibelixConnTest : UserControl
    {
        /// <summary>
        /// Holds the pending timer; each URL assignment replaces it with a new one.
        /// </summary>
        private Timer mTimer = null;

        public MibelixConnTest()
        {
            InitializeComponent();
        }

        //  Im Timer-Event wird CheckURL im Dispatcher-Thread aufgerufen
        public string URL
        {
            get
            {
                return this.tbUrl.Text;
            }
            set
            {
                this.tbUrl.Text = value;
                try
                {
                    this.mTimer = new Timer();
                    this.mTimer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
                    // Delays the check by 100 ms, so properties assigned right after URL are
                    // already in place when it runs.
                    this.mTimer.Interval = 100;
                    this.mTimer.Start();
                }
                catch (Exception)
                {
                    imgStatus.Source = Global.Images.ToolbarByName("exit").Image;
                }
            }
        }
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Stopping on the first tick makes the check run once per URL assignment. The UI
            // elements may only be touched on the dispatcher thread, hence BeginInvoke.
            this.mTimer.Stop();
            this.mTimer = null;
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                                    new Action(() => CheckURL()));
        }
        private void CheckURL()
        {
            try
            {
                // If both flags are set, the HBCI check wins. The ping branch runs only when
                // neither flag is set.
                if (this.IsHbciServer == true) this.DoCheckHbciServer();
                else if (this.IsEbicsServer == true) this.DoCheckEbicsServer();
                else
                {
                    string s =this.tbUrl.Text;
                    if (!s.StartsWith("http")) s = "http://" + s;
                    Uri tempUri = new Uri(s);
                    this.tbResult.Text = tempUri.Host;
                    Ping pingSender = new Ping();
                    // Sends one echo request and waits up to 2000 ms for a reply. A non-success
                    // status such as TimedOut is shown by its name.
                    PingReply reply = pingSender.Send(tempUri.Host, 2000);
                    if (reply.Status == IPStatus.Success)
                    {
                        imgStatus.Source = Global.Images.ToolbarByName("check").Image;
                        tbResult.Text = "erfolgreich";
                    }
                    else
                    {
                        imgStatus.Source = Global.Images.ToolbarByName("exit").Image;
                        this.tbResult.Text = reply.Status.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                // Unparsable URIs and ping errors such as an unresolvable host end up here, and
                // the exception message is shown.
                imgStatus.Source = Global.Images.ToolbarByName("exit").Image;
                this.tbResult.Text = ex.Message;
            }
        }
        public string Title 
        {
            get { return this.tbHeader.Text; }
            set { this.tbHeader.Text = value; }
        }

        /// <summary>
        /// The handler does the actual HBCI test and returns true on success. On failure, the text
        /// it writes into result is shown in tbResult.
        /// </summary>
        public delegate bool CheckHbciServer(string url, string blz, bool pinTan, string titel, ref string result);
        public event CheckHbciServer OnCheckHbciServer;

        public string Blz {get;set;}
        public bool PinTan { get; set; }
        public bool IsHbciServer { get; set; } = false;
        public bool IsEbicsServer { get; set; } = false;

        private void DoCheckHbciServer()
        {
            // Without a subscribed handler nothing is tested, and the icon and text stay as they
            // were.
            if (OnCheckHbciServer != null)
            {
                string clsDebug = "";
                bool ok = this.OnCheckHbciServer(this.tbUrl.Text, this.Blz, this.PinTan, this.tbHeader.Text, ref clsDebug);
                if (ok)
                {
                    imgStatus.Source = Global.Images.ToolbarByName("check").Image;
                    this.tbResult.Text = "erfolgreich";
                }
                else
                {
                    imgStatus.Source = Global.Images.ToolbarByName("exit").Image;
                    this.tbResult.Text = clsDebug;
                }
            }
        }
        private void DoCheckEbicsServer()
        {
            try
            {
                System.Net.HttpWebRequest req = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(this.tbUrl.Text);
                System.Net.HttpWebResponse res = (System.Net.HttpWebResponse)req.GetResponse();
                System.IO.Stream ReceiveStream = res.GetResponseStream();
                System.IO.StreamReader sr = new System.IO.StreamReader(ReceiveStream);
                string s = sr.ReadToEnd();
                // Any non-empty response body counts as success.
                bool ok = (s.Length > 0);
                if (ok)
                {
                    imgStatus.Source = Global.Images.ToolbarByName("check").Image;
                    this.tbResult.Text = "erfolgreich";
                }
                else
                {
                    imgStatus.Source = Global.Images.ToolbarByName("exit").Image;
                    this.tbResult.Text = "nicht erfolgreich";
                }

            }
            catch(Exception e)
            {
                imgStatus.Source = Global.Images.ToolbarByName("exit").Image;
                this.tbResult.Text = e.Message;
            }
        }

    }
}
