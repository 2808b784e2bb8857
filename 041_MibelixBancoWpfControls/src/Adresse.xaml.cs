/*
 * A wizard page whose constructor builds the XAML content and then calls ShowAdresse; OnLoad and
 * Plausi both return true, so neither loading nor the plausibility check ever stops the wizard on
 * this page.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Mibelix.Banco;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.WpfControls;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.WpfControls
{
    /// <summary>
    /// Interaction logic for Adresse.xaml
    /// </summary>
    public partial class Adresse : MibelixWizardPage
    {
        public Adresse()
        {
            InitializeComponent();
            ShowAdresse();
        }//constructor

        /// <summary>
        /// Gives callers of this page direct access to the grid named grd in the XAML.
        /// </summary>
        public Grid GetGrid()
        {
            return grd;
        }//GetGrid

        public override bool OnLoad()
        {
            return true;
        }//OnLoad

        public override bool Plausi()
        {
            return true;
        }//Plausi

        public void OnWizardBackClick()
        {
        }
        public void OnWizardForwardClick()
        {

        }
        public void Save()
        {

        }
        private void ShowAdresse()
        {
        }//ShowAdresse

    }//class
}//namespace
