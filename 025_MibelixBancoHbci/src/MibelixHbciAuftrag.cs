using System;
using System.Collections.Generic;
using System.Text;
using Mibelix.Banco.Parser;

namespace Mibelix.Banco.Hbci
{
	/// <summary>
	/// Ein Auftrag innerhalb eines Dialogs: der Geschäftsvorfall (Kennung) mit seinen Daten,
	/// das daraus erzeugte Segment und die Nachricht, die gesendet wird, sowie alles, was die
	/// Bank darauf antwortet (Antwort- und Statussegmente, Meldungen, Status, TAN-Bedarf, VOP).
	/// </summary>
	public class MibelixHbciAuftrag
	{
		#region Enums
		/// <summary>
		/// Stand der Empfängerüberprüfung (Verification of Payee). Keine ist der Anfangswert:
		/// es liegt noch kein Ergebnis vor.
		/// </summary>
		public enum eVopStatus
		{
			Keine,
			NotNeeded,
			MustConfirm,
			Confirmed,
			Cancel,
			Polling
		}
		#endregion

		#region Konstruktor
		public MibelixHbciAuftrag()
		{
			Kennung = "";
			Text = "";
			TAN = "";
			VonDatum = "";
			BisDatum = "";
			SepaXML = "";
			PainDesc = "";
			AufsetzPunkt = "";
			VopPollingID = "";
			AuftragsDaten = new MibelixAuftrag();
			AntwortSegmente = new List<MibelixSegment>();
			StatusSegmente = new List<MibelixStatusSegment>();
			Meldungen = new MibelixMeldungen();
		}
		#endregion

		#region Auftrag
		/// <summary>Segmentkennung des Geschäftsvorfalls (z.B. HKSAL)</summary>
		public string Kennung { get; set; }
		/// <summary>Klartext des Auftrags für Anzeige und Protokoll</summary>
		public string Text { get; set; }
		public MibelixAuftragsTyp Typ { get; set; }
		public MibelixHbciStatus Status { get; set; }
		/// <summary>
		/// ID der Zeile in der Tabelle Aufträge; negativ bei Aufträgen, die das Programm selbst
		/// hinzufügt (dann die negative KontoID bzw. die negative ID des Ursprungsauftrags).
		/// </summary>
		public int AuftragsID { get; set; }
		/// <summary>Die fachlichen Daten des Auftrags</summary>
		public MibelixAuftrag AuftragsDaten { get; set; }
		/// <summary>Beginn des Abrufzeitraums (JJJJMMTT), leer = ohne Beginn</summary>
		public string VonDatum { get; set; }
		/// <summary>Ende des Abrufzeitraums (JJJJMMTT), leer = offen</summary>
		public string BisDatum { get; set; }
		#endregion

		#region Sammelauftrag
		/// <summary>Die fertige SEPA-XML (Sammelauftrag) bzw. DTAZV (HKAUB, HKAUP)</summary>
		public string SepaXML { get; set; }
		public string PainDesc { get; set; }
		public bool SammelEinzelbuchung { get; set; }
		public int AnzahlAuftr { get; set; }
		#endregion

		#region Nachricht und Antwort
		public MibelixSegment AuftragsSegment { get; set; }
		public MibelixNachricht AuftragsNachricht { get; set; }
		public MibelixNachrichtBase AntwortNachricht { get; set; }
		/// <summary>Antwortsegmente der Bank zu diesem Auftrag (z.B. HISAL)</summary>
		public List<MibelixSegment> AntwortSegmente { get; set; }
		/// <summary>Rückmeldungssegmente (HIRMG/HIRMS)</summary>
		public List<MibelixStatusSegment> StatusSegmente { get; set; }
		public MibelixMeldungen Meldungen { get; set; }
		/// <summary>Aufsetzpunkt (Code 3040), mit dem weitere Daten abgeholt werden</summary>
		public string AufsetzPunkt { get; set; }
		public bool DoAufsetzPunkt { get; set; }
		/// <summary>Kontoauszug (HIEKP) kommt base64-kodiert</summary>
		public bool AuszugBase64Kodiert { get; set; }

