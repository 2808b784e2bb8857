/*
 * Appends timestamped lines to two text files in the data folder, one for general errors and one
 * for database conversion messages. Each file path is read from the DatenPath setting once, on
 * first use, and kept in a static field, and ClearLog shares the general path with Add.
 */
using System;
using System.IO;

using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe
{
  /// <summary>
  /// Error log for program. Is stored in data folder
  /// </summary>
  static class Log
  {
    private const string LOGFILE = "BanCo.log";
    private const string CONVERT_LOG = "DBConvert.log";

    /// <summary>
    /// Add one Message to error log
    /// </summary>
    public static void Add(string Text)
    {
      // Any exception, whether from the settings lookup or from file access, is swallowed, so a
      // failed log write never reaches the caller.
      try
      {
        if (string.IsNullOrEmpty( mPathLog))
        {
          string sUseFolder = BralaLia.GetSetting(BralaLia.mibelixSettings.DatenPath);
          // The folder setting is joined without adding a separator, so it has to end with one for
          // the file to land inside that folder.
          mPathLog = sUseFolder + LOGFILE;

        }

        if ( !string.IsNullOrEmpty( mPathLog))
        {
          // Append mode creates the file when it is missing, and the using block closes it after
          // each line, so every message is written out at once.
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
          string sUseFolder = BralaLia.GetSetting(BralaLia.mibelixSettings.DatenPath);
          mPathLog = sUseFolder + LOGFILE;

        }

        if (!string.IsNullOrEmpty(mPathLog))
        {
          File.Delete(mPathLog);
        }
      }
      catch
      {
      }
    }

    static string mPathLog = "";

    /// <summary>
    /// Add Convert Message to convert error log
    /// </summary>
    public static void Convert(string Text)
    {
      try
      {
        if (string.IsNullOrEmpty( mPathConvertLog))
        {
          string sUseFolder = BralaLia.GetSetting(BralaLia.mibelixSettings.DatenPath);
          mPathConvertLog = sUseFolder + CONVERT_LOG;

        }

        if ( !string.IsNullOrEmpty( mPathConvertLog))
        {
          using (StreamWriter sw = new StreamWriter(mPathConvertLog, true))
          {
            // The timestamp uses DateTime.ToString with the current culture.
            sw.WriteLine(DateTime.Now.ToString() + ": " + Text);
          }
        }
      }
      catch
      {
      }
    }
    static string mPathConvertLog = "";
  }
}
