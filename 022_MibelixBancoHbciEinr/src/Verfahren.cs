/*
 * Lets the wizard user pick one of four security procedures and writes that choice into the shared
 * Global state. The constructor builds the four radio buttons and wires each one to Opt_Checked.
 * Every change of selection sets Global.Verfahren, Global.Medium and Global.Modus together and
 * shows or hides the wizard's medium page. OnLoad turns the stored Global.Verfahren back into a
 * checked button, and Plausi lets the page be left only once some button is checked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Hbci.Einr
{
    /// <summary>
    /// Seite "Verfahren": PIN/TAN, Chipkarte, neue oder vorhandene Schlüsseldatei. Setzt
    /// Global.Verfahren; bei PIN/TAN gibt es kein Sicherheitsmedium, die Seite "Medium" entfällt.
    /// </summary>
    public class Verfahren : MibelixWizardPage
    {
        /// <summary>
        /// Wizard that owns this page; Opt_Checked uses it to show or hide the medium page and
        /// skips that step when it is null.
        /// </summary>
        private frmWizard mWiz;
        public RadioButton optPinTan = new RadioButton();
        public RadioButton optChipkarte = new RadioButton();
        public RadioButton optNeueDatei = new RadioButton();
        public RadioButton optAlteDatei = new RadioButton();

        /// <summary>
        /// All four buttons share the group name "Verfahren", so checking one unchecks the others,
        /// and all of them report to the same handler.
        /// </summary>
        public Verfahren(frmWizard wiz)
        {
            mWiz = wiz;
            StackPanel sp = new StackPanel();
            sp.Margin = new Thickness(10);
            TextBlock tb = new TextBlock();
            tb.Text = "Bitte wählen Sie das Sicherheitsverfahren Ihres Bankzugangs:";
            tb.Margin = new Thickness(0, 0, 0, 15);
            sp.Children.Add(tb);
            optPinTan.Content = "PIN/TAN";
            optChipkarte.Content = "Chipkarte";
            optNeueDatei.Content = "Neue Schlüsseldatei erstellen";
            optAlteDatei.Content = "Vorhandene Schlüsseldatei verwenden";
            foreach (RadioButton opt in new RadioButton[] { optPinTan, optChipkarte, optNeueDatei, optAlteDatei })
            {
                opt.GroupName = "Verfahren";
                opt.Margin = new Thickness(0, 0, 0, 8);
                opt.Checked += Opt_Checked;
                sp.Children.Add(opt);
            }
            Content = sp;
        }

        /// <summary>
        /// Reads the state of all four buttons in a fixed order instead of using the sender. For
        /// example, NeueDatei gives Medium DISK, Modus RDH and a visible medium page, while PinTan
        /// gives NONE, HBCI_PIN_TAN and a collapsed page.
        /// </summary>
        private void Opt_Checked(object sender, RoutedEventArgs e)
        {
            if (optPinTan.IsChecked == true) Global.Verfahren = Global.einrTyp.PinTan;
            else if (optChipkarte.IsChecked == true) Global.Verfahren = Global.einrTyp.Chipkarte;
            else if (optNeueDatei.IsChecked == true) Global.Verfahren = Global.einrTyp.NeueDatei;
            else if (optAlteDatei.IsChecked == true) Global.Verfahren = Global.einrTyp.AlteDatei;
            // Medium und Modus zum Verfahren; Chipkarte und Datei setzen den Modus auf der Seite "Medium"
            Global.Medium = Global.Verfahren == Global.einrTyp.PinTan ? HbMedium.NONE : Global.Verfahren == Global.einrTyp.Chipkarte ? HbMedium.CHIP : HbMedium.DISK;
            Global.Modus = Global.Verfahren == Global.einrTyp.PinTan ? HbSecModus.HBCI_PIN_TAN : HbSecModus.RDH;
            if (mWiz != null)
                mWiz.SetMediumVisible(Global.Verfahren == Global.einrTyp.PinTan ? Visibility.Collapsed : Visibility.Visible);
        }

        /// <summary>
        /// Zeigt die Wahl, die in Global.Verfahren steht
        /// </summary>
        public override bool OnLoad()
        {
            // Setting IsChecked raises Checked and so runs Opt_Checked, which rewrites Medium and
            // Modus from the stored choice. Any unlisted value, including the default, falls back
            // to PIN/TAN.
            switch (Global.Verfahren)
            {
                case Global.einrTyp.Chipkarte: optChipkarte.IsChecked = true; break;
                case Global.einrTyp.NeueDatei: optNeueDatei.IsChecked = true; break;
                case Global.einrTyp.AlteDatei: optAlteDatei.IsChecked = true; break;
                default: optPinTan.IsChecked = true; break;
            }
            return true;
        }

        /// <summary>
        /// Only requires that some button is checked; the choice itself is already in Global
        /// through Opt_Checked.
        /// </summary>
        public override bool Plausi()
        {
            return optPinTan.IsChecked == true || optChipkarte.IsChecked == true || optNeueDatei.IsChecked == true || optAlteDatei.IsChecked == true;
        }
    }
}
