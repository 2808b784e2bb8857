/*
 * Collects, in one static class, the shared numeric codes, bit flags, file names, file extensions
 * and string keys the program uses for databases, orders, accounts, transactions, exports, SEPA,
 * backups and key-file layouts. Most members are const, which C# copies into the calling code when
 * it is compiled, so changing such a value needs every referencing assembly rebuilt. A smaller
 * set, among them the export field names, SEPA sequence numbers and key-file lengths, are static
 * fields that are read at run time. Some groups are single-bit values that combine with OR, while
 * others are plain numbered codes whose bits overlap and must be compared with ==. The colour
 * constants FARB_TYP_, FARB_MAX, UMS_MARK_, UMS_FLAG_MARK_ and REG_TYP_UMB drive clsFarben
 * directly.
 */
using System;

namespace Mibelix.Banco.Option
{
    /// <summary>
    /// Static and never instantiated; members are reached as BanCoKonstanten.NAME, as clsFarben
    /// does with FARB_MAX and the colour codes.
    /// </summary>
    public static class BanCoKonstanten
    {
        #region Banco Konstanten
        public const int USER_ID_DEMO                  = 999;
        public const string PROGRAM_FILE                = "MIBELIXBanCo10.exe";
        public const int BANCO_VERSION                 = 10;
        /// <summary>
        /// Holds the same number as BASIS_UMS_TAGE, but the two are separate names, so changing one
        /// leaves the other at 90.
        /// </summary>
        public const int UMS_TAGE                      = 90;
        public const string USERDB6                     = "Userdat6.dat";
        public const string USERDB7                     = "Userdat7.udb";
        public const string USERDB8                     = "Userdat8.udb";
      	public const string USERDB9                     = "Userdat8.udb";
		/// <summary>
		/// USERDB and USERDB_NEW share the base name Userdat10 and differ only in extension (.udb
		/// against .new); UDB_ENDING matches the extension of USERDB.
		/// </summary>
		public const string USERDB                      = "Userdat10.udb";
		public const string USERDB_NEW                  = "Userdat10.new";
        public const string INI_PATHS                   = "Paths.ini";
        /// <summary>
        /// The unsuffixed extension carries the digits 10 and the _7, _8 and _9 names carry those
        /// digits; SQL_ENDING below follows the same scheme, and DEMO_DB ends in exactly this
        /// DB_ENDING value.
        /// </summary>
        public const string DB_ENDING                   = ".alfdb10";
        public const string DB_ENDING_7                 = ".alfdb7";
        public const string DB_ENDING_8                 = ".alfdb8";
        public const string DB_ENDING_9                 = ".alfdb9";
		public const string SQL_ENDING                  = ".alfsql10";
		public const string SQL_ENDING_7                = ".alfsql7";
		public const string SQL_ENDING_8                = ".alfsql8";
		public const string SQL_ENDING_9                = ".alfsql9";
		public const string UDB_ENDING                  = ".udb";
        public const string AOP_ENDING                  = ".aop10";
        public const string DB_LEER                     = "HbLeer10.new";
        public const string MDB_LEER                    = "HbLeer10.mdb";
        public const string VERSION_INI                 = "Version.ini";
        /// <summary>
        /// Ends in the value of AOP_ENDING, so a test against that extension also matches this
        /// default file.
        /// </summary>
        public const string AOP_DEFAULT                 = "Options.aop10";
        public const string ALL_USER_SET                = "AllUsers.au10";
        /// <summary>
        /// Same string as Remind_Dat further down; the two are independent constants.
        /// </summary>
        public const string DAT_REMIND                  = "Remind.dat";
        public const string ALL_USER_INI                = "BanCoAll.ini";
        public const string FILE_HBCIDATA               = "HbciData.ini";
        /// <summary>
        /// The _6 archive extension has no digit, so it is a prefix of every later archive
        /// extension here: an EndsWith test for it does not match ".aba7", but a StartsWith or
        /// Contains test on the extension matches all of them.
        /// </summary>
        public const string ARCHIV_ENDUNG_6             = ".aba";
        public const string ARCHIV_ENDUNG_7             = ".aba7";
        public const string ARCHIV_ENDUNG_8             = ".aba8";
        public const string ARCHIV_ENDUNG_9             = ".aba9";
		public const string ARCHIV_ENDUNG               = ".aba10";
        public const string LAYOUT_ENDUNG               = ".ac10";
        public const string LAYOUT_USER                 = "EigenesLayout";
        public const string EKA_940_KENNUNG             = "MIBELIXBanCo_EKA-1";
        public const string PDF_HANDBUCH                = "MIBELIX-BanCo10Handbuch.pdf";
        public const string PDF_NEUERUNGEN              = "MIBELIX-BanCo10 Neuerungen.pdf";
        public const string INI_USB                     = "USB.ini";
        public const string PRG_CHIPADMIN               = "MibelixChipkarte10.exe";
        public const string PRG_CTINST                  = "MibelixCTInst10.exe";
        public const string PRG_FERNWARTUNG             = "MIBELIX-Fernwartung10.exe";
        public const string PRG_TEAMVIEWER              = "MIBELIX-Fernwartung.exe";
        public const string PRG_PING                    = "HbciPing10.exe";
        public const string COMM_URL                    = "server.vendor.example";
        public const string LIZ_FILE                    = "Banco10.dat";
        public const string KURSE_DB                    = "Kurse.ai10";
        public const string COMM_DB                     = "MibelixCom.ai10";
        public const int BASIS_UMS_TAGE                = 90;
        /// <summary>
        /// A char const rather than a string, so it can be passed straight to string.Split or
        /// IndexOf as a single separator character.
        /// </summary>
        public const char DB_SPLIT                     = (char) 0x9;    // Tabulator
        /// <summary>
        /// Compared with RecordSet.State() in clsFarben.LeseFarben; a record set's rows are read
        /// only when its state equals this value.
        /// </summary>
        public const int adStateOpen                   = 1;
        public const string BLZ_DB                      = "blz.ai10";
        public const string BLZ_DB_TAB                  = "banken8";
        public const string DEMO_DB                     = "HbDatDemo.alfdb10";
        public const int DB_VERSION                    = 1000;
        /// <summary>
        /// Ends with a slash, so Update_FILE can be appended directly to form the full address of
        /// the update file.
        /// </summary>
        public const string Update_URL                  = "https://www.vendor.example/Update/Update10/";
        public const string Update_FILE                 = "update.ini";
        public const string Remind_Dat                  = "Remind.dat";
        public const string Remind_Ini                  = "Remind.ini";

