/*
 * Maps category paths such as "Einnahmen:Lebensmittel:Backwaren" to rows of the Kategorien table.
 * Each level is a row linked to the level above through Parent and marked as income or expense
 * through Einnahmen. GetKatID resolves one path from text whose delimiter it detects, while
 * WriteToDB resolves all collected MibelixKategorieDaten entries, split on ':'. Both walk the path
 * level by level through GetID and, when saving is allowed, insert the missing levels with new
 * IDs.
 */
using Mibelix.Banco.Db;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Mibelix.Banco.Parser
{
    public class MibelixKategorie
    {
        public delegate void CallbackEventHandler(int Status, double pcnt, string Text);
        public event CallbackEventHandler CallbackEvent;
        private List<MibelixKategorieDaten> mList = null;
        /// <summary>
        /// Set when resolving a path inserted at least one level; reset at the start of each path.
        /// </summary>
        private bool mbNewKat = false;
        private int mNewID = 0;
        public MibelixKategorie()
        {
            mList = new List<MibelixKategorieDaten>();
        }

        public void Add(MibelixKategorieDaten cls)
        {
            mList.Add(cls);
        }
        /// <summary>
        /// A path that starts with a quote uses the character right after the closing quote.
        /// Otherwise the most frequent of tab, ';', ':', '§', '~' and '/' wins, with ties going to
        /// the one checked first, and '§' is used when none occurs. For "A:B;C;D" there is one ':'
        /// and two ';', so ';' is chosen. Once '~' wins, '/' is not counted.
        /// </summary>
        private char FindDelimiter(string sKat)
        {
            string cD = "§";
            int iPosE = 0;
            // GetKatID calls this only with a non-blank path, so the first character exists.
            if (sKat.Substring(0, 1) == "\"")
            {
                iPosE = sKat.IndexOf("\"", 1);

                if(iPosE > 0 && iPosE + 1 < sKat.Length) cD = sKat.Substring(iPosE+1, 1);               
            }
            else
            {
                int iCnt = CountChars(sKat, '\t');
                if (iCnt > 0)
                    cD = "\t";
                int i2 = CountChars(sKat, ';');
                if (i2 > iCnt)
                {
                    cD = ";";
                    iCnt = i2;
                }
                i2 = CountChars(sKat, ':');
                if (i2 > iCnt)
                {
                    cD = ":";
                    iCnt = i2;
                }
                i2 = CountChars(sKat, '§');
                if (i2 > iCnt)
                {
                    cD = "§";
                    iCnt = i2;
                }
                i2 = CountChars(sKat, '~');
                if (i2 > iCnt)
                {
                    cD = "~";
                    iCnt = i2;
                    return cD[0];
                }
                i2 = CountChars(sKat, '/');
                if (i2 > iCnt)
                {
                    cD = "/";
                    iCnt = i2;
                }
            }
            return cD[0];
        }

        private static int CountChars(string sLine, char sChar)
        {
            char[] arrC = sLine.ToCharArray();
            int iCnt = 0;

            foreach (char cD in arrC)
            {
                if (cD == sChar)
                    iCnt++;
            }
            return iCnt;
        }

        /// <summary>
        ///  Kat: Einnahmen:Lebensmittel:Backwaren
        /// </summary>
        /// <param name="sKat"></param>
        /// <returns></returns>
        public int GetKatID(string sKat, bool bEin, RecordSet rs, Connection db, bool bSave = true)
        {
            mbNewKat = false;
            mNewID = 0;
            // A blank path returns 0 without touching the table.
            if (sKat.Trim().Length == 0)
                return 0;
            char cDel = FindDelimiter(sKat);

            string[] sArr = sKat.Split(cDel);
            int iEIN = bEin ? 1 : 0;
            return GetID(sArr, iEIN, rs, db, bSave);
        }

        public int Count {get {return mList.Count;} }

        public MibelixKategorieDaten GetKategorie(int ind)
        {
            if (ind < Count)
                return mList[ind];
            else
                return null;
        }

        public void Clear()
        {
            mList.Clear();

        }
        /// <summary>
        /// Returns how many entries created at least one new category, not how many rows were
        /// inserted.
        /// </summary>
        public int WriteToDB(Connection db)
        {

            int ret = 0;
            string[] sArr = { }; // alle Kategorien <> 0

            RecordSet rs = new RecordSet("Select * from Kategorien", db);
            RecordSet rsX = new RecordSet();

            mNewID = rsX.GetMax("ID", "Kategorien", db) + 1;
            foreach (MibelixKategorieDaten cls in mList)
            {

                mbNewKat = false;
                // Entries are always split on ':'; the delimiter detection of GetKatID is not used
                // here.
                sArr = cls.Name.Split(':');
                int iEin = cls.Einnahme ? 1 : 0;
                GetID(sArr, iEin, rs, db, true);
                if (mbNewKat)
                {
                    mNewID++;
                    ret++;
                }
            }
            if (ret > 0)
                rs.Update();
            rs.Close();
            return ret;
        }
        /// <summary>
        /// Starts with parent 0 for the first level and uses each found or inserted ID as the
        /// parent of the next level, returning the ID of the last level. For
        /// ["Einnahmen","Lebensmittel"] it looks for "Einnahmen" with Parent 0, then for
        /// "Lebensmittel" with that row's ID as Parent. With bSave false the first missing level
        /// returns 0, even if earlier levels existed.
        /// </summary>
        private int GetID(string[] arrKat, int iEin, RecordSet rs, Connection db, bool bSave)
        {
            int IdKat = 0;
            int ID = 0;

            foreach (string sKat in arrKat)
            {
                if ((ID = GetKatID(sKat, IdKat, iEin, rs, db)) == 0)
                {
                    if (!bSave) return 0;
                    mbNewKat = true;
                    ID = InsertKat(sKat, IdKat, iEin, rs, db);
                    mNewID++;
                }
                IdKat = ID;
            }
            return ID;
        }

        /// <summary>
        /// Scans the record set from its first row; names must match exactly, including case and
        /// spaces.
        /// </summary>
        private int GetKatID(string sKat, int idKat, int iEin, RecordSet rs, Connection db)
        {
            rs.MoveFirst();
            while (!rs.EOF)
            {
                if (rs.GetValue("Kategorie") == sKat && rs.GetLong("Parent") == idKat && rs.GetLong("Einnahmen") == iEin)
                    return rs.GetLong("ID");
                rs.MoveNext();
            }
            return 0;
        }
        private int InsertKat(string sKat, int idKat, int iEin, RecordSet rs, Connection db)
        {
            RecordSet RX = new RecordSet();
            // The new ID is read from the table maximum on every insert rather than taken from the
            // running mNewID.
            mNewID = RX.GetMax("ID", "Kategorien", db) + 1;
            rs.AddNew();
            rs.SetLong("ID", mNewID);
            rs.SetValue("Kategorie", sKat);
            rs.SetLong("Parent", idKat);
            rs.SetLong("Einnahmen", iEin);
            rs.Update();
            return mNewID;
        }

      
    }


    public class MibelixKategorieDaten
    {
        public int ID { get; set; }
        public bool Einnahme { get; set; }
        public string Name { get; set; }

    }
}
