/*
 * Entry point for update checks and for the wizard. AutoUpdate uses the stored last-check date and
 * interval to decide whether a fresh update.ini must be fetched. If the cached copy already shows
 * an update, it only sets the flag; otherwise a dispatcher timer starts the download, and
 * DownloadFinished checks again or stores today as the last check. StartWizard stores the check
 * date, shows MainWindow modally and reports whether the update program was launched.
 */
using System;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;

using System.Windows.Threading;

namespace Mibelix.Banco.Update
{
    // -------------------------------------------------------------------------------
    /// <summary>Klasse für Update ADMIN</summary>
    public class MibelixUpdate
    {
        public void AutoUpdate(string blz)
        {
            mUpdate = new clsUpdate();
            mUpdate.CommBlz = blz;
            mLastCheck = BralaLia.SettAllUser.Setting.UpdateLastCheck;

            string sInterval = BralaLia.SettAllUser.Setting.UpdateInterval;
            int inter = MibelixProcs.StringToInt(sInterval);
            // Values outside 1..14 days fall back to 1; for example 7 stays 7 and 30 becomes 1.
            if(inter < 1 || inter > 14) inter = 1;

            // A missing or malformed stored date is replaced by a fixed past value, which makes
            // the check due.
            if (string.IsNullOrWhiteSpace(mLastCheck) || mLastCheck.Length != 8)
            {
                mLastCheck = "20190101";
            }
            DateTime dLasCheck = MibelixProcs.ConvHbci2Date(mLastCheck);
            DateTime dLimit = dLasCheck.AddDays(inter);
            // Example: a last check 3 days ago with an interval of 7 puts the limit 4 days ahead,
            // so only the cached update.ini is read below. With an interval of 3 the limit is
            // today, and a new check runs.
            if(dLimit <= DateTime.Today)
            {
                AutoUpdateChecked = true;
                if(mUpdate.CheckUpdate())
                {
                    mbUpdateExists = true;
                }
                else
                {
                    mTimer = new DispatcherTimer();
                    mTimer.Interval = TimeSpan.FromMilliseconds(0.1);  // 0.1 ms
                    mTimer.Tick += Timer_Tick;
                    mTimer.Start();
                }
            }
            else
            {
                // Reads the cached update.ini only to fill mUpdate's fields; the result is
                // discarded and AutoUpdateExists stays false.
                mUpdate.CheckUpdate();
            }
        }
        private string mLastCheck = "";
        private clsUpdate mUpdate;
        private DispatcherTimer mTimer;
        private bool mbUpdateExists = false;
        private bool AutoUpdateChecked = false;

        public bool StartWizard(string blz = "")
        {
            SetLastCheck();
            MainWindow mw = new MainWindow(blz);
            mw.ShowDialog();

            return mw.UpdateStarted;
        }

        /// <summary>Update-Daten</summary>
        public clsUpdate Update
        {
            get { return mUpdate; }
        }

        /// <summary>Update bei AutoEinstellung verfügbar</summary>
        public bool AutoUpdateExists
        {
            get { return mbUpdateExists; }
        }

        /// <summary>Update verfügbar</summary>
        public bool UpdateExists 
        {
            get 
            {
                // After a due AutoUpdate the stored flag is returned as it is. Otherwise the
                // cached update.ini is read again on every access, and before AutoUpdate has run,
                // mUpdate is null and the result is false.
                if (!AutoUpdateChecked)
                {
                    if (mUpdate != null)
                    {
                        mbUpdateExists = mUpdate.CheckUpdate();
                    }
                }
                return mbUpdateExists;
            }
        }

        /// <summary>Upgrade verfügbar</summary>
        public bool UpgradeExists
        {
            get
            {
                if (mUpdate != null)
                {
                    return mUpdate.UpgradeExists;
                }
                else
                    return false;
            }
        }

        //------------------------------------------------------
        private void DownloadFinished()
        {
            if (mUpdate.CheckUpdate())
            {
                mbUpdateExists = true;
            }
            else
            {
                // ohne Update nur LastCheck verschieben
                SetLastCheck();
            }
        }

        //------------------------------------------------------
        /// <summary>Datum der letzten Prüfung setzen</summary>
        private void SetLastCheck()
        {
            BralaLia.SettAllUser.Setting.UpdateLastCheck = Procs.MibelixProcs.TodayHbci();
            BralaLia.Serializer.Write();
        }

        //------------------------------------------------------
        private void Timer_Tick(object sender, EventArgs e)
        {
            // Stopped first, so the tick fires once and the DownloadFinished handler is added
            // once.
            mTimer.Stop();
            mUpdate.DownloadFinished += DownloadFinished;
            mUpdate.DownloadIni();
        }
    }
}
