/*
 * Holds one depot record: account, price, holding and security identifiers, plus two growing lists
 * of sub-balances and exchange strings. Sub-balances go in through Add and come out through Item,
 * Count or Items. Exchange both appends and reads exchange strings, depending on whether text is
 * passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mibelix.Banco.Parser
{
    public class MibelixDepotdaten
    {
        private List<MibelixUntersaldo> mUnterSaldo;
        private List<string> mExchange;
        public MibelixKonto Konto { get; set; }
        public MibelixUntersaldo Depotwert { get; set; }
        public MibelixKurs Kurs { get; set; }
        public MibelixDepotbestand Depotbestand { get; set; }
        public int Anzahl { get; set; }
        public string strAnzahl { get; set; }
        public string AnzahlTyp { get; set; }
        public string Saldo { get; set; }
        public string Waehrung { get; set; }
        public string WKN { get; set; }
        public string ISIN { get; set; }
        public string WPName { get; set; }
        public MibelixDepotdaten()
        {
            mUnterSaldo = new List<MibelixUntersaldo>();
            mExchange = new List<string>();
            Kurs = new MibelixKurs();
            Depotbestand = new MibelixDepotbestand();
            // Depotwert is not created here and stays null until set.
            Konto = new MibelixKonto();
        }
        public int Count { get { return mUnterSaldo.Count; } }
        public void Add(MibelixUntersaldo Dep)
        {
            mUnterSaldo.Add(Dep);
        }
        public MibelixUntersaldo Item(int index)
        {
            // An index at or past Count yields null, but a negative index still throws from the
            // list indexer.
            if (index < mUnterSaldo.Count)
                return mUnterSaldo[index];
            return null;
        }
        /// <summary>
        /// Exposes the live list, not a copy.
        /// </summary>
        public List<MibelixUntersaldo> Items { get { return mUnterSaldo; } }
        public string Exchange(int ind, string Text = "")
        {
            // Null or empty text means a read: after two adds, Exchange(1) returns the second
            // string and Exchange(5) returns "".
            if (string.IsNullOrEmpty(Text))
            {
                if (ind < mExchange.Count)
                    return mExchange[ind];
                return "";
            }
            else
            {
                // Any non-empty text is appended, ind is ignored, and "" is returned.
                mExchange.Add( Text);
                return "";
            }
        }
        public int ExchangeCount { get { return mExchange.Count; } }
    }
    public class MibelixKurs
    {
        public string Preis { get; set; }
        public string Waehrung { get; set; }
        public string Boerse { get; set; }
        public string Datum { get; set; }
        public string  Zeit { get; set; }
    }
}
