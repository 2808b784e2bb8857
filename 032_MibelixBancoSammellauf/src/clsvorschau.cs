/*
 * Holds one preview row for binding, offering a selectable account out of a list of names with a
 * parallel list of numeric IDs. Konto and Stand raise PropertyChanged, and every notification
 * recomputes the stored index of Konto within Konten.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.ComponentModel;
using Mibelix.Banco.Grids;

namespace Mibelix.Banco.Sammellauf
{
    public class clsVorschau : INotifyPropertyChanged
    {
        public string Sequenz { get; set; }

        private string _stand;
        public int Anzahl { get; set; }
        public string Betrag { get; set; }
        public string Stand
        {
            get { return _stand; }
            set { _stand = value; NotifyPropertyChanged("Stand"); }
        }

        private int _Index = -1;


        private List<string> lKonten = new List<string>();
        public int Index {
            get { return _Index; }
            set {
                _Index = value;
                NotifyPropertyChanged("Konto");
            }
        }

        private string lKonto;
        public string Konto
        {
            get {
                if (lKonto != null) return lKonto;
                else
                {
                    // With no account chosen yet, the first list entry becomes the lasting
                    // default; an empty list leaves it null.
                    if (lKonten.Count > 0) lKonto = lKonten[0];
                    return lKonto;
                }
            }
            set 
            { 
                if(lKonto != value)
                {
                    lKonto = value;
                    NotifyPropertyChanged("Konto");
                } 
            }
        }
        public List<string> Konten
        {
            get { return lKonten; }
            set 
            {
                if(lKonten != value)
                {
                    lKonten = value;
                }
            }
        }

        private List<int> iIDs = new List<int>();
        public List<int> iID
        {
            get { return iIDs; }
            set
            {
                if (iIDs != value)
                {
                    iIDs = value;
                }
            }
        }
        /// <summary>
        /// Konten and iID are read as parallel lists: with Konten [A, B], iID [7, 9] and Konto B,
        /// the result is 9; an account missing from the list gives 0.
        /// </summary>
        public int GetID { get { int i = lKonten.IndexOf(Konto); return i < 0 ? 0 : iIDs[i]; } }


        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
            // This replaces any value just written through Index, so _Index ends as the position
            // of Konto, or -1 when it is absent.
            _Index = Konten.IndexOf(Konto);
        }
    }

}
