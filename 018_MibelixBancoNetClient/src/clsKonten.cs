using System.Collections.Generic;

using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.NetClient
{
    /// <summary>
    /// Accounts of the user database for sending, as MibelixKonten.Fill loads them (active accounts
    /// the user may view). PayPal accounts keep their API credentials in the generic columns: the
    /// password in UnterKonto and the signature in Medien (see KontoNeuPayPal).
    /// </summary>
    public class clsKonten : List<KontoDaten>
    {
        public clsKonten()
        {
        }

        public clsKonten(Connection db) : this(db, false)
        {
        }

        /// <summary>
        /// With OnlyPayPal only PayPal accounts are loaded, otherwise all accounts.
        /// </summary>
        public clsKonten(Connection db, bool OnlyPayPal)
        {
            MibelixKonten konten = new MibelixKonten(db, OnlyPayPal ? mibelixKontoTyp.PayPal : mibelixKontoTyp.None);
            foreach (KontoDaten konto in konten.Items)
            {
                if (konto.KontoTyp == mibelixKontoTyp.PayPal)
                {
                    konto.ApiPassword = konto.UnterKonto;
                    konto.ApiKey = konto.Medien;
                }
                Add(konto);
            }
        }
    }
}
