/*
 * Shows a notice after orders were added to the order list and lets the user close it with one of
 * three toolbar buttons. The caller sets Anzahl before showing the window, and Window_Loaded picks
 * the message from it. tbUnten_Click records the chosen button in SendNow or GotoAuftraege, which
 * the caller reads after the window closes. Unloading resets Anzahl to 0.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


using Mibelix.Banco.Option;
using Mibelix.Banco.Import;
using Mibelix.Banco.Exe.Pages;
using Mibelix.Banco.Backup;
using System.Xml.Serialization;
using Mibelix.Banco.Login;
using Mibelix.Banco.Update;
using Mibelix.Banco.Serialize;

using Mibelix.Banco.Chipcard;
using Mibelix.Banco.Vertraege;

using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Sammellauf;

using Mibelix.Banco.Hbci;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaction logic for frmAuftragNeu.xaml
    /// </summary>
    public partial class frmAuftragNeu : Window
    {
        public bool SendNow = false;
        public bool GotoAuftraege = false;
        public int Anzahl = 0;

        public frmAuftragNeu()
        {
            InitializeComponent();
            tbUnten.Add("_Ok", "ok");
            tbUnten.Add("_Sofort senden", "send", "senden");
            tbUnten.Add("_Auftragsliste", "liste", "auswertung");
            Owner = Global.MainWin;
        }
        #region toolbar unten

        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    break;
                case "send":
                    SendNow = true;
                    break;
                case "liste":
                    GotoAuftraege = true;
                    break;
            }
            // Every key closes the window, including ok and any unknown key, which leave both
            // flags false.
            this.Close();
        }
        #endregion

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Background = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.Standard);
            chkAnzeige.IsChecked = BralaLia.Flag.ShowAuftragNeu;
            // Anzahl 0 means one order was added; above 0 it counts due scheduled orders, for
            // example 3 gives "3 fällige Terminaufträge wurden der Auftragsliste als Überweisung
            // hinzugefügt.".
            if (Anzahl == 0) { tbText.Text = "Der Auftrag wurde zur Auftragsliste hinzugefügt."; }
            else
            {
                string txt;

                if (Anzahl == 1) txt = " fälliger Terminauftrag wurde";
                else txt = " fällige Terminaufträge wurden";
                tbText.Text = Anzahl.ToString() + txt + " der Auftragsliste als Überweisung hinzugefügt.";
                // The show-again checkbox is shown only for the single-order message and is hidden
                // when due scheduled orders are reported.
                chkAnzeige.Visibility = Visibility.Hidden;
            }
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            Anzahl = 0;
        }
    }
}
