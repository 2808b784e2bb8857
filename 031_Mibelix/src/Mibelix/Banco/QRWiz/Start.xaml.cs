using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.QRWiz
{
    /// <summary>
    /// Startseite des QR-Assistenten: erklärt die Kopplung.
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
