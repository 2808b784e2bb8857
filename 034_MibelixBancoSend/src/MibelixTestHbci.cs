/*
 * Runs HBCI jobs for one account through a standard dialog: fetching account statements, sending a
 * payment, and sending a job chosen by its code. Each public method stores its inputs in fields,
 * fills Global with accounts, owner window and bank ID, and hands its worker to
 * Global.ShowNewConnWin. Afterwards it drops the connection window, clears the globals and returns
 * Global.Result. Each worker finds the bank and account, loads access data and puts one
 * MibelixHbciAuftrag into a MibelixDialogStandard. It then wires log, TAN and decoupled-status
 * events and calls Send. Statement answers are parsed into the public Umsaetze, UmsaetzeUngebucht
 * and StatusSegmente fields, and Dlg_Finished closes the connection window.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Mibelix.Banco.Parser;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Send
{
    public class MibelixTestHbci
    {
        #region Umsatzabholung
        /// <summary>
        /// Set by each public method and read by its worker to find the account again in
        /// Global.Konten.
        /// </summary>
        int mKontoID = 0;
        /// <summary>
        /// Job code given to Senden. DoSend uses it for the job and for the log title.
        /// </summary>
        string mKennung = "";
        /// <summary>
        /// Order data given to Zahlung; DoZahlung attaches it to the job.
        /// </summary>
        private MibelixAuftrag mAuftragsDaten;
        /// <summary>
        /// Start date for Abruf and Senden. The end date is always sent empty.
        /// </summary>
        private string mVonDatum;
        /// <summary>
        /// Filled from the unbooked (MT942) part of an HIKAZ answer and null until then. It is not
        /// reset by later calls, so a run without an HIKAZ answer leaves earlier values in place.
        /// </summary>
        public List<MibelixUmsatz> UmsaetzeUngebucht = null;
        /// <summary>
        /// Filled from the booked (MT940) part of an HIKAZ answer, under the same rules as
        /// UmsaetzeUngebucht.
        /// </summary>
        public List<MibelixUmsatz> Umsaetze = null;
        /// <summary>
        /// Status segments of the HKKAZ job, taken even when that job has no answer segments.
        /// </summary>
        public List<MibelixStatusSegment> StatusSegmente = null;

        /// <summary>
        /// Returns Global.Result, which is true only if the worker or the Finished handler set it;
        /// an exception inside DoAbruf leaves it false.
        /// </summary>
        public bool Abruf(int BankID, int KontoID, Connection dB, MibelixKonten konten, Window owner, string vonDatum)
        {
            // Clearing first keeps GetLog limited to this fetch.
            Log.Clear();
            Log.Add("UmsAbruf: Start");
            Global.Konten = konten; // Konten für HBCI verfügbar machen
            Global.Owner = owner;
            Global.BankId = BankID;
            mKontoID = KontoID;

            mVonDatum = vonDatum;

            Log.Add("UmsAbruf: SetObjects");
            Global.SetAdminObjects(dB, BankID);
            Global.LogFileName = BralaLia.Setting.PathLogfile;

            Log.Add("UmsAbruf: ShowNewConnWin");
            // DoAbruf is handed over here. The connection window reference and the globals are
            // cleared before Global.Result is returned.
            Global.ShowNewConnWin(DoAbruf);
            Global.frmConn = null;

            Global.ClearGlobalObjects();

            return Global.Result;
        }

        private void DoAbruf()
        {
            try
            {
                // Reset first, so a failure before the final assignment leaves false unless
                // Dlg_Finished has already set it.
                Global.Result = false;
                Log.Add("UmsAbruf: BankID = " + Global.BankId.ToString());

                // If the bank is not in Global.BankSend, a bare clsBank with only the ID is used
                // to look up the access data.
                clsBank bank = Global.BankSend.ItemByid(Global.BankId);
                if (bank == null)
                {
                    Log.Add("UmsAbruf: Bank = null");
                    bank = new clsBank();
                    bank.BankID = Global.BankId;
                }

                KontoDaten abl = Global.Konten.ItemByID(mKontoID);

                Log.Titel = "Umsätze abrufen";
                Log.Aktion("Umsätze abrufen");
                MibelixZugang conn = new MibelixZugang();
                // Fills conn with the stored access data for this bank.
                clsDb.HbSetZugangByID(conn, bank, true);

                MibelixDialogStandard dlg = new MibelixDialogStandard(conn);
                MibelixHbciAuftrag auftrag = new MibelixHbciAuftrag();
                auftrag.Kennung = "HKKAZ";
                // The same code is copied into the order data. The loop after Send finds this job
                // again by the HKKAZ code.
                auftrag.AuftragsDaten.Kennung = auftrag.Kennung;
                // The account fields are written into the job's own Konto object rather than into
                // a new one.
                MibelixKonto ktodaten = auftrag.AuftragsDaten.Konto;
                ktodaten.Name = abl.KontoName;
                ktodaten.Nummer = abl.KontoNummer;
                ktodaten.BLZ = abl.BLZ_Konto;
                ktodaten.Unterkonto = abl.UnterKonto;
                ktodaten.IBAN = abl.IBAN;
                ktodaten.BIC = abl.BIC;
                auftrag.VonDatum = mVonDatum;
                auftrag.BisDatum = "";

                dlg.Auftraege.Add(auftrag);
                dlg.ShowInfo += Dlg_ShowInfo;
                dlg.SocketFehler += Dlg_SocketFehler;
                // Finished may set Global.Result and always closes the connection window.
                dlg.Finished += Dlg_Finished;
                // TAN entry and decoupled status are handled by clsTAN.
                dlg.EnterTAN += clsTAN.DlgEnterTAN;
                dlg.DecoupledStatus += clsTAN.DecoupledStatusCallback;
                // This subscription is on a static event and is removed once Send returns.
                clsTAN.DecoupledCheckStatusEvent += dlg.DecoupledSendStatusAbfrage;

                try
                {
                    dlg.Send();
                }
                finally
                {
                    clsTAN.DecoupledCheckStatusEvent -= dlg.DecoupledSendStatusAbfrage;
                }

                // Only HKKAZ jobs are read. For each HIKAZ segment, the booked part is parsed as
                // MT940 and the unbooked part as MT942. With several HIKAZ segments, the last
                // one's lists replace the earlier ones.
                foreach (MibelixHbciAuftrag aufgabe in dlg.Auftraege)
                {
                    if (aufgabe.Kennung == "HKKAZ")
                    {
                        if (aufgabe.AntwortSegmente.Count > 0)
                        {
                            foreach (MibelixSegment AwSeg in aufgabe.AntwortSegmente)
                            {
                                if (AwSeg.Kennung == "HIKAZ")
                                {
                                    string gebucht = AwSeg.GetBinaryString(Elements.PNTGebuchteUmsaetze);
                                    MibelixMT940 Umsatzdaten = new MibelixMT940(gebucht);
                                    Umsaetze = Umsatzdaten.Umsaetze;

                                    // UmsaetzeUngebucht
                                    string ungebucht = AwSeg.GetBinaryString(Elements.PNTUngebuchteUmsaetze);
                                    MibelixMT942 UmsatzdatenUngebucht = new MibelixMT942(ungebucht);
                                    UmsaetzeUngebucht = UmsatzdatenUngebucht.Umsaetze;
                                }
                            }
                        }
                        StatusSegmente = aufgabe.StatusSegmente;
                    }
                }
                // Set after a completed Send from the dialog status, matching the check in
                // Dlg_Finished.
                Global.Result = dlg.Status >= DialogStati.Response;
            }
            catch (Exception exc)
            {
                // Exceptions are shown with the caption DoHKDSB, and Global.Result keeps whatever
                // value the dialog events left.
                MessageBox.Show(exc.ToString(), "DoHKDSB");
            }
        }

        /// <summary>
        /// Handler for the dialog's Finished event. For a MibelixDialogBase sender it appends the
        /// HBCI log and sets Global.Result from the status order, where Response or later means
        /// success.
        /// </summary>
        private static void Dlg_Finished(object dialog)
        {
            MibelixDialogBase Dlg = dialog as MibelixDialogBase;
            if (Dlg != null)
            {
                Log.HbciLogAdd(Dlg.GetLog());
                if (Dlg.Status >= DialogStati.Response)
                {
                    Global.Result = true;
                    Global.Connected = false;
                    Log.Aktion("Sendevorgang beendet");
                    Log.Status("");
                }
                else
                {
                    Global.Result = false;
                }
            }
            // Runs even when the sender is not a MibelixDialogBase.
            Global.frmConn.DoClose();
        }

        /// <summary>
        /// Only the description is shown; source is ignored.
        /// </summary>
        private static void Dlg_SocketFehler(string source, string description)
        {
            Log.Status("SocketFehler: " + description);
        }

        /// <summary>
        /// Forwards info text to Log.Out.
        /// </summary>
        private static void Dlg_ShowInfo(string sInfo)
        {
            Log.Out(sInfo);
        }

        /// <summary>
        /// Returns the shared log, not per-instance text.
        /// </summary>
        public string GetLog { get { return Log.GetLog(); } }

        #endregion

        #region Zahlung senden

        /// <summary>
        /// Like Abruf but without a start date; the caller's order data is kept in mAuftragsDaten
        /// for DoZahlung.
        /// </summary>
        public bool Zahlung(int BankID, int KontoID, MibelixAuftrag AuftragsDaten, Connection dB, MibelixKonten konten, Window owner)
        {
            Log.Clear();
            Log.Add("Zahlung: Start");
            Global.Konten = konten; // Konten für HBCI verfügbar machen
            Global.Owner = owner;
            Global.BankId = BankID;
            mKontoID = KontoID;

            mAuftragsDaten = AuftragsDaten; 

            Log.Add("Zahlung: SetObjects");
            Global.SetAdminObjects(dB, BankID);
            Global.LogFileName = BralaLia.Setting.PathLogfile;

            Log.Add("Zahlung: ShowNewConnWin");
            // DoZahlung is handed over here, followed by the same cleanup as Abruf.
            Global.ShowNewConnWin(DoZahlung);
            Global.frmConn = null;

            Global.ClearGlobalObjects();

            return Global.Result;
        }



        private void DoZahlung()
        {
            try
            {
                // Starts false. Within this class, only Dlg_Finished can make it true for a
                // payment.
                Global.Result = false;
                Log.Add("Zahlung: BankID = " + Global.BankId.ToString());

                clsBank bank = Global.BankSend.ItemByid(Global.BankId);
                if (bank == null)
                {
                    Log.Add("Zahlung: Bank = null");
                    bank = new clsBank();
                    bank.BankID = Global.BankId;
                }

                KontoDaten abl = Global.Konten.ItemByID(mKontoID);

                Log.Titel = "Zahlung senden";
                Log.Aktion("Zahlung senden");
                MibelixZugang conn = new MibelixZugang();
                clsDb.HbSetZugangByID(conn, bank, true);

                MibelixDialogStandard dlg = new MibelixDialogStandard(conn);
                MibelixHbciAuftrag auftrag = new MibelixHbciAuftrag();
                // The job code comes from the caller's order data, which becomes the job's
                // AuftragsDaten. Its Konto then receives the account fields, and AuftragGeber is
                // set to the account holder.
                auftrag.Kennung = mAuftragsDaten.Kennung;
                auftrag.AuftragsDaten = mAuftragsDaten;
                MibelixKonto Ktoda = auftrag.AuftragsDaten.Konto;
                Ktoda.Name = abl.KontoName;
                Ktoda.Nummer = abl.KontoNummer;
                Ktoda.BLZ = abl.BLZ_Konto;
                Ktoda.Unterkonto = abl.UnterKonto;
                Ktoda.IBAN = abl.IBAN;
                Ktoda.BIC = abl.BIC;
                auftrag.AuftragsDaten.AuftragGeber = abl.Inhaber;

                dlg.Auftraege.Add(auftrag);
                dlg.ShowInfo += Dlg_ShowInfo;
                dlg.SocketFehler += Dlg_SocketFehler;
                dlg.Finished += Dlg_Finished;
                dlg.EnterTAN += clsTAN.DlgEnterTAN;
                dlg.DecoupledStatus += clsTAN.DecoupledStatusCallback;
                // Subscribed only for the duration of Send and removed in finally, even when Send
                // throws.
                clsTAN.DecoupledCheckStatusEvent += dlg.DecoupledSendStatusAbfrage;

                try
                {
                    // No status check follows Send here, unlike DoAbruf and DoSend.
                    dlg.Send();
                }
                finally
                {
                    clsTAN.DecoupledCheckStatusEvent -= dlg.DecoupledSendStatusAbfrage;
                }

            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.ToString(), "DoHKDSB");
            }
        }

        #endregion Zahlung senden

        #region Senden

        /// <summary>
        /// Generic sender: the caller's Kennung decides which job is sent, and the start date
        /// applies where the job uses it.
        /// </summary>
        public bool Senden(string Kennung, int BankID, int KontoID, Connection dB, MibelixKonten konten, Window owner, string vonDatum)
        {
            Log.Clear();
            Log.Add("Senden: Start");
            Global.Konten = konten; // Konten für HBCI verfügbar machen
            Global.Owner = owner;
            Global.BankId = BankID;
            mKontoID = KontoID;
            mKennung = Kennung;
            mVonDatum = vonDatum;
            Log.Add("Senden: SetObjects");
            Global.SetAdminObjects(dB, BankID);
            Global.LogFileName = BralaLia.Setting.PathLogfile;
            Log.Add("Senden: ShowNewConnWin");
            Global.ShowNewConnWin(DoSend);
            Global.frmConn = null;
            Global.ClearGlobalObjects();
            return Global.Result;
        }

        
        /// <summary>
        /// Worker for Senden; it follows the same steps as DoAbruf but builds the job through
        /// clsFillAuftrag.
        /// </summary>
        private void DoSend()
        {
            try
            {
                Global.Result = false;
                Log.Add("DoSend: BankID = " + Global.BankId.ToString());

                clsBank bank = Global.BankSend.ItemByid(Global.BankId);
                if (bank == null)
                {
                    Log.Add("DoSend: Bank = null");
                    bank = new clsBank();
                    bank.BankID = Global.BankId;
                }

                KontoDaten abl = Global.Konten.ItemByID(mKontoID);

                // Log title and action text come from HbciSegmente.GetSegmentText for the job
                // code.
                Log.Titel = HbciSegmente.GetSegmentText(mKennung);
                Log.Aktion(HbciSegmente.GetSegmentText(mKennung));
                MibelixZugang conn = new MibelixZugang();
                clsDb.HbSetZugangByID(conn, bank, true);

                MibelixDialogStandard dlg = new MibelixDialogStandard(conn);
                // MakeAuftrag builds the job from the account data. The code, the order data's
                // code and both dates are set on it afterwards.
                MibelixHbciAuftrag auftrag = clsFillAuftrag.MakeAuftrag(abl);
                auftrag.Kennung = mKennung;
                auftrag.AuftragsDaten.Kennung = auftrag.Kennung;
                auftrag.VonDatum = mVonDatum;
                auftrag.BisDatum = "";
                dlg.Auftraege.Add(auftrag);
                dlg.ShowInfo += Dlg_ShowInfo;
                dlg.SocketFehler += Dlg_SocketFehler;
                dlg.Finished += Dlg_Finished;
                dlg.EnterTAN += clsTAN.DlgEnterTAN;
                dlg.DecoupledStatus += clsTAN.DecoupledStatusCallback;
                clsTAN.DecoupledCheckStatusEvent += dlg.DecoupledSendStatusAbfrage;
                try
                {
                    dlg.Send();
                }
                finally
                {
                    clsTAN.DecoupledCheckStatusEvent -= dlg.DecoupledSendStatusAbfrage;
                }
                // GetResults changes the result fields only when the job code is HKKAZ. For other
                // codes they keep their previous values.
                GetResults(dlg);
                // As in DoAbruf, the status after Send replaces whatever Dlg_Finished set.
                Global.Result = dlg.Status >= DialogStati.Response;
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.ToString(), "DoHKDSB");
            }
        }
        #endregion
        /// <summary>
        /// Same parsing as in DoAbruf. For the HKKAZ job, each HIKAZ segment overwrites Umsaetze
        /// and UmsaetzeUngebucht, and the job's status segments are kept.
        /// </summary>
        private void GetResults(MibelixDialogStandard dlg)
        {
            foreach (MibelixHbciAuftrag aufgabe in dlg.Auftraege)
            {
                if (aufgabe.Kennung == "HKKAZ")
                {
                    if (aufgabe.AntwortSegmente.Count > 0)
                    {
                        foreach (MibelixSegment AwSeg in aufgabe.AntwortSegmente)
                        {
                            if (AwSeg.Kennung == "HIKAZ")
                            {
                                string gebucht = AwSeg.GetBinaryString(Elements.PNTGebuchteUmsaetze);
                                MibelixMT940 Umsatzdaten = new MibelixMT940(gebucht);
                                Umsaetze = Umsatzdaten.Umsaetze;

                                // UmsaetzeUngebucht
                                string ungebucht = AwSeg.GetBinaryString(Elements.PNTUngebuchteUmsaetze);
                                MibelixMT942 UmsatzdatenUngebucht = new MibelixMT942(ungebucht);
                                UmsaetzeUngebucht = UmsatzdatenUngebucht.Umsaetze;
                            }
                        }
                    }
                    StatusSegmente = aufgabe.StatusSegmente;
                }
            }
        }

    }
}
