/*
 * Builds a vertical menu of MibelixMenuItem buttons in spMenu for either the payments page or the
 * status page, picking entries by the offline flag and by BralaLia.IsAllowed feature checks.
 * AddItems rebuilds the list only when Page or Offline has changed since the last build. It runs
 * on Loaded, on Refresh and on every Offline assignment, but not when Page is set, so Page has to
 * be set before one of those. Each rebuild and each SizeChanged ends in Resize, which spreads the
 * height over the items, switches the scrollbar, wraps long labels and picks a font size. Item
 * clicks go out through the Click event and then mark the item as selected.
 */
using Mibelix.Banco.Option;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Interaction logic for MibelixPageMenu.xaml
    /// </summary>
    public partial class MibelixPageMenu : UserControl
    {
        const int MIN_SIZE = 35;
        private BralaLia.mibelixPages mPage = BralaLia.mibelixPages.NotSet;
        /// <summary>
        /// Page value handed to each new item for its colouring; only the Zahlungen and Statusinfo
        /// branches of AddItems set it.
        /// </summary>
        private BralaLia.mibelixPages mPageColor = BralaLia.mibelixPages.NotSet;
        /// <summary>
        /// mPageLoaded and mOfflineLoaded record what the current items were built for. Because
        /// mPageLoaded starts at NotSet, a first AddItems with Page still NotSet and Offline false
        /// builds nothing.
        /// </summary>
        private BralaLia.mibelixPages mPageLoaded = BralaLia.mibelixPages.NotSet;
        private bool mOfflineLoaded = false;
        private bool mOffline = false;
        private string mSelected = "";
        /// <summary>
        /// Starts at 12; Resize replaces it with 8, 10, 12, 14 or 16.
        /// </summary>
        private int mFontSize = 12;
        public delegate void ClickDel(string key);
        public event ClickDel Click;

        public MibelixPageMenu()
        {
            try
            {
                // If InitializeComponent throws, the message is shown in a box and the constructor
                // returns normally instead of rethrowing.
                InitializeComponent();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Konstruktor");
            }
        }

        /// <summary>
        /// Shared handler for every item's Click. Subscribers receive the key first, then the item
        /// is highlighted through Selected, except on the status page, where clicks leave the
        /// selection unchanged.
        /// </summary>
        private void Menu_Click(string key, BralaLia.mibelixPages page)
        {
            if (Click != null) Click(key);
            if (this.mPage != BralaLia.mibelixPages.Statusinfo)
            {
                this.Selected = key;
            }
        }

        public BralaLia.mibelixPages Page
        {
            get { return mPage; }
            set { mPage = value; }
        }

        public void ItemEnabled(string key, bool isEnabled)
        {
            // Only the first item whose Key matches is changed; an unknown key changes nothing.
            foreach (MibelixMenuItem item in spMenu.Children)
            {
                if (item.Key == key)
                {
                    item.IsEnabled = isEnabled;
                    break;
                }
            }
        }

        public bool Offline
        {
            get { return mOffline; }
            set
            {
                mOffline = value;
                // Every assignment calls AddItems, which returns at once if neither Offline nor
                // Page differs from the last build.
                AddItems();
            }
        }

        public void Refresh()
        {
            // Colours come from the serializer's colour table. AddItems afterwards rebuilds only
            // if Page or Offline changed, so a plain refresh keeps the existing items.
            this.Background = BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.BackMenu);
            this.Foreground = BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.FontMenu);
            AddItems();
        }

        public string Selected
        {
            get
            {
                return mSelected;
            }
            set
            {
                // Selects every item whose Key equals the value and clears the rest. A key that
                // matches nothing deselects all items but is still stored.
                foreach (MibelixMenuItem item in spMenu.Children)
                {
                    if (item.Key == value)
                    {
                        item.IsSelected = true;
                    }
                    else if (item.IsSelected)
                    {
                        item.IsSelected = false;
                    }
                }
                mSelected = value;
            }
        }

        /// <summary>
        /// This private int property hides the inherited FontSize inside this class. Assignments in
        /// Resize land here and are pushed to each menu item by SetFontSize, not to the UserControl
        /// itself.
        /// </summary>
        private int FontSize
        {
            get { return mFontSize; }
            set
            {
                mFontSize = value;
                SetFontSize();
            }
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Resize(e.NewSize.Height, e.NewSize.Width);
        }

        private void SetFontSize()
        {
            foreach (MibelixMenuItem item in spMenu.Children)
            {
                item.FontSize = mFontSize;
            }
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            AddItems();
        }

        private void AddItems()
        {
            if (mPage == mPageLoaded && mOffline == mOfflineLoaded)
            {
                return;
            }
            mPageLoaded = mPage;
            mOfflineLoaded = mOffline;

            // Old items are discarded before the page branch, so for any page other than Zahlungen
            // or Statusinfo the menu stays empty.
            spMenu.Children.Clear();
            if (mPage == BralaLia.mibelixPages.Zahlungen)
            {
                mPageColor = BralaLia.mibelixPages.Zahlungen;
                // Offline payments offer only the three cash entries; online entries beyond the
                // fixed ones depend on IsAllowed for each optional function.
                if (mOffline)
                {
                    AddItem("Auszahlung", "OffAus");
                    AddItem("Einzahlung", "OffEin");
                    AddItem("Umbuchung", "OffUmb");
                }
                else
                {
                    AddItem("Überweisung", "Ueb");
                    if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.eSepaInstant)) AddItem("Echtzeitüberweisung", "Echt");
                    AddItem("Dauerauftrag", "DA");
                    AddItem("Terminüberweisung", "TU");
                    if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.IntDauerauftrag)) AddItem("Umbuchung", "Umb");
                    if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Auslandsueberweisung)) AddItem("Auslandsüberweisung", "Aus");
                    if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Lastschrift)) AddItem("Lastschrift", "Last");
                }
            }
            else if (mPage == BralaLia.mibelixPages.Statusinfo)
            {
                mPageColor = BralaLia.mibelixPages.Statusinfo;
                AddItem("Einzelaufträge", "Einzel");
                AddItem("Neue Zahlung", "ZahlungNeu");
                if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Rechnung)) AddItem("Fällige Rechnungen", "Rechnung");
                if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.MultiPayModule)) AddItem("Wiederkehrende Zahlungen", "MultiPay");
                AddItem("Terminaufträge", "Termin");
                AddItem("Sammelaufträge", "Sammel");
                AddItem("Datei importieren", "Import");
            }

            // Runs the layout with the current size so the new items get their height, label
            // wrapping and font size at once.
            Resize(this.ActualHeight, this.ActualWidth);
        }

        private void AddItem(string text, string key)
        {
            MibelixMenuItem item = new MibelixMenuItem();
            item.Text = text;
            item.Key = key;
            item.Page = mPageColor;
            item.Click += Menu_Click;
            spMenu.Children.Add(item);
        }

        private void Resize(double newHeight, double newWidth)
        {
            bool smallWidth = false;
            bool bigWidth = false;
            int anz = spMenu.Children.Count;
            int min = 30;
            int max = 80;
            if (mPage == BralaLia.mibelixPages.Statusinfo) min = 44;

            // Height per item: subtract 3 from the total, divide by the item count, then subtract
            // 2. Example: 300 high with 7 status items gives 297/7 - 2 ≈ 40.4, which is below the
            // status minimum of 44, so items get 44 and the scrollbar appears. With no items the
            // division yields infinity or NaN, and the loop below has nothing to size.
            double hoehe = ((newHeight - 3) / anz) - 2;
            if (hoehe < min)
            {
                hoehe = min;
                svScroller.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
            }
            else
            {
                svScroller.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                if (hoehe > max) hoehe = max;
            }
            int minWidth = 100;

            // On Zahlungen, labels wrap below 185 px only when items are taller than 40 px, and
            // then the font thresholds shift down to base 50. Narrow widths with short items leave
            // the labels as they were. Other pages wrap below 180 px and use base 80.
            if (mPage == BralaLia.mibelixPages.Zahlungen)
            {
                if (newWidth < 185)
                {
                    if (hoehe > 40d)
                    {
                        smallWidth = true;
                        minWidth -= 50;
                    }
                }
                else
                    bigWidth = true;
            }
            else
            {
                minWidth = 80;
                if (newWidth < 180)
                {
                    smallWidth = true;
                }
                else
                    bigWidth = true;
            }
            // Only the three long keys TU, Echt and Aus are rewritten, so wrapping and unwrapping
            // never touch the other labels.
            foreach (MibelixMenuItem item in spMenu.Children)
            {
                item.Height = hoehe;
                if (smallWidth)
                {
                    if (item.Key == "TU")
                    {
                        item.Text = "Termin-" + Environment.NewLine + "überweisung";
                    }
                    else if (item.Key == "Echt")
                    {
                        item.Text = "Echtzeit-" + Environment.NewLine + "überweisung";
                    }
                    else if (item.Key == "Aus")
                    {
                        item.Text = "Auslands-" + Environment.NewLine + "überweisung";
                    }
                }
                else if (bigWidth)
                {
                    if (item.Key == "TU")
                    {
                        item.Text = "Terminüberweisung";
                    }
                    else if (item.Key == "Echt")
                    {
                        item.Text = "Echtzeitüberweisung";
                    }
                    else if (item.Key == "Aus")
                    {
                        item.Text = "Auslandsüberweisung";
                    }
                }
            }
            // Font steps every 20 px above minWidth. Example: Zahlungen at 150 px with 35 px items
            // keeps minWidth 100; 150 is below 160, so the font becomes 14. At 150 px with 50 px
            // items minWidth is 50, 150 is at least 110, and the font becomes 16.
            if (newWidth < minWidth)
            {
                this.FontSize = 8;
            }
            else if (newWidth < minWidth + 20)
            {
                this.FontSize = 10;
            }
            else if (newWidth < minWidth + 40)
            {
                this.FontSize = 12;
            }
            else if (newWidth < minWidth + 60)
            {
                this.FontSize = 14;
            }
            else if (this.FontSize < 16)
            {
                this.FontSize = 16;
            }
        }

    }
}
