/*
 * Shows the records the import has read into the shared Global collections in a grid and, for most
 * import kinds, writes them into the database. OnLoad fills the grid through ShowPreview. Plausi,
 * which answers the wizard's check of the page, calls Write for every kind except turnovers and
 * payments. Write picks one writer by Global.gImport and turns the count it returns into the
 * message in Global.gsInfo and the flag in Global.gResult. Each writer appends rows through a
 * RecordSet opened on a narrow selection, numbers them upward from Global.GetMax, and commits them
 * with Update.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Import
{
    /// <summary>
    /// Vorschau der gelesenen Daten. Für Empfänger, Mandatsreferenzen, Kategorien, offene Posten,
    /// Depotbestände und -umsätze und Auslandsüberweisungen ist sie die letzte Seite vor dem
    /// Ergebnis ("Übernehmen") und schreibt die Daten; Umsätze und Zahlungen übernimmt die
    /// Optionsseite.
    /// </summary>
    public partial class Vorschau : MibelixWizardPage
    {
        #region init
        public Vorschau()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hands the page's grd element to callers that need to reach the page layout.
        /// </summary>
        public Grid GetGrid()
        {
            return grd;
        }

        public override bool OnLoad()
        {
            // Rebuilds the grid from the current Global data before the page is used, and always
            // reports success so loading never stops here.
            ShowPreview();
            return true;
        }

        public override bool Plausi()
        {
            // For these two kinds nothing is written here. Every other kind is written with
            // bFragen true, so the depot import can ask about existing holdings. The method
            // returns true even when writing failed; the outcome is left in Global.gResult and
            // Global.gsInfo instead.
            if (Global.gImport == Global.eImport.Umsätze || Global.gImport == Global.eImport.Zahlung) return true;
            Write(true);
            return true;
        }
        #endregion

        #region Vorschau
        /// <summary>Füllt die Tabelle mit den gelesenen Daten der aktuellen Importart.</summary>
        public void ShowPreview()
        {
            // Each case projects the records into anonymous objects, so the grid receives only the
            // listed properties, some renamed (Name from Name1, Verwendungszweck from the VWZ
            // text). ToList makes the grid bind to a finished list rather than to a deferred
            // query.
            System.Collections.IEnumerable rows = null;
            switch (Global.gImport)
            {
                case Global.eImport.Empfänger:
                    rows = Global.gEmpf.Select(e => new { Name = e.Name1, e.IBAN, e.BIC, e.Betrag, Verwendungszweck = e.VWZ.AsString, e.Mandatsref }).ToList();
                    break;
                case Global.eImport.Mandat:
                    rows = Global.gMandat.Select(m => new { Name = m.Name1, m.IBAN, m.Mandatsref, Datum = m.DtOfSgntr, m.Sequenz }).ToList();
                    break;
                case Global.eImport.Kategorien:
                    rows = Global.gKategorie.Select(k => new { Kategorie = k.Name, k.Einnahme }).ToList();
                    break;
                case Global.eImport.OPOS:
                    rows = Global.gOPOS.Select(o => new { o.Name, o.BelegNr, o.Betrag, o.Faellig, Verwendungszweck = o.VWZ.AsString }).ToList();
                    break;
                case Global.eImport.Depot:
                // Both depot kinds read into Global.gDepot, so they share one preview showing the
                // holding fields; Art and OrderNr are not shown.
                case Global.eImport.DepotUms:
                    rows = Global.gDepot.Select(d => new { d.WPName, d.WKN, d.ISIN, d.Anzahl, d.Kurs, d.Währung, d.Datum }).ToList();
                    break;
                case Global.eImport.Zahlung:
                    List<MibelixAuftrag> l = new List<MibelixAuftrag>();
                    // Global.gAuftraege holds several lists of orders. A null outer collection or
                    // null inner lists are skipped, and the rest are flattened into one list, so
                    // lists of 3 and 2 orders give 5 rows.
                    if (Global.gAuftraege != null) foreach (List<MibelixAuftrag> la in Global.gAuftraege) if (la != null) l.AddRange(la);
                    // An order without a Betrag object shows an empty amount instead of failing.
                    rows = l.Select(a => new { Name = a.Empfaenger, Betrag = a.Betrag != null ? a.Betrag.Wert : "", a.Verwendungszweck, a.AusfDatum }).ToList();
                    break;
                default:
                    // Every kind not listed above, Ausland included, lands here and shows the
                    // turnovers in Global.gUms, with the booking date converted from HBCI form to
                    // a display string.
                    rows = Global.gUms.Select(u => new { Datum = MibelixProcs.ConvHbci2DateString(u.Buchungsdatum), Betrag = u.Betrag.Wert, Name = u.Name.AsString, Verwendungszweck = u.VWZ.AsString }).ToList();
                    break;
            }
            grdVorschau.ItemsSource = rows;
            lblInfo.Text = Global.sImportZahlInfo;
        }
        #endregion

        #region Schreiben
        /// <summary>
        /// Schreibt Empfänger, Mandatsreferenzen, Kategorien, offene Posten (als geplante Zahlungen),
        /// Depotbestände, Depotumsätze (ins Orderbuch), die Auslandsüberweisung (als Auftrag) und
        /// durchgereichte XML-Zahlungsdateien (als Sammelauftrag); das
        /// Ergebnis steht in Global.gsInfo. bFragen: im Assistenten (beim Depot wird gefragt, ob die
        /// vorhandenen Bestände gelöscht werden), sonst gespeicherter Import ohne Dialog.
        /// </summary>
        public void Write(bool bFragen = false)
        {
            try
            {
                // iAnz holds the number of rows the chosen writer reports; at the end it alone
                // decides Global.gResult.
                int iAnz = 0;
                switch (Global.gImport)
                {
                    case Global.eImport.Empfänger:
                        iAnz = WriteEmpfaenger();
                        Global.gsInfo = iAnz.ToString() + " Empfänger wurden übernommen.";
                        break;
                    case Global.eImport.Mandat:
                        iAnz = WriteMandate();
                        Global.gsInfo = iAnz.ToString() + " Mandatsreferenzen wurden übernommen.";
                        break;
                    case Global.eImport.Kategorien:
                        MibelixKategorie kat = new MibelixKategorie();
                        foreach (MibelixKategorieDaten k in Global.gKategorie) kat.Add(k);
                        // The count reported is whatever WriteToDB returns for the collected
                        // categories, not the number of items added.
                        iAnz = kat.WriteToDB(Global.gDB);
                        Global.gsInfo = iAnz.ToString() + " Kategorien wurden übernommen.";
                        break;
                    case Global.eImport.OPOS:
                        // The target account comes from the account page object k. OPOS, Depot and
                        // DepotUms writers return 0 when it yields no positive ID, which makes the
                        // result 0.
                        iAnz = WriteOPOS(Global.gfrmImport.k.GetKontoID("", ""));
                        Global.gsInfo = iAnz.ToString() + " offene Posten wurden in die geplanten Zahlungen übernommen.";
                        break;
                    case Global.eImport.Depot:
                        // Without a dialog iOption stays 1, so the existing holdings are kept.
                        // Only option 0 chosen in frmDepot makes WriteDepot delete the account's
                        // holdings first.
                        int iOption = 1;
                        if (bFragen)
                        {
                            frmDepot frm = new frmDepot { Owner = Global.gfrmImport, Label = "Wie sollen die Depotbestände übernommen werden?" };
                            // Cancelling returns before the shared result line below, so the
                            // message and Global.gResult are set here directly.
                            if (frm.ShowDialog() != true)
                            {
                                Global.gsInfo = "Es wurden keine Depotbestände übernommen.";
                                Global.gResult = 0;
                                return;
                            }
                            iOption = frm.Option;
                        }
                        iAnz = WriteDepot(Global.gfrmImport.k.GetKontoID("", ""), iOption == 0);
                        Global.gsInfo = iAnz.ToString() + " Depotbestände wurden übernommen.";
                        break;
                    case Global.eImport.DepotUms:
                        iAnz = WriteDepotUms(Global.gfrmImport.k.GetKontoID("", ""));
                        Global.gsInfo = iAnz.ToString() + " Depotumsätze wurden in das Orderbuch übernommen.";
                        break;
                    case Global.eImport.Zahlung:
                        // Without pass-through this returns without touching Global.gsInfo or
                        // Global.gResult.
                        if (!Global.gOptions.XMLPassThrough) return;
                        iAnz = WriteXMLDurch();
                        Global.gsInfo = iAnz.ToString() + " XML-Dateien wurden unverändert als Sammelaufträge in die Auftragsliste übernommen.";
                        break;
                    case Global.eImport.Ausland:
                        iAnz = WriteAusland();
                        Global.gsInfo = iAnz > 0 ? "Die Auslandsüberweisung wurde in die Auftragsliste übernommen."
                                                 : "Die Auslandsüberweisung konnte keinem Konto zugeordnet werden.";
                        break;
                    default:
                        // Kinds without a writer, turnovers among them, leave the Global message
                        // and result as they were.
                        return;
                }
                // Any positive count means success, e.g. 3 recipients give 1 and 0 holdings give
                // 0.
                Global.gResult = iAnz > 0 ? 1 : 0;
            }
            catch (Exception e)
            {
                // An exception from any writer or from the dialog is reported here as the message,
                // with result 0.
                Global.gsInfo = "Beim Übernehmen ist ein Fehler aufgetreten: " + e.Message;
                Global.gResult = 0;
            }
        }

        /// <summary>Neue Empfänger (gleicher Name und gleiches Konto werden übersprungen).</summary>
        private int WriteEmpfaenger()
        {
            int iAnz = 0;
            // Keys of existing recipients in the form name, tab, account number. Because the same
            // set also receives every new key, duplicates inside the imported data are skipped as
            // well.
            HashSet<string> vorhanden = new HashSet<string>();
            using (RecordSet rsAlt = new RecordSet("Select * from Empfänger", Global.gDB))
            {
                rsAlt.MoveFirst();
                while (!rsAlt.EOF)
                {
                    vorhanden.Add(rsAlt.GetValue("Name") + "\t" + rsAlt.GetValue("KontoNummer"));
                    rsAlt.MoveNext();
                }
            }
            // This selection serves only as a cursor to append new recipient rows.
            RecordSet rs = new RecordSet("Select * from Empfänger where ID = 0", Global.gDB);
            // newID starts at the value GetMax returns and rises by one for each row added.
            int newID = Global.GetMax("ID", "Empfänger", true);
            foreach (Empfaenger e in Global.gEmpf)
            {
                // A second name line is joined with a tab, the same form that is stored in Name
                // and used in the duplicate key.
                string sName = string.IsNullOrEmpty(e.Name2) ? e.Name1 : e.Name1 + "\t" + e.Name2;
                // HashSet.Add returns false for a key already present, so a second "Meier" with
                // the same IBAN is skipped. Records with an empty name are never written.
                if (string.IsNullOrEmpty(sName) || !vorhanden.Add(sName + "\t" + e.IBAN)) continue;
                rs.AddNew();
                rs.SetLong("ID", newID++);
                rs.SetLong("Typ", e.Typ);
                rs.SetValue("Name", sName);
                rs.SetValue("KontoNummer", e.IBAN ?? "");
                rs.SetValue("Bankleitzahl", e.BIC ?? "");
                rs.SetLong("BankLand", 280);
                rs.SetValue("BankName", e.Bankname ?? "");
                rs.SetValue("BankOrt", e.Bankort ?? "");
                rs.SetValue("Betrag", string.IsNullOrEmpty(e.Betrag) ? "" : MibelixProcs.FormatBetrag(e.Betrag));
                rs.SetValue("VWZ", e.VWZ.AsString);
                // Stored as reference, tab, HBCI date, tab, sequence; an empty reference leaves
                // the column empty.
                rs.SetValue("MandatsRef", string.IsNullOrEmpty(e.Mandatsref) ? "" : e.Mandatsref + "\t" + MibelixProcs.ConvDateString2Hbci(e.DtOfSgntr) + "\t" + (e.Sequenz ?? ""));
                rs.SetValue("Strasse", e.Strasse ?? "");
                rs.SetValue("Ort", e.Ort ?? "");
                rs.SetValue("Datum", MibelixProcs.TodayHbci());
                iAnz++;
            }
            // All added rows are committed by one Update; with no new row it is skipped, and the
            // record set is closed in either case.
            if (iAnz > 0) rs.Update();
            rs.Close();
            return iAnz;
        }

        /// <summary>Mandat (Referenz\tDatum yyyyMMdd\tSequenz, wie das Zahlungsformular es liest) bei vorhandenen Empfängern gleichen Namens (und gleicher IBAN, falls angegeben).</summary>
        private int WriteMandate()
        {
            int iAnz = 0;
            // Walks every stored recipient and updates matches in place, so one imported mandate
            // can be applied to several recipients.
            using (RecordSet rs = new RecordSet("Select * from Empfänger", Global.gDB))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    // Only the text before the first tab, i.e. the first name line, is compared,
                    // trimmed, so "Meier\tKarl" is matched as "Meier".
                    string sName = rs.GetValue("Name").Split('\t')[0].Trim();
                    // The first mandate wins whose name equals, ignoring case. IBANs are compared
                    // with spaces removed, and a mandate without an IBAN matches by name alone.
                    Mandat m = Global.gMandat.FirstOrDefault(x => string.Equals((x.Name1 ?? "").Trim(), sName, StringComparison.OrdinalIgnoreCase)
                        && (string.IsNullOrEmpty(x.IBAN) || x.IBAN.Replace(" ", "") == rs.GetValue("KontoNummer").Replace(" ", "")));
                    if (m != null && !string.IsNullOrEmpty(m.Mandatsref))
                    {
                        rs.SetValue("MandatsRef", m.Mandatsref + "\t" + MibelixProcs.ConvDateString2Hbci(m.DtOfSgntr) + "\t" + (m.Sequenz ?? ""));
                        // Each changed recipient is saved right away, because the cursor moves on
                        // to the next row.
                        rs.Update();
                        iAnz++;
                    }
                    rs.MoveNext();
                }
            }
            return iAnz;
        }

        /// <summary>
        /// Offene Posten als geplante Zahlungen (Tabelle Bestand, wie pagePlanung sie anlegt):
        /// Forderungen als Zahlungseingang (Typ 32), negative Beträge als Zahlung (Typ 40), fällig
        /// am Fälligkeitsdatum, Abgleich über Betrag und Name.
        /// </summary>
        private int WriteOPOS(int iKontoID)
        {
            // Without an account nothing is written and 0 is returned.
            if (iKontoID <= 0) return 0;
            int iAnz = 0;
            RecordSet rs = new RecordSet("Select * from Bestand where ID = 0", Global.gDB);
            int newID = Global.GetMax("ID", "Bestand", true);
            foreach (OPOS o in Global.gOPOS)
            {
                double dBetrag = MibelixProcs.BetragWert(o.Betrag);
                // The due date is used, falling back to the record date, and is normalized by
                // HbciDatum.
                string sTermin = HbciDatum(string.IsNullOrEmpty(o.Faellig) ? o.Datum : o.Faellig);
                rs.AddNew();
                rs.SetLong("ID", newID++);
                // Only a negative amount becomes a planned outgoing payment, e.g. -12.50; zero and
                // positive amounts become planned incoming payments.
                rs.SetLong("Typ", dBetrag < 0 ? BanCoKonstanten.BE_TYP_PLAN_AUS : BanCoKonstanten.BE_TYP_PLAN_EIN);
                rs.SetLong("KontoID", iKontoID);
                rs.SetValue("Name", o.Name);
                rs.SetValue("Betrag", MibelixProcs.FormatBetrag(o.Betrag));
                rs.SetValue("Währung", string.IsNullOrEmpty(o.Währung) ? "EUR" : o.Währung);
                rs.SetValue("Vwz", o.VWZ.AsString);
                rs.SetValue("Notiz", string.IsNullOrEmpty(o.BelegNr) ? "" : "Beleg " + o.BelegNr);
                rs.SetLong("Kategorie", 0);
                rs.SetValue("TextSchl", "");
                rs.SetValue("Abgleich", ":BET_GEN:NAM:");
                rs.SetLong("Turnus", 0);
                rs.SetValue("ZeitEinheit", "");
                // Erstmals and AusfDatum both get the same due date, so each open item becomes a
                // single planned entry.
                rs.SetValue("Erstmals", sTermin);
                rs.SetValue("AusfDatum", sTermin);
                rs.SetLong("AbgleichTage", 0);
                rs.SetLong("AbgleichKonto", 0);
                iAnz++;
            }
            if (iAnz > 0) rs.Update();
            rs.Close();
            return iAnz;
        }

        /// <summary>
        /// Depotbestände in die Tabelle Depot des Depotkontos (Spalten wie die Depotseiten sie
        /// lesen); bLoeschen: vorhandene Bestände des Kontos vorher löschen (frmDepot).
        /// </summary>
        private int WriteDepot(int iKontoID, bool bLoeschen)
        {
            if (iKontoID <= 0) return 0;
            // Deletion runs before any insert and even when Global.gDepot is empty, which then
            // leaves the account without holdings and returns 0.
            if (bLoeschen) Global.gDB.Execute("DELETE FROM Depot WHERE KontoID = @p0", iKontoID);
            int iAnz = 0;
            RecordSet rs = new RecordSet("Select * from Depot where ID = 0", Global.gDB);
            int newID = Global.GetMax("ID", "Depot", true);
            foreach (Depot d in Global.gDepot)
            {
                rs.AddNew();
                rs.SetLong("ID", newID++);
                rs.SetLong("Typ", 0);
                rs.SetLong("Nr", 1);
                rs.SetLong("KontoID", iKontoID);
                rs.SetValue("wpName", d.WPName);
                rs.SetValue("wkn", d.WKN);
                rs.SetValue("isin", d.ISIN);
                rs.SetValue("Anzahl", d.Anzahl);
                rs.SetValue("kurspreis", d.Kurs);
                rs.SetValue("Kaufpreis", d.KaufKurs);
                // The purchase date is normalized with HbciDatum, while KursDatum is stored as
                // read.
                rs.SetValue("Kaufdatum", HbciDatum(d.KaufDatum));
                rs.SetValue("KursDatum", d.Datum);
                rs.SetValue("KursZeit", d.Uhrzeit);
                rs.SetValue("KursBoerse", d.Boerse);
                // Holdings quoted in "%" store "%" as their currency, while KursWaehrung keeps the
                // currency from the file.
                rs.SetValue("Waehrung", d.Einheit == "%" ? "%" : d.Währung);
                rs.SetValue("KursWaehrung", d.Währung);
                rs.SetValue("Saldo", d.Saldo);
                iAnz++;
            }
            if (iAnz > 0) rs.Update();
            rs.Close();
            return iAnz;
        }

        /// <summary>Depotumsätze als ausgeführte Orders (Status 6) in das Orderbuch (Tabelle DepotOrder).</summary>
        private int WriteDepotUms(int iKontoID)
        {
            if (iKontoID <= 0) return 0;
            int iAnz = 0;
            RecordSet rs = new RecordSet("Select * from DepotOrder where ID = 0", Global.gDB);
            int newID = Global.GetMax("ID", "DepotOrder", true);
            foreach (Depot d in Global.gDepot)
            {
                rs.AddNew();
                rs.SetLong("ID", newID++);
                rs.SetLong("KontoID", iKontoID);
                rs.SetValue("Datum", d.Datum);
                rs.SetValue("Zeit", d.Uhrzeit);
                rs.SetValue("Menge", d.Anzahl);
                rs.SetValue("Einheit", d.Einheit);
                // An entry counts as a purchase unless Art contains "verkauf" in any case.
                // "Verkauf" gives false, and a null or empty Art gives true.
                rs.SetBool("Kauf", (d.Art ?? "").IndexOf("verkauf", StringComparison.OrdinalIgnoreCase) < 0);
                rs.SetValue("wpName", d.WPName);
                rs.SetValue("wkn", d.WKN);
                rs.SetValue("isin", d.ISIN);
                // The transaction price goes into Kaufpreis for sales as well as purchases.
                rs.SetValue("Kaufpreis", d.Kurs);
                rs.SetValue("Waehrung", d.Währung);
                rs.SetValue("Boerse", d.Boerse);
                rs.SetValue("Ordernummer", d.OrderNr);
                rs.SetLong("status", Mibelix.Banco.Exe.clsDepot.DEPOT_STATUS_AUSGEFUEHRT);
                iAnz++;
            }
            if (iAnz > 0) rs.Update();
            rs.Close();
            return iAnz;
        }

        /// <summary>
        /// Die Auslandsüberweisung als offener Auftrag wie aus dem Zahlungsformular (045
        /// clsGVs.AuslandAuftragErstellen): DTAZV als HKAUB, XML als HKAUP, der Auftrag im Memo.
        /// Das Konto kommt von der Kontoseite (automatisch aus IBAN/BIC des Auftraggebers).
        /// </summary>
        private int WriteAusland()
        {
            MibelixDTAZVDaten d = Global.gDTAZVData;
            if (d == null) return 0;
            // The account is looked up by the ordering party's BIC and IBAN, with null passed as
            // an empty string. No match means nothing is written and 0 is returned.
            int iKontoID = Global.gfrmImport.k.GetKontoID(d.Konto.BIC ?? "", d.Konto.IBAN ?? "");
            if (iKontoID <= 0) return 0;
            // The import format decides both the Kennung and which generator produces the Memo
            // text.
            bool bXML = Global.gFormat == Global.eFormat.XML;
            RecordSet rs = new RecordSet("Select * from Aufträge where ID = 0", Global.gDB);
            rs.AddNew();
            // Only one row is added, so the GetMax value is used directly as its ID.
            rs.SetLong("ID", Global.GetMax("ID", "Aufträge", true));
            rs.SetValue("Kennung", bXML ? "HKAUP" : "HKAUB");
            rs.SetLong("Typ", BanCoKonstanten.AUFT_TYP_OFFEN);       // offener Auftrag, sendebereit
            rs.SetLong("Status", 0);
            rs.SetLong("KontoID", iKontoID);
            rs.SetValue("Memo", bXML ? new MibelixHKAUP(d).GenerateXML() : new MibelixDTAZV(d).DTAZV);
            rs.SetValue("Betrag", d.Betrag.Wert);
            rs.SetValue("Währung", d.Betrag.Waehrung);
            rs.SetValue("Name", d.Empfaenger.Name);
            rs.SetValue("BankLand", "");
            rs.SetValue("EmpfBLZ", d.GegenKonto.BIC);
            rs.SetValue("EmpfKonto", d.GegenKonto.IBAN);
            // The purpose lines are joined with tabs and trimmed.
            rs.SetValue("Vwz", d.VWZ.GetAll('\t').Trim());
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());
            rs.Update();
            rs.Close();
            return 1;
        }

        /// <summary>
        /// XML durchreichen: jede Datei unverändert als Sammelauftrag zum direkten Senden (Aufträge
        /// mit SendDirekt, wie 034 clsSammel.SammelSepaSendDirekt ihn liest: das XML im Memo, das
        /// pain-Format in AuftragsID, die Anzahl in Turnus).
        /// </summary>
        private int WriteXMLDurch()
        {
            int iAnz = 0;
            RecordSet rs = new RecordSet("Select * from Aufträge where ID = 0", Global.gDB);
            int newID = Global.GetMax("ID", "Aufträge", true);
            // mFiles holds file paths separated by '§'. Empty entries and files that no longer
            // exist are skipped and not counted.
            foreach (string sFile in Global.gfrmImport.d.mFiles.Split('§'))
            {
                if (sFile == "" || !File.Exists(sFile)) continue;
                string sXML = File.ReadAllText(sFile);
                MibelixSepa sepa = new MibelixSepa();
                sepa.Parse(sXML, false);
                // A file whose parsed list at index 1 has entries is sent as a collective direct
                // debit: HKBME when cbTyp on the options page has index 1, otherwise HKDME. Any
                // other file is sent as a collective credit transfer, HKCCM, using list 0.
                bool bLast = sepa.Auftraege[1].Count > 0;
                List<MibelixAuftrag> lst = sepa.Auftraege[bLast ? 1 : 0];
                // Files without any order are skipped and not counted.
                if (lst.Count == 0) continue;
                rs.AddNew();
                rs.SetLong("ID", newID++);
                // The account is taken from the first order's BIC and IBAN.
                rs.SetLong("KontoID", Global.gfrmImport.k.GetKontoID(lst[0].Konto.BIC ?? "", lst[0].Konto.IBAN ?? ""));
                rs.SetValue("Kennung", bLast ? (Global.gfrmImport.o.cbTyp.SelectedIndex == 1 ? "HKBME" : "HKDME") : "HKCCM");
                rs.SetLong("SendDirekt", 1);
                rs.SetLong("Typ", BanCoKonstanten.AUFT_TYP_OFFEN);   // offener Auftrag, sendebereit
                rs.SetLong("Status", 0);
                rs.SetValue("Memo", sXML);
                // Picks the first pain identifier from the text, e.g. "pain.001.001.03"; without a
                // match an empty string is stored.
                rs.SetValue("AuftragsID", Regex.Match(sXML, @"pain\.\d{3}\.\d{3}\.\d{2}").Value);
                rs.SetValue("Name", Path.GetFileName(sFile));
                // The order amounts are summed as numbers and formatted again, so 10.00 and 5.50
                // give 15.50; the currency is always EUR.
                rs.SetValue("Betrag", MibelixProcs.Betrag2String(lst.Sum(a => MibelixProcs.BetragWert(a.Betrag.Wert))));
                rs.SetValue("Währung", "EUR");
                rs.SetLong("Turnus", lst.Count);
                rs.SetValue("Datum", MibelixProcs.TodayHbci());
                rs.SetValue("Zeit", MibelixProcs.NowHbci());
                iAnz++;
            }
            if (iAnz > 0) rs.Update();
            rs.Close();
            return iAnz;
        }

        /// <summary>Datum der Datei als HBCI-Datum ("yyyyMMdd" bleibt, "tt.mm.jjjj" wird umgewandelt).</summary>
        private static string HbciDatum(string sDatum)
        {
            // Null or empty input yields an empty string.
            if (string.IsNullOrEmpty(sDatum)) return "";
            sDatum = sDatum.Trim();
            // Exactly eight digits are taken as already in HBCI form and kept. Any other text,
            // such as a dotted date, is converted by ConvDateString2Hbci.
            return (sDatum.Length == 8 && sDatum.All(char.IsDigit)) ? sDatum : MibelixProcs.ConvDateString2Hbci(sDatum);
        }
        #endregion
    }
}
