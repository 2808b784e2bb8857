/*
 * Fills an empty banking database with a complete demo data set: bank access rows, several account
 * types, two years of generated bookings, scheduled and standing orders, collective orders,
 * payees, payments, invoices, evaluations and contract rows. ErzeugeDemoDaten is the only public
 * entry point. It opens one transaction, keeps three record sets open for scheduled orders,
 * accounts and bookings, and calls the private builders in a fixed order, passing running ID
 * counters by ref so the rows of different builders link up by ID. Most builders open, fill,
 * update and close their own record set, while the three shared sets are written just before the
 * commit. Recipient data parsed into a clsDemoEmpf list supplies names, account details and
 * amounts to many builders, and Umsätze also rewrites scheduling fields on those list items.
 */
using System;
using System.Linq;
using System.Windows;

using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Hbci;

namespace Mibelix.Banco.Exe.DemoDaten
{
    /// <summary>
    /// Stateless except for KontoName; every builder receives the IDs and record sets it needs as
    /// parameters, so the call order in ErzeugeDemoDaten is the only thing that ties them together.
    /// </summary>
    static class DemoDaten
    {
        /// <summary>
        /// Read by GiroKonto as the display name of the giro account row; it is the only static
        /// member here that is not a constant.
        /// </summary>
        static string KontoName = "Girokonto";

        /// <summary>
        /// KontoNr is also reused as the RefNr of collective orders and as the SicherheitsDatei
        /// value of the chip-card access row, so changing it changes those rows too.
        /// </summary>
        private const string KontoNr = "12345678";
        /// <summary>
        /// BLZ is written as the bank code of all three HBCI access rows and as BLZ_Konto of the
        /// giro, bauspar, depot and invoice accounts.
        /// </summary>
        private const string BLZ = "10020030";
        private const string IBAN = "DE71600100700088776655";
        private const string BIC = "PBNKDEFFXXX";

        /// <summary>
        /// BankName names the first access row and also fills KundenID of the offline account.
        /// </summary>
        private const string BankName = "Test-Bank";
        /// <summary>
        /// Besides being a value, the text of Benutzer is passed to SetValue as a field name in
        /// BankDaten, and it fills KundenID of the bauspar, depot and invoice accounts.
        /// </summary>
        private const string Benutzer = "Benutzerkennung";
        private const string Benutzer2 = "Benutzerk_2";
        /// <summary>
        /// KundenID goes to the first access row and the giro account; KundenID2 goes to access
        /// rows two and three.
        /// </summary>
        private const string KundenID = "Kunden-ID 1";
        private const string KundenID2 = "Kunden-ID 2";

        /// <summary>
        /// Currency code written next to amounts throughout the builders, and as KontoWährung of
        /// the accounts.
        /// </summary>
        private const string Währung = "EUR";
        /// <summary>
        /// Communication addresses: IPAdresse for the first access row, IPAdresse2 for rows two and
        /// three, URL_EBICS for the fourth.
        /// </summary>
        private const string IPAdresse = "pintan.testbank.example/pintan";
        private const string IPAdresse2 = "hbci.zweitebank.example";
        private const string URL_EBICS = "https://ebics.multivia-suite.de/ebicsweb/ebicsweb";
        /// <summary>
        /// Holder name of the offline, bauspar, depot and invoice accounts; the giro account uses
        /// its own tab-separated two-part name instead.
        /// </summary>
        private const string KontoInhaber = "Mibelix Mustermann";
        /// <summary>
        /// Both creditor IDs are stored together in one Daten row by GläubigerID, and GID_2 is also
        /// set on the first collective debit in Sammel. Bestand writes the same text as GID_1 as a
        /// literal in its memos, so editing this constant does not change those rows.
        /// </summary>
        private const string GID_1 = "DE98ZZZ09999999999";
        private const string GID_2 = "DE47ZZZ00000023373";
        /// <summary>
        /// Length of the generated booking history: Umsätze starts this many months before today
        /// and walks UMS_MONATE + 1 calendar months, so 24 gives 25 months ending with the current
        /// one.
        /// </summary>
        private const int UMS_MONATE = 24;

        /// <summary>
        /// Builds the whole demo database inside one transaction. The steps share running ID
        /// counters, so the order of the calls below decides which IDs each table gets. Any
        /// exception ends up in the catch below, which rolls back an open transaction and shows a message. CommitTrans is reached
        /// only when every step has succeeded.
        /// </summary>
        public static void ErzeugeDemoDaten()
        {
            // Holds what BeginTrans returned, so the catch rolls back only a transaction that was
            // actually opened. It is reset right after CommitTrans, so an exception while closing
            // the progress window cannot roll back committed data.
            bool TransOffen = false;
            try
            {
                // BankID stays 1 for the whole run because BankDaten takes it by value; every
                // account that stores a BankID gets 1.
                int BankID = 1;
                // KontoID advances only inside the account builders: giro gets 1, the two depots 2
                // and 3, the offline account 4, bauspar 5, invoice account 6. Every builder called
                // before GiroKonto therefore writes rows for account 1.
                int KontoID = 1;
                // UmsID and ZusID run across both Umsätze calls and BausparUms, so booking IDs and
                // split IDs stay unique in their tables.
                int UmsID = 0;
                int ZusID = 0;
                // SammelID is shared by Sammel (IDs 1 to 3) and SammelBestand (IDs 4 and 5);
                // ZahlID is shared by Empfänger, MultiPay and FaelligeRechnung in that order.
                int SammelID = 0;
                int ZahlID = 0;
                int DatenID = 0;
                // The 2000 is overwritten by the out parameter of the first Umsätze call before it
                // is ever read.
                double KontoSaldo = 2000;

                // The third Show argument and the Text and Progress updates only drive the window;
                // no builder reads them.
                MibelixProgress prog = new MibelixProgress();
                prog.Show("Demo-Daten erzeugen", "", true);
                prog.Text = "DemoDaten erzeugen";

                prog.Text = "DemoDaten.xml parsen";
                // The list is parsed before BeginTrans, so a parse failure reaches the catch with
                // TransOffen still false and nothing is rolled back. Every builder that takes
                // EmpfList relies on this list being filled first.
                clsDemoEmpf EmpfList = new clsDemoEmpf();
                EmpfList.Parse();

                TransOffen = User.Db.BeginTrans();

                prog.Text = "Datenbank öffnen";
                // These three sets stay open across many builders, which add rows to them. Their
                // Update calls come only at the end, so the rows reach the database just before
                // the commit. rsDepot reads the Bestand table of scheduled orders, not the Depot
                // holdings table.
                RecordSet rsDepot = new RecordSet("SELECT * FROM Bestand", User.Db);
                RecordSet rsKonto = new RecordSet("SELECT * FROM Konten", User.Db);
                RecordSet rsUmsaetze = new RecordSet("SELECT * FROM Umsätze", User.Db);

                prog.Text = "Bankdaten";
                // BankDaten has its own catch that shows a message and returns, so a failure there
                // does not stop this run and does not roll back the transaction.
                BankDaten(BankID);

                prog.Text = "Umsätze erzeugen";
                prog.Progress = 10;
                // Generates the giro history for account 1. The closing balance returned in
                // KontoSaldo is not touched again until GiroKonto stores it.
                Umsätze(KontoID, ref UmsID, ref ZusID, rsUmsaetze, EmpfList, out KontoSaldo);

                prog.Text = "Kontoauszüge erzeugen";
                // From here to GiroKonto, rows are written for KontoID 1 before the account row
                // itself is added; within the open transaction they are linked only by that ID.
                Kontoauszuege(KontoID);
                
                prog.Text = "Aufträge erzeugen";
                // Aufträge refers to SammelID 1, 2 and 3, which Sammel creates a few steps later
                // in the same transaction.
                Aufträge(KontoID, EmpfList);

                prog.Text = "Terminaufträge erzeugen";
                prog.Progress = 20;
                // Bestand adds rows 1 to 11 to rsDepot; BestandOfflineKonto later adds 12 to 15 to
                // the same set.
                Bestand(KontoID, rsDepot, EmpfList);
                prog.Text = "Offene Umsätze erzeugen";
                // UmsaetzeUngebucht uses IDs 6, 7, 9 and 10 and UmsaetzeOffen uses 2 to 4 in the
                // same OffeneUmsätze table, so the two calls do not collide.
                UmsaetzeUngebucht(KontoID, EmpfList);
                UmsaetzeOffen(KontoID, EmpfList);

                prog.Text = "Sammelaufträge erzeugen";
                Sammel(KontoID, ref SammelID, EmpfList);
                SammelBestand(KontoID, ref SammelID);

                prog.Text = "Zahlungsverkehr erzeugen";
                Zahlungsverkehr(KontoID);
                
                prog.Progress = 40;
                prog.Text = "Gruppen erzeugen";
                Gruppen();

                // DatenID continues from the value FindLastID returns for Daten. The next six IDs
                // then go to three evaluations, the KIM message, the creditor IDs and the
                // exemption orders, in that order. If the lookup returns 10, for example, they get
                // 11 to 16, even though the evaluations are written to the Auswertungen table.
                DatenID = clsDb.FindLastID("Daten");

                prog.Text = "Auswertungen erzeugen";
                SaveDemoAuswertung(KontoID, ref DatenID);
                prog.Text = "KIM erzeugen";
                KIM(BankID, ref DatenID);

                prog.Text = "Girokonto anlegen";
                // Creates account 1 and leaves KontoID at 2; the balance passed in is the one from
                // the first Umsätze call.
                GiroKonto(ref KontoID, BankID, KontoSaldo, rsKonto);

                prog.Text = "Empfänger erzeugen";
                // Empfänger starts ZahlID at 1 and MultiPay continues from where it stops.
                Empfänger(ref ZahlID, EmpfList);
                MultiPay(ref ZahlID);

                prog.Text = "Depot-Konto erzeugen";
                // Creates the online depot as account 2 and the offline depot as account 3,
                // leaving KontoID at 4.
                DepotKonto(ref KontoID, BankID, rsKonto);

                prog.Progress = 60;
                prog.Text = "Offline-Konto: Umsätze erzeugen";
                // Second history for account 4. UmsID and ZusID continue from the first run, and
                // KontoSaldo now receives a new random start balance plus this run's bookings.
                Umsätze(KontoID, ref UmsID, ref ZusID, rsUmsaetze, EmpfList, out KontoSaldo);
                BestandOfflineKonto(KontoID, rsDepot, EmpfList);
                // The offline account row takes ID 4, the same ID the bookings and scheduled
                // orders above were written for, and KontoID moves to 5.
                OfflineKonto(ref KontoID, KontoSaldo, rsKonto);

                prog.Text = "Bauspar-Konto anlegen";
                // Bauspar bookings go into the shared rsUmsaetze after the offline bookings, and
                // the account becomes ID 5.
                BausparKonto(ref KontoID, BankID, ref UmsID, rsKonto, rsUmsaetze);

                prog.Text = "Rechnungs-Konto anlegen";
                // RechnungsKonto does not advance KontoID, so FaelligeRechnung receives 6, the ID
                // of the invoice account just added.
                RechnungsKonto(ref KontoID, rsKonto);
                FaelligeRechnung(KontoID, ref ZahlID);

                prog.Progress = 80;
                prog.Text = "Gläubiger-ID anlegen";
                GläubigerID(ref DatenID);
                prog.Text = "Freistellaufträge anlegen";
                Freistell(ref DatenID);

                prog.Text = "Verträge anlegen";
                Vertraege();

                prog.Progress = 90;
                prog.Text = "Datenbank aktualisieren";
                // The shared sets are written only now. If any Update throws, control goes to the
                // catch while TransOffen is still true, so everything written so far is rolled
                // back.
                rsDepot.Update();
                rsDepot.Close();
                rsKonto.Update();
                rsKonto.Close();
                rsUmsaetze.Update();
                rsUmsaetze.Close();
                User.Db.CommitTrans();
                TransOffen = false;
                prog.Progress = 100;
                prog.Text = "Demo-Daten erfolgreich erzeugt:";
                ((Window)prog).Close();
                prog = null;
            }
            catch (Exception ex)
            {
                // An open transaction is rolled back, then the message text is shown. The progress
                // window stays open.
                if (TransOffen)
                    User.Db.RollbackTrans();
                // Only ex.Message is shown here, while BankDaten's own handler shows the full
                // exception text.
                MessageBox.Show("Fehler beim Erzeugen der Demo-Daten: \n" + ex.Message, "Demo-Daten");
            }
        }

