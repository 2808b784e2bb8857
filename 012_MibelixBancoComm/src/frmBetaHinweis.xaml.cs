/*
 * Shows a beta notice window, and all of its setup runs from the constructor. Init fills the
 * title, version and expiry labels from the product setting, the executing assembly's file data
 * and Global.BetaAblaufDatum, and turns them dark red once that date has passed. It also corrects
 * a test version below 10 and saves that change through the licence file. It then lists each
 * distinct state numbered 10 or higher in a combo box, selecting the current one. When built for
 * an unavailable function, the version and notice labels are overwritten with that function's text
 * and the version it needs.
 */
using Mibelix.Banco.Comm;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Mibelix.Banco.Comm
{
    /// <summary>
    /// Interaktionslogik für frmBetaHinweis.xaml
    /// </summary>

    internal partial class frmBetaHinweis : Window
    {
        private UserDaten mUser = null;
        public MibelixComm mComm = null;

        private bool mbNotAvail = false;
        private BralaLia.mibelixFunctions mFunct;

        public frmBetaHinweis(UserDaten user, MibelixComm comm, bool bNotAvail, BralaLia.mibelixFunctions funct)
        {
            InitializeComponent();
            mUser = user;
            mComm = comm;
            mbNotAvail = bNotAvail;
            mFunct = funct;

            // Init must run after all four fields are assigned, because it reads each of them.
            Init();
        }

        public void Init()
        {
            string prod = BralaLia.GetSetting(BralaLia.mibelixSettings.AS_PROD);
            lblTitel.Text = "Herzlich Willkommen zum Beta-Test für " + prod;
            lblVersion.Text = "Beta-Version " + CommBetaVersion()  + ".";
            // The comparison includes the expiry day itself, so on the day of BetaAblaufDatum the
            // build still counts as working.
            if (Global.BetaAblaufDatum >= DateTime.Today)
            {
                lblHinweis.Text = "Diese Beta-Version ist noch funktionsfähig bis zum " + MibelixProcs.ConvDate2String(Global.BetaAblaufDatum) + ".";
            } else
            {
                lblHinweis.Text = "Diese Beta-Version war funktionsfähig bis zum " + MibelixProcs.ConvDate2String(Global.BetaAblaufDatum) + " und ist abgelaufen.";
                lblHinweis.Foreground = Brushes.DarkRed;
                lblVersion.Foreground = Brushes.DarkRed;

                lblFreischalt.Text = "Bitte wenden Sie sich an den Support, um eine neue Version zu erhalten oder prüfen Sie, ob " + prod + " inzwischen bereits offiziell verfügbar ist.";
            }

            // A value below 10 is not accepted as a test version.
            int var = (int)mUser.TestVer;
            if (var < 10)
            {
                // The first fallback is the old registered version from the payment data, and
                // RegSpezial is used if that is also below 10. SaveUser(true) then writes the
                // corrected value back, but only when this branch runs.
                mUser.TestVer = mUser.PayData.OldRegVer;
                var = (int)mUser.TestVer;
                if (var < 10) mUser.TestVer = mibelixCommState.RegSpezial;
                mComm.mLicFile.SaveUser(true);
            }

            foreach (var item in System.Linq.Enumerable.Distinct(System.Linq.Enumerable.Cast<mibelixCommState>(Enum.GetValues(typeof(mibelixCommState)))))  // Namens-Aliase nur einmal
            {
                mibelixCommState state = (mibelixCommState)item;
                var =(int) state;
                // Only states of 10 or higher are offered, which is the same threshold used for
                // the correction above.
                if (var >= 10)
                {
                    clsRegver rv = new clsRegver();
                    rv.ver = state;
                    rv.name = mUser.VersionName(state);
                    cboTestVer.Items.Add(rv);
                    if (state == mUser.TestVer) cboTestVer.SelectedItem = rv;
                    rv = null;
                }
            }
            // If no entry matched TestVer, the last entry is selected; Enum.GetValues returns
            // members sorted by value, so that is the highest state. With an empty list the index
            // becomes -1 and nothing is selected.
            if (cboTestVer.SelectedIndex < 0) cboTestVer.SelectedIndex = cboTestVer.Items.Count - 1;

            if (mbNotAvail)
            {
                mibelixCommState state;
                // FunctionText returns the function's display text and, through the out parameter,
                // the state that provides it. That state supplies the version name suggested on
                // the next line.
                lblVersion.Text = "Diese Funktion ist in der aktuell getesten Version nicht verfügbar:\n" + Global.FunctionText(mFunct, out state);
                lblHinweis.Text = "Bitte wählen Sie ggf. eine höhere Test-Version: " + mUser.VersionName(state);

            }

        }

        private string CommBetaVersion()
        {
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                FileVersionInfo fv = FileVersionInfo.GetVersionInfo(assembly.Location);

                // The product version is combined with the assembly file's last write time, which
                // serves as the build date.
                String ver = fv.ProductVersion + " vom " + MibelixProcs.ConvDate2String(File.GetLastWriteTime(assembly.Location));

                return ver;
            }
            catch (Exception ex)
            {
                // Any failure becomes label text instead of an exception, so the constructor can
                // still finish.
                return ("Fehler: " + ex.Message);
            }

        }

        private void CmdOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
