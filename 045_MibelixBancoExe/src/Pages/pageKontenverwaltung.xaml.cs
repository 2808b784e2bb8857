/*
 * Lists the user's bank accounts in a grid, shows details for the selected one, and runs the
 * toolbar and context-menu actions that create, edit, renumber, delete, zero or export accounts.
 * zeigeDaten reads the Konten table ordered by Nr and closes gaps in the numbering through
 * CheckSortierung. It then adds the active rows and afterwards the inactive ones (negative Nr)
 * through AddKonto, and each row keeps a GridDaten snapshot that later handlers read back. Toolbar
 * and menu keys are dispatched by string in tbUnten_Click and PopupClick. Most actions write to
 * the database and then reload User.FillKonten, Global.MainWin.RefreshKonten and zeigeDaten. The
 * flags mbLoaded and mbKontoClickByList stop the grid's own events from writing back while the
 * page itself changes the combobox values or the selection.
 */
using System;
using System.IO;
using System.Windows;
using System.Linq;
using System.Collections.Generic;

using Mibelix.Banco.DockControls;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Print;
using Mibelix.Banco.Db;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Send;
using Mibelix.Banco.Comm;
using Mibelix.Banco.Exe.Tabs;
using Mibelix.Banco.Exe.Forms;
using DepotArt = Mibelix.Banco.Enumerations.DepotVerlaufTypen;

namespace Mibelix.Banco.Exe.Pages {
  /// <summary>
  /// Interaktionslogik für pageKontenverwaltung.xaml
  /// </summary>
  public partial class pageKontenverwaltung : MibelixPageBase {
    /// <summary>
    /// Column indexes shared by AddKonto's SetText and SetCBItems calls; COL_NUM holds the position
    /// combobox, and grdDaten_CBSelectionChanged reacts only to that column.
    /// </summary>
    const int COL_NUM = 0;
    const int COL_NAM = 1;
    const int COL_KTO = 2;
    const int COL_IBA = 3;
    const int COL_BLZ = 4;
    const int COL_BNK = 5;
    const int COL_ART = 6;
    const int COL_NOT = 7;
    const int COL_SDO = 8;

    /// <summary>
    /// True once zeigeDaten has read at least one account; it gates the bottom toolbar buttons and
    /// grdDaten_GridClicked.
    /// </summary>
    bool mbDaten = false;
    /// <summary>
    /// Stays false while the Loaded handler runs its first zeigeDaten, so
    /// grdDaten_CBSelectionChanged ignores any selection change raised while the comboboxes are
    /// being filled.
    /// </summary>
    bool mbLoaded = false;
    /// <summary>
    /// Read only by KontoChanged; while it is true, KontoChanged leaves the grid selection alone.
    /// </summary>
    bool mbKontoClickByGrid = false;
    /// <summary>
    /// Set by KontoChanged around its own row selection so that grdDaten_GridClicked returns at
    /// once instead of pushing the account ID back to the main window's list.
    /// </summary>
    bool mbKontoClickByList = false;
    /// <summary>
    /// The keys given to tbUnten.Add are the strings tbUnten_Click switches on. "zusatz" is a popup
    /// whose menu tbUnten_Popup builds on demand for the selected account.
    /// </summary>
    public pageKontenverwaltung() {
      InitializeComponent();
      dock.Init(spDock);

      tbUnten.Add("_Neu", "neu", "neu_auftrag");
      tbUnten.Add("_Ändern", "edit");
      tbUnten.Add("A_bruf", "abruf");
      tbUnten.Add("_Löschen", "delete");

      tbUnten.AddPopup("_Mehr ...", "zusatz");
    }

    #region MibelixPage-Events
    /// <summary>
    /// Each load rebuilds the grid from the database, with mbLoaded held false for the duration of
    /// that fill.
    /// </summary>
    private void MibelixPage_Loaded(object sender, RoutedEventArgs e) {
      mbLoaded = false;
      zeigeDaten();
      mbLoaded = true;
    }

    /// <summary>
    /// Toolbar dispatch; "abruf", "edit" and "delete" are disabled by zeigeDaten when there is no
    /// data, and "abruf" uses the first selected row.
    /// </summary>
    private void tbUnten_Click(string key) {
      switch (key) {
      case "neu":
        Neu();
        break;

      case "delete":
        Loeschen();
        break;

      case "abruf":
        int Row = grdDaten.SelectedRows[0];
        GridDaten? konto = grdDaten.GetRowDataAsObject(Row) as GridDaten;
        Abruf(konto);
        break;

      case "edit":
        EditKonto();
        break;
      }
    }
    /// <summary>
    /// Nothing on this page has to be saved, so closing is always permitted.
    /// </summary>
    public override bool PageClosing() {
      return true;
    }

    /// <summary>
    /// Refresh hook called from outside the page; it does the same full rebuild as the Loaded
    /// handler.
    /// </summary>
    public override void Aktualisiere() {
      zeigeDaten();
    }

    public override void RefreshLayout() {
    }
    #endregion

