/*
 * Keeps a history of balances for depot and insurance accounts as SALDO rows in the DepotVerlauf
 * table. SaveSalden goes through the user's accounts and adds today's balance. The dialog methods
 * let the user add a balance, edit a row by ID, or close an account. Closing writes a row marked
 * with DepotID -1 and removes later balances. SaveSingleSaldo is their shared writer: it updates
 * the row for a date, or inserts one.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Procs;
using System;

namespace Mibelix.Banco.Exe
{
	class clsDepotSaldo
	{
		public static void SaveSalden()
		{
			foreach(KontoDaten k in User.Konten.Items)
			{
				// DEPOT is tested as a bit flag. VERS must match exactly.
				if((k.KontoTyp & mibelixKontoTyp.DEPOT) == mibelixKontoTyp.DEPOT || k.KontoTyp == mibelixKontoTyp.VERS)
				{
					if(k.Saldo != null && MibelixProcs.BetragWert(k.Saldo)!= 0)
					{
						bool AddSaldo = true;
						RecordSet RS = new RecordSet("SELECT * FROM DepotVerlauf WHERE Typ = " + (int)mibelixDVerl.SALDO + " AND KontoID = " + k.KontoID + " ORDER BY ID DESC", User.Db);
						if(!RS.EOF)
						{
							// A newest row with DepotID -1 is a closing row written by Abschluss,
							// so no more automatic balances are added for that account.
							if(RS.GetLong("DepotID") == -1)
							{
								continue;
							}

							string Sal = RS.GetValue("Saldo");
							// Compares the balance as raw strings. Any row already dated today
							// blocks another one, so at most one automatic balance is added per
							// day.
							if(Sal == k.Saldo || MibelixProcs.TodayHbci() == RS.GetValue("Datum"))
							{
								AddSaldo = false;
							}
						}
						if(AddSaldo)
						{
							Log.Add("SaveSalden: Add " + k.KontoID);
							RS.AddNew();
							RS.SetLong("Typ", (int)mibelixDVerl.SALDO);
							// The new ID is the highest existing ID plus one: after 40 comes 41.
							RS.SetLong("ID", clsDb.FindLastID("DepotVerlauf") + 1);

							RS.SetValue("Saldo", k.Saldo);
							RS.SetLong("KontoID", k.KontoID);
							RS.SetValue("Datum", MibelixProcs.TodayHbci());

							RS.Update();
							RS.Close();
							RS = null;
						}
					}
				}
			}
		}

		public static void SaveSingleSaldo(int KontoID, string saldo, string datum, bool abschluss = false)
		{
			bool AddSaldo = true;
			RecordSet RS = new RecordSet("SELECT * FROM DepotVerlauf WHERE Typ = " + (int)mibelixDVerl.SALDO + " AND KontoID = " + KontoID, User.Db);
			while(!RS.EOF)
			{
				// Matches the date by exact string. On a match, RS stays on that row, so the code
				// below overwrites it instead of adding a new one.
				if(datum == RS.GetValue("Datum"))
				{
					AddSaldo = false;
					break;
				}
				RS.MoveNext();
			}
			if(AddSaldo || RS.EOF)
			{
				RS.AddNew();
				RS.SetLong("Typ", (int)mibelixDVerl.SALDO);
				RS.SetLong("ID", clsDb.FindLastID("DepotVerlauf") + 1);
				RS.SetLong("KontoID", KontoID);
				RS.SetValue("Datum", datum);
			}
			// Runs for both new and existing rows. A normal save resets a closing mark to 0.
			if(abschluss)
				RS.SetLong("DepotID", -1);
			else
				RS.SetLong("DepotID", 0);
			RS.SetValue("Saldo", saldo);
			RS.Update();
			RS.Close();
			RS = null;
		}

		public static void AddSaldo(int KontoID, string saldo)
		{
			frmDepotVerlaufSaldo f = new frmDepotVerlaufSaldo();
			f.Saldo = saldo;
			f.EditModus = false;

			f.ShowDialog();

			if(!string.IsNullOrEmpty(f.Saldo))
			{
				clsDepotSaldo.SaveSingleSaldo(KontoID, f.Saldo, f.Datum);
			}
		}

		public static void Abschluss(int KontoID)
		{
			frmDepotVerlaufSaldo f = new frmDepotVerlaufSaldo();
			// The dialog starts at zero for a closing balance.
			f.Saldo = "0,00";
			f.EditModus = false;
			f.Abschluss = true;

			f.ShowDialog();

			// Nothing is saved if the dialog leaves Saldo empty.
			if(!string.IsNullOrEmpty(f.Saldo))
			{
				clsDepotSaldo.SaveSingleSaldo(KontoID, f.Saldo, f.Datum, true);

				// Deletes balances dated after the closing date. The dates are compared as stored
				// text, and single quotes are doubled.
				string sql = "DELETE FROM DepotVerlauf WHERE KontoID = " + KontoID + " AND Typ = " + (int)mibelixDVerl.SALDO + " AND Datum > '" + (f.Datum ?? string.Empty).Replace("'", "''") + "'";
				User. Db.Execute(sql);
			}
		}

		public static void EditSaldo(int ID)
		{
			RecordSet RS = new RecordSet("SELECT * FROM DepotVerlauf WHERE ID = " + ID, User.Db);
			if(!RS.EOF)
			{
				string saldo = RS.GetValue("Saldo");
				string datum = RS.GetValue("Datum");
				frmDepotVerlaufSaldo f = new frmDepotVerlaufSaldo();
				f.Saldo = saldo;
				f.Datum = datum;
				f.EditModus = true;

				f.ShowDialog();

				if(!string.IsNullOrEmpty(f.Saldo))
				{
					RS.SetValue("Datum", f.Datum);
					RS.SetValue("Saldo", f.Saldo);
					RS.Update();
				}
			}
			RS.Close();
		}
	}
}
