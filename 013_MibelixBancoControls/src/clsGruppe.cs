/*
 * Holds one tree-view group as plain data. Parent holds the ID of the group above it, and a group
 * can be built empty, from ID, parent and name, or from a record set row.
 */
using Mibelix.Banco.Db;
using System.Windows.Controls;

namespace Mibelix.Banco.Controls
{
    #region Klasse für eine TreeView Gruppe
    public class clsGruppe
    {
        public clsGruppe()
        {
        }

        public clsGruppe(int id, int parent, string name)
        {
            ID = id;
            Parent = parent;
            Name = name;
        }

        /// <summary>
        /// Reads the ID, Nr, Typ, Parent and Name columns of the current row. Level is not read
        /// here.
        /// </summary>
        public clsGruppe(RecordSet rs)
        {
            ID = rs.GetLong("ID");
            Nr = rs.GetLong("Nr");
            Typ = rs.GetLong("Typ");
            Parent = rs.GetLong("Parent");
            Name = rs.GetValue("Name");
        }

        public int ID { get; set; }
        public int Nr { get; set; }
        public int Typ { get; set; }
        public int Parent { get; set; }
        /// <summary>
        /// No constructor sets Level, so it stays 0 until a caller assigns it.
        /// </summary>
        public int Level { get; set; }
        public string Name { get; set; }
    }
    #endregion
}
