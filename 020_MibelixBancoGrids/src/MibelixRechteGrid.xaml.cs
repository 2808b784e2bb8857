/*
 * Shows one row per account with six rights checkboxes, built from a colRechte and written back
 * into it. SetDataSet turns each clsRechte into a MibelixRechte row and puts an "Alle Konten" row
 * with ID -1 first, then a "Neue Konten" row with ID 0 for an item whose BLZ is "neu", then the
 * accounts. Checkbox clicks edit single rows, and the first row edits all rows at once. Reading
 * cRechte or IsChanged copies the row values back into the held clsRechte items by matching row ID
 * to KontoID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Mibelix.Banco.Option;
using Mibelix.Banco.Grids;

namespace Mibelix.Banco.Grids {

    public partial class MibelixRechteGrid : MibelixGridBase {
        private SolidColorBrush brNotSelected;
        private SolidColorBrush brSelected;
        private SolidColorBrush brKtoNotSelected;
        private SolidColorBrush brKtoSelected;
        private SolidColorBrush brFirstRow;
        /// <summary>
        /// Stays null after the parameterless constructor until cRechte is assigned; SetDataSet and
        /// the cRechte getter both need it.
        /// </summary>
        private colRechte aRechte;
        private bool[] bAllChecked = new bool[] { true, true, true, true, true, true };
        /// <summary>
        /// Set by every checkbox click and reset to false by SetDataSet.
        /// </summary>
        private bool mbChanged = false;
        /// <summary>
        /// When false, clicks are reverted or ignored and leave the rights unchanged.
        /// </summary>
        private bool _CanChangeRights = true;

        public event GridMouseOverEventHandler GridMouseOver;
        public delegate void GridMouseOverEventHandler(int Spalte, string Text);

        /// <summary>
        /// Rebuilt, not cleared, by SetDataSet, so any reference held from before a reload points
        /// at the old rows.
        /// </summary>
        public ObservableCollection<MibelixRechte> RechteDataSet { get; set; }

        public MibelixRechteGrid()
        {
            Init();
        }
        public MibelixRechteGrid(colRechte cRechte)
        {
            Init();
            aRechte = cRechte;
            // Init must come first, because SetDataSet uses aGrid, which InitializeComponent
            // creates.
            SetDataSet(cRechte.ItemList);
        }
        public colRechte cRechte
        {
            // Copies each row's six flags into the clsRechte whose KontoID equals the row ID,
            // taking the first match. The "Alle Konten" row (ID -1) and the "Neue Konten" row (ID
            // 0) map back only to items with those KontoIDs. Items without a matching row keep
            // their values. The same aRechte object is returned, changed in place.
            get
            {
                foreach (clsRechte recht in aRechte.ItemList)
                {
                    foreach (MibelixRechte rec in RechteDataSet)
                    {
                        if (rec.ID == recht.KontoID)
                        {
                            recht.Sichtbar = rec.Sichtbar;
                            recht.Umsatz = rec.Umsatz;
                            recht.Saldo = rec.Saldo;
                            recht.Buchen = rec.Buchen;
                            recht.Senden = rec.Senden;
                            recht.Abrufen = rec.Abrufen;
                            break;
                        }
                    }
                }
                return aRechte;
            }
            set
            {
                // Assigning rebuilds all rows through SetDataSet, which also resets mbChanged to
                // false.
                aRechte = value;
                SetDataSet(aRechte.ItemList);
            }
        }
        public bool IsChanged
        {
            get
            {
                // Reading the getter here runs its write-back, so checking IsChanged also pushes
                // the grid edits into aRechte.
                if (mbChanged) aRechte = cRechte;
                return mbChanged;
            }
            set
            {
                mbChanged = value; 
            }
        }
        public bool CanChangeRights
        {
            get { return _CanChangeRights; }
            set { _CanChangeRights = value; }
        }
        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
	        var text = FEHLER + e.Exception.ToString();
            MessageBox.Show(text, "MibelixRechteGrid", MessageBoxButton.OK, MessageBoxImage.Error);
	        // Marking the exception handled keeps the dispatcher from treating it as unhandled
	        // after the message box closes.
	        e.Handled = true;
        }
        public void Init()
        {
            // This must precede every access to aGrid below.
            InitializeComponent();
            brSelected = new SolidColorBrush(Color.FromArgb(255, 176, 255, 176));
            brNotSelected = new SolidColorBrush(Color.FromArgb(255, 255, 176, 176));
            brKtoSelected = new SolidColorBrush(Color.FromArgb(255, 0, 128, 0));
            brKtoNotSelected = new SolidColorBrush(Color.FromArgb(255, 128, 0, 0));
            brFirstRow = TryFindResource("DataGridHeaderBackgroundBrush") as SolidColorBrush;
            aGrid.ItemContainerGenerator.StatusChanged += ItemContainerChange;


            // mKey, mGridTyp and mGrid are base-class fields that tell MibelixGridBase which grid
            // it is working on.
            mKey = MibelixGridBase.eModus.RechteKonten.ToString();
            mGridTyp = MibelixGridBase.eGridTyp.RechteGrid;

            mGrid = aGrid;
            SetGridLookAndFeel();
            aGrid.DataContext = this.SetColors();

            Global.scbRechte = TryFindResource("KontoGridHeaderBackgroundBrush") as SolidColorBrush;

            // Overriding both highlight keys in this control's resources colours selected rows
            // with ZeileMarkiert even while the grid does not have keyboard focus.
            Resources[SystemColors.HighlightBrushKey] = Global.grdCustom.ZeileMarkiert;
            Resources[SystemColors.InactiveSelectionHighlightBrushKey] = Global.grdCustom.ZeileMarkiert;
            aGrid.ColumnHeaderStyle = MibelixStyles.GridHeaderStyle(aGrid);

        }
        private void ItemContainerChange(object sender, EventArgs e)
        {
            // The handler unsubscribes itself the first time the containers are generated, so it
            // acts only once.
            if (aGrid.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated) return;
            aGrid.ItemContainerGenerator.StatusChanged -= ItemContainerChange;
        }
        private void AddFirstRow()
        {
            // Starts a fresh collection, so this summary row is always at index 0, which
            // CheckBox_Click relies on.
            RechteDataSet = new ObservableCollection<MibelixRechte>();
            var rec = new MibelixRechte();
            rec.Sort = 0;
            rec.Konto = "Alle Konten";
            rec.Sichtbar = aRechte.HasRightAll(BralaLia.mibelixRights.KontoSichtbar);
            rec.Umsatz = aRechte.HasRightAll(BralaLia.mibelixRights.Umsatz);
            rec.Saldo = aRechte.HasRightAll(BralaLia.mibelixRights.Saldo);
            rec.Buchen = aRechte.HasRightAll(BralaLia.mibelixRights.Buchen);
            rec.Senden = aRechte.HasRightAll(BralaLia.mibelixRights.Senden);
            rec.Abrufen = aRechte.HasRightAll(BralaLia.mibelixRights.Abrufen);
            rec.Aktiv = true;
            rec.Row = 0;
            // Sort 0 and ID -1 keep this row first in both sortings and set it apart from the
            // account rows.
            rec.ID = -1;
            RechteDataSet.Add(rec);
        }
        /// <summary>
        /// Casts the selected item to MibelixRechte, the type of the grid items. The
        /// empty catch swallows any failure.
        /// </summary>
        public override void SetRowData(int row, int data)
        {
            try
            {
                MibelixRechte rec = (MibelixRechte)aGrid.Items[aGrid.SelectedIndex];
                // The row argument is not used: the ID goes to the selected row, so with no
                // selection the index -1 throws and nothing changes.
                rec.ID = Convert.ToInt32(data);
            }
            catch 
            {
            }
        }
        public override int GetRowData(int row)
        {
            try
            {
                MibelixRechte rec = (MibelixRechte)aGrid.Items[aGrid.SelectedIndex];
                return rec.ID;
            }
            catch
            {
                // 0 means nothing is selected, but 0 is also the ID of the "Neue Konten" row.
                return 0;
            }
        }
        private void SetDataSet(List<clsRechte> lRechte)
        {
            int i = 0, row = 1;
            mTable = new DataTable();
            // Gives the base-class table eight empty columns; the rows themselves live in
            // RechteDataSet.
            for (int j = 0; j < 8; j++)
            {
                mTable.Columns.Add();
            }
            // Active items come first, so row numbers are handed out in that order, starting at 1
            // because row 0 is the summary row.
            var lSort = lRechte.OrderByDescending(si => si.Aktiv).ToList();
            lRechte = lSort;

            RechteDataSet = new ObservableCollection<MibelixRechte>();
            var rec = new MibelixRechte();
            AddFirstRow();

            foreach (clsRechte recht in lRechte)
            {
                rec = new MibelixRechte();
                // The item marked with BLZ "neu" becomes the "Neue Konten" row, with Sort 1 and ID
                // 0, and always counts as active.
                if (recht.BLZ == "neu")
                {
                    rec.Konto = "Neue Konten";
                    rec.ID = 0;
                    rec.Sort = 1;
                    rec.Aktiv = true;
                }
                else
                {
                    rec.Konto = recht.Konto;
                    rec.ID = recht.KontoID;
                    rec.Sort = 2;
                    rec.Aktiv = recht.Aktiv;
                }
                rec.KontoName = recht.KontoName;
                rec.Sichtbar = recht.Sichtbar;
                rec.Umsatz = recht.Umsatz;
                rec.Saldo = recht.Saldo;
                rec.Buchen = recht.Buchen;
                rec.Senden = recht.Senden;
                rec.Abrufen = recht.Abrufen;
                rec.IsAbrufen = recht.IsAbrufen;
                rec.IsBuchen = recht.IsBuchen;
                rec.IsSaldo = recht.IsSaldo;
                rec.IsSenden = recht.IsSenden;
                rec.IsUmsatz = recht.IsUmsatz;
                rec.Row = row++;
                RechteDataSet.Add(rec);

                bAllChecked[0] = (bAllChecked[0] & recht.Sichtbar);
                bAllChecked[1] = (bAllChecked[1] & recht.Umsatz);
                bAllChecked[2] = (bAllChecked[2] & recht.Saldo);
                bAllChecked[3] = (bAllChecked[3] & recht.Buchen);
                bAllChecked[4] = (bAllChecked[4] & recht.Senden);
                bAllChecked[5] = (bAllChecked[5] & recht.Abrufen);

                i++;
            }
            // Final order: the summary row (Sort 0), then "Neue Konten" (Sort 1), then active
            // accounts and then inactive ones, each group by ascending ID. For example, accounts
            // with IDs 7 (inactive), 3 and 5 appear as 3, 5, 7.
            var lSortR = RechteDataSet.OrderBy(si => si.Sort).ThenByDescending(si => si.Aktiv).ThenBy(si => si.ID).ToList();
            RechteDataSet = new ObservableCollection<MibelixRechte>();
            foreach (MibelixRechte recs in lSortR)
            {
                RechteDataSet.Add(recs);
            }
            aGrid.ItemsSource = RechteDataSet;
            this.DataContext = this;
            // A freshly loaded set counts as unchanged.
            mbChanged = false;
        }
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
	            CheckBox chk = (CheckBox)sender;
	            bool bCheck = (bool)chk.IsChecked;
	            // Flipping the box back undoes the click the checkbox has already applied to
	            // itself. Returning here also leaves mbChanged unset.
	            if (!_CanChangeRights)
	            {
		            chk.IsChecked = !bCheck;
		            return;
	            }
		            
                // CurrentItem is the row of the current cell, which is the row whose checkbox was
                // clicked.
                MibelixRechte rec = aGrid.CurrentItem as MibelixRechte;
                int index = RechteDataSet.IndexOf(rec);
                if (index == 0)		// die erste Zeile mit allen Konten wird anders kontrolliert.
                {
                    AllCheckClick(sender, e);
                    return;
                }

                switch (chk.Name)
                {
                    // Hiding an account clears the Is flags of its other rights but keeps their
                    // stored values. With Umsatz true, unchecking Sichtbar makes IsUmsatz false,
                    // and checking it again makes IsUmsatz true.
                    case "Sichtbar": rec.Sichtbar = bCheck; rec.IsUmsatz = rec.Umsatz & bCheck; rec.IsSaldo = rec.Saldo & bCheck;
                        rec.IsBuchen = rec.Buchen & bCheck; rec.IsSenden = rec.Senden & bCheck; rec.IsAbrufen = rec.Abrufen & bCheck; break;
                    // For a single row, the Is flag follows the click directly, without reference
                    // to Sichtbar.
                    case "Umsatz": rec.Umsatz = bCheck; rec.IsUmsatz = bCheck; break;
                    case "Saldo": rec.Saldo = bCheck; rec.IsSaldo = bCheck; break;
                    case "Buchen": rec.Buchen = bCheck; rec.IsBuchen = bCheck; break;
                    case "Senden": rec.Senden = bCheck; rec.IsSenden = bCheck; break;
                    case "Abrufen": rec.Abrufen = bCheck; rec.IsAbrufen = bCheck; break;
                }
                // Putting the same object back at its index makes the ObservableCollection raise a
                // replace notification, so the bound row refreshes.
                RechteDataSet[index] = rec;

            }
            catch
            {
            }
            // This line sits after the catch, so mbChanged is set even when the try block failed.
            mbChanged = true;
        }
        private void AllCheckClick(object sender, RoutedEventArgs e)
        {
	        // The click is not reverted here, because CheckBox_Click already reverts it before
	        // calling this method.
	        if (!_CanChangeRights) return;
            try
            {
                CheckBox chk = (CheckBox)sender;
                bool bCheck = (bool)chk.IsChecked;
                switch (chk.Name)
                {
                    // Applies to every row, the summary row included. Each Is flag becomes the
                    // row's stored right AND the new visibility.
                    case "Sichtbar": 
                        foreach (MibelixRechte recht in RechteDataSet)
	                    {
                            recht.Sichtbar = bCheck;
                            recht.IsUmsatz = recht.Umsatz & bCheck;
                            recht.IsSaldo = recht.Saldo & bCheck;
                            recht.IsSenden = recht.Senden & bCheck;
                            recht.IsBuchen = recht.Buchen & bCheck;
                            recht.IsAbrufen = recht.Abrufen & bCheck;
	                    }break;
                                     
                    // Sets the right on every row, but its Is flag stays false on rows that are
                    // hidden. For example, checking Umsatz with Sichtbar false gives Umsatz true
                    // and IsUmsatz false.
                    case "Umsatz": foreach (MibelixRechte rec in RechteDataSet)
                        {
                            rec.Umsatz = bCheck;
                            rec.IsUmsatz = rec.Sichtbar & bCheck;
                        } break;

                    case "Saldo": foreach (MibelixRechte rec in RechteDataSet)
                        {
                            rec.Saldo = bCheck;
                            rec.IsSaldo = rec.Sichtbar & bCheck;
                        }break;

                    case "Buchen": foreach (MibelixRechte rec in RechteDataSet)
                        {
                            rec.Buchen = bCheck;
                            rec.IsBuchen = rec.Sichtbar & bCheck;
                        }break;

                    case "Senden": foreach (MibelixRechte rec in RechteDataSet)
                        {
                            rec.Senden = bCheck;
                            rec.IsSenden = rec.Sichtbar & bCheck;
                        }break;

                    case "Abrufen": foreach (MibelixRechte rec in RechteDataSet)
                        {
                            rec.Abrufen = bCheck;
                            rec.IsAbrufen = rec.Sichtbar & bCheck;
                        }break;
                }
            }
            catch
            {
            }
            mbChanged = true;

        }
        /// <summary>
        /// Returns null when no column has that display index or the cell has no ContentPresenter.
        /// </summary>
        private CheckBox GetCBAt(int row, int col, string chkName, DataGrid grd)
        {
            // spezielle Implementation von GetCell aus MibelixGridBase
            CheckBox chkBox = null;
            foreach (DataGridColumn dgCol in grd.Columns)
            {
                if (dgCol.DisplayIndex == col)
                {
                    DataGridCell dgCell = GetCell(grd, row, col);
                    ContentPresenter cp = (ContentPresenter)dgCell.Content;
                    if (cp != null)
                    {
                        // The checkbox is looked up by name inside the cell template that the
                        // presenter applies.
                        chkBox = (CheckBox)cp.ContentTemplate.FindName(chkName, cp);
                        return chkBox;
                    }
                    break;
                }
            }
            return chkBox;
        }
        private void aGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            DoPreviewKeyDown(sender, e);
        }
        private void Column_MouseEnter(object sender, MouseEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;
            int col = cell.Column.DisplayIndex;
            string Text = "";
            // Display columns 1 to 6 carry help text for the six rights; any other column sends
            // empty text.
            switch (col)
            {
                case 1: Text = "'Sichtbar' : Legt fest, welche Konten dem Benutzer angezeigt werden. &#x0a;Für Konten, die nicht sichtbar sind können die übrigen Rechte nicht vergeben werden."; break;
                case 2: Text = "'Umsätze' : Legt das Recht für folgende Punkte fest:  &#x0a;Umsätze anzeigen, Umsätze exportieren, Auswertung durchführen, Kontoauszüge, Kategorien bearbeiten"; break;
                case 3: Text = "'Salden' : bestimmt, für welche Konten und Depots der Saldo angezeigt wird.  &#x0a;Dies betrifft die Anzeige in allen Fenstern: Übersicht, Zahlung, Umsätze, Sammelaufträge ..."; break;
                case 4: Text = "'Buchen' : Folgende Aufträge können angelegt, geändert und gelöscht werden:  &#x0a;Zahlungen, Daueraufträge, Lastschriften, Auslandszahlung, Sammelaufträge, Kundenmeldung.  &#x0a;Über das Recht 'Aufträge senden' kann festgelegt werden, ob diese Aufträge versendet werden dürfen."; break;
                case 5: Text = "'Senden' : Senden von Aufträgen wie Überweisung, Lastschrift, Sammelauftrag, Wertpapierorder ... &#x0a;Falls 'Buchen' erlaubt, aber 'Aufträge senden' nicht, können die Aufträge erfasst, aber nicht versendet werden."; break;
                case 6: Text = "'Abrufen' : Legt fest, ob reine Abruf-Aufträge gesendet werden dürfen:  &#x0a;Umsätze holen, Saldo aktualisieren, Bestand an Daueraufträgen oder Terminüberweisungen holen, Wertpapierdepot abrufen"; break;
            }
            // Raised only when a handler is subscribed.
            GridMouseOver?.Invoke(col, Text);
        }
        private void aGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            DataGridColumn dgCol = e.Column;
            // Only the first two display columns can be sorted; setting Handled suppresses the
            // DataGrid's own sorting for the rest.
            if (dgCol.DisplayIndex > 1)
            {
                e.Handled = true;
                return;
            }
            // Any state other than Ascending, including the unsorted null state on the first
            // click, becomes Ascending, so repeated clicks alternate.
            ListSortDirection direction = (dgCol.SortDirection != ListSortDirection.Ascending)
                                                ? ListSortDirection.Ascending
                                                : ListSortDirection.Descending;

            // Set the sort order on the column
            dgCol.SortDirection = direction;
            
            aGrid.Items.SortDescriptions.Clear();
            // Sort and Aktiv come before the chosen column so the summary row and the "Neue
            // Konten" row stay on top and inactive accounts stay below the active ones.
            aGrid.Items.SortDescriptions.Add(new SortDescription("Sort", ListSortDirection.Ascending));
            aGrid.Items.SortDescriptions.Add(new SortDescription("Aktiv", ListSortDirection.Descending));
            if (dgCol.DisplayIndex == 0) aGrid.Items.SortDescriptions.Add(new SortDescription("Konto", direction));
            else aGrid.Items.SortDescriptions.Add(new SortDescription("KontoName", direction));
            // Handled stops the DataGrid from replacing these sort descriptions with its default
            // single-column sort.
            e.Handled = true;
        }
    }
}
