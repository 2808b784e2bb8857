/*
 * Checks whether a bank's server answers an anonymous HBCI dialog and displays the bank parameters
 * that come back. Typing in txtBlz or changing cboVerfahren runs an online bank-info lookup. The
 * lookup completes the code, fills the institute name and picks the PIN/TAN or HBCI URL for the
 * selected procedure. Ping copies these fields into a MibelixZugang, runs MibelixDialogAnonym.Send
 * with its events attached and rates the outcome by the dialog status. Dlg_Finished and btnBpd
 * pass a MibelixBPD to ShowBPDs, which writes it into several text boxes through queued Dispatcher
 * calls.
 */
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Hbci.Einr;
using Mibelix.Banco.Hbci.Einr.de.syrinor.services;
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace HbciPing
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Holds the code text as it stood after the last lookup; being static, it is shared by
        /// every instance of this window. TxtBlz_TextChanged compares against it to skip lookups
        /// while a complete code is being shortened, and TxtBlz_KeyUp empties it on other keys.
        /// </summary>
        private static string mLastBlz = "";

        /// <summary>
        /// Filled in Window_Loaded from the shared settings path; Ping looks up its check and exit
        /// toolbar images by name.
        /// </summary>
        private MibelixImages Images = new Mibelix.Banco.Procs.MibelixImages();
        
        public MainWindow()
        {
            // Subscribed before InitializeComponent so that exceptions raised on this dispatcher
            // are shown in a message box and marked handled, which keeps the window running.
            this.Dispatcher.UnhandledException += new DispatcherUnhandledExceptionEventHandler(OnDispatcherUnhandledException);
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Images.Fill( BralaLia.GetSetting(BralaLia.mibelixSettings.Sets_LocalSharedWithoutBackslash));

            string sDataPath = BralaLia.GetSetting(BralaLia.mibelixSettings.Pfad_Daten);
            if (string.IsNullOrWhiteSpace(sDataPath) || !Directory.Exists(sDataPath))
            {
                sDataPath = AppDomain.CurrentDomain.BaseDirectory;
            }

            txtBlz.Focus();
        }

        /// <summary>
        /// Resets the BPD, info and log boxes at the start of each Ping so output from an earlier
        /// run does not mix with the new one.
        /// </summary>
        private void Clear()
        {
            txtBpd.Clear();
            txtBpdDatei.Clear();
            txtBpdInfos.Clear();
            txtLog.Clear();
            txtInfos.Clear();
        }

        private void btnPing_Click(object sender, RoutedEventArgs e)
        {
            Ping();
        }

        /// <summary> Allgemeiner Fehler Dispatcher </summary>
         private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            string sText = "Ein Fehler ist aufgetreten:\n" + e.Exception.ToString();
            MessageBox.Show(sText, "HbciPing", MessageBoxButton.OK, MessageBoxImage.Error);
            e.Handled = true;
        }

        /// <summary>
        /// Raised by the dialog when it ends; it fetches the library's collected log text and, when
        /// the sender is a MibelixDialogBase, shows its BPD.
        /// </summary>
        private void Dlg_Finished(object dialog)
        {
            AddInfo("Dialog beendet");
            AddLog(Mibelix.Banco.Hbci.Log.GetLog());
            if (dialog is MibelixDialogBase dlg)
            {
                ShowBPDs(dlg.Bpd);
            }
        }

        private void Dlg_SocketFehler(string source, string description)
        {
            txtLog.AppendText("SocketFehler: " + description);
        }

        private void Dlg_ShowInfo(string sInfo)
        {
            AddInfo(sInfo);
        }

        private void AddInfo(string text)
        {
            // BeginInvoke queues the append on the UI thread and returns at once, so this can be
            // called from any thread; the queued lines appear only once the UI thread is free, for
            // example after Ping returns.
            Dispatcher.BeginInvoke(new Action(() => { txtInfos.AppendText(text + Environment.NewLine); }));
        }

        private void AddLog(string text)
        {
            Dispatcher.BeginInvoke(new Action(() => { txtLog.AppendText(text + Environment.NewLine); }));
        }

        /// <summary>
        /// All values except BPDDatei are read and formatted on the calling thread, and only the
        /// appends are queued. BPDDatei is read inside the queued lambda. The summary and TAN
        /// procedures go to txtBpd, then BPDInfos fills txtBpdInfos and GVInfos fills txtGVs.
        /// </summary>
        private void ShowBPDs(MibelixBPD bpd)
        {
            Dispatcher.BeginInvoke(new Action(() => { txtBpdDatei.Text = bpd.BPDDatei; }));

            AddBpd(bpd.BankName);
            AddBpd(bpd.BLZ);
            AddBpd("HBCI-Versionen : " + bpd.HbciVersionen);
            AddBpd("Sicherheitsverf: " + bpd.SicherheitsVerfahren.VerfahrenString);
            AddBpd("NeedSCA HKTAN  : " + bpd.NeedSCAHKTAN6orHigher.ToString());
            AddBpd("VOP aktiv      : " + bpd.IsVopActive.ToString());
            AddBpd("URL HBCI       : " + bpd.UrlHbci);
            AddBpd("URL Pin/Tan    : " + bpd.UrlPinTan);
            AddBpd("NatKtoVerbErlau: " + bpd.NationaleKontoVerbindungErlaubt);
            AddBpd("Anzahl Segmente: " + bpd.Segmente.Count.ToString());
            AddBpd("");
            AddBpd("Verfügbare TAN-Verfahren: " + bpd.TANVerfahren.Count.ToString());
            // Two passes over TANVerfahren: the first gives a short list of code and name, the
            // second a detail block per procedure followed by a blank line.
            for (int i = 0; i < bpd.TANVerfahren.Count; i++)
            {
                MibelixTANVerfahren tan = bpd.TANVerfahren[i];
                AddBpd(tan.Verfahren + "  " + tan.Name);
            }
            AddBpd("");
            AddBpd("Details der TAN-Verfahren: " + bpd.TANVerfahren.Count.ToString());
            for (int i = 0; i < bpd.TANVerfahren.Count; i++)
            {
                MibelixTANVerfahren tan = bpd.TANVerfahren[i];
                AddBpd(tan.Verfahren + "  TechID=" + tan.TechID + "  Text=" + tan.Text + "  ZKAVerf=" + tan.ZKAVerfahren);
                AddBpd("  TAN-Medium-Bez=" + tan.BezTANMediumErf.ToString() + "  TAN MaxLen=" + tan.TANMaxLen.ToString());
                AddBpd("  Anzahl TAN-Medien=" + tan.AnzAktTANMedien.ToString() + " Segment-Version= " + tan.SegmentVersion.ToString());
                AddBpd("");
            }
            AddBpd("");

            // The VOP orders are listed in this box only when the bank reports VOP as active.
            if (bpd.IsVopActive)
            {
                AddBpd("VOP Aufträge  : " + bpd.VopAuftraege);
            }
            BPDInfos(bpd);
            GVInfos(bpd);
        }

        private void BPDInfos(MibelixBPD bpd)
        {
            AddBpdInfo("Anzahl GVs: " + bpd.GVs.Count.ToString());
            AddBpdInfo("");
            for (int i = 0; i < bpd.GVs.Count; i++)
            {
                GVErlaubt erlaubt = bpd.GVs.GVs[i];
                string sTan = "N";
                // The TAN column shows J when TANIsNeeded is true for the GV identifier and N
                // otherwise.
                if (bpd.TANIsNeeded(erlaubt.Kennung))
                    sTan = "J";
                // PadRight(37) lines up the MaxVer column for texts of up to 37 characters; a
                // longer text pushes that column to the right.
                AddBpdInfo(erlaubt.Kennung + "  TAN=" + sTan + "  " + erlaubt.Text.PadRight(37) + "  MaxVer=" + erlaubt.MaxVersion().ToString());
            }
            AddBpdInfo("");
            AddBpdInfo("SEPA Pain Gutschrift : " + bpd.PainDescriptor.GetNewestGut);
            AddBpdInfo("SEPA Pain Lastschrift: " + bpd.PainDescriptor.GetNewestLast);

            AddBpdInfo("");
            AddBpdInfo("SEPA Pain IPZ : " + bpd.PainDescriptor.GetMaxGut("HKIPZ"));
            AddBpdInfo("SEPA Pain IPM : " + bpd.PainDescriptor.GetMaxGut("HKIPM"));
            AddBpdInfo("SEPA Pain IPE: " + bpd.PainDescriptor.GetMaxGut("HKIPE"));

            AddBpdInfo("");

            AddBpdInfo("VOP-GVs " + bpd.VopAuftraege);

        }

        private void GVInfos(MibelixBPD bpd)
        {
            for (int i = 0; i < bpd.GVs.Count; i++)
            {
                GVErlaubt erlaubt = bpd.GVs.GVs[i];
                AddGV(erlaubt.Kennung + ": " + erlaubt.Text);
            }
        }

        private void ShowUPDs(MibelixUPD upd)
        {
            AddBpd("---------- UPDs -----------");
            AddBpd(upd.KundenID);
            foreach (MibelixUPDKonto konto in upd.Konten)
            {
                AddBpd(konto.Nummer + "  " + konto.Name + "  " + konto.BLZ);
            }
        }

        /// <summary>
        /// HbciVersion is fixed at 300. Index 0 of cboVerfahren selects PIN/TAN online, and any
        /// other index selects RDH with chip card. FindBlzOnline uses the same index test to choose
        /// between url_pintan and url_hbci, so the URL matches the procedure.
        /// </summary>
        private void SetzeZugangsDaten(MibelixZugang zug)
        {
            zug.BLZ = txtBlz.Text;
            zug.URL = txtUrl.Text;
            zug.HbciVersion = 300;
            if (cboVerfahren.SelectedIndex == 0)
            {
                zug.Modus = HbSecModus.Pintan;
                zug.Medium = HbMedium.Online;
            }
            else
            {
                zug.Modus = HbSecModus.Rdh;
                zug.Medium = HbMedium.Cipcard;
            }
            zug.BankName = txtInstitut.Text;
        }

        private void AddBpd(string text)
        {
            Dispatcher.BeginInvoke(new Action(()=>{ txtBpd.AppendText(text + Environment.NewLine);  }));
        }

        private void AddBpdInfo(string text)
        {
            Dispatcher.BeginInvoke(new Action(() => { txtBpdInfos.AppendText(text + Environment.NewLine); }));
        }

        private void AddGV(string text)
        {
            Dispatcher.BeginInvoke(new Action(() => { txtGVs.AppendText(text + Environment.NewLine); }));
        }

        private void btnSync_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void btnParams_Click(object sender, RoutedEventArgs e)
        {
          
        }

        /// <summary>
        /// Clears only txtBpd and txtLog; the info, BPD-info and GV boxes keep their text.
        /// </summary>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            txtBpd.Clear();
            txtLog.Clear();
        }

        private void FindBlz()
        {
            if (txtBlz != null && txtBlz.Text.Length > 0)
            {
                // The search prefix is the text before the caret, because FindBlzOnline selects
                // the completed tail after the prefix and the caret then sits at the prefix end.
                string search = txtBlz.Text.Substring(0,txtBlz.SelectionStart);
                // With the caret at 0 and a full 8-character code, the whole text is searched
                // instead of an empty prefix.
                if (search.Length == 0 && txtBlz.Text.Length == 8)
                {
                    search = txtBlz.Text;
                }
                // Any failed lookup, including one skipped for a prefix of 2 characters or fewer,
                // shows the not-found text.
                if (!FindBlzOnline(search))
                {
                    txtInstitut.Text = "Institut nicht gefunden";
                }
            }
        }

        private bool FindBlzOnline(string Anfang)
        {
            string sGuid = "YOUR-BANKINFO-SERVICE-GUID";
            // Prefixes of up to 2 characters are not sent to the service; 3 or more are.
            if (Anfang.Length > 2)
            {
                BancoBankinfoService srv = new BancoBankinfoService();
                BankinfoResponseObject resp = srv.getBankinfo(sGuid, Searchmode.eBlz, Anfang);
                // A result counts only when its code has exactly 8 characters.
                if (resp != null && resp.blz.Length == 8)
                {
                    txtBlz.Text = resp.blz;
                    // This selects the completed tail. For example, the prefix 123 with result
                    // 12345678 gives SelectionStart 3 and SelectionLength 5, so the next keystroke
                    // replaces the suggested digits.
                    txtBlz.SelectionStart = Anfang.Length;
                    txtBlz.SelectionLength = txtBlz.Text.Length - Anfang.Length;
                    txtInstitut.Text = resp.bezeichnung + ", " + resp.ort;
                    if (resp.zugang!= null)
                    {
                        // The index rule is the same as in SetzeZugangsDaten: 0 takes the PIN/TAN
                        // URL, any other index the HBCI URL.
                        if (cboVerfahren.SelectedIndex == 0)
                        {
                            txtUrl.Text = resp.zugang.url_pintan;
                        }
                        else
                        {
                            txtUrl.Text = resp.zugang.url_hbci;
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        private void TxtBlz_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // While a complete code is being shortened, no search runs: if the last text had 8
            // characters and the shorter current text is contained in it, the method returns. For
            // example, with mLastBlz 12345678, deleting down to 1234 does no search.
            if (mLastBlz.Length == 8 && txtBlz.Text.Length < 8)
            {
                if(mLastBlz.Contains(txtBlz.Text))
                {
                    return;
                }
            }

            FindBlz();

            // Stored after FindBlz, so it holds the completed code whenever the lookup replaced
            // the text.
            mLastBlz = txtBlz.Text;
        }

        private void CboVerfahren_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Runs the lookup again so txtUrl switches to the URL that matches the new procedure.
            FindBlz();
        }

        private void TxtBlz_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                Ping();
                e.Handled = true;
            }
            else if (e.Key != Key.Delete && e.Key != Key.Back)
            {
                // Any key other than Delete or Backspace clears mLastBlz, so the next text change
                // searches again.
                mLastBlz = "";
            }
        }

        private void Ping()
        {
            Clear();
            // The code and the URL must each have at least 8 characters; otherwise only a prompt
            // appears and no dialog starts.
            if (txtBlz.Text.Length < 8 || txtUrl.Text.Length < 8)
            {
                MessageBox.Show("Bitte wählen Sie ein Institut.", "Institut");
            }
            else
            {
                tbResult.Text = "Verbindung zum Server herstellen";

                MibelixZugang zugang = new MibelixZugang();
                SetzeZugangsDaten(zugang);

                Mibelix.Banco.Hbci.MibelixDialogAnonym dlg = new Mibelix.Banco.Hbci.MibelixDialogAnonym(zugang);

                dlg.ShowInfo += Dlg_ShowInfo;
                dlg.SocketFehler += Dlg_SocketFehler;
                dlg.Finished += Dlg_Finished;
                AddInfo("Senden starten");
                dlg.Send();
                // The handlers are detached right after Send returns, so events the dialog raises
                // after that point do not reach this window.
                dlg.ShowInfo -= Dlg_ShowInfo;
                dlg.SocketFehler -= Dlg_SocketFehler;
                dlg.Finished -= Dlg_Finished;

                // A status value of 5 or higher counts as success; lower values show the exit
                // image.
                if ((int)dlg.Status >= 5)
                {
                    tbResult.Text = "Verbindung erfolgreich";
                    imgResult.Source = (ImageSource)Images.ToolbarByName("check").Image;
                }
                else
                {
                    tbResult.Text = "nicht erfolgreich";
                    imgResult.Source = (ImageSource)Images.ToolbarByName("exit").Image;
                }
            }
        }

        private void LnkSuche_Click(object sender, RoutedEventArgs e)
        {
            // 022's search; without a bank-code database it searches online only.
            frmSuche frm = new frmSuche(null);
            frm.ShowDialog();
            // Only a confirmed search result replaces the code, and setting the text triggers
            // TxtBlz_TextChanged and a new lookup.
            if (frm.Result)
            {
                txtBlz.Text = frm.Blz;
            }
        }

        private void btnBpd_Click(object sender, RoutedEventArgs e)
        {
            MibelixBPD bpd = new MibelixBPD();
            // Loads the BPD for the entered code with version 300, the same version Ping sets, and
            // shows it through ShowBPDs; if Load returns false, an error message appears instead.
            if (bpd.Load(txtBlz.Text, 300))
            {
                ShowBPDs(bpd);
            }
            else
            {
                MessageBox.Show("BPD konnten nicht geladen werden.", "BPD laden");
            }
        }
   }
}
