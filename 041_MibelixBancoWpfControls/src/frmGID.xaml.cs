using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Sepa;

namespace Mibelix.Banco.WpfControls
{
    /// <summary>
    /// Interaktionslogik für Gid.xaml
    /// </summary>
    public partial class frmGID : Window
    {
        private bool mbMulti = false;
        private clsGlaeubigerID mGID = new clsGlaeubigerID();
        private Banco.Db.Connection mDb = null;
        private bool mbResult = false;

        public frmGID()
        {
            InitializeComponent();
            Owner = Global.Owner;

            ShowForm();
        }

        public frmGID(Banco.Db.Connection db, string glaeubigerID)
        {
            try
            {
                // Errors during setup are only shown in a message box, so the window can still
                // open partly filled.
                GlaeubigerID = glaeubigerID;
                InitializeComponent();
                Owner = Global.Owner;
                mDb = db;
                mGID.Load(db);
                // Multi mode, with the list and the edit fields, is used only when the
                // GlaeubigerID function is allowed.
                mbMulti = Option.BralaLia.IsAllowed(Option.BralaLia.mibelixFunctions.GlaeubigerID, false);
                if (mbMulti)
                {
                    lvGIDs.ItemsSource = mGID.Items;

                    // Preselects the entry matching the passed ID; otherwise the first entry; an
                    // empty list leaves nothing selected.
                    for (int i = 0; i < mGID.Count; i++)
                    {
                        if (mGID.Item(i).GlaeubigerID == GlaeubigerID)
                        {
                            lvGIDs.SelectedItem = mGID.Item(i);
                            break;
                        }
                    }

                    if (mGID.Count > 0 && lvGIDs.SelectedItem == null)
                    {
                        lvGIDs.SelectedIndex = 0;
                    }
                }
                else
                {
                    // Single mode only ever uses the first stored entry; an empty passed ID takes
                    // its value.
                    if (mGID.Count > 0) txtSingleID.Text = mGID.Item(0).GlaeubigerID;
                    if (string.IsNullOrEmpty(GlaeubigerID)) GlaeubigerID = txtSingleID.Text;
                }

                ShowForm();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "frmGID Init");
            }
        }

        public string GlaeubigerID
        {
            get;
            set;
        }

        public bool Result { get { return mbResult; } }

        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            // In multi mode the typed text has already been written into the selected entry by
            // SetChangedText, so Save stores every entry in the list, including ones added with
            // "Neu".
            string ID = "";

            if (mbMulti) ID = txtMultiID.Text; else ID = txtSingleID.Text;
            if (!SepaCheck.CheckGlaubigerID(ID))
            {
                MessageBox.Show("Die Gläubiger-ID ist ungültig!");
                return;
            }

            if (!mbMulti)
            {
                // With no stored entry the ID is added and the window closes here, with Result
                // true and GlaeubigerID set to the new ID.
                if (mGID.Count == 0)
                {
                    mGID.Add(ID, 0, mDb);
                    GlaeubigerID = ID;
                    mbResult = true;
                    Close();
                    return;
                }
                else
                {
                    mGID.Item(0).GlaeubigerID = ID;
                }
            }

