/*
 * Plain holder of one bank connection's settings, with public fields only and no behaviour.
 */
namespace Mibelix.Banco.Send
{
    public class clsUser
    {
        public string BLZOnline;
        public string BankName;
        public int HBCIVersion;
        public string IPAddress;
        public int BankId;
        public int SecModus;
        public int Port;
        public int Medium;
        public int KeyLen;
        public bool AddMedium;

        public string PathAppData;
    }
}
