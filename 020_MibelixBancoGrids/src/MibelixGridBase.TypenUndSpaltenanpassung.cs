/*
 * Holds the mode, grid-type and category-mode enumerations and shared label constants for the
 * Mibelix grids, plus the logic that fits DataGrid column widths to the visible width of mGrid.
 * ResizeColumns is the entry point. It measures the usable width, taking off non-resizable columns
 * and, when the estimated row height overflows, a vertical scroll bar. It then scales the
 * resizable columns in proportion. For UmsGrid_Detail grids (when bDoUms is set) and the
 * Kontenverwaltung mode it hands over to ResizeUmsColumns, which first spreads star columns and
 * may instead leave a horizontal scroll bar. ResizeColumnsAfterResize refits only the columns
 * after one the user dragged. On success the resize methods clear _IsResizingColumn and set
 * _Resized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Mibelix.Banco.Auswertung;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.Grids
{
    public partial class MibelixGridBase : UserControl
    {
        /// <summary>
        /// Static, so a single timestamp is shared by every grid instance and the drag-over
        /// throttle in MyRow_DragOver applies across all grids at once.
        /// </summary>
        private static DateTime _lastPreviewDragOverEvent = DateTime.MinValue;
        // sorting directions
        public static string SORT_ASC = "Ascending";
        /// <summary>
        /// The text values match the member names of ListSortDirection.
        /// </summary>
        public static string SORT_DSC = "Descending";

        // Arten 
        public static string SAMMEL_GUT = "Überweisung";
        /// <summary>
        /// German display labels for transfer and direct-debit kinds, held as plain strings rather
        /// than as an enum.
        /// </summary>
        public static string SAMMEL_GUT_TERMIN = "Terminierte Überweisung";
        public static string SAMMEL_GUT_ECHTZEIT = "Echtzeitüberweisung";
        public static string SAMMEL_LAS = "Lastschrift";
        public static string SAMMEL_CORE1 = "COR1 Lastschrift";
        public static string SAMMEL_BASIS = "Basis Lastschrift";
        public static string SAMMEL_FIRMEN = "Firmen Lastschrift";

        /// <summary>
        /// Primary members take consecutive values from 0 in declaration order. The members after
        /// the primary list are aliases that reuse an existing value, so comparing a mode with an
        /// alias is the same as comparing it with its target. Inserting or reordering a primary
        /// member changes the numbers of every later member and of the aliases that point to them.
        /// </summary>
        public enum eModus
        {
            Auf_Offen,
            Auf_Sent,
            Auswertung_Details,
            Ausw_Gespeichert,
            Budgetplanung,
            Budget_Umsaetze,
            Budgetlauf_Umsatz,
            Budgetlauf_Vorschau,
            ChipcardVerwaltung,
            ChipkartenBenutzerEinrichtung,
            Depot2,
            DepotChart,
            DepotOrderbuch,
            Details,
            Empfänger,
            Empfänger_Vorlage,
            Export,
            Freistellungsaufträge,
            Gruppen,
            Kategorien,
            Kategorie_Regeln,
            KIM,
            Kontenverwaltung,
            Kontenmedien,
            Konto_Gruppen,
            Konto_Übersicht,
            Kontoauszug,
            MultiPay,
            MultiPay_Historie,
            MultiPay_Summe,
            NeueLastschriften,
            NeueUmsätze,
            Planung_Alle_bekannten_Lastschriften,
            Planung_Faellig_Zahlungseingang,
            Planung_Geplante_Zahlung,
            Planung_Legit_Empf,
            Planung_Umsatz,
            RechteKonten,
            RechteUser,
            Rechnungen,
            Regeln,
            Sammelaufträge,
            Sammelbestand,
            SammelEinzel,
            Sammel_Summe,
            Sammel_Verschieben,
            SammelSent,
            SammelSplitten,
            SammelSplittenEinzel,
            Sendebericht,
            Sendeprotokolle,
            SendKontoNeu,
            SendTANMedien,
            SendListe,
            SendBestandLast,
            Splitbuchung,
            Split_Ums,
            Start_Aufträge,
            Start_Auft_Sent,
            Start_Lastschrift,
            Start_NeuUmsätze,
            Start_Umsatz,
            Start_UmsVorschau,
            Suche,
            Umsatz,
            UmsVorschau,
            Zahlungsverkehr,
            Zahl_Auslandsauftraege,
            Zahl_Empfaenger,
            Zahl_Favoriten,
            Zahl_Lastschriften,
            Zahl_Offene_Dauerauftraege,
            Zahl_Offene_Lastschriften,
            Zahl_Offene_Terminauftraege,
            Zahl_Offene_Ueberweisungen,
            Zahl_Ueberweisung,
            Zahl_Umsätze,
            Zugänge_Medien,
            DepotDetails,
            DepotKurse,
            DepotSums,
            Rueck_Sammel,
            Rueck_SammelUms,
            Rueck_SammelEinzel,
            Auswertung_KatUms,
            Vertraege,
            Start_Rechnungen,
            Vorschau,
            VopErgebnis,
            DisplaySingle,       // clsDepot: Druck liest die Depotzeilen einzeln (nicht Depot2)
            ebicsProtokoll,      // frmBestandOrder: Anzahl, Art, Betrag, Datum, Name, Erstellt, Info

            // andere Namen derselben Tabellen
            ReadOnly = Gruppen,
            Auswertung = Gruppen,
            FilterKat = Kategorien,
            nurRegeln = Kategorie_Regeln,
            Truncate = KIM,                     // frmKIM: Truncate | Text = KIM
            Text = KIM,
            Auftragslisten = Auf_Sent,
            Übersicht = Auf_Offen,
            ZahlungenListe = Zahl_Offene_Ueberweisungen,
            StartSeiteAlteAufträge = Start_Auft_Sent,
            StartSeiteNeueAufträge = Start_Aufträge,
            EtikettenHinzufügen = Zahl_Ueberweisung,
            Bestand1 = Zahl_Offene_Dauerauftraege,
            Bestand2 = Zahl_Offene_Terminauftraege,
            Bestand3 = Zahl_Offene_Lastschriften,
            Bestand4 = Planung_Legit_Empf,
            Terminplaner1 = Planung_Geplante_Zahlung,
            Terminplaner2 = Planung_Alle_bekannten_Lastschriften,
            UmsEingang = Planung_Umsatz,
            UmsAkt = Start_Umsatz,
            UmsZahlung = Zahl_Umsätze,
            UmsNeuStart = Start_NeuUmsätze,
            UmsNeu2 = NeueUmsätze,
            UmsNeuLes = NeueUmsätze,
            UmsNeuNeu = NeueUmsätze,
            UmsatzVorschau = UmsVorschau,
            UmsatzVorschauStart = Start_UmsVorschau,
            EmpfaengerFav = Zahl_Favoriten,
            EmpfaengerZ = Zahl_Empfaenger,
            EmpfEdit = Empfänger,
            ZahlEdit = Empfänger_Vorlage,
            SplitBuchung = Splitbuchung,
            WithOwnTab = Sammelaufträge,
            eRechnung = Rechnungen,
            Konto = Kontenverwaltung,
            Freistell = Freistellungsaufträge,
            Popup = Ausw_Gespeichert,
            Datei = Auswertung_Details,
            Haushalt = Auswertung_KatUms,
            BudgetVorschau = Budgetlauf_Vorschau,
            UnkatUmsaetze = Budgetlauf_Umsatz,
            Chipkarte = ChipkartenBenutzerEinrichtung,
            debitCredit = Zugänge_Medien,
            Readonly_Selection_MultiCell = Vorschau,
            ebDepot = Depot2,
            DisplayAll = Depot2,                // clsDepot: nach dem Druck wieder Depot2
            ebDepotDetails = DepotDetails,
            ebDepotSums = DepotSums,
            Depotorderbuch = DepotOrderbuch,
            DepotorderbuchDetails = DepotDetails,
            Bauspar = Details,                  // senkrechte Tabellen Feld | Wert
            GridVertikal = Details,
            querydata = Details,
            details = Details,
            // pageSuche: details | popUp = Details (Detailtabelle),
            // Details | popUp | popUpChg = Suche (Suchergebnis; Suche = 63 enthält die Bits von Details = 13)
            popUp = Details,
            popUpChg = Suche,
        }

        // grid types
        public enum eGridTyp
        {
            /// <summary>
            /// Numbering starts at 1, so an unassigned eGridTyp field holds 0, which matches no
            /// named member.
            /// </summary>
            DataGrid = 1,
            KontoGrid = 2,
            UmsGrid = 3,
            DetailsGrid = 4,
            RechteGrid = 5,
            AuswGrid = 6,
            HierarchieGrid = 7,
            UmsGrid_Detail = 8,
            VMGrid = 9,
        }

        public enum eKategorieModus
        {
            /// <summary>
            /// Unbekannt is 0 and is therefore the value of an unassigned eKategorieModus.
            /// </summary>
            Unbekannt = 0,
            Auswahl = 1,
            Verwaltung = 2,
            nurKategorien = 3,
            EditNurMitte = 4,
            Datei = 5,
            UseItemSource = 6
        }
        // user control grids
        public delegate void ColumnsChangedEventHandler();
        public delegate void DeleteClickedEventHandler();
        public delegate void CheckBoxHeaderClickedEventHandler(bool Checked);
        public delegate void CheckBoxCheckedEventHandler(int row, int col, int ID, bool Checked);
        public delegate void ComboBoxSelectionChangedEventHandler(int row, int col, int ID);

        /// <summary>
        /// Registered with MibelixDataGrid as the owner type, not this base class.
        /// </summary>
        public static readonly DependencyProperty ModusProperty = DependencyProperty.Register(
            "Modus", typeof(eModus), typeof(MibelixDataGrid), new PropertyMetadata(eModus.Auf_Offen, OnModusChangedEvent)
            );

        /// <summary>
        /// Fits the visible resizable columns to the grid width and returns true once widths were
        /// set. It returns false when nothing was done: in mbAuswertung mode, with no columns, or
        /// when a visible resizable star-width column is found outside the Kontenverwaltung and
        /// Empfänger keys. Mehrzeilig and AlleKonten are only passed on to ResizeUmsColumns.
        /// </summary>
        public bool ResizeColumns(bool Mehrzeilig = false, bool AlleKonten = false, bool bDoUms = false)
        {
            if (mbAuswertung)
                return false;

            if (mGrid.Columns.Count < 1)
                return false;

            if ((bDoUms && mGridTyp == eGridTyp.UmsGrid_Detail) ||
                mModus == MibelixGridBase.eModus.Kontenverwaltung)
                return this.ResizeUmsColumns(Mehrzeilig, AlleKonten);

            List<double> lWidth = new();
            List<int> lIndex = new();

            // Usable width starts 2 px below ActualWidth. For Depot2 the scroll-bar deduction
            // below is skipped.
            double dLimit = mGrid.ActualWidth - 2.0;
            if (this.mModus != eModus.Depot2)
            {
                // Estimates the content height as Rows times RowHeight, plus 30 for a visible
                // header. If that exceeds ActualHeight less 13, the system scroll-bar width plus 2
                // is reserved. Example: 20 rows of 22 px plus a header give 470, which overflows a
                // 400 px grid (limit 387).
                int CalcHeight = Rows * (int)RowHeight;

                if (mGrid.HeadersVisibility != DataGridHeadersVisibility.None)
                    CalcHeight += 30;

                double dMaxHeight = 13.0;
                double dGridHeight = mGrid.ActualHeight - dMaxHeight;

                if (CalcHeight > dGridHeight)
                {
                    dLimit -= System.Windows.SystemParameters.VerticalScrollBarWidth + 2.0;
                }
            }

            double dSumWidth = 0.0;
            // Hidden columns are ignored. Visible non-resizable columns are taken out of the
            // limit, and the resizable ones are summed as the width to scale.
            foreach (DataGridColumn col in mGrid.Columns)
            {
                if (col.Visibility == Visibility.Visible)
                {
                    if (col.CanUserResize)
                    {
                        // A star-sized column has no fixed pixel width to scale, so the method
                        // gives up unless mKey holds the Kontenverwaltung or Empfänger name. In
                        // that case the star column's current ActualWidth is counted like a fixed
                        // column.
                        if (col.Width.IsStar)
                        {
                            if (this.mKey == MibelixGridBase.eModus.Kontenverwaltung.ToString() ||
                                this.mKey == MibelixGridBase.eModus.Empfänger.ToString())
                                dSumWidth += col.ActualWidth;
                            else
                                return false;
                        }
                        else
                            dSumWidth += col.ActualWidth;
                    }
                    else
                        dLimit -= col.ActualWidth;
                }
            }

            // resize columns
            if (dSumWidth != dLimit && dLimit > 0.0)
            {
                // Example: a limit of 800 and a sum of 600 give a factor of 1.333, so a 150 px
                // column becomes 200 px. The loop runs backwards, and bFirst is cleared after the
                // first iteration whatever happens. As a result only the column at the highest
                // index keeps its width, and only when it is visible and resizable.
                double dFactor = dLimit / dSumWidth;
                bool bFirst = true;
                for (int i = mGrid.Columns.Count - 1; i > -1; i--)
                {
                    if (mGrid.Columns[i].Visibility == Visibility.Visible)
                    {
                        if (mGrid.Columns[i].CanUserResize)
                        {
                            if (bFirst)
                            {
                                bFirst = false;
                                continue;
                            }
                            mGrid.Columns[i].Width = new DataGridLength(mGrid.Columns[i].ActualWidth * dFactor, DataGridLengthUnitType.Pixel);
                        }
                    }
                    bFirst = false;
                }
            }

            // dLastWidth receives the summed width measured before scaling, not the new total.
            _IsResizingColumn = false;
            _Resized = true;
            dLastWidth = dSumWidth;

            return true;
        }

        /// <summary>
        /// Returns true only when the ScrollViewer found inside mGrid currently shows its vertical
        /// scroll bar (ComputedVerticalScrollBarVisibility). Without a ScrollViewer it returns
        /// false.
        /// </summary>
        private bool IsHScrollVisible()
        {
            ScrollViewer scrollViewer = FindVisualChild2<ScrollViewer>(mGrid);
            if (scrollViewer == null) return false;

            if (scrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                return true;

            return false;
        }

        /// <summary>
        /// Works in two passes. First, star columns are turned into pixel widths that share the
        /// space left by the fixed resizable columns. Then all visible resizable columns are scaled
        /// to the exact limit. It returns false and sets bUmsHScrollbar when the fixed resizable
        /// columns alone are wider than the limit and neither Mehrzeilig nor AlleKonten is set, so
        /// the grid scrolls horizontally instead.
        /// </summary>
        public bool ResizeUmsColumns(bool Mehrzeilig = false, bool AlleKonten = false)
        {
            List<double> lWidth = new();
            List<int> lIndex = new();
            double dWidth = 0.0;

            // The limit starts 3 px below ActualWidth. Unlike ResizeColumns, the row estimate
            // counts mGrid.Items.
            double dLimit = mGrid.ActualWidth - 3.0;
            double dWidthDiff = 0.0;

            int CalcHeight = mGrid.Items.Count * (int)RowHeight;
            if (mGrid.HeadersVisibility != DataGridHeadersVisibility.None)
                CalcHeight += 30;
            double dMaxHeight = 13.0;
            double dGridHeight = mGrid.ActualHeight - dMaxHeight;

            // In single-line mode a scroll bar is reserved when the estimate overflows, and always
            // for Kontenverwaltung. Otherwise the estimate is redone: it adds the mAnzDetailRows
            // extra rows when mColExpanded is set, a 30 px header regardless of visibility and a
            // horizontal scroll-bar height. If that overflows, a scroll bar plus 3 px is reserved.
            if (!Mehrzeilig && (CalcHeight > dGridHeight || mModus == MibelixGridBase.eModus.Kontenverwaltung))
            {
                dLimit -= System.Windows.SystemParameters.VerticalScrollBarWidth + 2.0;
            }
            else
            {
                if (Mehrzeilig)
                    dLimit -= 2.0;

                CalcHeight = (mColExpanded) ? (mGrid.Items.Count + mAnzDetailRows) * (int)RowHeight :
                     mGrid.Items.Count * (int)RowHeight;
                CalcHeight += 30;
                CalcHeight += (int)System.Windows.SystemParameters.HorizontalScrollBarHeight;
                if (CalcHeight > dGridHeight)
                {
                    dLimit -= System.Windows.SystemParameters.VerticalScrollBarWidth + 3.0;
                }
            }

            foreach (DataGridColumn col in mGrid.Columns)
            {
                if (col.Visibility == Visibility.Visible)
                {
                    if (col.CanUserResize)
                    {
                        // Star columns are remembered by index together with their star weight,
                        // and the weights are summed in dWidth.
                        if (col.Width.IsStar)
                        {
                            lIndex.Add(mGrid.Columns.IndexOf(col));
                            lWidth.Add(col.Width.Value);
                            dWidth += col.Width.Value;
                        }
                        else
                            dWidthDiff += col.ActualWidth;
                    }
                    else
                        dLimit -= col.ActualWidth;
                }
            }

            if (dWidthDiff > dLimit && !Mehrzeilig && !AlleKonten)
            {
                this.bUmsHScrollbar = true;
                return false;
            }

            this.bUmsHScrollbar = false;
            this.bDoResize = true;
            // The factor is the pixel width per star unit, rounded to whole pixels. Example: a
            // limit of 1000, fixed columns of 600 and stars of 1 and 3 give round(400 / 4) = 100,
            // so the columns become 100 and 300 px. Assigning a double to Width sets a pixel
            // length.
            if (lIndex.Count > 0)
            {
                // resize gliding columns
                double dFactor = Math.Round((dLimit - dWidthDiff) / dWidth, 0);
                for (int i = 0; i < lIndex.Count(); i++)
                {
                    mGrid.Columns[lIndex[i]].Width = lWidth[i] * dFactor;
                    // Each converted column's ActualWidth is added to dWidthDiff, so the second
                    // pass compares the total resizable width with the limit.
                    dWidthDiff += mGrid.Columns[lIndex[i]].ActualWidth;
                }
            }

            // The total is rounded to whole pixels before the comparison. Scaling then runs
            // backwards as in ResizeColumns: the highest-index column stays as it is when it is
            // visible and resizable.
            dWidthDiff = Math.Round(dWidthDiff, 0);
            if (dWidthDiff != dLimit)
            {
                double dFactor = dLimit / dWidthDiff;
                bool bFirst = true;
                for (int i = mGrid.Columns.Count - 1; i > -1; i--)
                {
                    if (mGrid.Columns[i].Visibility == Visibility.Visible)
                    {
                        if (mGrid.Columns[i].CanUserResize)
                        {
                            if (bFirst)
                            {
                                bFirst = false;
                                continue;
                            }
                            mGrid.Columns[i].Width = new DataGridLength(mGrid.Columns[i].ActualWidth * dFactor, DataGridLengthUnitType.Pixel);
                        }
                    }
                    bFirst = false;
                }
            }

            // Sets the same flags as ResizeColumns, but leaves dLastWidth unchanged.
            _IsResizingColumn = false;
            _Resized = true;

            return true;
        }

        /// <summary>
        /// Visible columns whose DisplayIndex is above _ResizedColumnIndex are scaled to fill the
        /// width that the columns up to and including it leave. Example: a 900 px grid with 500 px
        /// of leading columns and 200 px of trailing ones gives a factor of 2, so each trailing
        /// column doubles. The method uses display order, not position in Columns, and empties
        /// _ResizedColumnHeader.
        /// </summary>
        public void ResizeColumnsAfterResize()
        {
            double dAvailWidth = mGrid.ActualWidth;
            double dConstWidth = 0.0;
            double dWidth = 0.0;
            foreach (DataGridColumn col in mGrid.Columns)
            {
                if (col.Visibility == Visibility.Visible)
                {
                    if (col.DisplayIndex > _ResizedColumnIndex)
                    {
                        dWidth += col.ActualWidth;
                    }
                    else
                    {
                        dConstWidth += col.ActualWidth;
                    }
                }
            }

            double dFactor = (dAvailWidth - dConstWidth) / dWidth;
            foreach (DataGridColumn col in mGrid.Columns)
            {
                if (col.Visibility == Visibility.Visible && col.DisplayIndex > _ResizedColumnIndex)
                {
                    col.Width = new DataGridLength(col.ActualWidth * dFactor);
                }
            }

            _IsResizingColumn = false;
            _ResizedColumnHeader = "";
            _Resized = true;
        }

        /** print functions **/

        public void Druck(DruckOptionen opt, string[] Header, string[] BlockHeader, string[] Footer, string[] Summe, string[] DepotSumme)
        {
            // Forwards mGrid, mTable, the current selected row numbers and lColumns to
            // MibelixDruck.Druck, passing BlockHeader ahead of Header. This overload also hands
            // over DepotSumme.
            MibelixDruck.Druck(mGrid, mTable, opt, SelectedRowNumbers, lColumns, BlockHeader, Header, Footer, Summe, DepotSumme);
        }

        public void Druck(DruckOptionen opt, string[] Header, string[] BlockHeader, string[] Footer, string[] Summe)
        {
            MibelixDruck.Druck(mGrid, mTable, opt, SelectedRowNumbers, lColumns, BlockHeader, Header, Footer, Summe);
        }

        public void DruckAuswertung(DruckOptionen opt, AuswData ausw, string[] Header, string[] BlockHeader, string[] Footer, string[] Summe)
        {
            // Prints from the given AuswData instead of mTable, with the same selection and column
            // list.
            MibelixDruck.DruckAuswertung(mGrid, ausw, opt, SelectedRowNumbers, lColumns, BlockHeader, Header, Footer, Summe);
        }

        /// <summary>
        /// Turns a key into the text it types. Number-pad and top-row digits both give the bare
        /// digit, and keypad and main-row operators share one symbol. Decimal and OemComma both
        /// give a comma, modifier keys give an empty string, and any other key returns its enum
        /// name (Key.A gives "A").
        /// </summary>
        public string GetKey(Key key)
        {
            switch (key)
            {
                case Key.NumPad0:
                case Key.NumPad1:
                case Key.NumPad2:
                case Key.NumPad3:
                case Key.NumPad4:
                case Key.NumPad5:
                case Key.NumPad6:
                case Key.NumPad7:
                case Key.NumPad8:
                case Key.NumPad9:
                    // NumPad7.ToString() is "NumPad7", and cutting the six-character prefix leaves
                    // "7".
                    return key.ToString().Substring(6);
                case Key.D0:
                case Key.D1:
                case Key.D2:
                case Key.D3:
                case Key.D4:
                case Key.D5:
                case Key.D6:
                case Key.D7:
                case Key.D8:
                case Key.D9:
                    // D7.ToString() is "D7", and dropping the leading D leaves "7".
                    return key.ToString().Substring(1);
                case Key.Subtract:
                case Key.OemMinus:
                    return "-";
                case Key.Add:
                case Key.OemPlus:
                    return "+";
                case Key.Multiply:
                    return "*";
                case Key.OemPeriod:
                    return ".";
                case Key.Decimal:
                case Key.OemComma:
                    return ",";
                case Key.Divide:
                    return "/";
                case Key.LeftShift:
                case Key.RightShift:
                case Key.LeftCtrl:
                case Key.RightCtrl:
                case Key.LeftAlt:
                case Key.RightAlt:
                case Key.System:
                    return "";
                case Key.Space:
                    return " ";
                default:
                    return key.ToString();
            }
        }
        /// <summary>
        /// Handles drag-over on a row. It selects that row's item and scrolls one line when the
        /// pointer is near the top or bottom of the grid's ScrollViewer, throttled by the shared
        /// static timestamp.
        /// </summary>
        public void MyRow_DragOver(object sender, System.Windows.DragEventArgs e)
        {
            if ((DateTime.Now.Subtract(MibelixGridBase._lastPreviewDragOverEvent)).Milliseconds < 150)
                return;

            MibelixGridBase._lastPreviewDragOverEvent = DateTime.Now;

            // sender must be a DataGridRow, otherwise the cast throws.
            DataGridRow row = (DataGridRow)sender;
            this.mGrid.SelectedItem = row.Item;

            // Descends through the first visual child at each level until a ScrollViewer is
            // reached, so the ScrollViewer must lie on that first-child path.
            DependencyObject scrollViewer = mGrid;
            while (!(scrollViewer is ScrollViewer))
                scrollViewer = System.Windows.Media.VisualTreeHelper.GetChild(scrollViewer, 0);
            var ScrollViewer = scrollViewer as ScrollViewer;

            // drag below or above
            Point pos = e.GetPosition(ScrollViewer);
            double dLineUpHeight = ScrollViewer.ActualHeight * 0.15;
            double dLineDownHeight = ScrollViewer.ActualHeight * 0.80;

            // The position relative to the scroll viewer is compared against the bands. With a
            // height of 400, the bands are 60 and 320.
            if (pos.Y < dLineUpHeight)
                ScrollViewer.LineUp();
            // The two checks are independent. Between 15% and 80% of the height nothing scrolls.
            if (pos.Y > dLineDownHeight)
                ScrollViewer.LineDown();
        }

        public void WriteProtokoll(string sText)
        {
            // Appends one line per call, prefixed with the local date and time as day.month.year
            // hours:minutes:seconds and ending in CRLF.
            sGridLog += DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss : ") + sText + "\r\n";
        }

    }
}