    #region Druck
    /// <summary>
    /// Tells WähleDruckBereich whether rows are selected, and prints only if the user confirmed the
    /// dialog and the Drucken function is allowed. The list goes out under the title "Kontenliste"
    /// with the standard footer.
    /// </summary>
    public override void Drucken() {
      bool bSelectedRows = (grdDaten.SelectedRows.Count > 0);
      DruckOptionen opt = clsDruck.WähleDruckBereich(DruckModus.Quer, bSelectedRows, grdDaten);

      if (opt.Result) {
        if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Drucken)) {
          string[] LeftTitle = { "Kontenliste" };
          string[] HeaderText = clsDruck.GetHeaderNurTitel("Kontenliste");
          string[] FooterText = clsDruck.GetFooter();
          string[]? jobDescription = null;
          grdDaten.Druck(opt, HeaderText, LeftTitle, FooterText, jobDescription);
        }
      }
    }
    #endregion

    /// <summary>
    /// Keeps the grid selection in step with User.AktivKontoId when the active account changes
    /// elsewhere. ID 0, or an ID not found in the grid, falls back to the first row.
    /// </summary>
    public override void KontoChanged() {
      if (!mbKontoClickByGrid) {
        mbKontoClickByList = true;
        if (User.AktivKontoId == 0) {
          grdDaten.Row = 0;
        } else {
          grdDaten.SelectRowWithID(User.AktivKontoId);
          if (grdDaten.SelectedRows.Count < 1) grdDaten.Row = 0;
        }
        mbKontoClickByList = false;
      }
    }

    /// <summary>
    /// Rebuilds both grids from scratch. Rows is set to 1 first so the grid keeps a row even when
    /// the table is empty. On an empty table mbDaten stays false, and the edit, delete, abruf and
    /// zusatz buttons are turned off.
    /// </summary>
    private void zeigeDaten() {
      try {
        grdDaten.Init(MibelixGridBase.eModus.Konto);
        grdDaten.Clear();
        grdDaten.Rows = 1;

        // The ORDER BY Nr is required, because CheckSortierung renumbers in exactly this order.
        RecordSet rsKonten = new RecordSet("SELECT * FROM Konten ORDER BY Nr", User.Db);
        if (rsKonten.EOF) {

          mbDaten = false;

        } else { //Es wurden Konten gefunden
          // Closes numbering gaps before any row is drawn and leaves the recordset back on its
          // first record for the loop below.
          CheckSortierung(rsKonten);
          mbDaten = true;

          int Row = 0;

          // Active rows are offered positions 1 to User.Konten.Count plus "inaktiv". For example,
          // 3 cached accounts give the items 1, 2, 3 and inaktiv.
          CBItem[] cbItems = FillCbItems(User.Konten.Count);

          while (!rsKonten.EOF) {
            // The first pass adds every row whose Nr is zero or positive. Rows with a negative Nr
            // are left for the second pass so they appear below all active ones.
            if (rsKonten.GetLong("Nr") < 0) {
            } else {
              AddKonto(rsKonten, ref Row, cbItems);
            }
            rsKonten.MoveNext();
          }

          // inaktive Bankzugänge
          CBItem[] cbItemsN = FillCbItems(User.Konten.Count + 1);

          // Rewinds for the second pass over the same recordset, this time taking only the
          // negative Nr rows.
          rsKonten.MoveFirst();
          while (!rsKonten.EOF) {
            if (rsKonten.GetLong("Nr") < 0)
              AddKonto(rsKonten, ref Row, cbItemsN);
            rsKonten.MoveNext();
          }

          rsKonten.Close();

          // Binds the grid only after every row has been written.
          grdDaten.SetItemSource(false);

          // Restores the previous selection. When the stored active account is missing, row 0 is
          // selected and its account becomes active, so User.AktivKontoId always matches a visible
          // row after this block.
          if (User.AktivKontoId == 0) {
            grdDaten.Row = 0;
          } else {
            grdDaten.SelectRowWithID(User.AktivKontoId);
            if (grdDaten.SelectedRows.Count < 1) grdDaten.Row = 0;
            GridDaten? kto2 = grdDaten.GetRowDataAsObject(grdDaten.SelectedRows[0]) as GridDaten;
            if (kto2 != null)
              User.SetzeAktivesKonto(kto2.KontoID);
          }

          // Fills the details grid for the selected row; this needs SelectedRows to be non-empty,
          // which the selection above provides.
          zeigeDetails();

        } // if hbci.eof ... else

        tbUnten.EnableButton("edit", (mbDaten));
        tbUnten.EnableButton("delete", (mbDaten));
        tbUnten.EnableButton("abruf", (mbDaten));
        tbUnten.EnableButton("zusatz", (mbDaten));
      } catch (Exception ex) {
        // Any failure during the rebuild is shown with the label "zeigeGridKonten", and the page
        // keeps whatever rows were already added.
        MessageBox.Show(ex.Message, "zeigeGridKonten");
      }
    }


    const string TXT_INAKTIV = "inaktiv";
    /// <summary>
    /// Builds anz+1 combobox items: positions 1 to anz at indexes 0 to anz-1, then the "inaktiv"
    /// item with value -1 in the last slot. For example, anz 3 gives [1, 2, 3, inaktiv]. The item
    /// values are what grdDaten_CBSelectionChanged receives as the new Nr.
    /// </summary>
    private CBItem[] FillCbItems(int anz) {

      CBItem[] cbItems = new CBItem[anz + 1];

      CBItem item;
      if (anz == 0) {
        item = new CBItem(1, "1");
        cbItems.SetValue(item, 0);
      } else {
        for (int i = 1; i <= anz; i++) {
          item = new CBItem(i, i.ToString());
          cbItems.SetValue(item, i - 1);
        }
      }
      item = new CBItem(-1, TXT_INAKTIV);
      cbItems.SetValue(item, cbItems.Length - 1);

      return cbItems;
    }

    /// <summary>
    /// Writes one account into grid row Row and advances Row only after every cell and the
    /// GridDaten snapshot are set. An exception is shown with its full text, and Row stays
    /// unchanged, so the next account is written to the same row index.
    /// </summary>
    private void AddKonto(RecordSet rsKonten, ref int Row, CBItem[] cbItems) {
      try {
        bool mbOffline = false;
        RecordSet rsBank = new RecordSet();

        grdDaten.Rows = Row + 1;
        grdDaten.SetRowData(Row, rsKonten.GetLong("ID"));
        grdDaten.SetText(Row, COL_NAM, rsKonten.GetValue("KontoName"));
        grdDaten.SetText(Row, COL_BLZ, rsKonten.GetValue("BLZ_Konto"));
        grdDaten.SetText(Row, COL_KTO, rsKonten.GetValue("KontoNummer"));
        grdDaten.SetText(Row, COL_IBA, clsSepa.FormatIBAN(rsKonten.GetValue("IBAN")));
        int nr = rsKonten.GetLong("Nr");
        // Converts the stored Nr into a combobox index: a positive Nr n becomes n-1, a negative Nr
        // selects the last "inaktiv" slot, and anything else selects index 0. With 4 items, Nr 2
        // maps to index 1 ("2") and Nr -1 maps to index 3.
        if (nr > 0 && nr <= cbItems.Length) nr--;
        else if (nr < 0) nr = cbItems.Length - 1;
        else nr = 0;
        grdDaten.SetCBItems(Row, COL_NUM, cbItems, nr);

        mibelixKontoTyp kontoTyp = (mibelixKontoTyp)rsKonten.GetLong("KontoTyp");
        // These four account types count as offline. Offline rows read no security mode or medium
        // from the bank record, and zeigeDetails shows them with fewer fields.
        switch (kontoTyp) {
        case mibelixKontoTyp.mibelixOffline:
        case mibelixKontoTyp.mibelixOfflineDepotKonto:
        case mibelixKontoTyp.mibelixNurSepaKonto:
        case mibelixKontoTyp.CreditCard:
          mbOffline = true;
          break;
        }
        // The bank column shows the bank's name when BankID resolves. Otherwise it shows the
        // account's KundenID, but only for offline types or, when no bank is set, for
        // mibelixPayPalKonto; other cases leave the column blank.
        int bankId = rsKonten.GetLong("BankID");
        if (bankId != 0) {
          if (clsDb.SucheBankByID(bankId, rsBank)) {
            grdDaten.SetText(Row, COL_BNK, rsBank.GetValue("BankName"));
          } else {
            // Evtl. wurde die Bank nachträglich gelöscht
            if (mbOffline) {
              grdDaten.SetText(Row, COL_BNK, rsKonten.GetValue("KundenID"));
            }
          }
        } else {
          if (mbOffline) {
            grdDaten.SetText(Row, COL_BNK, rsKonten.GetValue("KundenID"));
          } else
            if (kontoTyp == mibelixKontoTyp.mibelixPayPalKonto) {
            grdDaten.SetText(Row, COL_BNK, rsKonten.GetValue("KundenID"));
          }
        }

        grdDaten.SetText(Row, COL_ART, rsKonten.GetValue("Kontoproduktbezeichnung"));
        grdDaten.SetText(Row, COL_NOT, rsKonten.GetValue("Notiz"));
        // The balance appears only when the user holds the zeigeSaldo right for this account's ID;
        // without it the column stays empty.
        if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.zeigeSaldo, rsKonten.GetLong("ID")))
          grdDaten.SetText(Row, COL_SDO, rsKonten.GetValue("KontoWährung") + " " + MibelixProcs.FormatBetragOut(rsKonten.GetValue("Saldo")));

        // Offline accounts keep Unknown and NoCard. For online accounts the medium is read only
        // when the mode is not plain PIN.
        HbSecModus modus = HbSecModus.Unknown;
        HbMedium medium = HbMedium.NoCard;
        if (!mbOffline) {
          modus = (HbSecModus)rsBank.GetLong("SicherheitsModus");
          if (modus != HbSecModus.PIN) {
            medium = (HbMedium)rsBank.GetLong("Sicherheitsmedium");
          }
        }

        // Snapshot that EditKonto, PopupClick, zeigeDetails and the menu builder read back from
        // the grid instead of querying again. SscKonto is true only when the OnlineKonto column
        // holds 99, and it excludes the row from the IBAN check, the bank check and the online
        // menu items.
        GridDaten kto = new GridDaten() { BankID = rsKonten.GetLong("BankID"), KontoID = rsKonten.GetLong("ID"), Offline = mbOffline, KontoTyp = kontoTyp, Modus = modus, Medium = medium, KontoName = rsKonten.GetValue("KontoName"), KontoNummer = rsKonten.GetValue("KontoNummer"), SscKonto = (rsKonten.GetLong("OnlineKonto") == 99) };
        grdDaten.SetRowDataAsObject(rsKonten.GetLong("ID"), kto);
        Row += 1;

      } catch (Exception ex) {
        MessageBox.Show(ex.ToString(), "AddKonto");
      }

    }
    /// <summary>
    /// Renumbers the positive Nr values to run 1, 2, 3 … in recordset order, while zero and
    /// negative values keep theirs. Once one mismatch is found, every later positive row is
    /// rewritten as well. For example, 1, 2, 4, 5 becomes 1, 2, 3, 4. Update runs only if something
    /// changed, and the recordset is always rewound for the caller.
    /// </summary>
    private void CheckSortierung(RecordSet rsKonten) {
      int nr = 0;
      bool bChange = false;
      while (!rsKonten.EOF) {
        long nrdb = rsKonten.GetLong("Nr");
        if (nrdb > 0) {
          nr++;
          if ((nr != nrdb) | bChange) {
            rsKonten.SetLong("Nr", nr);
            bChange = true;
          }
        }
        rsKonten.MoveNext();
      }
      if (bChange) {
        rsKonten.Update();
      }
      rsKonten.MoveFirst();
    }

    /// <summary>
    /// Ignores clicks raised while KontoChanged moves the selection. Otherwise it refreshes the
    /// details and passes the account ID to the main window's account list; an ID of 0 is not
    /// passed on.
    /// </summary>
    private void grdDaten_GridClicked(int Row, int ID) {
      if (mbKontoClickByList)
        return;

      if (mbDaten) {
        zeigeDetails();

        GridDaten? konto = grdDaten.GetRowDataAsObject(ID) as GridDaten;
        if (konto != null) {
          if (konto.KontoID != 0) {
            Global.MainWin.ktoListe.KontoID = konto.KontoID;
          }
        }
      }
    }

    /// <summary>
    /// Edits the first selected row; it does nothing without a selection or snapshot.
    /// </summary>
    private void EditKonto() {
      if (grdDaten.SelectedRows.Count > 0) {
        int Row = grdDaten.SelectedRows[0];
        GridDaten? kto = grdDaten.GetRowDataAsObject(Row) as GridDaten;
        if (kto != null) {
          EditKonto(kto);
        }
      }
    }
    /// <summary>
    /// Online-flagged accounts that are not SscKonto first go through CheckAndGetIbanBic.
    /// Non-offline accounts whose bank record is missing get a choice. Yes opens the institute
    /// picker and returns without the edit dialog, taking the new BankID only when it is above 0.
    /// No clears BankID and continues to the dialog.
    /// </summary>
    private void EditKonto(GridDaten kto) {
      if ((kto.KontoTyp & mibelixKontoTyp.mibelixOnlineKonto) == mibelixKontoTyp.mibelixOnlineKonto) {
        if (kto.SscKonto == false) {
          clsDb.CheckAndGetIbanBic(kto.KontoID, false);
        }
      }
      if ((kto.Offline == false) && (kto.SscKonto == false) && (!(kto.KontoTyp == mibelixKontoTyp.mibelixPayPalKonto))) {
        RecordSet rsBank = new RecordSet();
        if (clsDb.SucheBankByID(kto.BankID, rsBank)) {
          rsBank.Close();
        } else {
          rsBank.Close();
          if (BralaLia.MsgBox("Dieses Konto ist keinem Institut (Zugang/Medium) zugeordnet!" + Environment.NewLine + "Möchten Sie das Konto jetzt einem Zugang/Medium zuordnen?", "Fehler", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes) {
            Tabs.KontoEdit.clsZugangsDaten daten = new Tabs.KontoEdit.clsZugangsDaten();
            daten.KontoID = kto.KontoID;
            daten.BankID = 0;
            int iBankId = clsForms.InstitutWaehlen(daten);
            if (iBankId > 0) {
              kto.BankID = iBankId;
            }
            return;
          } else {
            BralaLia.MsgBox("Sie können bei Bedarf nun den Konto-Typ auf 'Offline-Konto' ändern.");
            kto.BankID = 0;
          }
        }
        rsBank = null;
      }

      // After the dialog the order is: renumber if the dialog changed the position, reload the
      // account cache, refresh the main window, rebuild the grid, then reselect the active account
      // read from the reloaded cache.
      frmKontoEdit frm = new frmKontoEdit(kto);
      frm.ShowDialog();

      if (frm.SortChanged)
        KontenResort(kto.KontoID, frm.NewNr, frm.OldNr);
      User.FillKonten();

      Global.MainWin.RefreshKonten(true);

      zeigeDaten();
      int newID = User.Konten.AktivKontoID;
      // Selecting row 0 first gives a fallback in case the ID is not found by SelectRowWithID.
      grdDaten.Row = 0;
      grdDaten.SelectRowWithID(newID);
    }
    /// <summary>
    /// Saves the edited cell text as the account's KontoName, whichever column the edit came from.
    /// Rows with an ID of 0 or less are skipped, and the grid cell is set only after the record was
    /// found and updated.
    /// </summary>
    private void GrdDaten_GridAfterEdit(int row, int col, string NewText) {
      int ID = grdDaten.GetRowData(row);
      if (ID > 0) {
        RecordSet rs = new RecordSet();
        if (clsDb.SucheKontoByID(ID, rs)) {
          rs.SetValue("KontoName", NewText);
          rs.Update();
          User.FillKonten();
          Global.MainWin.RefreshKonten(true);
          grdDaten.SetText(row, col, NewText);
        }
      }
    }

    /// <summary>
    /// Deletes the account row and then every dependent row keyed by its KontoID, without asking
    /// for confirmation; LoescheKonto does the asking. SammelEinzel is cleared before
    /// Sammelaufträge because its subquery finds the detail rows through the parent rows that still
    /// exist at that point.
    /// </summary>
    public static void KontoLöschen(GridDaten konto, bool byInstitut = false) {
      string sql;
      string kontoID = konto.KontoID.ToString();
      User.Db.Execute("DELETE FROM Konten WHERE ID = " + kontoID);

      sql = "DELETE FROM [Umsätze] WHERE KontoID = " + kontoID;
      User.Db.Execute(sql);

      sql = "DELETE FROM [UmsZusatz] WHERE KontoID = " + kontoID;
      User.Db.Execute(sql);

      sql = "DELETE FROM [OffeneUmsätze] WHERE KontoID = " + kontoID;
      User.Db.Execute(sql);

      sql = "DELETE FROM [Aufträge] WHERE KontoID = " + kontoID;
      User.Db.Execute(sql);

      sql = "DELETE FROM [Bestand] WHERE KontoID = " + kontoID;
      User.Db.Execute(sql);

      sql = "DELETE FROM [Depot] WHERE KontoID = " + kontoID;
      User.Db.Execute(sql);

      sql = "DELETE FROM Auszüge WHERE KontoID = " + kontoID;
      User.Db.Execute(sql);

      sql = "DELETE FROM Rechnungen WHERE KontoID = " + kontoID;
      User.Db.Execute(sql);

      sql = "DELETE FROM Regeln WHERE KontoID = " + kontoID;
      User.Db.Execute(sql);

      sql = "DELETE FROM SammelEinzel WHERE SammelID in (select ID from Sammelaufträge where KontoID = " + kontoID + ")";
      User.Db.Execute(sql);

      sql = "DELETE FROM Sammelaufträge WHERE KontoID = " + kontoID;
      User.Db.Execute(sql);

      // The saldo entries in DepotVerlauf are removed for accounts carrying the depot flag and for
      // offline depots.
      if ((konto.KontoTyp & mibelixKontoTyp.mibelixDepotKonto) == mibelixKontoTyp.mibelixDepotKonto || konto.KontoTyp == mibelixKontoTyp.mibelixOfflineDepotKonto) {
        sql = "DELETE FROM DepotVerlauf WHERE Typ = " + ((int)DepotArt.Saldo).ToString() + " AND KontoID = " + kontoID;
        User.Db.Execute(sql);
      }

      // Callers that pass byInstitut as true skip the check for an institute that has no accounts
      // left, as do accounts without a bank.
      if (!byInstitut & konto.BankID != 0)
        CheckBankLeer(konto.BankID);
    }

    /// <summary>
    /// When no Konten row still references BankID, the user is asked whether to remove the
    /// institute as well. Yes deletes its Daten rows and then its bank record. Nothing happens when
    /// the query is not open (State() other than 1).
    /// </summary>
    private static void CheckBankLeer(int BankID) {
      RecordSet rsKonten = new RecordSet("SELECT * FROM Konten WHERE BankID = " + BankID.ToString(), User.Db);
      if (rsKonten.State() == 1) {
        if (rsKonten.EOF) {
          RecordSet rsBank = new RecordSet();
          if (clsDb.SucheBankByID(BankID, rsBank)) {
            if (BralaLia.MsgBox("Dem Institut " + rsBank.GetValue("BankName") + " sind keine Konten mehr zugeordnet. Möchten Sie dieses Institut ebenfalls löschen?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
              User.Db.Execute("DELETE FROM Daten WHERE BankID = " + BankID.ToString());
              rsBank.Delete();
            }
          }
        }
      }
    }

    #region ContextMenu
    /// <summary>
    /// Shared handler for the toolbar's "Mehr" menu and the grid context menu; the keys match those
    /// added in zeigePopup. kto is null when no row is selected. Keys such as NeuKonto, DelKonto,
    /// sort, copy, Drucken, SupportKonto and ebicszusatz do not use it.
    /// </summary>
    public void PopupClick(string Key) {
      GridDaten? kto = null;
      // Konto
      if (grdDaten.SelectedRows.Count > 0) {
        int Row = grdDaten.SelectedRows[0];
        kto = grdDaten.GetRowDataAsObject(Row) as GridDaten;
      }

      switch (Key) {
      case "abruf":
        Abruf(kto);
        break;
      case "NeuKonto":
        Neu();
        break;
      case "DelKonto":
        Loeschen();
        break;
      case "ebics-sync":
        EbicsAdmin(EbicsAdm.Aktualisieren, kto);
        break;
      case "ebics-keys":
        EbicsAdmin(EbicsAdm.BankKeys, kto);
        break;
      case "ebics-keysync":
        EbicsAdmin(EbicsAdm.Synchronize, kto);
        break;
      case "ebics-prot":
        EbicsAdmin(EbicsAdm.Protokoll, kto);
        break;
      case "ebicszusatz":
        frmEbicsZusatz frm = new frmEbicsZusatz();
        frm.ShowDialog();
        break;
      case "copy":
        KontoCopy();
        break;
      case "Edit":
        EditKonto(kto);
        break;
      case "Drucken":
        Drucken();
        break;
      case "pinchange":
        if (kto != null)
          clsHbciAdmin.HbciChangePIN(kto.BankID, kto.Modus);
        break;
      case "sort":
        SortKonten();
        break;
      case "sync":
        DoSync(kto);
        break;
      case "param":
        if (kto != null)
          DoHBCIAdmin("Param", kto.BankID, false);
        break;
      case "SupportKonto":
        SupportKontoInfo();
        break;
      case "bpd":
        if (kto != null) { DoHBCIAdmin("Anon", kto.BankID); }
        break;
      case "null":
        KontoNull(kto);
        break;
      case "depotverlauf":
        DepotVerlauf(kto);
        break;
      case "chip":
        NeueChipkarte(kto);
        break;
      }
    }
    #endregion

    /// <summary>
    /// Fills the two-column details grid for the first selected row. Offline, mibelixPayPalKonto
    /// and EBICS_OTA accounts get only currency and holder (2 rows). The others get 2 + 10 = 12
    /// rows: five bank fields, then currency and holder, then five limit and balance fields. detRow
    /// starts at -1 so the first increment writes row 0.
    /// </summary>
    private void zeigeDetails() {
      string GVs;
      bool offline, nursep, nohbci;
      int detRow = -1;

      RecordSet rsKonten = new RecordSet();
      int index = grdDaten.SelectedRows[0];
      GridDaten? konto = grdDaten.GetRowDataAsObject(index) as GridDaten;
      if (konto != null && clsDb.SucheKontoByID(konto.KontoID, rsKonten)) {
        GVs = "";
        GVs = rsKonten.GetValue("GVs");
        offline = konto.Offline;
        nursep = (konto.KontoTyp == mibelixKontoTyp.mibelixPayPalKonto);
        nohbci = (konto.Modus == HbSecModus.EBICS_OTA);

        grdDetails.Init(MibelixGridBase.eModus.Details);
        grdDetails.Rows = 2;

        if (!(offline || nursep || nohbci)) {
          grdDetails.Rows = grdDetails.Rows + 10;
          detRow++;
          grdDetails.SetText(detRow, 0, "IBAN");
          grdDetails.SetText(detRow, 1, clsSepa.FormatIBAN(rsKonten.GetValue("IBAN")));
          detRow++;
          grdDetails.SetText(detRow, 0, "BIC");
          grdDetails.SetText(detRow, 1, rsKonten.GetValue("BIC"));
          detRow++;
          grdDetails.SetText(detRow, 0, "Unter-Kontonummer");
          grdDetails.SetText(detRow, 1, rsKonten.GetValue("UnterKonto"));
          detRow++;
          grdDetails.SetText(detRow, 0, "Kunden-ID");
          grdDetails.SetText(detRow, 1, rsKonten.GetValue("KundenID"));
          detRow++;
          grdDetails.SetText(detRow, 0, "Bankleitzahl (Konto)");
          grdDetails.SetText(detRow, 1, rsKonten.GetValue("BLZ_Konto"));
        }

        detRow++;
        grdDetails.SetText(detRow, 0, "Konto-Währung");
        grdDetails.SetText(detRow, 1, rsKonten.GetValue("KontoWährung"));
        detRow++;
        grdDetails.SetText(detRow, 0, "Konto-Inhaber");
        // Tabs inside the stored holder name are shown as spaces.
        grdDetails.SetText(detRow, 1, rsKonten.GetValue("Name").Replace('\t', ' '));

        if (!(offline || nursep || nohbci)) {
          detRow++;
          grdDetails.SetText(detRow, 0, "Konto-Limit");
          grdDetails.SetText(detRow, 1, rsKonten.GetValue("KontolimitWährung") + " " + rsKonten.GetValue("KontoLimitBetrag"));
          GVs = "";
          // Turns the limit-type letter into a label and reuses GVs for the text; an unknown
          // letter leaves only the days part. For example, "T" with KontoLimitTage 1 gives
          // "Tageslimit (Tage: 1)".
          switch (rsKonten.GetValue("KontoLimitArt")) {
          case "E":
            GVs = "Einzelauftragslimit";
            break;
          case "T":
            GVs = "Tageslimit";
            break;
          case "W":
            GVs = "Wochenlimit";
            break;
          case "M":
            GVs = "Monatslimit";
            break;
          case "Z":
            GVs = "Zeitlimit";
            break;

          }
          GVs = GVs + " (Tage: " + rsKonten.GetValue("KontoLimitTage") + ")";
          detRow++;
          grdDetails.SetText(detRow, 0, "Limit-Art / Tage");
          grdDetails.SetText(detRow, 1, GVs);

          detRow++;
          grdDetails.SetText(detRow, 0, "Saldo vorgemerkte Buchungen");
          grdDetails.SetText(detRow, 1, rsKonten.GetValue("SaldoVorgemerkt"));
          detRow++;
          grdDetails.SetText(detRow, 0, "Kreditlinie");
          grdDetails.SetText(detRow, 1, rsKonten.GetValue("Kreditlinie"));
          detRow++;
          grdDetails.SetText(detRow, 0, "Verfügbarer Betrag");
          grdDetails.SetText(detRow, 1, rsKonten.GetValue("BetragVerfügbar"));

        }

        grdDetails.SetItemSource(false);

        // The abruf button follows the offline flag of the row just shown.
        tbUnten.EnableButton("abruf", !(offline));
      }
    }

    /// <summary>
    /// The account only decides whether the retrieval dialog opens; it is not handed to
    /// frmKontoAbfrage.
    /// </summary>
    private void Abruf(GridDaten? kto) {
      if (kto != null) {
        frmKontoAbfrage dlg = new frmKontoAbfrage();
        dlg.ShowDialog();
      }
    }

    /// <summary>
    /// Each selected row is confirmed and deleted on its own. The |= makes one successful deletion
    /// enough to refresh the Einstellungen page and rebuild this grid.
    /// </summary>
    private void Loeschen() {
      bool bSuccess = false;
      if (grdDaten.SelectedRows.Count > 0) {
        for (int i = 0; i < grdDaten.SelectedRows.Count; i++) {
          int Row = grdDaten.SelectedRows[i];
          GridDaten? kto = grdDaten.GetRowDataAsObject(Row) as GridDaten;
          if (kto != null) {
            bSuccess |= LoescheKonto(kto);
          }
        }

        if (bSuccess) {
          clsPages.Refresh(BralaLia.mibelixPages.Einstellungen);
          zeigeDaten();
        }
      }
    }

    /// <summary>
    /// Asks for confirmation, using the account number when the name is empty. After deleting it
    /// reloads the account cache, drops the stored base account if no longer present, and refreshes
    /// the display. It returns false when the user declines.
    /// </summary>
    public static bool LoescheKonto(GridDaten kto) {
      // Bankkonto löschen
      int KontoID = kto.KontoID;
      string KontoName = kto.KontoName;
      if (KontoName == "") {
        KontoName = kto.KontoNummer;
      }
      if (BralaLia.MsgBox("Möchten Sie das Konto " + KontoName + " wirklich löschen?" + "\n\nACHTUNG: Es gehen dabei alle Umsätze und sonstigen Daten dieses Kontos verloren!", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
        KontoLöschen(kto);
        User.FillKonten();
        CheckBasisKonto();
        clsAnzeige.AktualisiereAnzeige(false);
        return true;
      }
      return false;
    }

    /// <summary>
    /// The new account is offered the bank of the selected row, or 0 when nothing is selected. The
    /// grid is rebuilt only when this page is still the current tab, compared by Title.
    /// </summary>
    private void Neu() {
      int bankID = 0;
      if (grdDaten.SelectedRows.Count > 0) {
        int Row = grdDaten.SelectedRows[0];
        GridDaten? bank = grdDaten.GetRowDataAsObject(Row) as GridDaten;
        if (bank != null) {
          bankID = bank.BankID;
        }
      }

      clsHbSubs.NeuesKontoNeueBank(bankID);    // schreibt DB

      if (Global.CurrentPage.Title == Title) {  // same tab
        zeigeDaten();
      }
    }

    /// <summary>
    /// Shifts the other accounts so that account ID can take position NrNeu; the caller has already
    /// set or will set ID's own Nr. -1 ("inaktiv") stands for Count+1. Moving from 2 to 5 turns Nr
    /// 3, 4, 5 into 2, 3, 4, and moving from 5 to 2 turns Nr 2, 3, 4 into 3, 4, 5. When NrNeu is 0
    /// or less, or unchanged, nothing is written, but the caches are still reloaded.
    /// </summary>
    private void KontenResort(int ID, int NrNeu, int NrAlt) {
      if (NrAlt == -1) NrAlt = User.Konten.Count + 1;
      if (NrNeu == -1) NrNeu = User.Konten.Count + 1;
      if (NrNeu > 0 && NrNeu != NrAlt) {

        int nrA;
        long nrL, nrH;  // low, high
        int incVal;  // -1 oder 1
        if (NrNeu > NrAlt) {
          nrL = NrAlt + 1;
          nrH = NrNeu;
          incVal = -1;
        } else {
          nrL = NrNeu;
          nrH = NrAlt - 1;
          incVal = 1;

        }
        RecordSet rs = new RecordSet("SELECT * FROM Konten ORDER BY Nr", User.Db);
        while (!rs.EOF) {
          if (ID != rs.GetLong("ID")) {
            nrA = rs.GetLong("Nr");
            if (nrA >= nrL && nrA <= nrH) {
              nrA += incVal;
              rs.SetLong("Nr", nrA);
            }
          }
          rs.MoveNext();
        }
        rs.Update();
        rs.Close();
      }
      User.FillKonten();
      Global.MainWin.RefreshKonten(true);
    }

    /// <summary>
    /// PIN_TAN access runs the "Param" admin call without a message, while other modes run a sync.
    /// The grid is rebuilt afterwards either way.
    /// </summary>
    private void DoSync(GridDaten? kto) {
      if (kto != null) {
        if (kto.Modus == HbSecModus.PIN_TAN) {
          clsHbciAdmin.HbciAdmin("Param", kto.BankID, false);
        } else {
          clsHbciAdmin.HbciSync(kto.BankID);
        }
        zeigeDaten();
      }
    }

    /// <summary>
    /// The grid is rebuilt only when the admin call reports success.
    /// </summary>
    private void DoHBCIAdmin(string Kennung, int BankID, bool bMsg = true) {
      if (clsHbciAdmin.HbciAdmin(Kennung, BankID, bMsg)) {
        zeigeDaten();
      }
    }

    /// <summary>
    /// Needs the Datenhaltung right for all accounts and a Yes on a prompt that defaults to No.
    /// Accounts from the cache are numbered 1 to n by name. If any ID is missing from the table,
    /// the method returns before Update, and the grid is not rebuilt.
    /// </summary>
    private void SortKonten() {
      if (BralaLia.Rechte.HasRightAll(BralaLia.mibelixRights.Datenhaltung)) {
        if (MessageBox.Show("Möchten Sie alle aktiven Konten alphabetisch sortieren?" + Environment.NewLine +
                            "Achtung: Dies kann nicht rückgängig gemacht werden.", "Sortieren",
                            MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes) {

          List<KontoDaten> list = User.Konten.Items.OrderBy(o => o.KontoName).ToList();

          RecordSet rs = new RecordSet("SELECT * FROM Konten", User.Db);
          int nr = 1;
          foreach (KontoDaten kd in list) {
            rs.Find("ID", kd.KontoID.ToString());
            if (rs.EOF) {
              MessageBox.Show("Konto nicht gefunden: " + kd.KontoName + Environment.NewLine + "Die Sortierung wird abgebrochen", "Sortieren", MessageBoxButton.OK, MessageBoxImage.Error);
              rs.Close();
              return;
            }
            rs.SetLong("Nr", nr);
            nr++;
          }
          rs.Update();
          rs.Close();
          User.FillKonten();
          zeigeDaten();
          Global.MainWin.RefreshKonten(true);
        }
      }
    }

    /// <summary>
    /// Writes a support text file and opens it afterwards. The selected row must be in the account
    /// cache. The raw database fields come from the record of User.AktivKontoId, while the cached
    /// fields come from the selected row. The using block closes the writer before the file is
    /// opened.
    /// </summary>
    private void SupportKontoInfo() {
      string st = "";
      RecordSet rsKonten = new RecordSet();
      int index = grdDaten.SelectedRows[0];
      GridDaten? kto = grdDaten.GetRowDataAsObject(index) as GridDaten;
      if (kto == null) return;

      KontoDaten kd = User.Konten.ItemByID(kto.KontoID);

      if (kd == null) {
        BralaLia.MsgBox("Diese Funktion ist nur für aktive Konten verfügbar");
        return;
      }
      if (clsDb.SucheKontoByID(User.AktivKontoId, rsKonten) == false) {
        BralaLia.MsgBox("Konto nicht gefunden");
        return;
      }

      using (StreamWriter file = new StreamWriter(Global.PathAppData + "SupportKontoInfo.txt")) {
        file.WriteLine("Konto-Daten für Support");
        file.WriteLine(Global.ProgrammName + " Version " + BralaLia.GetSetting(BralaLia.mibelixSettings.Version));
        file.WriteLine(Global.Comm.StatusText);
        file.WriteLine();

        file.WriteLine("Kontoname    : " + kd.KontoName);
        file.WriteLine("Kontonummer  : " + kd.KontoNummer);
        if (kd.KontoTyp != mibelixKontoTyp.mibelixPayPalKonto)
          file.WriteLine("Unterkontonr : " + kd.UnterKonto);
        file.WriteLine("Kontowährung : " + kd.KontoWährung);
        file.WriteLine("IBAN         : " + kd.IBAN);
        file.WriteLine("BIC          : " + kd.BIC);
        file.WriteLine("BLZ Konto    : " + kd.BLZ_Konto);
        file.WriteLine("Bankname     : " + kd.BankName);
        file.WriteLine("Inhaber      : " + kd.Inhaber);
        file.WriteLine("Produktbez.  : " + rsKonten.GetValue("Kontoproduktbezeichnung"));
        // Types without a case, and those with an empty case, leave the label empty, so only the
        // enum name is printed.
        switch (kd.KontoTyp) {
        case mibelixKontoTyp.mibelixOnlineKonto:
          st = "Online-Konto"; break;

        case mibelixKontoTyp.mibelixDepotKonto: st = "Wertpapierdepot"; break;
        case mibelixKontoTyp.mibelixOffline: st = "Offline-Konto"; break;

        case mibelixKontoTyp.mibelixPayPalKonto: st = "PayPal-Konto"; break;

        case mibelixKontoTyp.mibelixOfflineDepotKonto: st = "Offline-Wertpapierdepot"; break;
        case mibelixKontoTyp.mibelixOnlineDepotkonto: st = "Online- und Depot-Konto"; break;
        case mibelixKontoTyp.mibelixZweiZweigeZweiKonten: break;
        case mibelixKontoTyp.mibelixZweiZweigeEinKonto: break;
        case mibelixKontoTyp.mibelixBausparkasse: break;
        }
        file.WriteLine("Kontotyp     : " + kd.KontoTyp.ToString() + " / " + st);
        file.WriteLine("Icon         : " + kd.Icon);
        file.WriteLine("HBCI-Version : " + kd.HBCIVersion.ToString());
        file.WriteLine("Ums-Datum    : " + kd.UmsStand);
        file.WriteLine("Saldo-Abruf  : " + kd.SaldoAbruf);
        file.WriteLine("Saldo-AbrZeit: " + kd.SaldoAbrufZeit);
        file.WriteLine("Saldo-Stand  : " + kd.SaldoStand);
        file.WriteLine("Saldo-Zeit   : " + kd.SaldoZeit);
        file.WriteLine("Auszugs-Datum: " + rsKonten.GetValue("AuszugDatum"));
        file.WriteLine("Auszug-Turnus: " + rsKonten.GetLong("AuszugTurnus").ToString());
        file.WriteLine("nächst.Auszug: " + rsKonten.GetValue("AuszugNext"));
        file.WriteLine("Abruf-Flags:   " + rsKonten.GetLong("Abruf").ToString());
        file.WriteLine("Konto-Flags:   " + rsKonten.GetLong("Flags").ToString());
        file.WriteLine("KontoID      : " + kd.KontoID.ToString());
        file.WriteLine("Konto-Nummer : " + rsKonten.GetLong("Nr").ToString());
        file.WriteLine("BankID DB    : " + kto.BankID.ToString());
        file.WriteLine("BankID Benutz: " + kd.BankID.ToString());
        file.WriteLine("Kunden-ID    : " + kd.KundenID);
        if (kd.KontoTyp != mibelixKontoTyp.mibelixPayPalKonto) {
          // Tab separators in the stored media lists are written as "|".
          file.WriteLine("Medien       : " + rsKonten.GetValue("Medien").Replace('\t'.ToString(), "|"));
          file.WriteLine("BenutzerMed  : " + rsKonten.GetValue("BenutzerMedien").Replace('\t'.ToString(), "|"));
        }
        file.WriteLine();
        file.WriteLine("______________________________________");

        // The bank section is written only for accounts that are neither SscKonto nor
        // mibelixPayPalKonto.
        if (kto.SscKonto) {
          file.WriteLine("Screenscraping-Konto");
        } else if (kto.KontoTyp == mibelixKontoTyp.mibelixPayPalKonto) {
          file.WriteLine("PayPal-Konto");
        } else {
          SupportInfoBank(kto, kd, file);
        }
      }
      Global.StartProgram("Notepad.exe", Global.PathAppData + "SupportKontoInfo.txt");
    }

    /// <summary>
    /// Writes the access data of the account's bank. A BankID of 0 or less, or a bank record that
    /// cannot be found, produces a single note line instead. The EBICS_OTA branch derives its
    /// version labels from the numeric Port, BankLand and KeyLen columns, each printed with its raw
    /// value.
    /// </summary>
    private void SupportInfoBank(GridDaten kto, KontoDaten konto, StreamWriter file) {
      HbSecModus modus = HbSecModus.Unknown;
      HbMedium medium = HbMedium.NoCard;
      string s = "";
      if (kto.BankID > 0) {
        RecordSet rsBank = new RecordSet();
        if (clsDb.SucheBankByID(kto.BankID, rsBank)) {
          modus = (HbSecModus)rsBank.GetLong("SicherheitsModus");
          medium = (HbMedium)rsBank.GetLong("Sicherheitsmedium");

          file.WriteLine("MediumName   : " + rsBank.GetValue("MediumName"));
          if (modus == HbSecModus.EBICS_OTA) {
            file.WriteLine("Modus        : EBICS");
            if (medium == HbMedium.Chipkarte) s = "Chipkarte"; else s = "Datei: " + BralaLia.GetFullPath(rsBank.GetValue("SicherheitsDatei"));
            file.WriteLine("Medium       : " + s);
            file.WriteLine("URL          : " + rsBank.GetValue("Kommunikationsadresse"));
            file.WriteLine("Partner-ID   : " + rsBank.GetValue("KundenID"));
            file.WriteLine("User-ID      : " + rsBank.GetValue("Benutzerkennung"));
            file.WriteLine("Host-ID      : " + rsBank.GetValue("Bankleitzahl"));
            file.WriteLine("ContactName  : " + rsBank.GetValue("MediumName"));
            file.WriteLine("EBICSVersion : " + rsBank.GetValue("EBICSVersion"));
            file.WriteLine("EBICSVersion : " + rsBank.GetValue("HBCIVersion"));
            if (rsBank.GetLong("Port") == 512) s = "X002"; else s = "X001";
            file.WriteLine("Auth.Version : " + s + " (" + rsBank.GetLong("Port").ToString() + ")");
            if (rsBank.GetLong("BankLand") == 2) s = "A005"; else if (rsBank.GetLong("BankLand") == 4) s = "A006"; else s = "A004";
            file.WriteLine("Sign.Version : " + s + " (" + rsBank.GetLong("BankLand").ToString() + ")");
            if (rsBank.GetLong("KeyLen") == 131072) s = "E002"; else s = "E001";
            file.WriteLine("Encr.Version : " + s + " (" + rsBank.GetLong("KeyLen").ToString() + ")");

          } else {
            file.WriteLine("Benutzerkenn : " + rsBank.GetValue("Benutzerkennung"));
            if (medium == HbMedium.Chipkarte) s = "Chipkarte";
            else if (modus == HbSecModus.PIN) s = "PIN";
            else {
              s = "Datei";
              file.WriteLine("Datei        : " + BralaLia.GetFullPath(rsBank.GetValue("SicherheitsDatei")));
              if (rsBank.GetLong("KeyLen") == 0)
                file.WriteLine("Schlüsselläng: 768 (0)");
              else
                file.WriteLine("Schlüssellänge:" + rsBank.GetLong("KeyLen").ToString());
            }
            file.WriteLine("Medium       : " + s);
            file.WriteLine("Modus        : " + KontoEditZugang.MediumName(modus, medium));
            file.WriteLine("URL          : " + rsBank.GetValue("Kommunikationsadresse"));
            file.WriteLine("UPD-Version  : " + rsBank.GetLong("UPDVersion").ToString());
            file.WriteLine("Kunden-ID    : " + rsBank.GetValue("KundenID"));
            file.WriteLine("TAN-Verfahren: " + rsBank.GetValue("TANVerfahren"));
            file.WriteLine("    erlaubt  : " + rsBank.GetValue("TANVerfErlaubt"));
          }
          // Only the length of the stored PIN is written, as asterisks.
          file.WriteLine("PIN-Vorgabe  : " + new string('*', rsBank.GetValue("PIN").Length));
          file.WriteLine("Bank-Flags   : " + rsBank.GetLong("Flags").ToString());
          SupportInfoGVs(konto, file, modus);
        } else {
          file.WriteLine(" FEHLER: Bank nicht gefunden!");
        }
      } else {
        file.WriteLine(" keine Bank zugeordnet");
      }
    }

    /// <summary>
    /// Lists permitted business transactions, but only for the four account types compared exactly
    /// here. EBICS orders and HBCI entries are both split on '+'. HBCI entries of four characters
    /// or fewer are skipped, and longer ones are looked up by their first five characters. The
    /// bank-parameter section follows only for the HBCI branch.
    /// </summary>
    private void SupportInfoGVs(KontoDaten konto, StreamWriter file, HbSecModus modus) {
      if (konto.KontoTyp == mibelixKontoTyp.mibelixOnlineKonto | konto.KontoTyp == mibelixKontoTyp.mibelixOnlineDepotkonto | konto.KontoTyp == mibelixKontoTyp.mibelixDepotKonto | konto.KontoTyp == mibelixKontoTyp.EbicsKonto) {
        file.WriteLine();
        file.WriteLine("______________________________________");
        file.WriteLine("Erlaubte Geschäftsvorfälle für dieses Konto (vom Institut für das Konto freigeschaltet):");

        file.WriteLine("  Nur diese erlaubt = " + konto.NurErlaubteGVs.ToString());
        string[] vals;
        if (modus == HbSecModus.EBICS_OTA) {
          vals = konto.EbicsOrders.Split('+');
          for (int i = 0; i < vals.Length; i++) {
            file.WriteLine(vals[i] + "  " + clsEbics.EbicsOrderText(vals[i]));
          }
        } else {
          vals = konto.GVs.Split('+');
          for (int i = 0; i < vals.Length; i++) {
            if (vals[i].Length > 4)
              file.WriteLine(vals[i] + "  " + HbciSegmente.GetSegmentText(vals[i].Substring(0, 5)));
          }

          SupportInfoBpd(konto, file);
        }
      }
    }

    /// <summary>
    /// Loads the bank parameters for the account's bank code and HBCI version from PathAppData. It
    /// prints general data and then segment details only for transactions the parameters allow.
    /// Hash value "0" and "1" get a label, and other values are printed unchanged. On a failed load
    /// it writes an error line and whatever BankName holds.
    /// </summary>
    private void SupportInfoBpd(KontoDaten konto, StreamWriter file) {
      file.WriteLine();
      file.WriteLine("______________________________________");
      file.WriteLine("Bankparameter");
      file.WriteLine("BLZ Bank     : " + konto.BLZ_Bank);
      string s;
      MibelixBPD bpd = new MibelixBPD();
      if (bpd.Load(konto.BLZ_Bank, konto.HBCIVersion, Global.PathAppData, true, false)) {
        file.WriteLine("BPD Bankname : " + bpd.BankName);
        file.WriteLine("unterstützte HBCI-Versionen: " + bpd.GetValue("HIBPA", Elements.HBCIVersionen));
        file.WriteLine("Unterstütze Sicherheitsverfahren: " + bpd.SicherheitsVerfahren.VerfahrenString);
        file.WriteLine();
        file.WriteLine("Erlaubte Geschäftsvorfälle laut Bankparameter:");
        file.WriteLine("    (alle Aufträge, die das Institut generell unterstützt, aber ggf. für das Konto nicht freigeschaltet sind)");
        file.WriteLine();
        for (int i = 0; i < bpd.GVs.GVs.Count; i++) {
          if (bpd.GVs.GVs[i].Kennung.Length > 4)
            file.WriteLine(bpd.GVs.GVs[i].Kennung + "  " + bpd.GVs.GVs[i].Text);
        }

        file.WriteLine();
        if (bpd.GVs.IsAllowed("HKKAZ")) file.WriteLine("Umsätze        : Tage gespeichert: " + bpd.GetValue("HIKAZS", Elements.Seg3, SubElements.UmsKontoTage));
        if (bpd.GVs.IsAllowed("HKCDE")) {
          file.WriteLine("SEPA-Dauerauftr: Max Vorlaufzeit: " + bpd.GetValue("HICDES", Elements.Seg3, SubElements.VorlaufeinreichungMax));
          file.WriteLine("               : Turnus Monate:   " + bpd.GetValue("HICDES", Elements.Seg3, SubElements.TurnusMonat));
          file.WriteLine("               : Tage im Monat:   " + bpd.GetValue("HICDES", Elements.Seg3, SubElements.AusfuehrungstagMonat));
          file.WriteLine("               : Turnus Wochen:   " + bpd.GetValue("HICDES", Elements.Seg3, SubElements.TurnusWoche));
        }
        if (bpd.GVs.IsAllowed("HKDSE")) {
          file.WriteLine("SEPA-EinzelLast: Min Vorlauf RCUR: " + bpd.GetValue("HIDSES", Elements.Seg3, SubElements.VorlaufCOR1));
          file.WriteLine("               : Max Vorlauf RCUR: " + bpd.GetValue("HIDSES", Elements.Seg3, SubElements.VorlaufeinreichungMax));
          file.WriteLine("               : Min Vorlauf FRST: " + bpd.GetValue("HIDSES", Elements.Seg3, SubElements.VorlaufCOR));
          file.WriteLine("               : Descriptor      : " + bpd.GetValue("HIDSES", Elements.Seg3, SubElements.SepaDescriptors));
        }
        if (bpd.GVs.IsAllowed("HKDME")) {
          file.WriteLine("SEPA-SammelLast: Min Vorlauf RCUR : " + bpd.GetValue("HIDMES", Elements.Seg3, SubElements.VorlaufCOR1));
          file.WriteLine("               : Max Vorlauf RCUR : " + bpd.GetValue("HIDMES", Elements.Seg3, SubElements.VorlaufeinreichungMax));
          file.WriteLine("               : Min Vorlauf FRST : " + bpd.GetValue("HIDMES", Elements.Seg3, SubElements.VorlaufCOR));
          file.WriteLine("               : Maximale Anzahl  : " + bpd.GetValue("HIDMES", Elements.Seg3, SubElements.AuftraegeMaximal));
          file.WriteLine("               : Einzelbuchung erl: " + bpd.GetValue("HIDMES", Elements.Seg3, SubElements.EinzelbuchungErlaubt));
        }
        file.WriteLine("SEPA-Überweisung : Descriptor SPA : " + bpd.PainDescriptor.GetNewestGut);
        file.WriteLine("SEPA-Lastschrift : Descriptor SPA : " + bpd.PainDescriptor.GetNewestLast);
        if (bpd.GVs.IsAllowed("HKIPZ")) file.WriteLine("SEPA-InstantPay: Descriptor       : " + bpd.GetValue("HIIPZS", Elements.Seg3, SubElements.SepaDescriptors));

        file.WriteLine();
        file.WriteLine("______________________________________");
        file.WriteLine("TAN-Verfahren:");
        file.WriteLine("Einschritt zulässig: " + bpd.GetValue("HITANS", Elements.Seg3, SubElements.EinschrittZulaessig));
        s = bpd.GetValue("HITANS", Elements.Seg3, SubElements.HashwertVerfahren);
        if (s == "0") s = " 0 = kein"; else if (s == "1") s = " 1 = RIPEMD-160";
        file.WriteLine("Hashwert-Verfahren: " + s);
        if (bpd.TANVerfahren.Count == 0)
          file.WriteLine("kein 2-Schritt-Verfahren unterstützt");
        else {
          for (int i = 0; i < bpd.TANVerfahren.Count; i++) {
            file.WriteLine(bpd.TANVerfahren[i].Verfahren + " " + bpd.TANVerfahren[i].Name);
            file.WriteLine("  ZKA: " + bpd.TANVerfahren[i].ZKAVerfahren + " / Text: " + bpd.TANVerfahren[i].Text);
            file.WriteLine("  TechID=" + bpd.TANVerfahren[i].TechID + " / TANBezErf=" + bpd.TANVerfahren[i].BezTANMediumErf.ToString() + " / Prozess: " + bpd.TANVerfahren[i].Prozess.ToString());
          }
        }
        file.WriteLine();
        file.WriteLine("______________________________________");
        file.WriteLine("Kontoauszug:");
        if (bpd.GVs.IsAllowed("HKKAU"))
          file.WriteLine("Übersicht (HKKAU): unterstützt");
        else
          file.WriteLine("Übersicht (HKKAU): nicht unterstützt");

        if (bpd.GVs.IsAllowed("HKEKA")) {
          file.WriteLine("Abruf (HKEKA): unterstützt");
          s = bpd.GetValue("HIEKAS", Elements.Seg3, SubElements.FormatAuszug);
          file.WriteLine("Formate:");
          // Formats are found by substring, so a value containing 1 and 2 prints "1-MT940" and
          // "2-ISO"; output order is always pdf, MT940, ISO.
          if (s.Contains("3"))
            file.WriteLine("3-pdf");
          if (s.Contains("1"))
            file.WriteLine("1-MT940");
          if (s.Contains("2"))
            file.WriteLine("2-ISO");
        } else
          file.WriteLine("Abruf (HKEKA): nicht unterstützt");
        file.WriteLine();
        file.WriteLine("______________________________________");
        file.WriteLine("VOP aktiv   : " + bpd.IsVopActive.ToString());
        file.WriteLine("VOP Aufträge: " + bpd.VopAuftraege);
        file.WriteLine();
      } else {
        file.WriteLine();
        file.WriteLine("FEHLER beim Laden der BPD");
        file.WriteLine(bpd.BankName);
      }
    }
    /// <summary>
    /// Runs only when the comm user is in acsDialogInit and has a non-empty BasisKonto. It clears
    /// Global.Comm.BasisKonto when no Konten row has that account number or when the table is
    /// empty.
    /// </summary>
    private static void CheckBasisKonto() {
      // prüfe, ob Basiskonto noch vorhanden, sonst lösche es

      bool bFound = false;
      if ((Global.Comm.User.State == mibelixCommState.acsDialogInit) && (Global.Comm.User.BasisKonto != "")) {
        RecordSet rs = new RecordSet("SELECT * FROM Konten", User.Db);
        if (!rs.EOF) {
          rs.MoveFirst();
          while (!rs.EOF) {
            if (rs.GetValue("KontoNummer") == Global.Comm.User.BasisKonto) {
              bFound = true;
              break;
            }
            rs.MoveNext();
          }
          if (!bFound) {
            Global.Comm.BasisKonto = "";
          }
        } else {
          Global.Comm.BasisKonto = "";
        }
        rs.Close();
      }
    }

    /// <summary>
    /// Copies the active account from User.AktivKonto, not the grid selection, to the clipboard;
    /// tabs in the holder name are removed.
    /// </summary>
    private void KontoCopy() {
      KontoDaten? kto = User.AktivKonto;
      if (kto != null) {
        string text = "Kontoname   : " + kto.KontoName + Environment.NewLine;
        text += "Kontonummer : " + kto.KontoNummer + Environment.NewLine;
        text += "Bankleitzahl: " + kto.BLZ_Konto + Environment.NewLine;
        text += "IBAN        : " + kto.IBAN + Environment.NewLine;
        text += "BIC         : " + kto.BIC + Environment.NewLine;
        text += "Kontoinhaber: " + kto.Inhaber.Replace('\t'.ToString(), "") + Environment.NewLine;
        MibelixProcs.SetClipboardText(text);
      }
    }

    private void EbicsAdmin(EbicsAdm modus, GridDaten? kto) {
      if (kto != null) {
        clsEbics.EbicsAdmin(modus, kto.BankID);
      }
    }

    /// <summary>
    /// The double-click handler gets the snapshot by the ID the grid passes, then opens the same
    /// editor as the toolbar.
    /// </summary>
    private void grdDaten_GridDblClicked(int Row, int ID) {
      GridDaten? kto = grdDaten.GetRowDataAsObject(ID) as GridDaten;
      if (kto != null) {
        EditKonto(kto);
      }
    }

    /// <summary>
    /// Builds the "Mehr" menu, without new, delete and edit, for the first selected row; nothing is
    /// shown when that row has no snapshot.
    /// </summary>
    private void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent) {
      int index = grdDaten.SelectedRows[0];
      GridDaten? kto = grdDaten.GetRowDataAsObject(index) as GridDaten;
      if (kto == null) return;

      MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
      zeigePopup(true, menu, kto);
    }

    private void tbUnten_PopupClick(string key) {
      PopupClick(key);
    }

    /// <summary>
    /// Handles a new pick in the position combobox after loading has finished. ID is the chosen
    /// item's value, a position or -1 for "inaktiv". The account's own Nr is written first, and
    /// then KontenResort shifts the others. For example, choosing "inaktiv" for Nr 2 of 4 stores -1
    /// and turns Nr 3 and 4 into 2 and 3.
    /// </summary>
    private void grdDaten_CBSelectionChanged(int row, int col, int ID) {
      if (mbLoaded) {
        if (col == COL_NUM) {
          int konto = grdDaten.GetRowData(row);
          int nrNeu = ID;

          RecordSet rs = new RecordSet();
          if (clsDb.SucheKontoByID(konto, rs)) {
            int nrAlt = rs.GetLong("Nr");
            if (nrAlt != nrNeu) {
              rs.SetLong("Nr", nrNeu);
              rs.Update();
              KontenResort(konto, nrNeu, nrAlt);
              zeigeDaten();
            }
            rs.Close();
          }
        }
      }
    }

    /// <summary>
    /// bMehr false adds new, delete and edit at the top for the grid menu. Online items are skipped
    /// for mibelixPayPalKonto and SscKonto accounts. EBICS_OTA offers either the key sync, when
    /// NeedSync is set, or refresh, bank keys and protocol. Other modes offer sync, parameters,
    /// bank data and, for chip-card media, the card change.
    /// </summary>
    private void zeigePopup(bool bMehr, MibelixContextMenu menu, GridDaten kto) {
      if (!bMehr) {
        menu.AddMenu("Neues Konto", "NeuKonto");
        menu.AddMenu("Konto löschen", "DelKonto", true);
        menu.AddMenu("Ändern", "Edit", true);
        menu.AddSeparator();
      }
      if (kto.Offline == false) {
        menu.AddMenu("Abruf (Konto-Abfrage)", "abruf");
        menu.AddSeparator();
      }
      if ((kto.KontoTyp != mibelixKontoTyp.mibelixPayPalKonto) && !kto.SscKonto) {
        if (kto.Modus == Mibelix.Banco.Procs.HbSecModus.EBICS_OTA) {
          menu.AddMenu("EBICS-Zusatzfunktionen", "ebicszusatz");
          menu.AddSeparator();
          if (kto.NeedSync) {
            menu.AddMenu("Online-Zugang nach Freischaltung durch Institut synchronisieren", "ebics-keysync");
            menu.AddSeparator();
          } else {
            menu.AddMenu("Online-Zugang aktualisieren", "ebics-sync");
            menu.AddSeparator();
            menu.AddMenu("Bankschlüssel aktualisieren", "ebics-keys");
            menu.AddSeparator();
            menu.AddMenu("Protokoll abrufen", "ebics-prot");
            menu.AddSeparator();
          }
        } else {
          menu.AddMenu("Synchronisierung", "sync");
          menu.AddSeparator();
          menu.AddMenu("Online-Zugang aktualisieren", "param");
          menu.AddSeparator();
          menu.AddMenu("Bankparameter abrufen", "bpd");
          menu.AddSeparator();
          if (kto.Medium == HbMedium.Chipkarte) {
            menu.AddMenu("Auf eine neue Chipkarte umstellen", "chip");
            menu.AddSeparator();
          }
        }
      }
      menu.AddMenu("Konto-Saldo auf 0,00 setzen", "null");
      menu.AddSeparator();
      if ((kto.KontoTyp & mibelixKontoTyp.mibelixDepotKonto) == mibelixKontoTyp.mibelixDepotKonto || kto.KontoTyp == mibelixKontoTyp.mibelixOfflineDepotKonto) {
        menu.AddMenu("Depot-Saldo-Verlauf ändern oder auf 0,00 setzen", "depotverlauf");
        menu.AddSeparator();
      }
      menu.AddMenu("Konten alphabetisch sortieren", "sort");
      menu.AddSeparator();
      menu.AddMenu("Konto-Daten in Zwischenablage kopieren", "copy");
      menu.AddSeparator();
      menu.AddMenu("Konto-Infos für Support", "SupportKonto");
      menu.AddSeparator();
      menu.AddMenu("Drucken", "Drucken");

      // The finished menu is assigned to the toolbar popup on both paths; grdDaten_Popup also
      // assigns it to the grid.
      tbUnten.SetContextMenu(menu.GetContextMenu);
    }

    /// <summary>
    /// Builds the full menu for the first selected row; nothing happens without a selection or
    /// snapshot.
    /// </summary>
    private void grdDaten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent) {
      // Konto
      if (grdDaten.SelectedRows.Count > 0) {
        int Row = grdDaten.SelectedRows[0];
        GridDaten? kto = grdDaten.GetRowDataAsObject(Row) as GridDaten;
        if (kto == null) return;

        MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
        zeigePopup(false, menu, kto);
        grdDaten.CtxMenu = menu.GetContextMenu;
      }
    }

    private void grdDaten_PopupClick(string key) {
      PopupClick(key);
    }
    /// <summary>
    /// After a confirmation that defaults to No, stores the text "0,00" as Saldo, then reloads the
    /// cache and the grid; a missing record changes nothing.
    /// </summary>
    private void KontoNull(GridDaten? kto) {
      if (kto != null) {
        if (BralaLia.MsgBox("Möchten Sie den Saldo des Kontos " + kto.KontoName + " auf 0,00 setzen?", "Saldo", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes) {
          RecordSet rs = new RecordSet();
          if (clsDb.SucheKontoByID(kto.KontoID, rs)) {
            rs.SetValue("Saldo", "0,00");
            rs.Update();
            rs.Close();
            User.FillKonten();
            zeigeDaten();
          }
          rs = null;
        }
      }
    }
    /// <summary>
    /// Opens the depot history dialog for the account; it does nothing without an account.
    /// </summary>
    private void DepotVerlauf(GridDaten? kto) {
      if (kto != null) {
        frmDepotVerlauf frm = new frmDepotVerlauf(kto.KontoID);
        frm.ShowDialog();
      }
    }
    /// <summary>
    /// Only the "konten" dock item is handled, with three menu keys for grid options, search and
    /// CSV export.
    /// </summary>
    private void Dock_MenuClick(string ItemKey, string MenuKey) {
      if (ItemKey == "konten") {
        if (MenuKey == "tabanpassen") {
          grdDaten.ZeigeOptions();
        } else
          if (MenuKey == "tabsuche") {
          grdDaten.Search();
        } else
          if (MenuKey == "tabexport") {
          grdDaten.ExportCSV(false);
        }
      }
    }

    /// <summary>
    /// Starts the chip-card change wizard for the account's bank with the user database and the
    /// main window.
    /// </summary>
    private void NeueChipkarte(GridDaten kto) {
      Hbci.Chip.MibelixNewChipcard card = new Hbci.Chip.MibelixNewChipcard();
      card.ShowWizard(User.Db, Global.MainWin, kto.BankID);
    }
  }
}
