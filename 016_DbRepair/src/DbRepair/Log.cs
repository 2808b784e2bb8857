/*
 * Appends timestamped lines to Convert.log and deletes that file on request. The file's folder
 * comes from the BankAdmin setting. Whichever method runs first resolves the path and caches it in
 * mPathLog, and later calls reuse it. Every exception is swallowed, so a failing log never reaches
 * the caller.
 */
using Mibelix.Banco.Option;
using System;
using System.IO;


namespace DbRepair
{
    public static class Log
    {

        static string mPathLog = "";

        /// <summary>
        /// Protokolltext in Datei Convert.log protokollieren
        /// </summary>
        /// <param name="Text">Text der protokolliert werden soll</param>
        public static void DoLog (string Text) {
            try {
                if ( String.IsNullOrEmpty ( mPathLog ) ) {
                    string fileser = BralaLia.GetSetting ( BralaLia.mibelixSettings.BankAdmin );
                    // The setting is concatenated directly, so it must already end with a
                    // separator; "D:\Admin\" gives "D:\Admin\Convert.log".
                    mPathLog = fileser + "Convert.log";
                }
                if ( String.IsNullOrEmpty ( mPathLog ) == false ) {
                    // Append mode creates the file if it is missing and otherwise adds to its end.
                    using ( StreamWriter Stream = new StreamWriter ( mPathLog, true ) ) {
                        Stream.WriteLine ( DateTime.Now.ToString ( ) + ": " + Text );
                        Stream.Close ( );
                    }
                }
            } catch {
            }
        }

        public static void ClearLog () {
            try {
                if ( String.IsNullOrEmpty ( mPathLog ) ) {
                    string fileser = BralaLia.GetSetting ( BralaLia.mibelixSettings.BankAdmin );
                    mPathLog = fileser + "Convert.log";
                }
                if ( String.IsNullOrEmpty ( mPathLog ) == false ) {
                    File.Delete ( mPathLog );
                }
            } catch {
            }
        }
    }
}
