/*
 * Row object for the account selection lists. Only isChecked raises PropertyChanged, so only a
 * check-state change made in code shows at once in a bound grid; the other properties are plain
 * values.
 */
using System.ComponentModel;

namespace Mibelix.Banco.Export
{
    /// <summary>
    /// Zeile der Kontenauswahl (grdKonten, grdKontenApp).
    /// </summary>
    public class clsKonto : INotifyPropertyChanged
    {
        private bool _isChecked = false;
        public bool isChecked
        {
            get { return _isChecked; }
            // The notification names the property "isChecked", which must match the binding path.
            set { _isChecked = value; OnChanged("isChecked"); }
        }
        public string Kontonummer { get; set; }
        public string Kontoname { get; set; }
        public int KontoID { get; set; }
        public int BankID { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }
}
