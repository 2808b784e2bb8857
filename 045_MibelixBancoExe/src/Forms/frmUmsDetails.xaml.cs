/*
 * Shows one booking record in a WPF details window and lets the user edit it. The record is loaded
 * by ID from the OffeneUmsätze table when Offene is set, and from Umsätze otherwise. The caller
 * supplies two delegates: one that returns the neighbouring record's ID and position, and one that
 * runs after each reload and save. Text and date edits stay pending, flagged through mbChanged,
 * until DoSetChanges writes them back and zeigeDaten reloads; CheckChanged guards navigation and
 * closing. Category, cost centre, tax flag and file assignment are written to the record as soon
 * as they are picked, outside that pending-edit flow.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Mibelix.Banco.Option;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaktionslogik für frmUmsDetails.xaml
    /// </summary>
    public partial class frmUmsDetails : MibelixFormBase
    {
        /// <summary>
        /// Zurueck passes true and Weiter passes false; the returned value becomes the new mID and
        /// pos is written straight into mPos. When the returned ID equals the current one, nothing
        /// reloads.
        /// </summary>
        public delegate int DelegateMove(bool up, out int pos);
        /// <summary>
        /// Called after every successful zeigeDaten and around saves; its return value is ignored.
        /// </summary>
        public delegate int DelegateRefresh();
        /// <summary>
        /// Must be set before the window loads, because the Loaded handler and sucheUmsatz read it;
        /// the Unloaded handler clears it.
        /// </summary>
        public bool Offene;
        private int mID;
        /// <summary>
        /// mPos is zero-based and mAnz is the record count; together they drive the title and the
        /// enabling of Zurück and Weiter.
        /// </summary>
        private int mPos;
        private int mAnz;
        /// <summary>
        /// Filled by clsHbSubs.UmsDoHide on load; a record whose Buchungsdatum string sorts before
        /// mLastDatum is shown blanked.
        /// </summary>
        private bool mbHide;
        private string mLastDatum;
        /// <summary>
        /// Set by the change handlers and cleared by zeigeDaten and DoSetChanges; CheckChanged
        /// prompts only while it is true.
        /// </summary>
        private bool mbChanged;
        /// <summary>
        /// Set only after a Giro amount or date change has triggered the balance recalculation, so
        /// the caller can tell a wider refresh is needed.
        /// </summary>
        public bool RefreshAll = false;
        public bool HasChanged = false;

        /// <summary>
        /// A single recordset reused across navigation; sucheUmsatz closes and reopens it for each
        /// record.
        /// </summary>
        private RecordSet mrsUms;
        /// <summary>
        /// While true, the change handlers ignore events. It is true during each fill, and stays
        /// true afterwards in Offene or archive mode.
        /// </summary>
        private bool mbNoChange;
        private int KontoID;
        private string mRegeln;

        /// <summary>
        /// Track which of the two text boxes was touched, so DoSetChanges writes only those
        /// columns; each reload resets them.
        /// </summary>
        private bool mbNameChanged = false;
        private bool mbVwzChanged = false;

        private DelegateMove mMove;
        private DelegateRefresh mRefresh;

        /// <summary>
        /// Hold the current category and cost-centre IDs between the pickers and DoSetChanges,
        /// which writes both back on every save.
        /// </summary>
        private int mKostenID = 0;
        private int mKategorieID = 0;
        private double mBetrag = 0.0;

        /// <summary>
        /// Toolbar buttons are registered with a display text, a key used by tbUnten_Click and
        /// Button(...), and a third name that EnableButton addresses.
        /// </summary>
        public frmUmsDetails(DelegateMove mark, int ID, int pos, int anz, DelegateRefresh refresh)
        {
            InitializeComponent();

            tbUnten.Add("_Zurück", "zurueck", "rueck");
            tbUnten.Add("_Weiter", "weiter", "vor");
            tbUnten.Add("_Drucken", "drucken", "druck");
            tbUnten.Add("_Schließen", "cancel");

            mMove = mark;
            mRefresh = refresh;

            mPos = pos;
            mAnz = anz;
            mID = ID;

            // With anz = 1 there is nothing to step to, so both navigation buttons start disabled;
            // zeigeDaten re-evaluates them on each load.
            if ((mark == null) || (anz < 2))
            {
                tbUnten.EnableButton("rueck", false);
                tbUnten.EnableButton("vor", false);
            }
        }

        /// <summary>
        /// Dispatches on the second argument given to tbUnten.Add; unknown keys fall through and do
        /// nothing.
        /// </summary>
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "zurueck":
                    Zurueck();
                    break;
                case "weiter":
                    Weiter();
                    break;
                case "cancel":
                    DoClose();
                    break;
                case "drucken":
                    Drucken();
                    break;
            }
        }

        /// <summary>
        /// Runs only with the Transkationen right. A successful split edit reloads the record, so
        /// the split grid and the label toggle are rebuilt.
        /// </summary>
        private void cmdSplit_Click(object sender, RoutedEventArgs e)
        {
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Transkationen, true))
            {
                if (clsUms.UmsSplitEdit(mrsUms))
                {
                    zeigeDaten();
                }
            }
        }
        #region Edits
        #region Buttons
        /// <summary>
        /// cmdEdit is enabled only by the change handlers, so this saves edits that are actually
        /// pending.
        /// </summary>
        private void cmdEdit_Click(object sender, RoutedEventArgs e)
        {
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Transkationen))
            {
                DoSetChanges();
            }
        }

        private void cmdUndo_Click(object sender, RoutedEventArgs e)
        {
            if (BralaLia.MsgBox("Möchten Sie ALLE Änderungen rückgängig machen und die Buchung auf den " +
                                 "ursprünglichen Stand zurücksetzen?", "Rückgängig", MessageBoxButton.YesNo,
                                 MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Undo is possible only when an original was captured. Name and Vwz are restored
                // and committed at once, and other columns are left as they are.
                if ((mrsUms.GetValue("Name_Original") != "") || (mrsUms.GetValue("Vwz_Original") != ""))
                {
                    mrsUms.SetValue("Name", mrsUms.GetValue("Name_Original"));
                    mrsUms.SetValue("Vwz", mrsUms.GetValue("Vwz_Original"));
                    mrsUms.Update();
                    zeigeDaten();
                }
            }
        }
        #endregion
        #endregion

        private void MibelixFormBase_Loaded(object sender, RoutedEventArgs e)
        {
            // Hintergrund grdDetails_
            grdDetails.Background = this.Background;

            // Must run before zeigeDaten, which relies on mbHide and mLastDatum to decide
            // blanking.
            mbHide = clsHbSubs.UmsDoHide(out mLastDatum);

            // Open items and archive mode make the record read-only, so editing, split and undo
            // are switched off before the first fill.
            if (Offene || User.Archiv)
            {
                cmdEdit.IsEnabled = false;
                cmdSplit.IsEnabled = false;
                cmdUndo.IsEnabled = false;
            }
            tbUnten.Button("zurueck").IsEnabled = !Offene;

            // Sonderkonvertierungen sonst wird wegen des kurzen Bereiches die 01.01.19xx konvertiert
            dtpDatum.DisplayDateStart = new DateTime(1980, 1, 1);
            dtpDatum.DisplayDateEnd = new DateTime(2050, 1, 1);
            // The first fill happens after the read-only state is set, so cmdUndo's enabling
            // inside zeigeDaten already respects it.
            zeigeDaten();
        }

        private void MibelixFormBase_Unloaded(object sender, RoutedEventArgs e)
        {
            // Resetting here makes a reused instance default to the Umsätze table.
            Offene = false;
        }

        #region Anzeigen und Handling

        private void zeigeDaten()
        {
            bool bHidden = false;

            // When no row matches, the method returns before touching any control, so the previous
            // record's values stay on screen.
            if (!sucheUmsatz(mID)) return;

            if (mbHide)
            {
                // The two date strings are compared ordinally; when the booking date sorts lower
                // than mLastDatum, the record is blanked.
                if (string.Compare(mrsUms.GetValue("Buchungsdatum"), mLastDatum)<0) bHidden = true;
                else bHidden = false;
            }

            #region Navigation bei 'Offene Posten' steuern
            // Open items hide the file, note and tax rows, pin the top area to 200, and switch off
            // both navigation buttons.
            if (Offene)
            {
                Title = "Details";
                tbUnten.Button("weiter").IsEnabled = false;
                tbUnten.Button("zurueck").IsEnabled = false;
                rowDatei.Height = new GridLength(0);
                rowNotiz.Height = new GridLength(0);
                rowSteuer.Height = new GridLength(0);
                grdTop.Height = 200;
            }
            else
            {
                // With mPos = 2 and mAnz = 5, the title ends in "3 von 5".
                Title = "Umsatz-Details  " + (mPos + 1).ToString() + " von " + mAnz.ToString();
                // First record: Zurück is off, and Weiter is on only if more than one record
                // exists. Last record (mPos = 4, mAnz = 5): only Zurück is on. Any middle record:
                // both are on.
                if (mPos == 0)
                {
                    if (mAnz <= 1)
                    {
                        tbUnten.Button("weiter").IsEnabled = false;
                    }
                    else
                    {
                        tbUnten.Button("weiter").IsEnabled = true;
                    }

                    tbUnten.Button("zurueck").IsEnabled = false;
                }
                else if (mPos >= mAnz - 1)
                {
                    tbUnten.Button("weiter").IsEnabled = false;
                    tbUnten.Button("zurueck").IsEnabled = true;
                }
                else
                {
                    tbUnten.Button("weiter").IsEnabled = true;
                    tbUnten.Button("zurueck").IsEnabled = true;
                }
            }
            #endregion

            // Stored in a field because Drucken, DoSetChanges and MoveSplit reuse it.
            KontoID = mrsUms.GetLong("KontoID");
            KontoDaten kd;
            kd = User.Konten.ItemByID(KontoID);
            // An account not found in User.Konten is labelled inactive. Later code then takes the
            // editable layout, and DoSetChanges skips the Giro branch.
            if (kd == null)
            {
                grpKonto.Header = "Konto: <<<inaktives Konto>>>";
            }
            else
            {
                grpKonto.Header = "Konto: " + kd.KontoName;
            }
            bool bEdit = BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Buchung, KontoID);

            // Set before any control is assigned, so the programmatic text and date changes below
            // do not count as user edits.
            mbNoChange = true;
            dtpDatum.SelectedDate = MibelixProcs.ConvHbci2Date(mrsUms.GetValue("Buchungsdatum"));
            tbDatum.Text = MibelixProcs.ConvHbci2DateString(mrsUms.GetValue("Buchungsdatum"));
            tbWertDatum.Text = "Wertstellung " + MibelixProcs.ConvHbci2DateString(mrsUms.GetValue("Wertstellungsdatum"));

            // The hidden branch does not refresh mKategorieID or mKostenID, so they keep the
            // previous record's values.
            if (bHidden)
            {
                txtBetrag.Text = "";
                txtBic.Text = "";
                txtIban.Text = "";
                txtKategorie.Text = "";
                txtKosten.Text = "";
                txtName.Text = "";
                txtNotiz.Text = "";
                txtVwz.Text = "Umsatz vorhanden, aber in der kostenlosen Basis-Version nicht sichtbar";
                txtDatei.Text = "";
            }
            else
            {
                double dBetrag;
                string str = mrsUms.GetValue("Betrag");
                dBetrag = MibelixProcs.BetragWert(str);

                // Negative amounts turn red; others use the configured colour for booking amounts.
                if (dBetrag < 0)
                {
                    txtBetrag.Foreground = Brushes.Red;
                }
                else
                {
                    txtBetrag.Foreground = BralaLia.Serializer.Colors.Tabellen.GetColor(GridColors.eGridColors.Buchungen_Betrag);
                }
                txtBetrag.Text = MibelixProcs.FormatBetragOut(dBetrag);
                txtBic.Text = mrsUms.GetValue("BLZ_Konto");
                txtIban.Text = clsSepa.FormatIBAN(mrsUms.GetValue("KontoNummer"));
                mKategorieID = mrsUms.GetLong("Kategorie");
                mKostenID = mrsUms.GetLong("Kostenstelle");
                txtKategorie.Text = User.Kategorien.NameByID(mKategorieID);
                txtKosten.Text = User.Kostenstellen.NameById(mKostenID);
                // Tabs in the name are shown as spaces. Tabs in the Vwz become line breaks, and
                // DoSetChanges turns them back into tabs.
                txtName.Text = mrsUms.GetValue("Name").Replace('\t', ' ');
                txtNotiz.Text = mrsUms.GetValue("Notiz");
                txtVwz.Text = mrsUms.GetValue("Vwz").Replace("\t", "\r\n");
                // Only the stored value 1 checks the box; any other value leaves it unchecked.
                chkSteuer.IsChecked = mrsUms.GetLong("Steuer") == 1;

                str = mrsUms.GetValue("Datei");
                // A relative file path is resolved against clsUms.UmsRootPath. If resolving
                // throws, a message appears and the stored string is shown unchanged.
                if (!string.IsNullOrWhiteSpace(str))
                {
                    try
                    {
                        if (!Path.IsPathRooted(str))
                        {
                            str = BralaLia.GetFullPath(clsUms.UmsRootPath, str);
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Fehler beim Datei-Pfad: " + Environment.NewLine + ex.Message,
                                        "Datei-Zuordnung", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                txtDatei.Text = str;
            }

            // Online accounts show the date as read-only text and lock amount, BIC and IBAN. Other
            // accounts, including unknown ones, get the date picker and editable fields.
            if ((kd != null) && (kd.IsOnlineKonto))
            {
                dtpDatum.Visibility = Visibility.Hidden;
                tbDatum.Visibility = Visibility.Visible;
                txtBetrag.IsReadOnly = true;
                txtBic.IsReadOnly = true;
                txtIban.IsReadOnly = true;
            }
            else
            {
                dtpDatum.Visibility = Visibility.Visible;
                tbDatum.Visibility = Visibility.Hidden;
                txtBetrag.IsReadOnly = false;
                txtBic.IsReadOnly = false;
                txtIban.IsReadOnly = false;
            }

            clsGrid.GridFillUmsDetails(grdDetails, mrsUms, Offene, false);

            // Undo is offered only outside open items and archive mode, and only when at least one
            // original text was captured.
            if (!(Offene || User.Archiv) && ((mrsUms.GetValue("Name_Original") != "") || (mrsUms.GetValue("Vwz_Original") != ""))) cmdUndo.IsEnabled = true;
            else
            {
                cmdUndo.IsEnabled = false;
            }
            mRegeln = "";           // Wichtig, sonst wird für alles angezeigt
            mRegeln = mrsUms.GetValue("Regeln");
            // The rules row collapses when the record has no rules text and is 25 high otherwise.
            if (mRegeln == "")
            {
                rowRegel.Height = new GridLength(0);
            }
            else
            {
                rowRegel.Height = new GridLength(25);
            }

            #region Splitbuchung Anzeige
            double dSplit;

            // A return value of 0 shows the label instead of the split grid.
            dSplit = clsUms.zeigeSplitBuchung(grdSplit, mrsUms);
            if (dSplit == 0)
            {
                lblSplit.Visibility = Visibility.Visible;
                grdSplit.Visibility = Visibility.Hidden;
            }
            else
            {
                lblSplit.Visibility = Visibility.Hidden;
                grdSplit.Visibility = Visibility.Visible;
            }
            #endregion

            // Reset only after every control is filled. Moved any earlier, the programmatic
            // assignments would mark the freshly loaded record as edited. Archive mode and open
            // items stay read-only, so edits there never re-enable cmdEdit.
            mbNoChange = Offene || User.Archiv;
            cmdEdit.IsEnabled = false;
            mbChanged = false;

            mbNameChanged = false;
            mbVwzChanged = false;

            // Runs on every successful load, so the caller's list follows navigation and saves.
            if (mRefresh != null)
            {
                mRefresh();
            }
        }

        public void Drucken()
        {
            DruckOptionen DO;
            // Printing happens only when the print-range dialog reports a positive Result.
            DO = clsDruck.WähleDruckBereich(DruckModus.UmsatzDetails, null, null);

            if (DO.Result)
            {
                clsDruck.PrintUmsDetails(mrsUms, DO, KontoID, Offene);
            }
        }

        private bool sucheUmsatz(int ID)
        {
            // The recordset is created lazily, and an open one (State 1) is closed before the next
            // query reuses it.
            if (mrsUms == null) mrsUms = new RecordSet();
            if (mrsUms.State() == 1)
            {
                mrsUms.Close();
            }
            if (Offene)
            {
                mrsUms.Open("SELECT * FROM OffeneUmsätze WHERE ID = " + mID.ToString(), User.Db);
            }
            else
            {
                mrsUms.Open("SELECT * FROM Umsätze WHERE ID = " + mID.ToString(), User.Db);
            }
            // A false return makes zeigeDaten stop without changing the display.
            if (mrsUms.EOF)
            {
                return false;
            } else return true;
        }

        private void Zurueck()
        {
            int i;

            if (mMove != null)
            {
                // Pending edits are resolved first; a Cancel, or a save that stays pending, keeps
                // the current record.
                if (CheckChanged())
                {
                    // mPos is overwritten even when the delegate returns the same ID, and only a
                    // different ID triggers a reload.
                    i = mMove(true, out mPos);

                    if (i != mID)
                    {
                        mID = i;
                        zeigeDaten();
                    }
                }
            }
        }

        private void Weiter()
        {
            int i;

            if (mMove != null)
            {
                // Same flow as Zurueck, but it asks the delegate for the record in the other
                // direction.
                if (CheckChanged())
                {
                    i = mMove(false, out mPos);

                    if (i != mID)
                    {
                        mID = i;
                        zeigeDaten();
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when the user cancels or the edits cannot be saved. No means the edits are
        /// discarded, Yes saves them. Without the Transkationen right, unsaved edits are dropped
        /// without a prompt.
        /// </summary>
        private bool CheckChanged()
        {
            MessageBoxResult mbr;

            if (mbChanged)
            {
                if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Transkationen))
                {
                    mbr = BralaLia.MsgBox("Die Buchung wurde geändert. Möchten Sie die Änderungen übernehmen?",
                                            "Änderungen vorhanden", MessageBoxButton.YesNoCancel,
                                            MessageBoxImage.Question);

                    if (mbr == MessageBoxResult.Cancel)
                    {
                        return false;
                    }
                    else
                    {
                        if (mbr == MessageBoxResult.Yes)
                        {
                            DoSetChanges();
                            // DoSetChanges leaves mbChanged set when it returns early (missing
                            // right or cleared Giro date), so the move or close is refused.
                            if (mbChanged) return false;
                        }
                        // On No, the edits are not written, but the caller is still refreshed and
                        // the move proceeds; the next load resets the change flags.
                        if (mRefresh != null)
                        {
                            mRefresh();
                        }
                        return true;
                    }
                }
                else return true;
            }
            else return true;
        }

        #endregion
        #region Daten setzen

        private void DoSetChanges()
        {
            int lID = 0;
            string strAlt = "", strNew = "", strAltDatum = "", strNewDatum = "";
            try
            {
                if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Transkationen))
                {
                    // A cleared booking date cannot be saved; the edits stay pending.
                    KontoDaten kd = User.Konten.ItemByID(KontoID);
                    // Returning here, before mbChanged is cleared, keeps the edits pending, so
                    // CheckChanged refuses the move.
                    if ((kd != null) && (kd.KontoTyp == Procs.mibelixKontoTyp.Giro) && !dtpDatum.SelectedDate.HasValue)
                    {
                        MessageBox.Show("Bitte geben Sie ein gültiges Datum ein.", "Datum");
                        return;
                    }
                    // Cleared before any write. An exception thrown further down is only shown, so
                    // those edits are not offered again.
                    mbChanged = false;
                    if ((kd != null) && (kd.KontoTyp == Procs.mibelixKontoTyp.Giro))
                    {
                        lID = mrsUms.GetLong("ID");
                        strAlt = mrsUms.GetValue("Betrag");
                        // The amount is stored as the raw text box content.
                        strNew = txtBetrag.Text;
                        mrsUms.SetValue("Betrag", strNew);
                        strAltDatum = mrsUms.GetValue("Buchungsdatum");
                        strNewDatum = MibelixProcs.ConvDate2Hbci(dtpDatum.SelectedDate.Value);
                        string buchid;
                        // Out-of-range date strings silently fall back to the old date. The later
                        // comparison then sees no date change, while the amount is still saved.
                        if (strNewDatum != strAltDatum)
                        {
                            if ((string.Compare(strNewDatum, "19800101") < 0) || (string.Compare(strNewDatum, "21000101") > 0))
                                strNewDatum = strAltDatum;
                            else
                            {
                                mrsUms.SetValue("Buchungsdatum", strNewDatum);
                                // The old BuchungsID is captured before it is replaced, because
                                // the split rows are found by it.
                                buchid = mrsUms.GetValue("BuchungsID");
                                var buchidnew = clsDb.GetNextBuchungsID(KontoID, strNewDatum);
                                mrsUms.SetValue("BuchungsID", buchidnew);
                                // Wertstellung and AuswDatum follow the new booking date.
                                mrsUms.SetValue("WertstellungsDatum", strNewDatum);
                                mrsUms.SetValue("AuswDatum", strNewDatum);
                                // This is a bit test: the split rows move only when the Split flag
                                // is set in EditStatus.
                                if ((mrsUms.GetLong("EditStatus") & (int)MibelixEStatic.UmsEditStatus.Split) == (int)MibelixEStatic.UmsEditStatus.Split)
                                    MoveSplit(strNewDatum, buchid, buchidnew);
                            }
                        }
                        mrsUms.SetValue("KontoNummer", txtIban.Text);
                        mrsUms.SetValue("BLZ_Konto", txtBic.Text);
                    }
                    else
                    {
                        // The first name or Vwz edit on a non-Giro account snapshots both
                        // originals, each only if still empty, so later edits keep the earliest
                        // text for cmdUndo.
                        if (mbNameChanged || mbVwzChanged)
                        {
                            if (mrsUms.GetValue("Name_Original") == "")
                            {
                                mrsUms.SetValue("Name_Original", mrsUms.GetValue("Name"));
                            }
                            if (mrsUms.GetValue("Vwz_Original") == "")
                            {
                                mrsUms.SetValue("Vwz_Original", mrsUms.GetValue("Vwz"));
                            }
                        }
                    }

                    // Only the touched text boxes are written; untouched ones keep the stored
                    // value.
                    if (mbNameChanged)
                    {
                        mrsUms.SetValue("Name", txtName.Text);
                    }
                    if (mbVwzChanged)
                    {
                        // Line breaks are turned back into tabs, the reverse of the display
                        // conversion.
                        mrsUms.SetValue("Vwz", txtVwz.Text.Replace("\r\n", "\t"));
                    }
                    mrsUms.SetValue("Notiz", txtNotiz.Text);
                    // The picker IDs are written again here, although the pickers already
                    // committed them.
                    mrsUms.SetLong("Kostenstelle", mKostenID);
                    mrsUms.SetLong("Kategorie", mKategorieID);
                    mrsUms.SetValue("Notiz", txtNotiz.Text);
                    mrsUms.Update();
                    HasChanged = true;
                    // Balances are recalculated only for Giro accounts, and only when the amount
                    // text or the date string differs from what was stored.
                    if ((kd != null) && (kd.KontoTyp == Procs.mibelixKontoTyp.Giro) && (((strNew != strAlt)) | (strNewDatum != strAltDatum)))
                    {
                        // Recalculation starts at the lower of the two date strings. A booking
                        // moved to an earlier date starts at the new date, and one moved later
                        // starts at the old date.
                        if (string.Compare(strNewDatum, strAltDatum) < 0)
                            MibelixProcs.UmsBerechneSaldoAb(KontoID, User.Db, strNewDatum);
                        else MibelixProcs.UmsBerechneSaldoAb(KontoID, User.Db, strAltDatum);
                        // The account list and its balances are refreshed before the caller's
                        // refresh runs.
                        User.FillKonten();
                        User.RefreshKontoListeSaldo();
                        if (mRefresh != null)
                        {
                            mRefresh();
                        }
                        RefreshAll = true;
                    }
                    if (mRefresh != null)
                    {
                        mRefresh();
                    }
                    // The reload resets every change flag and redraws from the saved record.
                    zeigeDaten();
                    clsPages.RefreshUebersGrid = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "UmsDetails_DoSetChanges");
            }
        }

        private void DoClose()
        {
            // The window closes unless CheckChanged refuses, which happens on Cancel or when a
            // save stays pending.
            if (CheckChanged()) Close();
        }
        /// <summary>
        /// Verschiebt alle dem Konto angehängt Splitbuchunegn nach NewDatum
        /// BuchungsID wird ebenfalls von oldBuchID in newBuchID geändert
        /// </summary>
        /// <param name="NewDatum">neues Datum</param>
        /// <param name="oldBuchID">alte Buchungsid</param>
        /// <param name="newBuchID">neue BuchungsID</param>
        private void MoveSplit(string NewDatum, string oldBuchID, string newBuchID)
        {
            try
            {
                // Splits are matched by the old BuchungsID, with single quotes doubled, together
                // with the split type and this account.
                RecordSet rs = new RecordSet("SELECT * FROM UmsZusatz WHERE BuchungsID = '" + (oldBuchID ?? "").Replace("'", "''") + "' " +
                                          "AND Typ = " + ((int)MibelixEStatic.UmsZusatzTyp.Split).ToString() + " " +
                                          "AND KontoID = " + KontoID.ToString(), User.Db);

                // Each matching split row is rewritten and committed one at a time. Errors are
                // caught here, so DoSetChanges still saves the main record afterwards.
                if (rs.State() == 1)
                {
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        rs.SetValue("Buchungsdatum", NewDatum);
                        rs.SetValue("AuswDatum", NewDatum);
                        rs.SetValue("BuchungsID", newBuchID);
                        rs.Update();
                        rs.MoveNext();
                    }
                    rs.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Verschieben der zugehörigen Splitbuchungen:" + Environment.NewLine +
                                ex.Message, "MoveSplit");
            }
        }
        #endregion
        #region TextBox-Ereignisse

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Shows the current record's rules text in a modal dialog.
            frmUmsRegeln f = new frmUmsRegeln(mRegeln);

            f.ShowDialog();
        }

        /// <summary>
        /// Shared handler for text boxes with no dedicated flag; it marks the record as pending
        /// only.
        /// </summary>
        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!mbNoChange)
            {
                mbChanged = true;
                cmdEdit.IsEnabled = true;
            }
        }

        private void chkSteuer_Click(object sender, RoutedEventArgs e)
        {
            // The tax flag is stored as 1 or 0 and committed at once, without going through
            // CheckChanged.
            if (chkSteuer.IsChecked.Value) mrsUms.SetLong("Steuer", 1);
            else mrsUms.SetLong("Steuer", 0);
            mrsUms.Update();
        }

        /// <summary>
        /// A date pick counts as a pending edit, like a text change.
        /// </summary>
        private void dtpDatum_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mbNoChange)
            {
                mbChanged = true;
                cmdEdit.IsEnabled = true;
            }
        }

        /// <summary>
        /// Also sets mbNameChanged, so DoSetChanges writes the Name column.
        /// </summary>
        private void txtName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!mbNoChange)
            {
                mbChanged = true;
                mbNameChanged = true;
                cmdEdit.IsEnabled = true;
            }
        }

        /// <summary>
        /// Also sets mbVwzChanged, so DoSetChanges writes the Vwz column.
        /// </summary>
        private void txtVwz_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!mbNoChange)
            {
                mbChanged = true;
                mbVwzChanged = true;
                cmdEdit.IsEnabled = true;
            }
        }
        #endregion

        /// <summary>
        /// Closes both picker popups first. After a successful assignment, the path is resolved
        /// like in zeigeDaten, but errors are silently ignored and the stored string is shown.
        /// </summary>
        private void cmdDatei_Click(object sender, RoutedEventArgs e)
        {
            popKats.IsOpen = false;
            popKosten.IsOpen = false;

            if (clsUms.UmsDateiZuordnen(mrsUms))
            {
                string str = mrsUms.GetValue("Datei");
                try
                {
                    if (!Path.IsPathRooted(str)) 
                        str = BralaLia.GetFullPath(clsUms.UmsRootPath, str);
                }
                catch (Exception) { }
                txtDatei.Text = str;
            }
        }

        /// <summary>
        /// The category grid is filled and preselected only while it is still empty, so later
        /// openings keep the earlier grid and its selection.
        /// </summary>
        private void cmdKategorie_Click(object sender, RoutedEventArgs e)
        {
            popKosten.IsOpen = false;
            if (popKats.IsOpen)
            {
                popKats.IsOpen = false;
            }
            else
            {
                if (grdKats.Rows == 0)
                {
                    User.Kategorien.Show(grdKats);
                    grdKats.SelectKategorie(mKategorieID);
                }
                popKats.IsOpen = true;
            }
        }

        /// <summary>
        /// The cost-centre list is rebuilt on each opening, unlike the category grid.
        /// </summary>
        private void cmdKosten_Click(object sender, RoutedEventArgs e)
        {
            popKats.IsOpen = false;
            if (popKosten.IsOpen)
            {
                popKosten.IsOpen = false;
            }
            else
            {
                User.Kostenstellen.ZeigeListBox(lstKosten, true);
                popKosten.IsOpen = true;
            }
        }

        /// <summary>
        /// The picked category is committed immediately. An ID of 0 is stored as -1 when mBetrag is
        /// negative, while mKategorieID keeps the picked value.
        /// </summary>
        private void grdKats_GridClicked(int Row, int ID)
        {
            mKategorieID = ID;
            txtKategorie.Text = User.Kategorien.NameByID(ID);

            if (ID == 0)
            {
                if (mBetrag < 0)
                {
                    ID = -1;
                }
            }
            mrsUms.SetLong("Kategorie", ID);
            mrsUms.Update();
            popKats.IsOpen = false;
            HasChanged = true;
        }

        private void lstKosten_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection, for example when the list is rebuilt, is ignored; a real pick is
            // committed at once.
            KostenDaten e1 = lstKosten.SelectedItem as KostenDaten;
            if (e1 != null)
            {
                mKostenID = e1.ID;
                txtKosten.Text = e1.Name;
                mrsUms.SetLong("Kostenstelle", e1.ID);
                mrsUms.Update();
                popKosten.IsOpen = false;
            }
        }

        private void MibelixFormBase_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double d;

            // The Vwz row height is the window height minus 720, clamped to between 34 and 140. A
            // height of 800 gives 80, 700 gives 34, and 900 gives 140.
            d = e.NewSize.Height - 720;
            if (d < 34)
            {
                d = 34;
            }
            else if (d > 140)
            {
                d = 140;
            }
            rowVwz.Height = new GridLength(d);
        }
    }
}
