/*
 * Evaluates a bank dialog's answers after sending and writes the results into the local database
 * and log. AntwortAuswerten walks the dialog's orders and hands each one to AuftragAuswerten.
 * AuftragAuswerten picks a handler by the order's Kennung: balances, statements, depot data,
 * standing and scheduled orders, open items or batch orders. It then calls LeseRueckmeldungen to
 * store the order's status and messages. One Aufträge recordset is shared by all these calls, and
 * handlers work on the row AuftragAuswerten positioned. Totals in Global.GesamtAuftr and
 * Global.GesamtSuccess add up across calls until ZeigeGesamtMessage reports them.
 */
using System;
using System.IO.Compression;
using System.Collections.Generic;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Option;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Crypt;
using Mibelix.Banco.Comm;
using Mibelix.Banco.Send.Classes;
using KontoTyp = Mibelix.Banco.Procs.mibelixKontoTyp;

namespace Mibelix.Banco.Send
{
	/// <summary>
	/// Keeps no state of its own: the counters and flags it changes live in Global and
	/// clsFreischalt, and results are written through RecordSet and Global.Db.
	/// </summary>
	internal static class clsResult
	{
		/// <summary>
		/// Logs one summary line over every AntwortAuswerten call so far, using the totals those
		/// calls added to Global. Nothing is logged while GesamtAuftr is 0. For example,
		/// GesamtAuftr 5 with GesamtSuccess 3 takes the last branch and logs "Es wurden nur 3 von 5
		/// Aufträgen erfolgreich ausgeführt."
		/// </summary>
		public static void ZeigeGesamtMessage()
		{
			if (Global.GesamtAuftr > 0)
			{
				Log.Out("_______________________________________________________");
				string s;
				// Exact equality is needed for the "all succeeded" text, so a success count above
				// the order count also falls into the else branch.
				if (Global.GesamtAuftr == Global.GesamtSuccess)
				{
					if (Global.GesamtAuftr == 1)
						s = "Der Auftrag wurde erfolgreich ausgeführt!";
					else
						s = "Alle " + Global.GesamtAuftr.ToString() + " Aufträge wurden erfolgreich ausgeführt!";
				}
				else
				{
					if (Global.GesamtSuccess == 0)
					{
						if (Global.GesamtAuftr == 1)
							s = "Der Auftrag konnte nicht ausgeführt werden!";
						else
							s = "Alle " + Global.GesamtAuftr.ToString() + " Aufträge konnten nicht ausgeführt werden!";
					}
					else
					{
						s = "Es wurden nur " + Global.GesamtSuccess.ToString() + " von " + Global.GesamtAuftr.ToString() + " Aufträgen erfolgreich ausgeführt.";
					}
				}
				Log.Out(s);
			}
		}

		/// <summary>
		/// Evaluates every order of one finished dialog and adds its counts to the global totals.
		/// It shows a summary, then runs the KIM, new-login-data and TAN checks for the bank. It
		/// returns true once any order was actually evaluated. That same flag decides whether the
		/// summary is shown through the dialog's error viewer or through a plain message box.
		/// </summary>
		public static bool AntwortAuswerten(MibelixDialogStandard dlg, out bool ErrorsToShow, bool bShowMsg, clsBank bank, int BankNr = 1)
		{
			ErrorsToShow = false;
			try
			{
				int c, n;
				int Ok = 0;
				string s;
				bool changed, directSend = false;
				RecordSet rsAufträge;
				Log.Add("___________________");
				Log.Add("Antworten auswerten");
				changed = false;
				// The loop below runs from index 1 up to n - 1, so it covers entries 1 through
				// Count - 2. With Count 5 it evaluates entries 1, 2 and 3; entry 0 is read later
				// by CheckDlgInitRueckmeldungen.
				n = dlg.Auftraege.Count - 1;
				// A single recordset of all Typ 0 orders is shared by every AuftragAuswerten call
				// in the loop. Handlers move its cursor with Find, and the writes they make to the
				// current row go to this recordset.
				rsAufträge = new RecordSet("SELECT * FROM Aufträge WHERE Typ = 0", Global.Db);
				for (c = 1; c < n; c++)
				{
					Log.Status("Antworten auswerten - " + c.ToString() + " von " + n.ToString());
					Log.Add("Antworten auswerten - " + c.ToString() + " von " + n.ToString());
					MibelixHbciAuftrag a = dlg.Auftraege[c];
					// Only orders with a positive database ID raise the success count. Entries
					// with ID 0 or a negative ID are still passed to AuftragAuswerten below, but
					// they never count as a success here.
					if (a.AuftragsID > 0)
					{
						switch (a.Status)
						{
							case MibelixHbciStatus.Success:
							case MibelixHbciStatus.Warning:
								Ok += 1;
								break;
						}
					}
					// With the |= operator, changed becomes true as soon as one order is evaluated
					// and never returns to false for the rest of the loop.
					changed |= AuftragAuswerten(a, c, rsAufträge, ref ErrorsToShow, dlg.Error);
				}
				// This Update runs after the loop, so every change handlers made to rows of the
				// shared recordset without their own Update is written here before the recordset
				// is closed.
				rsAufträge.Update();
				rsAufträge.Close();
				rsAufträge = null;

				// In the unlock case the count is forced to one order. Success comes only from
				// clsFreischalt.Success, which ResultFreischaltung may have set during the loop.
				if (clsFreischalt.IsFreischaltung)
				{
					n = 1;
					if (clsFreischalt.Success)
						Ok = 1;
					else
						ErrorsToShow = true;
				}
				else
				{
					// The reported order count leaves out the automatically added orders and two
					// further entries. For example, Count 7 with 2 automatic orders gives 7 - 2 -
					// 2 = 3.
					n = dlg.Auftraege.Count - dlg.AnzahlAutoAuftraege - 2;
				}
				// These totals add up over all banks and dialogs of one send run, and
				// ZeigeGesamtMessage reports them at the end.
				Global.GesamtAuftr += n;
				Global.GesamtSuccess += Ok;
				directSend = changed;

				if (n > 0)
				{  // es gab Aufträge
					// Ok is counted over the loop, but n subtracts the automatic orders, so Ok can
					// be larger than n. The <= test keeps that case on the success path: n 2 with
					// Ok 3 still shows "Alle 2 Aufträge wurden erfolgreich ausgeführt!".
					if (n <= Ok)
					{ // alle ok
						if (n == 1)
							s = "Der Auftrag wurde erfolgreich ausgeführt!";
						else
							s = "Alle " + n.ToString() + " Aufträge wurden erfolgreich ausgeführt!";
					}
					else
					{   // es gab mind. 1 Fehler
						ErrorsToShow = true;
						if (Ok == 0)
						{ // kein Auftrag OK
							if (n == 1)
								s = "Der Auftrag konnte nicht ausgeführt werden!";
							else
								s = "Alle " + n.ToString() + " Aufträge konnten nicht ausgeführt werden!";
						}
						else // mind. 1 Auftrag ist gut, mind. einer ist schlecht.
							s = "Es wurden nur " + Ok.ToString() + " von " + n.ToString() + " Aufträgen erfolgreich ausgeführt.";
					}
					Log.Out(s);
					Log.Out(dlg.Error.MaxErrorText);
					// When no order was evaluated, the summary goes through the dialog's error
					// viewer together with the collected errors. Otherwise only a plain message
					// box is shown. Neither appears when bShowMsg is false.
					if (!directSend)
					{
						if (bShowMsg)
						{
							dlg.Error.Show(s);
						}
					}
					else if (bShowMsg)
						BralaLia.MsgBox(s);
				}

				// These checks run even when n is 0, because they look at dialog-level data: KIM
				// messages, status codes of entry 0 and the TAN error code.
				CheckKIM(bank, dlg);
				CheckDlgInitRueckmeldungen(dlg, bank);
				CheckTANSync(BankNr, dlg);

				return directSend;
			}
			catch (Exception ex)
			{
				// Any exception ends the whole evaluation with false. Orders after the failing one
				// stay unevaluated, and their database rows keep their old status.
				Log.Add("AntwortAuswerten: " + ex.ToString());
				MessageBox.Show("Fehler beim Auswerten der Antworten des Instituts:\n" + ex.Message + "\n\nBitte prüfen Sie über die Umsätze, ob ggf. die Aufträge ausgeführt wurden.", "AntwortAuswerten", MessageBoxButton.OK, MessageBoxImage.Error);
				return false;
			}
		}

