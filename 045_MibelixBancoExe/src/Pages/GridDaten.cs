/*
 * Plain container of public fields that groups bank and account identifiers, account type, medium,
 * mode, flags and names, with no logic of its own.
 */
namespace Mibelix.Banco.Exe.Pages
{
    public class GridDaten
    {
        public int BankID;
        public int KontoID;
        public bool Offline;
        public Procs.mibelixKontoTyp KontoTyp;
        public Procs.HbMedium Medium;
        public Procs.HbSecModus Modus;
        public bool SscKonto;
        public bool NeedSync;

        public string KontoName;
        public string KontoNummer;
    }
}
