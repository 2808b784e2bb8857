/*
 * Modal dialog that exports a list of collective orders, each to its own XML file, either under a
 * SEPA name on the desktop or under a file name the user types or picks. On OK, Export checks the
 * file name, and WriteFile checks the export permission and derives one file name per ID.
 * WriteFile then looks up each order's Kennung to set the isTSE flag and calls clsSammel.WriteXML.
 * The two print checkboxes only record flags, which the caller reads afterwards through
 * DruckBegleitzettel and DruckZBeleg.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Mibelix;
using Mibelix.Banco;
using Mibelix.Banco.Option;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Db;

namespace Mibelix.Banco.Exe.Forms
{
  /// <summary>
  /// Interaktionslogik für frmSammelExport.xaml
  /// </summary>
  public partial class frmSammelExport : MibelixFormBase
  {
    /// <summary>
    /// Liste der zu exportierenden Sammelaufträge
    /// </summary>
    private List<Int32> mIDs = new List<int>();

    /// <summary>
    /// Sollen auch Begleitzettel gedruckt werden
    /// </summary>
    private bool mDruckBegleitzettel = false;

    /// <summary>
    /// Sollen auch Zusatzbelege gedruckt werden
    /// </summary>
    private bool mDruckZBeleg = false;

    /// <summary>
    /// Konstruktor
    /// </summary>
    public frmSammelExport()
    {
      InitializeComponent();
      Init();
    }

    /// <summary>
    /// Konstruktor
    /// </summary>
    /// <param name="IDs">Liste der zu exportierenden Sammelaufträge</param>
    public frmSammelExport(List<Int32> IDs)
    {
      InitializeComponent();
      mIDs = IDs;

      Init();
    }

    /// <summary>
    /// Sollen auch Begleitzetel gedruckt werden
    /// </summary>
    public bool DruckBegleitzettel
    {
      get { return mDruckBegleitzettel; }
    }

    /// <summary>
    /// Sollen auch Zusatzbelege gedruckt werden
    /// </summary>
    public bool DruckZBeleg
    {
      get { return mDruckZBeleg; }
    }

    /// <summary>
    /// Initialisierung des Fensters
    /// </summary>
    private void Init()
    {
      Owner = Global.MainWin;

      tbUnten.Add("OK", "ok");
      tbUnten.Add("Abbrechen", "cancel");
    }

    /// <summary>
    /// Toolbarbuttons verarbeiten
    /// </summary>
    /// <param name="key">Key des Button</param>
    private void tbUnten_Click(string key)
    {
      switch (key)
      {
        case "ok":
          // Setting DialogResult, even to false, closes a modally shown window, so a failed export
          // also ends the dialog, with false.
          DialogResult = this.Export();
          break;
        case "cancel":
          Close();
          break;
      }
    }

    /// <summary>
    /// Auftragsdatei exportieren
    /// </summary>
    /// <returns>true = ok, false = Fehler aufgetreten</returns>
    private bool Export()
    {
      if (rbFile.IsChecked.Value && tbFile.Text.Trim() == "")
      {
        MessageBox.Show("Bitte geben Sie den Dateinamen ein.", "XML Datei speichern", MessageBoxButton.OK, MessageBoxImage.Warning);
        return false;
      }

      if (WriteFile()) return true;

      return false;
    }

    /// <summary>
    /// Auftragsdatei schreiben
    /// </summary>
    private bool WriteFile()
    {
      // Without the permission, the method returns false and shows no message of its own.
      if (!BralaLia.IsAllowed(BralaLia.mibelixFunctions.ZahlungsdateienExportieren))
        return false;

      try
      {

        string sPath = "";
        string sFileName = "";
        string sFileExt = ".xml";
        int i = 1;
        bool isTSE = true;
        string sSignierart = "";

        // Counts the IDs whose XML file was written.
        int def = 0;

        if (rbDesktop.IsChecked.Value)
        {
          // Desktop target: the base name is SEPA with .xml, giving Desktop\SEPA.xml for one
          // order, or SEPA_1.xml, SEPA_2.xml and so on for several.
          sPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\SEPA";
        }
        else
        {
          // A name without a dot gets .xml; the name is then split at its last dot into base and
          // extension, so C:\out\lauf becomes the base C:\out\lauf plus .xml.
          if (tbFile.Text.LastIndexOf('.') < 0)
            tbFile.Text = tbFile.Text + ".xml";

          sPath = tbFile.Text.Substring(0, tbFile.Text.LastIndexOf('.'));
          sFileExt = tbFile.Text.Substring(tbFile.Text.LastIndexOf('.'));
        }

        foreach(int ID in mIDs)
        {
          // Several IDs get a running suffix starting at 1 in list order, so three IDs write
          // base_1, base_2 and base_3 with the same extension.
          if (mIDs.Count == 1) 
            sFileName = sPath + sFileExt;
          else
          {
            sFileName = sPath + "_" + i.ToString() + sFileExt;
            i++;
          }

          // The ID is an int, so the concatenated query holds only digits.
          using (RecordSet rs = new RecordSet("Select Kennung from Sammelaufträge where ID = " + ID.ToString(), User.Db))
          {
            rs.MoveFirst();

            // If no row is found, isTSE keeps the value from the previous ID, which is true for
            // the first ID.
            if (!rs.EOF)
            {
              sSignierart = rs.GetValue("Kennung");
              // isTSE is true when the Kennung occurs as a substring of this fixed text listing
              // five codes.
              isTSE = "(Kennung = 'HKSUB' OR Kennung = 'HKTSE' OR Kennung = 'HKCME' OR Kennung = 'HKCCM' OR Kennung = 'HKIPM') ".IndexOf(sSignierart) > -1;
            }
          }
     
          // A false result from WriteXML only leaves def unchanged, and the loop continues with
          // the next ID.
          if (clsSammel.WriteXML(ID, isTSE, sFileName, false, true)) def++;
        }

        // If no file was written, no message is shown, yet the method still returns true.
        if (def > 0)
        {
          string cap = "Die Datei '" + sFileName + "' wurde erfolgreich erstellt.";
          // The single-file message names the last file name built.
          if (mIDs.Count > 1) cap = "Es wurde " + def.ToString() + " von " + mIDs.Count.ToString() + " Dateien erfolgreich erstellt.";
          MessageBox.Show(cap, "Sammelauftrag exportieren", MessageBoxButton.OK, MessageBoxImage.Information);
        }
      }
      catch (Exception ex)
      {
        // Any exception ends the loop, so the remaining IDs are not exported.
        MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "Sammelauftrag exportieren", MessageBoxButton.OK, MessageBoxImage.Error);
        return false;
      }

      return true;
    }

    private void btnFind_Click(object sender, RoutedEventArgs e)
    {
      System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();
      // The dialog starts in the folder of the current entry, or else in the folder of the running
      // assembly.
      if (tbFile.Text.Length > 0)
        dlg.InitialDirectory = System.IO.Path.GetDirectoryName(tbFile.Text);
      else
        dlg.InitialDirectory = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

      System.Windows.Forms.DialogResult result = dlg.ShowDialog();

      if (result == System.Windows.Forms.DialogResult.OK)
      { 
        // Picking a file switches the target to rbFile.
        rbFile.IsChecked = true;
        tbFile.Text = dlg.FileName;
      }
    }

    private void chkBegleit_Click(object sender, RoutedEventArgs e)
    {
      // These flags change only on click; the dialog itself prints nothing.
      mDruckBegleitzettel = chkBegleit.IsChecked.Value;
    }

    private void chkDetails_Click(object sender, RoutedEventArgs e)
    {
      mDruckZBeleg = chkDetails.IsChecked.Value;  

    }
  }
}
