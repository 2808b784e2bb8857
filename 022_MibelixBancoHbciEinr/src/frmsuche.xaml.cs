/*
 * Dialog for looking up a bank sort code and institution name from a search term. Each change of
 * the search text or of the search-field combo box reruns the search once the term has at least
 * three characters. The search asks the online bank-info service first and falls back to a prefix
 * query on the local banken8 table when that fails. The list view is rebound to whichever source
 * answered, so its rows are either service response objects or DataRowViews. A double-click or OK
 * copies the chosen row into Blz and Institut and sets Result, which the caller reads after
 * ShowDialog returns.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Mibelix.Banco.Db;
using System.Collections.Generic;
using Mibelix.Banco.Procs;
using System.Data;

namespace Mibelix.Banco.Hbci.Einr
{
    /// <summary>
    /// Interaction logic for frmSuche.xaml
    /// </summary>
    public partial class frmSuche : Window
    {
        bool mbResult = false;
        /// <summary>
        /// Bank database connection handed in by the caller; this dialog only queries it and does
        /// not close it. When it is null, the local search returns without doing anything.
        /// </summary>
        Connection mDbBlz = null;
        /// <summary>
        /// Recordset behind the list view after a local search, kept so it can be closed before the
        /// next query replaces it.
        /// </summary>
        RecordSet rsSuche = null;

        public frmSuche(Connection dbBlz)
        {
            InitializeComponent();
            mDbBlz = dbBlz;
        }

        /// <summary>
        /// True only when a row was accepted; Blz and Institut hold usable values only in that
        /// case.
        /// </summary>
        public bool Result
        {
            get { return this.mbResult; }
        }

        public string Blz;
        public string Institut;

        /// <summary>
        /// Handles both kinds of row the list can hold: service response objects after an online
        /// search and DataRowView after a local one. The dialog closes only if the selected item is
        /// one of these.
        /// </summary>
        private void lvSuche_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (lvSuche.SelectedItem != null)
            {
                de.syrinor.services.BankinfoResponseObject res = lvSuche.SelectedItem as de.syrinor.services.BankinfoResponseObject;
                if (res != null)
                {
                    this.Blz = res.blz;
                    this.Institut = res.bezeichnung;
                    this.mbResult = true;
                    this.Close();
                }
                else
                {
                    DataRowView row = lvSuche.SelectedItem as DataRowView;
                    if (row != null)
                    {
                        this.Blz = row["BLZ"].ToString();
                        this.Institut = row["Bezeichnung"].ToString();
                        this.mbResult = true;
                        this.Close();
                    }
                }
            }
        }

        private void txtSuche_TextChanged(object sender, TextChangedEventArgs e)
        {
            Suche();
        }

        /// <summary>
        /// Unlike a double-click, OK always closes the dialog; with no usable selection Result
        /// stays false, so the caller sees the same outcome as a cancel.
        /// </summary>
        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            if (lvSuche.SelectedItem != null)
            {
                de.syrinor.services.BankinfoResponseObject res = lvSuche.SelectedItem as de.syrinor.services.BankinfoResponseObject;
                if (res != null)
                {
                    this.Blz = res.blz;
                    this.Institut = res.bezeichnung;
                    this.mbResult = true;
                }
                else
                {
                    DataRowView row = lvSuche.SelectedItem as DataRowView;
                    if (row != null)
                    {
                        this.Blz = row["BLZ"].ToString();
                        this.Institut = row["Bezeichnung"].ToString();
                        this.mbResult = true;
                    }
                }
            }
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtSuche.Focus();
        }

        private void cboSucheIn_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Suche();
        }

        private void Suche()
        {
            // Terms of one or two characters are ignored, so "12" leaves the previous list
            // unchanged while "123" starts a search.
            if (txtSuche.Text.Length > 2)
            {
                // The local table is queried only when the online search reports failure.
                if (SucheOnline() == false)
                {
                    SucheLokal();
                }
            }
        }

        /// <summary>
        /// Sucht die Bankinfos online an Hand eines Suchbegriffs.
        /// </summary>
        private bool SucheOnline()
        {
            string s = "YOUR-BANKINFO-SERVICE-KEY";
            de.syrinor.services.Searchmode mode;
            // Maps the combo index to the service search mode: 0 searches all fields, 1 the sort
            // code, 2 the name, and every other index the place.
            if (cboSucheIn.SelectedIndex == 0)
            {
                mode = de.syrinor.services.Searchmode.eAllFields;
            }
            else if (cboSucheIn.SelectedIndex == 1)
            {
                mode = de.syrinor.services.Searchmode.eBlz;
            }
            else if (cboSucheIn.SelectedIndex == 2)
            {
                mode = de.syrinor.services.Searchmode.eBezeichnung;
            }
            else
            {
                mode = de.syrinor.services.Searchmode.eOrt;
            }
            // Any exception while creating or calling the service makes the method return false,
            // so Suche falls back to the local database.
            try
            {
                de.syrinor.services.BancoBankinfoService bs = new de.syrinor.services.BancoBankinfoService();
                List<de.syrinor.services.BankinfoResponseObject> dataArray = bs.getBankinfoMultiResult(s, mode, txtSuche.Text).ToList();
                if (bs == null)
                {
                    return false;
                }
                else
                {
                    if (dataArray != null)
                    {
                        // Online results expose lower-case property names, so the columns are
                        // rebound on every online search; SucheLokal binds them back to the
                        // database column names.
                        colBlz.DisplayMemberBinding = new System.Windows.Data.Binding("blz");
                        colName.DisplayMemberBinding = new System.Windows.Data.Binding("bezeichnung");
                        colOrt.DisplayMemberBinding = new System.Windows.Data.Binding("ort");

                        this.lvSuche.ItemsSource = dataArray;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sucht die Bankinfos lokal an Hand eines Suchbegriffs
        /// </summary>
        private void SucheLokal()
        {
            if (this.mDbBlz == null)
                return;
            // Single quotes are doubled so the term stays inside the SQL string literal. The
            // trailing % makes each condition a prefix match, so "Ber" matches every value that
            // starts with Ber.
            string suche = txtSuche.Text.Replace("'", "''");
            string sql = "";
            if (cboSucheIn.SelectedIndex == 0)
            {
                sql = "select * from banken8 where BLZ like '"
                    + suche + "%' or Bezeichnung like '"
                    + suche + "%' or Ort like '"
                    + suche + "%'";
            }
            else if (cboSucheIn.SelectedIndex == 1)
            {
                sql = "select * from banken8 where BLZ like '"
                    + suche + "%'";
            }
            else if (cboSucheIn.SelectedIndex == 2)
            {
                sql = "select * from banken8 where Bezeichnung like '"
                    + suche + "%'";
            }
            else if (cboSucheIn.SelectedIndex == 3)
            {
                sql = "select * from banken8 where Ort like '"
                    + suche + "%'";
            }
            // The previous result set is closed before a new one is opened, so only one local
            // query is held at a time.
            if (rsSuche != null)
            {
                rsSuche.Close();
                rsSuche = null;
            }
            rsSuche = new RecordSet(sql, mDbBlz);
            colBlz.DisplayMemberBinding = new System.Windows.Data.Binding("BLZ");
            colName.DisplayMemberBinding = new System.Windows.Data.Binding("Bezeichnung");
            colOrt.DisplayMemberBinding = new System.Windows.Data.Binding("Ort");

            // Binds the DataTable's default view, so selected items reach the double-click and OK
            // handlers as DataRowView.
            this.lvSuche.ItemsSource = rsSuche.DataSource().DefaultView;
        }
    }
}
