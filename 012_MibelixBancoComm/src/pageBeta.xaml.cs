/*
 * Wizard page for a beta test: Init fills the title, the build version and date, and an expiry
 * notice, then offers every trial edition from RegSilber upward in a combo box. The chosen edition
 * lives in mUser.TestVer and is written through mComm.mLicFile.SaveUser in two places: in Init
 * when no edition was chosen yet, and in Plausi when the user changes it. When the page is opened
 * because a function is not available, Init replaces the version and hint texts with an
 * explanation for that function. clsRegver pairs each edition with its display name for the combo
 * box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Comm
{
    public partial class pageBeta : MibelixWizardPage
    {
        /// <summary>
        /// Function that led to this page; only read when mbNotAvail is set.
        /// </summary>
        Mibelix.Banco.Option.BralaLia.mibelixFunctions mFunct;
        private Wizard mWiz = null;
        private UserDaten mUser = null;
        public  MibelixComm   mComm = null;
        bool mbNotAvail = false;
        /// <summary>
        /// Number of devices running the program, shown only in the workstation-count case.
        /// </summary>
        int mAnzahlProzesse = 0;

        /// <summary>
        /// Init runs from the constructor, so every field must be assigned before it.
        /// </summary>
        public pageBeta(Wizard wiz, UserDaten user, MibelixComm comm, bool bNotAvail, BralaLia.mibelixFunctions funct, int anzahl)
        {
            InitializeComponent();
            mWiz = wiz;
            mUser = user;
            mComm = comm;
            mbNotAvail = bNotAvail;
            mFunct = funct;
            mAnzahlProzesse = anzahl;

            Init();
        }

        /// <summary>
        /// Initialisiert die ganze Seite
        /// </summary>
        public void Init()
        {
            string sFull = Mibelix.Banco.Option.BralaLia.GetSetting(Mibelix.Banco.Option.BralaLia.mibelixSettings.MibelixCommTitel_Long);

            // Titel
            this.lblTitel.Content = "Herzlich Willkommen zum Beta-Test für " + sFull;

            // The version comes from the executing assembly; if reading it fails, the label shows
            // the error text instead.
            lblVersion.Text = ("Beta-Version " + this.CommBetaVersion() + ".");

            // The expiry day itself still counts as valid because the comparison includes
            // equality.
            if (Global.BetaAblaufDatum >= DateTime.Today)
            {
                lblHinweis.Text = "Diese Beta-Version ist noch funktionsfähig bis zum " + MibelixProcs.ConvDate2String(Global.BetaAblaufDatum) + ".";
            }
            else
            {
                lblHinweis.Text = "Diese Beta-Version war funktionsfähig bis zum " + MibelixProcs.ConvDate2String(Global.BetaAblaufDatum) + " und ist abgelaufen.";
                lblHinweis.Foreground = Brushes.DarkRed;
                lblVersion.Foreground = Brushes.DarkRed;
                lblFreischalt.Text = "Bitte wenden Sie sich an den Support, um eine neue Version zu erhalten oder prüfen Sie, ob " + sFull + " inzwischen bereits offiziell verfügbar ist.";

            }

            // Falls noch nie eine Test-Version gewählt wurde, dann vorbelegen
            if(mUser.TestVer < mibelixCommState.RegSilber)
            {
                // An unset trial edition defaults to the previously registered one, or to
                // RegSpezial if that is also below RegSilber. It is saved at once so the default
                // persists.
                mUser.TestVer = mUser.PayData.OldRegVer;
                if (mUser.TestVer < mibelixCommState.RegSilber)
                    mUser.TestVer = mibelixCommState.RegSpezial;
                mComm.mLicFile.SaveUser(true, false);
            }

            // Kombobox vorbelegen
            Array values = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Distinct(System.Linq.Enumerable.Cast<mibelixCommState>(Enum.GetValues(typeof(Mibelix.Banco.Comm.mibelixCommState)))));  // Namens-Aliase nur einmal
            foreach (Mibelix.Banco.Comm.mibelixCommState item in values)
            {
                // Only enum values from RegSilber upward are offered as trial editions. This
                // depends on the numeric order of mibelixCommState.
                if ((int)item >= (int)mibelixCommState.RegSilber)
                {

                    clsRegver zg = new clsRegver();
                    zg.ver = item;
                    zg.name = mUser.VersionName(item);
                    this.cboTestVer.Items.Add(zg);

                    if (item == mUser.TestVer)
                    {
                        this.cboTestVer.SelectedItem = zg;
                    }
                    zg = null;
                }
            }
            if(cboTestVer.SelectedIndex < 0)
            {
                // No entry matched mUser.TestVer, so the last one, with the highest state value,
                // is chosen. With an empty list this gives -1 and leaves nothing selected.
                cboTestVer.SelectedIndex = cboTestVer.Items.Count - 1;
            }

            //Jetzt noch ggf die aktuellen Funktions-Informationen setzen
            if (mbNotAvail)
            {
                // These texts overwrite the version and expiry texts set above, while
                // lblFreischalt keeps any expiry warning.
                if (mFunct == BralaLia.mibelixFunctions.MibelixCommArbeitsplaetze)
                {
                    lblVersion.Text = "Sie nutzen MIBELIX-BanCo auf einem Terminalserver oder ähnliches auf aktuell " + mAnzahlProzesse.ToString() +
                        " Geräten gleichzeitig. Sollte dies nicht korrekt sein, melden Sie sich bitte bei uns. Vielen Dank.";

                    lblHinweis.Text = "Bitte berücksichtigen Sie, dass Sie zukünftig hierfür entsprechend viele Arbeitsplätze bei der Freischaltung kaufen.";
                }
                else
                {
                    mibelixCommState verText;
                    // The out value is the edition from which the function is available, and the
                    // hint names it.
                    lblVersion.Text = "Diese Funktion ist in der aktuell getesten Version nicht verfügbar:\n" + Global.FunctionText(mFunct, out verText);
                    lblHinweis.Text = "Bitte wählen Sie ggf. eine höhere Test-Version: " + mUser.VersionName(verText);
                }
            }


        }

        /// <summary>
        /// Returns the grid of this page
        /// </summary>
        public Grid GetGrid()
        {
            return grd;
        }

        /// <summary>
        /// Saves the user data only when the selected edition differs from mUser.TestVer, so
        /// leaving the page unchanged writes nothing. It never blocks moving on.
        /// </summary>
        public override bool Plausi()
        {
            clsRegver zg = this.cboTestVer.SelectedItem as clsRegver;
            if (zg != null)
            {
                if (zg.ver != mUser.TestVer)
                {
                    mUser.TestVer = zg.ver;
                    mComm.mLicFile.SaveUser(true, false);
                }
                BralaLia.IsAllowed(0);
            }
            return true;

        }

        public override bool OnLoad()
        {

            return true;
        }

        private string CommBetaVersion()
        {
            try
            {
                // Text
                System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
                System.Diagnostics.FileVersionInfo fileVersionInfo =
                    System.Diagnostics.FileVersionInfo.GetVersionInfo(asm.Location);
                // Result reads like "ProductVersion vom date", with the date taken from the
                // assembly file's last write time.
                string ret = fileVersionInfo.ProductVersion + " vom " + MibelixProcs.ConvDate2String(System.IO.File.GetLastWriteTime(asm.Location));
                return ret;
            }
            catch (Exception ex)
            {
                return "Fehler: " + ex.Message;
            }

        }
    }

    /// <summary>
    /// Combo box entry; ToString returns name, so the list shows the edition's display name.
    /// </summary>
    internal class clsRegver
    {
        public mibelixCommState ver;
        public string name;

        public override string ToString()
        {
            return name;
        }
    }

}
