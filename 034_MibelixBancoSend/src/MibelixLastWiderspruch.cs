/*
 * Fetches the SEPA direct debits that can still be returned for one account and shows them to the
 * user. BestandHolen fills the shared Global state (accounts, owner window, bank ID, admin
 * objects) and stores the account ID and display flag in fields. It then passes DoHKDSB to
 * Global.ShowNewConnWin. DoHKDSB reads those fields and globals back, loads the access data and
 * runs a MibelixDialogLastWiderspruch. On a response it opens frmBestandLast, or reports that no
 * debits came back. Because the worker takes all its inputs from fields and Global, BestandHolen
 * must set them before calling ShowNewConnWin.
 */
using System;
using System.Windows;

using Mibelix.Banco.Option;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Db;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Send
{
    public class MibelixLastWiderspruch
    {
        /// <summary>
        /// Account ID handed from BestandHolen to DoHKDSB, which uses it to look the account up
        /// again in Global.Konten.
        /// </summary>
        int mKontoID = 0;
        /// <summary>
        /// Set per call by BestandHolen and passed unchanged to frmBestandLast when the list is
        /// shown.
        /// </summary>
        bool mNurBestand = false;

        /// <summary>
        /// Holt die rückgabefähigen Lastschriften
        /// </summary>
        public bool BestandHolen (int BankID, int KontoID, Connection dB, MibelixKonten konten, Window owner, bool NurBestand)
        {
            // The log is cleared first so that it holds only the entries of this fetch.
            Log.Clear();
            Log.Titel = "Lastschriften abrufen";
            Log.Add("LastWiderspruch: Bestand holen");
            Global.Konten = konten; // Konten für HBCI verfügbar machen
            Global.Owner = owner;
            Global.BankId = BankID;
            mKontoID = KontoID;

            mNurBestand = NurBestand;
            Log.Add("LastWiderspruch: SetAdminObjects");
            // SetAdminObjects returns the bank object for BankID. The account is added to it only
            // when KontoID is found, with both numeric arguments zero.
            clsBank bank = Global.SetAdminObjects(dB, BankID);

            KontoDaten abl = konten.ItemByID(KontoID);
            if (abl != null)
                bank.AddKonto(abl, 0d, 0d);

            Global.LogFileName = BralaLia.Setting.PathLogfile;
            Log.Add("LastWiderspruch: ShowNewConnWin");
            // DoHKDSB is the work handed over here. Once this returns, the connection window
            // reference is dropped, the log is written to the database and the globals are cleared
            // before the result is read.
            Global.ShowNewConnWin(DoHKDSB);
            Global.frmConn = null;
            clsDb.WriteLogToDb();

            Global.ClearGlobalObjects();

            return Global.Result;
        }

        /// <summary>
        /// Worker for BestandHolen. Global.Result starts false and becomes true only when the
        /// dialog reaches at least the Response status, so any failure before that point leaves it
        /// false.
        /// </summary>
        private void DoHKDSB()
        {
            try
            {
                Global.Result = false;
                Log.Add("LastWiderspruch: BankID = " + Global.BankId.ToString());

                // If the bank is not in Global.BankSend, a bare clsBank carrying only the ID is
                // used, so access data can still be looked up by that ID.
                clsBank bank = Global.BankSend.ItemByid(Global.BankId);
                if (bank == null)
                {
                    Log.Add("DoHbciAdmin: Bank = null");
                    bank = new clsBank();
                    bank.BankID = Global.BankId;
                }

                // The account is found again by mKontoID. Its number, BLZ, subaccount, IBAN and
                // BIC are copied into a new MibelixKonto for the dialog.
                KontoDaten abl = Global.Konten.ItemByID(mKontoID);

                MibelixKonto ktodaten = new MibelixKonto();
                ktodaten.Nummer = abl.KontoNummer;
                ktodaten.BLZ = abl.BLZ_Konto;
                ktodaten.Unterkonto = abl.UnterKonto;
                ktodaten.IBAN = abl.IBAN;
                ktodaten.BIC = abl.BIC;

                Log.Titel = "Bestand Lastschriften abrufen";
                Log.Aktion("Bestand rückgabefähiger SEPA-Lastschriften holen");
                MibelixZugang conn = new MibelixZugang();
                // If no access data is found, no dialog is sent and Global.Result stays
                // false.
                if (clsDb.HbSetZugangByID(conn, bank, true))
                {
                    MibelixDialogLastWiderspruch dlg = new MibelixDialogLastWiderspruch(conn, ktodaten);
                    // Events are attached before Init and removed again on both the send path and
                    // the Init-failure path.
                    MibelixHbciAdmin.AddEvents(dlg);
                    if (dlg.Init())
                    {
                        Log.Add("LastBestand: Send");
                        dlg.SendGetBestand();
                        MibelixHbciAdmin.ClearEvents(dlg);
                        Log.Add("LastBestand: LogAdd");
                        // The dialog's own HBCI log is appended to the shared log after its events
                        // have been removed.
                        Log.HbciLogAdd(dlg.GetLog());
                        Log.Add("LastBestand: Status = " + dlg.Status.ToString());
                        // Statuses are compared by order: Response or any later status counts as
                        // success, and any earlier one goes to the error branch.
                        if (dlg.Status >= DialogStati.Response)
                        {
                            Global.Result = true;
                            Global.Connected = false;
                            Log.Aktion("Sendevorgang beendet");
                            Log.Status("");
                            // The answer is read from the second entry of dlg.Auftraege. Whether
                            // that job has answer segments decides between the list form and a
                            // message box.
                            MibelixHbciAuftrag HA2 = dlg.Auftraege[1];
                            Log.Add("Antwort-Segmente " + HA2.AntwortSegmente.Count.ToString());
                            if (HA2.AntwortSegmente.Count > 0)
                            {
                                Log.Add("Zeige frmBestandLast");
                                // Opens the list modally, so DoHKDSB does not reach its finally
                                // block until the form is closed.
                                frmBestandLast FormBestand = new frmBestandLast(dlg, mNurBestand);
                                FormBestand.ShowDialog();
                            }
                            else
                            {
                                // With no answer segments, the institute's message texts are shown
                                // in the box instead.
                                string Meld = HA2.MeldungsTexte;
                                MessageBox.Show("Es wurden keine Lastschriften zurückgemeldet." + Environment.NewLine + "Meldungen des Instituts:" + Environment.NewLine + Meld,
                                    "Lastschriften abrufen");
                            }
                        }
                        else
                        {
                            // The dialog's error object displays the failure, and the result is
                            // reset to false.
                            dlg.Error.Show("Lastschriften abrufen");
                            Global.Result = false;
                        }
                    }
                    else
                    {
                        MibelixHbciAdmin.ClearEvents(dlg);
                    }
                }
            }
            catch (Exception exc)
            {
                // Any exception is shown with the caption DoHKDSB. Global.Result keeps whatever
                // value it had reached before the throw.
                MessageBox.Show(exc.ToString(), "DoHKDSB");
            }
            finally
            {
                // Runs on every path, since ShowNewConnWin waits for this close.
                Global.frmConn.DoClose();
            }
        }

        /// <summary>
        /// Finished handler with an empty body.
        /// </summary>
        private static void Dlg_Finished(object dialog)
        {
        }

        /// <summary>
        /// Only the description reaches the status line; source is ignored.
        /// </summary>
        private static void Dlg_SocketFehler(string source, string description)
        {
            Log.Status("SocketFehler: " + description);
        }
        /// <summary>
        /// Forwards the dialog's info text to Log.Out.
        /// </summary>
        private static void Dlg_ShowInfo(string sInfo)
        {
            Log.Out(sInfo);
        }

        /// <summary>
        /// Reads the shared Log rather than per-instance state, so it returns whatever the last run
        /// cleared and filled.
        /// </summary>
        public string GetLog { get { return Log.GetLog(); } }

        /// <summary>
        /// Shows a warning box, then appends three HIDSB answer segments with fixed sample values
        /// to the given job. The three segments set the same fields and differ only in date,
        /// recipient name and amount text.
        /// </summary>
        private void TestSegmente(MibelixHbciAuftrag auftrag)
        {
            MessageBox.Show("Test-Daten!","Lastschriften",MessageBoxButton.OK,MessageBoxImage.Exclamation);
            MibelixSegment ALs = new MibelixSegment("HIDSB", 1);
            ALs.SetValue(Elements.PEDBetragZu, SubElements.PDBetrag_Datum, "20230101");
            ALs.SetValue(Elements.PNTZuName1, "Name des Empfängers 1");
            ALs.SetValue(Elements.PAPAbweichenderZahlungsempfänger, SubElements.PAPKonto_IBAN, "DE1234567890123456");
            ALs.SetValue(Elements.PAPAbweichenderZahlungsempfänger, SubElements.PAPKonto_Unterkonto, "DE1234567890123456");
            ALs.SetValue(Elements.PNTVerwendungszweck, "VWZ Test-Lastschrift");
            ALs.SetValue(Elements.PNTLief_Auftr_Original, SubElements.PNTAnzahlEinzelbetraege, "123,45");
            ALs.SetValue(Elements.PNTLief_Auftr_Original, SubElements.PNTWaehrung, "EUR");
            ALs.SetValue(Elements.PNTGVCode, "Code");
            ALs.SetValue(Elements.PNTBeguenstigterID, "Mandats-Ref");
            ALs.SetValue(Elements.PNTEndIBAN, "GID");
            auftrag.AntwortSegmente.Add(ALs);

            ALs = new MibelixSegment("HIDSB", 1);
            ALs.SetValue(Elements.PEDBetragZu, SubElements.PDBetrag_Datum, "20230202");
            ALs.SetValue(Elements.PNTZuName1, "Name des Empfängers 2");
            ALs.SetValue(Elements.PAPAbweichenderZahlungsempfänger, SubElements.PAPKonto_IBAN, "DE1234567890123456");
            ALs.SetValue(Elements.PAPAbweichenderZahlungsempfänger, SubElements.PAPKonto_Unterkonto, "DE1234567890123456");
            ALs.SetValue(Elements.PNTVerwendungszweck, "VWZ Test-Lastschrift");
            ALs.SetValue(Elements.PNTLief_Auftr_Original, SubElements.PNTAnzahlEinzelbetraege, "234,45");
            ALs.SetValue(Elements.PNTLief_Auftr_Original, SubElements.PNTWaehrung, "EUR");
            ALs.SetValue(Elements.PNTGVCode, "Code");
            ALs.SetValue(Elements.PNTBeguenstigterID, "Mandats-Ref");
            ALs.SetValue(Elements.PNTEndIBAN, "GID");
            auftrag.AntwortSegmente.Add(ALs);

            ALs = new MibelixSegment("HIDSB", 1);
            ALs.SetValue(Elements.PEDBetragZu, SubElements.PDBetrag_Datum, "20230303");
            ALs.SetValue(Elements.PNTZuName1, "Name des Empfängers 3");
            ALs.SetValue(Elements.PAPAbweichenderZahlungsempfänger, SubElements.PAPKonto_IBAN, "DE1234567890123456");
            ALs.SetValue(Elements.PAPAbweichenderZahlungsempfänger, SubElements.PAPKonto_Unterkonto, "DE1234567890123456");
            ALs.SetValue(Elements.PNTVerwendungszweck, "VWZ Test-Lastschrift");
            ALs.SetValue(Elements.PNTLief_Auftr_Original, SubElements.PNTAnzahlEinzelbetraege, "345,45");
            ALs.SetValue(Elements.PNTLief_Auftr_Original, SubElements.PNTWaehrung, "EUR");
            ALs.SetValue(Elements.PNTGVCode, "Code");
            ALs.SetValue(Elements.PNTBeguenstigterID, "Mandats-Ref");
            ALs.SetValue(Elements.PNTEndIBAN, "GID");
            auftrag.AntwortSegmente.Add(ALs);

        }
    }
}
