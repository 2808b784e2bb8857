/*
 * A wizard page that sets up a watched directory for automatic import: the directory, whether
 * imported files are deleted or moved (and where), and which saved import to use. The setting
 * lives in a row of table Daten with Typ 121. OnLoad copies the first such row into the controls
 * and remembers its ID. Plausi validates the controls and writes them back, inserting a row when
 * no ID is known. Clear and Add must fill the combo box before OnLoad, or the stored BankID cannot
 * be matched to an item. The delete button removes the setting at once, and the next Plausi then
 * passes without saving.
 */
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.Wizard;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.IO;

using Mibelix.Banco.Db;

namespace Mibelix.Banco.Import
{
    /// <summary>
    /// Interaktionslogik für auto.xaml
    /// </summary>
    public partial class AutoImport : MibelixWizardPage
    {
        /// <summary>
        /// Set by OnLoad; until then the radio button Checked handlers return without touching the
        /// move controls.
        /// </summary>
        private bool mLoaded = false;
        /// <summary>
        /// ID of the Daten row being edited; 0 means no row exists yet, so SaveAutoImport inserts
        /// one.
        /// </summary>
        private int mID = 0;
        /// <summary>
        /// Set once the user deactivates monitoring; SaveAutoImport then writes nothing, and OnLoad
        /// clears it again.
        /// </summary>
        private bool mbDeleted = false;

        public AutoImport()
        {
            InitializeComponent();
            this.txtInfo.Text = "Bitte wählen Sie die zu überwachende Verzeichnis und das passenden gespeicherten Import aus.\r\n";
            this.txtInfo.Text += "Nach Import, muss die Importdatei entweder gelöscht oder verschoben werden um das überwachende Verzeichnis zu bereinigen.";
            return;
        }
        public Grid GetGrid()
        { // IN AusgangsPage eifügen
            return grd;
        }
        #region -> Ereignisverteilung
        public override bool OnLoad() // IN AusgangsPage 1:1 übernehmen
        {
            this.mLoaded = true;
            // Reset here so a deactivation from an earlier visit to the page does not suppress
            // saving now.
            mbDeleted = false;
            LoadAutoImport();
            return true;
        }
        /// <summary>
        /// Returning false keeps the wizard on this page when validation or saving fails.
        /// </summary>
        public override bool Plausi() // IN AusgangsPage 1:1 übernehmen
        {
            return SaveAutoImport();
        }
        public void Clear()
        {
            this.cboImport.Items.Clear();
        }
        /// <summary>
        /// The id becomes the item's Value, which SaveAutoImport stores as BankID and SelectImport
        /// matches on load.
        /// </summary>
        public void Add(string s, int id)
        {
            CboboxItem item = new CboboxItem(); item.Text = s; item.Value = id;
            this.cboImport.Items.Add(item);
        }
        #endregion

