/*
 * Opens the application's dialogs, each with a single call from the rest of the program. The
 * feature windows first check BralaLia.IsAllowed, count the use through clsCounter under a
 * three-letter key, set Global.MainWin as owner and show the window modally. Some methods then
 * hand results back to the caller or refresh the current page, the menu or the layout. Two of them
 * work on User's active account, and one of these also changes it.
 */
using System;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Exe.Layout;
using System.Windows;
using Mibelix.Banco.Option;
using Mibelix.Banco.WpfControls;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Exe.Pages;
using Mibelix.Banco.Exe.Tabs.KontoEdit;
using Mibelix.Banco.Exe.Tabs;

namespace Mibelix.Banco.Exe
{
    #region Public methods
    //=========================== Öffne Fenster ===========================
    // Die Bildschirmausgaben sind in dieser Klasse zusammengefasst
    // um die Lesbarkeit des restlichen Codes zu verbessern

    internal static class clsForms
    {
        /// <summary>
        /// Calls the Empfaenger window in normal mode
        /// </summary>
        public static void ShowEmpfWindow()
        {
            // The fourth argument is the search flag and the fifth the recipient to start on. This
            // overload passes false and 0, and no result is read back.
            frmEmpfListe win = new frmEmpfListe(User.Db, User.Kategorien, User.Konten, false, 0);
            // Every opening of the recipient list counts under "EMP", whichever overload is used.
            clsCounter.AddFuncCount("EMP");
            ((Window)win).ShowDialog();
        }

        /// <summary>
        /// Calls the Empfaenger window to edit an entry
        /// </summary>
        /// <param name="EmpfID">ID of the record to edit/to show in mode Empfaenger</param>
        public static void ShowEmpfWindow(int EmpfID)
        {
            // Same dialog with the search flag set and EmpfID as the start record. Unlike the ref
            // overload, it reads no IDs back.
            frmEmpfListe win = new frmEmpfListe(User.Db, User.Kategorien, User.Konten, true, EmpfID);
            clsCounter.AddFuncCount("EMP");
            ((Window)win).ShowDialog();
        }

        /// <summary>
        /// Kann für direktes Mehrfachauswahl-Dialgofenster Empfänger/Zahlungsempfänger genutzt werden.
        /// </summary>
        /// <param name="bSuche">Wenn suche = false, dann Hauptaufruf, nur Neuanlage</param>
        /// <param name="EmpfID">Adresse, auf deren Zahlungsempfänger pos. wird bei suche=true</param>
        /// <param name="ZahlID">Rückgabe der ausgewählten/angelegten Zahlungsempfänger-ID</param>
        public static void ShowEmpfWindow(bool bSuche, ref int EmpfID, ref int ZahlID)
        {
            frmEmpfListe win = new frmEmpfListe(User.Db, User.Kategorien, User.Konten, bSuche, EmpfID);
            clsCounter.AddFuncCount("EMP");
            ((Window)win).ShowDialog();
            // Both IDs are read from the dialog after it closes and overwrite the caller's values,
            // however it was closed.
            EmpfID = win.EmpfId;
            ZahlID = win.ZahlId;
        }

