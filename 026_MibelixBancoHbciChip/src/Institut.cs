/*
 * Wizard page where the user enters a bank code (BLZ), institute name, server address, port and
 * HBCI version for the bank connection. Each change in the code box starts a lookup. Prefixes
 * longer than two characters go to the online bank info service first. If that yields nothing, the
 * first match in the local banken8 table is used, and HbciData.ini supplies the access data. A
 * found code is auto-completed, and the added tail is selected so further typing overwrites it.
 * Plausi validates the fields, copies them into Global and then fetches the bank parameters;
 * OnClose releases the database connection opened in the constructor.
 */
using Mibelix.Banco.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Hbci.Einr.de.syrinor.services;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Wizard;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Mibelix.Banco.Hbci.Chip
{
    /// <summary>
    /// Interaction logic for Institut.xaml
    /// </summary>
    public partial class Institut : MibelixWizardPage
    {
        /// <summary>
        /// Opened in the constructor and handed to the search dialog. Stays null if opening failed;
        /// OnClose closes and clears it.
        /// </summary>
        private Connection dbBlz = null;
        /// <summary>
        /// One-shot timer created in OnLoad; its Elapsed handler stops and clears it.
        /// </summary>
        System.Timers.Timer mTimer;

        public Institut()
        {
            InitializeComponent();
            try
            {
                // On failure only a message box is shown, and the page is still built with dbBlz
                // left null.
                dbBlz = new Connection(Global.PathAllUser + "blz.ai10");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "BLZ-Datenbank öffnen");
            }
        }

        public Grid GetGrid() { return grd; }

        /// <summary>
        /// Returns true only when CheckBankDaten passes and Global.HoleBPD succeeds. Bank name, URL
        /// and port are already written to Global before HoleBPD runs, so they stay set even when
        /// it fails.
        /// </summary>
        public override bool Plausi()
        {
            if (CheckBankDaten())
            {
                Global.BankName = txtInstitut.Text;
                Global.URL = txtUrl.Text;
                Global.Port = MibelixProcs.StringToInt(txtPort.Text);
                if (Global.HoleBPD())
                {
                    return true;
                }
            }
            return false;
        }

        public override bool OnLoad()
        {
            // Default port depends on the procedure: 443 for PinTan, 3000 for every other
            // procedure.
            if (Global.Verfahren == Global.einrTyp.PinTan) txtPort.Text = "443";
            else txtPort.Text = "3000";
            cboHbci.Text = "3.00";
            // When a medium is changed or added, or the procedure is AlteDatei or Chipkarte, the
            // stored code is put back into the box and looked up again.
            if ((Global.ChangeMedium) || (Global.AddMedium) || (Global.Verfahren == Global.einrTyp.AlteDatei) || (Global.Verfahren == Global.einrTyp.Chipkarte))
            {
                txtBlz.Text = Global.BLZ;
                FindBlz();
            }
            // Focus is not set here directly; it moves to the code box after a 100 ms delay.
            mTimer = new System.Timers.Timer(100);
            mTimer.Elapsed += Timer_Elapsed;
            mTimer.Start();
            return true;
        }

        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Elapsed runs on a thread-pool thread, so the focus change has to be marshalled to
            // the UI thread through the Dispatcher.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                txtBlz.Focus();
            }));
            // Stopping on the first tick makes the timer fire only once.
            mTimer.Stop();
            mTimer = null;
        }

        public void OnClose()
        {
            if (dbBlz != null) dbBlz.Close();
            dbBlz = null;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // The dialog shares this page's connection. Code and name are copied back only when
            // the user confirmed a selection.
            frmSuche tmp = new frmSuche(dbBlz);
            tmp.ShowDialog();
            if (tmp.Result)
            {
                txtBlz.Text = tmp.Blz;
                txtInstitut.Text = tmp.Institut;
            }
        }

        private void txtBlz_TextChanged(object sender, TextChangedEventArgs e)
        {
            FindBlz();
        }

        /// <summary>
        /// The search prefix is only the text left of the caret, so an auto-completed, selected
        /// tail is ignored. Example: the user types "123", a match fills "12345678" with the caret
        /// at 3. Typing "4" then replaces "45678", and the next prefix is "1234". With the caret at
        /// 0 and a full 8-character code in the box, the whole code is used as the prefix.
        /// </summary>
        private void FindBlz()
        {
            string BlzLike = txtBlz.Text.Substring(0, txtBlz.SelectionStart);
            if ((BlzLike.Length == 0) && (txtBlz.Text.Length == 8))
            {
                BlzLike = txtBlz.Text;
            }
            // The local lookup runs whenever the online one returns false. That covers a prefix of
            // two characters or fewer, a service exception, a null response, or a code that is not
            // eight characters long.
            if (!FindBlzOnline(BlzLike))
            {
                FindBlzLokal(BlzLike);
            }
        }
        /// <summary>
        /// Returns true only when the service returned an eight-character code. In that case it
        /// fills the code, "Bezeichnung, Ort" as the name and, if access data came back, the URL
        /// and HBCI version for the current procedure.
        /// </summary>
        private bool FindBlzOnline(string Anfang)
        {
            string ApiToken = "<API_TOKEN>";
            if (Anfang.Length > 2)
            {
                BancoBankinfoService svc = new BancoBankinfoService();
                BankinfoResponseObject erg;
                try
                {
                    // Any exception, such as an unreachable service, is swallowed so that the
                    // caller falls back to the local data.
                    erg = svc.getBankinfo(ApiToken, Searchmode.eBlz, Anfang);
                }
                catch (Exception)
                {
                    return false;
                }
                if (erg != null)
                {
                    if (erg.blz.Length == 8)
                    {
                        txtBlz.Text = erg.blz;
                        // Selects from the end of the typed prefix to the end of the code, so the
                        // next keystroke replaces the suggestion.
                        txtBlz.SelectionStart = Anfang.Length;
                        txtBlz.SelectionLength = (txtBlz.Text.Length - Anfang.Length);
                        txtInstitut.Text = erg.bezeichnung + ", " + erg.ort;
                        if (erg.zugang != null)
                        {
                            if (Global.Verfahren == Global.einrTyp.PinTan)
                            {
                                txtUrl.Text = erg.zugang.url_pintan;
                                cboHbci.Text = erg.zugang.hbciversion_pintan;
                            }
                            else
                            {
                                txtUrl.Text = erg.zugang.url_hbci;
                                cboHbci.Text = erg.zugang.hbciversion_hbci;
                            }
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Takes the first code in banken8 that starts with the prefix, in ascending order. If
        /// nothing matches, URL and name revert to the values in Global. Once the box holds eight
        /// characters, the address and version are read from HbciData.ini.
        /// </summary>
        private void FindBlzLokal(string Anfang)
        {
            try
            {
                string strURL;
                string strHBCI;

                if (Anfang.Length > 0)
                {
                    // Single quotes are doubled so the prefix stays inside the SQL string literal;
                    // the trailing % turns the query into a prefix match.
                    RecordSet rs = new RecordSet("SELECT * FROM banken8 WHERE [BLZ] LIKE '" + Anfang.Replace("'", "''") + "%' ORDER BY [BLZ]", dbBlz);
                    if (rs.RecordCount > 0)
                    {
                        rs.MoveFirst();
                        txtBlz.Text = rs.GetValue("BLZ");
                        txtBlz.SelectionStart = Anfang.Length;
                        txtBlz.SelectionLength = (txtBlz.Text.Length - Anfang.Length);
                        txtInstitut.Text = rs.GetValue("Bezeichnung") + ", " + rs.GetValue("Ort");
                    }
                    else
                    {
                        txtUrl.Text = Global.URL;
                        txtInstitut.Text = Global.BankName;
                    }
                }

                if (txtBlz.Text.Length == 8)
                {
                    if (SucheHbciBlz(txtBlz.Text, out strURL, out strHBCI))
                    {
                        txtUrl.Text = strURL;
                        cboHbci.Text = strHBCI;
                    }
                    else
                        if (Anfang.Length == 8) BralaLia.MsgBox("Keine Zugangs-Daten für diese Bankleitzahl gefunden: " + txtBlz.Text);
                }
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message, "BLZ_TextChanged");
            }
        }

        /// <summary>
        /// Scans HbciData.ini and uses the first tab-containing line that starts with sBLZ. For
        /// PinTan, column 3 gives the URL and column 4 the version, falling back to column 2 when
        /// column 4 is empty. Otherwise columns 1 and 2 give address and version. Returns false
        /// with both outputs empty when no line matches or reading throws, and shows a message in
        /// the second case.
        /// </summary>
        public bool SucheHbciBlz(string sBLZ, out string sIP, out string sVersion)
        {
            sIP = "";
            sVersion = "";
            try
            {
                string rl;
                bool bFound = false;
                StreamReader r = new StreamReader(Global.PathFixData + "HbciData.ini");
                sIP = "";
                sVersion = "";
                while ((rl = r.ReadLine()) != null)
                {
                    if (rl.Contains('\t')) if (rl.StartsWith(sBLZ))
                        {
                            string[] DataLine = rl.Split('\t');
                            if (Global.Verfahren == Global.einrTyp.PinTan)
                            {
                                if (DataLine[4] == "") sVersion = DataLine[2]; else sVersion = DataLine[4];
                                sIP = DataLine[3];
                            }
                            else
                            {
                                sIP = DataLine[1];
                                sVersion = DataLine[2];
                            }
                            bFound = true;
                            break;
                        }
                }
                r.Close();
                return bFound;
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message, "SucheHbciBLZ");
                return false;
            }
        }

        private void MibelixWizardPage_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Writes the code and HBCI version to Global before validating anything. The version is
        /// the combo text with dots removed: "3.00" gives 300. "4.0" gives 40, which is outside
        /// 220..440 and becomes 300; an empty box also gives 300.
        /// </summary>
        private bool CheckBankDaten()
        {
            Global.BLZ = txtBlz.Text;
            if (string.IsNullOrEmpty(cboHbci.Text))
            {
                Global.HbciVersion = 300;
            }
            else
            {
                Global.HbciVersion = MibelixProcs.StringToInt(cboHbci.Text.Replace(".", ""));
                if (Global.HbciVersion < 220 || Global.HbciVersion > 440) Global.HbciVersion = 300;
            }
            if (Global.BLZ.Length != 8)
            {
                BralaLia.MsgBox("Bitte geben Sie eine gültige Bankleitzahl ein!");
                txtBlz.Focus();
                return false;
            }
            if (txtInstitut.Text.Trim().Length < 2)
            {
                BralaLia.MsgBox("Bitte geben Sie den Namen des Kreditinstituts ein!");
                txtInstitut.Focus();
                return false;
            }
            // The trimmed URL is written back, so Plausi later copies the trimmed value into
            // Global.URL.
            txtUrl.Text = txtUrl.Text.Trim();
            if (Global.Verfahren == Global.einrTyp.PinTan)
            {
                // PinTan needs at least 7 characters with no "http:", "https:" or quote, so the
                // scheme must be left out. The other branch needs 5 characters and rejects "http:"
                // and quotes, but does not reject "https:".
                if ((txtUrl.Text.Length < 7) || (txtUrl.Text.Contains("http:")) || (txtUrl.Text.Contains("https:")) || (txtUrl.Text.Contains("\"")))
                {
                    BralaLia.MsgBox("Bitte geben Sie eine gültige URL ein!" + Environment.NewLine + "(z.B. \"hbci.bank.de/PinTanServlet\", ohne \"https://\")");
                    txtUrl.Focus();
                    return false;
                }
            }
            else
            {
                if ((txtUrl.Text.Length < 5) || (txtUrl.Text.Contains("http:")) || (txtUrl.Text.Contains("\"")))
                {
                    BralaLia.MsgBox("Bitte geben Sie eine gültige IP-Adresse (z.B. \"203.0.113.6\" oder \"hbci.bank.de\") ein!");
                    txtUrl.Focus();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// When Backspace is released while a suggested tail is still selected after a non-empty
        /// prefix, the tail is cut off, the caret moves to the end and name and URL are cleared, so
        /// the suggestion is discarded.
        /// </summary>
        private void txtBlz_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Back)
            {
                if (txtBlz.SelectionStart > 0 && txtBlz.SelectionLength > 0)
                {
                    txtBlz.Text = txtBlz.Text.Substring(0, txtBlz.SelectionStart);
                    txtBlz.SelectionLength = 0;
                    txtBlz.SelectionStart = txtBlz.Text.Length;
                    e.Handled = true;
                    txtInstitut.Text = "";
                    txtUrl.Text = "";
                }
            }
        }

    }
}
