/*
 * Forwards user actions to the global communication object and updates the display afterwards.
 * After the wizard or the not-available dialog reports a change, rights are rechecked and
 * counters, the current page and the menu are refreshed in turn. The securities requests set a
 * mode, send, and report whether the result was OK. SaveMail stores the user's mail address in one
 * Daten row.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Comm;

namespace Mibelix.Banco.Exe
{
  static class clsComm
   {
    public static void StartWizard()
     {
      if (Global.Comm.ShowWizard(false))
       {
        // Rights are rechecked first so the following refreshes use the new access state.
        BralaLia.IsAllowed(BralaLia.mibelixFunctions.Null);
        clsAnzeige.AktualisiereAnzeige();
        Global.CurrentPage.Aktualisiere();
        Global.MainWin.mainMenu.RefreshMenu();
       }
     }

    public static void ShowNotAvail(BralaLia.mibelixFunctions function)
     {
      if (Global.Comm.ShowNotAvail(function))
       {
        BralaLia.IsAllowed(BralaLia.mibelixFunctions.Null);
        clsAnzeige.AktualisiereAnzeige();
        Global.CurrentPage.Aktualisiere();
        Global.MainWin.mainMenu.RefreshMenu();
       }
     }

    public static bool CommGetWPK(MibelixComm Comm, string wkn = "", string isin = "", string Name = "")
     {
      Comm.Aktien.Add(wkn, isin, Name);
      Comm.Aktien.WriteDB = true;
      Comm.Modus = mibelixCommModus.WPK;
      Global.Comm.Send();
      // True only for an OK result; any other result gives false.
      if (Global.Comm.Result == mibelixCommResult.OK) return true;
      else return false;
     }

    public static bool CommGetNewWPK()
     {
      Global.Comm.Aktien.WriteDB = true;
      Global.Comm.Modus = mibelixCommModus.WPKNEU;
      Global.Comm.Send();
      if (Global.Comm.Result == mibelixCommResult.OK) return true;
      else return false;
     }

    public static bool CommGetTGA(MibelixComm Comm)
     {
      Comm.Modus = mibelixCommModus.TGA;
      return false;
     }

    public static bool CommGetFGA(MibelixComm Comm)
     {
      Comm.Modus = mibelixCommModus.FGA;
      return false;
     }

    public static void SaveMail()
     {
       // Saves only when the access state is at least real and the address is not empty.
       if (!(Global.Comm.User.State < mibelixAccess.real))
         if (Global.Comm.User.EMail != "")
         {
         RecordSet rsd = new RecordSet("SELECT * FROM Daten WHERE Typ = " + ((int)eDaten.Email).ToString(), User.Db);
         rsd.MoveFirst();
         if (rsd.EOF)
          {
           rsd.AddNew();
           rsd.SetLong("Typ",(int)eDaten.Email);
           rsd.SetLong("ID", clsDb.FindLastID("Daten") + 1);
          }
         rsd.SetValue("Daten",Global.Comm.User.EMail);
         System.Random random = new System.Random();
         // Random.Next excludes its upper bound, so BankID gets a value from 1 to 65534, chosen
         // anew on each save.
         int randomNumber = random.Next(1, 65535);
         rsd.SetLong("BankID", randomNumber);
         rsd.Update();
         rsd.Close();
         rsd = null;
        }
      }
   }
}
