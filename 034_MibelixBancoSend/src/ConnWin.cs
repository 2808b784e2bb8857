/*
 * Shows the progress of a send run in a WPF window, and worker code can call it from any thread
 * because every UI change goes through the window's dispatcher. Most public methods queue their
 * work with BeginInvoke and return at once. The window-creating, dialog-showing and waiting
 * methods use Invoke instead, so they block the caller until the UI thread has finished. On load
 * the window either starts ContinueSend at once or, when built with a callback, first waits one
 * 100 ms timer tick; ContinueSend then runs the callback or the routine chosen by SendModus.
 */
using Mibelix.Banco.Serialize;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BralaLia = Mibelix.Banco.Option;

namespace Mibelix.Banco.Send
{
    /// <summary>
    /// Interaktionslogik für frmConnection.xaml
    /// </summary>
    public partial class ConnWin : System.Windows.Window
    {
        /// <summary>
        /// Selects the routine ContinueSend starts when no Callback is set, and makes Finished
        /// close the window by itself in HbciAdmin mode, so it has to be set before the window
        /// loads.
        /// </summary>
        internal Global.eSendModus SendModus;
        /// <summary>
        /// When true, and none of the log options claims the hint row, Window_Loaded shows the
        /// chkShowAbruf checkbox.
        /// </summary>
        public bool NurAbruf;
        private System.Windows.Forms.Timer timer = null; // Systemtimer, um den Nachrichtenfluss kurz zu unterbrechen.

        public delegate void SendeFensterCallback();
        /// <summary>
        /// When set, this delegate is run by ContinueSend instead of the SendModus routines.
        /// </summary>
        public SendeFensterCallback Callback;

        /// <summary>
        /// -1 means no position has been saved yet; DoShow restores the position only when the
        /// value is zero or more.
        /// </summary>
        private double oldLeft = -1; // Damit das Fenster wieder an der alten Stelle angezeigt wird.

        /// <summary>
        /// Only the fallback cancel path reads this flag: the first click sets it and a second
        /// click closes the window. Window_Loaded resets it.
        /// </summary>
        private bool mCancelClicked = false;

        /// <summary>
        /// Character offset in txtOut where the most recently appended line begins; AppendText
        /// writes it and SetTextLastRow cuts the text back to it.
        /// </summary>
        private int LastRowStartPos = 0;

        private bool ToStart = false; // Wenn true, so wird der HBCI-Auftrag jetzt gestartet.

        public frmTAN TANFenster = null;

        public ConnWin()
        {
            // InitializeComponent has to run first because it creates imgBack, which the following
            // lines fill.
            InitializeComponent();

            System.Windows.Media.Imaging.BitmapImage bii = new System.Windows.Media.Imaging.BitmapImage();
            bii.BeginInit();
            // The image path comes from a setting; an empty or malformed value makes the Uri
            // constructor throw, and the window is not built.
            bii.UriSource = new Uri(BralaLia.BralaLia.GetSetting(BralaLia.BralaLia.mibelixSettings.cstrMibelixSendBild));
            bii.EndInit();
            imgBack.Source = bii;
            imgBack.Stretch = Stretch.Fill;
        }

        public ConnWin(SendeFensterCallback callback)
        {
            Callback = callback;
            // Setting ToStart makes Window_Loaded postpone the callback by one timer tick instead
            // of calling it during loading.
            ToStart = true;
            InitializeComponent();

            System.Windows.Media.Imaging.BitmapImage bii = new System.Windows.Media.Imaging.BitmapImage();
            bii.BeginInit();
            bii.UriSource = new Uri(BralaLia.BralaLia.GetSetting(BralaLia.BralaLia.mibelixSettings.cstrMibelixSendBild));
            bii.EndInit();
            imgBack.Source = bii;
            imgBack.Stretch = Stretch.Fill;
        }



