/*
 * Shows the list of banks about to be sent, lets the user uncheck banks and switch each bank's
 * access medium or TAN method, and reports whether anything is left to send. The static zeige
 * decides whether the dialog appears; zeigeDaten builds one grid row per Global.BankSend entry
 * and, through zeigeMedien, LeseMedium, LeseTANVerf and AddMedium, a colMedien list for its combo
 * box. A combo change runs SetMedium, which writes the choice into the BankSend entry, the
 * database and Global.Konten at once. Ok zeroes AnzAuftr for unchecked rows and sets the result
 * zeige returns.
 */
#pragma warning restore 1591

using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.Eventing;
using System.Diagnostics.Eventing.Reader;
using Microsoft.Win32.SafeHandles;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Comm;
using Mibelix.Banco.Parser;

namespace Mibelix.Banco.Send
{
    /// <summary>
    /// Zusammenfassung für frmSendeListe.xaml
    /// </summary>
    public partial class frmSendeListe : Window
    {
        /// <summary>
        /// Returned by zeige; true only when Ok found at least one checked row, so Cancel, Escape
        /// or closing the window leave it false.
        /// </summary>
        private bool mbResult = false;
        /// <summary>
        /// While true, combo box changes in the grid are ignored; zeigeMedien sets it back to
        /// false.
        /// </summary>
        private bool mbNoClick = false;

        /// <summary>
        /// Grid column indexes; Ok reads the check column with the literal 0, so COL_CHECK must
        /// stay 0.
        /// </summary>
        private const int COL_CHECK = 0;
        private const int COL_AUFTRG = 1;
        private const int COL_INSTIT = 2;
        private const int COL_MEDIUM = 3;
        private const int COL_SUMZAH = 4;
        private const int COL_SUMLAS = 5;
        /// <summary>
        /// Static so zeige can fill it before the form exists; zeigeDaten passes it to bpd.Load.
        /// </summary>
        private static string mPathAppData;

