/*
 * Shared import constants: the tab string DB_SPLIT, two integer type codes, and the names of the
 * exportable data kinds. The EXP_FELD_ names are static fields rather than const, so they can be
 * changed at run time.
 */
namespace Mibelix.Banco.Import
{
    public static class Constants
    {
        public const string DB_SPLIT = "\t";
        public const int DAT_TYP_IMP = 120;
        public const int DAT_TYP_IMP_AUTO = 121;

        public static string EXP_FELD_UMS = "Umsätze";
        public static string EXP_FELD_EMP = "Empfänger";
        public static string EXP_FELD_DEP = "Depotdaten";
        public static string EXP_FELD_KAT = "Kategorien";
        public static string EXP_FELD_WKZ = "Multipay";
        public static string EXP_FELD_ZSS = "Zahlungssätze";
        public static string EXP_FELD_OPS = "OPOS";
    }
}
