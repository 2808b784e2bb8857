/*
 * Runs the program's update and upgrade checks around one MibelixUpdate instance held in a static
 * field. StartCheckAutoUpdate creates it and runs the silent check. UpdateCheck later reads that
 * result, may open the update wizard, and then passes to CheckUpgrade, which may open the upgrade
 * wizard. ShowUpdate and ShowUpgrade are button paths that create the instance on demand and close
 * the main window when a wizard returns true. Static flags limit repeat offers within one run, and
 * a stored date throttles the upgrade prompt across runs.
 */
using Mibelix.Banco.Update;
using System;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe
{
    static class clsUpdate
    {
        /// <summary>
        /// Shared instance. It is null until StartCheckAutoUpdate or a button path creates it, and
        /// UpdateCheck, Version and CheckUpgrade use it without a null check.
        /// </summary>
        static MibelixUpdate mUpdate;
        /// <summary>
        /// Prüfung startet ohne Dialog
        /// wenn Update gefunden: -> Wizard-Auto-Update
        /// </summary>
        public static void StartCheckAutoUpdate()
        {
            // Replaces any existing instance, so state from an earlier check is dropped.
            mUpdate = new MibelixUpdate();
            // An empty BLZ is passed on when no communication object exists.
            string Blz = "";
            if (Global.Comm != null)
            {
                Blz = Global.Comm.User.BLZ;
            }
            mUpdate.AutoUpdate(Blz);
        }
        /// <summary>
        /// Prüfung die mit Button gestartet wird
        /// </summary>
        public static bool ShowUpdate()
        {
            // Reuses the instance from the automatic check if one exists.
            if (mUpdate == null) mUpdate = new MibelixUpdate();

            string Blz = "";
            if (Global.Comm != null)
            {
                Blz = Global.Comm.User.BLZ;
            }
            if(mUpdate.StartWizard(Blz))
            {
                // A true result from the wizard means the program closes for the update.
                Global.MainWin.CloseByUpdate();
                return true;
            }
            else return false;
        }
        /// <summary>
        /// Prüfung die mit Button gestartet wird
        /// </summary>
        public static bool ShowUpgrade()
        {
            if (mUpdate == null)
                mUpdate = new MibelixUpdate();
            if (mUpdate.Update.Upgrade.StartWizard())
            {
                Global.MainWin.CloseByUpdate();
                return true;
            }
            else return false;
        }


        /// <summary>
        /// Once a wizard has been offered, its flag is cleared, so later calls in the same run skip
        /// it.
        /// </summary>
        static bool UpdateShow = true;
        static bool UpgradeShow = true;

        public static bool UpdateExists
        {
            get
            {
                // Reports false until an instance exists.
                if (mUpdate != null) return mUpdate.UpdateExists;
                else return false;
            }
        }

        public static bool UpdateCheck(bool Programmende)
        {
            // mUpdate is set at the start by StartCheckAutoUpdate (MainWindow.Window_Loaded).
            Log.Add("AutoUpdateExists = " + mUpdate.AutoUpdateExists.ToString());
            // Prüfung auf Updates
            string Blz = "";
            if (Global.Comm != null)
            {
                Blz = Global.Comm.User.BLZ;
            }

            bool ShowUpdate = false;
            // True only when the call's timing matches the UpdateBeimBeenden setting. With the
            // setting on, the update is offered only at program end; with it off, it is offered
            // only on calls that are not at program end.
            ShowUpdate = (Programmende && Mibelix.Banco.Option.BralaLia.SettAllUser.Flag.UpdateBeimBeenden
                                || ((!Programmende) && (!Mibelix.Banco.Option.BralaLia.SettAllUser.Flag.UpdateBeimBeenden)));

            if(ShowUpdate)
            {
                // Even when the timing fits, the update is not offered again once the flag is
                // cleared.
                ShowUpdate = UpdateShow;
            }

            if (ShowUpdate && mUpdate.AutoUpdateExists)
            {
                Log.Add("UpdateExists");

                // Cleared before the wizard opens, so declining it does not lead to a repeat
                // offer.
                UpdateShow = false;

                Log.Add("ShowWizard für BLZ " + Blz);

                if (mUpdate.StartWizard(Blz))
                {
                    Log.Add("UpdateExists -> EXIT");
                    App.Current.Shutdown();
                    return true;
                }
                else
                {
                    if (!Programmende && Mibelix.Banco.Option.BralaLia.SettAllUser.Flag.UpdateBeimBeenden)
                    {
                        UpdateShow = true;
                    }
                }
            }

            // Reached whenever the update wizard did not shut the application down.
            return CheckUpgrade(Blz);
        }

        public static string Version
        {
            get
            {
                // Requires an existing instance.
                return mUpdate.Update.Version;
            }
        }

        public static bool UpgradeExists = false;

        public static string UpgradeVersion = "";
        public static string UpgradeText
        {
            get
            {
                return "Neue Version " + UpgradeVersion + " verfügbar";
            }
        }
        /// <summary>
        /// Stays 0 unless the upgrade date lies 1 to 4999 days before today.
        /// </summary>
        public static int UpgradeTage = 0;

        private static bool CheckUpgrade(string blz)
        {
            // Refreshed on each call. UpgradeVersion keeps its earlier value when no upgrade
            // exists.
            UpgradeExists = mUpdate.UpgradeExists;
            if(UpgradeExists)
            {
                UpgradeVersion = mUpdate.Update.NewVersion;
            }

            if (UpgradeShow && UpgradeExists)
            {
                Log.Add("UpgradeExists: " + mUpdate.Update.NewVersion);

                UpgradeShow = false;

                Log.Add("ShowWizard für BLZ " + blz);

                // Only an 8-character date string is converted; any other value leaves UpgradeTage
                // unchanged.
                if (mUpdate.Update.Upgrade.Datum != null && mUpdate.Update.Upgrade.Datum.Length == 8)
                {
                    DateTime Datum = MibelixProcs.ConvHbci2Date(mUpdate.Update.Upgrade.Datum);
                    if (Datum > DateTime.MinValue && Datum < DateTime.Today)
                    {
                        // A date 10 days before today gives Tage = 10.
                        int Tage = (DateTime.Today - Datum).Days;
                        Log.Add("Tage = " + Tage.ToString());
                        if (Tage > 0 && Tage < 5000)
                        {
                            UpgradeTage = Tage;
                        }
                    }
                }

                bool ShowUpgrade = true;
                string LastShow = Mibelix.Banco.Option.BralaLia.SettAllUser.Setting.UpgradeLastShow;
                // Without a valid stored date, the prompt is shown.
                if (!string.IsNullOrEmpty(LastShow) && LastShow.Length == 8)
                {
                    DateTime LastTime = MibelixProcs.ConvHbci2Date(LastShow);
                    int WaitForShow = Mibelix.Banco.Option.BralaLia.SettAllUser.Setting.ShowUpgrade;
                    // With a stored date, a setting of 0 suppresses the prompt.
                    if (WaitForShow == 0)
                    {
                        ShowUpgrade = false;
                    }
                    else
                    {
                        // The setting counts weeks, and values outside 2 to 20 fall back to 2.
                        if (WaitForShow < 2 || WaitForShow > 20)
                        {
                            WaitForShow = 2;
                        }
                        // With 3 weeks and the last prompt shown 14 days ago, 21 days have not yet
                        // passed, so the prompt stays hidden.
                        if (LastTime.AddDays(WaitForShow * 7) > DateTime.Today)
                        {
                            ShowUpgrade = false;
                        }
                    }
                }                

                if (ShowUpgrade)
                {
                    // Stored before the wizard opens, so the waiting period runs from this offer
                    // even if it is declined.
                    Mibelix.Banco.Option.BralaLia.SettAllUser.Setting.UpgradeLastShow = MibelixProcs.TodayHbci();
                    if (mUpdate.Update.Upgrade.StartWizard())
                    {
                        Log.Add("UpdateExists -> EXIT");
                        App.Current.Shutdown();
                        return true;
                    }
                }
            }

            // Also reached when the prompt is suppressed or the upgrade wizard returns false.
            return false;
        }
    }
}
