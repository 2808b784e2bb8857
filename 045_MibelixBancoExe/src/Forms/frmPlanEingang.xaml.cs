/*
 * Shows incoming payments from a transaction record set next to the planned incoming payments,
 * either as overdue ones or as ones recognized after a fetch, depending on Faellig. The caller
 * sets rsUms, rsPlan and Faellig before the window loads, because Window_Loaded fills the
 * transactions grid from rsUms and builds the texts from Faellig. Aktualisiere refills the plan
 * grid for the chosen view and is rerun after each delete, status change or new plan. The context
 * menu on the transactions grid writes a mark into a transaction's Flags column or creates a
 * recurring plan from that transaction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Mibelix.Banco.Db;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaktionslogik für frmPlanEingang.xaml
    /// </summary>
    public partial class frmPlanEingang : MibelixFormBase {
        /// <summary>
        /// Transactions and plans shown in the two grids, set by the caller; sucheUmsatz later
        /// closes rsUms and reopens it on single rows.
        /// </summary>
        public RecordSet rsUms = null;
        public RecordSet rsPlan = null;
        /// <summary>
        /// Number of plan rows from the last filtered fill; only Aktualisiere sets it, and only for
        /// view index 0.
        /// </summary>
        private int AnzPlan;
        public bool Faellig = false;

        public frmPlanEingang() {
            InitializeComponent();

            this.dock.Init(this.spDock);
            // The single bottom button has no action of its own; tbUnten_Click closes the window
            // for any key.
            this.tbUnten.Add("_Ok", "ok");
        }

        private void tbUnten_Click(string key) {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            int anzMarkiert;

            // anzMarkiert receives the count from the fill and is used only in the non-overdue
            // headline.
            clsGrid.GridFillUmsEingang(rsUms, grdUms, out anzMarkiert);
            if (Faellig) {
                this.Title = "Überfällige Zahlungs-Eingänge";
                this.lblHeadline.Text = "Es gibt erwartete Zahlungs-Eingänge, die überfällig sind."
                  + Environment.NewLine + "Bitte prüfen Sie, ob diese Zahlungen in den Umsätzen enthalten sind.";
                this.imgStatusGreen.Visibility = Visibility.Hidden;
                this.imgStatusYellow.Visibility = Visibility.Visible;
                this.chkShow.Content = "Dieses Fenster beim Start anzeigen, wenn es überfällige Zahlungs-Eingänge gibt";
                this.cboAnzeige.Items.Add("Überfällige Eingänge");
                this.cboAnzeige.Items.Add("Alle Eingänge");
                // Changing SelectedIndex from its initial unselected state raises
                // SelectionChanged, so Aktualisiere fills the plan grid here and sets AnzPlan
                // before it is read below.
                this.cboAnzeige.SelectedIndex = 0;
            } else {
                this.chkShow.Content = "Dieses Fenster nach Abruf anzeigen, wenn Zahlungs-Eingänge erkannt wurden";
                this.imgStatusGreen.Visibility = Visibility.Visible;
                this.imgStatusYellow.Visibility = Visibility.Hidden;
                this.cboAnzeige.Items.Add("Erkannte Eingänge");
                this.cboAnzeige.Items.Add("Alle Eingänge");
                this.cboAnzeige.SelectedIndex = 0;
                // With no recognized plans, the view switches to all incoming plans, which refills
                // the grid again through SelectionChanged.
                if (AnzPlan == 0) this.cboAnzeige.SelectedIndex = 1;
                string txt;
                // The leading "n " turns "Es wurde" into the plural "Es wurden": AnzPlan 1 gives
                // "Es wurde 1 erwarteter…", AnzPlan 3 gives "Es wurden 3 erwartete…".
                if (AnzPlan == 1) txt = " 1 erwarteter Zahlungs-Eingang"; else txt = "n " + AnzPlan.ToString() + " erwartete Zahlungs-Eingänge";

                this.lblHeadline.Text = "Es wurde" + txt + " in den neuen Umsätzen erkannt."
                  + Environment.NewLine + "Es gibt " + anzMarkiert.ToString() + " neue Zahlungs-Eingänge. Bitte prüfen Sie die Daten.";
            }
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e) {
            // Each mode keeps its own startup option, so the checkbox meaning shown in
            // Window_Loaded matches the flag stored here.
            if (Faellig) {
                BralaLia.SetFlag(BralaLia.mibelixFlags.OptionenFlag60, (bool)this.chkShow.IsChecked);
            } else {
                BralaLia.SetFlag(BralaLia.mibelixFlags.OptionenFlag61, (bool)this.chkShow.IsChecked);
            }
        }

        /// <summary>
        /// Index 0 is the filtered view (overdue or recognized) and index 1 is all incoming plans.
        /// </summary>
        private void cboAnzeige_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            Aktualisiere();
        }

        private void cmdDel_Click(object sender, RoutedEventArgs e) {
            if (grdPlan.SelectedRows.Count > 0) {
                MessageBoxResult res;

                if (grdPlan.SelectedRows.Count == 1) res = BralaLia.MsgBox("Möchten Sie diesen geplanten Zahlungs-Eingang wirklich löschen?",
                  "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                else res = BralaLia.MsgBox("Möchten Sie diese " + grdPlan.SelectedRows.Count.ToString() + " geplanten Zahlungs-Eingänge wirklich löschen?",
                  "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                if (res == MessageBoxResult.Yes) {
                    // Selected rows hold record IDs from the Bestand table, which are deleted one
                    // by one.
                    for (int i = 0; i < grdPlan.SelectedRows.Count; i++) {
                        int id = grdPlan.SelectedRows[i];
                        User.Db.Execute("DELETE FROM Bestand WHERE ID = " + id.ToString());
                    }
                }
            }
            // Runs even when nothing was selected or the user answered No, so the grid is refilled
            // either way.
            Aktualisiere();
        }

        private void cmdMark_Click(object sender, RoutedEventArgs e) {
            RecordSet rsBest = new RecordSet();
            string datum;

            if (grdPlan.SelectedRows.Count > 0) {
                for (int j = 0; j < grdPlan.SelectedRows.Count; j++) {
                    int id = grdPlan.SelectedRows[j];
                    // rsBest is reused for each selected ID; it is closed after each row so the
                    // next lookup can open it again.
                    if (clsDb.sucheBestand(id, rsBest)) {
                        datum = "";
                        datum = rsBest.GetValue("AusfDatum");
                        // A plan with no AusfDatum is simply closed.
                        if (datum == "") {
                            rsBest.SetLong("Status", (int)clsPlanung.PlanStatus.stat_closed);
                            rsBest.Update();
                        } else {
                            // A plan with a date and Turnus 0 is closed; a plan with a nonzero
                            // Turnus goes to clsUms.PlanNextTermin instead of being closed.
                            if (rsBest.GetLong("Turnus") == 0) {
                                rsBest.SetLong("Status", (int)clsPlanung.PlanStatus.stat_closed);
                            } else {
                                clsUms.PlanNextTermin(rsBest);
                            }
                            rsBest.Update();
                        }
                        rsBest.Close();
                    }
                }
                rsBest = null;
                Aktualisiere();
            }
        }

        private void grdUms_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent) {
            // The menu is rebuilt on each popup so its entries match the current selection.
            MibelixContextMenu ctx = new MibelixContextMenu(clickEvent);

            zeigePopup(ctx);
            this.grdUms.CtxMenu = ctx.GetContextMenu;
        }

        private void grdUms_PopupClick(string key) {
            PopupClick(key);
        }

        private void zeigePopup(MibelixContextMenu menu) {
            bool single;
            System.Windows.Controls.MenuItem mnuSub;

            single = (grdUms.SelectedRows.Count == 1);
            mnuSub = menu.AddMenu("Umsatz markieren", "marktop");
            menu.AddMenu(mnuSub, "keine Markierung", "mark:0");
            // Users allowed this function get every color of color type 1, keyed by its Ref;
            // everyone else gets three fixed marks with refs 4, 5 and 6.
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Options_Funktion47)) {
                for (int i = 0; i < BralaLia.Farben.Typ(1).Count; i++)
                    menu.AddMenu(mnuSub, BralaLia.Farben.Typ(1).Farbe(i).Name, "mark:" + BralaLia.Farben.Typ(1).Farbe(i).Ref.ToString(), BralaLia.Farben.Typ(1).Farbe(i).Color);
            } else {
                menu.AddMenu(mnuSub, "rote Markierung", "mark:4", 0x3030FF);
                menu.AddMenu(mnuSub, "grüne Markierung", "mark:5", 0x24D424);
                menu.AddMenu(mnuSub, "gelbe Markierung", "mark:6", 0x40E5FE);
            }

            // The plan submenu appears only for a single selection, because PlanungErstellen reads
            // just the first selected row.
            if (single) {
                menu.AddSeparator();
                mnuSub = menu.AddMenu("als regelmäßige Einnahme anlegen", "plan");
                menu.AddMenu(mnuSub, "monatlich", "plan01");
                menu.AddMenu(mnuSub, "jeden 2. Monat", "plan02");
                menu.AddMenu(mnuSub, "jeden 3. Monat", "plan03");
                menu.AddMenu(mnuSub, "jeden 6. Monat", "plan06");
                menu.AddMenu(mnuSub, "jährlich", "plan12");
            }
        }

        public void PopupClick(string Key) {
            // The submenu keys "marktop" and "plan" are also delivered here, but "marktop" has no
            // colon and "plan" has length 4, so neither does anything.
            if (Key.StartsWith("mark")) {
                int pos = Key.IndexOf(":");
                // "mark:5" gives pos 4, and the text after the colon yields type 5; "mark:0"
                // clears the mark.
                if (pos > 0) UmsMarkieren(MibelixProcs.StringToInt(Key.Substring(pos + 1)));
            } else if (Key.StartsWith("plan")) {
                if (Key.Length > 4) {
                    // The two digits after "plan" become the interval in months: "plan06" gives 6
                    // and "plan12" gives 12.
                    PlanungErstellen(MibelixProcs.StringToInt(Key.Substring(4)));
                    Aktualisiere();
                }
            }
        }

        // Satz in den Umsätzen finden und lesen
        private bool sucheUmsatz(int ID) {
            // IDs of zero or below return false without closing rsUms.
            if (ID > 0) {
                rsUms.Close();
                rsUms.Open("SELECT * FROM Umsätze WHERE ID = " + ID.ToString(), User.Db);
                return !rsUms.EOF;
            } else return false;
        }

        private void zeigeMarkierung(MibelixHierarchieGrid grd, int ID) {
        }

        private void PlanungErstellen(int Turnus = 0, bool bLegitim = false) {
            string konto, blz;
            string name;
            string betrag, vwz;
            int ct;
            int zeile;

            // The selected row value is the transaction ID.
            zeile = grdUms.SelectedRows[0];

            if (sucheUmsatz(zeile)) {
                konto = rsUms.GetValue("KontoNummer");
                blz = rsUms.GetValue("BLZ_Konto");
                name = rsUms.GetValue("Name");
                betrag = rsUms.GetValue("Betrag");
                vwz = rsUms.GetValue("Vwz");
                ct = (int)clsPlanung.PlanCategories.ct_Eingang;

                // The new plan takes account, bank code, name, amount, purpose text, booking date
                // and category from the transaction, with the category fixed to incoming.
                clsUms.NeuePlanung(rsUms.GetLong("KontoID"), konto, blz, name, betrag, vwz, rsUms.GetValue("Buchungsdatum"),
                  ct, Turnus, rsUms.GetLong("Kategorie"));
                // After the plan is created, the transaction's mark is reset to 0.
                MarkierenZeile(zeile, 0);
            } else BralaLia.MsgBox("Umsatz nicht gefunden: ID=" + zeile.ToString());
        }

        private void Aktualisiere() {
            // Only the filtered view returns a count; the unfiltered fill leaves AnzPlan at its
            // last value.
            if (this.cboAnzeige.SelectedIndex == 0)
                AnzPlan = clsGrid.GridFillPlanungEingang(grdPlan, rsPlan, !Faellig, false);
            else clsGrid.GridFillPlanung(grdPlan, rsPlan, (int)clsPlanung.PlanCategories.ct_Eingang, false, true);
        }

        private void UmsMarkieren(int Typ) {
            for (int i = 0; i < grdUms.SelectedRows.Count; i++)
                MarkierenZeile(grdUms.SelectedRows[i], Typ);
        }

        private void MarkierenZeile(int ID, int Typ) {
            if (sucheUmsatz(ID)) {
                // The mark type replaces the whole Flags value rather than being combined with it.
                rsUms.SetLong("Flags", Typ);
                rsUms.Update();
            }
            zeigeMarkierung(grdUms, ID);
        }

        private void Dock_MenuClick(string ItemKey, string MenuKey) {
            // The "eingang" dock item acts on the transactions grid and "header" on the plan grid,
            // with the same three menu keys.
            if (ItemKey == "eingang") {
                if (MenuKey == "tabanpassen") {
                    grdUms.ZeigeOptions(true);
                } else if (MenuKey == "tabsuche") {
                    grdUms.Search();
                } else if (MenuKey == "tabexport") {
                    grdUms.ExportCSV();
                }
            } else if (ItemKey == "header") {
                if (MenuKey == "tabanpassen") {
                    grdPlan.ZeigeOptions(true);
                } else if (MenuKey == "tabsuche") {
                    grdPlan.Search();
                } else if (MenuKey == "tabexport") {
                    grdPlan.ExportCSV();
                }
            }
        }
    }
}
