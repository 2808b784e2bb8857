/*
 * Defines two bindable listbox items: one for a previewed booking and one for a bank account. Only
 * isChecked, Art and KontoType raise PropertyChanged, so a bound view refreshes just those; the
 * other properties are plain auto-properties. In clsKonto, assigning Typ derives the KontoType
 * label from Kontoname and Kontonummer, so both must be set first.
 */
using System;

using System.ComponentModel;
using static Mibelix.Vvw.Classes.MyEnums;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Vertraege
{
    public class clsVorschau : INotifyPropertyChanged
    {
        bool _isChecked = false;
        EnumItemType _Art = EnumItemType.eAbfallentsorgung;

        public bool isChecked
        {
            get { return _isChecked; }
            set { _isChecked = value; OnChanged("isChecked"); }
        }
        public string Datum { get; set; }
        public string Name { get; set; }
        public string Verwendungszweck { get; set; }
        public string Betrag { get; set; }
        public string Vertragsnummer { get; set; }
        public int Turnus { get; set; }
        public int KontoID { get; set; }
        public EnumItemType Art
        {
            get { return _Art; }
            set { _Art = value; OnChanged("Art"); }
        }
        public int ItemType { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached, passing the property name the
        /// setter gives.
        /// </summary>
        private void OnChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }

    public class clsKonto : INotifyPropertyChanged
    {
        bool _isChecked = false;
        mibelixKontoTyp _Typ = mibelixKontoTyp._ImAlias;
        /// <summary>
        /// Stays empty until Typ is first assigned, since only the Typ setter fills it through
        /// SetKontoTyp.
        /// </summary>
        string _KontoType = "";

        public bool isChecked
        {
            get { return _isChecked; }
            set { _isChecked = value; OnChanged("isChecked"); }
        }
        public string Kontonummer { get; set; }
        public string Kontoname { get; set; }
        public int KontoID { get; set; }
        public int BankID { get; set; }
        public string BankName { get; set; }
        public string IBAN { get; set; }
        public string Saldo { get; set; }
        public mibelixKontoTyp Typ
        {
            get { return _Typ; }
            // The label comes from Kontoname and Kontonummer, not from the assigned value; if
            // either is null here, ToLower or Length throws a NullReferenceException.
            set { _Typ = value; KontoType = SetKontoTyp(); }
        }
        public string KontoType
        {
            get { return _KontoType; }
            set { _KontoType = value; OnChanged("KontoType"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        string KtoTyp_Giro = "Girokonto";
        string KtoTyp_KK = "Kreditkarte";
        string KtoTyp_Spar = "Sparkonto";
        string KtoTyp_Tages = "Tagesgeld";
        string KtoTyp_Depot = "Wertpapierdepot";
        string KtoTyp_Sonst = "Sonstige Bankgeschäfte";

        /// <summary>
        /// Checks run in order and the first match wins, so "Tagesgeld Sparplan" gives Tagesgeld
        /// because "tages" is tested before "spar". A name without any keyword falls to Kreditkarte
        /// only when Kontonummer has exactly 16 characters, otherwise to Sonstige Bankgeschäfte.
        /// </summary>
        private string SetKontoTyp()
        {
            // Lowercasing lets the keyword tests match "Giro" and "GIRO" alike.
            string k = Kontoname.ToLower();

            if (k.IndexOf("giro") != -1)
            {
                return KtoTyp_Giro;
            }
            else if (k.IndexOf("geldmarkt") != -1 || k.IndexOf("tages") != -1)
            {
                return KtoTyp_Tages;
            }
            else if (k.IndexOf("depot") != -1)
            {
                return KtoTyp_Depot;
            }
            else if (k.IndexOf("spar") != -1)
            {
                return KtoTyp_Spar;
            }
            else if (Kontonummer.Length == 16)
            {
                return KtoTyp_KK;
            }

            return KtoTyp_Sonst;
        }

    }
}
