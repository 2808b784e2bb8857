/*
 * Exercises the HBCI syntax library. XElementEx.LoadXml builds typed GVSyntax objects, GVSyntax
 * merges segment versions and resolves an element per version, and Loader.LoadGV maps a segment
 * code to an embedded resource name. MibelixSubElement reads one data element from a message,
 * handling escapes, binary blocks and separators. The loader test observes names through
 * AppDomain.ResourceResolve, which fires only when a requested manifest resource is not found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Hbci.Resources;
using Mibelix.Banco.Hbci.Xml;
using Xunit;

namespace Mibelix.Tests
{
    // HBCI-Syntaxbibliothek (033): XML-Factory, Segmentversionen, Loader-Ordner, Datenelemente.
    public class HbciSyntaxTests
    {
        /// <summary>
        /// Numbers='5:6' gives two versions in one node. Version 7 declares the element with a
        /// format name the enum does not have.
        /// </summary>
        private const string GV_XML =
            "<GV Code='HKSAL'>" +
            "<SegmentVersion Numbers='5:6'>" +
            "<HbciSyntaxElement Name='Kontoverbindung' Number='2' Format='DEG' MinCount='1' MaxCount='1'>" +
            "<HbciSyntaxSubElement Name='Kontonummer' Format='ID' MaxLength='30'/>" +
            "</HbciSyntaxElement>" +
            "</SegmentVersion>" +
            "<SegmentVersion Numbers='7'>" +
            "<HbciSyntaxElement Name='Kontoverbindung' Number='2' Format='Unbekannt'/>" +
            "</SegmentVersion>" +
            "</GV>";

        [Fact]
        public void Factory_LaedtGVSyntaxAlsTypisierteElemente()
        {
            GVSyntax gv = XElementEx.LoadXml(GV_XML) as GVSyntax;
            Assert.NotNull(gv);
            Assert.Equal(GVCodes.HKSAL, gv.Code);
            // Versions are merged from all SegmentVersion nodes in document order.
            Assert.Equal(new List<int> { 5, 6, 7 }, gv.SegmentVersions);

            HbciSyntaxElement el = gv.GetHbciSyntaxElement(6, Elements.Kontoverbindung);
            Assert.Equal(2, el.ElementNumber);
            Assert.Equal(Format.DEG, el.Format);
            Assert.Equal(1, el.MaxCount);
            HbciSyntaxSubElement sub = el.HbciSyntaxSubElements.Single();
            Assert.Equal("Kontonummer", sub.ElementName);
            Assert.Equal(30, sub.MaxLength);
            // MinCount is absent on the sub-element and defaults to 0.
            Assert.Equal(0, sub.MinCount);

            // unbekanntes Format -> -1; nicht unterstützte Version bzw. fehlendes Element -> null
            Assert.Equal((Format)(-1), gv.GetHbciSyntaxElement(7, Elements.Kontoverbindung).Format);
            Assert.Null(gv.GetHbciSyntaxElement(4, Elements.Kontoverbindung));
            Assert.Null(gv.GetHbciSyntaxElement(5, Elements.Betrag));
        }

        [Fact]
        public void Factory_ElementMitNamensraumBleibtUntypisiert()
        {
            // With a default namespace the factory does not map the element to GVSyntax, so a
            // plain XElementEx comes back.
            XElementEx root = XElementEx.LoadXml("<GV xmlns='urn:x' Code='HKSAL'/>");
            Assert.IsNotType<GVSyntax>(root);
        }

        [Fact]
        public void SegmentVersion_GenauerVergleichOhneDoppelte()
        {
            SegmentVersion sv = new SegmentVersion();
            Assert.False(sv.SupportsVersion(3));
            sv.AddVersion(3);
            sv.AddVersion(34);
            // The duplicate 3 is ignored. A stored 34 does not make 4 match, so the comparison is
            // exact rather than textual.
            sv.AddVersion(3);
            Assert.True(sv.SupportsVersion(34));
            Assert.False(sv.SupportsVersion(4));
            GVSyntax gv = new GVSyntax();
            gv.Add(sv);
            Assert.Equal(new List<int> { 3, 34 }, gv.SegmentVersions);
        }

        [Fact]
        public void Loader_WaehltOrdnerNachKennung()
        {
            List<string> angefragt = new List<string>();
            // Each name is recorded and null is returned, so the lookup still fails and LoadGV
            // returns null.
            ResolveEventHandler h = (s, e) => { angefragt.Add(e.Name); return null; };
            AppDomain.CurrentDomain.ResourceResolve += h;
            try
            {
                // The codes cover the folder rules: most HK codes go to GVAus and HI codes to
                // GVEin, but HKTLA goes to AdminAus. HNSHK, HKEND and HIUPD go to Allgemein, a
                // code ending in S goes to BPD, DK codes go to GVAus, and an unknown code gets no
                // folder.
                foreach (string k in new[] { "HKWOH", "HIAUB", "HKTLA", "HNSHK", "HKEND", "HIUPD", "HIWOHS", "DKPAE", "XYZ" })
                    Assert.Null(Loader.LoadGV(k));
            }
            finally
            {
                AppDomain.CurrentDomain.ResourceResolve -= h;
            }
            const string P = "Mibelix.Banco.Hbci.Resources.Syntax.";
            Assert.Equal(new[] {
                P + "GVAus.HKWOH.xml", P + "GVEin.HIAUB.xml", P + "AdminAus.HKTLA.xml",
                P + "Allgemein.HNSHK.xml", P + "Allgemein.HKEND.xml", P + "Allgemein.HIUPD.xml",
                P + "BPD.HIWOHS.xml", P + "GVAus.DKPAE.xml", P + "XYZ.xml" }, angefragt);
            // HIVPP liegt in AdminEin, HIBPA und die Parametersegmente in BPD
            Assert.NotNull(Loader.LoadGV("HIVPP"));
            // These resources exist, so no resolve event fires and the result is non-null.
            Assert.NotNull(Loader.LoadGV("HIBPA"));
            Assert.NotNull(Loader.LoadGV("HIKAZS"));
        }

        [Fact]
        public void ElementBase_LiestMaskierungBinaerUndTrenner()
        {
            // '?' escapes the next character, ':' separates sub-elements, "@4@" announces four raw
            // bytes and '\'' ends a segment. Starting at index 2 (after "X+"), a reads "ab?+c?:d"
            // and unescapes it.
            string msg = "X+ab?+c?:d:@4@x'+y:weiter";
            MibelixSubElement a = new MibelixSubElement(msg, 2);
            Assert.Equal("ab+c:d", a.Value);
            Assert.Null(a.BinString);
            Assert.Equal(':', a.Trennzeichen);

            // The byte-array constructor reads the binary block verbatim, separators included.
            // EndePosition points at the separator, hence the +1.
            MibelixSubElement b = new MibelixSubElement(System.Text.Encoding.GetEncoding("iso-8859-1").GetBytes(msg), a.EndePosition + 1);
            Assert.Equal("x'+y", b.BinString);
            Assert.Equal(':', b.Trennzeichen);

            // The last element runs to the end of the string with no separator, so Trennzeichen is
            // '\0'. Non-numeric text gives IntValue 0, while "12'" stops at the segment end and
            // gives 12.
            MibelixSubElement c = new MibelixSubElement(msg, b.EndePosition + 1);
            Assert.Equal("weiter", c.Value);
            Assert.Equal('\0', c.Trennzeichen);
            Assert.Equal(0, c.IntValue);
            Assert.Equal(12, new MibelixSubElement("12'", 0).IntValue);
        }
    }
}
