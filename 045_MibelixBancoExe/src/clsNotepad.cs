/*
 * Writes a message to a .log file, opens that file through Global.StartProgram and then deletes it
 * again. The file name is a settings path followed by the title. Deletion is retried once per
 * second, blocking the caller until it succeeds.
 */
using System.IO;
using System.Runtime.InteropServices;
using System;
using System.Threading;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe
{
    public static class clsNotepad
    {
        [DllImport("user32.dll", EntryPoint = "SetWindowText")]
        private static extern int SetWindowText(IntPtr hWnd, string text);

        [DllImport("user32.dll", EntryPoint = "FindWindowEx")]
        private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessage(IntPtr hWnd, int uMsg, int wParam, string lParam);

        /// <summary>
        /// Log in Notepad anzeigen
        /// </summary>
        /// <param name="message">
        /// Log-String
        /// </param>
        /// <param name="title">
        /// Titel
        /// </param>
        public static void ShowMessage(string message = null, string title=null)
        {
            // No separator is added between the setting value and the title; a null title yields a
            // name of just ".log".
            string strFile = BralaLia.GetSetting( BralaLia.mibelixSettings.Error) + title + ".log";
            File.WriteAllText(strFile, message);
            Global.StartProgram(strFile, "");
            bool bNotBreak = true;
            // Delete failures, such as the file still being held open, are swallowed and retried;
            // if deletion never succeeds, the loop never ends.
            while (bNotBreak)
            {
                try
                {
                    Thread.Sleep(1000);
                    File.Delete(strFile);
                    bNotBreak = false;
                }
                catch { }
            }
        }
    }
}
