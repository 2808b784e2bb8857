/*
 * Holds the values of one SEPA payment as plain settable properties named after SEPA XML tags such
 * as MsgId, CtrlSum, EndToEndId and Ustrd. The class has no logic: every string is stored as
 * given, and BtchBookg is the only bool.
 */
namespace Mibelix.Banco.Hbci
{
    public class SepaXmlData
    {
        public string MsgId { get; set; }
        public string CreDtTm { get; set; }
        public string NbOfTxs { get; set; }
        public string CtrlSum { get; set; }
        public string Nm1 { get; set; }
        public string PmtInfId { get; set; }
        public string PmtMtd { get; set; }
        /// <summary>
        /// The only non-string value; it is false unless set.
        /// </summary>
        public bool BtchBookg { get; set; }
        public string Cd { get; set; }
        public string ReqdExctnDt { get; set; }
        public string IBAN1 { get; set; }
        public string BICAbsender { get; set; }
        public string BICEmpf { get; set; }
        public string ChrgBr { get; set; }
        public string EndToEndId { get; set; }
        public string CCy { get; set; }
        public string Nm2 { get; set; }
        public string Nm3 { get; set; }
        public string IBAN2 { get; set; }
        public string Ustrd { get; set; }

        public SepaXmlData()
        {

        }

    }

}