		/// <summary>
		/// Evaluates one order. It finds its database row or its account, runs the handler for its
		/// Kennung, and then stores status and messages through LeseRueckmeldungen. It returns true
		/// only when a handler ran. An order that was never answered returns false; if the dialog's
		/// worst error is 9000 or higher, that error is first written onto the order's row.
		/// </summary>
		public static bool AuftragAuswerten(MibelixHbciAuftrag auftr, int ReqNr, RecordSet rsAufträge, ref bool ErrorsToShow, HbciError error)
		{
			string loc = "Start";
			try
			{
				int KontoID;
				int id;
				string Kennung;
				MibelixHbciStatus Status = auftr.Status;
				id = auftr.AuftragsID;
				Log.Add("#" + ReqNr.ToString() + "  Kennung=" + auftr.Kennung + " Status=" + Status.ToString() + " ID=" + id.ToString());
				// The order counts as answered only when its status enum has an underlying value
				// above zero and an ID is present; ID 0 goes straight to the unanswered path
				// below.
				if (Status > 0 && id != 0)
				{   // es gab tatsächlich eine Anfrage
					if (id > 0)
					{
						// Find moves the shared cursor onto this order's row. EinzelauftragResult,
						// SammelResult, ResultWPO and LeseRueckmeldungen all read or write the
						// current row, so this lookup must come before the switch.
						RecordSet rs = rsAufträge;
						rs.Find("ID", id.ToString());
						if (!rs.EOF)
						{
							Kennung = rs.GetValue("Kennung");
							KontoID = rs.GetLong("KontoID");
						}
						else
						{
							Log.Add(" EOF");
							// If the row is missing, nothing is written and the order counts as
							// not evaluated.
							return false;
						}
					}
					else
					{
						// A negative ID has no order row and carries the account ID instead. For
						// example, -42 gives KontoID 42, and the Kennung then comes from the order
						// object itself.
						Kennung = auftr.Kennung;
						KontoID = Math.Abs(id);
					}

					// loc records the last reached step so the exception log can show where
					// evaluation failed.
					loc = "SelectCase";
					// Each listed Kennung goes to its own handler, and some handlers serve several
					// Kennungen. Anything not listed goes to EinzelauftragResult, which applies
					// its own filters on the Kennung.
					switch (Kennung)
					{
						case "DKBUM":
							ResultBUM(auftr, KontoID, Status);
							break;
						case "DKFAF":
							ResultDKFAF(auftr, KontoID, Status);
							break;
						case "DKKKS":
						case "HKKKS":
							ResultKKS(auftr, KontoID);
							break;
						case "DKKKU":
						case "HKKKU":
							ResultKKU(auftr, KontoID, Status);
							break;
						case "HKBAZ":
						case "DKBAZ":
							ResultBAZ(auftr, KontoID, Status);
							break;
						case "HKCAZ":
							ResultCAZ(auftr, KontoID, Status);
							break;
						case "HKCDB":
							ResultCDB(KontoID, auftr, Status);
							break;
						case "HKCSB":
							ResultCSB(KontoID, auftr, Status);
							break;
						case "HKDBS":
							ResultDBS(auftr, KontoID, Status);
							break;
						case "HKDDB":
							ResultDDB(auftr, KontoID, Status);
							break;
						case "HKEKA":
							clsResultAuszug.ResultEKA(auftr, KontoID, rsAufträge);
							break;
						case "HKEKP":
							clsResultAuszug.ResultEKP(auftr, KontoID, rsAufträge);
							break;
						case "HKSAL":
							ResultSAL(auftr, KontoID);
							break;
						case "HKKAZ":
						case "HKKAN":
							ResultKAZ(auftr, KontoID, Status, id);
							break;
						case "HKKAU":
							clsResultAuszug.ResultKAU(auftr, KontoID);
							break;
						case "HKOAN":
							ResultOAN(auftr, KontoID);
							break;
						case "HKWPD":
							ResultWPD(auftr, KontoID);
							break;
						case "HKWPO":
							// Memo is read from the row that Find positioned above. For an order
							// with a negative ID the cursor has not been moved by this call.
							ResultWPO(id, auftr, KontoID, rsAufträge.GetValue("Memo"));
							break;
						case "HKWPK":
							ResultWPK(auftr, KontoID);
							break;
						case "HKWSD":
							ResultWSD(auftr, KontoID);
							break;
						case "HKWSO":
							ResultWSO(auftr, KontoID);
							break;
						case "HKCMB":
						case "HKBMB":
						case "HKDMB":
							ResultSammelBestand(Kennung, auftr, KontoID, Status);
							break;
						case "HKCCM":
						case "HKCME":
						case "HKBME":
						case "HKDME":
						case "HKDMC":
						case "HKIPM":
							loc = "SammelResult";
							SammelResult(KontoID, Kennung, Status, rsAufträge, auftr);
							break;
						default:
							EinzelauftragResult(KontoID, Status, Kennung, rsAufträge, auftr);
							break;
					}

					Log.Add("Rückmeldungen");
					loc = "Rückmeldungen";
					// Status and message text are written after the handler has finished, and only
					// for positive IDs, because LeseRueckmeldungen checks ID > 0 itself.
					LeseRueckmeldungen(id, Status, auftr, rsAufträge);
					Log.Add("#" + ReqNr.ToString() + " finished");
					return true;
				}

				Log.Add(" nicht ausgewertet!");
				// An unanswered order is marked as failed only for dialog error codes of 9000 and
				// higher, and only when it has an order row. Any other unanswered order keeps its
				// stored status.
				int err = error.MaxErrorCode;
				if (err >= 9000 && id > 0)
				{
					Log.Add("### Setze allgemeinen Fehler " + error.MaxErrorCode.ToString());
					SetzeAuftragsStatus(rsAufträge, id, err, error.MaxErrorText);
					ErrorsToShow = true;
					return false;
				}
				return false;
			}
			catch (Exception ex)
			{
				// The loc value tells which step threw. The message box asks the user to check the
				// transactions, because the bank may already have run the order.
				Log.Add("RequestAntwortAuswerten: Exception at " + loc);
				Log.Add(ex.ToString());
				MessageBox.Show("Fehler beim Auswerten der Ergebnisse eines gesendeten Auftrags:\n" + ex.Message + "\n\nBitte prüfen Sie Ihre Umsätze, ob der Auftrag ggf. ausgeführt wurde.", "RequestAntwortAuswerten", MessageBoxButton.OK, MessageBoxImage.Error);
				return false;
			}
		}

		/// <summary>
		/// Looks up the order row by ID and stores the error text with its code in parentheses. For
		/// example, text "X" with code 9010 becomes "X (9010)". Status Fehler and the kip flag are
		/// set only for codes of 9000 and higher. IDs of 0 or less are ignored.
		/// </summary>
		private static void SetzeAuftragsStatus(RecordSet rsAufträge, int ID, int code, string text)
		{
			Log.Add("SetzeAuftragsStatus");
			if (ID > 0)
			{
				rsAufträge.Find("ID", ID.ToString());
				if (!rsAufträge.EOF)
				{
					rsAufträge.SetValue("ErrText", text + " (" + code.ToString() + ")");
					if (code >= 9000)
					{
						rsAufträge.SetLong("Status", (int)StatusArt.Fehler);
						// The kip bit is ORed into Flags, so any other flag bits already on the
						// row are kept.
						rsAufträge.SetLong("Flags", rsAufträge.GetLong("Flags") | (int)FlagArt.kip);
					}
				}
				else
				{
					Log.Add(" EOF");
				}
			}
		}

		/// <summary>
		/// Handles single orders that AuftragAuswerten's switch does not list. On success it sets
		/// the receipt (Beleg) flag, records open items or updates the order stock, depending on
		/// the Kennung. Work happens on the current row of rsAufträge.
		/// </summary>
		private static void EinzelauftragResult(int KontoID, MibelixHbciStatus Status, string Kennung, RecordSet rsAufträge, MibelixHbciAuftrag auftr)
		{
			Log.Add("EinzelauftragResult");

			// During an unlock run, an HKCCS answer first updates clsFreischalt. Processing then
			// goes on, so a successful HKCCS also gets its receipt flag and open item below.
			if (clsFreischalt.IsFreischaltung)
			{
				Log.Add("IsFreischaltung");
				if (Kennung == "HKCCS")
				{
					if (!ResultFreischaltung(auftr, Status))
					{
						Log.Add("ResultFreischaltung = false");
					}
				}
			}
			if (Status == MibelixHbciStatus.Success || Status == MibelixHbciStatus.Warning)
			{
				Log.Add("Status success or warning");
				// HKCS…, HKCD… and every HKDS… except HKDSE and HKDSC change the order stock. For
				// example, HKCSE lands here, while HKDSE goes to the third branch below.
				if (Kennung.StartsWith("HKCS") || (Kennung != "HKDSE" && Kennung != "HKDSC" && Kennung.StartsWith("HKDS")) || Kennung.StartsWith("HKCD"))
				{
					// bei Lastschrift ohne Termin kommt als Kennung = HKDSC
					ResultChangedBestand(Kennung, rsAufträge, auftr);
					// Only HKCSE among the stock-changing Kennungen also gets receipt flag 1, and
					// it is set after the stock row has been written.
					if (Kennung == "HKCSE")
					{
						Log.Add("Beleg-Flag setzen");
						rsAufträge.SetLong("Beleg", 1);
						rsAufträge.Update();
					}
				}
				else if (Kennung == "HKUEB" || Kennung == "HKIPZ" || Kennung == "HKUMB" || Kennung == "HKAUB" || Kennung == "HKCCS" || Kennung == "HKCUM")
				{
					Log.Add("Beleg-Flag setzen");
					rsAufträge.SetLong("Beleg", 1);
					rsAufträge.Update();
					AddToOffen(KontoID, Kennung, rsAufträge);
				}
				else if (Kennung == "HKDSE" || Kennung == "HKBSE" || Kennung == "HKDSC")
				{
					// bei Einziehungsauftrag ohne Termin kommt als Kennung = HKDSC
					Log.Add("Lastschrift: Beleg-Flag setzen");
					// Direct debits get the Lastschrift receipt type instead of 1, and they also
					// get a stock entry.
					rsAufträge.SetLong("Beleg", (int)BelegArt.Lastschrift);
					rsAufträge.Update();
					ResultChangedBestand(Kennung, rsAufträge, auftr);
				}
			}
			else if (Kennung == "HKIPZ")
			{
				rsAufträge.SetValue("AuftragsID", auftr.AuftragsDaten.AuftragsId);
				rsAufträge.Update();
			}
		}

		/// <summary>
		/// Stores the bank's KIM messages in Daten, one row per title and bank. A message whose
		/// Betreff already exists as a Titel for this bank is skipped, and every other one is
		/// inserted with today's date and time. Nothing happens when the dialog brought no
		/// messages.
		/// </summary>
		private static void CheckKIM(clsBank bank, MibelixDialogBase dlg)
		{
			bool br = false;
			Log.Add("CheckKIM: Bank = " + bank.BankName + " Count = " + dlg.KIM.Count.ToString());
			bool found;
			if (dlg.KIM.Count > 0)
			{
				RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + ((int)DatenArt.Kim).ToString() + " AND BankID = " + bank.BankID.ToString(), Global.Db);
				// br is true only when the query is open and returned at least one row. While it
				// is false, no search is made and every message is inserted.
				if (rs.State() == 1)
				{
					rs.MoveFirst();
					if (!rs.EOF)
						br = true;
				}

				for (int n = 0; n < dlg.KIM.Count; n++)
				{
					MibelixKimMeldung k = dlg.KIM.Meldungen[n];
					found = false;
					if (br)
					{
						rs.MoveFirst();
						// The search is linear from the first row and compares titles by exact
						// string match.
						while (!rs.EOF)
						{
							if (rs.GetValue("Titel") == k.Betreff)
							{
								found = true;
								break;
							}
							rs.MoveNext();
						}
					}
					Log.Add(k.Betreff + " Found=" + found.ToString());

					if (!found)
					{
						rs.AddNew();
						// Each insert takes the current highest Daten ID plus one, so the ID is
						// looked up again for every new row.
						rs.SetLong("ID", clsDb.FindLastID("Daten") + 1);
						rs.SetLong("Typ", (int)DatenArt.Kim);
						rs.SetLong("BankID", bank.BankID);
						rs.SetValue("Titel", k.Betreff);
						rs.SetValue("Daten", k.Text);
						rs.SetValue("Datum", MibelixProcs.TodayHbci());
						rs.SetValue("Zeit", MibelixProcs.NowHbci());
						rs.Update();
					}
				}
				rs.Close();
			}
		}

		/// <summary>
		/// Rebuilds the depot holdings of one account from MT535 data spread over the answer
		/// segments. When no MT535 text arrives, the account's depot rows are deleted and a
		/// depot-type account gets balance 0,00 dated today. If there are no answer segments at
		/// all, nothing changes. Exceptions are shown and logged, not passed on.
		/// </summary>
		static void ResultWPD(MibelixHbciAuftrag auftr, int KontoID)
		{
			try
			{
				Log.Add("Depot.ResultWPD : Count = " + auftr.AntwortSegmente.Count.ToString());
				if (auftr.AntwortSegmente.Count > 0)
				{
					string mt = "";
					foreach (MibelixSegment seg in auftr.AntwortSegmente)
					{
						string s = seg.GetBinaryString(Elements.MT535);
						if (!String.IsNullOrEmpty(s))
						{
							Log.Add("MT = " + MibelixProcs.Left(s, 40) + "..." + MibelixProcs.Right(s, 40));
							// MT535 parts from all segments are joined in order, so a statement
							// split across segments is parsed as one string.
							mt += s;
						}
					}
					if (!String.IsNullOrEmpty(mt))
					{
						Log.Add("Depot.WriteToDatabase");
						MibelixMT535 depot = new MibelixMT535(mt);
						depot.Depot.WriteToDatabase(KontoID, Global.Db);
						Log.AddParserLog();
					}
					else
					{
						Log.Add("MT-String leer");
						// An empty MT535 means no holdings, so old holdings are removed before the
						// balance is reset.
						Global.Db.Execute("DELETE FROM Depot WHERE KontoID = " + KontoID.ToString());
						RecordSet rs = new RecordSet();
						if (clsDb.SucheKontoByID(KontoID, rs))
						{
							Log.Add("Depot KontoSaldo aktualisieren");
							// The balance is reset only for accounts of type Depot; any other type
							// is only logged.
							if (rs.GetLong("KontoTyp") == (int)KontoTyp.Depot)
							{
								rs.SetValue("SaldoDatum", MibelixProcs.TodayHbci());
								rs.SetValue("SaldoZeit", "");
								rs.SetValue("Saldo", "0,00");
								rs.Update();
							}
							else
							{
								Log.Add("KontoTyp nicht Depot: " + rs.GetLong("KontoTyp").ToString());
							}
							rs.Close();
						}
					}
				}
				else
				{
					Log.Add("Depot.ResultWPD : False");
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "ResultWPD");
				Log.Add("ResultWPD: Exception: " + ex);
			}
		}

