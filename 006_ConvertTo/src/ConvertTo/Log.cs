/*
 * Appends timestamped lines to one log file and deletes that file on request. Add and Clear each
 * resolve the path lazily into a shared static field on first use. The path is built from the
 * root-path setting plus Convert.log. Any exception in either method is swallowed, so logging
 * never reaches the caller.
 */
using Mibelix.Banco.Option;
using System;
using System.IO;

namespace ConvertTo
{
    public static class Log
    {
        /// <summary>
        /// Empty means not yet resolved; whichever of Add or Clear runs first fills it, and it is
        /// then reused.
        /// </summary>
        private static string mPathLog = "";

        public static string Logfile
        {
            get
            {
                return mPathLog;
            }
        }

        public static void Add(string Text)
        {
            try
            {
                if (String.IsNullOrEmpty(mPathLog))
                {
                    string s = BralaLia.GetSetting(BralaLia.mibelixSettings.mibelixPATHROOT);
                    // No separator is inserted, so the setting must already end with one for the
                    // log to land inside that folder.
                    mPathLog = s + @"Convert.log";
                }
                if (!String.IsNullOrEmpty(mPathLog))
                {
                    // Opens in append mode, which creates the file if it is absent.
                    using (StreamWriter writer = new StreamWriter(mPathLog, true))
                    {
                        writer.WriteLine(DateTime.Now.ToString() + ": " + Text);
                        writer.Close();
                    }
                }

            }
            catch
            {

            }
        }

        
        public static void Clear()
        {
            try
            {
                if (String.IsNullOrEmpty(mPathLog))
                {
                    string s = BralaLia.GetSetting(BralaLia.mibelixSettings.mibelixPATHROOT);
                    mPathLog = s + @"Convert.log";
                }
                if (!String.IsNullOrEmpty(mPathLog))
                {
                    // Deleting a missing file does not throw, and the next Add recreates the file.
                    File.Delete(mPathLog);
                }

            }
            catch
            {

            }
        }

    }




}
