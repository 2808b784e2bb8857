/*
 * Holds the static state shared by one bank-send run: the database connection, the list of banks
 * being sent, progress counters, error details and mode flags. ShowNewConnWin sets the mode flags
 * on clsFirstInit, MibelixHbciAdmin and clsFreischalt before it shows the connection window.
 * SetProgress merges per-bank progress with the position in BankSend into an overall percentage
 * and passes both values on. Each GetPIN variant opens a modal frmPIN and reports success only
 * when the dialog sets Result. SetAdminObjects fills BankId, Db and BankSend, which the dialogs
 * and progress code read later, and ClearGlobalObjects drops those references again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Comm;
using Mibelix.Banco.Hbci;

namespace Mibelix.Banco.Send
{
  static class Global
  {
    #region DLLVersion

    /// <summary>
    /// Reads the version resource of the executing assembly's file on disk and returns its
    /// ProductVersion text, not the assembly's own version number.
    /// </summary>
    public static string DllVersion()
    {
      Assembly asm = Assembly.GetExecutingAssembly();
      FileVersionInfo fv = FileVersionInfo.GetVersionInfo(asm.Location);

      string strAssName = fv.ProductVersion;

      return (strAssName);
    }

    #endregion



    public enum eSendModus { FirstInit = 0, Freischalt = 1, HbciAdmin = 2,  Normal = 3 }

    /// <summary>
    /// Created on the first call to the modus overload of ShowNewConnWin and reused after that,
    /// while the callback overload always replaces it.
    /// </summary>
    public static ConnWin frmConn;

    public static Window Owner { get; set; }

    public static MibelixKonten Konten;
    public static MibelixComm Comm;
    public static Connection Db;
    public static bool Sent { get; set; }
    public static bool SaldenAutom;
    public static bool UmsAutom;
    public static string LogFileName;
    public static bool ErrorsToShow;
    public static bool Connected;
    /// <summary>
    /// Per-bank percentage, readable only through SetProgress and cleared by ResetProgress together
    /// with GesamtFortschritt.
    /// </summary>
    private static int Fortschritt;
    private static int GesamtFortschritt;
    public static bool AbortSend;
    public static bool SendFinished;
    public static int BankId;
    public static int BankFlags;
    public static bool Result;
    public static colBanken BankSend;
    public static int GesamtAuftr;
    public static int GesamtSuccess;
    public static string LastErrorText;

    public static int LastErrorCode { get; set; }

    public static HbSecModus NeuesProfil;
    public static string ProfilCardNr;
    /// <summary>
    /// Created when the class loads, unlike BankSend, which stays null until SetAdminObjects
    /// assigns it.
    /// </summary>
    public static colBanken XBankPins = new colBanken();
    public static bool EbicsOrderSent;
    public static int AktivKontoId = 0;
    public static int AktivKontoId2 = 0;

    public static Dictionary<int, string> MT940Results = new Dictionary<int, string>();

    public static void ShowNewConnWin(eSendModus modus, bool bNurAbruf = false)
    {

      // No branch handles Normal, so in that mode the three flags keep whatever values an earlier
      // call left.
      if (modus == eSendModus.FirstInit)
      {
        clsFirstInit.IsInit = true;
        MibelixHbciAdmin.IsAdmin = false;
        clsFreischalt.IsFreischaltung = false;
      }
      else if (modus == eSendModus.Freischalt)
      {
        clsFirstInit.IsInit = false;
        MibelixHbciAdmin.IsAdmin = false;
        clsFreischalt.IsFreischaltung = true;
      }
      else if (modus == eSendModus.HbciAdmin)
      {
        clsFirstInit.IsInit = false;
        MibelixHbciAdmin.IsAdmin = true;
        clsFreischalt.IsFreischaltung = false;
      }

      // Because the window is reused, SendModus and NurAbruf overwrite the values from the
      // previous call.
      if (frmConn == null) frmConn = new ConnWin();
      frmConn.SendModus = modus;
      frmConn.NurAbruf = bNurAbruf;
      // Normal opens the window modeless and returns at once; every other mode opens it modally
      // under Owner and blocks until it closes.
      if (modus == eSendModus.Normal)
      {
        frmConn.ShowInTaskbar = true;
        frmConn.Show();
      }
      else
      {
        frmConn.Owner = Owner;
        frmConn.ShowDialog();
      }
    }

    public static void ShowNewConnWin(ConnWin.SendeFensterCallback callback)
    {
      // Always builds a fresh window around the callback and shows it modally.
      frmConn = new ConnWin(callback);
      frmConn.Owner = Owner;
      frmConn.ShowDialog();
    }

    public static void ResetProgress()
    {
      Fortschritt = 0;
      GesamtFortschritt = 0;
    }

    public static void SetProgress(int progress)
    {
      Fortschritt = progress;
      if (BankSend != null)
      {
        // With one bank or none, the overall value equals the per-bank value. With more banks,
        // Active*100/Count is added to progress/Count using integer division: Count 4, Active 2,
        // progress 50 gives 50 + 12 = 62.
        if (BankSend.Count <= 1)
          GesamtFortschritt = Fortschritt;
       else
          GesamtFortschritt = BankSend.Active * 100 / BankSend.Count + Fortschritt / BankSend.Count;
      }
      // The window is updated only if one exists, but the progress event fires on every call.
      if (frmConn != null) frmConn.SetProgress(Fortschritt, GesamtFortschritt);
      clsEvents.CallProgressEvent(GesamtFortschritt);
    }

    /// <summary>
    /// Diese Methode fragt die PIN per Dialog ab
    /// </summary>
    /// <param name="pin">Ausgabewert PIN</param>
    /// <param name="titel">Titel des PIN-Dialogs</param>
    /// <param name="medium">Name der Bankkarte etc</param>
    /// <returns>true, wenn OK.</returns>
    public static bool GetPIN(ref string pin, string titel, string medium)
    {
      // Uses the global BankId, so SetAdminObjects or another assignment to BankId has to come
      // first.
      frmPIN frm = new frmPIN(BankId, titel, medium);
      frm.ShowDialog();
      if (frm.Result)
      {
        pin = frm.PIN;
        return true;
      }
      else
      {
        pin = "";
        return false;
      }
    }

    /// <summary>
    /// Diese Methode fragt die PIN per Dialog ab
    /// </summary>
    /// <param name="pin">Ausgabewert PIN</param>
    /// <returns>true, wenn OK.</returns>
    public static bool GetPIN(ref string pin)
    {
      frmPIN frm = new frmPIN(BankId, "","");
      frm.ShowDialog();
      if (frm.Result)
      {
        pin = frm.PIN;
        return true;
      }
      else
      {
        pin = "";
        return false;
      }
    }

    /// <summary>
    /// Diese Methode fragt die PIN per Dialog ab
    /// </summary>
    /// <param name="pin">Ausgabewert PIN</param>
    /// <param name="titel">Titel des PIN-Dialogs</param>
    /// <param name="medium">Name der Bankkarte etc</param>
    /// <returns>true, wenn OK.</returns>
    public static bool GetPIN(out string pin, string titel, string medium, int bankID)
    {
      // Takes the bank ID as a parameter instead of reading the global BankId.
      frmPIN frm = new frmPIN(bankID, titel, medium);
      frm.ShowDialog();
      if (frm.Result)
      {
        pin = frm.PIN;
        return true;
      }
      else
      {
        pin = "";
        return false;
      }
    }

    public static bool GetPIN(out string pin, string medium)
    {
      // Fixed prompt for chip-card PINs; the medium name is the only part the caller can vary.
      string titel = "Bitte geben Sie die PIN für Ihre Chipkarte ein:";
      frmPIN frm = new frmPIN(BankId, titel, medium);
      frm.ShowDialog();

      if (frm.Result)
      {
        pin = frm.PIN;
        return true;
      }
      else
      {
        pin = "";
        return false;
      }
    }

    public static bool GetPIN(MibelixZugang zugang, string text = "")
    {
      string title = "Bitte geben Sie die PIN oder das Passwort ein:";
      string mediumName = zugang.MediumName;
      // An empty text keeps the default PIN-or-password prompt.
      if (text != "") title = text;
      frmPIN frm = new frmPIN(BankId, title, mediumName);

      frm.ShowDialog();
      // Only the dialog result and the PIN length are logged, never the PIN itself.
      Log.Add("GetPIN: Result = " + frm.Result.ToString());
      if (frm.Result)
      {
        // If OK returned a null PIN, the method returns false and leaves zugang.PIN unchanged,
        // whereas Cancel clears it to "".
        if (frm.PIN == null)
        {
          Log.Add("GetPIN. frm.PIN = null");
          return false;
        }
        else
        {
          Log.Add("GetPIN. Länge eingegebene PIN: " + frm.PIN.Length );
          zugang.PIN = frm.PIN;
          return true;
        }
        
      }
      else
      {
        zugang.PIN = "";
        return false;
      }
    }

    #region ChangePIN

    /// <summary>
    /// Asks twice and returns true only when both dialogs are confirmed and the entries match.
    /// Cancelling either dialog returns false with no message. Entering "1234" then "1243" shows a
    /// warning, and newPin ends as "".
    /// </summary>
    public static bool GetNewPIN(MibelixZugang zugang, out string newPin)
    {
      if (GetNewPINOnce(zugang, "Bitte geben Sie die neue PIN ein:", out string pin))
      {
        if (GetNewPINOnce(zugang, "Bitte geben Sie die neue PIN zur Kontrolle erneut ein:", out string pin2))
        {
          if (pin == pin2)
          {
            newPin = pin;
            return true;
          }
          else
          {
            MessageBox.Show("Die beiden eingegebenen PINs waren nicht identisch.", "PIN-Eingabe", MessageBoxButton.OK, MessageBoxImage.Warning);
          }
        }
      }

      newPin = "";
      return false;
    }

    /// <summary>
    /// Shared by both GetNewPIN prompts. An empty text falls back to the generic prompt.
    /// </summary>
    public static bool GetNewPINOnce(MibelixZugang zugang, string text, out string newPin)
    {
      string title = "Bitte geben Sie die PIN oder das Passwort ein:";
      string mediumName = zugang.MediumName;
      if (text != "") title = text;
      frmPIN frm = new frmPIN(BankId, title, mediumName);

      frm.ShowDialog();
      
      if (frm.Result)
      {
        newPin = frm.PIN;
        return true;
      }
      else
      {
        newPin = "";
        return false;
      }
    }
    #endregion

    /// <summary>
    /// The parameter order is the reverse of GetPIN(out pin, medium), which keeps the two overloads
    /// apart; this one uses the generic prompt.
    /// </summary>
    public static bool GetPIN(string mediumName, out string pin)
    {
      string title = "Bitte geben Sie die PIN oder das Passwort ein:";

      frmPIN frm = new frmPIN(BankId, title, mediumName);

      frm.ShowDialog();

      if (frm.Result)
      {
        pin = frm.PIN;
        return true;
      }
      else
      {
        pin = "";
        return false;
      }
    }

    #region other stuff

    public static bool IsSqlServer { get; set; }

    public static bool IsActiveX = false;

    /// <summary>
    /// Set or create BankID object
    /// </summary>
    public static clsBank SetAdminObjects(Connection db, int bankId)
    {
      // Replaces BankSend with a new list holding exactly one bank. Name and flags come from the
      // database only when bankId is above zero and the lookup succeeds; otherwise the bank
      // carries only its ID. The global BankFlags is not set here.
      BankId = bankId;
      Db = db;
      BankSend = new colBanken();
      clsBank bank = BankSend.Add();
      bank.BankID = BankId;

      if (BankId > 0)
      {
        RecordSet rs = new RecordSet();
        if (clsDb.SucheBankByID(BankId, rs))
        {
          bank.BankName = rs.GetValue("BankName");
          bank.Flags = rs.GetLong("Flags");
          rs.Close();
        }
      }

      return bank;
    }

    public static void ClearGlobalObjects()
    {
      // Only these four references are cleared; BankId, frmConn, Comm and the flags keep their
      // values.
      BankSend = null;
      Owner = null;
      Konten = null;
      Db = null;
    }

    public static void CancelSend()
    {
    }

    #region HbciData

    /// <summary>
    /// Gets url and version from data folder.
    /// </summary>
    /// <param name="modus">HbSecModus.</param>
    /// <param name="blz">Bankleitzahl.</param>
    /// <param name="url">Ausgabeparameter: url</param>
    /// <param name="version">Ausgabeparameter: version</param>
    /// <returns>true, if URL found.</returns>
    public static bool SucheHbciBlz(HbSecModus modus, string blz, out string url, out string version)
    {
      // 1. Versuch: Suche online
      if (MibelixProcs.SucheHbciDataOnline(modus, blz, out url, out version, false))
      {
        // The online result wins; the local file is read only when the online search finds
        // nothing.
        return true;
      }
      else
      {
        // 2. Versuch: HBCIData.ini lokal hinzufügen, da 
        // hier manche Institute beschrieben sind (Sparda).
        string line;
        bool bFound = false;
        // The template path setting is joined by plain concatenation, so it has to end with a path
        // separator.
        string asDataFile = BralaLia.GetSetting(BralaLia.mibelixSettings.VorlagenPfad) + "HbciData.ini";

        // If the file is missing, url and version keep the values the online search left in them,
        // and the method returns false.
        if (File.Exists(asDataFile))
        {
          StreamReader reader = new StreamReader(asDataFile);
          // Cleared before scanning, so a file with no matching line returns empty strings.
          url = "";
          version = "";
          while ((line = reader.ReadLine()) != null)
          {
            // Lines without a tab are skipped. The match is a prefix match, so the first line that
            // starts with the BLZ text is used.
            if (line.Contains('\t'))
              if (line.StartsWith(blz))
              {
                string[] data = line.Split('\t');
                // Tab columns: 1 and 2 give the URL and version for non-PinTan modes; 3 gives the
                // PinTan URL and 4 the PinTan version, which falls back to column 2 when empty.
                // For "x\tA\tB\tC\t", PinTan gets URL C and version B.
                if (modus == HbSecModus.PinTan)
                {
                  if (data[4] == "") version = data[2];
                  else version = data[4];
                  url = data[3];
                }
                else
                {
                  url = data[1];
                  version = data[2];
                }

                bFound = true;
                // Stops at the first match, so later lines for the same BLZ are ignored.
                break;
              }
          }
          reader.Close();
        }

        return bFound;
      }
    }

    #endregion

    public static void SyncByURL(clsBank bank, string url, MibelixDialogBase dlg)
    {
      // The anonymous send to the bank runs first; the access settings below are changed only
      // after it.
      MibelixHbciAdmin.SendAnonym(bank, false);
      Log.Add("Sync: Start");
      // URL, the two-step TAN flag and the TAN procedure code are set on the dialog's access
      // before AutoSync, so the sync runs with these values.
      dlg.Zugang.URL = url;
      dlg.Zugang.TANUse2Schritt = false;
      dlg.Zugang.TANVerfahren = "999";
      clsSendHbci.AutoSync(bank, dlg, false);
    }

    #endregion other stuff

  }
}