        public frmSendeListe()
        {
            InitializeComponent();
            Owner = Global.Owner;
            System.Windows.Media.Imaging.BitmapImage bi = new System.Windows.Media.Imaging.BitmapImage();
            bi.BeginInit();
            bi.UriSource = new Uri(BralaLia.GetSetting(BralaLia.mibelixSettings.bgImageSendeliste));
            bi.EndInit();
            imgBack.Source = bi;
            imgBack.Stretch = System.Windows.Media.Stretch.Uniform;
        }
        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Background = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.HintergrundListen);
            // A nonzero AktivKontoId marks the basic version: the hint names that one account and
            // chkShow is collapsed, which also keeps Window_Unloaded from clearing the display
            // flags.
            if (Global.AktivKontoId > 0)
            {
                lblBasis.Visibility = Visibility.Visible;
                lblBasis.Text = "Sie nutzen die Basis-Version und können nur Aufträge für folgendes Konto versenden: " + Global.Konten.ItemByID(Global.AktivKontoId).KontoName;
                chkShow.Visibility = Visibility.Collapsed;
            }
            else
            {
                lblBasis.Visibility = Visibility.Hidden;
            }
            // Paired with FormSavePos under the same key in Window_Unloaded.
            BralaLia.FormLoadPos("Send.SendeListe", this);
        }
        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            Ok();
        }

        /// <summary>
        /// The row's data is its Global.BankSend index, which is also the key under which
        /// zeigeDaten stored the row's colMedien; ID is the chosen combo item, built by zeigeMedien
        /// from the position in medien.Medien.
        /// </summary>
        private void grdDaten_CBSelectionChanged(int row, int col, int ID)
        {
            if (mbNoClick)
            {
                return;
            }
            Log.Add(" cboMedium_Click für Row = " + row.ToString());
            Int32 BankNr = grdDaten.GetRowData(row);
            colMedien medien = grdDaten.GetRowDataAsObject(BankNr) as colMedien;
            if (medien == null)
            {
                Log.Add("medien = null");
                return;
            }
            SetMedium(ID, medien);
        }
        /// <summary>
        /// Nur die angegebren Aufträge senden
        /// </summary>
        private void Ok()
        {
            // Matches BankSend indices to grid rows with a single forward scan: j is not reset, so
            // rows must appear in BankSend order as zeigeDaten creates them. A checked row sets
            // mbResult, an unchecked one sets that bank's AnzAuftr to 0. Example with three banks
            // and row 1 unchecked: Items[1].AnzAuftr becomes 0 and mbResult is true from rows 0
            // and 2; with all rows unchecked mbResult stays false.
            int j = 0;
            mbResult = false;
            for (int i = 0; i < Global.BankSend.Count; i++)
            {
                while (j < grdDaten.Rows)
                {
                    if (grdDaten.GetRowData(j) == i)
                    {
                        if (grdDaten.GetText(j, 0) == "True")
                            mbResult = true;
                        else
                            Global.BankSend.Items[i].AnzAuftr = 0;
                        break;
                    }
                    j++;
                }
            }
            Close();
        }
        /// <summary>
        /// Returns true without showing anything unless the list is forced by the
        /// ZeigeImmerSendeListe flag or the basic version is active; otherwise returns the dialog's
        /// mbResult, and false if anything throws.
        /// </summary>
        public static bool zeige(bool bMultiMedien)
        {
            try
            {
                mPathAppData = BralaLia.GetSetting(BralaLia.mibelixSettings.PathAppData);
                bool zeigeImmer = BralaLia.GetFlag(BralaLia.mibelixFlags.ZeigeImmerSendeListe);
                // With several media, a set KeinHttpClientWCopyV4 flag is used up once: it is
                // cleared and turned into a stored ZeigeImmerSendeListe flag, so the list keeps
                // appearing in later runs.
                if (bMultiMedien && !zeigeImmer)
                {
                    if (BralaLia.GetFlag(BralaLia.mibelixFlags.KeinHttpClientWCopyV4))
                    {
                        zeigeImmer = true;
                        BralaLia.SetFlag(BralaLia.mibelixFlags.KeinHttpClientWCopyV4, false);
                        BralaLia.SetFlag(BralaLia.mibelixFlags.ZeigeImmerSendeListe, true);
                    }
                }
                if (zeigeImmer || Global.AktivKontoId > 0)
                {
                    Log.Add("Sendeliste anzeigen");
                    frmSendeListe f = new frmSendeListe();
                    // Starts checked, so Window_Unloaded clears the flags only if the user
                    // unchecks the box.
                    f.chkShow.IsChecked = true;
                    // The grid is filled before ShowDialog, which blocks until the window closes.
                    f.zeigeDaten();
                    f.ShowDialog();
                    return f.mbResult;
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "frmSendeListe.zeige");
                return false;
            }
        }
        /// <summary>
        /// Zeigt die Sendeliste an und ermöglicht einen Eingriff in die sendeliste.
        /// Lässt jede Bank nur mit dem (aktuellen) Medium senden, das auch im automatischen
        /// Versand genutzt wird
        /// </summary>
        private void zeigeDaten()
        {
            try
            {
                // row advances with i, so grid row n always holds BankSend entry n; the grid grows
                // by one row per bank.
                int row = 0;
                // One BPD object serves all banks and is loaded only for banks whose Modus sorts
                // below EBICS; zeigeMedien uses it for TAN method names.
                MibelixBPD bpd = new MibelixBPD();
                // Spalten: 0=Check; 1=Aufträge; 2=Institut; 3=Medium; 4=Summe; 5=Summe letzter
                grdDaten.Init(MibelixGridBase.eModus.SendListe);
                for (Int32 i = 0; i < Global.BankSend.Count; i++)
                {
                    grdDaten.Rows = row + 1;
                    clsBank b = Global.BankSend.Items[i];
                    grdDaten.SetText(row, COL_CHECK, "True");
                    grdDaten.SetText(row, COL_AUFTRG, b.AnzAuftr.ToString());
                    grdDaten.SetText(row, COL_INSTIT, b.BankName);
                    if (b.Modus < HbSecModus.EBICS)
                    {
                        bpd.Load(b.BLZ, b.HBCIVersion, mPathAppData, true, false);
                    }
                    grdDaten.SetText(row, COL_SUMZAH, MibelixProcs.FormatBetragOut(b.Zahl));
                    grdDaten.SetText(row, COL_SUMLAS, MibelixProcs.FormatBetragOut(b.Last));
                    colMedien medien = new colMedien();
                    // Medien "vorhanden" prüfen, über deren ID die Bank ID holen, prüfen, ob noch dieselben Medien
                    zeigeMedien(i, b.BankID, row, bpd, medien);
                    // The BankSend index is stored both as row data and as the key of the row's
                    // colMedien, which grdDaten_CBSelectionChanged uses to find the list again.
                    grdDaten.SetRowData(row, i);
                    grdDaten.SetRowDataAsObject(i, medien);
                    row++;
                }
                bpd = null;
                grdDaten.RowVirtualization = false;
                grdDaten.SetItemSource(false); // muss dafür auch noch gesetzt werden

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "frmSendeListe.zeigeDaten");
            }
        }

        /// <summary>
        /// Hier soll die Liste der Medien gesetzt werden, die für diese Bank
        /// von der DB geliefert werden
        /// </summary>
        private void zeigeMedien(int BankNr, int AktivBankId, int GridRow, MibelixBPD bpd, colMedien medien)
        {
            string[] SplitMedien;
            clsBank ba = Global.BankSend.Items[BankNr];
            Log.Add("  zeigeMedien für " + ba.BankID.ToString() + " / " + ba.BankName);
            // PayPal and screenscraping banks get one fixed entry; otherwise a tab-separated
            // Medien list with several IDs offers each bank record as a medium, while a single ID,
            // "-" or an empty list offers the TAN methods of the bank's own record.
            if (ba.Modus == HbSecModus.PAYPALAPI)
            {
                AddMedium(clsMedium.eTyp.Medium, ba.BankID, BankNr, "PayPal", "", medien);
            }
            else if (ba.Modus == HbSecModus.FTAPIEncode || ba.Modus == HbSecModus.FTAPIPlain)
            {
                AddMedium(clsMedium.eTyp.Medium, ba.BankID, BankNr, "Screenscraping", "", medien);
            }
            else if (!string.IsNullOrEmpty(ba.Medien) && ba.Medien != "-")
            {
                SplitMedien = ba.Medien.Split('\t');
                if (SplitMedien.Length == 1)
                    LeseTANVerf(ba.BankID, BankNr, bpd, medien);
                else
                {
                    for (int i = 0; i < SplitMedien.Length; i++)
                    {
                        LeseMedium(MibelixProcs.StringToInt(SplitMedien[i]), BankNr, bpd, medien);
                    }
                }
            }
            else
            {
                LeseTANVerf(ba.BankID, BankNr, bpd, medien);
            }
            // Jetzt ggf. noch das Aktiv-Medium hinzufügen, nur wenn noch keine Medien vorhanden
            if (medien.Count == 0)
            {
                // Fallback when nothing was added: the bank's own record as a single medium; if
                // that is not found either, no combo items are set.
                LeseMedium(AktivBankId, BankNr, bpd, medien);
            }
            // Jetzt die ComboBox setzen
            if (medien.Count > 0)
            {
                CBItem[] items = new CBItem[medien.Count];
                // Default selection is entry 0; a Medium entry is picked when its BankId equals
                // AktivBankId, a TAN method entry when it equals the bank's current TANVerf, and a
                // later match overrides an earlier one. Example: Medien "12\t15" and AktivBankId
                // 15 give two entries with entry 1 selected.
                int iSelected = 0;
                for (int i = 0; i < medien.Count; i++)
                {
                    clsMedium medium = medien.Medien[i];
                    // The item ID is the list position, which is what SetMedium later receives as
                    // MediumNr.
                    items[i] = new CBItem(i, medium.Name);
                    if (medium.Typ == clsMedium.eTyp.Medium)
                    {
                        if (AktivBankId == medien.Medien[i].BankId)
                        {
                            iSelected = i;
                        }
                    }
                    else
                    {
                        if (ba.TANVerf == medium.TANVerf)
                        {
                            iSelected = i;
                        }
                    }
                }
                grdDaten.SetCBItems(GridRow, COL_MEDIUM, items, iSelected);
            }
            mbNoClick = false;
        }
        /// <summary>
        /// Datenbankabfrage für die verfügbaren Medien
        /// </summary>
        private void LeseMedium(int BankID, int BankSendNr, MibelixBPD bpd, colMedien medien)
        {
            string MediumName;
            string TANVerfErlaubt;
            RecordSet rs = new RecordSet();
            // Adds exactly one Medium entry if the bank record exists, named by MakeMediumName
            // from its medium name, security mode, medium and current TAN method; an unknown ID
            // adds nothing.
            if (clsDb.SucheBankByID(BankID, rs))
            {
                TANVerfErlaubt = rs.GetValue("TANVerfahren");
                MediumName = MakeMediumName(rs.GetValue("MediumName"), (HbSecModus)rs.GetLong("Sicherheitsmodus"), (HbMedium)rs.GetLong("Sicherheitsmedium"), bpd, TANVerfErlaubt);
                // The customer ID only reaches the log in AddMedium; clsMedium has no field for
                // it.
                string KundeStr = rs.GetValue("KundenID");
                // und noch die Nutzer-Medien hinzufügen
                AddMedium(clsMedium.eTyp.Medium, BankID, BankSendNr, MediumName, TANVerfErlaubt, medien, KundeStr);
            }
            rs.Close();
            rs = null;
        }
        private void LeseTANVerf(int BankID, int BankSendNr, MibelixBPD bpd, colMedien medien)
        {
            string[] ItemsTANVerf;
            string TANVerfErlaubt;
            RecordSet rs = new RecordSet();
            if (clsDb.SucheBankByID(BankID, rs))
            {
                // Only PIN/TAN records yield entries; for other modes nothing is added and
                // zeigeMedien falls back to LeseMedium.
                if (rs.GetLong("Sicherheitsmodus") == (long)HbSecModus.PINTAN)
                {
                    TANVerfErlaubt = rs.GetValue("TANVerfErlaubt");
                    // No allowed list gives one plain PIN/TAN entry with an empty method code.
                    if (TANVerfErlaubt == "")
                    {
                        AddMedium(clsMedium.eTyp.TANVerf, BankID, BankSendNr, "PIN/TAN", "", medien);
                    }
                    else
                    {
                        // The allowed methods are colon-separated and only three-character codes
                        // are kept, so "AAA:BBB:x" yields two entries, each named through the BPD.
                        ItemsTANVerf = TANVerfErlaubt.Split(':');
                        for (int i = 0; i < ItemsTANVerf.Length; i++)
                        {
                            string verfahren = ItemsTANVerf[i];
                            if (verfahren?.Length == 3)
                            {
                                AddMedium(clsMedium.eTyp.TANVerf, BankID, BankSendNr, "PIN/TAN: " + bpd.TANVerfName(verfahren), verfahren, medien);
                            }
                        }
                    }
                }
                rs.Close();
                rs = null;
            }
        }
        private void AddMedium(clsMedium.eTyp Typ, int BankID, int BankSendNr, string sName, string TANVerf, colMedien medien, string KundenID = "")
        {
            Log.Add("    AddMedium " + BankID.ToString() + " / " + sName + " / KID=" + KundenID);
            clsMedium medium = new clsMedium();
            medium.Typ = Typ;
            medium.BankId = BankID;
            medium.BankSendNr = BankSendNr;
            medium.Name = sName;
            medium.TANVerf = TANVerf;
            // Appended in order, so the entry's position equals the combo item ID assigned in
            // zeigeMedien.
            medien.Medien.Add(medium);
        }
        /// <summary>
        /// Die Bank-Daten-Informationen der Datenbank um die aktuellen Daten ergänzen
        /// </summary>
        private void SetMedium(int MediumNr, colMedien medien)
        {
            try
            {
                int bankId;
                Int32 bankNr;
                Int32 konId;
                HbSecModus oldModus;
                string oldKundenID;
                bool bSaveBenutzer = false;
                KontoDaten kto;
                RecordSet rsBank = new RecordSet();
                RecordSet rsKonto = new RecordSet();
                Log.Add(" SetMedium " + MediumNr.ToString() + " Medien.Count = " + medien.Count.ToString());
                // MediumNr is the combo item ID and indexes medien.Medien directly; an
                // out-of-range value throws and ends in the message box.
                clsMedium medium = medien.Medien[MediumNr];
                bankNr = medium.BankSendNr;
                if (clsDb.SucheBankByID(medium.BankId, rsBank))     // BankID sind beim Nutzermedium die BankIDs der gewählten Bank
                {
                    clsBank bank = Global.BankSend.Items[bankNr];
                    if (bank != null)
                    {
                        // The BankSend entry's old BankID is kept here because bank.BankID is
                        // overwritten below and compared with it afterwards.
                        bankId = bank.BankID;
                        // A TAN method entry only changes the BankSend entry's TANVerf and the
                        // record's TANVerfahren, and only when they differ; bank ID and accounts
                        // stay as they are.
                        if (medium.Typ == clsMedium.eTyp.TANVerf)
                        {
                            // Ausgewählt wurde nur ein anderes TAN-Verfahren, also nichts weiter tun
                            Log.Add("  Nur TAN-Verfahren");
                            if (medium.TANVerf != rsBank.GetValue("TANVerfahren"))
                            {
                                bank.TANVerf = medium.TANVerf;
                                Log.Add("  Neues TAN-Verfahren = " + medium.TANVerf);
                                rsBank.SetValue("TANVerfahren", medium.TANVerf);
                                rsBank.Update();
                            }
                            return;
                        }
                        // Old mode and customer ID are saved before the record's values replace
                        // them; they decide the EBICS case and which accounts get the new customer
                        // ID.
                        oldModus = bank.Modus;
                        oldKundenID = bank.KundenID;
                        Log.Add("  oldKundenID = " + oldKundenID);
                        bank.BankID = medium.BankId;
                        bank.Medium = (HbMedium)rsBank.GetLong("Sicherheitsmedium");
                        bank.Modus = (HbSecModus)rsBank.GetLong("Sicherheitsmodus");
                        bank.MediumName = rsBank.GetValue("MediumName");
                        Log.Add("  MediumName = " + bank.MediumName);
                        bank.KundenID = rsBank.GetValue("KundenID");
                        Log.Add("  newKundenID = " + bank.KundenID);
                        bank.URL = rsBank.GetValue("Kommunikationsadresse");
                        if (bank.Modus == HbSecModus.PINTAN)
                        {
                            // The first entry for the chosen record supplies the TAN method of the
                            // bank object. The stored record is updated only when the bank was
                            // already PIN/TAN and the method differs from the stored one.
                            foreach (clsMedium derMed in medien.Medien)
                            {
                                if (derMed.BankId == medium.BankId)
                                {
                                    if (oldModus == HbSecModus.PINTAN)
                                    {
                                        bank.TANVerf = derMed.TANVerf;
                                        // Nur bei einem PIN/TAN-Medium erlauben, das TAN-Verfahren zu wechseln
                                        if (derMed.TANVerf != rsBank.GetValue("TANVerfahren"))
                                        {
                                            Log.Add("  TAN-Verfahren = " + derMed.TANVerf);
                                            rsBank.SetValue("TANVerfahren", derMed.TANVerf);
                                            rsBank.Update();
                                        }
                                    }
                                    else
                                    {
                                        bank.TANVerf = derMed.TANVerf;
                                    }
                                    break;
                                }
                            }
                        }
                        // Only a change of bank record moves the bank's accounts. With a logged-in
                        // user and the user-management permission the change is kept per user in
                        // BenutzerMedien, except EBICS to EBICS, which sets the account's BankID
                        // and clears that list; without the permission the account's BankID is
                        // simply overwritten.
                        if (bankId != bank.BankID)
                        {
                            // Bankwechsel
                            if (UserSave.Name != "")
                            {
                                bSaveBenutzer = BralaLia.IsAllowed(BralaLia.mibelixFunctions.benutzerVerwalten, false);
                            }
                            for (int ik = 0; ik < bank.Konten.Count; ik++)
                            {
                                konId = bank.Konten[ik].KontoID;
                                if (clsDb.SucheKontoByID(konId, rsKonto))
                                {
                                    if (bSaveBenutzer)
                                    {
                                        if (oldModus == HbSecModus.EBICS && bank.Modus == HbSecModus.EBICS)
                                        {
                                            MedienUserClear(bank.BankID, rsKonto);
                                        }
                                        else
                                        {
                                            MedienUserSave(bank.BankID, rsKonto);
                                        }
                                    }
                                    else
                                    {
                                        rsKonto.SetLong("BankID", bank.BankID);
                                        rsKonto.Update();
                                    }
                                }
                                rsKonto.Close();
                                // The in-memory account gets the new BankID whether or not its
                                // record was found; its KundenID follows only when it equaled the
                                // old bank's customer ID.
                                kto = Global.Konten.ItemByID(konId);    // Änderungen sind durch Referenz gleich in Global wirksam
                                kto.BankID = bank.BankID;
                                if (kto.KundenID == oldKundenID)
                                    kto.KundenID = bank.KundenID;
                                kto = null;
                            }
                        }
                    }
                    rsBank.Close();
                    rsBank = null;
                }
                else
                {
                    Log.Add("Bank nicht gefunden: " + medium.BankId.ToString());
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "SendeListe.SetMedium");
            }
        }
        private string MakeMediumName(string MediumName, HbSecModus Modus, HbMedium Medium, MibelixBPD bpd, string TANVerf = "")
        {
            // Builds a label prefix from mode and medium and appends MediumName after a space.
            // Example: EBICS with Chipkarte and MediumName "Karte 1" gives "EBICS mit Chipkarte
            // Karte 1"; an empty MediumName returns the prefix alone. Modes or media with no case
            // leave the prefix empty, so a nonempty MediumName comes back with a leading space.
            string tmp = "";
            if (Modus == HbSecModus.PINTAN)
            {
                if (bpd.TANVerfName(TANVerf) == "")
                    tmp = "PIN/TAN";
                else
                    tmp = "PIN/TAN: " + bpd.TANVerfName(TANVerf);

            }
            else if (Modus == HbSecModus.EBICS)
            {
                switch (Medium)
                {
                    case HbMedium.Datei:
                        tmp = "EBICS mit Sicherheitsdatei"; break;
                    case HbMedium.Chipkarte:
                        tmp = "EBICS mit Chipkarte"; break;
                }
            }
            else if (Modus == HbSecModus.FTAPIEncode)
                tmp = "PIN/TAN über Screenscraping";
            else
            {
                switch (Medium)
                {
                    case HbMedium.Datei:
                        tmp = "Sicherheitsdatei"; break;
                    case HbMedium.Chipkarte:
                        tmp = "HBCI-Chipkarte"; break;
                }
            }
            if (MediumName == "")
                return tmp;
            return tmp + " " + MediumName;
        }

        /// <summary>
        /// Beim Medienwechsel wird der neue Zugang des aktuellen Benutzers in BenutzerMedien des Kontos gespeichert;
        /// ein vorhandener Eintrag für diesen Benutzer wird ersetzt, sonst wird einer angehängt.
        /// Das Format für dieses Feld ist 'Benutzer:BankID\tBenutzer:BankID\tBenutzer:BankID'.
        /// </summary>
        private void MedienUserSave(int BankID, RecordSet rsKonto)
        {
            string[] BenutzerMedien;
            string BenutzerStr;
            long i;
            bool bInsert = false;
            BenutzerStr = rsKonto.GetValue("BenutzerMedien");
            if (BenutzerStr == "")
            {
                BenutzerStr = UserSave.Name + ":" + Convert.ToString(BankID);
            }
            else
            {
                BenutzerMedien = BenutzerStr.Split('\t');
                // Entries are matched by the "Name:" prefix, so a user whose name merely starts
                // with the same letters is not touched; every match is replaced. Example with user
                // B and BankID 9: "A:3\tB:7" becomes "A:3\tB:9", and with user C it becomes
                // "A:3\tB:7\tC:9".
                for (i = 0L; i < BenutzerMedien.Length; i++)
                {
                    if (BenutzerMedien[i].StartsWith(UserSave.Name + ":"))
                    {
                        BenutzerMedien[i] = UserSave.Name + ":" + BankID.ToString();
                        bInsert = true;
                    }
                }
                BenutzerStr = string.Join('\t'.ToString(), BenutzerMedien);
                if (!bInsert)
                {
                    BenutzerStr = BenutzerStr + "\t" + UserSave.Name + ":" + BankID.ToString();
                }
            }
            Log.Add("MedienUserSave: " + BenutzerStr);
            // The account's own BankID column is left unchanged here; only the per-user mapping
            // changes.
            rsKonto.SetValue("BenutzerMedien", BenutzerStr);
            rsKonto.Update();
        }
        private void MedienUserClear(int BankID, RecordSet rsKonto)
        {
            // Used for EBICS to EBICS changes: the account itself points to the new record and
            // every per-user mapping is dropped.
            rsKonto.SetLong("BankID", BankID);
            rsKonto.SetValue("BenutzerMedien", "");
            rsKonto.Update();
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            BralaLia.FormSavePos("Send.SendeListe", this);
            // Unchecking the visible box clears both display flags, so zeige stops showing the
            // list unless the basic version is active; in the basic version the box is collapsed
            // and the flags stay.
            if (chkShow.Visibility == Visibility.Visible && chkShow.IsChecked.Value == false)
            {
                BralaLia.SetFlag(BralaLia.mibelixFlags.ZeigeImmerSendeListe, false);  // speichert beim Beenden
                BralaLia.SetFlag(BralaLia.mibelixFlags.KeinHttpClientWCopyV4, false);
            }
        }

        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                // Handled stops Return from reaching the focused control, and Ok applies the
                // checks exactly like the OK button.
                e.Handled = true;
                Ok();
            }
            else if (e.Key == System.Windows.Input.Key.Escape)
            {
                // Escape closes without Ok, so mbResult stays false and no AnzAuftr is changed.
                Close();
            }
        }
        /// <summary>
        /// One per grid row, stored under the row's BankSend index.
        /// </summary>
        private class colMedien
        {
            public int Count { get { return Medien.Count; } }

            public List<clsMedium> Medien = new List<clsMedium>();
        }
        private class clsMedium
        {
            /// <summary>
            /// Medium stands for a whole bank record to switch to, TANVerf for another TAN method
            /// of the same record; SetMedium treats them differently.
            /// </summary>
            public enum eTyp { Medium, TANVerf }
            public eTyp Typ;
            /// <summary>
            /// Index in Global.BankSend
            /// </summary>
            public int BankSendNr;
            /// <summary>
            /// ID des Bank-Datensatzes
            /// </summary>
            public int BankId;
            public string Name;
            public string TANVerf;
        }
    }
}
