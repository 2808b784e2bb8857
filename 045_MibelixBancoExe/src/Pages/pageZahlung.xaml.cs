/*
 * Lets the user enter, edit, store and send single payment orders, and manages the lists of
 * pending orders and standing records that sit next to the entry form. A menu choice or a loaded
 * record sets zahlForm.Modus. zeigeModus and SetModus turn that mode into an order identifier in
 * mKennung and a list kind in mBestandAnz. zeigeBestandTab fills grdBestand from mBestandAnz and
 * records in mBestandTab what kind of ID its rows carry, and EditBestand uses that kind to load a
 * clicked row back into the form. Ok writes the form either as an Aufträge row (OnlineAuftrag), as
 * a manual Bestand record, or as an offline booking, and can then send. The edit flags (mbEdit,
 * mbEditBestand, mbEditAuftrag, mbEditExtern) are shared by all these paths and decide whether an
 * existing record is updated or a new one is created, so each path resets them when it finishes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;
using Mibelix.Banco.Db;
using Mibelix.Banco.Grids;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Print;
using Mibelix.Banco.Print.Drawing;
using Mibelix.Banco.Print.Objects;
using Mibelix.Banco.WpfControls;
using Mibelix.Banco.Exe.Classes;
using Mibelix.Banco.Exe.Forms;
using static Mibelix.Banco.Option.BralaLia;
using static Mibelix.Banco.WpfControls.MibelixZahlform;

namespace Mibelix.Banco.Exe.Pages
{
    public partial class pageZahlung : MibelixPageBase
    {
        private const int MIN_SPLIT = 200;

        /// <summary>
        /// When true, the extra tabs (favorites, recipients, sent orders, turnovers) get their own
        /// right-hand column with grdZusatz. When false, they share the tab strip above grdBestand,
        /// and Setting.ZahlTabZusatz "Bestand" then selects the order list. Loaded reads the value
        /// from Flag.ZahlFavRechts and ShowOptionen updates it.
        /// </summary>
        private bool mbFavRechts = true;

        /// <summary>
        /// Set when no account is preselected. While it is set, CheckOk refuses to save, the dock
        /// titles ask for an account, zeigeModus skips the permission check, and the "medium" menu
        /// entry is hidden. KontoChanged clears it.
        /// </summary>
        private bool mbKontoChoose = false;
        /// <summary>
        /// True while the form shows an existing record rather than a new payment. Together with
        /// mbEditBestand or mbEditAuftrag it decides in Ok and OnlineAuftrag whether a row is
        /// updated or created.
        /// </summary>
        private bool mbEdit = false;
        /// <summary>
        /// The form holds a Bestand record whose ID is in mBestandID. It is exclusive with
        /// mbEditAuftrag: every path that sets one of them clears the other.
        /// </summary>
        private bool mbEditBestand = false;
        /// <summary>
        /// The form holds an Aufträge row whose ID is in mAuftrID.
        /// </summary>
        private bool mbEditAuftrag = false;
        /// <summary>
        /// Set only by the constructor that opens a record from another page. It disables grid
        /// clicks and the delete button, and after saving it makes Ok return to the previous page
        /// instead of clearing the form.
        /// </summary>
        private bool mbEditExtern = false;
        /// <summary>
        /// Set by mnu_Click for the "IPD" and "IPT" keys and cleared on every other menu click. For
        /// new standing or scheduled orders, OnlineAuftrag then uses HKIPD or HKIPT in place of
        /// HKCDE or HKCSE.
        /// </summary>
        private bool mbEchtzeit = false;

        /// <summary>
        /// Chooses which list zeigeBestandTab loads into grdBestand. SetModus and SetBestandAnz set
        /// it from the form mode, and ZahlSetzeKonto sets it for offline accounts. The popup menu,
        /// print titles and the manual-execution texts also branch on it.
        /// </summary>
        private Bestand_Anz mBestandAnz = Bestand_Anz.UEB;
        /// <summary>
        /// Kind of ID carried by grdBestand rows. AUFT rows are Aufträge IDs and BEST rows are
        /// Bestand IDs. LAST mixes both: negative values are Aufträge IDs and positive ones Bestand
        /// IDs. UMSA rows are Umsätze IDs.
        /// </summary>
        private Bestand_Tab mBestandTab;
        /// <summary>
        /// ID of the Bestand record being edited. pBestandNurNotiz, pCheckBestandAktuell,
        /// KatChanged and OnlineAuftrag look it up, and ZeigeBestand overwrites it with the loaded
        /// record's ID.
        /// </summary>
        private int mBestandID = 0;
        /// <summary>
        /// ID of the Aufträge row being edited. Ok deletes this row after turning it into a manual
        /// order. In the LAST list, EditBestand stores its absolute value.
        /// </summary>
        private int mAuftrID = 0;
        /// <summary>
        /// First execution date of a recurring record, as read by ZeigeBestand from the Erstmals
        /// column. It is passed to ZahlZeigeTerminDaten.
        /// </summary>
        private string mDAErstmals;

        /// <summary>
        /// Mode the page works in. It can differ from zahlForm.Modus: on an offline account the
        /// form shows OfflineBuchung while this keeps the online mode, which ZahlSetzeKonto maps to
        /// an offline booking type.
        /// </summary>
        public MibelixZahlModus mFormModus;
        /// <summary>
        /// Order identifier for the current mode, written by SetModus and SetBestandAnz.
        /// pZeigeAuftrag copies the loaded order's identifier into it.
        /// </summary>
        private string mKennung;
        /// <summary>
        /// Identifier of the order loaded by ZahlZeigeAuftrag. When an order is edited,
        /// OnlineAuftrag keeps this identifier unless the mode's rules replace it.
        /// </summary>
        private string mKennungAuftrag;

        /// <summary>
        /// One-shot guard so that Form_Activate runs CheckAutoEPay only once after each load.
        /// Loaded sets it back to true.
        /// </summary>
        private bool mbAutoEPay = true;
        /// <summary>
        /// False while Loaded is running. During that time grid clicks are ignored and
        /// ZahlSetzeKonto does not call zeigeModus, because Loaded calls zeigeModus itself at its
        /// end.
        /// </summary>
        private bool mbLoaded = false;
        /// <summary>
        /// Phrase such as "Überweisung von" that zeigeModus puts between "Einzelaufträge - " and
        /// the account name in the form's dock title.
        /// </summary>
        private string msAuftrText;
        /// <summary>
        /// Set once an order has been loaded, so that a later account switch in ZahlSetzeKonto does
        /// not replace the creditor ID taken from that order with the account's default. Loaded,
        /// Leeren and the reset paths in Ok clear it.
        /// </summary>
        private bool mbGIDFix = false;
        /// <summary>
        /// Status of the loaded order. SetAuftragStatus toggles it between 0 and 1 and writes it.
        /// zeigePopup picks "Auftrag sperren" or "Auftrag freigeben" from it, and OnlineAuftrag
        /// keeps an order locked when this equals BestandStatus.GESPERRT.
        /// </summary>
        private int mAuftStatus = 0;

        /// <summary>
        /// Default construction opens an empty transfer form with the open-transfers list.
        /// </summary>
        public pageZahlung()
        {
            InitializeComponent();

            mBestandAnz = Bestand_Anz.UEB;
            // 0 matches no Bestand_Tab member; zeigeBestandTab gives the field a real value on its
            // first run.
            mBestandTab = 0;
            DoInit();
        }

        //aufruf von extern, edit
        public pageZahlung(int BestandID, int AuftrID)
        {
            InitializeComponent();

            // Page opened from elsewhere to edit one record. A nonzero BestandID makes the Bestand
            // record the one shown; otherwise AuftrID is used. Loaded does the actual loading,
            // once the controls exist.
            mBestandID = BestandID;
            mAuftrID = AuftrID;
            mbEdit = true;
            mbEditExtern = true;

            //welcher wird zuerst gezeigt
            if (BestandID != 0)
            {
                mbEditBestand = true; mbEditAuftrag = false;
            }
            else
            {
                mbEditBestand = false; mbEditAuftrag = true;
            }
            DoInit();

            zeigeModus();
        }

        //aufruf von extern, neue Zahlung mit ModusÄnderung
        public pageZahlung(int KontoID, MibelixZahlModus modus)
        {
            InitializeComponent();

            // The mode is put into the field and into the form before SetBestandAnz, so that the
            // list kind set there matches the requested mode.
            mFormModus = modus;
            mbEditAuftrag = false;
            mbEditBestand = false;
            mBestandAnz = Bestand_Anz.UEB;
            zahlForm.Modus = modus;
            SetBestandAnz();
            mbEdit = false;
            mbEditExtern = false;

            DoInit();
            // Only the active account is set here. Loaded later applies it through ZahlSetzeKonto,
            // provided the ZahlView4_Konto flag is on.
            User.SetzeAktivesKonto(KontoID);

            zeigeModus();
        }

        private void DoInit()
        {
            // Binds the dock layout first; dock.Items[0] (form) and dock.Items[1] (list) are used
            // by index everywhere else, so they must exist before any title or icon is set.
            dock.Init(spDock);

            dock.Items[0].MinHeight = 250;

            zahlForm.Init(User.Db, User.Kategorien, User.Konten, Global.Images);

            // The second argument is the key that tbUnten_Click switches on and that
            // tbUnten.Button looks up, so "send", "delete" and "holen" must stay in step with
            // those calls.
            tbUnten.Add("Alle _senden", "send", "senden");
            tbUnten.Add("Zur A_uftragsliste", "liste", "auswertung", "Zur Auftragsliste wechseln");
            tbUnten.Add("_Löschen", "delete", "delete", "Markierte Aufträge löschen");
            tbUnten.Add("Ab_ruf", "holen", "abruf", "Holt den aktuellen Bestand online vom Institut");
            tbUnten.AddPopup("_Mehr ...", "zusatz", "Klicken Sie hier für weitere Funktionen ...");
        }

        public override void Aktualisiere()
        {
            // Re-applies the active account. ZahlSetzeKonto reloads form and lists only when the
            // account differs from the form's account or is 0, so with an unchanged account only
            // zeigeModus runs, and only once the page is loaded.
            ZahlSetzeKonto(User.AktivKontoId);
        }

        public override bool PageClosing()
        {
            // Always allows leaving the page, even when the form holds unsaved input.
            return true;
        }

        public override void RefreshLayout()
        {
            zahlForm.Background = Background;
            grdZahl.Background = Background;
            tbUnten.Background = Background;
        }

        public override void KontoChanged()
        {
            // An account has now been picked, so the prompt state ends before the account is
            // applied. Otherwise ZahlSetzeKonto would show the "Bitte wählen Sie das Konto" title
            // again.
            mbKontoChoose = false;
            ZahlSetzeKonto(User.AktivKontoId);
        }

        private void MibelixPageBase_Loaded(object sender, RoutedEventArgs e)
        {
            // The order of the steps matters. Options and layout come first, then the account,
            // then any externally requested record, then mode display and focus. mbLoaded is set
            // last, so handlers fired during setup see the page as not yet loaded.
            RefreshLayout();
            mbLoaded = false;
            mbAutoEPay = true;
            mbFavRechts = BralaLia.Flag.ZahlFavRechts;
            mbGIDFix = false;

            // When favorites share the tab strip, the selected tab is reset to the order list, so
            // each visit starts with the list.
            if (!mbFavRechts)
            {
                BralaLia.Setting.ZahlTabZusatz = "Bestand";
            }
            headerZusatz.Background = BralaLia.GetPageColor(BralaLia.mibelixPages.FormZahlungNeben);

            zahlForm.Init(User.Db, User.Kategorien, User.Konten, Global.Images);
            LoadPosZusatz();

            // With ZahlView4_Konto set the active account is used directly. Otherwise the page
            // enters the prompt state and passes account 0, which ZahlSetzeKonto treats as a
            // change and clears the form's account.
            if (BralaLia.GetFlag(BralaLia.mibelixFlags.ZahlView4_Konto))
                ZahlSetzeKonto(User.AktivKontoId);
            else
            {
                mbKontoChoose = true;
                ZahlSetzeKonto(0);
            }

            // Order editing is checked first; the constructor makes the two flags exclusive. The
            // record's ID is passed to zeigeBestandTab, and because mbEditExtern is set,
            // zeigeBestandEdit then selects the matching row.
            if (mbEditAuftrag)
            {
                pZeigeAuftrag(mAuftrID);
                zeigeBestandTab(mAuftrID);
            }
            else if (mbEditBestand)
            {
                ZeigeBestand(mBestandID);
                // ZeigeBestand can change zahlForm.Modus from the record's type, so the list kind
                // is derived afterwards to match it.
                SetBestandAnz();
                zeigeBestandTab(mBestandID);
            }
            zeigeModus();
            zahlForm.SetFocus();

            mbLoaded = true;
        }

        private void tbUnten_Click(string key)
        {
            // Dispatches toolbar keys added in DoInit. The "Mehr" button goes through
            // tbUnten_Popup instead and is not handled here.
            switch (key)
            {
                case "send": Senden(); break;
                case "liste": clsPages.NavigateToPage(BralaLia.mibelixPages.FormAuswertung); break;
                case "delete": Loeschen(); break;
                case "holen": Abruf(); break;
            }
        }

        private void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            // Builds the "Mehr" menu with bMehr true, which leaves out Löschen and Abruf because
            // the toolbar already has buttons for them.
            MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
            zeigePopup(true, menu);
            tbUnten.SetContextMenu(menu.GetContextMenu);
        }

        private void tbUnten_PopupClick(string key)
        {
            PopupClick(key);
        }

        private void KatChanged(int KatID)
        {
            // Categories are stored straight into Bestand records only for the modes that list
            // Bestand records. For the other modes the category goes to the database only when Ok
            // saves.
            if ((mFormModus == MibelixZahlModus.DAuftrag ||
                mFormModus == MibelixZahlModus.TUeberweisung ||
                mFormModus == MibelixZahlModus.Lastschrift))
            {
                // A category change on a Bestand record being edited is written at once and does
                // not wait for Ok. The grid cell in column 0 of the current row is then updated in
                // place, without reloading the list.
                if (mbEditBestand)
                {
                    RecordSet rsBest = new RecordSet();

                    if (clsDb.sucheBestand(mBestandID, rsBest))
                    {
                        rsBest.SetLong("Kategorie", KatID);
                        rsBest.Update();
                        rsBest.Close();
                    }
                    rsBest = null;

                    //erst hier wg. ReloadKats
                    grdBestand.SetText(grdBestand.Row, 0, User.Kategorien.NameByID(KatID));
                }
            }
        }

        private bool pBestandNurNotiz()
        {
            // Decides whether a save of an edited Bestand record only changes its note. The note
            // is written at once if it differs. The method returns false as soon as an amount,
            // name, purpose, text key, end-to-end ID or date differs; Ok then goes on with the
            // change. When no compared field differs it returns true and Ok stops, so no order is
            // created for a note-only edit. For modes without Bestand records, or when the record
            // is missing, it also returns true.
            if ((mFormModus == MibelixZahlModus.DAuftrag ||
                mFormModus == MibelixZahlModus.TUeberweisung ||
                mFormModus == MibelixZahlModus.Lastschrift))
            {
                RecordSet rsBest = new RecordSet();

                if (clsDb.sucheBestand(mBestandID, rsBest))
                {
                    if (rsBest.GetValue("Notiz") != zahlForm.Notiz)
                    {
                        rsBest.SetValue("Notiz", zahlForm.Notiz);
                        rsBest.Update();
                    }
                    // Amounts are compared as values through BetragWert, not as text, so two
                    // spellings of the same amount count as equal.
                    if (MibelixProcs.BetragWert(zahlForm.Betrag) != MibelixProcs.BetragWert(rsBest.GetValue("Betrag")))
                        return false;
                    // Tabs in stored names and purposes are turned into spaces before comparing,
                    // matching how ZeigeBestand filled the form.
                    if (zahlForm.EmpfName != rsBest.GetValue("Name").Replace('\t', ' '))
                        return false;
                    if (zahlForm.Vwz.Replace('\t', ' ').Trim() != rsBest.GetValue("Vwz").Replace('\t', ' ').Trim())
                        return false;
                    if (zahlForm.TextSchl != rsBest.GetValue("TextSchl"))
                        return false;
                    if (zahlForm.EndToEndId != rsBest.GetValue("EndToEndId"))
                        return false;
                    // Standing orders compare start and end dates (Erstmals and Letztmals); the
                    // other modes compare only the execution date.
                    if (zahlForm.Modus == MibelixZahlModus.DAuftrag)
                    {
                        if (zahlForm.AusfDatum != rsBest.GetValue("Erstmals"))
                            return false;
                        if (zahlForm.EndDatum != rsBest.GetValue("Letztmals"))
                            return false;
                    }
                    else
                    {
                        if (zahlForm.AusfDatum != rsBest.GetValue("AusfDatum"))
                            return false;
                    }
                    rsBest.Close();
                }
            }
            return true;
        }

        //BestandTab zeigen
        private void ZahlSetzeKonto(int KontoID, bool fillBestand = true)
        {
            // Re-enabled on every call because ZeigeBestand disables it for loaded records.
            zahlForm.ManuellEnabled = (true);

            // Reloads only on a real change. Account 0 always passes, so a cleared or prompt state
            // is applied even when the form's account is already 0.
            if (KontoID == 0 || zahlForm.KontoId != KontoID)
            {
                zahlForm.KontoId = (KontoID);

                if (KontoID > 0)
                {
                    User.SetzeAktivesKonto(KontoID);
                    // Keeps a creditor ID that came from a loaded order (see mbGIDFix); otherwise
                    // the account's default is used.
                    if (!mbGIDFix)
                    {
                        zahlForm.GlaeubigerId = User.GID.GetIDByKonto(KontoID);
                    }

                    FillWährungslist();

                    if (User.Konten.Count > 0)
                    {
                        KontoDaten kto = User.AktivKonto;

                        if (kto != null)
                        {
                            dock.Items[0].Icon = (ImageSource)Global.Images.KontoIconByName(kto.Icon).Image;
                            // Foreign transfers keep the currency the user chose; all other modes
                            // take the account currency.
                            if (mFormModus != MibelixZahlModus.Ausland)
                            {
                                zahlForm.Währung = (kto.KontoWährung);
                            }

                            // Offline account: the form switches to OfflineBuchung, and the
                            // booking type is derived from the page mode. DAuftrag gives
                            // Einzahlung, TUeberweisung gives Umbuchung, and any other mode gives
                            // Auszahlung. mFormModus itself is not changed, so switching back to
                            // an online account restores that mode.
                            if (kto.KontoTyp == mibelixKontoTyp.OFFBUCH)
                            {
                                zahlForm.Modus = MibelixZahlModus.OfflineBuchung;
                                if (mFormModus == MibelixZahlModus.DAuftrag)
                                {
                                    zahlForm.Typ = MibelixZahlTyp.Einzahlung;
                                }
                                else if (mFormModus == MibelixZahlModus.TUeberweisung)
                                {
                                    zahlForm.Typ = MibelixZahlTyp.Umbuchung;
                                }
                                else
                                {
                                    zahlForm.Typ = MibelixZahlTyp.Auszahlung;
                                }
                                // Offline accounts always list the DAS (standing order) kind,
                                // whatever the booking type.
                                mBestandAnz = Bestand_Anz.DAS;
                            }
                            else
                            {
                                // An online account cannot use OfflineBuchung, so a page left in
                                // that mode falls back to a normal transfer.
                                if (mFormModus == MibelixZahlModus.OfflineBuchung)
                                {
                                    mFormModus = MibelixZahlModus.Ueberweisung;
                                }
                                // SetModus runs only when the mode actually changes. Its
                                // identifier output goes into a local string that is not used
                                // afterwards.
                                if (zahlForm.Modus != mFormModus)
                                {
                                    zahlForm.Modus = mFormModus;
                                    string sGV = "";
                                    SetModus(ref sGV);
                                }
                                zahlForm.AuslandAUPErlaubt = kto.GVErlaubt("HKAUP");

                                zahlForm.Ort = kto.Ort;
                                zahlForm.Strasse = kto.Strasse;
                            }
                        }
                    }
                }

                // In the prompt state the main window's account list is also set to 0, so no
                // account appears selected there.
                if (mbKontoChoose)
                {
                    dock.Items[1].TitleRight = ("Bitte wählen Sie das Konto");
                    Global.MainWin.ktoListe.KontoID = 0;
                }
                else
                {
                    dock.Items[1].TitleRight = ("");
                }
                // All calls in this page use the default, so an account change reloads both lists.
                if (fillBestand)
                {
                    zeigeTabelle();
                }
            }

            // Skipped while Loaded is running, because Loaded calls zeigeModus once itself at its
            // end.
            if (mbLoaded)
            {
                zeigeModus();
            }
        }

        private void MibelixZahlformular1_ButtonClick(string Key, int ID, ref bool cancel)
        {
            // "save" stores without sending and "send" stores and sends through Ok. "clear" goes
            // through the discard check in Leeren, and "split" books a split offline payment.
            // "EmpfSuche" is accepted but does nothing here, and cancel is never set.
            if (Key == "save") Ok(false);
            else if (Key == "send") Ok(true);
            else if (Key == "clear") Leeren();
            else if (Key == "split") OfflineZahlung(true);
            else if (Key == "EmpfSuche") { }
            else if (Key == "KatChanged") KatChanged(ID);
        }

        private void Form_Activate()
        {
            // Focuses the form. On the first activation after a load it also runs the automatic
            // e-payment check once, guarded by mbAutoEPay.
            zahlForm.Focus();

            if (mbAutoEPay)
            {
                mbAutoEPay = false;
                CheckAutoEPay();
            }
        }

        private void pZeigeAuftrag(int ID)
        {
            int KontoID = 0;

            // ZahlZeigeAuftrag fills the form from the order and returns the order's account ID,
            // its identifier and its status. CheckAuftragKonto may then offer to switch to that
            // account.
            KontoID = clsZahlung.ZahlZeigeAuftrag(ID, zahlForm, ref mKennungAuftrag, ref mAuftStatus);
            CheckAuftragKonto(KontoID);

            // The page mode follows the loaded order, and the creditor ID is fixed, so any account
            // switch done above or later keeps the order's data.
            mFormModus = zahlForm.Modus;
            mKennung = mKennungAuftrag;
            mbGIDFix = true;

            zeigeModus();
        }

        //Einzelne Daten eintragen
        //aufruf nach Auftragsänderung
        private void ZeigeBestand(int ID)
        {
            // Loads one Bestand record into the form and sets mFormModus and zahlForm.Modus from
            // the record's Typ column. The record's account becomes active first and the form is
            // cleared, so no earlier input remains. If the record is missing, nothing changes.
            string endlos, EmpfKonto;
            int iTyp;

            RecordSet rsBestand = new RecordSet();
            if (clsDb.sucheBestand(ID, rsBestand))
            {
                User.SetzeAktivesKonto(rsBestand.GetLong("KontoID"));

                zahlForm.Clear(true);
                zahlForm.Betrag = (rsBestand.GetValue("Betrag"));
                zahlForm.Währung = (rsBestand.GetValue("Währung"));
                zahlForm.EmpfName = (rsBestand.GetValue("Name").Replace('\t', ' '));
                zahlForm.Vwz = (rsBestand.GetValue("Vwz"));
                zahlForm.Kategorie = (rsBestand.GetLong("Kategorie"));
                zahlForm.TextSchl = (rsBestand.GetValue("TextSchl"));
                zahlForm.EndToEndId = (rsBestand.GetValue("EndToEndId"));
                zahlForm.Notiz = (rsBestand.GetValue("Notiz"));

                // Records whose Status is BestandStatus.MANUELL are shown as manual orders.
                if (rsBestand.GetLong("Status") == (int)BestandStatus.MANUELL) zahlForm.Manuell = true;
                else zahlForm.Manuell = false;

                mBestandID = rsBestand.GetLong("ID");

                EmpfKonto = rsBestand.GetValue("EmpfKonto");

                // Typ groups the record as the comments below label them. The standing-order group
                // also covers offline records; the other two groups set the mode directly.
                iTyp = rsBestand.GetLong("Typ");
                string fileName;
                switch (iTyp)
                {
                    //dauerauftrag
                    case 1:
                    case 6:
                    case 8:
                    case 12:
                        mDAErstmals = (rsBestand.GetValue("Erstmals"));
                        endlos = (rsBestand.GetValue("Letztmals"));
                        clsZahlung.ZahlZeigeTerminDaten(zahlForm, mDAErstmals, endlos, rsBestand.GetValue("ZeitEinheit"), rsBestand.GetLong("Turnus"), mbEditAuftrag, "");
                        // Offline records keep OfflineBuchung, and the sign of the stored amount
                        // decides the booking type. For example "-50,00" gives Auszahlung with
                        // mFormModus Ueberweisung, and "50,00" gives Einzahlung with DAuftrag.
                        if (zahlForm.Modus != MibelixZahlModus.OfflineBuchung)
                        {
                            mFormModus = MibelixZahlModus.DAuftrag;
                            zahlForm.Modus = MibelixZahlModus.DAuftrag;
                            // Only manual standing orders get their next due date moved forward to
                            // today or later.
                            if (rsBestand.GetLong("Status") == (int)BestandStatus.MANUELL) PruefeDADatum(rsBestand);
                        }
                        else
                        {
                            string betrag = rsBestand.GetValue("Betrag");
                            if (betrag.StartsWith("-"))
                            {
                                zahlForm.Typ = MibelixZahlTyp.Auszahlung;
                                mFormModus = MibelixZahlModus.Ueberweisung;
                            }
                            else
                            {
                                zahlForm.Typ = MibelixZahlTyp.Einzahlung;
                                mFormModus = MibelixZahlModus.DAuftrag;
                            }
                        }
                        break;

                    //terminauftrag
                    case 2:
                    case 4:
                    case 9:
                    case 13:
                        mFormModus = MibelixZahlModus.TUeberweisung;
                        zahlForm.Modus = MibelixZahlModus.TUeberweisung;
                        zahlForm.AusfDatum = (rsBestand.GetValue("AusfDatum"));
                        break;

                    //terminlastschrift
                    case 5:
                    case 7:
                    case 14:
                    case 15:
                    case 16:
                    case 17:
                        mFormModus = MibelixZahlModus.Lastschrift;
                        zahlForm.Modus = MibelixZahlModus.Lastschrift;
                        // The record's Kennung selects the debit variant: "HKBSE" or "HKDSC" pick
                        // special types, and anything else gives a plain Lastschrift.
                        if (rsBestand.GetValue("Kennung") == "HKBSE") zahlForm.Typ = MibelixZahlTyp.EZLastschrift;
                        else if (rsBestand.GetValue("Kennung") == "HKDSC") zahlForm.Typ = MibelixZahlTyp.Firmenlastschrift;
                        else zahlForm.Typ = (MibelixZahlTyp.Lastschrift);

                        switch (iTyp)
                        {
                            // These types are recurring debits and get start, end and turnus like
                            // standing orders. All other debit types have a single date and end
                            // with Turnus 0.
                            case 16: case 14:
                            case 7:
                                zahlForm.Turnus = rsBestand.GetLong("Turnus");
                                endlos = rsBestand.GetValue("Letztmals");
                                mDAErstmals = rsBestand.GetValue("Erstmals");
                                PruefeDADatum(rsBestand);
                                clsZahlung.ZahlZeigeTerminDaten(zahlForm, mDAErstmals, endlos, rsBestand.GetValue("ZeitEinheit"), rsBestand.GetLong("Turnus"), mbEditAuftrag, "");
                                break;
                            default:
                                zahlForm.Turnus = rsBestand.GetLong("Turnus");
                                zahlForm.AusfDatum = (rsBestand.GetValue("AusfDatum"));
                                zahlForm.Turnus = 0;
                                break;
                        }

                        fileName = rsBestand.GetValue("Memo");
                        // The Memo column carries the mandate. The mandate reference is returned,
                        // and the creditor ID comes back through the out parameter, which reuses
                        // the endlos variable.
                        zahlForm.MandatsRef = clsManuell.GetMandatFromBestandMemo(fileName, out endlos);
                        zahlForm.GlaeubigerId = endlos;

                        if (rsBestand.GetLong("Status") == (int)BestandStatus.MANUELL) zahlForm.Manuell = true;
                        break;
                }

                // Recipient bank and account are set for every record type, after the
                // type-specific fields.
                zahlForm.EmpfBLZ = (rsBestand.GetValue("EmpfBLZ"));
                zahlForm.EmpfKontoNr = (EmpfKonto);

                // A loaded record cannot be switched between manual and online in the form;
                // ZahlSetzeKonto turns the switch back on.
                zahlForm.ManuellEnabled = (false);
            }
        }

        /// <summary>
        /// Moves the form's execution date of a recurring record forward to the first due date on
        /// or after today. Turnus 0 counts as 1. ZeitEinheit "M" steps by months, and any other
        /// value steps by weeks (7 × turnus days). For example, a start three months ago with
        /// monthly turnus 2 moves forward two months and then two more, ending one month ahead. A
        /// start of today or later leaves the form unchanged, and the record itself is never
        /// written.
        /// </summary>
        private void PruefeDADatum(RecordSet rsBestand)
        {
            string s1, sAdd;
            DateTime dDat, dVon;
            int iTurnus;

            s1 = (rsBestand.GetValue("Erstmals"));
            dDat = MibelixProcs.ConvHbci2Date(s1);
            dVon = dDat;

            iTurnus = rsBestand.GetLong("Turnus");
            if (iTurnus == 0) iTurnus = 1;

            if (dDat < DateTime.Today)
            {
                if (rsBestand.GetValue("ZeitEinheit").Trim() == "M")
                {
                    do
                    {
                        dDat = dDat.AddMonths(iTurnus);
                    } while (dDat < DateTime.Today);
                }
                else
                {
                    do
                    {
                        dDat = dDat.AddDays(7 * iTurnus);
                    } while (dDat < DateTime.Today);
                }
                zahlForm.AusfDatum = MibelixProcs.ConvDate2Hbci(dDat);
            }
        }

        /// <summary>
        /// Builds the context menu for the order list or the "Mehr" button from the current state.
        /// All keys end up in PopupClick. bMehr false adds Löschen and Abruf at the top for the
        /// grid menu.
        /// </summary>
        private void zeigePopup(bool bMehr, MibelixContextMenu menu)
        {
            if (!bMehr)
            {
                menu.AddMenu("Löschen", "delete");
                menu.AddSeparator();
                menu.AddMenu("Abruf", "abruf");
                menu.AddSeparator();
            }

            // The lock entry is offered only for the open-transfer lists; its label follows
            // mAuftStatus, where 0 means unlocked.
            if (mBestandAnz == Bestand_Anz.UEB ||
                mBestandAnz == Bestand_Anz.IPZ)
            {
                if (mAuftStatus == 0) menu.AddMenu("Auftrag sperren", "Status");
                else menu.AddMenu("Auftrag freigeben", "Status");
                menu.AddSeparator();
            }

            menu.AddMenu("Zahlung in Zwischenablage kopieren", "clipboard");
            menu.AddSeparator();
            menu.AddMenu("Kategorien verwalten", "Kat");
            menu.AddSeparator();
            menu.AddMenu("Empfänger verwalten", "empf");
            menu.AddSeparator();
            menu.AddMenu("Zahlungs-Optionen", "Optionen");

            // Choosing a medium or TAN method makes sense only for online modes with a chosen
            // account.
            if (zahlForm.Modus != MibelixZahlModus.OfflineBuchung && !mbKontoChoose)
            {
                menu.AddSeparator();
                menu.AddMenu("Medium oder TAN-Verfahren wählen", "medium");
            }

            if (mBestandTab == Bestand_Tab.BEST || mBestandTab == Bestand_Tab.LAST)
            {
                menu.AddSeparator();
                menu.AddMenu("Eintrag aus Liste löschen", "Eintrag");
            }

            // Entries for executing manual records. Debits get only the "termin" entry; other
            // modes get "sofort", and standing orders also get "online_da".
            if (zahlForm.Manuell)
            {
                menu.AddSeparator();

                if (mFormModus == MibelixZahlModus.Lastschrift)
                    menu.AddMenu("Lastschrift zum gewählten Termin online durch Institut einziehen lassen", "termin");
                else
                {
                    menu.AddMenu("Auftrag sofort ausführen", "sofort");

                    if (mFormModus == MibelixZahlModus.DAuftrag)
                    {
                        menu.AddMenu("Auftrag zum nächsten Termin durch Institut ausführen lassen", "termin");
                        menu.AddMenu("Auftrag in Online-Dauerauftrag umwandeln und durch Institut ausführen lassen", "online_da");
                    }
                    else
                        menu.AddMenu("Auftrag zum gewählten Termin durch Institut ausführen lassen", "termin");
                }
            }

            if (mBestandTab == Bestand_Tab.BEST || mBestandTab == Bestand_Tab.AUFT ||
                mBestandTab == Bestand_Tab.LAST)
            {
                menu.AddSeparator();
                menu.AddMenu("Auftrag kopieren", "copy");
            }

            menu.AddSeparator();
            // The print entry takes its label from the current list title, for example
            // "Daueraufträge drucken".
            string s = dock.Items[1].Title + " drucken";
            menu.AddMenu(s, "drucken");
        }

        /// <summary>
        /// Menu for the extra-tab grid. Only the "favs" and "empf" tabs get entries; for other tabs
        /// grdZusatz.CtxMenu is left as it was.
        /// </summary>
        private void zeigePopupZusatz(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
            if (BralaLia.Setting.ZahlTabZusatz == "favs")
            {
                menu.AddMenu("Empfänger aus Favoriten entfernen", "favdel");
                grdZusatz.CtxMenu = (menu.GetContextMenu);
            }
            else if (BralaLia.Setting.ZahlTabZusatz == "empf")
            {
                menu.AddMenu("Empfänger zu Favoriten hinzufügen", "favadd");
                menu.AddMenu("Empfänger verwalten", "empf");
                menu.AddMenu("Empfänger löschen", "empfdel");
                grdZusatz.CtxMenu = (menu.GetContextMenu);
            }
        }

        /// <summary>
        /// Shows the current mode in the page menu, the send button and the dock titles, and sets
        /// whether the form may be used at all (zahlForm.GVErlaubt). For offline bookings the
        /// booking type is mapped to an online mode only to choose the title text. For online modes
        /// SetModus supplies the identifier that is checked.
        /// </summary>
        private void zeigeModus(bool zeigeKonten = true)
        {
            MibelixZahlModus modus;

            modus = zahlForm.Modus;

            //Offline
            if (modus == MibelixZahlModus.OfflineBuchung)
            {
                // Offline bookings hide the send button and never need bank permission, so
                // GVErlaubt is set to true.
                mnuPage.Offline = (true);

                switch (zahlForm.Typ)
                {
                    case MibelixZahlTyp.Auszahlung:
                        mnuPage.Selected = ("OffAus");
                        break;
                    case MibelixZahlTyp.Einzahlung:
                        mnuPage.Selected = ("OffEin");
                        break;
                    case MibelixZahlTyp.Umbuchung:
                        mnuPage.Selected = ("OffUmb");
                        break;
                }

                if (zahlForm.Typ == MibelixZahlTyp.Auszahlung)
                {
                    modus = MibelixZahlModus.Ueberweisung;
                    msAuftrText = "Auszahlung von";
                }
                else if (zahlForm.Typ == MibelixZahlTyp.Einzahlung)
                {
                    modus = MibelixZahlModus.DAuftrag;
                    msAuftrText = "Einzahlung auf";
                }
                else
                {
                    modus = MibelixZahlModus.TUeberweisung;
                    msAuftrText = "Umbuchung von";
                }
                tbUnten.Button("send").Visibility = Visibility.Collapsed;

                zahlForm.GVErlaubt = (true);
            }

            else //Online
            {
                mnuPage.Offline = (false);

                switch (modus)
                {
                    case MibelixZahlModus.Ueberweisung:
                        mnuPage.Selected = ("Ueb");
                        msAuftrText = "Überweisung von";
                        break;

                    case MibelixZahlModus.Echtzeit:
                        mnuPage.Selected = ("Echt");
                        msAuftrText = "Echtzeitüberweisung von";
                        break;

                    case MibelixZahlModus.DAuftrag:
                        mnuPage.Selected = ("DA");
                        msAuftrText = "Dauerauftrag von";
                        break;
                    case MibelixZahlModus.TUeberweisung:
                        mnuPage.Selected = ("TU");
                        msAuftrText = "Terminüberweisung von";
                        break;
                    case MibelixZahlModus.Umbuchung:
                        mnuPage.Selected = ("Umb");
                        msAuftrText = "Umbuchung von";
                        break;
                    case MibelixZahlModus.Lastschrift:
                        mnuPage.Selected = ("Last");
                        msAuftrText = "Lastschrift auf";
                        break;
                    case MibelixZahlModus.Ausland:
                        mnuPage.Selected = ("Aus");
                        msAuftrText = "Auslandsüberweisung von";
                        break;
                }

                // Only immediate modes (Ueberweisung, Echtzeit, Umbuchung) show the send button,
                // and it is enabled only when the user has the send right for the active account.
                if (modus == MibelixZahlModus.Ueberweisung || modus == MibelixZahlModus.Echtzeit ||
                    modus == MibelixZahlModus.Umbuchung)
                {
                    tbUnten.Button("send").Visibility = Visibility.Visible;
                    tbUnten.Button("send").IsEnabled = BralaLia.Rechte.HasRight(mibelixRights.RightCanSend, User.AktivKontoId);
                }
                else
                {
                    tbUnten.Button("send").Visibility = Visibility.Collapsed;
                }

                string sGV = "";
                SetModus(ref sGV);

                bool bOk = true;
                // Fallbacks when the main identifier is not allowed: HKCUM falls back to HKUMB,
                // and HKDSE is allowed if either HKBSE or HKDDE is. Any other refusal blocks the
                // form. For standing and scheduled orders SetModus returns "HKCCS" here, so those
                // modes are checked against plain transfers.
                if (!GVErlaubt(sGV)) 
                {
                    if (sGV == "HKCUM")
                    {
                        if (!GVErlaubt("HKUMB")) bOk = false;
                    }
                    else if (sGV == "HKDSE")
                    {
                        if (!GVErlaubt("HKBSE") && !GVErlaubt("HKDDE")) bOk = false;
                    }
                    else bOk = false; 
                }
                zahlForm.GVErlaubt = (bOk);
            }

            // With no account chosen the form stays usable, but CheckOk still refuses to save.
            if (mbKontoChoose)
            {
                dock.Items[0].Title = ("Einzelaufträge");
                dock.Items[0].TitleRight = ("Bitte wählen Sie das Konto");

                zahlForm.GVErlaubt = (true);
            }
            else
            {
                // For example "Einzelaufträge - Überweisung von Konto " followed by the account
                // name, with the balance shown on the right.
                dock.Items[0].Title = ("Einzelaufträge - " + msAuftrText + " Konto " + User.AktivKonto.KontoName);
                dock.Items[0].TitleRight = User.SaldoString;
            }
        }

        //"ok" beim submit
        private bool CheckOk()
        {
            // Refuses saving when no active accounts exist or no account has been chosen, and
            // shows a message for either case.
            if (User.Konten.Count == 0)
            {
                BralaLia.MsgBox("Es sind keine aktiven Konten vorhanden!");
                return false;
            }
            else if (mbKontoChoose)
            {
                BralaLia.MsgBox("Bitte wählen Sie das Konto für diese Zahlung.");
                return false;
            }
            return true;
        }

        private void FillWährungslist()
        {
        }

        //BestandTab
        private void zeigeZusatzTab(string NewTab = "", bool bFill = true)
        {
            // A nonempty NewTab becomes the stored tab choice before filling; an empty one reloads
            // the current tab. With favorites on the right, grdZusatz is filled only when at least
            // one tab is enabled in ZahlTabs. Otherwise the tab is loaded into grdBestand, and its
            // title replaces the list title.
            if (NewTab != "")
            {
                BralaLia.Setting.ZahlTabZusatz = NewTab;
            }

            if (mbFavRechts)
            {
                if (BralaLia.Setting.ZahlTabs > 0)
                {
                    headerZusatz.Title = clsZahlung.ZahlFillZusatzTab(grdZusatz, tabZusatz, mbFavRechts);
                }
            }
            else
            {
                dock.Items[1].Title = clsZahlung.ZahlFillZusatzTab(grdBestand, tabBestand, mbFavRechts);
            }
        }

        /// <summary>
        /// Selects the grid row of the record being edited externally. The search starts at row 1,
        /// so row 0 is never matched; if no row matches, the selection stays as it was.
        /// </summary>
        private void zeigeBestandEdit()
        {
            int ID;
            if (mbEditAuftrag) ID = mAuftrID; else ID = mBestandID;

            for (int i = 1; i < grdBestand.Rows; i++)
            {
                if (ID == grdBestand.GetRowData(i))
                {
                    grdBestand.Row = (i); return;
                }
            }
        }

        /// <summary>
        /// Loads a clicked row into the form for editing after the discard check. How the ID is
        /// read depends on mBestandTab, so the list must have been filled by zeigeBestandTab first.
        /// Both edit flags are cleared before the matching one is set again.
        /// </summary>
        private void EditBestand(int ID)
        {
            if (!CheckChanged()) return;

            mbEditAuftrag = false;
            mbEditBestand = false;
            mbEdit = true;

            switch (mBestandTab)
            {
                case Bestand_Tab.AUFT:
                    mAuftrID = ID;
                    pZeigeAuftrag(mAuftrID);
                    if (mbEdit) mbEditAuftrag = true;
                    break;

                case Bestand_Tab.BEST:
                    
                    ZeigeBestand(ID);
                    mbEditBestand = true;
                    break;

                // Turnover rows only copy recipient, amount and purpose into the form; no record
                // is bound for editing.
                case Bestand_Tab.UMSA:
                    RecordSet rsTemp = new RecordSet("SELECT * FROM Umsätze WHERE ID = " + ID.ToString(), User.Db);

                    if (!rsTemp.EOF)
                    {
                        zahlForm.EmpfName = (clsDb.DbSplitWert(rsTemp.GetValue("Name"), 1));
                        zahlForm.EmpfKontoNr = (rsTemp.GetValue("KontoNummer"));
                        zahlForm.EmpfBLZ = (rsTemp.GetValue("BLZ_Konto"));
                        zahlForm.Währung = (rsTemp.GetValue("Währung"));
                        zahlForm.Betrag = (rsTemp.GetValue("Betrag"));
                        zahlForm.Vwz = (rsTemp.GetValue("Vwz"));
                    }
                    rsTemp.Close();
                    break;

                case Bestand_Tab.LAST:
                    mAuftrID = ID;
                    
                    // In the LAST list a negative ID is an Aufträge row: for example -17 loads
                    // order 17 and stores 17 in mAuftrID. A positive ID is a Bestand record.
                    if (mAuftrID < 0)
                    {
                        pZeigeAuftrag(Math.Abs(mAuftrID));
                        mbEditAuftrag = true;
                        mAuftrID = Math.Abs(mAuftrID);
                    }
                    else
                    {
                        ZeigeBestand(mAuftrID);
                        mbEditBestand = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Saves the form, and sends it when bSendNow is set. The path depends on the mode and the
        /// edit state. Offline bookings go to OfflineZahlung, manual orders are stored as Bestand
        /// records, and online orders become Aufträge rows. Afterwards the form is cleared or
        /// reloaded, and the edit flags, the extra-grid selection and the order-list page are
        /// reset.
        /// </summary>
        private void Ok(bool bSendNow)
        {
            int ID = 0;

            if (!CheckOk()) return;

            if (zahlForm.Modus != MibelixZahlModus.OfflineBuchung)
            {
                // Changing an online Bestand record needs more checks. A save-only with just a
                // note change stops after the note is written. The record must also be current at
                // the bank, and the bank must allow changes for this mode.
                if (mbEditBestand && !zahlForm.Manuell)
                {
                    if (!bSendNow)
                    {
                        if (pBestandNurNotiz()) return;
                    }

                    if (!pCheckBestandAktuell())
                        return;

                    if (!CanChangeOnline())
                        return;
                }
            }
            bool bEdit = mbEdit;
            if (bEdit && mbEditBestand)
            {
                if (!zahlForm.Manuell)
                {
                    bEdit = false;
                }
            }
            User.DataChanged = (true);

            if (zahlForm.Modus == MibelixZahlModus.OfflineBuchung)
            {
                OfflineZahlung(false);
            }
            else
            {
                if (zahlForm.Manuell)
                {
                    if (BralaLia.IsAllowed(mibelixFunctions.UseManuell))
                    {
                        // Stores the manual order and returns its Bestand ID, which the reload at
                        // the end of this method uses.
                        ID = clsZahlung.ZahlManuellAuftrag(zahlForm, mbEditBestand, mBestandID);
                        //Aus Bestand geholte Manuelle müssen hier nicht gelöscht werden!
                        if (mbEdit & mbEditAuftrag) //aus auftragsliste
                        {
                            // A pending order that was opened from the order list and saved as
                            // manual is removed from Aufträge, so it does not exist twice.
                            User.Db.Execute("DELETE FROM Aufträge WHERE ID = " + mAuftrID.ToString());
                            clsAnzeige.ZeigeAnzahlAufträge();
                        }
                    }
                    else return;
                }
                else
                {
                    OnlineAuftrag(bSendNow);

                    //Alle manuellen die mit Vorlage (bestand) erstellt sind
                    if (mbEdit & mbEditBestand) User.Db.Execute("DELETE FROM Bestand WHERE ID = " + mBestandID.ToString() + " AND Status = 8");
                }

                // For modes with Bestand records, the manual/online choice is stored as the
                // account's default for next time.
                if (zahlForm.Modus == MibelixZahlModus.DAuftrag ||
                    zahlForm.Modus == MibelixZahlModus.TUeberweisung || zahlForm.Modus == MibelixZahlModus.Lastschrift)
                {
                    SetManuellStandard();
                }

                if (zahlForm.Manuell)
                {
                    // External edits of manual orders end here without clearing the form.
                    if (mbEditExtern)
                    {
                    }
                    else if (!mbEditBestand)
                    {
                        //Add
                        if (!BralaLia.GetFlag(mibelixFlags.Minimalbetrieb))
                            BralaLia.MsgBox("Dieser Auftrag wird zum angegebenen Zeitpunkt von BanCo ausgeführt.");

                        SendOrGoto(bSendNow);

                        zahlForm.Clear(true);
                        mbEdit = false;
                        mbGIDFix = false;
                        zeigeTabelle();
                    }
                    else
                    {
                        //Edit aus Bestand
                        zahlForm.Clear(true);
                        mbGIDFix = false;
                        // Editing a Bestand record reloads the list and the record under the ID
                        // returned above, so the form shows the saved state.
                        zeigeBestandTab(ID);
                        EditBestand(ID);
                    }
                }
                else
                {
                    // Sending, navigating or resetting happens only when CheckNeueZahlung returns
                    // true; NeueAuftraegeOK is called in every case. A save-only of an external
                    // edit goes back to the calling page.
                    if (clsGVs.CheckNeueZahlung())
                    {
                        if (mbEditExtern & ! bSendNow)
                        {
                            clsPages.Zurueck();
                        }
                        else
                        {
                            SendOrGoto(bSendNow);

                            // Sending can open other pages, so the form is reset only when this
                            // page is still the current one.
                            if (Global.CurrentPage.Page == BralaLia.mibelixPages.FormZahlungNeben)
                            {
                                if (mbEditExtern) clsPages.Zurueck();
                                else
                                {
                                    zahlForm.Clear(true);
                                    mbGIDFix = false;
                                    mbEdit = false;
                                    zeigeTabelle();
                                }
                            }
                        }
                    }

                    clsGVs.NeueAuftraegeOK(false);
                    if (!mbEditExtern) clsAnzeige.ZeigeAnzahlAufträge();
                }
            }

            mbEditAuftrag = false;
            mbEditBestand = false;

            //auswahl nach Ok aufheben
            grdZusatz.UnSelectAll();

            // Other views that show pending orders are refreshed, and the entry form on the
            // overview page is cleared.
            clsPages.Refresh(BralaLia.mibelixPages.FormAuftragsliste);
            if (clsPages.pgUebersicht != null)
            {
                clsPages.pgUebersicht.mibelixZahl.Clear(true);
            }
        }

        private bool CheckChanged()
        {
            // Returns true when nothing was changed or the user confirms losing the changes;
            // returns false on "No".
            if (zahlForm.UserChanged)
            {
                if (BralaLia.MsgBox("Die Daten im Formular wurden geändert. Falls Sie fortfahren, gehen diese Änderungen verloren." + Environment.NewLine + "Möchten Sie fortfahren?", "Daten geändert",
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        //Offline
        private void OfflineZahlung(bool bSplit)
        {
            // Requires the offline-booking right, and for splits a further right. Each call that
            // passes these checks adds to the "OFB" counter.
            if (!BralaLia.IsAllowed(mibelixFunctions.OfflineBuchungen)) return; ;

            if (bSplit)
            {
                if (!BralaLia.IsAllowed(mibelixFunctions.OfflineBuchungenSplit)) return;
            }
            clsCounter.AddFuncCount("OFB");

            // With a turnus the booking is stored as a recurring manual record, and splitting is
            // refused. If the start lies in the past and the user agrees, each due term up to
            // today is booked in turn. DANextTermin then advances the record until it reports
            // bReady or its next date lies after today. For example, a monthly start two months
            // back books three terms: the start, one month later and two months later.
            if (zahlForm.Turnus != 0)
            {
                if (bSplit)
                {
                    BralaLia.MsgBox("Ein splitten der Buchung ist bei vorhandenem Turnus (z.B. monatlich) nicht möglich.");
                    return;
                }
                string termin;

                int id = clsZahlung.ZahlManuellAuftrag(zahlForm, mbEditBestand, mBestandID);
                if (id > 0)
                {
                    //erste Buchung in Vergangenheit verschieben?
                    if (string.Compare(zahlForm.AusfDatum, MibelixProcs.TodayHbci()) < 0)
                    {
                        if (BralaLia.MsgBox("Das Start-Datum liegt in der Vergangenheit. Möchten Sie die Buchungen ab diesem Datum erzeugen?", MessageBoxButton.YesNo)
                            == MessageBoxResult.Yes)
                        {
                            RecordSet rsBest = new RecordSet();
                            if (clsDb.sucheBestand(id, rsBest))
                            {
                                bool bReady = false;

                                do
                                {
                                    termin = rsBest.GetValue("AusfDatum");
                                    if (string.Compare(termin, MibelixProcs.TodayHbci()) <= 0)
                                    {
                                        clsManuell.DoOfflineBuchung(rsBest);
                                        clsManuell.DANextTermin(rsBest, out bReady);
                                    }
                                    else
                                        break;
                                } while (!bReady);

                            }
                        }
                    }
                    zeigeBestandTab();
                }
            }
            else
            {
                if (!clsZahlung.ZahlOfflineBuchung(zahlForm, bSplit))
                {
                    return;
                }
            }
            // The balance is recalculated from the stored turnovers of the active account before
            // the account list is refilled, so the new balance appears.
            MibelixProcs.UmsBerechneSaldoAb(User.AktivKontoId, User.Db);

            if (BralaLia.Setting.ZahlTabZusatz == "ums")
            {
                zeigeBestandTab();
            }
            
            //neue Kto Liste
            User.FillKonten();
            zahlForm.Clear(true);
            // If the form still shows the active account, only the extra tab is refreshed;
            // otherwise the active account is applied again.
            if (zahlForm.KontoId == User.AktivKontoId)
            {
                zeigeZusatzTab("", true);
            }
            else
                ZahlSetzeKonto(User.AktivKontoId);

            dock.Items[0].TitleRight = User.SaldoString;

            //Kontoanzeige aktualisieren (nur neues aktives Konto)
            if (BralaLia.Flag.AnzKontenSaldo)
            {
                Global.MainWin.RefreshKonten(true);
            }
        }

        /// <summary>
        /// Creates or updates one Aufträge row from the form and picks its order identifier.
        /// Foreign transfers are handed to AuslandAuftragErstellen as a whole. For the others, the
        /// identifier starts as "HKCCS", is replaced by the loaded order's identifier when editing,
        /// and is then set per mode. Finally base data, lock status and signature are written and
        /// the row is saved.
        /// </summary>
        private void OnlineAuftrag(bool SendNow)
        {
            string sKennung;
            RecordSet rsAuftr = new RecordSet();
            RecordSet rsBest = new RecordSet();

            sKennung = "HKCCS";
            if (mFormModus == MibelixZahlModus.Ausland)
            {
                clsGVs.AuslandAuftragErstellen(zahlForm, mbEditAuftrag, mAuftrID);
                clsCounter.AddFuncCount("AUB");
            }
            else
            {
                if (mbEditAuftrag)
                {
                    //vorhandenen Auftrag bearbeiten
                    if (!clsDb.sucheAuftrag(mAuftrID, rsAuftr))
                    {
                        BralaLia.MsgBox("Auftrag zum Ändern nicht gefunden", "Zahlung.OnlineAuftrag");
                        return;
                    }
                    // With the four-eyes rule, an order the current user may not edit is left
                    // unchanged, without saving.
                    if (User.Is4AugenPrinzip)
                    {
                        string sSig = rsAuftr.GetValue("Signatur");
                        if (!User.UserCanEdit(sSig, true))
                        {
                            return;
                        }
                    }
                }
                else
                {
                    //neuer Auftrag
                    rsAuftr.Open("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                    rsAuftr.AddNew();
                    rsAuftr.SetLong("ID", clsDb.FindLastID("Aufträge") + 1);
                }

                rsAuftr.SetValue("EmpfKonto", (zahlForm.EmpfKontoNr));
                rsAuftr.SetValue("EmpfBLZ", (zahlForm.EmpfBLZ));
                rsAuftr.SetValue("Name", (zahlForm.EmpfName));
                rsAuftr.SetValue("Betrag", (zahlForm.Betrag));
                rsAuftr.SetValue("Währung", (zahlForm.Währung));
                rsAuftr.SetValue("Vwz", (zahlForm.Vwz));
                rsAuftr.SetLong("KategorieID", zahlForm.Kategorie);
                rsAuftr.SetValue("TextSchl", (zahlForm.TextSchl));
                rsAuftr.SetValue("EndToEndId", (zahlForm.EndToEndId));
                rsAuftr.SetValue("Notiz", (zahlForm.Notiz));

                if (mbEditAuftrag)
                {
                    sKennung = mKennungAuftrag;
                }

                switch (zahlForm.Modus)
                {
                    case MibelixZahlModus.Ueberweisung:
                        sKennung = "HKCCS";
                        clsCounter.AddFuncCount("UEB");
                        break;

                    case MibelixZahlModus.Echtzeit:
                        sKennung = "HKIPZ";
                        clsCounter.AddFuncCount("IPZ");
                        break;

                    case MibelixZahlModus.Umbuchung:
                        // Uses HKCUM when the active account allows it, and HKUMB otherwise.
                        if (clsGVs.HbGVErlaubt("HKCUM", false, User.AktivKontoId))
                        {
                            sKennung = "HKCUM";
                        }
                        else
                        {
                            sKennung = "HKUMB";
                        }
                        clsCounter.AddFuncCount("UMB");
                        break;

                    case MibelixZahlModus.DAuftrag:
                        SetTurnusDaten(rsAuftr);
                        // Editing keeps HKCDE or HKCDN from the loaded order and forces HKCDE
                        // otherwise. A change of a Bestand record uses HKCDN and links the row to
                        // the record and its AuftragsID. New orders use HKIPD when mbEchtzeit is
                        // set and HKCDE when it is not.
                        if (mbEditAuftrag)
                        {
                            if (mKennungAuftrag != "HKCDE" & mKennungAuftrag != "HKCDN") sKennung = "HKCDE";
                        }
                        else if (mbEditBestand)
                        {
                            sKennung = "HKCDN";
                            rsAuftr.SetLong("BestandID", mBestandID);

                            //sollte aber schon vorhanden sein!
                            if (clsDb.sucheBestand(mBestandID, rsBest))
                            {
                                rsAuftr.SetValue("AuftragsID", rsBest.GetValue("AuftragsID"));
                                rsBest.Close();
                            }
                        }
                        else
                        {
                            if (mbEchtzeit)
                            {
                                sKennung = "HKIPD";
                            }
                            else
                            {
                                sKennung = "HKCDE";
                            }
                        }
                        clsCounter.AddFuncCount("DAU");
                        break;

                    case MibelixZahlModus.TUeberweisung:
                        rsAuftr.SetValue("AusfDatum", (zahlForm.AusfDatum));
                        // Same scheme as standing orders, with HKCSE, HKCSA and HKIPT.
                        if (mbEditAuftrag)
                        {
                            if (mKennungAuftrag != "HKCSE" & mKennungAuftrag != "HKCSA") sKennung = "HKCSE";
                        }
                        else if (mbEditBestand)
                        {
                            sKennung = "HKCSA";
                            rsAuftr.SetLong("BestandID", mBestandID);

                            //sollte aber schon vorhanden sein!
                            if (clsDb.sucheBestand(mBestandID, rsBest))
                            {
                                rsAuftr.SetValue("AuftragsID", rsBest.GetValue("AuftragsID"));
                                rsBest.Close();
                            }
                        }
                        else
                        {
                            if (mbEchtzeit)
                            {
                                sKennung = "HKIPT";
                            }
                            else
                            {
                                sKennung = "HKCSE";
                            }
                        }

                        clsCounter.AddFuncCount("TUE");
                        break;

                   case MibelixZahlModus.Lastschrift:
                        rsAuftr.SetValue("AusfDatum", (zahlForm.AusfDatum));

                        string sKennBasis;
                        // Builds the identifier from a base and a suffix. A turnus above 0 gives
                        // base "HKDD", EZLastschrift gives "HKBS", and other types give "HKDS".
                        // New orders add "E"; changes of Bestand records add "A", except "HKDD",
                        // which becomes "HKDDN". For example, a new one-off EZLastschrift gets
                        // "HKBSE".
                        if (zahlForm.Turnus > 0)
                        {
                            SetTurnusDaten(rsAuftr);
                            sKennBasis = "HKDD";
                        }
                        else if (zahlForm.Typ == MibelixZahlTyp.EZLastschrift)
                        {
                            sKennBasis = "HKBS";
                        }
                        else
                        {
                            sKennBasis = "HKDS";
                        }

                        if (mbEditAuftrag)
                        {
                            if (mKennungAuftrag != sKennBasis + "E" & mKennungAuftrag != sKennBasis + "A")
                            {
                                sKennung = sKennBasis + "E";
                            }
                        }
                        else if (mbEditBestand)
                        {
                            if(sKennBasis == "HKDD") sKennung = "HKDDN"; else sKennung = sKennBasis + "A";
                            rsAuftr.SetLong("BestandID", mBestandID);

                            //sollte aber schon vorhanden sein!
                            if (clsDb.sucheBestand(mBestandID, rsBest))
                            {
                                rsAuftr.SetValue("AuftragsID", rsBest.GetValue("AuftragsID"));
                                rsBest.Close();
                            }
                        }
                        else
                        {
                            sKennung = sKennBasis + "E";
                        }

                        // A Firmenlastschrift that would go out as HKDSE uses HKDSC instead.
                        if (sKennung == "HKDSE" && zahlForm.Typ == MibelixZahlTyp.Firmenlastschrift)
                        {
                            sKennung = "HKDSC";
                        }
                        rsAuftr.SetValue("MandatsRef", zahlForm.MandatsRef);
                        rsAuftr.SetValue("GläubigerID", zahlForm.GlaeubigerId);
                        // The creditor ID is remembered for the active account, so later debits
                        // can take it from User.GID.
                        User.GID.Add(zahlForm.GlaeubigerId, User.AktivKontoId, User.Db);

                        clsCounter.AddFuncCount("LAS");
                        break;
                }

                clsGVs.SetAuftrBaseData(rsAuftr, sKennung, User.AktivKontoId);

                if (mbEditAuftrag && mAuftStatus == (int)BestandStatus.GESPERRT)
                {
                    rsAuftr.SetLong("Status", (int)BestandStatus.GESPERRT);
                }

                // With the four-eyes rule, a user who may not send this order still saves it, but
                // it is not marked for sending.
                if (SendNow)
                {
                    if (User.Is4AugenPrinzip)
                    {
                        string sSig = rsAuftr.GetValue("Signatur");
                        if (!User.UserCanSend(sSig, true))
                        {
                            SendNow = false;
                        }
                    }
                }
                
                // A locked order that is only saved stays locked. With the SendManuSperr flag,
                // every order that is only saved is stored locked as well.
                if (!SendNow && mbEditAuftrag && rsAuftr.GetLong("Status") == (int)BestandStatus.GESPERRT)
                {
                    //lass den Auftrag gesperrt
                    rsAuftr.SetLong("Status", (int)BestandStatus.GESPERRT);
                }
                else if (!SendNow && BralaLia.GetFlag(mibelixFlags.SendManuSperr))
                {
                    
                    rsAuftr.SetLong("Status", (int)BestandStatus.GESPERRT);
                }

                if (User.SaveBuch)
                {
                    rsAuftr.SetValue("Signatur", clsUserSave.AuftrSetSavedUser(User.UserName, "", User.SaveBuch, User.SaveSend));
                }

                rsAuftr.Update();
                rsAuftr.Close();
            }
        }

        /// <summary>
        /// Copies the form's schedule into an order row. Turnus above 0 means months and below 0
        /// means weeks, with the absolute value stored; 0 clears turnus and unit. A monthly order
        /// stores its day of month, and 99 marks the last day: a start on the 30th of a 30-day
        /// month stores 99, a start on the 15th stores 15. A turnus of -2 stores "W", 2 and the
        /// weekday returned by HbciDayOfWeek.
        /// </summary>
        private void SetTurnusDaten(RecordSet rsAuftr)
        {
            string s;

            s = (zahlForm.AusfDatum);
            rsAuftr.SetValue("DatumVon", s);
            rsAuftr.SetValue("AusfDatum", s);
            rsAuftr.SetValue("DatumBis", (zahlForm.EndDatum));
            if (zahlForm.Turnus == 0)
            {
                rsAuftr.SetLong("Turnus", 0);
                rsAuftr.SetValue("ZeitEinheit", "");
            }
            else if (zahlForm.Turnus > 0)
            {
                rsAuftr.SetValue("ZeitEinheit", "M");
                rsAuftr.SetLong("Turnus", zahlForm.Turnus);
                DateTime dDat = MibelixProcs.ConvHbci2Date(s);
                int iMonat = dDat.Month;
                int iTag = dDat.Day;
                //letzter Tag im Monat?
                if (DateTime.DaysInMonth(dDat.Year, iMonat) == iTag) iTag = 99;
                rsAuftr.SetLong("AusfTag", iTag);
            }
            else
            {
                rsAuftr.SetValue("ZeitEinheit", "W");
                rsAuftr.SetLong("Turnus", Math.Abs(zahlForm.Turnus));
                rsAuftr.SetLong("AusfTag", MibelixProcs.HbciDayOfWeek(s));
            }
        }

        private void SendOrGoto(bool bSendNow)
        {
            // Sends only when asked to; the result of HbDoSend is not acted on.
            if (bSendNow)
            {
                if (!clsSend.HbDoSend(true, false, false))
                {
                }
            }
        }

        private void Leeren()
        {
            // After the discard check, drops every edit state including the external one, so the
            // next save creates a new order. The form fields are not cleared here; only the list
            // is reloaded.
            if (CheckChanged())
            {
                mbEdit = false;
                mbEditAuftrag = false;
                mbEditBestand = false;
                mbEditExtern = false;
                mbGIDFix = false;
                zeigeBestandTab();
            }
        }

        //form popupclick
        public void PopupClick(string Key)
        {
            // Shared handler for the toolbar popup, grdBestand and grdZusatz menus. "copy" only
            // drops the edit flags, so the next save creates a new order from the shown data. Keys
            // starting with "z_" switch the extra tab; for example "z_favs" selects "favs". "pin"
            // does nothing.
            switch (Key)
            {
                case "abruf": Abruf(); break;
                case "delete": Loeschen();  break;
                case "Eintrag": LoescheEintrag(); break;
                case "empf": clsForms.ShowEmpfWindow();  break;
                case "Kat": clsForms.ShowKatWindow(0, false); break;
                case "clipboard": CopyToClipboard(); break;
                case "pin": break;
                case "medium": clsForms.ShowKontoZugang(); break;
                case "drucken": Drucken(); break;
                case "sofort": ManuellSofort();  break;
                case "termin": ManuellTermin(); break;
                case "online_da": ManuellTermin(true); break;
                case "Optionen": BralaLia.ShowOptions("Zahlung");  break;
                case "copy": mbEdit = false; mbEditBestand = false; mbEditAuftrag = false;
                    BralaLia.MsgBox("Sie können nun die gewünschten Daten ändern. Wenn Sie auf 'Senden' oder 'Speichern' klicken, wird ein neuer Auftrag mit diesen Daten angelegt."); break;
                case "favadd":  clsZahlung.ZahlFavoritAdd(grdZusatz.GetRowData(grdZusatz.Row));  break;
                case "favdel":
                    clsZahlung.ZahlFavoritDel(grdZusatz.SelectedRows);
                    zeigeZusatzTab("", true);
                    break;
                case "empfdel":
                    clsZahlung.ZahlEmpfDel(grdZusatz.GetRowData(grdZusatz.Row));
                    zeigeZusatzTab("", true);
                    break;
                case "Status": SetAuftragStatus(); break;
                default:
                    if (Key.StartsWith("z_")) zeigeZusatzTab(Key.Substring(2), true);
                    break;
            }
        }

        private void CopyToClipboard()
        {
            zahlForm.CopyToClipboard();
        }

        private void Abruf()
        {
            // Fetches the bank's current standing orders, scheduled transfers or debits for the
            // current mode, when the user has the right and the bank allows it. Other modes leave
            // the identifier empty, and the empty string is passed to HbGVErlaubt.
            string kennung = "";

            if (BralaLia.IsAllowed(mibelixFunctions.GetBestand))
            {
                switch (zahlForm.Modus)
                {
                    case MibelixZahlModus.DAuftrag:
                        kennung = "HKCDB"; break;
                    case MibelixZahlModus.TUeberweisung:
                        kennung = "HKCSB"; break;
                    case MibelixZahlModus.Lastschrift:
                        kennung = "HKDBS"; break;
                }

                if (clsGVs.HbGVErlaubt(kennung))
                {
                    switch (kennung)
                    {
                        case "HKCDB": frmBestandHolen.HoleDA(false); break;
                        case "HKCSB": frmBestandHolen.HoleTU(false); break;
                        case "HKDBS": frmBestandHolen.HoleLast(false); break;
                    }
                    zeigeBestandTab();
                }
            }
        }

        private void Loeschen()
        {
            // Deletes what the active list shows. When the extra tabs share the tab strip and a
            // tab other than the order list is active, favorites, recipients or sent orders are
            // removed from the current grdZusatz row or selection. Otherwise the selected
            // grdBestand rows are deleted after confirmation, handled according to mBestandTab.
            bool bManue = false;
            bool bDel;
            int ID;
            bool bOnlineDel = false;

            RecordSet rsBest = new RecordSet();

            string sTab = BralaLia.Setting.ZahlTabZusatz;
            if (!mbFavRechts && sTab != "Bestand")
            {
                if (sTab == "favs")
                {
                    clsZahlung.ZahlFavoritDel(grdZusatz.GetRowData(grdZusatz.Row));
                    zeigeZusatzTab("", true);
                }
                else if (sTab == "empf")
                {
                    clsZahlung.ZahlEmpfDel(grdZusatz.GetRowData(grdZusatz.Row));
                    zeigeZusatzTab("", true);
                }
                else if (sTab == "zahl" || sTab == "last")
                {
                    LoescheAltenAuftrag();
                    zeigeZusatzTab("", true);
                }
            }
            else
            {
                if (grdBestand.SelectedRows.Count > 0)
                {
                    MessageBoxResult mbr;
                    if (grdBestand.SelectedRows.Count == 1)
                        mbr = BralaLia.MsgBox("Möchten Sie diesen Auftrag wirklich löschen?", "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                    else
                        mbr = BralaLia.MsgBox("Möchten Sie diese " + grdBestand.SelectedRows.Count.ToString() + " Aufträge wirklich löschen?", "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);


                    if (mbr == MessageBoxResult.Yes)
                    {
                        for (int i = 0; i < grdBestand.SelectedRows.Count; i++)
                        {
                            ID = grdBestand.SelectedRows[i];

                            // Pending orders are deleted locally.
                            if (mBestandTab == Bestand_Tab.AUFT)
                            {
                                User.Db.Execute("DELETE FROM Aufträge WHERE ID = " + ID.ToString());
                            }
                            else if (mBestandTab == Bestand_Tab.BEST)
                            {
                                if (clsDb.sucheBestand(ID, rsBest))
                                {
                                    // Manual records exist only locally and are deleted. Online
                                    // ones go through LoescheOnlineBestand, which also decides
                                    // whether a deletion request for the bank was created.
                                    if (rsBest.GetLong("Status") == (int)BestandStatus.MANUELL)
                                    {
                                        bManue = true;
                                        rsBest.Delete(true);
                                    }
                                    else
                                    {
                                        bDel = (grdBestand.SelectedRows.Count == 1);
                                        if (clsGVs.LoescheOnlineBestand(rsBest)) bOnlineDel = true;
                                    }
                                    rsBest.Close();
                                }
                            }
                            else if (mBestandTab == Bestand_Tab.LAST)
                            {
                                // As in EditBestand, a negative ID in the LAST list is an Aufträge
                                // row.
                                if (ID < 0) User.Db.Execute("DELETE FROM Aufträge WHERE ID = " + Math.Abs(ID).ToString());
                                else
                                {
                                    if (clsDb.sucheBestand(ID, rsBest))
                                    {
                                        if (rsBest.GetLong("Status") == (int)BestandStatus.MANUELL)
                                        {
                                            bManue = true;
                                            rsBest.Delete(true);
                                        }
                                        else
                                        {
                                            bDel = (grdBestand.SelectedRows.Count == 1);
                                            if (clsGVs.LoescheOnlineBestand(rsBest))
                                            {
                                                bOnlineDel = true;
                                            }
                                        }
                                        rsBest.Close();
                                    }
                                }
                            }
                        }
                        // New deletion requests are checked and queued as new orders.
                        if (bOnlineDel)
                        {
                            clsGVs.CheckNeueAuftraege(false, false);
                            clsGVs.HbAuftragNeu();
                        }
                        mbEdit = false; mbEditAuftrag = false; mbEditBestand = false;
                    }
                }

                if (Global.CurrentPage.Page == BralaLia.mibelixPages.FormZahlungNeben) zeigeBestandTab();
                if (mBestandTab == Bestand_Tab.AUFT) clsAnzeige.ZeigeAnzahlAufträge();
                // Removing manual records changes what reminders must show, so the reminder file
                // is written again.
                if (bManue) clsManuell.WriteRemindDatei();
            }
        }

        private void LoescheAltenAuftrag()
        {
            // Deletes the selected sent orders shown in grdZusatz from Aufträge after one
            // confirmation; with no selection nothing happens.
            if (grdZusatz.SelectedRows.Count > 0)
            {
                MessageBoxResult mbr;
                if (grdZusatz.SelectedRows.Count == 1)
                    mbr = BralaLia.MsgBox("Möchten Sie diesen Auftrag wirklich löschen?", "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                else
                    mbr = BralaLia.MsgBox("Möchten Sie diese " + grdZusatz.SelectedRows.Count.ToString() + " Aufträge wirklich löschen?", "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);


                if (mbr == MessageBoxResult.Yes)
                {
                    for (int i = 0; i < grdZusatz.SelectedRows.Count; i++)
                    {
                        int id = grdZusatz.SelectedRows[i];

                        User.Db.Execute("DELETE FROM Aufträge WHERE ID = " + id.ToString());
                    }
                }
            }
        }

        private void LoescheEintrag()
        {
            int ID;

            // Removes the selected Bestand records from the local table only. The form is cleared
            // and the list reloaded whether or not the user confirmed.
            if (grdBestand.SelectedRows.Count > 0)
            {
                MessageBoxResult mbr;
                if (grdBestand.SelectedRows.Count == 1)
                    mbr = BralaLia.MsgBox("Möchten Sie diesen Auftrag aus der Liste entfernen?" + Environment.NewLine +
                        "Dadurch wird der Auftrag nicht beim Institut gelöscht! Wählen Sie dazu bitte 'Löschen'",
                        "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                else
                    mbr = BralaLia.MsgBox("Möchten Sie diese " + grdBestand.SelectedRows.Count.ToString() + " Aufträge aus der Liste entfernen?" + Environment.NewLine +
                        "Dadurch werden die Aufträge nicht beim Institut gelöscht! Wählen Sie dazu bitte 'Löschen'",
                        "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);

                if (mbr == MessageBoxResult.Yes)
                {
                    for (int i = 0; i < grdBestand.SelectedRows.Count; i++)
                    {
                        ID = grdBestand.SelectedRows[i];
                        User.Db.Execute("DELETE FROM Bestand WHERE ID = " + ID.ToString());
                    }
                }
            }
            zahlForm.Clear(true);
            zeigeBestandTab();
        }

        public override void Drucken()
        {
            // Prints only with the print right and at least one row whose row-0 data is not 0;
            // otherwise a "no data" message appears. Then the user picks the range and the layout.
            if (BralaLia.IsAllowed(mibelixFunctions.DruckenAufträge))
            {
                if (grdBestand.Rows > 0)
                {
                    if ((grdBestand.GetRowData(0)) != 0)
                    {
                        DruckOptionen opt;

                        bool bSel = grdBestand.SelectedRows.Count > 0;
                        opt = clsDruck.WähleDruckBereich(DruckModus.Bestand, bSel, grdBestand);

                        if (!opt.Result) return;

                        if (opt.Darstellung == DruckDarstellung.Details) DruckeDetails(opt);
                        else DruckeListe(opt);
                    }
                    else
                        BralaLia.MsgBox("Es sind keine Daten zum Drucken vorhanden.");
                }
                else
                    BralaLia.MsgBox("Es sind keine Daten zum Drucken vorhanden.");
            }
        }

        public void DruckeListe(DruckOptionen opt)
        {
            // The title follows the list kind; UMB, IPZ and AUS get an empty title.
            string tit = "";
            switch (mBestandAnz)
            {
                case Bestand_Anz.UEB: tit = "Offene Überweisungen"; break;
                case Bestand_Anz.DAS: tit = "Bestand an Daueraufträgen"; break;
                case Bestand_Anz.TUS: tit = "Bestand an Terminüberweisungen"; break;
                case Bestand_Anz.LAS: tit = "Offene und Termin-Lastschriften"; break;
            }
            string[] header = { tit };
            string[] title = clsDruck.GetHeader();
            string[] footer = clsDruck.GetFooter();
            string[] empty = new string[0];

            grdBestand.Druck(opt, title, header, footer, empty);
        }

        //Details
        public void DruckeDetails(DruckOptionen opt)
        {
            // Prints one detail block per selected row, or per row when all are chosen, then shows
            // a preview. In the debit list a negative ID is read from Aufträge, for example -5 as
            // order 5, with "Offener Auftrag - " before the type. Other IDs are read from Bestand.
            // The row index is used as the block key.
            string typ = "";

            RecordSet rs = new RecordSet();
            Print.Print p;
            PrintDirector pd;

            clsDruck.PrintInit(out p, out pd);
            clsDruck.PrintHeaderKonto(pd, "Details", 0);

            switch (mBestandAnz)
            {
                case Bestand_Anz.DAS: typ = "Dauerauftrag"; break;
                case Bestand_Anz.TUS: typ = "Terminüberweisung"; break;
                case Bestand_Anz.LAS: typ = "Lastschrift"; break;
            }

            if (opt.Bereich == DruckBereich.Selected)
            {
                int id;
                for (int i = 0; i < grdBestand.SelectedRows.Count; i++)
                {
                    id = grdBestand.SelectedRows[i];

                    if (mBestandAnz == Bestand_Anz.LAS && id < 0)
                    {
                        if (clsDb.sucheAuftrag(-id, rs))
                        {
                            DruckSatzDetails(pd, rs, ("Offener Auftrag - " + typ), opt.Querformat, i);
                            rs.Close();
                        }
                    }
                    else if (clsDb.sucheBestand(id, rs))
                    {
                        DruckSatzDetails(pd, rs, typ, opt.Querformat, i);
                        rs.Close();
                    }
                }
            }
            else
            {
                int id;
                for (int i = 0; i < grdBestand.Rows; i++)
                {
                    id = grdBestand.GetRowData(i);

                    if (mBestandAnz == Bestand_Anz.LAS && id < 0)
                    {
                        if (clsDb.sucheAuftrag(Math.Abs(id), rs))
                        {
                            DruckSatzDetails(pd, rs, ("Offener Auftrag - " + typ), opt.Querformat, i);
                            rs.Close();
                        }
                    }
                    else if (clsDb.sucheBestand(id, rs))
                    {
                        DruckSatzDetails(pd, rs, typ, opt.Querformat, i);
                        rs.Close();
                    }
                }
            }

            p.ShowPreview(pd);
        }

        private void DruckSatzDetails(PrintDirector pd, RecordSet rs, string Typ, bool bLandscape, int Index)
        {
            long rest;
            string termin, sTmp;
            string s = "";

            // Pending orders print "offen". For stored records the Typ groups give either a start
            // date with turnus text or a single execution date; other types leave the field empty.
            if (Typ.StartsWith("Offen")) s = "offen";
            else
            {
                switch (rs.GetLong("Typ"))
                {
                    case 1: case 6: case 8: case 12: case 16:
                        s = "ab " + MibelixProcs.ConvHbci2DateString(rs.GetValue("Erstmals")) + " " +
                            clsHbSubs.HbDATurnusText(rs.GetValue("ZeitEinheit"), rs.GetLong("Turnus"));
                        break;
                    case 2: case 4: case 9: case 13: case 17:
                        s = MibelixProcs.ConvHbci2DateString(rs.GetValue("AusfDatum"));
                        break;
                }
            }
            Table tbl;
            tbl = clsDruck.PrintCreateTable(pd);
            tbl.Header = false;
            clsDruck.TableAdd2Columns(tbl, bLandscape);
            clsDruck.TableAddRow(tbl, "Ausführen", s, false);
            if (rs.GetValue("Letztmals") != "")
            {
                clsDruck.TableAddRow(tbl, "Enddatum", MibelixProcs.ConvHbci2DateString(rs.GetValue("Letztmals")), false);
            }
            if (rs.GetValue("EmpfKonto") != "")
            {
                clsDruck.TableAddRow(tbl, "Empfängerkonto:", clsSepa.FormatIBAN(rs.GetValue("EmpfKonto")) + " / " + rs.GetValue("EmpfBLZ"), false);
            }
            if (rs.GetValue("Name") != "")
            {
                clsDruck.TableAddRow(tbl, "Empfänger:", rs.GetValue("Name").Replace('\t', ' '), false);
            }
            clsDruck.TableAddRow(tbl, "Betrag:", rs.GetValue("Währung") + " " + rs.GetValue("Betrag"), false);

            rest = 0;
            Block b;
            s = "";
            sTmp = rs.GetValue("Vwz");
            string sLine;
            // The purpose is stored as split values; up to 14 nonempty parts are joined by line
            // breaks.
            for (int i = 1; i <= 14; i++)
            {
                sLine = clsDb.DbSplitWert(sTmp, i);
                if (sLine != "")
                {
                    if (s != "") s += "\n";
                    s += sLine;
                    rest++;
                }
            }
            clsDruck.TableAddRow(tbl, "Verwendungszweck:", s, true);

            string sref, sDummy;
            sref = rs.GetValue("MandatsRef");
            // Mandate and creditor rows are printed only when a mandate reference is stored; the
            // reference is printed together with the second out value of GetMandatsRef.
            if (sref != "")
            {
                sref = clsSepa.GetMandatsRef(sref, out sDummy, out sTmp);
                clsDruck.TableAddRow(tbl, "Mandatsreferenz", sref + " " + sTmp, false);
                clsDruck.TableAddRow(tbl, "Gläubiger-ID", rs.GetValue("GläubigerID"), false);
            }

            b = pd.NewBlock(Index.ToString(), Index.ToString());
            b.AddHeader(1, Typ, "");

            b.StartRegion();
            b.AddTable(tbl);

            b.AddSpacer(1);
            b.AddText(1, "  ");
            b.EndRegion();
        }

        private bool GVErlaubt(string Kennung)
        {
            // Checks whether the bank allows an order identifier for the active account. HKTUE and
            // HKDAE are checked as HKUEB, and HKCDE and HKCSE as HKCCS. On refusal, debit
            // identifiers fall back to their collective forms (HKDME, HKBME, HKDMC), and only when
            // manual orders are permitted. HKUMB falls back to DKURK. An account marked as no
            // longer usable for payments always gets false.
            bool bOk = false;

            if (Kennung == "HKTUE" | Kennung == "HKDAE")
                bOk = clsGVs.HbGVErlaubt("HKUEB", false);
            else if (Kennung == "HKCDE" | Kennung == "HKCSE")
                bOk = clsGVs.HbGVErlaubt("HKCCS", false);
            else
                bOk = clsGVs.HbGVErlaubt(Kennung, false);

            if (bOk == false)
            {
                if (Kennung == "HKDSE")
                {
                    if (BralaLia.IsAllowed(mibelixFunctions.ManuellErlaubt, false)) bOk = clsGVs.HbGVErlaubt("HKDME", false);
                }
                else if (Kennung == "HKBSE")
                {
                    if (BralaLia.IsAllowed(mibelixFunctions.ManuellErlaubt, false)) bOk = clsGVs.HbGVErlaubt("HKBME", false);
                }
                else if (Kennung == "HKDSC")
                {
                    if (BralaLia.IsAllowed(mibelixFunctions.ManuellErlaubt, false)) bOk = clsGVs.HbGVErlaubt("HKDMC", false);
                }
                //Manuelle Umb
                else if (Kennung == "HKUMB")
                    bOk = clsGVs.HbGVErlaubt("DKURK", false);

                // If a single debit is allowed only through a fallback, a note explains that it
                // will go out as a collective debit of one order. The note is shown only while the
                // ZahlLastShowAutoSammel flag is on.
                if (zahlForm.Modus == MibelixZahlModus.Lastschrift)
                {
                    if (bOk && BralaLia.Flag.ZahlLastShowAutoSammel)
                    {

                        BralaLia.MsgBox("Dieses Konto unterstützt keine Einzel-Lastschriften, nur Sammel-Lastschriften. Sie können Einzel-Lastschriften eingeben. Diese werden dann aber automatisch als Sammel-Lastschriften (mit je 1 Auftrag) ausgeführt. Alternativ können Sie direkt Sammel-Lastschriften nutzen oder bei Ihrem Institut nachfragen, ob Einzel-Lastschriften möglich sind.", "Lastschriften",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk, mibelixFlags.UseSammelLast);
                    }
                }
            }

            if (bOk && clsGVs.IsAktuellesKontoNotForPayAnymore())
            {
                bOk = false;
            }

            return bOk;
        }

        //Ausführen
        private void ManuellSofort()
        {
            // Creates an order now from the manual Bestand record in the current grid row, after
            // two questions. "Yes" to the second question deletes one-off records, meaning the
            // listed one-off types or turnus 0, or moves recurring ones to their next term. "No"
            // keeps the record as it is, and "Cancel" stops. The question texts follow the list
            // kind.
            string sMeld = "", sMeld2 = "";
            int iTyp = 0;
            RecordSet rsBest = new RecordSet();

            if (clsDb.sucheBestand(grdBestand.GetRowData(grdBestand.Row), rsBest))
            {
                iTyp = rsBest.GetLong("Typ");

                if (mBestandAnz == Bestand_Anz.DAS)
                {
                    sMeld = "diesen manuellen Dauerauftrag";
                    sMeld2 = "dieser Dauerauftrag anschließend auf den nächsten Termin gesetzt wird?";
                }
                else if (mBestandAnz == Bestand_Anz.TUS)
                {
                    sMeld = "diesen manuellen Terminauftrag";
                    sMeld2 = "dieser Terminauftrag anschließend gelöscht wird?";
                }
                else if (mBestandAnz == Bestand_Anz.LAS)
                {
                    sMeld = "diese manuelle Lastschrift";
                    if (iTyp == (int)BesTyp.TERMINLASTSCHRIFT_MUENCHEN || rsBest.GetLong("Turnus") == 0)
                        sMeld2 = "diese Termin-Lastschrift anschließend gelöscht wird?";
                    else
                        if (iTyp == (int)BesTyp.DAUERLASTSCHRIFT_BERLIN)
                        sMeld2 = "diese Termin-Lastschrift anschließend auf den nächsten Termin gesetzt wird?";
                }
                else if (mBestandAnz == Bestand_Anz.LAS)
                {
                    sMeld = "diese manuelle Lastschrift";
                    if (iTyp == (int)BesTyp.TERMINLASTSCHRIFT_BERLIN || rsBest.GetLong("Turnus") == 0)
                        sMeld2 = "diese Termin-Lastschrift anschließend gelöscht wird?";
                    else
                        if (iTyp == (int)BesTyp.DAUERLASTSCHRIFT_MUENCHEN)
                        sMeld2 = "diese Dauer-Lastschrift anschließend auf den nächsten Termin gesetzt wird?";
                }

                if (BralaLia.MsgBox("Möchten Sie für " + sMeld + " jetzt einen Auftrag erstellen?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    MessageBoxResult mbr = BralaLia.MsgBox("Möchten Sie, dass " + sMeld2, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

                    if (mbr != MessageBoxResult.Cancel)
                    {
                        bool bReady;
                        // The list, the order count and the reminder file are refreshed only when
                        // DoManuellAuftrag succeeds.
                        if (clsManuell.DoManuellAuftrag(rsBest, out bReady))
                        {
                            clsAnzeige.ZeigeAnzahlAufträge();
                            if (mbr == MessageBoxResult.Yes)
                            {
                                if (iTyp == (int)BesTyp.ONLINE_DA_EINMALIG || iTyp == (int)BesTyp.TERMINLASTSCHRIFT_BERLIN ||
                                    iTyp == (int)BesTyp.TERMINLASTSCHRIFT_MUENCHEN || rsBest.GetLong("Turnus") == 0)
                                    rsBest.Delete(true);
                                else if (iTyp == (int)BesTyp.EIGENE_DA_EINMALIG || iTyp == (int)BesTyp.EIGENE_DA_WIEDERHOLT ||
                                    iTyp == (int)BesTyp.DAUERLASTSCHRIFT_BERLIN || iTyp == (int)BesTyp.DAUERLASTSCHRIFT_MUENCHEN)
                                    clsManuell.DANextTermin(rsBest, out bReady);
                            }
                            zeigeBestandTab();
                            clsManuell.WriteRemindDatei();
                        }
                    }
                }
                rsBest.Close();
            }
        }

        private void ManuellTermin(bool bOnlineDA = false)
        {
            // Sends the manual record in the current row to the bank as a dated order, or with
            // bOnlineDA converts a standing order into an online one. The identifier follows the
            // list. Debits use the record's Kennung, or "HKDSE" when it is empty; other lists are
            // refused with a message.
            string sNur, sKennung, sAMsg;
            bool bDA = false;
            RecordSet rsBest = new RecordSet();

            if (clsDb.sucheBestand(grdBestand.GetRowData(grdBestand.Row), rsBest))
            {
                if (mBestandAnz == Bestand_Anz.DAS)
                {
                    sNur = "diesen manuellen Dauerauftrag";
                    sKennung = "HKCDE";
                    bDA = true;
                }
                else if (mBestandAnz == Bestand_Anz.TUS)
                {
                    sNur = "diesen manuellen Terminauftrag";
                    sKennung = "HKCSE";
                }
                else if (mBestandAnz == Bestand_Anz.LAS)
                {
                    sNur = "diese manuelle Lastschrift";
                    if (rsBest.GetValue("Kennung") != "") sKennung = rsBest.GetValue("Kennung");
                    else sKennung = "HKDSE";
                }
                else
                {
                    BralaLia.MsgBox("Diese Funktion ist für diesen Typ nicht möglich: " + mBestandAnz.ToString());
                    return;
                }

                if (GVErlaubt(sKennung))
                {
                    if (bOnlineDA && bDA) sAMsg = "Möchten Sie diesen " + sNur + " jetzt in einen Online-Dauerauftrag umwandeln und an das Institut senden?";
                    else sAMsg = "Möchten Sie für " + sNur + " jetzt einen Auftrag mit gewähltem Termin erstellen und an das Institut senden?";

                    if (BralaLia.MsgBox(sAMsg, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        MessageBoxResult mbr = BralaLia.MsgBox("Möchten Sie, dass der manuelle Auftrag nach erfolgreicher Übermittlung gelöscht bzw. auf den nächsten Termin gesetzt wird?", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

                        if (mbr != MessageBoxResult.Cancel)
                        {
                            if (clsManuell.SendManuellAuftrag(rsBest, bOnlineDA))
                            {
                                // After a successful send, "Yes" moves recurring records to their
                                // next term and deletes converted or single ones.
                                if (mbr == MessageBoxResult.Yes)
                                {
                                    bool bReady;
                                    if (rsBest.GetLong("Typ") == (int)BesTyp.DAUERLASTSCHRIFT_MUENCHEN)
                                        clsManuell.DANextTermin(rsBest, out bReady);
                                    else if (bDA && !bOnlineDA) clsManuell.DANextTermin(rsBest, out bReady);
                                    //online DA oder Einzel ist gelöscht
                                    else rsBest.Delete(true);
                                }
                            }
                            else
                                BralaLia.MsgBox("Der Auftrag wurde nicht erfolgreich an das Institut gesendet und befindet sich noch in der Auftragsliste");
                            zeigeBestandTab();
                            clsAnzeige.ZeigeAnzahlAufträge();
                            clsManuell.WriteRemindDatei();
                        }
                    }
                }
                else
                    BralaLia.MsgBox("Dieser Auftrag wird online vom Institut für Ihr Konto nicht unterstützt.");

                rsBest.Close();
            }
        }

        private void SetManuellStandard()
        {
            // Stores the manual/online choice of the current mode as a flag bit in the account row
            // and in the cached account data. Clearing subtracts the bit from 0xFFFFFF, which
            // keeps the other bits below 24. The row is written only when the flags changed, and
            // only when State() returns 1.
            int iFlags;
            RecordSet rsKonten = new RecordSet("SELECT * FROM Konten WHERE ID = " + User.AktivKontoId.ToString(), User.Db);

            if (rsKonten.State() == 1)
            {
                iFlags = rsKonten.GetLong("Flags");
                if (zahlForm.Modus == MibelixZahlModus.DAuftrag)
                {
                    if (zahlForm.Manuell) iFlags = iFlags | (int)KontoEigenschaft.ManuellEin;
                    else iFlags = iFlags & (0xFFFFFF - (int)KontoEigenschaft.ManuellEin);
                }
                else if (zahlForm.Modus == MibelixZahlModus.TUeberweisung)
                {
                    if (zahlForm.Manuell) iFlags = iFlags | (int)KontoEigenschaft.ManuellUeb;
                    else iFlags = iFlags & (0xFFFFFF - (int)KontoEigenschaft.ManuellUeb);
                }
                else if (zahlForm.Modus == MibelixZahlModus.Lastschrift)
                {
                    if (zahlForm.Manuell) iFlags = iFlags | (int)KontoEigenschaft.ManuellLast;
                    else iFlags = iFlags & (0xFFFFFF - (int)KontoEigenschaft.ManuellLast);
                }
                if (iFlags != rsKonten.GetLong("Flags"))
                {
                    rsKonten.SetLong("Flags", iFlags);
                    rsKonten.Update();
                    User.AktivKonto.KontoFlags = (iFlags);
                }
                rsKonten.Close();
            }
        }

        private void SetManuell()
        {
            // Sets the default manual choice for the current mode. If the account's stored flag
            // bit is set, the order is manual; otherwise it is manual only when the bank does not
            // allow the matching online identifier. In the shown code, SetModus calls this for
            // DAuftrag and TUeberweisung only.
            KontoDaten kto;
            kto = User.AktivKonto;

            if (kto != null)
            {
                switch (mFormModus)
                {
                    case MibelixZahlModus.DAuftrag:
                        if ((kto.KontoFlags & (int)KontoEigenschaft.ManuellEin) == (int)KontoEigenschaft.ManuellEin)
                            zahlForm.Manuell = true;
                        else
                        {
                            if (clsGVs.HbGVErlaubt("HKCDE", false)) zahlForm.Manuell = false;
                            else zahlForm.Manuell = true;
                        }
                        break;
                    case MibelixZahlModus.TUeberweisung:
                        if ((kto.KontoFlags & (int)KontoEigenschaft.ManuellUeb) == (int)KontoEigenschaft.ManuellUeb)
                            zahlForm.Manuell = true;
                        else
                        {
                            if (clsGVs.HbGVErlaubt("HKCSE", false)) zahlForm.Manuell = false;
                            else zahlForm.Manuell = true;
                        }
                        break;
                    case MibelixZahlModus.Lastschrift:
                        if ((kto.KontoFlags & (int)KontoEigenschaft.ManuellLast) == (int)KontoEigenschaft.ManuellLast)
                            zahlForm.Manuell = true;
                        else
                        {
                            if (clsGVs.HbGVErlaubt("HKDDE", false)) zahlForm.Manuell = false;
                            else zahlForm.Manuell = true;
                        }
                        break;
                    default:
                        zahlForm.Manuell = false;
                        break;
                }
            }
        }

        private void CheckAutoEPay()
        {
            zahlForm.CheckAutoEPay();
        }

        private void zeigeTabelle()
        {
            // With favorites on the right, both areas are refilled; otherwise only the one that
            // the shared tab strip currently shows.
            if (mbFavRechts || BralaLia.Setting.ZahlTabZusatz == "Bestand")
            {
                zeigeBestandTab();
            }
            if (mbFavRechts || BralaLia.Setting.ZahlTabZusatz != "Bestand")
            {
                zeigeZusatzTab("", true);
            }
        }

        private void zeigeBestandTab(int ID = 0)
        {
            // Fills grdBestand for the current list kind and sets mBestandTab to match, which
            // EditBestand and Loeschen depend on. A sum is shown only for standing orders and
            // scheduled transfers, where GridFillBestand returns one, and a sum of 0 shows
            // nothing. ID is passed to some fills together with the list filter.
            string sTitel = "";
            RecordSet rsTemp = new RecordSet();
            double dSaldo = 0;

            switch (mBestandAnz)
            {
                case Bestand_Anz.UEB:
                    mBestandTab = Bestand_Tab.AUFT;
                    clsGridAuftrag.GridFillAuftrZahlung(grdBestand, ref rsTemp, false, true, clsGridAuftrag.AuftragsTyp.Überweisung, ID);
                    sTitel = "Offene Überweisungen";
                    break;

                case Bestand_Anz.IPZ:
                    mBestandTab = Bestand_Tab.AUFT;
                    clsGridAuftrag.GridFillAuftrZahlung(grdBestand, ref rsTemp, false, true, clsGridAuftrag.AuftragsTyp.Echtzeit, ID);
                    sTitel = "Offene Echtzeit-Überweisungen";
                    break;

                case Bestand_Anz.DAS:

                    dSaldo = clsGrid.GridFillBestand(grdBestand, ref rsTemp, (int)BesTyp.EIGENE_DA_LAUFEND, 0, ID);
                    sTitel = "Daueraufträge";
                    mBestandTab = Bestand_Tab.BEST;
                    break;

                case Bestand_Anz.TUS:
 
                    dSaldo = clsGrid.GridFillBestand(grdBestand, ref rsTemp, (int)BesTyp.TERMINUEBERWEISUNG, 0, ID);
                    sTitel = "Terminüberweisungen";
                    mBestandTab = Bestand_Tab.BEST;
                    break;

                case Bestand_Anz.LAS:
                    clsGrid.GridFillLast(grdBestand);
                    sTitel = "Offene, terminierte und Dauer-Lastschriften";
                    mBestandTab = Bestand_Tab.LAST;
                    break;

                case Bestand_Anz.UMB:
                    clsGridAuftrag.GridFillAuftr(grdBestand, ref rsTemp, false, false, clsGridAuftrag.AuftragsTyp.Umbuchung);
                    sTitel = "Offene Umbuchungen";
                    mBestandTab = Bestand_Tab.AUFT;
                    break;

                case Bestand_Anz.AUS:
                    mBestandTab = Bestand_Tab.AUFT;
                    clsGridAuftrag.GridFillAuftrZahlung(grdBestand, ref rsTemp, false, true, clsGridAuftrag.AuftragsTyp.Ausland, ID);
                    sTitel = "Offene Auslandsüberweisungen";
                    break;
            }
            dock.Items[1].Title = (sTitel);

            if (dSaldo == 0)
            {
                dock.Items[1].TitleRight = ("");
            }
            else
            {
                dock.Items[1].TitleRight = ("Summe: " + MibelixProcs.FormatBetragOut(dSaldo));
            }

            if (mbEditExtern)
                zeigeBestandEdit();

            // During an external edit, delete stays disabled; otherwise it is enabled for the
            // lists that hold orders or records.
            if (mbEditExtern)
            {
                tbUnten.Button("delete").IsEnabled = (false);
            }
            else if (mBestandTab == Bestand_Tab.AUFT | mBestandTab == Bestand_Tab.BEST | mBestandTab == Bestand_Tab.LAST ) tbUnten.Button("delete").IsEnabled = (true);
            else tbUnten.Button("delete").IsEnabled = (false);
        }

        private void CopyZusatz(int ID, MibelixDataGrid grd)
        {
            // While an offline Umbuchung is entered, clicks on list rows are ignored. Otherwise,
            // after the discard check, the edit flags are dropped and the row's data is copied
            // into the form as a new payment.
            if (zahlForm.Modus == MibelixZahlModus.OfflineBuchung && zahlForm.Typ == MibelixZahlTyp.Umbuchung)
            {
            }
            else if (CheckChanged())
            {
                mbEditAuftrag = false;
                mbEditBestand = false;

                ZahlZusatzClick(grd, zahlForm, ID);
            }
        }

        //Auftrag senden
        private void Senden()
        {
            // Queues every open order (Status 0) of the order list for sending by setting Status 5
            // and then sends them in one call. Orders the user may not send under the four-eyes
            // rule are skipped. Other list kinds do nothing, and any exception is shown in a
            // message box.
            bool senden = false;
            RecordSet rsAuftr = new RecordSet();

            try
            {
                if (mBestandTab == Bestand_Tab.AUFT)
                {
                    for (int i = 0; i < grdBestand.Rows; i++)
                    {
                        int id = grdBestand.GetRowData(i);
                        if (clsDb.sucheAuftrag(id, rsAuftr))
                        {
                            if (rsAuftr.GetLong("Status") == 0)
                            {
                                if (User.Is4AugenPrinzip)
                                {
                                    string sSig = rsAuftr.GetValue("Signatur");
                                    if (!User.UserCanSend(sSig, true))
                                    {
                                        continue;
                                    }
                                }

                                rsAuftr.SetLong("Status", 5);
                                rsAuftr.Update();

                                senden = true;
                            }
                            rsAuftr.Close();
                        }
                    }

                    if (senden)
                    {
                        clsSend.HbDoSend(true, false, true);

                        clsGVs.NeueAuftraegeOK(false);
                        if (Global.CurrentPage.Page == BralaLia.mibelixPages.FormZahlungNeben) zeigeBestandTab();
                        clsAnzeige.ZeigeAnzahlAufträge();
                    }
                    else
                    {
                        BralaLia.MsgBox("Es gibt keine offenen Aufträge, die versendet werden können.");
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Senden");
            }
        }

        private void SetBestandAnz()
        {
            // Same mode mapping as SetModus, without button, manual or IBAN side effects. Here
            // Echtzeit maps to the UEB list, while SetModus maps it to IPZ.
            switch (zahlForm.Modus)
            {
                case MibelixZahlModus.Ueberweisung:
                    mKennung = "HKCCS";
                    mBestandAnz = Bestand_Anz.UEB;
                    break;

                case MibelixZahlModus.Echtzeit:
                    mKennung = "HKIPZ";
                    mBestandAnz = Bestand_Anz.UEB;
                    break;

                case MibelixZahlModus.DAuftrag:
                    mKennung = "HKCDE";
                    mBestandAnz = Bestand_Anz.DAS;
                    break;

                case MibelixZahlModus.TUeberweisung:
                    mKennung = "HKCSE";
                    mBestandAnz = Bestand_Anz.TUS;
                    break;

                case MibelixZahlModus.Lastschrift:
                    mKennung = "HKDSE";
                    mBestandAnz = Bestand_Anz.LAS;
                    break;

                case MibelixZahlModus.Umbuchung:
                    mKennung = "HKCUM";
                    mBestandAnz = Bestand_Anz.UMB;
                    break;

                case MibelixZahlModus.Ausland:
                    mKennung = "HKAUB";
                    mBestandAnz = Bestand_Anz.AUS;
                    break;
            }
        }

        private void SetModus(ref string sGV)
        {
            // Sets identifier, list kind and Abruf button for the form mode. It returns through
            // sGV the identifier that zeigeModus checks; standing and scheduled orders return
            // "HKCCS" there. Their manual default is also set here.
            switch (zahlForm.Modus)
            {
                case MibelixZahlModus.Ueberweisung:
                    mKennung = "HKCCS";
                    sGV = mKennung;
                    tbUnten.Button("holen").IsEnabled = false;
                    mBestandAnz = Bestand_Anz.UEB;
                    break;

                case MibelixZahlModus.Echtzeit:
                    mKennung = "HKIPZ";
                    sGV = mKennung;
                    tbUnten.Button("holen").IsEnabled = false;
                    mBestandAnz = Bestand_Anz.IPZ;
                    break;

                case MibelixZahlModus.DAuftrag:
                    mKennung = "HKCDE";
                    sGV = "HKCCS";
                    tbUnten.Button("holen").IsEnabled = clsGVs.HbGVErlaubt("HKCDB", false);
                    mBestandAnz = Bestand_Anz.DAS;
                    SetManuell();
                    break;

                case MibelixZahlModus.TUeberweisung:
                    mKennung = "HKCSE";
                    sGV = "HKCCS";
                    tbUnten.Button("holen").IsEnabled = clsGVs.HbGVErlaubt("HKCSB", false);
                    mBestandAnz = Bestand_Anz.TUS;
                    SetManuell();
                    break;

                case MibelixZahlModus.Lastschrift:
                    mKennung = "HKDSE";
                    sGV = mKennung;
                    tbUnten.Button("holen").IsEnabled = clsGVs.HbGVErlaubt("HKDBS", false);
                    mBestandAnz = Bestand_Anz.LAS;
                    break;

                case MibelixZahlModus.Umbuchung:
                    mKennung = "HKCUM";
                    sGV = mKennung;
                    tbUnten.Button("holen").IsEnabled = clsGVs.HbGVErlaubt("HKCUB", false);
                    mBestandAnz = Bestand_Anz.UMB;
                    break;

                case MibelixZahlModus.Ausland:
                    mKennung = "HKAUB";
                    sGV = mKennung;
                    tbUnten.Button("holen").IsEnabled = false;
                    mBestandAnz = Bestand_Anz.AUS;
                    break;
            }

            // With a chosen account that allows HKCCS, the account's IBAN and BIC are checked and
            // fetched; the result does not affect this method.
            if (!mbKontoChoose)
            {
                if (clsGVs.HbGVErlaubt("HKCCS", false))
                {
                    if (!clsDb.CheckAndGetIbanBic(User.AktivKontoId, true))
                    {
                    }
                }
            }
        }

        private bool CanChangeOnline()
        {
            // Checks whether the bank allows changing an existing record in the current mode.
            // Debits are checked only when recurring; all other modes pass.
            if (zahlForm.Modus == MibelixZahlModus.TUeberweisung) return clsGVs.HbGVErlaubt("HKCSA");
            else if (zahlForm.Modus == MibelixZahlModus.DAuftrag) return clsGVs.HbGVErlaubt("HKCDN");
            else if (zahlForm.Modus == MibelixZahlModus.Lastschrift)
            {
                if (zahlForm.Turnus > 0)
                    return clsGVs.HbGVErlaubt("HKDDN");
            }
            return true;
        }

        //Manuelle Aufträge sperren
        private void SetAuftragStatus()
        {
            // Toggles the lock of the order being edited between 0 and 1, writes it, and reloads
            // the list with that order's ID. Without an edited order, or if the order is missing,
            // nothing changes.
            RecordSet rsAuftr = new RecordSet();
            if (mbEditAuftrag)
            {
                if (clsDb.sucheAuftrag(mAuftrID, rsAuftr))
                {
                    if (mAuftStatus == 0)
                    {
                        mAuftStatus = 1;
                    }
                    else
                    {
                        mAuftStatus = 0;
                    }
                    rsAuftr.SetLong("Status", mAuftStatus);
                    rsAuftr.Update();
                    rsAuftr.Close();
                    zeigeBestandTab(mAuftrID);
                }
            }
        }

        private bool pCheckBestandAktuell()
        {
            // Returns false when the Bestand record no longer exists, so Ok stops.
            bool bRet = false;
            RecordSet rsBestand = new RecordSet();

            if (clsDb.sucheBestand(mBestandID, rsBestand))
            {
                bRet = clsGVs.CheckBestandAktuell(rsBestand);
                rsBestand.Close();
            }
            return bRet;
        }

        private void grdBestand_GridClicked(int Row, int ID)
        {
            // Clicks are ignored before loading has finished, on ID 0 and during external edits.
            // The order list opens the record for editing; another tab in the shared area copies
            // the row into the form.
            if (mbLoaded && ID != 0)
            {
                if (!mbEditExtern)
                {
                    if (mbFavRechts || BralaLia.Setting.ZahlTabZusatz == "Bestand")
                    {
                        EditBestand(ID);
                    }
                    else
                    {
                        CopyZusatz(ID, grdBestand);
                    }
                }
            }
        }

        private void grdBestand_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            // Builds the order-list menu only while the order list is shown; otherwise the
            // extra-tab menu is used on this grid.
            if (mbFavRechts || BralaLia.Setting.ZahlTabZusatz == "Bestand")
            {
                MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
                zeigePopup(false, menu);
                grdBestand.CtxMenu = (menu.GetContextMenu);
            }
            else
            {
                zeigePopupZusatz(key, clickEvent);
            }
        }

        private void grdBestand_PopupClick(string key)
        {
            PopupClick(key);
        }

        private void grdZusatz_GridClicked(int Row, int ID)
        {
            // Only positive IDs are taken from the extra grid.
            if (mbLoaded & ID > 0)
            {
                if (!mbEditExtern)
                {
                    CopyZusatz(ID, grdZusatz);
                }
            }
        }

        private void grdZusatz_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            zeigePopupZusatz(key, clickEvent);
        }

        private void grdZusatz_PopupClick(string key)
        {
            PopupClick(key);
        }

        private void mnu_Click(string key)
        {
            // Sets the form mode, or only the offline booking type for the "Off" keys. The page
            // mode then follows the form, and title and list are refreshed. mbEchtzeit is cleared
            // first and set again only for "IPD" and "IPT".
            mbEchtzeit = false;
            switch (key)
            {
                case "Ueb": zahlForm.Modus = MibelixZahlModus.Ueberweisung; break;
                case "Echt": zahlForm.Modus = MibelixZahlModus.Echtzeit; break;
                case "DA": zahlForm.Modus = MibelixZahlModus.DAuftrag; break;
                case "TU": zahlForm.Modus = MibelixZahlModus.TUeberweisung; break;
                case "Umb": zahlForm.Modus = MibelixZahlModus.Umbuchung; break;
                case "Last": zahlForm.Modus = MibelixZahlModus.Lastschrift; break;
                case "Aus": zahlForm.Modus = MibelixZahlModus.Ausland; break;
                case "IPD": zahlForm.Modus = MibelixZahlModus.DAuftrag; mbEchtzeit = true; break;
                case "IPT": zahlForm.Modus = MibelixZahlModus.TUeberweisung; mbEchtzeit = true; break;
                case "OffAus": zahlForm.Typ = MibelixZahlTyp.Auszahlung; break;
                case "OffEin": zahlForm.Typ = MibelixZahlTyp.Einzahlung; break;
                case "OffUmb": zahlForm.Typ = (MibelixZahlTyp.Umbuchung); break;
            }

            mFormModus = zahlForm.Modus;
            zeigeModus();
            zeigeBestandTab();
        }

        private void tabZusatz_Click(string key)
        {
            zeigeZusatzTab(key, true);
        }

        private void dock_MenuOpen(string key, ref ContextMenu conMenu)
        {
            // The form's dock menu gets an options entry. Every other dock item gets a separator
            // and the favorites options entry.
            if (key == "formular")
            {
                MenuItem item = new MenuItem();
                item.Tag = ("optionen");
                item.Header = ("Zahlungs-Optionen wählen");
                conMenu.Items.Add(item);
            }
            else
            {
                conMenu.Items.Add(new Separator());
                MenuItem item = new MenuItem();
                item.Tag = ("favoptionen");
                item.Header = ("Anzeige-Optionen für Favoriten");
                conMenu.Items.Add(item);
            }
        }

        private void dock_MenuClick(string ItemKey, string MenuKey)
        {
            // Table actions apply to grdBestand. Form options refresh the page only when the
            // options dialog reports a change.
            if (ItemKey == "tabelle")
            {
                if (MenuKey == "tabanpassen")
                {
                    grdBestand.ZeigeOptions();
                }
                else if (MenuKey == "tabsuche")
                {
                    grdBestand.Search();
                }
                else if (MenuKey == "tabexport")
                {
                    grdBestand.ExportCSV(false);
                }
                else if (MenuKey == "favoptionen")
                {
                    ShowOptionen();
                }
            }
            else if (MenuKey == "optionen")
            {
                if (ItemKey == "formular")
                {
                    if (BralaLia.ShowOptions("Zahlung"))
                    {
                        Aktualisiere();
                    }
                }
            }
        }

        private void HeaderZusatz_IconClick(string key)
        {
            // Builds the menu on each click and opens it at once.
            MibelixContextMenu menu = new MibelixContextMenu(ZusatzMenuPopupClick);
            menu.AddMenu("Tabelle anpassen", "anpassen");
            menu.AddMenu("Tabelle durchsuchen", "suchen");
            menu.AddSeparator();
            menu.AddMenu("Anzeige-Optionen für Favoriten", "optionen");

            headerZusatz.ContextMenu = (menu.GetContextMenu);
            headerZusatz.ContextMenu.IsOpen = true;
        }

        private void ZusatzMenuPopupClick(string key)
        {
            if (key == "anpassen") grdZusatz.ZeigeOptions();
            else if (key == "suchen") grdZusatz.Search();
            else if (key == "optionen")
            {
                ShowOptionen();
            }
        }

        private void ZahlZusatzClick(MibelixDataGrid grdZusatz, MibelixZahlform MibelixZahlFormular1, int ID)
        {
            // Copies the clicked extra-tab row into the form. Which table it reads depends on the
            // selected tab. Sent orders are loaded from the grid's current row, which may offer an
            // account switch. Turnovers give name, account, amount and purpose. A recipient also
            // gets the purpose, text key and category from the first matching payment, and its
            // amount only when the ZaRetAm flag is set.
            string kennung = "";
            RecordSet rsCopy = new RecordSet();
            RecordSet rsEmpf;

            string sTab = BralaLia.Setting.ZahlTabZusatz;

            zahlForm.ManuellEnabled = (true);

            switch (sTab)
            {
                case "last":
                case "zahl":
                    {
                        int KontoID = clsZahlung.ZahlZeigeAuftrag(grdZusatz.GetRowData(grdZusatz.Row), MibelixZahlFormular1, ref kennung, ref mAuftStatus);
                        CheckAuftragKonto(KontoID);
                        break;
                    }


                // The stored name can hold several parts; the first part becomes the recipient
                // name.
                case "ums":
                    rsCopy.Open("SELECT * FROM Umsätze WHERE ID = " + ID.ToString(), User.Db);
                    if (!rsCopy.EOF)
                    {
                        MibelixZahlFormular1.EmpfID = (0);
                        MibelixZahlFormular1.EmpfName = (clsDb.DbSplitWert(rsCopy.GetValue("Name"), 1));
                        MibelixZahlFormular1.EmpfKontoNr = (rsCopy.GetValue("KontoNummer"));
                        MibelixZahlFormular1.EmpfBLZ = (rsCopy.GetValue("BLZ_Konto"));
                        MibelixZahlFormular1.Währung = (rsCopy.GetValue("Währung"));
                        MibelixZahlFormular1.Betrag = (rsCopy.GetValue("Betrag"));
                        MibelixZahlFormular1.Vwz = (rsCopy.GetValue("Vwz"));
                    }
                    rsCopy.Close();
                    break;
                case "favs":
                case "empf":
                    if (ID > 0)
                    {
                        rsCopy = new RecordSet("SELECT * FROM Empfänger WHERE ID = " + Convert.ToString(ID), User.Db);
                        if (!rsCopy.EOF)
                        {
                            MibelixZahlFormular1.Clear(true);
                            MibelixZahlFormular1.EmpfID = (ID);
                            MibelixZahlFormular1.EmpfName = (clsDb.DbSplitWert(rsCopy.GetValue("Name"), 1));
                            MibelixZahlFormular1.EmpfKontoNr = (rsCopy.GetValue("KontoNummer"));
                            MibelixZahlFormular1.EmpfBLZ = (rsCopy.GetValue("Bankleitzahl"));
                            clsZahlung.ZahlformSetIBANorKonto(MibelixZahlFormular1, rsCopy.GetValue("KontoNummer"), rsCopy.GetValue("Bankleitzahl"));
                            if (rsCopy.GetValue("Währung") != "") MibelixZahlFormular1.Währung = (rsCopy.GetValue("Währung"));
                            MibelixZahlFormular1.MandatsRef = (rsCopy.GetValue("MandatsRef"));
                            // Recipients with Typ 10 also get the DTAZV value, from Memo here and
                            // from the payment's Zusatz below.
                            if (rsCopy.GetLong("Typ") == 10) MibelixZahlFormular1.DTAZV = (rsCopy.GetValue("Memo"));

                            //von Zuletzt
                            rsEmpf = new RecordSet("SELECT * FROM Zahlungen WHERE Typ = 0 AND EmpfID = " + grdZusatz.GetRowData(grdZusatz.Row).ToString(), User.Db);
                            rsEmpf.MoveFirst();
                            if (!rsEmpf.EOF)
                            {
                                if (BralaLia.GetFlag(mibelixFlags.ZaRetAm)) MibelixZahlFormular1.Betrag = rsEmpf.GetValue("Betrag"); else MibelixZahlFormular1.Betrag = "";
                                MibelixZahlFormular1.Vwz = (rsEmpf.GetValue("Vwz"));
                                MibelixZahlFormular1.TextSchl = (rsEmpf.GetValue("TextSchl"));
                                MibelixZahlFormular1.Kategorie = (rsEmpf.GetLong("Kategorie"));
                                MibelixZahlFormular1.EndToEndId = (rsEmpf.GetValue("EndToEndId"));
                                MibelixZahlFormular1.ZahlID = (rsEmpf.GetLong("ID"));
                                if (rsCopy.GetLong("Typ") == 10) MibelixZahlFormular1.DTAZV = (rsEmpf.GetValue("Zusatz"));
                            }
                            rsEmpf.Close();
                            rsEmpf = null;
                        }

                        rsCopy.Close();
                    }
                    else
                    {
                        // A negative ID stands for one of the user's own accounts: -3 means
                        // account 3, whose holder, IBAN and BIC become the recipient.
                        KontoDaten dtn = User.Konten.ItemByID(-ID);
                        if (dtn != null)
                        {
                            MibelixZahlFormular1.EmpfID = (0);
                            MibelixZahlFormular1.EmpfName = (dtn.Inhaber);
                            MibelixZahlFormular1.EmpfKontoNr = (dtn.IBAN);
                            MibelixZahlFormular1.EmpfBLZ = (dtn.BIC);
                        }
                    }
                    break;
            }
            grdZusatz.Focus();
        }

        private void CheckAuftragKonto(int KontoID)
        {
            // Offers an account switch only when the order's account is known, differs from the
            // active one and still exists. "Yes" updates both the form and the main window's
            // account list.
            if( KontoID > 0 && KontoID != User.AktivKontoId && User.Konten.Exists(KontoID))
            {
                if (BralaLia.MsgBox("Dieser Auftrag wurde mit einem anderen Konto ausgeführt." + Environment.NewLine +
                    "Möchten Sie den Auftrag vom damaligen Konto ausführen - dadurch wird das aktuell gewählte Konto gewechselt?",
                    "Konto wechseln",MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    ZahlSetzeKonto(KontoID);
                    Global.MainWin.ktoListe.KontoID = KontoID;
                }
            }
        }

        private void MibelixPageBase_Unloaded(object sender, RoutedEventArgs e)
        {
            // The splitter position is saved only in the right-column layout, where colLeft holds
            // the form.
            if (mbFavRechts)
            {
                BralaLia.Setting.ZahlSplitPos = ((int)colLeft.ActualWidth).ToString();
            }
        }

        private void tabBestand_Click(string key)
        {
            // "bestand" shows the order list in the shared area; other keys select an extra tab.
            if (key == "bestand")
            {
                BralaLia.Setting.ZahlTabZusatz = "Bestand";
                zeigeBestandTab();
            }
            else
            {
                zeigeZusatzTab(key, true);
            }
        }

        private void LoadPosZusatz()
        {
            // Lays out the form and lists. With favorites on the right and no tab enabled in
            // ZahlTabs, the right column collapses to zero width. Otherwise the saved width is
            // used only between 150 and the page width minus 10: 400 on a 1000-wide page is
            // applied, while 120 is ignored. In the shared layout the tab row is 25 high and the
            // form takes the whole width.
            if (mbFavRechts)
            {
                ShowTabs(tabZusatz, false);

                rowBestandTabs.Height = new GridLength(0);

                if (BralaLia.Setting.ZahlTabs == 0)
                {
                    colSplit.Width = new GridLength(0);
                    colRight.Width = (new GridLength(0));
                    colLeft.Width = new GridLength(1, GridUnitType.Star);
                }
                else
                {
                    colSplit.Width = (new GridLength(5));
                    colRight.Width = new GridLength(1, GridUnitType.Star);

                    int splitWidth = MibelixProcs.StringToInt(BralaLia.GetSetting(mibelixSettings.ZahlSplitPos));
                    if (splitWidth > 150 && splitWidth < base.ActualWidth - 10)
                    {
                        colLeft.Width = new GridLength(splitWidth);
                    }
                }
            }
            else
            {
                ShowTabs(tabBestand, true);

                colSplit.Width = new GridLength(0);
                colRight.Width = (new GridLength(0));
                rowBestandTabs.Height = new GridLength(25);
                colLeft.Width = new GridLength(1, GridUnitType.Star);
            }
        }

        private void ShowTabs(MibelixTabs tab, bool bestand)
        {
            // ZahlTabs is a bit set. 1 adds Favoriten, 2 Empfänger, 4 Überweisungen, 8
            // Lastschriften and 16 Umsätze; for example 5 shows Favoriten and Überweisungen. The
            // order-list tab comes first only in the shared layout.
            int flags = BralaLia.Setting.ZahlTabs;
            tab.Items.Clear();

            if (bestand)
            {
                tab.Add("Offene Überweisungen", "bestand");
            }

            if ((flags & 1) == 1)
            {
                tab.Add("Favoriten", "favs", "Die am häufigsten verwendeten Empfänger");
            }
            if ((flags & 2) == 2)
            {
                tab.Add("Empfänger", "empf", "Liste aller Empfänger");
            }

            if ((flags & 4) == 4)
            {
                tab.Add("Überweisungen", "zahl", "Gesendete Überweisungen");
            }

            if ((flags & 8) == 8)
            {
                tab.Add("Lastschriften", "last", "Gesendete Lastschriften");
            }

            if ((flags & 16) == 16)
            {
                tab.Add("Umsätze", "ums", "Liste der letzen Umsätze des gewählten Kontos.");
            }
        }

        private void ShowOptionen()
        {
            // After the options dialog, a change of layout also switches the default tab: "favs"
            // when moving to the right column, the order list otherwise. The layout is rebuilt
            // whenever the dialog returns a result.
            frmZahlOptionen zo = new frmZahlOptionen();
            zo.ShowDialog();
            if (zo.Result)
            {
                if (mbFavRechts != BralaLia.Flag.ZahlFavRechts)
                {
                    mbFavRechts = BralaLia.Flag.ZahlFavRechts;

                    if (mbFavRechts)
                    {
                        BralaLia.Setting.ZahlTabZusatz = "favs";
                        zeigeZusatzTab("", true);
                    }
                    else
                    {
                        BralaLia.Setting.ZahlTabZusatz = "Bestand";
                    }
                }

                LoadPosZusatz();
            }
        }

        /// <summary>
        /// List kinds for grdBestand, set from the form mode. ManuellTermin shows the member name
        /// in its error message.
        /// </summary>
        private enum Bestand_Anz : int
        {
            UEB = 0,
            DAS = 1,
            TUS = 2,
            LAS = 3,
            UMB = 4,
            IPZ = 5,
            AUS = 7,
        }

        /// <summary>
        /// Kinds of row ID in grdBestand; see mBestandTab for how AUFT, BEST, LAST and UMSA IDs are
        /// read.
        /// </summary>
        private enum Bestand_Tab : int
        {
            AUFT = 1,
            BEST = 2,
            UMSA = 3,
            LAST = 4,
            EMPF = 5,
        }
    }
}
