/*
 * Holds one account statement's data and transaction list, notifying listeners only when the XML
 * text changes.
 */
using System.Collections.Generic;

namespace Mibelix.Banco.Parser
{
    public class AccountStatement : System.ComponentModel.INotifyPropertyChanged

    {
        public AccountStatement()
        {
            // An empty list lets callers add transactions without a null check.
            Transactions = new List<MibelixUmsatz>();
        }

        public string Inhaber { get; set; }
        public string Name { get; set; }
        public string IBAN { get; set; }
        public string BIC { get; set; }

        private string _XML = "";
        /// <summary>
        /// Setting any other property raises no PropertyChanged event.
        /// </summary>
        public string XML
        {
            get { return _XML; }
            set { _XML = value; OnChanged("XML"); }
        }

        public string SaldoVor { get; set; }
        public string SaldoNach { get; set; }

        public int Count { get; set; }
        public List<MibelixUmsatz> Transactions { get; set; }

        private void OnChanged(string prop)
        {
            // Without subscribers the event is null, so nothing is raised.
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(prop));
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    }
}
