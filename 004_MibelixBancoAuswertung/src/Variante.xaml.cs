/*
 * Offers the evaluation variants as radio buttons and pushes the chosen one into the shared
 * evaluation state and the other wizard pages. Each button's Checked handler goes to SetVariante,
 * which updates Global.gAusw, the form in Global.gfrmAusw, its account page k and its page vo.
 * SelectVariante drives the same path from code, and Plausi turns the variant into the flag for
 * showing individual bookings.
 */
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Wizard;
using Mibelix.Banco;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Controls;

namespace Mibelix.Banco.Auswertung
{
    /// <summary>
    /// Interaction logic for Variante.xaml
    /// </summary>
    public partial class Variante : MibelixWizardPage
    {
        /// <summary>
        /// Declared here but not read by the methods in this class.
        /// </summary>
        bool bFillKonten = false;
        public Variante()
        {
            InitializeComponent();
        }

        public System.Windows.Controls.Grid GetGrid()
        {
            return grd;
        }
        public override bool OnLoad()
        {
            return true;
        }
        public override bool Plausi()
        {
            // Only the two Umsätze variants turn on AnzeigeUms; every other listed variant turns
            // it off. A variant not listed leaves it unchanged.
            switch (Global.gAusw.Variante)
            {
                case Global.eVariante.EinAus:
                case Global.eVariante.Kontostand:
                case Global.eVariante.KategorieVergleich:
                case Global.eVariante.EmpfängerVergleich:
                case Global.eVariante.Ein:
                case Global.eVariante.Aus:
                    Global.gAusw.AnzeigeUms = false;
                    break;
                case Global.eVariante.KategorieUmsätze:
                case Global.eVariante.EmpfängerUmsätze:
                    Global.gAusw.AnzeigeUms = true;
                    break;
             }
            return true;
        }
        private void rbEin_Checked(object sender, RoutedEventArgs e)
        {
            SetVariante(Global.eVariante.Ein);            
        }

        private void rbAus_Checked(object sender, RoutedEventArgs e)
        {
            SetVariante(Global.eVariante.Aus);
        }

        private void rbEinAus_Checked(object sender, RoutedEventArgs e)
        {
            SetVariante(Global.eVariante.EinAus);
        }

        private void rbKto_Checked(object sender, RoutedEventArgs e)
        {
            SetVariante(Global.eVariante.Kontostand);
        }

        private void rbKat_Checked(object sender, RoutedEventArgs e)
        {
            SetVariante(Global.eVariante.KategorieVergleich);
        }
        private void rbKatBuch_Checked(object sender, RoutedEventArgs e)
        {
            SetVariante(Global.eVariante.KategorieUmsätze);
        }
        private void rbEmpf_Checked(object sender, RoutedEventArgs e)
        {
            SetVariante(Global.eVariante.EmpfängerVergleich);
        }
        private void rbEmpfBuch_Checked(object sender, RoutedEventArgs e)
        {
            SetVariante(Global.eVariante.EmpfängerUmsätze);
        }
        public void SetVariante(Global.eVariante eV)
        {
            // Nothing happens until Global.gbLoad is set, so radio changes before then leave the
            // variant and the other pages alone.
            if (!Global.gbLoad) return;
            
            if (Global.gAusw != null) 
                Global.gAusw.Variante = eV;
            if (Global.gfrmAusw != null)
            {
                Global.gfrmAusw.SetAuswertung();
                // The chkNoSaldo box on the vo page is visible only for Kontostand.
                Global.gfrmAusw.vo.chkNoSaldo.Visibility = eV==Global.eVariante.Kontostand?Visibility.Visible:Visibility.Hidden;
            }
            // For the four listed variants the account page recomputes whether the inactive
            // checkbox is shown and refills its grid with the matching type mask. For the others
            // it only hides that checkbox, and the grid is not refilled.
            switch (eV)
            {
                case Global.eVariante.EinAus:
                case Global.eVariante.Kontostand:
                case Global.eVariante.Aus:
                case Global.eVariante.Ein:
                    Global.gfrmAusw.k.ShowInaktivKonten();
                    break;
                default: Global.gfrmAusw.k.chkInaktivKonto.Visibility = Visibility.Hidden;
                    break;

            }
            // Right after the refill in ChangeStart mode, all rows are unticked, so the saved
            // account selection is ticked again here.
            if(Global.gModus==Global.eModus.ChangeStart)
                Global.gfrmAusw.k.SetKonten();
            // Passes true only for KategorieVergleich, so the vo page sets its columns for that
            // variant.
            Global.gfrmAusw.vo.SetColumns(eV == Global.eVariante.KategorieVergleich);
        }
        public void SelectVariante(Global.eVariante eV)
        {
            // Ticks the radio button that matches the variant; a variant not listed here ticks
            // none.
            switch(eV)
            {
                case Global.eVariante.Aus:
                    rbAus.IsChecked = true;
                    break;
                case Global.eVariante.Ein:
                    rbEin.IsChecked = true;
                    break;
                case Global.eVariante.EinAus:
                    rbEinAus.IsChecked = true;
                    break;
                case Global.eVariante.Kontostand:
                    rbKto.IsChecked = true;
                    break;
                case Global.eVariante.KategorieVergleich:
                    rbKat.IsChecked = true;
                    break;
                case Global.eVariante.EmpfängerVergleich:
                    rbEmpf.IsChecked = true;
                    break;
                case Global.eVariante.KategorieUmsätze:
                    rbKatBuch.IsChecked = true;
                    break;
                case Global.eVariante.EmpfängerUmsätze:
                    rbEmpfBuch.IsChecked = true;
                    break;

            }
            // Called explicitly because WPF raises Checked only when a button changes state, so a
            // button that was already ticked would not apply the variant.
            SetVariante(eV);
        }
    }
}
