using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Comm
{
    /// <summary>
    /// Klasse für den Austausch von Supportdaten. Siehe Komponente MibelixComm.
    /// </summary>
    public class clsSupportData
    {
        /// <summary>
        /// Datum der Supportmeldung.
        /// </summary>
        public string Datum { get; set; }
        /// <summary>
        /// Zeit der Supportmeldung.
        /// </summary>
        public string Zeit { get; set; }
        /// <summary>
        /// Freitext der Supportmeldung für den Support.
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// DateiName der angehängten Datei.
        /// </summary>
        public string DateiName { get; set; }
        /// <summary>
        /// Inhalt der angehängten Datei für den Support.
        /// </summary>
        public string Inhalt { get; set; }
        /// <summary>
        /// Standard Konstruktor.
        /// </summary>
        public clsSupportData()
        {
        }
    }
}
