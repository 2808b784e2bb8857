/*
 * A dialog that lists the accounts whose KontoFlags bit 0 is clear, each with a group combo box,
 * and writes group changes to the database on OK. Picking a group changes the KontoDaten object at
 * once and queues an UPDATE statement; OK runs the queue in order, while cancel closes without
 * running it. The groups button opens the group editor and rebuilds the rows when it reports
 * changes. The check box enables the grid, and its state is stored in BralaLia.Flag on any button
 * click.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Db;

namespace Mibelix.Banco.Grids
{
    /// <summary>
    /// Interaction logic for frmKontoGruppe.xaml
    /// </summary>
    public partial class frmKontoGruppe : Window
    {
        #region Private Properties
        private Connection mDb = null;
        private CallbackDelegate mCallback;

        private MibelixDataGrid grdKonten = new MibelixDataGrid();

        /// <summary>
        /// Fill replaces this reference with a sorted copy, so the caller's list order is kept, but
        /// the items are the same objects and Gruppe changes reach the caller.
        /// </summary>
        private List<KontoDaten> mKontoliste;
        /// <summary>
        /// One statement per combo change; several changes to one account queue several statements
        /// that run in order, so the last one wins.
        /// </summary>
        private List<string> lstSQL = new List<string>();

        /// <summary>
        /// Stays false until Fill has populated the grid, so selection events raised during the
        /// initial fill queue nothing.
        /// </summary>
        private bool mbLoaded = false;
        #endregion

        public delegate void CallbackDelegate();

        public frmKontoGruppe(List<KontoDaten> Kontoliste, Connection Db)
        {
            InitializeComponent();
            this.mKontoliste = Kontoliste;
            this.mDb = Db;
            Init();
        }

        public frmKontoGruppe(List<KontoDaten> Kontoliste, Connection Db, CallbackDelegate callback)
        {
            InitializeComponent();
            this.mKontoliste = Kontoliste;
            this.mDb = Db;
            this.mCallback = callback;
            Init();
        }

        private void Init()
        {
            this.Owner = Global.Owner;

            grdKonten.Margin = new Thickness(5, 30, 5, 40);
            grdKonten.CBBaseSelectionChanged += new MibelixGridBase.ComboBoxSelectionChangedEventHandler(grdKonten_CBSelectionChanged);
            grdKonten.RowVirtualization = false;
            grd.Children.Add(grdKonten);

            tbUnten.Add("_OK", "ok");
            tbUnten.Add("_Gruppen", "gruppen", "kategorien");
            tbUnten.Add("A_bbrechen", "cancel");

            chkGruppieren.IsChecked = BralaLia.Flag.KontenGruppieren;
            chkGruppieren.IsEnabled = BralaLia.IsAllowed(BralaLia.mibelixFunctions.KontoGruppen);
            grdKonten.Init(MibelixGridBase.eModus.Konto_Gruppen);
            // The grid can be edited only while grouping is switched on.
            grdKonten.IsEnabled = chkGruppieren.IsChecked.Value;

            this.Background = BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.clsUmsatz_Tag);

            Fill();
        }

        #region private Methoden
        private void Fill()
        {
            int Row = 0;

            // Sorting by Gruppe ascending puts accounts of the same group next to each other.
            mKontoliste = mKontoliste.OrderBy(si => si.Gruppe).ToList();

            KontoGruppen.Fill(mDb, true);
            CBItem[] Grps = new CBItem[KontoGruppen.Gruppen.Count];

            CBItem itmGroup;
            int i = 0;
            grdKonten.Clear();
            foreach (Controls.clsGruppe gr in KontoGruppen.Gruppen)
            {
                // A group without a name is shown by its number, e.g. Nr 3 appears as "3".
                if (string.IsNullOrEmpty(gr.Name))
                    itmGroup = new CBItem(gr.Nr, gr.Nr.ToString());
                else
                    itmGroup = new CBItem(gr.Nr, gr.Name);

                Grps.SetValue(itmGroup, i++);
            }
            foreach (KontoDaten konto in mKontoliste)
            {
                // Accounts with bit 0 set are skipped, e.g. flags 5 is skipped and flags 4 is
                // listed.
                if ((konto.KontoFlags & 1) == 0)
                {
                    grdKonten.Rows += 1;
                    grdKonten.SetCBItems(Row, 0, Grps, konto.Gruppe);
                    grdKonten.SetText(Row, 1, konto.KontoName);
                    grdKonten.SetText(Row, 2, konto.KontoNummer);
                    // The KontoID kept as row data lets the selection handler find the account
                    // again.
                    grdKonten.SetRowData(Row, konto.KontoID);
                    Row++;
                }
            }

            grdKonten.SetItemSource(false);
            mbLoaded = true;
        }
        #endregion

        #region Control-Events
        private void grdKonten_CBSelectionChanged(int row, int col, int ID)
        {
            if (!mbLoaded)
                return;

            // The account's ID is looked up from the grid row.
            int nKontoID = grdKonten.GetRowData(row);

            foreach (KontoDaten konto in mKontoliste)
            {
                if (konto.KontoID == nKontoID)
                {
                    konto.Gruppe = ID;
                    lstSQL.Add("Update Konten set Gruppe = " + ID.ToString() + " where ID = " + nKontoID.ToString());
                    break;
                }
            }
        }

        private void tbUnten_Click(string key)
        {
            // Stored for every key, including cancel.
            BralaLia.Flag.KontenGruppieren = chkGruppieren.IsChecked.Value;
            switch (key)
            {
                case "ok":
                    try
                    {
                        // Statements run one by one; the first one that throws ends the loop,
                        // skips DialogResult and shows the error, and the window still closes.
                        foreach (string sql in lstSQL)
                        {
                            mDb.Execute(sql);
                        }
                        DialogResult = true;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Ein Fehler ist aufgetreten!\r\n" + ex.ToString(), "Kontengruppe speichern", MessageBoxButton.OK, MessageBoxImage.Stop);
                    }
                    this.Close();
                    break;
                case "gruppen":
                    Gruppen();
                    break;
                // Queued statements are discarded, but Gruppe values already changed on the
                // KontoDaten objects remain.
                case "cancel":
                    this.Close();
                    break;
            }
        }

        private void Gruppen()
        {
            frmGruppen f = new frmGruppen(1, mDb);
            f.WinOwner = this;
            f.ShowDialog();
            if (f.IsChanged)
            {
                // Group names may have changed, so the grid mode is reset and the rows are rebuilt
                // with new combo items.
                KontoGruppen.Fill(mDb, true);
                grdKonten.Modus = MibelixGridBase.eModus.Konto_Gruppen;
                Fill();
            }
        }

        private void chkGruppieren_Click(object sender, RoutedEventArgs e)
        {
            // Only toggles editing; the flag itself is saved in tbUnten_Click.
            grdKonten.IsEnabled = chkGruppieren.IsChecked.Value;
        }
        #endregion
    }
}
