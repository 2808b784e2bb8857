/*
 * Collects a run's log text in two static buffers shared by the whole process: the main log takes
 * timestamped or plain lines, and a second section only gets the heading that Clear writes. GetLog
 * joins both with blank lines between them. Clear has to run at the start of each run, because
 * nothing else resets the buffers.
 */
using System;
using System.Text;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Scraping
{
    static class Log
    {
        static private StringBuilder mLog = new StringBuilder();
        static private StringBuilder mOut = new StringBuilder();

        static public string Titel;

        static public void Add(string text)
        {
            // The timestamp is DateTime.Now in the current culture's default format.
            mLog.Append(DateTime.Now.ToString() + ": " + text +  Environment.NewLine);
        }
        static public void AddWithoutDatum(string text)
        {
            mLog.Append(text + Environment.NewLine);
        }
        static public void AddSeparator()
        {
            mLog.Append(Environment.NewLine);
        }
        static public void Clear()
        {
            mLog.Clear();
            mOut.Clear();
            mLog.Append("__________________________________________________" + Environment.NewLine);
            mLog.Append("________________  MelvoVel Log  ____________________" + Environment.NewLine + Environment.NewLine);
            mOut.Append("__________________________________________________" + Environment.NewLine);
            mOut.Append("_______________Sendemeldungen_____________________" + Environment.NewLine + Environment.NewLine);
        }
        static public string GetLog()
        {
            return mLog.ToString() + Environment.NewLine + Environment.NewLine + mOut.ToString();
        }
    }
}
