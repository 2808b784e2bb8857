using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.QRWiz
{
    /// <summary>
    /// Start page of the QR wizard: explains the pairing.
    /// </summary>
    public partial class Start : MibelixWizardPage
    {
        public Start()
        {
            InitializeComponent();
        }

        public override bool OnLoad()
        {
            return true;
        }

        public override bool Plausi()
        {
            return true;
        }
    }
}
