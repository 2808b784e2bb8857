/*
 * Holds shared client state and a logging facility. Global keeps the paths, the database
 * connection and the logging flags, and raises UI events (action, status, progress, last row, PIN
 * prompt) for a front end to subscribe to. Each Show helper writes to Log first and fires its
 * event only when a handler is attached. Log keeps timestamped lines in an in-memory buffer and
 * also appends them to a file once Global.DebugLog is on and PathLog is set. Global.Init reads
 * that path and the extended-log and parser-log flags from the BralaLia settings.
 */
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.IO;
using System;

using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;



namespace Mibelix.Banco.NetClient
{

    static class Global
    {
        public static string PathBanCoRoot = "";
        public static string PathLog = "";
        public static string PathAppData = "";
        public static string ProtokollVonDatum = "";
        public static string ProtokollBisDatum = "";
        /// <summary>
        /// Connection that clsPayPal uses for its order queries, deletes and transaction writes.
        /// </summary>
        public static Connection DbConn;
        public static bool DebugLog = false;
        public static bool ExtendedLog = false;
        public static bool ParserLog = false;
        public static bool SendSim = false;

        public delegate void AktionEventDel(string text);
        public delegate void StatusEventDel(string text);
        public delegate void ProgressEventDel(int prozent, string text);
        public delegate void ProgressLastRowDel(string text);
        /// <summary>
        /// The handler returns the PIN that was entered; GetPIN treats a null or empty return as a
        /// cancel.
        /// </summary>
        public delegate string GetPinEventDel(int bankId, string medium);

        public static event ProgressEventDel ProgressEvent;
        public static event ProgressLastRowDel ProgressLastRow;
        public static event AktionEventDel AktionEvent;
        public static event StatusEventDel StatusEvent;
        public static event GetPinEventDel GetPinEvent;

        /// <summary>
        /// Every Show helper logs before it raises the event, so with no subscriber only the log
        /// entry is written.
        /// </summary>
        public static void ShowAktion(string text)
        {
            Log.Add("Aktion: " + text);
            if (AktionEvent != null)
            {
                AktionEvent(text);
            }
        }

        public static void ShowStatus(string text)
        {
            Log.Add("Status: " + text);
            if (StatusEvent != null)
            {
                StatusEvent(text);
            }
        }

        public static void ShowProgress(string text)
        {
            Log.Add(text);
            if (ProgressEvent != null)
            {
                ProgressEvent(0, text);
            }
        }

        public static void ShowProgressLastRow(string text)
        {
            Log.Add(text);
            if (ProgressLastRow != null)
            {
                ProgressLastRow(text);
            }
        }

        /// <summary>
        /// Integer percentage of Progress over Requests, multiplied before dividing, e.g. 3 of 8
        /// gives 300 / 8 = 37.
        /// </summary>
        public static void ShowProgress(clsBanken Banken)
        {
            if (ProgressEvent != null)
            {
                ProgressEvent(100 * Banken.Progress / Banken.Requests, "");
            }
        }

        public static void ShowProgress(int prozent)
        {
            if (ProgressEvent != null)
            {
                ProgressEvent(prozent, "");
            }
        }

        /// <summary>
        /// Next key is the current column maximum plus one, e.g. a maximum of 41 gives 42.
        /// </summary>
        public static int GetNextID(string sKey, string sTabelle, Connection Db)
        {
            RecordSet R = new RecordSet();
            int Max = R.GetMax(sKey, sTabelle, Db);
            R = null;
            return Max + 1;
        }

        /// <summary>
        /// Turns on file logging only when it is not already on and a log path is configured. Each
        /// flag read is wrapped separately, so a failure only logs and leaves that flag false. The
        /// method returns true in every case.
        /// </summary>
        public static bool Init()
        {
            if (DebugLog == false)
            {
                PathLog = BralaLia.Setting.PathLogfile;
                if (!string.IsNullOrEmpty(PathLog))
                {
                    DebugLog = true;
                    Log.Add("");
                    Log.Add("_____________________________");
                    Log.Add("MibelixNet - Logging aktiviert");
                }
            }

            try
            {
                if (BralaLia.GetFlag(BralaLia.mibelixFlags.lFlagExtendedLog))
                {
                    Log.Add("  Trace + ExtendedLog aktivieren");
                    ExtendedLog = true;
                }
            }
            catch (Exception e)
            {
                Log.Add("Trace-FEHLER: " + e.ToString());
            };

            try
            {
                if (BralaLia.GetFlag(BralaLia.mibelixFlags.lFlagParserLog))
                {
                    Log.Add("  Parser-Protokoll aktivieren");
                    ParserLog = true;
                }
            }
            catch (Exception e)
            {
                Log.Add("Parser-Log-FEHLER: " + e.ToString());
            };

            return true;
        }

