/*
 * Data types behind the grids: a generic event payload, a DataTable wrapper that notifies on
 * replacement, a DataGrid that re-raises sorting as its own event, and cell and row classes that
 * raise PropertyChanged. Rows keep their cells in a private list reachable only through Add and
 * Get. MibelixData is an ObservableCollection of such rows, so it reports added and removed rows
 * but not edits inside a row. Only Table, Text and Bold notify; CellData, RowData and RowObject do
 * not.
 */
using System.Windows.Controls;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Documents;
using System;
using System.Windows.Controls.Primitives;
using Mibelix.Banco.Controls;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Data;

namespace Mibelix.Banco.Grids
{
    /// <summary>
    /// Value has a public setter, so a handler can replace it and later handlers see the new value.
    /// </summary>
    public class ValueEventArgs<T> : EventArgs
    {
        public ValueEventArgs(T value)
        {
            Value = value;
        }

        public T Value
        { get; set; }
    }

    public class MibelixDataTable : INotifyPropertyChanged
    {
        private DataTable mTable;

        public DataTable Table
        {
            get
            {return mTable;}
            // Raises the event on every assignment, even when the same table is assigned again.
            set
            {
                mTable = value;
                OnChanged("Table");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }


    public class MibelixDataGridBase : DataGrid
    {
        public event EventHandler<ValueEventArgs<DataGridColumn>> Sorted;
        /// <summary>
        /// Runs the base sorting first, so Sorted fires only after the grid's own handling, and it
        /// passes the clicked column rather than a direction.
        /// </summary>
        protected override void OnSorting(DataGridSortingEventArgs eventArgs)
        {
            base.OnSorting(eventArgs);

            if (Sorted == null) return;
            var column = eventArgs.Column;
            Sorted(this, new ValueEventArgs<DataGridColumn>(column));
        }
    }

    public class MibelixDataCell : DataGridCell, INotifyPropertyChanged
    {
        private string _Text;
        private bool _Bold;

        public string Text
        {
            get { return _Text; }
            // Notifies on every assignment, even with an unchanged value.
            set
            {
                _Text = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Text"));
            }
        }

        public bool Bold
        {
            get { return _Bold; }
            set
            {
                _Bold = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Bold"));
            }
        }
        /// <summary>
        /// Changing CellData raises no event, so bindings to it do not refresh.
        /// </summary>
        public int CellData { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }

    public class MibelixDataRow : DataGridRow, INotifyPropertyChanged
    {
        /// <summary>
        /// Duplicates are allowed and insertion order sets each cell's index for Get.
        /// </summary>
        private List<MibelixDataCell> Cells { get; set; } = new List<MibelixDataCell>();
        private bool _Bold;

        public bool Bold
        {
            get { return _Bold; }
            set
            {
                _Bold = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Bold"));
            }
        }
        /// <summary>
        /// RowData and RowObject raise no change events.
        /// </summary>
        public int RowData { get; set; }
        public clsRowData RowObject { get; set; }

        public void Add(MibelixDataCell cell)
        {
            Cells.Add(cell);
        }
        /// <summary>
        /// Out-of-range indexes give null instead of throwing, e.g. with 3 cells Get(3) and Get(-1)
        /// both return null.
        /// </summary>
        public MibelixDataCell Get(int row)
        {
            if (row >= 0 && row < Cells.Count) return Cells[row];
            else return null;
        }


        public event PropertyChangedEventHandler PropertyChanged;
        private void OnChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }

    public class MibelixData : ObservableCollection<MibelixDataRow>
    {
    }
}