		/// <summary>
		/// Stores a submitted securities order and then fills in the bank's order ID, order number
		/// and status from the first answer segment. The order is written under the order's own
		/// database ID with currency EUR. MT502 is the Memo value passed in by AuftragAuswerten.
		/// </summary>
		static void ResultWPO(int ID, MibelixHbciAuftrag auftr, int KontoID, string MT502)
		{
			int n = auftr.AntwortSegmente.Count;
			Log.Add("Depot.ResultWPO: AntwortSegmente.Count = " + n.ToString());
			if (n > 0)
			{
				MibelixSegment seg = auftr.AntwortSegmente[0];
				MibelixDepot depot = new MibelixDepot();
				depot.WriteOrderToDatabase(KontoID, "EUR", ID, true, MT502, Global.Db);

				// The row is read back by the same ID that WriteOrderToDatabase received, so the
				// bank's values go onto the order just written. They are written only when the
				// query opened.
				RecordSet rs = new RecordSet("SELECT * FROM DepotOrder where ID = " + ID.ToString(), Global.Db);
				if (rs.State() == 1)
				{
					Log.Add("ResultWPO: AuftragsID = " + seg.GetValue(Elements.AuftragsID));
					rs.SetValue("AuftragsID", seg.GetValue(Elements.AuftragsID));
					rs.SetValue("Ordernummer", seg.GetValue(Elements.WPOrderNr));
					rs.SetLong("Status", seg.GetIntValue(Elements.WPOrderStatus));
					rs.Update();
				}
			}
			else
			{
				Log.Add("Depot.ResultWPO = false");
			}
		}

		/// <summary>
		/// Lists ISIN, price and booking date of every answer segment in one message box. Nothing
		/// is written to the database.
		/// </summary>
		static void ResultWPK(MibelixHbciAuftrag auftr, int KontoID)
		{
			Log.Add("ResultWPK: Count = " + auftr.AntwortSegmente.Count.ToString());
			if (auftr.AntwortSegmente.Count > 0)
			{
				string s = "Wertpapier-Kurse:" + Environment.NewLine;
				foreach (MibelixSegment seg in auftr.AntwortSegmente)
				{
					s += seg.GetValue(Elements.ISIN) + " : ";
					s += seg.GetValue(Elements.Cost) + " : ";
					s += seg.GetValue(Elements.BookingDate, SubElements.Date) + Environment.NewLine;
				}
				BralaLia.MsgBox(s);
			}
		}

		/// <summary>
		/// Shows ISIN, name and country of each answer segment, one value per line, in one message
		/// box. Nothing is stored.
		/// </summary>
		static void ResultWSD(MibelixHbciAuftrag auftr, int KontoID)
		{
			string s;
			int n = auftr.AntwortSegmente.Count;
			Log.Add("ResultWSD: Count = " + n.ToString());
			if (n > 0)
			{
				s = "Wertpapier-Stammdaten:" + Environment.NewLine;
				for (int c = 0; c < n; c++)
				{
					MibelixSegment seg = auftr.AntwortSegmente[c];
					s += seg.GetValue(Elements.ISIN) + Environment.NewLine;
					s += seg.GetValue(Elements.SecurityName) + Environment.NewLine;
					s += seg.GetValue(Elements.Country) + Environment.NewLine;
				}
				BralaLia.MsgBox(s);
			}
		}

		/// <summary>
		/// Brings the bank's order ID and order number into DepotOrder for each segment of the
		/// order overview. The ISIN is not matched.
		/// </summary>
		static void ResultOAN(MibelixHbciAuftrag auftr, int KontoID)
		{
			string s;
			if (auftr.AntwortSegmente.Count > 0)
			{
				s = "Wertpapier-Orderanzeige:" + Environment.NewLine;
				for (int c = 0; c < auftr.AntwortSegmente.Count; c++)
				{
					MibelixSegment seg = auftr.AntwortSegmente[c];
					// die Order des Kontos mit derselben (nicht leeren) AuftragsID oder Ordernummer, wie in ResultWSO
					string AID = seg.GetValue(Elements.AuftragsID), WNr = seg.GetValue(Elements.WPOrderNr);
					// Empty values are passed as DBNull, and in SQL a comparison with NULL never
					// matches. An empty order ID or order number therefore cannot match stored
					// orders.
					Global.Db.Execute("UPDATE DepotOrder SET AuftragsID = @p0, Ordernummer = @p1 WHERE KontoID = @p2 AND (AuftragsID = @p3 OR Ordernummer = @p4)",
						AID, WNr, KontoID, AID == "" ? (object)DBNull.Value : AID, WNr == "" ? (object)DBNull.Value : WNr);
				}
			}
		}

		/// <summary>
		/// Bauspar-Übersicht (DKBKU): je Vertrag eine Zeile Art~Inhaber~Tarif~Bausparsumme~Kontosumme~Kontostand~Details~Umsätze,
		/// mit Tab abgeschlossen, in Konten.KontoInfos (gelesen von frmkontobauspar).
		/// </summary>
		internal static void ResultBKU(MibelixHbciAuftrag auftr, int KontoID, Connection db)
		{
			// Each contract adds eight fields joined by "~" and ended by a tab. Two contracts give
			// two tab-ended records in one string, and the account row is updated only when at
			// least one segment was present.
			string s = "";
			foreach (MibelixSegment seg in auftr.AntwortSegmente)
				s += seg.GetValue(Elements.Kontoart) + "~" + seg.GetValue(Elements.Vertragsinhaber) + "~" + seg.GetValue(Elements.Tarifname) + "~"
					+ seg.GetValue(Elements.Bausparsumme) + "~" + seg.GetValue(Elements.Kontosumme) + "~" + seg.GetValue(Elements.AktuellerSaldo) + "~"
					+ seg.GetValue(Elements.DetailsVorhanden) + "~" + seg.GetValue(Elements.UmsaetzeVorhanden) + "\t";
			if (s != "")
				db.Execute("UPDATE Konten SET KontoInfos = @p0 WHERE ID = @p1", s, KontoID);
		}

		/// <summary>
		/// Updates the status of stored depot orders of one account from the order status answer. A
		/// segment with no matching order is ignored.
		/// </summary>
		static void ResultWSO(MibelixHbciAuftrag auftr, int KontoID)
		{
			if (auftr.AntwortSegmente.Count > 0)
			{
				RecordSet rs = new RecordSet("SELECT * FROM DepotOrder where KontoID = " + KontoID.ToString(), Global.Db);
				if (rs.State() == 1)
				{
					string AID, WNr;
					for (int c = 0; c < auftr.AntwortSegmente.Count; c++)
					{
						MibelixSegment seg = auftr.AntwortSegmente[c];
						AID = seg.GetValue(Elements.AuftragsID);
						WNr = seg.GetValue(Elements.WPOrderNr);

						// The search starts from the first row for every segment and stops at the
						// first order whose non-empty order ID or order number matches. The order
						// ID is tested first.
						rs.MoveFirst();
						while (!rs.EOF)
						{
							if (AID != "" && AID == rs.GetValue("AuftragsID"))
								break;
							if (WNr != "" && WNr == rs.GetValue("Ordernummer"))
								break;
							rs.MoveNext();
						}
						// EOF here means the loop ran through without a break, that is, no match.
						if (!rs.EOF)
						{
							rs.SetLong("Status", seg.GetIntValue(Elements.WPOrderStatus));
							rs.Update();
						}
					}
					rs.Close();
				}
				rs = null;
			}
		}

		/// <summary>
		/// Records the outcome of an unlock order in clsFreischalt. It sets Success only on Success
		/// or Warning and never clears it here. It rebuilds ReturnMsg from the messages and returns
		/// Success.
		/// </summary>
		static bool ResultFreischaltung(MibelixHbciAuftrag auftr, MibelixHbciStatus Status)
		{
			Log.Add("DoResultFreischaltung: Start");
			if (Status == MibelixHbciStatus.Success || Status == MibelixHbciStatus.Warning)
			{
				Log.Add("DoResultFreischaltung: Success");
				clsFreischalt.Success = true;
			}

			clsFreischalt.ReturnMsg = "";
			foreach (MibelixMeldung m in auftr.Meldungen.Items)
			{
				// HIRMS messages are taken, or the single message when there is only one. Each
				// becomes "code : text" followed by a tab.
				if (m.Kennung == "HIRMS" || auftr.Meldungen.Count == 1)
				{
					clsFreischalt.ReturnMsg = clsFreischalt.ReturnMsg + m.Code.ToString() + " : " + m.Text + "\t";
				}
			}

			return clsFreischalt.Success;
		}

		/// <summary>
		/// Handles MT940 statements. The Statement values of all segments are joined and parsed
		/// into the account's transactions. When none arrive and the status is Success or Warning,
		/// only the statement date (UmsStand) is set to today. Unbooked entries are handled
		/// afterwards in either case.
		/// </summary>
		static void ResultKAZ(MibelixHbciAuftrag auftr, int KontoID, MibelixHbciStatus Status, int AuftragsID)
		{
			Log.Add("ResultKAZ");
			RecordSet rs = new RecordSet();
			string s = "";
			foreach (MibelixSegment seg in auftr.AntwortSegmente)
			{
				string ss = seg.GetValue(Elements.Statement);
				if (!string.IsNullOrEmpty(ss))
				{
					s += ss;
				}
			}
			// An empty statement on a failed order changes nothing in the account row.
			if (String.IsNullOrEmpty(s))
			{
				Log.Add("MT940 leer");
				if (Status == MibelixHbciStatus.Success || Status == MibelixHbciStatus.Warning)
				{
					if (clsDb.SucheKontoByID(KontoID, rs))
					{
						rs.SetValue("UmsStand", MibelixProcs.TodayHbci());
						rs.Update();
						rs.Close();
					}
					else
					{
						MessageBox.Show("Umsätze: Konto nicht gefunden: ID = " + KontoID.ToString(), "ResultKAZ");
					}
				}
			}
			else
			{
				if (AuftragsID > 0)
				{
					try
					{
						// The raw MT940 is kept only for orders with a database ID. Any exception
						// from Add is swallowed, so parsing still goes ahead.
						Global.MT940Results.Add(AuftragsID, s);
					}
					catch
					{
					}
				}
				Log.Out("Umsätze auswerten");
				Log.Add("Parser.WriteToDB");
				MibelixWriteToDB parser = new MibelixWriteToDB();
				parser.CallbackEvent += ParserCallback;
				// The false argument selects non-CAMT input, and auftr.VonDatum passes the
				// requested start date to the writer.
				parser.WriteToDatabase(KontoID, s, false, Global.Db, "", auftr.VonDatum);
				Log.AddParserLog();
			}
			// Unbooked entries are processed in every case, including when the statement was
			// empty.
			WriteUngebuchteUms(auftr, Status, KontoID, false);
			Log.AddParserLog();
		}

		/// <summary>
		/// Shows the parser's progress text by replacing the text of the last log row. Status and
		/// percent are not read.
		/// </summary>
		public static void ParserCallback(int Status, double percent, string text)
		{
			Log.SetTextLastRow(text);
		}

