/*
 * Dialog to create or rename a row in Kostenstellen. Before ShowDialog the caller sets EditModus
 * and, for editing, Kosten. Afterwards it reads Result, which becomes true only after a successful
 * save. The OK button and the Return key both go through Ok_Click.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Exe.Forms;

namespace Mibelix.Banco.Exe.Forms
{
 public partial class frmKostenstelleEdit: MibelixFormBase
 {
  /// <summary>
  /// In edit mode this supplies the row ID and the initial name; Window_Loaded replaces null with a
  /// new KostenDaten.
  /// </summary>
  public KostenDaten Kosten  = null;
  public bool        EditModus = false;
  public bool        Result    = false;


  public frmKostenstelleEdit ()
  {
   InitializeComponent ();
   tbUnten.Add ("Ok",         "ok");
   tbUnten.Add ("Abbrechen",  "cancel");
  }


  private void tbUnten_Click (string key)
  {
   switch (key)
   {
    case "ok":     Ok_Click ();     break;
    case "cancel": Close ();        break;
   }
  }


  private void Ok_Click ()
  {
   try
   {
    // Names shorter than two characters, e.g. "A", are rejected and the dialog stays open.
    if (txtKosten.Text.Length < 2)
    {
     MessageBox.Show ("Bitte geben Sie einen gültigen Namen für die Kostenstelle ein.", "Kostenstelle", MessageBoxButton.OK, MessageBoxImage.Exclamation);
     return;
    }

    RecordSet rs;

    if (EditModus)
    {
     rs = new RecordSet ("SELECT * FROM Kostenstellen WHERE ID = " + Kosten.ID.ToString (), User.Db);

     if (!rs.EOF)
     {
      rs.SetValue ("Name", txtKosten.Text); rs.Update ();
     }
    }
    else
    {
     // The duplicate check runs only for new entries, against the loaded User.Kostenstellen list.
     if (KostenstelleExistiert (txtKosten.Text)) return;

     // ID 0 is queried only to get a recordset for AddNew.
     rs = new RecordSet ("SELECT * FROM Kostenstellen WHERE ID = 0", User.Db);
     rs.AddNew ();

     // New ID is one past the last one; the row is saved with Parent 0.
     int ID = clsDb.FindLastID ("Kostenstellen") + 1;
     rs.SetLong  ("ID",      ID);
     rs.SetLong  ("ID",      ID);
     rs.SetValue ("Name",    txtKosten.Text);
     rs.SetLong  ("Parent",  0); rs.Update ();
    }

    rs.Close (); rs = null;
    Result = true; Close ();
   }
   catch (Exception ex)
   {
    // Any exception shows its message and leaves the dialog open with Result false.
    MessageBox.Show (ex.Message, "KostenEdit Ok");
   }
  }


  private bool KostenstelleExistiert (string Name)
  {
   if (User.Kostenstellen.Exists (Name))
   {
    BralaLia.MsgBox ("Eine Kategorie mit diesem Namen existiert schon!");
    return true;
   }
   return false;
  }


  private void Window_Loaded (object sender, RoutedEventArgs e)
  {
   if (Kosten == null) Kosten = new KostenDaten ();

   if (EditModus) txtKosten.Text = Kosten.Name;
   else           Title          = "Neue Kostenstelle anlegen";

   txtKosten.Focus ();
  }


  private void Window_PreviewKeyDown (object sender, KeyEventArgs e)
  {
   if (e.Key == Key.Return)
   {
    // Return acts like OK; Handled stops further handling of the key.
    Ok_Click (); e.Handled = true;
   }
  }

 }
}
