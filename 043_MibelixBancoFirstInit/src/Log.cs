/*
 * Appends timestamped lines to a log file and deletes that file on request. Both methods work out
 * the path on first use from the all-users folder and keep it in a shared static field. Every
 * exception is swallowed, so neither method throws to its caller.
 */
using System;
using System.IO;

namespace Mibelix.Banco.FirstInit
{
	public static class Log
	{
		static string mPathLog = "";

		public static string Logfile
		{
			get { return mPathLog; }
		}


		public static void DoLog(string Text)
		{
			try
			{
				// Runs only while the stored path is still empty, so the folder lookup happens
				// once.
				if (!string.IsNullOrEmpty(mPathLog) == false)
				{
					string mPathLoginfo;
					mPathLoginfo = Option.BralaLia.Paths.AllUser;
					mPathLog = mPathLoginfo + "BanCoInit.log";
				}

				if (!string.IsNullOrEmpty(mPathLog))
				{
					using (StreamWriter swLog = new StreamWriter(mPathLog, true))
					{
						swLog.WriteLine(System.DateTime.Now.ToString() + ": " + Text);
						swLog.Close();
					}
				}
			}
			catch { }
		}


		public static void ClearLog()
		{
			try
			{
				if (!string.IsNullOrEmpty(mPathLog) == false)
				{
					string mPathLoginfo;
					mPathLoginfo = Option.BralaLia.Paths.AllUser;
					mPathLog = mPathLoginfo + "BanCoInit.log";
				}

				if (!string.IsNullOrEmpty(mPathLog))
				{
					File.Delete(mPathLog);
				}
			}
			catch { }
		}

	}

}
