/*
 * Holds the status data of one payment order: message and payment-info IDs, count and control sum,
 * the linked MibelixAuftrag, status and reason codes each with a text form, and a validity date
 * and time.
 */
namespace Mibelix.Banco.Parser
{
    public class MibelixPSRAuftrag
    {
        public string MsgId { get; set; }
        public string PmtInfID { get; set; }
        public int Anzahl { get; set; }
        public string CtrlSumme { get; set; }

        public MibelixAuftrag Auftrag { get;set;}
        public string Name { get; set; }
        public string Status { get; set; }
        public string StatusAsString { get; set; }
        public string StatusID { get; set; }
        public string Reason { get; set; }
        public string ReasonAsString { get; set; }
        public string ReasonZusatz { get; set; }
        public string ReasonZusatzAsString { get; set; }

        public string  GueltigkeitsDatum { get; set; }
        public string GueltigkeitsZeit { get; set; }

        public MibelixPSRAuftrag()
        {
            // Auftrag is created here, so it is not null on a new instance unless a caller sets it
            // to null.
            Auftrag = new MibelixAuftrag();
        }
    }
}
