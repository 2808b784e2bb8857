/*
 * Maintains the Gruppen table for two kinds of group, chosen in cboGruppen. Type -1 groups form a
 * parent/child tree shown in grdGruppen, and type 1 groups are a flat list shown in grdGruppen2.
 * mTyp decides which query runs, which grid is read and which "new" control is shown. ZeigeGruppen
 * reloads the current type and refills its grid after every insert, rename or delete. The toolbar,
 * popup and double-click handlers route to New, Change and Delete, and each of these sets
 * IsChanged after writing.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Mibelix.Banco;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Grids;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;


namespace Mibelix.Banco.Controls
{
    /// <summary>
    /// Interaction logic for frmGruppen.xaml
    /// </summary>
    public partial class frmGruppen : Window
    {
        #region Felder
        /// <summary>
        /// -1 selects the tree groups and 1 the flat list. The display switches handle no other
        /// value.
        /// </summary>
        int mTyp = -1;
        private List<clsGruppe> _gruppen;
        /// <summary>
        /// Stays false until Init has built the grids and toolbar, so ZeigeGruppen and the
        /// selection handler return at once if they run before that.
        /// </summary>
        private bool mbLoaded = false;
        /// <summary>
        /// Set after a database change, so the caller can tell through IsChanged that the table was
        /// modified while the dialog was open.
        /// </summary>
        private bool _Changed = false;
        private Db.Connection mDB;
        #endregion
        #region Konstruktoren
        public frmGruppen(Db.Connection DB)
        {
            InitializeComponent();
            mDB = DB;
            Init();
            ZeigeGruppen();
        }
        /// <summary>
        /// Unlike the other constructor, this one does not call ZeigeGruppen directly. Loading goes
        /// through cboGruppen_SelectionChanged when the index change is raised, and that handler
        /// also maps the index back to mTyp.
        /// </summary>
        public frmGruppen(int Typ, Db.Connection DB)
        {
            InitializeComponent();
            mTyp = Typ;
            mDB = DB;
            Init();
            if (mTyp == 1)
                cboGruppen.SelectedIndex = 1;
            else
                cboGruppen.SelectedIndex = 0;
        }
        #endregion


        #region Private
        private void Init()
        {
            this.Background = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.FormsBack);
            tbUnten.Background = this.Background;

            _gruppen = new List<clsGruppe>();

            grdGruppen.Init(MibelixGridBase.eModus.Auswertung);
            grdGruppen.Expanded = true;
            grdGruppen2.Init(MibelixGridBase.eModus.Auswertung);
            // The "newk" button and the "new" popup both create groups, and only one of them is
            // visible at a time. The flat list gets the plain button, and the tree gets a menu
            // offering a main group or a sub-group.
            tbUnten.Add("_Neue Gruppe", "newk", "new");
            tbUnten.AddPopup("_Neue Gruppe", "new");
            tbUnten.Add("_Ändern", "edit");
            tbUnten.Add("_Löschen", "delete");
            tbUnten.Add("_Schließen", "cancel");

            tbUnten.Button("newk").Visibility = Visibility.Collapsed;

            mbLoaded = true;
        }
        public bool IsChanged { get { return _Changed; } }
        public Window WinOwner { set { this.Owner = value; } }
        /// <summary>
        /// Zeigt die vorhandenen Gruppen an
        /// </summary>
        private void ZeigeGruppen()
        {
            try
            {
                if (!mbLoaded) return;
                _gruppen.Clear();
                grdGruppen.Clear();
                grdGruppen2.Clear();
                
                string sSql = "SELECT * FROM Gruppen WHERE Typ = " + mTyp.ToString();
                // Tree groups are read by Parent and Name and then rearranged by OrderGruppen.
                // Flat groups keep ID order.
                if (mTyp == 1)
                    sSql += " order by ID";
                else
                    sSql += " order by Parent, Name";

                using (RecordSet rs = new RecordSet(sSql,mDB))
                {
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        _gruppen.Add(new clsGruppe(rs));
                        rs.MoveNext();
                    }
                }
                // After OrderGruppen the list is in depth-first order with Level set per row,
                // which the grid's outline levels rely on.
                if (mTyp == -1) OrderGruppen();
                grdGruppen.Rows = 0;
                for (int i = 0; i < _gruppen.Count; i++)
                {
                    clsGruppe gruppe = _gruppen[i];
                    switch (mTyp)
                    {
                        case -1:
                            grdGruppen.Rows = i + 1;
                            grdGruppen.SetText(i, 0, gruppe.Name);
                            grdGruppen.SetOutlineLevel(i, gruppe.Level);
                            // The row data holds the group ID, which Change reads back through
                            // GetRowData.
                            grdGruppen.SetRowData(i, gruppe.ID);
                            break;
                        case 1:
                            grdGruppen2.Rows = i + 1;
                            if (!String.IsNullOrEmpty(gruppe.Name))
                                grdGruppen2.SetText(i, 0, gruppe.Name);
                            else
                                grdGruppen2.SetText(i, 0, gruppe.Nr.ToString());
                            grdGruppen2.SetRowData(i, gruppe.ID);
                            break;
                    }
                }

                switch (mTyp)
                {
                    case -1:
                        grdGruppen.Expanded = true;
                        grdGruppen.SetItemSource(false);
                        grdGruppen.Row = 0;
                        break;
                    case 1:
                        grdGruppen2.SetItemSource(false);
                        grdGruppen2.Row = 0;
                        break;
                }

            }
            catch (Exception exx)
            {
                MessageBox.Show("Ein Fehler ist aufgetreten!\r\n " + exx.ToString(), "ZeigeBestand", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Rebuilds _gruppen in tree order, starting from each group with Parent 0. Example: A (ID
        /// 1, Parent 0), B (ID 2, Parent 0) and C (ID 3, Parent 1) become A, C, B, with C's Level
        /// one above A's. Groups that no Parent-0 group reaches through the parent chain are left
        /// out.
        /// </summary>
        private void OrderGruppen()
        {
            List<clsGruppe> sorted = new List<clsGruppe>();
            // create entries for main groups
            foreach (clsGruppe gruppe in _gruppen)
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
        /// Scans the whole unsorted list for direct children of ID. It appends each child followed
        /// by that child's own descendants and sets its Level to one above the parent's. The ref
        /// parameter is the shared output list.
        /// </summary>
        private void AddChildren(ref List<clsGruppe> sorted, int ID, int Level)
        {
            foreach (clsGruppe gruppe in _gruppen)
            {
                if (gruppe.Parent == ID)
                {
                    gruppe.Level = Level + 1;
                    sorted.Add(gruppe);
                    AddChildren(ref sorted, gruppe.ID, gruppe.Level);
                }
            }
        }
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
                    this.Close();
                    break;
            }
        }
        /// <summary>
        /// Hauptgruppe true creates a group without setting Parent. False uses the first value of
        /// grdGruppen.SelectedRows as the parent, and the popup only offers that option when the
        /// list is not empty.
        /// </summary>
        private void New(bool Hauptgruppe)
        {
            frmGruppeEdit dlg = new frmGruppeEdit();
            dlg.ShowDialog();
            if (dlg.DialogResult.Value)
            {
                // The ID = 0 query serves to open the table for AddNew. The new ID is the current
                // maximum plus one and is also used as Nr, so a maximum of 7 gives ID 8 and Nr 8.
                using (RecordSet rs = new RecordSet("Select * from Gruppen where ID = 0",mDB))
                {
                    int id = mDB.GetMax("ID", "Gruppen") + 1;
                    rs.MoveFirst();
                    rs.AddNew();
                    rs.SetLong("ID", id);
                    rs.SetLong("Nr", id);
                    rs.SetLong("Typ", mTyp);
                    rs.SetValue("Name", dlg.Name);
                    if (!Hauptgruppe)
                    {
                        List<int> rows = grdGruppen.SelectedRows;
                        rs.SetLong("Parent", rows[0]);
                    }
                    rs.Update();
                    _Changed = true;
                }
                ZeigeGruppen();
            }

        }
        private void Change()
        {
            int id = 0;
            // Reads the ID from the current row of whichever grid belongs to the active type.
            if (mTyp == -1)
                id = grdGruppen.GetRowData(grdGruppen.Row);
            else
                id = grdGruppen2.GetRowData(grdGruppen2.Row);
            using (RecordSet rs = new RecordSet("Select * from Gruppen where ID = " + id.ToString(), mDB))
            {
                rs.MoveFirst();
                string name = (!rs.EOF ? rs.GetValue("Name") : "");
                // A group without a name is offered under its Nr, matching how the flat list
                // displays it.
                if (String.IsNullOrEmpty(name))
                    name = rs.GetValue("Nr");
                frmGruppeEdit dlg = new frmGruppeEdit(name);
                dlg.ShowDialog();
                if (dlg.DialogResult.Value)
                {
                    // The record is written only if it was found, but the grid is reloaded either
                    // way.
                    if (!rs.EOF)
                    {
                        rs.SetValue("Name", dlg.Name);
                        rs.Update();
                        _Changed = true;
                    }
                    ZeigeGruppen();
                }
            }
        }
        private void Delete()
        {
            // Each selected value from the active grid is used directly as a group ID in the
            // delete statement.
            List<int> rows = grdGruppen.SelectedRows;
            if (mTyp != -1)
                rows = grdGruppen2.SelectedRows;
            if (rows.Count > 0)
            {
                if (MessageBox.Show("Möchten Sie die markierten Gruppen löschen?", "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    foreach (int row in rows)
                    {
                        // Only the listed IDs are deleted. Children of a deleted tree group stay
                        // in the table, and the grid then omits them because OrderGruppen no
                        // longer reaches them.
                        mDB.Execute("Delete from Gruppen where ID = " + row.ToString());
                    }
                    ZeigeGruppen();
                    _Changed = true;
                }
            }
        }

        private void MibelixFormBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                this.Close();
        }
        /// <summary>
        /// Index 0 switches to the tree groups with the popup, and any other index switches to the
        /// flat list with the plain button. mTyp changes before ZeigeGruppen runs, so the matching
        /// query is used.
        /// </summary>
        private void cboGruppen_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mbLoaded) return;
            if (cboGruppen.SelectedIndex == 0)
            {
                grdGruppen.Visibility = Visibility.Visible;
                grdGruppen2.Visibility = Visibility.Collapsed;
                tbUnten.Button("new").Visibility = Visibility.Visible;
                tbUnten.Button("newk").Visibility = Visibility.Collapsed;
                mTyp = -1;
            }
            else
            {
                grdGruppen.Visibility = Visibility.Collapsed;
                grdGruppen2.Visibility = Visibility.Visible;
                tbUnten.Button("new").Visibility = Visibility.Collapsed;
                tbUnten.Button("newk").Visibility = Visibility.Visible;
                mTyp = 1;
            }
            ZeigeGruppen();
        }
        private void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            MibelixContextMenu cm = new MibelixContextMenu(clickEvent);
            switch (key)
            {
                case "new":
                    cm.AddMenu("Neue Haupt-Gruppe", "haupt");
                    // The sub-group entry is enabled only when the tree grid has a selection,
                    // which New(false) needs for its parent.
                    cm.AddMenu("Neue Unter-Gruppe", "unter", grdGruppen.SelectedRows.Count > 0);
                    break;
            }
            tbUnten.SetContextMenu(cm.GetContextMenu);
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
        /// <summary>
        /// Change reads the grid's current row itself rather than the Row and ID arguments.
        /// </summary>
        private void grdGruppen_GridDblClicked(int Row, int ID)
        {
            Change();
        }
        private void grdGruppen2_GridDblClicked(int Row, int ID)
        {
            Change();
        }
        #endregion

    }
}
