/*
 * Extracts payment data from a ZUGFeRD invoice XML into a MibelixAuftrag, which callers read
 * through ZahlDaten after construction. The constructor stores the version and runs the parse.
 * Only version 2 is handled, and any other version or a failed XML parse leaves ZahlDaten null.
 * The version-2 parse walks every element of the document and passes the header, agreement and
 * settlement elements to separate readers. These readers fill parts of the same _auftrag and each
 * logs its own exceptions, so a failure in one reader still lets the others run and the parse
 * still counts as successful.
 */
using System;
using System.Xml.Linq;

namespace Mibelix.Banco.Parser
{
    public class DalleTro_Welvetro
    {

        /// <summary>
        /// Created anew at the start of each version-2 parse and shared by all readers; the
        /// constructor sets it back to null when the parse returns false.
        /// </summary>
        private MibelixAuftrag _auftrag;

        /// <summary>
        /// Only the value 2 leads to a parse; every other value makes ParseZUGFeRD return false.
        /// </summary>
        private int ZugFerdVersion = 0; // 2 ....

        /// <summary>
        /// Zugferd xml aus Rechnung rauspulen
        /// </summary>
        public DalleTro_Welvetro(string sXML, int Version)
        {
            ZugFerdVersion = Version;

            // ParseZUGFeRD_V22 assigns _auftrag before it can fail, so this null is what tells
            // callers that the parse failed.
            if (!ParseZUGFeRD(sXML)) _auftrag = null;
        }

        public MibelixAuftrag ZahlDaten { get { return _auftrag; } }
        private bool ParseZUGFeRD(string sXML)
        {
            try
            {

                // Exceptions from the version-specific parse are also caught here, logged, and
                // turned into false.
                if (ZugFerdVersion == 2) return ParseZUGFeRD_V22(sXML);
                return false;
            }
            catch (Exception ex)
            {
                Logger.WriteLog("ParseZUGFeRD: catch\r\n" + ex.ToString(), false);
                return false;
            }
        }
        /// <summary>
        /// zUGfeRD auseinansperren und Werte holen
        /// </summary>
        /// <param name="sXML"></param>
        /// <returns></returns>
        private bool ParseZUGFeRD_V22(string sXML)
        {
            try
            {
                _auftrag = new MibelixAuftrag();
                XDocument xmldoc = new XDocument();

                xmldoc = XDocument.Parse(sXML);
                // Descendants yields every element at any depth in document order, and matching on
                // LocalName ignores the namespace prefix. An element that occurs more than once
                // calls its reader each time, so later occurrences overwrite values set by earlier
                // ones.
                foreach (XElement El1 in xmldoc.Descendants())
                {

                    switch (El1.Name.LocalName)
                    {

                        case "SpecifiedExchangedDocumentContext":
                            {
                                break;
                            }
                        case "ExchangedDocument": // Kopfdaten Zugferd
                            {
                                GetHeaderDaten(El1);


                                break;
                            }

                        case "ApplicableHeaderTradeAgreement": // Daten des Empfängers
                            {
                                GetEmpfänger_V22(El1);


                                break;
                            }

                        case "ApplicableHeaderTradeSettlement":
                            {
                                // auch ApplicableSupplyChainTradeSettlement
                                GetZahlungsDaten_V22(El1);

                                break;
                            }

                    }
                }

            }
            catch (Exception ex)
            {

                Logger.WriteLog("ParseZUGFeRD_V22: catch\r\n" + ex.ToString(), false);
                return false;
            }
            // True is returned even when a reader logged an exception, because each reader catches
            // its own.
            return true;

        }
        // SearchTerms: 'ApplicableSupplyChainTradeSettlement','ApplicableHeaderTradeSettlement'
        private void GetZahlungsDaten_V22(XElement xN)
        {
            //Name, VWZ, Betrag, WRG, IBAN, BIC, IdentCode, Mandatsreferenz, Gläubiger-ID

            try
            {
                //'MonetarySummation'
                _auftrag.Betrag.Wert = clsGlobal.GetInnerText(xN, new[] { "SpecifiedTradeSettlementHeaderMonetarySummation", "DuePayableAmount" });
                // DuePayableAmount is preferred; GrandTotalAmount is read only when that result
                // came back null or empty.
                if(string.IsNullOrEmpty(_auftrag.Betrag.Wert)) 
                {
                    //grand total amount == gesamtbetrag
                    _auftrag.Betrag.Wert = clsGlobal.GetInnerText(xN, new[] { "SpecifiedTradeSettlementHeaderMonetarySummation", "GrandTotalAmount" });
                }
                _auftrag.Betrag.Waehrung = clsGlobal.GetInnerText(xN, "InvoiceCurrencyCode");

                //SpecifiedSCTradeSettlementPaymentMeans
                _auftrag.GegenKonto.IBAN = clsGlobal.GetInnerText(xN, new[] { "SpecifiedTradeSettlementPaymentMeans", "PayeePartyCreditorFinancialAccount", "IBANID" });
                // The BIC is looked up by its own path within the settlement element, not under
                // the payment-means element used for the IBAN.
                _auftrag.GegenKonto.BIC = clsGlobal.GetInnerText(xN, new[] { "PayeeSpecifiedCreditorFinancialInstitution", "BICID" });

                //PaymentReference
                _auftrag.EndToEndID = clsGlobal.GetInnerText(xN, "PaymentReference");

                //mandatsreferenz, gläubiger-ID fehlen

            }
            catch (Exception ex)
            {
                Logger.WriteLog("ParseZUGFeRD: GetZahlungsDaten_V22: catch\r\n" + ex.ToString(), false);
            }
        }
        private void GetHeaderDaten(XElement xN)
        {
            string cKennz = "";
            string cNr = "";
            string sKunden = "";
            try
            {

                // Every descendant named ID or Name anywhere below ExchangedDocument is read, so
                // the last one in document order wins.
                foreach (XElement El in xN.Descendants())
                {

                    switch (El.Name.LocalName)
                    {
                        case "ID":
                            {
                                cNr = El.Value;

                                break;
                            }
                        case "Name":
                            {
                                // name in der XMLdatei
                                cKennz = El.Value;

                                break;
                            }

                    }

                }
                // Name comes first, then ID, each with a leading space that Trim removes. For Name
                // "Rechnung" and ID "R-17" the purpose becomes "Rechnung R-17"; with neither found
                // it becomes "".
                if (!string.IsNullOrEmpty(cKennz)) sKunden = sKunden + " " + cKennz;
                if(!string.IsNullOrEmpty(cNr)) sKunden = sKunden + " " + cNr;
                _auftrag.Verwendungszweck = sKunden.Trim();
            }
            catch (Exception ex)
            {

                Logger.WriteLog("ParseZUGFeRD: GetHeaderDaten: catch\r\n" + ex.ToString(), false);
            }
        }

