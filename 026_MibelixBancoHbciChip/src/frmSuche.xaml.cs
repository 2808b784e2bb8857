/*
 * Modal dialog for finding a bank by code, name, place or all fields. Once the search text has
 * more than two characters, each change of the text or of the field choice queries the online
 * service first. If that fails, a LIKE query runs on the local banken8 table through the
 * connection passed in. The list columns are rebound for each source, because service objects and
 * data rows expose different member names. Double-click or OK stores the chosen code and name in
 * Blz and Institut, which the caller reads after ShowDialog when Result is true.
 */
using Mibelix.Banco.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Hbci.Einr.de.syrinor.services;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Mibelix.Banco.Hbci.Chip
{
    /// <summary>
    /// Interaction logic for frmSuche.xaml
    /// </summary>
    public partial class frmSuche : Window
    {
        /// <summary>
        /// Set only when an item was actually taken, so closing the window any other way leaves
        /// Result false.
        /// </summary>
        private bool mbResult = false;
        public string Blz;
        public string Institut;
        private Connection mDbBlz = null;
        private RecordSet rsSuche = null;

        /// <summary>
        /// The connection may be null; SucheLokal then returns without searching.
        /// </summary>
        public frmSuche(Connection dbBlz)
        {
            InitializeComponent();
            mDbBlz = dbBlz;
        }

        public bool Result { get { return mbResult; } }

        /// <summary>
        /// List items are BankinfoResponseObject for online results and DataRowView for local ones,
        /// so both are tried. The window closes only when one of them was taken.
        /// </summary>
        private void lvSuche_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (lvSuche.SelectedItem != null)
            {
                BankinfoResponseObject rb = lvSuche.SelectedItem as BankinfoResponseObject;
                if (rb != null)
                {
                    Blz = rb.blz;
                    Institut = rb.bezeichnung;
                    mbResult = true;
                    this.Close();
                }
                else
                {
                    DataRowView record = lvSuche.SelectedItem as DataRowView;
                    if (record != null)
                    {
                        Blz = record["BLZ"].ToString();
                        Institut = record["Bezeichnung"].ToString();
                        mbResult = true;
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
        /// Unlike double-click, OK always closes the window, with Result still false if nothing was
        /// selected.
        /// </summary>
        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            if (lvSuche.SelectedItem != null)
            {
                BankinfoResponseObject rb = lvSuche.SelectedItem as BankinfoResponseObject;
                if (rb != null)
                {
                    Blz = rb.blz;
                    Institut = rb.bezeichnung;
                    mbResult = true;
                }
                else
                {
                    DataRowView record = lvSuche.SelectedItem as DataRowView;
                    if (record != null)
                    {
                        Blz = record["BLZ"].ToString();
                        Institut = record["Bezeichnung"].ToString();
                        mbResult = true;
                    }
                }
            }
            Close();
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
            if (txtSuche.Text.Length > 2)
            {
                if (!SucheOnline())
                {
                    SucheLokal();
                }
            }
        }

        /// <summary>
        /// Combo index maps to the search mode: 0 all fields, 1 code, 2 name, any other index
        /// place. Returns true only when a result list was bound, and false on any exception.
        /// </summary>
        private bool SucheOnline()
        {
            string ApiToken = "<API_TOKEN>";
            Searchmode searchmode;
            if (cboSucheIn.SelectedIndex == 0) searchmode = Searchmode.eAllFields;
            else if (cboSucheIn.SelectedIndex == 1) searchmode = Searchmode.eBlz;
            else if (cboSucheIn.SelectedIndex == 2) searchmode = Searchmode.eBezeichnung;
            else searchmode = Searchmode.eOrt;

            try
            {
                BancoBankinfoService svc = new BancoBankinfoService();
                // A null array from the service makes ToList throw; the catch returns false and
                // the local search runs instead.
                List<BankinfoResponseObject> erg = svc.getBankinfoMultiResult(ApiToken, searchmode, txtSuche.Text).ToList();
                if (svc != null)
                {
                    if (erg != null)
                    {
                        // Online results bind to the service's lowercase member names.
                        colBlz.DisplayMemberBinding = new Binding("blz");
                        colName.DisplayMemberBinding = new Binding("bezeichnung");
                        colOrt.DisplayMemberBinding = new Binding("ort");
                        lvSuche.ItemsSource = erg;
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Builds a prefix LIKE query for the chosen field (index 0 searches code, name and place)
        /// with single quotes doubled in the input.
        /// </summary>
        private void SucheLokal()
        {
            if (mDbBlz == null) return;
            string Suche = "";
            string Eingabe = txtSuche.Text.Replace("'", "''");
            if (cboSucheIn.SelectedIndex == 0)
            {
                Suche = "select * from banken8 where BLZ like '" + Eingabe + "%' or Bezeichnung like '" + Eingabe + "%' or Ort like '" + Eingabe + "%'";
            }
            else if (cboSucheIn.SelectedIndex == 1)
            {
                Suche = "select * from banken8 where BLZ like '" + Eingabe + "%'";
            }
            else if (cboSucheIn.SelectedIndex == 2)
            {
                Suche = "select * from banken8 where Bezeichnung like '" + Eingabe + "%'";
            }
            else if (cboSucheIn.SelectedIndex == 3)
            {
                Suche = "select * from banken8 where Ort like '" + Eingabe + "%'";
            }

            // Closes the previous record set before replacing it, so at most one stays open.
            if (rsSuche != null)
            {
                rsSuche.Close();
                rsSuche = null;
            }
            rsSuche = new RecordSet(Suche, mDbBlz);

            // Local rows bind to the table's column names, which differ in case from the service
            // members.
            colBlz.DisplayMemberBinding = new Binding("BLZ");
            colName.DisplayMemberBinding = new Binding("Bezeichnung");
            colOrt.DisplayMemberBinding = new Binding("Ort");
            lvSuche.ItemsSource = rsSuche.DataSource().DefaultView;

        }
    }
}
