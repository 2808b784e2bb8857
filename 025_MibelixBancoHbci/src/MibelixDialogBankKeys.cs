using Mibelix.Banco.Crypt;
using Mibelix.Banco.Misc;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Hbci
{
    /// <summary>
    /// Anonymer Dialog zum Abruf der öffentlichen Bankschlüssel (HKISA). Anders als
    /// MibelixDialogBankKeysLength werden die Schlüssel aus der Antwort (HIISA) in das
    /// Sicherheitsmedium des Zugangs geschrieben (MibelixResponse, WriteBankKeys); das Medium
    /// steht danach in SecMed.
    /// </summary>
    public class MibelixDialogBankKeys : MibelixDialogBankKeysBase
    {
        public MibelixDialogBankKeys(MibelixZugang ZugangsDaten)
            : base(MibelixDialogTyp.BankKeys, ZugangsDaten)
        {
            if (ZugangsDaten != null)
                SecMed = SecMedZumZugang(ZugangsDaten);
        }

        /// <summary>
        /// Sicherheitsmedium (Datei bzw. Chipkarte) mit den Daten des Zugangs.
        /// </summary>
        internal static MibelixSecMed SecMedZumZugang(MibelixZugang zugang)
        {
            MibelixSecMed secMed = new MibelixSecMed();
            bool chip = zugang.Medium == HbMedium.Chipcard;
            secMed.User.Medium = chip ? eMedium.MChipcard : eMedium.MDiskette;
            secMed.User.DiskFileName = chip ? "" : zugang.Sicherheitsdatei;
            secMed.User.MediumPIN = zugang.PIN;
            secMed.User.HbciVersion = zugang.HbciVersion;
            secMed.User.BLZ = zugang.BLZ;
            secMed.User.Benutzerkennung = zugang.Benutzerkennung;
            secMed.User.SecVersion = MibelixMisc.SecModus2EVersion(zugang.Modus);
            secMed.User.KeyLen = zugang.KeyLen;
            return secMed;
        }

        /// <summary>
        /// Meldet sich anonym mit Platzhalter-Kundenkennung und Kundensystem-ID 0 an und fordert
        /// die Bankschlüssel an; BPD- und UPD-Version 0.
        /// </summary>
        public void Send()
        {
            AuftragAktuell = new MibelixHbciAuftrag();
            MibelixNachricht nachricht = new MibelixNachrichtDatei(SendData, Bpd);
            nachricht.Zugang = Zugang;
            MibelixSegment heIDP = new MibelixSegment("HKIDN", Bpd);
            heIDP.SetValue(Elements.ID_PARTNER, SubElements.ZKA_LAND_CODE, "280");
            heIDP.SetValue(Elements.ID_PARTNER, SubElements.ZKA_ID_NUMMER, Zugang.BLZ);
            heIDP.SetValue(Elements.KUNDEN_ID, "9999999999");
            heIDP.SetValue(Elements.KUNDENSYSTEM_STATUS, "0");
            heIDP.SetValue(Elements.KUNDENSYSTEM_ID, "0");
            nachricht.Segmente.Add(heIDP);
            MibelixSegment heVVB = new MibelixSegment("HKVVB", Bpd);
            heVVB.SetValue(Elements.BPD_VERSION, 0);
            heVVB.SetValue(Elements.UPD_VERSION, 0);
            heVVB.SetValue(Elements.DIALOGSPRACHE_DES_KUNDEN, 1);
            heVVB.SetValue(Elements.ID_DES_KUNDENPRODUKTS, Zugang.Produktkennung);
            heVVB.SetValue(Elements.VERSION_DES_KUNDENPRODUKTS, Globals.Produktversion);
            nachricht.Segmente.Add(heVVB);
            AddHKISA_Anonym(nachricht);
            // Auftrag anlegen
            MibelixHbciAuftrag auftrag = new MibelixHbciAuftrag();
            auftrag.AuftragsNachricht = nachricht;
            auftrag.Text = "Bankschlüssel abrufen";
            m_Auftraege.Add(auftrag);
            StartSend();
        }
    }
}
