/*
 * Runs the automatic budget analysis and turns its result into proposed plan entries. OnLoad calls
 * Budgetlauf, which builds a NUL-separated request from the category tree, date range,
 * Global.Bereich and account IDs and hands it to BraneRel. It then fills grdVorschau with one row
 * for each category whose total is not blank, inserting any missing parent categories through
 * AddParentToGridIfNeeded. GetBudgetValue picks a rhythm, amount and first date for each of those
 * rows. Plausi calls Save, which clears or keeps the Typ 0 rows in Planung depending on cboLauf,
 * writes every checked grid row as a Planung record and stores Global.KontoIDs. Save needs the
 * Budget field and grid filled by OnLoad.
 */
using Mibelix.Banco.Auswertung;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Wizard;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Mibelix.Banco.Budgetlauf
{
  public partial class Vorschau
  {
    #region Attributte
    /// <summary>
    /// Holds the BraneRel from the last run. Save passes it to GetIndividuell for rows whose rhythm
    /// is irregular (Turnus 999).
    /// </summary>
    BraneRel Budget;
    /// <summary>
    /// Category IDs already shown in grdVorschau. AddParentToGridIfNeeded checks it so a parent is
    /// never inserted twice, and OnLoad resets it.
    /// </summary>
    List<int> lRowData = new List<int>();
    /// <summary>
    /// Indent source: outline level n takes the first n*3 characters, so level 1 is three spaces
    /// and level 2 adds three dashes.
    /// </summary>
    string sLeer = "   -----------------------------";
    #endregion

    #region Konstruktoren und Destruktor
    public Vorschau()
    {
      InitializeComponent();
    }
    #endregion

    #region Public - Funktionen
    public Grid GetGrid()
    {
      return grd;
    }
    #endregion

    #region Public Override - Funktionen
    public override bool Plausi()
    {
      Save();
      return true;
    }
    public override bool OnLoad()
    {
      lRowData = new List<int>();
      return Budgetlauf();
    }
    #endregion

    #region Private - Funktionen
    /// <summary>
    /// Returns false and shows a message when BraneRel finds nothing or anything throws. On success
    /// the grid is rebuilt from scratch.
    /// </summary>
    private bool Budgetlauf()
    {
      try
      {
        List<string> arrAuswahl = new List<string>();
        List<string> arrLevel = new List<string>();
        string[] arrAuswerung = new string[7];
        DateTime dtErstmalig = DateTime.Now;
        DateTime dtLetztmalig = DateTime.Now;
        string sKontoID = "";
        string sAuswahl = "";
        string sLevel = "";
        int level = 0;

        // Top-level categories other than ID -2 get level "0". AddChildren appends their
        // descendants depth-first, so position k in arrAuswahl and arrLevel describes the same
        // category.
        foreach (var i in Global.Kats.Items)
        {
          if (i.ID == -2) continue;
          arrAuswahl.Add(i.ID.ToString());
          arrLevel.Add("0");
          if (i.Childs.Count > 0)
          {
            level = AddChildren(i, ref arrAuswahl, ref arrLevel, 0, level++);
          }
        }

        /*
         * StdMsg[0] = 'KatID'
         * StdMsg[1] = 'Sollseite (0 = Haben/Einnahmen, 1 = Soll/Ausgaben, 2 = beides)
         * StdMsg[2] = 'Zstndklasse (0Buchhaltung, 1 = Finanzstatus, 2 = beides)
         * StdMsg[3] = 'Gruppen: 0 = Datum, 1 = Monat, 2 = Jahr
         * StdMsg[4] = 'Von
         * StdMsg[5] = 'Bis
         * StdMsg[6] = 'Zuordnungstexte (0 / 1)
        */
        arrAuswerung[0] = "";
        // Following the table above: Haben side, both status classes, grouping by month, the
        // Von/Bis range, and no assignment texts.
        arrAuswerung[1] = "0";
        arrAuswerung[2] = "2";
        arrAuswerung[3] = "1";
        arrAuswerung[4] = MibelixProcs.ConvDate2String(Global.Von);
        arrAuswerung[5] = MibelixProcs.ConvDate2String(Global.Bis);
        arrAuswerung[6] = "false";
        sAuswahl = string.Join("\t", arrAuswahl);
        sLevel = string.Join("\t", arrLevel);

        using (RecordSet rs = new RecordSet("Select * from Daten where Typ = 0", Global.Db))
        {
          sKontoID = "";
          rs.MoveFirst();
          if (!rs.EOF)
          {
            sKontoID = rs.GetValue("Daten");
          }
          // With no stored selection, every account in Global.Konten is sent. The level variable
          // is reused here as the array index.
          if (string.IsNullOrEmpty(sKontoID))
          {
            string[] kontoIDs = new string[Global.Konten.Count];
            level = 0;
            foreach (var k in Global.Konten.Items)
            {
              kontoIDs[level++] = k.KontoID.ToString();
            }
            sKontoID = string.Join(";", kontoIDs);
          }
        }

        // Request for BraneRel: the seven settings, the category IDs, their levels,
        // Global.Bereich, the account IDs and a trailing blank field. The fields are separated by
        // NUL characters and must stay in this fixed order.
        string sStdMsg = string.Join("\0", arrAuswerung) + "\0" + sAuswahl + "\0" + sLevel + "\0" + Global.Bereich + "\0" + sKontoID + "\0 \0";

        Budget = new BraneRel(sStdMsg, true, Global.Db, Global.Konten);
        bool result = Budget.Result;
        AuswData Data = Budget.AuswertungData;
        Budget.Close();

        if (result)
        {
          int newRow = 0;
          int rowData = 0;
          int outline = 0;
          string leerstring = "";

          grdVorschau.Clear();
          // Skips the first grid row and the last two rows of the analysis data.
          for (int i = 1; i < Data.cData.Rows.Count - 2; i++)
          {
            // Only rows with a RowKey of 0 or more and a non-blank last column (the total) become
            // preview rows.
            if (Data.cData.Rows[i].RowKey > -1)
            {
              if (Data.Data(i, Data.cData.Columns - 1).Trim() != "")
              {
                rowData = Data.cData.Rows[i].RowData;
                lRowData.Add(rowData);
                outline = Data.cData.Rows[i].Outlinelevel;
                if (outline > 0)
                {
                  // Missing ancestors are added before the child row so that the tree reads
                  // top-down.
                  AddParentToGridIfNeeded(rowData, outline);
                  // For example, outline 2 prefixes the first six characters of sLeer.
                  leerstring = sLeer.Substring(0, outline * 3); 
                }
                else
                  leerstring = "";

                newRow = grdVorschau.Rows;
                grdVorschau.Rows++;
                grdVorschau.SetText(newRow, 0, "true");
                grdVorschau.SetText(newRow, 1, leerstring + Data.Data(i, 0));
                grdVorschau.SetRowData(newRow, rowData);
                // Fills columns 2 to 4 (rhythm item, amount, first date). Its false result for a
                // row without values is ignored, leaving those cells as they are.
                GetBudgetValue(Data, i, Global.Von, newRow);
              }
              
            }
          }
          grdVorschau.SetItemSource(false);
        }
        else
        {
          MessageBox.Show("Es wurden keine kategorisierten Umsätze für den gewählten Bereich gefunden.", "Budgetlauf", MessageBoxButton.OK, MessageBoxImage.Warning);
          return false;
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show("Ein fehler ist aufgetreten!\r\n" + ex.ToString(), "Budgetlauf", MessageBoxButton.OK, MessageBoxImage.Error);
        return false;
      }
      return true;
    }
    /// <summary>
    /// Climbs ParentID links from KatID until it reaches 0, lowering Outline by one per step and
    /// collecting ancestors not yet in lRowData. It then adds them in reverse, top-most first.
    /// Example: a child at outline 2 with uncollected parent P and grandparent G yields lKats [P,
    /// G] and lOutln [1, 0]. G is added unindented, then P with three spaces. Each added row gets
    /// combo item 0 and no amount.
    /// </summary>
    public void AddParentToGridIfNeeded(int KatID, int Outline)
    {
      if (Global.Kats.ItemById(KatID).ParentID == 0) return;
      int newRow = 0;
      bool bContinue = true;
      List<int> lKats = new List<int>();
      List<int> lOutln = new List<int>();
      int id = KatID;
      while (bContinue)
      {
        if (Global.Kats.ItemById(id) == null) return;
        id = Global.Kats.ItemById(id).ParentID;
        if (id == 0)
          break;
        // Parent der untersten Kategorie
        Outline--;
        // schauen ob die parentKat schon im Grid ist
        if (lRowData.IndexOf(id) < 0)
        {
          lKats.Add(id);
          lOutln.Add(Outline);
        }
      }
      string leerstring = "";
      for (int i = lKats.Count - 1; i > -1; i--)
      {
        lRowData.Add(lKats[i]);
        newRow = grdVorschau.Rows;
        grdVorschau.Rows++;
        leerstring = sLeer.Substring(0, lOutln[i] * 3);
        grdVorschau.SetText(newRow, 0, "true");
        grdVorschau.SetText(newRow, 1, leerstring + Global.Kats.ItemById(lKats[i]).Name);
        grdVorschau.SetCBItems(newRow, 2, Global.CBItems, 0);
        grdVorschau.SetRowData(newRow, lKats[i]);
      }
    }
    /// <summary>
    /// Scans the month columns 1 to EndeSpalte-1, leaving out the total in the last column. It
    /// counts the non-blank cells, sums all amounts and keeps the first non-zero amount in Betrag1.
    /// If that first amount lies outside ±10% of the mean absolute amount, the row gets item 5 and
    /// the total. Otherwise the spacing Global.Bereiche / count picks the rhythm. Example with
    /// Bereiche 12: 12 values give 1 (monthly, sum/12), 4 give 3 (quarterly, sum/4), 2 give 6
    /// (half-yearly, sum/2) and 1 gives 12 (yearly, sum/1).
    /// </summary>
    private bool GetBudgetValue(AuswData BudgAusw, int row, DateTime von, int gridRow)
    {
      int count = 0;
      int Monat = -1;
      double Betrag = 0;
      double Betrag1 = 0;
      int startMonat = BudgAusw.dVon.Month - 1;
      int EndeSpalte = BudgAusw.cData.Columns - 1;
      double divider = 0;
      for (int i = 1; i < EndeSpalte; i++)
      {
        if (BudgAusw.Data(row, i).Trim() != "")
        {
          count++;
          if (Monat < 0) Monat = startMonat + 1;
        }
        if (Betrag1 == 0) Betrag1 = MibelixProcs.BetragWert(BudgAusw.Data(row, i));
        Betrag = Betrag + MibelixProcs.BetragWert(BudgAusw.Data(row, i));
      }
      // Securitycheck ob ein Monat einen Umsatz hat
      if (count != 0)
      {
        // Example: 100, 100 and 130 give a mean of 110 and a band of 99 to 121. The first value of
        // 100 lies inside, so the regular rhythm is used.
        double Mittelw = Math.Abs(Betrag / count);
        double Max = Mittelw * 1.1;
        double Min = Mittelw * 0.9;
        // Den ersten Wert anschauen, wenn der außerhalb der +-10% ist 
        if ((Math.Abs(Betrag1) < Min) || (Math.Abs(Betrag1) > Max))
        {
          grdVorschau.SetCBItems(gridRow, 2, Global.CBItems, 5);
          grdVorschau.SetText(gridRow, 3, MibelixProcs.FormatBetrag(BudgAusw.Data(row, EndeSpalte)));
          grdVorschau.SetText(gridRow, 4, GetFirstDateForKategorie(BudgAusw.cData.Rows[row].RowData, von).ToShortDateString());
        }
        else
        {
          var div = Global.Bereiche / count;
          switch (div)
          {
            case 1:
            case 2: // Monatlich
              Betrag = Betrag / Global.Bereiche;
              grdVorschau.SetCBItems(gridRow, 2, Global.CBItems, 1);
              grdVorschau.SetText(gridRow, 3, MibelixProcs.FormatBetrag(Betrag.ToString()));
              grdVorschau.SetText(gridRow, 4, GetFirstDateForKategorie(BudgAusw.cData.Rows[row].RowData, von).ToShortDateString());
              break;
            case 3:
            case 4:
            case 5: // Quartalsweise
              // Divides by the number of quarters in the range, e.g. 12 months * 4/12 = 4.
              divider = Global.Bereiche * 4d / 12d;
              Betrag = Betrag / divider;
              grdVorschau.SetCBItems(gridRow, 2, Global.CBItems, 2);
              grdVorschau.SetText(gridRow, 3, MibelixProcs.FormatBetrag(Betrag.ToString()));
              grdVorschau.SetText(gridRow, 4, GetFirstDateForKategorie(BudgAusw.cData.Rows[row].RowData, von).ToShortDateString());
              break;
            case 6:
            case 7:
            case 8: // Halbjährlich
              divider = Global.Bereiche * 2d / 12d;
              Betrag = Betrag / divider;
              grdVorschau.SetCBItems(gridRow, 2, Global.CBItems, 3);
              grdVorschau.SetText(gridRow, 3, MibelixProcs.FormatBetrag(Betrag.ToString()));
              grdVorschau.SetText(gridRow, 4, GetFirstDateForKategorie(BudgAusw.cData.Rows[row].RowData, von).ToShortDateString());
              break;
            default: // Jährlich
              divider = Global.Bereiche / 12d;
              Betrag = Betrag / divider;
              grdVorschau.SetCBItems(gridRow, 2, Global.CBItems, 4);
              grdVorschau.SetText(gridRow, 3, MibelixProcs.FormatBetrag(Betrag.ToString()));
              grdVorschau.SetText(gridRow, 4, GetFirstDateForKategorie(BudgAusw.cData.Rows[row].RowData, von).ToShortDateString());
              break;
          }
        }
      }
      else return false;
      return true;
    }
    /// <summary>
    /// Looks for the earliest Buchungsdatum on or after dVon for the category in Umsätze, then in
    /// UmsZusatz. It returns DateTime.MinValue when neither has a row.
    /// </summary>
    private DateTime GetFirstDateForKategorie(long KatID, DateTime dVon)
    {
      RecordSet rs = null;
      rs = new RecordSet("select * from Umsätze where Kategorie = " + KatID.ToString()
                         + " and Buchungsdatum >= '" + MibelixProcs.ConvDate2Hbci(dVon)
                         + "' order by BuchungsDatum", Global.Db);
      if (rs.State() == 1 && !rs.EOF)
      {
        rs.MoveFirst();
        return MibelixProcs.ConvHbci2Date(rs.GetValue("Buchungsdatum"));
      }
      else
      {
        rs.Close();
        rs = new RecordSet("select * from UmsZusatz where Kategorie = " + KatID.ToString()
                           + " and Buchungsdatum >= '" + MibelixProcs.ConvDate2Hbci(dVon)
                           + "' order by BuchungsDatum", Global.Db);
        if (rs.State() == 1 && !rs.EOF)
        {
          rs.MoveFirst();
          return MibelixProcs.ConvHbci2Date(rs.GetValue("Buchungsdatum"));
        }
        else
          return DateTime.MinValue;
      }
    }
    /// <summary>
    /// Adds every descendant in pre-order, each one level deeper than its parent. ind only passes
    /// through and comes back unchanged.
    /// </summary>
    private int AddChildren(KategorieDaten kd, ref List<string> arrAuswahl, ref List<string> arrLevel, int level, int ind)
    {
      foreach (var i in kd.Childs)
      {
        arrAuswahl.Add(i.ID.ToString());
        arrLevel.Add((level + 1).ToString());
        if (i.Childs.Count > 0)
        {
          ind = AddChildren(i, ref arrAuswahl, ref arrLevel, level + 1, ind);
        }
      }
      return ind;
    }
    /// <summary>
    /// cboLauf picks how existing Typ 0 plans are handled: 0 deletes them all, 1 keeps them and
    /// also reuses a plan that matches category and Turnus, and 2 deletes those whose Status is not
    /// 0. Each checked grid row then updates a matching plan or appends a new one. The wait cursor
    /// is reset whether or not an exception occurred.
    /// </summary>
    private void Save()
    {
      int ID = 0;
      int KatID = 0;
      int Turnus = 0;

      Mouse.OverrideCursor = Cursors.Wait;
      bool bAuto = false;
      try
      {
        switch (cboLauf.SelectedIndex)
        {
          case 0: // alle löschen
            Global.Db.Execute("delete from Planung where Typ = 0");
            break;
          case 1: // überschreiben
            bAuto = true; // änderungen an der Tabelle sind notwendig
            break;
          case 2: // mit Status 1 löschen
            using (RecordSet rs = new RecordSet("Select * from Planung where Typ = 0", Global.Db))
            {
              rs.MoveFirst();
              while (!rs.EOF)
              {
                if (rs.GetLong("Status") != 0)
                  rs.Delete(true);
                rs.MoveNext();
              }
            }
            break;
        }
        
        using (RecordSet rsBudget = new RecordSet("Select * from Planung", Global.Db))
        {
          DateTime dtDate = DateTime.Now;
          for (int i = 0; i < grdVorschau.Rows; i++)
          {
            if (grdVorschau.GetText(i, 0).ToUpper() == "TRUE")
            {
              KatID = grdVorschau.GetRowData(i);
              Turnus = GetTurnusAsLong(i);
              ID = IsAutoBudget(KatID);
              // Only the overwrite mode adds this second lookup, which also requires a matching
              // Turnus.
              if (bAuto && ID == 0)
                ID = IsBudget(KatID, Turnus);

              if (ID == 0) // keine AutoPlanung gefunden, dann eine neue erstellen
              {
                rsBudget.AddNew();
                ID = Global.GetMax("ID", "Planung", true);
              }
              else
              {
                rsBudget.MoveFirst();
                // When Find lands on EOF, the record has vanished, and this row is skipped rather
                // than written elsewhere.
                rsBudget.Find("ID", ID.ToString());
                if (rsBudget.EOF)
                  continue;
              }

              rsBudget.SetLong("ID", ID);
              rsBudget.SetLong("Typ", 0);
              rsBudget.SetLong("KatID", KatID);
              // Status 1 marks plans written by this run. IsAutoBudget looks for exactly these,
              // and mode 2 deletes them on the next run.
              rsBudget.SetLong("Status", 1);
              rsBudget.SetLong("KontoID", 0);
              rsBudget.SetLong("Turnus", Turnus);
              rsBudget.SetValue("Anpassung", "");
              // Stores the analysed range as "Von;Bis".
              rsBudget.SetValue("AutoZeit", MibelixProcs.ConvDate2String(Global.Von) + ";" + MibelixProcs.ConvDate2String(Global.Bis));
              if (Turnus < 999)
              {
                if (grdVorschau.GetText(i, 4) != "")
                  rsBudget.SetValue("ZeitEinheit", (DateTime.Parse(grdVorschau.GetText(i, 4)).Month - 1).ToString());
                else
                  rsBudget.SetValue("ZeitEinheit", "-1");
                rsBudget.SetValue("Betrag", grdVorschau.GetText(i, 3));
                rsBudget.SetValue("Individuell", "");
              }
              else
              {
                rsBudget.SetValue("ZeitEinheit", "-1");
                // Irregular plans store only a sign in Betrag, "+" for income categories. The
                // per-month values go to Individuell.
                if (Global.Kats.ItemById(KatID).Einnahme ||
                    grdVorschau.GetRowData(i) == 0)
                  rsBudget.SetValue("Betrag", "+");
                else
                  rsBudget.SetValue("Betrag", "-");
                rsBudget.SetValue("Individuell", GetIndividuell(Budget, KatID));
              }
              if (grdVorschau.GetText(i, 4) != "")
              {
                dtDate = DateTime.Parse(grdVorschau.GetText(i, 4));
                rsBudget.SetValue("Erstmals", MibelixProcs.ConvDate2Hbci(dtDate));
              }
              else
                rsBudget.SetValue("Erstmals", "00000000");
              rsBudget.SetValue("Letztmals", "");
              rsBudget.Update();
            }
          }
        }
        // Konto IDs speicheren
        using (RecordSet rs = new RecordSet("Select * from Daten where Typ = 0", Global.Db))
        {
          ID = Global.GetMax("ID", "Daten", true);
          rs.MoveFirst();
          if (rs.EOF)
          {
            rs.AddNew();
            rs.SetLong("ID", ID);
            rs.SetLong("Typ", 0);
          }
          rs.SetValue("Daten", string.Join(";", Global.KontoIDs));
          rs.SetValue("Datum", MibelixProcs.ConvDate2Hbci(DateTime.Now));
          rs.Update();
        }

        Global.Result = "OK";
      }
      catch (Exception ex)
      {
        MessageBox.Show("Ein Fehler ist aufgetreten!\r\n" + ex.ToString(), "Budgetlauf Speichern", MessageBoxButton.OK, MessageBoxImage.Error);
        Global.Result = "";
      }
      Mouse.OverrideCursor = null;
    }
    /// <summary>
    /// Returns the ID of the first Typ 0, Status 1 plan for the category, or 0 when there is none
    /// or its ID does not parse.
    /// </summary>
    private int IsAutoBudget(int KatID)
    {
      int ID = 0;
      using (RecordSet rs = new RecordSet("Select * from Planung where Typ = 0 and Status =  1 and KatID = " + KatID.ToString(), Global.Db))
      {
        rs.MoveFirst();
        if (!rs.EOF)
        {
          int.TryParse(rs.GetValue("ID"), out ID);
        }
      }
      return ID;
    }
    /// <summary>
    /// Same as IsAutoBudget, but the plan must also have the given Turnus.
    /// </summary>
    private int IsBudget(int KatID, int Turnus)
    {
      int ID = 0;
      using (RecordSet rs = new RecordSet("Select * from Planung where Typ = 0 and Status =  1 and KatID = " + KatID.ToString() + " and Turnus = " + Turnus.ToString(), Global.Db))
      {
        rs.MoveFirst();
        if (!rs.EOF)
        {
          int.TryParse(rs.GetValue("ID"), out ID);
        }
      }
      return ID;
    }
    /// <summary>
    /// Builds a 14-slot string joined by "*". Slots 1 to 12 hold the analysis values by calendar
    /// month and slot 13 the current year, while slot 0 stays null and joins as empty. It returns
    /// "" when no data row from 1 upward has RowData equal to KatID.
    /// </summary>
    public static string GetIndividuell(BraneRel ausw, long KatID)
    {
      int count;
      int EndeSpalte = 0;
      string[] arrAuswerung;
      int lMonate = 0;
      int Monat = 0;
      int row = 0;

      for (count = 1; count <= ausw.Data.Rows.Count - 1; count++)
      {
        if (KatID == ausw.AuswertungData.cData.Data(count).RowData)
        {
          row = count;
          break;
        }
      }
      if (row == 0)
        return "";

      arrAuswerung = new string[14];
      arrAuswerung[13] = DateTime.Now.Year.ToString();
      // Letzter Wert ist der Letzte Monat
      EndeSpalte = ausw.AuswertungData.cData.Columns - 2;
      // The header cell of the last month column names that month. Its first three letters, German
      // or English, map to 1 to 12, and an unmatched name leaves 0.
      string mon = ausw.AuswertungData.cData.Data(0).Data(EndeSpalte).Data;
      mon = mon.Substring(0, 3);
      switch (mon)
      {
        case "Jan":
          lMonate = 1;
          break;
        case "Feb":
          lMonate = 2;
          break;
        case "Mrz":
        case "Mar":
        case "Mär":
          lMonate = 3;
          break;
        case "Apr":
          lMonate = 4;
          break;
        case "Mai":
        case "May":
          lMonate = 5;
          break;
        case "Jun":
          lMonate = 6;
          break;
        case "Jul":
          lMonate = 7;
          break;
        case "Aug":
          lMonate = 8;
          break;
        case "Sep":
          lMonate = 9;
          break;
        case "Okt":
        case "Oct":
          lMonate = 10;
          break;
        case "Nov":
          lMonate = 11;
          break;
        case "Dez":
        case "Dec":
          lMonate = 12;
          break;
      }

      // Walks columns backwards from EndeSpalte, filling months lMonate down to 1 and then 12 down
      // to lMonate+1, and stops before column 0. Example: last month "Mrz" with EndeSpalte 12
      // fills slots 3, 2, 1 and then 12 to 4, twelve values in all.
      for (count = lMonate; count >= 1; count--)
      {
        if (EndeSpalte - Monat > 0)
        {
          arrAuswerung[count] = ausw.AuswertungData.cData.Data(row).Data(EndeSpalte - Monat).Data;
          Monat++;
        }
        else
        {
          break;
        }
      }
      for (count = 12; count >= lMonate + 1; count--)
      {
        if (EndeSpalte - Monat > 0)
        {
          arrAuswerung[count] = ausw.AuswertungData.cData.Data(row).Data(EndeSpalte - Monat).Data;
          Monat++;
        }
        else
        {
          break;
        }
      }
      return string.Join("*", arrAuswerung);
    }
    /// <summary>
    /// Maps the key after the first colon in column 2 to the months between entries: "1" gives 1,
    /// "2" gives 3, "3" gives 6, "4" gives 12 and "5" gives 999 for irregular amounts. "0" and any
    /// unknown key give 0.
    /// </summary>
    private int GetTurnusAsLong(int row)
    {
      string Auswahl = grdVorschau.GetText(row, 2);
      // Alles bis zum Doppelpunkt löschen, danach steht der Schlüssel
      int p = Auswahl.IndexOf(":");
      if (p > -1) Auswahl = Auswahl.Substring(p + 1);
      switch (Auswahl)
      {
        case "0":
          return 0;
        case "1":
          return 1;
        case "2": // quartalsweise
          return 3;
        case "3": // halbjaehrlich
          return 6;
        case "4":
          return 12;
        case "5":
          return 999;
      }
      return 0;
    }
    #endregion Private - Funktionen

    #region
    private void grdVorschau_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {

    }
    private void grdVorschau_GridClicked(int Row, int ID)
    {

    }
    #endregion
  }
}
