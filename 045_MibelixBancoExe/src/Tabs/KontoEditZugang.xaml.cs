/*
 * Wizard page for editing one account's bank access. It lists the access media linked to the
 * account, shows the connection data of the selected bank record and manages the TAN procedure for
 * PIN/TAN access. The media list is a tab-separated string of BankDaten IDs in the account's
 * Medien column; FillMedien turns it into grid rows, and picking a row calls ZeigeZugang, which
 * loads that BankDaten record into the shared Zugang object and the controls. ZeigeZugang ends
 * with zeigeTANVerfahren, which builds the TAN procedure list from the cached bank parameters in
 * mBpd, and cboTANVerf_SelectionChanged checks each new selection against them. Adding, changing
 * and removing media rewrite the Medien column and then refill the grid and the details, so the
 * details follow the bank that FillMedien marks active.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Db;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Send;

namespace Mibelix.Banco.Exe.Tabs
{
    /// <summary>
    /// Interaction logic for KontoEditZugang.xaml
    /// </summary>
    public partial class KontoEditZugang : MibelixWizardPage
    {
        /// <summary>
        /// Column indexes in grdMedien: the active marker, the display name of the medium and the
        /// security type text from MediumName.
        /// </summary>
        private const int COL_MED_AKT = 0;
        private const int COL_MED_NAM = 1;
        private const int COL_MED_TYP = 2;

        /// <summary>
        /// Cleared by zeigeTANVerfahren and SaveTANVerf, so it marks a TAN selection made after the
        /// last load or save.
        /// </summary>
        public bool TANChanged = false;
        /// <summary>
        /// Set by txtBank_TextChanged and cleared at the end of ZeigeZugang, so loading a bank
        /// record does not itself count as a change.
        /// </summary>
        public bool BankChanged = false;
        /// <summary>
        /// Colon-separated TAN procedure codes allowed for this customer, read from TANVerfErlaubt
        /// in zeigeTANVerfahren. An empty string means no restriction in IsTANVerfErlaubt. It is
        /// tested with Contains, so a code matches anywhere in the string.
        /// </summary>
        private string msTANVerfErl;
        /// <summary>
        /// Cached bank parameter data. LoadBpd reloads it only when the bank code or HBCI version
        /// in the form differs from the cached values.
        /// </summary>
        private MibelixBPD mBpd = new MibelixBPD();
        /// <summary>
        /// Access data shared with the caller. This page overwrites BankID, Modus, Medium,
        /// ModusNeu, KeyLenNeu, Kartenleser and Medien as media are selected.
        /// </summary>
        public KontoEdit.clsZugangsDaten Zugang;
        /// <summary>
        /// PIN page that ZeigeZugang refreshes through zeigePin after each bank record is shown.
        /// </summary>
        public KontoEditPin TabPin;

        /// <summary>
        ///
        /// </summary>
        /// <param name="zugang"></param>
        /// <param name="tbPin"></param>
        public KontoEditZugang(KontoEdit.clsZugangsDaten zugang, KontoEditPin tbPin)
        {
            // Only stores the references. The page stays empty until FillMedien and ZeigeZugang
            // are called.
            this.InitializeComponent();
            this.TabPin = tbPin;
            this.Zugang = zugang;
        }


        /// <summary>
        /// Exposes the root layout grid named grd to the owner of the page.
        /// </summary>
        public Grid GetGrid()
        {
            return this.grd;
        }


        /// <summary>
        /// Reports success without reading anything, since the fields are filled through FillMedien
        /// and ZeigeZugang instead.
        /// </summary>
        public override bool OnLoad()
        {
            return true;
        }


        /// <summary>
        /// Accepts the page without checks. The TAN medium check is offered separately through
        /// CheckTANVerf.
        /// </summary>
        public override bool Plausi()
        {
            return true;
        }


        /// <summary>
        /// Reloads the account row by Zugang.KontoID and rebuilds the grid from it. It is used
        /// after the media dialogs, which change that row in the database.
        /// </summary>
        private void FillMedien()
        {

            RecordSet rs = new RecordSet("SELECT * FROM Konten WHERE ID = " + this.Zugang.KontoID.ToString(), User.Db);
            this.FillMedien(rs);
            // Closed here because FillMedien(RecordSet) reads the recordset and may reopen it in
            // CheckMedienExist, but does not close it.
            rs.Close();
            rs = null;
        }


        /// <summary>
        /// Fills grdMedien from the account's Medien string and makes sure one row is marked
        /// active. Example: Medien "5\t7" with Zugang.BankID 7 gives two rows, and the row for 7 is
        /// marked active and selected.
        /// </summary>
        public void FillMedien(RecordSet rsKonten)
        {
            string[] ids;
            string sMed;
            bool bAkt = false;
            bool bMed = false;
            int iRowAkt = -1;


            // Reset first so a list left over from a previously shown account cannot remain when
            // the multi-bank function is not allowed.
            this.Zugang.Medien = "";
            // Drops IDs of deleted banks from the stored list before it is read. CheckMedienExist
            // reopens rsKonten when it removed any.
            this.CheckMedienExist(rsKonten);
            // Without the multi-bank permission the stored list is ignored and only the current
            // bank is shown.
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.userMultiBank, false))
            {
                this.Zugang.Medien = rsKonten.GetValue("Medien");
            }
            // An empty list falls back to the current BankID. Split always returns at least one
            // element, so ids has at least one entry.
            if (this.Zugang.Medien == "")
            {
                this.Zugang.Medien = this.Zugang. BankID.ToString();
            }
            ids = this.Zugang.Medien.Split('\t');

            // All bank records are read once and scanned from the start for each ID, so the row
            // order follows the order in the Medien string, not the table.
            RecordSet rs = new RecordSet("SELECT * FROM BankDaten", User.Db);

            grdMedien.Init(Grids.MibelixGridBase.eModus.Kontenmedien);
            // One row per ID. A row whose ID has no BankDaten record stays blank.
            grdMedien.Rows = ids.Length;
            // State 1 is the state that ZeigeZugang also requires before reading a record.
            // Otherwise no rows are filled and bMed stays false.
            if (rs.State() == 1)
            {
                for (int i = 0; i < ids.Length; i++)
                {
                    int id = MibelixProcs.StringToInt(ids[i]);
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        if (id == rs.GetLong("ID"))
                        {
                            bMed = true;
                            grdMedien.SetRowData(i, id);
                            // The display name prefers MediumName and falls back to BankName when
                            // that is empty.
                            sMed = "";
                            sMed = rs.GetValue("MediumName");
                            if (sMed == "")
                                sMed = rs.GetValue("BankName");
                            grdMedien.SetText(i, COL_MED_NAM, sMed);
                            grdMedien.SetText(i, COL_MED_TYP, MediumName((HbSecModus)rs.GetLong("SicherheitsModus"), (HbMedium)rs.GetLong("Sicherheitsmedium")));
                            // The row of the current bank gets the active marker and is remembered
                            // so it can be selected at the end.
                            if (rs.GetLong("ID") == this.Zugang.BankID)
                            {
                                grdMedien.SetText(i, COL_MED_AKT, "true");
                                iRowAkt = i;
                                bAkt = true;
                            }
                        }
                        rs.MoveNext();
                    }
                }
                rs.Close();
            }

            // Wenn aktuelle Bank noch nicht in Medien, aktuelle Bank aus BankDaten anzeigen
            if (!bMed)
            {
                // No listed ID matched a bank record, so the grid is cut to one row that shows
                // only the current bank.
                rs = new RecordSet("SELECT * FROM BankDaten WHERE ID = " + this.Zugang.BankID.ToString(), User.Db);
                grdMedien.Rows = 1;
                if (rs.State() == 1)
                {
                    int i = 0;
                    grdMedien.SetRowData(i, Zugang.BankID);
                    sMed = rs.GetValue("MediumName");
                    if (sMed == "")
                        sMed = rs.GetValue("BankName");
                    grdMedien.SetText(i, COL_MED_NAM, sMed);
                    grdMedien.SetText(i, COL_MED_TYP, MediumName((HbSecModus)rs.GetLong("SicherheitsModus"), (HbMedium)rs.GetLong("Sicherheitsmedium")));
                    grdMedien.SetText(i, COL_MED_AKT, "true");
                    if (rs.GetLong("ID") == this.Zugang.BankID)
                    {
                        grdMedien.SetText(i, COL_MED_AKT, "true");
                        iRowAkt = i;
                        bAkt = true;
                    }
                }
                rs.Close();
            }

            // Es wird aber in jedem Fall genau eine Bank als aktiv markiert
            if (!bAkt & grdMedien.Rows>0)
            {
                // The first row becomes active. If its bank differs from the current one, the
                // account is updated through clsDb.AddMedium and Zugang.BankID takes that row's
                // ID, so later detail views show the first listed bank.
                grdMedien.SetText(0, COL_MED_AKT, "true");
                int i = grdMedien.GetRowData(0);
                if (Zugang.BankID != i)
                {
                    if (rsKonten != null)
                    {
                        clsDb.AddMedium(rsKonten, i, Zugang.BankID);
                    }
                    Zugang.BankID = i;
                }
                iRowAkt = 0;
            }
            // Rows are bound first, and then the remembered active row is selected.
            grdMedien.SetItemSource(false);
            if (iRowAkt >= 0)
                grdMedien.Row = iRowAkt;
        }


        /// <summary>
        /// Removes from the account every listed bank ID that no longer has a BankDaten record.
        /// RemoveMedium writes through its own recordset, so rsKonten is closed and reopened to
        /// give the caller the new Medien value.
        /// </summary>
        private void CheckMedienExist(RecordSet rsKonten)
        {
            var sBanken = rsKonten.GetValue("Medien");
            if (!string.IsNullOrEmpty(sBanken))
            {
                bool bGeloescht = false;
                var sIDs = sBanken.Split('\t');
                foreach (string sID in sIDs)
                {
                    int id = MibelixProcs.StringToInt(sID);
                    if (!clsDb.BankExists(id))
                    {
                        RemoveMedium(id);
                        bGeloescht = true;
                    }
                }
                if (bGeloescht)
                {
                    rsKonten.Close();
                    rsKonten.Open("SELECT * FROM Konten WHERE ID = " + Zugang.KontoID.ToString(), User.Db);
                }
            }
        }


        /// <summary>
        /// Builds the security type text shown in the grid. PIN/TAN and EBICS have fixed texts, and
        /// any other mode combines the medium with ModusName. Example: HBCI_RDH with a file gives
        /// "Sicherheitsdatei mit RDH-2". Any medium other than Datei is described as a chip card.
        /// </summary>
        public static string MediumName(HbSecModus modus, HbMedium Medium)
        {
            if (modus == HbSecModus.HBCI_PIN_TAN)
                return "HBCI/FinTS-PIN/TAN";
            else if (modus == HbSecModus.HBCI_EBICS)
            {
                if (Medium == HbMedium.Datei)
                    return "EBICS mit Sicherheitsdatei";
                else
                    return "EBICS mit Chipkarte";
            }
            else
            {
                if (Medium == HbMedium.Datei)
                    return "Sicherheitsdatei mit " + ModusName(modus);
                else
                    return "Chipkarte mit " + ModusName(modus);
            }
        }


        /// <summary>
        /// Maps a security mode to its short label. Unlisted modes give an empty string, which
        /// leaves only "Sicherheitsdatei mit " or "Chipkarte mit " in MediumName.
        /// </summary>
        private static string ModusName(HbSecModus modus)
        {
            switch (modus)
            {
                case HbSecModus.HBCI_DDV:
                    return "RDH-1";
                case HbSecModus.HBCI_RDH:
                    return "RDH-2";
                case HbSecModus.HBCI_RDH3:
                    return "RDH-3";
                case HbSecModus.HBCI_RDH5:
                    return "RDH-5";
                case HbSecModus.HBCI_RDH7:
                    return "RDH-7";
                case HbSecModus.HBCI_RDH9:
                    return "RDH-9";
                case HbSecModus.HBCI_RDH10:
                    return "RDH-10";
                case HbSecModus.HBCI_DDV1:
                    return "DDV";
                case HbSecModus.HBCI_PIN_TAN:
                    return "PIN/TAN";
                case HbSecModus.HBCI_RAH7:
                    return "RAH-7";
                case HbSecModus.HBCI_RAH9:
                    return "RAH-9";
                case HbSecModus.HBCI_RAH10:
                    return "RAH-10";
                default:
                    return "";
            }
        }



        /// <summary>
        /// Keeps mBpd in step with the bank code and HBCI version currently in the form. The dots
        /// are stripped, so "3.00" becomes "300" before comparing and loading.
        /// </summary>
        private void LoadBpd()
        {
            var v = cboHbci.Text.Replace(".", "");
            // Loads only on a change, so repeated calls with the same form values reuse the cached
            // parameters.
            if (mBpd.BLZ != txtBlz.Text || mBpd.HbciVersion != v)
            {
                mBpd.Load(txtBlz.Text, v, Global.PathAppData, true, false);
            }
        }


        /// <summary>
        /// Checks a newly picked TAN procedure against the allowed list and the bank parameters. It
        /// shows the extra controls the procedure needs: the medium name field, the fetch button,
        /// the optical or USB chipTAN tests and the card reader row.
        /// </summary>
        private void cboTANVerf_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //  DESIGN NOTE: dies ist die einzige Stelle, die das TAB-Property TANChanged mit True belegt.

            if (Zugang.Modus != Procs.HbSecModus.HBCI_PIN_TAN)
            {
                // Other security modes have no TAN procedure, so the flag is left untouched.
                return;
            }
            bool fND = false;
            string sv;

            this.TANChanged = true;
            LoadBpd();

            // Every optional control is hidden first and shown again below only when the chosen
            // procedure needs it, so controls of a previous procedure do not remain.
            this.cmdTAB.Visibility = Visibility.Hidden;
            this.txtTANMediumBez.Visibility = Visibility.Hidden;
            this.tbTANMediumBez.Visibility = Visibility.Hidden;
            this.cmdOpticTest.Visibility = Visibility.Collapsed;
            this.cmdChipUsbTest.Visibility = Visibility.Collapsed;
            this.chkOpticChipTanUSB.Visibility = Visibility.Collapsed;
            this.rowKartenleser.Height = new GridLength(0);
            // An empty list or no selection ends here with all optional controls hidden.
            if (this.cboTANVerf.Items.Count == 0  || this.cboTANVerf.SelectedItem == null)
            {
                return;
            }
            // Without loaded bank parameters, the hint text is left as it is and no checks run.
            if (mBpd.BankName != "")
            {
                this.tbTANHinweis.Text = "";
                this.tbTANHinweis.Foreground = Brushes.Black;

                // Items start with the three-character procedure code, so "921 - name" gives
                // "921". Shorter text gives an empty code.
                sv = this.cboTANVerf.SelectedItem.ToString();
                if (string.IsNullOrWhiteSpace(sv) || sv.Length < 3)
                    sv = "";
                else
                    sv = sv.Substring(0, 3);
                // Later calls to pTANHinweis replace this hint, so when several checks apply, the
                // text of the last one is shown.
                if (this.msTANVerfErl != "")
                {
                    if (!this.msTANVerfErl.Contains(sv))
                    {
                        this.pTANHinweis(false, "TAN-Verfahren für diesen Kunden nicht zulässig. Ändern Sie das Verfahren oder führen Sie einen Konto-Abruf durch, um die für Sie gültigen Verfahren zu aktualisieren.");
                    }
                }
                // Code 999 is the placeholder that zeigeTANVerfahren adds when the bank parameters
                // list no procedures, and it is rejected here.
                if (sv == "999")
                {
                    this.pTANHinweis(false, "Einschritt-TAN-Verfahren nicht mehr zulässig. Ändern Sie das Verfahren oder die HBCI-Version");
                }
                else
                {
                    // Searches for the procedure with the same code. The loop stops at the first
                    // match.
                    for (int i = 0; i <= mBpd.TANVerfahren.Count - 1; i++)
                    {
                        var itm = mBpd.TANVerfahren[i];
                        if (sv == itm.Verfahren)
                        {
                            fND = true;

                            var pV = itm;
                            if (pV != null)
                            {
                                // A procedure that needs a medium name shows the name field. Its
                                // label depends on TechID, and the fetch button appears only when
                                // mBpd.GVs allows "HKTAB".
                                if (pV.BezTANMediumErf)
                                {
                                    this.txtTANMediumBez.Visibility = Visibility.Visible;
                                    this.tbTANMediumBez.Visibility = Visibility.Visible;
                                    if (pV.TechID == "smsTAN")
                                        this.tbTANMediumBez.Text = "Telefonbezeichnung";
                                    else
                                        this.tbTANMediumBez.Text = "TAN-Medium-Bezeichnung";
                                    if (this.mBpd.GVs.IsAllowed("HKTAB"))
                                        this.cmdTAB.Visibility = Visibility.Visible;
                                    // An empty name produces a red hint. pTANHinweis(true) also
                                    // makes the fetch button visible when HKTAB is not allowed; in
                                    // that case the text asks the user to type the name.
                                    if (this.txtTANMediumBez.Text == "")
                                    {
                                        this.pTANHinweis(true, "Bei diesem Verfahren ist eine " + this.tbTANMediumBez.Text + " nötig. ");
                                        if (this.mBpd.GVs.IsAllowed("HKTAB"))
                                            this.tbTANHinweis.Text = this.tbTANHinweis.Text + "Bitte rufen Sie diese mit 'Abrufen' ab.";
                                        else
                                            this.tbTANHinweis.Text = this.tbTANHinweis.Text + "Bitte geben Sie diese ein.";
                                    }
                                }
                                // Optical chipTAN procedures show the optic test and the USB
                                // checkbox. With the checkbox ticked, the USB test and the chipTAN
                                // card reader list replace the optic test.
                                if (pV.ZKAVerfahren == "HHDOPT1" | pV.TechID == "HHD1.3.0OPT" | pV.TechID == "HHD1.3.2OPT" | pV.TechID == "HHD1.4OPT")
                                {
                                    this.cmdOpticTest.Visibility = Visibility.Visible;
                                    this.chkOpticChipTanUSB.Visibility = Visibility.Visible;
                                    if (this.chkOpticChipTanUSB.IsChecked.Value)
                                    {
                                        this.cmdOpticTest.Visibility = Visibility.Collapsed;
                                        this.cmdChipUsbTest.Visibility = Visibility.Visible;
                                        this.zeigeKartenleser(true);
                                    }
                                }
                                else if (pV.TechID == "HHD1.3.0USB" | pV.TechID == "HHD1.3.2USB")
                                {
                                    // USB-only procedures go straight to the USB test and the
                                    // reader list.
                                    this.cmdChipUsbTest.Visibility = Visibility.Visible;
                                    this.zeigeKartenleser(true);
                                }
                                else if (pV.TechID == "HHD1.3.0")
                                {
                                    // For TechID "HHD1.3.0" only the USB checkbox is offered. The
                                    // optic test appears only after the user toggles the checkbox,
                                    // see ChkOpticChipTanUSB_Click.
                                    this.chkOpticChipTanUSB.Visibility = Visibility.Visible;
                                    if (this.chkOpticChipTanUSB.IsChecked.Value)
                                    {
                                        this.cmdOpticTest.Visibility = Visibility.Collapsed;
                                        this.cmdChipUsbTest.Visibility = Visibility.Visible;
                                        this.zeigeKartenleser(true);
                                    }
                                }
                            }
                            break;

                        }

                    }
                    // No matching code in the bank parameters means the procedure is not offered
                    // for this HBCI version.
                    if (!fND)
                        this.pTANHinweis(false, "Dieses TAN-Verfahren ist laut Bankparameter nicht zulässig. Ändern Sie das Verfahren oder die HBCI-Version (viele Verfahren sind erst ab HBCI-Version 2.20 oder 3.00 verfügbar)");
                }
            }
        }


        private void chkTan_Click(object sender, RoutedEventArgs e)
        {
            // Rebuilds the TAN list from the stored record of Zugang.BankID, so any unsaved TAN
            // selection is replaced by the stored one.
            this.zeigeTANVerfahren();
        }


        private void btnURL_Click(object sender, RoutedEventArgs e)
        {
            string url;
            string version;

            if (BralaLia.MsgBox("Möchten Sie jetzt prüfen, ob es für Ihren Zugang neuere Zugangs-Daten (URL/HBCI-Version) gibt?", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Looks online first and then in the local list, see SucheHbciBlz.
                if (this.SucheHbciBlz(this.txtBlz.Text, out url, out version))
                {
                    // The version is compared as text, so a found "3.00" against "2.20" in the
                    // form counts as newer and the update is offered. A different URL also leads
                    // to the offer.
                    if (url == this.txtUrl.Text && string.Compare(version, cboHbci.Text) <= 0)
                    {
                        MessageBox.Show("Ihre Zugangs-Daten sind aktuell.", "Zugangs-Daten", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        if (BralaLia.MsgBox("Es wurden neue Zugangs-Daten gefunden:\n\nURL = " + url + "\nHBCI-Version = " + version + "\n\nMöchten Sie diese neuen Daten übernehmen?", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            // Only the form is changed; nothing is written to the database here.
                            this.txtUrl.Text = url;
                            this.cboHbci.Text = version;
                        }
                    }
                }
                else
                    BralaLia.MsgBox("Keine Zugangs-Daten für diese Bankleitzahl gefunden: " + this.txtBlz.Text);
            }
        }


        /// <summary>
        /// Changes the medium of the account. With account data, the media dialog edits the stored
        /// list and the new BankID is read back from the account. Otherwise the dialog's
        /// ChangeMedium is called for the current bank. Afterwards the grid and the details are
        /// rebuilt.
        /// </summary>
        private void pMediumChg()
        {
            if (this.Zugang.KontoDaten)
            {
                string sLink;
                frmKontoMedien frm = new frmKontoMedien(Zugang);
                frm.Edit = true;
                frm.Zugang = Zugang;
                frm.ShowDialog();
                RecordSet rs = new RecordSet();
                if (clsDb.SucheKontoByID(Zugang.KontoID, rs))
                {
                    sLink = rs.GetValue("Medien");
                    Zugang.BankID = rs.GetLong("BankID");
                    rs.Close();
                }
            }
            else
            {
                frmKontoMedien frm = new frmKontoMedien(Zugang);
                frm.ChangeMedium(Zugang.BankID);
            }
            FillMedien();
            this.ZeigeZugang(Zugang.BankID);
        }


        private void pMediumDel()
        {
            // The name in the question prefers the medium name and falls back to the bank name.
            string sMediumName = this.txtMediumName.Text;
            if (sMediumName == "")
                sMediumName = this.txtBankName.Text;
            if (BralaLia.MsgBox("Möchten Sie das Medium '" + sMediumName + "' von diesem Konto entfernen?", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // RemoveMedium promotes the next listed bank in the account. FillMedien then marks
                // a row active and may replace Zugang.BankID with the first listed bank before the
                // details are shown.
                this.RemoveMedium(Zugang.BankID);
                this.FillMedien();
                this.ZeigeZugang(Zugang.BankID);
            }
        }


        /// <summary>
        /// Adds a further medium and needs the multi-bank function. With account data only this
        /// account is changed; otherwise the user chooses whether all accounts currently using this
        /// access get it.
        /// </summary>
        private void pMediumHinzu()
        {
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.userMultiBank, true))
            {
                if (this.Zugang.KontoDaten)
                {
                    string sS = Zugang.Medien;

                    frmKontoMedien frm = new frmKontoMedien(Zugang);
                    frm.Edit = false;
                    frm.AlleKonten = false;
                    frm.ShowDialog();
                    RecordSet rs = new RecordSet();
                    clsDb.SucheKontoByID(Zugang.KontoID, rs);
                    string sLink = rs.GetValue("Medien");
                    this.FillMedien(rs);
                    this.ZeigeZugang(Zugang.BankID);
                    // A changed Medien string sets the DataCodeChanged flag.
                    if (sS != sLink)
                        BralaLia.SetFlag(BralaLia.mibelixFlags.DataCodeChanged, true);
                }
                else
                {
                    if (BralaLia.MsgBox("Möchten Sie allen Konten, die aktuell aktiv mit diesem Zugang verwaltet werden, einen weiteren Zugang hinzufügen?", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        int prevBankId = Zugang.BankID;
                        frmKontoMedien frm = new frmKontoMedien(Zugang);
                        frm.Edit = false;
                        frm.AlleKonten = true;
                        frm.ShowDialog();
                        RecordSet rs = new RecordSet();
                        clsDb.SucheKontoByID(Zugang.KontoID, rs);
                        this.FillMedien(rs);
                        this.ZeigeZugang(Zugang.BankID);
                        // The previous state is taken as the single old BankID. Example: "5"
                        // against a new "5\t8" differs, so the flag is set whenever the account
                        // now lists anything other than just that ID.
                        if (prevBankId.ToString() != rs.GetValue("Medien"))
                        {
                            BralaLia.SetFlag(BralaLia.mibelixFlags.DataCodeChanged, true);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Removes one bank ID from the account's tab-separated Medien list and writes the list
        /// back with the account's BankID first. If the removed ID is the account's own BankID, the
        /// next listed ID becomes BankID. Example: with Medien "5\t7\t9" and BankID 5, removing 5
        /// gives BankID 7 and Medien "7\t9"; removing 7 instead gives "5\t9".
        /// </summary>
        private void RemoveMedium(int BankID)
        {
            // IDs of zero or below are ignored and nothing is written.
            if (BankID > 0)
            {
                string s;
                string[] bankIDs;

                RecordSet rs = new RecordSet();
                if (!clsDb.SucheKontoByID(Zugang.KontoID, rs))
                {
                    MessageBox.Show("Konto nicht gefunden");
                    return;
                }
                s = rs.GetValue("Medien");
                if (s != "")
                {
                    bankIDs = s.Split('\t');
                    s = "";
                    for (int i = 0; i <= bankIDs.Length - 1; i++)
                    {
                        int id = MibelixProcs.StringToInt(bankIDs[i]);
                        // BankID is reread from the recordset on each pass, so after a promotion
                        // the new BankID is also kept out of the tail.
                        if (id != BankID && id != rs.GetLong("BankID"))
                        {
                            if (BankID == rs.GetLong("BankID"))
                                rs.SetLong("BankID", id);
                            else
                                s = s + "\t" + bankIDs[i];
                        }
                    }
                    // The current BankID is put in front of the remaining IDs.
                    s = rs.GetLong("BankID").ToString() + s;
                }
                rs.SetValue("Medien", s);
                rs.Update();
                rs.Close();
            }

        }

        /// <summary>
        /// Lets the user pick the security file. EBICS also accepts .ses files, while other modes
        /// accept only .key. The start folder comes from the current path when that folder exists.
        /// </summary>
        private void btnDatei_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.DefaultExt = ".alfdb10";
                if (Zugang.Modus == HbSecModus.HBCI_EBICS)
                    dlg.Filter = "*.key|*.key|*.ses|*.ses";
                else
                    dlg.Filter = "*.key|*.key";
                var sDir = System.IO.Path.GetDirectoryName(this.txtDatei.Text);
                if (System.IO.Directory.Exists(sDir))
                {
                    dlg.InitialDirectory = System.IO.Path.GetDirectoryName(this.txtDatei.Text);
                }
                dlg.FileName = this.txtDatei.Text;
                if ((bool)dlg.ShowDialog())
                {
                    // Names of five characters or fewer are ignored. Non-EBICS files must also
                    // pass CheckDatei.
                    if (dlg.FileName.Length > 5)
                    {
                        if (Zugang.Modus == HbSecModus.HBCI_EBICS)
                            this.txtDatei.Text = dlg.FileName;
                        else if (CheckDatei(dlg.FileName))
                            this.txtDatei.Text = dlg.FileName;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from the path handling or the dialog are shown in a message box instead
                // of being raised.
                MessageBox.Show(ex.Message, "Durchsuchen");
            }
        }


        /// <summary>
        /// The grid reports the bank ID stored as row data, so a click shows that bank's details.
        /// </summary>
        private void grdMedien_GridClicked(int Row, int ID)
        {
            this.ZeigeZugang(ID);
        }


        /// <summary>
        /// Loads the bank record by ID. An unknown ID leaves the page unchanged.
        /// </summary>
        private void ZeigeZugang(int BankId)
        {
            RecordSet rs = new RecordSet();
            if (clsDb.SucheBankByID(BankId, rs))
            {
                this.ZeigeZugang(BankId, rs);
                rs.Close();
            }
        }


        /// <summary>
        /// Copies the bank record into Zugang and the controls and adapts the layout to PIN/TAN,
        /// file or chip card, and to EBICS or HBCI. The menu actions and TAN functions then act on
        /// the BankID set here.
        /// </summary>
        public void ZeigeZugang(int BankID, RecordSet rsBank)
        {
            if (rsBank.State() != 1)
            {
                BralaLia.MsgBox("Fehler beim Öffnen der Bank-Daten", "ZeigeZugang");
                return;
            }
            Zugang.BankID = BankID;
            Zugang.Modus = (HbSecModus)rsBank.GetLong("SicherheitsModus");
            Zugang.Medium = (HbMedium)rsBank.GetLong("Sicherheitsmedium");
            // ModusNeu starts equal to the stored mode, and KeyLenNeu equal to the stored key
            // length.
            Zugang.ModusNeu = Zugang.Modus;
            Zugang.KeyLenNeu = rsBank.GetLong("KeyLen");
            Zugang.Kartenleser = rsBank.GetValue("Kartenleser");
            this.txtMediumName.Text = rsBank.GetValue("MediumName");
            this.txtBlz.Text = rsBank.GetValue("Bankleitzahl");
            this.txtBenutzer.Text = rsBank.GetValue("Benutzerkennung");
            this.txtBankName.MaxLength = 50;
            this.txtBankName.Text = rsBank.GetValue("BankName");
            this.txtKundenId.Text = rsBank.GetValue("KundenID");
            if (Zugang.Modus == HbSecModus.HBCI_PIN_TAN)
                this.tbUrlRight.Text = "https://";
            else
                this.tbUrlRight.Text = "";
            this.txtUrl.MaxLength = 100;
            this.txtUrl.Text = rsBank.GetValue("Kommunikationsadresse");


            string s;
            int li;
            int i = rsBank.GetLong("Port");
            if (i < 10)
            {
                if (Zugang.Modus == HbSecModus.HBCI_PIN_TAN)
                    i = 443;
                else
                    i = 3000;
            }
            this.txtPort.Text = i.ToString();
            // Both buttons start hidden and are shown below only for a file medium or for a
            // non-EBICS access.
            this.cmdDatei.Visibility = Visibility.Hidden;
            this.cmdURL.Visibility = Visibility.Hidden;
            this.rowKartenleser.Height = new GridLength(0);
            // The row heights switch the layout: PIN/TAN shows the fixed-height TAN block, and the
            // other modes show the file and key rows.
            if (Zugang.Modus == HbSecModus.HBCI_PIN_TAN)
            {
                this.rowTan.Height = new GridLength(180);
                this.rowDatei.Height = new GridLength(0);
                this.rowKey.Height = new GridLength(0);
            }
            else if (Zugang.Medium == HbMedium.Datei)
            {
                this.rowTan.Height = new GridLength(0);
                this.rowDatei.Height = new GridLength(1, GridUnitType.Star);
                this.rowKey.Height = new GridLength(1, GridUnitType.Star);
                this.tbDatei.Text = "Sicherheitsdatei:";
                this.txtDatei.IsEnabled = true;
                this.cmdDatei.Visibility = Visibility.Visible;
                // A stored key length of 0 is shown as 768.
                if (rsBank.GetLong("KeyLen") == 0)
                    this.txtKey.Text = "768";
                else
                    this.txtKey.Text = rsBank.GetLong("KeyLen").ToString();
            }
            else
            {
                this.rowTan.Height = new GridLength(0);
                this.rowDatei.Height = new GridLength(1, GridUnitType.Star);
                this.rowKey.Height = new GridLength(1, GridUnitType.Star);
                this.tbDatei.Text = "Chipkarten-ID:";
                // nicht mehr von Hand änderbar
                this.txtDatei.Visibility = Visibility.Visible;
                this.txtDatei.IsEnabled = false;
                // For a chip card, the reader list is filled with HBCI readers rather than chipTAN
                // readers.
                this.zeigeKartenleser(false);
            }
            // EBICS reuses the HBCI fields with other labels. The bank code field holds the
            // Host-ID, the customer ID field the Partner-ID and the user field the User-ID.
            if (Zugang.Modus == HbSecModus.HBCI_EBICS)
            {
                this.ebicsupgradekeys.Visibility = Visibility.Visible;
                this.bpd.Visibility = Visibility.Collapsed;
                this.blockkeys.Visibility = Visibility.Collapsed;
                this.param.Visibility = Visibility.Collapsed;
                this.chkBenutzerKID.Visibility = Visibility.Collapsed;
                this.tbHbciVersion.Text = "EBICS-Version";
                this.cboHbci.IsEnabled = false;
                this.cboHbci.Items.Clear();
                // The EBICS version is shown as the only, fixed entry.
                this.cboHbci.Items.Add(rsBank.GetValue("EbicsVersion"));
                this.cboHbci.SelectedIndex = 0;
                this.tbBlz.Text = "Host-ID";
                this.tbKundenId.Text = "Partner-ID";
                this.tbBenutzer.Text = "User-ID";
                this.txtBlz.MaxLength = 40;
                this.tbPort.Text = "Auth.Version";
                // The port field shows the authentication version: Port 512 gives X002, and
                // anything else gives X001.
                if (rsBank.GetLong("Port") == 512)
                    this.txtPort.Text = "X002";
                else
                    this.txtPort.Text = "X001";
                this.tbKey.Text = "Signatur-Version";
                // Signature version: BankLand 2 gives A005, otherwise Port 4 gives A006, and
                // anything else gives A004.
                if (rsBank.GetLong("BankLand") == 2)
                    this.txtKey.Text = "A005";
                else if (rsBank.GetLong("Port") == 4)
                    this.txtKey.Text = "A006";
                else
                    this.txtKey.Text = "A004";
                this.txtPort.IsEnabled = false;
                this.txtKey.IsEnabled = false;
                this.chkKontenAuto.Visibility = Visibility.Hidden;
            }
            else
            {
                this.cmdURL.Visibility = Visibility.Visible;
                this.ebicsupgradekeys.Visibility = Visibility.Collapsed;
                this.bpd.Visibility = Visibility.Visible;
                if (Zugang.Modus == HbSecModus.HBCI_PIN_TAN)
                {
                    blockkeys.Visibility = Visibility.Collapsed;
                    iniMedium.Visibility = Visibility.Collapsed;
                    bankkeys.Visibility = Visibility.Collapsed;
                }
                else
                {
                    blockkeys.Visibility = Visibility.Visible;
                    iniMedium.Visibility = Visibility.Visible;
                    bankkeys.Visibility = Visibility.Visible;
                }

                this.param.Visibility = Visibility.Visible;
                this.chkBenutzerKID.Visibility = Visibility.Visible;
                this.txtKundenId.MaxLength = 30;
                this.tbHbciVersion.Text = "HBCI-Version";
                // The stored HBCI version is an integer such as 300, turned into "3.00" by
                // inserting a dot after the first digit; 220 becomes "2.20".
                s = rsBank.GetLong("HBCIVersion").ToString();
                s = s.Substring(0, 1) + "." + s.Substring(1);
                this.cboHbci.IsEnabled = true;
                this.cboHbci.Items.Clear();
                this.cboHbci.Items.Add("2.10");
                this.cboHbci.Items.Add("2.20");
                this.cboHbci.Items.Add("3.00");
                // A version that is not among the three entries leaves no item selected.
                for (i = 0; i <= this.cboHbci.Items.Count - 1; i++)
                {
                    if (this.cboHbci.Items[i].ToString() == s)
                    {
                        this.cboHbci.SelectedIndex = i;
                        break;
                    }
                }

            }
            if (Zugang.Medium == HbMedium.Datei)
            {
                // For a file medium, the stored path is expanded with BralaLia.GetFullPath. EBICS
                // paths first have their forward slashes turned into backslashes.
                string inf = rsBank.GetValue("SicherheitsDatei");
                if (Zugang.Modus == HbSecModus.HBCI_EBICS)
                    inf = inf.Replace("/", "\\");
                this.txtDatei.Text = BralaLia.GetFullPath(inf);
            }
            else
                this.txtDatei.Text = rsBank.GetValue("SicherheitsDatei");
            // Flag bits drive three checkboxes. chkKontenAuto is checked when the 8 bit is absent,
            // chkOpticChipTanUSB follows the 32 bit and chkBenutzerKID follows the 64 bit.
            li = rsBank.GetLong("Flags");
            if ((li & 8) == 0)
                this.chkKontenAuto.IsChecked = true;
            else
                this.chkKontenAuto.IsChecked = false;
            if ((li & 32) == 32)
                this.chkOpticChipTanUSB.IsChecked = true;
            else
                this.chkOpticChipTanUSB.IsChecked = false;
            if ((li & 64) == 64)
                this.chkBenutzerKID.IsChecked = true;
            else
                this.chkBenutzerKID.IsChecked = false;
            // The USB checkbox is set before the TAN list is built, because
            // cboTANVerf_SelectionChanged reads it when a procedure is selected.
            TabPin.zeigePin();
            this.zeigeTANVerfahren(rsBank);



            // Cleared last so the field assignments above do not leave the page marked as changed.
            this.BankChanged = false;
        }


        /// <summary>
        /// Shows the card reader row only when readers are configured. The list starts with
        /// "(Standardleser)" at index 0. chipTAN mode lists chipTAN readers and the other mode
        /// lists HBCI readers, and the reader stored in Zugang.Kartenleser is selected if it is
        /// present.
        /// </summary>
        private void zeigeKartenleser(bool chipTAN)
        {
            if (BralaLia.Serializer.AllUsers.Readers.Reader.Count > 0)
            {
                this.rowKartenleser.Height = new GridLength(1, GridUnitType.Star);
                this.cboKartenleser.Items.Clear();
                this.cboKartenleser.Items.Add("(Standardleser)");
                this.cboKartenleser.SelectedIndex = 0;

                foreach (var reader in BralaLia.Serializer.AllUsers.Readers.Reader)
                {
                    if ((chipTAN && reader.IschipTAN) || (!chipTAN && reader.IsHBCI))
                    {
                        this.cboKartenleser.Items.Add(reader.Reader);
                        if (reader.Reader == Zugang.Kartenleser)
                        {
                            this.cboKartenleser.SelectedIndex = this.cboKartenleser.Items.Count - 1;
                        }
                    }
                }
            }
        }


        private void TestOpticTAN()
        {

            // Starts an optical TAN test without a reader name.
            MibelixSend send = new MibelixSend();
            send.TestTan(Send.frmTAN.eModus.Optic, "");
            send = null;
        }


        private void TestChipTANUSB()
        {
            // Passes the reader text, which is "(Standardleser)" when the default entry is chosen.
            string sLeser = this.cboKartenleser.Text;
            MibelixSend send = new MibelixSend();
            send.TestTan(Send.frmTAN.eModus.ChipUsb, sLeser);
            send = null;
        }


        /// <summary>
        /// Rebuilds the TAN list from the stored record of Zugang.BankID. Nothing happens if the
        /// record is not found.
        /// </summary>
        private void zeigeTANVerfahren()
        {
            RecordSet rs = new RecordSet();
            if (clsDb.SucheBankByID(Zugang.BankID, rs))
            {
                this.zeigeTANVerfahren(rs);
                rs.Close();
            }
        }


        /// <summary>
        /// Fills cboTANVerf and selects the stored procedure. When the bank parameters list
        /// procedures, each one passing IsTANVerfErlaubt is added as "code - name". Without
        /// procedures but with a bank name, placeholder 999 plus the allowed codes are offered.
        /// With no parameters at all, only the stored code is shown and the box is locked.
        /// </summary>
        public void zeigeTANVerfahren(RecordSet rsBank)
        {
            string sVerf;
            int i;

            this.cboTANVerf.Items.Clear();
            sVerf = rsBank.GetValue("TANVerfahren");
            // Kept in msTANVerfErl for the checks in cboTANVerf_SelectionChanged and
            // IsTANVerfErlaubt.
            msTANVerfErl = rsBank.GetValue("TANVerfErlaubt");
            this.txtTANMediumBez.Text = rsBank.GetValue("TANMediumBez");
            this.tbTANHinweis.Text = "";
            // The bank parameters follow the bank code and version that ZeigeZugang has already
            // placed in the form.
            LoadBpd();


            if (mBpd.TANVerfahren.Count == 0)
            {

                if (mBpd.BankName == "")
                {
                    this.pTANHinweis(false, "keine Bankparameter vorhanden - bitte führen Sie einen Konto-Abruf oder eine Synchronisierung durch, bevor Sie das TAN-Verfahren ändern");
                    this.cboTANVerf.IsEnabled = false;
                    this.cboTANVerf.Items.Add(sVerf);
                    this.cboTANVerf.SelectedIndex = 0;
                }
                else
                {
                    this.cboTANVerf.Items.Add("999 - nicht-indiziertes TAN-Verfahren");
                    // With no allowed list, only the placeholder is offered and the box is locked.
                    if (this.msTANVerfErl == "")
                    {
                        this.cboTANVerf.SelectedIndex = 0;
                        this.cboTANVerf.IsEnabled = false;
                    }
                    else
                    {
                        this.cboTANVerf.IsEnabled = true;
                        // Example: "921:942:" gives the items "921" and "942"; empty parts are
                        // skipped.
                        string[] tans = this.msTANVerfErl.Split(':');
                        if (tans.Length != 0)
                        {
                            for (i = 0; i < tans.Length; i++)
                            {
                                if (tans[i].Trim() != "")
                                {
                                    this.cboTANVerf.Items.Add(tans[i]);
                                    if (sVerf == tans[i])
                                        this.cboTANVerf.SelectedIndex = this.cboTANVerf.Items.Count - 1;
                                }
                            }
                        }
                        // Nothing matched the stored code, so the placeholder at index 0 is
                        // selected.
                        if (this.cboTANVerf.SelectedIndex == -1)
                            this.cboTANVerf.SelectedIndex = 0;
                    }
                }
            }
            else
            {
                this.cboTANVerf.IsEnabled = true;
                for (i = 0; i < mBpd.TANVerfahren.Count; i++)
                {
                    var verf = this.mBpd.TANVerfahren[i];
                    if (this.IsTANVerfErlaubt(verf.Verfahren))
                    {
                        this.cboTANVerf.Items.Add(verf.Verfahren + " - " + verf.Name);
                        if (sVerf == verf.Verfahren)
                            this.cboTANVerf.SelectedIndex = this.cboTANVerf.Items.Count - 1;
                    }
                }
            }
            // A stored code not offered above is appended and selected, so the current setting
            // stays visible.
            if (this.cboTANVerf.SelectedIndex == -1)
            {
                this.cboTANVerf.Items.Add(sVerf);
                this.cboTANVerf.SelectedIndex = this.cboTANVerf.Items.Count - 1;
            }



            // Cleared last so selections made while filling the list do not count as a user
            // change.
            this.TANChanged = false;
        }


        /// <summary>
        /// Filters only while chkTanVerfErlaubt is checked. In that case an empty allowed list
        /// admits every code; otherwise the code must occur somewhere in the list text.
        /// </summary>
        private bool IsTANVerfErlaubt(string TANVerf)
        {
            if (this.chkTanVerfErlaubt.IsChecked.Value)
            {
                if (this.msTANVerfErl == "")
                    return true;
                else if (this.msTANVerfErl.Contains(TANVerf))
                    return true;
                else
                    return false;
            }
            else
                return true;
        }


        /// <summary>
        /// Asks for a medium name when the name field is empty and the selected procedure both
        /// needs a name and has more than one active TAN medium. Returns false if the user answers
        /// Yes, and true otherwise.
        /// </summary>
        public bool CheckTANVerf()
        {
            string sV;
            var pV = default(MibelixTANVerfahren);
            string sVerf;
            bool fRet = true;

            if (this.txtTANMediumBez.Text == "")
            {
                // Codes shorter than three characters are used as they are.
                sVerf = this.cboTANVerf.Text.Length < 3 ? this.cboTANVerf.Text : this.cboTANVerf.Text.Substring(0, 3);
                LoadBpd();

                pV = this.mBpd.TANVerfByNumber(sVerf);
                if (pV != null)
                {
                    if (pV.AnzAktTANMedien > 1 & pV.BezTANMediumErf == true)
                    {
                        if (pV.TechID == "smsTAN")
                            sV = "Telefonbezeichnung";
                        else
                            sV = "TAN-Medium-Bezeichnung";
                        if (BralaLia.MsgBox("Bei diesem TAN-Verfahren ist eine " + sV + " nötig.\nMöchten Sie diese jetzt eingeben/abrufen?", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == MessageBoxResult.Yes)
                            fRet = false;
                    }
                }
            }
            return fRet;
        }


        /// <summary>
        /// Shows a red hint and shows or hides the medium name field, its label and the fetch
        /// button together.
        /// </summary>
        private void pTANHinweis(bool bShow, string Text = "")
        {
            this.tbTANHinweis.Foreground = System.Windows.Media.Brushes.Red;
            this.tbTANHinweis.Text = Text;
            if (bShow)
            {
                this.txtTANMediumBez.Visibility = Visibility.Visible;
                this.cmdTAB.Visibility = Visibility.Visible;
                this.tbTANMediumBez.Visibility = Visibility.Visible;
            }
            else
            {
                this.txtTANMediumBez.Visibility = Visibility.Hidden;
                this.cmdTAB.Visibility = Visibility.Hidden;
                this.tbTANMediumBez.Visibility = Visibility.Hidden;
            }
        }


        private void cmdChipUsbTest_Click(object sender, RoutedEventArgs e)
        {
            this.TestChipTANUSB();
        }


        private void cmdOpticTest_Click(object sender, RoutedEventArgs e)
        {
            this.TestOpticTAN();
        }


        private void cmdTAB_Click(object sender, RoutedEventArgs e)
        {
            // Stores the current TAN procedure and medium name first. The fetched medium name for
            // Zugang.BankID is put into the field only when the fetch succeeds.
            this.SaveTANVerf();
            string sVerf;
            if (clsHbciAdmin.GetTanMediumBez(Zugang.BankID, out sVerf))
            {
                this.txtTANMediumBez.Text = sVerf;
            }
        }


        private void chgMedium_Click(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// Dispatches the access menu by the clicked item's Name to clsHbciAdmin or clsEbics with
        /// Zugang.BankID. For EBICS, both "sync" and "param" call the getLetter action, and
        /// "firstinit" does nothing.
        /// </summary>
        private void MenuMedium_Click(object sender, RoutedEventArgs e)
        {
            var sndr = sender as MenuItem;
            switch (sndr.Name)
            {
                case "addMedium":
                    this.pMediumHinzu();
                    break;
                case "chgMedium":
                    this.pMediumChg();
                    break;
                case "delMedium":
                    this.pMediumDel();
                    break;
                case "bpd":
                    clsHbciAdmin.HbciAdmin("Anon", Zugang.BankID, true);
                    break;
                case "sync":
                    if (Zugang.Modus == HbSecModus.HBCI_EBICS)
                    {
                        clsEbics.EbicsAdmin(EbicsAdm.getLetter, Zugang.BankID);
                    }
                    else
                        clsHbciAdmin.HbciSync(Zugang.BankID);
                    break;
                case "param":
                    if (Zugang.Modus == HbSecModus.HBCI_EBICS)
                    {
                        clsEbics.EbicsAdmin(EbicsAdm.getLetter, Zugang.BankID);
                    }
                    else
                    {
                        clsHbciAdmin.HbciAdmin("Param", Zugang.BankID, true);
                    }
                    break;
                case "blockkeys":
                    clsHbciAdmin.HbciAdmin("HKSSP", Zugang.BankID, true);
                    break;
                case "iniMedium":
                    if (Zugang.Modus == HbSecModus.HBCI_EBICS)
                    {
                        clsEbics.PrintIniBrief(Zugang.BankID);
                    }
                    else
                    {
                        // HBCI
                        clsHbciAdmin.HbciZeigeIniBrief(Zugang.BankID);
                    }
                    break;
                case "pin":
                    clsHbciAdmin.HbciChangePIN(Zugang.BankID, Zugang.Modus);
                    break;
                case "firstinit":
                    break;
                case "bankkeys":
                    if (Zugang.Modus == HbSecModus.HBCI_EBICS)
                    {
                        clsEbics.EbicsAdmin(EbicsAdm.keys_show, Zugang.BankID);
                    }
                    else
                    {
                        clsHbciAdmin.HbciBankKeys(Zugang.BankID);
                    }
                    break;
                case "ebicsupgradekeys":
                    clsEbics.UpgradeKeys(Zugang.BankID);
                    break;


            }
        }


        /// <summary>
        /// Writes the three-character code of the selected procedure and the medium name to the
        /// bank record of Zugang.BankID. Without a selection nothing is written, but TANChanged is
        /// cleared either way and the result is always true.
        /// </summary>
        private bool SaveTANVerf()
        {
            if (this.cboTANVerf.SelectedIndex > -1)
            {
                RecordSet rs = new RecordSet("SELECT * FROM BankDaten WHERE ID = " + Zugang.BankID.ToString(), User.Db);
                var sv = this.cboTANVerf.Text.Length < 3 ? this.cboTANVerf.Text : this.cboTANVerf.Text.Substring(0, 3);
                rs.SetValue("TANVerfahren", sv);
                rs.SetValue("TANMediumBez", this.txtTANMediumBez.Text);
                rs.Update();
                rs.Close();
            }
            this.TANChanged = false;

            return true;
        }



        /// <summary>
        /// Finds URL and version for a bank code. It tries an online lookup first; if that fails,
        /// it uses the first tab-separated line in HbciData.ini that starts with the code. With the
        /// local list, it returns true only when a URL was found.
        /// </summary>
        public bool SucheHbciBlz(string blz, out string url, out string version)
        {

            if (MibelixProcs.SucheHbciDataOnline(Zugang.Modus, blz, out url, out version))
            {
                return true;
            }
            else
            {
                string s;
                string[] ss;
                bool bErfolg = false;

                var fs = new System.IO.StreamReader(Global.PathFixData + "HbciData.ini");
                url = "";
                version = "";
                // Only the first line starting with blz is used, even if its URL is empty. The
                // code is matched as a prefix of the line.
                while ((s = fs.ReadLine()) != null)
                {
                    if (s.Contains('\t'))
                        if (s.StartsWith(blz))
                        {
                            ss = s.Split('\t');

                            // For PIN/TAN the URL is in field 3 and the version in field 4,
                            // falling back to field 2 when field 4 is empty. Other modes use field
                            // 1 for the URL and field 2 for the version.
                            if (Zugang.Modus == HbSecModus.HBCI_PIN_TAN)
                            {
                                if (ss[4] == "")
                                    version = ss[2];
                                else
                                    version = ss[4];
                                url = ss[3];
                            }
                            else
                            {
                                url = ss[1];
                                version = ss[2];
                            }
                            if (!string.IsNullOrEmpty(url))
                            {
                                bErfolg = true;
                            }
                            break;

                        }
                }
                fs.Close();
                return bErfolg;
            }
        }


        /// <summary>
        /// Dispatches the PIN/TAN menu by item Name. Each entry passes its code to
        /// clsHbciAdmin.HbciAdmin for Zugang.BankID, except "pinChange", which calls HbciChangePIN.
        /// </summary>
        private void MenuPin_Click(object sender, RoutedEventArgs e)
        {
            var sndr = sender as MenuItem;
            switch (sndr.Name)
            {
                case "pinChange":
                    clsHbciAdmin.HbciChangePIN(Zugang.BankID, Zugang.Modus);
                    break;
                case "pinEntsperr":
                    clsHbciAdmin.HbciAdmin("HKPSA", Zugang.BankID, true);
                    break;
                case "pinSperr":
                    clsHbciAdmin.HbciAdmin("HKPSP", Zugang.BankID, true);
                    break;
                case "pinTAB":
                    clsHbciAdmin.HbciAdmin("HKTAB", Zugang.BankID, true);
                    break;
                case "pinTSY":
                    clsHbciAdmin.HbciAdmin("HKTSY", Zugang.BankID, true);
                    break;
            }


        }

        /// <summary>
        /// True for the top-row digit keys and the number pad digits; any other key gives false.
        /// </summary>
        private bool IsNumberKey(Key inKey)
        {
            if (inKey < Key.D0 || inKey > Key.D9)
            {
                if (inKey < Key.NumPad0 || inKey > Key.NumPad9)
                {
                    return false;
                }
            }
            return true;
        }


        private void txtPort_KeyDown(object sender, KeyEventArgs e)
        {
            // Non-digit keys are marked handled so the text box ignores them.
            e.Handled = !this.IsNumberKey(e.Key);

        }


        private void txtBlz_KeyDown(object sender, KeyEventArgs e)
        {
            // EBICS uses this field for the Host-ID, so the digit restriction applies only to
            // other modes.
            if (Zugang.Modus != HbSecModus.HBCI_EBICS)
            {
                e.Handled = !this.IsNumberKey(e.Key);
            }

        }


        private void txtUrl_KeyDown(object sender, KeyEventArgs e)
        {
            // Spaces cannot be typed into the URL.
            if (e.Key == Key.Space)
                e.Handled = true;
        }


        private void txtBank_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Marks the bank data as edited. ZeigeZugang clears the flag after loading.
            this.BankChanged = true;
        }


        /// <summary>
        /// Accepts every file name, so a non-EBICS file is taken as chosen.
        /// </summary>
        private bool CheckDatei(string Datei)
        {
            return true;
        }


        /// <summary>
        /// Switches between the optic test and the USB test while the checkbox is visible. The card
        /// reader row and the stored Flags are not changed here.
        /// </summary>
        private void ChkOpticChipTanUSB_Click(object sender, RoutedEventArgs e)
        {
            if (chkOpticChipTanUSB.Visibility == Visibility.Visible)
            {
                if (this.chkOpticChipTanUSB.IsChecked.Value == true)
                {
                    this.cmdOpticTest.Visibility = Visibility.Collapsed;
                    this.cmdChipUsbTest.Visibility = Visibility.Visible;
                }
                else
                {
                    this.cmdOpticTest.Visibility = Visibility.Visible;
                    this.cmdChipUsbTest.Visibility = Visibility.Collapsed;
                }
            }
        }


        /// <summary>
        /// The button toggles its context menu open or closed.
        /// </summary>
        private void BtnZugang_Click(object sender, RoutedEventArgs e)
        {
            btnZugang.ContextMenu.IsOpen = !btnZugang.ContextMenu.IsOpen;
        }


        private void BtnPinTan_Click(object sender, RoutedEventArgs e)
        {
            btnPinTan.ContextMenu.IsOpen = !btnPinTan.ContextMenu.IsOpen;
        }


        /// <summary>
        /// Saves the checkbox to the 64 bit of the bank record's Flags immediately, writing only
        /// when the stored bit differs. Clearing masks with 0xFFBF, so 96 becomes 32.
        /// </summary>
        private void ChkBenutzerKID_Click(object sender, RoutedEventArgs e)
        {
            RecordSet rs = new RecordSet();

            if (clsDb.SucheBankByID(Zugang.BankID, rs))
            {
                var flags = rs.GetLong("Flags");
                bool b = (flags & 64) != 0;
                if (chkBenutzerKID.IsChecked.Value != b)
                {
                    if (chkBenutzerKID.IsChecked.Value)
                    {
                        flags |= 64;
                    }
                    else
                    {
                        flags &= 0xFFBF;
                    }
                    rs.SetLong("Flags", flags);
                    rs.Update();
                }
                rs.Close();
            }
        }
    }
}