		/// <summary>
		/// Handles camt statements. It collects the Statement element of every segment and writes
		/// the result like ResultKAZ, but with the CAMT flag set, both for booked and for unbooked
		/// entries. Exceptions are logged and shown.
		/// </summary>
		static void ResultCAZ(MibelixHbciAuftrag auftr, int KontoID, MibelixHbciStatus Status)
		{
			try
			{
				Log.Add("ResultCAZ");
				string r = "";
				foreach (MibelixSegment seg in auftr.AntwortSegmente)
				{
					MibelixElement el = seg.GetElement(Elements.Statement);
					// A segment without a Statement element or sub-element list is only logged and
					// adds nothing.
					if (el == null || el.SubElemente == null)
					{
						Log.Add("ResultCAZ: NULL: " + seg.Kennung);
					}
					else if (el.SubElemente.Count == 0)
					{
						// Without sub-elements, the element's raw bytes are decoded as ISO-8859-1,
						// so each byte maps to exactly one character.
						String s = System.Text.Encoding.GetEncoding("iso-8859-1").GetString(el.BinBytes, 0, el.BinBytes.Length);
						if (!string.IsNullOrEmpty(s))
						{
							r += s;
						}
					}
					else
					{
						// With sub-elements, each non-empty binary string is appended, so several
						// camt documents end up joined in one string.
						foreach (MibelixSubElement sel in el.SubElemente)
						{
							string s = sel.BinString;
							if (!string.IsNullOrEmpty(s))
							{
								r += s;
							}
						}
					}
				}
				if (String.IsNullOrEmpty(r))
				{
					Log.Add("CAMT leer");
					if (Status == MibelixHbciStatus.Success || Status == MibelixHbciStatus.Warning)
					{
						RecordSet rs = new RecordSet();
						if (clsDb.SucheKontoByID(KontoID, rs))
						{
							rs.SetValue("UmsStand", MibelixProcs.TodayHbci());
							rs.Update();
							rs.Close();
						}
						else
						{
							MessageBox.Show("Umsätze: Konto nicht gefunden: ID = " + KontoID.ToString(), "ResultCAZ");
						}
					}
				}
				else
				{
					Log.Out("Umsätze auswerten");
					Log.Add("Parser.WritoToDB");
					MibelixWriteToDB pa = new MibelixWriteToDB();
					pa.CallbackEvent += ParserCallback;
					// true tells the writer the text is CAMT rather than MT940.
					pa.WriteToDatabase(KontoID, r, true, Global.Db, "", auftr.VonDatum);
					Log.AddParserLog();
				}
				Log.Add("WriteUngebuchteUms");
				WriteUngebuchteUms(auftr, Status, KontoID, true);
				Log.AddParserLog();
			}
			catch (Exception ex)
			{
				Log.Add("ResultCAZ: Exception = " + ex.ToString());
				MessageBox.Show(ex.ToString(), "ResultCAZ");
			}
		}

		/// <summary>
		/// Replaces the stored unbooked entries (OffeneUmsätze of type Ungebucht) of one account.
		/// The text comes from the UnbookedEntries values of all segments, parsed as CAMT or MT942.
		/// Entries without an amount are skipped. Exceptions are shown in a message box.
		/// </summary>
		static void WriteUngebuchteUms(MibelixHbciAuftrag auftr, MibelixHbciStatus Status, int KontoID, bool isCamt)
		{
			try
			{
				int id;
				string s = "";
				List<MibelixUmsatz> ungeb;

				foreach (MibelixSegment seg in auftr.AntwortSegmente)
				{
					string ss = seg.GetValue(Elements.UnbookedEntries);
					if (!string.IsNullOrEmpty(ss))
					{
						s += ss;
					}
				}
				Log.Add("WriteUngebuchteUms: " + MibelixProcs.Left(s, 40));
				// Old unbooked entries are deleted before parsing on every successful answer. A
				// success without unbooked data therefore leaves the account with none.
				if (Status == MibelixHbciStatus.Success || Status == MibelixHbciStatus.Warning)
				{
					Log.Add("  Alte Einträge löschen");
					Global.Db.Execute("DELETE FROM OffeneUmsätze WHERE KontoID = " + KontoID.ToString() + " AND Typ = " + ((int)OffeneUmsatzTyp.Ungebucht).ToString());
				}
				// The parser is chosen by isCamt alone; an empty string is parsed too.
				if (isCamt)
				{
					MibelixCAMT p = new MibelixCAMT(s);
					ungeb = p.Umsaetze;
				}
				else
				{
					MibelixMT942 p = new MibelixMT942(s);
					ungeb = p.Umsaetze;
				}

				Log.Add("  Count = " + ungeb.Count.ToString());

				if (ungeb.Count > 0)
				{
					RecordSet rsUngebOffen = new RecordSet("SELECT * FROM OffeneUmsätze WHERE KontoID = " + KontoID.ToString(), Global.Db);
					// IDs continue from the current highest ID and are counted up locally for each
					// inserted row.
					id = clsDb.FindLastID("OffeneUmsätze");
					for (int x = 0; x < ungeb.Count; x++)
					{
						MibelixUmsatz di = ungeb[x];
						// Entries with an empty amount are skipped, but they still move x forward.
						if (!String.IsNullOrEmpty(di.Betrag.Wert))
						{
							Log.Add(x.ToString() + ": " + di.GegenKonto.Nummer + " / " + di.Betrag.Wert + " / " + di.Name.GetAll('\t'));
							rsUngebOffen.AddNew();
							id += 1;
							rsUngebOffen.SetLong("ID", id);
							rsUngebOffen.SetLong("Typ", (int)OffeneUmsatzTyp.Ungebucht);
							rsUngebOffen.SetLong("Status", (int)UmsatzStatus.Unbekannt);
							rsUngebOffen.SetLong("KontoID", KontoID);
							// CAMT gives the counterparty as IBAN and BIC, MT942 as account number
							// and bank code, and both are stored in the same columns.
							if (isCamt)
							{
								rsUngebOffen.SetValue("KontoNummer", di.GegenKonto.IBAN);
								rsUngebOffen.SetValue("BLZ_Konto", di.GegenKonto.BIC);
							}
							else
							{
								rsUngebOffen.SetValue("KontoNummer", di.GegenKonto.Nummer);
								rsUngebOffen.SetValue("BLZ_Konto", di.GegenKonto.BLZ);
							}
							rsUngebOffen.SetValue("Betrag", di.Betrag.Wert);
							rsUngebOffen.SetValue("Währung", di.Betrag.Waehrung);
							rsUngebOffen.SetValue("Name", di.Name.GetAll('\t'));
							rsUngebOffen.SetValue("VWZ", di.VWZ.GetAll('\t'));
							rsUngebOffen.SetValue("BuchungsDatum", di.Buchungsdatum);
							rsUngebOffen.SetValue("Wertstellungsdatum", di.Wertstellungsdatum);
						}
					}
					rsUngebOffen.Update();
					rsUngebOffen.Close();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString(), "WriteUngebuchteUms");
			}
		}

		/// <summary>
		/// Handles the credit card transaction answer. It marks the account's statement date as
		/// today and turns the first segment's transaction elements into transactions with the
		/// closing balance. If the account is missing, a message box is shown. With no segments,
		/// only a successful status updates the date.
		/// </summary>
		static void ResultKKU(MibelixHbciAuftrag auftr, int KontoID, MibelixHbciStatus Status)
		{
			RecordSet rs = new RecordSet();
			Log.Add("ResultKKU: Count = " + auftr.AntwortSegmente.Count.ToString());
			if (clsDb.SucheKontoByID(KontoID, rs))
			{
				if (auftr.AntwortSegmente.Count == 0)
				{
					if (Status == MibelixHbciStatus.Success || Status == MibelixHbciStatus.Warning)
					{
						rs.SetValue("UmsStand", MibelixProcs.TodayHbci());
						rs.Update();
					}
					rs.Close();
				}
				else
				{
					// With segments present, the date is set to today whatever the status.
					rs.SetValue("UmsStand", MibelixProcs.TodayHbci());
					rs.Update();
					rs.Close();

					MibelixSegment seg = auftr.AntwortSegmente[0];
					// GetBetragWert makes the balance negative for debit mark "D".
					string Wert = GetBetragWert(seg.GetValue(Elements.Balance, SubElements.BalanceType), seg.GetValue(Elements.Balance, SubElements.BalanceAmount));
					List<MibelixUmsatz> Umsaetze = new List<MibelixUmsatz>();
					string Waehrung = seg.GetValue(Elements.Currency);
					Log.Add("ResultKKU: SegKenn = " + seg.Kennung + " Version = " + seg.Version.ToString());

					MibelixElement el = seg.GetElement(Elements.Transactions);
					if (el != null)
					{
						Log.Add("ResultKKU: Anz = " + seg.Elemente.Count.ToString());
						// Position is 1-based, so the loop starts at the Transactions element
						// itself and goes through every later element of the segment.
						for (int i = el.Position - 1; i < seg.Elemente.Count; i++)
						{
							MibelixElement element = seg.Elemente[i];

							// Every later element is read with the Transactions syntax so its
							// sub-elements can be found by name.
							element.SyntaxElement = el.SyntaxElement;
							string bd = element.GetSubElementValue(SubElements.BookingDate);
							string betr = element.GetSubElementValue(SubElements.AmountValue);
							Log.Add(i.ToString() + ": " + bd + " / " + betr);
							// The first element with an empty amount ends the list.
							if (betr == "")
							{
								break;
							}
							else
							{
								MibelixUmsatz ums = new MibelixUmsatz();
								ums.Betrag.Wert = GetBetragWert(element.GetSubElementValue(SubElements.CreditDebitMark), betr);
								ums.Betrag.Waehrung = element.GetSubElementValue(SubElements.AmountCurrency);
								ums.Buchungsdatum = bd;
								ums.Wertstellungsdatum = element.GetSubElementValue(SubElements.ValueDate);
								// The value date falls back first to the batch booking date and
								// then to the booking date. With neither set, the booking date is
								// used.
								if (ums.Wertstellungsdatum == "")
								{
									ums.Wertstellungsdatum = element.GetSubElementValue(SubElements.BatchBookingDate);
									if (ums.Wertstellungsdatum == "")
									{
										ums.Wertstellungsdatum = ums.Buchungsdatum;
									}
								}

								ums.VWZ.Add(element.GetSubElementValue(SubElements.Guvcode));

								Log.Add("Zusatz: " + element.GetSubElementValue(SubElements.SimpleName) + " TB1: " + element.GetSubElementValue(SubElements.Textkey));
								ums.VWZ.Add(element.GetSubElementValue(SubElements.SimpleName));
								ums.VWZ.Add(element.GetSubElementValue(SubElements.Textkey));
								ums.VWZ.Add(element.GetSubElementValue(SubElements.FMark));
								ums.VWZ.Add(element.GetSubElementValue(SubElements.FKey));
								ums.VWZ.Add(element.GetSubElementValue(SubElements.PrimaMark));
								ums.Ref = element.GetSubElementValue(SubElements.InstructionRef);
								// The account holder name is used, or the free-text counterparty
								// when it is empty.
								string name = element.GetSubElementValue(SubElements.AccountHolder);
								if (string.IsNullOrEmpty(name))
								{
									name = element.GetSubElementValue(SubElements.OtherPartyFreeText);
								}
								Log.Add("Ref = " + ums.Ref + " Name = " + name);
								ums.Name.Add(name);
								Umsaetze.Add(ums);
							}
						}
					}

					Log.Out("Umsätze in Datenbank schreiben: Count = " + Umsaetze.Count.ToString());
					MibelixWriteToDB parser = new MibelixWriteToDB();
					parser.CallbackEvent += ParserCallback;
					// The balance value goes to the writer together with the list, even when the
					// list is empty.
					parser.WriteToDatabase(KontoID, Umsaetze, Global.Db, Wert);
				}
			}
			else
			{
				Log.Add("ResultKKU: Konto nicht gefunden: " + KontoID.ToString());
				MessageBox.Show("Konto nicht gefunden: ID = " + KontoID.ToString(), "ResultKKU");
			}
		}

