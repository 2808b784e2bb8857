/*
 * Builds a cash-flow preview grid for the active account or for several accounts. For each account
 * it takes a starting balance from the account record, then appends three groups of rows in this
 * order: unbooked MT942 turnovers, sent and open orders, and scheduled stock entries expanded up
 * to a horizon date. Order and stock rows that match an MT942 row already shown are skipped.
 * Income, expenditure and the running balance build up through ref parameters that every row
 * helper updates. Preview settings are stored as XML in the Daten table, and LoadSettings must run
 * before GridFillUmsVor because Settings is null until then.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Xml.Serialization;

namespace Mibelix.Banco.Exe
{
  /// <summary>
  /// Holds one preview row; the object is attached to its grid row so later passes can read amount,
  /// date, account number and name back for duplicate checks.
  /// </summary>
  public class UmsVorData
  {
    /// <summary>
    /// Tells which helper built the row: Auftrag from ZeigeOffenenAuftrag, Bestand from AddBestand,
    /// Sent from AddOffenUms, MT942 from AddUmsUngebucht.
    /// </summary>
    public enum etyp { Auftrag, Bestand, Sent, MT942};
    public etyp Typ;
    public int ID;
    public double BetragWert;
    public string Betrag;
    public string Name;
    public string Datum;
    public string Vwz;
    /// <summary>
    /// Only ZeigeBestand assigns this running balance; AddRow writes the balance to the grid
    /// without storing it here.
    /// </summary>
    public double Saldo;
    public string Kontonummer;
    public string TypString;
    public string Kategorie;
    public string Waehrung;
    public string Kontoname;
    public string Notiz;
  }

  /// <summary>
  /// Public get/set properties with defaults so XmlSerializer can write and rebuild them; a missing
  /// stored record yields these defaults.
  /// </summary>
  public class UmsVorschauSettings
  {
    public bool UseSaldoAusUms { get; set; } = true;
    public bool Dauerauftraege { get; set; } = true;
    public bool Terminueberweisungen { get; set; } = true;
    public bool Ungebuchte { get; set; } = true;
    public bool OffeneAuftraege { get; set; } = true;
    public bool GesendeteAuftraege { get; set; } = true;
    /// <summary>
    /// Account IDs for the all-accounts view; an empty list means every account in User.Konten is
    /// used.
    /// </summary>
    public List<int> Konten { get; set; } = new List<int>();
    public bool BisEndeAktuellerMonat { get; set; } = true;
    public bool AlleKontenStandard { get; set; } = true;
  }

  static class clsUmsVorschau
  {
    /// <summary>
    /// Null until LoadSettings runs; GridFillUmsVor and SaveSettings dereference it without a
    /// check.
    /// </summary>
    public static UmsVorschauSettings Settings { get; set; }

    /// <summary>
    /// Serializes Settings to XML and inserts or updates the single Daten record of type
    /// UmsVorSettings.
    /// </summary>
    public static void SaveSettings()
    {
      string xml = string.Empty;
      XmlSerializer xs = new XmlSerializer(Settings.GetType());
      using (StringWriter sw = new StringWriter())
      {
        xs.Serialize(sw, Settings);
        xml = sw.ToString();
      }
      // When no record exists yet, a new one is created; otherwise the existing record's XML is
      // overwritten.
      RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + (int)clsDb.enumDaten.UmsVorSettings, User.Db);
      if (rs.EOF)
      {
        rs.AddNew();
        // The new ID is the highest existing Daten ID plus one.
        rs.SetLong("ID", clsDb.FindLastID("Daten") + 1);
        rs.SetLong("Typ", (int)clsDb.enumDaten.UmsVorSettings);
      }
      rs.SetValue("Daten", xml);
      rs.Update();
      rs.Close();
    }

    /// <summary>
    /// Reads the stored XML back into Settings, or uses defaults when no record exists. The
    /// recordset is closed in both cases.
    /// </summary>
    public static void LoadSettings()
    {
      RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + (int)clsDb.enumDaten.UmsVorSettings, User.Db);
      if (rs.EOF)
      {
        Settings = new UmsVorschauSettings();
      }
      else
      {
        string xml = rs.GetValue("Daten");
        XmlSerializer xs = new XmlSerializer(typeof(UmsVorschauSettings));
        using (TextReader tr = new StringReader(xml))
        {
          Settings = (UmsVorschauSettings)xs.Deserialize(tr);
        }
      }
      rs.Close();
      // Without the Automat function, unbooked turnovers are switched off no matter what was
      // stored.
      if (!BralaLia.IsAllowed(BralaLia.mibelixFunctions.Automat))
      {
        Settings.Ungebuchte = false;
      }
    }

    /// <summary>
    /// Column indexes used by every SetText call; ZeigeOffenenAuftrag also writes to the literal
    /// column 2, which is the same index as UMSVOR_COL_BDT.
    /// </summary>
    public const int UMSVOR_COL_TYP = 0;  //Spalten Nr 
    public const int UMSVOR_COL_KTO = 1;  //Spalten Nr 
    public const int UMSVOR_COL_BDT = 2;  //Spalten Nr 
    public const int UMSVOR_COL_KAT = 3;  //Spalten Nr 
    public const int UMSVOR_COL_NAM = 4;  //Spalten Nr 
    public const int UMSVOR_COL_VWZ = 5;  //Spalten Nr 
    public const int UMSVOR_COL_NOT = 6;  //Spalten Nr 
    public const int UMSVOR_COL_BET = 7;  //Spalten Nr 
    public const int UMSVOR_COL_SDO = 8;  //Spalten Nr 
    public const int UMSVOR_COL_WHR = 9;  //Spalten Nr 

    /// <summary>
    /// Convenience overload for callers that only need the filled grid; the totals are discarded.
    /// </summary>
    public static bool GridFillUmsVor(MibelixDataGrid grd, bool startSeite, bool AlleKonten)
    {
      double saldo, einn, ausg;
      return GridFillUmsVor(grd, out saldo, out einn, out ausg, startSeite, AlleKonten);
    }

    /// <summary>
    /// Fills the grid and returns the combined balance, income and expenditure of all processed
    /// accounts. It returns true only when at least one counted amount was non-zero. The start page
    /// uses its own grid mode and skips the category grid set up for the active account.
    /// </summary>
    public static bool GridFillUmsVor(MibelixDataGrid grd, out double Saldo, out double Einnahmen,out double Ausgaben, bool startSeite, bool AlleKonten)
    {
      // Index of the last MT942 row; -1 means none, so the duplicate scans skip. FillUms942 sets
      // it, and it keeps its value from one account to the next.
      int rowOffen = -1;
      int ki = 0;
      if (startSeite)
      {
        grd.Init(MibelixGridBase.eModus.UmsatzVorschauStart);
      }
      else
      {
        grd.Init(MibelixGridBase.eModus.UmsatzVorschau);
        grd.AktivKontoTyp = User.AktivKonto.KontoTyp;
        grd.InitKategorieGrid(User.Kategorien, true);
      }
      Saldo = 0;
      Einnahmen = 0;
      Ausgaben = 0;
      KontoDaten rowKonto = null;
      // With AlleKonten the loop takes the next account on each pass and ends at the first null
      // account. Without AlleKonten it runs once for User.AktivKonto.
      do
      {
        if (AlleKonten)
        {
          // No configured list: walks User.Konten by index until ki passes its count.
          if (Settings.Konten.Count == 0)
          {
            rowKonto = null;
            if (ki < User.Konten.Count)
            {
              rowKonto = User.Konten.Items[ki];
            }
          }
          else
          {
            rowKonto = null;
            if (ki < Settings.Konten.Count)
            {
              // Configured list: resolves each stored ID; if ItemByID yields null, the loop ends
              // there.
              rowKonto = User.Konten.ItemByID(Settings.Konten[ki]);
            }
          }
          ki++;
        }
        else
        {
          rowKonto = User.AktivKonto;
        }
        if (rowKonto != null)
        {
          double kontoSaldo;
          // The balance from turnovers is preferred when enabled and non-blank; otherwise the
          // account's booked balance is used.
          if (Settings.UseSaldoAusUms && !string.IsNullOrWhiteSpace(rowKonto.SaldoUms))
          {
            kontoSaldo = MibelixProcs.BetragWert(rowKonto.SaldoUms);
          }
          else
          {
            kontoSaldo = MibelixProcs.BetragWert(rowKonto.Saldo);
          }
          if (Settings.Ungebuchte && BralaLia.IsAllowed(BralaLia.mibelixFunctions.Automat))
          {
            FillUms942(grd, rowKonto, ref rowOffen, ref Einnahmen, ref Ausgaben, ref kontoSaldo);
          }
          // The MT942 rows must come first, because the order and stock helpers compare against
          // rows up to rowOffen.
          FillAuftraege(grd, rowKonto, rowOffen, ref Einnahmen, ref Ausgaben, ref kontoSaldo);
          OpenBestand(grd, rowKonto, rowOffen, ref Einnahmen, ref Ausgaben, ref kontoSaldo);
          Saldo += kontoSaldo;
        }
      } while (rowKonto != null & AlleKonten);

      grd.SetItemSource(false);
      grd.SummeSpalte = UMSVOR_COL_BET;
      // For example, one order of -50 gives Ausgaben 50, so the result is true. An account with no
      // counted rows returns false even though the grid has been reinitialised.
      if (Einnahmen != 0 || Ausgaben != 0)
        return true;
      else
        return false;
    }

    /// <summary>
    /// Loads all stock records of the account and computes the horizon date for FillBestand.
    /// Returns true when the recordset had at least one row.
    /// </summary>
    private static bool OpenBestand(MibelixDataGrid grdDaten, KontoDaten kto, int EndRowMT942, ref double Einnahmen,ref double Ausgaben,ref double Saldo)
    {
      string sql;
      RecordSet rsBestand;
      bool r = false;
      rsBestand = new RecordSet();
      // der klassische Bestand (nur vorhandene Daueraufträge, Lastschrift usw.)
      sql = "select * FROM Bestand where KontoID = " + kto.KontoID;
      rsBestand.Open(sql, User.Db);
      if (rsBestand.State() == (int)ADODB.ObjectStateEnum.adStateOpen)
      {
        // Ist er leer?
        if (!rsBestand.EOF) r = true;
        // The number of months ahead must be between 0 and 24. Any other value is reset to 1 and
        // written back to the setting.
        int zr = MibelixProcs.StringToInt(BralaLia.Setting.UmsVorZeitraum);
        if (zr < 0 || zr > 24)
        {
          zr = 1;
          BralaLia.Setting.UmsVorZeitraum = "1";
        }
        DateTime bis;
        // Suppose today is 15 March and zr is 1. With BisEndeAktuellerMonat, bis is 1 April, so
        // only dates before April are shown. Without it, bis is 15 April. If zr is 0 without the
        // flag, bis equals today, and AddBestand then emits one occurrence per entry.
        bool bTerminDa = Settings.BisEndeAktuellerMonat;
        if (bTerminDa)
        {
          DateTime bis1 = DateTime.Today.AddMonths(zr);
          bis = new DateTime(bis1.Year, bis1.Month, 1);
        }
        else
        {
          bis = DateTime.Today.AddMonths(zr);
        }
        // Without an open recordset nothing is added and false is returned.
        FillBestand(grdDaten, rsBestand, kto, EndRowMT942, bis, ref Einnahmen, ref Ausgaben, ref Saldo);
        rsBestand.Close();
      }
      rsBestand = null;
      return r;
    }

    /// <summary>
    /// Offene Daten, die noch nicht in den MT942 waren
    /// </summary>
    /// <param name="EndRowMT942">Ende der MT942 Umsätze, danach beginnen Aufträge</param>
    /// <returns>true, wenn offene Umsätze angezeigt wurden.</returns>
    private static bool FillAuftraege(MibelixDataGrid grdDaten, KontoDaten kto, int EndRowMT942, ref double Einnahmen, ref double Ausgaben, ref double Saldo)
    {
      bool r = false;
      try
      {
        // Sent turnovers go through AddOffenUms, which drops those already matched by an MT942
        // row.
        if (Settings.GesendeteAuftraege)
        {
          string sql = "select * FROM OffeneUmsätze WHERE KontoID = " + kto.KontoID + " AND Typ = " + (int)eUmsatzVorschau.Sent;
          RecordSet rsAuftraege = new RecordSet(sql, User.Db);
          if (rsAuftraege.State() == (int)ADODB.ObjectStateEnum.adStateOpen)
          {
            // Ist er leer?
            if (!rsAuftraege.EOF)
            {
              r = true;
              while(!rsAuftraege.EOF)
              {
                AddOffenUms(grdDaten, rsAuftraege, kto, EndRowMT942, ref Einnahmen, ref Ausgaben, ref Saldo);
                rsAuftraege.MoveNext();
              }
            }
            rsAuftraege.Close();
          }
          rsAuftraege = null;
        }

        // Open orders with the three listed Kennung codes are added without a duplicate check.
        if (Settings.OffeneAuftraege)
        {
          // Anzeige der Offenen Einreichungen
          string sql1 = "select * FROM Aufträge where Typ = " + (int)eUmsatzVorschau.Sent + " AND (Kennung = 'HKUEB' OR Kennung = 'HKCCS' OR Kennung = 'HKIPZ') AND KontoID = " + kto.KontoID;
          RecordSet rsAuftrag = new RecordSet(sql1, User.Db);
          if (rsAuftrag.State() == (int)ADODB.ObjectStateEnum.adStateOpen)
          {
            // Ist er leer?
            if (!rsAuftrag.EOF) r = true;
            while (!rsAuftrag.EOF) 
            {
              ZeigeOffenenAuftrag(grdDaten, rsAuftrag, kto, ref Einnahmen, ref Ausgaben, ref Saldo);
              rsAuftrag.MoveNext();
            }
            rsAuftrag.Close();
          }
          rsAuftrag = null;
        }
        return r;
      }
      catch (System.Exception ex)
      {
        // Any exception is logged and shown, and the method returns false. Rows and totals added
        // before the failure stay in the grid.
        Log.Add("clsUmsVorschau: pFillAuftraege: " + ex.ToString());
        MessageBox.Show(ex.Message, "Umsvorschau: FillAufträge");
        return false;
      }
    }
    
    /// <returns>true, wenn in grd hinzugefügt wurde</returns>
    private static bool FillUms942(MibelixDataGrid grdDaten, KontoDaten kto, ref int row, ref double Einnahmen,ref double Ausgaben, ref double Saldo)
    {
      // Row count before this account's MT942 rows; the rows are appended in Buchungsdatum order.
      int endRowMT942 = grdDaten.Rows;
      RecordSet rs= new RecordSet("SELECT * FROM OffeneUmsätze WHERE KontoID = " + kto.KontoID + " AND Typ = " + (int)(eUmsatzVorschau.MT942) + " ORDER BY Buchungsdatum", User.Db);
      if (rs.State() == (int)ADODB.ObjectStateEnum.adStateOpen)
      {
        while(!rs.EOF)
        {
          AddUmsUngebucht(grdDaten, rs, kto, ref Einnahmen, ref Ausgaben, ref Saldo);
          rs.MoveNext();
        }
        rs.Close();
      }
      // Only when rows were added does row move to the last MT942 row. Otherwise the caller's
      // value is left unchanged.
      if (grdDaten.Rows > endRowMT942)
      {
        row = grdDaten.Rows - 1;
        return true;
      }
      else
        return false;
    }

    /// <summary>
    /// Turns stock records into dated occurrences, sorts them and hands them to ZeigeBestand.
    /// Entries with a holiday or weekend status, or a holiday type, are skipped.
    /// </summary>
    private static void FillBestand(MibelixDataGrid grd,RecordSet rsBestand, KontoDaten kto, int EndRowMT942,DateTime Bis, ref double Einnahmen,ref double Ausgaben, ref double Saldo)
    {
      List<UmsVorData> data = new List<UmsVorData>();
      while (!rsBestand.EOF)
      {
        if (rsBestand.GetLong("Status") != (int)clsDb.StatusEnum.Feiertag
          && rsBestand.GetLong("Status") != (int)clsDb.StatusEnum.Wochenende
          && rsBestand.GetLong("Typ") != (int)clsDb.BesTypEnum.Feiertag
          )
        {
          int bestTyp = rsBestand.GetLong("Typ");
          // The hidden types are ones that AddBestand labels DA (6, 8, 12) or TA (4, 13), each
          // group controlled by its own setting.
          bool ausblenden = (!Settings.Dauerauftraege && (
              bestTyp == 8 ||
              bestTyp == 12 ||
              bestTyp == 6
          )) || (!Settings.Terminueberweisungen && 
            (bestTyp == 13
            || bestTyp == 4));
          if (!ausblenden)
            AddBestand(rsBestand, kto, Bis, data);
        }
        rsBestand.MoveNext();
      }
      // Sorts by the date text that ConvDate2Hbci produced, so rows from all stock records are
      // interleaved by that text.
      data.Sort((x, y) => x.Datum.CompareTo(y.Datum));
      ZeigeBestand(grd, data,EndRowMT942, ref Einnahmen, ref Ausgaben, ref Saldo);
    }

    /// <summary>
    /// Appends one order row. The amount is negated for the listed Kennung codes and kept as stored
    /// for any other code.
    /// </summary>
    private static void ZeigeOffenenAuftrag(MibelixDataGrid grd, RecordSet rs, KontoDaten kto, ref double Einnahmen, ref double Ausgaben, ref double Saldo)
    {
      int curRow = grd.Rows;
      grd.Rows = curRow + 1;

      string betrag;
      string Kennung = rs.GetValue("Kennung");
      betrag = rs.GetValue("Betrag");
      if (Kennung == "HKUEB" ||
          Kennung == "HKAOM" ||
          Kennung == "HKSTP" ||
          Kennung == "HKAUB" ||
          Kennung == "HKAUP" ||
          Kennung == "HKSUB" ||
          Kennung == "HKCCS" ||
          Kennung == "HKIPZ"
        ) betrag = "-" + betrag;
      // AddRow writes data.Datum to this same column afterwards.
      grd.SetText(curRow, 2, "offen");

      UmsVorData data = new UmsVorData();
      data.Typ = UmsVorData.etyp.Auftrag;
      data.TypString = "Auftrag";
      data.Betrag = betrag;
      AddRow(grd, rs, kto, curRow, data, ref Einnahmen, ref Ausgaben, ref Saldo);
    }

    /// <summary>
    /// Expands one stock record into occurrences before Bis and adds them to data. The sign comes
    /// from the type and from the account referenced by the record's own KontoID, while the display
    /// name comes from kto.
    /// </summary>
    private static void AddBestand(RecordSet rs, KontoDaten kto, DateTime Bis, List<UmsVorData> data)
    {
      string betrag;
      DateTime dtDatum;
      int Typ;
      string sTyp;
      bool bHeute = false;
      bool bUltimo = false;
      DateTime dtLetztmals;
      string szLetztmals;
      int row = 0;

      // Konto bestimmen
      KontoDaten kkto = User.Konten.ItemByID(rs.GetLong("KontoID"));

      Typ = rs.GetLong("Typ");
      betrag = rs.GetValue("Betrag");

      // ist das Ende des Bestands Heute?
      if (Bis == System.DateTime.Today) bHeute = true;

      // An empty Letztmals means no end date, expressed as 1 January 2099.
      szLetztmals = rs.GetValue("Letztmals");
      if (szLetztmals != "") dtLetztmals = MibelixProcs.ConvHbci2Date(szLetztmals);
      else dtLetztmals = new DateTime(2099, 1, 1);

      // Types 1 and 6 get their first date from DAFirstTermin. All other types need AusfDatum, and
      // a record without it is skipped.
      if (Typ == 1 || Typ == 6)
      {
        dtDatum = clsGrid.DAFirstTermin(rs);
      }
      else
      {
        string val = rs.GetValue("AusfDatum");
        if (val == "") return;
        dtDatum = MibelixProcs.ConvHbci2Date(val);
      }
      switch (Typ)
      {
        // Dauerauftrag
        case 1:
        case 6:
        case 8:
        case 12:
          sTyp = "DA";
          // For DA and TA types the stored amount keeps its sign on a Girokonto and is negated on
          // any other account type.
          if (kkto.KontoTyp == Mibelix.Banco.Procs.mibelixKontoTyp.Girokonto)
          { /* Topf K - das war mal Kredit + (Haben) */ }
          else betrag = "-" + betrag;
          break;
        // Termin Überweisung
        case 2:
        case 4:
        case 9:
        case 13:
          sTyp = "TA";
          if (kkto.KontoTyp == Mibelix.Banco.Procs.mibelixKontoTyp.Girokonto)
          { /* Topf K - das war mal Kredit + (Haben) */ }
          else betrag = "-" + betrag;
          break;
        case 16:
          sTyp = "Last DA";
          break;
        case 17:
          sTyp = "Last TA";
          break;
        case 32:
        case 40:
          sTyp = "Plan";
          break;
        case 41:
          sTyp = "Last";
          break;
        // markiert löschen
        case 5:
        case 14:
        case 15:
          sTyp = "Last";
          break;
        case 24:
          sTyp = "Sammel";
          if (rs.GetValue("Kennung") == "HICMB")
            betrag = "-" + betrag;
          break;
        default:
          sTyp = "Typ=" + Typ;
          break;
      }

      // When Bis is today, bHeute lets the loop run once even if the date is already past.
      while (dtDatum < Bis || bHeute)
      {
        if (dtDatum > dtLetztmals) return;
        UmsVorData d = new UmsVorData();
        d.Typ = UmsVorData.etyp.Bestand;
        d.TypString = sTyp;
        d.Datum = MibelixProcs.ConvDate2Hbci(dtDatum);
        d.Betrag = betrag;
        d.BetragWert = MibelixProcs.BetragWert(d.Betrag);
        d.Name = clsDb.DbSplitWert(rs.GetValue("Name"), 1);
        d.Vwz = rs.GetValue("Vwz").Replace('\t', ' ');
        d.Kontonummer = rs.GetValue("EmpfKonto");
        d.ID = rs.GetLong("ID");
        d.Kategorie = Mibelix.Banco.Exe.User.Kategorien.NameByID(rs.GetLong("Kategorie"));
        d.Waehrung = rs.GetValue("Währung");
        d.Kontoname = kto.KontoName;
        d.Notiz = rs.GetValue("Notiz");
        data.Add(d);
        row++;
        // A record yields at most 201 occurrences, because row passes 200 only after the 201st
        // one.
        if (bHeute || row > 200)
        {
          return;
        }
        // Dates before 2010 stop the expansion after the first occurrence.
        if (dtDatum.Year < 2010) return;
        switch (Typ)
        {
          // Dauerauftrag
          case 1:
          case 6:
          case 8:
          case 12:
            // Recurring types with a positive Turnus advance through NextTermin. Setting the date
            // to Bis ends the loop, which happens for single-run and unlisted types.
            if (rs.GetLong("Turnus") > 0) dtDatum = NextTermin(rs, dtDatum, ref bUltimo);
            else dtDatum = Bis;
            break;
          // Termin Überweisung
          case 2:
          case 9:
          case 17:
            dtDatum = Bis; break;  // Schleife beenden
          // Last DA
          case 16:
            if (rs.GetLong("Turnus") > 0) dtDatum = NextTermin(rs, dtDatum, ref bUltimo);
            else dtDatum = Bis;
            break;
          case 32:
          case 40:
          case 41:
          {
            if (rs.GetLong("Turnus") > 0) dtDatum = NextTermin(rs, dtDatum, ref bUltimo);
            else dtDatum = Bis;
            break;
          }
          default:
            dtDatum = Bis;
            // Schleife beenden
            break;
        }
      }
    }

    /// <summary>
    /// Computes the date after Datum for a recurring record. bUltimo is carried between calls of
    /// one AddBestand loop, so once it is set every later date is a month end.
    /// </summary>
    private static DateTime NextTermin(RecordSet rs, DateTime Datum, ref bool bUltimo)
    {
      int Turnus = rs.GetLong("Turnus");
      // A Turnus outside 1 to 24 falls back to one month, whatever the time unit.
      if (Turnus < 1 || Turnus > 24) return Datum.AddMonths(1);
      string erstmals;
      if (rs.GetValue("ZeitEinheit").Trim() == "M")
      {
        Datum = Datum.AddMonths(Turnus);
        // AusfTag 99 or an earlier month-end hit moves the date to the month's last day. For
        // example, 28 Feb plus 1 month becomes 31 Mar.
        if (rs.GetLong("AusfTag") == 99 || bUltimo)
        {
          Datum = new DateTime(Datum.Year, Datum.Month, 1).AddMonths(1).AddDays(-1);
        }
        else
        {
          // For types 8 and up, a date clamped by AddMonths is moved back to the Erstmals day when
          // that month has it. For example, with an Erstmals day of 30, 28 Mar becomes 30 Mar.
          if (rs.GetLong("Typ") >= 8)
          {
            if (!(Datum.Day < 28))// Monat 28 + 28.02
            {
              // wegen 30/31 Tage als normaler DA einen neuen TAG bestimmen
              erstmals = rs.GetValue("Erstmals");
              if (erstmals.Length == 8)
              {
                int erstTag = MibelixProcs.ConvHbci2Date(erstmals).Day;
                if (erstTag > 28 && erstTag < 32)
                {
                  if (erstTag > Datum.Day && erstTag <= System.DateTime.DaysInMonth(Datum.Year, Datum.Month))
                  {
                    Datum = new DateTime(Datum.Year, Datum.Month, erstTag);
                  }
                }
              }
            }
            // A date on the last day of a month longer than 28 days sets bUltimo. For example, 30
            // Apr sets it, and the next date is then 31 May.
            if (Datum.Day > 28) // ultimo am 28+
            {
              int daysInM = System.DateTime.DaysInMonth(Datum.Year, Datum.Month);
              if (!(Datum.Day < daysInM))
              {
                // wegen 30/31 Tage als normaler DA auf Ultimo setzen
                bUltimo = true;
                Datum = new DateTime(Datum.Year, Datum.Month, daysInM);
              }
            }
          }
        }
      }
      else
      {
        // Wochen
        if (Turnus > 1 && Turnus < 16) Datum = Datum.AddDays(Turnus * 7);
        else Datum = Datum.AddDays(7);
      }
      return Datum;
    }

    /// <summary>
    /// Appends sorted stock occurrences after all earlier rows and updates the totals and running
    /// balance. An occurrence is dropped when it matches a row within 0 to EndRowMT942; with
    /// EndRowMT942 at -1 nothing is dropped.
    /// </summary>
    private static void ZeigeBestand(MibelixDataGrid grd, List<UmsVorData> data, int EndRowMT942,ref double Einnahmen, ref double Ausgaben, ref double Saldo)
    {
      foreach (UmsVorData d in data)
      {
        bool add = true;
        // Zu der Zeile 'endRow' gehen und zählen ob es schon vorhanden ist.
        for (int r = 0; r <= EndRowMT942; r++)
        {
          // Rows whose attached object is not an UmsVorData are ignored.
          UmsVorData c = grd.GetRowDataAsObject(r) as UmsVorData;
          if(c != null)
          {
            if (d.BetragWert == c.BetragWert)
            {
              // Datum abgleicht mit +-10 Tagen Abstand
              DateTime cd = MibelixProcs.ConvHbci2Date(c.Datum);
              DateTime dd = MibelixProcs.ConvHbci2Date(d.Datum);
              TimeSpan days = cd - dd;
              int absDays = System.Math.Abs(days.Days);
              // A match needs an exactly equal amount and dates less than 10 days apart. For
              // example, dates 3 and 12 May differ by 9 days and can match.
              if (absDays < 10)
              {
                if (!string.IsNullOrEmpty(c.Kontonummer) && !string.IsNullOrEmpty(d.Kontonummer))
                {
                  if (c.Kontonummer == d.Kontonummer)
                  {
                    add = false;
                    break;
                  }
                }
                else
                {
                  // When either side lacks an account number, a missing name on either side counts
                  // as a match. Otherwise the names must be equal ignoring case.
                  if (string.IsNullOrEmpty(d.Name) || string.IsNullOrEmpty(c.Name))
                  {
                    add = false;
                    break;
                  }
                  string g = d.Name.ToUpper();
                  string h = c.Name.ToUpper();
                  if(g.Equals(h))
                  {
                    add = false;
                    break;
                  }
                }
              }
            }
          }
        }
        if (add)
        {
          int row = grd.Rows;
          grd.Rows = row + 1;
          grd.SetText(row, UMSVOR_COL_TYP, d.TypString);
          grd.SetText(row, UMSVOR_COL_BDT, d.Datum);
          grd.SetText(row, UMSVOR_COL_KAT, d.Kategorie);
          grd.SetText(row, UMSVOR_COL_NAM, d.Name);
          grd.SetText(row, UMSVOR_COL_VWZ, d.Vwz);
          grd.SetText(row, UMSVOR_COL_BET, MibelixProcs.FormatBetragOut(d.Betrag));
          grd.SetText(row, UMSVOR_COL_WHR, d.Waehrung);
          // Ein- und Ausgaben
          if (d.BetragWert > 0)
          {
            // Positive amounts add to Einnahmen. Negative ones increase Ausgaben by their absolute
            // value, so -20 adds 20.
            Einnahmen += d.BetragWert;
          }
          else
          {
            Ausgaben -= d.BetragWert;
          }
          // Saldo
          Saldo += d.BetragWert;
          // The balance stored here and shown in the grid is the running total after this row.
          d.Saldo = Saldo;
          grd.SetText(row, UMSVOR_COL_SDO, MibelixProcs.FormatBetragOut(d.Saldo));
          grd.SetText(row, UMSVOR_COL_KTO, d.Kontoname);
          grd.SetText(row, UMSVOR_COL_NOT, d.Notiz);
          grd.SetRowData(row, row);// wird für Undo benötigt
          grd.SetRowDataAsObject(row, d);
        }
      }
    }

    /// <summary>
    /// Appends an unbooked MT942 row dated by WertstellungsDatum, using the amount sign as stored.
    /// </summary>
    private static void AddUmsUngebucht(MibelixDataGrid grd, RecordSet rs, KontoDaten kto, ref double Einnahmen, ref double Ausgaben,ref double Saldo)
    {
      int curRow = grd.Rows;
      grd.Rows = curRow + 1;
      grd.SetText(curRow, UMSVOR_COL_BDT, rs.GetValue("WertstellungsDatum"));

      UmsVorData data = new UmsVorData();
      data.Typ = UmsVorData.etyp.MT942;
      data.TypString = "ungebucht";
      data.Datum = rs.GetValue("WertstellungsDatum");
      AddRow(grd, rs, kto, curRow, data, ref Einnahmen, ref Ausgaben, ref Saldo);
    }
    /// <summary>
    /// Appends a sent turnover unless it matches an MT942 row within 0 to EndRowMT942. Unlike
    /// ZeigeBestand, the comparison ignores the date.
    /// </summary>
    private static void AddOffenUms(MibelixDataGrid grd, RecordSet rs, KontoDaten kto, int EndRowMT942, ref double Einnahmen, ref double Ausgaben, ref double Saldo)
    {
      UmsVorData d;
      // The stored amount is negated, which matches the minus AddRow puts in front of Sent rows.
      double sollBetrag = -MibelixProcs.BetragWert(rs.GetValue("Betrag"));
      int curRow;

      // Zu der Zeile 'endRow' gehen und zählen ob es schon vorhanden ist.
      if (EndRowMT942 >= 0)
      {
        for (int r = 0; r <= EndRowMT942; r++)
        {
          d = grd.GetRowDataAsObject(r) as UmsVorData;
          if (d != null)
          {
            if (sollBetrag == d.BetragWert)
            {
              if (!string.IsNullOrEmpty(d.Kontonummer) && !(rs.GetValue("KontoNummer") == ""))
              {
                if (d.Kontonummer == rs.GetValue("KontoNummer"))
                {
                  return;
                }
              }
              else
              {
                if (string.IsNullOrEmpty(d.Name)) return;
                string upDName = d.Name.ToUpper();
                string upCName = clsDb.DbSplitWert(rs.GetValue("Name"), 1).ToUpper();
                // Names of unequal length, both longer than 3, are compared only over the shorter
                // length. For example, ABCDEF and ABCD both become ABCD and match.
                if (upDName.Length != upCName.Length && upDName.Length > 3 && upCName.Length > 3)
                {
                  if (upDName.Length > upCName.Length)
                  {
                    upDName = MibelixProcs.Left(upDName, upCName.Length);
                  }
                  else
                  {
                    upCName = MibelixProcs.Left(upCName, upDName.Length);
                  }
                }
                if (upDName == upCName)
                {
                  return;
                }
              }
            }
          }
        }
      }

      // MT942  versus offene
      curRow = grd.Rows;
      // Only reached when no earlier row matched.
      grd.Rows = curRow + 1;

      d = new UmsVorData();
      d.Typ = UmsVorData.etyp.Sent;
      d.TypString = "gesendet";
      d.Datum = rs.GetValue("Buchungsdatum");
      AddRow(grd, rs, kto, curRow, d, ref Einnahmen, ref Ausgaben, ref Saldo);
    }
    
    /// <summary>
    /// Completes a row that the caller has already reserved in the grid. It reads the common fields
    /// from rs, writes the cells and updates the totals and the rounded running balance.
    /// </summary>
    private static void AddRow(MibelixDataGrid grd, RecordSet rs, KontoDaten kto, int row,UmsVorData data,ref double Einnahmen,ref double Ausgaben, ref double Saldo)
    {
      int KatID = 0;
      // aus welcher Tabelle RS kommt
      if (data.Typ == UmsVorData.etyp.Auftrag)
      {
        // Order rows come from the Aufträge table with KategorieID, and keep the signed amount set
        // by ZeigeOffenenAuftrag. Other rows read Kategorie and Betrag from the turnover table.
        KatID = rs.GetLong("KategorieID");
      }
      else
      {
        KatID = rs.GetLong("Kategorie");
        if (data.Typ == UmsVorData.etyp.Sent)
        {
          data.Betrag = "-" + rs.GetValue("Betrag");
        }
        else
        {
          data.Betrag = rs.GetValue("Betrag");
        }
      }
      data.BetragWert = MibelixProcs.BetragWert(data.Betrag);
      data.ID = rs.GetLong("ID");
      data.Name = clsDb.DbSplitWert(rs.GetValue("Name"), 1);
      data.Vwz = rs.GetValue("Vwz").Replace('\t', ' ').Replace('\n', ' ');
      data.Kontonummer = rs.GetValue("KontoNummer");
      data.Kategorie = Mibelix.Banco.Exe.User.Kategorien.NameByID(KatID);
      data.Waehrung = rs.GetValue("Währung");
      data.Kontoname = kto.KontoName;
      data.Notiz = rs.GetValue("Notiz");

      grd.SetText(row, UMSVOR_COL_TYP, data.TypString);
      grd.SetText(row, UMSVOR_COL_KAT, data.Kategorie);
      grd.SetText(row, UMSVOR_COL_NAM, data.Name);
      grd.SetText(row, UMSVOR_COL_VWZ, data.Vwz);
      grd.SetText(row, UMSVOR_COL_BDT, data.Datum);
      grd.SetText(row, UMSVOR_COL_BET, MibelixProcs.FormatBetragOut(data.Betrag));
      grd.SetText(row, UMSVOR_COL_WHR, data.Waehrung);

      // The row is still shown with its amount, but a zero value leaves income, expenditure and
      // balance unchanged.
      if (data.Waehrung != kto.KontoWährung)  // Fremdwährung zählt nicht
      {
        data.BetragWert = 0;
      }
      // Ein- und Ausgaben
      if (data.BetragWert > 0)
      {
        Einnahmen += data.BetragWert;
      }
      else
      {
        Ausgaben -= data.BetragWert;
      }
      // Saldo
      Saldo = System.Math.Round((Saldo + data.BetragWert), 2);
      grd.SetText(row, UMSVOR_COL_SDO, MibelixProcs.FormatBetragOut(Saldo));
      grd.SetText(row, UMSVOR_COL_KTO, data.Kontoname);
      grd.SetText(row, UMSVOR_COL_NOT, data.Notiz);
      grd.SetRowData(row, row);// wird für Undo benötigt
      grd.SetRowDataAsObject(row, data);
    }
  }
}
