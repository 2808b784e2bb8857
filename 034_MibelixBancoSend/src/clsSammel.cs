/*
 * Builds HBCI bulk SEPA orders from the Sammelaufträge and SammelEinzel tables and does the
 * database bookkeeping once they are sent. A header row supplies the pain format, batch-booking
 * flag and execution date, every item row below it becomes part of one SEPA XML, and the result is
 * a filled MibelixHbciAuftrag or null; a single Aufträge row can also be wrapped as a one-item
 * bulk debit or resent with XML already stored. After sending, the header is marked sent,
 * repeating orders are copied forward, and positions the bank rejects are mapped back to item rows
 * and moved into a new '_Fehler' bulk order. Item positions are counted in ascending ID order both
 * when the XML is built and when errors are mapped, so both queries must keep that order.
 * Recurring payments in the Zahlungen table that took part in a run are detached and moved to
 * their next due date.
 */
using System;
using System.Linq;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Exe;

namespace Mibelix.Banco.Send
{
	/// <summary>
	/// Holds no state of its own; every method reads and writes rows through Global.Db, so the
	/// tables are the only shared state between calls.
	/// </summary>
	internal static class clsSammel
	{
		/// <summary>
		/// Same value as the literal Flags = 2 that MultiPayNachSend writes when a recurring
		/// payment has run out.
		/// </summary>
		public const int FLAG_MP_OLD = 2;
		public const int FLAG_MP_DEL = 3;
		
		//===================================================================================
	/// <summary> 
	/// Rückgabe ist ein Auftrag wenn erfolgreich, null wenn Fehler </summary>
	//===================================================================================
	public static MibelixHbciAuftrag MakeSammelauftrag(RecordSet rs, string Kennung, KontoDaten konto, MibelixBPD bpd)
	{
        // Returns null after showing or logging a message whenever the header is missing, the
        // execution date check fails or the XML comes back empty or too short.
        MibelixHbciAuftrag auftrag = null;
        MibelixAuftrag AuftragsDaten;
        bool batchBooking;
		string AusfDatum="";
        string painDesc;
		int AuftragID;
		RecordSet rsSammel;
		int SammelID;
		double betrag=0;
				
		// rs is the Aufträge row being sent; its ID becomes AuftragsID on the result, and its
		// SammelID selects the bulk header.
		AuftragID = rs.GetLong("ID");
		SammelID = rs.GetLong("SammelID");
		rsSammel = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = " + SammelID.ToString(), Global.Db);
        rsSammel.MoveFirst();
        // A SammelID with no header row ends here with null.
        if (rsSammel.EOF)
        {
            BralaLia.MsgBox("Sammelauftrag nicht gefunden: " + SammelID.ToString(), "HbSend:MakeSammelauftrag");
            return null;
        }

        // Welches Pain-Format wird das? Welches hat die Bank ursprünglich empfohlen bzw. angeboten und unterstützt.

        if (IsSammelLast(Kennung)) painDesc = bpd.PainDescriptor.GetNewestLast;
        else if (Kennung == "HKIPM") painDesc = bpd.PainDescriptor.GetMaxGut(Kennung);
        else painDesc = bpd.PainDescriptor.GetNewestGut;

        // Einzelbuchung steuern

        int iEinzelPosten = rsSammel.GetLong("Einzelposten");
        // Only an Einzelposten of 0 asks for batch booking; any other value, e.g. 1, gives
        // batchBooking false and therefore SammelEinzelbuchung true further down.
        Log.Add("Sammel: Einzelposten = " + iEinzelPosten.ToString());
        batchBooking = iEinzelPosten == 0;
        Log.Add("Sammel: BatchBooking = " + batchBooking.ToString());

        // SEPA-XML erzeugen
		string xml;
        // Only these four codes read and check an execution date; for any other code AusfDatum
        // stays empty and is passed on that way.
        if (Kennung == "HKBME" || Kennung == "HKDME" || Kennung == "HKCME" || Kennung == "HKDMC")
        {
            AusfDatum = rsSammel.GetValue("AusfDatum");
            // A stored value that is not exactly 8 characters long is treated as no date before
            // the check runs.
            if (AusfDatum.Length != 8) AusfDatum = "";
            // Hier auch noch das Ausführungsdatum prüfen
            string ausdatmsg;
            // A false result aborts the order. A true result with a non-null message carries a
            // replacement date, which is also written back to the header row so the stored order
            // matches what is sent.
            if (Exe.clsSepa.AusfDatumCheck(AusfDatum, IsSammelLast(Kennung), out ausdatmsg))
            {
                if (ausdatmsg != null)
                {
                    AusfDatum = ausdatmsg;
                    rsSammel.SetValue("AusfDatum", AusfDatum);
                    rsSammel.Update();
                }
            } else return null;
        }
        // Runs after the date is settled, so every item in the XML gets the same AusfDatum.
        xml = GeneriereXmlSammel(SammelID, rsSammel, konto, painDesc, batchBooking, AusfDatum);
		// GeneriereXmlSammel returns an empty string on an empty header Kennung or on any
		// exception, so those cases also end in this message; any result under 100 characters
		// counts as having no items.
		if (string.IsNullOrEmpty(xml) || xml.Length < 100)
		{
			if (xml==null) Log.Add("XML null");
			else Log.Add("XML = " + xml);
			MessageBox.Show("Keine Aufträge im Sammelauftrag vorhanden!", "HbSend:Sammelauftrag",
				MessageBoxButton.OK, MessageBoxImage.Error);
			return null;
		}

		// MibelixHbciAuftrag anlegen und füllen
		auftrag = new MibelixHbciAuftrag();
		// AuftragsDaten carries the header-level data of the bulk order; the individual items
		// exist only inside the XML.
		AuftragsDaten = auftrag.AuftragsDaten;
		clsFillAuftrag.FillAuftragsKonto(AuftragsDaten.Konto, konto);
		AuftragsDaten.Betrag.Waehrung = rsSammel.GetValue("Währung");
        // An empty currency on the header falls back to EUR and is logged.
        if (string.IsNullOrEmpty(AuftragsDaten.Betrag.Waehrung))
        {
            Log.Add("MakeSammel: Währung leer");
            AuftragsDaten.Betrag.Waehrung = "EUR";
        }
		// The total is taken from the header as stored, not summed from the items;
		// UpdateSammelDetails is what keeps the header's Betrag and Anzahl in line with the items.
		AuftragsDaten.Betrag.Wert = rsSammel.GetValue("Betrag");
		Log.Add("HbGVSammelAuftrag: Betragssumme " + AuftragsDaten.Betrag.Wert);
		AuftragsDaten.Name = rsSammel.GetValue("Name");
		auftrag.AnzahlAuftr = rsSammel.GetLong("Anzahl");
		// Turnus on a bulk order carries the item count, the same convention AuftragEinfügen and
		// AuftragAktualisieren use for Aufträge rows.
		AuftragsDaten.Turnus = auftrag.AnzahlAuftr.ToString();
		AuftragsDaten.Kennung = Kennung;
		AuftragsDaten.ZeitEinheit = betrag.ToString().Left(10);
		AuftragsDaten.AusfDatum = AusfDatum;
		// Inverse of batchBooking, so Einzelposten 0 means one batch booking and any other value
		// means single bookings.
		auftrag.SammelEinzelbuchung = ! batchBooking;
		AuftragsDaten.Sammel = true;
		Log.Add("HbGVSammelAuftrag: " + Kennung + "/" + AuftragsDaten.Turnus + "/" + AuftragsDaten.Name);
		auftrag.SepaXML = xml;
        auftrag.PainDesc = painDesc;
		auftrag.AuftragsID = AuftragID;

        // The header recordset is closed only on this success path.
        rsSammel.Close();
        return auftrag;
	}

