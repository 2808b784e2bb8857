/*
 * Two wizard pages that pick the kind of new account: KontoNeuOnlineTyp offers HBCI, EBICS, PayPal
 * and screenscraping access, and KontoNeuOfflineTyp offers an offline account, an offline depot or
 * an invoice account. Checking a radio button trims the wizard back to its first pages and, for
 * most choices, appends the data page for that choice. The offline variants first set
 * tabOffline.KontoTyp. Plausi runs when the wizard moves on: it checks the permission for the
 * chosen kind through IsAllowed and, for most choices, stores the outcome in the static
 * frmKontoNeu.Result, with sscKonto also set for screenscraping.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Mibelix.Banco.Wizard;
using Forms = Mibelix.Banco.Exe.Forms;

namespace Mibelix.Banco.Exe.Tabs
{
    public partial class KontoNeuOnlineTyp : MibelixWizardPage
    {
        /// <summary>
        /// Host wizard that the option handlers add pages to. It stays null until the constructor
        /// assigns it after InitializeComponent, so any Checked event raised before that is
        /// skipped.
        /// </summary>
        public MibelixWizard Wizard;
        /// <summary>
        /// Created on each load. The order of its SupportedKonten matches the rows of lstSscKonten,
        /// which Plausi relies on.
        /// </summary>
        Scraping.MelvoVel mSsc;

        /*-------------------------------------------------------------------------------
         * Konstruktoren
         * -----------------------------------------------------------------------------*/
        public KontoNeuOnlineTyp(MibelixWizard wiz)
        {
            InitializeComponent();

            this.Wizard = wiz;
        }

        public System.Windows.Controls.Grid GetGrid()
        {
            return grd;
        }

        public override bool OnLoad()
        {
            ShowSupportedKonten();

            return true;
        }

        public override bool Plausi()
        {
            try
            {
                // Options are tested in order, and with none checked the method returns false and
                // the page stays.
                if (optHbci.IsChecked.Value)
                {
                    // At an existing access KontoOnline fetches its accounts; otherwise a new access is set up.
                    Forms.frmKontoNeu frm = Window.GetWindow(Wizard) as Forms.frmKontoNeu;
                    Forms.frmKontoNeu.Result = frm != null && frm.BankId != 0 ? Forms.frmKontoNeu.eResult.KontoOnline : Forms.frmKontoNeu.eResult.HbciEinr;
                    return true;
                }
                else if (optEbcis.IsChecked.Value)
                {
                    // Without permission the page stays and Result keeps its previous value.
                    if (Option.BralaLia.IsAllowed(Option.BralaLia.mibelixFunctions.Ebcis_anlegen, true))
                    {
                        Forms.frmKontoNeu.Result = Forms.frmKontoNeu.eResult.Ebics;
                        return true;
                    }
                    return false;
                }
                else if (optPayPal.IsChecked.Value)
                {
                    // Only the permission is checked here, because the PayPal data page was
                    // appended when the option was checked.
                    if (Option.BralaLia.IsAllowed(Option.BralaLia.mibelixFunctions.PayPal_Transfer_Allgemein_Online_Abruf_manuell, true)) return true;
                    return false;
                }
                else if (optSsc.IsChecked.Value)
                {
                    if (Option.BralaLia.IsAllowed(Option.BralaLia.mibelixFunctions.Neues_Konto_Screenscraping_anlegen, true))
                    {
                        // A negative index means no bank is selected in the list.
                        if (lstSscKonten.SelectedIndex < 0)
                        {
                            Option.BralaLia.MsgBox("Bitte wählen Sie ein Konto aus der Liste aus.");
                            return false;
                        }

                        // The listbox row index maps straight to SupportedKonten.Items because
                        // ShowSupportedKonten fills both in the same order, e.g. row 2 is
                        // Items[2].
                        Forms.frmKontoNeu.sscKonto = mSsc.SupportedKonten.Items[lstSscKonten.SelectedIndex];
                        Forms.frmKontoNeu.Result = Forms.frmKontoNeu.eResult.Ssc;
                        return true;
                    }
                    return false;
                }

                return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Online-Konto anlegen");
                return false;
            }
        }

        /*-------------------------------------------------------------------------------
         * Alle unterstützten Screenscraping-Konten in der Liste anzeigen
         * -----------------------------------------------------------------------------*/
        void ShowSupportedKonten()
        {
            try
            {
                // A fresh instance is created on every load, and the listbox is cleared before the
                // refill so its rows follow this instance. Errors are shown in a message box and
                // the page still loads.
                mSsc = new Scraping.MelvoVel();
                var cnt = mSsc.SupportedKonten.Count;

                lstSscKonten.Items.Clear();

                if (cnt > 0)
                {
                    for (int i = 0; i < cnt; i++)
                    {
                        Scraping.clsSscKonto item = mSsc.SupportedKonten.Items[i];

                        lstSscKonten.Items.Add(item.Bankname);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "ShowSupportedKonten");
            }
        }

        /// <summary>
        /// Replaces any page appended for an earlier choice with the PayPal page.
        /// </summary>
        private void optPayPal_Checked(object sender, RoutedEventArgs e)
        {
            if (this.Wizard != null)
            {
                this.Wizard.RemoveAllPagesAfter(1);
                this.Wizard.AddPage("PayPal-Konto", Forms.frmKontoNeu.tabPayPal, "");
            }
        }

        /// <summary>
        /// HBCI and EBICS append no page here; only the page of the earlier choice is removed.
        /// </summary>
        private void optHbci_Checked(object sender, RoutedEventArgs e)
        {
            if (this.Wizard != null)
            {
                this.Wizard.RemoveAllPagesAfter(1);
            }
        }

        private void optEbcis_Checked(object sender, RoutedEventArgs e)
        {
            if (this.Wizard != null)
            {
                this.Wizard.RemoveAllPagesAfter(1);
            }
        }

        private void optSsc_Checked(object sender, RoutedEventArgs e)
        {
            if (this.Wizard != null)
            {
                this.Wizard.RemoveAllPagesAfter(1);
                this.Wizard.AddPage("Screenscraping-Konto", Forms.frmKontoNeu.tabSsc, "");
            }
        }

        /// <summary>
        /// Picking a bank checks the screenscraping option. If that option was not already checked,
        /// its Checked handler appends the screenscraping page.
        /// </summary>
        private void lstSscKonten_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            optSsc.IsChecked = true;
        }
    }

    /*=================================================================================
     *                              Offline-Konto
     * ===============================================================================*/
    public partial class KontoNeuOfflineTyp : MibelixWizardPage
    {
        public MibelixWizard Wizard;

        public KontoNeuOfflineTyp(MibelixWizard wiz)
        {
            InitializeComponent();

            this.Wizard = wiz;
        }

        public System.Windows.Controls.Grid GetGrid()
        {
            return grd;
        }

        public override bool OnLoad()
        {

            // Checking the button raises rbOffline_Checked only if it was not already checked, so
            // KontoTyp is also set directly for the case where no event fires.
            rbOffline.IsChecked = true;
            Forms.frmKontoNeu.tabOffline.KontoTyp = Banco.Procs.mibelixKontoTyp.KontoOffline;

            return true;
        }

        public override bool Plausi()
        {
            try
            {
                // A plain offline account needs no permission and passes, while the depot and the
                // invoice account each need their own.
                if (rbDepot.IsChecked.Value)
                {
                    return Option.BralaLia.IsAllowed(Option.BralaLia.mibelixFunctions.Neues_Offline_Depot_anlegen, true);
                }
                else if (rbRechnung.IsChecked.Value)
                {
                    return Option.BralaLia.IsAllowed(Option.BralaLia.mibelixFunctions.Neues_Rechnungs_Konto_anlegen, true);
                }

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Offline-Konto anlegen");
                return false;
            }
        }

        public void OnWizardBackClick()
        {
        }

        public void OnWizardForwardClick()
        {
        }

        private void rbOffline_Checked(object sender, RoutedEventArgs e)
        {
            if (this.Wizard != null)
            {
                this.Wizard.RemoveAllPagesAfter(1);
                // KontoTyp is set before the shared data page is appended, so that page's OnLoad
                // shows the matching heading.
                Forms.frmKontoNeu.tabOffline.KontoTyp = Banco.Procs.mibelixKontoTyp.KontoOffline;
                this.Wizard.AddPage("Daten des Offline-Kontos", Forms.frmKontoNeu.tabOffline, "");
            }
        }

        private void rbDepot_Checked(object sender, RoutedEventArgs e)
        {
            if (this.Wizard != null)
            {
                this.Wizard.RemoveAllPagesAfter(1);
                Forms.frmKontoNeu.tabOffline.KontoTyp = Banco.Procs.mibelixKontoTyp.DepotOffline;
                this.Wizard.AddPage("Daten des Offline-Kontos", Forms.frmKontoNeu.tabOffline, "");
            }
        }

        private void rbRechnung_Checked(object sender, RoutedEventArgs e)
        {
            if (this.Wizard != null)
            {
                this.Wizard.RemoveAllPagesAfter(1);
                // The invoice choice uses its own page and leaves tabOffline.KontoTyp unchanged.
                this.Wizard.AddPage("Rechnungs-Konto", Forms.frmKontoNeu.tabRechnung, "");
            }
        }
    }
}
