/*
 * Keeps one MibelixVorschauItem per dock bar in VorschauItems and lays them out in the base grid
 * through CreateGrid, which sorts them by alignment and position and renumbers Pos. Init fixes the
 * call order. LoadLayout builds the items from the serializer, AddControlsToItems moves the real
 * controls into them, CreateGrid draws them, and SetzeGrid titles the three data panels. Presets
 * in SetLayout, the saved template in EigeneVorlage and ReLoadLayout only change the existing
 * items and then call CreateGrid again. SaveAsLayout copies placement, grid choices and column
 * widths back to the serializer and settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.Option;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Preview of the start page: holds one MibelixVorschauItem per saved dock bar, rearranges them
    /// by preset or saved template, and writes the result back to the serializer and settings.
    /// </summary>
    internal class MibelixStartVorschau : MibelixStartSeite
    {
        private const int MARGIN = 0;
        /// <summary>
        /// Running counter used by pSetzeElement while a preset is applied. SetLayout resets it to
        /// 0, so the first placed element gets Pos 1 and later ones sort after earlier ones within
        /// the same alignment.
        /// </summary>
        private int pos = 0;
        private BralaLia.mibelixPages mPage = BralaLia.mibelixPages.Start;
        private List<MibelixVorschauItem> VorschauItems = new List<MibelixVorschauItem>();
        private List<FrameworkElement> mControls = new List<FrameworkElement>();
        /// <summary>
        /// Content code per data panel, indexed by panel number 1 to 3 (Daten1 to Daten3).
        /// SetzeGrid writes index nr directly, and Monate holds the month count for the same index.
        /// </summary>
        public int[] AnzeigeGrid = new int[4];
        public int[] Monate = new int[4];

        public MibelixStartVorschau()
        {
            try
            {
                InitializeComponent();
                IsPreview = true;
                // Settings keep the codes as strings. The month counts are not loaded here; Init
                // reads them from settings directly.
                AnzeigeGrid[1] = MibelixProcs.StringToInt(BralaLia.Setting.StartGrid1);
                AnzeigeGrid[2] = MibelixProcs.StringToInt(BralaLia.Setting.StartGrid2);
                AnzeigeGrid[3] = MibelixProcs.StringToInt(BralaLia.Setting.StartGrid3);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Konstruktor");
            }
        }

        public void LoadLayout()
        {
            try
            {
                // Starts from an empty item list and an empty grid, so calling this again does not
                // duplicate items.
                VorschauItems.Clear();
                Clear();

                var DockBars = BralaLia.Serializer.DockBars(this.Key);

                if (DockBars == null)
                {
                    MessageBox.Show("Serializer.Dockbars für " + this.Key + " gibt NULL zurück.", "Dockbar.LoadLayout");
                    return;
                }
                AddUebersichtDaten3(DockBars);

                foreach (var dock in DockBars)
                {
                    // Each item copies the dock bar's stored placement, with Align and State
                    // stored as ints and cast to the enums. The grid is not rebuilt here; Init
                    // calls CreateGrid after the controls have been attached.
                    MibelixVorschauItem item = new MibelixVorschauItem()
                    {
                        Key = dock.Key,
                        Title = dock.Titel,
                        Pos = dock.Pos,
                        Align = (DockAlign)dock.Align,
                        State = (DockState)dock.State,
                        ElementHeight = dock.Height,
                        CanResize = dock.CanResize,
                        CanClose = dock.CanClose,
                        CanMinimize = dock.CanMinimize,
                        ShowOption = dock.ShowOption,
                        Page = mPage,
                        Margin = new Thickness(0, 0, 0, 0)
                    };

                    VorschauItems.Add(item);
                    item = null;
                }
                this.BreiteColumn1 = BralaLia.Setting.StartBreiteLinks;
                this.BreiteColumn2 = BralaLia.Setting.StartBreiteColumn2;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString(), "LoadLayout");
            }
        }

        public bool EigeneVorlage()
        {
            try
            {
                var DockBars = BralaLia.Serializer.DockBars("UebersichtEigeneVorlage");
                // A missing template, or a first entry with an empty title, counts as no template
                // and leaves the current layout untouched. An empty list throws on index 0 and
                // ends in the catch, which also returns false.
                if (DockBars == null || string.IsNullOrEmpty(DockBars[0].Titel))
                {
                    return false;
                }

                foreach (var dock in DockBars)
                {
                    // Template keys without a matching item are skipped by the null check in
                    // SetItemBySerializer. Items the template does not mention keep their current
                    // settings.
                    var item = ItemByKey(dock.Key);
                    SetItemBySerializer(item, dock);
                }
                // The template keeps its own grid codes and column widths in separate settings;
                // Monate is left as it is.
                AnzeigeGrid[1] = BralaLia.Setting.StartEigeneVorlageGrid1;
                AnzeigeGrid[2] = BralaLia.Setting.StartEigeneVorlageGrid2;
                AnzeigeGrid[3] = BralaLia.Setting.StartEigeneVorlageGrid3;
                this.BreiteColumn1 = BralaLia.Setting.StartEigeneVorlBreiteCol1;
                this.BreiteColumn2 = BralaLia.Setting.StartEigeneVorlBreiteCol2;
                CreateGrid();
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString(), "EigeneVorlage");
                return false;
            }
        }

        public void SetLayout(string key)
        {
            // Items is the base class's collection, separate from VorschauItems; each entry is
            // switched to preview mode before the preset is applied.
            foreach (MibelixDockItemBase item in Items)
            {
                item.IsPreview = true;
            }
            // Presets number their elements from 1 and start with equal columns; layout 23 then
            // overrides the widths to 66 and 34.
            pos = 0;
            this.BreiteColumn1 = 50;
            this.BreiteColumn2 = 50;

            // The first digit of a preset key matches the column count CreateGrid will derive: 1x
            // presets use only Top and Bottom, 2x and standard add Left or Right, and 3x put at
            // least one element in Column3. Each preset either places or hides all seven keys, so
            // no item keeps state from an earlier layout.
            switch (key)
            {
                case "standard":
                    SetLayoutStandard();
                    break;
                case "11":
                    SetLayout_11();
                    break;
                case "12":
                    SetLayout_12();
                    break;
                case "21":
                    SetLayout_21();
                    break;
                case "22":
                    SetLayout_22();
                    break;
                case "23":
                    SetLayout_23();
                    break;
                case "24":
                    SetLayout_24();
                    break;
                case "25":
                    SetLayout_25();
                    break;
                case "31":
                    SetLayout_31();
                    break;
                case "32":
                    SetLayout_32();
                    break;
                case "33":
                    SetLayout_33();
                    break;
                case "34":
                    SetLayout_34();
                    break;
                case "35":
                    SetLayout_35();
                    break;
                // An unknown key only shows a message. The grid is still rebuilt with the items'
                // existing state and the reset column widths.
                default:
                    MessageBox.Show("Dieses Layout wird noch nicht unterstützt.");
                    break;
            }
            CreateGrid();
        }

        private void SetLayoutStandard()
        {
            pSetzeElement("Konten", DockAlign.Left, 10);
            pSetzeElement("Grafik", DockAlign.Left, 10);
            pSetzeElement("Zahlung", DockAlign.Right, 10);
            pSetzeElement("Daten1", DockAlign.Right, 10);
            SetzeGrid(1, 0, 3);
            pSetzeElement("Daten2", false);
            pSetzeElement("Daten3", false);
            pSetzeElement("Hinweise", false);
        }

        private void SetLayout_11()
        {
            pSetzeElement("Konten", DockAlign.Top, 10);
            pSetzeElement("Zahlung", DockAlign.Top, 10);
            pSetzeElement("Daten1", DockAlign.Bottom, 10);
            SetzeGrid(1, 0, 3);
            pSetzeElement("Grafik", false);
            pSetzeElement("Daten2", false);
            pSetzeElement("Daten3", false);
            pSetzeElement("Hinweise", false);
        }
        private void SetLayout_12()
        {
            pSetzeElement("Konten", DockAlign.Top, 10);
            pSetzeElement("Daten1", DockAlign.Top, 10);
            SetzeGrid(1, 0, 3);
            pSetzeElement("Daten2", DockAlign.Bottom, 10);
            SetzeGrid(2, 3, 3);
            pSetzeElement("Grafik", false);
            pSetzeElement("Zahlung", false);
            pSetzeElement("Hinweise", false);
            pSetzeElement("Daten3", false);
        }
        private void SetLayout_21()
        {
            pSetzeElement("Konten", DockAlign.Left, 10);
            pSetzeElement("Daten1", DockAlign.Left, 10);
            SetzeGrid(1, 0, 3);
            pSetzeElement("Daten2", DockAlign.Right, 10);
            SetzeGrid(2, 3, 3);
            pSetzeElement("Grafik", false);
            pSetzeElement("Zahlung", false);
            pSetzeElement("Hinweise", false);
            pSetzeElement("Daten3", false);
        }
        private void SetLayout_22()
        {
            pSetzeElement("Konten", DockAlign.Top, 10);
            pSetzeElement("Grafik", DockAlign.Left, 10);
            pSetzeElement("Zahlung", DockAlign.Left, 10);
            pSetzeElement("Daten1", DockAlign.Right, 10);
            SetzeGrid(1, 0, 3);
            pSetzeElement("Daten2", DockAlign.Right, 10);
            SetzeGrid(2, 2, 3);
            pSetzeElement("Hinweise", false);
            pSetzeElement("Daten3", false);
        }
        private void SetLayout_23()
        {
            pSetzeElement("Konten", DockAlign.Left, 10);
            pSetzeElement("Zahlung", DockAlign.Left, 10);
            pSetzeElement("Grafik", DockAlign.Left, 10);
            pSetzeElement("Daten1", DockAlign.Right, 10);
            SetzeGrid(1, 0, 3);
            pSetzeElement("Daten2", false);
            pSetzeElement("Hinweise", false);
            BreiteColumn1 = 66;
            BreiteColumn2 = 34;
            pSetzeElement("Daten3", false);
        }
        private void SetLayout_24()
        {
            pSetzeElement("Konten", DockAlign.Left, 10);
            pSetzeElement("Grafik", DockAlign.Left, 10);
            pSetzeElement("Zahlung", DockAlign.Left, 10);
            pSetzeElement("Daten1", DockAlign.Right, 10);
            // Code 5 titles Daten1 as the sales of the last 3 months; this is the only preset
            // whose title includes the month count.
            SetzeGrid(1, 5, 3);
            pSetzeElement("Daten2", DockAlign.Right, 10);
            SetzeGrid(2, 2, 3);
            pSetzeElement("Hinweise", DockAlign.Right, 10);
            pSetzeElement("Daten3", false);
        }
        private void SetLayout_25()
        {
            pSetzeElement("Konten", DockAlign.Left, 10);
            // Grafik is hidden before the rest are placed. Hiding does not advance pos, so Zahlung
            // gets the number right after Konten.
            pSetzeElement("Grafik", false);
            pSetzeElement("Zahlung", DockAlign.Left, 10);
            pSetzeElement("Daten1", DockAlign.Left, 10);
            SetzeGrid(1, 0, 3);
            pSetzeElement("Daten2", DockAlign.Right, 10);
            SetzeGrid(2, 2, 3);
            pSetzeElement("Daten3", DockAlign.Right, 10);
            SetzeGrid(3, 3, 3);
            pSetzeElement("Hinweise", false);
        }
        private void SetLayout_31()
        {
            pSetzeElement("Konten", DockAlign.Left, 10);
            pSetzeElement("Zahlung", DockAlign.Left, 10);
            pSetzeElement("Grafik", DockAlign.Left, 10);
            pSetzeElement("Daten1", DockAlign.Right, 10);
            SetzeGrid(1, 0, 3);
            pSetzeElement("Daten2", DockAlign.Column3, 10);
            SetzeGrid(2, 3, 3);
            pSetzeElement("Hinweise", false);
            pSetzeElement("Daten3", false);
        }
        private void SetLayout_32()
        {
            pSetzeElement("Konten", DockAlign.Left, 10);
            pSetzeElement("Grafik", DockAlign.Left, 5);
            pSetzeElement("Daten1", DockAlign.Right, 10);
            SetzeGrid(1, 0, 3);
            pSetzeElement("Zahlung", DockAlign.Right, 5);
            pSetzeElement("Daten2", DockAlign.Column3, 10);
            SetzeGrid(2, 3, 3);
            pSetzeElement("Hinweise", DockAlign.Column3, 5);
            pSetzeElement("Daten3", false);
        }
        private void SetLayout_33()
        {
            pSetzeElement("Konten", DockAlign.Left, 10);
            pSetzeElement("Grafik", DockAlign.Left, 5);
            pSetzeElement("Daten1", DockAlign.Right, 10);
            SetzeGrid(1, 3, 3);
            pSetzeElement("Zahlung", DockAlign.Right, 5);
            pSetzeElement("Daten2", DockAlign.Column3, 10);
            SetzeGrid(2, 0, 3);
            pSetzeElement("Hinweise", false);
            pSetzeElement("Daten3", false);
        }
        private void SetLayout_34()
        {
            pSetzeElement("Konten", DockAlign.Left, 10);
            pSetzeElement("Zahlung", DockAlign.Left, 5);
            pSetzeElement("Grafik", false);
            pSetzeElement("Daten1", DockAlign.Right, 10);
            SetzeGrid(1, 3, 3);
            pSetzeElement("Daten2", DockAlign.Right, 10);
            SetzeGrid(2, 8, 3);
            pSetzeElement("Daten3", DockAlign.Column3, 10);
            SetzeGrid(3, 0, 3);
            pSetzeElement("Hinweise", false);
        }
        private void SetLayout_35()
        {
            pSetzeElement("Konten", DockAlign.Left, 10);
            pSetzeElement("Grafik", DockAlign.Left, 5);
            pSetzeElement("Daten1", DockAlign.Right, 10);
            SetzeGrid(1, 3, 3);
            pSetzeElement("Zahlung", DockAlign.Right, 5);
            pSetzeElement("Daten2", DockAlign.Column3, 10);
            SetzeGrid(2, 0, 3);
            pSetzeElement("Daten3", DockAlign.Column3, 10);
            SetzeGrid(3, 8, 3);
            pSetzeElement("Hinweise", DockAlign.Column3, 10);
        }
        /// <summary>
        /// Places an item in the preset. The shared pos counter advances only when the key is
        /// found, so a missing key shows a message and the next element takes its number. Any
        /// earlier state, Hidden included, becomes Open.
        /// </summary>
        private void pSetzeElement(string Key, DockAlign align, int hoehe = 10)
        {
            var item = ItemByKey(Key);
            if (item == null)
            {
                MessageBox.Show("Element " + Key + " nicht gefunden", "StartAnpasen.SetzeElement");
                return;
            }
            pos++;
            item.Pos = pos;
            item.Align = align;
            item.ElementHeight = hoehe;
            item.State = DockState.Open;
        }

        /// <summary>
        /// Returns the first item with the key, or null. SetzeGrid uses the result without a check,
        /// so the Daten items must exist before it is called.
        /// </summary>
        private MibelixVorschauItem ItemByKey(string key)
        {
            return VorschauItems.Where(it => it.Key == key).FirstOrDefault();
        }

        private void pSetzeElementSerializer(MibelixVorschauItem item)
        {
            // Writes into the dock bars of the "Uebersicht" set, whatever this.Key is. Only
            // position, alignment, height and state are copied back; title and the Can flags are
            // not.
            var dock = BralaLia.Serializer.DockBar("Uebersicht", item.Key);
            if (dock == null)
            {
                MessageBox.Show("Element " + item.Key + " nicht gefunden", "StartAnpasen.SetzeElement");
                return;
            }
            dock.Pos = item.Pos;
            dock.Align = (int)item.Align;
            dock.Height = item.ElementHeight;
            dock.State = (int)item.State;
        }

        /// <summary>
        /// Items without a matching dock bar are reported one by one and skipped. Grid codes are
        /// stored as strings and month counts as ints, which matches how the constructor and Init
        /// read them.
        /// </summary>
        public void SaveAsLayout()
        {
            foreach (var vi in VorschauItems)
            {
                pSetzeElementSerializer(vi);
            }
            BralaLia.Setting.StartGrid1 = AnzeigeGrid[1].ToString();
            BralaLia.Setting.StartGrid2 = AnzeigeGrid[2].ToString();
            BralaLia.Setting.StartGrid3 = AnzeigeGrid[3].ToString();
            BralaLia.Setting.StartMonate1 = Monate[1];
            BralaLia.Setting.StartMonate2 = Monate[2];
            BralaLia.Setting.StartMonate3 = Monate[3];


            BralaLia.Setting.StartBreiteLinks = BreiteColumn1;
            BralaLia.Setting.StartBreiteColumn2 = BreiteColumn2;
        }

        /// <summary>
        /// Changes only visibility. A hidden item becomes Open when visible is true, and any other
        /// state becomes Hidden when it is false. Pos and the shared counter are left alone.
        /// </summary>
        private void pSetzeElement(string key, bool visible)
        {
            MibelixDockItemBase item = ItemByKey(key);
            if (item == null)
            {
                MessageBox.Show("Element " + key + " nicht gefunden", "StartAnpasen.ElementSichtbar");
                return;
            }
            if ((item.State == DockState.Hidden))
            {
                if (visible)
                    item.State = DockState.Open;
            }
            else
            {
                if (!visible)
                {
                    item.State = DockState.Hidden;
                }
            }
        }

        /// <summary>
        /// LoadLayout must run first so there are items to receive the controls, and CreateGrid
        /// after AddControlsToItems so the grid shows them. The SetzeGrid calls come last and need
        /// the Daten1 to Daten3 items loaded.
        /// </summary>
        public void Init(StackPanel sp)
        {
            LoadLayout();
            AddControlsToItems(sp);
            CreateGrid();
            LoadFinished = true;
            SetzeGrid(1, AnzeigeGrid[1], BralaLia.Setting.StartMonate1);
            SetzeGrid(2, AnzeigeGrid[2], BralaLia.Setting.StartMonate2);
            SetzeGrid(3, AnzeigeGrid[3], BralaLia.Setting.StartMonate3);
        }
        /// <summary>
        /// Column count follows the visible items: 1 with only top/bottom, 2 once any left or right
        /// panel is visible, 3 as soon as any Column3 panel is visible.
        /// </summary>
        public override void CreateGrid()
        {
            try
            {
                // Rebuilt from scratch: the grid is cleared and the column count starts at 1
                // before visible items raise it.
                this.Clear();
                this.Columns = 1;

                foreach (var item in VorschauItems)
                {
                    if (item.State != DockState.Hidden)
                    {
                        if (item.Align == DockAlign.Left || item.Align == DockAlign.Right)
                        {
                            if (this.Columns == 1) this.Columns = 2;
                        }
                        else if (item.Align == DockAlign.Column3)
                        {
                            this.Columns = 3;
                            break;
                        }
                    }
                }
                CreateColumns(this.Columns);

                // Sorted by the numeric order of DockAlign, then by Pos, so within one alignment
                // the Pos set by a preset or the serializer decides the order.
                var ordered = VorschauItems.OrderBy(el => el.Align).ThenBy(el => el.Pos).ToList();
                int pos = 0;
                int right = 0;
                int col3 = 0;
                mRowsLeft = 0;
                mRowsTop = 0;
                mRowsBottom = 0;

                foreach (var item in ordered)
                {
                    // Every item, hidden ones included, is renumbered 1 to n in sorted order,
                    // which removes gaps and duplicate Pos values. Example: two Left items with
                    // Pos 4 and 2 become 1 and 2, the former Pos 2 first. This local pos is
                    // separate from the preset counter field.
                    pos++;
                    item.Pos = pos;
                    if (item.State != DockState.Hidden)
                    {
                        // Hidden items keep a number but get no row or element. Top and Left rows
                        // go to base counters, and any alignment not matched above is counted in
                        // mRowsBottom.
                        AddRow(item);
                        AddElement(item);
                        if (item.Align == DockAlign.Top)
                        {
                            mRowsTop++;
                        }
                        else if (item.Align == DockAlign.Left)
                        {
                            mRowsLeft++;
                        }
                        else if (item.Align == DockAlign.Right)
                        {
                            right++;
                        }
                        else if (item.Align == DockAlign.Column3)
                        {
                            col3++;
                        }
                        else
                        {
                            mRowsBottom++;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "CreateGrid");
            }
        }
        public void AddControlsToItems(StackPanel sp)
        {
            try
            {
                int i = 0;
                // Pairs controls with items by order: the current first child of sp goes to
                // VorschauItems[i]. The child is removed from sp before AddControl because a WPF
                // element can have only one logical parent. The loop stops when either side runs
                // out, so leftover controls stay in sp and leftover items get none.
                while (sp.Children.Count > 0 && i < VorschauItems.Count)
                {
                    FrameworkElement child = (FrameworkElement)sp.Children[0];
                    MibelixVorschauItem item = VorschauItems[i];
                    sp.Children.Remove(child);
                    item.AddControl(child);
                    i++;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "AddControlsToItems");
            }
        }

        /// <summary>
        /// Unlike LoadLayout, this keeps the existing items and their attached controls. It only
        /// overwrites their settings from the serializer before rebuilding the grid.
        /// </summary>
        public void ReLoadLayout()
        {
            try
            {
                var DockBars = BralaLia.Serializer.DockBars(this.Key);

                if (DockBars == null)
                {
                    MessageBox.Show("Serializer.Dockbars für " + this.Key + " gibt NULL zurück.", "Dockbar.LoadLayout");
                    return;
                }
                foreach (var dock in DockBars)
                {
                    var item = ItemByKey(dock.Key);
                    SetItemBySerializer(item, dock);
                }
                this.BreiteColumn1 = BralaLia.Setting.StartBreiteLinks;
                this.BreiteColumn2 = BralaLia.Setting.StartBreiteColumn2;
                CreateGrid();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString(), "ReLoadLayout");
            }
        }

        private void SetItemBySerializer(MibelixVorschauItem item, DockBar dock)
        {
            // A null item, from a dock key with no preview item, is skipped.
            if (item != null)
            {
                item.Pos = dock.Pos;
                item.Align = (DockAlign)dock.Align;
                item.State = (DockState)dock.State;
                item.ElementHeight = dock.Height;
                item.CanResize = dock.CanResize;
                item.CanClose = dock.CanClose;
                item.CanMinimize = dock.CanMinimize;
                item.ShowOption = dock.ShowOption;
                item.DoRefresh = false;
            }
            item = null;
        }

        /// <summary>
        /// Maps a content code to the title of one data panel; only code 5 uses the month count,
        /// and unlisted codes give an empty title. nr 1 and 2 select Daten1 and Daten2, and any
        /// other value selects Daten3. The arrays are then indexed by nr, so it must be between 0
        /// and 3. Example: SetzeGrid(2, 5, 6) titles Daten2 "Umsätze der letzten 6 Monate" and
        /// stores 5 and 6 at index 2.
        /// </summary>
        public void SetzeGrid(int nr, int anzeige, int monate = 3)
        {
            string titel = "";
            switch (anzeige)
            {
                case 0:
                    titel = "Aktuellste Umsätze";
                    break;
                case 3:
                    titel = "Offene Aufträge";
                    break;
                case 4:
                    titel = "Unbekannte Lastschriften";
                    break;
                case 6:
                    titel = "Daueraufträge";
                    break;
                case 7:
                    titel = "Terminüberweisungen";
                    break;
                case 2:
                    titel = "Umsatzvorschau";
                    break;
                case 5:
                    titel = "Umsätze der letzten " + monate.ToString() + " Monate";
                    break;
                case 1:
                    titel = "Ungelesene Umsätze";
                    break;
                case 8:
                    titel = "Gesendete Aufträge";
                    break;
            }
            if (nr == 1)
            {
                this.ItemByKey("Daten1").Title = titel;
            }
            else if (nr == 2)
            {
                this.ItemByKey("Daten2").Title = titel;
            }
            else
            {
                this.ItemByKey("Daten3").Title = titel;
            }
            AnzeigeGrid[nr] = anzeige;
            Monate[nr] = monate;
        }
    }
}
