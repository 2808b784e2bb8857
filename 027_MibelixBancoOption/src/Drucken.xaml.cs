/*
 * Print options page that builds flag rows for general printing, multi-line transaction printing
 * and receipt printing into optDruck. The spBeleg panel with the receipts-per-page combo follows
 * the rows. ShowOptions rebuilds the list from the flags and the expert switch on construction and
 * whenever Expert is set. SaveOptions stores the combo choice and then the flag rows.
 */
using Mibelix.Banco;
using Mibelix.Banco.Wizard;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Option
{
    public partial class Drucken : MibelixWizardPage
    {
        private bool mExpert = false;

        public Drucken( bool Expert )
        {
            InitializeComponent();
            mExpert = Expert;
            ShowOptions();
        }

        public bool Expert
        {
            set
            {
                mExpert = value;
                ShowOptions();
            }
        }

        public Grid GetGrid()
        {
            return grd;
        }

        public override bool OnLoad()
        {
            return (true);
        }

        public override bool Plausi()
        {
            return (true);
        }

        public void OnWizardBackClick()
        {

        }

        public void OnWizardForwardClick()
        {

        }

        public void SaveOptions()
        {
            // Combo index 0..2 is stored as 1..3 receipts per page.
            BralaLia.Setting.DruckBelegProSeite = cboBeleg.SelectedIndex + 1;
            optDruck.Save();
        }

        #region private


        private void ShowOptions()
        {
            optDruck.Clear();
            optDruck.AddHeader("Drucken - Allgemein");
            AddOption(BralaLia.mibelixFlags.UmsDruckEndToEndId, "Beim Drucken der Details oder mehrzeiligem Druck die EndToEndId (Referenz) mitdrucken");
            AddOption(BralaLia.mibelixFlags.DruckDatumUhrzeit, "Im Druckkopf auch aktuelles Datum und Uhrzeit drucken");
            AddOption(BralaLia.mibelixFlags.DruckBetrFarbig, "Bei Umsatz-Druck negative Beträge rot drucken", true);
			AddOption(BralaLia.mibelixFlags.DruckKontoinhaber, "Im Druckkopf bei den Konto-Daten auch den Kontoinhaber mit drucken", true);

			optDruck.AddHeader("Mehrzeiliger Umsatz-Druck");
			// The full-name row is added only in expert mode.
			AddOption(BralaLia.mibelixFlags.DruckUmsKategorie, "Bei mehrzeiligem Umsatz-Druck Kategorie drucken", false);
			AddOption(BralaLia.mibelixFlags.DruckUmsKatFull, "Bei mehrzeiligem Umsatz-Druck vollen Kategorie-Namen drucken", true);

			optDruck.AddHeader("Belegdruck");
            AddOption(BralaLia.mibelixFlags.DruckBeleg, "Automatisch Belegdruck vorschlagen, wenn Zahlungen übermittelt wurden");
            AddOption(BralaLia.mibelixFlags.DruckBelegLast, "Beim Belegdruck auch Lastschriften drucken");
            AddOption(BralaLia.mibelixFlags.BelegSammelDetails, "Beim Belegdruck von Sammelaufträgen auch die Details der Einzelaufträge drucken", true);

            // spBeleg is detached from the grid before being placed in the list, since a WPF
            // element can have only one parent.
            grd.Children.Remove(spBeleg);
            optDruck.AddContainer(spBeleg);
            spBeleg.Margin = new Thickness(0, 5, 0, 0);
            // Only 1 and 2 are used as stored; anything else, including 3, selects the third
            // entry. For example, a stored 0 selects index 2 and is saved back as 3.
            int anz = BralaLia.Setting.DruckBelegProSeite;
            if (anz < 1 || anz > 2)
                anz = 3;

            cboBeleg.SelectedIndex = anz - 1;
        }

		private void AddOption(BralaLia.mibelixFlags flag, string Text, bool OnlyExpert)
		{
			// In normal mode, expert-only rows are skipped entirely rather than hidden.
			if (!OnlyExpert || mExpert)
			{
				OptionControl oc = new OptionControl(flag, Text);
				optDruck.Add(oc);
			}
		}

		/// <summary>
		/// This works like the three-argument overload, but the row is added first and then enabled
		/// or disabled, so it stays visible even when Enabled is false.
		/// </summary>
		private void AddOption(BralaLia.mibelixFlags flag, string Text, bool OnlyExpert, bool Enabled)
		{
			if (!OnlyExpert || mExpert)
			{
				OptionControl oc = new OptionControl(flag, Text);
				optDruck.Add(oc);
				oc.IsEnabled = Enabled;
			}
		}


		/// <summary>
		/// Shorthand for a row shown in both normal and expert mode.
		/// </summary>
		private void AddOption(BralaLia.mibelixFlags flag, string Text)
		{
			AddOption(flag, Text, false);
		}

		
		#endregion
	}
}
