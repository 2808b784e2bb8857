/*
 * A wizard page that picks the account imported data is booked to: either one chosen by hand in a
 * combo box, or one matched automatically from bank identifiers in the file. CheckOption shows or
 * hides the two radio choices by the global import kind and file format, and FillKontoGrid loads
 * the combo box from Global.gKonten filtered by account type. Plausi hands the automatic choice on
 * through Global.gbAutoKonto. GetKontoID, GetBatchBooking and SetKonto search only the combo box
 * items, so they find nothing until FillKontoGrid has filled it.
 */
using System;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;
using Mibelix.Banco.Controls;


namespace Mibelix.Banco.Import
{
    public partial class Konto : MibelixWizardPage
    {
        public Konto()
        {
            InitializeComponent();
        }

        public System.Windows.Controls.Grid GetGrid()
        {

            return grd;
        }

        public override bool OnLoad()
        {
            // Automatic matching is offered for payment imports and bank statements in
            // CheckOption, but on load any import kind other than payments starts with the manual
            // choice checked.
            if (Global.gImport != Global.eImport.Zahlung) this.rbKonto.IsChecked = true;
            
            return true;
        }

        public override bool Plausi()
        {
            // Always accepts the page, so the wizard can go on with either choice.
            Global.gbAutoKonto = this.rbAutoKonto.IsChecked.Value;
            return true;
        }

        public void FillKontoGrid(bool bDepot = false)
        {

            mibelixKontoTyp r = mibelixKontoTyp.Konto;
            // The account types are bit flags combined with OR, so one Anzeige call lists every
            // matching kind: depot and offline depot, or the four cash account kinds.
            if (bDepot) r = mibelixKontoTyp.Depot | mibelixKontoTyp.DepotOffline;
            else r= mibelixKontoTyp.Konto | mibelixKontoTyp.Giro | mibelixKontoTyp.Festgeld | mibelixKontoTyp.Privat;
            // Clearing first means a second call starts from an empty list.
            cboKonto.Items.Clear();
            Global.gKonten.Anzeige(cboKonto, false, r, BralaLia.mibelixRights.einsehen);
            if (cboKonto.Items.Count > 0)
            {
                // A non-zero global account ID preselects that account and returns at once; with
                // zero, or with no listed match, the first item is selected.
                if (Global.gKontoID != 0)
                {
                    KontoDaten k = (KontoDaten)cboKonto.Items[0];
                    for (int i = 0; i < cboKonto.Items.Count; i++)
                    {
                        k = (KontoDaten)cboKonto.Items[i];
                        if (k.KontoID == Global.gKontoID)
                        {
                            cboKonto.SelectedItem = cboKonto.Items[i];
                            return;
                        }
                    }
                }
                this.cboKonto.SelectedIndex = 0;
            }
        }

        public void SetKonto(string KontoID, string AutoKonto)
        {
            // Only the exact string "1" turns automatic matching on; any other value, null
            // included, clears it. If no item has the ID, the current selection stays.
            this.rbAutoKonto.IsChecked = (AutoKonto == "1");
            int iKontoID = MibelixProcs.StringToInt(KontoID);
            foreach (KontoDaten k in cboKonto.Items)
            {
                if (k.KontoID == iKontoID)
                {
                    this.cboKonto.SelectedItem = k;
                    break;
                }
            }
        }

        public void CheckOption()
        {
            if (Global.gImport==Global.eImport.Zahlung && (Global.gFormat==Global.eFormat.DTAUS || Global.gFormat==Global.eFormat.XML))
            {
                this.rbKonto.Visibility = System.Windows.Visibility.Visible;
                this.rbAutoKonto.Visibility = System.Windows.Visibility.Visible;
                this.cboKonto.Margin = new System.Windows.Thickness(76, 60, 30, 0);
                if (Global.gFormat == Global.eFormat.XML) this.rbAutoKonto.Content = "Konto automatisch aus XML-Datei erkennen (nur Business-Version)";
                else this.rbAutoKonto.Content = "Konto automatisch aus DTA-Datei erkennen (nur Business-Version)";
            }
            else if (Global.gImport == Global.eImport.Kontoauszug && Global.gFormat == Global.eFormat.MT940)
            {
                this.rbKonto.Visibility = System.Windows.Visibility.Visible;
                this.rbAutoKonto.Visibility = System.Windows.Visibility.Visible;
                this.cboKonto.Margin = new System.Windows.Thickness(76, 60, 30, 0);
                this.rbAutoKonto.Content = "Konto automatisch aus MT940-Datei erkennen (nur Business-Version)";
            }
            else if (Global.gImport == Global.eImport.Kontoauszug && Global.gFormat == Global.eFormat.CAMT)
            {
                this.rbKonto.Visibility = System.Windows.Visibility.Visible;
                this.rbAutoKonto.Visibility = System.Windows.Visibility.Visible;
                this.cboKonto.Margin = new System.Windows.Thickness(76, 60, 30, 0);
                this.rbAutoKonto.Content = "Konto automatisch aus CAMT-Datei erkennen (nur Business-Version)";
            }
            else
            {
                // Formats without account data in the file hide both choices, move the combo box
                // left to 60 and check the manual choice.
                this.rbAutoKonto.Visibility = System.Windows.Visibility.Hidden;
                this.rbKonto.Visibility = System.Windows.Visibility.Hidden;
                this.cboKonto.Margin = new System.Windows.Thickness(60, 60, 30, 0);
                this.rbKonto.IsChecked = true;
            }
        }

