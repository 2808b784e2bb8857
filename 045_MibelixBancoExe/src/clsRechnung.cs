/*
 * Loads invoices with their payment rows into a hierarchical grid. Each account gets one bold
 * header row, followed by that account's invoice rows, and the grid can then be worked on.
 * SetContextMenu stores the REC_ZEIT constants as MenuItem.Tag values, and DoMarkierung decodes
 * those same values to check rows by discount or due date. ZeigeDaten fills the grid, the ID list
 * and the parallel lists sMerged and dSumme. ShowSums later walks the same grid bottom-up and
 * takes sMerged from its end, so it belongs after ZeigeDaten on that grid. Other methods recompute
 * the balances of the accounts of type 32, move a recurring invoice to its next date, and count
 * due invoices before opening a dialog.
 */
using Mibelix.Banco.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Mibelix.Banco.Exe
{
    /// <summary>
    /// Record Prüfung
    /// </summary>
    public static class clsRechnung

    {
        //Spaltenköpfe
        public const string COL_AKT = "+";
        /// <summary>
        /// Besides naming grid columns, COL_BET, COL_WAH, COL_SKD and COL_NTZ are also passed to
        /// rst.GetValue as database field names. Renaming one of them therefore changes which field
        /// is read as well as the column header.
        /// </summary>
        public const string COL_DAT = "Fällig am";
        public const string COL_EMP = "Empfänger";
        public const string COL_BLZ = "BIC";
        public const string COL_KTO = "IBAN";
        public const string COL_VWZ = "Verwendungszweck";
        public const string COL_NTZ = "Notiz";
        public const string COL_BET = "Betrag";
        public const string COL_WAH = "Währung";
        public const string COL_ADT = "Auftragsdatum";
        public const string COL_SKO = "Skonto %";
        public const string COL_SKD = "Skontodatum";

        //Bereiche für die Rechnungen
        public const int REC_ZEIT_ALLE = 1;
        /// <summary>
        /// DoMarkierung derives day offsets arithmetically, so SKONTO1..SKONTO7 must stay SKONTOH +
        /// 1..7 and FAELLIG1..FAELLIG7 must stay FAELLIGH + 1..7. Every discount key except
        /// SKONTO_NULL must also stay below REC_ZEIT_FAELLIG, because that comparison picks the
        /// discount column. REC_ZEIT_SKONTO_NULL lies above it and gets its own test.
        /// </summary>
        public const int REC_ZEIT_KEINE = 2;
        public const int REC_ZEIT_SKONTO = 3;
        public const int REC_ZEIT_SKONTOH = 4;
        public const int REC_ZEIT_SKONTO1 = 5;
        public const int REC_ZEIT_SKONTO2 = 6;
        public const int REC_ZEIT_SKONTO3 = 7;
        public const int REC_ZEIT_SKONTO4 = 8;
        public const int REC_ZEIT_SKONTO5 = 9;
        public const int REC_ZEIT_SKONTO6 = 10;
        public const int REC_ZEIT_SKONTO7 = 11;
        public const int REC_ZEIT_FAELLIG = 12;
        public const int REC_ZEIT_FAELLIGH = 13;
        public const int REC_ZEIT_FAELLIG1 = 14;
        public const int REC_ZEIT_FAELLIG2 = 15;
        public const int REC_ZEIT_FAELLIG3 = 16;
        public const int REC_ZEIT_FAELLIG4 = 17;
        public const int REC_ZEIT_FAELLIG5 = 18;
        public const int REC_ZEIT_FAELLIG6 = 19;
        public const int REC_ZEIT_FAELLIG7 = 20;
        public const int REC_ZEIT_SKONTO_NULL = 30;
        public static bool bFirstLoad = true;

        /// <summary>
        /// Wert für den SQL-Befehl bestimmen
        /// </summary>
        /// <param name="RechnungIDs"></param>
        /// <returns></returns>
        public static string GetSQL(List<int> RechnungIDs)
        {
            // Joins each invoice with its recipient and payment row and keeps only the given IDs.
            // For example, [3, 7] ends the statement with "Rechnungen.ID in (3,7)".
            string SQL = "";
            string RechnungIDStr = "";
            foreach (int AktRechnungID in RechnungIDs)
            {
                RechnungIDStr += AktRechnungID.ToString() + ",";
            }
            // The list needs at least one ID, because the trailing comma is removed with Length -
            // 1 and an empty string would give a length of -1 here.
            RechnungIDStr = RechnungIDStr.Substring(0, RechnungIDStr.Length - 1);  // Das Komma am Ende abschneiden
            SQL = "select * from Rechnungen, Empfänger, Zahlungen where Rechnungen.EmpfID = Empfänger.ID and Rechnungen.ZahlID = Zahlungen.ID and Rechnungen.ID in (" + RechnungIDStr + ")";
            return SQL;
        }

        /// <summary>
        /// Zeigt die Rechnungen im Grid
        /// </summary>
        /// <returns></returns>
        public static bool ZeigeDaten(MibelixHierarchieGrid grd
                                    , int FillKontoID
                                    , int status
                                    , SolidColorBrush scb
                                    , ref string SQL
                                    , ref List<int> RechnungIDs
                                    , ref List<double> dSumme
                                    , ref List<string> sMerged)
        {
            // Clears the grid, then writes a header row each time KontoID changes, with one row
            // per invoice below it. RechnungIDs is replaced by a new list, while dSumme and
            // sMerged only get one entry per header appended at their end, so entries from earlier
            // calls stay in front. Returns true once at least one invoice row was written, and
            // returns the flag as it stood when an exception is reported in a message box.
            grd.Clear();

            int i = 0;
            // Starting at -1 makes the first shown invoice open a header even when its KontoID is
            // 0.
            int _LastKontoID = -1;
            int AktKonto = 0;
            string KontoKuerzel = "";
            string sSkonto;
            clsRechnungGridDO _RechnungGridDO = new clsRechnungGridDO();
            bool bRecTrue = false;

            RechnungIDs = new List<int>();

            try
            {
                // A status of 0 selects Status = 0 and any other value selects Status = 1. With an
                // account given, rows are ordered by discount date and then due date. Without one,
                // KontoID leads the order, which keeps each account's invoices in one run so that
                // only one header is written per account.
                if (FillKontoID != 0)
                {
                    SQL = "SELECT * FROM Rechnungen R INNER JOIN Zahlungen Z ON R.ZahlID = Z.ID";
                    SQL += (status == 0) ? " WHERE R.Status = 0" : " WHERE R.Status = 1";
                    SQL += " AND R.KontoID = " + FillKontoID.ToString();
                    SQL += " order by R.sKontoDatum, R.Faellig";
                }
                else
                {
                    SQL = "SELECT * FROM Rechnungen R INNER JOIN Zahlungen Z ON R.ZahlID = Z.ID ";
                    SQL += (status == 0) ? " WHERE R.Status = 0" : " WHERE R.Status = 1";
                    SQL += " order by R.KontoID , R.sKontoDatum, R.Faellig";
                }

                // The recipient table is opened once for the whole loop and filtered again by
                // EmpfID for every invoice, rather than being joined into the main query.
                using (RecordSet rstEmpf = new RecordSet("Select * from Empfänger", User.Db))
                {
                    using (RecordSet rst = new RecordSet(SQL, User.Db))
                    {
                        rst.MoveFirst();
                        MibelixHbciText hbci = new MibelixHbciText();

                        while (!rst.EOF)
                        {
                            AktKonto = rst.GetLong("KontoID");

                            // Invoices on accounts lacking either the RECHNUNG or the SEHEN right
                            // are skipped before anything is written, so they neither open a
                            // header nor set the return flag.
                            if (!(Mibelix.Banco.Option.BralaLia.Rechte.HasRight(Mibelix.Banco.Option.BralaLia.mibelixRights.RECHNUNG, AktKonto)
                                    && Mibelix.Banco.Option.BralaLia.Rechte.HasRight(Mibelix.Banco.Option.BralaLia.mibelixRights.SEHEN, AktKonto)))
                            {
                                rst.MoveNext();
                                continue;
                            }

                            // Only positive IDs produce a row; rows with other IDs still reach
                            // MoveNext below.
                            if (rst.GetLong("ID") > 0)
                            {
                                bRecTrue = true;
                                if (_LastKontoID != AktKonto)
                                {
                                    _LastKontoID = AktKonto;
                                    // The grid grows one row at a time: Rows is set to i + 1
                                    // before row i is written, both here for the header and below
                                    // for the invoice.
                                    grd.Rows = i + 1;

                                    // The header text falls back from the account name to the
                                    // account number and then to a fixed text. For example, an
                                    // account with an empty name and the number 12345 gets the
                                    // header "12345". KontoID 0 gets "keine Zuordnung".
                                    if (_LastKontoID == 0)
                                        KontoKuerzel = "keine Zuordnung";
                                    else
                                    {
                                        if (User.Konten.ItemByID(_LastKontoID) != null)
                                        {
                                            KontoKuerzel = User.Konten.ItemByID(_LastKontoID).KontoName;
                                            if (KontoKuerzel == "")
                                                KontoKuerzel = User.Konten.ItemByID(_LastKontoID).KontoNummer;
                                            if (KontoKuerzel == "")
                                                KontoKuerzel = "Rechnungskonto nicht vorhanden";
                                        }
                                        else
                                            KontoKuerzel = "Rechnungskonto nicht vorhanden";
                                    }
                                    grd.MergeRow(i, KontoKuerzel);
                                    grd.SetOutlineLevel(i, 0);
                                    grd.SetBold(i, true, false);
                                    grd.SetRowBackgroundColor(0, scb, false, false);

                                    // One zero and one header text are appended per header, so the
                                    // end of sMerged lines up with the header rows in grid order.
                                    dSumme.Add(0);
                                    sMerged.Add(KontoKuerzel);
                                    i++;
                                }

                                grd.Rows = i + 1;

                                grd.SetBool(i, COL_AKT, false);
                                grd.SetText(i, COL_DAT, rst.GetValue("Faellig"));

                                rstEmpf.MoveFirst();
                                rstEmpf.Filter("ID = " + rst.GetValue("EmpfID"));

                                grd.SetText(i, COL_EMP, rstEmpf.GetValue("Name"));
                                grd.SetText(i, COL_BLZ, rstEmpf.GetValue("Bankleitzahl"));
                                grd.SetText(i, COL_KTO, rstEmpf.GetValue("KontoNummer"));

                                grd.SetText(i, COL_VWZ, rst.GetValue("Vwz"));
                                grd.SetText(i, COL_BET, rst.GetValue(COL_BET).Trim());
                                grd.SetText(i, COL_WAH, rst.GetValue(COL_WAH));
                                grd.SetText(i, COL_ADT, rst.GetValue("Auftragdatum"));

                                sSkonto = rst.GetValue("Skonto");
                                // The discount percentage and date are only written when the
                                // discount amount parses as non-zero, so rows without a discount
                                // keep both cells empty. DoMarkierung's SKONTO_NULL test and
                                // ShowSums' date test both read those empty cells.
                                if (MibelixProcs.BetragWert(sSkonto) != 0)
                                {
                                    grd.SetText(i, COL_SKO, rst.GetValue("Skonto"));
                                    grd.SetText(i, COL_SKD, rst.GetValue(COL_SKD));
                                }

                                grd.SetText(i, COL_NTZ, rst.GetValue(COL_NTZ));
                                grd.SetOutlineLevel(i, 1);

                                // Each invoice row carries the data object and, separately, its ID
                                // as plain row data; header rows get neither in this method.
                                _RechnungGridDO = new clsRechnungGridDO();
                                _RechnungGridDO.ID = rst.GetLong("ID");
                                _RechnungGridDO.KontoID = _LastKontoID;
                                _RechnungGridDO.ZahlID = rst.GetLong("ZahlID");
                                _RechnungGridDO.ID = rst.GetLong("ID");
                                _RechnungGridDO.Faellig = rst.GetValue("Faellig");

                                grd.SetRowDataAsObject(i, _RechnungGridDO);
                                grd.SetRowData(i, _RechnungGridDO.ID);
                                // IDs are collected in grid order, in the shape GetSQL takes.
                                RechnungIDs.Add(_RechnungGridDO.ID);
                                i++;
                            }
                            rst.MoveNext();
                        }
                    }
                    // Expanding and binding happen once after the loop, so every row is built
                    // before SetItemSource(false) is called.
                    grd.Expanded = true;
                    grd.SetItemSource(false);
                }
            }

            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "Rechnungen: ZeigeGrid", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
            return bRecTrue;
        }

        /// <summary>
        /// Anzeige der Rechnungen für die Übersicht
        /// </summary>
        /// <param name="grd"></param>
        /// <param name="KontoID"></param>
        public static bool ZeigeDatenUebersicht(MibelixHierarchieGrid grd, int KontoID)
        {
            // Builds a reduced form of the same grid. It first initialises the grid in
            // Start_Rechnungen mode and always selects Status = 0. It fills only the due date,
            // recipient name, purpose, amount and, for discounted invoices, the discount date. It
            // keeps no ID, sum or header-text lists, and returns true once at least one invoice
            // row was written.
            grd.Clear();

            int i = 0;
            int _LastKontoID = -1;
            int AktKonto = 0;
            string KontoKuerzel = "";
            string SQL = "";
            string sSkonto;
            clsRechnungGridDO _RechnungGridDO = new clsRechnungGridDO();
            bool bRecTrue = false;

            try
            {
                grd.Init(MibelixHierarchieGrid.eModus.Start_Rechnungen);
                // Same ordering rule as in ZeigeDaten: only the all-accounts query sorts by
                // KontoID first, which keeps each account's invoices under one header.
                if (KontoID != 0)
                {
                    SQL = "SELECT * FROM Rechnungen R INNER JOIN Zahlungen Z ON R.ZahlID = Z.ID";
                    SQL += " WHERE R.Status = 0";
                    SQL += " AND R.KontoID = " + KontoID.ToString();
                    SQL += " order by R.sKontoDatum, R.Faellig";
                }
                else
                {
                    SQL = "SELECT * FROM Rechnungen R INNER JOIN Zahlungen Z ON R.ZahlID = Z.ID ";
                    SQL += " WHERE R.Status = 0";
                    SQL += " order by R.KontoID , R.sKontoDatum, R.Faellig";
                }
                using (RecordSet rstEmpf = new RecordSet("Select * from Empfänger", User.Db))
                {
                    using (RecordSet rst = new RecordSet(SQL, User.Db))
                    {
                        rst.MoveFirst();
                        MibelixHbciText hbci = new MibelixHbciText();

                        while (!rst.EOF)
                        {
                            AktKonto = rst.GetLong("KontoID");

                            // The same pair of rights as in ZeigeDaten decides whether an invoice
                            // is shown at all.
                            if (!(Mibelix.Banco.Option.BralaLia.Rechte.HasRight(Mibelix.Banco.Option.BralaLia.mibelixRights.RECHNUNG, AktKonto)
                                    && Mibelix.Banco.Option.BralaLia.Rechte.HasRight(Mibelix.Banco.Option.BralaLia.mibelixRights.SEHEN, AktKonto)))
                            {
                                rst.MoveNext();
                                continue;
                            }

                            if (rst.GetLong("ID") > 0)
                            {
                                bRecTrue = true;
                                if (_LastKontoID != AktKonto)
                                {
                                    _LastKontoID = AktKonto;
                                    grd.Rows = i + 1;

                                    if (_LastKontoID == 0)
                                        KontoKuerzel = "keine Zuordnung";
                                    else
                                    {
                                        if (User.Konten.ItemByID(_LastKontoID) != null)
                                        {
                                            KontoKuerzel = User.Konten.ItemByID(_LastKontoID).KontoName;
                                            if (KontoKuerzel == "")
                                                KontoKuerzel = User.Konten.ItemByID(_LastKontoID).KontoNummer;
                                            if (KontoKuerzel == "")
                                                KontoKuerzel = "Rechnungskonto nicht vorhanden";
                                        }
                                        else
                                            KontoKuerzel = "Rechnungskonto nicht vorhanden";
                                    }
                                    // Unlike ZeigeDaten, the header row here gets no background
                                    // colour and adds nothing to any list.
                                    grd.MergeRow(i, KontoKuerzel);
                                    grd.SetOutlineLevel(i, 0);
                                    grd.SetBold(i, true, false);

                                    i++;
                                }

                                grd.Rows = i + 1;

                                grd.SetText(i, COL_DAT, rst.GetValue("Faellig"));

                                rstEmpf.MoveFirst();
                                rstEmpf.Filter("ID = " + rst.GetValue("EmpfID"));

                                grd.SetText(i, COL_EMP, rstEmpf.GetValue("Name"));

                                grd.SetText(i, COL_VWZ, rst.GetValue("Vwz"));
                                grd.SetText(i, COL_BET, rst.GetValue(COL_BET).Trim());

                                sSkonto = rst.GetValue("Skonto");
                                if (MibelixProcs.BetragWert(sSkonto) != 0)
                                {
                                    grd.SetText(i, COL_SKD, rst.GetValue(COL_SKD));
                                }

                                grd.SetOutlineLevel(i, 1);

                                _RechnungGridDO = new clsRechnungGridDO();
                                _RechnungGridDO.ID = rst.GetLong("ID");
                                _RechnungGridDO.KontoID = KontoID;
                                _RechnungGridDO.ZahlID = rst.GetLong("ZahlID");
                                _RechnungGridDO.ID = rst.GetLong("ID");
                                _RechnungGridDO.Faellig = rst.GetValue("Faellig");
                                grd.SetRowDataAsObject(i, _RechnungGridDO);
                                grd.SetRowData(i, _RechnungGridDO.ID);
                                i++;
                            }
                            rst.MoveNext();
                        }
                    }
                    grd.Expanded = true;
                    grd.SetItemSource(false);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "Übersicht Rechnungen: ZeigeGrid", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
            return bRecTrue;
        }

        /// <summary>
        /// ContextMenu der Buttons
        /// </summary>
        /// <param name="btn"></param>
        public static void SetContextMenu(MibelixComboBox btn, RoutedEventHandler MenuClickHandler)
        {
            //Sonderfunktion

            btn.ContextMenu = new ContextMenu();
            // Custom placement hands the popup position to GetSimplePlacement.
            btn.ContextMenu.Placement = PlacementMode.Custom;
            btn.ContextMenu.PlacementTarget = btn;
            btn.ContextMenu.CustomPopupPlacementCallback = SimplePlacementCallback;

            // The menu holds "alle" and "keine" first, then the discount and due-date submenus.
            // Every item carries its REC_ZEIT key in Tag and shares the one click handler, which
            // gets the clicked item as sender.
            MenuItem mi = new MenuItem();
            mi.Header = "alle";
            mi.Tag = REC_ZEIT_ALLE;
            mi.Click += MenuClickHandler;
            btn.ContextMenu.Items.Add(mi);

            mi = new MenuItem();
            mi.Header = "keine";
            mi.Tag = REC_ZEIT_KEINE;
            mi.Click += MenuClickHandler;
            btn.ContextMenu.Items.Add(mi);

            btn.ContextMenu.Items.Add(sKonto(MenuClickHandler));
            btn.ContextMenu.Items.Add(Faellig(MenuClickHandler));

            // The combo box itself gets only the entry "keine", selected at index 0; the choices
            // live in the context menu.
            btn.Items.Add("keine");
            btn.SelectedIndex = 0;
        }
        /// <summary>
        /// Skonto fällig
        /// </summary>
        /// <param name="MenuClickHandler"></param>
        /// <returns></returns>
        private static System.Windows.Controls.MenuItem sKonto(RoutedEventHandler MenuClickHandler)
        {
            //Datumsauswahl hinzufügen
            MenuItem MenuItemBarAbheben = new MenuItem();
            // Datum and Key are parallel arrays walked with the running index iPos. For example,
            // the fourth header "in 1 Tag" is tagged REC_ZEIT_SKONTO1, and the leading "keine"
            // maps to REC_ZEIT_SKONTO_NULL. Both arrays must keep the same length: an extra header
            // would overrun Key, and the empty catch would then return the submenu with only the
            // items added so far.
            MenuItemBarAbheben.Header = "Skonto fällig";

            string[] Datum = { "keine", "überfällig", "heute", "in 1 Tag", "in 2 Tagen", "in 3 Tagen", "in 4 Tagen", "in 5 Tagen", "in 6 Tagen", "in 7 Tagen" };
            int[] Key = { REC_ZEIT_SKONTO_NULL, REC_ZEIT_SKONTO, REC_ZEIT_SKONTOH, REC_ZEIT_SKONTO1, REC_ZEIT_SKONTO2, REC_ZEIT_SKONTO3, REC_ZEIT_SKONTO4, REC_ZEIT_SKONTO5, REC_ZEIT_SKONTO6, REC_ZEIT_SKONTO7 };
            int iPos = 0;
            try
            {
                foreach (string strDatum in Datum)
                {
                    MenuItem MenuItemTag = new MenuItem();
                    MenuItemTag.Header = strDatum;
                    MenuItemTag.Tag = Key[iPos++];
                    MenuItemTag.Click += MenuClickHandler;
                    MenuItemBarAbheben.Items.Add(MenuItemTag);
                }
            }
            catch { }
            return MenuItemBarAbheben;
        }
        /// <summary>
        /// Fälligkeit
        /// </summary>
        /// <param name="MenuClickHandler"></param>
        /// <returns></returns>
        private static System.Windows.Controls.MenuItem Faellig(RoutedEventHandler MenuClickHandler)
        {
            //Datumsauswahl hinzufügen
            MenuItem MenuItemBarAbheben = new MenuItem();
            // Built the same way as the discount submenu, but with nine entries and no "keine":
            // "überfällig" is tagged REC_ZEIT_FAELLIG and "heute" REC_ZEIT_FAELLIGH.
            MenuItemBarAbheben.Header = "Fälligkeit";

            string[] Datum = { "überfällig", "heute", "in 1 Tag", "in 2 Tagen", "in 3 Tagen", "in 4 Tagen", "in 5 Tagen", "in 6 Tagen", "in 7 Tagen" };
            int[] Key = { REC_ZEIT_FAELLIG, REC_ZEIT_FAELLIGH, REC_ZEIT_FAELLIG1, REC_ZEIT_FAELLIG2, REC_ZEIT_FAELLIG3, REC_ZEIT_FAELLIG4, REC_ZEIT_FAELLIG5, REC_ZEIT_FAELLIG6, REC_ZEIT_FAELLIG7 };
            int iPos = 0;
            try
            {
                foreach (string strDatum in Datum)
                {
                    MenuItem MenuItemTag = new MenuItem();
                    MenuItemTag.Header = strDatum;
                    MenuItemTag.Tag = Key[iPos++];
                    MenuItemTag.Click += MenuClickHandler;
                    MenuItemBarAbheben.Items.Add(MenuItemTag);
                }
            }
            catch { }
            return MenuItemBarAbheben;
        }
        #region simple placement callback - to position the popup below a component
        private static CustomPopupPlacementCallback SimplePlacementCallback
        {
            get
            {
                // Each read of this property wraps GetSimplePlacement in a new delegate.
                return new CustomPopupPlacementCallback(GetSimplePlacement);
            }
        }

        private static CustomPopupPlacement[] GetSimplePlacement(Size popupSize, Size targetSize, Point offset)
        {
            try
            {
                // A single candidate at (0,0) with no primary axis puts the popup's top-left
                // corner on the target's top-left corner.
                return new CustomPopupPlacement[]
                    {
                        new CustomPopupPlacement() {
                         Point = new Point(0,0)
                         , PrimaryAxis = PopupPrimaryAxis.None
                        }
                    };
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "Rechnungen - Init", MessageBoxButton.OK, MessageBoxImage.Stop);
                // After the message, null is returned in place of a placement list.
                return null;
            }
        }
        #endregion
        /// <summary>
        /// gewählte Menueintrag markieren
        /// </summary>
        /// <param name="Key"></param>
        /// <param name="grdDaten"></param>
        public static void DoMarkierung(int Key, MibelixHierarchieGrid grdDaten)
        {
            // Both ends of the window start at today's date, at midnight.
            DateTime dDatum1 = DateTime.Today;
            DateTime dDatum2 = DateTime.Today;
            DateTime dFaellig;
            int iFaelligString = 0;
            string sSpalte = "";
            List<int> _List = new List<int>();

            // Any key other than "alle" or "keine" first clears every checkbox, then checks the
            // rows whose date in the chosen column lies between dDatum1 and dDatum2. Keys below
            // REC_ZEIT_FAELLIG use COL_SKD, the others COL_DAT, and the day count is the key's
            // distance from its "heute" key. For example, REC_ZEIT_FAELLIG3 (16) gives |16 - 13| =
            // 3, so due dates from today through today + 3 are checked.
            if (Key == REC_ZEIT_ALLE)
            {
                grdDaten.ToggleCheckbox(true); // Set alle Checkboxen in der Grid auf true
                return;
            }

            if (Key == REC_ZEIT_KEINE)
            {
                grdDaten.ToggleCheckbox(false); // Set alle Checkboxen in der Grid auf false
                return;
            }

            grdDaten.ToggleCheckbox(false); // Setze Checkboxen auf false

            if (Key < REC_ZEIT_FAELLIG)
            {
                if (Key == REC_ZEIT_SKONTO)
                {
                    // The overdue keys move the lower end back 1000 days and set the upper end to
                    // yesterday through -1. For example, REC_ZEIT_SKONTO checks discount dates
                    // from today - 1000 up to yesterday.
                    dDatum1 = dDatum1.AddDays(-1000);
                    iFaelligString = -1;
                }
                else
                    iFaelligString = Math.Abs(Key - REC_ZEIT_SKONTOH);

                sSpalte = COL_SKD;
            }
            else
            {
                // REC_ZEIT_SKONTO_NULL (30) also lands in this branch. It uses COL_DAT only to
                // skip rows without a due date, and its own test further down checks COL_SKO
                // instead of a date window.
                if (Key == REC_ZEIT_FAELLIG)
                {
                    dDatum1 = dDatum1.AddDays(-1000);
                    iFaelligString = -1;
                }
                else
                    iFaelligString = Math.Abs(Key - REC_ZEIT_FAELLIGH);

                sSpalte = COL_DAT;
            }

            // The upper bound is "today plus n days", so an invoice whose date parses to midnight on
            // day n is still inside the window.
            dDatum2 = DateTime.Today.AddDays(iFaelligString);

            for (int i = 0; i < grdDaten.Rows; i++)
            {
                if (grdDaten.GetRowData(i) < 0)
                    continue; //Unterebene -> Konto
                // A row with an empty cell in the chosen column is never checked, whatever the
                // key.
                if (grdDaten.GetText(i, sSpalte) == "")
                    continue;

                // The cell text is parsed even for REC_ZEIT_SKONTO_NULL, where the parsed date is
                // not used.
                dFaellig = MibelixProcs.ConvHbci2Date(grdDaten.GetText(i, sSpalte));
                if (Key == REC_ZEIT_SKONTO_NULL)
                {
                    // A discount cell that is empty or exactly "0" counts as no discount.
                    // ZeigeDaten leaves the cell empty whenever the discount amount is zero.
                    if (grdDaten.GetText(i, COL_SKO) == "" || grdDaten.GetText(i, COL_SKO) == "0")
                        _List.Add(i);
                }
                else
                {
                    if (dFaellig >= dDatum1 && dFaellig <= dDatum2)
                        _List.Add(i); //die gewählte FÄlligkeit
                }
            }
            // SelectRows is only called when at least one row matched; otherwise the checkboxes
            // stay cleared from above.
            if (_List.Count > 0)
                grdDaten.SelectRows(_List);
        }

        /// <summary>
        /// Summen Darstellung 
        /// </summary>
        /// <param name="grdDaten"></param>
        /// <param name="sMerged"></param>
        /// <param name="_Summe"></param>
        public static int ShowSums(MibelixHierarchieGrid grdDaten, ref List<string> sMerged, ref double _Summe)
        {
            // Walks the grid from the last row upward, adding up the checked invoice rows until it
            // reaches their header, then writes that account's total into the header text. It then
            // starts over for the next account above. Header texts come from sMerged starting at
            // its last entry, so the list must end with one entry per header row, as ZeigeDaten
            // leaves it. _Summe receives the total over all accounts, and the return value is the
            // number of checked rows.
            double dSumme = 0;
            double dSkonto = 0;
            double dWertSkonto = 0;
            int iPosMerged = sMerged.Count - 1;
            string sWaehrung = "";
            string sSTR;
            List<int> _List = new List<int>(); //nur die selektierten ermitteln
            // Each row number is looked up in this list with IndexOf, so an invoice row only
            // counts when it is checked.
            _List = grdDaten.CheckedRowNumbers;
            int iHeute = 0;
            // Today and the discount dates are compared as integers parsed from the date texts;
            // text that fails to parse leaves 0.
            int.TryParse(MibelixProcs.TodayHbci(), out iHeute);

            int iSkontoDat = 0; ;
            double dWert = 0;
            double dRabatProzent = 0;
            _Summe = 0;

            for (int i = grdDaten.Rows - 1; i > -1; i--)
            {
                // An outline level below 1 marks a header row, which closes the group collected
                // since the previous header further down.
                if (grdDaten.GetOutlineLevel(i, true) < 1)
                {
                    // Without a sum, the header keeps its plain account text. Otherwise " (", the
                    // formatted sum and currency, an optional " abzg. Skonto" part with its amount
                    // and currency, and ")" are appended.
                    if (dSumme == 0)
                        sSTR = sMerged[iPosMerged];
                    else
                    {
                        sSTR = (dSumme == 0) ? sMerged[iPosMerged] : sMerged[iPosMerged] + " (" + MibelixProcs.FormatBetragOut(dSumme) + " " + sWaehrung;
                        if (dSkonto != 0)
                            sSTR += " abzg. Skonto " + MibelixProcs.FormatBetragOut(dSkonto) + " " + sWaehrung;
                        sSTR += ")";
                    }

                    grdDaten.UpdateMergeText(i, sSTR);
                    iPosMerged--;
                    // Each account's net sum is added to the grand total before dSumme and dSkonto
                    // are reset for the group above.
                    _Summe += dSumme;
                    dSumme = 0;
                    dSkonto = 0;
                }
                else
                {
                    if (_List.IndexOf(i) > -1)
                    {
                        // An empty or unparsable discount date parses to 0, which is below today,
                        // so rows without a discount add their full amount.
                        int.TryParse(grdDaten.GetText(i, COL_SKD), out iSkontoDat);
                        if (iSkontoDat < iHeute)
                        {
                            dSumme += MibelixProcs.BetragWert(grdDaten.GetText(i, COL_BET));
                        }
                        else
                        {
                            dWert = 0;
                            dWert = MibelixProcs.BetragWert(grdDaten.GetText(i, COL_BET));
                            dRabatProzent = MibelixProcs.BetragWert(grdDaten.GetText(i, COL_SKO));
                            // dWert - dWert * (100 - p) / 100 equals dWert * p / 100, the discount
                            // amount. For 200 at 2 % it gives 200 - 196 = 4, so 196 goes into
                            // dSumme and 4 into dSkonto. A discount date of today or later still
                            // earns the discount.
                            dWertSkonto = dWert - dWert * (100 - dRabatProzent) / 100;

                            dWert -= dWertSkonto;
                            dSumme += dWert;
                            dSkonto += dWertSkonto;
                        }
                        // The currency shown for a group is the one of the last checked row read,
                        // which, walking upward, is the topmost checked row of that account.
                        sWaehrung = grdDaten.GetText(i, COL_WAH);
                    }
                }
            }
            return _List.Count;
        }


        /// <summary>
        /// Prüft alle Konten die auf das Verechnungskonto verweisen
        /// </summary>
        public static void VerechnungKontoSaldoAktualisieren(int ID)
        {
            // Recomputes the balance of every account of KontoTyp 32 from the invoices with Status
            // 0. Per KontoID, Typ 1 amounts are subtracted, Typ 2 amounts are added, and other Typ
            // values are ignored. For example, Typ 1 with 100 and Typ 2 with 30 on one account
            // give -70. An ID below 1 returns at once.
            if (ID < 1)
                return;
            try
            {
                List<int> _KontenListe = new List<int>();
                List<double> _SaldoListe = new List<double>();
                double _Saldo = 0;
                int _LastKonto = -1;

                using (RecordSet rst = new RecordSet("SELECT * FROM Rechnungen R INNER JOIN Zahlungen Z ON R.ZahlID = Z.ID WHERE R.Status = 0 order by R.KontoID", User.Db))
                {
                    rst.MoveFirst();
                    while (!rst.EOF)
                    {
                        // The query is ordered by KontoID, so each account forms one run. When the
                        // run changes, the previous sum is stored, which keeps _SaldoListe one
                        // entry behind _KontenListe until the end.
                        if (_LastKonto != rst.GetLong("KontoID"))
                        {
                            if (_LastKonto > -1)
                            {
                                _SaldoListe.Add(_Saldo);
                                _Saldo = 0;
                            }
                            _LastKonto = rst.GetLong("KontoID");
                            _KontenListe.Add(_LastKonto);
                        }

                        switch (rst.GetLong("Typ"))
                        {
                            case 1: _Saldo -= MibelixProcs.BetragWert(rst.GetValue(COL_BET)); break;
                            case 2: _Saldo += MibelixProcs.BetragWert(rst.GetValue(COL_BET)); break;
                        }
                        rst.MoveNext();
                    }
                }
                // Stores the sum of the last run; with no invoices both lists stay empty and their
                // counts already match.
                if (_KontenListe.Count != _SaldoListe.Count)
                    _SaldoListe.Add(_Saldo);

                //jetzt die Konten aktualisieren
                using (RecordSet rstkto = new RecordSet("select * from Konten where KontoTyp = 32", User.Db))
                {
                    //alle abräumen
                    rstkto.MoveFirst();
                    while (!rstkto.EOF)
                    {
                        // Every account of type 32 is zeroed and dated today first, so one that no
                        // longer has invoices ends at "0,00" instead of its old balance.
                        rstkto.SetValue("Saldo", "0,00");
                        rstkto.SetValue("SaldoDatum", MibelixProcs.TodayHbci());
                        rstkto.MoveNext();
                    }
                    rstkto.Update();

                    //die Neuen
                    for (int i = 0; i < _KontenListe.Count; i++)
                    {
                        // Each collected account ID is searched from the start of the recordset;
                        // an ID without a matching row of type 32 is passed over.
                        rstkto.MoveFirst();
                        while (!rstkto.EOF)
                        {
                            if (rstkto.GetLong("ID") == _KontenListe[i])
                            {
                                rstkto.SetValue("Saldo", MibelixProcs.Betrag2String(_SaldoListe[i]));
                                break;
                            }
                            rstkto.MoveNext();
                        }
                    }
                    rstkto.Update();

                    // The account list and the overview page are refreshed only after both Update
                    // calls.
                    User.FillKonten();

                    clsPages.Refresh(BralaLia.mibelixPages.UEBERSICHT);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "VerechnungKontoSaldoAktualisieren", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        /// <summary>
        /// alle Verechnungskonten in eine Liste pflanzen
        /// </summary>
        public static List<int> AnzahlVerechnungsKonten()
        {
            // Returns the IDs of all accounts of KontoTyp 32 in recordset order, or an empty list
            // when there are none.
            List<int> _KontenListe = new List<int>();
            using (RecordSet rstkto = new RecordSet("select ID from Konten where KontoTyp = 32", User.Db))
            {
                //die Neuen
                rstkto.MoveFirst();
                while (!rstkto.EOF)
                {
                    _KontenListe.Add(rstkto.GetLong("ID"));
                    rstkto.MoveNext();
                }
            }
            return _KontenListe;
        }

        /// <summary>
        /// Update der Rechnungen (Import)
        /// </summary>
        /// <param name="ID"></param>
        public static bool UpdateRechnung(int ID)
        {
            // Moves a recurring invoice to its next date. From the payment row's first date,
            // interval and NextTermin it computes the next due date, writes it to the invoice's
            // Faellig and the payment's NextTermin, and shifts a set discount date by the old gap.
            // Returns true after writing. Returns false when the invoice is missing, Turnus is 0,
            // the date check fails, the result is MinValue, or the date passes a set Letztmals.
            int _Diff = -1;
            bool _RecTrue = false;
            try
            {
                string SQL = "select * from Rechnungen, Zahlungen where Rechnungen.ZahlID = Zahlungen.ID and   Rechnungen.ID = " + ID.ToString();
                // The same recordset object is reopened below for the invoice table and then the
                // payment table, so it is closed by hand before each Open and on the return paths.
                RecordSet rst = new RecordSet(SQL, User.Db);
                rst.MoveFirst();

                if (!rst.EOF)
                {
                    int _Turnus = rst.GetLong("Turnus"); //Intervall
                    if (_Turnus != 0)
                    {
                        DateTime _NextTermin = MibelixProcs.ConvHbci2Date(rst.GetValue("NextTermin"));
                        DateTime _Erstmals = MibelixProcs.ConvHbci2Date(rst.GetValue("Erstmals"));
                        // Without a Letztmals value the end bound is DateTime.MaxValue, so no
                        // computed date passes it.
                        DateTime _Letztmals = DateTime.MaxValue;

                        if (!string.IsNullOrEmpty(rst.GetValue("Letztmals")))
                            _Letztmals = MibelixProcs.ConvHbci2Date(rst.GetValue("Letztmals"));

                        /// berechne den nächsten Termin
                        DateTime _Faellig = clsSammel.GetNextTermin(_Erstmals, _Turnus, _NextTermin, false);
                        // bDateOK is a static of clsSammel read directly after GetNextTermin; keep
                        // the two calls next to each other.
                        if (clsSammel.bDateOK) // das Datum war OK
                        {
                            if (_Faellig > _Letztmals) //ausserhalb vom Letztmals = keine Ausgabe
                                if (rst.GetValue("Letztmals") != "")
                                {
                                    rst.Close();
                                    return false;
                                }

                            // If the computed date does not lie after NextTermin, GetNextTermin2
                            // is asked again from one day after NextTermin, with Letztmals as the
                            // bound. A result of DateTime.MinValue then skips every write, and
                            // false is returned.
                            if (_Faellig > _NextTermin)
                            {
                                // noop
                            }
                            else //wenn gleich NextTermin, dann das Späteste suchen
                                _Faellig = clsSammel.GetNextTermin2(_Erstmals, _NextTermin.AddDays(1), _Letztmals, _Turnus);

                            if (_Faellig != DateTime.MinValue)
                            {
                                //jetzt die Differenz neu setzen
                                DateTime _SkontoDat = MibelixProcs.ConvHbci2Date(rst.GetValue("SkontoDatum"));
                                int ZahlID = rst.GetLong("ZahlID");
                                // The gap between discount date and due date stays the same.
                                // Example: due on the 30th, discount on the 20th gives _Diff =
                                // -10, so the new discount date lies 10 days before the new
                                // due date.
                                if (rst.GetValue("SkontoDatum") != "")
                                {
                                    _Diff = clsBudget.DateDiff("d", MibelixProcs.ConvHbci2Date(rst.GetValue("Faellig")), _SkontoDat);
                                    _SkontoDat = _Faellig.AddDays(_Diff);
                                }
                                rst.Close();

                                // ZahlID was read from the joined row before it was closed,
                                // because only the invoice table is open from here on.
                                rst.Open("select * from Rechnungen where ID = " + ID.ToString(), User.Db);

                                rst.MoveFirst();
                                if (!rst.EOF)
                                {
                                    // Only an invoice that already has a discount date gets the
                                    // shifted one.
                                    if (rst.GetValue("SkontoDatum") != "")
                                        rst.SetValue("SkontoDatum", MibelixProcs.ConvDate2Hbci(_SkontoDat));
                                    rst.SetValue("Faellig", MibelixProcs.ConvDate2Hbci(_Faellig));
                                    rst.Update();
                                }
                                rst.Close();

                                rst.Open("select * from Zahlungen where ID = " + ZahlID.ToString(), User.Db);

                                rst.MoveFirst();
                                if (!rst.EOF)
                                {
                                    rst.SetValue("NextTermin", MibelixProcs.ConvDate2Hbci(_Faellig));
                                    rst.Update();
                                }
                                _RecTrue = true;
                            }
                        }
                    }
                }
                else
                    _RecTrue = false;

                rst.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "Update Rechnung", MessageBoxButton.OK, MessageBoxImage.Stop);
                // This path returns true, while the other paths that write nothing return false.
                return true;
            }
            return _RecTrue;
        }

        /// <summary>
        /// Counts the invoices with Status 0 on accounts holding both the SEHEN and RECHNUNG rights
        /// into due and overdue groups, separately for discount and payment. It shows
        /// frmRechnungFaellig with those counts when any invoice was counted. Returns the dialog's
        /// result, or false when no invoice was counted or User.Db is null.
        /// </summary>
        public static bool CheckFaelligeRechnungen()
        {
            bool zeige = false;
            int niAKonto = 0; ;
            try
            {
                int _FaelligTage = 1;
                clsFaelligeRechung _Rechnungen = new clsFaelligeRechung();
                // Dates are compared as integers of the date text. With today's value T, "due"
                // means below T + 1 and above T - 1, which for integers is only T itself, and
                // "overdue" means at most T - 1, that is, before today. A larger _FaelligTage
                // would stretch the due window past T.
                int _Faellig = MibelixProcs.StringToInt(MibelixProcs.TodayHbci()) + _FaelligTage;
                int _UeberFaellig = MibelixProcs.StringToInt(MibelixProcs.TodayHbci()) - 1;
                int _iSkonto = 0, _iFaellig = 0;

                Log.Add($"CheckFaelligeRechnungen: Datum fällig = {_Faellig}: Datum überfällig = {_UeberFaellig}");

                string sSQL = "SELECT * FROM Rechnungen ";
                sSQL += "WHERE Status = 0 ";
                Log.Add($"CheckFaelligeRechnungen: SQL = {sSQL}");

                // A missing database returns false before any recordset is created.
                if (Mibelix.Banco.Exe.User.Db == null)
                {
                    Log.Add("CheckFaelligeRechnungen: User.Db = Null");
                    return false;
                }
                using (RecordSet rst = new RecordSet(sSQL, Mibelix.Banco.Exe.User.Db))
                {
                    if (rst == null)
                    {
                        Log.Add("CheckFaelligeRechnungen: RecordSet = Null");
                        return false;
                    }
                    Log.Add("CheckFaelligeRechnungen: RecordSet = " + rst.RecordCount.ToString() + " Einträge");
                    rst.MoveFirst();
                    while (!rst.EOF)
                    {
                        niAKonto = rst.GetLong("KontoID");
                        Log.Add("CheckFaelligeRechnungen: KontoID = " + niAKonto.ToString());
                        if (Mibelix.Banco.Option.BralaLia.Rechte.HasRight(Mibelix.Banco.Option.BralaLia.mibelixRights.SEHEN, niAKonto)
                         && Mibelix.Banco.Option.BralaLia.Rechte.HasRight(Mibelix.Banco.Option.BralaLia.mibelixRights.RECHNUNG, niAKonto))
                        {
                            Log.Add("CheckFaelligeRechnungen: HasRight");
                            _iSkonto = MibelixProcs.StringToInt(rst.GetValue("SkontoDatum"));
                            _iFaellig = MibelixProcs.StringToInt(rst.GetValue("Faellig"));

                            if (User.Konten.ItemByID(niAKonto) != null)
                                Log.Add("CheckFaelligeRechnungen: sKontodatum = " + _iSkonto.ToString() + ": Fälligkeit = " + _iFaellig.ToString() + ": Konto = " + User.Konten.ItemByID(niAKonto).KontoName);
                            else
                                Log.Add("CheckFaelligeRechnungen: sKontodatum = " + _iSkonto.ToString() + ": Fälligkeit = " + _iFaellig.ToString() + ": Konto = null ");

                            // Invoices with a non-zero discount go through five ordered cases, and
                            // the first one that matches counts the invoice once. A discount today
                            // with the invoice due later (1) or today (2) counts SKonto_F, and a
                            // discount before today with the invoice due later counts SKonto_UF
                            // (3). Otherwise an invoice due today counts Rechnung_F (4) and one
                            // due before today Rechnung_UF (5). For example, discount date T - 2
                            // with due date T fails cases 1 to 3 and counts under case 4.
                            if (MibelixProcs.BetragWert(rst.GetValue("Skonto")) != 0)
                            {
                                if (_iSkonto < _Faellig && _iSkonto > _UeberFaellig && _iFaellig >= _Faellig)
                                {
                                    _Rechnungen.SKonto_F++;
                                    zeige = true;
                                    Log.Add("CheckFaelligeRechnungen: 1: Skonto fällig, Rechnung nicht fällig ");
                                }
                                else if (_iSkonto < _Faellig && _iSkonto > _UeberFaellig && _iFaellig < _Faellig && _iFaellig > _UeberFaellig)
                                {
                                    _Rechnungen.SKonto_F++;
                                    zeige = true;
                                    Log.Add("CheckFaelligeRechnungen: 2: Skonto fällig, Rechnung fällig ");
                                }
                                else if (_iSkonto <= _UeberFaellig && _iFaellig >= _Faellig)
                                {
                                    _Rechnungen.SKonto_UF++;
                                    zeige = true;
                                    Log.Add("CheckFaelligeRechnungen: 3: Skonto überfällig, Rechnung nicht fällig");
                                }
                                else if (_iFaellig < _Faellig && _iFaellig > _UeberFaellig)
                                {
                                    _Rechnungen.Rechnung_F++;
                                    zeige = true;
                                    Log.Add("CheckFaelligeRechnungen: 4: Skonto überfällig, Rechnung fällig ");
                                }
                                else if (_iFaellig <= _UeberFaellig)
                                {
                                    _Rechnungen.Rechnung_UF++;
                                    zeige = true;
                                    Log.Add("CheckFaelligeRechnungen: 5: Skonto überfällig, Rechnung überfällig ");
                                }
                                else
                                    Log.Add("CheckFaelligeRechnungen: mit Skonto : keine Fälligkeit ");
                            }
                            else
                            {
                                // Without a discount only the invoice date matters: today gives
                                // Rechnung_F, before today gives Rechnung_UF, and later dates
                                // count nowhere.
                                if (_iFaellig < _Faellig && _iFaellig > _UeberFaellig)
                                {
                                    _Rechnungen.Rechnung_F++;
                                    zeige = true;
                                    Log.Add("CheckFaelligeRechnungen: 6: Rechnung fällig, kein Skonto");
                                }
                                else if (_iFaellig <= _UeberFaellig)
                                {
                                    _Rechnungen.Rechnung_UF++;
                                    zeige = true;
                                    Log.Add("CheckFaelligeRechnungen: 7: Rechnung überfällig, kein Skonto ");
                                }
                                else
                                    Log.Add("CheckFaelligeRechnungen: ohne Skonto : keine Fälligkeit ");
                            }
                        }
                        rst.MoveNext();
                    }
                }
                if (zeige)
                {
                    Log.Add("CheckFaelligeRechnungen: Zeige Meldungen");
                    // The dialog receives the counters, and its DialogResult becomes the return
                    // value.
                    frmRechnungFaellig _frm = new frmRechnungFaellig(_Rechnungen);
                    _frm.ShowDialog();
                    zeige = _frm.DialogResult.Value;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and shown, and zeige keeps whatever value it had reached.
                Log.Add("CheckFaelligeRechnungen: \r\n" + ex.ToString());
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "CheckFälligeRechnungen", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
            return zeige;
        }
    }
}
