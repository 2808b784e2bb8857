/*
 * Hosts the main window. Loading it sets up the global objects, the ribbon and the signed-in user,
 * and from then on it is the hub that ribbon buttons, the main menu and the account list call
 * into. Pages share a single frame: NavigateToPage asks the current page whether it may close and
 * pushes it on a history stack that Zurueck pops, and ZeigeSeite then rebuilds the account list
 * for the new page. The lock timer, progress reporting and auto import reach this window from
 * other threads and marshal their work onto the Dispatcher. Closing runs Global.Programmende only
 * after a successful start, and CloseSilently decides whether the user is asked anything.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Mibelix.Banco.Backup;
using Mibelix.Banco.Budgetlauf;
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe.Classes;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Exe.Pages;
using Mibelix.Banco.Export;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Import;
using Mibelix.Banco.Login;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.SQLConvert;
using Mibelix.Banco.WpfControls;

namespace Mibelix.Banco.Exe
{
    /// <summary>
    /// Das Hauptfenster des Programms (StartupUri von App.xaml): Ribbon, Dock mit Funktionsmenü und
    /// Kontenliste, Seiten-Frame, Demo-/Archiv-Hinweis, Sperr-Anzeige und Statuszeile.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// true: beim Schließen ohne Rückfragen beenden (Logout, Update, abgebrochener Benutzerwechsel)
        /// </summary>
        public bool CloseSilently = false;

        /// <summary>
        /// Becomes true only at the end of a successful Window_Loaded. Until then Window_Closing
        /// skips all shutdown work.
        /// </summary>
        private bool mInitOK = false;
        /// <summary>
        /// Re-entry guard for DoAutoImport. It is read and written only on the UI thread inside the
        /// dispatched action.
        /// </summary>
        private bool mAutoImport = false;
        /// <summary>
        /// Pages that were left, most recent on top. NavigateToPage pushes, Zurueck pops, FirstPage
        /// clears.
        /// </summary>
        private Stack<MibelixPageBase> mHistorie = new Stack<MibelixPageBase>();

        public MainWindow()
        {
            InitializeComponent();
            // The ribbon, menu and account list report through these handlers, which route
            // everything to NavigateToPage or to the shared helpers.
            ribbon.Click += ribbon_Click;
            ribbon.Popup += ribbon_Popup;
            mainMenu.Click += mainMenu_Click;
            ktoListe.KontoChanged += ktoListe_KontoChanged;
            ktoListe.DoubleClick += ktoListe_DoubleClick;
            ktoListe.KontoAdd += ktoListe_KontoAdd;
            ktoListe.MenuClick += ktoListe_MenuClick;
            // jede Eingabe setzt die Sperrzeit zurück
            PreviewMouseDown += (s, e) => clsTimer.Reset();
            PreviewKeyDown += (s, e) => clsTimer.Reset();
        }

        #region Start und Ende
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Log.Add("MainWindow.Loaded");
            // MainWin und Comm vor Global.Init setzen (Init gibt MainWin als Owner weiter und nutzt Comm)
            Global.MainWin = this;
            Global.Comm = new Mibelix.Banco.Comm.MibelixComm();
            Global.Init();
            clsUpdate.StartCheckAutoUpdate();
            ribbon.Init(Global.Images);
            // If user setup fails, the window closes without questions. mInitOK stays false, so
            // Window_Closing returns at once.
            if (!User.Init(ribbon, mainDock, spDock, (int)colLeft.Width.Value))
            {
                Log.Add("MainWindow: User.Init = false");
                CloseSilently = true;
                Close();
                return;
            }
            // Lizenz beim Start: Assistent bei abgelaufener Testzeit oder Sperre, danach Freischaltung neu lesen
            Global.Comm.ShowWizard(true);
            BralaLia.IsAllowed(BralaLia.mibelixFunctions.Null);
            // From here on, closing runs the full shutdown in Window_Closing.
            mInitOK = true;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // ohne erfolgreiche Anmeldung gibt es nichts abzuarbeiten
            if (!mInitOK) return;
            // Global.Programmende may refuse, for example when the user cancels. CloseSilently is
            // then reset, so a later close asks again.
            if (!Global.Programmende(CloseSilently))
            {
                CloseSilently = false;
                e.Cancel = true;
            }
            else if (!CloseSilently) clsUpdate.UpdateCheck(true);
        }

        /// <summary>
        /// Nach installiertem Update ohne Rückfragen beenden
        /// </summary>
        public void CloseByUpdate()
        {
            // Set before Close so Window_Closing passes true to Programmende and skips the update
            // check.
            CloseSilently = true;
            Close();
        }
        #endregion

        #region Seiten
        /// <summary>
        /// Erste Seite nach der Anmeldung: eingestellte Startseite, sonst die zuletzt gezeigte, sonst die Übersicht
        /// </summary>
        public void FirstPage()
        {
            // Clearing the history and CurrentPage means NavigateToPage neither asks an old page
            // for permission nor pushes it. Zurueck then cannot return to pages from before this
            // start.
            mHistorie.Clear();
            Global.CurrentPage = null;
            string titel = BralaLia.GetSetting(BralaLia.mibelixSettings.StartSeite);
            if (String.IsNullOrEmpty(titel)) titel = BralaLia.GetSetting(BralaLia.mibelixSettings.LetzteSeite);
            BralaLia.mibelixPages page = BralaLia.mibelixPages.Uebersicht;
            // Takes the first page whose title equals the stored text, with "---" treated as no
            // choice. Example: an empty StartSeite falls back to LetzteSeite, and if that matches
            // no title the overview is shown.
            foreach (BralaLia.mibelixPages p in Enum.GetValues(typeof(BralaLia.mibelixPages)))
            {
                if (p != BralaLia.mibelixPages.None && titel != "---" && BralaLia.GetPageTitle(p) == titel)
                {
                    page = p;
                    break;
                }
            }
            NavigateToPage(page);
        }

        public void NavigateToPage(BralaLia.mibelixPages page)
        {
            MibelixPageBase seite = null;
            switch (page)
            {
                case BralaLia.mibelixPages.Start: seite = new pageStart(); break;
                case BralaLia.mibelixPages.Uebersicht:
                    // The overview, transactions and analysis pages are cached and reused; every
                    // other page is created anew on each navigation.
                    if (clsPages.pgUebersicht == null) clsPages.pgUebersicht = new pageUebersicht();
                    seite = clsPages.pgUebersicht;
                    break;
                case BralaLia.mibelixPages.Umsaetze:
                case BralaLia.mibelixPages.Umsatzliste:
                    if (clsPages.pgUmsaetze == null) clsPages.pgUmsaetze = new pageUmsaetze();
                    seite = clsPages.pgUmsaetze;
                    break;
                case BralaLia.mibelixPages.Umsatzvorschau: seite = new pageUmsatzvorschau(); break;
                case BralaLia.mibelixPages.Kontoauszuege: seite = new pageKontoauszuege(); break;
                case BralaLia.mibelixPages.Suche: seite = new pageSuche(); break;
                case BralaLia.mibelixPages.Auswertung:
                    if (Global.pageAusw == null) Global.pageAusw = new pageAuswertung();
                    seite = Global.pageAusw;
                    break;
                case BralaLia.mibelixPages.Zahlung: seite = new pageZahlung(); break;
                case BralaLia.mibelixPages.Sammel: seite = new pageSammelauftraege(); break;
                case BralaLia.mibelixPages.Zahlungsverkehr: seite = new Mibelix.Syleno.Exe.Pages.pageZahlungsverkehr(); break;
                case BralaLia.mibelixPages.Wiederkehrend: seite = new pageWiederkehrend(); break;
                case BralaLia.mibelixPages.Rechnungen: seite = new pageRechnung(); break;
                case BralaLia.mibelixPages.Auftraege:
                case BralaLia.mibelixPages.AuftraegeOffen: seite = new pageAuftraege(false); break;
                case BralaLia.mibelixPages.AuftraegeGesendet: seite = new pageAuftraege(true); break;
                case BralaLia.mibelixPages.Planung:
                case BralaLia.mibelixPages.PlanZahl: seite = new pagePlanung(false); break;
                case BralaLia.mibelixPages.PlanLast: seite = new pagePlanung(true); break;
                case BralaLia.mibelixPages.Depot:
                case BralaLia.mibelixPages.DepotChart:
                case BralaLia.mibelixPages.DepotTop: seite = new pageDepot(); break;
                case BralaLia.mibelixPages.DepotKauf: seite = new pageDepotKauf(); break;
                case BralaLia.mibelixPages.DepotOrderbuch: seite = new pageDepotOrderBuch(); break;
                case BralaLia.mibelixPages.Zusatz:
                case BralaLia.mibelixPages.Freistell: seite = new pageFreistell(); break;
                case BralaLia.mibelixPages.Handy: seite = new pageHandy(); break;
                case BralaLia.mibelixPages.Kontenverwaltung: seite = new pageKontenverwaltung(); break;
                case BralaLia.mibelixPages.Vertraege: seite = new pageVertraege(); break;
                case BralaLia.mibelixPages.Zugaenge: seite = new pageZugaenge(); break;
                case BralaLia.mibelixPages.Nachrichten:
                case BralaLia.mibelixPages.Kundenmeldung: seite = new pageKundenmeldung(); break;
                // These entries run an action or open a dialog and return, so the current page and
                // the history stay unchanged.
                case BralaLia.mibelixPages.Ruecklastschriften: pageSammelauftraege.Ruecklastschriften(); return;
                case BralaLia.mibelixPages.Budgetplanung: seite = new pageBudgetplanung(); break;
                case BralaLia.mibelixPages.KIM: clsHbSubs.zeigeKIM(); return;
                case BralaLia.mibelixPages.InfosVonMibelix: Global.Comm.ShowInfos(); return;
                default:
                    // Unknown values are only logged, and the current page stays.
                    Log.Add("NavigateToPage: keine Seite für " + page.ToString());
                    return;
            }
            // Pages that do not set their own enum value get the one that was requested, so the
            // menu and account list know which page is shown.
            if (seite.Page == BralaLia.mibelixPages.None) seite.Page = page;
            NavigateToPage(seite);
        }

        public void NavigateToPage(MibelixPageBase page)
        {
            // Repeating a click on the current page does nothing, so it is neither asked to close
            // nor pushed onto the history.
            if (page == null || page == Global.CurrentPage) return;
            // direkt erzeugte Seiten (clsPages.ZahlungEdit, SammelEdit, ...) tragen ihre Seite wie im enum-Overload
            if (page.Page == BralaLia.mibelixPages.None)
            {
                if (page is pageZahlung) page.Page = BralaLia.mibelixPages.Zahlung;
                else if (page is pageSammelauftraege) page.Page = BralaLia.mibelixPages.Sammel;
                else if (page is pageHandy) page.Page = BralaLia.mibelixPages.Handy;
                else if (page is pageDepotKauf) page.Page = BralaLia.mibelixPages.DepotKauf;
                else if (page is pageDepotOrderBuch) page.Page = BralaLia.mibelixPages.DepotOrderbuch;
                else if (page is pageKundenmeldung) page.Page = BralaLia.mibelixPages.Kundenmeldung;
            }
            if (Global.CurrentPage != null)
            {
                // die Seite darf das Verlassen verweigern (z.B. ungespeicherte Daten)
                if (!Global.CurrentPage.PageClosing()) return;
                // The page is pushed only after it agreed to close, so the history never holds a
                // page that refused.
                mHistorie.Push(Global.CurrentPage);
            }
            ZeigeSeite(page);
        }

        /// <summary>
        /// Zurück zur vorher gezeigten Seite
        /// </summary>
        public void Zurueck()
        {
            // Nothing happens with an empty history or when the current page refuses to close. The
            // popped page is not pushed again.
            if (mHistorie.Count == 0) return;
            if (Global.CurrentPage != null && !Global.CurrentPage.PageClosing()) return;
            ZeigeSeite(mHistorie.Pop());
        }

        private void ZeigeSeite(MibelixPageBase page)
        {
            Global.CurrentPage = page;
            // Removing the handler before adding it keeps cached pages, which are shown many
            // times, from receiving the event twice.
            page.KontoGewechselt -= Seite_KontoGewechselt;
            page.KontoGewechselt += Seite_KontoGewechselt;
            fraMain.Content = page;
            // Keeps the highlighted menu entry in step with the page shown.
            mainMenu.Page = page.Page;
            // Every page change rebuilds the account list, because its content depends on the
            // page.
            RefreshKonten(true);
        }

        /// <summary>
        /// Kontenliste links: true baut sie für die aktuelle Seite neu auf, false aktualisiert nur Texte und Anzahlen
        /// </summary>
        public void RefreshKonten(bool bNeu)
        {
            if (Global.CurrentPage == null) return;
            if (bNeu) User.FillKontoListe(ktoListe, Global.CurrentPage.Page, User.AlleKonten);
            else User.RefreshKontoListe();
        }

        /// <summary>
        /// Farben/Layout neu setzen; bSeite: auch die aktuelle Seite
        /// </summary>
        public void RefreshLayout(bool bSeite)
        {
            ribbon.SetColors();
            ktoListe.SetColors();
            // The page is refreshed only when bSeite is set and a page is shown.
            if (bSeite && Global.CurrentPage != null) Global.CurrentPage.RefreshLayout();
        }
        #endregion

        #region Ribbon, Menü, Kontenliste
        private void ribbon_Click(string Key)
        {
            ribbon.AddAuto(Key);
            switch (Key)
            {
                case "Zurück": Zurueck(); break;
                case "Drucken": if (Global.CurrentPage != null) Global.CurrentPage.Drucken(); break;
                case "Konten abrufen": clsGVs.AlleAktualisieren(true, -1); break;
                case "Senden": clsSend.HbDoSend(false); break;
                case "Überweisung": NavigateToPage(BralaLia.mibelixPages.Zahlung); break;
                case "Dauerauftrag": clsPages.NavigateToZahlPage(User.AktivKontoId, MibelixZahlform.MibelixZahlModus.Dauer); break;
                case "Terminüberweisung": clsPages.NavigateToZahlPage(User.AktivKontoId, MibelixZahlform.MibelixZahlModus.Termin); break;
                case "Lastschrift": clsPages.NavigateToZahlPage(User.AktivKontoId, MibelixZahlform.MibelixZahlModus.Last); break;
                case "Umbuchung": clsPages.NavigateToZahlPage(User.AktivKontoId, MibelixZahlform.MibelixZahlModus.Umbuch); break;
                case "Auslandsüberweisung": clsPages.NavigateToZahlPage(User.AktivKontoId, MibelixZahlform.MibelixZahlModus.Ausland); break;
                case "Export": new MibelixExport(User.Db) { Owner = this }.ShowDialog(); break;
                case "Sofort-Export": new MibelixExport(eExportParams.sofort, User.Db); break;
                case "Sammelüberweisung": pageSammelauftraege.SammelEdit(User.AktivKontoId, 0, 1); break;
                case "Sammellastschrift": pageSammelauftraege.SammelEdit(User.AktivKontoId, 0, 2); break;
                case "Import": DoImport(""); break;
                case "Datensicherung": DoBackup(eModus.Manuell); break;
                case "Datenrücksicherung": DoBackup(eModus.Restore); break;
                case "Rechnerumzug": DoBackup(eModus.Umzug_Backup); break;
                case "Archivieren": DoArchiv(); break;
                case "SQL Server":
                case "SQL Export": DoSqlConvert(); break;
                case "Beenden": Close(); break;
                case "Neues Konto": clsHbSubs.NeuesKontoNeueBank(); break;
                case "Kartenleser": clsChipcard.Einrichten(); break;
                case "Chipkarte": clsHbciAdmin.StartChipVerwaltung(); break;
                case "Empfänger": clsForms.ShowEmpfWindow(); break;
                case "Kategorien": clsForms.ShowKatWindow(); break;
                case "Regeln": clsForms.ShowRegelWindow(); break;
                case "Kostenstellen": clsForms.ShowKostenWindow(); break;
                case "Benutzer wechseln": User.Change(ribbon); break;
                case "Neuer Benutzer": User.Add(ribbon); break;
                case "Benutzer bearbeiten": User.Edit(); break;
                case "Benutzer löschen": User.Delete(); break;
                case "Rechte": frmRechte.DoRechteVerwaltung(); break;
                case "Optionen":
                    // Only a confirmed options dialog triggers a refresh. The timer is stopped,
                    // initialised and restarted so a changed lock time is read anew.
                    if (BralaLia.ShowOptions())
                    {
                        RefreshLayout(true);
                        // neue Sperrzeit (SperrenNach) gilt sofort
                        clsTimer.Stop();
                        clsTimer.Init();
                        clsTimer.Start();
                    }
                    break;
                case "Layout": clsForms.ShowLayout(); break;
                case "Taschenrechner": Global.Taschenrechner(); break;
                case "Freischaltung": clsComm.StartWizard(); break;
                case "Update prüfen": clsUpdate.ShowUpdate(); break;
                case "Festgeldvergleich": Global.ZeigeFestgeld(); break;
                case "Tagesgeldvergleich": Global.ZeigeTagesgeld(); break;
                case "Handbuch": Global.ZeigeHandbuch(); break;
                case "Produktinfo": clsForms.ShowInfoWindow(); break;
                case "Internet": Global.ZeigeHP(); break;
                case "Neuigkeiten": Global.ZeigeNeuerungen(); break;
                case "Demodaten": User.StartDemoDaten(ribbon, true); break;
                case "Support": Global.ZeigeSupport(); break;
                case "FAQ": Global.ZeigeFaq(); break;
                case "Forum": Global.ZeigeForum(); break;
                case "Verbindung": Global.Verbindungstest(); break;
                case "Fernwartung": Global.StartProgram(Global.PathBanCo + BanCoKonstanten.PRG_FERNWARTUNG, ""); break;
                case "Protokolle": clsForms.ShowSendeprotokolle(this); break;
                default:
                    // übrige Schaltflächen (auch Favoriten) tragen den Titel ihrer Seite
                    foreach (BralaLia.mibelixPages p in Enum.GetValues(typeof(BralaLia.mibelixPages)))
                    {
                        // The first page whose title equals the button text is opened. The names
                        // below are used only when no title matches.
                        if (p != BralaLia.mibelixPages.None && BralaLia.GetPageTitle(p) == Key)
                        {
                            NavigateToPage(p);
                            return;
                        }
                    }
                    switch (Key)
                    {
                        case "Suche": NavigateToPage(BralaLia.mibelixPages.Suche); break;
                        case "Zugang":
                        case "Zugänge / Medien": NavigateToPage(BralaLia.mibelixPages.Zugaenge); break;
                        case "Depot": NavigateToPage(BralaLia.mibelixPages.Depot); break;
                        case "Chart": NavigateToPage(BralaLia.mibelixPages.DepotChart); break;
                        case "Rechnungen": NavigateToPage(BralaLia.mibelixPages.Rechnungen); break;
                        default: Log.Add("Ribbon: keine Funktion für " + Key); break;
                    }
                    break;
            }
        }

        private void mainMenu_Click(string key, BralaLia.mibelixPages page)
        {
            NavigateToPage(page);
        }

        private void ktoListe_KontoChanged(int NewKontoId)
        {
            // The active account is stored first, so the page reads the new account in
            // KontoChanged.
            User.SetzeAktivesKonto(NewKontoId);
            if (Global.CurrentPage != null) Global.CurrentPage.KontoChanged();
        }

        /// <summary>
        /// Eine Seite hat selbst ein anderes Konto gewählt: Kontenliste und Seite folgen (über ktoListe.KontoChanged)
        /// </summary>
        private void Seite_KontoGewechselt(int NewKontoId)
        {
            ktoListe.KontoID = NewKontoId;
        }

        /// <summary>
        /// Rechtsklick auf "Konten abrufen": alle, markierte Konten oder eine Gruppe abrufen (wie die Kontenübersicht)
        /// </summary>
        private void ribbon_Popup(string key)
        {
            // Only the "Konten abrufen" button gets this context menu; any other key adds nothing.
            if (key != "Konten abrufen") return;
            AddPopupItem("Alle Konten abrufen", () => clsGVs.AlleAktualisieren(true, -1));
            AddPopupItem("Markierte Konten abrufen", () => clsGVs.MarkierteKontenAktualisieren(true, -1));
            // Gruppen wie in der Kontenübersicht nur bei gruppierter Anzeige
            if (!BralaLia.Flag.KontenGruppieren) return;
            KontoGruppen.Fill(User.Db);
            foreach (var gruppe in KontoGruppen.Gruppen)
            {
                int id = gruppe.ID;
                // Only groups with a positive ID that contain at least one account are listed. id
                // is a local copy, so each lambda captures its own group.
                if (id > 0 && User.Konten.Items.Exists(k => k.Gruppe == id))
                    AddPopupItem("Gruppe " + gruppe.Name + " abrufen", () => clsGVs.AlleAktualisieren(false, id));
            }
        }

        private void AddPopupItem(string text, Action aktion)
        {
            System.Windows.Controls.MenuItem mi = new System.Windows.Controls.MenuItem { Header = text };
            mi.Click += (s, e) => aktion();
            ribbon.ContextMenu.Items.Add(mi);
        }

        /// <summary>
        /// Kontextmenü einer Kachel der Kontenliste (MibelixKontoInfo)
        /// </summary>
        private void ktoListe_MenuClick(string key, int kontoId)
        {
            switch (key)
            {
                case "Abruf":
                case "ReadKonto": clsGVs.AktualisiereKontoById(kontoId, true); break;
                case "ReadAll": clsGVs.AlleAktualisieren(true, -1); break;
                case "AuszugReadKonto":
                case "AuszugReadAll":
                    // nr starts at the next free order ID and is passed by ref, so each added
                    // query can move it on for the next account.
                    int nr = clsDb.FindLastID("Aufträge") + 1;
                    RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                    foreach (KontoDaten k in User.Konten.Items)
                    {
                        // AuszugReadKonto takes only the clicked account. AuszugReadAll takes
                        // every online account that may use HKEKA or HKEKP.
                        if (key == "AuszugReadKonto" ? k.KontoID == kontoId
                            : k.IsOnlineKonto && (clsGVs.HbGVErlaubt("HKEKA", false, k.KontoID) || clsGVs.HbGVErlaubt("HKEKP", false, k.KontoID)))
                            clsGVs.AddGV_AuszugAbruf(rs, k.KontoID, ref nr, 0, "", 0, false);
                    }
                    // All rows are saved at once after the loop, then HbAuftragNeu is called.
                    rs.Update();
                    rs.Close();
                    clsGVs.HbAuftragNeu(true);
                    break;
                case "Kontenverwaltung":
                    if (kontoId > 0) User.SetzeAktivesKonto(kontoId);
                    NavigateToPage(BralaLia.mibelixPages.Kontenverwaltung);
                    break;
            }
        }

        private void ktoListe_DoubleClick(int NewKontoId)
        {
            clsPages.NavigateToUms(NewKontoId);
        }

        private void ktoListe_KontoAdd()
        {
            clsHbSubs.NeuesKontoNeueBank();
        }

        private void lnkDemoDaten_Click(object sender, RoutedEventArgs e)
        {
            User.Change(ribbon);
        }

        private void lnkArchivClose_Click(object sender, RoutedEventArgs e)
        {
            ArchivClose();
        }

        /// <summary>
        /// Archiv schließen und die Datenbank des Benutzers wieder öffnen
        /// </summary>
        public void ArchivClose()
        {
            // The user is logged out before the flags are reset, then InitArchiv sets up the
            // user's own database again.
            User.Logout(false);
            User.Archiv = false;
            mainMenu.Archiv = false;
            User.InitArchiv(ribbon);
        }
        #endregion

        #region Sperren (clsTimer)
        /// <summary>
        /// Restzeit bis zur Sperre; kommt vom Timer-Thread
        /// </summary>
        public void SetTimerText(TimeSpan zeit)
        {
            // Minutes are not capped at 59. Example: 125 seconds gives "2:05 Min.", and 75 minutes
            // give "75:00 Min.".
            SetTimerText(((int)zeit.TotalMinutes).ToString() + ":" + zeit.Seconds.ToString("00") + " Min.");
        }

        public void SetTimerText(string text)
        {
            // BeginInvoke is needed because the text arrives from the timer thread and must not
            // block it.
            Dispatcher.BeginInvoke(new Action(() => tbSperren.Text = text));
        }

        /// <summary>
        /// Sperrzeit abgelaufen: Fenster verbergen und neu anmelden lassen; Abbruch beendet das Programm
        /// </summary>
        public void IdleTimer()
        {
            // Sperren must run on the UI thread because it hides the grid and shows the login
            // dialog.
            Dispatcher.BeginInvoke(new Action(Sperren));
        }

        private void Sperren()
        {
            // The timer is stopped while the login is open, and the content is hidden so no data
            // is visible behind it.
            clsTimer.Stop();
            grdMain.Visibility = Visibility.Hidden;
            bool ok = new MibelixLogin().RenewLogin();
            grdMain.Visibility = Visibility.Visible;
            if (ok)
            {
                clsTimer.Start();
            }
            else
            {
                // A failed or cancelled login ends the program without further questions.
                CloseSilently = true;
                Close();
            }
        }

        private void btnSperren_Click(object sender, RoutedEventArgs e)
        {
            Sperren();
        }
        #endregion

        #region Fortschritt und Senden
        public void Progress(int prozent)
        {
            // Calls from other threads are re-posted to the Dispatcher and return at once.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => Progress(prozent)));
                return;
            }
            prgMain.Value = prozent;
            // The bar is visible only strictly between 0 and 100. Both 0 and 100 hide it, which is
            // how SendFinished removes it.
            prgMain.Visibility = (prozent > 0 && prozent < 100) ? Visibility.Visible : Visibility.Hidden;
        }

        public void Send_Progress(int prozent)
        {
            Progress(prozent);
        }

        public void SendStart()
        {
            Cursor = Cursors.Wait;
            // Ribbon and dock are disabled while sending, and SendFinished enables them again.
            ribbon.IsEnabled = false;
            mainDock.IsEnabled = false;
            tbStatus.Text = "Senden ...";
        }

        public void SendFinished()
        {
            Cursor = null;
            ribbon.IsEnabled = true;
            mainDock.IsEnabled = true;
            tbStatus.Text = "";
            Progress(0);
        }
        #endregion

        #region Datensicherung und Import
        public void DoBackup(eModus Modus)
        {
            // User.Db is passed by ref, and the constructor may already close the wizard when the
            // login is cancelled.
            MibelixBackup bk = new MibelixBackup(Modus, ref User.Db);
            // bei abgebrochener Anmeldung schließt sich der Assistent schon im Konstruktor
            if (Mibelix.Banco.Backup.Global.gfrmBackup != bk) return;
            // The wizard is given this window as owner before it is shown as a dialog.
            bk.Owner = this;
            bk.ShowDialog();
            // die Sicherung schließt die Datenbank und öffnet sie beim Schließen neu (bk.DB)
            User.Db = bk.DB;
            // nach der Rücksicherung (der Assistent kann die Art wechseln) den Benutzer mit der zurückgesicherten
            // Datenbank neu einrichten (wie ArchivClose)
            eModus art = Mibelix.Banco.Backup.Global.gModus;
            // Only restore modes, as read after the wizard closes, set the user up again with the
            // restored data. A normal backup keeps the current setup.
            if (art == eModus.Restore || art == eModus.Umzug_Restore || art == eModus.Restore_Start) User.InitArchiv(ribbon);
        }

        /// <summary>
        /// Budgetplanung: Budgets aus den Umsätzen ermitteln (008 Budgetlauf) oder ein Budget von Hand anlegen
        /// </summary>
        public void DoBudgetplanung()
        {
            frmBudgetQuestion frage = new frmBudgetQuestion("Wie soll das Budget geplant werden?");
            frage.rbOption1.Content = "Budgets aus den bisherigen Umsätzen ermitteln (Budgetlauf)";
            frage.rbOption2.Content = "Neues Budget anlegen";
            frage.rbOption1.IsChecked = true;
            if (frage.ShowDialog() != true) return;
            // Option 0 starts the automatic budget run; any other choice opens the dialog for a
            // new budget.
            if (frage.Option == 0) new MibelixBudgetlauf(User.Db, User.Konten, User.Kategorien, false) { Owner = this }.ShowDialog();
            else new frmBudgetNeu().ShowDialog();
        }

        /// <summary>
        /// Archiv-Assistent; der Sicherungspfad wird wie in 005 MibelixBackup.SetPaths ergänzt
        /// </summary>
        public void DoArchiv()
        {
            if (!BralaLia.IsAllowed(BralaLia.mibelixFunctions.aArchiv, true)) return;
            string pfad = BralaLia.GetSetting(BralaLia.mibelixSettings.PathBackup);
            // Without a configured path, the Backup folder under AppData is used if it exists,
            // otherwise AppData itself. A configured path gets exactly one trailing backslash, for
            // example "D:\Sich\\" becomes "D:\Sich\".
            if (String.IsNullOrEmpty(pfad))
            {
                pfad = Global.PathAppData + @"Backup\";
                if (!System.IO.Directory.Exists(pfad)) pfad = Global.PathAppData;
            }
            else pfad = BralaLia.GetFullPath(pfad).TrimEnd('\\') + @"\";
            Mibelix.Banco.Archiv.MibelixArchiv arch = new Mibelix.Banco.Archiv.MibelixArchiv(User.Db, User.Konten, User.DbPath, pfad, !User.Db.IsSQLite()) { Owner = this };
            arch.ShowDialog();
            // "" and "comp" leave the user's own database open. Any other result is the path of
            // the archive, which is then opened in place of that database.
            if (arch.Result != "" && arch.Result != "comp")
            {
                User.Logout(false);
                User.Archiv = true;
                User.ArchivPfad = arch.Result;
                mainMenu.Archiv = true;
                User.InitArchiv(ribbon);
            }
        }

        /// <summary>
        /// SQL-Server: Hinweise und Sicherung (frmSqlConvert), dann der Konvertierungs-Assistent (049)
        /// </summary>
        public void DoSqlConvert()
        {
            if (!BralaLia.IsAllowed(BralaLia.mibelixFunctions.FktSQLServer, true)) return;
            frmSqlConvert form = new frmSqlConvert { Owner = this };
            form.ShowDialog();
            // Cancel stops the conversion; a backup runs first only if the form asked for one.
            if (form.Result == MessageBoxResult.Cancel) return;
            if (form.MakeBackup) DoBackup(eModus.Manuell);
            // Master-Passwort der Datenbank (Passwort und Schlüssel, wie in Optionen): 019 schreibt es ins Ziel
            // und verschlüsselt die Spalten mit dessen Schlüssel
            string pwd;
            // The value is read from the first row of Optionen and passed to the converter.
            using (RecordSet rs = new RecordSet("SELECT * FROM Optionen", User.Db)) pwd = rs.GetValue("Passwort");
            new MibelixSQLConvert(User.Db, pwd) { Owner = this }.ShowDialog();
        }

        public void DoImport(string sOption)
        {
            ElleRa imp = new ElleRa(User.Db, sOption, User.Konten);
            imp.Owner = this;
            imp.ShowDialog();
            // After the import, displays and the current page are refreshed whatever the import
            // reported.
            clsAnzeige.AktualisiereAnzeige();
            if (Global.CurrentPage != null) Global.CurrentPage.Aktualisiere();
        }

        /// <summary>
        /// Vom Dateiwächter (clsAutoImport) - anderer Thread, oft mehrfach je Datei
        /// </summary>
        public void DoAutoImport()
        {
            // Notifications may arrive several times for one file. While an import runs,
            // mAutoImport drops the repeats.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The import is skipped while no database is open, for example during a user
                // change.
                if (mAutoImport || User.Db == null) return;
                mAutoImport = true;
                // Displays are refreshed only when DoAutoImport reports true.
                if (new ElleRa().DoAutoImport(User.Db, "auto", AutoImport_Callback))
                {
                    clsAnzeige.AktualisiereAnzeige();
                    if (Global.CurrentPage != null) Global.CurrentPage.Aktualisiere();
                }
                mAutoImport = false;
            }));
        }

        private void AutoImport_Callback(int iError, int iImpOk, string sText)
        {
            // The callback text goes to both the log and the status line.
            Log.Add("AutoImport: " + sText);
            tbStatus.Text = sText;
        }
        #endregion
    }
}
