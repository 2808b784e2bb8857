/*
 * The start page control uses its own grid as the dock area and, whenever a docked element is
 * resized, saves the column width ratios to the settings. Callers must run Init after
 * construction. It loads the layout and passes the StackPanel to SaveControls. It then puts the
 * grid back as content and builds the items and the grid. Anpassen opens the customization dialog
 * and rebuilds the layout only when the dialog reports success. SaveAsEigeneVorlage copies each
 * dock item's order, alignment, state, height and title into the "UebersichtEigeneVorlage" bars,
 * and copies the current grid and width settings into the own-template settings.
 */
using Mibelix.Banco.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;


namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Interaktionslogik für MibelixStartSeite.xaml
    /// </summary>
    public partial class MibelixStartSeite : MibelixStartBase
    {
        public MibelixStartSeite()
        {
            // Any exception during construction is shown in a message box and not rethrown, so the
            // control can exist without a grid or a Resize handler.
            try
            {

                InitializeComponent();
                // Every other member here works on mDock, so the grid from the XAML must be
                // assigned before anything else uses it.
                mDock = grdDock;
                Resize += MibelixStartSeite_Resize;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Konstruktor");
            }
        }

        private void MibelixStartSeite_Resize(MibelixDockItemBase item)
        {
            // The three-column layout measures only columns 0 and 2. Column 1 is left out of the
            // ratio.
            if (item != null && mDock.ColumnDefinitions.Count == 3)
            {
                //DockAlign von item ist hier links, wenn das Element in der Spalte links geändert wird. Element in der rechten Spalte wird nicht berücksichtigt.
                if (item.Align == DockAlign.Left)
                {
                    // Only the left share is stored, as a whole percent. For example, 300 left and
                    // 700 right give 0.3, which is stored as 30. The cast truncates, so 0.299
                    // becomes 29.
                    double breiteLinks = mDock.ColumnDefinitions[0].ActualWidth;
                    double breiteRechts = mDock.ColumnDefinitions[2].ActualWidth;
                    double prozent = breiteLinks / (breiteLinks + breiteRechts);
                    int prozentInt = (int)(100 * prozent);
                    BralaLia.Setting.StartBreiteLinks = prozentInt;
                }
            }
            else if(item != null && mDock.ColumnDefinitions.Count == 5)
            {
                // The five-column layout shares the widths of columns 0, 2 and 4 on a scale of 150
                // instead of 100. For example, three columns of 300 each give a total of 900, so
                // both the left value and the column 2 value are stored as 50. The share of column
                // 4 is not stored.
                if (item.Align == DockAlign.Column3 || item.Align==DockAlign.Left)
                {
                    double gesamt = mDock.ColumnDefinitions[0].ActualWidth + mDock.ColumnDefinitions[2].ActualWidth + mDock.ColumnDefinitions[4].ActualWidth;
                    double links = mDock.ColumnDefinitions[0].ActualWidth/gesamt;
                    double rechts = mDock.ColumnDefinitions[2].ActualWidth / gesamt;
                    int linksInt = (int)(150 * links);
                    int rechtsInt = (int)(150 * rechts);
                    BralaLia.Setting.StartBreiteLinks = linksInt;
                    BralaLia.Setting.StartBreiteColumn2 = rechtsInt;
                }
            }
        }

        public void Init(StackPanel sp)
        {
            // The order matters: the layout loads first, the content swaps back to the grid before
            // the items get their controls, and the grid is built last.
            LoadLayout(true);
            SaveControls(sp);
            // A StackPanel given in the page as the content has replaced the grid.
            Content = mDock;
            AddControlsToItems();
            CreateGrid();
            // LoadFinished is set only after the grid has been built.
            LoadFinished = true;
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // This keeps the dock grid the same size as the control whenever the control is
            // resized.
            mDock.Width = e.NewSize.Width;
            mDock.Height = e.NewSize.Height;
        }


        public bool Anpassen(MibelixKonten konten, Db.Connection db)
        {
            // The dialog gets this control's current size, and it adds 100 to each dimension
            // itself.
            frmStartAnpassen frm = new frmStartAnpassen(konten, db, ActualWidth, ActualHeight);
            frm.ShowDialog();
            if (frm.Result)
            {
                // The layout is reloaded and the grid rebuilt only after OK, because that is the
                // only path where the dialog sets Result to true.
                ReLoadLayout(true);
                CreateGrid();
            }
            return frm.Result;
        }

        /// <summary>
        /// Speichert die aktuelle Startseite als eigene Vorlage
        /// </summary>
        public void SaveAsEigeneVorlage()
        {
            int i = 0;
            // Sorting by alignment and then by position numbers the items in display order. The
            // running counter i therefore continues across alignments: if the first alignment
            // holds 3 items, the first item of the next alignment gets position 4.
            var sortierteDockItems = from el in Items orderby el.Align, el.Pos select el;   //Nach der Pos sortieren, wie sie zurzeit angezeigt wird

            var dockBars = BralaLia.Serializer.DockBars("UebersichtEigeneVorlage");

            if (dockBars == null)
            {
                MessageBox.Show("Eigene Vorlage konnte nicht gespeichert werden: Serializer.Dockbars gibt NULL zurück.","Eigene Vorlage");
                return;
            }
            // A non-empty title on the first bar counts as proof that an own template is already
            // saved.
            if (!String.IsNullOrEmpty(dockBars[0].Titel))
            {
                MessageBoxResult res = MessageBox.Show("Eine eigene Vorlage wurde bereits gespeichert.\nMöchten Sie diese überschreiben?", "Eigene Vorlage",MessageBoxButton.YesNo,MessageBoxImage.Question);
                if(res == MessageBoxResult.No)
                {
                    return;
                }
            }

            // Each item is matched to its bar by key. An item without a matching bar is skipped,
            // and every bar sharing that key gets the item's values.
            foreach (MibelixDockItem item in sortierteDockItems)
            {
                i++;
                foreach (var bar in dockBars)
                {
                    if (item.Key == bar.Key)
                    {
                        bar.Pos = i;
                        bar.Align = (int)item.Align;  //evtl. ändert sich die Align bei der Grösseneinstellung
                        bar.State = (int)item.State;  //evtl. ist das Element Minimiert und wird beim Laden der Startseite auch minimier angezeigt
                        bar.Height = item.ElementHeight;
                        bar.Titel = item.Title;
                    }
                }
            }
            // The grid settings are stored as strings, so they are converted to int when copied
            // into the template.
            BralaLia.Setting.StartEigeneVorlageGrid1 = MibelixProcs.StringToInt(BralaLia.Setting.StartGrid1);
            BralaLia.Setting.StartEigeneVorlageGrid2 = MibelixProcs.StringToInt(BralaLia.Setting.StartGrid2);
            BralaLia.Setting.StartEigeneVorlageGrid3 = MibelixProcs.StringToInt(BralaLia.Setting.StartGrid3);
            BralaLia.Setting.StartEigeneVorlBreiteCol1 = BralaLia.Setting.StartBreiteLinks;
            BralaLia.Setting.StartEigeneVorlBreiteCol2 = BralaLia.Setting.StartBreiteColumn2;
            MessageBox.Show("Die aktuelle Ansicht wurde als eigene Vorlage gespeichert. Sie können diese über 'Übersichtsseite anpassen' bei Bedarf wieder laden.", "Eigene Vorlage");
        }

        /// <summary>
        /// The check reads the stored "Uebersicht" bar, not the live item. An unknown key shows a
        /// message and returns false, and any state other than Hidden counts as visible.
        /// </summary>
        public bool ElementSichtbar(string key)
        {
            var element = BralaLia.Serializer.DockBar("Uebersicht", key);
            if (element == null)
            {
                MessageBox.Show("Element " + key + " nicht gefunden", "StartAnpasen.ElementSichtbar");
                return false;
            }
            DockState state = (DockState)element.State;
            if (state != DockState.Hidden)
            {
                return true;
            }
            return false;
        }   
    }

    /// <summary>
    /// This is a plain data holder. The parameterless constructor sets Height to 50, while the
    /// keyed constructor leaves Height at 0. Neither constructor sets ShowOption, so it stays
    /// false.
    /// </summary>
    public class DockElement_old
    {
        public string Title;
        public DockAlign Align;
        public DockState State;
        public int Pos;
        public int Height;
        public string Key;
        public bool CanClose;
        public bool CanMinimize;
        public bool CanResize;
        public bool ShowOption;

        public DockElement_old()
        {
            Height = 50;
            CanResize = true;
            CanClose = true;
            CanMinimize = true;
        }

        public DockElement_old(string key, string nam, DockAlign al, int position)
        {
            Title = nam;
            Align = al;
            Pos = position;
            Key = key;
            CanClose = true;
            CanMinimize = true;
            CanResize = true;
        }
    }
}
