/*
 * Runs the Freischaltung flow and the Comm check and send requests through shared static state.
 * SendFreischalt resets the log and send flags and opens the connection window in Freischalt mode.
 * ContinueSendFreischalt then sends orders until no retry is wanted and closes the send. CheckPay,
 * once the caller has set IsFreischaltung and Success, either dates and sends the payment through
 * CommSendPay or clears the date and reports failure. CheckBasisVersion picks the active account
 * for basis-state users, and CheckKontoInactive tests accounts against that choice.
 */
using System;
using System.Linq;
using System.Windows;
using Mibelix.Banco.Comm;

namespace Mibelix.Banco.Send {
  static class clsFreischalt {
    public static Mibelix.Banco.Parser.MibelixAuftrag Auftrag;
    public static int KontoID;
    public static string ReturnMsg;
    public static bool IsFreischaltung;
    public static bool Success;
    public static bool CommConnect;

    //--------------------------------------------------------------Comm--------------------------------------
    public static void CommCheckNew() {
      // When checking is switched off, nothing is sent and CommConnect stays unchanged.
      if (Global.Comm.DoCheck == false) return;


      CommConnect = true;

      Log.CommAktion("auf neue Nachrichten prüfen");
      mibelixCommState st = Global.Comm.User.State;
      // The progress handler is attached only around Send, so Comm progress text reaches the log
      // just during this request.
      Global.Comm.Progress += Comm_Progress;
      Global.Comm.Modus = mibelixCommModus.mibelixModusCheck;
      Global.Comm.Send();
      Global.Comm.Progress -= Comm_Progress;
      CommConnect = false;
    }
    static void Comm_Progress(string Text) {
      Log.Out(Text);
    }

    //--------------------------------------------------------------Comm--------------------------------------
    static void CommSendPay() {
      Log.Add("Freischalt SendPay");

      CommConnect = true;

      Log.CommAktion("Freischaltung überprüfen");
      mibelixCommState st = Global.Comm.User.State;
      Global.Comm.Progress += Comm_Progress;
      // The check request runs first, and the actual send only follows when the check returns
      // mibelixOk.
      Global.Comm.Modus = mibelixCommModus.mibelixModusSendCheck;
      Global.Comm.Send();
      if (Global.Comm.Result == mibelixCommResult.mibelixOk) {
        Global.Comm.Modus = mibelixCommModus.mibelixModusSend;
        Global.Comm.Send();
      }
      Global.Comm.Progress -= Comm_Progress;
      Log.CommAktion("");
      CommConnect = false;
    }
    public static void CheckPay() {
      // Success must already be set before this call; it decides between sending and the failure
      // message.
      if (IsFreischaltung == false) return;
      Log.Add("Freischalt CheckPay");
      if (Success == true) {
        Log.Add("Freischalt CheckPay Success");
        // The payment date is set before the send and cleared on failure, so a later send does not
        // reuse an old date.
        Global.Comm.ZahlDatum = Procs.MibelixProcs.TodayHbci();
        CommSendPay();
      }
      else {
        Global.Comm.ZahlDatum = "";
        MessageBox.Show("Die Überweisung zur Freischaltung ist fehlgeschlagen",
                        "Freischaltung");
      }
    }

