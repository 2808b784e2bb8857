/*
 * Lists payment orders either as open orders or, when the constructor flag is set, as already sent
 * ones, and lets the user send, lock or release, re-queue, edit, delete, print, export and merge
 * them. zeigeDaten reloads the grid and the shared RecordSet mrsDaten from the order-type combo,
 * the account scope and, for sent orders, a date range. Selection clicks go through zeigeDetails,
 * which shows either one order's fields or sums, and sets the toolbar buttons. Many methods call
 * sucheAuftrag first, which moves the mrsDaten cursor onto one ID, and then read or write that
 * current record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe.Classes;
using Mibelix.Banco.Option;
using Mibelix.Banco.Controls;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Pages
    {
    /// <summary>
    /// Anzeige von offenen und gesendeten Aufträgen
    /// </summary>
    public partial class pageAuftraege : MibelixPageBase
        {
         /// <summary>
         /// True after GridFillAuftr reported no rows; zeigeDetails and Status then skip all
         /// per-record work.
         /// </summary>
         private bool bKeineDaten = false;
        /// <summary>
        /// Set once in the constructor; chooses between the sent-orders view (true) and the
        /// open-orders view (false) for every branch in this page.
        /// </summary>
        private bool mbAlteAufträge = false;
        /// <summary>
        /// Stays false until MibelixPage_Loaded has set up the grids and combos, so zeigeDaten and
        /// cboArt_SelectionChanged do nothing before then.
        /// </summary>
        private bool mbLoaded = false;
        /// <summary>
        /// Output of GridFillAuftr; enables the "Fehler des letzten Sende-Vorgangs anzeigen"
        /// context-menu entry.
        /// </summary>
        private bool mbBericht = false;
        /// <summary>
        /// True only while exactly one selected order carries a nonzero SammelID; it adds the
        /// "sammelSent" entry to the context menu.
        /// </summary>
        private bool mbSammel = false;
        /// <summary>
        /// HBCI-formatted date range for sent orders; both stay empty until
        /// CboZeitraum_SelectionChanged fills them.
        /// </summary>
        private string mVon = "", mBis = "";
        /// <summary>
        /// Result set behind grdDaten, filled by GridFillAuftr through ref; its cursor is moved by
        /// sucheAuftrag and then read or written by the caller.
        /// </summary>
        private RecordSet mrsDaten = null;

        public pageAuftraege(bool AlteAuftraege)
            {
            // The dock and toolbar set up below must exist before InitializeComponent has created
            // spDock, spHeader and tbUnten.
            InitializeComponent();

            dock.Init(spDock, spHeader);
            mbAlteAufträge = AlteAuftraege;
            // The page identifier decides which entry the main menu marks as current.
            if (AlteAuftraege) Page = BralaLia.mibelixPages.pgAuftraegeSent;
            else Page = BralaLia.mibelixPages.pgAuftraege;
            Global.MainWin.mainMenu.Page = Page;

            // The second argument is the key that EnableButton, Button and tbUnten_Click use; the
            // third is the icon name, which zeigeCmdStatus and Zeige later replace for "status".
            tbUnten.Add("_Senden", "send", "senden", "Alle freigegebenen Aufträge senden");
            tbUnten.Add("Spe_rren", "status", "sperren", "Markierte Aufträge zurückstellen/sperren");
            tbUnten.Add("_Ändern", "edit", "edit", "Markierten Auftrag ändern");
            tbUnten.Add("_Löschen", "delete", "delete", "Markierte Aufträge löschen");
            // The "Mehr" entry opens the menu built by tbUnten_Popup with bMehr = true.
            tbUnten.AddPopup("_Mehr ...", "zusatz", "Klicken Sie hier für weitere Funktionen ...");

            clsGVs.NeueAuftraegeOK(false);
            // Nothing is selected yet, so edit, status and delete start disabled.
            keineAuswahl();
            }

        private void MibelixPage_Loaded(object sender, RoutedEventArgs e)
            {
            // The details grid must be initialised before zeigeDaten calls zeigeDetails, which
            // fills it.
            grdDetails.Init(MibelixGridBase.eModus.Details);

            if (mbAlteAufträge)
                {
                // The combo index is restored while mbLoaded is still false, so
                // cboArt_SelectionChanged neither reloads nor writes the setting back here.
                cboArt.SelectedIndex = BralaLia.Setting.AnzeigeGesendeteAuftraege;
                // Only the sent view shows the date-range column; a width of 0 hides it for open
                // orders.
                rowZeitraum.Width = new GridLength(260);
                cboZeitraum.BereichNumber = BralaLia.Setting.GesendeteAuftrZeitraum;
                }
            else
                {
                cboArt.SelectedIndex = BralaLia.Setting.AnzeigeOffeneAuftraege;
                rowZeitraum.Width = new GridLength(0);
                }

            mbLoaded = true;
            // The first load runs here, after mbLoaded is set; Zeige then runs afterwards, so its
            // button states are the ones left in place on first display.
            zeigeDaten();
            Zeige();
            } // pageAuftraege_Loaded


        public override bool PageClosing()
            {
            return true;
            } // Page_Closing

        public override void Drucken()
            {
            // Printing is refused without the fcDruckAuftraege permission; no message is shown
            // here.
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.fcDruckAuftraege))
                {
                bool gridHasSelection = grdDaten.SelectedRows.Count > 0;
                // The selection flag lets the print dialog offer printing only the marked rows.
                DruckOptionen opt = clsDruck.WähleDruckBereich(DruckModus.Auftragsliste, gridHasSelection, grdDaten);
                // Result false means the user cancelled the dialog.
                if (!opt.Result) return;

                // The condition is false only when the cursor is both before the first and after
                // the last record, that is when the set holds no rows.
                if (!mrsDaten.BOF || !mrsDaten.EOF)
                    {
                    if (opt.Darstellung == DruckDarstellung.Details)
                        {
                        DruckeDetails(opt);
                        }
                    else
                        {
                        // Grid drucken
                        string Title = (mbAlteAufträge ? "Gesendete Aufträge" : "Offene Aufträge");
                        string[] headLines = new string[] { Title };

                        string[] headExt;
                        // With all accounts shown, the header variant receives the title;
                        // otherwise the header of the active account is used.
                        if (User.AlleKonten)
                            headExt = clsDruck.GetHeaderAlleKonten(Title);
                        else
                            headExt = clsDruck.GetHeader();

                        string[] footLines = clsDruck.GetFooter();
                        // No extra footer lines are printed.
                        string[] footExt = new string[0];
                        grdDaten.Druck(opt, headExt, headLines, footLines, footExt);
                        }
                    }
                }
            }

        public override void KontoChanged()
            {
            // A different account changes what GridFillAuftr selects, so the whole list is
            // reloaded.
            zeigeDaten();
            }


        private void zeigeDaten()
            {
            if (mbLoaded)
                {
                // Guard for calls that arrive before the grid exists.
                if ((grdDaten == null)) return;
                string s1 = "";
                if (mbAlteAufträge)
                    s1 = "Gesendete Aufträge ";
                else
                    s1 = "Offene Aufträge ";
                if (User.AlleKonten)
                    {
                    s1 += "für alle Konten";
                    }
                else
                    {
                    // Without an active account the whole title is replaced, not just extended;
                    // with all accounts it reads e.g. "Offene Aufträge für alle Konten".
                    if (User.AktivKonto == null)
                        s1 = "Es sind keine Konten vorhanden";
                    }
                dock.Items[0].Title = s1;

                clsGridAuftrag.AuftragsTyp eTyp;
                // Combo index 0, and any index outside 1 to 8, shows all order types; e.g. index 4
                // selects Lastschrift.
                switch (cboArt.SelectedIndex)
                    {
                    case 1:
                        eTyp = clsGridAuftrag.AuftragsTyp.Überweisung;
                        break;
                    case 2:
                        eTyp = clsGridAuftrag.AuftragsTyp.Dauer;
                        break;
                    case 3:
                        eTyp = clsGridAuftrag.AuftragsTyp.Termin;
                        break;
                    case 4:
                        eTyp = clsGridAuftrag.AuftragsTyp.Lastschrift;
                        break;
                    case 5:
                        eTyp = clsGridAuftrag.AuftragsTyp.SammelGut;
                        break;
                    case 6:
                        eTyp = clsGridAuftrag.AuftragsTyp.SammelLast;
                        break;
                    case 7:
                        eTyp = clsGridAuftrag.AuftragsTyp.Ausland;
                        break;
                    case 8:
                        eTyp = clsGridAuftrag.AuftragsTyp.Abruf;
                        break;
                    default:
                        eTyp = clsGridAuftrag.AuftragsTyp.Alle;
                        break;
                    }

                // The previous result set is closed before GridFillAuftr assigns a new one through
                // ref.
                if (mrsDaten != null) mrsDaten.Close();
                // The 0 argument and the mVon/mBis range are passed through unchanged; on open
                // orders the range is still empty.
                if (clsGridAuftrag.GridFillAuftr(grdDaten, ref mrsDaten, mbAlteAufträge, User.AlleKonten, eTyp, out mbBericht, 0, mVon, mBis))
                    {
                    bKeineDaten = false;
                    // After a reload no row is selected yet, so edit and delete stay off until
                    // zeigeDetails turns them on again.
                    tbUnten.EnableButton("edit", false);
                    tbUnten.EnableButton("delete", false);
                    zeigeDetails();
                    }
                else
                    {
                    bKeineDaten = true;
                    // With no rows every selection-dependent button is disabled and zeigeDetails
                    // only resets the details title.
                    keineAuswahl();
                    zeigeDetails();
                    }

                if (mbAlteAufträge)
                    {
                    // Sent orders cannot be sent again through this button; re-sending goes
                    // through Status.
                    tbUnten.EnableButton("send", false);
                    }
                else
                    {
                    // Open orders can be sent only while at least one order is listed.
                    tbUnten.EnableButton("send", !bKeineDaten);
                    }
                }
            }

        private void cboArt_SelectionChanged(object sender, SelectionChangedEventArgs e)
            {
            // Ignores the change fired while MibelixPage_Loaded restores the saved index.
            if (mbLoaded)
                {
                zeigeDaten();
                if (mbAlteAufträge)
                    {
                    // The chosen type filter is stored separately for each of the two views.
                    BralaLia.Setting.AnzeigeGesendeteAuftraege = cboArt.SelectedIndex;
                    }
                else
                    {
                    BralaLia.Setting.AnzeigeOffeneAuftraege = cboArt.SelectedIndex;
                    }
                }
            }

        private void tbUnten_Click(string key)
            {
            // Keys are the second arguments of the toolbar Add calls in the constructor; the
            // "zusatz" popup button is handled by tbUnten_Popup instead.
            switch (key)
                {
                case "status":
                    Status();
                    break;

                case "edit":
                    Edit();
                    break;

                case "delete":
                    Loeschen();
                    break;

                case "send":
                    Send();
                    break;
                }
            }

        private void grdDaten_GridClicked(int Row, int ID)
            {
            zeigeDetails();
            }


        private void zeigeDetails()
            {
            // Reset on every call and set again only when a single Sammel part is found below.
            mbSammel = false;
            if (bKeineDaten)
                {
                dock.Items[1].Title = "Details";
                }
            else
                {
                // The delete button's state also serves zeigePopup as the "something is marked"
                // flag for several menu entries.
                tbUnten.Button("delete").IsEnabled = grdDaten.SelectedRows.Count > 0;
                if (mbAlteAufträge)
                    {
                    // On the sent view, status (re-send) is available but editing is not.
                    tbUnten.Button("status").IsEnabled = true;
                    tbUnten.Button("edit").IsEnabled = false;
                    }
                // SelectedRows holds order IDs, not row positions, so the single entry is passed
                // straight to sucheAuftrag.
                if (grdDaten.SelectedRows.Count == 1)
                    {
                    if (sucheAuftrag(grdDaten.SelectedRows[0]))
                        {
                        // Reads the record that sucheAuftrag has just made current in mrsDaten.
                        clsGrid.GridFillAuftrDetails(grdDetails, mrsDaten);
                        dock.Items[1].Title = "Details des markierten Auftrags";
                        zeigeCmdStatus();
                        tbUnten.Button("status").IsEnabled = true;
                        // Only open orders are editable.
                        tbUnten.Button("edit").IsEnabled = !mbAlteAufträge;
                        if (mrsDaten.GetLong("SammelID") != 0)
                            {
                            // Ist es ein Auftragsteil eines Sammelauftrags? Dann 
                            // alle Einzelteile anzeigen
                            mbSammel = true;
                            }
                        }
                    }
                else
                    {
                    // With several (or no) marked open orders, the status button is enabled only
                    // if their lock states agree.
                    if (!mbAlteAufträge)
                        {
                        CheckSelected();
                        }
                    // Zero or several marked rows show sums instead of one order's fields.
                    ZeigeDetailMarkierung();
                    }
                }
            }

        public void ZeigeDetailMarkierung()
            {
            double doubleBetrag = 0;
            double doubleBetragSumme = 0;
            double doubleZahlung = 0,
                doubleLast = 0;
            bool mark = false;
            // Any marked row switches from totals over all rows to totals over the marked rows.
            if (grdDaten.SelectedRows.Count > 0)
                {
                mark = true;
                }

            grdDetails.Clear();
            grdDetails.Rows = 0;

            // The sums block is skipped only for the sent view with nothing marked; there only the
            // hint rows appear.
            if (mark || !mbAlteAufträge)
                {
                if (mark)
                    {
                    // The entries are the grid's row data values, the same kind GetRowData
                    // returns, so they feed GetRowDataAsObject directly.
                    List<int> l = grdDaten.SelectedRows;
                    int rows = grdDaten.SelectedRows.Count;
                    for (int i = 0; i < rows; i++)
                        {
                        int row = l[i];
                        // The object behind each row is read as an amount string; rows without one
                        // are left out of every sum.
                        string s1 = grdDaten.GetRowDataAsObject(row) as string;
                        if (s1 != null)
                            {
                            doubleBetrag = MibelixProcs.BetragWert(s1);
                            // Positive amounts count as payments, negative and zero ones as
                            // debits, with the sign flipped; e.g. 100 and -40 give payments 100,
                            // debits 40 and a total of 60.
                            if (doubleBetrag > 0)
                                doubleZahlung += doubleBetrag;
                            else
                                doubleLast -= doubleBetrag;

                            doubleBetragSumme += doubleBetrag;
                            }
                        }

                    dock.Items[1].Title = "Summe der markierten Aufträge";

                    clsGrid.AddGridRow(grdDetails, "Markierte Aufträge", grdDaten.SelectedRows.Count.ToString());
                    }
                else if (!mbAlteAufträge)
                    {
                    // Without a selection on open orders every grid row is summed; GetRowData
                    // turns the row position into the row data key first.
                    for (int iRow = 0; iRow < grdDaten.Rows; iRow++)
                        {
                        int iRowData = grdDaten.GetRowData(iRow);

                        string s1 = grdDaten.GetRowDataAsObject(iRowData) as string;
                        if (s1 != null)
                            {
                            doubleBetrag = MibelixProcs.BetragWert(s1);
                            if (doubleBetrag > 0)
                                doubleZahlung += doubleBetrag;
                            else
                                doubleLast -= doubleBetrag;

                            doubleBetragSumme += doubleBetrag;
                            }
                        }

                    dock.Items[1].Title = "Summe aller Aufträge";

                    clsGrid.AddGridRow(grdDetails, "Aufträge", grdDaten.Rows.ToString());
                    }

                clsGrid.AddGridRow(grdDetails, "Summe der Zahlungen", MibelixProcs.FormatBetragOut(doubleZahlung));
                clsGrid.AddGridRow(grdDetails, "Summe der Lastschriften", MibelixProcs.FormatBetragOut(doubleLast));
                clsGrid.AddGridRow(grdDetails, "Summe der Beträge", MibelixProcs.FormatBetragOut(doubleBetragSumme));
                }
            // Without a selection a blank row and a hint about marking several orders are
            // appended.
            if (!mark)
                {
                clsGrid.AddGridRow(grdDetails, "", "");
                clsGrid.AddGridRow(grdDetails, "", "Markieren Sie mehrere Aufträge, dann werden hier die entsprechenden Summen angezeigt");
                }
            // The rows added above become visible only when the item source is set.
            grdDetails.SetItemSource(false);
            } // ZeigeDetailMarkierung()

        void Send()
            {
            // The result of the send run is not evaluated; the list is reloaded in either case, so
            // sent orders disappear from the open view.
            if (clsSend.HbDoSend(false))
                {

                }
            zeigeDaten();
            } // Send()


        public void PopupClick(string Key)
            {
            // Keys come from zeigePopup and differ from the toolbar keys (e.g. "Status" here,
            // "status" there), so both menus reach the same actions through their own switch.
            switch (Key)
                {
                case "Status":
                    Status();
                    break;

                case "Edit":
                    Edit();
                    break;

                case "Löschen":
                    Loeschen();
                    break;

                case "Send":
                    Send();
                    break;

                case "SendSel":
                    SendSelected();
                    break;

                case "Bericht":
                    clsForms.ShowSendebericht();
                    break;

                case "Beleg":
                    clsDruck.DruckAnfrageBeleg(false);
                    break;

                case "BelegSingle":
                    DruckZahlungsBelegSingle();
                    break;

                case "drucken":
                    Drucken();
                    break;

                case "sammel":
                    ToSammel();
                    break;

                case "sammelSent":
                    // Only the first selected order is used to look up its Sammel group.
                    if (grdDaten.SelectedRows.Count > 0)
                        {
                        ShowSammelSent(grdDaten.SelectedRows[0]);
                        }
                    break;

                case "export":
                    grdDaten.ExportCSV();
                    break;
                }
            }

        void DruckZahlungsBelegSingle()
            {
            clsDruck.PrintZahlungsbelegSel(grdDaten);
            } // DruckZahlungsBelegSingle()


        /// <summary>
        /// Disables the three buttons that need a selection; send is left alone.
        /// </summary>
        private void keineAuswahl()
            {
            tbUnten.EnableButton("edit", false);
            tbUnten.EnableButton("status", false);
            tbUnten.EnableButton("delete", false);
            }

        private void zeigeCmdStatus()
            {
            // Only the open view has a lock/release toggle; on the sent view the button is the
            // re-send button set up in Zeige.
            if (!mbAlteAufträge)
                {
                MibelixTbButton cmd = tbUnten.Button("status");
                if (cmd != null)
                    {
                    // Reads the current mrsDaten record, so a prior sucheAuftrag must have
                    // positioned it; status 0 means released, so the button offers locking, any
                    // other value offers release.
                    if (mrsDaten.GetLong("Status") == 0)
                        {
                        cmd.Text = "Spe_rren";
                        cmd.Icon = "sperren";
                        cmd.ToolTip = "Markierte Aufträge zurückstellen/sperren";
                        }
                    else
                        {
                        cmd.Text = "_Freigeben";
                        cmd.Icon = "freigeben";
                        cmd.ToolTip = "Markierte Aufträge zum Senden freigeben";
                        }
                    }
                }
            }

        /// <summary>
        /// Moves the mrsDaten cursor onto the order with this ID and reports whether it was found;
        /// callers then read or write that current record. IDs of 0 or less return false without
        /// moving the cursor.
        /// </summary>
        public bool sucheAuftrag(int ID)
            {
            try
                {
                if (ID > 0)
                    {
                    mrsDaten.MoveFirst();
                    mrsDaten.Find("ID", ID.ToString());
                    // Find leaves the cursor at EOF when no record matches.
                    return !mrsDaten.EOF;
                    }
                }
            catch (Exception e)
                {
                // Any error is shown in a message box and reported as not found.
                MessageBox.Show(e.Message, "SucheAuftrag");
                }
            return false;
            }

        private void SendSelected()
            {
            int row;
            bool ok;
            bool bRecSet = false;

            if (grdDaten.SelectedRows.Count > 0)
                {
                // Called before and after sending, so new-order handling is reset around the send
                // run.
                clsGVs.NeueAuftraegeOK(false);
                for (int i = 0; i < grdDaten.SelectedRows.Count; i++)
                    {
                    row = grdDaten.SelectedRows[i];
                    if (sucheAuftrag(row))
                        {
                        if (User.Is4AugenPrinzip)
                            {
                            // Prüfen, ob der Auftrag nach Abgleich mit UMSUSR Signatur in Auftrag gültig ist
                            // wenn nicht, dann den Mehrfachsenden nicht zulässig
                            string SigSrc = mrsDaten.GetValue("Signatur");
                            // Under the 4-Augen-Prinzip an order whose stored signature does not
                            // let this user send is skipped and keeps its status.
                            if (!User.UserCanSend(SigSrc, true))
                                {
                                continue;
                                }
                            }
                        // Status 5 marks the order for HbDoSend(true), which handles selected
                        // orders.
                        mrsDaten.SetLong("Status", 5);
                        bRecSet = true;
                        }
                    }
                // The Update runs once after the loop and only when at least one record was
                // marked.
                if (bRecSet) mrsDaten.Update();

                ok = clsSend.HbDoSend(true);
                clsGVs.NeueAuftraegeOK(false);
                zeigeDaten();
                }
            } // SendSelected()

        void ToSammel()
            {
            // The fcDruckÜberweisung permission gates the conversion; the extra true argument is
            // passed on to IsAllowed.
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.fcDruckÜberweisung, true))
                {
                int sel;
                string s = "";

                if (User.Is4AugenPrinzip)
                    {
                    // Merging is refused entirely when the 4-Augen-Prinzip is on.
                    MessageBox.Show("Das 4-Augen-Prinzip ist aktiviert. Sie können deshalb keine Einzelaufträge in einen Sammelauftrag umwandeln.",
                            "4-Augen-Prinzip", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                    }

                if (grdDaten.SelectedRows.Count > 0)
                    {
                    for (int i = 0; i < grdDaten.SelectedRows.Count; i++)
                        {
                        // The selected order IDs are joined with commas, e.g. IDs 12, 15 and 20
                        // give "12,15,20".
                        sel = grdDaten.SelectedRows[i];
                        if (s != "") s += ",";
                        s += sel.ToString();
                        }
                    // The list is reloaded only when Einzel2Sammel reports success.
                    if (clsSammel.Einzel2Sammel(s))
                        {
                        zeigeDaten();
                        }
                    }
                }
            }


        void CheckSelected()
            {
            if (grdDaten.SelectedRows.Count == 0) return;

            int status;
            bool bOK = true;

            // The first marked order sets the reference state; a first ID that is not found leaves
            // bOK true.
            if (sucheAuftrag(grdDaten.SelectedRows[0]))
                {
                status = mrsDaten.GetLong("Status");
                // Every nonzero status counts as locked, so e.g. 1 and 5 agree while 0 and 5 do
                // not.
                if (status != 0)
                    status = 1;
                int AuftrID, status2;
                for (int i = 0; i < grdDaten.SelectedRows.Count; i++)
                    {
                    AuftrID = grdDaten.SelectedRows[i];
                    if (sucheAuftrag(AuftrID))
                        {
                        status2 = mrsDaten.GetLong("Status");
                        if (status2 != 0) status2 = 1;
                        // One differing order is enough to disable the toggle, because a single
                        // press cannot both lock and release.
                        if (status != status2)
                            {
                            bOK = false;
                            break;
                            }
                        }
                    }
                }
            if (bOK)
                {
                tbUnten.EnableButton("status", true);
                // The button text follows the record the cursor was left on by the last
                // sucheAuftrag in the loop.
                zeigeCmdStatus();
                }
            else
                tbUnten.EnableButton("status", false);
            // Editing needs exactly one order, so it stays off whenever this check runs.
            tbUnten.EnableButton("edit", false);
            }

        public void DruckeDetails(DruckOptionen opt)
            {
            // Prints from the shared record set together with the grid, so it needs the data
            // loaded by zeigeDaten.
            clsDruck.PrintAuftragDetails(mrsDaten, grdDaten, mbAlteAufträge, opt);
            }

        void zeigePopup(bool bMehr, MibelixContextMenu menu)
            {
            // The delete button is enabled exactly when rows are marked (see zeigeDetails), so its
            // state enables the selection-based entries.
            bool bLoesch = tbUnten.Button("delete").IsEnabled;
            // Row actions appear only in the grid's own context menu (bMehr false) and not in
            // archive mode.
            if (!User.Archiv && !bMehr)
                {
                if (mbAlteAufträge)
                    {
                    // On the sent view the status action re-queues orders, hence the label "Erneut
                    // ausführen".
                    menu.AddMenu("Erneut ausführen", "Status", bLoesch);
                    }
                else
                    {
                    // Reuses the current toolbar text, so the entry reads "Sperren" or "Freigeben"
                    // like the button.
                    menu.AddMenu(tbUnten.Button("status").Text, "Status", bLoesch);
                    menu.AddMenu("Ändern", "Edit", bLoesch);
                    }
                menu.AddMenu("Löschen", "Löschen", bLoesch);
                menu.AddSeparator();
                }

            if (!mbAlteAufträge)
                {
                // Sending all released orders follows the send button's state; sending marked ones
                // needs a selection.
                menu.AddMenu("Freigegebene Aufträge senden", "Send", tbUnten.Button("send").IsEnabled);
                menu.AddMenu("Markierte Aufträge senden", "SendSel", tbUnten.Button("delete").IsEnabled);
                menu.AddSeparator();
                menu.AddMenu("Markierte Zahlungen in Sammelauftrag umwandeln", "sammel", tbUnten.Button("delete").IsEnabled);
                menu.AddSeparator();
                menu.AddMenu("Fehler des letzten Sende-Vorgangs anzeigen", "Bericht", mbBericht);
                menu.AddSeparator();
                }
            menu.AddMenu("Alle Zahlungsbelege drucken", "Beleg");
            // Printing a single payment slip is offered only on the sent view.
            menu.AddMenu("Zahlungsbeleg drucken", "BelegSingle", mbAlteAufträge);
            // Shown only after zeigeDetails found a single Sammel part.
            if (mbSammel)
                {
                menu.AddSeparator();
                menu.AddMenu("Sammelaufrag-Details anzeigen", "sammelSent");
                }

            menu.AddSeparator();
            menu.AddMenu("Export", "export");
            menu.AddSeparator();
            menu.AddMenu("Drucken (Liste/Details)", "drucken");
            }


        public override void Aktualisiere()
            {
            // A refresh request simply reloads the list from the database.
            zeigeDaten();
            }

        public override void RefreshLayout()
            {
            }


        /// <summary>
        /// Löscht einen Auftrag
        /// </summary>
        void Loeschen()
            {
            MessageBoxResult erg;
            int i, if_id;
            MibelixProgress win1 = null;

            // The count is read once for the confirmation text and the progress threshold.
            int iCount = grdDaten.SelectedRows.Count;
            if (iCount > 1)
                erg = BralaLia.MsgBox("Möchten Sie diese " + iCount.ToString() + " Aufträge wirklich löschen?", "Aufträge löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            else
                erg = BralaLia.MsgBox("Möchten Sie diesen Auftrag wirklich löschen?", "Auftrag löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            if (erg == MessageBoxResult.Yes)
                {
                // A progress window appears only for more than 50 orders.
                if (iCount > 50)
                    {
                    win1 = new MibelixProgress();
                    win1.Show("Aufträge löschen", "", true);
                    }

                for (i = 0; i < grdDaten.SelectedRows.Count; i++)
                    {
                    if_id = grdDaten.SelectedRows[i];
                    // Progress in percent, e.g. 100 selected orders at i = 25 give 25.
                    if (win1 != null) win1.Progress = ((double)(i) / grdDaten.SelectedRows.Count) * 100;
                    // Each selected ID is deleted by its own statement, one per loop pass.
                    User.Db.Execute("DELETE FROM Aufträge WHERE ID = " + if_id.ToString());
                    }
                // The deleted rows cannot stay selected, so the selection buttons are disabled
                // before the reload.
                keineAuswahl();

                if (win1 != null)
                    {
                    win1.Close();
                    win1 = null;
                    }

                zeigeDaten();

                // Other views that show order counts, accounts or the new-order page are refreshed
                // too, since the deletion changes them.
                clsAnzeige.ZeigeAnzahlAufträge();
                Global.MainWin.RefreshKonten(true);
                clsPages.Refresh(BralaLia.mibelixPages.pgAuftragNeu);
                } // if
            } // Loeschen()


        /// <summary>
        /// Ändert einen Auftrag
        /// </summary>
        void Edit()
            {
            int ID;

            if (grdDaten.SelectedRows.Count > 0)
                {
                // Only the first selected ID is edited, even with several marked.
                ID = grdDaten.SelectedRows[0];
                if (ID > 0)
                    {
                    // The list is reloaded only when EditAuftrag returns true.
                    if (clsGVs.EditAuftrag(ID))
                        {
                        zeigeDaten();
                        }
                    }
                }
            }

        void Status()
            {
            int i, intAuftrID, intSammelID;

            // With nothing selected or no data the call has no effect.
            if (grdDaten.SelectedRows.Count > 0)
                {
                if (!bKeineDaten)
                    {
                    if (mbAlteAufträge)
                        {
                        // Alter Auftrag nochmal senden
                        for (i = 0; i < grdDaten.SelectedRows.Count; i++)
                            {
                            intAuftrID = grdDaten.SelectedRows[i];
                            if (sucheAuftrag(intAuftrID))
                                {
                                // GetLong returns 0 for a single order, and that 0 is written as
                                // the new record's SammelID.
                                intSammelID = mrsDaten.GetLong("SammelID");
                                if (intSammelID != 0)
                                    {
                                    // Wenn der alte Auftrag ein Teil eines Sammelauftrags ist,
                                    // dann kann man ihn nur wieder als Sammelauftrag her-
                                    // stellen, sonst ist die Die Kontrolle der Buchungs- 
                                    // berichtszeilen nicht richtig.
                                    if ((intSammelID = clsSammel.CopySammel(intSammelID, "", "")) < 1) return;
                                    }
                                // The query opens the Aufträge table for AddNew; the new record is
                                // filled field by field below.
                                RecordSet rsNew = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                                rsNew.AddNew();

                                // The new ID is one above the highest existing ID, e.g. 41 when
                                // the last ID is 40.
                                rsNew.SetLong("ID", clsDb.FindLastID("Aufträge") + 1);

                                // Base fields come from SetAuftrBaseData first; the copy steps
                                // below then take over the order data from the sent record.
                                clsGVs.SetAuftrBaseData(rsNew, mrsDaten.GetValue("Kennung"), mrsDaten.GetLong("KontoID"));

                                rsNew.SetLong("BankID", mrsDaten.GetLong("BankID"));
                                rsNew.SetValue("Kennung", mrsDaten.GetValue("Kennung"));
                                rsNew.SetValue("EmpfKonto", mrsDaten.GetValue("EmpfKonto"));
                                rsNew.SetValue("EmpfBLZ", mrsDaten.GetValue("EmpfBLZ"));
                                rsNew.SetLong("BankLand", mrsDaten.GetLong("BankLand"));
                                rsNew.SetValue("Betrag", mrsDaten.GetValue("Betrag"));
                                rsNew.SetValue("Währung", mrsDaten.GetValue("Währung"));
                                rsNew.SetValue("Name", mrsDaten.GetValue("Name"));
                                rsNew.SetValue("Vwz", mrsDaten.GetValue("Vwz"));
                                rsNew.SetValue("AusfDatum", mrsDaten.GetValue("AusfDatum"));
                                rsNew.SetValue("DatumVon", mrsDaten.GetValue("DatumVon"));
                                rsNew.SetValue("DatumBis", mrsDaten.GetValue("DatumBis"));
                                rsNew.SetValue("TextSchl", mrsDaten.GetValue("TextSchl"));
                                rsNew.SetLong("Turnus", mrsDaten.GetLong("Turnus"));
                                rsNew.SetValue("ZeitEinheit", mrsDaten.GetValue("ZeitEinheit"));
                                rsNew.SetLong("AusfTag", mrsDaten.GetLong("AusfTag"));
                                rsNew.SetValue("AuftragsID", mrsDaten.GetValue("AuftragsID"));
                                rsNew.SetLong("KategorieID", mrsDaten.GetLong("KategorieID"));
                                // Links the copy to the newly created Sammel group instead of the
                                // old one.
                                rsNew.SetLong("SammelID", intSammelID);
                                rsNew.SetLong("BestandID", mrsDaten.GetLong("BestandID"));
                                rsNew.SetValue("Memo", mrsDaten.GetValue("Memo"));
                                rsNew.SetValue("MandatsRef", mrsDaten.GetValue("MandatsRef"));
                                rsNew.SetValue("EndToEndId", mrsDaten.GetValue("EndToEndId"));
                                rsNew.SetValue("GläubigerID", mrsDaten.GetValue("GläubigerID"));
                                rsNew.SetValue("Notiz", mrsDaten.GetValue("Notiz"));
                                rsNew.SetValue("Zusatz", mrsDaten.GetValue("Zusatz"));

                                rsNew.Update();
                                }
                            }

                        if (grdDaten.SelectedRows.Count > 1)
                            {
                            // The confirmation is shown only when CheckNeueAuftraege returns true;
                            // the text names the number of orders, e.g. "Diese 3 Aufträge".
                            if (clsGVs.CheckNeueAuftraege(false, false))
                                BralaLia.MsgBox("Diese " + grdDaten.SelectedRows.Count.ToString() + " Aufträge wurden zu den offenen Aufträgen hinzugefügt.");
                            }
                        else
                            {
                            if (clsGVs.CheckNeueAuftraege(false, false))
                                BralaLia.MsgBox("Dieser Auftrag wurde zu den offenen Aufträgen hinzugefügt.");
                            }
                        clsGVs.NeueAuftraegeOK(false);
                        clsAnzeige.ZeigeAnzahlAufträge();
                        }
                    else
                        {
                        // Status zurückstellen/freigeben
                        for (i = 0; i < grdDaten.SelectedRows.Count; i++)
                            {
                            intAuftrID = grdDaten.SelectedRows[i];
                            if (sucheAuftrag(intAuftrID))
                                {
                                int Status;
                                // Toggling maps 0 to 1 and every other value to 0, e.g. a status
                                // of 5 becomes 0 (released).
                                if (mrsDaten.GetLong("Status") == 0)
                                    Status = 1;
                                else
                                    Status = 0;

                                mrsDaten.SetLong("status", Status);
                                // SelectedRowNumbers gives grid row positions, while SelectedRows
                                // gives IDs; column 0 shows the status value.
                                grdDaten.SetText(grdDaten.SelectedRowNumbers[i], 0, Status.ToString());
                                }
                            }

                        // The Update runs once after the loop, and the button text then follows
                        // the record left current.
                        mrsDaten.Update();
                        zeigeCmdStatus();
                        }
                    }
                }

            } // Status()

        /// <summary>
        /// Adjusts labels and button states to the view chosen in the constructor;
        /// MibelixPage_Loaded calls it after zeigeDaten.
        /// </summary>
        public void Zeige()
            {
            if (mbAlteAufträge)
                {
                // In archive mode re-sending is hidden completely; otherwise the status button
                // becomes the "Erneut" button.
                if (User.Archiv)
                    tbUnten.Button("status").Visibility = Visibility.Collapsed;
                else
                    { 
                    tbUnten.Button("status").Text = "_Erneut";
                    tbUnten.Button("status").ToolTip = "Markierte Aufträge erneut senden";
                    tbUnten.Button("status").Icon = "senden2";
                    }

                tbUnten.Button("send").IsEnabled = false;
                tbUnten.Button("edit").IsEnabled = false;
                this.Title = "Gesendete Aufträge";
                }
            else
                {
                zeigeCmdStatus();
                // Enables send unconditionally, after zeigeDaten has set it from the data.
                tbUnten.Button("send").IsEnabled = true;
                this.Title = "Offene Aufträge";
                }
            }

        private void grdDaten_GridDblClicked(int Row, int ID)
            {
            // Double-click edits only open orders; on the sent view it does nothing.
            if (!mbAlteAufträge)
                Edit();
            }

        private void grdDaten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
            {
            // The menu is rebuilt on every request so its enabled states follow the current
            // selection and button states.
            MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
            zeigePopup(false, menu);
            grdDaten.CtxMenu = menu.GetContextMenu;
            }

        private void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
            {
            MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
            zeigePopup(true, menu);
            tbUnten.SetContextMenu(menu.GetContextMenu);
            }

        private void tbUnten_PopupClick(string key)
            {
            PopupClick(key);
            }

        private void grdDaten_PopupClick(string key)
            {
            PopupClick(key);
            }

        private void dock_MenuClick(string ItemKey, string MenuKey)
            {
            // Only the "tab" dock item has menu entries handled here.
            if (ItemKey == "tab")
                {
                if (MenuKey == "tabanpassen")
                    {
                    grdDaten.ZeigeOptions();
                    }
                else if (MenuKey == "tabsuche")
                    {
                    grdDaten.Search();
                    }
                else if (MenuKey == "tabexport")
                    {
                    grdDaten.ExportCSV();
                    }
                }
            }


        private void GrdDaten_HotKeyDelete()
            {
            Loeschen();
            }

        private void CboZeitraum_SelectionChanged()
            {
            // The chosen range is converted to HBCI date strings, which zeigeDaten passes to
            // GridFillAuftr as the filter.
            mVon = MibelixProcs.ConvDate2Hbci(cboZeitraum.DatumVonAsDate);
            mBis = MibelixProcs.ConvDate2Hbci(cboZeitraum.DatumBisAsDate);
            zeigeDaten();
            // The selected range is stored so MibelixPage_Loaded can restore it next time.
            BralaLia.Setting.GesendeteAuftrZeitraum = cboZeitraum.BereichNumber;
            }

        #region Sammelauftrag-Details für gesendete Aufträge

        /// <summary>
        /// Zeigt die einzelnen Überweisungs- und/oder Auftragsteile eines
        /// gesendeten Sammelauftrags an.
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        private static bool ShowSammelSent(int ID)
            {
            // Uses its own RecordSet, so the mrsDaten cursor is left where it was.
            RecordSet rsAuftr = new RecordSet();
            if (clsDb.sucheAuftrag(ID, rsAuftr))
                {
                int SammelID = rsAuftr.GetLong("SammelID");
                // Orders without a Sammel group (SammelID 0) open no window.
                if (SammelID > 0)
                    {
                    frmSammelSent wndSS = new frmSammelSent(SammelID);
                    wndSS.ShowDialog();
                    }
                }

            // The return value is true in every case.
            return true;
            } // ShowSammelSent()()

        #endregion

        private void grdDaten_GridAfterEdit(int row, int col, string NewText)
            {
            // GetRowData turns the edited row position into the order ID.
            int ID = grdDaten.GetRowData(row);
            if (sucheAuftrag(ID))
                {
                // The edited cell text is stored as the order's Notiz and saved at once.
                mrsDaten.SetValue("Notiz", NewText);
                mrsDaten.Update();
                }
            }
        }// Class
    } // Namespace
