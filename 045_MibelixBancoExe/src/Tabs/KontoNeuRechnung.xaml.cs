/*
 * Wizard page that creates an invoice account from just a name and an icon. OnLoad fills the icon
 * list. When the wizard moves on, Plausi checks the name and inserts a Konten row with empty bank
 * and currency fields, a zero balance and type KontoRechnung, then reports Offline through
 * frmKontoNeu.Result. No duplicate check is made.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Db;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Exe.Tabs
{
    /// <summary>
    /// Interaktionslogik für KontoNeuRechnung.xaml
    /// </summary>
    public partial class KontoNeuRechnung : MibelixWizardPage
    {
        public KontoNeuRechnung()
        {
            InitializeComponent();
        }

        public System.Windows.Controls.Grid GetGrid()
        {
            return grd;
        }

        public override bool OnLoad()
        {
            // Unlike the offline page, this adds the image objects themselves. The selection
            // handler and the stored Icon value use their text form.
            foreach (Banco.Procs.ImageItem itm in Exe.Global.Images.Konten)
            {
                cboIcon.Items.Add(itm);
            }
            cboIcon.SelectedIndex = 0;

            return true;
        }

        public override bool Plausi()
        {
            try
            {
                // The same name rules apply as on the offline page: at least two characters and no
                // '@'.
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

                RecordSet rs = new RecordSet("SELECT * FROM Konten", Exe.User.Db);

                rs.AddNew();

                // The next ID is the highest existing ID plus one, e.g. 7 after 6.
                int newID = clsDb.FindLastID("Konten") + 1;
                
                rs.SetLong("ID", newID);
                rs.SetLong("Nr", clsDb.DbGetNextNr("Konten"));
                rs.SetValue("KontoNummer", "");
                rs.SetValue("BLZ_Konto", "");
                rs.SetValue("KontoName", txtKontoName.Text);
                rs.SetValue("Name", "");
                rs.SetValue("UnterKonto", "");
                rs.SetValue("Medien", "");
                rs.SetValue("KontoWährung", "");
                rs.SetLong("KontoTyp", (int)mibelixKontoTyp.KontoRechnung);
                // The opening balance is fixed at zero in comma notation and stored as text.
                rs.SetValue("Saldo", "0,00");
                rs.SetLong("BankID", 0);
                rs.SetValue("Icon", cboIcon.Text);
                rs.SetLong("Abruf", 0);

                string kpbez = "Rechnungs-Konto";

                rs.SetValue("Kontoproduktbezeichnung", kpbez);
                rs.SetValue("KundenID", "");
                rs.Update();
                rs.Close();

                BralaLia.MsgBox("Das " + kpbez + " " + txtKontoName.Text + " wurde erstellt.");
                // The owning form sees the same outcome value as for an offline account.
                Forms.frmKontoNeu.Result = Forms.frmKontoNeu.eResult.Offline;
                return true;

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

        private void cboIcon_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Looks the icon up by the selected item's text and shows it in the preview.
            string shortname = cboIcon.SelectedItem.ToString();

            imgIcon.Source = Exe.Global.Images.KontoIconByName(shortname).Image;
        }
    }
}