        /// <summary>
        /// Writes four access rows with IDs BankID to BankID + 3, e.g. 1 to 4 for the call above.
        /// Because BankID is a value parameter, these increments do not reach the caller.
        /// </summary>
        private static void BankDaten(int BankID)
        {
            try
            {
                RecordSet rsBankdaten = new RecordSet("SELECT * FROM BankDaten", User.Db);

                // First row: PIN/TAN access. TANVerfErlaubt is a colon-separated list, and
                // FreistellBetrag is stored as text with a comma as decimal separator.
                rsBankdaten.AddNew();
                rsBankdaten.SetLong("ID", BankID);
                rsBankdaten.SetValue(Benutzer, Benutzer);
                rsBankdaten.SetValue("Bankleitzahl", BLZ);
                rsBankdaten.SetValue("BankName", BankName);
                rsBankdaten.SetValue("Kommunikationsadresse", IPAdresse);
                rsBankdaten.SetValue("KundenID", KundenID);
                rsBankdaten.SetValue("MediumName", "Zugang mit HBCI-PIN/TAN");
                // The same business transaction list is stored on the three HBCI rows, joined by
                // '+'.
                rsBankdaten.SetValue("GVs", "HKSAL+HKKAZ+HKUEB+HKDAB+HKDAE+HKDAN+HKTUE+HKTUB+HKTUL+HKTUA+HKLAS+HKSLA+HKSUB+HKAOM");
                rsBankdaten.SetLong("Sicherheitsmedium", (int)enumHBCIMedium.HBCI_MEDIUM__FILE); //0 = Chipkarte, 1=Datei, 2 = PIN-TAN
                rsBankdaten.SetLong("HBCIVersion", 300);
                rsBankdaten.SetLong("SicherheitsModus", (int)enumSicModi.Sm_PinTan_220);
                rsBankdaten.SetValue("SicherheitsDatei", "");
                rsBankdaten.SetValue("PIN", "");
                rsBankdaten.SetValue("TANVerfahren", "900");
                rsBankdaten.SetValue("TANVerfErlaubt", "900:901:910:911:921:922:923");
                rsBankdaten.SetValue("FreistellBetrag", "400,00");

                // Second row: file-based access with a key file path and no TAN settings.
                BankID++;
                rsBankdaten.AddNew();
                rsBankdaten.SetLong("ID", BankID);
                rsBankdaten.SetValue(Benutzer, Benutzer2);
                rsBankdaten.SetValue("Bankleitzahl", BLZ);
                rsBankdaten.SetValue("BankName", "Zweite Bank");
                rsBankdaten.SetValue("Kommunikationsadresse", IPAdresse2);
                rsBankdaten.SetValue("KundenID", KundenID2);
                rsBankdaten.SetValue("MediumName", "Zugang mit HBCI-Datei");
                rsBankdaten.SetValue("GVs", "HKSAL+HKKAZ+HKUEB+HKDAB+HKDAE+HKDAN+HKTUE+HKTUB+HKTUL+HKTUA+HKLAS+HKSLA+HKSUB+HKAOM");
                rsBankdaten.SetLong("Sicherheitsmedium", (int)enumHBCIMedium.HBCI_MEDIUM__FILE);
                rsBankdaten.SetLong("HBCIVersion", 300);
                rsBankdaten.SetLong("SicherheitsModus", (int)enumSicModi.Sm_Rdh);
                rsBankdaten.SetValue("SicherheitsDatei", "\\demo_daten_rsa.key");
                rsBankdaten.SetValue("PIN", "");
                rsBankdaten.SetValue("TANVerfahren", "");
                rsBankdaten.SetValue("TANVerfErlaubt", "");
                rsBankdaten.SetValue("FreistellBetrag", "250,00");

                // Third row: chip-card access with the same user and customer ID as the second
                // row; its SicherheitsDatei holds KontoNr.
                BankID++;
                rsBankdaten.AddNew();
                rsBankdaten.SetLong("ID", BankID);
                rsBankdaten.SetValue(Benutzer, Benutzer2);
                rsBankdaten.SetValue("Bankleitzahl", BLZ);
                rsBankdaten.SetValue("BankName", "Zweite Bank");
                rsBankdaten.SetValue("Kommunikationsadresse", IPAdresse2);
                rsBankdaten.SetValue("KundenID", KundenID2);
                rsBankdaten.SetValue("MediumName", "Zugang mit HBCI-Chipkarte");
                rsBankdaten.SetValue("GVs", "HKSAL+HKKAZ+HKUEB+HKDAB+HKDAE+HKDAN+HKTUE+HKTUB+HKTUL+HKTUA+HKLAS+HKSLA+HKSUB+HKAOM");
                rsBankdaten.SetLong("Sicherheitsmedium", (int)enumHBCIMedium.HBCI_MEDIUM__CHIPCARD);
                rsBankdaten.SetLong("HBCIVersion", 300);
                rsBankdaten.SetLong("SicherheitsModus", (int)enumSicModi.Sm_HBCI_Chipkarte);
                rsBankdaten.SetValue("SicherheitsDatei", KontoNr);
                rsBankdaten.SetValue("PIN", "");
                rsBankdaten.SetValue("TANVerfahren", "");
                rsBankdaten.SetValue("TANVerfErlaubt", "");
                rsBankdaten.SetValue("FreistellBetrag", "250,00");

                // Fourth row: EBICS access with an empty GV list and no FreistellBetrag.
                BankID++;
                rsBankdaten.AddNew();
                rsBankdaten.SetLong("ID", BankID);
                rsBankdaten.SetValue(Benutzer, "EBICS-Kennung");
                rsBankdaten.SetValue("Bankleitzahl", "FIDUCIA1");
                rsBankdaten.SetValue("BankName", "EBICS Testzugang");
                rsBankdaten.SetValue("Kommunikationsadresse", URL_EBICS);
                rsBankdaten.SetValue("KundenID", "EBICS-ID");
                rsBankdaten.SetValue("MediumName", "EBICS Testzugang");
                rsBankdaten.SetValue("GVs", "");
                rsBankdaten.SetLong("Sicherheitsmedium", (int)enumHBCIMedium.HBCI_MEDIUM__FILE);
                rsBankdaten.SetLong("HBCIVersion", 300);
                rsBankdaten.SetLong("SicherheitsModus", (int)enumSicModi.Sm_EBICS); 
                rsBankdaten.SetValue("SicherheitsDatei", "e:\\ebics.ses");
                rsBankdaten.SetValue("PIN", "");
                rsBankdaten.SetValue("TANVerfahren", "");
                rsBankdaten.SetValue("TANVerfErlaubt", "");

                // One Update writes all four AddNew rows at once, so a failure here loses all of
                // them; the catch below then only reports it.
                rsBankdaten.Update();
                rsBankdaten.Close();
            }
            catch (Exception ex)
            {
                // Concatenating ex converts it with ToString, which includes type, message and
                // stack trace. The exception is not rethrown, so the caller carries on.
                MessageBox.Show("Fehler beim Anlegen der Bank-Daten:" + System.Environment.NewLine + ex, "Demo-Daten");
            }
        }

        /// <summary>
        /// Adds the giro account row. ID and Nr both get KontoID, and the balance is stored twice:
        /// Saldo gets Saldo + 100 and SaldoUms the booking closing balance, e.g. 1350.25 gives
        /// "Saldo" for 1450.25 and "SaldoUms" for 1350.25, both formatted by Betrag2String.
        /// </summary>
        private static void GiroKonto(ref int KontoID, int BankID, double Saldo, RecordSet rs)
        {
            int i;

            // With the bound 2 the body runs once, for i = 1, so one row is added and KontoID
            // advances by one.
            for (i = 1; i < 2; i++)
            {
                rs.AddNew();
                rs.SetLong("ID", KontoID);
                rs.SetLong("Nr", KontoID);
                rs.SetLong("KontoTyp", (int)enumKontoTyp.KtoTyp__Giro);
                rs.SetLong("Abruf", 3); //Umsaetze=1, Auszüge=2, Fremde Banken=4
                rs.SetValue("Icon", "Volksbank");
                rs.SetValue("KontoNummer", KontoNr);
                rs.SetValue("BLZ_Konto", BLZ);
                rs.SetValue("UnterKonto", "");
                rs.SetLong("BankID", BankID);
                // The tab separates two name parts within one field.
                rs.SetValue("Name", "Mibelix Mustermann\tName 2");
                rs.SetValue("KontoWährung", Währung);
                rs.SetValue("KundenID", KundenID);
                rs.SetValue("IBAN", IBAN);
                rs.SetValue("BIC", BIC);
                rs.SetValue("Kontoproduktbezeichnung", "Online-Konto");
                rs.SetValue("Saldo", MibelixProcs.Betrag2String(Saldo + 100));
                rs.SetValue("SaldoUms", MibelixProcs.Betrag2String(Saldo));
                rs.SetValue("SaldoDatum", MibelixProcs.TodayHbci());
                rs.SetValue("SaldoZeit", MibelixProcs.NowHbci());
                rs.SetValue("UmsStand", MibelixProcs.TodayHbci());
                // Long '+'-joined GV list; with NurErlaubteGVs set to true the account is marked
                // to use only these.
                rs.SetValue("GVs", "HKAOM+HKAUB+HKAUP+DKBAZ+HKBMB+HKBME+HKCAZ+HKCCM+HKCCS+HKCMB+HKCME+HKCML+HKCSB+HKCSE+HKCUB+HKCDB+HKCDE+HKCDL+HKDAB+HKDAE+HKDAL+HKDAN+HKDBS+HKDDB+HKDDB+HKDDE+HKDDL+HKDDN+HKDMB+HKDMC+HKDME+HKDSE+HKEKA+HKEKP+HKIPM+HKIPZ+HKKAU+HKKAZ+HKKDM+HKLSW+HKPAE+HKPPD+HKPSP+HKSAL+HKSLA+HKSLE+HKSSP+HKSTP+HKSUB+HKTLA+HKTLF+HKTSE+HKTSY+HKTSP+HKTUE+HKTUB+HKTUL+HKTUA+HKUEB+HKUMB+DKZDF+DKZDL");
                rs.SetValue("EbicsOrders", "");
                rs.SetValue("EbicsOrders", "AUB+BKA+C53+CCT+IPZ+STA");
                rs.SetBool("NurErlaubteGVs", true);
                // With i = 1 the account gets KontoName unchanged.
                if (i == 1)
                    rs.SetValue("KontoName", KontoName);
                else
                    rs.SetValue("KontoName", KontoName + i.ToString());
                // KontoMin and KontoMax are stored as comma-decimal text.
                rs.SetValue("KontoMin", "1000,00");
                rs.SetValue("KontoMax", "4000,00");
                rs.SetValue("DAStand", MibelixProcs.NowHbci());
                rs.SetValue("TUStand", MibelixProcs.NowHbci());
                rs.SetValue("AnlageGrenze", "");
                // Medien is a tab-separated list, and BenutzerMedien holds one entry followed by a
                // tab.
                rs.SetValue("Medien", "1\t2\t3");
                rs.SetValue("BenutzerMedien", "DemoDaten:2\t");
                // Advanced inside the loop so each added row consumes one ID and the caller's
                // counter points past it.
                KontoID++;
            }
        }

        /// <summary>
        /// Adds the offline account with the balance from the second Umsätze run. No BankID is set,
        /// account and bank number stay empty, and KundenID carries the BankName constant. KontoID
        /// is advanced for the next account.
        /// </summary>
        private static void OfflineKonto(ref int KontoID, double Saldo, RecordSet rs)
        {
            rs.AddNew();
            rs.SetLong("ID", KontoID);
            rs.SetLong("Nr", KontoID);
            rs.SetLong("KontoTyp", (int)enumKontoTyp.KtoTyp__OffLine);
            rs.SetValue("Icon", "Postbank");
            rs.SetLong("OnlineKonto", (int) enumOnlineTyp.OnT_OffLine);
            rs.SetValue("KontoNummer", "");
            rs.SetValue("BLZ_Konto", "");
            rs.SetValue("UnterKonto", "");
            rs.SetValue("Name", KontoInhaber);
            rs.SetValue("KontoWährung", Währung);
            rs.SetValue("KundenID", BankName);
            rs.SetValue("Kontoproduktbezeichnung", "Offline-Konto");
            rs.SetValue("Saldo", MibelixProcs.Betrag2String(Saldo));
            rs.SetValue("SaldoDatum", MibelixProcs.TodayHbci());
            rs.SetValue("SaldoZeit", MibelixProcs.NowHbci());
            rs.SetValue("UmsStand", MibelixProcs.TodayHbci());
            rs.SetValue("GVs", "");
            rs.SetValue("KontoName", "Offline-Konto");
            rs.SetValue("KontoMin", "1000,00");
            rs.SetValue("KontoMax", "4000,00");
            rs.SetValue("AnlageGrenze", "");
            KontoID++;
        }

        /// <summary>
        /// Writes the bauspar bookings first through BausparUms, using the same KontoID, then the
        /// account row. The balance is the fixed text "800,00" rather than a sum of those bookings.
        /// </summary>
        private static void BausparKonto(ref int KontoID, int BankID, ref int UmsID, RecordSet rs, RecordSet rsUms)
        {
            BausparUms(KontoID, ref UmsID, rsUms);

            rs.AddNew();
            rs.SetLong("ID", KontoID);
            rs.SetLong("Nr", KontoID);
            rs.SetLong("KontoTyp", (int)enumKontoTyp.KtoTyp__Bauspar);
            rs.SetLong("BankID", BankID);
            rs.SetLong("OnlineKonto", (int)enumOnlineTyp.OnT_OffLine);
            rs.SetValue("Icon", "SchwäbHall");
            rs.SetLong("Abruf", 1); //Umsaetze=1, Auszüge=2, Fremde Banken=4
            rs.SetValue("KontoNummer", "5678900001");
            rs.SetValue("BLZ_Konto", BLZ);
            rs.SetValue("UnterKonto", "");
            rs.SetValue("Name", KontoInhaber);
            rs.SetValue("KontoWährung", Währung);
            rs.SetValue("KundenID", Benutzer);
            rs.SetValue("Kontoproduktbezeichnung", "Bauspar-Konto");
            rs.SetValue("Saldo", "800,00");
            rs.SetValue("SaldoDatum", MibelixProcs.TodayHbci());
            rs.SetValue("SaldoZeit", MibelixProcs.NowHbci());
            rs.SetValue("UmsStand", MibelixProcs.TodayHbci());
            rs.SetValue("GVs", "DKBKD+DKBKU+DKBUM");
            rs.SetValue("KontoName", "Bauspar-Konto");
            rs.SetValue("KontoMin", "1000,00");
            rs.SetValue("KontoMax", "4000,00");
            rs.SetValue("AnlageGrenze", "");
            rs.SetBool("NurErlaubteGVs", true);
            // KontoInfos is one record of '~'-separated fields closed by a tab.
            rs.SetValue("KontoInfos", "1~NameVertragsinhaber_1~Tarifname_1~Bausparsumme_1~Kontosumme_1~Kontostand_1~N~J\t");
            // Advancing here gives the invoice account the next ID.
            KontoID++;
        }
        /// <summary>
        /// Adds the online and the offline depot. The local ID counter is passed by ref to both
        /// Depot calls, so holdings get IDs 1 to 3 and 4 to 6. Each account's balance is the sum of
        /// its own holdings, and only the first gets an order book.
        /// </summary>
        private static void DepotKonto(ref int KontoID, int BankID, RecordSet rs)
        {
            double KontoSaldo;
            int ID = 0;

            // Depot must run before the row is written because it supplies KontoSaldo through its
            // out parameter.
            Depot(KontoID, ref ID, out KontoSaldo);
            DepotOrderBuch(KontoID);

            rs.AddNew();
            rs.SetLong("ID", KontoID);
            rs.SetLong("Nr", KontoID);
            rs.SetLong("OnlineKonto", (int)enumOnlineTyp.OnT_Online);
            rs.SetLong("KontoTyp", (int)enumKontoTyp.KtoTyp__Depot);
            rs.SetLong("Abruf", 16);
            rs.SetLong("BankID", BankID);
            rs.SetValue("Name", KontoInhaber);
            rs.SetValue("Icon", "Sparkasse");
            rs.SetValue("KontoNummer", "1234567810");
            rs.SetValue("BLZ_Konto", BLZ);
            rs.SetValue("UnterKonto", "");
            rs.SetValue("KontoWährung", Währung);
            rs.SetValue("KundenID", Benutzer);
            rs.SetValue("Kontoproduktbezeichnung", "Wertpapierdepot");
            rs.SetValue("Saldo", MibelixProcs.Betrag2String(KontoSaldo));
            rs.SetValue("SaldoDatum", MibelixProcs.TodayHbci());
            rs.SetValue("SaldoZeit", MibelixProcs.NowHbci());
            rs.SetValue("UmsStand", MibelixProcs.TodayHbci());
            rs.SetValue("GVs", "HKOAN+HKWPD+HKWPO+HKWPK+HKWPS+WKWPR+HKWSO");
            rs.SetBool("NurErlaubteGVs", true);
            rs.SetValue("KontoName", "Wertpapierdepot");
            rs.SetValue("KontoMin", "");
            rs.SetValue("KontoMax", "");
            rs.SetValue("AnlageGrenze", "");
            // The offline depot that follows takes the next KontoID.
            KontoID++;

            //Offline
            Depot(KontoID, ref ID, out KontoSaldo);
            rs.AddNew();
            rs.SetLong("ID", KontoID);
            rs.SetLong("Nr", KontoID);
            rs.SetLong("OnlineKonto", (int)enumOnlineTyp.OnT_Online);
            rs.SetLong("KontoTyp", (int)enumKontoTyp.KtoTyp__DepotOffline);
            rs.SetValue("Icon", "Commerzbank");
            // BankID 0 leaves the offline depot without a link to any access row.
            rs.SetLong("BankID", 0);
            rs.SetValue("Name", KontoInhaber);
            rs.SetValue("KontoNummer", "");
            rs.SetValue("BLZ_Konto", "");
            rs.SetValue("UnterKonto", "");
            rs.SetValue("KontoWährung", Währung);
            rs.SetValue("KundenID", "Depot-Bank");
            rs.SetValue("Kontoproduktbezeichnung", "Offline-Wertpapierdepot");
            rs.SetValue("Saldo", MibelixProcs.Betrag2String(KontoSaldo));
            rs.SetValue("SaldoDatum", MibelixProcs.TodayHbci());
            rs.SetValue("SaldoZeit", MibelixProcs.NowHbci());
            rs.SetValue("UmsStand", MibelixProcs.TodayHbci());
            rs.SetValue("GVs", "");
            rs.SetValue("KontoName", "Offline-Depot");
            rs.SetValue("KontoMin", "");
            rs.SetValue("KontoMax", "");
            rs.SetValue("AnlageGrenze", "");
            KontoID++;
        }

