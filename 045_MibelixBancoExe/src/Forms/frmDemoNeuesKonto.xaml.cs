using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaktionslogik für frmDemoNeuesKonto.xaml
    /// </summary>
    public partial class frmDemoNeuesKonto : MibelixFormBase
    {
        /// <summary>
        /// Mit Result=true wird ausgedrückt, dass neue Kontoeinträge verwendet werden sollen
        /// </summary>
        public bool Result = false;
        /// <summary>
        /// Mit DemoDaten=true soll das neue Konto Demodaten bekommen
        /// </summary>
        public bool DemoDaten = false;
        /// <summary>
        /// Initialisierung des Dialogs
        /// </summary>
        public frmDemoNeuesKonto()
        {
            InitializeComponent();
            tbUnten.Add("Ok", "ok");
            tbUnten.Add("Abbrechen", "cancel");
        }

        private void tbUnten_Click(string key)
        {
            // Read on both buttons, so DemoDaten reflects the radio choice even on cancel; callers
            // should check Result first.
            DemoDaten = optDemo.IsChecked.Value;
            switch (key)
            {
                case "ok":
                    Result = true;
                    break;
                case "cancel":
                    Result = false;
                    break;
            }
            this.Close();
        }
    }
}
