/*
 * Drives the info page of the import wizard: it shows the result text and, on leaving or closing,
 * can store the current import settings under a name the user enters. OnLoad switches between
 * editing a saved import (checkbox ticked, labels hidden, the last wizard entry's next caption set
 * to "Speichern") and a fresh import (labels shown, file name stored as a setting). Plausi clears
 * the file-check list and hands over to Save, which checks the name and calls SaveImport only when
 * the checkbox is ticked. SaveImport packs the wizard's choices into 19 tab-separated fields and
 * either inserts a new row into Daten or overwrites an existing one, depending on the shared
 * Global.gbChangeGespImport flag. Save resets that flag in every branch except the rejected empty
 * name, and WindowClosing runs the same Save path.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Option;


namespace Mibelix.Banco.Import
{
    /// <summary>
    /// Info tab of the import wizard
    /// </summary>
    public partial class Info : MibelixWizardPage
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public Info()
        {
            // InitializeComponent must run first, since the XAML controls such as lblInfoBot are
            // null until it has created them.
            InitializeComponent();

            // The bottom label explains the buttons available after an import; OnLoad collapses it
            // again when a saved import is being edited.
            lblInfoBot.Text = "Sie können jetzt über:" + Environment.NewLine +
                                    "'Neuer Import':     weitere Daten importieren oder " + Environment.NewLine +
                                    "'Schließen':          das Import-Fenster schließen.";
        }

        /// <summary>
        /// return the grid
        /// </summary>
        /// <returns></returns>
        public Grid GetGrid()
        {
            // Returns the XAML grid named grd so other code can reach this page's layout.
            return this.grd;
        }

        /// <summary>
        /// Loads the import info
        /// </summary>
        /// <returns></returns>
        public override bool OnLoad()
        {
            // editing a saved import?
            if (Global.gbChangeGespImport)
            {
                // Ticking the box in advance means Save will take the SaveImport path as long as a
                // name is present.
                chkName.IsChecked = true;
                // Count() - 1 is the wizard's last index; its next caption becomes "Speichern"
                // while a saved import is edited.
                Global.gfrmImport.wiz.ChangeNextName(Global.gfrmImport.wiz.Count() - 1, "Speichern");
                lblInfoTop.Visibility = Visibility.Collapsed;
                lblInfoBot.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Both labels are made visible explicitly because an earlier OnLoad in edit mode
                // may have collapsed them.
                lblInfoTop.Visibility = Visibility.Visible;
                lblInfoBot.Visibility = Visibility.Visible;
                lblInfoTop.Text = Global.gsInfo;
 


                // The current file name is stored under the key gBancoPathFlag, only for fresh
                // imports.
                BralaLia.SetSetting(Global.gBancoPathFlag, Global.gDateiname);
            }

            // wizard-buttons finetunig
            Global.gfrmImport.wiz.EnableButton(0, false);

            // Always true, so loading this page never blocks the wizard.
            return true;

        }

        /// <summary>
        /// Checks whether the input is correct
        /// </summary>
        /// <returns></returns>
        public override bool Plausi()
        {

            // delete the result of "datei prüfen"
            Global.gfrmImport.d.lstFile.Items.Clear();

            // The list is cleared before Save, so it is emptied even when Save rejects a missing
            // name and the page stays open.
            return Save();

        }

        /// <summary>
        /// Saves the import, if requested
        /// </summary>
        /// <returns></returns>
        private bool Save()
        {
            // IsChecked is a nullable bool, so both false and null count as unticked here.
            if (chkName.IsChecked == true)
            {
                // A name of only spaces counts as empty: Trim turns "  " into "", the warning
                // appears and false keeps the wizard on this page.
                if (txtName.Text.Trim() == "")
                {
                    MessageBox.Show("Bitte geben Sie dem Import einen Namen!",
                                        "Import speichern", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
                else
                {
                    // Only a result of 1 counts as success here; a duplicate name or exception (0)
                    // and a cancelled duplicate dialog (-1) both make Save return false.
                    int c = SaveImport();

                    // These resets run whatever c is, so a failed attempt leaves the box unticked
                    // and the page in new-import mode.
                    chkName.IsChecked = false;
                    Global.gbChangeGespImport = false;

                    return (c > 0);
                }
            }
            else
            {
                // Without a save request the edit flag is still cleared, so the next OnLoad treats
                // the wizard as a fresh import.
                chkName.IsChecked = false;
                Global.gbChangeGespImport = false;

                return true;
            }
        }

        /// <summary>
        /// Saves the import.
        /// </summary>
        /// <returns>Returns  1 if the import was sucessfully saved in the database
        ///                   0 if the import was not saved due to an exception or an existing name
        ///                  -1 if the import was not saved because the user cancelled the method
        ///</returns>
        public int SaveImport()
        {
            // Slots left unset stay null, and String.Join writes null as an empty string, so the
            // stored text always has 19 tab-separated fields.
            string[] saData = new string[19];

            // does an import with this name already exist?
            if (!Global.gbChangeGespImport)
            {
                // The duplicate-name check applies only to new imports; in edit mode the row is
                // overwritten by its ID whatever the name.
                if (Global.gfrmImport.g.Exists(txtName.Text))
                {
                    MessageBoxResult mb = MessageBox.Show("Einen Import mit diesen Namen existiert bereits!",
                                      "Import speichern", MessageBoxButton.OKCancel, MessageBoxImage.Warning);

                    // OK gives 0 and Cancel gives -1; in both cases nothing is written.
                    return (mb == MessageBoxResult.OK ? 0 : -1);
                }
            }

            // Packing, writing and the grid refresh are all inside the try, so any exception shows
            // a message and yields 0.
            try
            {

                // generate information
                saData[0] = txtName.Text;	// name

                // Slot 1 holds the import type code; an eImport value matched by no case leaves
                // slots 1 to 18 null, so only the name is stored.
                switch (Global.gImport)
                {
                    case Global.eImport.Umsätze:

                        // Umsätze fills slots 7 to 10 with its own flags; the account ID comes
                        // from GetKontoID called with two empty strings.
                        saData[1] = "0";								// ImportTyp
                        saData[2] = Global.gfrmImport.k.GetKontoID("", "").ToString();	// konto
                        saData[3] = Global.gfrmImport.f.GetFormat();	// format
                        saData[4] = Global.gDateiname;					// datei
                        saData[5] = Global.gbUTF8 ? "1" : "0";			// encoding
                        saData[6] = Global.ProfilID.ToString();			// profile
                        saData[7] = Global.gbNoDelUmsTag ? "1" : "0";	// delete inserted transactions at day of login
                        saData[8] = Global.gbRegelAbgleich ? "1" : "0"; // Regelabgleich
                        saData[9] = Global.gbQIFFormat ? "1" : "0";     // QIF-Format
                        saData[10] = Global.gbAutoKonto ? "1" : "0";    // automatic konto creation

                        break;

                    case Global.eImport.Empfänger:

                        // Empfänger, Mandat and Kategorien store an empty account and fill only
                        // slots 0 to 6.
                        saData[1] = "1";								// ImportTyp
                        saData[2] = "";									// konto
                        saData[3] = Global.gfrmImport.f.GetFormat();	// format
                        saData[4] = Global.gDateiname;					// datei
                        saData[5] = Global.gbUTF8 ? "1" : "0";			// encoding
                        saData[6] = Global.ProfilID.ToString();			// profile
                        
                        break;

                    case Global.eImport.Mandat:

                        saData[1] = "2";								// ImportTyp
                        saData[2] = "";									// konto
                        saData[3] = Global.gfrmImport.f.GetFormat();	// format
                        saData[4] = Global.gDateiname;					// datei
                        saData[5] = Global.gbUTF8 ? "1" : "0";			// encoding
                        saData[6] = Global.ProfilID.ToString();			// profile                    
                       
                        break;

                    case Global.eImport.Kategorien:

                        saData[1] = "4";								// ImportTyp
                        saData[2] = "";									// konto
                        saData[3] = Global.gfrmImport.f.GetFormat();	// format
                        saData[4] = Global.gDateiname;					// datei
                        saData[5] = Global.gbUTF8 ? "1" : "0";			// encoding
                        saData[6] = Global.ProfilID.ToString();			// profile                       
                        
                        break;

                    case Global.eImport.OPOS:

                        saData[1] = "5";								// ImportTyp
                        // OPOS, Depot and DepotUms use the same slots 0 to 6 as above but with an
                        // account ID.
                        saData[2] = Global.gfrmImport.k.GetKontoID("", "").ToString();	// konto
                        saData[3] = Global.gfrmImport.f.GetFormat();	// format
                        saData[4] = Global.gDateiname;				// datei
                      
                        saData[5] = Global.gbUTF8 ? "1" : "0";			// encoding
                        saData[6] = Global.ProfilID.ToString();			// profile                        
                        
                        break;

                    case Global.eImport.Depot:

                        saData[1] = "8";								// ImportTyp
                        saData[2] = Global.gfrmImport.k.GetKontoID("", "").ToString();	// konto
                        saData[3] = Global.gfrmImport.f.GetFormat();	// format
                        saData[4] = Global.gDateiname;						// datei
                       
                        saData[5] = Global.gbUTF8 ? "1" : "0";			// encoding
                        saData[6] = Global.ProfilID.ToString();			// profile                      
                        
                        break;

                    case Global.eImport.DepotUms:

                        saData[1] = "9";								// ImportTyp
                        saData[2] = Global.gfrmImport.k.GetKontoID("", "").ToString();	// konto
                        saData[3] = Global.gfrmImport.f.GetFormat();	// format
                        saData[4] = Global.gDateiname;						// datei
                       
                        saData[5] = Global.gbUTF8 ? "1" : "0";			// encoding
                        saData[6] = Global.ProfilID.ToString();			// profile                        
                        
                        break;

                    case Global.eImport.Zahlung:

                        // Zahlung keeps the automatic-account flag in slot 7 but gives slots 8 to
                        // 18 other meanings than Umsätze, so a slot's meaning depends on the code
                        // in slot 1.
                        saData[1] = "3";								// ImportTyp 
                        saData[2] = Global.gfrmImport.k.GetKontoID("", "").ToString();	// konto
                        saData[3] = Global.gfrmImport.f.GetFormat();	// format
                        saData[4] = Global.gDateiname;					// datei
                     
                        saData[5] = Global.gbUTF8 ? "1" : "0";			// encoding
                        saData[6] = Global.ProfilID.ToString();			// profile
                        saData[7] = Global.gbAutoKonto ? "1" : "0";		// automatic konto creation

                        saData[8] = (Global.gOptions.XMLPassThrough) ? "1" : "0";
                        saData[9] = (Global.gOptions.XMLDelete) ? "1" : "0";
                        saData[10] = (Global.gOptions.XMLCopy) ? "1" : "0";
                        // Slot 11 holds the copy-target text exactly as typed on page d, possibly
                        // empty.
                        saData[11] = Global.gfrmImport.d.txtCopy.Text;
                        // Radio buttons become "1" or "0"; slot 14 holds the combo box's selected
                        // index, which is -1 when nothing is selected.
                        saData[12] = Global.gfrmImport.o.rbSammel.IsChecked == true ? "1" : "0";
                        saData[13] = Global.gfrmImport.o.rbGut.IsChecked == true ? "1" : "0";
                        saData[14] = Global.gfrmImport.o.cbTyp.SelectedIndex.ToString();
                        saData[15] = Global.gfrmImport.o.rbBestand.IsChecked == true ? "1" : "0";
                        saData[16] = Global.gfrmImport.o.rbSofort.IsChecked == true ? "1" : "0";
                        saData[17] = Global.gfrmImport.o.rbDate.IsChecked == true ? "1" : "0";
                        saData[18] = Global.gfrmImport.o.rbFile.IsChecked == true ? "1" : "0";

                        break;

                }

                // save the data 
                RecordSet rs = null;

                if (!Global.gbChangeGespImport)
                {
                    // With ID = 0 the query opens Daten so that AddNew can append a new row.
                    rs = new RecordSet("select * from Daten where ID = 0", Global.gDB);

                    rs.AddNew();
                    // The new ID is the current maximum ID in Daten plus one, e.g. 41 becomes 42;
                    // rows written here always get Typ 120.
                    int max = Global.gDB.GetMax("ID", "Daten") + 1;
                    rs.SetLong("ID", max);
                    rs.SetLong("Typ", 120);
                }
                else
                {
                    // In edit mode the row is selected by gGespImportID and its Daten and Datum
                    // fields are overwritten.
                    rs = new RecordSet("select * from Daten where ID = " + Global.gGespImportID.ToString(), Global.gDB);
                }

                // Fields are joined with tabs, so a tab inside the name or copy path would shift
                // every field after it.
                rs.SetValue("Daten", String.Join("\t", saData));
                // The date is stored as a short-date string in the current culture's format.
                rs.SetValue("Datum", DateTime.Now.ToShortDateString());
                
                // Update writes the row before Close releases the record set.
                rs.Update();
                rs.Close();

                // The saved-imports grid on page g is refilled so the new or changed entry
                // appears.
                Global.gfrmImport.g.FillGrid();

                // The name and edit flag are cleared here only after a successful write.
                txtName.Text = "";
                Global.gbChangeGespImport = false;
            }
            catch (Exception e)
            {
                // The message includes the full exception text with its stack trace.
                MessageBox.Show("Die Import konnte nicht gespeichert werden:" + Environment.NewLine + e.ToString(), "Import speichern", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return 0;
            }

            return 1;
        }

        /// <summary>
        /// Saves the import setting on closing
        /// </summary>
        public void WindowClosing()
        {
            // Save's result is discarded; a missing name or a failed save only shows its message
            // box.
            Save();
        }
        
    }
}
