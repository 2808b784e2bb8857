/*
 * Holds five balance values, the balance date and time as strings, and a KontoDaten instance
 * created with each object. It has no methods.
 */
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Send;

namespace Mibelix.Banco.NetApi
{
    internal class clsSaldoDaten
    {
        public MibelixSaldo Saldo;
        public MibelixSaldo SaldoVorgemerkt;
        public MibelixSaldo BetragVerfuegbar;
        public MibelixSaldo BetragSchonVerfuegt;
        public MibelixSaldo Kreditlinie;
        public string SaldoDatum;
        public string SaldoZeit;
        public KontoDaten Konto = new KontoDaten();
    }
}
