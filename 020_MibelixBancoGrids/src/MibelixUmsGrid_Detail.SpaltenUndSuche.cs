/*
 * Builds and filters the rows of the transaction grid. GetFilterUms turns one recordset row into a
 * MibelixUmsatz; with bZusatz that row is a split part. SetColumns maps a saved GridTable layout
 * onto the DataGrid's existing columns and builds a matching DataTable. FilterUms either reloads
 * from the database when the search box is empty, or narrows the full in-memory list
 * _umsaetzeKomplett into _umsaetze, using SearchInUms and the umlaut spelling from GetUmlaute. Row
 * building and searching share the Global income, expense and end-balance totals. The sorting,
 * scrolling and resize handlers keep the selection, detail panels and stored widths in step with
 * the grid.
 */
using Mibelix.Banco.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static Mibelix.Banco.Option.BralaLia;

namespace Mibelix.Banco.Grids
{
	/// <summary>
	/// Interaction logic for MibelixUmsGrid_Detail.xaml
	/// </summary>
	public partial class MibelixUmsGrid_Detail : MibelixGridBase
	{
		#region Ums_FillGrid
		/// <summary>
		/// Builds one grid row from the current recordset row. bZusatz switches to the reduced
		/// field set used for split parts, where the caller supplies ID as the parent booking's ID
		/// and also supplies Flags. bSums adds the amount to the Global totals.
		/// </summary>
		private MibelixUmsatz GetFilterUms(RecordSet rs, bool bSaldo, bool bSums = false, bool bZusatz = false, int ID = 0, int Flags = 0)
		{
			MibelixUmsatz ums = new MibelixUmsatz();
			double betrag;
			string saldo = "";
			string[] arName;
			string[] arVerwend;

			// In Basis mode, bookings older than 90 days get no data at all, only a merged
			// placeholder row with the date and a hide text. Buchungsdatum is converted by the
			// same StringToInt routine as the cutoff, so the two compare as plain numbers. These
			// early rows do not advance UmsCount.
			if (mbBasis)
			{
				long limit = MibelixProcs.StringToInt(MibelixProcs.ConvDate2Hbci(DateTime.Today.AddDays(-90)));
				string bd = rs.GetValue("Buchungsdatum");
				long bdat = MibelixProcs.StringToInt(bd);
				if (bdat < limit)
				{
					ums = new MibelixUmsatz
					{
						IsMerged = true,
						BasisUmsText = "   " + MibelixProcs.ConvHbci2DateString(bd) + " : " + Global.UMS_HIDE_TEXT
					};
					return ums;
				}
			}

			ums.KontoID = rs.GetLong("KontoID");
			// The bSaldo argument is always replaced by the account's SaldenSehen right, so the
			// value the caller passed has no effect.
			bSaldo = Rechte.HasRight(mibelixRights.SaldenSehen, ums.KontoID);

			ums.BuchungsID = rs.GetValue("BuchungsID");
			ums.Buchungsdatum = rs.GetValue("Buchungsdatum");
			ums.Wertstellungsdatum = rs.GetValue("Wertstellungsdatum");
			ums.Kategorie = rs.GetLong("Kategorie");
			if (!bZusatz)
			{
				ums.EditStatus = rs.GetLong("EditStatus");
				// Bit 0x02 of EditStatus marks a booking split into parts. Split rows show a
				// placeholder category here, and their real category text is filled in further
				// down by AddSplitBuchungen.
				ums.IsSplit = (ums.EditStatus & 0x02) == 0x02;
			}

			if (ums.IsSplit && !bZusatz)
			{
				ums.KatName = "(Splitbuchung)";
				ums.KatFullName = "(Splitbuchung)";
			}
			else
			{
				ums.KatName = Global.gKat.NameByID(ums.Kategorie);
				ums.KatFullName = Global.gKat.FullName(ums.Kategorie);
			}
			// Name and VWZ are stored as tab-separated segments. For example, "A\tB" shows as "A"
			// in the short mode and as "A B" in the long mode, while FullName always keeps every
			// segment.
			arName = rs.GetValue("Name").Split(['\t']);
			if (mbUmsNameKurz)
			{
				if (arName != null)
					ums.Name = arName[0];
			}
			else
			{
				ums.Name = string.Join(" ", arName);
			}
			ums.FullName = rs.GetValue("Name").Replace('\t', ' ');

			arVerwend = rs.GetValue("VWZ").Split(['\t']);
			if (mbUmsVWZKurz)
			{
				ums.Verwendungszweck = arVerwend[0];
			}
			else
			{
				ums.Verwendungszweck = string.Join(" ", arVerwend);
			}
			ums.Notiz = rs.GetValue("Notiz");

			ums.BetragAsString = rs.GetValue("Betrag");
			// Split parts have no stored balance, so the placeholder text takes the place of
			// SaldoNach.
			saldo = !bZusatz ? rs.GetValue("SaldoNach") : "(Splitbuchung)";
			ums.Saldo = MibelixProcs.BetragWert(saldo);

			betrag = MibelixProcs.BetragWert(ums.BetragAsString);
			// Zero and positive amounts go to Haben, negative ones to Soll. Soll keeps its minus
			// sign, so -12.5 is stored as Soll = -12.5.
			if (betrag >= 0)
				ums.Haben = betrag;
			else
				ums.Soll = betrag;

			ums.Betrag = betrag;

			if (bZusatz)
				ums.SaldoShow = "(Splitbuchung)";
			else
			{
				// When there is a stored balance, SaldoShow shows it only if the user holds the
				// balance right for this account. An empty SaldoNach is shown as the split
				// placeholder instead.
				if (bSaldo)
				{
					if (string.IsNullOrEmpty(saldo))
						ums.SaldoShow = "(Splitbuchung)";
					else
						ums.SaldoShow = ums.Saldo.ToString();
				}
				else
				{
					ums.SaldoShow = Global.BETRAG_NO_SHOW;
				}
			}
			if (!bZusatz)
			{
				ums.ID = rs.GetLong("ID");
				ums.UmbID = rs.GetLong("UmbID");
				ums.Datei = rs.GetValue("Datei");
				ums.Flags = rs.GetLong("Flags");
				ums.Steuer = rs.GetLong("Steuer");
				ums.FlagToolTip = GetFlagToolTip(ums.Flags, ums.Datei);
				ums.EditStatus = rs.GetLong("EditStatus");
				ums.ShowDetails = !ums.IsSplit;
				ums.VisShowDetails = ums.ShowDetails ? Visibility.Visible : Visibility.Collapsed;
				ums.Gebuehr = MibelixProcs.BetragWert(rs.GetValue("Gebuehr"));
				ums.SaldoVor = MibelixProcs.BetragWert(rs.GetValue("SaldoVor"));
				ums.Währung = rs.GetValue("Währung");
				ums.Buchungstext = rs.GetValue("BuchungsText");
				ums.Kontonummer = rs.GetValue("Kontonummer");
				ums.BLZ_Konto = rs.GetValue("BLZ_Konto");
				ums.Primanota = rs.GetValue("Primanota");
				ums.EndToEndID = rs.GetValue("EndToEndID");
				ums.GVCode = rs.GetValue("GVCode");
				ums.IsRead = rs.GetLong("LeseStatus");
				ums.Kostenstelle = rs.GetLong("Kostenstelle");
				ums.AuszugNummer = rs.GetLong("AuszugNummer");
				ums.SeitenNummer = rs.GetLong("SeitenNummer");

				if (ums.IsSplit)
				{
					string st = "";
					// AddSplitBuchungen loads the parts and hands back the category text through
					// st, which then replaces the placeholder KatFullName.
					ums.SplitBuchungen = AddSplitBuchungen(ums.KontoID, ums.BuchungsID, ref st);
					ums.KatFullName = st;
				}
			}
			else
			{
				ums.Flags = Flags;
				ums.Buchungstext = rs.GetValue("BuchungsText");
				ums.Kontonummer = rs.GetValue("Kontonummer");
				ums.BLZ_Konto = rs.GetValue("BLZ_Konto");
				ums.IsZusatz = true;
				ums.UmsID = ID;
				ums.ID = rs.GetLong("ID");
			}

			// UmsCount is a shared counter, so RowNumber follows call order. SetScrollViewer later
			// uses RowNumber to find the row again.
			ums.RowNumber = UmsCount++;
			ums.IsEmpty = false;
			ums.VisIsEmpty = Visibility.Collapsed;
			ums.IsNotEmpty = !ums.IsSplit;

			// Details is built from the raw Name and VWZ segments, not from the shortened display
			// values. The row can only expand when at least one detail entry exists.
			ums.Details = AddDetails(ums, arName, arVerwend);
			ums.CanExpand = ums.Details.Count > 0;
			ums.VisCanExpand = ums.CanExpand ? Visibility.Visible : Visibility.Collapsed;
			ums.ShowDetails = bUmsShowDetails && !ums.IsSplit;
			ums.ShowDetailsExtended = bUmsShowDetailsExtended && !ums.IsSplit;
			ums.VisShowDetailsExtended = ums.ShowDetailsExtended ? Visibility.Visible : Visibility.Collapsed;
			ums.VisShowDetails = ums.ShowDetails ? Visibility.Visible : Visibility.Collapsed;
			ums.VisIsExpanded = ums.IsExpanded ? Visibility.Visible : Visibility.Collapsed;
			ums.DetailWidth = DetailsWidth - 3;

			ums.ShowToolTip = Global.grdCustom.ShowToolTip;
			ums.ZeilenHoehe = mGrid.MinRowHeight;

			// Totals add up across calls, so the caller has to reset the Global values before a
			// fill. With ascending sort, each call overwrites gEndSaldo, so the last row processed
			// sets the end balance.
			if (bSums)
			{
				if (betrag < 0)
					Global.gAusgaben += betrag;
				else
					Global.gEinnahmen += betrag;

				if (mbColSortAsc)
					Global.gEndSaldo = ums.Saldo;
			}

			return ums;
		}

