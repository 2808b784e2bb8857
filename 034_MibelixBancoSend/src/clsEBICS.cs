/*
 * Runs EBICS operations through a MibelixNet client and feeds the client's events into the
 * application log and progress display. Each public entry point creates a client with InitEbics,
 * which reads Global.Db and copies user settings into the NetClient's UserSave. It then makes one
 * send, admin or VEU call, appends the client's log with pAddEbicsLog and unhooks the handlers
 * with EndEbics. The admin and VEU paths first set Global.Db from the caller and fill
 * Global.BankSend with a single bank; afterwards they write the log to the database and reset
 * Global.Db to null. The send paths instead set Global.Sent.
 */
using System;
using System.Linq;
using Mibelix.Banco.Db;
using Mibelix.Banco.NetClient;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Send
{
   /// <summary>
   /// Static helpers that wrap one MibelixNet session per call: InitEbics wires the events, the
   /// work runs, then the EBICS log is appended and EndEbics unhooks the handlers.
   /// </summary>
   internal static class clsEbics
   {
      /// <summary>
      /// Sends with net.Send for Status, or with SendFreischalt when clsFreischalt.IsFreischaltung
      /// is set; a true unlock result sets clsFreischalt.Success before CheckPay is called.
      /// </summary>
      public static bool SendEbics_alt_(int Status)
      {
         string fileName = "";

         bool result = false;
         Mibelix.Banco.NetClient.MibelixNet net = InitEbics();

         Log.Out("_______________________________________________________");
		   Log.Out("Sende " + fileName);

		   Global.SetProgress(10);

         if (clsFreischalt.IsFreischaltung)
         {
            Log.Add("EBICS: SendFreischalt");
            result = net.SendFreischalt(Status);
            Log.Add("EBICS: SendFreischalt result = " + result.ToString());

            if (result)
            {
               clsFreischalt.Success = true;
               clsFreischalt.CheckPay();
            }
         }
         else
         {
            result = net.Send(Status);
         }

         // Appended before EndEbics, which calls net.Clear on the client.
         pAddEbicsLog(net.GetLog());
         EndEbics(net);
         // Set to true whether the send returned true or false.
         Global.Sent = true;
         return result;
   }

       /// <summary>
       /// Has the same unlock branch as SendEbics_alt_. Otherwise it calls net.SendNeu in one of
       /// two ways, depending on Bank.Modus: with bank ID 0, the first account's ID and true, or
       /// with the bank's ID, account 0 and false.
       /// </summary>
       public static bool SendNeu(int Status, clsBank Bank)
       {
           bool result = false;
           Mibelix.Banco.NetClient.MibelixNet net = InitEbics();

           Global.SetProgress(10);
           if (clsFreischalt.IsFreischaltung)
           {
               Log.Add("EBICS: SendFreischalt");

               result = net.SendFreischalt(Status);

               Log.Add("EBICS: SendFreischalt result = " + result.ToString());

               if (result)
               {
                   clsFreischalt.Success = true;
                   clsFreischalt.CheckPay();
               }
           }
           else
           {
               // In this mode Bank.Konten must hold at least one entry, since only index 0 is
               // read.
               if (Bank.Modus == (Mibelix.Banco.Procs.HbSecModus)40)
               {
                   int kontoid = Bank.Konten[0].KontoID; // ID des Sepa-Kontos
                   result = net.SendNeu(Status, 0, kontoid, true);
               }
               else
               {
                   result = net.SendNeu(Status, Bank.BankID, 0, false);
               }
           }
           pAddEbicsLog(net.GetLog());
           EndEbics(net);
           Global.Sent = true;
           return result;
       }

       private static void Net_ShowAction(string text)
       {
           Log.Aktion(text);
       }

      
       /// <summary>
       /// Handles the client's Progress event: sets the percentage, prints the text and calls
       /// Log.Refresh.
       /// </summary>
       private static void Net_Progress(int percent, string text )
       {
           Global.SetProgress(percent);
           Log.Out(text);
           Log.Refresh();
           return;
       }

      
       /// <summary>
       /// Puts the client's log under a separator heading, with two blank lines before it and one
       /// after.
       /// </summary>
       private static void pAddEbicsLog(string ebicslog)
       {
           Log.AddNewLine();
           Log.AddNewLine();
           Log.Add("__________ EBICS / PayPal Protokoll ____________" + Environment.NewLine);
           Log.Add(ebicslog);
           Log.AddNewLine();
       }

       /// <summary>
       /// Runs one administrative action chosen by modus for BankID; von and bis are read only in
       /// the Protokoll case. It opens the connection window at the start, and at the end it closes
       /// the window and clears Global.frmConn. result stays false for PrintIni, UkaReq and any
       /// modus without a case.
       /// </summary>
       public static bool EbicsAdmin(EbicsAdm modus, int BankID, Mibelix.Banco.Db.Connection db, string von, string bis)
       {
           bool result = false;

           Global.ShowNewConnWin(Global.eSendModus.Normal, false);
           // Global.Db must be set before InitEbics, which hands it to the MibelixNet constructor.
           Global.Db = db;
           Mibelix.Banco.NetClient.MibelixNet net = InitEbics();
           Log.Clear();
           // While the action runs, Global.BankSend holds only this bank.
           FillBanken(BankID);

           switch (modus)
           {
               case EbicsAdm.BankKeys:
                   {
                       Log.Titel="EBICS BankKeys";
                       result = net.GetBankKeys(BankID, false);
                       break;
                   }

               case EbicsAdm.ChangePIN:
                   {
                       Log.Titel="EBICS PIN ändern";
                       result = net.ChangePIN(BankID);
                       break;
                   }

               case EbicsAdm.Einrichtung:
                   {
                       Log.Titel = "EBICS-Einrichtung";
                       result = net.Einr();
                       break;
                   }

               case EbicsAdm.GetKeyAndSync:
                   {
                       Log.Titel = "EBICS Keys and Sync";
                       result = net.BankKeysAndSync(BankID);
                       break;
                   }

               case EbicsAdm.HTD:
                   {
                       Log.Titel = "EBICS Teilnehmerdaten abrufen";
                       result = net.SendHTD(BankID);
                       break;
                   }

               case EbicsAdm.PrintIni:
                   {
                       // result is left false in this case.
                       net.PrintIniBrief(BankID);
                       break;
                   }

               case EbicsAdm.Protokoll:
                   {
                       Log.Titel = "EBICS-Protokoll abrufen";
                       result = net.Protokoll(BankID, von, bis);
                       break;
                   }

               case EbicsAdm.Sync:
                   {
                       Log.Titel = "EBICS Synchronisierung";
                       result = net.Sync(BankID);
                       break;
                   }

               // Schlüssel-Länge erhöhen (HCS); MibelixNet.UpgradeKeys meldet selbst, result bleibt false.
               case EbicsAdm.UkaReq:
                   {
                       net.UpgradeKeys(BankID);
                       break;
                   }
           }
           pAddEbicsLog(net.GetLog());

           clsDb.WriteLogToDb();
           EndEbics(net);

           // Reset so the connection handed in by the caller is not left in Global.Db.
           Global.Db = null;
           Global.frmConn.Close();
           Global.frmConn = null;

           return result;
       }

       /// <summary>
       /// Builds a client over the current Global.Db and subscribes five handlers. EndEbics removes
       /// the same five, so any handler added here must also be removed there.
       /// </summary>
       private static Mibelix.Banco.NetClient.MibelixNet InitEbics()
       {
           Mibelix.Banco.NetClient.MibelixNet net = new Mibelix.Banco.NetClient.MibelixNet(Global.Db);

           net.Progress += new Mibelix.Banco.NetClient.MibelixNet.ProgressDel(Net_Progress);
           net.ShowAction += new Mibelix.Banco.NetClient.MibelixNet.ShowActionDel(Net_ShowAction);
           net.GetPinEvent += new Mibelix.Banco.NetClient.MibelixNet.GetPinDel(GetPin);
           net.StatusChanged += new Mibelix.Banco.NetClient.MibelixNet.StatusChangedDel(Net_ShowStatus);
           net.ProgressLastRow += new Mibelix.Banco.NetClient.MibelixNet.ProgressLastRowDel(Net_ProgressLastRow);

           Log.Add(" EBICS: Setze 4 Augen-Prinzip = " + UserSave.Is4AugenPrinzip);
           // Copies three settings from this assembly's UserSave into the NetClient's static
           // UserSave.
           Mibelix.Banco.NetClient.UserSave.Is4AugenPrinzip = UserSave.Is4AugenPrinzip;
           Mibelix.Banco.NetClient.UserSave.SaveSend = UserSave.SaveSend;
           Mibelix.Banco.NetClient.UserSave.Name = UserSave.Name;

           return net;
       }

       private static void Net_ProgressLastRow(string text)
       {
           Log.SetTextLastRow(text);
       }

       /// <summary>
       /// Removing handlers through new delegate instances works because delegates for the same
       /// static method compare equal.
       /// </summary>
       private static void EndEbics(Mibelix.Banco.NetClient.MibelixNet net)
       {
           net.Clear();
           net.Progress -= new Mibelix.Banco.NetClient.MibelixNet.ProgressDel(Net_Progress);
           net.ShowAction -= new Mibelix.Banco.NetClient.MibelixNet.ShowActionDel(Net_ShowAction);
           net.GetPinEvent -= new Mibelix.Banco.NetClient.MibelixNet.GetPinDel(GetPin);
           net.StatusChanged -= new Mibelix.Banco.NetClient.MibelixNet.StatusChangedDel(Net_ShowStatus);
           net.ProgressLastRow -= new Mibelix.Banco.NetClient.MibelixNet.ProgressLastRowDel(Net_ProgressLastRow);
           net = null;
       }
      
       private static void Net_ShowStatus(string text)
       {
           Log.Status(text);
       }

       /// <summary>
       /// Treats konto.Medien as a tab-separated list. The media dialog opens only when the second
       /// part is non-empty: "A\tB" opens it, while "A\t", a value without a tab, or null does
       /// nothing.
       /// </summary>
       public static void VEUKonto(Mibelix.Banco.Procs.KontoDaten konto, Mibelix.Banco.Db.Connection db)
       {
           if (konto.Medien != null && konto.Medien.Contains('\t'))
           {
               string[] medien = konto.Medien.Split('\t');
               if (medien.Length > 1 && !String.IsNullOrEmpty(medien[1]))
               {
                   frmEbicsMedien f = new frmEbicsMedien(medien, db);
                   f.ShowDialog();

                   // Orders are fetched for the bank chosen in the dialog, not for one taken from
                   // konto.
                   if (f.Result)
                   { // Hole VEUs ab
                       EbicsVEU(f.BankID, db);
                   }
               }
           }
       }

       /// <summary>
       /// Fetches and shows the orders awaiting signature for BankID and ignores the boolean
       /// outcome. Unlike EbicsAdmin, it neither opens nor closes the connection window.
       /// </summary>
       public static void EbicsVEU(int BankID, Mibelix.Banco.Db.Connection db)
       {
           Global.Db = db;
           Mibelix.Banco.NetClient.MibelixNet net = InitEbics();
           Log.Clear();
           Log.Titel = "EBICS VEU";

           FillBanken(BankID);

           if (net.GetAndShowSignOrders(BankID))
           {
           }
           pAddEbicsLog(net.GetLog());

           clsDb.WriteLogToDb();
           EndEbics(net);

           Global.Db = null;
       }

       /// <summary>
       /// Same sequence as EbicsVEU, except that it calls GetAndShowSignOrdersWithVop.
       /// </summary>
       public static void EbicsVEUWithVop(int BankID, Mibelix.Banco.Db.Connection db)
       {
           Global.Db = db;
           Mibelix.Banco.NetClient.MibelixNet net = InitEbics();
           Log.Clear();
           Log.Titel = "EBICS VEU mit VoP";

           FillBanken(BankID);

           if (net.GetAndShowSignOrdersWithVop(BankID))
           {
           }
           pAddEbicsLog(net.GetLog());

           clsDb.WriteLogToDb();
           EndEbics(net);

           Global.Db = null;
       }
       
       /// <summary>
       /// Answers the client's GetPinEvent by asking the user through Global.GetPIN, with the
       /// medium and bank ID. The PIN entered is returned to the client.
       /// </summary>
       private static string GetPin(int bankID, string medium)
       {
           string pin;
         
           Global.GetPIN(out pin, "Bitte geben Sie die PIN für Ihren EBICS-Zugang ein:" , medium , bankID);

           return pin;
       }

       /// <summary>
       /// Replaces Global.BankSend with a collection that holds one bank with this ID. BankName and
       /// Flags are loaded only when BankID &gt; 0 and the lookup finds a row; otherwise they keep
       /// their defaults.
       /// </summary>
       private static void FillBanken(int BankID)
       {
           Global.BankSend = new colBanken();
           clsBank b = Global.BankSend.Add();
           b.BankID = BankID;

           if (BankID > 0)
           {
               Mibelix.Banco.Db.RecordSet rs = new Mibelix.Banco.Db.RecordSet();
               
               if (clsDb.SucheBankByID(BankID, rs))
               {
                   b.BankName = rs.GetValue("BankName");
                   b.Flags = rs.GetLong("Flags");
                   rs.Close();
               }
           }
       }

   }

}
