/*
 * Counts pending items in the user's database and writes each count into a main-menu or submenu
 * label, bolding the label when the count is above zero and restoring the plain text otherwise.
 * AktualisiereAnzeige runs the counters, skipping all but the new-transaction count when
 * User.Archiv is set, and then refreshes the account list unless it is called at start. The three
 * static fields are shared by ZeigeAnzahlKtoAuszug and ZeigeAnzahlNeueUmsätze: each stores its own
 * count, and whichever runs sees the other's last stored value when it works out the total for the
 * top-level Umsätze label. A menu item or submenu item that cannot be found is skipped without
 * error.
 */
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.DockControls;

namespace Mibelix.Banco.Exe
{
  static class clsAnzeige
   {
    /// <summary>
    /// Last total written to the Umsätze menu label; comparing against it lets the two counter
    /// methods skip rewriting the label when the sum has not changed.
    /// </summary>
    static int mAnzUmsGesamt = 0;
    /// <summary>
    /// Set only by ZeigeAnzahlNeueUmsätze and set only by ZeigeAnzahlKtoAuszug respectively, but
    /// both fields are read by both methods to build the shared total.
    /// </summary>
    static int mNeueUmsaetze = 0;
    static int mNeueAuszuege = 0;

    /// <summary>
    /// ByStart true leaves out RefreshKonten, so the account list is refreshed on every call except
    /// the one made at start.
    /// </summary>
    public static void AktualisiereAnzeige(bool ByStart=false)
     {
      ZeigeAnzahlNeueUmsätze();
      if (!User.Archiv)
       {
        ZeigeAnzahlAufträge();
        ZeigeAnzahlKtoAuszug();
        ZeigeAnzahlNachrichten();
        ZeigeAnzahlSammelAuftr();
       }
      if (!ByStart) Global.MainWin.RefreshKonten(true);
     }

    public static void ZeigeAnzahlAufträge()
     {
      int Anz;
      MibelixMenuItem mnuItem;
      RecordSet rs = new RecordSet();

      // Only orders whose Typ is the Normal command mode are counted.
      Anz = rs.SelectCount("SELECT COUNT(*) FROM Aufträge WHERE Typ = " + ((int)eOnlCmdMode.Normal).ToString(), User.Db);
      mnuItem = Global.MainWin.mainMenu.MenuItem(BralaLia.mibelixPages.auftraege);
      if (mnuItem != null)
       {
        if (Anz > 0)
         {
          mnuItem.Text = "Aufträge (" + Anz.ToString() + ")";
          mnuItem.Bold = true;
         }
        else
         {
          mnuItem.Text = "Aufträge";
          mnuItem.Bold = false;
         }
       }
     }

    public static void ZeigeAnzahlSammelAuftr()
     {
      int Anz;
      int ANZ_1,ANZ_2;
      MibelixMenuItem mnuItem;
      RecordSet rs = new RecordSet();

      // The two queries differ only in their Kennung lists; both need status Wartet, Turnus 0 and
      // Typ other than 10, and the results are added, so 2 and 3 matches give "Sammelaufträge
      // (5)".
      ANZ_1 = rs.SelectCount("SELECT COUNT(*) FROM Sammelaufträge WHERE (Kennung = 'HKSUB' OR Kennung = 'HKCCM' or Kennung = 'HKCME' or Kennung = 'HKIPM') AND Status = " + ((int)eStatusDauerSamm.Wartet).ToString() + " AND Turnus = 0 AND Typ <> " + 10.ToString(), User.Db);
      ANZ_2 = rs.SelectCount("SELECT COUNT(*) FROM Sammelaufträge WHERE (Kennung = 'HKSLA' OR Kennung = 'HKDME' or Kennung = 'HKBME' or Kennung = 'HKDMC') AND Status = " + ((int)eStatusDauerSamm.Wartet).ToString() + " AND Turnus = 0 AND Typ <> " + 10.ToString(), User.Db);
      Anz = ANZ_1 + ANZ_2;
      mnuItem = Global.MainWin.mainMenu.MenuItem(BralaLia.mibelixPages.sammelaeuftr);
      if (mnuItem != null)
       {
        if (Anz > 0)
         {
          mnuItem.Text = "Sammelaufträge (" + Anz.ToString() + ")";
          mnuItem.Bold = true;
         }
        else
         {
          mnuItem.Text = "Sammelaufträge";
          mnuItem.Bold = false;
         }
       }
     }

    /// <summary>
    /// Reads the cached total rather than querying, so callers must update mAnzUmsGesamt first.
    /// </summary>
    static void ZeigeAnzahlUmsGesamt(MibelixMenuItem item)
     {
      if (mAnzUmsGesamt > 0)
       {
        item.Text = "Umsätze (" + mAnzUmsGesamt.ToString() + ")";
        item.Bold = true;
       }
      else
       {
        item.Text = "Umsätze";
        item.Bold = false;
       }
     }