        #endregion

        #region Umsatzkonstanten
        /// <summary>
        /// Numbered 0 to 9 without gaps, so each value can serve as a zero-based position;
        /// inserting a new column in the middle means renumbering all the ones after it.
        /// </summary>
        public const int UMS_COL_LEV                   = 0;
        public const int UMS_COL_MAR                   = 1;
        public const int UMS_COL_BDT                   = 2;
        public const int UMS_COL_WDT                   = 3;
        public const int UMS_COL_KAT                   = 4;
        public const int UMS_COL_NAM                   = 5;
        public const int UMS_COL_VWZ                   = 6;
        public const int UMS_COL_NOT                   = 7;
        public const int UMS_COL_BET                   = 8;
        public const int UMS_COL_SDO                   = 9;

        /// <summary>
        /// Single bits (1 and 4) that can be OR-ed into one value and tested with AND; the bit 2 is
        /// not assigned in this group.
        /// </summary>
        public const int AUFT_FLAG_LASTERROR           = 0x00000001;       // Auftrag enthält Warnungesmeldung
        public const int AUFT_FLAG_DTAUS               = 0x00000004;       // Auftrag enthält DTAUS-Vorbereitung
        /// <summary>
        /// OK through NEU are sequential codes 0 to 5, not bits: ERROR (3) holds the bits of STOP
        /// (1) and WARN (2), so compare them with ==. TICK (0x80) and AX (0x100) lie above the
        /// three low bits that 0 to 5 use, so either can be OR-ed onto a status and masked off
        /// again without changing it.
        /// </summary>
        public const int AUFT_STATUS_OK                = 0x00000000;
        public const int AUFT_STATUS_STOP              = 0x00000001;
        public const int AUFT_STATUS_WARN              = 0x00000002;
        public const int AUFT_STATUS_ERROR             = 0x00000003;
        public const int AUFT_STATUS_SUCCESS           = 0x00000004;
        public const int AUFT_STATUS_NEU               = 0x00000005;
        public const int AUFT_STATUS_TICK              = 0x00000080;       // von AX 128
        public const int AUFT_STATUS_AX                = 0x00000100;       // Status zeigt, dass es per AX bearbeitet wurde
        /// <summary>
        /// OFFEN is zero, so it cannot be found with a bitwise AND; only an equality test
        /// identifies it. GESENDET (1) and AUSZUG (8) are single bits.
        /// </summary>
        public const int AUFT_TYP_OFFEN                = 0x00000000;       // nicht abgesendeter Auftrag
        public const int AUFT_TYP_GESENDET             = 0x00000001;
        public const int AUFT_TYP_AUSZUG               = 0x00000008;
        public const string AUFT_SIG_USERBUCH           = "UserBuch";
        public const string AUFT_SIG_USERSEND           = "UserSend";
        public const int AUFT_BELEG_GUT                = 1;
        public const int AUFT_BELEG_LAST               = 3;

        public const int AUSW_TYP_STANDARD             = 0;
        public const int AUSW_TYP_SITZUNG              = 1;
        

