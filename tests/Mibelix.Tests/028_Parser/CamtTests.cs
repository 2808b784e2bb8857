/*
 * Parses camt.052 documents by calling the private Parse of MibelixCAMT on an object made without
 * its constructor, then checks the bookings in Umsaetze. Dokument builds one minimal document with
 * a single credit entry whose amount and debtor name vary.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using Mibelix.Banco.Parser;
using Xunit;

namespace Mibelix.Tests
{
    // 028 CAMT: eine Bankantwort mit mehreren camt-Dokumenten (HICAZ). Der Konstruktor ruft
    // Logger.CheckIfLog (BralaLia, unter Mono nicht ladbar); Parse wird darum direkt aufgerufen.
    public class CamtTests
    {
        private static string Dokument(string betrag, string name)
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
                + "<Document xmlns=\"urn:iso:std:iso:20022:tech:xsd:camt.052.001.02\"><BkToCstmrAcctRpt><Rpt>"
                + "<Acct><Id><IBAN>DE02120300000000202051</IBAN></Id></Acct>"
                + "<Ntry><Amt Ccy=\"EUR\">" + betrag + "</Amt><CdtDbtInd>CRDT</CdtDbtInd><Sts>BOOK</Sts>"
                + "<BookgDt><Dt>2026-12-01</Dt></BookgDt><ValDt><Dt>2026-12-01</Dt></ValDt>"
                + "<NtryDtls><TxDtls><RltdPties><Dbtr><Nm>" + name + "</Nm></Dbtr></RltdPties></TxDtls></NtryDtls></Ntry>"
                + "</Rpt></BkToCstmrAcctRpt></Document>";
        }

        private static MibelixCAMT Parse(string text)
        {
            // GetUninitializedObject leaves every field at its default; mIBAN and mWaehrung are
            // set to "" before Parse runs.
            MibelixCAMT camt = (MibelixCAMT)FormatterServices.GetUninitializedObject(typeof(MibelixCAMT));
            typeof(MibelixCAMT).GetField("mIBAN", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(camt, "");
            typeof(MibelixCAMT).GetField("mWaehrung", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(camt, "");
            object ok = typeof(MibelixCAMT).GetMethod("Parse", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(camt, new object[] { text });
            // Parse returns a boolean; true is required before Umsaetze is read.
            Assert.Equal(true, ok);
            return camt;
        }

        [Fact]
        public void Camt_ZweiDokumenteEinerAntwort_GebenBeideBuchungen()
        {
            // Two complete documents, each with its own XML declaration, are joined into one
            // string, and both entries come out in order.
            MibelixCAMT camt = Parse(Dokument("10.00", "Erika") + Dokument("20.50", "Max"));
            List<MibelixUmsatz> ums = camt.Umsaetze;
            Assert.Equal(2, ums.Count);
            // GetAll joins the name lines with a tab; here there is a single line.
            Assert.Equal("Erika", ums[0].Name.GetAll('\t'));
            Assert.Equal("Max", ums[1].Name.GetAll('\t'));
        }

        [Fact]
        public void Camt_Utf8AlsIso88591Empfangen_BehaeltUmlaute()
        {
            // ResultCAZ reicht die UTF-8-Bytes der Bank als ISO-8859-1-Text weiter
            string text = Encoding.GetEncoding("iso-8859-1").GetString(Encoding.UTF8.GetBytes(Dokument("1.00", "Jürgen Müßig")));
            // Decoding UTF-8 bytes as ISO-8859-1 turns each umlaut into two characters; Parse must
            // recover the original name.
            Assert.Equal("Jürgen Müßig", Parse(text).Umsaetze[0].Name.GetAll('\t'));
        }
    }
}
