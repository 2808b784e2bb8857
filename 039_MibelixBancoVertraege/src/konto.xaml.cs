/*
 * Lets the user pick bank accounts and give each one a contract type, then turns the picked
 * accounts into contract records. FillKontoGrid reads accounts through cboKonto into grdKonten
 * rows, all checked at first. The select-all box, row clicks and each row's type combo box then
 * change those rows. Plausi copies the checked rows' IDs into Global.KontoIDs and rejects an empty
 * choice. SaveKonten writes one Vertraege record per checked row, with GetVertragsartAsLong
 * turning the chosen type into an index.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Vertraege
{
    /// <summary>
    /// Interaction logic for konto.xaml
    /// </summary>
    public partial class Konto : MibelixWizardPage
    {
        /// <summary>
        /// Set by OnLoad or the Loaded event; until then, type combo box selection changes are
        /// ignored.
        /// </summary>
        private bool mbLoaded = false;
        /// <summary>
        /// True while a row's type drop-down is open, so the mouse-up from choosing an entry does
        /// not also toggle that row's check.
        /// </summary>
        private bool bIsCBOOpen = false;
        public Konto()
        {
            InitializeComponent();
        }
        public Grid GetGrid()
        {
            return grd;
        }
        public override bool Plausi()
        {
            // Rebuilt on every call, so the IDs always reflect the current checks and never
            // accumulate across calls.
            Global.KontoIDs = new List<int>();
            foreach (clsKonto vKonto in grdKonten.Items)
            {
                if (vKonto.isChecked)
                    Global.KontoIDs.Add(vKonto.KontoID);
            }
            if(Global.KontoIDs.Count == 0)
            {
                MessageBox.Show("Bitte wählen Sie zumindest 1 Konto für die Vertragsprüfung!",
                "Verträge prüfen", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            return true;
        }
        public override bool OnLoad()
        {
            mbLoaded = true;
            return true;
        }
        public void FillKontoGrid()
        {
            // Both lists are cleared first so that a repeated call does not duplicate rows.
            grdKonten.Items.Clear();
            cboKonto.Items.Clear();

            int k;
            mibelixKontoTyp enType = 0;
            // Starts from all account types and clears the bits of the three groups, so only the
            // remaining types are requested.
            enType = mibelixKontoTyp.eAll & ~ (mibelixKontoTyp.eGiroAlle | mibelixKontoTyp.eAllHbciAccounts | mibelixKontoTyp.eAlleFinanzen);
            // The loop below reads back whatever this call places in cboKonto, cast to KontoDaten.
            Global.Konten.Anzeige(cboKonto, false, enType, BralaLia.mibelixRights.Read);
            int y = 0;
            for (k = 0; k < cboKonto.Items.Count; k++)
            {
                KontoDaten vKtoDaten = (KontoDaten)cboKonto.Items[k];
                // Every row starts checked.
                clsKonto vKonto = new clsKonto { isChecked = true, Kontonummer = vKtoDaten.KontoNummer,
                    Kontoname = vKtoDaten.KontoName, KontoID = vKtoDaten.KontoID, BankID = vKtoDaten.BankID,
                    BankName = vKtoDaten.BankName, IBAN = vKtoDaten.IBAN, Saldo = vKtoDaten.Saldo, Typ = vKtoDaten.KontoTyp };

                // A row without a name shows its account number instead.
                if (String.IsNullOrEmpty(vKonto.Kontoname))
                    vKonto.Kontoname = vKonto.Kontonummer;

                if (vKonto.isChecked)
                    y++;

                grdKonten.Items.Add(vKonto);
            }
            // Since every row is created checked, y always equals the item count, even 0 for an
            // empty list, so the select-all box is always set here.
            if(y == cboKonto.Items.Count)
            {
                chkSelectAll.IsChecked = true;
                Global.bAllKonten = true;
            }
        }

        /// <summary>
        /// Also runs when FillKontoGrid sets IsChecked to true while it was not already true.
        /// </summary>
        private void chkSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                Global.bAllKonten = true;
                foreach (clsKonto vKonto in grdKonten.Items)
                {
                    vKonto.isChecked = true;
                }
            }
            catch
            {
            }
        }

        private void chkSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            Global.bAllKonten = false;
            foreach (clsKonto vKonto in grdKonten.Items)
            {
                vKonto.isChecked = false;
            }
        }
        private void MibelixComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores selection changes made before the page is loaded, such as those from initial
            // binding.
            if (!mbLoaded)
                return;
            try
            {
                ComboBox c = sender as ComboBox;
                // If the selected entry is not a ComboBoxItem, item is null, the next access
                // throws, and the catch leaves KontoType unchanged.
                ComboBoxItem item = c.SelectedItem as ComboBoxItem;
                // The row is taken from the row holding this combo box, not from the grid's
                // selected row. A row whose type is never changed keeps its initial KontoType, which
                // the default branch maps to eBausparvertrag, matching the first list entry.
                clsKonto vKonto = (clsKonto)c.DataContext;
                vKonto.KontoType = item.Content.ToString();
            }
            catch
            {
            }
        }

        private void MibelixComboBox_DropDownOpened(object sender, EventArgs e)
        {
            bIsCBOOpen = true;
        }

        private void MibelixComboBox_DropDownClosed(object sender, EventArgs e)
        {
            bIsCBOOpen = false;
        }

        private void grdKonten_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // A click that only closes or picks from a type drop-down must not flip the row's
                // check.
                if (bIsCBOOpen)
                    return;
                // With no selected row, SelectedIndex is -1, the indexer throws, and nothing is
                // toggled.
                clsKonto vKonto = (clsKonto)grdKonten.Items[grdKonten.SelectedIndex];
                vKonto.isChecked = !vKonto.isChecked;
            }
            catch
            {
            }
        }
        public void SaveKonten()
        {
            using (Db.RecordSet rst = new Db.RecordSet("Select * from Vertraege where ID = 0", Global.Db))
            {
                string sArt = "";
                int idx = 0;
                // The first checked row gets this value and each further one adds 1. For example,
                // if it returns 10 and three rows are checked, the IDs are 10, 11 and 12.
                int NewID = Global.GetMax("ID", "Vertraege", true);
                foreach (clsKonto vKonto in grdKonten.Items)
                {
                    if (vKonto.isChecked)
                    {
                        rst.AddNew();
                        rst.SetLong("ID", NewID);
                        // The account's data is spread over contract fields: bank name as Vwz,
                        // IBAN as Vertragsnummer, account number as Notiz.
                        rst.SetValue("Buchung", MibelixProcs.TodayHbci());
                        rst.SetValue("Name", vKonto.Kontoname);
                        rst.SetValue("Betrag", "");
                        rst.SetValue("Vwz", vKonto.BankName);
                        rst.SetValue("Vertragsnummer", vKonto.IBAN);
                        rst.SetValue("Notiz", vKonto.Kontonummer);
                        rst.SetLong("Turnus", 0);
                        idx = GetVertragsartAsLong(vKonto.KontoType, ref sArt);
                        rst.SetLong("ItemType", idx);
                        rst.SetValue("Vertragsart", sArt);

                        NewID++;
                    }
                }
                // Called once, after all the rows have been added.
                rst.Update();
            }
        }
        private Int32 GetVertragsartAsLong(string Type, ref string Art)
        {
            // A null or unknown text falls to the default branch.
            switch (Type)
            {
                case "Bausparvertrag":
                    Art = "eBausparvertrag";
                    break;
                case "Darlehensvertrag":
                    Art = "eDarlehensvertrag";
                    break;
                case "Festgeld":
                    Art = "eFestgeld";
                    break;
                case "Girokonto":
                    Art = "eGirokonto";
                    break;
                case "Kreditkarte":
                    Art = "eKreditkarte";
                    break;
                case "Sparkonto":
                    Art = "eSparkonto";
                    break;
                case "Tagesgeld":
                    Art = "eTagesgeld";
                    break;
                case "Wertpapierdepot":
                    Art = "eWertpapierdepot";
                    break;
                case "Sonstige Bankgeschäfte":
                    Art = "eSonstigesBankgeschaeft";
                    break;
                default:
                    Art = "eBausparvertrag";
                    break;
            }

            // Returns the key's position in Global.glArt. For example, "Festgeld" gives
            // "eFestgeld"; if glArt holds that at index 2, the result is 2.
            for (int x = 0; x < Global.glArt.Count; x++)
            {
                if (Global.glArt[x] == Art)
                {
                    return x;
                }
            }

            // A key not in the list yields 0, the same as a match at the first position.
            return 0;
        }

        private void MibelixWizardPage_Loaded(object sender, RoutedEventArgs e)
        {
            mbLoaded = true;
        }
    }
}