    public static void ZeigeAnzahlKtoAuszug()
     {
      MibelixMenuItem mnuItem;
      MibelixSubItem subItem;
      RecordSet rs = new RecordSet();

      mNeueAuszuege = rs.SelectCount("SELECT COUNT(*) FROM Auszüge WHERE Flags = " + ((int)eAuszugRead.Neu).ToString(), User.Db);
      mnuItem = Global.MainWin.mainMenu.MenuItem(BralaLia.mibelixPages.umsaetze);
      if (mnuItem != null)
       {
        subItem = mnuItem.SubMenuItem(BralaLia.mibelixPages.kontoauszug);
        if (subItem != null)
         {
          if (mNeueAuszuege > 0)
           {
            subItem.Text = "Kontoauszüge (" + mNeueAuszuege.ToString() + ")";
            subItem.Bold = true;
           }
          else
           {
            subItem.Text = "Kontoauszüge";
            subItem.Bold = false;
           }
         }

        // With 4 new transactions stored and 1 new statement just counted, the sum is 5; the label
        // is rewritten only if the cache held another value. The cache is updated only inside this
        // branch, so it stays unchanged when the Umsätze item is missing.
        if (mAnzUmsGesamt != mNeueUmsaetze + mNeueAuszuege)
         {
          mAnzUmsGesamt = mNeueUmsaetze + mNeueAuszuege;
          ZeigeAnzahlUmsGesamt(mnuItem);
         }
       }
     }

    public static void ZeigeAnzahlNeueUmsätze()
     {
      MibelixMenuItem mnuItem;
      MibelixSubItem subItem;
      RecordSet rs = new RecordSet();

      // Any LeseStatus other than Old counts as new.
      mNeueUmsaetze = rs.SelectCount("SELECT COUNT(*) FROM Umsätze WHERE LeseStatus <> " + ((int)eUmsatzRead.Old).ToString(), User.Db);

      mnuItem = Global.MainWin.mainMenu.MenuItem(BralaLia.mibelixPages.umsaetze);
      if (mnuItem != null)
       {
        subItem = mnuItem.SubMenuItem(BralaLia.mibelixPages.umsatzliste);
        if (subItem != null)
         {
          if (mNeueUmsaetze > 0)
           {
            subItem.Text = "Umsatzliste (" + mNeueUmsaetze.ToString() + ")";
            subItem.Bold = true;
           }
          else
           {
            subItem.Text = "Umsatzliste";
            subItem.Bold = false;
           }
         }

        // Same check as in ZeigeAnzahlKtoAuszug; it uses the statement count stored by that
        // method's last run.
        if (mAnzUmsGesamt != mNeueUmsaetze + mNeueAuszuege)
         {
          mAnzUmsGesamt = mNeueUmsaetze + mNeueAuszuege;
          ZeigeAnzahlUmsGesamt(mnuItem);
         }
       }
     }

    public static void ZeigeAnzahlNachrichten()
     {
      int Anz,AnzUC,AnzBS;
      MibelixMenuItem mnuItem;
      MibelixSubItem subItPrim,subItSec;
      RecordSet rs = new RecordSet();

      // Unread count from the communication layer's info list, and a database count of BscNews
      // rows in Daten whose Flag is 0.
      AnzUC = Global.Comm.Infos.CountUnread;
      AnzBS = rs.SelectCount("SELECT COUNT(*) FROM Daten WHERE Typ = " + ((int)eDaten.BscNews).ToString() + " AND Flag = 0", User.Db);
      mnuItem = Global.MainWin.mainMenu.MenuItem(BralaLia.mibelixPages.hilfe);
      if (mnuItem != null)
       {
        subItPrim = mnuItem.SubMenuItem(BralaLia.mibelixPages.mitBankSupp);
        subItSec = mnuItem.SubMenuItem(BralaLia.mibelixPages.mitBancoSupp);
        if (subItPrim != null)
         {
          if (AnzBS > 0)
           {
            subItPrim.Text = "Infos Ihres Instituts (" + AnzBS.ToString() + ")";
            subItPrim.Bold = true;
           }
          else
           {
            subItPrim.Text = "Infos Ihres Kreditinstituts";
            subItPrim.Bold = false;
           }
         }
        if (subItSec != null)
         {
          if (AnzUC > 0)
           {
            subItSec.Text = "Mitteilungen von MIBELIX (" + AnzUC.ToString() + ")";
            subItSec.Bold = true;
           }
          else
           {
            subItSec.Text = "Mitteilungen von MIBELIX";
            subItSec.Bold = false;
           }
         }
        // The parent label shows the sum of both counts, e.g. 2 and 1 give "Nachrichten (3)". It
        // is updated even when neither submenu item was found.
        if (AnzBS > 0 | AnzUC > 0)
         {
          Anz = AnzBS + AnzUC;
          mnuItem.Text = "Nachrichten (" + Anz.ToString() + ")";
          mnuItem.Bold = true;
         }
        else
         {
          mnuItem.Text = "Nachrichten";
          mnuItem.Bold = false;
         }
       }
     }
   }
 }
