/*
 * Builds print previews for the banking program: booking details, payment receipts, order details,
 * a balance confirmation, statement-style listings and a booking list. The print routines first
 * call PrintInit to create the Print/PrintDirector pair and choose the layout file. Next they fill
 * the page frame with PrintHeader, PrintHeaderKonto or PrintHeaderUms, mostly followed by
 * PrintFooter. Private helpers then add tables to named blocks of the PrintDirector, and
 * Print.ShowPreview displays the result. Rows come either from in-memory MibelixUmsatz lists held
 * by a grid or from RecordSet cursors on the Aufträge and Umsätze tables. The receipt routines
 * also write back to the database, setting Beleg to 0 once the user confirms.
 */
using Mibelix;
using Mibelix.Banco;
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Option;
using Mibelix.Banco.Print;
using Mibelix.Banco.Print.Drawing;
using Mibelix.Banco.Print.Objects;
using Mibelix.Banco.Procs;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;

namespace Mibelix.Banco.Exe
{
  using Print = Mibelix.Banco.Print.Print;
  public static class clsDruck
  {
    /// <summary>
    /// Opens the print-range dialog modally over the main window and returns whatever options the
    /// dialog holds after it closes. No selection-only preset is passed, and -1 is passed as the
    /// area number.
    /// </summary>
    public static DruckOptionen WähleDruckBereich(DruckModus modus, MibelixGridBase grid = null, MibelixGridBase gridDetails = null)
    {
      try
      {
        // The fifth argument is the area number; -1 is the value the two grid-based overloads use.
        var frmDruck = new frmDruckBereich(modus, grid, false, gridDetails, -1);
        frmDruck.Owner = Global.MainWin;
        frmDruck.ShowDialog();
        // The options are read after ShowDialog returns, so they hold the state the user left in
        // the dialog, whichever button closed it.
        DruckOptionen Ret = frmDruck.Options;
        return Ret;
      }
      catch (Exception exc)
      {
        // Any failure is shown in a message box titled with the method name, and a default
        // DruckOptionen is returned so the caller still gets an object.
        System.Windows.MessageBox.Show(exc.Message, System.Reflection.MethodInfo.GetCurrentMethod().Name);
        return new DruckOptionen();
      }
    }

    /// <summary>
    /// Same as the first overload, but bMarkierung is passed on to the dialog instead of false.
    /// </summary>
    public static DruckOptionen WähleDruckBereich(DruckModus modus, bool bMarkierung, MibelixGridBase grid = null, MibelixGridBase gridDetails = null)
    {
      try
      {
        var frmDruck = new frmDruckBereich(modus, grid, bMarkierung, gridDetails, -1);
        frmDruck.Owner = Global.MainWin;
        frmDruck.ShowDialog();
        DruckOptionen Ret = frmDruck.Options;
        return Ret;
      }
      catch (Exception exc)
      {
        System.Windows.MessageBox.Show(exc.Message, System.Reflection.MethodInfo.GetCurrentMethod().Name);
        return new DruckOptionen();
      }
    }
    /// <summary>
    /// Variant for a numbered print area: the mode is always DruckModus.List and no detail grid is
    /// passed. The caller's BereichNummer replaces the -1 used by the other overloads.
    /// </summary>
    public static DruckOptionen WähleDruckBereich(int BereichNummer, bool bMarkierung, MibelixGridBase grid = null)
    {
      try
      {
        // Unlike the other overloads, the area number comes from the caller here.
        var frmDruck = new frmDruckBereich(DruckModus.List, grid, bMarkierung, null, BereichNummer);
        frmDruck.Owner = Global.MainWin;
        frmDruck.ShowDialog();
        DruckOptionen Ret = frmDruck.Options;
        return Ret;
      }
      catch (Exception exc)
      {
        System.Windows.MessageBox.Show(exc.Message, System.Reflection.MethodInfo.GetCurrentMethod().Name);
        return new DruckOptionen();
      }
    }

