/*
 * Combines a header control with one content control stacked beneath it in spDockItem, and
 * forwards most of its visible state (flags, title, icon, background) to that header. The header's
 * toggle, menu-click and change events are relayed as this item's own events. A size change is
 * pushed into the panel, the header and the content, with the content given the height that
 * remains after a 38-unit header strip. Toggle, Resize and MenuOpen identify the item by the base
 * Key. AddControl also turns on the header's ShowContextTable flag when it finds a data table in
 * the content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Mibelix.Banco.Option;
using Mibelix.Banco.Controls;

namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Interaction logic for MibelixDockItem.xaml
    /// </summary>
    public partial class MibelixDockItem:MibelixDockItemBase
    {
        public MibelixDockItem()
        {
            // InitializeComponent must run first, because the named header element is only
            // assigned there and the subscriptions below would otherwise hit null.
            InitializeComponent();
            header.Toggle += new MibelixDockHeader.ToggleEvent(RaiseToggle);
            header.MenuClick += new MibelixDockHeader.MenuClickEvent(RaiseMenuClick);
            header.Change += new MibelixDockHeader.ChangeEvent(RaiseChange);
        }

        /// <summary>
        /// Subscribers get both the item and its Key.
        /// </summary>
        public delegate void ToggleEvent(MibelixDockItem dock, string key);
        public event ToggleEvent Toggle;

        /// <summary>
        /// Only the new height is reported, truncated to int.
        /// </summary>
        public delegate void ResizeEvent(string Key, int NewSize);
        public event ResizeEvent Resize;

        /// <summary>
        /// The menu is passed by ref, so a handler can replace the ContextMenu instance and the
        /// replacement flows back to the caller of header_MenuOpen.
        /// </summary>
        public delegate void MenuOpenEvent(string key, ref ContextMenu conMenu);
        public event MenuOpenEvent MenuOpen;

        /// <summary>
        /// The content added by AddControl. It is null before then and after Clear, and while it is
        /// null SizeChanged resizes only the panel and the header.
        /// </summary>
        FrameworkElement mControl;

        /// <summary>
        /// Appends the content below the header. It then sets the header's ShowContextTable flag if
        /// a data table is found: the control itself, a direct child of an MibelixGrid or
        /// MibelixStackPanel, or a direct child of an MibelixGrid inside a ScrollViewer. Only that
        /// one level is searched.
        /// </summary>
        public void AddControl(FrameworkElement ctrl)
        {
            // Only the latest control is tracked, and an earlier one stays in the panel.
            mControl = ctrl;
            spDockItem.Children.Add(ctrl);
            // Any margin the caller set is overwritten, so the content lines up with the width set
            // in SizeChanged.
            ctrl.Margin = new Thickness(0);
            
            // The flag is reset first so a true left over from earlier content does not persist
            // when the new content has no table.
            header.ShowContextTable = false;
            if (Global.IsMibelixGrid(mControl))
            {
                header.ShowContextTable = true;
            }
            else
            {
                // For example, an MibelixGrid holding a table as a direct child sets the flag. A
                // table nested one level deeper inside that child is not found.
                if (mControl is Mibelix.Banco.Controls.MibelixGrid)
                {
                    Mibelix.Banco.Controls.MibelixGrid mGrid = ctrl as Mibelix.Banco.Controls.MibelixGrid;
                    foreach (FrameworkElement fw in mGrid.Children)
                    {
                        if (Global.IsMibelixGrid(fw))
                        {
                            header.ShowContextTable = true;
                            break;
                        }
                    }
                }
                else
                {

                    if (mControl is Mibelix.Banco.Controls.MibelixStackPanel)
                    {
                        Mibelix.Banco.Controls.MibelixStackPanel mSPanel = ctrl as Mibelix.Banco.Controls.MibelixStackPanel;
                        foreach (FrameworkElement fw in mSPanel.Children)
                        {
                            if (Global.IsMibelixGrid(fw))
                            {
                                header.ShowContextTable = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // The ScrollViewer's content must itself be an MibelixGrid, and only that
                        // grid's direct children are checked.
                        if (mControl is System.Windows.Controls.ScrollViewer)
                        {
                            System.Windows.Controls.ScrollViewer mSP = ctrl as System.Windows.Controls.ScrollViewer;
                            Mibelix.Banco.Controls.MibelixGrid agrd = mSP.Content as Mibelix.Banco.Controls.MibelixGrid;
                            // A ScrollViewer whose content is not an MibelixGrid leaves the flag
                            // false.
                            if (agrd != null)
                            {
                                foreach (FrameworkElement fw in agrd.Children)
                                {
                                    if (Global.IsMibelixGrid(fw))
                                    {
                                        header.ShowContextTable = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The item's current Page is copied into the header before the control is added. The
        /// Loaded handler copies it again.
        /// </summary>
        public void AddHeaderControl(FrameworkElement ctrl)
        {
            header.Page = Page;
            header.AddControl(ctrl);
        }

        #region Properties

        /// <summary>
        /// Not declared new, yet it still hides the control's own Background, so only the header is
        /// coloured. The Loaded handler later overwrites it with the page colour.
        /// </summary>
        public System.Windows.Media.Brush Background
        {
            get { return header.Background; }
            set { header.Background = value; }
        }

        /// <summary>
        /// These members hide the base members with new. Code holding an MibelixDockItemBase
        /// reference reaches the base members, not the header.
        /// </summary>
        public new bool CanClose
        {
            get { return header.CanClose; }
            set { header.CanClose = value; }
        }

        public new bool CanMinimize
        {
            get { return header.CanMinimize; }
            set { header.CanMinimize = value; }
        }

        public new bool CanMove
        {
            get { return header.CanMove; }
            set { header.CanMove = value; }
        }

        public new bool IsBottom
        {
            get { return header.IsBottom; }
            set { header.IsBottom = value; }
        }

        public new bool IsOpen
        {
            get { return header.IsOpen; }
            set { header.IsOpen = value; }
        }

        public new bool IsStartSeite
        {
            get { return header.IsStartSeite; }
            set { header.IsStartSeite = value; }
        }

        public new bool IsTop
        {
            get { return header.IsTop; }
            set { header.IsTop = value; }
        }

        /// <summary>
        /// The child at index 1 of spDockItem is removed whatever mControl held. If the panel has
        /// fewer than two children, RemoveAt throws.
        /// </summary>
        public void Clear()
        {
            mControl = null;
            spDockItem.Children.RemoveAt(1);
        }

        public bool ShowOption
        {
            get { return header.ShowOption; }
            set { header.ShowOption = value; }
        }

        public ImageSource Icon
        {
            get { return header.imgIcon.Source; }
            set 
            {
                // Hidden rather than Collapsed, so the icon's space in the header layout is kept.
                if (value == null)
                {
                    header.imgIcon.Source = null;
                    header.imgIcon.Visibility = Visibility.Hidden;
                }
                else
                {
                    header.imgIcon.Visibility = Visibility.Visible;
                    header.imgIcon.Source = value; 
                } 
            }
        }

        public string Title
        {
            get { return header.Title; }
            set { header.Title = value; } 
        }

        public string TitleRight
        {
            get { return header.TitleRight; }
            set { header.TitleRight = value; }
        }

        #endregion


        /// <summary>
        /// Example: a new size of 400×300 gives the content 400 wide and 262 high. At a height of
        /// 38 or less the content is not touched. In preview mode only its width is set.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            spDockItem.Width = e.NewSize.Width;
            spDockItem.Height = e.NewSize.Height;
            header.Width = e.NewSize.Width;
            if (e.NewSize.Height > 38)
            {
                if (mControl != null)
                {
                    mControl.Width = e.NewSize.Width;
                    if (!base.IsPreview)
                    {
                        mControl.Height = e.NewSize.Height - 38;
                    }
                }
            }
            // Raised on every size change, including heights of 38 or less.
            RaiseResize((int)e.NewSize.Height);
        }

        /// <summary>
        /// The close and open handlers raise the same Toggle event, so a subscriber cannot tell
        /// from the event which one was clicked.
        /// </summary>
        private void Close_MouseUp(object sender, MouseButtonEventArgs e)
        {
            RaiseToggle();
        }

        private void Open_MouseUp(object sender, MouseButtonEventArgs e)
        {
            RaiseToggle();
        }

        private void RaiseResize(int newSize)
        {
            // With no subscriber the resize is simply not reported.
            if (Resize != null) Resize(base.Key, newSize);
        }

        private void RaiseToggle()
        {
            if (Toggle != null) Toggle(this, base.Key);
        }

        /// <summary>
        /// Runs on every Loaded, replacing any Background set earlier with the colour for the base
        /// Page.
        /// </summary>
        private void MibelixDockBase_Loaded(object sender, RoutedEventArgs e)
        {
            header.Background = BralaLia.GetPageColor(base.Page);
            header.Page = base.Page;
        }

        /// <summary>
        /// The Key is added and the same ref menu is passed on. With no subscriber the menu comes
        /// back unchanged.
        /// </summary>
        private void header_MenuOpen(ref ContextMenu conMenu)
        {
            if (MenuOpen != null)
            {
                MenuOpen(base.Key, ref conMenu);
            }
        }
    }
}
