/*
 * Loads colour settings from the Farben table into memory, one ordered list per colour type.
 * clsFarben keeps a clsFarbTyp list for each type index from 1 to FARB_MAX. LeseFarben empties
 * them all, then either reads every type from the database ordered by Nr or, when the Farben
 * function is not allowed, builds only the four default transaction colours in memory. For the
 * transaction type it first writes the four defaults to an empty table and adds the debit-warning
 * row if none was read. Callers then take a list through Typ(n) and look up entries by position or
 * by Ref.
 */
using System;
using System.Collections.Generic;

namespace Mibelix.Banco.Option
{
    /// <summary>
    /// One colour entry: ID, Ref and Color are filled from the Farben columns ID, Ref and Farbe.
    /// Ref is the key FarbeByRef searches, and ID is 0 for entries built in memory.
    /// </summary>
    public class clsFarbe
    {
        public int ID { get; set; }
        public int Color { get; set; }
        public string Name { get; set; }
        public int Ref { get; set; }
    }

    /// <summary>
    /// Ordered list of the entries of one colour type: read rows follow the Nr order of the query,
    /// and an entry inserted at 0 comes before them.
    /// </summary>
    public class clsFarbTyp
    {
        List<clsFarbe> mFarben = new List<clsFarbe>();

        public void Add( clsFarbe farbe )
        {
            mFarben.Add( farbe );
        }

        public void Clear( )
        {
            mFarben.Clear( );
        }

        public int Count
        {
            get { return mFarben.Count; }
        }
        /// <summary>
        /// Returns null when Nr is at or past the end. A negative Nr is not checked and reaches the
        /// list indexer, which throws ArgumentOutOfRangeException.
        /// </summary>
        public clsFarbe Farbe( int Nr )
        {
            if ( mFarben.Count <= Nr )
                return null;
            else
                return mFarben[Nr];
        }

        /// <summary>
        /// Linear search that returns the first entry with a matching Ref, or null. With duplicate
        /// Refs the earlier position wins, so an entry inserted at 0 takes precedence.
        /// </summary>
        public clsFarbe FarbeByRef( int Ref )
        {
            for (int Cnt = 0; Cnt < mFarben.Count; Cnt++)
            {
                if ( mFarben[Cnt].Ref == Ref )
                {
                    return mFarben[Cnt];
                }
            }
            return null;
        }

        public void Insert( int index, clsFarbe farbe )
        {
            mFarben.Insert( index, farbe );
        }
    }

    public class clsFarben
    {
        /// <summary>
        /// One slot per type number; slot 0 is never filled and stays null.
        /// </summary>
        private clsFarbTyp[] mFarbTypen = new clsFarbTyp[ BanCoKonstanten.FARB_MAX+1 ];
            
        public clsFarben( )
        {
            for (int Count = 1; Count <= BanCoKonstanten.FARB_MAX; Count++)
            {
                mFarbTypen[Count] = new clsFarbTyp( );
            }
        }

        /// <summary>
        /// Called first by LeseFarben, so reading again replaces the lists instead of appending
        /// duplicates.
        /// </summary>
        void Clear()
        {
            for (int Count = 1; Count <= BanCoKonstanten.FARB_MAX; Count++)
            {
                mFarbTypen[Count].Clear( );
            }
        }

        /// <summary>
        /// No bounds check: 0 returns null and a number above FARB_MAX throws
        /// IndexOutOfRangeException.
        /// </summary>
        public clsFarbTyp Typ( int FarbTyp )
        {
            return mFarbTypen[FarbTyp];
        }

