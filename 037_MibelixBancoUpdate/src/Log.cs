/*
 * Writes timestamped lines to the file in PathLog, opening and closing it on each call; StartLog
 * truncates the file and Add appends to it. While PathLog is null or empty, both calls write
 * nothing.
 */
using System;
using System.IO;

namespace Mibelix.Banco.Update
{
    public static class Log
    {
        public static string PathLog = "";
        public static void Add(string Text)
        {
            if (PathLog != null && PathLog.Length > 0)
            {
                using (StreamWriter sw = new StreamWriter(PathLog, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + ": " + Text);
                }
            }
        }

        public static void StartLog(string Text)
        {
            if (PathLog != null && PathLog.Length > 0)
            {
                using (StreamWriter sw = new StreamWriter(PathLog, false))
                {
                    sw.WriteLine(DateTime.Now.ToString() + ": " + Text);
                }
            }
        }
    }
}
