/*
 * Creates or edits a row in the Kategorien table. The caller sets Kat and EditModus before showing
 * the dialog and reads Result afterwards. Window_Loaded fills the controls from Kat. The Ok button
 * or the Return key runs Ok_Click, which either updates the existing row or inserts a child row
 * under Kat.ID. When an edit changes the active flag or the income/expense type, SetSubKatValues
 * copies those values down the child rows recursively.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Forms {
    /// <summary>
    /// Interaction logic for frmKatEdit.xaml
    /// </summary>
    public partial class frmKatEdit : Window {
        /// <summary>
        /// In edit mode this is the category being changed. In new mode its ID is the parent of the
        /// row to insert (0 for top level), and after a successful insert it holds the new ID.
        /// </summary>
        public KategorieDaten Kat = null;
        public bool EditModus = false;
        /// <summary>
        /// Becomes true only after the row has been written, so the caller can tell Ok apart from
        /// cancelling or closing the window.
        /// </summary>
        public bool Result = false;
        /// <summary>
        /// Current recursion depth of SetSubKatValues; it is reset to 0 before each cascade.
        /// </summary>
        private int subLevel = 0;
        public frmKatEdit() {
            InitializeComponent();
            tbUnten.Add("_Ok", "ok");
            tbUnten.Add("_Abbrechen", "cancel");
            txtKategorie.Focus();
        }
        private void tbUnten_Click(string key) {
            switch (key) {
                case "ok":
                    Ok_Click();
                    break;
                case "cancel":
                    Close();
                    break;
            }
        }
        private void Ok_Click() {
            /*
             * Stand = 0: bearbeitete Umstzätze müssen neu beurteilt werden
             * Wenn sich der Name, oder der Umsatz-Typ ändert, muss Stand auf 0 gesetzt werden,
             * damit bisherige Einordnungen nicht wirksam werden.
             * Aktiv = 1: Kategorie ist gelöscht, bzw. nicht aktiv
             */
            try {
                RecordSet rs;
                int aktiv = 1;
                // Names shorter than two characters are rejected, and the dialog stays open.
                if(txtKategorie.Text.Length < 2) {
                    MessageBox.Show("Bitte geben Sie einen gültigen Kategorie-Namen ein.", "Kategorie", MessageBoxButton.OK, MessageBoxImage.Error);
                    txtKategorie.Focus();
                    return;
                }
                if(EditModus == true) {
                    // True when the income/expense choice differs from the loaded value, e.g.
                    // Einnahme true while optAus is now checked.
                    bool changed = !(Kat.Einnahme == optEin.IsChecked.Value);
                    rs = new RecordSet("SELECT * FROM Kategorien WHERE ID = " + Kat.ID.ToString(), User.Db);
                    if(rs.EOF == false) {
                        rs.SetValue("Kategorie", txtKategorie.Text);
                        rs.SetBool("Einnahmen", optEin.IsChecked.Value);
                        if(Kat.Name != txtKategorie.Text | changed) {
                            rs.SetLong("Stand", 0);
                        }
                        // The checkbox and the Aktiv column are inverted: checked (active) stores
                        // 0, and unchecked stores 1.
                        if(chkAktiv.IsChecked.Value == true) {
                            aktiv=0;
                        }
                        rs.SetLong("Aktiv", aktiv);
                        rs.Update();
                    }
                    // wenn aktiv oder Einahme verändert wurde, muss das bei sub-kats auch gemacht werden
                    bool bAktivChanged = (Kat.Aktiv != chkAktiv.IsChecked.Value);
                    if(bAktivChanged| changed) { // hier die sub-categories ändern
                        subLevel = 0;
                        SetSubKatValues(Kat.ID, bAktivChanged, changed, aktiv, optEin.IsChecked.Value);
                    }
                } else {
                    // Duplicate names are checked only among the children of Kat.ID.
                    if(KategorieExistiert(txtKategorie.Text, Kat.ID)) return;
                    rs = new RecordSet("SELECT * FROM Kategorien WHERE ID = 0", User.Db);
                    rs.AddNew();
                    // The new ID is the value from FindLastID plus one, e.g. 41 gives 42.
                    int NewID = clsDb.FindLastID("Kategorien")+1;
                    rs.SetLong("ID", NewID);
                    rs.SetValue("Kategorie", txtKategorie.Text);
                    rs.SetBool("Einnahmen", optEin.IsChecked.Value);
                    rs.SetLong("Parent", Kat.ID);
                    rs.SetLong("Stand", 0);
                    if(chkAktiv.IsChecked.Value == true) {
                        rs.SetLong("Aktiv", 0);
                    } else {
                        rs.SetLong("Aktiv", 1);
                    }
                    rs.Update();
                    Kat.ID = NewID;
                }
                rs.Close();
                rs = null;
                Result = true;
                Close();
            } catch (Exception e) {
                MessageBox.Show(e.Message, "KatEdit Ok");
            }
        }
        private bool KategorieExistiert(string Name, int ParentID = 0) {
            // Any ID above zero counts as an existing name, and the message is shown here, so
            // callers only need to return.
            if(User.Kategorien.IdByName(Name, ParentID) > 0) { //existiert schon!
                BralaLia.MsgBox("Eine Kategorie mit diesem Namen existiert schon!");
                return true;
            } else return false;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            this.Background = BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.Dialoghintergrund);
            if(Kat == null) {
                Kat = new KategorieDaten();
                Kat.Aktiv = true;
            }
            if(Kat.Einnahme == true) optEin.IsChecked = true; else optAus.IsChecked = true;
            chkAktiv.IsChecked = Kat.Aktiv;
            // In new mode only the title changes, and it names the parent when Kat.ID is nonzero.
            if(EditModus == true) txtKategorie.Text = Kat.Name;
            else if(Kat.ID == 0) this.Title = "Neue Kategorie";
            else {
                this.Title = "Neue Unterkategorie zu " + User.Kategorien.NameByID(Kat.ID);
            }
            // Income/expense is fixed for new subcategories (Kat.ID nonzero, not editing) and for
            // edited subcategories (ParentID nonzero), so only top-level categories can choose it.
            if(!(Kat.ID == 0 || EditModus) || (Kat.ParentID != 0 && EditModus == true)) {
                optEin.IsEnabled = false;
                optAus.IsEnabled = false;
            }
            // When the top-level ancestor is inactive, the checkbox is disabled and forced to
            // unchecked.
            chkAktiv.IsEnabled = IsParentActive();
            if(!chkAktiv.IsEnabled) {
                chkAktiv.IsChecked = false;
                tbAktiv.Text = "Die übergeordnete Kategorie ist inaktiv. Deshalb ist diese Unterkategorie automatisch auch inaktiv und dies kann nicht geändert werden.";
            }
            // Only an eight-character date string reaches the converter, so empty or shorter
            // values show nothing.
            if(Kat.Zuletzt != null && Kat.Zuletzt.Length == 8) {
                tbZuletzt.Text = "Kategorie wurde zuletzt am " + MibelixProcs.ConvHbci2DateString(Kat.Zuletzt) + " einem Umsatz zugewiesen";
            }
        }

        /// <summary>
        /// Depth-first over the children of ID. The subLevel check lets at most nine nested levels
        /// be visited, which also ends any loop in the Parent links.
        /// </summary>
        private void SetSubKatValues(int ID, bool bAktivChanged, bool bEinChanged, int NeuAktiv, bool bEin) {
            subLevel++;
            if(subLevel > 9) {
                subLevel--;
                return;
            }

            RecordSet rs = new RecordSet("SELECT * FROM Kategorien WHERE Parent = " + ID.ToString(), User.Db);
            if(rs.RecordCount > 0) {
                while(rs.EOF == false) {
                    if(bAktivChanged) {
                        rs.SetLong("Aktiv", NeuAktiv);
                    }
                    if(bEinChanged) {
                        rs.SetBool("Einnahmen", bEin);
                    }
                    // Recursing before MoveNext handles each child's subtree while the outer
                    // record set still points at that child.
                    SetSubKatValues(rs.GetLong("ID"), bAktivChanged, bEinChanged, NeuAktiv, bEin);
                    rs.MoveNext();
                }
                rs.Update();
                rs.Close();
            }
            // Decrementing on every exit keeps subLevel equal to the current depth.
            subLevel--;
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e) {
            // Return goes through the same validation as the Ok button.
            if(e.Key == Key.Return) {
                Ok_Click();
            }
        }

        /// <summary>
        /// Follows ParentID up to the row whose ParentID is 0 and returns that top-level category's
        /// Aktiv. A category with no parent counts as active.
        /// </summary>
        private bool IsParentActive() {
            if(Kat.ParentID == 0) {
                return true;
            } else {
                KategorieDaten parent = Kat;
                while(parent.ParentID != 0) {
                    parent = User.Kategorien.ItemById(parent.ParentID);
                }
                return parent.Aktiv;
            }
        }
    }

}
