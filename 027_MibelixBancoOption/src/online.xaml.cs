/*
 * Builds and saves the online options page of the options wizard. The constructor and the Expert
 * setter both call ShowOptions, which clears the option list, refills it with flag check boxes and
 * loads the combo boxes, log check boxes and the log file path from the BralaLia settings. Expert
 * mode decides which flag options are listed. SaveOptions writes everything back. The button
 * handlers open or delete log files in Notepad or from disk, open the proxy dialog, or clear the
 * page cache folder, and show any exception in a message box.
 */
namespace Mibelix.Banco.Option
{
    using Mibelix.Banco.Serialize;
    using Mibelix.Banco.Wizard;
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for online.xaml
    /// </summary>
    public partial class Online : MibelixWizardPage
    {

        /// <summary>
        /// Default log file name, appended to the current user path when no log path is stored.
        /// </summary>
        private const string LOG = "MibelixBanCoProtokoll.txt";
        /// <summary>
        /// When false, options added with OnlyExpert set to true are left out of the list.
        /// </summary>
        private bool mExpert = false;
        /// <summary>
        /// Log path used by the view and delete buttons and saved by SaveOptions. ShowOptions
        /// always sets it, falling back to the default name, so the buttons work even while logging
        /// is off.
        /// </summary>
        private string mLogFile = "";

        public Online(bool Expert)
        {
            InitializeComponent();

            mExpert = Expert;
            // mExpert must be set before ShowOptions, because AddOption reads it while filling the
            // list.
            ShowOptions();
        }

        public bool Expert { 
            set
            {
                mExpert = value;
                // Rebuilds the whole page so that expert-only options appear or disappear at once.
                ShowOptions();

            } 
        }


        public Grid GetGrid()
        {
            return grd;
        }

        public override bool OnLoad()
        {
            return true;
        }

        public override bool Plausi()
        {
            return true;
        }

        public void SaveOptions()
        {
            optOnl.Save();

            // The day count is taken from the first two characters of the combo text, so item
            // texts must begin with their number: "7 Tage" gives "7 " and then "7", "30 Tage"
            // gives "30".
            string sStr = cboLogDauer.Text.Substring(0, 2).Trim();
            int iDauer = 0;
            // If parsing fails, the empty catch leaves iDauer at 0, so "0" is stored.
            try
            {
                iDauer = int.Parse(sStr);
            }
            catch { }
            BralaLia.SetSetting(BralaLia.mibelixSettings.LogZeitraum, iDauer.ToString());

            string sUmsAb = "";
            if (cboUmsAbfrage.SelectedIndex == 0)
                sUmsAb = "0"; // Optional
            else
                sUmsAb = "1"; // Nach dem Abschicken des Umsatz-Auftrags
            // ShowOptions reads "" or "0" back as index 0 and any other value as index 1.
            BralaLia.SetSetting(BralaLia.mibelixSettings.UmsAbfrageAb, sUmsAb);

            optEbics.Save();
            optLogfile.Save();
            optNetLog.Save();
            optParser.Save();
            optSscBrowser.Save();
            optSscErweitert.Save();
            optSscSingleStep.Save();

            // The path is stored only while the check box is on. An empty value means logging is
            // off, and ShowOptions then unticks the box and uses the default path.
            if (optLogfile.IsChecked.Value)
            {
                BralaLia.Setting.PathLogfile = mLogFile;
            }
            else
            {
                BralaLia.Setting.PathLogfile = "";
            }
            // This flag is kept in the all-user settings, unlike the other options on this page.
            BralaLia.SettAllUser.Setting.ChipcardLog = optChipcard.IsChecked.Value;

        }

