/*
 * Drives PdfConvertHandler's private conversion steps through reflection and checks what they
 * produce. XmlAusText creates a handler for a source file, sets its program and copies the file to
 * the working directory. It then writes the given invoice text to text.txt there, reads it into
 * TextData and writes the ZUGFeRD XML, returning that file's path. The first two tests load the
 * XML and compare values in the CII namespaces, one for a Banco layout and one for a GDI layout.
 * The third builds a real PDF, runs the pipeline plus createNewPdf twice on it and inspects the
 * embedded-files name tree.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using iTextSharp.text.pdf;
using Mibelix.Zugferd.Classes;
using Xunit;

namespace Mibelix.Tests
{
    // Rechnungstext -> TextData -> ZUGFeRD-XML (Vorlage aus den Resources) -> in die PDF eingebettet.
    // Der Code arbeitet im Ordner "work" neben der Startdatei (hier dem Testhost); der Test räumt ihn weg.
    public class ZugferdTests : IDisposable
    {
        /// <summary>
        /// Directory of the most recent working copy; each XmlAusText call overwrites it, so
        /// Dispose deletes only the latest one.
        /// </summary>
        private string _work;

        public void Dispose()
        {
            // xUnit disposes the test class after each test; _work stays null when a test fails
            // before XmlAusText sets it, and the recursive delete removes text.txt and the XML
            // too.
            if (_work != null && Directory.Exists(_work)) Directory.Delete(_work, true);
        }

        /// <summary>
        /// ram holds the reusable aggregates (parties, amounts, terms), rsm the root and
        /// ExchangedDocument; both are needed to address elements in the generated XML.
        /// </summary>
        private static readonly XNamespace ram = "urn:un:unece:uncefact:data:standard:ReusableAggregateBusinessInformationEntity:100";
        private static readonly XNamespace rsm = "urn:un:unece:uncefact:data:standard:CrossIndustryInvoice:100";

        /// <summary>
        /// The gross line reads 1.119,00 although net plus tax is 119,00; the test expects
        /// GrandTotalAmount 1119.00, so the amount is taken from the printed line, with the
        /// thousands dot dropped, rather than computed.
        /// </summary>
        private const string BANCO_TEXT =
            "Max Mustermann\nBeispielweg 5\n54321 Beispielstadt\n\nRechnung       Datum: 05.03.2024\n\n" +
            "Pos    Rechnungsnr.    Betrag\n----\n1    RE-2024-0042    100,00 EUR\n\n" +
            "NettoGesamt EUR 100,00\nzzgl. 19 % MwSt 19,00\nBruttoGesamt EUR 1.119,00\n";

        /// <summary>
        /// GetMethod returns null for an unknown name, which ends in a NullReferenceException;
        /// exceptions thrown by the target arrive wrapped in a TargetInvocationException.
        /// </summary>
        private static object Call(PdfConvertHandler h, string name, params object[] args)
        {
            return typeof(PdfConvertHandler).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(h, args);
        }

        private static void Set(PdfConvertHandler h, string field, object value)
        {
            typeof(PdfConvertHandler).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(h, value);
        }

        // Die Schritte von doWork ohne pdftotext: Arbeitskopie, Text lesen, XML schreiben
        private string XmlAusText(string source, string text, MyEnums.eProgram program, out PdfConvertHandler h)
        {
            h = new PdfConvertHandler(source);
            Set(h, "_program", program);
            // doCopyToWorkingDir returns the path of the copy; storing it in _workFilename lets
            // the later steps, including createNewPdf, work on that copy.
            string work = (string)Call(h, "doCopyToWorkingDir");
            Set(h, "_workFilename", work);
            _work = Path.GetDirectoryName(work);
            // Stands in for pdftotext's output: the text is written next to the working copy, in
            // UTF-8 so that the euro sign and umlauts in the GDI text survive.
            string textFile = Path.Combine(_work, "text.txt");
            File.WriteAllText(textFile, text, Encoding.UTF8);
            // doWriteXml returns the path of the XML file, which the tests load with
            // XDocument.Load.
            return (string)Call(h, "doWriteXml", (TextData)Call(h, "readTextFromFile", textFile));
        }

        [Fact]
        public void BancoText_ErgibtZugferdXml()
        {
            // GetTempFileName creates an empty file; these XML tests only need it to exist so it
            // can be copied, and it is deleted once the XML is loaded.
            string src = Path.GetTempFileName();
            XDocument doc = XDocument.Load(XmlAusText(src, BANCO_TEXT, MyEnums.eProgram.eBanco, out _));
            File.Delete(src);

            Assert.Equal("RE-2024-0042", doc.Root.Element(rsm + "ExchangedDocument").Element(ram + "ID").Value);
            // Datum 05.03.2024 becomes 20240305; Single also requires exactly one DateTimeString
            // in the document.
            Assert.Equal("20240305", doc.Root.Descendants(XName.Get("DateTimeString", "urn:un:unece:uncefact:data:standard:UnqualifiedDataType:100")).Single().Value);
            XElement summe = doc.Root.Descendants(ram + "SpecifiedTradeSettlementHeaderMonetarySummation").Single();
            // German amounts become invariant with two decimals: 100,00 becomes 100.00.
            Assert.Equal("100.00", summe.Element(ram + "TaxBasisTotalAmount").Value);
            Assert.Equal("19.00", summe.Element(ram + "TaxTotalAmount").Value);
            Assert.Equal("1119.00", summe.Element(ram + "GrandTotalAmount").Value);
            // The seller is always the fixed MIBELIXData.NAME, never taken from the text.
            Assert.Equal(MIBELIXData.NAME, doc.Root.Descendants(ram + "SellerTradeParty").Single().Element(ram + "Name").Value);
            XElement buyer = doc.Root.Descendants(ram + "BuyerTradeParty").Single();
            // The first address lines give the buyer: name, then 54321 Beispielstadt split into
            // postcode and city.
            Assert.Equal("Max Mustermann", buyer.Element(ram + "Name").Value);
            Assert.Equal("54321", buyer.Descendants(ram + "PostcodeCode").Single().Value);
            Assert.Equal("Beispielstadt", buyer.Descendants(ram + "CityName").Single().Value);
            Assert.Equal("Bereits bezahlt", doc.Root.Descendants(ram + "SpecifiedTradePaymentTerms").Single().Value.Trim());
        }

        [Fact]
        public void GdiText_ZweiSpaltigMitKundennummerUndZahlungsbedingungen()
        {
            // Twenty-two spaces separate the address column from the right column, as in the
            // printed GDI layout.
            string sp = new string(' ', 22);
            string text = "Max Mustermann" + sp + "Kundennr: 4711\nBeispielweg 5" + sp + "Datum: 05.03.2024\n" +
                          "54321 Beispielstadt" + sp + "Seite 1\n\nR E C H N U N G  Nr. 2024-0815\n\n" +
                          "Netto-Gesamt 100,00 €\nMwSt 19% 19,00 € Es gelten unsere Verkaufsbedingungen\nEndbetrag  EUR  119,00 €\n";
            string src = Path.GetTempFileName();
            XDocument doc = XDocument.Load(XmlAusText(src, text, MyEnums.eProgram.eGdi, out _));
            File.Delete(src);

            // The spaced heading R E C H N U N G followed by Nr. 2024-0815 gives the document ID
            // 2024-0815.
            Assert.Equal("2024-0815", doc.Root.Element(rsm + "ExchangedDocument").Element(ram + "ID").Value);
            XElement buyer = doc.Root.Descendants(ram + "BuyerTradeParty").Single();
            Assert.Equal("4711", buyer.Element(ram + "ID").Value);
            // LineOne holds only Beispielweg 5, so the right-column text (Datum) has been split
            // off; likewise Kundennr 4711 from the right column becomes the buyer ID.
            Assert.Equal("Beispielweg 5", buyer.Descendants(ram + "LineOne").Single().Value);
            Assert.Equal("119.00", doc.Root.Descendants(ram + "DuePayableAmount").Single().Value);
            // For eGdi the terms are the fixed text, even though the MwSt line carries its own
            // Verkaufsbedingungen sentence.
            Assert.Equal(MIBELIXData.ZAHLUNGS_BEDINGUNGEN, doc.Root.Descendants(ram + "SpecifiedTradePaymentTerms").Single().Value.Trim());
        }

        [Fact]
        public void Pdf_EnthaeltXmlAnhang_AuchNachZweitemLauf_nurEinmal()
        {
            // FileMode.Create overwrites the empty temp file with a one-paragraph PDF, since
            // createNewPdf needs a real PDF to embed into.
            string pdf = Path.GetTempFileName();
            using (FileStream fs = new FileStream(pdf, FileMode.Create))
            {
                iTextSharp.text.Document d = new iTextSharp.text.Document();
                PdfWriter.GetInstance(d, fs);
                d.Open();
                d.Add(new iTextSharp.text.Paragraph("Rechnung"));
                d.Close();
            }
            // The second run starts from a PDF that already carries the attachment.
            for (int lauf = 0; lauf < 2; lauf++)
            {
                string xml = XmlAusText(pdf, BANCO_TEXT, MyEnums.eProgram.eBanco, out PdfConvertHandler h);
                // The attachment is read back from the source path afterwards, so createNewPdf
                // writes its result to that file.
                Call(h, "createNewPdf", xml);
            }

            PdfReader r = new PdfReader(pdf);
            // A name tree's Names array alternates key string and file spec, so size 2 means
            // exactly one attachment; a tree built with Kids instead would give null here.
            PdfArray namen = r.Catalog.GetAsDict(PdfName.Names).GetAsDict(PdfName.Embeddedfiles).GetAsArray(PdfName.Names);
            Assert.Equal(2, namen.Size);
            PdfDictionary spec = namen.GetAsDict(1);
            Assert.Equal("factur-x.xml", spec.GetAsString(PdfName.F).ToString());
            // EF/F points to the embedded stream; GetPdfObject resolves the indirect reference and
            // GetStreamBytes returns the decoded bytes.
            byte[] inhalt = PdfReader.GetStreamBytes((PrStream)PdfReader.GetPdfObject(spec.GetAsDict(PdfName.EF).Get(PdfName.F)));
            // The reader holds the file open, so it is closed before the delete.
            r.Close();
            File.Delete(pdf);
            Assert.Contains("RE-2024-0042", Encoding.UTF8.GetString(inhalt));
        }
    }
}
