/*
 * Tab strip whose tabs are created in code with a caption, a tooltip and a string key stored in
 * Tag. Selecting a tab raises Click with that key, except for the selection change that follows
 * adding the first tab. Left and right buttons and the mouse wheel scroll the header row by
 * bringing the next hidden tab into view inside the template's HeaderScrollViewer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Interaktionslogik für MibelixTabs.xaml
    /// </summary>
    public partial class MibelixTabs : TabControl
    {
        /// <summary>
        /// Set when the first tab is added to an empty control. The next SelectionChanged, which
        /// comes when that tab becomes selected, is then swallowed instead of being reported as a
        /// click.
        /// </summary>
        bool added = false;

        public delegate void ClickDel(string key);
        public event ClickDel Click;

        public MibelixTabs()
        {
            this.InitializeComponent();
        }
        public void Add(string Caption, string Key)
        {
            TabItem item = new TabItem();
            item.Header = Caption;
            // Empty tooltip; the overload below sets a real one.
            item.ToolTip = "";
            item.Tag = Key;

            if (this.Items.Count == 0)
            {
                this.added = true;
            }
            this.Items.Add(item);
            item = null;
        }
        public void Add(string Caption, string Key, string ToolTip)
        {
            TabItem item = new TabItem();
            item.Header = Caption;
            item.ToolTip = ToolTip;
            item.Tag = Key;

            if (this.Items.Count == 0)
            {
                this.added = true;
            }
            this.Items.Add(item);
            item = null;
        }

        /// <summary>
        /// Selects each tab whose key matches; with duplicate keys the last match stays selected.
        /// Selecting raises SelectionChanged, so Click fires for it as well.
        /// </summary>
        public void SelectByKey(string key)
        {
            foreach (TabItem item in this.Items)
            {
                if (item.Tag.ToString() == key)
                    item.IsSelected = true;
            }
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stops the event from bubbling to parent elements. SelectionChanged bubbling up from
            // selectors inside tab content also reaches this handler and is stopped here too.
            e.Handled = true;
            if (added == true)
            {
                added = false;
                return;
            }

            TabItem tabItem = this.SelectedItem as TabItem;
            if (tabItem != null)
            {
                if (this.Click != null)
                    this.Click(tabItem.Tag.ToString());
            }
        }

        private void Button_Left_Click(object sender, RoutedEventArgs e)
        {
            this.BringNextIntoView(this.Items.OfType<FrameworkElement>());
        }

        private void Button_Right_Click(object sender, RoutedEventArgs e)
        {
            this.BringNextIntoView(this.Items.OfType<FrameworkElement>().Reverse());
        }

        private void HeaderPanel_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                this.BringNextIntoView(this.Items.OfType<FrameworkElement>());
            }
            else if (e.Delta < 0)
            {
                this.BringNextIntoView(this.Items.OfType<FrameworkElement>().Reverse());
            }
        }

        /// <summary>
        /// Expects the items ordered starting from the side being scrolled toward. If the first
        /// item is fully visible there is nothing to reveal. Otherwise it walks the hidden items up
        /// to the first visible one and reveals the last hidden item before it. Example: with tabs
        /// A to F and C to E visible, the order A,B,C reveals B, and the reversed order F,E reveals
        /// F.
        /// </summary>
        private void BringNextIntoView(System.Collections.Generic.IEnumerable<FrameworkElement> items)
        {
            ScrollViewer viewer = this.Template.FindName("HeaderScrollViewer", this) as ScrollViewer;
            if (items.Count() == 0 || IsFullyVisible(items.First(), viewer))
                return;

            FrameworkElement firstNotVisible = items.First();

            foreach (FrameworkElement item in items.Skip(1))
            {
                if (!IsFullyVisible(item, viewer))
                {
                    firstNotVisible = item;
                }
                else
                {
                    break;
                }
            }

            firstNotVisible.BringIntoView();
        }

        private bool IsFullyVisible(FrameworkElement element, FrameworkElement container)
        {
            // Maps the element's own rectangle into the container's coordinates. The element
            // counts as fully visible only if both corners lie inside the container's
            // 0..ActualWidth by 0..ActualHeight area.
            Rect bounds = element.TransformToAncestor(container).TransformBounds(new Rect(0.0, 0.0, element.ActualWidth, element.ActualHeight));
            Rect rect = new Rect(0.0, 0.0, container.ActualWidth, container.ActualHeight);
            return rect.Contains(bounds.TopLeft) && rect.Contains(bounds.BottomRight);
        }
    }
}
