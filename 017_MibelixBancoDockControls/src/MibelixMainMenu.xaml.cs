/*
 * Builds and manages a vertical WPF menu of page buttons inside spMenu. RefreshMenu rebuilds the
 * buttons from scratch, using permission checks, page flags and the archive mode, and the
 * constructor and the Archiv and PreviewLayout setters all call it. The selected page is kept in
 * mPage and pushed onto the buttons by the Page setter, and NextPage steps through the buttons in
 * the order they were added. Button clicks are passed on through the Click event. Size changes
 * share the height evenly among the buttons and pick a font size from the width.
 */
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Interaction logic for MibelixMainMenu.xaml
    /// </summary>
    public partial class MibelixMainMenu : UserControl
    {
        const int MIN_SIZE = 35;

        /// <summary>
        /// The page the menu should show as selected. RefreshMenu reapplies it through the Page
        /// setter after every rebuild, so it outlives the buttons.
        /// </summary>
        BralaLia.mibelixPages mPage = default;
        /// <summary>
        /// Starts at 16, the same value DoResize uses for widths of 160 and above.
        /// </summary>
        int mFontSize = 16;
        /// <summary>
        /// When true, RefreshMenu leaves out the payment, planning, portfolio, additional and
        /// message pages.
        /// </summary>
        bool mArchiv = false;
        bool mPreviewLayout = false;
        public MibelixMainMenu()
        {
            try
            {
                // InitializeComponent must run first, because RefreshMenu fills spMenu, which the
                // XAML creates.
                InitializeComponent();
                RefreshMenu();
            }
            catch(Exception ex)
            {
                // Any exception in building the menu is shown and swallowed, so the control can
                // exist with an incomplete menu.
                MessageBox.Show(ex.Message, "Konstruktor");
            }
        }
        /// <summary>
        /// Handlers receive the button's element name (for example "mnuUebersicht") and the page it
        /// stands for.
        /// </summary>
        public delegate void ClickDel(String key, BralaLia.mibelixPages page);
        public event ClickDel? Click;
        /// <summary>
        /// Attached to every button in AddMenu, so a click on any button reaches subscribers of
        /// this control's Click.
        /// </summary>
        private void Menu_Click(string key, BralaLia.mibelixPages page)
        {
            Click?.Invoke(key, page);
        }
        ~MibelixMainMenu() { }

        /// <summary>
        /// Setting the value always rebuilds the whole menu, even if it has not changed.
        /// </summary>
        public bool Archiv
        {
            get => mArchiv;

            set
            {
                mArchiv = value;
                RefreshMenu();
            }
        }

        public bool PreviewLayout
        {
            get => mPreviewLayout;

            set
            {
                mPreviewLayout = value;
                RefreshMenu();
                // This runs after RefreshMenu, so it overrides the single selection that the
                // rebuild restored. Every top-level button ends up selected, while mPage stays
                // unchanged.
                foreach (MibelixMenuItem item in spMenu.Children)
                {
                    item.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Searches only the top-level buttons. A page that exists only as a sub-item returns null.
        /// </summary>
        public MibelixMenuItem? MenuItem(BralaLia.mibelixPages page)
        {
            foreach (MibelixMenuItem item in spMenu.Children)
            {
                if(item.Page==page)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Moves the selection to the next top-level button in the order they were added, wrapping
        /// from the last button to the first.
        /// </summary>
        public void NextPage()
        {
            bool found = false;
            bool ok = false;
            foreach (MibelixMenuItem item in spMenu.Children)
            {
                // A selected button is cleared, and the flag makes the next unselected button
                // become the new selection. If every button is selected, as after PreviewLayout,
                // all are cleared and the flag is still set when the loop ends.
                if (item.IsSelected)
                {
                    found = true;
                    item.IsSelected = false;
                }
                else if (found)
                {
                    item.IsSelected = true;
                    mPage = item.Page;
                    found = false;
                    ok = true;
                }
            }
            // The flag survives the loop only when the last button was selected, so the first
            // button takes over. The Children[0] access is reached only if at least one button was
            // found.
            if (found)
            {   // the last page  selected - now select the first
                MibelixMenuItem? item = spMenu.Children[0] as MibelixMenuItem;
                if (item != null)
                {
                    item.IsSelected = true;
                    mPage = item.Page;
                    ok = true;
                }
            }
            // No button was selected at all, so the selection falls back to the overview page
            // through the Page setter.
            if (!ok)
            {
                Page = BralaLia.mibelixPages.OverView;
            }
        }
        /// <summary>
        /// Stores the page first, so mPage is kept even when no button matches it.
        /// </summary>
        public BralaLia.mibelixPages Page
        {
            get => mPage;
            set
            {
                mPage = value;
                foreach (MibelixMenuItem item in spMenu.Children)
                {
                    if (item.Page == value)
                    {
                        item.IsSelected = true;
                    }
                    else if (item.Children.Count > 0)
                    {
                        item.CheckSelectSubItem(value);
                    }
                    else
                    {
                        if (item.IsSelected) item.IsSelected = false;
                    }
                }
            }
        }
        /// <summary>
        /// This private int property hides the control's inherited FontSize inside this class, and
        /// every set pushes the value to all buttons.
        /// </summary>
        private int FontSize
        {
            get => mFontSize;
            set
            {
                mFontSize = value;
                SetFontSize();
            }
        }
        /// <summary>
        /// Rebuilds the menu in a fixed order. That order sets both the display order and the order
        /// NextPage cycles through.
        /// </summary>
        public void RefreshMenu()
        {
            this.Background = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.MenuBackground);
            this.Foreground = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.MenuForeground);
            // Removes the old buttons, so items returned earlier by MenuItem no longer belong to
            // the menu.
            spMenu.Children.Clear();

            AddMenu("mnuUebersicht", BralaLia.mibelixPages.OverView);
            AddMenu("mnuUmsaetze", BralaLia.mibelixPages.Turnover);
            if (!mArchiv)
            {

                AddMenu("mnuZahlung", BralaLia.mibelixPages.Zahlungen);
            }
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.aEditCollectiveOrder) && BralaLia.Flag.AnzPageSammel)
                AddMenu("mnuSammel", BralaLia.mibelixPages.Sammelauftrag);
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.aPaymentCenter) && BralaLia.Flag.AnzPageZahlVerkehr)
                AddMenu("mnuZahlungsverkehr", BralaLia.mibelixPages.Payment1);
            AddMenu("mnuAuftr", BralaLia.mibelixPages.Orders);
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.aEinstellung) && BralaLia.Flag.AnzPagePlanung && !mArchiv)
                AddMenu("mnuPlanung", BralaLia.mibelixPages.Settings);
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.aPortfolio) && BralaLia.Flag.AnzPageDepot && !mArchiv)
                AddMenu("mnuDepot", BralaLia.mibelixPages.Portfolio);
            if (BralaLia.Flag.AnzPageZusatz && !mArchiv)
                AddMenu("mnuZusatz", BralaLia.mibelixPages.Additional);
            if (!mArchiv)
            {
                AddMenu("mnuNachrichten", BralaLia.mibelixPages.BroadcastList);
            }
            // In the constructor the control has no layout yet, so ActualHeight and ActualWidth
            // are 0. Each button then gets the minimum height of 2 and font size 8 until
            // SizeChanged supplies the real size.
            DoResize(this.ActualHeight, this.ActualWidth);
            // Reapplies the remembered page to the freshly created buttons, which start out with
            // no selection from this control.
            Page = mPage;

        }
        /// <summary>
        /// Creates one top-level button whose caption comes from GetPageTitle, then adds the
        /// sub-items that belong to that page. Some groups are gated by their own permission check,
        /// and others are always added.
        /// </summary>
        private void AddMenu(string name, BralaLia.mibelixPages page)
        {
            MibelixMenuItem btn = new MibelixMenuItem { Name = name, Page = page, Text = BralaLia.GetPageTitle(page) };
            btn.MyBackground = Brushes.Black;

            btn.Click += Menu_Click;
            spMenu.Children.Add(btn);
            // Turnover, Portfolio and Settings get their sub-items only if the matching permission
            // is granted. Without it, the button has no sub-items, and the Page setter then clears
            // or selects it directly.
            if (page == BralaLia.mibelixPages.Turnover)
            {
                if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.aPrintPayment))
                {
                    btn.AddSubItem(BralaLia.mibelixPages.DiaryUmsatz);
                    btn.AddSubItem(BralaLia.mibelixPages.DiaryAvis);
                    btn.AddSubItem(BralaLia.mibelixPages.DiaryEDObrief);
                    btn.AddSubItem(BralaLia.mibelixPages.m4mu_Turnover);
                }
            }
            else if (page == BralaLia.mibelixPages.Payment1)
            {
                btn.AddSubItem(BralaLia.mibelixPages.LimitBookings);
                btn.AddSubItem(BralaLia.mibelixPages.OpenOrders);
                btn.AddSubItem(BralaLia.mibelixPages.Bankmeldungen);
            }
            else if (page == BralaLia.mibelixPages.Orders)
            {
                btn.AddSubItem(BralaLia.mibelixPages.EigeneOrder);
                btn.AddSubItem(BralaLia.mibelixPages.WorkingOrder);
            }
            else if (page == BralaLia.mibelixPages.Portfolio)
            {
                if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.aShow_Depot))
                {
                    btn.AddSubItem(BralaLia.mibelixPages.Depot_Analyse);
                    btn.AddSubItem(BralaLia.mibelixPages.Depot_Summary);
                    btn.AddSubItem(BralaLia.mibelixPages.FIFO_Summary);
                    btn.AddSubItem(BralaLia.mibelixPages.bookingList);
                }
            }
            else if (page == BralaLia.mibelixPages.Settings)
            {
                if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.aBCSetting))
                {
                    btn.AddSubItem(BralaLia.mibelixPages.Basis_Data);
                    btn.AddSubItem(BralaLia.mibelixPages.Zus_Data);
                    btn.AddSubItem(BralaLia.mibelixPages.SaldoEinstellung);
                }
            }
            else if (page == BralaLia.mibelixPages.Additional)
            {
                btn.AddSubItem(BralaLia.mibelixPages.Mailversand);
                btn.AddSubItem(BralaLia.mibelixPages.project);
                if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.aEquityCompleteness))
                {
                    btn.AddSubItem(BralaLia.mibelixPages.m4mu_bankfolder);
                }
                if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.aArchiv))
                {
                    btn.AddSubItem(BralaLia.mibelixPages.m4mu_WebCenter);
                }
                if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.aPersonalManaging))
                {
                    btn.AddSubItem(BralaLia.mibelixPages.Personen);
                }

            }
            else if (page == BralaLia.mibelixPages.BroadcastList)
            {
                btn.Clear();
                if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.aNewBroadcast))
                {
                    btn.AddSubItem(BralaLia.mibelixPages.Nachricht_Neu);
                }
                btn.AddSubItem(BralaLia.mibelixPages.Nachricht_iO);
                btn.AddSubItem(BralaLia.mibelixPages.Nachricht_Alle);
            }
        }
        private void SetSubText(MibelixMenuItem item, BralaLia.mibelixPages page)
        {
            switch (page)
            {
                case BralaLia.mibelixPages.m4mu_Turnover:
                    break;

            }
        }

        private void UserControl_SizeChanged(object sender,SizeChangedEventArgs e)
        {
            // Uses the new size from the event rather than the control's current size properties.
            DoResize(e.NewSize.Height, e.NewSize.Width);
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

        }
        private void DoResize(double height, double newWidth)
        {
            // calculate fontsize
            int count = spMenu.Children.Count;
            // The height is split evenly among all buttons, and margins are not subtracted. For
            // example, a height of 600 with 6 buttons gives each button 100. RefreshMenu always
            // adds at least three buttons, so count is never 0 after a rebuild.
            double dblHeight = (height - 0) / count - 0;
            // Keeps the height positive when the control is tiny or not yet laid out.
            if (dblHeight < 2) dblHeight = 2;
            double y = 0;
            foreach (UIElement item in this.spMenu.Children)
            {
                if (item is MibelixMenuItem menu)
                {
                    menu.Height = dblHeight;
                    // Pos is the button's top edge as a fraction of the control's height. Margins
                    // are counted in the running offset, so with height 600 and no margins the
                    // second button gets 100/600.
                    menu.Pos = y / this.ActualHeight;
                    y += dblHeight + menu.Margin.Top + menu.Margin.Bottom;
                }
            }
            // Font size rises in steps of 20 pixels of width. A width of 130 falls in the 120 to
            // 139 range and gets 12.
            int grenz = 100;
            if (newWidth < grenz)
            {
                FontSize = 8;
            }
            else if (newWidth < grenz + 20)
            {
                FontSize = 10;
            }
            else if (newWidth < grenz + 40)
            {
                FontSize = 12;
            }
            else if (newWidth < grenz + 60)
            {
                FontSize = 14;
            }
            else if (FontSize < 16)
            {
                FontSize = 16;
            }

        }

    }
}
