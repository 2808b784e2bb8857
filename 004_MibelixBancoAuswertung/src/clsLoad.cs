/*
 * Loads a saved evaluation into Global.gAusw and runs it. The ID overload reads the Daten column
 * from the Auswertungen table and passes its first line to Global.FillParameters. The string
 * overload passes its text straight to Global.FillParameters. Both then derive dVon and dBis from
 * Bereich and BisString and call the private LoadAuswertung. That method opens the transactions,
 * computes through Berechnung.DoAuswertung and draws Global.gChart. Exceptions show a message box
 * and return false.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Windows.Controls;
using System.Windows;

using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;


namespace Mibelix.Banco.Auswertung
{
	public static class clsLoad
	{
		public static bool LoadAuswertung(int ID, Mibelix.Banco.Controls.MibelixChart mChart)
		{
#region Header

			Mibelix.Banco.Db.RecordSet rs;
			String sData;
			String[] sZeile;

			try
			{
				rs = new RecordSet("SELECT * FROM Auswertungen WHERE ID = " + ID.ToString(), Global.gDB);
				rs.MoveFirst();
				if (!rs.EOF)
				{
#region Zeile 0

					sData = rs.GetValue("Daten");
					sZeile = sData.Split("\r".ToCharArray()[0]);
					Global.FillParameters(sZeile[0]);
					Global.gAusw.Grafik = (int)rs.GetLong("Grafik");
					rs.Close();
#endregion Zeile 0

					// Without accounts it returns true at once, without computing or drawing and
					// without setting gResult.
					if (Global.gAusw.KontoCount < 1) return true;

					if (Global.gAusw.KontoID < 0)
					{
						int i = Global.gKonten.Items.Count;
					}

					#region Zeitraum

					if (Global.gAusw.Bereich == "alle")
					{
						Global.gAusw.dVon = Global.GetDateFirstUmsatz();
						Global.gAusw.dBis = System.DateTime.Now;
					}
					else
					{
						// An empty BisString has the range computed from Bereich and AktMonth.
						// BisString "1" keeps the dates already loaded. Any other value only moves
						// the end date to now.
						if (Global.gAusw.BisString == "")
						{
							Mibelix.Banco.Controls.MibelixBereich b = new Mibelix.Banco.Controls.MibelixBereich(Global.gAusw.AktMonth);

							b.GetBereich(Global.gAusw.Bereich, Global.gAusw.AktMonth);
							Global.gAusw.dVon = b.DatumVonAsDate;
							Global.gAusw.dBis = b.DatumBisAsDate;
						}
						else if (Global.gAusw.BisString != "1")
						{
							Global.gAusw.dBis = System.DateTime.Now;
						}
					}

					#endregion Zeitraum

					if (LoadAuswertung())
					{
						Global.gResult = true;
						if (Global.gfrmAusw != null)
						{
							// Copies the loaded column flags into the open evaluation form.
							Global.gfrmAusw.vo.chkColPcnt.IsChecked = Global.gAusw.colPcnt;
							Global.gfrmAusw.vo.chkColSumme.IsChecked = Global.gAusw.colSumme;
						}
						return true;
					}

				}
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show("Ein Fehler ist aufgetreten: " + System.Environment.NewLine +
					ex.ToString(), "Lade Startauswertung", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return false;
			}
#endregion

			return false;
		}

		public static bool LoadAuswertung(String sData)
		{
			try
			{
				Global.FillParameters(sData);

				if (Global.gAusw.KontoCount < 1) return true;

				if (Global.gAusw.KontoID < 0)
				{
					int i = Global.gKonten.Items.Count;
				}
				// In budget mode the date range is left as FillParameters set it, and the private
				// overload also skips drawing.
				if (!Global.gbBudget)
				{
#region Zeitraum

					if (Global.gAusw.Bereich == "alle")
					{
						Global.gAusw.dVon = Global.GetDateFirstUmsatz();
						Global.gAusw.dBis = System.DateTime.Now;
					}
					else
					{
						// Unlike the ID overload, every non-empty BisString here, "1" included,
						// moves the end date to now.
						if (Global.gAusw.BisString == "")
						{
							Mibelix.Banco.Controls.MibelixBereich b = new Mibelix.Banco.Controls.MibelixBereich(Global.gAusw.AktMonth);

							b.GetBereich(Global.gAusw.Bereich, Global.gAusw.AktMonth);
							Global.gAusw.dVon = b.DatumVonAsDate;
							Global.gAusw.dBis = b.DatumBisAsDate;
						}
						else
						{
							Global.gAusw.dBis = System.DateTime.Now;
						}
					}
#endregion Zeitraum
				}
				if (LoadAuswertung())
				{
					Global.gResult = true;
					return true;
				}
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show("Ein Fehler ist aufgetreten: " + System.Environment.NewLine +
					ex.ToString(), "Lade Auswertung", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return false;
			}
			return false;
		}

		private static bool LoadAuswertung()
		{
			bool bResult = false;

			// Computes when the transaction recordset opens, or failing that when the depot
			// balance has records. The depot count is only checked if the open returns false.
			if (Global.OpenUmsatzRecordset(Global.gAusw.KontoID, Global.gAusw.dVon, Global.gAusw.dBis, false) || Global.rsDepotSaldo.RecordCount > 0)
			{
				bResult = Berechnung.DoAuswertung(false);
				if (bResult && !Global.gbBudget)
				{
					// The second argument is true only in Start or ChangeStart mode.
					Chart.ZeigeChart(true, Global.gModus == Global.eModus.Start || Global.gModus == Global.eModus.ChangeStart, 1, 0, false, null, Global.gChart);
					Global.SetChartLookAndFeel();
				}
			}
			else if (Global.gModus == Global.eModus.Start && Global.gAusw.Variante == Global.eVariante.Kontostand)
			{	// Kontostand-Auswertung auch wenn Kto. keine Umsätze
				bResult = Berechnung.DoAuswertung(false);
				if (bResult && !Global.gbBudget)
				{
					Chart.ZeigeChart(true, Global.gModus == Global.eModus.Start || Global.gModus == Global.eModus.ChangeStart, 1, 0, false, null, Global.gChart);
					Global.SetChartLookAndFeel();
				}
			}

			return bResult;
		}
	}
}
