/*
 * Tests that MibelixQRDaten.FromZugferd reads payment data from two ZUGFeRD e-invoices kept as
 * constants, one 1.0 and one 2.x. The two differ in root element and in the names of the header
 * and settlement elements, so each needs its own reading path. The checks cover recipient, IBAN,
 * BIC, amount, payment reference and remittance text. A second test builds DalleTro directly on
 * truncated 1.0 text and expects no payment data.
 */
using Mibelix.Banco.QR;
using Xunit;

namespace Mibelix.Tests
{
    // E-Rechnung im Zahlformular: MibelixQRDaten.FromZugferd wählt die Version von 028 DalleTro nach
    // dem Wurzelelement (ZUGFeRD 1.0 CrossIndustryDocument, 2.x CrossIndustryInvoice).
    public class DalleTroTests
    {
        /// <summary>
        /// Version 1.0 sample: has an XML declaration, a BIC and a GrandTotalAmount with
        /// currencyID, but no PaymentReference.
        /// </summary>
        private const string V1 =
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
            "<rsm:CrossIndustryDocument xmlns:rsm=\"urn:ferd:CrossIndustryDocument:invoice:1p0\" xmlns:ram=\"urn:un:unece:uncefact:data:standard:ReusableAggregateBusinessInformationEntity:12\">" +
            "<rsm:SpecifiedExchangedDocumentContext><ram:GuidelineSpecifiedDocumentContextParameter><ram:ID>urn:ferd:CrossIndustryDocument:invoice:1p0:basic</ram:ID></ram:GuidelineSpecifiedDocumentContextParameter></rsm:SpecifiedExchangedDocumentContext>" +
            "<rsm:HeaderExchangedDocument><ram:ID>471102</ram:ID><ram:Name>RECHNUNG</ram:Name><ram:TypeCode>380</ram:TypeCode></rsm:HeaderExchangedDocument>" +
            "<rsm:SpecifiedSupplyChainTradeTransaction>" +
            "<ram:ApplicableSupplyChainTradeAgreement><ram:SellerTradeParty><ram:Name>Lieferant GmbH</ram:Name></ram:SellerTradeParty><ram:BuyerTradeParty><ram:Name>Kunden AG</ram:Name></ram:BuyerTradeParty></ram:ApplicableSupplyChainTradeAgreement>" +
            "<ram:ApplicableSupplyChainTradeSettlement><ram:InvoiceCurrencyCode>EUR</ram:InvoiceCurrencyCode>" +
            "<ram:SpecifiedTradeSettlementPaymentMeans><ram:TypeCode>58</ram:TypeCode><ram:PayeePartyCreditorFinancialAccount><ram:IBANID>DE75512108001245126199</ram:IBANID></ram:PayeePartyCreditorFinancialAccount>" +
            "<ram:PayeeSpecifiedCreditorFinancialInstitution><ram:BICID>SOGEDEFFXXX</ram:BICID></ram:PayeeSpecifiedCreditorFinancialInstitution></ram:SpecifiedTradeSettlementPaymentMeans>" +
            "<ram:SpecifiedTradeSettlementMonetarySummation><ram:GrandTotalAmount currencyID=\"EUR\">529.87</ram:GrandTotalAmount></ram:SpecifiedTradeSettlementMonetarySummation>" +
            "</ram:ApplicableSupplyChainTradeSettlement></rsm:SpecifiedSupplyChainTradeTransaction></rsm:CrossIndustryDocument>";

