using System;
using System.Text;

namespace Mibelix.Banco.Print.Classes
{
	/// <summary>
	/// Sammelt ein Protokoll des Seitenaufbaus, das der Aufrufer im Fehlerfall in die
	/// Zwischenablage legt (PrintDirector.EnableLog / LogEntries).
	/// </summary>
	public class Logger
	{
		private static Logger _instance = null;
		private readonly StringBuilder m_Entries = new StringBuilder();

		#region Properties

		/// <summary>
		/// Nur wenn gesetzt, nimmt Log Einträge an.
		/// </summary>
		public bool IsAvailable { get; set; }

		public string LogEntries
		{
			get { return m_Entries.ToString(); }
		}

		#endregion

		public static Logger getInstance()
		{
			if (_instance == null)
				_instance = new Logger();
			return _instance;
		}

		public void Log(string text)
		{
			if (IsAvailable)
				m_Entries.AppendLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + text);
		}

		public void Clear()
		{
			m_Entries.Length = 0;
		}
	}
}
