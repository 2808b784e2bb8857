using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Seite "Gruppen" der Massenänderungen wiederkehrender Zahlungen: Zahlungen, deren
    /// Verwendungszweck txtVWZ enthält, bekommen die gewählte Gruppe.
    /// </summary>
    public partial class wizSAVMassGruppen : MibelixWizardPage
    {
        public wizSAVMassGruppen()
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
        /// Füllt die Auswahl mit den Gruppen der wiederkehrenden Zahlungen (ohne "alle").
        /// </summary>
        public void FillGruppen()
        {
            clsSammel.FillGruppenCombo(cboGruppe, false);
            if (cboGruppe.Items.Count > 0 && cboGruppe.SelectedIndex < 0)
                cboGruppe.SelectedIndex = 0;
        }

        /// <summary>
        /// ID der gewählten Gruppe, 0 ohne Auswahl.
        /// </summary>
        public int ID
        {
            get
            {
                cboMultiPayGruppe gr = cboGruppe.SelectedItem as cboMultiPayGruppe;
                return gr == null ? 0 : gr.ID;
            }
        }
    }
}
