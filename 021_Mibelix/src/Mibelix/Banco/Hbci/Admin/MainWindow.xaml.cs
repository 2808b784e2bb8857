/*
 * Runs a WPF administration window for the HBCI/FinTS bank accesses stored in the BankDaten table.
 * When the window loads, the user logs in, the connection kept in mDb is opened, and the accesses
 * whose security mode passes a filter are listed. Selecting an access enables the action buttons.
 * The BPD, sync, account and protocol buttons each create a new MibelixSend and pass it the
 * selected BankID and mDb. Each then shows the send log in the protocol tab and, on success, the
 * bank parameters read back through MibelixBPD. Unhandled dispatcher exceptions are shown in a
 * message box and do not end the program.
 */
using Mibelix;
using Mibelix.Banco.Db;
using Mibelix.Banco.Hbci.Einr;
using Mibelix.Banco.Login;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Secure;
using Mibelix.Banco.Send;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

namespace Mibelix.Banco.Hbci.Admin
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Database connection opened in UserLogin from the name that the login returns. LadeBanken
        /// and every bank action pass it on, and it stays null until the login succeeds.
        /// </summary>
        Mibelix.Banco.Db.Connection mDb;
       


        public MainWindow()
        {
            try
            {

   
                // Subscribed first, so exceptions raised later on this window's dispatcher, such
                // as in button handlers, go to OnDispatcherUnhandledException. The catch below
                // only covers construction.
                this.Dispatcher.UnhandledException += OnDispatcherUnhandledException;

                InitializeComponent();
                // The title is the software name read from the BralaLia settings, followed by a
                // fixed suffix.
                this.Title = Mibelix.Banco.Option.BralaLia.GetSetting(Mibelix.Banco.Option.BralaLia.mibelixSettings.mibelixNameOfSoftware) + " HBCI/FinTS Administrator";           
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler:\n" + ex.ToString(), "EBICS Admin MainWindow");
            }
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            string message = "Ein Fehler ist aufgetreten:\n" + e.Exception.ToString() ;

            MessageBox.Show(message, "Fehler beim HBCI Admin", MessageBoxButton.OK, MessageBoxImage.Error);
            // Marking the exception as handled stops WPF from ending the application, so the
            // window stays usable after the message is closed.
            e.Handled = true;      
        }



        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Login runs once the window is shown, and Clear then puts placeholder text in both
            // tabs. Application.Shutdown inside UserLogin does not return early, so Clear still
            // runs.
            UserLogin();
            Clear();
        }
        string mBpdPath = "";

        private void BtnBPD_Click(object sender, RoutedEventArgs e)
        {
            clsBankDaten selectedBank = lstBanken.SelectedItem as clsBankDaten;
            if (selectedBank != null)
            {
                Mibelix.Banco.Send.MibelixSend send = new MibelixSend();

                // HoleBPD fetches the bank parameters for this access. The log is shown below
                // whether or not the call succeeded.
                bool ok = send.HoleBPD(selectedBank.BankID, mDb, this);
                if(ok)
                {
                    MessageBox.Show("Bankparameter wurden erfolgreich abgerufen");

                  
                   
                  
                    ShowBPDs(selectedBank);

                }

                ShowProtokoll(send.GetLog());
                send = null;
             }
        }

        private void Dlg_Finished(object dialog)
        {
            MibelixDialogBase mibelixDialog = dialog as MibelixDialogBase;
            if (mibelixDialog != null)
            {
                
            }
        }
        private void Dlg_SocketFehler(string source, string description)
        {
            txtLog.AppendText("SocketFehler: " + description);
        }

        private void Dlg_ShowInfo(string sInfo)
        {
            txtLog.AppendText(sInfo);
        }

        /// <summary>
        /// Enables the BPD tab and rewrites txtBpd from the parameters that MibelixBPD.Load reads
        /// for the bank code and the fixed HBCI version 300. It writes one line for each of these:
        /// bank name, bank code, versions, segment count, each TAN method, and each business
        /// transaction with its highest version.
        /// </summary>
        private void ShowBPDs(clsBankDaten bank)
        {
            tabBpd.IsEnabled = true;
            // GetZugangsDaten also clears txtBpd and txtLog. Every caller then sets txtLog.Text
            // through ShowProtokoll, which replaces the line written there.
            MibelixZugang z = GetZugangsDaten(bank);
            

                MibelixBPD bpd = new MibelixBPD();
                  bpd.Load(z.BLZ, z.HbciVersion);

                    txtBpd.Clear(); 
               AddBpd (  bpd.BankName);
                AddBpd ( bpd.BLZ);
                AddBpd("HBCI-Versionen: " + bpd.HbciVersionen);
              AddBpd ( "Segmente: " + bpd.Segmente.Count.ToString());
                AddBpd("Verfügbare TAN-Verfahren: " + bpd.TANVerfahren.Count.ToString());

                for (int j = 0; j < bpd.TANVerfahren.Count; j++)
                {
                    MibelixTANVerfahren v = bpd.TANVerfahren[j];

                    AddBpd(v.Verfahren + "  " + v.Name + "  " + v.TechID + "  " + v.Text + " " + v.ZKAVerfahren);
                }

                AddBpd( "GV-Count: " + bpd.GVs.Count.ToString());

                for (int j = 0; j < bpd.GVs.Count; j++)
                {
                    GVErlaubt gv = bpd.GVs.GVs[j];

                    AddBpd(gv.Kennung + " " + gv.Text + " MaxVer=" + gv.MaxVersion().ToString());
                }
          
        }

        private void ShowUPDs(MibelixUPD upd)
        {
            AddBpd("---------- UPDs -----------");
           AddBpd(upd.KundenID);
            foreach (MibelixUPDKonto konto in upd.Konten)
            {
                AddBpd(konto.Nummer + "  " + konto.Name + "  " + konto.BLZ);

            }
        }

        /// <summary>
        /// Assigning Text replaces the whole log instead of appending to it.
        /// </summary>
        private void ShowProtokoll(string text)
        {
            tabProtokoll.IsEnabled = true;
            txtLog.Text = text;
        }

        /// <summary>
        /// Each status segment is regenerated as text and appended on its own line. The box is not
        /// cleared first, so text from an earlier call stays above the new output.
        /// </summary>
        private void ShowStatus(List<MibelixSegment> stati)
        {
            tabStatus.IsEnabled = true;
            if (stati.Count == 0) txtStatusprotokoll.Text = "Keine Status-Segmente vorhanden";
            else
            {
                foreach (MibelixSegment segment in stati)
                {
                    txtStatusprotokoll.AppendText( segment.Generate() + Environment.NewLine);
                }
            }
        }

        /// <summary>
        /// Copies the selected access into a MibelixZugang. HbciVersion is always 300, whatever the
        /// stored row holds, and both text boxes are cleared as a side effect.
        /// </summary>
        MibelixZugang GetZugangsDaten(clsBankDaten bank)
        {
            MibelixZugang z = new MibelixZugang();

            z.BLZ = bank.Blz;
            z.URL = bank.URL;
            z.Port = bank.Port;
            z.HbciVersion = 300;
            z.Modus = bank.Modus;
            z.Medium = bank.Medium;
            z.Benutzerkennung = bank.Benutzer;
            z.KundenID = bank.KundenID;
            txtBpd.Clear();
            txtLog.Clear();
            txtLog.AppendText("Zugangsdaten gesetzt" + Environment.NewLine);
            return z;

        }

        void AddBpd(string text)
        {
            txtBpd.AppendText(text + "\n");
         
        }

        private void btnSync_Click(object sender, RoutedEventArgs e)
        {
            clsBankDaten selectedBank = lstBanken.SelectedItem as clsBankDaten;
            if (selectedBank != null)
            {
                Mibelix.Banco.Send.MibelixSend send = new MibelixSend();
                MibelixKonten konten = new MibelixKonten(mDb);
               // Runs HbciAdmin in sync mode, passing along the konten object built on mDb. The
               // BPD view is refreshed only on success, while the log is always shown.
               bool ok = send.HbciAdmin(MibelixHbciAdmin.AdminModus.mibelixSyncAdmin, selectedBank.BankID, mDb, konten, this);
                if (ok)
                {
                    ShowBPDs(selectedBank);
                }
                ShowProtokoll(send.GetLog());
                send = null;
            }
        }

        private void BtnKonten_Click(object sender, RoutedEventArgs e)
        {
            clsBankDaten selectedBank = lstBanken.SelectedItem as clsBankDaten;
            if (selectedBank != null)
            {
                Mibelix.Banco.Send.MibelixSend send = new MibelixSend();
                Mibelix.Banco.Procs.MibelixKonten konten = new Procs.MibelixKonten(mDb);
                // Same flow as btnSync_Click, but with the mode that requests the account list.
                bool ok = send.HbciAdmin(MibelixHbciAdmin.AdminModus.mibelixGetRequestKonten, selectedBank.BankID, mDb, konten, this);
                if (ok)
                {

                    ShowBPDs(selectedBank);

                }

                ShowProtokoll(send.GetLog());

            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            txtBpd.Clear();
            txtLog.Clear();
        }

        /// <summary>
        /// Login fills dbname through its ref argument, and the connection is opened from that
        /// name. A failed login, or a null connection, tells the application to shut down.
        /// </summary>
        void UserLogin()
        {
            int empty = 0;
            string nix = "";
            string dbname = "";

            Global.Owner = this;
            MibelixLogin login = new MibelixLogin();
            bool ok = login.Login(ref empty, ref nix, ref dbname);
            if (ok)
            {
                mDb = clsSecure.OpenConnection(dbname);
                if (mDb == null)
                {
                    MessageBox.Show(clsSecure.LastError, "Login", MessageBoxButton.OK, MessageBoxImage.Error);
                    Application.Current.Shutdown();
                }
                LadeBanken();
            }
            else
            {
                Application.Current.Shutdown();
            }
        }

        void LadeBanken()
        {
            // Reads every BankDaten row. Only rows that pass the security-mode test below become
            // list entries.
            Mibelix.Banco.Db.RecordSet bankdaten = new Db.RecordSet("SELECT * FROM BankDaten", mDb);
            lstBanken.Items.Clear();

            while (!bankdaten.EOF)
            {

                Mibelix.Banco.Procs.HbSecModus sm = (Mibelix.Banco.Procs.HbSecModus)bankdaten.GetLong("Sicherheitsmodus");
                // Only modes from 0 up to mibelixPIN_EB are listed, and mibelixPIN_MD5 is left
                // out, so other accesses never appear in the list.
                if (sm >= 0 && sm <= Procs.HbSecModus.mibelixPIN_EB && sm != Procs.HbSecModus.mibelixPIN_MD5)
                {
                clsBankDaten b = new clsBankDaten();
                b.BankID = bankdaten.GetLong("ID");
                b.BankName = bankdaten.GetValue("BankName");
                b.Benutzer = bankdaten.GetValue("Benutzerkennung");
                b.Blz = bankdaten.GetValue("Bankleitzahl");
                b.MediumName = bankdaten.GetValue("MediumName");
                b.KundenID = bankdaten.GetValue("KundenID");
                b.Medium = (Mibelix.Banco.Procs.HbMedium)bankdaten.GetLong("Sicherheitsmedium");
                b.Modus = (Mibelix.Banco.Procs.HbSecModus)bankdaten.GetLong("Sicherheitsmodus");
                b.URL = bankdaten.GetValue("Kommunikationsadresse");
                b.Port = (int)bankdaten.GetLong("Port");
                lstBanken.Items.Add(b);
                b = null;
                }

                bankdaten.MoveNext();
            }
                   // After a reload nothing is selected, so all action buttons start disabled
                   // until lstBanken_SelectionChanged enables them.
                   btnSync.IsEnabled = false;
                btnBPD.IsEnabled = false;
                btnKonten.IsEnabled = false;
            btnProtokoll.IsEnabled = false;
            btnPinAendern.IsEnabled = false;
        }

        private void lstBanken_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            clsBankDaten selectedBank = lstBanken.SelectedItem as clsBankDaten;
            if (selectedBank != null)
            {
                
                btnSync.IsEnabled = true;
                btnBPD.IsEnabled = true;
                btnKonten.IsEnabled = true;
                btnProtokoll.IsEnabled = true;

                // PIN change is offered for PIN mode, or for any mode on a diskette medium.
                // btnPinAendern_Click uses the same PIN-mode test to choose its path.
                if (selectedBank.Modus == Procs.HbSecModus.mibelixPIN)
                {
                    btnPinAendern.IsEnabled = true;
                }
                else if (selectedBank.Medium == Procs.HbMedium.mibelixDiskette)
                {
                    btnPinAendern.IsEnabled = true;
                }
                else
                {
                    btnPinAendern.IsEnabled = false;
                }
            }
            // Runs even when the selection has become empty, so both tabs return to placeholder
            // text on every change.
            Clear();
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            MibelixHbciEinr hbci = new Einr.MibelixHbciEinr();
            bool ok = hbci.Start(mDb, this);

            // The list is reloaded whatever Start returned. A newly set up access then appears,
            // and the buttons are disabled again.
            LadeBanken();
        }

        /// <summary>
        /// Sets the placeholder texts shown until an action for the current selection writes its
        /// own output.
        /// </summary>
        private void Clear()
        {
            txtBpd.Clear();
            txtBpd.AppendText("Für diesen Zugang wurden noch keine Bankparameter abgerufen");
            txtLog.Clear();
            txtLog.AppendText("Für diesen Zugang gibt es noch kein Protokoll");

        }

        private void btnPinAendern_Click(object sender, RoutedEventArgs e)
        {
            clsBankDaten selectedBank = lstBanken.SelectedItem as clsBankDaten;
            if (selectedBank != null)
            {
                Mibelix.Banco.Send.MibelixSend send = new MibelixSend();
                Mibelix.Banco.Procs.MibelixKonten konten = new MibelixKonten(mDb);
                // In PIN mode the PIN is changed through an HBCI admin dialog and its log is
                // shown. Otherwise, which by the button rule means a diskette medium,
                // HbciChangeMediumPin is used and no log is shown.
                if (selectedBank.Modus == Procs.HbSecModus.mibelixPIN)
                {

                    bool ok = send.HbciAdmin(MibelixHbciAdmin.AdminModus.mibelixChangePIN, selectedBank.BankID, mDb, konten, this);
                    if (ok)
                    {
                    }

                    ShowProtokoll(send.GetLog());
                }
                else
                {
                    bool ok = send.HbciChangeMediumPin(selectedBank.BankID, mDb);
                    if (ok)
                    {

                    }
                }
           }
        }

        private void btnProtokoll_Click(object sender, RoutedEventArgs e)
        {
            clsBankDaten selectedBank = lstBanken.SelectedItem as clsBankDaten;
            if ( selectedBank != null)
            {
                Mibelix.Banco.Send.MibelixSend send = new MibelixSend();
                Mibelix.Banco.Procs.MibelixKonten konten = new Procs.MibelixKonten(mDb);
                // Starts empty. HbciProtokoll is given the list, and ShowStatus afterwards
                // displays whatever it then holds.
                List<MibelixSegment> stati = new List<MibelixSegment>();
                bool ok = send.HbciProtokoll( selectedBank.BankID, mDb, konten, this, stati);
                if (ok)
                {

                    ShowBPDs(selectedBank);
                    ShowStatus(stati);

                }

                ShowProtokoll(send.GetLog());
                send = null;

            }
        }
    }
}