        private void ShowOptions()
        {
            // The list is cleared first so that repeated calls from the Expert setter do not add
            // the options twice.
            optOnl.Clear();

            optOnl.AddHeader("Online-Anzeigen");
            AddOption(BralaLia.mibelixFlags.OnlShowConnWin, "Sendefenster während Sende-Vorgang bei Abruf-Aufträgen anzeigen");
            AddOption(BralaLia.mibelixFlags.SendAskReq, "Zusammenfassung der Aufträge und verwendete Zugänge/Medien anzeigen", true);
            AddOption(BralaLia.mibelixFlags.ShowInsertMedium, "Aufforderung anzeigen, das Medium einzulegen");

            optOnl.AddHeader("Online-Einstellungen");
            AddOption(BralaLia.mibelixFlags.OnlAbrufSofortSnd, "Abruf-Aufträge immer sofort versenden");
            AddOption(BralaLia.mibelixFlags.SendAutoSdo, "Saldo beim Senden von Aufträgen jedesmal automatisch aktualisieren", true);
            AddOption(BralaLia.mibelixFlags.SendAutoUms, "Umsätze beim Senden von Aufträgen jedesmal automatisch aktualisieren", true);
            // Passing false explicitly keeps this option visible outside expert mode.
            AddOption(BralaLia.mibelixFlags.OnlAbrufMaxTage, "Bei Umsatz Aktualisierung maximal 85 Tage abrufen, damit keine TAN nötig ist", false);
            AddOption(BralaLia.mibelixFlags.OnlWarnCapsLock, "Bei PIN-/TAN-Eingabe warnen, wenn Feststelltaste aktiviert ist", true);
            string sVal = BralaLia.GetSetting(BralaLia.mibelixSettings.UmsAbfrageAb);
            if (sVal == "" || sVal == "0")
                cboUmsAbfrage.SelectedIndex = 0; // Optional
            else
                cboUmsAbfrage.SelectedIndex = 1; // Nach dem Abschicken des Umsatz-Auftrags

            optParser.IsChecked = BralaLia.GetFlag(BralaLia.mibelixFlags.ParserLog);
            optNetLog.IsChecked = BralaLia.GetFlag(BralaLia.mibelixFlags.OnlNetLog);
            optEbics.IsChecked = BralaLia.GetFlag(BralaLia.mibelixFlags.EbicsTrace);
            optSscErweitert.IsChecked = BralaLia.GetFlag(BralaLia.mibelixFlags.SSCExtendedLog);

            sVal = BralaLia.GetSetting(BralaLia.mibelixSettings.LogZeitraum);
            // Maps the stored day count to a combo index. Anything not listed, including an empty
            // value, selects index 2. For the save to keep the choice, each item text must begin
            // with the day count listed here.
            if (sVal == "0") cboLogDauer.SelectedIndex = 0;
            else if (sVal == "7") cboLogDauer.SelectedIndex = 1;
            else if (sVal == "30") cboLogDauer.SelectedIndex = 3;
            else if (sVal == "60") cboLogDauer.SelectedIndex = 4;
            else if (sVal == "90") cboLogDauer.SelectedIndex = 5;
            else cboLogDauer.SelectedIndex = 2; 

            // A WPF element can have only one parent, so the panel is removed from the page grid
            // before it is placed inside the option list.
            grd.Children.Remove(spUmsAbfrage);
            optOnl.AddContainer(spUmsAbfrage);
            spUmsAbfrage.Margin = new Thickness(0.0, 10.0, 0.0, 0.0);


            grd.Children.Remove(expLog);
            optOnl.AddContainer(expLog);
            expLog.Margin = new Thickness(-2.0, 10.0, 0.0, 0.0);

            // An empty or whitespace path means logging is off. The default then combines the user
            // path and LOG with no separator, so CurUser must already end with one.
            mLogFile = BralaLia.Setting.PathLogfile;
            if (string.IsNullOrWhiteSpace(mLogFile))
            {
                optLogfile.IsChecked = false;
                mLogFile = BralaLia.Paths.CurUser + LOG;
            }
            else
            {
                optLogfile.IsChecked = true;
            }

            optChipcard.IsChecked = BralaLia.SettAllUser.Setting.ChipcardLog;

            // Color
            expLog.Foreground = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.Schrift);
            // Both controls get the configured text color.
            grpSsc.Foreground = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.Schrift);

        }

        /// <summary>
        /// Adds a check box for the flag unless it is expert-only and the page is not in expert
        /// mode.
        /// </summary>
        private void AddOption(BralaLia.mibelixFlags flag, string Text, bool OnlyExpert)
        {
            if (mExpert == true || OnlyExpert == false)
            {
                OptionControl opt = new OptionControl(flag, Text);
                optOnl.Add(opt);
            }
        }

        /// <summary>
        /// Same as passing false, so the option is shown in both modes.
        /// </summary>
        private void AddOption(BralaLia.mibelixFlags flag, string Text)
        {
            AddOption(flag, Text, false);
        }

        /// <summary>
        /// Opens the chip card log from the app data folder in Notepad, or reports that it does not
        /// exist.
        /// </summary>
        private void cmdChipcard_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string sPath = BralaLia.GetSetting(BralaLia.mibelixSettings.PathAppData) + "chipcard.log";
                if (File.Exists(sPath))
                    System.Diagnostics.Process.Start("notepad.exe", sPath);
                else
                    MessageBox.Show("Es existiert kein Chipkarten-Protokoll");

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Uses mLogFile even when the check box is off, so it opens the default log file in that
        /// case.
        /// </summary>
        private void cmdLogfile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (File.Exists(mLogFile))
                    System.Diagnostics.Process.Start("notepad.exe", mLogFile);
                else
                    MessageBox.Show("Es existiert keine Protokoll-Datei", "Protokoll");

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Protokoll anzeigen");
            }
        }

        private void cmdNetLog_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The network log is read from the all-user folder, not from app data.
                string sPath = BralaLia.GetSetting(BralaLia.mibelixSettings.PathAllUser) + "MibelixNet.log";
                if (File.Exists(sPath))
                    System.Diagnostics.Process.Start("notepad.exe", sPath);
                else
                    MessageBox.Show("Es existiert keine Protokoll-Datei", "Protokoll");

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Protokoll anzeigen");
            }
        }

        private void BtnProxy_Click(object sender, RoutedEventArgs e)
        {
            frmProxy f = new frmProxy();
            // The proxy dialog is modal. Nothing from it is read here.
            f.ShowDialog();
        }

        /// <summary>
        /// Deletes the log file at mLogFile. The stored setting is left unchanged.
        /// </summary>
        private void CmdLogfileDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (File.Exists(mLogFile))
                {
                    File.Delete(mLogFile);
                    MessageBox.Show("Protokoll-Datei wurde gelöscht", "Löschen");
                }
                else
                    MessageBox.Show("Es existiert keine Protokoll-Datei", "Protokoll");

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Protokoll löschen");
            }

        }

        private void cmdChipLogDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string sPath = BralaLia.GetSetting(BralaLia.mibelixSettings.PathAppData) + "Chipcard.log";
                if (File.Exists(sPath))
                {
                    File.Delete(sPath);
                    MessageBox.Show("Chipkarten-Protokoll-Datei wurde gelöscht", "Löschen");
                }
                else
                    MessageBox.Show("Es existiert keine Chipkarten-Protokoll-Datei", "Protokoll");

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Protokoll löschen");
            }

        }

        private void cmdChipLog_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string sPath = BralaLia.GetSetting(BralaLia.mibelixSettings.PathAppData) + "Chipcard.log";
                if (File.Exists(sPath))
                    System.Diagnostics.Process.Start("notepad.exe", sPath);
                else
                    MessageBox.Show("Es existiert keine Chipkarten-Protokoll-Datei", "Protokoll");

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Protokoll anzeigen");
            }
        }

        /// <summary>
        /// Clears the page cache folder under app data after a Yes/No prompt. The delete is
        /// recursive, and its error message includes the folder path.
        /// </summary>
        private void btnSscClear_Click(object sender, RoutedEventArgs e)
        {
            string path = BralaLia.GetSetting(BralaLia.mibelixSettings.PathAppData) + "webview2";
            // When the folder does not exist, no prompt is shown and the cache is reported as
            // already empty.
            if (Directory.Exists(path))
            {
                if (MessageBox.Show("Möchten Sie die gespeicherten Seitendaten (den Cache) leeren?" + Environment.NewLine + "Dadurch gehen keine wichtigen Daten verloren.", "Cache leeren", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    try
                    {
                        Directory.Delete(path, true);
                        MessageBox.Show("Der Cache wurde erfolgreich geleert.", "Cache leeren");
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Ein Fehler ist aufgetreten beim Versuch, das Verzeichnis zu löschen:" + Environment.NewLine
                            + path + Environment.NewLine + ex.Message, "Verzeichnis löschen");
                    }
                }
            }
            else
            {
                MessageBox.Show("Der Cache ist bereits leer.", "Cache leeren");
            }
        }
    }
}
