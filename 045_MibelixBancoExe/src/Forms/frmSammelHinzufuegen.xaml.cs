/*
 * Shows a choice dialog and reports the choice through Option (0 add to the current order, 1 new
 * collective transfer, 2 new collective debit, 3 add to the existing order picked in the combo
 * box) and SammelID. The radio-button handlers set mOption, and OK re-reads the combo's Tag for
 * choice 3. The parameterless constructor sets _Modus to 1, and Init then hides the existing-order
 * controls so only the two "new" choices remain. mbLoaded is set at the end of Init so that
 * handlers fired while Init sets up the radio buttons change nothing.
 */
using System.Windows.Controls;
using System.Windows;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe.Forms
{
    public partial class frmSammelHinzufuegen : MibelixFormBase
    {
        /// <summary>
        /// Passed to clsSammel.FillSammelCbo to decide which existing orders fill the combo box.
        /// </summary>
        bool mbGutschrift = true;
        /// <summary>
        /// Choice code read by the caller: 0, 1, 2 or 3, set by the matching radio handler or by
        /// Init.
        /// </summary>
        int mOption = 0;
        int mSammelID = 0;
        bool _HasData = false;
        /// <summary>
        /// 0 shows all choices; any other value gives the reduced "create new" layout.
        /// </summary>
        int _Modus = 0;
        bool mbLoaded = false;

        /// <summary>
        /// _Modus 1 gives the layout with only the two "new" choices.
        /// </summary>
        public frmSammelHinzufuegen()
        {
            InitializeComponent();
            _Modus = 1;
            Init();
        }

        /// <summary>
        /// Leaves _Modus at 0, so all four choices are shown.
        /// </summary>
        public frmSammelHinzufuegen(bool bGutschrift, bool HasData)
        {
            InitializeComponent();
            mbGutschrift = bGutschrift;
            _HasData = HasData;

            Init();
        }

        public int Option
        {
            get { return mOption; }
            set { mOption = value; }
        }

        public int SammelID
        {
            get { return mSammelID; }
            set { mSammelID = value; }
        }

        private void Init()
        {
            Background = BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.MibelixGraue2);
            tbUnten.Background = Background;

            this.Owner = Global.MainWin;

            if (_Modus != 0)
            {
                head.Title = "Was möchten Sie anlegen?";
                rbSammelAktuel.Visibility = Visibility.Hidden;
                rbSammel.Visibility = Visibility.Hidden;
                cbSammel.Visibility = Visibility.Hidden;
                rbNeuSU.Margin = new Thickness(0, 5, 0, 0);
                rbNeuSU.Content = "eine neue Sammelüberweisung";
                rbNeuSL.Content = "eine neue Sammellastschrift";

                // This runs before mbLoaded is set, so rbNeuSU_Checked returns early and mOption
                // is set here to match "new transfer" being shown as selected.
                rbNeuSU.IsChecked = true;
                mOption = 1;
                // Three rows are hidden, so the panel and the window are shrunk to fit the two
                // remaining choices.
                sp.Height = 50;
                this.Height = 170;
                Title = "Neuen Sammelauftrag anlegen";
            }
            else
            {
                clsSammel.FillSammelCbo(cbSammel, mbGutschrift);
                // With no existing orders, choice 3 and the combo box are disabled so they cannot
                // be used.
                if (cbSammel.Items.Count > 0)
                    cbSammel.SelectedIndex = 0;
                else
                {
                    cbSammel.IsEnabled = false;
                    rbSammel.IsEnabled = false;
                }
                // Without data there is nothing to put into the current order, so the first choice
                // is disabled and "new transfer" is preselected; mOption is set here for the
                // same reason.
                if (!_HasData)
                {
                    rbSammelAktuel.IsEnabled = false;
                    rbNeuSU.IsChecked = true;
                    mOption = 1;
                }
            }
            tbUnten.Add("OK", "ok");
            tbUnten.Add("Abbrechen", "cancel");

            // Set last so radio events raised inside Init return early.
            mbLoaded = true;
        }

        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    // Reads the Tag again at OK, so SammelID holds the shown item even if
                    // SelectionChanged never fired.
                    if (mOption == 3)
                    {
                        ComboBoxItem cbi = (ComboBoxItem)cbSammel.SelectedItem;
                        mSammelID = (int)cbi.Tag;
                    }
                    this.DialogResult = true;
                    break;
                case "cancel":
                    // Closes without setting DialogResult, so the caller sees no confirmed choice.
                    Close();
                    break;
            }
        }

        private void rbSammelAktuel_Checked(object sender, RoutedEventArgs e)
        {
            if (!mbLoaded) return;
            mOption = 0;
            cbSammel.IsEnabled = false;
        }

        private void rbNeuSU_Checked(object sender, RoutedEventArgs e)
        {
            if (!mbLoaded) return;
            mOption = 1;
            cbSammel.IsEnabled = false;
        }

        private void rbNeuSL_Checked(object sender, RoutedEventArgs e)
        {
            if (!mbLoaded) return;
            mOption = 2;
            cbSammel.IsEnabled = false;
        }

        private void rbSammel_Checked(object sender, RoutedEventArgs e)
        {
            if (!mbLoaded) return;
            mOption = 3;
            // Only choice 3 enables the combo box; the other handlers disable it.
            cbSammel.IsEnabled = true;
        }

        private void cbSammel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem cbi = cbSammel.SelectedItem as ComboBoxItem;
            // If the Tag does not parse, TryParse sets mSammelID to 0.
            int.TryParse(cbi.Tag.ToString(), out mSammelID);
        }
    }
}