        /// <summary>
        /// Calls the Kategorie window
        /// </summary>
        public static void ShowKatWindow(int KatID = 0, bool SuchModus = false)
        {
            // Without permission for categories nothing happens: no count and no window.
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Kategorien))
            {
                clsCounter.AddFuncCount("KAT");

                frmKategorien win = new frmKategorien();
                win.Owner = Global.MainWin;
                win.ShowDialog();
                // After categories are edited, only the turnover page is refreshed; any other
                // current page is left as it is.
                if (Global.CurrentPage is pageUmsaetze)
                {
                    Global.CurrentPage.Aktualisiere();
                }
            }
        }

        /// <summary>
        /// Calls the Farben window
        /// </summary>
        public static void ShowFarbenWindow()
        {
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Farben))
            {
                clsCounter.AddFuncCount("FAR");

                frmFarben win = new frmFarben();
                win.Owner = Global.MainWin;
                win.ShowDialog();
            }
        }

		/// <summary>
		/// Kostenstellen
		/// </summary>
		public static void ShowKostenWindow()
		{
			if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Kostenstellen))
			{
				clsCounter.AddFuncCount("KOS");

				frmKostenstellen win = new frmKostenstellen();
				win.Owner = Global.MainWin;
				win.ShowDialog();
			}
		}

        /// <summary>
        /// Calls the Layout window
        /// </summary>
        public static void ShowLayout()
        {
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Layout))
            {
                clsCounter.AddFuncCount("LAY");

                LayoutWizard win = new LayoutWizard();
                win.Owner = Global.MainWin;
                win.ShowDialog();

                // Menu and layout are rebuilt only when the wizard reports a result, and the menu
                // is refreshed before RefreshLayout(true).
                if (win.Result)
                {
                    Global.MainWin.mainMenu.RefreshMenu();
                    Global.MainWin.RefreshLayout(true);
                }
            }
        }

        /// <summary>
        /// Calls the Regeln window
        /// </summary>
        public static void ShowRegelWindow()
        {
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Regeln))
            {
                clsCounter.AddFuncCount("REG");

                frmRegeln win = new frmRegeln();
                // The same window instance is shown again for as long as the dialog sets ReShow
                // during its run. Resetting the flag before each show keeps an earlier true from
                // repeating the loop.
                do
                {
                    win.ReShow = false;
                    win.ShowDialog();
                } while (win.ReShow);
            }
        }

        /// <summary>
        /// Calls the info dialog
        /// </summary>
        public static void ShowInfoWindow()
        {
            frmInfo win = new frmInfo();
            win.Owner = Global.MainWin;
            win.ShowDialog();
        }

        /// <summary>
        /// Opens the details window for Umsaetze
        /// </summary>
        public static bool ShowUmsDetails(frmUmsDetails.DelegateMove move, int ID, int AktuellePos, int Anzahl)
        {
            // Passes the move delegate, the record ID and its position among Anzahl entries, and
            // returns the dialog's RefreshAll flag.
            frmUmsDetails win = new frmUmsDetails(move, ID, AktuellePos, Anzahl, null);
            win.ShowDialog();
            return win.RefreshAll;
        }

        /// <summary>
        /// Differs from ShowUmsDetails only in returning HasChanged instead of RefreshAll.
        /// </summary>
        public static bool ShowUmsDetailsUebersicht(frmUmsDetails.DelegateMove move, int ID, int AktuellePos, int Anzahl)
        {
            frmUmsDetails win = new frmUmsDetails(move, ID, AktuellePos, Anzahl, null);
            win.ShowDialog();
            return win.HasChanged;
        }

        public static void ShowUmsOffenDetails(int ID)
        {
            // With no move delegate, position 0 and a count of 1, the dialog gets a single record.
            // Offene is set before ShowDialog so the dialog already has it when it opens.
            frmUmsDetails win = new frmUmsDetails(null, ID, 0, 1, null);
            win.Offene = true;
            win.ShowDialog();
        }

        /// <summary>
        /// Opens the Sendebericht
        /// </summary>
        public static void ShowSendebericht()
        {
            frmSendeBericht win = new frmSendeBericht();
            win.ShowDialog();
        }

        /// <summary>
        /// Opens the Sendeprotokolle
        /// </summary>
        public static void ShowSendeprotokolle(Window owner)
        {
            // At most one prompt appears, and a pending update takes precedence over an upgrade.
            // The protocol window is skipped only when the user accepts and ShowUpdate or
            // ShowUpgrade returns true; otherwise it opens as usual.
            if (clsUpdate.UpdateExists)
            {
                if (MessageBox.Show("Sie nutzen nicht die aktuellste Version.\nEs ist ein Update auf Version " + clsUpdate.Version +" verfügbar.\nBitte führen Sie bei Problemen zuerst ein Update durch und versuchen Sie es dann erneut.",
                      "Update vorhanden", MessageBoxButton.OKCancel, MessageBoxImage.Information) == MessageBoxResult.OK)
                {
                    if (clsUpdate.ShowUpdate())
                        return;
                }
            }
            else if (clsUpdate.UpgradeExists)
            {
                if (MessageBox.Show("Die neue Version " + clsUpdate.UpgradeVersion + " ist verfügbar.\nViele Probleme in älteren Versionen sind durch Installation der neuesten Version behoben.\n\nSie können die Version für 60 Tage kostenlos testen und alle Ihre Daten werden übernommen.\n\nMöchten Sie jetzt Version " + clsUpdate.UpgradeVersion + " herunterladen?",
                      "Neue Version vorhanden", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    if (clsUpdate.ShowUpgrade())
                        return;
                }
            }

            frmSendeprotokolle win = new frmSendeprotokolle();
            win.Owner = owner;
            win.ShowDialog();
        }

        /// <summary>
        /// Öffnet den Dialog zur Institutswahl
        /// </summary>
        public static int InstitutWaehlen(clsZugangsDaten zugang)
        {
            // Edit is set before the dialog is shown. The returned bank ID is whatever
            // ResultBankID holds after the dialog closes, however it was closed.
            frmKontoMedien form = new frmKontoMedien(zugang);
            form.Edit = true;
            form.ShowDialog();
            return form.ResultBankID;
        }

        /// <summary>
        /// Öffnet den Dialog zur Abfrage der Kontodaten nach dem Import
        /// </summary>
        public static void ShowKontoAbfrage(int KontoID)
        {
            // Makes KontoID the application's active account before the dialog opens, and it stays
            // active afterwards. If no account results, no dialog is shown.
            User.SetzeAktivesKonto(KontoID);
            KontoDaten Konto = User.AktivKonto;

            if (Konto != null)
            {
                frmKontoEdit form = new frmKontoEdit(Konto, (int)frmKontoEdit.KontoEditMode.OnlyKontoAbfr);
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Öffnet den passenden Dialog zur Einrichtung/Änderung der Konto-Zugangsdaten
        /// </summary>
        public static void ShowKontoZugang()
        {
            // Unlike ShowKontoAbfrage, this works on the account that is already active and leaves
            // it unchanged; without an active account, no dialog opens.
            KontoDaten Konto = User.AktivKonto;

            if (Konto != null)
            {
                frmKontoEdit form = new frmKontoEdit(Konto, (int)frmKontoEdit.KontoEditMode.OnlyKontozugang);
                form.ShowDialog();
            }
        }
    }
    #endregion
}
