/*
 * Builds and runs a WPF licensing wizard window. The constructors store the user and license
 * objects and set the shared Global.Mode. DoInit or DoInitPruefeDaten then create the page objects
 * and add them in an order chosen from the mode and the user's registration state. Several
 * branches call comm.Send to refresh server data, and some change Global.Mode before any page is
 * added. Pages call back into the public methods to rebuild, trim or hide later pages as the
 * user's choices change. CloseAll releases pages and references and then closes the window.
 */
using Mibelix.Banco.Controls;
using System;
using System.Windows;
using System.Windows.Input;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Option;
using System.Windows.Controls;

namespace Mibelix.Banco.Comm
{
    public partial class Wizard : Window
    {
        /// <summary>
        /// Page objects are kept in fields so the public Show/Set methods can add the same
        /// instances again by reference, and so CloseAll can release them.
        /// </summary>
        private pageStart tabStart = null;
        private pageNotAvail tabNotAvail = null;
        private pageVersion tabVersion = null;
        private pageDaten tabDaten = null;
        private pageKey tabKey = null;
        private pageOptionen tabOptionen = null;
        private pageZahlung tabZahlung = null;
        private pageFertig tabFertig = null;
        private pageOnline tabOnline = null;
        private pagePruefeDaten tabPruefeDaten = null;
        private pageLizenzen tabLizenzen = null;
        private pageStartLizenzen tabStartLizenzen = null;
        /// <summary>
        /// Starts false; the finish handler and pageVersion set it to true before calling CloseAll.
        /// </summary>
        public Boolean Result { get; set; } = false;
        public Boolean DemoDaten { get; set; }
        private UserDaten mUser = null;
        private LicFile mLicFile = null;
        //-----------------------------------------------------------------------
        internal Wizard(UserDaten user, MibelixComm comm, LicFile lic, WizMode mode, BralaLia.mibelixFunctions funct, Int32 anzahl = 0)
        {
            mUser = user;
            mLicFile = lic;
            // Global.Mode is shared state that the pages read. It is set before any page exists
            // and may be changed again below and in DoInit.
            Global.Mode = mode;
            // A failed terminal-server check is shown as a license page instead. The mode becomes
            // Lizenzen, and LizInfo gets AnzLiz as PlaetzeServer and anzahl as AnzGenutzt before
            // the pages are built.
            if (mode == WizMode.NotAvail && funct == BralaLia.mibelixFunctions.TERMINALSERVER)
            {
                Global.Mode = WizMode.Lizenzen;
                mUser.LizInfo.PlaetzeServer = mUser.AnzLiz;
                mUser.LizInfo.AnzGenutzt = anzahl;
                mUser.LizInfo.Terminalserver = true;
                if (mUser.RegVer >= mibelixCommState.RegBusiness)
                {
                    // PlatzPreis is only looked up from RegBusiness up. If there is no pay entry
                    // for RegVer, or its PlatzPreis is empty, pay data is fetched once and the
                    // lookup is repeated. If it is still missing, PreisProPlatz is left unchanged.
                    clsPayVersion payVer = mUser.PayData.GetPayByVersion(mUser.RegVer);
                    if (payVer == null || payVer.PlatzPreis == "")
                    {
                        comm.Modus = mibelixCommModus.PayData;
                        comm.Send();
                        payVer = mUser.PayData.GetPayByVersion(mUser.RegVer);
                    }
                    if (payVer != null)
                    {
                        mUser.LizInfo.PreisProPlatz = payVer.PlatzPreis;
                    }
                }
            }
            DoInit(comm, funct, anzahl);
        }
        //-----------------------------------------------------------------------
        internal Wizard(UserDaten user, MibelixComm comm, LicFile lic, WizMode mode)
        {
            mUser = user;
            mLicFile = lic;
            Global.Mode = mode;
            // PruefeDaten gets a one-page wizard. Every other mode goes through DoInit with
            // GELDWERT_LESEN and no license count, so the terminal-server branch of the other
            // constructor never applies here.
            if (mode == WizMode.PruefeDaten)
                DoInitPruefeDaten(comm);
            else
                DoInit(comm, BralaLia.mibelixFunctions.GELDWERT_LESEN, 0);
        }
        //-----------------------------------------------------------------------
        private void DoInit(MibelixComm comm, BralaLia.mibelixFunctions funct, Int32 anzahl = 0)
        {
            // Reset so a value from an earlier run does not carry over. pageVersion.Check sets it
            // again when a version is chosen.
            mUser.VersionIsKostenlos = false;
            Boolean doLizShow = false;

            // InitializeComponent must run first: it creates the wiz control that pageZahlung
            // receives and that every AddPage call uses.
            InitializeComponent();

            tabStart    = new pageStart(this, mUser, comm);
            tabVersion  = new pageVersion(this, mUser, comm);
            tabDaten    = new pageDaten(this, mUser, comm);
            tabKey      = new pageKey(this, mUser, comm);
            tabOptionen = new pageOptionen(this, mUser);
            tabZahlung  = new pageZahlung(mUser, wiz);
            tabOnline   = new pageOnline(mUser, comm);
            tabFertig   = new pageFertig(mUser);
            tabStartLizenzen = new pageStartLizenzen(this, mUser, comm);

            if (Global.Mode == WizMode.NotAvail)
            {
                tabNotAvail = new pageNotAvail(this, mUser, funct);
                wiz.AddPage("Willkommen", tabNotAvail);
                tabNotAvail.Init();
                // For BBNKDFUE_ZIP_EINLESEN, pay data is loaded, KaufModule is set to 1 with the
                // current State as KaufVersion, and the mode becomes BuyEBICS. The page list at
                // the end treats that like a normal purchase: Version, Daten, Freischalt-Key,
                // Optionen, Zahlung, Online, Fertig.
                if(funct == BralaLia.mibelixFunctions.BBNKDFUE_ZIP_EINLESEN)
                {
                    comm.Modus = mibelixCommModus.PayData;
                    comm.Send();
                    comm.User.KaufModule = 1;
                    comm.User.KaufVersion = comm.User.State;
                    Global.Mode = WizMode.BuyEBICS;
                }
            }
            else if (Global.Mode == WizMode.Lizenzen)
            {
                // In license mode this check page replaces the welcome page. The tail below then
                // adds only Optionen, Zahlung, Online and Fertig.
                tabLizenzen = new pageLizenzen(this, mUser, comm);
                wiz.AddPage("Lizenz prüfen", tabLizenzen);
                tabLizenzen.Init();
            }
            else
            {
                // Any mode other than PrgStart, for a user at RegBasis or above, becomes Upgrade.
                // This also turns Gesperrt into Upgrade, so the Gesperrt page list below is
                // reached only for users below RegBasis.
                if (Global.Mode != WizMode.PrgStart && comm.User.State >= mibelixCommState.RegBasis)
                {
                    Global.Mode = WizMode.Upgrade;
                    wiz.Modus = MibelixWizard.eModus.Upgrade;
                }
                if (Global.Mode == WizMode.PrgStart && comm.User.State < mibelixCommState.RegBasis)
                {
                    // At program start an unregistered user is checked against the server. If the
                    // server now reports a registration, only Fertig is added and the rest of
                    // DoInit, welcome page included, is skipped.
                    Boolean bRegisteredNow = CheckIfReg(comm);
                    if (bRegisteredNow)
                    {
                        wiz.AddPage("Fertig", tabFertig);
                        return;
                    }
                    // Only PrgStart for an unregistered user can set doLizShow; on every other
                    // path it stays false.
                    doLizShow = mUser.LizInfo.HasInfo;
                }
                if (doLizShow == true)
                {
                    Global.Mode = WizMode.Lizenzen;
                    wiz.AddPage("Willkommen", tabStartLizenzen);
                    tabStartLizenzen.Init();
                }
                else
                {
                    // The welcome page is left out only at program start during a running test of
                    // RegBasis or higher with more than 10 days left that is not a restarted test.
                    // For example, RestTage 11 skips it and RestTage 10 shows it.
                    Boolean skipStart = Global.Mode == WizMode.PrgStart
                                        && comm.User.State != mibelixCommState.RegBasis
                                        && comm.User.State == mibelixCommState.TestStarted
                                        && comm.User.TestVer >= mibelixCommState.RegBasis
                                        && comm.User.RestTage > 10
                                        && comm.User.IsRestartTest == false;

                    if (!skipStart)
                    {
                        wiz.AddPage("Willkommen", tabStart);
                        tabStart.Init();
                    }
                }

                // A RegBasis user runs in WithoutLast modus. This replaces the Upgrade modus set
                // above for such a user outside PrgStart.
                if (comm.User.State == mibelixCommState.RegBasis)
                    wiz.Modus = MibelixWizard.eModus.WithoutLast;
            }

            // Gesperrt ends up with Willkommen, Daten and Fertig only, because skipStart and
            // doLizShow both need PrgStart.
            if (Global.Mode == WizMode.Gesperrt)
            {
                wiz.AddPage("Daten", tabDaten);
                wiz.AddPage("Fertig", tabFertig);
            }
            else
            {
                // License mode skips Version, Daten and Freischalt-Key. Upgrade puts Version after
                // the key page (Daten, Freischalt-Key, Version, Optionen, …); other modes start
                // with Version, Daten, Freischalt-Key.
                if (Global.Mode != WizMode.Lizenzen)
                {
                    if (Global.Mode != WizMode.Upgrade)
                        wiz.AddPage("Version", tabVersion);                    

                    wiz.AddPage("Daten", tabDaten);
                    wiz.AddPage("Freischalt-Key", tabKey);

                    if (Global.Mode == WizMode.Upgrade)
                        wiz.AddPage("Version", tabVersion);
                }

                wiz.AddPage("Optionen", tabOptionen);
                wiz.AddPage("Zahlung", tabZahlung);
                wiz.AddPage("Online", tabOnline);
                wiz.AddPage("Fertig", tabFertig);
            }
        }
        //-----------------------------------------------------------------------
        private void DoInitPruefeDaten(MibelixComm comm)
        {
            InitializeComponent();

            // The modus is set before the only page is added. The common page fields stay null in
            // this mode, so CloseAll skips them.
            wiz.Modus = MibelixWizard.eModus.CheckOnlineCheck;
            tabPruefeDaten = new pagePruefeDaten(this, mUser, comm);
            wiz.AddPage("Daten prüfen", tabPruefeDaten);
        }
        //-----------------------------------------------------------------------
        private Boolean CheckIfReg(MibelixComm comm)
        {
            Boolean bRegisteredNow = false;
            // Returns false without a server call when the e-mail or first name is empty, or when
            // the user is already at RegBasis or above. Otherwise a CheckUser request refreshes
            // comm.User.State, and true means it now reads RegBasis or higher.
            if(!string.IsNullOrEmpty(comm.User.EMail) && !string.IsNullOrEmpty(comm.User.Vorname))
            {
                if (comm.User.State < mibelixCommState.RegBasis)
                {
                    comm.Modus = mibelixCommModus.CheckUser;
                    comm.Send();
                    if (comm.User.State >= mibelixCommState.RegBasis)
                        bRegisteredNow = true;
                }
            }
            return bRegisteredNow;
        }
        //-----------------------------------------------------------------------
        private void wiz_BtnCloseClicked(object sender, EventArgs e)
        {
            CloseAll();
        }
        //-----------------------------------------------------------------------
        private void wiz_BtnForwardClicked(object sender, EventArgs e)
        {
        }
        //-----------------------------------------------------------------------
        public void CloseAll()
        {
            // References are dropped before Close, so Window_Closing sees a null mUser and does
            // not hold the window open for the license countdown.
            mLicFile = null;
            mUser = null;
            // The wizard control releases its pages first. Then each page is closed, and the
            // back-references some pages expose to comm, the wizard and the user are cleared.
            wiz.CloseAllPages();
            if (tabStart != null)
            {
                tabStart.Close();
                tabStart.mComm = null;
                tabStart.mWiz = null;
            }
            if (tabVersion != null)
            {
                tabVersion.Close();
                tabVersion.mComm = null;
                tabVersion.mWiz = null;
                tabVersion.mUser = null;
            }
            if (tabDaten != null)
            {
                tabDaten.Close();
                tabDaten.mComm = null;
                tabDaten.mWiz = null;
            }
            if (tabKey != null)
            {
                tabKey.Close();
                tabKey.mComm = null;
                tabKey.mWiz = null;
            }
            if (tabOptionen != null)
            {
                tabOptionen.Close();
            }
            if (tabZahlung != null)
            {
                tabZahlung.Close();
            }
            if (tabOnline != null)
            {
                tabOnline.Close();
                tabOnline.mComm = null;
            }
            if (tabFertig != null)
            {
                tabFertig.Close();
            }
            if(tabLizenzen != null)
            {
                tabLizenzen.Close();
            }
            if(tabStartLizenzen != null)
            {
                tabStartLizenzen.Close();
            }
            tabStart = null;
            tabVersion = null;
            tabDaten = null;
            tabKey = null;
            tabNotAvail = null;
            tabOptionen = null;
            tabZahlung = null;
            tabOnline = null;
            tabFertig = null;
            tabLizenzen = null;
            tabStartLizenzen = null;
            // Close raises Window_Closing; Result keeps whatever value was set before this call.
            Close();
        }
        //-----------------------------------------------------------------------
        public void RemoveAllAfterCurrent()
        {
            // Truncates the page list after the current page. ShowNextTabKostenlos and
            // ShowLastTabNext call this before appending a new tail.
            wiz.RemoveAllPagesAfter(wiz.GetCurrentPage());
        }
        //-----------------------------------------------------------------------
        private void wiz_BtnFinishClicked(object sender, EventArgs e)
        {
            // Result must be set before CloseAll, because CloseAll closes the window.
            Result = true;
            CloseAll();
        }
        //-----------------------------------------------------------------------
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            // Ctrl+R opens a code dialog. A non-blank result of exactly six characters goes to
            // LicFile.RestartCode, which decides whether the test period is extended. Any other
            // non-blank length is rejected without that call, and a blank entry shows nothing.
            if (e.Key == Key.R && e.KeyboardDevice.Modifiers == ModifierKeys.Control)
            {
                frmCode frm = new frmCode();
                frm.ShowDialog();
                if(!string.IsNullOrWhiteSpace(frm.Result))
                    if(frm.Result.Length == 6)
                    {
                        if(mLicFile.RestartCode(frm.Result))
                        {
                            MessageBox.Show("Der eingegebene Code ist gültig.\nDer Testzeitraum wurde verlängert.");
                        }
                        else
                        {
                            MessageBox.Show("Der eingegebene Code ist nicht gültig.");
                        }
                    }
                    else
                    {
                        MessageBox.Show("Der eingegebene Code ist nicht gültig.");
                    }
            }
        }
        //-----------------------------------------------------------------------
        public void IsKundeSetTabs(Boolean IsKunde)
        {
            // Rebuilds everything after the welcome page. Customers get Daten, Version and a
            // collapsed Lizenzen page; others get Version, then Daten. Both continue with
            // Freischalt-Key, Optionen, Zahlung, Online, Fertig.
            wiz.RemoveAllButFirstPage();
            if (IsKunde)
            {
                wiz.AddPage("Daten", tabDaten);
                wiz.AddPage("Version", tabVersion);
                wiz.AddPage("Lizenzen", tabStartLizenzen);
                wiz.Visible("Lizenzen", Visibility.Collapsed);
            }
            else
            {
                wiz.AddPage("Version", tabVersion);
                wiz.AddPage("Daten", tabDaten);
            }
            wiz.AddPage("Freischalt-Key", tabKey);
            wiz.AddPage("Optionen", tabOptionen);
            wiz.AddPage("Zahlung", tabZahlung);
            wiz.AddPage("Online", tabOnline);
            wiz.AddPage("Fertig", tabFertig);
        }
        //-----------------------------------------------------------------------
        public void SetKaufTabs(mibelixCommState state)
        {
            // pageVersion.Plausi calls this with the chosen KaufVersion. RegBasis hides the key,
            // options and payment pages; any other version shows them again, so a changed choice
            // is undone in both directions.
            if(state == mibelixCommState.RegBasis)
            {
                wiz.Visible("Freischalt-Key",   Visibility.Collapsed);
                wiz.Visible("Optionen",         Visibility.Collapsed);
                wiz.Visible("Zahlung",          Visibility.Collapsed);
            }
            else
            {
                wiz.Visible("Freischalt-Key",   Visibility.Visible);
                wiz.Visible("Optionen",         Visibility.Visible);
                wiz.Visible("Zahlung",          Visibility.Visible);
            }
        }
        //-----------------------------------------------------------------------
        public void SetKaufTabsEBICS()
        {
            // Hides the version, data and key pages by title and leaves the later purchase pages
            // as they are.
            wiz.Visible("Version",          Visibility.Collapsed);
            wiz.Visible("Daten",            Visibility.Collapsed);
            wiz.Visible("Freischalt-Key",   Visibility.Collapsed);
        }
        //-----------------------------------------------------------------------
        public void ShowNextTabKostenlos()
        {
            // Drops every later page and goes straight to Online and Fertig, skipping the key,
            // options and payment pages.
            RemoveAllAfterCurrent();
            wiz.AddPage("Online", tabOnline);
            wiz.AddPage("Fertig", tabFertig);
        }
        //-----------------------------------------------------------------------
        public void ShowNextTabLizenzen()
        {
            // Hides only the version and key pages; Daten and the purchase pages stay as they are.
            wiz.Visible("Version", Visibility.Collapsed);
            wiz.Visible("Freischalt-Key", Visibility.Collapsed);
        }
        //-----------------------------------------------------------------------
        public void ShowLastTabNext()
        {
            // Leaves only Fertig after the current page.
            RemoveAllAfterCurrent();
            wiz.AddPage("Fertig", tabFertig);
        }
        //-----------------------------------------------------------------------
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // The database is closed before the page objects are released.
            Database.Close();
            CloseAll();
        }
        //-----------------------------------------------------------------------
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is cancelled while a license countdown runs, which needs Sekunden above 1
            // and SekundenUebrig above 0. For example, Sekunden 30 with SekundenUebrig 12 blocks
            // and names 12 seconds in the message. After CloseAll, mUser is null and this check is
            // skipped.
            if(mUser != null)
                if (mUser.LizInfo.Sekunden > 1)
                    if (mUser.LizInfo.SekundenUebrig > 0)
                    {
                        MessageBox.Show("Dieses Fenster kann erst in " + mUser.LizInfo.SekundenUebrig.ToString() + " Sekunden geschlossen werden. " +
                                        "Bitte beachten Sie die Hinweise im Fenster.","Lizenz-Hinweis", MessageBoxButton.OK, MessageBoxImage.Error);
                        e.Cancel = true;
                    }
        }
        //-----------------------------------------------------------------------
    }
}
