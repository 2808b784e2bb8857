/*
 * Handles the editing side of a transaction grid whose rows open into a details control: note
 * edits are written to the Umsätze table, category keys drive a search-as-you-type box, and column
 * layout is copied back into the stored column list. Note edits run from CellEditEnding into an
 * SQL update and into lNotizen, which is kept sorted by length and then alphabetically. Fields
 * such as mbEdit, editUms, mEditTextOld, sKategorie, bFoundKat and bAcceptKat carry state from one
 * event handler to the next. On unload the record sets are closed and the columns saved. Helper
 * classes decode column flag and type bitmasks, map combo values to indexes and format
 * eight-character bank dates for binding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml.Serialization;
using System.IO;
using System.Globalization;
using System.Windows.Threading;
using System.Windows.Automation;
using System.Windows.Markup;
using System.Security.Cryptography;
using System.Windows.Automation.Peers;
using System.Windows.Documents;

using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.Print;

namespace Mibelix.Banco.Grids
{
    // benötigt im RowDetailsTemplate einen MibelixUmsDetails (siehe bei RESOURCES)

    public partial class MibelixUmsGrid_Detail : MibelixGridBase
    {
        // DELEGATES ---------
        public delegate void GridClickEventHandler(Int32 Row, Int32 ID);
        public delegate void GridDoubleClickEventHandler(Int32 Row, Int32 ID);
        public delegate void GridPopupClickEventHandler(string key, List<Int32> ID);
        public delegate void RefreshKategorienEventHandler();
        public delegate void RefreshSumsEventHandler();
        public delegate void RefreshUnreadEventHandler();
        // --------------------


        public List<MibelixUmsatz> SelectedItems
        {
            // Builds a new list on each get, so callers can change it without touching the grid's
            // selection; each selected item must be a transaction item or the cast in foreach
            // throws.
            get
            {
                List<MibelixUmsatz> ret = new List<MibelixUmsatz>();
                foreach (MibelixUmsatz o in mGrid.SelectedItems) ret.Add(o);
                return ret;
            }
        }

        /// <summary>
        /// Ends a note edit: it saves a changed note, adds a new note to the suggestion list and
        /// closes the popup. When mKeyDown or mKeyUp is set, it also reopens editing on the row now
        /// selected.
        /// </summary>
        private void aGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Cancels an edit the grid began while mbEdit is false, so only edits started through
            // this control's own edit path reach the database.
            if (!mbEdit)
            {
                e.Cancel = true;
                return;
            }

            // NOTIZ
            if (lstPopup.Items.Count > 0 && popUp.IsOpen)
            {
                // The popup branch runs when suggestions are open; mbDoNotizChange records which
                // of the two branches handled the edit.
                mbDoNotizChange = true;
                TextBox tbx = e.EditingElement as TextBox;

                // A non-text editor has nothing to save; mbEdit is cleared so later CellEditEnding
                // calls cancel until a new edit is started.
                if (tbx == null)
                {
                    mbEdit = false;
                    return;
                }

                if (tbx.Text != mEditTextOld)     // workaround for UnloadedEvent, commit when no change
                {
                    // An entry whose note equals the typed text becomes the popup's selected item,
                    // and the walk stops there.
                    foreach (GridEntry entry in lstPopup.Items)
                    {
                        if (entry.Notiz == tbx.Text)
                        {
                            lstPopup.SelectedItem = entry;
                            break;
                        }
                        if (!mbCancelEdit)
                        {
                            // Single quotes are doubled for the SQL literal, so a note "it's" is
                            // sent as 'it''s'; the row is matched by editUms.ID.
                            editUms.Notiz = tbx.Text;
                            // save to database
                            mDB.Execute("Update Umsätze set Notiz = '" + editUms.Notiz.Replace("'", "''") + "' where ID = " + editUms.ID.ToString());
                            // A new note is appended and the list rebuilt in length-then-text
                            // order, e.g. Miete, Bus, Auto becomes Bus, Auto, Miete.
                            if (!lNotizen.Contains(editUms.Notiz))
                            {
                                lNotizen.Add(editUms.Notiz);
                                var foo = lNotizen.OrderBy(x => x.Length).ThenBy(x => x);

                                // A fresh list replaces the old object instead of sorting in
                                // place, so any reference taken earlier still points to the
                                // previous list.
                                lNotizen = new List<string>();
                                foreach (string s in foo) lNotizen.Add(s);
                            }
                        }
                    }
                }

            }
            else
            {
                mbDoNotizChange = false;
                TextBox tbx = e.EditingElement as TextBox;

                if (tbx == null)
                {
                    mbEdit = false;
                    return;
                }

                if (tbx.Text != mEditTextOld)     // workaround for UnloadedEvent, commit when no change
                {
                    // When mbCancelEdit is set, editUms and the database are both left unchanged
                    // even though the text differs.
                    if (!mbCancelEdit)
                    {
                        editUms.Notiz = tbx.Text;
                        // save to database
                        mDB.Execute("Update Umsätze set Notiz = '" + editUms.Notiz.Replace("'", "''") + "' where ID = " + editUms.ID.ToString());
                        if (!lNotizen.Contains(editUms.Notiz))
                        {
                            lNotizen.Add(editUms.Notiz);
                            var foo = lNotizen.OrderBy(x => x.Length).ThenBy(x => x);

                            lNotizen = new List<string>();
                            foreach (string s in foo) lNotizen.Add(s);
                        }
                    }
                }
            }
            // END NOTIZ

            mbEdit = false;
            // Closing the popup here ties its lifetime to the edit session, whichever branch ran
            // above.
            if (popUp.IsOpen) popUp.IsOpen = false;

            // When an edit column is known, editing restarts on the row now selected, and that
            // row's current note becomes the baseline for the next change check.
            if (mKeyDown || mKeyUp)
            {
                if (editColumn != null)
                {
                    editUms = (MibelixUmsatz)aGrid.SelectedItem;
                    mEditTextOld = editUms.Notiz;
                    aGrid.BeginEdit();
                    mEditRow = mRow;
                    mEditCol = aGrid.CurrentColumn.DisplayIndex;
                    mbEdit = true;
                }
                // Both flags are cleared here, so a single key press restarts editing at most
                // once.
                mKeyDown = false;
                mKeyUp = false;
            }
            // Cleared after every edit that did not restart on a new row, so a stale value cannot
            // suppress or force a save on the next one.
            if (!mbEdit) mEditTextOld = "";
        }

        /// <summary>
        /// Both record sets are closed before the column layout is saved; each is checked for null
        /// because either may never have been opened.
        /// </summary>
        private void MibelixGridBase_Unloaded(object sender, RoutedEventArgs e)
        {
            if (mRSZusatz != null) mRSZusatz.Close();
            if (mRS != null) mRS.Close();

            SaveColumns();
        }

        private void MibelixGridBase_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        #region Kategorien

        /// <summary>
        /// Handles key-ups in the category box. Escape restores the previous category, and Return
        /// assigns the typed category or creates it. Other keys grow the typed prefix sKategorie
        /// and complete it from grdKat, leaving the completed tail selected so the next key
        /// overwrites it.
        /// </summary>
        private void txtKat_KeyUp(object sender, KeyEventArgs e)
        {
            // bAcceptKat works as a guard: it is cleared on entry and set back as handling
            // completes, and key-ups that arrive while it is cleared are ignored.
            if (!bAcceptKat) return;
            bAcceptKat = false;

            if (e.Key == Key.Escape)
            {
                // The saved category is put back only when the item now has category 0 and
                // OldKategorie is non-zero.
                if (umsKat.Kategorie == 0 && OldKategorie != 0)
                {
                    umsKat.Kategorie = OldKategorie;
                    umsKat.KatFullName = OldKatFullName;
                    umsKat.KatName = OldKatName;
                }
                ResetKategorie(true);
                bAcceptKat = true;
                return;
            }

            // Ctrl+C returns at once so copying leaves the search alone; other Ctrl combinations
            // go on to the checks below.
            if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))          // strg-Taste gedrückt
            {
                bAcceptKat = true;
                if (e.Key == Key.C)
                {
                    // ctrl-c
                    return;
                }
            }

            // Left Shift or left Ctrl pressed on its own changes nothing.
            if (e.Key == Key.LeftShift || e.Key == Key.LeftCtrl)
            {
                bAcceptKat = true;
            }
            else if (string.IsNullOrEmpty(txtKat.Text))
            {
                // With an empty box the selected item becomes umsKat. Back or Delete only resets
                // the prefix, while any other key calls grdKat_GridClicked with row mRow and ID 0.
                umsKat = aGrid.SelectedItem as MibelixUmsatz;
                if (e.Key == Key.Back || e.Key == Key.Delete)
                {
                }
                else if (string.IsNullOrEmpty(txtKat.Text))
                {
                    grdKat_GridClicked(mRow, 0);
                    bAcceptKat = true;
                    return;
                }
                sKategorie = "";
                bAcceptKat = true;
            }
            else
            {
                string sKatFullName = "";

                // Return commits. If the last search found no match, the whole text is looked up;
                // if it still is not found, the user may create it as a category whose kind
                // follows the sign of the amount, e.g. -12.50 gives Ausgaben.
                if (e.Key == Key.Return)
                {
                    if (string.IsNullOrEmpty(txtKat.Text))
                    {
                        _KatID = 0;
                    }

                    if (!bFoundKat)
                    {
                        // Each Return without a prior match appends a timestamped sGridLog line to
                        // the file at sLogPath.
                        StreamWriter sw = new StreamWriter(sLogPath, true);
                        sw.WriteLine(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss : ") + sGridLog);
                        sw.Close();

                        // Datensatz oder Gruppe Kategorie zuordnen
                        MibelixUmsatz ums = aGrid.SelectedItem as MibelixUmsatz;
                        if (ums == null) return;

                        // SelectKategorie takes the uppercased text and, on a match, fills
                        // sKatFullName and _KatID through ref.
                        if (grdKat.SelectKategorie(txtKat.Text.ToUpper(), ref sKatFullName, ref _KatID))
                        {
                            // Kategorie vorhanden
                        }
                        else
                        {
                            string sEinAus = (ums.Betrag < 0) ? "Ausgaben" : "Einnahmen";
                            if (MessageBox.Show("Die Kategorie '" + txtKat.Text + "' existiert nicht. Möchten Sie diese als " + sEinAus + "-Kategorie anlegen?", "Kategorie anlegen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                            {
                                ResetKategorie(true);
                                mbHideKat = true;
                                bAcceptKat = true;
                                return;
                            }

                            // The ID returned by SaveKategorie is used for the rest of this path;
                            // RefreshKats is raised only when it has subscribers.
                            _KatID = SaveKategorie(txtKat.Text, (ums.Betrag > 0), _KatID);

                            if (RefreshKats != null) RefreshKats();
                        }
                    }
                    // Row 0 is passed with the resolved ID, whether that ID came from the earlier
                    // search, the exact lookup or the new category.
                    grdKat_GridClicked(0, _KatID);

                    bAcceptKat = true;
                }
                else
                {
                    bool bLeft = false;
                    // Back and Delete only let the key pass on; the prefix stays as it is and no
                    // search runs.
                    if (e.Key == Key.Back || e.Key == Key.Delete)
                    {
                        e.Handled = false;
                        bAcceptKat = true;
                    }
                    else if (e.Key == Key.Tab || e.Key == Key.LeftShift || e.Key == Key.RightShift)
                    {
                        bAcceptKat = true;
                        return;
                    }
                    else if (e.Key == Key.End)
                    {
                        sKategorie = txtKat.Text;
                        bAcceptKat = true;
                    }
                    else
                    {
                        // Right with no selection is plain caret movement. With a selected
                        // completion it takes the full text as the prefix, and bLeft then skips
                        // the prefix update below.
                        if (e.Key == Key.Right)
                        {
                            if (txtKat.SelectionLength == 0)
                            {
                                bAcceptKat = true;
                                return;
                            }
                            else
                            {
                                sKategorie = txtKat.Text;
                                bLeft = true;
                            }
                        }
                        else if (e.Key == Key.Left)
                        {
                            bAcceptKat = true;
                            return;
                        }

                        // With no selection the box text becomes the prefix. With a selection, a
                        // prefix exactly one character shorter than the box text takes the box
                        // text; otherwise the key is appended, one-letter key names such as A as
                        // they are and others through GetKey.
                        if (!bLeft)
                        {
                            if (txtKat.SelectionLength == 0)
                            {
                                sKategorie = txtKat.Text;
                            }
                            else
                            {
                                if (sKategorie.Length == txtKat.Text.Length - 1)
                                    sKategorie = txtKat.Text;
                                else
                                {
                                    if (e.Key.ToString().Length == 1)
                                        sKategorie += e.Key.ToString();
                                    else
                                        sKategorie += GetKey(e.Key);
                                }
                            }
                        }

                        // On a match the box shows the full name with the part after the prefix
                        // selected, e.g. prefix LE and LEBENSMITTEL give SelectionStart 2 and
                        // SelectionLength 10; bFoundKat lets Return skip the exact lookup.
                        if (grdKat.SelectKategorie(sKategorie.ToUpper(), ref sKatFullName, ref _KatID))
                        {
                            txtKat.Text = sKatFullName;
                            txtKat.SelectionStart = sKategorie.Length;
                            if (txtKat.Text.Length - sKategorie.Length > 0)
                            {
                                txtKat.SelectionLength = txtKat.Text.Length - sKategorie.Length;
                            }
                            txtKat.SelectedText = txtKat.Text.Substring(sKategorie.Length);
                            bFoundKat = true;
                        }
                        else
                        {
                            // A miss clears bFoundKat so that Return does the exact lookup, and
                            // the uppercased prefix is logged.
                            bFoundKat = false;
                            WriteProtokoll("Not Found: >" + sKategorie.ToUpper() + "<");
                        }
                        bAcceptKat = true;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Ignored until Loaded has fired. After that the layout is written back to the stored
        /// column list and SetDetailColumns is called once for each expanded item.
        /// </summary>
        private void aGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            if (!mbLoaded) return;
            
            RenewColumns();
            foreach (MibelixUmsatz ums in aGrid.Items)
            {
                if (!ums.IsExpanded) continue;
                SetDetailColumns(ums);
            }
        }

        /// <summary>
        /// Realigns details only for the selected item, and only while that item is expanded.
        /// </summary>
        private void aGrid_RowDetailsVisibilityChanged(object sender, DataGridRowDetailsEventArgs e)
        {
            if (aGrid.SelectedItem != null)
            {
                MibelixUmsatz ums = (MibelixUmsatz)aGrid.SelectedItem;
                if (ums.IsExpanded)
                {
                    SetDetailColumns(ums);
                }
            }
        }

        /// <summary>
        /// The row comes from mRow, not from ums; ums only supplies WasExpanded, and details of an
        /// item never expanded are left as they are.
        /// </summary>
        private void SetDetailColumns(MibelixUmsatz ums)
        {
            DataGridRow r = GetRowItem(mRow);
            if (r != null)
            {
                MibelixUmsDetails ud = FindVisualChild2<MibelixUmsDetails>(r);
                if (ud != null && ums.WasExpanded)
                {
                    ud.Width = DetailsWidth;
                    ud.KontoColumnVisibility = visKontoColumnVisibility;
                    ud.SetColumns();
                }
            }
        }
        /// <summary>
        /// The row is found through the item's own RowNumber, and nothing happens when GetRowItem
        /// returns null.
        /// </summary>
        private void SetDetailsKontoColumnVisibility(MibelixUmsatz ums, Visibility vis)
        {
            DataGridRow r = GetRowItem(ums.RowNumber);
            if (r != null)
            {
                MibelixUmsDetails ud = FindVisualChild<MibelixUmsDetails>(r);
                if (ud != null) ud.KontoColumnVisibility = vis;
            }
        }

        /// <summary>
        /// Width is applied to any details control found, but Konto visibility and SetDetails are
        /// applied only when the item was expanded before.
        /// </summary>
        private void SetDetails(MibelixUmsatz ums)
        {
            DataGridRow r = GetRowItem(ums.RowNumber);
            if (r != null)
            {
                MibelixUmsDetails ud = FindVisualChild<MibelixUmsDetails>(r);
                if (ud != null)
                {
                    ud.Width = DetailsWidth;
                    if (ums.WasExpanded)
                    {
                        ud.KontoColumnVisibility = visKontoColumnVisibility;
                        ud.SetDetails(ums.ShowDetails, ums.ShowDetailsExtended, ums.IsSplit);
                        ud.KontoColumnVisibility = visKontoColumnVisibility;
                    }
                }
            }
        }

        /// <summary>
        /// Copies each grid column's width, display index and, when bRenewColumnVisibility is set,
        /// visibility into Global.UmsGT.Columns. Columns are matched by header text against
        /// GridColumn.Name, and a width of 120.6 is stored as 121 pixels.
        /// </summary>
        private void RenewColumns()
        {
            if (Global.UmsGT == null) return;
            foreach (DataGridColumn c in mGrid.Columns)
            {
                foreach (GridColumn gc in Global.UmsGT.Columns)
                {
                    if (gc.Name == c.Header.ToString())
                    {
                        gc.Width = Math.Round(c.Width.DisplayValue, 0);
                        gc.WidthUnit = DataGridLengthUnitType.Pixel;
                        gc.Index = c.DisplayIndex;

                        if (bRenewColumnVisibility)
                        {
                            if (c.Visibility == Visibility.Visible)
                            {
                                // Bit 1 of Flag holds visibility: it is set when the column is
                                // visible and cleared by XOR only when already set, so other bits
                                // never change; a hidden column turns Flag 5 into 4.
                                if (((gc.Flag & 1) == 1) == false) gc.Flag = (gc.Flag | 1);
                            }
                            else
                            {
                                if ((gc.Flag & 1) == 1) gc.Flag = (gc.Flag ^ 1);
                            }
                        }

                        break;
                    }
                }
            }

        }

        private void Cell_SizedChanged(object sender, SizeChangedEventArgs e)
        {
            // Runs the layout update on a cell resize only when bRenewColumnWidths is on; the null
            // arguments are never read by that handler.
            if (!bRenewColumnWidths) return;

            DataGridCell cell = (DataGridCell)sender;
            aGrid_ColumnDisplayIndexChanged(null, null);
        }

        private void chkSteuer_Click(object sender, RoutedEventArgs e)
        {
            ToggleSteuer();
        }

        /// <summary>
        /// mbLoaded gates aGrid_ColumnDisplayIndexChanged, so column events raised before Loaded
        /// leave the stored layout untouched.
        /// </summary>
        private void MibelixGridBase_Loaded(object sender, RoutedEventArgs e)
        {
            mbLoaded = true;
        }

    }
    
    #region Helper classes

    /// <summary>
    /// Pairs an ID with display text; ToString returns the text, so a combo box shows it without a
    /// template.
    /// </summary>
    public class CBItem
    {
        // Helper Klasse für Mastercolumn ComboBox (Typ)
        public CBItem(Int32 id, string text)
        {
            this.Text = text;
            this.ID = id;
        }

        public Int32 ID { get; set; }
        public string Text { get; set; }
        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>
    /// Holds an item array and an index into it; ToString shows Items[Row].Text, so Row has to stay
    /// within the array.
    /// </summary>
    public class CBColumnItems
    {
        public CBColumnItems(Int32 row, CBItem[] items)
        {
            this.Items = items;
            this.Row = row;
        }
        public Int32 Row { get; set; }
        public CBItem[] Items { get; set; }
        
        public override string ToString()
        {
            return Items[Row].Text;
        }

    }

    /// <summary>
    /// Decodes a column flag word into booleans: 0x01 Visible, 0x02 IsAlwaysVisible, 0x04 Edit,
    /// 0x08 CannotReorder, 0x10 CannotResize, 0x20 CannotResort. For example, 0x05 gives Visible
    /// and Edit. A negative word calls Clear, which resets only Visible and Edit.
    /// </summary>
    public class ColumnFlags
    {
        public ColumnFlags()
        {
            Clear();
        }
        public ColumnFlags(Int32 flag)
        {
            if (flag < 0) Clear();
            else SetFlags(flag);
        }
        public void Clear()
        {
            Visible = false;
            Edit = false;
        }
        public bool Visible;
        public bool IsAlwaysVisible;
        public bool Edit;
        public bool CannotResort;
        public bool CannotReorder;
        public bool CannotResize;

        private int F_VIS = 0x01;
        private int F_IAV = 0x02;
        private int F_EDT = 0x04;
        private int F_CRO = 0x08;
        private int F_CRS = 0x10;
        private int F_CRT = 0x20;

        public void SetFlags(Int32 flag)
        {
            Visible = ((flag & F_VIS) == F_VIS);
            IsAlwaysVisible = ((flag & F_IAV) == F_IAV);
            CannotReorder = ((flag & F_CRO) == F_CRO);
            CannotResize = ((flag & F_CRS) == F_CRS);
            Edit = ((flag & F_EDT) == F_EDT);
            CannotResort = ((flag & F_CRT) == F_CRT);
        }

    }

    /// <summary>
    /// Decodes a column type word in the same way, with one bit per kind from 0x01 Date to 0x400
    /// Markierung. Bits combine, so 0x201 gives Date and ComboBox; a negative word clears all
    /// eleven fields.
    /// </summary>
    public class ColumnTypes
    {
        public ColumnTypes()
        {
            Clear();
        }
        public ColumnTypes(Int32 type)
        {
            if (type < 0) Clear();
            else SetTypes(type);
        }
        public void Clear()
        {
            Date = false;
            Betrag = false;
            Underline = false;
            CHK = false;
            Img = false;
            Kto = false;
            SammelTyp = false;
            Turnus = false;
            Sequenz = false;
            ComboBox = false;
            Markierung = false;
        }
        public bool Date;
        public bool Betrag;
        public bool Underline;
        public bool CHK;
        public bool Img;
        public bool Kto;
        public bool SammelTyp;
        public bool Turnus;
        public bool Sequenz;
        public bool ComboBox;
        public bool Markierung;

        private int T_DAT = 0x01;
        private int T_BET = 0x02;
        private int T_UDL = 0x04;
        private int T_CHK = 0x08;
        private int T_IMG = 0x10;
        private int T_KTO = 0x20;
        private int T_TYP = 0x40;
        private int T_TUR = 0x80;
        private int T_SEQ = 0x100;
        private int T_CBO = 0x200;
        private int T_MRK = 0x400;



        public void SetTypes(Int32 flag)
        {
            Date = ((flag & T_DAT) == T_DAT);
            Betrag = ((flag & T_BET) == T_BET);
            Underline = ((flag & T_UDL) == T_UDL);
            CHK = ((flag & T_CHK) == T_CHK);
            Img = ((flag & T_IMG) == T_IMG);
            Kto = ((flag & T_KTO) == T_KTO);
            SammelTyp = ((flag & T_TYP) == T_TYP);
            Turnus = ((flag & T_TUR) == T_TUR);
            Sequenz = ((flag & T_SEQ) == T_SEQ);
            ComboBox = ((flag & T_CBO) == T_CBO);
            Markierung = ((flag & T_MRK) == T_MRK);
        }
    }

    /// <summary>
    /// Turns a bound "text:number" value into a combo selection. In Konto_Gruppen mode the number
    /// is an ID whose position in Global.CBItems[0].Items is returned, e.g. "x:7" with IDs 3,7,9
    /// gives 1, and an unknown ID is returned as it is. Otherwise the number itself is returned.
    /// Empty text gives null, and a value with no colon gives 0.
    /// </summary>
    public class SelectedItemConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (string.IsNullOrEmpty(value.ToString())) return null;
            else if (Global.gModus == MibelixGridBase.eModus.Konto_Gruppen)
            {
                Int32 foo = 0;
                string[] s = value.ToString().Split(':');
                if (s.Length < 2) return foo;
                Int32.TryParse(s[1], out foo);
                
                Int32 bar = 0;
                foreach(CBItem b in Global.CBItems[0].Items)
                {
                    if (b.ID ==foo)
                    {
                        return bar;
                    }
                    bar++;
                }
                return foo;
            }
            else
            {
                Int32 foo = 0;
                string[] s = value.ToString().Split(':');
                if (s.Length < 2) return foo;
                Int32.TryParse(s[1], out foo);
                return foo;
            }
        }
        /// <summary>
        /// Writing back always yields an empty string, so a change of selection is not converted
        /// back to a value.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "";
        }
    }

    public static class DataGridExtensions
    {
        /// <summary>
        /// Finds the DataGridCell as the parent of the current column's generated content. It
        /// returns null when the current cell is invalid, has no item or no generated content, or
        /// when any step throws.
        /// </summary>
        public static DataGridCell GetCurrentDataGridCell(this DataGrid dataGrid)
        {
            try
            {
                var cellInfo = dataGrid.CurrentCell;
                if (!cellInfo.IsValid)
                {
                    return null;
                }
                if (cellInfo.Item == null) return null;
                var cellContent = cellInfo.Column.GetCellContent(cellInfo.Item);
                if (cellContent == null)
                {
                        return null;
                    }
                return cellContent.Parent as DataGridCell;
            }
            catch
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Shows the first eight characters of a value, converted by ConvHbci2Date, in the current
    /// culture's short date pattern. Shorter values and values that cannot be converted are
    /// returned unchanged, null passes through, and an exception gives null.
    /// </summary>
    public class AuftragDateTimeFormatConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {

                if (value == null) return value;
                string sHBCIDateTime = value.ToString();

                if (sHBCIDateTime.Length == 8)
                {
                    DateTime? d = MibelixProcs.ConvHbci2Date(sHBCIDateTime);
                    if (d != null)
                    {
                        return ((DateTime)d).ToString("d");
                    }
                    else
                    {
                        return value;
                    }
                }
                else if (sHBCIDateTime.Length > 8)
                {
                    sHBCIDateTime = sHBCIDateTime.Substring(0, 8);

                    DateTime? d = MibelixProcs.ConvHbci2Date(sHBCIDateTime);
                    if (d != null)
                    {
                        return ((DateTime)d).ToString("d");
                    }
                    else
                    {
                        return value;
                    }
                }
                else
                {
                    return value;
                }
            }
            catch
            {
                return null;
            }      
            
        }

        /// <summary>
        /// Returns the edited value unchanged, so no date parsing happens on the way back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        #endregion
    }

    
    #endregion
}
