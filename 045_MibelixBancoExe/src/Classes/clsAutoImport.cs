/*
 * Watches a folder for changed files when auto import is turned on in the user database, and
 * passes every change event on to the main window's DoAutoImport. CheckAutoImportAtStart builds
 * the one shared watcher from the stored path and filter. Stop switches events off, detaches the
 * handler and drops the watcher, and does nothing when none exists.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Import;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Update;
using System.Data.OleDb;
using System.IO;

namespace Mibelix.Banco.Exe.Classes
{
    static class clsAutoImport
    {
        static FileSystemWatcher watcher = null;

        public static void CheckAutoImportAtStart()
        {
            Log.Add("CheckAutoImportAtStart");
            string path;
            string filter;

            if (Import.Import.IsAutoImportActivated(User.Db, out path, out filter))
            {
                Log.Add("CheckAutoImportAtStart: Aktiviert für " + path);
                Log.Add("CheckAutoImportAtStart: Filter " + filter);
                watcher = new FileSystemWatcher(path, filter);
                watcher.Changed += Watcher_Changed;
                watcher.EnableRaisingEvents = true;
            }
        }

        private static void Watcher_Changed(object sender, FileSystemEventArgs e)
        {
            // FileSystemWatcher raises this on a thread pool thread rather than the UI thread, and
            // a single save can raise it several times.
            Global.MainWin.DoAutoImport();
        }

        public static void Stop()
        {
            if (watcher != null)
            {
                Log.Add("AutoImport: Stop");
                watcher.EnableRaisingEvents = false;
                watcher.Changed -= Watcher_Changed;
                watcher = null;
            }
        }

    }
}
