using System;
using System.Text;

namespace Mibelix.Banco.Comm
{
    /// <summary>
    /// Protokoll der Freischaltung: Add schreibt in das Protokoll dieser Sitzung (ClearLog leert es
    /// beim Anlegen von MibelixComm), SetLog merkt die Zeile zusätzlich dauerhaft; der dauerhafte
    /// Teil wird von LicFile mit der Lizenzdatei gespeichert und geladen, Clear leert ihn.
    /// </summary>
    internal static class Log
    {
        private static StringBuilder mLog = new StringBuilder();
        private static StringBuilder mGespeichert = new StringBuilder();

        public static void Add(string text)
        {
            lock (mLog)
            {
                mLog.Append(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " " + text + Environment.NewLine);
            }
        }

        public static void SetLog(string text)
        {
            Add(text);
            lock (mLog)
            {
                mGespeichert.Append(DateTime.Now.ToString("dd.MM.yyyy") + " " + text + Environment.NewLine);
            }
        }

        public static void ClearLog()
        {
            lock (mLog)
            {
                mLog.Clear();
            }
        }

        public static void Clear()
        {
            lock (mLog)
            {
                mGespeichert.Clear();
            }
        }

        /// <summary>
        /// Dauerhaftes Protokoll, danach das Protokoll dieser Sitzung.
        /// </summary>
        public static string GetLog()
        {
            lock (mLog)
            {
                return mGespeichert.ToString() + mLog.ToString();
            }
        }

        /// <summary>
        /// Der dauerhafte Teil, so wie LicFile ihn speichert.
        /// </summary>
        internal static string Gespeichert
        {
            get { lock (mLog) { return mGespeichert.ToString(); } }
            set { lock (mLog) { mGespeichert.Clear(); mGespeichert.Append(value ?? ""); } }
        }
    }
}
