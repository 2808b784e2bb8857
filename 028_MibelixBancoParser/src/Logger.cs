/*
 * Collects parser diagnostics in one static, process-wide text buffer. CheckIfLog starts a fresh
 * buffer and decides whether timestamped WriteLog entries are kept: either the caller forces it or
 * the ParserLog flag from BralaLia.Flag is set. Log exposes the text, and HasError is a shared
 * flag that callers set and read.
 */
using System;
using System.Text;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Parser
{
    public static class Logger
    {
        static StringBuilder sbLog = new StringBuilder();
        static bool _HasError = false;
        static bool bLog = false;

        public static void Clear()
        {
            sbLog = new StringBuilder();
            sbLog.Capacity = 200000;
            _HasError = false;
                
        }

        public static bool HasError 
        {
            get{return _HasError;} 
            set{_HasError=value;} 
        }

        public static string Log
        {
            get { return sbLog.ToString(); }
            // Assigning appends the value plus a newline instead of replacing the buffer.
            set { sbLog.Append(value + System.Environment.NewLine); }
        }

        public static void WriteLog(string sText, bool bDoWriteLog = false)
        {
            if (bLog || bDoWriteLog)
            {
                sbLog.Append(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss: ") + sText + "\r\n");
            }
        }

        public static void CheckIfLog(bool bTurnOn = false)
        {
            sbLog = new StringBuilder();
            _HasError = bTurnOn;
            if (bTurnOn)   bLog = true;  else bLog = BralaLia.Flag.ParserLog;

        }
    }
}
