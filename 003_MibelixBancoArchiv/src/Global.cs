using System;
using System.Collections.Generic;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Archiv
{
    /// <summary>
    /// Gemeinsamer Zustand des Archiv-Assistenten. Der Konstruktor von MibelixArchiv setzt gDB,
    /// gKonten, gDBName, gsBackupPfad und IsSQLServer; die Seiten setzen Modus, Datum, Datei und
    /// Passwort.
    /// </summary>
    public static class Global
    {
        #region Enums
        public enum eModus
        {
            Mod_NewArchive = 1,
            Mod_OldArchive = 2,
            Mod_LoadArchive = 3
        }
        #endregion

        #region Felder
        public static MibelixArchiv gfrm = null;
        public static Connection gDB;
        public static MibelixKonten gKonten;
        public static eModus gModus = eModus.Mod_NewArchive;
        public static bool IsSQLServer = false;
        public static string gResult = "";
        public static string gDBName = "";
        public static string gsBackupPfad = "";
        public static string gsPathAppData = "";
        public static string gDefaultExtension = ".aba10";
        public static string gFilter = "";
        public static string gDateiname = "";

        // Datum: Umsätze vor gDatumBis; gSichern vorher Sicherung, gEntfern danach aus der Datenbank löschen
        public static DateTime gDatumBis = DateTime.Now;
        public static bool gSichern = true;
        public static bool gEntfern = true;

        // Passwort: 1 keins, 2 das bisherige, 3 ein neues
        public static int gUsePassword = 1;
        public static string gPassword = "";

        // Vorschau: Konten mit Umsätzen vor gDatumBis (gUmsCount je Konto) und ihre Banken
        public static List<int> gKontoIDs = new List<int>();
        public static List<int> gUmsCount = new List<int>();
        public static List<int> gBankIDs = new List<int>();
        #endregion
    }
}
