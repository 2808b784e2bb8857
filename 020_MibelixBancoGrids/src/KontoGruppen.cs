/*
 * Keeps an in-memory list of account-type groups read from the Gruppen table. Fill rebuilds the
 * list from a database connection, and the lookup methods then search it. Fill must run first: it
 * stores the connection in shared static state for AddStandardGroups, and it seeds five blank
 * groups when the table holds none of this type.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Db;
using Mibelix.Banco.Controls;

namespace Mibelix.Banco.Grids
{
    public static class KontoGruppen
    {
        /// <summary>
        /// Fill replaces this list rather than clearing it, so a list obtained earlier from Gruppen
        /// keeps its old contents.
        /// </summary>
        static List<clsGruppe> _Gruppen = new List<clsGruppe>();
        /// <summary>
        /// Set only by Fill and read by AddStandardGroups, so AddStandardGroups depends on a prior
        /// Fill.
        /// </summary>
        static Connection mDB;
        public static void Fill(Connection Db, bool keine = true)
        {
            clsGruppe cGruppe = new clsGruppe();
            _Gruppen = new List<clsGruppe>();
            mDB = Db;
            if (keine)
            {
                _Gruppen.Add(new clsGruppe(-1, 0, "keine"));
            }
            // This query only checks whether rows exist; its recordset is disposed before any
            // insert happens.
            using (RecordSet rs = new RecordSet("select * from Gruppen where typ = " + ((int)BralaLia.mibelixGruppenTyp.cbKonten).ToString() + " order by ID", mDB))
            {
                rs.MoveFirst();
                if (rs.EOF) AddStandardGroups();
            }
            // The query runs again so that rows just inserted by AddStandardGroups are read as
            // well.
            using (RecordSet rs = new RecordSet("select * from Gruppen where typ = " + ((int)BralaLia.mibelixGruppenTyp.cbKonten).ToString() + " order by ID", mDB))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                        cGruppe = new clsGruppe();
                        cGruppe.Name = rs.GetValue("Name");
                        cGruppe.ID = rs.GetLong("ID");
                        cGruppe.Nr = rs.GetLong("Nr");
                        cGruppe.Typ = rs.GetLong("Typ");
                        cGruppe.Parent = rs.GetLong("Parent");
                        _Gruppen.Add(cGruppe);
                    rs.MoveNext();
                }
            }
        }
        private static void AddStandardGroups()
        {
	        // New IDs continue after the table's current maximum; with a maximum of 40, the five
	        // rows get IDs 41 to 45 and Nr 1 to 5.
	        int ID = mDB.GetMax("ID", "Gruppen") + 1;
            using (RecordSet rs = new RecordSet("Select * from Gruppen where Typ = " + ((int)BralaLia.mibelixGruppenTyp.cbKonten).ToString(), mDB))
            {
                for (int i = 1; i < 6; i++)
                {
                    rs.AddNew();
                    rs.SetLong("ID", ID++);
                    rs.SetLong("Nr", i);
                    rs.SetLong("Typ", (int)BralaLia.mibelixGruppenTyp.cbKonten);
                    rs.SetLong("Parent", 0);
                    rs.SetValue("Name", "");
                }
                rs.Update();
            }
        }
        /// <summary>
        /// A linear search that returns the first match or null; before any Fill the list is empty,
        /// so it returns null.
        /// </summary>
        public static clsGruppe ItemByID(int ID)
        {
            foreach (clsGruppe item in _Gruppen)
            {
                if (item.ID == ID) return item;
            }
            return null;
        }
        public static clsGruppe ItemByNr(int Nr)
        {
            foreach (clsGruppe item in _Gruppen)
            {
                if (item.Nr == Nr) return item;
            }
            return null;
        }
        /// <summary>
        /// Returns the live list itself, so changes made by callers affect later lookups.
        /// </summary>
        public static List<clsGruppe> Gruppen
        {
            get { return _Gruppen; }
        }
    }
}
