/*
 * Version selection page of the licensing wizard. OnLoad sets a heading from Global.Mode and the
 * user's state, fetches pay data and fills up to four VersionInfo slots from it, preselecting one.
 * Plausi takes the first checked slot and stores it in the shared UserDaten as KaufVersion with
 * its price. It also saves a changed TestVer through the license file and asks the wizard to show
 * or hide the purchase pages. The link handlers either finish the wizard with the selection or
 * open a web link.
 */
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Option;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace Mibelix.Banco.Comm
{
    public partial class pageVersion : MibelixWizardPage
    {
        /// <summary>
        /// Public so that Wizard.CloseAll can clear these back-references after closing the page.
        /// </summary>
        public MibelixComm mComm = null;
        public Wizard mWiz = null;
        public UserDaten mUser = null;
        //-----------------------------------------------------------------------
        public pageVersion(Wizard wiz, UserDaten user, MibelixComm comm)
        {
            InitializeComponent();

            mWiz = wiz;
            mComm = comm;
            mUser = user;
        }
        //-----------------------------------------------------------------------
        public System.Windows.Controls.Grid GetGrid()
        {
            return grd;
        }
        //-----------------------------------------------------------------------
        public override Boolean OnLoad()
        {
            // Only the first matching branch sets text. The first three leave tbOldVer as it is;
            // the last two show or collapse it.
            if (mUser.State == mibelixCommState.RegBasis && Global.Mode == WizMode.PrgStart)
            {
                tbTitel.Text = "Bitte wählen Sie, ob Sie die Basis-Version weiternutzen, oder eine andere Version freischalten möchten.";
            }
            else if (Global.Mode == WizMode.Upgrade)
            {
                if (mUser.State == mibelixCommState.RegBusiness)
                {
                    tbTitel.Text = "Sie haben die Business-Version bereits erworben. Um weitere Arbeitsplätze oder das EBICS-Modul hinzuzukaufen klicken Sie bitte 'Weiter'.";
                }
                else
                {
                    string ebics = "";
                    if (mUser.State == mibelixCommState.RegProfi)
                        ebics = " oder das EBICS-Modul";
                    tbTitel.Text = "Sie haben die " + mUser.VersionName(mUser.State) + " bereits erworben. Um eine höhere Version" + ebics + " zu kaufen, wählen Sie die gewünschte Version bitte aus und klicken Sie 'Weiter'.";
                }
            }
            else if (mUser.State == mibelixCommState.TestOver)
            {
                tbTitel.Text = "Der Testzeitraum ist abgelaufen. Bitte wählen Sie Ihre Version.";
            }
            else if (LicFile.GetInt(mUser.PayData.OldVerNr) > 1 && mUser.PayData.OldRegVer >= mibelixCommState.RegBasis)
            {
                tbOldVer.Text = "Sie hatten zuletzt die " + mUser.VersionName(mUser.PayData.OldRegVer) + " von Version " + mUser.PayData.OldVerNr + " freigeschaltet.";
                tbOldVer.Visibility = Visibility.Visible;
            }
            else tbOldVer.Visibility = Visibility.Collapsed;

            // Pay data is requested on every load, so the version list and prices are refreshed
            // each time the page is shown.
            mComm.Modus = mibelixCommModus.PayData;
            mComm.Send();

            // Without server versions the slots are not filled, only selected. A running test
            // checks the slot matching TestVer, and a RegBasis user gets verInfo1 checked.
            if(mUser.PayData.Versions.Count > 0)
            {
                zeigeVersionen();
            }
            else
            {
                if(mUser.State == mibelixCommState.TestStarted)
                {
                    if(mUser.TestVer == mibelixCommState.RegBasis)
                        verInfo1.IsChecked = true;
                    else if (mUser.TestVer == mibelixCommState.RegSpezial)
                        verInfo2.IsChecked = true;
                    else if (mUser.TestVer == mibelixCommState.RegProfi)
                        verInfo3.IsChecked = true;
                    else if (mUser.TestVer == mibelixCommState.RegBusiness)
                        verInfo4.IsChecked = true;
                }
                else if (mUser.State == mibelixCommState.RegBasis)
                {
                    verInfo1.IsChecked = true;
                }
            }
            return true;
        }
        //-----------------------------------------------------------------------
        public override Boolean Plausi()
        {
            // Slots are tested in order and the first checked one wins; the later slots are not
            // examined.
            Boolean pl = false;
            pl = Check(verInfo1);
            if (!pl)
                pl = Check(verInfo2);
            if (!pl)
                pl = Check(verInfo3);
            if (!pl)
                pl = Check(verInfo4);

            if (pl)
            {
                // Shows or hides Freischalt-Key, Optionen and Zahlung according to the version
                // Check just stored.
                mWiz.SetKaufTabs(mUser.KaufVersion);
            }
            else
            {
                MessageBox.Show("Bitte wählen Sie eine Version.", "Freischaltung", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            return pl;
        }
        //-----------------------------------------------------------------------
        private Boolean Check(VersionInfo info)
        {
            if(info != null)
            {
                if(info.IsChecked == true)
                {
                    // If the pay data has no entry for this version, KaufPreis keeps its earlier
                    // value and VersionIsKostenlos is computed from that value.
                    mUser.KaufVersion = info.Version;
                    clsPayVersion ver = mUser.PayData.GetPayByVersion(info.Version);
                    if (ver != null)
                    {
                        mUser.KaufPreis = ver.Preis;                        
                    }
                    mUser.VersionIsKostenlos = (mUser.KaufPreis == "0,00");

                    // TestVer follows the selection and is saved only when it changes. For
                    // example, switching from RegProfi to RegBusiness writes once; selecting
                    // RegBusiness again writes nothing.
                    if (mUser.TestVer != info.Version)
                    {
                        mUser.TestVer = info.Version;
                        mComm.mLicFile.SaveUser(true);
                    }

                    BralaLia.IsAllowed(BralaLia.mibelixFunctions.ABGEWEISENE_AUTOMATISCH_AUSBUCHEN);
                    return true;
                }
            } 
            return false;
        }
        //-----------------------------------------------------------------------
        private void zeigeVersionen()
        {
            // A Profi user with exactly one offered version and a Module below 1 sees the owned
            // Profi version in verInfo1, already checked. The single offer goes into verInfo2, and
            // the last two slots collapse.
            if (mUser.State == mibelixCommState.RegProfi && mUser.PayData.Versions.Count == 1 && mUser.Module < 1)
            {
                verInfo1.Titel       = "Profi-Version";
                verInfo1.Version     = mibelixCommState.RegProfi;
                verInfo1.Preis       = "Sie haben diese Version bereits erworben.";
                verInfo1.Text        = "Sie können das EBICS-Modul hinzukaufen. Klicken Sie hierfür 'Weiter'";
                verInfo1.IsChecked   = true;
                FillVersion(verInfo2, mUser.PayData.Versions[0]);
                verInfo3.Visibility = Visibility.Collapsed;
                verInfo4.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Otherwise versions fill the slots in list order, unused slots collapse, and
                // entries after the fourth are not shown. For example, three versions fill
                // verInfo1 to verInfo3 and collapse verInfo4.
                if (mUser.PayData.Versions.Count > 0)
                {
                    FillVersion(verInfo1, mUser.PayData.Versions[0]);
                }
                if (mUser.PayData.Versions.Count > 1)
                {
                    FillVersion(verInfo2, mUser.PayData.Versions[1]);
                }
                else
                {
                    verInfo2.Visibility = Visibility.Collapsed;
                }
                if (mUser.PayData.Versions.Count > 2)
                {
                    FillVersion(verInfo3, mUser.PayData.Versions[2]);
                }
                else
                {
                    verInfo3.Visibility = Visibility.Collapsed;
                }
                if (mUser.PayData.Versions.Count > 3)
                {
                    FillVersion(verInfo4, mUser.PayData.Versions[3]);
                }
                else
                {
                    verInfo4.Visibility = Visibility.Collapsed;
                }
            }
        }
        //-----------------------------------------------------------------------
        private void FillVersion(VersionInfo info, clsPayVersion version)
        {
            info.Version = version.Version;
            info.Titel   = version.Name;
            info.Text    = version.Beschreibung;
            info.IsBasis = false;
            info.Url     = version.Url;

            // The price text comes from the first match: a restarted test of this version
            // (checked, price text untouched), the user's own version (Basis flag or "already
            // bought" text), empty price, "0,00", a differing PreisNeu, or the plain price. For
            // example, Preis "49,00" with PreisNeu "79,00" gives "49,00 statt 79,00".
            if (mUser.IsRestartTest == true && mUser.RestartVer == version.Version)
            {
                info.IsChecked = true;
            }
            else if (mUser.State == version.Version)
            {
                if (mUser.State == mibelixCommState.RegBasis)
                {
                    info.IsBasis = true;
                }
                else
                {
                    info.Preis = "Sie haben diese Version bereits gekauft.";
                }
            }
            else if(string.IsNullOrWhiteSpace(version.Preis))
            {
                info.Preis = "";
            }
            else if (version.Preis == "0,00")
            {
                info.Preis = "Diese Version ist für Sie kostenlos";
            }
            else if (!string.IsNullOrWhiteSpace(version.PreisNeu) && version.PreisNeu != version.Preis)
            {
                info.Preis = version.Preis + " statt " + version.PreisNeu;
            }
            else
            {
                info.Preis = version.Preis;
            }
            // Hidden rather than Collapsed, so in NotAvail mode the slot of the user's current
            // version keeps its space but cannot be seen.
            if(Global.Mode == WizMode.NotAvail && mUser.State == version.Version)
            {
                info.Visibility = Visibility.Hidden;
            }
            else
            {
                info.Visibility = Visibility.Visible;
            }

            // IsChecked is only ever set to true here, never cleared, so a slot checked by an
            // earlier branch or load stays checked.
            if (Global.Mode == WizMode.NotAvail && mUser.NotAvailVersion == version.Version)
            {
                info.IsChecked = true;
            }
            else if (mUser.State == mibelixCommState.TestStarted)
            {
                if(mUser.TestVer == info.Version)
                    info.IsChecked = true;
            }
            else if (mUser.State >= mibelixCommState.RegBasis)
            {
                if (mUser.State == info.Version)
                    info.IsChecked = true;
            }
        }
        //-----------------------------------------------------------------------
        private void lnkKaufen_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Plausi stores KaufVersion and toggles the purchase pages. TestVer is then taken from
            // KaufVersion and saved, and the wizard closes with Result true.
            if(this.Plausi())
            {
                mUser.TestVer = mUser.KaufVersion;
                mComm.mLicFile.SaveUser(true);

                mWiz.Result = true;
                mWiz.CloseAll();
            }
        }
        //-----------------------------------------------------------------------
        private void lnkVersionen_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Starts the link target as a new process and marks the event handled so no other
            // handler acts on it.
            ProcessStartInfo sInfo = new ProcessStartInfo(e.Uri.ToString());
            Process.Start(sInfo);
            e.Handled = true;
        }
        //-----------------------------------------------------------------------
        private void VerInfo1_UseBasis()
        {
            // Keeps the current version: the wizard ends with Result true and no new KaufVersion
            // is stored.
            mWiz.Result = true;
            mWiz.CloseAll();
        }
    }
}