        public int GetKontoID(string sBIC, string sIBAN)
        {

            if (this.rbAutoKonto.IsChecked.Value)
            {
                for (int i = 0; i < cboKonto.Items.Count; i++)
                {
                    KontoDaten k = (KontoDaten)cboKonto.Items[i];
                    // Values longer than 12 characters count as an IBAN, and a matching IBAN alone
                    // is enough. Shorter ones count as an account number, with sBIC taken as the
                    // bank code.
                    if (sIBAN.Length > 12)
                    {
                        if (k.BIC==sBIC && k.IBAN==sIBAN) return k.KontoID;
                        else if (k.IBAN == sIBAN) return k.KontoID;
                    }
                    else
                    {
                        // A number longer than 10 characters loses its last two, e.g. 12
                        // characters become 10. The result is at most 10 long, so later items do
                        // not trim it again.
                        if (sIBAN.Length > 10) sIBAN = sIBAN.Substring(0,sIBAN.Length-2);
                        if (k.BLZ_Konto == sBIC && k.KontoNummer == sIBAN) return k.KontoID;
                    }
                }
            }
            else
            {
                // With nothing selected, 0 is returned, the same as when no account matches.
                if (this.cboKonto.SelectedIndex < 0) return 0;
                KontoDaten k = (KontoDaten)cboKonto.SelectedItem;
                return k.KontoID;
            }

            return 0;
        }

        /// <summary>
        /// Returns 1 for batch booking and 0 for single entries. An account's setting of 2 gives 1,
        /// and any other non-zero value gives 0. A setting of 0, no match or (in manual mode) no
        /// selected account falls back to the global flag.
        /// </summary>
        public int GetBatchBooking(string sBIC, string sIBAN)
        {
            if (this.rbAutoKonto.IsChecked.Value)
            {
                for (int i = 0; i < cboKonto.Items.Count; i++)
                {
                    KontoDaten k = (KontoDaten)cboKonto.Items[i];
                    int iSammelEinzel = 0;
                    if (sIBAN.Length > 12)
                    {
                        if (k.BIC == sBIC && k.IBAN == sIBAN) iSammelEinzel= k.SammelEinzelPosten;
                        else if (k.IBAN == sIBAN) iSammelEinzel = k.SammelEinzelPosten;
                    }
                    else
                    {
                        if (sIBAN.Length > 10) sIBAN = sIBAN.Substring(0, sIBAN.Length - 2);
                        if (k.BLZ_Konto == sBIC && k.KontoNummer == sIBAN) iSammelEinzel = k.SammelEinzelPosten;
                    }

                    // The first matching account with a non-zero setting decides. A matching
                    // account whose setting is 0 lets the scan continue.
                    if (iSammelEinzel == 2) return 1;
                    else if (iSammelEinzel != 0) return 0;
                }
            }
            else
            {
                if (this.cboKonto.SelectedIndex < 0) return 0;
                KontoDaten k = (KontoDaten)cboKonto.SelectedItem;
                if (k != null && k.SammelEinzelPosten != 0)
                {
                    if (k.SammelEinzelPosten == 2) return 1;
                    else return 0;
                }
                else if (BralaLia.Flag.SammelEinzelbuchung) return 1;
                else return 0;

            }
            if (BralaLia.Flag.SammelEinzelbuchung) return 1;
            return 0;
        }

        private void cboKonto_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            KontoDaten k = (KontoDaten)this.cboKonto.SelectedItem;
            // Shows the selected account's currency in the lblWaeh label reached through
            // Global.gfrmImport. A null selection, e.g. after Items.Clear, is skipped.
            if (k!=null) Global.gfrmImport.o.lblWaeh.Content = k.KontoWährung;
        }
    }
}
