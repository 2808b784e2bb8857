/*
 * Shows a preview of upcoming transactions for the active account in the grid grdUmsVor. The
 * preview period is chosen in cboZeitraum and kept in the setting UmsVorZeitraum. zeigeDaten
 * refills the grid through clsUmsVorschau and updates the income, expense and balance labels, but
 * only after Loaded has set mbLoaded. Each grid row carries a UmsVorData item whose Typ (Bestand,
 * Auftrag, Sent, MT942) decides which table or editor the edit, delete, category, note, next-date
 * and payment actions use. The bottom toolbar and the grid context menu both build their menus
 * with zeigePopup and dispatch the chosen key through PopupClick.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Controls;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Db;
using Mibelix.Banco.Grids;

namespace Mibelix.Banco.Exe.Pages
{
    /// <summary>
    /// Interaktionslogik für pageUmsatzvorschau.xaml
    /// </summary>
    public partial class pageUmsatzvorschau : MibelixPageBase
    {
        /// <summary>
        /// Preview period read from the setting UmsVorZeitraum; on load, a value outside 0 to 24 is
        /// reset to 1.
        /// </summary>
        private int mVorZeitraum;
        /// <summary>
        /// Stays false until Loaded has set the combo box. While it is false, the SelectionChanged
        /// fired by setting SelectedIndex neither saves the setting nor fills the grid, and
        /// zeigeDaten does nothing.
        /// </summary>
        private bool mbLoaded;
        public pageUmsatzvorschau()
        {
            InitializeComponent();
            dock.Init(spDock, spHeader);
            tbUnten.Add("_Ändern", "edit");
            tbUnten.Add("_Löschen", "delete");
            tbUnten.Add("_Kategorien", "kategorie", "kategorien");
            // The popup entry gets a freshly built menu in tbUnten_Popup each time it opens.
            tbUnten.AddPopup("_Mehr ...", "zusatz", "Klicken Sie hier für weitere Funktionen...");
        }

        private void MibelixPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Cleared first so that cboZeitraum_SelectionChanged ignores the index change made
            // below.
            mbLoaded = false;
            mVorZeitraum = MibelixProcs.StringToInt(BralaLia.Setting.UmsVorZeitraum);
            // A stored value below 0 or above 24, e.g. 30, falls back to 1, and the setting is
            // rewritten to match.
            if (mVorZeitraum < 0 | mVorZeitraum > 24)
            {
                mVorZeitraum = 1;
                BralaLia.Setting.UmsVorZeitraum = "1";
            }
            // Maps the period to a combo index: 1 to 6 give indexes 0 to 5, 18 gives 7, 24 gives
            // 8, and any other value, e.g. 12, selects index 6.
            if (mVorZeitraum < 7)
            {
                cboZeitraum.SelectedIndex = mVorZeitraum - 1;
            }
            else if (mVorZeitraum == 18)
            {
                cboZeitraum.SelectedIndex = 7;
            }
            else if (mVorZeitraum == 24)
            {
                cboZeitraum.SelectedIndex = 8;
            }
            else
            {
                cboZeitraum.SelectedIndex = 6;
            }
            // Set before zeigeDaten, which returns at once while this flag is false.
            mbLoaded = true;
            zeigeDaten();
        }

        public override void Aktualisiere()
        {
        }

        public override bool PageClosing()
        {
            return true;
        }

        public override void RefreshLayout()
        {
        }

        #region IPage Members
        public override void Drucken()
        {
            // Tells the print dialog whether it can offer printing only the selected rows.
            bool Sel = grdUmsVor.SelectedRows.Count > 0;
            DruckOptionen kOptionen = clsDruck.WähleDruckBereich(DruckModus.Umsatzuebersicht, Sel, grdUmsVor);
            // Prints only when the dialog is confirmed. The printout gets the title
            // "Umsatzvorschau", the standard header and footer, and no detail lines.
            if (kOptionen.Result)
            {
                string[] arrTitle = { "Umsatzvorschau" };
                string[] arrHeader = clsDruck.GetHeader();
                string[] arrFooter = clsDruck.GetFooter();
                string[] arrDetails = new string[] { };
                grdUmsVor.Druck(kOptionen, arrHeader, arrTitle, arrFooter, arrDetails);
            }
        }

        public override void KontoChanged()
        {
            zeigeDaten();
        }
        #endregion


        private void cboZeitraum_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skipped during Loaded, where the index is set from the stored value instead of from
            // a user choice.
            if (mbLoaded)
            {
                ComboBoxItem Item = cboZeitraum.SelectedItem as ComboBoxItem;
                if (Item != null)
                {
                    // Reads the number from the first two characters of the item text, so a text
                    // starting with "12" gives 12. The value is saved and the grid refilled only
                    // when it lies in 0 to 24.
                    mVorZeitraum = MibelixProcs.StringToInt(Item.Content.ToString().Substring(0, 2));
                    if (mVorZeitraum >= 0 & mVorZeitraum <= 24)
                    {
                        BralaLia.Setting.UmsVorZeitraum = mVorZeitraum.ToString();
                        zeigeDaten();
                    }
                }
            }
        }

        private void zeigeDaten()
        {
            double dEin = 0, dAus = 0, dSaldo = 0;
            string Saldo = "";

            // Does nothing before loading has finished or when there is no active account; the
            // grid and labels keep their previous content.
            if (mbLoaded && User.AktivKonto != null)
            {
                // Without the right to see this account's contents, the grid is not refilled and a
                // message asks the user to pick another account.
                if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.EigeneKontoInhalte, User.AktivKontoId))
                {
                    dSaldo = MibelixProcs.BetragWert(User.AktivKonto.Saldo);
                    // Fills the grid and returns the end balance and the income and expense totals
                    // through the out parameters. User.AlleKonten is passed along to the fill
                    // routine.
                    clsUmsVorschau.GridFillUmsVor(grdUmsVor, out dSaldo, out dEin, out dAus, false, User.AlleKonten);

                    // Totals are shown only when income or expenses are positive. Otherwise both
                    // labels show zero and the balance label is cleared.
                    if (dEin > 0 | dAus > 0)
                    {
                        // The end balance text is filled only with the Grundeinstellungen right;
                        // without it an empty string is shown.
                        if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Grundeinstellungen, User.AktivKontoId))
                        {
                            Saldo = MibelixProcs.FormatBetragOut(dSaldo);
                        }
                        ZeigeEinAusSaldo(dEin, dAus, Saldo);
                    }
                    else
                    {
                        ZeigeEinAusSaldo(0, 0, "");
                    }
                }
                else
                {
                    MessageBox.Show("Sie haben nicht das Recht, für dieses Konto Umsätze zu sehen. Bitte wählen Sie ein anderes Konto.", "Umsätze");
                }
                // Both buttons start disabled after every refill; grdUmsVor_GridClicked enables
                // them again based on the selection.
                tbUnten.Button("delete").IsEnabled = false;
                tbUnten.Button("edit").IsEnabled = false;
            }
        }

        /// <summary>
        /// Static, so it takes the grid and menu as parameters and can serve any grid holding
        /// UmsVorData rows. fromPageUms adds the entry for assigning to a marked transaction. It
        /// always returns true.
        /// </summary>
        public static bool zeigePopup(MibelixDataGrid grd, MibelixContextMenu menu, bool fromPageUms = false)
        {
            int I;
            bool BestandOk, IstListe, OneSel;
            int ID = 0;
            UmsVorData item = null;
            RecordSet rs = null;

            // Selection-dependent entries appear only when the grid has rows and at least one of
            // them is selected. Export and print are added in every case.
            if (grd.Rows != 0 && grd.SelectedRows.Count != 0)
            {
                OneSel = (grd.SelectedRows.Count == 1);
                // BestandOk stays true only while every selected item is a Bestand whose record is
                // either not found or has a Typ from 32 to 41. IstListe becomes true when any such
                // record has Typ 41.
                BestandOk = true;
                IstListe = false;

                for (I = 0; I < grd.SelectedRows.Count; I++)
                {
                    ID = grd.SelectedRows[I];
                    item = grd.GetRowDataAsObject(ID) as UmsVorData;
                    if (item != null)
                    {
                        switch (item.Typ)
                        {
                            case UmsVorData.etyp.Bestand:
                                rs = new RecordSet();
                                if (clsDb.sucheBestand(item.ID, rs))
                                {
                                    int iTyp = rs.GetLong("Typ");
                                    // Example: Typ 35 keeps BestandOk, Typ 41 keeps it and also
                                    // sets IstListe, and Typ 20 clears BestandOk.
                                    if (iTyp < 32 | iTyp > 41)
                                    {
                                        BestandOk = false;
                                    }
                                    else if (iTyp == 41)
                                    {
                                        IstListe = true;
                                    }
                                }
                                break;
                            default:
                                BestandOk = false;
                                break;
                        }

                        // Single-item entries are added inside the loop, but only when exactly one
                        // row is selected, so they appear once.
                        if (OneSel)
                        {
                            // Bestand and Auftrag items can be changed, other types only viewed;
                            // both captions use the key vorDetails.
                            if (item.Typ == UmsVorData.etyp.Bestand | item.Typ == UmsVorData.etyp.Auftrag)
                            {
                                menu.AddMenu("Ändern / Details anzeigen", "vorDetails");
                            }
                            else
                            {
                                menu.AddMenu("Details anzeigen", "vorDetails");
                            }
                            if (fromPageUms)
                            {
                                menu.AddSeparator();
                                menu.AddMenu("Markiertem Umsatz zuordnen", "vorUms", OneSel & grd.SelectedRows.Count == 1);
                            }
                            menu.AddSeparator();
                            // Creating a payment is offered only for a Bestand with a Typ from 32
                            // to 41.
                            if (BestandOk)
                            {
                                menu.AddMenu("Zahlung erstellen", "vorZahlung");
                                menu.AddSeparator();
                            }
                        }
                    }
                }
                // Delete applies to all selected rows, whatever their type.
                menu.AddMenu("Löschen (markierte Einträge)", "vorDel");
                menu.AddSeparator();
                if (BestandOk)
                {
                    // Typ 41 selects the direct-debit wording; both captions use the key vorNext.
                    if (IstListe)
                    {
                        menu.AddMenu("Bekannte Lastschrift auf nächsten Termin setzen", "vorNext");
                    }
                    else
                    {
                        menu.AddMenu("Geplante Zahlung auf nächsten Termin setzen", "vorNext");
                    }
                    menu.AddSeparator();
                }
            }
            menu.AddMenu("Umsatz-Vorschau exportieren", "vorExport", true);
            menu.AddSeparator();
            menu.AddMenu("Umsatz-Vorschau drucken", "vorDruck", true);
            return (true);
        }

        /// <summary>
        /// Dispatches keys from both the toolbar popup and the grid context menu.
        /// </summary>
        public void PopupClick(string Key)
        {
            switch (Key)
            {
                case "Kategorien":
                    clsForms.ShowKatWindow(0, false);
                    break;
                case "vorDel":
                    Loesche();
                    break;
                case "vorDetails":
                    zeigeDetails(grdUmsVor);
                    break;
                case "vorExport":
                    ExportVorschau();
                    break;
                case "vorDruck":
                    Drucken();
                    break;
                case "vorNext":
                    VorNext();
                    break;
                case "vorZahlung":
                    ZahlungAusVorschau();
                    break;
                default:
                    // A key of the form "delListe" followed by an ID, e.g. "delListe57", deletes
                    // Bestand record 57 after confirmation. Everything after the first eight
                    // characters is parsed as the ID.
                    if (Key.StartsWith("delListe")) LoescheListe(MibelixProcs.StringToInt(Key.Substring(8)));
                    break;
            }
        }

        /// <summary>
        /// Opens the editor that matches the item type, and only when exactly one row is selected.
        /// Sent and MT942 items both open the details of the open transaction.
        /// </summary>
        public static void zeigeDetails(MibelixDataGrid grd)
        {
            if (grd.SelectedRows.Count == 1)
            {
                var Row = grd.SelectedRows[0];
                UmsVorData item = grd.GetRowDataAsObject(Row) as UmsVorData;
                if (item != null)
                {
                    switch (item.Typ)
                    {
                        case UmsVorData.etyp.Bestand:
                            EditBestand(item.ID);
                            break;
                        case UmsVorData.etyp.Auftrag:
                            clsGVs.EditAuftrag(item.ID);
                            break;
                        case UmsVorData.etyp.Sent:
                            ZeigeDetailsUmsOffen(item.ID);
                            break;
                        case UmsVorData.etyp.MT942:
                            ZeigeDetailsUmsOffen(item.ID);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Records with Typ 32 or higher open the planning editor, and lower types open the payment
        /// editor; both get the active account's ID.
        /// </summary>
        private static void EditBestand(int ID)
        {
            RecordSet rs = new RecordSet();
            if (clsDb.sucheBestand(ID, rs))
            {
                if (rs.GetLong("Typ") >= 32)
                    clsPages.PlanungEdit(User.AktivKontoId, ID);
                else
                    clsPages.ZahlungEdit(User.AktivKontoId, ID, 0);
                rs.Close();
            }
        }

        private static void ZeigeDetailsUmsOffen(int ID)
        {
            clsForms.ShowUmsOffenDetails(ID);
        }

        /// <summary>
        /// Income and expenses are always formatted as amounts. The balance text is shown as
        /// passed, so an empty string clears it.
        /// </summary>
        private void ZeigeEinAusSaldo(double Ein, double Aus, string Saldo)
        {
            lblEinnahmen.Text = MibelixProcs.FormatBetragOut(Ein);
            lblAusgaben.Text = MibelixProcs.FormatBetragOut(Aus);
            lblEndSaldo.Text = Saldo;
        }

        /// <summary>
        /// Asks once for all selected rows, then deletes each row according to its type and
        /// refreshes the grid. Example: with two rows selected the question reads "Möchten Sie die
        /// 2 markierten Einträge der Umsatz-Vorschau löschen?".
        /// </summary>
        private void Loesche()
        {
            int DelBestand = 0;
            string s;
            RecordSet rs = new RecordSet();
            if (grdUmsVor.SelectedRows.Count > 0)
            {
                s = "Möchten Sie ";
                if (grdUmsVor.SelectedRows.Count == 1)
                    s += "den markierten Eintrag";
                else
                    s += "die " + grdUmsVor.SelectedRows.Count.ToString() + " markierten Einträge";
                s += " der Umsatz-Vorschau löschen?";

                // Adds the warning for a Bestand with Status 8 at most once, because the loop
                // stops at the first such record.
                for (int A = 0; A < grdUmsVor.SelectedRowNumbers.Count; A++)
                {
                    int Row = grdUmsVor.SelectedRowNumbers[A];
                    UmsVorData item = grdUmsVor.GetRowDataAsObject(Row) as UmsVorData;
                    if (item != null)
                    {
                        if (item.Typ == UmsVorData.etyp.Bestand)
                        {
                            if (clsDb.sucheBestand(item.ID, rs))
                            {
                                if (rs.GetLong("Status") == 8)
                                {
                                    s += Environment.NewLine + "Achtung: Manuelle Aufträge werden komplett gelöscht!";
                                    break;
                                }
                                rs.Close();
                            }
                        }
                    }
                }

                // No is the default button, so pressing Enter keeps the entries.
                if (BralaLia.MsgBox(s, "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    for (int A = 0; A < grdUmsVor.SelectedRowNumbers.Count; A++)
                    {
                        int Row = grdUmsVor.SelectedRowNumbers[A];
                        UmsVorData item = grdUmsVor.GetRowDataAsObject(Row) as UmsVorData;
                        switch (item.Typ)
                        {
                            case UmsVorData.etyp.Bestand:
                                // Counts only the Bestand rows for which a delete order was
                                // created; records removed directly are not counted.
                                if (LoescheBestand(item.ID)) DelBestand++;
                                break;
                            case UmsVorData.etyp.Auftrag:
                                LoescheAuftrag(item.ID);
                                break;
                            case UmsVorData.etyp.Sent:
                            case UmsVorData.etyp.MT942:
                                LoescheOffenUms(item.ID);
                                break;
                        }
                    }
                    // The grid is refilled before the summary message, so it already shows the
                    // remaining entries when the message appears.
                    zeigeDaten();
                    if (DelBestand == 1)
                        BralaLia.MsgBox("Es wurde ein Auftrag zum Löschen in der Auftragsliste erzeugt.");
                    else if (DelBestand > 1)
                        BralaLia.MsgBox("Es wurden " + DelBestand.ToString() + " Aufträge zum Löschen in der Auftragsliste erzeugt.");
                }
            }
        }

        /// <summary>
        /// Returns true only when clsGVs.LoescheOnlineBestand reports that a delete order was
        /// created. A direct deletion or a record that is not found returns false.
        /// </summary>
        private bool LoescheBestand(int ID)
        {
            RecordSet rs = new RecordSet();

            if (clsDb.sucheBestand(ID, rs))
            {
                // With Status 8 or Typ 16 and above, the record is removed at once. For example,
                // Typ 20 with Status 2 is deleted directly, while Typ 5 with Status 2 goes through
                // a delete order.
                if (rs.GetLong("Status") == 8 || rs.GetLong("Typ") >= 16)
                {
                    //WENN STATUS = 8 -> Manueller Auftrag, komplett löschen
                    //WENN TYP = Daueruafträge, komplett löschen
                    rs.Delete(true);
                }
                else
                {
                    //SONST Auftrag zum Löschen erstellen
                    return (clsGVs.LoescheOnlineBestand(rs));
                }
            }
            return (false);
        }

        /// <summary>
        /// Removes the Aufträge row with this ID directly, with no order or confirmation of its
        /// own.
        /// </summary>
        private void LoescheAuftrag(int ID)
        {
            User.Db.Execute("DELETE FROM Aufträge WHERE ID = " + ID.ToString());
        }

        /// <summary>
        /// Removes the OffeneUmsätze row directly; Loesche uses this for Sent and MT942 items.
        /// </summary>
        private void LoescheOffenUms(int ID)
        {
            User.Db.Execute("DELETE FROM OffeneUmsätze WHERE ID = " + ID.ToString());
        }

        private void grdUmsVor_GridDblClicked(int Row, int ID)
        {
            zeigeDetails(grdUmsVor);
        }

        /// <summary>
        /// Starts a new payment for the active account from a single selected Bestand record,
        /// prefilled with its recipient account, bank code, name, amount, purpose and category.
        /// Other types and multiple selections do nothing.
        /// </summary>
        private void ZahlungAusVorschau()
        {
            string KtoNr, BLZ, Betrag, VWZ;
            RecordSet rs = new RecordSet();

            if (grdUmsVor.SelectedRows.Count == 1)
            {
                var Row = grdUmsVor.SelectedRows[0];
                UmsVorData item = grdUmsVor.GetRowDataAsObject(Row) as UmsVorData;
                switch (item.Typ)
                {
                    case UmsVorData.etyp.Bestand:
                        if (clsDb.sucheBestand(item.ID, rs))
                        {
                            KtoNr = rs.GetValue("EmpfKonto");
                            BLZ = rs.GetValue("EmpfBLZ");
                            string Name = rs.GetValue("Name");
                            Betrag = rs.GetValue("Betrag");
                            VWZ = rs.GetValue("Vwz");
                            clsPages.ZahlungAusDaten(User.AktivKontoId, KtoNr, BLZ, Name, Betrag, VWZ, rs.GetLong("Kategorie"), false);
                            rs.Close();
                        }
                        break;
                }

            }
        }

        /// <summary>
        /// Moves each selected Bestand with a Typ from 32 to 41 to its next date through
        /// clsUms.PlanNextTermin and skips all other items. The grid is refilled once, after the
        /// loop.
        /// </summary>
        private void VorNext()
        {
            RecordSet rs = new RecordSet();

            if (grdUmsVor.SelectedRows.Count >= 1)
            {
                for (int A = 0; A < grdUmsVor.SelectedRows.Count; A++)
                {
                    int Row = grdUmsVor.SelectedRows[A];
                    UmsVorData item = grdUmsVor.GetRowDataAsObject(Row) as UmsVorData;
                    switch (item.Typ)
                    {
                        case UmsVorData.etyp.Bestand:
                            if (clsDb.sucheBestand(item.ID, rs))
                            {
                                if (rs.GetLong("Typ") >= 32 & rs.GetLong("Typ") <= 41)
                                {
                                    clsUms.PlanNextTermin(rs);
                                }
                                rs.Close();
                            }
                            break;
                    }
                }
                zeigeDaten();
            }
        }


        /// <summary>
        /// Writes the category to the record behind the grid item found for ID. The column is
        /// Kategorie for Bestand and open transactions, but KategorieID for Auftrag.
        /// </summary>
        private void SetKat(int ID, int KatID)
        {
            int Kat;
            RecordSet rs = new RecordSet();
            UmsVorData item = grdUmsVor.GetRowDataAsObject(ID) as UmsVorData;

            switch (item.Typ)
            {
                case UmsVorData.etyp.Bestand:
                    if (clsDb.sucheBestand(item.ID, rs))
                    {
                        Kat = KatID;
                        // Category 0 on a negative amount is stored as -1; on a positive amount it
                        // stays 0.
                        if (Kat == 0)
                        {
                            if (MibelixProcs.BetragWert(rs.GetValue("Betrag")) < 0) Kat = -1;
                        }
                        rs.SetLong("Kategorie", Kat);
                        rs.Update();
                        rs.Close();
                    }
                    break;
                case UmsVorData.etyp.Auftrag:
                    if (clsDb.sucheAuftrag(item.ID, rs))
                    {
                        Kat = KatID;
                        if (Kat == 0)
                        {
                            if (MibelixProcs.BetragWert(rs.GetValue("Betrag")) < 0) Kat = -1;
                        }
                        rs.SetLong("KategorieID", Kat);
                        rs.Update();
                        rs.Close();
                    }
                    break;
                case UmsVorData.etyp.Sent:
                case UmsVorData.etyp.MT942:
                    // Open transactions are read with a direct query on OffeneUmsätze instead of a
                    // lookup helper.
                    rs.Open("SELECT * FROM OffeneUmsätze WHERE ID = " + item.ID.ToString(), User.Db);
                    if (!rs.EOF)
                    {
                        Kat = KatID;
                        if (Kat == 0)
                        {
                            if (MibelixProcs.BetragWert(rs.GetValue("Betrag")) < 0) Kat = -1;
                        }
                        rs.SetLong("Kategorie", Kat);
                        rs.Update();
                        rs.Close();
                    }
                    rs.Close();
                    break;
            }
        }

        /// <summary>
        /// Deletes the Bestand row and refreshes the grid only on a Yes answer; No leaves
        /// everything unchanged.
        /// </summary>
        private void LoescheListe(int ID)
        {
            if (BralaLia.MsgBox("Möchten Sie diesen Eintrag aus der Liste löschen?", "Aus Liste löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                User.Db.Execute("DELETE FROM Bestand WHERE ID = " + ID.ToString());
                zeigeDaten();
            }
        }

        private void ExportVorschau()
        {
            // Same CSV export as the tabexport entry in the dock menu.
            grdUmsVor.ExportCSV(false);
        }

        // Buttons am unteren Rand

        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "edit":
                    zeigeDetails(grdUmsVor);
                    break;
                case "kategorie":
                    clsForms.ShowKatWindow(0, false);
                    break;
                case "delete":
                    Loesche();
                    break;
            }
        }

        /// <summary>
        /// The menu is rebuilt each time it opens, so its entries always match the current
        /// selection.
        /// </summary>
        private void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            var menu = new MibelixContextMenu(clickEvent);
            zeigePopup(grdUmsVor, menu);
            tbUnten.SetContextMenu(menu.GetContextMenu);
        }

        private void tbUnten_PopupClick(string key)
        {
            PopupClick(key);
        }

        private void grdUmsVor_PopupClick(string key)
        {
            PopupClick(key);
        }

        /// <summary>
        /// Uses the same menu builder as the toolbar popup, but attaches the result to the grid.
        /// </summary>
        private void grdUmsVor_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            var menu = new MibelixContextMenu(clickEvent);
            zeigePopup(grdUmsVor, menu);
            grdUmsVor.CtxMenu = menu.GetContextMenu;
        }

        /// <summary>
        /// Edit is enabled only when exactly one row is selected; delete is enabled when one or
        /// more are.
        /// </summary>
        private void grdUmsVor_GridClicked(int Row, int ID)
        {
            if (grdUmsVor.SelectedRows.Count == 1)
            {
                tbUnten.Button("edit").IsEnabled = true;
            }
            else
            {
                tbUnten.Button("edit").IsEnabled = false;
            }

            if (grdUmsVor.SelectedRows.Count == 0)
            {
                tbUnten.Button("delete").IsEnabled = false;
            }
            else
            {
                tbUnten.Button("delete").IsEnabled = true;
            }

        }

        /// <summary>
        /// Only the dock item umsvorschau is handled: tabanpassen opens the grid options, tabsuche
        /// starts a search, and tabexport runs the CSV export.
        /// </summary>
        private void dock_MenuClick(string ItemKey, string MenuKey)
        {
            if (ItemKey == "umsvorschau")
            {
                if (MenuKey == "tabanpassen")
                {
                    grdUmsVor.ZeigeOptions(true);
                }
                else if (MenuKey == "tabsuche")
                {
                    grdUmsVor.Search();
                }
                else if (MenuKey == "tabexport")
                {
                    grdUmsVor.ExportCSV(false);
                }
            }
        }

        private void GrdUmsVor_KategorieChanged(int Row, int KatID)
        {
            // Resolves the row's stored data value and passes that value to SetKat as the lookup
            // key.
            int ID = grdUmsVor.GetRowData(Row);
            SetKat(ID, KatID);
        }

        /// <summary>
        /// The grid is refilled only when the options dialog reports a result; cancelling leaves it
        /// as it is.
        /// </summary>
        private void WeitereOptionen_Click(object sender, RoutedEventArgs e)
        {
            frmUmsVorOptionen frm = new frmUmsVorOptionen();
            frm.ShowDialog();
            if (frm.Result)
            {
                zeigeDaten();
            }

        }

        private void GrdUmsVor_HotKeyDelete()
        {
            Loesche();
        }

        /// <summary>
        /// Saves the edited text as Notiz on the record behind the row, which is looked up by item
        /// type. If the record is not found, the edit is not stored.
        /// </summary>
        private void grdUmsVor_GridAfterEdit(int row, int col, string NewText)
        {
            RecordSet rs = new RecordSet();
            UmsVorData item = grdUmsVor.GetRowDataAsObject(row) as UmsVorData;

            switch (item.Typ)
            {
                case UmsVorData.etyp.Bestand:
                    if (!clsDb.sucheBestand(item.ID, rs))
                    {
                        return;
                    }
                    break;
                case UmsVorData.etyp.Auftrag:
                    if (!clsDb.sucheAuftrag(item.ID, rs))
                    {
                        return;
                    }
                    break;
                case UmsVorData.etyp.Sent:
                case UmsVorData.etyp.MT942:
                    if (!clsDb.SucheOffenenUms(item.ID, rs))
                    {
                        return;
                    }
                    break;
            }

            // Types outside the switch leave rs unopened, and the EOF check then skips the update.
            if (rs != null && rs.EOF == false)
            {
                rs.SetValue("Notiz", NewText);
                rs.Update();
                rs.Close();
            }
        }
    }
}
