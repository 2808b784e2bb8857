namespace Mibelix.Banco.Login
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for frmWizard.xaml
    /// </summary>
    public partial class Wizard : Window
    {
        private Start tabStart;
        private NeuUser tabNeuUser;
        private Pfade tabPfade;
        private Users tabUsers;
        private UserDat tabUserDat;
        private DatenAlt tabDatenAlt;
        private UmstiegStart tabUmstiegStart;
        private UmstiegAnleitung tabUmstiegAnleitung;
        private bool mbFirstUser;   // Übergabeparameter in new()
        private bool mbResult = false;
        private string msNewUserName;

        public Wizard()
        {
            DoInit();
        }

        /// <summary>
        /// Übergabe ob ein neuer Benutzer erstellt oder der erste generiert wird
        /// </summary>
        /// <param name="bFirstUser">True = Erster Benutzer, Tab Start ist sichtbar</param>
        public Wizard(bool bFirstUser)
        {
            mbFirstUser = bFirstUser;
            DoInit();
        }

        /// <summary>
        /// Ergebnis anhand dessen der neue Benutzer erstellt wird (Datenbank usw.)
        /// </summary>
        public bool Result { get { return mbResult; } }

        /// <summary>
        /// Da im Wizard nicht anhand des Dialogresult gegangen wird, ob er beendet wurde,
        /// muss hier auf Button Fertigstellen gesetzt werden
        /// Eigenschaft kann von außen gelesen werden
        /// </summary>
        public bool DemoDaten { get; set; }

        /// <summary>
        /// Gesetzt werden bei erster Erfassung. Von außen lesbar
        /// </summary>
        public bool Umstieg { get; set; }

        public string NewUserName { get { return tabUserDat != null ? tabUserDat.txtUser.Text : msNewUserName; } }

        /// <summary>
        /// mbFirstUser must be set before this runs. The first page is Start for the first user and
        /// NeuUser otherwise, and each page is then given this window through Init.
        /// </summary>
        private void DoInit()
        {
            InitializeComponent();
            this.Owner = Global.Owner;
            if (mbFirstUser) tabStart = new Start();
            tabUserDat = new UserDat();
            tabPfade = new Pfade();
            tabUsers = new Users();
            tabNeuUser = new NeuUser();
            tabDatenAlt = new DatenAlt();
            tabUmstiegAnleitung = new UmstiegAnleitung();
            tabUmstiegStart = new UmstiegStart();
            if (mbFirstUser)
            {
                wiz.AddPage("Willkommen", tabStart, "");
                tabStart.Init(this);
            }
            else
            {
                wiz.AddPage("Neuer Benutzer", tabNeuUser, "");
                tabNeuUser.Init(this);

            }
        }

        private void wiz_BtnCloseClicked(object sender, EventArgs e)
        {
            CloseAll();
        }
       
        private void wiz_BtnForwardClicked(object sender, EventArgs e)
        {
        }


        private void CloseAll()
        {
            // tabStart exists only in first-user mode. Every other tab is always created in
            // DoInit, and CloseAll is only safe to call once.
            if (tabStart != null) tabStart.Close();
            tabNeuUser.Close();
            tabPfade.Close();
            tabUsers.Close();
            tabUserDat.Close();
            tabDatenAlt.Close();
            tabUmstiegAnleitung.Close();
            tabUmstiegStart.Close();
            msNewUserName = tabUserDat.txtUser.Text;
            tabStart = null;
            tabNeuUser = null;
            tabPfade = null;
            tabUsers = null;
            tabUserDat = null;
            tabDatenAlt = null;
            tabUmstiegAnleitung = null;
            tabUmstiegStart = null;
            Close();
        }

        public void RemoveAllAfterCurrent()                         // Loiescht die Tabs, die verfolgen
        {
            wiz.RemoveAllPagesAfter(wiz.GetCurrentPage());
        }

        public void ShowTabsDemoDaten()
        {
            wiz.RemoveAllButFirstPage();
        }

        public void ShowTabsFirstUser()
        {
            // These methods keep page 0 and rebuild the pages after it from the option chosen
            // there. The label given to AddPage marks the last page.
            wiz.RemoveAllButFirstPage();
            wiz.AddPage("Benutzer-Daten", tabUserDat, "Fertigstellen");
        }

        public void ShowTabsFirstUmzugOderAlt()
        {
            wiz.RemoveAllButFirstPage();
            wiz.AddPage("Vorhandene Daten", tabDatenAlt, "");
            tabDatenAlt.Init(this);
        }

        public void ShowTabsUmstieg()
        {
            wiz.RemoveAllButFirstPage();
            wiz.AddPage("Umstieg", tabUmstiegStart, "");
            wiz.AddPage("Anleitung", tabUmstiegAnleitung, "");
            wiz.AddPage("Benutzer-Daten", tabUserDat, "Fertigstellen");
        }

        public void ShowTabsNeuUser()
        {
            wiz.RemoveAllButFirstPage();
            wiz.AddPage("Benutzer-Daten", tabUserDat, "Fertigstellen");
        }

        public void ShowTabsAlteDaten()
        {
            wiz.RemoveAllButFirstPage();
            wiz.AddPage("Pfade", tabPfade, "");
            tabPfade.Init(this);
        }

        public void ShowTabsBackupDb(string DbFile)
        {
            wiz.RemoveAllPagesAfter(wiz.GetCurrentPage());
            wiz.AddPage("Pfade", tabPfade, "");
            tabPfade.Init(this, true, DbFile);
        }

        public void ShowTabsAlteDaten2(UserData user)
        {
            wiz.AddPage("Benutzer", tabUsers, "");
            tabUsers.User = user;
        }

        public void ShowTabsFirstAlteDaten()
        {
            // Keeps pages 0 and 1, which are Start and the page tied to the demo choice, and drops
            // everything after them.
            wiz.RemoveAllPagesAfter(1);                          // 0=Start, 1=Start Demo bezogen
            wiz.AddPage("Pfade", tabPfade, "");
            tabPfade.Init(this);
        }

        public void ShowTabsFirstUmzug()
        {
            // Keeps Start, Vorhandene Daten and the page tied to the demo choice.
            wiz.RemoveAllPagesAfter(2);                          // 0=Start, 1=Vorhandene Daten, 2=Start Demo bezogen
        }

        /// <summary>
        /// Button Fertigstellen angeklickt: Durch den Endlosmodus reicht es hier die Variable zu setzen, 
        /// ausgewertet wird der Dialog aber nicht anhand eines gesetzter Abbruchs oder OK-Buttons.
        /// </summary>
        private void wiz_BtnFinishClicked(object sender, EventArgs e)
        {
            // DemoDaten and Umstieg are set only when finishing from the Start page: the demo
            // choice sets DemoDaten, the Umstieg choice sets Umstieg.
            if (wiz.GetPage() == tabStart)            // Hier nur Prüfen, ob Button "Fertigstellen" auf der Startseite gedrückt wurde
            {
                if (tabStart.optDemo.IsChecked.Value)
                {
                    DemoDaten = true;
                }
                else if (tabStart.optUmstieg.IsChecked.Value)
                {
                    Umstieg = true;
                }
            }
            // Result is true only when Finish is clicked. Closing the window through the close
            // button leaves it false.
            mbResult = true;
            CloseAll();
        }

    }
}
