/*
 * Per-bank data holder with the bank's ID, name, file path, storage medium, PIN, security mode,
 * order count and account list; fields start at 0, empty strings and Medium None.
 */
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.NetClient
{
    public class clsBankDaten
    {
        int mBankID = 0;
        int mAnzAuftr = 0;

        public enum eMedium
        {
            Chip = 0,
            Disk = 1,
            None = 2,
            Intern = 3
        }

        eMedium mMedium = eMedium.None;
        string mBankName = "";

        string mDatei = "";
        string mPIN = "";

        clsKonten mKonten = null;

        public int AnzAuftr
        {
            get { return mAnzAuftr; }
            set { mAnzAuftr = value; }
        }

        /// <summary>
        /// Konten has no setter, so the list created here is the only one an instance ever has, and
        /// a new instance never returns null for it.
        /// </summary>
        public clsBankDaten()
        {
            mKonten = new Mibelix.Banco.NetClient.clsKonten();
        }

        public int BankID
        {
            get { return mBankID; }
            set { mBankID = value; }
        }

        public string BankName
        {
            get { return mBankName; }
            set { mBankName = value; }
        }


        public string Datei
        {
            get { return mDatei; }
            set { mDatei = value; }
        }

        public eMedium Medium
        {
            get { return mMedium; }
            set { mMedium = value; }
        }

        public string PIN
        {
            get { return mPIN; }
            set { mPIN = value; }
        }

        public clsKonten Konten
        {
            get { return mKonten; }
        }

        public HbSecModus Modus { get; set; }
    }
}
