using System;
using System.Text;
using System.IO;

namespace Mibelix.Banco.Hbci
{
	///<summary>
	//Loggen von Anfrage und Antwort.
	///</summary>
	public static class Log
	{
		/// <summary>
		/// Buffer holds every line passed to Append since start or the last Clear; Clear empties
		/// only this buffer, never the file at ProtokollPath.
		/// </summary>
		private static StringBuilder mLog = new StringBuilder();

		///<summary>
		///Pfad der zu verwendenden Protokolldatei
		///</summary>
		public static string ProtokollPath;

		/// <summary>
		/// Signature of the receiver for Info messages, which bypass both the buffer and the
		/// protocol file.
		/// </summary>
		public delegate void InfoCallbackDel(string text);

		public static Log.InfoCallbackDel InfoCallback;

		///<summary>
		///Anhängen einer Zeile mit diversen Informationen an das Log
		///</summary>
		private static void Append(string text)
		{
			// Any failure, such as a locked or missing file path, is swallowed so logging never
			// throws to the caller; the buffer line may already be added when the file write
			// fails.
			try
			{
				mLog.Append(text + Environment.NewLine);

				// A null or empty path keeps logging in memory only; each line reopens and appends
				// to the file, creating it if absent.
				if (!string.IsNullOrEmpty(ProtokollPath))
					File.AppendAllText(ProtokollPath, text + Environment.NewLine);
			}
			catch (Exception) 
			{ /*tue nichts*/ }
		}
		
		///<summary>
		/// Es wird die angegebene Nachricht inkl Zeilenumbruch hinzugefügt
		///</summary>
		/// <param name="text">Zu protokollierende Nachricht</param>
		public static void Add( string text )
		{
			Append( text );
		}
	
		///<summary>
		/// Es wird die angegebene Nachricht mit Zeitstempel inkl Zeilenumbruch hinzugefügt
		///</summary>
		/// <param name="text">Zu protokollierende Nachricht</param>
		public static void AddWithDate( string text )
		{
            // DateTime.Now uses the current culture's format, so the stamp layout varies between
            // machines.
            Append(DateTime.Now + ": " + text);
		}

		///<summary>
		/// Protokollieren einer gesendeten Pruefungsanfrage
		///</summary>
		/// <param name="header">Überschrift der Protokollierung</param>
		/// <param name="message">Protokollzeile</param>
		public static void AddSend( string header, string message )
		{
			// Umbruch einfuegen
			AddNewLine();
			Append("_____ " + DateTime.Now + " : " + header + "_______");
			Append( message );
			AddNewLine();
		}
		
		///<summary>
		/// Protokollieren einer empfangenen Pruefungsanfrage
		///</summary>
		/// <param name="header">Überschrift der Protokollierung</param>
		/// <param name="message">Protokollzeile</param>
		public static void Read( string header, string message )
		{
			// Umbruch einfuegen
			AddNewLine();
			Append("_____ " + DateTime.Now + " : EMPFANGEN " + header + "_______");
			Append( message );
			AddNewLine();
		}
		
		///<summary>
		/// Hinzufügen einer Leerzeile
		///</summary>
		public static void AddNewLine()
		{
			Append( "" );
		}
		
		///<summary>
		// Verketten von Bezeichner und Wert zu einem String
		///</summary>
		/// <param name="message">Bezeichner</param>
		/// <param name="value">Wert des Bezeichners</param>
		public static void AddValue( string message, string value )
		{
			// Label plus colon is padded to 20 characters so values line up, e.g. "BLZ:" becomes
			// "BLZ:" followed by 16 spaces; longer labels are not cut.
			Append((message + ":").PadRight(20) + value);
		}


        ///<summary>
        // Verketten von Bezeichner und Wert zu einem String
        ///</summary>
        /// <param name="message">Bezeichner</param>
        /// <param name="value">Wert des Bezeichners</param>
        public static void AddValue(string message, byte[] value)
        {
            // Bytes are written as dash-separated hex pairs, e.g. {0x0A, 0xFF} gives "0A-FF"; a
            // null array makes BitConverter throw, which Append never sees, so the exception
            // reaches the caller.
            Append((message + ":").PadRight(20) + BitConverter.ToString(value));
        }

		
		///<summary>
		/// Löschen aller bis dato gelogten Nachrichten
		///</summary>
		public static void Clear() 
		{
			mLog.Clear();
		}
		
		///<summary>
		/// Protokollierung einer eingetretenen Exception
		///</summary>
		/// <param name="source">Quelle des Fehlers</param>
		/// <param name="message">Protokollzeile</param>
		public static void Error(string source, string message)
		{
			// Umbruch einfuegen
			Append("_____ " + DateTime.Now + " ERROR _______");
			Append( "Source: " + source );
			Append(  message );
			AddNewLine();
		}
		
        public static void Info(string text)
        {
            // Without a registered callback the text is dropped.
            if (InfoCallback != null)
                InfoCallback(text);
        }
		
		///<summary>
		/// Rückgabe der aktuell geloggten Nachrichten als String
		///</summary>
		///<returns>Geloggte Nachrichten ab Initialisierung der Instanz</returns>
		public static string GetLog() 
		{
			// Always ends with one extra line break, so an empty log returns just a newline.
			return mLog.ToString() + Environment.NewLine;
		}
		
		///<summary>
		/// Hinzufügen einer Zeile mit Trennsymbol
		///</summary>
		public static void Separator()
		{
			Append( "______________________________________________________________________________" );
		}
		
		public static void ValueNachricht( string message, string Value )
		{
            // Label is right-aligned to 7 characters with no separator before the value; a null
            // message throws here, outside Append's catch.
            Append(message.PadLeft(7) + Value);
		}
	}
	/* Ende der Klasse Log */
}
