/*
 * Welcome wizard with four pages, a general one and one per edition, each built from a tab control
 * created in the constructor. Every close path (close button, finish, page button, unload) goes
 * through CloseAll. Result holds the answer passed by the page button.
 */
using System;
using System.Windows;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaktionslogik für frmWillkommen.xaml
    /// </summary>
    public partial class frmWillkommen : MibelixFormBase
    {
        public bool Result = false;

        private Exe.Tabs.TabWillkommen tabWillkommen;
        private Exe.Tabs.TabSpezial tabSpezial;
        private Exe.Tabs.TabProfi tabProfi;
        private Exe.Tabs.TabBusiness tabBusiness;

        public frmWillkommen()
        {
            InitializeComponent();

            tabWillkommen = new Tabs.TabWillkommen();
            tabSpezial = new Tabs.TabSpezial();
            tabProfi = new Tabs.TabProfi();
            tabBusiness = new Tabs.TabBusiness();

            wiz.AddPage("Willkommen", tabWillkommen, "");
            wiz.AddPage("Neu ab Spezial-Version", tabSpezial, "");
            wiz.AddPage("Neu ab Profi-Version", tabProfi, "");
            wiz.AddPage("Neu ab Business-Version", tabBusiness, "");
        }

        private void TabUebersicht_ButtonClick(bool ja)
        {
            // Set before closing so the caller can read the answer once the window is gone.
            Result = ja;
            CloseAll();
        }

        private void wiz_BtnCloseClicked(object sender, EventArgs e)
        {
            CloseAll();
        }

        private void CloseAll()
        {
            wiz.CloseAllPages();

            // The null check makes the page cleanup and Close run only once. Later calls, such as
            // from Unloaded after Close, only reach CloseAllPages.
            if (tabWillkommen != null)
            {
                tabWillkommen.Close();
                tabWillkommen = null;

                tabSpezial.Close();
                tabSpezial = null;

                tabProfi.Close();
                tabProfi = null;

                tabBusiness.Close();
                tabBusiness = null;

                Close();
            }            
        }

        private void MibelixFormBase_Unloaded(object sender, RoutedEventArgs e)
        {
            CloseAll();
        }

        private void wiz_BtnFinishClicked(object sender, EventArgs e)
        {
            CloseAll();
        }
    }
}
