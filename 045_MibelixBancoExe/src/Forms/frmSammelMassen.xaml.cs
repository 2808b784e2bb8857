/*
 * Runs a wizard of bulk edits, either on the SammelEinzel rows of one collective order (Sammel
 * mode) or on recurring payments in the Zahlungen table (MultiPay mode). Sammel mode has two
 * pages: replace amount/purpose, and search & replace. MultiPay adds a page that assigns a group
 * and a page for the date or interval. The Forward button sends the current page to its handler,
 * which checks the input, writes through RecordSet and closes the dialog with DialogResult true on
 * success. The static clsSammel.gbChangeAll picks the scope: all rows, or only the given ID lists.
 * The counters iAnzBetrag and iAnzVWZ are filled by DatenErsetzen and Gruppen_Zahlung and reported
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe.Forms
{
    public partial class frmSammelMassen : MibelixFormBase
    {
        /// <summary>
        /// Page instances added to the wizard in Init; wiz_BtnForwardClicked tells them apart by
        /// reference.
        /// </summary>
        wizMassenErsetzen ersetzen = new wizMassenErsetzen();
        wizSAVMassSuchen suchen = new wizSAVMassSuchen();
        wizSAVMassDatum datum = new wizSAVMassDatum();
        wizSAVMassGruppen gruppe = new wizSAVMassGruppen();
        /// <summary>
        /// Chooses both the page set and which table the handlers write to.
        /// </summary>
        clsSammel.eSammelChangeModus mModus = clsSammel.eSammelChangeModus.Sammel;
        int mSammelID = 0;
        int mEinzelID = 0;
        /// <summary>
        /// Row IDs in SammelEinzel edited in Sammel mode when gbChangeAll is false; set by the
        /// caller through EinzelIDs.
        /// </summary>
        List<int> lEinzelIDs = new List<int>();
        /// <summary>
        /// Payment IDs used when gbChangeAll is false; IDsAlle is used instead when it is true.
        /// </summary>
        List<int> IDs = new List<int>();
        List<int> IDsAlle = new List<int>();
        /// <summary>
        /// Recipient IDs for Gruppen_Zahlung; IDsEmpAlle is its "all" counterpart.
        /// </summary>
        List<int> IDsEmp = new List<int>();
        List<int> IDsEmpAlle = new List<int>();
        DateTime mErstmals = DateTime.Now;

        /// <summary>
        /// Counts of rows changed, added to by DatenErsetzen and Gruppen_Zahlung and shown to the
        /// user afterwards.
        /// </summary>
        int iAnzBetrag = 0, iAnzVWZ = 0;

        /// <summary>
        /// Defaults to Sammel mode, which edits the SammelEinzel rows of order iSammelID.
        /// </summary>
        public frmSammelMassen(int Modus, int iSammelID = 0, int iEinzelID = 0, bool bEdit = false, clsSammel.eSammelChangeModus modus = clsSammel.eSammelChangeModus.Sammel)
        {
            InitializeComponent();
            mSammelID = iSammelID;
            mEinzelID = iEinzelID;
            mModus = modus;
            Init();
        }

        /// <summary>
        /// MultiPay constructor; the four lists are stored as given and decide which payments and
        /// recipients can be changed.
        /// </summary>
        public frmSammelMassen(int Modus, int ID, DateTime Erstmals, List<int> lIDs, List<int> lIDsAlle, List<int> lIDsEmpf, List<int> lIDsEmpfAlle)
        {
            InitializeComponent();
            mSammelID = ID;
            mEinzelID = 0;
            mErstmals = Erstmals;
            IDs = lIDs;
            IDsAlle = lIDsAlle;
            IDsEmp = lIDsEmpf;
            IDsEmpAlle = lIDsEmpfAlle;
            mModus = clsSammel.eSammelChangeModus.MultiPay;
            Init();
        }

        public List<int> EinzelIDs
        {
            get { return lEinzelIDs; }
            set { lEinzelIDs = value; }
        }

        /// <summary>
        /// Uses the field default, Sammel mode.
        /// </summary>
        public frmSammelMassen()
        {
            InitializeComponent();
            Init();
        }

        public frmSammelMassen(clsSammel.eSammelChangeModus modus)
        {
            InitializeComponent();
            mModus = modus;
            Init();
        }

        private void Init()
        {
            Background = BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.MibelixGraue2);
            // The flag is static and shared, so it is reset here so that each opening starts with
            // "marked only" until rbAll is clicked.
            clsSammel.gbChangeAll = false;

            this.Owner = Global.MainWin;
            ersetzen.mibelixZahl.Background = Background;

            wiz.AddPage("Ersetzen", ersetzen, "");
            wiz.AddPage("Suchen & ersetzen", suchen, "");
            // Only MultiPay gets the group and date/interval pages and the payment-specific
            // titles.
            if (mModus == clsSammel.eSammelChangeModus.MultiPay)
            {
                wiz.AddPage("Gruppen", gruppe, "");
                wiz.AddPage("Datum/Turnus", datum, "");
                
                Title = "Massenänderungen: Wiederkehrende Zahlungen";

                rbAll.Content = "Änderungen für alle wiederkehrenden Zahlungen übernehmen";
                rbActive.Content = "Änderungen für markierte wiederkehrende Zahlungen übernehmen";
                // Fills the group and interval choices before the pages are shown.
                gruppe.FillGruppen();
                datum.FillTurnus();
            }
        }

        private void wiz_BtnForwardClicked(object sender, EventArgs e)
        {
            Mibelix.Banco.Wizard.MibelixWizardPage page = wiz.GetPage();
            bool res = false;

            // Sammel mode has only the replace and search pages; on other pages res stays false
            // and nothing happens.
            if (mModus == clsSammel.eSammelChangeModus.Sammel)
            {
                if (page == ersetzen)
                    res = Ersetzen_Sammel();
                else if (page == suchen)
                    res = SuchenErsetzen_Sammel();
            }
            else
            {
                if (page == ersetzen)
                    res = Ersetzen_Zahlung();
                else if (page == suchen)
                    res = SuchenErsetzen_Zahlung();
                else if (page == gruppe)
                    res = Gruppen_Zahlung();
                else if (page == datum)
                    res = Turnus_Datum_Zahlung();
            }

            // On false the dialog stays open so the user can correct the input after the message.
            if (res)
            {
                this.DialogResult = res;
                Close();
            }
        }

        private bool Ersetzen_Sammel()
        {
            string s1 = ersetzen.Betrag;
            string s2 = ersetzen.VWZ;
            // With both fields empty there is nothing to write, so the user is warned and the
            // dialog stays open.
            if (s1 == "" && s2 == "")
            {
                MessageBox.Show("Es wurde keine Daten geändert.", "Massenänderungen", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            try
            {
                string v;
                bool bFillBetrag = !string.IsNullOrEmpty(s1);
                bool bFillVwz = !string.IsNullOrEmpty(s2);
                // When AddBetrag is set, BetragWert turns the entered and stored amounts into
                // numbers, they are added, and FormatBetrag formats the sum; for example, entering
                // 10 on a row holding 5 writes 15. Otherwise the entered text replaces the amount.
                bool bAdd = ersetzen.AddBetrag;

                if (clsSammel.gbChangeAll)
                {
                    // Covers every row of this order, walking one recordset and calling Update
                    // once after the loop.
                    RecordSet rs = new RecordSet("Select * from SammelEinzel where SammelID = " + mSammelID.ToString(), User.Db);
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        if (bFillBetrag)
                        {
                            if (bAdd)
                                v = (MibelixProcs.BetragWert(s1) + MibelixProcs.BetragWert(rs.GetValue("Betrag"))).ToString();
                            else
                                v = s1;
                            rs.SetValue("Betrag", MibelixProcs.FormatBetrag(v));
                        }
                        if (bFillVwz)
                            rs.SetValue("VWZ", s2);
                        rs.MoveNext();
                    }
                    rs.Update();
                }
                else
                {
                    // Each marked ID gets its own query and Update; an ID with no row is skipped.
                    foreach (int i in EinzelIDs)
                    {
                        RecordSet rs = new RecordSet("Select * from SammelEinzel where ID = " + i.ToString(), User.Db);
                        rs.MoveFirst();
                        if (!rs.EOF)
                        {
                            if (bFillBetrag)
                            {
                                if (bAdd)
                                    v = (MibelixProcs.BetragWert(s1) + MibelixProcs.BetragWert(rs.GetValue("Betrag"))).ToString();
                                else
                                    v = s1;
                                rs.SetValue("Betrag", MibelixProcs.FormatBetrag(v));
                            }
                            if (bFillVwz)
                                rs.SetValue("VWZ", s2);

                            rs.Update();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "Ersetzen_Sammel", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        private bool SuchenErsetzen_Sammel()
        {
            // Stops before any database access if the search text or the target fields are
            // missing.
            if (!CheckOptions())
                return false;

            bool bBetrag = (bool)suchen.chkBetrag.IsChecked;
            bool bVwz = (bool)suchen.chkVWZ.IsChecked;

            try
            {
                if (clsSammel.gbChangeAll)
                {
                    RecordSet rs = new RecordSet("Select * from SammelEinzel where SammelID = " + mSammelID.ToString(), User.Db);
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        DatenErsetzen(rs, bBetrag, bVwz);
                        rs.MoveNext();
                    }
                    rs.Update();
                }
                else
                {
                    foreach (int i in EinzelIDs)
                    {
                        RecordSet rs = new RecordSet("Select * from SammelEinzel where ID = " + i.ToString(), User.Db);
                        rs.MoveFirst();
                        if (!rs.EOF)
                        {
                            DatenErsetzen(rs, bBetrag, bVwz);
                            rs.Update();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "SuchenErsetzen_Sammel", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            // Returns false when nothing matched, so the message is shown and the dialog stays
            // open.
            if (iAnzVWZ > 0 || iAnzBetrag > 0)
            {
                ShowInfo(bBetrag, bVwz);
                return true;
            }
            else
            {
                MessageBox.Show("Es wurden keine Übereinstimmungen gefunden", "SuchenErsetzen_Sammel", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }
        }

        /// <summary>
        /// Changes the current row only; the caller moves the cursor and calls Update.
        /// </summary>
        private void DatenErsetzen(RecordSet rs, bool betrag, bool vwz)
        {
            // Search and replacement are trimmed, so leading or trailing spaces in the boxes are
            // ignored.
            string suche = suchen.txtSearch.Text.Trim();
            string change = suchen.txtChange.Text.Trim();
            string s1 = "";

            if (betrag)
            {
                // The stored amount text must equal the search text exactly, so "5" does not match
                // a stored "5,00".
                if (rs.GetValue("Betrag") == suche)
                {
                    rs.SetValue("Betrag", change);
                    iAnzBetrag++;
                }
            }

            if (vwz)
            {
                s1 = rs.GetValue("VWZ");
                // The purpose is matched as a substring, and Replace changes every occurrence. For
                // example, "Miete Miete" with search "Miete" has both words replaced, yet iAnzVWZ
                // grows by only 1 because it counts rows.
                if (s1.IndexOf(suche) > -1)
                {
                    s1 = s1.Replace(suche, change);
                    rs.SetValue("VWZ", s1);
                    iAnzVWZ++;
                }
            }
        }

        /// <summary>
        /// Collects every problem first and shows them in one message.
        /// </summary>
        private bool CheckOptions()
        {
            List<string> list = new List<string>();

            if (suchen.txtSearch.Text.Trim() == "")
                list.Add("- bitte geben Sie der Suchtext ein.");

            if (!(bool)suchen.chkBetrag.IsChecked && !(bool)suchen.chkVWZ.IsChecked)
                list.Add("- bitte geben Sie im welcher Felder der Text erstzt werden sollte.");

            if (list.Count > 0)
            {
                string s2 = "";
                foreach (string s1 in list)
                {
                    s2 += s1 + Environment.NewLine;
                }
                MessageBox.Show("Es sind folgende Fehler aufgetreten:\r\n" + s2, "Massenänderungen", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same logic as Ersetzen_Sammel, but on the Zahlungen table and the IDs list.
        /// </summary>
        private bool Ersetzen_Zahlung()
        {
            string s1 = ersetzen.Betrag;
            string s2 = ersetzen.VWZ;
            if (s1 == "" && s2 == "")
            {
                MessageBox.Show("Es wurde keine Daten geändert.", "Massenänderungen", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            try
            {
                string v;
                bool bFillBetrag = !string.IsNullOrEmpty(s1);
                bool bFillVwz = !string.IsNullOrEmpty(s2);
                bool bAdd = ersetzen.AddBetrag;

                if (clsSammel.gbChangeAll)
                {
                    // Here "all" leaves out rows with Flags 2 or 3. The search-and-replace "all"
                    // query below uses the same filter.
                    RecordSet rs = new RecordSet("Select * from Zahlungen where Flags <> " + 2.ToString() + " and Flags <> " + 3.ToString(), User.Db);
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        if (bFillBetrag)
                        {
                            if (bAdd)
                                v = (MibelixProcs.BetragWert(s1) + MibelixProcs.BetragWert(rs.GetValue("Betrag"))).ToString();
                            else
                                v = s1;
                            rs.SetValue("Betrag", MibelixProcs.FormatBetrag(v));
                        }
                        if (bFillVwz)
                            rs.SetValue("VWZ", s2);
                        rs.MoveNext();
                    }
                    rs.Update();
                }
                else
                {
                    // Each marked payment is loaded by its own ID; a missing row is skipped.
                    foreach (int i in IDs)
                    {
                        RecordSet rs = new RecordSet("Select * from Zahlungen where ID = " + i.ToString(), User.Db);
                        rs.MoveFirst();
                        if (!rs.EOF)
                        {
                            if (bFillBetrag)
                            {
                                if (bAdd)
                                    v = (MibelixProcs.BetragWert(s1) + MibelixProcs.BetragWert(rs.GetValue("Betrag"))).ToString();
                                else
                                    v = s1;
                                rs.SetValue("Betrag", MibelixProcs.FormatBetrag(v));
                            }
                            if (bFillVwz)
                                rs.SetValue("VWZ", s2);

                            rs.Update();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "MultiPay: Ersetzen_Zahlung", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same flow as SuchenErsetzen_Sammel, on Zahlungen.
        /// </summary>
        private bool SuchenErsetzen_Zahlung()
        {
            if (!CheckOptions())
                return false;

            bool bBetrag = (bool)suchen.chkBetrag.IsChecked;
            bool bVwz = (bool)suchen.chkVWZ.IsChecked;

            try
            {
                if (clsSammel.gbChangeAll)
                {
                    RecordSet rs = new RecordSet("Select * from Zahlungen where Flags <> " + 2.ToString() + " and Flags <> " + 3.ToString(), User.Db);
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        DatenErsetzen(rs, bBetrag, bVwz);
                        rs.MoveNext();
                    }
                    rs.Update();
                }
                else
                {
                    foreach (int i in IDs)
                    {
                        RecordSet rs = new RecordSet("Select * from Zahlungen where ID = " + i.ToString(), User.Db);
                        rs.MoveFirst();
                        if (!rs.EOF)
                        {
                            DatenErsetzen(rs, bBetrag, bVwz);
                            rs.Update();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "SuchenErsetzen_Sammel", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            if (iAnzVWZ > 0 || iAnzBetrag > 0)
            {
                ShowInfo(bBetrag, bVwz);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Gives every payment of the chosen recipients whose purpose contains the search text the
        /// group selected on the page.
        /// </summary>
        private bool Gruppen_Zahlung()
        {
            if (!CheckOptions_Gruppen())
                return false;

            try
            {
                // gbChangeAll picks all recipients or only the marked ones.
                List<int> IDsAdd = clsSammel.gbChangeAll ? IDsEmpAlle : IDsEmp;
                string s1 = "";
                string search = gruppe.txtVWZ.Text.Trim();
                int gruppeID = gruppe.ID;

                foreach (int i in IDsAdd)
                {
                    using (RecordSet rs = new RecordSet("Select * from Zahlungen where EmpfID = " + i.ToString(), User.Db))
                    {
                        rs.MoveFirst();
                        while (!rs.EOF)
                        {
                            s1 = rs.GetValue("VWZ");
                            // CheckOptions_Gruppen rejects an empty search text; IndexOf("")
                            // returns 0, which would match every row.
                            if (s1.IndexOf(search) > -1)
                            {
                                // Only the Gruppe column is written; the purpose stays unchanged.
                                rs.SetLong("Gruppe", gruppeID);
                                iAnzVWZ++;
                            }
                            rs.MoveNext();
                        }
                        rs.Update();
                    }
                }

                // iAnzVWZ is the number of payment rows that got the group.
                MessageBox.Show("Die angegebene Einträge wurde durchgesucht.\r\n - " + iAnzVWZ.ToString() + " Gruppen\r\nwurden zugeordnet.", "Massenänderungen", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception e1)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + e1.ToString(), "Gruppen_Zahlung", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets the first date and/or the interval of the chosen payments and recalculates each
        /// one's NextTermin.
        /// </summary>
        private bool Turnus_Datum_Zahlung()
        {
            bool bDate = (bool)datum.chkDate.IsChecked;
            bool bTurnus = (bool)datum.chkTurnus.IsChecked;

            // Also makes sure a date was picked when the date box is checked, so the SelectedDate
            // cast below has a value.
            if (!CheckOptions_Turnus(bDate, bTurnus))
                return false;

            try
            {
                // All payments or only the marked ones, by the shared scope flag.
                List<int> IDsTurnus = clsSammel.gbChangeAll ? IDsAlle : IDs;
                int nAnz = 0;
                int turnus = datum.Turnus;
                // v1 is written only when bDate is set; otherwise today's date is computed but not
                // stored.
                string v1 = bDate ? MibelixProcs.ConvDate2Hbci((DateTime)datum.dtErstmalig.SelectedDate) : MibelixProcs.ConvDate2Hbci(DateTime.Now);

                foreach (int i in IDsTurnus)
                {
                    using (RecordSet rs = new RecordSet("Select * from Zahlungen where ID = " + i.ToString(), User.Db))
                    {
                        rs.MoveFirst();
                        // An ID query gives at most one row here, but the loop also handles none.
                        while (!rs.EOF)
                        {
                            if (bDate)
                            {
                                rs.SetValue("Erstmals", v1);
                            }
                            // The next due date is always recalculated from Erstmals, even when
                            // only the date was changed. The page's Turnus is used only when the
                            // interval is changed; otherwise the stored one is used.
                            int rowTurnus = bTurnus ? turnus : rs.GetLong("Turnus");
                            if (bTurnus)
                                rs.SetLong("Turnus", turnus);

                            // Erstmals is read back after it may have been set above, so a newly
                            // chosen date is the base for the next due date.
                            DateTime startTermin = MibelixProcs.ConvHbci2Date(rs.GetValue("Erstmals"));
                            rs.SetValue("NextTermin", MibelixProcs.ConvDate2Hbci(clsSammel.GetNextTermin(startTermin, rowTurnus, DateTime.Now, false)));

                            rs.MoveNext();
                            nAnz++;
                        }
                        rs.Update();
                    }
                }

                // nAnz counts rows changed across all IDs.
                if (nAnz > 0)
                    MessageBox.Show("Es wurden " + nAnz.ToString() + " Wiederhehrende Zahlungen geändert.", "Massenänderungen", MessageBoxButton.OK, MessageBoxImage.Information);
                else
                    MessageBox.Show("Es wurde keine Wiederhehrende Zahlungen geändert.", "Massenänderungen", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception e1)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + e1.ToString(), "Gruppen_Zahlung", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only the search text is required; the group comes from gruppe.ID.
        /// </summary>
        private bool CheckOptions_Gruppen()
        {
            if (gruppe.txtVWZ.Text.Trim() == "")
            {
                string s1 = " - bitte geben Sie der Suchtext ein.";

                MessageBox.Show("Es sind folgende Fehler aufgetreten:\r\n" + s1, "Massenänderungen", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        private bool CheckOptions_Turnus(bool bDate, bool bTurnus)
        {
            List<string> list = new List<string>();

            // At least one of date and interval must be chosen.
            if (!bDate && !bTurnus)
                list.Add(" - bitte geben Sie ob die Turnus und/oder die erstmalige Datum geändert werden sollte.");

            if (bDate && !datum.dtErstmalig.SelectedDate.HasValue)
                list.Add("- bitte wählen Sie die erstmalige Datum.");

            if (list.Count > 0)
            {
                string s2 = "";
                foreach (string s1 in list)
                {
                    s2 += s1 + Environment.NewLine;
                }
                MessageBox.Show("Es sind folgende Fehler aufgetreten:\r\n" + s2, "Massenänderungen", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Lists counts only for the fields that were searched.
        /// </summary>
        private void ShowInfo(bool betrag, bool vwz)
        {
            string msg = "Die angegebene Einträge wurde durchgesucht.\r\n";

            if (betrag)
                msg += " - " + iAnzBetrag.ToString() + " Betrag-Felder\r\n";

            if (vwz)
                msg += " - " + iAnzVWZ.ToString() + " Verwendungszweck-Felder\r\n";

            msg += "\r\nwurden ersetzt.";
            MessageBox.Show(msg, "Massenänderungen", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void rbActive_Click(object sender, RoutedEventArgs e)
        {
            // Sets the shared flag that every handler reads to pick its row set.
            clsSammel.gbChangeAll = false;
        }

        private void rbAll_Click(object sender, RoutedEventArgs e)
        {
            clsSammel.gbChangeAll = true;
        }

        private void wiz_BtnCloseClicked(object sender, EventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Each page is closed whichever way the window closes: OK, the wizard's close button
            // or the window frame.
            ersetzen.Close();
            suchen.Close();
            datum.Close();
            gruppe.Close();
        }
    }
}