        /// <summary>
        /// Writes count, price and position value to the current holding row and returns the value
        /// so Depot can add it up. Example: 100 at 30.0 gives "Saldo" for 3000 and a return of
        /// 3000.
        /// </summary>
        private static double SetDepotBestand(RecordSet rs, int Anzahl, double Kurs)
        {
            rs.SetLong("Anzahl", Anzahl);
            rs.SetValue("Kurspreis", MibelixProcs.Betrag2String(Kurs));
            double KontoSaldo = Anzahl * Kurs;
            rs.SetValue("Saldo", MibelixProcs.Betrag2String(KontoSaldo));
            return KontoSaldo;
        }

        /// <summary>
        /// Adds the invoice account with a fixed balance and no bank access link. KontoID is
        /// deliberately not advanced, so the caller passes this same ID to FaelligeRechnung.
        /// </summary>
        private static void RechnungsKonto(ref int KontoID, RecordSet rs)
        {
            rs.AddNew();
            rs.SetLong("ID", KontoID);
            rs.SetLong("Nr", KontoID);
            rs.SetLong("KontoTyp", (int)enumKontoTyp.KtoTyp__Rechnung);
            rs.SetLong("BankID", 0);
            rs.SetLong("OnlineKonto", (int)enumOnlineTyp.OnT_OffLine);
            rs.SetValue("Icon", "Deutsche Bank");
            rs.SetLong("Abruf", 0); //Umsaetze=1, Auszüge=2, Fremde Banken=4
            rs.SetValue("KontoNummer", "12345");
            rs.SetValue("BLZ_Konto", BLZ);
            rs.SetValue("UnterKonto", "");
            rs.SetValue("Name", KontoInhaber);
            rs.SetValue("KontoWährung", Währung);
            rs.SetValue("KundenID", Benutzer);
            rs.SetValue("Kontoproduktbezeichnung", "Rechnungskonto");
            rs.SetValue("Saldo", "200,00");
            rs.SetValue("SaldoDatum", MibelixProcs.TodayHbci());
            rs.SetValue("SaldoZeit", MibelixProcs.NowHbci());
            rs.SetValue("UmsStand", MibelixProcs.TodayHbci());
            rs.SetValue("GVs", "");
            rs.SetValue("KontoName", "Rechnungs-Konto");
            rs.SetValue("KontoMin", "");
            rs.SetValue("KontoMax", "");
            rs.SetValue("AnlageGrenze", "");
            rs.SetBool("NurErlaubteGVs", true);
        }

        /// <summary>
        /// Adds scheduled orders with IDs 1 to 11 to the Bestand set, one per list entry Daten[1]
        /// to Daten[11]. The branch on i picks the order type: 1 transfer, 2 and 3 collective
        /// debit, 4 a further collective type, 5 and 6 single scheduled orders, 7 and 8 standing
        /// orders, 9 SEPA debit, 10 SEPA scheduled transfer, 11 debit with variable timing.
        /// </summary>
        private static void Bestand(int KontoID, RecordSet rs, clsDemoEmpf empfList)
        {
            double Betr;
            DateTime tmpDateTime;
            
            for (int i = 1; i <= 11; i++)
            {
                clsDemoEmpfDaten empfItem = empfList.Daten[i];
                rs.AddNew();
                rs.SetLong("ID", i);
                // The list amount is parsed from text. Branches that call Math.Abs make it
                // positive, while rows 5 to 8 and 10 keep the sign from the list.
                Betr = MibelixProcs.BetragWert(empfItem.Betrag);
                rs.SetValue("Kennung", "");
                rs.SetValue("EmpfKonto", empfItem.IBAN);
                rs.SetValue("EmpfBLZ", empfItem.BIC);
                // Turnus defaults to 1 for every row; only rows 4 and 9 set it to 0.
                rs.SetLong("Turnus", 1);
                if (i == 1)
                {
                    rs.SetLong("Typ", (int)enumFinanzAuftrag.Ft_Übweisung);
                    rs.SetValue("AusfDatum", MibelixProcs.ConvDate2Hbci(System.DateTime.Today.AddDays(2)));
                    // Order IDs are i * 123 or i * 1234 as text, e.g. "123" for row 1 and "3702"
                    // for row 3.
                    rs.SetValue("AuftragsID", (i * 123).ToString());
                    Betr = Math.Abs(Betr);
                }
                else if (i < 4)
                {
                    rs.SetLong("Typ", (int)enumFinanzAuftrag.Ft_SepaSammellastschrift);
                    // Rows 2 and 3 get a held-back status; no other row in this method sets
                    // Status.
                    rs.SetLong("Status", (int)enumAuftragStatus.AS_PinTanZurückgestellt);
                    rs.SetValue("Kennung", "");
                    // Counted back one month from today. AusfTag takes that date's day, so on the
                    // 31st of a month that follows a 30-day month, AddMonths gives the 30th and
                    // AusfTag becomes 30.
                    tmpDateTime = System.DateTime.Today.AddMonths(-1);
                    rs.SetValue("AusfDatum", MibelixProcs.TodayHbci());
                    rs.SetValue("Erstmals", MibelixProcs.ConvDate2Hbci(tmpDateTime));
                    rs.SetValue("AuftragsID", (i * 1234).ToString());
                    rs.SetLong("Turnus", 1);
                    rs.SetLong("AusfTag", tmpDateTime.Day);
                    rs.SetValue("Letztmals", "");
                    // Row 2 gets no booking date and row 3 today's, so both cases appear in the
                    // demo.
                    if (i==2)
                        rs.SetValue("Buchungsdatum", "");
                    else
                        rs.SetValue("Buchungsdatum", MibelixProcs.TodayHbci());
                    Betr = Math.Abs(Betr);
                }
                else if (i < 5)
                {
                    rs.SetLong("Typ", (int)enumFinanzAuftrag.Ft_SepaSammelLastBLZKtoNeu);
                    rs.SetValue("Kennung", "");
                    rs.SetValue("AusfDatum", MibelixProcs.ConvDate2Hbci(System.DateTime.Today.AddDays(4)));
                    rs.SetValue("AuftragsID", (i * 123).ToString());
                    Betr = Math.Abs(Betr);
                    // Row 4 is a one-off order, unlike the other collective rows.
                    rs.SetLong("Turnus", 0);

                }
                else if (i < 7)
                {
                    rs.SetLong("Typ", (int)enumFinanzAuftrag.Ft_EinzelTermin);
                    rs.SetValue("Kennung", "");
                    rs.SetValue("AusfDatum", MibelixProcs.ConvDate2Hbci(System.DateTime.Today.AddDays(4)));
                    rs.SetValue("AuftragsID", (i * 123).ToString());
                }
                else if (i < 9)
                {
                    rs.SetLong("Typ", (int)enumFinanzAuftrag.Ft_SepaEinzelDauer);
                    rs.SetValue("Kennung", "");
                    rs.SetValue("AusfDatum", MibelixProcs.ConvDate2Hbci(System.DateTime.Today.AddDays(4)));
                    rs.SetValue("AuftragsID", (i * 123).ToString());
                    // Standing orders start four days from today, and AusfTag 1 sets the first of
                    // the month as their execution day.
                    rs.SetValue("Erstmals", MibelixProcs.ConvDate2Hbci(System.DateTime.Today.AddDays(4)));
                    rs.SetLong("AusfTag", 1);
                }
                else if (i == 9)
                {
                    rs.SetLong("Typ", (int)enumFinanzAuftrag.Ft_SepaLastschrift);
                    // Row 9 carries an explicit transaction code in Kennung, while rows 1 to 8
                    // leave it empty.
                    rs.SetValue("Kennung", "HKDSE");
                    rs.SetValue("AusfDatum", MibelixProcs.TodayHbci());
                    rs.SetValue("Erstmals", MibelixProcs.TodayHbci());
                    rs.SetValue("AuftragsID", (i * 1234).ToString());
                    Betr = Math.Abs(Betr);
                    rs.SetLong("Turnus", 0);
                    rs.SetValue("Memo", "DE98ZZZ09999999999\tMandat-1"); //Gläubiger-ID + Mandat
                }
                else if (i == 10)
                {
                    rs.SetLong("Typ", (int)enumFinanzAuftrag.Ft_SepaTerminUeberw);
                    rs.SetValue("Kennung", "");
                    rs.SetValue("AusfDatum", MibelixProcs.TodayHbci());
                    rs.SetValue("Erstmals", MibelixProcs.TodayHbci());
                    rs.SetValue("AuftragsID", (i * 1234).ToString());
                }
                else if (i == 11)
                {
                    rs.SetLong("Typ", (int)enumFinanzAuftrag.Ft_SepaLastVariableZeit);
                    rs.SetValue("Kennung", "HKDDE");
                    rs.SetValue("AusfDatum", MibelixProcs.TodayHbci());
                    rs.SetValue("Erstmals", MibelixProcs.TodayHbci());
                    rs.SetValue("AuftragsID", (i * 1234).ToString());
                    Betr = Math.Abs(Betr);
                    rs.SetLong("Turnus", 1);
                    rs.SetValue("Memo", "DE98ZZZ09999999999\tMandat-1"); //Gläubiger-ID + Mandat
                    rs.SetLong("AusfTag", 1);
                    rs.SetValue("Letztmals", "");
                }
                // These fields run for every row after the branch, so Letztmals is always empty
                // and ZeitEinheit is always "M", whatever the branch set.
                rs.SetValue("Letztmals", "");
                rs.SetValue("ZeitEinheit", "M");
                rs.SetLong("KontoID", KontoID);
                rs.SetValue("Name", empfItem.Name);
                // Betr is written back through Betrag2String, so rows whose branch skipped
                // Math.Abs keep a negative amount.
                rs.SetValue("Betrag", MibelixProcs.Betrag2String(Betr));
                rs.SetValue("Währung", Währung);
                rs.SetValue("TextSchl", "52");
                rs.SetValue("Vwz", empfItem.Vwz);
            }
        }

        /// <summary>
        /// Adds scheduled orders 12 to 15 for the offline account into the same Bestand set, so
        /// they continue Bestand's IDs 1 to 11 without overlap. Row 12 is a data-medium debit due
        /// in 30 days, 13 a single scheduled order, 14 a standing order. Row 15 matches no branch
        /// and keeps only the shared fields, Turnus 1 and the list amount with its sign.
        /// </summary>
        private static void BestandOfflineKonto(int KontoID, RecordSet rs, clsDemoEmpf empfList)
        {
            double Betr;
            DateTime tmpDateTime;
            
            for (int i = 12; i <= 15; i++)
            {
                clsDemoEmpfDaten empfItem = empfList.Daten[i];
                rs.AddNew();
                rs.SetLong("ID", i);
                Betr = MibelixProcs.BetragWert(empfItem.Betrag);
                rs.SetValue("Kennung", "");
                rs.SetValue("EmpfKonto", empfItem.IBAN);
                rs.SetValue("EmpfBLZ", empfItem.BIC);
                rs.SetLong("Turnus", 1);
                if (i == 11)
                {
                    rs.SetLong("Typ", (int)enumFinanzAuftrag.Ft_Übweisung);
                    rs.SetValue("AusfDatum", MibelixProcs.ConvDate2Hbci(System.DateTime.Today.AddDays(2)));
                    rs.SetValue("AuftragsID", (i * 123).ToString());
                    Betr = Math.Abs(Betr);
                }
                else if (i == 12)
                {
                    rs.SetLong("Typ", (int)enumFinanzAuftrag.Ft_LastDatenträger);
                    // Row 12 is the only one here with a Status, marked ready for data exchange.
                    rs.SetLong("Status", (int)enumAuftragStatus.AS_DatenaustauschBereit);
                    rs.SetValue("Kennung", "");
                    // Start and execution date are both 30 days ahead, and AusfTag repeats that
                    // date's day.
                    tmpDateTime = System.DateTime.Today.AddDays(30);
                    rs.SetValue("AusfDatum", MibelixProcs.ConvDate2Hbci(tmpDateTime));
                    rs.SetValue("Erstmals", MibelixProcs.ConvDate2Hbci(tmpDateTime));
                    rs.SetValue("AuftragsID", (i * 1234).ToString());
                    rs.SetLong("Turnus", 1);
                    rs.SetLong("AusfTag", tmpDateTime.Day);
                    rs.SetValue("Letztmals", "");
                    Betr = Math.Abs(Betr);
                }
                else if (i == 13)
                {
                    rs.SetLong("Typ", (int)enumFinanzAuftrag.Ft_EinzelTermin);
                    rs.SetValue("Kennung", "");
                    rs.SetValue("AusfDatum", MibelixProcs.ConvDate2Hbci(System.DateTime.Today.AddDays(4)));
                    rs.SetValue("AuftragsID", (i * 123).ToString());
                }
                else if (i == 14)
                {
                    rs.SetLong("Typ", (int)enumFinanzAuftrag.Ft_SepaEinzelDauer);
                    rs.SetValue("Kennung", "");
                    rs.SetValue("AusfDatum", MibelixProcs.ConvDate2Hbci(System.DateTime.Today.AddDays(4)));
                    rs.SetValue("AuftragsID", (i * 123).ToString());
                    rs.SetValue("Erstmals", MibelixProcs.ConvDate2Hbci(System.DateTime.Today.AddDays(4)));
                    rs.SetLong("AusfTag", 1);
                }
                rs.SetValue("Letztmals", "");
                rs.SetValue("ZeitEinheit", "M");
                rs.SetLong("KontoID", KontoID);
                rs.SetValue("Name", empfItem.Name);
                rs.SetValue("Betrag", MibelixProcs.Betrag2String(Betr));
                rs.SetValue("Währung", Währung);
                rs.SetValue("TextSchl", "52");
                rs.SetValue("Vwz", empfItem.Vwz);
            }
        }


