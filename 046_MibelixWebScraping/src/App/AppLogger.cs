/*
 * Wraps NLog so that one object builds the logging configuration and hands out a named logger. The
 * constructor stores the level and the optional file path, then Init resets NLog's configuration.
 * It adds memory and debugger targets, plus a file target when a path is given, each with a rule
 * for all loggers from the chosen level up, and finally fetches the logger. Because
 * LogManager.Configuration is process-wide, creating a second instance replaces the targets of the
 * first. SetLogLevel and GetMemoryLog work on that same shared configuration, and the Write
 * methods forward text to the logger at the matching level.
 */
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using System.Text;

namespace Mibelix.WebScraping.App
{
    class AppLogger
    {
        const string DEFAULT_HEADER = "#MIBELIX-WebScraping";

        /// <summary>
        /// Pipe-separated timestamp (day.month.year hours:minutes:seconds), upper-case level,
        /// logger name and message. The colons are escaped because an unescaped colon inside a
        /// layout renderer starts an option.
        /// </summary>
        const string DEFAULT_LAYOUT = @"${date:format=dd.MM.yyyy HH\:mm\:ss}|${level:uppercase=true}|${logger}|${message}";

        public Logger Logger
        {
            get
            {
                return _logger;
            }
        }

        private Logger _logger = null;

        private string _loggerName = null;

        private LogLevel _logLevel = LogLevel.Info;

        private string _fileTargetPath = null;

        public AppLogger(string fileTargetPath, LogLevel logLevel)
        {
            // The logger name is the full type name of this class, so every instance uses the same
            // NLog logger.
            _loggerName = GetType().FullName;
            _logLevel = logLevel;
            _fileTargetPath = fileTargetPath;
            Init();
        }

        private void Init()
        {
            InitInternalLog();
            InitTargets();
            CreateLogger();
        }

        private void InitFromConfig()
        {
        }

        private void InitInternalLog()
        {
            // Setting the internal log file to null keeps NLog's own diagnostics from being
            // written to a file.
            NLog.Common.InternalLogger.LogFile = null;
        }

        private void CreateLogger()
        {
            _logger = NLog.LogManager.GetLogger(_loggerName);
        }

        private void InitTargets()
        {
            // A fresh configuration discards all targets and rules set earlier, including those of
            // another AppLogger.
            NLog.LogManager.Configuration = new LoggingConfiguration();
            InitMemoryTarget();
            InitDebuggerTarget();
            if (!string.IsNullOrEmpty(_fileTargetPath))
            {
                InitFileTarget();
            }
            // Loggers that were already handed out only pick up the new targets after this call.
            NLog.LogManager.ReconfigExistingLoggers();
        }

        private void InitMemoryTarget()
        {
            var target = new MemoryTarget("MemoryLog")
            {
                Layout = DEFAULT_LAYOUT
            };

            NLog.LogManager.Configuration.AddTarget("MemoryLog", target);
            // The rule "*" routes every logger name, from _logLevel upward, to this target.
            var rule = new LoggingRule("*", _logLevel, target);
            NLog.LogManager.Configuration.LoggingRules.Add(rule);
        }

        private void InitFileTarget()
        {
            var target = new FileTarget("FileLog")
            {
                FileName = _fileTargetPath,
                Layout = DEFAULT_LAYOUT,
                Header = DEFAULT_HEADER,
                Encoding = Encoding.UTF8,
            };

            NLog.LogManager.Configuration.AddTarget("FileLog", target);
            var rule = new LoggingRule("*", _logLevel, target);
            NLog.LogManager.Configuration.LoggingRules.Add(rule);
        }

        private void InitDebuggerTarget()
        {
            var target = new DebuggerTarget("DebuggerLog")
            {
                Layout = DEFAULT_LAYOUT,
                Header = DEFAULT_HEADER,
            };

            NLog.LogManager.Configuration.AddTarget("DebuggerLog", target);
            var rule = new LoggingRule("*", _logLevel, target);
            NLog.LogManager.Configuration.LoggingRules.Add(rule);
        }

        public void SetLogLevel(LogLevel logLevel)
        {
            // Acts only when the level changes. Every rule in the shared configuration, including
            // rules this class did not create, is then set to cover _logLevel through Fatal.
            if (_logLevel != logLevel)
            {
                _logLevel = logLevel;
                foreach (var rule in NLog.LogManager.Configuration.LoggingRules)
                {
                    rule.SetLoggingLevels(_logLevel, LogLevel.Fatal);
                }
                NLog.LogManager.ReconfigExistingLoggers();
            }
        }

        public string GetMemoryLog()
        {
            string value = "";
            // Looks up the target by the name given in InitMemoryTarget; if none is found, the
            // result is an empty string. Stored entries are joined with CRLF in the order they
            // were written.
            var target = (MemoryTarget)NLog.LogManager.Configuration.FindTargetByName("MemoryLog");
            if (target != null)
            {
                value = string.Join("\r\n", target.Logs);
            }
            return value;
        }

        public void WriteFatal(string message)
        {
            // The message is passed to NLog together with the argument "0", so it is treated as a
            // format string.
            _logger.Fatal(message, "0");
        }

        public void WriteError(string message)
        {
            _logger.Error(message, "0");
        }

        public void WriteWarn(string message)
        {
            _logger.Warn(message, "0");
        }

        public void WriteInfo(string message)
        {
            _logger.Info(message, "0");
        }

        public void WriteDebug(string message)
        {
            _logger.Debug(message, "0");
        }

        public void WriteTrace(string message)
        {
            _logger.Trace(message, "0");
        }
    }
}
