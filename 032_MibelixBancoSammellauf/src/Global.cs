using System;
using System.Collections.Generic;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Sammellauf
{
    /// <summary>
    /// Gemeinsamer Zustand eines Sammellaufs. Der Konstruktor von MibelixSammellauf setzt gDB,
    /// gGutLas (1 Überweisungen, 2 Lastschriften), gModus, SammelID, KontoID und gSammelName;
    /// die Seiten setzen die Optionen, clsLauf die fälligen Zahlungen (IDs, EmpfIDs je Topf).
    /// </summary>
    public static class Global
    {
        #region Enums
        /// <summary>1: in einen bestehenden Sammelauftrag (Sammelaufträge-Seite), 2: Sammellauf der wiederkehrenden Zahlungen.</summary>
        public enum eModus
        {
            modSammel = 1,
            modLauf = 2
        }

        /// <summary>Spalte Typ der Tabelle Zahlungen.</summary>
        public enum eRecType
        {
            UEBERWEISUNG_EU = BanCoKonstanten.ZAHL_TYP_GUT,
            LASTSCHRIFT = BanCoKonstanten.ZAHL_TYP_LAS
        }

        /// <summary>Spalte Flags der Tabelle Zahlungen (0 aktuell, 2 Historie, 3 gelöscht).</summary>
        public enum eFlags
        {
            WIEDERHOLEN = 1
        }
        #endregion

        #region Felder
        public static MibelixSammellauf gfrm = null;
        public static Connection gDB;
        public static MibelixKonten gKonten;
        public static Int32 gGutLas = 1;
        public static eModus gModus = eModus.modLauf;
        public static Int32 SammelID = 0;
        public static Int32 KontoID = 0;
        public static String gSammelName = "";
        public static String gResult = "";
        public static String Log = "";
        public static String gsPathAppData = "";

        public static Boolean bWiederholen = false;
        public static Boolean bMandat = false;
        public static Boolean bSaveXML = false;
        public static Boolean bOverwrite = false;
        public static Boolean bBegleit = false;
        public static Boolean bAuftragsliste = false;
        public static Boolean bSammelVerwaltung = false;
        public static Boolean IsOnline = false;
        public static String gXMLName = "";

        public static List<List<Int32>> IDs = new List<List<Int32>>();
        public static List<List<Int32>> EmpfIDs = new List<List<Int32>>();
        #endregion
    }
}
