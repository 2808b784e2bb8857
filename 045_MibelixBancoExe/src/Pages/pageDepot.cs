/*
 * Shows the securities holdings (Depot table) of the active account in a main grid, with a one-row
 * total grid aligned beneath it and a side panel that shows either one holding's details or
 * per-currency sums for a multi-row selection. ShowDepot is the central refresh: it reads the
 * account's Depot records, passes Typ 0 records through AddRow (filter plus totals), then calls
 * ShowSums and, outside an edit refresh, selects the first row, which leads into ShowDetails.
 * Toolbar clicks and context-menu keys dispatch to routines that buy or sell, fetch, delete,
 * update prices or rebuild from the order book. Cell edits in either grid write back to the Depot
 * record held in mID, recompute the account balance and call ShowDepot again. The before-edit
 * handlers store the old cell text that the after-edit handlers compare against.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

using Mibelix.Banco.Db;
using Mibelix.Banco;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Grids;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Exe;

namespace Mibelix.Banco.Exe.Pages {
	public partial class pageDepot : MibelixPageBase {

		#region "Felder"

        /// <summary>
        /// Guards InitDetailsGrid so the seventeen label cells of grdDetails are set up only on the
        /// first call.
        /// </summary>
        private bool bDetailsInitialised = false;
		/// <summary>
		/// Result of the depot permission check made in the constructor; it gates most toolbar
		/// buttons and context-menu entries.
		/// </summary>
		private bool bErlaubt = false;
		/// <summary>
		/// True once the account combo box holds at least one entry and the chosen account has a
		/// positive ID; when false, the constructor disables every toolbar button.
		/// </summary>
		private bool bKonten = false;

		/// <summary>
		/// Cell text captured by grdDaten_GridBeforeEdit; grdDaten_GridAfterEdit skips unchanged
		/// edits by comparing against it and passes it as the old value when WKN, name or ISIN are
		/// renamed in the order book.
		/// </summary>
		private string _mOldText = "";
        /// <summary>
        /// Counterpart of _mOldText for the details grid; it is set in grdDetails_GridBeforeEdit
        /// and compared in grdDetails_GridAfterEdit.
        /// </summary>
        private string _mOldDetailsText = "";

		/// <summary>
		/// ID of the Depot record last loaded by ShowDetails; Order, StandFromOrderbuch and both
		/// after-edit handlers read and write this record, not the clicked grid row.
		/// </summary>
		private int mID = 0;

        /// <summary>
        /// Running total of the purchase figure RechneDifferenz returns for each row that passes
        /// the filter; reset at the start of ShowDepot and added to in AddRow.
        /// </summary>
        private double mgesKaufPreis = 0;
        /// <summary>
        /// Running total of Saldo, counted only for Typ 0 rows that pass the filter and are either
        /// quoted in "%" or have a nonzero Kaufpreis; ShowSums compares it with mgesKaufPreis.
        /// </summary>
        private double mgesKaufPreisForDiff = 0;

        /// <summary>
        /// Set to true while grdDetails_GridAfterEdit refreshes the page, so ShowDepot does not
        /// jump to row 0 and ShowDetails returns early.
        /// </summary>
        private bool mbEdit = false;
        /// <summary>
        /// Receives the third output of RechneDifferenz in ShowDetails, the same figure AddRow adds
        /// to mgesKaufPreis; compared with mDetailskSaldo to colour the difference rows.
        /// </summary>
        private double mDetailsSaldo = 0;
        /// <summary>
        /// Saldo of the record shown in the details; the difference cells turn green when
        /// mDetailsSaldo is at most this value and red otherwise.
        /// </summary>
        private double mDetailskSaldo = 0;
		#endregion

		#region "Eigenschaften"
		#endregion
		#region "Initialiserung"

		public pageDepot() {
			// The permission is read before the components exist, so later setup code can already
			// use bErlaubt.
			bErlaubt = BralaLia.IsAllowed(BralaLia.mibelixFunctions.ebDepot);
			InitializeComponent();

            depot.Init(spDock, spHeader);
            FillToolBar();
            BrushConverter bc = new System.Windows.Media.BrushConverter();

            // grdSumme uses the same column mode as grdDaten and serves as a read-only,
            // header-less footer row; the column width, reorder and column-list handlers keep its
            // columns in step with grdDaten.
            grdDaten.Init(MibelixGridBase.eModus.ebDepot);
            grdSumme.Init(MibelixGridBase.eModus.ebDepot);
            grdSumme.ScrollBarVisibility(false);
            grdSumme.IsReadOnly = true;
            grdSumme.ShowHeader = false;
            grdSumme.IsEnabled = false;
			
            grdDaten.Konten = User.Konten;
			// Fills cboKonto with accounts of the securities and NonFints types only.
			User.Konten.Anzeige(cboKonto, false, mibelixKontoTyp.Wertpapier | mibelixKontoTyp.NonFints);
			bKonten = cboKonto.Items.Count > 0;
			// If the active account is not among the listed accounts, the first listed account
			// becomes active and the main window's account list follows it; a first entry with an
			// ID of zero or less leaves the page without accounts.
			if (bKonten) {
				bool bFound = false;
				foreach (KontoDaten kt in cboKonto.Items) {
					if (kt.KontoID==User.AktivKonto.KontoID) {
						bFound = true;
						break;
					}
				}
				if (!bFound) {
					KontoDaten ktn = cboKonto.Items[0] as KontoDaten;
					bKonten = ktn.KontoID > 0;
					if (bKonten) {
						User.AktivKonto = ktn;
						Global.MainWin.ktoListe.KontoID = ktn.KontoID;
					}
				}
			}
			// Without a usable account all five toolbar keys added in FillToolBar are disabled.
			if (!bKonten) {
				tbUnten.Button("holen").IsEnabled = false;
                tbUnten.Button("delete").IsEnabled = false;
                tbUnten.Button("kauf").IsEnabled = false;
                tbUnten.Button("verkauf").IsEnabled = false;
                tbUnten.Button("zusatz").IsEnabled = false;
			} else {
				cboKonto.SelectedIndex = 0;
				// grdDaten needs the account type before ShowDepot runs, because the look and
				// editability of its columns depend on it.
				grdDaten.AktivKontoTyp = User.AktivKonto.KontoTyp;
			}
			grdDaten.Modus = MibelixGridBase.eModus.ebDepot;
			// Filter index 0 is the case in AddRow that hides no rows.
			cboFilter.SelectedIndex = 0;
            // The sums grid is initialised up front so ShowDetails can switch to it before any
            // ShowSums call.
            InitDepotSumsGrid();
            grdDetails.ShowHeader = false;
		}

        #endregion

		#region "Routinen"

		/// <summary>
		/// A general page refresh reloads the whole depot view.
		/// </summary>
		public override void Aktualisiere() {
			ShowDepot();
		}

		public override void Drucken() {
			DruckOptionen optionen;
			// The user picks the print range and layout; a false Result means the dialog was
			// cancelled.
			optionen = clsDruck.WähleDruckBereich(DruckModus.ebGrid, true, grdDaten);
			if (!optionen.Result) return;
			string[] subTitle = new string[]{ "Depotaufstellung",lblDifferenz.Content.ToString() };
			string[] header = clsDruck.GetHeader();
			string[] footer = clsDruck.GetFooter();
			// The four headers match the order of the array GetDepotSumme returns: Saldo, absolute
			// difference, percent difference, Kaufwert.
			string[] datahdr = new string[]{ "Saldo", "Differenz absolut", "Differenz in %", "Kaufwert" };
			if (optionen.Darstellung == DruckDarstellung.ebGrid) {
                string[] data = GetDepotSumme(optionen.Bereich);
                grdDaten.Druck(optionen, header, subTitle, footer, datahdr, data);
			} else {
				clsDepot.DruckDetails(optionen, grdDaten);
			}
		}

		/// <summary>
		/// After an account switch the grid takes the new account type before ShowDepot reloads, as
		/// in the constructor.
		/// </summary>
		public override void KontoChanged() {
			grdDaten.AktivKontoTyp = User.AktivKonto.KontoTyp;
			grdDaten.Modus = MibelixGridBase.eModus.ebDepot;
			ShowDepot();
		}

		/// <summary>
		/// The page has nothing pending, so closing is always allowed.
		/// </summary>
		public override bool PageClosing() {
			return true;
		}

        /// <summary>
        /// Applies the page background to the toolbar and redraws both data grids, e.g. after a
        /// theme change.
        /// </summary>
        public override void RefreshLayout()
        {
            tbUnten.Background = Background;
            grdDetails.Refresh();
            grdDaten.Refresh();
        }

		#endregion

		#region "interne Routinen"
		
		/// <summary>
		/// The keys "holen", "delete", "kauf", "verkauf" and "zusatz" are the ones tbUnten_Click
		/// switches on and the constructor and ShowDepot enable or disable; "zusatz" is a popup
		/// whose content tbUnten_Popup builds through ShowPopup(true).
		/// </summary>
		private void FillToolBar() {
			tbUnten.Add("A_bruf", "holen", "abruf");
            tbUnten.Add("_Löschen", "delete");
            tbUnten.Add("_Kauf", "kauf", "orderkauf");
            tbUnten.Add("Verka_uf", "verkauf", "orderverkauf");
			tbUnten.AddPopup("_Mehr ...", "zusatz");
		}

		/// <summary>
		/// Rebuilds grdDaten for the active account, recomputes the totals, shows or hides the sum
		/// and detail grids and sets the toolbar state; edits, deletes, filter changes and price
		/// updates all end here.
		/// </summary>
		private void ShowDepot() {
			int row = 0;
			double kaufpreis = 0;
			double kurspreis = 0;
			double saldo = 0;
            // Both totals are reset here because AddRow and the loop below only ever add to them.
            mgesKaufPreis = 0;
            mgesKaufPreisForDiff = 0;

			KontoDaten kto = User.AktivKonto;
			if (kto!=null) {
				grdDaten.CanEditCell = true;
				// For DKK accounts the editable column list ";WKN;" is handed to the grid; other
				// account types keep the grid's default.
				if (kto.KontoTyp==mibelixKontoTyp.DKK) grdDaten.SetEditableColumns(";WKN;");
				grdDaten.Clear();
                grdDaten.SetDepotLookAndFeel();
                // Records come sorted by Nr and then Typ. Typ 0 records go through AddRow, which
                // filters and totals them; records of any other Typ are written directly as a row,
                // with no filter and no totals.
                using (RecordSet rs = new RecordSet("Select * from Depot where KontoID = " + kto.KontoID.ToString() + " ORDER BY Nr, Typ" ,User.Db)) {
                    rs.MoveFirst();
                    while (!rs.EOF) {
                        if (rs.GetLong("Typ")==0) {
                            saldo = MibelixProcs.BetragWert(rs.GetValue("Saldo"));
                            kaufpreis = MibelixProcs.BetragWert(rs.GetValue("Kaufpreis"));
                            if (AddRow(row, rs)) {
                                // kurspreis actually collects the Saldo of every shown Typ 0 row;
                                // ShowSums takes it as the total balance.
                                if (!Double.IsNaN(saldo)) {
                                    kurspreis = kurspreis + saldo;
                                    // Percent-quoted rows always count toward the difference
                                    // total; other rows count only with a nonzero purchase price,
                                    // so holdings without a purchase basis do not enter the
                                    // difference in ShowSums.
                                    if (rs.GetValue("KursWaehrung")=="%") {
                                        mgesKaufPreisForDiff = mgesKaufPreisForDiff + saldo;
                                    } else {
                                        if (kaufpreis != 0) mgesKaufPreisForDiff = mgesKaufPreisForDiff + saldo;
                                    }
                                }
                                // The row index grows only when AddRow accepts the record, so
                                // filtered records leave no gaps.
                                row = row + 1;
                            }
                        } else {
                            // Setting Rows to row + 1 appends exactly one grid row for this
                            // record.
                            grdDaten.Rows = row + 1;
                            grdDaten.SetText(row, "Anzahl", rs.GetValue("Anzahl"));
                            // For percent-quoted records the unit column shows the second exchange
                            // currency, or else the first, or else the account currency; other
                            // records show "STK".
                            if (rs.GetValue("KursWaehrung") == "%") {
                                if (!string.IsNullOrEmpty(rs.GetValue("xchgWaehrung2"))) grdDaten.SetDepotText(row, "STK", rs.GetValue("xchgWaehrung2"));
                                else if (!string.IsNullOrEmpty(rs.GetValue("xchgWaehrung1"))) grdDaten.SetDepotText(row, "STK", rs.GetValue("xchgWaehrung1"));
                                else grdDaten.SetText(row, "STK", User.Konten.ItemByID(User.AktivKontoId).KontoWährung);

                            } else grdDaten.SetDepotText(row, "STK", "STK");
                            grdDaten.SetText(row, "Name", rs.GetValue("WPName"));
                            grdDaten.SetText(row, "WKN", rs.GetValue("WKN"));
                            // Records of this kind get an empty quote date.
                            grdDaten.SetText(row, "Kursdatum", "");
                            grdDaten.SetText(row, "Kurspreis", rs.GetValue("kurspreis"));
                            grdDaten.SetText(row, "Währung", rs.GetValue("KursWaehrung"));
                            grdDaten.SetText(row, "Saldo", rs.GetValue("Saldo"));
                            grdDaten.SetText(row, "Kaufdatum", string.IsNullOrEmpty(rs.GetValue("Kaufdatum")) ? "" : rs.GetValue("Kaufdatum"));
                            kaufpreis = clsDepot.BetragWertDepot(rs.GetValue("Kaufpreis"));
                            // A purchase price of zero or less leaves the Kaufkurs cell empty.
                            if (kaufpreis > 0) grdDaten.SetText(row, "Kaufkurs", clsDepot.CBetrag2StrDepot(kaufpreis));
                            else grdDaten.SetText(row, "Kaufkurs", "");
                            grdDaten.SetText(row, "Kaufwert", clsDepot.Kaufwert(rs).ToString());
                            grdDaten.SetText(row, "Notiz", rs.GetValue("Notiz"));
                            row = row + 1;
                        }
                        rs.MoveNext();
                    }
                    // The rows collected in the loop are bound to the grid in one step after the
                    // record set is read.
                    grdDaten.SetItemSource(false);
                }
				if (row>0) {
					// ShowSums fills grdSumme and the two labels from the totals gathered above.
					ShowSums(kurspreis);
					if (!mbEdit) {
						grdDaten.Row = 0;
						// Selecting row 0 and calling the click handler loads its details or sums;
						// during a details edit this is skipped so the edited record can be
						// reselected afterwards.
						grdDaten_GridClicked(0, grdDaten.GetRowData(0));
					}
                    // Fetching needs a DKK or DepotLZB account whose bank permits the "HKWPD" or
                    // "DKFAF" business transaction; NonFints accounts are enabled regardless, and
                    // the result is then combined with bErlaubt.
                    bool enable = (User.AktivKonto.KontoTyp == mibelixKontoTyp.DKK || User.AktivKonto.KontoTyp == mibelixKontoTyp.DepotLZB) &&
                        (clsGVs.HbGVErlaubt("HKWPD", false, User.AktivKontoId) || clsGVs.HbGVErlaubt("DKFAF", false, User.AktivKontoId));
                    if (User.AktivKonto.KontoTyp == mibelixKontoTyp.NonFints) enable = true;
					tbUnten.Button("holen").IsEnabled  = (bErlaubt && enable);
                    tbUnten.Button("delete").IsEnabled = bErlaubt;
					tbUnten.Button("verkauf").IsEnabled = bErlaubt;
					grdSumme.Visibility = System.Windows.Visibility.Visible;
					grdDaten.ResizeColumns();
					grdSumme.ResizeColumns();
					// Moves grdSumme down so it sits directly under the last data row.
					grdDaten_GridSizeChanged();
				} else {
                    // With no rows, fetching depends only on the account type and bank permission,
                    // without bErlaubt and without the NonFints override; deleting and selling are
                    // disabled.
                    bool enable = (User.AktivKonto.KontoTyp == mibelixKontoTyp.DKK || User.AktivKonto.KontoTyp == mibelixKontoTyp.DepotLZB) &&
                        (clsGVs.HbGVErlaubt("HKWPD", false, User.AktivKontoId) || clsGVs.HbGVErlaubt("DKFAF", false, User.AktivKontoId));
					tbUnten.Button("holen").IsEnabled  = enable;
					tbUnten.Button("delete").IsEnabled  = false;
					tbUnten.Button("verkauf").IsEnabled = false;
					grdSumme.Visibility = System.Windows.Visibility.Collapsed;
                    grdDepotSums.Visibility = System.Windows.Visibility.Collapsed;
					lblGesKaufPreis.Content = "";
					lblDifferenz.Content = "";
					// Passing true hides the details grid instead of blanking its value column.
					ClearDetails(true);
				}

                // For NonFints accounts the fetch button is labelled "Ändern"; its click still
                // goes to Abfrage, which for non-DKK accounts starts editing the Name cell.
                if (User.Konten.ItemByID(User.AktivKontoId).KontoTyp == mibelixKontoTyp.NonFints) {
					tbUnten.Button("holen").Text = "Ändern";
                } else {
					tbUnten.Button("holen").Text = "A_bruf";
                }
			} else {
				// With no active account the grid is emptied and the details hidden.
				grdDaten.Rows = 0;
				ClearDetails(true);
			}
        }

		/// <summary>
		/// Writes one Typ 0 record into grid row Row and adds its purchase figure to mgesKaufPreis;
		/// returns false, without writing anything or changing a total, when the current filter
		/// rejects the record.
		/// </summary>
		private bool AddRow(int Row, RecordSet rs) {
			double diffClr=0, doublePreis=0, doubleDiff=0, doubleAnzahl=0;
			string cDiffSchr="";
			doubleAnzahl = MibelixProcs.BetragWert(rs.GetValue("Anzahl"));
            doublePreis = 0;
            doubleDiff = 0;
            diffClr = 0;
            double kaufpreis = 0;
            // RechneDifferenz fills the absolute difference, the percent difference, the purchase
            // figure summed into mgesKaufPreis, the sign "+" or "-" and the Kaufwert shown in the
            // row.
            clsDepot.RechneDifferenz(rs, ref doubleDiff, ref diffClr, ref doublePreis, ref cDiffSchr, ref kaufpreis);

            // Filter 0 shows all records; 1 hides losses ("-"); 2 hides gains and records without
            // a sign; 3 hides records with Anzahl of zero or less; 4 hides records with a positive
            // Anzahl.
            switch (cboFilter.SelectedIndex) {
                case 0:
                    break;
                case 1:
                    if (cDiffSchr == "-") return false;
                    break;
                case 2:
                    if (cDiffSchr == "+" || string.IsNullOrEmpty(cDiffSchr)) return false;
                    break;
                case 3:
                    if (doubleAnzahl <= 0) return false;
                    break;
                case 4:
                    if (doubleAnzahl > 0) return false;
                    break;
            }

            // A NaN purchase figure is left out of the total so one bad record cannot turn the
            // whole sum into NaN.
            if (!Double.IsNaN(doublePreis)) mgesKaufPreis = mgesKaufPreis + doublePreis;
			grdDaten.Rows = Row + 1;
			// Very small quantities print in exponent form: 0.00001 gives "1E-05", where "E-" sits
			// at index 1, so the amount formatter is used; otherwise the value is rounded to
			// mNachkommastellen decimals.
			string cAnzahl = doubleAnzahl.ToString();
			if (cAnzahl.IndexOf("E-") > 0) cAnzahl = MibelixProcs.FormatBetragOut(doubleAnzahl, clsDepot.mNachkommastellen);
			else cAnzahl = Math.Round(doubleAnzahl, clsDepot.mNachkommastellen).ToString();
			grdDaten.SetDepotText(Row, "Anzahl", cAnzahl);
            // For percent-quoted records the unit column shows the first exchange currency.
            if (rs.GetValue("KursWaehrung") == "%") grdDaten.SetDepotText(Row, "STK", rs.GetValue("xchgWaehrung1"));
            else grdDaten.SetDepotText(Row, "STK", "STK");
			grdDaten.SetDepotText(Row, "Name", rs.GetValue("WPName"));
			grdDaten.SetDepotText(Row, "WKN", rs.GetValue("WKN"));
			grdDaten.SetDepotText(Row, "Kursdatum", rs.GetValue("KursDatum"));
			grdDaten.SetDepotText(Row, "Kurspreis", rs.GetValue("kurspreis"));
			grdDaten.SetDepotText(Row, "Währung", rs.GetValue("KursWaehrung"));
			grdDaten.SetDepotText(Row, "Saldo", rs.GetValue("Saldo"));
			grdDaten.SetDepotText(Row, "ISIN", rs.GetValue("ISIN"));
			grdDaten.SetText(Row, "Kaufdatum", string.IsNullOrEmpty(rs.GetValue("Kaufdatum")) ? "" : rs.GetValue("Kaufdatum"));
			double dblKaufpreis = clsDepot.BetragWertDepot(rs.GetValue("Kaufpreis"));
            string stringKaufpreis;
            // The purchase price is shown with three decimals and only when it is positive.
            if (dblKaufpreis > 0) {
                string strKaufpreis = MibelixProcs.FormatBetragOut(dblKaufpreis, 3);
                grdDaten.SetDepotText(Row, "Kaufkurs", strKaufpreis);
            } else grdDaten.SetDepotText(Row, "Kaufkurs", "");

            stringKaufpreis = MibelixProcs.FormatBetragOut(doubleDiff, clsDepot.mNachkommastellen);
            // The sign from RechneDifferenz is put in front of both difference columns, since the
            // formatted amounts carry no sign of their own.
            grdDaten.SetDepotText(Row, "Differenz absolut", cDiffSchr + stringKaufpreis);

            stringKaufpreis = MibelixProcs.FormatBetragOut(diffClr, 3);
            grdDaten.SetDepotText(Row, "Differenz in %", cDiffSchr + stringKaufpreis);

            stringKaufpreis = MibelixProcs.FormatBetragOut(kaufpreis, 3);
            grdDaten.SetDepotText(Row, "Kaufwert", stringKaufpreis);
			grdDaten.SetDepotText(Row, "Notiz", rs.GetValue("Notiz"));
			// Stores the record ID in the row; the click handlers receive it as the ID argument
			// and ShowPopup reads it for row 0.
			grdDaten.SetRowData(Row, rs.GetLong("ID"));
            return true;
		}

		/// <summary>
		/// Fills the one-row total grid and the purchase-price and difference labels from gesSaldo
		/// and the two totals built by ShowDepot and AddRow.
		/// </summary>
		private void ShowSums(double gesSaldo) {
			double diff=0;
			string symbol="";
			double gesDiff = 0;
			// tmp names the current step; the error box shows it together with the intermediate
			// values, so a failure can be traced to its step.
			string tmp = "Start";

			InitDepotSumsGrid();
			try{
				gesSaldo = Math.Round(gesSaldo, 3);
                grdSumme.Visibility = Visibility.Visible;
				grdSumme.Clear();
				grdSumme.Rows = 1;
				grdSumme.SetText(0, "Kurspreis", "XXXX");
				grdSumme.SetText(0, "Saldo", gesSaldo.ToString());

				tmp = "Berechne Differenz";
				// A positive diff means the purchase total is above the counted balance, which is
				// shown as "-". Example: purchase 1000 and balance 1100 give diff = -100, percent
				// |100 - 1100/1000*100| = 10 and symbol "+", displayed as "+100" and "+10".
				diff = Math.Round(mgesKaufPreis - mgesKaufPreisForDiff, 3);
				// A purchase total of zero gives 0 percent instead of dividing by zero.
				gesDiff = mgesKaufPreis != 0 ? Math.Round(Math.Abs(100-mgesKaufPreisForDiff/mgesKaufPreis*100), 3) : 0;
				symbol = (diff>0) ? "-" : "+";
				diff = Math.Round(Math.Abs(diff), 2);

				tmp = "SetText";
				grdSumme.SetText(0, "Anzahl", "0");
				grdSumme.SetText(0, "Name", "Summe");
				// Dots are replaced by commas so the totals use a decimal comma even where
				// ToString produced a dot.
				grdSumme.SetText(0, "Differenz absolut", symbol + diff.ToString().Replace(".", ","));
				grdSumme.SetText(0, "Differenz in %", symbol + gesDiff.ToString().Replace(".", ","));
				grdSumme.SetText(0, "Kaufwert", Math.Round(mgesKaufPreis, 2).ToString().Replace(".", ","));
				grdSumme.SetBold(0, true, false);
                grdSumme.SetItemSource(false);
                grdSumme.ResizeColumns();

				tmp = "Set Anzeige Preis";
				lblGesKaufPreis.Content = "Gesamt-Kaufpreis = " + clsDepot.CBetrag2StrDepot(mgesKaufPreis, 3) + " " + User.Konten.ItemByID(User.AktivKontoId).KontoWährung;

				string schr = "";
				// The label sign compares the purchase total with gesSaldo, the balance of all
				// shown rows, while the grid sign above uses mgesKaufPreisForDiff; the two signs
				// can differ when some rows have no purchase price.
				if (mgesKaufPreis <= gesSaldo) {
					schr = "+";
				} else {
					schr = "-";
				}

				tmp = "Set Anzeige Differenz";
				lblDifferenz.Content = "Differenz = " + schr + clsDepot.CBetrag2StrDepot(diff, 3) + " " + User.Konten.ItemByID(User.AktivKontoId).KontoWährung + " ("+ schr + clsDepot.CBetrag2StrDepot(gesDiff, 3) + " %)";
			} catch(Exception ex) {
				MessageBox.Show("Ein Fehler ist aufgetreten: " + tmp + "\r\n" + gesSaldo.ToString() + ", " + mgesKaufPreis.ToString() + ", " + diff.ToString() + ", " + gesDiff.ToString() + "\r\n" + ex.ToString(), "Zeige Depot Summe", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

        /// <summary>
        /// Returns the four summary strings for printing, in the same order as the print headers:
        /// Saldo, absolute difference, percent difference, Kaufwert.
        /// </summary>
        private string[] GetDepotSumme(DruckBereich bereich)
        {
            string[] summen;
            if (bereich == DruckBereich.ebSelektion)
            {
                // With several rows selected, the first three values come from row 0 of
                // grdDepotSums (the first currency group), while Kaufwert is recomputed as the sum
                // of the selected rows' Kaufwert cells.
                if (grdDaten.SelectedRows.Count > 1)
                {
                    summen = new string[] { grdDepotSums.GetText(0, "Saldo"),
                             grdDepotSums.GetText(0, "Differenz absolut"), 
                             grdDepotSums.GetText(0, "Differenz in %"),
                             grdDepotSums.GetText(0, "Kaufwert")};
                    List<DataRowView> alleRows = grdDaten.SelectedItems;
                    double tmpInt = 0;
                    foreach (DataRowView rowView in alleRows)
                    {
                        tmpInt += MibelixProcs.BetragWert(rowView.Row.ItemArray[grdDaten.GetColIndexByName("Kaufwert")].ToString());
                    }
                    summen[3] = tmpInt.ToString(); 
               }
                else
                {
                    // With a single selected row, its own cells are printed.
                    int row = grdDaten.Row;
                    summen = new string[] { grdDaten.GetText(row, "Saldo"),
                             grdDaten.GetText(row, "Differenz absolut"), 
                             grdDaten.GetText(row, "Differenz in %"),
                             grdDaten.GetText(row, "Kaufwert")};
                }
            } else {
                // For a full print the values come from the total row in grdSumme.
                summen = new string[] { grdSumme.GetText(0, "Saldo"),
                             grdSumme.GetText(0, "Differenz absolut"), 
                             grdSumme.GetText(0, "Differenz in %"),
                             grdSumme.GetText(0, "Kaufwert")};
            }
            return summen;
        }

		/// <summary>
		/// Shows the record with the given ID in grdDetails, or the per-currency sums when more
		/// than one row is selected; does nothing while mbEdit is set.
		/// </summary>
		private void ShowDetails(int ID) {
			if (mbEdit) return;
            if (grdDaten.SelectedRows.Count > 1) ShowDepotSums();
            else
            {
                grdDetails.Visibility = Visibility.Visible;
                grdDepotSums.Visibility = Visibility.Collapsed;

                InitDetailsGrid();

                double dblKaufpreis = 0, dblDiff = 0, dblDiffProzent = 0;
                string SymbolDiff = "";
                ClearDetails();
                // mID is set before the query, so later edits and orders target this ID even when
                // no record is found.
                mID = ID;
                using (RecordSet rs = new RecordSet("Select * from Depot where ID = " + ID.ToString(), User.Db))
                {
                    rs.MoveFirst();
                    if (!rs.EOF)
                    {
                        string wkn = rs.GetValue("WKN");
                        string wpbz = rs.GetValue("WPName");
                        depot.ItemByKey("details").Title = "Details: " + wkn + " - " + wpbz;
                        // Value rows are addressed by fixed indices that match the labels from
                        // InitDetailsGrid; grdDetails_GridClicked and grdDetails_GridAfterEdit
                        // rely on the same numbering.
                        grdDetails.Rows = 17;
                        grdDetails.SetText(0, 1, rs.GetValue("isin"));
                        grdDetails.SetText(1, 1, clsDepot.GetWertpapierArtAsText(rs.GetValue("WPArt")));
                        grdDetails.SetText(2, 1, rs.GetValue("KursWaehrung"));
                        grdDetails.SetText(3, 1, MibelixProcs.ConvHbci2DateString(rs.GetValue("KursDatum")));
                        grdDetails.SetText(4, 1, MibelixProcs.ConvTime2String(rs.GetValue("KursZeit")));
                        grdDetails.SetText(5, 1, clsDepot.GetBoerseBezeichnung(rs.GetValue("KursBoerse")));
                        dblKaufpreis = clsDepot.BetragWertDepot(rs.GetValue("Kaufpreis"));
                        if (dblKaufpreis > 0) grdDetails.SetText(6, 1, clsDepot.CBetrag2StrDepot(dblKaufpreis));
                        else grdDetails.SetText(6, 1, "");
                        grdDetails.SetText(6, 0, "Kaufkurs");
                        grdDetails.SetText(8, 1, rs.GetValue("xchgWaehrung1"));
                        // The exchange rate row is filled only when both exchange currencies are
                        // set, e.g. "EUR / USD : rate".
                        if (rs.GetValue("xchgWaehrung1") != "" && rs.GetValue("xchgWaehrung2") != "")
                        {
                            grdDetails.SetText(9, 1, rs.GetValue("xchgWaehrung1") + " / " + rs.GetValue("xchgWaehrung2") +
                                " : " + clsDepot.CBetrag2StrDepot(clsDepot.BetragWertDepot(rs.GetValue("xchgKurs"))));
                        }
                        else
                            grdDetails.SetText(9, 1, "");
                        grdDetails.SetText(10, 1, string.IsNullOrEmpty(rs.GetValue("Kaufdatum")) ? "" : MibelixProcs.ConvHbci2DateString(rs.GetValue("Kaufdatum")));
                        grdDetails.SetText(13, 1, rs.GetValue("Code"));
                        grdDetails.SetText(14, 1, clsDepot.GetQualifierAsText(rs.GetValue("Qualifier")));
                        grdDetails.SetText(15, 1, clsDepot.GetCodeAsText(rs.GetValue("Saldo_Code")));
                        grdDetails.SetText(16, 1, rs.GetValue("Notiz"));
                        double thisKaufpreis = 0;
                        // Same calculation as in AddRow; its third output goes to mDetailsSaldo
                        // for the colour check and its fifth is the Kaufwert shown in row 7.
                        clsDepot.RechneDifferenz(rs, ref dblDiff, ref dblDiffProzent, ref mDetailsSaldo, ref SymbolDiff, ref thisKaufpreis);
                        grdDetails.SetText(7, 1, clsDepot.CBetrag2StrDepot(thisKaufpreis));
                        grdDetails.SetText(11, 1, SymbolDiff+clsDepot.CBetrag2StrDepot(dblDiff));
                        grdDetails.SetText(12, 1, SymbolDiff+clsDepot.CBetrag2StrDepot(dblDiffProzent));
                        grdDetails.SetItemSource(false);
                        mDetailskSaldo = clsDepot.BetragWertDepot(rs.GetValue("Saldo"));
                        // Green when the purchase figure is not above the record's balance, red
                        // otherwise; grdDetails_GridLoaded applies the same rule again from the
                        // stored fields.
                        if (mDetailsSaldo <= mDetailskSaldo)
                        {
                            grdDetails.SetForegroundColor(11, 1, Brushes.Green);
                            grdDetails.SetForegroundColor(12, 1, Brushes.Green);
                        } else
                        {
                            grdDetails.SetForegroundColor(11, 1, Brushes.Red);
                            grdDetails.SetForegroundColor(12, 1, Brushes.Red);
                        }
                    }
                    else
                    {
                        // Appends to the "Details:" title that ClearDetails set just before.
                        depot.ItemByKey("details").Title += " - keine Details gefunden";
                    }
                }
            }
		}

        /// <summary>
        /// Sets up grdDetails once: details mode, an editable value column and seventeen rows whose
        /// column 0 holds the fixed labels.
        /// </summary>
        private void InitDetailsGrid()
        {
            if (bDetailsInitialised) return;

            grdDetails.Init(MibelixGridBase.eModus.ebDepotDetails);
            grdDetails.Column(1).IsReadOnly = false;
            grdDetails.IsReadOnly = false;
            bDetailsInitialised = true;

            grdDetails.Rows = 17;
            grdDetails.SetText(0, 0, "ISIN");
            grdDetails.SetText(1, 0, "Wertpapier Art");
            grdDetails.SetText(2, 0, "Kurs Währung");
            grdDetails.SetText(3, 0, "Kurs Datum");
            grdDetails.SetText(4, 0, "Kurs Zeit");
            grdDetails.SetText(5, 0, "Kurs Börse");
            grdDetails.SetText(6, 0, "Kaufkurs");
            grdDetails.SetText(7, 0, "Kaufwert");
            grdDetails.SetText(8, 0, "Kauf Währung");
            grdDetails.SetText(9, 0, "Wechselkurs");
            grdDetails.SetText(10, 0, "Kauf Datum");
            grdDetails.SetText(11, 0, "Differenz Betrag");
            grdDetails.SetText(12, 0, "Differenz %");
            grdDetails.SetText(13, 0, "Code");
            grdDetails.SetText(14, 0, "Qualifier");
            grdDetails.SetText(15, 0, "Saldo Code");
            grdDetails.SetText(16, 0, "Notiz");
        
        }

		/// <summary>
		/// Resets the panel title; with bGrid true the details grid is hidden, otherwise it stays
		/// visible with its labels and an empty value column.
		/// </summary>
		private void ClearDetails(bool bGrid = false) {
			depot.ItemByKey("details").Title = "Details:";
			if (bGrid) {
				grdDetails.Visibility = Visibility.Hidden;
			} else {
				grdDetails.Visibility = Visibility.Visible;
				for (int i = 0; i < grdDetails.Rows; i++) {
					grdDetails.SetText(i, 1, "");
				}
			}
		}

		/// <summary>
		/// Re-run from ShowSums on every refresh as well as from the constructor.
		/// </summary>
		private void InitDepotSumsGrid() {
			grdDepotSums.Init(MibelixGridBase.eModus.ebDepotSums);
		}

        /// <summary>
        /// Groups the selected rows by their Währung cell and shows per-currency counts and sums in
        /// grdDepotSums, plus a combined row when there are several currencies.
        /// </summary>
        private void ShowDepotSums()
        {
            grdDetails.Visibility = Visibility.Collapsed;
            grdDepotSums.Visibility = Visibility.Visible;
            grdDepotSums.Clear();

            int colNr = -1;

            try
            {
                string strWaehrung = "";
                double tmpInt = 0;
                // The lists run in parallel: the position of a currency in waehrungen is the index
                // colNr into every other list.
                List<string> waehrungen = new List<string>();
                List<int> AnzahlenInWaehrung = new List<int>();
                List<double> anzahlen = new List<double>();
                List<double> saldi = new List<double>();
                List<double> kurspreise = new List<double>();
                List<double> kaufpreise = new List<double>();
                List<double> differenzen = new List<double>();
                List<double> stk = new List<double>();
                int iRow = 0;
                List<int> selectedRows = grdDaten.SelectedRowNumbers;
                List<DataRowView> alleRows = grdDaten.SelectedItems;
                foreach (DataRowView rowView in alleRows)
                {
                    strWaehrung = rowView.Row.ItemArray[grdDaten.GetColIndexByName("Währung")].ToString();
                    colNr = waehrungen.IndexOf(strWaehrung);
                    if (colNr < 0)
                    {
                        waehrungen.Add(strWaehrung);
                        AnzahlenInWaehrung.Add(1);
                        anzahlen.Add(MibelixProcs.BetragWert(rowView.Row.ItemArray[grdDaten.GetColIndexByName("Anzahl")].ToString()));
                        saldi.Add(MibelixProcs.BetragWert(rowView.Row.ItemArray[grdDaten.GetColIndexByName("Saldo")].ToString()));
                        kurspreise.Add(MibelixProcs.BetragWert(rowView.Row.ItemArray[grdDaten.GetColIndexByName("Kurspreis")].ToString()));
                        // The last item of the row is parsed as the record ID that GetKaufpreis
                        // looks up; if parsing fails, iRow is 0.
                        Int32.TryParse(rowView.Row.ItemArray[rowView.Row.ItemArray.Length-1].ToString(), out iRow);
                        kaufpreise.Add(GetKaufpreis(iRow, ref tmpInt));
                        // stk gets the value tmpInt holds after the first GetKaufpreis call for
                        // each currency; later rows of that currency add to the purchase sum but
                        // not to stk.
                        stk.Add(tmpInt);
                        differenzen.Add(MibelixProcs.BetragWert(rowView.Row.ItemArray[grdDaten.GetColIndexByName("Differenz absolut")].ToString()));
                    } else
                    {
                        AnzahlenInWaehrung[colNr] = AnzahlenInWaehrung[colNr] + 1;
                        anzahlen[colNr] = anzahlen[colNr] + MibelixProcs.BetragWert(rowView.Row.ItemArray[grdDaten.GetColIndexByName("Anzahl")].ToString());
                        saldi[colNr] = saldi[colNr] + MibelixProcs.BetragWert(rowView.Row.ItemArray[grdDaten.GetColIndexByName("Saldo")].ToString());
                        kurspreise[colNr] = kurspreise[colNr] + MibelixProcs.BetragWert(rowView.Row.ItemArray[grdDaten.GetColIndexByName("Kurspreis")].ToString());
                        Int32.TryParse(rowView.Row.ItemArray[rowView.Row.ItemArray.Length - 1].ToString(), out iRow);
                        kaufpreise[colNr] = kaufpreise[colNr] + GetKaufpreis(iRow, ref tmpInt);
                        differenzen[colNr] = differenzen[colNr] + MibelixProcs.BetragWert(rowView.Row.ItemArray[grdDaten.GetColIndexByName("Differenz absolut")].ToString());
                    }
                }

                if (waehrungen.Count > 0)
                {
                    double pr = 0;
                    grdDepotSums.Rows = waehrungen.Count;
                    for (int i = 0; i < waehrungen.Count; i++)
                    {
                        grdDepotSums.SetText(i, "Gewählt", AnzahlenInWaehrung[i].ToString());
                        grdDepotSums.SetText(i, "Anzahl", anzahlen[i].ToString());
                        grdDepotSums.SetText(i, "Kurspreis", kurspreise[i].ToString());
                        grdDepotSums.SetText(i, "Saldo", saldi[i].ToString());
                        grdDepotSums.SetText(i, "Währung", waehrungen[i].ToString());
                        grdDepotSums.SetText(i, "Differenz absolut", differenzen[i].ToString());
                        // Percent difference per currency: |100 - saldo/purchase*100|, negated
                        // when the purchase sum exceeds the balance. Example: purchase 200,
                        // balance 150 gives |100 - 75| = 25, shown as -25; a purchase sum of 0
                        // gives 0.
                        pr = (double)kaufpreise[i] != 0 ? Math.Round(Math.Abs(100 - (double)saldi[i] / (double)kaufpreise[i] * 100), 3) : 0;
                        if (kaufpreise[i] > saldi[i]) pr = 0 - pr;
                        grdDepotSums.SetText(i, "Differenz in %", pr.ToString());
                    }
                }

                // A combined row is added only with more than one currency and at least one
                // nonzero exchange rate in stk; bIsZeroStuecke turns true as soon as such a rate
                // is found.
                if (waehrungen.Count > 1)
                {
                    bool bIsZeroStuecke = false;
                    foreach (double st in stk)
                    {
                        if (st != 0)
                        {
                            bIsZeroStuecke = true;
                            break;
                        }
                    }
                    strWaehrung = "";
                    if (bIsZeroStuecke)
                    {
                        double gewaehlt = 0, anz = 0, kp = 0, s = 0, d = 0, k = 0;
                        for (colNr = 0; colNr < waehrungen.Count; colNr++)
                        {
                            gewaehlt = gewaehlt + AnzahlenInWaehrung[colNr];
                            anz = anz + anzahlen[colNr];

                            // Currencies with a rate are multiplied by it before summing; the
                            // others are added unchanged, and the first of them gives the Währung
                            // cell of the combined row.
                            if (stk[colNr] != 0)
                            {
                                kp = kp + kurspreise[colNr] * stk[colNr];
                                s = s + saldi[colNr] * stk[colNr];
                                d = d + differenzen[colNr] * stk[colNr];
                                k = k + kaufpreise[colNr] * stk[colNr];
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(strWaehrung)) strWaehrung = waehrungen[colNr];
                                kp = kp + kurspreise[colNr];
                                s = s + saldi[colNr];
                                d = d + differenzen[colNr];
                                k = k + kaufpreise[colNr];
                            }
                        }
                        // Two rows are added and only the last is filled, which leaves one empty
                        // row between the currency rows and the combined row.
                        grdDepotSums.Rows = grdDepotSums.Rows + 2;
                        int ii = grdDepotSums.Rows - 1;
                        grdDepotSums.SetText(ii, "Gewählt", gewaehlt.ToString());
                        grdDepotSums.SetText(ii, "Anzahl", anz.ToString());
                        grdDepotSums.SetText(ii, "Kurspreis", kp.ToString());
                        grdDepotSums.SetText(ii, "Saldo", s.ToString());
                        grdDepotSums.SetText(ii, "Währung", strWaehrung.ToString());
                        grdDepotSums.SetText(ii, "Differenz absolut", d.ToString());
                        double gesDiff = k != 0 ? Math.Round(Math.Abs(100 - (double)s / (double)k * 100), 3) : 0;
                        if (k > s) gesDiff = 0 - gesDiff;
                        grdDepotSums.SetText(ii, "Differenz in %", gesDiff.ToString());
                    }
                }
                grdDepotSums.SetItemSource(false);
                depot.ItemByKey("details").Title = "Summe der gewählten Depotbestände";
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "Summe der gewählten Depotbestände", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Returns Anzahl times Kaufpreis of the Depot record with this ID, e.g. 10 units at 25
        /// give 250, or 0 when no record exists. xchng is set to xchgKurs only when both exchange
        /// currencies are present and differ; otherwise it keeps the value passed in.
        /// </summary>
        private double GetKaufpreis(int ID, ref double xchng)
        {
            double tmp = 0;
            double tmpOut = 0;
            using (RecordSet rs = new RecordSet("Select * from Depot where ID = " + ID.ToString(), User.Db))
            {
                rs.MoveFirst();
                if (!rs.EOF)
                {
                    tmp = MibelixProcs.BetragWert(rs.GetValue("Kaufpreis"));
                    tmpOut = clsDepot.BetragWertDepot(rs.GetValue("Anzahl"));
                    if (!string.IsNullOrEmpty(rs.GetValue("xchgWaehrung1")) && !string.IsNullOrEmpty(rs.GetValue("xchgWaehrung2")))
                    {
                        if (rs.GetValue("xchgWaehrung1") != rs.GetValue("xchgWaehrung2")) xchng = clsDepot.BetragWertDepot(rs.GetValue("xchgKurs"));
                    }
                }
            }
            tmp = tmpOut * tmp;
            return tmp;
        }
		#endregion

        #region "Popup"

        /// <summary>
        /// Builds the context menu: with bMehr true for the toolbar's "Mehr" popup, which leaves
        /// out the buy, sell, fetch and delete entries; otherwise for the data grid.
        /// </summary>
        private void ShowPopup(bool bMehr, MibelixContextMenu.PopupClickEvent clickEvent ) {
			MibelixContextMenu ctMenu = new MibelixContextMenu(clickEvent);
			// Buying and selling need exactly one selected row plus the depot permission.
			bool bAnz = grdDaten.SelectedRows.Count == 1 && bErlaubt;
			bool bEnabledDetails = false;
			// A positive record ID in row 0 is taken to mean the grid holds holdings; an empty
			// grid gets the reduced menu in the else branch.
			if (grdDaten.Rows > 0) bEnabledDetails = grdDaten.GetRowData(0) > 0;
			if (bEnabledDetails) {
				if (!bMehr) {
					ctMenu.AddMenu("Kaufen", "kaufen", bAnz);
					ctMenu.AddMenu("Verkaufen", "verkaufen", bAnz);
					ctMenu.AddSeparator();
				}
				ctMenu.AddMenu("Aktien Kurswerte aktualisieren", "kurseholen", bErlaubt);
				if (!bMehr) {
                    if (User.Konten.ItemByID(User.AktivKontoId).KontoTyp == mibelixKontoTyp.NonFints) ctMenu.AddMenu("Ändern", "edit", bAnz);
					else ctMenu.AddMenu("Abruf", "abruf", bErlaubt);
					ctMenu.AddMenu("Löschen", "delete", bErlaubt);
					ctMenu.AddSeparator();
				}
				if (User.Konten.ItemByID(User.AktivKontoId).KontoTyp == mibelixKontoTyp.NonFints) {
					ctMenu.AddMenu("Depotsaldo aktualisieren", "saldoaktuell", bErlaubt);
					ctMenu.AddSeparator();
					ctMenu.AddMenu("Depot von Orderbuch aktualisieren", "standorderbuch", bErlaubt);
					ctMenu.AddSeparator();
				}
				ctMenu.AddMenu("ISIN und WKN in Zwischenablage kopieren", "wknisin", bErlaubt);
				ctMenu.AddSeparator();
				ctMenu.AddMenu("Tabelle als csv exportieren", "csv", bErlaubt);
				ctMenu.AddSeparator();
				ctMenu.AddMenu("Drucken", "druck", bErlaubt);
			} else {
                // With no holdings, only DKK and NonFints accounts get a "Kaufen" entry; every
                // other type is given a zero-height, empty menu and the method returns.
                if (User.Konten.ItemByID(User.AktivKontoId).KontoTyp == mibelixKontoTyp.DKK || User.Konten.ItemByID(User.AktivKontoId).KontoTyp == mibelixKontoTyp.NonFints) ctMenu.AddMenu("Kaufen", "kaufen");
                else {
					ctMenu.GetContextMenu.Height = 0;
					if (bMehr) tbUnten.SetContextMenu(ctMenu.GetContextMenu); else grdDaten.CtxMenu = ctMenu.GetContextMenu; 
					return;
				}
				if (User.Konten.ItemByID(User.AktivKontoId).KontoTyp == mibelixKontoTyp.DepotLZB) {
					ctMenu.AddSeparator();
					ctMenu.AddMenu("Abruf", "abruf", bErlaubt);
				}
			}
			if (bMehr) tbUnten.SetContextMenu(ctMenu.GetContextMenu); else grdDaten.CtxMenu = ctMenu.GetContextMenu; 
		}

		/// <summary>
		/// Dispatches the menu keys added in ShowPopup to the matching routines.
		/// </summary>
		private void PopupClick(string key) {
			switch(key) {
				case "kaufen":
					Order(pageDepotKauf.mibelixKaufVerkauf.mibelixDepotKauf);
					break;
				case "verkaufen":
					Order(pageDepotKauf.mibelixKaufVerkauf.mibelixDepotVerkauf);
					break;
				case "kurseholen":
					KurswerteHolen();
					break;
                case "edit":
					Edit();
					break;
				case "abruf":
					Abfrage();
					break;
				case "delete":
					Delete();
					break;
				case "saldoaktuell":
					SaldoAktualisieren();
					break;
				case "standorderbuch":
					StandFromOrderbuch();
					break;
				case "wknisin":
					CopyToClipboard();
					break;
				case "csv":
					grdDaten.ExportCSV(false);
					break;
				case "druck":
					Drucken();
					break;
			}
		}

		/// <summary>
		/// Opens the buy or sell page, prefilled from the Depot record in mID; an extra order
		/// permission check with its second argument true comes first.
		/// </summary>
		private void Order(pageDepotKauf.mibelixKaufVerkauf bKauf) {
			if (!BralaLia.IsAllowed(BralaLia.mibelixFunctions.ebDepotOrder, true)) return;
			using (RecordSet rs = new RecordSet("Select * from Depot where ID = " + mID.ToString(), User.Db)) {
				rs.MoveFirst();
				DepotParams dp = new DepotParams();
				if (!rs.EOF) {
					double dbl = 0;
					dp.WKN = rs.GetValue("WKN");
					dp.ISIN = rs.GetValue("isin");
					dp.Bez = rs.GetValue("WPName");
					dp.Waehrung = rs.GetValue("KursWaehrung");
					dp.FromAufstellung = true;
					// For percent-quoted records the start quantity is the Saldo and no start
					// price is set; for others it is Anzahl, with kurspreis as the start price. A
					// field that does not parse leaves the value at 0.
					if (dp.Waehrung=="%") {
						double.TryParse(rs.GetValue("Saldo"), out dbl);
						dp.StartMenge = dbl;
					} else {
						double.TryParse(rs.GetValue("Anzahl"), out dbl);
						dp.StartMenge = dbl;
						double.TryParse(rs.GetValue("kurspreis"), out dbl);
						dp.StartPreis = dbl;
					}
				}
				// The page opens even when the record is not found, with the default DepotParams.
				dp.EditModus = false;
				pageDepotKauf page = new pageDepotKauf(bKauf, dp);
				// The current page is handed to the order page before navigating to it.
				page.SetPage(this);
				Global.MainWin.NavigateToPage(page);
			}
		}

		/// <summary>
		/// For DKK accounts, queues a depot query for the active account and, when new orders are
		/// pending, starts sending them; for other account types it starts editing the Name cell of
		/// the selected row.
		/// </summary>
		private void Abfrage() {
            if (User.Konten.ItemByID(User.AktivKontoId).KontoTyp == mibelixKontoTyp.DKK) {
                if (bErlaubt) {
					clsGVs.AddDepotAbfrage(User.AktivKontoId, false);
					if (clsGVs.CheckNeueAuftraege(false)) clsGVs.HbAuftragNeu(true);
				}
			} else {
                int Row = grdDaten.SelectedIndex;
                grdDaten.BeginEdit(Row, "Name");
			}
		}

        private void Edit()
        {
            // Starts editing the first column of the current row; reached through the "edit" menu
            // key that ShowPopup offers for NonFints accounts.
            grdDaten.BeginEdit(grdDaten.Row, 0);
        }

		/// <summary>
		/// Asks for confirmation with the number of selected rows, deletes each selected record by
		/// ID, then reloads and stores the new account balance.
		/// </summary>
		private void Delete() {
			int cnt = grdDaten.SelectedRows.Count;
			string txt = "";
			if (cnt > 1) txt = "Möchten Sie diese " + cnt.ToString() + " Einträge wirklich löschen?";
			else txt = "Möchten Sie diesen Eintrag wirklich löschen?";
			if (MessageBox.Show(txt, "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
				// The selection is walked from the last entry to the first.
				for (int i = cnt - 1; i > -1; i -= 1) {
					User.Db.Execute("Delete from Depot where ID = " + grdDaten.SelectedRows[i].ToString());
				}
				if (grdDaten.Rows < 1) tbUnten.EnableButton("delete", false);
				// ShowDepot runs before SaldoAktualisieren because that method sums the Saldo
				// cells of the reloaded grid; only the rows the current filter shows are counted.
				ShowDepot();
				SaldoAktualisieren(false);
				User.FillKonten();

			}
		}

        /// <summary>
        /// Sends the WKN, ISIN and name of every grid row to the price request, then writes the
        /// returned prices into every matching Depot record of non-online accounts across all
        /// accounts, and recomputes the NonFints balances.
        /// </summary>
        private void KurswerteHolen()
        {
            bool bNew = false;
            Global.Comm.Aktien.Clear();
            for (int i = 0; i < grdDaten.Rows; i++)
            {
                Global.Comm.Aktien.Add(grdDaten.GetText(i, "WKN"), grdDaten.GetText(i, "ISIN"), grdDaten.GetText(i, "Name"));
            }
            if (Global.Comm.Aktien.Count > 0)
            {
                // The price list is cleared and reloaded from the database only after a successful
                // request, so the matching below uses the stored result.
                if (clsComm.CommGetNewWPK())
                {
                    Global.Comm.Aktien.Clear();
                    Global.Comm.Aktien.ReadDB();

                    string strCompareWKN = "", strCompareISIN = "", strCompareBez = "";
                    int iCountAktien = Global.Comm.Aktien.Count;
                    int kontoID = 0;
                    using (RecordSet rs = new RecordSet("Select * from Depot", User.Db))
                    {
                        rs.MoveFirst();
                        while (!rs.EOF)
                        {
                            kontoID = rs.GetLong("KontoID");
                            if (User.Konten.ItemByID(kontoID) != null)
                            {
                                if (!User.Konten.ItemByID(kontoID).IsOnlineKonto)
                                {
                                    strCompareWKN = rs.GetValue("WKN");
                                    strCompareISIN = rs.GetValue("ISIN");
                                    strCompareBez = rs.GetValue("WpName");
                                    for (int i = 0; i < iCountAktien; i++)
                                    {
                                        // Because && binds tighter than ||, each comparison is
                                        // paired with its own non-empty check; a record matches on
                                        // WKN, ISIN or name, and only the first matching entry is
                                        // used.
                                        if (strCompareWKN == Global.Comm.Aktien.Item(i).WKN && !string.IsNullOrEmpty(strCompareWKN)
                                            || strCompareISIN == Global.Comm.Aktien.Item(i).ISIN && !string.IsNullOrEmpty(strCompareISIN)
                                            || strCompareBez == Global.Comm.Aktien.Item(i).Name && !string.IsNullOrEmpty(strCompareBez))
                                        {
                                            int tmpID = rs.GetLong("ID");
                                            clsDepot.UpdateKurswertDieseAktie(tmpID, Global.Comm.Aktien.Item(i));
                                            bNew = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            rs.MoveNext();
                        }
                    }
                }
            }

            if (bNew)
            {
                mibelixKontoTyp filter = mibelixKontoTyp.NonFints;
                // The SQL bit test selects every account whose type has the NonFints flag, and
                // each one's balance is recomputed.
                using (RecordSet rs = new RecordSet("Select * from Konten where kontotyp & " + ((int)filter).ToString() + " <> 0", User.Db))
                {
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        clsDepot.AktualisiereDepotKontoSaldo(rs.GetLong("ID"));
                        rs.MoveNext();
                    }
                    User.FillKonten();
                }
            }

            // The view is reloaded even when no price changed.
            ShowDepot();
        }

		/// <summary>
		/// Sums the Saldo cells of all grid rows and stores the total with today's date and time as
		/// the balance of the active account; with bShow false the account list and grid are not
		/// reloaded.
		/// </summary>
		private void SaldoAktualisieren(bool bShow=true) {
			double saldo = 0;
			for (int i = 0; i < grdDaten.Rows; i++) {
				saldo = saldo + clsDepot.BetragWertDepot(grdDaten.GetText(i, "Saldo"));
			}
			using(RecordSet rsKonta = new RecordSet("Select * from Konten where ID = " + User.AktivKontoId.ToString(), User.Db)) {
				rsKonta.MoveFirst();
				if (!rsKonta.EOF) {
					rsKonta.SetValue("Saldo", clsDepot.CBetrag2StrDepot(saldo, clsDepot.mNachkommastellen));
					rsKonta.SetValue("SaldoDatum", MibelixProcs.TodayHbci());
					rsKonta.SetValue("SaldoZeit", MibelixProcs.NowHbci());
					rsKonta.Update();
					// The securities page is refreshed so it shows the new balance.
					clsPages.Refresh(BralaLia.mibelixPages.ebWertpapier);
				}
				if (bShow) {
					User.FillKonten();
					ShowDepot();
				}
			}
		}
		/// <summary>
		/// Rebuilds quantity, average purchase price and balance of the Depot record in mID from
		/// the active account's order book entries that match the selected holding's WKN or ISIN.
		/// </summary>
		private void StandFromOrderbuch() {
			bool bChange = false;
			double dblWert = 0, dblKaufpreis = 0;
			string cKurswaehrung = "";
            int iRow = 0;
			using (RecordSet rs = new RecordSet("SELECT * FROM DepotOrder where [KontoID] = " + User.AktivKontoId.ToString(), User.Db)) {
				rs.MoveFirst();
				if (rs.EOF) {
					MessageBox.Show("Es wurde keine Einträge in den Orderbuch für diese Wertpapier gefunden!", "Depot von Orderbuch aktualisieren", MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				} else {
                    List<DataRowView> alleRows = grdDaten.SelectedItems; 
                    string cISIN = "", cWKN = "";
                    // With several rows selected, the values of the last one are used;
                    // cKurswaehrung actually takes the Kurspreis cell, which later serves as the
                    // current price.
                    foreach (DataRowView rowView in alleRows) {
                        string oISIN = rowView.Row.ItemArray[grdDaten.GetColIndexByName("ISIN")].ToString();
                        cISIN = oISIN;
                        string oWKN = rowView.Row.ItemArray[grdDaten.GetColIndexByName("WKN")].ToString();
                        cWKN = oWKN;
                        cKurswaehrung = rowView.Row.ItemArray[grdDaten.GetColIndexByName("Kurspreis")].ToString();
                        iRow = MibelixProcs.StringToInt(rowView.Row.ItemArray[rowView.Row.ItemArray.Length-1].ToString());
                    }
                        
					while (!rs.EOF) {
                        if (rs.GetValue("WKN") == cWKN && !string.IsNullOrEmpty(cWKN) || rs.GetValue("ISIN") == cISIN && !string.IsNullOrEmpty(cISIN)) {
							bChange = true;
							// Buys add and sells subtract. For unit "%" the Kaufpreis is taken as
							// an amount; otherwise Menge times Kaufpreis is used. Example: buy 10
							// at 20, buy 5 at 26, sell 5 at 30 gives quantity 10 and amount 200 +
							// 130 - 150 = 180.
							if (rs.GetBool("Kauf")) {
								dblWert = dblWert + clsDepot.BetragWertDepot(rs.GetValue("Menge"));
								if (rs.GetValue("Einheit")=="%") dblKaufpreis = dblKaufpreis + clsDepot.BetragWertDepot(rs.GetValue("Kaufpreis"));
								else dblKaufpreis = dblKaufpreis + (clsDepot.BetragWertDepot(rs.GetValue("Menge")) * clsDepot.BetragWertDepot(rs.GetValue("Kaufpreis")));
							} else {
								dblWert = dblWert - clsDepot.BetragWertDepot(rs.GetValue("Menge"));
								if (rs.GetValue("Einheit")=="%") dblKaufpreis = dblKaufpreis - clsDepot.BetragWertDepot(rs.GetValue("Kaufpreis"));
								else dblKaufpreis = dblKaufpreis - (clsDepot.BetragWertDepot(rs.GetValue("Menge")) * clsDepot.BetragWertDepot(rs.GetValue("Kaufpreis")));
							}
						}
						rs.MoveNext();
					}
				}
			}
			if (bChange) {
				using (RecordSet rs = new RecordSet("SELECT * FROM Depot where [ID] = " + mID.ToString(), User.Db)) {
					rs.MoveFirst();
					if (!rs.EOF) {
						rs.SetValue("Anzahl", clsDepot.CBetrag2StrDepot(dblWert, clsDepot.mNachkommastellen));
						// The stored Kaufpreis is the average, amount over quantity; the example
						// gives 180 / 10 = 18.
						rs.SetValue("Kaufpreis", clsDepot.CBetrag2StrDepot(dblKaufpreis / dblWert, clsDepot.mNachkommastellen));
						// Balance is quantity times the current price, divided by 100 when the
						// Währung field is "%".
						if (rs.GetValue("Währung")=="%") rs.SetValue("Saldo", clsDepot.CBetrag2StrDepot(dblWert * clsDepot.BetragWertDepot(cKurswaehrung) / 100, clsDepot.mNachkommastellen));
						else rs.SetValue("Saldo", clsDepot.CBetrag2StrDepot(dblWert * clsDepot.BetragWertDepot(cKurswaehrung), clsDepot.mNachkommastellen));
						rs.Update();
						// Recomputes the account balance before the account list and grid are
						// reloaded.
						clsDepot.AktualisiereDepotKontoSaldo(0);
						User.FillKonten();
						ShowDepot();
					}
				}
			} else {
				MessageBox.Show("Es wurde keine Einträge in den Orderbuch für diese Wertpapier gefunden!", "Depot von Orderbuch aktualisieren", MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}

		/// <summary>
		/// Copies ISIN, WKN and name of each selected row to the clipboard, three lines per row.
		/// </summary>
		private void CopyToClipboard() {
			string txt = "";
            List<DataRowView> alleRows = grdDaten.SelectedItems;
            foreach (DataRowView rowView in alleRows)
            {
                string strISIN = rowView.Row.ItemArray[grdDaten.GetColIndexByName("ISIN")].ToString();
                txt += "ISIN: " + strISIN + "\r\n";
                string strWKN = rowView.Row.ItemArray[grdDaten.GetColIndexByName("WKN")].ToString();
                txt += "WKN: " + strWKN + "\r\n";
                string strBez = rowView.Row.ItemArray[grdDaten.GetColIndexByName("Name")].ToString();
                txt += "Bezeichnung: " + strBez + "\r\n";
            }
			MibelixProcs.SetClipboardText(txt);
		}

        #endregion

        #region "Ereignisse"

        private void grdDaten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent) {
			ShowPopup(false, clickEvent);
		}

		/// <summary>
		/// The ID is the record ID that AddRow stored with the row.
		/// </summary>
		private void grdDaten_GridClicked(int Row, int ID) {
			ShowDetails(ID);
		}

		private void grdDaten_GridDblClicked(int Row, int ID) {
		}

		/// <summary>
		/// Puts grdSumme just below the last row: rows times row height plus 26, scaled by dpi.
		/// Example: 5 rows of height 20 at dpi 1 give a top margin of 126.
		/// </summary>
		private void grdDaten_GridSizeChanged() {
            double tmp = (grdDaten.Rows * grdDaten.RowHeight * Mibelix.Banco.Grids.Global.dpi) + (26 * Mibelix.Banco.Grids.Global.dpi);
            grdSumme.Margin = new Thickness(0, tmp, 0, 0);
		}

		private void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent) {
			ShowPopup(true, clickEvent);
		}

		private void tbUnten_Click(string key) {
			switch (key) {
				case "holen":
					Abfrage();
					break;
                case "delete":
                    Delete();
                    break;
                case "kauf":
                    Order(pageDepotKauf.mibelixKaufVerkauf.mibelixDepotKauf);
					break;
				case "verkauf":
					Order(pageDepotKauf.mibelixKaufVerkauf.mibelixDepotVerkauf);
					break;
				// This button only opens its popup, which tbUnten_Popup fills, so a click does
				// nothing here.
				case "zusatz":
					break;
			}
		}

		#region "Palte"

		/// <summary>
		/// Keeps each sum column as wide as its data column so the total row stays aligned.
		/// </summary>
		private void grdDaten_ColumnWidthChanged(int col) {
			double w = grdDaten.ColumnWidth(col);
			grdSumme.SetColumnWidth(col, w);
		}

		private void grdDaten_ColumnReordered(int col, List<Serialize.GridColumn> lCs) {
			grdSumme.ReorderColumns(lCs);
		}

		#endregion

		#region "Edit"

		/// <summary>
		/// Writes an edited main-grid cell back to the Depot record in mID, selected by the column
		/// header; unchanged text and edits with more than one row selected are ignored.
		/// </summary>
		private void grdDaten_GridAfterEdit(int row, int col, string NewText) {
            if (_mOldText == NewText) return;
            if (grdDaten.SelectedRows.Count > 1) return;
            int i = mID;
			using (RecordSet rs = new RecordSet("Select * from Depot where ID = " + i.ToString(), User.Db)) {
				bool bChanged = false;
				double diff=0;
				rs.MoveFirst();
				if (!rs.EOF) {
					switch(grdDaten.Column(col).Header.ToString()) {
						case "Kurspreis":
                            // Numerically equal values, such as "10,0" and "10", count as
                            // unchanged.
                            if (MibelixProcs.BetragWert(_mOldText) == MibelixProcs.BetragWert(NewText)) return;

                            // A new price recalculates Saldo as Anzahl times price, or divided by
                            // 100 when Waehrung is "%", and sets the quote date to today. Example:
                            // 10 units at 12,5 give 125; nominal 1000 at 98 percent gives 980.
                            diff = clsDepot.BetragWertDepot(NewText);
							double saldo = clsDepot.BetragWertDepot(rs.GetValue("Anzahl"));
							rs.SetValue("Kurspreis", clsDepot.CBetrag2StrDepot(diff, clsDepot.mNachkommastellen));
							if (rs.GetValue("Waehrung")=="%") rs.SetValue("Saldo", clsDepot.CBetrag2StrDepot(saldo*diff/100, clsDepot.mNachkommastellen));
							else rs.SetValue("Saldo", clsDepot.CBetrag2StrDepot(saldo*diff, clsDepot.mNachkommastellen));
							rs.SetValue("KursDatum", MibelixProcs.ConvDate2Hbci(DateTime.Now));
							bChanged = true;
							break;
						case "Kursdatum":
                            // The old text is compared with the new date converted to the stored
                            // date format.
                            if (_mOldText == MibelixProcs.ConvDateString2Hbci(NewText)) return;
                            DateTime dtDat;
							if (DateTime.TryParse(NewText, out dtDat)) {
								rs.SetValue("KursDatum", MibelixProcs.ConvDate2Hbci(dtDat));
								bChanged = true;
							} else MessageBox.Show("Konnte das Kursdatum nicht ermitteln. Das Datum wird in Format 'TT.MM.JJJJ' erwartet.\r\nBitte versuchen Sie es erneut.", "Kursdatum ändern", MessageBoxButton.OK, MessageBoxImage.Warning);
							break;
						case "Anzahl":
                            if (MibelixProcs.BetragWert(_mOldText) == MibelixProcs.BetragWert(NewText)) return;
                            // A new quantity recalculates Saldo with the stored Kurspreis, using
                            // the same percent rule.
                            diff = clsDepot.BetragWertDepot(rs.GetValue("Kurspreis"));
							rs.SetValue("Anzahl", NewText);
							if (rs.GetValue("Waehrung")=="%") rs.SetValue("Saldo", clsDepot.CBetrag2StrDepot(clsDepot.BetragWertDepot(NewText) * diff / 100, clsDepot.mNachkommastellen));
							else rs.SetValue("Saldo", clsDepot.CBetrag2StrDepot(clsDepot.BetragWertDepot(NewText) * diff, clsDepot.mNachkommastellen));
							bChanged = true;
							break;
						case "WKN":
                            // The check is on a length of 6; the old and new WKN are then passed
                            // on so the order book entries get the same change.
                            if (NewText.Length != 6)
                            {
                                MessageBox.Show("Die WKN muss 6-stellig numerisch sein.", "Ändern", MessageBoxButton.OK, MessageBoxImage.Warning);
                                return;
                            }
                            rs.SetValue("wkn", NewText);
							clsDepot.UpdateDepotOrderWKN(_mOldText, NewText);
							bChanged = true;
							break;
						case "Name":
							rs.SetValue("wpName", NewText);
							clsDepot.UpdateDepotOrderBezeichnung(_mOldText, NewText);
							bChanged = true;
							break;
						case "ISIN":
                            // The check is on a length of 12 before the ISIN is changed here and
                            // in the order book.
                            if (NewText.Length != 12)
                            {
                                MessageBox.Show("Der ISIN muss 12-stellig alphanumerisch sein.", "Ändern", MessageBoxButton.OK, MessageBoxImage.Warning);
                                return;
                            }
							rs.SetValue("isin", NewText);
							clsDepot.UpdateDepotOrderISIN(_mOldText, NewText);
							bChanged = true;
							break;
					}
					// Update also runs when nothing was set, e.g. after an unparsable date; the
					// account balance is recomputed and the view reloaded only when bChanged is
					// true.
					rs.Update();
					if (bChanged) {
						clsDepot.AktualisiereDepotKontoSaldo(0);
						ShowDepot();
						// After the reload the edited record is selected again by its ID.
						grdDaten.SelectRowWithID(i);
					}
				}
			}
		}

		private void grdDaten_GridBeforeEdit(int row, int col, string OldText) {
			_mOldText = OldText;
		}

		#endregion

        #region "Details"
        /// <summary>
        /// Only the ISIN, type, exchange, Kaufkurs, Kaufwert, purchase date and note rows become
        /// editable, and editing starts right away; clicking any other row makes the value column
        /// read-only.
        /// </summary>
        private void grdDetails_GridClicked(int Row, int ID) {
			switch(Row) {
				case 0:
				case 1:
				case 5:
				case 6:
				case 7:
				case 10:
				case 16:
					grdDetails.Column(1).IsReadOnly = false;
					grdDetails.BeginEdit(Row, 1);
					break;
				default:
					grdDetails.Column(1).IsReadOnly = true;
					break;
			}
		}

		private void grdDetails_GridLoaded() {
			if (mDetailsSaldo <= mDetailskSaldo) {
				grdDetails.SetForegroundColor(11, 1, Brushes.Green);
				grdDetails.SetForegroundColor(12, 1, Brushes.Green);
			} else {
				grdDetails.SetForegroundColor(11, 1, Brushes.Red);
				grdDetails.SetForegroundColor(12, 1, Brushes.Red);
			}
		}

		private void grdDetails_GridBeforeEdit(int row, int col, string OldText) {
			_mOldDetailsText = OldText;
		}

		/// <summary>
		/// Writes an edited details row back to the Depot record in mID; the row index selects the
		/// field. Rows without a case return without saving.
		/// </summary>
		private void grdDetails_GridAfterEdit(int row, int col, string NewText) {
			if (_mOldDetailsText == NewText) return;
			int i = mID;
			using (RecordSet rs = new RecordSet("Select * from Depot where ID = " + i.ToString(), User.Db)) {
				switch (row) {
					case 0:
						rs.SetValue("ISIN", NewText);
						break;
					case 1:
                        // Text for the security type and the exchange is cut to 50 characters.
                        if (NewText.Length > 50) NewText = NewText.Substring(0, 50);
                        rs.SetValue("WPArt", NewText);
						break;
					case 5:
                        if (NewText.Length > 50) NewText = NewText.Substring(0, 50);
                        rs.SetValue("KursBoerse", NewText);
						break;
					case 6:
					// Kaufkurs and Kaufwert are two views of the same value: editing one
					// recomputes the other from Anzahl, and the stored Kaufpreis is always the
					// per-unit price. Example: Anzahl 10 and a new Kaufwert of 250 give a Kaufkurs
					// of 25; for "%" records, Kaufkurs 98 on nominal 1000 gives Kaufwert 980.
					case 7:
						double diff = clsDepot.BetragWertDepot(NewText);
						double saldo = clsDepot.BetragWertDepot(rs.GetValue("Anzahl"));
						double betrag = 0;
                        string betrag2 = rs.GetValue("Kaufpreis");
						string waehrung = rs.GetValue("KursWaehrung");
						
						if (waehrung == "%") {
							betrag = clsDepot.BetragWertDepot(rs.GetValue("Anzahl"));
							if (row == 6) betrag = (betrag * diff) / 100;
							else {
								betrag = (diff * 100) / betrag;
							}
						} else {
							saldo = clsDepot.BetragWertDepot(rs.GetValue("Anzahl"));
							if (row == 6) betrag = saldo * diff;
							else betrag = diff / saldo;
						}
						
						if (row == 6) {
							rs.SetValue("Kaufpreis", NewText);
							grdDetails.SetText(6, 1, clsDepot.CBetrag2StrDepot(diff));
							grdDetails.SetText(7, 1, clsDepot.CBetrag2StrDepot(betrag));
						} else {
							rs.SetValue("Kaufpreis", clsDepot.CBetrag2StrDepot(betrag));
							grdDetails.SetText(6, 1, clsDepot.CBetrag2StrDepot(betrag));
							grdDetails.SetText(7, 1, clsDepot.CBetrag2StrDepot(diff));
						}
						break;
					case 10:
                        DateTime dt;
                        if (DateTime.TryParse(NewText, out dt)) rs.SetValue("Kaufdatum", MibelixProcs.ConvDate2Hbci(dt));
                        else MessageBox.Show("Konnte das Kaufdatum nicht ermitteln. Das Datum wird in Format 'TT.MM.JJJJ' erwartet.\r\nBitte versuchen Sie es erneut.", "Kaufdatum ändern", MessageBoxButton.OK, MessageBoxImage.Warning);
						break;
					case 16:
                        rs.SetValue("Notiz", NewText);
						break;
					default:
						return;
				}
				rs.Update();
				// Every edit except one to row 0 (ISIN) triggers a new account balance
				// calculation.
				if (row>0) clsDepot.AktualisiereDepotKontoSaldo(0);
				// mbEdit stops ShowDepot from selecting row 0 and ShowDetails from reloading
				// during the refresh; afterwards the edited record is reselected and its details
				// shown explicitly.
				mbEdit = true;
				ShowDepot();
				mbEdit = false;
				grdDaten.SelectRowWithID(i);
				grdDaten_GridClicked(grdDaten.Row, i);
			}
		}

		/// <summary>
		/// Handles the dock panel menu: table options, search and CSV export.
		/// </summary>
		private void depot_MenuClick(string ItemKey, string MenuKey)
		{
			if (MenuKey=="tabanpassen") {
				grdDaten.ZeigeOptions();
			} else if (MenuKey=="tabsuche") {
				grdDaten.Search();
            } else if (MenuKey=="tabexport") {
				grdDaten.ExportCSV(false);
			}
		}

		/// <summary>
		/// Mirrors the data grid's visible columns onto the total row.
		/// </summary>
		private void grdDaten_GridBaseColumnsChanged() {
			grdSumme.ShowColumns(grdDaten.ColumnList);
		}

		private void grdSumme_GridLoaded() {
			// Gives the total row the header background brush from the resources.
			SolidColorBrush SymbBrush = grdSumme.TryFindResource("KontoGridHeaderBackgroundBrush") as SolidColorBrush;
			grdSumme.SetRowBackgroundColor(0, SymbBrush, false);
		}

		/// <summary>
		/// Scrolls the viewer by the wheel delta itself and marks the event handled so inner
		/// controls do not scroll as well.
		/// </summary>
		private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			ScrollViewer scv = (ScrollViewer)sender;
			scv.ScrollToVerticalOffset(scv.VerticalOffset - e.Delta );
			e.Handled = true;
		}


		/// <summary>
		/// The filter is applied in AddRow, so a change reloads the whole depot.
		/// </summary>
		private void cboFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ShowDepot();
		}

		private void ScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			grdSumme.ResizeColumns();
		}

        private void grdDaten_HotKeyDelete()
        {
            Delete();
        }

        #endregion

        #endregion

    }
	
}
