/*
 * Sends an anonymous dialog message that identifies the bank by its BLZ without real customer
 * data, declares BPD and UPD version 0 and adds the anonymous key request, then queues it as a
 * single order and starts sending. The protected constructor lets a derived dialog reuse Send
 * under its own dialog type, which changes only the order text.
 */
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Hbci
{
	public class MibelixDialogBankKeysLength : MibelixDialogBankKeysBase
	{

		public MibelixDialogBankKeysLength(MibelixZugang ZugangsDaten)
			: base(MibelixDialogTyp.BankKeysLength, ZugangsDaten)
		{
		}

		// MibelixDialogBankKeys schickt dieselbe Nachricht mit eigenem Dialogtyp
		protected MibelixDialogBankKeysLength(MibelixDialogTyp typ, MibelixZugang ZugangsDaten)
			: base(typ, ZugangsDaten)
		{
		}

		public void Send()
		{
			// AuftragAktuell is reset to an empty order here; the order queued below is a separate
			// instance.
			AuftragAktuell = new MibelixHbciAuftrag();
			MibelixNachricht nachricht = new MibelixNachrichtDatei(SendData, Bpd);
			nachricht.Zugang = Zugang;
			// Segments go into the message in this order: identification, processing preparation,
			// then the key request added by AddHKISA_Anonym.
			MibelixSegment heIDP = new MibelixSegment("HKIDN", Bpd);
			heIDP.SetValue(Elements.ID_PARTNER, SubElements.ZKA_LAND_CODE, "280");
			heIDP.SetValue(Elements.ID_PARTNER, SubElements.ZKA_ID_NUMMER, Zugang.BLZ);
			heIDP.SetValue(Elements.KUNDEN_ID, "9999999999");
			heIDP.SetValue(Elements.KUNDENSYSTEM_STATUS, "0");
			heIDP.SetValue(Elements.KUNDENSYSTEM_ID, "0");
			nachricht.Segmente.Add(heIDP);
			MibelixSegment heVVB = new MibelixSegment("HKVVB", Bpd);
			heVVB.SetValue(Elements.BPD_VERSION, 0);
			heVVB.SetValue(Elements.UPD_VERSION, 0);
			heVVB.SetValue(Elements.DIALOGSPRACHE_DES_KUNDEN, 1);
			heVVB.SetValue(Elements.ID_DES_KUNDENPRODUKTS, Zugang.Produktkennung);
			heVVB.SetValue(Elements.VERSION_DES_KUNDENPRODUKTS, Globals.Produktversion);
			nachricht.Segmente.Add(heVVB);
			AddHKISA_Anonym(nachricht);
			// Auftrag anlegen
			MibelixHbciAuftrag auftrag = new MibelixHbciAuftrag();
			auftrag.AuftragsNachricht = nachricht;
			// Only the BankKeysLength type gets the length-determination text; any other type
			// passed through the protected constructor gets the plain text.
			auftrag.Text = DialogTyp == MibelixDialogTyp.BankKeysLength ? "Bankschlüssel abrufen - Länge bestimmen" : "Bankschlüssel abrufen";
			m_Auftraege.Add(auftrag);
			StartSend();
		}

	} // MibelixDialogBankKeysLength
}