        /// <summary>
        /// Version 2.x sample without an XML declaration and without a BIC; DuePayableAmount is
        /// lower than GrandTotalAmount, and a PaymentReference is present.
        /// </summary>
        private const string V2 =
            "<rsm:CrossIndustryInvoice xmlns:rsm=\"urn:un:unece:uncefact:data:standard:CrossIndustryInvoice:100\" xmlns:ram=\"urn:un:unece:uncefact:data:standard:ReusableAggregateBusinessInformationEntity:100\">" +
            "<rsm:ExchangedDocumentContext><ram:GuidelineSpecifiedDocumentContextParameter><ram:ID>urn:cen.eu:en16931:2017</ram:ID></ram:GuidelineSpecifiedDocumentContextParameter></rsm:ExchangedDocumentContext>" +
            "<rsm:ExchangedDocument><ram:ID>RE-2024-0042</ram:ID><ram:TypeCode>380</ram:TypeCode></rsm:ExchangedDocument>" +
            "<rsm:SupplyChainTradeTransaction>" +
            "<ram:ApplicableHeaderTradeAgreement><ram:SellerTradeParty><ram:Name>Muster Handel GmbH</ram:Name></ram:SellerTradeParty><ram:BuyerTradeParty><ram:Name>Max Mustermann</ram:Name></ram:BuyerTradeParty></ram:ApplicableHeaderTradeAgreement>" +
            "<ram:ApplicableHeaderTradeSettlement><ram:PaymentReference>Kd 4711 RE-2024-0042</ram:PaymentReference><ram:InvoiceCurrencyCode>EUR</ram:InvoiceCurrencyCode>" +
            "<ram:SpecifiedTradeSettlementPaymentMeans><ram:TypeCode>58</ram:TypeCode><ram:PayeePartyCreditorFinancialAccount><ram:IBANID>DE02120300000000202051</ram:IBANID></ram:PayeePartyCreditorFinancialAccount></ram:SpecifiedTradeSettlementPaymentMeans>" +
            "<ram:SpecifiedTradeSettlementHeaderMonetarySummation><ram:GrandTotalAmount>1119.00</ram:GrandTotalAmount><ram:DuePayableAmount>1000.00</ram:DuePayableAmount></ram:SpecifiedTradeSettlementHeaderMonetarySummation>" +
            "</ram:ApplicableHeaderTradeSettlement></rsm:SupplyChainTradeTransaction></rsm:CrossIndustryInvoice>";

        [Fact]
        public void ZugferdVersion1und2_ZahlDaten()
        {
            MibelixQRDaten d = MibelixQRDaten.FromZugferd(V1);
            Assert.Equal("Lieferant GmbH", d.Empfaenger);           // erster Name der Transaktion: Verkäufer
            Assert.Equal("DE75512108001245126199", d.IBAN);
            Assert.Equal("SOGEDEFFXXX", d.BIC);
            // The decimal point of "529.87" becomes a comma in Betrag.
            Assert.Equal("529,87", d.Betrag);
            Assert.Equal("RECHNUNG 471102", d.VWZ);                 // 1.0 hat keine Zahlungsreferenz: Name und Nummer

            d = MibelixQRDaten.FromZugferd(V2);
            Assert.Equal("Muster Handel GmbH", d.Empfaenger);
            Assert.Equal("DE02120300000000202051", d.IBAN);
            // With both amounts present, DuePayableAmount (1000.00) wins over GrandTotalAmount
            // (1119.00) and is written as "1000,00".
            Assert.Equal("1000,00", d.Betrag);                      // fälliger Betrag vor Gesamtbetrag
            Assert.Equal("Kd 4711 RE-2024-0042", d.Referenz);
            // VWZ takes the document ID alone here, while Referenz holds the PaymentReference
            // text.
            Assert.Equal("RE-2024-0042", d.VWZ);
        }

        // Eine abgeschnittene 1.0-Datei gilt nicht als gelesen.
        [Fact]
        public void ZugferdVersion1_KaputtesXml_KeineZahlDaten()
        {
            // The first 200 characters end long before the closing root tag, so the XML cannot be
            // read and ZahlDaten stays null.
            Assert.Null(new Mibelix.Banco.Parser.DalleTro(V1.Substring(0, 200), 1).ZahlDaten);
        }
    }
}
