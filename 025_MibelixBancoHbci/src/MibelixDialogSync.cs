using Mibelix.Banco.Crypt;
using Mibelix.Banco.Procs;
using System;

namespace Mibelix.Banco.Hbci
{
    /// <summary>
    /// Klasse zum Ausführen eines Synchronisierungsdialoges
    /// </summary>
    public class MibelixDialogSync : MibelixDialogBase
    {
        /// <summary>
        /// Initialisiert einen neuen Dialog vom Typ Sync
        /// </summary>
        /// <param name="ZugangsDaten">Verbindungs/Zugangsdaten zum Kreditinstitut</param>
        public MibelixDialogSync(MibelixZugang ZugangsDaten)
            : base(MibelixDialogTyp.Sync, ZugangsDaten)
        {
        }

        /// <summary>
        /// With clearLog left at its default, a call with one argument is ambiguous with the
        /// constructor above, so callers must pass clearLog explicitly.
        /// </summary>
        public MibelixDialogSync(MibelixZugang ZugangsDaten, Boolean clearLog = true)
           : base(MibelixDialogTyp.Sync, ZugangsDaten, clearLog)
        {
        }


        /// <summary>
        /// Initialisiert einen neuen Dialog vom Typ Sync
        /// </summary>
        /// <param name="secMed">Sicherheitsmedium in dem die Hbci-Kennung-Daten gespeichert sind</param>
        /// <param name="ZugangsDaten">Verbindungs/Zugangsdaten zum Kreditinstitut</param>
        public MibelixDialogSync(MibelixZugang ZugangsDaten, MibelixSecMed secMed)
            : base(MibelixDialogTyp.Sync, ZugangsDaten, secMed)
        {
        }

        /// <summary>
        /// Sendet den Sync Auftrag zur Bank
        /// </summary>
        public void Send()
        {
            // The result of SendSync is not evaluated; the outcome shows up in Status once
            // ResponseReceived has run.
            bool erfolg = false;

            AuftragAktuell = new MibelixHbciAuftrag();

            erfolg = SendSync();


        }



