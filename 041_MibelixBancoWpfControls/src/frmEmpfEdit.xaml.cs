/*
 * A three-page wizard dialog (recipient, address, SEPA mandate) for creating or editing one
 * recipient record. The constructor fills the pages from the record in edit mode, and otherwise
 * sets the mandate date to today. The forward button validates, writes every field back through
 * SaveEmpf, sets Result to true and closes. The close button sets Result to false. The mandate
 * reference, date and sequence type share one column, separated by tabs.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.WpfControls
{
    /// <summary>
    /// Interaction logic for frmEmpfEdit.xaml
    /// </summary>
    public partial class frmEmpfEdit : Window
    {
        Connection mDb = null;
        RecordSet mRs = null;
        Empf tabEmpf;
        Adresse tabAdre;
        Mandat tabMand;
        /// <summary>
        /// In edit mode rs must sit on the record to show. In new mode it receives AddNew, so it
        /// must be open on the recipient table for writing.
        /// </summary>
        public frmEmpfEdit(Connection db,RecordSet rs,bool edit)
        {
            InitializeComponent();
            mRs = rs;
            mDb = db;            
            EditModus = edit;
            tabEmpf = new Empf();
            tabAdre = new Adresse();
            tabMand = new Mandat();
            wiz.AddPage("Empfänger", tabEmpf,"");
            wiz.AddPage("Adresse", tabAdre,"");
            wiz.AddPage("SEPA-Mandat", tabMand,"");
            if (EditModus)
            {
                ShowEmpf();
            }
            else
            {
                // A preset date lets Check pass for new recipients unless the user clears it.
                tabMand.dtpMandat.SelectedDate = DateTime.Today;
            }          
        }
        
        public bool Result { get; set; }
        public bool EditModus { get; set; }

        private void wiz_BtnCloseClicked(object sender, EventArgs e)
        {
            Result = false;
            CloseAll();
        }
        /// <summary>
        /// When Check fails, a message is shown and the dialog stays open with nothing saved.
        /// </summary>
        private void wiz_BtnForwardClicked(object sender, EventArgs e)
        {
            if (Check())
            {
                Result = true;
                SaveEmpf();
                CloseAll();
            }
        }
        public void ShowPage(string TabName)
        {
            wiz.ShowPage(TabName);
        }
        /// <summary>
        /// Page references are dropped only after SaveEmpf has read them, which the forward
        /// handler's order ensures.
        /// </summary>
        private void CloseAll()
        {
            wiz.CloseAllPages();
            tabEmpf = null;
            tabAdre = null;
            tabMand = null;
            Close();
        }
        private void ShowEmpf()
        {
            tabEmpf.txtName.Text = mRs.GetValue("Name");
            tabEmpf.txtIban.Text = mRs.GetValue("KontoNummer");
            tabEmpf.txtBic.Text = mRs.GetValue("Bankleitzahl");
            tabEmpf.txtInstitut.Text = mRs.GetValue("BankName");
            tabEmpf.txtBankOrt.Text = mRs.GetValue("BankOrt");
            tabEmpf.txtNotiz.Text = mRs.GetValue("Notiz");
            tabEmpf.txtSkonto.Text = mRs.GetValue("Skonto");
            tabAdre.txtStrasse.Text = mRs.GetValue("Strasse");
            tabAdre.txtOrt.Text = mRs.GetValue("Ort");
            tabAdre.txtTelefon.Text = mRs.GetValue("Telefon");
            // The stored value is "reference\tdate\tsequence". A value holding only a reference
            // keeps today's date and leaves the sequence selector as it was.
            string[] vals = mRs.GetValue("MandatsRef").Split('\t');
            tabMand.txtMandatsRef.Text = vals[0];
            DateTime dtm = DateTime.Today;
            if (vals.Length > 1)
            {
                // The date part is stored in the HBCI date form and converted back here.
                dtm = MibelixProcs.ConvHbci2Date(vals[1]);
            }
            tabMand.dtpMandat.SelectedDate = dtm;
            if (vals.Length > 2)
            {
                tabMand.cboSequenz.Sequenz = vals[2];
            }
        }
        /// <summary>
        /// A new record gets the recipient table's highest ID plus one. Every text field is then
        /// written, and the mandate parts are joined with tabs in the same order ShowEmpf splits
        /// them.
        /// </summary>
        private void SaveEmpf()
        {
            string mdte;
            if (!EditModus)
            {
                RecordSet rsTEMP = new RecordSet();
                int max = rsTEMP.GetMax("ID", "Empfänger", mDb) + 1;
                rsTEMP = null;
                mRs.AddNew();
                mRs.SetLong("ID", max);
            }
            mRs.SetValue("Name", tabEmpf.txtName.Text);
            mRs.SetValue("KontoNummer", tabEmpf.txtIban.Text);
            mRs.SetValue("Bankleitzahl", tabEmpf.txtBic.Text);
            mRs.SetValue("BankName", tabEmpf.txtInstitut.Text);
            mRs.SetValue("BankOrt", tabEmpf.txtBankOrt.Text);
            mRs.SetValue("Notiz", tabEmpf.txtNotiz.Text);
            mRs.SetValue("Skonto", tabEmpf.txtSkonto.Text);            
            mRs.SetValue("Strasse", tabAdre.txtStrasse.Text);
            mRs.SetValue("Ort", tabAdre.txtOrt.Text);
            mRs.SetValue("Telefon", tabAdre.txtTelefon.Text);            
            mdte = tabMand.txtMandatsRef.Text + "\t";
            // The cast relies on Check having rejected an empty mandate date.
            mdte += MibelixProcs.ConvDate2Hbci((DateTime)tabMand.dtpMandat.SelectedDate) + "\t";
            mdte += tabMand.cboSequenz.Sequenz;
            mRs.SetValue("MandatsRef", mdte);
            mRs.Update();
        }
        /// <summary>
        /// Requires only a non-blank name and a mandate date; IBAN, BIC and other fields are not
        /// checked here.
        /// </summary>
        private bool Check()
        {
            if (string.IsNullOrWhiteSpace(tabEmpf.txtName.Text))
            {
                MessageBox.Show("Bitte geben Sie einen gültigen Empfänger-Namen ein.");
                return false;
            }
            else if (tabMand.dtpMandat.SelectedDate == null)
            {
                MessageBox.Show("Bitte geben Sie ein gültiges Mandatsdatum ein.");
                return false;
            }
            else return true;
        }
    }
}
