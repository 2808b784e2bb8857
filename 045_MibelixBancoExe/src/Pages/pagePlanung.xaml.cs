/*
 * Maintains the planning records of the Bestand table on a WPF page that runs in one of two modes,
 * known direct debits or planned payments, chosen in the constructor by SetModus. The option
 * buttons and cboArt decide the numeric type code mTyp and the status filters. zeigeDaten then
 * sets field visibility, and zeigeListe fills grdDaten through clsGrid.GridFillPlanung. Clicking a
 * row loads that record through zeigeDetails into the edit fields and sets mbEdit and mEditID, so
 * the next save by WriteBestand updates that record instead of adding one. Toolbar and
 * context-menu keys arrive as strings and are dispatched by tbUnten_Click, tbDaten_Click and
 * PopupClick to the delete, mark, convert, copy, export and print actions.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Exe.Pages;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.WpfControls;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Mibelix.Banco.Exe.Pages
{
    /// <summary>
    /// Interaktionslogik für pagePlanung.xaml
    /// </summary>
    public partial class pagePlanung : MibelixPageBase
    {
        #region MemberVars

        /// <summary>
        /// Opens the page for a new entry; bLastModus true selects the direct-debit mode, false the
        /// planned-payment mode. Every constructor runs Init before SetModus, so the controls exist
        /// before the page is announced to the main menu.
        /// </summary>
        public pagePlanung(bool bLastModus)
        {
            Init();
            SetModus(bLastModus);
        }
        /// <summary>
        /// Sets mAusUmsatz, which makes MibelixPage_Loaded skip clearing the detail fields and
        /// resetting cboDA to its first item.
        /// </summary>
        public pagePlanung(int KontoID, bool bLastModus)
        {
            Init();
            mAusUmsatz = true;
            SetModus(bLastModus);
        }
        /// <summary>
        /// Opens the page on an existing record. A positive editID is kept as mEditID with mbEdit
        /// set, and mEditArt picks the option button in MibelixPage_Loaded: 0 selects optArt1, any
        /// other value optArt2. After the grid loads, zeigeListe selects the row with mEditID when
        /// no saved row index applies. Zero or a negative editID behaves like the first
        /// constructor.
        /// </summary>
        public pagePlanung(int KontoID, bool bLastModus, int editID, int editArt)
        {
            Init();
            if (editID > 0)
            {
                mEditID = editID;
                mbEdit = true;
                mEditArt = editArt;
            }
            else
            {
                mEditID = 0;
                mbEdit = false;
            }
            SetModus(bLastModus);
        }

        /// <summary>
        /// Grid row to restore after the next reload; -1 means none, and zeigeListe ignores it when
        /// it lies outside the current row count.
        /// </summary>
        private int mSel;
        /// <summary>
        /// Result of the last GridFillPlanung call; the delete, mark and convert actions do nothing
        /// while it is false.
        /// </summary>
        private bool mbDataExist;
        /// <summary>
        /// Status filters passed to GridFillPlanung. Only cboArt_SelectionChanged sets them, and
        /// only for the first option in planned-payment mode, so at most one of the three is true.
        /// </summary>
        private bool mbOffene;
        private bool mbFaellige;
        private bool mbErledigte;
        /// <summary>
        /// True while the detail fields show the record mEditID, so WriteBestand updates that row;
        /// false makes WriteBestand insert a new record.
        /// </summary>
        private bool mbEdit;
        private bool mAusUmsatz = false;
        /// <summary>
        /// Category ID for the entry in the fields, 0 after ClearDetails; set by the category
        /// picker, the recipient lookup or a loaded record, and written unchanged by WriteBestand.
        /// </summary>
        private int mKategorie;
        private int mEditArt;
        private int mEditID;
        /// <summary>
        /// Brushes for the labels beside the match checkboxes; RefreshLayout creates them, and
        /// ClearDetails and the TextChanged handlers switch labels between them.
        /// </summary>
        private SolidColorBrush brush_Disabled;
        private Brush brush_Fore;
        private eModus mModus;
        /// <summary>
        /// Record type code that filters the grid and decides which fields and menu entries appear;
        /// cboArt_SelectionChanged sets it to 41 or 48 in direct-debit mode and to 32 or 40 in
        /// planned-payment mode, the same codes WriteBestand stores.
        /// </summary>
        private int mTyp;

        #endregion


        #region Init

        /// <summary>
        /// Stores the mode and the matching page identifier and hands that identifier to the main
        /// menu.
        /// </summary>
        private void SetModus(bool bLastModus)
        {
            if (bLastModus)
            {
                mModus = eModus.Lastschrift;
                Page = BralaLia.mibelixPages.Lastschrift;
            }
            else
            {
                mModus = eModus.PlanZahl;
                Page = BralaLia.mibelixPages.PlanZahl;
            }
            Global.MainWin.mainMenu.Page = Page;
        }

        /// <summary>
        /// Builds both toolbars with the keys that tbDaten_Click and tbUnten_Click switch on, sets
        /// the user database as data source for the name and category boxes and selects the first
        /// amount rule. RefreshLayout runs last so brush_Disabled exists before MibelixPage_Loaded
        /// calls ClearDetails.
        /// </summary>
        private void Init()
        {
            ///// InitializeComponent
            InitializeComponent();
            ///// Control & Variablen initialisieren
            dock.Init(spDock, spHeader);
            tbDaten.Add("_Speichern", "save", "speichern", "Daten speichern");
            tbDaten.Add("_Leeren", "clear", "leeren", "Daten der Felder leeren");
            tbUnten.Add("_Löschen", "delete", "delete", "Markierte Einträge löschen");
            tbUnten.Add("Lastschriften a_brufen", "abruf", "abruf", "Ruft online vom Institut den Bestand an rückgabefähigen Lastschriften ab");
            tbUnten.Add("_Abgleich mit Umsätzen", "abgleich", "kategorien", "Abgleich der geplanten Eingänge mit den Umsätzen durchführen");
            // The popup button opens the menu that tbUnten_Popup builds with zeigePopup in its
            // reduced form.
            tbUnten.AddPopup("_Mehr ...", "zusatz", "Klicken Sie hier für weitere Funktionen");

            txtName.DataSource = User.Db;
            txtKategorie.DataSource = User.Db;
            cboBetrag.SelectedIndex = 0;
            mSel = -1;
            RefreshLayout();
        }

        private void MibelixPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The order of cboDA is fixed: index 0 no date, 1 once, 2 to 9 monthly with Turnus 1,
            // 2, 3, 4, 5, 6, 9 and 12, and 10 to 14 weekly with Turnus 1, 2, 4, 5 and 10.
            // cboDA_SelectionChanged, zeigeDetailDaten, WriteBestand and CheckInhalt rely on these
            // positions.
            cboDA.Items.Add(new planTermine() { OhneTermin = true, Text = "ohne Termin" });
            cboDA.Items.Add(new planTermine() { Einmalig = true, Text = "einmalig" });
            cboDA.Items.Add(new planTermine() { Monatlich = true, Turnus = 1, Text = "jeden Monat" });
            cboDA.Items.Add(new planTermine() { Monatlich = true, Turnus = 2, Text = "jeden 2. Monat" });
            cboDA.Items.Add(new planTermine() { Monatlich = true, Turnus = 3, Text = "jeden 3. Monat" });
            cboDA.Items.Add(new planTermine() { Monatlich = true, Turnus = 4, Text = "jeden 4. Monat" });
            cboDA.Items.Add(new planTermine() { Monatlich = true, Turnus = 5, Text = "jeden 5. Monat" });
            cboDA.Items.Add(new planTermine() { Monatlich = true, Turnus = 6, Text = "jedes Halbjahr" });
            cboDA.Items.Add(new planTermine() { Monatlich = true, Turnus = 9, Text = "jeden 9. Monat" });
            cboDA.Items.Add(new planTermine() { Monatlich = true, Turnus = 12, Text = "jedes Jahr" });
            cboDA.Items.Add(new planTermine() { Turnus = 1, Text = "jede Woche" });
            cboDA.Items.Add(new planTermine() { Turnus = 2, Text = "jede 2. Woche" });
            cboDA.Items.Add(new planTermine() { Turnus = 4, Text = "jede 4. Woche" });
            cboDA.Items.Add(new planTermine() { Turnus = 5, Text = "jede 5. Woche" });
            cboDA.Items.Add(new planTermine() { Turnus = 10, Text = "jede 10. Woche" });

            // WriteBestand stores index 0 as AbgleichKonto 0 and index 1 as -1, and
            // zeigeDetailDaten maps them back.
            cboKonto.Items.Add("für aktuelles Konto");
            cboKonto.Items.Add("für alle Konten");
            cboKonto.SelectedIndex = 0;

            if (mModus == eModus.Lastschrift)
            {
                optArt1.Content = "Bekannte Lastschriften";
                optArt2.Content = "Legitimierte Empfänger";
                dock.Items[0].Title = "Bekannte Lastschriften";
            }
            else
            {
                optArt1.Content = "Erwartete Zahlungseingänge";
                optArt2.Content = "Geplante Zahlungsausgänge";
                dock.Items[0].Title = "Geplante Zahlungen";
            }
            
            // Both date pickers start at today, so a new scheduled entry uses today as its first
            // and last date unless changed.
            dtpTermin.SelectedDate = DateTime.Today;
            dtpTerminLetzt.SelectedDate = DateTime.Today;

            // The checked option decides mTyp: optArt_Click, which optArt1_Checked forwards to,
            // refills cboArt and selects its first entry, and cboArt_SelectionChanged derives mTyp
            // from the checked button and reloads the grid.
            if (mbEdit)
            {
                if (mEditArt == 0) optArt1.IsChecked = true;
                else optArt2.IsChecked = true;
            }
            else
            {
                optArt1.IsChecked = true;
            }
            
            // A plain new entry starts with empty detail fields and the no-date schedule; an edit,
            // or a page opened with mAusUmsatz, keeps what the fields already hold.
            if (!mbEdit & !mAusUmsatz)
            {
                ClearDetails();
                cboDA.SelectedIndex = 0;
            }
        }

        public override void Aktualisiere()
        {
        }

        /// <summary>
        /// Rebuilds the two label brushes, a fixed grey for disabled labels and the themed tab text
        /// colour, and applies the themed one to the four match checkboxes. Labels that already
        /// hold a brush keep the old object until their TextChanged handler or ClearDetails assigns
        /// again.
        /// </summary>
        public override void RefreshLayout()
        {
            brush_Disabled = new SolidColorBrush(
                Color.FromArgb(255, 176, 176, 176));
            brush_Fore = BralaLia.Serializer.Colors.Farben.GetColor(
                          BanCoColors.eColors.TabTextForeground);
            chkBic.Foreground = brush_Fore;
            chkIban.Foreground = brush_Fore;
            chkName.Foreground = brush_Fore;
            chkVwz.Foreground = brush_Fore;
        }

        /// <summary>
        /// Asks for the print range, offering the selection option only when rows are selected, and
        /// prints grdDaten only if the dialog returns a result and BralaLia.IsAllowed grants the
        /// function.
        /// </summary>
        public override void Drucken()
        {
            bool w_ZeigeMarkiert = false;
            DruckOptionen options;

            if (grdDaten.SelectedRows.Count > 0) w_ZeigeMarkiert = true;
            options = clsDruck.WähleDruckBereich(DruckModus.Bestand, w_ZeigeMarkiert, null, null);
            if (options.Result)
            {
                if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Chain01))
                {
                    string w_Bezeichnung = "";
                    if (mModus == eModus.Lastschrift)
                    {
                        if (optArt1.IsChecked.Value)
                        {
                            w_Bezeichnung = "Liste der bekannten Lastschriften";
                        }
                        else if (optArt2.IsChecked.Value)
                        {
                            w_Bezeichnung = "Liste der legitimierten Empfängers";
                        }
                    }
                    else
                    {
                        if (optArt1.IsChecked.Value)
                        {
                            w_Bezeichnung = "Liste der geplanten Zahlungs-Eingänge";
                        }
                        else if (optArt2.IsChecked.Value)
                        {
                            w_Bezeichnung = "Liste der geplanten Zahlungs-Ausgänge";
                        }
                    }

                    // The single body line is the list title picked from mode and checked option;
                    // the sum array is passed empty, so no totals are printed.
                    string[] w_Head;
                    string[] w_Body;
                    string[] w_Foot;
                    string[] w_Summe;
                    w_Body = new string[] { w_Bezeichnung };
                    w_Head = clsDruck.GetHeader();
                    w_Foot = clsDruck.GetFooter();
                    w_Summe = new string[0];
                    grdDaten.Druck(options, w_Head, w_Body, w_Foot, w_Summe);
                }
            }
        }

        /// <summary>
        /// Closing the page is never blocked.
        /// </summary>
        public override bool PageClosing()
        {
            return true;
        }

        /// <summary>
        /// A different account invalidates both the saved row and the edit target, so both are
        /// cleared before the grid reloads for the new account.
        /// </summary>
        public override void KontoChanged()
        {
            mSel = -1;
            mbEdit = false;
            zeigeDaten();
        }
        
        #endregion

        #region Events

        /// <summary>
        /// Dispatches the lower toolbar keys registered in Init; other keys are ignored.
        /// </summary>
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "delete":
                    Loeschen();
                    break;

                case "abruf":
                    pAbrufLastschriften();
                    break;

                case "abgleich":
                    PlanEingangAbgleich();
                    break;
            }
        }


        /// <summary>
        /// Derives mTyp and the status filter from the checked option and cboArt, then reloads. In
        /// planned-payment mode with the first option, cboArt index 1 sets mbOffene, 2 mbErledigte
        /// and 3 mbFaellige; index 0 or any other value leaves all three false, which lists every
        /// type 32 record.
        /// </summary>
        private void cboArt_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            mbOffene = false;
            mbFaellige = false;
            mbErledigte = false;
            if (mModus == eModus.Lastschrift)
            {
                if (optArt1.IsChecked.Value) mTyp = 41;
                else mTyp = 48;
            }
            else
            {
                if (optArt1.IsChecked.Value)
                {
                    mTyp = 32;
                    switch (cboArt.SelectedIndex)
                    {
                        case 1:
                            mbOffene = true;
                            break;
                        case 2:
                            mbErledigte = true;
                            break;
                        case 3:
                            mbFaellige = true;
                            break;
                    }
                }
                else mTyp = 40;
            }
            zeigeDaten();
        }

        private void cboTyp_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            zeigeDaten();
        }

        #region DA

        /// <summary>
        /// Shows or hides the date controls for the chosen schedule and rebuilds the match-window
        /// list. Index 0 hides them all; index 1 hides the last-date controls, labels the date 'am'
        /// and puts the windows Tage 0 and -1 ahead of the day ranges; every repeating schedule
        /// shows the last-date controls with the label 'ab'. The list starts at its first entry, so
        /// a single payment defaults to Tage 0 and a repeating one to 5.
        /// </summary>
        private void cboDA_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboDA.SelectedIndex == 0)
            {
                tbTage.Visibility = Visibility.Hidden;
                cboTage.Visibility = Visibility.Hidden;
                spTermin.Visibility = Visibility.Hidden;
            }
            else
            {
                planTermine w_Termin = cboDA.SelectedItem as planTermine;
                if (w_Termin != null)
                {
                    tbTage.Visibility = Visibility.Visible;
                    cboTage.Visibility = Visibility.Visible;
                    spTermin.Visibility = Visibility.Visible;
                    dtpTermin.Visibility = Visibility.Visible;
                    cboTage.Items.Clear();
                    if (cboDA.SelectedIndex == 1)
                    {
                        dtpTerminLetzt.Visibility = Visibility.Hidden;
                        chkLetztmals.Visibility = Visibility.Hidden;
                        lblFaellig.Content = "am";
                        cboTage.Items.Add(new planTage() { Tage = 0, Text = "an beliebigem Termin" });
                        cboTage.Items.Add(new planTage() { Tage = -1, Text = "spätestens zum gewählten Termin" });
                    }
                    else
                    {
                        dtpTerminLetzt.Visibility = Visibility.Visible;
                        chkLetztmals.Visibility = Visibility.Visible;
                        lblFaellig.Content = "ab";
                    }
                    cboTage.Items.Add(new planTage() { Tage = 5, Text = "innerhalb 5 Tage um Termin" });
                    cboTage.Items.Add(new planTage() { Tage = 8, Text = "innerhalb 8 Tage um Termin" });
                    cboTage.Items.Add(new planTage() { Tage = 10, Text = "innerhalb 10 Tage um Termin" });
                    cboTage.Items.Add(new planTage() { Tage = 20, Text = "innerhalb 20 Tage um Termin" });
                    // zeigeDetailDaten selects a stored AbgleichTage afterwards, so this default
                    // stays for new entries, a stored 0 or a value not in the list.
                    cboTage.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Only toggles IsEnabled; the chk*_Click handlers use it to enable the combo box or label
        /// that belongs to a match checkbox.
        /// </summary>
        private void EnableElement(FrameworkElement element, bool enabled)
        {
            element.IsEnabled = enabled;
        }

        /// <summary>
        /// The last-date picker is editable only while its checkbox is ticked, and WriteBestand
        /// writes a Letztmals date only in that case.
        /// </summary>
        private void chkLetztmals_Click(object sender, RoutedEventArgs e)
        {
            if (chkLetztmals.IsChecked.Value) dtpTerminLetzt.IsEnabled = true;
            else dtpTerminLetzt.IsEnabled = false;
        }


        #endregion

        /// <summary>
        /// Remembers the clicked row so reloads keep it and loads its record into the fields. The
        /// delete button is enabled only when at least one row is selected; when the user has no
        /// accounts its state is left as it was.
        /// </summary>
        private void grdDaten_GridClicked(int Row, int ID)
        {
            mSel = grdDaten.Row;
            zeigeDetails();
            if (User.Konten.Count > 0)
            {
                if (grdDaten.SelectedRows.Count > 0) tbUnten.Button("delete").IsEnabled = true;
                else tbUnten.Button("delete").IsEnabled = false;
            }
        }


        #endregion


        #region Anzeigen

        /// <summary>
        /// Sets visibility by mTyp before loading the list: type 48 hides schedule, date,
        /// amount-due text and account choice; type 41 keeps schedule and date but hides the
        /// account choice, so WriteBestand gives those records no AbgleichKonto; the other types
        /// show everything.
        /// </summary>
        private void zeigeDaten()
        {
            if (mTyp == 48)
            {
                cboDA.Visibility = Visibility.Hidden;
                spTermin.Visibility = Visibility.Hidden;
                cboKonto.Visibility = Visibility.Collapsed;
                tbBetragFaellig.Visibility = Visibility.Hidden;
            }
            else
            {
                tbBetragFaellig.Visibility = Visibility.Visible;
                cboDA.Visibility = Visibility.Visible;
                spTermin.Visibility = Visibility.Visible;
                if (mTyp == 41)
                {
                    cboKonto.Visibility = Visibility.Collapsed;
                }
                else
                {
                    cboKonto.Visibility = Visibility.Visible;
                }
            }

            zeigeListe();
        }

        /// <summary>
        /// Sets the dock titles and which of the retrieve and reconcile buttons is visible, fills
        /// grdDaten for mTyp and the status flags, and then restores a selection. The account part
        /// of the title comes from the active account unless all accounts are shown, and stays
        /// empty when there is no active account.
        /// </summary>
        private void zeigeListe()
        {
            string sText = "";
            RecordSet rs1 = new RecordSet();
            KontoDaten kto = User.AktivKonto;
            
            if (User.AlleKonten)
            {
                sText = "alle Konten";
            }
            else
            {
                if (kto != null)
                {
                    sText = kto.KontoName;
                }
            }

            if (mModus == eModus.Lastschrift)
            {
                dock.Items[0].Title = "Bekannte Lastschriften";
                if (optArt1.IsChecked.Value)
                {
                    dock.Items[1].Title = "Bekannte Lastschriften für " + sText;
                }
                else if (optArt2.IsChecked.Value)
                {
                    dock.Items[1].Title = "Legitimierte Empfänger  für " + sText;
                }
                tbUnten.Button("abruf").Visibility = Visibility.Visible;
                tbUnten.Button("abgleich").Visibility = Visibility.Collapsed;
            }
            else
            {
                dock.Items[0].Title = "Geplante Zahlungen";
                if (optArt1.IsChecked.Value)
                {
                    dock.Items[1].Title = "Erwartete Zahlungs-Eingänge für " + sText;
                    tbUnten.Button("abgleich").Visibility = Visibility.Visible;
                }
                else if (optArt2.IsChecked.Value)
                {
                    dock.Items[1].Title = "Geplante Zahlungs-Ausgänge für " + sText;
                    tbUnten.Button("abgleich").Visibility = Visibility.Collapsed;
                }
                tbUnten.Button("abruf").Visibility = Visibility.Collapsed;
            }
            // rs1 is a fresh record set handed to the fill routine; the returned flag decides
            // whether a selection is restored and whether delete, mark and convert act at all.
            mbDataExist = clsGrid.GridFillPlanung(grdDaten, rs1, mTyp, mbOffene, mbFaellige, mbErledigte, User.AlleKonten);
            if (mbDataExist)
            {
                // A saved row index wins over the edit target; only when mSel is -1 or out of
                // range is the row with mEditID searched, which is how the edit constructor lands
                // on its record. After a save, mSel is 0, so the first row is selected and loaded.
                if (mSel >= 0 && mSel < grdDaten.Rows)
                {
                    grdDaten.Row = mSel;
                    zeigeDetails();
                }
                else
                {
                    if (mbEdit)
                    {
                        grdDaten.SelectRowWithID(mEditID);
                        zeigeDetails();
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the Bestand record behind the current grid row and, when found, loads it into
        /// the fields and makes it the edit target; a lookup miss leaves fields and edit state
        /// unchanged.
        /// </summary>
        private void zeigeDetails()
        {
            RecordSet rsBestand = new RecordSet();

            if (clsDb.sucheBestand(grdDaten.GetRowData(grdDaten.Row), rsBestand))
            {
                zeigeDetailDaten(rsBestand);
                mbEdit = true;
                mEditID = grdDaten.GetRowData(grdDaten.Row);
            }
        }

        /// <summary>
        /// Fills the detail controls from a Bestand record after clearing them. Abgleich is a
        /// colon-separated list of match tags such as ':BET_MAX:NAM:KTO:'; each checkbox is ticked
        /// only when its field holds a value and its tag is in the list.
        /// </summary>
        private void zeigeDetailDaten(RecordSet rsBestand)
        {
            string sAbgleich, w_Einheit, s, s2, sBetrag, w_AusfDatum;
            int w_Turnus;
            bool w_Monatlich = true;

            ClearDetails();

            sAbgleich = rsBestand.GetValue("Abgleich");
            // Records without Abgleich get a default list from AusfTag: 0 gives
            // ':BET_GEN:KTO:BLZ:', 1 gives ':BET_MAX:KTO:BLZ:', any other value ':KTO:BLZ:'.
            if (sAbgleich == "")
            {
                if (rsBestand.GetLong("AusfTag") == 0) sAbgleich = ":BET_GEN";
                else if (rsBestand.GetLong("AusfTag") == 1) sAbgleich = ":BET_MAX";
                sAbgleich += ":KTO:BLZ:";
            }
            // ZeitEinheit 'W' marks a weekly schedule; any other value, including empty, is
            // searched among the monthly entries of cboDA.
            w_Einheit = rsBestand.GetValue("ZeitEinheit");
            w_Turnus = rsBestand.GetLong("Turnus");
            w_AusfDatum = rsBestand.GetValue("AusfDatum");
            if (w_Einheit == "W")
            {
                w_Monatlich = false;
            }
            // Type 48 records are shown without a date, in line with zeigeDaten hiding the
            // schedule for that type.
            if (rsBestand.GetLong("Typ") == 48)
            {
                w_AusfDatum = "";
            }

            // The indices of cboDA follow the order of the items added in MibelixPage_Loaded: 0
            // means no date, 1 means once, and 2 and above are repeating schedules.
            if (w_AusfDatum == "")
            {
                cboDA.SelectedIndex = 0;
            }
            else
            {
                dtpTermin.SelectedDate = MibelixProcs.ConvHbci2Date(w_AusfDatum);
                // A date with Turnus 0 means a single payment.
                if (w_Turnus == 0)
                {
                    cboDA.SelectedIndex = 1;
                }
                else
                {
                    // Searches the repeating entries for the same unit and interval. ZeitEinheit
                    // 'W' with Turnus 2 matches index 11, 'jede 2. Woche'. When nothing matches,
                    // such as monthly Turnus 7, cboDA keeps its earlier selection, since
                    // ClearDetails does not reset it.
                    for (int iC = 2; iC < cboDA.Items.Count; iC++)
                    {
                        planTermine w_Item = cboDA.Items[iC] as planTermine;
                        if (w_Item != null)
                        {
                            if (w_Item.Monatlich == w_Monatlich && w_Item.Turnus == w_Turnus)
                            {
                                cboDA.SelectedIndex = iC;
                                break;
                            }
                        }
                    }
                }
            }
            // An empty Letztmals means no end date; otherwise the date is shown and its picker
            // enabled.
            if (rsBestand.GetValue("Letztmals") == "")
            {
                chkLetztmals.IsChecked = false;
                dtpTerminLetzt.IsEnabled = false;
            }
            else
            {
                chkLetztmals.IsChecked = true;
                dtpTerminLetzt.SelectedDate = MibelixProcs.ConvHbci2Date(rsBestand.GetValue("Letztmals"));
                dtpTerminLetzt.IsEnabled = true;
            }

            // WriteBestand stores amounts with a leading minus for every type except 32, so the
            // minus is dropped for display: '-12,50' shows as '12,50'. A lone '-' is shown as it
            // is.
            sBetrag = rsBestand.GetValue("Betrag");
            if (sBetrag != "")
            {
                if (sBetrag.StartsWith("-") && sBetrag.Length > 1) txtBetrag.Text = sBetrag.Substring(1);
                else txtBetrag.Text = sBetrag;
                // The amount tag maps to cboBetrag as BET_GEN to 0, BET_MAX to 1 and BET_MIN to 2,
                // the same order WriteBestand uses to build it.
                if (sAbgleich.Contains(":BET_GEN"))
                {
                    cboBetrag.SelectedIndex = 0;
                    chkBetrag.IsChecked = true;
                }
                else if (sAbgleich.Contains(":BET_MAX"))
                {
                    cboBetrag.SelectedIndex = 1;
                    chkBetrag.IsChecked = true;
                }
                else if (sAbgleich.Contains(":BET_MIN"))
                {
                    cboBetrag.SelectedIndex = 2;
                    chkBetrag.IsChecked = true;
                }
                else chkBetrag.IsChecked = false;
            }

            // Each identifying field is filled only when stored non-empty, and its checkbox
            // follows its tag: KTO for the account, BLZ for the bank code, NAM for the name, VWZ
            // for the reference.
            s = rsBestand.GetValue("EmpfKonto");
            if (s != "")
            {
                txtIban.Text = s;
                chkIban.IsChecked = sAbgleich.Contains(":KTO");
            }
            s2 = rsBestand.GetValue("EmpfBLZ");
            if (s2 != "")
            {
                txtBic.Text = s2;
                chkBic.IsChecked = sAbgleich.Contains(":BLZ");
            }
            s = rsBestand.GetValue("Name");
            if (s != "")
            {
                txtName.Text = s;
                chkName.IsChecked = sAbgleich.Contains(":NAM");
            }
            s = rsBestand.GetValue("Vwz");
            if (s != "")
            {
                txtVwz.Text = s;
                chkVwz.IsChecked = sAbgleich.Contains(":VWZ");
            }
            mKategorie = rsBestand.GetLong("Kategorie");
            txtKategorie.Text = User.Kategorien.NameByID(mKategorie);

            // The stored window is searched only when cboTage is visible. Its entries were rebuilt
            // for the schedule chosen above, so 0 and -1 can only be found for a single payment; a
            // stored 0 skips the search and keeps the default.
            int AbgleichTage = (int)rsBestand.GetLong("AbgleichTage");
            if (AbgleichTage != 0)
            {
                if (cboTage.Visibility == Visibility.Visible)
                {
                    for (int t = 0; t < cboTage.Items.Count; t++)
                    {
                        planTage w_Item = cboTage.Items[t] as planTage;
                        if (w_Item != null)
                        {
                            if (w_Item.Tage == AbgleichTage)
                            {
                                cboTage.SelectedIndex = t;
                                break;
                            }
                        }
                    }
                }
            }

            // Restored only while the account choice is visible: -1 selects 'für alle Konten', any
            // other value the current account.
            int AbgleichKonto = (int)rsBestand.GetLong("AbgleichKonto");
            if (cboKonto.Visibility == Visibility.Visible)
            {
                if (AbgleichKonto == -1)
                {
                    cboKonto.SelectedIndex = 1;
                }
                else
                {
                    cboKonto.SelectedIndex = 0;
                }
            }
        }

        public void DruckeListe(bool NurMarkierung)
        {
        }

        #endregion


        #region Service

        /// <summary>
        /// Shows a help text chosen by mode and checked option.
        /// </summary>
        private void Image_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (mModus == eModus.Lastschrift)
            {
                if (optArt1.IsChecked.Value) BralaLia.MsgBox(
                    "Mit dieser Funktion können Sie bekannte Lastschriften, die " +
                    "regelmäßig von Ihrem Konto abgebucht werden, verwalten. " +
                    "Geben Sie hier die bekannten Daten der Lastschrift ein und wählen Sie " +
                    "rechts daneben, welche Daten für die Erkennung der Lastschrift verwendet " +
                    "werden sollen. Wird die Lastschrift erkannt, dann wird diese in den Umsätzen " +
                    "nicht mehr als unbekannt markiert.");
                else BralaLia.MsgBox(
                    "Mit dieser Funktion können Sie Empfänger für Lastschriften von Ihrem Konto legitimieren. " +
                    "Lastschriften von diesen Empfängern werden dann nicht mehr als 'unbekannte Lastschrift' markiert. " +
                    "Geben Sie hier die bekannten Daten des Empfängers ein und wählen Sie " +
                    "rechts daneben, welche Daten für die Erkennung verwendet " +
                    "werden sollen. Wird der Empfänger erkannt, dann wird diese Lastschrift " +
                    "in den Umsätzen nicht mehr als unbekannt markiert.");
            }
            else
            {
                if (optArt1.IsChecked.Value) BralaLia.MsgBox(
                    "Tragen Sie hier die Daten eines erwarteten Zahlungs-Eingangs ein.\n" +
                    "Immer wenn neue Umsätze abgerufen werden, erfolgt ein Abgleich, ob die Zahlungen eingegangen sind. " +
                    "Für den Abgleich werden die Bedingungen vewendet, die Sie rechts aktivieren. " +
                    "In der Business-Version werden Sie automatisch benachrichtigt, wenn ein Zahlungs-Eingang erfolgt oder überfällig ist.");
                else BralaLia.MsgBox(
                "Tragen Sie hier die Daten eines geplanten Zahlungs-Ausgangs ein.\n" +
                "So sehen Sie in der Umsatz-Vorschau Ihre zukünftigen Ausgaben. " +
                "Für den Abgleich mit den Umsätzen, ob die Zahlung bereits erfolgt ist, " +
                "werden die Bedingungen vewendet, die Sie rechts aktivieren.");
            }
        }

        /// <summary>
        /// Rebuilds the cboArt filter list for the mode and checked option and selects its first
        /// entry. Only the planned incoming list has four entries, whose positions 1 to 3
        /// cboArt_SelectionChanged turns into the open, done and overdue filters.
        /// </summary>
        private void optArt_Click(object sender, RoutedEventArgs e)
        {
            cboArt.Items.Clear();
            if (mModus == eModus.Lastschrift)
            {
                dock.ItemByKey("daten").Title = "xBekannte Lastschriften";
                if (optArt1.IsChecked.Value)
                {
                    cboArt.Items.Add(new planArt() { Text = "alle bekannten Lastschriften" });
                }
                else if (optArt2.IsChecked.Value)
                {
                    cboArt.Items.Add(new planArt() { Text = "alle legitimierten Empfänger" });
                }
            }
            else
            {
                dock.Items[0].Title = "Geplante Zahlungen";
                if (optArt1.IsChecked.Value)
                {
                    cboArt.Items.Add("alle geplanten Zahlungs-Eingänge");
                    cboArt.Items.Add("offene Zahlungs-Eingänge ");
                    cboArt.Items.Add("eingegangene Zahlungs-Eingänge ");
                    cboArt.Items.Add("überfällige Zahlungs-Eingänge");
                }
                else if (optArt2.IsChecked.Value)
                {
                    cboArt.Items.Add("alle geplanten Zahlungs-Ausgänge");
                }
            }
            cboArt.SelectedIndex = 0;
        }
        
        #endregion


        #region Aktionen

        /// <summary>
        /// Deletes the selected Bestand records after a Yes/No question that defaults to No; the
        /// entries of SelectedRows are used directly as record IDs. Whatever the answer, the grid
        /// reloads and the edit target is dropped.
        /// </summary>
        private void Loeschen()
        {
            if (mbDataExist)
            {
                if (grdDaten.SelectedRows.Count > 0)
                {
                    MessageBoxResult dlgResult;
                    if (grdDaten.SelectedRows.Count == 1)
                    {
                        dlgResult = MessageBox.Show("Möchten Sie diesen Eintrag wirklich löschen?",
                            "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                    }
                    else
                    {
                        dlgResult = MessageBox.Show("Möchten Sie diese " + grdDaten.SelectedRows.Count.ToString() +
                                            " Einträge wirklich löschen?",
                            "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                    }
                    if (dlgResult == MessageBoxResult.Yes)
                    {
                        for (int i = 0; i < grdDaten.SelectedRows.Count; i++)
                        {
                            int ID = grdDaten.SelectedRows[i];
                            User.Db.Execute("DELETE FROM Bestand WHERE ID = " + ID.ToString());
                        }
                    }
                }
                zeigeDaten();
                mbEdit = false;
            }
        }

        /// <summary>
        /// Writes the given status into every selected record, reusing one record set that is
        /// closed after each update; the codes come from the 'mark:' keys built in zeigePopup.
        /// </summary>
        private void Markiere(int status)
        {
            RecordSet rsBestand = new RecordSet();
            if (mbDataExist)
            {
                if (grdDaten.SelectedRows.Count > 0)
                {
                    for (int i = 0; i < grdDaten.SelectedRows.Count; i++)
                    {
                        int ID = grdDaten.SelectedRows[i];
                        if (clsDb.sucheBestand(ID, rsBestand))
                        {
                            rsBestand.SetLong("Status", status);
                            rsBestand.Update();
                            rsBestand.Close();
                        }
                    }
                }
                zeigeDaten();
                mbEdit = false;
            }
            rsBestand = null;
        }

        /// <summary>
        /// Changes the type of the selected records to Typ after confirmation and adjusts the sign
        /// of a non-empty amount. A type 32 record gets a minus prepended, so '100' becomes '-100';
        /// converting any other type to 32 strips a leading minus, so '-100' becomes '100'; other
        /// conversions keep the amount as it is.
        /// </summary>
        private void Convert(int Typ)
        {
            MessageBoxResult dlgResult;
            RecordSet rsBestand = new RecordSet();

            if (mbDataExist)
            {
                if (grdDaten.SelectedRows.Count > 0)
                {
                    if (grdDaten.SelectedRows.Count == 1) dlgResult = BralaLia.MsgBox("Möchten Sie diese geplante Zahlung wirklich umwandeln?", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    else dlgResult = BralaLia.MsgBox("Möchten Sie diese " + grdDaten.SelectedRows.Count.ToString() + 
                                                      " geplanten Zahlungen wirklich umwandeln?", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (dlgResult == MessageBoxResult.Yes)
                    {
                        for (int i = 0; i < grdDaten.SelectedRows.Count; i++)
                        {
                            int ID = grdDaten.SelectedRows[i];
                            if (clsDb.sucheBestand(ID, rsBestand))
                            {
                                if (rsBestand.GetValue("Betrag") != "")
                                {
                                    if (rsBestand.GetLong("Typ") == 32)
                                        rsBestand.SetValue("Betrag", "-" + rsBestand.GetValue("Betrag"));
                                    else if (Typ == 32)
                                    {
                                        if (rsBestand.GetValue("Betrag").StartsWith("-"))
                                            rsBestand.SetValue("Betrag", rsBestand.GetValue("Betrag").Substring(1));
                                    }
                                }
                                rsBestand.SetLong("Typ", Typ);
                                rsBestand.Update();
                                rsBestand.Close();
                            }
                        }
                    }
                    // The reload and edit reset run whenever rows were selected, whatever the
                    // answer.
                    rsBestand = null;
                    zeigeDaten();
                    mbEdit = false;
                }
            }
        }

        /// <summary>
        /// Saves the detail fields as a Bestand record for the account selected in the main
        /// window's account list. Nothing is written without a valid account or when CheckInhalt
        /// fails.
        /// </summary>
        private void WriteBestand()
        {
            string sAbgleich = "";
            string w_Termin;
            RecordSet rsBestand;
            int KontoID = Global.MainWin.ktoListe.KontoID;
            KontoDaten kto = User.Konten.ItemByID(KontoID);
            if (kto == null || KontoID == 0 || kto.KontoID == 0)
            {
                BralaLia.MsgBox("Bitte wählen Sie ein Konto aus");
                return;
            }

            if (CheckInhalt())
            {
                clsPages.Refresh(BralaLia.mibelixPages.Chipverwaltung);

                rsBestand = new RecordSet();
                // Editing reopens the record mEditID; a new record is added to a query on ID 0 and
                // gets the highest existing ID plus one from clsDb.FindLastID, so 58 when the
                // largest ID is 57.
                if (mbEdit) rsBestand.Open("SELECT * FROM Bestand WHERE ID = " + mEditID.ToString(), User.Db);
                else
                {
                    rsBestand.Open("SELECT * FROM Bestand WHERE ID = 0", User.Db);
                    rsBestand.AddNew();
                    rsBestand.SetLong("ID", clsDb.FindLastID("Bestand") + 1);
                }
                // The type code follows the same mode and option mapping as
                // cboArt_SelectionChanged, so the saved record belongs to the list on screen.
                if (mModus == eModus.Lastschrift)
                {
                    if (optArt1.IsChecked.Value) rsBestand.SetLong("Typ", 41);
                    else rsBestand.SetLong("Typ", 48);
                }
                else
                {
                    if (optArt1.IsChecked.Value) rsBestand.SetLong("Typ", 32);
                    else rsBestand.SetLong("Typ", 40);
                }
                rsBestand.SetLong("KontoID", kto.KontoID);
                rsBestand.SetValue("EmpfKonto", txtIban.Text);
                rsBestand.SetValue("EmpfBLZ", txtBic.Text);
                rsBestand.SetValue("Name", txtName.Text.Trim());
                // Only type 32 keeps the amount positive; every other type gets a leading minus,
                // and an empty amount stays empty. zeigeDetailDaten removes that minus again for
                // display.
                string s=txtBetrag.Text;
                if (s == "") rsBestand.SetValue("Betrag", "");
                else if (rsBestand.GetLong("Typ") == 32) rsBestand.SetValue("Betrag", s);
                else rsBestand.SetValue("Betrag", "-" + s);
                rsBestand.SetValue("Währung", "EUR");
                rsBestand.SetValue("Vwz", txtVwz.Text.Trim());
                rsBestand.SetLong("Kategorie", mKategorie);
                rsBestand.SetValue("TextSchl", "");

                // Builds the Abgleich tags in a fixed order. Amount rule index 1 with name and
                // IBAN ticked gives ':BET_MAX:NAM:KTO:'; any index other than 0 or 1 gives MIN;
                // nothing ticked gives ':'.
                if (chkBetrag.IsChecked.Value)
                {
                    sAbgleich += ":BET_";
                    if (cboBetrag.SelectedIndex == 0) sAbgleich += "GEN";
                    else if (cboBetrag.SelectedIndex == 1) sAbgleich += "MAX";
                    else sAbgleich += "MIN";
                }
                if (chkName.IsChecked.Value) sAbgleich += ":NAM";
                if (chkIban.IsChecked.Value) sAbgleich += ":KTO";
                if (chkBic.IsChecked.Value) sAbgleich += ":BLZ";
                if (chkVwz.IsChecked.Value) sAbgleich += ":VWZ";
                sAbgleich += ":";
                rsBestand.SetValue("Abgleich", sAbgleich);

                // SelectedDate is read before the branch; "ohne Termin" clears the date afterwards,
                // so an empty picker is only allowed there.
                w_Termin = MibelixProcs.ConvDate2Hbci(dtpTermin.SelectedDate.GetValueOrDefault());
                if (cboDA.SelectedIndex == 0)
                {
                    w_Termin = "";
                    rsBestand.SetLong("Turnus", 0);
                    rsBestand.SetValue("ZeitEinheit", "");
                }
                else if (cboDA.SelectedIndex == 1)
                {
                    rsBestand.SetLong("Turnus", 0);
                    rsBestand.SetValue("ZeitEinheit", "");
                }
                else
                {
                    // For repeating schedules the unit is 'M' or 'W' from the chosen entry and the
                    // interval its Turnus, so 'jedes Halbjahr' saves M and 6. The no-date and
                    // single-payment branches do not write Letztmals.
                    planTermine w_Filling = cboDA.SelectedItem as planTermine;
                    if (w_Filling.Monatlich) rsBestand.SetValue("ZeitEinheit", "M");
                    else rsBestand.SetValue("ZeitEinheit", "W");
                    rsBestand.SetLong("Turnus", w_Filling.Turnus);
                    if (chkLetztmals.IsChecked.Value) rsBestand.SetValue("Letztmals", MibelixProcs.ConvDate2Hbci(dtpTerminLetzt.SelectedDate.Value));
                    else rsBestand.SetValue("Letztmals", "");
                }
                rsBestand.SetValue("Erstmals", w_Termin);
                rsBestand.SetValue("AusfDatum", w_Termin);
                // The match window comes from cboTage whenever a schedule is chosen; without a
                // schedule it is stored as 0.
                if (cboDA.SelectedIndex > 0)
                {
                    planTage w_Tage = cboTage.SelectedItem as planTage;
                    rsBestand.SetLong("AbgleichTage", w_Tage.Tage);
                }
                else
                {
                    rsBestand.SetLong("AbgleichTage", 0);
                }

                // AbgleichKonto is written only while the account choice is visible, so this step
                // gives types 41 and 48 no value.
                if (cboKonto.Visibility == Visibility.Visible)
                {
                    if (cboKonto.SelectedIndex == 0)
                    {
                        rsBestand.SetLong("AbgleichKonto", 0);
                    }
                    else
                    {
                        rsBestand.SetLong("AbgleichKonto", -1);
                    }
                }

                rsBestand.Update();
                rsBestand.Close();
                User.DataChanged = true;
                // zeigeDaten loads row 0 into the fields and sets mbEdit; the following
                // ClearDetails and mbEdit reset undo that, so the next save inserts again.
                mSel = 0;
                zeigeDaten();
                ClearDetails();
                mbEdit = false;
            }
        }

        /// <summary>
        /// Validates before saving: a schedule must be chosen, at least one of amount, BIC, IBAN,
        /// name or reference needs two or more non-blank characters, and the date rules below must
        /// hold. An amount of '5' with every other field empty fails the second check. Each failure
        /// tells the user and returns false.
        /// </summary>
        private bool CheckInhalt()
        {
            if (cboDA.SelectedIndex < 0)
            {
                MessageBox.Show("Bitte wählen Sie einen gültigen Turns (einmalig, monatlich...) bei 'Betrag fällig'.", "Turnus wählen");
                cboDA.Focus();
                return false;
            }
            else if (txtBetrag.Text.Trim().Length < 2 &&
                    txtBic.Text.Trim().Length < 2 && txtIban.Text.Trim().Length < 2 &&
                    txtName.Text.Trim().Length < 2 && txtVwz.Text.Trim().Length < 2)
            {
                BralaLia.MsgBox("Bitte geben Sie mindestens für ein Feld Werte ein.");
                return false;

            }
            // A cleared due date, or a cleared last date while it is ticked, cannot be saved.
            else if ((cboDA.SelectedIndex > 0 && !dtpTermin.SelectedDate.HasValue) ||
                    (cboDA.SelectedIndex > 1 && chkLetztmals.IsChecked.Value && !dtpTerminLetzt.SelectedDate.HasValue))
            {
                MessageBox.Show("Bitte geben Sie ein gültiges Datum ein.", "Datum");
                return false;
            }
            else return true;
        }

        /// <summary>
        /// Starts a fresh entry: no saved row, no edit target, empty fields and no grid row, then
        /// reloads and puts the cursor in the amount.
        /// </summary>
        private void Leeren()
        {
            mSel = -1;
            mbEdit = false;
            ClearDetails();
            grdDaten.Row = -1;
            zeigeDaten();
            txtBetrag.Focus();
        }

        /// <summary>
        /// Starts a payment from exactly one selected record. An account value whose first two
        /// characters are numeric, such as '12345678', or an empty one goes to
        /// clsPages.ZahlungAusDaten; any other value, such as an IBAN with its letter prefix, goes
        /// to ZahlungAusIBAN.
        /// </summary>
        private void ZahlungAusPlanung()
        {
            if (grdDaten.SelectedRows.Count == 1)
            {
                string w_EmpfKonto, w_EmpfKtoBLZ, w_EmpfName, w_Betrag, w_Vwz;
                RecordSet rsBest = new RecordSet();
                int ID = grdDaten.SelectedRows[0];

                if (clsDb.sucheBestand(ID, rsBest))
                {
                    w_EmpfKonto = rsBest.GetValue("EmpfKonto");
                    w_EmpfKtoBLZ = rsBest.GetValue("EmpfBLZ");
                    w_EmpfName = rsBest.GetValue("Name");
                    w_Betrag = rsBest.GetValue("Betrag");
                    w_Vwz = rsBest.GetValue("Vwz");
                    if (w_EmpfKonto == "" || ((w_EmpfKonto.Length > 1) && MibelixProcs.IsNumeric(w_EmpfKonto.Substring(0, 2))))
                        clsPages.ZahlungAusDaten(rsBest.GetLong("KontoID"), w_EmpfKonto, w_EmpfKtoBLZ, w_EmpfName,
                                         w_Betrag, w_Vwz, rsBest.GetLong("Kategorie"), false);
                    else
                        clsPages.ZahlungAusIBAN(rsBest.GetLong("KontoID"), w_EmpfKonto, w_EmpfKtoBLZ, w_EmpfName,
                                         w_Betrag, w_Vwz, rsBest.GetLong("Kategorie"));
                }
            }
        }

        /// <summary>
        /// Empties all detail inputs, unticks and disables every match checkbox and the amount rule
        /// combo, greys the four field labels and resets the category to 0. Schedule, dates and
        /// account choice are not touched.
        /// </summary>
        private void ClearDetails()
        {
            txtBetrag.Text = "";
            txtBic.Text = "";
            txtIban.Text = "";
            txtName.Text = "";
            txtVwz.Text = "";
            txtKategorie.Text = "";
            chkBetrag.IsChecked = false;
            chkBic.IsChecked = false;
            chkIban.IsChecked = false;
            chkName.IsChecked = false;
            chkVwz.IsChecked = false;
            chkBetrag.IsEnabled = false;
            chkBic.IsEnabled = false;
            chkIban.IsEnabled = false;
            chkName.IsEnabled = false;
            chkVwz.IsEnabled = false;
            tbName.Foreground = brush_Disabled;
            tbIban.Foreground = brush_Disabled;
            tbBic.Foreground = brush_Disabled;
            tbVwz.Foreground = brush_Disabled;
            cboBetrag.IsEnabled = false;
            mKategorie = 0;
        }
        #endregion


        #region Kontakt

        /// <summary>
        /// Lets the user pick a stored recipient and copies its name, first part via
        /// clsDb.DbSplitWert, account and bank code into the fields. When the dialog also returns a
        /// payment ID, amount, reference and category are taken from that payment.
        /// </summary>
        private void txtName_ButtonClick(object sender, EventArgs e)
        {
            frmEmpfListe w_Form = new frmEmpfListe(User.Db, User.Kategorien, User.Konten, true, 0);
            w_Form.ShowDialog();
            if (w_Form.Result)
            {
                if (w_Form.EmpfId > 0)
                {
                    RecordSet w_Empfaenger;
                    w_Empfaenger = new RecordSet("SELECT * FROM Empfänger WHERE ID = " + w_Form.EmpfId.ToString(), User.Db);
                    if (w_Empfaenger.State() == 1)
                    {
                        txtName.Text = clsDb.DbSplitWert(w_Empfaenger.GetValue("Name"), 1);
                        txtIban.Text = w_Empfaenger.GetValue("KontoNummer");
                        txtBic.Text = w_Empfaenger.GetValue("Bankleitzahl");
                        w_Empfaenger.Close();
                    }
                    // The same record set is reopened for the payment query.
                    if (w_Form.ZahlId > 0)
                    {
                        w_Empfaenger.Open("SELECT * FROM Zahlungen WHERE ID = " + w_Form.ZahlId.ToString(), User.Db);
                        if (w_Empfaenger.State() == 1)
                        {
                            txtBetrag.Text = w_Empfaenger.GetValue("Betrag");
                            txtVwz.Text = clsDb.DbSplitWert(w_Empfaenger.GetValue("Vwz"), 1);
                            mKategorie = w_Empfaenger.GetLong("Kategorie");
                            txtKategorie.Text = User.Kategorien.NameByID(mKategorie);
                            w_Empfaenger.Close();
                        }
                    }
                    w_Empfaenger = null;
                }
            }
        }
        #endregion


        #region Zusatz

        /// <summary>
        /// Moves each selected plan record to its next date through clsUms.PlanNextTermin, then
        /// reloads and flags the overview grid and transaction list for refresh. The record set is
        /// closed after every lookup, found or not.
        /// </summary>
        private void NextTermin()
        {
            if (grdDaten.SelectedRows.Count >= 1)
            {
                RecordSet rsPlan = new RecordSet();
                for (int i = 0; i < grdDaten.SelectedRows.Count; i++)
                {
                    int ID = grdDaten.SelectedRows[i];
                    if (clsDb.sucheBestand(ID, rsPlan))
                    {
                        clsUms.PlanNextTermin(rsPlan);
                    }
                    rsPlan.Close();
                }
                zeigeDaten();
                clsPages.RefreshUebersGrid = true;
                clsPages.RefreshUmsaetze = true;
                rsPlan = null;
            }
        }

        /// <summary>
        /// Loads the current row into the fields and then drops the edit target, so the next save
        /// creates a new record with the copied values instead of changing the original.
        /// </summary>
        private void Copy()
        {
            zeigeDetails();
            mbEdit = false;
            BralaLia.MsgBox("Der Auftrag wurde kopiert. Sie können diesen jetzt ändern " +
                "und dann als neuen Auftrag 'Speichern'.");
        }
        #endregion


        /// <summary>
        /// Each match checkbox enables what belongs to it: the amount rule combo, or the label of
        /// the name, IBAN, BIC or reference field.
        /// </summary>
        private void chkBetrag_Click(object sender, RoutedEventArgs e)
        {
            EnableElement(cboBetrag, chkBetrag.IsChecked.Value);
        }
        private void chkName_Click(object sender, RoutedEventArgs e)
        {
            EnableElement(tbName, chkName.IsChecked.Value);
        }
        private void chkIban_Click(object sender, RoutedEventArgs e)
        {
            EnableElement(tbIban, chkIban.IsChecked.Value);
        }
        private void chkBic_Click(object sender, RoutedEventArgs e)
        {
            EnableElement(tbBic, chkBic.IsChecked.Value);
        }
        private void chkVwz_Click(object sender, RoutedEventArgs e)
        {
            EnableElement(tbVwz, chkVwz.IsChecked.Value);
        }

        /// <summary>
        /// Builds the 'Mehr' menu with zeigePopup in its reduced form and attaches it to the
        /// toolbar; its clicks come back through tbUnten_PopupClick to PopupClick.
        /// </summary>
        private void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            MibelixContextMenu w_Menu = new MibelixContextMenu(clickEvent);
            zeigePopup(true, w_Menu);
            tbUnten.SetContextMenu(w_Menu.GetContextMenu);
        }

        private void tbUnten_PopupClick(string key)
        {
            PopupClick(key);
        }

        /// <summary>
        /// Dispatches the save and clear buttons of the data toolbar; other keys are ignored.
        /// </summary>
        private void tbDaten_Click(string key)
        {
            switch (key)
            {
                case "save":
                    WriteBestand();
                    break;

                case "clear":
                    Leeren();
                    break;
            }
        }

        /// <summary>
        /// Toggles the category popup; opening it fills grdKat with the user's categories first,
        /// and GrdKat_GridClicked closes it after a choice.
        /// </summary>
        private void txtKategorie_ButtonClick(object sender, EventArgs e)
        {
            if (popKat.IsOpen) popKat.IsOpen = false;
            else
            {
                User.Kategorien.Show(grdKat);
                popKat.IsOpen = true;
            }
        }

        /// <summary>
        /// An amount enables its checkbox and rule combo; clearing it also unticks the checkbox, so
        /// WriteBestand adds no amount tag for an empty amount.
        /// </summary>
        private void txtBetrag_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtBetrag.Text.Trim() == "")
            {
                chkBetrag.IsEnabled = false;
                chkBetrag.IsChecked = false;
                cboBetrag.IsEnabled = false;
            }
            else
            {
                chkBetrag.IsEnabled = true;
                cboBetrag.IsEnabled = true;
            }
        }

        /// <summary>
        /// Spaces are removed from the account number as it is typed. Setting Text raises
        /// TextChanged again, and that second pass, with no spaces left, updates the checkbox and
        /// label. An empty field unticks the checkbox so no KTO tag is saved.
        /// </summary>
        private void txtIban_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtIban.Text.Contains(" "))
            {
                txtIban.Text = txtIban.Text.Replace(" ", "");
                e.Handled = true;
            }
            else if (txtIban.Text.Trim() == "")
            {
                chkIban.IsEnabled = false;
                chkIban.IsChecked = false;
                tbIban.Foreground = brush_Disabled;
            }
            else
            {
                chkIban.IsEnabled = true;
                tbIban.Foreground = brush_Fore;
            }
        }

        /// <summary>
        /// Same rule as for the other identifying fields: an empty value disables and unticks its
        /// checkbox and greys its label, and any text enables both.
        /// </summary>
        private void txtBic_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtBic.Text.Trim() == "")
            {
                chkBic.IsEnabled = false;
                chkBic.IsChecked = false;
                tbBic.Foreground = brush_Disabled;
            }
            else
            {
                chkBic.IsEnabled = true;
                tbBic.Foreground = brush_Fore;
            }
        }

        private void txtVwz_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtVwz.Text.Trim() == "")
            {
                chkVwz.IsEnabled = false;
                chkVwz.IsChecked = false;
                tbVwz.Foreground = brush_Disabled;
            }
            else
            {
                chkVwz.IsEnabled = true;
                tbVwz.Foreground = brush_Fore;
            }
        }

        private void txtName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtName.Text.Trim() == "")
            {
                chkName.IsEnabled = false;
                chkName.IsChecked = false;
                tbName.Foreground = brush_Disabled;
            }
            else
            {
                chkName.IsEnabled = true;
                tbName.Foreground = brush_Fore;
            }
        }

        /// <summary>
        /// Forwards to optArt_Click so the filter list is rebuilt when the first option becomes
        /// checked.
        /// </summary>
        private void optArt1_Checked(object sender, RoutedEventArgs e)
        {
            optArt_Click(sender, e);
        }

        /// <summary>
        /// Builds the grid's context menu with zeigePopup in its full form; its clicks reach
        /// PopupClick through grdDaten_PopupClick.
        /// </summary>
        private void grdDaten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            MibelixContextMenu w_Menu = new MibelixContextMenu(clickEvent);
            zeigePopup(false, w_Menu);
            grdDaten.CtxMenu = w_Menu.GetContextMenu;
        }

        /// <summary>
        /// Fills a menu for both the grid and the 'Mehr' popup. Delete and, for type 40, 'Zahlung
        /// erstellen' appear only in the grid menu and are greyed when nothing is selected; record
        /// entries need exactly one selected row; import and the auto-delete switch follow for
        /// types 32 and 40, and export and print come last in every case.
        /// </summary>
        private void zeigePopup(bool bMehr, MibelixContextMenu menu)
        {
            bool w_ZeigeMarkiert;

            if (grdDaten.SelectedRows.Count > 0) w_ZeigeMarkiert = true;
            else w_ZeigeMarkiert = false;
            if (!bMehr)
            {
                menu.AddMenu("Löschen", "delete", w_ZeigeMarkiert);
                menu.AddSeparator();
                if (mTyp == 40)
                {
                    menu.AddMenu("Zahlung erstellen", "zahlung", w_ZeigeMarkiert);
                    menu.AddSeparator();
                }
            }
            if (grdDaten.SelectedRows.Count == 1)
            {
                // An empty column 6 of the current row offers the three status marks for types 32
                // and 40, with the code after 'mark:', such as 'mark:16' for overdue; a filled
                // column 6 offers moving to the next date instead.
                if (grdDaten.GetText(grdDaten.Row, 6) == "")
                {
                    if (mTyp == 32 | mTyp == 40)
                    {
                        menu.AddMenu("Als erledigt markieren", "mark:" + System.Convert.ToString(4));
                        menu.AddMenu("Als offen markieren", "mark:" + System.Convert.ToString(0));
                        menu.AddMenu("Als überfällig markieren", "mark:" + System.Convert.ToString(16));
                        menu.AddSeparator();
                    }
                }
                else
                {
                    menu.AddMenu("Auf nächsten Termin setzen", "next");
                    menu.AddSeparator();
                }
                menu.AddMenu("Kopieren und ändern", "copy");
                menu.AddSeparator();
                // Conversion targets depend on the current type: 32 and 41 can become 40 if
                // BralaLia.IsAllowed grants it, and 40 can become 32 or 41; type 48 gets no
                // conversion entry.
                if (mTyp == 32 | mTyp == 41)
                {
                    if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Chain53, false))
                    {
                        menu.AddMenu("In geplanten Zahlungsausgang umwandeln", "to_aus");
                        menu.AddSeparator();
                    }
                }
                else if (mTyp == 40)
                {
                    menu.AddMenu("In geplanten Zahlungseingang umwandeln", "to_ein");
                    menu.AddMenu("In bekannte Lastschrift umwandeln", "to_las");
                    menu.AddSeparator();
                }
            }

            if (mTyp == 32 || mTyp == 40)
            {
                menu.AddMenu("Geplante Zahlungen importieren (OPOS, ab Business-Version)", "import");
                menu.AddSeparator();

                menu.AddCheckBox("Einmalige Zahlungen nach Erkennung in Umsätzen löschen", "autodelete", BralaLia.Flag.PlanungEinmaligDelete);
                menu.AddSeparator();

            }
            menu.AddMenu("Planungs-Bestand als Text exportieren", "export");
            menu.AddSeparator();
            menu.AddMenu("Drucken", "drucken");
        }

        /// <summary>
        /// Runs the action for a key from either menu. A 'mark' key carries its status after the
        /// colon: 'mark:16' gives Substring(5) '16' and Markiere(16). Conversion keys pass the
        /// target type code to Convert.
        /// </summary>
        private void PopupClick(string Key)
        {
            switch (Key)
            {
                case "copy":
                    Copy();
                    break;
                case "next":
                    NextTermin();
                    break;
                case "drucken":
                    Drucken();
                    break;
                case "export":
                    ExportBestand();
                    break;
                case "import":
                    Global.MainWin.DoImport("opos");
                    break;
                case "delete":
                    Loeschen();
                    break;
                case "zahlung":
                    ZahlungAusPlanung();
                    break;
                case "to_ein":
                    Convert(32);
                    break;
                case "to_aus":
                    Convert(40);
                    break;
                case "to_las":
                    Convert(41);
                    break;
                case "autodelete":
                    // Flips the stored setting shown by the auto-delete checkbox in the menu.
                    BralaLia.Flag.PlanungEinmaligDelete = !BralaLia.Flag.PlanungEinmaligDelete;
                    break;
                default:
                    if (Key.StartsWith("mark"))
                        Markiere(MibelixProcs.StringToInt(Key.Substring(5)));
                    break;
            }
        }

        /// <summary>
        /// Handles the dock header menu: column options, search and CSV export of grdDaten; other
        /// keys are ignored.
        /// </summary>
        private void dock_MenuClick(string ItemKey, string MenuKey)
        {
                if (MenuKey == "tabanpassen")
                {
                    grdDaten.ZeigeOptions(true);
                }
                else if (MenuKey == "tabsuche")
                {
                    grdDaten.Search();
                }
                else if (MenuKey == "tabexport")
                {
                    grdDaten.ExportCSV(false);
                }
        }

        /// <summary>
        /// Takes the clicked category only when it exists, then closes the popup; an unknown ID
        /// leaves the popup open.
        /// </summary>
        private void GrdKat_GridClicked(int Row, int ID)
        {
            KategorieDaten w_Kategorie = User.Kategorien.ItemById(ID);
            if (w_Kategorie != null)
            {
                txtKategorie.Text = w_Kategorie.Name;
                mKategorie = w_Kategorie.ID;
                popKat.IsOpen = false;
            }
        }

        private void grdDaten_PopupClick(string key)
        {
            PopupClick(key);
        }

        /// <summary>
        /// The name is replaced only when one is given, but the category ID is taken from the entry
        /// in every case.
        /// </summary>
        private void txtKategorie_EntrySelected(object sender, Entry e, ref bool FocusHandled)
        {
            if (!String.IsNullOrEmpty(e.Name)) txtKategorie.Text = e.Name;
            mKategorie = e.KatId;
        }

        #region Service ...

        /// <summary>
        /// Writes every grid row's Bestand record as labelled lines to PlanungsBestand.txt in the
        /// application data folder, replacing an earlier file, and then opens it in Notepad. A row
        /// whose record cannot be found gets one line with its row index and ID.
        /// </summary>
        private void ExportBestand()
        {
            RecordSet w_Buchung = new RecordSet();
            using (StreamWriter OutFile = new StreamWriter(Global.PathAppData + "PlanungsBestand.txt"))
            {
                OutFile.WriteLine("Planungs-Bestand");
                OutFile.WriteLine(Global.ProgrammName + " Version " +
                    Mibelix.Banco.Option.BralaLia.GetSetting(BralaLia.mibelixSettings.VersionBanco));
                OutFile.WriteLine(Global.Comm.StatusText);
                OutFile.WriteLine();

                // The second dock title names the list and the account, as set by zeigeListe.
                OutFile.WriteLine(dock.Items[1].Title);
                for (int i = 0; i < grdDaten.Rows; i++)
                {
                    OutFile.WriteLine();
                    OutFile.WriteLine("______________________________________");
                    OutFile.WriteLine();
                    if (clsDb.sucheBestand(grdDaten.GetRowData(i), w_Buchung))
                    {
                        OutFile.WriteLine("Typ           : " + w_Buchung.GetLong("Typ").ToString());
                        OutFile.WriteLine("Status        : " + w_Buchung.GetLong("Status").ToString());
                        OutFile.WriteLine("Abgleich      : " + w_Buchung.GetValue("Abgleich"));
                        OutFile.WriteLine("ZeitEinheit   : " + w_Buchung.GetValue("ZeitEinheit"));
                        OutFile.WriteLine("Turnus        : " + w_Buchung.GetLong("Turnus").ToString());
                        OutFile.WriteLine("AusfDatum     : " + w_Buchung.GetValue("AusfDatum"));
                        OutFile.WriteLine("Erstmals      : " + w_Buchung.GetValue("Erstmals"));
                        OutFile.WriteLine("Letztmals     : " + w_Buchung.GetValue("Letztmals"));
                        OutFile.WriteLine("Betrag        : " + w_Buchung.GetValue("Betrag"));
                        OutFile.WriteLine("IBAN          : " + w_Buchung.GetValue("EmpfKonto"));
                        OutFile.WriteLine("BIC           : " + w_Buchung.GetValue("EmpfBLZ"));
                        OutFile.WriteLine("Name          : " + w_Buchung.GetValue("Name"));
                        OutFile.WriteLine("Vwz           : " + w_Buchung.GetValue("Vwz"));
                        OutFile.WriteLine("AbgleichTage  : " + w_Buchung.GetLong("AbgleichTage").ToString());
                        OutFile.WriteLine("AbleichKonto  : " + w_Buchung.GetLong("AbgleichKonto").ToString());
                        OutFile.WriteLine("Kategorie     : " + User.Kategorien.NameByID(w_Buchung.GetLong("Kategorie")));
                        OutFile.WriteLine("KontoID       : " + w_Buchung.GetLong("KontoID").ToString());
                        w_Buchung.Close();
                    }
                    else
                    {
                        OutFile.WriteLine("Bestand nicht gefunden: Row = " + i.ToString() + " ID = " + grdDaten.GetRowData(i).ToString());
                    }
                }
            }
            Global.StartProgram("Notepad.exe", Global.PathAppData + "PlanungsBestand.txt");
        }

        /// <summary>
        /// Starts the retrieval of returnable direct debits for the account selected in the main
        /// window, but only when clsGVs.HbGVErlaubt permits the code 'HKDSB' for it; otherwise the
        /// user is told the bank does not offer it. Any exception is shown in a message box instead
        /// of propagating.
        /// </summary>
        private void pAbrufLastschriften()
        {
            try
            {
                Log.Add("Lastschriften abrufen");

                int KontoID = Global.MainWin.ktoListe.KontoID;
                KontoDaten kto = User.Konten.ItemByID(KontoID);
                if (kto == null || KontoID == 0 || kto.KontoID == 0)
                {
                    BralaLia.MsgBox("Bitte wählen Sie ein Konto aus");
                    return;
                }
                Log.Add("Lastschrift-Abruf: KontoID = " + KontoID.ToString());

                if (clsGVs.HbGVErlaubt("HKDSB", false, 0))
                {
                    Log.Add("Lastschrift-Abruf: Bestand");
                    clsHbciAdmin.LastschriftBestand(kto.BankID, kto.KontoID);
                }
                else
                {
                    MessageBox.Show("Der Abruf von rückgabefähigen Lastschriften wird für dieses Konto vom Institut nicht unterstützt.", "Lastschriften abrufen");
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString(), "Lastschriften abrufen");
            }
        }

        /// <summary>
        /// Matches incoming transactions booked after the date 60 days before today with the
        /// planned incoming payments of type 32 in frmPlanEingang. The dialog opens only when both
        /// queries return rows; rsUms is closed at the end and rsPlan whenever it opened.
        /// </summary>
        private void PlanEingangAbgleich()
        {
            RecordSet rsUms = new RecordSet("SELECT * FROM Umsätze WHERE Buchungsdatum > '" +
                MibelixProcs.ConvDate2Hbci(DateTime.Today.AddDays(-60)) + "' AND Einnahme = 1 ORDER BY KontoID, BuchungsID", User.Db);
            rsUms.MoveFirst();
            if (!rsUms.EOF)
            {
                RecordSet rsPlan = new RecordSet("SELECT * FROM Bestand WHERE Typ = " + 
                    32.ToString(), User.Db);
                if (rsPlan.State() == 1)
                {
                    rsPlan.MoveFirst();
                    if (!rsPlan.EOF)
                    {
                        //match umsätze with planung
                        frmPlanEingang frm = new frmPlanEingang();
                        // The dialog works on the two open record sets; its references are cleared
                        // after it closes and before the record sets are closed here.
                        frm.Owner = Global.MainWin;
                        frm.rsUms = rsUms;
                        frm.rsPlan = rsPlan;
                        frm.Faellig = false;
                        frm.ShowDialog();
                        frm.rsUms = null;
                        frm.rsPlan = null;
                    }
                    rsPlan.Close();
                }
            }
            rsUms.Close();
        }

        #endregion
        /// <summary>
        /// One cboDA entry; ToString supplies the display text. Monatlich with Turnus counts
        /// months, Monatlich false with Turnus counts weeks. zeigeDetailDaten and WriteBestand
        /// identify the no-date and single entries by index rather than by the OhneTermin and
        /// Einmalig flags.
        /// </summary>
        private class planTermine
        {
            public bool OhneTermin;
            public bool Einmalig;
            public string Text;
            public bool Monatlich;
            public int Turnus;

            public override string ToString()
            {
                return Text;
            }
        }
        /// <summary>
        /// One cboTage entry; Tage is saved as AbgleichTage, with 0 and -1 offered only for single
        /// payments.
        /// </summary>
        private class planTage
        {
            public string Text;
            public int Tage;

            public override string ToString()
            {
                return Text;
            }
        }
        /// <summary>
        /// A cboArt entry in direct-debit mode, shown by its Text; planned-payment mode fills
        /// cboArt with plain strings instead.
        /// </summary>
        private class planArt
        {
            public string Text;

            public override string ToString()
            {
                return Text;
            }
            public bool Faellige =false;
            public bool Erledigt = false;
        }
        /// <summary>
        /// Chosen once by SetModus; decides labels, titles, help text, the stored type codes and
        /// which toolbar buttons show.
        /// </summary>
        private enum eModus
        {
            Lastschrift,
            PlanZahl
        }

    }
}
