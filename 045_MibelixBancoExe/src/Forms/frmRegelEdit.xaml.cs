/*
 * Dialog that creates or edits one automatic rule for bank transactions in the Regeln table: the
 * rows in spRegeln hold the conditions, and the rule type decides which action is stored in KatID
 * and Daten. The constructors only set the type, the source record and the mode. On Loaded, Init
 * picks one of four paths: edit an existing rule, a split template, a rule started from a
 * category, or a rule prefilled from a transaction. ZeigeRegel decodes the stored "~"-separated
 * condition string into the rows, and GeneriereString encodes them back. Saving runs Plausi,
 * GeneriereString and the record write in that order, and can then apply the rule right away
 * through RegelAnwenden.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Controls;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.Grids;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.WpfControls;
using MibelixRegel = Mibelix.Banco.Controls.MibelixRegel;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaction logic for frmRegelEdit.xaml
    /// </summary>
    public partial class frmRegelEdit : Window
    {
        /// <summary>
        /// Rule type; SetInfoText labels 0 Kategorie, 1 Gegenbuchung, 2 Zeile, 3 Farbe, 4
        /// Splitbuchung, 5 Notiz and 6 Name, and most branches in this class switch on it.
        /// </summary>
        private int mTyp = 0;
        private int mID = 0;
        private bool mEdit = false;
        private bool mAuto = false;
        private bool mFromKat = false;
        private bool mbSplitVorlage = false;
        private int manzZusatzRegeln = 0;
        private int mregelLfdNr = 0;
        private int mSplitKonto = 0;
        /// <summary>
        /// Encoded conditions: entries joined by "~", each a condition letter, for most rows a
        /// comparison letter, then "*" and the text, as built by GeneriereString and read by
        /// ZeigeRegel.
        /// </summary>
        private string mRegelString = "";
        private string mBuchungsID = "";
        private RecordSet mRS = null;
        private int mStand = 0;
        /// <summary>
        /// Action target, whose meaning depends on mTyp: a category ID for 0, an account ID for 1,
        /// a Verwendungszweck line number for 2 and a colour reference for 3; it is stored in the
        /// KatID column.
        /// </summary>
        private int mKatID = 0;
        private int mKontoID = 0;
        /// <summary>
        /// Next spRegeln index for an extra condition row while ZeigeRegel loads; GetBedIndex hands
        /// it out and increments it when a fixed row is already used.
        /// </summary>
        private int mLastBed = 0;
        private string sKategorie = "";
        /// <summary>
        /// Category ID found by the last autocomplete lookup in txtKat; Return in either key
        /// handler commits it.
        /// </summary>
        private int _KatID = 0;
        private bool _RefreshUmsaetze = false;
        /// <summary>
        /// Re-entry guard for txtKat_KeyUp; every exit path of that handler sets it back to true.
        /// </summary>
        private bool bAcceptKat = true;



        public frmRegelEdit()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Starts a new rule for transaction UmsatzID; type 4 turns on the split-template path in
        /// Init, which loads that transaction through ShowSplitRegel.
        /// </summary>
        public frmRegelEdit(int Typ, int UmsatzID)
        {
            InitializeComponent();
            mTyp = Typ;
            mID = UmsatzID;
            mbSplitVorlage = mTyp == 4 ? true : false;
            Owner = Global.MainWin;
        }
        /// <summary>
        /// Split-template constructor that sets the account and the booking ID directly; mID stays
        /// 0.
        /// </summary>
        public frmRegelEdit(int KontoID, string BuchungsID, string Betrag)
        {
            InitializeComponent();
            mTyp = 4;
            mbSplitVorlage = true;
            mSplitKonto = KontoID;
            mBuchungsID = BuchungsID;
        }
        /// <summary>
        /// Used for both new and edited rules; with a record, its ID and KontoID win over the
        /// KontoID argument. Types 5 and 6 take free text, so the picker button is hidden.
        /// </summary>
        public frmRegelEdit(int Typ, int KontoID, RecordSet rs, bool edit, bool FromKat)
        {
            InitializeComponent();
            mRS = rs;
            mTyp = Typ;
            if (mRS != null)
            {
                mID = mRS.GetLong("ID");
                mKontoID = rs.GetLong("KontoID");
            }
            else
                mKontoID = KontoID;
            mEdit = edit;
            mFromKat = FromKat;
            mKatID = 0;
            if (mTyp == 5)
            {
                lblRegel.Content = "Notiz"; cmdRegel.Visibility = Visibility.Hidden;
            }
            else if (mTyp == 6)
            {
                lblRegel.Content = "Name"; cmdRegel.Visibility = Visibility.Hidden;
            }
            
        }
        /// <summary>
        /// Rule tied to category KatID; the picker button is disabled so that category cannot be
        /// changed here.
        /// </summary>
        public frmRegelEdit(int Typ, RecordSet rs, bool edit, int KatID)
        {
            InitializeComponent();
            mRS = rs;
            mTyp = Typ;
            if (mRS != null)
            {
                mID = mRS.GetLong("ID");
                mKontoID = rs.GetLong("KontoID");
            }
            mEdit = edit;
            mFromKat = true;
            mKatID = KatID;
            cmdRegel.IsEnabled = false;
        }
        public int Stand
        {
            get { return mStand; }
            set { mStand = value; }
        }
        public bool RefreshUmsaetze { get { return _RefreshUmsaetze; } }
        public bool AutoRegel { set { mAuto = value; } }
        private void MibelixFormBase_Loaded(object sender, RoutedEventArgs e)
        {
            // Init must run before SetKatColor, because Init loads mKatID and mTyp that the
            // colouring reads.
            Init();
            SetKatColor();
        }
        private void Init()
        {
            Background = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.FormBackDark);
            tbUnten.Background = Background;
            ln1.Stroke = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.FieldUnfocus);
            // Both divider lines end 30 units short of the window's current width.
            ln1.X2 = ActualWidth - 30;
            ln2.Stroke = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.FieldUnfocus);
            ln2.X2 = ActualWidth - 30;
            tbUnten.Add("_Speichern", "ok");
            tbUnten.Add("_Abbrechen", "cancel");
            SetInfoText();
            chkRegelShow.Visibility = mAuto ? Visibility.Visible : Visibility.Collapsed;
            chkRegelShow.IsChecked = BralaLia.Flag.UmsRegelAssAuto;
            chkAnwenden.IsChecked = BralaLia.Flag.UmsRegelAnwenden;
            if (mTyp == 0 || mTyp == 5)
            {
                chkRegelVorschau.Visibility = Visibility.Visible;
                chkRegelVorschau.IsChecked = BralaLia.Flag.UmsRegelAnwendenVorschau;
            }
            else
            {
                chkRegelVorschau.Visibility = Visibility.Collapsed;
                chkRegelVorschau.IsChecked = false;
            }

            int lSel = 0;
            // If the stored setting is not a number, TryParse leaves 0, so the first apply option
            // is selected.
            int.TryParse(BralaLia.Setting.UmsRegelAnwAuf, out lSel);
            cboAnwenden.SelectedIndex = lSel;
            grdKat.Init(User.Kategorien, MibelixGridBase.eKategorieModus.Datei, true, false);
            User.Konten.Anzeige(cboKonto, true, mibelixKontoTyp.VistenkontoKonto | mibelixKontoTyp.GiroKonto, (BralaLia.mibelixRights)3);
            // Preselects the account combo entry whose KontoID matches; if none matches, the
            // selection is left unchanged.
            if (mKontoID > 0)
            {
                foreach (KontoDaten kd in cboKonto.Items)
                {
                    if (kd.KontoID == mKontoID)
                    {
                        cboKonto.SelectedItem = kd;
                        break;
                    }
                }
            }
            if (mTyp == 6) regelName.Modus = 6;
            else if (mTyp == 2) regelName.Modus = 2;

            // In edit mode the stored record overrides constructor values, including mTyp, so
            // ZeigeRegel and ZeigeZuordnung work with the saved type. mAuto is cleared, which
            // hides the auto-show checkbox and shrinks the window below.
            if (mEdit)
            {
                mAuto = false;
                Title = "Regel bearbeiten";
                mRegelString = mRS.GetValue("Regel");
                mKatID = mRS.GetLong("KatID");
                mKontoID = mRS.GetLong("KontoID");
                mTyp = (int)mRS.GetLong("Typ");
                string daten = mRS.GetValue("Daten");
                if (!String.IsNullOrEmpty(daten))
                {
                    if (mTyp == 5 || mTyp == 6)
                    {
                        txtRegel.Text = daten;
                    }
                    else
                    {
                        // For types other than 5 and 6, Daten is "splitKonto\tBuchungsID" as
                        // written by Speichern. A missing tab leaves an empty booking ID, and a
                        // non-numeric first part leaves mSplitKonto at 0.
                        string[] arr = daten.Split('\t');
                        int.TryParse(arr[0], out mSplitKonto);
                        mBuchungsID = arr.Length > 1 ? arr[1] : "";
                    }
                }
                ZeigeRegel();
                ZeigeZuordnung(false);
                spKat.Visibility = Visibility.Collapsed;
            }
            else if (mbSplitVorlage)
            {
                ShowSplitRegel();
            }
            else if (mFromKat)
            {
                ZeigeZuordnung(false);
                Title = "Neue Regel erstellen";
                spKat.Visibility = Visibility.Collapsed;
                txtRegel.IsEnabled = false;
            }
            else
            {
                if (mID > 0)
                    ShowUmsatz();
                Title = "Neue Regel erstellen";
            }
            // The 25 units taken off make up for the hidden chkRegelShow row.
            if (!mAuto)
                Height -= 25;
        }
        private void SetInfoText()
        {
            // Sets the caption and help text per type; only type 0 shows the choice between all
            // transactions and only those without a category. Types outside 0 to 6 keep the XAML
            // defaults.
            switch (mTyp)
            {
                case 0:
                    lblRegel.Content = "Kategorie";
                    lblInfo.Content = "Die folgende Kategorie wird bei einem neuen Umsatz automatisch gewählt:";
                    cboAnwenden.Visibility = Visibility.Visible;
                    break;
                case 2:
                    lblRegel.Content = "Zeile";
                    lblInfo.Content = "Der Empfänger-Name wird automatisch aus der gewählten Verwendungszweck-Zeile des Umsatzes übernommen:";
                    cboAnwenden.Visibility = Visibility.Collapsed;
                    break;
                case 4:
                    lblRegel.Content = "Splitbuchung";
                    lblInfo.Content = "Die folgende Splitbuchung wird bei einem neuen Umsatz automatisch durchgeführt:";
                    cboAnwenden.Visibility = Visibility.Collapsed;
                    break;
                case 1:
                    lblRegel.Content = "Gegenbuchung auf";
                    lblInfo.Content = "Auf das folgende Konto wird eine Gegenbuchung bei einem neuen Umsatz automatisch erstellt:";
                    cboAnwenden.Visibility = Visibility.Collapsed;
                    break;
                case 3:
                    lblRegel.Content = "Farbe";
                    lblInfo.Content = "Die folgende Farbmarkierung wird bei einem neuen Umsatz automatisch gewählt:";
                    cboAnwenden.Visibility = Visibility.Collapsed;
                    break;
                case 5:
                    lblRegel.Content = "Notiz";
                    lblInfo.Content = "Die folgende Notiz wird bei einem neuen Umsatz automatisch gewählt:";
                    cboAnwenden.Visibility = Visibility.Collapsed;
                    txtRegel.IsEnabled = true;
                    break;
                case 6:
                    lblRegel.Content = "Name";
                    lblInfo.Content = "Der folgende Empfängername wird bei einem neuen Umsatz automatisch gewählt:";
                    cboAnwenden.Visibility = Visibility.Collapsed;
                    txtRegel.IsEnabled = true;
                    break;
            }
        }
        private void ZeigeRegel()
        {
            // Example: "E=*FOO~BG*10,00" gives cond "E", circ "=", text "FOO" for the first entry,
            // and cond "B", circ "G", text "10,00" for the second.
            string[] arr = mRegelString.Split('~');
            string cond = "";
            string circ = "";
            string text = "";

            int iPos = 0;
            int p = 0;
            mLastBed = 7;
            foreach (string s1 in arr)
            {
                // An empty entry, such as from "~~", is skipped; for type 6 it marks the row last
                // filled (index p, row 0 at first) as checked.
                if (String.IsNullOrEmpty(s1))
                {
                    if (mTyp == 6)
                    {
                        MibelixRegelEdit reg1 = spRegeln.Children[p] as MibelixRegelEdit;
                        reg1.Checked = true;
                    }
                    continue;
                }
                iPos = s1.IndexOf("*");
                cond = s1.Substring(0, 1);
                // Entries without "*", or with nothing after it, are skipped except for type 6,
                // whose Name condition carries no comparison letter, and the type 2 "ist leer" Name.
                if ((s1.Length < iPos + 2 || iPos < 0) && mTyp != 6 && !(mTyp == 2 && s1 == "EL*"))
                {
                    continue;
                }
                circ = s1.Substring(1, 1);
                // An entry ending in "*" (only let through for type 6 or "EL*") gets a single
                // space as its text.
                if (s1.Length > iPos + 1)
                    text = s1.Substring(iPos + 1);
                else
                    text = " ";

                // Indexes above 6 are extra rows, so one is added first through the same handler
                // as the "new condition" link; this expects the added control to land at that
                // index.
                p = GetBedIndex(cond);
                if (p > 6) lblNewRegel_RequestNavigate(null, null);
                MibelixRegelEdit r = spRegeln.Children[p] as MibelixRegelEdit;
                if (p > 6)
                {
                    // On an extra row the rule combo chooses which field is tested: T, E and V map
                    // to entries 0, 1 and 2.
                    switch (cond)
                    {
                        case "T": r.SelectedRegel = 0; break;
                        case "E": r.SelectedRegel = 1; break;
                        case "V": r.SelectedRegel = 2; break;
                    }
                }
                r.Text = text;
                r.Checked = true;
                // Converts the comparison letter into the row's combo index; the index for each
                // letter depends on the row's Modus and, for "G", on whether the condition is "B".
                switch (circ)
                {
                    case "=":
                        // For type 6 the Name control lists its choices in another order, so "="
                        // maps to index 2 there; the type 2 Name row lists "ist leer" first.
                        if (mTyp == 6)
                            r.SelectedBedingung = 2;
                        else
                            r.SelectedBedingung = r.Modus == 2 ? 1 : 0;
                        break;
                    case "N":
                        r.SelectedBedingung = r.Modus == 2 ? 2 : 1;
                        break;
                    case "E":
                    case "<":
                        r.SelectedBedingung = 1;
                        break;
                    case ">":
                        r.SelectedBedingung = 2;
                        break;
                    case "L":
                        r.SelectedBedingung = 0;
                        break;
                    case "G":
                        r.SelectedBedingung = cond == "B" ? 0 : 1;
                        break;
                }
            }
        }
        /// <summary>
        /// Maps a condition letter to its fixed row: E 0, V 1, B 2, K 3, C 4, T 5, A 6. E, V and T
        /// may appear more than once; when their fixed row is already checked, the next extra-row
        /// index is returned. Unknown letters fall back to row 0.
        /// </summary>
        private int GetBedIndex(string Ort)
        {
            int ret = 0;
            MibelixRegelEdit r;
            switch (Ort)
            {
                case "E":
                    r = spRegeln.Children[0] as MibelixRegelEdit;
                    if (!r.Checked)
                        return 0;
                    else
                        return mLastBed++;
                case "V":
                    r = spRegeln.Children[1] as MibelixRegelEdit;
                    if (!r.Checked)
                        return 1;
                    else
                        return mLastBed++;
                case "B":
                    return 2;
                case "K":
                    return 3;
                case "C":
                    return 4;
                case "T":
                    r = spRegeln.Children[5] as MibelixRegelEdit;
                    if (!r.Checked)
                        return 5;
                    else
                        return mLastBed++;
                case "A":
                    return 6;
                default:
                    return ret;
            }
        }
        /// <summary>
        /// With bFill false, only txtRegel is filled from the current mKatID; with true, the
        /// picker's context menu is also built for the type. The menu is assigned to cmdRegel at
        /// the end, even when it is empty.
        /// </summary>
        private void ZeigeZuordnung(bool bFill = true)
        {
            bool bFound = false;
            ContextMenu cxm = new ContextMenu();
            switch (mTyp)
            {
                case 0:
                    // Type 0 uses the category grid instead of a menu: the grid is shown with the
                    // current category selected, and the focus goes to the search box.
                    if (User.Kategorien.ItemById(mKatID) != null)
                        txtRegel.Text = User.Kategorien.ItemById(mKatID).Name;
                    spKat.Visibility = Visibility.Visible;
                    grdKat.SelectKategorie(mKatID);
                    txtKat.Focus();
                    break;
                case 1:
                    foreach (KontoDaten kd in User.Konten.Items)
                    {
                        // Only offline accounts can be counter-booking targets; if there are none,
                        // the message appears and the method returns before the menu is replaced.
                        if (kd.KontoTyp == mibelixKontoTyp.Offline)
                        {
                            if (bFill)
                            {
                                MenuItem mi = AddMenu(kd.KontoName, kd.KontoID.ToString(), true);
                                cxm.Items.Add(mi);
                            }
                            bFound = true;
                        }
                    }
                    if (!bFound & bFill)
                    {
                        MessageBox.Show("Gegenbuchungen sind nicht möglich, da keine Offline-Konten vorhanden sind.", "Regel-Assistent", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }
                    if (mKatID != 0)
                        txtRegel.Text = User.Konten.ItemByID(mKatID).KontoName;
                    break;
                case 2:
                    if (bFill)
                    {
                        for (int l = 1; l < 15; l++)
                        {
                            MenuItem mi = AddMenu("Verwendungszweck-Zeile " + l.ToString(), l.ToString(), true);
                            cxm.Items.Add(mi);
                        }
                    }
                    if (mKatID != 0)
                        txtRegel.Text = "Verwendungszweck-Zeile " + mKatID.ToString();
                    break;
                case 3:
                    if (bFill)
                        AddColorItems(cxm);
                    if (mKatID != 0)
                    {
                        clsFarbe c = BralaLia.Farben.Typ(1).FarbeByRef(mKatID);
                        txtRegel.Text = c.Name;
                    }
                    break;
                case 4:
                    if (mBuchungsID != "")
                        txtRegel.Text = "vom " + mBuchungsID.Substring(6, 2) + "." + mBuchungsID.Substring(4, 2) + "." + mBuchungsID.Substring(0, 4);
                    break;

            }
            cmdRegel.ContextMenu = cxm;
            cmdRegel.ContextMenu.PlacementTarget = cmdRegel;
            cmdRegel.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
        }
        /// <summary>
        /// Every menu item carries its value in Tag and routes its click to Menu_Click, which reads
        /// that Tag.
        /// </summary>
        public MenuItem AddMenu(string Text, string Key, bool Enabled)
        {
            MenuItem mi = new MenuItem();
            mi.Header = Text;
            mi.Tag = Key;
            mi.IsEnabled = Enabled;
            mi.Click += Menu_Click;
            return mi;
        }
        public MenuItem AddMenu(string Text, string Key, int color)
        {
            MenuItem mi = new MenuItem();
            mi.Header = Text;
            mi.Tag = Key;
            mi.Background = MibelixProcs.ColorToBrush(color);
            mi.Click += Menu_Click;
            return mi;
        }
        private void AddColorItems(ContextMenu cxm)
        {
            // With the colour-editing right, every colour of colour type 1 is listed with its
            // reference as tag, plus an entry that opens the colour editor.
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.EditFinishColors))
            {
                MenuItem mi;
                for (int l = 0; l < BralaLia.Farben.Typ(1).Count; l++)
                {
                    clsFarbe c = BralaLia.Farben.Typ(1).Farbe(l);
                    mi = AddMenu(c.Name, c.Ref.ToString(), c.Color);
                    cxm.Items.Add(mi);
                }
                cxm.Items.Add(AddMenu("Farben anpassen", "farben", true));
            }
            else
            {
                // Without the colour-editing right, three fixed marks are offered. Their tags are
                // the mark references 4, 5 and 6, which Menu_Click takes as mKatID.
                cxm.Items.Add(AddMenu("rote Markierung", "4", 3158271));
                cxm.Items.Add(AddMenu("grüne Markierung", "5", 2413604));
                cxm.Items.Add(AddMenu("gelbe Markierung", "6", 4253182));
            }
        }
        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi != null)
            {
                // The "farben" tag opens the colour editor and keeps the current choice; any other
                // tag is parsed into mKatID, and a non-numeric tag sets it to 0.
                string sMITag = mi.Tag.ToString();
                if (sMITag == "farben")
                {
                    clsForms.ShowFarbenWindow();
                }
                else
                {
                    int.TryParse(sMITag, out mKatID);
                    txtRegel.Text = mi.Header.ToString();
                }
            }
        }
        private void ShowSplitRegel()
        {
            // Loads the transaction mID and prefills the condition rows from it, upper-cased, with
            // tabs in Name and Vwz turned into spaces. The split account and booking ID are taken
            // from the same transaction.
            using (RecordSet rd = new RecordSet("select * from Umsätze where ID = " + mID.ToString(), User.Db))
            {
                rd.MoveFirst();
                if (!rd.EOF)
                {
                    mKontoID = rd.GetLong("KontoID");
                    mSplitKonto = mKontoID;
                    foreach (KontoDaten kd in cboKonto.Items)
                    {
                        if (kd.KontoID == mKontoID)
                        {
                            cboKonto.SelectedItem = kd;
                            break;
                        }
                    }
                    mBuchungsID = rd.GetValue("BuchungsID");
                    txtRegel.Text = "vom " + mBuchungsID.Substring(6, 2) + "." + mBuchungsID.Substring(4, 2) + "." + mBuchungsID.Substring(0, 4);
                    foreach (MibelixRegelEdit reg in spRegeln.Children)
                    {
                        switch (reg.Titel)
                        {
                            case "Name":
                                reg.Text = rd.GetValue("Name").Replace('\t', ' ').ToUpper();
                                break;
                            case "Verwendungszweck":
                                reg.Text = rd.GetValue("Vwz").Replace('\t', ' ').ToUpper();
                                break;
                            case "Konto/IBAN":
                                reg.Text = rd.GetValue("KontoNummer").ToUpper();
                                break;
                            case "Betrag":
                                reg.Text = MibelixProcs.FormatBetragOut(rd.GetValue("Betrag"));
                                break;
                            case "BLZ/BIC":
                                reg.Text = rd.GetValue("BLZ_Konto").ToUpper();
                                break;
                            case "Buchungstext":
                                reg.Text = rd.GetValue("Buchungstext").ToUpper();
                                break;
                        }
                        // Assigning the property to itself runs its setter again now that Text has
                        // changed.
                        reg.Regel = reg.Regel;
                    }
                }
            }
        }
        /// <summary>
        /// Lets the user pick a split booking in frmRegelSplit as the template; only a true dialog
        /// result takes the chosen account and booking ID. DialogResult.Value expects a non-null
        /// result once the modal dialog closes.
        /// </summary>
        private void ZeigeSplitbuchungen()
        {
            frmRegelSplit frmP = new frmRegelSplit(mKontoID, mBuchungsID, this);
            frmP.ShowDialog();
            if (frmP.DialogResult.Value)
            {
                mSplitKonto = frmP.KontoID;
                mBuchungsID = frmP.BuchungsID;
                txtRegel.Text = "vom " + mBuchungsID.Substring(6, 2) + "." + mBuchungsID.Substring(4, 2) + "." + mBuchungsID.Substring(0, 4);
            }
        }
        /// <summary>
        /// Prefills a new rule from transaction mID. Unlike ShowSplitRegel, it replaces tabs and
        /// CRLF with spaces in every field, so each condition text is one line.
        /// </summary>
        private void ShowUmsatz()
        {
            using (RecordSet rd = new RecordSet("select * from Umsätze where ID = " + mID.ToString(), User.Db))
            {
                rd.MoveFirst();
                if (!rd.EOF)
                {
                    foreach (MibelixRegelEdit reg in spRegeln.Children)
                    {
                        switch (reg.Titel)
                        {
                            case "Name":
                                reg.Text = rd.GetValue("Name").ToUpper();
                                break;
                            case "Verwendungszweck":
                                reg.Text = rd.GetValue("Vwz").ToUpper();
                                break;
                            case "Konto/IBAN":
                                reg.Text = rd.GetValue("KontoNummer").ToUpper();
                                break;
                            case "Betrag":
                                reg.Text = MibelixProcs.FormatBetragOut(rd.GetValue("Betrag"));
                                break;
                            case "BLZ/BIC":
                                reg.Text = rd.GetValue("BLZ_Konto").ToUpper();
                                break;
                            case "Buchungstext":
                                reg.Text = rd.GetValue("Buchungstext").ToUpper();
                                break;
                        }
                        reg.Text = reg.Text.Replace('\t', ' ');
                        reg.Text = reg.Text.Replace("\r\n", " ");
                        reg.Regel = reg.Regel;
                    }
                    // Type 5 copies the transaction's note as the note to set; every other type
                    // takes its category as the suggested target.
                    if (mTyp == 5)
                    {
                        lblRegel.Content = "Notiz"; cmdRegel.Visibility = Visibility.Hidden;
                        txtRegel.Text = rd.GetValue("Notiz");
                    }
                    else
                    {
                        int katid = (int)rd.GetLong("Kategorie");
                        // Only positive IDs and -2 are taken as a category; other values leave
                        // mKatID unchanged.
                        if (katid > 0 || katid == -2)
                        {
                            mKatID = katid;
                            if (User.Kategorien.ItemById(katid) != null)
                                txtRegel.Text = User.Kategorien.ItemById(katid).Name;
                        }
                    }
                    int iKontoID = (int)rd.GetLong("KontoID");
                    foreach (KontoDaten kd in cboKonto.Items)
                    {
                        if (kd.KontoID == iKontoID)
                        {
                            cboKonto.SelectedItem = kd;
                            break;
                        }
                    }
                }
            }
        }
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    // The window is disabled while saving so input cannot start a second save; it
                    // is enabled again only when Speichern fails, since on success the dialog
                    // closes.
                    IsEnabled = false;
                    if (Speichern(true))
                    {
                        BralaLia.SetFlag(BralaLia.mibelixFlags.UmsRegelAssAuto, chkRegelShow.IsChecked.Value);
                        BralaLia.SetFlag(BralaLia.mibelixFlags.UmsRegelAnwenden, chkAnwenden.IsChecked.Value);
                        BralaLia.SetSetting(BralaLia.mibelixSettings.UmsRegelAnwendenAuf, cboAnwenden.SelectedIndex.ToString());
                        // The preview option is stored only for types 0 and 5, the only types for
                        // which Init shows the checkbox.
                        if (mTyp == 0 || mTyp == 5)
                            BralaLia.Serializer.CurUser.Option.Flag.UmsRegelAnwendenVorschau = chkRegelVorschau.IsChecked.Value;
                        User.DataChanged = true;
                        DialogResult = true;
                        Close();
                    }
                    else
                        IsEnabled = true;
                    break;
                case "cancel":
                    Close();
                    break;
            }
        }
        /// <summary>
        /// Returns false when validation fails or when applying the rule is cancelled; the rule
        /// record has already been written in the second case.
        /// </summary>
        private bool Speichern(bool bUnload)
        {
            if (!Plausi())
                return false;
            RecordSet rd = new RecordSet();
            int regelID = 0;
            bool bRet = true;
            GeneriereString();
            if (mEdit)
            {
                // An edit rewrites the row with the original ID and keeps its Typ and Nr. A new
                // row gets the highest ID plus 1 and the highest Nr plus 1, so it sorts last.
                regelID = (int)mRS.GetLong("ID");
                rd = new RecordSet("SELECT * FROM Regeln where ID = " + regelID.ToString(), User.Db);
            }
            else
            {
                rd = new RecordSet("SELECT * FROM Regeln ", User.Db);
                rd.AddNew();
                regelID = clsDb.FindLastID("Regeln") + 1;
                rd.SetLong("ID", regelID);
                rd.SetLong("Nr", rd.GetMax("Nr", "Regeln", User.Db) + 1);
                rd.SetLong("Typ", mTyp);
            }
            KontoDaten o = cboKonto.SelectedItem as KontoDaten;
            // A negative account ID in the combo is stored as 0, which RegelAnwenden reports as
            // "Alle Konten".
            rd.SetLong("KontoID", o.KontoID < 0 ? 0 : o.KontoID);
            rd.SetValue("Regel", mRegelString);
            // Types 5 and 6 store their text in Daten; all others store the split account and
            // booking ID joined by a tab, which Init splits again when editing.
            if (mTyp == 5 || mTyp == 6)
            {
                rd.SetValue("Daten", txtRegel.Text);
            }
            else
            {
                rd.SetValue("Daten", mSplitKonto.ToString() + "\t" + mBuchungsID);
            }
            rd.SetLong("KatID", mKatID);
            rd.Update();
            // Applying is optional; RegelAnwenden reloads the row by regelID, so Update must come
            // first.
            if (chkAnwenden.IsChecked.Value)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                bRet = RegelAnwenden(regelID);
                Mouse.OverrideCursor = null;
            }
            return bRet;
        }
        private bool Plausi()
        {
            List<string> errMsgs = new List<string>();
            int iAny = 0;
            // Only needs to know whether at least one row is checked, so the loop stops at the
            // first one.
            foreach (MibelixRegelEdit reg in spRegeln.Children)
            {
                if (reg.Checked)
                {
                    iAny++;
                    break;
                }
            }
            if (iAny == 0)
            {
                errMsgs.Add("Bitte fügen Sie zumindest eine Bedingung hinzu.");
            }
            else
            {
                if (mTyp == 5)
                {
                    if (String.IsNullOrEmpty(txtRegel.Text)) errMsgs.Add("Bitte tragen Sie die Notiz ein.");
                }
                else if (mTyp == 6)
                {
                    if (String.IsNullOrEmpty(txtRegel.Text)) errMsgs.Add("Bitte tragen Sie die Name ein.");
                }
                else if (mKatID == 0 && mTyp != 4)
                {
                    if (mTyp == 0) errMsgs.Add("Bitte wählen Sie eine Kategorie.");
                    else if (mTyp == 1) errMsgs.Add("Bitte wählen Sie ein Konto.");
                    else if (mTyp == 2) errMsgs.Add("Bitte wählen Sie eine VWZ-Zeile.");
                }
                else if (mTyp == 4)
                {
                    if (mBuchungsID == "" || mSplitKonto == 0)
                    {
                        errMsgs.Add("Bitte wählen Sie eine Splitbuchungvorlage aus.");
                    }
                }
                // Each row reports its own validation, and every failing row adds its PlausiText,
                // so the user sees all problems in one message box.
                foreach (MibelixRegelEdit reg in spRegeln.Children)
                {
                    if (!reg.Plausi)
                    {
                        errMsgs.Add(reg.PlausiText);
                    }
                }
            }
            if (errMsgs.Count > 0)
            {
                string sMsg = "";
                foreach (string s in errMsgs)
                {
                    sMsg += s + "\r\n";
                }
                MessageBox.Show(sMsg, "Fehler", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            return true;
        }
        private void GeneriereString()
        {
            string circ = "";
            string cond = "";
            mRegelString = "";
            foreach (MibelixRegelEdit reg in spRegeln.Children)
            {
                // Example: a checked row with RegelKurz "V", combo index 0 and text " ABC " adds
                // "V=*ABC~". The Betrag row and the Name row for types 2 and 6 get no "="/"N"
                // letter, and Betrag is written through FormatBetragOut.
                if (reg.Checked)
                {
                    circ = reg.Regel.cbo == 0 ? "=" : "N";
                    cond = reg.Regel.RegelKurz;
                    if (reg.Titel == "Betrag")
                    {
                        mRegelString += cond;
                        mRegelString += "*" + MibelixProcs.FormatBetragOut(reg.Regel.Text) + "~";
                    }
                    else if (reg.Titel == "Name" && mTyp == 6)
                    {
                        mRegelString += cond;
                        mRegelString += "*" + reg.Regel.Text.Trim() + "~";
                    }
                    else if (reg.Titel == "Name" && mTyp == 2)
                    {
                        mRegelString += cond;
                        mRegelString += "*" + reg.Regel.Text.Trim() + "~";
                    }
                    else
                    {
                        mRegelString += cond + circ;
                        mRegelString += "*" + reg.Regel.Text.Trim() + "~";
                    }
                }
            }
            // Drops the final "~", so "V=*ABC~" becomes "V=*ABC"; with no checked row the string
            // stays empty.
            if (mRegelString.Length > 0)
                mRegelString = mRegelString.Substring(0, mRegelString.Length - 1);
        }
        /// <summary>
        /// Applies the saved rule to existing transactions, logs and shows the count, and returns
        /// false only when the user cancels. An exception is shown and still returns true, so the
        /// dialog closes after a saved but failed apply.
        /// </summary>
        private bool RegelAnwenden(int regelID)
        {
            try
            {
                bool all = true;
                int[] regelIDs = { regelID };
                // Only category rules offer a choice: combo index 0 applies to all transactions,
                // any other index only to those without a category. Every other type uses all.
                if (mTyp == 0) all = cboAnwenden.SelectedIndex == 0;
                KontoDaten kto = cboKonto.SelectedItem as KontoDaten;
                int kontoID = kto.KontoID < 0 ? 0 : kto.KontoID;
                using (RecordSet rd = new RecordSet("SELECT * FROM Regeln where ID = " + regelID.ToString(), User.Db))
                {
                    MibelixRegeln r = new MibelixRegeln(rd, false);
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                    int l = r.UmsRegelnAnwenden(mTyp, regelIDs, Owner, kontoID, all, chkRegelVorschau.IsChecked.Value);
                    if (r.IsCanceled()) return false;
                    // Zero or fewer hits is still a success and is logged the same way, but
                    // _RefreshUmsaetze stays false, so the caller does not need to reload the
                    // transaction list.
                    if (l <= 0)
                    {
                        string s = "\r\nRegel anwenden: Typ = " + mTyp.ToString() + ", Regel = " + mRegelString;
                        if (mTyp == 0)
                        {
                            if (all)
                                s += "\r\nRegel anwenden: Auf alle vorhandene Umsätze";
                            else
                                s += "\r\nRegel anwenden: Nur auf Umsätze ohne Kategorie";
                        }
                        if (kontoID > 0)
                            s += "\r\nRegel anwenden:Konto : " + User.Konten.ItemByID(kontoID).KontoName + "\r\n";
                        else
                            s += "\r\nRegel anwenden:Alle Konten \r\n";
                        s += Logger.Log + "\r\nDie Regel wurde auf 0 Umsätze angewandt.\r\n";
                        Log.Add(s);
                        MessageBox.Show("Die Regel wurde auf 0 Umsätze angewandt.", "Regel anwenden", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return true;
                    }
                    _RefreshUmsaetze = l > 0;
                    string s1 = "\r\nRegel anwenden: Typ = " + mTyp.ToString() + ", Regel = " + mRegelString;
                    if (mTyp == 0)
                    {
                        if (all)
                            s1 += "\r\nRegel anwenden: Auf alle vorhandene Umsätze";
                        else
                            s1 += "\r\nRegel anwenden: Nur auf Umsätze ohne Kategorie";
                    }
                    if (kontoID > 0)
                        s1 += "\r\nRegel anwenden:Konto : " + User.Konten.ItemByID(kontoID).KontoName + "\r\n";
                    else
                        s1 += "\r\nRegel anwenden:Alle Konten \r\n";
                    s1 += Logger.Log + "\r\nDie Regel wurde auf " + l.ToString() + " Umsätze angewandt.\r\n";
                    Log.Add(s1);
                    MessageBox.Show("Die Regel wurde auf " + l.ToString() + " Umsätze angewandt.", "Regel anwenden", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + e.ToString(), "Regel anwenden", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            return true;
        }
        /// <summary>
        /// Type 4 opens the split picker, type 0 shows the category grid, and types 1 to 3 build a
        /// menu and open it only if it has entries. Types 5 and 6 do nothing here.
        /// </summary>
        private void cmdRegel_Click(object sender, RoutedEventArgs e)
        {
            switch (mTyp)
            {
                case 4:
                    ZeigeSplitbuchungen();
                    break;
                case 0:
                    ZeigeZuordnung();
                    break;
                case 1:
                case 2:
                case 3:
                    ZeigeZuordnung();
                    if (cmdRegel.ContextMenu != null)
                    {
                        if (cmdRegel.ContextMenu.Items.Count > 0)
                            cmdRegel.ContextMenu.IsOpen = true;
                    }
                    break;
            }
        }
        /// <summary>
        /// Takes the clicked category as the target, hides the grid and recolours the field. The
        /// Row argument is not used; ID must be a known category.
        /// </summary>
        private void grdKat_GridClicked(int Row, int ID)
        {
            mKatID = ID;
            spKat.Visibility = Visibility.Collapsed;
            txtRegel.Text = User.Kategorien.ItemById(mKatID).Name;
            SetKatColor();
        }
        private void lblErlauten_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            frmExplain frme = new frmExplain(mTyp);
            frme.ShowDialog();
        }
        /// <summary>
        /// Adds an extra condition row. mregelLfdNr only grows, so every row keeps a unique LfdNr
        /// for RegelDelete. The link is hidden once 3 extra rows exist, and each row adds 28 to the
        /// window height.
        /// </summary>
        private void lblNewRegel_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            MibelixRegel reg = new MibelixRegel();
            manzZusatzRegeln++;
            mregelLfdNr++;
            reg.LfdNr = mregelLfdNr;
            reg.IsZusatz = true;
            MibelixRegelEdit ctrl = new MibelixRegelEdit();
            ctrl.Regel = reg;
            ctrl.ShowRegelCombo = true;
            ctrl.RegelDelete += RegelDelete;
            spRegeln.Children.Add(ctrl);
            Height += 28;
            lblNewRegel.Visibility = manzZusatzRegeln < 3 ? Visibility.Visible : Visibility.Hidden;
        }
        /// <summary>
        /// Removes the extra row with LfdNr Row and gives back its 28 units of height. With fewer
        /// than 3 rows left, the link is shown again.
        /// </summary>
        private void RegelDelete(int Row)
        {
            manzZusatzRegeln--;
            foreach (MibelixRegelEdit reg in spRegeln.Children)
            {
                if (reg.Regel.LfdNr == Row)
                {
                    spRegeln.Children.Remove(reg);
                    break;
                }
            }
            lblNewRegel.Visibility = Visibility.Visible;
            Height -= 28;
        }
        private void tbRegel_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            ZeigeZuordnung();
        }
        private void tbRegel_PopupClick(string key)
        {
        }
        private void tbRegel_Click(string key)
        {
            ZeigeZuordnung();
        }
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape first closes an open category list and only closes the dialog when the list
            // is hidden.
            if (e.Key == Key.Escape)
            {
                if (spKat.Visibility == Visibility.Visible)
                    spKat.Visibility = Visibility.Collapsed;
                else
                    Close();
            }
            else
            {
                if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
                {
                    // Ctrl+P shows the log text box and makes room for it; Ctrl+A closes the
                    // dialog without saving.
                    if (e.Key == Key.P)
                    {
                        txtLog.Visibility = Visibility.Visible;
                        Height += 30;
                    }
                    else if (e.Key == Key.A)
                    {
                        e.Handled = true;
                        Close();
                    }
                }
                if (e.Key == Key.Return)
                {
                    // Return saves when the category list is hidden; otherwise it commits the
                    // category found by the last autocomplete lookup.
                    if (spKat.Visibility == Visibility.Collapsed)
                        tbUnten_Click("ok");
                    else
                        grdKat_GridClicked(grdKat.Row, _KatID);
                }
            }
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Only in auto mode is the flag written back, as the checkbox state, or false if the
            // checkbox is hidden.
            if (mAuto)
                BralaLia.Flag.UmsRegelAssAuto = chkRegelShow.Visibility == Visibility.Visible && chkRegelShow.IsChecked.Value;
        }

        /// <summary>
        /// Autocomplete for the category search. sKategorie holds the typed prefix, and the rest of
        /// the matched name is shown selected after it. Example: prefix "LE" matching
        /// "LEBENSMITTEL" shows the full name with selection start 2 and length 10.
        /// </summary>
        private void txtKat_KeyUp(object sender, KeyEventArgs e)
        {
            if (!bAcceptKat)
                return;
            bAcceptKat = false;
            if (e.Key == Key.Escape)
            {
                spKat.Visibility = Visibility.Collapsed;
                bAcceptKat = true;
            }
            else if (String.IsNullOrEmpty(txtKat.Text))
            {
                sKategorie = "";
                bAcceptKat = true;
            }
            else if (e.Key == Key.Return)
            {
                grdKat_GridClicked(0, _KatID);
                bAcceptKat = true;
            }
            else
            {
                bool bDelete = false;

                // Backspace or Delete shortens the prefix by one and then looks up again, unless
                // the box is empty.
                if (e.Key == Key.Back || e.Key == Key.Delete)
                {
                    e.Handled = false;
                    bAcceptKat = true;
                    if (String.IsNullOrEmpty(txtKat.Text))
                        return;
                    bDelete = true;
                    if (sKategorie.Length > 0)
                        sKategorie = sKategorie.Substring(0, sKategorie.Length - 1);
                }
                else
                {
                    if (e.Key == Key.Tab || e.Key == Key.LeftShift || e.Key == Key.RightShift)
                    {
                        bAcceptKat = true;
                        return;
                    }
                    else if (e.Key == Key.End)
                    {
                        sKategorie = txtKat.Text;
                        bAcceptKat = true;
                        return;
                    }
                    // Right extends the prefix by one character of the suggestion, up to its full
                    // length; Left shortens it, and at length 0 nothing is looked up.
                    if (e.Key == Key.Right)
                    {
                        if (sKategorie.Length < txtKat.Text.Length)
                            sKategorie = txtKat.Text.Substring(0, sKategorie.Length + 1);
                        else
                            sKategorie = txtKat.Text;
                        bDelete = true;
                    }
                    else if (e.Key == Key.Left)
                    {
                        if (sKategorie.Length > 0)
                            sKategorie = txtKat.Text.Substring(0, sKategorie.Length - 1);
                        else
                        {
                            sKategorie = "";
                            bAcceptKat = true;
                            return;
                        }
                        bDelete = true;
                    }
                }
                if (!bDelete)
                {                    
                    // With no selection, the whole text is the prefix. With an autocompleted
                    // selection, the key is appended to the prefix: letter keys by their
                    // one-character name, other keys through GetKey.
                    if (txtKat.SelectionLength == 0)
                    {
                        sKategorie = txtKat.Text;
                    }
                    else
                    {
                        if (sKategorie.Length == txtKat.Text.Length - 1) sKategorie = txtKat.Text;
                        else
                        {
                            if (e.Key.ToString().Length == 1) sKategorie += e.Key.ToString();
                            else
                            {
                                sKategorie += GetKey(e.Key);
                            }
                        }
                    }
                }
                string sAutoText = "";
                // The lookup is done on the upper-cased prefix; on a match, the suggestion text
                // and its selection are set and _KatID is updated for Return.
                if (grdKat.SelectKategorie(sKategorie.ToUpper(), ref sAutoText, ref _KatID))
                {
                    txtKat.Text = sAutoText;
                    txtKat.SelectionStart = sKategorie.Length;
                    txtKat.SelectionLength = txtKat.Text.Length - sKategorie.Length;
                    txtKat.SelectedText = txtKat.Text.Substring(sKategorie.Length);
                }
                bAcceptKat = true;
            }
        }
        /// <summary>
        /// Turns a key into the character it types. Example: NumPad5 is "NumPad5".Substring(6) =
        /// "5", and D7 is "D7".Substring(1) = "7". Modifier keys give "", and unlisted keys return
        /// their enum name.
        /// </summary>
        public string GetKey(Key key)
        {
            switch (key)
            {
                case Key.NumPad0: case Key.NumPad1: case Key.NumPad2: case Key.NumPad3: case Key.NumPad4:
                case Key.NumPad5: case Key.NumPad6: case Key.NumPad7: case Key.NumPad8: case Key.NumPad9:
                    return key.ToString().Substring(6);
                case Key.D0: case Key.D1: case Key.D2: case Key.D3: case Key.D4: case Key.D5:
                case Key.D6: case Key.D7: case Key.D8: case Key.D9:
                    return key.ToString().Substring(1);
                case Key.Subtract: case Key.OemMinus:
                    return "-";
                case Key.Add: case Key.OemPlus:
                    return "+";
                case Key.Multiply:
                    return "*";
                case Key.OemPeriod:
                    return ".";
                case Key.Decimal: case Key.OemComma:
                    return ",";
                case Key.Divide:
                    return "/";
                case Key.LeftShift: case Key.RightShift: case Key.LeftCtrl: case Key.RightCtrl: case Key.LeftAlt: case Key.RightAlt: case Key.System:
                    return "";
                case Key.Space:
                    return " ";
                default:
                    break;
            }
            return key.ToString();
        }

        /// <summary>
        /// Only category rules are coloured: income categories green, other categories red, except
        /// the two named pseudo-categories, which stay black like an unknown ID.
        /// </summary>
        private void SetKatColor()
        {
            if(mTyp == 0)
            {
                KategorieDaten k = User.Kategorien.ItemById(mKatID);
                if(k == null)
                {
                    txtRegel.Foreground = Brushes.Black;

                }
                else if(k.Einnahme)
                    txtRegel.Foreground = Brushes.Green;
                else
                {
                    if (k.Name == "(Keine)" || k.Name == "(Umbuchung)")
                        txtRegel.Foreground = Brushes.Black;
                    else
                        txtRegel.Foreground = Brushes.Red;
                }
            }
            else
            {
                txtRegel.Foreground = Brushes.Black;
            }
        }
    }
}
