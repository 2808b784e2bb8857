/*
 * Stacks dock items as rows of a single-column grid, with one row per visible item, and opens or
 * closes rows with a height animation. Init loads the layout, stores the controls from the passed
 * StackPanel, puts the grid back as Content and then calls CreateGrid. CreateGrid clears the grid
 * and rebuilds it from Items, sorted by Align and then Pos. Each row is tagged with its item's
 * Key. ToggleState uses that tag to find the row to animate, and rdAnimation_Completed writes the
 * final height into the row so it stays after the animation ends.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Interaktionslogik für MibelixDock.xaml
    /// </summary>
    public partial class MibelixDock : MibelixDockBase
    {
        /// <summary>
        /// Height of a closed row, the MinHeight given to every row, and the height of each
        /// splitter.
        /// </summary>
        private const int MIN_HEIGHT = 38;

        private int MinDockHeight;

        public MibelixDock()
        {
            try
            {
                InitializeComponent();

                // Children declared in XAML are removed, so the grid holds only what CreateGrid
                // adds. Any exception is shown in a message box instead of being thrown from the
                // constructor.
                mDock.Children.Clear();
                
            }
            catch(System.Exception ex)
            {
                MessageBox.Show(ex.Message, "Konstruktor");
            }
        }

        ~MibelixDock()
        {
            SaveLayout();
        }

        public void Init(StackPanel sp)
        {
            Background = Brushes.Red;

            LoadLayout(false);
            SaveControls(sp as StackPanel);
            // A StackPanel given in the page as the dock's content has replaced the grid.
            Content = mDock;
            AddControlsToItems();
            CreateGrid();

            LoadFinished = true;
        }

        /// <summary>
        /// Runs the same sequence as the single-panel overload, without the red background. The
        /// header panel is stored after the content swap and before the items are built.
        /// </summary>
        public void Init(StackPanel sp,StackPanel spHeader)
        {            
            
            LoadLayout(false);
            SaveControls(sp as StackPanel);
            // A StackPanel given in the page as the dock's content has replaced the grid.
            Content = mDock;
            SaveControlsHeader(spHeader);
            AddControlsToItems();
            CreateGrid();

            LoadFinished = true;
        }

        /// <summary>
        /// Gives every item in Items, hidden ones included, the same background colour.
        /// </summary>
        public void SetColors()
        {
            foreach (var item in Items)
            {
                item.Background = BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.Mitte);
            }
        }

        /// <summary>
        /// Without this reset, rows and children from the previous build would add up on each call
        /// to CreateGrid.
        /// </summary>
        private void Clear()
        {
            MinDockHeight = 0;
            mDock.Children.Clear();
            mDock.ColumnDefinitions.Clear();
            mDock.RowDefinitions.Clear();
        }

        public override void CreateGrid()
        {

            try
            {
                Clear();

                // The query is deferred, so Count() and the foreach each run it. Hidden items get
                // no row at all.
                var elements = (from el in Items
                                where el.State != DockState.Hidden
                                orderby el.Align, el.Pos
                                select el);
                int Cols = 0;
                int iPos = 0;
                int Count = elements.Count();


                MibelixDockItem PrevEl = null;
                foreach (var item in elements)
                {
                    iPos++;
                    // Visible items are renumbered 1..n in display order, so gaps close. For
                    // example, Pos 2, 5 and 9 become 1, 2 and 3.
                    item.Pos = iPos;
                    // Count starts at the number of visible items, so the "last element"
                    // flag is set on the last visible panel.
                    Count--;

                    // Cols is the ref counter that AddRow increases, so it equals the number of
                    // rows added so far.
                    AddRow(ref Cols, item, Count == 0);

                    AddElement(mDock, item);

                    // A splitter goes in from the second row on, and only when both this item and
                    // the one above it can resize. For resizable A, resizable B and fixed C, only
                    // B's row gets a splitter.
                    if ((Cols > 1 && item.CanResize))
                    {                        
                        if (PrevEl != null && PrevEl.CanResize)
                        {
                            AddSplitter(mDock, item);
                        }
                    }


                    PrevEl = item;
                }

                MinDockHeight = MinDockHeight - MIN_HEIGHT;
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "CreateGrid");
            }
        }

        
        /// <summary>
        /// An open row that can resize, or that is the last row, is star-sized with ElementHeight
        /// as its weight. Two such rows with weights 100 and 300 share the free height 1:3. An open
        /// fixed row is locked to ElementHeight pixels, and a closed row is MIN_HEIGHT tall.
        /// </summary>
        private void AddRow(ref int Rows, MibelixDockItem el, bool LastElement)
        {
            RowDefinition rd = new RowDefinition();

            if (el.State == DockState.Open)
            {
                if (el.CanResize | LastElement)
                    rd.Height = new GridLength(el.ElementHeight, GridUnitType.Star);
                else
                {
                    rd.Height = new GridLength(el.ElementHeight, GridUnitType.Pixel);
                    rd.MaxHeight = el.ElementHeight;
                    rd.MinHeight = el.ElementHeight;
                }
            }
            else
                rd.Height = new GridLength(MIN_HEIGHT);


            // This runs after the branches above, so every row ends with MinHeight 38, including
            // fixed rows whose MinHeight was first set to ElementHeight.
            rd.MinHeight = MIN_HEIGHT;
            mDock.RowDefinitions.Add(rd);
            Rows = Rows + 1;
        }

        private void AddElement(Grid dock, MibelixDockItem item)
        {
            try
            {                
                // Uses the last row index, so it must run right after AddRow has added this item's
                // row.
                Grid.SetRow(item, dock.RowDefinitions.Count - 1);

                if (item.Pos == 1) item.IsTop = true;
                if (item.Pos == Items.Count) item.IsBottom = true;

                Grid.SetColumn(item, 0);
                dock.Children.Add(item);
                // GetRowDefFromKey finds this row later through the Key stored in its Tag.
                dock.RowDefinitions[dock.RowDefinitions.Count - 1].Tag = item.Key;
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "AddElement");
            }
        }

        private void AddSplitter(Grid dock, MibelixDockItem el)
        {
            GridSplitter gs = new GridSplitter();
            gs.ResizeDirection = GridResizeDirection.Rows;
            // The splitter sits at the top edge of the item's row. Dragging it moves the boundary
            // between the row above and this row.
            gs.ResizeBehavior = GridResizeBehavior.PreviousAndCurrent;
            gs.Height = MIN_HEIGHT;
            gs.VerticalAlignment = VerticalAlignment.Top;
            gs.HorizontalAlignment = HorizontalAlignment.Stretch;

            // Only this page and key get a different left margin; every other splitter uses the
            // margin in the else branch.
            if (el.Page == BralaLia.mibelixPages.KtoUmsaetze && el.Key== "umsvorschau")
            {
                gs.Margin = new System.Windows.Thickness(470, 0, 50, 0);
            }
            else
            {
                gs.Margin = new System.Windows.Thickness(30, 0, 50, 0);
            }
            gs.Background = Brushes.Transparent;
            gs.Visibility = Visibility.Visible;

            Grid.SetRow(gs, dock.RowDefinitions.Count - 1);
            Grid.SetColumn(gs, 0);
            dock.Children.Add(gs);
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {            
            // Keeps the grid the same size as the control.
            mDock.Width = e.NewSize.Width;
            mDock.Height = e.NewSize.Height;
        }

        public override void ToggleState(MibelixDockItem dock)
        {
            // Flips the state and animates the row over half a second between the control's
            // MinHeight and the item's ElementHeight. The layout is saved right away, not after
            // the animation.
            GridLengthAnimation animation = new GridLengthAnimation();
            if (dock.State == DockState.Open)
            {
                dock.State = DockState.Closed;
                animation.From = new GridLength(dock.ElementHeight);
                animation.To = new GridLength(MinHeight);
            }
            else
            {
                dock.State = DockState.Open;
                animation.From = new GridLength(MinHeight);
                animation.To = new GridLength(dock.ElementHeight);
            }

            dock.IsOpen = (dock.State == DockState.Open);

            animation.Duration = new System.Windows.Duration(System.TimeSpan.FromSeconds(.5));
            rdAnimated = GetRowDefFromKey(dock.Key);
            // The handler keeps this call's row in rdTarget and writes it back to rdAnimated
            // before rdAnimation_Completed runs. This matters because another toggle may have
            // replaced rdAnimated while this animation was still running.
            RowDefinition rdTarget = rdAnimated;
            animation.Completed += (s, e) => { rdAnimated = rdTarget; rdAnimation_Completed(s, e); };

            // Hidden items have no row. For them the state still flips and the layout is saved,
            // but nothing is animated.
            if (rdAnimated != null)
            rdAnimated.BeginAnimation(RowDefinition.HeightProperty, animation);

            SaveLayout();
        }


        // Workaround to persist Height value of last animation
        private void rdAnimation_Completed(object sender, System.EventArgs e)
        {

            AnimationClock clock = sender as AnimationClock;

            // The cast works because this handler is only attached to GridLengthAnimation
            // instances in ToggleState.
            GridLengthAnimation animationCompleted = (GridLengthAnimation)clock.Timeline;

            // rdAnimated is set to this animation's own row by the handler registered in
            // ToggleState just before this runs.
            rdAnimated.Height = animationCompleted.To;

            // An active animation overrides the local Height. Setting the final value locally and
            // then removing the animation with null keeps the row at that height, and lets a
            // splitter change it later.
            rdAnimated.BeginAnimation(RowDefinition.HeightProperty, null);
        }

        /// <summary>
        /// Returns the first row whose Tag equals the key, or null if none matches.
        /// </summary>
        private RowDefinition GetRowDefFromKey(string key)
        {
            foreach (RowDefinition rd in mDock.RowDefinitions)
            {
                if ((string)rd.Tag == key)
                {
                    return rd;
                }
            }

            return null;            
        }
    }
}
