using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Kopfzeile eines Dock-Elements (MibelixDockItem) und der Bereiche in frmUmsFilter:
    /// Titel, Icon, Steuerelemente im Kopf, Text rechts, Menü, Minimieren und Ausblenden.
    /// Die Ereignisse werden vom MibelixDockItem als eigene Ereignisse weitergereicht.
    /// </summary>
    public partial class MibelixDockHeader : UserControl
    {
        #region Events
        /// <summary>
        /// Minimieren/Öffnen angefragt (Doppelklick auf den Titel oder Klick auf das Symbol).
        /// IsOpen setzt der Empfänger.
        /// </summary>
        public delegate void ToggleEvent();
        public event ToggleEvent Toggle;

        /// <summary>
        /// Ein Eintrag des Menüs wurde gewählt; Key ist der Tag des Eintrags.
        /// </summary>
        public delegate void MenuClickEvent(string Key);
        public event MenuClickEvent MenuClick;

        /// <summary>
        /// Lage geändert ("up", "down", "first", "last", "top", "left", "right", "bottom", "column3")
        /// oder ausgeblendet ("hide").
        /// </summary>
        public delegate void ChangeEvent(string Changed);
        public event ChangeEvent Change;

        /// <summary>
        /// Vor dem Öffnen des Menüs: Empfänger ergänzen oder ersetzen das Menü.
        /// </summary>
        public delegate void MenuOpenEvent(ref ContextMenu conMenu);
        public event MenuOpenEvent MenuOpen;
        #endregion

        #region Fields
        private BralaLia.mibelixPages mPage = BralaLia.mibelixPages.UNBEKANNT;
        private bool mCanClose = false;
        private bool mCanMinimize = true;
        private bool mCanMove = false;
        private bool mIsOpen = true;
        private bool mShowOption = false;
        private bool mShowContextTable = false;
        #endregion

        public MibelixDockHeader()
        {
            InitializeComponent();
        }

        #region Properties
        public new Brush Background
        {
            get { return grdMain.Background; }
            set { grdMain.Background = value; }
        }

        public BralaLia.mibelixPages Page
        {
            get { return mPage; }
            set
            {
                mPage = value;
                grdMain.Background = BralaLia.GetPageColor(value);
            }
        }

        public string Title
        {
            get { return tbTitle.Text; }
            set { tbTitle.Text = value; }
        }

        public string TitleRight
        {
            get { return tbTitleRight.Text; }
            set { tbTitleRight.Text = value; }
        }

        public bool CanClose
        {
            get { return mCanClose; }
            set { mCanClose = value; tbClose.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool CanMinimize
        {
            get { return mCanMinimize; }
            set { mCanMinimize = value; tbToggle.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool CanMove
        {
            get { return mCanMove; }
            set { mCanMove = value; SetMenuVisibility(); }
        }

        /// <summary>
        /// Erstes Element: "Nach oben" ist im Menü gesperrt.
        /// </summary>
        public bool IsTop { get; set; }

        /// <summary>
        /// Letztes Element: "Nach unten" ist im Menü gesperrt.
        /// </summary>
        public bool IsBottom { get; set; }

        public bool IsStartSeite { get; set; }

        public bool IsOpen
        {
            get { return mIsOpen; }
            set
            {
                mIsOpen = value;
                tbToggle.Text = value ? "\u25B4" : "\u25BE";
                tbToggle.ToolTip = value ? "Minimieren" : "Öffnen";
            }
        }

        public bool ShowOption
        {
            get { return mShowOption; }
            set { mShowOption = value; SetMenuVisibility(); }
        }

        /// <summary>
        /// Der Inhalt ist eine Tabelle: das Menü bietet Anpassen, Suchen und Export an.
        /// </summary>
        public bool ShowContextTable
        {
            get { return mShowContextTable; }
            set { mShowContextTable = value; SetMenuVisibility(); }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Legt ein Steuerelement in den Kopf (zwischen Titel und Text rechts).
        /// </summary>
        public void AddControl(FrameworkElement ctrl)
        {
            spControls.Children.Add(ctrl);
        }
        #endregion

        #region Private Methods
        private void SetMenuVisibility()
        {
            tbMenu.Visibility = (mShowOption || mShowContextTable || mCanMove) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void RaiseToggle()
        {
            if (Toggle != null) Toggle();
        }

        private void RaiseChange(string changed)
        {
            if (Change != null) Change(changed);
        }

        private MenuItem NewItem(ContextMenu menu, string header, string tag, bool enabled = true)
        {
            MenuItem item = new MenuItem { Header = header, Tag = tag, IsEnabled = enabled };
            menu.Items.Add(item);
            return item;
        }

        private void NewChangeItem(ItemsControl parent, string header, string changed, bool enabled = true)
        {
            MenuItem item = new MenuItem { Header = header, Tag = changed, IsEnabled = enabled };
            item.Click += (s, e) =>
            {
                // Lage-Einträge gehen als Change, nicht als MenuClick hinaus.
                e.Handled = true;
                RaiseChange(changed);
            };
            parent.Items.Add(item);
        }

        /// <summary>
        /// Baut das Menü auf, lässt es vom Besitzer ergänzen und zeigt es an.
        /// </summary>
        private void ShowMenu()
        {
            ContextMenu conMenu = new ContextMenu();
            if (mShowContextTable)
            {
                NewItem(conMenu, "Tabelle anpassen", "tabanpassen");
                NewItem(conMenu, "Tabelle durchsuchen", "tabsuche");
                NewItem(conMenu, "Tabelle exportieren", "tabexport");
            }
            if (IsStartSeite)
            {
                if (conMenu.Items.Count > 0) conMenu.Items.Add(new Separator());
                NewItem(conMenu, "Aktualisieren", "refresh");
            }
            if (mCanMove)
            {
                if (conMenu.Items.Count > 0) conMenu.Items.Add(new Separator());
                NewChangeItem(conMenu, "Nach oben", "up", !IsTop);
                NewChangeItem(conMenu, "Nach unten", "down", !IsBottom);
                NewChangeItem(conMenu, "An den Anfang", "first", !IsTop);
                NewChangeItem(conMenu, "An das Ende", "last", !IsBottom);
                MenuItem mnuLage = new MenuItem { Header = "Anordnen" };
                NewChangeItem(mnuLage, "Oben", "top");
                NewChangeItem(mnuLage, "Links", "left");
                NewChangeItem(mnuLage, "Rechts", "right");
                NewChangeItem(mnuLage, "Dritte Spalte", "column3");
                NewChangeItem(mnuLage, "Unten", "bottom");
                conMenu.Items.Add(mnuLage);
            }
            if (mCanClose)
            {
                if (conMenu.Items.Count > 0) conMenu.Items.Add(new Separator());
                NewChangeItem(conMenu, "Ausblenden", "hide");
            }

            if (MenuOpen != null)
            {
                MenuOpen(ref conMenu);
            }
            if (conMenu == null || conMenu.Items.Count == 0) return;

            // Auch die Einträge des Besitzers haben nur einen Tag: ein Handler für alle.
            conMenu.AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(conMenu_Click));
            conMenu.PlacementTarget = tbMenu.Visibility == Visibility.Visible ? (UIElement)tbMenu : this;
            conMenu.IsOpen = true;
        }

        private void conMenu_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = e.OriginalSource as MenuItem;
            // Einträge mit Untermenü lösen nichts aus.
            if (item == null || item.Tag == null || item.HasItems) return;
            if (MenuClick != null) MenuClick(item.Tag.ToString());
        }
        #endregion

        #region Event Handler
        private void grdMain_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2 && mCanMinimize)
            {
                RaiseToggle();
            }
        }

        private void tbToggle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            RaiseToggle();
        }

        private void tbClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            RaiseChange("hide");
        }

        private void tbMenu_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            ShowMenu();
        }

        private void UserControl_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            ShowMenu();
        }
        #endregion
    }
}
