/*
 * Describes one account as a bindable row with number, name, IDs, balance text, currency, inactive
 * flag and type. Only isChecked raises PropertyChanged, so bound views react to selection changes,
 * while the other values should be set before display.
 */
using System.ComponentModel;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Auswertung
{
    public class clsKonto : INotifyPropertyChanged
    {
        /// <summary>
        /// Each account starts unselected.
        /// </summary>
        private bool _isChecked = false;
        public bool isChecked
        {
            get { return _isChecked; }
            set { _isChecked = value; OnChanged("isChecked"); }
        }
        public string Kontonummer { get; set; }
        public string Kontoname { get; set; }
        public int KontoID { get; set; }
        public int BankID { get; set; }
        public string Saldo { get; set; }
        public string Waehrung { get; set; }
        public bool Inaktiv { get; set; }
        public mibelixKontoTyp Typ { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }
}