        /// <summary>
        /// Sendet des Auftrag zum Erzeugen der Kundensystem-ID und die Dialognummer
        /// </summary>
        /// <returns></returns>
        private bool SendSync()
        {
            // Resets the access data so the sync starts as an unknown system. The bank then
            // assigns a new customer system ID.
            Zugang.KundenSystemID = "0";       //0 entspricht: KSID noch nicht vorhanden
            Zugang.SignaturID = 0;          //0 entspricht: SignaturID noch nicht vorhanden

            //Nachricht erzeugen
            MibelixNachricht msg;
            if (Zugang.IsPinTan)
            {
                msg = new MibelixNachrichtPinTan(Zugang, SendData, Bpd);
            }
            else
            {
                msg = new MibelixNachrichtDatei(Zugang, SendData, Bpd);
            }

            //Identifikation / Nachrichtenkopf
            MibelixSegment ack = new MibelixSegment("HKIDN", Bpd);		//Nachrichtenkopf
            ack.SetValue(Elements._1_45, SubElements._1_66, "280");		//Länderkennung (280 = Deutschland)
            ack.SetValue(Elements._1_45, SubElements._1_57, Zugang.BLZ);	// Bankleizahl
            ack.SetValue(Elements._1_50, Zugang.KundenID);	//Kundenkennung
            // Sends "0" as the customer system ID and status 1, the request for a new ID.
            ack.SetValue(Elements._1_51, "0");					//Kundensystem-ID
            ack.SetValue(Elements._1_52, "1");					//Kundensystem-Status
            msg.Segmente.Add(ack);  //an Nachricht anhängen

            //Versionsinformation banküberordnet
            MibelixSegment vvb = new MibelixSegment("HKVVB", Bpd);
            // Below 300, HKVVB is sent as segment version 2; otherwise the segment's default
            // version is used.
            if (Zugang.HbciVersion < 300)
                vvb.Version = 2;
            vvb.SetValue(Elements._52, Zugang.BPDVersion);
            vvb.SetValue(Elements._2_80, Zugang.UPDVersion);
            vvb.SetValue(Elements._71, 1);
            vvb.SetValue(Elements._2_06, Zugang.Produktkennung);
            vvb.SetValue(Elements._2_07, Globals.Produktversion);
            msg.Segmente.Add(vvb);	//an Nachricht anhängen

            //Sicherheitsfunktion, Kodierung PIN/TAN (schon bei HKIDN)
            if (Zugang.IsPinTan && Bpd.NeedSCAHKTAN6orHigher) //braucht nur im Schlüsselaustauschdialog einmalig
            {
                //Auftrag kann ohne TAN autorisert werden, pürft das die Bank auch wirklich?
                if (Zugang.TANUse2Schritt && Zugang.TANVerfahren != "999" && Zugang.TANVerfahren != "")
                {
                    string auftr = "HKSYN";
                    // For this bank code the HKTAN references HKIDN instead of HKSYN.
                    if (Zugang.BLZ == "70020270")
                    {
                        Log.Add("Sync für Hypo - HKIDN statt HKSYN");
                        auftr = "HKIDN";
                    }

                    MibelixSegment seg1 = clsTAN.MakeHKTAN4(Bpd, auftr, AktivesTANVerfahren, Zugang);
                   
                    // A missing HKTAN is only logged; the sync is still sent without it.
                    if (seg1 == null)
                    {
                        Log.Add("HKTAN-Segment = null !!");
                    }
                    else
                    {
                        Log.Add(" Sync: TAN-Verfahren = >" + Zugang.TANVerfahren + "<");
                        Log.Add(" Sync: TAN-VerfahrenCount = " + Bpd.TANVerfahren.Count.ToString());
                        msg.Segmente.Add(seg1); //an Nachricht anhängen
                    }
                }
            }

            //Synchronisation
            MibelixSegment syn = new MibelixSegment("HKSYN", Bpd);
            // Versions above 220 use HKSYN version 3, all others version 2.
            if (Zugang.HbciVersion > 220)
                syn.Version = 3;
            else
                syn.Version = 2;
            syn.SetValue(Elements._2_56, 0);		//Synchronisierungsmodus (0=StartDialog, 1=sende SigID)
            // For these media the segment number of HKSYN is forced to 5.
            if (Zugang.Medium == Procs.HbMedium.CHIPCARD || Zugang.Medium == Procs.HbMedium.SOFTPSE)
                syn.Position = 5;                   //Diese Medien überspringen ein Segment (ist bei der Bankensignatur nicht mehr dementsprechend drin)
            msg.Segmente.Add(syn);  //an Nachricht anhängen


            //Neuen Auftrag hinzufügen
            MibelixHbciAuftrag auf = new MibelixHbciAuftrag();
            auf.AuftragsNachricht = msg;
            auf.Kennung = "HKSYN";
            auf.Text = "Synchronisierung";
            // The response is matched by return code, so the job data is keyed as HKTAN rather
            // than HKSYN.
            auf.AuftragsDaten.Kennung = "HKTAN";			//Anders, da sonst Rückgabe = HITAN, aber zum finden wird direkt der Rückmeldecode genutzt!
            m_Auftraege.Add(auf);

            StartSend();

            return true;
        }


        /// <summary>
        /// Auswertung der Antwortdaten im Syncdialog
        /// </summary>
        /// <param name="data">Antwortdaten von der Bank</param>
        public override void ResponseReceived(byte[] data,string msg, MibelixHbciAuftrag Auftr)
        {
            //Antwort parsen
            MibelixResponse res = new MibelixResponse();
            res.ParseResponse(data, Auftr,this);

            // Only the first message's status is copied into the dialog, so later messages such as
            // the dialog end cannot overwrite the sync result.
            if (SendData.NachrichtenNr == 1)
                Status = Auftr.Status;  //sicherstellen, dass Status des HKSYN immer gesetzt ist
        }

    }
}
