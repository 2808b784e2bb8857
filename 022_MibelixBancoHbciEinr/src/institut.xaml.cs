/*
 * Wizard page where the user enters the bank sort code, institution name, server address, port and
 * HBCI version. Typing in the sort-code box triggers an autocomplete lookup. The lookup goes first
 * through the online bank-info service and otherwise through the local banken8 table and the
 * HbciData.ini access file, filling in the institution and address. Plausi validates the fields,
 * writes them to Global and then calls Global.HoleBPD, whose result decides whether the wizard may
 * go on. The page opens its own local bank database connection, lends it to the search dialog, and
 * releases it in OnClose.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.IO;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using System.Timers;

namespace Mibelix.Banco.Hbci.Einr
{
    /// <summary>
    /// Interaction logic for Institut.xaml
    /// </summary>
    public partial class Institut : Wizard.MibelixWizardPage
    {
        /// <summary>
        /// One-shot timer that OnLoad uses to move focus to the sort-code box shortly after the
        /// page is shown.
        /// </summary>
        Timer mTimer;
        /// <summary>
        /// Stays null if opening the database fails in the constructor; the search dialog then
        /// skips its local search.
        /// </summary>
        Connection dbBlz = null;

        public Institut()
        {
            InitializeComponent();
            // An error while opening the database is shown to the user but not rethrown, so the
            // page still appears, only without the local database.
            try
            {
                this.dbBlz = new Connection(Global.PathAllUser + "blz.ai10");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "BLZ-Datenbank öffnen");
            }
        }

        public Grid GetGrid()
        {
            return grd;
        }

        /// <summary>
        /// Returns true only if the optional confirmation, the field checks and Global.HoleBPD all
        /// succeed. Answering No stops before anything is written to Global.
        /// </summary>
        public override bool Plausi()
        {
            if (Global.Verfahren == Global.einrTyp.AlteDatei)
            {
                if (this.txtBlz.Text != Global.BLZ)
                {
                    if (MessageBox.Show("Sie verwenden eine vorhandene Sicherheitsdatei und haben die Bankleitzahl geändert." + Environment.NewLine + Environment.NewLine +
                        "Bitte beachten Sie, dass Sie für jeden Zugang eine eigene Datei verwenden müssen. Falls Sie einen weiteren Zugang bei einem anderen Institut anlegen möchten," +
                        " erstellen Sie bitte eine neue Datei, indem Sie zum Schritt 'Verfahren' zurück wechseln." + Environment.NewLine + Environment.NewLine +
                        "Möchten Sie mit der geänderten Bankleitzahl fortfahren?", "Bankleitzahl geändert", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.No)
                    {
                        return false;
                    }
                }
            }

            // Global is updated only after CheckBankDaten passes, and HoleBPD runs only after the
            // fields have been stored there.
            if (CheckBankDaten() == true)
            {
                Global.BankName = txtInstitut.Text;
                Global.URL = txtUrl.Text;
                Global.Port = MibelixProcs.StringToInt(txtPort.Text);

                if (Global.HoleBPD() == true)
                {
                    return true;
                }
            }
            return false;
        }

        public override bool OnLoad()
        {
            // The default port is 443 for PIN/TAN and 3000 for every other method; the lookups on
            // this page never change it.
            if (Global.Verfahren == Global.einrTyp.PinTan)
                this.txtPort.Text = "443";   // Standardport für PIN/TAN
            else
                this.txtPort.Text = "3000";

            this.cboHbci.Text = "3.00";

            // For a medium change or addition, an existing security file or a chip card, the
            // stored Global.BLZ is filled in and looked up at once.
            if (Global.ChangeMedium == true || Global.AddMedium == true || Global.Verfahren == Global.einrTyp.AlteDatei || Global.Verfahren == Global.einrTyp.Chipkarte)
            {
                this.txtBlz.Text = Global.BLZ;
                this.FindBlz();
            }

            // Focus is moved after a 100 ms delay instead of directly here.
            mTimer = new Timer(100);
            mTimer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
            mTimer.Start();

            return true;
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers raises Elapsed on a worker thread, so the focus change is sent to the
            // UI thread through the dispatcher. The timer is then stopped and released, so it
            // fires only once.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.txtBlz.Focus();
            }));
            mTimer.Stop();
            mTimer = null;
        }

        /// <summary>
        /// Called by the wizard window when it closes; once the connection is null, further calls
        /// do nothing.
        /// </summary>
        public void OnClose()
        {
            if (dbBlz != null)
                dbBlz.Close();
            dbBlz = null;
        }
        #region Blz-Suchhilfe

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // The search dialog gets this page's connection. A confirmed choice is written into
            // the boxes, and setting txtBlz.Text raises TextChanged, which runs the lookup again.
            frmSuche frm = new frmSuche(this.dbBlz);
            frm.ShowDialog();
            if (frm.Result)
            {
                txtBlz.Text = frm.Blz;
                txtInstitut.Text = frm.Institut;
            }
        }
        #endregion

        private void txtBlz_TextChanged(object sender, TextChangedEventArgs e)
        {
            FindBlz();
        }

        private void FindBlz()
        {
            // Markierung suchen / die ersten x gleichen Zeichen
            string Anfang = this.txtBlz.Text.Substring(0, this.txtBlz.SelectionStart);
            // Anfang is the text before the caret, which is the part the user typed in front of
            // any auto-completed selection. If the caret is at the start but the box already holds
            // 8 characters, as after prefilling in OnLoad, the whole code is used instead.
            if (Anfang.Length == 0)
            {
                if (txtBlz.Text.Length == 8)
                {
                    Anfang = txtBlz.Text;
                }
            }

            // For example, if the user types 123, the caret is at 3 and Anfang is "123". If the
            // online lookup does not complete it, the local table is tried with the same prefix.
            if (FindBlzOnline(Anfang) == false)
            {
                FindBlzLokal(Anfang);
            }
        }

        /// <summary>
        /// Sucht die Bankinfos online an Hand der Bankleitzahl.
        /// </summary>
        private bool FindBlzOnline(string Anfang)
        {
            // Online lookups need at least three characters, and only a result with an 8-character
            // code is accepted.
            if (Anfang.Length > 2)
            {
                de.syrinor.services.BankinfoResponseObject res = GetBankInfo(Anfang);
                if (res != null)
                {
                    if (res.blz.Length == 8)
                    {
                        // The completed code replaces the text and the part past the typed prefix
                        // is selected. With prefix 123 and result 12345678, the selection starts
                        // at 3 with length 5, so the next keystroke overwrites the suggestion.
                        txtBlz.Text = res.blz;
                        this.txtBlz.SelectionStart = Anfang.Length;
                        this.txtBlz.SelectionLength = this.txtBlz.Text.Length - Anfang.Length;
                        txtInstitut.Text = res.bezeichnung + ", " + res.ort;
                        ShowZugang(res);
                        return true;
                    }
                }
            }
            return false;
        }

        private de.syrinor.services.BankinfoResponseObject GetBankInfo(string blz)
        {
            string s = "YOUR-BANKINFO-SERVICE-KEY";
            // Queries the online service in sort-code mode and returns its single result, which
            // callers check for null.
            de.syrinor.services.BancoBankinfoService bs = new de.syrinor.services.BancoBankinfoService();
            return bs.getBankinfo(s, de.syrinor.services.Searchmode.eBlz, blz);
        }

        private void ShowZugang(de.syrinor.services.BankinfoResponseObject res)
        {

            if (res != null)
            {
                if (res.zugang != null)
                {
                    // PIN/TAN uses the service's PIN/TAN address and version, and every other
                    // method uses the HBCI ones. An empty version leaves the combo's current value
                    // in place, such as the 3.00 default from OnLoad.
                    if (Global.Verfahren == Global.einrTyp.PinTan)
                    {
                        txtUrl.Text = res.zugang.url_pintan;
                        if (string.IsNullOrEmpty(res.zugang.hbciversion_pintan) == false)
                        {
                            cboHbci.Text = res.zugang.hbciversion_pintan;
                        }
                    }
                    else
                    {
                        txtUrl.Text = res.zugang.url_hbci;
                        if (string.IsNullOrEmpty(res.zugang.hbciversion_hbci) == false)
                        {
                            cboHbci.Text = res.zugang.hbciversion_hbci;
                        }
                    }
                    
                    // When no address was found, an entry whose name contains one of two fixed
                    // words is looked up again under a fixed sort code. The access data of that
                    // entry is then shown in place of the empty one.
                    if (txtUrl.Text == "")
                    {
                        if (res.bezeichnung.Contains("Commerz") == true)
                        {
                            res = GetBankInfo("62040060");
                            ShowZugang(res);
                        }
                        else if (res.bezeichnung.Contains("Fyrst") == true)
                        {
                            res = GetBankInfo("60010070");
                            ShowZugang(res);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sucht lokale Bankinfos an hand der Bankleitzahl.
        /// </summary>
        private void FindBlzLokal(string Anfang)
        {
            try
            {
                if (Anfang.Length > 0)
                {
                    // The query is ordered by sort code, so the smallest code that matches the
                    // prefix becomes the completion. Quotes in the prefix are doubled to keep it
                    // inside the SQL literal.
                    String strSQL = "SELECT * FROM banken8 WHERE [BLZ] LIKE '" + Anfang.Replace("'", "''") + "%'" + " ORDER BY [BLZ]";

                    RecordSet rsBLZ = new RecordSet(strSQL, this.dbBlz);
                    if (rsBLZ.RecordCount > 0)
                    {
                        rsBLZ.MoveFirst();
                        txtBlz.Text = rsBLZ.GetValue("BLZ");
                        this.txtBlz.SelectionStart = Anfang.Length;
                        this.txtBlz.SelectionLength = this.txtBlz.Text.Length - Anfang.Length;
                        txtInstitut.Text = rsBLZ.GetValue("Bezeichnung") + ", " + rsBLZ.GetValue("Ort");
                    }
                }

                // Access data is read from the file only once the box holds a full 8-character
                // code. The "not found" message appears only when the user typed all 8 characters,
                // not when the code was merely completed.
                if (txtBlz.Text.Length == 8)
                {
                    string url;
                    string hbciversion;
                    // Zugangsdatei (HbciData.ini) nach Host/IP-Adresse durchsuchen
                    if (SucheHbciBlz(txtBlz.Text, out url, out hbciversion))
                    {
                        txtUrl.Text = url;
                        cboHbci.Text = hbciversion;
                    }
                    else if (Anfang.Length == 8)
                        BralaLia.MsgBox("Keine Zugangs-Daten für diese Bankleitzahl gefunden: " + txtBlz.Text);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "BLZ_TextChanged");
            }

        }

        /// <summary>
        /// Sucht lokale HBCI-Zugangsinfos an Hand der Bankleitzahl.
        /// </summary>
        public bool SucheHbciBlz(string sBLZ, out string sIP, out string sVersion)
        {
            // Both outputs start empty, so a miss or a read error returns false with empty
            // strings.
            sIP = "";
            sVersion = "";
            try
            {
                string s;
                bool b = false;
                // A line counts only if it contains a tab and starts with the sort code, and the
                // first such line wins. Column 1 is the address for non-PIN/TAN methods and column
                // 2 their version. For PIN/TAN, column 3 is the address and column 4 the version,
                // which falls back to column 2 when empty.
                StreamReader stmIn = new StreamReader(Global.PathFixData + "HbciData.ini");

                sIP = "";
                sVersion = "";
                while ((s = stmIn.ReadLine()) != null)
                {
                    if (s.Contains('\t'))
                        if (s.StartsWith(sBLZ))
                        {
                            string[] dat = s.Split('\t');

                            if (Global.Verfahren == Global.einrTyp.PinTan)
                            {
                                if (dat[4] == "") sVersion = dat[2]; else sVersion = dat[4];
                                sIP = dat[3];
                            }
                            else
                            {
                                sIP = dat[1];
                                sVersion = dat[2];
                            }
                            b = true;
                            break;
                        }
                }
                stmIn.Close();
                return b;
            }
            catch (Exception ex)
            {
                // Errors such as a missing file are shown to the user and reported as no match.
                MessageBox.Show(ex.Message, "SucheHbciBLZ");
                return false;
            }
        }

        private void MibelixWizardPage_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        #region Daten prüfen

        private bool CheckBankDaten()
        {
            // Global.BLZ is written before validation, so it holds the box's text even when a
            // check fails.
            Global.BLZ = txtBlz.Text;
            if (string.IsNullOrEmpty(this.cboHbci.Text) == true)
            {
                Global.HbciVersion = 300;
            }
            else
            {
                // Dots are removed and the rest is parsed, so "3.00" becomes 300. A value outside
                // 220..440 falls back to 300: "2.2" gives 22 and is replaced.
                Global.HbciVersion = MibelixProcs.StringToInt(cboHbci.Text.Replace(".", ""));
                if (Global.HbciVersion < 220 || Global.HbciVersion > 440) Global.HbciVersion = 300;
            }

            // Only the length of the code is checked here.
            if (Global.BLZ.Length != 8)
            {
                // Attention: Wrong bank sort code
                BralaLia.MsgBox("Bitte geben Sie eine gültige Bankleitzahl ein!");
                txtBlz.Focus();
                return false;
            }
            else if (txtInstitut.Text.Trim().Length < 2)
            {
                // Please enter name of bank
                BralaLia.MsgBox("Bitte geben Sie den Namen des Kreditinstituts ein!");
                txtInstitut.Focus();
                return false;
            }

            // The trimmed address is written back to the box, so Plausi stores the trimmed text in
            // Global.URL.
            txtUrl.Text = txtUrl.Text.Trim();
            if (Global.Verfahren == Global.einrTyp.PinTan)
            {
                if (txtUrl.Text.ToLower().StartsWith("https://"))
                {
                    txtUrl.Text = txtUrl.Text.Substring(8);
                }
                if (txtUrl.Text.Length < 7 || txtUrl.Text.Contains("http:") || txtUrl.Text.Contains("https:") || txtUrl.Text.Contains("\""))
                {
                    BralaLia.MsgBox("Bitte geben Sie eine gültige URL ein!" + Environment.NewLine + "(z.B. \"hbci.bank.de/PinTanServlet\", ohne \"https://\")");
                    txtUrl.Focus();
                    return false;
                }
            }
            else
            {
                // Other methods need at least 5 characters, such as a host name or IP address,
                // with no http: and no quotes.
                if (txtUrl.Text.Length < 5 || txtUrl.Text.Contains("http:") || txtUrl.Text.Contains("\""))
                {
                    BralaLia.MsgBox("Bitte geben Sie eine gültige IP-Adresse (z.B. \"203.0.113.6\" oder \"hbci.bank.de\") ein!");
                    txtUrl.Focus();
                    return false;
                }
            }
            // For one specific host the user is offered to replace the entered sort code with a
            // fixed one. Declining keeps the entered code, and validation still passes.
            if (txtUrl.Text.Contains("hypovereinsbank"))
            {
                if (Global.BLZ != "70020270")
                {
                    if (MessageBox.Show("Bei der Hypovereinsbank muss in der Regel als Bankleitzahl für den Zugang '70020270' verwendet werden, nicht die lokale Bankleitzahl." + Environment.NewLine + "Möchten Sie die Bankleizahl '70020270' nutzen?",
                        "Bankleizahl", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        this.txtBlz.Text = "70020270";
                        Global.BLZ = "70020270";
                    }
                }
            }
            return true;
        }
        #endregion

        private void txtBlz_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // On Backspace with an auto-completed tail still selected, the text is cut at the
            // caret and the caret is placed at its end. Institution and address are cleared so
            // they no longer describe a longer code, and the event is marked handled.
            if (e.Key == Key.Back)
            {
                // selection starts after the first character and text is selected
                if (this.txtBlz.SelectionStart > 0 && this.txtBlz.SelectionLength > 0 )
                {
                    this.txtBlz.Text = this.txtBlz.Text.Substring(0, this.txtBlz.SelectionStart);
                    this.txtBlz.SelectionLength = 0;
                    this.txtBlz.SelectionStart = this.txtBlz.Text.Length;
                    e.Handled = true;
                    this.txtInstitut.Text = "";
                    this.txtUrl.Text = "";
                }
            }
        }
    }
}