        public void AppendText(string Text)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                // The offset is taken before appending, so it points at the start of the line
                // written here, and SetTextLastRow replaces exactly that line.
                LastRowStartPos = txtOut.Text.Length;
                txtOut.AppendText(Text + "\n");
                txtOut.ScrollToEnd();
            }));
        }

        public void Refresh()
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                // Invoking an empty delegate synchronously at Render priority returns only after
                // the pending higher-priority work has run, which brings queued text changes onto
                // the screen.
                txtOut.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, EmptyDelegate);
            }));
        }

        public void SetTextLastRow(string Text)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                // Text is cut back only when the last line starts past offset 10; when the last
                // line starts earlier the new text is simply appended. Example: after a single
                // AppendText, LastRowStartPos is 0, so nothing is removed.
                if (LastRowStartPos > 10)
                {
                    txtOut.Text = txtOut.Text.Substring(0, LastRowStartPos); // Nicht LastRowStartPos ohne -1, da sonst evtl die Zeilenschaltung fehlt.
                }
                txtOut.AppendText(Text + "\n");
                txtOut.ScrollToEnd();
            }));

            // The edit above was queued at Normal priority, which ranks above Render, so it has
            // run by the time this blocking call returns. LastRowStartPos is not moved, so
            // repeated calls keep replacing the same line.
            txtOut.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, EmptyDelegate);
        }

        public void SetAktionText(string Text)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                tbAktion.Text = Text;
            }));
        }
        public void SetProgress(int progressAktuell, int progressGesamt)
        {

            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                // progress shows the current step and prgGesamt the overall run; both values are
                // set in the same queued action.
                progress.Value = progressAktuell;
                prgGesamt.Value = progressGesamt;
            }));

        }
        public void SetStatusText(string Text)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                tbStatus.Text = Text;
            }));

        }

        public void DoClose()
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                Close();
            }));
        }

        /// <summary>
        /// Shows the exception text and marks the exception handled, so the dispatcher keeps
        /// running instead of ending the application.
        /// </summary>
        private void OnDispatcherUnhandledException(object sender,
        System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            string message = "Ein Fehler ist aufgetreten:\n" + e.Exception.ToString();
            MessageBox.Show(message, "Send.frmConnection", MessageBoxButton.OK,
            MessageBoxImage.Error);

            e.Handled = true;
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            Log.Add("Abbrechen wurde geklickt");
            // The global abort flag is set first, on every click, before one of the three cancel
            // paths is chosen.
            Global.AbortSend = true;
            if (clsFreischalt.CommConnect) Global.Comm.CancelSend();
            else if (clsFirstInit.IsInit) Mibelix.Banco.Hbci.PublicEvents.CancelDialog(); // german.hbci muss sich selbst drum kümmern, ihre Wartemodi zu beenden
            else
            {
                if (mCancelClicked) // Dann ist es der zweite Klick
                {
                    Mibelix.Banco.Hbci.PublicEvents.CancelDialog(); // damit der TanDialog endet
                    Close();
                }
                else
                {
                    AppendText("Sende-Vorgang wird abgebrochen - bitte warten");
                    // On the first click the window stays open; the dialog is asked to cancel and
                    // the user is told to wait.
                    Mibelix.Banco.Hbci.PublicEvents.CancelDialog();
                    mCancelClicked = true;
                }
            }
        }

        private void Window_Activated(object sender, EventArgs e)
        {
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The background colour comes from the shared colour table entry for sending.
            this.Background = BralaLia.BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.eColSend);
            mCancelClicked = false;

            // Because this is an else-if chain, at most one hint checkbox is shown, in the order
            // log file, chip card log, parser log, then NurAbruf; the row height of 30 makes room
            // for it.
            if (!string.IsNullOrEmpty(BralaLia.BralaLia.Setting.PathLogfile))
            {
                rowHinweis.Height = new System.Windows.GridLength(30);
                chkLogfile.IsChecked = true;
                chkLogfile.Visibility = Visibility.Visible;
                // The configured log file path is appended on a new line below the existing hint
                // text.
                tbLogfile.Text += System.Environment.NewLine + BralaLia.BralaLia.Setting.PathLogfile;
            }
            else if (BralaLia.BralaLia.SettAllUser.Setting.ChipcardLog)
            {
                rowHinweis.Height = new System.Windows.GridLength(30);
                chkChipLog.IsChecked = true;
                chkChipLog.Visibility = Visibility.Visible;
            }
            else if (BralaLia.BralaLia.Flag.ParserLog)
            {
                rowHinweis.Height = new System.Windows.GridLength(30);
                chkParserLog.IsChecked = true;
                chkParserLog.Visibility = Visibility.Visible;
            }
            else if (NurAbruf)
            {
                rowHinweis.Height = new System.Windows.GridLength(30);
                chkShowAbruf.IsChecked = true;
                chkShowAbruf.Visibility = Visibility.Visible;
            }

            if (ToStart)
            {
                // timer-Objekt instanzieren
                timer = new System.Windows.Forms.Timer();
                // dem Objekt sagen, was es bei jedem Tick tun soll
                timer.Tick += new EventHandler(Timer_Tick);
                // und noch sagen, wie oft der Tick kommen soll
                timer.Interval = 100;//wartet 100 Millisekunden Zeit
                // ... und los gehts
                timer.Start();
            }
            else
            {
                ContinueSend();
            }

        }
        /// <summary>
        /// The tick handler stops and drops the timer, so ContinueSend runs exactly once per load.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            // den Timer anhalten ...
            timer.Stop();
            // ... und die Instant freigeben
            timer = null;

            ContinueSend();
        }


        public void AddSendeMeldungenToLog()
        {
            // Queued behind earlier appends, so the log receives the output text as it stands
            // after them.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                Log.Add(System.Environment.NewLine + "_________________Sendemeldungen___________________" + System.Environment.NewLine + System.Environment.NewLine);
                Log.Add(txtOut.Text);
            }));
        }

        public void Finished()
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                // AppendText queues a further action from inside this one, so
                // "Connection.Finished" appears only after this block has finished.
                AppendText("Connection.Finished");
                progress.Value = 100;
                Global.SetProgress(100);
                cmdCancel.Content = "Ok";
                Activate();

                // In HbciAdmin mode the window closes by itself; in every other mode it stays open
                // and the cancel button now reads "Ok".
                if (SendModus == Global.eSendModus.HbciAdmin) Close();
            }));
        }

        private void ContinueSend()
        {
            // The callback takes precedence. If no callback is set and SendModus matches none of
            // the branches, nothing is started, but the finish line is still logged.
            if (Callback != null)
            {
                Callback();
            }
            else if (SendModus == Global.eSendModus.Freischalt)
            {
                clsFreischalt.ContinueSendFreischalt();
            }
            else if (SendModus == Global.eSendModus.FirstInit)
            {
                clsFirstInit.ContinueFirstInit();
            }
            else if (SendModus == Global.eSendModus.HbciAdmin)
            {
                MibelixHbciAdmin.DoHbciAdmin();
            }
            Log.Add("ContinueSend Finished");
        }

        private void chkChipLog_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking turns chip card logging off in the all-user setting.
            BralaLia.BralaLia.SettAllUser.Setting.ChipcardLog = false;
        }

        public void DoHide()
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                // A negative Left is stored as 0. Example: Left −50 gives oldLeft 0.
                if (this.Left >= 0) oldLeft = this.Left;
                else oldLeft = 0;
                // The window is moved far off-screen rather than hidden, so it stays alive and can
                // still receive dispatcher work.
                this.Left = -10000;
            }));

        }

        public void DoShow()
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                this.Activate();
                // When no position was saved (−1), the window is activated but stays where it is.
                if (oldLeft >= 0) this.Left = oldLeft;
            }));

        }

        private void chkLogfile_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking clears the log file path, which switches file logging off.
            BralaLia.BralaLia.Setting.PathLogfile = "";
        }

        private void chkShowAbruf_Unchecked(object sender, RoutedEventArgs e)
        {
            BralaLia.BralaLia.Flag.OnlShowConnWin = false;
        }

        private void ChkParserLog_Unchecked(object sender, RoutedEventArgs e)
        {
            BralaLia.BralaLia.Flag.ParserLog = false;
        }



        public frmTAN CreateTanWindow()
        {
            frmTAN frm = null;
            // The blocking Invoke builds the window on the UI thread, so it belongs to this
            // window's dispatcher.
            this.Dispatcher.Invoke(new Action(() =>
            {
                frm = new frmTAN();
            }));
            // Only if the dispatcher produced nothing is the window built here on the calling
            // thread.
            if (frm == null)
            {
                Log.Add("CreateTANWindow: null");
                frm = new frmTAN();
            }
            return frm;
        }
        public frmVop CreateVopWindow(Parser.MibelixPaymentStatus paymentStatus, bool vopOptOut)
        {
            frmVop frm = null;
            this.Dispatcher.Invoke(new Action(() =>
            {
                frm = new frmVop(paymentStatus, vopOptOut);
            }));
            if (frm == null)
            {
                Log.Add("CreateVopWindow: null");
                frm = new frmVop(paymentStatus, vopOptOut);
            }
            return frm;
        }

        public void ShowTanWindow(frmTAN frm)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // ShowDialog runs inside Invoke, so the calling thread is blocked until the TAN
                // dialog is closed.
                frm.ShowDialog();
            }));
        }
        public void ShowVopWindow(frmVop frm)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // ShowVop decides whether the dialog is displayed at all; if it returns false, the
                // form is closed without being shown.
                if (frm.ShowVop())
                {
                    frm.ShowDialog();
                }
                else
                {
                    frm.Close();
                }
            }));
        }

        /// <summary>
        /// A no-op used only to flush the dispatcher queue at a given priority.
        /// </summary>
        private static Action EmptyDelegate = delegate () { };

        /// <summary>
        /// Returns false if the user cancels the progress window and true if the wait runs out. The
        /// whole loop runs on the UI thread, which DoEvents keeps responsive.
        /// </summary>
        public bool WaitAndShowProgress(int wartezeit)
        {
            bool result = true;

            this.Dispatcher.Invoke(new Action(() =>
            {
                DateTime endDate = DateTime.Now.AddSeconds(wartezeit); // Endzeitpunkt
                BralaLia.MibelixProgress frm = new BralaLia.MibelixProgress();
                frm.Show("Empfängerprüfung", "Ergebnis noch nicht abrufbar - warte " + wartezeit.ToString() + " Sekunden", false);
                while (endDate > DateTime.Now && !frm.Canceled)
                {
                    double restZeit = (endDate - DateTime.Now).Seconds;
                    // Example: with wartezeit 10 and restZeit 4, progress is 100 × (6 / 10) = 60.
                    frm.Progress = 100 * ((wartezeit - restZeit) / (float)wartezeit);
                    // The countdown text changes only when restZeit is strictly between 0 and
                    // wartezeit, so at full wait time the initial text stays.
                    if (restZeit > 0 && restZeit < wartezeit) // Wer weiss...
                    {
                        frm.Text = "Ergebnis noch nicht abrufbar - warte noch " + restZeit.ToString() + " Sekunden";
                    }
                    // Each 20 ms pause is followed by a dispatcher pump, so the window repaints
                    // and clicks on its cancel control are processed.
                    System.Threading.Thread.Sleep(20);
                    DoEvents();
                }
                if (frm.Canceled) 
                { 
                    result = false;
                }
                frm.Close();
                frm = null;
            }));

            return result;
        }

        // die zustände in der message-queue des mainthread abarbeiten, da ansonsten die gui nicht (!) reagiert...
        private void DoEvents()
        {
            try
            {
                // Application.Current is null outside a running WPF application; in that case, and
                // on any exception, the pump is skipped silently.
                if (Application.Current != null)
                {
                    // Background priority ranks below input and render, so this call returns only
                    // after those queued operations have run.
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                        new System.Threading.ThreadStart(delegate { }));
                }
            }
            catch
            {
            }
        }

    }
}
