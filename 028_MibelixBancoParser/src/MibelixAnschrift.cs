namespace Mibelix.Banco.Parser
{
    /// <summary>
    /// Name und Anschrift eines Beteiligten im Auslandsauftrag (Auftraggeber, Empfänger,
    /// Gegenbank). Alle Felder beginnen leer, damit DTAZV und pain.001 sie ohne Prüfung auf null
    /// kürzen und auffüllen können.
    /// </summary>
    public class MibelixAnschrift
    {
        public MibelixAnschrift()
        {
            Name = "";
            Strasse = "";
            Ort = "";
            Land = "";
        }

        public string Name { get; set; }
        public string Strasse { get; set; }
        public string Ort { get; set; }
        /// <summary>Ländercode (ISO, z.B. "DE").</summary>
        public string Land { get; set; }
    }
}
