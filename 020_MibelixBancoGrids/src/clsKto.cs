/*
 * Holds one account's number, name and ID together with a checked flag whose setter notifies
 * listeners through PropertyChanged.
 */
using System.ComponentModel;

namespace Mibelix.Banco.Grids
{
    public class clsKto : INotifyPropertyChanged
    {
        private bool _isChecked = false;
        public bool isChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                // The event fires on every assignment, even when the value is unchanged.
                _isChecked = value;
                OnChanged("isChecked");
            }
        }
        /// <summary>
        /// These three properties raise no notification, so later changes are not reported.
        /// </summary>
        public string Kontonummer { get; set; }
        public string Kontoname { get; set; }
        public int KontoID { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnChanged(string prop)
        {
            if (PropertyChanged != null) PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }
    }
}
