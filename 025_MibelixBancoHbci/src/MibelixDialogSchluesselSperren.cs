using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Hbci
{
    /// <summary>
    /// Dialog zum Sperren der Benutzerschlüssel (HKSSP) eines Datei- oder Chipkarten-Zugangs:
    /// Dialog-Initialisierung, dann die Sperrung des Signierschlüssels, dann das Dialogende.
    /// Nummer und Version des Schlüssels kommen aus dem Sicherheitsmedium des Zugangs.
    /// </summary>
    public class MibelixDialogSchluesselSperren : MibelixDialogStandard
    {
        /// <summary>Sperrgrund 1: Schlüssel kompromittiert.</summary>
        private const string SPERRGRUND = "1";

        public MibelixDialogSchluesselSperren(MibelixZugang ZugangsDaten)
            : base(MibelixDialogTyp.SchluesselSperren, ZugangsDaten)
        {
            if (ZugangsDaten != null)
                SecMed = MibelixDialogBankKeys.SecMedZumZugang(ZugangsDaten);
        }

        /// <summary>
        /// Liest das Sicherheitsmedium und sendet die Sperrung; kann es nicht gelesen werden,
        /// endet der Dialog mit Fehler, ohne etwas zu senden.
        /// </summary>
        public new void Send()
        {
            bool geladen = Zugang.Medium == HbMedium.Chipcard ? SecMed.Chip.Login(true) : SecMed.Disk.ReadDisk();
            if (!geladen)
            {
                Error.AddError("Sicherheitsmedium kann nicht gelesen werden: " + SecMed.Error.ErrorAsString, 9999);
                Status = MibelixHbciStatus.Error;
                return;
            }
            Crypt.tKey key = SecMed.secMedium.UserSign;

            MibelixNachricht nachricht = new MibelixNachrichtDatei(Zugang, SendData, Bpd);
            MibelixSegment seg = new MibelixSegment("HKSSP", Bpd);
            seg.SetValue(Elements.Schluesselname, SubElements.SCS_LAND, "280");
            seg.SetValue(Elements.Schluesselname, SubElements.BIC_OR_BLZ, Zugang.BLZ);
            seg.SetValue(Elements.Schluesselname, SubElements.USERID, Zugang.Benutzerkennung);
            seg.SetValue(Elements.Schluesselname, SubElements.KEYTYPE, "S");
            seg.SetValue(Elements.Schluesselname, SubElements.KEYNR, key.Nummer);
            seg.SetValue(Elements.Schluesselname, SubElements.KEYVERSION, key.Version);
            seg.SetValue(Elements.Sperrkennzeichen, SPERRGRUND);
            nachricht.Segmente.Add(seg);

            MibelixHbciAuftrag auftrag = new MibelixHbciAuftrag();
            auftrag.AuftragsNachricht = nachricht;
            auftrag.AuftragsSegment = seg;
            auftrag.Kennung = "HKSSP";
            auftrag.Text = HbciSegmente.GetSegmentText("HKSSP");
            auftrag.AuftragsDaten.Kennung = "HKSSP";
            m_Auftraege.Add(auftrag);
            base.Send();
        }
    }
}
