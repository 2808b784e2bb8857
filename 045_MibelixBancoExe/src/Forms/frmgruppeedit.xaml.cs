/*
 * A modal dialog that asks for a group name. The constructor fills the text box with the given
 * name and picks the title: an empty name means a new group, and any other name means a rename. It
 * also adds OK and cancel buttons to the bottom toolbar. On OK the typed text is copied into Name
 * and DialogResult is set to true. Cancel only closes the window, so Name keeps its empty start
 * value.
 */
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaction logic for frmGruppeEdit.xaml
    /// </summary>
    public partial class frmGruppeEdit : MibelixFormBase
    {
        #region Member
        /// <summary>
        /// Empty until OK is pressed, so callers should read Name only after the dialog returned
        /// with DialogResult true.
        /// </summary>
        private string _Name = "";
        #endregion

        #region Constructor
        public frmGruppeEdit(string name = "")
        {
            InitializeComponent();

            this.Background = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.MIBELIX_BRUSH_BACK);
            tbUnten.Background = this.Background;
            txtName.Text = name;
            if (string.IsNullOrEmpty(name))
                Title = "Neue Gruppe anlegen";
            else
                Title = "Gruppe umbenennen";
            tbUnten.Add("_OK", "ok");
            tbUnten.Add("A_bbrechen", "cancel");
        }
        #endregion

        #region Properties
        public string Name
        {
            get
            {
                return _Name;
            }
        }
        #endregion

        #region Events
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    // The text is copied before DialogResult is set, because setting DialogResult
                    // closes a modal window and the caller reads Name right after.
                    _Name = txtName.Text;
                    this.DialogResult = true;
                    break;

                case "cancel":
                    Close();
                    break;
            }
        }
        #endregion

    }
}
