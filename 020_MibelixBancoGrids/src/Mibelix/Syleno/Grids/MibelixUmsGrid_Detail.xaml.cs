/*
 * Loads and filters account bookings from the Umsätze table for the bookings grid. Fill reads
 * settings, restores the saved column table, and builds the base query with GetRS. It then either
 * runs a full search through GetRSSuche or fills the grid from that query together with the
 * matching UmsZusatz rows. GetRSSuche puts the conditions SQL can express into the query and
 * checks text, amount and positive-category criteria row by row with CheckSearchCriteria,
 * collecting hits in _umsaetze and _umsaetzeKomplett. Fields such as mKontoID, mSuche,
 * mbColSortAsc and visKontoColumnVisibility carry state between calls, so Fill must set the sort
 * direction before GetRS runs. Other helpers load the Kostenstellen combo box once per reload,
 * decide the Konto column's visibility and width share, and move the details panel between
 * corners.
 */
using Mibelix.Banco.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Mibelix.Banco.Grids
{
    /// <summary>
    /// Interaction logic for MibelixUmsGrid_Detail.xaml
    /// </summary>
    public partial class MibelixUmsGrid_Detail
    {
        /// <summary>
        /// Moves the details panel to the diagonally opposite corner on each click: Left/Top goes
        /// to Right/Bottom, Left/Bottom goes to Right/Top, and back. Two clicks return it to where
        /// it started. Each case sets a matching margin and MoveImage value. Any horizontal
        /// alignment other than Left is handled as the right side.
        /// </summary>
        private void OnMoveDetailsClick(object sender, EventArgs e)
        {
            bExop_DetailsMargin = false;
            if (Exop_Ums_Details.HorizontalAlignment == HorizontalAlignment.Left)
            {
                Exop_Ums_Details.HorizontalAlignment = HorizontalAlignment.Right;
                if (Exop_Ums_Details.VerticalAlignment == VerticalAlignment.Top)
                {
                    Exop_Ums_Details.Margin = new Thickness(0, 0, 338, 240);
                    Exop_Ums_Details.VerticalAlignment = VerticalAlignment.Bottom;
                    Exop_Ums_Details.MoveImage = 1;
                }
                else
                {
                    Exop_Ums_Details.Margin = new Thickness(0, 26, 338, 40);
                    Exop_Ums_Details.VerticalAlignment = VerticalAlignment.Top;
                    Exop_Ums_Details.MoveImage = 2;
                }
            }
            else
            {
                Exop_Ums_Details.HorizontalAlignment = HorizontalAlignment.Left;
                if (Exop_Ums_Details.VerticalAlignment == VerticalAlignment.Top)
                {
                    Exop_Ums_Details.Margin = new Thickness(0, 0, 0, 240);
                    Exop_Ums_Details.VerticalAlignment = VerticalAlignment.Bottom;
                    Exop_Ums_Details.MoveImage = 0;
                }
                else
                {
                    Exop_Ums_Details.Margin = new Thickness(0, 26, 338, 40);
                    Exop_Ums_Details.VerticalAlignment = VerticalAlignment.Top;
                    Exop_Ums_Details.MoveImage = 3;
                }
            }
        }

        /// <summary>
        /// Fills cboKostenstelle and Global.gKostenstelle from the Kostenstellen table once, until
        /// mKostenstelleFilled is cleared; btnKostenstelle_Click clears it. Without the permission,
        /// the combo box is collapsed and nothing is loaded, on this call and on later ones.
        /// </summary>
        public void FillKostenstellen()
        {
            if (!Mibelix.Banco.Option.BralaLia.IsAllowed(BralaLia.mibelixFunctions.BanKostenstellen))
            {
                cboKostenstelle.Visibility = Visibility.Collapsed;
                return;
            }

            // Fill calls this on every refill, so this guard means the table is read only after a
            // reset or a failed load.
            if (mKostenstelleFilled)
                return;

            try
            {
                // The global list is replaced before the query runs; if reading fails it stays
                // partly filled.
                Global.gKostenstelle = new List<MibelixKostenstelle>();
                using (RecordSet rs = new RecordSet("Select * from Kostenstellen", mDB))
                {
                    cboKostenstelle.Items.Clear();
                    // The placeholder with ID 0 always sits at index 0. It goes into the combo box
                    // but not into Global.gKostenstelle, so combo index n matches list index n -
                    // 1. Its text depends on whether the table is empty.
                    var ks = new MibelixKostenstelle();
                    ks.ID = 0;
                    if (rs.RecordCount == 0)
                        ks.Name = "(keine Kostenstellen vorhanden)";
                    else
                        ks.Name = "(keine)";
                    cboKostenstelle.Items.Add(ks);

                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        // Set only when at least one row exists; nothing here sets it back to
                        // false.
                        mHasKostenstelle = true;

                        ks = new MibelixKostenstelle();
                        ks.ID = rs.GetLong("ID");
                        ks.Nr = rs.GetLong("Nr");
                        ks.Name = rs.GetValue("Name");
                        ks.Parent = rs.GetLong("Parent");
                        ks.Flag = rs.GetLong("Flags");
                        ks.Einnahmen = rs.GetBool("Einnahmen");
                        cboKostenstelle.Items.Add(ks);
                        Global.gKostenstelle.Add(ks);

                        rs.MoveNext();
                    }

                    // With no rows, only the placeholder remains and the box is disabled.
                    cboKostenstelle.IsEnabled = rs.RecordCount > 0;
                    // mKostenstelle 0 means no selection and is shown as the placeholder.
                    if (mKostenstelle == 0)
                        cboKostenstelle.SelectedIndex = 0;
                    else
                        SelectKostenstelle();

                    // Set only after a complete load; after an exception it stays false and the
                    // next call retries.
                    mKostenstelleFilled = true;
                }
            }
            catch (Exception ex)
            {
                // The error is shown but not rethrown, so callers such as Fill carry on.
                MessageBox.Show(FEHLER + ex.ToString(), "Kostenstelle laden", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Forces the next FillKostenstellen call to reread the table, then raises PopupClicked
        /// with the "kostenstelle" key and an empty list; with no subscriber, nothing else happens.
        /// </summary>
        private void btnKostenstelle_Click(object sender, RoutedEventArgs e)
        {
            mKostenstelleFilled = false;
            PopupClicked?.Invoke("kostenstelle", new List<int>());
        }

        /// <summary>
        /// Decides and applies the visibility of grid column index 2, which this code treats as the
        /// Konto column. It starts from the Visible flag stored for "Konto" in Global.UmsGT, or
        /// Visible if there is no such column, then overrides it by view.
        /// </summary>
        private Visibility CheckKontoColumnVisibility(bool bSuche = false)
        {
            // Without a loaded column table, nothing is applied to the grid and
            // visKontoColumnVisibility keeps its old value.
            if (Global.UmsGT == null)
            {
                return Visibility.Collapsed;
            }

            int colid = 2;
            Visibility visCol = Visibility.Visible;
            var flags = new ColumnFlags();
            foreach (GridColumn gc in Global.UmsGT.Columns)
            {
                if (gc.Name == "Konto")
                {
                    flags = new ColumnFlags(gc.Flag);

                    visCol = flags.Visible ? Visibility.Visible : Visibility.Collapsed;
                    break;
                }
            }

            // In search view, the column is shown when all accounts or an account group is
            // searched, since rows may come from several accounts. It is hidden when the searched
            // account equals the displayed one. A different single account keeps the stored
            // setting.
            if (bSuche)
            {
                if (mSuche.Konto == 0 || (mSuche.Gruppe && mSuche.KontoGruppe > 0))
                {
                    visCol = Visibility.Visible;
                }
                else if (mSuche.Gruppe) 
                {
                    visCol = Visibility.Visible;
                }
                else
                {
                    if (mSuche.Konto == mKontoID)
                    {
                        visCol = Visibility.Collapsed;
                    }
                }
            }
            else
            {
                // In normal view, a single account (mKontoID > 0) hides the column, and the
                // all-accounts view (0) keeps the stored setting.
                if (mKontoID > 0)
                    visCol = Visibility.Collapsed;
            }

            mGrid.Columns[colid].Visibility = visCol;
            // A change of visibility clears mAdjustColumnWidths, which Fill checks before calling
            // CheckUmsAutoResize and then sets back to true.
            if (visKontoColumnVisibility != visCol)
            {
                mAdjustColumnWidths = false;
            }
            // Stored for AdjustColumnWidths, which uses it to decide whether the other columns
            // give up width or take it.
            visKontoColumnVisibility = visCol;

            return visCol;
        }

        /// <summary>
        /// Spreads the Konto column's current width (aGrid column 2) evenly over the visible,
        /// resizable columns whose names are not in the fixed list of amount, date, Konto and
        /// unnamed columns. Example: a Konto width of 120 and three such columns gives each a
        /// change of 40, added when Konto is visible and subtracted when it is not. With bKonto
        /// false the change is 0, and each counted column just gets its stored width reapplied.
        /// </summary>
        private void AdjustColumnWidths(bool bKonto = true)
        {
            ColumnFlags flags = new ColumnFlags();
            int iColCount = 0;
            
            double dChange = 0;
            double dKontoColWidth = aGrid.Columns[2].ActualWidth;

            // This first pass only counts the columns that will take a share; names are trimmed
            // here.
            foreach (GridColumn gc in lColumns)
            {
                flags = new ColumnFlags(gc.Flag);
                if (flags.Visible && !flags.CannotResize)
                {
                    switch (gc.Name.Trim())
                    {
                        case "Betrag":
                        case "Saldo":
                        case "SaldoNach":
                        case "SaldoVor":
                        case "Gebühr":
                        case "Währung":
                        case "Haben":
                        case "Soll":
                        case "Buchung":
                        case "Wert":
                        case "Konto":
                        case "Steuer":
                        case "":
                            break;
                        default:
                            iColCount++;
                            break;
                    }
                }
            }

            // The sign follows visKontoColumnVisibility as last stored by
            // CheckKontoColumnVisibility.
            if (bKonto)
            {
                if (visKontoColumnVisibility != Visibility.Visible)
                    dChange = -dKontoColWidth / iColCount;
                else
                    dChange = dKontoColWidth / iColCount;
            }

            // This second pass applies the share. gc.Width is changed in place in lColumns, so
            // each call builds on the result of the previous one. gc.Index must match the column's
            // position in aGrid.
            foreach (GridColumn gc in lColumns)
            {
                flags = new ColumnFlags(gc.Flag);
                if (flags.Visible && !flags.CannotResize)
                {
                    switch (gc.Name)
                    {
                        case "Betrag":
                        case "Saldo":
                        case "SaldoNach":
                        case "SaldoVor":
                        case "Gebühr":
                        case "Währung":
                        case "Haben":
                        case "Soll":
                        case "Buchung":
                        case "Wert":
                        case "Konto":
                        case "Steuer":
                        case "":
                            break;
                        default:
                            gc.Width += dChange;
                            aGrid.Columns[gc.Index].Width = new DataGridLength(gc.Width);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the column by its header text rather than by index, and returns false when no
        /// column has the header "Konto".
        /// </summary>
        private bool IsKontoSpalteVisible()
        {
            foreach (DataGridColumn dgc in aGrid.Columns)
            {
                if (dgc.Header.ToString() == "Konto")
                {
                    return dgc.Visibility == Visibility.Visible;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the bookings query for one account, or for every account the user may view when
        /// KontoID is 0. Dates are compared as HBCI-formatted strings, so that format must sort the
        /// same way as the dates. A range of alle adds no date condition.
        /// </summary>
        private string GetRS(int KontoID, MibelixBereich bereich, bool UmsAbsteigend = false, bool bDruck = false)
        {
            string sVon = MibelixProcs.ConvDate2Hbci(bereich.DatumVonAsDate),
                   sBis = MibelixProcs.ConvDate2Hbci(bereich.DatumBisAsDate);
            StringBuilder sb = new StringBuilder("Select  * from Umsätze ");
            try
            {
                // For all accounts, the restriction comes from GetKontoIDs, which already starts
                // with " where", so the date condition is joined with " and".
                if (KontoID == 0)
                {
                    sb.Append(GetKontoIDs());
                    if (bereich.BereichAsEnum != MibelixBereich.eBereich.alle)
                    {
                        sb.Append(" and [Buchungsdatum] >= '" + sVon + "' AND [Buchungsdatum] <= '" + sBis + "'");
                    }
                }
                else
                {
                    // Example: KontoID 5 with a dated range gives "... where KontoID = 5 AND
                    // [Buchungsdatum] >= '<von>' AND [Buchungsdatum] <= '<bis>'".
                    sb.Append(" where KontoID = " + KontoID.ToString());
                    if (bereich.BereichAsEnum != MibelixBereich.eBereich.alle)
                    {
                        sb.Append(" AND [Buchungsdatum] >= '" + sVon + "' AND [Buchungsdatum] <= '" + sBis + "'");
                    }
                }

                // The direction appended next binds only to buchungsid, so rows stay grouped by
                // ascending KontoID and only the order within each account changes.
                sb.Append(" order by Kontoid, buchungsid");
    
                // Printing follows the UmsDruckChronologisch option; the grid follows the current
                // column sort in mbColSortAsc, which Fill sets before calling this.
                if (bDruck)
                {
                    if (Mibelix.Banco.Option.BralaLia.Serializer.CurUser.Option.Flag.UmsDruckChronologisch)
                        sb.Append(" ASC");
                    else
                        sb.Append(" DESC");
                }
                else
                {
                    sb.Append(mbColSortAsc ? " ASC" : " DESC");
                }
            }
            catch
            {
            }

            // Any exception is swallowed, so the text built up to that point is returned.
            return sb.ToString();
        }

        /// <summary>
        /// Puts the conditions SQL can express into one query, then checks each returned row in
        /// memory with CheckSearchCriteria for text, amount and positive category. Hits are
        /// collected in _umsaetze and _umsaetzeKomplett, which hold the same objects. Returns the
        /// recordset it opened, left at its end after the loop, without disposing it.
        /// </summary>
        private RecordSet GetRSSuche(bool bProgress = true)
        {
            RecordSet rs = new RecordSet();
            string sVon = MibelixProcs.ConvDate2Hbci(mSuche.Von),
                   sBis = MibelixProcs.ConvDate2Hbci(mSuche.Bis);
            string sKontoIDs = "";
            // Both result lists are emptied first, so an early return or a failure leaves no
            // earlier hits.
            _umsaetze.Clear();
            _umsaetzeKomplett = new List<MibelixUmsatz>();
            MibelixProgress pDlg = null;
            try
            {
                List<string> l = new List<string>();
                List<int> l2 = new List<int>();
                // A group search restricts to accounts with Nr > 0: in one group when KontoGruppe
                // > 0, in any group otherwise. If no account qualifies, no account condition is
                // added.
                if (mSuche.Gruppe)
                {
                    if (mSuche.KontoGruppe > 0)
                    {
                        using (RecordSet rs2 = new RecordSet("Select ID from Konten where Nr > 0 and Gruppe = " + mSuche.KontoGruppe.ToString(), mDB))
                        {
                            rs2.MoveFirst();
                            if (!rs2.EOF)
                            {
                                string s = "KontoID in (";
                                while (!rs2.EOF)
                                {
                                    s += rs2.GetLong("ID").ToString() + ",";
                                    rs2.MoveNext();
                                }
                                // Removes the trailing comma: IDs 4 and 9 give "KontoID in (4,9)".
                                s = s.Substring(0, s.Length - 1);
                                s += ")";
                                l.Add(s);
                            }
                        }
                    }
                    else
                    {
                        using (RecordSet rs2 = new RecordSet("Select ID from Konten where Nr > 0", mDB))
                        {
                            rs2.MoveFirst();
                            if (!rs2.EOF)
                            {
                                string s = "KontoID in (";
                                while (!rs2.EOF)
                                {
                                    s += rs2.GetLong("ID").ToString() + ",";
                                    rs2.MoveNext();
                                }
                                s = s.Substring(0, s.Length - 1);
                                s += ")";
                                l.Add(s);
                            }
                        }
                    }
                }
                else
                {
                    // A single-account search uses that ID. Without one, non-admins are limited to
                    // the accounts from GetKontoIDs, with its "where" removed so it can join the
                    // list, and admins get no account condition.
                    if (mSuche.Konto > 0)
                        l.Add("KontoID = " + mSuche.Konto.ToString());
                    else if (!Mibelix.Banco.Option.BralaLia.Rechte.IsAdmin)
                    {
                        sKontoIDs = GetKontoIDs().Replace("where", "");
                        l.Add(sKontoIDs);
                    }
                }

                // The date condition is left out only when optBereich is 0 and the range is
                // "alle"; in every other case the Von/Bis dates from mSuche are used.
                if (mSuche.optBereich == 0 && mSuche.Bereich == "alle")
                {
                    // Zeitraum Alle
                }
                else
                    l.Add("[Buchungsdatum] >= '" + sVon + "' AND [Buchungsdatum] <= '" + sBis + "' ");

                // A Flag above 0 matches that exact Flags value, a negative Flag matches Flags =
                // 0, and 0 adds no condition.
                if (mSuche.Flag > 0)
                    l.Add("Flags = " + mSuche.Flag.ToString());
                else if (mSuche.Flag < 0)
                    l.Add("Flags = 0");

                // Steuer 1 and 2 select zero and nonzero Steuer values; any other value adds
                // nothing.
                switch (mSuche.Steuer)
                {
                    case 1:
                        l.Add("Steuer = 0 ");
                        break;
                    case 2:
                        l.Add("Steuer <> 0 ");
                        break;
                }

                // Category 0 also matches -1, and -2 is matched exactly here; positive categories,
                // with optional subcategories, are checked per row in CheckSearchCriteria.
                if (mSuche.Kategorie == 0)
                    l.Add("(Kategorie = -1 or Kategorie = 0)  ");
                else if (mSuche.Kategorie == -2)
                    l.Add("(Kategorie = -2)  ");

                if (mSuche.NurUngelesen)
                    l.Add("(LeseStatus = 1 OR LeseStatus = 2)");

                if (mSuche.NurDatei)
                    l.Add("Datei <> ''");

                if (mSuche.NurNotAuswertung)
                {
                    l.Add("AuswDatum = ''");
                }

                // Each condition is followed by " AND ", and cutting 4 characters drops the last
                // "AND " and leaves a space. Example: "KontoID = 5" and "Flags = 0" give "Select
                // * from Umsätze where KontoID = 5 AND Flags = 0 ". With no conditions, the where
                // is dropped entirely.
                string sSQL = "Select  * from Umsätze where ";
                foreach (string s in l)
                {
                    sSQL += s + " AND ";
                }

                if (l.Count == 0)
                    sSQL = "Select  * from Umsätze ";
                else
                    sSQL = sSQL.Substring(0, sSQL.Length - 4);
                sSQL += " order by KontoID, buchungsid";
                rs = new RecordSet(sSQL, mDB);

                int iStep = 1, iCount = 0, iRecord;

                bool hasRight = true;

                rs.MoveFirst();
                // With NurZeitraum only the query is needed; the recordset is returned at its
                // first row and the lists stay empty.
                if (mSuche.NurZeitraum)
                    return rs;

                // Progress is shown only above 100 rows, updated every 10 rows up to 1000 rows and
                // every 100 rows beyond that.
                if (bProgress)
                {
                    if (rs.RecordCount > 100)
                    {
                        if (rs.RecordCount > 1000)
                            iStep = 100;
                        else if (rs.RecordCount > 100)
                            iStep = 10;

                        pDlg = new MibelixProgress();
                        pDlg.Show("Suche", "Suche von " + rs.RecordCount.ToString() + " Umsätzen", false);
                    }
                }

                iRecord = rs.RecordCount;

                // The global totals are reset only when the query returned rows; an empty result
                // leaves the earlier values.
                if (!rs.EOF)
                {
                    Global.gAusgaben = 0;
                    Global.gEinnahmen = 0;
                    Global.gEndSaldo = 0;
                }

                hasRight = true;
                UmsCount = 0;

                // The umlaut forms of both search texts are computed once here rather than for
                // every row.
                TextUmlaute = GetUmlaute(mSuche.Text);
                Text2Umlaute = GetUmlaute(mSuche.Text2);

                while (!rs.EOF)
                {
                    iCount++;

                    // The view right is looked up for each row's own account and passed to
                    // GetFilterUms with the row.
                    hasRight = Mibelix.Banco.Option.BralaLia.Rechte.HasRight(BralaLia.mibelixRights.UmsichttAnzeigen, rs.GetLong("KontoID"));
                    // A row that fails but has bit 2 set in EditStatus is searched again through
                    // its UmsZusatz entries of Typ 1 for the same BuchungsID and account. Each
                    // matching entry is added on its own and carries the parent row's ID and
                    // Flags.
                    if (!CheckSearchCriteria(rs))
                    {
                        //6.4.23 Zusatz in Suche:
                        if ((rs.GetLong("EditStatus") & 2) == 2)
                        {
                            // Single quotes in BuchungsID are doubled for the SQL literal, and a
                            // null value becomes an empty string.
                            using (RecordSet rsUms = new RecordSet("SELECT * FROM UmsZusatz WHERE BuchungsID = '" + (rs.GetValue("BuchungsID") ?? "").Replace("'", "''") + "' AND Typ = 1 AND KontoID = " + rs.GetLong("KontoID").ToString(), mDB))
                            {
                                rsUms.MoveFirst();
                                while (!rsUms.EOF)
                                {
                                    if (CheckSearchCriteria(rsUms, true))
                                    {
                                        _umsaetze.Add(GetFilterUms(rsUms, hasRight, true, true, rs.GetLong("ID"), rs.GetLong("Flags")));
                                        _umsaetzeKomplett.Add(_umsaetze[_umsaetze.Count - 1]);
                                    }
                                    rsUms.MoveNext();
                                }
                            }
                        }
                    }
                    else
                    {
                        // A row that matches directly is added as a main booking, so parent ID and
                        // Flags are passed as 0.
                        _umsaetze.Add(GetFilterUms(rs, hasRight, true, false, 0, 0));
                        _umsaetzeKomplett.Add(_umsaetze[_umsaetze.Count - 1]);
                    }

                    if (pDlg != null)
                    {
                        if (iCount % iStep == 0)
                        {
                            pDlg.Show("Suche", "Suche in " + iCount.ToString() + " von " + iRecord.ToString() + " Umsätzen", false);
                            // pDlg exists only when RecordCount was above 100, so iRecord is not 0
                            // here. Example: with 2500 rows and a step of 100, row 1200 shows
                            // 1200*100/2500 = 48.
                            pDlg.Progress = (iCount * 100 / iRecord);
                        }
                    }
                    rs.MoveNext();
                }

                if (pDlg != null)
                {
                    pDlg.Progress = 100;
                    pDlg.Close();
                }
            }
            catch (Exception ex)
            {
                // On failure the dialog is closed, the error is shown, and the recordset is
                // returned as it stands; the lists keep the hits found so far.
                if (pDlg != null)
                    pDlg.Close();
                MessageBox.Show(FEHLER + ex.ToString(), "Suche", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            return rs;
        }

        /// <summary>
        /// Builds " where KontoID in (...)" from the accounts in mKontoliste whose HasRightUms is
        /// set. The leading space lets it be appended to a query directly. Example: accounts 3 and
        /// 7 with the right give " where KontoID in (3,7)".
        /// </summary>
        private string GetKontoIDs()
        {
            string s = " where KontoID in (";
            foreach (KontoDaten kd in mKontoliste)
            {
                if (kd.HasRightUms)
                {
                    s += kd.KontoID.ToString() + ",";
                }
            }

            // Drops the comma after the last ID.
            s = s.Substring(0, s.Length - 1);
            s += ")";

            return s;
        }

        /// <summary>
        /// Checks the in-memory criteria for one row: text (Text, Text2 and optText), amount class
        /// and positive category. iCount counts the active criteria, and with none the row matches.
        /// Each later criterion runs only while the earlier result holds, and its own result then
        /// replaces bReturn.
        /// </summary>
        private bool CheckSearchCriteria(RecordSet rs, bool bZus = false)
        {
            bool bReturn = false;
            int iCount = 0;
            // mbUmlaute is set to true again before each HasText call.
            mbUmlaute = true;

            if (!string.IsNullOrEmpty(mSuche.Text))
            {
                iCount++;
                // HasText always returns true, so this never ends the check; bReturn tells whether
                // Text matched and is combined with Text2 below.
                if (!HasText(rs, mSuche.Text, true, ref bReturn))
                    return false;
                // Text2 is combined by optText: 0 needs both texts, 1 accepts a match on either,
                // and 2 rejects rows that also contain Text2.
                if (!string.IsNullOrEmpty(mSuche.Text2))
                {
                    mbUmlaute = true;
                    bool b2 = false;
                    switch (mSuche.optText)
                    {
                        case 0: // UND
                            if (bReturn)
                            {
                                HasText(rs, mSuche.Text2, false, ref b2);
                                bReturn = b2;
                            }
                            break;
                        // With ODER, a row that did not match Text still matches if Text2
                        // matches.
                        case 1: // ODER
                            if (!bReturn)
                            {
                                HasText(rs, mSuche.Text2, false, ref b2);
                                bReturn = b2;
                            }

                            break;
                        case 2: // AND NOT
                            if (bReturn)
                            {
                                HasText(rs, mSuche.Text2, false, ref b2);
                                if (b2)
                                    bReturn = false;
                            }
                            break;
                        // Case 3 acts only when the first text did not match.
                        case 3: // NUR ENTWEDER ODER
                            if (!bReturn)
                            {
                                HasText(rs, mSuche.Text2, false, ref b2);
                                bReturn = b2;
                            }
                            break;
                    }
                }
            }
            else if (!string.IsNullOrEmpty(mSuche.Text2))
            {
                // With only Text2 set, bReturn starts as true: options 0 and 3 accept every row
                // for text, 1 keeps rows containing Text2, and 2 drops them.
                iCount++;
                bReturn = true;
                bool b2 = false;

                switch (mSuche.optText)
                {
                    case 0: // UND
                        break;
                    case 1: // ODER
                        if (bReturn)
                        {
                            HasText(rs, mSuche.Text2, false, ref b2);
                            bReturn = b2;
                        }

                        break;
                    case 2: // AND NOT
                        if (bReturn)
                        {
                            HasText(rs, mSuche.Text2, false, ref b2);
                            if (b2)
                                bReturn = false;
                        }
                        break;
                    case 3: // NUR ENTWEDER ODER
                        if (!bReturn)
                        {
                            HasText(rs, mSuche.Text2, false, ref b2);
                            bReturn = b2;
                        }
                        break;
                }
            }

            if (mSuche.Betrag != 0)
            {
                // A failed text criterion ends the check here; otherwise the amount result
                // replaces the text result. Example: a text match on a booking of -12.50 with
                // Betrag 2 returns false.
                if (iCount == 1 && !bReturn)
                    return false;
                iCount++;
                double umsB = MibelixProcs.BetragWert(rs.GetValue("Betrag"));

                // Case 3 includes both bounds, and cases 4 and 5 are strict; values outside 1 to 5
                // leave bReturn unchanged.
                switch (mSuche.Betrag)
                {
                    case 1:   // Nur Ausgaben
                        bReturn = (umsB < 0);      // insgesammt kleiner als
                        break;
                    case 2:   // Nur Einnahmen
                        bReturn = (umsB >= 0);      // größer gleich
                        break;
                    case 3:   // nur Umsätze im Betrag
                        bReturn = (umsB >= mSuche.Betrag1 && umsB <= mSuche.Betrag2);
                        break;
                    case 4:   // Nur Umsätze größer als
                        bReturn = (umsB > mSuche.Betrag1);
                        break;
                    case 5:   // Nur Umsätze kleiner als
                        bReturn = (umsB < mSuche.Betrag2);
                        break;
                }
            }

            // The category is compared only when there is no earlier criterion or the earlier ones
            // matched; otherwise bReturn stays false. With UnterKats, a category found in
            // lUnterKats also matches.
            if (mSuche.Kategorie > 0)
            {
                if ((iCount == 0 || iCount > 0 && bReturn))
                {
                    bReturn = (rs.GetLong("Kategorie") == mSuche.Kategorie);
                    if (!bReturn && mSuche.UnterKats)
                    {
                        bReturn = (lUnterKats.IndexOf(rs.GetLong("Kategorie")) > -1);
                    }
                }
                iCount++;
            }

            return iCount == 0 ? true : bReturn;
        }

        /// <summary>
        /// Looks up the account in mKontoliste. On a hit it first loads Global.BPD for the
        /// account's BLZ_Bank and HBCIVersion from the GlobalBPDPath setting, then returns true for
        /// the atFinTS and atFidaV3 types. An ID not in the list returns false without loading
        /// anything.
        /// </summary>
        private bool IsOfflineKonto(int KontoID)
        {
            foreach (KontoDaten kd in mKontoliste)
            {
                if (kd.KontoID == KontoID)
                {
                    string sPath = BralaLia.GetSetting(BralaLia.mibelixSettings.GlobalBPDPath);
                    Global.BPD.Load(kd.BLZ_Bank, kd.HBCIVersion, sPath, true, false);

                    return kd.KontoTyp == mibelixKontoTyp.atFinTS || kd.KontoTyp == mibelixKontoTyp.atFidaV3;
                }
            }

            return false;
        }

        /// <summary>
        /// Refreshes mPayPalShort from the UmsPayPalShowAll option on every call, whether or not
        /// the account is found, and returns true only for an atPayPal account.
        /// </summary>
        private bool IsPayPalKonto(int KontoID)
        {
            mPayPalShort = !Serialiser.CurUser.Option.Flag.UmsPayPalShowAll;

            foreach (KontoDaten kd in mKontoliste)
            {
                if (kd.KontoID == KontoID)
                {
                    return kd.KontoTyp == mibelixKontoTyp.atPayPal;
                }
            }

            return false;
        }

        /// <summary>
        /// Shows the bookings of one account (KontoID &gt; 0) or of all permitted accounts (0) for
        /// a range. The sort direction is restored before GetRS builds mSQLUms, and the
        /// account-type flags are set before SetGridLookAndFeel. With bDoFilter the rows come from
        /// GetRSSuche; otherwise the grid is filled from mSQLUms together with mRSZusatz.
        /// </summary>
        public void Fill(int KontoID, MibelixBereich Bereich, Connection db, bool basis, MibelixKategorien Kategorien)
        {
            mbUmsReadManual = Serialiser.CurUser.Option.Flag.UmsReadManual;

            Debug.Print("Fill Ums");

            mDB = db;
            bDoResize = false;

            // Switching between the all-accounts view and a single account always resizes; staying
            // in the same kind of view resizes only when there is no horizontal scrollbar. The
            // unfiltered path later replaces this value with CheckGesWidthVisibleColumns.
            if ((mKontoID == 0 && KontoID != 0) || (mKontoID != 0 && KontoID == 0))
                bDoResize = true;
            else
            {    // gleich und größer
                if (!bUmsHScrollbar)
                    bDoResize = true;
            }

            // UmsRootPath comes from the first Daten row with this Typ; with no row it keeps its
            // previous value. The recordset is disposed in finally even if reading fails.
            RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = 10", mDB);

            try
            {
                rs.MoveFirst();
                if (!rs.EOF)
                    UmsRootPath = rs.GetValue("Daten");
            }
            finally
            {
                if (rs != null)
                    rs.Dispose();
            }

            // mSuche.Konto follows the account only when it changes, so a search account chosen
            // while the same account stays shown survives a refill.
            if (mKontoID != KontoID)
            {
                mSuche.Konto = KontoID;
            }

            mKontoID = KontoID;
            mBereich = Bereich;
            Global.gKat = Kategorien;
            mSuche.Bereich = mBereich.Bereich;
            mSuche.BereichNummer = mBereich.BereichNumber;
            mSuche.NurZeitraum = false;
            // Reads the table only on the first call or after a reset.
            FillKostenstellen();

            aGrid.DataContext = SetColors();

            // LoadColumns reads under the key "Umsätze2", so mKey is switched for the call and
            // then restored. The saved sort direction is taken only on the first fill, when mKey
            // was still empty; later fills keep the current sort.
            var oldKey = mKey;
            mKey = "Umsätze2";
            GridTable gt = LoadColumns();
            if (string.IsNullOrEmpty(oldKey))
                mbColSortAsc = gt.SortDirection == MibelixGridBase.SORT_ASC;
            mKey = oldKey;

            // mbColSortAsc must already be set here, since GetRS appends its ASC or DESC from it.
            mSQLUms = GetRS(KontoID, Bereich);
            mbOfflineKonto = IsOfflineKonto(KontoID);
            mbPayPalKonto = IsPayPalKonto(KontoID);
            SetGridLookAndFeel();

            spKat.Visibility = Visibility.Hidden;

            //Kontextmenü für Print ausstellen
            MibelixDataGridBase adg = aGrid;
            adg.ContextMenu = null;

            //Suche ausführen
            if (bDoFilter)
            {
                // The search uses the range's dates; GetRSSuche still leaves them out when the
                // range is "alle" and optBereich is 0.
                mSuche.Von = mBereich.DatumVonAsDate;
                mSuche.Bis = mBereich.DatumBisAsDate;

                Mouse.OverrideCursor = Cursors.Wait;
                RecordSet rsum = GetRSSuche();

                if (_umsaetze.Count == 0)
                {
                    // The wait cursor is reset before the message box so it is not shown during
                    // the dialog.
                    Mouse.OverrideCursor = null;
                    MessageBox.Show("Die Suche ergab kein Ergebnis.", "Fill", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }

                Mouse.OverrideCursor = null;
                // Selects the last hit when sorting ascending and the first hit when descending,
                // marks it in both the grid and the item, and records its index in mRow.
                if (_umsaetze.Count > 0)
                {
                    if (mbColSortAsc)
                    {
                        aGrid.SelectedItem = _umsaetze[_umsaetze.Count - 1];
                        aGrid.SelectedIndex = _umsaetze.Count - 1;
                        _umsaetze[_umsaetze.Count - 1].IsSelected = true;
                        mRow = _umsaetze.Count - 1;
                    }
                    else
                    {
                        aGrid.SelectedItem = _umsaetze[0];
                        aGrid.SelectedIndex = 0;
                        _umsaetze[0].IsSelected = true;
                        mRow = 0;
                    }
                }
            }
            else
            {
                // On the unfiltered path, mSQLUms is run, and the UmsZusatz rows for the same
                // accounts and range are opened into mRSZusatz for the fill.
                using (RecordSet rsm = new RecordSet(mSQLUms, mDB))
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    mbBasis = basis;
                    string sKontoIDs = KontoID.ToString();

                    //Umsatzzusätze
                    string sSQLZusatz = "select * from UmsZusatz where KontoID = " + sKontoIDs;
                    // For all accounts, GetKontoIDs supplies the " where KontoID in (...)" clause,
                    // so the date condition below can be joined with AND in both forms.
                    if (KontoID == 0)
                    {
                        sKontoIDs = GetKontoIDs();
                        sSQLZusatz = "select * from UmsZusatz" + sKontoIDs;
                    }

                    if (Bereich.BereichAsEnum != MibelixBereich.eBereich.alle)
                    {
                        string sVon = MibelixProcs.ConvDate2Hbci(Bereich.DatumVonAsDate),
                               sBis = MibelixProcs.ConvDate2Hbci(Bereich.DatumBisAsDate);
                        sSQLZusatz += " AND [Buchungsdatum] >= '" + sVon + "' AND [Buchungsdatum] <= '" + sBis + "'";
                    }
                    sSQLZusatz += " order by ID";

                    // The previous add-on recordset is closed before it is replaced.
                    if (mRSZusatz != null)
                        mRSZusatz.Close();
                    mRSZusatz = new RecordSet(sSQLZusatz, mDB);

                    aGrid.ItemContainerGenerator.StatusChanged += ItemContainerChange;

                    // mbBasis chooses between FillBasisUms and the Fill overload that takes the
                    // key and the recordset; both read rsm.
                    if (mbBasis)
                        FillBasisUms("Umsätze2", rsm);
                    else
                        Fill("Umsätze2", rsm);

                    Global.dUmsGridWidth = aGrid.ActualWidth;

                    Global.mbPayPalKonto = mbPayPalKonto;
                    Global.mbPayPalShort = mPayPalShort;

                    //11.01.25 Notausstieg aus infinite  scrollbars
                    aGrid.Focus();

                    //Suche ausführen
                    if (bDoFilter && !string.IsNullOrEmpty(mSuche.Text))
                        FilterUms();

                    Mouse.OverrideCursor = null;

                    // For range number 99, the range text is rebuilt from the stored HBCI dates:
                    // an empty end date gives "<von> - Heute", otherwise "<von> - <bis>". sDateVon
                    // holds the converted end date.
                    if (mBereich.BereichNumber == 99)
                    {
                        string sDateVon = MibelixProcs.ConvHbci2DateString(mBereich.UmsDatumBis);
                        if (string.IsNullOrEmpty(sDateVon))
                            mBereich.BereichNoEvents = MibelixProcs.ConvHbci2DateString(mBereich.UmsDatumVon) + " - Heute";
                        else
                            mBereich.BereichNoEvents = MibelixProcs.ConvHbci2DateString(mBereich.UmsDatumVon) + " - " + MibelixProcs.ConvHbci2DateString(mBereich.UmsDatumBis);
                    }

                    SetKontoColumnVisibility();

                    // The width check replaces the bDoResize value worked out above. Auto-resize
                    // runs only if that check and mAdjustColumnWidths both allow it, and the flag
                    // is then set back to true for the next fill.
                    bDoResize = CheckGesWidthVisibleColumns();
                    if (bDoResize && mAdjustColumnWidths)
                    {
                        CheckUmsAutoResize();
                    }
                    mAdjustColumnWidths = true;
                }
            }
        }
    }
}