        /// <summary>
        /// Generates the booking history of one account month by month, walking the recipient list
        /// each month and booking every entry that is due. Each booking updates a running balance
        /// that starts at a random value, and the final balance comes back through Saldo. Besides
        /// the booking rows in rs, the seventh list entry gets three split rows in UmsZusatz
        /// whenever it is booked.
        /// </summary>
        private static void Umsätze(int KontoID, ref int UmsID, ref int ZusID, RecordSet rs, clsDemoEmpf EmpfList, out double Saldo)
        {
            DateTime dt;
            long MonthCount;
            double erg;
            bool IsGo;
            int UDay, UMonat, UJahr, iMonat, TDay, TMonat, TJahr;
            string nt, FileID;

            // T* hold today's year, month and day, and U* the year and month UMS_MONATE months
            // back. Example: in month 6 of year Y, UJahr = Y - 2 and UMonat = 6.
            DateTime tmpNow = DateTime.Now;
            TJahr = tmpNow.Year;
            tmpNow = DateTime.Now;
            tmpNow = tmpNow.AddMonths(-UMS_MONATE);
            UJahr = tmpNow.Year;
            tmpNow = DateTime.Now;
            TMonat = tmpNow.Month;
            tmpNow = DateTime.Now;
            TDay = tmpNow.Day;
            tmpNow = DateTime.Now;
            tmpNow = tmpNow.AddMonths(-UMS_MONATE);
            UMonat = tmpNow.Month;
            // iMonat is the running statement number written to AuszugNummer; it keeps rising
            // across all bookings of this call.
            iMonat = 1;
            RecordSet rs2;
            double dVar;

            // Clears each entry's next due month so a second call schedules again from its own
            // start month. Turnus is not reset, so entries switched from 0 to 1 by an earlier call
            // stay monthly.
            foreach (clsDemoEmpfDaten fItem in EmpfList.Daten)
            {
                fItem.NextMonat = 0;
                fItem.NextJahr = 0;
            }

            // Start balance is a whole number from 1200 to 1399, since Next(200) returns 0 to 199.
            Random ran = new Random();
            Saldo = ran.Next(200) + 1200;

            // Split rows go to a set opened for this call alone; it is written and closed at the
            // end of the method.
            rs2 = new RecordSet("SELECT * FROM UmsZusatz", User.Db);
            // One more than UMS_MONATE so the loop also covers the current month.
            MonthCount = UMS_MONATE + 1;
            do
            {
                // Each month starts on day 1. The day moves forward only when an entry books, so
                // entries later in the list get later dates.
                UDay = 1;
                int maxGV = 0;
                foreach (clsDemoEmpfDaten gItem in EmpfList.Daten)
                {
                    // maxGV is the 1-based position of the entry in the list; it feeds BuchungsID,
                    // the SEPA reference fields and the split selection below.
                    maxGV++;

                    dt = new DateTime(UJahr, UMonat, UDay);
                    // Stops this month's walk once the booking date would lie after today; only
                    // the current month can hit this.
                    if (dt > DateTime.Today) break;
                    IsGo = false;
                    // First sighting of a recurring entry: start from its own month and step by
                    // Turnus until the due month reaches the start month, then wrap into the next
                    // year once. Example: Monat 3, Turnus 3, start month 5 gives 3, 6, so it is
                    // due in month 6. Monat 11, Turnus 3, start month 12 gives 14, which wraps to
                    // month 2 of the next year.
                    if ((gItem.NextMonat == 0) && (gItem.Turnus > 0))
                    {
                        gItem.NextMonat = gItem.Monat;
                        gItem.NextJahr = UJahr;
                        while (gItem.NextMonat < UMonat) gItem.NextMonat = gItem.NextMonat + gItem.Turnus;
                        if (gItem.NextMonat > 12)
                        {
                            gItem.NextJahr = gItem.NextJahr + 1;
                            gItem.NextMonat = gItem.NextMonat - 12;
                        }
                    }
                    else if ((gItem.NextMonat == 0) && (gItem.Turnus == 0))
                    {
                        gItem.NextMonat = UMonat;
                        gItem.NextJahr = UJahr;
                        gItem.Turnus = 1;
                    }
                    // An entry books only when both its due month and due year match the month
                    // being generated.
                    if (gItem.NextMonat == UMonat && gItem.NextJahr == UJahr) IsGo = true;
                    if (IsGo)
                    {
                        // Schedules the next due date before writing the row, wrapping past month
                        // 12 into the next year, e.g. month 11 with Turnus 3 moves to month 2 of
                        // the following year.
                        gItem.NextMonat = gItem.NextMonat + gItem.Turnus;
                        if (gItem.NextMonat > 12)
                        {
                            gItem.NextJahr = gItem.NextJahr + 1;
                            gItem.NextMonat = gItem.NextMonat - 12;
                        }
                        rs.AddNew();
                        // Pre-increment, so IDs continue seamlessly from whatever the caller's
                        // counter held.
                        UmsID++;
                        rs.SetLong("ID", UmsID);
                        rs.SetLong("KontoID", KontoID);
                        rs.SetLong("Status", (int)enumFbType.FB_Umsatz);
                        rs.SetLong("LeseStatus", 1);
                        rs.SetValue("KontoWährung", Währung);
                        rs.SetValue("KontoNummer", gItem.IBAN);
                        rs.SetValue("BLZ_Konto", gItem.BIC);
                        rs.SetValue("Name", gItem.Name);

                        //get Var
                        erg = MibelixProcs.BetragWert(gItem.Betrag);
                        if (gItem.Var > 0)
                        {
                            dVar = gItem.Var / 100.0;
                            double rest = erg - Math.Truncate(erg);
                            erg = erg * (1 + dVar - (ran.NextDouble() * dVar * 2));
                            erg = Math.Truncate(erg) + rest;
                        }

                        rs.SetValue("Betrag", MibelixProcs.Betrag2String(erg));
                        // Only positive amounts are marked as income; zero and negative ones leave
                        // Einnahme unset.
                        if (erg > 0)
                            rs.SetLong("Einnahme", (int)enumEinnahme.Einnahme__Ja);
                        rs.SetValue("Währung", Währung);
                        rs.SetValue("Vwz", gItem.Vwz);
                        // All three dates use the same HBCI string. BuchungsID appends the list
                        // position padded to four digits, e.g. entry 7 gets the suffix "0007".
                        nt = MibelixProcs.ConvDate2Hbci(dt);
                        rs.SetValue("Buchungsdatum", nt);
                        rs.SetValue("AuswDatum", nt);
                        rs.SetValue("WertstellungsDatum", nt);
                        FileID = nt + maxGV.ToString().PadLeft(4, '0');
                        rs.SetValue("BuchungsID", FileID);
                        rs.SetValue("GVCode", gItem.GVCode);
                        // Entries with GV code "005" become direct debits and get flag bit 0;
                        // every other code is labelled a transfer.
                        if (gItem.GVCode == "005")
                        {
                            rs.SetValue("Buchungstext", "Lastschrift");
                            rs.SetLong("Flags", (long)enumFlags.Flags__Bit0);
                        }
                        else
                        {
                            rs.SetValue("Buchungstext", "Ueberweisung");
                        }
                        rs.SetValue("Primanota", "1234");
                        rs.SetValue("Referenz", "5678");
                        rs.SetValue("BankReferenz", "");
                        rs.SetValue("BuchungsSchlüssel", "");

                        // NextDouble() * 1.5 truncates to 0 or 1, so the statement number rises in
                        // about one booking out of three and wraps from 13 back to 1.
                        iMonat += (int)(ran.NextDouble() * 1.5);
                        if (iMonat > 12)
                            iMonat = 1;
                        rs.SetLong("AuszugNummer", iMonat);
                        rs.SetLong("SeitenNummer", 1);
                        rs.SetLong("Kategorie", gItem.Kategorie);
                        // An uncategorised entry keeps category 0 when its amount is positive and
                        // is marked ambiguous when negative.
                        if (gItem.Kategorie == 0)
                        {
                            if (erg < 0)
                                rs.SetLong("Kategorie", (int)enumKategorie.Kategorie_Uneindeutig);
                        }
                        // Balance before and after are chained, so each booking's SaldoNach equals
                        // the next booking's SaldoVor. Example: 1300.00 and a booking of -89.40
                        // give 1300,00 before and 1210,60 after.
                        rs.SetValue("SaldoVor", MibelixProcs.Betrag2String(Saldo));
                        Saldo += erg;
                        rs.SetValue("SaldoNach", MibelixProcs.Betrag2String(Saldo));

                        //SEPA:
                        rs.SetValue("EndToEndId", "Referenz_ID " + maxGV.ToString());
                        rs.SetValue("MandatsRef", "Mand_Referenz " + maxGV.ToString());
                        rs.SetValue("GläubigerID", "GIDXXZZ99" + maxGV.ToString());


                        // Only the seventh entry of each month is marked as edited and split into
                        // three parts in UmsZusatz, linked by the same BuchungsID.
                        if (maxGV == 7)
                        {
                            rs.SetLong("EditStatus", (int)enumUmsEditStatus.Ums_geaendert);
                            SplitBuchung(KontoID, FileID, erg, nt, rs2, ref ZusID);
                        }

                        // The day moves ahead by 0 to 3 and is capped at 28, so every generated
                        // date exists in every month, February included.
                        UDay += (int)(ran.NextDouble() * 4);
                        if (UDay > 28)
                        {
                            UDay = 28;
                        }
                        // In the current month, stops booking further entries as soon as the day
                        // passes today.
                        if (UMonat == TMonat && UJahr == TJahr && UDay > TDay)
                            break;
                    }
                }

                // Moves to the next month and wraps into the next year after month 12; the loop
                // ends after MonthCount months.
                MonthCount--;
                UMonat++;
                if (UMonat > 12)
                {
                    UJahr++;
                    UMonat = 1;
                }
            }
            while (MonthCount > 0);

            // Writes the split rows collected during this call; the booking rows in rs are written
            // later by the caller.
            rs2.Update();
            rs2.Close();
        }

        /// <summary>
        /// Writes three split rows for one booking, each under a new ZusID and the parent's
        /// BuchungsID: one fifth, one third, and the remainder, so the parts always add up to the
        /// original. Example: -150 gives -30, -50 and -70. The parts get categories 1, 2 and 3.
        /// </summary>
        private static void SplitBuchung(int KontoID, string BuchungsID, double Betrag, String Buchungsdatum, RecordSet rs, ref int ZusID)
        {
            double split = 0;
            for (int i = 1; i <= 3; i++)
            {
                rs.AddNew();
                ZusID++;
                rs.SetLong("ID", ZusID);
                rs.SetLong("Typ", (long) enumUmsZusatz.ZusT_Splittbuchung);
                rs.SetLong("KontoID", KontoID);
                rs.SetValue("Name", "Name " + i.ToString());
                double dTest;
                if (i == 1)
                    dTest = Betrag / 5;
                else if (i == 2)
                    dTest = Betrag / 3;
                else
                    dTest = Betrag - split;
                split += dTest;
                rs.SetValue("Betrag", MibelixProcs.Betrag2String(dTest));
                rs.SetValue("Vwz", "VWZ " + i.ToString());
                rs.SetValue("Buchungsdatum", Buchungsdatum);
                rs.SetValue("AuswDatum", Buchungsdatum);
                rs.SetValue("BuchungsID", BuchungsID);
                rs.SetLong("Kategorie", i);
            }
        }

        /// <summary>
        /// Builds the payee table and matching payment rows. Each list entry becomes one payee with
        /// one payment, then 20 test payees follow with two payments each. Payee IDs restart at 1
        /// here, while payment IDs continue the caller's ZahlID.
        /// </summary>
        private static void Empfänger(ref int ZahlID, clsDemoEmpf EmpfList)
        {
            int EmpfID = 0;
            Random ran = new Random();

            RecordSet rsZahl = new RecordSet("SELECT * FROM Zahlungen", User.Db);
            RecordSet rsEmpf = new RecordSet("SELECT * FROM Empfänger", User.Db);

            foreach (clsDemoEmpfDaten fItem in EmpfList.Daten)
            {
                rsEmpf.AddNew();
                EmpfID++;
                rsEmpf.SetLong("ID", EmpfID);
                rsEmpf.SetLong("Typ", (int) enumEmpfTyp.ET_OnlineÜberweisung);
                rsEmpf.SetValue("Name", fItem.Name);
                rsEmpf.SetValue("Bankleitzahl", fItem.BIC);
                rsEmpf.SetValue("KontoNummer", fItem.IBAN);
                rsEmpf.SetValue("BankName", "");
                rsEmpf.SetValue("BankOrt", "");
                rsEmpf.SetLong("BankLand", 280);
                rsEmpf.SetValue("Ort", "");
                rsEmpf.SetValue("Telefon", "");
                rsEmpf.SetValue("Strasse", "");
                // Payee and payment store the absolute list amount, so a -85,40 entry becomes
                // 85,40.
                rsEmpf.SetValue("Betrag", MibelixProcs.Betrag2String(Math.Abs(MibelixProcs.BetragWert(fItem.Betrag))));
                rsEmpf.SetValue("Vwz", fItem.Vwz);
                // Use count is random from 0 to 9.
                rsEmpf.SetLong("Anzahl", ran.Next(10));
                rsEmpf.SetValue("Datum", MibelixProcs.TodayHbci());

                rsZahl.AddNew();
                ZahlID++;
                rsZahl.SetLong("ID", ZahlID);
                // EmpfID links each payment to the payee row just added.
                rsZahl.SetLong("EmpfID", EmpfID);
                rsZahl.SetValue("Währung", Währung);
                rsZahl.SetValue("Betrag", MibelixProcs.Betrag2String(Math.Abs(MibelixProcs.BetragWert(fItem.Betrag))));
                rsZahl.SetValue("Vwz", fItem.Vwz);
            }

            // Purpose text of 13 tab-terminated lines, numbered 1 to 13, shared by all test payees
            // and their payments.
            string tmpString = "";
            for (int line = 1; line < 14; line++)
            {
                tmpString += "VWZ-Zeile " + line.ToString() + "\t";
            }

            for (int i = 1; i <= 20; i++)
            {
                rsEmpf.AddNew();
                EmpfID++;
                rsEmpf.SetLong("ID", EmpfID);
                rsEmpf.SetLong("Typ", (int)enumEmpfTyp.ET_OnlineÜberweisung);
                // Test names begin with "ZZZ" followed by the number; the bank code and account
                // number are the number times 100 and times 1000, e.g. 300 and 3000 for payee 3.
                rsEmpf.SetValue("Name", "ZZZ" + i.ToString() + " Testempfänger ");
                rsEmpf.SetValue("Bankleitzahl", (i * 100).ToString());
                rsEmpf.SetValue("KontoNummer", (i * 1000).ToString());
                rsEmpf.SetValue("BankName", "");
                rsEmpf.SetValue("BankOrt", "");
                rsEmpf.SetLong("BankLand", 280);
                rsEmpf.SetValue("Ort", "");
                rsEmpf.SetValue("Telefon", "");
                rsEmpf.SetValue("Strasse", "");
                rsEmpf.SetValue("Betrag", MibelixProcs.Betrag2String(i));
                rsEmpf.SetValue("Vwz", tmpString);
                rsEmpf.SetLong("Anzahl", ran.Next(10));
                rsEmpf.SetValue("Datum", MibelixProcs.TodayHbci());

                // Each test payee gets two payments of 1 and 2, so ZahlID rises by 40 in this
                // loop.
                for (int j = 1; j <= 2; j++)
                {
                    rsZahl.AddNew();
                    ZahlID++;
                    rsZahl.SetLong("ID", ZahlID);
                    rsZahl.SetLong("EmpfID", EmpfID);
                    rsZahl.SetValue("Währung", Währung);
                    rsZahl.SetValue("Betrag", MibelixProcs.Betrag2String(j));
                    rsZahl.SetValue("Vwz", tmpString);
                }
            }
            // Both sets are written here, before the caller's commit, inside the same transaction.
            rsEmpf.Update();
            rsZahl.Update();
            rsEmpf.Close();
            rsZahl.Close();
        }

        /// <summary>
        /// Adds three open transactions with IDs 2 to 4 for list entries 7 to 9 (ID = i - 5). Entry
        /// 9 gets the fixed 137.51 that UmsaetzeUngebucht books as -137,51; the others get a random
        /// whole amount from 0 to 299.
        /// </summary>
        private static void UmsaetzeOffen(int KontoID, clsDemoEmpf EmpfList)
        {
            double erg;
            Random ran = new Random();
            RecordSet rs = new RecordSet("SELECT * FROM OffeneUmsätze", User.Db);
            for (int i = 7; i <= 9; i++)
            {
                clsDemoEmpfDaten empfDaten = EmpfList.Item(i);

                rs.AddNew();
                rs.SetLong("ID", i-5);
                rs.SetLong("KontoID", KontoID);
                rs.SetLong("Typ", (int)enumFbType.FB_OffenerUms);
                rs.SetLong("Status", 1);
                rs.SetValue("BLZ_Konto", empfDaten.BIC);
                rs.SetValue("KontoWährung", Währung);
                rs.SetValue("KontoNummer", empfDaten.IBAN);
                rs.SetValue("Name", empfDaten.Name);
                if (i == 9)
                    erg = 137.51;
                else
                    erg = ran.Next(300);
                rs.SetValue("Betrag", MibelixProcs.Betrag2String(erg));
                if (i == 0)
                {
                    rs.SetValue("Währung", "USD");
                }
                else
                {
                    rs.SetValue("Währung", Währung);
                }
                rs.SetValue("Vwz", empfDaten.Vwz);
            }
            rs.Update();
            rs.Close();
        }