        /// <summary>
        /// The format codes are 1 and 3, while AUSZ_FLAG_NEU is 128, a bit clear of both, so it can
        /// be combined with either format and masked off again.
        /// </summary>
        public const int AUSZ_FOR_STA                  = 1;
        public const int AUSZ_FOR_PDF                  = 3;
        public const int AUSZ_FLAG_NEU                 = 128;

        /// <summary>
        /// Single bits from 0x4 to 0x40 that combine with OR; 0x1 and 0x2 are not assigned in this
        /// group.
        /// </summary>
        public const int BANK_FLAG_USE_TAN_LIST        = 0x00000004;
        public const int BANK_FLAG_UPD_NO_CHK          = 0x00000008;
        public const int BANK_FLAG_NO_CAMT             = 0x00000010;
        public const int BANK_FLAG_OPT_CHIP_USB        = 0x00000020;
        public const int BANK_FLAG_BEN_GLEICH_KID      = 0x00000040;

        /// <summary>
        /// Numbered codes, not flags: SEPA_LAS_ONLINE (0x5) holds the bits of DA_ONLINE (0x1) and
        /// SEPA_TU_ONLINE (0x4), and TU_MANUELL (0x9) holds those of DA_ONLINE and DA_MANUELL
        /// (0x8). A bitwise AND test therefore gives false matches, so compare with ==. The values
        /// have gaps (for example 0xA, 0xB and 0x12 to 0x17 are unused).
        /// </summary>
        public const int BE_TYP_DA_ONLINE              = 0x00000001;
        public const int BE_TYP_TU_ONLINE              = 0x00000002;
        public const int BE_TYP_SEPA_TU_ONLINE         = 0x00000004;        // SEPA-Sammeluet.
        public const int BE_TYP_SEPA_LAS_ONLINE        = 0x00000005;        // SEPA-Sammellastschrift
        public const int BE_TYP_SEPA_DA_ONLINE         = 0x00000006;        // SEPA TA im alten Dialog
        public const int BE_TYP_SEPA_LAS_DA            = 0x00000007;        // Dauer-SEPA-Last
        public const int BE_TYP_DA_MANUELL             = 0x00000008;        // manuelle Dauerauftrag
        public const int BE_TYP_TU_MANUELL             = 0x00000009;        // manuelle Terminüberweisung
        public const int BE_TYP_SEPA_DA_MANUELL        = 0x0000000C;        // manueller SEPA-Dauerauftrag
        public const int BE_TYP_SEPA_TU_MANUELL        = 0x0000000D;        // manuelle SEPA-Terminüberweisung
        public const int BE_TYP_SEPA_LAS_DA_MAN        = 0x0000000E;        // manuelle SEPA-Dauer-Last
        public const int BE_TYP_SEPA_LAS_TU_MAN        = 0x0000000F;        // manuelle SEPA-Terminlast
        public const int BE_TYP_LAS_DA                 = 0x00000010;        // Dauerlastschrift
        public const int BE_TYP_LAS_TU                 = 0x00000011;        // Terminlastschrift
        public const int BE_TYP_SAMMEL_VORSCHAU        = 0x00000018;        // Sammelbuchung im Vorschauzeitraum
        public const int BE_TYP_PLAN_EIN               = 0x00000020;        // geplante Einzahlung
        public const int BE_TYP_PLAN_AUS               = 0x00000028;        // geplante Auszahlung
        public const int BE_TYP_PLAN_LAS               = 0x00000029;        // geplante Lastschrift
        public const int BE_TYP_PLAN_EMP               = 0x00000030;        // geplante Barbuchung an Empfänger

        /// <summary>
        /// AKT to ERL are sequential codes 0 to 4, while MAN (8) and DUE (16) are single bits above
        /// the three bits those codes use, so either can be combined with a code and masked off
        /// again.
        /// </summary>
        public const int BE_STATUS_AKT                 = 0;
        public const int BE_STATUS_NEU                 = 1;
        public const int BE_STATUS_CHG                 = 2;
        public const int BE_STATUS_DEL                 = 3;
        public const int BE_STATUS_ERL                 = 4;
        public const int BE_STATUS_MAN                 = 8;
        public const int BE_STATUS_DUE                 = 16;

        public const int BE_BET_EXAKT                  = 0;
        public const int BE_BET_MAXIM                  = 1;
        public const int BE_BET_BELIE                  = 2;

        public const int BE_FLG_NEU_EINGANG            = 1;
        public const int BE_FLG_FAELLIG_SHOWN          = 2;