		/// <summary>
		/// Handles the building-savings transaction answer. On Success or Warning it reads the
		/// first segment's transaction items, sets the statement date and the closing balance, and
		/// writes the transactions. A missing account is reported. With no segments nothing is
		/// written.
		/// </summary>
		static void ResultBUM(MibelixHbciAuftrag auftr, int KontoID, MibelixHbciStatus Status)
		{
			RecordSet rs = new RecordSet();
			int iAnzAnt = auftr.AntwortSegmente.Count;
			Log.Add(" ResultBUM: Segmente = " + iAnzAnt.ToString());
			
			// Turnus of the order data holds the kind number that pGetBUMArt names, and it is only
			// logged.
			int ba = MibelixProcs.StringToInt(auftr.AuftragsDaten.Turnus);
			Log.Add("  Bauspar-Art = " + ba.ToString() + " " + pGetBUMArt(ba));
			
			if (iAnzAnt == 0)
			{
				Log.Out("Keine Antwort-Segmente");
			}
			else
			{
				if (clsDb.SucheKontoByID(KontoID, rs))
				{
					if (Status == MibelixHbciStatus.Success || Status == MibelixHbciStatus.Warning)
					{	// nur wenn erfolgreich den Saldo austauschen
						List<MibelixUmsatz> Umsaetze = new List<MibelixUmsatz>();

						Log.Out("Umsätze auswerten");
						MibelixSegment seg = auftr.AntwortSegmente[0];

						string w = seg.GetValue(Elements.BookingCurrency);
						MibelixElement el = seg.GetElement(Elements.TransactionItem);
						if (el != null)
						{
							Log.Add("ResultBUM: Anz = " + seg.Elemente.Count.ToString());
							MibelixElement element;
							// The items are read as in ResultKKU: starting at the TransactionItem
							// element, with its syntax, until an empty amount.
							for (int x = el.Position - 1; x < seg.Elemente.Count; x++)
							{
								element = seg.Elemente[x];
								element.SyntaxElement = el.SyntaxElement;

								string betr = element.GetSubElementValue(SubElements.TransactionAmount);
								if (betr == "")
								{
									break;
								}

								MibelixUmsatz ums = new MibelixUmsatz();
								// The item's BalanceType sets the sign: "D" negates the amount.
								ums.Betrag.Wert = GetBetragWert(element.GetSubElementValue(SubElements.BalanceType), betr);
								ums.Betrag.Waehrung = w;
								ums.Buchungsdatum = element.GetSubElementValue(SubElements.BookingDate);
								ums.VWZ.Add(element.GetSubElementValue(SubElements.TextEngVwz));
								ums.Wertstellungsdatum = element.GetSubElementValue(SubElements.ValueDate);
								Umsaetze.Add(ums);
							}
						}

						rs.SetValue("UmsStand", MibelixProcs.TodayHbci());
						string saldo = GetBetragWert(seg.GetValue(Elements.ClosingBalance, SubElements.BalanceType), seg.GetValue(Elements.ClosingBalance, SubElements.BalanceAmount));
						string saldoDatum = seg.GetValue(Elements.ClosingBalance, SubElements.Date);
						Log.Add(" ResultBUM: SchlussSaldo = " + saldo);
						Log.Add(" ResultBUM: SaldoDatum   = " + saldoDatum);
						// An empty closing balance leaves Saldo and SaldoDatum as they were;
						// UmsStand is still set.
						if (saldo != "")
						{
							rs.SetValue("Saldo", saldo);
							rs.SetValue("SaldoDatum", saldoDatum);
						}
						rs.Update();
						rs.Close();

						Log.Out("Umsätze in Datenbank schreiben: Count = " + Umsaetze.Count.ToString());
						MibelixWriteToDB parser = new MibelixWriteToDB();
						parser.CallbackEvent += ParserCallback;
						parser.WriteToDatabase(KontoID, Umsaetze, Global.Db, saldo); 
					}
				}
				else
				{
					Log.Add("ResultBUM: Konto nicht gefunden: ID = " + KontoID.ToString());
					MessageBox.Show("Konto nicht gefunden: ID = " + KontoID.ToString(), "ResultBUM");
				}
			}
		}

		/// <summary>
		/// Maps kinds 1 to 3 to a label for the log; any other value gives the "unknown" text with
		/// a leading space.
		/// </summary>
		static string pGetBUMArt(int art)
		{
			switch (art)
			{
				case 1:
					return "Spar-Umsätze";
				case 2:
					return "Kredit-Umsätze";
				case 3:
					return "Darlehens-Umsätze";
				default:
					return " unbekannte Art";
			}
		}

		/// <summary>
		/// Rebuilds the depot holdings of one account from the DKFAF answer. All old holdings are
		/// deleted first, then one row is added per position. The total value from the first
		/// segment becomes the balance when the account is of type Depot. A missing account is
		/// reported.
		/// </summary>
		static void ResultDKFAF(MibelixHbciAuftrag auftr, int KontoID, MibelixHbciStatus Status)
		{
			bool first = true;
			// Without segments, the default "0,00" is what a Depot account gets as its balance.
			string gesamtwert = "0,00";
			RecordSet rsKonto = new RecordSet();

			Log.Add("ResultDKFAF: Count = " + auftr.AntwortSegmente.Count.ToString());

			if (clsDb.SucheKontoByID(KontoID, rsKonto))
			{
				// The old holdings are deleted even when the answer has no segments.
				Global.Db.Execute("DELETE FROM Depot WHERE KontoID = " + KontoID.ToString());

				if (auftr.AntwortSegmente.Count == 0)
				{
					if (Status == MibelixHbciStatus.Success || Status == MibelixHbciStatus.Warning)
					{
						Log.Add("Keine Antwort-Segmente");
					}
				}
				else
				{
					// New IDs follow the highest existing Depot ID. The query for ID 0 gives an
					// empty recordset used only to add rows.
					int id = clsDb.FindLastID("Depot");
					RecordSet rs = new RecordSet("SELECT * FROM Depot WHERE ID = 0", Global.Db);
					foreach (MibelixSegment seg in auftr.AntwortSegmente)
					{
						if (first)
						{
							// Only the first segment's Total is used as the total value.
							gesamtwert = MibelixProcs.FormatBetrag(seg.GetValue(Elements.Total));
							Log.Add("Gesamtwert = " + gesamtwert);
							first = false;
						}
						MibelixElement el = seg.GetElement(Elements.SecuritiesInfo);
						if (el != null)
						{
							// Integer division of the sub-element count by the syntax MinLength
							// gives the number of positions; a remainder is dropped. For example,
							// 60 sub-elements with a MinLength of 30 give 2 positions. A count
							// below one full position but above 26 is raised to one.
							int anz = el.SubElemente.Count / el.SyntaxElement.MinLength;
							if (anz == 0 && el.SubElemente.Count > 26)
								anz = 1;       // Einträge für 1 Wertpapier ohne Kurs etc.
							Log.Add("Anzahl Positionen: " + anz.ToString() + " SubElemente: " + el.SubElemente.Count.ToString());
							// Index p selects the p-th repetition of each named sub-element, so
							// position p's fields all come from the same repetition.
							for (int p = 0; p < anz; p++)
							{
								Log.Add("Gesamtbestand " + el.GetSubElementValue(SubElements.MarketValueAmount, p));
								string wUnit = el.GetSubElementValue(SubElements.PosSaldoSecurities, p);
								Log.Add(" Kontenbestand Stück " + el.GetSubElementValue(SubElements.PosCountWithoutDecimal, p));
								Log.Add(" Gattungsbezeichnung " + el.GetSubElementValue(SubElements.SecurityName, p));

								rs.AddNew();
								id++;
								rs.SetLong("ID", id);
								rs.SetLong("KontoID", KontoID);
								rs.SetValue("Anzahl", el.GetSubElementValue(SubElements.PosCountWithoutDecimal, p));
								rs.SetValue("Saldo", el.GetSubElementValue(SubElements.PosSaldoSecurities, p));
								rs.SetValue("Waehrung", el.GetSubElementValue(SubElements.UnitOfPrice, p));
								rs.SetValue("WKN", el.GetSubElementValue(SubElements.WKN, p));
								rs.SetValue("ISIN", el.GetSubElementValue(SubElements.ISIN, p));
								rs.SetValue("WPName", el.GetSubElementValue(SubElements.SecurityName, p));
								rs.SetValue("KursPreis", el.GetSubElementValue(SubElements.SalePriceQuotation, p));
								rs.SetValue("KursWaehrung", el.GetSubElementValue(SubElements.UnitOfPrice, p));
								rs.SetValue("KursDatum", el.GetSubElementValue(SubElements.ValuationDate, p));
								rs.SetValue("KursZeit", "");                //Zeit(Anhang)
								rs.SetValue("KursBoerse", "");              //Börsenplatz(Anhang)
								rs.SetValue("WPArt", el.GetSubElementValue(SubElements.CustomerDefinedText23, p));
								rs.SetValue("Kaufdatum", "");               //Kaufdatum(Anhang)
								rs.SetValue("Kaufpreis", "");              //Kaufpreis(Anhang)
								rs.SetValue("xchgWaehrung1", "");         //Basiswährung(Tauschparitäten)
								rs.SetValue("xchgWaehrung2", "");         //Notierungswährung(Tauschparitäten)
								rs.SetValue("xchgKurs", "");
							}
						}
					}

					rs.Update();
					rs.Close();
				}
				Log.Add("Depot KontoSaldo aktualisieren");
				// The total value is written only for Depot-type accounts, with today's date and
				// an empty time.
				if (rsKonto.GetLong("KontoTyp") == (int)KontoTyp.Depot)
				{
					rsKonto.SetValue("SaldoDatum", MibelixProcs.TodayHbci());
					rsKonto.SetValue("SaldoZeit", "");
					rsKonto.SetValue("Saldo", gesamtwert);
					rsKonto.Update();
				}
				else
				{
					Log.Add("KontoTyp nicht Depot: " + rsKonto.GetLong("KontoTyp").ToString());
				}
				rsKonto.Close();
			}
			else
			{
				Log.Add("ResultDKFAF: Konto nicht gefunden: " + KontoID.ToString());
				MessageBox.Show("Konto nicht gefunden: ID = " + KontoID.ToString(), "Result DEPA Depot");
			}
		}

