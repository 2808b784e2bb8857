/*
 * Builds the account overview as a DataTable shown in a read-only WPF DataGrid. Initialise stores
 * the accounts, images and connection and builds the columns from the saved layout; Fill must come
 * after it, because Fill returns early while lColumns is null. Each row is appended through
 * AddZeile, which keeps the row index the same in mTable, lstZeilenArt and lstBoldRows, and stores
 * an ID in the hidden RowData column. Account rows carry the KontoID, group rows the negated group
 * ID, and the total row 0. The click and context-menu handlers read that ID back to report through
 * GridClicked, and Druck walks lstZeilenArt again to build its print list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.Grids
{
    /// <summary>
    /// Die Kontenliste der Übersicht: je sichtbarem Konto eine Zeile mit Saldo und Stand,
    /// wahlweise nach Kontengruppen gegliedert mit Zwischensummen, am Ende der Gesamtsaldo.
    /// Ein Klick meldet ("konto", KontoID), das Kontextmenü die gewählte Aktion mit der KontoID
    /// bzw. bei Gruppenzeilen mit der GruppenID. Die Spalten stehen in den Grid-Einstellungen
    /// unter "Konto_Übersicht".
    /// </summary>
    public class MibelixKontoGrid : MibelixGridBase
    {
        #region Events
        public delegate void KontoGridClickEventHandler(string Key, int ID);
        public event KontoGridClickEventHandler GridClicked;
        public event KontoGridClickEventHandler GridDblClicked;
        #endregion

        #region Deklarationen
        private const string COL_KONTO = "Konto";
        private const string COL_KONTONAME = "Kontoname";
        private const string COL_KONTONR = "Kontonummer";
        private const string COL_IBAN = "IBAN";
        private const string COL_BANK = "Bank";
        private const string COL_SALDO = "Saldo";
        private const string COL_STAND = "Stand";
        private const string COL_UHRZEIT = "Uhrzeit";
        private const string COL_UMS = "Umsätze";

        /// <summary>
        /// Host panel set as this control's Content; the DataGrid is its only child.
        /// </summary>
        private Mibelix.Banco.Controls.MibelixGrid grd;
        private MibelixDataGridBase aGrid;
        private MibelixImages mImages;
        /// <summary>Zeilenart je Zeile: 0 Konto, 1 Gruppenkopf, 2 Zwischensumme, 3 Gesamtsaldo.</summary>
        private List<int> lstZeilenArt = new List<int>();
        /// <summary>
        /// Remembers whether the last Fill grouped its rows, so that Druck prints the same layout
        /// that is shown.
        /// </summary>
        private bool mbGruppiert = false;
        #endregion

        #region Konstruktor
        public MibelixKontoGrid()
        {
            grd = new Mibelix.Banco.Controls.MibelixGrid();
            aGrid = new MibelixDataGridBase();
            aGrid.AutoGenerateColumns = false;
            aGrid.CanUserAddRows = false;
            aGrid.IsReadOnly = true;
            aGrid.SelectionMode = DataGridSelectionMode.Extended;
            aGrid.PreviewMouseLeftButtonUp += aGrid_PreviewMouseLeftButtonUp;
            aGrid.MouseDoubleClick += aGrid_MouseDoubleClick;
            aGrid.PreviewMouseRightButtonUp += aGrid_PreviewMouseRightButtonUp;
            aGrid.PreviewKeyDown += aGrid_PreviewKeyDown;
            grd.Children.Add(aGrid);
            this.Content = grd;

            mGridTyp = eGridTyp.KontoGrid;
            // Hands the DataGrid to the base class, whose helpers (GetRowData, SetBold, Search,
            // DoPreviewKeyDown) work on mGrid.
            mGrid = aGrid;
        }
        #endregion

        #region Init / Fill
        /// <summary>
        /// Konten, Bilder und Datenbank übernehmen und die Spalten der Kontenübersicht laden.
        /// </summary>
        public void Initialise(List<KontoDaten> Konten, MibelixImages Images, Connection Db)
        {
            mKontoliste = Konten;
            mImages = Images;
            mDB = Db;
            mModus = eModus.Konto_Übersicht;
            mKey = KONTEN;
            mbInit = true;

            SetGridLookAndFeel();
            aGrid.DataContext = SetColors();

            GridTable gt = LoadColumns();
            // Without a saved layout no columns are built; a later Fill then does nothing while
            // lColumns is still null.
            if (gt == null) return;
            // The unsorted list keeps the stored order, while lColumns is sorted by Index for
            // building and filling.
            lColumnsUnsorted = gt.Columns;
            lColumns = gt.Columns.OrderBy(si => si.Index).ToList();
            SetColumns();
        }

        private void SetColumns()
        {
            aGrid.Columns.Clear();
            aGrid.ColumnHeaderStyle = MibelixStyles.GridHeaderStyle(aGrid);
            foreach (GridColumn gc in lColumns)
            {
                ColumnFlags cf = new ColumnFlags(gc.Flag);
                ColumnTypes ct = new ColumnTypes(gc.Type);
                // An empty Binding falls back to the column name, which is also the DataTable
                // column name that Fill creates.
                if (string.IsNullOrEmpty(gc.Binding)) gc.Binding = gc.Name;
                if (ct.Img) { AddImageColumn(gc, cf, false); continue; }

                DataGridTextColumn col = new DataGridTextColumn();
                col.Header = gc.Name;
                col.HeaderStyle = MibelixStyles.DataGridHeaderStyle(aGrid, gc.Align, true);
                col.Width = new DataGridLength(gc.Width, gc.WidthUnit);
                col.Visibility = cf.Visible ? Visibility.Visible : Visibility.Hidden;
                col.CanUserSort = false;
                col.CanUserReorder = !cf.CannotReorder;
                col.CanUserResize = !cf.CannotResize;
                col.ElementStyle = MibelixStyles.StandardDataGridCellStyle(aGrid, gc.Align);
                // Indexer binding into the DataRowView, so each cell shows the string stored under
                // that column name.
                col.Binding = new Binding("[" + gc.Binding + "]");
                aGrid.Columns.Add(col);
                // DisplayIndex must stay below the current column count, so it is clamped; for
                // example, the third column added with Index 7 gets DisplayIndex 2.
                col.DisplayIndex = Math.Min(gc.Index, aGrid.Columns.Count - 1);
            }
            AddRowDataColumn(false);
        }

        /// <summary>
        /// Füllt die Zeilen: sichtbare Konten (Bit 0 von KontoFlags nicht gesetzt), bei
        /// gruppierter Anzeige je Kontengruppe Kopf, Konten und Zwischensumme, zuletzt der
        /// Gesamtsaldo.
        /// </summary>
        public void Fill()
        {
            if (mKontoliste == null || lColumns == null) return;
            mTable = new DataTable();
            foreach (GridColumn gc in lColumns)
                if (!mTable.Columns.Contains(gc.Name)) mTable.Columns.Add(gc.Name, typeof(string));
            if (!mTable.Columns.Contains("RowData")) mTable.Columns.Add("RowData", typeof(string));
            lstRowData = new List<clsRowData>();
            lstBoldRows = new List<int>();
            lstZeilenArt = new List<int>();

            // Keeps only accounts whose KontoFlags share no bit with KTO_FLAG_START_HIDE.
            List<KontoDaten> sichtbar = mKontoliste.Where(k => (k.KontoFlags & BanCoKonstanten.KTO_FLAG_START_HIDE) == 0).ToList();
            // Grouping also needs a connection, because the groups are loaded from the database.
            mbGruppiert = BralaLia.Flag.KontenGruppieren && mDB != null;
            double gesamt = 0;

            if (mbGruppiert)
            {
                KontoGruppen.Fill(mDB);
                foreach (clsGruppe gruppe in KontoGruppen.Gruppen)
                {
                    // Group -1 also takes accounts whose group ID matches no loaded group, so
                    // those accounts are still listed.
                    List<KontoDaten> inGruppe = sichtbar.Where(k => k.Gruppe == gruppe.ID || (gruppe.ID == -1 && KontoGruppen.ItemByID(k.Gruppe) == null)).ToList();
                    // Empty groups get neither a header nor a subtotal row.
                    if (inGruppe.Count == 0) continue;
                    // Math.Max turns the -1 group's ID into 0, so its header and subtotal rows
                    // carry 0 like the total row; other groups get their negated ID, e.g. group 4
                    // gives -4.
                    int r = AddZeile(1, -Math.Max(gruppe.ID, 0));
                    SetZelle(r, COL_KONTO, gruppe.Name);
                    SetZelle(r, COL_KONTONAME, gruppe.Name);
                    double summe = 0;
                    // AddKonto returns each parsed balance; for example, balances 100.50 and
                    // -20.25 give a subtotal of 80.25.
                    foreach (KontoDaten kto in inGruppe) summe += AddKonto(kto);
                    r = AddZeile(2, -Math.Max(gruppe.ID, 0));
                    SetZelle(r, COL_KONTO, "Summe " + gruppe.Name);
                    SetZelle(r, COL_KONTONAME, "Summe " + gruppe.Name);
                    SetZelle(r, COL_SALDO, summe.ToString("N2"));
                    gesamt += summe;
                }
            }
            else
            {
                foreach (KontoDaten kto in sichtbar) gesamt += AddKonto(kto);
            }

            // The total row is appended in both modes; its ID 0 selects no account or group in the
            // context menu.
            int g = AddZeile(3, 0);
            SetZelle(g, COL_KONTO, "Gesamtsaldo");
            SetZelle(g, COL_KONTONAME, "Gesamtsaldo");
            SetZelle(g, COL_SALDO, gesamt.ToString("N2"));

            aGrid.ItemsSource = mTable.DefaultView;
            aGrid.Items.Refresh();
            aGrid.MinRowHeight = SetRowHeight();
            // Bold formatting is queued at Loaded priority instead of running at once after the
            // items are rebound.
            Dispatcher.BeginInvoke(new Action(FormatZeilen), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        private int AddZeile(int art, int id)
        {
            DataRow dr = mTable.NewRow();
            dr["RowData"] = id.ToString();
            mTable.Rows.Add(dr);
            lstZeilenArt.Add(art);
            // Every row other than an account row is registered as bold, using the index the row
            // has just received.
            if (art != 0) lstBoldRows.Add(mTable.Rows.Count - 1);
            return mTable.Rows.Count - 1;
        }

        /// <summary>Zeile eines Kontos; liefert den Saldo für die Summen.</summary>
        private double AddKonto(KontoDaten kto)
        {
            // The row's RowData holds the positive KontoID that the click handlers report.
            int r = AddZeile(0, kto.KontoID);
            double saldo = ToDouble(kto.Saldo);
            SetZelle(r, COL_KONTO, kto.KontoName);
            SetZelle(r, COL_KONTONAME, kto.KontoName);
            SetZelle(r, COL_KONTONR, kto.KontoNummer);
            SetZelle(r, COL_IBAN, kto.IBAN);
            SetZelle(r, COL_BANK, kto.BankName);
            SetZelle(r, COL_SALDO, saldo.ToString("N2"));
            SetZelle(r, COL_STAND, FormatDatum(kto.SaldoStand));
            SetZelle(r, COL_UHRZEIT, FormatZeit(kto.SaldoZeit));
            SetZelle(r, COL_UMS, FormatDatum(kto.UmsStand));
            // The icon is set only when images were passed to Initialise and the account has an
            // icon name.
            if (mImages != null && !string.IsNullOrEmpty(kto.Icon)) SetZelle(r, "Icon", kto.Icon);
            return saldo;
        }

        private void SetZelle(int row, string col, string text)
        {
            // Columns missing from the current layout are skipped silently, and null text is
            // stored as an empty string.
            if (mTable.Columns.Contains(col)) mTable.Rows[row][col] = text ?? "";
        }

        /// <summary>Kopf-, Summen- und Gesamtzeilen fett, Summen mit Linie darüber.</summary>
        private void FormatZeilen()
        {
            for (int i = 0; i < lstZeilenArt.Count; i++)
                if (lstZeilenArt[i] != 0) SetBold(i, true, lstZeilenArt[i] != 1);
        }

        private static double ToDouble(string s)
        {
            double d;
            if (string.IsNullOrEmpty(s)) return 0;
            // German format is tried first, so "1.234,56" yields 1234.56; text that neither
            // culture can parse yields 0.
            if (double.TryParse(s, NumberStyles.Any, CultureInfo.GetCultureInfo("de-DE"), out d)) return d;
            if (double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out d)) return d;
            return 0;
        }

        /// <summary>HBCI-Datum JJJJMMTT als TT.MM.JJJJ.</summary>
        private static string FormatDatum(string s)
        {
            // Only an eight-character value is rearranged as day.month.year; any other length is
            // returned unchanged, and null becomes an empty string.
            if (s == null || s.Length != 8) return s ?? "";
            return s.Substring(6, 2) + "." + s.Substring(4, 2) + "." + s.Substring(0, 4);
        }

        /// <summary>HBCI-Zeit HHMMSS als HH:MM.</summary>
        private static string FormatZeit(string s)
        {
            if (s == null || s.Length < 4) return s ?? "";
            // Takes the first four characters as hours and minutes and drops any seconds.
            return s.Substring(0, 2) + ":" + s.Substring(2, 2);
        }
        #endregion

        #region Funktionen
        /// <summary>Suche in der Kontenliste (Strg+F).</summary>
        public void SearchKonten()
        {
            Search();
        }

        /// <summary>Konten den Kontengruppen zuordnen; danach wird die Liste neu aufgebaut.</summary>
        public void KontenGruppieren()
        {
            if (mKontoliste == null || mDB == null) return;
            frmKontoGruppe frm = new frmKontoGruppe(mKontoliste, mDB);
            // The list is rebuilt only when the dialog is closed with a true result.
            if (frm.ShowDialog() == true) Fill();
        }

        /// <summary>Auswahl der angezeigten Konten; danach wird die Liste neu aufgebaut.</summary>
        public void SetSichtbareKonten()
        {
            if (mKontoliste == null || mDB == null) return;
            frmKontoSichtbar frm = new frmKontoSichtbar(mKontoliste, mDB);
            // As with grouping, a cancelled dialog leaves the current rows untouched.
            if (frm.ShowDialog() == true) Fill();
        }

        /// <summary>
        /// Druckt die Kontenliste (gruppiert mit Zwischensummen, wenn so angezeigt).
        /// </summary>
        public new void Druck(DruckOptionen opt, string[] Header, string[] BlockHeader, string[] Footer, string[] Summe)
        {
            Konten konten = new Konten();
            for (int i = 0; i < lstZeilenArt.Count; i++)
            {
                // Group header rows are not printed.
                if (lstZeilenArt[i] == 1) continue;
                // The total row is printed only in grouped mode.
                if (lstZeilenArt[i] == 3 && mbGruppiert == false) continue;
                DataRow dr = mTable.Rows[i];
                clsKonto k = new clsKonto();
                // Falls back to the Konto column when the Kontoname column is absent or empty.
                k.Kontoname = Wert(dr, COL_KONTONAME) != "" ? Wert(dr, COL_KONTONAME) : Wert(dr, COL_KONTO);
                k.SaldoShow = Wert(dr, COL_SALDO);
                // Parses the balance back from the shown N2 text, so the printed value is the
                // rounded one.
                k.Saldo = ToDouble(k.SaldoShow);
                k.Währung = "EUR";
                k.Stand = Wert(dr, COL_STAND);
                k.Uhrzeit = Wert(dr, COL_UHRZEIT);
                // Account rows get isSumme, and subtotal rows (kind 2) get isZWSumme.
                k.isSumme = lstZeilenArt[i] == 0;
                k.isZWSumme = lstZeilenArt[i] == 2;
                konten.Add(k);
            }
            if (mbGruppiert)
                MibelixDruck.DruckKontenGruppiert(aGrid, opt, konten, lColumns, BlockHeader, Header, Footer, Summe);
            else
                MibelixDruck.DruckKonten(aGrid, opt, konten, lColumns, BlockHeader, Header, Footer, Summe);
        }

        private string Wert(DataRow dr, string col)
        {
            // A column missing from the layout reads as an empty string, so DataRow indexing
            // cannot fail on it.
            return mTable.Columns.Contains(col) ? Convert.ToString(dr[col]) : "";
        }
        #endregion

        #region Grid-Events
        private int AktuelleZeile()
        {
            // With no selection, mRow and mID keep their previous values and -1 is returned.
            if (aGrid.SelectedIndex < 0) return -1;
            mRow = aGrid.SelectedIndex;
            // RowData gives the KontoID, the negated group ID, or 0 for the total row and the -1
            // group.
            mID = GetRowData(mRow);
            return mRow;
        }

        private void aGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            int row = AktuelleZeile();
            if (row < 0) return;
            string key = "konto";
            DataGridCell cell = (e.OriginalSource as DependencyObject)?.TryFindParent<DataGridCell>();
            // A click in the Umsätze column reports "ums" instead of "konto", with the same ID.
            if (cell != null && cell.Column != null && Convert.ToString(cell.Column.Header) == COL_UMS) key = "ums";
            GridClicked?.Invoke(key, mID);
        }

        private void aGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (AktuelleZeile() < 0) return;
            GridDblClicked?.Invoke("konto", mID);
        }

        private void aGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (DoPreviewKeyDown(sender, e)) e.Handled = true;
        }

        /// <summary>
        /// Kontextmenü: bei Konten die Aktionen des Kontos, bei Gruppenzeilen (negative ID) der
        /// Abruf der Gruppe, immer der Abruf aller Konten, Verwaltung und Export.
        /// </summary>
        private void aGrid_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            int row = AktuelleZeile();
            // With no selected row, the ID is 0, so only the general entries are shown.
            int id = row < 0 ? 0 : mID;
            ContextMenu cm = new ContextMenu();
            if (id > 0)
            {
                AddMenu(cm, "Umsätze anzeigen", "umsanzeigen", id);
                AddMenu(cm, "Zahlung erstellen", "zahlung", id);
                AddMenu(cm, "Konto abrufen", "abruf", id);
                AddMenu(cm, "Kontoabfrage", "abfrage", id);
                cm.Items.Add(new Separator());
            }
            else if (id < 0)
            {
                // The negated ID is turned back into the positive group ID for the handler.
                AddMenu(cm, "Gruppe abrufen", "abrufgruppe", -id);
                AddMenu(cm, "Markierte Konten der Gruppe abrufen", "abrufgruppemarkierte", -id);
                cm.Items.Add(new Separator());
            }
            AddMenu(cm, "Alle Konten abrufen", "abrufalle", 0);
            AddMenu(cm, "Markierte Konten abrufen", "abrufallemarkierte", 0);
            cm.Items.Add(new Separator());
            // Passes the raw ID, which may be a KontoID, a negated group ID or 0.
            AddMenu(cm, "Kontenverwaltung", "verwalt", id);
            AddMenu(cm, "Exportieren (CSV)", "export", 0);
            cm.PlacementTarget = aGrid;
            cm.IsOpen = true;
            // Marks the event handled once the menu has been built and opened.
            e.Handled = true;
        }

        private void AddMenu(ContextMenu cm, string text, string key, int id)
        {
            MenuItem mi = new MenuItem();
            mi.Header = text;
            // The lambda captures key and id when the item is created, so each item reports its
            // own pair when clicked.
            mi.Click += (s, a) => GridClicked?.Invoke(key, id);
            cm.Items.Add(mi);
        }
        #endregion
    }
}
