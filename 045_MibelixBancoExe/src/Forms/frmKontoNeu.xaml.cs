/*
 * Runs the wizard window that creates a new account. The constructor builds every wizard page, but
 * only the start page is added to `wiz`. `Window_Loaded` then moves the wizard forward when the
 * caller has set `BankId` or `KontoTyp`. Most page instances and the result are held in static
 * fields, so they are shared by all instances of the window. `CloseAll` closes the wizard pages
 * and each page, clears the fields, and closes the window, whether the user pressed the close
 * button or the finish button.
 */
using System;
using System.Windows;

using Mibelix.Banco.Procs;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Exe.Tabs;
using Mibelix.Banco.Scraping;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaktionslogik für frmKontoNeu.xaml
    /// </summary>
    public partial class frmKontoNeu
    {
        /// <summary>
        /// Result codes written to the static `Result` field. `Cancel` is 0, which is also the
        /// default value of the field.
        /// </summary>
        public enum eResult
        {
            Cancel = 0,
            HbciEinr = 1,
            KontoOnline = 2, 
            Offline = 3,
            PayPal = 4,
            Ssc = 5,
            Ebics = 6
        }
        public mibelixKontoTyp KontoTyp = 0; ///Kontotyp
        public int BankId = 0;
        /// <summary>
        /// Static, so the value is shared by all instances and is still readable after the window
        /// has closed.
        /// </summary>
        public static frmKontoNeu.eResult Result;  ///Rückgabe Ergebnis


        private KontoNeuStart tabStart;             //Wizardseite Kontoanlage, Start mit Auswahl Methode
        public static KontoNeuOffline tabOffline;        //Wizardseite Offline, Eingabe des Banknamens und BLZ
        public static KontoNeuOfflineTyp tabOfflineTyp;         //Wizardseite Offline, Auswahl des Typs (Giro, Kredit, Depot)
        public static KontoNeuOnlineTyp tabOnline;         //Wizardseite Online, Auswahl des Typs (Giro, Kredit, Depot)
        public static KontoNeuPayPal tabPayPal;         //Wizardseite PayPal
        public static KontoNeuRechnung tabRechnung;         //Wizardseite Rechnung
        public static KontoNeuSsc tabSsc;           //Wizardseite Scraping
        public static clsSscKonto sscKonto;          //Kontoobjekt für SSC

        public frmKontoNeu()
        {
            InitializeComponent();
            // Only the pages that take `wiz` get a reference to the wizard. Only the start page is
            // registered here.
            tabStart = new KontoNeuStart(wiz);
            tabOffline = new KontoNeuOffline();
            tabOfflineTyp = new KontoNeuOfflineTyp(wiz);
            tabOnline = new KontoNeuOnlineTyp(wiz);
            tabPayPal = new KontoNeuPayPal();
            tabRechnung = new KontoNeuRechnung();
            tabSsc = new KontoNeuSsc();
            wiz.AddPage("Start", tabStart);
        }

        /// <summary>
        /// A new account at an access (BankId) or an offline account of a type (KontoTyp): the wizard starts on its page.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // `BankId` wins over `KontoTyp`. With a nonzero `BankId`, the wizard advances without
            // any choice on the start page, and the HBCI option on the online type page is then
            // checked.
            if (BankId != 0)
            {
                wiz.WeiterClick();
                tabOnline.optHbci.IsChecked = true;
            }
            else if (KontoTyp != mibelixKontoTyp.Unknown)
            {
                // The offline option is checked before `WeiterClick` so that the advance happens
                // with the offline choice in place.
                tabStart.rbOffline.IsChecked = true;
                wiz.WeiterClick();
                if (KontoTyp == mibelixKontoTyp.Rechnung) tabOfflineTyp.rbRechnung.IsChecked = true;
            }
        }

        private void wiz_BtnCloseClicked(object sender, EventArgs e)
        {
            CloseAll();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Cleans up only while `wiz` still reports pages.
            if (wiz.Count() > 0) CloseAll();
        }
        
        private void wiz_BtnFinishClicked(object sender, EventArgs e)
        {
            CloseAll();
        }

        private void CloseAll()
        {
            wiz.CloseAllPages();
            if (tabStart != null)
            {
                tabStart.Close();
                tabStart = null;
            }
            if (tabOffline != null)
            {
                tabOffline.Close();
                tabOffline = null;
            }
            if (tabOfflineTyp != null)
            {
                // The two pages constructed with `wiz` have their `Wizard` reference cleared
                // before they are closed.
                tabOfflineTyp.Wizard = null;
                tabOfflineTyp.Close();
                tabOfflineTyp = null;
            }
            if (tabOnline != null)
            {
                tabOnline.Wizard = null;
                tabOnline.Close();
                tabOnline = null;
            }
            if (tabPayPal != null)
            {
                tabPayPal.Close();
                tabPayPal = null;
            }
            if (tabRechnung != null)
            {
                tabRechnung.Close();
                tabRechnung = null;
            }
            if (tabSsc != null)
            {
                tabSsc.Close();
                tabSsc = null;
            }
            // The window itself is closed last, after every page reference has been released.
            Close();
        }
    }
}
