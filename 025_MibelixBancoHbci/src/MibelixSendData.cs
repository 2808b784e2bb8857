namespace Mibelix.Banco.Hbci
{
    /// <summary>
    /// Laufende Daten eines Dialogs: Dialog-ID der Bank, Nummer der aktuellen Nachricht und des
    /// aktuellen Auftrags, Dialogende.
    /// </summary>
    public class MibelixSendData
    {
        /// <summary>
        /// "0", bis die Bank mit der ersten Antwort eine Dialog-ID vergibt.
        /// </summary>
        public string DialogID { get; set; } = "0";

        /// <summary>
        /// Nummer der zuletzt gesendeten Nachricht im Dialog (ab 1).
        /// </summary>
        public int NachrichtenNr { get; set; }

        /// <summary>
        /// Index des Auftrags in der Auftragsliste des Dialogs, der gerade gesendet wird.
        /// </summary>
        public int AuftragsNr { get; set; }

        /// <summary>
        /// Die Bank hat den Dialog beendet (Code 100 / 9800 ...).
        /// </summary>
        public bool DialogEnde { get; set; }

        public void Reset()
        {
            DialogID = "0";
            NachrichtenNr = 0;
            AuftragsNr = 0;
            DialogEnde = false;
        }
    }
}