        /// <summary>
        /// Keys numbered from 1 up to 23 and then sparsely to 200, with the private session key at
        /// 997. Two names sharing a value could not be told apart, so a new key needs an unused
        /// number.
        /// </summary>
        public const int DAT_TYP_AUSW                 = 1;
        public const int DAT_TYP_START_AUSW           = 2;      // DAT_TYP_AUSW plus DAT_TYP_SITZUNG_AUSW
        public const int DAT_TYP_LOG                   = 3;
        public const int DAT_TYP_KIM                   = 4;
        public const int DAT_TYP_REG                   = 5;
        public const int DAT_TYP_EXP                   = 6;
        public const int DAT_TYP_BUD                   = 7;        // Buchungsdatum
        public const int DAT_TYP_IMP_FELD              = 8;
        public const int DAT_TYP_EXP_AUTO              = 9;
        public const int DAT_TYP_BELEG_PFAD            = 10;
        public const int DAT_TYP_AUSZUG_PFAD           = 11;
        public const int DAT_TYP_LETZTER_ABRUF         = 12;        // Letzter Kontoabruf
        public const int DAT_TYP_FREISTELL             = 13;
        public const int DAT_TYP_GLAEUBIGERID          = 14;
        public const int DAT_TYP_LOG_NET               = 15;        // logger connection
        public const int DAT_TYP_USERSAVE              = 16;        // speichert ChipCard User
        public const int DAT_TYP_COMMMAIL              = 17;        // speichert Datum / Uhrzeit letzter Emailabruf
        public const int DAT_TYP_ORDER                 = 18;        // Sortierung der Felder
        public const int DAT_TYP_TEXTBAUST             = 19;        // speichert Textschablonen in Einzahlung / Auszahlung
        public const int DAT_TYP_UMS_FILTER            = 20;        // umsatz filter
        public const int DAT_TYP_VIER_AUGEN            = 21;        // Anzeige von Vier-Augen Funktion
        public const int DAT_TYP_UMS_VORSCHAU          = 22;        // Vorschauzeitraum für Umsätze
        public const int DAT_TYP_SQL_CRYPT_TEST        = 23;        // SQL-Cryption wurde getestet
        public const int DAT_TYP_DEPOT_SALDO           = 30;        // Depotsalde
        public const int DAT_TYP_ARCHIV                = 99;        // Identifizierung für Archiv
        public const int DAT_TYP_EXP_SOFORT            = 109;        // Sofortexport
        public const int DAT_TYP_EXP_LAST_UMS          = 110;        // letzte Umsatzbuchung
        public const int DAT_TYP_IMP_GESPEICHERT       = 120;       // wenn gespeichert, Import anderer Institute
        public const int DAT_TYP_SQL_PWD_BACKUP        = 200;        // Backup-Passwort für SQL-DB

        // Sitzung
        private const int DAT_TYP_SITZUNG_AUSW        = 997;       // Sitzung aktiv, so wird KIM nicht neu Ausgewählt

        public const int DEPVERL_TYP_DEPOT_SALDO      = 0;

        /// <summary>
        /// The OLD pair is 0 and 1 and the NEU pair is 2 and 3; AUSLAND (10) is apart from both
        /// pairs.
        /// </summary>
        public const int EMP_TYP_INLAND_OLD           = 0;
        public const int EMP_TYP_AUSLAND_OLD          = 1;

        // wird auch in AldaTraWpf verwendet !
        public const int EMP_TYP_INLAND_NEU           = 2;
        public const int EMP_TYP_AUSLAND_NEU          = 3;
        public const int EMP_TYP_AUSLAND              = 10;

        /// <summary>
        /// Used as array indices in clsFarben, which allocates FARB_MAX + 1 slots and fills only 1
        /// to FARB_MAX, so slot 0 stays null. A new type numbered above 6 also needs FARB_MAX
        /// raised, or clsFarben neither creates nor reads it.
        /// </summary>
        public const int FARB_TYP_UMS                 = 1;
        public const int FARB_TYP_DEPOT               = 2;
        public const int FARB_TYP_KAT                 = 3;
        public const int FARB_TYP_EMPF                = 4;
        public const int FARB_TYP_AUS_EINAUS          = 5; 
        public const int FARB_TYP_AUS_ENTW            = 6;
        /// <summary>
        /// Must equal the highest FARB_TYP_ value; clsFarben sizes its array from it and queries
        /// the Farben table once for each type from 1 up to this number.
        /// </summary>
        public const int FARB_MAX                     = 6;
        
        /// <summary>
        /// Colour values that clsFarben writes to the Farbe column and to clsFarbe.Color for the
        /// four default entries. They are paired with the Ref values REG_TYP_UMB,
        /// UMS_FLAG_MARK_ROT, UMS_FLAG_MARK_GEL and UMS_FLAG_MARK_GRU in that order.
        /// </summary>
        public const int UMS_MARK_LAS                 = 0x00c8b406;     // = gb
        public const int UMS_MARK_ROT                 = 0x003030ff;     // = rt
        public const int UMS_MARK_GRU                 = 0x0024d424;     // = gn
        public const int UMS_MARK_GEL                 = 0x0040e5fe;     // = ye

