/*
 * Lists the cost centres from the shared User.Kostenstellen collection and lets the user add or
 * rename them through frmKostenstelleEdit, or delete them. After each successful change, Refresh
 * reloads the collection and redraws the list. Deleting removes the row and sets Kostenstelle to 0
 * wherever the six listed tables refer to it. Refresh does not create the collection, so it must
 * already exist, for example through LadeKostenstellen.
 */
using System.Windows;
using System.Windows.Controls;

using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Exe.Forms;

namespace Mibelix.Banco.Exe.Forms
{
 public partial class frmKostenstellen: MibelixFormBase
 {
  public frmKostenstellen ()
  {
   InitializeComponent ();
   tbUnten.Add ("Neue Kostenstelle",   "neu", "kat_neu");
   tbUnten.Add ("Ändern",              "edit");
   tbUnten.Add ("Löschen",             "delete");
   tbUnten.Add ("Schließen",           "close", "cancel");
   // Needs User.Kostenstellen to exist already, since Refresh calls Load without a null check.
   Refresh ();
  }


  private void tbUnten_Click (string key)
  {
   switch (key)
   {
    case "neu":    Neu ();     break;
    case "edit":   Edit ();    break;
    case "delete": Loesche (); break;
    case "close":  Close ();   break;
   }
  }


  #region Kostenstelle lesen


  /// <summary>
  /// Static, so it can run without opening the form; it creates the shared collection on first use.
  /// </summary>
  public static void LadeKostenstellen ()
  {
   if (User.Kostenstellen == null) User.Kostenstellen = new MibelixKostenstellen ();

   User.Kostenstellen.Load ();
  }





  #endregion


  #region Neu / Edit / Löschen


  private void Loesche ()
  {
   KostenDaten Kosten = lstKosten.SelectedItem as KostenDaten;
   if (Kosten != null)
   {
    if (BralaLia.MsgBox ("Möchten Sie die markierte Kostenstelle löschen?", "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
    {
     // The row is deleted first, then references are cleared using the ID kept from the selected
     // item.
     User.Db.Execute ("DELETE FROM Kostenstellen WHERE ID = " + Kosten.ID.ToString ());
     ResetKostenUms (Kosten.ID);
     Refresh ();
    }
   }
  }


  /// <summary>
  /// Sets Kostenstelle to 0 in Umsätze, Aufträge, Kategorien, OffeneUmsätze, UmsZusatz and
  /// Zahlungen for rows with the given ID.
  /// </summary>
  private void ResetKostenUms (int ID)
  {
   RecordSet rs = new RecordSet ("SELECT * FROM Umsätze WHERE Kostenstelle = " + ID.ToString (), User.Db);
   // EOF and BOF both true means no rows, and that table is skipped.
   if (!(rs.EOF & rs.BOF))
   {
    rs.MoveFirst ();
    while (!rs.EOF)
    {
     rs.SetLong ("Kostenstelle", 0);
     rs.MoveNext ();
    }
    rs.Update ();
   }
   rs.Close ();


   rs = new RecordSet ("SELECT * FROM Aufträge WHERE Kostenstelle = " + ID.ToString (), User.Db);
   if (!(rs.EOF & rs.BOF))
   {
    rs.MoveFirst ();
    while (!rs.EOF)
    {
     rs.SetLong ("Kostenstelle", 0);
     rs.MoveNext ();
    }
    rs.Update ();
   }
   rs.Close ();



   rs = new RecordSet ("SELECT * FROM Kategorien WHERE Kostenstelle = " + ID.ToString (), User.Db);
   if (!(rs.EOF & rs.BOF))
   {
    rs.MoveFirst ();
    while (!rs.EOF)
    {
     rs.SetLong ("Kostenstelle", 0);
     rs.MoveNext ();
    }
    rs.Update ();
   }
   rs.Close ();


   rs = new RecordSet ("SELECT * FROM OffeneUmsätze WHERE Kostenstelle = " + ID.ToString (), User.Db);
   if (!(rs.EOF & rs.BOF))
   {
    rs.MoveFirst ();
    while (!rs.EOF)
    {
     rs.SetLong ("Kostenstelle", 0);
     rs.MoveNext ();
    }
    rs.Update ();
   }
   rs.Close ();


   rs = new RecordSet ("SELECT * FROM UmsZusatz WHERE Kostenstelle = " + ID.ToString (), User.Db);
   if (!(rs.EOF & rs.BOF))
   {
    rs.MoveFirst ();
    while (!rs.EOF)
    {
     rs.SetLong ("Kostenstelle", 0);
     rs.MoveNext ();
    }
    rs.Update ();
   }
   rs.Close ();



   rs = new RecordSet ("SELECT * FROM Zahlungen WHERE Kostenstelle = " + ID.ToString (), User.Db);
   if (!(rs.EOF & rs.BOF))
   {
    rs.MoveFirst ();
    while (!rs.EOF)
    {
     rs.SetLong ("Kostenstelle", 0);
     rs.MoveNext ();
    }
    rs.Update ();
   }
   rs.Close ();
  }


  private void Edit ()
  {
   KostenDaten Kosten = lstKosten.SelectedItem as KostenDaten;
   if (Kosten != null)
   {
    frmKostenstelleEdit frmKosten = new frmKostenstelleEdit ();
    frmKosten.EditModus = true;
    frmKosten.Kosten    = Kosten;
    frmKosten.Owner     = this;
    frmKosten.ShowDialog ();
    // The list is refreshed only when the dialog saved; cancelling leaves it unchanged.
    if (frmKosten.Result) Refresh ();
   }
  }


  private void Neu ()
  {
   frmKostenstelleEdit frmKosten = new frmKostenstelleEdit ();
   frmKosten.EditModus = false;
   frmKosten.Owner     = this;
   frmKosten.ShowDialog ();
   if (frmKosten.Result) Refresh ();
  }


  private void Refresh ()
  {
   User.Kostenstellen.Load ();
   User.Kostenstellen.ZeigeListBox (lstKosten, false);
  }


  #endregion
 }
}
