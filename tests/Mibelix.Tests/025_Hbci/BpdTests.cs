/*
 * Feeds a hand-built bank response through MibelixBPD and MibelixUPD and checks the parsed values.
 * The BPD test writes the response as an ISO-8859-1 file named after bank code and version and
 * loads it. It then checks names, URLs, TAN procedures, segment versions, pain formats and
 * security methods, saves into a second folder and reloads. The UPD test adds raw HIUPA and HIUPD
 * segments and reads the accounts back. Each test gets its own temporary folder, created in the
 * constructor and removed with its contents in Dispose.
 */
using System;
using System.IO;
using System.Text;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Procs;
using Xunit;

namespace Mibelix.Tests
{
    // Bank- und User-Parameterdaten (025): BPD aus einer Bankantwort lesen, speichern, laden; UPD.
    public class BpdTests : IDisposable
    {
        private readonly string mDir = Path.Combine(Path.GetTempPath(), "bpdtest_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The colons inside the namespace are escaped with the FinTS release character '?', so
        /// each descriptor stays one data element when joined into HISPAS, HIIPZS and HIVPPS.
        /// </summary>
        private const string URN = "urn?:iso?:std?:iso?:20022?:tech?:xsd?:";

        public BpdTests() { Directory.CreateDirectory(mDir); }
        public void Dispose() { Directory.Delete(mDir, true); }

        /// <summary>
        /// Builds a HITANS segment: header with number, version and reference segment 3, three
        /// fixed data elements, then the group "N:N:0" followed by each procedure's fields, all
        /// colon-joined into one element.
        /// </summary>
        private static string Hitans(int nr, int version, params string[][] verfahren)
        {
            StringBuilder sb = new StringBuilder("HITANS:" + nr + ":" + version + ":3+1+1+0+N:N:0");
            foreach (string[] v in verfahren) sb.Append(':').Append(string.Join(":", v));
            return sb.Append('\'').ToString();
        }

        private static readonly string[] V912 = { "912", "2", "HHD1.4OPT", "HHDOPT1", "1.4", "chipTAN optisch", "6", "1", "TAN-Nummer", "3", "N", "2", "N", "0", "0", "N", "N", "00", "2", "N", "2" };
        private static readonly string[] V946 = { "946", "2", "SecureGo", "Decoupled", "", "SecureGo plus", "", "", "Freigabe", "2048", "N", "2", "N", "0", "0", "N", "N", "00", "0", "N", "1", "60", "5", "2", "J", "J" };

        private string BankAntwort()
        {
            // The version-7 entry for 912 takes the 21 fields of V912 plus five empty ones, so it
            // has the same 26 fields as V946.
            string[] v912v7 = new string[26];
            Array.Copy(V912, v912v7, 21);
            for (int i = 21; i < 26; i++) v912v7[i] = "";
            return "HIBPA:5:3:3+78+280:10020030+Testbank?+Co+0+1+220:300+0'"
                + "HIKOM:6:4:3+280:10020030+1+3:https?://fints.testbank.example/pintan+2:hbci.testbank.example'"
                + "HISHV:7:3:3+N+RDH:1:10+DDV:1+PIN:1'"
                + "HIPINS:8:1:3+1+1+0+5:20:6:Benutzer ID:Kunden ID:HKSAL:N:HKCCS:J:HKTAN:N'"
                + Hitans(9, 6, V912) + Hitans(10, 7, v912v7, V946)
                + "HISPAS:11:1:3+1+1+0+J:N:N:" + URN + "pain.001.001.03:" + URN + "pain.001.001.09:" + URN + "pain.008.001.02'"
                + "HIIPZS:12:1:3+1+1+0+1000:" + URN + "pain.001.001.03'"
                + "HIKAZS:13:5:3+1+1+0+90:N'HIKAZS:14:7:3+1+1+0+90:N:N'"
                + "HIVPPS:15:1:3+1+1+0+1000:J:V:N:N:" + URN + "pain.002.001.10:HKCCS:HKIPZ'";
        }

        [Fact]
        public void Bpd_LiestSpeichertUndLaedt()
        {
            // Load finds the file by this name pattern, bank code then version, so the arguments
            // below must match it.
            File.WriteAllText(Path.Combine(mDir, "BPD_10020030_300.bpd"), BankAntwort(), Encoding.GetEncoding("iso-8859-1"));
            MibelixBPD bpd = new MibelixBPD();
            Assert.True(bpd.Load("10020030", 300, mDir));

            // "Testbank?+Co" in HIBPA is unescaped to a literal plus sign.
            Assert.Equal("Testbank+Co", bpd.BankName);
            Assert.Equal(78, bpd.BPDVersion);
            // The version list "220:300" comes back joined with ", ".
            Assert.Equal("220, 300", bpd.HbciVersionen);
            Assert.Equal("https://fints.testbank.example/pintan", bpd.UrlPinTan);
            Assert.Equal("hbci.testbank.example", bpd.UrlHbci);

            // 912 aus HITANS 7 ersetzt die Angabe aus Version 6; 946 ist Decoupled
            Assert.Equal(2, bpd.TANVerfahren.Count);
            MibelixTANVerfahren opt = bpd.TANVerfByNumber("912");
            Assert.Equal(7, opt.SegmentVersion);
            Assert.Equal(MibelixTANVerfahren.eModus.Optisch, opt.Modus);
            Assert.True(opt.BezTANMediumErf);
            Assert.Equal(2, opt.AnzAktTANMedien);
            Assert.Equal(6, opt.TANMaxLen);
            Assert.Equal("TAN-Nummer", opt.Text);
            Assert.Equal(MibelixTANVerfahren.eModus.Decoupled, bpd.TANVerfByNumber("946").Modus);
            // A procedure number the BPD does not list yields an empty name rather than an error.
            Assert.Equal("", bpd.TANVerfName("999"));
            Assert.True(bpd.NeedSCAHKTAN6orHigher);
            // The highest HITANS version present, 7, sets the maximum TAN version.
            Assert.Equal(7, bpd.MaxTANVersion);

            // The HIPINS pairs decide: HKCCS:J needs a TAN, HKSAL:N does not, and HKWPD, absent
            // from the list, counts as not needing one.
            Assert.True(bpd.TANIsNeeded("HKCCS"));
            Assert.False(bpd.TANIsNeeded("HKSAL"));
            Assert.False(bpd.TANIsNeeded("HKWPD"));

            // HIKAZS is present and HICAZS is not, so only HKKAZ is allowed.
            Assert.True(bpd.GVs.IsAllowed("HKKAZ"));
            Assert.False(bpd.GVs.IsAllowed("HKCAZ"));
            // HIKAZS comes in versions 5 and 7; SegVersion gives the highest. With a limit of 6
            // the highest not above it is 5; with 4 none qualifies and the result is 0.
            Assert.Equal(7, bpd.SegVersion("HKKAZ"));
            Assert.Equal(5, bpd.SegVersionFrom("HKKAZ", 6));
            Assert.Equal(0, bpd.SegVersionFrom("HKKAZ", 4));

            // HISPAS lists pain.001.001.03 and .09 for transfers and pain.008.001.02 for debits;
            // the newest of each kind is returned.
            Assert.EndsWith("pain.001.001.09", bpd.PainDescriptor.GetNewestGut);
            Assert.EndsWith("pain.008.001.02", bpd.PainDescriptor.GetNewestLast);
            // HIIPZS names only pain.001.001.03, so HKIPZ is held to it, while HKCCS gets .09.
            Assert.EndsWith("pain.001.001.03", bpd.PainDescriptor.GetMaxGut("HKIPZ"));
            Assert.EndsWith("pain.001.001.09", bpd.PainDescriptor.GetMaxGut("HKCCS"));
            Assert.Equal("N", bpd.NationaleKontoVerbindungErlaubt);
            // HIVPPS switches verification of payee on; its trailing element lists the orders it
            // covers.
            Assert.True(bpd.IsVopActive);
            Assert.Equal("HKCCS,HKIPZ", bpd.VopAuftraege);

            // HISHV "RDH:1:10" expands to one entry per version, giving RDH-1 and RDH-10; RDH-9 is
            // not offered.
            Assert.Equal("RDH-1, RDH-10, DDV-1, PIN-1", bpd.SicherheitsVerfahren.VerfahrenString);
            Assert.True(bpd.SicherheitsVerfahren.IsSupported(HbSecModus.RDH_10));
            Assert.False(bpd.SicherheitsVerfahren.IsSupported(HbSecModus.RDH_9));

            // speichern unter anderer BLZ-Datei und wieder laden: Maskierung bleibt erhalten
            string dir2 = Path.Combine(mDir, "neu");
            Directory.CreateDirectory(dir2);
            Assert.True(bpd.Save("10020030", 300, dir2));
            MibelixBPD geladen = new MibelixBPD();
            // The copy is stored under version 300, so loading for 220 fails; with the last
            // argument true Load accepts the stored file and HbciVersion reports 300.
            Assert.False(geladen.Load("10020030", 220, dir2));
            Assert.True(geladen.Load("10020030", 220, dir2, true));
            Assert.Equal("300", geladen.HbciVersion);
            Assert.Equal(bpd.Segmente.Count, geladen.Segmente.Count);
            Assert.Equal("Testbank+Co", geladen.BankName);
            Assert.Equal("https://fints.testbank.example/pintan", geladen.UrlPinTan);
            Assert.Equal(2, geladen.TANVerfahren.Count);
        }

        [Fact]
        public void Upd_LiestKontenUndErlaubteGVs()
        {
            MibelixUPD upd = new MibelixUPD();
            // HIUPA carries the customer ID, UPD version 5 and a last element 0, with which
            // NurErlaubteGVs is expected true.
            upd.AddUPA(new MibelixSegment("HIUPA:20:4:3+testuser+5+0'", true));
            // A version-6 HIUPD: account number with empty subaccount and bank, IBAN, customer,
            // account type, currency, two names, product name, then the allowed orders with their
            // counts.
            upd.AddUPD(new MibelixSegment("HIUPD:21:6:3+1234567::280:10020030+DE02100200300001234567+testuser+1+EUR+Max Muster+Erika Muster+Girokonto++HKSAL:1+HKKAZ:1+HKCCS:1'", true));
            upd.AddUPD(new MibelixSegment("HIUPD:22:5:3+7654321:01:280:10020030+testuser+30+EUR+Max Muster++Depot++HKWPD:1'", true));

            Assert.Equal("testuser", upd.KundenID);
            Assert.Equal(5, upd.UPDVersion);
            Assert.True(upd.NurErlaubteGVs);
            Assert.Equal(2, upd.Konten.Count);

            MibelixUPDKonto giro = upd.Konten[0];
            Assert.Equal("1234567", giro.Nummer);
            // The empty subaccount between the two colons reads as "".
            Assert.Equal("", giro.Unterkonto);
            Assert.Equal("10020030", giro.BLZ);
            Assert.Equal("DE02100200300001234567", giro.IBAN);
            Assert.Equal("EUR", giro.Waehrung);
            Assert.Equal("Max Muster", giro.Name);
            Assert.Equal("Girokonto", giro.Produktbezeichnung);
            // The allowed orders are listed joined with '+'.
            Assert.Equal("HKSAL+HKKAZ+HKCCS", giro.GVs.ToString());

            // Version 5: ohne IBAN, Kontoart vor der Währung
            MibelixUPDKonto depot = upd.Konten[1];
            Assert.Equal("01", depot.Unterkonto);
            Assert.Equal("", depot.IBAN);
            Assert.Equal(30, depot.Kontoart);
            Assert.Equal("EUR", depot.Waehrung);
            Assert.True(depot.GVs.IsAllowed("HKWPD"));
            Assert.False(depot.GVs.IsAllowed("HKCCS"));
        }
    }
}
