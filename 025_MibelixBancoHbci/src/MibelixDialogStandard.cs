/*
 * Builds and runs a standard HBCI dialog. Send puts a dialog-initialisation order at the head of
 * the order list, has every other order generate its segment, and then calls StartSend.
 * ResponseReceived parses each answer and, when an order needs verification-of-payee confirmation,
 * asks the VOPEvent subscriber to decide. CheckIfQuittungSend runs between orders: when an HKEKA
 * or HKEKP statement order is directly followed by an HKQTG order, it moves the receipt codes from
 * the statement's answer into HKQTG orders, or passes over the receipt when there is none.
 * DoWaitEvent hands a waiting time in seconds to the WaitEvent subscriber.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace Mibelix.Banco.Hbci
{
  /// <summary>Standard-Dialog</summary>
	public class MibelixDialogStandard : MibelixDialogBase
	{
    /// <summary>Eventhandler für VOP-Bestätigung</summary>
    /// <param name="auftrag">Auftrag für Belastung</param>
    /// <returns>Bestätigung</returns>
    public delegate bool VopEventHandler(MibelixHbciAuftrag auftrag);
    /// <summary>Eventhandler für Wartezeit</summary>
    /// <param name="wartezeit">Wartezeit in Sekunden</param>
    /// <returns>Bestätigung</returns>
    public delegate bool WaitEventHandler(int wartezeit);
    /// <summary>Eventhandler für VOP-Bestätigung</summary>
    public event VopEventHandler VOPEvent;
    /// <summary>Eventhandler für Wartezeit</summary>
    public event WaitEventHandler WaitEvent;

    /// <summary>MibelixDialogStandard-Konstruktor</summary>
    /// <param name="ZugangsDaten">MibelixZugang-Klasse</param>
    public MibelixDialogStandard(MibelixZugang ZugangsDaten) : 
      base(MibelixDialogTyp.Standard, ZugangsDaten)
    {
    }
    /// <summary>MibelixDialogStandard-Konstruktor</summary>
    /// <param name="typ">Dialogtyp</param>
    /// <param name="ZugangsDaten">MibelixZugang-Klasse</param>
    public MibelixDialogStandard(MibelixDialogTyp typ, MibelixZugang ZugangsDaten) :
      base(typ, ZugangsDaten)
    {
    }
    /// <summary>Dialog-Init-Nachricht erzeugen</summary>
    /// <returns>True wenn OK</returns>
    protected bool AddDlgInit()
		{
      // The message class depends on Zugang.IsPinTan: MibelixNachrichtPinTan for PIN/TAN access,
      // otherwise MibelixNachrichtDatei.
      MibelixHbciAuftrag auftrag = new MibelixHbciAuftrag();
      MibelixNachricht nachricht;
      if(Zugang.IsPinTan)
        nachricht = new MibelixNachrichtPinTan(Zugang, SendData, Bpd);
      else
        nachricht = new MibelixNachrichtDatei(Zugang, SendData, Bpd);
      //HKIDN HKVVB
      MibelixSegment seg = new MibelixSegment("HKIDN", Bpd);
			seg.SetValue(Elements.Kurzbezeichnung_Bank, SubElements.Laenderkennzeichen, "280");
      seg.SetValue(Elements.Kurzbezeichnung_Bank, SubElements.Bankleitzahl, Zugang.BLZ);
      seg.SetValue(Elements.Benutzerkennung, Zugang.KundenID);
      seg.SetValue(Elements.Kundensystem_ID, Zugang.KundenSystemID, true);
      seg.SetValue(Elements.Kundensystem_Status, "1");
      nachricht.Segmente.Add(seg);

      seg = new MibelixSegment("HKVVB", Bpd);
      // Below HBCI version 300 HKVVB is sent as segment version 2; otherwise the segment keeps the
      // version it was created with.
      if(Zugang.HbciVersion < 300) seg.Version = 2;
			seg.SetValue(Elements.BPD_Version, Zugang.BPDVersion);
			seg.SetValue(Elements.UPD_Version, Zugang.UPDVersion);
			seg.SetValue(Elements.Dialogsprache, 1);
      seg.SetValue(Elements.HBCI_Produkt_Bezeichnung, Zugang.Produktkennung);
      seg.SetValue(Elements.HBCI_Produkt_Version, Globals.Produktversion);
      nachricht.Segmente.Add(seg);
      // Called after HKIDN and HKVVB are added, so whatever it appends follows both segments in
      // the message.
      AddHKTANorHKISA(nachricht);

      auftrag.AuftragsNachricht = nachricht;
      auftrag.Kennung = "HKIDN";
      auftrag.Text = "Dialog-Initialisierung";
      auftrag.AuftragsDaten.Kennung = "HKIDN";
			auftrag.Typ = MibelixAuftragsTyp.DialogInit;
      // Inserted at index 0 so the initialisation is the first order in the list;
      // CheckIfQuittungSend relies on index 0 never being a statement order.
      m_Auftraege.Insert(0, auftrag);
      return true;
		}
    /// <summary>Sende Nachrichten</summary>
    public void Send()
    {
      // Counts the orders handled so far, so a failure can be logged as "order n of total".
      int iAnzahl = 0;
      if(m_Auftraege != null)
      {
        // The init order is only added when the list exists, but StartSend at the end is reached
        // either way.
        AddDlgInit();
        foreach (MibelixHbciAuftrag auftrag in m_Auftraege)
        {
          // Orders with the HKIDN identifier already have a complete message from AddDlgInit, so
          // no segment is generated for them.
          if (auftrag.Kennung != "HKIDN")
          {
            if (auftrag.GeneriereAuftragsSegment(Bpd, SendData, Zugang, AktivesTANVerfahren) == false)
            {
              // On the first failed segment the send is aborted, and StartSend is not reached.
              DoAbortSend("GeneriereAuftragsSegment");
              Log.Add("Auftrag: " + iAnzahl.ToString() + " von " + m_Auftraege.Count.ToString());
              return;
            }
            // Orders with a negative AuftragsID are counted in AnzahlAutoAuftraege.
            if (auftrag.AuftragsID < 0)
            {
              AnzahlAutoAuftraege++;
            }
          }
          iAnzahl++;
        }
      }
      StartSend();
    }
		/// <summary>Antwortnachricht empfangen & Auswerten</summary>
		/// <param name="data">Antwortnachricht</param>
		/// <param name="msg">Meldung aus Parser</param>
		/// <param name="auftr">Auftrag</param>
		public override void ResponseReceived(byte[] data, string msg, MibelixHbciAuftrag auftr)
		{
			MibelixResponse resp = new MibelixResponse();
      // Parsing updates the order, including its VopStatus, before the checks below.
      resp.ParseResponse(data, auftr, this);
			if (auftr.VopStatus == MibelixHbciAuftrag.eVopStatus.MustConfirm)
			{
				Log.AddWithDate("VOP MustConfirm - VOPEvent");
				// With no subscriber the status stays MustConfirm and the method carries on as
				// usual.
				if (VOPEvent != null)
				{
					if (VOPEvent(auftr) == true)
					{
						Log.AddWithDate("VOP Confirmed");
						auftr.VopStatus = MibelixHbciAuftrag.eVopStatus.Confirmed;
					}
					else
					{
						Log.AddWithDate("VOP Cancel");
						auftr.VopStatus = MibelixHbciAuftrag.eVopStatus.Cancel;
						// A declined order is reset to Unsent, and the return skips the success
						// log.
						auftr.Status = MibelixHbciStatus.Unsent; // Wieder auf NotSend
						return;
					}
				}
			}
      // Success is only logged once the message number is above 1 and the status is at least
      // OrderOKWithData, which relies on the enum's ordering.
      if (SendData.NachrichtenNr > 1)
      {
        if (auftr.Status >= MibelixHbciStatus.OrderOKWithData)
        {
          Log.Info("Auftrag erfolgreich");
        }
      }
		}
    /// <summary>Konto-Angaben in Segment</summary>
    /// <param name="element">Element im Segment</param>
    /// <param name="konto">Auftraggeberkonto</param>
    /// <param name="seg">Segment</param>
    protected void SetzeKontoverbindung(Elements element, Mibelix.Banco.Parser.MibelixKonto konto, MibelixSegment seg)
    {
      // Account number, bank code and country code are always set; sub-account, IBAN and BIC are
      // set only when non-empty.
      seg.SetValue(element, SubElements.Kontonummer, konto.Nummer);
      seg.SetValue(element, SubElements.Bankleitzahl, konto.BLZ);
      seg.SetValue(element, SubElements.Laenderkennzeichen, "280");
      if(!string.IsNullOrEmpty(konto.Unterkonto))
      {
        seg.SetValue(element, SubElements.Kontounterbezeichnung, konto.Unterkonto);
      }
      if(!string.IsNullOrEmpty(konto.IBAN))
      {
        seg.SetValue(element, SubElements.IBAN, konto.IBAN);
      }
      if (!string.IsNullOrEmpty(konto.BIC))
      {
        seg.SetValue(element, SubElements.BIC, konto.BIC);
      }
    }
    protected override void CheckIfQuittungSend()
    {
      try
      {
        //Annahme, Quittung nur direkt auf Kontoauszug
        if (SendData.AuftragsNr > 0 && SendData.AuftragsNr < (m_Auftraege.Count - 1))
        {
          // The guard needs an index above 0 and a following order inside the list: with 4 orders
          // only AuftragsNr 1 or 2 passes, because 3 has no successor.
          MibelixHbciAuftrag cAuszug = m_Auftraege[SendData.AuftragsNr];
          MibelixHbciAuftrag cQuittung = m_Auftraege[SendData.AuftragsNr + 1];
          // Only a statement order (HKEKA or HKEKP) directly followed by an HKQTG order is
          // handled; any other pair leaves AuftragsNr unchanged.
          if ((cAuszug.Kennung == "HKEKA" || cAuszug.Kennung == "HKEKP") && cQuittung.Kennung == "HKQTG")
          {
            Log.Add("CheckIfQuittungSend: " + cAuszug.Kennung + " / " + cQuittung.Kennung);
            Log.Add("CheckIfQuittungSend: Auszug Status = " + cAuszug.Status.ToString());
            // When the statement did not succeed, AuftragsNr is advanced by one and the receipt is
            // logged as not sent.
            if (cAuszug.Status >= MibelixHbciStatus.OrderOKWithData)
            {
              Log.Add("CheckIfQuittungSend: AntwortSegmente.Count = " + cAuszug.AntwortSegmente.Count);
              if (cAuszug.AntwortSegmente.Count > 0)
              {
                int iQuittungen = 0;
                for (int i = 0; i < cAuszug.AntwortSegmente.Count; i++)
                {
                  Log.Add(i.ToString() + " " + cAuszug.AntwortSegmente[i].Kennung);
                  // Every answer segment whose Sicherheitsprofil element has binary content counts
                  // as one receipt code.
                  byte[] bQuittungsCode = cAuszug.AntwortSegmente[i].GetBinaryBytes(Elements.Sicherheitsprofil);
                  if (bQuittungsCode.Length > 0)
                  {
                    iQuittungen += 1;
                    Log.Add("CheckIfQuittungSend: " + iQuittungen + ": QuittungsCode = " + cAuszug.AntwortSegmente[i].GetBinaryString(Elements.Sicherheitsprofil));
                    // The first code is written into the segment of the existing HKQTG order that
                    // follows the statement.
                    if (iQuittungen == 1)
                    {
                      // Quittungssegment von Original-Quittung kopieren
                      MibelixSegment newQuittungsSeg = cQuittung.AuftragsSegment;
                      newQuittungsSeg.SetBinaryValue(Elements.Sicherheitsprofil, bQuittungsCode);
                    }
                    else
                    { // Oje, mehrere Quittungs-Codes => neuen Auftrag hinzufügen
                      Log.Add("Weiteren Auftrag für Quittung hinzufügen");
                      // Each further code gets a new HKQTG order with the same AuftragsID and its
                      // own message, plus an HKTAN segment when PIN/TAN is used and the Bpd
                      // require a TAN for HKQTG.
                      MibelixHbciAuftrag hbciAuftrag = new MibelixHbciAuftrag();
                      hbciAuftrag.Kennung = "HKQTG";
                      hbciAuftrag.AuftragsID = cQuittung.AuftragsID;
                      //Segment HKQTG
                      MibelixSegment seg = new MibelixSegment("HKQTG", Bpd);
                      seg.SetBinaryValue(Elements.Sicherheitsprofil, bQuittungsCode);
                      hbciAuftrag.AuftragsSegment = seg;
                      Log.Add("  Nachricht erzeugen");
                      //Nachricht erzeugen
                      MibelixNachricht nachricht;
                      if (Zugang.IsPinTan)
                      {
                        nachricht = new MibelixNachrichtPinTan(Zugang, SendData, Bpd);
                      }
                      else
                      {
                        nachricht = new MibelixNachrichtDatei(Zugang, SendData, Bpd);
                      }
                      nachricht.Segmente.Add(seg);
                      if (Zugang.IsPinTan && Bpd.TANIsNeeded(seg.Kennung))
                      {
                        Log.Add("  HKTAN erzeugen");
                        MibelixSegment segtan = clsTAN.MakeHKTAN4(Bpd, seg.Kennung, AktivesTANVerfahren, Zugang);
                        nachricht.Segmente.Add(segtan);
                      }
                      hbciAuftrag.AuftragsNachricht = nachricht;
                      hbciAuftrag.Text = HbciSegmente.GetSegmentText(seg.Kennung);
                      // Counted as an automatic order, as negative IDs are in Send.
                      AnzahlAutoAuftraege += 1;
                      Log.Add("  Insert Nachricht");
                      // With AuftragsNr 2 the original HKQTG is at 3, so the second code goes to 4
                      // and the third to 5, keeping the receipts in code order after the original.
                      Auftraege.Insert(SendData.AuftragsNr + iQuittungen, hbciAuftrag);
                      Log.Add("HKQTG Quittung hinzugefügt");
                    }
                  }
                  else
                  {
                    Log.Add("Kein Quittungs-Code vorhanden");
                  }
                }
                // If none of the answer segments held a code, AuftragsNr is advanced by one and
                // the receipt is logged as not sent.
                if (iQuittungen == 0)
                {
                  Log.Add("Kein Quittungs-Code vorhanden, Quittung wird nicht gesendet");
                  SendData.AuftragsNr++;
                }
              }
              else
              {
                Log.Add("CheckIfQuittungSend: Quittung nicht senden");
                Log.Info("Quittung wird nicht gesendet");
                SendData.AuftragsNr++;
              }
            }
            else
            {
              Log.Add("CheckIfQuittungSend: Quittung nicht senden");
              Log.Info("Quittung wird nicht gesendet");
              SendData.AuftragsNr++;
            }
          }
        }
        // Logged on every path that throws nothing, whether or not a receipt was handled.
        Log.Add("CheckIfQuittungSend: Finished");
      }
      catch(Exception err)
      {
        // Any exception is shown in a message box and logged, and is not rethrown to the caller.
        MessageBox.Show(err.ToString(), "CheckIfQuittungSend");
        Log.Error("CheckIfQuittungSend", err.ToString());
      }
    }
    public bool DoWaitEvent(int wartezeit)
    {
      // Returns the subscriber's answer; with no subscriber the result is false.
      if(WaitEvent != null)
      {
        return WaitEvent(wartezeit);
      }
      return false;
    }
  }
}