        /// <summary>
        /// A leading "\\" (UNC) or a colon as the second character (drive letter) counts as
        /// absolute, so "C:\x" gives false and "logs\a.txt" gives true; an empty string gives
        /// false.
        /// </summary>
        public static bool IsRelativePath(string sPath)
        {
            if (sPath == "") return false;
            if (sPath.Substring(0, 2) == @"\\") return false;
            if (sPath.Substring(1, 1) == ":") return false;
            return true;
        }

        #region x----------------------------------GetPIN

        /// <summary>
        /// Resolves the PIN in order: a PIN already on Bank is kept, then a stored one from
        /// SavePin, then the GetPinEvent prompt with a medium text chosen by Bank.Medium. It
        /// returns false only when the prompt comes back empty; with no subscriber it returns true
        /// even if the PIN is still empty.
        /// </summary>
        public static bool GetPIN(clsBankDaten Bank)
        {
            Log.Add("  Prüfe, ob PIN gespeichert");
            if (Bank.PIN.Length == 0)
            {
                Bank.PIN = SavePin.GetPin(Bank.BankID);
                if (Bank.PIN.Length == 0)
                {
                    if (GetPinEvent != null)
                    {
                        string Medium;
                        if (Bank.Medium == clsBankDaten.eMedium.Disk)
                        {
                            Medium = "EBICS mit Sicherheitsdatei";
                        }
                        else
                        {
                            Medium = "EBICS mit Chipkarte";
                        }
                        string returnPIN = GetPinEvent(Bank.BankID, Medium);
                        if (string.IsNullOrEmpty(returnPIN))
                        {
                            //Abgebrochen
                            return false;
                        }
                        else
                        {
                            Bank.PIN = returnPIN;
                        }
                    }
                }
            }
            return true;
        }

        #endregion
    }

    static class Log
    {
        /// <summary>
        /// Grows until Clear is called; GetLog returns the whole accumulated text.
        /// </summary>
        private static StringBuilder mLog = new StringBuilder();
        public static string Titel = null;

        public static void Add(string text)
        {
            // Every line goes into the buffer whatever DebugLog says; the file is opened in append
            // mode and closed again for each line.
            mLog.Append(DateTime.Now.ToString() + ": " + text + Environment.NewLine);
            if (Global.DebugLog)
            {
                if (Global.PathLog != null)
                    if (Global.PathLog.Length != 0)
                    {
                        try
                        {
                            using (StreamWriter sw2 = new StreamWriter(Global.PathLog, true))
                            {
                                sw2.WriteLine(DateTime.Now.ToString() + ": " + text);
                            }
                        }
                        catch (Exception )
                        {
                            // A failed file write is noted only in the memory buffer, so it does
                            // not reach the caller.
                            mLog.Append("Fehler beim Beschreiben des dauerhaften Protokolls");
                        }
                    }
            }
        }

        public static void AddNewLine()
        {
            mLog.Append(Environment.NewLine);
        }

        public static void AddParserLog()
        {
        }

        /// <summary>
        /// EBICS blocks go only into the memory buffer, framed by a header line with time and
        /// title, never to the file.
        /// </summary>
        public static void AddEbics(string Header, string Text)
        {
            try
            {
                mLog.Append("_______" + System.DateTime.Now.ToString() + " " + Header + " _______\r\n" + Text + "\r\n");
            }
            catch (Exception)
            {
            }
        }
        public static void Clear()
        {
            mLog.Clear();
        }

        public static string GetLog()
        {
            return mLog.ToString();
        }

        public static void ShowAktion(string Text)
        {
            Add(Text);
            Global.ShowAktion(Text);
        }

        /// <summary>
        /// After the event, pumps the WPF dispatcher so the window can repaint during long
        /// synchronous work.
        /// </summary>
        public static void ShowProgress(string Text)
        {
            Add(Text);
            Global.ShowProgress(Text);
            DoEvents();
        }

        /// <summary>
        /// Status text also passes through ShowProgress, so it appears as a progress line and gets
        /// the dispatcher pump as well.
        /// </summary>
        public static void ShowStatus(string Text)
        {
            ShowProgress(Text);
            Global.ShowStatus(Text);
        }

        public static void ShowProgressLastRow(string Text)
        {
            Add(Text);
            Global.ShowProgressLastRow(Text);
        }

        /// <summary>
        /// A synchronous Invoke of an empty action at Background priority returns only after the
        /// dispatcher has handled pending work of higher priority, such as rendering and input.
        /// Without a WPF Application it does nothing, and any exception is swallowed.
        /// </summary>
        static void DoEvents()
        {
            try
            {
                //WPF
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(
                      System.Windows.Threading.DispatcherPriority.Background,
                      new System.Threading.ThreadStart(() =>
                      {
                      }));
                }
            }
            catch
            {
            }

        }

    }
}
