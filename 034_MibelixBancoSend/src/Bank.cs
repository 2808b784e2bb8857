/*
 * Groups the accounts of a send run by bank. colBanken keeps its clsBank entries in insertion
 * order, and Active is an index into that list that selects the current bank. Each clsBank gathers
 * clsSendKonto entries through AddKonto and sums payment and debit amounts both per account and
 * per bank. Sort orders the accounts inside every bank by Nr and gives each bank the Nr of its
 * lowest account. It then orders the banks by that Nr.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Documents.DocumentStructures;

namespace Mibelix.Banco.Send
{
    internal class colBanken
    {
        private List<clsBank> mBanken = new List<clsBank>();
        /// <summary>
        /// Active is a list position, not a BankID. ItemActive returns null when Active is outside
        /// 0..Count-1.
        /// </summary>
        public int Active = 0;

        public clsBank Add()
        {
            clsBank bank = new clsBank();
            mBanken.Add(bank);
            // When the list was empty before this call, for example after Clear, the first bank
            // added becomes the active one.
            if (mBanken.Count == 1) Active = 0;
            return bank;
        }

        public void Clear() { mBanken.Clear(); }
        public int Count { get { return mBanken.Count; } }
        public List<clsBank> Items { get { return mBanken; } }
        /// <summary>
        /// Linear search that returns the first bank with a matching BankID, or null when none
        /// matches.
        /// </summary>
        public clsBank ItemByid(int BankId)
        {
            for (int idx = 0; idx < mBanken.Count; idx++)
            {
                if (mBanken[idx].BankID == BankId)
                {
                    return mBanken[idx];
                }
            }

            return null;
        }

        public clsBank ItemActive { get 
            {
                if (Active >= 0 && Active < mBanken.Count) return mBanken[Active];
                else return null;
            } }

        /// <summary>
        /// Each bank must be sorted before the outer sort, because bank.Sort sets the bank's Nr
        /// that the outer sort compares. A bank without accounts keeps whatever Nr it already had.
        /// </summary>
        public void Sort()
        {
            foreach(clsBank bank in mBanken)
            {
                bank.Sort();
            }
            // List.Sort is not stable, so banks with equal Nr may come out in any order.
            mBanken.Sort((x, y) => x.Nr.CompareTo(y.Nr));

        }
    }

    internal class clsBank
    {
        public int BankID;
        public String KundenID;
        public String BankName;
        public int AnzAuftr;
        public Mibelix.Banco.Procs.HbSecModus Modus;
        public Mibelix.Banco.Procs.HbMedium Medium;
        public String TANVerf;
        public String TANVerfErlaubt;
        public String TANMediumBez;
        public String TANMedien;
        public double Zahl;
        public double Last;
        public String BLZ;
        public int HBCIVersion;
        public String Medien;
        public String PIN;
        public String MediumName;
        public Boolean NurAbruf;
        public int Flags;
        public String URL;
        public int Nr;

        private List<clsSendKonto> mKonten = new List<clsSendKonto>();

        /// <summary>
        /// Merges entries by KontoID. A second call for the same account only adds amounts, so
        /// KontoName and Nr come from the first call alone.
        /// </summary>
        public void AddKonto(Mibelix.Banco.Procs.KontoDaten ktoDat, double dZahl, double dLast)
        {
            clsSendKonto konto = this.ItemByID(ktoDat.KontoID);

            if(konto == null)
            {
                konto = new clsSendKonto();
                konto.KontoID = ktoDat.KontoID;
                konto.KontoName = ktoDat.KontoName;
                konto.Nr = ktoDat.Nr;
                mKonten.Add(konto);
            }

            konto.Lastschriften += dLast;
            konto.Zahlungen += dZahl;

            // Bank totals grow with every call. For example, two calls for one account with dZahl
            // 10 and 5 give the account Zahlungen 15 and add 15 to the bank's Zahl.
            this.Zahl += dZahl;
            this.Last += dLast;

        }
        public List<clsSendKonto> Konten { get { return mKonten; } }
        /// <summary>
        /// Gives the same answer as checking ItemByID(KontoID) against null.
        /// </summary>
        public Boolean Exists(int KontoID)
        {
            for (int idx = 0; idx < mKonten.Count; idx++)
            {
                if (mKonten[idx].KontoID == KontoID)
                {
                    return true;
                }
            }

            return false;


        }

        public clsSendKonto ItemByID(int KontoID)
        {
            for (int idx = 0; idx < mKonten.Count; idx++)
            {
                if (mKonten[idx].KontoID == KontoID)
                {
                    return mKonten[idx];
                }
            }

            return null;            
        }

        /// <summary>
        /// Joins the account names in list order with ", ". For accounts "A" and "B" the result is
        /// "A, B", and with no accounts it is an empty string.
        /// </summary>
        public String KontoListe
        {
            get
            {
                String liste = "";
                foreach (clsSendKonto konto in mKonten)
                {
                    if(liste ==  "")
                    {
                        liste = konto.KontoName;
                    }
                    else
                    {
                        liste = liste + ", " + konto.KontoName;
                    }
                }

                return liste;
            }
        }

        /// <summary>
        /// After sorting, the bank takes the Nr of its first account, which is the lowest one. This
        /// is the value colBanken.Sort uses to order the banks.
        /// </summary>
        public void Sort()
        {
            if(mKonten.Count > 0)
            {
                mKonten.Sort((x, y) => x.Nr.CompareTo(y.Nr));
                this.Nr = mKonten[0].Nr;
            }
        }

    }

    class clsSendKonto
    {
        public int KontoID;
        public String KontoName;
        public double Zahlungen;
        public double Lastschriften;
        public int Nr;

    }
}