		/// <summary>
		/// Die Meldungen der Bank, je Zeile "Text (Code)".
		/// </summary>
		public string MeldungsTexte
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				foreach (MibelixMeldung m in Meldungen.Items)
				{
					if (sb.Length > 0)
						sb.AppendLine();
					sb.Append(m.Text + " (" + m.Code.ToString() + ")");
				}
				return sb.ToString();
			}
		}
		#endregion

		#region Instant Payment
		/// <summary>Der Auftrag, dessen Status eine Statusabfrage (HKIPS/HKISS) erfragt</summary>
		public MibelixHbciAuftrag ipAuftrag { get; set; }
		/// <summary>Anzahl der bisherigen Statusabfragen</summary>
		public int IPStatusCount { get; set; }
		#endregion

		#region TAN
		/// <summary>Eine TAN wird noch erwartet bzw. muss gesendet werden</summary>
		public bool HasTanToSend { get; set; }
		public string TAN { get; set; }
		/// <summary>HKTAN Prozess 2, mit dem die TAN gesendet wird</summary>
		public MibelixSegment TanSegment { get; set; }
		#endregion

		#region VOP
		public eVopStatus VopStatus { get; set; }
		public string VopPollingID { get; set; }
		public bool VopOptOut { get; set; }
		public MibelixPaymentStatus PaymentStatus { get; set; }
		#endregion

		#region Segment erzeugen
		/// <summary>
		/// Erzeugt zur Kennung das Auftragssegment aus den Auftragsdaten (sofern es noch nicht
		/// gesetzt ist) und die Nachricht dazu, bei PIN/TAN mit HKTAN, wenn die Bank für den
		/// Geschäftsvorfall eine TAN verlangt. Aufträge mit fertiger Nachricht bleiben, wie sie sind.
		/// </summary>
		/// <returns>false, wenn kein Segment erzeugt werden kann</returns>
		public bool GeneriereAuftragsSegment(MibelixBPD bpd, MibelixSendData sendData, MibelixZugang zugang, MibelixTANVerfahren tanVerfahren)
		{
			try
			{
				if (AuftragsNachricht != null)
					return true;
				if (string.IsNullOrEmpty(Kennung))
					Kennung = AuftragsDaten.Kennung;
				if (string.IsNullOrEmpty(AuftragsDaten.Kennung))
					AuftragsDaten.Kennung = Kennung;
				Log.Add("GeneriereAuftragsSegment: " + Kennung + " ID = " + AuftragsID.ToString());

				if (AuftragsSegment == null)
				{
					AuftragsSegment = ErzeugeSegment(bpd, zugang);
					if (AuftragsSegment == null)
					{
						Log.Add("GeneriereAuftragsSegment: kein Segment für " + Kennung);
						return false;
					}
				}

				MibelixNachricht nachricht;
				if (zugang.IsPinTan)
					nachricht = new MibelixNachrichtPinTan(zugang, sendData, bpd);
				else
					nachricht = new MibelixNachrichtDatei(zugang, sendData, bpd);
				// Empfängerüberprüfung (VOP): vor jedem Auftrag, den die BPD als VOP-pflichtig nennen, HKVPP
				if (bpd.IsVopActive && Array.IndexOf(bpd.VopAuftraege.Split(','), AuftragsSegment.Kennung) >= 0)
				{
					MibelixSegment vpp = new MibelixSegment("HKVPP", bpd);
					vpp.SetValue(Elements.Container, bpd.GetValue("HIVPPS", Elements.Parameter, SubElements.Container));
					nachricht.Segmente.Add(vpp);
				}
				nachricht.Segmente.Add(AuftragsSegment);

				// Verlangt die Bank eine TAN, ist es eine Transaktion; bei PIN/TAN kommt HKTAN dazu.
				if (bpd.TANIsNeeded(AuftragsSegment.Kennung))
				{
					if (Typ == MibelixAuftragsTyp.Abruf)
						Typ = MibelixAuftragsTyp.Transaktion;
					if (zugang.IsPinTan)
					{
						MibelixSegment tanSeg = clsTAN.MakeHKTAN4(bpd, AuftragsSegment.Kennung, tanVerfahren, zugang);
						if (tanSeg == null)
						{
							Log.Add("HKTAN-Segment = null !!");
						}
						else
						{
							nachricht.Segmente.Add(tanSeg);
							HasTanToSend = true;
						}
					}
				}
				AuftragsNachricht = nachricht;

				if (Kennung == "HKEKP")
					AuszugBase64Kodiert = bpd.GetValue("HIEKPS", Elements.AbruftKontoinformationenParameter, SubElements.Base64Kodiert) == "J";
				if (string.IsNullOrEmpty(Text))
					Text = HbciSegmente.GetSegmentText(Kennung);
				return true;
			}
			catch (Exception excpt)
			{
				Log.Error("GeneriereAuftragsSegment " + Kennung, excpt.ToString());
				return false;
			}
		}

		/// <summary>
		/// Das Segment zur Kennung; null, wenn der Geschäftsvorfall bei der Bank nicht möglich ist.
		/// </summary>
		private MibelixSegment ErzeugeSegment(MibelixBPD bpd, MibelixZugang zugang)
		{
			MibelixAuftrag daten = AuftragsDaten;
			switch (Kennung)
			{
				case "DKBUM":
					return GVs.DKBUM(bpd, daten);
				case "DKFAF":
					return GVs.DKFAF(bpd, daten);
				case "DKKKS":
					return GVs.DKKKS(bpd, daten);
				case "DKKKU":
					return GVs.DKKKU(bpd, daten, VonDatum, BisDatum);
				case "HKAUB":
					return GVs.HKAUB(bpd, daten, SepaXML);
				case "HKBAZ":
				case "DKBAZ":
					return GVs.HKBAZ(bpd, daten);
				case "HKCAZ":
					return GVs.HKCAZ(bpd, daten, VonDatum, BisDatum);
				case "HKCDB":
					return GVs.HKCDB(bpd, daten);
				case "HKCSB":
					return GVs.HKCSB(bpd, daten);
				case "HKDBS":
					return GVs.HKDBS(bpd, daten);
				case "HKDDB":
					return GVs.HKDDB(bpd, daten);
				case "HKCMB":
				case "HKBMB":
				case "HKDMB":
					return GVs.SammelBestand(Kennung, bpd, daten);
				case "HKDSW":
					return GVs.HKDSW(bpd, daten);
				case "HKEKA":
					return GVs.HKEKA(bpd, daten);
				case "HKEKP":
					return GVs.HKEKP(bpd, daten);
				case "HKKAU":
					return GVs.HKKAU(bpd, daten);
				case "HKKAZ":
					return GVs.HKKAZ(bpd, daten, VonDatum, BisDatum, zugang);
				case "HKKDM":
					return GVs.HKKDM(bpd, daten);
				case "HKKKS":
					return GVs.HKKKS(bpd, daten);
				case "HKKKU":
					return GVs.HKKKU(bpd, daten, VonDatum, BisDatum);
				case "HKPPD":
					return GVs.HKPPD(bpd, daten);
				case "HKSAL":
					return GVs.HKSAL(bpd, daten, zugang);
				case "HKQTG":
					return GVs.HKQTG(bpd);
				case "HKUMB":   // ohne HKUMB bei der Bank setzt der Auftrag DKURK (manuelle Umbuchung): dieselben Felder unter dieser Kennung
					MibelixSegment umb = GVs.HKUMB(bpd, daten);
					if (daten.Kennung == "DKURK") umb.Kennung = daten.Kennung;
					return umb;
				case "HKWPD":
					return GVs.HKWPD(bpd, daten);
				case "HKWPO":
					return GVs.HKWPO(bpd, daten);
				case "HKCCM":   // Sammelaufträge mit fertiger SEPA-XML
				case "HKCME":
				case "HKBME":
				case "HKDME":
				case "HKDMC":
				case "HKIPM":
					return GVs.Sammelauftrag(Kennung, bpd, this);
				case "HKCML":   // Sammel-/Terminaufträge löschen
				case "HKBML":
				case "HKDML":
					return GVs.SammelLoeschen(Kennung, bpd, this);
				case "HKCCS":   // SEPA-Einzelaufträge, XML aus den Auftragsdaten
				case "HKCSA":
				case "HKCSE":
				case "HKCSL":
				case "HKCDE":
				case "HKCDL":
				case "HKCDN":
				case "HKCUM":
				case "HKIPD":
				case "HKIPT":
				case "HKIPZ":
				case "HKDDE":
				case "HKDDL":
				case "HKDDN":
				case "HKDSA":
				case "HKDSE":
				case "HKDSL":
				case "HKDSC":
				case "HKBSE":
				case "HKBSL":
					return GVs.Einzelauftrag(Kennung, bpd, daten);
			}

			// Übrige Geschäftsvorfälle: Segment mit Auftraggeberkonto bzw. Depot
			MibelixSegment seg = new MibelixSegment(Kennung, bpd);
			if (Kennung.StartsWith("HKWP") || Kennung.StartsWith("HKWS") || Kennung == "HKOAN")
			{
				seg.SetValue(Elements.Depot, SubElements.DepotNr, daten.Konto.Nummer);
				seg.SetValue(Elements.Depot, SubElements.BLZ, daten.Konto.BLZ);
				seg.SetValue(Elements.Depot, SubElements.LaenderKennz, "280");
				// HKWPK/HKWSD: Art der Kennung (Turnus 1 = ISIN, 2 = WKN) und die Kennung selbst
				if (Kennung == "HKWPK" || Kennung == "HKWSD")
				{
					seg.SetValue(Elements.Turnus, daten.Turnus);
					seg.SetValue(Elements.Wertpapierreferenz, daten.AuftragsId);
				}
				else if (!string.IsNullOrEmpty(daten.AuftragsId))
					seg.SetValue(Elements.AuftragsId, daten.AuftragsId);
				// HKWPS: die Order (Memo der Streichung)
				if (Kennung == "HKWPS" && !string.IsNullOrEmpty(daten.Empfaenger))
					seg.SetValue(Elements.Ordernummer, daten.Empfaenger);
			}
			else
			{
				SetzeKonto(seg, daten.Konto);
				// fertige Datei (DTAZV / SEPA-XML) des Auftrags, z.B. HKAUP, HKAOM
				if (!string.IsNullOrEmpty(SepaXML))
					seg.SetBinaryValue(Elements.SCCCM, SepaXML);
			}
			return seg;
		}

		/// <summary>
		/// Auftraggeberkonto: IBAN/BIC, wenn das Segment sie kennt und die IBAN bekannt ist,
		/// sonst Kontonummer und BLZ.
		/// </summary>
		private static void SetzeKonto(MibelixSegment seg, MibelixKonto kto)
		{
			if (seg.SyntaxElementExists(Elements.Kontoverbindung, SubElements.IBAN) && !string.IsNullOrEmpty(kto.IBAN))
			{
				seg.SetValue(Elements.Kontoverbindung, SubElements.IBAN, kto.IBAN.Trim());
				seg.SetValue(Elements.Kontoverbindung, SubElements.BIC, (kto.BIC ?? "").Trim());
			}
			else
			{
				seg.SetValue(Elements.Kontoverbindung, SubElements.Konto, (kto.Nummer ?? "").Trim());
				seg.SetValue(Elements.Kontoverbindung, SubElements.BLZ, (kto.BLZ ?? "").Trim());
				seg.SetValue(Elements.Kontoverbindung, SubElements.LaenderKennz, "280");
			}
		}
		#endregion
	}
}