        // S43 SellerTradeParty

        private void GetEmpfänger_V22(XElement xN)
        {
            try
            {
                // Only the seller party's name is taken as the recipient.
                _auftrag.Empfaenger = clsGlobal.GetInnerText(xN, new[] { "SellerTradeParty", "Name" });
            }
            catch (Exception ex)
            {
                Logger.WriteLog("ParseZUGFeRD: GetEmpfänger_V22: catch\r\n" + ex.ToString(), false);
            }
        }
        /// <summary>
        /// Follows a path of local names one step at a time: each step takes the first descendant,
        /// at any depth, of the element found by the previous step. For {"A","B"} it finds the
        /// first A below element in document order, then the first B inside that A, and returns
        /// that B's value. If any step finds nothing, or the array is empty, "" is returned.
        /// </summary>
        public string GetInnerText(XElement element, string[] sNode)
        {
            int iMax = sNode.Length;
            int iC = 0;
            string sReturn = "";
            bool bFound = false;
            for (iC = 0; iC < iMax; iC++)
            {
                if (iC > 0)
                {
                    if (!bFound)
                    {
                        break;
                    }
                }
                bFound = false;
                foreach (XElement node1 in element.Descendants())
                {


                    // bFound is reset to false before this loop and the loop breaks on the first
                    // match, so this condition holds for every node visited.
                    if (iC == 0 | !bFound)
                    {
                        if (node1.Name.LocalName == sNode[iC])
                        {

                            // At the last name the match's value is returned at once; otherwise
                            // the match becomes the element in which the next name is searched.
                            if (iC == (iMax - 1))
                            {
                                sReturn = node1.Value;

                                return sReturn;
                            }
                            // zweite Node gefunden 
                            element = node1;
                            bFound = true;
                            break;
                        }
                    }
                }
                if (!bFound)
                {
                    break;
                }
            }
            return sReturn;
        }
    }
}
