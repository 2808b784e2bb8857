using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Seite "Datum/Turnus" der Massenänderungen wiederkehrender Zahlungen: neues erstes
    /// Ausführungsdatum und/oder neuer Turnus.
    /// </summary>
    public partial class wizSAVMassDatum : MibelixWizardPage
    {
        public wizSAVMassDatum()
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

        /// <summary>
        /// Füllt die Turnus-Auswahl wie in frmSammelNeu.
        /// </summary>
        public void FillTurnus()
        {
            clsSammel.FillTurnusCombo(cboTurnus);
            if (cboTurnus.Items.Count > 0 && cboTurnus.SelectedIndex < 0)
                cboTurnus.SelectedIndex = 0;
        }

        /// <summary>
        /// Gewählter Turnus als gespeicherter Wert der Spalte Zahlungen.Turnus ("einmalig" = 0).
        /// </summary>
        public int Turnus
        {
            get { return clsSammel.GetTurnusAsLong(cboTurnus.SelectedIndex, false); }
        }
    }
}