		/// <summary>
		/// Writes the balance data from the balance answer into the account row. With one segment,
		/// that segment is always used. With several, only segments whose account number equals the
		/// account's number in Global.Konten are used. Nothing happens without segments.
		/// </summary>
		static void ResultSAL(MibelixHbciAuftrag auftr, int KontoID)
		{
			RecordSet rs = new RecordSet();
			Log.Add("ResultSAL: AntwortCount = " + auftr.AntwortSegmente.Count.ToString());
			bool bOK;
			string AntKtoNr;
			if (auftr.AntwortSegmente.Count > 0)
			{
				if (clsDb.SucheKontoByID(KontoID, rs))
				{
					for (int ch = 0; ch < auftr.AntwortSegmente.Count; ch++)
					{
						MibelixSegment seg = auftr.AntwortSegmente[ch];
						AntKtoNr = seg.GetValue(Elements.Account, SubElements.AccountIdentification);
						Log.Add("  SegKenn=" + seg.Kennung + " " + AntKtoNr);
						bOK = true;
						// auch im DKKKS wird 1x das Account-Element geliefert
						if (auftr.AntwortSegmente.Count > 1)
						{
							// kt is looked up by ID from the in-memory account list. A null result
							// only logs and leaves bOK true, so that segment is still written.
							KontoDaten kt = Global.Konten.ItemByID(KontoID);
							if (kt == null)
								Log.Add("  kto is nothing " + KontoID.ToString());
							else if (kt.KontoNummer == AntKtoNr)
								Log.Add("  Konto gefunden ");
							else
							{
								Log.Add("  Konto nicht gefunden. HbProc.Konto = " + kt.KontoNummer);
								bOK = false;
							}
						}
						if (bOK)
						{
							Log.Add("  Saldo in DB schreiben ");
							// The booked balance's date and time become the balance date and time.
							// Reserved balance, credit line and available amount are formatted
							// with FormatBetrag.
							rs.SetValue("SaldoDatum", seg.GetValue(Elements.SaldoLastBooked, SubElements.Date));
							rs.SetValue("SaldoZeit", seg.GetValue(Elements.SaldoLastBooked, SubElements.TimeOfOperation));
							rs.SetValue("Saldo", GetBetragWert(seg.GetValue(Elements.SaldoLastBooked, SubElements.BalanceType), seg.GetValue(Elements.SaldoLastBooked, SubElements.BalanceAmount)));
							rs.SetValue("SaldoVorgemerkt", MibelixProcs.FormatBetrag(GetBetragWert(seg.GetValue(Elements.SaldoReserved, SubElements.BalanceType), seg.GetValue(Elements.SaldoReserved, SubElements.BalanceAmount))));
							rs.SetValue("Kreditlinie", MibelixProcs.FormatBetrag(seg.GetValue(Elements.Credit, SubElements.BalanceAmount)));
							rs.SetValue("BetragVerfügbar", MibelixProcs.FormatBetrag(seg.GetValue(Elements.AvailableAmount, SubElements.BalanceAmount)));
							rs.SetValue("SaldoAbruf", MibelixProcs.TodayHbci());
							rs.SetValue("SaldoStand", MibelixProcs.NowHbci());
							rs.Update();
							rs.Close();
						}
					}
				}
				else
				{
					Log.Add("ResultSAL: Saldo: Konto nicht gefunden: ID = " + KontoID.ToString());
					BralaLia.MsgBox("Saldo: Konto nicht gefunden: ID = " + KontoID.ToString(), "ResultSAL");
				}
			}
		}

		/// <summary>
		/// Adds a minus sign for mark "D" and formats the amount. For example, ("D", "12,50")
		/// becomes FormatBetrag("-12,50"), while any other mark keeps the sign as it was.
		/// </summary>
		static string GetBetragWert(string shKennz, string Wert)
		{
			string s;
			if (shKennz == "D")
				s = "-" + Wert;
			else
				s = Wert;
			return MibelixProcs.FormatBetrag(s);
		}

		/// <summary>
		/// Writes the balance from the credit card balance answer. It runs only when there is
		/// exactly one answer segment. Reserved balance, credit line and available amount are
		/// cleared because this answer does not carry them.
		/// </summary>
		static void ResultKKS(MibelixHbciAuftrag auftr, int KontoID)
		{
			RecordSet rs = new RecordSet();
			Log.Add("ResultKKS : Count = " + auftr.AntwortSegmente.Count.ToString());
			if (auftr.AntwortSegmente.Count == 1)
			{
				MibelixSegment seg = auftr.AntwortSegmente[0];
				string saldo = seg.GetValue(Elements.Account, SubElements.BalanceAmount);
				string datum = seg.GetValue(Elements.Account, SubElements.Date);

				Log.Add("Saldo = " + saldo + " Datum = " + datum);
				if (clsDb.SucheKontoByID(KontoID, rs))
				{
					rs.SetValue("SaldoDatum", datum);
					rs.SetValue("SaldoZeit", seg.GetValue(Elements.Account, SubElements.TimeOfOperation));
					rs.SetValue("Saldo", GetBetragWert(seg.GetValue(Elements.Account, SubElements.BalanceType), saldo));
					rs.SetValue("SaldoVorgemerkt", "");
					rs.SetValue("Kreditlinie", "");
					rs.SetValue("BetragVerfügbar", "");
					rs.SetValue("SaldoAbruf", MibelixProcs.TodayHbci());
					rs.SetValue("SaldoStand", MibelixProcs.NowHbci());
					rs.Update();
					rs.Close();
				}
				else
				{
					Log.Add("ResultKKS: Konto nicht gefunden");
					BralaLia.MsgBox("Konto nicht gefunden: ID = " + KontoID.ToString(), "ResultKKS");
				}
			}
		}

		/// <summary>
		/// Adds one open item (OffeneUmsätze of type Auftrag) for a successful order, built from
		/// the current row of rsAufträge. It carries recipient, amount, purpose text, category and
		/// the IDs that link it back to the order and batch.
		/// </summary>
		static void AddToOffen(int KontoID, string Kennung, RecordSet rsAufträge)
		{
			Log.Add("AddToOffen");
			RecordSet rsOffen = new RecordSet("SELECT * FROM OffeneUmsätze WHERE ID = 0", Global.Db);
			rsOffen.AddNew();
			rsOffen.SetLong("Typ", (int)OffeneUmsatzTyp.Auftrag);
			// The new ID is the current highest OffeneUmsätze ID plus one.
			rsOffen.SetLong("ID", clsDb.FindLastID("OffeneUmsätze") + 1);
			rsOffen.SetValue("BuchungsDatum", MibelixProcs.TodayHbci());
			rsOffen.SetLong("KontoID", KontoID);
			rsOffen.SetValue("KontoNummer", rsAufträge.GetValue("EmpfKonto"));
			rsOffen.SetValue("BLZ_Konto", rsAufträge.GetValue("EmpfBLZ"));
			// For HKUEB and HKUMB the country is always 280. For others the order's BankLand is
			// used, and an empty value also gives 280.
			if (Kennung == "HKUEB" | Kennung == "HKUMB")
				rsOffen.SetLong("BankLand", 280);
			else
			{
				if (rsAufträge.GetValue("BankLand") == "")
					rsOffen.SetLong("BankLand", 280);
				else
					rsOffen.SetLong("BankLand", MibelixProcs.StringToInt(rsAufträge.GetValue("BankLand")));
			}
			rsOffen.SetValue("Name", rsAufträge.GetValue("Name"));
			// The purpose text goes through AutoText.Get before it is stored, not copied as is.
			rsOffen.SetValue("VWZ", AutoText.Get(rsAufträge.GetValue("VWZ")));
			rsOffen.SetValue("Betrag", rsAufträge.GetValue("Betrag"));
			rsOffen.SetValue("Währung", rsAufträge.GetValue("Währung"));
			rsOffen.SetLong("Kategorie", rsAufträge.GetLong("KategorieID"));
			rsOffen.SetLong("AuftID", rsAufträge.GetLong("ID"));
			rsOffen.SetLong("SammelID", rsAufträge.GetLong("SammelID"));
			// Any exception while copying Notiz is ignored, so the open item is still saved
			// without a note.
			try
			{
				rsOffen.SetValue("Notiz", rsAufträge.GetValue("Notiz"));
			}
			catch (Exception)
			{ }
			rsOffen.Update();
			rsOffen.Close();
		}

		/// <summary>
		/// Keeps the Bestand table in step with a successful order. New or changed orders either
		/// update the linked stock row or add a new one, and then copy recipient, amount and
		/// purpose. Delete orders mark the linked row as Änderung. Any other Kennung changes
		/// nothing.
		/// </summary>
		static void ResultChangedBestand(string Kennung, RecordSet rsAufträge, MibelixHbciAuftrag auftr)
		{
			RecordSet rsBestand = new RecordSet();
			string fq;
			// The outer switch chooses between create/change and delete. The inner switch decides
			// which stock row to open and how to fill it.
			switch (Kennung)
			{
				case "HKCDE":
				case "HKCDN":
				case "HKCSE":
				case "HKCSA":
				case "HKDSE":
				case "HKDSA":
				case "HKBSE":
				case "HKDSC":
				case "HKBME":
				case "HKDME":
				case "HKDMC":

					switch (Kennung)
					{
						case "HKDAN":
						case "HKCDN":
							// Changes to a standing order update the existing stock row found by
							// the order's BestandID.
							rsBestand.Open("SELECT * FROM Bestand WHERE ID = " + rsAufträge.GetLong("BestandID").ToString(), Global.Db);
							rsBestand.SetLong("Status", (int)BestandStatus.Aktiv);
							rsBestand.SetValue("Erstmals", rsAufträge.GetValue("DatumVon"));
							fq = rsAufträge.GetValue("ZeitEinheit");
							// Monthly orders store the day of the month as the run day and weekly
							// ones the weekday; other units leave AusfTag as it was.
							switch (fq)
							{
								case "M":
									// The day is read from index 6 and 7 of DatumVon, the day part
									// when the date is stored as yyyyMMdd.
									rsBestand.SetLong("AusfTag", MibelixProcs.StringToInt(rsAufträge.GetValue("DatumVon").Substring(6, 2)));
									break;
								case "W":
									rsBestand.SetLong("AusfTag", MibelixProcs.HbciDayOfWeek(rsAufträge.GetValue("DatumVon")));
									break;
							}
							rsBestand.SetValue("ZeitEinheit", fq);
							rsBestand.SetLong("Turnus", rsAufträge.GetLong("Turnus"));
							rsBestand.SetValue("Letztmals", rsAufträge.GetValue("DatumBis"));
							break;

						case "HKTUA":
						case "HKCSA":
						case "HKDSA":
							// Changes to scheduled single orders only re-activate the existing row
							// and take over the new run date.
							rsBestand.Open("SELECT * FROM Bestand WHERE ID = " + rsAufträge.GetLong("BestandID").ToString(), Global.Db);
							rsBestand.SetLong("Status", (int)BestandStatus.Aktiv);
							rsBestand.SetValue("AusfDatum", rsAufträge.GetValue("AusfDatum"));
							break;

						case "HKCDE":
							// New orders open an empty recordset with ID 0 and add a row. Its ID
							// is the highest Bestand ID plus one, and its Kennung is the
							// answer-side name of the matching stock list.
							rsBestand.Open("SELECT * FROM Bestand WHERE ID = 0", Global.Db);
							rsBestand.AddNew();
							rsBestand.SetLong("ID", clsDb.FindLastID("Bestand") + 1);
							rsBestand.SetLong("Typ", (int)BestandTyp.Dauerauf);
							rsBestand.SetLong("Status", (int)BestandStatus.Vorhanden);
							rsBestand.SetValue("Kennung", "HICDB");
							rsBestand.SetValue("Erstmals", rsAufträge.GetValue("DatumVon"));
							rsBestand.SetValue("ZeitEinheit", rsAufträge.GetValue("ZeitEinheit"));
							rsBestand.SetLong("Turnus", rsAufträge.GetLong("Turnus"));
							rsBestand.SetValue("Letztmals", rsAufträge.GetValue("DatumBis"));
							break;

						case "HKCSE":
							rsBestand.Open("SELECT * FROM Bestand WHERE ID = 0", Global.Db);
							rsBestand.AddNew();
							rsBestand.SetLong("ID", clsDb.FindLastID("Bestand") + 1);
							rsBestand.SetLong("Typ", (int)BestandTyp.Einmalige);
							rsBestand.SetLong("Status", (int)BestandStatus.Vorhanden);
							rsBestand.SetValue("Kennung", "HICSB");
							rsBestand.SetValue("AusfDatum", rsAufträge.GetValue("AusfDatum"));
							break;

						case "HKDSE":
						case "HKBSE":
						case "HKDSC":
							rsBestand.Open("SELECT * FROM Bestand WHERE ID = 0", Global.Db);
							rsBestand.AddNew();
							rsBestand.SetLong("ID", clsDb.FindLastID("Bestand") + 1);
							rsBestand.SetLong("Typ", (int)BestandTyp.Einzel);
							rsBestand.SetLong("Status", (int)BestandStatus.Vorhanden);
							rsBestand.SetValue("Kennung", "HIDSB");
							rsBestand.SetValue("AusfDatum", rsAufträge.GetValue("AusfDatum"));
							break;

						case "HKDME": // Sammellastschriftauftrag SEPA basisbasiert als Lastschrift lt. Handbuch
						case "HKBME": // Sammellastschriftauftrag SEPA businesbasiert
						case "HKDMC": // Sammellastschriftauftrag SEPA vor COR1
							// For these three Kennungen the stored Kennung is HIDMB.
							rsBestand.Open("SELECT * FROM Bestand WHERE ID = 0", Global.Db);
							rsBestand.AddNew();
							rsBestand.SetLong("ID", clsDb.FindLastID("Bestand") + 1);
							rsBestand.SetLong("Typ", (int)BestandTyp.Sammel);
							rsBestand.SetLong("Status", (int)BestandStatus.Vorhanden);
							if (Kennung == "HKCME")
								rsBestand.SetValue("Kennung", "HICMB");
							else
								rsBestand.SetValue("Kennung", "HIDMB");
							rsBestand.SetValue("AusfDatum", rsAufträge.GetValue("AusfDatum"));
							break;
					}

					// These fields are copied for every create or change Kennung, after the inner
					// switch has opened or added the row.
					rsBestand.SetLong("KontoID", rsAufträge.GetLong("KontoID"));
					rsBestand.SetValue("EmpfKonto", rsAufträge.GetValue("EmpfKonto"));
					rsBestand.SetValue("EmpfBLZ", rsAufträge.GetValue("EmpfBLZ"));
					rsBestand.SetValue("Name", rsAufträge.GetValue("Name"));
					rsBestand.SetValue("Betrag", rsAufträge.GetValue("Betrag"));
					rsBestand.SetValue("Währung", rsAufträge.GetValue("Währung"));
					rsBestand.SetValue("VWZ", rsAufträge.GetValue("VWZ"));
					rsBestand.SetLong("Kategorie", rsAufträge.GetLong("KategorieID"));
					rsBestand.SetValue("Notiz", rsAufträge.GetValue("Notiz"));

					// HIRMS-Segmenterfolgsmeldung (Rückmeldung Transaktionsreferenz)
					if (auftr.AntwortSegmente != null && auftr.AntwortSegmente.Count > 0)
					{
						// The bank's order ID from the first answer segment is stored with the
						// stock row. It is skipped when no segments came back.
						MibelixSegment seg = auftr.AntwortSegmente[0];
						Log.Add("ResultChangedBestand: AntwortSegment = " + seg.Kennung);
						string s = seg.GetValue(Elements.AuftragsID);
						Log.Add("ResultChangedBestand: AuftragsID = " + s);
						rsBestand.SetValue("AuftragsID", s);
					}

					rsBestand.Update();
					break;
				// Delete orders mark the stock row, if one exists, as Änderung instead of removing
				// it.
				case "HKCDL":
				case "HKCSL":
				case "HKDSL":
					rsBestand.Open("SELECT * FROM Bestand WHERE ID = " + rsAufträge.GetLong("BestandID").ToString(), Global.Db);
					if (!rsBestand.EOF)
					{
						rsBestand.SetLong("Status", (int)BestandStatus.Änderung);
						rsBestand.Update();
					}
					break;
				default:
					break;
			}
			rsBestand.Close();
			rsBestand = null;
		}