            GlaeubigerID = ID;
            mGID.Save(mDb);
            mbResult = true;
            Close();
        }

        private void ShowForm()
        {
            Background = Option.BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.Hintergrund);
            // Every call resets Result, so only a later OK can make it true.
            mbResult = false;

            // True when the current ID passes the check; the title text and the ok icon depend on
            // it.
            bool FormatError = SepaCheck.CheckGlaubigerID(GlaeubigerID);

            if (mbMulti)
            {
                Height = 470;
                grdSingle.Visibility = Visibility.Collapsed;

                if (FormatError)
                {
                    lblMultiTitel.Text = "Für den aktuellen Auftrag ist diese Gläubiger-ID gewählt.\nSie können bei Bedarf eine andere Gläubiger-ID wählen oder neu eingeben.";
                }
                else
                {
                    if (mGID.Count == 0)
                    {
                        lblMultiTitel.Text = "Sie haben noch keine Gläubiger-ID eingegeben.\nGeben Sie jetzt Ihre (erste) Gläubiger-ID ein.\nDiese ID wird dann automatisch für alle zukünftigen Aufträge verwendet.";
                        imgMultiOk.Visibility = Visibility.Collapsed;
                        // An empty list gets a blank entry at once so the fields have something to
                        // write into.
                        NewId();
                    }
                    else
                    {
                        lblMultiTitel.Text = "Aktuell ist diese Gläubiger-ID gewählt.\nSie können bei Bedarf eine andere Gläubiger-ID wählen oder neu eingeben.";
                    }
                }
            }
            else
            {
                if (FormatError)
                {
                    lblSingleTitel.Text = "Für den aktuellen Auftrag ist diese Gläubiger-ID gewählt.\nSie können bei Bedarf eine andere Gläubiger-ID eingeben.";
                }
                else
                {
                    lblSingleTitel.Text = "Sie haben noch keine Gläubiger-ID in MIBELIX-BanCo hinterlegt.\nBitte geben Sie Ihre Gläubiger-ID ein.\nDiese ID wird dann automatisch für alle zukünftigen Aufträge verwendet.";
                    imgSingleOk.Visibility = Visibility.Collapsed;
                }

                Height = 260;
                grdMulti.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Removal is saved immediately; cancelling the window does not bring the entry back.
        /// </summary>
        private void cmdDelete_Click(object sender, RoutedEventArgs e)
        {
            if (lvGIDs.SelectedItem is clsGlaeubigerDaten)
            {
                clsGlaeubigerDaten cDaten = (clsGlaeubigerDaten)lvGIDs.SelectedItem;

                if (cDaten != null)
                {
                    mGID.Items.Remove (cDaten);
                    mGID.Save(mDb);
                }
            }
        }

        private void cmdNew_Click(object sender, RoutedEventArgs e)
        {
            NewId();
            // After NewId the list is no longer empty, so ShowForm does not add a second blank
            // entry.
            ShowForm();
        }

        private void NewId()
        {
            clsGlaeubigerDaten cDaten = new clsGlaeubigerDaten();
            mGID.Items.Add(cDaten);

            // Selecting first matters: SelectionChanged copies the blank entry into the fields,
            // and setting the fields afterwards writes "DE" and an empty name into that entry via
            // SetChangedText.
            lvGIDs.SelectedItem = cDaten;

            txtMultiID.Text = "DE";
            txtBezeichnung.Text = "";
        }

        private void lvGIDs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lvGIDs.SelectedItem is clsGlaeubigerDaten)
            {
                clsGlaeubigerDaten cDaten = (clsGlaeubigerDaten)lvGIDs.SelectedItem;

                if (cDaten != null)
                {
                    txtMultiID.Text = cDaten.GlaeubigerID;
                    txtBezeichnung.Text = cDaten.Name;
                }
            }
        }

        private void txtMultiID_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetChangedText(true);
            if (SepaCheck.CheckGlaubigerID(txtMultiID.Text))
            {
                imgMultiOk.Visibility = Visibility.Visible;
                imgMultiFalse.Visibility = Visibility.Collapsed;
            }
            else
            {
                imgMultiOk.Visibility = Visibility.Collapsed;
                imgMultiFalse.Visibility = Visibility.Visible;
            }
        }

        private void txtBezeichnung_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetChangedText(false);
        }

        /// <summary>
        /// Edits go straight into the selected entry object; Refresh makes the list show the new
        /// values. With nothing selected the edit is kept only in the text box.
        /// </summary>
        private void SetChangedText(bool bGID)
        {
            if (lvGIDs.SelectedItem is clsGlaeubigerDaten)
            {
                clsGlaeubigerDaten cDaten = (clsGlaeubigerDaten)lvGIDs.SelectedItem;
                if (cDaten != null)
                {
                    if (bGID) cDaten.GlaeubigerID = txtMultiID.Text; else cDaten.Name = txtBezeichnung.Text;
                    lvGIDs.Items.Refresh();
                }
            }
        }

        private void txtSingleID_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (SepaCheck.CheckGlaubigerID(txtSingleID.Text))
            {
                imgSingleOk.Visibility = Visibility.Visible;
                imgSingleFalse.Visibility = Visibility.Collapsed;
            }
            else
            {
                imgSingleOk.Visibility = Visibility.Collapsed;
                imgSingleFalse.Visibility = Visibility.Visible;
            }
        }
    }
}