        /// <summary>
        /// True only for HKBME, HKDME and HKDMC. HKCME passes the date check in MakeSammelauftrag
        /// with false and gets the credit-transfer pain format.
        /// </summary>
        private static bool IsSammelLast(string kennung)
        {
            if (kennung == "HKBME" || kennung == "HKDME" || kennung == "HKDMC") return true;
            return false;
        }

        /// <summary>
        /// Note that the Kennung used here comes from the header row, not from the Kennung passed
        /// to MakeSammelauftrag.
        /// </summary>
        private static string GeneriereXmlSammel(int SammelID, RecordSet rsSammel, KontoDaten konto, string pain, bool batchBooking, string ausfDatum)
        {
            try
            {
                string Kennung = rsSammel.GetValue("Kennung");
                Log.Add("GeneriereXmlSammel Kennung '" + Kennung + "' GID = " + rsSammel.GetValue("GläubigerID"));
                // rsSammel is closed before returning; the empty result makes MakeSammelauftrag
                // return null before it touches the recordset again.
                if (Kennung == "")
                {
                    Log.Add("GeneriereXmlSammel: Kennung leer");
                    rsSammel.Close();
                    return "";
                }

                MibelixSepa sepa = new MibelixSepa();
                // Items are read in ascending ID order; GetErrorIDs numbers rows with the same
                // ORDER BY ID, so position n in this XML is the n-th row there. Changing either
                // order would map bank errors to the wrong items.
                using (var setEinzel = new RecordSet("SELECT * FROM SammelEinzel where SammelID = " + SammelID.ToString() + " ORDER BY ID", Global.Db))
                {
                    setEinzel.MoveFirst();
                    while (!setEinzel.EOF)
                    {
                        // Each item takes the header-wide values (RefNr, GläubigerID, Sequenz,
                        // execution date) plus its own row values.
                        MibelixAuftrag auftrag = FillEinzelAuftrag(rsSammel, setEinzel, konto, Kennung, ausfDatum);
                        // Batchbooking
                        auftrag.BtchBookg = batchBooking;
                        sepa.Add(auftrag);
                        setEinzel.MoveNext();
                    }
                }
                Log.Add("GeneriereXml: Anzahl Einzel = " + sepa.Count.ToString());

                // All items go into one XML document with the pain descriptor chosen by the
                // caller.
                string s = sepa.GenerateXMLSammel(pain, false);
                Log.AddParserLog();
                return s;
            }
            catch (Exception ex)
            {
                // Errors are logged and shown, then reported as an empty string, which the caller
                // treats as no items.
                Log.Add(ex.ToString());
                MessageBox.Show(ex.ToString(), "GeneriereXMLSammel", MessageBoxButton.OK, MessageBoxImage.Error);
                return "";
            }
        }

