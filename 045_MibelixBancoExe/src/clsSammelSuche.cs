 /*
  * Decides whether one search text occurs in a single bank entry, taken either from a database
  * RecordSet or from a row of a MibelixDataGrid. Callers set Index, CaseSensitive, ExactText and
  * FindText first. Each Find method then copies the entry's values into the string properties,
  * overwriting any earlier values, and upper-cases them when CaseSensitive is false. It then
  * compares by substring or by equality, depending on ExactText. Index picks the fields to search:
  * 0 is all of Name, BLZ, Konto, VWZ and Betrag, 1 Name, 2 VWZ, 3 BLZ, 4 Konto, 5 Betrag.
  */
 using System;

using Mibelix.Banco.Db;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe
{
	public class clsSammelSuche
	{
		public string Name { get; set; }
		public string BLZ { get; set; }
		public string Konto { get; set; }
		public string VWZ { get; set; }
		public string Betrag { get; set; }
		public string Notiz { get; set; }

		public int Index { get; set; }
		public bool CaseSensitive { get; set; }
		public bool ExactText { get; set; }
		public string FindText { get; set; }

		/// <summary>
		/// Reads the columns Name, BLZ_Empf, Konto_Empf, Vwz and Betrag from the current record, so
		/// the comparison runs against whatever row rs is positioned on.
		/// </summary>
		public bool FindInRecordSet(RecordSet rs)
		{
			bool blFound = false;

			Name = rs.GetValue("Name");
			BLZ = rs.GetValue("BLZ_Empf");
			Konto = rs.GetValue("Konto_Empf");
			VWZ = rs.GetValue("Vwz");
			Betrag = rs.GetValue("Betrag");

			// FindText itself is replaced by its upper-case form, so it stays upper-case after the
			// call; repeated calls still give the same result because upper-casing twice changes
			// nothing.
			if(CaseSensitive == false)
			{
				FindText = FindText.ToUpper();
				Name = Name.ToUpper();
				BLZ = BLZ.ToUpper();
				Konto = Konto.ToUpper();
				VWZ = VWZ.ToUpper();
				Betrag = Betrag.ToUpper();
			}
			// An Index outside 0 to 5 hits no case and returns false. With an empty FindText,
			// IndexOf returns 0, so substring mode matches every entry.
			switch (Index)
			{
				case 0:
					if(ExactText == false)
					{
						if (Name.IndexOf(FindText) > -1 || BLZ.IndexOf(FindText) > -1 || Konto.IndexOf(FindText) > -1 || VWZ.IndexOf(FindText) > -1)
							blFound = true;
						else if(Betrag.IndexOf(FindText) > -1)
							blFound = true;
					}
					else
					{
						// Exact mode needs the whole field to equal FindText: "100" matches a
						// Betrag of "100" but not "1000", while substring mode would match both.
						if (Name == FindText || BLZ == FindText || Konto == FindText || VWZ == FindText)
							blFound = true;
						else if(Betrag == FindText)
							blFound = true;
					}
					break;
				case 1:
					if(ExactText == false)
					{
						if (Name.IndexOf(FindText) > -1)
							blFound = true;
					}
					else
					{
						if (Name == FindText)
							blFound = true;
					}
					break;
				case 2: 
					if (ExactText == false)
					{
						if (VWZ.IndexOf(FindText) > -1)
							blFound = true;
					}
					else
					{
						if (VWZ == FindText)
							blFound = true;
					}
					break;
				case 3:
					if (ExactText == false)
					{
						if (BLZ.IndexOf(FindText) > -1)
							blFound = true;
					}
					else
					{
						if (BLZ == FindText)
							blFound = true;
					}
					break;
				case 4: 
					if (ExactText == false)
					{
						if (Konto.IndexOf(FindText) > -1)
							blFound = true;
					}
					else
					{
						if (Konto == FindText)
							blFound = true;
					}
					break;
				case 5:
					if(ExactText == false)
					{
						if (Betrag.IndexOf(FindText) > -1)
							blFound = true;
					}
					else
					{
						if (Betrag == FindText)
							blFound = true;
					}
					break;
			}

			return blFound;
		}

		/// <summary>
		/// Works like FindInRecordSet but reads cells of the given row by the supplied column
		/// names; the BIC column goes into BLZ and the IBAN column into Konto, so Index 3 searches
		/// the BIC and Index 4 the IBAN.
		/// </summary>
		public bool FindInGrid(MibelixDataGrid grid, int row, string colName, string colIBAN, string colBIC, string colVWZ, string colBetrag, string colNotizen)
		{
			bool blFound = false;

			Name = grid.GetText(row, colName);
			BLZ = grid.GetText(row, colBIC);
			Konto = grid.GetText(row, colIBAN);
			VWZ = grid.GetText(row, colVWZ);
			Betrag = grid.GetText(row, colBetrag);
			Notiz = grid.GetText(row, colNotizen);

			if (CaseSensitive == false)
			{
				FindText = FindText.ToUpper();
				Name = Name.ToUpper();
				BLZ = BLZ.ToUpper();
				Konto = Konto.ToUpper();
				VWZ = VWZ.ToUpper();
				Betrag = Betrag.ToUpper();
				Notiz = Notiz.ToUpper();
			}
			// The Index cases mirror FindInRecordSet, so a change to one method's matching needs
			// the same change in the other to keep both searches consistent.
			switch (Index)
			{
				case 0:
					if (ExactText == false)
					{
						if (Name.IndexOf(FindText) > -1 || BLZ.IndexOf(FindText) > -1 || Konto.IndexOf(FindText) > -1 || VWZ.IndexOf(FindText) > -1)
							blFound = true;
						else if (Betrag.IndexOf(FindText) > -1)
							blFound = true;
					}
					else
					{
						if (Name == FindText || BLZ == FindText || Konto == FindText || VWZ == FindText)
							blFound = true;
						else if (Betrag == FindText)
							blFound = true;
					}
					break;
				case 1:
					if (ExactText == false)
					{
						if (Name.IndexOf(FindText) > -1)
							blFound = true;
					}
					else
					{
						if (Name == FindText)
							blFound = true;
					}
					break;
				case 2:
					if (ExactText == false)
					{
						if (VWZ.IndexOf(FindText) > -1)
							blFound = true;
					}
					else
					{
						if (VWZ == FindText)
							blFound = true;
					}
					break;
				case 3:
					if (ExactText == false)
					{
						if (BLZ.IndexOf(FindText) > -1)
							blFound = true;
					}
					else
					{
						if (BLZ == FindText)
							blFound = true;
					}
					break;
				case 4:
					if (ExactText == false)
					{
						if (Konto.IndexOf(FindText) > -1)
							blFound = true;
					}
					else
					{
						if (Konto == FindText)
							blFound = true;
					}
					break;
				case 5:
					if (ExactText == false)
					{
						if (Betrag.IndexOf(FindText) > -1)
							blFound = true;
					}
					else
					{
						if (Betrag == FindText)
							blFound = true;
					}
					break;
			}
			return blFound;
		}

	} // class clsSammelSuche

} // namespace
