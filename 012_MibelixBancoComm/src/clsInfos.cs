/*
 * Keeps the message entries read from the messages table in clsFileInfo's database and records
 * whether the list has been filled. Reading and deleting both rebuild the whole list from the
 * table, so Infos matches the table after each call.
 */
using System.Collections.Generic;
using Mibelix.Banco.Comm;
using Mibelix.Banco.Db;
using Mibelix.Banco.Secure;

namespace Mibelix.Banco.Comm
{
    public class clsInfos
    {
        public List<clsFileInfo> Infos = new List<clsFileInfo>();
        public bool Loaded = false;

        public int CountUnread
        {
            get
            {
                int nr = 0;
                foreach (clsFileInfo info in Infos)
                {
                    // Counts entries whose IsRead is false, for example three entries with one
                    // read give 2.
                    if (!info.IsRead) nr++;
                }
                return nr;
            }
        }

        internal void Add(clsFileInfo info)
        {
            Infos.Add(info);
        }

        internal void Delete(int DateiNr)
        {
            Connection db = clsSecure.OpenConnection(clsFileInfo.DbPath);
            db.Execute("DELETE FROM messages WHERE nr = " + DateiNr.ToString());

            // After the delete the list is cleared and reloaded on the same connection, so the
            // removed entry leaves Infos too.
            Infos.Clear();
            ReadFromOpenDb(db);

            db.Close();
        }

        internal bool ReadFromDb()
        {
            // Cleared before the file check, so a missing database leaves an empty list and Loaded
            // unchanged.
            Infos.Clear();
            if (clsFileInfo.CheckAndCopyDb())
            {
                Connection db = clsSecure.OpenConnection(clsFileInfo.DbPath);
                bool ret = this.ReadFromOpenDb(db);
                db.Close();

                return ret;
            }
            else
                return false;
        }

        internal bool ReadFromOpenDb(Connection db)
        {
            // Appends to Infos without clearing it, which is why both callers clear first; a
            // stored read value of 1 means read, any other value unread.
            RecordSet rs = new RecordSet("SELECT * FROM messages", db);
            while (!rs.EOF)
            {
                clsFileInfo info = new clsFileInfo();

                info.DateiNummer   = rs.GetLong("nr");
                info.DateiName     = rs.GetValue("filename");
                info.VonDatum      = rs.GetValue("validfrom");
                info.BisDatum      = rs.GetValue("validto");
                info.Titel         = rs.GetValue("headline");
                info.Wichtigkeit   = rs.GetLong("priority");
                info.AnzeigeDauer  = rs.GetLong("displaytime");
                info.IsRead        = rs.GetLong("read") == 1 ? true : false;
                
                Infos.Add(info);

                rs.MoveNext();
            }

            rs.Close();
            Loaded = true;
            return true;
        }
    }
}