        public const int GRP_TYP_ZAH                  = -1;
        public const int GRP_TYP_KTO                  = 1;


        /// <summary>
        /// Single bits from 0x1 to 0x2000 that combine with OR; 0x2 is not assigned in this group.
        /// </summary>
        public const int KTO_FLAG_START_HIDE          = 0x00000001;
        public const int KTO_FLAG_START_SDO           = 0x00000004;
        public const int KTO_FLAG_CHECK_LAS           = 0x00000008;
        public const int KTO_FLAG_START_HINW          = 0x00000010;
        public const int KTO_FLAG_START_AKT           = 0x00000020;
        public const int KTO_FLAG_DA_MANUELL          = 0x00000040;
        public const int KTO_FLAG_TU_MANUELL          = 0x00000080;
        public const int KTO_FLAG_SA_MANUELL          = 0x00000100;
        public const int KTO_FLAG_TG_ZINS_MAN         = 0x00000200;
        public const int KTO_FLAG_TG_KONTO            = 0x00000400;
        public const int KTO_FLAG_EBICS_SIG           = 0x00000800;
        public const int KTO_FLAG_CHECK_IBAN          = 0x00001000;
        public const int KTO_FLAG_LAS_MANUELL         = 0x00002000;

        /// <summary>
        /// Six consecutive single bits, so one request value can combine several, e.g. UMS | SDO =
        /// 3, or all six = 0x3F.
        /// </summary>
        public const int KTO_ABRUF_UMS                = 0x00000001;       // Abruf Umsatzvergangenheit
        public const int KTO_ABRUF_SDO                = 0x00000002;       // Abruf Kontostand
        public const int KTO_ABRUF_DAB                = 0x00000004;       // Abruf Daueraufträge
        public const int KTO_ABRUF_TUB                = 0x00000008;       // Abruf Terminüberweisung
        public const int KTO_ABRUF_DEP                = 0x00000010;       // Abruf Depot
        public const int KTO_ABRUF_EKA                = 0x00000020;       // Abruf EKA

        public const int KTO_ONLINE_SSC               = 99;               // Online-SSC wurde bei IsOnlineOK als offline angesehen

        public const int OFF_STAT_NEU                 = 0;
        public const int OFF_STAT_OK                  = 1;
        public const int OFF_TYP_GESENDET             = 0;
        public const int OFF_TYP_MT942                = 1;

        public const int PLAN_TAGE                    = 5;

        /// <summary>
        /// Two single bits, so a value of 3 carries both CLASSIC and SEPA.
        /// </summary>
        public const int RECH_FLAG_CLASSIC            = 0x0001;
        public const int RECH_FLAG_SEPA               = 0x0002;

        /// <summary>
        /// Sequential 0 to 7. REG_TYP_UMB (1) is also the Ref that clsFarben stores with the
        /// debit-warning colour, and LeseFarben decides whether to add that colour by looking for a
        /// row with this Ref. Changing the number changes which stored rows count as that colour.
        /// </summary>
        public const int REG_TYP_KAT                   = 0;
        public const int REG_TYP_UMB                   = 1;
        public const int REG_TYP_VWZ                   = 2;
        public const int REG_TYP_MRK                   = 3;
        public const int REG_TYP_SPL                   = 4;
        public const int REG_TYP_NOT                   = 5;
        public const int REG_TYP_NAM                   = 6;
        public const int REG_TYP_KOS                   = 7;

        /// <summary>
        /// SEPA is 16, the same number as the static SAV_TYP_SEPA further down.
        /// </summary>
        public const int SAMMEL_TYP_NORMAL            = 0;
        public const int SAMMEL_TYP_SAMMELLAUF        = 1;
        public const int SAMMEL_TYP_GESPLITTET        = 9;        // hier ist auch SplitFlag gesetzt
        public const int SAMMEL_TYP_BESTAND           = 10;
        public const int SAMMEL_TYP_SEPA              = 16;

        public const int SAMMEL_STATUS_OFFEN          = 0;
        public const int SAMMEL_STATUS_GESENDET       = 1;

        public const int SAMMEL_EINZELPOSTEN_NULL     = 0;
        public const int SAMMEL_EINZELPOSTEN_NEIN     = 1;
        public const int SAMMEL_EINZELPOSTEN_JA       = 2;

        public const int UMS_EDITSTATUS_SPLIT         = 2;

        /// <summary>
        /// NEU, DRUCK and OFFLINE are single bits 1, 2 and 4, so all three fit in one value (7).
        /// </summary>
        public const int UMS_STATUS_NEU                = 1;
        public const int UMS_STATUS_DRUCK              = 2;
        public const int UMS_OFFLINE                   = 4;

