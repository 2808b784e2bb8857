/*
 * Implements the main window of a WPF demo for a banking API: login, account list, balance and
 * transaction queries, single payments and collective orders. Most handlers follow the same path:
 * GetKontoID parses the account selected in lstKonten, mBanCo.Online.Init and Add create an order,
 * the order is filled, Online.Send transmits it, and zeigeAuftragsStatus prints the result through
 * Out into txtOut. The account list must be filled by btnKonten_Click before GetKontoID can return
 * a nonzero ID. SammelAuftrag is the one piece of state kept between clicks: it holds a collective
 * order across several button presses until it is sent or saved.
 */
using Mibelix.Banco.NetApi;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace MibelixNetApi_Demo {
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window {
        /// <summary>
        /// Null when the MibelixApi constructor throws; every handler below dereferences it without a
        /// check.
        /// </summary>
        private MibelixApi mBanCo;
        /// <summary>
        /// Collective order built up over several clicks; null means none is in progress, and the
        /// send, save and full-send paths set it back to null afterwards.
        /// </summary>
        private clsAuftrag SammelAuftrag = null;
        private string BanCoPfad = "";


        public MainWindow() {
            // The handler is attached before InitializeComponent, so exceptions raised on this
            // dispatcher during setup are also routed to it.
            Dispatcher.UnhandledException += Dispatcher_UnhandledException;
            InitializeComponent();
            try {
                // If this throws, the catch shows the exception message and type, then a second
                // message box, and the window still opens.
                mBanCo = new MibelixApi();
            } catch (Exception ex) {
                MessageBox.Show(ex.Message + Environment.NewLine + ex.GetType().Name, "Fehler");
                MessageBox.Show("MIBELIX-BanCo 9 ist nicht installiert.", "Fehler");
            }
        }
        private void Dispatcher_UnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e) {
            MessageBox.Show($"Ein Fehler ist aufgetreten:\n{e.Exception?.ToString()}", "Fehler aufgetreten", MessageBoxButton.OK, MessageBoxImage.Error);
            // Marking the exception as handled stops WPF from terminating the application, so the
            // window keeps running after the message box.
            e.Handled = true;
        }
        private void ReadBanCoPfad() {
            // The third argument is the default returned when the value is absent; the
            // null-or-empty check below also covers a missing key.
            var rootPath = (string)Microsoft.Win32.Registry.GetValue(
                @"HKEY_LOCAL_MACHINE\SOFTWARE\MIBELIX AG\MIBELIX-BanCo9\Path", "Root", "");
            if (!String.IsNullOrEmpty(rootPath)) {
                // A trailing backslash is appended so later code can concatenate file names
                // directly onto the path.
                if (!rootPath.EndsWith("\\")) rootPath = rootPath + "\\";
                BanCoPfad = rootPath;
            }
        }

        private void chkAskBeforeSend_Click(object sender, RoutedEventArgs e) {
        }

        private void btnKonten_Click(object sender, RoutedEventArgs e) {
            MibelixKontoDaten KontoDaten;
            string KTyp;

            // The list is cleared only after a successful read; on failure the old entries stay
            // and only the error text is printed.
            if (mBanCo.Konten.Read()) {
                lstKonten.Items.Clear();
                if (mBanCo.Konten.Count == 0) {
                    lstKonten.Items.Add("keine Konten vorhanden");
                } else {
                    for (int i = 0; i < mBanCo.Konten.Count; i++) {
                        KontoDaten = mBanCo.Konten.Item(i);
                        // Known account types map to display labels; any other type falls back to
                        // the enum member's name.
                        switch (KontoDaten.KontoTyp) {
                            case mibelixKontoTyp.Mibelix_KT_Depot: KTyp = "Depot-Konto"; break;
                            case mibelixKontoTyp.Mibelix_KT_OfflineDepot: KTyp = "Offline-Depot"; break;
                            case mibelixKontoTyp.Mibelix_KT_Online: KTyp = "Online-Konto"; break;
                            case mibelixKontoTyp.Mibelix_KT_Offline: KTyp = "Offline-Konto"; break;
                            case mibelixKontoTyp.Mibelix_KT_PayPal: KTyp = "PayPal-Konto"; break;
                            default: KTyp = KontoDaten.KontoTyp.ToString(); break;
                        }
                        // The leading "ID: " prefix is the format that GetKontoID parses, so
                        // changing this layout breaks account selection in every other handler.
                        lstKonten.Items.Add(KontoDaten.KontoID + ": " + KontoDaten.KontoNummer + "  " + KontoDaten.KontoName + "  " + KTyp + "  " + KontoDaten.BankName);
                    }
                }
            } else Out(mBanCo.Error.Text);
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e) {
            int UserID = 0;
            string User = "";

            // The license key has to be accepted before Login is attempted; either failure shows
            // the API's error text in a message box.
            if (mBanCo.SetLicenseKey(txtKey.Text)) {
                User = txtUserName.Text;
                // UserID and User are passed by ref, so the API can return values in them; the
                // user name it returns is written back to the text box.
                if (mBanCo.User.Login(ref UserID, ref User, txtPasswort.Text)) {
                    txtUserName.Text = User;
                } else MessageBox.Show(mBanCo.Error.Text);
            } else MessageBox.Show(mBanCo.Error.Text);
            // Runs whether or not login succeeded, so the status label always reflects the API's
            // current state.
            zeigeLoginStatus();
        }
        /// <summary>
        /// Logout
        /// 
        /// </summary>
        private void btnLogout_Click(object sender, RoutedEventArgs e) {
            mBanCo.User.Logout();
            lstKonten.Items.Clear();
            zeigeLoginStatus();
        }

        private void btnSaldoAbruf_Click(object sender, RoutedEventArgs e) {
            clsAuftrag ao;
            // A return of 0 means no usable account, and GetKontoID has already shown a message
            // box for most of those cases.
            int KontoID = GetKontoID;
            if (KontoID > 0) {
                mBanCo.Online.Init();
                ao = mBanCo.Online.Add(KontoID);
                // SaldoAbruf only prepares the balance request on the order; nothing is sent until
                // Online.Send.
                if (ao.SaldoAbruf()) {
                    if (mBanCo.Online.Send(true)) {
                        if (ao.Status == eStatus.Mibelix_Auftr_Erfolgreich) {
                            // After a successful fetch the account list is read again, so
                            // zeigeSaldo shows the updated balance rather than the previous one.
                            if (mBanCo.Konten.Read()) zeigeSaldo(KontoID);
                        } else { }
                        zeigeAuftragsStatus(ao);
                    }
                } else Out(mBanCo.Error.Text);
            }
        }

        private void btnSaldoAnzeige_Click(object sender, RoutedEventArgs e) {
            int KontoID = GetKontoID;
            zeigeSaldo(KontoID);
        }

        private void btnSammelCount_Click(object sender, RoutedEventArgs e) {
            // SammelEinzelCount is read only when a collective order exists; otherwise the user is
            // asked to add an entry first.
            if (SammelAuftrag == null) MessageBox.Show("Bitte erst einen Einzelauftrag hinzufügen");
            else MessageBox.Show("Der Sammelauftrag enhält " + SammelAuftrag.SammelEinzelCount + " Einzelaufträge");
        }

        private void btnSammelEinzel_Click(object sender, RoutedEventArgs e) {
            int KontoID = GetKontoID;
            if (KontoID > 0) {
                // The first click creates the collective order; later clicks keep adding entries
                // to that same order.
                if (SammelAuftrag == null) {
                    mBanCo.Online.Init();
                    SammelAuftrag = mBanCo.Online.Add(KontoID);
                }
                // The payment dialog fills SammelAuftrag.Daten, and those data are then appended
                // as one more single entry; if the dialog is cancelled, nothing is added.
                if (SetzeZahlDaten(SammelAuftrag)) {
                    SammelAuftrag.AddSammelEinzel(SammelAuftrag.Daten);
                }
            }
        }

        private void btnSammelSend_Click(object sender, RoutedEventArgs e) {
            if (SammelAuftrag == null) MessageBox.Show("Bitte fügen Sie zuerst mindestens einen Einzelauftrag hinzu");
            else {
                // Type, creditor ID, sequence and date are applied just before WriteSammel, so
                // they apply to every entry collected so far.
                SammelAuftrag.SammelTyp = eSammelTyp.EinzugSammel;
                SammelAuftrag.GlaeubigerID = "DE98ZZZ09999999999";
                SammelAuftrag.Sequenz = "RCUR";
                SammelAuftrag.Datum = "20190510";
                SammelAuftrag.WriteSammel("name");

                if (mBanCo.Online.Send(false)) {
                    zeigeAuftragsStatus(SammelAuftrag);
                };
                // Cleared even when Send fails, so the next entry click starts a new collective
                // order.
                SammelAuftrag = null;
            }
        }

        /// <summary>
        /// Builds a complete direct-debit collective order in one pass: create it, set its header
        /// fields, add two fixed entries through AddDaten, write it and send it.
        /// </summary>
        private void cmdSendKomplett_Click() {
            int KontoID = GetKontoID;

            mBanCo.Online.Init();
            SammelAuftrag = mBanCo.Online.Add(KontoID);

            SammelAuftrag.SammelTyp = eSammelTyp.EinzugSammel;
            SammelAuftrag.GlaeubigerID = "DE98ZZZ09999999999";
            SammelAuftrag.Sequenz = "RCUR";
            SammelAuftrag.Datum = "20190510";

            // AddDaten needs SammelAuftrag to be assigned, which the line above guarantees.
            AddDaten();

            SammelAuftrag.WriteSammel("name");

            if (mBanCo.Online.Send(false)) {
                zeigeAuftragsStatus(SammelAuftrag);
            }
            SammelAuftrag = null;
        }

        private void btnUmsAbruf_Click(object sender, RoutedEventArgs e) {
            clsAuftrag ao;
            int KontoID = GetKontoID;
            if (KontoID > 0) {
                mBanCo.Online.Init();
                ao = mBanCo.Online.Add(KontoID);
                // UmsatzAbruf is called with two empty strings, and the transactions are fetched
                // only when Send runs.
                if (ao.UmsatzAbruf("", "")) {
                    if (mBanCo.Online.Send(true)) {
                        if (ao.Status == eStatus.Mibelix_Auftr_Erfolgreich) {
                            Out("Abruf erfolgreich");
                            // MT940 holds the transaction text returned for the order.
                            Out(" MT940 = " + ao.MT940);
                        } else { }
                        zeigeAuftragsStatus(ao);
                    }
                } else Out(mBanCo.Error.Text);
            }
        }

        private void btnUmsAnzeige_Click(object sender, RoutedEventArgs e) {
            int KontoID = GetKontoID;

            if (KontoID > 0) {
                // Reads stored transactions for the account using a fixed start-date string and an
                // empty second argument.
                if (mBanCo.Umsatz.Read(KontoID, "20230101", "")) {
                    if (mBanCo.Umsatz.Count > 0) {
                        // Each line shows booking date, booking text, the first purpose line and
                        // the amount; the combined MT940 text follows after the loop.
                        for (int i = 0; i < mBanCo.Umsatz.Count; i++) Out(mBanCo.Umsatz.Item(i).Buchungsdatum + "  " + mBanCo.Umsatz.Item(i).Buchungstext + "  " + mBanCo.Umsatz.Item(i).VWZ.GetFirst() + "  " + mBanCo.Umsatz.Item(i).Betrag.Wert);
                        Out("MT940:" + Environment.NewLine + mBanCo.Umsatz.MT940);
                    } else Out("keine Umsätze");
                } else Out(mBanCo.Error.Text);
            }
        }

        private void btnUngebucht_Click(object sender, RoutedEventArgs e) {
            int KontoID = GetKontoID;
            if (KontoID > 0) {
                // Lists unbooked transactions for the account; the -1 argument is passed through
                // as given.
                if (mBanCo.Umsatz.ReadUngebucht(KontoID, -1)) {
                    if (mBanCo.Umsatz.Count > 0) {
                        for (int i = 0; i < mBanCo.Umsatz.Count; i++) Out(mBanCo.Umsatz.Item(i).Buchungsdatum + "  " + mBanCo.Umsatz.Item(i).Buchungstext + "  " + mBanCo.Umsatz.Item(i).VWZ.GetFirst() + "  " + mBanCo.Umsatz.Item(i).Betrag.Wert);
                    } else Out("keine ungebuchten Umsätze");
                } else Out(mBanCo.Error.Text);
            }
        }



        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // Reads the API version when the window loads, so this runs only after the constructor
            // attempt.
            tbVersion.Text = "Schnittstellen-Version: " + mBanCo.Version;
            txtKey.Text = "YOUR-LICENSE-KEY";
        }

        private void Out(string Text) {
            txtOut.AppendText(Text + Environment.NewLine);
            // Scrolling after each append keeps the newest output line visible.
            txtOut.ScrollToEnd();
        }

        private void zeigeAuftragsStatus(clsAuftrag Auftrag) {
            switch (Auftrag.Status) {
                case eStatus.Mibelix_Auftr_BereitZumSenden: Out("Status: Auftrag bereit zum Senden"); break;
                case eStatus.Mibelix_Auftr_NichtGesendet: Out("Status: Auftrag nicht gesendet"); break;
                case eStatus.Mibelix_Auftr_GesendetKeineRueckantwort: Out("Status: Auftrag gesendet - keine Rückantwort"); break;
                case eStatus.Mibelix_Auftr_Erfolgreich: Out("Status: Auftrag erfolgreich"); break;
                case eStatus.Mibelix_Auftr_Fehlerrueckmeldung: Out("Status: Auftrag: Fehlerrückmeldung der Bank"); break;
                case eStatus.Mibelix_Auftr_Warnungrueckmeldung: Out("Status: Auftrag: Warnung der Bank"); break;
            }
            // For every status at or above "sent - no reply" in the enum's order, the bank's
            // return text is printed as well.
            if (Auftrag.Status >= eStatus.Mibelix_Auftr_GesendetKeineRueckantwort) {
                Out("Rückmeldungen der Bank:");
                Out(Auftrag.ReturnText);
            }
        }

        /// <summary>
        /// Opens the payment dialog modally with the given order; ShowDialog blocks until it
        /// closes, and its Result flag tells the caller whether to continue.
        /// </summary>
        private bool SetzeZahlDaten(clsAuftrag Auftrag) {
            Zahlung frmZ = new Zahlung();

            frmZ.Auftrag = Auftrag;
            frmZ.ShowDialog();
            return frmZ.Result;
        }


        /// <summary>
        /// Example: a selected entry "12: ..." gives Pos = 2, so "12" is parsed as 12. An ID with
        /// four or more digits puts the colon at 4 or later and yields 0. The placeholder "keine
        /// Konten vorhanden" has no colon (Pos = -1), so it also yields 0.
        /// </summary>
        private int GetKontoID {
            get {
                if (lstKonten.Items.Count > 0) {
                    string SelKonto = lstKonten.SelectedItem as String;
                    if (SelKonto == null) {
                        MessageBox.Show("Bitte Konto auswählen");
                    } else {
                        int Pos = SelKonto.IndexOf(':');
                        if ((Pos > 0) && (Pos < 4)) {
                            return StringToInt(SelKonto.Substring(0, Pos));
                        }
                    }
                } else {
                    MessageBox.Show("Bitte zuerst Konten aus der Datenbank lesen");
                }
                // Reached for an empty list, for no selection and for any unparsable entry; every
                // caller treats 0 as "do nothing".
                return 0;
            }
        }

        private int StringToInt(string s) {
            try {
                int i = 0;
                // TryParse leaves 0 in i when parsing fails, so unparsable text becomes 0.
                Int32.TryParse(s, out i);
                return i;
            } catch (Exception) {
                return 0;
            }
        }

        private void zeigeLoginStatus() {
            if (mBanCo.User.IsLoggedIn) tbLoginStatus.Text = "eingeloggt";
            else tbLoginStatus.Text = "nicht eingeloggt";

        }
        /// <summary>
        /// Looks up the cached account data by ID, so the balance is only as current as the last
        /// Konten.Read.
        /// </summary>
        private void zeigeSaldo(int KontoID) {
            if (KontoID > 0) {
                Out(mBanCo.Konten.ItemByKontoID(KontoID).KontoName + " : Saldo = " + mBanCo.Konten.ItemByKontoID(KontoID).Saldo);
            }
        }

        private void AddDaten() {
            // Each entry gets its own new AuftragsDaten instance instead of reusing the first one.
            AuftragsDaten EinzelDaten = new AuftragsDaten();

            EinzelDaten.Betrag.Wert = "1,00";
            EinzelDaten.GegenKonto.Nummer = "DE89370400440532013000";
            EinzelDaten.GegenKonto.BLZ = "COBADEFFXXX";
            EinzelDaten.Empfaenger.Name = "R. Muster";
            EinzelDaten.Verwendungszweck = "VWZ RM";
            EinzelDaten.Mandatsref = "RM1";
            EinzelDaten.AusstellDatum = "20190430";
            SammelAuftrag.AddSammelEinzel(EinzelDaten);

            EinzelDaten = new AuftragsDaten();
            EinzelDaten.Betrag.Wert = "2,00";
            EinzelDaten.GegenKonto.Nummer = "DE02120300000000202051";
            EinzelDaten.GegenKonto.BLZ = "HEISDE66XXX";
            EinzelDaten.Empfaenger.Name = "S. Muster";
            EinzelDaten.Verwendungszweck = "VWZ SM";
            EinzelDaten.Mandatsref = "SM1";
            EinzelDaten.AusstellDatum = "20190430";
            SammelAuftrag.AddSammelEinzel(EinzelDaten);

        }

        /// <summary>
        /// Creates the payment on the order using the type chosen in the dialog, but does not send
        /// it.
        /// </summary>
        private void btnZahlung_Click(object sender, RoutedEventArgs e) {
            clsAuftrag ao;
            int KontoID = GetKontoID;
            if (KontoID > 0) {
                mBanCo.Online.Init();
                ao = mBanCo.Online.Add(KontoID);
                if (SetzeZahlDaten(ao)) {
                    if (ao.Zahlung(ao.ZahlungsTyp)) {
                        MessageBox.Show("Zahlung wurde erstellt.");
                    } else { Out(mBanCo.Error.Text); }
                }
            }
        }

        /// <summary>
        /// Same path as btnZahlung_Click, with Online.Send added and the order status shown after a
        /// successful send.
        /// </summary>
        private void btnZahlungSend_Click(object sender, RoutedEventArgs e) {
            clsAuftrag ao;
            int KontoID = GetKontoID;
            if (KontoID > 0) {
                mBanCo.Online.Init();
                ao = mBanCo.Online.Add(KontoID);
                if (SetzeZahlDaten(ao)) {
                    if (ao.Zahlung(ao.ZahlungsTyp)) {
                        if (mBanCo.Online.Send(false)) {
                            zeigeAuftragsStatus(ao);
                        }
                    } else { Out(mBanCo.Error.Text); }
                }
            }
        }

        /// <summary>
        /// Writes the collected entries as a transfer-type collective order under a name, without
        /// sending it, then clears the field so the next entry starts a new order.
        /// </summary>
        private void btnSammelSave_Click(object sender, RoutedEventArgs e) {
            if (SammelAuftrag == null) MessageBox.Show("Bitte fügen Sie zuerst mindestens einen Einzelauftrag hinzu");
            else {
                SammelAuftrag.SammelTyp = eSammelTyp.Ueberweisung;
                SammelAuftrag.GlaeubigerID = "DE98ZZZ09999999999";
                SammelAuftrag.Sequenz = "RCUR";
                SammelAuftrag.Datum = "20190510";
                SammelAuftrag.WriteSammel("Sammelauftragsname Api Demo");
                SammelAuftrag = null;
            }
        }
    }
}
