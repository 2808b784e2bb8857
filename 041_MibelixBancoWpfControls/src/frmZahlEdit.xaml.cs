/*
 * A dialog for creating or editing one payment record of a recipient: amount, purpose, reference,
 * text key, category and note. In edit mode it fills the fields from the record. OK validates the
 * amount, writes the record through SaveZahl, sets Result to true and closes. The category is
 * picked from a tree in a popup, and only its ID, kept in mKatId, is stored.
 */
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.WpfControls
{
    /// <summary>
    /// Interaction logic for frmZahlEdit.xaml
    /// </summary>
    public partial class frmZahlEdit : Window
    {
        Connection mDb = null;
        RecordSet mRs = null;
        /// <summary>
        /// ID of the chosen category; it stays 0 when none is picked and is written as is.
        /// </summary>
        int mKatId = 0;
        int mEmpfId = 0;
        MibelixKategorien mKats;
        public bool Result { get; set; }
        public bool EditModus { get; set; }
        public frmZahlEdit(Connection db, RecordSet rs, MibelixKategorien kats, int empfId,
            bool edit)
        {
            InitializeComponent();

            mRs = rs;
            mDb = db;
            mKats = kats;
            mEmpfId = empfId;
            EditModus = edit;
            Result = false;
            txtVwz.DataSource = db;
            if (EditModus)
            {
                ShowZahl();
            }

        }

        private void ShowZahl()
        {
            txtBetrag.Text = mRs.GetValue("Betrag");
            txtVwz.Text = mRs.GetValue("Vwz").Replace('\t', ' ');
            txtReferenz.Text = mRs.GetValue("EndToEndId");
            mKatId = mRs.GetLong("Kategorie");
            txtKategorie.Text = mKats.NameByID(mKatId);
            txtNotiz.Text = mRs.GetValue("Notiz");
            txtTextSchl.Text = mRs.GetValue("TextSchl");
        }
        /// <summary>
        /// Writes nothing when mEmpfId is 0. A new payment gets the payments table's highest ID
        /// plus one, type 0 and the recipient link before the shared fields are set.
        /// </summary>
        private void SaveZahl()
        {
            if (mEmpfId != 0)
            {
                if (!EditModus)
                {
                    RecordSet rsTEMP = new RecordSet();
                    int max = rsTEMP.GetMax("ID", "Zahlungen", mDb) + 1;
                    rsTEMP = null;
                    mRs.AddNew();
                    mRs.SetLong("ID", max);
                    mRs.SetLong("Typ", 0);
                    mRs.SetLong("EmpfID", mEmpfId);
                }
                mRs.SetValue("Betrag", txtBetrag.Text);
                mRs.SetValue("Vwz", txtVwz.Text);
                mRs.SetValue("EndToEndId", txtReferenz.Text);
                mRs.SetValue("TextSchl", txtTextSchl.Text);
                mRs.SetLong("Kategorie", mKatId);
                mRs.SetValue("Notiz", txtNotiz.Text);
                mRs.Update();
            }
        }
        /// <summary>
        /// A blank amount is accepted and stored as empty. An amount of zero or below shows a
        /// message and refocuses the field. Any other amount is rewritten in the standard amount
        /// format before saving.
        /// </summary>
        private bool CheckInhalt()
        {
            if(string.IsNullOrWhiteSpace(txtBetrag.Text))
            {
                txtBetrag.Text = "";
                return true;
            }
            double zahl = MibelixProcs.BetragWert(txtBetrag.Text);
            if (zahl <= 0)
            {
                MessageBox.Show("Bitte geben Sie einen gültigen Betrag ein");
                txtBetrag.Focus();
                return false;
            }
            else
            {
                txtBetrag.Text = MibelixProcs.Betrag2String(zahl);
                return true;
            }
        }
        private void mnuTextSchl_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mnu = sender as MenuItem;
            // Takes the first four characters of the menu header as the text key, so each header
            // must begin with its four-character key.
            txtTextSchl.Text = mnu.Header.ToString().Substring(0, 4);
        }
        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            if (CheckInhalt())
            {
                SaveZahl();
                txtVwz.DataSource = null;
                Result = true;
                Close();
            }
        }
        /// <summary>
        /// Toggles the category popup and rebuilds the tree from the category list each time it
        /// opens.
        /// </summary>
        private void txtKategorie_ButtonClick(object sender, System.EventArgs e)
        {
            if (popKat.IsOpen) popKat.IsOpen = false;
            else
            {
                mKats.Show(tvKat, false, true);
                popKat.IsOpen = true;
            }
        }

        /// <summary>
        /// A selection that is null or not category data throws inside the try and is ignored,
        /// keeping the previous category.
        /// </summary>
        private void tvKat_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                TreeView tv = sender as TreeView;
                KategorieDaten dt = (KategorieDaten)tv.SelectedItem;
                txtKategorie.Text = dt.Name;
                mKatId = dt.ID;
                popKat.IsOpen = false;
            }
            catch
            {

            }
        }
        /// <summary>
        /// Uses the configured control color as the background and puts the cursor in the amount
        /// field.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {            
            Background = BralaLia.Serializer.Colors.Farben.GetColor(Mibelix.Banco.Serialize.BanCoColors.eColors.Control);
            txtBetrag.SetFocus();
        }
    }
}
