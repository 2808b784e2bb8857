/*
 * Keeps a list of stocks, each with dated prices, in step with the Aktien and Kurse tables of the
 * database file Kurse.ai10. Every database method first calls OpenKurseDb, which copies a template
 * into place when the file is missing and stores the connection in the shared db field. Most
 * methods close the connection and null the field before returning. Stocks are matched to rows by
 * WKN, new IDs are the table's last ID plus one, and prices within a stock are matched by Datum.
 * Add and AddWithID change only memory, the ToDB methods also write through, and ReadDB rebuilds
 * the list from the file.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Secure;
using System;
using System.Collections.Generic;
using System.IO;

namespace Mibelix.Banco.Comm
{
    public class colAktien
    {
        private List<clsAktie> mCol = new List<clsAktie>();
        public bool WriteDB = false;
        private Connection db;
        private int mAbruf;

        /// <summary>
        /// Reading clamps a negative stored value to 0 and keeps the clamped value; Clear and every
        /// Add method reset it to 0.
        /// </summary>
        internal int Abruf
        {
            get
            {
                if (this.mAbruf < 0)
                    this.mAbruf = 0;
                return this.mAbruf;
            }
            set
            {
                this.mAbruf = value;
            }
        }

        /// <summary>
        /// Each stock is cleared before removal so its own price data is released too; removing at
        /// index 0 until the list is empty works for any count.
        /// </summary>
        public void Clear()
        {
            while (mCol.Count > 0)
            {
                clsAktie Item = mCol[0];
                Item.Clear();
                Item = null;
                mCol.RemoveAt(0);
            }
            mAbruf = 0;
        }

        public int Count
        {
            get
            {
                return mCol.Count;
            }
        }
        /// <summary>
        /// When set, ReadDB takes only the newest date per stock instead of loading all prices.
        /// </summary>
        private bool mNurNeue;
        public clsAktie Add(string WKN, string ISIN, string Name)
        {
            clsAktie Neu = new clsAktie();
            Neu.WKN = WKN;
            Neu.ISIN = ISIN;
            Neu.Name = Name;
            mCol.Add(Neu);
            mAbruf = 0;

            return Neu;
        }
        public clsAktie AddWithID(int ID, string WKN, string ISIN, string Name)
        {
            clsAktie Neu = new clsAktie();
            Neu.ID = ID;
            Neu.WKN = WKN;
            Neu.ISIN = ISIN;
            Neu.Name = Name;
            mCol.Add(Neu);
            mAbruf = 0;

            return Neu;
        }

        public clsAktie AddAktieToDB(string WKN, string ISIN, string Name)
        {
            clsAktie Neu = new clsAktie();
            Neu.WKN = WKN;
            Neu.ISIN = ISIN;
            Neu.Name = Name;
            Neu.ID = 0;

            bool found = false;

            // If the file cannot be opened, the stock comes back with ID 0 and is not added to the
            // list.
            if (!OpenKurseDb())
    				return Neu;
    			
    			int ID;
            RecordSet Temp = new Db.RecordSet("SELECT * FROM Aktien", db);
            Temp.MoveFirst();
            while (!Temp.EOF)
            {
                if (Neu.WKN == Temp.GetValue("WKN"))
                {
                    found = true;
                    break;
                }
                Temp.MoveNext();
            }
            if (found)
            {
                ID = Temp.GetLong("ID");
            }
            else
            {
                ID = Global.FindLastIDByDB(db, "Aktien");
                ID++;

                Temp.AddNew();
                // Names longer than 60 characters are cut before storing, and the returned object
                // keeps the shortened name.
                if (Neu.Name.Length > 60)
                    Neu.Name = Neu.Name.Substring(0, 60);
                Temp.SetValue("WKN", Neu.WKN);
                Temp.SetValue("ISIN", Neu.ISIN);
                Temp.SetValue("Name", Neu.Name);
                Temp.SetLong("ID", ID);
            }
            // Update also runs when an existing row was found and nothing was set on it. The
            // matched or new ID, such as last ID 41 becoming 42, goes onto the returned stock.
            Temp.Update();
            Temp.Close();
            db.Close();
            db = null;
            Neu.ID = ID;

            mCol.Add(Neu);
            mAbruf = 0;
            return Neu;
        }
        public clsKurs AddKursToDB(int AktienID, string Datum, string Kurs)
        {
            clsKurs Neu = new clsKurs();
            Neu.Datum = Datum;
            Neu.Kurs = Kurs;
            Neu.ID = 0;

            if (!OpenKurseDb())
    				return Neu;
            // The last ID is read before the lookup and incremented only when a new row is needed.
            int ID = Global.FindLastIDByDB(db, "Kurse");


            RecordSet temp = new Db.RecordSet("SELECT * FROM Kurse WHERE AktienID = " + AktienID.ToString(), db);
            // Find positions the cursor on this stock's row with the same Datum. EOF afterwards
            // means no price exists for that date yet, so the price is inserted; otherwise the
            // existing row is overwritten.
            temp.Find("Datum", Datum);
            bool neu = temp.EOF;
            if (temp.EOF)
            {
                temp.AddNew();
                temp.SetLong("AktienID", AktienID);
                ID++;
                temp.SetLong("ID", ID);
            }
            else
                ID = temp.GetLong("ID");
            temp.SetValue("Datum", Datum);
            temp.SetValue("Kurs", Kurs);
            temp.Update();
            temp.Close();
            db.Close();
            db = null;

            Neu.ID = ID;

            // Mirrors the write in memory: a new price is appended to the matching stock, and an
            // existing one gets the new value. A stock that is not in the list is left unchanged.
            foreach (clsAktie akt in mCol)
            {
                if (akt.ID == AktienID)
                {
                    if (neu)
                        akt.Add(Neu);
                    else
                        foreach (clsKurs item in akt.KursItems)
                            if (item.ID == ID)
                                item.Kurs = Kurs;
                }
            }
            return Neu;
        }
        /// <summary>
        /// There is no range check; an index outside 0 to Count - 1 throws from the list.
        /// </summary>
        public clsAktie Item(int Index)
        {
            return mCol[Index];
        }

        public bool WriteToDB()
        {
            return WriteToDB(null);
        }

        /// <summary>
        /// All inserts run in one transaction that is committed after the loop. IDs are counted up
        /// locally from the last IDs read at the start, so rows added in one run get distinct IDs.
        /// </summary>
        internal bool WriteToDB(ConnWin conWin)
        {
            if (!OpenKurseDb())
                return false;

            int LastAktienID = Global.FindLastIDByDB(db, "Aktien");
            int LastKursID = Global.FindLastIDByDB(db, "Kurse");
            RecordSet Aktien = new Db.RecordSet("SELECT * FROM Aktien", db);
            db.BeginTrans();
            for (int i = 0; i < mCol.Count; i++)
            {
                clsAktie akt = mCol[i];
                // Stocks without a WKN or without prices are skipped, and they are reported only
                // when a conWin is given.
                if (akt.WKN == "")
                {
                    if (conWin != null)
                        conWin.AppendText(akt.Name + ": Aktie hat keine WKN");
                }
                else if (akt.KursCount == 0)
                {
                    if (conWin != null)
                        conWin.AppendText(akt.Name + ": keine Kurse vorhanden ");
                }
                else
                {
                    if (conWin != null)
                        conWin.AppendText(akt.Name + ": " + akt.KursCount.ToString() + " Kurse speichern");

                    bool found = false;
                    // The scan restarts at the first row for each stock. An empty table skips the
                    // scan, so the stock is inserted.
                    if (!Aktien.EOF)
                    {
                        Aktien.MoveFirst();
                        while (!Aktien.EOF)
                        {
                            if (akt.WKN == Aktien.GetValue("WKN"))
                            {
                                found = true;
                                break;
                            }
                            Aktien.MoveNext();
                        }
                    }

                    int AktienID;
                    if (found)
                    {
                        AktienID = Aktien.GetLong("ID");
                    }
                    else
                    {
                        Aktien.AddNew();
                        if (akt.Name.Length > 60)
                            akt.Name = akt.Name.Substring(0, 60);
                        Aktien.SetValue("WKN", akt.WKN);
                        Aktien.SetValue("ISIN", akt.ISIN);
                        Aktien.SetValue("Name", akt.Name);
                        LastAktienID++;
                        Aktien.SetLong("ID", LastAktienID);
                        AktienID = LastAktienID;
                    }

                    RecordSet Kurse = new Db.RecordSet("SELECT * FROM Kurse WHERE AktienID = " + AktienID.ToString(), db);
                    for (int k = 0; k < akt.KursCount; k++)
                    {
                        // For each price, the date decides between insert and overwrite, the same
                        // rule AddKursToDB uses.
                        Kurse.Find("Datum", akt.Kurs(k).Datum);
                        if (Kurse.EOF)
                        {
                            Kurse.AddNew();
                            Kurse.SetLong("AktienID", AktienID);
                            LastKursID++;
                            Kurse.SetLong("ID", LastKursID);
                        }
                        Kurse.SetValue("Datum", akt.Kurs(k).Datum);
                        Kurse.SetValue("Kurs", akt.Kurs(k).Kurs);
                        // Progress is logged at k = 0, 1000, 2000 and so on.
                        if (k % 1000 == 0 && conWin != null)
                            conWin.AppendText("    " + k.ToString() + " von " + akt.KursCount.ToString());
                    }
                    // Kurse is flushed once per stock, and Aktien once after the loop before
                    // CommitTrans.
                    Kurse.Update();
                    Kurse.Close();
                }
            }
            Aktien.Update();
            db.CommitTrans();
            Aktien.Close();
            db.Close();
            db = null;
            return true;
        }

        public bool ReadDB()
        {
            RecordSet Kurse = new Db.RecordSet();
            // The list is cleared before the file is opened, so a failed open leaves it empty and
            // returns false.
            Clear();
            if (!OpenKurseDb())
                return false;

            RecordSet Temp = new Db.RecordSet("SELECT * FROM Aktien", db);
            if (!Temp.EOF)
            {
                Temp.MoveFirst();
                while (!Temp.EOF)
                {
                    int ID = Temp.GetLong("ID");
                    clsAktie akt = AddWithID(ID, Temp.GetValue("WKN"), Temp.GetValue("ISIN"), Temp.GetValue("Name"));
                    if (akt != null)
                    {
                        // In new-only mode the ten newest prices are queried, only the newest date
                        // goes into VonDatum, and no prices are loaded. Otherwise all prices are
                        // loaded in ascending date order.
                        if (mNurNeue)
                            Kurse.Open("SELECT * FROM Kurse WHERE AktienID = " + ID.ToString() + " ORDER BY Datum DESC Limit 10", db);
                        else
                            Kurse.Open("SELECT * FROM Kurse WHERE AktienID = " + ID.ToString() + " ORDER BY Datum", db);
                        if (!Kurse.EOF)
                        {
                            if (mNurNeue)
                            {
                                akt.VonDatum = Kurse.GetValue("Datum");
                            }
                            else
                            {
                                Kurse.MoveFirst();
                                // Ascending order puts the oldest date into VonDatum, and the last
                                // loaded price supplies BisDatum.
                                akt.VonDatum = Kurse.GetValue("Datum");
                                while (!Kurse.EOF)
                                {
                                    akt.KursAdd(Kurse.GetLong("ID"), Kurse.GetValue("Datum"), Kurse.GetValue("Kurs"));
                                    Kurse.MoveNext();
                                }
                                akt.BisDatum = akt.Kurs(akt.KursCount - 1).Datum;
                            }
                        }
                        // The same RecordSet object is reopened for each stock, so it has to be
                        // closed here before the next Open.
                        Kurse.Close();
                    }
                    Temp.MoveNext();
                }
            }
            Temp.Close();
            db.Close();
            db = null;
            return true;
        }

        public void DeleteFromDB(int AktienID)
        {
            if (AktienID > 0)
            {
                if (OpenKurseDb())
                {
                    // Prices are deleted before the stock row, so no price rows are left pointing
                    // to the removed ID; the in-memory list is not changed.
                    db.Execute("DELETE FROM Kurse WHERE AktienID = " + AktienID.ToString());
                    db.Execute("DELETE FROM Aktien WHERE ID = " + AktienID.ToString());
                    db.Close();
                    db = null;
                }
            }
            else
                BralaLia.MsgBox("Keine gültige Aktien-ID", "MibelixComm.Aktien.DeleteFromDB");
        }

        public void DeleteKursFromDB(int AktienID, int KursID)
        {
            if (AktienID > 0 && KursID > 0)
            {
                if (OpenKurseDb())
                {
                    db.Execute("DELETE FROM Kurse WHERE ID = " + KursID.ToString());
                    db.Close();
                    db = null;
                }
                // The list is updated even when the database could not be opened. The break after
                // Remove is needed because continuing a foreach over a changed list throws.
                foreach (clsAktie akt in mCol)
                {
                    if (akt.ID == AktienID)
                    {
                        foreach (clsKurs kurs in akt.KursItems)
                        {
                            if (kurs.ID == KursID)
                            {
                                akt.KursItems.Remove(kurs);
                                break;
                            }
                        }
                        break;
                    }
                }
            }
            else
                BralaLia.MsgBox("Keine gültige Aktien-ID oder Kurs-ID", "MibelixComm.Aktien.DeleteKursFromDB");
        }

        private bool OpenKurseDb()
        {
            // The database lives in the all-users path. When it is missing, the template from the
            // templates path is copied once, and only a missing template ends with a message and
            // false.
            string DbFile = BralaLia.GetSetting(BralaLia.mibelixSettings.PathAllUser) + "Kurse.ai10";   // wie ConvertTo7 sie übernimmt
            if (!File.Exists(DbFile))
            {
                string Vorlage = BralaLia.GetSetting(BralaLia.mibelixSettings.VorlagenPfad) + "Kurse.ai10";
                if (!File.Exists(Vorlage))
                {
                    BralaLia.MsgBox("Template-Datenbank Kurse.ai10 nicht vorhanden");
                    return false;
                }
                File.Copy(Vorlage, DbFile);
            }
            db = clsSecure.OpenConnection(DbFile);
            // Only a connection that reports state 1 counts as opened.
            return db.State() == 1;
        }

        /// <summary>
        /// Needs a non-null conWin, which it writes to without a check. For stocks with ID 0 it
        /// looks up the ID by WKN, or by ISIN when the WKN is empty; a stock that is not found
        /// keeps ID 0.
        /// </summary>
        internal void GetLastDatum(ConnWin conWin)
        {
            if (!OpenKurseDb())
                return;

            RecordSet Temp = new Db.RecordSet("SELECT * FROM Aktien", db);
            for (int i = 0; i < mCol.Count; i++)
            {
                clsAktie akt = mCol[i];
                if (akt.ID == 0 && Temp.State() == 1)
                {
                    Temp.MoveFirst();
                    while (!Temp.EOF)
                    {
                        if (akt.WKN != "")
                        {
                            if (Temp.GetValue("WKN") == akt.WKN)
                            {
                                akt.ID = Temp.GetLong("ID");
                                break;
                            }
                        }
                        else if (akt.ISIN != "")
                        {
                            if (Temp.GetValue("ISIN") == akt.ISIN)
                            {
                                akt.ID = Temp.GetLong("ID");
                                break;
                            }
                        }
                        Temp.MoveNext();
                    }
                    // Reaching EOF here means the scan found no matching row.
                    if (Temp.EOF)
                        conWin.AppendText("Aktie nicht gefunden: " + akt.Name);
                }

                // Prices come newest first, so the first row holds the latest date, which becomes
                // VonDatum.
                RecordSet Kurse = new Db.RecordSet("SELECT * FROM Kurse WHERE AktienID = " + akt.ID.ToString() + " ORDER BY Datum DESC Limit 10", db);
                if (Kurse.State() == 1)
                {
                    if (!Kurse.EOF)
                    {
                        akt.VonDatum = Kurse.GetValue("Datum");
                        conWin.AppendText(akt.WKN + ": Letztes Datum " + akt.VonDatum);
                    }
                    else
                        conWin.AppendText(akt.WKN + " ID = " + akt.ID.ToString() + " EOF");
                    Kurse.Close();
                }
                else
                    conWin.AppendText(akt.WKN + " ID = " + akt.ID.ToString() + " State = " + Kurse.State().ToString());
            }
            Temp.Close();
        }

        /// <summary>
        /// Updates the date and price of the matching entry in memory first, then in the database
        /// by price ID. Memory changes even when the file cannot be opened, and AktienID only
        /// selects the stock in memory.
        /// </summary>
        public void ChangeKurs(int AktienID, clsKurs kurs)
        {
            if (AktienID > 0)
            {
                foreach (clsAktie akt in mCol)
                {
                    if (akt.ID == AktienID)
                    {
                        foreach (clsKurs item in akt.KursItems)
                        {
                            if (item.ID == kurs.ID)
                            {
                                item.Datum = kurs.Datum;
                                item.Kurs = kurs.Kurs;
                            }
                        }
                    }
                }
                if (OpenKurseDb())
                {
                    RecordSet Temp = new Db.RecordSet("SELECT * FROM Kurse WHERE ID = " + kurs.ID.ToString(), db);
                    if (!Temp.EOF)
                    {
                        Temp.SetValue("Datum", kurs.Datum);
                        Temp.SetValue("Kurs", kurs.Kurs);
                        Temp.Update();
                    }
                    Temp.Close();
                    db.Close();
                    db = null;
                }
            }
            else
                BralaLia.MsgBox("Keine gültige Aktien-ID", "MibelixComm.Aktien.ChangeKurs");
        }
    }
}
