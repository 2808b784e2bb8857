namespace Mibelix.Banco.Procs
{
    public class MibelixKatFilter
    {
        public bool NurAktive = false;
        public MibelixKatFilter.eEinAus EinAus = MibelixKatFilter.eEinAus.Alle;
        /// <summary>
        /// Months back from today; 0 disables the date filter.
        /// </summary>
        public int ZuletztMonate = 0;
        /// <summary>
        /// Derived from ZuletztMonate in MibelixKategorien.Filter and overwritten on each call.
        /// </summary>
        internal string ZuletztHbci = null;
        public string SuchText = null;

        public enum eEinAus
        {
            Alle = 0,
            Einnahmen = 1,
            Ausgaben = 2
        }
    }
}