        /// <summary>
        /// Header fields shared by every item come from rsSammel; recipient, amount, mandate and
        /// text come from the current rsEinzel row, which the caller advances.
        /// </summary>
        private static MibelixAuftrag FillEinzelAuftrag(RecordSet rsSammel, RecordSet rsEinzel, KontoDaten konto, string kennung, string ausfDatum)
        {
            MibelixAuftrag auftrag = new MibelixAuftrag();

            auftrag.RefNr = rsSammel.GetValue("RefNr");
            clsFillAuftrag.FillAuftragsKonto(auftrag.Konto, konto);
            auftrag.AuftragGeber = konto.Inhaber;
            auftrag.Kennung = kennung;
            auftrag.GegenKonto.IBAN = rsEinzel.GetValue("Konto_Empf");
            auftrag.GegenKonto.BIC = rsEinzel.GetValue("BLZ_Empf");
            auftrag.GläubigerID = rsSammel.GetValue("GläubigerID");
            auftrag.AusfDatum = ausfDatum;
            auftrag.SequenceTyp = rsSammel.GetValue("Sequenz");
            // Mandatsref is stored as reference and signature date joined by a tab. 'M1' alone
            // gives Mandatsref 'M1' and leaves DtOfSgntr unset; 'M1', tab, X gives 'M1' and X.
            string md = rsEinzel.GetValue("Mandatsref");
            string[] parts = md.Split('\t');
            if (parts.Length > 0)
            {
                auftrag.Mandatsref = parts[0];
            }
            if (parts.Length > 1)
            {
                auftrag.DtOfSgntr = parts[1];
            }
            auftrag.Betrag.Wert = rsEinzel.GetValue("Betrag");
            auftrag.Betrag.Waehrung = rsEinzel.GetValue("Währung");
            auftrag.Empfaenger = rsEinzel.GetValue("Name");
            // Tabs in the stored text are turned into spaces before AutoText.Get expands it.
            auftrag.Verwendungszweck = AutoText.Get(rsEinzel.GetValue("Vwz").Replace('\t', ' '));
            auftrag.TextSchl = rsEinzel.GetValue("TextSchl");
            // The same TextSchl column feeds both the text key and the SEPA purpose code.
            auftrag.PurposeCode = rsEinzel.GetValue("TextSchl");
            auftrag.EndToEndID = rsEinzel.GetValue("EndToEndId");
            return auftrag;
        }

		//===================================================================================
		public static MibelixHbciAuftrag SammelSepaSendDirekt(RecordSet rs, KontoDaten konto)
		//===================================================================================
		{
			// Rebuilds an HBCI order from a row whose SEPA XML is already in Memo; nothing is
			// generated, and the row's AuftragsID column is read as the pain descriptor.
			Log.Add("SammelSendDirekt : Start");

			string kennung = rs.GetValue("Kennung");
			MibelixAuftrag AuftragsDaten;

			int sid = rs.GetLong("ID");
            string painDesc;
			string xml = rs.GetValue("Memo");
			painDesc = rs.GetValue("AuftragsID");
            MibelixHbciAuftrag auftrag = new MibelixHbciAuftrag();
            AuftragsDaten = auftrag.AuftragsDaten;
            clsFillAuftrag.FillAuftragsKonto(AuftragsDaten.Konto, konto);
			AuftragsDaten.Betrag.Waehrung = rs.GetValue("Währung");
			AuftragsDaten.Betrag.Wert = rs.GetValue("Betrag");
			AuftragsDaten.Name = rs.GetValue("Name");
			// Turnus is copied through from the row, keeping the count convention of the row that
			// was stored.
			AuftragsDaten.Turnus = rs.GetLong("Turnus").ToString();
			AuftragsDaten.Kennung = kennung;
			AuftragsDaten.Sammel = true;
			auftrag.SepaXML = xml;
			Log.Add("SammelSendDirekt : " + kennung + "/" + AuftragsDaten.Turnus + "/" + AuftragsDaten.Name);
            Log.Add("     PainDesc = " + painDesc);
            Log.Add("     XML = " + xml.Left(60) + "...");
			return auftrag;
		}

