using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Seite "Suchen &amp; ersetzen" der Massenänderungen: Suchtext, Ersatztext und die Felder
    /// (Betrag, Verwendungszweck), in denen ersetzt wird. frmSammelMassen liest die Elemente direkt.
    /// </summary>
    public partial class wizSAVMassSuchen : MibelixWizardPage
    {
        public wizSAVMassSuchen()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Die Eingaben prüft frmSammelMassen beim Übernehmen selbst.
        /// </summary>
        public override bool Plausi()
        {
            return true;
        }

        public override bool OnLoad()
        {
            return true;
        }
    }
}
