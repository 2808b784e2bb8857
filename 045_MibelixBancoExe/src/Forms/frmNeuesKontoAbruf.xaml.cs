/*
 * Small dialog whose public fields are read by the caller after it closes. `Result` tells whether
 * Ok was pressed, and `Abruf` holds the state of the `optAbruf` option.
 */
using System.Windows;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaktionslogik für frmNeuesKontoAbruf.xaml
    /// </summary>
    public partial class frmNeuesKontoAbruf
    {
        public bool Result = false; // : Rückgabe
        public bool Abruf = false;  // : Rückgabe

        public frmNeuesKontoAbruf()
        {
            InitializeComponent();
            // The toolbar button keys registered here are the keys that `tbUnten_Click` switches
            // on.
            tbUnten.Add("Ok", "ok");
            tbUnten.Add("Abbrechen", "cancel");
            this.Background = Mibelix.Banco.Option.BralaLia.Serializer.Colors.Farben.GetColor(Mibelix.Banco.Serialize.BanCoColors.eColors.Banking);
        }
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    {
                        Result = true;
                        Abruf = optAbruf.IsChecked.Value;
                        break;
                    }

                case "cancel":
                    {
                        Result = false;
                        break;
                    }
            }
            // Both buttons close the window; only the result flags differ.
            Close();
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Copies the option again on unload, so `Abruf` reflects the option even after Cancel.
            Abruf = optAbruf.IsChecked.Value;
        }
    }
}
