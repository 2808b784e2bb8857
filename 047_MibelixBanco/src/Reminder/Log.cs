/*
 * Writes timestamped lines to the file named by PathLog and does nothing while PathLog is null or
 * empty. Start truncates the file and writes its first line, Add appends, and both swallow any I/O
 * error.
 */
using System;
using System.IO;

namespace Mibelix.Banco.Reminder
{
  public static class Log
  {
    /// <summary>
    /// clsReminder sets this to the reminder folder plus Remind.log before the first call to Start.
    /// </summary>
    public static string PathLog = "";

    public static void Add(string Text)
    {
      try
      {
        if (PathLog != null && PathLog.Length > 0)
        {
          using (StreamWriter sw = new StreamWriter(PathLog, true))
          {
            sw.WriteLine(DateTime.Now.ToString() + ": " + Text);
          }
        }
      }
      catch
      {
      }
    }

    public static void Start(string Text)
    {
      try
      {
        if (PathLog != null && PathLog.Length > 0)
        {
          using (StreamWriter sw = new StreamWriter(PathLog, false))
          {
            sw.WriteLine(DateTime.Now.ToString() + ": " + Text);
          }
        }
      }
      catch
      {
      }
    }


  }
}