        //---------------------------------------------------------------------------
        /// rsAufträge ist hier ein Auftrag, kein Sammelauftrag, der enthielt aber 
        /// Kennung in SEPA-Form (HKDSE usw.) (weil es noch von AuftragsSatz kam, zum Ändern)
        //---------------------------------------------------------------------------
        public static MibelixHbciAuftrag EinzelSammelLast(KontoDaten konto, RecordSet rsAufträge, MibelixBPD bpd)
        {
            // Kennung korrigieren
            string kennung = rsAufträge.GetValue("Kennung");
            // rsAufträge is a single Aufträge row whose Kennung still has the single SEPA form.
            Log.Add("EinzelSammelLast: Kennung = " + kennung);
            // Maps single debit codes to bulk codes: HKBSE becomes HKBME, HKDSC becomes HKDMC, and
            // every other value, HKDSE included, becomes HKDME.
            if (kennung == "HKBSE") kennung = "HKBME"; else if (kennung == "HKDSC") kennung = "HKDMC"; else kennung = "HKDME";
            Log.Add("EinzelSammelLast: Sammel-Kennung = " + kennung);

            // MibelixHbciAuftrag erzeugen einschl. angehängtem MibelixAuftrag
            MibelixHbciAuftrag auftrag = new MibelixHbciAuftrag();
            // Header-level data for the bulk order, filled straight from the single row.
            MibelixAuftrag AuftragsDaten = auftrag.AuftragsDaten;
            clsFillAuftrag.FillAuftragsKonto(AuftragsDaten.Konto, konto);
            AuftragsDaten.Betrag.Waehrung = rsAufträge.GetValue("Währung");
            AuftragsDaten.Betrag.Wert = rsAufträge.GetValue("Betrag");
            AuftragsDaten.Name = rsAufträge.GetValue("Name");
            AuftragsDaten.Turnus = rsAufträge.GetLong("Turnus").ToString();
            AuftragsDaten.Kennung = kennung;
            AuftragsDaten.Sammel = true;

            // MibelixAuftrag für Empfänger anlegen
            MibelixAuftrag auftrag1 = new MibelixAuftrag();
            // The one item in the XML; account, text and amount come from the same row as the
            // header.
            clsFillAuftrag.FillAuftragsKonto(auftrag1.Konto, konto);
            auftrag1.AuftragGeber = konto.Inhaber;
            auftrag1.Kennung = kennung;
            auftrag1.GegenKonto.IBAN = rsAufträge.GetValue("EmpfKonto");
            auftrag1.GegenKonto.BIC = rsAufträge.GetValue("EmpfBLZ");
            auftrag1.GläubigerID = rsAufträge.GetValue("GläubigerID");
            Log.Add("EinzelSammelLast: Gläubiger-ID = " + auftrag1.GläubigerID);
            auftrag1.AusfDatum = rsAufträge.GetValue("AusfDatum");
            // Mandate-related fields are filled from rsAufträge by clsFillAuftrag before amount
            // and text are set here.
            clsFillAuftrag.FillLastschriftDetails(auftrag1, rsAufträge);
            auftrag1.Betrag.Wert = rsAufträge.GetValue("Betrag");
            auftrag1.Betrag.Waehrung = rsAufträge.GetValue("Währung");
            auftrag1.Empfaenger = rsAufträge.GetValue("Name");
            auftrag1.Verwendungszweck = AutoText.Get(rsAufträge.GetValue("Vwz").Replace('\t', ' '));
            auftrag1.TextSchl = rsAufträge.GetValue("TextSchl");
            auftrag1.PurposeCode = rsAufträge.GetValue("TextSchl");
            auftrag1.EndToEndID = rsAufträge.GetValue("EndToEndId");
            // The single item is booked individually, matched by SammelEinzelbuchung = true below.
            auftrag1.BtchBookg = false;

            // XML erzeugen
            MibelixSepa sepa = new MibelixSepa();
            sepa.Add(auftrag1);
            // Always uses the newest debit pain format the bank parameters offer, whatever the
            // mapped code.
            string pain = bpd.PainDescriptor.GetNewestLast;
            Log.Add("EinzelSammelLast: pain = " + pain);
            string xml = sepa.GenerateXMLSammel(pain, false);
            auftrag.PainDesc = pain;

            // Und fertig ist Laast
            auftrag.SepaXML = xml;
            auftrag.Kennung = kennung;
            auftrag.SammelEinzelbuchung = true;
            // An empty XML is reported as the bank not supporting single debits, and null is
            // returned.
            if (! string.IsNullOrEmpty(xml))
            {
                Log.Add("EinzelSammelLast: XML = " + xml.Left(90));
                return auftrag;
            }
            else
            {
                Log.Add("XML = null !!!");
                MessageBox.Show("Auftrag konnte nicht angelegt werden - Institut unterstützt keine Einzel-Lastschrift!",
                      "HbSend:EinzelSammelLast", MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }
        }

        //===================================================================================
        public static void SammelSetStatus(int SammelID)
        //===================================================================================
        {
            // Marks a bulk header as sent: Status 1 and today's date. New headers and copies start
            // with Status 0.
            RecordSet rs;
            rs = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = " + SammelID.ToString(), Global.Db);
            rs.MoveFirst();
            if (rs.EOF) BralaLia.MsgBox("Sammelauftrag nicht gefunden!", "RequestAntwortAuswerten:Sammelauftrag SetStatus");
            else
            {
                rs.SetLong("Status", 1);
                rs.SetValue("Datum", MibelixProcs.TodayHbci());
                rs.Update();
            }
            rs.Close();
            rs = null;
        }

        //===================================================================================
        public static void SammelNachSend(int SammelID)
        //===================================================================================
        {
            // Post-send step for a bulk header: a repeating order (Turnus > 0) with Kennung HKSUB,
            // HKSLA or a SEPA bulk code is copied forward first, then the header is marked sent
            // and its item texts are expanded.
            RecordSet rs;
            string Kennung;
            Log.Add("SammelNachSend");
            rs = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = " + SammelID.ToString(), Global.Db);
            rs.MoveFirst();
            if (rs.EOF)
            {
                BralaLia.MsgBox("Sammelauftrag nicht gefunden!", "HbSend.clsSammel.SammelNachSend");
            }
            else
            {
                Kennung = rs.GetValue("Kennung");
                if (rs.GetLong("Turnus") > 0 && (Kennung == "HKSUB" || Kennung == "HKSLA" || KennungIsSEPASammel(Kennung)))
                {
                    // Runs before SammelAutoText, so the copy takes each VWZ as stored before the
                    // sent order's texts are replaced by their expanded form.
                    SammelCopyAuftrag(SammelID);
                }

                rs.SetLong("Status", 1);
                rs.SetValue("Datum", MibelixProcs.TodayHbci());
                rs.Update();
                SammelAutoText(SammelID);
            }
            rs.Close();
        }

        //===================================================================================
        private static int SammelCopyAuftrag(int SammelID)
        //===================================================================================
        {
            // Duplicates a header and all its items for the next occurrence and returns the new
            // header ID, or -1 when the header is missing.
            RecordSet setA = new RecordSet();
            RecordSet setB = new RecordSet();
            int newID, newVwzID;
            Log.Add("SammelCopyAuftrag " + Convert.ToString(SammelID));

            // Sammelauftrag kopieren
            setA.Open("SELECT * FROM Sammelaufträge WHERE ID = " + SammelID.ToString(), Global.Db);
            if (setA.State() == (int)ADODB.ObjectStateEnum.adStateOpen & !setA.EOF)
            {
                setA.MoveFirst();
                setB.Open("SELECT * FROM Sammelaufträge", Global.Db);
                setB.AddNew();
                // The new ID is one above the highest ID that clsDb.FindLastID reports.
                newID = clsDb.FindLastID("Sammelaufträge") + 1;
                setB.SetLong("ID", newID);
                setB.SetLong("KontoID", setA.GetLong("KontoID"));
                // The copy starts unsent; SammelSetStatus or SammelNachSend sets Status 1 once it
                // goes out.
                setB.SetLong("Status", 0 /* wird nach SEND gesetzt */ );
                setB.SetValue("Kennung", setA.GetValue("Kennung"));
                // Moves the execution date on by Turnus months; a Turnus outside 1 to 24 leaves
                // the copy with an empty date.
                setB.SetValue("AusfDatum", GetNextTermin(setA.GetValue("AusfDatum"), setA.GetLong("Turnus")));
                setB.SetLong("Turnus", setA.GetLong("Turnus"));
                setB.SetValue("Name", setA.GetValue("Name"));
                setB.SetLong("Anzahl", setA.GetLong("Anzahl"));
                setB.SetValue("Währung", setA.GetValue("Währung"));
                setB.SetValue("Betrag", setA.GetValue("Betrag"));
                setB.SetValue("RefNr", setA.GetValue("RefNr"));
                setB.SetValue("Sequenz", setA.GetValue("Sequenz"));
                setB.SetValue("XML", setA.GetValue("XML"));
                setB.SetValue("GläubigerID", setA.GetValue("GläubigerID"));
                setB.SetValue("Einzelposten", setA.GetValue("Einzelposten"));
                setB.SetValue("Datum", MibelixProcs.TodayHbci());
                setB.Update();
                setB.Close();
                setA.Close();
            }
            else
            {
                BralaLia.MsgBox("Sammelauftrag nicht gefunden!", "Send_clsSammel:SammelCopyAuftrag");
                return -1;
            }

            // SammelEinzel kopieren
            Log.Add("SammelCopyAuftrag Einzelaufträge kopieren");
            // 1 is ADODB's adStateOpen value, the same test written out by name elsewhere in this
            // class.
            if (setA.State() == 1) setA.Close();
            setA.Open("SELECT * FROM SammelEinzel WHERE SammelID = " + SammelID, Global.Db);

            // Starts at the highest existing item ID and is raised before each insert, so copied
            // items get consecutive IDs from one above it.
            newVwzID = clsDb.FindLastID("SammelEinzel");

            if (!setA.EOF)
            {
                setA.MoveFirst();
                if (setB.State() == (int)ADODB.ObjectStateEnum.adStateOpen) setB.Close();
                // Opens the table only as a target for AddNew; new rows are appended and nothing
                // is read from it.
                setB.Open("SELECT * FROM SammelEinzel WHERE ID = 0", Global.Db);
                while (!setA.EOF)
                {
                    setB.AddNew();
                    newVwzID++;
                    setB.SetLong("ID", newVwzID);
                    setB.SetValue("Konto_Empf", setA.GetValue("Konto_Empf"));
                    // Every copied item points at the new header ID from the first half of this
                    // method.
                    setB.SetLong("SammelID", newID);
                    setB.SetValue("Kennung", setA.GetValue("Kennung"));
                    setB.SetValue("BLZ_Empf", setA.GetValue("BLZ_Empf"));
                    setB.SetValue("Name", setA.GetValue("Name"));
                    setB.SetValue("Betrag", setA.GetValue("Betrag"));
                    setB.SetValue("Währung", setA.GetValue("Währung"));
                    setB.SetValue("TextSchl", setA.GetValue("TextSchl"));
                    setB.SetValue("VWZ", setA.GetValue("VWZ"));
                    setB.SetValue("MandatsRef", setA.GetValue("MandatsRef"));
                    setB.SetValue("EndToEndId", setA.GetValue("EndToEndId"));
                    setB.SetLong("Kategorie", setA.GetLong("Kategorie"));
                    setB.Update();
                    setA.MoveNext();
                }
                setB.Close();
                setA.Close();
            }
            return newID;
        }

        //===================================================================================
        private static string GetNextTermin(string dat, int turnus)
        //===================================================================================
        {
            // Returns the date turnus months after dat in the same string form. Turnus 3 adds
            // three months; a day that does not exist in the target month is moved back to that
            // month's last day by AddMonths.
            DateTime dt;
            string result;
            // Zero, negative or values above 24 give an empty string instead of a date.
            if (turnus < 1 || turnus > 24)
            {
                result = "";
            }
            else
            {
                dt = dat.ConvHbci2Date();
                dt = dt.AddMonths(turnus);
                result = dt.ConvDate2Hbci();
            }
            return result;
        }

        //===================================================================================
        public static void SammelCheckError(MibelixHbciAuftrag auftr, RecordSet rsAufträge)
        //===================================================================================
        {
            // Reads the bank's HIRMS messages after a bulk send and handles item-level rejections.
            string ids = "";
            string einzel, name;
            int einz;
            double betrag;
            MibelixMeldung msg;
            bool gefunden, schon;
            int anzahl = 0;
            double gesBetrag = 0;

            gefunden = false;
            schon = false;
            for (int i = 0; i < auftr.Meldungen.Count; i++)
            {
                msg = auftr.Meldungen.Items[i];
                if (msg.Kennung == "HIRMS")
                {
                    // Only these four codes count as item errors; each message's Parameter holds
                    // colon-separated item positions.
                    if (msg.Code == 3210 || msg.Code == 3220 || msg.Code == 3290 || msg.Code == 9220)
                    {
                        gefunden = true;
                        einzel = msg.Parameter;
                        // IDs from several messages are appended to one tab-terminated list, and
                        // count and sum are added up.
                        ids = ids + GetErrorIDs(rsAufträge.GetLong("SammelID"), einzel, out einz, out betrag);
                        anzahl += einz;
                        gesBetrag += betrag;
                        Log.Add("   " + msg.Code.ToString() + " IDs = " + ids + " Anz=" + einz.ToString() + " Bet=" + betrag.ToString());
                        // Once code 9220 appears, no new bulk order is made and no dialog is
                        // shown, but the collected IDs are still saved to Memo.
                        if (msg.Code == 9220) schon = true;
                    }
                }
            }
            if (gefunden)		// irgendein Fehler war es
            {
                if (!schon)
                {
                    name = rsAufträge.GetValue("Name");
                    // Without any matching rows the user is told the bank did not say which items
                    // failed.
                    if (ids != "")	// IDs der fehlerhaften Aufträge geliefert
                    {
                        Log.Add("   Neuen Sammelauftrag anlegen: " + ids);
                        int newID;
                        // Moves the failed items to a new '_Fehler' header and recalculates both
                        // headers' totals.
                        newID = doNewSammelAuftrag(rsAufträge.GetLong("SammelID"), ids);
                        if (newID >= 0)
                        {
                            Log.Add("   NewID = " + newID.ToString() + "  GesAnz=" + anzahl + "  GesBet=" + gesBetrag);
                            // Must run after doNewSammelAuftrag: it copies the header totals,
                            // which only now exclude the moved items.
                            AuftragAktualisieren(rsAufträge);
                            string fp = "Fehlerhafte Aufträge: " + anzahl.ToString() + " (Gesamtbetrag " + MibelixProcs.FormatBetragOut(MibelixProcs.Betrag2String(gesBetrag)) + ")" + Environment.NewLine;
                            BralaLia.MsgBox("Einzel-Aufträge des Sammelauftrags '" + name + "' waren fehlerhaft und wurden nicht ausgeführt." + Environment.NewLine
                                + fp + "Es wurde ein neuer Sammelauftrag mit Name '" + name + "_Fehler' mit den fehlerhaften Aufträgen angelegt."
                                , MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            // Adds an Aufträge row for the new header with Status 3.
                            AuftragEinfügen(newID, 3);
                        }
                    }
                    else
                        BralaLia.MsgBox("Einzel-Aufträge des Sammelauftrags '" + name + "' waren fehlerhaft und wurden nicht ausgeführt."
                            + Environment.NewLine + "Leider hat Ihr Institut nicht übermittelt, welche Aufträge ausgeführt wurden. Bitte überprüfen Sie den Auftrag.",
                            MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                // Memo gets the tab-terminated list of failed item IDs, empty when none could be
                // matched.
                rsAufträge.SetValue("Memo", ids);
                rsAufträge.Update();
            }
        }

        //===================================================================================
        private static void SammelAutoText(int SammelID)
        //===================================================================================
        {
            // Replaces every item's VWZ of the given header with its AutoText expansion;
            // exceptions are logged and otherwise ignored.
            Log.Add("SammelAutoText  SammelID = " + SammelID.ToString());
            try
            {
                RecordSet rs;
                rs = new RecordSet("SELECT * FROM SammelEinzel WHERE SammelID = " + SammelID.ToString(), Global.Db);
                if (!rs.EOF)
                {
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        rs.SetValue("VWZ", AutoText.Get(rs.GetValue("VWZ")));
                        rs.MoveNext();
                    }
                    rs.Update();
                    rs.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Add("SammelAutoText: Exception = " + ex);
            }
        }

        public static int doNewSammelAuftrag(int SammelID, string EinzelIDs)
        {
            // Creates a header copy named with '_Fehler' and moves the listed item rows to it by
            // changing their SammelID. Returns the new ID, or -1 when the source header is
            // missing.
            RecordSet rsQ, rsZ;
            bool offen;
            int ID = 0;
            string[] ef;
            int i;

            rsQ = new RecordSet();
            rsZ = new RecordSet();
            //	Sammelauftrag kopieren
            rsQ.Open("select * from Sammelaufträge where ID = " + SammelID.ToString(), Global.Db);
            if (rsQ.State() == (int)ADODB.ObjectStateEnum.adStateOpen & !rsQ.EOF)
            {
                rsQ.MoveFirst();
                rsZ.Open("select * from Sammelaufträge where ID = 0", Global.Db);
                rsZ.AddNew();
                // New header ID is one above clsDb.FindLastID for the table.
                ID = clsDb.FindLastID("Sammelaufträge") + 1;
                rsZ.SetLong("ID", ID);
                rsZ.SetLong("KontoID", rsQ.GetLong("KontoID"));
                // The error copy starts unsent, like copies made by SammelCopyAuftrag.
                rsZ.SetLong("Status", 0 /* wird nach SEND gesetzt */ );
                rsZ.SetValue("Kennung", rsQ.GetValue("Kennung"));
                rsZ.SetValue("NextTermin", rsQ.GetValue("NextTermin"));
                rsZ.SetLong("Turnus", rsQ.GetLong("turnus"));
                // Example: a header named Miete becomes Miete_Fehler, the name SammelCheckError
                // announces to the user.
                rsZ.SetValue("Name", rsQ.GetValue("Name") + "_Fehler");
                rsZ.SetLong("Anzahl", rsQ.GetLong("Anzahl"));
                rsZ.SetValue("Währung", rsQ.GetValue("Währung"));
                rsZ.SetValue("Betrag", rsQ.GetValue("Betrag"));
                rsZ.SetValue("AusfDatum", rsQ.GetValue("AusfDatum"));
                rsZ.SetValue("RefNr", rsQ.GetValue("RefNr"));
                rsZ.SetValue("Datum", MibelixProcs.TodayHbci());
                rsZ.SetLong("Flags", rsQ.GetLong("Flags"));
                rsZ.Update();
                rsZ.Close();
                rsQ.Close();
                offen = true;
            }
            else offen = false;
            if (!offen)
            {
                BralaLia.MsgBox("Der Sammelauftrag konnte nicht gefunden werden", "Send_clsSammel doNewSammelAuftrag");
                return -1;
            }

            // SammelVwz anpassen
            ef = EinzelIDs.Split('\t');
            if (rsQ.State() == (int)ADODB.ObjectStateEnum.adStateOpen) rsQ.Close();
            for (i = 0; i < ef.Length; i++)
            {
                if (ef[i] != "")
                {
                    // Items are moved, not copied, so the original header loses them.
                    rsQ.Open("select * from SammelEinzel where ID = " + ef[i].StringToInt().ToString(), Global.Db);
                    if (!rsQ.EOF)
                    {
                        rsQ.SetLong("SammelID", ID);
                        rsQ.Update();
                    }
                    rsQ.Close();
                }
            }
            // Beträge in den Sammelaufträgen aktualisieren
            UpdateSammelDetails(SammelID);
            UpdateSammelDetails(ID);
            return ID;
        }

        //===================================================================================
        private static string GetErrorIDs(int SammelID, string EinzelNr, out int Anzahl, out double betrag)
        //===================================================================================
        {
            // Turns 1-based item positions like '2:5' into item IDs. With items of IDs 40 to 44 in
            // ID order, position 2 is 41 and 5 is 44, giving '41', tab, '44', tab, with Anzahl 2
            // and their amounts summed.
            int nr;
            string[] ef;
            string result = "";

            Anzahl = 0;
            betrag = 0;
            ef = EinzelNr.Split(':');

            RecordSet rs;
            rs = new RecordSet("select * from SammelEinzel where SammelID = " + SammelID.ToString() + " ORDER BY ID", Global.Db);
            // Counts rows from 1 in ID order, matching the order GeneriereXmlSammel used for the
            // XML.
            nr = 1;
            if (rs.State() == (int)ADODB.ObjectStateEnum.adStateOpen && !rs.EOF)
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    for (int i = 0; i < ef.Length; i++)
                    {
                        if (nr == ef[i].StringToInt())
                        {
                            result = result + rs.GetLong("ID").ToString() + "\t";
                            Anzahl = Anzahl + 1;
                            betrag = betrag + rs.GetValue("Betrag").BetragWert();
                            // Stops at the first match, so a position named twice in EinzelNr is
                            // counted once.
                            break;
                        }
                    }
                    nr++;
                    rs.MoveNext();
                }
            }
            rs.Close();
            return result;
        }

        //===================================================================================
        public static void UpdateSammelDetails(int ID)
        //===================================================================================
        {
            // Writes the item count and the formatted item sum back to the header; a missing
            // header leaves nothing changed.
            int anzahl;
            double betrag;
            RecordSet rs;

            rs = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID =" + ID.ToString(), Global.Db);
            if (rs.State() == (int)ADODB.ObjectStateEnum.adStateOpen && !rs.EOF)
            {
                rs.MoveFirst();
                betrag = GetSammelBetrag(ID, out anzahl);
                rs.SetLong("Anzahl", anzahl);
                rs.SetValue("Betrag", MibelixProcs.FormatBetrag(MibelixProcs.Betrag2String(betrag)));
                rs.Update();
            }
            rs.Close();
            rs = null;
            return;
        }

        //===================================================================================
        public static double GetSammelBetrag(int ID, out int Anzahl)
        //===================================================================================
        {
            // Sums every item's Betrag for a header and returns the count through Anzahl; no items
            // gives 0 and 0.
            double result;
            RecordSet rs;

            result = 0;
            Anzahl = 0;
            rs = new RecordSet("SELECT * FROM SammelEinzel WHERE SammelID =" + ID.ToString(), Global.Db);
            while (!rs.EOF)
            {
                result += rs.GetValue("Betrag").BetragWert();
                Anzahl++;
                rs.MoveNext();
            }
            rs.Close();
            rs = null;
            return result;
        }

        //===================================================================================
        public static void AuftragEinfügen(int SammelID, int Status)
        //===================================================================================
        {
            // Adds an Aufträge row for a bulk header with the given Status, copying account,
            // amount, code and name and pointing SammelID at the header.
            RecordSet rsQ;
            RecordSet rsZ;

            rsQ = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = " + SammelID.ToString(), Global.Db);
            // No EOF test here: the header is expected to exist.
            rsQ.MoveFirst();
            rsZ = new RecordSet("select * from Aufträge where ID = 0", Global.Db);
            rsZ.AddNew();
            rsZ.SetLong("ID", clsDb.FindLastID("Aufträge") + 1);
            rsZ.SetLong("Status", Status);
            rsZ.SetLong("KontoID", rsQ.GetLong("KontoID"));
            rsZ.SetValue("Betrag", rsQ.GetValue("Betrag"));
            rsZ.SetValue("Währung", rsQ.GetValue("Währung"));
            rsZ.SetValue("Kennung", rsQ.GetValue("Kennung"));
            rsZ.SetValue("Name", rsQ.GetValue("Name"));
            // Turnus holds the header's item count, the convention bulk orders use.
            rsZ.SetLong("Turnus", rsQ.GetLong("Anzahl"));
            rsZ.SetLong("SammelID", rsQ.GetLong("ID"));
            rsZ.SetValue("Datum", MibelixProcs.TodayHbci());
            rsZ.SetValue("Zeit", MibelixProcs.NowHbci());
            rsZ.Update();
            rsZ.Close();
            rsQ.Close();
            return;
        }

        //===================================================================================
        public static void AuftragAktualisieren(RecordSet rsAuftr)
        //===================================================================================
        {
            // Copies the header's current Betrag and item count into the given Aufträge row, so it
            // shows the totals left after failed items were moved out.
            RecordSet rsSAuftr;
            rsSAuftr = new RecordSet("SELECT * FROM SammelAufträge WHERE id = " + rsAuftr.GetLong("SammelID").ToString(), Global.Db);
            if (!rsSAuftr.EOF)
            {
                rsSAuftr.MoveFirst();
                if (!rsAuftr.EOF)
                {
                    rsAuftr.SetValue("Betrag", rsSAuftr.GetValue("Betrag"));
                    rsAuftr.SetLong("Turnus", rsSAuftr.GetLong("Anzahl"));
                    rsAuftr.Update();
                }
            }
            rsSAuftr.Close();
        }

        //===================================================================================
        public static bool KennungIsSEPASammel(string Kennung)
        //===================================================================================
        {
            // True for the five SEPA bulk codes; the three codes IsSammelLast accepts are among
            // them.
            switch (Kennung)
            {
                case "HKCCM":
                case "HKCME":
                case "HKDME":
                case "HKBME":
                case "HKDMC":
                    return true;
            }
            return false;
        }

        // Wiederkehrende Zahlungen

        //--------------------------------------------------------------------------
        public static void MultiPayNachSend(int SammelID)
        //--------------------------------------------------------------------------
        {
            // Handles the Zahlungen rows of a finished run: each is detached from the run, its
            // NextTermin moved past its last payment date, and a series that has run out is given
            // Flags 2.
            try
            {
                Log.Add("MultiPayNachSend: Start");
                using (var set1 = new RecordSet("Select * from Zahlungen where SammelID = " + SammelID.ToString(), Global.Db))
                {
                    DateTime zuletzt = DateTime.Now;

                    set1.MoveFirst();
                    // The starting value comes from the first row; DateTime.Now stays only when
                    // the run has no rows.
                    if (!set1.EOF) zuletzt = set1.GetValue("Zuletzt").ConvHbci2Date();
                    Log.Add("MultiPayNachSend: RecordCount = " + set1.RecordCount.ToString());
                    Log.Add("MultiPayNachSend: Zuletzt = " + MibelixProcs.ConvDate2String(zuletzt));
                    while (!set1.EOF)
                    {
                        // Detaching clears the link to the run so a later run starts without these
                        // rows.
                        set1.SetLong("SammelID", 0);
                        if (set1.GetValue("Zuletzt") != "") zuletzt = set1.GetValue("Zuletzt").ConvHbci2Date();
                        if (set1.GetLong("Turnus") != 0)
                        {
                            // Each row is moved on past its own Zuletzt (the date the run paid
                            // it), a row without one past the previous row's.
                            DateTime next = GetNextZahlungTermin(set1.GetValue("NextTermin").ConvHbci2Date(), set1.GetLong("Turnus"), zuletzt);
                            set1.SetValue("NextTermin", next.ConvDate2Hbci());
                            string lm = set1.GetValue("Letztmals");
                            // Only an 8-character Letztmals can end the series; one that converts
                            // to DateTime.MinValue never does.
                            if (lm != null && lm.Length == 8)
                            {
                                DateTime lmdt = lm.ConvHbci2Date();
                                if (next > lmdt && lmdt > DateTime.MinValue)
                                {
                                    Log.Add("Historie: nächste - " + next.ToShortDateString() + ", letzte - " + lmdt.ToShortDateString() + ", as string '" + set1.GetValue("Letztmals") + "'");
                                    // Flags 2 is set when the next due date lies after Letztmals.
                                    set1.SetLong("Flags", 2);
                                }
                            }
                        }
                        else
                        {
                            Log.Add("Historie: Turnus = 0 ");
                            // A one-off payment (Turnus 0) is flagged at once and gets no new
                            // NextTermin.
                            set1.SetLong("Flags", 2);
                        }
                        set1.MoveNext();
                    }
                    set1.Update(); 
                }
            }
            catch (Exception ex)
            {
                Log.Add("MultiPayNachSend: " + ex.ToString());
                MessageBox.Show("Fehler bei wiederkehrenden Zahlungen: " + Environment.NewLine + ex.Message, 
                    "Send.MultiPayNachSend", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        //---------------------------------------------------------------------------
        // letztes Ausführungsdatum vor 'von' suchen
        //---------------------------------------------------------------------------
        private static DateTime GetNextZahlungTermin(DateTime dAkt, int iTurnus, DateTime dVon)
        {
            // Returns dAkt unchanged if it already lies after dVon; otherwise steps it by iTurnus
            // until it is strictly after dVon. Example: Turnus 52 with dAkt 21 days before dVon
            // steps to 14 and 7 days before, then to dVon itself, which does not count as after
            // it, and returns dVon plus 7.
            bool suchen = true;
            DateTime result = dAkt;
            DateTime lastvon = DateTime.Now;

            if (result > dVon) return result;
            while (suchen)
            {
                switch (iTurnus)
                {
                    case 0:     // einmalig
                        break;
                    case 1:     // monatlich
                    case 2:     // zweimonatlich
                    case 3:     // quartalsweise
                    case 4:     // jedes 4. Monat
                    case 5:     // alle 5 Monate
                    case 6:     // halbjährlich
                    case 9:     // alle 9 Monate
                    case 12:    // jährlich
                        // These codes step by their value in months.
                        result = result.AddMonths(iTurnus);
                        break;
                    case 13:    // 13-wöchentlich
                        result = result.AddDays(28);
                        break;
                    case 26:    // 26-wöchentlich
                        result = result.AddDays(14);
                        break;
                    case 52:    // wöchentlich
                        result = result.AddDays(7);
                        break;
                    // Negative: weeks, as the payment form and Berechnung.Weiter count them.
                    default:    // Zahl ist neues Datum
                        // A negative Turnus counts weeks: -2 steps 14 days at a time.
                        result = iTurnus < 0 ? result.AddDays(-7 * iTurnus) : dVon;
                        break;
                }
                // Turnus 0 leaves after one pass and returns lastvon's initial DateTime.Now;
                // MultiPayNachSend never calls with 0.
                if (iTurnus != 0)
                {
                    if (result <= dVon) suchen = true;
                    else
                    {
                        suchen = false;
                        lastvon = result;
                    }
                }
                else suchen = false;
            }
            return lastvon;
        }
    }
}
