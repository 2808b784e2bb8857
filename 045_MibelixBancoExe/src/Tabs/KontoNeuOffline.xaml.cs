/*
 * Wizard page that collects the data of a new offline account or depot and writes it as a new row
 * of the Konten table. KontoTyp must be set before the page loads, and the type-selection page
 * sets it before adding this page to the wizard. OnLoad fills the currency list, the icon list and
 * the heading. When the wizard moves on, Plausi validates the name, rejects an existing bank code,
 * account number and currency combination, inserts the row and reports Offline through
 * frmKontoNeu.Result.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;
using Mibelix.Banco.Db;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Exe.Tabs
{
    /// <summary>
    /// Interaktionslogik für KontoNeuOffline.xaml
    /// </summary>
    public partial class KontoNeuOffline : MibelixWizardPage
    {
        /// <summary>
        /// Decides the heading, the stored KontoTyp column and the product label. With Nichts the
        /// heading stays as designed and the label stays empty.
        /// </summary>
        public mibelixKontoTyp KontoTyp = mibelixKontoTyp.Nichts;

        public KontoNeuOffline()
        {
            InitializeComponent();

            // The bank-code box binds to the user's database object.
            txtBlz.DataContext = Exe.User.Db;
        }

        public System.Windows.Controls.Grid GetGrid()
        {
            return grd;
        }

        public override bool OnLoad()
        {
            // The currency list is rebuilt with EUR as its only entry, so every account created
            // here is stored in EUR.
            cboWaehrung.Items.Clear();
            cboWaehrung.Items.Add("EUR");
            cboWaehrung.SelectedIndex = 0;

            // Adds one entry per account image, by name, and the selection handler looks the image
            // up by that name.
            foreach (Banco.Procs.ImageItem itm in Exe.Global.Images.Konten)
            {
                cboIcon.Items.Add(itm.Name);
            }
            cboIcon.SelectedIndex = 0;

            if (KontoTyp == mibelixKontoTyp.KontoOffline)
            {
                tbTitel.Text = "Bitte geben Sie die Daten des neuen Offline-Kontos ein.";
            }
            else if (KontoTyp == mibelixKontoTyp.DepotOffline)
            {
                tbTitel.Text = "Bitte geben Sie die Daten des neuen Offline-Depots ein.";
            }

            // The opening balance defaults to zero in comma decimal notation and is stored as the
            // entered text.
            txtSaldo.Text = "0,00";

            return true;
        }

        public override bool Plausi()
        {
            try
            {
                string kpbez = "";

                // Names shorter than two characters, including an empty name, are rejected, and so
                // is a name containing '@'. In both cases focus returns to the name box.
                if (txtKontoName.Text.Length < 2)
                {
                    BralaLia.MsgBox("Bitte geben Sie einen Konto-Namen ein.");
                    txtKontoName.Focus();
                    return false;
                }

                if (txtKontoName.Text.Contains("@"))
                {
                    BralaLia.MsgBox("Im Konto-Namen darf das Zeichen '@' nicht verwendet werden.");
                    txtKontoName.Focus();
                    return false;
                }

                // A failed duplicate check has already shown its message, so returning false here
                // just keeps the page open.
                if (CheckKontoNew())
                {
                    RecordSet rs = new RecordSet("SELECT * FROM Konten", Exe.User.Db);

                    rs.AddNew();

                    // The new ID is one above the highest existing ID, e.g. 41 when the last ID is
                    // 40. Nr comes from a separate counter.
                    int newID = clsDb.FindLastID("Konten") + 1;

                    rs.SetLong("ID", newID);
                    rs.SetLong("Nr", clsDb.DbGetNextNr("Konten"));
                    rs.SetValue("KontoNummer", txtKontoNummer.Text);
                    rs.SetValue("BLZ_Konto", txtBlz.Text);
                    rs.SetValue("KontoName", txtKontoName.Text);
                    rs.SetValue("Name", txtInhaber.Text);
                    // Spaces are stripped from the IBAN, so a grouped entry such as "DE12 3456" is
                    // stored as "DE123456".
                    rs.SetValue("IBAN", txtIban.Text.Replace(" ", ""));
                    rs.SetValue("BIC", txtBic.Text);
                    rs.SetValue("UnterKonto", "");
                    rs.SetValue("Medien", "");
                    rs.SetValue("KontoWährung", cboWaehrung.Text);
                    rs.SetLong("KontoTyp", (int)KontoTyp);
                    rs.SetValue("Saldo", txtSaldo.Text);
                    rs.SetLong("BankID", 0);
                    rs.SetValue("Icon", cboIcon.Text);
                    rs.SetLong("Abruf", 0);

                    // This label goes into the stored product name and the success message. Any
                    // other type leaves it empty.
                    if (KontoTyp == mibelixKontoTyp.KontoOffline) kpbez = "Offline-Konto";
                    else if (KontoTyp == mibelixKontoTyp.DepotOffline) kpbez = "Offline-Depot";
                    else if (KontoTyp == mibelixKontoTyp.KontoRechnung) kpbez = "Rechnungs-Konto";

                    rs.SetValue("Kontoproduktbezeichnung", kpbez);
                    rs.SetValue("KundenID", txtInstitut.Text);
                    rs.Update();
                    rs.Close();

                    BralaLia.MsgBox("Das " + kpbez + " " + txtKontoName.Text + " wurde erstellt.");
                    // Tells the owning form that the wizard ended with an offline account.
                    Forms.frmKontoNeu.Result = Forms.frmKontoNeu.eResult.Offline;
                    return true;
                }
                else return false;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "PayPal-Konto anlegen");
                return false;
            }
        }

        public void OnWizardBackClick()
        {
        }

        public void OnWizardForwardClick()
        {
        }

        /// <summary>
        /// Returns true when the account may be created. If the bank code or the account number is
        /// empty, no lookup is done. Otherwise SucheKonto searches by bank code, number and
        /// currency, and a hit shows a message and returns false. The record set is closed on both
        /// branches.
        /// </summary>
        bool CheckKontoNew()
        {
            if (txtBlz.Text != "" && txtKontoNummer.Text != "")
            {
                RecordSet rs = new RecordSet();

                if (clsDb.SucheKonto(rs, txtBlz.Text, txtKontoNummer.Text, cboWaehrung.Text))
                {
                    BralaLia.MsgBox("Dieses Konto mit dieser Kontonummer/Bankleitzahl existiert bereits!", "Neues Konto");
                }
                else
                {
                    rs.Close();
                    return true;
                }

                rs.Close();

                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Looks the icon up by the selected name and shows it in the preview.
        /// </summary>
        private void cboIcon_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string shortname = cboIcon.SelectedItem.ToString();

            imgIcon.Source = Exe.Global.Images.KontoIconByName(shortname).Image;
        }
    }
}
