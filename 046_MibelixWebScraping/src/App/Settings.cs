/*
 * Run settings of a scraping job: control and result file paths, program and version selection,
 * the route to run, flags for the web view window, timing values in milliseconds and window
 * placement. Debug mode is derived from ExecutionMode rather than stored. A group of read-only
 * flags tests ControlFilePath for fixed substrings, so later code can tell which control file is
 * in use. Each flag returns false instead of throwing when the path is null.
 */
using System;
using System.Diagnostics;
using System.Drawing;

namespace Mibelix.WebScraping.App
{
    public class Settings
    {
        public string ControlFilePath { get; set; } = "";

        public string ResultFilePath { get; set; } = "";

        public MibelixProgram MibelixProgram { get; set; } = MibelixProgram.NotSet;

        public BanCoVersion BanCoVersion { get; set; } = BanCoVersion.BanCo9;

        public string ControlRoute { get; set; } = AppConst.DefaultRoute;

        public bool IsWebViewFormVisible { get; set; } = false;

        public bool IsWebViewReadOnly { get; set; } = true;

        public bool IsWebViewReadOnlyInfoVisible { get; set; } = true;

        public bool IsProgressInfoVisible { get; set; } = false;

        public bool IsDevToolsWindowVisible { get; set; } = false;

        /// <summary>
        /// True only when ExecutionMode is Debug; change ExecutionMode to change it.
        /// </summary>
        internal bool IsDebugMode => ExecutionMode == ExecutionMode.Debug;

        internal DataFormat DataFormat { get; set; } = DataFormat.Html;

        internal ExecutionMode ExecutionMode { get; set; } = ExecutionMode.Standard;

        public int ExecutionDelay { get; set; } = 1000; // Verzögerung der Verarbeitung im Millisekunden

        public int InputDelay { get; set; } = 250; // Verzögerung bei der Eingabe im Millisekunden

        public int ActionTimeout { get; set; } = 10000; // TimeOut eine Aktion im Millisekunden

        public bool IsOneStepExecution { get; set; } = false;

        public bool IsJavascriptConsoleLogEnabled { get; set; } = false;

        /// <summary>
        /// A null location or size means no placement has been stored. DebuggerBrowsable hides
        /// these backing fields, so only the properties show in the debugger.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Point? _webViewFormLocation = null;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Size? _webViewFormSize = null;

        public Point? WebViewFormLocation { get => _webViewFormLocation; set => _webViewFormLocation = value; }

        public Size? WebViewFormSize { get => _webViewFormSize; set => _webViewFormSize = value; }

        public bool IsWebViewFormTopMost { get; set; } = false;

        /// <summary>
        /// String.Contains compares ordinally and with case sensitivity, so the path must hold this
        /// exact substring. A null path raises an exception that the catch turns into false.
        /// </summary>
        public bool IsBarclaysTagesgeld
        {
            get
            {
                try
                {
                    return ControlFilePath.Contains("20130601");
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public bool IsVWFS
        {
            get
            {
                try
                {
                    return ControlFilePath.Contains("27020000");
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public bool IsMilesAndMore
        {
            get
            {
                try
                {
                    return ControlFilePath.Contains("90002000");
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// True for any of four substrings, two of them lowercase words. The second substring is
        /// the one the next property tests alone, so both flags are true for such a path.
        /// </summary>
        public bool IsSantander
        {
            get
            {
                try
                {
                    return ControlFilePath.Contains("50033300") || ControlFilePath.Contains("50033302") || ControlFilePath.Contains("santander") || ControlFilePath.Contains("openbank");
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public bool IsSantanderKreditkarte
        {
            get
            {
                try
                {
                    return ControlFilePath.Contains("50033302");
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Either the fixed digit string or the lowercase word in the path sets the flag; the flags
        /// below follow the same pattern.
        /// </summary>
        public bool IsN26
        {
            get
            {
                try
                {
                    return ControlFilePath.Contains("10011001") || ControlFilePath.Contains("n26");
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public bool IsC24
        {
            get
            {
                try
                {
                    return ControlFilePath.Contains("50024024") || ControlFilePath.Contains("c24");
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public bool IsAdac
        {
            get
            {
                try
                {
                    return ControlFilePath.Contains("90001002") || ControlFilePath.Contains("adac");
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }
}
