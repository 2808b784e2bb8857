/*
 * Start page of an import wizard, where radio buttons pick the kind of import and info images
 * beside them show help. Each Checked handler stores the choice in the shared Global.gImport and
 * asks the import form in Global.gfrmImport to rebuild for it through SetImport. OnLoad can skip
 * past this page when the shared flag Global.gbChangeGespImport is set, by selecting the
 * saved-import option and pressing Next in code. The saved-import and automatic-import options are
 * enabled from outside through EnableGespImport and again on each Loaded event. Automatic import
 * also depends on user permissions checked through BralaLia.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using Mibelix.Banco.Option;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Import
{
    public partial class Start : MibelixWizardPage
    {
        #region - init
        public Start()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hands out the layout grid grd itself, so a caller that changes it changes what this page
        /// shows.
        /// </summary>
        public Grid GetGrid()
        {
            return grd;
        }

        /// <summary>
        /// Wizard hook called when the page is shown; it returns true in both branches, so the page
        /// always loads.
        /// </summary>
        public override bool OnLoad()
        {
            // Setting IsChecked on the saved-import button of the Start page held in
            // Global.gfrmImport.s raises rbGespeichert_Checked if the button wasn't checked
            // already. So gImport becomes Gespeichert and SetImport runs before WeiterClick
            // advances the wizard.
            if (Global.gbChangeGespImport)
            {   Global.gfrmImport.s.rbGespeichert.IsChecked = true;
                Global.gfrmImport.wiz.WeiterClick();
                // The flag is cleared only after advancing, so one request skips the start page
                // once, and a later OnLoad with the flag false stays here.
                Global.gbChangeGespImport = false;
                // A positive Global.IndexDatei is passed to ChangeNextName with the label
                // "Starten"; zero or a negative index leaves the labels as they are.
                if(Global.IndexDatei>0) Global.gfrmImport.wiz.ChangeNextName(Global.IndexDatei, "Starten");
            }
            return true;
        }

        /// <summary>
        /// The start page has nothing to validate, so any selection, or none, lets the wizard move
        /// on.
        /// </summary>
        public override bool Plausi()
        {
            return true;
        }
        #endregion

        #region - sonstige Ereignisse
        public void EnableGespImport(bool b)
        {
            // Unlike the automatic option, the saved-import option depends on b alone, with no
            // permission check.
            rbGespeichert.IsEnabled = b;
            // Automatic import needs both the A49Einplanen permission and an enabled saved import,
            // so it stays off whenever b is false. Calling this overrides the A35Importieren check
            // made in MibelixWizardPage_Loaded.
            rbAutoImport.IsEnabled =  BralaLia.IsAllowed(BralaLia.mibelixFunctions.A49Einplanen, false) & b;
        }
        #endregion

        #region - aktualisieren
        /// <summary>
        /// All Checked handlers follow one pattern: first record the chosen kind in Global.gImport,
        /// then call SetImport, so SetImport runs once the new kind is already in place.
        /// </summary>
        private void rbUms_Checked(object sender, RoutedEventArgs e)
        {
            Global.gImport = Global.eImport.Umsätze;
            // With no import form set, only Global.gImport changes and nothing is rebuilt; the
            // next five handlers guard the same way.
            if(Global.gfrmImport!=null) Global.gfrmImport.SetImport();
        }

        private void rbEmpf_Checked(object sender, RoutedEventArgs e)
        {
            Global.gImport = Global.eImport.Empfänger;
            if (Global.gfrmImport != null) Global.gfrmImport.SetImport();
        }

        private void rbMandat_Checked(object sender, RoutedEventArgs e)
        {
            Global.gImport = Global.eImport.Mandat;
            if (Global.gfrmImport != null) Global.gfrmImport.SetImport();
        }

        private void rbZahlungen_Checked(object sender, RoutedEventArgs e)
        {
            Global.gImport = Global.eImport.Zahlung;
            if (Global.gfrmImport != null) Global.gfrmImport.SetImport();
        }

        private void rbKat_Checked(object sender, RoutedEventArgs e)
        {
            Global.gImport = Global.eImport.Kategorien;
            if (Global.gfrmImport != null) Global.gfrmImport.SetImport();
        }

        private void rbOPOS_Checked(object sender, RoutedEventArgs e)
        {
            Global.gImport = Global.eImport.OPOS;
            if (Global.gfrmImport != null) Global.gfrmImport.SetImport();
        }

        private void rbDepot_Checked(object sender, RoutedEventArgs e)
        {
            Global.gImport = Global.eImport.Depot;
            if (Global.gfrmImport != null) Global.gfrmImport.SetImport();
        }

        private void rbDepotUms_Checked(object sender, RoutedEventArgs e)
        {
            Global.gImport = Global.eImport.DepotUms;
            if (Global.gfrmImport != null) Global.gfrmImport.SetImport();
        }

        /// <summary>
        /// This handler and the next two call SetImport without checking Global.gfrmImport for
        /// null, so they rely on the form being set whenever these buttons get checked.
        /// </summary>
        private void rbGespeichert_Checked(object sender, RoutedEventArgs e)
        {   
            Global.gImport = Global.eImport.Gespeichert;
            Global.gfrmImport.SetImport();
            
        }

        /// <summary>
        /// Automatic import records its own kind, Auto, even though this option is only enabled
        /// while a saved import is available.
        /// </summary>
        private void rbAutoImport_Checked(object sender, RoutedEventArgs e)
        {
            Global.gImport = Global.eImport.Auto;
            Global.gfrmImport.SetImport();
        }

        private void rbAusland_Checked(object sender, RoutedEventArgs e)
        {
            Global.gImport = Global.eImport.Ausland;
            Global.gfrmImport.SetImport();
        }
        #endregion

        #region - Info-Mausklick
        /// <summary>
        /// Info image handlers: each click shows fixed German help text in a modal box with an OK
        /// button and the option's title. They change no state and don't select the option.
        /// </summary>
        private void imgUms_MouseUp(object sender, MouseButtonEventArgs e)
        {   MessageBox.Show("Umsätze sind importierbar aus einem MIBELIX-BanCo Umsatz-Export, aus einer anderen Homebankingsoftware oder aus einer Tabellenkalkulation (Microsoft Excel, Open Office, wenn das korrekte Format vorliegt)." + Environment.NewLine + Environment.NewLine +
                                "Angeboten werden die Formate: *.csv (getrennt mit Semikolon, Komma oder Tabulator), *.qif (Quicken), *.sta (SWIFT MT940) oder *.xml.", "Umsätze importieren" , MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
        private void imgEmpf_MouseUp(object sender, MouseButtonEventArgs e)
        {   MessageBox.Show("Empfänger/Zahlungspflichtige sind importierbar aus einem MIBELIX-BanCo Empfänger-Export, aus einer anderen Homebankingsoftware oder aus einer Tabellenkalkulation (Microsoft Excel, Open Office, wenn das korrekte Format vorliegt)." + Environment.NewLine + Environment.NewLine +
                                 "Angeboten wird das Format *.csv (getrennt mit Semikolon, Komma oder Tabulator). ","Empfänger/Zahlungspflichtige importieren", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
        private void imgMandat_MouseUp(object sender, MouseButtonEventArgs e)
        {   MessageBox.Show("Über „Mandatsreferenz vorhandener Empfänger“ importieren Sie Mandatsreferenzen in bereits in MIBELIX-BanCo bestehende Empfängerdaten. Die Zuordnung kann nur dann korrekt erfolgen, wenn in der Importdatei der Empfängername wie in MIBELIX-BanCo angegeben ist." + Environment.NewLine + Environment.NewLine +
                                 "Angeboten wird das Format *.csv (getrennt mit Semikolon, Komma oder Tabulator). ", "Mandatsreferenzen importieren", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
        private void imgZahl_MouseUp(object sender, MouseButtonEventArgs e)
        {   MessageBox.Show("Über „Zahlungen“ importieren Sie Zahlungsdaten aus Buchhaltungsprogrammen oder aus einer  Tabellenkalkulation (Microsoft Excel, Open Office, wenn das korrekte Format vorliegt)." + Environment.NewLine + Environment.NewLine +
                                "Angeboten werden die Formate *.xml und *.csv (getrennt mit Semikolon, Komma oder Tabulator).", "Zahlungen importieren", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
        private void imgKat_MouseUp(object sender, MouseButtonEventArgs e)
        {   MessageBox.Show("Umsatz-Kategorien importieren Sie aus einem MIBELIX-BanCo Kategorie-Export für den Austausch von einem MIBELIX-BanCo Benutzer zu einem anderen, aus einer anderen Homebankingsoftware oder aus einer Tabellenkalkulation (Microsoft Excel, Open Office, wenn das korrekte Format vorliegt)." + Environment.NewLine + Environment.NewLine +
                                "Angeboten werden die Formate *.qif und *.csv (getrennt mit Semikolon, Komma oder Tabulator).", "Umsatz-Kategorien importieren", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
        private void imgOPOS_MouseUp(object sender, MouseButtonEventArgs e)
        {   MessageBox.Show("Über „Offene Posten“ importieren Sie in der Business-Version „Geplante Zahlungen“ aus Buchhaltungsprogrammen oder aus einer  Tabellenkalkulation (Microsoft Excel, Open Office, wenn das korrekte Format vorliegt)." + Environment.NewLine + Environment.NewLine +
                                 "Angeboten wird das Format *.csv (getrennt mit Semikolon, Komma oder Tabulator). " , "Offene Posten importieren", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
        private void imgDepot_MouseUp(object sender, MouseButtonEventArgs e)
        {   MessageBox.Show("Depotbestände sind importierbar aus einer Tabellenkalkulation (Microsoft Excel, Open Office, wenn das korrekte Format vorliegt)." + Environment.NewLine + Environment.NewLine +
                                "Angeboten wird das Format *.csv (getrennt mit Semikolon, Komma oder Tabulator). " , "Depotbestände importieren" , MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
        private void imgDepotUms_MouseUp(object sender, MouseButtonEventArgs e)
        {   MessageBox.Show("Depotumsätze sind importierbar aus einer Tabellenkalkulation (Microsoft Excel, Open Office, wenn das korrekte Format vorliegt)." + Environment.NewLine + Environment.NewLine +
                                "Angeboten wird das Format *.csv (getrennt mit Semikolon, Komma oder Tabulator). " , "Depotumsätze importieren", MessageBoxButton.OK, MessageBoxImage.Asterisk );
        }
        private void imgGesp_MouseUp(object sender, MouseButtonEventArgs e)
        {    MessageBox.Show("Die Option „Gespeicherten Import ausführen oder bearbeiten“ ist nur aktiv, wenn Sie zuvor bereits einen Import durchgeführt und gespeichert haben.\r\n\r\nHier können Sie diesen Import dann wieder laden und nochmals ausführen."
                                , "Gespeicherten Import ausführen oder bearbeiten", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
        /// <summary>
        /// The help text starts with the saved-import note because the automatic option is only
        /// enabled together with the saved-import option, as EnableGespImport and the Loaded
        /// handler require.
        /// </summary>
        private void imgAuto_MouseUp(object sender, MouseButtonEventArgs e)
        {   MessageBox.Show("Die Option „Gespeicherten Import ausführen oder bearbeiten“ ist nur aktiv, wenn Sie zuvor bereits einen Import durchgeführt und gespeichert haben.\r\n\r\nÜber die Option „Automatischen Import konfigurieren“ definieren Sie in der Business-Version einen automatischen Import. \r\nSie können ein Verzeichnis, Intervall und gespeicherten Import definieren. MIBELIX-BanCo überwacht dieses Verzeichnis und führt dem Import automatisch aus."
                                , "Automatischen Import konfigurieren", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Same help pattern for foreign transfers; this page applies no enable rule to the
        /// foreign-transfer option itself.
        /// </summary>
        private void imgAusland_MouseUp(object sender, MouseButtonEventArgs e)
        {
            MessageBox.Show("Über „Auslandsüberweisungen“ importieren Sie Auslandsüberweisungen aus Buchhaltungsprogrammen, wenn das korrekte Format vorliegt)." + Environment.NewLine + Environment.NewLine +
                                "Angeboten werden die Formate *.xml und DTAZV.", "Auslandsüberweisungen importieren", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
        #endregion

        private void MibelixWizardPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on every Loaded event and checks A35Importieren together with A49Einplanen and
            // the saved-import option, so it never re-enables automatic import after
            // EnableGespImport(false) turned it off.
            rbAutoImport.IsEnabled = BralaLia.IsAllowed(BralaLia.mibelixFunctions.A35Importieren, false) & BralaLia.IsAllowed(BralaLia.mibelixFunctions.A49Einplanen, false) & rbGespeichert.IsEnabled;
        }
    }
}
