/*
 * Holds one split part of a transaction: name and purpose text, amount, category and cost centre.
 * The constructor creates the name, purpose and amount objects, so their fields can be set without
 * null checks.
 */
using System.Windows;

namespace Mibelix.Banco.Parser
{
    public class MibelixUmsatzSplit
    {
        public MibelixHbciText Name { get; set; }
        public MibelixHbciText VWZ { get; set; }
        MibelixSaldo mBetrag = null;
        public long KatID = 0;
        public string KatName = "";
        public int Kostenstelle = 0;
        public MibelixUmsatzSplit()
        {
            mBetrag = new MibelixSaldo();
            Name = new MibelixHbciText();
            VWZ = new MibelixHbciText();
        }
        public MibelixSaldo Betrag
        {
            get { return mBetrag; }
            set
            {
                mBetrag = value;
            }
        }

    }
}
