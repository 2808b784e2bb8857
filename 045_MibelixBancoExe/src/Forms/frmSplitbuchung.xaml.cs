/*
 * Lets the user split one account booking (rsUms) into several split entries, stored in the
 * UmsZusatz table under Typ Split, KontoID and BuchungsID. On load the form opens the matching
 * split records and fills the grid through Aktualisiere, which also recomputes Gesamt. It then
 * presets the MibelixZahl input control with the amount not yet assigned. New and edited entries
 * go through Neu and Edit into SetRS, which writes the current record, reopens the record set and
 * refreshes the grid. Delete, counter-booking and edit commands first position mrsUmsZusatz on the
 * grid's selected row with FindRSToRow, and closing offers to book any remainder as an extra
 * split.
 */
#pragma warning disable CS1591

using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.WpfControls;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Exe.Forms
{
    public partial class frmSplitbuchung : MibelixFormBase
    {
        /// <summary>
        /// Booking being split; it must be set by the caller before the form loads, because Loaded,
        /// Neu and SetRS read its Name, Kategorie, dates and EditStatus.
        /// </summary>
        public RecordSet rsUms;
        public string BuchungsID;
        public int KontoID;
        /// <summary>
        /// Signed amount of the booking; Gesamt is compared against it to get the remainder.
        /// </summary>
        public double Betrag;
        /// <summary>
        /// Sum of the existing splits, overwritten by every Aktualisiere call with the value
        /// returned from filling the grid.
        /// </summary>
        public double Gesamt;
        /// <summary>
        /// Reset to false on load and set to true after a split is added, changed or deleted, so
        /// the caller can tell whether the splits changed.
        /// </summary>
        public bool Result;

        /// <summary>
        /// Split records of this booking; FindRSToRow leaves its cursor on the selected split, and
        /// SetRS writes to whatever record is current.
        /// </summary>
        private RecordSet mrsUmsZusatz;
        /// <summary>
        /// False while Aktualisiere refills the grid, so grdDaten_GridClicked ignores clicks raised
        /// during the refill.
        /// </summary>
        private bool mbShown;
        /// <summary>
        /// Gates the counter-booking menu entries in zeigePopup; true only when splits exist and a
        /// row is selected, or after a row was clicked.
        /// </summary>
        private bool mbEditRS;
        /// <summary>
        /// Cost centre for the next SetRS call, chosen in lstKosten or loaded from a clicked split,
        /// and reset to 0 by Aktualisiere.
        /// </summary>
        private int mKostenID = 0;

        public frmSplitbuchung()
        {
            InitializeComponent();
            // The keys given here are the ones tbUnten_Click handles; the "zusatz" popup is built
            // by tbUnten_Popup.
            tbUnten.Add("_Löschen", "delete", "delete", "Markierte Empfänger löschen");
            tbUnten.AddPopup("_Mehr ...", "zusatz", "Klicken Sie hier für weitere Funktionen...");
            tbUnten.Add("_Schließen", "cancel");
        }

        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "delete":
                    Delete();
                    break;
                case "cancel":
                    Close();
                    break;
            }
        }

        /// <summary>
        /// Works only if the grid selection maps to a stored split; otherwise nothing is deleted
        /// and Result is left as it was.
        /// </summary>
        private void Delete()
        {
            if (FindRSToRow())
            {
                mrsUmsZusatz.Delete(true);
                Aktualisiere();
                Result = true;
            }
        }

        /// <summary>
        /// Saves the control's values over the selected split and then presets the control with the
        /// amount still unassigned.
        /// </summary>
        private void Edit()
        {
            if (FindRSToRow())
            {
                double alt = MibelixProcs.BetragWert(mrsUmsZusatz.GetValue("Betrag"));
                // The remainder is computed before SetRS, while Gesamt still holds the old total.
                // Example: Betrag 100 and splits 40 and 20 give Gesamt 60; changing the 20 to 30
                // gives sa = 60 + 30 - 20 = 70 and a remainder of 30.
                double bl = RestBetrag(alt);
                SetRS();
                MibelixZahl.Clear(true);
                MibelixZahl.Betrag = MibelixProcs.Betrag2String(Math.Abs(bl));
                // As in Neu, the form shows the absolute value, and a positive remainder
                // selects Einnahme.
                if (bl > 0)
                    optEinnahme.IsChecked = true;
                else
                    optAusgabe.IsChecked = true;
                Result = true;
            }
        }

        /// <summary>
        /// Clears the control and puts back the difference of the absolute amounts, so the sign is
        /// lost and the value is not rounded.
        /// </summary>
        private void Leeren()
        {
            MibelixZahl.Clear(true);
            double rest = Math.Abs(Betrag) - Math.Abs(Gesamt);
            MibelixZahl.Betrag = MibelixProcs.Betrag2String(rest);
        }

        /// <summary>
        /// Appends a split, with its ID taken as the highest stored ID plus one, and fills it from
        /// the control through SetRS.
        /// </summary>
        private void Neu()
        {
            try
            {
                double bl;
                // Neue ID ermitteln
                int ID = clsDb.FindLastID("UmsZusatz") + 1;
                // AddNew must come before SetRS, because SetRS writes to the current record.
                mrsUmsZusatz.AddNew();
                mrsUmsZusatz.SetLong("ID", ID);
                SetRS();
                MibelixZahl.Clear(true);
                // SetRS has already refreshed Gesamt, so this is the amount left after the new
                // split. Example: Betrag -100 and Gesamt -40 give bl = -60, so the control shows
                // 60 with Ausgabe checked.
                bl = Math.Round(Betrag - Gesamt, 2);
                MibelixZahl.Betrag = MibelixProcs.Betrag2String(Math.Abs(bl));
                if (bl > 0)
                    optEinnahme.IsChecked = true;
                else
                    optAusgabe.IsChecked = true;
                // The booking's name and category are offered again for the next split.
                MibelixZahl.EmpfName = clsDb.DbSplitWert(rsUms.GetValue("Name"), 1);
                if (rsUms.GetLong("Kategorie") > 0)
                    MibelixZahl.Kategorie = rsUms.GetLong("Kategorie");
                Result = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Neue Splitbuchung");
            }
        }

        /// <summary>
        /// The control's "send" button creates a split and "save" overwrites the selected one.
        /// </summary>
        private void MibelixZahl_ButtonClick(string Key, int ID, ref bool cancel)
        {
            switch (Key)
            {
                case "send": // Neu
                    Neu();
                    break;
                case "save": // Ändern
                    Edit();
                    break;
            }
        }

        private void MibelixFormBase_Loaded(object sender, RoutedEventArgs e)
        {
            Result = false;
            // BuchungsID goes through SqlZahl, so only a plain integer reaches the SQL text and
            // anything else queries for 0.
            mrsUmsZusatz = new RecordSet("SELECT * FROM UmsZusatz WHERE Typ = " + ((int)MibelixProcs.mibelixUmsTyp.Split).ToString() + " AND KontoID = " + KontoID.ToString() +
                    " AND BuchungsID = " + SqlZahl(BuchungsID), User.Db);
            // Without the Kostenstellen function the cost centre row is collapsed, and SetRS does
            // not write a cost centre either.
            if (!BralaLia.IsAllowed(Option.BralaLia.mibelixFunctions.Kostenstellen))
                rowKosten.Height = new GridLength(0);
            // This must run before the amount is preset below, because it sets Gesamt.
            Aktualisiere();
            MibelixZahl.Init(User.Db, User.Kategorien, User.Konten, Global.Images);
            MibelixZahl.Modus = MibelixZahlform.MibelixZahlModus.Split;
            MibelixZahl.Clear(true);
            MibelixZahl.Background = this.Background;
            MibelixZahl.Betrag = MibelixProcs.Betrag2String(Math.Abs(Betrag) - Math.Abs(Gesamt));
            MibelixZahl.EmpfName = clsDb.DbSplitWert(rsUms.GetValue("Name"), 1);
            if (rsUms.GetLong("Kategorie") > 0)
                MibelixZahl.Kategorie = rsUms.GetLong("Kategorie");
            else
                MibelixZahl.Kategorie = 0;
            tbBuchung.Text = "Gesplittet wird Buchung vom " + MibelixProcs.ConvHbci2DateString(rsUms.GetValue("Buchungsdatum")) + " mit Betrag " + MibelixProcs.FormatBetragOut(Betrag);
            // The initial direction follows the sign of the booking; the control shows only
            // absolute values.
            if (Betrag < 0)
                optAusgabe.IsChecked = true;
            else
                optEinnahme.IsChecked = true;
        }

        /// <summary>
        /// Redraws the grid from rsUms, recomputes Gesamt and the header, and resets the toolbar
        /// and cost centre state.
        /// </summary>
        private void Aktualisiere()
        {
            mbShown = false;
            Gesamt = clsUms.zeigeSplitBuchung(grdDaten, rsUms);
            // Deletion stays off when there are no splits or the grid's current row index is below
            // 1.
            if (Gesamt == 0 | grdDaten.Row < 1)
            {
                tbUnten.Button("delete").IsEnabled = false;
                mbEditRS = false;
            }
            else
            {
                tbUnten.Button("delete").IsEnabled = true;
                mbEditRS = true;
            }

            if (Gesamt == 0)
            {
                header.Title = "Buchung nicht gesplittet";
            }
            else
            {
                // Rounding to cents keeps float residue from showing as a remainder; the header
                // shows only its absolute value.
                double rest = Math.Round(Betrag - Gesamt, 2);
                header.Title = "Gesamtbetrag der Splitbuchungen: " + MibelixProcs.Betrag2String(Gesamt) + "  Restbetrag: " + MibelixProcs.Betrag2String(Math.Abs(rest));
            }

            // The cost centre choice is cleared after each refresh, so it must be picked again for
            // the next split.
            txtKosten.Text = "";
            mKostenID = 0;
            mbShown = true;
        }

        private void MibelixFormBase_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Example: Betrag 100 and Gesamt 70 give rest 30. An unsplit booking (Gesamt 0) closes
            // without asking.
            double rest = Math.Round(Betrag - Gesamt, 2);
            if (rest != 0 & Gesamt != 0)
            {
                MessageBoxResult result = BralaLia.MsgBox("Es gibt noch einen Restbetrag von " + MibelixProcs.FormatBetragOut(rest) + System.Environment.NewLine + "Soll eine Zusätzliche Buchung über diesen Betrag erzeugt werden?",
                                        MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                // Yes books the remainder as a split with an empty name and purpose and closes; No
                // closes without it; Cancel keeps the form open.
                if (result == MessageBoxResult.Yes)
                {
                    int ID = clsDb.FindLastID("UmsZusatz") + 1;
                    mrsUmsZusatz.AddNew();
                    mrsUmsZusatz.SetLong("ID", ID);
                    mrsUmsZusatz.SetValue("BuchungsID", BuchungsID);
                    mrsUmsZusatz.SetLong("KontoID", KontoID);
                    mrsUmsZusatz.SetLong("Typ", (int)MibelixProcs.mibelixUmsTyp.Split);
                    mrsUmsZusatz.SetValue("Name", "");
                    mrsUmsZusatz.SetValue("Vwz", "");
                    mrsUmsZusatz.SetValue("Betrag", MibelixProcs.Betrag2String(rest));
                    mrsUmsZusatz.Update();
                    Result = true;
                }
                else if (result == MessageBoxResult.Cancel)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Looks up the ID stored with the selected grid row and scans mrsUmsZusatz from the first
        /// record; on success the cursor stays on that record for the caller.
        /// </summary>
        private bool FindRSToRow()
        {
            int ID = grdDaten.GetRowData(grdDaten.Row);
            if (ID > 0)
            {
                mrsUmsZusatz.MoveFirst();
                while (!mrsUmsZusatz.EOF)
                {
                    if (mrsUmsZusatz.GetLong("ID") == ID)
                    {
                        return true;
                    }
                    mrsUmsZusatz.MoveNext();
                }
            }

            // Returned when the row carries no ID above 0 or no record matches; after a failed
            // scan the cursor stands at EOF.
            return false;
        }

        /// <summary>
        /// Writes the control's values into the current record, which is either a new record from
        /// AddNew or a split positioned by FindRSToRow.
        /// </summary>
        private void SetRS()
        {
            try
            {
                mrsUmsZusatz.SetValue("BuchungsID", BuchungsID);
                mrsUmsZusatz.SetLong("KontoID", KontoID);
                mrsUmsZusatz.SetLong("Typ", (int)MibelixProcs.mibelixUmsTyp.Split);
                // The control holds an unsigned amount, so Ausgabe is stored by putting a minus
                // sign in front of the text.
                if (optAusgabe.IsChecked.Value)
                    mrsUmsZusatz.SetValue("Betrag", "-" + MibelixZahl.Betrag);
                else
                    mrsUmsZusatz.SetValue("Betrag", MibelixZahl.Betrag);
                mrsUmsZusatz.SetValue("Name", MibelixZahl.EmpfName);
                mrsUmsZusatz.SetValue("Vwz", MibelixZahl.Vwz);
                mrsUmsZusatz.SetValue("Notiz", MibelixZahl.Notiz);
                mrsUmsZusatz.SetLong("Kategorie", MibelixZahl.Kategorie);
                mrsUmsZusatz.SetValue("Buchungsdatum", rsUms.GetValue("Buchungsdatum"));
                mrsUmsZusatz.SetValue("Wertstellungsdatum", rsUms.GetValue("Wertstellungsdatum"));
                // AuswDatum takes the booking date, like Buchungsdatum, and not the value date.
                mrsUmsZusatz.SetValue("AuswDatum", rsUms.GetValue("Buchungsdatum"));
                // The cost centre column is written only when that function is allowed, so an
                // existing value is otherwise left alone.
                if (BralaLia.IsAllowed(Option.BralaLia.mibelixFunctions.Kostenstellen))
                {
                    mrsUmsZusatz.SetLong("Kostenstelle", mKostenID);
                }
                mrsUmsZusatz.Update();

                // einmal neu öffnen, damit AutoID gesetzt ist.
                mrsUmsZusatz.Close();
                mrsUmsZusatz.Open("SELECT * FROM UmsZusatz WHERE Typ = " + ((int)MibelixProcs.mibelixUmsTyp.Split).ToString() + " AND KontoID = " + KontoID.ToString() +
                    " AND BuchungsID = " + SqlZahl(BuchungsID), User.Db);

                // Edit-Status setzen
                if ((rsUms.GetLong("EditStatus") & 2) == 0)
                {
                    // Bit 2 of the booking's EditStatus is set once; other bits are kept by the
                    // OR.
                    rsUms.SetLong("EditStatus", rsUms.GetLong("EditStatus") | 2);
                    rsUms.Update();
                }
                // The refresh after the reopen updates Gesamt, which Neu and Edit use right after
                // this call.
                Aktualisiere();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Set RS");
            }
        }

        /// <summary>
        /// Returns the trimmed text only if it is an optional leading minus followed by digits, and
        /// "0" otherwise. Examples: " 123 " gives "123", "-" gives "0", "12a" gives "0", and null
        /// gives "0".
        /// </summary>
        private static string SqlZahl(string wert)
        {
            if (string.IsNullOrEmpty(wert))
                return "0";
            string s = wert.Trim();
            int start = s.StartsWith("-") ? 1 : 0;
            if (s.Length == start)
                return "0";
            for (int i = start; i < s.Length; i++)
            {
                if (s[i] < '0' || s[i] > '9')
                    return "0";
            }
            return s;
        }

        /// <summary>
        /// Returns Betrag minus the split total that results once the control's amount replaces
        /// Alt; with Alt 0 the control's amount is simply added to Gesamt.
        /// </summary>
        private double RestBetrag(double Alt)
        {
            double sa = Gesamt + MibelixProcs.BetragWert(MibelixZahl.Betrag);
            if (Alt != 0)
                sa = Math.Round(sa - Alt, 3);

            return Math.Round(Betrag - sa, 3);
        }

        /// <summary>
        /// bMehr false builds the grid's context menu, with the basic edit commands first; bMehr
        /// true builds the toolbar's "Mehr" popup with only the remaining entries.
        /// </summary>
        private void zeigePopup(bool bMehr, MibelixContextMenu menu)
        {
            try
            {
                if (bMehr == false)
                {
                    menu.AddMenu("Neu", "Neu");
                    menu.AddSeparator();
                    menu.AddMenu("Ändern", "edit");
                    menu.AddSeparator();
                    menu.AddMenu("Löschen", "delete");
                    menu.AddSeparator();
                }

                // Parent item for counter-bookings; the offline accounts are added below as its
                // children.
                MenuItem mnu = menu.AddMenu("Gegenbuchung auf Offline-Konto", "umbtop", mbEditRS && BralaLia.IsAllowed(Option.BralaLia.mibelixFunctions.UmbuchungAndere, false));
                // "Gegenbuchung löschen" is offered only when the booking already has a
                // counter-booking.
                if (rsUms.GetLong("UmbID") != 0)
                    menu.AddMenu("Gegenbuchung löschen", "delumb", mbEditRS);
                bool konto = false;
                for (int i = 0; i < User.Konten.Count; i++)
                {
                    var row = User.Konten.Items[i];
                    // Every offline account except the active one becomes a child item with the
                    // key "umb:" plus its KontoID, which PopupClick parses.
                    if (row.KontoTyp == mibelixKontoTyp.mibelixKT_Offline & row.KontoID != User.AktivKontoId)
                    {
                        konto = true;
                        menu.AddMenu(mnu, row.KontoName, "umb:" + row.KontoID.ToString());
                    }
                }

                // Without any target account, a disabled hint takes the place of the account list.
                if (konto == false)
                    menu.AddMenu("keine Offline-Konten vorhanden", "umbtop", false);

                menu.AddSeparator();
                menu.AddMenu("Alle Splitbuchungen löschen", "delall");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "zeigePopup");
            }
        }

        /// <summary>
        /// Shared handler for the keys of both popup menus.
        /// </summary>
        public void PopupClick(string Key)
        {
            switch (Key)
            {
                case "Neu":
                    Neu();
                    break;
                case "edit":
                    Edit();
                    break;
                case "delete":
                    Delete();
                    break;
                case "empty":
                    Leeren();
                    break;
                case "delall":
                    DeleteAll();
                    break;
                case "delumb":
                    DelUmbuchung();
                    break;
                default:
                    // Example: the key "umb:7" starts a counter-booking to account 7.
                    if (Key.StartsWith("umb:"))
                        Umbuchung(MibelixProcs.StringToInt(Key.Substring(4)));
                    break;
            }
        }

        /// <summary>
        /// Deletes from the top row until the grid is empty. Each Delete refreshes the grid, so row
        /// 0 always holds the next split.
        /// </summary>
        private void DeleteAll()
        {
            for (; grdDaten.Rows > 0; )
            {
                // A row without an ID cannot be found by FindRSToRow, so the loop stops there
                // instead of repeating.
                if (grdDaten.GetRowData(0) == 0)
                {
                    break;
                }
                grdDaten.Row = 0;
                Delete();
            }
            // Afterwards the control shows the full amount again.
            Leeren();
        }

        /// <summary>
        /// The parameter hides the KontoID field and names the target account; the split passed
        /// along is the one FindRSToRow positioned.
        /// </summary>
        private void Umbuchung(int KontoID)
        {
            if (FindRSToRow())
                clsUms.DoUmbuchung(KontoID, mrsUmsZusatz, true, rsUms);
            else
                BralaLia.MsgBox("Umbuchung: Splitbuchung nicht gefunden");
        }

        /// <summary>
        /// Unlinks and deletes the counter-booking recorded in the booking's UmbID, then
        /// recalculates the balances of that counter-booking's account.
        /// </summary>
        private void DelUmbuchung()
        {
            if (rsUms.GetLong("UmbID") != 0)
            {
                int UmbID = rsUms.GetLong("UmbID");
                // The link is cleared first, even if the counter-booking record is not found
                // below.
                rsUms.SetLong("UmbID", 0);
                rsUms.Update();
                RecordSet rs1 = new RecordSet("SELECT * FROM Umsätze WHERE ID = " + UmbID.ToString(), User.Db);
                if (rs1.State() == (int)ADODB.ObjectStateEnum.adStateOpen)
                {
                    if (!rs1.EOF)
                    {
                        // Date and account are read before the delete, because the balance
                        // recalculation starts from that date for that account.
                        string ab = rs1.GetValue("Buchungsdatum");
                        int ka = rs1.GetLong("KontoID");
                        rs1.Delete(true);
                        MibelixProcs.UmsBerechneSaldoAb(ka, User.Db, ab);
                        User.FillKonten();
                        BralaLia.MsgBox("Die Gegenbuchung wurde gelöscht.");
                    }
                    rs1.Close();
                }
            }
        }

        /// <summary>
        /// Releases the split record set when the form is unloaded and empties the input control.
        /// </summary>
        private void MibelixFormBase_Unloaded(object sender, RoutedEventArgs e)
        {
            if (mrsUmsZusatz != null)
            {
                mrsUmsZusatz.Close();
                mrsUmsZusatz = null;
            }
            MibelixZahl.Clear(true);
        }

        /// <summary>
        /// Loads the clicked split into the control so that Edit or Delete can act on it.
        /// </summary>
        private void grdDaten_GridClicked(int Row, int ID)
        {
            try
            {
                if (mbShown)
                {
                    if (ID > 0)
                    {
                        if (FindRSToRow())
                        {
                            string betrag = mrsUmsZusatz.GetValue("Betrag");
                            // Stored amounts carry their sign, which picks the option below.
                            MibelixZahl.Betrag = betrag;
                            if (MibelixProcs.BetragWert(betrag) < 0)
                                optAusgabe.IsChecked = true;
                            else
                                optEinnahme.IsChecked = true;
                            MibelixZahl.EmpfName = clsDb.DbSplitWert(mrsUmsZusatz.GetValue("Name"), 1);
                            MibelixZahl.Vwz = mrsUmsZusatz.GetValue("Vwz");
                            MibelixZahl.Kategorie = mrsUmsZusatz.GetLong("Kategorie");
                            MibelixZahl.Notiz = mrsUmsZusatz.GetValue("Notiz");
                            mKostenID = mrsUmsZusatz.GetLong("Kostenstelle");
                            txtKosten.Text = User.Kostenstellen.NameById(mKostenID);
                            tbUnten.Button("delete").IsEnabled = true;
                            mbEditRS = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Grid_Clicked");
            }
        }

        /// <summary>
        /// The chosen direction is passed to the control's Typ; SetRS reads the sign from
        /// optAusgabe directly.
        /// </summary>
        private void optEinnahme_Checked(object sender, RoutedEventArgs e)
        {
            MibelixZahl.Typ = MibelixZahlform.MibelixZahlTyp.Last;
        }

        private void optAusgabe_Checked(object sender, RoutedEventArgs e)
        {
            MibelixZahl.Typ = MibelixZahlform.MibelixZahlTyp.Gut;
        }

        /// <summary>
        /// The menu is rebuilt on every open, so enabled states reflect the current mbEditRS and
        /// UmbID.
        /// </summary>
        private void grdDaten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
            zeigePopup(false, menu);
            grdDaten.CtxMenu = menu.GetContextMenu;
        }

        private void grdDaten_PopupClick(string key)
        {
            PopupClick(key);
        }

        /// <summary>
        /// The toolbar popup gets only the extra entries, since delete and close already have their
        /// own buttons.
        /// </summary>
        private void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
            zeigePopup(true, menu);
            tbUnten.SetContextMenu(menu.GetContextMenu);
        }

        private void tbUnten_PopupClick(string key)
        {
            PopupClick(key);
        }

        /// <summary>
        /// Toggles the cost centre popup and refills its list each time it opens.
        /// </summary>
        private void txtKosten_ButtonClick(object sender, EventArgs e)
        {
            if (popKosten.IsOpen)
            {
                popKosten.IsOpen = false;
            }
            else
            {
                User.Kostenstellen.ZeigeListBox(lstKosten, true);
                popKosten.IsOpen = true;
            }
        }

        /// <summary>
        /// The chosen cost centre is only remembered here; it is stored by the next SetRS call.
        /// </summary>
        private void lstKosten_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lstKosten.SelectedItem is KostenDaten row)
            {
                mKostenID = row.ID;
                txtKosten.Text = row.Name;
                popKosten.IsOpen = false;
            }
        }
    }
}
