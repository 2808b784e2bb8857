/*
 * Reads an XML customer payment status report into group-level summary properties and a list of
 * per-order MibelixPSRAuftrag entries, and also declares MibelixSaldo, a plain holder for balance
 * fields. Parse decodes the text, loads it into sepaDoc and, when a CstmrPmtStsRpt element exists,
 * hands over to ParsePSR, which walks the report's top-level blocks in document order. The group
 * header sets the direction Typ and the original group block fills the summary. Each TxInfAndSts
 * inside an original payment-information block becomes one entry via GetAuftragData, whose account
 * mapping depends on Typ, so the header must be read first. Status and reason codes become German
 * texts through lookups that return unknown codes unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Parser
{
    /// <summary>
    /// Results accumulate in Auftraege across calls. Parse never clears the list, so parsing a
    /// second document into the same instance appends to the entries of the first. Scalar
    /// properties keep their old values wherever the new document lacks the tag.
    /// </summary>
    public class MibelixPaymentStatus
    {
        /// <summary>
        /// Set by Parse and read by ParsePSR, so ParsePSR only works after Parse has loaded a
        /// document.
        /// </summary>
        private XDocument sepaDoc;
        /// <summary>
        /// Stays null until ParsePSR has seen at least one child of a report element.
        /// </summary>
        private XNamespace xNS;

        /// <summary>
        /// Becomes mibelixParserLastschrift when the group header contains CdtrAgt and
        /// mibelixParserGutschrift when it contains DbtrAgt. If both occur, the one later in
        /// document order wins. GetAuftragData uses it to decide which side is the counterparty.
        /// </summary>
        public mibelixGutLastKennung Typ { get; set; }
        /// <summary>
        /// Parse sets neither this nor SammelID, VOPID, Aufklaerungstext, Wartezeit or PollingID;
        /// they keep whatever the caller assigns.
        /// </summary>
        public int AuftragID { get; set; }
        public int SammelID { get; set; }
        /// <summary>
        /// Read from OrgnlNbOfTxs and 0 until the original group block is seen. A value below 2
        /// lets a single order take CtrlSumme as its amount.
        /// </summary>
        public int Anzahl { get; set; }
        /// <summary>
        /// Kept as in the XML, with a decimal point; only the fallback amount copy is converted to
        /// a comma.
        /// </summary>
        public string CtrlSumme { get; set; }
        public string Status { get; set; }
        public string StatusAsString { get; set; }
        public string Reason { get; set; }
        public string ReasonAsString { get; set; }
        public string MsgId { get; set; }
        public string VOPID { get; set; }
        public string Aufklaerungstext { get; set; }
        public int Wartezeit { get; set; }
        public string PollingID { get; set; }
        /// <summary>
        /// Each read appends a fresh empty MibelixPSRAuftrag and returns it, so reading the
        /// property twice adds two entries.
        /// </summary>
        public MibelixPSRAuftrag Add
        {
            get
            {
                mAuftraege.Add(new MibelixPSRAuftrag());
                return mAuftraege[mAuftraege.Count - 1];
            }
        }
        private List<MibelixPSRAuftrag> mAuftraege = new List<MibelixPSRAuftrag>();
        /// <summary>
        /// Returns the list itself, not a copy; ParsePSR and the HTML branch in Parse append to it
        /// directly.
        /// </summary>
        public List<MibelixPSRAuftrag> Auftraege
        {
            get
            {
                return mAuftraege;
            }
        }

        /// <summary>
        /// Prepares an empty instance; call Parse afterwards to fill it.
        /// </summary>
        public MibelixPaymentStatus()
        {
            Init();
            MibelixPSRAuftrag psr = new MibelixPSRAuftrag();
        }

        /// <summary>
        /// Parse's boolean result is dropped here, so a false result shows only through the filled
        /// properties. Exceptions rethrown for non-HTML input still escape the constructor.
        /// </summary>
        public MibelixPaymentStatus(string sXML)
        {
            Init();
            Parse(sXML);
        }

        /// <summary>
        /// Resets the order list and calls Logger.CheckIfLog before Parse writes any log entries.
        /// </summary>
        private void Init()
        {
            mAuftraege = new List<MibelixPSRAuftrag>();
            Logger.CheckIfLog();
        }

        /// <summary>
        /// Returns true when a report element is found and ParsePSR completes. Returns false when
        /// the element is missing, when ParsePSR fails, or when unparsable input looks like HTML.
        /// Any other failure is logged and rethrown.
        /// </summary>
        public bool Parse(string sXML)
        {
            // Caps the logged excerpt at 50 characters, so a 20-character input logs all 20. A
            // null sXML throws here, outside the try block, without a log entry.
            int strLen = 50;
            if (sXML.Length > 50)
                strLen = 50;
            else
                strLen = sXML.Length;


            try
            {
                Logger.WriteLog("MibelixPaymentStatus - Parse XML mit Laenge: " + sXML.Length.ToString() + "\r\n" + sXML.Substring(0, strLen));
                // The decoded result replaces sXML, so if a later step throws, the catch block
                // works on the decoded text.
                sXML = clsGlobal.DecodeText(sXML);
                sepaDoc = XDocument.Parse(sXML);

                var psr = from p in sepaDoc.Descendants() where p.Name.LocalName == "CstmrPmtStsRpt" select p;
                // Only the local name is compared, so the report element may sit at any depth and
                // in any namespace.
                if (psr.Count() == 0)
                {
                    Logger.WriteLog("MibelixPaymentStatus - CstmrPmtStsRpt nicht gefunden");
                    return false;
                }
                return ParsePSR();
            }
            catch (Exception ex)
            {
                // Decoding can shorten the text, so the excerpt length is clamped again to keep
                // Substring in range.
                strLen = Math.Min(strLen, sXML.Length);
                // Input containing a paragraph tag is treated as an HTML page rather than a
                // report. One placeholder entry with status RVNA is added and false is returned
                // instead of throwing.
                if (sXML.IndexOf("<p>") > -1)
                {
                    MibelixPSRAuftrag psr = new MibelixPSRAuftrag();
                    psr.Status = "RVNA";
                    Auftraege.Add(psr);
                    Logger.WriteLog("MibelixPaymentStatus - HTML:\r\n" + sXML.Substring(0, strLen));
                    return false;
                }
                else
                {
                    Logger.WriteLog("MibelixPaymentStatus - Catch: Ein Fehler ist aufgetreten:\r\n" + sXML.Substring(0, strLen) + "\r\n" + ex.ToString());
                    // A bare throw keeps the original stack trace for the caller.
                    throw;
                }
            }
        }

        /// <summary>
        /// psrauf and sepakonto collect one order at a time and are replaced once each transaction
        /// is stored. bKopf records that group information was read and no transaction has consumed
        /// it yet.
        /// </summary>
        private bool ParsePSR()
        {
            MibelixPSRAuftrag psrauf = new MibelixPSRAuftrag();
            MibelixKonto sepakonto = new MibelixKonto();
            string name = "";
            bool bKopf = false;
            string msgid = "";
            try
            {
                IEnumerable<XElement> psr = from p in sepaDoc.Descendants() where p.Name.LocalName == "CstmrPmtStsRpt" select p;
                // Elements() yields only direct children, so the switch sees each report's
                // top-level blocks in document order; blocks with other names are ignored.
                foreach (XElement statusReport in psr.Elements())
                {
                    // The namespace is taken from the document root, not from the report element;
                    // GetGlaubigerID receives it later when reading mandate data.
                    xNS = sepaDoc.Root.Name.Namespace;
                    name = statusReport.Name.LocalName;
                    switch (name)
                    {
                        case "GrpHdr":
                            // The lookups below search the whole header, not the current element,
                            // so each repeat of a matching descendant stores the first occurrence
                            // again.
                            foreach (XElement element in statusReport.Descendants())
                            {
                                if (element.Name.LocalName == "MsgId")
                                    MsgId = GetInnerText(statusReport, "MsgId");
                                else if (element.Name.LocalName == "BICFI")
                                    sepakonto.BIC = GetInnerText(statusReport, "BICFI");
                                else if (element.Name.LocalName == "CdtrAgt")
                                    Typ = mibelixGutLastKennung.mibelixParserLastschrift;
                                else if (element.Name.LocalName == "DbtrAgt")
                                    Typ = mibelixGutLastKennung.mibelixParserGutschrift;
                            }
                            break;
                        case "OrgnlGrpInfAndSts":
                            //Gruppeninformationstyp zu diesem AuftragID
                            msgid = GetInnerText(statusReport, "OrgnlMsgId");
                            Status = GetInnerText(statusReport, "GrpSts");
                            // The single-order amount fallback further down relies on this block
                            // preceding the payment blocks; otherwise Anzahl is still 0 at that
                            // point.
                            Anzahl = Procs.MibelixProcs.StringToInt(GetInnerText(statusReport, "OrgnlNbOfTxs"));
                            CtrlSumme = GetInnerText(statusReport, "OrgnlCtrlSum");
                            StatusAsString = GetStatusAsString(Status);
                            // StsRsnInf yields all text nested inside it joined together. A lone
                            // Rsn/Cd of AC01 gives AC01, which maps to its text. An added AddtlInf
                            // lengthens the string, so the lookup returns it unchanged.
                            Reason = GetInnerText(statusReport, "StsRsnInf");
                            ReasonAsString = GetReasonAsString(Reason);
                            bKopf = true;
                            break;
                        case "OrgnlPmtInfAndSts":
                            // Transaktionstyp zu diesem Einzelauftrag
                            psrauf.PmtInfID = GetInnerText(statusReport, "OrgnlPmtInfId");
                            // These payment-block values are provisional. GetAuftragData later
                            // replaces Status, StatusAsString, Reason and ReasonAsString with the
                            // transaction's values, which are empty strings when the transaction
                            // lacks those tags.
                            psrauf.Status = GetInnerText(statusReport, "PmtInfSts");
                            psrauf.StatusAsString = GetStatusAsString(psrauf.Status);
                            psrauf.Reason = GetInnerText(statusReport, "StsRsnInf");
                            psrauf.ReasonAsString = GetReasonAsString(psrauf.Reason);
                            foreach (XElement element in statusReport.Elements())
                            {
                                switch (element.Name.LocalName)
                                {
                                    case "TxInfAndSts":
                                        // GetAuftragData always writes konto.BIC and konto.IBAN
                                        // from the transaction, replacing the BIC taken from the
                                        // group header.
                                        GetAuftragData(element, psrauf, sepakonto);
                                        psrauf.Auftrag.Konto = sepakonto;
                                        psrauf.MsgId = msgid;
                                        // Set again because psrauf is a new object for every
                                        // transaction after the first in the same block.
                                        psrauf.PmtInfID = GetInnerText(statusReport, "OrgnlPmtInfId");
                                        if (Anzahl < 2)  //Bei mehr als einem Auftrag sind Einzelbetrag und Sammelbetrag
                                        {
                                            // Example: with Anzahl 1, no InstdAmt and CtrlSumme
                                            // 150.00, Wert becomes 150,00.
                                            if (string.IsNullOrEmpty(psrauf.Auftrag.Betrag.Wert) && !string.IsNullOrEmpty(CtrlSumme))
                                                psrauf.Auftrag.Betrag.Wert = CtrlSumme.Replace(".", ",");
                                        }
                                        Auftraege.Add(psrauf);
                                        // Fresh objects keep later transactions from sharing state
                                        // with the entry just stored, and clearing bKopf prevents
                                        // the extra group-level entry after the loop.
                                        sepakonto = new MibelixKonto();
                                        psrauf = new MibelixPSRAuftrag();
                                        bKopf = false;  //wurde bereits verarbeitet
                                        break;
                                }
                            }
                            break;
                    }
                }
                // Reached when group information was read and no transaction came after it, for
                // example a report rejected as a whole with only GrpHdr and OrgnlGrpInfAndSts. A
                // single entry then gets the group count, status and reason, keeping any values
                // that a payment block without transactions already set.
                if (bKopf)  // Gruppeninformationstyp vorhanden und keine Einzelauftraege ?
                {
                    if (psrauf.Anzahl == 0)
                        psrauf.Anzahl = Anzahl;
                    if (String.IsNullOrEmpty(psrauf.Status))
                        psrauf.Status = Status;
                    if (String.IsNullOrEmpty(psrauf.StatusAsString))
                        psrauf.StatusAsString = StatusAsString;
                    if (String.IsNullOrEmpty(psrauf.Reason))
                        psrauf.Reason = Reason;
                    if (String.IsNullOrEmpty(psrauf.ReasonAsString))
                        psrauf.ReasonAsString = ReasonAsString;
                    psrauf.Auftrag.Konto = sepakonto;
                    Auftraege.Add(psrauf);
                }

                return true;
            }
            catch (Exception ex)
            {
                // A failure mid-report logs the current block name and returns false, leaving
                // entries added before the failure in Auftraege.
                Logger.WriteLog("ParsePSR : " + name + "\r\n" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Searches depth-first and returns the Value of the first descendant with that local name,
        /// meaning all its nested text joined. The element itself is not tested, and a missing tag
        /// yields an empty string, never null.
        /// </summary>
        private string GetInnerText(XElement element, string sTag)
        {
            string InnerText = "";
            foreach (XElement child in element.Descendants())
            {
                if (child.Name.LocalName == sTag)
                {
                    InnerText = child.Value;
                    return InnerText;
                }
            }
            return InnerText;
        }

        private void GetAuftragData(XElement element, MibelixPSRAuftrag auftrag, MibelixKonto konto)
        {
            // Amounts switch the decimal point to a comma, so 12.50 becomes 12,50. The currency is
            // always set to EUR, whatever the XML says.
            auftrag.Auftrag.Betrag.Wert = GetInnerText(element, "InstdAmt").Replace(".",",");
            auftrag.Auftrag.Betrag.Waehrung = "EUR";

            // For direct debits the debtor is the counterparty and the creditor's account fills
            // konto. Any other Typ value swaps the roles, making the creditor the counterparty.
            if (Typ == mibelixGutLastKennung.mibelixParserLastschrift)
            {
                auftrag.Auftrag.Mandatsref = GetInnerText(element, "MndtId");
                // Removing hyphens turns YYYY-MM-DD into YYYYMMDD.
                auftrag.Auftrag.DtOfSgntr = GetInnerText(element, "DtOfSgntr").Replace("-", "");
                auftrag.Auftrag.GläubigerID = clsGlobal.GetGlaubigerID(element, xNS);
                // Each string array names the element chain to follow, such as DbtrAcct, Id, IBAN.
                auftrag.Auftrag.GegenKonto.BIC = clsGlobal.GetInnerText(element, new string[] { "DbtrAgt", "FinInstnId", "BICFI" });
                auftrag.Auftrag.GegenKonto.IBAN = clsGlobal.GetInnerText(element, new string[] { "DbtrAcct", "Id", "IBAN" });
                auftrag.Auftrag.Empfaenger = clsGlobal.GetInnerText(element, new string[] { "Dbtr", "Pty", "Nm" });
                konto.BIC = clsGlobal.GetInnerText(element, new string[] { "CdtrAgt", "FinInstnId", "BICFI" });
                konto.IBAN = clsGlobal.GetInnerText(element, new string[] { "CdtrAcct", "Id", "IBAN" });
                auftrag.Auftrag.AuftragGeber = clsGlobal.GetInnerText(element, new string[] { "Cdtr", "Pty", "Nm" });
            }
            else
            {
                auftrag.Auftrag.GegenKonto.BIC = clsGlobal.GetInnerText(element, new string[] { "CdtrAgt", "FinInstnId", "BICFI" });
                auftrag.Auftrag.GegenKonto.IBAN = clsGlobal.GetInnerText(element, new string[] { "CdtrAcct", "Id", "IBAN" });
                auftrag.Auftrag.Empfaenger = clsGlobal.GetInnerText(element, new string[] { "Cdtr", "Pty", "Nm" });
                konto.BIC = clsGlobal.GetInnerText(element, new string[] { "DbtrAgt", "FinInstnId", "BICFI" });
                konto.IBAN = clsGlobal.GetInnerText(element, new string[] { "DbtrAcct", "Id", "IBAN" });
                auftrag.Auftrag.AuftragGeber = clsGlobal.GetInnerText(element, new string[] { "Dbtr", "Pty", "Nm" });
            }
            auftrag.Auftrag.Verwendungszweck = clsGlobal.GetInnerText(element, new string[] { "RmtInf", "Ustrd" });
            auftrag.Auftrag.SequenceTyp = clsGlobal.GetInnerText(element, new string[] { "PmtTpInf", "SeqTp" });
            // These transaction-level values replace whatever the payment block stored in the same
            // entry.
            auftrag.Auftrag.EndToEndID = GetInnerText(element, "OrgnlEndToEndId");
            auftrag.StatusID = GetInnerText(element, "StsId");
            auftrag.Status = GetInnerText(element, "TxSts");
            auftrag.StatusAsString = GetStatusAsString(auftrag.Status);
            auftrag.Reason = clsGlobal.GetInnerText(element, new string[] { "Rsn", "Cd" });
            auftrag.ReasonAsString = GetReasonAsString(auftrag.Reason);
            // The additional reason text is stored twice, also as the entry's Name.
            auftrag.ReasonZusatz = GetInnerText(element, "AddtlInf");
            auftrag.Name = auftrag.ReasonZusatz;    
        }
        /// <summary>
        /// Exact, case-sensitive match on the status code. The first four codes report name-check
        /// results and the rest report processing states. Unknown or empty codes come back
        /// unchanged.
        /// </summary>
        private string GetStatusAsString(string status)
        {
            switch (status)
            {
                case "RCVC":
                    return "Volle Übereinstimmung zwischen Namen und IBAN.";
                case "RVMC":
                    return "Teilweise Übereinstimmung; der korrekte Name wird zurückgemeldet.";
                case "RVNM":
                    return "Keine Übereinstimmung.";
                case "RVNA":
                    return "Prüfung nicht anwendbar.";
                case "PDNG(":
                    return "Zwischenstand, das finale Ergebnis steht noch aus.";
                case "RCVD":
                    return "Zahlungsdienstleisters hat Auftrag erhalten";
                case "ACTC":
                    return "Technische Prüfung erfolgreich";
                case "ACCP":
                    return "Technische Prüfung sowie Überprüfung des Kundenprofils erfolgreich";
                case "ACWC":
                    return "Technische Prüfung sowie Überprüfung des Kundenprofils nach Anpassung des Auftrages erfolgreich";
                case "ACSP":
                    return "Auftrag wird ausgeführt, Buchung in Vorbereitung";
                case "ACSC":
                    return "Buchung auf Kundenkonto ist erfolgt";
                case "PART":
                    return "Verschiedene Zustände innerhalb des Sammlers bzw. der Transaktionen vorhanden";
                case "RJCT":
                    return "Auftrag wurde nicht ausgeführt";
                case "PDNG":
                    return "Schwebender Zustand, weitere Prüfungen und Status-Updates werden noch vorgenommen";
                default:
                    return status;
            }
        }

        /// <summary>
        /// Translates reason codes into German explanations. Unknown or empty codes are returned as
        /// given, and null stays null.
        /// </summary>
        private string GetReasonAsString(string reason)
        {
            switch (reason)
            {
                case "AC01":
                    return "IBAN fehlerhaft";
                case "AC04":
                    return "Konto aufgelöst";
                case "AC06":
                    return "Konto gesperrt";
                case "AC13":
                    return "Der Zahler ist ein Verbraucher";
                case "AG01":
                    return "Zahlungsart für Konto unzulässig";
                case "AG02":
                    return "Transaktionscode ungültig";
                case "AG03":
                    return "Der Namensabgleich mit dem ZDL des Zahlungsempfaengers ist aktuell nicht moeglich";
                case "AM01":
                    return "Betrag is Null";
                case "AM02":
                    return "Betrag is unzulässig";
                case "AM04":
                    return "Rückgabe mangels Deckung";
                case "AM05":
                    return "Doppeleinreichung";
                case "AM07":
                    return "Betrag gesperrt";
                case "AM09":
                    return "Betrag nicht korrekt";
                case "AM10":
                    return "Summe Einzelbeträge ungleich Prüfsumme";
                case "BE01":
                    return "Die Kennung des Endkunden passt nicht zu der entsprechenden Kontonummer";
                case "BE05":
                    return "Gläubiger - ID ungültig";
                case "BE06":
                    return "Auftraggeber / Zahlungsempfänger unbekannt.";
                case "BE07":
                    return "Adresse des Zahlers(Zahlungspflichtigen) fehlt oder unvollständig";
                case "CNOR":
                    return "Die Bank des Creditors ist(im CSM) nicht registriert";
                case "DNOR":
                    return "Die Bank des Debtors ist(im CSM) nicht registriert";
                case "DT01":
                    return "ungültiges Datum(z.B.falsches Abrechnungsdatum)";
                case "ED05":
                    return "Die Begleichung der Transaktion ist fehlgeschlagen.";
                case "FF01":
                    return "Dateiformat ungültig";
                case "MD01":
                    return "kein gültiges Mandat";
                case "MD02":
                    return "Die Daten zum Mandat fehlen oder sind nicht korrekt.";
                case "MD07":
                    return "Kontoinhaber verstorben";
                case "MS02":
                    return "Rückgabe durch den Zahler(Zahlungspflichtigen) vor Fälligkeit(Refusal)";
                case "MS03":
                    return "Grund nicht spezifiziert";
                case "RC01":
                    return "BIC ungültig";
                case "RR01":
                    return "Aufsichtsrechtliche Gründe, fehlendes Konto / fehlende Id des Zahlers";
                case "RR02":
                    return "Aufsichtsrechtliche Gründe, fehlender Name / fehlende Adresse des Zahlers";
                case "RR03":
                    return "Aufsichtsrechtliche Gründe, fehlender Name / fehlende Adresse des Zahlungsempfängers";
                case "RR04":
                    return "Aufsichtsrechtliche Gründe";
                case "SL01":
                    return "Spezifische Dienstleistung der Bank des Zahlers(Zahlungspflichtigen)";
                case "TM01":
                    return "CutOff - Zeit überschritten";
                default:
                    return reason;
            }
        }
        /// <summary>
        /// Maps codes that describe corrections made by the payment service provider; any other
        /// value is returned unchanged.
        /// </summary>
        private string ReasonZusatzAsString(string zusatz)
        {
            switch (zusatz)
            {
                case "DT06":
                    return "Vom Kunden vorgegebenes Ausführungsdatum wurde hochgesetzt bzw. Vom Kunden vorgegebenes Fälligkeitsdatum der Lastschrift wurde hochgesetzt";
                case "RC01":
                    return "BIC ungültig (vom Kunden vorgegebene BIC wurde korrigiert)";
                case "RR10":
                    return "Unzulässige Zeichen wurden ersetzt";
                case "NARR":
                    return "Daten wurden seitens Zahlungsdienstleisters korrigiert";
                default:
                    return zusatz;          }
        }
    }

    /// <summary>
    /// Plain holder for one balance. The constructor sets every string to empty and Zwischensaldo
    /// to false, so unset fields read as empty rather than null.
    /// </summary>
    public class MibelixSaldo
    {
        public MibelixSaldo()
        {
            Kennung = "";
            Datum = "";
            Waehrung = "";
            Wert = "";
            Konstant = "";
            Zwischensaldo = false;
        }

        public string Kennung { get; set; }
        public string Datum { get; set; }
        public string Waehrung { get; set; }
        public string Wert { get; set; }
        public string Konstant { get; set; }
        public bool Zwischensaldo { get; set; }
    }
}
