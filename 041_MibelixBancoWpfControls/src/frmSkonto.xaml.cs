using Mibelix.Banco;
using Mibelix.Banco.Option;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.WpfControls
{
    /// <summary>
    /// Interaktionslogik für frmSkonto.xaml
    /// </summary>
    public partial class frmSkonto : Window
    {
        private string mSkonto;

        private string mBetrag;

        private string mWaehrung;

        public frmSkonto(string skonto, string betrag, string waehrung)
        {
            InitializeComponent();
            Owner = Global.Owner;

            mSkonto = skonto;
            mBetrag = betrag;
            mWaehrung = waehrung;

            // Only an empty string or exactly "0,00" becomes the placeholder "x,xx"; an empty
            // currency becomes EUR.
            if (mBetrag == "" || mBetrag == "0,00") mBetrag = "x,xx";
            if (mWaehrung == "") mWaehrung = "EUR";
            Background = Option.BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.Hintergrund);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            ComboBoxItem cbi = cboSkonto.SelectedItem as ComboBoxItem;
            // Stores the template from Tag, not the rendered text, so it can be filled with other
            // values later.
            BralaLia.Setting.SkontoText = cbi.Tag.ToString();
            BralaLia.Flag.ZahlSkontoInVwz = chkSkonto.IsChecked.Value;
            Close();
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            // Copies the rendered text as shown, not the template.
            Clipboard.SetText(cboSkonto.Text);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            chkSkonto.IsChecked = BralaLia.Flag.ZahlSkontoInVwz;

            string skonto = BralaLia.Setting.SkontoText;
            // A stored text shorter than 5 characters is replaced by the default.
            if (string.IsNullOrEmpty(skonto) || skonto.Length < 5)
            {
                skonto = Global.SKONTO_TEXT;
            }

            // The stored or default template goes in first and is selected as index 0; the presets
            // follow, and AddItem skips any whose template is already listed.
            AddItem (skonto);

            cboSkonto.SelectedIndex = 0;

            AddItem("abzgl. @%@ % Skonto");
            AddItem("abzgl. @B@ @W@ Skonto");
            AddItem("Betrag abzgl. @%@ % Skonto");
            AddItem("Betrag abzgl. @B@ @W@ Skonto");
            AddItem("Abzueglich @%@ % Skonto");
            AddItem("Abzueglich @B@ @W@ Skonto");
            AddItem("Betrag abzueglich @%@ % Skonto");
            AddItem("Betrag abzueglich @B@ @W@ Skonto");
            AddItem("Abzueglich @%@ % = @B@ @W@ Skonto");
            AddItem("Betrag abzueglich @%@ % = @B@ @W@ Skonto");
        }

        /// <summary>
        /// Tag holds the template with its @…@ placeholders, Content the text rendered with the
        /// current values; duplicates are detected by Tag.
        /// </summary>
        private void AddItem(string text)
        {
            foreach (ComboBoxItem item in cboSkonto.Items)
            {
                if (item.Tag.ToString() == text)
                {
                    return;
                }
            }

            ComboBoxItem cbi = new ComboBoxItem();
            cbi.Content = Global.SkontoText(mSkonto, mBetrag, mWaehrung, text);
            cbi.Tag = text;
            cboSkonto.Items.Add(cbi);
        }
    }
}
