/*
 * Lays out start-page tiles in a WPF Grid with up to three content columns. CreateGrid clears the
 * grids, picks one, two or three columns from the visible tiles and builds the column definitions.
 * It then walks all tiles sorted by DockAlign and Pos, giving each visible tile a row, its element
 * and, where one is needed, a row splitter. Top, Left and Bottom tiles are rows of mDock; Right
 * and Column3 tiles are rows of nested grids placed in mDock columns 2 and 4. Each row is tagged
 * with its tile's Key so ToggleState can find and animate it.
 */
using Mibelix.Banco.Option;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Mibelix.Banco.DockControls
{
    public class MibelixStartBase : MibelixDockBase
    {
        /// <summary>
        /// Height of a closed tile's row, minimum height of every tile row, and height of each row
        /// splitter over a tile's header.
        /// </summary>
        private const int MIN_HEIGHT = 35;    // Mindesthöhe
        private const int SPLIT_SIZE = 6;
        private const int COL_MIN = 100;

        public int BreiteColumn1 = 0;
        public int BreiteColumn2 = 0;

        /// <summary>
        /// Outer grid for the left column, the Top and Bottom rows and both nested grids; it must
        /// be assigned before Clear or CreateGrid runs, since neither checks it for null.
        /// </summary>
        protected Grid mDock;
        private Grid mDockColumn2;
        private Grid mDockColumn3;

        public const int GRID_UMSA = 0;
        public const int GRID_UMSN = 1;
        public const int GRID_UMSV = 2;
        public const int GRID_AUFT = 3;
        public const int GRID_LAST = 4;
        public const int GRID_UMSM = 5;
        public const int GRID_Dauer = 6;
        public const int GRID_Termin = 7;
        public const int GRID_Sent = 8;
        public int Columns = 2;

        // Startseite
        protected int mRowsTop = 0;    // Anzahl Kacheln oben
        /// <summary>
        /// Reset by each CreateGrid; mRowsTop is the mDock row where the nested grids and vertical
        /// splitters start, and mRowsLeft is how many rows they span.
        /// </summary>
        protected int mRowsBottom = 0; // Anzahl Kacheln unten
        protected int mRowsLeft = 0;   // Anzahl Kacheln links

        public MibelixStartBase()
        {
            try
            {
                mDockColumn2 = new Grid();
                mDockColumn3 = new Grid();
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message, "Konstruktor"); }
        }

        /// <summary>
        /// Clearing mDock's children also detaches the nested grids, which AddRowRight adds back
        /// when it gives one its first row.
        /// </summary>
        protected void Clear()
        {
            mDock.Children.Clear();
            mDockColumn2.Children.Clear();
            mDockColumn3.Children.Clear();
            mDock.ColumnDefinitions.Clear();
            mDock.RowDefinitions.Clear();
            mDockColumn2.ColumnDefinitions.Clear();
            mDockColumn2.RowDefinitions.Clear();
            mDockColumn3.ColumnDefinitions.Clear();
            mDockColumn3.RowDefinitions.Clear();
        }

        public override void CreateGrid()
        {
            try
            {
                // Aktuell Breiten holen
                BreiteColumn1 = BralaLia.Setting.StartBreiteLinks;
                BreiteColumn2 = BralaLia.Setting.StartBreiteColumn2;
                // Stored widths under 10 fall back to a star weight of 50.
                if (BreiteColumn1 < 10)
                    BreiteColumn1 = 50;
                if (BreiteColumn2 < 10)
                    BreiteColumn2 = 50;

                // erzeugt die Rows und Columns anhand gesetzten Items
                // Spalten links, rechts, mitte
                Clear();

                // erst prüfen, ob mehrere Spalten geöffnet sind?
                Columns = 1;
                // Three columns win over two. The break happens only on a visible Column3 tile.
                // Hidden tiles never widen the layout.
                foreach (MibelixDockItem el in Items)
                {
                    // sichtbare Kacheln
                    if (el.State != DockState.Hidden)
                    {
                        // A visible Left tile counts toward two columns just as a Right tile does;
                        // visible Top, Left and Column3 tiles give 1, then 2, then 3.
                        if ((el.Align == DockAlign.Left || el.Align == DockAlign.Right) && Columns == 1)
                            Columns = 2;
                        else
                        if (el.Align == DockAlign.Column3) { Columns = 3; break; }
                    }
                }
                CreateColumns(Columns);
                // Kacheln in Tabellen einbauen
                var Item = Items.OrderBy(el => el.Align).ThenBy(el => el.Pos).ToList();
                // pos runs over the sorted list including hidden tiles, so Pos is renumbered 1 to
                // n and AddElement's IsTop and IsBottom checks compare against the full Items
                // count.
                int pos = 0;
                // col1 and col2 count Right and Column3 tiles already placed, so only the first
                // tile in each nested grid goes without a splitter.
                int col1 = 0;
                int col2 = 0;
                mRowsLeft = 0;
                mRowsTop = 0;
                mRowsBottom = 0;
                foreach (MibelixDockItem el in Item)
                {
                    pos++;
                    el.Pos = pos;
                    if (el.State != DockState.Hidden)
                    {
                        AddRow(el);
                        AddElement(el);
                        // A Top, Left or Bottom tile gets a splitter whenever any tile, hidden
                        // ones included, sorts before it; a hidden tile at pos 1 still gives the
                        // first visible Top tile at pos 2 a splitter.
                        if (el.Align == DockAlign.Right && col1 > 0)
                        { AddSplitter(el); }
                        else
                        if (el.Align == DockAlign.Column3 && col2 > 0)
                        { AddSplitter(el); }
                        else
                        if (el.Align != DockAlign.Right && el.Align != DockAlign.Column3 && pos > 1)
                        { AddSplitter(el); }
                        // Counting happens after AddRow, so when the first Right or Column3 tile
                        // arrives the counters hold only tiles sorted ahead of it; any Align not
                        // matched here counts as a bottom row.
                        if (el.Align == DockAlign.Top)
                        {
                            mRowsTop++;
                        }
                        else
                        if (el.Align == DockAlign.Left)
                        {
                            mRowsLeft++;
                        }
                        else
                        if (el.Align == DockAlign.Right)
                        {
                            col1++;
                        }
                        else
                        if (el.Align == DockAlign.Column3)
                        {
                            col2++;
                        }
                        else
                            mRowsBottom++;
                    }
                }
                // Vertical splitters go into the 8-pixel separator columns 1 and 3.
                if (Columns >= 2)
                {
                    AddVerticalSplit(1);
                }
                if (Columns >= 3)
                {
                    AddVerticalSplit(3);
                }
            }
            catch (Exception ex)
            {
                // On an exception the message is shown and the grids stay as far as they were
                // built.
                MessageBox.Show(ex.Message, "CreateGrid");
            }
        }

        /// <summary>
        /// Content columns get star widths: column 0 takes BreiteColumn1, column 2 takes
        /// BreiteColumn2 only with three columns, and the last content column gets what is left of
        /// 100 (two columns) or 150 (three), at least 10. For example 50 and 50 give 50:50 or
        /// 50:50:50; BreiteColumn1 of 120 with two columns gives 120:10. Content columns keep at
        /// least COL_MIN pixels.
        /// </summary>
        protected void CreateColumns(int Columns)
        {
            // Column 1 (links) = Column 0
            // Splitter = Column 1
            // Column 2 (mitte) = Column 2
            // Splitter = Column 3
            // Column 3 (rechts) = Column 4
            int ColWidth = COL_MIN;
            int cols = 1; // Anzahl Spalten
            if (Columns > 1)
            {
                cols = 3;
                if (Columns > 2)
                {
                    ColWidth = 150;
                    cols = 5;
                }
            }
            for (int i = 0; i < cols; i++)
            {
                ColumnDefinition cd = new ColumnDefinition();
                if (i == 1 || i == 3)
                    cd.Width = new GridLength(8);   // Trennspalte
                else
                {
                    cd.MinWidth = COL_MIN;
                    if (i == 0)
                    {
                        cd.Width = new GridLength(BreiteColumn1, GridUnitType.Star);
                        ColWidth -= BreiteColumn1;
                    }
                    else
                    if (i == 2 && Columns > 2)
                    {
                        cd.Width = new GridLength(BreiteColumn2, GridUnitType.Star);
                        ColWidth -= BreiteColumn2;
                    }
                    else
                    {
                        if (ColWidth < 10)
                            ColWidth = 10;
                        cd.Width = new GridLength(ColWidth, GridUnitType.Star);
                    }
                }
                mDock.ColumnDefinitions.Add(cd);
            }
        }

        /// <summary>
        /// Top, Left and Bottom tiles get a row in mDock, Right tiles one in the column-2 grid,
        /// Column3 tiles one in the column-3 grid; any other Align adds no row.
        /// </summary>
        protected void AddRow(MibelixDockItemBase el)
        {
            if (el.Align == DockAlign.Top)
                AddRowLeft(el);
            else
            if (el.Align == DockAlign.Left)
                AddRowLeft(el);
            else
            if (el.Align == DockAlign.Right)
                AddRowRight(el, 2);
            else
            if (el.Align == DockAlign.Bottom)
                AddRowLeft(el);
            else
            if (el.Align == DockAlign.Column3)
                AddRowRight(el, 3);
        }

        protected void AddRowLeft(MibelixDockItemBase el)
        {
            RowDefinition rd = new RowDefinition();
            // An open tile's row is a star weight of its ElementHeight, so open tiles of 200 and
            // 100 share the free height 2:1; a closed tile shows only its header.
            if (el.State == DockState.Open)
                rd.Height = new GridLength(el.ElementHeight, GridUnitType.Star);
            else
                rd.Height = new GridLength(MIN_HEIGHT);    // MIN-Size für Header
            rd.MinHeight = MIN_HEIGHT;
            mDock.RowDefinitions.Add(rd);
        }

        protected void AddRowRight(MibelixDockItemBase el, int column)
        {
            Grid Item;
            if (column == 2)
            {
                Item = mDockColumn2;
            }
            else
            {
                Item = mDockColumn3;
            }
            // The first row of a nested grid also places that grid in mDock at row mRowsTop,
            // column 2 or 4, spanning the Left rows counted so far; the span is fixed here and
            // later Left rows do not extend it.
            if (Item.RowDefinitions.Count == 0)
            {
                // i.d.R. steht Right (column 2) weiter oben als Left
                // es müssen aber genauso viele Rows für Left angelegt werden
                if (mRowsLeft == 0)
                {
                    AddRowLeft(el);   // Row in Linkes Grid
                    mRowsLeft++;
                }
                Grid.SetRow(Item, mRowsTop);
                if (column == 2)
                    Grid.SetColumn(Item, 2);
                else
                    Grid.SetColumn(Item, 4);
                Grid.SetRowSpan(Item, mRowsLeft);   // in beide Left reinspannen
                mDock.Children.Add(Item);
            }
            // die eigentliche Row einfügen
            RowDefinition rd = new RowDefinition();
            if (el.State == DockState.Open)
                rd.Height = new GridLength(el.ElementHeight, GridUnitType.Star);
            else
                rd.Height = new GridLength(MIN_HEIGHT);    // MIN-Size für Header
            rd.MinHeight = MIN_HEIGHT;
            Item.RowDefinitions.Add(rd);
        }

        /// <summary>
        /// Element in die Tabelle einfügen
        /// </summary>
        /// <param name="el"></param>
        protected void AddElement(MibelixDockItemBase el)
        {
            try
            {
                Grid Item = null;
                if (el.Align == DockAlign.Right)
                    Item = mDockColumn2;
                else
                if (el.Align == DockAlign.Column3)
                {
                    Item = mDockColumn3;
                }
                else
                    Item = mDock;
                // Uses the row just added by AddRow, which must run first for the same tile.
                Grid.SetRow(el, Item.RowDefinitions.Count - 1);
                MibelixDockItem el1 = el as MibelixDockItem;
                if (object.ReferenceEquals(el1, null) == false)
                {
                    el1.IsOpen = el.State == DockState.Open;
                    el1.IsTop = el.Pos == 1;
                    // If the last tile in sort order is hidden, no shown tile is marked as bottom.
                    el1.IsBottom = el.Pos == Items.Count;
                }
                Grid.SetColumn(el, 0);
                Item.Children.Add(el);
                // This tag is what GetRowDefFromKey matches when ToggleState looks for the row.
                Item.RowDefinitions[Item.RowDefinitions.Count - 1].Tag = el.Key;
                if (el.Align == DockAlign.Top ||
                    el.Align == DockAlign.Bottom)
                    Grid.SetColumnSpan(el, 5);
                else
                    Grid.SetColumnSpan(el, 1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "MibelixStartSeite_AddElement");
            }
        }

        /// <summary>
        /// Splitter einfügen
        /// </summary>
        /// <param name="el"></param>
        protected void AddSplitter(MibelixDockItemBase el)
        {
            Grid Item = null;
            if (el.Align == DockAlign.Right)
                Item = mDockColumn2;
            else
            if (el.Align == DockAlign.Column3)
            {
                Item = mDockColumn3;
            }
            else
                Item = mDock;
            GridSplitter sp = new GridSplitter();
            sp.ResizeDirection = GridResizeDirection.Rows;
            // The splitter covers the top of the tile's own row, so dragging a header resizes this
            // row against the one above it.
            sp.ResizeBehavior = GridResizeBehavior.PreviousAndCurrent;
            sp.Height = MIN_HEIGHT;
            sp.VerticalAlignment = VerticalAlignment.Top;
            sp.HorizontalAlignment = HorizontalAlignment.Stretch;
            sp.Margin = new Thickness(20, 0, 50, 0);
            sp.Background = Brushes.Transparent;
            Grid.SetRow(sp, Item.RowDefinitions.Count - 1);
            if (el.Align == DockAlign.Right)
                Grid.SetColumn(sp, 3);
            if (el.Align == DockAlign.Column3)
                Grid.SetColumn(sp, 5);
            if (el.Align == DockAlign.Top ||
                    el.Align == DockAlign.Bottom)
                Grid.SetColumnSpan(sp, 3);
            Item.Children.Add(sp);
        }

        /// <summary>
        /// Vertikaler Splitter
        /// </summary>
        /// <param name="col"></param>
        protected void AddVerticalSplit(int col)
        {
            GridSplitter sp = new GridSplitter();
            sp.ResizeDirection = GridResizeDirection.Columns;
            // PreviousAndNext resizes the content columns on either side; with ShowsPreview the
            // widths change only when the drag ends.
            sp.ResizeBehavior = GridResizeBehavior.PreviousAndNext;
            sp.Width = SPLIT_SIZE;
            sp.VerticalAlignment = VerticalAlignment.Stretch;
            sp.HorizontalAlignment = HorizontalAlignment.Center;
            sp.Background = Brushes.Transparent;
            sp.ShowsPreview = true;
            // The splitter spans only the left-column band from mRowsTop down, so Top and Bottom
            // rows are not split.
            Grid.SetRow(sp, mRowsTop);
            Grid.SetColumn(sp, col);
            if (mRowsLeft > 0)
                Grid.SetRowSpan(sp, mRowsLeft);
            mDock.Children.Add(sp);
        }

        /// <summary>
        /// Closing animates from the tile's current height to this control's MinHeight; opening
        /// animates to ElementHeight, raised to at least 70 pixels. Setting State also raises the
        /// tile's "state" change unless DoRefresh is set.
        /// </summary>
        public override void ToggleState(MibelixDockItem dock)
        {
            GridLengthAnimation animation = new GridLengthAnimation();
            if (dock.State == DockState.Open)
            {
                dock.State = DockState.Closed;
                animation.From = new GridLength(dock.ActualHeight);
                animation.To = new GridLength(this.MinHeight);
            }
            else
            {
                dock.State = DockState.Open;
                animation.From = new GridLength(this.MinHeight);
                if (dock.ElementHeight < 70)
                    dock.ElementHeight = 70;
                animation.To = new GridLength(dock.ElementHeight);
            }
            dock.IsOpen = dock.State == DockState.Open;
            animation.Duration = new Duration(TimeSpan.FromSeconds(0.5));

            // Each completion handler first sets rdAnimated back to its own row, so toggling a
            // second tile before the first finishes leaves both rows right.
            rdAnimated = GetRowDefFromKey(dock.Key);
            RowDefinition rdTarget = rdAnimated;
            animation.Completed += (s, e) => { rdAnimated = rdTarget; rdAnimation_Completed(s, e); };
            // If no row carries the tile's Key the state still changes but nothing is animated.
            if (rdAnimated != null)
                rdAnimated.BeginAnimation(RowDefinition.HeightProperty, animation);
        }

        /// <summary>
        /// Writes the animation's end value as the row's local height and removes the animation so
        /// that value shows; the row then keeps a fixed pixel height instead of its star weight
        /// until CreateGrid rebuilds it.
        /// </summary>
        void rdAnimation_Completed(object sender, EventArgs e)
        {
            AnimationClock clock = sender as AnimationClock;
            GridLengthAnimation gla = clock.Timeline as GridLengthAnimation;
            rdAnimated.Height = gla.To;
            rdAnimated.BeginAnimation(RowDefinition.HeightProperty, null);
        }

        /// <summary>
        /// Searches mDock, then the column-2 grid, then the column-3 grid, returning the first row
        /// tagged with the key or null; with duplicate keys the earliest in that order wins.
        /// </summary>
        private RowDefinition GetRowDefFromKey(string key)
        {
            foreach (RowDefinition el in mDock.RowDefinitions)
            {
                if ((string)el.Tag == key)
                {
                    return el;
                }
            }
            foreach (RowDefinition el in mDockColumn2.RowDefinitions)
            {
                if ((string)el.Tag == key)
                {
                    return el;
                }
            }
            foreach (RowDefinition el in mDockColumn3.RowDefinitions)
            {
                if ((string)el.Tag == key)
                {
                    return el;
                }
            }
            return null;
        }
    }
}
