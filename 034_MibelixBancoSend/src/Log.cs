using Mibelix.Banco.Option;
using System;
using System.IO;
using System.Text;
using Mibelix.Utilities;

namespace Mibelix.Banco.Send
{
    /// <summary>
    /// Klasse zur Darstellung des Protokolls im Sendefenster und Erstellung des Sendelogs
    /// </summary>
    static class Log
    {
        /// <summary>
        /// Heading for the current admin action. It is only set here and is not read in this class.
        /// </summary>
        public static string Titel;

        /// <summary>
        /// Three buffers: mLog collects the dialog logs, mOut holds the messages shown in the send
        /// window, and mSnd holds internal entries since the last dialog log. GetLog joins them in
        /// the order mLog, mSnd, mOut.
        /// </summary>
        private static StringBuilder mLog = new StringBuilder();
        private static StringBuilder mOut = new StringBuilder();
        private static StringBuilder mSnd = new StringBuilder();

        /// <summary>
        /// Writes to memory and, when a file name is set, to the permanent log file as well. Any
        /// exception, including a file write failure, is swallowed, so logging never stops the
        /// send.
        /// </summary>
        private static void Append(string text)
        {
            try
            {
                mSnd.Append(text);
                if (!String.IsNullOrEmpty(Global.LogFileName))
                {
                    File.AppendAllText(Global.LogFileName, text);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Fügt einen Text mit Zeitstempel ans Sendelog an 
        /// </summary>
        /// <param name="text">Dieser Text wird dem Log angefügt</param>
        public static void Add(string text)
        {
            Append(DateTime.Now.ToString() + ": " + text + Environment.NewLine);
        }

        /// <summary>
        /// Fügt einen Text ohne Zeitstempel ans Sendelog an 
        /// </summary>
        /// <param name="text">Dieser Text wird dem Log angefügt</param>
        public static void AddWithoutDate(string text)
        {
            Append(text + Environment.NewLine);
        }

        /// <summary>
        /// Fügt einen Zeilenwechsel zum Sendelog hinzu
        /// </summary>
        public static void AddNewLine()
        {
            Append(Environment.NewLine);
        }

        /// <summary>
        /// Ergänzt das Sendelog um das Parser-Protokoll, 
        /// wenn dieses wegen eines Fehlers oder weil es per Option angefordert wurde, vorhanden ist
        /// </summary>
        public static void AddParserLog()
        {
            // The error state is always recorded. The full parser log is added only on error or
            // when the option flag is set.
            Add("Parser.HasError = " + Parser.Logger.HasError.ToString());
            if (BralaLia.Flag.ParserLog || Parser.Logger.HasError)
            {
                Append(Environment.NewLine);
                Append("_________________Parser-Protokoll______________" + Environment.NewLine);
                Append(Parser.Logger.Log);
                Append(Environment.NewLine);
            }
        }

        /// <summary>
        /// Löscht den Inhalt im Protokoll im Sendefenster
        /// </summary>
        public static void Clear()
        {
            mLog.Clear();
            mOut.Clear();

            // Clear writes fresh headings into both buffers at once, so the send window text and
            // the internal log each start with their own section title.
            mOut.Append(Environment.NewLine + Environment.NewLine);
            mOut.Append("__________________________________________________________" + Environment.NewLine + Environment.NewLine);
            mOut.Append("  Sendemeldungen" + Environment.NewLine);
            mOut.Append("__________________________________________________________" + Environment.NewLine + Environment.NewLine);

            // Clear leaves the permanent log file as it is. The new heading is appended to it
            // through Append.
            mSnd.Clear();
            Append(Environment.NewLine + Environment.NewLine);
            Append("__________________________________________________________" + Environment.NewLine + Environment.NewLine);
            Append(" Internes Sende-Log" + Environment.NewLine);
            Append("__________________________________________________________" + Environment.NewLine + Environment.NewLine);
        }

        /// <summary>
        /// Gibt das Sendelog zurück
        /// </summary>
        /// <returns>Das Sendelog (mLog + mSnd + mOut)</returns>
        public static string GetLog()
        {
            string th = "";
            try
            {
                // A failing Windows version query must not block the log. The exception text is
                // used as the header line instead.
                th = MelvoVel.clsWinVersion.Name;
            }
            catch (Exception ex)
            {
                th = ex.ToString();
            }

            if (BralaLia.IsUSBVersion)
            {
                th = th + Environment.NewLine + "USB-Version";
            }

            // mSnd only holds entries since the last HbciLogAdd, because earlier entries have
            // already moved into mLog.
            return th + Environment.NewLine + Environment.NewLine +
                    mLog.ToString() + Environment.NewLine + Environment.NewLine +
                    mSnd.ToString() + Environment.NewLine + mOut.ToString();
        }

        /// <summary>
        /// fügt die Meldungen aus mOut an das aktuelle Sendelog
        /// </summary>
        /// <param name="text">Hinzuzufügender Text</param>
        public static void Out(string text)
        {
            if (Global.frmConn != null)
            {
                Global.frmConn.AppendText(text);
            }

            // Unlike Append, a file write error is noted in the window log here. The text is
            // appended without a line break.
            mOut.Append(DateTime.Now.ToString() + ": " + text + Environment.NewLine);
            if (!String.IsNullOrEmpty(Global.LogFileName))
            {
                try
                {
                    // The "Out: " prefix separates window messages from internal entries in the
                    // permanent file. Those file entries get no timestamp.
                    File.AppendAllText(Global.LogFileName, "Out: " + text + Environment.NewLine);
                }
                catch (Exception) 
                {
                    mOut.Append("Fehler beim Beschreiben des dauerhaften Protokolls");
                }
            }
        }

        /// <summary>
        /// Aktualisiert das Sendefenster
        /// </summary>
        public static void Refresh()
        {
            if (Global.frmConn != null)
            {
                Global.frmConn.Refresh();
            }
        }

        /// <summary>
        /// Setzt das Label für die Bezeichnung laufender Sendevorgänge
        /// im Sendefenster 
        /// </summary>
        /// <param name="text">Der einzusetzende Text</param>
        public static void Aktion(string text)
        {
            if (Global.frmConn != null)
            {
                Global.frmConn.SetAktionText(text);
            }
        }

        /// <summary>
        /// Fügt ans interne Log den Bankname sowie die Liste der angesprochenen
        /// Konten an sowie einige Trennungszeichen
        /// </summary>
        /// <param name="bank">Die anzusprechende Bank</param>
        public static void NextBank(clsBank bank)
        {
            Append(Environment.NewLine + Environment.NewLine);
            Append("__________________________________________________________" + Environment.NewLine + Environment.NewLine);
            Append(" Internes Sende-Log für" + Environment.NewLine);
            Append(" " + bank.BankName + Environment.NewLine);
            Append(" Konten: " + bank.KontoListe + Environment.NewLine);
            Append("__________________________________________________________" + Environment.NewLine + Environment.NewLine);
        }

        /// <summary>
        /// Fügt ans Protokoll im Sendefenster eine weitere Zeile mit einem
        /// beigefügten Zeitstempel an
        /// </summary>
        /// <param name="text">Text, der der letzten Zeile angefügt werden soll</param>
        public static void SetTextLastRow(string text)
        {
            if (Global.frmConn != null)
            {
                Global.frmConn.SetTextLastRow(text);
            }
            mOut.Append(DateTime.Now.ToString() + ": " + text + Environment.NewLine);
        }

        /// <summary>
        /// Setzt die Statuszeile auf den übergebenen Text zurück, löscht also 
        /// den vorher dort enthaltenen Statustext
        /// </summary>
        /// <param name="text">Der Text, der in die Statuszeile gesetzt werden soll</param>
        public static void Status(string text)
        {
            if (Global.frmConn != null)
            {
                Global.frmConn.SetStatusText(text);
            }
        }

        /// <summary>
        /// Fügt einen Hbci-Logeintrag beim Sendelog an
        /// </summary>
        /// <param name="log">Hinzuzufügender Text</param>
        public static void HbciLogAdd(string log)
        {
            try
            {
                // The dialog log goes in first and the internal entries collected so far follow
                // it. mSnd is then emptied so GetLog does not output it twice.
                mLog.Append(log + Environment.NewLine + Environment.NewLine);
                SendLogAdd();
                mSnd.Clear();
            }
            catch (Exception ex)
            {
                mLog.Append(" Exception bei Log.HbciLogAdd: " + ex.ToString());
            }
        }

        /// <summary>
        /// fügt zusätzliche interne Protokollmeldungen in eine mLog an
        /// </summary>
        private static void SendLogAdd()
        {
            if ((mSnd != null) && (mSnd.Length > 0))
            {
                mLog.Append(mSnd.ToString() + Environment.NewLine + Environment.NewLine);
            }
        }

        /// <summary>
        /// Format für im Sendefenster denkwürdige Meldungen
        /// </summary>
        /// <param name="text">Der anzuzeigende Text</param>
        public static void CommAktion(string text = "")
        {
            Out("_______________________________________________________");
            if (!string.IsNullOrEmpty(text))
            {
                Out(text);
                Aktion(text);
            }
        }
        
        /// <summary>
        /// Machte die Anzeige im Sendefenster zur Bankabfrage
        /// </summary>
        /// <param name="BankName">
        /// Name des Kreditinstitutes
        /// </param>
        public static void zeigeBankAktion(string BankName)
        {
            string sIns = BankName.Trim();
            // Names longer than 39 characters are cut to 38 characters and given "..". For
            // example, 45 characters become 38 + 2 = 40 characters.
            if (sIns.Length > 39) sIns = sIns.Substring(0, 38) + "..";
            Aktion("Aufträge an " + sIns + " senden");
            Out("_______________________________________________________");
            Out("Aufträge an " + sIns + " senden");
        }
    }
}
