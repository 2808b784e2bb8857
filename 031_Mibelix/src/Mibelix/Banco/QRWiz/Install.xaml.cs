using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.QRWiz
{
    /// <summary>
    /// Seite des QR-Assistenten: Hinweis zur Installation der App.
    /// </summary>
    public partial class Install : MibelixWizardPage
    {
        public Install()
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