        // Lesestatus
        public const int UMS_LESESTATUS_READ          = 0;
        public const int UMS_LESESTATUS_UNREAD        = 1;
        public const int UMS_LESESTATUS_KORREKTUR     = 2;        // nach Korrektur des Umsatzes

        /// <summary>
        /// LAS_WARN (1) has the same value as REG_TYP_UMB. MARK_ROT, MARK_GRU and MARK_GEL (4, 5,
        /// 6) are the Ref keys clsFarben stores with the red, green and yellow default colours.
        /// These are codes, not bits: 5 holds the bits of 1 and 4.
        /// </summary>
        public const int UMS_FLAG_LAS_WARN             = 1;
        public const int UMS_FLAG_MARK_ROT             = 4;
        public const int UMS_FLAG_MARK_GRU             = 5;
        public const int UMS_FLAG_MARK_GEL             = 6;
        public const int UMS_FLAG_USER_BIS             = 99;

        public const int UMSZUS_TYP_SPLIT              = 1;

        public const int ZAHL_TYP_EMPF                 = 0;
        public const int ZAHL_TYP_GUT                  = 1;
        public const int ZAHL_TYP_LAS                  = 2;
        public const int ZAHL_TYP_RECH                 = 10;        // Zahlungssatz Rechnung

        // Auswertung
        public const string AKT_TAG                    = "aktueller Tag";
        public const string AKT_WOC                    = "aktuelle Woche";
        public const string AKT_MON                    = "aktueller Monat";
        public const string AKT_QRT                    = "aktuelles Quartal";
        public const string AKT_JAH                    = "aktuelles Jahr";
        public const int TAG                           = 365;
        public const int WOC                           = 52;
        public const int MON                           = 1;
        public const int QRT                           = 3;
        public const int JAH                           = 12;

        /// <summary>
        /// Consecutive negative codes from -10 down to -15; being negative, none of them can equal
        /// a zero or positive value in the same field.
        /// </summary>
        public const int TYP_SUMME                    = -10;
        public const int TYP_EOK                      = -11;
        public const int TYP_AOK                      = -12;
        public const int TYP_EIN                      = -13;
        public const int TYP_AUS                      = -14;
        public const int TYP_SALDO                    = -15;

        public const int TYP_OFFSET_EIN               = -1000;
        public const int TYP_OFFSET_AUS               = -3000;

        // Backup-Konstanten
        public const string BACKUP_ENDUNG_7              = ".ab7";
        public const string BACKUP_ENDUNG_8              = ".ab8";
        public const string BACKUP_ENDUNG_9              = ".ab9";
      	public const string BACKUP_ENDUNG               = ".ab10";
		public const string BACKUP_ZIP_NAME             = "BanCoSicherung.zip";
        /// <summary>
        /// The _PFAD strings and UMZUG_FOLDER end in a backslash, so names can be appended
        /// directly: BACKUP_HAUPT_PFAD + BACKUP_DB_PFAD gives BanCoSicherung\DB\.
        /// </summary>
        public const string BACKUP_HAUPT_PFAD          = "BanCoSicherung\\";
        public const string UMZUG_FOLDER               = "BanCoUmzug\\";
        public const string UMZUG_FOLDER_ZIP           = "BanCoUmzug.zip";

        // in diesen Dateien wird die Sicherung gespeichert
        // zum Wiederherstellen muss man in den jeweiligen Ordner wechseln

        public const string BACKUP_ALLUSERS_PFAD      = "Allgemein\\";        // Optionsdatei _.aop10
        public const string BACKUP_CURUSER_PFAD       = "Aktuell\\";          // Userliste in UserDat.dat/.udb
        public const string CURUSER_PFAD_3_4          = "Aktuel\\";           // Schreibfehler, Version 3.4
        public const string BACKUP_AUSZUG_PFAD        = "Auszug\\";           // Ausdrucke und Auszüge
                                                                              // BELEG, PDF, STA
        public const string BACKUP_OPTION_PFAD        = "Option\\";           // alle INI-Dateien
        public const string BACKUP_DB_PFAD            = "DB\\";
        public const string BACKUP_ARCHIV_PFAD        = "Archiv\\";
        public const string BACKUP_DATENSICH_PFAD     = "DatenSich\\";
        public const string BACKUP_INFO               = "Sich_Info.txt";
        public const string UMZUG_INFO                = "Umzug_Info.txt";
        public const string UMZUG_RESTORE_INFO        = "Umzug_restore_Info.txt";
        public const string BACKUP_MANUELL            = "backupmanuell";      // normale manuelle Sicherung
        public const string BACKUP_BACKUP             = "backup";             // normale automatische Sicherung
        public const string BACKUP_RESTORE            = "restore";            // Restore aus BanCo
        public const string BACKUP_UMZUG              = "umzug";              // Umzug: entspricht backupmanuell
        public const string BACKUP_UMZUG_RES          = "umzug_restore";      // Restore aus BanCo nach Umzug
        public const string BACKUP_RESTORE_START      = "restore_start";      // Restore vollständig
        public const int BACKUP_OK                    = 1;
        public const int BACKUP_RESTART               = 2;
        #endregion

