/*
 * Edits the rows of table Gruppen for two kinds of group, chosen by mTyp. Kind -1 is shown as an
 * indented tree in grdGruppen and kind 1 as a flat list in grdGruppen2, and the combo box switches
 * between them. ZeigeGruppen reloads all rows of the current kind, ordered by Parent and Name.
 * OrderGruppen then puts them in depth-first tree order with outline levels, and the matching grid
 * is filled from that list. New, Change and Delete write to the database, using frmGruppeEdit to
 * get names, and then reload through ZeigeGruppen.
 */
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaction logic for frmGruppen.xaml
    /// </summary>
    public partial class frmGruppen : MibelixFormBase
    {
        #region Member
        List<clsGruppe> _gruppen;
        /// <summary>
        /// -1 selects the tree view and 1 the flat list. The value is also written to column Typ of
        /// new groups and used to filter the query.
        /// </summary>
        private int mTyp = -1;
        /// <summary>
        /// Set only at the end of Init. Until then ZeigeGruppen and the combo handler return at
        /// once, so selection events raised while the form is being built do not touch the grids.
        /// </summary>
        private bool mbLoaded = false;
        #endregion

        #region Constructor
        public frmGruppen()
        {
            InitializeComponent();
            Init();
        }
        public frmGruppen(int Typ)
        {
            InitializeComponent();
            mTyp = Typ;
            Init();
            // Because mbLoaded is already true, this selection change runs
            // cboGruppen_SelectionChanged, which shows the flat grid and loads the data.
            cboGruppen.SelectedIndex = 1;
        }

        private void Init()
        {
            this.Background = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.MIBELIX_BRUSH_BACK);
            tbUnten.Background = this.Background;
            _gruppen = new List<clsGruppe>();
            grdGruppen.Init(MibelixGridBase.eModus.ReadOnly);
            grdGruppen.Expanded = true;
            grdGruppen2.Init(MibelixGridBase.eModus.ReadOnly);
            // "newk" adds a main group in one click and is used for kind 1. The "new" popup below
            // offers a choice of main group or sub group for the tree.
            tbUnten.Add("_Neue Gruppe", "newk", "new");
            tbUnten.AddPopup("_Neue Gruppe", "new");
            tbUnten.Add("_Ändern", "edit");
            tbUnten.Add("_Löschen", "delete");
            tbUnten.Add("_Schließen", "cancel");
            // Hidden because the form starts on kind -1, which uses the popup instead.
            tbUnten.Button("newk").Visibility = System.Windows.Visibility.Collapsed;
            mbLoaded = true;
            // For kind 1, loading is left to the selection change set off by the second
            // constructor, so the data is not loaded twice.
            if (mTyp != 1) ZeigeGruppen();
        }
        #endregion

        #region Methods

        private void ZeigeGruppen()
        {
            try
            {
                if (!mbLoaded)
                    return;
                _gruppen.Clear();
                grdGruppen.Clear();
                grdGruppen2.Clear();
                clsGruppe gruppe;
                // Ordering by Name means AddChildren, which scans the list in order, lists the
                // siblings under each parent alphabetically.
                using (var rs = new Db.RecordSet("SELECT * FROM Gruppen WHERE Typ = " + mTyp.ToString() + " order by Parent, Name", User.Db))
                {
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        _gruppen.Add(new clsGruppe(rs.GetLong("ID"), rs.GetLong("Parent"), rs.GetValue("Name")));
                        rs.MoveNext();
                    }
                }
                // Only groups with Parent 0 and their descendants survive the reorder. A row whose
                // parent ID no longer exists is dropped from the display.
                OrderGruppen();

                grdGruppen.Rows = 0;
                for (int i = 0; i < _gruppen.Count; i++)
                {
                    gruppe = _gruppen[i];
                    switch (mTyp)
                    {
                        case -1:
                            // The row count grows by one before each row's cells are set, so row i
                            // exists when it is written.
                            grdGruppen.Rows = i + 1;
                            grdGruppen.SetText(i, 0, gruppe.Text);
                            grdGruppen.SetOutlineLevel(i, gruppe.Level);
                            // The group ID is stored as row data; Change reads it back, and
                            // SelectedRows supplies IDs to New and Delete.
                            grdGruppen.SetRowData(i, gruppe.ID);
                            break;

                        case 1:
                            grdGruppen2.Rows = i + 1;
                            grdGruppen2.SetText(i, 0, gruppe.Text);
                            grdGruppen2.SetRowData(i, gruppe.ID);
                            break;
                    }
                }
                switch (mTyp)
                {
                    case -1:
                        grdGruppen.Expanded = true;
                        grdGruppen.SetItemSource(false);
                        break;

                    case 1:
                        grdGruppen2.SetItemSource(false);
                        break;
                }
            }
            catch (Exception e)
            {
                // Any database or grid error ends the load. The grids were cleared earlier, so
                // they may stay partly filled.
                MessageBox.Show(clsSammel.MB_FEHLER + e.ToString(), "ZeigeBestand", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Builds a depth-first order. For root A (ID 1), child B (Parent 1) and grandchild C
        /// (Parent 2), the result is A, B, C with levels L, L+1 and L+2, where L is A's own Level.
        /// </summary>
        private void OrderGruppen()
        {
            var sorted = new List<clsGruppe>();
            foreach (var gruppe in _gruppen)
            {
                if (gruppe.Parent == 0)
                {
                    sorted.Add(gruppe);
                    AddChildren(ref sorted, gruppe.ID, gruppe.Level);
                }
            }
            _gruppen = sorted;
        }

        /// <summary>
        /// Each call scans the whole of _gruppen for rows whose Parent matches ID, then recurses
        /// into each match so that its children follow it directly.
        /// </summary>
        private void AddChildren(ref List<clsGruppe> sorted, int ID, int Level)
        {
            foreach (var gruppe in _gruppen)
            {
                if (gruppe.Parent == ID)
                {
                    gruppe.Level = Level + 1;
                    sorted.Add(gruppe);
                    AddChildren(ref sorted, gruppe.ID, gruppe.Level);
                }
            }
        }

        #endregion

        #region Events
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "newk":
                    New(true);
                    break;

                case "edit":
                    Change();
                    break;

                case "delete":
                    Delete();
                    break;

                case "cancel":
                    Close();
                    break;
            }
        }

        /// <summary>
        /// With Hauptgruppe true, Parent is not set. Otherwise the first selected ID in the tree
        /// grid becomes the parent.
        /// </summary>
        private void New(bool Hauptgruppe)
        {
            frmGruppeEdit gruppe = new frmGruppeEdit();

            gruppe.ShowDialog();
            if ((bool)gruppe.DialogResult)
            {
                // The ID = 0 query only serves to get a record set on Gruppen to which the new row
                // is appended.
                using (var rs = new Db.RecordSet("Select * from Gruppen where ID = 0", User.Db))
                {
                    // The next number is the highest existing ID plus one, and it is used for both
                    // ID and Nr.
                    var Gruppennummer = clsDb.FindLastID("Gruppen") + 1;
                    rs.MoveFirst();
                    rs.AddNew();
                    rs.SetLong("ID", Gruppennummer);
                    rs.SetLong("Nr", Gruppennummer);
                    rs.SetLong("Typ", mTyp);
                    rs.SetValue("Name", gruppe.Name);
                    if (!Hauptgruppe)
                    {
                        var rows = grdGruppen.SelectedRows;
                        // The popup enables "unter" only when the tree has a selection, so rows[0]
                        // exists on this path.
                        rs.SetLong("Parent", rows[0]);
                    }
                    rs.Update();
                }
                ZeigeGruppen();
            }
        }

        private void Change()
        {
            var ID = mTyp == 1 ? grdGruppen2.GetRowData(grdGruppen2.Row) : grdGruppen.GetRowData(grdGruppen.Row);
            using (var rs = new Db.RecordSet("Select * from Gruppen where ID = " + ID.ToString(), User.Db))
            {
                rs.MoveFirst();
                // If the row is gone, the dialog opens empty with the new-group title, nothing is
                // updated, and the list is still reloaded on OK.
                var name = rs.EOF ? "" : rs.GetValue("Name");
                frmGruppeEdit gruppe = new frmGruppeEdit(name);
                gruppe.ShowDialog();
                if ((bool)gruppe.DialogResult)
                {
                    if (!rs.EOF)
                    {
                        rs.SetValue("Name", gruppe.Name);
                        rs.Update();
                    }
                    ZeigeGruppen();
                }
            }
        }

        private void Delete()
        {
            // Only the selected rows are deleted. Their child groups stay in the table but drop
            // out of the tree, because their parent ID no longer exists.
            var rows = mTyp == 1 ? grdGruppen2.SelectedRows : grdGruppen.SelectedRows;
            if (rows.Count > 0)
            {
                if (MessageBox.Show("Möchten Sie die markierten Gruppen löschen?", "Löschen", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
                {
                    foreach (var ID in rows)
                    {
                        User.Db.Execute("Delete from Gruppen where ID = " + ID.ToString());
                    }
                    ZeigeGruppen();
                }
            }
        }

        private void MibelixFormBase_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
                Close();
        }

        private void cboGruppen_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (!mbLoaded)
                return;
            // Index 0 is the tree of kind -1, and any other index is the flat list of kind 1. The
            // visible "new" button changes to match.
            if (cboGruppen.SelectedIndex == 0)
            {
                grdGruppen.Visibility = System.Windows.Visibility.Visible;
                grdGruppen2.Visibility = System.Windows.Visibility.Collapsed;
                tbUnten.Button("new").Visibility = System.Windows.Visibility.Visible;
                tbUnten.Button("newk").Visibility = System.Windows.Visibility.Collapsed;
                mTyp = -1;
            }
            else
            {
                grdGruppen.Visibility = System.Windows.Visibility.Collapsed;
                grdGruppen2.Visibility = System.Windows.Visibility.Visible;
                tbUnten.Button("new").Visibility = System.Windows.Visibility.Collapsed;
                tbUnten.Button("newk").Visibility = System.Windows.Visibility.Visible;
                mTyp = 1;
            }
            ZeigeGruppen();
        }

        private void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            var popup = new MibelixContextMenu(clickEvent);
            if (key == "new")
            {
                popup.AddMenu("Neue Haupt-Gruppe", "haupt");
                // The last argument enables the sub-group entry only while a tree row is selected,
                // because New(false) takes its parent from that selection.
                popup.AddMenu("Neue Unter-Gruppe", "unter", grdGruppen.SelectedRows.Count > 0);
            }
            tbUnten.SetContextMenu(popup.GetContextMenu);
        }

        private void tbUnten_PopupClick(string key)
        {
            switch (key)
            {
                case "haupt":
                    New(true);
                    break;

                case "unter":
                    New(false);
                    break;
            }
        }

        #endregion

    }
}
