/*
 * Keeps a PIN per bank ID in a static in-memory clsBanken list that lives as long as the process;
 * Save adds a PIN for a bank ID and GetPin looks it up again.
 */
namespace Mibelix.Banco.NetClient
{
    internal static class SavePin
    {
        static clsBanken mBanken = new clsBanken();

        /// <summary>
        /// Only the first PIN per bank ID is kept: if the ID is already in the list, the loop sets
        /// found and the new pin is dropped.
        /// </summary>
        public static void Save(int BankID, string pin)
        {
            bool found = false;

            foreach (clsBankDaten d in mBanken)
            {
                if (d.BankID == BankID)
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                clsBankDaten bd = new clsBankDaten();
                bd.BankID = BankID;
                bd.PIN = pin;
                mBanken.Add(bd);
            }
        }

        public static string GetPin(int BankID)
        {
            foreach (clsBankDaten d in mBanken)
            {
                if (d.BankID == BankID)
                {
                    return d.PIN;
                }
            }
            // An unknown bank ID yields an empty string rather than null.
            return "";
        }
    }
}
