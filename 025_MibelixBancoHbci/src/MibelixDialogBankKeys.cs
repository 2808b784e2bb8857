using Mibelix.Banco.Crypt;
using Mibelix.Banco.Misc;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Hbci
{
    /// <summary>
    /// Anonymer Dialog zum Abruf der öffentlichen Bankschlüssel (HKISA). Anders als
    /// MibelixDialogBankKeysLength werden die Schlüssel aus der Antwort (HIISA) in das
    /// Sicherheitsmedium des Zugangs geschrieben (MibelixResponse, WriteBankKeys); das Medium
    /// steht danach in SecMed. Die Nachricht (Send) ist die von MibelixDialogBankKeysLength.
    /// </summary>
    public class MibelixDialogBankKeys : MibelixDialogBankKeysLength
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
    }
}
