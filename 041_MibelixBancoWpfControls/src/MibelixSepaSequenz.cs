/*
 * A combo box offering four SEPA direct debit sequence types under German labels. It translates
 * between the selected position and the SEPA codes FRST, RCUR, FNAL and OOFF, so the order of the
 * added items must match the index checks in Sequenz.
 */
using System;
using System.Windows.Controls;

namespace Mibelix.Banco.WpfControls
{
    public class MibelixSepaSequenz : ComboBox
    {
        public MibelixSepaSequenz()
        {
            try
            {
                Items.Add("Erstmalig");
                Items.Add("Wiederkehrend");
                Items.Add("Letztmals");
                Items.Add("Einmalig");
                SelectedIndex = 0;
                Text = "Erstmalig";
            }
            catch(Exception)
            {
            }
        }
        public string Sequenz
        {
            get
            {     
                // Any index other than 0 to 2, including -1 for no selection, reads as OOFF.
                if (SelectedIndex == 0) return "FRST";
                else if (SelectedIndex == 1) return "RCUR";
                else if (SelectedIndex == 2) return "FNAL";
                else return "OOFF";          
               
            }
            set
            { 
                // Unknown codes, and null, select the fourth item, Einmalig.
                if (value == "FRST") SelectedIndex = 0;
                else if (value == "RCUR") SelectedIndex = 1;
                else if (value == "FNAL") SelectedIndex = 2;
                else SelectedIndex = 3;
            }
        }
    }
}
