/*
 * Changes the PIN. Send queues the dialog initialisation, then one order whose message carries the
 * new PIN in an HKPAE segment followed by an HKTAN process-4 segment, and starts sending.
 * ResponseReceived parses every reply and copies the order status into the dialog only for the
 * HKPAE order.
 */
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Hbci
{
	public class MibelixDialogPinAendern : MibelixDialogStandard
	{

		public MibelixDialogPinAendern(MibelixZugang ZugangsDaten)
			: base(ZugangsDaten)
		{
		}

		//
		// neuePin ist die neue persönliche Identifikation (PIN)
		//
		public void Send(string neuePin)
		{
			// The dialog initialisation is queued before the PIN order so it is sent first.
			AddDlgInit();
			MibelixHbciAuftrag auftrag = new MibelixHbciAuftrag();
			MibelixNachricht nachricht;
			// The message class follows the access type: PIN/TAN or file-based.
			if (Zugang.IsPinTan)
				nachricht = new MibelixNachrichtPinTan(Zugang, SendData, Bpd);
			else
				nachricht = new MibelixNachrichtDatei(Zugang, SendData, Bpd);
			MibelixSegment seg = new MibelixSegment("HKPAE", Bpd);
			seg.SetValue(Elements.PIN, neuePin);
			nachricht.Segmente.Add(seg);
			// Marked as needing a TAN before the bank's reply is seen; the HITAN evaluation in
			// clsTAN can clear this flag again.
			auftrag.HasTanToSend = true;
			MibelixSegment tanSeg = clsTAN.MakeHKTAN4(Bpd, "HKPAE", AktivesTANVerfahren, Zugang);
			if (tanSeg == null)
				Log.Add("HKTAN-Segment = null !!");
			else
				nachricht.Segmente.Add(tanSeg);
			auftrag.AuftragsNachricht = nachricht;
			auftrag.Kennung = "HKPAE";
			auftrag.Text = "PIN-Änderung";
			auftrag.AuftragsDaten.Kennung = "HKPAE";
			m_Auftraege.Add(auftrag);
			StartSend();
		}

		public override void ResponseReceived(byte[] data, string msg, MibelixHbciAuftrag Auftr)
		{
			MibelixResponse antwort = new MibelixResponse();
			antwort.ParseResponse(data, Auftr, this);
			// The reply to message 1, the dialog initialisation, needs nothing beyond parsing.
			if (SendData.NachrichtenNr == 1)
			{
			}
			else if (Auftr.Kennung == "HKPAE")
			{
				Status = Auftr.Status;
			}
		}
	} // MibelixDialogPinAendern
}
