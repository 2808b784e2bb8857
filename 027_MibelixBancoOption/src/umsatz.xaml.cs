/*
 * Builds the wizard page that lists the Umsatz options as OptionControl rows in optUms, grouped
 * under two headers. ShowOptions rebuilds the list from scratch when the constructor runs and
 * whenever Expert is assigned, and it adds expert-only rows only while mExpert is true. Saving
 * goes through SaveOptions to optUms.Save. OnLoad and Plausi accept the page without any checks.
 */
using Mibelix.Banco.Controls;
using Mibelix.Banco.Wizard;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Option
{
    /// <summary>
    /// Interaction logic for umsatz.xaml
    /// </summary>
    public partial class Umsatz : MibelixWizardPage
    {
        private bool mExpert = false;

        public Umsatz(bool Expert)
        {
            InitializeComponent();

            // mExpert must be set before ShowOptions, because the expert filter in AddOption reads
            // it while the list is built.
            mExpert = Expert;

            ShowOptions();
        }

        public Grid GetGrid()
        {
            return this.grd;
        }

        public override bool OnLoad()
        {
            return true;
        }

        public override bool Plausi()
        {
            return true;
        }

        public bool Expert
        {
            // Write-only. Each assignment clears and rebuilds the list, so expert rows appear or
            // disappear at once.
            set
            {
                mExpert = value;
                ShowOptions();
            }
        }

        public void SaveOptions()
        {
            optUms.Save();
        }

        private void ShowOptions()
        {
            // Clearing first keeps repeated calls from stacking duplicate headers and rows.
            optUms.Clear();

            optUms.AddHeader("Umsatz-Abruf");
            AddOption(BralaLia.mibelixFlags.UmsNeuShow, "Zeige Fenster 'Neue Umsätze' nach Abruf");
            AddOption(BralaLia.mibelixFlags.SaldoCheck, "Automatische Korrekturbuchung, wenn Online-Buchung fehlt", true);
            AddOption(BralaLia.mibelixFlags.ShowMsgKorrekturbuchung, "Warnung anzeigen, wenn automatische Korrekturbuchung erzeugt wird", true);
            AddOption(BralaLia.mibelixFlags.UmsReadManual, "Neue Umsätze müssen manuell als gelesen bestätigt werden", true);
            AddOption(BralaLia.mibelixFlags.UmsCheckLas, "Unbekannte Lastschriften automatisch farblich markieren", true);
            AddOption(BralaLia.mibelixFlags.PayPalDetailsAbruf, "PayPal: Beim Umsatz-Abruf zu jedem Umsatz auch die Details abrufen");
            AddOption(BralaLia.mibelixFlags.CamtEinzelposten, "Beim Umsatz-Abruf im CAMT-Format falls vorhanden Einzelposten statt Sammelposten buchen");

            optUms.AddHeader("Umsatz-Anzeige");
            AddOption(BralaLia.mibelixFlags.UmsMehrzeilig, "Mehrzeilige Anzeige als Standard beim Öffnen der Umsätze", true);
            AddOption(BralaLia.mibelixFlags.UmsShowOffen, "Umsatzvorschau direkt bei den Umsätzen anzeigen", true, BralaLia.mibelixFunctions.UmsVorschau);
            AddOption(BralaLia.mibelixFlags.UmsPayPalShowAll, "PayPal-Umsätze ausführlich anzeigen", true);
            AddOption(BralaLia.mibelixFlags.UmsRegelAssAuto, "Regel-Assistent automatisch anzeigen, wenn Kategorie zugewiesen wurde");
        }

        /// <summary>
        /// A row is added when it is not expert-only or the page is in expert mode. For example,
        /// OnlyExpert true with mExpert false skips the row.
        /// </summary>
        private void AddOption(BralaLia.mibelixFlags flag, string Text, bool OnlyExpert)
        {
            if (!OnlyExpert || mExpert)
            {
                OptionControl o = new OptionControl(flag, Text);
                this.optUms.Add(o);
            }
        }

        /// <summary>
        /// Shorthand for a row shown in every mode.
        /// </summary>
        private void AddOption(BralaLia.mibelixFlags flag, string Text)
        {
            AddOption(flag, Text, false);
        }

        /// <summary>
        /// Used for rows tied to a BralaLia.mibelixFunctions value. The expert filter is the same
        /// as in the three-argument overload.
        /// </summary>
        private void AddOption(BralaLia.mibelixFlags flag, string Text, bool OnlyExpert, BralaLia.mibelixFunctions func)
        {
            if (!OnlyExpert || mExpert)
            {
                if (BralaLia.IsAllowed(func, false))
                {
                    OptionControl o = new OptionControl(flag, Text);
                    this.optUms.Add(o);
                }
                else
                {
                    OptionControl o = new OptionControl(flag, Text);
                    this.optUms.Add(o);
                }
            }
        }
    }
}
