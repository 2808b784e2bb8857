/*
 * Dialog with two radio buttons and OK and Cancel in the bottom toolbar. rbNew sets Option to 1
 * and rbOld sets it to 0. The caller reads DialogResult and Option after the dialog closes.
 */
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;
using System.Windows;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaction logic for frmAuswSave.xaml
    /// </summary>
    public partial class frmAuswSave : MibelixFormBase
    {
        /// <summary>
        /// Defaults to 1, so Option reads 1 if no radio button was clicked.
        /// </summary>
        private int mOption = 1;

        public int Option
        {
            get { return mOption; }
            set { mOption = value; }
        }
        public frmAuswSave()
        {
            InitializeComponent();
            this.Background = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.Standard);
            tbUnten.Background = this.Background;
            Owner = Global.MainWin;

            tbUnten.Add("_OK", "ok");
            tbUnten.Add("_Abbrechen", "cancel");
        }
        #region toolbar unten
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    // On a window shown with ShowDialog, setting DialogResult also closes it, so
                    // ok needs no explicit Close.
                    this.DialogResult = true;
                    break;
                case "cancel":
                    this.DialogResult = false;
                    this.Close();
                    break;
            }
        }
        #endregion
        private void rbNew_Click(object sender, RoutedEventArgs e)
        {
            mOption = 1;
        }

        private void rbOld_Click(object sender, RoutedEventArgs e)
        {
            mOption = 0;
        }
    }
}
