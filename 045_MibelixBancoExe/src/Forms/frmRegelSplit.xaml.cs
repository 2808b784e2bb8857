/*
 * Lets the user pick a Giro account they may read and write, lists that account's bookings whose
 * EditStatus is not 0, and shows the split details of a chosen booking in a second grid. The
 * constructor preselects the account and remembers a booking ID. ZeigeDaten fills the booking grid
 * and records the row of that booking. When the grid reports it has loaded, grdDaten_GridLoaded
 * selects that row and calls the click handler. The click handler reloads the booking by ID,
 * updates mBuchungsID and mKontoID, and fills the details grid. After OK, the caller reads the
 * final selection from KontoID and BuchungsID.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;
using System.Windows;


namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaktionslogik für frmRegelSplit.xaml
    /// </summary>
    public partial class frmRegelSplit : MibelixFormBase
    {
        /// <summary>
        /// Grid column keys for the booking grid. COL_KAT, COL_NAM and COL_BET double as database
        /// field names, while the other three are filled from Buchungsdatum, Vwz and SaldoNach in
        /// ZeigeDaten.
        /// </summary>
        private const string COL_BCH = "Buchung";
        private const string COL_KAT = "Kategorie";
        private const string COL_NAM = "Name";
        private const string COL_VWZ = "Verwendungszweck";
        private const string COL_BET = "Betrag";
        private const string COL_SAL = "Saldo";

        /// <summary>
        /// Account filter for the query. A value of 0 or less drops the KontoID condition, so
        /// bookings of all accounts are listed.
        /// </summary>
        private int mKontoID = 0;
        private string mBuchungsID = "";
        /// <summary>
        /// Grid row of the preselected booking, -1 until one is found. ZeigeDaten sets it and
        /// grdDaten_GridLoaded consumes it.
        /// </summary>
        private int mBuchRow = -1;
        /// <summary>
        /// Stays false until the window has loaded, so the combo selection made in the constructor
        /// does not start a query.
        /// </summary>
        private bool mbLoaded = false;

        /// <summary>
        /// Konstruktor
        /// </summary>
        public frmRegelSplit()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Konstruktor mit KontoID und BuchungsID, die im Grid als Buchungszeile angezeigt werden soll.
        /// </summary>
        /// <param name="KontoID">Vorabbelegung Konto</param>
        /// <param name="BuchungsID">Vorabbelegung BuchungsID</param>
        /// <param name="wOwner">Owner Fenster</param>
        public frmRegelSplit(int KontoID, string BuchungsID, Window wOwner)
        {
            InitializeComponent();
            splitums.Init(spDock, spHeader);
            mBuchungsID = BuchungsID;
            Owner = wOwner;
            Background = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.colTitle);
            tbUnten.Background = Background;

            tbUnten.Add("OK", "ok");
            tbUnten.Add("Abbrechen", "cancel");

            // Fills the combo with Giro accounts the user may read and write. The loop below
            // preselects the one matching KontoID and leaves no selection if none matches.
            User.Konten.Anzeige( cboKonto, false, mibelixKontoTyp.Giro, BralaLia.mibelixRights.Read | BralaLia.mibelixRights.Write);
            mKontoID = KontoID;

            foreach (KontoDaten k in cboKonto.Items)
            {
                if (k.KontoID == mKontoID)
                {
                    cboKonto.SelectedItem = k;
                    break;
                }
            }

            grdDetails.Init(MibelixGridBase.eModus.Split_Ums);
        }

        public int KontoID  { get => mKontoID; }
        public string BuchungsID { get => mBuchungsID; }

        private void MibelixFormBase_Loaded(object sender, RoutedEventArgs e)
        {
            // Takes the account from the combo when one is selected; otherwise the KontoID passed
            // to the constructor stays in effect.
            if(cboKonto.SelectedIndex > -1)
            {
                KontoDaten k = cboKonto.SelectedItem as KontoDaten;
                mKontoID = k.KontoID;
            }
            // The query runs before the flag is set, so selection changes made while loading are
            // ignored.
            ZeigeDaten();
            mbLoaded = true;
        }

        private void cboKonto_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (!mbLoaded) return;
            KontoDaten k = cboKonto.SelectedItem as KontoDaten;
            mKontoID = k.KontoID;
            ZeigeDaten();
        }

        private void ZeigeDaten()
        {
            string sql = "SELECT * FROM Umsätze WHERE ";
            // Example: KontoID 5 gives "SELECT * FROM Umsätze WHERE KontoID = 5 AND EditStatus <>
            // 0 order by BuchungsID".
            if (mKontoID > 0) sql += "KontoID = " + mKontoID.ToString() + " AND ";
            sql += "EditStatus <> 0 order by BuchungsID";

            // The search for the preselected booking runs only when a BuchungsID was given, and
            // stops after its first match.
            bool bAktive = !string.IsNullOrEmpty(mBuchungsID);

            using (RecordSet rs = new RecordSet(sql, User.Db))
            {
                grdDaten.Init(MibelixGridBase.eModus.Splitbuchung);
                rs.MoveFirst();
                int row = 0;
                while (!rs.EOF)
                {
                    // The grid is sized to the full record count before the rows are written. With
                    // no records the loop never runs and no rows are set.
                    grdDaten.Rows = rs.RecordCount;
                    grdDaten.SetText(row, COL_BCH, rs.GetValue("Buchungsdatum"));
                    grdDaten.SetText(row, COL_KAT, rs.GetValue(COL_KAT));
                    grdDaten.SetText(row, COL_NAM, rs.GetValue(COL_NAM));
                    grdDaten.SetText(row, COL_VWZ, rs.GetValue("Vwz"));
                    grdDaten.SetText(row, COL_BET, rs.GetValue(COL_BET));
                    grdDaten.SetText(row, COL_SAL, rs.GetValue("SaldoNach"));
                    // The record's ID is kept as row data, which grdDaten_GridLoaded reads back to
                    // load the details.
                    grdDaten.SetRowData(row, rs.GetLong("ID"));
                    if (bAktive)
                    {
                        // Example: if the third record carries the wanted BuchungsID, mBuchRow
                        // becomes 2.
                        if (mBuchungsID == rs.GetValue("BuchungsID"))
                        {
                            bAktive = false;
                            mBuchRow = row;
                        }
                    }

                    row++;
                    rs.MoveNext();
                }
                grdDaten.SetItemSource();
            }
        }

        #region Toolbar 
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    // Only OK sets DialogResult; Cancel just closes. This lets the caller tell the
                    // two apart before reading KontoID and BuchungsID.
                    DialogResult = true;
                    break;
                case "cancel":
                    break;
            }
            Close();
        }
        #endregion
        #region Grid
        private void grdDaten_GridClicked(int Row, int ID)
        {
            // Reloads the clicked booking by its ID. KontoID and BuchungsID then reflect this
            // booking, which can belong to another account when no account filter was applied.
            using (RecordSet rs = new RecordSet("Select * from umsätze where ID = " + ID.ToString(), User.Db))
            {
                rs.MoveFirst();
                if (!rs.EOF)
                {
                    mBuchungsID = rs.GetValue("BuchungsID");
                    mKontoID = rs.GetLong("KontoID");
                    // Fills the details grid from the current record of rs.
                    clsUms.zeigeSplitBuchung( grdDetails, rs);
                }
            }
        }

        /// <summary>
        /// Menüzeile wurde angeklickt
        /// </summary>
        /// <param name="ItemKey">Header oder Tabelle</param>
        /// <param name="MenuKey">angeklicke Funktion</param>
        private void splitums_MenuClick(string ItemKey, string MenuKey)
        {
            if (MenuKey == "tabanpassen")
            {
                // "header" addresses the upper booking grid; any other item key addresses the
                // details grid.
                if (ItemKey == "header")          // Tabelle Extras
                {
                    grdDaten.ZeigeOptions();
                }
                else
                {
                    grdDetails.ZeigeOptions();
                }
            }

            if (MenuKey == "tabsuche")
            {
                if (ItemKey == "header") grdDaten.Search();
                else grdDetails.Search();
            }

        }

        private void grdDaten_GridLoaded()
        {
            // Once the grid has its rows, the preselected booking is highlighted and its details
            // are loaded as if it had been clicked.
            if (mBuchRow > -1)
            {
                grdDaten.Row = mBuchRow;
                int ID = grdDaten.GetRowData(mBuchRow);
                grdDaten_GridClicked(mBuchRow, ID);
            }
        }
        #endregion

    }
}