        /// <summary>
        /// Adds open transactions with IDs equal to i for entries 6, 7, 9 and 10, skipping 8. Row
        /// 10 is typed without a booking, the rest with one, and all start with status 0.
        /// </summary>
        private static void UmsaetzeUngebucht(int KontoID, clsDemoEmpf EmpfList)
        {
            RecordSet rs = new RecordSet("SELECT * FROM OffeneUmsätze", User.Db);
            for (int i = 6; i <= 10; i++)
            {
                if (i != 8)
                {
                    clsDemoEmpfDaten empfDaten = EmpfList.Item(i);

                    rs.AddNew();
                    rs.SetLong("ID", i);
                    rs.SetLong("KontoID", KontoID);
                    if (i == 10)
                    {
                        rs.SetLong("Typ", (int)enumFbType.FB_offenerUms_ohneBuchung);
                    }
                    else
                    {
                        rs.SetLong("Typ", (int)enumFbType.FB_offenerUms_mitBuchung);
                    }
                    rs.SetLong("Status", 0);
                    // Keeps the first six characters of today's HBCI date and replaces the rest
                    // with i as two digits, e.g. i = 6 ends in "06".
                    string Buchungsdatum = MibelixProcs.TodayHbci().Substring(0, 6) + i.ToString().PadLeft(2, '0');
                    rs.SetValue("Buchungsdatum", Buchungsdatum);
                    rs.SetValue("WertstellungsDatum", Buchungsdatum);
                    rs.SetValue("BLZ_Konto", empfDaten.BIC);
                    rs.SetValue("KontoWährung", Währung);
                    rs.SetValue("KontoNummer", empfDaten.IBAN);
                    rs.SetValue("Name", empfDaten.Name);
                    if (i == 9)
                    {
                        // Row 9 uses the negated fixed amount from UmsaetzeOffen; the other rows
                        // copy the list amount text unchanged.
                        rs.SetValue("Betrag", "-137,51");
                    }
                    else
                        rs.SetValue("Betrag", empfDaten.Betrag);
                    rs.SetValue("Währung", Währung);
                    rs.SetValue("Vwz", empfDaten.Vwz);
                }
            }
            rs.Update();
            rs.Close();
        }

        /// <summary>
        /// Fills the order log for one account with a local ID counter starting at 1. It writes 11
        /// fixed orders, three orders drawn from the list, two top-up orders, a debit and a
        /// customer message, so IDs 1 to 18. Rows 6, 7 and 11 refer to collective orders 1, 2 and 3
        /// by SammelID.
        /// </summary>
        private static void Aufträge(int KontoID, clsDemoEmpf EmpfList)
        {
            int ID = 0;

            RecordSet rs = new RecordSet("SELECT * FROM Aufträge", User.Db);

            ID++;
            rs.AddNew();
            rs.SetLong("ID", ID);
            rs.SetValue("Kennung", "HKSAL");
            rs.SetLong("Status", 0);
            rs.SetLong("KontoID", KontoID);
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());

            ID++;
            rs.AddNew();
            rs.SetLong("ID", ID);
            rs.SetValue("Kennung", "HKCDB");
            rs.SetLong("Status", 0);
            rs.SetLong("KontoID", KontoID);
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());

