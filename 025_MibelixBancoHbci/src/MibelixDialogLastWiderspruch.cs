using Mibelix.Banco.Parser;

namespace Mibelix.Banco.Hbci
{
    /// <summary>
    /// Dialog zum Abruf des Bestands rückgabefähiger SEPA-Lastschriften (HKDSB) eines Kontos; die
    /// Antwortsegmente stehen danach am zweiten Auftrag (nach der Dialog-Initialisierung), aus
    /// ihnen wird ein Widerspruch (HKDSW) erzeugt.
    /// </summary>
    public class MibelixDialogLastWiderspruch : MibelixDialogStandard
    {
        private MibelixKonto mKonto;

        public MibelixDialogLastWiderspruch(MibelixZugang ZugangsDaten, MibelixKonto konto)
            : base(ZugangsDaten)
        {
            mKonto = konto;
        }

        /// <summary>
        /// Sendet den Abruf des Bestands für das Konto.
        /// </summary>
        public void SendGetBestand()
        {
            MibelixNachricht nachricht;
            if (Zugang.IsPinTan)
                nachricht = new MibelixNachrichtPinTan(Zugang, SendData, Bpd);
            else
                nachricht = new MibelixNachrichtDatei(Zugang, SendData, Bpd);
            MibelixSegment seg = new MibelixSegment("HKDSB", Bpd);
            SetzeKontoverbindung(Elements.Kontoverbindung, mKonto, seg);
            nachricht.Segmente.Add(seg);
            MibelixHbciAuftrag auftrag = new MibelixHbciAuftrag();
            if (Zugang.IsPinTan && Bpd.TANIsNeeded("HKDSB"))
            {
                MibelixSegment tanSeg = clsTAN.MakeHKTAN4(Bpd, "HKDSB", AktivesTANVerfahren, Zugang);
                nachricht.Segmente.Add(tanSeg);
                auftrag.HasTanToSend = true;
            }
            auftrag.AuftragsNachricht = nachricht;
            auftrag.AuftragsSegment = seg;
            auftrag.Kennung = "HKDSB";
            auftrag.Text = HbciSegmente.GetSegmentText("HKDSB");
            auftrag.AuftragsDaten.Kennung = "HKDSB";
            m_Auftraege.Add(auftrag);
            Send();
        }
    }
}