    public static void ContinueSendFreischalt() {
      Log.Add("ContinueSendFreischalt");
      bool retry;
      do {
        // The error code is reset on each pass, so CheckAndAskConnRetry judges only the latest
        // DoSend.
        Global.LastErrorCode = 0;
        retry = false;

        Log.Aktion("Aufträge senden");
        bool success;
        clsSend.DoSend(5, out success, false, false);
        retry = clsSend.CheckAndAskConnRetry();
      } while (retry);
      // This passes the static Success field, not the local success returned by DoSend.
      clsSend.SendOver(Success);
      Global.frmConn = null;
      Global.BankSend.Clear();
    }
    /// <summary>
    /// Returns false only when the account dialog returns 0 or an exception occurs; users in other
    /// states get true, and AktivKontoId is left unchanged.
    /// </summary>
    public static bool CheckBasisVersion() {
      int Anz;
      bool Result = true;
      try {
        if (Global.Comm.User.State == mibelixCommState.Basis ||
            ((Global.Comm.User.State == mibelixCommState.TestBasis) && (Global.Comm.User.TestVer == mibelixCommState.Basis))) {
          // Starting at -1 means that if no account matches, the "no active account" message is
          // logged.
          Global.AktivKontoId = -1;

          Log.Add("CheckBasisVersion: Start");
          if (Global.Comm.User.BasisKonto == "") {
            Log.Add("CheckBasisVersion: noch kein Konto gewählt");
            Global.AktivKontoId = 0;
            frmKontoWahl f = new frmKontoWahl();
            f.ShowDialog();
            if (f.Result != 0) {
              Global.AktivKontoId = f.Result;
              // A negative dialog result still yields true, but it leaves the basis account unset.
              if (Global.AktivKontoId > 0) {
                Global.Comm.BasisKonto = Global.Konten.ItemByID(Global.AktivKontoId).KontoNummer;
              }
              Log.Add("CheckBasisVersion: Setze BasisKonto = " + Global.Comm.User.BasisKonto);
            }
            else
              Result = false;
          }
          else {
            Anz = 0;
            Log.Add("CheckBasisVersion: BasisKonto = " + Global.Comm.User.BasisKonto);
            string ToKtoNr;
            Db.RecordSet rstKonto = new Db.RecordSet("SELECT * FROM Konten", Global.Db);
            if (rstKonto.State() == 1) {
              rstKonto.MoveFirst();
              while (rstKonto.EOF == false) {
                ToKtoNr = rstKonto.GetValue("KontoNummer");
                // Numbers of two characters or fewer are skipped. A match is a substring test:
                // BasisKonto "DE1234567" matches account "1234567". When several accounts match,
                // only the first row read sets AktivKontoId, and later matches only raise Anz.
                if (ToKtoNr.Length > 2) {
                  if (Global.Comm.User.BasisKonto.Contains(ToKtoNr)) {
                    Anz++;
                    if (Anz == 1) {
                      Global.AktivKontoId = rstKonto.GetLong("ID");
                      Log.Add("CheckBasisVersion: Konto gesetzt = " + ToKtoNr);
                    }
                  }
                }
                rstKonto.MoveNext();
              }
            }
          }
          if (Global.AktivKontoId > 0) {
            Procs.KontoDaten kt = Global.Konten.ItemByID(Global.AktivKontoId);
            // The cast to object makes this a reference null check, whatever == KontoDaten
            // defines.
            if ((object)kt == null) {
              Log.Out("Basis-Version. Basis-Konto inaktiv!");
            }
            else {
              Log.Out("Basis-Version. Aktives Konto = " + kt.KontoName);
            }
          }
          else {
            Log.Out("Basis-Version. Kein aktives Konto gesetzt!!!!!");
          }
        }
        return Result;
      }
      catch (System.Exception err) {
        Log.Add("CheckBasis-Version: " + err.ToString());
        MessageBox.Show(err.ToString(), "Send.CheckBasisVersion");
        return false;
      }
    }
    /// <summary>
    /// Any ID other than AktivKontoId counts as inactive; while AktivKontoId is -1 or 0, every
    /// positive ID does.
    /// </summary>
    public static bool CheckKontoInactive(int KontoID) {
      if (KontoID != Global.AktivKontoId)
        return true;
      return false;
    }
    public static void SendFreischalt(int BankID, int KontoID) {
      try {
        Log.Clear();
        Log.Titel = "Freischaltung";
        Log.Add("Freischaltung" + Environment.NewLine);
        Global.AbortSend = false;
        Global.SendFinished = false;
        //Senden per Aufträge

        Global.ShowNewConnWin(Global.eSendModus.Freischalt, false);
      }
      catch (System.Exception err) {
        // The error is shown as a warning and not rethrown, so the caller carries on normally.
        Option.BralaLia.MsgBox("SendFreischalt: Abbruch des Sendevorgangs!" + Environment.NewLine +
                        "Fehler: " + err.Message
          , "HbSend: SendFreischalt", MessageBoxButton.OK, MessageBoxImage.Warning);

      }
    }
  }
}
