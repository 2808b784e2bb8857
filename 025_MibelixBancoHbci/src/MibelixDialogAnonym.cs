using Mibelix.Banco.Procs;
using System;
using System.Linq;

namespace Mibelix.Banco.Hbci
{
    /// <summary>
    /// Dialog opened without user credentials, used for bank-wide data before any user is known.
    /// </summary>
    public class MibelixDialogAnonym : MibelixDialogBase
    {
        /// <summary>
        /// Initialisiert einen neuen Dialog vom Typ Anonym
        /// </summary>
        /// <param name="ZugangsDaten">Verbindungs/Zugangsdaten zum Kreditinstitut</param>
        public MibelixDialogAnonym(MibelixZugang ZugangsDaten)
            : base(MibelixDialogTyp.Anonym, ZugangsDaten)
        {
        }

        /// <summary>
        /// Calling with one argument is ambiguous with the constructor above; pass clearLog
        /// explicitly.
        /// </summary>
        public MibelixDialogAnonym(MibelixZugang ZugangsDaten, Boolean clearLog = true)
            : base(MibelixDialogTyp.Anonym, ZugangsDaten, clearLog)
        {
        }

        /// <summary>
        /// Sendet den Aufruf zum Eröffnen des anonymen Dialogs
        /// </summary>
        public void Send()
        {
            //Nachricht erzeugen
            MibelixNachricht msg;
            if (Zugang.IsPinTan)
            {
                msg = new MibelixNachrichtPinTan(Zugang, SendData,Bpd);
            }
            else
            {
                msg = new MibelixNachrichtDatei(Zugang, SendData, Bpd);
            }
            msg.Zugang = Zugang;

            //Identifikation / Nachrichtenkopf
            MibelixSegment ack = new MibelixSegment("HKIDN", Bpd);		//Nachrichtenkopf
            ack.SetValue(Elements._1_45, SubElements._1_66, "280");	//Länderkennung (280 = Deutschland)
            ack.SetValue(Elements._1_45, SubElements._1_57, Zugang.BLZ);	// Bankleizahl
            // Fixed customer ID "9999999999", system ID "0" and status 0 mark the dialog as
            // anonymous.
            ack.SetValue(Elements._1_50, "9999999999");	            //Kundenkennung
            ack.SetValue(Elements._1_51, "0");							//Kundensystem-ID
            ack.SetValue(Elements._1_52, "0");							//Kundensystem-Status
            msg.Segmente.Add(ack);	//an Nachricht anhängen

            //Versionsinformation banküberordnet
            MibelixSegment vvb = new MibelixSegment("HKVVB", Bpd);
            // BPD and UPD version 0, so the bank sends its current parameters.
            vvb.SetValue(Elements._52, 0);
            vvb.SetValue(Elements._2_80, 0);
            vvb.SetValue(Elements._71, 1);
            vvb.SetValue(Elements._2_06, Zugang.Produktkennung);
            vvb.SetValue(Elements._2_07, Globals.Produktversion);
            msg.Segmente.Add(vvb);	//an Nachricht anhängen
			
			
			// PIN TAN Begin HKTAN für anonyme Dialoge brauchen wir hier nicht, weil der gar nicht Pin TAN verwenden kann

            //Neuen Auftrag hinzufügen
            MibelixHbciAuftrag auf = new MibelixHbciAuftrag();
            auf.AuftragsNachricht = msg;
            auf.Text = "Anonymer Dialog";
            auf.Typ = MibelixAuftragsTyp.Anonym;
            m_Auftraege.Add(auf);

            StartSend();
        }

        /// <summary>
        /// Auswertung der Antwortdaten im anonymen Dialog
        /// </summary>
        /// <param name="data">Antwortdaten von der Bank</param>
        public override void ResponseReceived(byte[] data,string msg, MibelixHbciAuftrag Auftr)
        {
            //Antwort parsen
            MibelixResponse res = new MibelixResponse();
            res.ParseResponse(data, Auftr, this);
            if (SendData.NachrichtenNr == 1)
            {
                Status = Auftr.Status;  //sicherstellen, dass Status des Anonym Dialogs immer gesetzt ist
                // Return code 9400 on the first message is downgraded to Warning instead of Error.
                if (Error.Contains(9400))
                {
                    //Falsche PIN . hier können wir anstandslos weiter
                    this.Status = MibelixHbciStatus.Warning;   // nachher wird der Status geändert
                }
                else if (Zugang.BLZ == "50010700")   // Postbank - Anonymer Dialog nicht möglich
                {
                    this.Status = MibelixHbciStatus.Warning;   // nachher wird der Status geändert
                }
            }
        }


    }
}
