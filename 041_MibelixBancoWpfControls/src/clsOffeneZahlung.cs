/*
 * Holds one pending payment's fields as static values, so they are shared across the whole
 * program; Clear empties them and also sets SaveByUnload to false, although it starts out true.
 */
namespace Mibelix.Banco.WpfControls
{
    public static class clsOffeneZahlung
    {
        public static bool SaveByUnload { get; set; } = true;
        public static string Betrag = "";
        public static string BLZ = "";
        public static string Konto = "";
        public static string Name = "";
        public static string Vwz = "";
        public static int KatID = 0;
        public static string MandatsRef = "";
        public static void Clear()
        {
            Betrag = "";
            BLZ = "";
            Konto = "";
            Name = "";
            Vwz = "";
            KatID = 0;
            MandatsRef = "";
            SaveByUnload = false;
        }
    }
}
