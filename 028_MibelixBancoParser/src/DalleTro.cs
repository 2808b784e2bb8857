/*
 * Reads payment data out of a ZUGFeRD invoice XML string into a MibelixAuftrag. The constructor
 * stores the version number and hands the string to ParseZUGFeRD, which picks the version 1 or
 * version 2 walker. Each walker creates a fresh MibelixAuftrag in _auftrag, parses the text with
 * XDocument and visits every element in document order, handing matching sections to header, payee
 * and payment helpers that all write into that shared object. The helpers log and swallow their
 * own exceptions, so a document with missing parts still counts as parsed and keeps whatever was
 * filled before the failure. ZahlDaten is left null only when a walker itself fails or the version
 * is neither 1 nor 2.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using Mibelix;

namespace Mibelix.Banco.Parser
{
    public class DalleTro
    {
        private string pdfFile;
        private MibelixAuftrag _auftrag;
        /// <summary>
        /// Raw XML text, set by ParseZUGFeRD before either walker runs; the walkers read it from
        /// here instead of taking a parameter, so it must be assigned first.
        /// </summary>
        private string mXML = "";

        /// <summary>
        /// Selects the walker: 1 for the ZUGFeRD 1.0 element names, 2 for the 2.x names; any other
        /// value makes parsing fail.
        /// </summary>
        private int ZugFerdVersion = 0;
        public DalleTro(string sXML, int Version)
        {
            ZugFerdVersion = Version;
            // A false result discards any partly filled object, so callers see null rather than
            // half-read data; for an unknown version _auftrag was never assigned and stays null
            // anyway.
            if (!ParseZUGFeRD(sXML)) _auftrag = null;
        }


        /// <summary>
        /// This is null until a parser for version 1 or 2 has run. Fields that were not found keep
        /// whatever MibelixAuftrag starts with.
        /// </summary>
        public MibelixAuftrag ZahlDaten
        {
            get { return _auftrag; }
        }


        private bool ParseZUGFeRD(string sXML)
        {
            try
            {
                mXML = sXML;

                if (ZugFerdVersion == 1)
                    return ParseZUGFeRD_V1();
                if (ZugFerdVersion == 2)
                    return ParseZUGFeRD_V22();

                // Any version other than 1 or 2 ends here without creating a MibelixAuftrag.
                return false;
            }
            catch (Exception ex)
            {
               Logger.WriteLog("ParseZUGFeRD: catch\r\n" + ex.ToString(), false);
                return false;
            }
        }

#region Parse ZugFerd Version 1.0
            private bool ParseZUGFeRD_V1()
            {
                try
                {
                    // A new object for each parse, so values from an earlier document never carry
                    // over; every helper below writes into this instance.
                    _auftrag = new MibelixAuftrag();
                    XDocument xDoc = new XDocument();


                    xDoc = XDocument.Parse(mXML);
                    // Descendants yields every element at any depth in document order, so nested
                    // sections are matched too, and a section that occurs twice is handled twice,
                    // with the later call overwriting fields.
                    foreach (XElement xN in xDoc.Descendants())
                    {
                        switch (xN.Name.LocalName)
                        {
                            case "SpecifiedExchangedDocumentContext":
                                break;
                            case "HeaderExchangedDocument":
                                GetHeaderDaten(xN);
                                break;
                            case "SpecifiedSupplyChainTradeTransaction":
                                GetEmpfänger_V1(xN);
                                break;
                            case "ApplicableSupplyChainTradeSettlement":
                                GetZahlungsDaten_V1(xN);
                                break;
                        }
                    }
                }
                catch (Exception)
                {
                    // Any failure here, typically malformed XML in XDocument.Parse, returns false
                    // without logging, unlike the 2.2 path.
                    return false;
                }
                return true;
            }

    #region Parts Ver1.0
       
            /// <summary>
            /// Scans every element below the settlement section; repeated IBANID, BICID or
            /// GrandTotalAmount elements overwrite each other, so the last one in document order
            /// wins.
            /// </summary>
            private void GetZahlungsDaten_V1(XElement xN)
            {
                try
                {
                    foreach (XElement xx in xN.Descendants())
                    {
                        switch (xx.Name.LocalName)
                        {
                            case "IBANID":
                                _auftrag.GegenKonto.IBAN = xx.Value;
                                break;
                            case "BICID":
                                _auftrag.GegenKonto.BIC = xx.Value;
                                break;
                            case "GrandTotalAmount":
                                // The text is copied as-is without parsing: a GrandTotalAmount
                                // element with text 119.00 and currencyID EUR gives Wert "119.00"
                                // and Waehrung "EUR".
                                _auftrag.Betrag.Wert = xx.Value;
                                // Without a currencyID attribute, Attribute returns null and
                                // reading Value throws; the catch logs this and ends the scan,
                                // leaving Wert already set and any later IBAN or BIC unread.
                                _auftrag.Betrag.Waehrung = xx.Attribute("currencyID").Value;
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {

                    Logger.WriteLog("ParseZUGFeRD: GetZahlungsDaten_V1: catch\r\n" + ex.ToString(), false);
                }
            }


            private void GetZahlungsDaten_V1(XmlNode xN)
            {
                try
                {
                    foreach (XElement xx in xN.ChildNodes)
                    {
                        switch (xx.Name.LocalName)
                        {
                            case "IBANID":
                                _auftrag.GegenKonto.IBAN = xx.Value;
                                break;
                            case "BICID":
                                _auftrag.GegenKonto.BIC = xx.Value;
                                break;
                            case "GrandTotalAmount":
                                _auftrag.Betrag.Wert = xx.Value;
                                _auftrag.Betrag.Waehrung = xx.Attribute("currencyID").Value;
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteLog("ParseZUGFeRD: GetZahlungsDaten_V1: catch\r\n" + ex.ToString(), false);
                }
            }
#endregion

#endregion

#region Parse ZugFerd Version 2.2

        /// <summary>
        /// Same walk as the 1.0 parser but with the 2.x section names; the payee comes from the
        /// trade agreement section rather than the whole transaction.
        /// </summary>
        private bool ParseZUGFeRD_V22()
        {
            try
            {
                _auftrag = new MibelixAuftrag();

                XDocument xDoc = new XDocument();

                xDoc = XDocument.Parse(mXML);

                // As in version 1, every element at any depth is visited, so each matching section
                // triggers its helper once per occurrence.
                foreach (XElement xN in xDoc.Descendants())
                {
                    switch (xN.Name.LocalName)
                    {
                        case "SpecifiedExchangedDocumentContext":
                            break;
                        case "ExchangedDocument":
                            GetHeaderDaten(xN);
                            break;
                        case "ApplicableHeaderTradeAgreement":
                            GetEmpfänger_V22(xN);
                            break;
                        case "ApplicableHeaderTradeSettlement":
                            GetZahlungsDaten_V22(xN);
                            break;

                    }
                  
                }
            }
            catch (Exception ex)
            {
                // Unlike the 1.0 path, a failure here is logged before returning false.
                Logger.WriteLog("ParseZUGFeRD_V22: catch\r\n" + ex.ToString(), false);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Reads fixed chains of element names through clsGlobal.GetInnerText; each assignment
        /// replaces the field with whatever that call returns.
        /// </summary>
        private void GetZahlungsDaten_V22(XElement xN)
        {
            try
            {
                _auftrag.Betrag.Wert = clsGlobal.GetInnerText(xN, "SpecifiedTradeSettlementHeaderMonetarySummation", "DuePayableAmount");
                // DuePayableAmount is preferred; GrandTotalAmount is read instead only when the
                // first lookup yields null or an empty string.
                if (String.IsNullOrEmpty(_auftrag.Betrag.Wert))
                    _auftrag.Betrag.Wert = clsGlobal.GetInnerText(xN, "SpecifiedTradeSettlementHeaderMonetarySummation", "GrandTotalAmount");

                // Currency comes from the invoice-level code, not from an attribute on the amount
                // as in version 1.
                _auftrag.Betrag.Waehrung = clsGlobal.GetInnerText(xN, "InvoiceCurrencyCode");
                _auftrag.GegenKonto.IBAN = clsGlobal.GetInnerText(xN, "SpecifiedTradeSettlementPaymentMeans", "PayeePartyCreditorFinancialAccount", "IBANID");
                _auftrag.GegenKonto.BIC = clsGlobal.GetInnerText(xN, "PayeeSpecifiedCreditorFinancialInstitution", "BICID");
                // The payment reference is stored as EndToEndID, a field the 1.0 path never sets.
                _auftrag.EndToEndID = clsGlobal.GetInnerText(xN, "PaymentReference");
            }
            catch (Exception ex)
            {
                Logger.WriteLog("ParseZUGFeRD: GetZahlungsDaten_V22: catch\r\n" + ex.ToString(), false);
            }

        }
#endregion

#region Gemeinsame Part
    /// <summary>
    /// Collects the last ID and the last Name found anywhere below the header and joins them into
    /// purpose text, with Name first.
    /// </summary>
    private void GetHeaderDaten(XElement xN)
            {
                string ID = "";
                string Name = "";
                string sVerwendung = "";
                try
                {
                    foreach (XElement xx in xN.Descendants())
                    {
                        switch (xx.Name.LocalName)
                        {
                            case "ID":
                                ID = xx.Value;
                                break;
                            case "Name":
                                Name = xx.Value;
                                break;
                        }
                    }

                    // Each part gets a leading space and the result is trimmed, so a missing part
                    // leaves no stray blanks: Name "Rechnung" with ID "R-17" gives "Rechnung
                    // R-17", ID alone gives "R-17", and neither gives "".
                    if (!string.IsNullOrEmpty(Name))
                        sVerwendung += " " + Name;
                    if (!String.IsNullOrEmpty(ID))
                        sVerwendung += " " + ID;


                    // Written even when empty, so this replaces any earlier purpose text.
                    _auftrag.Verwendungszweck = sVerwendung.Trim();
                }
                catch (Exception ex)
                {

                    Logger.WriteLog("ParseZUGFeRD: GetHeaderDaten: catch\r\n" + ex.ToString(), false);
                }
            }

 
            /// <summary>
            /// Works like the XElement overload but looks only at direct children and reads
            /// InnerText, so an ID or Name nested deeper is ignored.
            /// </summary>
            private void GetHeaderDaten(XmlNode xN)
            {
                string ID = "";
                string Name = "";
                string sVerwendung = "";
                try
                {
                    foreach (XmlNode xx in xN.ChildNodes)
                    {
                        switch (xx.LocalName)
                        {
                            case "ID":
                                ID = xx.InnerText;
                                break;
                            case "Name":
                                Name = xx.InnerText;
                                break;
                        }
                    }

                    if (!string.IsNullOrEmpty( Name))
                        sVerwendung += " " +  Name;
                    if (!String.IsNullOrEmpty(ID))
                        sVerwendung += " " + ID;

                    _auftrag.Verwendungszweck = sVerwendung.Trim();
                }
                catch (Exception ex)
                {

                    Logger.WriteLog("ParseZUGFeRD: GetHeaderDaten: catch\r\n" + ex.ToString(), false);
                }
            }


    /// <summary>
    /// Takes the first Name element in document order at any depth below the transaction, so later
    /// Name elements in the same section are ignored.
    /// </summary>
    private void GetEmpfänger_V1(XElement xN)
    {
        try
        {
            foreach (XElement xx in xN.Descendants())
            {
                switch (xx.Name.LocalName)
                {
                    case "Name":
                        _auftrag.Empfaenger = xx.Value;
                        // This return ends the whole method, not just the switch, so only one Name
                        // is taken per call.
                        return;
                }
            }
        }
        catch (Exception ex)
        {
            Logger.WriteLog("ParseZUGFeRD: GetEmpfänger_V1: catch\r\n" + ex.ToString(), false);
        }
    }
    private void GetEmpfänger_V1(XmlNode xN)
    {
        try
        {
            foreach (XElement xx in xN.ChildNodes)
            {
                switch (xx.Name.LocalName)
                {
                    case "Name":
                        _auftrag.Empfaenger = xx.Value;
                        return;
                }
            }
        }
        catch (Exception ex)
        {
            Logger.WriteLog("ParseZUGFeRD: GetEmpfänger_V1: catch\r\n" + ex.ToString(), false);
        }
    }


    /// <summary>
    /// The payee is the seller party's name; whatever GetInnerText returns replaces Empfaenger,
    /// including a result for a name that was not found.
    /// </summary>
    private void GetEmpfänger_V22(XElement xN)
    {
        try
        {
            _auftrag.Empfaenger = clsGlobal.GetInnerText(xN, "SellerTradeParty", "Name");
        }
        catch (Exception ex)
        {
            Logger.WriteLog("ParseZUGFeRD: GetEmpfänger_V22: catch\r\n" + ex.ToString(), false);
        }

    }
#endregion
}
}
