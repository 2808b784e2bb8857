/*
 * Queues a request to fetch account turnovers, a balance, standing orders, scheduled transfers or
 * direct debits, for one online account or for all of them. The static Hole* methods create the
 * form, set its mode, edit flag and order ID, and show it modally. The Loaded handler sets the
 * title and date controls for the mode; in edit mode it first reads the stored order so that its
 * account and dates are preselected. Ok maps the mode to an order type code, validates the date
 * range and the permission, and opens a record set on Aufträge for either the existing row or a
 * new ID. The clsGVs methods fill that record set before it is written. A new order is then
 * checked and started once the form has closed; an edited one only sets Result.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using Mibelix.Banco.Procs;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaction logic for frmBestandHolen.xaml
    /// </summary>
    public partial class frmBestandHolen : MibelixFormBase
    {
        /// <summary>
        /// Chooses which kind of data is fetched: Loaded derives the title, labels and date panel
        /// from it, and Ok derives the order type code from it.
        /// </summary>
        private enum eModus
        {
            Ums,
            Saldo,
            Dauer,
            Termin,
            Last
        }

        /// <summary>
        /// Set by the static Hole* methods before ShowDialog; if it is left unset, its default is
        /// Ums, the first member.
        /// </summary>
        private eModus Modus;
        /// <summary>
        /// True when the order with EditID is being changed rather than a new one created.
        /// </summary>
        private bool EditModus = false;
        /// <summary>
        /// Stays false while Loaded runs, so the account preselection there does not overwrite the
        /// dates read from a stored order in edit mode.
        /// </summary>
        private bool mbLoaded = false;
        /// <summary>
        /// Set to true only by Ok in edit mode, and returned by HoleUmsätze.
        /// </summary>
        private bool Result = false;
        private int EditID = 0;

        public frmBestandHolen()
        {
            this.InitializeComponent();

            // The keys added here are routed back through tbUnten_Click.
            tbUnten.Add("_Ok", "ok");
            tbUnten.Add("_Abbrechen", "cancel");
        }

        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    Ok();
                    break;
                case "cancel":
                    this.Close();
                    break;
            }
        }

        /// <summary>
        /// Shows when turnovers were last fetched for the selected account and suggests a start
        /// date from it; an entry with no account or KontoID 0 clears the text.
        /// </summary>
        private void cboKonto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            KontoDaten KD;

            KD = cboKonto.SelectedItem as KontoDaten;

            if (KD == null || KD.KontoID == 0)
            {
                lblStand.Text = "";
            }
            else
            {
                if (string.IsNullOrEmpty(KD.UmsStand))
                {
                    lblStand.Text = "Für dieses Konto wurden noch keine Umsätze geholt.";
                    // For new orders this always runs; in edit mode it runs only after Loaded has
                    // finished, so a stored period survives the initial preselection.
                    if (mbLoaded || !EditModus)
                    {
                        // If no fetch has been made yet, the start date is set 400 days back and
                        // the "all" option is selected.
                        dtpVon.SelectedDate = System.DateTime.Today.AddDays(-400);
                        optAlle.IsChecked = true;
                    }
                }
                else
                {
                    lblStand.Text = "Die letzten Umsätze für dieses Konto wurden am " + MibelixProcs.ConvHbci2DateString(KD.UmsStand) + " geholt.";
                    if (mbLoaded || !EditModus)
                    {
                        dtpVon.SelectedDate = MibelixProcs.ConvHbci2Date(KD.UmsStand);
                    }
                    // Selects "update since last fetch" for new orders, and unchecks it in edit
                    // mode.
                    optAktual.IsChecked = !EditModus;
                }
            }
        }

        private void MibelixFormBase_Loaded(object sender, RoutedEventArgs e)
        {
            RecordSet RS = new RecordSet();

            mbLoaded = false;

            if (EditModus)
            {
                // Makes the stored order's account the active one, so the preselection loop below
                // picks it. RS stays open until the end of this handler.
                if (clsDb.sucheAuftrag(EditID, RS))
                    User.SetzeAktivesKonto(RS.GetLong("KontoID"));
            }

            // The status text is shown only in turnover mode.
            lblStand.Visibility = Visibility.Hidden;

            switch (Modus)
            {
                case eModus.Ums:
                    spUms.Visibility = Visibility.Visible;
                    optAktual.IsChecked = true;
                    Title = "Kontoumsätze abrufen";
                    lblAktion.Text = "Kontoumsätze abrufen für ...";

                    if (EditModus)
                    {
                        // An empty DatumVon in the stored order means that all turnovers are
                        // fetched.
                        if (RS.GetValue("DatumVon") == "")
                        {
                            dtpBis.SelectedDate = System.DateTime.Today;
                            optAlle.IsChecked = true;
                        }
                        else
                        {
                            optVonBis.IsChecked = true;
                            dtpVon.SelectedDate = MibelixProcs.ConvHbci2Date(RS.GetValue("DatumVon"));

                            // A stored order without an end date is shown as ending today.
                            if (RS.GetValue("DatumBis") == "")
                            {
                                dtpBis.SelectedDate = System.DateTime.Today;
                            }
                            else
                            {
                                dtpBis.SelectedDate = MibelixProcs.ConvHbci2Date(RS.GetValue("DatumBis"));
                            }
                        }
                    }
                    else
                    {
                        // These defaults can still be replaced by cboKonto_SelectionChanged when
                        // the account is preselected below.
                        dtpVon.SelectedDate = System.DateTime.Today.AddYears(-2);
                        dtpBis.SelectedDate = System.DateTime.Today;
                    }
                    lblStand.Visibility = Visibility.Visible;
                    break;
                case eModus.Saldo:
                    spUms.Visibility = Visibility.Hidden;
                    Title = "Saldenabfrage";
                    lblAktion.Text = "Saldo abrufen für ...";
                    break;
                case eModus.Dauer:
                    spUms.Visibility = Visibility.Hidden;
                    Title = "Daueraufträge abrufen";
                    lblAktion.Text = "Bestand an Daueraufträgen abrufen für ...";
                    break;
                case eModus.Termin:
                    spUms.Visibility = Visibility.Hidden;
                    Title = "Terminüberweisungen abrufen";
                    lblAktion.Text = "Bestand an Terminüberweisungen abrufen für ...";
                    break;
                case eModus.Last:
                    spUms.Visibility = Visibility.Collapsed;
                    Title = "Lastschriften abrufen";
                    lblAktion.Text = "Bestand an Lastschriften abrufen für ...";
                    break;
            }

            // Fills the combo box with accounts. Ok treats a selected entry that is not
            // KontoDaten, or that has KontoID 0, as "all accounts".
            User.Konten.Anzeige(cboKonto, true, mibelixKontoTyp.Online, BralaLia.mibelixRights.Abrufen);

            // The start date cannot be picked after today, while the end date may be up to 10 days
            // ahead.
            dtpVon.DisplayDateEnd = System.DateTime.Today;
            dtpBis.DisplayDateEnd = System.DateTime.Today.AddDays(10);

            // default auf aktuelles konto

            int j;

            j = User.AktivKontoId;

            // Selects the active account. If no entry matches, the combo box keeps whatever
            // selection it already had.
            for (int i = 0; i < cboKonto.Items.Count; ++i)
            {
                KontoDaten _bezeichnung = cboKonto.Items[i] as KontoDaten;
                if (_bezeichnung != null)
                {
                    if (_bezeichnung.KontoID == j)
                    {
                        cboKonto.SelectedIndex = i;
                        break;
                    }
                }
            }

            if (EditModus)
            {
                RS.Close();
            }

            // From now on, changing the account also resets the dates in edit mode.
            mbLoaded = true;
        }

        /// <summary>
        /// Returns true only after an edited order was saved. A newly created order returns false
        /// even when it was queued.
        /// </summary>
        public static bool HoleUmsätze(bool Edit = false, int ID = 0)
        {
            frmBestandHolen _bestandHolen = new frmBestandHolen();
            _bestandHolen.EditModus = Edit;
            _bestandHolen.EditID = ID;
            _bestandHolen.Modus = eModus.Ums;
            _bestandHolen.ShowDialog();
            
            return _bestandHolen.Result;
        }

        /// <summary>
        /// Shows the balance dialog modally and gives no result back.
        /// </summary>
        public static void HoleSaldo(bool Edit, int ID)
        {
            frmBestandHolen frm = new frmBestandHolen();
            frm.EditModus = Edit;
            frm.EditID = ID;
            frm.Modus = eModus.Saldo;
            frm.ShowDialog();
        }

        public static void HoleDATU()
        {
        }

        /// <summary>
        /// Shows the standing-order dialog modally and gives no result back.
        /// </summary>
        public static void HoleDA(bool Edit, int ID = 0)
        {
            frmBestandHolen frm = new frmBestandHolen();
            frm.EditModus = Edit;
            frm.EditID = ID;
            frm.Modus = eModus.Dauer;
            frm.ShowDialog();
        }

        /// <summary>
        /// Shows the scheduled-transfer dialog modally and gives no result back.
        /// </summary>
        public static void HoleTU(bool Edit, int ID = 0)
        {
            frmBestandHolen frm = new frmBestandHolen();
            frm.EditModus = Edit;
            frm.EditID = ID;
            frm.Modus = eModus.Termin;
            frm.ShowDialog();
        }

        public static void HoleLast(bool Edit = false)
        {
            frmBestandHolen frm = new frmBestandHolen();
            frm.EditModus = Edit;
            frm.Modus = eModus.Last;
            frm.ShowDialog();
        }

        /// <summary>
        /// Builds one or more order rows for the chosen account, or for all accounts, and then
        /// starts or saves them. Each validation failure returns with the dialog still open.
        /// </summary>
        private void Ok()
        {
            int AuftragID = 0;
            bool UsealleKonten;
            RecordSet RS = new RecordSet();
            String AuftragArt = "";
            string DatumVon = "";
            string DatumBis = "";
            string TimeStamp = "";

            // prüfen zunächst auf umsätze
            switch (Modus)
            {
                // Each mode has exactly one order type code. This code drives the permission check
                // and the turnover branch below.
                case eModus.Ums:
                    AuftragArt = "HKKAZ";
                    break;
                case eModus.Saldo:
                    AuftragArt = "HKSAL";
                    break;
                case eModus.Dauer:
                    AuftragArt = "HKCDB";
                    break;
                case eModus.Termin:
                    AuftragArt = "HKCSB";
                    break;
                case eModus.Last:
                    AuftragArt = "HKDBS";
                    break;
            }

            // The range is checked only when an explicit period is chosen. Both dates are
            // required, and equal dates are accepted.
            if (Modus == eModus.Ums && optVonBis.IsChecked == true)
            {
                if (dtpVon.SelectedDate.HasValue && dtpBis.SelectedDate.HasValue)
                {
                    if (dtpVon.SelectedDate.Value > dtpBis.SelectedDate.Value)
                    {
                        System.Windows.MessageBox.Show("Das Datum bei 'bis' darf nicht kleiner als das Datum bei 'von' sein. Bitte korrigieren Sie dies.", "Datum ungültig");
                        return;
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("Bitte geben Sie ein Datum bei 'von' und bei 'bis' an.", "Datum ungültig");
                    return;
                }
            }

            KontoDaten KD;

            KD = cboKonto.SelectedItem as KontoDaten;

            // When no real account is selected, the request is made for all accounts.
            if (KD == null || KD.KontoID == 0)
            {
                UsealleKonten = true;
            }
            else
            {
                UsealleKonten = false;

                if (AuftragArt == "HKKAZ")
                {
                    // For turnovers, each order type in turn (HKCAZ, then DKKKU or HKKKU) is tried
                    // with the second argument false. Only when all of them fail is HKKAZ checked
                    // again with true, and a failure of that check aborts.
                    if (!clsGVs.HbGVErlaubt(AuftragArt, false, KD.KontoID))
                    {
                        if (!clsGVs.HbGVErlaubt("HKCAZ", false, KD.KontoID))
                        {
                            if (!clsGVs.HbGVErlaubt("DKKKU", false, KD.KontoID) && !clsGVs.HbGVErlaubt("HKKKU", false, KD.KontoID))
                            {
                                if (!clsGVs.HbGVErlaubt(AuftragArt, true, KD.KontoID))
                                {
                                    return;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // All other modes make a single check with true and abort if it fails.
                    if (!clsGVs.HbGVErlaubt(AuftragArt, true, KD.KontoID)) return;
                }
            }

            if (EditModus)
            {
                RS.Open("SELECT * FROM Aufträge WHERE ID = " + EditID.ToString(), User.Db);
                AuftragID = EditID;     // Aufträge.ID
            }
            else
            {
                RS.Open("SELECT * FROM Aufträge WHERE ID = 0", User.Db);	// Provider is not Capable of Updatable Recordsets
                // ID ermitteln
                AuftragID = clsDb.FindLastID("Aufträge") + 1;
            }

            switch (Modus)
            {
                case eModus.Ums:
                    if (UsealleKonten)
                    {
                        // For turnovers on all accounts the work goes to AlleAktualisieren;
                        // nothing is written to RS and the dialog closes at once.
                        clsGVs.AlleAktualisieren(true, -1);
                        RS.Close();
                        this.Close();
                        return;
                    }
                    else
                    {
                        // Turns the selected period option into HBCI date strings for the request.
                        BerechneZeitraum(KD.KontoID, out DatumVon, out DatumBis, out TimeStamp);

                        clsGVs.AddKontoumsaetzeOptional(RS, KD.KontoID, ref AuftragID, false, EditModus, DatumVon, DatumBis, TimeStamp);
                    }
                    break;
                case eModus.Saldo:
                    if (UsealleKonten)
                    {
                        // One request is added per online account into the same record set, with
                        // AuftragID shared by ref across the loop.
                        foreach (KontoDaten KDTmp in User.Konten.Items)
                        {
                            if (KDTmp.IsOnlineKonto)
                                clsGVs.AddSaldenabfrageOptional(RS, KDTmp.KontoID, ref AuftragID, EditModus);
                        }
                    }
                    else
                    {
                        clsGVs.AddSaldenabfrageOptional(RS, KD.KontoID, ref AuftragID, EditModus);
                    }
                    break;
                case eModus.Dauer:
                    if (UsealleKonten)
                    {
                        foreach (KontoDaten KDTmp in User.Konten.Items)
                        {
                            if (KDTmp.IsOnlineKonto)
                                clsGVs.AddDAHolenOptional(RS, KDTmp.KontoID, ref AuftragID, EditModus);
                        }
                    }
                    else
                    {
                        clsGVs.AddDAHolenOptional(RS, KD.KontoID, ref AuftragID, EditModus);
                    }
                    break;
                case eModus.Termin:
                    if (UsealleKonten)
                    {
                        foreach (KontoDaten KDTmp in User.Konten.Items)
                        {
                            if (KDTmp.IsOnlineKonto)
                                clsGVs.AddTUHolenOptional(RS, KDTmp.KontoID, ref AuftragID, EditModus);
                        }
                    }
                    else
                    {
                        clsGVs.AddTUHolenOptional(RS, KD.KontoID, ref AuftragID, EditModus);
                    }
                    break;
                case eModus.Last:
                    if (UsealleKonten)
                    {
                        foreach (KontoDaten KDTmp in User.Konten.Items)
                        {
                            if (KDTmp.IsOnlineKonto)
                            {
                                clsGVs.HoleBestandLast(RS, KDTmp.KontoID, ref AuftragID, EditModus);
                            }
                        }
                    }
                    else
                    {
                        clsGVs.HoleBestandLast(RS, KD.KontoID, ref AuftragID, EditModus);
                    }
                    break;
            }

            // Writes the rows added above, or the changes to the edited row, to the database.
            RS.Update();
            RS.Close();

            if (EditModus)
            {
                Result = true;
                this.Close();
            }
            else
            {
                // Kann hier nicht im Editmodus aufgerufen werden, da beim Hintergrundbetrieb, 
                // der sofort im Anschluss ausgeführt wird falsche Daten gelesen werden, da noch nicht 
                // alle User.FillUser(...)-Daten vorhanden sind.
                
                clsGVs.CheckNeueAuftraege(false, false);

                // The dialog closes before HbAuftragNeu starts the new orders.
                this.Close();
                clsGVs.HbAuftragNeu(true);
            }
        }

        /// <summary>
        /// With "all", both bounds are empty strings, the same form used for stored orders that
        /// fetch everything. An explicit range converts both picked dates. Otherwise the start date
        /// comes from GetUmsAbfrageAbDatum and the end date is left empty.
        /// </summary>
        private void BerechneZeitraum(int KontoID, out string DatumVon, out string DatumBis, out string TimeStamp)
        {
            TimeStamp = "";
            if ((bool)optAlle.IsChecked)
            {
                DatumVon = "";
                DatumBis = "";
            }
            else if ((bool)optVonBis.IsChecked)
            {
                DatumVon = MibelixProcs.ConvDate2Hbci(dtpVon.SelectedDate.Value);
                DatumBis = MibelixProcs.ConvDate2Hbci(dtpBis.SelectedDate.Value);
            }
            else
            {
                DatumVon = MibelixProcs.GetUmsAbfrageAbDatum(KontoID, TimeStamp, User.Db, User.IsSqlServer);
                DatumBis = "";
            }
        }

        #region Events

        /// <summary>
        /// The date pickers are enabled only while the explicit-range option is selected.
        /// </summary>
        private void opt_Click(object sender, RoutedEventArgs e)
        {
            if ((bool)optVonBis.IsChecked)
            {
                dtpVon.IsEnabled = true;
                dtpBis.IsEnabled = true;
            }
            else
            {
                dtpVon.IsEnabled = false;
                dtpBis.IsEnabled = false;
            }
        }

        /// <summary>
        /// Keeps the end date from being shown before the start date, and switches to the range
        /// option. This also fires when code sets the date in Loaded or on an account change.
        /// </summary>
        private void dtpVon_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            dtpBis.DisplayDateStart = dtpVon.SelectedDate;
            optVonBis.IsChecked = true;
        }

        /// <summary>
        /// Keeps the start date from being shown after the end date, and likewise selects the range
        /// option.
        /// </summary>
        private void dtpBis_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            dtpVon.DisplayDateEnd = dtpBis.SelectedDate;
            optVonBis.IsChecked = true;
        }

        /// <summary>
        /// Enter confirms from any control. Handled stops the focused control from also processing
        /// the key.
        /// </summary>
        private void MibelixFormBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                e.Handled = true;
                Ok();
            }
        }

        /// <summary>
        /// Giving the end date the focus selects the explicit-range option.
        /// </summary>
        private void dtpBis_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            optVonBis.IsChecked = true;
        }
        #endregion
    }
}
