/*
 * Window that fills its bottom bar with _Ok and _Abbrechen entries under the keys "ok" and
 * "cancel", which tbUnten_Click receives.
 */
using System.Windows;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaction logic for frmtemp.xaml
    /// </summary>
    public partial class frm : MibelixFormBase
    {
        public frm()
        {
            InitializeComponent();
            tbUnten.Add("_Ok", "ok");
            tbUnten.Add("_Abbrechen", "cancel");
        }
        private void tbUnten_Click(string key)
        {

        }
    }
}
