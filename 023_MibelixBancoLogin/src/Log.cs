/*
 * Appends time-stamped lines to a log file in the settings folder and can delete that file.
 * Whichever of Add or ClearLog runs first builds the path and keeps it in a static field for later
 * calls. Both methods swallow every exception, so logging never fails the caller.
 */
using System;
using System.IO;

namespace Mibelix.Banco.Login
{
    public static class Log
    {
        private static string mPathLog = "";
        private const string LOGFILE = "Login.log";

        public static void Add(string Text)
        {
            try
            {
                // The file name is appended to the setting with no separator added, so the
                // setting's own ending decides the final path.
                if (string.IsNullOrEmpty(mPathLog))
                {
                    string path = Mibelix.Banco.Option.BralaLia.GetSetting(Mibelix.Banco.Option.BralaLia.mibelixSettings.SettingPath);
                    mPathLog = path + LOGFILE;
                }
                if (!string.IsNullOrEmpty(mPathLog))
                {
                    // Append mode creates the file if needed; each call opens and closes it, so no
                    // handle is held between entries.
                    using (StreamWriter sw = new StreamWriter(mPathLog, true))
                    {
                        sw.WriteLine(DateTime.Now.ToString() + ": " + Text);
                    }
                }
            }
            catch
            {
            }
        }

        public static void ClearLog()
        {
            try
            {
                if (string.IsNullOrEmpty(mPathLog))
                {
                    string path = Mibelix.Banco.Option.BralaLia.GetSetting(Mibelix.Banco.Option.BralaLia.mibelixSettings.SettingPath);
                    mPathLog = path + LOGFILE;
                }
                if (!string.IsNullOrEmpty(mPathLog))
                {
                    // A later Add recreates the file, since the cached path is kept.
                    File.Delete(mPathLog);
                }
            }
            catch
            {
            }
        }


    }
}