		/// <summary>
		/// Scans the status codes of entry 0 of the dialog. Code 3072 starts NeueAnmeldedaten, and
		/// every other code is passed over.
		/// </summary>
		public static void CheckDlgInitRueckmeldungen(MibelixDialogBase dlg, clsBank bank)
		{
			MibelixHbciAuftrag auftr = dlg.Auftraege[0];
			for (int n = 0; n < auftr.StatusSegmente.Count; n++)
			{
				MibelixStatusSegment seg = auftr.StatusSegmente[n];
				for (int m = 0; m < seg.StatusElemente.Count; m++)
				{
					MibelixStatusElement el = seg.StatusElemente[m];
					int l;
					int l2 = el.IntCode;
					l = l2;
					switch (l)
					{
						case 3072: NeueAnmeldedaten(el, bank); break;
						default: break;
					}
				}
			}
		}

		/// <summary>
		/// For PIN/TAN access with error 9941, asks the user in a multi-bank run whether to stop
		/// sending so the TAN generator can be synchronized; Yes sets AbortSend and LastErrorCode.
		/// In a single-bank run it records the code and text without asking.
		/// </summary>
		static void CheckTANSync(int BankNr, MibelixDialogBase dlg)
		{
			if (dlg.Zugang.IsPinTan)
			{
				if (dlg.Error.Contains(9941))
				{
					Log.Out(" Dialog : Rückmeldung 9941");
					string msg = dlg.Error.MaxErrorText;
					// The question is asked only when more than one bank is being sent and BankNr
					// is a valid index into that list; the bank's name is read from Items[BankNr].
					if (Global.BankSend.Count > 1 && BankNr < Global.BankSend.Count)
					{
						// Mehrfachbanksendung
						if (BralaLia.MsgBox("Für Institut " + Global.BankSend.Items[BankNr].BankName +  " wurde ein TAN-Fehler zurückgemeldet." + Environment.NewLine + msg + Environment.NewLine + Environment.NewLine + "Möchten Sie den Sendevorgang abbrechen, um den TAN-Generator zu synchronisieren?", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
						{
							Global.AbortSend = true;
							Global.LastErrorCode = 9941;
						}
					}
					else
					{
						Global.LastErrorCode = 9941;
						Global.LastErrorText = dlg.Error.MaxErrorText;
					}
				}
			}
		}

		/// <summary>
		/// Offers to take over new login data from status 3072. With the user's consent it writes
		/// the user ID and customer ID to the bank row and the customer ID to every account of that
		/// bank. A final message reports how many accounts were changed. Empty Params only logs.
		/// </summary>
		static void NeueAnmeldedaten(MibelixStatusElement el, clsBank bank)
		{
			int found = 0;
			Log.Add("3072 - neue Anmeldedaten " + el.Text);
			Log.Add("3072 - Params " + el.Params);

			if (String.IsNullOrEmpty(el.Params))
			{
				Log.Add("3072 - Params leer");
			}
			else
			{
				// Params is split on ':'. "U1:K9" gives user "U1" and customer "K9", and extra
				// parts are ignored. Without ':' the whole value is used for both.
				string[] split = el.Params.Split(new Char[] { ':' });
				String message = "Neue Kennung: " + el.Params;
				string sNeuBenutzer = el.Params;
				string sNeuKunden = el.Params;
				if (split.Length > 1)
				{
					message = "Neue Benutzerkennung: " + split[0] + Environment.NewLine + "Neue Kunden-ID: " + split[1];
					sNeuBenutzer = split[0];
					sNeuKunden = split[1];
				}

				Log.Add("Benutzer = " + sNeuBenutzer);
				Log.Add("KundenID = " + sNeuKunden);

				// Nothing is changed unless the user answers Yes.
				if (MessageBox.Show("Ihr Institut hat neue Anmeldedaten übermittelt. Möchten Sie diese Anmeldedaten automatisch für Ihren Zugang ändern?" +
      					"\n\nSie können diese auch selbst prüfen und ändern in der Kontenverwaltung ('Verwalten > Konten verwalten')." +
   						"\n\n" + el.Text + Environment.NewLine + Environment.NewLine + message,
   						"Neue Anmeldedaten", 
   						MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
				{
					RecordSet rs = new RecordSet("SELECT * FROM BankDaten WHERE ID = " + bank.BankID.ToString(), Global.Db);
					if (rs.EOF)
					{
						Log.Add("Bank nicht gefunden: " + bank.BankID.ToString());
						MessageBox.Show("Institut wurde nicht gefunden", "Neue Anmeldedaten", MessageBoxButton.OK, MessageBoxImage.Error);
					}
					else
					{
						rs.SetValue("Benutzerkennung", sNeuBenutzer);
						rs.SetValue("KundenID", sNeuKunden);
						rs.Update();
						Log.Add("Bankdaten geändert");
						// Every account of the bank gets the new customer ID. found counts them
						// and picks the final message: 0, 1 or the count.
						RecordSet rsKonto = new RecordSet("SELECT * FROM Konten WHERE BankID = " + bank.BankID.ToString(), Global.Db);
						Log.Add("Konten RecordCount = " + rsKonto.RecordCount.ToString());
						if (rsKonto.RecordCount > 0)
						{
							while (!rsKonto.EOF)
							{
								rsKonto.SetValue("KundenID", sNeuKunden);
								rsKonto.MoveNext();
								found++;
							}
							rsKonto.Update();
							Log.Add("Konten: KundenID geändert");
						}
						rsKonto.Close();
					}
					rs.Close();
					Log.Add("Geändert für " + found.ToString() + " Konten");
					// found stays 0 when the bank row was missing, so the zero-account message
					// follows the error box.
					if (found == 0)
					{
						MessageBox.Show("Die Anmeldedaten wurden für den Zugang geändert.", "Neue Anmeldedaten", MessageBoxButton.OK, MessageBoxImage.Information);
					}
					else if (found == 1)
					{
						MessageBox.Show("Die Anmeldedaten wurden für den Zugang und das zugeordnete Konto geändert.", "Neue Anmeldedaten", MessageBoxButton.OK, MessageBoxImage.Information);
					}
					else
					{
						MessageBox.Show("Die Anmeldedaten wurden für den Zugang und die " + found.ToString() + " zugeordneten Konten geändert.", "Neue Anmeldedaten", MessageBoxButton.OK, MessageBoxImage.Information);
					}
				}
			}
		}

		/// <summary>
		/// Writes a successful batch order stock answer into the database under the answer Kennung.
		/// Failed answers are ignored.
		/// </summary>
		static void ResultSammelBestand(string Kennung, MibelixHbciAuftrag auftr, int KontoID, MibelixHbciStatus Status)
		{
			Log.Add("ResultSepaSammelBestand: Status = " + Convert.ToString(Status));
			if (Status == MibelixHbciStatus.Success || Status == MibelixHbciStatus.Warning)
			{
				Log.Add("ResultSepaSammelBestand: WriteBestandToDB");
				// The answer Kennung is "HI" plus the last three characters, so HKCMB becomes
				// HICMB.
				string sk = "HI" + MibelixProcs.Right(Kennung, 3);
				clsDb.WriteSammelBestandToDb(sk, KontoID, auftr);
			}
		}

		/// <summary>
		/// Replaces the account's batch list (Zahlungsverkehr) with the bank's answer on Success or
		/// Warning. All old rows are deleted first, then one row per answer segment is added.
		/// Exceptions are logged and shown.
		/// </summary>
		static void ResultBAZ(MibelixHbciAuftrag auftr, int KontoID, MibelixHbciStatus Status)
		{
			try
			{
				Log.Add("ResultBAZ: Status = " + Status.ToString());
				if (Status == MibelixHbciStatus.Success || Status == MibelixHbciStatus.Warning)
				{
					//4 Löschen, falls erfolgreich
					Log.Add("ResultBAZ: Delete");
					// The delete runs before the segment count is checked, so a successful answer
					// without segments leaves the list empty.
					Global.Db.Execute("DELETE FROM Zahlungsverkehr WHERE KontoID = " + KontoID.ToString());

					//5 BAZ-Container in Datenbank schreiben falls noch welche vorhanden waren 
					int id = clsDb.FindLastID("Zahlungsverkehr");
					Log.Add("ResultBAZ: Count = " + auftr.AntwortSegmente.Count.ToString());
					if (auftr.AntwortSegmente.Count > 0)
					{
						// New IDs follow the highest Zahlungsverkehr ID that was read after the
						// delete.
						RecordSet rsZAW = new RecordSet("SELECT * FROM Zahlungsverkehr WHERE ID = 0", Global.Db);
						foreach (MibelixSegment seg in auftr.AntwortSegmente)
						{
							rsZAW.AddNew();
							id++;
							string a = seg.GetValue(Elements.Batch, SubElements.BeginningDate);
							string b = seg.GetValue(Elements.Batch, SubElements.Amount);
							Log.Add(" " + id.ToString() + " " + a + " " + b);

							rsZAW.SetLong("ID", id);
							rsZAW.SetLong("KontoID", KontoID);
							rsZAW.SetLong("Status", 0);
							rsZAW.SetValue("AuftragsID", seg.GetValue(Elements.AuftragsID));
							// Credit/debit mark "G" means Gutschrift; any other value, including
							// empty, is stored as Lastschrift.
							if (seg.GetValue(Elements.Batch, SubElements.CreditDebitMark) == "G")
							{
								rsZAW.SetValue("GutLast", "Gutschrift");
								Log.Add("    Gutschrift, Name " + seg.GetValue(Elements.Batch, SubElements.Name));
							}
							else
							{
								rsZAW.SetValue("GutLast", "Lastschrift");
								Log.Add("    Lastschrift, Name " + seg.GetValue(Elements.Batch, SubElements.Name));
							}
							rsZAW.SetLong("Anzahl", seg.GetIntValue(Elements.Batch, SubElements.NumTransactions));
							rsZAW.SetValue("AusführungsDatum", a);
							rsZAW.SetValue("Betrag", b);
							rsZAW.SetLong("Flags", seg.GetIntValue(Elements.Batch, SubElements.Flags));
							rsZAW.SetValue("DateiID", seg.GetValue(Elements.Batch, SubElements.DFUeAID));
							rsZAW.SetValue("Einreichername", seg.GetValue(Elements.Batch, SubElements.Name));
							// The creation date and time are stored as one text joined by ':'.
							string c = seg.GetValue(Elements.Batch, SubElements.FileCreationDate) + ":" + seg.GetValue(Elements.Batch, SubElements.FileCreationTime);
							Log.Add("Erstelldatum: " + c);
							rsZAW.SetValue("ErstellDatum", c);
							rsZAW.SetValue("ZusatzInfo", seg.GetValue(Elements.Batch, SubElements.AdditionalTransactionInformation));
							rsZAW.SetValue("HashWert", seg.GetValue(Elements.Batch, SubElements.FileHash));
						}
						rsZAW.Update();
						rsZAW.Close();
					}
				}
			}
			catch (Exception ex)
			{
				Log.Add("Error: " + ex.ToString());
				MessageBox.Show(ex.Message, "Result BAZ");
			}
		}

		/// <summary>
		/// Writes a successful standing order stock answer as HICDB; the last argument passed to
		/// WriteBestandToDb is false.
		/// </summary>
		static void ResultCDB(int KontoID, MibelixHbciAuftrag auftr, MibelixHbciStatus Status)
		{
			Log.Add("ResultCDB: Status = " + Status.ToString());
			if (Status == MibelixHbciStatus.Success || Status == MibelixHbciStatus.Warning)
			{
				Log.Add("ResultCDB: WriteBestandToDB");
				clsDb.WriteBestandToDb("HICDB", KontoID, auftr, false);
			}
		}

		/// <summary>
		/// Writes a successful scheduled transfer stock answer as HICSB, with the same false
		/// argument as ResultCDB.
		/// </summary>
		static void ResultCSB(int KontoID, MibelixHbciAuftrag auftr, MibelixHbciStatus Status)
		{
			Log.Add("ResultCSB: Status = " + Status.ToString());
			if (Status == MibelixHbciStatus.Success || Status == MibelixHbciStatus.Warning)
			{
				Log.Add("ResultCSB: WriteBestandToDB");
				clsDb.WriteBestandToDb("HICSB", KontoID, auftr, false);
			}
		}

		/// <summary>
		/// Same pattern for HIDDB, but WriteBestandToDb gets true as its last argument.
		/// </summary>
		static void ResultDDB(MibelixHbciAuftrag auftr, int KontoID, MibelixHbciStatus Status)
		{
			Log.Add("ResultDDB: Status = " + Status.ToString());
			if (Status == MibelixHbciStatus.Success || Status == MibelixHbciStatus.Warning)
			{
				Log.Add("ResultDDB: WriteBestandToDB");
				clsDb.WriteBestandToDb("HIDDB", KontoID, auftr, true);
			}
		}

		/// <summary>
		/// Same pattern for HIDBS, with true as the last argument.
		/// </summary>
		static void ResultDBS(MibelixHbciAuftrag auftr, int KontoID, MibelixHbciStatus Status)
		{
			Log.Add("ResultDBS: Status = " + Convert.ToString(Status));
			if (Status == MibelixHbciStatus.Success || Status == MibelixHbciStatus.Warning)
			{
				Log.Add("ResultDBS: WriteBestandToDB");
				clsDb.WriteBestandToDb("HIDBS", KontoID, auftr, true);
			}
		}

		/// <summary>
		/// Writes the bank messages, the final status and the TAN into the current order row. It
		/// moves the order to the sent orders on Success or Warning. Orders without a database ID
		/// are skipped.
		/// </summary>
		static void LeseRueckmeldungen(int ID, MibelixHbciStatus Status, MibelixHbciAuftrag auftr, RecordSet rsAufträge)
		{
			if (ID > 0)
			{
				string msg = "";
				// Messages are taken as in ResultFreischaltung: HIRMS ones, or the single message.
				// Each becomes "text (code)" followed by a tab.
				foreach (MibelixMeldung m in auftr.Meldungen.Items)
				{
					if (m.Kennung == "HIRMS" || auftr.Meldungen.Count == 1)
					{
						msg = msg + m.Text + " (" + m.Code.ToString() + ")\t";
					}
				}
				Log.Add("Rückmeldungen: " + msg);
				rsAufträge.SetValue("ErrText", msg);
				// For FailedNotSent and for signed orders that failed, a fixed text replaces the
				// bank messages stored just above.
				switch (Status)
				{
					case MibelixHbciStatus.Success:
						rsAufträge.SetLong("Status", (int)StatusArt.Fehlerfrei);
						break;
					case MibelixHbciStatus.Warning:
						rsAufträge.SetLong("Status", (int)StatusArt.OKmitFehler);
						break;
					case MibelixHbciStatus.FailedNotSent:
						rsAufträge.SetLong("Status", (int)StatusArt.Fehler);
						rsAufträge.SetValue("ErrText", "Auftrag nicht gesendet");
						rsAufträge.SetLong("Flags", rsAufträge.GetLong("Flags") | (int)FlagArt.kip);
						break;
					case MibelixHbciStatus.Failed:
						// A signed order that failed may already have reached the bank, so it is
						// marked as an error and kept back. An unsigned one goes back to Entwurf.
						if (auftr.Typ == MibelixAuftragsTyp.Signiert)
						{
							rsAufträge.SetLong("Status", (int)StatusArt.Fehler);
							rsAufträge.SetValue("ErrText", "ACHTUNG: Auftrag gesendet, Status unklar. Bitte prüfen Sie anhand Ihrer Umsätze, ob der Auftrag gesendet wurde. Bitte erst dann ggf. nochmal senden!");
							rsAufträge.SetLong("Flags", rsAufträge.GetLong("Flags") | (int)FlagArt.kip);
						}
						else
							rsAufträge.SetLong("Status", (int)StatusArt.Entwurf);
						break;
					// ohne Flag.kip = wird beim nächsten Senden wieder hervorgeholt
					// mit Flag.kip = nicht wieder hervorgeholt
					case MibelixHbciStatus.Aborted:
						rsAufträge.SetLong("Status", (int)StatusArt.Fehler);
						rsAufträge.SetLong("Flags", rsAufträge.GetLong("Flags") | (int)FlagArt.kip);
						break;
					default:
						break;
				}
				// The TAN is stored for every status, before any move to the sent orders.
				rsAufträge.SetValue("TAN", auftr.TAN);
				switch (Status)
				{
					case MibelixHbciStatus.Success:
					case MibelixHbciStatus.Warning:
						Log.Add("MoveToSent");
						// Only a successful order is moved; this is the last step for its row.
						clsDb.SetAuftragAsSent(rsAufträge);
						break;
				}
			}
		}

		/// <summary>
		/// Handles batch orders. On success it sets the receipt type, then adds an open item or
		/// updates the stock. For orders from a batch (SammelID set, SendDirekt 0) it runs the
		/// batch error check and, on success, the batch follow-up steps. Exceptions are logged and
		/// shown.
		/// </summary>
		static void SammelResult(int KontoID, string Kennung, MibelixHbciStatus Status, RecordSet rsAufträge, MibelixHbciAuftrag auftr)
		{
			try
			{
				if (Status == MibelixHbciStatus.Success || Status == MibelixHbciStatus.Warning)
				{
					Log.Add("Sammelauftrag - erfolgreich");
					// Batch transfers get receipt type 1; every other Kennung here gets 3.
					if (Kennung == "HKCCM" || Kennung == "HKCME" || Kennung == "HKIPM")
					{
						Log.Add("Sammelüberweisung - Beleg-Flag gesetzt");
						rsAufträge.SetLong("Beleg", 1);
						rsAufträge.Update();
					}
					else
					{
						Log.Add("Sammellastschrift - Beleg-Flag gesetzt");
						rsAufträge.SetLong("Beleg", 3);
						rsAufträge.Update();
					}

					// Of the Kennungen routed here, HKCCM and HKIPM add an open item; the rest go
					// to ResultChangedBestand.
					if (Kennung == "HKCCM" || Kennung == "HKIPM" || Kennung == "HKSUB" || Kennung == "HKSLA")
					{
						AddToOffen(KontoID, Kennung, rsAufträge);
					}
					else
					{    // Einzelbestand ersetzen
						ResultChangedBestand(Kennung, rsAufträge, auftr);
					}
				}
				// The batch error check runs whatever the status. SammelNachSend and then
				// MultiPayNachSend run only after a successful send, for the same SammelID.
				if (rsAufträge.GetLong("SendDirekt") == 0 && rsAufträge.GetLong("SammelID") != 0)
				{
					clsSammel.SammelCheckError(auftr, rsAufträge);
					if (Status == MibelixHbciStatus.Success || Status == MibelixHbciStatus.Warning)
					{
						int sid = rsAufträge.GetLong("SammelID");
						clsSammel.SammelNachSend(sid);
						clsSammel.MultiPayNachSend(sid);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Add("SammelResult: " + ex.ToString());
				MessageBox.Show("Fehler bei SammelResult:" + ex.ToString(), "SammelResult", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
	}
}
