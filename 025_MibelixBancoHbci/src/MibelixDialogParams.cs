using Mibelix.Banco.Crypt;

namespace Mibelix.Banco.Hbci
{
    /// <summary>
    /// Dialog zum Aktualisieren der Parameter: eine Dialog-Initialisierung mit BPD- und
    /// UPD-Version 0, so dass das Institut seine aktuellen Bank- und Userparameterdaten sendet;
    /// danach das Dialogende. Die neuen BPD/UPD stehen danach in Bpd und Upd.
    /// </summary>
    public class MibelixDialogParams : MibelixDialogStandard
    {
        /// <summary>
        /// Initialisiert einen neuen Dialog vom Typ Parameter
        /// </summary>
        /// <param name="ZugangsDaten">Verbindungs/Zugangsdaten zum Kreditinstitut</param>
        public MibelixDialogParams(MibelixZugang ZugangsDaten)
            : base(MibelixDialogTyp.Parameter, ZugangsDaten)
        {
        }

        /// <summary>
        /// Initialisiert einen neuen Dialog vom Typ Parameter mit dem Sicherheitsmedium
        /// </summary>
        /// <param name="ZugangsDaten">Verbindungs/Zugangsdaten zum Kreditinstitut</param>
        /// <param name="secMed">Sicherheitsmedium in dem die Hbci-Kennung-Daten gespeichert sind</param>
        public MibelixDialogParams(MibelixZugang ZugangsDaten, MibelixSecMed secMed)
            : base(MibelixDialogTyp.Parameter, ZugangsDaten)
        {
            SecMed = secMed;
        }

        /// <summary>
        /// Sendet die Dialog-Initialisierung, die alle Parameter neu anfordert.
        /// </summary>
        public new void Send()
        {
            // Version 0 fordert die aktuellen BPD und UPD an.
            Zugang.BPDVersion = 0;
            Zugang.UPDVersion = 0;
            base.Send();
        }
    }
}
