/*
 * A WPF dialog that edits a transaction search object (MibelixUmsSuche) and can store it as a
 * named filter template in the database. A constructor creates or receives the search, and Init
 * builds the category tree, marking menu and account list, then copies the search into the
 * controls through FillForm; the Db setter must be assigned afterwards to load templates and
 * account groups. The mbLoaded flag keeps change handlers from writing back into the search while
 * code fills controls. On OK, control values are copied back, the date range is derived from the
 * chosen period mode, a header text is built, the template is optionally saved and expander states
 * are persisted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.Grids
{
    /// <summary>
    /// Interaction logic for frmUmsFilter.xaml
    /// </summary>
    public partial class frmUmsFilter : Window
    {
        /// <summary>
        /// The search being edited. Picking a template or "keine" replaces it with a new object, so
        /// after that the instance handed to the constructor no longer receives edits; read
        /// UmsSuche after the dialog closes.
        /// </summary>
        private Mibelix.Banco.Grids.MibelixUmsSuche mSuche;
        private const int DAT_TYP_UMSFILTER = 8;
        private string mSuchHeader = "";
        /// <summary>
        /// Guard flag: false while controls are filled by code, so the SelectionChanged and date
        /// handlers return early instead of overwriting mSuche. Init, the Db setter and FillVorlage
        /// set it back to true at their end.
        /// </summary>
        private bool mbLoaded = false;
        private Db.Connection mDB = null;
        /// <summary>
        /// Tab-joined data string of the currently selected template, empty when "keine" is
        /// selected. Speichern compares the freshly built string against it to choose between a new
        /// row, the save-option dialog or rewriting the selected row.
        /// </summary>
        private String _Vorlage = "";
        /// <summary>
        /// Enables the account-group radio button and combo box only when the admin-settings
        /// function is allowed and the KontenGruppieren flag is set.
        /// </summary>
        private bool bGruppeAllowed = BralaLia.IsAllowed(BralaLia.mibelixFunctions.mibelixSettingsAdmin) && BralaLia.Flag.KontenGruppieren;
        /// <summary>
        /// Only chooses the placeholder text of the first entry in the account-group combo box.
        /// </summary>
        private bool bGruppe = BralaLia.IsAllowed(BralaLia.mibelixFunctions.mibelixSettingsAdmin);
        /// <summary>
        /// Heights added per open expander in ResizeAfterToggle, in the fixed order Vorlage, Suche,
        /// Zeitraum, Filter; index and expander must stay paired.
        /// </summary>
        private List<double> dExpanders = new List<double>();
        /// <summary>
        /// Set on Shift key-down and cleared on key-up in txtSuche, so txtSuche_KeyDown can tell
        /// whether Shift is held.
        /// </summary>
        private bool bShift = false;

        #region Properties

        /// <summary>
        /// Starts from an empty search. The border brush set here remains, while Init later
        /// replaces the background with the text-box colour.
        /// </summary>
        public frmUmsFilter()
        {
            InitializeComponent();
            mSuche = new MibelixUmsSuche();
            this.Background = Global.grdCustom.Hintergrund;
            this.BorderBrush = Global.grdCustom.TextFarbe;
            Init();
        }

        /// <summary>
        /// Edits the caller's search object in place until a template selection or reset swaps it
        /// for a new one.
        /// </summary>
        public frmUmsFilter(List<KontoDaten> Konten, MibelixUmsSuche umsSuche)
        {
            InitializeComponent();
            mSuche = umsSuche;
            Init();
        }

        /// <summary>
        /// Starts a new search preset with a search text and an account ID, which FillKonten and
        /// FillForm then select in the form.
        /// </summary>
        public frmUmsFilter(String Text, List<KontoDaten> Konten, int KontoID)
        {
            InitializeComponent();
            mSuche = new MibelixUmsSuche();
            mSuche.Text = Text;
            mSuche.Konto = KontoID;
            Init();
        }

        /// <summary>
        /// Must be assigned after construction; only then are templates and account groups read.
        /// FillVorlage turns mbLoaded back on at its end, so the selection made inside
        /// FillKontoGruppen fires cboKontoGruppe_SelectionChanged, which forces Gruppe to true.
        /// Saving Gruppe and KontoGruppe first and restoring them afterwards undoes that side
        /// effect.
        /// </summary>
        public Db.Connection Db
        {
            set
            {
                mDB = value;
                mbLoaded = false;
                bool bGr = mSuche.Gruppe;
                int i = mSuche.KontoGruppe;
                FillVorlage(false);
                FillKontoGruppen(i);
                mSuche.Gruppe = bGr;
                mSuche.KontoGruppe = i;
                mbLoaded = true;
            }
        }

        /// <summary>
        /// Selects the template whose displayed title equals the value; no match leaves the
        /// selection unchanged. Once mbLoaded is true, the selection change loads that template
        /// into the form through cboVorlage_SelectionChanged.
        /// </summary>
        public string Vorlage
        {
            set
            {
                foreach (ComboBoxItem item in cboVorlage.Items)
                {
                    if (item.Content.ToString() == value)
                    {
                        cboVorlage.SelectedItem = item;
                        break;
                    }
                }
            }
        }

        private void Init()
        {
            this.Owner = Global.Owner;
            this.DataContext = Global.grdCustom;

            if (!String.IsNullOrEmpty(mSuche.Bereich))
            {
                ctBereich.Bereich = mSuche.Bereich;
            }
            //Kategorien

            var oCats = new KategorieDaten();
            // Prepends an "(alle)" pseudo-category with ID -10; FillForm and grdKat_GridClicked
            // recognise the same -10, as well as 0 for "(keine)" and -2 for "(Umbuchung)".
            oCats.Name = "(alle)";
            oCats.ParentID = 0;
            oCats.ID = -10;
            oCats.Aktiv = true;
            var alleKats = new MibelixKategorien();
            alleKats.Add(oCats);
            foreach (var item in Global.gKat.Items)
            {
                alleKats.Add(item);
            }
            Global.gModus = MibelixGridBase.eModus.Umsatz;
            grdKat.Init(alleKats, MibelixGridBase.eKategorieModus.Auswahl, BralaLia.Flag.UmsKatAufklappen, false);

            // Default start date is the first of the current month: on the 17th, AddDays(-16)
            // moves back to the 1st. FillForm overwrites it when the search uses period mode 3.
            dtVon.SelectedDate = DateTime.Now.Date.AddDays(-DateTime.Now.Day + 1);
            // Order matters: FillForm looks up the stored marking among the context-menu items and
            // the stored account among the combo items, so both lists must exist before it runs.
            FillContextMenu();
            FillKonten();
            FillForm();
            rbKontoGruppe.IsEnabled = bGruppeAllowed;
            cboKontoGruppe.IsEnabled = bGruppeAllowed;

            this.Background = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.TextBox);
            grdKat.BorderBrush = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.Baumvorderzeile);
            dExpanders.Add(65);
            dExpanders.Add(135);
            dExpanders.Add(145);
            dExpanders.Add(210);
            var f = BralaLia.Setting.UmsFilterExpander;
            var e = f.Split(':');
            if (e.Length == 4)
            {
                if (e[0] == "0")
                {
                    dHVorlage_Toggle();
                }
                if (e[1] == "0")
                {
                    dHSuche_Toggle();
                }
                if (e[2] == "0")
                {
                    dHZeitraum_Toggle();
                }
                if (e[3] == "0")
                {
                    dHFilter_Toggle();
                }
            }
            // Must be set before the next two calls, because cboBetrag_SelectionChanged and
            // ResizeAfterToggle both return immediately while mbLoaded is false.
            mbLoaded = true;
            // Called directly with nulls to show or hide the amount boxes to match the index
            // FillForm selected.
            cboBetrag_SelectionChanged(null, null);
            // The keys "ok" and "cancel" are what tbUnten_Click switches on.
            tbUnten.Add("OK", "ok");
            tbUnten.Add("Abbrechen", "cancel");
            ResizeAfterToggle();
            dHVorlage.Background = BralaLia.GetPageColor(BralaLia.mibelixPages.mibelixTools);
            dHSuche.Background = BralaLia.GetPageColor(BralaLia.mibelixPages.mibelixTools);
            dHZeitraum.Background = BralaLia.GetPageColor(BralaLia.mibelixPages.mibelixTools);
            dHFilter.Background = BralaLia.GetPageColor(BralaLia.mibelixPages.mibelixTools);
        }


        public MibelixUmsSuche UmsSuche
        {
            get { return mSuche; }
            set { mSuche = value; }
        }

        /// <summary>
        /// Filled by GetHeader only when OK is pressed; empty until then.
        /// </summary>
        public String SuchHeader { get { return mSuchHeader; } }

        #endregion

        #region Events

        /// <summary>
        /// Lists active accounts with read rights and selects the one matching mSuche.Konto; if
        /// none matches, the combo has no selection.
        /// </summary>
        private void FillKonten()
        {
            Global.gKonten.Anzeige(cboKonto, true, Procs.mibelixKontoTyp.konAktive, BralaLia.mibelixRights.mibelixLesen);
            foreach (KontoDaten k in cboKonto.Items)
            {
                if (k.KontoID == mSuche.Konto)
                {
                    cboKonto.SelectedItem = k;
                    break;
                }
            }
        }

        /// <summary>
        /// Entry 0 is a placeholder with TabIndex 0; each group row follows with its Nr stored in
        /// TabIndex, which serves as the key here and in cboKontoGruppe_SelectionChanged. A group
        /// with an empty name shows its number instead.
        /// </summary>
        private void FillKontoGruppen(int KontoGruppe)
        {
            ComboBoxItem ci = new ComboBoxItem();
            if (bGruppe) ci.Content = "(alle Gruppen)";
            else ci.Content = "(ab Business-Version)";
            ci.TabIndex = 0;
            cboKontoGruppe.Items.Add(ci);
            using (var rs = new Db.RecordSet("Select * from Gruppen where typ = " + ((int)Mibelix.Banco.Controls.MibelixGrid.eGruppen.Konto).ToString(), mDB))
            {
                String s = "";
                int nr = 0;
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    nr = rs.GetLong("Nr");
                    s = rs.GetValue("Name");
                    ci = new ComboBoxItem();
                    if (!string.IsNullOrEmpty(s))
                        ci.Content = s;
                    else
                        ci.Content = nr;
                    ci.TabIndex = nr;
                    cboKontoGruppe.Items.Add(ci);
                    rs.MoveNext();
                }
            }
            // The requested group is written into the search first; if no item carries that Nr,
            // nothing is selected.
            mSuche.KontoGruppe = KontoGruppe;
            foreach (ComboBoxItem k in cboKontoGruppe.Items)
            {
                if (k.TabIndex == mSuche.KontoGruppe)
                {
                    cboKontoGruppe.SelectedItem = k;
                    break;
                }
            }
        }
        //Form mit suche füllen
        private void FillForm()
        {
            // optBereich codes: 0 named range, 1 month, 2 single day, 3 from/to. Any other value
            // leaves every period radio button as it is.
            switch (mSuche.optBereich)
            {
                case 0:
                    rbBereich.IsChecked = true;
                    if (!String.IsNullOrEmpty(mSuche.Bereich))
                        ctBereich.Bereich = mSuche.Bereich;
                    break;
                case 1:
                    rbMonth.IsChecked = true;
                    dtMonth.SelectedDate = mSuche.Von;
                    break;
                case 2:
                    rbDay.IsChecked = true;
                    dtDay.SelectedDate = mSuche.Von;
                    break;
                case 3:
                    rbVon.IsChecked = true;
                    dtVon.SelectedDate = mSuche.Von;
                    // With Heute set, the "bis" picker shows today instead of the stored end date.
                    if (mSuche.Heute)
                    {
                        rbToday.IsChecked = true;
                        dtBis.SelectedDate = DateTime.Now;
                    }
                    else
                    {
                        rbBis.IsChecked = true;
                        dtBis.SelectedDate = mSuche.Bis;
                    }
                    ctBereich.Bereich = Controls.MibelixBereich.eBereich.Bereich.ToString();
                    break;
            }

            //Suchen
            txtSuche.Text = mSuche.Text;
            // These search values are stored as plain combo indexes, so the order of the items in
            // the layout defines their meaning.
            cboSuche.SelectedIndex = mSuche.optText;
            txtUndOder.Text = mSuche.Text2;
            cboFeld.SelectedIndex = mSuche.Felder;

            // The special category IDs get fixed texts; any other ID is looked up by name in
            // Global.gKat.
            if (mSuche.Kategorie == 0) txtKategorie.Text = "(keine)";
            else if (mSuche.Kategorie == -2) txtKategorie.Text = "(Umbuchung)";
            else if (mSuche.Kategorie == -10) txtKategorie.Text = "(alle)";
            else txtKategorie.Text = Global.gKat.NameByID(mSuche.Kategorie);
            chkUnterKats.IsChecked = mSuche.UnterKats;
            // Restores the marking by finding the menu item whose header equals the stored
            // Markierung text and running its click handler, which also sets the text box, its
            // background and, where it applies, mSuche.Flag. Separators are skipped by the type
            // check.
            foreach (Object o in txtMarkierung.ContextMenu.Items)
            {
                if (o is MenuItem)
                {
                    MenuItem m = o as MenuItem;
                    if (m.Header.ToString() == mSuche.Markierung)
                    {
                        Aktion_Clicked(m, null);
                        break;
                    }
                }
            }

            // Indexes above 2 are the amount modes that need typed values (3 from/to, 4 first box
            // only, 5 second box only, as set up in cboBetrag_SelectionChanged).
            cboBetrag.SelectedIndex = mSuche.Betrag;
            if (mSuche.Betrag > 2)
            {
                txtBetrag1.Text = mSuche.Betrag1.ToString();
                txtBetrag2.Text = mSuche.Betrag2.ToString();
            }
            cboSteuer.SelectedIndex = mSuche.Steuer;
            chkUnread.IsChecked = mSuche.NurUngelesen;
            chkDatei.IsChecked = mSuche.NurDatei;
            chkLast.IsChecked = mSuche.NurLastschrift;
            chkAusw.IsChecked = mSuche.NurNotAuswertung;
            rbKonto.IsChecked = !mSuche.Gruppe;
            rbKontoGruppe.IsChecked = mSuche.Gruppe;
            // An account ID of 0 or less falls back to the first entry of the account list.
            if (mSuche.Konto > 0)
            {
                foreach (KontoDaten k in cboKonto.Items)
                {
                    if (k.KontoID == mSuche.Konto)
                    {
                        cboKonto.SelectedItem = k;
                        break;
                    }
                }
            }
            else cboKonto.SelectedIndex = 0;

            //Vorlagen
            cboVorlage.SelectedIndex = mSuche.Vorlage;
        }

        /// <summary>
        /// Lists rows of Daten with Typ 20. Each item keeps the title as content, the stored data
        /// string in Tag and the row ID in TabIndex, which delete and update use. Entry 0, "keine",
        /// has an empty Tag.
        /// </summary>
        private void FillVorlage(bool bSelNull = false)
        {
            using (var rs = new Db.RecordSet("Select * from Daten where Typ = " + 20.ToString(), mDB))
            {
                mbLoaded = false;
                cboVorlage.Items.Clear();
                ComboBoxItem ci = new ComboBoxItem();
                ci.Content = "keine";
                ci.Tag = "";
                ci.TabIndex = 0;
                cboVorlage.Items.Add(ci);
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    ci = new ComboBoxItem();
                    ci.Content = rs.GetValue("Titel");
                    ci.Tag = rs.GetValue("Daten");
                    ci.TabIndex = rs.GetLong("ID");
                    cboVorlage.Items.Add(ci);
                    rs.MoveNext();
                }
            }
            // bSelNull is true after a template was deleted and then selects "keine"; otherwise
            // the search's stored template index is restored. mbLoaded is still off at this point,
            // so the selection does not reset or reload the form.
            btnVorlage.IsEnabled = false;
            if (bSelNull)
            {
                cboVorlage.SelectedIndex = 0;
                btnVorlage.IsEnabled = true;
            }
            else cboVorlage.SelectedIndex = mSuche.Vorlage;
            mbLoaded = true;
        }

        #endregion

        #region Toolbar

        /// <summary>
        /// "cancel" and unknown keys fall straight through to Close. Handlers such as the date,
        /// account and field ones write into mSuche while the user edits, so cancelling does not
        /// undo those changes; callers should check DialogResult.
        /// </summary>
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    mSuche.BereichControl = ctBereich;
                    mSuche.Bereich = ctBereich.Bereich;
                    // BereichNummer 99 marks that no named range is in use.
                    if (rbBereich.IsChecked.Value)
                        mSuche.BereichNummer = ctBereich.BereichNumber;
                    else
                        mSuche.BereichNummer = 99;

                    // Search texts are upper-cased, trimmed and stripped of single quotes; the
                    // second text counts only while its box is enabled, otherwise it is stored
                    // empty.
                    mSuche.Text = txtSuche.Text.ToUpper().Trim();
                    if (txtUndOder.IsEnabled) mSuche.Text2 = txtUndOder.Text.ToUpper().Trim();
                    else mSuche.Text2 = "";
                    mSuche.Text = mSuche.Text.Replace("'", "");
                    mSuche.Text2 = mSuche.Text2.Replace("'", "");
                    mSuche.optText = cboSuche.SelectedIndex;
                    mSuche.Betrag = cboBetrag.SelectedIndex;
                    // A failed amount check returns before Close, so the dialog stays open with
                    // focus on the first amount box.
                    if (mSuche.Betrag > 2) if (!Plausi()) return;
                    mSuche.Steuer = cboSteuer.SelectedIndex;
                    mSuche.NurUngelesen = chkUnread.IsChecked.Value;
                    mSuche.NurDatei = chkDatei.IsChecked.Value;
                    mSuche.NurLastschrift = chkLast.IsChecked.Value;
                    mSuche.NurNotAuswertung = chkAusw.IsChecked.Value;
                    // The radio buttons decide here, overriding whatever Gruppe the account and
                    // group combo handlers last set.
                    mSuche.Gruppe = rbKontoGruppe.IsChecked.Value;
                    if (mSuche.optBereich == 0)
                    {
                        mSuche.Von = ctBereich.DatumVonAsDate;
                        mSuche.Bis = ctBereich.DatumBisAsDate;
                    }
                    else if (mSuche.optBereich == 1)
                    {
                        // Whole month of the picked date. For example 2024-02-17 gives Von 02-01.
                        // Bis is the last day of that month, which is 02-29.
                        DateTime d = dtMonth.SelectedDate.Value;
                        mSuche.Von = new DateTime(d.Year, d.Month, 1);
                        mSuche.Bis = new DateTime(d.Year, d.Month, DateTime.DaysInMonth(d.Year, d.Month));
                    }
                    else if (mSuche.optBereich == 2)
                    {
                        // Single-day mode uses the picked date as both start and end.
                        mSuche.Von = dtDay.SelectedDate.Value;
                        mSuche.Bis = dtDay.SelectedDate.Value;
                    }
                    else if (mSuche.optBereich == 3)
                    {
                        mSuche.Von = dtVon.SelectedDate.Value;
                        mSuche.Bis = dtBis.SelectedDate.Value;
                        // A start after the end collapses the range: Von 10 March with Bis 5 March
                        // gives Von and Bis both 10 March.
                        if (mSuche.Von > mSuche.Bis) mSuche.Bis = mSuche.Von;
                        mSuche.Heute = rbToday.IsChecked.Value;
                    }
                    mSuche.Markierung = txtMarkierung.Text;
                    mSuche.UnterKats = chkUnterKats.IsChecked.Value;

                    mSuche.IsNurZeitraum();
                    // Runs after every value is written back, because the header reads
                    // mSuche.Kategorie and the flags.
                    GetHeader();
                    // A failed or cancelled save returns before Close, leaving the dialog open.
                    if (chkVorlage.IsChecked.Value)
                    {
                        if (!Speichern()) return;
                    }
                    this.DialogResult = true;
                    // Builds the "1:0:1:1" string that Init reads on the next open; 1 means open.
                    string sExpander = dHVorlage.IsOpen ? "1" : "0";
                    sExpander += dHSuche.IsOpen ? ":1" : ":0";
                    sExpander += dHZeitraum.IsOpen ? ":1" : ":0";
                    sExpander += dHFilter.IsOpen ? ":1" : ":0";
                    BralaLia.Setting.UmsFilterExpander = sExpander;
                    break;
                case "cancel":
                    break;
                default:
                    break;
            }
            Close();
        }

        /// <summary>
        /// Each part ends with " - ", and the last two characters are cut at the end. Example:
        /// expenses with tax relevance gives "Ausgaben - steuer-relevant - ", which becomes
        /// "Ausgaben - steuer-relevant ".
        /// </summary>
        private void GetHeader()
        {
            mSuchHeader = "";
            switch (cboBetrag.SelectedIndex)
            {
                case 1:
                    mSuchHeader = "Ausgaben - ";
                    break;
                case 2:
                    mSuchHeader = "Einnahmen - ";
                    break;
            }
            switch (cboSteuer.SelectedIndex)
            {
                case 1:
                    mSuchHeader += "nicht steuer-relevant - ";
                    break;
                case 2:
                    mSuchHeader += "steuer-relevant - ";
                    break;
            }
            // The marking text is added even for "(alle)" or "(keine)", because Aktion_Clicked
            // always fills the box with the item's header.
            if (txtMarkierung.Text != "") mSuchHeader += txtMarkierung.Text + " - ";
            // Any non-zero category adds its text, including the "(alle)" pseudo-category -10.
            if (mSuche.Kategorie != 0) mSuchHeader += txtKategorie.Text + " - ";
            if (mSuche.NurUngelesen) mSuchHeader += "ungelesene Umsätze - ";
            if (mSuche.NurDatei) mSuchHeader += "nur Umsätze mit Datei - ";

            if (mSuchHeader.Length > 1) mSuchHeader = mSuchHeader.Substring(0, mSuchHeader.Length - 2);
        }

        /// <summary>
        /// Both amounts are parsed for every mode above 2, but only mode 3 checks their order;
        /// equal values pass.
        /// </summary>
        private bool Plausi()
        {
            mSuche.Betrag1 = MibelixProcs.BetragWert(txtBetrag1.Text);
            mSuche.Betrag2 = MibelixProcs.BetragWert(txtBetrag2.Text);
            if (mSuche.Betrag == 3)
            {
                if (mSuche.Betrag1 <= mSuche.Betrag2) return true;
                else
                {
                    MessageBox.Show("Den Betrag 'von' ist grösser den Betrag 'bis'!", "Betrag von - bis", MessageBoxButton.OK, MessageBoxImage.Warning);
                    txtBetrag1.Focus();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false to keep the dialog open when there is no name, the user declines an
        /// overwrite or cancels the option dialog.
        /// </summary>
        private bool Speichern()
        {
            if (string.IsNullOrEmpty(txtVorlage.Text))
            {
                txtVorlage.Focus();
                MessageBox.Show("Bitte geben Sie der zu speichernden Vorlage einen Namen ein!", "Vorlage speichern");
                return false;
            }
            // The order of these 23 entries is the stored template format, tab-joined below;
            // moving, adding or removing one changes how every saved row lines up.
            List<String> tmpTxt = new List<String>();                
            mSuche.Vorlage = cboVorlage.SelectedIndex;
            tmpTxt.Add(mSuche.optBereich.ToString());
            tmpTxt.Add(mSuche.BereichNummer.ToString());
            tmpTxt.Add(MibelixProcs.ConvDate2Hbci(mSuche.Von));
            tmpTxt.Add(MibelixProcs.ConvDate2Hbci(mSuche.Bis));
            tmpTxt.Add(mSuche.Text);
            tmpTxt.Add(mSuche.Text2);
            tmpTxt.Add(mSuche.optText.ToString());
            tmpTxt.Add(mSuche.Felder.ToString());
            tmpTxt.Add(mSuche.Konto.ToString());
            tmpTxt.Add(mSuche.KontoGruppe.ToString());
            tmpTxt.Add(mSuche.Gruppe ? "1" : "0");
            tmpTxt.Add(mSuche.Kategorie.ToString());
            tmpTxt.Add(mSuche.Markierung.ToString());
            tmpTxt.Add(mSuche.Betrag.ToString());
            tmpTxt.Add(mSuche.Betrag1.ToString());
            tmpTxt.Add(mSuche.Betrag2.ToString());
            tmpTxt.Add(mSuche.Steuer.ToString());
            tmpTxt.Add(mSuche.NurUngelesen ? "1" : "0");
            tmpTxt.Add(mSuche.NurDatei ? "1" : "0");
            tmpTxt.Add(mSuche.NurLastschrift ? "1" : "0");
            tmpTxt.Add(mSuche.NurNotAuswertung ? "1" : "0");
            tmpTxt.Add(mSuche.UnterKats ? "1" : "0");
            tmpTxt.Add(mSuche.Heute ? "1" : "0");
            String sDaten = String.Join("\t", tmpTxt);
            String sSql = "Select * from Daten ";
            bool bNew = false, bUpd = false;
            var cbi = cboVorlage.SelectedItem as ComboBoxItem;
            int iRef = 0;
            string sName = "";
            // If the data equals the loaded template, no flag is set, iRef stays 0 and the
            // selected row is rewritten by its ID with the same data.
            if (sDaten != _Vorlage)
            {
                // No template is loaded, so the data goes into a new row under the typed name. An
                // existing template with the same name turns this into an overwrite of that row's
                // ID after the user confirms.
                if (String.IsNullOrEmpty(_Vorlage))
                {
                    bNew = true;
                    String sUserName = txtVorlage.Text.Trim();
                    if (string.IsNullOrEmpty(sUserName)) return false;

                    int iUsrFiltID = VorlageExists(sUserName);
                    if (iUsrFiltID > 0)
                    {
                        if (MessageBox.Show("Eine Vorlage mit dem Namen " + sUserName + " existiert bereits.\r\nMöchten Sie diese überschreiben ? ", "Vorlage speichern", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return false;
                        bNew = false;
                        bUpd = true;
                        iRef = iUsrFiltID;
                    }
                    sName = sUserName;
                }
                else
                {
                    // A loaded template was changed: Option 0 overwrites the selected template;
                    // any other option saves under a new name, with the same duplicate-name check
                    // as above.
                    frmVorlageSave f = new frmVorlageSave(cboVorlage.SelectedIndex > 0);
                    f.ShowDialog();
                    if ((bool)f.DialogResult)
                    {
                        if (f.Option == 0)
                        {
                            bUpd = true;
                            bNew = false;
                        }
                        else
                        {
                            sName = f.SaveName;
                            bNew = true;
                            if (string.IsNullOrEmpty(sName))
                                return false;
                            int iUsrFiltID = VorlageExists(sName);
                            if (iUsrFiltID > 0)
                            {
                                if (MessageBox.Show("Eine Vorlage mit dem Namen " + sName + " existiert bereits.\r\nMöchten Sie diese überschreiben ? ", "Vorlage speichern", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return false;
                                bNew = false;
                                bUpd = true;
                                iRef = iUsrFiltID;
                            }
                        }
                    }
                    else return false;
                }
            }

            // A new row opens the set with "where ID = 0", which is empty as long as no row has ID
            // 0, and then AddNew appends to it. Otherwise the target is the duplicate's ID or the
            // selected item's row ID.
            if (bNew && !bUpd) sSql += "where ID = 0";
            else if (iRef > 0) sSql += "where ID = " + iRef;
            else sSql += "where ID = " + cbi.TabIndex.ToString();

            using (var rs = new Db.RecordSet(sSql, mDB))
            {
                rs.MoveFirst();
                if (bNew)
                {
                    rs.AddNew();
                    // The new ID is the table's maximum plus one: with a highest ID of 41 the row
                    // gets 42.
                    int iID = mDB.GetMax("ID", "Daten") + 1;
                    rs.SetLong("ID", iID);
                    // Typ 20 is the same value FillVorlage and VorlageExists filter on, so the row
                    // appears in the template list.
                    rs.SetLong("Typ", 20);
                    rs.SetValue("Titel", sName);
                }
                rs.SetValue("Daten", sDaten);
                rs.Update();
            }
            return true;
        }

        /// <summary>
        /// Returns the ID of a Typ 20 row whose title matches exactly, or 0 if there is none.
        /// Single quotes are doubled for the SQL literal, so Konto's becomes 'Konto''s'.
        /// </summary>
        private int VorlageExists(String sName)
        {
            StringBuilder sb = new StringBuilder("Select * from Daten where Titel = '" + (sName ?? "").Replace("'", "''") + "'");
            int iRef = 0;
            sb.Append(" and Typ = " + 20.ToString());
            using (var rs = new Db.RecordSet(sb.ToString(), mDB))
            {
                rs.MoveFirst();
                if (!rs.EOF)
                    iRef = rs.GetLong("ID");
            }
            return iRef;
        }
        #endregion

        #region Buttons

        /// <summary>
        /// Toggles the category tree; when it is shown, the current category is preselected.
        /// </summary>
        private void btnKat_Click(object sender, RoutedEventArgs e)
        {
            if (grdKat.Visibility == Visibility.Visible)
            {
                grdKat.Visibility = Visibility.Collapsed;
            }
            else
            {
                grdKat.Visibility = Visibility.Visible;
                grdKat.SelectKategorie(mSuche.Kategorie);
            }
        }

        /// <summary>
        /// Item keys are "alle", "keine" and "mark_" followed by the colour's Ref; Aktion_Clicked
        /// switches on these keys and cuts the prefix off the last kind.
        /// </summary>
        private void FillContextMenu()
        {
            ContextMenu cm = new ContextMenu();
            cm.Items.Add(AddMenuItem("(alle)", "alle"));
            cm.Items.Add(AddMenuItem("(keine)", "keine"));
            cm.Items.Add(new Separator());
            // With the marking right, every colour of Global.gFarben.Typ(1) becomes an entry;
            // without it, three fixed entries are offered instead.
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.mibelixUmsatzFlag))
            {
                int i = 0;
                for (i = 0; i < Global.gFarben.Typ(1).Count; i++)
                {
                    clsFarbe c = Global.gFarben.Typ(1).Farbe(i);
                    cm.Items.Add(AddMenuItem(c.Name, "mark_" + c.Ref.ToString(), true, c.Color));
                }
            }
            else
            {
                //No rights userflags -> standard Flags 
                cm.Items.Add(AddMenuItem("rote Markierung", "mark_4", true, 3158271));
                cm.Items.Add(AddMenuItem("grüne Markierung", "mark_5", true, 2413604));
                cm.Items.Add(AddMenuItem("gelbe Markierung", "mark_6", true, 4253182));
            }
            txtMarkierung.ContextMenu = cm;

        }

        private void btnMarkierung_Click(object sender, RoutedEventArgs e)
        {
            txtMarkierung.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// The key goes into the item's Name, which Aktion_Clicked reads. The colour int is split
        /// with BitConverter; on a little-endian machine byte 0 is the lowest byte, so 0x00332211
        /// gives red 0x11, green 0x22, blue 0x33. A colour of 0 leaves the default background.
        /// </summary>
        private MenuItem AddMenuItem(String Text, String Key, bool bEnabled = true, int color = 0)
        {
            MenuItem mi = new MenuItem();
            mi.Header = Text;
            mi.Name = Key;
            mi.IsEnabled = bEnabled;
            if (color != 0)
            {
                byte[] farbe = BitConverter.GetBytes(color);
                mi.Background = new SolidColorBrush(Color.FromArgb(255, farbe[0], farbe[1], farbe[2]));
            }
            mi.Click += Aktion_Clicked;
            return mi;

        }

        /// <summary>
        /// Also called directly by FillForm with a null event to restore a stored marking.
        /// </summary>
        private void Aktion_Clicked(object sender, RoutedEventArgs e)
        {
            MenuItem m = sender as MenuItem;
            if (m.Name == "") return;
            switch (m.Name)
            {
                case "alle":
                    txtMarkierung.Text = "(alle)";
                    mSuche.Flag = 0;
                    txtMarkierung.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                    break;
                case "keine":
                    txtMarkierung.Text = "(keine)";
                    mSuche.Flag = -1;
                    txtMarkierung.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                    break;
                case "last":
                    txtMarkierung.Text = "(Lastschrift)";
                    txtMarkierung.Background = new SolidColorBrush(Color.FromArgb(255, 18, 52, 86));
                    break;
                default:
                    // Substring(5) strips "mark_", so "mark_5" yields 5; a parse failure leaves 0.
                    int i = 0;
                    int.TryParse(m.Name.Substring(5), out i);
                    Markieren(i);
                    break;
            }
            // Runs after every case, so the text set in each case is replaced by the item's
            // header.
            txtMarkierung.Text = m.Header.ToString();
        }

        /// <summary>
        /// Looks the Ref up in Option.BralaLia.Farben; when no colour has that Ref, neither the
        /// background nor mSuche.Flag changes.
        /// </summary>
        private void Markieren(int key)
        {
            clsFarbe c = Option.BralaLia.Farben.Typ(1).FarbeByRef(key);
            if (c != null)
            {
                byte[] farbe = BitConverter.GetBytes(c.Color);
                txtMarkierung.Background = new SolidColorBrush(Color.FromArgb(255, farbe[0], farbe[1], farbe[2]));
                mSuche.Flag = key;
            }
        }


        #endregion Buttons

        #region Zeitraum

        /// <summary>
        /// Clicking a period control checks its radio button, whose Checked handler then sets
        /// optBereich.
        /// </summary>
        private void ctBereich_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            rbBereich.IsChecked = true;
        }

        private void dtMonth_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            rbMonth.IsChecked = true;
        }

        private void dtDay_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            rbDay.IsChecked = true;
        }

        private void dtVon_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            rbVon.IsChecked = true;
        }

        private void dtBis_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            rbBis.IsChecked = true;
        }

        /// <summary>
        /// optBereich uses the codes 0 to 3 described in FillForm; tbUnten_Click derives Von and
        /// Bis from it.
        /// </summary>
        private void rbBereich_Checked(object sender, RoutedEventArgs e)
        {
            mSuche.optBereich = 0;
        }

        private void rbMonth_Checked(object sender, RoutedEventArgs e)
        {
            mSuche.optBereich = 1;
        }

        private void rbDay_Checked(object sender, RoutedEventArgs e)
        {
            mSuche.optBereich = 2;
        }

        private void rbVon_Checked(object sender, RoutedEventArgs e)
        {
            mSuche.optBereich = 3;
        }

        /// <summary>
        /// Also fills the from/to pickers with the month's bounds, e.g. 2023-11-08 gives 11-01 and
        /// 11-30; their own handlers then write Von and Bis into mSuche.
        /// </summary>
        private void dtMonth_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mSuche != null && mbLoaded)
            {
                DateTime d = dtMonth.SelectedDate.Value;
                dtVon.SelectedDate = d.Date.AddDays(-d.Day + 1);
                dtBis.SelectedDate = new DateTime(d.Year, d.Month, DateTime.DaysInMonth(d.Year, d.Month));
            }
        }

        /// <summary>
        /// A single day sets start and end of the search to the same date.
        /// </summary>
        private void dtDay_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mSuche != null && mbLoaded)
            {
                mSuche.Von = dtDay.SelectedDate.Value;
                mSuche.Bis = mSuche.Von;
            }
        }

        private void dtVon_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mSuche != null && mbLoaded) mSuche.Von = dtVon.SelectedDate.Value;
        }

        private void dtBis_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mSuche != null && mbLoaded) mSuche.Bis = dtBis.SelectedDate.Value;
        }
        #endregion

        #region Filter

        private void cboFeld_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mSuche != null && mbLoaded) mSuche.Felder = cboFeld.SelectedIndex;
        }

        /// <summary>
        /// Picking an account marks the search as account-based and picking a group marks it as
        /// group-based; at OK the radio buttons decide.
        /// </summary>
        private void cboKonto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mbLoaded) return;
            KontoDaten KontoD = cboKonto.SelectedItem as KontoDaten;
            mSuche.Konto = KontoD.KontoID;
            mSuche.Gruppe = false;
        }

        /// <summary>
        /// TabIndex holds the group Nr, 0 for the placeholder entry.
        /// </summary>
        private void cboKontoGruppe_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mbLoaded) return;
            var cb = cboKontoGruppe.SelectedItem as ComboBoxItem;
            mSuche.KontoGruppe = cb.TabIndex;
            mSuche.Gruppe = true;
        }

        /// <summary>
        /// The special IDs 0, -2 and -10 disable and clear the subcategory option; a real category
        /// enables it. The tree is hidden after each pick.
        /// </summary>
        private void grdKat_GridClicked(Int32 Row, Int32 ID)
        {
            mSuche.Kategorie = ID;
            if (ID == 0)
            {
                txtKategorie.Text = "(keine)";
                chkUnterKats.IsEnabled = false;
                chkUnterKats.IsChecked = false;
            }
            else if (ID == -2)
            {
                txtKategorie.Text = "(Umbuchung)";
                chkUnterKats.IsEnabled = false;
                chkUnterKats.IsChecked = false;
            }
            else if (ID == -10)
            {
                txtKategorie.Text = "(alle)";
                chkUnterKats.IsEnabled = false;
                chkUnterKats.IsChecked = false;
            }
            else
            {
                txtKategorie.Text = Global.gKat.NameByID(ID);
                chkUnterKats.IsEnabled = true;
            }
            grdKat.Visibility = Visibility.Hidden;

        }

        /// <summary>
        /// With Ctrl held or on F3 the key is left alone; Return runs the OK path and Escape closes
        /// without setting a result.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.KeyboardDevice.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(System.Windows.Input.Key.RightCtrl) || e.Key == System.Windows.Input.Key.F3)
            {
                return;
            }
            if (e.Key == System.Windows.Input.Key.Return)
            {
                tbUnten_Click("ok");
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Escape) Close();
        }

        /// <summary>
        /// Marks the Oem2 key as handled while Shift is held, so that combination types nothing
        /// into the search box.
        /// </summary>
        private void txtSuche_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Oem2 && bShift) e.Handled = true;
            if (e.Key == System.Windows.Input.Key.LeftShift || e.Key == System.Windows.Input.Key.RightShift)
            {
                bShift = true;
            }

        }
        private void txtSuche_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.LeftShift || e.Key == System.Windows.Input.Key.RightShift)
            {
                bShift = false;
            }

        }
        /// <summary>
        /// Modes 0 to 2 need no amount; 3 shows both boxes; 4 shows only the first; 5 shows only
        /// the second, at a different left margin.
        /// </summary>
        private void cboBetrag_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mbLoaded) return;
            
            switch (cboBetrag.SelectedIndex)
            {
                case 0:
                case 1:
                case 2:
                    txtBetrag1.Visibility = Visibility.Hidden;
                    txtBetrag2.Visibility = Visibility.Hidden;
                    break;
                case 3: //von und bis
                    txtBetrag2.Margin = new Thickness(335, -22, 0, 0);
                    txtBetrag1.Visibility = Visibility.Visible;
                    txtBetrag2.Visibility = Visibility.Visible;
                    break;
                case 4:
                    txtBetrag1.Visibility = Visibility.Visible;
                    txtBetrag2.Visibility = Visibility.Hidden;
                    break;
                case 5:
                    txtBetrag2.Margin = new Thickness(250, -22, 0, 0);
                    txtBetrag2.Visibility = Visibility.Visible;
                    txtBetrag1.Visibility = Visibility.Hidden;
                    break;
            }
        }

        private void txtBetrag1_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            e.Handled = CheckIsNumber(txtBetrag1.Text, e.Key, e);
        }

        private void txtBetrag2_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            e.Handled = CheckIsNumber(txtBetrag2.Text, e.Key, e);
        }

        /// <summary>
        /// Returns true to block the key. A period is treated as a comma. A digit is blocked once
        /// the comma is third from the end, so "12,50" takes no more digits while "12,5" does; the
        /// caret position is not considered. Letters are blocked, editing and arrow keys pass, a
        /// second comma is blocked, and every other key passes.
        /// </summary>
        private bool CheckIsNumber(string Text, System.Windows.Input.Key key, System.Windows.Input.KeyEventArgs e, Boolean bDecimal = true)
        {
            if (key == System.Windows.Input.Key.OemPeriod) key = System.Windows.Input.Key.OemComma;
            if ((key >= System.Windows.Input.Key.D0 && key <= System.Windows.Input.Key.D9) || (key >= System.Windows.Input.Key.NumPad0 && key <= System.Windows.Input.Key.NumPad9))
            {
                int iPos = Text.IndexOf(",");
                if (iPos > -1)
                {
                    if (iPos == Text.Length - 3) return true;
                }
            }
            if (key >= System.Windows.Input.Key.A && key <= System.Windows.Input.Key.Z) return true;
            if (key == System.Windows.Input.Key.Tab || key == System.Windows.Input.Key.Delete || key == System.Windows.Input.Key.Left || key == System.Windows.Input.Key.Right || key == System.Windows.Input.Key.Back)
            {
                return false;
            }
            if (key == System.Windows.Input.Key.OemComma || key == System.Windows.Input.Key.Decimal)
            {
                if (Text.Contains(",") || !bDecimal) return true;
            }
            else return false;
            return false;

        }

        /// <summary>
        /// Index 0 resets to an empty search. Any other entry parses its stored data into a new
        /// search, keeps the template index, syncs the range control with the stored range number
        /// and reads its range back, and fills the name box. FillForm runs with mbLoaded true here,
        /// so the handlers it triggers write into the new search.
        /// </summary>
        private void cboVorlage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mbLoaded) return;

            mSuche.Vorlage = cboVorlage.SelectedIndex;
            if (cboVorlage.SelectedIndex == 0)
            {
                _Vorlage = "";
                ResetSuche();
                btnVorlage.IsEnabled = false;
            }
            else
            {
                btnVorlage.IsEnabled = true;
                var cbi = cboVorlage.SelectedItem as ComboBoxItem;
                _Vorlage = cbi.Tag.ToString();
                mSuche = Global.SucheFromDaten(_Vorlage);
                mSuche.Vorlage = cboVorlage.SelectedIndex;
                ctBereich.BereichNumber = mSuche.BereichNummer;
                mSuche.Bereich = ctBereich.Bereich;
                chkVorlage_Click(null, null);
                FillForm();
            }

        }

        /// <summary>
        /// Deletes the selected row by the ID held in TabIndex and reloads the list with "keine"
        /// selected; because that selection happens with mbLoaded off, the form keeps its current
        /// values.
        /// </summary>
        private void btnVorlage_Click(object sender, RoutedEventArgs e)
        {
            var cbi = cboVorlage.SelectedItem as ComboBoxItem;
            if (MessageBox.Show("Möchten Sie die Filter-Vorlage '" + cbi.Content + "' wirklich löschen?", "Filter-Vorlage löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                mDB.Execute("Delete from Daten where ID = " + cbi.TabIndex.ToString());
                FillVorlage(true);
            }
        }

        private void ResetSuche()
        {
            mSuche = new MibelixUmsSuche();
            FillForm();
        }

        /// <summary>
        /// The second search text only applies when a combining option above index 0 is chosen.
        /// </summary>
        private void cboSuche_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mbLoaded) return;
            txtUndOder.IsEnabled = cboSuche.SelectedIndex > 0;
        }
        #endregion
        #region Expander

        /// <summary>
        /// Each toggle flips the header state and the matching panel's visibility; resizing waits
        /// until mbLoaded is set, so Init's restore ends in a single resize.
        /// </summary>
        private void dHVorlage_Toggle()
        {
            dHVorlage.IsOpen = !dHVorlage.IsOpen;
            grdVorlage.Visibility = dHVorlage.IsOpen ? Visibility.Visible : Visibility.Collapsed;
            if (mbLoaded) ResizeAfterToggle();
        }

        private void dHSuche_Toggle()
        {
            dHSuche.IsOpen = !dHSuche.IsOpen;
            grdSuche.Visibility = dHSuche.IsOpen ? Visibility.Visible : Visibility.Collapsed;

            if (mbLoaded) ResizeAfterToggle();
        }

        private void dHZeitraum_Toggle()
        {
            dHZeitraum.IsOpen = !dHZeitraum.IsOpen;
            grdZeitraum.Visibility = dHZeitraum.IsOpen ? Visibility.Visible : Visibility.Collapsed;
            if (mbLoaded) ResizeAfterToggle();
        }

        private void dHFilter_Toggle()
        {
            dHFilter.IsOpen = !dHFilter.IsOpen;
            grdFilter.Visibility = dHFilter.IsOpen ? Visibility.Visible : Visibility.Collapsed;
            if (mbLoaded) ResizeAfterToggle();
        }

        /// <summary>
        /// Example: with all four expanders open the height is 225 + 65 + 135 + 145 + 210 = 780 and
        /// the category tree gets 680; with all closed, 225 and 125.
        /// </summary>
        private void ResizeAfterToggle()
        {
            if (!mbLoaded) return;
            double h = 225;//179 (Toolbar Höhe) + 46 (Expander Höhe) 
            h += dHVorlage.IsOpen ? dExpanders[0] : 0;
            h += dHSuche.IsOpen ? dExpanders[1] : 0;
            h += dHZeitraum.IsOpen ? dExpanders[2] : 0;
            h += dHFilter.IsOpen ? dExpanders[3] : 0;
            Height = h;
            grdKat.Height = h - 100;
        }
        #endregion Expander

        /// <summary>
        /// Also called with nulls after a template is loaded; when saving is checked, the name box
        /// is enabled and prefilled with the selected template's title, so saving offers that name.
        /// </summary>
        private void chkVorlage_Click(object sender, RoutedEventArgs e)
        {
            if (chkVorlage.IsChecked.Value)
            {
                txtVorlage.IsEnabled = true;
                if (cboVorlage.SelectedIndex > 0)
                {
                    var cbi = cboVorlage.SelectedItem as ComboBoxItem;
                    txtVorlage.Text = cbi.Content.ToString(); ;
                }

            }
            else
                txtVorlage.IsEnabled = false;
        }
    }
}
