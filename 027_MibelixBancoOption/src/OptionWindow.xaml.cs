using System;
using System.Windows;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Option
{
    /// <summary>
    /// Optionen-Fenster: zeigt die Options-Seiten im Wizard (Modus Option).
    /// OK speichert alle Seiten und schreibt die Einstellungen, Abbrechen verwirft sie.
    /// </summary>
    public partial class OptionWindow : Window
    {
        #region Variablen

        private Allgemein pageAllgemein;
        private Umsatz pageUmsatz;
        private Zahlung pageZahlung;
        private Online pageOnline;
        private Drucken pageDrucken;
        private Backup pageBackup;
        private Pfade pagePfade;
        private Reset pageReset;

        #endregion

        /// <summary>
        /// true, wenn die Optionen gespeichert (oder zurückgesetzt) wurden
        /// </summary>
        public bool Result { get; set; }

        #region Konstruktor

        public OptionWindow(bool IsSQLServer)
        {
            InitializeComponent();

            // Experten-Optionen: gespeicherter Wert
            bool bExpert = BralaLia.GetFlag(BralaLia.mibelixFlags.AnzOptExpert);

            pageAllgemein = new Allgemein(bExpert);
            pageUmsatz = new Umsatz(bExpert);
            pageZahlung = new Zahlung(bExpert);
            pageOnline = new Online(bExpert);
            pageDrucken = new Drucken(bExpert);
            pageBackup = new Backup(bExpert, IsSQLServer);
            pagePfade = new Pfade();
            pageReset = new Reset();
            pageReset.CloseWizard += new Reset.CloseWizardDel(pageReset_CloseWizard);

            // The tab headers are the names that ShowPage(Funktion) is called with.
            wiz.AddPage("Allgemein", pageAllgemein, "");
            wiz.AddPage("Umsätze", pageUmsatz, "");
            wiz.AddPage("Zahlung", pageZahlung, "");
            wiz.AddPage("Online", pageOnline, "");
            wiz.AddPage("Drucken", pageDrucken, "");
            wiz.AddPage("Datensicherung", pageBackup, "");
            wiz.AddPage("Pfade", pagePfade, "");
            wiz.AddPage("Zurücksetzen", pageReset, "");

            // Setting Flag in code loads the stored value; the handlers come after, so loading
            // does not rebuild the pages a second time.
            optExpert.Flag = BralaLia.mibelixFlags.AnzOptExpert;
            optExpert.Checked += new RoutedEventHandler(optExpert_Changed);
            optExpert.Unchecked += new RoutedEventHandler(optExpert_Changed);
        }

        #endregion

        /// <summary>
        /// die angefragte Seite anzeigen
        /// </summary>
        public void ShowPage(string TabName)
        {
            wiz.ShowPage(TabName);
        }

        #region Eventhandler

        private void wiz_BtnCloseClicked(object sender, EventArgs e)
        {
            Result = false;
            Close();
        }

        /// <summary>
        /// OK: the wizard has already checked Plausi of every page.
        /// </summary>
        private void wiz_BtnForwardClicked(object sender, EventArgs e)
        {
            SaveOptions();
            BralaLia.Serializer.Write();

            Result = true;
            Close();
        }

        /// <summary>
        /// Nach dem Zurücksetzen wird nichts gespeichert, die Seiten zeigen noch die alten Werte.
        /// </summary>
        private void pageReset_CloseWizard()
        {
            Result = true;
            Close();
        }

        private void optExpert_Changed(object sender, RoutedEventArgs e)
        {
            bool bExpert = optExpert.IsChecked == true;

            pageAllgemein.Expert = bExpert;
            pageUmsatz.Expert = bExpert;
            pageZahlung.Expert = bExpert;
            pageOnline.Expert = bExpert;
            pageDrucken.Expert = bExpert;
            pageBackup.Expert = bExpert;
        }

        /// <summary>
        /// Every way of closing, the window's own close button included, closes the pages too.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            wiz.CloseAllPages();
        }

        #endregion

        /// <summary>
        /// alle Optionen speichern
        /// </summary>
        private void SaveOptions()
        {
            pageAllgemein.SaveOptions();
            pageUmsatz.SaveOptions();
            pageZahlung.SaveOptions();
            pageOnline.SaveOptions();
            pageDrucken.SaveOptions();
            pageBackup.SaveOptions();
            pagePfade.SaveOptions();
        }
    }
}