		/// <summary>
		/// Builds the tooltip for the flag column from the colour entry that matches Flags and from
		/// the attached file name. Without a colour entry only the file line is returned, and with
		/// neither the method returns null.
		/// </summary>
		private string GetFlagToolTip(int Flags, string Datei)
		{
			clsFarbe colFlag = BralaLia.Farben.Typ(1).FarbeByRef(Flags);
			if (colFlag != null)
			{
				string sToolTip = "";
				// Flags value 1 gets an extra line describing the right-click actions for direct
				// debits.
				if (Flags == 1)
					sToolTip = colFlag.Name + Environment.NewLine + "rechte Maustaste: Lastschrift-Markierung entfernen / Lastschrift übernehmen";
				else
					sToolTip = colFlag.Name;

				if (!string.IsNullOrEmpty(Datei))
					sToolTip = sToolTip + Environment.NewLine + "Datei: " + Datei;

				return sToolTip;
			}
			else if (!string.IsNullOrEmpty(Datei))
				return "Datei: " + Datei;
			else
				return null;
		}

		#endregion Ums_FillGrid

		/// <summary>
		/// Only raises mCancelLoad; the method does not stop anything by itself.
		/// </summary>
		private void CancelLoad()
		{
			mCancelLoad = true;
		}

		/// <summary>
		/// Selects and scrolls to the first grid item whose ID matches. If no item has that ID, the
		/// selection stays unchanged.
		/// </summary>
		private void SelectUmsatz(MibelixUmsatz ums)
		{
			foreach (MibelixUmsatz throwAway in mGrid.Items)
			{
				if (throwAway.ID == ums.ID)
				{
					mGrid.SelectedItem = throwAway;
					mGrid.ScrollIntoView(throwAway);
					break;
				}
			}
		}

