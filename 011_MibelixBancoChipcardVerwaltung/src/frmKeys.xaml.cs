/*
 * Edits per-user key data in Key.ini in the signature data folder, using the user name as the INI
 * section. On load, Init shows the stored RDH method, key version and key number. If no known
 * method is stored, it picks the combo entry from the Version property, which must therefore be
 * set before the window is shown. Saving checks number and version, then writes them under three
 * key-name pairs. Reset removes the user's entry and clears the fields.
 */
using Mibelix.Banco.Option;
using Mibelix.Banco.Misc;
using Mibelix.Banco.Procs;
using System.Windows.Controls;
using System.Windows;
using System;
using System.IO;
using Mibelix.Banco.Controls;
using GroupBoxExt = System.Windows.Controls.GroupBox;

namespace Mibelix.Banco.ChipcardVerwaltung
{
   /// <summary>
   /// Interaction logic for frmKeys.xaml
   /// </summary>
   public partial class frmKeys :System.Windows.Window
   {
      /// <summary>
      /// INI section name and title suffix; the parameterless constructor leaves it empty.
      /// </summary>
      private string mBenutzer = "";
      /// <summary>
      /// Only consulted in Init when Key.ini yields no recognized RDH method.
      /// </summary>
      private eVersion mVersion;

      #region "Ini ..."
      public frmKeys()
      {
         InitializeComponent();
      }
      public frmKeys(string Benutzer)
      {
         InitializeComponent();
         mBenutzer = Benutzer;
         this.Title = this.Title + " : " + mBenutzer;
      }

      private void Window_Loaded(object sender, RoutedEventArgs e)
      {
         Init();
      }

      public eVersion Version
      {
         get { return mVersion; }
         set { mVersion = value; }
      }

      private void Init()
      {
         string sKeyIni = BralaLia.GetSetting(BralaLia.mibelixSettings.DataSigByPath) + "Key.ini";
         string sNr = "";

         if (System.IO.File.Exists(sKeyIni))
         {
            string sVer = clsINIFile.ReadIniValue(sKeyIni, mBenutzer, "SignVersion");
            txtVer.Text = sVer;

            string sRDH = clsINIFile.ReadIniValue(sKeyIni, mBenutzer, "RDH_Verfahren");
            // Maps the four stored method strings to combo indexes 0 to 3; any other value gives
            // -1 so the version fallback below can run.
            switch (sRDH)
            {
               case "RDH-3" :
                  cboRDH.SelectedIndex = 0;
               break;
               case "RDH-5" :
                  cboRDH.SelectedIndex = 1;
               break;
               case "RDH-7":
                  cboRDH.SelectedIndex = 2;
               break;
               case "RDH-9/RAH-9":
                  cboRDH.SelectedIndex = 3;
               break;
               default:
                  cboRDH.SelectedIndex = -1;
                  break;
            }
            //Enable Buttons
            bool bEnabled = (cboRDH.SelectedIndex > -1);
            // Reset is only offered when a recognized method is stored.
            btnBack.IsEnabled = bEnabled;
            sNr = clsINIFile.ReadIniValue(sKeyIni, mBenutzer, "SignNummer");
         }

         // Example: Version HBCI_2_2 with no stored method selects index 1.
         if (cboRDH.SelectedIndex < 0)
         {
            switch (mVersion)
            {
               case eVersion.HBCI_2:
                  cboRDH.SelectedIndex = 0;
                  break;
               case eVersion.HBCI_2_2 :
                  cboRDH.SelectedIndex = 1;
                  break;
               case eVersion.HBCI_3:
                  cboRDH.SelectedIndex = 2;
                  break;
               case eVersion.HBCI_3_2:
                  cboRDH.SelectedIndex = 3;
                  break;
               default:
                  break;
            }
         }

         // Applied after the index is set, so a stored key number replaces the digit that
         // cboRDH_SelectionChanged derives from the selection; an empty stored number keeps that
         // digit.
         if(!String.IsNullOrEmpty(sNr))
            txtNr.Text = sNr;
      }
      #endregion 

