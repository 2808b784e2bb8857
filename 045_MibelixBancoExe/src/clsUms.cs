/*
 * Handles planned bookings (rows in Bestand) and single transactions (rows in Umsätze): creating
 * plans, matching them against existing transactions, and per-transaction actions such as split
 * editing, attaching a document path, counter-bookings, read marking and setting an offline
 * account's starting balance. NeuePlanung and PlanEmpfLegitim each insert a Bestand row and pass
 * it to PlanCheckUms. PlanCheckUms scans transactions, moves the row's AusfDatum forward through
 * NextTermin, and may clear a flag on the matched transactions. UmsZahlungErstellen routes a
 * transaction to one of these paths or to a prefilled payment or planning page. The static
 * UmsRootPath is shared by the document-path methods and must be loaded by UmsBelegRootLesen
 * before UmsDateiZuordnen uses it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using System.Text;
using Mibelix.Banco.Exe;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;
using static Mibelix.Banco.Option.BralaLia;
using Mibelix.Banco.Db;
using Mibelix.Banco.Update;
using Mibelix.Banco.Print;
using Mibelix.Banco.Export;
using Mibelix.Banco.Import;
using Mibelix.Banco.Archiv;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Login;


namespace Mibelix.Banco.Exe
{
	static internal class clsUms
	{
		/// <summary>
		/// Inserts a recurring plan with time unit "M" and currency EUR, with both the first and
		/// the next execution date set to Datum. It then reopens the row by its new ID so that
		/// PlanCheckUms works on the stored row. Returns PlanCheckUms's result, which is true only
		/// when the user agreed to clear flags; returns false after any exception.
		/// </summary>
		public static bool NeuePlanung(int KontoID, string EmpfKonto, string EmpfBLZ, string Name, string Betrag, string Vwz, string Datum, int Typ, int Turnus, int KatID)
		{
			try
			{
				string strTyp;
				int newID;
				// This set is opened only as a target for AddNew; none of the rows it selects are
				// read.
				var rs = new RecordSet("SELECT * FROM Bestand WHERE ID = 0", User.Db);
				rs.AddNew();

				// IDs are assigned here rather than by the database: the highest existing Bestand
				// ID plus one.
				newID = clsDb.FindLastID("Bestand") + 1;
				rs.SetLong("ID", newID);
				rs.SetLong("Typ", Typ);
				rs.SetLong("KontoID", KontoID);
				rs.SetValue("EmpfKonto", EmpfKonto);
				rs.SetValue("EmpfBLZ", EmpfBLZ);
				rs.SetValue("Name", Name);
				rs.SetValue("Betrag", Betrag);
				rs.SetValue("Währung", "EUR");
				rs.SetValue("Vwz", Vwz);
				rs.SetLong("Kategorie", KatID);
				// "M" makes NextTermin count Turnus in months, so a Turnus of 3 plans every third
				// month.
				rs.SetValue("ZeitEinheit", "M");
				rs.SetLong("Turnus", Turnus);
				rs.SetValue("Erstmals", Datum);
				rs.SetValue("AusfDatum", Datum);
				rs.SetValue("Letztmals", "");
				rs.Update();
				rs.Close();

				// PlanCheckUms reads Typ, AusfDatum, ZeitEinheit, Turnus and the recipient fields
				// from this set and may write AusfDatum back through it.
				rs.Open("SELECT * FROM Bestand WHERE ID = " + newID.ToString(), User.Db);

				// The wording of the confirmation depends only on Typ: eLast, eIn, and every other
				// value are reported as an expense.
				if (Typ == (int)mibelixLoopType.eLast)
				{
					strTyp = "regelmäßige Lastschrift";
				}
				else if (Typ == (int)mibelixLoopType.eIn)
				{
					strTyp = "geplante Einnahme";
				}
				else
				{
					strTyp = "geplante Ausgabe";
				}

				BralaLia.MsgBox("Die " + strTyp + " wurde angelegt. Sie können diese " + "jederzeit im Bereich 'Planung' bearbeiten.");
					
				bool bResult = PlanCheckUms(rs);
				rs.Close();
				return bResult;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "modUms.NeuePlanung");
				return false;
			}
		}
		
		/// <summary>
		/// Saves a legitimised recipient as an eLimit plan with no time unit and Turnus 0. The
		/// still-open insert set is passed straight to PlanCheckUms without reopening. PlanCheckUms
		/// runs only when a recipient account is given, so without one the row is saved but the
		/// method returns false.
		/// </summary>
		public static bool PlanEmpfLegitim(int KontoID, string EmpfKonto, string EmpfBLZ, string Name, string Betrag, string Vwz, string Datum, int KatID)
		{
			try
			{
				bool bResult = false;
				var rs = new RecordSet("SELECT * FROM Bestand WHERE ID = 0", User.Db);
				rs.AddNew();

				int newID = clsDb.FindLastID("Bestand") + 1;
				rs.SetLong("ID", newID);
				rs.SetLong("Typ", (int)mibelixLoopType.eLimit);
				rs.SetLong("KontoID", KontoID);
				rs.SetValue("EmpfKonto", EmpfKonto);
				rs.SetValue("EmpfBLZ", EmpfBLZ);
				rs.SetValue("Name", Name);
				rs.SetValue("Betrag", Betrag);
				rs.SetValue("Währung", "EUR");
				rs.SetValue("Vwz", Vwz);
				rs.SetLong("Kategorie", KatID);
				rs.SetValue("ZeitEinheit", "");
				rs.SetLong("Turnus", 0);
				rs.SetValue("Erstmals", Datum);
				rs.SetValue("AusfDatum", Datum);
				rs.SetValue("Letztmals", "");
				rs.SetLong("AusfTag", 2);
				rs.Update();

				// An empty EmpfKonto would make PlanCheckUms treat the account as matching any
				// transaction, so matching is not run in that case.
				if (string.IsNullOrEmpty(EmpfKonto))
				{
					BralaLia.MsgBox("Dieser Empfänger hat keine IBAN. " + 
						"Deshalb ist ein automatischer Abgleich leider nicht möglich.\n" + 
						"Er wurde als legitimierter Empfänger angelegt.\n" + 
						"Sie können diesen unter 'Planung' bearbeiten, um Bedingungen " + 
						"für eine automatische Erkennung hinzuzufügen.");
				}
				else
				{
					BralaLia.MsgBox("Der Empfänger wurde für Lastschriften von Ihrem Konto legitimiert. Sie können " + 
						"diesen unter 'Planung' bearbeiten, um z. B. einen maximalen Betrag hinzuzufügen.");
						
					bResult = PlanCheckUms(rs);
				}

				rs.Close();
				return bResult;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "modUms.PlanEmpfLegitim");
				return false;
			}
		}

		/// <summary>
		/// For eLast and eLimit, candidates are the active account's transactions flagged
		/// UmsatzPlanungUngeprueft; for other types, candidates are all transactions from five days
		/// before AusfDatum onward. A match needs an equal amount, account and bank code. eLimit
		/// only collects the matching IDs. Other types align the expected date to each matched
		/// booking within a window of under five days and store it in AusfDatum. Returns true only
		/// when the user confirmed clearing the flags; returns false otherwise or on error.
		/// </summary>
		public static bool PlanCheckUms(RecordSet rsBestand)
		{
			// Holds the last stage reached so that the error message can show where the exception
			// happened.
			string sStep = "";

			try
			{
				DateTime dtTermin, dtBuch;
				bool bFirst;
				string sZeitEinheit;
				int iTurnus;
				bool bIBANCheck = false;
				int i;
				double dBetragEx, dBetrag;
				string sKonto, sBLZ;
				List<int> arrIDs = new List<int>();
				RecordSet rsUmsatz;

				int iTyp = rsBestand.GetLong("Typ");

				// dtTermin is the next expected due date and is moved along as matching bookings
				// are found.
				dtTermin = MibelixProcs.ConvHbci2Date(rsBestand.GetValue("AusfDatum"));

				sStep = "Open";
				// The single | evaluates both comparisons but gives the same result as ||.
				if (iTyp == (int)mibelixLoopType.eLast | iTyp == (int)mibelixLoopType.eLimit)
				{
					//Durchsuchen aller ungeprüften Umsätze
					rsUmsatz = new RecordSet("SELECT * FROM Umsätze WHERE KontoID = " + 
						User.AktivKontoId.ToString() + " AND Flags = " + ((int)mibelixFlags.UmsatzPlanungUngeprueft).ToString() +
						" ORDER BY BuchungsID", User.Db);
				}
				else
				{
					//Durchsuchen nur von fünf Tagen um den Planungsstart herum
					dtBuch = dtTermin.AddDays(-5);
					// Here dtBuch is used as the lower date bound. For example, AusfDatum 10 March
					// searches from 5 March on, with no upper bound.
					rsUmsatz = new RecordSet("SELECT * FROM Umsätze WHERE KontoID = " + 
						User.AktivKontoId.ToString() + " AND Buchungsdatum >= '" + MibelixProcs.ConvDate2Hbci(dtBuch) + 
						"' ORDER BY BuchungsID", User.Db);
				}

				sStep = "StateOpen";
				// When the set is not open, the loop is skipped and arrIDs stays empty, so no
				// prompt follows.
				if (rsUmsatz.State() == 1)
				{

					bFirst = true;

					sStep = "ZeitEinheit";
					sZeitEinheit = rsBestand.GetValue("ZeitEinheit");
					sStep = "Turnus";
					iTurnus = rsBestand.GetLong("Turnus");

					// For eLimit the expected amount is 0. dBetrag is then never read and stays 0,
					// so the amount test always passes and only account and bank code decide the
					// match.
					if (iTyp == (int)mibelixLoopType.eLimit)
					{
						dBetragEx = 0;
					}
					else
					{
						dBetragEx = MibelixProcs.BetragWert(rsBestand.GetValue("Betrag"));
					}
					
					sKonto = rsBestand.GetValue("EmpfKonto");
					sBLZ = rsBestand.GetValue("EmpfBLZ");

					// A plan account in IBAN form is compared unchanged. Classic account numbers
					// are padded to 10 digits and bank codes to 8 digits (e.g. "12345" becomes
					// "0000012345"), and transaction values get the same padding so that leading
					// zeros cannot prevent a match.
					if (sKonto != "")
					{
						if (clsSepa.IsIBAN(sKonto))
						{bIBANCheck = true;}
						else
						{sKonto = sKonto.PadLeft(10, '0');}
					}
					if (sBLZ != "") {sBLZ = sBLZ.PadLeft(8, '0');}

					while (!rsUmsatz.EOF)
					{
						sStep = "Do Start";

						dBetrag = 0;
						// The transaction amount is only read when a non-zero amount is expected;
						// otherwise both values stay 0.
						if (dBetragEx != 0)
						{
							dBetrag = MibelixProcs.BetragWert(rsUmsatz.GetValue("Betrag"));
						}

						string sKontoChk = "";
						string sBLZChk = "";
						// In IBAN mode, a transaction that already carries an IBAN copies the
						// plan's bank code, so only the IBAN decides. For a classic transaction,
						// the account is converted by GetIBANAndBIC and the bank code is emptied,
						// so it matches only a plan without a bank code.
						if (bIBANCheck) 
						{
							sKontoChk = rsUmsatz.GetValue("KontoNummer");
							if (clsSepa.IsIBAN(sKontoChk)) 
							{
								sBLZChk = sBLZ;
							}
							else
							{
								sBLZChk = rsUmsatz.GetValue("BLZ_Konto");
								clsSepa.GetIBANAndBIC(ref sKontoChk, ref sBLZChk);
								sBLZChk = "";
							}
						}
						else
						{
							// An empty plan field leaves its check value empty, so that field
							// matches every transaction.
							if (sKonto != "")
							{
								sKontoChk = rsUmsatz.GetValue("KontoNummer").PadLeft(10, '0');
							}
							if (sBLZ != "")
							{
								sBLZChk = rsUmsatz.GetValue("BLZ_Konto").PadLeft(8, '0');
							}
						}

						sStep = "IF";
						// Amounts are compared as exact doubles, so 12.5 and 12.50 match only if
						// BetragWert returns identical values.
						if (dBetrag == dBetragEx & sKonto == sKontoChk & sBLZ == sBLZChk)
						{
							// Legitimised recipients collect every match without any date logic.
							if (iTyp == (int)mibelixLoopType.eLimit)
							{
								arrIDs.Add(rsUmsatz.GetLong("ID"));
							}
							else
							{
								dtBuch = MibelixProcs.ConvHbci2Date(rsUmsatz.GetValue("Buchungsdatum"));

								if (iTyp == (int)mibelixLoopType.eLast)
								{
									sStep = "Typ Las";
									// Only for the first matching direct debit: if it was booked
									// before the expected date, the date is stepped back by whole
									// periods. Example: expected 15 March, monthly, booked 14
									// January gives 15 February (still 32 days after), then 15
									// January (1 day), where the loop stops.
									if (bFirst)
									{
										bFirst = false;
										if (dtBuch < dtTermin && iTurnus > 0)
										{
											// The loop stops when the unit is invalid (null), when
											// the date is within the window, or when the date is
											// no longer after the booking.
											while(true) {
												var p = NextTermin(dtTermin, sZeitEinheit, iTurnus, true);
												if (!p.HasValue)
												{
													break;
												}
												dtTermin = p.Value;
												if (Math.Abs(dtTermin.Subtract(dtBuch).Days) < 5)
												{
													break;
												}
												if (!(dtTermin > dtBuch))
												{
													break;
												}
											};
										}
									}
								}
								sStep = "Next";
								// Moves forward one period at a time while the date is five or
								// more days away and still before the booking. Example: monthly
								// from 15 January, booked 20 March gives 15 February (33 days), 15
								// March (exactly 5, still outside), then 15 April. That date is
								// after the booking, so the loop stops without a match.
								while (Math.Abs(dtTermin.Subtract(dtBuch).Days) >= 5)
								{
									if (dtTermin < dtBuch)
									{
										var p = NextTermin(dtTermin, sZeitEinheit, iTurnus, false);
										if (!p.HasValue)
										{
											break;
										}
										dtTermin = p.Value;
									}
									else
									{
										break;
									}
								}

								//Wenn eine wiederkehrende Zahlung einen Termin gefunden hat
								if (Math.Abs(dtTermin.Subtract(dtBuch).Days) < 5)
								{
									// Only rows still flagged are collected, because in the
									// date-range query for incomes and expenses rows can carry
									// other flags. After a hit, the expected date moves on one
									// period so that the next booking is compared with the
									// following due date.
									if (rsUmsatz.GetLong("Flags") == (int)mibelixFlags.UmsatzPlanungUngeprueft)
									{
										//markierung entfernen
										arrIDs.Add(rsUmsatz.GetLong("ID"));
									}
									
									//weiter zum naechsten
									dtTermin = NextTermin(dtTermin, sZeitEinheit, iTurnus, false).Value;
								}
								
								// AusfDatum is written after every matching transaction, so the
								// stored value ends as the date computed for the last match.
								sStep = "Update";
								
								rsBestand.SetValue("AusfDatum", MibelixProcs.ConvDate2Hbci(dtTermin));
								rsBestand.Update();
							}
						}

						rsUmsatz.MoveNext();
					}
				}

				sStep = "Meldung";
				// For planned incomes and expenses the collected IDs are not used, and the method
				// returns false.
				if (iTyp == (int)mibelixLoopType.eLast || iTyp == (int)mibelixLoopType.eLimit)
				{
					if (arrIDs.Count > 0)
					{
						if (BralaLia.MsgBox("Es wurden " + arrIDs.Count.ToString() + " passende " + 
							"markierte Lastschriften in den vorhandenen Umsätzen gefunden.\n" + 
							"Soll die Markierung dieser Lastschriften entfernt werden?",
							MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
						{
							// Rewinds and sets Flags to UmsatzNormal on each row whose ID was
							// collected; a single Update after the loop stores the changes, as in
							// ReadRS.
							rsUmsatz.MoveFirst();
							while (!rsUmsatz.EOF)
							{
								for (i = 0; i < arrIDs.Count; i++)
								{
									if (arrIDs[i] == rsUmsatz.GetLong("ID"))
									{
										rsUmsatz.SetLong("Flags", (int)mibelixFlags.UmsatzNormal);
									}
								}
								rsUmsatz.MoveNext();
							}
							rsUmsatz.Update();
							rsUmsatz.Close();
							return true;
						}
					}

					rsUmsatz.Close();
				}

				return false;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message + Environment.NewLine + sStep, "clsUms.PlanCheckUms");
				return false;
			}
		}

		/// <summary>
		/// Shifts a date by Turnus months for "M" or Turnus weeks for "W", backward when bBack is
		/// set. Any other unit shows a message and returns null. AddMonths clamps to the month's
		/// end, so 31 January plus one month gives the last day of February, and later steps start
		/// from that day.
		/// </summary>
		static private DateTime? NextTermin(DateTime Datum, string Zeit, int Turnus, bool bBack = false)
		{
			if (bBack) Turnus = -Turnus;
			
			if (Zeit == "M")
				return Datum.AddMonths(Turnus);
			else if (Zeit == "W")
				return Datum.AddDays(Turnus * 7);
			else
			{
				BralaLia.MsgBox("Ungültige Zeiteinheit: " + Zeit, "NextTermin");
				return null;
			}
		}

		/// <summary>
		/// Advances AusfDatum by one period and writes it only when the result is later, so a
		/// Turnus of 0 or a negative Turnus leaves the stored date unchanged.
		/// </summary>
		public static void PlanNextTermin(RecordSet rsBestand)
		{
			try
			{
				DateTime dtAusf, dtTermin;
				string sZeit = rsBestand.GetValue("ZeitEinheit");
				int iTurnus = rsBestand.GetLong("Turnus");

				if (iTurnus != 0)
				{
					dtAusf = MibelixProcs.ConvHbci2Date(rsBestand.GetValue("AusfDatum"));
					dtTermin = NextTermin(dtAusf, sZeit, iTurnus).Value;
					if (dtTermin > dtAusf)
					{
						rsBestand.SetValue("AusfDatum", MibelixProcs.ConvDate2Hbci(dtTermin));
						rsBestand.Update();
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "modUms.PlanNextTermin");
			}
		}

		/// <summary>
		/// Passes the transaction to the modal split dialog, releases the form's reference once it
		/// closes, and returns the dialog's own Result flag.
		/// </summary>
		public static bool UmsSplitEdit(RecordSet rsUms)
		{
			try
			{
				frmSplitbuchung frmSplit = new frmSplitbuchung();
				frmSplit.rsUms = rsUms;
				frmSplit.Betrag = MibelixProcs.BetragWert(rsUms.GetValue("Betrag"));
				frmSplit.BuchungsID = rsUms.GetValue("BuchungsID");
				frmSplit.KontoID = rsUms.GetLong("KontoID");
				frmSplit.ShowDialog();
				frmSplit.rsUms = null;
				return (frmSplit.Result);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString(), "UmsSplitEdit");
				return false;
			}
		}

		/// <summary>
		/// Opens the rule editor for a split-booking rule tied to this transaction's ID and returns
		/// the dialog outcome.
		/// </summary>
		public static bool UmsSplitRegel(RecordSet rsUms)
		{
			frmRegelEdit frmRegel = new frmRegelEdit((int)clsUmsatzRegeln.enUmsRegelTyp.SplitBuchung, rsUms.GetLong("ID"));
			frmRegel.ShowDialog();
			return (bool)frmRegel.DialogResult;
		}

		/// <summary>
		/// Requires the AdminOptionen permission. A stored relative path is resolved against
		/// UmsRootPath for display, and bRel is true whenever any path is stored. On confirmation
		/// with Relativ chosen, the root is saved first and the path is stored relative to it;
		/// otherwise the path is stored as entered. Returns true only when something was written.
		/// </summary>
		public static bool UmsDateiZuordnen(RecordSet rsUms)
		{
			if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.AdminOptionen, true))
			{
				string sPfad = rsUms.GetValue("Datei");
				bool bRel;
				if (sPfad == "")
				{
					bRel = false;
				}
				else
				{
					try
					{
						if (!Path.IsPathRooted(sPfad))
							sPfad = BralaLia.GetFullPath(UmsRootPath, sPfad);
					}
					catch (Exception){}
					bRel = true;
				}

				frmUmsBelegPfad frmPfad = new frmUmsBelegPfad(bRel, sPfad, rsUms.GetValue("Datei"));
				frmPfad.RootPath = UmsRootPath;
				frmPfad.Pfad = sPfad;
				frmPfad.ShowDialog();
				if (frmPfad.Result)
				{
					sPfad = frmPfad.Pfad;
					// UmsBelegRootSave must run first, because GetRelativePath uses UmsRootPath,
					// which that call updates.
					if (frmPfad.Relativ && sPfad != "")
					{
						UmsBelegRootSave(frmPfad.RootPath);
						sPfad = BralaLia.GetRelativePath(frmPfad.Pfad, UmsRootPath);
					}
					rsUms.SetValue("Datei", sPfad);
					rsUms.Update();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Cached root folder for document paths; it stays null until UmsBelegRootLesen runs.
		/// </summary>
		public static string UmsRootPath;

		public static void UmsBelegRootLesen()
		{
			// Reads the Daten row whose Typ marks the transaction root path into the shared field.
			var rsDaten = new RecordSet("SELECT * FROM Daten WHERE Typ = " + ((int)mibelixData.eUmsatzRootPath).ToString(), User.Db);
			UmsRootPath = rsDaten.GetValue("Daten");
			rsDaten.Close();
			rsDaten = null;
		}

		public static void UmsBelegRootSave(string Pfad)
		{
			var rsDaten = new RecordSet("SELECT * FROM Daten WHERE Typ = " + ((int)mibelixData.eUmsatzRootPath).ToString(), User.Db);
			// A new row is added when the cached root is empty or no row exists; otherwise the row
			// found by the query is overwritten.
			if (UmsRootPath == "" || rsDaten.EOF)
			{
				rsDaten.AddNew();
				rsDaten.SetLong("ID", clsDb.FindLastID("Daten") + 1);
				rsDaten.SetLong("Typ", (int)mibelixData.eUmsatzRootPath);
			}
			rsDaten.SetValue("Daten", Pfad);
			UmsRootPath = Pfad;
			rsDaten.Update();
			rsDaten.Close();
			rsDaten = null;
		}

		/// <summary>
		/// Routes a transaction. With bLegitim it saves a legitimised recipient. With bEdit it
		/// opens a prefilled planning or payment page and returns false. Otherwise it creates a
		/// plan directly through NeuePlanung with the given Turnus. The amount is copied only when
		/// the ZahlEmpfBetrag flag or bPlanung is set.
		/// </summary>
		public static bool UmsZahlungErstellen(RecordSet rsUms, bool bPlanung, bool bEdit, int Turnus = 0, bool bLegitim = false)
		{
			int k = rsUms.GetLong("KontoID");
			string KtoNummer = rsUms.GetValue("KontoNummer");
			string KtoBLZ = rsUms.GetValue("BLZ_Konto");
			string Name = rsUms.GetValue("Name");
			string Betrag = "";
			if (BralaLia.Flag.ZahlEmpfBetrag | bPlanung)
			{
				Betrag = rsUms.GetValue("Betrag");
			}
			double dBetrag = MibelixProcs.BetragWert(Betrag);
			string strVwz = rsUms.GetValue("Vwz");

			// If legitimising returns false and the transaction has Flags 1, the flag is reset to
			// 0 and the method still reports success.
			if(bLegitim)
			{
				if (PlanEmpfLegitim(k, KtoNummer, KtoBLZ, Name, Betrag, strVwz, rsUms.GetValue("Buchungsdatum"), rsUms.GetLong("Kategorie")))
				{
					return true;
				}
				else
				{
					if (rsUms.GetLong("Flags") == 1)
					{
						rsUms.SetLong("Flags", 0);
						rsUms.Update();
						return true;
					}
					else
					{
						return false;
					}
				}
			}
			else
			{
				string sGV = "";
				bool bLastschrift = false;

				if (bPlanung)
				{
					sGV = rsUms.GetValue("GVCode");
					// The listed GV codes or a Flags value of 1 classify the transaction as a
					// direct debit; this is only checked in planning mode.
					if (sGV == "004" | sGV == "005" | sGV == "105" | rsUms.GetLong("Flags") == 1)
						bLastschrift = true;
				}

				if (bEdit)
				{
					// A transaction with an IBAN opens the IBAN payment page; empty or classic
					// account numbers use the account and bank code page.
					if (bPlanung)
					{
						clsPages.PlanungAusDaten(k, KtoNummer, KtoBLZ, Name, Betrag, strVwz, 
							rsUms.GetValue("Buchungsdatum"), bLastschrift);
					}
					else
					{
						CheckEditZahlung(ref strVwz, ref Betrag);
						if (KtoNummer == "" || !clsSepa.IsIBAN(KtoNummer))
							clsPages.ZahlungAusDaten(k, KtoNummer, KtoBLZ, Name, Betrag, strVwz, rsUms.GetLong("Kategorie"), false);
						else
							clsPages.ZahlungAusIBAN(k, KtoNummer, KtoBLZ, Name, Betrag, strVwz, rsUms.GetLong("Kategorie"));
					}
				}
				else
				{
					int iTyp;

					// The plan type follows the transaction: a direct debit gives eLast, a
					// negative amount such as -12.5 gives eOut, and zero or positive gives eIn.
					if (bLastschrift)
						iTyp = (int)mibelixLoopType.eLast;
					else if (dBetrag < 0)
						iTyp = (int)mibelixLoopType.eOut;
					else
						iTyp = (int)mibelixLoopType.eIn;

					return (NeuePlanung(k, KtoNummer, KtoBLZ, Name, Betrag, strVwz, rsUms.GetValue("Buchungsdatum"), iTyp, Turnus, rsUms.GetLong("Kategorie")));
				}

				return false;
			}
		}

		/// <summary>
		/// Prepares a reused purpose text and amount. Tab-separated parts are trimmed, and any part
		/// 16 to 25 characters long starting with "VERWENDETE TAN" is dropped. The text is rebuilt
		/// only if such a part was dropped, so otherwise trimming and empty parts have no effect. A
		/// configured text may then be appended, and a configured amount between 0 and 10000 may be
		/// subtracted.
		/// </summary>
		static private void CheckEditZahlung(ref string sVwz, ref string sBet)
		{
			double d1, d2;
			string[] a;
			var b = false;
			StringBuilder sb = new StringBuilder();

			//TAN abschneiden
			a = sVwz.Split('\t');
			if (a.Length != 0)
			{
				for (int i = 0; i < a.Length; i++)
				{
					a[i] = a[i].Trim();
					if (a[i].Length > 15)
					{
						if (a[i].ToUpper().StartsWith("VERWENDETE TAN"))
						{
							if (a[i].Length < 26)
							{
								a[i] = "";
								b = true;
							}
						}
					}
					if (a[i] != "")
					{
						if (sb.Length > 0) sb.Append('\t');
						sb.Append(a[i]);
					}
				}
			}
			if (b) sVwz = sb.ToString();

			//VWZ hinzufügen
			if (BralaLia.GetFlag(BralaLia.mibelixFlags.UmsZahlVWZHinzu))
			{
				sVwz = sVwz + "\t" + BralaLia.Setting.UmsZahlVWZHinzu;
			}

			//Betrag abziehen
			if (BralaLia.GetFlag(BralaLia.mibelixFlags.UmsZahlBetragAbziehen))
			{
				// The sign is dropped before subtracting: an amount of -50 with a setting of 2.5
				// becomes 47.5, formatted by Betrag2String.
				d1 = Math.Abs(MibelixProcs.BetragWert(sBet));
				d2 = MibelixProcs.BetragWert(BralaLia.Setting.UmsZahlBetragAb);
				if (d2 > 0 & d2 < 10000)
				{
					d1 = d1 - d2;
					sBet = MibelixProcs.Betrag2String(d1);
				}
			}
		}

		/// <summary>
		/// Creates a counter-booking in KontoID with the negated amount, a fresh BuchungsID and
		/// empty bank fields, and links both rows through UmbID. Normally it refuses when rsUms
		/// already has a UmbID. With bZusatz it always creates the row, links it to rsOrig instead
		/// and uses EUR.
		/// </summary>
		public static void DoUmbuchung(int KontoID, RecordSet rsUms, bool bZusatz = false, RecordSet rsOrig = null)
		{
			try
			{
				int id;
				if (bZusatz)
					id = 0;
				else
					id = rsUms.GetLong("UmbID");

				if (id == 0)
				{
					var rsNeu = new RecordSet("SELECT * FROM Umsätze WHERE ID = 0", User.Db);
					rsNeu.AddNew();
					rsNeu.SetLong("ID", clsDb.FindLastID("Umsätze") + 1);
					rsNeu.SetLong("KontoID", KontoID);
					rsNeu.SetValue("Vwz", rsUms.GetValue("Vwz"));
					rsNeu.SetValue("Buchungsdatum", rsUms.GetValue("Buchungsdatum"));
					rsNeu.SetValue("WertstellungsDatum", rsUms.GetValue("WertstellungsDatum"));
					rsNeu.SetValue("AuswDatum", rsUms.GetValue("Buchungsdatum"));

					// Negates the amount, so "100" is stored as the Betrag2String form of -100.
					rsNeu.SetValue("Betrag", MibelixProcs.Betrag2String(-MibelixProcs.BetragWert(rsUms.GetValue("Betrag"))));
					rsNeu.SetValue("BuchungsID", clsDb.GetNextBuchungsID(KontoID, rsUms.GetValue("Buchungsdatum")));
					rsNeu.SetValue("Name", "");
					rsNeu.SetValue("Buchungstext", "");

					if (bZusatz)
					{
						rsNeu.SetLong("UmbID", rsOrig.GetLong("ID"));
						rsNeu.SetValue("Währung", "EUR");
					}
					else
					{
						rsNeu.SetLong("UmbID", rsUms.GetLong("ID"));
						rsNeu.SetValue("Währung", rsUms.GetValue("Währung"));
					}

					rsNeu.SetValue("BLZ_Konto", "");
					rsNeu.SetValue("KontoNummer", "");
					rsNeu.SetValue("MandatsRef", "");
					rsNeu.SetValue("EndToEndId", "");
					rsNeu.SetValue("KontoWährung", "");
					rsNeu.SetValue("Referenz", "");
					rsNeu.SetValue("BankReferenz", "");
					rsNeu.SetValue("Primanota", "");
					rsNeu.SetValue("Zusatz", "");
					rsNeu.SetValue("GläubigerID", "");
					rsNeu.SetValue("SEPA", "");

					rsNeu.Update();

					if (bZusatz)
					{
						rsOrig.SetLong("UmbID", rsNeu.GetLong("ID"));
						rsOrig.Update();
					}
					else
					{
						rsUms.SetLong("UmbID", rsNeu.GetLong("ID"));
						rsUms.Update();
					}

					rsNeu.Close();

					// Balances are recalculated for KontoID only, starting from the booking date,
					// before the account list and overview are refreshed.
					MibelixProcs.UmsBerechneSaldoAb(KontoID, User.Db, rsUms.GetValue("Buchungsdatum"));
					User.FillKonten();
					clsPages.RefreshUebersGrid = true;

					BralaLia.MsgBox("Die Gegenbuchung wurde angelegt");
				}
				else
					BralaLia.MsgBox("Zu dieser Buchung existiert bereits eine Gegenbuchung!");
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "DoUmbuchung");
			}
		}

		/// <summary>
		/// Asks for confirmation, then marks every transaction of every account whose status is not
		/// eRead. This also covers statuses other than eUnread, which KontoAllRead leaves alone.
		/// </summary>
		static public void AllRead()
		{
			try
			{
				if (MessageBox.Show("Möchten Sie alle Umsätze aller Konten als gelesen markieren?", "Umsätze gelesen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
				{
					RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE LeseStatus <> " + ((int)mibelixReadStatus.eRead).ToString(), User.Db);
					ReadRS(rs);
					Global.CurrentPage.Aktualisiere();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "clsUms.AllRead");
			}
		}

		static public void KontoAllRead(int KontoID)
		{
			try
			{
				if (BralaLia.MsgBox("Möchten Sie alle Umsätze des Kontos " + User.Konten.ItemByID(KontoID).KontoName + " als gelesen markieren?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
				{
					// Only rows that are exactly eUnread in this account are selected.
					var rs = new RecordSet("SELECT * FROM Umsätze WHERE KontoID = " + KontoID.ToString() + " AND LeseStatus = " + ((int)mibelixReadStatus.eUnread).ToString(), User.Db);
					ReadRS(rs);
					Global.CurrentPage.Aktualisiere();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "clsUms.KontoAllRead");
			}
		}

		/// <summary>
		/// Marks one transaction without asking and without refreshing the current page.
		/// </summary>
		public static void MarkAsRead(int UmsID)
		{
			try
			{
				var rs = new RecordSet("SELECT * FROM Umsätze WHERE ID = " + UmsID.ToString(), User.Db);
				ReadRS(rs);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "clsUms.KontoAllRead");
			}
		}

		/// <summary>
		/// Sets LeseStatus on all rows inside a transaction and writes them with one Update before
		/// committing. A failed write is rolled back when BeginTrans reported an opened
		/// transaction, and the error is rethrown to the caller's catch. A progress window appears
		/// only for more than 50 rows.
		/// </summary>
		static private void ReadRS(RecordSet rs)
		{
			bool TransOffen = User.Db.BeginTrans();
			MibelixProgress prog = new MibelixProgress();
			int cnt = rs.RecordCount;
			if (cnt > 50)
			{
				prog.Show("Umsätze", "als gelesen markieren", true);
			}
			while (!rs.EOF)
			{
				rs.SetLong("LeseStatus", (int)mibelixReadStatus.eRead);
				if (cnt > 50)
				{
					// Progress is refreshed every tenth row and scaled to 90 percent, e.g.
					// position 100 of 200 shows 45; the rest covers the database write.
					if (rs.Position % 10 == 0)
					{
						prog.Progress = 90 * rs.Position / cnt;
					}
				}
				rs.MoveNext();
			}
			if (cnt > 50)
			{
				prog.Text = "Datenbank aktualisieren. Bitte warten ...";
				prog.Progress = 90;
			}
			try
			{
				rs.Update();
				User.Db.CommitTrans();
			}
			catch
			{
				if (TransOffen)
					User.Db.RollbackTrans();
				throw;
			}
			prog.Progress = 100;
			rs.Close();
			// After the commit, the new-transaction count and the account list are refreshed.
			clsAnzeige.ZeigeAnzahlNeueUmsätze();
			Global.MainWin.RefreshKonten(true);
			prog.Close();
			prog = null;
		}

		public static List<String> LastSuche = new List<string>();

		/// <summary>
		/// Lets the user change an offline account's starting balance. Without transactions, the
		/// balance comes from the account record; otherwise it comes from SaldoVor of the row with
		/// the lowest BuchungsID. An empty or unchanged entry writes nothing and returns true only
		/// when the value is non-empty. A changed value is stored, and with existing transactions
		/// all balances are recalculated after confirmation.
		/// </summary>
		static public bool UmsOfflineSaldo(int KontoID, bool bFirst = false)
		{
			KontoDaten objKtoData;
			string sBuch;
			string sSaldo;
			RecordSet Rs = null;

			objKtoData = User.Konten.ItemByID(KontoID);
			if (objKtoData == null)
			{
				BralaLia.MsgBox("Offline-Konto nicht vorhanden oder nicht aktiv.");
				return false;
			}
			else if (objKtoData.KontoTyp == mibelixKontoTyp.eOffline)
			{
				sBuch = MibelixProcs.GetLastUmsDatum(KontoID, User.Db, User.IsSqlServer);
				if (sBuch == "")
				{
					sSaldo = objKtoData.Saldo;
				}
				else
				{
					// Ordering by BuchungsID lets MoveFirst reach the row whose SaldoVor acts as
					// the starting balance.
					Rs = new RecordSet("SELECT * FROM Umsätze WHERE KontoID = " + KontoID.ToString() + " ORDER BY BuchungsID", User.Db);
					if (Rs.State() == 1)
					{
						Rs.MoveFirst();
						sSaldo = Rs.GetValue("SaldoVor");
					}
					else
					{
						BralaLia.MsgBox("Umsatz nicht gefunden");
						return false;
					}
				}
				
				frmOfflineSaldo frmSaldo = new frmOfflineSaldo();
				frmSaldo.Saldo = sSaldo;
				frmSaldo.First = bFirst;
				frmSaldo.KontoName = objKtoData.KontoName;
				frmSaldo.ShowDialog();
				if (frmSaldo.Saldo == "" | sSaldo == frmSaldo.Saldo)
				{
                    // Rs is only opened when transactions exist, so it is closed only in that
                    // case.
                    if (sBuch != "")
                    {
                        Rs.Close();
                    }
                    if (frmSaldo.Saldo != "")
						return true;
					else
						return false;
				}
				else
				{
				    sSaldo = frmSaldo.Saldo;
				    
				    if (sBuch == "") {
				        var rsKonto = new RecordSet();
				        // Without transactions the new balance goes into the account row and into
				        // the cached KontoDaten object.
				        if (clsDb.SucheKontoByID(KontoID, rsKonto)) {
				            rsKonto.SetValue("Saldo", sSaldo);
				            rsKonto.Update();
				            rsKonto.Close();
				        }
				        objKtoData.Saldo = sSaldo;
				    } else {
						if (MessageBox.Show("Es gibt für dieses Konto bereits Umsätze. " + 
							"Wenn Sie den Ausgangssaldo ändern werden die Salden aller Umsätze neu " + 
							"berechnet. Dies kann einige Zeit dauern. Möchten Sie den Ausgangssaldo ändern?",
							 "Ausgangssaldo ändern", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
						{
							Rs.SetValue("SaldoVor", sSaldo);
							Rs.Update();
							Rs.Close();
							// The empty start date recalculates balances for all of the account's
							// transactions.
							MibelixProcs.UmsBerechneSaldoAb(KontoID, User.Db, "");
							User.FillKonten();
						}
						else
						{
							return false;
						}
					}

					clsPages.RefreshUebersicht = true;
					Global.MainWin.RefreshKonten(true);

					return true;
				}
			}
			else
			{
				BralaLia.MsgBox("Dieses Konto ist kein Offline-Konto.");
				return false;
			}
		}

		/// <summary>
		/// Fills the grid with the split parts stored in UmsZusatz for this transaction's
		/// BuchungsID, type and account, and returns their total amount. It also keeps the
		/// transaction's split bit in EditStatus consistent: the bit is cleared when no parts exist
		/// and set when parts exist but the bit is missing. Returns 0 on error, the same as when
		/// there are no parts.
		/// </summary>
		static public double zeigeSplitBuchung(MibelixDataGrid grd, RecordSet rsUms)
		{
			double dSum = 0;
			try
			{
				grd.Init(MibelixGridBase.eModus.SplitBuchung);
				int i = 0;
				string sVal;
				// Apostrophes in BuchungsID are doubled so the value stays inside the SQL string
				// literal.
				var rsSplit = new RecordSet("SELECT * FROM UmsZusatz WHERE BuchungsID = '" + rsUms.GetValue("BuchungsID").Replace("'", "''") + 
					"' AND Typ = " + ((int)mibelixAdditionalRecord.eUmsatzZusatz).ToString() + " AND KontoID = " + 
					rsUms.GetLong("KontoID").ToString(), User.Db);
				if (rsSplit.State() == 1)
				{
					rsSplit.MoveFirst();
					if (rsSplit.EOF)
					{
						//Dieser Fall darf nicht sein. Bitte trotzdem entfernen.
						rsUms.SetLong("EditStatus", rsUms.GetLong("EditStatus") & (0xFFFF & ~(int)mibelixEditStatusFlags.eSplitBuchung));
						rsUms.Update();
					}
					else
					{
						if ((rsUms.GetLong("EditStatus") & (int)mibelixEditStatusFlags.eSplitBuchung) == 0)
						{
							rsUms.SetLong("EditStatus", rsUms.GetLong("EditStatus") | (int)mibelixEditStatusFlags.eSplitBuchung);
							rsUms.Update();
						}
						while (!rsSplit.EOF)
						{
							grd.Rows = i + 1;
							grd.SetText(i, 0, clsDb.DbSplitWert(rsSplit.GetValue("Name"), 1));
							grd.SetText(i, 1, clsDb.DbSplitWert(rsSplit.GetValue("Vwz"), 1));
							grd.SetText(i, 2, clsDb.DbSplitWert(rsSplit.GetValue("Notiz"), 1));
							grd.SetText(i, 3, User.Kategorien.NameByID(rsSplit.GetLong("Kategorie")));
							sVal = rsSplit.GetValue("Betrag");
							grd.SetText(i, 4, sVal);
							dSum = dSum + MibelixProcs.BetragWert(sVal);
							// The UmsZusatz ID is stored as row data so that each grid row can be
							// traced back to its record.
							grd.SetRowData(i, rsSplit.GetLong("ID"));
							i++;
							rsSplit.MoveNext();
						}
					}
					rsSplit.Close();
				}
				// The grid is bound even when the query was not open, so it then shows the empty
				// state left by Init.
				grd.SetItemSource(false);
				return dSum;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "zeigeSplitbuchung");
				return 0;
			}
		}
	}
}
