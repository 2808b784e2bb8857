using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.WpfControls
{
    /// <summary>
    /// Interaction logic for EmpfSaveOptions.xaml
    /// </summary>
    public partial class EmpfSaveOptions : UserControl
    {
        #region Delegates

        public delegate void PopCloseDelegate();

        #endregion Delegates

        #region Events

        public event PopCloseDelegate PopupClose;

        #endregion Events

        #region Public Fields

        /// <summary>
        /// Read only in UserControl_Loaded, so it must be set before the control is loaded.
        /// </summary>
        public bool IsVerwaltung = false;

        #endregion Public Fields

        #region Public Constructors

        public EmpfSaveOptions()
        {
            InitializeComponent();
        }

        #endregion Public Constructors

        #region Public Properties

        public bool SaveOnClose
        {
            get; set;
        }

        /// <summary>
        /// True only for the two choices that save the current recipient now; "nie" and "diesmal
        /// nicht" give false.
        /// </summary>
        public bool SaveThisEmpf
        {
            get
            {
                if (optEmpfOnce.IsChecked.Value || optEmpfAlwa.IsChecked.Value)
                {
                    return true;
                }
                return false;
            }
        } //getter

        #endregion Public Properties

        #region Public Methods

        public void SaveOptions()
        {
            // The stored flag is set for "immer" and "diesmal nicht" and cleared for "nur diesmal"
            // and "nie", so each one-time choice stores the opposite default of its immediate
            // action.
            bool allgemein = optEmpfAlwa.IsChecked.Value || optEmpfOnceNot.IsChecked.Value;

            Option.BralaLia.SetFlag(Option.BralaLia.mibelixFlags.ZahlCreateNew, allgemein);
            Option.BralaLia.Flag.ZahlSaveAllEmpfZahl = chkZahlZusaetzlich.IsChecked.Value;

            optBetrag.Save();
            optVwz.Save();
        }

        #endregion Public Methods

        #region Private Methods

        private void cmdPopClose_Click(object sender, RoutedEventArgs e)
        {
            // Options are written only when SaveOnClose is set; PopupClose is raised in either
            // case so the host can close its popup.
            if (SaveOnClose)
            {
                SaveOptions();
            }

            if (PopupClose != null) PopupClose();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Background = Option.BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.Hintergrund);

            // On load only "immer" or "nie" is preselected; the one-time choices never start
            // checked.
            if (Option.BralaLia.GetFlag(Option.BralaLia.mibelixFlags.ZahlCreateNew)) optEmpfAlwa.IsChecked = true; else optEmpfNeve.IsChecked = true;
            chkZahlZusaetzlich.IsChecked = Option.BralaLia.Flag.ZahlSaveAllEmpfZahl;
            optBetrag.IsChecked = Option.BralaLia.Flag.ZahlEmpfBetrag;
            optVwz.IsChecked = Option.BralaLia.Flag.ZahlEmpfVwz;

            // In this mode the one-time choices are hidden, leaving only "immer" and "nie";
            // padding and margin are widened to fill the freed space.
            if (IsVerwaltung)
            {
                optEmpfOnceNot.Visibility = Visibility.Collapsed;
                optEmpfOnce.Visibility = Visibility.Collapsed;
                hdrTop.Padding = new Thickness(10, 25, 10, 25);
                optEmpfNeve.Margin = new Thickness(4, 10, 4, 10);
            }
        }

        #endregion Private Methods
    }
}