      	#region Exportkonstanten
        public const string EXP_SORT_UMS               = "ExportUmsSort";
        public const string EXP_SORT_EMP               = "ExportEmpfSort";
        public const string EXP_SORT_DEP               = "ExportDepotSort";
        public const string EXP_SORT_KAT               = "ExportKatSort";
        public const string EXP_SECTION_FELD           = "ExportFelder";
        /// <summary>
        /// Static fields, not const like the section keys above: they are read at run time and can
        /// be reassigned.
        /// </summary>
        public static string EXP_FELD_UMS              = "Umsätze";
        public static string EXP_FELD_EMP              = "Empfänger";
        public static string EXP_FELD_DEP              = "Depotdaten";
        public static string EXP_FELD_KAT              = "Kategorien";
        public static string EXP_FELD_WKZ              = "Multipay";
        public static string EXP_FELD_ZSS              = "Zahlungssätze";

        // Ziffern sind in der INI-Datei, Feldbezeichnung muss identisch wie in exporttyp
        public const int EX_UM_NA1                     = 0;
        public const int EX_UM_NA2                     = 1;
        public const int EX_UM_KTO                     = 2;
        public const int EX_UM_BLZ                     = 3;
        public const int EX_UM_BNK                     = 4;
        public const int EX_UM_KNT                     = 5;
        public const int EX_UM_BET                     = 6;
        public const int EX_UM_WHR                     = 7;
        public const int EX_UM_VWZ                     = 8;
        public const int EX_UM_WDT                     = 9;
        public const int EX_UM_BDT                     = 10;
        public const int EX_UM_SDV                     = 11;
        public const int EX_UM_SDN                     = 12;
        public const int EX_UM_BTX                     = 13;
        public const int EX_UM_TSC                     = 14;
        public const int EX_UM_KAT                     = 15;
        public const int EX_UM_KNA                     = 16;
        public const int EX_UM_NTZ                     = 17;
        public const int EX_UM_ASB                     = 18;
        public const int EX_UM_AZN                     = 19;
        public const int EX_UM_AZS                     = 20;
        public const int EX_UM_BID                     = 21;
        /// <summary>
        /// Equals the number of EX_UM_ indices above (0 to 21), so it fits as the length of an
        /// array indexed by them.
        /// </summary>
        public const int EX_UM_ROWS                    = 22;

        public const int EX_DP_ISN                     = 0;
        public const int EX_DP_WKN                     = 1;
        public const int EX_DP_NAM                     = 2;
        public const int EX_DP_ART                     = 3;
        public const int EX_DP_BST                     = 4;
        public const int EX_DP_KPR                     = 5;
        public const int EX_DP_KWA                     = 6;
        public const int EX_DP_SAL                     = 7;
        public const int EX_DP_WAE                     = 8;
        public const int EX_DP_COD                     = 9;
        public const int EX_DP_QUA                     = 10;
        public const int EX_DP_KDT                     = 11;
        public const int EX_DP_KZT                     = 12;
        public const int EX_DP_KBS                     = 13;
        /// <summary>
        /// Equals the number of EX_DP_ indices above (0 to 13), so it fits as the length of an
        /// array indexed by them.
        /// </summary>
        public const int EX_DP_ROWS                    = 14;

        public const int EX_KA_EIN                     = 0;
        public const int EX_KA_KAT                     = 1;
        public const int EX_KA_AUT                     = 2;
        public const int EX_KA_SUC                     = 3;
        public const int EX_KA_ROWS                    = 2;

        public const int EX_EM_NA1                     = 0;
        public const int EX_EM_NA2                     = 1;
        public const int EX_EM_KTO                     = 2;
        public const int EX_EM_BLZ                     = 3;
        public const int EX_EM_BNK                     = 4;
        public const int EX_EM_BKO                     = 5;
        public const int EX_EM_BET                     = 6;
        public const int EX_EM_WHR                     = 7;
        public const int EX_EM_VWZ                     = 8;
        public const int EX_EM_STR                     = 9;
        public const int EX_EM_ORT                     = 10;
        public const int EX_EM_TEL                     = 11;
        public const int EX_EM_MRF                     = 12;
        public const int EX_EM_DOS                     = 13;
        public const int EX_EM_SEQ                     = 14;
        public const int EX_EM_NTZ                     = 15;
        /// <summary>
        /// Equals the number of EX_EM_ indices above (0 to 15), so it fits as the length of an
        /// array indexed by them.
        /// </summary>
        public const int EX_EM_ROWS                    = 16;

