/*
 * Holds one account row of boolean flags for a bound grid. Each of the eleven flag properties
 * raises PropertyChanged with its own name whenever it is set. The identifying values and Aktiv
 * are plain auto-properties and raise no notification.
 */
using System;
using System.ComponentModel;

namespace Mibelix.Banco.Grids
{
    public class MibelixRechte : INotifyPropertyChanged
    {
        /// <summary>
        /// Sort, Row, ID, KontoName and Konto raise no event, so changing them after binding does
        /// not refresh a bound view.
        /// </summary>
        public int Sort { get; set; }
        public int Row { get; set; }
        public int ID { get; set; }
        public string KontoName { get; set; }
        public string Konto { get; set; }
        /// <summary>
        /// Each flag setter stores the value and then notifies, even when the new value equals the
        /// old one; these six flags start false.
        /// </summary>
        bool _Abrufen = false;
        public bool Abrufen
        {
            get { return this._Abrufen; }
            set { this._Abrufen = value; OnChanged("Abrufen"); }
        }
        bool _Senden = false;
        public bool Senden
        {
            get { return this._Senden; }
            set { this._Senden = value; OnChanged("Senden"); }
        }
        bool _Buchen = false;
        public bool Buchen
        {
            get { return this._Buchen; }
            set { this._Buchen = value; OnChanged("Buchen"); }
        }
        bool _Saldo = false;
        public bool Saldo
        {
            get { return this._Saldo; }
            set { this._Saldo = value; OnChanged("Saldo"); }
        }
        bool _Sichtbar = false;
        public bool Sichtbar
        {
            get { return this._Sichtbar; }
            set { this._Sichtbar = value; OnChanged("Sichtbar"); }
        }
        bool _Umsatz = false;
        public bool Umsatz
        {
            get { return this._Umsatz; }
            set { this._Umsatz = value; OnChanged("Umsatz"); }
        }
        /// <summary>
        /// The Is flags keep their value in private auto-properties instead of fields, and they
        /// also default to false.
        /// </summary>
        bool _IsSenden { get; set; }
        public bool IsSenden
        {
            get {return this._IsSenden ; }
            set { this._IsSenden = value; OnChanged("IsSenden"); }
        }
        bool _IsBuchen { get; set; }
        public bool IsBuchen
        {
            get { return this._IsBuchen; }
            set { this._IsBuchen = value; OnChanged("IsBuchen"); }
        }
        bool _IsSaldo { get; set; }
        public bool IsSaldo 
        {
            get { return this._IsSaldo; }
            set { this._IsSaldo = value; OnChanged("IsSaldo"); }
        }
        bool _IsUmsatz { get; set; }
        public bool IsUmsatz 
        {
            get { return this._IsUmsatz; }
            set { this._IsUmsatz = value; OnChanged("IsUmsatz"); }
        }
        bool _IsAbrufen { get; set; }
        public bool IsAbrufen 
        {
            get { return this._IsAbrufen; }
            set { this._IsAbrufen = value; OnChanged("IsAbrufen"); }
        }
        /// <summary>
        /// Aktiv raises no change event, like the values at the top.
        /// </summary>
        public bool Aktiv { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        void OnChanged(String prop)
        {
            // The event is null until something subscribes, so invoking it without this check
            // would throw.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

    }
}
