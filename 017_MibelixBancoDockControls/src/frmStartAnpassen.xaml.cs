/*
 * A dialog for choosing a start-page layout template, with a live preview. On load, it fills the
 * template list, passes the stored column widths to the preview and initialises it with spStart.
 * Selecting an entry loads that layout into the preview and copies its three grid settings into
 * the grid editors, whose Changed handlers write edits back to the preview. OK saves the preview
 * as the layout and sets Result to true. Cancel leaves Result false, and so does closing the
 * window any other way.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Db;

namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Interaktionslogik für frmStartAnpassen.xaml
    /// </summary>
    public partial class frmStartAnpassen : Window
    {
        public bool Result = false;
        public frmStartAnpassen(MibelixKonten konten, Connection db, double width, double height)
        {
            InitializeComponent();
            Owner = Global.Owner;
            zeigeKonten(konten, db);
            // The window is 100 units wider and taller than the control that opened it.
            this.Width = width+100;
            this.Height = height + 100;
            this.Background = Option.BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.Hauptfenster);
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Result = true;
            startVorschau.SaveAsLayout();
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Result = false;
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Result is reset on load, so only a later OK click can make it true.
            Result = false;
            zeigeVorlagenListe();
            // The saved width values are passed to the preview before Init is called.
            startVorschau.BreiteColumn1 = Option.BralaLia.Setting.StartBreiteLinks;
            startVorschau.BreiteColumn2 = Option.BralaLia.Setting.StartBreiteColumn2;
            startVorschau.Init(spStart);
            lblVorlagen.Background = Option.BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.Header);
            lblVorschau.Background = Option.BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.Header);
        }

        /// <summary>
        /// The first digit of each two-digit key gives the column count and the second the variant,
        /// so "23" is the third two-column layout. Headers are Labels, not list items, and the
        /// selection handler ignores them.
        /// </summary>
        private void zeigeVorlagenListe()
        {
            lstVorlagen.Items.Clear();
            AddItem("Aktuelle Ansicht", "aktuell");
            AddItem("Standard-Layout", "standard");
            AddItem("Eigene Vorlage", "eigene");
            AddHeader("1-spaltig");
            AddItem("Variante 1", "11");
            AddItem("Variante 2", "12");

            AddHeader("2-spaltig");
            AddItem("Variante 1", "21");
            AddItem("Variante 2", "22");
            AddItem("Variante 3", "23");
            AddItem("Variante 4", "24");
            AddItem("Variante 5", "25");

            AddHeader("3-spaltig");
            AddItem("Variante 1", "31");
            AddItem("Variante 2", "32");
            AddItem("Variante 3", "33");
            AddItem("Variante 4", "34");
            AddItem("Variante 5", "35");
        }

        private void AddItem(string vorlage, string key)
        {
            MibelixVorschauListItem item = new MibelixVorschauListItem();
            item.VorlagenName = vorlage;
            item.Key = key;
            lstVorlagen.Items.Add(item);
            // The entry for the current view is marked as selected when the list is built.
            if (key == "aktuell")
            {
                item.Selected = true;
            }
        }

        private void AddHeader(string text)
        {
            TextBlock tb = new TextBlock() { Text = text, HorizontalAlignment = HorizontalAlignment.Center, Height = 14, VerticalAlignment = VerticalAlignment.Center};
            Label lb = new Label();
            lb.Content = tb;
            lb.HorizontalContentAlignment = HorizontalAlignment.Center;
            lb.VerticalContentAlignment = VerticalAlignment.Center;
            lb.Width = 140;
            lb.Background = Option.BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.Header);
            lb.Margin = new Thickness(0, 20, 0, 5);
            lstVorlagen.Items.Add(lb);
        }


        private void lstVorlagen_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every selection first restores the default state: the preview is visible, OK is
            // enabled and the own-template panel is hidden.
            startVorschau.Visibility = Visibility.Visible;
            btnOk.IsEnabled = true;
            spEigeneVorlage.Visibility = Visibility.Hidden;

            MibelixVorschauListItem item = lstVorlagen.SelectedItem as MibelixVorschauListItem;
            // When a header label is selected, the cast gives null and nothing else changes.
            if (item != null)
            {
                string key = item.Key;
                // All other entries are unmarked, so only one entry stays marked as selected.
                for (int i = 0; i < lstVorlagen.Items.Count; i++)
                {
                    MibelixVorschauListItem selItem = lstVorlagen.Items[i] as MibelixVorschauListItem;
                    if (selItem != null)
                    {
                        if (selItem.Key != key)
                        {
                            selItem.Selected = false;
                        }
                    }
                }
                item.Selected = true;
                if (item.Key == "aktuell")
                {
                    startVorschau.ReLoadLayout();
                }
                else if (item.Key == "eigene")
                {
                    // When EigeneVorlage returns false, the preview is hidden and OK is disabled,
                    // so this choice cannot be confirmed.
                    if (startVorschau.EigeneVorlage())
                    {
                        spEigeneVorlage.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        spEigeneVorlage.Visibility = Visibility.Visible;
                        startVorschau.Visibility = Visibility.Hidden;
                        btnOk.IsEnabled = false;
                    }
                }
                else
                {
                    // Every other key, including "standard" and the two-digit variants, goes to
                    // SetLayout.
                    startVorschau.SetLayout(item.Key);
                }
                // The grid editors are filled from indexes 1 to 3 after the layout has loaded, so
                // they show the settings of the chosen template.
                gridVorschau1.Anzeige = startVorschau.AnzeigeGrid[1];
                gridVorschau1.Monate = startVorschau.Monate[1];
                gridVorschau2.Anzeige = startVorschau.AnzeigeGrid[2];
                gridVorschau2.Monate = startVorschau.Monate[2];
                gridVorschau3.Anzeige = startVorschau.AnzeigeGrid[3];
                gridVorschau3.Monate = startVorschau.Monate[3];
            }
        }

        private void zeigeKonten(MibelixKonten konten, Connection db)
        {
            grdKonten.Initialise(konten.Items, Global.Images, db);
            grdKonten.Fill();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Global.ZeigeHandbuch();
        }

        /// <summary>
        /// Each grid editor writes its display and month values back to the preview under its own
        /// grid number.
        /// </summary>
        private void gridVorschau1_Changed()
        {
            startVorschau.SetzeGrid(1, gridVorschau1.Anzeige, gridVorschau1.Monate);
        }

        private void gridVorschau2_Changed()
        {
            startVorschau.SetzeGrid(2, gridVorschau2.Anzeige, gridVorschau2.Monate);
        }

        private void gridVorschau3_Changed()
        {
            startVorschau.SetzeGrid(3, gridVorschau3.Anzeige, gridVorschau3.Monate);
        }
    }
}
