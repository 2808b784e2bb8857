/*
 * Shows the stored collective orders of type SAMMEL_TYP_BESTAND for a Valuta account the user may
 * write to. From this list the user can delete entries, queue retrieval jobs, export to CSV or
 * print. Init builds the toolbar and runs the first load. Combo changes store the account and,
 * once the window has loaded, re-check which retrievals are allowed and reload the grid. Delete
 * hands each selected row's cell texts to clsGVs.SammelBestandLoeschen. Abruf queues every allowed
 * retrieval code, may send at once, then reloads. mbDatenDa, set by each load, enables the
 * data-dependent buttons and menu entries.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;
using System;
using System.Windows;
using System.Windows.Input;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaktionslogik für frmSammelBestand.xaml
    /// </summary>
    public partial class frmSammelBestand : MibelixFormBase
    {
        /// <summary>
        /// Account whose stock is shown; 0 until a combo selection sets it.
        /// </summary>
        private int mKontoID = 0;
        private bool mbLoaded = false;
        /// <summary>
        /// True when the last load produced at least one row. It enables Delete, the popup button
        /// and every context menu entry.
        /// </summary>
        private bool mbDatenDa = false;
        public frmSammelBestand()
        {
            InitializeComponent();
            Init();
        }

        private void MibelixFormBase_Loaded(object sender, RoutedEventArgs e)
        {
            mbLoaded = true;
        }

        private void Init()
        {
            Background = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.colTitle);
            tbUnten.Background = Background;

            Owner = Global.MainWin;
            bestand.Init(spDock, spHeader);
            // Lists only Valuta accounts the user may write to.
            User.Konten.Anzeige(cboKonto, false, mibelixKontoTyp.Valuta, BralaLia.mibelixRights.Write);
            tbUnten.Add("Löschen", "delete");
            tbUnten.Add("Abruf", "abruf");
            tbUnten.AddPopup("_Mehr ...", "zusatz");
            tbUnten.Add("Schließen", "cancel");

            // The first load runs from the constructor with whatever mKontoID holds at that point.
            ZeigeBestand();
        }

        private void ZeigeBestand()
        {
            try
            {
                // The grid is cleared and reset on every call, so each reload starts from an empty
                // table.
                grdDaten.Clear();
                grdDaten.Init(MibelixGridBase.eModus.Sammelbestand);
                int row = 0;
                // Reads only entries whose Typ equals SAMMEL_TYP_BESTAND for the current account,
                // ordered by date and then Kennung.
                string sql = "SELECT* FROM SammelAufträge WHERE" +
                    "[Typ] = " + BanCoKonstanten.SAMMEL_TYP_BESTAND + " AND KontoId = " + mKontoID.ToString() + " order by Datum, Kennung";
                using (RecordSet rs = new RecordSet(sql, User.Db))
                {
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        // Rows grow by one per record, so after the loop the grid has exactly as
                        // many rows as records.
                        grdDaten.Rows = row + 1;
                        // These cells also hold the values Delete later passes to
                        // SammelBestandLoeschen, so the Konto, Typ, Aufträge, Betrag, Auftrags ID
                        // and both date columns must stay in the grid.
                        grdDaten.SetText(row, "Konto", rs.GetLong("KontoID").ToString());
                        grdDaten.SetText(row, "Typ", rs.GetValue("Kennung"));
                        grdDaten.SetText(row, "Aufträge", rs.GetLong("Anzahl").ToString());
                        grdDaten.SetText(row, "Betrag", rs.GetValue("Betrag"));
                        grdDaten.SetText(row, "Währung", rs.GetValue("Währung"));
                        grdDaten.SetText(row, "Auftrags ID", rs.GetValue("AuftragsID"));
                        grdDaten.SetText(row, "Erstellungsdatum", rs.GetValue("Datum"));
                        grdDaten.SetText(row, "Ausführungsdatum", rs.GetValue("AusfDatum"));
                        grdDaten.SetRowData(row, rs.GetLong("ID"));
                        row++;
                        rs.MoveNext();
                    }
                }
                grdDaten.SetItemSource();
                mbDatenDa = row > 0;
                // The first row is selected only when data exists.
                if( mbDatenDa) grdDaten.Row = 0;
                tbUnten.Button("delete").IsEnabled = mbDatenDa;
                tbUnten.Button("zusatz").IsEnabled = mbDatenDa;
            }
            catch (Exception ex)
            {
                // A failure while loading is reported with the exception text instead of being
                // rethrown. Button states set before the failure are left unchanged.
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "ZeigeBestand", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Delete()
        {
            System.Collections.Generic.List<int> Rows = grdDaten.SelectedRowNumbers;
            string msg = "";
            // With nothing selected there is no prompt and nothing is deleted.
            if (Rows.Count == 0) return;
            if (Rows.Count > 1) msg = "Möchten Sie diese " + Rows.Count.ToString() + " terminierten Sammelaufträge wirklich löschen?";
            else msg = "Möchten Sie den markierten terminierten Sammelauftrag wirklich löschen?";
            if (MessageBox.Show(msg, "Sammelauftragsbestand löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                int konto = 0;
                int anz = 0;
                int i = 1;
                bool bchg = false;
                foreach (int r in Rows)
                {
                    // bchg is true only for the last selected row. With three rows, the calls get
                    // false, false, true.
                    bchg = (i == Rows.Count);
                    // Konto and Aufträge are parsed from the grid text; if parsing fails, 0 is
                    // passed.
                    int.TryParse(grdDaten.GetText(r, "Konto"), out konto);
                    int.TryParse(grdDaten.GetText(r, "Aufträge"), out anz);
                    clsGVs.SammelBestandLoeschen(konto, grdDaten.GetText(r, "Typ"), grdDaten.GetText(r, "Auftrags ID"),
                        grdDaten.GetText(r, "Erstellungsdatum"), grdDaten.GetText(r, "Ausführungsdatum"), anz, grdDaten.GetText(r, "Betrag"), bchg);
                    i++;
                }
            }
        }

        private void Abruf()
        {
            bool abruf = false;
            // Without the HbQueueAdd right the method returns without any message.
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.HbQueueAdd))
            {
                try
                {
                    // Each of the three codes is checked and queued separately for the current
                    // account. abruf records whether at least one was queued.
                    if (clsGVs.HbGVErlaubt("HKCMB", false, mKontoID))
                    {
                        clsGVs.AddGV_HKCMB(mKontoID, false);
                        abruf = true;
                    }
                    if (clsGVs.HbGVErlaubt("HKDMB", false, mKontoID))
                    {
                        clsGVs.AddGV_HKDMB(mKontoID);
                        abruf = true;
                    }
                    if (clsGVs.HbGVErlaubt("HKBMB", false, mKontoID))
                    {
                        clsGVs.AddGV_HKBMB(mKontoID, false);
                        abruf = true;
                    }
                    // If none of them is allowed, a warning is shown and the list is not
                    // refreshed.
                    if (!abruf)
                    {
                        MessageBox.Show("Das holen der Bestand von Sammellastschriften wird für dieses Konto nicht unterstützt.", "Sammelauftragsbestand:Abruf", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    clsAnzeige.ZeigeAnzahlAufträge();
                    User.DataChanged = true;
                    // With this user option set, the queued jobs are sent at once. If sending
                    // fails, they stay in the job list and the user is told so.
                    if (BralaLia.Serializer.CurUser.Option.Flag.OnlAbrufSofortSnd)        // ggfls Abruf von Sammelbestand sofort senden!
                    {
                        if (!clsSend.HbDoSend(true))
                        {
                            MessageBox.Show("Die Aufträge, die nicht gesendet werden konnten befinden sich in der Auftragsliste.", "Sammelauftragsbestand:Abruf", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                    else
                    {
                        MessageBox.Show("Der Auftrag wurde der Auftragsliste hinzugefügt.", "Sammelauftragsbestand:Abruf", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    // Reloads after queuing or sending.
                    ZeigeBestand();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "Sammelauftragsbestand:Abruf", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void cboKonto_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The account is stored before the load check, so a selection made during construction
            // is kept. The permission check and reload wait until the window has loaded.
            KontoDaten k = cboKonto.SelectedItem as KontoDaten;
            if (k != null)
            {
                mKontoID = k.KontoID;
            }
            if (!mbLoaded) return;

            // Abruf is enabled when at least one of the three codes is allowed for the account,
            // the same checks Abruf itself makes.
            bool act = clsGVs.HbGVErlaubt("HKCMB", false, mKontoID) || clsGVs.HbGVErlaubt("HKDMB", false, mKontoID) || clsGVs.HbGVErlaubt("HKBMB", false, mKontoID);
            tbUnten.Button("abruf").IsEnabled = act;
            ZeigeBestand();
        }

        #region Buttonleiste und Kontextmenüs


        private void grdDaten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            ShowPopup(key, clickEvent);
        }

        private void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            ShowPopup(key, clickEvent, false);
        }

        private void ShowPopup(string key, MibelixContextMenu.PopupClickEvent clickEvent, bool bGrid = true)
        {
            // Builds the same menu for the grid and the toolbar, with every entry enabled only
            // when data exists. bGrid decides where the menu is attached.
            MibelixContextMenu ctx = new MibelixContextMenu(clickEvent);
            bool bMulti = grdDaten.SelectedRows.Count > 1;
            ctx.AddMenu("Eintrag aus Liste löschen", "delete", mbDatenDa, "Ctrl+L");
            ctx.AddSeparator();
            ctx.AddMenu("Tabelle als csv exportieren", "csv", mbDatenDa, "Ctrl+R");
            ctx.AddSeparator();
            ctx.AddMenu("Drucken", "print", mbDatenDa);

            if (bGrid) grdDaten.CtxMenu = ctx.GetContextMenu;
            else tbUnten.SetContextMenu(ctx.GetContextMenu);
        }

        private void PopupClick(string key)
        {
            // Maps context menu keys to delete, CSV export and print.
            switch (key)
            {
                case "delete":
                    Delete();
                    break;
                case "csv":
                    grdDaten.ExportCSV();
                    break;
                case "print":
                    Drucken();
                    break;
            }
        }

        public void Drucken()
        {
            // Printing needs the Pruefung right, and stops if the user cancels the range dialog.
            if (!BralaLia.IsAllowed(BralaLia.mibelixFunctions.Pruefung)) return;
            DruckOptionen dOpt = clsDruck.WähleDruckBereich(DruckModus.Sammel);
            if (!dOpt.Result) return;
            // Betrag is the column summed in the printout; Sammelauftragsbestand is the table
            // title.
            string[] ColSum = new string[] { "Betrag" };
            string[] TabName = new string[] { "Sammelauftragsbestand" };

            string[] hdr = clsDruck.GetHeader();
            string[] ftr = clsDruck.GetFooter();

            grdDaten.Druck(dOpt, hdr, TabName, ftr, ColSum);
        }
        #endregion

        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "delete":
                    Delete();
                    break;
                case "abruf":
                    Abruf();
                    break;
                case "cancel":
                    Close();
                    break;
                // zusatz does nothing on click.
                case "zusatz":
                    break;
            }
        }

        private void bestand_MenuClick(string ItemKey, string MenuKey)
        {
            if (MenuKey == "tabanpassen")
            {
                grdDaten.ZeigeOptions();
            }

            if (MenuKey == "tabsuche")
            {
                grdDaten.Search();
            }
        }

        private void MibelixFormBase_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Either Ctrl key works: Ctrl+L deletes the selection and Ctrl+R starts Abruf.
            if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
            {
                switch (e.Key)
                {
                    case Key.L:
                        Delete();
                        break;
                    case Key.R:
                        Abruf();
                        break;
                }
            }
        }
    }
}
