/*
 * A wizard page with no checks of its own: OnLoad and Plausi always return true, and GetGrid
 * returns its layout grid.
 */
using System.Windows.Controls;

using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Auswertung
{
    public partial class Spalte : MibelixWizardPage
    {
        public Spalte() : base()
        {
            InitializeComponent();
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


    }
}
