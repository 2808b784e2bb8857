/*
 * Shows the contract table of a WPF page, edits one contract in the detail fields and writes it
 * back with insert, update and delete SQL. zeigeDaten loads every row into grdDaten and selects
 * one, which goes through grdDaten_GridClicked to zeigeDetails; zeigeDetails fills the fields and
 * records a CheckVertrag snapshot. CheckChanged compares the fields with that snapshot before the
 * selection changes or the fields are cleared, and offers to save. The shared state mbEdit and
 * mEditID decides whether Save updates the shown record or inserts a new one. ExportVVW splits all
 * rows into a contract CSV and an account CSV.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using Mibelix.Vvw.Classes;
using Mibelix.Banco.Vertraege;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;
using System.Linq;
using System.Windows.Navigation;
using EnumItemType = Mibelix.Vvw.Classes.MyEnums.EnumItemType;

namespace Mibelix.Banco.Exe.Pages
{
  /// <summary>
  /// Interaktionslogik für pagevertraege.xaml
  /// </summary>
  public partial class pageVertraege : MibelixPageBase
  {
    /// <summary>
    /// Set by zeigeDaten when at least one row was loaded; Loeschen does nothing while it is false.
    /// </summary>
    bool mbDataExist = false;
    /// <summary>
    /// True while the detail fields show an existing record, so Save updates row mEditID instead of
    /// inserting, and zeigeDaten reselects that record after a reload.
    /// </summary>
    bool mbEdit = false;
    int mEditID = 0;
    /// <summary>
    /// Grid row of the record being edited, used to rewrite that row after a save that did not
    /// reload the grid.
    /// </summary>
    int mEditRow = 0;
    /// <summary>
    /// Vertragsart names from clsVertragsart; a combo item's Tag is its index in this list, and
    /// that index is stored as ItemType.
    /// </summary>
    List<string> mlArt = new List<string>();
    /// <summary>
    /// Snapshot of the field values as last loaded or saved; CheckChanged compares the current
    /// fields with it to find unsaved edits.
    /// </summary>
    CheckVertrag CheckV = new CheckVertrag();

    //---------------------------------------------------------------------------------------------
    public pageVertraege()
    {
      Init();
    }


    //---------------------------------------------------------------------------------------------
    private void Init()
    {
      // Creates the XAML controls, which every step below uses.
      InitializeComponent();

      BralaLia.Serializer.DockBar("Vertraege", "daten").Height = 310;
      dock.Init(spDock, spHeader);
      // The keys given here (save, clear, delete, wiz, export, zusatz) are what tbDaten_Click,
      // tbUnten_Click and EnableToolBar switch on.
      tbDaten.Add("_Speichern", "save", "speichern", "Daten speichern");
      tbDaten.Add("_Leeren", "clear", "leeren", "Daten der Felder leeren");

      tbUnten.Add("_Löschen", "delete", "delete", "Markierte Einträge löschen");
      tbUnten.Add("_Umsätze durchsuchen", "wiz", "suche", "Umsätze nach Verträgen durchsuchen");
      tbUnten.Add("_Export nach VVW", "export", "export", "Die Verträge nach MIBELIX-VVW exportieren");
      tbUnten.AddPopup("_Mehr ...", "zusatz", "Klicken Sie hier für weitere Funktionen");

      grdDaten.Init(MibelixDataGrid.eModus.Vertraege);

      // Must be loaded before FillVertragsartCombo, which reads mlArt to set each item's Tag.
      mlArt = clsVertragsart.ArtItems();
      dtBuchung.DisplayDate = DateTime.Now;
      dtBuchung.SelectedDate = DateTime.Now;

      FillTurnusCombo();
      FillVertragsartCombo();

      gpVVW.Visibility = Visibility.Visible;
    }


    //-----------------------------------------------------------------------------------------------
    private void MibelixPageBase_Loaded(object sender, RoutedEventArgs e)
    {
      // Loading the data is done on Loaded, not in the constructor, so the grid is filled only
      // once the page is in place.
      zeigeDaten();
    }


    //-----------------------------------------------------------------------------------------------
    public override void Aktualisiere()
    {
    }


    //-----------------------------------------------------------------------------------------------
    public override void RefreshLayout()
    {
    }


    //-----------------------------------------------------------------------------------------------
    public override void Drucken()
    {
      // Tells the print dialog whether printing only the selected rows can be offered.
      bool bSel = false;
      if (grdDaten.SelectedRows.Count > 0)
        bSel = true;

      DruckOptionen dlg = clsDruck.WähleDruckBereich(DruckModus.ePortraitHoch, bSel, grdDaten, null);
      if (dlg.Result)
      {
        // The rights check comes after the dialog, so an unauthorised user still sees the dialog
        // but nothing is printed.
        if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.f00301_Ausdrucken))
        {
          string[] sSubtitle1 = new string[] { "Liste der Veträge" };
          string[] sSubtitle2 = new string[] { "Vertragsverwaltung" };
          string[] sFooter = clsDruck.GetFooter();
          string[] sMisc = new string[] { };

          grdDaten.Druck(dlg, sSubtitle2, sSubtitle1, sFooter, sMisc);
        }
      }
    }


    //-------------------------------------------------
    public override bool PageClosing()
    {
      return true;
    }


    //-----------------------------------------------------------------------------------------------
    public override void KontoChanged()
    {
      // Another account was chosen, so the table is reloaded and the first row or an empty form is
      // shown.
      zeigeDaten();
    }


    //---------------------------------------------------------------------------------------------
    private void FillTurnusCombo()
    {
      // The order of these entries is the index that GetTurnusAsLong and SelectTurnusCombo map to
      // and from a number of months.
      cboTurnus.Items.Add("einmalig");
      cboTurnus.Items.Add("jeden Monat");
      cboTurnus.Items.Add("jedes Quartal");
      cboTurnus.Items.Add("jeden 4. Monat");
      cboTurnus.Items.Add("jedes Halbjahr");
      cboTurnus.Items.Add("jedes Jahr");
      // Index 1, monthly, is the start value; ClearDetails resets to index 0 instead.
      cboTurnus.SelectedIndex = 1;
    }


    //---------------------------------------------------------------------------------------------
    private void FillVertragsartCombo()
    {
      // All item types sorted by name, so the combo lists them alphabetically and index 0 is the
      // first included name.
      EnumItemType[] allItems = Enum.GetValues(typeof(EnumItemType)).Cast<EnumItemType>().OrderBy(l => l.ToString()).ToArray();

      bool bVVW1 = clsVertragsart.IsVVW1Installed();
      bool bVVW2 = clsVertragsart.IsVVW2Installed();
      bool bVVW3 = clsVertragsart.IsVVW3Installed();

      // With none of the three installs found, the list is filtered as if the third were present.
      if (!bVVW1 && !bVVW2 && !bVVW3)
        bVVW3 = true;

      ComboBoxItem item = new ComboBoxItem();
      cboArt.Items.Clear();

      EnumItemType en;
      for (int i = 0; i < allItems.Length; i++)
      {
        // IncludeItem is given only the second and third flags and decides which types the
        // installs allow.
        if (!clsVertragsart.IncludeItem(((EnumItemType)allItems.GetValue(i)), bVVW2, bVVW3))
          continue;


        item = new ComboBoxItem();
        en = (EnumItemType)allItems.GetValue(i);
        // Content is the display text, Uid the enum name stored as Vertragsart, and Tag the mlArt
        // index stored as ItemType (-1 if the name is not in mlArt).
        item.Content = Mapping.mapItemTypeToString(en);
        item.Uid = en.ToString();
        item.Tag = mlArt.IndexOf(en.ToString());
        cboArt.Items.Add(item);
      }
    }


    //---------------------------------------------------------------------------------------------
    private void tbUnten_Click(string key)
    {
      switch (key)
      {
        case "delete":
          Loeschen();
          break;

        case "wiz":
          VertragLauf();
          break;

        case "export":
          ExportVVW();
          break;
      }
    }


    //---------------------------------------------------------------------------------------------
    private void grdDaten_GridClicked(int Row, int ID)
    {
      // Negative rows, such as a click outside the data rows, are ignored.
      if (Row < 0)
        return;

      // nochmal prüfen ob Änderung vorhanden ist
      if (mbEdit)
      {
        // CheckChanged returns false only when the user chose to save. Save(false) does not reload
        // the grid, so the record is read again by ID and only its row is refreshed.
        if (!CheckChanged())
        {
          using (RecordSet rs = new RecordSet("Select * from Vertraege where ID = " + mEditID.ToString(), User.Db))
          {
            rs.MoveFirst();
            if (!rs.EOF)
            {
              FillRow(mEditRow, rs); // alten Datensatz wieder reinschreiben
              // Rewriting the edited row does not move any rows, so the clicked row index is used
              // as is.
            }
          }
        }
      }

      // Loads the clicked record and moves mbEdit, mEditID and mEditRow to it.
      zeigeDetails(Row, ID);

      // The delete button follows the selection only when the user has accounts; otherwise its
      // state is left as it is.
      if (User.Konten.Count > 0)
      {
        if (grdDaten.SelectedRows.Count > 0)
          tbUnten.Button("delete").IsEnabled = true;
        else
          tbUnten.Button("delete").IsEnabled = false;
      }
    }


    //-----------------------------------------------------------------------------------------------
    bool CheckChanged()
    {
      // Every value is converted the same way as when the CheckVertrag snapshot was built, so
      // unchanged fields compare as equal.
      string Buchung = dtBuchung.SelectedDate.Value.ConvDate2Hbci();
      string Name = txtName.Text.Trim();
      double Betrag = MibelixProcs.BetragWert(txtBetrag.Text);
      string Vwz = txtVwz.Text.Trim();
      string Nummer = txtNummer.Text.Trim();
      string Notiz = txtNotiz.Text.Trim();
      int turnus = GetTurnusAsLong();
      int ItemType = GetArtAsLong();
      string Vertragsart = GetArtAsString();

      // Check returning false means at least one value differs from the snapshot.
      if (!CheckV.Check(Buchung, Name, Notiz, Betrag, Vwz, Nummer, turnus, ItemType, Vertragsart))
      {
        if (MessageBox.Show("Der Vertrag wurde geändert. Möchten Sie die Änderungen übernehmen?",
          "Änderungen vorhanden", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
          // Saves without reloading the grid; the false return tells grdDaten_GridClicked to
          // refresh the edited row itself.
          Save(false);
          return false;
        }
      }

      // Reached when nothing changed or the user declined to save; the edits are then dropped when
      // the fields are overwritten.
      return true;
    }


    //-----------------------------------------------------------------------------------------------
    private void zeigeDaten()
    {
      // Rows come in ID order, so grid row n holds the (n+1)-th lowest ID.
      using (RecordSet rs = new RecordSet("Select * from Vertraege order by ID", User.Db))
      {
        mbDataExist = false;
        int lRow = 0;
        grdDaten.Clear();

        // Starts from an empty snapshot; zeigeDetails sets a real one when a row gets selected.
        CheckV = new CheckVertrag();

        rs.MoveFirst();

        while (!rs.EOF)
        {
          grdDaten.Rows++;
          FillRow(lRow, rs);
          // The record ID is kept as row data so clicks, deletes and reselection work by ID and
          // not by position.
          grdDaten.SetRowData(lRow, rs.GetLong("ID"));
          lRow++;
          rs.MoveNext();
          mbDataExist = true;
        }

        grdDaten.SetItemSource(false);

        // While editing, the same record is selected again by ID; its fields are not reloaded, so
        // unsaved entries stay in the form.
        if (mbEdit)
        {
          grdDaten.SelectRowWithID(mEditID);
        }
        else if (lRow > 0)
        {
          EnableToolBar(true);
          grdDaten.Row = 0;
          // Calls the click handler directly so details and button states match a real click;
          // mbEdit is false here, so no change prompt appears.
          grdDaten_GridClicked(0, grdDaten.GetRowData(0));
        }
        else
          ClearDetails(true);
      }
    }


    //-----------------------------------------------------------------------------------------------
    private void FillRow(int Row, RecordSet rs)
    {
      grdDaten.SetText(Row, "Buchung", rs.GetValue("Buchung"));
      grdDaten.SetText(Row, "Turnus", rs.GetValue("Turnus"));
      // The stored ItemType number is turned into display text through its position in the enum,
      // not through the stored Vertragsart name.
      grdDaten.SetText(Row, "Vertragsart", GetVertragsart(rs.GetLong("ItemType")));
      grdDaten.SetText(Row, "Name", rs.GetValue("Name"));
      grdDaten.SetText(Row, "Verwendungszweck", rs.GetValue("Vwz"));
      grdDaten.SetText(Row, "Vertragsnummer", rs.GetValue("Vertragsnummer"));
      grdDaten.SetText(Row, "Notiz", rs.GetValue("Notiz"));

      // An empty amount is written as an empty cell and not passed on as is.
      if (!string.IsNullOrEmpty(rs.GetValue("Betrag")))
        grdDaten.SetText(Row, "Letzter Betrag", rs.GetValue("Betrag"));
      else
        grdDaten.SetText(Row, "Letzter Betrag", "");
    }


    //-----------------------------------------------------------------------------------------------
    private void zeigeDetails(int Row, int ID)
    {
      using (RecordSet rs = new RecordSet("Select * from Vertraege where ID = " + ID.ToString(), User.Db))
      {
        rs.MoveFirst();

        // Edit state changes only when the ID is found; otherwise editing ends and a warning is
        // shown.
        if (!rs.EOF)
        {
          mbEdit = true;
          mEditID = ID;
          mEditRow = Row;

          int turnus = rs.GetLong("Turnus");
          string ItemTypeString = rs.GetValue("Vertragsart");
          int ItemTypeLong = rs.GetLong("ItemType");

          dtBuchung.DisplayDate = rs.GetValue("Buchung").ConvHbci2Date();
          // DisplayDate is set first so the calendar opens on the same month as the chosen date.
          dtBuchung.SelectedDate = dtBuchung.DisplayDate;
          txtName.Text = rs.GetValue("Name");
          txtVwz.Text = rs.GetValue("Vwz");
          txtNummer.Text = rs.GetValue("Vertragsnummer");
          txtNotiz.Text = rs.GetValue("Notiz");

          // The amount is shown in display format; the snapshot below is built from this formatted
          // text so CheckChanged compares like with like.
          if (!string.IsNullOrEmpty(rs.GetValue("Betrag")))
            txtBetrag.Text = rs.GetValue("Betrag").FormatBetragOut();
          else
            txtBetrag.Text = "";

          SelectTurnusCombo(turnus);
          SetArtCombo(ItemTypeLong, ItemTypeString);

          // Must come after SetArtCombo, because the labels depend on the type that is now
          // selected.
          SetLabels();
          // Uses the stored Buchung string, while CheckChanged converts the picker date; both must
          // give the same text for an unchanged record.
          CheckV = new CheckVertrag(rs.GetValue("Buchung"), txtName.Text, txtNotiz.Text, MibelixProcs.BetragWert(txtBetrag.Text), txtVwz.Text, txtNummer.Text, turnus, ItemTypeLong, ItemTypeString);
        }
        else
        {
          mbEdit = false;
          mEditID = 0;
          MessageBox.Show("Der Vertrag wurde nicht gefunden!", "Details anzeigen", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
      }
    }


    //---------------------------------------------------------------------------------------------
    void SetLabels()
    {
      ComboBoxItem item = cboArt.SelectedItem as ComboBoxItem;
      // The type is mapped back from the display text, so Content has to stay a value that
      // Mapping.mapStringToItemType understands.
      EnumItemType art = Mapping.mapStringToItemType(item.Content.ToString());
      // For account types the three fields hold account data: Name holds the account number, Vwz
      // the bank and Notiz the IBAN, as ExportVVW also expects.
      if (IsKonto(art))
      {
        lblName.Text = "Kontonummer";
        lblVWZ.Text = "Kreditinstitut";
        lblNotiz.Text = "IBAN";
      }
      else
      {
        lblName.Text = "Name";
        lblVWZ.Text = "Verwendungszweck";
        lblNotiz.Text = "Notiz";
      }
    }


    //-----------------------------------------------------------------------------------------------
    private bool IsKonto(EnumItemType art)
    {
      // These eight types count as accounts: Plausi does not require an amount for them, SetLabels
      // relabels the fields and ExportVVW writes them to the account file.
      switch (art)
      {
        // nur für konto
        case EnumItemType.DailyMoneyDemandDraft:     // Festgeld-Überziehung entsprichtKontoinanspruchnahme
        case EnumItemType.DailyMoneyResidualDebt:    // Kontokorrent-Überziehung
        case EnumItemType.EmergencyLiquidityLoan:   // Kredit
        case EnumItemType.InstallmentCredit:        // Ratenkredit
        case EnumItemType.ShortTermFinancing:       // Zwischenfinanzierung
        case EnumItemType.TermMoneyDemandDraft:     // Festgeld-Überziehung
        case EnumItemType.VariablyInstallmentCredit: // Gleitzinsdarlehen
        case EnumItemType.Liability:               // Bankmäßige Verbindlichkeit
          return true;
        default:
          break;
      }

      return false;
    }


    //-----------------------------------------------------------------------------------------------
    private string GetVertragsart(int art)
    {
      // Treats art as a position in the enum's values, which Enum.GetValues orders by underlying
      // value; art 2 gives the display text of the third value, and a number at or past the count
      // is returned as its digits.
      Array allItems = Enum.GetValues(typeof(EnumItemType));
      if (art < allItems.Length)
        return Mapping.mapItemTypeToString(((EnumItemType)allItems.GetValue(art)));

      return art.ToString();
    }


    //-----------------------------------------------------------------------------------------------
    private string GetVertragsartAsEnum(int art)
    {
      // Same position lookup as GetVertragsart, but it returns the enum name instead of the
      // display text.
      Array allItems = Enum.GetValues(typeof(EnumItemType));
      if (art < allItems.Length)
        return allItems.GetValue(art).ToString();

      return art.ToString();
    }


    //-----------------------------------------------------------------------------------------------
    private void SetArtCombo(int ItemType, string Art)
    {
      // Matches the stored Vertragsart name against each item's Uid; with no match the previous
      // selection stays.
      foreach (ComboBoxItem item in cboArt.Items)
      {
        if (item.Uid.ToString() == Art)
        {
          cboArt.SelectedItem = item;
          break;
        }
      }
    }


    //-----------------------------------------------------------------------------------------------
    private int GetArtAsLong()
    {
      // Returns the item's Tag (its mlArt index), or 0 when nothing is selected or the Tag cannot
      // be parsed.
      int nArt = 0;
      ComboBoxItem item = cboArt.SelectedItem as ComboBoxItem;
      if (item != null)
        Int32.TryParse(item.Tag.ToString(), out nArt);

      return nArt;
    }


    //-----------------------------------------------------------------------------------------------
    private string GetArtAsString()
    {
      // Returns the enum name kept in Uid, or an empty string when nothing is selected.
      string s = "";
      ComboBoxItem item = cboArt.SelectedItem as ComboBoxItem;
      if (item != null)
        s = item.Uid;

      return s;
    }


    //-----------------------------------------------------------------------------------------------
    private int GetTurnusAsLong()
    {
      // Maps the combo index to months between bookings: index 2 (quarterly) gives 3 and index 5
      // (yearly) gives 12; 0 stands for a single booking and no selection gives 1.
      switch (cboTurnus.SelectedIndex)
      {
        case 0:
          return 0;
        case 1:
          return 1;
        case 2:
          return 3;
        case 3:
          return 4;
        case 4:
          return 6;
        case 5:
          return 12;
        default:
          break;
      }
      return 1;
    }


    //-----------------------------------------------------------------------------------------------
    private void SelectTurnusCombo(int turnus)
    {
      // Inverse of GetTurnusAsLong; any other value, e.g. 2, leaves the current selection
      // unchanged.
      switch (turnus)
      {
        case 0:
          cboTurnus.SelectedIndex = 0;
          break;
        case 1:
          cboTurnus.SelectedIndex = 1;
          break;
        case 3:
          cboTurnus.SelectedIndex = 2;
          break;
        case 4:
          cboTurnus.SelectedIndex = 3;
          break;
        case 6:
          cboTurnus.SelectedIndex = 4;
          break;
        case 12:
          cboTurnus.SelectedIndex = 5;
          break;
        default:
          break;
      }
    }


    //-----------------------------------------------------------------------------------------------
    private void PopupClick(string Key)
    {
      switch (Key)
      {
        case "print":
          Drucken();
          break;

        case "vertrag":
          VertragLauf();
          break;

        case "delete":
          Loeschen();
          break;

        case "csv":
          grdDaten.ExportCSV(false);
          break;
      }
    }


    //-----------------------------------------------------------------------------------------------
    private void zeigePopup(bool bMehr, MibelixContextMenu menu)
    {
      bool sel = false;
      if (grdDaten.SelectedRows.Count > 0)
        sel = true;

      // Delete is offered as enabled only while rows are selected; the menu is rebuilt at every
      // popup, so this follows the current selection.
      menu.AddMenu("Löschen", "delete", sel);
      menu.AddMenu("Tabelle als csv exportieren", "csv");
      menu.AddMenu("Drucken", "print");
    }


    //-------------------------------------------------
    private void Image_MouseDown(object sender, MouseButtonEventArgs e)
    {
      MessageBox.Show("Tragen Sie hier die Daten eines Vertrags ein.");
    }


    //-----------------------------------------------------------------------------------------------
    private void Loeschen()
    {
      // Without loaded data nothing happens at all, not even a reload.
      if (mbDataExist)
      {
        if (grdDaten.SelectedRows.Count > 0)
        {
          MessageBoxResult r;
          if (grdDaten.SelectedRows.Count == 1)
          {
            // The default button is No, so pressing Enter does not delete.
            r = MessageBox.Show("Möchten Sie diesen Eintrag wirklich löschen?", "Löschen",
                          MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
          }
          else
          {
            r = MessageBox.Show("Möchten Sie diese " + grdDaten.SelectedRows.Count.ToString() + " Einträge wirklich löschen?", "Löschen",
                          MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
          }

          if (r == MessageBoxResult.Yes)
          {
            // Each selected entry is deleted with its own DELETE statement on the integer the grid
            // gives for it.
            for (int i = 0; i < grdDaten.SelectedRows.Count; i++)
            {
              int iID = grdDaten.SelectedRows[i];
              User.Db.Execute("DELETE FROM Vertraege WHERE ID = " + iID.ToString());
            }
          }
        }
        // Editing ends and the table is reloaded even when nothing was deleted, so the form moves
        // to the first row or is cleared.
        mbEdit = false;
        zeigeDaten();
      }
    }


    //-----------------------------------------------------------------------------------------------
    void VertragLauf()
    {
      MibelixVertraege vertraege = new MibelixVertraege(User.Db, User.Konten, User.Kategorien, false);
      vertraege.ShowDialog();
      // The table is reloaded only if the dialog reports OK; any other result leaves the grid as
      // it is.
      if (vertraege.Result == "OK")
      {
        zeigeDaten();
      }
    }


    //-----------------------------------------------------------------------------------------------
    private void Save(bool bRefreshGrid = true)
    {
      // Plausi shows its own warning, so a failed check just ends the save.
      if (Plausi())
      {
        RecordSet rs = new RecordSet();
        if (mbEdit)
          rs.Open("SELECT * FROM Vertraege WHERE ID = " + mEditID.ToString(), User.Db);
        else
        {
          // An ID of 0 is queried to open the table for AddNew; the new ID is one above the
          // highest found by clsDb.FindLastID.
          rs.Open("SELECT * FROM Vertraege WHERE ID = 0", User.Db);
          rs.AddNew();
          rs.SetLong("ID", clsDb.FindLastID("Vertraege") + 1);
        }
        rs.SetValue("Buchung", dtBuchung.SelectedDate.Value.ConvDate2Hbci());
        rs.SetValue("Name", txtName.Text.Trim());
        // The amount is stored as the trimmed text typed in, not as a parsed number.
        rs.SetValue("Betrag", txtBetrag.Text.Trim());
        rs.SetValue("Vwz", txtVwz.Text.Trim());
        rs.SetValue("Vertragsnummer", txtNummer.Text.Trim());
        rs.SetValue("Notiz", txtNotiz.Text.Trim());
        rs.SetLong("Turnus", GetTurnusAsLong());
        rs.SetLong("ItemType", GetArtAsLong());
        rs.SetValue("Vertragsart", GetArtAsString());

        // The values are read back before Update so the new snapshot below uses the stored Turnus
        // and type values.
        int turnus = rs.GetLong("Turnus");
        string Vertragsart = rs.GetValue("Vertragsart");
        int ItemType = rs.GetLong("ItemType");

        rs.Update();
        rs.Close();
        
        // Without a refresh the fields are cleared; grdDaten_GridClicked then rewrites the grid
        // row and loads the clicked record.
        if (!bRefreshGrid)
        {
          Leeren(false);
        }
        else
        {
          zeigeDaten();
          // After a reload a new record leaves an empty form, while an edited record stays shown
          // and gets a new snapshot, so it no longer counts as changed.
          if (!mbEdit)
            Leeren(false);
          else
          {
            CheckV = new CheckVertrag(dtBuchung.SelectedDate.Value.ConvDate2Hbci(), txtName.Text, txtNotiz.Text, MibelixProcs.BetragWert(txtBetrag.Text), txtVwz.Text, txtNummer.Text, turnus, ItemType, Vertragsart);
          }
        }
      }
    }


    //-----------------------------------------------------------------------------------------------
    private bool Plausi()
    {
      // A name is required for every type; an amount only for types that are not accounts.
      if (string.IsNullOrEmpty(txtName.Text.Trim()))
      {
        MessageBox.Show("Bitte geben Sie einen gültigen Namen ein.", "Vertragsdaten speichern", MessageBoxButton.OK, MessageBoxImage.Warning);
        return false;
      }
      else
      {
        // Parses the selected enum name; IsKonto then decides whether the amount can be left
        // empty.
        EnumItemType art = (EnumItemType)Enum.Parse(typeof(EnumItemType), GetArtAsString());
        if (!IsKonto(art))
        {
          if (string.IsNullOrEmpty(txtBetrag.Text.Trim()))
          {
            MessageBox.Show("Bitte geben Sie einen gültigen Betrag ein.", "Vertragsdaten speichern", MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
          }
        }
      }
      return true;
    }


    //-----------------------------------------------------------------------------------------------
    private void Leeren(bool bCheck = true)
    {
      // With bCheck the user is asked about unsaved edits before the fields are cleared.
      if (bCheck)
        CheckChanged();

      // Does not reset mbEdit; callers that start a new record, such as tbDaten_Click, reset it
      // themselves.
      ClearDetails(false);
      // Row -1 removes the grid selection so no record looks selected while the form is empty.
      grdDaten.Row = -1;
      txtName.Focus();
    }


    //-----------------------------------------------------------------------------------------------
    private void ClearDetails(bool bToolBar = false)
    {
      dtBuchung.DisplayDate = DateTime.Now;
      dtBuchung.SelectedDate = DateTime.Now;
      // Resets to index 0 (single booking), not to the monthly default set when the combo is
      // filled.
      cboTurnus.SelectedIndex = 0;
      txtBetrag.Text = "";
      cboArt.SelectedIndex = 0;
      txtName.Text = "";
      txtVwz.Text = "";
      txtNotiz.Text = "";
      txtNummer.Text = "";

      // Only callers that found no data disable the toolbar; a plain clear leaves it enabled.
      if (bToolBar)
        EnableToolBar(false);
    }


    //-----------------------------------------------------------------------------------------------
    private void EnableToolBar(bool enb)
    {
      tbUnten.Button("delete").IsEnabled = enb;
      tbUnten.Button("export").IsEnabled = enb;
      tbUnten.Button("zusatz").IsEnabled = enb;
      tbDaten.Button("clear").IsEnabled = enb;
    }


    //-----------------------------------------------------------------------------------------------
    private void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
    {
      MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
      zeigePopup(true, menu);
      tbUnten.SetContextMenu(menu.GetContextMenu);
    }


    //-----------------------------------------------------------------------------------------------
    private void tbUnten_PopupClick(string key)
    {
      PopupClick(key);
    }


    //-----------------------------------------------------------------------------------------------
    private void tbDaten_Click(string key)
    {
      switch (key)
      {
        case "save":
          Save(true);
          break;

        case "clear":
          // The check runs while mbEdit is still set, so accepted changes update the old record;
          // only then are the edit state and ID reset so the next save inserts.
          Leeren(true);
          mbEdit = false;
          mEditID = 0;
          break;
        default:
          break;
      }
    }


    //-----------------------------------------------------------------------------------------------
    private void grdDaten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
    {
      MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
      zeigePopup(false, menu);
      grdDaten.CtxMenu = menu.GetContextMenu;
    }


    //-----------------------------------------------------------------------------------------------
    private void grdDaten_PopupClick(string key)
    {
      PopupClick(key);
    }


    //-----------------------------------------------------------------------------------------------
    private void dock_MenuClick(string ItemKey, string MenuKey)
    {
      // Menu keys from the dock bar: change the table columns, search in the grid, or export the
      // grid as CSV.
      if (MenuKey == "tabanpassen")
        grdDaten.ZeigeOptions(true);
      else if (MenuKey == "tabsuche")
        grdDaten.Search();
      else if (MenuKey == "tabexport")
        grdDaten.ExportCSV(false);
    }


    //-----------------------------------------------------------------------------------------------
    private void ExportVVW()
    {
      bool bVVW = true;
      // Stops the export when the install check fails; bVVW also decides whether the restart hint
      // is added to the message.
      if (!IsVVWInstalled(ref bVVW))
        return;

      // Both CSV files go into a subfolder of the common application data folder, which is created
      // if missing; earlier files with the same names are overwritten.
      string sFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\GalbeTra";

      if (!Directory.Exists(sFolder))
        Directory.CreateDirectory(sFolder);

      string fileUmsaetze = sFolder + "\\vvw_umsaetze.csv";
      string fileKonten = sFolder + "\\vvw_konten.csv";

      int iKonten = 0;
      int iVertraege = 0;

      StreamWriter vtraege = new StreamWriter(fileUmsaetze);
      StreamWriter konten = new StreamWriter(fileKonten);

      // Semicolon-separated header; each data line below has the same nine fields in this order.
      vtraege.WriteLine("Buchung;Turnus;ItemType;Vertragsart;Vertragsnummer;Name;Verwendungszweck;Notiz;Betrag");
      // The account file keeps the same column count as the contract file. Kontonummer,
      // Kreditinstitut and IBAN are filled from Name, Vwz and Notiz, because for account
      // types those fields hold the account data.
      konten.WriteLine("Buchung;Turnus;ItemType;Vertragsart;Vertragsnummer;Kontonummer;Kreditinstitut;IBAN;Betrag");

      using (RecordSet rs = new RecordSet("Select * from Vertraege order by ID", User.Db))
      {
        rs.MoveFirst();

        string sData = "";

        while (!rs.EOF)
        {
          // Buchung is converted from its stored form into a date string for the file.
          sData = rs.GetValue("Buchung").ConvHbci2DateString() + ";";
          sData += rs.GetLong("Turnus").ToString() + ";";
          sData += rs.GetValue("ItemType") + ";";
          sData += rs.GetValue("Vertragsart") + ";";

          // The stored enum name decides the target file; a value that is not an enum name makes
          // Enum.Parse throw.
          EnumItemType eType = (EnumItemType)Enum.Parse(typeof(EnumItemType), rs.GetValue("Vertragsart"));

          if (IsKonto(eType))
          {
            // The account file has no contract number, so this field stays empty to keep the
            // column count.
            sData += ";"; // für die Vertragsnummer
            sData += rs.GetValue("Name") + ";";
            sData += rs.GetValue("Vwz") + ";";
            sData += rs.GetValue("Notiz") + ";";
            // Minus signs are removed, so the amount is written without its sign before
            // FormatBetrag formats it.
            sData += rs.GetValue("Betrag").Replace("-","").FormatBetrag();
            konten.WriteLine(sData);
            iKonten++;
          }
          else
          {
            sData += rs.GetValue("Vertragsnummer") + ";";
            sData += rs.GetValue("Name") + ";";
            sData += rs.GetValue("Vwz") + ";";
            sData += rs.GetValue("Notiz") + ";";
            sData += rs.GetValue("Betrag").Replace("-","").FormatBetrag();
            vtraege.WriteLine(sData);
            iVertraege++;
          }
          
          rs.MoveNext();
        }
      }

      // Both writers are closed before the account file may be deleted, since an open file cannot
      // be deleted.
      konten.Close();
      vtraege.Close();

      // An account file without data lines is removed; the contract file is kept even with no
      // contracts.
      if (iKonten < 1)
        File.Delete(fileKonten);

      string message;

      // Builds the count message with singular or plural, e.g. 3 contracts and 1 account give "Es
      // wurden 3 Verträge und einen Konto exportiert."
      if (iVertraege == 1)
        message = "Es wurde 1 Vertrag";
      else
        message = "Es wurden " + iVertraege.ToString() + " Verträge";

      if (iKonten == 1)
        message = message + " und einen Konto";
      else if (iKonten > 1)
        message = message + " und " + iKonten.ToString() + " Konten";

      message = message + " exportiert.";
      if (bVVW)
        message = message + "\r\nWenn Sie MIBELIX-VVW neu starten, werden die Daten automatisch importiert.";

      MessageBox.Show(message, "Verträge exportieren", MessageBoxButton.OK, MessageBoxImage.Information);
    }


    //-----------------------------------------------------------------------------------------------
    private bool IsVVWInstalled(ref bool bVVW)
    {
      bool b1 = clsVertragsart.IsVVW1Installed();
      bool b2 = clsVertragsart.IsVVW2Installed();
      bool b3 = clsVertragsart.IsVVW3Installed();

      // Returns true if the passed flag or the second or third install check is true.
      return bVVW | b2 | b3;
    }


    //-----------------------------------------------------------------------------------------------
    private bool IsVVWInstalled()
    {
      // Opens the 32-bit view of HKLM and checks only whether the subkey exists; none of its
      // values are read.
      RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
      using (RegistryKey appkey = hklm.OpenSubKey(@"SOFTWARE\WOW6432Node\MIBELIX AG\MIBELIX-VVW\Path\"))
      {
        if (appkey == null)
        {
          return false;
        }

        return true;
      }
    }


    //-----------------------------------------------------------------------------------------------
    private bool IsVVWRunning()
    {
      return false;
    }


    //-----------------------------------------------------------------------------------------------
    private void txtBetrag_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      // DoPreviewKeyDown gets the key first; if it returns true the key is consumed and the number
      // check is skipped.
      if (clsBudget.DoPreviewKeyDown(sender, e))
      {
        e.Handled = true;
      }
      else
      {
        MibelixTextBox box = (MibelixTextBox)sender;
        // A true result from CheckIsNumber marks the key as handled, which blocks it from the text
        // box.
        e.Handled = clsBudget.CheckIsNumber(box.Text, e.Key, e, true);
      }
    }


    //--------------------------------------------------------------------------------
    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
      // Starts the link's absolute URI as a new process and marks the event handled so the page
      // does not navigate itself.
      Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
      e.Handled = true;
    }


    //-----------------------------------------------------------------------------------------------
    private void dtBuchung_LostFocus(object sender, RoutedEventArgs e)
    {
      try
      {
        // An empty date is replaced with today, because CheckChanged and Save read
        // SelectedDate.Value, which throws when there is no date.
        if (!dtBuchung.SelectedDate.HasValue)
          dtBuchung.SelectedDate = DateTime.Now;
      }
      catch
      {
        // If reading or setting the date throws, the field falls back to today as well.
        dtBuchung.SelectedDate = DateTime.Now;
      }
    }
  }
}
