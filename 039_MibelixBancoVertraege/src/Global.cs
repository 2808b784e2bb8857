/*
 * Holds the static state shared by the contract wizard: the database connection, account and
 * category objects, the owning window, a progress dialog and the selection values that the pages
 * fill in. The window's constructor sets Db, Konten, Kats, bKonten and frm, so GetMax and
 * StartProgress work only after that constructor has run.
 */
using System;
using System.Collections.Generic;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Vertraege {
    public static class Global {
        public const string RESULT_OK = "OK";
        public const string RESULT_NOK = "";

        public static Connection Db;
        public static MibelixVertraege frm = null;
        public static MibelixKonten Konten;
        public static MibelixKategorien Kats;
        public static MibelixProgress prg;

        public static void SetProgress(double dPcnt, string sText = "Fortschritt: ") {
            prg.Progress = dPcnt;
            prg.Text = sText;
        }
        /// <summary>
        /// Needs frm to be set, because the dialog width is the window width minus 200. Call it
        /// before SetProgress, which writes to prg.
        /// </summary>
        public static void StartProgress(string sText = "Verträge übernehmen") {
            prg = new MibelixProgress(sText, "");
            prg.MinWidth = frm.Width - 200;
            prg.Show();
        }
        /// <summary>
        /// Clearing prg makes any later SetProgress fail until StartProgress runs again.
        /// </summary>
        public static void StopProgress() {
            prg.Close();
            prg = null;
        }
        /// <summary>
        /// With bPlus, the value from RecordSet.GetMax is raised by one, so 41 becomes 42; without
        /// bPlus, 41 is returned unchanged.
        /// </summary>
        public static int GetMax(string sKey, string sTabelle, bool bPlus) {
            RecordSet r = new RecordSet();

            int i = r.GetMax(sKey, sTabelle, Db);
            if (bPlus) {
                i += 1;
            }
            
            return i;
        }

        public static string Result = "";
        public static bool bKonten = false;
        public static bool bAllKonten = false;
        public static List<int> KontoIDs = new List<int>();
        public static List<string> glArt = new List<string>();
        /// <summary>
        /// The defaults run from January 1 of the current year to the moment the class's static
        /// fields are initialised.
        /// </summary>
        public static DateTime Von = new DateTime(DateTime.Now.Year, 1, 1);
        public static DateTime Bis = DateTime.Now;
        public static string Bereich = "";
        public static int Bereiche = 0;
        public static List<string> bArten = new List<string>();

        public static string gsPathFixData = BralaLia.GetSetting(BralaLia.mibelixSettings.setFixData);
        public static string gsPathAppData = BralaLia.GetSetting(BralaLia.mibelixSettings.setAppData);
        public static string gsPathRoot = BralaLia.GetSetting(BralaLia.mibelixSettings.setProgData);
    }
}
