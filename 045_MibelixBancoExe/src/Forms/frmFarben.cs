/*
 * Shows the colour entries of the turnover type (T.Umsaetze) in a list. The user can add one
 * through frmFarbenNeu or delete the selected ones, and edited names and colours are written back
 * when the window unloads. After each database change, LeseFarben reloads the shared cache
 * BralaLia.Farben and zeigeFarben rebuilds the list from that cache, not from the table.
 * zeigeFarben also sets NextNr, which Neu uses as the Ref of the new row, so zeigeFarben must run
 * before Neu; the constructor does this.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Exe.Forms;
using T = Mibelix.Banco.Exe.Forms.MibelixFarben.eFarbenTypen;

namespace Mibelix.Banco.Exe.Forms
{
 public partial class frmFarben: MibelixFormBase
 {
  public frmFarben ()
  {
   InitializeComponent ();

   // The second argument is the key that tbUnten_Click switches on.
   tbUnten.Add ("_Neue Farbe",   "neu", "add", "Neue Farbe anlegen");
   tbUnten.Add ("Farbe _löschen", "delete", "delete", "Markierte Farbe löschen");
   tbUnten.Add ("_Schließen",    "cancel");


   // Fills the list and sets NextNr before any button can be used.
   zeigeFarben ();
  }


  private void tbUnten_Click (string key)
  {
   switch (key)
   {
    case "neu": Neu (); break;
    case "delete": Loesche (); break;
    case "cancel": Close (); break;
   }
  }


  #region Farben


  public static void LeseFarben ()
  {
   BralaLia.Farben.LeseFarben (User.Db);
  }


  #endregion


  #region Löschen


  private void Loesche ()
  {
   int c = lstFarben.SelectedItems.Count;
   if (c > 0)
   {
    if (BralaLia.MsgBox ("Möchten Sie die markierten Farben löschen?", "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
    {
     for (int i = 0; i < c; i++)
     {
      MibelixFarbe AF = lstFarben.SelectedItems[i] as MibelixFarbe;
      if (AF != null)
      {
       // The entry with Ref 1 is refused with a message, and the other selected entries are still
       // processed.
       if (AF.Ref == 1)
       {
        BralaLia.MsgBox ("Die Farbe für Lastschrift-Markierung kann nicht gelöscht werden.");
       }
       else
       {
        LoescheFarbe (AF.ID);
       }
      }
     }

     // The cache is reloaded first because zeigeFarben reads BralaLia.Farben, not the table.
     LeseFarben ();
     zeigeFarben ();
    }
   }
   else
   {
    BralaLia.MsgBox ("Bitte markieren Sie eine oder mehrere Farben, um diese zu löschen");
   }
  }


  private void LoescheFarbe (int ID)
  {
   User.Db.Execute ("DELETE FROM Farben WHERE ID = " + ID.ToString ());
  }


  #endregion


  #region Inserieren der Daten aus der Datenbank ins Listfeld


  /// <summary>
  /// Ref for the next new colour, set by zeigeFarben to at least 4 and one past the highest shown
  /// Ref.
  /// </summary>
  private int NextNr;


  private void Neu ()
  {
   frmFarbenNeu F = new frmFarbenNeu ();
   F.ShowDialog ();

   if (F.Result)
   {
    // The query only supplies a recordset for AddNew; its rows are not read.
    RecordSet rs = new RecordSet ("SELECT * FROM Farben WHERE Typ = " + ((int) T.Umsaetze).ToString () + " ORDER BY Ref", User.Db);

    rs.AddNew ();
    // One past the highest ID returned by clsDb.FindLastID, e.g. 17 gives 18.
    rs.SetLong  ("ID",      clsDb.FindLastID ("Farben") + 1);
    rs.SetLong  ("Ref",     NextNr);
    rs.SetLong  ("Typ",     (int) T.Umsaetze);
    rs.SetLong  ("Farbe",   F.Farbe);
    rs.SetValue ("Name",    F.FarbName);
    
    rs.Update (); rs.Close ();

    LeseFarben ();
    zeigeFarben ();
   }
  }

  private void zeigeFarben ()
  {
   // Example: shown Refs 1, 2, 5 end with NextNr 6; Refs 1, 2 leave it at 4.
   NextNr = 4;
   lstFarben.Items.Clear ();

   clsFarbTyp ft = BralaLia.Farben.Typ  ((int) T.Umsaetze);
   if (ft.Count == 0)
   {
    lstFarben.Items.Add ("Es sind keine Umsatz-Farben definiert.");
   }
   else
   {
    for (int i = 0; i < ft.Count; i++)
    {
     clsFarbe f = ft.Farbe (i);
     MibelixFarbe AF = new MibelixFarbe ();
     // Entries with ID 0 get -Ref, e.g. Ref 3 gives -3, so SucheFarbe looks them up by Ref and
     // type.
     int ID = f.ID; if (ID == 0) ID = -f.Ref;
     AF.ID = ID;

     // Running maximum, so the order of the entries does not change the result.
     if (NextNr <= f.Ref) // prüfung auf die richtige Reihenfolge
     {
      NextNr = f.Ref + 1;
     }

     AF.Ref   = f.Ref;
     AF.Name  = f.Name;
     AF.Farbe = f.Color;
     lstFarben.Items.Add (AF);
    }
   }
  }





  private RecordSet SucheFarbe (int ID)
  {
   RecordSet rs = null;

   // ID 0 returns null, which SaveFarben skips.
   if (ID > 0)
   {
    rs = new RecordSet ("SELECT * FROM Farben WHERE ID = " + ID.ToString (), User.Db);
   }
   else
   if (ID < 0)
   {
    ID = System.Math.Abs (ID);
    rs = new RecordSet ("SELECT * FROM Farben WHERE Ref = " + ID.ToString () + " AND Typ = " + ((int) T.Umsaetze).ToString (), User.Db);
   }

   return rs;
  }



  private void MibelixFormBase_Unloaded (object sender, RoutedEventArgs e)
  {
   // Saving must come first, or LeseFarben would load the table before the edits are written.
   SaveFarben ();
   LeseFarben ();
  }



  private void SaveFarben ()
  {
   for (int i = 0; i < lstFarben.Items.Count; i++)
   {
    MibelixFarbe F = lstFarben.Items[i] as MibelixFarbe;
    if (F != null)
    {
     // Only entries flagged Changed are written, and only their Farbe and Name.
     if (F.Changed)
     {
      RecordSet rs = SucheFarbe (F.ID);
      if (rs != null)
      {
       rs.SetLong  ("Farbe", F.Farbe);
       rs.SetValue ("Name",  F.Name);
       rs.Update ();
      }
     }
    }
   }
  }


  #endregion
 }
}
