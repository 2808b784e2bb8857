/*
 * Dialog for viewing and changing the colour assigned to each row of the current evaluation held
 * in Global.gAusw. Construction fills the grid with one FarbeRow per qualifying data row, taking
 * each starting brush and ID from clsAuswColor. Clicking the third on-screen column opens a
 * WinForms colour dialog, replaces that row's brush and marks the dialog dirty. OK writes every
 * grid row into the Farben table, matched by Ref. Cancel offers to save pending changes through
 * the same OK handler.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using Mibelix.Banco;
using Mibelix.Banco.Option;
using Mibelix.Banco.Db;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Auswertung {
    /// <summary>
    /// Interaction logic for Farbe.xaml
    /// </summary>
    public partial class Farbe : Window {
        /// <summary>
        /// Stays null until SetWizard is assigned, and Init does nothing while it is null. So in
        /// both constructors the wizard styling is skipped.
        /// </summary>
        private MibelixWizard wiz;

        public List<FarbeRow> Rows { get; set; }
        /// <summary>
        /// Set only after a colour is picked in the dialog, and read only by Cancel to decide
        /// whether to ask about saving.
        /// </summary>
        private bool mDirty = false;
        /// <summary>
        /// Copied from clsAuswColor.mTyp after all rows are added, and written into the Typ column
        /// of every saved record.
        /// </summary>
        private int mTyp = 0;
        /// <summary>
        /// Fills the grid from whatever Global.gAusw already holds.
        /// </summary>
        public Farbe() {
            InitializeComponent();
            Init();

            FillGrid();
        }

        /// <summary>
        /// Replaces the shared Global.gAusw and its NurSumme flag before filling, so later readers
        /// of Global.gAusw see these values too.
        /// </summary>
        public Farbe(AuswData ausw, bool bNurSumme) {
            InitializeComponent();
            Init();

            Global.gAusw = ausw;
            Global.gAusw.NurSumme = bNurSumme;

            FillGrid();
        }

        /// <summary>
        /// Write-only setter that reruns Init, so the wizard's grid colours, header style and row
        /// height apply once a wizard is assigned.
        /// </summary>
        public MibelixWizard SetWizard
        {
            set
            {
                wiz = value;
                Init();
            }
        }

        /// <summary>
        /// Binds the grid to the wizard colours and centres the header of the column at index 2
        /// while keeping its current style. It also sets the row height and swaps the system
        /// highlight brushes. It indexes Columns[2], so the grid must define at least three
        /// columns.
        /// </summary>
        private void Init()
        {
            if (wiz != null) {
                this.grdFarbe.DataContext = wiz.GridColors;

                // Gridfarben der Tabelle setzen
                wiz.SetGridColors(grdFarbe);

                // HeaderStyle verwenden und zusätzliche Eigenschaften setzen
                Style style = new Style();
                style.TargetType = typeof(DataGridColumnHeader);
                // Use the existing style and pass the DataGridColumn.HeaderStyle property to the BasedOn property
                style.BasedOn = grdFarbe.Columns[2].HeaderStyle;
                style.Setters.Add(new Setter(DataGridColumnHeader.HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
                // Set the DataGridColumn.HeaderStyle property
                grdFarbe.Columns[2].HeaderStyle = style;

                grdFarbe.RowHeight = wiz.RowHeight();

                /* Den Standardfarben des Grids sind Colors.LightBlue [#FFADD8E6]  für die ausgewählte Zeile
                 * und Colors.LightGray [#FFD3D3D3] für die Zeile des deaktivierten Grids zugewiesen. 
                 * Das Ersetzen der in einem Dictionary gespeicherten Farben von WPF kann in XAML erfolgen.
                 */
                this.Resources[SystemColors.HighlightBrushKey] = wiz.GridColors.ZeileMarkiert;
                // Both keys get the same brush, so a selected row keeps the wizard colour when the
                // grid loses focus.
                this.Resources[SystemColors.InactiveSelectionHighlightBrushKey] = wiz.GridColors.ZeileMarkiert;
            }
        }

        private void FillGrid() {
            int i = 0;
            int iRef = 0;
            string sName = "";

            // Called with the database before any row is added, so the clsAuswColor lookups in
            // AddColor run afterwards.
            BralaLia.Farben.LeseFarben(Global.gDB);

            // Wir überspringen die Leerzeile und beginnen mit der zweiten Zeile.
            for (i = 1; i < Global.gAusw.cData.Count; i++) {
                iRef = Global.gAusw.cData.Rows[i].RowKey;
                sName = Global.gAusw.cData.Rows[i].Data(0).Data;

                // A row is added when it is not the total balance, NurSumme is off and its key is
                // at least 0 (or the variant is Kontostand or Kontosaldierung). It is also added
                // when NurSumme is on and it is a collective booking, and always when it is
                // Umbuchung. Example: with NurSumme on, a row with key 5 is skipped unless it is
                // named Einnahmen or Ausgaben.
                if ((iRef != (int)eKat.GesamtSaldo && !Global.gAusw.NurSumme && (iRef > -1 || Global.gAusw.Variante == Global.eVariante.Kontostand || Global.gAusw.Variante == Global.eVariante.Kontosaldierung)) ||
                    (Global.gAusw.NurSumme && iRef == (int)eKat.Sammelbuchung) || iRef == (int)eKat.Umbuchung) {
                    AddColor(sName, i);
                } else {
                    if (sName == "Einnahmen" || sName == "Ausgaben") {
                        AddColor(sName, i);
                    }
                }
            }

            // Read once after the loop, so it holds the value clsAuswColor has after the last
            // row's lookup.
            mTyp = clsAuswColor.mTyp;
        }

        /// <summary>
        /// Builds one grid item for data row GridRow. The ID is read from clsAuswColor.mID right
        /// after GetSeriaColorAsBrush, so it is the value that call leaves behind. Items are added
        /// straight to grdFarbe.Items, which the OK and click handlers rely on.
        /// </summary>
        private void AddColor(string sName, int GridRow) {
            FarbeRow farbe = new FarbeRow();

            farbe.Bezeichnung = sName;
            farbe.Farbe = clsAuswColor.GetSeriaColorAsBrush(GridRow, Global.gAusw.cData.Rows[GridRow].RowData);
            farbe.Ändern = "ändern";
            farbe.ID = clsAuswColor.mID;

            grdFarbe.Items.Add(farbe);
        }

        /// <summary>
        /// On Yes the changes are saved through btnOK_Click, which also sets DialogResult and
        /// closes. On No, or when nothing changed, the window just closes without saving.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            if (mDirty) {
                if (MessageBox.Show("Ihre Änderungen gehen verloren. Möchten Sie die Farbe-Zuordnungen zunächst speichern?", "Farbe zuordnen", MessageBoxButton.YesNo, MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes) {
                    btnOK_Click(sender, e);
                }
            }

            this.Close();
        }

        /// <summary>
        /// Loads all Farben records and finds each grid row's record by Ref; rows without one get a
        /// new record with the next free ID. Typ, Farbe and Name are then overwritten. Any
        /// exception is only shown in a message box, and the dialog still closes with DialogResult
        /// true.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e) {
            try {
                RecordSet rst = new RecordSet();
                RecordSet rstFarbe = new RecordSet();
                System.Drawing.Color c;
                int iNewID = 0;

                // rst muss mit ID = 0 definiert sein - dazu auch die passende DB nehmen!
                rstFarbe = new RecordSet("SELECT * FROM Farben", Global.gDB);
                // Example: if the largest ID in Farben is 12, the first new record gets 13 and the
                // next 14.
                iNewID = rst.GetMax("ID", "Farben", Global.gDB) + 1;

                foreach (FarbeRow f in grdFarbe.Items) {
                    rstFarbe.Find("Ref", f.ID.ToString());
                    // EOF after Find means no record has this Ref, so a new one is appended.
                    if (rstFarbe.EOF) {
                        rstFarbe.AddNew();
                        rstFarbe.SetLong("ID", iNewID++);
                        rstFarbe.SetLong("Ref", f.ID);
                    }

                    // Typ setzen
                    rstFarbe.SetLong("Typ", mTyp);

                    c = new System.Drawing.Color();
                    // The alpha byte is dropped and the stored colour is always opaque. Example: R
                    // 0x12, G 0x34, B 0x56 gives ToArgb 0xFF123456, which is stored as the
                    // negative int -15584170.
                    c = System.Drawing.Color.FromArgb(f.Farbe.Color.R, f.Farbe.Color.G, f.Farbe.Color.B);
                    rstFarbe.SetLong("Farbe", c.ToArgb());
                    rstFarbe.SetValue("Name", f.Bezeichnung);
                }

                rstFarbe.Update();
            } catch (Exception exc) {
                    MessageBox.Show("Ein Fehler ist aufgetreten\r\n" + exc.ToString(), "Farbe zuordnen", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Runs after the catch block as well, so a failed save still reports success to the
            // caller.
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element to the nearest cell or column header.
        /// Header clicks stop after that walk. For a cell it finds the row and that row's index in
        /// the grid.
        /// </summary>
        private void grdFarbe_PreviewMouseUp(object sender, MouseButtonEventArgs e) {

            DependencyObject dep = (DependencyObject)e.OriginalSource;
            while ((dep != null) &&
                  !(dep is System.Windows.Controls.DataGridCell) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader)) {
                dep = VisualTreeHelper.GetParent(dep);
            }

            // The click hit neither a cell nor a header, for example empty grid space.
            if (dep == null)
                return;

            // Die als Objekt abgelegte Celle ist in einer DataGridRow abgelegt.
            if (dep is DataGridCell) {
                var cell = dep as DataGridCell;

                // navigate further up the tree find the row that was clicked
                while ((dep != null) && !(dep is DataGridRow)) {
                    dep = VisualTreeHelper.GetParent(dep);
                }
                if (dep == null)
                    return;

                DataGridRow row = dep as DataGridRow;

                // Das Grid, welches die Zeile mit dem Event ausgeloest hat, wird gesucht
                DataGrid dataGrid = ItemsControl.ItemsControlFromItemContainer(row) as DataGrid;

                // Der Zeilenindex  und Spaltenindex wird festgestellt
                int rowIndex = dataGrid.ItemContainerGenerator.IndexFromContainer(row);
                // DisplayIndex is the on-screen position, so the dialog opens for whichever column
                // is currently shown third.
                int colIndex = cell.Column.DisplayIndex;

                // Fuer die 3. Spalte wird ein Farbdialog gestartet.
                if (colIndex == 2)
                {
                    // The container index matches the Items index because rows were added directly
                    // to Items.
                    FarbeRow zeile = (FarbeRow)grdFarbe.Items[rowIndex];

                    System.Windows.Forms.ColorDialog dlg = new System.Windows.Forms.ColorDialog();
                    // Preselects the row's current colour, alpha included.
                    dlg.Color = System.Drawing.Color.FromArgb(zeile.Farbe.Color.A, zeile.Farbe.Color.R, zeile.Farbe.Color.G, zeile.Farbe.Color.B);

                    if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                        Color resultColor = System.Windows.Media.Color.FromArgb(dlg.Color.A, dlg.Color.R, dlg.Color.G, dlg.Color.B);

                        zeile.Farbe = new SolidColorBrush(resultColor);

                        mDirty = true;
                    }
                }
            }
        }
    }
}