        public void LeseFarben(Mibelix.Banco.Db.Connection db)
        {
            // Set once any read row carries REG_TYP_UMB as Ref. It is not reset between types, but
            // it is only tested for FARB_TYP_UMS, which is type 1 and therefore read first.
            bool lLaschFarbe = false;

            // vorhanden Farben löschen
            Clear();

            // zuerst bestehende Farben einlesen
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Farben))
            {
                Mibelix.Banco.Db.RecordSet rs = new Mibelix.Banco.Db.RecordSet();
                for (int Typ = 1; Typ <= BanCoKonstanten.FARB_MAX; Typ++)
                {
                    // Sorting by Nr fixes the list positions that Farbe(int) later returns.
                    rs.Open("SELECT * FROM Farben WHERE Typ = " + Typ.ToString() + " ORDER BY Nr", db);
                    if (rs.State() == BanCoKonstanten.adStateOpen)
                    {
                        // An empty transaction type gets the four defaults written, including the
                        // REG_TYP_UMB row, so the read loop sets lLaschFarbe and SetzeLasFarbe is
                        // not called afterwards.
                        if ((rs.EOF) && (Typ == BanCoKonstanten.FARB_TYP_UMS))
                        {
                            SetzeStandardFarbenInDb(db, rs);
                        }

                        while (!rs.EOF)
                        {
                            clsFarbe farbe = new clsFarbe();
                            farbe.ID = rs.GetLong("ID");
                            farbe.Ref = rs.GetLong("Ref");
                            farbe.Color = rs.GetLong("Farbe");
                            farbe.Name = rs.GetValue("Name");
                            mFarbTypen[Typ].Add(farbe);
                            if (farbe.Ref == BanCoKonstanten.REG_TYP_UMB)
                            {
                                lLaschFarbe = true;
                            }
                            farbe = null;
                            rs.MoveNext();
                        }

                        // Ensures the transaction list always holds a debit-warning colour, even
                        // when stored rows exist without one.
                        if ((!lLaschFarbe) && (Typ == BanCoKonstanten.FARB_TYP_UMS))
                        {
                            SetzeLasFarbe(db, rs);
                        }
                        rs.Close();
                    }
                }
                rs = null;
            }
            else
            {
                // Without permission the database is not touched and only the transaction type
                // gets entries; types 2 to FARB_MAX stay empty.
                SetzeUmsStandardFarben();
            }
        }


        #region private section

        /// <summary>
        /// Expects rs open on the empty query for FARB_TYP_UMS. IDs continue from the current
        /// maximum: with a maximum of 12 the four rows get 13, 14, 15 and 16.
        /// </summary>
        private void SetzeStandardFarbenInDb(Mibelix.Banco.Db.Connection db, Mibelix.Banco.Db.RecordSet rs)
        {
            int lID = db.GetMax("ID", "Farben") + 1;

            // Lastschriftwarnung
            rs.AddNew();
            rs.SetLong("ID", lID);
            rs.SetLong("Ref", BanCoKonstanten.REG_TYP_UMB);
            rs.SetLong("Typ", BanCoKonstanten.FARB_TYP_UMS);
            rs.SetLong("Farbe", BanCoKonstanten.UMS_MARK_LAS);
            rs.SetValue("Name", "Lastschrift-Warnung");
            lID++;

            // rote Markierung
            rs.AddNew();
            rs.SetLong("ID", lID);
            rs.SetLong("Ref", BanCoKonstanten.UMS_FLAG_MARK_ROT);
            rs.SetLong("Typ", BanCoKonstanten.FARB_TYP_UMS);
            rs.SetLong("Farbe", BanCoKonstanten.UMS_MARK_ROT);
            rs.SetValue("Name", "rote Markierung");
            lID++;

            // gelbe Markierung
            rs.AddNew();
            rs.SetLong("ID", lID);
            rs.SetLong("Ref", BanCoKonstanten.UMS_FLAG_MARK_GEL);
            rs.SetLong("Typ", BanCoKonstanten.FARB_TYP_UMS);
            rs.SetLong("Farbe", BanCoKonstanten.UMS_MARK_GEL);
            rs.SetValue("Name", "gelbe Markierung");
            lID++;

            // grüne Markierung
            rs.AddNew();
            rs.SetLong("ID", lID);
            rs.SetLong("Ref", BanCoKonstanten.UMS_FLAG_MARK_GRU);
            rs.SetLong("Typ", BanCoKonstanten.FARB_TYP_UMS);
            rs.SetLong("Farbe", BanCoKonstanten.UMS_MARK_GRU);
            rs.SetValue("Name", "grüne Markierung");

            rs.Update();
            // Moves back to the first new row so that the read loop in LeseFarben picks up the
            // rows just written.
            rs.MoveFirst();
        }

        /// <summary>
        /// Same four entries and order as SetzeStandardFarbenInDb, but built only in memory and
        /// each given ID 0.
        /// </summary>
        private void SetzeUmsStandardFarben()
        {
            int lFarbTyp = BanCoKonstanten.FARB_TYP_UMS;
            clsFarbe farbe;

            // Lastschriftwarnung
            farbe = new clsFarbe();
            farbe.ID = 0;
            farbe.Ref = BanCoKonstanten.REG_TYP_UMB;
            farbe.Color = BanCoKonstanten.UMS_MARK_LAS;
            farbe.Name = "Lastschrift-Warnung";
            mFarbTypen[lFarbTyp].Add(farbe);

            // rote Markierung
            farbe = null;
            farbe = new clsFarbe();
            farbe.ID = 0;
            farbe.Ref = BanCoKonstanten.UMS_FLAG_MARK_ROT;
            farbe.Color = BanCoKonstanten.UMS_MARK_ROT;
            farbe.Name = "rote Markierung";
            mFarbTypen[lFarbTyp].Add(farbe);

            // gelbe Markierung
            farbe = null;
            farbe = new clsFarbe();
            farbe.ID = 0;
            farbe.Ref = BanCoKonstanten.UMS_FLAG_MARK_GEL;
            farbe.Color = BanCoKonstanten.UMS_MARK_GEL;
            farbe.Name = "gelbe Markierung";
            mFarbTypen[lFarbTyp].Add(farbe);
            
            // grüne Markierung
            farbe = null;
            farbe = new clsFarbe();
            farbe.ID = 0;
            farbe.Ref = BanCoKonstanten.UMS_FLAG_MARK_GRU;
            farbe.Color = BanCoKonstanten.UMS_MARK_GRU;
            farbe.Name = "grüne Markierung";
            mFarbTypen[lFarbTyp].Add(farbe);
            farbe = null;
        }

        /// <summary>
        /// Writes one debit-warning row with the next free ID, then inserts a matching entry at
        /// position 0 of the transaction list, ahead of the rows already read.
        /// </summary>
        private void SetzeLasFarbe(Mibelix.Banco.Db.Connection db, Mibelix.Banco.Db.RecordSet rs)
        {
            int lID = db.GetMax("ID", "Farben") + 1;
            rs.AddNew();
            rs.SetLong("ID", lID);
            rs.SetLong("Ref", BanCoKonstanten.REG_TYP_UMB);
            rs.SetLong("Typ", BanCoKonstanten.FARB_TYP_UMS);
            rs.SetLong("Farbe", BanCoKonstanten.UMS_MARK_LAS);
            rs.SetValue("Name", "Lastschrift-Warnung");
            rs.Update();
            
            clsFarbe farbe = new clsFarbe();
            farbe.ID = 0;
            farbe.Ref = BanCoKonstanten.REG_TYP_UMB;
            farbe.Color = BanCoKonstanten.UMS_MARK_LAS;
            farbe.Name = "Lastschrift-Warnung";
            mFarbTypen[BanCoKonstanten.FARB_TYP_UMS].Insert(0, farbe);
            farbe = null;
        }

        #endregion

    }
}
