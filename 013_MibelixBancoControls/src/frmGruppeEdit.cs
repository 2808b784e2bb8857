/*
 * Modal dialog for entering a group name. It serves both to create a group, starting from an empty
 * value, and to rename one, where the current name is prefilled and the title changes. OK is
 * accepted only when the text is not blank, and the accepted text is then exposed through Name.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;
using System;
using Mibelix.Banco;
using Mibelix.Banco.DockControls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace Mibelix.Banco.Controls
{
    /// <summary>
    /// Interaction logic for frmGruppeEdit.xaml
    /// </summary>
    public partial class frmGruppeEdit : Window
    {
        #region Felder
        string _Name = "";
        #endregion

        #region Konstruktor
        public frmGruppeEdit(string name="")
        {
            InitializeComponent();
            this.Background = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.FormsBack);
            tbUnten.Background = this.Background;
            txtName.Text = name;
            if (String.IsNullOrEmpty(name))
                this.Title = "Neue Gruppe anlegen";
            else
                this.Title = "Gruppe umbenennen";
            txtName.Focus();
            tbUnten.Add("_OK", "ok");
            tbUnten.Add("A_bbrechen", "cancel");
        }
        #endregion

        #region Public
        /// <summary>
        /// Hides the inherited FrameworkElement.Name, so this value is only reached through a
        /// reference typed as frmGruppeEdit. It stays empty unless OK succeeded.
        /// </summary>
        public string Name { get { return _Name;  } }
        #endregion 
        #region Private
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    // Whitespace-only input is rejected. On success, however, the untrimmed text
                    // is stored, so leading or trailing spaces are kept.
                    if (String.IsNullOrEmpty(txtName.Text.Trim()))
                    {
                        MessageBox.Show("Bitte geben Sie einen gültigen Namen ein!", Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        txtName.Focus();
                        return;
                    }
                    _Name = txtName.Text;
                    this.DialogResult = true;
                    return;
                case "cancel":
                    this.Close();
                    break;
            }
        }
        #endregion
    }
}