        // SEPA Konstanten
        public const string SEPA_TYP_BASIS             = "CORE";
        /// <summary>
        /// CORE, B2B and COR1 are the SEPA direct debit scheme codes; the SEPA_SLAST_ and
        /// SEPA_LAST_ display names below follow the same order: basis, company, COR1.
        /// </summary>
        public const string SEPA_TYP_FIRMA             = "B2B";
        public const string SEPA_TYP_CORE1             = "COR1";

        public const string SEPA_SLAST_TYP_BASIS       = "SEPA-Basis Sammellastschrift";
        public const string SEPA_SLAST_TYP_FIRMA       = "SEPA-Firmen Sammellastschrift";
        public const string SEPA_SLAST_TYP_CORE1       = "SEPA-COR1 Sammellastschrift";

        public const string SEPA_LAST_TYP_BASIS        = "SEPA-Basis Lastschrift";
        public const string SEPA_LAST_TYP_FIRMA        = "SEPA-Firmen Lastschrift";
        public const string SEPA_LAST_TYP_CORE1        = "SEPA-COR1 Lastschrift";
        /// <summary>
        /// Same number as the const SAMMEL_TYP_SEPA, but a static field, so it is read at run time.
        /// </summary>
        public static int SAV_TYP_SEPA                  = 16;

        /// <summary>
        /// The names are the four SEPA sequence types (first, recurring, one-off, final), numbered
        /// 1 to 4; static fields, so they are read at run time rather than compiled in.
        /// </summary>
        public static int SEPA_SEQ_FRST                 = 1;
        public static int SEPA_SEQ_RCUR                 = 2;
        public static int SEPA_SEQ_OOFF                 = 3;
        public static int SEPA_SEQ_FNAL                 = 4;

        public const string VOBA_HN_LIFETIMER          = "VR Lebensplaner";     // enthaltener String in Handelsnamen INI-Datei

        #endregion

        #region Backup_Archiv Umzug_Konstanten
        /// <summary>
        /// Same string as the const ARCHIV_ENDUNG_7, but as a static field it is read at run time
        /// and follows any reassignment.
        /// </summary>
        public static string ARCHIV_EXTENSION         = ".aba7";
        public static string ARCHIV_BACKUP_EXTENSION  = ".b7a";
        #endregion

        #region Rediskonstanten
        public static byte[]  stdKey                    = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        public static byte[]  KEY_EXPONENT              = new byte[] {0x01, 0x00, 0x01 };
        /// <summary>
        /// Static int lengths, read at run time wherever they are used rather than compiled into
        /// the caller.
        /// </summary>
        public static int   LEN_FREE_1                 = 32;
        public static int   LEN_FILE_KEY               = 16;
        public static int   LEN_USER_ID                = 32;
        public static int   LEN_FREE_2                 = 2;
        public static int   LEN_KEYS                   = 96;
        public static int   LEN_BLZ                    = 16;
        public static int   LEN_IP                     = 96;                 // frei geworden von früher Drucklayout, jetzt Extensions
        public static int   LEN_BANK_KEYS_RDH2         = 262;
        public static int   LEN_KEY_HASH               = 20;
        /// <summary>
        /// Given as a fixed number, not computed from the lengths above, so changing a single
        /// length leaves this total unchanged.
        /// </summary>
        public static int   LEN_GESAMT_RDH2            = 1832;

        public static string SEC_DISK_NAME             = "ALFHBCI";        // Version 3.4 und 4.7
        public static string SEC_DISK_MIBELIX              = "MIBELIX-AG_RALFN";
        public static string SEC_DISK_EMPTYKEY         = "999999";
        public static string SEC_DISK_VER              = "011";
        public static int   LEN_BANK_KEYS              = 96;             // Länge Bankschlüssel
        /// <summary>
        /// Also a fixed number, independent of LEN_BANK_KEYS and the other lengths.
        /// </summary>
        public static int   LEN_GESAMT                 = 870;

        //------- RDHZ10 in Version 6.3 --------
        public static string SEC_DISK_MIBELIX_RDH10        = "SYRINOR_BANCO";        // Version >= 6.3
        public static string SEC_DISK_VER_RDH10        = "10";            
        public static string SEC_DISK_STATUS_RDH10     = "1";

        public static int   LEN_KEYS_RDH10             = 512;      // Länge der Schlüssel bei einfacher Bank
        public static int   LEN_BANK_KEYS_RDH10        = 512;      // Länge des Bankschlüssels einfache Bank

        /// <summary>
        /// Fixed total, like LEN_GESAMT and LEN_GESAMT_RDH2; it does not follow changes to
        /// LEN_KEYS_RDH10 or LEN_BANK_KEYS_RDH10.
        /// </summary>
        public static int   LEN_GESAMT_RDH10           = 3368;

        #endregion

    }
}
