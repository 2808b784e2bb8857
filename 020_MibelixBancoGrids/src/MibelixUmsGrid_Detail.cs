/*
 * Builds the print order for a set of bookings from the current sort state of the grid aGrid.
 * SortUmsaetze first orders the input by BuchungsID. It then picks a branch from
 * BralaLia.Flag.UmsDruckChronologisch, the field mbColSortAsc and BralaLia.Flag.UmsSortKonto, and
 * reorders by the property behind a grid column name, mapping names such as Wert, IBAN or BIC to
 * MibelixUmsatz properties. With the account flag set, bookings are grouped by KontoID first and
 * the column name comes from the second sort description instead of the first. The sorted items
 * are added to a new Umsaetze, which is returned.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Print;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Grids
{
	/// <summary>
	/// Interaktionslogik für MibelixUmsGrid_Detail
	/// </summary>
	public partial class MibelixUmsGrid_Detail : MibelixGridBase
	{
		/// <summary>
		/// Sortiert die Umsätze für den Druckmodus (MibelixUmsListePrint).
		/// Übernimmt die Sortierung aus dem Grid.
		/// </summary>
		/// <param name="_ums">
		/// DB-Umsatzdaten.
		/// </param>
		/// <returns>
		/// Sortierte DB-Umsatzdaten.
		/// </returns>
		private Umsaetze SortUmsaetze(Umsaetze _ums)
		{
			// Only PropertyName is read from the grid's sort descriptions; their Direction is
			// never consulted, so ascending or descending is decided solely by mbColSortAsc.
			SortDescriptionCollection gridSortDesc = aGrid.Items.SortDescriptions;
			// Every path starts from this ascending BuchungsID order. Paths that apply no further
			// sort return it as is: chronological printing, too few sort descriptions, or a column
			// name with no matching case. Because Enumerable.OrderBy is a stable sort, a later
			// single-key ascending sort keeps ties in this BuchungsID order. A null _ums makes
			// OrderBy throw ArgumentNullException, and an empty one yields an empty result.
			List<MibelixUmsatz> newUmsaetze = _ums
				.OrderBy(si => si.BuchungsID)
				.ToList<MibelixUmsatz>();
			string NamCol;

			// Chronological printing takes precedence over the grid sort. The block does nothing,
			// so the list stays in ascending BuchungsID order whatever mbColSortAsc or the account
			// flag say.
			if (BralaLia.Flag.UmsDruckChronologisch)
			{
			}
			else if (mbColSortAsc)
			{
				// Ascending branch, reached when mbColSortAsc is true. With the account flag set,
				// bookings are grouped by ascending KontoID, and the selected column only orders
				// the bookings within each account.
				if (BralaLia.Flag.UmsSortKonto)
				{
					// The column key is read from index 1, so at least two sort descriptions are
					// needed, and index 0 is not looked at here. With zero or one entry the list
					// keeps its BuchungsID order.
					if (gridSortDesc.Count > 1)
					{
						// Every matched case in this switch sorts by KontoID first and then by the
						// column's property, and most add BuchungsID as the last key.
						switch (gridSortDesc[1].PropertyName)
						{
							// Wert maps to Wertstellungsdatum. No explicit BuchungsID tiebreak is
							// added, but the stable sort keeps equal dates in the ascending
							// BuchungsID order set at the start. For example, IDs 9 and 3 on
							// account 1 with the same value date print as 3, then 9.
							case "Wert":
								newUmsaetze = newUmsaetze
									.OrderBy(si => si.KontoID)
									.ThenBy(si => si.Wertstellungsdatum)
									.ToList<MibelixUmsatz>();
								break;
							case "KatName":
								newUmsaetze = newUmsaetze
									.OrderBy(si => si.KontoID)
									.ThenBy(si => si.KatName)
									.ThenBy(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Name":
								newUmsaetze = newUmsaetze
									.OrderBy(si => si.KontoID)
									.ThenBy(si => si.Name)
									.ThenBy(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Verwendungszweck":
								newUmsaetze = newUmsaetze
									.OrderBy(si => si.KontoID)
									.ThenBy(si => si.Verwendungszweck)
									.ThenBy(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Notiz":
								newUmsaetze = newUmsaetze
									.OrderBy(si => si.KontoID)
									.ThenBy(si => si.Notiz)
									.ThenBy(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Betrag":
								newUmsaetze = newUmsaetze
									.OrderBy(si => si.KontoID)
									.ThenBy(si => si.Betrag)
									.ThenBy(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							// Soll and Haben sort by the same signed Betrag key as the Betrag
							// case, so all three columns give the same print order. For example,
							// amounts -50, 20 and -10 on one account print as -50, -10, 20.
							case "Soll":
								newUmsaetze = newUmsaetze
									.OrderBy(si => si.KontoID)
									.ThenBy(si => si.Betrag)
									.ThenBy(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Haben":
								newUmsaetze = newUmsaetze
									.OrderBy(si => si.KontoID)
									.ThenBy(si => si.Betrag)
									.ThenBy(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Gebühr":
								newUmsaetze = newUmsaetze
									.OrderBy(si => si.KontoID)
									.ThenBy(si => si.Gebuehr)
									.ThenBy(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Saldo":
								newUmsaetze = newUmsaetze
									.OrderBy(si => si.KontoID)
									.ThenBy(si => si.Saldo)
									.ThenBy(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Währung":
								newUmsaetze = newUmsaetze
									.OrderBy(si => si.KontoID)
									.ThenBy(si => si.Währung)
									.ThenBy(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Buchungstext":
								newUmsaetze = newUmsaetze
									.OrderBy(si => si.KontoID)
									.ThenBy(si => si.Buchungstext)
									.ThenBy(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							// The grid column names IBAN and BIC map to the properties Kontonummer
							// and BLZ_Konto. If a column is renamed in the grid, the matching case
							// label here must change too; otherwise the name falls to default.
							case "IBAN":
								newUmsaetze = newUmsaetze
									.OrderBy(si => si.KontoID)
									.ThenBy(si => si.Kontonummer)
									.ThenBy(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "BIC":
								newUmsaetze = newUmsaetze
									.OrderBy(si => si.KontoID)
									.ThenBy(si => si.BLZ_Konto)
									.ThenBy(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Primanota":
								newUmsaetze = newUmsaetze
									.OrderBy(si => si.KontoID)
									.ThenBy(si => si.Primanota)
									.ThenBy(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "EndToEndID":
								newUmsaetze = newUmsaetze
									.OrderBy(si => si.KontoID)
									.ThenBy(si => si.EndToEndID)
									.ThenBy(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Kostenstelle":
								newUmsaetze = newUmsaetze
									.OrderBy(si => si.KontoID)
									.ThenBy(si => si.Kostenstelle)
									.ThenBy(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Steuer":
								newUmsaetze = newUmsaetze
									.OrderBy(si => si.KontoID)
									.ThenBy(si => si.Steuer)
									.ThenBy(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							// Konto uses KontoID as both the primary and the secondary key, so the
							// effective order is KontoID, then BuchungsID.
							case "Konto":
								newUmsaetze = newUmsaetze
									.OrderBy(si => si.KontoID)
									.ThenBy(si => si.KontoID)
									.ThenBy(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							// Any other property name falls through here and leaves the BuchungsID
							// order in place. That includes BuchungsID, which has no case in this
							// ascending branch. A switch on a string matches exactly and is
							// case-sensitive.
							default:
								break;
						}
					}
				}
				else
				{
					// Without account grouping, the first sort description picks the column. An
					// empty collection leaves the BuchungsID order.
					if (gridSortDesc.Count > 0)
					{
						NamCol = gridSortDesc[0].PropertyName;
						switch (gridSortDesc[0].PropertyName)
						{
							// Only one key is used here, and bookings with equal value dates keep
							// their BuchungsID order through the stable sort.
							case "Wert":
								newUmsaetze = newUmsaetze
									.OrderBy(si => si.Wertstellungsdatum)
									.ToList<MibelixUmsatz>();
								break;
							case "KatName":
								newUmsaetze = newUmsaetze
									.OrderBy(si => si.KatName)
									.ThenBy(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Name":
								newUmsaetze = newUmsaetze
									.OrderBy(si => si.Name)
									.ThenBy(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Verwendungszweck":
								newUmsaetze = newUmsaetze
									.OrderBy(si => si.Verwendungszweck)
									.ThenBy(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Notiz":
								newUmsaetze = newUmsaetze
									.OrderBy(si => si.Notiz)
									.ThenBy(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Betrag":
								newUmsaetze = newUmsaetze
									.OrderBy(si => si.Betrag)
									.ThenBy(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Soll":
								newUmsaetze = newUmsaetze
									.OrderBy(si => si.Betrag)
									.ThenBy(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Haben":
								newUmsaetze = newUmsaetze
									.OrderBy(si => si.Betrag)
									.ThenBy(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Gebühr":
								newUmsaetze = newUmsaetze
									.OrderBy(si => si.Gebuehr)
									.ThenBy(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Saldo":
								newUmsaetze = newUmsaetze
									.OrderBy(si => si.Saldo)
									.ThenBy(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Währung":
								newUmsaetze = newUmsaetze
									.OrderBy(si => si.Währung)
									.ThenBy(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Buchungstext":
								newUmsaetze = newUmsaetze
									.OrderBy(si => si.Buchungstext)
									.ThenBy(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "IBAN":
								newUmsaetze = newUmsaetze
									.OrderBy(si => si.Kontonummer)
									.ThenBy(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "BIC":
								newUmsaetze = newUmsaetze
									.OrderBy(si => si.BLZ_Konto)
									.ThenBy(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Primanota":
								newUmsaetze = newUmsaetze
									.OrderBy(si => si.Primanota)
									.ThenBy(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "EndToEndID":
								newUmsaetze = newUmsaetze
									.OrderBy(si => si.EndToEndID)
									.ThenBy(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Kostenstelle":
								newUmsaetze = newUmsaetze
									.OrderBy(si => si.Kostenstelle)
									.ThenBy(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Steuer":
								newUmsaetze = newUmsaetze
									.OrderBy(si => si.Steuer)
									.ThenBy(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							// Konto sorts by KontoID with BuchungsID as the tiebreak, which gives
							// the same order as the Konto case of the account-grouped mode.
							case "Konto":
								newUmsaetze = newUmsaetze
									.OrderBy(si => si.KontoID)
									.ThenBy(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							default:
								break;
						}
					}
				}
			}
			else
			{
				// Descending branch, reached when mbColSortAsc is false. Every key here, including
				// KontoID and the BuchungsID tiebreak, is descending. Accounts therefore print
				// from the highest KontoID down, and ties print from the highest BuchungsID down.
				if (BralaLia.Flag.UmsSortKonto)
				{
					if (gridSortDesc.Count > 1)
					{
						// As in the ascending branch, the column name comes from the second sort
						// description. For Name, the bookings (account 1, 'B', ID 5), (account 2,
						// 'A', ID 3) and (account 1, 'B', ID 7) print as ID 3, then 7, then 5.
						switch (gridSortDesc[1].PropertyName)
						{
							// Only the descending branches have a BuchungsID case. It reverses the
							// base order within each account, so IDs 2 and 6 on one account print
							// as 6, then 2.
							case "BuchungsID":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.KontoID)
									.ThenByDescending(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							// Unlike the ascending Wert case, BuchungsID is added as an explicit
							// descending tiebreak. A stable descending sort on the date alone
							// would leave equal dates in ascending ID order.
							case "Wert":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.KontoID)
									.ThenByDescending(si => si.Wertstellungsdatum)
									.ThenByDescending(si => si.BuchungsID)
									.ToList();
								break;
							case "KatName":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.KontoID)
									.ThenByDescending(si => si.KatName)
									.ThenByDescending(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Name":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.KontoID)
									.ThenByDescending(si => si.Name)
									.ThenByDescending(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Verwendungszweck":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.KontoID)
									.ThenByDescending(si => si.Verwendungszweck)
									.ThenByDescending(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Notiz":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.KontoID)
									.ThenByDescending(si => si.Notiz)
									.ThenByDescending(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Betrag":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.KontoID)
									.ThenByDescending(si => si.Betrag)
									.ThenByDescending(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Soll":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.KontoID)
									.ThenByDescending(si => si.Betrag)
									.ThenByDescending(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Haben":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.KontoID)
									.ThenByDescending(si => si.Betrag)
									.ThenByDescending(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Gebühr":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.KontoID)
									.ThenByDescending(si => si.Gebuehr)
									.ThenByDescending(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Saldo":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.KontoID)
									.ThenByDescending(si => si.Saldo)
									.ThenByDescending(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Währung":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.KontoID)
									.ThenByDescending(si => si.Währung)
									.ThenByDescending(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Buchungstext":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.KontoID)
									.ThenByDescending(si => si.Buchungstext)
									.ThenByDescending(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "IBAN":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.KontoID)
									.ThenByDescending(si => si.Kontonummer)
									.ThenByDescending(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "BIC":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.KontoID)
									.ThenByDescending(si => si.BLZ_Konto)
									.ThenByDescending(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Primanota":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.KontoID)
									.ThenByDescending(si => si.Primanota)
									.ThenByDescending(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "EndToEndID":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.KontoID)
									.ThenByDescending(si => si.EndToEndID)
									.ThenByDescending(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Kostenstelle":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.KontoID)
									.ThenByDescending(si => si.Kostenstelle)
									.ThenByDescending(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Steuer":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.KontoID)
									.ThenByDescending(si => si.Steuer)
									.ThenByDescending(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Konto":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.KontoID)
									.ThenByDescending(si => si.KontoID)
									.ThenByDescending(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							// A name with no matching case leaves the ascending BuchungsID base
							// order untouched, even though this is the descending branch.
							default:
								break;
						}
					}
				}
				else
				{
					// Descending without account grouping: the first sort description selects the
					// column, and an empty collection keeps the ascending BuchungsID order.
					if (gridSortDesc.Count > 0)
					{
						switch (gridSortDesc[0].PropertyName)
						{
							// Reverses the base order, so IDs 1, 2 and 3 print as 3, 2, 1.
							case "BuchungsID":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							// For example, one booking on the 1st with ID 2, and two on the 5th
							// with IDs 4 and 8, print as 8, 4, 2.
							case "Wert":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.Wertstellungsdatum)
									.ThenByDescending(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "KatName":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.KatName)
									.ThenByDescending(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Name":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.Name)
									.ThenByDescending(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Verwendungszweck":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.Verwendungszweck)
									.ThenByDescending(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Notiz":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.Notiz)
									.ThenByDescending(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Betrag":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.Betrag)
									.ThenByDescending(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							// Soll and Haben again sort by signed Betrag, descending here, so
							// positive amounts come first: 20, -10, -50.
							case "Soll":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.Betrag)
									.ThenByDescending(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Haben":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.Betrag)
									.ThenByDescending(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Gebühr":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.Gebuehr)
									.ThenByDescending(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Saldo":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.Saldo)
									.ThenByDescending(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Währung":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.Währung)
									.ThenByDescending(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Buchungstext":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.Buchungstext)
									.ThenByDescending(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "IBAN":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.Kontonummer)
									.ThenByDescending(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "BIC":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.BLZ_Konto)
									.ThenByDescending(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Primanota":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.Primanota)
									.ThenByDescending(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "EndToEndID":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.EndToEndID)
									.ThenByDescending(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Kostenstelle":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.Kostenstelle)
									.ThenByDescending(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Steuer":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.Steuer)
									.ThenByDescending(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							case "Konto":
								newUmsaetze = newUmsaetze
									.OrderByDescending(si => si.KontoID)
									.ThenByDescending(si => si.BuchungsID)
									.ToList<MibelixUmsatz>();
								break;
							default:
								break;
						}
					}
				}
			}

			// The parameter is reassigned to a new Umsaetze, so the collection the caller passed
			// in is neither reordered nor replaced. Only the returned instance carries the new
			// order.
			_ums = new Umsaetze();

			// The new collection is filled in the sorted sequence. For an empty input nothing is
			// added, and an empty Umsaetze is returned.
			foreach (MibelixUmsatz _um in newUmsaetze)
			{
				_ums.Add(_um);
			}

			// The returned object is always the newly created instance, never the one passed in.
			return _ums;
		}
	} // class
} // namespace Mibelix.Banco.Grids