    /// <summary>
    /// Adds one detail block for an in-memory booking: a two-column label/value table, then a
    /// header, a spacer and a blank text line. Index becomes part of the block's name and key, so
    /// each call in a loop needs a distinct value.
    /// </summary>
    static void DruckUmsatzDetails(PrintDirector pd, MibelixUmsatz ums, int Index, bool bLandscape, bool bSaldo, bool bOffen = false)
    {
      string Text = "", Buch, Name, KontoNr, BLZ;

      // Column widths add up to 2700 in landscape and 1800 in portrait. The other detail tables in
      // this class use the same totals.
      Table TabBeleg = PrintCreateTable(pd);
      TabBeleg.Header = false;

      if (bLandscape)
      {
        TabBeleg.Columns.Add("1", "", 700, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
        TabBeleg.Columns.Add("2", "", 2000, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
      }
      else
      {
        TabBeleg.Columns.Add("1", "", 600, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
        TabBeleg.Columns.Add("2", "", 1200, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
      }

      TableRow TR = TabBeleg.Rows.Add();

      TR.Cells["1"].Text = "Buchungsdatum";
      TR.Cells["2"].Text = MibelixProcs.ConvHbci2DateString(ums.Buchungsdatum);

      TR = TabBeleg.Rows.Add();
      TR.Cells["1"].Text = "Wertstellungsdatum";
      TR.Cells["2"].Text = MibelixProcs.ConvHbci2DateString(ums.Wertstellungsdatum);

      TR = TabBeleg.Rows.Add();
      TR.Cells["1"].Text = "Vorgang";
      TR.Cells["2"].Text = ums.Buchungstext;

      TR = TabBeleg.Rows.Add();
      TR.Cells["1"].Text = "Name";
      TR.Cells["2"].Text = ums.Name.Replace('\t', ' ');

      KontoNr = ums.Kontonummer;
      BLZ = ums.BLZ_Konto;

      // The label pair depends on the counterpart's account: an IBAN is printed formatted and
      // paired with "BIC", anything else is printed as Kontonummer with "BLZ". In both cases the
      // second value is taken from BLZ_Konto.
      if (clsSepa.IsIBAN(KontoNr))
      {
        TR = TabBeleg.Rows.Add();
        TR.Cells["1"].Text = "IBAN";
        TR.Cells["2"].Text = clsSepa.FormatIBAN(KontoNr);

        TR = TabBeleg.Rows.Add();
        TR.Cells["1"].Text = "BIC";
        TR.Cells["2"].Text = BLZ;
      }
      else
      {
        TR = TabBeleg.Rows.Add();
        TR.Cells["1"].Text = "Kontonummer";
        TR.Cells["2"].Text = KontoNr;

        TR = TabBeleg.Rows.Add();
        TR.Cells["1"].Text = "BLZ";
        TR.Cells["2"].Text = BLZ;
      }

      string Wae = ums.Währung;

      TR = TabBeleg.Rows.Add();
      TR.Cells["1"].Text = "Betrag";
      TR.Cells["2"].Text = Wae + " " + MibelixProcs.FormatBetragOut(ums.Betrag);


      // The purpose text is read piece by piece with DbSplitWert, indices 1 to 14, and non-empty
      // pieces are kept. Each piece gets a trailing line break, so pieces "A", "" and "B" give
      // "A\nB\n". AutoRowHeight lets the row grow with the number of lines.
      Text = ums.Verwendungszweck;
      string Vwz2 = "", VwzTmp;
      for (int i = 1; i <= 14; i++)
      {
        VwzTmp = clsDb.DbSplitWert(Text, i);
        if (VwzTmp != "") Vwz2 += VwzTmp + "\n";
      }
      TR = TabBeleg.Rows.Add();
      TR.Cells["1"].Text = "Verwendungszweck";
      TR.Cells["2"].Text = Vwz2;
      TR.AutoRowHeight = true;

      Text = "";
      int lKat = ums.Kategorie;
      // Category 0 means no category row. When the category has a parent, the parent name is
      // appended in parentheses, for example "Miete (Wohnen)".
      if (lKat != 0)
      {
        if (User.Kategorien.ParentName(lKat) != "") Text = " (" + User.Kategorien.ParentName(lKat) + ")";

        TR = TabBeleg.Rows.Add();
        TR.Cells["1"].Text = "Kategorie";
        TR.Cells["2"].Text = User.Kategorien.NameByID(lKat) + Text;
      }

      if (bSaldo)
      {
        TR = TabBeleg.Rows.Add();
        TR.Cells["1"].Text = "Saldo davor";
        TR.Cells["2"].Text = MibelixProcs.FormatBetragOut(ums.SaldoVor);

        TR = TabBeleg.Rows.Add();
        TR.Cells["1"].Text = "Saldo danach";
        TR.Cells["2"].Text = MibelixProcs.FormatBetragOut(ums.Saldo);
      }

      if (ums.Notiz != "")
      {
        TR = TabBeleg.Rows.Add();
        TR.Cells["1"].Text = "Notiz";
        TR.Cells["2"].Text = ums.Notiz;
      }

      if (ums.Primanota != "")
      {
        TR = TabBeleg.Rows.Add();
        TR.Cells["1"].Text = "Primanota";
        TR.Cells["2"].Text = ums.Primanota.Trim();
      }

      // The EndToEndId row appears only when the UmsDruckEndToEndId flag is set and the value is
      // non-empty.
      if (BralaLia.GetFlag(BralaLia.mibelixFlags.UmsDruckEndToEndId))
      {
        if (ums.EndToEndID != "")
        {
          TR = TabBeleg.Rows.Add();
          TR.Cells["1"].Text = "Referenz (EndToEndId)";
          TR.Cells["2"].Text = ums.EndToEndID.Trim();
        }
      }

      // AuszugsNr & SeitenNr 
      if ((ums.AuszugNummer != 0) || (ums.SeitenNummer != 0))
      {
        // Only the value column is filled. The row is printed when either number is non-zero, so a
        // booking with statement 0 and page 3 prints "Auszug 0  Seite 3".
        TR = TabBeleg.Rows.Add();
        TR.Cells["2"].Text = "Auszug " + ums.AuszugNummer.ToString() + "  Seite " + ums.SeitenNummer.ToString();
      }

      // A new block is created for each booking, keyed by Index. The header, table, spacer and
      // blank line are then appended to it in that order.
      Block Block = pd.NewBlock("Umsatz " + Index.ToString(), Index.ToString());

      Block.StartRegion();
      Block.AddHeader(1, "Umsatz-Details ", "");
      Block.AddTable(TabBeleg);
      Block.EndRegion();
      Block.AddSpacer(1);
      Block.AddText(1, "  ");
    }
    #region "DruckZahlungsbeleg"
    /// <summary>
    /// Opens a RecordSet over the Aufträge rows with Typ 1 that still carry a receipt mark, and
    /// returns it through rs for the caller to print from. The result is true when at least one row
    /// exists. bSammel becomes true as soon as a row with a non-zero sammelID or SendDirekt is met.
    /// On an exception the result is false and bSammel stays false.
    /// </summary>
    static bool DruckBelegVorhanden(out bool bSammel, bool bLast, ref RecordSet rs)
    {
      bSammel = false;

      try
      {
        bool Ret = false;
        string sWhere = "";

        // With bLast any Beleg value above 0 counts as unprinted; otherwise only Beleg = 1 counts.
        if (bLast) sWhere = "> 0"; else sWhere = "= 1";


        Log.Add("DruckBelegVorhanden für " + sWhere);
        // Rows are sorted by KontoID, which DruckZahlungsBeleg relies on to detect account
        // changes.
        rs = new RecordSet("SELECT * FROM Aufträge WHERE Typ = 1 AND Beleg " + sWhere + " ORDER BY KontoID", User.Db);

        rs.MoveFirst();
        // Reaching the first row already makes the result true. The scan continues only to find
        // out whether some row belongs to a batch, and it stops at the first such row. The cursor
        // is left where the loop ended, so callers must call MoveFirst before reading.
        while (!rs.EOF)
        {
          Ret = true;
          if ((rs.GetLong("sammelID") != 0) || (rs.GetLong("SendDirekt") != 0))
          {
            bSammel = true;
            Log.Add("DruckBelegVorhanden: Sammel = true");
            break;
          }
          else
            rs.MoveNext();
        }

        Log.Add("DruckBelegVorhanden Result = " + Ret.ToString());

        return Ret;
      }
      catch (Exception exc)
      {
        System.Windows.MessageBox.Show(exc.Message, System.Reflection.MethodInfo.GetCurrentMethod().Name);
        return false;
      }
    }

    /// <summary>
    /// Record-based counterpart of the in-memory detail printer for a single booking row. It adds
    /// the Referenz/Bankreferenz and Buchungsschlüssel rows, and it falls back to the account
    /// currency. The block is always named "Umsatz 1" with key "1", so it is meant for one row per
    /// document.
    /// </summary>
    static void DruckUmsatzDetails(PrintDirector pd, Db.RecordSet rs, bool bLandscape, bool bSaldo, bool bOffen = false)
    {
      string Text = "", Buch, Waehrung, Name, KontoNr, BLZ;

      Table TabBeleg = PrintCreateTable(pd);
      TabBeleg.Header = false;

      if (bLandscape)
      {
        TabBeleg.Columns.Add("1", "", 700, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
        TabBeleg.Columns.Add("2", "", 2000, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
      }
      else
      {
        TabBeleg.Columns.Add("1", "", 600, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
        TabBeleg.Columns.Add("2", "", 1200, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
      }

      TableRow TR = TabBeleg.Rows.Add();

      TR.Cells["1"].Text = "Buchungsdatum";
      TR.Cells["2"].Text = MibelixProcs.ConvHbci2DateString(rs.GetValue("Buchungsdatum"));


      TR = TabBeleg.Rows.Add();
      TR.Cells["1"].Text = "Wertstellungsdatum";
      TR.Cells["2"].Text = MibelixProcs.ConvHbci2DateString(rs.GetValue("WertstellungsDatum"));

      TR = TabBeleg.Rows.Add();
      TR.Cells["1"].Text = "Buchungstext";
      TR.Cells["2"].Text = rs.GetValue("Buchungstext");

      // RsPrim is the same RecordSet object as rs, so both names read the current row.
      RecordSet RsPrim = rs;

      TR = TabBeleg.Rows.Add();
      TR.Cells["1"].Text = "Name";
      TR.Cells["2"].Text = RsPrim.GetValue("Name").Replace('\t', ' ');

      KontoNr = RsPrim.GetValue("KontoNummer");
      BLZ = RsPrim.GetValue("BLZ_Konto");

      if (clsSepa.IsIBAN(KontoNr))
      {
        TR = TabBeleg.Rows.Add();
        TR.Cells["1"].Text = "IBAN";
        TR.Cells["2"].Text = clsSepa.FormatIBAN(KontoNr);

        TR = TabBeleg.Rows.Add();
        TR.Cells["1"].Text = "BIC";
        TR.Cells["2"].Text = BLZ;
      }
      else
      {
        TR = TabBeleg.Rows.Add();
        TR.Cells["1"].Text = "Kontonummer";
        TR.Cells["2"].Text = KontoNr;

        TR = TabBeleg.Rows.Add();
        TR.Cells["1"].Text = "BLZ";
        TR.Cells["2"].Text = BLZ;
      }

      Waehrung = rs.GetValue("Währung");

      // An empty booking currency is replaced by the KontoWährung column of the same row.
      if (Waehrung == "") Waehrung = rs.GetValue("KontoWährung");

      TR = TabBeleg.Rows.Add();
      TR.Cells["1"].Text = "Betrag";
      TR.Cells["2"].Text = Waehrung + " " + MibelixProcs.FormatBetragOut(rs.GetValue("Betrag"));


      string Vwz = RsPrim.GetValue("Vwz");
      string Vwz2 = "", VwzTmp;
      for (int i = 1; i <= 14; i++)
      {
        VwzTmp = clsDb.DbSplitWert(Vwz, i);
        if (VwzTmp != "") Vwz2 += VwzTmp + "\n";
      }
      TR = TabBeleg.Rows.Add();
      TR.Cells["1"].Text = "Verwendungszweck";
      TR.Cells["2"].Text = Vwz2;
      TR.AutoRowHeight = true;

      Text = "";
      int lKat = rs.GetLong("Kategorie");
      if (lKat != 0)
      {
        if (User.Kategorien.ParentName(lKat) != "") Text = " (" + User.Kategorien.ParentName(lKat) + ")";

        TR = TabBeleg.Rows.Add();
        TR.Cells["1"].Text = "Kategorie";
        TR.Cells["2"].Text = User.Kategorien.NameByID(lKat) + Text;
      }

      if (bSaldo)
      {
        TR = TabBeleg.Rows.Add();
        TR.Cells["1"].Text = "Saldo davor";
        TR.Cells["2"].Text = MibelixProcs.FormatBetragOut(rs.GetValue("SaldoVor"));

        TR = TabBeleg.Rows.Add();
        TR.Cells["1"].Text = "Saldo danach";
        TR.Cells["2"].Text = MibelixProcs.FormatBetragOut(rs.GetValue("SaldoNach"));
      }

      if (rs.GetValue("Notiz") != "")
      {
        TR = TabBeleg.Rows.Add();
        TR.Cells["1"].Text = "Notiz";
        TR.Cells["2"].Text = rs.GetValue("Notiz");
      }

      if (rs.GetValue("Primanota") != "")
      {
        TR = TabBeleg.Rows.Add();
        TR.Cells["1"].Text = "Primanota";
        TR.Cells["2"].Text = rs.GetValue("Primanota").Trim();
      }

      // The row is printed when either reference is non-empty. Both values are trimmed and joined
      // with " / ", so only one present gives "ABC / ".
      if ((rs.GetValue("Referenz") != "") || (rs.GetValue("BankReferenz") != ""))
      {
        TR = TabBeleg.Rows.Add();
        TR.Cells["1"].Text = "Referenz / Bankreferenz";
        TR.Cells["2"].Text = rs.GetValue("Referenz").Trim() + " / " + rs.GetValue("BankReferenz").Trim();
      }

      if (BralaLia.GetFlag(BralaLia.mibelixFlags.UmsDruckEndToEndId))
      {
        if (rs.GetValue("EndToEndId") != "")
        {
          TR = TabBeleg.Rows.Add();
          TR.Cells["1"].Text = "Referenz (EndToEndId)";
          TR.Cells["2"].Text = rs.GetValue("EndToEndId").Trim();
        }
      }

      if (rs.GetValue("BuchungsSchlüssel") != "")
      {
        TR = TabBeleg.Rows.Add();
        TR.Cells["1"].Text = "Buchungsschlüssel";
        TR.Cells["2"].Text = rs.GetValue("BuchungsSchlüssel").Trim();
      }

      // AuszugsNr & SeitenNr 
      if ((rs.GetLong("AuszugNummer") != 0) | (rs.GetLong("SeitenNummer") != 0))
      {
        // As in the in-memory version, only the value column is filled.
        TR = TabBeleg.Rows.Add();
        TR.Cells["2"].Text = "Auszug " + rs.GetLong("AuszugNummer").ToString() + "  Seite " + rs.GetLong("SeitenNummer").ToString();
      }

      Block Block = pd.NewBlock("Umsatz 1", "1");

      Block.StartRegion();
      Block.AddHeader(1, "Umsatz-Details ", "");
      Block.AddTable(TabBeleg);
      Block.EndRegion();
      Block.AddSpacer(1);
      Block.AddText(1, "  ");
    }

    /// <summary>
    /// Entry point for printing outstanding payment receipts. It checks for marked orders, asks for
    /// confirmation and then prints them. bAutoNachSend marks a call made automatically after
    /// sending: it moves the default to the second button and suppresses the "nothing to print"
    /// message.
    /// </summary>
    public static void DruckAnfrageBeleg(bool bAutoNachSend)
    {
      bool bSammel;
      bool bLast;
      Option.BralaLia.mibelixFlags DefBtn;
      Db.RecordSet rsSql = null;

      Log.Add(System.Reflection.MethodInfo.GetCurrentMethod().Name);

      // This flag decides whether any positive Beleg value or only Beleg = 1 counts as outstanding
      // (see DruckBelegVorhanden).
      bLast = Option.BralaLia.GetFlag(BralaLia.mibelixFlags.ZahlBelegImmerLetzterNeuerSatz);

      if (DruckBelegVorhanden(out bSammel, bLast, ref rsSql))
      {
        // For the automatic call the second button is made the default. For a manual call the
        // first button is the default.
        if (bAutoNachSend) DefBtn = Option.BralaLia.mibelixFlags.MsgBox_DefButton2;
        else
          DefBtn = Option.BralaLia.mibelixFlags.MsgBox_DefButton1;

        Log.Add(System.Reflection.MethodInfo.GetCurrentMethod().Name + ": MsgBox");

        if (Option.BralaLia.MsgBox("Möchten Sie jetzt alle noch ungedruckten Belege für die Zahlungen drucken?", Global.ProgrammName,
            MessageBoxButton.YesNo, DefBtn) == MessageBoxResult.Yes)
        {
          Log.Add(System.Reflection.MethodInfo.GetCurrentMethod().Name + " MsgBox ja");
          DruckZahlungsBeleg(bSammel, bLast, rsSql);
        }
      }
      else
      {
        // The "no receipts" notice appears only for a manual call, so an automatic call with
        // nothing pending stays silent.
        if (!bAutoNachSend)
          Option.BralaLia.MsgBox("Es sind keine ungedruckten Belege vorhanden.");
      }
    }

    /// <summary>
    /// Prints receipts from the RecordSet opened by DruckBelegVorhanden in two passes over the same
    /// cursor. The first pass prints orders without a sammelID through DruckAuftragDetails. The
    /// second pass, run only when bSammel is true, prints each batch through clsSammel. After the
    /// preview the user may mark every row of the set as printed.
    /// </summary>
    static void DruckZahlungsBeleg(bool bSammel, bool bLast, Db.RecordSet rs)
    {
      int KontoID = 0, Index = 0;
      bool NewBlock = false;

      bool bErsterSatz = true;
      int BelegProSeite;
      bool BelegIsUeber;

      Print p;
      PrintDirector pd;
      Table Table = new Table();
      Block Block = new Block("Beleg", "ID");

      BelegProSeite = Option.BralaLia.Setting.DruckBelegProSeite;
      // Receipts per page must be 1 to 3. Any other setting, for example 0 or 4, falls back to 2.
      if (BelegProSeite < 1 || BelegProSeite > 3) BelegProSeite = 2;

      // Only with two receipts per page does DruckAuftragDetails get bZahlBeleg, which adds a
      // filler row to space the receipts.
      BelegIsUeber = (BelegProSeite == 2);

      // A closed set means nothing can be printed, so the method returns before a print document
      // is created.
      if (rs.State() != Db.RecordSet.States.adStateOpen) return;

      PrintInit(out p, out pd);

      pd.Landscape = false;
      PrintHeader(pd, "Zahlungsbeleg", "", "", "", "");
      PrintFooter(pd, Global.ProgrammName);

      // NewBlock is recomputed for each row. A page break is set when the KontoID changes from the
      // previous single payment, or before every payment after the first when one receipt per page
      // is configured.
      rs.MoveFirst();
      while (!rs.EOF)
      {
        NewBlock = false;

        // Single payments are printed in this first pass. Orders that belong to a batch (sammelID)
        // are skipped here, and batches are printed in the second pass
        // below.
        if (rs.GetLong("sammelID") == 0)
        {
          // erstes Element im RS
          if (bErsterSatz)
          {
            KontoID = rs.GetLong("KontoID");
            bErsterSatz = false;
          }
          else
            // Kontoänderung oder ein Beleg pro Seite, dann neue Seite
            if ((KontoID != rs.GetLong("KontoID")) || (BelegProSeite == 1))
          {
            // The first single payment never starts with a page break; each later one does when
            // the account changes, because rows arrive sorted by KontoID.
            NewBlock = true;
            KontoID = rs.GetLong("KontoID");
          }

          Index++;

          // Orders whose account is no longer known to User.Konten are skipped but still count
          // toward Index, so block keys stay unique.
          if (User.Konten.Exists(KontoID))
          {
            DruckAuftragDetails(pd, rs, true, Index, false, BelegIsUeber, Block, NewBlock);
          }
        }
        rs.MoveNext();
      }

      // Batch pass: Index continues from the first pass, so block keys do not collide. After the
      // first batch, NewBlock is forced to true, so each later batch begins with a page break.
      if (bSammel)
      {
        rs.MoveFirst();
        while (!rs.EOF)
        {
          if (rs.GetLong("sammelID") != 0)
          {
            Index++;

            // This batch call receives NewBlock as left by the first pass (that is, by its last
            // row) or by the previous batch.
            clsSammel.SammelZahlungsbelegPageDruckModMain(pd, rs.GetLong("sammelID"), Index, Block, NewBlock);
            NewBlock = true;
          }
          rs.MoveNext();
        }
      }

      p.ShowPreview(pd);


      // Marking is offered only after the preview is closed. A "Yes" sets Beleg to 0 on every row
      // of the set, batch rows included, so none of them qualify in DruckBelegVorhanden again.
      if (BralaLia.MsgBox("Möchten Sie jetzt alle diese Zahlungen als gedruckt markieren?",
        Global.ProgrammName, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
      {
        rs.MoveFirst();
        while (!rs.EOF)
        {
          // Update is called per row so each change is written before the cursor moves on.
          rs.SetLong("Beleg", 0);
          rs.Update();
          rs.MoveNext();
        }
      }
    }
    #endregion
    /// <summary>
    /// Prints order details, either for the grid's selected rows or for all rows of rs, into one
    /// preview. bAlteAufträge selects the "sent" rather than "created" label. opt.Querformat sets
    /// both the page orientation and the table widths.
    /// </summary>
    public static void PrintAuftragDetails(Db.RecordSet rs, MibelixDataGrid grd, bool bAlteAufträge, DruckOptionen opt)
    {
      Print p;
      PrintDirector pd;

      PrintInit(out p, out pd);

      pd.Landscape = opt.Querformat;
      PrintHeader(pd, "Auftrag-Details", "", "", "", "");
      PrintFooter(pd, Global.ProgrammName);


      // In selection mode rs is not used; each selected value is taken as an order ID and looked
      // up with clsDb.sucheAuftrag.
      if (opt.Bereich == DruckBereich.Selection)
      {
        Db.RecordSet rsSel = new RecordSet();

        for (int i = 0; i < grd.SelectedRows.Count; i++)
        {
          // SelectedRows holds order IDs, and the loop position i becomes the block key.
          int iAuftragID = grd.SelectedRows[i];
          if (clsDb.sucheAuftrag(iAuftragID, rsSel))
          {
            DruckAuftragDetails(pd, rsSel, bAlteAufträge, i, opt.Querformat);
            // The set is closed after each use so that the next sucheAuftrag call can open it
            // again. IDs that are not found are skipped silently.
            rsSel.Close();
          }

        }
      }
      else
      {
        // Rows are numbered from 0 in cursor order, and the number becomes the block key.
        rs.MoveFirst();
        int i = 0;
        while (!rs.EOF)
        {
          DruckAuftragDetails(pd, rs, bAlteAufträge, i, opt.Querformat);
          rs.MoveNext();
          i++;
        }
      }
      p.ShowPreview(pd);
    }

    /// <summary>
    /// Prints receipts for the selected orders. The Kennung code decides how: codes of the first
    /// list print as one order via DruckAuftragDetails, codes of the second list print the whole
    /// batch given by SammelID, and any other code only raises a message. Nothing happens when no
    /// row is selected. After the preview the user may mark the selection as printed.
    /// </summary>
    public static void PrintZahlungsbelegSel(MibelixDataGrid grd)

    {
      int iSel = grd.SelectedRows.Count;
      string s = "";

      Db.RecordSet rs = new RecordSet();

      Print p;
      PrintDirector pd;
      Block block;
      Table table;

      int BelegProSeite;
      BelegProSeite = Option.BralaLia.Setting.DruckBelegProSeite;
      // Same 1-to-3 rule as in DruckZahlungsBeleg; anything else becomes 2.
      if (BelegProSeite < 1 || BelegProSeite > 3) BelegProSeite = 2;

      // Only two receipts per page adds the spacing filler row to single-order receipts.
      bool BelegIsUeber = (BelegProSeite == 2);

      if (iSel > 0)
      {
        PrintInit(out p, out pd);

        pd.Landscape = false;
        PrintHeader(pd, "Zahlungsbeleg", "", "", "", "");
        PrintFooter(pd, Global.ProgrammName);


        for (int i = 0; i < grd.SelectedRows.Count; i++)
        {
          int iAuftragID = grd.SelectedRows[i];
          if (clsDb.sucheAuftrag(iAuftragID, rs))
          {
            string AuftragsArt = rs.GetValue("Kennung");
            // The selection position i is the block key here, while batch blocks use the order ID.
            // A single order and a batch could therefore share a key only if an ID equals a
            // selection position.
            if (AuftragsArt == "HKUEB" ||
                AuftragsArt == "HKIPZ" ||
                AuftragsArt == "HKAOM" ||
                AuftragsArt == "HKAUB" ||
                AuftragsArt == "HKAUP" ||
                AuftragsArt == "HKCCS" ||
                AuftragsArt == "HKCSE" ||
                AuftragsArt == "HKLAS" ||
                AuftragsArt == "HKDSE" ||
                AuftragsArt == "HKDSC" ||
                AuftragsArt == "HKBSE")
            {
              DruckAuftragDetails(pd, rs, true, i, false, BelegIsUeber);
            }
            else if (AuftragsArt == "HKSUB" ||
                     AuftragsArt == "HKSLA" ||
                     AuftragsArt == "HKCCM" ||
                     AuftragsArt == "HKDME" ||
                     AuftragsArt == "HKBME" ||
                     AuftragsArt == "HKDMC" ||
                     AuftragsArt == "HKCME" ||
                     AuftragsArt == "HKIPM")
            {
              // For batch codes the SammelID of the found row identifies the batch. clsSammel
              // fills a table created here, and the table is placed in a block named after the
              // order ID.
              int iSammelID = rs.GetLong("SammelID");
              table = PrintCreateTable(pd);
              table.AutoRowHeight = true;
              block = pd.NewBlock(iAuftragID.ToString(), iAuftragID.ToString());
              block.StartRegion();

              // The batch content is written into table and block before they are closed off
              // below.
              clsSammel.SammelZahlungsbelegPageDruck(grd, table, iSammelID, block);

              block.AddTable(table);
              block.AddSpacer(1);
              block.AddText(1, "  ");
              block.EndRegion();

            }
            else
            {
              Option.BralaLia.MsgBox("Für den markierten Auftrag kann kein Beleg gedruckt werden");
            }
            rs.Close();
          }
          else
          {
            Option.BralaLia.MsgBox("Auftrag nicht gefunden");
          }
        }
        p.ShowPreview(pd);

        // German plural suffix: one selected row gives "Zahlung", two or more give "Zahlungen".
        if (iSel > 1) s = "en";

        if (BralaLia.MsgBox("Möchten Sie jetzt diese Zahlung" + s + " als gedruckt markieren?", Global.ProgrammName,
          MessageBoxButton.YesNo) == MessageBoxResult.Yes)
        {
          // Each selected order is looked up again by ID, because rs was closed after printing.
          // Every order that is found gets Beleg = 0, including one whose code allowed no receipt.
          for (int i = 0; i < grd.SelectedRows.Count; i++)
          {
            int iAuftragID = grd.SelectedRows[i];
            if (clsDb.sucheAuftrag(iAuftragID, rs))
            {
              rs.SetLong("Beleg", 0);
              rs.Update();
              rs.Close();
            }
          }
        }
      }
    }



    /// <summary>
    /// Appends one order as a two-column table in a new block keyed by Index. The rows are status,
    /// feedback, TAN, own account, then either the payment data (when Betrag is non-empty) or a
    /// generic order text. The incoming Block argument is replaced by a fresh block from pd.
    /// bAddPageBreak puts a page break at the start of that block, and bZahlBeleg adds a filler row
    /// for two-per-page receipts.
    /// </summary>
    static void DruckAuftragDetails(PrintDirector pd, Db.RecordSet rs, bool bAlteAuftraege, int Index, bool bLandscape = false,
                                    bool bZahlBeleg = false, Block Block = null, bool bAddPageBreak = false)
    {
      string Soll, Text, Status;
      bool bStatFin = false;
      int sub = 0;

      Table Table2 = PrintCreateTable(pd);
      Table2.Header = false;

      if (bLandscape)
      {
        Table2.Columns.Add("1", "", 700, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
        Table2.Columns.Add("2", "", 2000, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
      }
      else
      {
        Table2.Columns.Add("1", "", 600, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
        Table2.Columns.Add("2", "", 1200, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
      }

      // The own account is read from User.Konten by the row's KontoID, not from the order row
      // itself.
      int KontoId = rs.GetLong("KontoID");
      KontoDaten kt = User.Konten.ItemByID(KontoId);
      string KontoNr = kt.KontoNummer, BlzKonto = kt.BLZ_Konto, Wae = kt.KontoWährung;

      // The label depends only on bAlteAuftraege; the date and time in the row come from the Datum
      // and Zeit columns.
      if (bAlteAuftraege) Soll = "Auftrag gesendet";
      else
        Soll = "Auftrag erstellt";

      TableRow TR = Table2.Rows.Add();
      TR.Cells["1"].Text = Soll;
      TR.Cells["2"].Text = "am " + MibelixProcs.ConvHbci2DateString(rs.GetValue("Datum")) + " um " + MibelixProcs.ConvTime2String(rs.GetValue("Zeit")) + " Uhr";

      // Status values not listed below keep the "sent"/"created" label. Only ausgeführt, Warnung
      // and Fehler count as final, and only final states get a feedback row from ErrText.
      Status = Soll;
      switch (rs.GetLong("status"))
      {
        case (int)MibelixAufträge.MibelixStatus.bearbeitet:
          Status = "ausgeführt";
          bStatFin = true;
          break;

        case (int)MibelixAufträge.MibelixStatus.sendebereit:
          Status = "sendebereit";
          break;

        case (int)MibelixAufträge.MibelixStatus.zurückgestellt:
          Status = "zurückgestellt";
          break;

        case (int)MibelixAufträge.MibelixStatus.warnung:
          Status = "Warnung";
          bStatFin = true;
          break;

        case (int)MibelixAufträge.MibelixStatus.fehler:
          Status = "Fehler!";
          bStatFin = true;
          break;
      }

      TR = Table2.Rows.Add();
      TR.Cells["1"].Text = "Status";
      TR.Cells["2"].Text = Status;

      if (bStatFin)
      {
        Text = "";
        Text = rs.GetValue("ErrText");
        TR = Table2.Rows.Add();
        TR.Cells["1"].Text = "Rückmeldungen";
        TR.Cells["2"].Text = Text;
      }

      if (rs.GetValue("TAN") != "")
      {
        TR = Table2.Rows.Add();
        TR.Cells["1"].Text = "Verwendete TAN";
        TR.Cells["2"].Text = rs.GetValue("TAN");
      }

      string KontoName = kt.KontoName, BankName = kt.BankName;

      // Builds "<Kontonummer> (<Name>) bei: <Bank>(BLZ: <BLZ>)". The part in parentheses is left
      // out when the account has no name.
      Status = KontoNr + " ";
      if (KontoName != "") Status = Status + "(" + KontoName + ") ";
      Status = Status + "bei: " + BankName + "(BLZ: " + BlzKonto + ")";

      TR = Table2.Rows.Add();
      TR.Cells["1"].Text = "Konto";
      TR.Cells["2"].Text = Status;


      // An empty Betrag selects the short form, in which clsHbSubs.HbAuftragsText produces a
      // single descriptive row.
      if (rs.GetValue("Betrag") != "")
      {
        Text = HbciSegmente.GetSegmentText(rs.GetValue("Kennung"));

        TR = Table2.Rows.Add();
        TR.Cells["1"].Text = "Auftrag";
        TR.Cells["2"].Text = Text;

        if (rs.GetValue("EmpfKonto") != "")
        {
          TR = Table2.Rows.Add();
          TR.Cells["1"].Text = "Empfängerkonto:";
          TR.Cells["2"].Text = clsSepa.FormatIBAN(rs.GetValue("EmpfKonto")) + " / " + rs.GetValue("EmpfBLZ");
        }

        if (rs.GetValue("Name") != "")
        {
          TR = Table2.Rows.Add();
          TR.Cells["1"].Text = "Empfänger:";
          TR.Cells["2"].Text = rs.GetValue("Name").Replace('\t', ' ');
        }

        TR = Table2.Rows.Add();
        TR.Cells["1"].Text = "Betrag:";
        TR.Cells["2"].Text = rs.GetValue("Währung") + " " + rs.GetValue("Betrag");


        sub = 0;

        // sub counts the non-empty purpose pieces (at most 14); the filler row height below
        // depends on it. Pieces are joined with line breaks and no trailing one.
        string vwzzeug = rs.GetValue("Vwz");
        string Vwz = "";
        for (int i = 1; i <= 14; i++)
        {
          Text = clsDb.DbSplitWert(vwzzeug, i);
          if (Text != "")
          {
            if (Vwz != "") Vwz += "\n";
            Vwz = Vwz + Text;
            sub++;
          }
        }

        TR = Table2.Rows.Add();
        TR.Cells["1"].Text = "Verwendungszweck:";
        TR.Cells["2"].Text = Vwz;
        TR.AutoRowHeight = true;

        string AuftragsArt = rs.GetValue("Kennung");

        string Abbuchungsdatum = "";
        // For these six codes the date row shows "ab" with the start date (DatumVon) followed by
        // the interval text from ZeitEinheit and Turnus. Every other code shows AusfDatum. The row
        // is left out when the result is empty.
        switch (AuftragsArt)
        {
          case "HKDAE":
          case "HKDAN":
          case "HKDAL":
          case "HKCDE":
          case "HKCDL":
          case "HKCDN":
            Abbuchungsdatum="ab " + MibelixProcs.ConvHbci2DateString(rs.GetValue("DatumVon")) + " " + clsHbSubs.HbDATurnusText(rs.GetValue("ZeitEinheit"), rs.GetLong("Turnus"));
            break;
          default:
            Abbuchungsdatum = MibelixProcs.ConvHbci2DateString(rs.GetValue("AusfDatum"));
            break;
        }
        
        if (Abbuchungsdatum != "")
        {
          TR = Table2.Rows.Add();
          TR.Cells["1"].Text = "Ausführungsdatum";
          TR.Cells["2"].Text = Abbuchungsdatum;
        }

        // The stored mandate reference is passed through clsSepa.GetMandatsRef. Its returned
        // reference and the out start date are printed together, followed by a Gläubiger-ID row.
        string sMandatsRef = rs.GetValue("MandatsRef");
        if (sMandatsRef != "")
        {
          string refShortDate, refStartDate;
          sMandatsRef = clsSepa.GetMandatsRef(sMandatsRef, out refShortDate, out refStartDate);
          TR = Table2.Rows.Add();
          TR.Cells["1"].Text = "Mandatsreferenz";
          TR.Cells["2"].Text = sMandatsRef + " " + refStartDate;

          TR = Table2.Rows.Add();
          TR.Cells["1"].Text = "Gläubiger-ID";
          TR.Cells["2"].Text = rs.GetValue("GläubigerID");
        }
      }
      else
      {
        // Short form for orders without an amount; sub stays 0 here.
        Text = clsHbSubs.HbAuftragsText(rs);

        TR = Table2.Rows.Add();
        TR.Cells["1"].Text = "Auftrag";
        TR.Cells["2"].Text = Text;
      }

      if (bZahlBeleg)
      {
        // The filler shrinks by 35 for each purpose line: no lines give 700, 3 lines give 595, 14
        // lines give 210. AutoRowHeight is switched off so the fixed height applies.
        int hoehe = 700 - sub * 35;

        TR = Table2.Rows.Add();
        TR.IsSpacer = true;
        TR.AutoRowHeight = false;
        TR.Height = hoehe;
      }

      // The block key is Index as text, so callers must pass distinct indices within one document.
      Block = pd.NewBlock(Index.ToString(), Index.ToString());
      Block.StartRegion();
      // The page break comes before the table, so this order starts on a new page.
      if (bAddPageBreak) Block.AddPageBreak();
      Block.AddTable(Table2);
      Block.AddSpacer(1);
      Block.AddText(1, "  ");
      Block.EndRegion();
    }

    /// <summary>
    /// Prints a balance confirmation for one account as of the date string von. The balance is the
    /// SaldoNach of the last booking up to that date, taken in BuchungsID order. The page adds
    /// account data and a signature area, and an exception is shown in a message box.
    /// </summary>
    public static void DruckKontoStand(int KontoID, string von)
    {
      try
      {
        // Rows with Status 4 are excluded; the cursor order is BuchungsID, not booking date.
        RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE KontoId = " + KontoID.ToString() + " AND Status <> 4 ORDER BY BuchungsID", User.Db);
        if (rs.EOF) BralaLia.MsgBox("Keine Umsätze vorhanden!");
        else
        {
          string Datum = von;

          rs.MoveFirst();
          // Walks forward until the first booking whose date sorts after von and steps back one
          // row to the last booking on or before that date. The comparison is ordinal on the date
          // strings.
          while (!rs.EOF)
          {
            if (string.Compare(rs.GetValue("Buchungsdatum"), Datum) > 0)
            {
              rs.MovePrevious();
              break;
            }
            rs.MoveNext();
          }

          // No booking is later than von, so the last row is taken. The warning is shown when that
          // last booking lies before von, and printing continues anyway with its balance.
          if (rs.EOF)
          {
            // The cursor ends on the last row, whose SaldoNach is printed below.
            rs.MoveLast();
            if (string.Compare(rs.GetValue("Buchungsdatum"), Datum) < 0)
              BralaLia.MsgBox("Es ist noch kein Umsatz bis zu diesem Datum vorhanden!");
          }

          Print p;
          PrintDirector pd;

          PrintInit(out p, out pd);

          PrintHeaderKonto(pd, "Kontostand", KontoID);

          TableColumn tc;
          TableRow tr;

          Table TabKonto = PrintCreateTable(pd);
          ((TableCell)TabKonto).Font = eFont.Normal;

          tc = TabKonto.Columns.Add("Bez", "", 400, eHorizontalAlignment.Center, eVerticalAlignment.VCenter);
          tc = TabKonto.Columns.Add("Text", "", 800, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);

          KontoDaten ktd = User.Konten.ItemByID(KontoID);

          tr = TabKonto.Rows.Add();

          tr = TabKonto.Rows.Add();
          // Colspan 2 spreads the text over both columns; the date in it is the account's
          // UmsStand, not von.
          tr.Cells["Bez"].Text = "anhand der Buchungen in " + Global.ProgrammName + " (Stand: " + MibelixProcs.ConvHbci2DateString(ktd.UmsStand) + ")";
          tr.Cells["Bez"].Colspan = 2;

          tr = TabKonto.Rows.Add();
          tr.Cells["Bez"].Text = "Kontoinhaber";
          tr.Cells["Text"].Text = ktd.Inhaber;

          tr = TabKonto.Rows.Add();
          tr.Cells["Bez"].Text = "Kontonummer";
          tr.Cells["Text"].Text = ktd.KontoNummer;

          tr = TabKonto.Rows.Add();
          tr.Cells["Bez"].Text = "BLZ";
          tr.Cells["Text"].Text = ktd.BLZ_Konto;

          tr = TabKonto.Rows.Add();
          tr.Cells["Bez"].Text = "Institut";
          tr.Cells["Text"].Text = ktd.BankName;

          tr = TabKonto.Rows.Add();
          tr.Cells["Bez"].Text = "Saldo";
          tr.Cells["Bez"].Font = eFont.Important;
          // The balance is printed in the currency of the selected row, with the Important font on
          // both cells.
          tr.Cells["Text"].Text = rs.GetValue("Währung") + " " + MibelixProcs.FormatBetragOut(rs.GetValue("SaldoNach"));
          tr.Cells["Text"].Font = eFont.Important;

          tr = TabKonto.Rows.Add();

          tr = TabKonto.Rows.Add();

          tr = TabKonto.Rows.Add();
          tr.Cells["Bez"].Text = "Hiermit bestätige ich, dass dieser Konto-Saldo zu obigem Datum korrekt ist";
          tr.Cells["Bez"].Colspan = 2;

          tr = TabKonto.Rows.Add();

          tr = TabKonto.Rows.Add();
          // Bottom borders on both cells of an empty row give the line for date, place and
          // signature.
          tr.Cells["Bez"].BorderStyle = eBorderStyle.Bottom;
          tr.Cells["Text"].BorderStyle = eBorderStyle.Bottom;

          tr = TabKonto.Rows.Add();
          tr.Cells["Bez"].Text = "Datum/Ort|Unterschrift";
          tr.Cells["Bez"].Font = eFont.Small;
          tr.Cells["Text"].Text = "";



          Block b1 = pd.NewBlock("Tabelle", "1");
          b1.AddHeader(1, "Kontostand vom", MibelixProcs.ConvHbci2DateString(von));
          b1.AddTable(TabKonto);
          p.ShowPreview(pd);

        }
      }
      catch (Exception exc)
      {
        System.Windows.MessageBox.Show(exc.Message, System.Reflection.MethodInfo.GetCurrentMethod().Name);
      }
    }

    // #####################################################################################################################
    // Druck-Init + Druck-Header + Druck-footer

    public static void PrintInit(out Print p, out PrintDirector pd)
    {
      // Creates the print objects and selects the layout file from the DefaultPrintLayout setting.
      // If anything throws, the message is shown and both out values stay null.
      p = null;
      pd = null;

      try
      {
        // The setting is parsed as a number. Values outside 1 to 7 fall back to "1", so "9" loads
        // print1.xml while "3" loads print3.xml.
        string sDruckSet = BralaLia.GetSetting(BralaLia.mibelixSettings.DefaultPrintLayout);
        int iDruckSet = MibelixProcs.StringToInt(sDruckSet);

        if (iDruckSet < 1 | iDruckSet > 7) sDruckSet = "1";

        p = new Print();

        pd = new PrintDirector();
        pd.DocumentName = "MIBELIX-BanCo";
        // The design file is looked up under the skin path in the Print folder, named print plus
        // the layout number.
        pd.DesignFilename = Global.PathSkin + @"Print\print" + sDruckSet + ".xml";
        pd.IsPdfWithoutEncryption = true;
        pd.ShowTreeview = false;
      }
      catch (Exception exc)
      {
        System.Windows.MessageBox.Show(exc.Message, System.Reflection.MethodInfo.GetCurrentMethod().Name);
      }
    }

    /// <summary>
    /// Every caller gets tables from this one place. The argument 1 is passed through to
    /// CreateTable.
    /// </summary>
    public static Table PrintCreateTable(PrintDirector pd)
    {
      return pd.CreateTable(1);
    }

    /// <summary>
    /// Fills the default header's six text slots: 0 title, 1 account, 2 info text, 3 empty, 4
    /// account holder, 5 print date and time. Slot 5 is filled only when the DruckDatumUhrzeit flag
    /// is set; otherwise it stays null.
    /// </summary>
    public static void PrintHeader(PrintDirector pd, string Text, string Konto = "", string InfoText = "", string TextLinksMitte = "",
                                   string KontoInhaber = "")
    {
      Header h = pd.DefaultHeader;

      // TextLinksMitte is not placed into any slot, so a value passed for it does not appear in
      // the header.
      string[] hText = new string[] { Text, Konto, InfoText, "", KontoInhaber, null };
      if (BralaLia.Flag.DruckDatumUhrzeit)
      {
        hText[5] = DateTime.Today.ToShortDateString() + " " + DateTime.Now.ToShortTimeString();
      }

      h.DrawHeader(ref hText);
    }
    /// <summary>
    /// Draws the booking-list header built by GetHeaderUms for the active account.
    /// </summary>
    static void PrintHeaderUms(PrintDirector pd, string zeitraum="")
    {
      Header h = pd.DefaultHeader;

      string[] hText = GetHeaderUms(zeitraum);
      h.DrawHeader(ref hText);
    }

    /// <summary>
    /// Returns a six-slot header array with only the first three slots set; the other three are
    /// null.
    /// </summary>
    public static string[] GetHeader(string Text1, string Text2 = "", string Text3 = "")
    {
      string[] Ret = new string[6];

      Ret[0] = Text1;
      Ret[1] = Text2;
      Ret[2] = Text3;

      return Ret;
    }

    /// <summary>
    /// Header array for the active account: bank, BLZ and account, with the IBAN (formatted by
    /// SepaCheck) preferred over the account number.
    /// </summary>
    public static string[] GetHeader()
    {
      string[] Ret = new string[6];

      KontoDaten kt = User.Konten.ItemByID(User.AktivKontoId);

      Ret[0] = "Institut: " + kt.BankName;
      Ret[1] = "BLZ " + kt.BLZ_Konto;

      string iban = kt.IBAN;
      if (iban != "")
        Ret[2] = "Konto: " + Mibelix.Banco.Sepa.SepaCheck.FormatIBAN(iban, false) + " / " + kt.KontoName;
      else
        Ret[2] = "Konto: " + kt.KontoNummer + " / " + kt.KontoName;

      if (BralaLia.Flag.DruckUmsKontoinhaber)
      {
        // Slot 4 starts as null; concatenation with null yields just "Kontoinhaber <name>".
        Ret[4] += "Kontoinhaber " + kt.Inhaber;
      }
            
      return Ret;
    }
    /// <summary>
    /// Header array for booking lists of the active account. The title uses zeitraum unless
    /// vonDatum is given, in which case it becomes "Umsätze - &lt;von&gt; - &lt;bis&gt;". The slot
    /// order differs from GetHeader: account in slot 1, bank in slot 2, and no BLZ slot.
    /// </summary>
    public static string[] GetHeaderUms(string zeitraum, string vonDatum = "", string bisDatum = "")
    {
      string sInst2, sBlz, sKonto2, sIban;
      
      KontoDaten kt = User.Konten.ItemByID(User.AktivKontoId);
      sInst2 = "Institut: " + kt.BankName;
      sBlz = "BLZ " + kt.BLZ_Konto;

      sIban = kt.IBAN;

      if (sIban != "")
        sKonto2 = "Konto: " + clsSepa.FormatIBAN(sIban) + " / " + kt.KontoName;
      else
        sKonto2 = "Konto: " + kt.KontoNummer + " / " + kt.KontoName;

      string[] hText = new string[6];
      // A non-empty vonDatum wins over zeitraum, for example "Umsätze - 01.01. - 31.01.".
      if (string.IsNullOrEmpty(vonDatum))
      {
        hText[0] = "Umsätze - " + zeitraum;
      }
      else
      {
        hText[0] = "Umsätze - " + vonDatum + " - " + bisDatum;
      }
      hText[1] = sKonto2;
      hText[2] = sInst2;
      hText[3] = "";

      if (BralaLia.Flag.DruckUmsKontoinhaber)
      {
        hText[4] = "Kontoinhaber " + kt.Inhaber;
      }
      
      if (BralaLia.Flag.DruckDatumUhrzeit)
      {
        hText[5] = DateTime.Today.ToShortDateString() + " " + DateTime.Now.ToShortTimeString();
      }
      else
      {
        hText[5] = "";
      }

      return hText;
    }


    /// <summary>
    /// Title-only header: slot 0 holds the text and slot 4 the current date and time, which is
    /// printed regardless of the DruckDatumUhrzeit flag.
    /// </summary>
    public static string[] GetHeaderNurTitel(string Text)
    {
      string[] Ret = new string[6];

      KontoDaten kt = User.Konten.ItemByID(User.AktivKontoId);

      Ret[0] = Text;
      Ret[4] = DateTime.Today.ToShortDateString() + " " + DateTime.Now.ToShortTimeString();

      return Ret;
    }

    /// <summary>
    /// Header for listings across all accounts: the title plus "Alle Konten" in slot 1.
    /// </summary>
    public static string[] GetHeaderAlleKonten(string Text)
    {
      string[] Ret = new string[6];

      KontoDaten kt = User.Konten.ItemByID(User.AktivKontoId);

      Ret[0] = Text;
      Ret[1] = "Alle Konten";

      return Ret;
    }


    /// <summary>
    /// Footer array with the configured left-hand text in slot 0 and the page token in slot 4.
    /// </summary>
    public static string[] GetFooter()
    {
      string[] Ret = new string[6];

      Ret[0] = BralaLia.GetSetting(BralaLia.mibelixSettings.PrintFooterLeft);

      // The literal "{page}" is handed to the footer as is; this class does not replace it.
      Ret[4] = "Seite {page}";
      return Ret;
    }

    public static string[] GetFooter(string Text, string InfoText = "")
    {
      string[] Ret = new string[6];

      Ret[0] = Text;
      Ret[2] = InfoText;
      Ret[3] = "";
      Ret[4] = "Seite {page}";

      return Ret;
    }

    /// <summary>
    /// Builds the account part of the header for KontoID (0 means the active account) and passes it
    /// to PrintHeader. The title goes in slot 0, account in slot 1, bank in slot 2, and the account
    /// holder in slot 4 when DruckUmsKontoinhaber is set.
    /// </summary>
    public static void PrintHeaderKonto(PrintDirector pd, string sTitle, int KontoID = 0)
    {
      string Text, TLM, Inst, Konto, BLZ;

      string KontoInhaber = "";
      
      // 0 is the marker for "use the currently active account".
      if (KontoID == 0) KontoID = User.AktivKontoId;
      KontoDaten ktd = User.Konten.ItemByID(KontoID);

      Inst = "Institut: " + ktd.BankName;
      BLZ = "BLZ " + ktd.BLZ_Konto;

      string iban = ktd.IBAN;
      if (iban != "")
        Konto = "Konto: " + clsSepa.FormatIBAN(iban) + " / " + ktd.KontoName;
      else
        Konto = "Konto: " + ktd.KontoNummer + " / " + ktd.KontoName;
      

      if (BralaLia.Flag.DruckUmsKontoinhaber)
      {
        KontoInhaber = "Kontoinhaber " + ktd.Inhaber;
      }

      // BLZ is passed as TextLinksMitte, the parameter that PrintHeader does not place in a slot.
      PrintHeader(pd, sTitle, Konto, Inst, BLZ, KontoInhaber);
    }

    /// <summary>
    /// Fills the default footer with Text on the left (slot 0), InfoText in slot 2 and the page
    /// token in slot 4; slots 1 and 5 are null.
    /// </summary>
    public static void PrintFooter(PrintDirector pd, string Text, string InfoText = "")
    {
      Footer f = pd.DefaultFooter;

      string[] hText = new string[] { Text, null, InfoText, "", "Seite {page}", null };
      f.DrawFooter(ref hText);
    }

    // #####################################################################################################################

    public static void PrintUmsDetails(MibelixUmsGrid_Detail grid, DruckOptionen optionen)
    {
      // Prints detail blocks for bookings of a grid; the range option chooses the source list. A
      // Selection range uses SelectedItems, Page uses DruckUms, and any other range uses the full
      // UmsList.
      Print p;
      PrintDirector pd;

      PrintInit(out p, out pd);

      pd.Landscape = optionen.Querformat;

      PrintHeaderKonto(pd, "Umsatz - Details");
      PrintFooter(pd, Global.ProgrammName);


      if (optionen.Bereich == DruckBereich.Selection)
      {
        for (int i = 0; i < grid.SelectedItems.Count; i++)
        {
          DruckUmsatzDetails(pd, grid.SelectedItems[i], i, optionen.Querformat, optionen.Saldo);
        }
      }
      else
      {
        Umsaetze Tmp;
        // Page prints what the grid currently offers for printing in DruckUms; every other
        // non-selection range prints the complete UmsList.
        if (optionen.Bereich == DruckBereich.Page)
        {
          Tmp = grid.DruckUms;
        }
        else
        {
          Tmp = grid.UmsList;
        }

        for (int i = 0; i < Tmp.Count; i++)
        {
          DruckUmsatzDetails(pd, Tmp[i], i, optionen.Querformat, optionen.Saldo);
        }
      }

      p.ShowPreview(pd);
    }

    /// <summary>
    /// Prints the details of the single booking at the current row of rsDruck. The header title
    /// tells open (unbooked) bookings apart, and the header shows the account given by KontoID.
    /// </summary>
    public static void PrintUmsDetails(Db.RecordSet rsDruck, DruckOptionen druckOptionen, int KontoID, bool offenerUmsatz)
    {
      Print p;
      PrintDirector pd;
      PrintInit(out p, out pd);
      pd.Landscape = druckOptionen.Querformat;
      if (offenerUmsatz)
      {
        PrintHeaderKonto(pd, "Offener (ungebuchter) Umsatz - Details", KontoID);
      }
      else
      {
        PrintHeaderKonto(pd, "Umsatz - Details", KontoID);
      }

      PrintFooter(pd, Global.ProgrammName);

      // Only the current row is printed; the cursor is not moved.
      DruckUmsatzDetails(pd, rsDruck, druckOptionen.Querformat, druckOptionen.Saldo);

      p.ShowPreview(pd);
    }

    /// <summary>
    /// Prints a statement-style listing in which bookings are grouped by AuszugNummer. Each group
    /// gets its own header table, its own booking table and a closing table with the balance and
    /// in/out totals, and a page break separates the groups. State is carried across calls through
    /// ref arguments.
    /// </summary>
    public static void PrintUmsKontoAuszug(MibelixUmsGrid_Detail grid, DruckOptionen optionen)
    {

      Print p;
      PrintDirector pd;
      Table tAuszug = null;
      Block bAuszug = null;
      int AuszugNr = -1;
      // SaldoAlt holds the balance after the previous booking. A change of statement closes the
      // old group with it, and it starts at 0.0 before the first row.
      double SaldoAlt = 0.0, Ein = 0.0, Aus = 0.0;

      PrintInit(out p, out pd);

      pd.Landscape = optionen.Querformat;

      PrintHeaderKonto(pd, "Kontoauszug");
      PrintFooter(pd, Global.ProgrammName);

      bAuszug = pd.NewBlock("Auszug", "Auszug");

      if (optionen.Bereich == DruckBereich.Selection)
      {
        Umsaetze UmsList = grid.DruckUms;

        for (int i = 0; i < UmsList.Count; i++)
        {
          // With statement numbers 5, 5, 6: row 1 opens statement 5; row 3 closes 5 using row 2's
          // balance, resets the totals, breaks the page and opens 6.
          pDruckAuszug(UmsList[i], pd, ref bAuszug, ref tAuszug,
                       ref AuszugNr, optionen, SaldoAlt, ref Ein, ref Aus, i);
          // Must be updated after the call, so that the next call still sees the previous
          // booking's balance.
          SaldoAlt = UmsList[i].Saldo;
        }
      }
      else
      {
        Umsaetze Tmp = grid.DruckUms;
        for (int i = 0; i < Tmp.Count; i++)
        {
          pDruckAuszug(Tmp[i], pd, ref bAuszug, ref tAuszug, ref AuszugNr,
                       optionen, SaldoAlt, ref Ein, ref Aus, i);
          SaldoAlt = Tmp[i].Saldo;
        }
      }

      // AuszugNr stays -1 only when no booking was printed; otherwise the last open group still
      // needs its closing table.
      if (AuszugNr >= 0)
      {
        pAddAuszugEndSaldo(pd, bAuszug, optionen, SaldoAlt, Ein, Aus);
      }

      p.ShowPreview(pd);
    }


    /// <summary>
    /// Appends one booking to the statement listing and opens a new group when AuszugNummer differs
    /// from the group in progress. Ein and Aus are per-group totals; Saldo is the balance used to
    /// close the previous group.
    /// </summary>
    private static void pDruckAuszug(MibelixUmsatz ums, PrintDirector pd, ref Block Block, ref Table Table, ref int AuszNr, DruckOptionen optionen,
                                     double Saldo, ref double Ein, ref double Aus, int Index)
    {
      // The -1 start value never equals a statement number from a booking, so the first booking
      // always opens a group.
      if (AuszNr != ums.AuszugNummer)
      {
        // A group is closed only if one was already open, which is the case once AuszNr is 0 or
        // more.
        if (AuszNr >= 0)
        {
          pAddAuszugEndSaldo(pd, Block, optionen, Saldo, Ein, Aus);
          Ein = 0.0;
          Aus = 0.0;
          Block.AddPageBreak();
        }
        AuszNr = ums.AuszugNummer;
        pAddAuszugHeader(pd, Block, AuszNr, optionen, ums.SaldoVor, ref Index);
        Table = pNewAuszugTable(pd, optionen.Querformat);
        Block.AddTable(Table);
      }
      pDruckUmsatzAuszug(Table, ums, 1, optionen);
      // Positive amounts add to Ein; zero and negative amounts go to Aus as positive values, so
      // -50 raises Aus by 50.
      double Betrag = ums.Betrag;
      if (Betrag > 0.0) Ein += Betrag;
      else
        Aus -= Betrag;
    }

    /// <summary>
    /// Writes one booking row into a statement table: dates, the amount in either Soll or Haben,
    /// and a Vorgang cell with the booking text, name, account and purpose pieces on separate
    /// lines.
    /// </summary>
    private static void pDruckUmsatzAuszug(Table Table, MibelixUmsatz ums, int Index, DruckOptionen optionen)
    {
      string Vwz = "", VwzTmp;
      int i;
      TableRow TR;

      TR = Table.Rows.Add();
      TR.AutoRowHeight = true;

      TR.Cells["Buch"].Text = MibelixProcs.ConvHbci2DateString(ums.Buchungsdatum);
      TR.Cells["Wert"].Text = MibelixProcs.ConvHbci2DateString(ums.Wertstellungsdatum);

      string Wae = ums.Währung;
      double Betrag = ums.Betrag;

      // Negative amounts go to Soll; zero and positive amounts go to Haben.
      if (Betrag < 0.0)
        TR.Cells["Soll"].Text = Wae + " " + MibelixProcs.FormatBetragOut(ums.Betrag);
      else
        TR.Cells["Haben"].Text = Wae + " " + MibelixProcs.FormatBetragOut(ums.Betrag);

      Vwz = ums.Buchungstext + "\n";
      Vwz = Vwz + ums.Name.Replace('\t', ' ') + "\n";
      // Here the account is formatted with FormatIBAN whenever it is non-empty; the IBAN check
      // used in the other printers is not applied.
      if (!string.IsNullOrEmpty (ums.Kontonummer))
      {
        Vwz = Vwz + clsSepa.FormatIBAN(ums.Kontonummer) + " / " + ums.BLZ_Konto + "\n";
      }

      string VWZText = ums.Verwendungszweck;
      for (i = 1; i <= 14; i++)
      {
        VwzTmp = clsDb.DbSplitWert(VWZText, i);
        if (VwzTmp != "") Vwz = Vwz + VwzTmp + "\n";
      }

      TR.Cells["Vorgang"].Text = Vwz;
    }

    /// <summary>
    /// Creates the five-column statement table. Widths total 2700 in landscape
    /// (300+300+1300+400+400) and 1800 in portrait (200+200+800+300+300).
    /// </summary>
    private static Table pNewAuszugTable(PrintDirector pd, bool bLandscape)
    {
      Table t = pd.CreateTable(1);

      if (bLandscape)
      {
        t.Columns.Add("Buch", "Buch", 300, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
        t.Columns.Add("Wert", "Wert", 300, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
        t.Columns.Add("Vorgang", "Vorgang", 1300, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
        t.Columns.Add("Soll", "Soll", 400, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
        t.Columns.Add("Haben", "Haben", 400, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
      }
      else
      {
        t.Columns.Add("Buch", "Buch", 200, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
        t.Columns.Add("Wert", "Wert", 200, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
        t.Columns.Add("Vorgang", "Vorgang", 800, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
        t.Columns.Add("Soll", "Soll", 300, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
        t.Columns.Add("Haben", "Haben", 300, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
      }

      return t;
    }


    /// <summary>
    /// Adds the opening table of a statement group: the statement number when it is greater than 0,
    /// and the old balance when balances are requested. Then follow a spacer and a blank line.
    /// Index is incremented, and the caller sees the change through ref.
    /// </summary>
    private static void pAddAuszugHeader(PrintDirector pd, Block Block, int AuszugsNr, DruckOptionen optionen, double Saldo, ref int Index)
    {
      Table Tab = pd.CreateTable(10);
      Tab.Header = false;
      if (optionen.Querformat)
      {
        Tab.Columns.Add("Auszug", "", 900, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
        Tab.Columns.Add("Text", "", 400, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
        Tab.Columns.Add("Saldo", "", 900, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
      }
      else
      {
        Tab.Columns.Add("Auszug", "", 900, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
        Tab.Columns.Add("Text", "", 400, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
        Tab.Columns.Add("Saldo", "", 500, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
      }

      TableRow tr = Tab.Rows.Add();
      // Statement number 0 leaves the cell empty, while the old balance may still be printed.
      if (AuszugsNr > 0) tr.Cells["Auszug"].Text = "Auszugsnummer " + Convert.ToString(AuszugsNr);

      if (optionen.Saldo)
      {
        tr.Cells["Text"].Text = "Alter Kontostand";
        tr.Cells["Saldo"].Text = MibelixProcs.FormatBetragOut(Saldo);
      }

      // The caller passes its own by-value Index, so this increment goes no further than
      // pDruckAuszug.
      Index = Index + 1;
      Block.AddTable(Tab);
      Block.AddSpacer(1);
      Block.AddText(1, "  ");
    }

    /// <summary>
    /// Closes a statement group after its booking table: the new balance when balances are
    /// requested, then the Einnahmen/Ausgaben totals.
    /// </summary>
    private static void pAddAuszugEndSaldo(PrintDirector pd, Block Block, DruckOptionen optionen, double Saldo, double Ein, double Aus)
    {
      Table Tab;

      // Footer
      Tab = Tab = pd.CreateTable(10);
      Tab.Header = false;
      if (optionen.Querformat)
      {
        Tab.Columns.Add("Auszug", "", 900, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
        Tab.Columns.Add("Text", "", 400, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
        Tab.Columns.Add("Saldo", "", 900, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
      }
      else
      {
        Tab.Columns.Add("Auszug", "", 900, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
        Tab.Columns.Add("Text", "", 500, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
        Tab.Columns.Add("Saldo", "", 400, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
      }

      TableRow tr;
      if (optionen.Saldo)
      {
        tr = Tab.Rows.Add();
        tr.Cells["Text"].Text = "Neuer Kontostand";
        tr.Cells["Saldo"].Text = MibelixProcs.FormatBetragOut(Saldo);
      }

      // This adds an empty row; pDruckeEinAus adds its own row for the totals after it.
      tr = Tab.Rows.Add();
      pDruckeEinAus(Tab, Ein, Aus, 2);

      Block.AddSpacer(1);
      Block.AddText(1, "  ");
      Block.AddTable(Tab);
    }

    /// <summary>
    /// Adds a totals row with labels in column Spalte-1, right-aligned, and both amounts stacked in
    /// column Spalte. With Spalte 2 the labels go to column 1 and the amounts to column 2. Spalte
    /// must be at least 1.
    /// </summary>
    private static void pDruckeEinAus(Table Table, double Ein, double Aus, int Spalte)
    {
      TableRow tr = Table.Rows.Add();
      tr.AutoRowHeight = true;
      // Labels and values are stacked with a line break, so the two lines of both cells line up.
      tr.Cells[Spalte - 1].Text = "Einnahmen:\nAusgaben:";
      tr.Cells[Spalte].Text = MibelixProcs.FormatBetragOut(Ein) + "\n" + MibelixProcs.FormatBetragOut(Aus);
      tr.Cells[Spalte - 1].Font = eFont.Statistics;
      tr.Cells[Spalte].Font = eFont.Statistics;
      tr.Cells[Spalte - 1].HorizontalAlignment = eHorizontalAlignment.Right;
    }


    /// <summary>
    /// Adds the same "1"/"2" label/value columns as the detail printers, 700/2000 in landscape and
    /// 600/1200 in portrait.
    /// </summary>
    public static void TableAdd2Columns(Table Table, bool Landscape)
    {
      if (Landscape)
      {
        Table.Columns.Add("1", "", 700, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
        Table.Columns.Add("2", "", 2000, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
      }
      else
      {
        Table.Columns.Add("1", "", 600, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
        Table.Columns.Add("2", "", 1200, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
      }
    }

    /// <summary>
    /// Adds one label/value row to a table that has columns "1" and "2", such as one set up by
    /// TableAdd2Columns.
    /// </summary>
    public static void TableAddRow(Table Table, string Text1, string Text2, bool AutoHeight = false)
    {
      TableRow TR = Table.Rows.Add();
      TR.Cells["1"].Text = Text1;
      TR.Cells["2"].Text = Text2;

      if (AutoHeight) TR.AutoRowHeight = true;
    }

    /// <summary>
    /// Prints the booking list of a grid as one table, with an optional opening balance, optional
    /// balance column and a totals row. Colors and category naming follow global print flags, and
    /// the header shows the chosen period or "markierte Zeilen" for a selection.
    /// </summary>
    public static void PrintUmsList(MibelixUmsGrid_Detail grid, DruckOptionen optionen)
    {
      Print p;
      PrintDirector pd;

      PrintInit(out p, out pd);

      pd.Landscape = optionen.Querformat;

      int EinAusSalden = 0, SdoSpalte = 0;

      bool gUmsFarbig, gUmsKatFull;

      gUmsFarbig = BralaLia.Flag.DruckBetrFarbig;
      gUmsKatFull = BralaLia.Flag.DruckUmsKatFull;

      // The header text is the period name from the options unless only the marked rows are
      // printed.
      if (optionen.Bereich == DruckBereich.Selection) PrintHeaderUms(pd, "markierte Zeilen");
      else
      {
        string Zeitraum = optionen.Zeitraum.Bereich;
        PrintHeaderUms(pd, Zeitraum);
      }

      PrintFooter(pd, Global.ProgrammName);

      Table Table1 = PrintCreateTable(pd);

      // The columns are set up in both modes, because the rows and totals are written into them.
      {
        EinAusSalden = pInitUmsListeMehrzeilig(Table1, optionen, out SdoSpalte);
      }

      // When a balance is wanted but no balance column was set up, the last column is used as the
      // position.
      if (optionen.Saldo & (SdoSpalte == 0)) SdoSpalte = Table1.Columns.Count - 1;

      if (optionen.Bereich == DruckBereich.Selection)
      {
        pDruckeUmsMarkierung(Table1, grid, optionen, EinAusSalden, gUmsFarbig, gUmsKatFull);
      }
      else
      {
        Umsaetze Tmp;
        if (optionen.Bereich == DruckBereich.Page)
        {
          Tmp = grid.DruckUms;
        }
        else
        {
          Tmp = grid.UmsList;
        }

        // Page uses DruckUms and every other range uses UmsList. EinAusSalden is the last column
        // index, so the totals land in the balance column when there is one and in the amount
        // column otherwise.
        pDruckeUmsListe(Table1, Tmp, SdoSpalte, optionen.Saldo, gUmsFarbig, gUmsKatFull, EinAusSalden);
      }

      Block Block = pd.NewBlock("Tabelle", "1");
      Block.AddHeader(1, "Umsätze ", "");
      Block.AddTable(Table1);
      p.ShowPreview(pd);
    }

    /// <summary>
    /// Writes bookings as multi-line rows after an optional opening balance row, then adds a totals
    /// row at EinAusSpalte. Ein and Aus are summed over all bookings, including ones whose text is
    /// hidden.
    /// </summary>
    private static void pDruckeUmsListe(Table Table, Umsaetze umsList, int SdoSpalte, bool bSaldo, bool bFarbig, bool bKatFull, int EinAusSpalte)

    {
      double Betrag;
      double Ein = 0.0, Aus = 0.0;
      bool bHide;
      bool EinBlenden = false;

      // The opening balance row comes first, so it sits directly under the column header.
      if (bSaldo)
      {
        pDruckeAusgangsSaldo(Table, umsList, SdoSpalte, bFarbig);
      }

      string sDo;
      // UmsDoHide reports whether hiding applies and returns the cutoff date in sDo.
      bHide = clsHbSubs.UmsDoHide(out sDo);

      for (int i = 0; i < umsList.Count; i++)
      {
        MibelixUmsatz ums = umsList[i];

        if (bHide)
        {
          // Bookings whose date string sorts before the cutoff print placeholder text; EinBlenden
          // stays false when hiding is off.
          if (string.Compare(sDo, ums.Buchungsdatum) > 0) EinBlenden = true;
          else
            EinBlenden = false;
        }

        pDruckeUmsMehrzeilig(Table, ums, EinBlenden, bSaldo, bFarbig, bKatFull);

        // Positive amounts count as income; zero and negative amounts are added to Aus as positive
        // values.
        Betrag = ums.Betrag;
        if (Betrag > 0.0)
          Ein += Betrag;
        else
          Aus -= Betrag;
      }

      pDruckeEinAus(Table, Ein, Aus, EinAusSpalte);
    }

    /// <summary>
    /// Adds one multi-line booking row. The Vorgang cell collects booking text, name, account,
    /// purpose pieces, category, cost centre, note and reference, and split parts follow as
    /// separate rows. Column names must match those set in pInitUmsListeMehrzeilig.
    /// </summary>
    private static void pDruckeUmsMehrzeilig(Table Table, MibelixUmsatz ums, bool bHide, bool bSaldo, bool bFarbig, bool bKatFull)
    {
      string Vwz = "", Txt;
      string VwzTmp;
      int KatId, i;

      TableRow TR = Table.Rows.Add();
      TR.Cells["Buchung"].Text = MibelixProcs.ConvHbci2DateString(ums.Buchungsdatum);
      TR.Cells["Wertstell"].Text = MibelixProcs.ConvHbci2DateString(ums.Wertstellungsdatum);

      // A hidden booking keeps its dates and amounts; only the Vorgang text is replaced.
      if (bHide)
        Vwz = "ausgeblendet in der Basis-Version";
      else
      {
        if (ums.Buchungstext != "")
          Vwz = ums.Buchungstext + "\n";

        Txt = ums.Name.Replace('\t', ' ').Trim();
        if (Txt != "") Vwz = Vwz + Txt + "\n";

        // The IBAN check decides between an "IBAN:" line and a "Konto-Nr.: … / BLZ: …" line. An
        // empty account gives no line.
        if (ums.Kontonummer != "")
        {
          if (clsSepa.IsIBAN(ums.Kontonummer))
          {
            Vwz = Vwz + "IBAN: " + clsSepa.FormatIBAN(ums.Kontonummer) + "\n";
          }
          else
          {
            Vwz = Vwz + "Konto-Nr.: " + ums.Kontonummer + " / BLZ: " + ums.BLZ_Konto + "\n";
          }
        }

        Txt = ums.Verwendungszweck;
        // Purpose pieces go on one line separated by spaces, after a "VWZ: " prefix that appears
        // even when all pieces are empty.
        Vwz += "VWZ: ";
        for (i = 1; i <= 14; i++)
        {
          VwzTmp = clsDb.DbSplitWert(Txt, i);
          if (VwzTmp != "") Vwz = Vwz + VwzTmp + " ";
        }

        if (Option.BralaLia.Flag.DruckUmsKategorie)
        {
          KatId = ums.Kategorie;
          if (bKatFull)
            VwzTmp = User.Kategorien.FullName(KatId);
          else
            VwzTmp = User.Kategorien.NameByID(KatId);
          if (VwzTmp != "") Vwz = Vwz + "\nKategorie: " + VwzTmp;
        }

        
        // The cost centre line appears only when NameById returns a non-empty name.
        string kot = User.Kostenstellen.NameById(ums.Kostenstelle);
        if (kot != "")
          Vwz = Vwz + "\nKostenstelle: " + kot;

        if (!string.IsNullOrEmpty(ums.Notiz))
          Vwz = Vwz + "\nNotiz: " + ums.Notiz;

        if (Option.BralaLia.Flag.UmsDruckEndToEndId)
        {
          if (!string.IsNullOrEmpty(ums.EndToEndID))
            Vwz = Vwz + "\nReferenz: " + ums.EndToEndID;
        }
      }

      TR.Cells["Vorgang"].Text = Vwz;

      if (bFarbig)
      {
        if (ums.Betrag < 0.0) TR.Cells["Betrag"].FontColor = System.Drawing.Color.Red;
      }

      TR.Cells["Betrag"].Text = MibelixProcs.FormatBetragOut(ums.Betrag);

      if (bSaldo)
      {
        if (bFarbig)
        {
          if (ums.Saldo < 0.0) TR.Cells["Saldo"].FontColor = System.Drawing.Color.Red;
        }

        TR.Cells["Saldo"].Text = MibelixProcs.FormatBetragOut(ums.Saldo);
      }

      // Split rows are added right after their booking so they stay grouped under it.
      if (ums.IsSplit)
        DruckeSplitbuchungen(Table, ums, bFarbig, bSaldo);
    }

    /// <summary>
    /// Totals for a selection print. Bookings come from grid.DruckUms, and row text is written only
    /// when the single-line option is off, while Ein and Aus are always summed. No opening balance
    /// row is added.
    /// </summary>
    private static void pDruckeUmsMarkierung(Table Table, MibelixUmsGrid_Detail grid, DruckOptionen optionen, int EinAusSpalte, bool bFarbig,
                                             bool bKatFull)
    {
      double Betrag, Ein = 0.0, Aus = 0.0;
      bool bHide;
      bool EinBlenden = false;

      string sDo;
      bHide = clsHbSubs.UmsDoHide(out sDo);

      // DruckUms is the grid's print list, so the selection has to be reflected there by the grid.
      for (int i = 0; i < grid.DruckUms.Count; i++)
      {
        MibelixUmsatz ums = grid.DruckUms[i];

        if (bHide)
        {
          if (string.Compare(sDo, ums.Buchungsdatum) > 0) EinBlenden = true;
          else
            EinBlenden = false;
        }

        // In single-line mode no booking rows are written, and only the totals row follows.
        if (!optionen.Einzeilig)
        {
          pDruckeUmsMehrzeilig(Table, ums, EinBlenden, optionen.Saldo, bFarbig, bKatFull);
        }

        Betrag = ums.Betrag;
        if (Betrag > 0.0)
          Ein += Betrag;
        else
          Aus -= Betrag;
      }

      pDruckeEinAus(Table, Ein, Aus, EinAusSpalte);
    }

    /// <summary>
    /// Adds the opening balance from the first booking's SaldoVor. The label goes two columns left
    /// of Spalte, so with the balance in column 4 the label sits in Vorgang (column 2). An empty
    /// list adds nothing.
    /// </summary>
    private static void pDruckeAusgangsSaldo(Table Table, Umsaetze umsList, int Spalte, bool bFarbig)
    {
      if (umsList.Count == 0) return;

      TableRow TR;
      MibelixUmsatz ums = umsList[0];

      TR = Table.Rows.Add();
      // Spalte must be at least 2, otherwise the label index would be negative.
      TR.Cells[Spalte - 2].Text = "Ausgangssaldo";
      TR.Cells[Spalte - 2].Font = eFont.Statistics;
      TR.Cells[Spalte].Text = MibelixProcs.FormatBetragOut(ums.SaldoVor);
      TR.Cells[Spalte].Font = eFont.Statistics;

      if (bFarbig)
      {
        if (ums.SaldoVor < 0.0)
          TR.Cells[Spalte].FontColor = System.Drawing.Color.Red;
      }
    }


    /// <summary>
    /// Sets up the booking list columns and returns the index of the last column. The Vorgang width
    /// keeps the total fixed: portrait 200+200+920+250+230 = 1800 with a balance column, or 1150
    /// for Vorgang without one, again 1800. Landscape totals 2700.
    /// </summary>
    private static int pInitUmsListeMehrzeilig(Table Table, DruckOptionen opt, out int SaldoSpalte)
    {
      SaldoSpalte = 0;

      int VwzBreite;

      if (opt.Querformat)
        VwzBreite = 1820;
      else
        VwzBreite = 920;

      // Without a balance column its 230 units go to Vorgang.
      if (!opt.Saldo)
        VwzBreite += 230;

      ((TableCell)Table).Font = eFont.Important;

      Table.AutoRowHeight = true;

      TableColumn tc;
      tc = Table.Columns.Add("Buchung", "Buchung", 200, eHorizontalAlignment.Center, eVerticalAlignment.VCenter);
      tc = Table.Columns.Add("Wertstell", "Wertstell", 200, eHorizontalAlignment.Center, eVerticalAlignment.VCenter);
      tc = Table.Columns.Add("Vorgang", "Vorgang", VwzBreite, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
      tc = Table.Columns.Add("Betrag", "Betrag in " + User.AktivKonto.KontoWährung, 250, eHorizontalAlignment.Right, eVerticalAlignment.VCenter);
      if (opt.Saldo)
      {
        tc = Table.Columns.Add("Saldo", "Saldo in " + User.AktivKonto.KontoWährung, 230, eHorizontalAlignment.Right, eVerticalAlignment.VCenter);
        SaldoSpalte = Table.Columns.Count - 1;
      }

      // Returns 4 with a balance column and 3 without, which is then used as the totals column.
      return Table.Columns.Count - 1;
    }


    /// <summary>
    /// Adds one row for each split part of a booking, marked "(Split)" in the value-date column.
    /// Each row holds the first piece of name and purpose, the category name and the amount.
    /// </summary>
    private static void DruckeSplitbuchungen(Table Table, MibelixUmsatz ums, bool bFarbig, bool bSaldo)
    {
      string Betrag, Vwz, Txt, NameKat;
      TableRow TR;
      int KatId;

      for (int i = 0; i < ums.SplitBuchungen.Count; i++)
      {
        MibelixSplitBuchung sp = ums.SplitBuchungen[i];

        Vwz = "";

        TR = Table.Rows.Add();
        TR.Cells["Wertstell"].Text = "(Split)";
        // Only piece 1 of the split's name and purpose is printed; further pieces are left out.
        Txt = clsDb.DbSplitWert(sp.Name, 1);
        if (Txt != "") Vwz = Vwz + Txt;
        Txt = clsDb.DbSplitWert(sp.VWZ, 1);
        if (Txt != "")
        {
          if (Vwz != "") Vwz += "\n";
          Vwz += Txt;
        }

        KatId = sp.Kategorie;
        NameKat = User.Kategorien.NameByID(KatId);
        if (NameKat != "") Vwz = Vwz + "\nKategorie: " + NameKat;

        TR.Cells["Vorgang"].Text = Vwz;

        Betrag = sp.Betrag;
        if (bFarbig)
        {
          // The split amount is a string, so BetragWert converts it to a number for the sign check
          // before it is colored red.
          if (MibelixProcs.BetragWert(Betrag) < 0.0) TR.Cells["Betrag"].FontColor = System.Drawing.Color.Red;
        }
        TR.Cells["Betrag"].Text = MibelixProcs.FormatBetragOut(Betrag);
      }
    }
  }
}
