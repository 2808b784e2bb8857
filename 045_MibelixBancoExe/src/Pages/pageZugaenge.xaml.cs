/*
 * Shows the user's online banking accesses from the BankDaten table in a two-level grid. Each
 * access row is followed by its accounts from Konten, and a details grid shows the selected
 * access. zeigeDaten rebuilds the grid from scratch. AddBank and AddKonto each append one row and
 * store a GridDaten object under that row's data value: the positive bank ID for access rows and
 * the negated account ID for account rows. Clicks, the toolbar, the context menus and the dock
 * menu resolve the selected row back to that object and act on its BankID, usually through
 * clsHbciAdmin, clsEbics, clsHbSubs or the account management, and then reload through zeigeDaten.
 * The context menu depends on the access's security mode, its sync flag and its medium, which are
 * copied onto each access and account row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Mibelix.Banco.Controls;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Send;
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe.Tabs;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Hbci.Chip;

namespace Mibelix.Banco.Exe.Pages {
    /// <summary>
    /// Interaction logic for pageZugaengeMedien.xaml
    /// </summary>
    public partial class pageZugaenge : MibelixPageBase {
        /// <summary>
        /// Column indexes of grdDaten. Access rows fill medium, bank and BLZ. Account rows fill
        /// name, account number and type. The name column also carries the sync hint of an access
        /// and the placeholder text.
        /// </summary>
        private const int COL_B_MED = 0;
        private const int COL_B_BNK = 1;
        private const int COL_B_BLZ = 2;
        private const int COL_B_NAM = 3;
        private const int COL_B_KTO = 4;
        private const int COL_B_ART = 5;

        /// <summary>
        /// True after the last reload found at least one access. It enables or disables the edit,
        /// delete and "zusatz" toolbar buttons.
        /// </summary>
        private bool mbDaten = false;

        public pageZugaenge() {
            InitializeComponent();

            // The dock is initialised before the toolbar. Its menu clicks arrive in Dock_MenuClick
            // under the item key "zugaenge".
            dock.Init(spDock);

            tbUnten.Add("_Neu", "neu", "neu_auftrag");
            tbUnten.Add("_Ändern", "edit");
            tbUnten.Add("_Löschen", "delete");
            // The popup button's key "zusatz" is the one zeigeDaten enables with mbDaten. Its menu
            // is built in tbUnten_Popup instead of going through tbUnten_Click.
            tbUnten.AddPopup("_Mehr ...", "zusatz");
        }

        private void MibelixPage_Loaded(object sender, RoutedEventArgs e) {
            zeigeDaten();
        }

        #region Overrides

        /// <summary>
        /// Printing, account changes and layout refresh have no effect on this page.
        /// </summary>
        public override void Drucken() {

        }
        public override void KontoChanged() {

        }
        public override void RefreshLayout() {

        }
        /// <summary>
        /// Always returning true lets the page close without any check.
        /// </summary>
        public override bool PageClosing() {
            return true;
        }

        /// <summary>
        /// Füllt die Seite mit den Daten
        /// </summary>
        public override void Aktualisiere() {
            zeigeDaten();
        }

        #endregion
        private void tbUnten_Click(string key) {
            // Only the plain buttons arrive here. Any other key is ignored, including the "zusatz"
            // popup button.
            switch(key) {
                case "neu":
                    Neu();
                    break;
                case "delete":
                    LoescheBank();
                    break;
                case "edit":
                    Edit();
                    break;
            }
        }




        private void zeigeDaten() {
            try {
                // The grid is re-initialised and emptied on every call, so each reload rebuilds
                // all rows from the database.
                grdDaten.Init(MibelixGridBase.eModus.debitCredit);

                // The row index is captured before Clear so the selection can be put back
                // afterwards.
                int iAlteRow = grdDaten.Row;
                grdDaten.Clear();
                grdDaten.Rows = 0;

                RecordSet rs = new RecordSet("SELECT * FROM BankDaten", User.Db);
                // With no accesses the grid stays empty and mbDaten turns the action buttons off.
                if(rs.EOF) {
                    mbDaten = false;
                    grdDaten.SetItemSource(false);
                } else {
                    mbDaten = true;

                    // Row is the next free row index. AddBank and AddKonto take it by ref and
                    // advance it by one per appended row.
                    int Row = 0;
                    while(!rs.EOF) {
                        AddBank(rs, ref Row);

                        //Konten dazu zeigen
                        int iKontoCount = 0;
                        // The accounts of each access are read right after its row is added, so
                        // they appear directly beneath it as outline level 1.
                        RecordSet rsKonten = new RecordSet("SELECT * FROM Konten WHERE BankID = " + rs.GetLong("ID").ToString(), User.Db);
                        if(!rsKonten.EOF) {
                            while(!rsKonten.EOF) {
                                AddKonto(rsKonten, ref Row);

                                iKontoCount += 1;
                                rsKonten.MoveNext();
                            }
                        }
                        rsKonten.Close();
                        // An access with no accounts gets a placeholder child row. It has no row
                        // data and no object, so it cannot shadow an account row, whose object is
                        // keyed by the negative account ID.
                        if(iKontoCount == 0) {
                            // The placeholder text goes into column 3, the same column as
                            // COL_B_NAM.
                            grdDaten.Rows = Row + 1;
                            grdDaten.SetText(Row, 3, "keine Konten vorhanden oder aktuell aktiv zugeordnet");
                            grdDaten.SetOutlineLevel(Row, 1);
                            Row += 1;
                        }
                        rs.MoveNext();
                    }

                    grdDaten.SetItemSource(false);
                    // The old row index is restored only while it is still inside the new grid.
                    // For example, index 5 with only 3 rows now falls back to row 0.
                    if(iAlteRow < 0 || iAlteRow >= grdDaten.Rows) {
                        grdDaten.Row = 0;
                    } else {
                        grdDaten.Row = iAlteRow;
                    }
                    // The first selected row's data value is handed to zeigeDetails so the details
                    // pane matches the restored selection.
                    if(grdDaten.SelectedRows.Count > 0) {
                        int BankID = grdDaten.SelectedRows[0];
                        zeigeDetails(BankID);
                    }
                }

                tbUnten.EnableButton("edit", mbDaten);
                tbUnten.EnableButton("delete", mbDaten);
                tbUnten.EnableButton("zusatz", mbDaten);
            } catch(Exception exc) {
                MessageBox.Show(exc.Message, "zeigeGridBanken");
            }
        }

        private void AddBank(RecordSet rs, ref int Row) {
            try {
                // The grid grows one row at a time, so Row must equal the current row count when
                // this is called.
                grdDaten.Rows = Row + 1;
                // The bank ID is both the row data and the key of the stored object, which
                // GetRowDataAsObject later looks up.
                grdDaten.SetRowData(Row, rs.GetLong("ID"));
                grdDaten.SetText(Row, COL_B_MED, rs.GetValue("MediumName"));
                grdDaten.SetText(Row, COL_B_BNK, rs.GetValue("BankName"));
                // An access without a medium name shows its bank name in the medium column
                // instead.
                if(grdDaten.GetText(Row, COL_B_MED) == "") grdDaten.SetText(Row, COL_B_MED, rs.GetValue("BankName"));
                grdDaten.SetText(Row, COL_B_BLZ, rs.GetValue("Bankleitzahl"));
                grdDaten.SetOutlineLevel(Row, 0);
                GridDaten obj = new GridDaten();
                obj.BankID = rs.GetLong("ID");
                obj.Modus = (Procs.HbSecModus)rs.GetLong("SicherheitsModus");
                obj.Medium = (Procs.HbMedium)rs.GetLong("Sicherheitsmedium");

                // An EBICS-style (Banco mode) access whose first bank key is still empty is marked
                // NeedSync. The name column then shows the hint, and zeigePopup offers only the
                // key synchronisation.
                if(obj.Modus == HbSecModus.Banco) {
                    if(rs.GetValue("BankKey1") == "") {
                        grdDaten.SetText(Row, COL_B_NAM, "Zugang nach Freischaltung durch Institut synchronisieren");
                        obj.NeedSync = true;
                    }
                }
                grdDaten.SetRowDataAsObject(obj.BankID, obj);

                Row += 1;
            } catch(Exception exc) {
                MessageBox.Show(exc.ToString(), "AddMedium");
            }
        }
        private void AddKonto(RecordSet rsKonten, ref int Row) {
            try {
                // Like AddBank, this appends exactly one row at index Row.
                grdDaten.Rows = Row + 1;
                int iKontoID = rsKonten.GetLong("ID");
                int iBankID = rsKonten.GetLong("BankID");
                grdDaten.SetText(Row, COL_B_NAM, rsKonten.GetValue("KontoName"));
                grdDaten.SetText(Row, COL_B_KTO, rsKonten.GetValue("KontoNummer"));
                grdDaten.SetText(Row, COL_B_ART, rsKonten.GetValue("Kontoproduktbezeichnung"));
                grdDaten.SetOutlineLevel(Row, 1);
                GridDaten obj = new GridDaten();
                obj.KontoID = iKontoID;
                obj.BankID = iBankID;
                obj.KontoTyp = (mibelixKontoTyp)rsKonten.GetLong("KontoTyp");
                // Modus und Medium des Zugangs (Zeile davor), damit das Kontextmenü dazu passt
                GridDaten bank = grdDaten.GetRowDataAsObject(iBankID) as GridDaten;
                if(bank != null) { obj.Modus = bank.Modus; obj.Medium = bank.Medium; }
                // The account ID is negated so it cannot collide with a bank ID. Bank 7 and
                // account 7, for example, are stored under 7 and -7.
                grdDaten.SetRowData(Row, -iKontoID);
                grdDaten.SetRowDataAsObject(-iKontoID, obj);

                Row += 1;
            } catch(Exception exc) {
                MessageBox.Show(exc.ToString(), "AddKonto");
            }
        }

        /// <summary>
        /// ID is the row-data key, so bank rows and account rows resolve to their bank for the
        /// details pane; placeholders have no object.
        /// </summary>
        private void grdDaten_GridClicked(int Row, int ID) {
            GridDaten obj = grdDaten.GetRowDataAsObject(ID) as GridDaten;
            if(obj != null) zeigeDetails(obj.BankID);
        }

        private void Edit() {
            // SelectedRows[0] is used as the row-data key. Account rows therefore edit the access
            // they belong to.
            if(grdDaten.SelectedRows.Count == 0) {
                MessageBox.Show("Bitte markieren Sie einen Eintrag", "Ändern");
                return;
            }
            int Row = grdDaten.SelectedRows[0];
            var obj = grdDaten.GetRowDataAsObject(Row) as GridDaten;
            if(obj != null) {
                Edit(obj);
            }
        }
        private void Edit(GridDaten medium) {
            // The dialog is modal, so the grid is reloaded only after it closes. This picks up any
            // changes made in it.
            frmKontoEdit frm = new frmKontoEdit(medium.BankID);
            frm.ShowDialog();

            zeigeDaten();
        }



        private void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent) {
            MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
            GridDaten bank = null;
            // With no selection, or a selected placeholder, bank stays null and the menu holds
            // only the support entry.
            if(grdDaten.SelectedRows.Count > 0) {
                int Row = grdDaten.SelectedRows[0];
                bank = grdDaten.GetRowDataAsObject(Row) as GridDaten;
            }
            // bMehr is true because the toolbar already has its own new, edit and delete buttons.
            zeigePopup(true, menu, bank);
            tbUnten.SetContextMenu(menu.GetContextMenu);
        }

        private void zeigePopup(bool bMehr, MibelixContextMenu menu, GridDaten bank) {
            // The grid context menu (bMehr false) adds new, delete and edit in front of the
            // mode-specific entries. Delete and edit are added only when a row object exists.
            if(!bMehr) {
                menu.AddMenu("Neuer Zugang", "neu");
                if(bank != null) {
                    menu.AddMenu("Löschen", "delete");
                    menu.AddMenu("Ändern", "edit");
                }
                menu.AddSeparator();
            }

            if(bank != null) {
                // Every key added here must have a matching case in PopupClick, or its entry does
                // nothing.
                if(bank.Modus == HbSecModus.Banco) {
                    menu.AddMenu("EBICS-Zusatzfunktionen", "ebicszusatz");
                    menu.AddSeparator();

                    // An access still waiting for activation by its bank offers only the key
                    // synchronisation. All other EBICS actions are withheld until then.
                    if(bank.NeedSync) {
                        menu.AddMenu("Online-Zugang nach Freischaltung durch Institut synchronisieren", "ebics-keysync");
                        menu.AddSeparator();
                    } else {
                        menu.AddMenu("Online-Zugang aktualisieren", "ebics-sync");
                        menu.AddSeparator();
                        menu.AddMenu("Teilnehmerdaten abrufen", "ebics-htd");
                        menu.AddSeparator();
                        menu.AddMenu("Bankschlüssel aktualisieren", "ebics-keys");
                        menu.AddSeparator();
                        menu.AddMenu("Protokoll abrufen", "ebics-prot");
                        menu.AddSeparator();
                        menu.AddMenu("Online-Zugang synchronisieren", "ebics-keysync");
                        menu.AddSeparator();
                    }
                } else {
                    // Accesses in any mode other than Banco get the HBCI-style actions. The chip
                    // card switch appears only when the medium is a chip card.
                    menu.AddMenu("Synchronisierung", "sync");
                    menu.AddSeparator();
                    menu.AddMenu("Online-Zugang aktualisieren", "param");
                    menu.AddSeparator();
                    menu.AddMenu("PIN ändern", "pinchange");
                    menu.AddSeparator();

                    if(bank.Medium == HbMedium.Chipkarte) {
                        menu.AddMenu("Auf eine neue Chipkarte umstellen", "chip");
                        menu.AddSeparator();
                    }
                }
            }
            menu.AddMenu("Institut-Infos für Support", "SupportBank");
            tbUnten.SetContextMenu(menu.GetContextMenu);
        }

        private void tbUnten_PopupClick(string key) {
            PopupClick(key);
        }

        private void EbicsAdmin(EbicsAdm modus) {
            // This indexes SelectedRows without checking the count. It is reached only through
            // menu entries that zeigePopup adds when a selected row has an object.
            int Row = grdDaten.SelectedRows[0];
            var obj = grdDaten.GetRowDataAsObject(Row) as GridDaten;
            if(obj != null) clsEbics.EbicsAdmin(modus, obj.BankID);
        }
        private void DoSync() {
            int Row = grdDaten.SelectedRows[0];
            var obj = grdDaten.GetRowDataAsObject(Row) as GridDaten;
            if(obj != null) {
                // HBCI accesses are synchronised through an HbciAdmin "Param" call without
                // messages. Other non-Banco modes go through HbciSync. Either way the grid is
                // reloaded afterwards.
                if(obj.Modus == HbSecModus.HBCI) clsHbciAdmin.HbciAdmin("Param", obj.BankID, false);
                else clsHbciAdmin.HbciSync(obj.BankID);

                zeigeDaten();
            }
        }
        private void DoHBCIAdmin(string Kennung, bool bMsg = true) {
            int Row = grdDaten.SelectedRows[0];
            // Bank and account rows act on their access; placeholders have no object and do nothing.
            var obj = grdDaten.GetRowDataAsObject(Row) as GridDaten;
            // The grid is reloaded only when HbciAdmin reports success.
            if(obj != null && obj.BankID > 0) if(clsHbciAdmin.HbciAdmin(Kennung, obj.BankID, bMsg)) {
                    zeigeDaten();
                }
        }
        private void HbciChangePIN() {
            int Row = grdDaten.SelectedRows[0];
            // As above, bank and account rows act on their access.
            var obj = grdDaten.GetRowDataAsObject(Row) as GridDaten;
            if(obj != null && obj.BankID > 0) {
                // The access's security mode is passed along with the bank ID for the PIN change.
                clsHbciAdmin.HbciChangePIN(obj.BankID, obj.Modus);
            }
        }

        private void SupportInstitutInfo() {
            // The file in the application data folder is overwritten on each call. The using block
            // closes it before Notepad opens it below.
            using(StreamWriter sw = new StreamWriter(Global.PathAppData + "SupportInstitutInfo.txt")) {
                sw.WriteLine("Institut-Daten für Support");
                sw.WriteLine();
                // The header records the program version and the current communication status text
                // before the per-access blocks.
                sw.WriteLine(Global.ProgrammName + " Version " + BralaLia.GetSetting(BralaLia.mibelixSettings.ProgrammVersion));
                sw.WriteLine(Global.Comm.StatusText);
                sw.WriteLine();

                RecordSet rsIns = new RecordSet("SELECT * FROM BankDaten", User.Db);
                while(!rsIns.EOF) {
                    int ID = rsIns.GetLong("ID");
                    sw.WriteLine();
                    sw.WriteLine("------------------------------------");
                    sw.WriteLine("Institut     : " + rsIns.GetValue("BankName"));
                    sw.WriteLine("Medium Name  : " + rsIns.GetValue("MediumName"));
                    sw.WriteLine("BLZ          : " + rsIns.GetValue("Bankleitzahl"));
                    sw.WriteLine("Benutzer     : " + rsIns.GetValue("Benutzerkennung"));
                    sw.WriteLine("KundenID     : " + rsIns.GetValue("KundenID"));
                    sw.WriteLine("BankID       : " + ID.ToString());

                    HbSecModus Modus = (HbSecModus)rsIns.GetLong("SicherheitsModus");
                    HbMedium Medium = (HbMedium)rsIns.GetLong("Sicherheitsmedium");

                    sw.WriteLine("Modus        : " + KontoEditZugang.MediumName(Modus, Medium));

                    sw.WriteLine();
                    sw.WriteLine("zugeordnete Konten:");
                    // All accounts of this access are listed, each preceded by its running number
                    // on its own line.
                    RecordSet rsK = new RecordSet("SELECT * FROM Konten WHERE BankID = " + rsIns.GetLong("ID").ToString(), User.Db);
                    int i = 0;
                    while(!rsK.EOF) {
                        i += 1;
                        sw.WriteLine(i);
                        sw.WriteLine("  KontoID      : " + rsK.GetLong("ID").ToString());
                        sw.WriteLine("  Kontoname    : " + rsK.GetValue("KontoName"));
                        sw.WriteLine("  Kontonummer  : " + rsK.GetValue("KontoNummer"));
                        sw.WriteLine("  KundenID     : " + rsK.GetValue("KundenID"));
                        sw.WriteLine("  Sort         : " + rsK.GetLong("Nr").ToString());

                        rsK.MoveNext();
                    }
                    rsK.Close();

                    rsIns.MoveNext();
                }
            }
            Global.StartProgram("Notepad.exe", Global.PathAppData + "SupportInstitutInfo.txt");
        }

        /// <summary>
        /// Fügt einen neuen Online-Zugang für das aktuell markierte Institut hinzu
        /// Wichtig wenn man zusätzliche Berechtigungen für ein und den selben Zugang benötigt. 
        /// </summary>
        private void Neu() {
            // With a selected row, the new access is created for that row's bank and its account
            // becomes the active one first. Without a selection, bank ID 0 is passed.
            if(grdDaten.SelectedRows.Count > 0) {
                int Row = grdDaten.SelectedRows[0];
                GridDaten obj = grdDaten.GetRowDataAsObject(Row) as GridDaten;
                // A selected placeholder has no object, so nothing happens in that case.
                if(obj != null) {
                    User.SetzeAktivesKonto(obj.KontoID);
                    clsHbSubs.NeuesKontoNeueBank(obj.BankID);
                    // The grid is reloaded only if this page is still the current one after the
                    // new-access procedure. The check compares page titles.
                    if(Global.CurrentPage.Title == this.Title) zeigeDaten();
                }
            } else {
                clsHbSubs.NeuesKontoNeueBank(0);
                if(Global.CurrentPage.Title == this.Title) zeigeDaten();
            }
        }

        private void LoescheBank() {
            List<GridDaten> list = new List<GridDaten>();
            if(grdDaten.SelectedRows.Count == 0) {
                MessageBox.Show("Bitte markieren Sie einen Eintrag", "Löschen");
                return;
            }

            // Row is the row-data key used for the object lookup. iROW is the visible row index,
            // used to read texts and to scan the rows that follow.
            int Row = grdDaten.SelectedRows[0];
            int iROW = grdDaten.SelectedRowNumbers[0];
            var obj = grdDaten.GetRowDataAsObject(Row) as GridDaten;
            if(obj != null) {
                // An account row, which has a non-zero KontoID, deletes just that account through
                // the account management. Bank rows go on to delete the whole access.
                if(obj.KontoID != 0) {
                    // AddBank never sets KontoID, so only account rows take this branch.
                    pageKontenverwaltung.LoescheKonto(obj);
                } else {
                    // The confirmation defaults to No. The medium and bank texts are read from the
                    // grid row, not from the database.
                    if(BralaLia.MsgBox("Möchten Sie den Zugang / das Medium \"" + grdDaten.GetText(iROW, COL_B_MED) + "\" für Institut " + grdDaten.GetText(iROW, COL_B_BNK) + " wirklich löschen?", "Zugang löschen?", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes) {
                        int BankID = obj.BankID;

                        //erst mal die Auskünfte löschen
                        User.Db.Execute("DELETE FROM Daten WHERE BankID = " + BankID.ToString());

                        // Data rows of the access are deleted before its BankDaten row.
                        User.Db.Execute("DELETE FROM BankDaten WHERE ID = " + BankID.ToString());

                        //nach den Konten suchen
                        for(int r = iROW + 1;r < grdDaten.Rows;r++) {
                            int x = grdDaten.GetRowData(r);
                            GridDaten obj2 = grdDaten.GetRowDataAsObject(x) as GridDaten;
                            if(obj2 != null && obj2.BankID == obj.BankID) {
                                list.Add(obj2);
                            } else {
                                break;
                            }
                        }
                        if(list.Count > 0) {
                            // Declining keeps the accounts themselves. Only the access and its
                            // data rows have already been removed.
                            if(BralaLia.MsgBox("Möchten Sie die " + list.Count.ToString() + " zugeordneten Konten auch löschen?" + "\n\nEs gehen dabei auch alle Daten (Umsätze, Aufträge ...) dieser Konten verloren!", "Zugang löschen", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes) {
                                foreach(GridDaten item in list) {
                                    if(item != null) {
                                        pageKontenverwaltung.KontoLöschen(item, true);
                                    }
                                }
                            }
                            list.Clear();
                        }

                        // The account list, this grid and the general display are refreshed in
                        // that order after the deletion.
                        User.FillKonten();
                        zeigeDaten();
                        clsAnzeige.AktualisiereAnzeige(false);
                    }
                }
            }
        }

        #region Kontextmenü
        /// <summary>
        /// Shared by the toolbar and the grid context menus; keys come from zeigePopup.
        /// </summary>
        public void PopupClick(string Key) {
            switch(Key) {
                case "neu":
                    Neu();
                    break;
                case "delete":
                    LoescheBank();
                    break;
                case "ebics-sync":
                    EbicsAdmin(EbicsAdm.System);
                    break;
                case "ebics-htd":
                    EbicsAdmin(EbicsAdm.HTD);
                    break;
                case "ebics-keys":
                    EbicsAdmin(EbicsAdm.PubKey);
                    break;
                case "ebics-keysync":
                    EbicsAdmin(EbicsAdm.fUpdate);
                    break;
                case "ebics-prot":
                    EbicsAdmin(EbicsAdm.ShowProt);
                    break;
                case "ebicszusatz":
                    // The EBICS extra-functions dialog opens modally and, unlike the other
                    // entries, gets no bank ID.
                    frmEbicsZusatz frmZusatz = new frmEbicsZusatz();
                    frmZusatz.ShowDialog();
                    break;
                case "edit":
                    Edit();
                    break;
                case "pinchange":
                    HbciChangePIN();
                    break;
                case "sync":
                    DoSync();
                    break;
                case "param":
                    DoHBCIAdmin("Param", false);
                    break;
                case "SupportBank":
                    SupportInstitutInfo();
                    break;
                case "chip":
                    NeueChipkarte();
                    break;
            }
        }
        #endregion

        #region Details
        private void zeigeDetails(int BankID) {
            int Row = 0;
            HbMedium Medium;
            HbSecModus Modus;
            RecordSet rs = new RecordSet();

            // If no access exists for the ID, the details grid is left as it was.
            if(clsDb.SucheBankByID(BankID, rs)) {
                grdDetails.Init(MibelixGridBase.eModus.querydata);

                // Ten rows are reserved and seven are filled below, so the remaining rows stay
                // empty.
                grdDetails.Rows = 10;

                Medium = (HbMedium)rs.GetLong("Sicherheitsmedium");
                Modus = (HbSecModus)rs.GetLong("SicherheitsModus");

                grdDetails.SetText(Row, 0, "PIN gespeichert");
                // Only whether a PIN is stored is shown, never the PIN itself.
                if(rs.GetValue("PIN") != "") {
                    grdDetails.SetText(Row, 1, "ja");
                } else {
                    grdDetails.SetText(Row, 1, "nein");
                }
                Row += 1;

                grdDetails.SetText(Row, 0, "URL / IP-Adresse");
                grdDetails.SetText(Row, 1, rs.GetValue("Kommunikationsadresse"));
                Row += 1;

                grdDetails.SetText(Row, 0, "Kunden-ID");
                grdDetails.SetText(Row, 1, rs.GetValue("KundenID"));
                Row += 1;

                grdDetails.SetText(Row, 0, "Online-Verfahren");
                grdDetails.SetText(Row, 1, KontoEditZugang.MediumName(Modus, Medium));
                Row += 1;

                grdDetails.SetText(Row, 0, "Benutzerkennung");
                grdDetails.SetText(Row, 1, rs.GetValue("Benutzerkennung"));
                Row += 1;

                grdDetails.SetText(Row, 0, "Online-BLZ");
                grdDetails.SetText(Row, 1, rs.GetValue("Bankleitzahl"));
                Row += 1;

                grdDetails.SetText(Row, 0, "HBCI-Version");
                string s = rs.GetLong("HBCIVersion").ToString();
                // The stored version number gets a dot after its first digit. For example, 300
                // becomes "3.00" and 220 becomes "2.20". A single-digit value leaves the cell
                // empty.
                if(s.Length > 1) grdDetails.SetText(Row, 1, s.Substring(0, 1) + "." + s.Substring(1));

                grdDetails.SetItemSource(false);
            }
        }
        #endregion
        private void grdDaten_GridDblClicked(int Row, int ID) {
            // ID is the row-data key, so double-clicking an account row edits its access.
            // Placeholders do nothing.
            GridDaten obj = grdDaten.GetRowDataAsObject(ID) as GridDaten;
            if(obj != null) {
                Edit(obj);
            }
        }

        private void grdDaten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent) {
            if(grdDaten.SelectedRows.Count > 0) {
                int Row = grdDaten.SelectedRows[0];
                var bank = grdDaten.GetRowDataAsObject(Row) as GridDaten;
                // No menu is built for a selected placeholder or when no row is selected.
                if(bank == null) return;

                MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
                zeigePopup(false, menu, bank);
                grdDaten.CtxMenu = menu.GetContextMenu;
            }
        }

        private void grdDaten_PopupClick(string key) {
            PopupClick(key);
        }

        private void Dock_MenuClick(string ItemKey, string MenuKey) {
            switch(ItemKey) {
                // Only the dock item "zugaenge" is handled. Its menu keys open the grid options,
                // start a search or export the grid as CSV.
                case "zugaenge": {
                        switch(MenuKey) {
                            case "tabanpassen":
                                grdDaten.ZeigeOptions(true, 0d);
                                break;
                            case "tabsuche":
                                grdDaten.Search();
                                break;
                            case "tabexport":
                                grdDaten.ExportCSV(false);
                                break;
                        }
                        break;
                    }
            }
        }

        private void NeueChipkarte() {
            if(grdDaten.SelectedRows.Count == 0) {
                MessageBox.Show("Bitte markieren Sie einen Eintrag", "Neue Chipkarte");
                return;
            }

            int Row = grdDaten.SelectedRows[0];
            var obj = grdDaten.GetRowDataAsObject(Row) as GridDaten;
            // The chip card wizard runs for the access of the selected row, whether an access row
            // or an account row is selected.
            if(obj != null) {
                MibelixNewChipcard card = new MibelixNewChipcard();
                card.ShowWizard(User.Db, Global.MainWin, obj.BankID);
            }
        }

    }
}
