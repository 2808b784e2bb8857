/*
 * Holds one BankDaten row as loaded into the admin window's bank list. ToString gives the text of
 * each list entry: ID, bank name, medium name, user ID and customer ID.
 */
namespace Mibelix.Banco.Hbci.Admin
{
    internal class clsBankDaten
    {
        public int BankID;
        public string BankName;
        public string Benutzer;      
        public string MediumName;
        public string Blz;
        public string KundenID;
        public string URL; 
        public Mibelix.Banco.Procs.HbMedium Medium;
        public Mibelix.Banco.Procs.HbSecModus Modus;
        public int Port;
        public string TANVerfahren;

        public override string ToString()
        {
            return BankID.ToString() + " : " + BankName + "  " + MediumName + " (für Anmelde-Daten " + Benutzer + " / " + KundenID + ")";
        }
    }
}
