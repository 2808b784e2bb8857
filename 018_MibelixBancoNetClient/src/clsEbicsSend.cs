/*
 * Sends and fetches EBICS orders for one bank access. EbicsSendOrders reads the pending rows of
 * the Aufträge table for each account and routes each row by its HBCI code to a private helper.
 * The helper builds the matching EBICS order, sends it through the contact and security medium,
 * and hands the response to clsResult, which parses it and records the order status. Every network
 * path first needs a contact from clsEbics.EbicsLeseKontakt and a medium from
 * clsEbics.EbicsGetSecMedium. The other public methods each run one administrative order
 * (accounts, bank parameters, participant data, protocols, signature-queue orders, bank keys) and
 * either store the result through clsEbics or clsDb or show it in a dialog. Most failures are
 * caught per order, logged and turned into a false or null return.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using Galvira.EBICS;
using Galvira.EBICS.Admin;
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace Mibelix.Banco.NetClient
{
    /// <summary>
    /// Holds no fields of its own; shared state lives in Global, in clsEbics.SignOrders and in the
    /// database, so callers only need a contact and a medium before using the order methods.
    /// </summary>
    internal static class clsEbicsSend
    {
        /// <summary>
        /// alle Aufträge versenden (Status muss gesetzt angegeben werden
        /// </summary>
        /// <param name="Bank"></param>
        /// <param name="Status"></param>
        /// <param name="Banken"></param>
        /// <param name="konten"></param>
        /// <returns>true bei OK, false bei Fehler</returns>
        public static bool EbicsSendOrders(clsBankDaten Bank, int Status, clsBanken Banken, clsKonten konten)
        {
            try
            {
                // Ret is combined with &= for each dispatched order. One failed order makes the
                // overall result false, but the loop still processes the remaining rows.
                bool Ret = true;
                string sKennung = "";
                // KAZAbgerufen, mt940, status, ResultText and SaveSaldo are declared outside the
                // account loop on purpose. After the first HKKAZ fetch they carry its outcome into
                // later HKKAZ rows, which the HKKAZ case reuses when per-access retrieval is on.
                bool KAZAbgerufen = false;
                string mt940 = "";
                int status = 0;
                string ResultText = "";
                bool SaveSaldo = false;

                Log.Add("EbicsSendOrders - start");

                Log.Add("  Kontakt lesen und setzen");
                // This option decides whether one statement fetch serves every account of the
                // access (see the HKKAZ case) or whether each HKKAZ row fetches on its own.
                bool bEbicsAbrufZugang = Mibelix.Banco.Option.BralaLia.Flag.EbicsAbrufZugang;
                Log.Add("  Abruf Umsätze pro Zugang = " + bEbicsAbrufZugang.ToString());

                // The count is taken before the contact is read, so it also counts runs that end
                // early on a missing contact or medium.
                Mibelix.Banco.Procs.clsCounter.AddFuncCount("EBI");

                // A null contact ends the run with false before any order row is read. No statuses
                // change and no medium is opened.
                EbicsContact contact = clsEbics.EbicsLeseKontakt(Bank);
                if (contact == null)
                {
                    Log.Add("EBICS-Bankkontakt nicht gefunden: " + Bank.BankName);
                    return false;
                }
                Log.Add("EBICS-Bankkontakt gefunden: " + contact.ContactName);
                Log.Add("HostID = " + contact.HostID);
                Log.Add("URL    = " + contact.HostURL);


                // The medium comes from the same bank data as the contact. A null medium aborts
                // before the account loop, so no row is touched.
                IEbicsSecurityMedium secMedium = clsEbics.EbicsGetSecMedium(contact, Bank);
                if (secMedium == null)
                {
                    Log.Add("  secMedium == null: return");
                    return false;
                }
                // The medium is adopted once, before any order is built. The signature key length
                // logged next is read from the contact only after this adoption.
                contact.AdoptSecurityMedium(secMedium);
                Log.Add("  UserSignatureKey Length: " + contact.UserSignaturePubKey.ModulusBitLength.ToString());

                Log.ShowAktion("Aufträge an " + Bank.BankName + " senden");

                Log.Add("  Anzahl Konten: " + Bank.Konten.Count.ToString());

                // Accounts are processed in the order of Bank.Konten, and within each account in
                // the order the recordset returns the rows. This matters for HKKAZ, where only the
                // first fetch goes to the bank when per-access retrieval is on.
                foreach (KontoDaten Konto in Bank.Konten)
                {
                    Log.Add("  Konto = " + Konto.ToString());
                    // Only rows with Typ 0 and the caller's Status are selected for this account.
                    // The ID and status are concatenated into the SQL text as numbers.
                    RecordSet recordSet = new RecordSet("SELECT * FROM Aufträge WHERE KontoID = " + Konto.KontoID + " AND Typ = " + 0 + " AND Status = " + Status, Global.DbConn);
                    while (!recordSet.EOF)
                    {
                        // The HBCI code stored with the order decides which EBICS order type is
                        // built. The switch below maps every code it knows to one helper.
                        sKennung = recordSet.GetValue("Kennung");
                        Log.Add(" HBCI-Kennung = " + sKennung);

                        // Most helpers return whether clsResult accepted the response, and that
                        // value feeds Ret. The C52 and VMK add-on fetches are called without using
                        // their return value.
                        switch (sKennung)
                        {
                            // Foreign transfers go out as an AZV upload built from the row's Memo
                            // text.
                            case "HKAUB":
                                Ret &= EbicsSendAZV(recordSet, contact, Konto, secMedium, "Auslands-Überweisung senden");
                                break;

                            // Both codes fetch account statements with the same BKA download. The
                            // konten list is passed on so the parser can match the statements to
                            // accounts.
                            case "HKEKA":
                            case "HKEKP":
                                Ret &= EbicsSendBKA(recordSet, contact, Konto, secMedium, konten);
                                break;

                            // The C53 result counts toward Ret. The optional C52 fetch of pending
                            // items runs afterwards only when the OPTION_VVK_ABRUFEN flag is set,
                            // and its result is ignored.
                            case "HKCAZ":
                                Ret &= EbicsSendC53(recordSet, contact, Konto, secMedium);
                                if (Mibelix.Banco.Option.BralaLia.GetFlag(Mibelix.Banco.Option.BralaLia.mibelixFlags.OPTION_VVK_ABRUFEN))
                                {
                                    EbicsSendC52(contact, Konto, secMedium);
                                }
                                break;

                            // in EbicsSendSEPA wird die Jobart übergeben, die von EBICS als (Order-)Type erwartet wird
                            case "HKCCM":
                            case "HKCME":
                                // If CanSendAuftrag returns false, the row is skipped and keeps
                                // its status, but the progress counter below still advances.
                                if (UserSave.CanSendAuftrag(recordSet, true))
                                    Ret &= EbicsSendSEPASammel(recordSet, contact, Konto, secMedium, "Sammel-Überweisung senden", sKennung);
                                break;

                            case "HKCCS":
                                if (UserSave.CanSendAuftrag(recordSet, true))
                                    Ret &= EbicsSendSEPASingle(recordSet, contact, Konto, secMedium, "Überweisung senden", sKennung);
                                break;

                            // Unlike the other transfer codes, HKCSE is sent without the
                            // CanSendAuftrag check.
                            case "HKCSE":
                                Ret &= EbicsSendSEPASingle(recordSet, contact, Konto, secMedium, "Termin-Überweisung senden", sKennung);
                                break;

                            case "HKDSE":
                            case "HKDSC":
                                if (UserSave.CanSendAuftrag(recordSet, true))
                                    Ret &= EbicsSendSEPASingle(recordSet, contact, Konto, secMedium, "Lastschrift senden", sKennung);
                                break;

                            // All three direct-debit batch codes go through the batch sender. It
                            // maps them to CDD, CDB or CD1 and disables the historic-init flag for
                            // them.
                            case "HKDME":
                            case "HKBME":
                            case "HKDMC":
                                if (UserSave.CanSendAuftrag(recordSet, true))
                                    Ret &= EbicsSendSEPASammel(recordSet, contact, Konto, secMedium, "Sammel-Lastschrift senden", sKennung);
                                break;

                            case "HKIPM":
                                if (UserSave.CanSendAuftrag(recordSet, true))
                                    Ret &= EbicsSendSEPASammel(recordSet, contact, Konto, secMedium, "Echtzeit-Sammel-Überweisung senden", sKennung);
                                break;

                            case "HKIPZ":
                                if (UserSave.CanSendAuftrag(recordSet, true))
                                    Ret &= EbicsSendSEPASingle(recordSet, contact, Konto, secMedium, "Echtzeit-Überweisung senden", sKennung);
                                break;

                            // Example with per-access retrieval on and two accounts, each with an
                            // HKKAZ row. The first row calls EbicsSendSTA, which sets KAZAbgerufen
                            // to true and fills mt940. The second row skips the network call,
                            // parses the same mt940 for its own account, and copies the first
                            // row's status and result text.
                            case "HKKAZ":
                                // The non-short-circuit & still needs both values to be true. With
                                // per-access retrieval off, every HKKAZ row fetches on its own.
                                if (bEbicsAbrufZugang & KAZAbgerufen)
                                {
                                    Log.Add("  Abruf für Konto " + Konto.KontoNummer + " überspringen");
                                    // An empty text from the first fetch leaves this account
                                    // unparsed, but its order status is still set below.
                                    if (string.IsNullOrWhiteSpace(mt940))
                                    {
                                        Log.Add("  MT940 für dieses Konto leer");
                                    }
                                    else
                                    {
                                        clsResult.EbicsResultSTA(mt940, Konto, bEbicsAbrufZugang, SaveSaldo);
                                    }
                                    Log.Add("  Auftrags-Status setzen: " + status.ToString());
                                    // The status and text come from the earlier fetch. They are
                                    // only meaningful once EbicsSendSTA has run, which
                                    // KAZAbgerufen being true guarantees.
                                    clsResult.SetAuftragStatus(recordSet.GetLong("ID"), status, ResultText, false, false);
                                    break;
                                }
                                // mt940 is passed by ref, and status, text and balance flag are
                                // passed by out, so the retrieved data stays available to later
                                // HKKAZ rows of other accounts.
                                KAZAbgerufen = EbicsSendSTA(recordSet, contact, Konto, secMedium, ref mt940, out status, out ResultText, out SaveSaldo);
                                Log.Add("  bKAZAbgerufen = " + KAZAbgerufen.ToString());
                                if (bEbicsAbrufZugang)
                                {
                                    Log.Add("  Status = " + status.ToString() + " / Text = " + ResultText);
                                }
                                // If the fetch failed, KAZAbgerufen is false, so the next HKKAZ
                                // row tries again instead of reusing the data.
                                Ret &= KAZAbgerufen;
                                // HKKAZ ist die letzte Aktion, also Vormerkumsätze hier holen
                                if (Mibelix.Banco.Option.BralaLia.GetFlag(Mibelix.Banco.Option.BralaLia.mibelixFlags.OPTION_VVK_ABRUFEN))
                                {
                                    // Pending items are fetched after the statement. The return
                                    // value does not affect Ret.
                                    EbicsSendVMK(contact, Konto, secMedium);
                                }
                                break;

                            // An unknown code shows one message box per row and leaves the row's
                            // status unchanged, so it is picked up again on the next run.
                            default:
                                MessageBox.Show("Der Auftrag " + sKennung + " wird per EBICS nicht versendet.", "EBICS SendOrders");
                                break;
                        }

                        // Progress advances once per row, including skipped and unknown rows, so
                        // the counter reaches the number of selected rows.
                        Banken.Progress++;
                        Global.ShowProgress(Banken);

                        // Without MoveNext the while loop would process the same row forever.
                        recordSet.MoveNext();

                    }
                }

                Log.Add("  secMedium.Release");
                // The medium is released after all accounts have been processed.
                secMedium.Release();

                Log.Add("EbicsSendOrders - end");

                return Ret;
            }
            catch (Exception ex)
            {
                // An exception anywhere in the loop ends the whole run with false. Rows not
                // reached yet stay untouched.
                Log.Add("Fehler: " + ex.ToString());
                MessageBox.Show("Fehler: " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Sends an HVE order built from the selected order details. Success is judged only by
        /// whether the bank returned any order data, not by the return codes.
        /// </summary>
        public static bool SendHVE(int BankID, EbicsContact contact, IEbicsSecurityMedium secMedium, EbicsOrderDetails details)
        {
            try
            {
                EbicsOrderHVE aOrder = new EbicsOrderHVE();
                EbicsHVPickOrderParams aOrderParams = new EbicsHVPickOrderParams("HVEOrderParams");

                aOrderParams.OrderID = details.OrderID;
                aOrderParams.OrderType = details.OrderType;

                EbicsErrorClass result = EbicsErrorClass.Unspecified;



                // The order reads its parameters from the contact and the chosen details before it
                // is sent.
                aOrder.SetOrderParams(contact, details);
                EbicsTransportWin32 aTransport = new EbicsTransportWin32();
                result = contact.Send(aOrder, secMedium, aTransport);

                // Return codes are shown before the data check, so the user also sees the bank's
                // answer when the call fails.
                ShowResults(aOrder);

                // Any non-null order data counts as success and is logged. Otherwise the method
                // returns false without further detail beyond ShowResults.
                if (aOrder.OrderData != null)
                {
                    Log.Add("erfolgreich");
                    Log.AddEbics("Empfangen", aOrder.OrderData.ToString());
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.Add("Fehler: " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Sends an HVS order for the selected details, with the same flow and success rule as
        /// SendHVE.
        /// </summary>
        public static bool SendHVS(int BankID, EbicsContact contact, IEbicsSecurityMedium secMedium, EbicsOrderDetails details)
        {
            try
            {
                EbicsOrderHVS aOrder = new EbicsOrderHVS();
                EbicsHVPickOrderParams aOrderParams = new EbicsHVPickOrderParams("HVSOrderParams");

                aOrderParams.OrderID = details.OrderID;
                aOrderParams.OrderType = details.OrderType;

                EbicsErrorClass result = EbicsErrorClass.Unspecified;



                // The order is configured from contact and details before sending, as in SendHVE.
                aOrder.SetOrderParams(contact, details);
                EbicsTransportWin32 aTransport = new EbicsTransportWin32();
                result = contact.Send(aOrder, secMedium, aTransport);

                ShowResults(aOrder);

                if (aOrder.OrderData != null)
                {
                    Log.Add("erfolgreich");
                    Log.AddEbics("Empfangen", aOrder.OrderData.ToString());
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.Add("Fehler: " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Fetches the list of orders waiting in the bank's signature queue. It returns their
        /// details, or null when no data came back or an exception occurred.
        /// </summary>
        public static EbicsOrderDetails[] SendHVZ(int BankID, EbicsContact contact, IEbicsSecurityMedium secMedium)
        {
            try
            {
                EbicsOrderHVZ aOrder = new EbicsOrderHVZ();
                EbicsErrorClass result = EbicsErrorClass.Unspecified;
                EbicsTransportWin32 aTransport = new EbicsTransportWin32();
                result = contact.Send(aOrder, secMedium, aTransport);

                ShowResults(aOrder);

                if (aOrder.OrderData != null)
                {
                    Log.Add("erfolgreich");
                    Log.AddEbics("Empfangen", aOrder.OrderData.ToString());
                    // The raw response must be processed with the contact's EBICS version before
                    // ResponseOrderDetails holds anything.
                    aOrder.ProcessResponseOrderData(contact.Version);
                    EbicsOrderDetails[] details = aOrder.ResponseOrderDetails;
                    foreach (EbicsOrderDetails x in details)
                    {
                        Log.Add(x.ToString());
                    }
                    // The array may be empty. Callers such as GetAndShowVEU check its length
                    // before opening a dialog.
                    return details;
                }
                return null;
            }
            catch (Exception ex)
            {
                Log.Add("FEHLER: " + ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Opens frmBestandOrder only when the HVZ list is non-null and non-empty. The form
        /// receives the same contact and medium for follow-up orders.
        /// </summary>
        public static void GetAndShowVEU(int BankID, EbicsContact contact, IEbicsSecurityMedium secMedium)
        {
            EbicsOrderDetails[] details = SendHVZ(BankID, contact, secMedium);
            if (details != null && details.Length > 0)
            {
                frmBestandOrder frm = new frmBestandOrder(BankID, contact, secMedium, details);
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Fetches the HVT list. When it has entries, only a notice is shown, without listing the
        /// orders.
        /// </summary>
        public static void GetAndShowVEUWithVoP(int BankID, EbicsContact contact, IEbicsSecurityMedium secMedium)
        {
            // SendHVTWithVop releases the passed medium on its success path, so the medium is
            // released by the time the notice appears.
            EbicsOrderInfo[] infos = clsEbicsSend.SendHVTWithVop(BankID, contact, secMedium);
            if (infos != null && infos.Length > 0)
            {
                MessageBox.Show("Anzeige der VoP-Aufträge folgt.", "GetAndShowVEUWithVop");
            }
        }

        /// <summary>
        /// Builds one message from the technical and business return codes, shows it, and writes
        /// the transaction trace when extended logging is on.
        /// </summary>
        public static void ShowResults(EbicsOrder aOrder)
        {
            string szText = "";
            Log.Add("  EbicsShowResult: Start");
            if (aOrder.TechnicalReturnCode != null)
            {
                // A technical code of 000000 is shown only when no business code exists. Example:
                // code 000000 with a business code shows only the business text; code 000000
                // without one shows the technical text.
                if (aOrder.TechnicalReturnCode.ReturnCode != "000000" || aOrder.BusinessReturnCode == null)
                {
                    Log.Add(aOrder.TechnicalReturnCode.ToString());
                    szText = aOrder.TechnicalReturnCode.ToString();
                }
            }
            if (aOrder.BusinessReturnCode != null)
            {
                Log.Add(aOrder.BusinessReturnCode.ToString());
                // When both codes are present, they are joined with a CRLF so each appears on its
                // own line in the message box.
                if (szText.Length > 0)
                    szText += "\r\n";
                szText += aOrder.BusinessReturnCode.ToString();
            }
            // No message box appears when neither code produced text.
            if (szText.Length > 0)
            {
                MessageBox.Show("Rückmeldung des Instituts:\r\n" + szText, "EBICS-Rückmeldung");
            }
            if (Global.ExtendedLog)
            {
                Log.Add("-------Trace Order--------");
                Log.Add(aOrder.TransactionTraceText);
            }
        }

        /// <summary>
        /// Downloads account statements as a BKA order and passes them to clsResult.EbicsResultBKA,
        /// which matches them against the given account list.
        /// </summary>
        private static bool EbicsSendBKA(RecordSet rs, EbicsContact contact, KontoDaten Konto, IEbicsSecurityMedium secMedium, clsKonten konten)
        {
            try
            {
                EbicsOrder aOrder = new EbicsOrder();

                Log.ShowStatus("Kontoauszüge abrufen");
                aOrder.OrderType = "BKA";
                // DZHNN with Upload false marks this as a download that carries only the transport
                // signature.
                aOrder.Upload = false;
                aOrder.OrderAttribute = "DZHNN";

                EbicsStandardOrderParams aOrderParams = new EbicsStandardOrderParams();
                aOrder.OrderParams = aOrderParams;
                EbicsErrorClass result = EbicsErrorClass.Unspecified;

                Log.Add("  Erzeuge Transaction");
                // The transaction gets the security operations from the medium bound to this
                // contact. The product fields identify the client in the request.
                EbicsTransaction aTransaction = new EbicsTransaction(contact, aOrder, secMedium.GetSecurityOperations(contact));
                aTransaction.Product = "MIBELIX-BanCo "+ Application.ProductVersion;
                aTransaction.ProductInstituteID = "MIBELIX-BanCo";
                Log.Add("  Execute Transaction");

                // Transport errors are only logged here, so the code below still runs and records
                // a status for the row even when nothing was received.
                try
                {
                    EbicsTransportWin32 aTransport = new EbicsTransportWin32();
                    result = aTransaction.Execute(aTransport);
                }
                catch (Exception ex)
                {
                    Log.Add("FEHLER: " + ex.ToString());
                }


                Log.ShowProgress("Antwort auswerten");

                // The nested checks keep the parser away from a missing or zero-length buffer.
                if (aOrder.OrderData != null)
                {
                    if (aOrder.OrderData.Length > 0)
                    {
                        Log.ShowProgress("Abruf erfolgreich");
                        if (Global.ExtendedLog)
                        {
                            // ReSharper disable once EmptyGeneralCatchClause
                            try
                            {
                                Log.Add("");
                                Log.Add("Order-Data:" + aOrder.OrderData.ToString());
                                Log.Add("");
                            }
                            catch
                            {
                            }
                        }
                        clsResult.EbicsResultBKA(aOrder.OrderData, Konto, konten);
                    }
                }
                // The row status is recorded from the order's outcome whether or not data arrived.
                // The return value of EbicsResults is the method's result.
                return clsResult.EbicsResults(rs.GetLong("ID"), aOrder, false, false);
            }
            catch (Exception ex)
            {
                Log.Add("FEHLER: " + ex.ToString());
                MessageBox.Show("Beim Abruf der CAMT-Umsätze ist folgender Fehler aufgetreten:\n" + ex.ToString());
                return false;
            }
        } // EbicsSendBKA
        #region HKD

        /// <summary>
        /// Fetches the account list with an HKD order and stores new accounts for BankID. It
        /// returns true when any data came back.
        /// </summary>
        public static bool EbicsSendHKD(int BankID, EbicsContact contact, IEbicsSecurityMedium secMedium)
        {
            try
            {
                Log.ShowStatus("Konten online holen");
                EbicsOrder aOrder = new EbicsOrder();
                // This method uses EbicsTransport, while most other methods here use
                // EbicsTransportWin32.
                EbicsTransport aTransport = new EbicsTransport();
                aOrder.Upload = false;
                aOrder.OrderAttribute = "DZHNN";
                aOrder.OrderType = "HKD";
                EbicsStandardOrderParams aOrderParams = new EbicsStandardOrderParams();
                aOrder.OrderParams = aOrderParams;
                Log.Add("Konten holen (HKD)");

                Log.Add("  Execute Transaction");
                EbicsTransaction aTransaction = null;
                // Errors in building or running the transaction are logged together with both
                // trace texts. Execution then continues to the result handling below.
                try
                {
                    aTransaction = new EbicsTransaction(contact, aOrder, secMedium.GetSecurityOperations(contact));
                    aTransaction.Execute(aTransport);
                    Log.Add("Trace:");
                    Log.Add(aTransaction.TraceText);
                }
                catch (Exception ex)
                {
                    Log.Add("FEHLER: " + ex.ToString());
                    Log.Add("Trace:");
                    if (aTransaction != null)
                    {
                        Log.Add(aTransaction.TraceText);
                    }
                    if (aOrder != null)
                    {
                        Log.Add(aOrder.TransactionTraceText);
                    }
                }
                Log.Add("  Log.AddEbics");
                // Logging the received data has its own try block, so a failing ToString cannot
                // skip the result display and the database update.
                try
                {
                    if (aOrder.OrderData != null)
                        if (!string.IsNullOrEmpty(aOrder.OrderData.ToString()))
                        {
                            Log.AddEbics("Empfangen", aOrder.OrderData.ToString());
                        }
                }
                catch (Exception ex)
                {
                    Log.Add("Fehler: " + ex.ToString());
                }
                Log.Add("  EbicsShowResults");
                clsResult.EbicsShowResults(aOrder);
                // If no data came back and OrderData is null, this access throws. The outer catch
                // then logs the error and shows it to the user.
                if (aOrder.OrderData.Length > 0)
                {
                    Log.Add("erfolgreich");

                    // SaveKontenToDB parses the XML and returns how many accounts were new. Zero
                    // new accounts still counts as success.
                    XmlDocument XmlHpb = EbicsUtil.DataToXml(aOrder.OrderData);
                    Log.Add("Neue Konten in Datenbank schreiben");
                    int cn = clsEbics.SaveKontenToDB(XmlHpb, BankID, contact);
                    Log.Add("Anzahl neuer Konten: " + cn.ToString());
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.Add("FEHLER: " + ex.ToString());
                MessageBox.Show("Beim Abruf der Konten ist folgender Fehler aufgetreten:\n" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Variant of the HKD fetch that uses the typed EbicsOrderHKD and decides success by the
        /// number of account infos in the parsed response, not by the raw data length.
        /// </summary>
        public static bool EbicsSendHKD_neu11(int BankID, EbicsContact contact, IEbicsSecurityMedium secMedium)
        {
            try
            {
                Log.ShowStatus("Konten online holen neu");
                EbicsOrderHKD aOrder = new EbicsOrderHKD();
                EbicsTransport aTransport = new EbicsTransport();

                aOrder.Upload = false;
                aOrder.OrderAttribute = "DZHNN";

                EbicsStandardOrderParams aOrderParams = new EbicsStandardOrderParams();
                aOrder.OrderParams = aOrderParams;

                Log.Add("Konten holen (HKD) neu");

                Log.Add("  Execute Transaction");
                EbicsTransaction aTransaction = null;
                try
                {
                    aTransaction = new EbicsTransaction(contact, aOrder, secMedium.GetSecurityOperations(contact));
                    aTransaction.Execute(aTransport);
                    Log.Add("Trace:");
                    Log.Add(aTransaction.TraceText);
                }
                catch (Exception ex)
                {
                    Log.Add("FEHLER: " + ex.ToString());
                    Log.Add("Trace:");
                    if (aTransaction != null)
                    {
                        Log.Add(aTransaction.TraceText);
                    }
                    if (aOrder != null)
                    {
                        Log.Add(aOrder.TransactionTraceText);
                    }
                }
                Log.Add("  Log.AddEbics");
                try
                {
                    // The check looks at ResponseOrderData, but the logged text comes from
                    // OrderData.
                    if (aOrder.ResponseOrderData != null)
                        if (!string.IsNullOrEmpty(aOrder.OrderData.ToString()))
                        {
                            Log.AddEbics("Empfangen", aOrder.OrderData.ToString());
                        }
                }
                catch (Exception ex)
                {
                    Log.Add("Fehler: " + ex.ToString());
                }
                Log.Add("  EbicsShowResults");
                clsResult.EbicsShowResults(aOrder);

                // If ResponseOrderData is null, this line throws and the outer catch reports the
                // error.
                Log.Add("Account Infos: " + aOrder.ResponseOrderData.AccountInfos.Count.ToString());

                // Only a response with at least one account info leads to the database update. The
                // raw OrderData is converted to XML for SaveKontenToDB.
                if (aOrder.ResponseOrderData.AccountInfos.Count > 0)
                {
                    Log.Add("erfolgreich");

                    XmlDocument XmlHpb = EbicsUtil.DataToXml(aOrder.OrderData);
                    Log.Add("Neue Konten in Datenbank schreiben");
                    int cn = clsEbics.SaveKontenToDB(XmlHpb, BankID, contact);
                    Log.Add("Anzahl neuer Konten: " + cn.ToString());
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                Log.Add("FEHLER: " + ex.ToString());
                MessageBox.Show("Beim Abruf der Konten ist folgender Fehler aufgetreten:\n" + ex.ToString());
                return false;
            }
        }
        #endregion

        #region HPD

        /// <summary>
        /// Fetches bank parameters with HPD and returns true when any data came back. The received
        /// data is logged.
        /// </summary>
        public static bool EbicsSendHPD(int BankID, EbicsContact contact, IEbicsSecurityMedium secMedium)
        {
            // The order is created before the try, so it exists for the whole method.
            var aOrder = new EbicsOrder();
            try
            {
                var aTransport = new EbicsTransportWin32();
                Log.Add(" HPD (BPD) holen - start");
                aOrder.Upload = false;
                aOrder.OrderAttribute = "DZHNN";
                aOrder.OrderType = "HPD";
                // HPD is sent without order parameters.
                aOrder.OrderParams = null;
                var result = EbicsErrorClass.Unspecified;

                Log.ShowStatus("Bankparameter holen");
                Log.Add("Bankparameter holen (HPD)");
                result = contact.Send(aOrder, secMedium, aTransport);
                clsResult.EbicsShowResults(aOrder);
                // A null OrderData throws here and ends in the catch, which logs and returns false
                // without a message box.
                if (aOrder.OrderData.Length > 0)
                {
                    Log.Add("erfolgreich");
                    Log.AddEbics("Empfangen", aOrder.OrderData.ToString());
                    XmlDocument XmlBpd = EbicsUtil.DataToXml(aOrder.OrderData);
                    Log.Add("Parameter:" + aOrder.OrderData.ToString());
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                Log.Add("FEHLER: " + ex.ToString());
                return false;
            }
        }

        #endregion //HPD

        #region PTK
        /// <summary>
        /// Mitteilung des Instituts an den Kunden
        /// </summary>
        /// <param name="BankID"></param>
        public static bool ProtokollSynchron(int BankID)
        {
            // Only BankID is set on the bank object before the contact and the medium are read
            // from it.
            clsBankDaten Bank = new clsBankDaten();
            Bank.BankID = BankID;

            Log.Add("Kontakt lesen und setzen");
            EbicsContact contact = clsEbics.EbicsLeseKontakt(Bank);
            if (contact == null)
                return false;
            IEbicsSecurityMedium secMedium = clsEbics.EbicsGetSecMedium(contact, Bank);
            if (secMedium == null)
            {
                Log.Add("  secMedium == null: EXIT");
                return false;
            }
            // The contact and the medium obtained here go straight to EbicsSendPTK, which runs the
            // protocol download.
            return clsEbicsSend.EbicsSendPTK(BankID, contact, secMedium);
        }

        /// <summary>
        /// Downloads the customer protocol (PTK) for a date range and passes the entries to
        /// clsResult.ProtokollResult.
        /// </summary>
        public static bool EbicsSendPTK(int BankID, EbicsContact contact, IEbicsSecurityMedium secMedium)
        {
            try
            {
                Log.ShowStatus("EBICS-Protokoll abrufen");
                Log.Add("Protokoll holen (PTK)");

                // The default range covers the last 14 days up to today.
                DateTime DateFrom = DateTime.Today.AddDays(-14);
                DateTime DateTo = DateTime.Today;

                // Only an 8-character value in Global.ProtokollVonDatum replaces the default
                // start. A null value, or one with any other length, leaves the 14-day default in
                // place. The end date follows the same rule.
                if (Global.ProtokollVonDatum != null && Global.ProtokollVonDatum.Length == 8)
                {
                    DateFrom = MibelixProcs.ConvHbci2Date(Global.ProtokollVonDatum);
                }
                if (Global.ProtokollBisDatum != null && Global.ProtokollBisDatum.Length == 8)
                {
                    DateTo = MibelixProcs.ConvHbci2Date(Global.ProtokollBisDatum);
                }
                Log.Add(" von " + DateFrom.ToShortDateString());
                Log.Add(" bis " + DateTo.ToShortDateString());

                EbicsOrderPTK aOrder = new EbicsOrderPTK(DateFrom, DateTo);

                EbicsErrorClass result = EbicsErrorClass.Unspecified;
                EbicsTransportWin32 aTransport = new EbicsTransportWin32();
                result = contact.Send(aOrder, secMedium, aTransport);

                // The bank's answer is shown only when the order did not succeed, so a successful
                // download shows no dialog here.
                if (!aOrder.Success)
                {
                    clsResult.EbicsShowResults(aOrder);
                }

                // Both null and zero-length data return false without calling ProtokollResult.
                if (aOrder.OrderData != null && aOrder.OrderData.Length > 0)
                {
                    Log.Add("erfolgreich");
                    Log.AddEbics("Empfangen", aOrder.OrderData.ToString());
                    clsResult.ProtokollResult(aOrder.ProtocolEntries, aOrder.OrderData);
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.Add("FEHLER: " + ex.ToString());
                MessageBox.Show("FEHLER: " + ex.ToString(), "EBICS-Protokoll abrufen");
                return false;
            }
        }
        #endregion //PTK

        #region HTD
        /// <summary>
        /// Fetches participant data (HTD). The response is stored through SaveKontenToDB, the same
        /// path the HKD fetch uses for accounts.
        /// </summary>
        public static bool EbicsSendHTD(int BankID, EbicsContact contact, IEbicsSecurityMedium secMedium)
        {
            try
            {
                Log.ShowStatus("Teilnehmerdaten abrufen");

                EbicsOrderHTD aOrder = new EbicsOrderHTD();
                // Like the HKD fetch, this method uses EbicsTransport instead of
                // EbicsTransportWin32.
                EbicsTransport aTransport = new EbicsTransport();

                aOrder.Upload = false;

                EbicsStandardOrderParams aOrderParams = new EbicsStandardOrderParams();
                aOrder.OrderParams = aOrderParams;

                Log.Add("Teilnehmerdaten abrufen (HTD)");

                Log.Add("  Execute Transaction");
                EbicsTransaction aTransaction = null;
                // Transaction errors are logged with both trace texts, and execution continues to
                // the result handling.
                try
                {
                    aTransaction = new EbicsTransaction(contact, aOrder, secMedium.GetSecurityOperations(contact));
                    aTransaction.Execute(aTransport);
                    Log.Add("Trace:");
                    Log.Add(aTransaction.TraceText);
                }
                catch (Exception ex)
                {
                    Log.Add("FEHLER: " + ex.ToString());
                    Log.Add("Trace:");
                    if (aTransaction != null)
                    {
                        Log.Add(aTransaction.TraceText);
                    }
                    if (aOrder != null)
                    {
                        Log.Add(aOrder.TransactionTraceText);
                    }
                }
                Log.Add("  Log.AddEbics");
                try
                {
                    if (aOrder.OrderData != null)
                        if (!string.IsNullOrEmpty(aOrder.OrderData.ToString()))
                        {
                            Log.AddEbics("Empfangen", aOrder.OrderData.ToString());
                        }

                }
                catch (Exception ex)
                {
                    Log.Add("Fehler: " + ex.ToString());
                }
                Log.Add("  EbicsShowResults");
                clsResult.EbicsShowResults(aOrder);

                // A null OrderData throws here. The outer catch logs the error and shows it to the
                // user.
                if (aOrder.OrderData.Length > 0)
                {
                    Log.Add("erfolgreich");

                    XmlDocument XmlBpd = EbicsUtil.DataToXml(aOrder.OrderData);
                    Log.Add("Neue Konten in Datenbank schreiben");
                    // The returned count is the number of new accounts written. Zero still returns
                    // true because data was received.
                    int cn = clsEbics.SaveKontenToDB(XmlBpd, BankID, contact);
                    Log.Add("Anzahl neuer Konten: " + cn.ToString());
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.Add("FEHLER: " + ex.ToString());
                MessageBox.Show("Beim Abruf der Teilnehmerdaten ist folgender Fehler aufgetreten:\n" + ex.ToString());
                return false;
            }
        }
        #endregion

        #region HAC

        /// <summary>
        /// Downloads the HAC customer protocol for a date range and passes the entries to
        /// ProtokollResult, using the same date rules as EbicsSendPTK.
        /// </summary>
        public static bool EbicsSendHAC(int BankID, EbicsContact contact, IEbicsSecurityMedium secMedium)
        {
            try
            {
                Log.ShowStatus("EBICS-Protokoll abrufen");
                Log.Add("Protokoll holen (HAC)");


                DateTime DateFrom = DateTime.Today.AddDays(-14);
                DateTime DateTo = DateTime.Today;

                // As in EbicsSendPTK, only 8-character values in the global protocol dates
                // override the default range of the last 14 days up to today.
                if (Global.ProtokollVonDatum != null && Global.ProtokollVonDatum.Length == 8)
                {
                    DateFrom = MibelixProcs.ConvHbci2Date(Global.ProtokollVonDatum);
                }
                if (Global.ProtokollBisDatum != null && Global.ProtokollBisDatum.Length == 8)
                {
                    DateTo = MibelixProcs.ConvHbci2Date(Global.ProtokollBisDatum);
                }
                Log.Add(" von " + DateFrom.ToShortDateString());
                Log.Add(" bis " + DateTo.ToShortDateString());


                EbicsOrderHAC aOrder = new EbicsOrderHAC(DateFrom, DateTo);
                EbicsErrorClass result = EbicsErrorClass.Unspecified;
                EbicsTransportWin32 aTransport = new EbicsTransportWin32();

                result = contact.Send(aOrder, secMedium, aTransport);

                // The bank's answer is shown only when the order did not succeed.
                if (!aOrder.Success)
                {
                    clsResult.EbicsShowResults(aOrder);
                }

                // Unlike EbicsSendPTK, this check has no null guard, so a missing buffer ends in
                // the catch block and its error message.
                if (aOrder.OrderData.Length > 0)
                {
                    Log.Add("erfolgreich");
                    Log.AddEbics("Empfangen", aOrder.OrderData.ToString());
                    clsResult.ProtokollResult(aOrder.ProtocolEntries, aOrder.OrderData);
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                Log.Add("FEHLER: " + ex.ToString());
                MessageBox.Show("FEHLER: " + ex.ToString(), "EBICS-Protokoll abrufen");
                return false;
            }
        }
        #endregion HAC

        #region HKEK
        /// <summary>
        /// Uploads a foreign transfer. The stored Memo text is the order file, and the status is
        /// recorded through EbicsResults.
        /// </summary>
        private static bool EbicsSendAZV(RecordSet rs, EbicsContact contact, KontoDaten Konto, IEbicsSecurityMedium secMedium, string Auftrag)
        {
            try
            {
                var AuftragID = rs.GetLong("ID");
                Log.ShowStatus(Auftrag);
                var memo = rs.GetValue("Memo");
                Log.AddEbics("Auftrag", memo);
                var encoding = new ASCIIEncoding();
                // ASCIIEncoding replaces every non-ASCII character in the memo with '?' before the
                // bytes are sent.
                EbicsOrderAZV aOrder = new EbicsOrderAZV(encoding.GetBytes(memo));
                // When account flag bit 2048 is set, the order uses DZHNN, which the log describes
                // as transport signature only. Otherwise it uses OZHNN, an order with a signature.
                if ((Konto.KontoFlags & 2048) == 2048)
                {
                    aOrder.OrderAttribute = "DZHNN";
                    Log.Add("  nur Transportunterschrift");
                }
                else
                {
                    aOrder.OrderAttribute = "OZHNN";
                    Log.Add("  Auftrag mit Unterschrift");
                }

                EbicsErrorClass result = EbicsErrorClass.Unspecified;
                EbicsTransportWin32 aTransport = new EbicsTransportWin32();
                // With SendSim set, nothing is sent, but EbicsResults still runs on the unsent
                // order, so a status is written for the row.
                if (Global.SendSim)
                    Log.Add("--->  SendSim - AZV wird nicht versendet! <----");
                else
                    result = contact.Send(aOrder, secMedium, aTransport);
                bool ResultOK = clsResult.EbicsResults(AuftragID, aOrder, false, false);
                return ResultOK;
            }
            catch (Exception ex)
            {
                Log.Add("FEHLER: " + ex.ToString());
                return false;
            }
        }
        #endregion

        #region HKCCM
        /// <summary>
        /// Sends a bulk SEPA order. The XML is generated from the stored bulk batch (SammelID). The
        /// HBCI code is mapped to CCT, CDB, CD1, CDD or CIP. When Global.SendSim is set, nothing
        /// is transmitted, but a status is still recorded.
        /// </summary>
        private static bool EbicsSendSEPASammel(RecordSet rs, EbicsContact contact, KontoDaten Konto, IEbicsSecurityMedium secMedium, string Auftrag, string Kennung)
        {
            // The order is created before the try so the catch block can log its transaction
            // trace.
            EbicsOrder aOrder = new EbicsOrder();
            try
            {
                int iAuftragID = rs.GetLong("ID");
                int iSammelID = rs.GetLong("SammelID");
                // allowInitHistoric stays true for credit transfers and instant payments. The
                // direct-debit codes below set it to false, and the flag is passed to
                // EbicsResults.
                bool allowInitHistoric = true;
                Log.ShowStatus(Auftrag);

                // The batch XML is generated from the batch referenced by SammelID, using the same
                // HBCI code for its format.
                string xml = clsSepa.GeneriereSepaXmlSammel(Konto, iSammelID, Kennung);
                Log.AddEbics("Auftrag", xml);
                // If the XML is empty, the method returns false without sending or recording a
                // status, and it logs the parser's log to explain why.
                if (string.IsNullOrEmpty(xml))
                {
                    Log.Add("XML leer - Auftrag wird nicht versendet - Exit");
                    Log.Add("Parser.Log:");
                    Log.Add(Logger.Log);
                    return false;
                }

                var encoding = new ASCIIEncoding();
                EbicsDataBuffer d = new EbicsDataBuffer(encoding.GetBytes(xml));
                // A code missing from this switch leaves OrderType unset. Every code routed here
                // by EbicsSendOrders has a case.
                switch (Kennung)
                {
                    case "HKCCM":
                        aOrder.OrderType = "CCT";
                        break;
                    case "HKCME":
                        aOrder.OrderType = "CCT";
                        break;
                    case "HKBME":
                        aOrder.OrderType = "CDB";
                        allowInitHistoric = false;
                        break;
                    case "HKDMC":
                        aOrder.OrderType = "CD1";
                        allowInitHistoric = false;
                        break;
                    case "HKDME":
                        aOrder.OrderType = "CDD";
                        allowInitHistoric = false;
                        break;
                    case "HKIPM":
                        aOrder.OrderType = "CIP";
                        break;
                }
                Log.Add("  Sende EBICS-Kennung " + aOrder.OrderType);
                aOrder.OrderData = d;
                // These uploads carry order data, unlike the download orders in this file.
                aOrder.Upload = true;
                aOrder.OrderParams = new EbicsStandardOrderParams();
                // Account flag bit 2048 switches between DZHNN and OZHNN, as in EbicsSendAZV.
                if ((Konto.KontoFlags & 2048) == 2048)
                {
                    aOrder.OrderAttribute = "DZHNN";
                    Log.Add("  nur Transportunterschrift");
                }
                else
                {
                    aOrder.OrderAttribute = "OZHNN";
                    Log.Add("  Auftrag mit Unterschrift");
                }

                EbicsErrorClass result = EbicsErrorClass.Unspecified;
                EbicsTransportWin32 aTransport = new EbicsTransportWin32();
                // The else branch is the whole try/catch block that follows. In simulation mode,
                // neither the send nor its error dialog happens.
                if (Global.SendSim)
                    Log.Add("--->  SendSim - Sammelauftrag wird nicht versendet! <----");
                else
                try
                {
                    result = contact.Send(aOrder, secMedium, aTransport);
                }
                catch (Exception ex)
                {
                    // A send exception is shown and logged, but the status is still evaluated
                    // below from whatever state the order reached.
                    MessageBox.Show("Fehler beim Senden eines Sammelauftrags:" + Environment.NewLine + ex.Message, "Fehler beim Senden", 
                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    Log.Add("FEHLER: " + ex.ToString());
                }
                // EbicsResults records the status for the order row. A true result is what allows
                // the batch post-processing below.
                bool ret = clsResult.EbicsResults(iAuftragID, aOrder, true, allowInitHistoric);
                if (ret)
                {
                    Log.Add("AuftrID = " + iAuftragID.ToString() + "  SammelID = " + iSammelID.ToString());
                    // SammelNachSend runs only after a successful result, so a failed batch stays
                    // as it was for another attempt.
                    clsSammel.SammelNachSend(iSammelID);
                }

                return ret;
            }
            catch (Exception ex)
            {
                Log.Add("FEHLER: " + ex.ToString());
                Log.Add("-------Trace Order by Error--------");
                // The trace can be null when the failure happened before any transaction ran, so
                // both cases are logged differently.
                if (aOrder == null || aOrder.TransactionTraceText == null)
                {
                    Log.Add("Order oder Trace leer");
                }
                else
                {
                    Log.Add(aOrder.TransactionTraceText);
                }
                return false;
            }
        }
        #endregion

        #region HKCCS
        /// <summary>
        /// Sends a single SEPA order whose XML is built from the current row. The flow matches
        /// EbicsSendSEPASammel, but without batch post-processing.
        /// </summary>
        private static bool EbicsSendSEPASingle(RecordSet rs, EbicsContact contact, KontoDaten Konto, IEbicsSecurityMedium secMedium, string Auftrag, string Kennung)
        {
            EbicsOrder aOrder = new EbicsOrder();
            try
            {
                bool allowInitHistoric = true;
                int iAuftragID = rs.GetLong("ID");
                Log.ShowStatus(Auftrag);

                // The XML comes from the row itself, not from a batch, and its format follows the
                // HBCI code.
                string xml = clsSepa.GeneriereSepaXmlEinzel(Konto, rs, Kennung);
                Log.AddEbics("Auftrag", xml);
                // Empty XML means nothing is sent and the row keeps its status. The parser log is
                // written for diagnosis.
                if (string.IsNullOrEmpty(xml))
                {
                    Log.Add("XML leer - Auftrag wird nicht versendet");
                    Log.Add("Parser.Log:");
                    Log.Add(Logger.Log);
                    return false;
                }

                var encoding = new ASCIIEncoding();
                EbicsDataBuffer d = new EbicsDataBuffer(encoding.GetBytes(xml));
                // HKCCS and HKCSE both become CCT, and HKIPZ becomes CIP. HKDSC and HKDSE become
                // CD1 and CDD and disable the historic-init flag.
                switch (Kennung)
                {
                    case "HKCCS":
                        aOrder.OrderType = "CCT";
                        break;
                    case "HKCSE":
                        aOrder.OrderType = "CCT";
                        break;
                    case "HKDSC":
                        aOrder.OrderType = "CD1";
                        allowInitHistoric = false;
                        break;
                    case "HKDSE":
                        aOrder.OrderType = "CDD";
                        allowInitHistoric = false;
                        break;
                    case "HKIPZ":
                        aOrder.OrderType = "CIP";
                        break;
                }
                Log.Add("  Sende EBICS-Kennung " + aOrder.OrderType);
                aOrder.OrderData = d;
                aOrder.Upload = true;
                aOrder.OrderParams = new EbicsStandardOrderParams();
                if ((Konto.KontoFlags & 2048) == 2048)
                {
                    aOrder.OrderAttribute = "DZHNN";
                    Log.Add("  nur Transportunterschrift");
                }
                else
                {
                    aOrder.OrderAttribute = "OZHNN";
                    Log.Add("  Auftrag mit Unterschrift");
                }

                EbicsErrorClass result = EbicsErrorClass.Unspecified;
                EbicsTransportWin32 aTransport = new EbicsTransportWin32();

                // In simulation mode nothing is sent, but a status is still recorded below.
                if (Global.SendSim)
                    Log.Add("--->  SendSim - Auftrag wird nicht versendet! <----");
                else
                {
                    try
                    {
                        result = contact.Send(aOrder, secMedium, aTransport);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Fehler beim Senden eines Einzelauftrags:" + Environment.NewLine + ex.Message, "Fehler beim Senden", 
                            MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        Log.Add("FEHLER: " + ex.ToString());
                    }
                }
                // The returned value is the result of recording the status. No further step
                // depends on it.
                bool ret = clsResult.EbicsResults(iAuftragID, aOrder, true, allowInitHistoric);
                return ret;
            }
            catch (Exception ex)
            {
                Log.Add("FEHLER: " + ex.ToString());
                Log.Add("-------Trace Order by Error--------");
                if (aOrder == null|| aOrder.TransactionTraceText == null)
                {
                    Log.Add("Order oder Trace leer");
                }
                else
                {
                    Log.Add(aOrder.TransactionTraceText);
                }
                return false;
            }
        }
        #endregion

        #region HKKAZ
        /// <summary>
        /// Fetches MT940 statements for the row's date range and imports them for the account.
        /// Through ref and out it returns the raw text, the recorded status, the result text and
        /// the balance flag, so EbicsSendOrders can reuse them.
        /// </summary>
        private static bool EbicsSendSTA(RecordSet rs, EbicsContact contact, KontoDaten Konto, IEbicsSecurityMedium secMedium, 
            ref string mt940, out int status, out string resultText, out bool saveSaldo)
        {
            // saveSaldo is set before the try, so the out parameter is assigned even when an
            // exception ends the method early.
            saveSaldo = false;
            try
            {
                Log.ShowStatus("Umsätze abrufen");
                EbicsOrderSTA aOrder = new EbicsOrderSTA();
                EbicsStandardOrderParams aOrderParams = new EbicsStandardOrderParams();

                var datumVon = rs.GetValue("DatumVon");
                var datumBis = rs.GetValue("DatumBis");
                Log.Add("Abruf von " + datumVon);
                Log.Add("Abruf bis " + datumBis);
                // SetDateRange turns the row's DatumVon and DatumBis into the order's date range
                // and also decides whether the balance is saved.
                aOrderParams.DateRange = clsEbics.SetDateRange(datumVon, datumBis, out saveSaldo);
                aOrder.OrderParams = aOrderParams;

                EbicsErrorClass result = EbicsErrorClass.Unspecified;

                Log.Add("  Erzeuge Transaction");
                EbicsTransaction aTransaction = new EbicsTransaction(contact, aOrder, secMedium.GetSecurityOperations(contact));
                aTransaction.Product = "MIBELIX-BanCo " + Application.ProductVersion;
                aTransaction.ProductInstituteID = "MIBELIX-BanCo";
                Log.Add("  Execute Transaction");

                // Transport errors are logged with both trace texts, and execution continues so a
                // status is still recorded for the row.
                try
                {
                    EbicsTransportWin32 aTransport = new EbicsTransportWin32();
                    result = aTransaction.Execute(aTransport);
                }
                catch (Exception ex)
                {
                    Log.Add("FEHLER: " + ex.ToString());
                    Log.Add("Trace:");
                    if (aTransaction != null)
                    {
                        Log.Add(aTransaction.TraceText);
                    }
                    if (aOrder != null)
                    {
                        Log.Add(aOrder.TransactionTraceText);
                    }
                }
                Log.ShowProgress("Antwort auswerten");

                if (aOrder.OrderData != null)
                {
                    if (aOrder.OrderData.Length > 0)
                    {
                        if (Global.DebugLog)
                        {
                            Log.AddEbics("Empfangen", aOrder.OrderData.ToString());
                        }
                        Log.ShowProgress("Abruf erfolgreich");
                        if (Global.ExtendedLog)
                        {
                            // ReSharper disable once EmptyGeneralCatchClause
                            try
                            {
                                Log.Add("Order-Data:" + aOrder.OrderData.ToString());
                            }
                            catch
                            {
                            }
                        }
                        EbicsDataBuffer eorder = aOrder.OrderData;
                        // mt940 is overwritten only when data arrived. Otherwise it keeps the
                        // caller's value.
                        mt940 = eorder.ToString();

                        // Here the per-access flag is passed as false. The reuse path in
                        // EbicsSendOrders passes the real option value instead.
                        clsResult.EbicsResultSTA(mt940, Konto, false, saveSaldo);
                    }
                }

                // This EbicsResults overload also returns the status and text that EbicsSendOrders
                // copies to later HKKAZ rows.
                return clsResult.EbicsResults(rs.GetLong("ID"), aOrder, out status, out resultText, false, false);
            }
            catch (Exception ex)
            {
                Log.Add("FEHLER: " + ex.ToString());
                MessageBox.Show("Beim Abruf der Umsätze ist folgender Fehler aufgetreten:\n" + ex.ToString());
                // On an exception, status 3 and an empty text are returned. These are the values
                // later HKKAZ rows would copy if KAZAbgerufen were true, but a false return
                // prevents that reuse.
                status = 3;
                resultText = "";
                return false;
            }
        }
        #endregion

        #region HKVMK
        /// <summary>
        /// Fetches pending items (VMK) for an account without a date range and passes the
        /// MT940-style text to EbicsResultVMK.
        /// </summary>
        private static bool EbicsSendVMK(EbicsContact contact, KontoDaten Konto, IEbicsSecurityMedium secMedium)
        {
            try
            {
                Log.ShowStatus("Vormerkposten abrufen");
                EbicsOrderVMK aOrder = new EbicsOrderVMK();
                EbicsStandardOrderParams aOrderParams = new EbicsStandardOrderParams();
                aOrder.OrderParams = aOrderParams;
                EbicsErrorClass result = EbicsErrorClass.Unspecified;

                // The transaction is built like the STA fetch, with the same product
                // identification.
                EbicsTransaction aTransaction = new EbicsTransaction(contact, aOrder, secMedium.GetSecurityOperations(contact));
                aTransaction.Product = "MIBELIX-BanCo " + Application.ProductVersion;
                aTransaction.ProductInstituteID = "MIBELIX-BanCo";
                Log.Add("  Execute Transaction");

                try
                {
                    EbicsTransportWin32 aTransport = new EbicsTransportWin32();
                    result = aTransaction.Execute(aTransport);
                }
                catch (Exception ex)
                {
                    Log.Add("FEHLER: " + ex.ToString());
                }
                Log.ShowProgress("Antwort auswerten");

                if (aOrder.OrderData != null)
                {
                    if (aOrder.OrderData.Length > 0)
                    {
                        if (Global.DebugLog)
                        {
                            Log.AddEbics("Empfangen", aOrder.OrderData.ToString());
                        }
                        Log.ShowProgress("Abruf erfolgreich");
                        if (Global.ExtendedLog)
                        {
                            // ReSharper disable once EmptyGeneralCatchClause
                            try
                            {
                                Log.Add("Order-Data:" + aOrder.OrderData.ToString());
                            }
                            catch
                            {
                            }
                        }
                        EbicsDataBuffer eorder = aOrder.OrderData;
                        var mt940 = eorder.ToString();

                        clsResult.EbicsResultVMK(mt940, Konto);
                    }
                }

                // The ID 0 is passed because this fetch is not tied to a row of the Aufträge
                // table.
                return clsResult.EbicsResults(0, aOrder, false, false);
            }
            catch (Exception ex)
            {
                Log.Add("FEHLER: " + ex.ToString());
                MessageBox.Show("Beim Abruf der Umsätze ist folgender Fehler aufgetreten:\n" + ex.ToString());
                return false;
            }
        }
        #endregion

        #region HKC53
        /// <summary>
        /// Fetches CAMT statements (C53) for the row's date range. All CAMT documents of the
        /// response are joined into one string for EbicsResultCamtUms.
        /// </summary>
        private static bool EbicsSendC53(RecordSet rs, EbicsContact contact, KontoDaten Konto, IEbicsSecurityMedium secMedium)
        {
            try
            {
                Log.ShowStatus("Umsätze im CAMT-Format abrufen");
                EbicsOrderC53 aOrder = new EbicsOrderC53();
                EbicsStandardOrderParams aOrderParams = new EbicsStandardOrderParams();

                var datumVon = rs.GetValue("DatumVon");
                var datumBis = rs.GetValue("DatumBis");
                Log.Add("Abruf von " + datumVon);
                Log.Add("Abruf bis " + datumBis);

                bool saveSaldo;
                // saveSaldo from SetDateRange is passed on to the CAMT import below.
                aOrderParams.DateRange = clsEbics.SetDateRange(datumVon, datumBis, out saveSaldo);

                aOrder.OrderParams = aOrderParams;
                EbicsErrorClass result = EbicsErrorClass.Unspecified;

                Log.Add("  Erzeuge Transaction");
                EbicsTransaction aTransaction = new EbicsTransaction(contact, aOrder, secMedium.GetSecurityOperations(contact));
                aTransaction.Product = "MIBELIX-BanCo " + Application.ProductVersion;
                aTransaction.ProductInstituteID = "MIBELIX-BanCo";
                Log.Add("  Execute Transaction");

                // Transport errors are only logged. The status is still recorded at the end of the
                // method.
                try
                {
                    EbicsTransportWin32 aTransport = new EbicsTransportWin32();
                    result = aTransaction.Execute(aTransport);
                }
                catch (Exception ex)
                {
                    Log.Add("FEHLER: " + ex.ToString());
                }

                Log.ShowProgress("Antwort auswerten");
                if (aOrder.OrderData != null)
                {
                    if (aOrder.OrderData.Length > 0)
                    {
                        if (Global.DebugLog)
                        {
                            Log.AddEbics("Empfangen", aOrder.OrderData.ToString());
                        }
                        Log.ShowProgress("Abruf erfolgreich");
                        if (Global.ExtendedLog)
                        {
                            try
                            {
                                Log.Add("");
                                Log.Add("Order-Data:" + aOrder.OrderData.ToString());
                                Log.Add("");
                            }
                            catch
                            {
                            }
                        }
                        StringBuilder sb = new StringBuilder();
                        Log.Add("Anzahl CamtDocuments:" + aOrder.CamtDocuments.Count().ToString());
                        // The response can hold several CAMT files. Each file is logged with its
                        // name, length and first 40 characters before it is appended.
                        foreach (EbicsOrderCamtDocument aOrderCamtDocument in aOrder.CamtDocuments)
                        {
                            Log.Add("   Filename:  " + aOrderCamtDocument.FileName);
                            Log.Add("     FileLength:" + aOrderCamtDocument.FileData.Length.ToString());
                            // Encoding.Default decodes the bytes, so the resulting text depends on
                            // the runtime's default encoding.
                            var camt = System.Text.Encoding.Default.GetString(aOrderCamtDocument.FileData);
                            Log.Add("     FileData: " + MibelixProcs.Left(camt, 40));
                            sb.Append(camt);
                        }
                        Log.Add("CAMT Gesamt Länge = " + sb.Length.ToString());
                        // An empty join is logged but still passed to the importer below.
                        if (sb.Length == 0)
                        {
                            Log.Add("CAMT leer");
                        }
                        else
                        {

                            // Extended logging writes the complete CAMT text. Otherwise only the
                            // first 80 characters are logged.
                            if (Global.ExtendedLog)
                            {
                                Log.Add("Kompletter CAMT-String :");
                                Log.Add(sb.ToString());
                            }
                            else
                            {
                                Log.Add("CAMT : " + MibelixProcs.Left(sb.ToString(), 80));
                            }

                        }

                        clsResult.EbicsResultCamtUms(sb.ToString(), Konto, saveSaldo);
                    }
                }

                // The row status is recorded from the order's outcome, even when no CAMT data
                // arrived.
                return clsResult.EbicsResults(rs.GetLong("ID"), aOrder, false, false);
            }
            catch (Exception ex)
            {
                Log.Add("FEHLER: " + ex.ToString());
                MessageBox.Show("Beim Abruf der CAMT-Umsätze ist folgender Fehler aufgetreten:\n" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Fetches pending CAMT items (C52) with no date range. It joins the documents the same way
        /// as EbicsSendC53 and imports them with EbicsResultC52.
        /// </summary>
        private static bool EbicsSendC52(EbicsContact contact, KontoDaten Konto, IEbicsSecurityMedium secMedium)
        {
            try
            {
                Log.ShowStatus("Vorgemerkte Umsätze im CAMT-Format (C52) abrufen");
                EbicsOrderC52 aOrder = new EbicsOrderC52();
                EbicsStandardOrderParams aOrderParams = new EbicsStandardOrderParams();

                EbicsErrorClass result = EbicsErrorClass.Unspecified;

                Log.Add("  Erzeuge Transaction");
                // The order runs without order parameters assigned, unlike EbicsSendC53.
                EbicsTransaction aTransaction = new EbicsTransaction(contact, aOrder, secMedium.GetSecurityOperations(contact));
                aTransaction.Product = "MIBELIX-BanCo " + Application.ProductVersion;
                aTransaction.ProductInstituteID = "MIBELIX-BanCo";
                Log.Add("  Execute Transaction");

                try
                {
                    EbicsTransportWin32 aTransport = new EbicsTransportWin32();
                    result = aTransaction.Execute(aTransport);
                }
                catch (Exception ex)
                {
                    Log.Add("FEHLER: " + ex.ToString());
                }

                Log.ShowProgress("Antwort auswerten");
                if (aOrder.OrderData != null)
                {
                    if (aOrder.OrderData.Length > 0)
                    {
                        if (Global.DebugLog)
                        {
                            Log.AddEbics("Empfangen", aOrder.OrderData.ToString());
                        }
                        Log.ShowProgress("Abruf erfolgreich");
                        if (Global.ExtendedLog)
                        {
                            try
                            {
                                Log.Add("");
                                Log.Add("Order-Data:" + aOrder.OrderData.ToString());
                                Log.Add("");
                            }
                            catch
                            {
                            }
                        }
                        StringBuilder sb = new StringBuilder();
                        Log.Add("Anzahl CamtDocuments:" + aOrder.CamtDocuments.Count().ToString());
                        // Each document is decoded with the default encoding and appended in the
                        // order the response lists them.
                        foreach (EbicsOrderCamtDocument aOrderCamtDocument in aOrder.CamtDocuments)
                        {
                            Log.Add("   Filename:  " + aOrderCamtDocument.FileName);
                            Log.Add("     FileLength:" + aOrderCamtDocument.FileData.Length.ToString());
                            var camt = System.Text.Encoding.Default.GetString(aOrderCamtDocument.FileData);
                            Log.Add("     FileData: " + MibelixProcs.Left(camt, 40));
                            sb.Append(camt);
                        }
                        Log.Add("CAMT Gesamt Länge = " + sb.Length.ToString());
                        if (sb.Length == 0)
                        {
                            Log.Add("CAMT leer");
                        }
                        else
                        {

                            if (Global.ExtendedLog)
                            {
                                Log.Add("Kompletter CAMT-String :");
                                Log.Add(sb.ToString());
                            }
                            else
                            {
                                Log.Add("CAMT : " + MibelixProcs.Left(sb.ToString(), 80));
                            }

                        }

                        clsResult.EbicsResultC52(sb.ToString(), Konto);
                    }
                }

                // The ID 0 is passed because this fetch has no row in the Aufträge table.
                return clsResult.EbicsResults(0, aOrder, false, false);
            }
            catch (Exception ex)
            {
                Log.Add("FEHLER: " + ex.ToString());
                MessageBox.Show("Beim Abruf der CAMT-Umsätze ist folgender Fehler aufgetreten:\n" + ex.ToString());
                return false;
            }
        }
        #endregion

        #region SendHVS
        /// <summary>
        /// Overload that opens the contact and medium for BankID itself and then sends HVS for the
        /// given details.
        /// </summary>
        private static bool SendHVS(int BankID, EbicsOrderDetails details)
        {
            // If global initialization fails, the method returns false before any bank data is
            // read.
            if (!Global.Init())
                return false;

            Log.ShowAktion("Order stornieren: " + details.OrderID);

            clsBankDaten Bank = new clsBankDaten();
            Bank.BankID = BankID;

            Log.Add("Kontakt lesen und setzen");
            EbicsContact contact = clsEbics.EbicsLeseKontakt(Bank);
            if (contact == null)
                return false;

            IEbicsSecurityMedium secMedium = clsEbics.EbicsGetSecMedium(contact, Bank);
            if (secMedium == null)
            {
                Log.Add("  secMedium == null: EXIT");
                return false;
            }
            // The overload that takes a contact does the sending and the success check.
            bool ret = clsEbicsSend.SendHVS(BankID, contact, secMedium, details);
            return ret;
        }
        #endregion SendHVS

        #region SendHVT
        /// <summary>
        /// Fetches the HVT list and returns its order infos. It returns null when no data came back
        /// or an exception occurred.
        /// </summary>
        public static EbicsOrderInfo[] SendHVTWithVop(int BankID, EbicsContact contact, IEbicsSecurityMedium secMedium)
        {
            try
            {
                EbicsOrderHVT aOrder = new EbicsOrderHVT();
                EbicsErrorClass result = EbicsErrorClass.Unspecified;
                EbicsTransportWin32 aTransport = new EbicsTransportWin32();
                result = contact.Send(aOrder, secMedium, aTransport);

                ShowResults(aOrder);

                if (aOrder.OrderData != null)
                {
                    Log.Add("erfolgreich");
                    Log.AddEbics("Empfangen", aOrder.OrderData.ToString());
                    // The response must be processed with the contact's EBICS version before
                    // ResponseOrderData can be read.
                    aOrder.ProcessResponseOrderData(contact.Version);
                    EbicsHVTResponseOrderData resultData = aOrder.ResponseOrderData;
                    foreach (EbicsOrderInfo x in resultData.OrderInfos)
                    {
                        Log.Add(x.ToString());
                    }
                    // The caller's medium is released only on this success path, before the infos
                    // are returned.
                    secMedium.Release();
                    return resultData.OrderInfos;
                }
            }
            catch (Exception ex)
            {
                Log.Add("FEHLER: " + ex.ToString());
            }

            return null;
        }
        #endregion //SendHVT
        #region SendHVU
        /// <summary>
        /// Opens contact and medium for BankID, sends HVU and shows the returned order details in
        /// frmBestandOrder when there are any.
        /// </summary>
        public static bool SendHVU(int BankID)
        {
            bool bRet = false;
            clsBankDaten Bank = new clsBankDaten();
            Bank.BankID = BankID;

            Log.Add("Kontakt lesen und setzen");
            EbicsContact contact = clsEbics.EbicsLeseKontakt(Bank);
            if (contact == null)
                return false;

            IEbicsSecurityMedium secMedium = clsEbics.EbicsGetSecMedium(contact, Bank);
            if (secMedium == null)
            {
                Log.Add("  secMedium == null: EXIT");
                return false;
            }
            try
            {
                EbicsOrderHVU aOrder = new EbicsOrderHVU();
                EbicsErrorClass result = EbicsErrorClass.Unspecified;
                EbicsTransportWin32 aTransport = new EbicsTransportWin32();
                result = contact.Send(aOrder, secMedium, aTransport);

                // The bank's answer is shown before the data check, so failures are visible to the
                // user.
                ShowResults(aOrder);

                if (aOrder.OrderData != null)
                {
                    Log.Add("erfolgreich");
                    Log.AddEbics("Empfangen", aOrder.OrderData.ToString());
                    aOrder.ProcessResponseOrderData(contact.Version);
                    EbicsOrderDetails[] details = aOrder.ResponseOrderDetails;
                    foreach (EbicsOrderDetails x in details)
                    {
                        Log.Add(x.ToString());
                    }

                    // The dialog opens only for a non-empty list. An empty list still counts as
                    // success.
                    if (details.Length > 0)
                    {
                        frmBestandOrder frm = new frmBestandOrder(BankID, contact, secMedium, details);
                        frm.ShowDialog();
                    }
                    bRet = true;
                }
            }
            catch (Exception ex)
            {
                Log.Add("FEHLER: " + ex.ToString());
                // An exception returns false directly. The release below runs only when the try
                // block completes.
                return false;
            }
            secMedium.Release();
            return bRet;
        }

        #endregion //SendHVU

        #region SendHVZ
        /// <summary>
        /// Fetches the HVZ list for BankID into the shared clsEbics.SignOrders, which other code
        /// can read after this call.
        /// </summary>
        public static bool SendHVZ(int BankID)
        {
            if (!Global.Init())
                return false;

            clsBankDaten Bank = new clsBankDaten();
            Bank.BankID = BankID;

            Log.Add("Kontakt lesen und setzen");
            EbicsContact contact = clsEbics.EbicsLeseKontakt(Bank);
            if (contact == null)
                return false;

            IEbicsSecurityMedium secMedium = clsEbics.EbicsGetSecMedium(contact, Bank);
            if (secMedium == null)
            {
                Log.Add("  secMedium == null: EXIT");
                return false;
            }

            // SignOrders is overwritten on every call, and set to null when the fetch fails.
            clsEbics.SignOrders = clsEbicsSend.SendHVZ(BankID, contact, secMedium);

            secMedium.Release();
            // True means a list was returned, even an empty one.
            return clsEbics.SignOrders != null;
        }
        #endregion //SendHVZ

        #region Bankschlüssel holen
        /// <summary>
        /// Downloads the bank's public keys. If both keys are present and accepted, it saves the
        /// contact and returns true only when the saved contact keeps the same BankID.
        /// </summary>
        public static bool GetBankKeys(int BankID, EbicsContact contact, IEbicsSecurityMedium secMedium)
        {
            try
            {
                Log.ShowProgress("Öffentliche Bankschlüssel holen");
                Log.Add("  EbicsSendSyncBankKeys");
                EbicsOrderHPB aOrder = new EbicsOrderHPB();
                Log.Add("    Send");
                EbicsTransportWin32 aTransport = new EbicsTransportWin32();
                // The HPB order is sent first, and then DownloadBankKeys returns the order whose
                // keys and codes are checked below.
                contact.Send(aOrder, secMedium, aTransport);
                aOrder = contact.DownloadBankKeys(secMedium, aTransport);
                Log.Add("Trace:");
                Log.Add(aOrder.TransactionTraceText);
                if (aOrder != null)
                    Log.Add("    aHPB.Success = " + aOrder.Success.ToString());
                // Acceptance needs a successful order with both the authentication key and the
                // encryption key present.
                if (aOrder != null && aOrder.Success && aOrder.AuthenticationPubKeyInfo != null && aOrder.EncryptionPubKeyInfo != null)
                {
                    Log.Add("    AcceptBankKeys");
                    if (EbicsAdmin.AcceptBankKeys(contact, aOrder.AuthenticationPubKeyInfo, aOrder.EncryptionPubKeyInfo))
                    {
                        Log.ShowProgress("erfolgreich");
                        Log.Add("  SaveContactToDB");
                        // EbicsSaveContactToDB returns the bank ID under which the contact was
                        // saved. A different ID makes the method return false even though the keys
                        // were accepted.
                        int newBankID = clsDb.EbicsSaveContactToDB(contact);
                        if (BankID == newBankID)
                        {
                            Log.Add("  Result = success");
                            return true;
                        }
                        Log.Add("  Success, aber BankID neu: EXIT");
                        return false;
                    }
                    Log.Add("  BankKeys wurden nicht akzepiert");
                    return false;
                }

                // Return code 061001 gets its own message saying that access is not yet activated.
                // Every other code gets a general message.
                if (aOrder.TechnicalReturnCode.ReturnCode == "061001")
                {
                    MessageBox.Show("Der Zugang ist vom Institut noch nicht freigeschaltet", "MIBELIX-BanCo");
                }
                else
                {
                    MessageBox.Show("Beim Abruf der Bankschlüssel trat ein Fehler auf. Eventuell ist der Zugang vom Institut noch nicht freigeschaltet.",
                        "MIBELIX-BanCo");
                }

                Log.Add("  TechnicalReturnCode: " + aOrder.TechnicalReturnCode.ToString());
                Log.Add("  BusinessReturnCode: " + aOrder.BusinessReturnCode.ToString());
                Log.Add("  BankKeys null: EXIT");
                return false;
            }
            catch (Exception ex)
            {
                // Any exception, including one from reading a missing return code, is logged and
                // shown to the user, and the method returns false.
                Log.Add("FEHLER: " + ex.ToString());
                MessageBox.Show("Beim Abruf der Bankschlüssel ist folgender Fehler aufgetreten:\n" + ex.ToString());
                return false;
            }
        }
        #endregion Bankschlüssel holen
    }
}
