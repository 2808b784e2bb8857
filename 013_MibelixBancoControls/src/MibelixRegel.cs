namespace Mibelix.Banco.Controls
{
    /// <summary>
    /// One sort rule as edited by MibelixRegelEdit. cbo is the index of the chosen condition, and
    /// RegelKurz is the short code for the field and condition.
    /// </summary>
    public class MibelixRegel
    {
        public int Modus { get; set; }
        public string Text { get; set; }
        public string Bedingung { get; set; }
        public int cbo { get; set; }
        public bool IsZusatz { get; set; }
        public string Zusatz { get; set; }
        public bool Checked { get; set; }
        public int LfdNr { get; set; }
        public string RegelKurz { get; set; }

        /// <summary>
        /// Strings start empty rather than null so callers can compare and trim them directly.
        /// </summary>
        public MibelixRegel()
        {
            Text = "";
            Bedingung = "";
            Zusatz = "";
            RegelKurz = "";
        }
    }
}
