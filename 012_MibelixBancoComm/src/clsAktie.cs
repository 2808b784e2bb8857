/*
 * Holds one security's identifiers and date range together with an ordered list of price entries.
 * Each entry is a date and a price, both as strings, with an optional ID.
 */
using System;
using System.Collections.Generic;

namespace Mibelix.Banco.Comm
{
    public class clsKurs
    {
        public int ID;
        public string Datum;
        public string Kurs;
    }

    public class clsAktie
    {
        //---------------------------------------------
        //-- Internal
        //---------------------------------------------
        public int ID;
        public string WKN;
        public string ISIN;
        public string Name;
        public string VonDatum;
        public string BisDatum;
        //---------------------------------------------

        //---------------------------------------------
        //-- clsKurs
        //---------------------------------------------

        public void Clear()		// Alle Kursdaten löschen
        {
            // Removes entries from the front until the list is empty; the list object itself stays
            // the same, so references taken from KursItems stay valid.
            while (mCol.Count > 0)		
                mCol.RemoveAt(0);
        }

        /// <summary>
        /// Returns the internal list itself, so callers that add or remove items change this
        /// object's prices directly.
        /// </summary>
        public List<clsKurs> KursItems
        {
            get { return mCol; }
        }

        public int KursCount
        {
            get { return mCol.Count; }
        }

		/// <summary>
		/// Setzter für Kurs
		/// </summary>
		/// <param name="Datum">String mit Kursdatum</param>
        /// <param name="Kurs">String mit Kurs</param>
        /// <returns>clsKurs</returns>
        public clsKurs KursAdd(string	Datum,
                                 string Kurs)
        {
            // Entries added through this public overload keep ID 0; only the internal overload
            // below sets an ID.
            clsKurs item = new clsKurs();                    // New Temp-Variable

            item.Datum	= Datum;		// mDatum auf Datum setzen.
            item.Kurs = Kurs;

            mCol.Add(item);				// cCol mit Temp-Variable auffüllen
            return item;
        }

        internal clsKurs KursAdd(int     ID,
                                  string Datum,
                                  string Kurs)
        {
            clsKurs item = new clsKurs();   // New Temp-Variable

            item.ID		= ID;
            item.Datum	= Datum;			// mDatum auf Datum setzen.
            item.Kurs = Kurs;

            mCol.Add(item);				// cCol mit Temp-Variable auffüllen
            return item;
        }

        public clsKurs Kurs(int Index)           // Getter Kurs
        {
            // Throws ArgumentOutOfRangeException for an index below 0 or not less than KursCount.
            return mCol[Index];
        }

        public void Add(clsKurs Kurs)
        {
            // Stores the given instance without copying it, so later changes to that object show
            // up in the list.
            mCol.Add(Kurs);
        }

        //----- private Member ---------------------
        private List<clsKurs> mCol = new List<clsKurs>();
    } 
}