            ID++;
            rs.AddNew();
            rs.SetLong("ID", ID);
            rs.SetValue("Kennung", "HKKAZ");
            // Status and Flags are written as plain numbers here; the rows vary them so that
            // different order states appear in the demo.
            rs.SetLong("Status", 1);
            rs.SetLong("KontoID", KontoID);
            rs.SetValue("DatumVon", "");
            rs.SetValue("DatumBis", "");
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());

            ID++;
            rs.AddNew();
            rs.SetLong("ID", ID);
            rs.SetValue("Kennung", "HKCCS");
            rs.SetLong("Status", 3);
            rs.SetLong("Flags", 1);
            rs.SetLong("KontoID", KontoID);
            rs.SetValue("EmpfKonto", "DE1234567890123");
            rs.SetValue("EmpfBLZ", "BICBIC");
            rs.SetValue("Name", "MISTER X");
            rs.SetValue("Betrag", "1498,90");
            rs.SetValue("Währung", Währung);
            rs.SetValue("Vwz", "MEIN VERWENDUNGSZWECK\tZEILE 2 +++++++++++++\tZEILE 3 +++++++++++++\tZEILE 4 +++++++++++++");
            // ErrText holds several messages separated by tabs.
            rs.SetValue("ErrText", "9010 - Auftrag fehlerhaft - Betrag über Limit\t9020 - Bitte reichen Sie den Auftrag erneut ein.");
            rs.SetValue("TextSchl", "51");
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());

            ID++;
            rs.AddNew();
            rs.SetLong("ID", ID);
            rs.SetValue("Kennung", "HKCCS");
            rs.SetLong("Status", 0);
            rs.SetLong("KontoID", KontoID);
            rs.SetValue("EmpfKonto", "DE27100200300012345678");
            rs.SetValue("EmpfBLZ", "BIC1DE01");
            rs.SetValue("Name", "Frau Musterfrau");
            rs.SetValue("Betrag", "321,90");
            rs.SetValue("Währung", Währung);
            rs.SetValue("Vwz", "Gutschrift Vwz-Zeile 1\tGutschrift Vwz-Zeile 2\tGutschrift Vwz-Zeile 3\tGutschrift Vwz-Zeile 4");
            rs.SetValue("ErrText", "BETRAG ZU GROSS");
            rs.SetValue("TextSchl", "51");
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());

            ID++;
            rs.AddNew();
            rs.SetLong("ID", ID);
            // Collective debit order that refers to Sammelaufträge row 1, created later by Sammel.
            rs.SetValue("Kennung", "HKDMC");
            rs.SetLong("SammelID", 1);
            rs.SetLong("Status", 0);
            rs.SetLong("KontoID", KontoID);
            rs.SetValue("Betrag", "100,00");
            rs.SetValue("Währung", Währung);
            rs.SetValue("Name", "Beispiel_Sammellastschrift");
            rs.SetLong("Turnus", 2);
            rs.SetValue("AusfDatum", MibelixProcs.TodayHbci());
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());

            ID++;
            rs.AddNew();
            rs.SetLong("ID", ID);
            rs.SetValue("Kennung", "HKDMC");
            rs.SetLong("SammelID", 2);
            rs.SetLong("Status", 0);
            rs.SetLong("KontoID", KontoID);
            rs.SetValue("Betrag", "200,00");
            rs.SetValue("Währung", Währung);
            rs.SetValue("Name", "Beispiel_Sammelüberweisung");
            rs.SetLong("Turnus", 2);
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());

            ID++;
            rs.AddNew();
            rs.SetLong("ID", ID);
            rs.SetValue("Kennung", "HKCCS");
            rs.SetLong("Status", 0);
            rs.SetLong("KontoID", KontoID);
            rs.SetValue("EmpfKonto", "DE27100200300012345678");
            rs.SetValue("EmpfBLZ", "BIC1DE01");
            rs.SetValue("Name", "Herr Mustermann");
            rs.SetValue("Betrag", "54,30");
            rs.SetValue("Währung", Währung);
            rs.SetValue("Vwz", "Auftragsdaten der SEPA-Zahlung mit bis zu 140 Zeichen in einer Zeile.");
            rs.SetValue("TextSchl", "");
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());

            ID++;
            rs.AddNew();
            rs.SetLong("ID", ID);
            rs.SetValue("Kennung", "HKCDE");
            rs.SetLong("Status", 0);
            rs.SetLong("KontoID", KontoID);
            rs.SetValue("EmpfKonto", "DE27100200300012345678");
            rs.SetValue("EmpfBLZ", "BIC1DE01");
            rs.SetValue("Name", "Herr Müller");
            rs.SetValue("Betrag", "533,30");
            rs.SetValue("Währung", Währung);
            rs.SetValue("Vwz", "Dauerauftrag an Herrn Müller für Miete der Wohnung");
            rs.SetValue("TextSchl", "");
            rs.SetValue("DatumVon", MibelixProcs.TodayHbci());
            rs.SetValue("AusfDatum", MibelixProcs.TodayHbci());
            rs.SetLong("Turnus", 1);
            rs.SetValue("Zeiteinheit", "M");
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());

            ID++;
            rs.AddNew();
            rs.SetLong("ID", ID);
            rs.SetValue("Kennung", "HKCSE");
            rs.SetLong("Status", 0);
            rs.SetLong("KontoID", KontoID);
            rs.SetValue("EmpfKonto", "DE27100200300012345678");
            rs.SetValue("EmpfBLZ", "BIC1DE01");
            rs.SetValue("Name", "Firma Mustergültig");
            rs.SetValue("Betrag", "54,30");
            rs.SetValue("Währung", Währung);
            rs.SetValue("Vwz", "Terminüberweisung an Firma Mustergültig");
            rs.SetValue("AusfDatum", MibelixProcs.ConvDate2Hbci(System.DateTime.Today.AddDays(5)));
            rs.SetValue("TextSchl", "");
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());

            ID++;
            rs.AddNew();
            rs.SetLong("ID", ID);
            // From here on the order rows carry the split-booking type value in Typ.
            rs.SetLong("Typ", (long)enumUmsZusatz.ZusT_Splittbuchung);
            rs.SetValue("Kennung", "HKIPM");
            // Collective transfer order pointing at SammelID 3, with Beleg 1 on this header row
            // while the three single orders below get Beleg 0.
            rs.SetLong("SammelID", 3);
            rs.SetLong("Beleg", 1);
            rs.SetLong("Status", 4); //Aktiv
            rs.SetLong("Flags", 2); 
            rs.SetLong("KontoID", KontoID);
            rs.SetValue("Betrag", "200,00");
            rs.SetValue("Währung", Währung);
            rs.SetValue("Name", "Sammel-Überweisung");
            rs.SetLong("Turnus", 2);
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());

            int EmpfID = 0;
            // EmpfID counts 1, 2, 3 and would restart at 1 once it reached the list's Count, so a
            // list with at least four entries supplies entries 1 to 3. The third order gets a
            // different Kennung.
            for (int i = 1; i <= 3; i++)
            {
                EmpfID++;
                if (EmpfID >= EmpfList.Daten.Count)
                {
                    EmpfID = 1;
                }
                clsDemoEmpfDaten empfDaten = EmpfList.Item(EmpfID);

                ID++;
                rs.AddNew();
                rs.SetLong("ID", ID);
                rs.SetLong("Typ", (long)enumUmsZusatz.ZusT_Splittbuchung);
                if (i == 3)
                {
                    rs.SetValue("Kennung", "HKIPZ");
                }
                else
                {
                    rs.SetValue("Kennung", "HKCCS");
                }
                rs.SetLong("Beleg", 0);
                rs.SetLong("Status", 4); //Aktiv
                rs.SetLong("Flags", 2);
                rs.SetLong("KontoID", KontoID);
                rs.SetValue("EmpfKonto", empfDaten.IBAN);
                rs.SetValue("EmpfBLZ", empfDaten.BIC);
                rs.SetValue("Name", empfDaten.Name);
                // The absolute list amount is stored, as in Empfänger.
                rs.SetValue("Betrag", MibelixProcs.Betrag2String(Math.Abs(MibelixProcs.BetragWert(empfDaten.Betrag))));
                rs.SetValue("Währung", Währung);
                rs.SetValue("Vwz", empfDaten.Vwz);

                rs.SetValue("Vwz", "MEIN VERWENDUNGSZWECK\tZEILE 2 +++++++++++++\tZEILE 3 +++++++++++++\tZEILE 4 +++++++++++++");
                rs.SetValue("ErrText", "Auftrag erfolgreich ausgeführt");
                rs.SetValue("TextSchl", "51");
                rs.SetValue("Datum", MibelixProcs.TodayHbci());
                rs.SetValue("Zeit", MibelixProcs.NowHbci());
            }

            // Two top-up orders dated one and two months back; the date is stepped back after each
            // row.
            DateTime tmpDateTime = System.DateTime.Today.AddMonths(-1);
            for (int i = 0; i < 2; i++)
            {
                ID++;
                rs.AddNew();
                rs.SetLong("ID", ID);
                rs.SetLong("Typ", (long)enumUmsZusatz.ZusT_Splittbuchung);
                rs.SetValue("Kennung", "HKPPD");
                rs.SetLong("Status", (int)enumAuftragStatus.AS_Aktiv);
                rs.SetLong("Flags", 2);
                rs.SetLong("KontoID", KontoID);
                rs.SetValue("EmpfKonto", "017012345678");
                rs.SetValue("EmpfBLZ", "2");
                rs.SetValue("Name", "Frau Musterfrau");
                rs.SetValue("Betrag", "15,00");
                rs.SetValue("Währung", Währung);
                rs.SetValue("ErrText", "Aufladung erfolgreich ausgeführt");

                rs.SetValue("Datum", MibelixProcs.ConvDate2Hbci(tmpDateTime));
                rs.SetValue("Zeit", MibelixProcs.NowHbci());
                tmpDateTime = tmpDateTime.AddMonths(-1);
            }

            ID++;
            rs.AddNew();
            rs.SetLong("ID", ID);
            rs.SetLong("Typ", (long)enumUmsZusatz.ZusT_Splittbuchung);
            rs.SetValue("Kennung", "HKDSE");
            rs.SetLong("Status", (int)enumAuftragStatus.AS_Aktiv);
            rs.SetLong("Flags", 2);
            rs.SetLong("KontoID", KontoID);
            clsDemoEmpfDaten empfDaten3 = EmpfList.Item(3);
            rs.SetValue("EmpfKonto", empfDaten3.IBAN);
            rs.SetValue("EmpfBLZ", empfDaten3.BIC);
            rs.SetValue("Name", empfDaten3.Name);
            rs.SetValue("Betrag", MibelixProcs.Betrag2String(Math.Abs(MibelixProcs.BetragWert(empfDaten3.Betrag))));
            rs.SetValue("Währung", Währung);
            rs.SetValue("Vwz", empfDaten3.Vwz);
            rs.SetValue("ErrText", "Auftrag erfolgreich ausgeführt");
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());
            // The mandate field packs reference, date and sequence type into one tab-separated
            // string.
            rs.SetValue("Mandatsref", "MandRef1\t20210104\tFRST"); //MandatsRef\tMandatsdatum\tSequenztype =OOFF, FRST, RCUR, FNAL
            ID++;
            rs.AddNew();
            rs.SetLong("ID", ID);
            rs.SetLong("Typ", (long)enumUmsZusatz.ZusT_Splittbuchung);
            // Customer message row: Betrag and Währung are left empty, and the message text goes
            // to both Vwz and Memo with CRLF line breaks.
            rs.SetValue("Kennung", "HKKDM");
            rs.SetLong("Status", (int)enumAuftragStatus.AS_Aktiv);
            rs.SetLong("KontoID", KontoID);
            rs.SetValue("EmpfKonto", "");
            rs.SetValue("EmpfBLZ", "");
            rs.SetValue("Name", "Betreff der Kundenmeldung");
            rs.SetValue("Vwz", "Dies ist eine Kundenmeldung.\r\nZeile 2 xxxxxxxxx\r\nZeile 3 yyyyyyyyy");
            rs.SetValue("Memo", "Dies ist eine Kundenmeldung.\r\nZeile 2 xxxxxxxxx\r\nZeile 3 yyyyyyyyy");
            rs.SetValue("Betrag", "");
            rs.SetValue("Währung", "");
            rs.SetValue("ErrText", "Auftrag erfolgreich ausgeführt");
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());
            rs.Update();
            rs.Close();
        }

        /// <summary>
        /// Writes three holdings for one depot account and returns their total value. One random
        /// factor k in [0.5, 1.5) scales all three prices: 100 shares at 30k, 20 at 27k and 15 at
        /// 40k. The total is 4140k, e.g. 4140 for k = 1, and from 2070 up to just under 6210. IDs
        /// come from the caller's counter.
        /// </summary>
        private static void Depot(int KontoID, ref int ID, out double KontoSaldo)
        {
            Random gRandom = new Random();
            double BestandsKurs = (gRandom.NextDouble() + 0.5);
            RecordSet rs = new RecordSet("SELECT * FROM Depot", User.Db);
            rs.AddNew();
            ID++;
            rs.SetLong("ID", ID);
            rs.SetLong("KontoID", KontoID);
            rs.SetValue("WPArt", "111"); //111= Aktien; 623=DIN-A5, Zertifikat, HandelbarIn; 783=DIN A5 Zertifikat, nicht HandelbarIn
            rs.SetValue("Qualifier", "1234");
            rs.SetValue("KursWaehrung", Währung);
            rs.SetValue("KursZeit", "091234");
            rs.SetValue("KursBoerse", "XFRA");
            rs.SetValue("Kaufpreis", "20,24");
            rs.SetValue("Kaufdatum", MibelixProcs.ConvDate2Hbci(System.DateTime.Today.AddDays(-300)));
            rs.SetValue("KursDatum", MibelixProcs.TodayHbci());
            // The first holding sets KontoSaldo and the next two add to it, so the out parameter
            // is assigned before any read.
            KontoSaldo = SetDepotBestand(rs, 100, 30 * BestandsKurs);
            rs.SetValue("Waehrung", Währung);
            rs.SetValue("WKN", "710000");
            rs.SetValue("ISIN", "DE0007100000");
            rs.SetValue("WpName", "Daimler AG");

            rs.AddNew();
            ID++;
            rs.SetLong("ID", ID);
            rs.SetLong("KontoID", KontoID);
            rs.SetValue("WPArt", "111");
            rs.SetValue("Qualifier", "1234");
            rs.SetValue("KursWaehrung", Währung);
            rs.SetValue("KursZeit", "091234");
            rs.SetValue("KursBoerse", "XFRA");
            rs.SetValue("Kaufdatum", MibelixProcs.ConvDate2Hbci(System.DateTime.Today.AddDays(-300)));
            rs.SetValue("KursDatum", MibelixProcs.TodayHbci());
            rs.SetValue("Waehrung", Währung);
            rs.SetValue("Kaufpreis", "29,14");
            KontoSaldo += SetDepotBestand(rs, 20, 27 * BestandsKurs);
            rs.SetValue("WKN", "519000");
            rs.SetValue("ISIN", "DE0005190003");
            rs.SetValue("WpName", "BMW AG"); 
            
            rs.AddNew();
            ID++;
            rs.SetLong("ID", ID);
            rs.SetLong("KontoID", KontoID);
            rs.SetValue("WPArt", "111");
            rs.SetValue("Qualifier", "1234");
            rs.SetValue("KursWaehrung", Währung);
            rs.SetValue("KursZeit", "091234");
            rs.SetValue("KursBoerse", "XFRA");
            rs.SetValue("Kaufdatum", MibelixProcs.ConvDate2Hbci(System.DateTime.Today.AddDays(-300)));
            rs.SetValue("KursDatum", MibelixProcs.TodayHbci());
            rs.SetValue("Waehrung", Währung);
            rs.SetValue("Kaufpreis", "32,88");
            KontoSaldo += SetDepotBestand(rs, 15, 40 * BestandsKurs);
            rs.SetValue("WKN", "A1EWWW");
            rs.SetValue("ISIN", "DE000A1EWWW0");
            rs.SetValue("WpName", "Adidas AG");
            
            // Each call writes and closes its own Depot set, so the second call in DepotKonto
            // starts with a new one.
            rs.Update();
            rs.Close();

        }
        /// <summary>
        /// Three fixed order-book entries with IDs 1 to 3 for one depot, each in a different order
        /// status. The IDs do not come from a counter, so the method runs only once per data set.
        /// </summary>
        private static void DepotOrderBuch(int KontoID)
        {
            RecordSet rs = new RecordSet("SELECT * FROM DepotOrder", User.Db);
            rs.AddNew();
            rs.SetLong("ID", 1);
            rs.SetLong("KontoID", KontoID);
            rs.SetBool("Kauf", true);
            rs.SetValue("AuftragsID", "Auftrag01");
            rs.SetValue("Ordernummer", "Order001");
            rs.SetValue("WKN", "123456");
            rs.SetValue("ISIN", "DE0012345678");
            rs.SetValue("WpName", "Nanosoft Software AG");
            rs.SetValue("Menge", "100");
            rs.SetValue("Einheit", "STK");
            rs.SetValue("Kaufpreis", "10,24");
            rs.SetLong("Status", (long)enumOrderStatus.Erfasst);
            rs.SetValue("Boerse", "XFRA");
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());
            rs.SetValue("Waehrung", Währung);
            rs.SetValue("Sonder", "");
            rs.SetValue("Gueltigkeit", "");
            rs.SetValue("Fon", "");
            rs.SetValue("Zusatz", "");

            rs.AddNew();
            rs.SetLong("ID", 2);
            rs.SetLong("KontoID", KontoID);
            rs.SetBool("Kauf", true);
            rs.SetValue("AuftragsID", "Auftrag02");
            rs.SetValue("Ordernummer", "Order002");
            rs.SetValue("Menge", "200");
            rs.SetValue("Einheit", "STK");
            rs.SetValue("WKN", "367123");
            rs.SetValue("ISIN", "DE00367123678");
            rs.SetValue("WpName", "Diesel Kreisel Auto AG");
            rs.SetValue("Kaufpreis", "9,14");
            rs.SetLong("Status", (long)enumOrderStatus.zur_Löschung);
            rs.SetValue("Boerse", "XFRA");
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());
            rs.SetValue("Waehrung", Währung);
            rs.SetValue("Sonder", "");
            rs.SetValue("Gueltigkeit", "");
            rs.SetValue("Fon", "");
            rs.SetValue("Zusatz", "");

            rs.AddNew();
            rs.SetLong("ID", 3);
            rs.SetLong("KontoID", KontoID);
            rs.SetBool("Kauf", true);
            rs.SetValue("AuftragsID", "Auftrag03");
            rs.SetValue("Ordernummer", "Order003");
            rs.SetValue("Menge", "300");
            rs.SetValue("Einheit", "STK");
            rs.SetValue("WKN", "181818");
            rs.SetValue("ISIN", "DE00181818181");
            rs.SetValue("WpName", "Donald Inc., Ganzhausen");
            rs.SetValue("Kaufpreis", "12,88");
            rs.SetLong("Status", (long)enumOrderStatus.storniert);
            rs.SetValue("Boerse", "XFRA");
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());
            rs.SetValue("Waehrung", Währung);
            rs.SetValue("Sonder", "");
            rs.SetValue("Gueltigkeit", "");
            rs.SetValue("Fon", "");
            rs.SetValue("Zusatz", "");

            rs.Update();
            rs.Close();
        }

        /// <summary>
        /// Writes collective orders and their single entries. The three headers take IDs from
        /// sammelID, and each single entry points back to a header through its fixed sammelID
        /// value. The totals match the headers: 40 + 60 = 100,00 for header 1, 120 + 80 + 12.50 =
        /// 212,50 for header 2, and 123 + 67.50 = 190,50 for header 3.
        /// </summary>
        private static void Sammel(int KontoID, ref int sammelID, clsDemoEmpf EmpfList)
        {
            RecordSet rs = new RecordSet("SELECT * FROM Sammelaufträge", User.Db);
            
            rs.AddNew();
            sammelID++;
            rs.SetLong("ID", sammelID);
            rs.SetLong("KontoID", KontoID);
            rs.SetValue("Kennung", "HKDMC");
            rs.SetLong("Status", 0);
            rs.SetLong("Flags", (long)enumSammelFlags.SFlags__Ohne_BLZKtoKtr);
            rs.SetValue("Name", "Beispiel_Sammellastschrift");
            rs.SetLong("Anzahl", 2);
            rs.SetValue("Betrag", "100,00");
            rs.SetValue("Währung", Währung);
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());
            rs.SetValue("RefNr", KontoNr);
            rs.SetValue("Sequenz", "RCUR");
            // Only the debit header carries a sequence type, a creditor ID and an execution date
            // ten days ahead; the transfers leave AusfDatum empty.
            rs.SetValue("GläubigerID", GID_2);
            rs.SetValue("AusfDatum", MibelixProcs.ConvDate2Hbci(System.DateTime.Today.AddDays(10)));

            rs.AddNew();
            sammelID++;
            rs.SetLong("ID", sammelID);
            rs.SetLong("KontoID", KontoID);
            rs.SetLong("Status", 0);
            rs.SetLong("Flags", (long)enumSammelFlags.SFlags__Ohne_BLZKtoKtr);
            rs.SetValue("Kennung", "HKCCM");
            rs.SetValue("Name", "Beispiel_Sammel-Überweisung");
            rs.SetLong("Anzahl", 3);
            rs.SetValue("Betrag", "212,50");
            rs.SetValue("Währung", Währung);
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());
            rs.SetValue("RefNr", "987654321");
            rs.SetValue("AusfDatum", "");

            rs.AddNew();
            sammelID++;
            rs.SetLong("ID", sammelID);
            rs.SetLong("KontoID", KontoID);
            // The third header has status 1 while the first two have 0.
            rs.SetLong("Status", 1);
            rs.SetLong("Flags", (long)enumSammelFlags.SFlags__Ohne_BLZKtoKtr);
            rs.SetValue("Kennung", "HKCCM");
            rs.SetValue("Name", "gesendete Sammel-Überweisung");
            rs.SetLong("Anzahl", 2);
            rs.SetValue("Betrag", "190,50");
            rs.SetValue("Währung", Währung);
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());
            rs.SetValue("RefNr", "652154321");
            rs.SetValue("AusfDatum", "");
            rs.Update();
            rs.Close();

            // The same RecordSet object is reopened on the single-entry table after the headers
            // have been written and closed.
            rs.Open("SELECT * FROM SammelEinzel", User.Db);

            // Single-entry IDs start at 1 here, independent of sammelID.
            int ID = 0;
            rs.AddNew();
            ID++;
            rs.SetLong("ID", ID);
            rs.SetLong("sammelID", 1);
            rs.SetValue("Kennung", "HKDSE");
            // Account details come from list entries 8 to 14, while names, amounts and purposes
            // are fixed.
            rs.SetValue("Konto_Empf", EmpfList.Item(10).IBAN);
            rs.SetValue("BLZ_Empf", EmpfList.Item(10).BIC);
            rs.SetValue("Name", "Heinz Muster");
            rs.SetValue("Betrag", "40,00");
            rs.SetValue("Währung", Währung);
            rs.SetValue("Vwz", "Vereinsbeitrag");
            rs.SetValue("TextSchl", "04");
            rs.SetValue("Mandatsref", "MandRef1\t20210104\tFRST"); //MandatsRef\tMandatsdatum\tSequenztype =OOFF, FRST, RCUR, FNAL

            rs.AddNew();
            ID++;
            rs.SetLong("ID", ID);
            rs.SetLong("sammelID", 1);
            rs.SetValue("Kennung", "HKDSE");
            rs.SetValue("Konto_Empf", EmpfList.Item(11).IBAN);
            rs.SetValue("BLZ_Empf", EmpfList.Item(11).BIC);
            rs.SetValue("Name", "Max Müller");
            rs.SetValue("Betrag", "60,00");
            rs.SetValue("Währung", Währung);
            rs.SetValue("Vwz", "Vereinsbeitrag");
            rs.SetValue("TextSchl", "05");
            rs.SetValue("Mandatsref", "MandRef2\t20210108\tRCUR"); //MandatsRef\tMandatsdatum\tSequenztype =OOFF, FRST, RCUR, FNAL

            rs.AddNew();
            ID++;
            rs.SetLong("ID", ID);
            rs.SetLong("sammelID", 2);
            rs.SetValue("Kennung", "HKCCS");
            rs.SetValue("Konto_Empf", EmpfList.Item(12).IBAN);
            rs.SetValue("BLZ_Empf", EmpfList.Item(12).BIC);
            rs.SetValue("Name", "Eva Adam");
            rs.SetValue("Betrag", "120,00");
            rs.SetValue("Währung", Währung);
            rs.SetValue("Vwz", "Rücküberweisung zuviel gezahlter Beiträge");
            rs.SetValue("TextSchl", "51");

            rs.AddNew();
            ID++;
            rs.SetLong("ID", ID);
            rs.SetLong("sammelID", 2);
            rs.SetValue("Kennung", "HKCCS");
            rs.SetValue("Konto_Empf", EmpfList.Item(13).IBAN);
            rs.SetValue("BLZ_Empf", EmpfList.Item(13).BIC);
            rs.SetValue("Name", "Adam Eva");
            rs.SetValue("Betrag", "80,00");
            rs.SetValue("Währung", Währung);
            rs.SetValue("Vwz", "Rücküberweisung zuviel gezahlter Beiträge");
            rs.SetValue("TextSchl", "51");

            rs.AddNew();
            ID++;
            rs.SetLong("ID", ID);
            rs.SetLong("sammelID", 2);
            rs.SetValue("Kennung", "HKCCS");
            rs.SetValue("Konto_Empf", EmpfList.Item(8).IBAN);
            rs.SetValue("BLZ_Empf", EmpfList.Item(8).BIC);
            rs.SetValue("Name", "Kain Abel");
            rs.SetValue("Betrag", "12,50");
            rs.SetValue("Währung", Währung);
            rs.SetValue("Vwz", "3. Einzelauftrag in diesem Sammelauftrag");
            rs.SetValue("TextSchl", "51");

            rs.AddNew();
            ID++;
            rs.SetLong("ID", ID);
            rs.SetLong("sammelID", 3);
            rs.SetValue("Kennung", "HKCCS");
            rs.SetValue("Konto_Empf", EmpfList.Item(14).IBAN);
            rs.SetValue("BLZ_Empf", EmpfList.Item(14).BIC);
            rs.SetValue("Name", "Max Mustermann");
            rs.SetValue("Betrag", "123,00");
            rs.SetValue("Währung", Währung);
            // 10.ToString() yields "10", so the purpose ends in " 10".
            rs.SetValue("Vwz", "Testüberweisung mit MIBELIX-BanCo " + 10.ToString());
            rs.SetValue("TextSchl", "51");

            rs.AddNew();
            ID++;
            rs.SetLong("ID", ID);
            rs.SetLong("sammelID", 3);
            rs.SetValue("Kennung", "HKCCS");
            rs.SetValue("Konto_Empf", EmpfList.Item(9).IBAN);
            rs.SetValue("BLZ_Empf", EmpfList.Item(9).BIC);
            rs.SetValue("Name", "Minni Maus");
            rs.SetValue("Betrag", "67,50");
            rs.SetValue("Währung", Währung);
            rs.SetValue("Vwz", "Micky Maus Abo  Kundennummer 1234567");
            rs.SetValue("TextSchl", "51");

            rs.Update();
            rs.Close();

        }

        /// <summary>
        /// Adds twelve monthly statement rows with IDs 1 to 12, starting one year before today.
        /// AuszugsNummer is the month of each date and DatumVon equals DatumBis. Even rows point at
        /// a .sta file and carry long info texts, odd rows point at a PDF.
        /// </summary>
        private static void Kontoauszuege(int KontoID)
        {
            RecordSet rs = new RecordSet("SELECT * FROM Auszüge", User.Db);

            DateTime dt = System.DateTime.Today.AddYears(-1);

            for (int i = 0; i <= 11; i++)
            {
                rs.AddNew();
                rs.SetLong("ID", i + 1);
                rs.SetLong("Flags", 128);
                rs.SetLong("KontoID", KontoID);

                rs.SetLong("InDb", 0);
                rs.SetLong("Quittung", 2);
                rs.SetValue("Jahr", dt.Year.ToString());
                rs.SetLong("AuszugsNummer", dt.Month);
                rs.SetValue("Erstellart", "Internet-Auszug");

                rs.SetValue("DatumVon", MibelixProcs.ConvDate2Hbci(dt));
                rs.SetValue("DatumBis", MibelixProcs.ConvDate2Hbci(dt));
                if (i % 2 == 0)
                {
                    rs.SetValue("Auszug", "FixData\\DemoKontoAuszug.sta");
                    rs.SetValue("Auszugname", "DemoKontoAuszug.sta");
                    string t = "";
                    // Appends 20 filler lines so the info fields are long enough to need
                    // scrolling.
                    for (int z = 1; z <= 20; z++) t += "\r\n ... weitere Informationen ... ";
                    rs.SetValue("InfoRechnung", "Abrechnung 31.03.2008\r\nInformation zur Abrechnung\r\nKontostand am 31.03.2008                         1.767,11 H\r\n                                             --------------\r\nAbrechnungszeitraum vom 28.12.2007 bis 31.03.2008\r\nZinsen für Guthaben                                   3,42H" + t);
                    rs.SetValue("InfoKunde", "Einwendungen gegen den Kontoauszug richten Sie bitte unverzüglich an die Revisionsabteilung des kontoführenden Kreditinstituts.\r\nDer angegebene Kontostand berücksichtigt nicht die Wertstellung der einzelnen Buchungen. Dies bedeutet, dass der genannte Betrag nicht dem für die Zinsrechnung maßgeblichen Kontostand entsprechen muss und bei Verfügungen möglicherweise Zinsen für die Inanspruchnahme einer eingeräumten oder geduldeten Kontoüberziehung anfallen können.\r\nRechnungsabschlüsse gelten als genehmigt, sofern Sie innerhalb von sechs Wochen nach Zugang keine Einwendungen erheben." + t);
                }
                else
                {
                    rs.SetValue("Auszug", "FixData\\DemoKontoAuszug2.pdf");
                    rs.SetValue("Auszugname", "DemoKontoAuszug2.pdf");
                }
                // Stepping a month at a time from one year ago, the last row falls one month
                // before today.
                dt = dt.AddMonths(1);
            }

            rs.Update();
            rs.Close();
        }

        /// <summary>
        /// Appends four bookings for the bauspar account to the shared booking set, using UmsID
        /// after both Umsätze runs. They are dated two days ago, yesterday and twice today.
        /// BuchungsID is the date plus "0001", so the two rows dated today carry the same value.
        /// </summary>
        private static void BausparUms(int KontoID, ref int UmsID, RecordSet rs)
        {
            rs.AddNew();
            UmsID++;
            rs.SetLong("ID", UmsID);
            rs.SetLong("KontoID", KontoID);
            // BankLand is 1 for the two deposits and 2 for the two credit bookings.
            rs.SetLong("BankLand", 1);

            string nt = MibelixProcs.ConvDate2Hbci(System.DateTime.Today.AddDays(-2));
            rs.SetValue("Buchungsdatum", nt);
            rs.SetValue("AuswDatum", nt);
            rs.SetValue("BuchungsID", nt + "0001");
            rs.SetValue("WertstellungsDatum", nt);
            rs.SetValue("BLZ_Konto", "");
            rs.SetValue("KontoNummer", "");
            rs.SetValue("Name", "");
            rs.SetValue("Betrag", "500,00");
            rs.SetValue("SaldoNach", "");
            rs.SetValue("Buchungstext", "");
            rs.SetValue("Vwz", "Bausparkonto Buchungstext bis zu 100 Zeichen lang");

            rs.AddNew();
            UmsID++;
            rs.SetLong("ID", UmsID);
            rs.SetLong("KontoID", KontoID);
            rs.SetLong("BankLand", 1);

            nt = MibelixProcs.ConvDate2Hbci(System.DateTime.Today.AddDays(-1));
            rs.SetValue("Buchungsdatum", nt);
            rs.SetValue("AuswDatum", nt);
            rs.SetValue("BuchungsID", nt + "0001");
            rs.SetValue("WertstellungsDatum", nt);
            rs.SetValue("BLZ_Konto", "");
            rs.SetValue("KontoNummer", "");
            rs.SetValue("Name", "");
            rs.SetValue("Betrag", "300,00");
            rs.SetValue("SaldoNach", "");
            rs.SetValue("Buchungstext", "");
            rs.SetValue("Vwz", "Bausparkonto Buchungstext bis zu 100 Zeichen lang");

            rs.AddNew();
            UmsID++;
            rs.SetLong("ID", UmsID);
            rs.SetLong("KontoID", KontoID);
            rs.SetLong("BankLand", 2);

            nt = MibelixProcs.TodayHbci();
            rs.SetValue("Buchungsdatum", nt);
            rs.SetValue("AuswDatum", nt);
            rs.SetValue("BuchungsID", nt + "0001");
            rs.SetValue("WertstellungsDatum", nt);
            rs.SetValue("BLZ_Konto", "");
            rs.SetValue("KontoNummer", "");
            rs.SetValue("Name", "");
            rs.SetValue("Betrag", "-400,00");
            rs.SetValue("SaldoNach", "");
            rs.SetValue("Buchungstext", "");
            rs.SetValue("Vwz", "Bausparkonto Kredit-Umsatz");
            rs.AddNew();
            UmsID++;
            rs.SetLong("ID", UmsID);
            rs.SetLong("KontoID", KontoID);
            rs.SetLong("BankLand", 2);

            nt = MibelixProcs.TodayHbci();
            rs.SetValue("Buchungsdatum", nt);
            rs.SetValue("AuswDatum", nt);
            rs.SetValue("BuchungsID", nt + "0001");
            rs.SetValue("WertstellungsDatum", nt);
            rs.SetValue("BLZ_Konto", "");
            rs.SetValue("KontoNummer", "");
            rs.SetValue("Name", "");
            rs.SetValue("Betrag", "-400,00");
            rs.SetValue("SaldoNach", "");
            rs.SetValue("Buchungstext", "");
            rs.SetValue("Vwz", "Bausparkonto Kredit-Umsatz");

        }

        /// <summary>
        /// Builds a two-level group tree: groups 1 and 2 have Parent 0, group 3 hangs under 1 and
        /// group 4 under 2. IDs and Nr are fixed.
        /// </summary>
        private static void Gruppen()
        {
            RecordSet rs = new RecordSet("SELECT * FROM Gruppen", User.Db);

            rs.AddNew();
            rs.SetLong("ID", 1);
            rs.SetLong("Nr", 1);
            rs.SetLong("Typ", -1);
            rs.SetValue("Name", "Hauptgruppe1");
            rs.SetLong("Parent", 0);

            rs.AddNew();
            rs.SetLong("ID", 2);
            rs.SetLong("Nr", 2);
            rs.SetLong("Typ", -1);
            rs.SetValue("Name", "Hauptgruppe2");
            rs.SetLong("Parent", 0);

            rs.AddNew();
            rs.SetLong("ID", 3);
            rs.SetLong("Nr", 3);
            rs.SetLong("Typ", -1);
            rs.SetValue("Name", "Untergruppe1");
            rs.SetLong("Parent", 1);

            rs.AddNew();
            rs.SetLong("ID", 4);
            rs.SetLong("Nr", 4);
            rs.SetLong("Typ", -1);
            rs.SetValue("Name", "Untergruppe2");
            rs.SetLong("Parent", 2);

            rs.Update();
            rs.Close();
        }
        /// <summary>
        /// Stores one bank message in Daten under the next datenID, tied to BankID and dated now.
        /// </summary>
        private static void KIM(int BankID, ref int datenID)
        {

            RecordSet rs = new RecordSet("SELECT * FROM Daten", User.Db);

            rs.AddNew();
            datenID++;
            rs.SetLong("ID", datenID);
            rs.SetLong("Typ", (long)enumDaten.Daten_KIM);
            rs.SetValue("Titel", "Änderung HBCI-Sicherheitsprofil");
            rs.SetValue("Daten", "Wichtige Änderung an Ihrem HBCI-Zugangsmedium\n" +
                "\n" +
                "Die Sicherheit im HBCI wird größtenteils durch die Schlüssellänge und das Verschlüsselungsverfahren des jeweiligen Sicherheitsmediums bestimmt. Zur Erhöhung der Sicherheit bei der HBCI-Kommunikation haben wir beschlossen, die Empfehlung des Bundesamtes für Sicherheit in der Informationstechnik (BSI - www.bsi.de), neue Sicherheitsprofile im HBCI einzuführen, umzusetzen.\n" +
                "\n" +
                "Daher ist es notwendig, dass Sie bis zum 01.09.2009 für Ihren elektronischen Schlüssel einen Profil- bzw. Mediumwechsel durchführen, bei dem Ihr aktueller Schlüssel gegen einen neuen mit höherer Verschlüsselung ausgetauscht wird.\n" +
                "\n" +
                "Voraussetzung ist, dass Ihre Software die neuen Schlüssellängen (RDH-9 bzw. RDH-10) unterstützt. Nähere Informationen, ob Ihr Softwareprodukt die neuen Sicherheitsprofile unterstützt, erfahren Sie über Ihren Hersteller.\n" +
                "\n" +
                "Umstellungsanleitungen zu den gängigen Finanzsoftwareprodukten finden Sie auf unseren Internetseiten oder wenden Sie sich hierzu direkt an Ihren Hersteller. Arbeiten Sie aktuell mit einer HBCI-Karte, so bestellen Sie vor der Umstellung eine neue Karte über die Bank. Arbeiten Sie über einen Wechseldatenträger/ Diskette, so können Sie den Wechsel sofort vornehmen.\n" +
                "\n" +
                "Bitte beachten Sie, dass Sie den Profilwechsel bis spätestens 01.09.2009 durchgeführt haben, danach verlieren alte Sicherheitsprofile Ihre Gültigkeit und Sie können ab diesem Zeitpunkt kein Online Banking mehr durchführen.\n" +
                "\n" +
                "Mit freundlichen Grüßen\n" +
                "\n" +
                "Ihre Bank");
            // Flag is set to 0 for this message row.
            rs.SetLong("Flag", 0);
            rs.SetLong("BankID", BankID);
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());
            rs.Update();
            rs.Close();
        }
        /// <summary>
        /// The record set is opened filtered on the creditor-ID type, and the new row gets the next
        /// datenID. Both creditor IDs are stored tab-separated in one Daten field.
        /// </summary>
        private static void GläubigerID(ref int datenID)
        {
            RecordSet rs = new RecordSet("select * from Daten where Typ = " + ((int)enumDaten.Daten_GläubigerID).ToString(), User.Db);
            rs.AddNew();
            datenID++;
            rs.SetLong("ID", datenID);
            rs.SetValue("Titel", "");
            rs.SetLong("Typ", (int)enumDaten.Daten_GläubigerID);
            rs.SetValue("Daten", GID_1 + "\t" + GID_2);
            rs.Update();
            rs.Close();
        }
        /// <summary>
        /// Stores two exemption entries in one Daten row. Each entry has '~'-separated fields, the
        /// last three empty, and ends with a tab.
        /// </summary>
        private static void Freistell(ref int datenID)
        {
            string Buffer = "Sparkasse~400,00~Freistellbetrag für Sparkasse~~~\t";
            Buffer += "Volksbank~400,00~Freistellbetrag für Volksbank~~~\t";
            RecordSet rs = new RecordSet("select * from Daten where Typ = " + ((int)enumDaten.Daten_Freistell).ToString(), User.Db);
            rs.AddNew();
            datenID++;
            rs.SetLong("ID", datenID);
            rs.SetLong("Typ", (int)enumDaten.Daten_Freistell);
            rs.SetValue("Daten", Buffer);
            rs.Update();
            rs.Close();
        }
        /// <summary>
        /// Adds two due invoices for the invoice account: two payment rows that continue ZahlID,
        /// then two Rechnungen rows with local IDs 1 and 2 pointing at those payments. If ZahlID is
        /// 100 on entry, the payments become 101 and 102 and the invoices refer to 101 and 102.
        /// </summary>
        private static void FaelligeRechnung(int KontoID, ref int ZahlID)
        {
            int ID = 0;
            RecordSet rs = new RecordSet("Select * from Zahlungen", User.Db);
            rs.AddNew();
            ZahlID++;
            rs.SetLong("ID", ZahlID);
            rs.SetLong("Nr", ZahlID);
            // Both payments refer to payee 1, the first payee Empfänger created.
            rs.SetLong("EmpfID", 1);
            rs.SetLong("KontoID", KontoID);
            rs.SetLong("Typ", (long)enumNeueZahlung.ZlgTyp__Rechnung);
            rs.SetValue("Betrag", "480,00");
            rs.SetValue("Währung", Währung);
            rs.SetValue("Vwz", "Miete");
            rs.SetValue("TextSchl", "51");
            rs.SetLong("Kategorie", 0);
            rs.SetValue("Erstmals", "");
            rs.SetValue("Letztmals", "");
            rs.SetLong("Turnus", 0);
            rs.SetValue("NextTermin", MibelixProcs.TodayHbci());
            rs.SetValue("EndToEndId", "End_To_End_ID");
            rs.SetValue("Notiz", "Notizen");


            rs.AddNew();
            ZahlID++;
            rs.SetLong("ID", ZahlID);
            rs.SetLong("Nr", ZahlID);
            rs.SetLong("EmpfID", 1);
            rs.SetLong("KontoID", KontoID);
            rs.SetLong("Typ", (long)enumNeueZahlung.ZlgTyp__Rechnung);
            rs.SetValue("Betrag", "188,99");
            rs.SetValue("Währung", Währung);
            rs.SetValue("Vwz", "Autoversicherung");
            rs.SetValue("TextSchl", "51");
            rs.SetLong("Kategorie", 0);
            rs.SetValue("Erstmals", MibelixProcs.TodayHbci());
            rs.SetValue("Letztmals", "");
            rs.SetLong("Turnus", 0);
            rs.SetValue("NextTermin", MibelixProcs.TodayHbci());
            rs.SetValue("EndToEndId", "End_To_End_ID");
            rs.SetValue("Notiz", "Meine Notizen");

            rs.Update();
            rs.Close();

            // The same object is reopened on the invoice table after the payments have been
            // written.
            rs.Open("select * from Rechnungen", User.Db);
            rs.AddNew();
            ID++;
            rs.SetLong("ID", ID);
            rs.SetLong("KontoID", KontoID);
            rs.SetLong("EmpfID", 1);
            // ZahlID - 1 is the first of the two payments just added; the second invoice below
            // uses ZahlID itself.
            rs.SetLong("ZahlID", ZahlID - 1);
            rs.SetLong("Typ", 1);
            rs.SetValue("Skonto", "2,50");
            // Discount deadline ten days ahead, due date twenty days ahead, for both invoices.
            rs.SetValue("SkontoDatum", MibelixProcs.ConvDate2Hbci(System.DateTime.Today.AddDays(10)));
            rs.SetValue("Faellig", MibelixProcs.ConvDate2Hbci(System.DateTime.Today.AddDays(20)));
            rs.SetValue("Notiz", "Meine Notiz");
            rs.SetLong("Flags", 2);

            rs.AddNew();
            ID++;
            rs.SetLong("ID", ID);
            rs.SetLong("KontoID", KontoID);
            rs.SetLong("EmpfID", 1);
            rs.SetLong("ZahlID", ZahlID);
            rs.SetLong("Typ", 1);
            rs.SetValue("Skonto", "3,00");
            rs.SetValue("SkontoDatum", MibelixProcs.ConvDate2Hbci(System.DateTime.Today.AddDays(10)));
            rs.SetValue("Faellig", MibelixProcs.ConvDate2Hbci(System.DateTime.Today.AddDays(20)));
            rs.SetValue("Notiz", "Meine Notiz");
            rs.SetLong("Flags", 2);


            rs.Update();
            rs.Close();
        }
        /// <summary>
        /// Adds four account-independent payments (KontoID 0) for payees 1 to 4, two standing and
        /// two scheduled. Each continues ZahlID and has its next date one month ahead.
        /// </summary>
        private static void MultiPay(ref int ZahlID)
        {
            RecordSet zlg = new RecordSet("Select * from Zahlungen", User.Db);
            zlg.AddNew();
            ZahlID++;
            zlg.SetLong("ID", ZahlID);
            zlg.SetLong("Nr", 1);
            zlg.SetLong("EmpfID", 1);
            zlg.SetLong("KontoID", 0);
            zlg.SetLong("Typ", (long)enumNeueZahlung.ZlgTyp__Dauerauftrag);
            zlg.SetValue("Betrag", "38,50");
            zlg.SetValue("Währung", Währung);
            zlg.SetValue("Vwz", "Wartung");
            zlg.SetValue("TextSchl", "51");
            zlg.SetValue("Erstmals", MibelixProcs.TodayHbci());
            zlg.SetValue("Letztmals", "");
            zlg.SetLong("Turnus", 1);
            zlg.SetValue("NextTermin", MibelixProcs.ConvDate2Hbci(System.DateTime.Today.AddMonths(1)));
            zlg.SetLong("Gruppe", 0);
            zlg.SetLong("Kategorie", 0);

            zlg.AddNew();
            ZahlID++;
            zlg.SetLong("ID", ZahlID);
            zlg.SetLong("Nr", 2);
            zlg.SetLong("EmpfID", 2);
            zlg.SetLong("KontoID", 0);
            zlg.SetLong("Typ", (long)enumNeueZahlung.ZlgTyp__Dauerauftrag);
            zlg.SetValue("Betrag", "125,00");
            zlg.SetValue("Währung", Währung);
            zlg.SetValue("Vwz", "Wartung Software");
            zlg.SetValue("TextSchl", "51");
            zlg.SetValue("Erstmals", MibelixProcs.TodayHbci());
            zlg.SetValue("Letztmals", "");
            zlg.SetLong("Turnus", 1);
            zlg.SetValue("NextTermin", MibelixProcs.ConvDate2Hbci(System.DateTime.Today.AddMonths(1)));
            zlg.SetLong("Gruppe", 0);
            zlg.SetLong("Kategorie", 0);

            zlg.AddNew();
            ZahlID++;
            zlg.SetLong("ID", ZahlID);
            zlg.SetLong("Nr", 2);
            zlg.SetLong("EmpfID", 3);
            zlg.SetLong("KontoID", 0);
            zlg.SetLong("Typ", (long)enumNeueZahlung.ZlgTyp__Terminauftrag);
            zlg.SetValue("Betrag", "19,99");
            zlg.SetValue("Währung", Währung);
            zlg.SetValue("Vwz", "Wartung");
            zlg.SetValue("TextSchl", "51");
            zlg.SetValue("Erstmals", MibelixProcs.TodayHbci());
            zlg.SetValue("Letztmals", "");
            zlg.SetLong("Turnus", 1);
            zlg.SetValue("NextTermin", MibelixProcs.ConvDate2Hbci(System.DateTime.Today.AddMonths(1)));
            zlg.SetLong("Gruppe", 0);
            zlg.SetLong("Kategorie", 0);

            zlg.AddNew();
            ZahlID++;
            zlg.SetLong("ID", ZahlID);
            zlg.SetLong("Nr", 2);
            zlg.SetLong("EmpfID", 4);
            zlg.SetLong("KontoID", 0);
            zlg.SetLong("Typ", (long)enumNeueZahlung.ZlgTyp__Terminauftrag);
            zlg.SetValue("Betrag", "49,75");
            zlg.SetValue("Währung", Währung);
            zlg.SetValue("Vwz", "Telefon");
            zlg.SetValue("TextSchl", "51");
            zlg.SetValue("Erstmals", MibelixProcs.TodayHbci());
            zlg.SetValue("Letztmals", "");
            zlg.SetLong("Turnus", 1);
            zlg.SetValue("NextTermin", MibelixProcs.ConvDate2Hbci(System.DateTime.Today.AddMonths(1)));
            zlg.SetLong("Gruppe", 0);
            zlg.SetLong("Kategorie", 0);

            zlg.Update();
            zlg.Close();

        }
        /// <summary>
        /// Adds two more collective debit headers with IDs continuing after Sammel's three, e.g. 4
        /// and 5, typed by the value 10 noted below. No single entries are written for them, so
        /// their counts and totals are fixed values only.
        /// </summary>
        private static void SammelBestand(int KontoID, ref int sammelID)
        {
            RecordSet rs = new RecordSet("SELECT * FROM Sammelaufträge", User.Db);

            rs.AddNew();
            sammelID++;
            rs.SetLong("ID", sammelID);
            rs.SetLong("KontoID", KontoID);
            rs.SetValue("Kennung", "HKDMC");
            rs.SetLong("Status", 0);
            rs.SetLong("Typ", 10); //E-LOS, XML 2 Sammel-Lastschrift-Datei
            rs.SetValue("Name", "Sammellastschrift");
            rs.SetLong("Anzahl", 3);
            rs.SetValue("Betrag", "180,00");
            rs.SetValue("Währung", Währung);
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());
            rs.SetValue("RefNr", KontoNr);
            rs.SetValue("AusfDatum", MibelixProcs.ConvDate2Hbci(System.DateTime.Today.AddDays(10)));
            rs.SetLong("AuftragsID", 1);

            rs.AddNew();
            sammelID++;
            rs.SetLong("ID", sammelID);
            rs.SetLong("KontoID", KontoID);
            rs.SetValue("Kennung", "HKDMC");
            rs.SetLong("Status", 0);
            rs.SetLong("Typ", 10); //E-LOS, XML
            rs.SetValue("Name", "Sammellastschrift");
            rs.SetLong("Anzahl", 7);
            rs.SetValue("Betrag", "2140,85");
            rs.SetValue("Währung", Währung);
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());
            rs.SetValue("RefNr", "987654321");
            rs.SetValue("AusfDatum", MibelixProcs.ConvDate2Hbci(System.DateTime.Today.AddDays(14)));
            rs.SetLong("AuftragsID", 2);

            rs.Update();
            rs.Close();
        }
        /// <summary>
        /// Stores three predefined evaluations for one account in Auswertungen, each under the next
        /// datenID. Each record is 16 fields joined with NUL and followed by CRLF; the first two
        /// share the same option string.
        /// </summary>
        private static void SaveDemoAuswertung(int KontoID, ref int datenID)
        {
            // The array has 17 slots but only 0 to 15 are filled. Join writes the null last slot
            // as empty text, so each record ends with a NUL just before the CRLF.
            string[] sA = new string[17];
            string sAuswTyp;

            const string cBool = "false";
            string sEA_MMJ;

            //DEMO1
            string cKonten = "";
            RecordSet rs = new RecordSet("SELECT * FROM Konten", User.Db);
            rs.MoveFirst();
            while (!rs.EOF)
            {
                if (rs.GetLong("KontoTyp") == (long)enumKontoTyp.KtoTyp__Giro || rs.GetLong("KontoTyp") == (long)enumKontoTyp.KtoTyp__OffLine)
                    cKonten += rs.GetLong("ID").ToString() + ";";
                rs.MoveNext();
            }
            rs.Close();

            //DEMO2
            RecordSet rs2 = new RecordSet("SELECT * FROM Auswertungen", User.Db);
            sEA_MMJ = "0;1;0;1;0;0;0;";
            sA[0] = "Einnahmen Ausgaben";
            sA[1] = KontoID.ToString();
            sA[2] = "0"; //Format AED 
            sA[3] = "1"; //Format Prozent
            // The evaluation period runs from twelve months before today to now, converted by
            // ConvDate2String.
            sA[4] = MibelixProcs.ConvDate2String(System.DateTime.Today.AddMonths(-12));
            sA[5] = MibelixProcs.ConvDate2String(DateTime.Now);
            sA[6] = "Falsch"; //DisableZellen        
            sA[7] = " ";
            sA[8] = " ";
            sA[9] = "10"; //PageBreak
            sA[10] = KontoID.ToString();
            sA[11] = sEA_MMJ;
            sA[12] = "";
            sA[13] = System.Convert.ToString(true); //ProzentJa
            sA[14] = cBool; //EA_Konto;
            sA[15] = cBool;
            sAuswTyp = string.Join("\0", sA);

            rs2.AddNew();
            datenID++;
            rs2.SetLong("ID", datenID);
            rs2.SetValue("Titel", sA[0]); //sName
            rs2.SetLong("Typ", (long)enumDaten.Daten_AuswertungStandard);
            sAuswTyp += "\r\n";
            rs2.SetValue("Daten", sAuswTyp);
            rs2.SetValue("Datum", MibelixProcs.TodayHbci());
            rs2.SetLong("Grafik", 1);

            sA[0] = "Kontostand";
            sA[1] = KontoID.ToString();
            sA[2] = "1";  //gew. Linien
            sA[3] = "1";  //%
            sA[4] = MibelixProcs.ConvDate2String(System.DateTime.Today.AddMonths(-12));
            sA[5] = MibelixProcs.ConvDate2String(DateTime.Now);
            sA[6] = "Falsch"; //DisableZellen
            sA[7] = " ";
            sA[8] = " ";
            sA[9] = "10";
            sA[10] = KontoID.ToString();
            sA[11] = sEA_MMJ;
            sA[12] = "";
            sA[13] = System.Convert.ToString(true); //ProzentJa
            sA[14] = cBool;
            sA[15] = cBool;
            sAuswTyp = string.Join("\0", sA);
            rs2.AddNew();
            datenID++;
            rs2.SetLong("ID", datenID);
            rs2.SetValue("Titel", sA[0]); //sName
            rs2.SetLong("Typ", (long)enumDaten.Daten_Auswertung_KontoLinie);
            sAuswTyp += "\r\n";
            rs2.SetValue("Daten", sAuswTyp);
            rs2.SetValue("Datum", MibelixProcs.TodayHbci());
            rs2.SetLong("Grafik", 1);

            // The third evaluation uses a different option string, a tab-separated category list
            // in field 7 and a period label in field 9.
            sEA_MMJ = "0;1;28;1;1;0;0;"; //-Datum-Typ-GruppenNr-Format-%-Sel_Kontakte-SelSchl-
            sA[0] = "Kategorien";
            sA[1] = KontoID.ToString();
            sA[2] = "2";  //Format
            sA[3] = "1";  //% Alt
            sA[4] = MibelixProcs.ConvDate2String(System.DateTime.Today.AddMonths(-12));
            sA[5] = MibelixProcs.ConvDate2String(DateTime.Now);
            sA[6] = "Falsch"; //DisableZellen
            sA[7] = "1\t13\t3\t22\t\t5\t7\t29\t30\t"; //Kategorien;
            sA[8] = "0"; //Kontoart
            sA[9] = "letzte 12 Monate";
            sA[10] = KontoID.ToString();
            sA[11] = sEA_MMJ;
            sA[12] = "";
            sA[13] = System.Convert.ToString(true); //ProzentJa;
            sA[14] = cBool; //EA_Konto;
            sA[15] = cBool;
            sAuswTyp = string.Join("\0", sA);
            rs2.AddNew();
            datenID++;
            rs2.SetLong("ID", datenID);
            rs2.SetValue("Titel", sA[0]); //sName
            rs2.SetLong("Typ", (long)enumDaten.Daten_AuswertungVgl);
            sAuswTyp += "\r\n";
            rs2.SetValue("Daten", sAuswTyp);
            rs2.SetValue("Datum", MibelixProcs.TodayHbci());
            rs2.SetLong("Grafik", 1);
            rs2.Update();
            rs2.Close();
        }
        /// <summary>
        /// Adds two payment-traffic summary rows with fixed IDs 1 and 2 for one account, one credit
        /// and one debit. ErstellDatum joins date and time with ':'.
        /// </summary>
        private static void Zahlungsverkehr(int KontoID)
        {
            RecordSet rs = new RecordSet("SELECT * FROM Zahlungsverkehr", User.Db);
            rs.AddNew();
            rs.SetLong("ID", 1);
            rs.SetLong("Flags", 0);
            rs.SetLong("KontoID", KontoID);
            rs.SetLong("Status", 0);
            rs.SetLong("Anzahl", 1);
            rs.SetValue("Betrag", "1234,50");
            rs.SetValue("AuftragsId", "ID-123456");
            rs.SetValue("GutLast", "Gutschrift");
            rs.SetValue("AusführungsDatum", MibelixProcs.TodayHbci());
            rs.SetValue("ErstellDatum", MibelixProcs.TodayHbci() + ":" + MibelixProcs.NowHbci());
            rs.SetValue("Einreichername", "Name des Einreichers");
            rs.SetValue("DateiId", "Datei ID-123456");
            rs.SetValue("HashWert", "HashWert");
            rs.SetValue("ZusatzInfo", "Zusätzliche Informationen zu diesem Zahlungs-Satz");

            rs.AddNew();
            rs.SetLong("ID", 2);
            rs.SetLong("Flags", 0);
            rs.SetLong("KontoID", KontoID);
            rs.SetLong("Status", 0);
            rs.SetLong("Anzahl", 2);
            rs.SetValue("Betrag", "4530,20");
            rs.SetValue("AuftragsId", "ID-6789");
            rs.SetValue("GutLast", "Lastschrift");
            rs.SetValue("AusführungsDatum", MibelixProcs.TodayHbci());
            rs.SetValue("ErstellDatum", MibelixProcs.TodayHbci() + ":" + MibelixProcs.NowHbci());
            rs.SetValue("Einreichername", "Name des Einreichers");
            rs.SetValue("DateiId", "Datei ID-123456");
            rs.SetValue("HashWert", "HashWert");
            rs.SetValue("ZusatzInfo", "Zusätzliche Informationen zu diesem Zahlungs-Satz");
            rs.Update();
            rs.Close();
        }
        /// <summary>
        /// Adds two monthly contract rows with fixed IDs 1 and 2 and no account link (KontoID 0).
        /// Each is told apart by its itemType number and Vertragsart text.
        /// </summary>
        private static void Vertraege()
        {
            RecordSet rs2 = new RecordSet("SELECT * FROM Vertraege", User.Db);
            rs2.AddNew();
            rs2.SetLong("ID", 1);
            rs2.SetLong("Flags", 0);
            rs2.SetLong("KontoID", 0);
            rs2.SetLong("Status", 0);
            rs2.SetLong("Kategorie", 0);
            rs2.SetValue("Betrag", "134,50");
            rs2.SetValue("Buchung", MibelixProcs.TodayHbci());
            rs2.SetLong("Turnus", 1);
            rs2.SetLong("itemType", 5);
            rs2.SetValue("Vertragsart", "eKfzVersicherung");
            rs2.SetValue("Name", "ABC Versicherung");
            rs2.SetValue("Vwz", "Autoversicherung");
            rs2.SetValue("Notiz", "Notiz zu Vertrag 1");
            rs2.SetValue("Zeiteinheit", "M");

            rs2.AddNew();
            rs2.SetLong("ID", 2);
            rs2.SetLong("Flags", 0);
            rs2.SetLong("KontoID", 0);
            rs2.SetLong("Status", 0);
            rs2.SetLong("Kategorie", 0);
            rs2.SetValue("Betrag", "49,50");
            rs2.SetValue("Buchung", MibelixProcs.TodayHbci());
            rs2.SetLong("Turnus", 1);
            rs2.SetLong("itemType", 38);
            rs2.SetValue("Vertragsart", "eTelefonInternet");
            rs2.SetValue("Name", "Telefonanbieter");
            rs2.SetValue("Vwz", "Internet und Telefon");
            rs2.SetValue("Notiz", "Notiz zu Vertrag 2");
            rs2.SetValue("Zeiteinheit", "M");
            rs2.Update();
            rs2.Close();
        }
    }
}
