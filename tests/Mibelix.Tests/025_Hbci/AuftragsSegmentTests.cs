/*
 * Tests how HBCI order and response segments are built and read. LadeBpd writes a BPD file, an
 * HIBPA segment followed by any parameter segments a test passes in, into a per-instance temp
 * directory and loads it with MibelixBPD.Load. Tests then build segments either directly with
 * MibelixSegment or through MibelixHbciAuftrag.GeneriereAuftragsSegment, and compare the ToString
 * text. Response text is parsed with the two-argument constructor taking true. Two
 * MibelixDialogBase subclasses replace the network: TestDialog exposes the real transfer, and
 * VopDialog records each message and answers by its count, driving the VOP sequence through
 * StartSend.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Hbci.Resources;
using Mibelix.Banco.Parser;
using Xunit;

namespace Mibelix.Tests
{
    // Auftrags- und Antwortsegmente über die Syntax aus 033 (HKCCS, HKVPP, HKWPD/HIWPD) und ein
    // BPD-Parameter aus gespeicherten BPD.
    public class AuftragsSegmentTests : IDisposable
    {
        /// <summary>
        /// The Guid in the name keeps the directories of test instances apart, since each instance
        /// writes the same BPD file name.
        /// </summary>
        private readonly string mDir = Path.Combine(Path.GetTempPath(), "segtest_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The "?" before each ":" is the HBCI release character. SetValue given "urn:iso:std:..."
        /// (see Hkccs_KontoUndPainXml) writes this escaped form.
        /// </summary>
        private const string URN = "urn?:iso?:std?:iso?:20022?:tech?:xsd?:";

        public AuftragsSegmentTests() { Directory.CreateDirectory(mDir); }
        public void Dispose() { Directory.Delete(mDir, true); }

        private MibelixBPD LadeBpd(string segmente)
        {
            // The file name carries the bank code and BPD version that Load is called with; if
            // they differ, Load does not find the file and the assert fails. The parameter
            // segments follow HIBPA's terminating apostrophe.
            File.WriteAllText(Path.Combine(mDir, "BPD_10020030_300.bpd"), "HIBPA:5:3:3+78+280:10020030+Testbank+0+1+300+0'" + segmente, Encoding.GetEncoding("iso-8859-1"));
            MibelixBPD bpd = new MibelixBPD();
            Assert.True(bpd.Load("10020030", 300, mDir));
            return bpd;
        }

        [Fact]
        public void Hkccs_KontoUndPainXml()
        {
            MibelixBPD bpd = LadeBpd("");
            // The XML holds the HBCI delimiters + : and ', which reach the segment unescaped
            // because SetBinaryValue wraps them as @length@data; ASCII text makes the character
            // length equal the byte count.
            string xml = "<?xml version=\"1.0\"?><Document>a+b:c'd</Document>";
            MibelixSegment ccs = new MibelixSegment("HKCCS", bpd);
            ccs.SetValue(Elements.Kontoverbindung, SubElements.IBAN, "DE02120300000000202051");
            ccs.SetValue(Elements.Kontoverbindung, SubElements.BIC, "BYLADEM1001");
            ccs.SetValue(Elements.SCXML, "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09");
            ccs.SetBinaryValue(Elements.SCCCM, xml);
            string text = ccs.ToString();
            Assert.Equal("HKCCS:0:1+DE02120300000000202051:BYLADEM1001+" + URN + "pain.001.001.09+@" + xml.Length + "@" + xml + "'", text);

            // true parses the text as a received segment; the round trip reads the BIC and the
            // binary XML back unchanged.
            MibelixSegment gelesen = new MibelixSegment(text, true);
            Assert.Equal("BYLADEM1001", gelesen.GetValue(Elements.Kontoverbindung, SubElements.BIC));
            Assert.Equal(xml, gelesen.GetBinaryString(Elements.SCCCM));
        }

        // Jedes Segment, das die Builder (GVs und der Standard in MibelixHbciAuftrag) erzeugen, hat eine
        // Syntax, und in jeder ihrer Versionen steht jedes Element, das der Builder setzt.
        [Fact]
        public void Builder_JedesSegmentMitSeinenElementenInDerSyntax()
        {
            MibelixZugang zugang = new MibelixZugang() { BLZ = "10020030", TANVerfahren = "942" };
            List<string> fehlt = new List<string>();
            foreach (string k in ("DKBUM DKFAF DKKKS DKKKU HKAUB HKBAZ DKBAZ HKCAZ HKCDB HKCSB HKDBS HKDDB HKCMB HKBMB HKDMB HKDSW HKEKA HKEKP HKKAU HKKAZ HKKDM HKKKS HKKKU HKPPD HKSAL "
                + "HKQTG HKUMB HKWPD HKWPO HKCCM HKCME HKBME HKDME HKDMC HKIPM HKCML HKBML HKDML HKCCS HKCSA HKCSE HKCSL HKCDE HKCDL HKCDN HKCUM HKIPD HKIPT HKIPZ "
                + "HKDDE HKDDL HKDDN HKDSA HKDSE HKDSL HKDSC HKBSE HKBSL HKWPK HKWPS HKWPR HKWSD HKWSO HKOAN HKAUP DKBKU").Split(' '))
            {
                // Each code without a loadable syntax is noted and skipped rather than failing at
                // once, so one run lists every gap.
                Mibelix.Banco.Hbci.Xml.GVSyntax gv = Loader.LoadGV(k);
                if (gv == null) { fehlt.Add(k + ": keine Syntax"); continue; }
                foreach (int v in gv.SegmentVersions)
                {
                    // HKOAN (clsFillAuftrag.WSO) and DKBKU (admin send) get no order data from their callers
                    bool ohneDaten = k == "HKOAN" || k == "DKBKU";
                    // Parameter segment name: first letter, "I", the code from its third
                    // character, then "S"; e.g. HKCCS gives "HICCSS:4:v:3+1+1+0'", DKBUM gives
                    // "DIBUMS".
                    MibelixBPD bpd = LadeBpd(k.Substring(0, 1) + "I" + k.Substring(2) + "S:4:" + v + ":3+1+1+0'");
                    // Every field a builder might read is filled, so an element missing from the
                    // syntax shows up in the log instead of being skipped for lack of data.
                    MibelixAuftrag d = new MibelixAuftrag() { Name = "Max", Empfaenger = "Eva", Verwendungszweck = "Miete", EndToEndID = "E1", TextSchl = "51",
                        AuftragsId = ohneDaten ? "" : "A1", AusfDatum = "20260115", AusfTag = "1", ZeitEinheit = "M", Turnus = "1", ErstmalsAusf = "20260101",
                        LetztmalsAusf = "20261231", Mandatsref = "M1", DtOfSgntr = "20250101", GläubigerID = "DE98ZZZ09999999999" };
                    foreach (MibelixKonto kto in new[] { d.Konto, d.GegenKonto })
                    {
                        kto.Nummer = "1234567"; kto.BLZ = "10020030"; kto.Unterkonto = "01"; kto.IBAN = "DE02100200300001234567"; kto.BIC = "TESTDEFFXXX"; kto.Waehrung = "EUR";
                    }
                    d.Betrag.Wert = "12,50"; d.Betrag.Waehrung = "EUR";
                    MibelixHbciAuftrag a = new MibelixHbciAuftrag() { Kennung = k, AuftragsDaten = d, SepaXML = ohneDaten ? null : "<x/>", PainDesc = "p", VonDatum = "20260101", BisDatum = "20260131" };
                    // Clearing the log keeps only this build's lines; those containing "nicht in"
                    // are taken as elements set by the builder but absent from version v.
                    Log.Clear();
                    Assert.True(a.GeneriereAuftragsSegment(bpd, new MibelixSendData(), zugang, null), k + ":" + v);
                    fehlt.AddRange(Log.GetLog().Split('\n').Where(z => z.Contains("nicht in")).Select(z => z.Trim() + " (" + v + ")"));
                }
            }
            // All gaps are asserted once, so the failure message names each code, element and
            // version together.
            Assert.True(fehlt.Count == 0, string.Join(Environment.NewLine, fehlt));
        }

        [Fact]
        public void Hkwpd_DepotUndHiwpdMitMt535()
        {
            // The version passed in gives "HKWPD:0:6"; the depot reads number, empty subaccount,
            // country code, bank code in the expected text.
            MibelixSegment wpd = new MibelixSegment("HKWPD", 6);
            wpd.SetValue(Elements.Depot, SubElements.DepotNr, "7654321");
            wpd.SetValue(Elements.Depot, SubElements.BLZ, "10020030");
            wpd.SetValue(Elements.Depot, SubElements.LaenderKennz, "280");
            Assert.Equal("HKWPD:0:6+7654321::280:10020030'", wpd.ToString());

            // Antwort: die Depotaufstellung (MT535) kommt binär und wird unter MT535 gelesen
            string mt535 = ":16R:GENL:\r\n:20C::SEME//1'+";
            // The MT535 sample contains CRLF, ' and +, which only survive inside the @length@
            // binary wrapper.
            MibelixSegment hiwpd = new MibelixSegment("HIWPD:4:6:3+@" + mt535.Length + "@" + mt535 + "'", true);
            Assert.Equal(mt535, hiwpd.GetBinaryString(Elements.MT535));
        }

        /// <summary>
        /// Fills the own account with number, bank code, IBAN and BIC, lets the caller add its
        /// fields, builds with a fixed access and returns the segment text.
        /// </summary>
        private static string Standardsegment(MibelixBPD bpd, string kennung, Action<MibelixAuftrag> daten)
        {
            MibelixHbciAuftrag auftr = new MibelixHbciAuftrag() { Kennung = kennung };
            auftr.AuftragsDaten.Konto.Nummer = "7654321";
            auftr.AuftragsDaten.Konto.BLZ = "10020030";
            auftr.AuftragsDaten.Konto.IBAN = "DE02120300000000202051";
            auftr.AuftragsDaten.Konto.BIC = "BYLADEM1001";
            daten(auftr.AuftragsDaten);
            Assert.True(auftr.GeneriereAuftragsSegment(bpd, new MibelixSendData(), new MibelixZugang() { BLZ = "10020030", TANVerfahren = "942" }, null));
            return auftr.AuftragsSegment.ToString();
        }

        [Fact]
        public void Standardsegmente_TragenWasDerAufruferSetzt()
        {
            MibelixBPD bpd = LadeBpd("");
            Assert.Equal("HKWPK:0:7+7654321::280:10020030+2+840400'", Standardsegment(bpd, "HKWPK", d => { d.Turnus = "2"; d.AuftragsId = "840400"; }));
            Assert.Equal("HKWPS:0:7+7654321::280:10020030+A1+O1'", Standardsegment(bpd, "HKWPS", d => { d.AuftragsId = "A1"; d.Empfaenger = "O1"; }));
            Assert.Equal("HKOAN:0:7+7654321::280:10020030'", Standardsegment(bpd, "HKOAN", d => { }));
            Assert.Equal("DKBKU:0:7+DE02120300000000202051:BYLADEM1001'", Standardsegment(bpd, "DKBKU", d => { }));
            // Setting Kennung in the order data to DKURK makes the built segment DKURK, although
            // the order was created as HKUMB.
            Assert.Equal("DKURK:0:1+7654321::280:10020030+99::280:10020030++5:EUR+51'", Standardsegment(bpd, "HKUMB", d => { d.Kennung = "DKURK"; d.GegenKonto.Nummer = "99"; d.GegenKonto.BLZ = "10020030"; d.Betrag.Wert = "5"; d.Betrag.Waehrung = "EUR"; }));
            // Here AusfDatum, not LetztmalsAusf, fills the second date, and the amount keeps its
            // comma with the currency after a colon.
            Assert.Equal("HKCML:0:1+DE02120300000000202051:BYLADEM1001:7654321::280:10020030+A1+20260101+20261231+1+10,5:EUR'", Standardsegment(bpd, "HKCML",
                d => { d.AuftragsId = "A1"; d.ErstmalsAusf = "20260101"; d.AusfDatum = "20261231"; d.Turnus = "1"; d.Betrag.Wert = "10,5"; d.Betrag.Waehrung = "EUR"; }));
        }

        [Fact]
        public void Hkdsw_EigenesKontoNebenDemKontoDesZahlers()
        {
            // The own account carries IBAN:BIC:number::country:bank code; the GegenKonto IBAN:BIC
            // follows after two empty elements.
            Assert.Equal("HKDSW:0:1+DE02120300000000202051:BYLADEM1001:7654321::280:10020030+++DE89370400440532013000:COBADEFFXXX'", Standardsegment(LadeBpd(""), "HKDSW", d => { d.GegenKonto.IBAN = "DE89370400440532013000"; d.GegenKonto.BIC = "COBADEFFXXX"; }));
        }

        [Fact]
        public void Bpd_QuittungBenoetigtAusHiekas()
        {
            // The value reads J for QuittungBenötigt, and asking under HKEKA for FormatKontoauszug
            // returns the repeated format values "1:3" from the same HIEKAS.
            MibelixBPD bpd = LadeBpd("HIEKAS:10:5:3+1+1+0+J:J:12:1:3'");
            Assert.Equal("J", bpd.GetValue("HIEKAS", Elements.AbruftKontoinformationenParameter, SubElements.QuittungBenötigt));
            Assert.Equal("1:3", bpd.GetValue("HKEKA", Elements.Parameter, SubElements.FormatKontoauszug));
        }

        // Die pain-XML (encoding="UTF-8") eines Sammelauftrags geht mit Umlauten als UTF-8 in SCCCM.
        [Fact]
        public void Hkccm_PainXmlMitUmlautenAlsUtf8()
        {
            MibelixHbciAuftrag auftr = new MibelixHbciAuftrag() { Kennung = "HKCCM", PainDesc = URN + "pain.001.001.09",
                SepaXML = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n<Document><Nm>Jürgen Müßig</Nm></Document>" };
            auftr.AuftragsDaten.Konto.IBAN = "DE02120300000000202051";
            auftr.AuftragsDaten.Betrag.Wert = "5";
            Assert.True(auftr.GeneriereAuftragsSegment(LadeBpd(""), new MibelixSendData(), new MibelixZugang() { BLZ = "10020030", TANVerfahren = "942" }, null));
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // XmlDocument.Load on the stream honours the UTF-8 declaration, so the umlauts read
            // back only when GetBinaryBytes returns UTF-8 bytes.
            doc.Load(new MemoryStream(auftr.AuftragsSegment.GetBinaryBytes(Elements.SCCCM)));
            Assert.Equal("Jürgen Müßig", doc.InnerText);
        }

        // HKEKA nimmt PDF ("3"), wenn HIEKAS es nach MT940 ("1") anbietet.
        [Fact]
        public void Hkeka_PdfAuchHinterMt940()
        {
            Assert.EndsWith("+3'", Standardsegment(LadeBpd("HIEKAS:10:5:3+1+1+0+J:J:12:1:3'"), "HKEKA", d => { }));
        }

        // Der Bestand terminierter Sammellastschriften (HKDMB) fragt nach dem Lastschrift-Format (pain.008).
        [Fact]
        public void Hkdmb_BestandMitLastschriftDeskriptor()
        {
            // HISPAS offers a pain.001 and a pain.008 descriptor; HKDMB has to choose the pain.008
            // one.
            MibelixBPD bpd = LadeBpd("HISPAS:4:1:3+1+1+0+J:N:N:" + URN + "pain.001.001.09:" + URN + "pain.008.001.08'");
            Assert.Contains("pain.008.001.08", Standardsegment(bpd, "HKDMB", d => { }));
        }

        /// <summary>
        /// Exposes the protected Uebertrage so a raw transfer can be tried; responses are ignored.
        /// </summary>
        private class TestDialog : MibelixDialogBase
        {
            public TestDialog(MibelixZugang zugang) : base(MibelixDialogTyp.None, zugang, false) { }
            public override void ResponseReceived(byte[] data, string msg, MibelixHbciAuftrag auftr) { }
            public byte[] Sende(byte[] daten) { return Uebertrage(daten); }
        }

        // Bank für die VOP-Folge: 1. Antwort Polling-ID, 2. Ergebnis (vom Benutzer bestätigt), 3. ausgeführt
        private class VopDialog : MibelixDialogBase
        {
            /// <summary>
            /// Each sent message as Latin-1 text; its count tells ResponseReceived which step it
            /// answers.
            /// </summary>
            public readonly System.Collections.Generic.List<string> Gesendet = new System.Collections.Generic.List<string>();
            public VopDialog(MibelixZugang zugang) : base(MibelixDialogTyp.None, zugang, false) { }
            protected override byte[] Uebertrage(byte[] daten)
            {
                Gesendet.Add(Encoding.GetEncoding("iso-8859-1").GetString(daten));
                // The answer bytes are a one-byte dummy; the order state comes from
                // ResponseReceived instead.
                return new byte[] { 1 };
            }
            public override void ResponseReceived(byte[] data, string msg, MibelixHbciAuftrag auftr)
            {
                // Step 1 sets a polling ID, so the next message repeats HKVPP with it; step 2 sets
                // a payment status with VOPID and Confirmed, leading to HKVPA; step 3 marks the
                // order done and ends the sequence.
                if (Gesendet.Count == 1) { auftr.VopPollingID = "P1"; auftr.VopStatus = MibelixHbciAuftrag.eVopStatus.Polling; }
                else if (Gesendet.Count == 2) { auftr.PaymentStatus = Ergebnis("V1"); auftr.VopStatus = MibelixHbciAuftrag.eVopStatus.Confirmed; }
                else auftr.Status = MibelixHbciStatus.Success;
            }
            public void Senden() { StartSend(); }

            // Der Konstruktor ruft Logger.CheckIfLog (BralaLia, unter Mono nicht ladbar)
            private static Mibelix.Banco.Parser.MibelixPaymentStatus Ergebnis(string vopId)
            {
                // The object is created without running its constructor, so only VOPID is set and
                // every other field stays at its default.
                var ps = (Mibelix.Banco.Parser.MibelixPaymentStatus)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(Mibelix.Banco.Parser.MibelixPaymentStatus));
                ps.VOPID = vopId;
                return ps;
            }
        }

        [Fact]
        public void Vop_PollingUndBestaetigungSendenHkvpa()
        {
            // HIVPPS names the pain.002 descriptor and HKCCS; the messages sent put HKVPP with
            // that descriptor just before HKCCS.
            MibelixBPD bpd = LadeBpd("HIVPPS:9:1:3+1+1+0+1000:J:V:N:N:" + URN + "pain.002.001.10:HKCCS'");
            MibelixZugang zugang = new MibelixZugang() { BLZ = "10020030", Benutzerkennung = "kunde1", KundenID = "kunde1", PIN = "geheim", TANVerfahren = "942", KundenSystemID = "SYS1" };
            VopDialog dlg = new VopDialog(zugang);
            MibelixHbciAuftrag auftr = new MibelixHbciAuftrag() { Kennung = "HKCCS", AuftragsSegment = new MibelixSegment("HKCCS", 1) };
            Assert.True(auftr.GeneriereAuftragsSegment(bpd, dlg.SendData, zugang, null));
            dlg.Auftraege.Add(auftr);
            dlg.Senden();

            // One message for each of the three steps.
            Assert.Equal(3, dlg.Gesendet.Count);
            Assert.Contains("'HKVPP:3:1+" + URN + "pain.002.001.10'HKCCS:4:1'", dlg.Gesendet[0]);
            // The polling ID returned in step 1 goes back as the binary element @2@P1.
            Assert.Contains("'HKVPP:3:1+" + URN + "pain.002.001.10+@2@P1'HKCCS:4:1'", dlg.Gesendet[1]);
            Assert.Contains("'HKVPA:3:1+@2@V1'HKCCS:4:1'", dlg.Gesendet[2]);
        }

        // Antworten, deren Syntax aus ihren Lesern abgeleitet ist: HIIPS (Status der Echtzeitüberweisung,
        // MibelixResponse.WerteAusHIIPS) und das Datum der nächsten Ausführung im Dauerauftragsbestand (HICDB)
        [Fact]
        public void Antworten_LesenIhreFelderAusDerSyntax()
        {
            MibelixSegment ips = new MibelixSegment("HIIPS:3:1:3+AID7+7'", true);
            Assert.Equal("AID7", ips.GetValue(Elements.AuftragsIdentifikationen));
            Assert.Equal(7, ips.GetIntValue(Elements.ZahlungsDienstleisterSEPA));
            // In "20260115:M:1:15" the Datum subelement of received is the first value.
            MibelixSegment cdb = new MibelixSegment("HICDB:4:1:3+DE02100200300001234567:TESTDEFFXXX+p+@3@xml+A1+20260115:M:1:15+J+N'", true);
            Assert.Equal("20260115", cdb.GetValue(Elements.received, SubElements.Datum));
            Assert.Equal("N", cdb.GetValue(Elements.aenderbareFelderVorhanden));
            // HIWPK in der Version, in der HKWPK ging
            Assert.Equal("DE0008404005", new MibelixSegment("HIWPK:3:7:3+DE0008404005'", true).GetValue(Elements.ISIN));
        }

        [Fact]
        public void Verbindungsfehler_Code19999()
        {
            // Kein Server auf diesem Rechner unter Port 9: 034 bietet bei 19999 Wiederholung bzw. BPD-URL an
            MibelixZugang zugang = new MibelixZugang() { BLZ = "10020030", TANVerfahren = "942", URL = "http://127.0.0.1:9/" };
            TestDialog dlg = new TestDialog(zugang);
            // Nothing listens on port 9, so the transfer returns null and records 19999 as the
            // highest error code.
            Assert.Null(dlg.Sende(new byte[] { 1 }));
            Assert.Equal(19999, dlg.Error.MaxErrorCode);
        }
    }
}
