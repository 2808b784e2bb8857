/*
 * Runs a dialog that either takes a typed offline code or prepares a request for one. The caller
 * reads Result after the window closes, and typing into the code box selects the code option. If
 * the request option is chosen and the warning is answered with Yes, a prefilled mail text is
 * written to a file. That text holds the user's salutation, name, mail and a system checksum. The
 * file is then passed to Process.Start, and the window closes in every case.
 */
using Mibelix.Banco.Option;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Mibelix.Banco.Comm
{
    /// <summary>
    /// Interaktionslogik für frmOffline.xaml
    /// </summary>
    internal partial class frmOffline : Window
    {
        public frmOffline(UserDaten user)
        {
            mUser = user;
            InitializeComponent();
        }

        public string Result
        {
            // Returns the box text whichever option is selected, so an empty string is possible.
            get { return txtCode.Text; }
        }

        private UserDaten mUser = null;

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if ((bool)optAnfordern.IsChecked)
            {
                // The default button is No, so simply confirming the prompt sends no request, and
                // the Close below still runs.
                if (MessageBox.Show("Bitte fordern Sie einen Offline-Code nur an, wenn Sie dazu vom Support aufgefordert werden!\nAlle anderen E-Mails mit Offline-Codes werden nicht bearbeitet und gelöscht!\n\nWurden Sie aufgefordert einen Offline-Code an den Support zu schicken?", "Offline-Code anfordern", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    GetOfflineCode();
                }
            }
            Close();
        }

        private void GetOfflineCode()
        {
            // The file name is appended straight to the path setting, so the setting has to end
            // with a directory separator.
            string fName = BralaLia.GetSetting(BralaLia.mibelixSettings.AS_PFAD8) + "BanCoEMail.txt";

            // Any earlier request file is removed, so every request starts from a fresh file.
            if (File.Exists(fName)) File.Delete(fName);

            using (var swFile = File.CreateText(fName))
            {
                swFile.WriteLine("AN: support@software-vendor.example");
                swFile.WriteLine("");
                swFile.WriteLine("");
                swFile.WriteLine("Betreff: Offline-Key");
                swFile.WriteLine(""); 
                swFile.WriteLine("Hallo MIBELIX-BanCo-Team,");
                swFile.WriteLine("");
                swFile.WriteLine("hier meine Daten für den Offline-Key:");
                swFile.WriteLine("");
                swFile.WriteLine("Anrede  : " + mUser.Anrede);
                swFile.WriteLine("Vorname : " + mUser.Vorname);
                swFile.WriteLine("Nachname: " + mUser.Nachname);
                swFile.WriteLine("E-Mail  : " + mUser.EMail);
                swFile.WriteLine("Version : 10");
                // This is the same checksum call, keyed by the user's mail, that pageStartLizenzen
                // stores as SysInfo.
                swFile.WriteLine("Checksum: " + LicFile.GetSysCheckSum(mUser.EMail));
                swFile.WriteLine("");
                swFile.WriteLine("");
                swFile.WriteLine("Anmerkungen für den Support:");
                swFile.WriteLine("");
                swFile.WriteLine("");
                swFile.WriteLine("");
                swFile.WriteLine("");
            }
            
            // The file is started only after the using block has flushed and closed it.
            Process.Start(fName);
        }

        private void txtCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any change, including clearing the box, switches the selection to the code option.
            optCode.IsChecked = true;
        }
    }
}