      private void btnBack_Click(object sender, RoutedEventArgs e)
      {
         if (MessageBox.Show("Möchten Sie das RDH-Verfahren für Benutzer <" + mBenutzer + "> wirklich zurücksetzen?", "Schlüsselverwaltung", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
         {
            // Passing null as key and value is the request to remove this user's whole entry.
            string sKeyIni = BralaLia.GetSetting(BralaLia.mibelixSettings.DataSigByPath) + "Key.ini";
            //Eintrag löschen
            clsINIFile.WriteIniValue(sKeyIni, mBenutzer, null, null);

            //Disable Buttons
            btnBack.IsEnabled = false;

            // Index -1 leaves SelectedItem null, which cboRDH_SelectionChanged skips, so the
            // fields are cleared here instead.
            cboRDH.SelectedIndex = -1;
            txtNr.Text = "";
            txtVer.Text = "";

            MessageBox.Show("Die Daten wurde erfolgreich zurückgesetzt", "Schlüsselverwaltung", MessageBoxButton.OK, MessageBoxImage.Asterisk);
         }
      }

      private void btnRDHSave_Click(object sender, RoutedEventArgs e)
      {
         string sKeyIni = BralaLia.GetSetting(BralaLia.mibelixSettings.DataSigByPath) + "Key.ini";

         // The integer values are written back as text, not the raw box contents.
         string sNr = MibelixProcs.StringToInt(txtNr.Text).ToString();
         string sVer = MibelixProcs.StringToInt(txtVer.Text).ToString();

         // Number and version must each be at least 1; the number is checked first, so its message
         // wins when both are missing.
         if ( MibelixProcs.StringToInt(txtNr.Text) < 1)
         {
            MessageBox.Show("Bitte geben Sie die Schlüsselnummer ein.", "Schlüsselverwaltung", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            txtNr.Focus();
            return;
         }

         if (MibelixProcs.StringToInt(txtVer.Text) < 1)
         {
            MessageBox.Show("Bitte geben Sie die Schlüsselversion ein.", "Schlüsselverwaltung", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            txtVer.Focus();
            return;
         }


         // Without an RDH selection nothing is written and no message appears.
         if (cboRDH.SelectedIndex > -1)
         {
            // The item text stored here must match one of Init's cases to be shown again on the
            // next load, e.g. "RDH-9/RAH-9".
            ComboBoxItem comboBoxItem = (ComboBoxItem)cboRDH.SelectedItem;

            clsINIFile.WriteIniValue(sKeyIni, mBenutzer, "RDH_Verfahren", comboBoxItem.Content.ToString());
            clsINIFile.WriteIniValue(sKeyIni, mBenutzer, "SignNummer", sNr);
            clsINIFile.WriteIniValue(sKeyIni, mBenutzer, "SignVersion", sVer);

            // The same number and version go under three name pairs (Sign, Signatur, Chif), so
            // they always stay equal.
            clsINIFile.WriteIniValue(sKeyIni, mBenutzer, "SignaturNummer", sNr);
            clsINIFile.WriteIniValue(sKeyIni, mBenutzer, "SignaturVersion", sVer);

            clsINIFile.WriteIniValue(sKeyIni, mBenutzer, "ChifNummer", sNr);
            clsINIFile.WriteIniValue(sKeyIni, mBenutzer, "ChifVersion", sVer);

            //Enable Buttons
            btnBack.IsEnabled = true;
            
            MessageBox.Show("Die Schlüsseldaten wurde erfolgreich gespeichert", "Schlüsselverwaltung", MessageBoxButton.OK, MessageBoxImage.Asterisk);
         }
      }

      private void cboRDH_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
      {
         ComboBoxItem comboBoxItem = (ComboBoxItem)cboRDH.SelectedItem;
         if (comboBoxItem != null)
         {
            // The last character of the item text becomes the key number: "RDH-5" gives "5",
            // "RDH-9/RAH-9" gives "9".
            string strNr = comboBoxItem.Content.ToString();
            //Bankenschlüssel aus Index berechnen!
            txtNr.Text = strNr.Substring(strNr.Length - 1); 
         }
      }

      private void btnClose_Click(object sender, RoutedEventArgs e)
      {
         Close();
      }
   }
}
