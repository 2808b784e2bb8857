/*
 * Holds one bindable colour row: a label, a brush, an edit text and an ID. Only replacing Farbe
 * notifies listeners; the other properties change without notice.
 */
using System.ComponentModel;
using System.Windows.Media;


namespace Mibelix.Banco.Auswertung
{
    public class FarbeRow : INotifyPropertyChanged
    {
        public string Bezeichnung { get; set; }
        /// <summary>
        /// Alpha 0 makes the default brush fully transparent until a colour is assigned.
        /// </summary>
        private SolidColorBrush _isColor = new SolidColorBrush(Color.FromArgb(0, 255, 255, 255));
        public SolidColorBrush Farbe
        {
            get { return _isColor; } 
            set { _isColor = value; OnChanged("Farbe"); }
        }
        public string Ändern { get; set; }
        public int ID { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }

}
