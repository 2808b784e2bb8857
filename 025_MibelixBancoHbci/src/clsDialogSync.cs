/*
 * Two dialogs with the same shape. Each Send queues the dialog initialisation plus one order,
 * picks the PIN/TAN or file message class by access type, and starts sending; each
 * ResponseReceived parses the reply and copies the order status from message 2. HKTSY sends card
 * and generator values that must be set on its properties before Send, while HKTAB requests the
 * TAN media.
 */
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Hbci
{
	public class MibelixDialogHKTSY : MibelixDialogStandard
	{
		/// <summary>
		/// These four values are written unchanged into the HKTSY segment when Send runs.
		/// </summary>
		public string KartenNummer { get; set; }
		public string KartenFolgeNummer { get; set; }
		public string ATC { get; set; }
		public string TAN { get; set; }

		public MibelixDialogHKTSY(MibelixZugang ZugangsDaten) : base(ZugangsDaten)
		{
		}

		public void Send()
		{
			AddDlgInit();
			MibelixHbciAuftrag auftrag = new MibelixHbciAuftrag();
			MibelixNachricht nachricht;
			if (Zugang.IsPinTan)
				nachricht = new MibelixNachrichtPinTan(Zugang, SendData, Bpd);
			else
				nachricht = new MibelixNachrichtDatei(Zugang, SendData, Bpd);
			MibelixSegment seg = new MibelixSegment("HKTSY", Bpd);
			seg.SetValue(Elements.ATC, ATC);
			seg.SetValue(Elements.TAN, TAN);
			seg.SetValue(Elements.CHIPKARTENNUMMER, KartenNummer);
			seg.SetValue(Elements.CHIPKARTENFOLGENUMMMER, KartenFolgeNummer);
			nachricht.Segmente.Add(seg);
			auftrag.AuftragsNachricht = nachricht;
			auftrag.Kennung = "HKTSY";
			auftrag.Text = "TAN-Generator synchronisieren";
			auftrag.AuftragsDaten.Kennung = "HKTSY";
			m_Auftraege.Add(auftrag);
			StartSend();
		}

		public override void ResponseReceived(byte[] data, string msg, MibelixHbciAuftrag Auftr)
		{
			MibelixResponse antwort = new MibelixResponse();
			antwort.ParseResponse(data, Auftr, this);
			// Only the reply to the second message, the HKTSY order after initialisation, sets
			// Status.
			if (SendData.NachrichtenNr == 1)
			{
			}
			else if (SendData.NachrichtenNr == 2)
			{
				Status = Auftr.Status;
			}
		}
	} // MibelixDialogHKTSY

	public class MibelixDialogHKTAB : MibelixDialogStandard
	{

		/// <summary>
		/// Uses the TanMediumBez dialog type, unlike the HKTSY dialog, which uses the base
		/// constructor without a type.
		/// </summary>
		public MibelixDialogHKTAB(MibelixZugang ZugangsDaten) : base(MibelixDialogTyp.TanMediumBez, ZugangsDaten)
		{
		}

		public void Send()
		{
			AddDlgInit();
			MibelixHbciAuftrag auftrag = new MibelixHbciAuftrag();
			MibelixNachricht nachricht;
			if (Zugang.IsPinTan)
				nachricht = new MibelixNachrichtPinTan(Zugang, SendData, Bpd);
			else
				nachricht = new MibelixNachrichtDatei(Zugang, SendData, Bpd);
			MibelixSegment seg = new MibelixSegment("HKTAB", Bpd);
			// Both request values are fixed and cannot be set through this class.
			seg.SetValue(Elements.ANZAHL_MEDIEN_GEWUENSCHT, 0);
			seg.SetValue(Elements.TAN_MEDIEN_KLASSE, "A");
			nachricht.Segmente.Add(seg);
			auftrag.AuftragsNachricht = nachricht;
			auftrag.Kennung = "HKTAB";
			auftrag.Text = "TAN-Medien abrufen";
			auftrag.AuftragsDaten.Kennung = "HKTAB";
			m_Auftraege.Add(auftrag);
			StartSend();
		}

		public override void ResponseReceived(byte[] data, string msg, MibelixHbciAuftrag Auftr)
		{
			MibelixResponse antwort = new MibelixResponse();
			antwort.ParseResponse(data, Auftr, this);
			// Replies after message 2 are parsed, but they do not change Status here.
			if (SendData.NachrichtenNr == 1)
			{
			}
			else if (SendData.NachrichtenNr == 2)
			{
				Status = Auftr.Status;
			}
		}
	} // MibelixDialogHKTAB
}
