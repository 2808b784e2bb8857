/*
 * Lists the direct debits returned as answer segments of the job at index 1 of the dialog's
 * Auftraege, and lets the user object to one of them. On load, the grid gets one row per segment;
 * each row stores its segment index as row data. The institute's storage period from the bank
 * parameter data is shown when it is non-zero. Clicking a row enables the objection button unless
 * that row's objection column reads TXT_NEIN. After the user confirms, the segment's fields are
 * copied into a new "Aufträge" record with Kennung HKDSW, Result is set and the window closes.
 */
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Mibelix.Banco.Send
{
    /// <summary>
    /// Interaktionslogik für frmBestandLast.xaml
    /// </summary>
    public partial class frmBestandLast : System.Windows.Window
    {
        /// <summary>
        /// Written into the objection column and compared against it in grdDaten_GridClicked, so
        /// both places must use this same text.
        /// </summary>
        private const string TXT_NEIN = "nein";
        /// <summary>
        /// Column indexes into grdDaten, used by zeigeDaten when writing cells and by the click
        /// handler when reading them.
        /// </summary>
        private const int COL_DAT = 0;
        private const int COL_NAM = 1;
        private const int COL_VWZ = 2;
        private const int COL_BET = 3;
        private const int COL_WID = 4;

        private Hbci.MibelixDialogLastWiderspruch mDialog;
        /// <summary>
        /// Becomes true only after MakeHKDSW has written an objection record.
        /// </summary>
        public bool Result = false;
        /// <summary>
        /// When true, the objection hint text is hidden and only the list is shown.
        /// </summary>
        private bool mNurBestand = false;

        public frmBestandLast(Hbci.MibelixDialogLastWiderspruch dlg, bool nurBestand)
        {
            InitializeComponent();
            mDialog = dlg;
            mNurBestand = nurBestand;
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (mNurBestand)
            {
                tbWiderspruch.Visibility = Visibility.Hidden;
            }
            zeigeDaten();
            // The objection button stays disabled until a row with an objection possibility has
            // been clicked.
            cmdWider.IsEnabled = false;
        }

        private void cmdWider_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Möchten Sie der markierten Lastschrift widersprechen?", "Lastschrift widersprechen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // The row data of the current row holds the segment index stored by zeigeDaten, so
                // MakeHKDSW receives the index of the matching answer segment.
                Result = MakeHKDSW(grdDaten.GetRowData(grdDaten.Row));
                // If no record could be written, the window stays open and no message is shown.
                if (Result)
                {
                    System.Windows.MessageBox.Show("Ein Auftrag, um diese Lastschrift zu widersprechen, wurde bei den offenen Aufträgen erzeugt. Sie können diesen Auftrag versenden.", "Lastschrift widersprechen", MessageBoxButton.OK, MessageBoxImage.Information);
                    this.Close();
                }
            }
        }

        // Lastschriften darstellen
        private void zeigeDaten()
        {
            Log.Add("ZeigeDaten: Start");
            this.grdDaten.Init(Mibelix.Banco.Grids.MibelixGridBase.eModus.SendBestandLast);

            string zeitraum = mDialog.Bpd.GetValue("HIDSBS", Hbci.Elements.HIDSBSParams, Hbci.SubElements.Speicherzeitraum); // hbci
            Log.Add("ZeigeDaten: Zeitraum = " + zeitraum);
            // A value of 0 from StringToInt hides the storage-period text instead of showing "0
            // Tage".
            if (Procs.MibelixProcs.StringToInt(zeitraum) == 0)
            {
                tbZeitraum.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                tbZeitraum.Text = "Speicherzeitraum beim Institut: " + zeitraum + " Tage";
            }

            Hbci.MibelixHbciAuftrag auftrag = mDialog.Auftraege[1];
            List<Hbci.MibelixSegment> segmente = auftrag.AntwortSegmente;
            Log.Add("ZeigeDaten: Count = " + segmente.Count.ToString());
            // The row count is set before the cells are filled; with no segments the grid stays
            // empty.
            grdDaten.Rows = segmente.Count;
            if (segmente.Count > 0)
            {
                for (int i = 0; i < segmente.Count; i++)
                {
                    Hbci.MibelixSegment abschnitt = segmente[i];
                    string Datum = abschnitt.GetValue(Hbci.Elements.Datum, Hbci.SubElements.Datum);
                    grdDaten.SetText(i, COL_DAT, Datum);
                    string Name = abschnitt.GetValue(Hbci.Elements.NameZahlungspflichtiger);
                    grdDaten.SetText(i, COL_NAM, abschnitt.GetValue(Hbci.Elements.NameZahlungspflichtiger));
                    grdDaten.SetText(i, COL_VWZ, abschnitt.GetValue(Hbci.Elements.VWZeile));
                    grdDaten.SetText(i, COL_BET, abschnitt.GetValue(Hbci.Elements.Betrag, Hbci.SubElements.Wert));
                    // Only the exact value "J" is shown as "ja"; any other value, including an
                    // empty one, shows TXT_NEIN and therefore keeps the button disabled.
                    if (abschnitt.GetValue(Hbci.Elements.Widerspruchsmoeglichkeit) == "J")
                        grdDaten.SetText(i, COL_WID, "ja");
                    else
                        grdDaten.SetText(i, COL_WID, TXT_NEIN);
                    // Storing i as row data links each grid row to its segment index, which
                    // MakeHKDSW later uses to read the same segment.
                    grdDaten.SetRowData(i, i);

                    Log.Add("ZeigeDaten: Datum = " + Datum + " Name = " + Name + " Betrag = " + abschnitt.GetValue(Hbci.Elements.Betrag, Hbci.SubElements.Wert));
                }
            }

            Log.Add("ZeigeDaten: SetItemSource");
            grdDaten.SetItemSource(false);
        }

        // HKDSW Auftrag erzeugen
        private bool MakeHKDSW(int Nr)
        {
            Log.Add("MakeHKDSW: Start");
            // The query only opens the table for AddNew. Fields are written only when State()
            // returns 1; otherwise the method returns false and writes nothing.
            var db = new Mibelix.Banco.Db.RecordSet("SELECT * FROM Aufträge WHERE ID = 0", Global.Db);
            if (db.State() == 1)
            {
                Hbci.MibelixSegment segment = mDialog.Auftraege[1].AntwortSegmente[Nr];

                Log.Add("MakeHKDSW: AddNew");
                db.AddNew();
                // The new ID is one more than the value clsDb.FindLastID returns for the table.
                // Example: 41 gives 42.
                db.SetLong("ID", clsDb.FindLastID("Aufträge") + 1);
                db.SetValue("Kennung", "HKDSW");
                db.SetLong("Status", 5);
                db.SetLong("KontoID", Global.Konten.AktivKontoID);
                db.SetValue("AusfDatum", segment.GetValue(Hbci.Elements.Datum, Hbci.SubElements.Datum));
                // ZeitEinheit is filled from the Vorzeichen sub-element of the same date element
                // that supplies AusfDatum.
                db.SetValue("ZeitEinheit", segment.GetValue(Hbci.Elements.Datum, Hbci.SubElements.Vorzeichen));
                // The amount is passed through FormatBetrag before storing; the currency goes into
                // its own field.
                db.SetValue("Betrag", Procs.MibelixProcs.FormatBetrag(segment.GetValue(Hbci.Elements.Betrag, Hbci.SubElements.Wert)));
                db.SetValue("Währung", segment.GetValue(Hbci.Elements.Betrag, Hbci.SubElements.Waehrung));
                db.SetValue("EmpfKonto", segment.GetValue(Hbci.Elements.Kontonummer, Hbci.SubElements.Kontonummer));
                db.SetValue("EmpfBLZ", segment.GetValue(Hbci.Elements.Kontonummer, Hbci.SubElements.Bankleitzahl));
                db.SetValue("Name", segment.GetValue(Hbci.Elements.NameZahlungspflichtiger));
                db.SetValue("Memo", segment.GetValue(Hbci.Elements.ZahlungspflichtigerKonto));
                db.SetValue("EndToEndId", segment.GetValue(Hbci.Elements.EndToEndIdentifikation));
                db.SetValue("MandatsRef", segment.GetValue(Hbci.Elements.SammlerMandatReferenz));
                db.SetValue("GläubigerID", segment.GetValue(Hbci.Elements.GlaeubigerId));
                db.SetValue("VWZ", segment.GetValue(Hbci.Elements.VWZeile));
                db.SetValue("AuftragsID", segment.GetValue(Hbci.Elements.AuftragsIdentifikation));
                // Datum and Zeit record when the objection job was created, in the format of the
                // TodayHbci and NowHbci helpers.
                db.SetValue("Datum", Procs.MibelixProcs.TodayHbci());
                db.SetValue("Zeit", Procs.MibelixProcs.NowHbci());
                // Update commits the new record before Close releases the recordset; true is
                // returned only after both have run.
                db.Update();
                db.Close();
                db = null;

                return true;
            }
            else
                return false;
        }

        // Nachricht von Datagrid
        private void grdDaten_GridClicked(int Row, int ID)
        {
            // Column 4 is COL_WID. The button is enabled only for rows whose objection column
            // does not read TXT_NEIN.
            if (grdDaten.GetText(Row, 4) != TXT_NEIN)
                cmdWider.IsEnabled = true;
            else
                cmdWider.IsEnabled = false;
        }

    }
}