		/// <summary>
		/// Appends a Steuer column with fixed defaults to layouts that lack one, so older saved
		/// layouts still get the tax column.
		/// </summary>
		private void CheckSteuerColumn(GridTable gt)
		{
			bool bExists = false;
			foreach (GridColumn gc in gt.Columns)
			{
				if(gc.Name == "Steuer")
				{
					bExists = true;
					break;
				}
			}

			if (!bExists)
			{
				GridColumn gc = new GridColumn
				{
					Name = "Steuer",
					Binding = "Steuer",
					Index = 20,
					Width = 50,
					WidthUnit = DataGridLengthUnitType.Pixel,
					Align = 2,
					Flag = 4,
					Type = 8
				};
				gt.Columns.Add(gc);
			}
		}

		/// <summary>
		/// Forces the Konto column to Index 2. For example, if Konto sat at 5 and other columns at
		/// 2, 3, 4 and 6, those move to 3, 4, 5 and 7, leaving Konto alone at 2. If there is no
		/// Konto column, nothing changes.
		/// </summary>
		private void CheckKontoColumn(GridTable gt)
		{
			foreach (GridColumn gc in gt.Columns)
			{
				if (gc.Name == "Konto")
				{
					if (gc.Index == 2)
					{	// OK
						break;
					}
					else
					{	// set to OK
						gc.Index = 2;
						foreach (GridColumn gc2 in gt.Columns)
						{
							if (gc2.Name != "Konto")
							{
								if (gc2.Index > 1)
									gc2.Index++;
							}
						}
					}

					break;
				}
			}
		}

