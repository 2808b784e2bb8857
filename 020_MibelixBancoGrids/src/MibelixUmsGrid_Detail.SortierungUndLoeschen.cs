/*
 * Sorts the selected transactions for printing and export, opens a transaction's attached file,
 * finds a column header control in the grid's visual tree, and runs several database edits on the
 * selected rows. The edits can unlink or delete a counter-booking, remove split bookings, or mark
 * an account's transactions as read. Each database edit goes through mDB first and then updates
 * the bound MibelixUmsatz objects, so the grid shows the new state without a reload. The
 * SelectedRows getter works with the iExport counter: it returns IDs either in print-sort order
 * via GetSortedUms or in plain selection order.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Print;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;



namespace Mibelix.Banco.Grids
{
    public partial class MibelixUmsGrid_Detail : MibelixGridBase
    {
        /// <summary>
        /// baut die Liste mit den markierten Elementen entsprechend der Druckeinstellungen auf
        /// </summary>
        private List<MibelixUmsatz> GetSortedUms(bool bMarkierung = false)
        {
            // Copies the current selection into a new list, so the sorts below never reorder the
            // grid itself; with nothing selected the result is an empty list.
            List<MibelixUmsatz> lst = new List<MibelixUmsatz>();
            foreach (MibelixUmsatz si in mGrid.SelectedItems)
                lst.Add(si);

            // Every branch below calls OrderBy again on the whole list. Because OrderBy is a
            // stable sort, this account order survives only among items that tie on the later key
            // and on BuchungsID.
            if (BralaLia.Flag.UmsSortKonto)
                lst = lst.OrderBy(si => si.KontoID).ToList();

            // Fall 1: Chronologisch sortiert, außer bei Markierung
            if (BralaLia.Flag.UmsDruckChronologisch && !bMarkierung)
            {
                // When bMarkierung is true this branch is skipped even if chronological printing
                // is set, so the sort always falls through to the column-header order.
                lst = lst.OrderBy(si => si.BuchungsID).ToList();
            }
            // Fall 2: Nach Spaltenkopf sortiert
            else if (mbColSortAsc)
            {
                // The header text, not the bound property, picks the sort key. A header whose text
                // matches no case lands in the default booking-ID order.
                switch (mCol.Header.ToString())    // aufsteigend sortiert
                {
                    case "Buchung":
                        lst = lst.OrderBy(si => si.BuchungsID).ToList();
                        break;
                    case "Wert":
                        // Entries with the same value date are ordered by BuchungsID. Every case
                        // below except "Buchung" and the default uses the same tie-breaker.
                        lst = lst.OrderBy(si => si.Wertstellungsdatum).ThenBy(si => si.BuchungsID).ToList();
                        break;
                    case "Kategorie":
                        lst = lst.OrderBy(si => si.KatName).ThenBy(si => si.BuchungsID).ToList();
                        break;
                    case "Name":
                        lst = lst.OrderBy(si => si.Name).ThenBy(si => si.BuchungsID).ToList();
                        break;
                    case "Verwendungszweck":
                        lst = lst.OrderBy(si => si.Verwendungszweck).ThenBy(si => si.BuchungsID).ToList();
                        break;
                    case "Notiz":
                        lst = lst.OrderBy(si => si.Notiz).ThenBy(si => si.BuchungsID).ToList();
                        break;
                    case "Betrag":
                        lst = lst.OrderBy(si => si.Betrag).ThenBy(si => si.BuchungsID).ToList();
                        break;
                    // "Soll" and "Haben" sort by the same Betrag key as "Betrag", so all three
                    // headers give the same order.
                    case "Soll":
                        lst = lst.OrderBy(si => si.Betrag).ThenBy(si => si.BuchungsID).ToList();
                        break;
                    case "Haben":
                        lst = lst.OrderBy(si => si.Betrag).ThenBy(si => si.BuchungsID).ToList();
                        break;
                    case "Gebühr":
                        lst = lst.OrderBy(si => si.Gebuehr).ThenBy(si => si.BuchungsID).ToList();
                        break;
                    case "Saldo":
                        lst = lst.OrderBy(si => si.Saldo).ThenBy(si => si.BuchungsID).ToList();
                        break;
                    case "Buchungstext":
                        lst = lst.OrderBy(si => si.Buchungstext).ThenBy(si => si.BuchungsID).ToList();
                        break;
                    case "IBAN":
                        lst = lst.OrderBy(si => si.Kontonummer).ThenBy(si => si.BuchungsID).ToList();
                        break;
                    case "BIC":
                        lst = lst.OrderBy(si => si.BLZ_Konto).ThenBy(si => si.BuchungsID).ToList();
                        break;
                    case "Primanota":
                        lst = lst.OrderBy(si => si.Primanota).ThenBy(si => si.BuchungsID).ToList();
                        break;
                    case "EndToEndID":
                        lst = lst.OrderBy(si => si.EndToEndID).ThenBy(si => si.BuchungsID).ToList();
                        break;
                    case "Kostenstelle":
                        lst = lst.OrderBy(si => si.Kostenstelle).ThenBy(si => si.BuchungsID).ToList();
                        break;
                    case "Steuer":
                        lst = lst.OrderBy(si => si.Steuer).ThenBy(si => si.BuchungsID).ToList();
                        break;
                    // Unknown or new headers fall back to plain booking order.
                    default:
                        lst = lst.OrderBy(si => si.BuchungsID).ToList();
                        break;
                }
            }
            else // fallend sortiert
            {
                // Mirrors the ascending switch case for case, and the tie-breaks are descending
                // too. Reversing a column therefore also reverses the order among equal keys. A
                // header added to only one of the two switches sorts by BuchungsID in the other
                // direction.
                switch (mCol.Header.ToString())
                {
                    case "Buchung":
                        lst = lst.OrderByDescending(si => si.BuchungsID).ToList();
                        break;
                    case "Wert":
                        lst = lst.OrderByDescending(si => si.Wertstellungsdatum).ThenByDescending(si => si.BuchungsID).ToList();
                        break;
                    case "Kategorie":
                        lst = lst.OrderByDescending(si => si.KatName).ThenByDescending(si => si.BuchungsID).ToList();
                        break;
                    case "Name":
                        lst = lst.OrderByDescending(si => si.Name).ThenByDescending(si => si.BuchungsID).ToList();
                        break;
                    case "Verwendungszweck":
                        lst = lst.OrderByDescending(si => si.Verwendungszweck).ThenByDescending(si => si.BuchungsID).ToList();
                        break;
                    case "Notiz":
                        lst = lst.OrderByDescending(si => si.Notiz).ThenByDescending(si => si.BuchungsID).ToList();
                        break;
                    case "Betrag":
                        lst = lst.OrderByDescending(si => si.Betrag).ThenByDescending(si => si.BuchungsID).ToList();
                        break;
                    case "Soll":
                        lst = lst.OrderByDescending(si => si.Betrag).ThenByDescending(si => si.BuchungsID).ToList();
                        break;
                    case "Haben":
                        lst = lst.OrderByDescending(si => si.Betrag).ThenByDescending(si => si.BuchungsID).ToList();
                        break;
                    case "Gebühr":
                        lst = lst.OrderByDescending(si => si.Gebuehr).ThenByDescending(si => si.BuchungsID).ToList();
                        break;
                    case "Saldo":
                        lst = lst.OrderByDescending(si => si.Saldo).ThenByDescending(si => si.BuchungsID).ToList();
                        break;
                    case "Buchungstext":
                        lst = lst.OrderByDescending(si => si.Buchungstext).ThenByDescending(si => si.BuchungsID).ToList();
                        break;
                    case "IBAN":
                        lst = lst.OrderByDescending(si => si.Kontonummer).ThenByDescending(si => si.BuchungsID).ToList();
                        break;
                    case "BIC":
                        lst = lst.OrderByDescending(si => si.BLZ_Konto).ThenByDescending(si => si.BuchungsID).ToList();
                        break;
                    case "Primanota":
                        lst = lst.OrderByDescending(si => si.Primanota).ThenByDescending(si => si.BuchungsID).ToList();
                        break;
                    case "EndToEndID":
                        lst = lst.OrderByDescending(si => si.EndToEndID).ThenByDescending(si => si.BuchungsID).ToList();
                        break;
                    case "Kostenstelle":
                        lst = lst.OrderByDescending(si => si.Kostenstelle).ThenByDescending(si => si.BuchungsID).ToList();
                        break;
                    case "Steuer":
                        lst = lst.OrderByDescending(si => si.Steuer).ThenByDescending(si => si.BuchungsID).ToList();
                        break;
                    default:
                        lst = lst.OrderByDescending(si => si.BuchungsID).ToList();
                        break;
                }
            }
            // Ende Else fallend

            return lst;
        }
        private void ShowFile()
        {
            try
            {
                // With no selection there is nothing to open.
                if (aGrid.SelectedItems.Count < 1)
                    return;


                MibelixUmsatz aUms = aGrid.SelectedItem as MibelixUmsatz;
                // A transaction without an attached file name is silently ignored.
                if (string.IsNullOrEmpty(aUms.Datei))
                    return;

                // Datei is resolved against UmsRootPath, so a stored relative name points below
                // that root.
                string FilePath = BralaLia.GetFullPath(UmsRootPath, aUms.Datei);

                // The full path is handed to Process.Start. Any exception, such as one for a
                // missing file, is shown by the catch below instead of leaving the grid.
                System.Diagnostics.Process.Start(FilePath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Fehler beim Öfnen der Datei");
            }
        }
        private DataGridColumnHeader GetColumnHeaderFromColumn(DependencyObject parent, object header)
        {
            // Depth-first search under parent for the first DataGridColumnHeader whose Content
            // equals header. The children of a matching header type are never searched, and null
            // is returned when nothing matches.
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child != null)
                {
                    if (child is DataGridColumnHeader)
                    {
                        DataGridColumnHeader header2 = child as DataGridColumnHeader;
                        // Uses Equals on the given header object, so a string header matches by
                        // its text, and header itself must not be null.
                        if (header.Equals(header2.Content))
                        {
                            return header2;
                        }
                    }
                    else
                    {
                        // Non-header children are searched recursively, and the first hit anywhere
                        // in the subtree ends the whole search.
                        DataGridColumnHeader childInChildHeader = GetColumnHeaderFromColumn(child, header);
                        if (childInChildHeader != null)
                        {
                            return childInChildHeader;
                        }
                    }
                }
            }

            return null;
        }
        private void DelUmbuchung()
        {
            try
            {
                int iKontoID = 0;
                MibelixUmsatz aUms = (MibelixUmsatz)aGrid.SelectedItem;
                // Continues only when SucheUmsatz returns true for this transaction's ID.
                if (SucheUmsatz(aUms.ID) == true)
                {
                    // A non-zero UmbID is the ID of the linked counter-booking row; zero means
                    // there is nothing to delete.
                    if (aUms.UmbID != 0)
                    {
                        if (MessageBox.Show("Möchten Sie die zugehörige Gegenbuchung löschen ? ", "Gegenbuchung löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            // The partner ID is saved before UmbID is zeroed on the next line,
                            // because later queries need it.
                            int iTmp = aUms.UmbID;

                            aUms.UmbID = 0;
                            // The link is cleared on both rows before the online-account check
                            // below runs.
                            mDB.Execute("Update Umsätze set UmbID = 0 where ID = " + aUms.ID.ToString());

                            // Clears the partner row's link back to this transaction.
                            using (RecordSet rs = new RecordSet("Select * from Umsätze where ID = " + iTmp.ToString(), mDB))
                            {
                                rs.SetLong("UmbID", 0);
                                rs.Update();
                            }


                            // Reopens the partner row to read its KontoID, which is needed for the
                            // account-type check and the later recalculation.
                            using (RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE ID = " + iTmp.ToString(), mDB))
                            {
                                rs.MoveFirst();
                                if (!rs.EOF)
                                {
                                    iKontoID = rs.GetLong("KontoID");
                                    using (RecordSet rsk = new RecordSet("Select * from Konten where ID = " + iKontoID.ToString(), mDB))
                                    {
                                        rsk.MoveFirst();
                                        if (!rsk.EOF)
                                        {
                                            int iTyp = rsk.GetLong("KontoTyp");
                                            // Only bit 0 of KontoTyp is tested. For example,
                                            // KontoTyp 3 gives 3 & 1 = 1 and triggers the extra
                                            // question, while 2 gives 0 and skips it.
                                            if ((iTyp & 1) == 1)
                                            {
                                                // No is the default button. Answering No returns
                                                // here: both links stay cleared, the partner row is
                                                // kept, and neither the event nor the success
                                                // message is raised.
                                                if (MessageBox.Show("Achtung: Die Gegenbuchung ist auf einem Online-Konto. Möchten Sie wirklich die Buchung auf dem Online-Konto löschen?"
                                                    , "Gegenbuchung löschen", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No) == MessageBoxResult.No)
                                                    return;
                                            }
                                        }
                                    }
                                    // Deletes the partner row before the recalculation call, so
                                    // that call runs on the account without it.
                                    rs.Delete(true);
                                    // The recalculation uses the partner's KontoID, not the
                                    // account of the selected row.
                                    MibelixProcs.UmsBerechneSaldoAb(iKontoID, mDB, "");
                                }

                            }

                            // Listeners get the action key "delumb" and the current selection IDs,
                            // if anyone is subscribed.
                            PopupClicked?.Invoke("delumb", GetSelectedIDs());

                            MessageBox.Show("Die Gegenbuchung wurde gelöscht.", "Gegenbuchung löschen", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The whole exception text, including the stack trace, is appended to the FEHLER
                // prefix.
                MessageBox.Show(FEHLER + ex.ToString(), "Gegenbuchung löschen", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Removes only the link between a transaction and its counter-booking. Both rows stay in
        /// the database, and there is no confirmation question.
        /// </summary>
        private void DelUmbuchungId()
        {
            try
            {
                MibelixUmsatz aUms = (MibelixUmsatz)aGrid.SelectedItem;
                if (SucheUmsatz(aUms.ID) == true)
                {
                    if (aUms.UmbID != 0)
                    {
                        mDB.Execute("Update Umsätze set UmbID = 0 where ID = " + aUms.ID.ToString());

                        using (RecordSet rs = new RecordSet("Select * from Umsätze where ID = " + aUms.UmbID.ToString(), mDB))
                        {
                            rs.SetLong("UmbID", 0);
                            rs.Update();
                        }
                        aUms.UmbID = 0;

                        MessageBox.Show("Die Verknüpfung wurde gelöscht", "Verknüpfung löschen", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(FEHLER + ex.ToString(), "Verknüpfung zu Gegenbuchung löschen", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void DeleteSplitbuchungen()
        {
            string strSQL = "";
            // An empty selection ends the method before any question is shown.
            if (aGrid.SelectedItems.Count == 0)
                return;

            // Only the wording of the question depends on whether one row or several rows are
            // selected.
            if (aGrid.SelectedItems.Count == 1)
                strSQL = "Möchten Sie alle Splittbuchungen den markierten Umsatz löschen?";
            else
                strSQL = "Möchten Sie alle Splittbuchungen die markierte Umsätze löschen?";

            if (MessageBox.Show(strSQL, "Splittbuchungen löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) return;

            foreach (MibelixUmsatz aUms in aGrid.SelectedItems)
            {
                // Selected rows that are not split are left untouched.
                if (aUms.IsSplit == true)
                {
                    // Split rows in UmsZusatz are matched by KontoID and BuchungsID. Single quotes
                    // in BuchungsID are doubled so they stay literal inside the SQL string, and a
                    // null BuchungsID is matched as an empty string.
                    strSQL = "Delete from UmsZusatz where KontoID = "
                        + aUms.KontoID.ToString() + " and BuchungsID = '"
                        + (aUms.BuchungsID ?? "").Replace("'", "''") + "' AND Typ = "
                        + (long)MibelixEStatic.UmsZusatzTyp.Split;
                    mDB.Execute(strSQL);


                    // Clears only the Split bit and keeps every other EditStatus flag. For
                    // example, with a Split bit of 4 an EditStatus of 5 becomes 1.
                    int iTmp = aUms.EditStatus & ~(int)MibelixEStatic.UmsEditStatus.Split;
                    strSQL = "Update Umsätze set editstatus =" + iTmp.ToString() + " where ID = " + aUms.ID.ToString();
                    mDB.Execute(strSQL);
                    // auch die Data nachziehen
                    aUms.EditStatus = iTmp;
                    aUms.SplitBuchungen = new List<MibelixSplitBuchung>();
                    aUms.IsSplit = false;
                    aUms.VisIsSplit = Visibility.Collapsed;

                    // Names are rebuilt from the transaction's own Kategorie, so the row shows its
                    // main category again instead of split details.
                    aUms.KatName = Global.gKat.NameByID(aUms.Kategorie);
                    aUms.KatFullName = Global.gKat.FullName(aUms.Kategorie);

                    aUms.ShowDetails = true;
                    aUms.VisShowDetails = Visibility.Visible;

                    // The display flags are reset so the row is shown as a normal, non-empty
                    // transaction with details visible.
                    aUms.IsNotEmpty = true;


                }

            }
            return;
        }
        private void UmsReadKonto()
        {
            string KontoName = "";


            // Takes the name of the entry matching mKontoID and falls back to the account number
            // when the name is empty. If no entry matches, the question shows an empty name; if
            // several match, the last one wins.
            foreach (KontoDaten k in mKontoliste)
            {
                if (k.KontoID == mKontoID)
                {
                    if (string.IsNullOrEmpty(k.KontoName))
                        KontoName = k.KontoNummer;
                    else
                        KontoName = k.KontoName;
                }
            }

            if (MessageBox.Show("Möchten Sie alle Umsätze des Kontos " + KontoName + " als gelesen markieren?", "", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                int iIsRead = 0;
                // Erst in Datenbank aktualisieren
                mDB.BeginTrans();

                // Only rows whose LeseStatus is the unread or the new value are selected and
                // reset.
                RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE KontoId = " + mKontoID.ToString()
                        + " AND(LeseStatus = " + ((long)MibelixEStatic.LeseStatus.unlesen).ToString()
                        + " OR LeseStatus = " + (long)MibelixEStatic.LeseStatus.neu + ")", mDB);
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    // Zero is the read state written to LeseStatus.
                    rs.SetLong("LeseStatus", 0);
                    rs.MoveNext();

                }
                // Update is called once after the loop has set every row.
                rs.Update();
                rs.Close();
                mDB.CommitTrans();

                // Every item in the grid with IsRead above zero is set to iIsRead, which is 0,
                // without checking its KontoID.
                foreach (MibelixUmsatz sur in aGrid.Items)
                {
                    if (sur.IsRead > 0)
                    {
                        sur.IsRead = iIsRead;

                    }
                }

                // Subscribers are told to recount unread entries once both the database and the
                // items have changed.
                RefreshUnread?.Invoke();

            }
        }
        public override List<int> SelectedRows
        {

            // The result depends on iExport. For example, with iExport at 2, the first read lowers
            // it to 1 and returns the plain selection, and the second read returns the sorted
            // order and resets it to 0.
            get
            {
                List<int> lstRows = new List<int>();
                if (iExport == 1)
                {
                    // Passes false, so the chronological print setting applies exactly as in
                    // printing.
                    List<MibelixUmsatz> ums = GetSortedUms(false);

                    foreach (MibelixUmsatz aums in ums)
                        lstRows.Add(aums.ID);
                    // Reset after one use, so the next read returns the plain selection again.
                    iExport = 0;
                }
                else
                {
                    // 1 trägt der Drucker und 1 mache ich...
                    if (iExport > 1)
                        iExport--;

                    foreach (MibelixUmsatz sur in mGrid.SelectedItems)
                    {
                        // Rows marked IsZusatz report the UmsID of their parent transaction. In
                        // the sorted branch above, every row reports its own ID.
                        if (sur.IsZusatz == true)
                            lstRows.Add(sur.UmsID);
                        else
                            lstRows.Add(sur.ID);
                    }
                }
                return lstRows;
            }

        }
    }


}
