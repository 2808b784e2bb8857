using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.QRWiz
{
    /// <summary>
    /// Page of the QR wizard: note on installing the app.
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
