/*
 * Shows the transactions (`Umsätze`) marked new after orders were sent, plus a second grid of
 * unknown direct debits (`Lastschriften`). `Window_Loaded` fills the grids. Depending on the
 * counts and `SendOk`, it then shows the full dock layout, shows a compact "nothing new" layout,
 * or closes at once. Context menus on either grid record which grid was clicked in `m_bLasGrid`
 * and route their keys through `PopupClick`. The marking and planning actions therefore act on the
 * grid whose menu was opened last. On closing, every row with Status 1 is set to Old inside a
 * transaction, and the checkbox states are written back to `BralaLia.Flag`.
 */
using System;
using System.Windows;
using System.Windows.Input;

using Mibelix.Banco.Db;
using Mibelix.Banco.Grids;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaktionslogik für frmUmsNeue.xaml
    /// </summary>
    public partial class frmUmsNeue : MibelixFormBase
    {
        private int m_AnzLas;                                          //Anzahl unbekannter Lastschriften
        private bool m_bLasGrid;                                       //im LatsGrid geklickt
        /// <summary>
        /// Set by the caller before the window loads; `Window_Loaded` reads it to choose the
        /// headline and whether an empty result closes the window.
        /// </summary>
        public bool SendOk = false;

        public frmUmsNeue()
        {
            InitializeComponent();
            // Only one toolbar button is configured, so `tbUnten_Click` closes the window for any
            // key.
            tbUnten.Icon =  "ok";
            tbUnten.Text = "_Ok";
            tbUnten.Key = "ok";
        }
        private void tbUnten_Click(string key)
        {
            Close();
        }


        /// <summary>
        /// `chkShowIfNew` can be used only while `chkShowWindow` is checked. On re-enabling, its
        /// state is reloaded from the `NeueUmsLeerAnzeigen` flag instead of being restored.
        /// </summary>
        private void chkShowWindow_Click()
        {
            if (chkShowWindow.IsChecked.Value == true)
            {
                if (BralaLia.GetFlag(BralaLia.mibelixFlags.NeueUmsLeerAnzeigen) == true)
                    chkShowIfNew.IsChecked = true;
                else
                    chkShowIfNew.IsChecked = false;
                chkShowIfNew.IsEnabled = true;
            }
            else
            {
                chkShowIfNew.IsChecked = false;
                chkShowIfNew.IsEnabled = false;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            int AnzUmsBekannt = 0;                                 //Anzahl bekannter Ums
            int AnzUmsUnbekannt = 0;                               //Anzahl unbekannter Ums

            // The checkboxes start from the stored flags. `FormClosing` writes them back, so their
            // changes persist however the window closes.
            chkMarkRead.IsChecked = BralaLia.Flag.UmsNeuRead;
            chkShowWindow.IsChecked = BralaLia.Flag.UmsNeuShow;
            chkShowIfNew.IsChecked = BralaLia.Flag.UmsNeuIfExist;
            chkLas.IsChecked = BralaLia.Flag.UmsCheckLas;

            // Fills the transaction grid and returns three counts: booked, unbooked, and unknown
            // direct debits. The last count goes into `m_AnzLas`.
            clsGrid.GridFillUmsNeu(grdUms, false, out AnzUmsBekannt, out AnzUmsUnbekannt, out m_AnzLas, -1);
            if (SendOk == true)
            {
                lblHeadline.Content = "Ihre Aufträge wurden erfolgreich ausgeführt.";
                imgStatusGreen.Visibility = Visibility.Visible;
                imgStatusYellow.Visibility = Visibility.Hidden;
            }
            else
            {
                lblHeadline.Content = "Ihre Aufträge konnten nur teilweise ausgeführt werden.";
                imgStatusGreen.Visibility = Visibility.Hidden;
                imgStatusYellow.Visibility = Visibility.Visible;
            }
            // Any new transaction selects the full layout. For example, 3 booked and 2 unbooked
            // give the dock title "3 neue gebuchte Umsätze vorhanden / 2 ungebuchte Umsätze" and
            // the line "Es gibt neue ungebuchte und gebuchte Umsätze."; 0 booked and 2 unbooked
            // give "Keine neuen gebuchten Umsätze vorhanden / 2 ungebuchte Umsätze".
            if ((AnzUmsBekannt > 0) | (AnzUmsUnbekannt > 0))
            {
                Form = "NeueUmsVorhanden";
                BralaLia.FormLoadPos(Form, this);
                string s;
                if (AnzUmsBekannt > 0)
                    s = AnzUmsBekannt.ToString() + " neue gebuchte Umsätze vorhanden";
                else
                    s = "Keine neuen gebuchten Umsätze vorhanden";
                if (AnzUmsUnbekannt > 0)
                    s = s + " / " + AnzUmsUnbekannt.ToString() + " ungebuchte Umsätze";
                if ((AnzUmsBekannt > 0) & (AnzUmsUnbekannt > 0))
                    lblHeadline.Content = lblHeadline.Content?.ToString() + Environment.NewLine + "Es gibt neue ungebuchte und gebuchte Umsätze.";
                else
                if (AnzUmsBekannt > 0)
                    lblHeadline.Content = lblHeadline.Content?.ToString() + Environment.NewLine + "Es gibt neue gebuchte Umsätze.";
                else
                    lblHeadline.Content = lblHeadline.Content?.ToString() + Environment.NewLine + "Es gibt neue ungebuchte Umsätze.";
                // The dock must be initialised before `ItemByKey` is used to set titles and
                // states.
                dock.Init(spDock);
                dock.ItemByKey("umsätze").Title = s;
                // The debit grid is filled only when unknown debits exist. `GridFillLasWarn` then
                // overwrites `m_AnzLas` with its own count.
                if (m_AnzLas > 0)
                {
                    clsGrid.GridFillLasWarn(grdLas, true, out m_AnzLas, -1);
                    dock.ItemByKey("lastschriften").State = DockState.Closed;
                }
                else
                {
                    dock.ItemByKey("lastschriften").State = DockState.Hidden;
                }
            }
            else
            if (SendOk == true)
            {
                // No new transactions after a successful send. With the `NeueUmsLeerAnzeigen` flag
                // set, the window closes at once; otherwise the compact layout is built.
                if (BralaLia.GetFlag(BralaLia.mibelixFlags.NeueUmsLeerAnzeigen) == true)
                {
                    Close();
                }
                else
                {
                    Form = "NeueUmsLeer";
                    BralaLia.FormLoadPos(Form, this);
                    lblHeadline.Content = lblHeadline.Content?.ToString() + Environment.NewLine + "Es gibt keine neuen Umsätze.";
                    // Compact layout of 500 × 170 with the dock row collapsed to zero height and
                    // the top row taking the remaining space.
                    Height = 170;
                    Width = 500;
                    ResizeMode = ResizeMode.NoResize;
                    this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    rowDock.Height = new GridLength(0);
                    rowTop.Height = new GridLength(1, GridUnitType.Star);
                    rowBottom.Height = new GridLength(54d);
                    chkMarkRead.Visibility = Visibility.Hidden;
                    spDock.Visibility = Visibility.Collapsed ;
                    chkMarkRead.Visibility = Visibility.Collapsed ;
                }
            }
            else
            {
                // No transactions and an incomplete send: the window closes without being shown.
                Close();
            }
            // `FormClosing` reverses this with `Height--`.
            this.Height++;
        }

        /// <summary>
        /// Turns every new row (Status 1) into Old. When "mark read" is checked, `LeseStatus` is
        /// also set to `Unmark` on each row whose `LeseStatus` is not already `Read`. Afterwards
        /// the checkbox flags are stored.
        /// </summary>
        private void FormClosing()
        {
            var db = default(RecordSet);
            bool bRead = chkMarkRead.IsChecked.Value;
            BralaLia.Flag.UmsNeuRead = bRead;
            db = new RecordSet("SELECT * FROM Umsätze WHERE Status = 1", User.Db);
            if (db.RecordCount > 0)
            {
                // The return value records whether a transaction was opened; only then is it
                // rolled back on failure.
                bool TransOffen = User.Db.BeginTrans();
                db.MoveFirst();
                while (!db.EOF)
                {
                    db.SetLong("Status", (int)eStatusMark.Old);
                    if (bRead == true)
                    {
                        if (db.GetLong("LeseStatus") != (int)eStatusMark.Read)
                            db.SetLong("LeseStatus", (int)eStatusMark.Unmark);
                    }
                    db.MoveNext();
                }
                try
                {
                    // `Update` runs once after the loop and inside the try. A failure there rolls
                    // back and rethrows to the closing handler.
                    db.Update();
                    User.Db.CommitTrans();
                }
                catch
                {
                    if (TransOffen)
                        User.Db.RollbackTrans();
                    throw;
                }
            }
            // Reached in both cases, so the recordset is closed whether or not rows were found.
            db.Close();
            db = null;
            BralaLia.Flag.UmsNeuShow = chkShowWindow.IsChecked.Value;
            BralaLia.Flag.UmsNeuIfExist = chkShowIfNew.IsChecked.Value;
            BralaLia.Flag.UmsCheckLas = chkLas.IsChecked.Value;
            this.Height--;
        }

        /// <summary>
        /// Builds the context menu for the grid that was right-clicked and records that grid in
        /// `m_bLasGrid`. `SelectedRows` entries are used as record IDs for `SucheUmsatz`. `bMark`
        /// stays true for the debit grid, for an empty selection, and when every selected
        /// transaction has `Flags` equal to `bePlanned`. In that case the "remove mark" item
        /// replaces the colour submenu.
        /// </summary>
        private void zeigePopup(bool bLasGrid, MibelixContextMenu menu)
        {
            bool SingleRow = default(bool);                                                //Eine Zeile ausgewählt
            bool bMark = default(bool);                                                    //Umsatz ist markiert
            bool planEnabled = default(bool);                                              //Planungsfunktionen sind verfügbar
            System.Windows.Controls.MenuItem _Menu;

            m_bLasGrid = bLasGrid;
            MibelixHierarchieGrid grd;
            if (bLasGrid == true) grd = this.grdLas; else grd = this.grdUms;
            SingleRow = grd.SelectedRows.Count == 1;
            bMark = true;
            if (bLasGrid == false)
            {
                for (int i = 0; i <= grd.SelectedRows.Count - 1; i++)
                {
                    int nRow = grd.SelectedRows[i];
                    RecordSet rsUms;
                    if (SucheUmsatz(nRow, out rsUms) == true)
                    {
                        if (rsUms.GetLong("Flags") != (long)eUmsFlags.bePlanned)
                        {
                            bMark = false;
                        }
                        rsUms.Close();
                    }
                }
            }
            if (bMark == true)
            {
                menu.AddMenu("Markierung der Lastschrift entfernen", "lastmark");
            }
            else
            {
                _Menu = menu.AddMenu("Umsatz markieren", "marktop");
                menu.AddMenu(_Menu, "keine Markierung", "mark:" + (int)MibelixFarbenObj.eStatusFlag.keine);
                // With the `EXTERN` function allowed, the colour entries come from the configured
                // status colours; otherwise three fixed colours are offered. Every entry key has
                // the form "mark:<number>".
                if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.EXTERN) == true)
                {
                    for (int i = 0; i < BralaLia.Farben.Typ((int)MibelixFarben.eFarbenTypen.Status).Count; i++)
                    {
                        menu.AddMenu(_Menu, BralaLia.Farben.Typ((int)MibelixFarben.eFarbenTypen.Status).Farbe(i).Name, "mark:" + BralaLia.Farben.Typ((int)MibelixFarben.eFarbenTypen.Status).Farbe(i).Ref.ToString(), BralaLia.Farben.Typ((int)MibelixFarben.eFarbenTypen.Status).Farbe(i).Color);
                    }
                }
                else
                {
                    menu.AddMenu(_Menu, "rote Markierung", "mark:" + (int)MibelixFarbenObj.eStatusFlag.rot , (int)MibelixFarben.eFarben.hellrot);
                    menu.AddMenu(_Menu, "grüne Markierung", "mark:" + (int)MibelixFarbenObj.eStatusFlag.gruen, (int)MibelixFarben.eFarben.hellgruen);
                    menu.AddMenu(_Menu, "gelbe Markierung", "mark:" + (int)MibelixFarbenObj.eStatusFlag.gelb, (int)MibelixFarben.eFarben.hellgelb);
                }
            }
            // Planning entries appear only for exactly one selected row. `planEnabled` only
            // enables or disables them. The five interval items hang under whichever "pln" item
            // was created last, and their keys run from plan01 to plan12.
            if (SingleRow == true)
            {
                planEnabled = BralaLia.IsAllowed(BralaLia.mibelixFunctions.UMSNEU_PLANUNG);
                if (bMark == true)
                {
                    _Menu = menu.AddMenu("als regelmäßige Lastschrift anlegen", "pln", planEnabled);
                    menu.AddMenu("Empfänger legitimieren (nicht mehr markieren)", "legitim", planEnabled);
                }
                else
                {
                    menu.AddSeparator();
                    _Menu = menu.AddMenu("als regelmäßige Einnahme/Ausgabe anlegen", "pln", planEnabled);
                }
                menu.AddMenu(_Menu, "monatlich", "plan01");
                menu.AddMenu(_Menu, "jeden 2. Monat", "plan02");
                menu.AddMenu(_Menu, "jeden 3. Monat", "plan03");
                menu.AddMenu(_Menu, "jeden 6. Monat", "plan06");
                menu.AddMenu(_Menu, "jährlich", "plan12");

            }
        }


        /// <summary>
        /// Dispatches menu keys. The parent keys "marktop" and "pln" have no handler effect.
        /// "marktop" starts with "mark" but contains no colon, and "pln" does not start with
        /// "plan".
        /// </summary>
        public void PopupClick(string Key)
        {
            switch (Key)
            {
                case "lastmark":
                    Markieren((int)MibelixFarbenObj.eStatusFlag.keine);
                    break;
                case "legitim":
                    // Legitimising goes through the same row lookup as planning, with interval 0.
                    PlanungErstellen(0, true);
                    Aktualisiere();
                    break;
                default:
                    // For "mark:3", `IndexOf` returns 4 and `Substring(5)` yields "3", so the
                    // selected rows get flag 3.
                    if (Key.StartsWith("mark") == true)
                    {
                        int i = Key.IndexOf(":");
                        if (i > 0)
                        {
                            Markieren(MibelixProcs.StringToInt(Key.Substring(i + 1)));
                        }
                    }
                    else
                    if (Key.StartsWith("mrow") == true)
                    {
                        //ignore
                    }
                    else
                    if (Key.StartsWith("umb:") == true)
                    {
                        //ignore
                    }
                    else
                    if (Key.StartsWith("plan") == true)
                    {
                        // For "plan06", `Substring(4)` is "06", which is converted to 6 and passed
                        // as the interval.
                        PlanungErstellen(MibelixProcs.StringToInt(Key.Substring(4)));
                        Aktualisiere();
                    }
                    break;
            }
        }

        /// <summary>
        /// Two passes over the selection: record IDs are used for the database write, and grid row
        /// numbers are used for the on-screen update.
        /// </summary>
        private void Markieren(int Typ)
        {
            MibelixHierarchieGrid grd;
            if (m_bLasGrid == true)
                grd = this.grdLas;
            else
                grd = this.grdUms;
            for (int i = 0; i <= grd.SelectedRows.Count - 1; i++)
            {
                var nRow = grd.SelectedRows[i];
                MarkiereZeile(nRow, Typ);
            }
            for (int i = 0; i <= grd.SelectedRowNumbers.Count - 1; i++)
            {
                var nRow = grd.SelectedRowNumbers[i];
                zeigeMarkierung(grd, nRow, Typ);
            }
        }

        /// <summary>
        /// Does nothing when no row matches the ID.
        /// </summary>
        private void MarkiereZeile(int ID, int Typ)
        {
            RecordSet rsUms;
            if (SucheUmsatz(ID, out rsUms) == true)
            {
                rsUms.SetLong("Flags", Typ);
                rsUms.Update();
                rsUms.Close();
            }
        }

        /// <summary>
        /// Returns true only for a positive ID whose query gives an open recordset with at least
        /// one row. In every other case `rs` is set to a new empty `RecordSet` and false is
        /// returned. Callers close `rs` only after true.
        /// </summary>
        private bool SucheUmsatz(int ID, out RecordSet rs)
        {
            if (ID > 0)
            {
                rs = new RecordSet("SELECT * FROM Umsätze WHERE ID = " + ID.ToString(), User.Db);
                if (rs.State() == (int)ADODB.ObjectStateEnum.adStateOpen)
                {
                    return (!rs.EOF);
                }
            }
            rs = new RecordSet();
            return false;
        }

        /// <summary>
        /// Zeigt Markierung an
        /// </summary>
        /// <param name="grd">Grid</param>
        /// <param name="Row">Zeilenzähler</param>
        /// <param name="Flag">Markierungfarbe</param>
        private void zeigeMarkierung(MibelixHierarchieGrid grd, int Row, int Flag)
        {
            // Column 1 of the grid shows the flag value as text.
            grd.UpdateHGridText(Row, 1, Flag.ToString());
        }

        /// <summary>
        /// Erstelle neue Planung
        /// </summary>
        /// <param name="Turnus">
        /// 1 = monatlich
        /// 2 = jeden 2. Monat
        /// 3 = jeden 3. Monat
        /// 6 = jeden 6. Monat
        /// 12 = jährlich</param>
        private void PlanungErstellen(int Turnus = 0,bool bLegitim = false)
        {
            // Works on the first selected ID of the grid recorded in `m_bLasGrid`. With nothing
            // selected the ID stays 0, the lookup fails, and the message shows "Umsatz nicht
            // gefunden: 0".
            string cKtoNr;                                                   //Kontonummer der aktuellen Zeile
            string cBlz;                                                     //BLZ der aktuellen Zeile
            string cBetrag;                                                  //Betrag der aktuellen Zeile
            string cText;                                                    //Buchungstext/Vwz der aktuellen Zeile
            string cName;                                                    //Name des Partners
            int nErstellZeile = 0;                                                //nr der Zeile die ausgewählt ist
            RecordSet rsUms;                                                 //Recordset Umsatz
            int nArt;

            if (m_bLasGrid == true)
            {
                if (grdLas.SelectedRows.Count > 0)
                {
                    nErstellZeile = grdLas.SelectedRows[0];
                }
            }
            else
            {
                if (grdUms.SelectedRows.Count > 0)
                {
                    nErstellZeile = grdUms.SelectedRows[0];
                }
            }
            if (SucheUmsatz(nErstellZeile, out rsUms) == true)
            {
                cKtoNr = rsUms.GetValue("KontoNummer");
                cBlz = rsUms.GetValue("BLZ_Konto");
                cName = rsUms.GetValue("Name");
                cBetrag = rsUms.GetValue("Betrag");
                cText = rsUms.GetValue("Vwz");
                if (bLegitim == true)
                {
                    // The result of `PlanEmpfLegitim` has no effect; the row is reset afterwards
                    // either way.
                    if (clsUms.PlanEmpfLegitim(rsUms.GetLong ("KontoID"), cKtoNr, cBlz, cName,
                        cBetrag, cText, rsUms.GetValue("Buchungsdatum"), rsUms.GetLong("Kategorie")) == true)
                    { }
                }
                else
                {
                    // The plan type comes from the grid first, then from the sign of the amount.
                    // An amount that `BetragWert` evaluates below zero gives `PLAN_AUS`, and zero
                    // or positive gives `PLAN_EIN`.
                    if (m_bLasGrid == true)
                        nArt = BanCoKonstanten.BE_TYP_PLAN_LAS;
                    else
                    if (MibelixProcs.BetragWert(cBetrag) < 0d)
                        nArt = BanCoKonstanten.BE_TYP_PLAN_AUS;
                    else
                        nArt = BanCoKonstanten.BE_TYP_PLAN_EIN;

                    clsUms.NeuePlanung(rsUms.GetLong ("KontoID"), cKtoNr, cBlz, cName, cBetrag, 
                                       cText, rsUms.GetValue("Buchungsdatum"), nArt, Turnus, rsUms.GetLong("Kategorie"));
                }
                // After planning or legitimising, `Flags` 0 is written back to the row.
                MarkiereZeile(nErstellZeile, 0);
            }
            else
                MessageBox.Show("Umsatz nicht gefunden: " + nErstellZeile.ToString());
        }

        /// <summary>
        /// Refills both grids after a plan change. `anz` keeps the earlier debit count, so the
        /// second dock item's title is updated only when debits were present before.
        /// </summary>
        private void Aktualisiere()
        {
            int anz = m_AnzLas;
            grdUms.Rows = 0;
            // The booked and unbooked counts are discarded; only the debit count is kept.
            clsGrid.GridFillUmsNeu(grdUms, false, out _, out _, out m_AnzLas, -1);
            if (m_AnzLas > 0)
            {
                clsGrid.GridFillLasWarn(grdLas, true, out m_AnzLas, -1);
            }
            if (anz > 0)
            {
                if (m_AnzLas == 0)
                    dock.Items[1].Title = "keine unbekannten Lastschriften";
                else
                    dock.Items[1].Title = Convert.ToString(m_AnzLas) + " neue unbekannte Lastschrift(en)";
            }
        }


        /// <summary>
        /// A fresh menu is built on every popup, so it always reflects the current selection and
        /// rights.
        /// </summary>
        private void grdUms_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            var _menu = new MibelixContextMenu(clickEvent);
            zeigePopup(false, _menu);
            grdUms.CtxMenu = _menu.GetContextMenu;
        }

        private void grdUms_PopupClick(string key)
        {
            PopupClick(key);
        }

        private void grdLas_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            var _menu = new MibelixContextMenu(clickEvent);
            zeigePopup(true, _menu);
            grdLas.CtxMenu = _menu.GetContextMenu;
        }

        private void grdLas_PopupClick(string key)
        {
            PopupClick(key);
        }
        /// <summary>
        /// Only the menu of the "umsätze" dock item is handled: adjust columns, search, or CSV
        /// export.
        /// </summary>
        private void Dock_MenuClick(string ItemKey, string MenuKey)
        {
            if (ItemKey == "umsätze")
            { 
                if (MenuKey == "tabanpassen")
            {
                    grdUms.ZeigeOptions(true, 0d);
                }
                else
                if (MenuKey == "tabsuche")
                {
                    grdUms.Search();
                }
                else
                if (MenuKey == "tabexport")
                {
                    grdUms.ExportCSV(false);
                }
            }
        }


        private void MibelixFormBase_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter closes the window. The key is marked handled, so it does not reach the grids
            // or checkboxes.
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                Close();
            }
        }
        
        private void MibelixFormBase_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Runs on every close path, so the status update and the flag saving happen however
            // the window is closed.
            FormClosing();
        }
    }
}
