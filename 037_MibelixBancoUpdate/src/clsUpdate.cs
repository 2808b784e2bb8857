/*
 * Holds the update description read from update.ini in the local update folder and compares it
 * with the installed date and version from the settings. CheckUpdate reports a newer update that
 * the installed version may take, and IsVersionToOld flags the opposite case. DownloadIni
 * refreshes update.ini in the background under a progress window and raises DownloadFinished on
 * completion or on error; callers then run CheckUpdate again. Reading the file also evaluates its
 * Upgrade section and fills Changes.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using System.IO;

using Mibelix.Banco.Option;
using Mibelix.Banco.Sockets;

namespace Mibelix.Banco.Update
{
    /// <summary>Update-Klasse</summary>
    public class clsUpdate
    {
        /// <summary>Info-Datei Update.ini</summary>
        private string UpdateIni
        {
            get
            {
                // Full path of the cached update.ini, which DownloadIni writes and ReadUpdateIni
                // reads.
                return UpdatePath + "update.ini";
            }
        }

        /// <summary>Datum der Update-Datei</summary>
        public string FileDate { get; set; }

        /// <summary>Listet der Updates</summary>
        public List<string> Changes
        {
            get
            {
                return mChanges;
            }
        }

        /// <summary>Info-Url</summary>
        public string InfoUrl { get; set; }

        /// <summary>Letztens installiertes Update-Datum</summary>
        private string mLocalDate { get; set; }

        /// <summary>Installierte Version</summary>
        private string mLocalVersion { get; set; }

        /// <summary>Minimale Programmversion für Update</summary>
        private string mMinVersion { get; set; }

        /// <summary>Datum des Updates</summary>
        private string mUpdateDate { get; set; }

        /// <summary>Update-Dateiname</summary>
        public string FileName { get; set; }

        /// <summary>Pfad für die Update programme</summary>
        public string UpdatePath 
        { 
            get 
            {
                // Computed once and cached: the appended folder name makes the value non-empty, so
                // later changes to the setting are not picked up.
                if(string.IsNullOrEmpty(mUpdatePath))
                {
                    mUpdatePath = BralaLia.GetSetting(Option.BralaLia.mibelixSettings.UpdatePath) + @"Update\";
                }
                return mUpdatePath;
            }
        }

        /// <summary>Version</summary>
        public string Version { get; set; }

        /// <summary>Downloadgröße</summary>
        public string Size { get; set; }

        private string mUpdatePath;

        public bool UpgradeExists { get; set; } = false;
        public string NewVersion { get; set; } = "";
        public MibelixUpgrade Upgrade = null;
        public string CommBlz { get; set; } = "";
        private List<string> mChanges = new List<string>();

        public bool CheckUpdate()
        {
            mLocalDate = BralaLia.GetSetting(BralaLia.mibelixSettings.Date);
            mLocalVersion = BralaLia.GetSetting(BralaLia.mibelixSettings.Version);
            // ReadUpdateIni returns true in every case, so the result depends only on
            // IsUpdateAvailable.
            if (ReadUpdateIni())
            {
                return IsUpdateAvailable();
            }
            return false;
        }

        private bool IsUpdateAvailable()
        {
            // Both tests call string.Compare on the stored strings. The update date must sort
            // after the local date, and the local version must not sort before MinVersion; with
            // equal dates nothing is offered.
            if (string.Compare(mUpdateDate, mLocalDate) > 0 && string.Compare(mLocalVersion, mMinVersion) >= 0)
            {
                return true;
            }
            return false;
        }

        public bool IsVersionToOld
        {
            get
            {
                // Same date test as IsUpdateAvailable, but true when the local version sorts below
                // MinVersion, so for a newer update exactly one of the two is true.
                if (string.Compare(mUpdateDate, mLocalDate) > 0 && string.Compare(mLocalVersion, mMinVersion) < 0)
                {
                    return true;
                }
                return false;
            }
        }

        //------------------------------------------------------
        public bool ReadUpdateIni()
        {
            string iniFile = UpdateIni;
            string section = "Update";
            // Runs first, so UpgradeExists, NewVersion and Upgrade come from the same file as the
            // Update section values.
            CheckUpgradeExists(iniFile);
            mUpdateDate = clsINIFile.ReadIniValue(iniFile, section, "Date");
            mMinVersion = clsINIFile.ReadIniValue(iniFile, section, "MinVersion");
            InfoUrl = clsINIFile.ReadIniValue(iniFile, section, "InfoURL");
            Version = clsINIFile.ReadIniValue(iniFile, section, "Version");
            FileName = clsINIFile.ReadIniValue(iniFile, section, "FileName");
            Size = clsINIFile.ReadIniValue(iniFile, section, "Size");
            FileDate = clsINIFile.ReadIniValue(iniFile, section, "FileDate");

            mChanges.Clear();
            string c = clsINIFile.ReadIniValue(iniFile, section, "Changes");
            string c2 = clsINIFile.ReadIniValue(iniFile, section, "Changes2");
            if (!string.IsNullOrEmpty(c2))
            {
                // Changes2 is appended with no separator. For example, Changes A\B and Changes2 \C
                // give the entries A, B and C, while A and B give a single entry AB.
                c += c2;
            }
            string[] c1 = c.Split('\\');
            if (c1.Length > 0)
            {
                for (int i = 0; i < c1.Length; i++)
                {
                    mChanges.Add(c1[i]);
                }
            }
            return true;
        }

        public event DownloadFinishedHandler DownloadFinished;
        public delegate void DownloadFinishedHandler();
        private MibelixProgress mProgress = null;
        private MibelixSocket mSocket = null;
        /// <summary>
        /// Starts an asynchronous download and returns true at once; the outcome arrives through
        /// DownloadFinished. An open progress window is reused, while each call creates a new
        /// socket with the proxy settings.
        /// </summary>
        public bool DownloadIni()
        {
            Log.Add("DownloadIni");
            Log.Add("CheckUpdatePath");
            CheckUpdatePath();
                if (mProgress == null) mProgress = new MibelixProgress("Update-Prüfung", "Update-Info herunterladen");
                mProgress.Cancel += MProgress_Cancel;
                mSocket = new Mibelix.Banco.Sockets.MibelixSocket();
                BralaLia.SetProxy(mSocket);
                mSocket.Progress += mSocket_Progress;
                mSocket.Complete += mSocket_Complete;
                mSocket.OnError += mSocket_OnError;
                Log.Add("Download");
                mSocket.Download("https://www.updates.example/Update/Update10/update.ini", UpdateIni);
            return true;
        }

        private void mSocket_OnError(int code, string description, string source)
        {
            try
            {
                // The close goes through the progress window's own dispatcher, so it runs on the
                // thread that owns the window wherever this event is raised.
                mProgress.Dispatcher.Invoke(new System.Action(() =>
                {
                    mProgress.Close();
                }), System.Windows.Threading.DispatcherPriority.Normal);
            }
            catch (Exception)
            {
                throw;
            }
            mProgress = null;
            mSocket = null;
            MessageBox.Show("Fehler bei der Update-Prüfung:\n\n" + description, "Update-Prüfung", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            // DownloadFinished is raised on errors as well, so subscribers re-read whatever
            // update.ini is on disk rather than a guaranteed fresh copy.
            if (DownloadFinished != null) DownloadFinished();
        }

        private void mSocket_Complete()
        {
            mProgress.Dispatcher.Invoke(new System.Action(() =>
            {
                mProgress.Close();
            }), System.Windows.Threading.DispatcherPriority.Normal);

            mProgress = null;
            mSocket = null;
            if (DownloadFinished != null) DownloadFinished();
        }

        private void mSocket_Progress(int percent)
        {
            // Progress events are ignored once Complete or OnError has cleared mProgress.
            if (mProgress != null)
            {
                mProgress.Progress = percent;
            }
        }

        private void MProgress_Cancel()
        {
            // Cancelling does nothing once the socket reference has been cleared.
            if (mSocket != null) mSocket.CancelDownload();
        }

        /// <summary>Prüfen ob ein Upgrade vorliegt</summary>
        /// <param name="iniFile">Inifile</param>
        private void CheckUpgradeExists(string iniFile)
        {
            // An empty NewVersion clears UpgradeExists; otherwise a new MibelixUpgrade reads the
            // same file with CommBlz, and UpgradeExists is set to true only when that read
            // succeeds.
            NewVersion = clsINIFile.ReadIniValue(iniFile, "Upgrade", "NewVersion");
            if (string.IsNullOrEmpty(NewVersion))
            {
                UpgradeExists = false;
            }
            else
            {
                Upgrade = new MibelixUpgrade();
                if (Upgrade.ReadIni(iniFile, CommBlz))
                {
                    UpgradeExists = true;
                }
            }
        }

        private void CheckUpdatePath()
        {
            // Creates the update folder before the download writes update.ini into it.
            if(!Directory.Exists(UpdatePath))
            {
                Directory.CreateDirectory(UpdatePath);
            }
        }
    }
}
