/*
 * Holds the settings and computed table of one evaluation: the chosen accounts, date range,
 * display and chart flags, and the AuswDataTable whose cells Data and Value read by row and
 * column. clsLoad fills the date range and Grafik and reads KontoCount, KontoID, Bereich,
 * BisString, AktMonth, colPcnt and colSumme through Global.gAusw. clsAuswColor reads the row
 * labels, Variante, EinzelKto and cData through Global.gAusw.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Mibelix.Banco.Controls;

namespace Mibelix.Banco.Auswertung
{
	public class AuswData
	{
		/// <summary>
		/// Created empty by the constructor; accounts are added only through KontoSet and removed
		/// only by KontoClear.
		/// </summary>
		public List<clsKonto> Konten;
		/// <summary>
		/// The constructor does not create this list or the three below it, so they stay null until
		/// code outside this class assigns them.
		/// </summary>
		public List<int> AuswahlIDs;
		public List<int> OutlineLevel;
		public List<string> AuswahlEmpf;
		public List<string> AuswahlEmpfUpper;

		public int AuswID { get; set; }
		public Global.eVariante Variante { get; set; }
		/// <summary>
		/// Starts at -1 in the constructor.
		/// </summary>
		public int KontoID { get; set; }
		public string Kontonamen { get; set; }
		public string[] AuswKonto { get; set; }
		public string Bereich { get; set; }
		public string DarstellungString { get; set; }
		/// <summary>
		/// dVon and dBis are not set by the constructor and start as DateTime.MinValue.
		/// </summary>
		public DateTime dVon { get; set; }
		public DateTime dBis { get; set; }
		public bool AnzeigeUms { get; set; }
		public bool AktMonth { get; set; }
		public bool Umbuchung { get; set; }
		public bool Vergleich { get; set; }
		public bool HauptKatSumme { get; set; }
		public bool NullAnzeigen { get; set; }
		public bool NurSumme { get; set; }
		public bool NurHauptKat { get; set; }
		public bool NurEinKat { get; set; }
		public bool NurAusKat { get; set; }
		public bool NoSaldo { get; set; }
		public bool EinzelKto { get; set; }
		public bool Notizen { get; set; }
		public int Darstellung { get; set; }
		/// <summary>
		/// Created in the constructor, so Data and Value can be called at once, though the table
		/// starts without rows.
		/// </summary>
		public AuswDataTable cData { get; set; }
		public string Titel { get; set; }
		public string Waehrung { get; set; }
		public int iAnzAuswahl { get; set; }
		public string BisString { get; set; }
		public string GraphSettings { get; set; }
		public string Name { get; set; }
		public string Einstellung { get; set; }
		public int Kostenstelle { get; set; }
		public string VariantenString { get; set; }
		public string VariantenInfoString { get; set; }
		public bool IsDirty { get; set; }
		public bool IsLoaded { get; set; }

		public double GrafikMin { get; set; }
		public double GrafikMax { get; set; }
		public bool colPcnt { get; set; }
		public bool colSumme { get; set; }
		public bool InaktivKonto { get; set; }
		public bool XZoomed { get; set; }
		public bool YZoomed { get; set; }
		public bool Gridlines { get; set; }
		// Einstellungen
		public int Grafik { get; set; }


		public AuswData()
		{
			Konten = new List<clsKonto>();
			cData = new AuswDataTable();
			AuswID = 0;
			KontoID = -1;
			Bereich = "";
			AnzeigeUms = false;
			AktMonth = false;
			Umbuchung = false;
			HauptKatSumme = false;
			NullAnzeigen = false;
			NurSumme = false;
			EinzelKto = false;
			Notizen = false;
			Darstellung = 0;
			Titel = "";
			Waehrung = "";
			iAnzAuswahl = 0;
			BisString = "";
			GraphSettings = "";
			Name = "";
			Einstellung = "";
			Kostenstelle = 0;
			VariantenString = "";
			VariantenInfoString = "";
		}

		/// <summary>
		/// Second name for AuswID; both read and write the same value.
		/// </summary>
		public int ID
		{
			get { return AuswID; }
			set
			{
				AuswID = value; ;
			}
		}

		public void KontenClear()
		{
			Konten.Clear();
		}

		public void KontoSet(clsKonto c)
		{
			Konten.Add(c);
		}

		/// <summary>
		/// Returns null when ind is at or past the end of Konten, e.g. ind 3 with three accounts.
		/// </summary>
		public clsKonto KontoGet(int ind)
		{
			if (ind < Konten.Count())
				return Konten[ind];
			else
				return null;
		}

		public int KontoCount
		{
			get { return Konten.Count(); }
		}

		/// <summary>
		/// Looks up the row by iRow, then the cell by iCol, and returns its text; Value reads the
		/// amount of the same cell. Neither checks the indexes.
		/// </summary>
		public string Data(int iRow, int iCol)
		{
			return cData.Rows[iRow].Data(iCol).Data;
		}

		public double Value(int iRow, int iCol)
		{
			return cData.Rows[iRow].Data(iCol).Betrag;
		}

		#region MibelixBase
		/// <summary>
		/// Kennungen der erzeugten Zeilen (RowKey, im Druck auch als Ebene gelesen), wie
		/// AuswDataTable sie vergibt: -2 Saldo, -4 Summe, -5 Gesamt-Zwischensumme einer Ebene.
		/// </summary>
		public class MibelixBase
		{
			public enum MatrixLists
			{
				LevelEnden = -2,
				LevelPerSum = -4,
				LevelSum = -5
			}
		}
		#endregion
	}
}