        #region -> Private -->
        private bool SaveAutoImport()
        {
            try
            {
                // Validation runs even after a deactivation; because btnDelete_Click empties the
                // path, Plausi2 passes and the next line returns before any write.
                if (!Plausi2()) return false;
                if (mbDeleted) return true;

                using (RecordSet ds = new RecordSet("Select * from Daten where ID = " + mID.ToString(), Global.gDB))
                {
                    // With mID 0 a new row is added to this record set instead of editing an
                    // existing one.
                    if (mID == 0)
                    {
                        // The new ID is the current maximum plus one, e.g. 41 gives 42. Typ 121
                        // marks the row so LoadAutoImport and btnDelete_Click find it.
                        int ID = Global.gDB.GetMax("ID", "Daten") + 1;
                        ds.AddNew();
                        ds.SetLong("ID", ID);
                        ds.SetLong("Typ", 121);
                    }
                    ds.SetValue("Titel", txtPath.Text);
                    ds.SetValue("Daten", txtMove.Text);
                    // Flag 0 means delete imported files, 1 means move them to the folder saved in
                    // column Daten.
                    ds.SetLong("Flag", this.rbDelete.IsChecked.Value ? 0 : 1);
                    var item = cboImport.SelectedItem as CboboxItem;
                    // item is not null here because Plausi2 rejects a negative SelectedIndex.
                    ds.SetLong("BankID", item.Value);
                    ds.Update();
                }
            }
            catch (Exception ex)
            {
                // Any database error is shown in full and keeps the page open by returning false.
                MessageBox.Show("Ein Fehler ist aufgetreten!\r\n" + ex.ToString(), "Autoimport speichern", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            return true;
        }
        private void LoadAutoImport()
        {
            using (RecordSet ds = new RecordSet("Select * from Daten where Typ = " + 121.ToString(), Global.gDB))
            {
                // Only the first Typ 121 row is read; the others stay untouched.
                ds.MoveFirst();
                if (!ds.EOF)
                {
                    mID = ds.GetLong("ID");
                    txtPath.Text = ds.GetValue("Titel");
                    txtMove.Text = ds.GetValue("Daten");

                    int ID = ds.GetLong("BankID");
                    SelectImport(ID);

                    // Same encoding as in SaveAutoImport: 0 selects delete, anything else selects
                    // move.
                    if (ds.GetLong("Flag") == 0)
                        rbDelete.IsChecked = true;
                    else
                        rbMove.IsChecked = true;
                    btnDelete.IsEnabled = true;
                }
                else
                {
                    // No stored setting, so the handler for the already checked radio button is
                    // run by hand. Its Checked event came before mLoaded was set and was ignored,
                    // leaving the move controls' enabled state unset.
                    if (rbDelete.IsChecked.Value)
                        rbDelete_Checked(null, null);
                    else
                        rbMove_Checked(null, null);
                    // Nothing stored yet, so there is nothing to deactivate.
                    btnDelete.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Selects the first item whose Value equals ID. If none matches, the selection is cleared,
        /// so Plausi2 will ask for an import.
        /// </summary>
        private void SelectImport(int ID)
        {
            foreach (CboboxItem item in this.cboImport.Items)
            {
                if (item.Value == ID)
                {
                    cboImport.SelectedItem = item;
                    return;
                }
            }
            cboImport.SelectedIndex = -1;
        }

        /// <summary>
        /// Checks the fields in order and stops at the first failure, showing a warning and
        /// focusing the field concerned.
        /// </summary>
        private bool Plausi2()
        {
            // überwachendes Verzeichnis
            // Pfad ist nicht angegeben
            if (string.IsNullOrEmpty(txtPath.Text))
            {
                // After deactivation an empty path is accepted, so the page can be left without a
                // directory.
                if (mbDeleted) return true;

                MessageBox.Show("Bitte das zu überwachende Verzeichnis auswählen!", "", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.txtPath.Focus();
                return false;
            }

            // Pfad angegeben, ist aber ungültig
            if (!Directory.Exists(txtPath.Text))
            {
                MessageBox.Show("Das zu überwachende Verzeichnis existiert nicht!", "", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.txtPath.Focus();
                return false;
            }

            // Verschiebeverzeichnis
            if (rbMove.IsChecked.Value)
            {
                // Pfad ist nicht angegeben
                if (string.IsNullOrEmpty(txtMove.Text))
                {
                    MessageBox.Show("Bitte das zu Verschieben Verzeichnis auswählen!", "", MessageBoxButton.OK, MessageBoxImage.Warning);
                    this.txtMove.Focus();
                    return false;
                }

                // Pfad angegeben, ist aber ungültig
                if (!Directory.Exists(txtMove.Text))
                {
                    MessageBox.Show("Das Verschieben Verzeichnis existiert nicht!", "", MessageBoxButton.OK, MessageBoxImage.Warning);
                    this.txtMove.Focus();
                    return false;
                }
            }

            if (cboImport.SelectedIndex < 0)
            {
                MessageBox.Show("Bitte wählen Sie eine gespeicherte Import aus!", "", MessageBoxButton.OK, MessageBoxImage.Warning);
                cboImport.Focus();
                return false;
            }

            return true;
        }
        #endregion
        #region -> Ereignisse -->
        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            ChoseDirectory(1);
        }

        private void rbDelete_Checked(object sender, RoutedEventArgs e)
        {
            if (!this.mLoaded) return;

            txtMove.IsEnabled = false;
            btnMove.IsEnabled = false;
        }

        private void rbMove_Checked(object sender, RoutedEventArgs e)
        {
            if (!this.mLoaded) return;

            txtMove.IsEnabled = true;
            btnMove.IsEnabled = true;
        }

        private void btnMove_Click(object sender, RoutedEventArgs e)
        {
            ChoseDirectory(2);
        }
        /// <summary>
        /// ind 1 targets the watched directory, 2 the move target; any other value leaves ver empty
        /// and changes no text box.
        /// </summary>
        private void ChoseDirectory(int ind)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            string ver = "";
            switch(ind)
            {
                case 1:
                    ver = txtPath.Text;
                    break;
                case 2:
                    ver = txtMove.Text;
                    break;
            }
            // Chosen paths end with a backslash, so GetDirectoryName of "C:\In\" yields "C:\In",
            // and the dialog reopens at the folder itself.
            if (ver != "")
                dlg.SelectedPath = System.IO.Path.GetDirectoryName(ver);
            else
                dlg.SelectedPath = Global.gsPathAppData;

            System.Windows.Forms.DialogResult result = dlg.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                ver = dlg.SelectedPath;
                switch(ind)
                {
                    case 1:
                        // A trailing backslash is appended to the path the dialog returns.
                        this.txtPath.Text = ver + "\\";
                        break;
                    case 2:
                        this.txtMove.Text = ver + "\\";
                        break;
                }
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Möchten Sie die Überwachung wirklich deaktivieren?", "Überwachung deaktivieren", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // Deletes every Typ 121 row immediately, not only mID, without waiting for Plausi.
                // mID is reset so a later save inserts a fresh row.
                Global.gDB.Execute("Delete from Daten where Typ = " + 121.ToString());
                txtPath.Text = "";
                mbDeleted = true;
                mID = 0;
            }
        }
        #endregion
    }
}
