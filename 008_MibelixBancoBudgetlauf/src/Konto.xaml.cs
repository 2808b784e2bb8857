/*
 * Lets the user choose the accounts for the budget run and stores that choice. FillKontoGrid asks
 * Global.Konten.Anzeige to fill cboKonto with giro, savings and portfolio accounts. It then copies
 * each entry into grdKonten as a clsKonto row, checked when its ID is in the list stored in the
 * Daten row with Typ 0. Plausi gathers the checked IDs into Global.KontoIDs, refuses to continue
 * when none is checked, and otherwise writes them back through SaveKonten inside a transaction.
 * The select-all box and row clicks only flip isChecked on the rows.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Auswertung;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Db;

namespace Mibelix.Banco.Budgetlauf
{
  public partial class Konto
  {
    #region Public - Funktionen
    public Konto()
    {
      InitializeComponent();
    }
    public Grid GetGrid()
    {
      return grd;
    }
    public override bool Plausi()
    {
      // Global.KontoIDs is rebuilt from scratch on every call, so unchecked accounts drop out of
      // it.
      Global.KontoIDs = new List<int>();
      foreach (clsKonto k in grdKonten.Items)
      {
        if (k.isChecked)
        {
          Global.KontoIDs.Add(k.KontoID);
        }
      }
      if (Global.KontoIDs.Count == 0)
      {
        // Global.bKonten only switches the title and wording of the warning between planning and
        // the automatic run.
        string title = Global.bKonten ? "Budget-Planung" : "Automatische Budgetlauf";
        string msg = Global.bKonten ? "Bitte wählen Sie einen Konto aus" : "Bitte wählen Sie zumindest 1 Konto für die Budgetlauf!";
        MessageBox.Show(msg, title, MessageBoxButton.OK, MessageBoxImage.Warning);
        return false;
      }
      else
      {
        // SaveKonten reports its own failures through a message box and Global.Result, so Plausi
        // returns true whether or not it saved.
        SaveKonten();
        return true;
      }
    }
    public override bool OnLoad()
    {
      return true;
    }
    #endregion

    #region Public-Funktionen
    public void FillKontoGrid()
    {
      grdKonten.Items.Clear();
      cboKonto.Items.Clear();
      int i = 0;
      mibelixKontoTyp typ = 0;
      // The flags are ORed together so that one Anzeige call lists all three account kinds.
      typ = mibelixKontoTyp.LIST_Giro | mibelixKontoTyp.LIST_Sparen | mibelixKontoTyp.LIST_Portefolio;
      Global.Konten.Anzeige(cboKonto, false, typ, BralaLia.mibelixRights._AR_RKontenliste);
      List<string> savedKontoIDs = new List<string>();
      // The stored selection is one semicolon-separated string of account IDs, e.g. "3;7;12".
      using (RecordSet rs = new RecordSet("Select * from Daten where Typ = 0", Global.Db))
      {
        rs.MoveFirst();
        if (!rs.EOF)
        {
          savedKontoIDs = rs.GetValue("Daten").Split(';').ToList();
        }
      }
      int addnew = 0;
      for (i=0;i< cboKonto.Items.Count;i++)
      {
        KontoDaten d = (KontoDaten)cboKonto.Items[i];
        // With no stored list every account starts checked. Otherwise IndexOf compares whole
        // strings, so list "3;7" checks KontoID 7 but not 17.
        clsKonto b = new clsKonto() { isChecked = (savedKontoIDs.Count == 0) | ((savedKontoIDs.IndexOf(d.KontoID.ToString()) > -1)), Kontonummer = d.KontoNummer, Kontoname = d.KontoName, KontoID = d.KontoID, BankID = d.BankID };
        if (b.Kontoname == "") b.Kontoname = b.Kontonummer;
        if (b.isChecked) addnew++;
        grdKonten.Items.Add(b);
      }
      // The select-all box is ticked only when every listed account ended up checked.
      if (addnew == cboKonto.Items.Count)
      {
        chkSelectAll.IsChecked = true;
        Global.bAllKonten = true;
      }
    }
    private void SaveKonten()
    {
      // inTrans keeps the catch block from rolling back when BeginTrans itself failed or the
      // commit already went through.
      bool inTrans = false;
      try
      {
        Global.Db.BeginTrans();
        inTrans = true;
        using (RecordSet rs = new RecordSet("Select * from Daten where Typ = 0", Global.Db))
        {
          rs.MoveFirst();
          // An empty result means no selection was ever saved, so a new row with the next free ID
          // from GetMax is inserted. Otherwise the existing row is overwritten.
          bool New = rs.EOF;
          string sKonten = string.Join(";", Global.KontoIDs);

          if (New)
          {
            rs.AddNew();
            rs.SetLong("ID", Global.GetMax("ID", "Daten", true));
          }
          rs.SetLong("Typ", 0);
          rs.SetValue("Daten", sKonten);
          rs.SetValue("Datum", MibelixProcs.ConvDate2Hbci(DateTime.Now));
          rs.Update();
        }
        Global.Db.CommitTrans();
        inTrans = false;
      }
      catch (Exception ex)
      {
        if (inTrans) Global.Db.RollbackTrans();
        Global.Result = "";
        MessageBox.Show("Ein fehler ist aufgetren!\r\n" + ex.ToString(), "Save Konten", MessageBoxButton.OK, MessageBoxImage.Error);
        return;
      }
      // Result is set to "OK" only after the commit, because every failure path returns early.
      Global.Result = "OK";
    }
    #endregion Public Funktionen

    #region TextEvents
    private void chkSelectAll_Checked(object sender, RoutedEventArgs e)
    {
      Global.bAllKonten = true;
      foreach (clsKonto c in grdKonten.Items)
      {
        c.isChecked = true;
      }
    }
    private void chkSelectAll_Unchecked(object sender, RoutedEventArgs e)
    {
      Global.bAllKonten = false;
      foreach (clsKonto c in grdKonten.Items)
      {
        c.isChecked = false;
      }
    }
    private void grdKonten_PreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
      try
      {
        // When the click misses a row, SelectedIndex is -1 and the indexer throws. The empty catch
        // ignores that click.
        clsKonto b = (clsKonto)grdKonten.Items[grdKonten.SelectedIndex];
        b.isChecked = !b.isChecked;
      }
      catch
      {
      }
    }
    #endregion

  }
}
