/*
 * Dialog for creating or editing one budget plan row in the Planung table. Init picks a start mode
 * from flags on the clsBudgetData object: edit loads the stored row, unplanned fills from values
 * already held in that object, and otherwise both dates default. Picking a category in the grid
 * sets KatID and the income or expense radio buttons; the user then chooses a Turnus, an optional
 * end date, an optional adjustment, or an individual schedule from a second dialog. On OK, Save
 * runs Plausi and then either ChangeBudget, which updates the row by ID, or SaveBudget, which
 * writes a new row or reuses a zero-amount row of the same category. clsEdit carries KatID, the
 * individual schedule and the mode flags through all of these steps.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Mibelix.Banco;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.Exe.Forms
{
    public partial class frmBudgetNeu : MibelixFormBase
    {
        #region Variablen

        /// <summary>
        /// Working data for the dialog. Its KatID is set by the grid click, its Individuell text by
        /// the individual-schedule dialog, and Save reads both.
        /// </summary>
        private clsBudgetData clsEdit;
        /// <summary>
        /// Makes grdKat_GridLoaded select the stored category only on the first grid load, so later
        /// reloads do not override what the user clicked.
        /// </summary>
        private bool bKatSelected = false;

        #endregion


        #region Konstruktor

        /// <summary>
        /// Constructor
        /// </summary>
        public frmBudgetNeu()
        {
            InitializeComponent();

            // A fresh data object reaches Init, which chooses its path from that object's Edit and
            // Unplaned flags.
            clsEdit = new clsBudgetData();
            Init();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public frmBudgetNeu(clsBudgetData cls)
        {
            InitializeComponent();

            // The caller's object is used as given; its Edit, Unplaned, ID and amount fields
            // decide what Init loads.
            clsEdit = cls;
            Init();
        }

        #endregion


        #region Init

        /// <summary>
        /// Order matters: the Turnus combo is filled before LoadBudget or LoadUnplanned, because
        /// both set cboTurnus.SelectedIndex and would select nothing in an empty combo.
        /// </summary>
        private void Init()
        {
            //=== Farben ===
            Background = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.cltWindow);
            // This sets a shared control setting rather than a property of this window, so it
            // affects every Mibelix control that reads it.
            Controls.AldaTraSettings.Foreground = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.cltWindowText);
            // Gives the bottom toolbar the same background colour as the window.
            tbUnten.Background = Background;

            // Ties the dialog to the main window as its owner.
            Owner = Global.MainWin;

            //=== Combobox Turnus füllen ================
            FillTurnusCombo();

            // The category grid is filled from the user's database, and only its middle level is
            // offered for editing.
            MibelixKategorien clsK = new MibelixKategorien(User.Db, false, false);
            grdKat.Init(clsK, MibelixGridBase.eKategorieModus.EditNurMitte, false, false);

            //=== Daten laden wenn Edit
            if (clsEdit.Edit)
            {
                // Edit mode reads the row with clsEdit.ID from the database.
                Title = "Budget-Eintrag bearbeiten";
                LoadBudget();
            }
            else if (clsEdit.Unplaned)
            { 
                // Unplanned mode takes the amount, Turnus and first date from clsEdit rather than
                // from the database.
                LoadUnplanned();
            }
            else
            {
                // For a new entry both pickers get their displayed date as a selection, so
                // SelectedDate.Value in SaveBudget has a value.
                dtErstmalig.SelectedDate = dtErstmalig.DisplayDate;
                dtLetztmalig.SelectedDate = dtLetztmalig.DisplayDate;
            }

            //=== Toolbars Unten
            tbUnten.Add("_OK", "ok");
            // The keys "ok" and "cancel" are the values tbUnten_Click switches on.
            tbUnten.Add("_Abbrechen", "cancel");
        }

        //--------------------------------------------------------------

        private void grdKat_GridLoaded()
        {
            // A KatID of 0 means no category yet, so nothing is selected.
            if (clsEdit.KatID > 0 && !bKatSelected)
            {
                bKatSelected = true;
                grdKat.SelectKategorie(clsEdit.KatID);
            }
        }

        //--------------------------------------------------------------

        private void FillTurnusCombo()
        {
            // The item order matters: index 0 is treated as one-time and the last index as
            // individual throughout the dialog, and GetTurnusAsLong maps the other indexes to
            // stored Turnus values.
            cboTurnus.Items.Add(@"einmalig");
            cboTurnus.Items.Add(@"jeden Monat");
            cboTurnus.Items.Add(@"jedes Quartal");
            cboTurnus.Items.Add(@"jedes Halbjahr");
            cboTurnus.Items.Add(@"jedes Jahr");
            cboTurnus.Items.Add(@"Individuell");

            // Starts on the one-time entry.
            cboTurnus.SelectedIndex = 0;
        }

        //---------------------------------------------------------------

        private void FillAlleMonateCombo()
        {
            int i;
            int nStart = 0;          // erster Monat im Combo
            int nSchritt = 0;          // Schritt der Liste im Combo

            cboAlleMonate.Items.Clear();

            // Each periodic Turnus lists the months from nStart in steps of nSchritt, below 12.
            // Monthly gives 1 to 11, quarterly gives 3, 6 and 9, half-yearly gives 6 only, and
            // yearly or individual (start 12) adds no items.
            switch (cboTurnus.SelectedIndex)
            {
                case 0:         // Einmalig
                    // One-time entries have no adjustment, so the controls are disabled and the
                    // month list stays empty.
                    EnableAnpassung(false);
                    return;
                case 1:         // jeden Monat
                    EnableAnpassung(true);
                    nStart = 1;
                    nSchritt = 1;
                    break;
                case 2:         // jedes Quartal
                    EnableAnpassung(true);
                    nStart = 3;
                    nSchritt = 3;
                    break;
                case 3:         // jedes Halbjahr
                    EnableAnpassung(true);
                    nStart = 6;
                    nSchritt = 6;
                    break;
                case 4:         // jedes Jahr
                    EnableAnpassung(true);
                    nStart = 12;
                    nSchritt = 12;
                    break;
                default:        // Individuell
                    EnableAnpassung(true);
                    nStart = 12;
                    nSchritt = 12;
                    break;
            }

            i = nStart;
            while (i < 12)
            {
                cboAlleMonate.Items.Add(i.ToString());
                i += nSchritt;
            }

            // Preselects the first listed month.
            cboAlleMonate.SelectedIndex = 0;
        }

        //---------------------------------------

        /// <summary>
        /// Alle Konntrollen auf bEnb setzen
        /// </summary>
        /// <param name="bEnb"></param>
        private void EnableAnpassung(bool bEnb)
        {
            lblAlle.IsEnabled = bEnb;
            txtAnpassung.IsEnabled = bEnb;
            cboPcnt.IsEnabled = bEnb;
            cboZuAb.IsEnabled = bEnb;
            cboAlleMonate.IsEnabled = bEnb;
            txtAnzahl.IsEnabled = bEnb;
            cboEinheit.IsEnabled = bEnb;
            cboPcnt.IsEnabled = bEnb;
            cboZuAb.IsEnabled = bEnb;
        }

        //-----------------------------------------

        private void LoadBudget()
        {
            // Reads the single row for clsEdit.ID; if none is found, the form keeps its defaults.
            RecordSet rs = new RecordSet("select * from Planung where ID = " + clsEdit.ID.ToString(), User.Db);
            try
            {
                rs.MoveFirst();
                if (rs.EOF == false)
                {
                    // KatID is stored first because the zero-amount branch below looks up the
                    // category by it.
                    clsEdit.KatID = rs.GetLong("KatID");

                    txtBetrag.Text = MibelixProcs.FormatBetragOut(rs.GetValue("Betrag"));
                    clsEdit.Betrag = txtBetrag.Text;
                    // The sign of the stored amount picks the radio button: positive means income,
                    // negative means expense, and zero falls back to the category's Einnahme flag.
                    double d = MibelixProcs.BetragWert(txtBetrag.Text);
                    if (d > 0)
                    {
                        rbEin.IsChecked = true;
                        rbAus.IsChecked = false;
                    }
                    else if (d == 0)
                    {
                        rbEin.IsChecked = User.Kategorien.ItemById(clsEdit.KatID).Einnahme;
                        rbAus.IsChecked = !rbEin.IsChecked;
                    }
                    else
                    {
                        rbAus.IsChecked = true;
                        rbEin.IsChecked = false;
                    }

                    // Maps the stored Turnus value to a combo index; index 0, one-time, then runs
                    // the adjustment handler to match the controls to the checkbox.
                    cboTurnus.SelectedIndex = clsSammel.GetTurnusAsLong_Budget(rs.GetLong("Turnus"));
                    if (cboTurnus.SelectedIndex == 0) chkAnpassung_Click(null, null);
                    // An empty first date is shown as today.
                    if (rs.GetValue("Erstmals") == "") dtErstmalig.DisplayDate = DateTime.Now;
                    else dtErstmalig.DisplayDate = MibelixProcs.ConvHbci2Date(rs.GetValue("Erstmals"));
                    dtErstmalig.SelectedDate = dtErstmalig.DisplayDate;

                    String s = rs.GetValue("Letztmals");
                    // SaveBudget writes "0" when no end date is chosen, so both "" and "0" are
                    // read as open-ended. The box is then unchecked and the date picker disabled
                    // through the click handler.
                    if (s == "" || s == "0")
                    {
                        chkLetztmals.IsChecked = false;
                        dtLetztmalig.DisplayDate = DateTime.Now;
                        chkLetztmals_Click(null, null);
                    }
                    else
                    {
                        chkLetztmals.IsChecked = true;
                        dtLetztmalig.DisplayDate = MibelixProcs.ConvHbci2Date(s);
                        dtLetztmalig.IsEnabled = true;
                    }
                    dtLetztmalig.SelectedDate = dtLetztmalig.DisplayDate;

                    clsEdit.Anpassung = rs.GetValue("Anpassung");
                    clsEdit.Individuell = rs.GetValue("Individuell");
                    txtNotizen.Text = rs.GetValue("Notiz");
                    // Called directly to set the labels and enable states for the loaded Turnus.
                    // It runs before the adjustment is parsed, so a valid stored adjustment
                    // re-checks the box that this handler clears for one-time entries.
                    cboTurnus_SelectionChanged(null, null);

                    //=== Anpassung ==================
                    String[] s1;

                    if (clsEdit.Anpassung.Trim() != "")
                    {
                        // The stored adjustment has five tab-separated fields: value text, cboPcnt
                        // index, cboZuAb index, count text and cboEinheit index, the same order
                        // SaveBudget writes. Any other field count leaves the adjustment
                        // unchecked.
                        s1 = clsEdit.Anpassung.Split('\t');
                        if (s1.Length == 5)
                        {
                            int nWert = 0;

                            chkAnpassung.IsChecked = true;
                            txtAnpassung.Text = s1[0];

                            // A field that is not a number selects index 0 instead of throwing.
                            cboPcnt.SelectedIndex = int.TryParse(s1[1],out nWert) ? nWert : 0;
                            cboZuAb.SelectedIndex = int.TryParse(s1[2],out nWert) ? nWert : 0;
                            txtAnzahl.Text = s1[3];
                            cboEinheit.SelectedIndex = int.TryParse(s1[4],out nWert) ? nWert : 0;
                        }
                    }

                    // Enables or disables the adjustment controls to match the final checkbox
                    // state.
                    EnableAnpassung((bool)chkAnpassung.IsChecked);
                }

            }
            finally
            {
                // The finally block releases the record set even when reading throws.
                rs?.Dispose();
            }
        }

        //------------------------------------------

        private void LoadUnplanned()
        {
            // The amount held in clsEdit is formatted like a stored amount, and its sign picks the
            // radio button as in LoadBudget.
            txtBetrag.Text = MibelixProcs.FormatBetragOut(clsEdit.Betrag);
            double d = MibelixProcs.BetragWert(txtBetrag.Text);
            if (d > 0)
                rbEin.IsChecked = true;
            else
            {
                if (d == 0)
                {
                    rbEin.IsChecked = User.Kategorien.ItemById(clsEdit.KatID).Einnahme;
                }
                else
                    rbAus.IsChecked = true;
            }
            // clsEdit.Turnus goes through the same mapping as the stored Turnus in LoadBudget.
            cboTurnus.SelectedIndex = clsSammel.GetTurnusAsLong_Budget(clsEdit.Turnus);
            if (cboTurnus.SelectedIndex == 0) chkAnpassung_Click(null, null);
            dtErstmalig.DisplayDate = clsEdit.DatErst;
            dtErstmalig.SelectedDate = dtErstmalig.DisplayDate;
        }

        //---------------------------------------------------------

        /// <summary>
        /// neues Budget speichern bzw. ändern
        /// </summary>
        /// <returns></returns>
        private bool Save()
        {
            // Nothing is written unless Plausi passes, which includes the user confirming any
            // warnings.
            if (!Plausi()) return false;
            // Edit mode updates the existing row by ID; otherwise a row is inserted or a
            // zero-amount row is reused.
            return clsEdit.Edit ? ChangeBudget() : SaveBudget();
        }

        //---------------------------------------------------------

        /// <summary>
        /// Pruefung ob ein Budget-Plan gespeichert werden kann
        /// <para> Wenn ja : return true </para>
        /// <para> Wenn nein : return false </para>
        /// </summary>
        /// <returns></returns>
        private bool Plausi()
        {
            List<String> lstError = new List<string>();
            List<String> lstWarning = new List<string>();
            // A zero amount is normally an error, with two exceptions: editing a top-level
            // category (ParentID 0) that has subdivided entries, or the individual Turnus with
            // schedule data already present.
            if (MibelixProcs.BetragWert(txtBetrag.Text) == 0)
            {
                if (clsEdit.Edit && User.Kategorien.ItemById(clsEdit.KatID).ParentID == 0 && clsBudget.HasUntergegliedeteEinträge(clsEdit.KatID))
                {
                    // im Bearbeiten-Modus mit untergliederten Einträgen ist Betrag 0 erlaubt
                }
                else
                {
                    // Individual Turnus with an empty Individuell string still needs an amount,
                    // because the amount box is disabled and no schedule exists yet.
                    if(cboTurnus.SelectedIndex != cboTurnus.Items.Count-1 || clsEdit.Individuell == "")
                    {
                        lstError.Add("Bitte geben Sie einen Betrag ein!");
                        // Focus is set for each error in turn, so the last failing field ends up
                        // with the focus.
                        txtBetrag.Focus();
                    }
                }
            }
            // KatID stays 0 until a category is clicked or loaded.
            if (clsEdit.KatID == 0)
            {
                lstError.Add("Bitte wählen Sie eine Kategorie aus!");
            }
            // Past end dates only warn, so the user can still save.
            if ((bool) chkLetztmals.IsChecked && dtLetztmalig.SelectedDate < DateTime.Now)
            {
                lstWarning.Add("Datum >Letztmalig< ist in der Vergangenheit!");
            }
            if ((bool) chkAnpassung.IsChecked)
            {
                if (txtAnpassung.Text.Trim() == "")
                {
                    lstError.Add("Bitte geben Sie einen Anpassungswert ein!");
                    txtAnpassung.Focus();
                }
                if (txtAnzahl.Text.Trim() == "")
                {
                    lstError.Add("Bitte geben Sie einen Zeitraum für die Anpassung ein!");
                    txtAnzahl.Focus();
                }
            }

            string sFrage = "";
            // Errors take precedence: all of them are shown together and saving stops, and
            // warnings are only offered when there are no errors.
            if (lstError.Count > 0)
            {
                for (int i = 0; i < lstError.Count; i++)
                {
                    sFrage = sFrage + lstError[i] + Environment.NewLine;
                }
                MessageBox.Show(sFrage, "Fehler", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            else if (lstWarning.Count > 0)
            {
                for (int i = 0; i < lstWarning.Count; i++)
                {
                    sFrage = sFrage + lstWarning[i] + Environment.NewLine;
                }
                sFrage = sFrage + Environment.NewLine + "Möchten Sie diese Budget-Plan trotzdem speichern?";
                // Anything other than Yes cancels the save.
                if (MessageBox.Show(sFrage, "Fehler", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    return false;
            }
            return true;
        }

        //------------------------------------------------

        /// <summary>
        /// neues Budget speichern
        /// </summary>
        /// <returns></returns>
        private bool SaveBudget()
        {
            try
            {
                double dBetrag = 0;
                String sAnpassung = "";
                // A zero-amount row for the same category is reused instead of adding a second
                // row; 0 means none was found and a new row is added.
                int nID = HasNullEintrag();
                String sSQL = (nID == 0) ? "Select * from Planung" : "Select * from Planung where ID = " + nID.ToString();
                // A subcategory calls AddParentIfNeeded before the row is written.
                if (User.Kategorien.ItemById(clsEdit.KatID).ParentID != 0)
                    clsBudget.AddParentIfNeeded(clsEdit.KatID, false);
                using (RecordSet rs = new RecordSet(sSQL, User.Db))
                {
                    // The amount is stored unsigned here and the sign comes from the radio
                    // buttons. For example, 50 with expense selected is stored as "-50". If
                    // parsing fails, dBetrag stays 0.
                    double.TryParse(txtBetrag.Text, out dBetrag);
                    dBetrag = Math.Abs(dBetrag);

                    if (nID == 0)
                    {
                        rs.AddNew();
                        // The new ID is the highest existing ID plus one.
                        nID = clsDb.FindLastID("Planung") + 1;
                        rs.SetLong("ID", nID);
                    }

                    rs.SetLong("Typ", 0);
                    rs.SetLong("status", 0);
                    rs.SetLong("KatID", clsEdit.KatID);
                    rs.SetLong("KontoID", 0);
                    // Every Turnus except the last one clears Individuell, so a schedule from the
                    // individual dialog is dropped when another Turnus is chosen.
                    if (cboTurnus.SelectedIndex != cboTurnus.Items.Count-1)
                    {
                        rs.SetLong("Turnus", clsSammel.GetTurnusAsLong(cboTurnus.SelectedIndex, false)); // Turnus
                        rs.SetValue("Betrag", (bool)rbEin.IsChecked ? dBetrag.ToString() : "-" + dBetrag.ToString());
                        clsEdit.Individuell = "";
                    }
                    else
                    {
                        // Individual rows store the marker 999 and only a sign as Betrag; the
                        // amounts live in the Individuell text.
                        rs.SetLong("Turnus", 999); // individuell
                        rs.SetValue("Betrag",(bool)rbEin.IsChecked ? "+" : "-");
                    }
                    // ZeitEinheit is the zero-based month of the first date, for example 2 for
                    // March.
                    rs.SetLong("ZeitEinheit", dtErstmalig.SelectedDate.Value.Month - 1);
                    rs.SetValue("Erstmals", MibelixProcs.ConvDate2Hbci(dtErstmalig.SelectedDate.Value));
                    // "0" marks an open end, which LoadBudget reads back as an unchecked box.
                    rs.SetValue("Letztmals", (bool) chkLetztmals.IsChecked ? MibelixProcs.ConvDate2Hbci(dtLetztmalig.SelectedDate.Value) : "0");
                    if ((bool) chkAnpassung.IsChecked)
                    {
                        // Written in the five-field tab-separated order that LoadBudget splits; an
                        // unchecked adjustment stores an empty string.
                        sAnpassung = txtAnpassung.Text + "\t" + cboPcnt.SelectedIndex + "\t" + cboZuAb.SelectedIndex + "\t" + txtAnzahl.Text + "\t" + cboEinheit.SelectedIndex;
                    }
                    rs.SetValue("Anpassung",sAnpassung);
                    rs.SetValue("Individuell", clsEdit.Individuell);
                    rs.SetValue("Notiz", txtNotizen.Text);

                    rs.Update();
                }

            }
            catch (Exception e)
            {
                // Any database error is shown and reported as false, so tbUnten_Click keeps the
                // dialog open.
                MessageBox.Show(clsSammel.MB_FEHLER + e.ToString(), "SaveBudget", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        //------------------------------

        /// <summary>
        /// vorhandenes Budget ändern
        /// </summary>
        /// <returns></returns>
        private bool ChangeBudget()
        {
            try
            {
                double dBetrag = 0;
                String sAnpassung = "";

                // If the row no longer exists, nothing is written and the method still returns
                // true.
                using (RecordSet rs = new RecordSet("Select * from Planung where ID = " + clsEdit.ID.ToString(), User.Db))
                {

                    rs.MoveFirst();
                    if (rs.EOF == false)
                    {
                        double.TryParse(txtBetrag.Text, out dBetrag);
                        dBetrag = Math.Abs(dBetrag);

                        rs.SetLong("KatID", clsEdit.KatID);
                        rs.SetLong("KontoID", 0);
                        // A zero amount on a non-individual Turnus resets the row to an empty
                        // plan: amount "0", Turnus -2, Zeiteinheit -1 and no dates. Such rows are
                        // the ones HasNullEintrag finds for reuse. Anpassung and Individuell are
                        // left as they were.
                        if (MibelixProcs.BetragWert(txtBetrag.Text) == 0 && cboTurnus.SelectedIndex != cboTurnus.Items.Count-1)
                        {
                            rs.SetValue("Betrag","0");
                            rs.SetLong("Turnus",-2);
                            rs.SetLong("Zeiteinheit",-1);
                            rs.SetValue("Erstmals","0");
                            rs.SetValue("Letztmals","0");
                        }
                        else
                        {
                            // This branch matches SaveBudget's handling of Turnus, sign, dates and
                            // adjustment.
                            if (cboTurnus.SelectedIndex != cboTurnus.Items.Count-1)
                            {
                                rs.SetLong("Turnus", clsSammel.GetTurnusAsLong(cboTurnus.SelectedIndex, false)); // Turnus
                                rs.SetValue("Betrag", (bool)rbEin.IsChecked ? dBetrag.ToString() : "-" + dBetrag.ToString());
                                clsEdit.Individuell = "";
                            }
                            else
                            {
                                rs.SetLong("Turnus", 999); // individuell
                                rs.SetValue("Betrag", (bool)rbEin.IsChecked ? "+" : "-");
                            }

                            rs.SetLong("ZeitEinheit", dtErstmalig.SelectedDate.Value.Month - 1);
                            rs.SetValue("Erstmals", MibelixProcs.ConvDate2Hbci(dtErstmalig.SelectedDate.Value));
                            rs.SetValue("Letztmals", (bool) chkLetztmals.IsChecked ? MibelixProcs.ConvDate2Hbci(dtLetztmalig.SelectedDate.Value) : "0");
                            if ((bool) chkAnpassung.IsChecked)
                            {
                                sAnpassung = txtAnpassung.Text + "\t" + cboPcnt.SelectedIndex + "\t" + cboZuAb.SelectedIndex + "\t" + txtAnzahl.Text + "\t" + cboEinheit.SelectedIndex;
                            }
                            rs.SetValue("Anpassung",sAnpassung);
                            rs.SetValue("Individuell", clsEdit.Individuell);
                        }
                        // The note is written in both branches.
                        rs.SetValue("Notiz", txtNotizen.Text);

                        rs.Update();
                    }
                }

            }
            catch (Exception e)
            {
                // Reported the same way as in SaveBudget, keeping the dialog open.
                MessageBox.Show(clsSammel.MB_FEHLER + e.ToString(), "ChangeBudget", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        //------------------------------------

        /// <summary>
        /// prüft ob es für die KatID einen Eintrag mit Betrag 0 gibt
        /// </summary>
        /// <returns></returns>
        private int HasNullEintrag()
        {
            // Scans all rows of the category in order and returns the ID of the first one whose
            // amount evaluates to zero, or 0 if there is none.
            using (RecordSet rs = new RecordSet("Select * from Planung where KatID = " + clsEdit.KatID.ToString(), User.Db))
            {
                rs.MoveFirst();
                while (rs.EOF == false)
                {
                    if (MibelixProcs.BetragWert(rs.GetValue("Betrag")) == 0)
                    {
                        return rs.GetLong("ID");
                    }
                    rs.MoveNext();
                }
            }
            return 0;
        }

        #endregion


        #region Ereignisse

        #region tbUnten

        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    // The dialog closes with DialogResult true only after a successful save;
                    // otherwise it stays open for corrections.
                    if (Save()) { DialogResult = true; Close(); }
                    break;
                case "cancel":
                    // Cancel closes without setting DialogResult.
                    Close();
                    break;
                default: break;
            }
        }

        #endregion

        //-----------------------------------------------------------

        private void chkLetztmals_Click(object sender, RoutedEventArgs e)
        {
            // The end date can only be edited while the box is checked.
            dtLetztmalig.IsEnabled = (bool)chkLetztmals.IsChecked;
        }

        //-------------------------------------

        private void chkAnpassung_Click(object sender, RoutedEventArgs e)
        {
            EnableAnpassung((bool)chkAnpassung.IsChecked);
        }

        //-------------------------------------

        private void cboTurnus_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            switch (cboTurnus.SelectedIndex)
            {
                case 0:         // Einmalig
                    lblErstmalig.Content = "am";
                    txtBetrag.IsEnabled = true;
                    // One-time entries have neither an end date nor an adjustment, so both are
                    // cleared and locked. The adjustment controls are only disabled if the box was
                    // checked.
                    chkLetztmals.IsChecked = false;
                    chkLetztmals.IsEnabled = false;
                    chkAnpassung.IsEnabled = false;
                    lblAnpassung.IsEnabled = false;
                    if ((bool)chkAnpassung.IsChecked) EnableAnpassung(false);
                    chkAnpassung.IsChecked = false;
                    break;
                default:
                    lblErstmalig.Content = "erstmalig";
                    txtBetrag.IsEnabled = true;
                    chkLetztmals.IsEnabled = true;
                    chkAnpassung.IsEnabled = true;
                    lblAnpassung.IsEnabled = false;
                    break;
            }
            // For the individual Turnus the amount box is locked, since Plausi and the save
            // methods take the amounts from the individual schedule.
            if (cboTurnus.SelectedIndex == cboTurnus.Items.Count - 1) txtBetrag.IsEnabled = false;
        }

        //------------------------------------

        private void btnIndividuell_Click(object sender, RoutedEventArgs e)
        {
            // The individual-schedule dialog edits a copy based on clsEdit and returns it as Data
            // only when confirmed.
            frmBudgetIndividuell frm = new frmBudgetIndividuell(clsEdit);
            frm.ShowDialog();
            if ((bool) frm.DialogResult)
            {
                clsEdit = frm.Data;
                // Selecting the last entry marks the Turnus as individual and, through the
                // selection handler, disables the amount box.
                cboTurnus.SelectedIndex = cboTurnus.Items.Count - 1;
            }
        }

        //-------------------------

        private void grdKat_GridClicked(int Row, int ID)
        {
            // Stores the category and resets income or expense from that category's Einnahme flag,
            // overriding any earlier manual choice.
            clsEdit.KatID = ID;
            bool bIst = User.Kategorien.ItemById(ID).Einnahme;
            rbEin.IsChecked = bIst;
            rbAus.IsChecked = !bIst;
        }

        //-------------------------

        private void txtBetrag_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Keys that DoPreviewKeyDown handles are swallowed; otherwise CheckIsNumber decides
            // whether to block the key.
            if (clsBudget.DoPreviewKeyDown(sender, e))
            {
                e.Handled = true;
                return;
            }
            var txt = (Controls.MibelixTextBox)sender;
            e.Handled = clsBudget.CheckIsNumber(txt.Text, e.Key, e, true);
        }
        
        //-------------------------

        private void txtAnzahl_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (clsBudget.DoPreviewKeyDown(sender, e))
            {
                e.Handled = true;
                return;
            }
            var txt = (Controls.MibelixTextBox)sender;
            // Same filter as the amount box, but with false as the last argument of CheckIsNumber.
            e.Handled = clsBudget.CheckIsNumber(txt.Text, e.Key, e, false);
        }

        //-----------------------

        private void txtBetrag_LostFocus(object sender, RoutedEventArgs e)
        {
            // Normalises the typed amount into the display format when the box loses focus.
            txtBetrag.Text = MibelixProcs.FormatBetragOut(txtBetrag.Text);
        }

        //---------------------

        private void txtAnpassung_LostFocus(object sender, RoutedEventArgs e)
        {
            // The adjustment value is formatted like an amount.
            txtAnpassung.Text = MibelixProcs.FormatBetragOut(txtAnpassung.Text);
        }

        private void MibelixFormBase_Loaded(object sender, RoutedEventArgs e)
        {

        }


        #endregion
    }
}
