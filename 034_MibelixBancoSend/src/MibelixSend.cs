/*
 * Wraps banking operations (sending orders, unlock orders, HBCI admin dialogs, first init, key
 * letters, EBICS calls, PIN changes and TAN dialog tests) behind one instance class whose methods
 * mostly work through static shared state. A typical call loads Global (Db, Konten, Comm, Owner,
 * BankSend) and flags on other static classes, hands control to clsSend, clsFreischalt,
 * clsFirstInit, clsEbics or the connection window running MibelixHbciAdmin.DoHbciAdmin, and then
 * reads results back from that static state before or after Global.ClearGlobalObjects. Because
 * that state is static, two operations must not run at the same time, and each run's log, flags
 * and progress subscription must be set before delegating and reset afterwards. Progress from
 * clsEvents reaches callers through the instance event Progress only between AddEvent and
 * ClearEvent.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Timers;
using System.Dynamic;
using System.Windows;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Comm;
using Mibelix.Banco.Crypt;
using Mibelix.Banco.Misc;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Chipcard;

namespace Mibelix.Banco.Send
{
  /// <summary>
  /// Its only instance state is the Progress event; every other value a method uses lives in static
  /// members of Global, UserSave, clsFreischalt, clsFirstInit and MibelixHbciAdmin.
  /// </summary>
  public class MibelixSend
  {
    /// <summary>
    /// Receives a percentage value forwarded unchanged from clsEvents.ProgressEvent.
    /// </summary>
    public delegate void ProgressDelegate(int prozent);
    /// <summary>
    /// Starts with no handlers, which is why ProgressEvent checks it for null before raising it.
    /// </summary>
    public event ProgressDelegate Progress = null;

    /// <summary>
    /// Same as the five-argument overload with empty strings for von and bis.
    /// </summary>
    public bool EbicsAdmin(EbicsAdm modus, int BankID, Connection db)
    {
      return clsEbics.EbicsAdmin(modus, BankID, db, "", "");
    }

    public bool EbicsAdmin(EbicsAdm modus, int BankID, Connection db, string von, string bis)
    {
      return clsEbics.EbicsAdmin(modus, BankID, db, von, bis);
    }

    /// <summary>
    /// Returns the text gathered in Log. Send, SendX, the string-based HbciAdmin and InitAdmin
    /// clear the log when they start, so after those calls it holds only the latest run's entries.
    /// </summary>
    public string GetLog()
    {
      return Log.GetLog();
    }

    /// <summary>
    /// Returns true only when the user answers Yes, the access data loads, the security file is
    /// read with its current PIN, a new PIN is entered and ChangePIN accepts it. Any other outcome
    /// returns false. Only the last step shows its own error box here.
    /// </summary>
    public bool HbciChangeMediumPin(int BankID, Connection db)
    {
      bool bRetorno = false;

      // Only Global.Db is set here; none of the send-related globals are needed for a local medium
      // PIN change.
      Global.Db = db;
      MibelixZugang newz = new MibelixZugang();

      // HbSetZugangByID takes a clsBank, so a fresh one-entry bank collection is built whose only
      // set field is BankID.
      Global.BankSend = new colBanken();
      clsBank myBank = Global.BankSend.Add();
      myBank.BankID = BankID;

      if (BralaLia.MsgBox("Möchten Sie die PIN Ihres Sicherheitsmediums ändern?",
        MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
      {
        if (clsDb.HbSetZugangByID(newz, myBank, false))
        {
          MibelixSecMed secMed = new MibelixSecMed();
          // The security file path comes from the loaded access record, so the file read below is
          // the medium stored for this BankID.
          secMed.User.DiskFileName = newz.Sicherheitsdatei;
          // ReadDiskHbci asks for the current medium PIN and shows its own message when reading
          // fails, so a false result here needs no further message.
          if (ReadDiskHbci(secMed))
          {

            string newpin;
            // GetNewPIN receives the loaded access record and returns the new PIN through its out
            // parameter; a false result ends the change with bRetorno still false.
            if (Global.GetNewPIN(newz, out newpin))
            {
              if (secMed.Disk.ChangePIN(newpin))
              {
                bRetorno = true;

                MessageBox.Show("Die PIN wurde erfolgreich geändert!", "PIN ändern",
                  MessageBoxButton.OK, MessageBoxImage.Information);
              }
              else
              {
                // Shows secMed.Error.ErrorAsString, whereas a read failure in ReadDiskHbci reports
                // secMed.Disk.ErrorAsString.
                MessageBox.Show("Fehler:" + Environment.NewLine + secMed.Error.ErrorAsString, "PIN ändern", MessageBoxButton.OK, MessageBoxImage.Error);
              }
            }
          }
        }
      }
      // Reached on every path, including a No answer, so callers must set Global.Db again before
      // the next database-dependent call.
      Global.Db = null;
      return bRetorno;
    }

    /// <summary>
    /// newPin is empty unless the admin run reports success. The caller gets the PIN taken from
    /// MibelixHbciAdmin.Zugang after the dialog has closed.
    /// </summary>
    public bool HbciChangeOnlinePin(int BankID, Connection dB, Window owner, out string newPin)
    {

      // Assigned first so the out parameter is defined even when the admin run fails.
      newPin = "";
      // InitAdmin opens the connection window with DoHbciAdmin in PIN-change mode and passes null
      // for the accounts, because a PIN change needs no account list.
      InitAdmin(MibelixHbciAdmin.AdminModus.PinAenderung, owner, dB, BankID, null);
      // The window reference and the shared objects are cleared before the outcome is read; the
      // outcome survives because Result and Zugang live in MibelixHbciAdmin.
      Global.frmConn = null;
      Global.ClearGlobalObjects();

      if (MibelixHbciAdmin.Result)
      {
        newPin = MibelixHbciAdmin.Zugang.PIN;
      }

      return MibelixHbciAdmin.Result;
    }


    /// <summary>
    /// Returns the result of clsSend.DoSend, or false when the basis version check fails. bSent
    /// reports Global.Sent, which pSetGlobalObjects resets to false, so it is true only if DoSend
    /// sets it during this call. bNurAbruf keeps its preset true unless DoSend runs and overwrites
    /// it.
    /// </summary>
    public bool Send(Connection dB, MibelixKonten konten, MibelixComm comm, Window owner,
      bool NurNeue, out bool bSent, out bool bNurAbruf, bool bDelete = false, bool bAskIfSend = true,
      int userId = 0, bool SaveSend = false, string UserName = "")
    {
     

      bool bRetorno = false;
      bool bOk = false;
      // Preset because DoSend is skipped when the version check fails, and the out parameter must
      // still be assigned.
      bNurAbruf = true;

      // UserSave carries the saving user's identity to the send code; these values are set again
      // on every call.
      UserSave.SaveSend = SaveSend;
      UserSave.Name = UserName;
      UserSave.UserId = userId;

      Global.LogFileName = BralaLia.Setting.PathLogfile;
      // Each send starts a new log, so GetLog and WriteLogToDb see only this run's entries.
      Log.Clear();
      Log.Add("Send - Start");
      Log.Add("  BanCo -Version =  " + BralaLia.GetSetting(BralaLia.mibelixSettings.Version));
      Log.Add("  HbSend-Version =  " + Global.DllVersion());

      Global.BankSend = new colBanken();
      Global.Konten = konten;
      Global.Db = dB;
      Global.Comm = comm;
      Global.Owner = owner;
      // Read from program flags for this run; SendX sets both to false instead.
      Global.SaldenAutom = BralaLia.GetFlag(BralaLia.mibelixFlags.SaldenweitergabeAutom);
      Global.UmsAutom = BralaLia.GetFlag(BralaLia.mibelixFlags.UmsatzWeitergabeAutom);

      // Marks the run as a normal send; SendFreischalt sets this flag to true and does not reset
      // it, so each normal send must clear it.
      clsFreischalt.IsFreischaltung = false;

      bOk = true;
      // Must run before DoSend: it resets Sent and ErrorsToShow and subscribes ProgressEvent, so
      // the caller's Progress handlers receive DoSend's progress.
      pSetGlobalObjects();

      Log.Add("CheckVersion - " + Global.Comm.User.VersionName(Global.Comm.User.State));
      // When the check fails, nothing is sent and bRetorno stays false, but the log write, error
      // check and cleanup below still run.
      if (!clsFreischalt.CheckBasisVersion())
      {
        bOk = false;
        Log.Add("CheckBasis=false - do not send");
      }
      if (bOk)
      {
        Log.Add("Send - DoSend");
        int n;
        // Maps the flag to the first argument of DoSend: NurNeue = true passes 5, false passes 0.
        if (NurNeue) n = 5;
        else n = 0;
        bRetorno = clsSend.DoSend(n, out bNurAbruf, bDelete, bAskIfSend);
      }

      // Read before ClearGlobalObjects so the flag from this run is returned.
      bSent = Global.Sent;
      // Writes this run's log while the shared database connection from this call is still set.
      clsDb.WriteLogToDb();
      // Runs before cleanup because it may open the HBCI admin connection window, which relies on
      // the shared objects still being set.
      CheckError();
      Global.ClearGlobalObjects();
      // Pairs with AddEvent in pSetGlobalObjects. A missed removal would leave the handler
      // attached, and a later send would raise Progress twice per step.
      ClearEvent();
      Global.Comm = null;
      return bRetorno;
    }

    /// <summary>
    /// Sendet Freischaltungsauftrag mit den gegebenen Parametern an die Bank        
    /// </summary>
    /// <param name="DB">Datenbank-Verbindung</param>
    /// <param name="konten">Konten-Objekt der ausgewählten Konten</param>
    /// <param name="Comm">Commumunikations-Objekt</param>
    /// <param name="owner">Aufruferisches WPF-Fenster</param>    
    /// <param name="Auftr">Freischaltungsauftrag, der gesendet werden soll</param>
    /// <param name="KontoID">Konto-Id im HB-Kontenstamm</param>
    /// <param name="bSent">True, wenn gesendet wurde</param>
    /// <param name="FreiRetMsg">Rückgabetext des Aufrufs (optionaler Parameter)</param>
    /// <returns>True, wenn Auftrag empfangen wurde</returns>
    public bool SendFreischalt(Connection dB, MibelixKonten konten, MibelixComm Comm, Window owner,
      MibelixAuftrag Auftr, int KontoID, out bool bSent, out string FreiRetMsg)
    {

      // Unlike Send, this path does not clear the log, run the basis version check or subscribe
      // progress forwarding. It only resets Sent and ErrorsToShow directly.
      Global.BankSend = new colBanken();
      Global.Konten = konten;
      Global.Db = dB;
      Global.Comm = Comm;
      Global.Owner = owner;

      // The order travels to clsFreischalt through a static field and is cleared again at the end
      // of this method.
      clsFreischalt.Auftrag = Auftr;
      Global.Sent = false;
      Global.ErrorsToShow = false;

      clsFreischalt.KontoID = KontoID;
      // Stays true after this call returns; Send and SendX set it back to false when they start.
      clsFreischalt.IsFreischaltung = true;
      // The bank is found through the account ID in the caller's account list, so KontoID must
      // belong to konten.
      clsFreischalt.SendFreischalt(Global.Konten.ItemByID(KontoID).BankID, KontoID);

      // Both results are read before ClearGlobalObjects; ReturnMsg and Success are held by
      // clsFreischalt.
      bSent = Global.Sent;
      FreiRetMsg = clsFreischalt.ReturnMsg;

      clsDb.WriteLogToDb();
      Global.ClearGlobalObjects();
      Global.Comm = null;
      // Releases the static order so it is not carried into a later unlock run.
      clsFreischalt.Auftrag = null;

      // True when clsFreischalt reports that the order was received, which can differ from bSent.
      return clsFreischalt.Success;
    }

    /// <summary>
    /// Sendefunktion für ActivX-Aufrufer
    /// </summary>
    public bool SendX(Connection dB, MibelixKonten konten, out bool bSent,
      bool bAskIfSend, bool bAutoClose, out Dictionary<int, string> MT940Results)
    {

      // Follows the same sequence as Send, with these differences: IsActiveX is true for the whole
      // run, Comm is a new MibelixComm instead of a caller's object, Owner is not set, automatic
      // handover is off and DoSendX is used. MT940Results is returned from Global.
      bool bRetorno = false;

      // Reset to false at the end of this method, so other entry points run with the flag off.
      Global.IsActiveX = true;

      Global.LogFileName = BralaLia.Setting.PathLogfile;
      Log.Clear();
      Log.Add("Send - Start");
      Log.Add("  BanCo -Version =  " + BralaLia.GetSetting(BralaLia.mibelixSettings.Version));
      Log.Add("  HbSend-Version =  " + Global.DllVersion());

      Global.BankSend = new colBanken();
      Global.Konten = konten;
      Global.Db = dB;
      // Created here because this entry point takes no communication object from the caller.
      Global.Comm = new MibelixComm();
      Global.SaldenAutom = false;
      Global.UmsAutom = false;

      clsFreischalt.IsFreischaltung = false;

      bool bOk = true;

      // Changes the process-wide working directory to BralaLia.Paths.Root; the change stays in
      // effect after the method returns.
      Directory.SetCurrentDirectory(BralaLia.Paths.Root);

      // Resets Sent and ErrorsToShow and subscribes progress forwarding; ClearEvent below removes
      // the subscription again.
      pSetGlobalObjects();

      Log.Add("CheckVersion - " + Global.Comm.User.VersionName(Global.Comm.User.State));
      if (!clsFreischalt.CheckBasisVersion())
      {
        bOk = false;
        Log.Add("CheckBasis=false - do not send");
      }
      if (bOk)
      {
        Log.Add("Send - DoSend");
        bRetorno = clsSend.DoSendX(bAskIfSend, bAutoClose);
      }

      bSent = Global.Sent;
      clsDb.WriteLogToDb();
      Global.ClearGlobalObjects();
      ClearEvent();

      // Taken from Global after ClearGlobalObjects, so the caller receives whatever that member
      // holds at this point.
      MT940Results = Global.MT940Results;

      Global.IsActiveX = false;

      return bRetorno;
    }

    /// <summary>
    /// Globale Variablen für das Senden vorbereiten
    /// </summary>
    private void pSetGlobalObjects()
    {

      // Any exception, for example from AddEvent, is shown in a message box and swallowed. The
      // send then continues, possibly without progress forwarding.
      try
      {
        // Replaces the bank collection the callers have just assigned, so every run starts with an
        // empty one.
        Global.BankSend = new colBanken();
        Global.Sent = false;
        Global.ErrorsToShow = false;

        AddEvent();
      }
      catch (Exception e)
      {
        MessageBox.Show(e.Message, "Send.SetGlobalObjects");
      }
    }

    /// <summary>
    /// Fehler-Anzeige
    /// </summary>
    private void CheckError()
    {

      // Only code 3932 triggers an action; 3345 and 9941 end without one, and any other code
      // passes through every branch unchanged.
      if (Global.LastErrorCode == 3345)
      {
      }
      else if (Global.LastErrorCode == 9941)
      {
        return;
      }
      // PIN-Änderung nötig
      else if (Global.LastErrorCode == 3932)
      {
        if (BralaLia.MsgBox("Für diesen Zugang ist eine PIN-Änderung nötig. Möchten Sie diese nun durchführen?", "PIN-Änderung", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
          // Sets the admin segment and mode on MibelixHbciAdmin before the connection window opens
          // in admin mode; the window then uses these static values.
          MibelixHbciAdmin.AdminGV = "HKPAE";
          MibelixHbciAdmin.Modus = MibelixHbciAdmin.AdminModus.PinAenderung;
          Global.ShowNewConnWin(Global.eSendModus.HbciAdmin, false);
        }
      }
    }

    private void AddEvent()
    {
      // Hooks this instance into the static clsEvents progress event; the matching removal is
      // ClearEvent.
      clsEvents.ProgressEvent += new clsEvents.ProgressEventDel(ProgressEvent);
    }
    private void ProgressEvent(int prozent)
    {
      // Guards against raising Progress when no caller has attached a handler.
      if (Progress != null)
      {
        Progress(prozent);
      }
    }
    private void ClearEvent()
    {
      // Removal works with a new delegate because delegates to the same method on the same
      // instance compare equal in C#, so the earlier subscription is removed.
      clsEvents.ProgressEvent -= new clsEvents.ProgressEventDel(ProgressEvent);
    }


    /// <summary>
    /// Builds a sample order and per-mode demo texts, then opens frmTAN modally so a TAN method can
    /// be tried without contacting a bank. OpticToUSB and PinTest return early and never open
    /// frmTAN; PinTest shows only the PIN prompt.
    /// </summary>
    public void TestTan(frmTAN.eModus modus, string kartenleser = "")
    {
      // Challenge & HHD-Text
      string Challenge = "";
      string ChaHHD = "";


      string Title = "Test";
      byte[] Grafik = null;

      Global.LogFileName = BralaLia.Setting.PathLogfile;

      MibelixAuftrag Auftr = new MibelixAuftrag();
      // The default segment for the sample; the Photo and QR branches replace it with HKIDN.
      Auftr.Kennung = "HKKAZ";

      Auftr.Konto.Name = "Test-Girokonto";
      Auftr.Konto.Nummer = "1234567890";
      Auftr.Konto.BLZ = "10020030";
      Auftr.GegenKonto.IBAN = "DE00123456780123456789";
      Auftr.GegenKonto.BIC = "SOLADExxxxx";
      Auftr.GegenKonto.Nummer = "DE00123456780123456789";
      Auftr.GegenKonto.BLZ = "SOLADExxxxx";
      Auftr.Empfaenger = "Empfänger-Name";
      Auftr.Betrag.Wert = "1234,56";
      Auftr.Verwendungszweck = "Verwendungszweck Zeile 1 Zeile 2 Zeile 3 Zeile 4";

      if (modus == frmTAN.eModus.Zweischritt)
      {
        ChaHHD = @"<b>Bitte prüfen Sie alle Angaben in Ihrer App oder auf Ihrem BestSign-Gerät und bestätigen Sie Ihren Auftrag.</b>" +
          @"<br>Bei der App nutzen Sie die eingestellte Freigabemethode. Nutzen Sie ein BestSign-Gerät, "
          + @"stecken Sie dieses an einen beliebigen USB Port Ihres Rechners, "
          + @"prüfen Sie dort die angezeigten Auftragsdaten und geben Sie die Transaktion durch Drücken des Knopfes frei. "
          + @"Geben Sie anschließend die TAN ein, die Ihnen in Ihrer App oder auf dem Display des Gerätes angezeigt wird."
          + @"<br><br>Sollten die Auftragsdaten fehlerhaft sein, so können Sie den Vorgang durch Entfernen des BestSign-Gerätes "
          + @"vom Rechner oder Beenden der App abbrechen.";
      }
      else if (modus == frmTAN.eModus.Optic)
      {
        Challenge = "Sie haben eine 'Einzelüberweisung' erfasst: Überprüfen Sie die Richtigkeit der 'Kontonummer des Empfängers' und bestätigen Sie diese mit der Taste 'OK'. Überprüfen Sie die Richtigkeit des 'Betrags' und bestätigen Sie diesen mit der Taste  'OK'.";
        ChaHHD = "0282608871093400812345678041,00";
        Title = "Optische Anzeige testen";
        ChaHHD = "100880072201";
      }
      else if (modus == frmTAN.eModus.Photo)
      {
        Auftr.Kennung = "HKIDN";
        Challenge = "Bitte die Grafik mit Ihrer App einlesen und die TAN in der App generieren. Alternativ können Sie auch ein Lesegerät für photoTAN verwenden. Bitte beachten Sie die Anleitung des Lesegeräts.";
        ChaHHD = "iVBORw0KGgoAAAANSUhEUgAAAIwAAACMCAIAAAAhotZpAAAFrUlEQVR42u2dMZIaMRBFOQzBBgQEhIQb7IE2IOOwBByAA+CpcrnKrC3zHz0M0vp1OcDFMNKq58/v/mpJq6vWva0cAp2k6SSdpOkkTSfpJK0XJ10ul+PxuNlsVtrTbL1eHw6HaagfcdL0s/1+7yAuY9vt9h9+ajppwpBjt6RNeMJO8i23/HsPO8lRW950kk7SdJJOYk6a4vLT6WSC+Zidz+f39/enO0kP1f30dCc5yjPIPDpJJ2En7XbTra7b7R+fr7vVdbW9fv2idc3N59+uabXV+qJ5z8b9b/oZ3DPpT3dOmn7x89/Xz7/+9+WL1jU3n3+7ptVW64vmPRv3v+lncM+kPyJJJMlJQ3NS8yluXd9CUvJE08YCaCeIv2m28duundTkg2bDDU5KuIE2FpBkwp03zTZ+K5JEkpz0/yaz8GltPZZRxEVRHqCqGcUF0d04ToLv/dYLPspdKF8G/NTMh4I8SSSJJDnp+3BSEOEkGTuNAKPAraEmJHJFhLxCaLusk4JcIdG+aC4VpUANXS4R/iIOKySJIkkkyUnDcVKk/rYiKKhGt9ptIibpJ40qW39X0LeXOSmaR2nlInBep9Vuk3uSftL8rPV3BX0TSSJJTvqW80lRBg6fXByhBdEdRUbW0ftRYhfzSZGWBTkA5zpBnkQ5JutokDuKJJEkJw2XJyWJdlIJdP+hzNSN4HrcbqCGJBHp6/KkRLJKauruv97Dd/3963G7ga6Y5HYiSSTJSd+Tk6CyEEVWsDonerqpyhBYf9rdTLXXUY4C69winqB6XYKS7rQ7kdQ/krTROCmoqonQlqgAQXQXRXQV1RyHuT1wUlCfFvFWoqcFeVKUG1Xmn3DCKJJEkpw08nwSVJ2pah6tbgiiwShipCsAC4h/Xd0dzYESbkjWCQV5VZR70bW0Je4USSJJRhktTwqioGSWlq44j2Zd4UoHvPqjgPg+6u4C/SriniC/mWvNEF5HVeFOkSSS5KTh8qQAGVRdxtU5sD/RDidwdnjI1edUW8P6GNbK4F5BsM5imH0cRJL7OMhJs6jgiSgMKz2T1RlUjMZKNkRYd4pDZd+5Sh0d1cpKc0KQq7rT7kSS2p2c9NTojs60JlWlVEGoKN/wTTDkzCyuWUjqs6kWV5lDgpza9z4OImlcJGkD5ElJiJMgLFm53ozEWrO0VCmHyEvQ3/X6pCgHSvIqulc3vU9wzwqPiiSRJCeNnSfN9dTPhdRkB/9E0aBVtAE6X+ekufhjLs5LzsJItEGqy0U1HSJJJMkoA+dJNBmv7MAVVe0U2sVRKOzEy/IkKmtV9rKL6t8K7eJ8DnZCJIkkOWk8ToLVqZWoLHq64fW0+hWrGF1wEqzzruQ3EU/A62kdOdYDu+AkkdQ/krTR5pPoDvVw9TmtfsVqAu1PYbevPvZxoHV38Ny8KMeiuhztT2HfPJEkkuSk8eaTCidNJjs70lNl8ImbyUkAUGRIot+X7eNQObuPXpNofZQ/aJ16TQ8USSJJRhmYk+jTSrP30iHNhRXtlZOi+95bKFlzCnWw0nHnhb0hKmeu9723kEjqCEnauJxUmYGlaKMVqThaK5ww0zUn0RwimteBmhue30rmqxI+7m1vIZE0ApK0seaT5toFhZ7QQk+pjHYQo2pIz0iidW50Hqi0/2mhfg/rij1zkkiSk+SkpZxEnz6KsLnUB4qkSn+6cxJ9j1OumkvHo5xU6Y9IEkly0tB5Eg7pgnSfquCValmMkoLa0t2Zfg9sUPrwfFKl7hzzTUW3FEkiSU76jnmSppN00t/sdDo5yhU7n89Pd9J+v5+acawf9tDHx8fTnaQ9z3SSTtJ0kk76u202G0dtSVuv19hJx+PRgVvSDocDdtLlctntdo7dMvb29jYNOHbSTz9NeJp+7yA+9S33+fn5Dw/dcZLWi4zkEOgkTSfpJE0naTpJJ2lL2g+9gfkKbk3H+wAAAABJRU5ErkJgggAACm5Nx/sAAAAASUU=";
        ChaHHD = "iVBORw0KGgoAAAANSUhEUgAAAV4AAAFeCAIAAABCSeBNAAAWLElEQVR42u2dLXocyxJEDQS8EAMBw1mCgYEXYGAoqAWYG9ylGFx4gYCAlyUgMK/fNXjPkjx/Uaej2jrxmc3n6aqsnlB2ZHTmm70QQjzDG0MghJAahBBSgxBCahBCSA1CCKlBCCE1CCGkBiGE1CCEkBqEEFKDEEJqEEJIDUIIqUEIIaQGIYTUIISQGoQQUoMQQmoQQmySGh4fH+/v729vb3e73du3b98IIUhcX1/f3NwsP7rlpzcvNXz//v3du3eelhDrY/npLT/A6ajh4eHhy5cvHo8QXXz+/Hn5Mc5CDctSPn365KkIMQM+fPgwhB0GUIP5ghCz5Q59algebzwJIWZDrju8CesR6o5CTIjlhxnWLCJquL+/9wyEmBN3d3c1ari9vfUAhJgTNzc3NWrY7XYegBBz4vr6ukYNV1dXHoAQ06JGDYZeCKlBahBCapAahJAapAYhpAapQQipQWoQQmqQGoQQUoMQQmoQQrwqavj48eOPHz9G9aUR4g/A8nNYfhRD2iNtlRq+fv06vNelEH8Mvn379hqpYckX5AUhDiPMHTZJDUvK5MELcRjLz+TVUYP6ghCn6A6vjho8dSFm/pVJDUJIDVKDEFKD1CCE1CA1CCE1SA0h/vlnv9vt375dNrC/utq/f7//++//fbj/Z7ffvd2/fbN/c7W/er9///f+1E+PfPOhD6PrHv7mIBi9SB6+bBIr7HyhOEsNK/LCcvXn//49qOXOeOmzNz/vj8OfHvnmQx9G1z38zUEwepE8xguXxwo7Xy7OUsNaWKj7xVP6tzP38hfjxZvjen/80yPffOjD6LqHvzkIRi+Shy+bxAo7Xy7OUsNa+JnSPf+3JHnLh/9mks//Lbnl0U+PfPOhD6PrHv7mIBi9SB6+bBIr7Hy5OEsN66k6v/3333D89uOjnx755kMfRtc9/M1BMHqRPHLLBrHCzpeLs9Rg1mDWYNYgNag1qDWoNag1WKGwQmGFwgrFdnwNSzL3M6VbqPtZNX7JIX9mkstfjOd17999euSbD30YXffwNwfB6EXyBF/DhbHCzheKs9QghJAaYmqI/H8lR2OyJc6lh2dnF0WS21HLDSk1rLHo6Om6pBdwz+2ZYFDSdA4vGdtRS2uQGlZadKTJl6oMnNqflRlKlaDDS8Z21KpQSA0rLTqq5Je8CcmWuHo7iCCS3I5avgapYa1FJ96ykqMx2RLn0kPv6Isjye2o5YaUGswazBrMGqQGtQa1BrUGtQYrFFYorFBYoZh90fvQ/1dyNCZb4lx6LDtcGkluRy03pNSgG1IIqWGb1JD0WQQ9fC0XZpwWIJ5Ubllbi7PUsB4vXPwWI/iE3NI45lR8uGVtMM5Sw1rCedD7ANTVW5WROetE3LI2GGepYSUkHZPAanzLT5FEknOXcMvaYJylhrVEnaDPIujha7kwo9PHPKncsjYZZ6nBrMGswaxBalBrUGtQa5AarFBYobBCITVsxNdwWZ9F0MPXcmFmP0PKk8ota2txlhqEEFLDKYvm+vAl850xt1ytVyI2vzvqdsltCc6hhl9Wahj3IJs81SdKRDJbofUmIjYdI3qXtCWBTHlZqWGc/J3UApL6RTKRqdW/AJupFXWgaBVOprys1PAruI46yaRGrO5d63qETeKM+lZxW8LAXVZqePrVVB++ZL4z5par9UrE5ndH3S65LYFiIXfDSg1mDWYNZg1Sg1qDWoNag9RghcIKhRUKqWGsr4How5fMd8bccrVeidj87qjbJbclkh2Iy0oNQgipgXZDJt0BE/9f/DeH6LPI7ajl/kz6d3IOTujekBrGPbol794lT9elJ9VkzZE+UtJWkrdjOX2EuzekhnGCb/LGfqLJl/TtZM1RVaVUkUl6anBVFe7ekBp+BdYxKfI1YNV4rmMSt6OWjyPpxMV5Mbh7Q2p4+tVQn8XIDYl5+Lg+i9yOWu7PpH8n5+Ak7w2pwazBrMGsQWpQa1BrUGuQGqxQWKGwQiE1zOCGTLoDJv6/2NdA9FnkdtRyfyb9OzkHJ3RvSA1CCKkhdkNGnRS5ScolRyM4oZtbFed3THyWiaMxuWOlhiFaQ/SeIjenoKQXgPMvuFVxakKiYiR6QXLHSg2jKhRRdwNuulGpygBOzeJWxdUgktpHUmVI7lipYZSvIeqJxM1ELHkTwFmb3Ko450LimEi8CckdKzWMckNGnRS5ScolRyM4oZtbFed3THyWiaMxuWOlBrMGswazBrMGtQa1BrUGtQYrFFYorFBYoZjBDRl1UuQmKZccjeCEbm5VnN8x8VkmjsbkjpUadEMKoRsyWjQ4SflyS1vmpSt5NMH9cnPDMfcn53eERmVLDWc8e6O8QD2plhQQcL/cVA5MW+HUBG4QhdRwhmLPAdS3S3UTcL/cLC+sIsPVILjxVVLDGXV+DmBVvOS2APfLTQDFfBycc4Ebeik1PFkWNkn5yI4wL13Jownul5sbjrk/Ob8jOc1cajBrMGswa5Aa1BrUGtQapAYrFFYorFBIDUN9Dcgk5RNK14iXruTRBPfLzQ3H3J+c3xEalS01CCGkhlOyBq7PYsvvGKyZc0OCkeTOF+sMCvYclRrGaA3cW4wtNQF7usYecrNIcueLvXcLvtErNQyrUHC9D1o1CEyTx6TxLJLc+WLdOsA+IFLDMF8D1zGp5VzAKvlYQT2LJHe+WI8vsHuY1DDMDcn1WWz5HYM1c25IMJLc+WKdQcGeo1KDWYNZg1mDWYNag1qDWoNagxUKKxRWKKxQzONrQPostvyOwZo5NyQYSe58sc6gYM9RqUE3pBADITW8/PeK6CzY6g4IehYxZ2HS/ZGbZw3uqDVlW2pY4c3LaHpC8pjbUgSw5/bk3UpuWgS4o9YMC6lhnX4N0cylRBxv1REwtT/pyMDNmAJ31Jp8JTWs0+UpmtSYlNRb7gPMI5D0ceImU4I7as3LlBrW6Q0ZzXc+tuFKB8dkUdiGIq9k5DvkdtSasi01mDWYNZg1SA1qDWoNag1qDVYorFBYobBCsaavgegs2OoOCHoWMWdh0v2Rm2cN7qg1ZVtq0A0phNQAuiFBTxvm/4uclFyPxim7XXJo7ffiL5YaztELuCdG7Ok60im4NyCnfJcU5YXKfpPtSg3nVBk4nRnT5KPqBtc3YcoOFBxa+022KzWc403gqtNYJT/yRHDdlqbsW8Whtd9ku1LDk2V1nHac/y9yUnI9GqfsdglKeqX9Zo5VqcGswazBrEFqUGtQa1BrUGuwQmGFwgqFFYpV3JCgpw3z/0VOSq5H45TdLmlfw/r7vfiLpQYhhNRwyqKxidWRH46blcx5NLlYJX+9EzMk5hzlYqUbctCisXkQ0dMmN4mAU0C4WGW8cLnUgOkyXKzUGsYtGpsiFWnU3Pwirm7CxSqpFCQFCqyaw8XKCsW4RWOzJ6PKNjf1kHNbcLFK/AWJrQHzgHCx0tcwbtHYxOrID8fNSuY8mlysojsnMENizlEuVrohzRrMGswazBrUGtQa1BrUGqxQWKGwQmGFYiZfAzCxOvLDcbOSOY8mF6vY13ChGRJzjnKx0g2pG1KIkZAaRmKLs5K5vpK1OJd6Q4J9NBthlhpG3q+bm0TAvbVZi3PpzUvwLdVOmKWGcdji/CKu10MtzqV+DWBvi06YpYZx2OLUQ65DVC3OpS5PYEesTpilhpGh3N6sZK6vZC3Opd6QpCuxEmapwazBrMGsQWpQa1BrUGuQGqxQWKGwQiE1zORr2NasZK6vZC3Opd6QYB/NRpilBiGE1HBKR+mOwQ+cOg16B5P5zlic55x13ro57A05aA5F6bmOm+kAPpkn0xOwOM85SaR1c/jm5bjpVSU1mJsEBer5ycwlLM5zzh9r3Rz2axg387JUQ+bmR4IugGRSIxbnOaeWtm4OuzyNm5Rdc55RU6dB72Ay3xmL85yzzls3h70hzRrMGswazBrUGtQa1BrUGqxQWKGwQmGFok8N+5rBD5w6DXoHk/nOWJznnHXeujnsDakbUoix0rjUMPovP9EbsubRxCZWg6sKQtma7h116JQaJqcG7s3LmgKCzYMAVxWEsjU7I3r/VWqYnxq4fg21ugk2RQpcVRDK1sStqGuG1DA/NXBdnmpuC2z2JLiqIJStOZ1Rry2pYX5q4HpD1jya2MRqcFVBKFvTvaMOnVKDWYNZg1mDWYNag1qDWoNagxUKKxRWKKxQ/MHUsCd7Q9Y8mtjEanBVQShb072jDp1Sw/zUIMQfA6nh5b9ISGfBE/5uED0Lk+ty/j/OlQjOwsb6d07YZVNqOOM5llMEuDcCuafcSInAnvnBSRPY27FzvsMqNZyhfnN1BK6PAKeNR/ULrFIAzqfCemrM2flCavgFYI+gw9fFug8l1+Uq+Zy/AJxqiXXimrNfltTwZFlYZ8EjO6J6FibX5fx/nCsRnIWN9e+ctMum1GDWYNZg1iA1qDWoNag1SA1WKKxQWKGQGsb6GpDOgidUp4mehcl1Of8f50oEZ2Fj/Tsn7LIpNQghpIaYGji/Y8vRSI6sDnaU9GgsndERHy23I8axKjWs9bQ5pV5ADoQIdpS8AVk6oyMqFbcjTA+SGtbSqKesMpBjpIIdJX0TSmd0pLbF7QirIkkNa1W2p/QmkMMngx0l3ZZKZ3TEEcPtCPOeSA1nXZfyO7YcjaiZ7vIdJT0aS2d0xEfL7QjsWCk1mDWYNZg1SA1qDWoNag1qDVYorFBYobBCsaKvgfA7thyN5MjqYEdJj8bSGR3x0XI7YhyrUoMQQmqIe0NGf0QTt9wJf+sunMEdrKq15uibW2su9cLUDbnGm5chL1z+LBo8IR/5NFhVa83RN7fWXHrTVK1hpX4NkWCfKNiBrn7k02BVrTVH39xac6k/hRWKlbo8RWX+pO4dVOOPfBqsqrXm6Jtbay51tdLXsFJvyGzDgVvuSDSCGdzBqlprjr65teZSL0zdkGYNZg1mDWYNag1qDWoNag1WKKxQWKGwQjGRr4GYDR255U6ot184gztYVWvN0Te31lzqhakbUjekECMhNbz8t3396c9gZ8HWjGbM8Bj5DkvOUW7mOOT+lBrGaQ3Ym3nRe3utCQiYnBA91Zd0GU4R4LQVqWFchQJ7nz962781NwkrQkS1gFI1h6sjcBUZqWGcrwHrAhT1CGpNW8SsC5GDoOQB4dwHnI9DaniyrM70Z7CzYGtGM2Z4jHyHJeco6Vnk3J9Sg1mDWYNZg9Sg1qDWoNag1mCFwgqFFQorFDO4IbHegVFnwdaMZszwGPkOS85RbuY45P6UGoQQUkPshuT8cMmq5vQORnHGfJbcvPKW3xH6z1LDGVoD97TJKSCtJ/MozpiKwU0DaakJ3H+WGs6oUHAaNVc3aen5UZyx2gc3Q6xVg+D+s9Rwhq+Bq2xzbouWCyCKM+aY4CaPtpwL3H+WGp4sq+NZTFZ1LFYd72AUZ8xnyc0rb/kduf8sNZg1mDWYNUgNag1qDWoNag1WKKxQWKGwQrGSG5LzwyWrOqWwvb53MIoz5rPk5pW3/I7Qf5YahBBSQ0wNkVcS60p4yp8Nwg3JxSrqsslNrMYAzuC+9ASlhvN44XIlAnvnr6U1cLGK3mHl5kGQvEBNuAhOUGo4A1H9AusU0KpQcLGKOl9wU6QwgHOxghOUGs5A5HrA+gu1fA1crKJ+WdzsSQzgNM3gBKWGsxYdeCWxroTHYkW5IblYRV02uYnVoOCHzeCO7J1Sg1mDWYNZg9Sg1qDWoNag1mCFwgqFFQorFCv6Gi70SmJdCU+pmRNuSC5WUZdNbmI17GtAZnBfeoJSgxBCash7Q/5x7kBuv+DfWMyTynWd5M5Ialhj0dFz7Aafvbn9orwAKT7cO53cGUkNKy06Ur83qNhz+wX1fKxOxHWC4M5Ialhp0VHNfIN1fm6/oAsAc5dw/aO4M5IaVlp05LRLvrnkDuT2C96ymCeV6zrJnZHUYNZg1mDWYNag1qDWoNag1mCFwgqFFQorFJvxNVzotEu+ueQO5PZL+xoITyrXdZI7I6mhv2ghXg+khmd/kTC/Y3RdzoeXTPdOvIOYww8bdt1zYQaLtjfkIK0BUxOi63JPucnsjOTJHHt+xkZJ9DSOYNG+eTmuQoHVIKLrctp4MnEr0fMx1R0bQNWrjASLtl/DOF8D5lyIrstV1JM5nYkLAKvVY2Mre36KYNF2eRrnhsT8jtF1OR9eMt078Q5iDj9s2HXPhRks2t6QZg1mDWYNZg1qDWoNag1qDVYorFBYobBCMZGvgfA7RtflfHjJdO/EO4g5/LBh1z0XZrBoe0PqhhRiJKSGlykY6dKXuANb86yxCc7Rqkpr5nyWSTR0Q/a1hugJOXn2bk2LwOYjRKsqrZlTMSINS61hhgpFpKsnin1rxhQ2VSlaVWnNXO0jqnxZoZjB1xBV45M6f2syJTaLMVpVac2cYyLyy+hrWGfRYJe+xB3YmmeNTXCOVlVaM+ezTKKhG9KswazBrMGsQa1BrUGtQa3BCoUVCisUVig242tAuvQl7sDWPGtsgnO0qtKaOZ9lEg3dkP1FC/F6IDUMRdLBMZlJjfVonHCC84l/Yy90UiadMks7khqmp4bk/chk4gP2BuSc8xFAnSJ5D7W0I6lhC9SQdFVI5kRhfRPmnKoEVjeS7hWlHUkNW6CGpBdTMl0S67Y05yzGI8FIPBFJz6vSjqSGLVBD0sExmUmN9Wicc4LzsRsrcFImnTJLO5IazBrMGswazBrUGtQa1BrUGqxQWKGwQmGF4o+mhn3WwTGZSY31aJxwgvMpv6XLnZRJp8zSjqSGLVCDEH8KpIaX/wATrsTIhxesGZzvHCdYSJxbDk6s92clzlLDGY/tkdaQPOUmUgM3PYGSZUhNh3tux96sbcVZajhD7I8qFIk2nhQouJlLVDGHrARxaj/Wj6MVZ6nhF3D+gqiiHqwZnNQYAIxzy4uBdfFqxVlqePLNlCsx8uEFawbnO0cniMW55eDEen+24iw1mDWYNZg1SA1qDWoNag1qDVYorFBYobBCMcWk7Mh3iE3ZBuc7x/V2JM4tByfW+7MSZ6lBCCE1SA1CSA1SgxBSg9QghNQgNQghNUgNQkgN+KIfHh48dSEOY/mZvDpq+PHjhwcvxGEsP5NXRw0fP358fHz07IU4gE+fPr06aljw9etXz16I3+Gvv/4Kf2JbpYafucOSMqk7CPH/+sLyowjzhc1TgxCCg9QghJAahBBSgxBCahBCSA1CCKlBCCE1CCGkBiGE1PAEV1dXRl8IqeEpdrud0RdiTlxn4zMiari9vfUAhJgTNzc3NWq4v7/3AISYE3d3dzVqeHx8fPfunWcgxGxYfphhP5S0R+P37989BiFmw/LDDH/aA9q3fvnyxZMQYh58/vw5/10PoIaHh4chbSeEEDk+fPgwpDfSmKbvy1LMHYSYIV8Y1TNt5DyI5fFGVVKICpafXq4vUNTws2Zxf39/e3u72+30SgqxAiPc3Nzc3d0N78/uFCkhhNQghJAahBBSgxBCahBCSA1CCKlBCCE1CCGkBiGE1CCEkBqEEFKDEEJqEEJIDUIIITUIIaQGIYTUIISQGoQQUoMQQmoQQvTwH6a37q04G+HwAAAAAElFTkSuQmCCAAAAYwBhAG4AbgBlAA==   ";
        // In Photo mode the form receives the decoded bytes through Grafik; in other modes Grafik
        // stays null.
        Grafik = Convert.FromBase64String(ChaHHD);
        Title = "Photo TAN Anzeige testen";
        Grafik = Convert.FromBase64String(ChaHHD);
        string test = Encoding.UTF8.GetString(Grafik);
        string test2 = test.Substring(test.Length - 40);
      }
      else if (modus == frmTAN.eModus.QR)
      {
        Auftr.Kennung = "HKIDN";
        Challenge = "Bitte die QR-Grafik einlesen und die TAN generieren. Alternativ können Sie auch ein Lesegerät für QR-TAN verwenden. Bitte beachten Sie die Anleitung des Lesegeräts.";
        ChaHHD = "SERSAAAAlgAAAJYBAAAAABR6TE8AAAFYSURBVHja1Za9jsQwCITd+ZXpoOOVXZzEzsDtj3RdJsUeRSJ/kUwMA3jVH/tZX89irV15lpkt50JkWZXhlRnmyYXKYid87AMPzsU9bMHsLhZ+dsLqDoZjF2H7esflKmNa8mkfebvK2hBSW4bkf+jqIuPWxxkAZAnBdZFh/3HBMNCLyOBhtyPEk2+ZHRYLNIQkQZRzDoUVkt0SinmoDAV4DMdnbcOfyvgCYMpRMniILDyMh8+pnP5nheH8gFQ3JYSPIqN6upYZ3OPHRRa7K7qbrD3PIbDkzkmlM/OnY6qwaazsNnDE+Iqsd4e8+ctOmYuMbRBxZTit+47IDvsC8841xF4iS4qS9dKDZf/OvOuMljMG4ACDVGRs++yu0yxgIusZdbxrBr6mJyqsZ2gXdcYrLhorNpvFS8PEQGVMOKsQQnr7vcpmxtfcGUpmzFFwqMwdzrbI/t8d+AFaEr2XAYSGnwAAAABJRU5ErkJgggAAHc62yP7fHfgBWhK9lwGEhp8AAAAASUVO";
        ChaHHD = "iVBORw0KGgoAAAANSUhEUgAAASwAAAEsAQAAAABRBrPYAAAB+ElEQVR42u2ava3DMAyEZahI6RE8SkaLRvMoHiGlC8N85JGS4/wAKV6VkxoF0ueGEMkjmSTfrHvqWMc61rGOyZxsTbZdZEl6tqZ0FZymGyOGn5OIYfrRbh+JDMcdHab3wPI6Lmqp7XJXuw2bGZMY04eU9eRa9N7ojumFma/oOxplpsbgWbMHYjPfOspHB2TAIva63dr2KUT/PhZLg24WS0aDJ6MPSZwAmz3aalrePBnl1XM1HIwRs6Crq6jBkIzgZ7bJkhgxXcjHpeq3DT4liMRCiM3JwuyiWBYkI4u99rrSKJQYhFuq0daEG8wXoo4QQ3AZl2vNx3uWR3nLiOEFNdUCK5pcqTmJDbNQY5o+hFvZvUQeXpM4CWZlcK36xtol0JJH1qfszIO5eQqejmOTq7mz3VgwkbDb/hB7LTU9exYNVqBkxeWKXyD2nmtAHszTj5V7GzQ9klH0HR9DNA+G6kafjpzaJim+5cPQc629RfMlbCX8jBITL/4GO2ldgv3ZAWkwJCMLLsPRJfA1nj2LBWt9pJSPvkB6UwOyYG2etdeIgxbj4EMLRqzNs6Kjdkxxprdjr9/HYnwjEG7VwWKEwYu5wp+qXEHJc1Y1dNjuI+CojV9CDREWnhX6zbsEN3zEibV5FlRLdAli3HcjxPo/iDrWsY517H+wPyubGzmo9hVZAAAAAElFTkSuQmCCAAAAbQBpAG4AZwBcAA==";
        


        // Convert.FromBase64String throws FormatException if ChaHHD is not valid Base64, which
        // would end the test before the form opens.
        Byte[] newBytes = Convert.FromBase64String(ChaHHD);
        string sCode = Encoding.UTF8.GetString(newBytes);
      }
      else if (modus == frmTAN.eModus.ChipUsb)
      {
        Challenge = "Test des chipTAN USB-Verfahrens mit Test-Daten. Bitte folgen Sie den Anweisungen.";
        ChaHHD = "0282608871093400812345678041,00";
        Title = "ChipTAN USB testen";
      }
      else if (modus == frmTAN.eModus.OpticToUSB)
      {
        Challenge = "Sie haben eine 'Einzelüberweisung' erfasst: Überprüfen Sie die Richtigkeit der 'Kontonummer des Empfängers' und bestätigen Sie diese mit der Taste 'OK'. Überprüfen Sie die Richtigkeit des 'Betrags' und bestätigen Sie diesen mit der Taste  'OK'.";
        ChaHHD = "0282608871093400812345678041,00";
        ChaHHD = "Text Text Test  \00418701109085822DE25530601800006226523040,01";
        Title = "Optic To USB Anzeige testen";
        // Returns after setting the texts, so this mode never reaches the form.
        return;
      }
      else if (modus == frmTAN.eModus.Decoupled)
      {
        Challenge = "Bitte den Auftrag in der App freigeben";
      }
      else if (modus == frmTAN.eModus.PinTest)
      {
        string p = "";
        // Shows only the PIN prompt with a sample caption; the entered value is discarded.
        Global.GetPIN(ref p, "PIN-Fenster testen", "Sicherheitsdatei");
        return;
      }


      // The TAN form runs inside a bank context, so a one-bank collection with ID 1 and a matching
      // Global.BankId are set up for the test.
      Global.BankSend = new colBanken();

      clsBank myBank = Global.BankSend.Add();
      myBank.BankID = 1;
      Global.BankId = 1;

      frmTAN myFTAN = new frmTAN();
      myFTAN.AuftrDaten = Auftr;
      myFTAN.Challenge = Challenge;
      myFTAN.ChaHHD = ChaHHD;
      myFTAN.Modus = modus;
      myFTAN.CardNr = "KN1234567890";
      myFTAN.Title = Title;
      myFTAN.Grafik = Grafik;
      myFTAN.Kartenleser = kartenleser;

      // Modal; the code below runs only after the dialog closes, when the TAN entered in it can be
      // read.
      myFTAN.ShowDialog();

      if (modus == frmTAN.eModus.ChipUsb)
      {
        // Shows the returned TAN only in ChipUsb mode and only when it is non-empty.
        if (myFTAN.TAN != "") BralaLia.MsgBox("Folgende TAN wurde zurückgegeben: " + myFTAN.TAN, "Teste chipTAN USB");
      }
      myFTAN = null;
    }

    /// <summary>
    /// Datenbank auf SQL-Server ?
    /// </summary>
    public bool IsSqlServer
    {
      // Forwards to the static flag in Global, so setting it on any instance affects every later
      // operation.
      get { return Global.IsSqlServer; }
      set { Global.IsSqlServer = value; }
    }

    /// <summary>
    /// 4-Augen-Pinzip ?
    /// </summary>
    public bool Is4Augen
    {
      // Forwards to UserSave, the same static store that Send fills with the saving user's data.
      get { return UserSave.Is4AugenPrinzip; }
      set { UserSave.Is4AugenPrinzip = value; }
    }

    /// <summary>
    /// Gibt Auskunft, ob die Datenbank Fehler enthält
    /// </summary>
    public bool ErrorsToShow
    {
      // Read-only view of Global.ErrorsToShow, which Send, SendX and SendFreischalt reset to false
      // at the start of each run.
      get { return Global.ErrorsToShow; }
    }

    /// <summary>
    /// Führt eine HBCI-Administrationsoperation am Bankzugang durch,
    /// ohne die Konten sichtbar zu machen. Hinterher muss das Comm-Objekt noch
    /// auf Null gesetzt werden.
    /// </summary>    
    /// <param name="sGV">GV des Auftrages (Segment-Kennung)</param>
    /// <param name="BankID">Banken-ID</param>
    /// <param name="dB">Verbindung mit der Datenbank</param>    
    /// <param name="konten">Aktuelles Konten-Objekt</param>    
    /// <param name="comm">Comm-Objekt</param>
    /// <param name="owner">Aurufer</param>    
    public bool HbciAdmin(string sGV, int BankID, Connection dB,
      MibelixKonten konten, MibelixComm comm, Window owner)
    {
      string s = "";
      // Delegates to the full overload and discards the returned text.
      return HbciAdmin(sGV, BankID, dB, konten, comm, owner, out s);
    }

    /// <summary>
    /// Führt eine HBCI-Administrationsoperation am Bankzugang durch,
    /// ohne die Konten sichtbar zu machen.
    /// </summary>    
    /// <param name="sGV">GV des Auftrages (Segment-Kennung)</param>
    /// <param name="BankID">Banken-ID</param>
    /// <param name="dB">Verbindung mit der Datenbank</param>    
    /// <param name="konten">Aktuelles Konten-Objekt</param>    
    /// <param name="owner">Aurufer</param>    
    public bool HbciAdmin(string sGV, int BankID, Connection dB,
      MibelixKonten konten, Window owner)
    {
      string s;
      // Passes null as the communication object, so Global.Comm is null during this admin run.
      return HbciAdmin(sGV, BankID, dB, konten, null, owner, out s);
    }

    public bool HbciAdmin(string sGV, int BankID, Connection dB,
      MibelixKonten konten, MibelixComm comm, Window owner, out string returnValue)
    {
      // Preset so the out parameter is defined when no TAN name is requested.
      returnValue = "";

      Log.Clear();
      Log.Add("HbciAdmin: GV=" + sGV);

      Global.Konten = konten;
      Global.Owner = owner;

      Log.Add("HbciAdmin: SetAdminObjects");
      // Sets up the database and bank objects for BankID. Global.Comm is assigned only afterwards,
      // so the caller's object is the one in place when the window opens.
      Global.SetAdminObjects(dB, BankID);

      Global.Comm = comm;
      MibelixHbciAdmin.AdminGV = sGV;
      Global.LogFileName = BralaLia.Setting.PathLogfile;

      Log.Add("HbciAdmin: ShowNewConnWin");
      // Opens the connection window in HbciAdmin send mode, using the segment set in AdminGV just
      // before; InitAdmin instead passes a DoHbciAdmin callback.
      Global.ShowNewConnWin(Global.eSendModus.HbciAdmin, false);

      // Filled only when bTABName is set, which GetTANBezeichnung does for its own run and then
      // clears.
      if (MibelixHbciAdmin.bTABName) returnValue = MibelixHbciAdmin.sTABName;
      else if (MibelixHbciAdmin.AdminGV == "HKPAE" ||
        MibelixHbciAdmin.AdminGV == "DKPAE")
      {
      }
      Global.frmConn = null;
      Global.ClearGlobalObjects();
      // Read after cleanup because MibelixHbciAdmin keeps Result outside Global.
      return MibelixHbciAdmin.Result;
    }

    /// <summary>
    /// Führt eine HBCI-Administrationsoperation am Bankzugang durch
    /// Hinterher muss das Comm-Objekt noch auf Null gesetzt werden.
    /// </summary>    
    /// <param name="modus">Modus der Operation nach MibelixHbciAdmin.AdminModus</param>    
    /// <param name="BankID">Banken-ID</param>
    /// <param name="dB">Verbindung mit der Datenbank</param>        
    /// <param name="konten">Aktuelles Konten-Objekt</param>    
    /// <param name="owner">Aurufer</param>    
    public bool HbciAdmin(MibelixHbciAdmin.AdminModus modus, int BankID, Connection dB,
      MibelixKonten konten, Window owner)
    {
      // Goes through InitAdmin, so the run is selected by the AdminModus value rather than by a
      // segment string.
      InitAdmin(modus, owner, dB, BankID, konten);
      Global.frmConn = null;
      Global.ClearGlobalObjects();

      return MibelixHbciAdmin.Result;
    }

    /// <summary>
    /// Führt eine HBCI-Operation am Bankzugang durch um das Bankzugrifsprotokoll
    /// einzusehen. Hinterher muss das Comm-Objekt noch auf Null gesetzt werden.
    /// </summary>
    /// <param name="BankID">Banken-ID</param>
    /// <param name="dB">Verbindung mit der Datenbank</param>        
    /// <param name="konten">Aktuelles Konten-Objekt</param>    
    /// <param name="owner">Aurufer</param>    
    /// <param name="stati">Bankzugriffsprotokoll</param>    
    public bool HbciProtokoll(int BankID, Connection dB, MibelixKonten konten, Window owner,
      List<MibelixSegment> stati)
    {
      // The status segments are copied after cleanup. This relies on StatiSegs living in
      // MibelixHbciAdmin and not in Global.
      InitAdmin(MibelixHbciAdmin.AdminModus.Protokoll, owner, dB, BankID, konten);
      Global.frmConn = null;
      Global.ClearGlobalObjects();

      // Appends to the caller's list without clearing it first, so stati must not be null and any
      // existing entries are kept.
      foreach (MibelixSegment seg in MibelixHbciAdmin.StatiSegs)
      {
        stati.Add(seg);
      }
      return MibelixHbciAdmin.Result;
    }

    /// <summary>
    /// Führt die Erst-Initialisierung oder eine Neu-Initialisierung durch
    /// </summary>
    /// <param name="BankId">BankID</param>
    /// <param name="dB">Verbindung mit der Datenbank</param>
    /// <param name="owner">Aufruferisches WPF-Objekt</param>
    /// <param name="NeuesMedium">True, wenn Neu-Initialisierung mit vorhandenem Medium
    /// durchgeführt werden soll.</param>
    /// <param name="ReaderHasPinPad">True, wenn Kartenleser eine PIN-Pad besitzt</param>
    /// <param name="FalschElement">Falsches Element</param>
    /// <returns>True, wenn erfolgreich.</returns>
    public bool HbciFirstInit(int BankId, Connection dB, Window owner,
      bool NeuesMedium, bool ReaderHasPinPad, out HbElementTyp FalschElement)
    {

      bool bRetorno = false;
      // A new medium means the access record is loaded with false as the third argument; an
      // existing one loads it with true and is also inserted as a medium before the init.
      bool bErh = !NeuesMedium;

      FalschElement = HbElementTyp.eNone;
      // Set for the whole first-init run and reset before return; when the access record cannot be
      // loaded, the init is skipped and false is returned.
      clsFirstInit.IsInit = true;
      Global.Owner = owner;
      // SetAdminObjects returns the bank object that the access lookup and the init use below.
      clsBank myBank = Global.SetAdminObjects(dB, BankId);
      Global.LogFileName = BralaLia.Setting.PathLogfile;

      if (clsDb.HbSetZugangByID(clsFirstInit.Zugang, myBank, bErh))
      {
        if (!NeuesMedium)
        {
          // Registers the existing medium of the loaded access record before DoHbciFirstInit runs.
          clsSendHbci.InsertMedium(clsFirstInit.Zugang);
        }
        bRetorno = clsFirstInit.DoHbciFirstInit(myBank, NeuesMedium, ReaderHasPinPad,
          out FalschElement);
        // Written only when the access record was loaded; a failed lookup leaves no log in the
        // database.
        clsDb.WriteLogToDb();
      }

      Global.ClearGlobalObjects();
      clsFirstInit.IsInit = false;

      return bRetorno;
    }

    /// <summary>
    /// Holt die Bankparameterdaten von der Bank (anonym).
    /// Hinterher muss das Comm-Objekt noch auf Null gesetzt werden.
    /// </summary>
    /// <param name="BankID">Banken-ID</param>
    /// <param name="dB">Verbindung mit der Datenbank</param>   
    /// <param name="owner">Aurufer</param>    
    public bool HoleBPD(int BankID, Connection dB, Window owner)
    {
      // Runs the admin window in BPDAnonymHolen mode with no account list.
      InitAdmin(MibelixHbciAdmin.AdminModus.BPDAnonymHolen, owner, dB, BankID, null);
      Global.frmConn = null;
      Global.ClearGlobalObjects();

      return MibelixHbciAdmin.Result;
    }

    /// <summary>
    /// Holt die Bankparameterdaten von der Bank (anonym). Bankzugang muss übergeben werden.
    /// Hinterher muss das Comm-Objekt noch auf Null gesetzt werden.
    /// </summary>
    /// <param name="Zugang">Bankzugang</param>   
    /// <param name="owner">Aurufer</param>    
    public bool HoleBPD(MibelixZugang Zugang, Window owner)
    {
      // Supplies the access data directly, which is why InitAdmin gets a null connection and
      // BankID 0.
      MibelixHbciAdmin.Zugang = Zugang;
      InitAdmin(MibelixHbciAdmin.AdminModus.BPDAnonymHolen, owner, null, 0, null);
      Global.frmConn = null;
      Global.ClearGlobalObjects();

      return MibelixHbciAdmin.Result;
    }

    /// <summary>
    /// Liefert die Bezeichnung des TAN-Mediums
    /// </summary>
    /// <param name="BankID">Bank-ID der gewünschten Bank</param>
    /// <param name="dB">Verbindung mit der Datenbank</param>   
    /// <returns>True, wenn erfolgreich</returns>
    public bool GetTANBezeichnung(int BankID, Connection dB, Window owner, out string Bezeichnung)
    {
      // Tells the admin run to store the TAN medium name in sTABName; it is reset at the end so
      // later string-based HbciAdmin calls do not return a stale name.
      MibelixHbciAdmin.bTABName = true;
      InitAdmin(MibelixHbciAdmin.AdminModus.TanBezeichnung, owner, dB, BankID, null);
      // Read before cleanup, and returned even when Result is false.
      Bezeichnung = MibelixHbciAdmin.sTABName;
      Global.frmConn = null;
      Global.ClearGlobalObjects();
      MibelixHbciAdmin.bTABName = false;
      return MibelixHbciAdmin.Result;
    }

    /// <summary>
    /// Initialisiert den HBCI-Admin
    /// </summary>
    private void InitAdmin(MibelixHbciAdmin.AdminModus modus, Window owner, Connection dB,
      int BankID, MibelixKonten konten)
    {
      // Shared setup for the mode-based admin calls: the log is cleared, Owner and Konten are set,
      // SetAdminObjects loads the bank, and the mode is set before the window opens. Callers read
      // their results from MibelixHbciAdmin afterwards and then clear frmConn and the shared
      // objects.
      Log.Clear();
      Log.Add("HbciAdmin: Modus=" + modus.ToString());

      Global.Owner = owner;
      Global.Konten = konten;

      Log.Add("HbciAdmin: SetAdminObjects");
      Global.SetAdminObjects(dB, BankID);
      // Must be set before the window opens, because DoHbciAdmin uses the mode to pick the
      // operation.
      MibelixHbciAdmin.Modus = modus;

      Global.LogFileName = BralaLia.Setting.PathLogfile;
      Log.Add("HbciAdmin: ShowNewConnWin");
      // Passes DoHbciAdmin as the callback for the window, which runs the admin operation.
      Global.ShowNewConnWin(new ConnWin.SendeFensterCallback(MibelixHbciAdmin.DoHbciAdmin));
    }

    /// <summary>
    /// Datei auf HBCI-Sicherheitsmedium einlesen
    /// </summary>
    public bool ReadDiskHbci(MibelixSecMed secMed)
    {

      bool bRetorno = false;

      // Cleared before the PIN prompt, so the prompt has no bank context.
      Global.BankId = 0;
      string s;
      // Returns false when GetPIN returns false; in that case the file is not read and no message
      // is shown.
      if (Global.GetPIN("Sicherheitsdatei", out s))
      {
        // The entered PIN must be stored on the medium user before ReadDisk, which uses it to read
        // the file.
        secMed.User.MediumPIN = s;
        if (secMed.Disk.ReadDisk())
        {
          bRetorno = true;
        }
        else
        {
          MessageBox.Show("Fehler beim Lesen der Datei:" + Environment.NewLine +
              secMed.Disk.ErrorAsString, "Datei lesen", MessageBoxButton.OK, MessageBoxImage.Error);
        }
      }
      return bRetorno;
    }

    /// <summary>
    /// Einlesen der VEU-Konten vnd der dazugehörigen Aufträge
    /// </summary>
    /// <param name="BankID">Bank-ID der Bank</param>
    /// <param name="db">Datenbankverbindung</param>
    public void EbicsVEU(int BankID, Connection db)
    {
      // Delegates to clsEbics with the bank and connection; nothing is returned to the caller.
      clsEbics.EbicsVEU(BankID, db);
    }

    /// <summary>
    /// Einlesen der VEU-Konten mit VOP vnd der dazugehörigen Aufträge
    /// https://www.ebics.de/de/zahlungsverkehr
    /// </summary>
    /// <param name="BankID">Bank-ID der Bank</param>
    /// <param name="db">Datenbankverbindung</param>
    public void EbicsVEUWithVop(int BankID, Connection db)
    {
      clsEbics.EbicsVEUWithVop(BankID, db);
    }

    /// <summary>
    /// Einlesen der VEU-Konten und der dazugehörigen Aufträge für nur ein Konto
    /// </summary>
    /// <param name="konto">zu aktualiserendes Konto</param>
    /// <param name="db">Datenbankverbindung</param>
    public void EbicsVEUKonto(KontoDaten konto, Connection db)
    {
      // Updates only the given account instead of all VEU accounts of a bank.
      clsEbics.VEUKonto(konto, db);
    }

    public bool GetPin(out string pin, string text)
    {
      // Global.GetPIN takes the prompt text first, so the arguments are passed in reverse order.
      return Global.GetPIN(text, out pin);
    }

    public bool HbciIniBrief(int BankID, Connection dB)
    {
      // Stays false if the access record cannot be loaded, the medium is neither a disk file nor a
      // chip, or the chip login fails.
      bool success = false;

      Global.SetAdminObjects(dB, BankID);

      // Subscribes progress forwarding for the letter run; ClearEvent removes it on every path
      // below.
      AddEvent();

      // A standalone bank object is used for the access lookup; it is not added to
      // Global.BankSend.
      clsBank myBank = new clsBank();
      MibelixZugang newz = new MibelixZugang();

      myBank.BankID = BankID;
      if (clsDb.HbSetZugangByID(newz, myBank, true))
      {
        MibelixSecMed secMed = new MibelixSecMed();
        secMed.User.DiskFileName = newz.Sicherheitsdatei;
        // The medium PIN comes from the stored access record, so no PIN prompt appears on this
        // path.
        secMed.User.MediumPIN = newz.PIN;
        secMed.User.HbciVersion = newz.HbciVersion;
        secMed.User.BLZ = newz.BLZ;
        secMed.User.Benutzerkennung = newz.Benutzerkennung;
        // Converts the access mode into the security version the medium expects.
        secMed.User.SecVersion = MibelixMisc.SecModus2EVersion(newz.Modus);
        if (newz.Medium == HbMedium.DiskDatei) //disk
        {
          success = secMed.Disk.IniBrief();
        }
        else if (newz.Medium == HbMedium.Chip)  //chip
        {
          // The chip must be logged in before IniBrief; a failed login leaves success false.
          if (secMed.Chip.Login(true))
          {
            success = secMed.Chip.IniBrief();
          }
        }
      }
      // Runs whether or not a letter was produced, so the shared objects and the progress
      // subscription never outlive the call.
      Global.ClearGlobalObjects();
      ClearEvent();

      return success;
    }

    public void TestVopWait()
    {
      // Creates a connection window in normal send mode to show the wait-with-progress display,
      // passing 20 to WaitAndShowProgress.
      Global.frmConn = new ConnWin();
      Global.frmConn.SendModus = Global.eSendModus.Normal;
      Global.frmConn.Show();
      Global.frmConn.WaitAndShowProgress(20);
      // Only the reference held in Global is dropped here.
      Global.frmConn = null;
    }

  } // Klasse MibelixSend

}  // Namespace
