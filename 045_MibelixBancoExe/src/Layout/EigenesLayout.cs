/*
 * Runs a one-page wizard around tabFarben and ends it in one of two ways. The close button
 * restores the layout string captured at construction and sets Result false. The forward button
 * has the page save its options, writes settings through the serializer and sets Result true. Both
 * paths finish in CloseAll.
 */
using Mibelix.Banco.Option;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Exe.Layout
{
    /// <summary>
    /// Wizard für eigenes Layout
    /// </summary>
    public partial class EigenesLayout : Window
    {
        /// <summary>
        /// Layout as it was when the window was built; only the close handler uses it, handing it
        /// back to SetLayout.
        /// </summary>
        private string mOldLayout;
        private tabFarben tabFarben;

        public bool Result { get; set; }

        public EigenesLayout()
        {
            InitializeComponent();

            // altes Layout
            mOldLayout = BralaLia.Setting.Layout;

            tabFarben = new tabFarben();

            wiz.AddPage("Farben anpassen", this.tabFarben, "");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void wiz_BtnCloseClicked(object sender, EventArgs e)
        {
            Result = false;

            // Reapplies the captured layout so that changes made while the wizard was open are not
            // kept.
            BralaLia.Serializer.SetLayout(mOldLayout);

            CloseAll();
        }

        private void wiz_BtnForwardClicked(object sender, EventArgs e)
        {
            Result = true;

            // The page saves before Write is called, so Write runs only after the page has stored
            // its options.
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
            this.tabFarben.Close();
            Close();
        }

        /// <summary>
        /// alle Optionen speichern
        /// </summary>
        private void SaveOptions()
        {
            tabFarben.SaveOptions();
        }
    }
}
