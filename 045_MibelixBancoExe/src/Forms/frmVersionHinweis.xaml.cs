/*
 * Notice that a newer program version exists. CheckVersion checks clsUpdate: an available update
 * gives the update wording, an available upgrade gives the new-version wording, and with neither
 * it returns false without showing anything. The notice is shown modally. If the user clicks
 * btnNeueVersion, Result becomes true and the upgrade or update page is opened through clsUpdate.
 * The returned value tells whether the user chose to go ahead.
 */
using Mibelix.Banco;
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe.Forms;
using System;
using Mibelix.Banco.Procs;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Mibelix.Banco.Exe.Forms
{
    public partial class frmVersionHinweis : MibelixFormBase
    {
        public bool Result = false;

        /// <summary>
        /// neueVersion picks the upgrade wording, which includes clsUpdate.UpgradeVersion and
        /// relabels the button, or else the update wording.
        /// </summary>
        public frmVersionHinweis(bool neueVersion)
        {
            InitializeComponent();
            if (neueVersion)
            {
                this.btnNeueVersion.Content = "Infos und Download";
                string neueVersionsName = "MIBELIX-BanCo " + clsUpdate.UpgradeVersion;
                this.tbText.Text = "Sie verwenden " + Global.ProgrammName + ". Die aktuelle Version ist " + neueVersionsName + ".\n\n" +
                    neueVersionsName + " enthält viele Neuerungen, Verbesserungen, Anpassungen\n" +
                    "sowie die aktuellen Sicherheitsverfahren.\n\n" +
                    "Sie erhalten " + neueVersionsName + " zum günstigen einmaligen Umstiegspreis.\n" +
                    "Ihre Daten werden übernommen.\n\n" +
                    "Wir empfehlen den kostenfreien 60-Tage-Test für " + neueVersionsName + ". Mehr Infos?";
            }
            else
            {
                this.tbText.Text = "\nSie verwenden nicht die aktuellste " + Global.ProgrammName + " Version.\n\n" +
                    "Alle Updates innerhalb " + Global.ProgrammName + " sind kostenfrei.\n\n" +
                    "Wir empfehlen die Installation des aktuellen Updates.";
            }
        }

        /// <summary>
        /// Neue Version prüfen
        /// </summary>
        public static bool CheckVersion()
        {
            // UpdateExists is checked first, so when both an update and an upgrade exist,
            // neueVersion stays false and the update notice is shown.
            bool neueVersion = false;
            if (clsUpdate.UpdateExists)
            {
            }
            else if (clsUpdate.UpgradeExists)
            {
                neueVersion = true;
            }
            else
            {
                // With nothing newer available, no dialog is shown.
                return false;
            }

            frmVersionHinweis frm = new frmVersionHinweis(neueVersion);
            // The main window is the owner, so the notice appears over it as a modal dialog.
            frm.Owner = Global.MainWin;
            frm.ShowDialog();
            // The same flag that chose the wording also chooses whether the upgrade or the update
            // page opens.
            if (neueVersion && frm.Result)
                clsUpdate.ShowUpgrade();
            else if (frm.Result)
                clsUpdate.ShowUpdate();
            return frm.Result;
        }

        private void btnAlteVersion_Click(object sender, RoutedEventArgs e)
        {
            // Declining leaves Result false, so CheckVersion opens nothing.
            this.Result = false;
            this.Close();
        }

        private void btnNeueVersion_Click(object sender, RoutedEventArgs e)
        {
            // Accepting sets Result true, so CheckVersion opens the matching page.
            this.Result = true;
            this.Close();
        }
    }
}