		/// <summary>
		/// Applies a GridTable layout to the DataGrid: order, visibility, width, header style, edit
		/// and resize rights, and the sort column. It also rebuilds mTable with one column per
		/// layout entry. Any exception is shown in a message box rather than thrown.
		/// </summary>
		private void SetColumns(GridTable gt)
		{
			try
			{
				ColumnFlags cf = new ColumnFlags();
				double dVWWidth = 100;
				double dNameWidth = 100;

				// After the first load, a rebuild happens only in PayPal short mode with a visible
				// Gebühr column; every other case returns early. Widths of Verwendungszweck and
				// Name are captured only if those columns come before Gebühr in list order, and
				// otherwise stay at 100.
				if (mbLoaded && mPayPalShort)
				{
					foreach (GridColumn gc in gt.Columns)
					{
						if (gc.Name == "Gebühr")
						{
							cf = new ColumnFlags(gc.Flag);
							if (!cf.Visible)
								return;
							else
								break;
						}

						if (gc.Name == "Verwendungszweck")
							dVWWidth = gc.Width;
						else if (gc.Name == "Name")
							dNameWidth = gc.Width;
					}
				}
				else if (mbLoaded && !mPayPalShort)
					return;

				int iCol = 0;
				mTable = new DataTable();
				mbExtendLastCol = gt.ExtendLastCol && Option.BralaLia.Flag.UmsAutoResize;
				msColSort = gt.SortCol;
				mbColSortAsc = gt.SortDirection == SORT_ASC;

				// Keeps the saved index of each column in layout order before lColumns is
				// re-sorted below.
				lDesignIndex = [];
				foreach (GridColumn gc in gt.Columns)
				{
					lDesignIndex.Add(gc.Index);					
				}

				// UmsAbsteigend is set only when the booking date is the sort column; any other
				// sort column clears it.
				if (this.msColSort == "Buchung")
				{
					UmsAbsteigend = !mbColSortAsc;
				}
				else
					UmsAbsteigend = false;

				this.lColumns = gt.Columns;
				// lColumnsUnsorted keeps the GridTable's original list, while lColumns is replaced
				// by a new list ordered by Index.
				this.lColumnsUnsorted = this.lColumns;
				List<GridColumn> lgc = lColumns.OrderBy(si => si.Index).ToList();
				lColumns = lgc;

				AddExpandableOptionUms();
				AddExpandableDetails();

				grd.Children.Add(Exop_Ums);
				grd.Children.Add(this.Exop_Ums_Details);

				mCol = null;
				aGrid.ColumnHeaderStyle = MibelixStyles.GridHeaderStyle(aGrid);

				int ii = 0;

				foreach (GridColumn gc in lColumns)
				{
					cf = new ColumnFlags(gc.Flag);

					// Amount-like columns are typed decimal in the DataTable so they sort
					// numerically; every other column is a string.
					switch (gc.Name)
					{
						case "Auszug":
						case "Betrag":
						case "Saldo":
						case "SaldoNach":
						case "SaldoVor":
						case "Gebühr":
							mTable.Columns.Add(gc.Name, typeof(decimal));
							break;
						default:
							mTable.Columns.Add(gc.Name, typeof(string));
							break;
					}

					iCol = 0;
					// The flag column is always the DataGrid's second column and the expand column
					// the first. They are found by position, while all other columns are matched
					// by header text.
					if (gc.Binding == "Flags")
					{
						DataGridColumn col = aGrid.Columns[1];

						col.DisplayIndex = gc.Index;
						col.Visibility = cf.Visible ? Visibility.Visible : Visibility.Hidden;
						col.HeaderStyle = MibelixStyles.DataGridHeaderStyle(aGrid, 0, false);
					}
					else if (gc.Binding == "Expand")
					{
						Style s = MibelixStyles.DataGridHeaderStyle(aGrid, 0, false);
						Style s2 = aGrid.Columns[0].HeaderStyle;
						// Copies the first setter of the expand column's current header style into
						// the new style, so it survives the restyle.
						s.Setters.Add(s2.Setters[0]);
						aGrid.Columns[0].HeaderStyle = s;
					}
					else
					{
						foreach (DataGridColumn col in aGrid.Columns)
						{
							if (col.Header.ToString() == gc.Name)
							{
								// Konto is pushed one display slot further right when its index is
								// above 2. The shift is dropped when the new slot would go past
								// the last column.
								if (gc.Binding == "Konto")
								{
									if (gc.Index > 2)
										ii = 1;

									if (col.DisplayIndex + ii >= aGrid.Columns.Count)
										ii = 0;
								}
								else
									ii = 0;

								col.HeaderStyle = MibelixStyles.DataGridHeaderStyle(aGrid, gc.Align, true);
								if (gc.Name == "Flags")
									col.Header = "";
								col.DisplayIndex = gc.Index + ii;

								// Gebühr is shown only for a PayPal account in short mode, and
								// then only if its flags make it visible.
								if (gc.Name == "Gebühr")
								{
									if (mbPayPalKonto && mPayPalShort)
										col.Visibility = cf.Visible ? Visibility.Visible : Visibility.Hidden;
									else
										col.Visibility = Visibility.Hidden;
								}
								else
									col.Visibility = cf.Visible ? Visibility.Visible : Visibility.Hidden;

								// A missing width (NaN) falls back to 100 pixels, or to a factor
								// of 1 for other units such as star sizing.
								if (!double.IsNaN(gc.Width))
								{
									col.Width = new DataGridLength(gc.Width, gc.WidthUnit);
								}
								else
								{
									if (gc.WidthUnit == DataGridLengthUnitType.Pixel)
										col.Width = new DataGridLength(100, gc.WidthUnit);
									else
										col.Width = new DataGridLength(1, gc.WidthUnit);
								}

								if (col.Header.ToString() == msColSort)
									mCol = col;

								col.CanUserReorder = !cf.CannotReorder;
								col.CanUserResize = !cf.CannotResize;
								col.IsReadOnly = !cf.Edit;
								// One editable column is enough to make the whole grid editable.
								if (!col.IsReadOnly)
									aGrid.IsReadOnly = false;

								switch (gc.Name)
								{
									case "Buchung":
									case "Wert":
										col.MinWidth = dMinWidthDatum;
										break;
									case "Betrag":
									case "Soll":
									case "Haben":
									case "Saldo":
									case "Gebühr":
										col.MinWidth = dMinWidthBetrag;
										break;
								}
								break;
							}
							iCol++;
						}
					}
				}

				CheckUmsAutoResize();

				// Writes the widths captured before the rebuild back into the layout, so the
				// rebuild does not overwrite them.
				if (mbLoaded)
				{
					foreach (GridColumn gc in gt.Columns)
					{
						if (gc.Name == "Verwendungszweck")
							gc.Width = dVWWidth;
						else if (gc.Name == "Name")
							gc.Width = dNameWidth;
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(FEHLER + ex.ToString(), "MibelixUmsGrid_Detail:SetColumns", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// With an empty search text, the search object is reset and the grid is reloaded from the
		/// database. Otherwise the full list is filtered in memory, and the row chosen for
		/// selection depends on the sort direction.
		/// </summary>
		private void FilterUms()
		{
			if (mSuche.Text == "")
			{
				bDoFilter = false;
				Mouse.OverrideCursor = Cursors.Wait;
				mSuche = new MibelixUmsSuche
				{
					Bereich = mBereich.Bereich,
					BereichNummer = mBereich.BereichNumber,
					Konto = mKontoID
				};
				string sSql = GetRS(mKontoID, mBereich, false, false);

				mRS?.Close();

				mRS = new RecordSet(sSql, mDB);
				// mbSuche stays true during the reload because SearchInUms returns false whenever
				// it is cleared.
				mbSuche = true;
				aGrid.ItemContainerGenerator.StatusChanged += ItemContainerChange;

				mRSZusatz?.Close();

				// Split parts of the account are loaded in ID order alongside the main recordset.
				mRSZusatz = new RecordSet("select * from UmsZusatz where KontoID = " + mKontoID.ToString() + " order by ID", mDB);
				CheckKontoColumnVisibility(false);
				if (mbBasis)
					FillBasisUms(mKey, mRS);
				else
					Fill(mKey, mRS);
				Mouse.OverrideCursor = null;
				mbSuche = false;
			}
			else
			{
				bDoFilter = Option.BralaLia.Flag.UmsDoFilter;
				// Totals are reset first because SearchInUms adds each matching row's amount to
				// them.
				_umsaetze.Clear();
				mbSuche = true;
				Global.gEinnahmen = 0;
				Global.gAusgaben = 0;
				Global.gEndSaldo = 0;
				Mouse.OverrideCursor = Cursors.Wait;
				int item = 0;
				TextUmlaute = GetUmlaute(mSuche.Text);
				for (int i = 0; i < _umsaetzeKomplett.Count; i++)
				{
					MibelixUmsatz ums = _umsaetzeKomplett[i];
					// The umlaut spelling is tried only when the typed text did not match, so no
					// row is added twice by this loop. RowNumber is renumbered from 0 over the
					// hits.
					if (SearchInUms(ref ums, mSuche.Text))
					{
						ums.RowNumber = item++;
						_umsaetze.Add(ums);
					}
					else if (!string.IsNullOrEmpty(TextUmlaute))
					{
						if (SearchInUms(ref ums, TextUmlaute))
						{
							ums.RowNumber = item++;
							_umsaetze.Add(ums);
						}
					}

				}
				Mouse.OverrideCursor = null;

				if (_umsaetze.Count == 0)
				{
					MessageBox.Show("Die Suche ergab kein Ergebnis.", "Suche", MessageBoxButton.OK, MessageBoxImage.Information);
				}
				else
				{
					// In ascending order the newest booking is last, so the last hit is selected;
					// in descending order the first hit is selected.
					if (mbColSortAsc)
					{
						aGrid.SelectedItem = _umsaetze[_umsaetze.Count - 1];
						aGrid.SelectedIndex = _umsaetze.Count - 1;
						(_umsaetze[_umsaetze.Count - 1] as MibelixUmsatz).IsSelected = true;
						mRow = _umsaetze.Count - 1;
					}
					else
					{
						aGrid.SelectedItem = _umsaetze[0];
						aGrid.SelectedIndex = 0;
						(_umsaetze[0] as MibelixUmsatz).IsSelected = true;
						mRow = 0;
					}
					aGrid.ItemContainerGenerator.StatusChanged += ItemContainerChange;
				}
			}
		}

		/// <summary>
		/// Returns true when a field of the booking contains Text, after adding its amount to the
		/// Global totals. Fields are upper-cased but Text is used exactly as passed.
		/// </summary>
		private bool SearchInUms(ref MibelixUmsatz ums, string Text)
		{
			if (!mbSuche || string.IsNullOrEmpty(Text))
				return false;

			if (ums != null)
			{
				if (ums.Buchungstext.ToUpper().Contains(Text) ||
					ums.Verwendungszweck.ToUpper().Contains(Text) ||
					ums.Notiz.ToUpper().Contains(Text) ||
					ums.Name.ToUpper().Contains(Text) ||
					ums.BetragAsString.Contains(Text) ||
					ums.KatName.ToUpper().Contains(Text) ||
					ums.BLZ_Konto.Contains(Text) ||
					ums.Kontonummer.Contains(Text))
				{
					if (ums.Betrag > 0)
						Global.gEinnahmen += ums.Betrag;
					else
						Global.gAusgaben += ums.Betrag;

					return true;
				}
				else if (ums.IsSplit)
				{
					foreach (MibelixSplitBuchung umsSplit in ums.SplitBuchungen)
					{
						MibelixUmsatz umsNew = new MibelixUmsatz();
						if (umsSplit.VWZ.ToUpper().Contains(Text) ||
							umsSplit.Notiz.ToUpper().Contains(Text) ||
							umsSplit.Name.ToUpper().Contains(Text) ||
							umsSplit.Betrag.ToString().Contains(Text) ||
							umsSplit.KatName.ToUpper().Contains(Text))
						{
							double dBetrag = MibelixProcs.BetragWert(umsSplit.Betrag);
							if (dBetrag > 0)
								Global.gEinnahmen += dBetrag;
							else
								Global.gAusgaben += dBetrag;

							// Each part row starts as a shallow copy of the parent, then its own
							// values replace the parent's. UmsID points back to the parent.
							umsNew = ums.ShallowCopy();
							umsNew.ID = umsSplit.ID;
							umsNew.UmsID = ums.ID;
							umsNew.Name = umsSplit.Name;
							umsNew.Notiz = umsSplit.Notiz;
							umsNew.Kategorie = umsSplit.Kategorie;
							umsNew.KatName = umsSplit.KatName;
							umsNew.Verwendungszweck = umsSplit.VWZ;
							umsNew.BetragAsString = umsSplit.Betrag;
							if (dBetrag >= 0)
								umsNew.Haben = dBetrag;
							else
								umsNew.Soll = dBetrag;

							umsNew.Betrag = dBetrag;
							umsNew.SaldoShow = "(Splitbuchung)";
							umsNew.Betrag = dBetrag;
							umsNew.IsSplit = false;
							umsNew.VisIsSplit = Visibility.Collapsed;
							umsNew.IsZusatz = true;
							umsNew.ShowDetails = true;
							umsNew.VisShowDetails = Visibility.Visible;
							umsNew.SplitBuchungen = [];
							_umsaetze.Add(umsNew);
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Sets bRet to true when the field chosen by mSuche.Felder contains Text, and never sets
		/// it back to false. The return value is always true, so callers must read bRet. A Felder
		/// value outside 0 to 6 leaves bRet unchanged.
		/// </summary>
		private bool HasText(MibelixUmsatz ums, string Text, ref bool bRet)
		{
			switch (mSuche.Felder)
			{
				case 0: // all
					if (ums.Buchungstext.ToUpper().Contains(Text) ||
						ums.Verwendungszweck.ToUpper().Contains(Text) ||
						ums.Notiz.ToUpper().Contains(Text) ||
						ums.Name.ToUpper().Contains(Text) ||
						ums.BetragAsString.Contains(Text) ||
						ums.KatName.ToUpper().Contains(Text) ||
						ums.BLZ_Konto.Contains(Text) ||
						ums.Kontonummer.Contains(Text)
						)
						bRet = true;
					else
					{
						if (ums.KatName.ToUpper().Contains(Text))
							bRet = true;

						// In mode 0, any split booking also matches a text contained in
						// "(SPLITBUCHUNG)". For example, "SPLIT" matches every split.
						if ((ums.EditStatus & 0x02) == 0x02)
						{
							if ("(SPLITBUCHUNG)".Contains(Text))
								bRet = true;
						}
					}
					break;
				case 1:	// Name
					if (ums.FullName.ToUpper().Contains(Text)) bRet = true;
					break;
				case 2: // VWZ
					if (ums.Verwendungszweck.ToUpper().Contains(Text)) bRet = true;
					break;
				case 3: // Betrag
					if (ums.BetragAsString.ToUpper().Contains(Text)) bRet = true;
					break;
				case 4: // Buchungstext
					if (ums.Buchungstext.ToUpper().Contains(Text)) bRet = true;
					break;
				case 5: // Notiz
					if (ums.Notiz.ToUpper().Contains(Text)) bRet = true;
					break;
				case 6: // Kategorie
					if (ums.KatName.ToUpper().Contains(Text)) bRet = true;
					break;
			}
			return true;
		}

		/// <summary>
		/// Does the same check on raw recordset fields, looking up the category name through gKat.
		/// bText1 selects which umlaut spelling to retry with.
		/// </summary>
		private bool HasText(RecordSet rs, string Text, bool bText1, ref bool bRet)
		{
			switch (mSuche.Felder)
			{
				case 0: // all
					if (rs.GetValue("Buchungstext").ToUpper().Contains(Text))
						bRet = true;
					if (rs.GetValue("VWZ").ToUpper().Contains(Text) ||
						rs.GetValue("Notiz").ToUpper().Contains(Text) ||
						rs.GetValue("Name").ToUpper().Contains(Text) ||
						rs.GetValue("Betrag").ToUpper().Contains(Text)
						)
						bRet = true;
					else
					{
						if (Global.gKat.ItemById(rs.GetLong("Kategorie")) != null)
							if (Global.gKat.ItemById(rs.GetLong("Kategorie")).Name.ToUpper().Contains(Text))
								bRet = true;
						if ((rs.GetLong("EditStatus") & 0x02) == 0x02)
						{
							if ("(SPLITBUCHUNG)".Contains(Text))
								bRet = true;
						}
					}
					break;
				case 1: // Name
					if (rs.GetValue("Name").ToUpper().Contains(Text)) bRet = true;
					break;
				case 2: // VWZ
					if (rs.GetValue("VWZ").ToUpper().Contains(Text)) bRet = true;
					break;
				case 3: // Betrag
					if (rs.GetValue("Betrag").ToUpper().Contains(Text)) bRet = true;
					break;
				case 4: // Buchungstext
					if (rs.GetValue("Buchungstext").ToUpper().Contains(Text)) bRet = true;
					break;
				case 5: // Notiz
					if (rs.GetValue("Notiz").ToUpper().Contains(Text)) bRet = true;
					break;
				case 6: // Kategorie
					if (Global.gKat.ItemById(rs.GetLong("Kategorie")) != null)
						if (Global.gKat.ItemById(rs.GetLong("Kategorie")).Name.ToUpper().Contains(Text))
							bRet = true;
					break;
			}

			// mbUmlaute is cleared before the recursive call, so the retry with the alternate
			// spelling happens at most once. The flag is always false on return, so the caller
			// must set it again for each row.
			if (!bRet && mbUmlaute)
			{
				mbUmlaute = false;

				if (bText1)
				{
					if (!string.IsNullOrEmpty(TextUmlaute))
						HasText(rs, TextUmlaute, bText1, ref bRet);
				}
				else
				{
					if (!string.IsNullOrEmpty(Text2Umlaute))
						HasText(rs, Text2Umlaute, bText1, ref bRet);
				}
			}

			mbUmlaute = false;

			return true;
		}

		/// <summary>
		/// Returns the text with umlauts and ß spelled out, or an empty string if nothing was
		/// replaced. For example, "MÜLLER" becomes "MUELLER": the length grows from 6 to 7, so the
		/// new text is returned.
		/// </summary>
		private string GetUmlaute(string Text)
		{
			string t = Text;

			t = t.Replace("Ä", "AE");
			t = t.Replace("Ä", "AE");
			t = t.Replace("ä", "ae");
			t = t.Replace("Ö", "OE");
			t = t.Replace("ö", "oe");
			t = t.Replace("Ü", "UE");
			t = t.Replace("ü", "ue");
			t = t.Replace("ß", "SS");

			if (t.Length > Text.Length)
				return t;
			else
				return "";
		}

		/// <summary>
		/// Same field test for one split part. Felder 4 is not handled here, so a Buchungstext
		/// search never matches a part. Unlike HasText, this method returns bRet itself.
		/// </summary>
		private bool HasSplitbuchungText(MibelixSplitBuchung umsSplit, string Text, ref bool bRet)
		{
			switch (mSuche.Felder)
			{
				case 0: // all
					if (umsSplit.VWZ.ToUpper().Contains(Text) ||
						umsSplit.Notiz.ToUpper().Contains(Text) ||
						umsSplit.Name.ToUpper().Contains(Text) ||
						umsSplit.Betrag.ToUpper().Contains(Text)
						)
						bRet = true;
					else
					{
						if (umsSplit.KatName.ToUpper().Contains(Text))
							bRet = true;
					}
					break;
				case 1: // Name
					if (umsSplit.Name.ToUpper().Contains(Text)) bRet = true;
					break;
				case 2: // VWZ
					if (umsSplit.VWZ.ToUpper().Contains(Text)) bRet = true;
					break;
				case 3: // Betrag
					if (umsSplit.Betrag.ToUpper().Contains(Text)) bRet = true;
					break;
				case 5: // Notiz
					if (umsSplit.Notiz.ToUpper().Contains(Text)) bRet = true;
					break;
				case 6: // Kategorie
					if (umsSplit.KatName.ToUpper().Contains(Text)) bRet = true;
					break;
			}
			return bRet;
		}

		/// <summary>
		/// Only horizontal scrolling matters here. The new offset is passed to the detail view of
		/// every row that was ever expanded.
		/// </summary>
		private void aGrid_OnScroll(object sender, ScrollChangedEventArgs e)
		{
			if (e.HorizontalChange == 0)
				return;

			foreach (MibelixUmsatz ums in aGrid.Items)
			{
				if (!ums.WasExpanded)
					continue;

				SetScrollViewer(ums, e.HorizontalOffset);
			}
		}

		/// <summary>
		/// Rows are looked up by RowNumber. When no row is returned, nothing happens, and a zero
		/// offset is skipped.
		/// </summary>
		private void SetScrollViewer(MibelixUmsatz ums, double hOffset)
		{
			if (hOffset == 0)
				return;

			DataGridRow r = GetRowItem(ums.RowNumber);

			if (r != null)
			{
				MibelixUmsDetails svUmsDetails = FindVisualChild<MibelixUmsDetails>(r);
				if (svUmsDetails != null)
				{
					if (ums.WasExpanded)
					{
						svUmsDetails.SetScrollBar(hOffset);
					}
				}
			}
		}

		/// <summary>
		/// Replaces the DataGrid's own sorting. KontoID is the optional first key and BuchungsID
		/// the last tiebreaker, and the current selection is kept across the re-sort.
		/// </summary>
		private void aGrid_Sorting(object sender, DataGridSortingEventArgs e)
		{
			try
			{
				mDoUmsSelChanged = false;

				List<MibelixUmsatz> umsTemp = [];
				foreach (MibelixUmsatz ums in aGrid.SelectedItems)
				{
					umsTemp.Add(ums);
				}

				// Direction toggles: no arrow or descending leads to ascending, and ascending
				// leads to descending.
				bool bAsc = e.Column.SortDirection == null || e.Column.SortDirection == ListSortDirection.Descending;

				msColSort = e.Column.Header.ToString();
				if (msColSort == "Buchung")
				{
					// The booking column uses the same toggle, but its direction is also stored in
					// mGridTable. Other columns are not stored.
					if (e.Column.SortDirection != null)
						mbColSortAsc = e.Column.SortDirection == ListSortDirection.Descending;
					else
						mbColSortAsc = true;

					mGridTable.SortDirection = mbColSortAsc ? SORT_ASC : SORT_DSC;
					ListSortDirection listSorting = mbColSortAsc ? ListSortDirection.Ascending : ListSortDirection.Descending;

					aGrid.Items.SortDescriptions.Clear();
					if (Option.BralaLia.Flag.UmsSortKonto)
						aGrid.Items.SortDescriptions.Add(new SortDescription("KontoID", listSorting));

					aGrid.Items.SortDescriptions.Add(new SortDescription("BuchungsID", listSorting));

					foreach (DataGridColumn gc in mGrid.Columns)
					{
						gc.SortDirection = null;
					}

					e.Column.SortDirection = listSorting;
					mCol = e.Column;
					// Handled stops the DataGrid from applying its default sort on top of these
					// descriptions.
					e.Handled = true;
				}
				else
				{
					mCol = e.Column;
					mbColSortAsc = bAsc;
					ListSortDirection listSorting = bAsc ? ListSortDirection.Ascending : ListSortDirection.Descending;
					aGrid.Items.SortDescriptions.Clear();
					if (Option.BralaLia.Flag.UmsSortKonto)
						aGrid.Items.SortDescriptions.Add(new SortDescription("KontoID", listSorting));
					aGrid.Items.SortDescriptions.Add(new SortDescription(mCol.SortMemberPath, listSorting));
					aGrid.Items.SortDescriptions.Add(new SortDescription("BuchungsID", listSorting));

					foreach (DataGridColumn gc in mGrid.Columns)
					{
						gc.SortDirection = null;
					}
					mCol.SortDirection = listSorting;
					e.Handled = true;
				}

				foreach (MibelixUmsatz ums in umsTemp)
				{
					aGrid.SelectedItems.Add(ums);
				}

				// Selection events are off while items are re-added; the handler is then called
				// once with nulls to catch up. The catch turns them back on so an error cannot
				// leave them disabled.
				mDoUmsSelChanged = true;
				aGrid_SelectionChanged(null, null);
				if (aGrid.SelectedItems.Count > 0)
					aGrid.ScrollIntoView(aGrid.SelectedItems[aGrid.SelectedItems.Count - 1]);
			}
			catch
			{
				mDoUmsSelChanged = true;
			}
		}

		private void OnSorted(object sender, ValueEventArgs<DataGridColumn> valueEventArgs)
		{
			try
			{

			}
			catch
			{

			}
		}

		/// <summary>
		/// Re-fits the columns after the first load and clears the state of any column resize in
		/// progress. It also stores the current Verwendungszweck width in grdCustom.
		/// </summary>
		private void aGrid_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			try
			{
				if (this.mbLoaded)
				{
					ResizeColumns(false, false, false);
				}
				_IsResizingColumn = false;
				_ResizedColumnHeader = "";
				_ResizedColumnIndex = -1;

				foreach (DataGridColumn dgc in aGrid.Columns)
				{
					if (dgc.Header.ToString() == "Verwendungszweck")
					{
						Global.grdCustom.VWZWidth = dgc.ActualWidth;
						break;
					}
				}
			}
			catch
			{

			}
			// Handled stays false so the size change keeps routing to other handlers.
			e.Handled = false;
		}
	}
}
