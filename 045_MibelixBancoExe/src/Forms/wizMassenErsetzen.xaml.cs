using Mibelix.Banco.Wizard;
using Mibelix.Banco.WpfControls;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Seite "Ersetzen" der Massenänderungen (frmSammelMassen): neuer Betrag und neuer
    /// Verwendungszweck für alle bzw. die markierten Aufträge. Leere Felder bleiben unverändert.
    /// </summary>
    public partial class wizMassenErsetzen : MibelixWizardPage
    {
        public wizMassenErsetzen()
        {
            InitializeComponent();
            mibelixZahl.Modus = MibelixZahlform.MibelixZahlModus.SAMassen;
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

        #region Eigenschaften
        /// <summary>
        /// Neuer Betrag im Standardformat, "" wenn keiner eingegeben ist.
        /// </summary>
        public string Betrag
        {
            get { return mibelixZahl.Betrag; }
        }

        /// <summary>
        /// Neuer Verwendungszweck, "" wenn keiner eingegeben ist.
        /// </summary>
        public string VWZ
        {
            get { return mibelixZahl.Vwz; }
        }

        /// <summary>
        /// true: der Betrag wird zum bisherigen Betrag addiert statt ihn zu ersetzen.
        /// </summary>
        public bool AddBetrag
        {
            get { return chkAddBetrag.IsChecked == true; }
        }
        #endregion
    }
}
