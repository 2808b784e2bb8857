/*
 * Start page of the backup wizard, offering three choices: the current user, all data, or all data
 * with the users listed. The three radio buttons share one group. Each Checked event recomputes
 * gSaveAllData and gSaveAllUsers from all three buttons and asks the wizard form to rebuild its
 * pages. SetTexts chooses the heading from gModus, then calls CheckInfo, which hides both all-user
 * choices when gMultiBenutzer is false. OnLoad and Plausi always return true, so this page never
 * blocks the wizard.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Backup
{
    /// <summary>
    /// Startseite der Datensicherung: was gesichert wird (aktueller Benutzer, alle Daten, Benutzer
    /// aller Daten einzeln). Jede Wahl setzt gSaveAllData/gSaveAllUsers und baut die Seiten neu auf.
    /// </summary>
    public class Start : MibelixWizardPage
    {
        private TextBlock tbTitel = new TextBlock();
        private TextBlock tbInfo = new TextBlock();
        public RadioButton optAktuell = new RadioButton();
        public RadioButton optAlleDaten = new RadioButton();
        public RadioButton optBenutzer = new RadioButton();

        public Start()
        {
            StackPanel sp = new StackPanel();
            sp.Margin = new Thickness(10);
            tbTitel.TextWrapping = TextWrapping.Wrap;
            tbTitel.Margin = new Thickness(0, 0, 0, 15);
            sp.Children.Add(tbTitel);
            optAktuell.Content = "Nur die Daten des aktuellen Benutzers sichern";
            optAlleDaten.Content = "Die Daten aller Benutzer sichern";
            optBenutzer.Content = "Die Daten aller Benutzer sichern und die Benutzer anzeigen";
            foreach (RadioButton opt in new RadioButton[] { optAktuell, optAlleDaten, optBenutzer })
            {
                opt.GroupName = "Backup";
                opt.Margin = new Thickness(0, 0, 0, 8);
                opt.Checked += Opt_Checked;
                sp.Children.Add(opt);
            }
            tbInfo.TextWrapping = TextWrapping.Wrap;
            tbInfo.Margin = new Thickness(0, 10, 0, 0);
            sp.Children.Add(tbInfo);
            optAktuell.IsChecked = true;
            Content = sp;
        }

        /// <summary>
        /// Die Wahl aller Benutzer gibt es nur, wenn es mehrere Benutzer gibt
        /// </summary>
        public void CheckInfo()
        {
            Visibility vis = Global.gMultiBenutzer ? Visibility.Visible : Visibility.Collapsed;
            optAlleDaten.Visibility = vis;
            optBenutzer.Visibility = vis;
            // Checking optAktuell raises Checked if it was not already checked, which resets both
            // flags. A hidden choice therefore cannot stay in effect.
            if (!Global.gMultiBenutzer) optAktuell.IsChecked = true;
            tbInfo.Text = Global.gMultiBenutzer ? "" : "Es ist nur ein Benutzer vorhanden.";
        }

        public void SetTexts()
        {
            switch (Global.gModus)
            {
                case eModus.Umzug_Backup:
                    tbTitel.Text = "Mit diesem Assistenten sichern Sie alle Daten, um sie auf einem anderen PC wiederherzustellen.";
                    break;
                case eModus.Backup_Decrypt:
                    tbTitel.Text = "Mit diesem Assistenten sichern Sie die Datenbank unverschlüsselt.";
                    break;
                default:
                    tbTitel.Text = "Mit diesem Assistenten sichern Sie Ihre Daten (Datenbank, Einstellungen, Kontoauszüge). Bitte wählen Sie:";
                    break;
            }
            CheckInfo();
        }

        private void Opt_Checked(object sender, RoutedEventArgs e)
        {
            // The handler reads all three buttons rather than only the sender. optBenutzer sets
            // both flags, optAlleDaten sets only gSaveAllData, and optAktuell clears both.
            Global.gSaveAllData = optAlleDaten.IsChecked == true || optBenutzer.IsChecked == true;
            Global.gSaveAllUsers = optBenutzer.IsChecked == true;
            if (Global.gfrmBackup != null) Global.gfrmBackup.SetBackup();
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
