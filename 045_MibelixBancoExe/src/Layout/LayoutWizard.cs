/*
 * Runs a two-page wizard over tabAll and tabTab. Closing reapplies the layout string read at
 * construction and sets Result false. Going forward has both pages save their options, writes
 * settings through the serializer and sets Result true. Either way CloseAll closes the wizard
 * pages, then each tab, then the window.
 */
using Mibelix.Banco.Option;
using System;
using System.Windows;

namespace Mibelix.Banco.Exe.Layout
{
    /// <summary>
    /// Wizard für Layout
    /// </summary>
    public partial class LayoutWizard : Window
    {
        /// <summary>
        /// Layout string read before either page is created; only the close path uses it.
        /// </summary>
        private string mOldLayout;
        private Allgemein tabAll;
        private Tabellen tabTab;

        public bool Result { get; set; }

        public LayoutWizard()
        {
            InitializeComponent();

            // altes Layout
            mOldLayout = BralaLia.Setting.Layout;

            tabAll = new Allgemein();
            tabTab = new Tabellen();

            wiz.AddPage("Layout", tabAll, "");
            wiz.AddPage("Tabellen", tabTab, "");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void wiz_BtnCloseClicked(object sender, EventArgs e)
        {
            Result = false;

            // Reapplies the captured value, so layout changes made on either page are discarded.
            BralaLia.Serializer.SetLayout(mOldLayout);

            CloseAll();
        }

        private void wiz_BtnForwardClicked(object sender, EventArgs e)
        {
            Result = true;

            // Both pages save before Write, so Write runs only after each has stored its options.
            SaveOptions();

            BralaLia.Serializer.Write();

            CloseAll();
        }

        /// <summary>
        /// die angefragte Seite anzeigen
        /// </summary>
        public void ShowPage(string TabName)
        {
            wiz.ShowPage(TabName);
        }

        /// <summary>
        /// alle Seiten schließen.
        /// </summary>
        private void CloseAll()
        {
            wiz.CloseAllPages();
            this.tabAll.Close();
            // With the fields nulled, a later SaveOptions or second CloseAll would throw
            // NullReferenceException, so CloseAll must be the last call on this window.
            this.tabAll = null;
            this.tabTab.Close();
            this.tabTab = null;
            Close();
        }

        /// <summary>
        /// alle Optionen speichern
        /// </summary>
        private void SaveOptions()
        {
            tabAll.SaveOptions();
            tabTab.SaveOptions();
        }
    }
}
