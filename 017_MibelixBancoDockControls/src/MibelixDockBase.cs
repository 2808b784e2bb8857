/*
 * Holds a list of dock items built from dock-bar records that BralaLia.Serializer returns for this
 * control's Key, and passes the items' events on to its own subscribers. LoadLayout clears the
 * list and rebuilds it. ReLoadLayout only updates items that already exist. Derived classes build
 * the visible layout in CreateGrid and handle maximize or close in ToggleState. Content and header
 * controls are taken out of stack panels and later attached to items by list index. Moves, state
 * changes and resizes renumber Pos and call SaveLayout, which writes Pos, Align, State and Height
 * back onto the serializer's records.
 */
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Derived classes must implement CreateGrid and ToggleState. LoadLayout does not call
    /// CreateGrid, so the caller has to build the grid after loading.
    /// </summary>
    public abstract class MibelixDockBase : UserControl
    {
        /// <summary>
        /// Raised from dock_Change only for change codes this class does not handle itself.
        /// </summary>
        public delegate void ChangeEvent(string Key, string Changed);
        public event ChangeEvent Change;

        public delegate void MenuClickEvent(string ItemKey, string MenuKey);
        public event MenuClickEvent MenuClick;

        /// <summary>
        /// The context menu is passed by ref, so a subscriber can replace the item's menu before it
        /// opens.
        /// </summary>
        public delegate void MenuOpenEvent(string key, ref ContextMenu conMenu);
        public event MenuOpenEvent MenuOpen;

        /// <summary>
        /// Raised after an item's resize has been applied, even if the new height was ignored.
        /// </summary>
        public delegate void ResizeEvent(MibelixDockItem item);
        public event ResizeEvent Resize;

        const int MARGIN = 0;

        /// <summary>
        /// New items in LoadLayout take this page and its color, so set Page before loading.
        /// </summary>
        private BralaLia.mibelixPages mPage = BralaLia.mibelixPages.Startseite;
        /// <summary>
        /// Resize, toggle, move and state changes save only while this is true. dock_Change and
        /// SwapKontenFunktionen call SaveLayout without checking it.
        /// </summary>
        public bool LoadFinished = false;

        /// <summary>
        /// The list order decides which control AddControlsToItems gives to each item. Pos is a
        /// separate display rank.
        /// </summary>
        private List<MibelixDockItem> mItems = new List<MibelixDockItem>();
        /// <summary>
        /// Controls, die auf die Items gelegt werden
        /// </summary>
        private List<FrameworkElement> mControls = new List<FrameworkElement>();
        /// <summary>
        /// Controls, die in die Header der Items gelegt werden
        /// </summary>
        private List<FrameworkElement> mHeaderControls = new List<FrameworkElement>();

        public MibelixDockBase()
        {
            LoadFinished = false;
            this.DoNotSave = false;
        }

        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public List<FrameworkElement> Controls
        {
            get { return mControls; }
        }

        /// <summary>
        /// When true, SaveLayout returns at once and no record is updated.
        /// </summary>
        public bool DoNotSave { get; set; }

        public List<MibelixDockItem> Items
        {
            get { return mItems; }
        }

        /// <summary>
        /// Returns the first item with a matching key, or null if none matches.
        /// </summary>
        public MibelixDockItem ItemByKey(string key)
        {
            var item = mItems.Where(it => it.Key == key).FirstOrDefault();
            return item;
        }

        public string Key { get; set; }

        public BralaLia.mibelixPages Page
        {
            get { return mPage; }
            // Recolors every existing item. MainMenu items always get light gray, while the others
            // get the page color.
            set
            {
                mPage = value;
                var br = BralaLia.GetPageColor(value);
                foreach (var item in mItems)
                {
                    if (this.Key == "MainMenu")
                    {
                        item.Background = BralaLia.Serializer.Colors.Farben.GetColor(Mibelix.Banco.Serialize.BanCoColors.eColors.hellGrau);
                    }
                    else
                    {
                        item.Background = br;
                    }
                }   
            }
        }
        /// <summary>
        /// Lädt Layout und erstellt dann die Dock-Bars 
        /// </summary>
        public void LoadLayout(bool isStartSeite)
        {
            try
            {
                // Clearing first means a null record list leaves the control with no items.
                Clear();
                var dbs = BralaLia.Serializer.DockBars(this.Key);

                if (dbs == null)
                {
                    MessageBox.Show("Serializer.Dockbars für " + this.Key + " gibt NULL zurück."
                        , "Dockbar.LoadLayout");
                    return;
                }

                // The extra Daten3 record is added to the returned list before items are created,
                // so it gets an item like any stored record.
                if (this.Key == "Uebersicht")
                {
                    AddUebersichtDaten3(dbs);
                }


                foreach (var d in dbs)
                {
                    var item = new MibelixDockItem()
                    {
                        Key = d.Key,
                        Title = d.Titel,
                        Pos = d.Pos,
                        Align = (DockAlign)d.Align,
                        State = (DockState)d.State,
                        ElementHeight = d.Height,
                        CanResize = d.CanResize,
                        CanClose = d.CanClose,
                        CanMinimize = d.CanMinimize,
                        ShowOption = d.ShowOption,
                        Page = this.mPage,
                        IsStartSeite = isStartSeite,
                        CanMove = isStartSeite,
                        Margin = new Thickness(0, 0, 0, 0),
                    };
                    item.Change += dock_Change;
                    item.Resize += dock_Resize;
                    item.Toggle += dock_Toggle;
                    item.MenuOpen += dock_MenuOpen;
                    item.MenuClick += dock_MenuClick;
                    item.Background = BralaLia.GetPageColor(this.mPage);
                    // These key pairs always show the option button, whatever the record says.
                    if ((Key == "Auswertung" && item.Key == "header") ||
                       (Key == "Budgetplanung" && item.Key == "Budget") ||
                       (Key == "PlanEingang" && item.Key == "header"))
                    {
                        item.ShowOption = true;
                    }

                    // An item that cannot be minimized must not start closed, so it is opened.
                    if (item.CanMinimize == false && item.State == DockState.Closed)
                    {
                        item.State = DockState.Open;
                    }

                    mItems.Add(item);
                    item = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "LoadLayout");
            }
        }

        /// <summary>
        /// erzeugt etwas höhere Version in Übersicht-Seite
        /// </summary>
        protected void AddUebersichtDaten3(List<DockBar> dbs)
        {
            // Returns early if Daten3 already exists, so loading again adds no duplicate. For
            // example, with 5 records the new one gets Pos 4.
            foreach (var d1 in dbs)
            {
                if (d1.Key == "Daten3") return;
            }
            var d = new DockBar()
            {
                Key = "Daten3",
                Titel = "Daten 3",
                Pos = dbs.Count-1,
                Align = 4,
                State = 2,
                Height = 10,
                CanResize = true,
                CanClose = true,
                CanMinimize = true,
                ShowOption = true,
            };
            dbs.Add(d);
        }
        /// <summary>
        /// Vertauscht Konten- und Funktionen-Script
        /// </summary>
        public void SwapKontenFunktionen()
        {
            // Works only on MainMenu. It takes the first item in the list, not the item at Pos 1:
            // at Pos 1 or lower it moves down to 2, otherwise it moves up to 1.
            if (Key == "MainMenu")
            {
                var it = Items[0];
                if (it.Pos < 2)
                {
                    MoveDown(it, 2);
                }
                else
                {
                    MoveUp(it, 1);
                }
                this.CreateGrid();
                SaveLayout();
            }
        }

        /// <summary>
        /// Nach SHOWOPTIONEN muss die Höhe neu geladen werden!
        /// </summary>
        public void ReLoadHeight()
        {
            // Reads the records into the existing items without recreating them, then rebuilds the
            // grid so changed heights take effect.
            ReLoadLayout(false);
            this.CreateGrid();
        }
        /// <summary>
        /// Lädt Layout neu. Erstellt die Dock-Bars aber nicht neu.
        /// </summary>
        public void ReLoadLayout(bool isStartSeite)
        {
            try
            {
                var dbs = BralaLia.Serializer.DockBars(this.Key);

                if (dbs == null)
                {
                    MessageBox.Show("Serializer.Dockbars für " + this.Key + " gibt NULL zurück."
                        , "Dockbar.LoadLayout");
                    return;
                }

                // A record without a matching item is skipped, and an item without a record keeps
                // its current values.
                foreach (var d in dbs)
                {
                    var item = this.ItemByKey(d.Key);
                    if (item != null)
                    {
                        item.DoRefresh = true;
                        item.Pos = d.Pos;
                        item.Align = (DockAlign)d.Align;
                        item.State = (DockState)d.State;
                        item.ElementHeight = d.Height;
                        item.CanResize = d.CanResize;
                        item.CanClose = d.CanClose;
                        item.CanMinimize = d.CanMinimize;
                        item.ShowOption = d.ShowOption;
                        item.DoRefresh = false;
                    }
                    item = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "LoadLayout");
            }
        }

        private void dock_MenuClick(string ItemKey, string MenuKey)
        {
            if (this.MenuClick != null)
            {
                MenuClick(ItemKey, MenuKey);
            }
        }

        /// <summary>
        /// Speichert Layout
        /// </summary>
        public void SaveLayout()
        {
            // Nothing is written while DoNotSave is set.
            if (this.DoNotSave) return;

            var newPos = 0;
            // Orders by alignment first, so Pos turns into one global rank across all columns. For
            // example, two items in the lower alignment at Pos 3 and 7 and one in a higher
            // alignment at Pos 1 get 1, 2 and 3.
            var items = mItems.
                   OrderBy(el => el.Align).
                   ThenBy(el => el.Pos);
            var dbs = BralaLia.Serializer.DockBars(this.Key);

            if (dbs == null)
            {
                MessageBox.Show("Serializer.Dockbars für " + this.Key + " gibt NULL zurück."
                    , "Dockbar.LoadLayout");
                return;
            }

            /// Liste geordnet durchgehen 
            /// --> Pos aktualisieren
            foreach (var el in items)
            {
                newPos++;
                // Every record with the item's key is updated. Records with no matching item keep
                // their old values.
                foreach (var s in dbs)
                {
                    if (el.Key == s.Key)
                    {
                        s.Pos = newPos;
                        s.Align = (int)el.Align;
                        s.State = (int)el.State;
                        if (s.CanResize)
                        {
                            // Height is copied only for records that allow resizing, so a fixed
                            // height is never overwritten.
                            s.Height = el.ElementHeight;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves each child of the panel into mControls in order, leaving the panel empty. Calling
        /// it again appends further controls instead of replacing them. A child that is not a
        /// FrameworkElement makes the cast throw.
        /// </summary>
        public void SaveControls(StackPanel sp)
        {
            while (sp.Children.Count > 0)
            {
                var fe = (FrameworkElement)sp.Children[0];
                this.mControls.Add(fe);
                sp.Children.Remove(fe);
            }
        }

        /// <summary>
        /// Same as SaveControls, but the controls go into the header list.
        /// </summary>
        public void SaveControlsHeader(StackPanel sp)
        {
            while (sp.Children.Count > 0)
            {
                var fe = (FrameworkElement)sp.Children[0];
                this.mHeaderControls.Add(fe);
                sp.Children.Remove(fe);
            }
        }

        /// <summary>
        /// Erstellt die Grid.Rows und Tabs
        /// </summary>
        public abstract void CreateGrid();

        /// <summary>
        /// Maximier- oder Schließen der Items 
        /// 
        /// </summary>
        public abstract void ToggleState(MibelixDockItem dock);

        public RowDefinition rdAnimated = null;
        /// <summary>
        /// When true, changes from items neither rebuild the grid nor save.
        /// </summary>
        protected bool IsPreview = false;


        /// <summary>
        /// Lets each item release its contents before the list is emptied. The collected controls
        /// stay, so they can be attached again after a reload.
        /// </summary>
        public void Clear()
        {
            foreach (var it in this.mItems)
            {
                it.Clear();
            }
            this.mItems.Clear();
        }

        public void AddControlsToItems()
        {
            try
            {
                // Pairs controls and items by list index. Controls or items beyond the shorter
                // list are left out.
                for (int i = 0; i < mControls.Count && i < mItems.Count; i++)
                {
                    var item = mItems[i];
                    item.AddControl(mControls[i]);
                }
                // Header controls are paired the same way, independently of the content controls.
                for (int i = 0; i < mHeaderControls.Count && i < mItems.Count; i++)
                {
                    var item = mItems[i];
                    item.AddHeaderControl(mHeaderControls[i]);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "AddControlsToItems");
            }
        }
        /// <summary>
        /// Eine DockBar wurde verändert
        /// </summary>
        private void dock_Change(string Key, string Changed)
        {
            var it = ItemByKey(Key);
            if (it == null) return;
            // Alignment codes only change Align. first moves to Pos 1, last to the item count, and
            // up and down move one step.
            if (Changed == "top")
                it.Align = DockAlign.Top;
            else if (Changed == "left")
                it.Align = DockAlign.Left;
            else if (Changed == "right")
                it.Align = DockAlign.Right;
            else if (Changed == "bottom")
                it.Align = DockAlign.Bottom;
            else if (Changed == "column3")
                it.Align = DockAlign.Column3;
            else if (Changed == "first")
                MoveUp(it, 1);
            else if (Changed == "last")
                MoveDown(it, mItems.Count);
            else if (Changed == "up")
                MoveUp(it, it.Pos - 1);
            else if (Changed == "down")
                MoveDown(it, it.Pos + 1);
            else if (Changed == "state")
            { 
                StateChanged(it); 
            }
            else
            {
                // Unknown codes go to subscribers and return without rebuilding or saving.
                if (Change != null)
                    Change(Key, Changed);
                return;
            }
            // Moves may already have saved through LoadFinished, so saving here can write the
            // layout twice.
            if (IsPreview == false)
            {
                this.CreateGrid();
                SaveLayout();
            }
        }
        /// <summary>
        /// Der Bar wurde vergrößert/vergrößert.
        /// Wird erst aufgerufen, wenn die Maus losgelassen wurde
        /// </summary>
        private void dock_Resize(string Key, int newSize)
        {
            var item = ItemByKey(Key);
            if (item == null) return;
            // A new size is kept only for open, resizable items, but the save and the Resize event
            // still happen.
            if (item.State == DockState.Open)
            {
                if (item.CanResize)
                    item.ElementHeight = newSize;
            }
            if (this.LoadFinished)
            {
                SaveLayout();
            }
            if (Resize != null)
            {
                this.Resize(item);
            }
        }
        /// <summary>
        /// Maximier- oder Schließen der Items angefragt
        /// Durch
        ///  1. Doppelklick auf Titel
        ///  2. Klick auf Maximier/Schließen-Icons
        /// </summary>
        private void dock_Toggle(MibelixDockItem dock, string Key)
        {
            // The derived class decides the new state, then the layout is saved once loading is
            // finished.
            ToggleState(dock);
            if (this.LoadFinished)
            {
                SaveLayout();
            }
        }
        /// <summary>
        /// MenuOpen bei einem Item wurde aufgerufen
        /// </summary>
        private void dock_MenuOpen(string key, ref ContextMenu conMenu)
        {
            if (this.MenuOpen != null)
            {
                MenuOpen(key, ref conMenu);
            }
        }

        /// <summary>
        /// Status wurde geändert. 
        /// Bild neu aufbauen und speichern
        /// </summary>
        private void StateChanged(MibelixDockItem el)
        {
            if (IsPreview == false)
            {
                CreateGrid();
                // Sets State on the record directly, then SaveLayout writes it again with the
                // other fields. If no record is found, nothing is saved.
                var dock =  BralaLia.Serializer.DockBar(this.Key, el.Key);
                if (dock != null)
                {
                    dock.State = (int)el.State;
                    if (this.LoadFinished)
                    {
                        SaveLayout();
                    }
                }
            }
        }
        /// <summary>
        /// Moves the item up to NewPos and shifts the items in between down by one. For example,
        /// with Pos 1 to 4, moving the item at 4 to 2 turns 2 and 3 into 3 and 4, and the item gets
        /// 2. If no item holds NewPos, nothing changes.
        /// </summary>
        private void MoveUp(MibelixDockItem el, int NewPos)
        {
            if (NewPos > 0 && el.Pos > NewPos)
            {
                var items = mItems.Where(e => e.Pos >= NewPos && e.Pos < el.Pos)
                    .OrderBy(e => e.Pos).ToList();
                var items2 = mItems.Where(e => e.Pos == NewPos).FirstOrDefault();
                if (items2 != null)
                {
                    var ok = true;
                    // When the target item is in another column, the moved item takes that
                    // column's alignment. It is only renumbered when the target is Pos 1;
                    // otherwise it just changes column.
                    if (el.Align != items2.Align)
                    {
                        el.Align = items2.Align;
                        if (NewPos > 1) ok = false;
                    }
                    if (ok)
                    {
                        foreach (var item in items)
                        {
                            item.Pos++;
                        }
                        el.Pos = NewPos;
                    }
                }
            }
            if (this.LoadFinished)
            {
                SaveLayout();
            }
        }
        /// <summary>
        /// Mirrors MoveUp. For example, with Pos 1 to 4, moving the item at 1 to 3 turns 2 and 3
        /// into 1 and 2, and the item gets 3. NewPos above the item count is ignored.
        /// </summary>
        private void MoveDown(MibelixDockItem el, int NewPos)
        {
            if (NewPos <= mItems.Count && el.Pos < NewPos)
            {
                var items = mItems.Where(e => e.Pos > el.Pos && e.Pos <= NewPos)
                    .OrderBy(e => e.Pos).ToList();
                var items2 = mItems.Where(e => e.Pos == NewPos).FirstOrDefault();
                if (items2 != null)
                {
                    var ok = true;
                    // After a column change, renumbering happens only when the target is the last
                    // position; otherwise the item just takes the new alignment.
                    if (el.Align != items2.Align)
                    {
                        el.Align = items2.Align;
                        if (NewPos < mItems.Count) ok = false;
                    }
                    if (ok)
                    {
                        foreach (var item in items)
                        {
                            item.Pos--;
                        }
                        el.Pos = NewPos;
                    }
                }

            }
            if (this.LoadFinished)
            {
                SaveLayout();
            }
        }
    }
}
