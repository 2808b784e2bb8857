/*
 * Lets the user write a customer message (order type HKKDM) for the active account and stores it
 * as a row in the Aufträge table, either as a new order or by overwriting an existing one.
 * ZeigeDaten checks whether the account's bank permits the order type, takes the message length
 * limit from the bank parameter data, and enables or disables the input fields. mMaxLen is shared
 * by ZeigeDaten, the text-change handlers and pZeigeMaxLen, which shows the remaining character
 * count. To edit an order, call the static Edit, which fills a fresh page and sets mEditModus and
 * mEditID before navigating; Save reads those fields to decide between updating and inserting.
 */
using Mibelix.Banco.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Exe.Pages
    {
    /// <summary>
    /// Interaction logic for pageKundenmeldung.xaml
    /// </summary>
    public partial class pageKundenmeldung : MibelixPageBase
        {
        /// <summary>
        /// Message length limit for the active account; 0 means no limit is known, and pZeigeMaxLen
        /// then shows no counter.
        /// </summary>
        int mMaxLen = 0;
        bool mEditModus = false;
        int mEditID = 0;

        public pageKundenmeldung()
            {
            InitializeComponent();

            dock.Init(spDock);
            tbUnten.Add("Speichern", "save", "speichern");
            }

        private void MibelixPage_Loaded(object sender, RoutedEventArgs e)
            {
            pZeigeMaxLen();
            ZeigeDaten();
            }

        public override bool PageClosing()
            {
            return true;
            }

        public override void RefreshLayout()
            {}

        public override void Aktualisiere()
            {}

        public override void Drucken()
            {
            DruckOptionen Dru = clsDruck.WähleDruckBereich(DruckModus.KontoDaten);
            }

        public override void KontoChanged()
            {
            ZeigeDaten();
            }

        private void ZeigeDaten()
            {
            // Reset first, so an account without the order type, or a null active account, ends
            // with no counter.
            mMaxLen = 0;

            KontoDaten K = User.AktivKonto;
            if (K != null)
                {
                if (clsGVs.HbGVErlaubt("HKKDM", false))
                    {
                    MibelixBPD BPD = new MibelixBPD();
                    // Bank parameter data is only loaded for HBCI versions above 200; otherwise
                    // the lookup below runs on an empty object.
                    if (K.HBCIVersion > 200) BPD.Load(K.BLZ_Bank, K.HBCIVersion, Global.PathAppData);

                    tbTitel.Text = "Bitte geben Sie Ihre Nachricht ein für das Konto " + K.KontoName + " bei " + K.BankName;
                    txtBetreff.IsEnabled = true;
                    txtEmpf.IsEnabled = true;
                    txtMeldung.IsEnabled = true;

                    mMaxLen = MibelixProcs.StringToInt(BPD.GetValue("HKKDM", Elements.Kontoinformation, SubElements.Max_Anzahl));

                    // A parsed limit below 10 or above 4000 falls back to 2048; for example, a
                    // missing entry that parses to 0 gives 2048.
                    if ((mMaxLen < 10) | (mMaxLen > 4000)) mMaxLen = 2048;
                    txtMeldung.MaxLength = mMaxLen;
                    BPD = null;
                    }
                else
                    {
                    tbTitel.Text = "Auftragsart Kundenmeldung wird von diesem Konto (per HBCI/FinTS) nicht unterstützt!";
                    txtBetreff.IsEnabled = false;
                    txtEmpf.IsEnabled = false;
                    txtMeldung.IsEnabled = false;
                    }
                }

            pZeigeMaxLen();
            }

        private void tbUnten_Click(string key)
            {
            switch (key)
                {
                case "save":
                    Save();
                    break;

                case "cancel":
                    clsPages.Zurueck();
                    break;
                }
            }

        private void txtMeldung_TextChanged(object sender, TextChangedEventArgs e)
            {
            pZeigeMaxLen();
            }

        private void pZeigeMaxLen()
            {
            if (mMaxLen > 0)
                {
                // For example, with a limit of 2048 and 48 typed characters, the text reads "Noch
                // 2000 von 2048".
                int iRest = mMaxLen - txtMeldung.Text.Length;
                tbZeichen.Text = "Noch " + iRest.ToString() + " von " + mMaxLen.ToString() + " Zeichen verfügbar";
                }
            else
                {
                tbZeichen.Text = "";
                }
            }

        /// <summary>
        /// Nothing navigates if no order with this ID is found. The active account is switched to
        /// the order's account first, so the page shows and saves for that account.
        /// </summary>
        public static void Edit(int ID)
            {
            pageKundenmeldung P = new pageKundenmeldung();

            RecordSet rs = new RecordSet();
            if ((clsDb.sucheAuftrag(ID, rs)))
                {
                if (!(rs.GetLong("KontoID") == User.AktivKontoId))
                    {
                    User.SetzeAktivesKonto(rs.GetLong("KontoID"));
                    }

                P.txtBetreff.Text = rs.GetValue("Name");
                P.txtEmpf.Text = rs.GetValue("EmpfKonto");
                P.txtMeldung.Text = rs.GetValue("Memo");

                rs.Close();

                P.mEditModus = true;
                P.mEditID = ID;
                clsPages.NavigateToPage(P);
                }
            }

        private void Save()
            {
            if (txtMeldung.Text.Length < 1)
                {
                BralaLia.MsgBox("Bitte geben Sie einen Text ein!");
                txtMeldung.Focus();
                }
            else
                {
                // The query for ID 0 gives a recordset with the table's columns, which AddNew uses
                // for a new row; in edit mode sucheAuftrag loads the existing order into it
                // instead.
                RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                if (mEditModus) clsDb.sucheAuftrag(mEditID, rs);
                else
                    {
                    // A new ID is one past the highest existing ID; for example, a last ID of 41
                    // gives 42.
                    int ID_new = clsDb.FindLastID("Aufträge") + 1;
                    rs.AddNew();
                    rs.SetLong("ID", ID_new);
                    }

                clsGVs.SetAuftrBaseData(rs, "HKKDM", User.AktivKontoId);
                // An edited order has its status reset to 0 after the base data is written.
                if (mEditModus) rs.SetLong("Status", 0);
                rs.SetValue("Name", txtBetreff.Text.Trim());
                rs.SetValue("EmpfKonto", txtEmpf.Text.Trim());
                rs.SetValue("Memo", txtMeldung.Text.Trim());
                // Vwz keeps only the first 80 characters of the trimmed message.
                rs.SetValue("Vwz", MibelixProcs.Left(txtMeldung.Text.Trim(), 80));

                rs.Update();
                rs.Close();

                // A new order stays on this page when HbAuftragNeu returns true; an edited order
                // always goes back.
                if (!mEditModus)
                    {
                    if (!clsGVs.HbAuftragNeu()) clsPages.Zurueck();
                    }
                else clsPages.Zurueck();
                }
            }

        private void txtMeldung_Change()
            {
            pZeigeMaxLen();
            }
        }
    }
