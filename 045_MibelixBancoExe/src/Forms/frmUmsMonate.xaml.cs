/*
 * Asks the user for a number of months from 1 to 24 and leaves it in Monate, which the caller
 * reads after the window closes. Window_Loaded fills the combo box and preselects a default; ok
 * parses the selection back into Monate, and cancel sets it to 0.
 */
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Controls;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaktionslogik für frmUmsMonate.xaml
    /// </summary>
    public partial class frmUmsMonate : Window
    {
        /// <summary>
        /// read only, Monate enthält die Eingabe des Dialogs 
        /// </summary>
        public int Monate = 0;
        /// <summary>
        /// frmUmsMonate CTOR= Initialisierung des Dialogs
        /// </summary>
        public frmUmsMonate()
        {
            InitializeComponent();
            tbUnten.Add("_Ok", "ok");
            tbUnten.Add("_Abbrechen", "cancel");
        }

        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    Monate = MibelixProcs.StringToInt(cboMonate.SelectedItem.ToString());
                    break;
                case "cancel":
                    Monate = 0;
                    break;
            }
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The upper bound 25 yields the entries "1" to "24".
            for(int i=1;i<25;i++)
            {
                cboMonate.Items.Add(i.ToString());
            }
            // Index 5 is the sixth entry, "6", so six months is the default.
            cboMonate.SelectedIndex = 5;
        }

    }
}
