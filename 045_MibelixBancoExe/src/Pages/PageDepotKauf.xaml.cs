/*
 * Enters a securities buy or sell order for the active depot account and either sends it online as
 * an HKWPO job built from a MibelixMT502 or books it offline into the local Depot, DepotOrder and
 * Umsätze tables. Init fills the toolbar, the account list, the option combos read from the bank's
 * MibelixBPD data and the settings stored per account. A change in cboKonto reloads the venue,
 * holdings and settlement-account lists. The holdings combos cboWKN, cboISIN and cboBez, together
 * with cboMaxMenge and cboMengeWaehrung, are filled one row at a time, so a shared index names one
 * holding, and their selection handlers keep that index in step. OK runs Plausi, then
 * FillMT502Data, then the online or offline path. depParams carries edit ids and start values from
 * FillOrderData through to AktualisiereDepot, FindWKN and SaveGegenbuchung.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Mibelix.Banco.Controls;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Option;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.Exe.Pages;

namespace Mibelix.Banco.Exe.Pages
{
    /// <summary>
    /// Interaktionslogik für PageDepotKauf.xaml
    /// </summary>
    public partial class pageDepotKauf
    {
        #region Variables
        /// <summary>
        /// Set in cboKonto_SelectionChanged; it only decides whether the "zusatz" toolbar button is
        /// enabled.
        /// </summary>
        private bool _KontoOnline = true;
        /// <summary>
        /// Chosen by rbOnline_Click and rbOffline_Click; ShowControls reads it to switch between
        /// the online layout and the offline booking-date layout.
        /// </summary>
        private bool _OrderOnline = true;
        /// <summary>
        /// Highest HKWPO version in the bank data, set by FillGueltigkeitCombo. FillSonderCombo and
        /// GenerateMT502 read it, so FillGueltigkeitCombo must run first, as FillCombos does.
        /// </summary>
        private int mHKWPOSegVersion = 0;
        private bool mHKWPRErlaubt = false;
        private bool mHKWPKErlaubt = false;
        private bool mHKWSDErlaubt = false;
        /// <summary>
        /// Direction of the stored DepotOrder being edited, set by FillDataFromHistorie.
        /// AktualisiereDepot compares it with Modus to detect a switch from buy to sell or back.
        /// </summary>
        private bool mEditKauf = false;
        /// <summary>
        /// Venue codes in the same order as cboBoerse's items after its leading blank entry, filled
        /// by FillBoerseCombo and indexed with SelectedIndex - 1 in FillMT502Data.
        /// </summary>
        private string[] mboerse;
        /// <summary>
        /// Message that WasBuyNowSell sets when it refuses an edit; OK shows it when
        /// AktualisiereDepotBestand returns false.
        /// </summary>
        private string _Error = "";
        /// <summary>
        /// Set by typing in WKN, ISIN or name. rbVerkauf_Click then asks before switching, and the
        /// offline selection handlers copy the maximum quantity only while it is set.
        /// </summary>
        private bool mIsDirty = false;
        /// <summary>
        /// Becomes true only at the end of Init's filled path. Until then rbVerkauf_Click asks
        /// nothing, and while a DepotOrder is being loaded the holdings handlers and SetText leave
        /// the text fields alone.
        /// </summary>
        private bool mLoaded = false;
        /// <summary>
        /// Requires both the buy permission and an active account id above 0; FillToolBar enables
        /// all four buttons from it.
        /// </summary>
        bool mbErlaubt = false;
        /// <summary>
        /// Depot page given through SetPage; OK refreshes it after a new offline order.
        /// </summary>
        pageDepot mPage = null;
        /// <summary>
        /// Cleared while FillDepotCombos empties the holdings combos, so the selection handlers
        /// return at once instead of cross-setting indexes on lists in mid-clear.
        /// </summary>
        bool mSelectedChanged = true;
        /// <summary>
        /// Replaced by the constructor argument. It holds the edit mode, the Auftrag/Order ids and
        /// the start quantity, price, saldo and identifiers used when recalculating holdings.
        /// </summary>
        DepotParams depParams = new DepotParams();
        private mibelixKaufVerkauf _modus = mibelixKaufVerkauf.mibelixDepotKauf;
        #endregion

        public enum mibelixKaufVerkauf : int
        {
            mibelixDepotKauf = 0,
            mibelixDepotVerkauf = 1,
        }

        #region Constructor and Setup
        public pageDepotKauf()
        {
            InitializeComponent();
            Init();
        }

        /// <summary>
        /// Modus and depParams are assigned before Init, because Init reads
        /// depParams.FromAufstellung, EditModus and WKN and picks the first radio button from
        /// Modus.
        /// </summary>
        public pageDepotKauf(mibelixKaufVerkauf mod, DepotParams cParams)
        {
            InitializeComponent();
            Modus = mod;
            depParams = cParams;
            Init();
        }

        /// <summary>
        /// Page passed to the third constructor; ShowFenster refreshes it before going back when
        /// nothing was deleted.
        /// </summary>
        pageDepotOrderBuch _pg = null;
        public pageDepotKauf(mibelixKaufVerkauf mod, DepotParams cParams, pageDepotOrderBuch pg)
        {
            InitializeComponent();
            Modus = mod;
            depParams = cParams;
            _pg = pg;
            Init();
        }

        /// <summary>
        /// Re-selects the account that matches User.AktivKontoId when cboKonto shows another one.
        /// The change of selection runs cboKonto_SelectionChanged, which reloads the lists; without
        /// a match the selection stays as it is.
        /// </summary>
        public override void Aktualisiere()
        {
            // Without a selected account in cboKonto there is nothing to refresh.
            KontoDaten kDat = cboKonto.SelectedItem as KontoDaten;
            if (kDat == null) return;
            int KontoID = kDat.KontoID;
            if (KontoID != User.AktivKontoId)
            {
                foreach (KontoDaten KDat in cboKonto.Items)
                {
                    if (KDat.KontoID == User.AktivKontoId)
                    {
                        cboKonto.SelectedItem = KDat;
                        break;
                    }
                }
            }
        }

        public override void Drucken()
        {
            DruckOptionen DruckWerte =
                clsDruck.WähleDruckBereich(DruckModus.mibelixDruckDetails, null, null);
        }

        /// <summary>
        /// Closing is not blocked, even when mIsDirty is set.
        /// </summary>
        public override bool PageClosing()
        {
            return true;
        }

        public override void RefreshLayout()
        {
            tbUnten.Background = Background;
            AldaTraSettings.Foreground = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.mibelixTextColorOeffentlich);
        }

        public void SetPage(pageDepot pg)
        {
            mPage = pg;
        }

        /// <summary>
        /// Marks edit mode and sets exactly one of AuftragID or OrderID, zeroing the other, because
        /// FillOrderData tests AuftragID first and OK tests OrderID != 0 to pick the table. It
        /// loads nothing itself; FillOrderData runs only from Init.
        /// </summary>
        public void EditOrder(int ID, bool bFromAuftraege)
        {
            depParams.EditModus = true;
            if (bFromAuftraege)
            {
                depParams.AuftragID = ID;
                depParams.OrderID = 0;
            }
            else
            {
                depParams.OrderID = ID;
                depParams.AuftragID = 0;
            }
        }

        /// <summary>
        /// The OK, clear and extra buttons are enabled only for the Paperbank and Offline account
        /// types, compared for equality, and the online option only for Paperbank. The depot combos
        /// are then reloaded for the active account.
        /// </summary>
        public override void KontoChanged()
        {
            bool bIsPw = ((User.AktivKonto.KontoTyp == mibelixKontoTyp.mibelixKontoPaperbank) || (User.AktivKonto.KontoTyp == mibelixKontoTyp.mibelixKontoOffline));
            tbUnten.Button("ok").IsEnabled = bIsPw;
            tbUnten.Button("leeren").IsEnabled = bIsPw;
            tbUnten.Button("zusatz").IsEnabled = bIsPw;

            rbOnline.IsEnabled = (User.AktivKonto.KontoTyp == mibelixKontoTyp.mibelixKontoPaperbank);

            // Setting IsChecked does not raise Click, so _OrderOnline and the layout stay as they
            // were until the next ShowControls call.
            if (!rbOnline.IsEnabled)
                rbOffline.IsChecked = true;

            FillDepotCombos();
        }
        #endregion

        #region Properties
        public mibelixKaufVerkauf Modus
        {
            get { return _modus; }
            set { _modus = value; }
        }
        #endregion

        #region Control-Events
        private void MenuClick(string Key, string Changed)
        {
            if (Key == "header" && Changed == "tabelle")
            {
            }
            else
            {
                if (Key == "daten" && Changed == "tabelle")
                {
                    return;
                }
                if (Key == "details" && Changed == "tabelle")
                {
                }
            }
        }
        #endregion

        /// <summary>
        /// The order matters: toolbar first, because later lines look buttons up by key; then the
        /// accounts; then the combos and stored settings; then the start values and any order being
        /// edited, so each step overrides the one before it.
        /// </summary>
        private void Init()
        {
            mbErlaubt = BralaLia.IsAllowed(BralaLia.mibelixFunctions.mibelixWertpapiere_Kaufen, true) && User.AktivKontoId > 0;
            depotkauf.MenuClick += new MibelixDockBase.MenuClickEvent(MenuClick);
            depotkauf.Init(spDock, spHeader);
            // Reset here and set to true by OK after an offline order has been written to the
            // database.
            clsDepot.UpdateDepotbestand = false;

            // Only IsChecked is set; Modus may be reset to buy below, and SetStartFenster calls
            // the matching click handler.
            if (Modus == mibelixKaufVerkauf.mibelixDepotKauf)
                rbKauf.IsChecked = true;
            else
                rbVerkauf.IsChecked = true;

            FillToolBar();
            // The flag combination Paperbank | Offline is passed as the account-type filter for
            // cboKonto.
            User.Konten.Anzeige(cboKonto, false, mibelixKontoTyp.mibelixKontoPaperbank | mibelixKontoTyp.mibelixKontoOffline);

            // An empty list, or a first entry whose KontoID is not positive, counts as no usable
            // account. All four buttons are then disabled, no other list is filled, and mLoaded
            // stays false.
            bool bEnabled = cboKonto.Items.Count > 0;
            if (bEnabled)
            {
                KontoDaten KDat = cboKonto.Items[0] as KontoDaten;
                bEnabled = KDat.KontoID > 0;
            }

            if (!bEnabled)
            {
                tbUnten.Button("ok").IsEnabled = false;
                tbUnten.Button("cancel").IsEnabled = false;
                tbUnten.Button("leeren").IsEnabled = false;
                tbUnten.Button("zusatz").IsEnabled = false;
            }
            else
            {
                // FillCombos must come before LoadInitialSettings, which sets indexes in the
                // combos that FillCombos creates.
                FillCombos();
                FillAndSelectVerKonto();
                LoadInitialSettings();
                // Unless the page was opened from the holdings list (FromAufstellung), it always
                // starts in buy mode, even if the constructor was given the sell mode.
                if (!depParams.FromAufstellung)
                    Modus = mibelixKaufVerkauf.mibelixDepotKauf;
                SetStartFenster();
                dtGuelt.DisplayDate = System.DateTime.Now;
                dtGuelt.SelectedDate = DateTime.Now;
                dtDatum.DisplayDate = System.DateTime.Now;
                dtDatum.SelectedDate = DateTime.Now;
                // Runs after the default dates and settings, so the stored order's values win.
                if (depParams.EditModus)
                    FillOrderData();

                // Filling the text fields above can raise the handlers that set mIsDirty, so the
                // flag is cleared only at the end.
                mIsDirty = false;
                mLoaded = true;
            }
        }

        /// <summary>
        /// The keys "ok", "cancel", "leeren" and "zusatz" must match the cases in tbUnten_Click;
        /// "zusatz" opens the popup built by tbUnten_Popup.
        /// </summary>
        private void FillToolBar()
        {
            tbUnten.Add("_Ok", "ok");
            tbUnten.Add("A_bbrechen", "cancel");
            tbUnten.Add("_Leeren", "leeren", "leeren");
            tbUnten.AddPopup("_Mehr ...", "zusatz");
            tbUnten.EnableButton("ok", mbErlaubt);
            tbUnten.EnableButton("cancel", mbErlaubt);
            tbUnten.EnableButton("leeren", mbErlaubt);
            tbUnten.EnableButton("zusatz", mbErlaubt);
        }

        /// <summary>
        /// Lists the settlement accounts for the active depot account. With bank id 0 these are all
        /// GiroOffline accounts; otherwise the Giro accounts of the same bank. The GegenKonto
        /// stored in Konten is then preselected. For example, a GegenKonto of 7 with no listed item
        /// of id 7 falls back to the placeholder at index 0.
        /// </summary>
        private void FillAndSelectVerKonto()
        {
            // Returns before clearing, so the previous items remain when there is no active
            // account.
            if (User.AktivKontoId < 1)
                return;
            int bankID = User.Konten.ItemByID(User.AktivKontoId).BankID;
            cboVerKonto.Items.Clear();

            // Id -1 marks "no account". SaveGegenbuchung returns on ids below 1, and FillMT502Data
            // fills Geldzahlung only for indexes above 0.
            cboVerKonto.Items.Add(new cboiItem ("kein Konto gewählt", -1));
            if (bankID == 0)
            {
                foreach (KontoDaten item in User.Konten.Items)
                {
                    if (item.KontoTyp == mibelixKontoTyp.mibelixKontoGiroOffline )
                    {
                        cboVerKonto.Items.Add(new cboiItem(item.KontoName, item.KontoID));
                    }
                }
            }
            else
            {
                foreach (KontoDaten item in User.Konten.Items)
                {
                    if (item.KontoTyp == mibelixKontoTyp.mibelixKontoGiro && item.BankID == bankID)
                    {
                        cboVerKonto.Items.Add(new cboiItem(item.KontoName, item.KontoID));
                    }
                }
            }


            // A missing Konten row or a GegenKonto of 0 leaves verID at 0, which selects the
            // placeholder.
            int verID = 0;
            using (RecordSet rs = new RecordSet( "select * from Konten where ID = " + User.AktivKontoId.ToString(), User.Db ))
            {
                rs.MoveFirst();
                if (!rs.EOF)
                    verID = rs.GetLong("GegenKonto");
            }

            if (verID > 0)
            {
                foreach (cboiItem item in cboVerKonto.Items)
                {
                    if (item.ID == verID)
                    {
                        cboVerKonto.SelectedItem = item;
                        return;
                    }
                }
            }

            if (cboVerKonto.Items.Count > 0)
                cboVerKonto.SelectedIndex = 0;
        }

        /// <summary>
        /// The cboMenge indexes are used throughout: 0 blank, 1 pieces ("Stück"), 2 nominal.
        /// FillMT502Data turns them into the types "", UNIT and FAMT, and SetNewDepotEntry, Plausi
        /// and cboMenge_SelectionChanged test the same numbers.
        /// </summary>
        private void FillCombos()
        {
            cboMenge.Items.Clear();
            cboMenge.Items.Add(new cboiItem(""));
            cboMenge.Items.Add(new cboiItem("Stück"));
            cboMenge.Items.Add(new cboiItem("Nominal"));
            cboMenge.SelectedIndex = 0;

            FillOrderzusatzCombo();

            // Index 0 becomes KursArt AUCT and index 1 CONT in FillMT502Data; FillData and
            // FillDataFromHistorie map those codes back the same way.
            cboHandelsZusatz.Items.Clear();
            cboHandelsZusatz.Items.Add(new cboiItem("Zum Kassakurs"));
            cboHandelsZusatz.Items.Add(new cboiItem("Variabler Handel"));
            cboHandelsZusatz.SelectedIndex = 0;

            // Must precede FillSonderCombo, which reads the mHKWPOSegVersion set here.
            FillGueltigkeitCombo();

            FillSonderCombo();

            // Index 0 (whole pieces) or 1 (fractions) is read by the nominal branches of
            // txtKaufPreis_TextChanged, FillMT502Data and SetNewDepotEntry.
            cboGanz.Items.Clear();
            cboGanz.Items.Add(new cboiItem("ganze Stück"));
            cboGanz.Items.Add(new cboiItem("Anteile"));
            cboGanz.SelectedIndex = 0;
        }

        /// <summary>
        /// Loads every Depot row of the active account, ordered by Nr and Typ. Each row adds one
        /// item with the row's ID to each of cboWKN, cboBez and cboISIN, so an index means the same
        /// holding in all three. cboMaxMenge and cboMengeWaehrung get the available amount and its
        /// unit at that index.
        /// </summary>
        private void FillDepotCombos()
        {
            // Clearing a combo changes its selection; the flag makes the three selection handlers
            // return early instead of writing indexes into the other half-cleared combos.
            mSelectedChanged = false;
            cboWKN.Items.Clear();
            cboBez.Items.Clear();
            cboISIN.Items.Clear();
            cboMaxMenge.Items.Clear();
            cboMengeWaehrung.Items.Clear();
            mSelectedChanged = true;
            // The flag is already true again here; adding items does not change the selection, so
            // no handler fires while the rows are added.
            using (RecordSet rs = new RecordSet("Select * from Depot where KontoID = " + User.AktivKontoId.ToString() + " ORDER BY Nr, Typ", User.Db))
            {
                rs.MoveFirst();
                int idx = 0;
                while (!rs.EOF)
                {
                    idx = rs.GetLong("ID");
                    cboWKN.Items.Add(new cboiItem(rs.GetValue("WKN"), idx ));
                    cboBez.Items.Add(new cboiItem(rs.GetValue("WPName"), idx));
                    cboISIN.Items.Add(new cboiItem(rs.GetValue("ISIN"), idx));

                    // When a DepotOrder is being edited, the maximum is the sum of the matching
                    // orders from GetMaxMenge, not the stock figure of the Depot row.
                    if (depParams.OrderID != 0)
                    {
                        GetMaxMenge(rs.GetValue("WKN"), rs.GetValue("ISIN"), rs.GetValue("WPName"));
                    }
                    else
                    {
                        // Rows quoted in "%" offer their Saldo with unit "%"; all others offer
                        // Anzahl with the price currency. For example, a "%" row with Saldo 5000
                        // offers 5000 %.
                        if (rs.GetValue("KursWaehrung") == "%")
                        {
                            cboMaxMenge.Items.Add(new cboiItem(rs.GetValue("Saldo"), idx));
                            cboMengeWaehrung.Items.Add(new cboiItem("%"));
                        }
                        else
                        {
                            cboMaxMenge.Items.Add(new cboiItem(rs.GetValue("Anzahl"), idx));
                            cboMengeWaehrung.Items.Add(new cboiItem(rs.GetValue("KursWaehrung")));
                        }
                    }

                    rs.MoveNext();
                }

                // Selling needs at least one holding. If sell was checked and the list is now
                // empty, buy is checked, and rbKauf_Click is called directly because setting
                // IsChecked does not raise Click.
                rbVerkauf.IsEnabled = cboWKN.Items.Count > 0;
                if (!rbVerkauf.IsEnabled && (bool)rbVerkauf.IsChecked)
                {
                    rbKauf.IsChecked = true;
                    rbKauf_Click(null, null);
                }
            }

            // Preselects the holding whose item text equals depParams.WKN. Setting cboWKN's index
            // also runs cboWKN_SelectionChanged, which syncs the other combos.
            if (depParams.WKN != "")
            {
                int idx;
                for (idx = 0; idx < cboWKN.Items.Count; idx++)
                {
                    if (cboWKN.Items[idx].ToString() == depParams.WKN)
                    {
                        cboWKN.SelectedIndex = idx;
                        cboISIN.SelectedIndex = idx;
                        cboBez.SelectedIndex = idx;
                        break;
                    }
                }

                if (idx > cboWKN.Items.Count)
                    cboWKN.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Index 0 (blank) is sent as LMTO and index 1 as STOP. The label of entry 1 follows Modus,
        /// so ShowControls refills the combo on each mode switch, which also resets the selection
        /// to 0.
        /// </summary>
        private void FillOrderzusatzCombo()
        {
            cboOrderzusatz.Items.Clear();
            cboOrderzusatz.Items.Add(new cboiItem(""));
            cboOrderzusatz.Items.Add(new cboiItem(Modus == mibelixKaufVerkauf.mibelixDepotKauf ? "Stop Buy" : "Stop Loss"));
            cboOrderzusatz.SelectedIndex = 0;
        }

        /// <summary>
        /// Validity choices come from the HIWPOS entry in the bank data loaded for the active
        /// account's bank and HBCI version. Each non-empty semicolon-separated code is shown as its
        /// display text after a leading blank entry; for example, "X;Y;" splits into three parts
        /// and adds two items.
        /// </summary>
        private void FillGueltigkeitCombo()
        {
            cboGueltigkeit.Items.Clear();
            cboGueltigkeit.Items.Add(new cboiItem(""));

            string Gueltigkeiten = "";
            string[] sGueltigkeiten;
            string sGueltig;
            MibelixBPD BPD = new MibelixBPD();
            BPD.Load(
                User.Konten.ItemByID(User.AktivKontoId).BLZ_Bank,
                User.Konten.ItemByID(User.AktivKontoId).HBCIVersion,
                Global.PathAppData,false, false );
            // Kept for FillSonderCombo, which picks a different sub-element for version 1, and for
            // GenerateMT502 in OK.
            mHKWPOSegVersion = BPD.GVs.MaxVersion("HKWPO");

            Gueltigkeiten = BPD.GetValue("HIWPOS", Elements.mibelixBPD_4, 
                SubElements.mibelixBPD_Sub_4_0);

            sGueltigkeiten = Gueltigkeiten.Split(';');

            string sDummy = "";
            foreach (string Gueltig in sGueltigkeiten)
            {
                sGueltig = Gueltig;
                sDummy = clsDepot.GetGueltigkeitAsString(sGueltig);
                if (Gueltig != "")
                    cboGueltigkeit.Items.Add(new cboiItem (sDummy));
            }

            if (cboGueltigkeit.Items.Count > 0)
                cboGueltigkeit.SelectedIndex = 0;
        }

        /// <summary>
        /// For HKWPO version 1 the first entry of the validity sub-element is searched for the
        /// substrings ALNO and NOHE, and their display texts are added. Other versions list every
        /// non-empty code of the external sub-element unchanged. FillMT502Data turns the shown text
        /// back into a code with GetSonderbedingungenAsCode.
        /// </summary>
        private void FillSonderCombo()
        {
            cboSonder.Items.Clear();
            cboSonder.Items.Add(new cboiItem (""));

            string Sonder = "";
            string[] sSonder;
            MibelixBPD BPD = new MibelixBPD();
            BPD.Load(
                User.Konten.ItemByID(User.AktivKontoId).BLZ_Bank,
                User.Konten.ItemByID(User.AktivKontoId).HBCIVersion,
                Global.PathAppData,false, false );

            if (mHKWPOSegVersion == 1)
                Sonder = BPD.GetValue("HIWPOS", Elements.mibelixBPD_4,
                        SubElements.mibelixBPD_Sub_4_0);
            else
                Sonder = BPD.GetValue("HIWPOS", Elements.mibelixBPD_4,
                        SubElements.mibelixBPD_Sub_4_Extern);

            sSonder = Sonder.Split(';');
            if (mHKWPOSegVersion == 1 && sSonder.Length > 0)
            {
                if (sSonder[0].IndexOf("ALNO") > -1)
                    cboSonder.Items.Add(new cboiItem(clsDepot.GetSonderbedingungen("ALNO")));
                if (sSonder[0].IndexOf("NOHE") > -1)
                    cboSonder.Items.Add(new cboiItem(clsDepot.GetSonderbedingungen("NOHE")));
            }
            else
            {
                string sDummy;
                foreach (string Son in sSonder)
                {
                    sDummy = clsDepot.GetSonderbedingungen(Son);
                    if (Son != "")
                        cboSonder.Items.Add(new cboiItem(Son));
                }
            }

            // Index 0 is the leading blank entry, which exists on every path, so this always
            // selects "no special condition".
            cboSonder.SelectedIndex = 0;
        }

        /// <summary>
        /// Builds the venue list and mboerse in parallel after a leading blank item, so that item
        /// i+1 belongs to mboerse[i]. For example, "A;B" gives blank, name(A), name(B), and index 2
        /// sends code B. Any exception is swallowed, and the combo keeps whatever was added so far.
        /// </summary>
        private void FillBoerseCombo()
        {
            try
            {
                cboBoerse.Items.Clear();
                cboBoerse.Items.Add(new cboiItem(""));

                // Reset first, so a failed load leaves no codes from the previous account paired
                // with the new items.
                mboerse = new string[0];

                MibelixBPD BPD = new MibelixBPD();
                BPD.Load(
                    User.Konten.ItemByID(User.AktivKontoId).BLZ_Bank,
                    User.Konten.ItemByID(User.AktivKontoId).HBCIVersion,
                    Global.PathAppData,false, false );

                // The three flags record whether the bank data allows each of these jobs for the
                // current account.
                mHKWPKErlaubt = BPD.GVs.IsAllowed("HKWPK");
                mHKWPRErlaubt = BPD.GVs.IsAllowed("HKWPR");
                mHKWSDErlaubt = BPD.GVs.IsAllowed("HKWSD");

                string boerse = BPD.GetValue("HIWPOS", Elements.mibelixBPD_4,
                    SubElements.mibelixBPD_Sub_4_2);
                if (!string.IsNullOrEmpty(boerse))
                    mboerse = boerse.Split(';');

                // Without a venue list from the bank, the list from clsDepot.SetBoerse is used.
                if (mboerse.Length < 1)
                    mboerse = clsDepot.SetBoerse();

                // A single empty code is replaced by XETR, in the item and in mboerse, so index 1
                // still maps to a code.
                if (mboerse[0] == "" && mboerse.Length == 1)
                {
                    cboBoerse.Items.Add(new cboiItem(clsDepot.GetBoerseBezeichnung("XETR"), -1));
                    mboerse[0] = "XETR";
                }
                else
                {
                    foreach (string boerse1 in mboerse)
                    {
                        cboBoerse.Items.Add(new cboiItem(clsDepot.GetBoerseBezeichnung(boerse1)));
                    }
                }

                if (cboBoerse.Items.Count > 0)
                    cboBoerse.SelectedIndex = 0;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal; for example,
        /// AB'C becomes AB''C. Null yields an empty string.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Sums Menge over all DepotOrder rows of the active account for one security and adds the
        /// total as one cboMaxMenge item with id 0. Einheit and Waehrung come from the last row
        /// read. For example, rows with Menge 10 and 5 give "15"; no rows give "0" with an empty
        /// currency.
        /// </summary>
        private void GetMaxMenge(string wkn, string isin, string wpname)
        {
            string sql = "SELECT * FROM DepotOrder where [KontoID] = " + User.AktivKontoId.ToString();

            // The first non-empty identifier decides the filter: WKN, then ISIN, then the name.
            if (wkn != "")
                sql = sql + " and wkn = '" + SqlText(wkn) + "'";
            else if (isin != "")
                sql = sql + " and isin = '" + SqlText(isin) + "'";
            else
                sql = sql + " and wpname = '" + SqlText(wpname) + "'";


            double Betrag = 0;
            string Einheit = "";
            string Waehrung = "";
            using (RecordSet rs = new RecordSet(sql, User.Db))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    Betrag = Betrag + clsDepot.BetragWertDepot(rs.GetValue("Menge"));
                    Einheit = rs.GetValue("Einheit");
                    Waehrung = rs.GetValue("Waehrung");
                    rs.MoveNext();
                }
                cboMaxMenge.Items.Add(new cboiItem(Betrag.ToString(), 0));
                if (Einheit == "%")
                    cboMengeWaehrung.Items.Add(new cboiItem("%"));
                else
                    cboMengeWaehrung.Items.Add(new cboiItem(Waehrung));
            }
        }

        /// <summary>
        /// Buy shows the free-text fields (gText) and sell shows the holdings combos (gCbo). A sell
        /// with nothing selected takes the first holding.
        /// </summary>
        private void ShowControls()
        {
            if (Modus == mibelixKaufVerkauf.mibelixDepotKauf)
            {
                gCbo.Visibility = Visibility.Collapsed;
                gText.Visibility = Visibility.Visible;
                rbBest.Content = "Billigst";
            }
            else
            {
                gCbo.Visibility = Visibility.Visible;
                gText.Visibility = Visibility.Collapsed;
                rbBest.Content = "Bestens";

                if (cboWKN.SelectedIndex < 0)
                    cboWKN.SelectedIndex = 0;
            }
            // Refilled on each call so the label of entry 1 matches Modus; this also resets the
            // limit type to index 0.
            FillOrderzusatzCombo();

            // Online shows the validity, limit and special-condition groups. Offline shows only
            // the booking date, with a label for buy or sell.
            if (_OrderOnline)
            {
                dtDatum.Visibility = Visibility.Collapsed;
                dtGuelt.Visibility = Visibility.Collapsed;
                cboGueltigkeit.Visibility = Visibility.Visible;
                gLimit.Visibility = Visibility.Visible;
                gSonder.Visibility = Visibility.Visible;
                gZusatz.Height = 150;
                lblGuelt.Content = "Gültigkeit";
            }
            else
            {
                // Keeps the radio button in line with _OrderOnline when the layout is switched
                // from code.
                rbOffline.IsChecked = true;
                dtDatum.Visibility = Visibility.Visible;
                dtGuelt.Visibility = Visibility.Collapsed;
                cboGueltigkeit.Visibility = Visibility.Collapsed;
                gLimit.Visibility = Visibility.Collapsed;
                gSonder.Visibility = Visibility.Collapsed;
                gZusatz.Height = 60;
                lblGuelt.Content = Modus == mibelixKaufVerkauf.mibelixDepotKauf ? "Kaufdatum" : "Verkaufsdatum";
            }
            // Re-applies the price and cboGanz enabling for the quantity type under the new
            // online/offline choice.
            cboMenge_SelectionChanged(null, null);
        }

        /// <summary>
        /// When the page is opened from the holdings list with a WKN or ISIN, the form is filled
        /// from depParams: text fields, the matching holding (by WKN, else ISIN), the quantity
        /// type, the layout for Modus, and the formatted start quantity and price. Otherwise the
        /// page is put into buy mode.
        /// </summary>
        private void SetStartFenster()
        {
            if (depParams.FromAufstellung && (depParams.WKN != "" || depParams.ISIN != ""))
            {
                txtWKN.Text = depParams.WKN;
                txtISIN.Text = depParams.ISIN;
                txtBez.Text = depParams.Bez;

                if (depParams.WKN != "")
                {
                    foreach (cboiItem item in cboWKN.Items)
                    {
                        if (item.Text == depParams.WKN)
                        {
                            cboWKN.SelectedItem = item;
                            break;
                        }
                    }
                }
                else
                {
                    foreach (cboiItem item in cboISIN.Items)
                    {
                        if (item.Text == depParams.ISIN )
                        {
                            cboISIN.SelectedItem = item;
                            break;
                        }
                    }
                }

                // A "%" currency means a nominal holding (index 2); anything else is counted in
                // pieces (index 1).
                cboMenge.SelectedIndex = depParams.Waehrung == "%" ? 2 : 1;
                // Runs after the quantity type is set, because ShowControls calls
                // cboMenge_SelectionChanged, which enables the price field for that type.
                if (Modus == mibelixKaufVerkauf.mibelixDepotKauf)
                    rbKauf_Click(null, null);
                else
                    rbVerkauf_Click(null, null);
                txtMenge.Text = clsDepot.CBetrag2StrDepot(depParams.StartMenge, clsDepot.mNachkommastellen);
                txtKaufPreis.Text = clsDepot.CBetrag2StrDepot(depParams.StartPreis, clsDepot.mNachkommastellen);

                // Reformats prices with fewer than two characters after the comma. "12,5" gives 4
                // - 2 = 2 and is redone by FormatBetragOut; "12,50" gives 3 and stays. Text
                // without a comma, such as "125", gives 3 - (-1) = 4 and stays.
                int kommaStellen = txtKaufPreis.Text.IndexOf(",");
                int allCharacters = txtKaufPreis.Text.Length;
                if (allCharacters - kommaStellen < 3)
                    txtKaufPreis.Text = MibelixProcs.FormatBetragOut(depParams.StartPreis);

            }
            else
            {
                rbKauf.IsChecked = true;
                rbKauf_Click(null, null);
            }
        }

        /// <summary>
        /// A pending online job (AuftragID, table Aufträge) takes precedence; its Memo holds the
        /// MT502 text that MibelixMT502 parses. A booked order (OrderID &gt; 0, table DepotOrder)
        /// is read column by column. With neither id nothing is loaded. On a hit, the row's account
        /// is then selected in cboKonto.
        /// </summary>
        private void FillOrderData()
        {
            string query = "";
            string Memo = "";
            if (depParams.AuftragID != 0)
                query = "SELECT * FROM Aufträge where Id = " + depParams.AuftragID.ToString();
            else if (depParams.OrderID > 0)
                query = "SELECT * FROM DepotOrder where Id = " + depParams.OrderID.ToString();
            else
                return;

            using (RecordSet rs = new RecordSet(query, User.Db))
            {
                rs.MoveFirst();
                if (!rs.EOF)
                {
                    // An empty Memo fills nothing from the job; only the account selection below
                    // still happens.
                    if (depParams.AuftragID != 0)
                    {
                        Memo = rs.GetValue("Memo");
                        if (!string.IsNullOrEmpty( Memo ))
                        {
                            MibelixMT502 MT502 = new MibelixMT502(Memo);
                            if (MT502 != null)
                                FillData(rs.GetValue("Name"), MT502);
                            else
                                MessageBox.Show("Konnte Depotorder Daten nicht lesen!", "FillOrderData", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                    else
                        FillDataFromHistorie(rs);

                    // Selecting a different item runs cboKonto_SelectionChanged, which refills the
                    // venue, holdings and settlement lists.
                    int iID = rs.GetLong("KontoID");

                    foreach (KontoDaten item in cboKonto.Items)
                    {
                        if (item.KontoID == iID)
                        {
                            cboKonto.SelectedItem = item;
                            break;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Fills the form from a parsed online job. The direction is set first because the click
        /// handlers run ShowControls, which refills cboOrderzusatz and resets it to index 0; a
        /// limit type chosen earlier would be lost. Errors are reported and the fields filled so
        /// far remain.
        /// </summary>
        private void FillData(string sName, MibelixMT502 cMT502)
        {
            string Boerse = "";
            int stelle = 0;
            try
            {
                if (cMT502.Buy)
                {
                    rbKauf.IsChecked = true;
                    rbKauf_Click(null, null);
                }
                else
                {
                    rbVerkauf.IsChecked = true;
                    rbVerkauf_Click(null, null);
                }

                // FREE selects the blank venue; any other code is looked up by its display name.
                if (cMT502.Boerse == "FREE")
                    cboBoerse.SelectedIndex = 0;
                else
                {
                    Boerse = clsDepot.GetBoerseBezeichnung(cMT502.Boerse);
                    SelectCboItem(Boerse, cboBoerse);
                }


                // MAKT chooses the Billigst/Bestens button. Otherwise LMTO gives limit-type index
                // 0 and any other code index 1, the reverse of FillMT502Data.
                if (cMT502.LimitArt == "MAKT")
                {
                    rbBest.IsChecked = true;
                    rbBest_Click(null, null);
                }
                else
                {
                    rbLimit.IsChecked = true;
                    rbLimit_Click(null, null);
                    cboOrderzusatz.SelectedIndex = cMT502.LimitArt == "LMTO" ? 0 : 1;
                    txtLimit.Text = cMT502.LimitPreis.Wert;
                }

                txtMenge.Text = clsDepot.CBetrag2StrDepot(clsDepot.BetragWertDepot(cMT502.Anzahl), clsDepot.mNachkommastellen);
                // Same mapping as FillMT502Data in reverse: "" gives 0, UNIT gives 1, and anything
                // else gives nominal (2).
                if (cMT502.AnzahlTyp == "")
                    cboMenge.SelectedIndex = 0;
                else
                    if (cMT502.AnzahlTyp == "UNIT")
                    cboMenge.SelectedIndex = 1;
                else
                        cboMenge.SelectedIndex = 2;

                if (Modus == mibelixKaufVerkauf.mibelixDepotKauf)
                {
                    txtWKN.Text = cMT502.WKN;
                    txtISIN.Text = cMT502.ISIN;
                    // Takes the name after the first colon and the character that follows it, so
                    // "X: Name" gives "Name". Without a colon txtBez stays as it was.
                    stelle = sName.IndexOf(":");
                    if (stelle > -1)
                        txtBez.Text = sName.Substring(stelle + 2);

                }
                else
                {
                    SelectCboItem(cMT502.WKN, cboWKN);
                }

                txtTelefon.Text = cMT502.Fon;

                // Only the "until date" validity restores a date, and it sets DisplayDate only.
                // The variable Boerse is reused here for the validity text.
                Boerse = clsDepot.GetGueltigkeitAsString(cMT502.LimitGuelt);
                if (Boerse == "gültig bis Ende")
                    dtGuelt.DisplayDate = MibelixProcs.ConvHbci2Date(cMT502.LimitDatum);
                SelectCboItem(Boerse, cboGueltigkeit);

                cboHandelsZusatz.SelectedIndex = cMT502.KursArt == "AUCT" ? 0 : 1;

                if (cMT502.SonderBed == "")
                    cboSonder.SelectedIndex = 0;
                else
                {
                    Boerse = clsDepot.GetSonderbedingungen(cMT502.SonderBed);
                    SelectCboItem(Boerse, cboSonder);
                }

                // Only IsChecked is set here, so _OrderOnline and the layout change only on the
                // next click handler or ShowControls call.
                rbOnline.IsChecked = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "FillData", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Fills the form from a DepotOrder row for editing and stores the start values (quantity,
        /// price, saldo, identifiers) in depParams. AktualisiereDepot later uses them to undo the
        /// old order's effect on the holding. Errors are reported and the fields filled so far
        /// remain.
        /// </summary>
        private void FillDataFromHistorie(RecordSet rs)
        {
            try
            {
                string Boerse = "";
                // Both Modus and mEditKauf take the stored direction; the user may switch later,
                // and AktualisiereDepot detects the switch by comparing the two.
                if (rs.GetBool("Kauf"))
                {
                    rbKauf.IsChecked = true;
                    rbKauf_Click(null, null);
                    Modus = mibelixKaufVerkauf.mibelixDepotKauf;
                    mEditKauf = true;
                }
                else
                {
                    rbVerkauf.IsChecked = true;
                    rbVerkauf_Click(null, null);
                    Modus = mibelixKaufVerkauf.mibelixDepotVerkauf;
                    mEditKauf = false;
                }

                // The stored code is turned into its display name first, and that name is compared
                // with FREE.
                Boerse = clsDepot.GetBoerseBezeichnung(rs.GetValue("Boerse"));
                if (Boerse == "FREE")
                    cboBoerse.SelectedIndex = 0;
                else
                    SelectCboItem(Boerse, cboBoerse);

                Boerse = rs.GetValue("LimitArt");
                if (Boerse == "MAKT")
                {
                    rbBest.IsChecked = true;
                    rbBest_Click(null, null);
                }
                else
                {
                    rbLimit.IsChecked = true;
                    rbLimit_Click(null, null);
                    if (Boerse == "LMTO")
                        cboOrderzusatz.SelectedIndex = 0;
                    else
                        cboOrderzusatz.SelectedIndex = 1;

                    txtLimit.Text = rs.GetValue("LimitMenge");
                }

                // Kept as the reference for the edit: abgang in AktualisiereDepot and
                // WasBuyNowSell is StartMenge minus the newly entered quantity.
                depParams.StartMenge = clsDepot.BetragWertDepot(rs.GetValue("menge"));
                txtMenge.Text = clsDepot.CBetrag2StrDepot(depParams.StartMenge, clsDepot.mNachkommastellen);

                // Unit text EUR maps to index 0, "Stk." to 1, and anything else to nominal (2).
                Boerse = rs.GetValue("einheit");
                if (Boerse == "EUR")
                    cboMenge.SelectedIndex = 0;
                else
                    if (Boerse == "Stk.")
                    cboMenge.SelectedIndex = 1;
                else
                    cboMenge.SelectedIndex = 2;

                Boerse = rs.GetValue("Kaufpreis");
                txtKaufPreis.Text = Boerse;
                depParams.StartPreis = clsDepot.BetragWertDepot(Boerse);

                // Takes whatever lblkSaldo shows at this point, after the price was just entered,
                // with the row's currency text removed. For example, "1.000,00 EUR" with Waehrung
                // EUR is parsed from "1.000,00 ".
                depParams.StartSaldo = clsDepot.BetragWertDepot(lblkSaldo.Content.ToString().Replace(rs.GetValue("Waehrung"), ""));

                // In buy mode the holding is matched by the first non-empty identifier among WKN,
                // ISIN and name. In sell mode the same order applies, and only the identifier
                // found is copied into depParams and the text field.
                if (Modus == mibelixKaufVerkauf.mibelixDepotKauf)
                {
                    txtWKN.Text = rs.GetValue("wkn");
                    depParams.WKN = txtWKN.Text;
                    txtISIN.Text = rs.GetValue("isin");
                    depParams.ISIN = txtISIN.Text;
                    txtBez.Text = rs.GetValue("wpName");

                    if (txtWKN.Text != "")
                        SelectCboItem(txtWKN.Text, cboWKN);
                    else if (txtISIN.Text != "")
                        SelectCboItem(txtISIN.Text, cboISIN);
                    else
                        SelectCboItem(txtBez.Text, cboBez);
                }
                else
                {
                    Boerse = rs.GetValue("wkn");
                    if (Boerse != "")
                    {
                        SelectCboItem(Boerse, cboWKN);
                        depParams.WKN = Boerse;
                        txtWKN.Text = Boerse;
                    }
                    else if (rs.GetValue("isin") != "")
                    {
                        Boerse = rs.GetValue("isin");
                        SelectCboItem(Boerse, cboISIN);
                        depParams.ISIN = Boerse;
                        txtISIN.Text = Boerse;
                    }
                    else
                    {
                        Boerse = rs.GetValue("wpname");
                        SelectCboItem(Boerse, cboBez);
                        depParams.Bez = Boerse;
                        txtBez.Text = Boerse;
                    }
                }
                // Set on both paths, so depParams.Bez always mirrors txtBez after loading.
                depParams.Bez = txtBez.Text;

                txtTelefon.Text = rs.GetValue("Fon");

                // Only the date picker's DisplayDate is restored; the selection in cboGueltigkeit
                // stays as set before.
                Boerse = clsDepot.GetGueltigkeitAsString(rs.GetValue("gueltigkeit"));
                if (Boerse == "gültig bis Ende")
                    dtGuelt.DisplayDate = MibelixProcs.ConvHbci2Date(rs.GetValue("GueltDatum"));

                Boerse = rs.GetValue("Zusatz");
                cboHandelsZusatz.SelectedIndex = Boerse == "AUCT" ? 0 : 1;

                Boerse = rs.GetValue("Sonder");
                // These three codes are mapped to fixed positions 2 to 4 of cboSonder, which
                // depend on the order FillSonderCombo built from the bank data. Any other code
                // selects the blank entry.
                switch (Boerse)
                {
                    case "CARE":
                        cboSonder.SelectedIndex = 2;
                        break;
                    case "ICEB":
                        cboSonder.SelectedIndex = 3;
                        break;
                    case "XBST":
                        cboSonder.SelectedIndex = 4;
                        break;
                    default:
                        cboSonder.SelectedIndex = 0;
                        break;
                }
                dtDatum.DisplayDate = MibelixProcs.ConvHbci2Date(rs.GetValue("Datum"));
                dtDatum.SelectedDate = MibelixProcs.ConvHbci2Date(rs.GetValue("Datum"));
                // Flag 1 marks an offline order. The click handler is called so _OrderOnline and
                // the layout follow the radio button.
                int modus = rs.GetLong("Flag");
                if (modus == 1)
                {
                    rbOffline.IsChecked = true;
                    rbOffline_Click(null, null);
                }
                else
                {
                    rbOnline.IsChecked = true;
                    rbOnline_Click(null, null);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "FillDataFromHistorie", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Selects the first item whose Text equals sItem exactly; without a match the selection is
        /// left unchanged. Each item is cast to cboiItem by the foreach.
        /// </summary>
        private void SelectCboItem(string sItem, MibelixComboBox cbo)
        {
            foreach (cboiItem Item in cbo.Items)
            {
                if (Item.Text == sItem)
                {
                    cbo.SelectedItem = Item;
                    break;
                }
            }
        }

        /// <summary>
        /// Saves the order. Plausi must pass first. FillMT502Data builds the message; the online
        /// path queues it as an HKWPO job, and the offline path writes DepotOrder and updates
        /// Depot. The settlement account and counter-booking follow, then the settings. Navigation
        /// depends on edit mode and on which path ran.
        /// </summary>
        private void OK()
        {
            if (!Plausi())
                return;

            MibelixMT502 cMT502 = FillMT502Data();
            string sHKWPO = "";
            bool entfernAuftrag = false;
            bool entfernOrder = false;

            try
            {
                if ( cMT502 != null )
                {
                    // Editing an already booked DepotOrder is refused online before anything is
                    // written.
                    if ((bool)rbOnline.IsChecked) 
                    {
                        if (depParams.OrderID != 0)
                        {
                            MessageBox.Show("Wertpapierorderänderung wird online nicht unterstützt!", "Wertpapierorder ändern", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }

                        // The message is rendered for the highest HKWPO version in the bank data
                        // and passed on with the edit flag and AuftragID, so an edited pending job
                        // is handed over together with its Aufträge id.
                        sHKWPO = cMT502.GenerateMT502(mHKWPOSegVersion);
                        if ( clsDepot.HKWPO(sHKWPO, depParams.EditModus, depParams.AuftragID, cMT502))
                        {
                            if (depParams.OrderID != 0)
                            {
                                User.Db.Execute("DELETE FROM DepotOrder WHERE ID=" + depParams.OrderID.ToString());
                                entfernOrder = true;
                            }
                        }

                        clsAnzeige.ZeigeAnzahlAufträge();
                    }
                    else
                    {
                        // Offline: the order row goes into DepotOrder in the account currency;
                        // OrderID > 0 with EditModus addresses an existing row. If the holding
                        // update fails, the method returns before the settlement account,
                        // counter-booking or settings are saved.
                        MibelixDepot cDepot = new MibelixDepot();
                        cDepot.Order = cMT502;
                        if (cDepot.WriteOrderToDatabase(User.AktivKontoId, User.Konten.ItemByID(User.AktivKontoId).KontoWährung,
                            depParams.OrderID,depParams.EditModus, sHKWPO, User.Db))
                        {
                            clsDepot.UpdateDepotbestand = true;
                            if (AktualisiereDepotBestand())
                            {
                                // A pending online job that was booked offline is removed;
                                // entfernAuftrag makes ShowFenster open the order book.
                                if (depParams.AuftragID != 0)
                                {
                                    User.Db.Execute("DELETE FROM Aufträge WHERE ID = " + depParams.AuftragID.ToString());
                                    entfernAuftrag = true;
                                }
                                // New orders take the newest DepotOrder id, so SaveGegenbuchung
                                // can store it as AuftID and find the booking again on a later
                                // edit.
                                if (depParams.OrderID == 0)
                                {
                                    depParams.OrderID = clsDb.FindLastID("DepotOrder");
                                }
                            }
                            else
                            {
                                MessageBox.Show(_Error, "Depotorder", MessageBoxButton.OK, MessageBoxImage.Error);
                                return;
                            }
                        }
                    }
                    // Runs for both paths. SaveGegenbuchung may clear depParams.EditModus when no
                    // booking exists yet, which changes the navigation branch below.
                    SaveVerrechnungsKonto();
                    SaveGegenbuchung();
                }
                else
                {
                    MessageBox.Show("Konnte Auftrag nicht erstellen.", "Wertpapierorder", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                // Runs even when the message could not be built.
                SaveInitialSettings();

                // Edits go back through ShowFenster. A new online order starts the job dialog and
                // falls back to ShowFenster only when that returns false. A new offline order
                // stays on the page with cleared fields and the stored settings reloaded.
                if (depParams.EditModus)
                {
                    ShowFenster(entfernAuftrag, entfernOrder);
                }
                else
                {
                    if (sHKWPO != "")
                    {
                        bool ok = clsGVs.HbAuftragNeu(true);
                        if (!ok)
                            ShowFenster(entfernAuftrag, entfernOrder);
                    }
                    else
                    {
                        if (mPage != null)
                        {
                            mPage.Aktualisiere();
                        }
                        FeldeLeeren();
                        LoadInitialSettings();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "Order Speichern", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Builds the MibelixMT502 from the form. Online-only parts (settlement account, validity,
        /// trading type, special condition, phone) are filled only when rbOnline is checked.
        /// Offline orders carry the booking date and the marker "Offline" instead. Any exception is
        /// reported, and null is returned.
        /// </summary>
        private MibelixMT502 FillMT502Data()
        {
            MibelixMT502 cMT502 = new MibelixMT502();
            try
            {
                cMT502.DepotKonto.BLZ = User.Konten.ItemByID(User.AktivKontoId).BLZ_Konto;
                cMT502.DepotKonto.Nummer = User.Konten.ItemByID(User.AktivKontoId).KontoNummer;

                // The settlement account is filled only online and only for a real entry; index 0
                // is the placeholder with id -1.
                if ((bool)rbOnline.IsChecked && cboVerKonto.Items.Count > 0 && cboVerKonto.SelectedIndex > 0)
                {
                    cboiItem cItem = (cboiItem)cboVerKonto.SelectedItem;
                    int iID = cItem.ID;
                    cMT502.Geldzahlung.BLZ = User.Konten.ItemByID(iID).BLZ_Konto;
                    cMT502.Geldzahlung.Nummer = User.Konten.ItemByID(iID).KontoNummer;
                    cMT502.Geldzahlung.Unterkonto = User.Konten.ItemByID(iID).UnterKonto;
                }
                else
                {
                    cMT502.Geldzahlung.BLZ = "";
                    cMT502.Geldzahlung.Nummer = "";
                    cMT502.Geldzahlung.Unterkonto = "";
                }
                cMT502.Buy = (bool)rbKauf.IsChecked;

                cMT502.IsAnzeige_Hist = false;
                cMT502.IsNeuEmm = false;

                // Offline, the venue code is derived from the combo's text, so a typed name at
                // index 0 also yields a code through GetBoerse; empty text sends FREE.
                if ((bool)rbOffline.IsChecked)
                {
                    if (cboBoerse.SelectedIndex == 0)
                    {
                        if (((ComboBox)cboBoerse).Text != "")
                        {
                            cMT502.Boerse = clsDepot.GetBoerse(((ComboBox)cboBoerse).Text);
                            cMT502.BoerseName = ((ComboBox)cboBoerse).Text;
                        }
                        else
                        {
                            cMT502.Boerse = "FREE";
                            cMT502.BoerseName = "";
                        }
                    }
                    else
                    {
                        cMT502.Boerse = clsDepot.GetBoerse(((ComboBox)cboBoerse).Text);
                        cMT502.BoerseName = ((ComboBox)cboBoerse).Text;
                    }
                }
                else
                {
                    // Index 0 of cboBoerse is the leading blank entry and means no venue.
                    if (cboBoerse.SelectedIndex == 0)
                    {
                        cMT502.Boerse = "FREE";
                        cMT502.BoerseName = "";
                    }
                    else
                    {
                        // mboerse is filled in FillBoerseCombo with one entry per combo item after
                        // the leading blank. Its index is therefore one less than cboBoerse's.
                        if (mboerse[cboBoerse.SelectedIndex - 1] != "OTCO")
                        {
                            cMT502.Boerse = mboerse[cboBoerse.SelectedIndex - 1];
                            cMT502.BoerseName = ((ComboBox)cboBoerse).Text;
                        }
                        else
                        {
                            cMT502.Boerse = "OTCO";
                            cMT502.BoerseName = "";
                        }
                    }
                }

                // The Billigst/Bestens radio button writes MAKT with no limit price, and the limit
                // button sends LMTO or STOP with txtLimit. FillData and FillDataFromHistorie read
                // these codes back the same way.
                if ((bool)rbBest.IsChecked)
                {
                    cMT502.LimitArt = "MAKT";
                }
                else
                {
                    // LMTO is sent with the qualifier LIMI and STOP with STOP, both in the account
                    // currency. With no selection (-1) neither case runs and no LimitArt is set
                    // here.
                    switch (cboOrderzusatz.SelectedIndex)
                    {
                        case 0:
                            cMT502.LimitArt = "LMTO";
                            cMT502.LimitPreis.Wert = txtLimit.Text;
                            cMT502.LimitPreis.Datum = "LIMI";
                            cMT502.LimitPreis.Waehrung = User.Konten.ItemByID(User.AktivKontoId).KontoWährung;
                            break;
                        case 1:
                            cMT502.LimitArt = "STOP";
                            cMT502.LimitPreis.Wert = txtLimit.Text;
                            cMT502.LimitPreis.Datum = "STOP";
                            cMT502.LimitPreis.Waehrung = User.Konten.ItemByID(User.AktivKontoId).KontoWährung;
                            break;
                    }
                }

                // Index 0 sends the quantity without a type or price. UNIT sends pieces with the
                // price. Any other index sends FAMT, where a given price turns the amount into a
                // count; for example, amount 1000 at price 25 gives Anzahl 40, formatted with
                // mNachkommastellen.
                switch (cboMenge.SelectedIndex)
                {
                    case 0:
                        cMT502.AnzahlTyp = "";
                        cMT502.Kaufpreis = "";
                        cMT502.Anzahl = txtMenge.Text;
                        break;
                    case 1:
                        cMT502.AnzahlTyp = "UNIT";
                        cMT502.Kaufpreis = txtKaufPreis.Text;
                        cMT502.Anzahl = txtMenge.Text;
                        break;
                    default:
                        cMT502.AnzahlTyp = "FAMT";
                        cMT502.Kaufpreis = txtKaufPreis.Text;
                        if (txtKaufPreis.Text != "")
                        {
                            if (cboGanz.SelectedIndex == 0)
                                cMT502.Anzahl = clsDepot.CBetrag2StrDepot(clsDepot.BetragWertDepot(txtMenge.Text) / clsDepot.BetragWertDepot(txtKaufPreis.Text),
                                    clsDepot.mNachkommastellen);
                            else
                                cMT502.Anzahl = clsDepot.CBetrag2StrDepot(clsDepot.BetragWertDepot(txtMenge.Text) / clsDepot.BetragWertDepot(txtKaufPreis.Text),
                                clsDepot.mNachkommastellen);
                        }
                        else
                            cMT502.Anzahl = txtMenge.Text;
                        break;
                }
                // Buy reads the typed identifiers and sell reads the selected holding. They are
                // copied into depParams so FindWKN and AktualisiereDepot compare against what was
                // sent.
                if (Modus == mibelixKaufVerkauf.mibelixDepotKauf)
                {
                    cMT502.WKN = txtWKN.Text;
                    cMT502.WPName = txtBez.Text;
                    cMT502.ISIN = txtISIN.Text;
                }
                else
                {
                    cMT502.WKN = cboWKN.Text;
                    cMT502.WPName = cboBez.Text;
                    cMT502.ISIN = cboISIN.Text;
                }
                depParams.WKN = cMT502.WKN;
                depParams.ISIN = cMT502.ISIN;
                depParams.Bez = cMT502.WPName;

                // The SelectedDate casts need a date; Plausi checks the picker that this branch
                // reads.
                if ((bool)rbOnline.IsChecked)
                {
                    cMT502.Fon = txtTelefon.Text;
                    cMT502.LimitGuelt = clsDepot.GetGueltigkeitAsCode(cboGueltigkeit.Text);
                    cMT502.LimitDatum = MibelixProcs.ConvDate2Hbci((DateTime)dtGuelt.SelectedDate);
                    if (cboHandelsZusatz.SelectedIndex == 0)
                        cMT502.KursArt = "AUCT";
                    else
                        cMT502.KursArt = "CONT";

                    cMT502.SonderBed = clsDepot.GetSonderbedingungenAsCode(cboSonder.Text);
                }
                else
                {
                    // Offline the booking date goes into LimitDatum as dd.MM.yyyy, not in the HBCI
                    // form used online.
                    cMT502.LimitDatum = ((DateTime)dtDatum.SelectedDate).ToString("dd.MM.yyyy");
                    cMT502.SonderBed = "Offline";
                }
            }

            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "FillMT502Data", MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }

            return cMT502;
        }

        /// <summary>
        /// Empties the inputs for the next order and leaves edit mode, so the next OK adds new
        /// records. The quantity and its type are kept in sell mode, and the radio buttons, the
        /// booking date and the account are not touched.
        /// </summary>
        private void FeldeLeeren()
        {
            txtWKN.Text = "";
            txtBez.Text = "";
            txtISIN.Text = "";
            if (cboBoerse.Items.Count > 0)
                cboBoerse.SelectedIndex = 0;

            if (Modus == mibelixKaufVerkauf.mibelixDepotKauf)
            {
                txtMenge.Text = "";
                if (cboMenge.Items.Count > 0)
                    cboMenge.SelectedIndex = 0;
            }
            txtKaufPreis.Text = "";
            txtLimit.Text = "";
            if (cboOrderzusatz.Items.Count > 0)
                cboOrderzusatz.SelectedIndex = 0;
            if (cboGueltigkeit.Items.Count > 0)
                cboGueltigkeit.SelectedIndex = 0;
            if (cboSonder.Items.Count > 0)
                cboSonder.SelectedIndex = 0;
            if (cboHandelsZusatz.Items.Count > 0)
                cboHandelsZusatz.SelectedIndex = 0;

            dtGuelt.DisplayDate = System.DateTime.Now;
            txtTelefon.Text = "";

            // Without this reset, the next OK would overwrite the previously edited order or
            // booking.
            depParams.EditModus = false;
            depParams.OrderID = 0;
            depParams.AuftragID = 0;
        }

        /// <summary>
        /// Queues an HKWSD job for the entered security in Aufträge, after Plausi_Abfrage has
        /// checked or copied the identifiers. The recordset opened on ID 0 is only a shape for
        /// AddNew. Errors are reported and nothing further runs.
        /// </summary>
        private void Abfrage_Stamm()
        {
            if (!Plausi_Abfrage())
                return;
            try
            {
                string sql;
                sql = "select * from Aufträge where ID = 0";
                using (RecordSet rs = new RecordSet(sql, User.Db))
                {
                    rs.AddNew();

                    // New ids are the highest existing id plus 1.
                    rs.SetLong("ID", clsDb.FindLastID("Aufträge") + 1);
                    rs.SetLong("Status", (long)clsAuftrag.mibelixAuftrStatus.mibelixAuftrNeu);
                    rs.SetLong("KontoID", User.AktivKontoId);
                    // A WKN takes precedence and is stored with Turnus 2; otherwise the ISIN is
                    // stored with Turnus 1.
                    if (txtWKN.Text.Trim() != "")
                    {
                        rs.SetValue("Memo", txtWKN.Text.Trim());
                        rs.SetLong("Turnus", 2);
                    }
                    else
                    {
                        rs.SetValue("Memo", txtISIN.Text.Trim());
                        rs.SetLong("Turnus", 1);
                    }
                    rs.SetValue("Kennung", "HKWSD");
                    rs.SetValue("Datum", MibelixProcs.TodayHbci());
                    rs.SetValue("Zeit", MibelixProcs.NowHbci());

                    rs.Update();
                }
                // When CheckNeueAuftraege reports pending jobs, the job dialog starts; otherwise
                // only the displayed job count is refreshed.
                if (clsGVs.CheckNeueAuftraege(false, false))
                    clsGVs.HbAuftragNeu(true);
                else
                    clsAnzeige.ZeigeAnzahlAufträge();
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "Wertpapierstammdaten anfordern", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Queues an HKWPR job with the entered name in Memo. It has no Turnus and no WKN/ISIN
        /// check, only a non-empty name.
        /// </summary>
        private void Abfrage()
        {
            string strWP = txtBez.Text.Trim();

            if (strWP.Length == 0)
            {
                MessageBox.Show("Bitte geben Sie die Bezeichnung des Wertpapiers ein!", "Wertpapierinformationen abrufen", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            try
            {

                string sql;
                sql = "select * from Aufträge where ID = 0";
                using (RecordSet rs = new RecordSet(sql, User.Db))
                {
                    rs.AddNew();

                    rs.SetLong("ID", clsDb.FindLastID("Aufträge") + 1);
                    rs.SetLong("Status", (long)clsAuftrag.mibelixAuftrStatus.mibelixAuftrNeu);
                    rs.SetLong("KontoID", User.AktivKontoId);
                    rs.SetValue("Memo", strWP);
                    rs.SetValue("Kennung", "HKWPR");
                    rs.SetValue("Datum", MibelixProcs.TodayHbci());
                    rs.SetValue("Zeit", MibelixProcs.NowHbci());

                    rs.Update();
                }
                if (clsGVs.CheckNeueAuftraege(false, false))
                    clsGVs.HbAuftragNeu(true);
                else
                    clsAnzeige.ZeigeAnzahlAufträge();
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "Wertpapierinformationen abrufenn", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Same record as Abfrage_Stamm, with Kennung HKWPK.
        /// </summary>
        private void Abfrage_Kurs()
        {
            if (!Plausi_Abfrage())
                return;
            try
            {
                string sql;
                sql = "select * from Aufträge where ID = 0";
                using (RecordSet rs = new RecordSet(sql, User.Db))
                {
                    rs.AddNew();

                    rs.SetLong("ID", clsDb.FindLastID("Aufträge") + 1);
                    rs.SetLong("Status", (long)clsAuftrag.mibelixAuftrStatus.mibelixAuftrNeu);
                    rs.SetLong("KontoID", User.AktivKontoId);
                    if (txtWKN.Text.Trim() != "")
                    {
                        rs.SetValue("Memo", txtWKN.Text.Trim());
                        rs.SetLong("Turnus", 2);
                    }
                    else
                    {
                        rs.SetValue("Memo", txtISIN.Text.Trim());
                        rs.SetLong("Turnus", 1);
                    }
                    rs.SetValue("Kennung", "HKWPK");
                    rs.SetValue("Datum", MibelixProcs.TodayHbci());
                    rs.SetValue("Zeit", MibelixProcs.NowHbci());

                    rs.Update();
                }
                if (clsGVs.CheckNeueAuftraege(false, false))
                    clsGVs.HbAuftragNeu(true);
                else
                    clsAnzeige.ZeigeAnzahlAufträge();
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "Wertpapierkurse anfordern", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// After a pending job was deleted it opens the order book, and after a DepotOrder was
        /// deleted the jobs page. Otherwise it refreshes the page given to the third constructor
        /// and goes back.
        /// </summary>
        private void ShowFenster(bool entfernAuftrag, bool entfernOrder)
        {
            if (entfernAuftrag)
            {
                pageDepotOrderBuch depOrder = new pageDepotOrderBuch();
                Global.MainWin.NavigateToPage(depOrder);
            }
            else if (entfernOrder)
            {
                pageAuftraege pOrder = new pageAuftraege(false);
                Global.MainWin.NavigateToPage(pOrder);
            }
            else
            {
                _pg.Aktualisiere();
                clsPages.Zurueck();
            }
        }

        /// <summary>
        /// Collects all remaining input errors and shows them in one box, joined by line breaks,
        /// and returns false if there are any. Example for a sale: max "15" and quantity "20" give
        /// "Es stehen Ihnen nur 15 Aktien zur Verfügung".
        /// </summary>
        private bool Plausi()
        {
            string sWkn = txtWKN.Text.Trim();
            string sISIN = txtISIN.Text.Trim();
            List<string> sMeldungen = new List<string>();

            // Plausi_Abfrage shows its own box and may copy the holding into the text fields, so
            // it runs before the other checks and stops them on failure.
            if (!Plausi_Abfrage())
                return false;

            // Applies only while the date picker is visible, that is online with the "until date"
            // validity.
            if ((Visibility)dtGuelt.Visibility == Visibility.Visible && dtGuelt.DisplayDate < System.DateTime.Now)
            {
                sMeldungen.Add("Die Gültigkeitsdatum liegt in der Vergangenheit");
            }
            // FillMT502Data reads the validity date online and the booking date offline; a cleared
            // one would fail there and the form would be emptied.
            if (((bool)rbOnline.IsChecked ? dtGuelt : dtDatum).SelectedDate == null)
                sMeldungen.Add("Bitte geben Sie ein gültiges Datum ein.");

            // The sale limit is compared with the text of cboMaxMenge for the selected holding.
            if (clsDepot.BetragWertDepot(txtMenge.Text) == 0)
                sMeldungen.Add("Es wurde keine Menge eingegeben");
            else if (Modus == mibelixKaufVerkauf.mibelixDepotVerkauf)
            {
                if (clsDepot.BetragWertDepot(txtMenge.Text) > clsDepot.BetragWertDepot(cboMaxMenge.Text))
                    sMeldungen.Add("Es stehen Ihnen nur " + cboMaxMenge.Text + " Aktien zur Verfügung");
            }

            // Offline purchases in pieces need a price for the holding's value and the
            // counter-booking; nominal entries may omit it.
            if ((bool)rbOffline.IsChecked && txtKaufPreis.Text.Trim() == "" && cboMenge.SelectedIndex == 1)
                sMeldungen.Add("Es wurde kein Kaufpreis eingetragen");

            if (sMeldungen.Count > 0)
            {
                string s = "";
                foreach (string a in sMeldungen)
                {
                    s = s + a + "\r\n";
                }
                MessageBox.Show(s, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks that a WKN or ISIN is present and of the right length. In the sell layout with
        /// both text fields empty, the selected holding is copied into the text fields first; that
        /// copy stays after the check. The test is on length alone: a 6-character WKN or a
        /// 12-character ISIN passes, and either one may be empty.
        /// </summary>
        private bool Plausi_Abfrage()
        {
            string sWkn = txtWKN.Text.Trim();
            string sISIN = txtISIN.Text.Trim();
            List<string> sMeldungen = new List<string>();

            if (sWkn.Length == 0 && sISIN.Length == 0 && gCbo.Visibility == Visibility.Visible)
            {
                txtWKN.Text = cboWKN.SelectedItem.ToString();
                txtISIN.Text = cboISIN.SelectedItem.ToString();
                txtBez.Text = cboBez.SelectedItem.ToString();
                sWkn = txtWKN.Text.Trim();
                sISIN = txtISIN.Text.Trim();
            }

            if (sWkn.Length == 0 && sISIN.Length == 0)
            {
                sMeldungen.Add("Bitte geben Sie die WKN und/oder ISIN des Wertpapiers ein");
            }

            else
            {
                if (sWkn.Length != 6 && sWkn != "")
                    sMeldungen.Add("Die WKN muss 6-stellig numerisch sein.");
                if (sISIN.Length != 12 && sISIN != "")
                    sMeldungen.Add("Der ISIN muss 12-stellig alphanumerisch sein.");
            }

            if (sMeldungen.Count > 0)
            {
                string s = "";
                foreach (string a in sMeldungen)
                {
                    s = s + a + "\r\n";
                }
                MessageBox.Show(s, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// New buys and all edits find the holding through FindWKN and either update it or add a
        /// new row. New sales reduce the holding chosen in cboISIN, whose item ID is the Depot row
        /// ID set in FillDepotCombos. An exception is reported and yields false.
        /// </summary>
        private bool AktualisiereDepotBestand()
        {
            try
            {
                int DepotID = 0;
                if (Modus == mibelixKaufVerkauf.mibelixDepotKauf || depParams.EditModus)
                {
                    DepotID = FindWKN();
                    if (DepotID > 0)
                        return AktualisiereDepot( DepotID);
                    else
                    {
                        SetNewDepotEntry();
                        return true;
                    }
                }
                else
                {
                    cboiItem Item = (cboiItem)cboISIN.SelectedItem;
                    AktualisiereDatenbank(Item.ID);
                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "AktualisiereDepotBestand", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Returns the ID of the first Depot row of the active account that matches the order, or
        /// -1. Edits with no identifiers return 0. Both count as no match for
        /// AktualisiereDepotBestand, which then adds a new row.
        /// </summary>
        private int FindWKN()
        {
            using (RecordSet rs = new RecordSet("SELECT * FROM Depot where [KontoID] = " + User.AktivKontoId.ToString(), User.Db))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    // Edits match on WKN or ISIN against the start identifiers in depParams.
                    if (depParams.EditModus )
                    {
                        if ( depParams.WKN == "" && depParams.ISIN == "")
                            return 0;
                        if (rs.GetValue("WKN") == depParams.WKN ||
                            rs.GetValue("ISIN") == depParams.ISIN)
                            return rs.GetLong("ID");
                    }
                    else
                    {
                        // Without identifiers in depParams, the trimmed text fields are matched,
                        // and only when they are non-empty.
                        if ( depParams.WKN == "" && depParams.ISIN == "" )
                        {
                            if ((rs.GetValue("WKN") == txtWKN.Text.Trim() && !string.IsNullOrEmpty(txtWKN.Text) ) ||
                                rs.GetValue("ISIN") == txtISIN.Text.Trim() && !string.IsNullOrEmpty(txtISIN.Text))
                                return rs.GetLong("ID");
                        }
                        else
                        {
                            // With identifiers in depParams, both the row's WKN and ISIN must
                            // equal them, and depParams must equal the text fields. A row with WKN
                            // A and empty ISIN matches only an order with WKN A and an empty ISIN.
                            if (rs.GetValue("WKN") == depParams.WKN &&
                                rs.GetValue("ISIN") == depParams.ISIN && depParams.WKN == txtWKN.Text &&
                                depParams.ISIN == txtISIN.Text)
                                return rs.GetLong("ID");
                        }
                    }

                    rs.MoveNext();
                }
            }
            return -1;
        }

        /// <summary>
        /// Updates an existing holding. Edits first undo the old order using depParams' start
        /// values and then apply the new one; new buys add to the holding. Both paths end with
        /// AktualisiereDepotKontoSaldo. An exception is reported and yields false.
        /// </summary>
        private bool AktualisiereDepot(int ID)
        {
            double dblNeueGesamt = 0;
            double betrag = 0;
            double kurs = 0;
            double dblAlte = 0;
            double kaufPreisalt = 0;
            double kaufPreis = 0;
            double dblSaldo = 0;

            try
            {
                // The identifiers are rewritten when at least one of them is unchanged.
                if (depParams.EditModus)
                {
                    if (depParams.WKN == txtWKN.Text ||
                        depParams.ISIN == txtISIN.Text || 
                        depParams.Bez == txtBez.Text)
                    {
                        using (RecordSet rs = new RecordSet("Select * from Depot where ID = " + ID.ToString(), User.Db))
                        {
                            if (!rs.EOF)
                            {
                                rs.SetValue("WKN", txtWKN.Text.Trim());
                                rs.SetValue("ISIN", txtISIN.Text.Trim());
                                rs.SetValue("wpName", txtBez.Text.Trim());
                                rs.Update();
                            }
                        }
                    }

                    // A buy edited into a sale goes to WasBuyNowSell, which may refuse. A sale
                    // edited into a buy goes to WasSellNowBuy. Otherwise the row changes only when
                    // quantity or price differ, compared as text against StartMenge and
                    // StartPreis.
                    if (mEditKauf && Modus == mibelixKaufVerkauf.mibelixDepotVerkauf)
                    {
                        if (!WasBuyNowSell(ID))
                            return false;
                    }
                    else if (!mEditKauf && Modus == mibelixKaufVerkauf.mibelixDepotKauf)
                    {
                        WasSellNowBuy(ID);
                    }
                    else if (depParams.StartMenge.ToString() != txtMenge.Text ||
                        depParams.StartPreis.ToString() != txtKaufPreis.Text)
                    {
                        // abgang is the old quantity minus the new one; for example, 10 edited to
                        // 6 gives 4.
                        double abgang = 0;
                        abgang = depParams.StartMenge - clsDepot.BetragWertDepot(txtMenge.Text);

                        using (RecordSet rs = new RecordSet("Select * from Depot where ID = " + ID.ToString(), User.Db))
                        {
                            rs.MoveFirst();
                            if (!rs.EOF)
                            {
                                dblSaldo = depParams.StartSaldo - clsDepot.BetragWertDepot(lblkSaldo.Content.ToString().Replace(rs.GetValue("Waehrung"), ""));
                                // Percent holdings drop Anzahl and Saldo by abgang, and the
                                // kurspreis is the percentage of Saldo to Anzahl. For example,
                                // 1000 and 980 with abgang 100 give 900, 880 and about 97.778.
                                if (rs.GetValue("Waehrung") == "%")
                                {
                                    dblAlte = clsDepot.BetragWertDepot(rs.GetValue("Anzahl"));
                                    rs.SetValue("Anzahl", clsDepot.CBetrag2StrDepot(dblAlte - abgang, clsDepot.mNachkommastellen));
                                    dblSaldo = clsDepot.BetragWertDepot(rs.GetValue("Saldo")) - abgang;
                                    rs.SetValue("Saldo", clsDepot.CBetrag2StrDepot(dblSaldo,3));
                                    rs.SetValue("kurspreis", clsDepot.CBetrag2StrDepot( dblSaldo / (dblAlte - abgang) * 100,3));
                                }
                                else
                                {
                                    // If the order makes up the whole holding, the new average is
                                    // simply the entered price.
                                    if (clsDepot.BetragWertDepot(rs.GetValue("Anzahl")) - depParams.StartMenge == 0)
                                    {
                                        dblAlte = clsDepot.BetragWertDepot(rs.GetValue("Anzahl"));
                                        kaufPreisalt = 0;
                                        kaufPreis = clsDepot.BetragWertDepot(txtKaufPreis.Text);
                                    }
                                    else if (abgang == 0)
                                    {
                                        // Quantity unchanged: this order's share is taken out of
                                        // the average and put back at the new price. Anzahl 30,
                                        // Kaufpreis 20, StartMenge 10 and StartPreis 14 give (600
                                        // - 140) / 20 = 23 for the other lots; a new price of 17
                                        // gives (20 × 23 + 10 × 17) / 30 = 21.
                                        if (rs.GetValue("Kaufpreis") != "")
                                        {
                                            dblAlte = clsDepot.BetragWertDepot(rs.GetValue("Anzahl"));
                                            kaufPreisalt = (dblAlte * clsDepot.BetragWertDepot(rs.GetValue("Kaufpreis")) - depParams.StartMenge * depParams.StartPreis) / (dblAlte - depParams.StartMenge);
                                            kaufPreis = ((dblAlte - depParams.StartMenge) * kaufPreisalt + depParams.StartMenge * clsDepot.BetragWertDepot(txtKaufPreis.Text)) / dblAlte;
                                        }
                                    }
                                    else
                                    {
                                        // Quantity changed: the new share is StartMenge - abgang
                                        // at the entered price over the reduced total. The example
                                        // above with a new quantity of 6 gives (460 + 6 × 17) / 26
                                        // ≈ 21.615.
                                        if (rs.GetValue("Kaufpreis") != "")
                                        {
                                            dblAlte = clsDepot.BetragWertDepot(rs.GetValue("Anzahl"));
                                            kaufPreisalt = (dblAlte * clsDepot.BetragWertDepot(rs.GetValue("Kaufpreis")) - depParams.StartMenge * depParams.StartPreis) / (dblAlte - depParams.StartMenge);
                                            kaufPreis = ((dblAlte - depParams.StartMenge) * kaufPreisalt + (depParams.StartMenge - abgang) * clsDepot.BetragWertDepot(txtKaufPreis.Text)) / (dblAlte - abgang);
                                        }
                                    }
                                    rs.SetValue("Anzahl", clsDepot.CBetrag2StrDepot(dblAlte - abgang, clsDepot.mNachkommastellen));
                                    // kaufPreisalt is reused for the entered price, so the Saldo
                                    // below values the whole remaining count at that price.
                                    kaufPreisalt = clsDepot.BetragWertDepot(txtKaufPreis.Text);
                                    if (rs.GetValue("Kaufpreis") != "")
                                        rs.SetValue("Kaufpreis", clsDepot.CBetrag2StrDepot(kaufPreis,3));
                                    // dblAlte still holds the pre-edit count, so the saldo uses
                                    // it reduced by abgang, matching the new Anzahl.
                                    rs.SetValue("Saldo", clsDepot.CBetrag2StrDepot((dblAlte - abgang) * kaufPreisalt,3));
                                }
                                rs.Update();
                            }
                        }
                    }
                }
                else
                {
                    // New buy into an existing holding. kurs is the order value: the entered
                    // amount for nominal, otherwise quantity × price.
                    using (RecordSet rs = new RecordSet("Select * from Depot where ID = " + ID.ToString(), User.Db))
                    {

                        rs.MoveFirst();
                        if (!rs.EOF)
                        {
                            dblNeueGesamt = clsDepot.BetragWertDepot(txtMenge.Text);
                            betrag = clsDepot.BetragWertDepot(rs.GetValue("Anzahl"));
                            dblAlte = clsDepot.BetragWertDepot(rs.GetValue("kurspreis"));
                            kaufPreisalt = clsDepot.BetragWertDepot(rs.GetValue("Saldo"));

                            if (cboMenge.SelectedIndex == 2)
                                kurs = dblNeueGesamt;
                            else
                            {
                                kaufPreis = clsDepot.BetragWertDepot(txtKaufPreis.Text);
                                kurs = dblNeueGesamt * kaufPreis;
                            }
                            rs.SetValue("Anzahl", clsDepot.CBetrag2StrDepot(betrag + dblNeueGesamt, clsDepot.mNachkommastellen));

                            // Percent holdings add the value to Saldo, recompute the percentage
                            // over the new count and keep no purchase price. For example, Anzahl
                            // 1000 and Saldo 980 plus a nominal 500 give 1500, 1480 and about
                            // 98.667.
                            if (rs.GetValue("Waehrung") == "%")
                            {
                                rs.SetValue("Saldo", clsDepot.CBetrag2StrDepot(kurs + kaufPreisalt, 3));
                                rs.SetValue("kurspreis", clsDepot.CBetrag2StrDepot((kurs + kaufPreisalt) / (betrag + dblNeueGesamt) * 100,3));
                                rs.SetValue("Kaufpreis", "");
                            }
                            else
                            {
                                // Other holdings take the new price as kurspreis. An existing
                                // average is weighted with the new lot: 20 at 10 plus 10 at 16
                                // gives (200 + 160) / 30 = 12.
                                rs.SetValue("kurspreis", clsDepot.CBetrag2StrDepot(kaufPreis,3));
                                rs.SetValue("Saldo", clsDepot.CBetrag2StrDepot(kaufPreis * clsDepot.BetragWertDepot(rs.GetValue("Anzahl")),3));
                                kaufPreisalt = clsDepot.BetragWertDepot(rs.GetValue("Kaufpreis"));
                                if (kaufPreisalt != 0)
                                    rs.SetValue("Kaufpreis", clsDepot.CBetrag2StrDepot(( kaufPreisalt* betrag + kaufPreis * dblNeueGesamt) / (betrag + dblNeueGesamt),3));
                            }
                            rs.Update();
                        }
                    }
                }

                clsDepot.AktualisiereDepotKontoSaldo(0);

            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "AktualisiereDepot", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Handles a stored buy that is now edited into a sale of the same holding. For percent
        /// rows, Anzahl and Saldo drop by abgang. For other rows the count drops by twice
        /// StartMenge, one for the buy being undone and one for the sale, independent of the
        /// quantity now entered. The method refuses with _Error when that would leave a holding of
        /// zero or less, or when the holding equals StartMenge.
        /// </summary>
        private bool WasBuyNowSell(int ID)
        {
            double Betrag = 0;
            double neuSaldo = 0;
            double neuGBetrag = 0;
            double aktSaldo = 0;
            double abgang = 0;

            try
            {
                // Same difference as in AktualisiereDepot: stored quantity minus the new entry.
                abgang = depParams.StartMenge - clsDepot.BetragWertDepot(txtMenge.Text);

                using (RecordSet rs = new RecordSet("Select * from Depot where ID = " + ID.ToString(), User.Db))
                {
                    rs.MoveFirst();
                    if (!rs.EOF)
                    {
                        aktSaldo = depParams.StartSaldo - clsDepot.BetragWertDepot(lblkSaldo.Content.ToString().Replace(rs.GetValue("Waehrung"), ""));
                        if (rs.GetValue("Waehrung") == "%")
                        {
                            Betrag = clsDepot.BetragWertDepot(rs.GetValue("Anzahl")) - abgang;
                            rs.SetValue("Anzahl", clsDepot.CBetrag2StrDepot(Betrag, 3));
                            aktSaldo = clsDepot.BetragWertDepot(rs.GetValue("Saldo")) - abgang;
                            rs.SetValue("Saldo", clsDepot.CBetrag2StrDepot(aktSaldo,3));
                            rs.SetValue("kurspreis", clsDepot.CBetrag2StrDepot(aktSaldo / Betrag * 100,3));
                        }
                        else
                        {
                            if (rs.GetValue("Kaufpreis") != "")
                            {
                                Betrag = clsDepot.BetragWertDepot(rs.GetValue("Anzahl"));
                                if (Betrag - depParams.StartMenge == 0)
                                {
                                    _Error = "Diese Vorgang kann nicht ausgeführt werden";
                                    return false;
                                }
                                // Example: Anzahl 15 with StartMenge 10 gives 15 - 20 < 0 and is
                                // refused; Anzahl 30 passes.
                                if ((Betrag - depParams.StartMenge * 2) < 0)
                                {
                                    _Error = "Diese Vorgang kann nicht ausgeführt werden";
                                    return false;
                                }
                                // Average price of the other lots, the same formula as
                                // kaufPreisalt in AktualisiereDepot.
                                neuGBetrag = (Betrag * clsDepot.BetragWertDepot(rs.GetValue("Kaufpreis")) - depParams.StartMenge * depParams.StartPreis) / (Betrag - depParams.StartMenge);
                                if (abgang == 0)
                                    neuSaldo = ((Betrag - depParams.StartMenge) * neuGBetrag + depParams.StartMenge * clsDepot.BetragWertDepot(txtKaufPreis.Text)) / Betrag;
                                else
                                    neuSaldo = ((Betrag - depParams.StartMenge) * neuGBetrag + (depParams.StartMenge - abgang) * clsDepot.BetragWertDepot(txtKaufPreis.Text)) / (Betrag - abgang);
                            }
                            // With Anzahl 30, Kaufpreis 20, StartMenge 10 and StartPreis 14, the
                            // row ends at Anzahl 10, Saldo 10 × the entered price and Kaufpreis
                            // 23, the average of the other lots.
                            Betrag = clsDepot.BetragWertDepot(rs.GetValue("Anzahl")) - depParams.StartMenge * 2;
                            rs.SetValue("Anzahl", clsDepot.CBetrag2StrDepot(Betrag, 3));
                            rs.SetValue("Saldo", clsDepot.CBetrag2StrDepot(Betrag * clsDepot.BetragWertDepot(txtKaufPreis.Text),3));
                            if (rs.GetValue("Kaufpreis") != "")
                                rs.SetValue("Kaufpreis", clsDepot.CBetrag2StrDepot(neuGBetrag,3));
                        }
                        rs.Update();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "WasBuyNowSell", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Handles a stored sale that is now edited into a buy of the same holding: the sold
        /// StartMenge comes back and the new quantity is added. For non-percent rows without a
        /// purchase price the row is left unchanged. The result is true unless an exception occurs.
        /// </summary>
        private bool WasSellNowBuy(int ID)
        {
            double Alte = 0;
            double dblNeueGesamt = 0;
            double dblKaufPreisNeu = 0;
            double altKaufPreis = 0;
            double neuSaldo = 0;

            try
            {
                // For example, a sale of 5 edited into a buy of 10 raises the holding by 15.
                dblNeueGesamt = depParams.StartMenge + clsDepot.BetragWertDepot(txtMenge.Text);

                using (RecordSet rs = new RecordSet("Select * from Depot where ID = " + ID.ToString(), User.Db))
                {
                    rs.MoveFirst();
                    if (!rs.EOF)
                    {
                        // Percent rows add the sum to Anzahl and Saldo and recompute the
                        // percentage.
                        if (rs.GetValue("Waehrung") == "%")
                        {
                            Alte = clsDepot.BetragWertDepot(rs.GetValue("Anzahl")) + dblNeueGesamt;
                            rs.SetValue("Anzahl", clsDepot.CBetrag2StrDepot(Alte, 3));
                            neuSaldo = clsDepot.BetragWertDepot(rs.GetValue("Saldo")) + dblNeueGesamt;
                            rs.SetValue("Saldo", clsDepot.CBetrag2StrDepot(neuSaldo,3));
                            rs.SetValue("kurspreis", clsDepot.CBetrag2StrDepot(neuSaldo / Alte * 100,3));
                        }
                        else
                        {
                            altKaufPreis = clsDepot.BetragWertDepot(rs.GetValue("Kaufpreis"));
                            if (altKaufPreis != 0)
                            {
                                Alte = clsDepot.BetragWertDepot(rs.GetValue("Anzahl"));
                                // With Anzahl 20, StartMenge 5, Kaufpreis 10, kurspreis 12 and a
                                // new buy of 10 at 16: Anzahl becomes 35, Kaufpreis (25 × 10 +
                                // 160) / 35 ≈ 11.714 and Saldo 25 × 12 + 160 = 460.
                                dblKaufPreisNeu = ((Alte + depParams.StartMenge) * altKaufPreis + clsDepot.BetragWertDepot(txtMenge.Text) * clsDepot.BetragWertDepot(txtKaufPreis.Text)) / (Alte + depParams.StartMenge + clsDepot.BetragWertDepot(txtMenge.Text));
                                neuSaldo = (Alte + depParams.StartMenge) * clsDepot.BetragWertDepot(rs.GetValue("kurspreis")) + clsDepot.BetragWertDepot(txtMenge.Text) * clsDepot.BetragWertDepot(txtKaufPreis.Text);
                                rs.SetValue("Anzahl", clsDepot.CBetrag2StrDepot(Alte + dblNeueGesamt, 3));
                                rs.SetValue("Saldo", clsDepot.CBetrag2StrDepot(neuSaldo, 3));
                                rs.SetValue("Kaufpreis", clsDepot.CBetrag2StrDepot(dblKaufPreisNeu,3));
                                rs.Update();
                            }
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "WasSellNowBuy", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds a new Depot row for a purchase not yet held, with Typ 0, Nr 1 and today's or the
        /// booking date. Its values depend on the quantity type and price, as below. Errors are
        /// reported but not returned, so AktualisiereDepotBestand still reports success.
        /// </summary>
        private void SetNewDepotEntry()
        {
            double neuSaldo = 0;
            double neuGBetrag = 0;
            try
            {
                using (RecordSet rs = new RecordSet("Select * from Depot where ID = 0", User.Db))
                {
                    rs.AddNew();
                    rs.SetLong("ID", clsDb.FindLastID("Depot") + 1);
                    rs.SetLong("Typ", 0);
                    rs.SetLong("Nr", 1);
                    rs.SetLong("KontoID", User.AktivKontoId);

                    // Nominal with a price becomes a count of amount / price in the account
                    // currency. Nominal without a price becomes a percent holding: Anzahl and
                    // Saldo equal the amount, and kurspreis is 100.
                    if (cboMenge.SelectedIndex == 2)
                    {
                        if (txtKaufPreis.Text != "")
                        {
                            // Whole pieces value the Saldo as price × count; fractions (cboGanz 1)
                            // keep the entered amount as Saldo.
                            if (cboGanz.SelectedIndex == 0)
                            {
                                neuGBetrag = clsDepot.BetragWertDepot(txtMenge.Text) / clsDepot.BetragWertDepot(txtKaufPreis.Text);
                                rs.SetValue("Anzahl", clsDepot.CBetrag2StrDepot(neuGBetrag, 3));
                                neuSaldo = clsDepot.BetragWertDepot(txtKaufPreis.Text) * neuGBetrag;
                                rs.SetValue("Saldo", clsDepot.CBetrag2StrDepot(neuSaldo,3));
                            }
                            else
                            {
                                neuGBetrag = clsDepot.BetragWertDepot(txtMenge.Text) / clsDepot.BetragWertDepot(txtKaufPreis.Text);
                                rs.SetValue("Anzahl", clsDepot.CBetrag2StrDepot(neuGBetrag, 3));
                                rs.SetValue("Saldo", txtMenge.Text);
                                neuSaldo = clsDepot.BetragWertDepot(txtMenge.Text);
                            }
                            rs.SetValue("Waehrung", User.Konten.ItemByID(User.AktivKontoId ).KontoWährung);
                            rs.SetValue("kurspreis", txtKaufPreis.Text);
                            rs.SetValue("Kaufpreis", txtKaufPreis.Text);
                        }
                        else
                        {
                            // For example, a nominal 5000 without a price gives Anzahl "5000",
                            // Saldo "5000", Waehrung "%" and kurspreis "100,00".
                            rs.SetValue("Anzahl", txtMenge.Text);
                            rs.SetValue("Saldo", txtMenge.Text);
                            neuSaldo = clsDepot.BetragWertDepot(txtMenge.Text);
                            rs.SetValue("Waehrung", "%");
                            rs.SetValue("kurspreis", "100,00");
                            rs.SetValue("Kaufpreis", "");
                        }
                    }
                    else
                    {
                        // Pieces or no type: Anzahl is the quantity and Saldo is quantity × price.
                        rs.SetValue("Anzahl", clsDepot.BetragWertDepot(txtMenge.Text).ToString());
                        neuSaldo = clsDepot.BetragWertDepot(txtMenge.Text) * clsDepot.BetragWertDepot(txtKaufPreis.Text);
                        rs.SetValue("Saldo", clsDepot.CBetrag2StrDepot(neuSaldo, 3));
                        rs.SetValue("Waehrung", User.Konten.ItemByID(User.AktivKontoId).KontoWährung);
                        rs.SetValue("kurspreis", txtKaufPreis.Text);
                        rs.SetValue("Kaufpreis", txtKaufPreis.Text);
                    }
                    rs.SetValue("wkn", txtWKN.Text);
                    rs.SetValue("isin", txtISIN.Text);
                    rs.SetValue("wpName", txtBez.Text);
                    // KursWaehrung copies the currency just set; FillDepotCombos and
                    // AktualisiereDatenbank test this column for "%".
                    rs.SetValue("KursWaehrung", rs.GetValue("Waehrung"));
                    rs.SetValue("KursZeit", MibelixProcs.NowHbci());
                    rs.SetValue("KursBoerse", clsDepot.GetBoerse(cboBoerse.Text));
                    rs.SetValue("WPArt", "");

                    // Offline orders date the purchase by the chosen booking date, online orders
                    // by today.
                    if ((bool)rbOffline.IsChecked)
                    {
                        rs.SetValue("Kaufdatum", MibelixProcs.ConvDate2Hbci((DateTime)dtDatum.SelectedDate));
                        rs.SetValue("KursDatum", MibelixProcs.ConvDate2Hbci((DateTime)dtDatum.SelectedDate));
                    }
                    else
                    {
                        rs.SetValue("Kaufdatum", MibelixProcs.TodayHbci());
                        rs.SetValue("KursDatum", MibelixProcs.TodayHbci());
                    }

                    rs.SetLong("Code", 0);
                    rs.SetValue("Qualifier", "");
                    // Both exchange currencies are the account currency at a rate of 1.
                    rs.SetValue("xchgWaehrung1", User.Konten.ItemByID(User.AktivKontoId).KontoWährung);
                    rs.SetValue("xchgWaehrung2", User.Konten.ItemByID(User.AktivKontoId).KontoWährung);
                    rs.SetValue("xchgKurs", "1");

                    rs.Update();

                }
                clsDepot.AktualisiereDepotKontoSaldo(0);
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "SetNewDepotEntry", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Reduces the holding for a new sale. Percent holdings take the shown maximum minus the
        /// sold amount as the new Saldo; others subtract the sold count from Anzahl and value the
        /// rest at the entered price. The row is removed when nothing is left, as the existing
        /// comment below states, and the depot account saldo is recalculated.
        /// </summary>
        private void AktualisiereDatenbank(int ID)
        {
            try
            {
                double dblAnzahlAlt = 0;
                double dblSaldoAlt = 0;
                double dblSaldoNeu = 0;
                double dblKaufPreis = 0;
                double dblAnzahlNeu = 0;
                double dblKurs = 0;

                using (RecordSet rs = new RecordSet("select * from Depot where ID = " + ID.ToString(), User.Db))
                {
                    rs.MoveFirst();
                    if (rs.EOF)
                        return;
                    // For example, maximum 5000 minus a sale of 2000 leaves a Saldo of 3000.
                    if (rs.GetValue("KursWaehrung") == "%")
                    {
                        dblKaufPreis = clsDepot.BetragWertDepot(cboMaxMenge.Text) - clsDepot.BetragWertDepot(txtMenge.Text);
                        dblSaldoAlt = clsDepot.BetragWertDepot(rs.GetValue("Saldo"));
                        dblSaldoNeu = dblKaufPreis;
                        dblKurs = clsDepot.BetragWertDepot(rs.GetValue("kurspreis"));
                        dblKaufPreis = dblSaldoNeu * 100 / dblKurs;
                    }
                    else
                    {
                        dblAnzahlNeu = clsDepot.BetragWertDepot(txtMenge.Text);
                        dblSaldoNeu = dblAnzahlNeu * clsDepot.BetragWertDepot(txtKaufPreis.Text);
                        dblSaldoAlt = clsDepot.BetragWertDepot(rs.GetValue("Saldo"));
                        dblAnzahlAlt = clsDepot.BetragWertDepot(rs.GetValue("Anzahl"));
                    }
                    // A remaining saldo (percent holdings) or remaining count (others) of zero or
                    // less, as after selling everything, deletes the whole Depot row.
                    if (rs.GetValue("KursWaehrung") == "%" ? dblSaldoNeu > 0 : dblAnzahlAlt - dblAnzahlNeu > 0)
                    {
                        // Percent holdings: Anzahl drops by the sold amount, Saldo is the
                        // remainder, and kurspreis is their percentage; 3000 of 3000 gives 100.
                        if (rs.GetValue("KursWaehrung") == "%")
                        {
                            rs.SetValue("Anzahl", (clsDepot.BetragWertDepot(rs.GetValue("Anzahl")) - clsDepot.BetragWertDepot(txtMenge.Text)).ToString());
                            rs.SetValue("Saldo", dblSaldoNeu.ToString());
                            rs.SetValue("kurspreis", (dblSaldoNeu / clsDepot.BetragWertDepot(rs.GetValue("Anzahl")) * 100).ToString());
                        }
                        else
                        {
                            // Floating subtraction can leave a tiny remainder that ToString prints
                            // in exponent form, such as 1E-05; such values are reformatted with
                            // mNachkommastellen places.
                            double anzahl = dblAnzahlAlt - dblAnzahlNeu;
                            string sAnz = anzahl.ToString();
                            if (sAnz.IndexOf("E-") > 0)
                                sAnz = MibelixProcs.FormatBetragOut(anzahl, clsDepot.mNachkommastellen);

                            rs.SetValue("Anzahl", sAnz);
                            dblSaldoNeu = clsDepot.BetragWertDepot(txtKaufPreis.Text) * (dblAnzahlAlt - dblAnzahlNeu);
                            rs.SetValue("Saldo", dblSaldoNeu.ToString());
                            rs.SetValue("kurspreis", txtKaufPreis.Text);
                        }
                        rs.Update();
                    }
                    else
                        rs.Delete(true);

                    clsDepot.AktualisiereDepotKontoSaldo(0);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "AktualisiereDatenbank", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Stores the chosen settlement account as the Gegenkonto of the account in cboKonto, where
        /// FillAndSelectVerKonto reads it back. The placeholder stores -1, which matches no item,
        /// so the placeholder is selected again next time.
        /// </summary>
        private void SaveVerrechnungsKonto()
        {
            KontoDaten kDat = cboKonto.SelectedItem as KontoDaten;
            cboiItem cItem = cboVerKonto.SelectedItem as cboiItem;
            int iID = kDat.KontoID;
            int verID = cItem.ID;

            User.Db.Execute("UPDATE Konten SET Gegenkonto = " + verID.ToString() + " WHERE ID = " + iID.ToString());
        }

        /// <summary>
        /// Writes the counter-booking of the order into Umsätze for the settlement account, or
        /// updates the one already linked to the edited DepotOrder. It then recalculates balances
        /// from the booking date and refreshes the account data. No settlement account, or the
        /// placeholder, means no booking.
        /// </summary>
        private void SaveGegenbuchung()
        {
            int iID = 0;
            string sWert = "";
            string betrag = "";
            string strDatum = "";
            string sql = "SELECT* FROM Umsätze WHERE ID = 0";
            try
            {
                cboiItem cItem = cboVerKonto.SelectedItem as cboiItem;
                if (cItem == null)
                    return;

                iID = cItem.ID;
                if (iID < 1)
                    return;

                // The booking date comes from dtDatum, also for online orders.
                strDatum = MibelixProcs.ConvDate2Hbci((DateTime)dtDatum.SelectedDate);

                // Only an edited DepotOrder can have a linked booking, found through AuftID =
                // OrderID. If none exists, EditModus is cleared so a new row is added; OK then
                // also takes the new-order branch.
                if (depParams.EditModus && depParams.OrderID != 0)
                {
                    using (RecordSet rs = new RecordSet("SELECT* FROM Umsätze WHERE KontoID = " + iID.ToString() + " and AuftID = " + depParams.OrderID.ToString(), User.Db))
                    {
                        rs.MoveFirst();
                        if (!rs.EOF)
                            sql = "SELECT* FROM Umsätze WHERE KontoID = " + iID.ToString() + " and AuftID = " + depParams.OrderID.ToString();
                        else
                            depParams.EditModus = false;

                    }
                }

                using (RecordSet rs = new RecordSet(sql, User.Db))
                {
                    // Edit reopens the found booking; otherwise a new row gets the next free id.
                    if (depParams.EditModus)
                    {
                        rs.MoveFirst();
                    }
                    else
                    {
                        rs.AddNew();
                        rs.SetLong("ID", clsDb.FindLastID("Umsätze") + 1);
                    }
                    rs.SetLong("KontoID", iID);
                    // The amount is quantity × price: negative for a buy and positive for a sale.
                    // For example, a buy of 10 at 25,50 gives "-" followed by 255 formatted by
                    // Betrag2String.
                    if (Modus == mibelixKaufVerkauf.mibelixDepotKauf)
                    {
                        sWert = "Wertpapierekauf";
                        betrag = "-" + MibelixProcs.Betrag2String(clsDepot.BetragWertDepot(txtMenge.Text) * clsDepot.BetragWertDepot(txtKaufPreis.Text));
                    }
                    else
                    {
                        sWert = "Wertpapiereverkauf";
                        betrag = MibelixProcs.Betrag2String(clsDepot.BetragWertDepot(txtMenge.Text) * clsDepot.BetragWertDepot(txtKaufPreis.Text));
                    }
                    if (txtWKN.Text != "")
                        sWert = sWert + ", WKN: " + txtWKN.Text;
                    if (txtISIN.Text != "")
                        sWert = sWert + ", ISIN: " + txtISIN.Text;
                    if (txtBez.Text != "")
                        sWert = sWert + ", Name: " + txtBez.Text;

                    // The purpose text lists the direction followed by the WKN, ISIN and name that
                    // are present.
                    rs.SetValue("Vwz", "Gegenbuchung: " + sWert);
                    rs.SetValue("Buchungsdatum", strDatum);
                    rs.SetValue("WertstellungsDatum", strDatum);
                    rs.SetValue("AuswDatum", strDatum);
                    rs.SetValue("Betrag", betrag);
                    rs.SetValue("BuchungsID", clsDb.GetNextBuchungsID(iID, strDatum));
                    rs.SetValue("Name", "");
                    rs.SetValue("Buchungstext", "");
                    rs.SetValue("Währung", User.Konten.ItemByID(iID).KontoWährung);
                    rs.SetValue("BLZ_Konto", "");
                    rs.SetValue("KontoNummer", "");
                    // Links the booking to the DepotOrder row, so a later edit finds it; online
                    // orders store 0.
                    rs.SetLong("AuftID", depParams.OrderID);

                    rs.Update();
                }
                // Balances from the booking date onward are recalculated so later entries reflect
                // the new amount.
                MibelixProcs.UmsBerechneSaldoAb(iID,User.Db, strDatum);
                if (depParams.EditModus)
                    MessageBox.Show("Die Gegenbuchung wurde geändert.", "Depot", MessageBoxButton.OK, MessageBoxImage.Information);
                else
                    MessageBox.Show("Die Gegenbuchung wurde angelegt.", "Depot", MessageBoxButton.OK, MessageBoxImage.Information);
                User.FillKonten();
                clsPages.RefreshUebersAlle = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "WasBuyNowSell", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Keeps one Daten row per account (BankID holds the account id, Typ the module-parameter
        /// type). The row is updated when OrderDatenExist finds it and added with the next id
        /// otherwise. Eight fields are stored, tab-separated, in the order LoadInitialSettings
        /// reads them back.
        /// </summary>
        private void SaveInitialSettings()
        {
            string sWert = "";
            string[] Parameter = new string[8];
            int ID = OrderDatenExist();
            if (ID > 0)
                sWert = "select * from Daten where ID = " + ID.ToString();
            else
                sWert = "select * from Daten where ID = 0";
            using (RecordSet rs = new RecordSet(sWert, User.Db))
            {

                if (ID < 1)
                {
                    rs.AddNew();
                    rs.SetLong("ID", clsDb.FindLastID("Daten") + 1);
                }
                // Fields: venue index, quantity-type index, validity index, date,
                // special-condition index, trading-type index, phone, online "0" or offline "1".
                // For example: 0, 1, 0, empty, 0, 0, empty, 1.
                Parameter[0] = cboBoerse.SelectedIndex.ToString();
                Parameter[1] = cboMenge.SelectedIndex.ToString();
                Parameter[2] = cboGueltigkeit.SelectedIndex.ToString();
                // The date is stored only for validity index 4; otherwise the entry stays null,
                // which string.Join writes as an empty field.
                if (cboGueltigkeit.SelectedIndex == 4)
                    Parameter[3] = dtGuelt.DisplayDate.ToString("dd.MM.yyyy");

                Parameter[4] = cboSonder.SelectedIndex.ToString();
                Parameter[5] = cboHandelsZusatz.SelectedIndex.ToString();
                Parameter[6] = txtTelefon.Text;
                if ((bool)rbOnline.IsChecked)
                    Parameter[7] = "0";
                else
                    Parameter[7] = "1";

                rs.SetValue("titel", "");
                rs.SetLong("Typ", (long)clsDaten.MibelixDatenTyp.mibelixTypModulParams);
                rs.SetValue("Daten", string.Join("\t", Parameter));
                rs.SetLong("BankID", User.AktivKontoId);

                rs.Update();
            }
        }

        /// <summary>
        /// Restores the eight stored fields for the active account into the combos, phone and radio
        /// buttons, then empties the price and the total label. A parse error in any field ends the
        /// restore silently through the empty catch, keeping the fields already applied.
        /// </summary>
        private void LoadInitialSettings()
        {
            string[] Parameter = new string[8];

            try
            {
                using (RecordSet rs = new RecordSet( "select * from Daten where BankID = " + User.AktivKontoId.ToString() + " and Typ = "
                    + ((long)clsDaten.MibelixDatenTyp.mibelixTypModulParams).ToString(), User.Db))
                {
                    rs.MoveFirst();
                    if (!rs.EOF)
                    {
                        // The fields are read by position, so a change to the order in
                        // SaveInitialSettings must be made here too.
                        Parameter = rs.GetValue("daten").Split('\t');
                        cboBoerse.SelectedIndex = Convert.ToInt16(Parameter[0]);
                        cboMenge.SelectedIndex = Convert.ToInt16(Parameter[1]);
                        cboGueltigkeit.SelectedIndex = Convert.ToInt16(Parameter[2]);
                        if (cboGueltigkeit.SelectedIndex == 4)
                            dtGuelt.DisplayDate = DateTime.Parse(Parameter[3]);
                        cboSonder.SelectedIndex = Convert.ToInt16(Parameter[4]);
                        cboHandelsZusatz.SelectedIndex = Convert.ToInt16(Parameter[5]);
                        txtTelefon.Text = Parameter[6];
                        // Only IsChecked is set, so _OrderOnline and the layout change only
                        // through a later click handler or ShowControls.
                        if (Parameter[7] == "0")
                            rbOnline.IsChecked = true;
                        else
                            rbOffline.IsChecked = true;

                        txtKaufPreis.Text = "";
                        lblkSaldo.Content = "";
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the id of the account's settings row, or 0 when there is none.
        /// </summary>
        private int OrderDatenExist()
        {
            using (RecordSet rs = new RecordSet("Select * from Daten where BankID = " + User.AktivKontoId.ToString() + " and Typ = "
                + ((long)clsDaten.MibelixDatenTyp.mibelixTypModulParams).ToString(), User.Db))
            {
                rs.MoveFirst();
                if (!rs.EOF)
                    return rs.GetLong("ID");
            }
            return 0;
        }

        /// <summary>
        /// Builds the menu of the "zusatz" popup button; the keys must match the cases in
        /// PopupClick.
        /// </summary>
        private void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            MibelixContextMenu cMenu = new MibelixContextMenu(clickEvent);

            cMenu.AddMenu("Wertpapierstammdaten anfordern", "Abruf_Stamm");

            cMenu.AddMenu("Wertpapierinformationen abrufen", "Abruf");
            cMenu.AddMenu("Wertpapierkurse anfordern", "KursAbruf");
            tbUnten.SetContextMenu(cMenu.GetContextMenu);
        }

        private void PopupClick(string key)
        {
            switch (key)
            {
                case "Abruf_Stamm":
                    Abfrage_Stamm();
                    break;
                case "Abruf":
                    Abfrage();
                    break;
                case "KursAbruf":
                    Abfrage_Kurs();
                    break;
            }
        }
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    OK();
                    break;
                case "leeren":
                    FeldeLeeren();
                    break;
                case "cancel":
                    clsPages.Zurueck();
                    break;
                // The popup button opens its menu through tbUnten_Popup, so its click does nothing
                // here.
                case "zusatz":
                    break;
            }
        }
        private void rbKauf_Click(object sender, RoutedEventArgs e)
        {
            Modus = mibelixKaufVerkauf.mibelixDepotKauf;
            rbKauf.FontWeight = FontWeights.Bold;
            rbVerkauf.FontWeight = FontWeights.Normal;
            ShowControls();
        }

        /// <summary>
        /// Switching to sell with unsaved edits asks first. Cancel checks buy again without running
        /// rbKauf_Click, so Modus and the layout stay unchanged.
        /// </summary>
        private void rbVerkauf_Click(object sender, RoutedEventArgs e)
        {
            if (mIsDirty && mLoaded)
            {
                if (MessageBox.Show("Sie haben Daten geändert.Diese Änderungen gehen verloren, wenn Sie jetzt zu 'Verkauf' wechseln. Fortsetzen? ",
                    "Ändern", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.Cancel)
                {
                    rbKauf.IsChecked = true;
                    return;
                }
            }
            mIsDirty = false;
            Modus = mibelixKaufVerkauf.mibelixDepotVerkauf;
            rbKauf.FontWeight = FontWeights.Normal;
            rbVerkauf.FontWeight = FontWeights.Bold;
            ShowControls();
        }
        /// <summary>
        /// _OrderOnline must be set before ShowControls reads it.
        /// </summary>
        private void rbOnline_Click(object sender, RoutedEventArgs e)
        {
            rbOnline.FontWeight = FontWeights.Bold;
            rbOffline.FontWeight = FontWeights.Normal;
            _OrderOnline = true;
            ShowControls();
        }

        private void rbOffline_Click(object sender, RoutedEventArgs e)
        {
            rbOnline.FontWeight = FontWeights.Normal;
            rbOffline.FontWeight = FontWeights.Bold;
            _OrderOnline = false;
            ShowControls();
        }

        /// <summary>
        /// Reacts to a new account. It decides whether online orders are possible, sets the radio
        /// buttons, and refills the venue, holdings and settlement lists. A missing item or an id
        /// below 1 is ignored. The fill methods read User.AktivKontoId, not kDat.
        /// </summary>
        private void cboKonto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            KontoDaten kDat = cboKonto.SelectedItem as KontoDaten;
            if (kDat != null)
            {
                if (kDat.KontoID < 1)
                    return;


                // True only for the PaperbankOffline type. When HKWPO is then not allowed, the
                // online/offline buttons are hidden and lblOnline is shown instead.
                _KontoOnline = (kDat.KontoTyp == mibelixKontoTyp.mibelixKontoPaperbankoffline);
                if (_KontoOnline && !clsGVs.HbGVErlaubt("HKWPO", false, 0))
                {
                    rbOnline.Visibility = Visibility.Collapsed;
                    rbOffline.Visibility = Visibility.Collapsed;
                    lblOnline.Visibility = Visibility.Visible;
                }
                else
                {
                    rbOnline.Visibility = Visibility.Visible;
                    rbOffline.Visibility = Visibility.Visible;
                    lblOnline.Visibility = Visibility.Collapsed;
                }

                // An account type that contains the Offline flag bits, or a bank without HKWPO,
                // forces offline; the click handler is called because setting IsChecked does not
                // raise Click.
                if (((int) kDat.KontoTyp & (int)mibelixKontoTyp.mibelixKontoOffline ) == (int)mibelixKontoTyp.mibelixKontoOffline || !clsGVs.HbGVErlaubt("HKWPO", false, 0))
                {
                    rbOnline.IsEnabled = false;
                    rbOffline.IsChecked = true;
                    rbOffline_Click(null, null);
                }
                else
                {
                    cboVerKonto.IsEnabled = true;
                    rbOnline.IsEnabled = true;
                    rbOnline.IsChecked = true;
                    rbOnline_Click(null, null);

                }

                // Runs again after the click handler, then refills the lists that depend on the
                // account; mIsDirty is cleared because those refills change the text fields.
                ShowControls();
                FillBoerseCombo();
                FillDepotCombos();
                FillAndSelectVerKonto();
                mIsDirty = false;
                tbUnten.Button("zusatz").IsEnabled = _KontoOnline;
                lblkPreis.Content = "Kurspreis (" + User.Konten.ItemByID(kDat.KontoID).KontoWährung + ")";
            }
        }

        private void rbBest_Click(object sender, RoutedEventArgs e)
        {
            txtLimit.Visibility = Visibility.Collapsed;
            lblLimit.Visibility = Visibility.Collapsed;
            cboOrderzusatz.Visibility = Visibility.Collapsed;
        }

        private void rbLimit_Click(object sender, RoutedEventArgs e)
        {
            txtLimit.Visibility = Visibility.Visible;
            lblLimit.Visibility = Visibility.Visible;
            cboOrderzusatz.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Keeps the parallel holdings combos on the same index. Setting the others' indexes raises
        /// their own handlers, which find their indexes already equal, so the chain stops after one
        /// round. Offline and with unsaved edits, the quantity is preset to the holding's maximum.
        /// </summary>
        private void cboWKN_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mSelectedChanged)
                return;
            cboISIN.SelectedIndex = cboWKN.SelectedIndex;
            cboBez.SelectedIndex = cboWKN.SelectedIndex;
            cboMaxMenge.SelectedIndex = cboBez.SelectedIndex;

            // While a DepotOrder is being loaded, the stored quantity must not be replaced by the
            // holding's maximum.
            if (!mLoaded && depParams.OrderID > 0)
            {
            }
            else
            {
                if ((bool)rbOffline.IsChecked)
                    if (mIsDirty)
                    {
                        cboMengeWaehrung.SelectedIndex = cboBez.SelectedIndex;
                        txtMenge.Text = cboMaxMenge.Text;
                    }
            }

            SetText();
        }

        /// <summary>
        /// Unlike the other two handlers, this one presets the quantity whenever the order is
        /// offline and not an edit, without checking mIsDirty.
        /// </summary>
        private void cboISIN_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mSelectedChanged)
                return;
            cboWKN.SelectedIndex = cboISIN.SelectedIndex;
            cboBez.SelectedIndex = cboISIN.SelectedIndex;
            cboMaxMenge.SelectedIndex = cboBez.SelectedIndex;

            if (!mLoaded && depParams.OrderID > 0)
            {
            }
            else
            {
                if (!depParams.EditModus)
                    if ((bool)rbOffline.IsChecked )
                    {
                        cboMengeWaehrung.SelectedIndex = cboISIN.SelectedIndex;
                        txtMenge.Text = cboMaxMenge.Text;
                    }
            }

            SetText();
        }

        /// <summary>
        /// Same syncing as cboWKN_SelectionChanged, driven by the name combo.
        /// </summary>
        private void cboBez_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mSelectedChanged)
                return;
            cboWKN.SelectedIndex = cboBez.SelectedIndex;
            cboISIN.SelectedIndex = cboBez.SelectedIndex;
            cboMaxMenge.SelectedIndex = cboBez.SelectedIndex;
            if (!mLoaded && depParams.OrderID > 0)
            {
            }
            else
            {
                if ((bool)rbOffline.IsChecked)
                    if (mIsDirty)
                    {
                        cboMengeWaehrung.SelectedIndex = cboBez.SelectedIndex;
                        txtMenge.Text = cboMaxMenge.Text;
                    }
            }
            SetText();
        }

        /// <summary>
        /// Copies the selected holding into the text fields and picks nominal for "%" holdings,
        /// pieces otherwise. It is skipped while a DepotOrder is loading, and when the three combos
        /// differ in count, because then an index does not name one holding.
        /// </summary>
        private void SetText()
        {
            if (!mLoaded)
                if (depParams.OrderID > 0)
                    return;

            if (!(cboWKN.Items.Count == cboISIN.Items.Count))
                return;
            if (!(cboWKN.Items.Count == cboBez.Items.Count))
                return;
            if (!(cboISIN.Items.Count == cboBez.Items.Count))
                return;

            if (cboMengeWaehrung.Text == "%")
                cboMenge.SelectedIndex = 2;
            else
                cboMenge.SelectedIndex = 1;
            txtWKN.Text = cboWKN.SelectedItem.ToString();
            txtISIN.Text = cboISIN.SelectedItem.ToString();
            txtBez.Text = cboBez.SelectedItem.ToString();
        }

        /// <summary>
        /// Changing between whole pieces and fractions recomputes the shown total.
        /// </summary>
        private void cboGanz_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            txtKaufPreis_TextChanged(null, null);
        }

        /// <summary>
        /// Shows the derived figure. Pieces give quantity × price with the account currency, such
        /// as 10 × 25 = 250. Nominal gives amount / price as a count without currency, such as 1000
        /// / 25 = 40. Anything else clears the label.
        /// </summary>
        private void txtKaufPreis_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtMenge.Text != "" && txtKaufPreis.Text != "" && cboMenge.SelectedIndex == 1)
            {
                lblkSaldo.Content = clsDepot.CBetrag2StrDepot(clsDepot.BetragWertDepot(txtMenge.Text) * clsDepot.BetragWertDepot(txtKaufPreis.Text), clsDepot.mNachkommastellen)
                    + " " + User.Konten.ItemByID(User.AktivKontoId).KontoWährung;
            }
            else if (txtMenge.Text != "" && txtKaufPreis.Text != "" && cboMenge.SelectedIndex == 2)
            {
                if (cboGanz.SelectedIndex == 0)
                    lblkSaldo.Content = clsDepot.CBetrag2StrDepot(MibelixProcs.BetragWert(txtMenge.Text) / MibelixProcs.BetragWert(txtKaufPreis.Text), clsDepot.mNachkommastellen);
                else
                    lblkSaldo.Content = clsDepot.CBetrag2StrDepot(clsDepot.BetragWertDepot(txtMenge.Text) / clsDepot.BetragWertDepot(txtKaufPreis.Text), clsDepot.mNachkommastellen);
            }
            else
                lblkSaldo.Content = "";

            // Figures with fewer than two characters after the comma are replaced by the formatted
            // depParams.StartPreis, not by the total. "40,5" gives 4 - 2 = 2 and is replaced; "40"
            // gives 2 - (-1) = 3 and stays.
            if (!string.IsNullOrEmpty( lblkSaldo.Content.ToString() ))
            { 
                int kommaStellen = lblkSaldo.Content.ToString().IndexOf(",");
                int allCharacters = lblkSaldo.Content.ToString().Length;
                if (allCharacters - kommaStellen < 3)
                    lblkSaldo.Content = MibelixProcs.FormatBetragOut(depParams.StartPreis);
            }
        }

        /// <summary>
        /// Only the "until date" validity shows dtGuelt. Plausi checks that date only while it is
        /// visible.
        /// </summary>
        private void cboGueltigkeit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboGueltigkeit.Text == "gültig bis Ende")
            {
                dtGuelt.Visibility = Visibility.Visible;
                cboGueltigkeit.Width = 250;
            }
            else
            {
                cboGueltigkeit.Width = 420;
                dtGuelt.Visibility = Visibility.Collapsed;
            }
        }


        /// <summary>
        /// Offline, pieces and nominal enable the price, and nominal also shows cboGanz; a blank
        /// type disables the price. Online, only cboGanz is hidden.
        /// </summary>
        private void cboMenge_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((bool)rbOffline.IsChecked)
            {
                if (cboMenge.SelectedIndex != 0)
                {
                    txtKaufPreis.IsEnabled = true;
                    lblkPreis.IsEnabled = true;
                    lblkSaldo.IsEnabled = true;

                    if (cboMenge.SelectedIndex == 2)
                    {
                        cboGanz.Visibility = Visibility.Visible;
                        txtKaufPreis_TextChanged(null, null);
                    }
                    else
                        cboGanz.Visibility = Visibility.Hidden;

                    txtKaufPreis_TextChanged(null, null);
                }
                else
                {
                    txtKaufPreis.IsEnabled = false;
                    lblkPreis.IsEnabled = false;
                    lblkSaldo.IsEnabled = false;
                    cboGanz.Visibility = Visibility.Hidden;
                }
            }
            else
                cboGanz.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// iLen is the length left once the selected text is replaced. The limit passed is 5 for
        /// WKN and 11 for ISIN, one less than the lengths Plausi_Abfrage requires. A key that
        /// CheckIsHandled swallows sets mIsDirty back to false.
        /// </summary>
        private void txtWKN_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            int iLen = txtWKN.Text.Length - txtWKN.SelectedText.Length;
            e.Handled = clsDepot.CheckIsHandled(iLen, 5, e.Key);
            mIsDirty = !e.Handled;
        }

        private void txtISIN_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            int iLen = txtISIN.Text.Length - txtISIN.SelectedText.Length;
            e.Handled = clsDepot.CheckIsHandled(iLen, 11, e.Key);
            mIsDirty = !e.Handled;
        }


        /// <summary>
        /// Any change sets the flag, including changes made by SetText and the fill methods. Init
        /// and cboKonto_SelectionChanged clear it again afterwards.
        /// </summary>
        private void txtBez_TextChanged(object sender, TextChangedEventArgs e)
        {
            mIsDirty = true;
        }

        private void txtKaufPreis_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            e.Handled = false;
        }

        private void txtMenge_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            e.Handled = false;
        }

        /// <summary>
        /// A new quantity recomputes the shown total.
        /// </summary>
        private void txtMenge_TextChanged(object sender, TextChangedEventArgs e)
        {
            txtKaufPreis_TextChanged(null, null);
        }

        /// <summary>
        /// Normalises the typed quantity by parsing it and formatting it again with
        /// mNachkommastellen places.
        /// </summary>
        private void txtMenge_LostFocus(object sender, RoutedEventArgs e)
        {
            txtMenge.Text = clsDepot.CBetrag2StrDepot(clsDepot.BetragWertDepot(txtMenge.Text), clsDepot.mNachkommastellen);
        }
    }
}
