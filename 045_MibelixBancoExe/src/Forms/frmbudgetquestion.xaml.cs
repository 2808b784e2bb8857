/*
 * Shows a question in a modal OK/Cancel dialog with two radio buttons, and exposes which one is
 * checked through Option. The caller reads Option after the dialog closes and checks DialogResult
 * to tell OK from Cancel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaction logic for frmBudgetQuestion.xaml
    /// </summary>
    public partial class frmBudgetQuestion : MibelixFormBase
    {
        /// <summary>
        /// Starts at 0, the same value the first radio button sets, so Option reads 0 if neither
        /// Checked handler has run.
        /// </summary>
        int _Option = 0;

        public frmBudgetQuestion(string sQuestion)
        {
            InitializeComponent();
            this.Owner = Global.MainWin;

            this.Background = Mibelix.Banco.Option.BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.Windows);

            tbUnten.Background = this.Background;

            this.lblQuestion.Text = sQuestion;
            // The keys "ok" and "cancel" must match the cases in tbUnten_Click.
            this.tbUnten.Add("_OK", "ok");
            this.tbUnten.Add("_Abbrechen", "cancel");
        }

        public int Option
        {
            get
            {
                return _Option;
            }
        }

        private void tbUnten_Click(string key)
        {
            // Any other key falls through and leaves the dialog open.
            switch (key)
            {
                case "ok":
                    this.DialogResult = true;
                    this.Close();
                    break;
                case "cancel":
                    // DialogResult stays unset here, so ShowDialog returns false.
                    this.Close();
                    break;
            }
        }

        private void rbOption1_Checked(object sender, RoutedEventArgs e)
        {
            this._Option = 0;
        }

        private void rbOption2_Checked(object sender, RoutedEventArgs e)
        {
            // The last radio button checked decides the value; its handler overwrites the value
            // set by the other button.
            this._Option = 1;
        }
    }
}
