using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace Mibelix.Banco.Serialize
{
    #region Tabellen

    /// <summary>
    /// Die gespeicherten Spalten-Einstellungen aller Tabellen eines Benutzers.
    /// </summary>
    public class MibelixGrid
    {
        public List<GridTable> Tables = new List<GridTable>();

        /// <summary>
        /// Index der zuletzt mit Table gesuchten Tabelle (-1: nicht gefunden). Wird nicht gespeichert.
        /// </summary>
        [XmlIgnore]
        public int TableIndex = -1;

        [XmlIgnore]
        public int Count
        {
            get { return Tables.Count; }
        }

        /// <summary>
        /// Liefert die erste Tabelle mit dem Schlüssel sKey oder null.
        /// </summary>
        public GridTable Table(string sKey)
        {
            for (int i = 0; i < Tables.Count; i++)
            {
                if (Tables[i].Key == sKey)
                {
                    TableIndex = i;
                    return Tables[i];
                }
            }
            TableIndex = -1;
            return null;
        }
    }

    /// <summary>
    /// Eine Tabelle: Schlüssel, Sortierung und Spalten.
    /// </summary>
    public class GridTable
    {
        public string Key { get; set; }
        public string SortCol { get; set; }
        public string SortDirection { get; set; }
        public bool ExtendLastCol { get; set; }
        public List<GridColumn> Columns = new List<GridColumn>();
    }

    /// <summary>
    /// Eine Spalte. Flag Bit 1 = sichtbar; DruckWidth &lt; 0: noch keine Druckbreite gespeichert.
    /// </summary>
    public class GridColumn
    {
        public string Name { get; set; }
        public string Binding { get; set; }
        public int Index { get; set; }
        public double Width { get; set; }
        public DataGridLengthUnitType WidthUnit { get; set; }
        public int Align { get; set; }
        public int Flag { get; set; }
        public int Type { get; set; }
        private int _DruckWidth = -1;
        public int DruckWidth { get { return _DruckWidth; } set { _DruckWidth = value; } }
    }

    #endregion
}
