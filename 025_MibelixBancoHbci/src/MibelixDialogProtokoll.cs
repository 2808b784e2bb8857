
/*
 * Fetches the status protocol for a date range. Send queues the dialog initialisation and one
 * HKPRO order without a TAN segment, then starts sending; the dialog status is taken from the
 * reply to message 2.
 */
namespace Mibelix.Banco.Hbci
{
	public class MibelixDialogProtokoll : MibelixDialogStandard
	{

		public MibelixDialogProtokoll(MibelixZugang ZugangsDaten) : base(MibelixDialogTyp.Protokoll, ZugangsDaten)
		{
		}

		public void Send(string VonDatum, string BisDatum)
		{
			AddDlgInit();
			MibelixHbciAuftrag auftrag = new MibelixHbciAuftrag();
			MibelixNachricht nachricht;
			if (Zugang.IsPinTan)
				nachricht = new MibelixNachrichtPinTan(Zugang, SendData, Bpd);
			else
				nachricht = new MibelixNachrichtDatei(Zugang, SendData, Bpd);
			MibelixSegment seg = new MibelixSegment("HKPRO", Bpd);
			// Both dates are passed on exactly as given; no format check happens here.
			seg.SetValue(Elements.DATUM_VON, VonDatum);
			seg.SetValue(Elements.DATUM_BIS, BisDatum);
			nachricht.Segmente.Add(seg);
			auftrag.AuftragsNachricht = nachricht;
			auftrag.Kennung = "HKPRO";
			auftrag.Text = "Statusprotokoll abrufen";
			auftrag.AuftragsDaten.Kennung = "HKPRO";
			m_Auftraege.Add(auftrag);
			StartSend();
		}

		public override void ResponseReceived(byte[] data, string msg, MibelixHbciAuftrag Auftr)
		{
			MibelixResponse antwort = new MibelixResponse();
			antwort.ParseResponse(data, Auftr, this);
			// Message 1 is the dialog initialisation; replies numbered above 2 leave Status
			// unchanged.
			if (SendData.NachrichtenNr == 1)
			{
			}
			else if (SendData.NachrichtenNr == 2)
			{
				Status = Auftr.Status;
			}
		}

	} // MibelixDialogProtokoll
}
