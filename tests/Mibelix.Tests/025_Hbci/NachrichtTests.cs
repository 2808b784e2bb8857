/*
 * Exercises the FinTS message core: building segments through the syntax, the PIN/TAN message
 * frame, unpacking a Base64 bank answer and evaluating return codes. Segments are checked against
 * their wire text, where '+' separates elements, ':' sub-elements, an apostrophe ends a segment
 * and '?' escapes. InitDialog subclasses the standard dialog only to reach its HKIDN. Zugang
 * supplies the same access data to every test that needs one.
 */
using System;
using System.Linq;
using System.Text;
using Mibelix.Banco;
using Mibelix.Banco.Hbci;
using Xunit;

namespace Mibelix.Tests
{
    // FinTS-Nachrichtenkern (025): Segmente über die Syntax (033) setzen/lesen, PIN/TAN-Nachricht
    // erzeugen, Bankantwort (HNVSD) lesen, Rückmeldungen auswerten.
    public class NachrichtTests
    {
        /// <summary>
        /// FinTS text is single-byte; messages are converted to and from bytes with ISO-8859-1.
        /// </summary>
        private static readonly Encoding Iso = Encoding.GetEncoding("iso-8859-1");

        private static MibelixZugang Zugang()
        {
            return new MibelixZugang() { BLZ = "12345678", Benutzerkennung = "kunde1", KundenID = "kunde1", PIN = "geheim", TANVerfahren = "942", KundenSystemID = "SYS1" };
        }

        [Fact]
        public void Segment_SetztUeberSyntaxMitSchreibweisenUndMaskiert()
        {
            MibelixSegment seg = new MibelixSegment("HKIDN", 2);
            seg.SetValue(Elements._1_45, SubElements._1_66, "280");
            seg.SetValue(Elements.Kurzbezeichnung_Bank, SubElements.Bankleitzahl, "12345678");
            seg.SetValue(Elements.KUNDEN_ID, "a+b?c");
            seg.SetValue(Elements.Kundensystem_Status, "1");
            // The '+' and '?' of the customer ID are escaped with '?', and the unset customer
            // system ID leaves an empty element before the status.
            Assert.Equal("HKIDN:0:2+280:12345678+a?+b??c++1'", seg.ToString());
            // Kundenkennung reads the element that KUNDEN_ID wrote, so both names lead to one
            // element.
            Assert.Equal("a+b?c", seg.GetValue(Elements.Kundenkennung));
            Assert.True(seg.SyntaxElementExists(Elements.ID_PARTNER, SubElements.ZKA_ID_NUMMER));
            Assert.False(seg.SyntaxElementExists(Elements.Kontoverbindung, SubElements.IBAN));

            // Element, das die Syntax nicht kennt: nichts wird gesetzt
            seg.SetValue(Elements.Betrag, "1");
            Assert.Equal("HKIDN:0:2+280:12345678+a?+b??c++1'", seg.ToString());
        }

        /// <summary>
        /// Exposes the HKIDN that AddDlgInit puts into the first order's message.
        /// </summary>
        private class InitDialog : MibelixDialogStandard
        {
            public InitDialog(MibelixZugang zugang) : base(MibelixDialogTyp.None, zugang) { }
            public MibelixSegment Hkidn() { AddDlgInit(); return Auftraege[0].AuftragsNachricht.GetSegment("HKIDN"); }
        }

        [Fact]
        public void DialogInit_HkidnTraegtKundenId()
        {
            // Country code 280 and bank code, then KundenID and KundenSystemID from Zugang, then
            // status 1.
            Assert.Equal("HKIDN:0:2+280:12345678+kunde1+SYS1+1'", new InitDialog(Zugang()).Hkidn().ToString());
        }

        [Fact]
        public void GetValue_LiefertDieGanzeParametergruppe()
        {
            // pageHandy liest die HIPPDS-Parameter in Gruppen zu sieben Werten (Code:Name:...)
            MibelixSegment seg = new MibelixSegment("HIPPDS:5:2:4+1+1+0+T1:Telekom::J:15,:50,::V1:Voda::N:::15,'", true);
            // The parameter groups come back as one string, colons included, so the caller splits
            // them itself.
            Assert.Equal("T1:Telekom::J:15,:50,::V1:Voda::N:::15,", seg.GetValue(Elements.Hbci));
        }

        [Fact]
        public void PinTanNachricht_LaengeNummernUndPinTan()
        {
            // The dialog ID contains '?', so the header must carry it escaped as "D??1".
            MibelixSendData sd = new MibelixSendData() { DialogID = "D?1", NachrichtenNr = 2 };
            MibelixNachrichtPinTan msg = new MibelixNachrichtPinTan(Zugang(), sd, null);
            MibelixSegment sal = new MibelixSegment("HKSAL", 7);
            sal.SetValue(Elements.Kontoverbindung, SubElements.IBAN, "DE02120300000000202051");
            sal.SetValue(Elements.AllePosten, "N");
            msg.Segmente.Add(sal);
            msg.TAN = "123456";
            byte[] daten = msg.GetBytes();
            string text = Iso.GetString(daten);

            // The header's size field is the total byte length in twelve digits, followed by
            // version 300, dialog ID and message number.
            Assert.StartsWith("HNHBK:1:3+" + daten.Length.ToString("D12") + "+300+D??1+2'", text);
            // Segment numbers run in order: header 1, signature head 2, the order 3, signature end
            // 4, closing 5.
            Assert.Contains("HKSAL:3:7+DE02120300000000202051+N'", text);
            Assert.Contains("HNSHA:4:2+", text);
            // The signature end carries PIN and TAN as "geheim:123456".
            Assert.Contains("++geheim:123456'", text);
            Assert.EndsWith("HNHBS:5:1+2'", text);
            // The signature head names TAN procedure 942 from Zugang, and the KundenSystemID SYS1
            // appears in it.
            Assert.Contains("HNSHK:2:4+PIN:2+942+", text);
            Assert.Contains("+1+1+1::SYS1+", text);
        }

        [Fact]
        public void Antwort_EntpacktHnvsdUndLiestSaldoUndRueckmeldungen()
        {
            string innen = "HIRMG:2:2+0010::Nachricht entgegengenommen.'"
                + "HIRMS:3:2:3+0020::Auftrag ausgeführt.+3920::Zugelassene TAN-Verfahren:942:946'"
                + "HISAL:4:7:3+DE02120300000000202051:BYLADEM1001+Giro+EUR+C:1234,56:EUR:20240301:101500+D:10,:EUR:20240301++5000,:EUR'";
            // HNVSD holds the inner segments as binary data, "@", length, "@", then the bytes; the
            // length is counted in ISO-8859-1 bytes. The header's size field is zero here.
            string antwort = "HNHBK:1:3+000000000000+300+DLG1+1+DLG1:1'HNVSK:998:3+PIN:2+998+1+2::0+1:20240301:101500+2:2:13:@8@00000000:5:1+280:12345678:kunde1:V:0:0+0'"
                + "HNVSD:999:1+@" + Iso.GetByteCount(innen) + "@" + innen + "'HNHBS:5:1+1'";
            // Übertragung per HTTP: Base64
            byte[] daten = Iso.GetBytes(Convert.ToBase64String(Iso.GetBytes(antwort)));

            MibelixNachrichtBase nachricht = Globals.DecryptPinTan(daten, Zugang());
            // The encryption head and HNVSD are replaced by the inner segments, giving header, the
            // three answers, closing.
            Assert.Equal(new[] { "HNHBK", "HIRMG", "HIRMS", "HISAL", "HNHBS" }, nachricht.Segmente.Select(s => s.Kennung).ToArray());
            Assert.Equal("DLG1", nachricht.Segmente[0].GetValue(Elements.DatenelementGruppeDE19));

            MibelixSegment sal = nachricht.GetSegment("HISAL");
            // The reference 3 is the fourth header field of "HISAL:4:7:3".
            Assert.Equal(3, sal.BezugsSegment);
            Assert.Equal("C", sal.GetValue(Elements.SaldoLastBooked, SubElements.BalanceType));
            Assert.Equal("1234,56", sal.GetValue(Elements.SaldoLastBooked, SubElements.BalanceAmount));
            Assert.Equal("20240301", sal.GetValue(Elements.SaldoLastBooked, SubElements.Date));
            Assert.Equal("10,", sal.GetValue(Elements.SaldoReserved, SubElements.BalanceAmount));
            // The credit element is empty ("++") in the answer, so its amount reads "".
            Assert.Equal("", sal.GetValue(Elements.Credit, SubElements.BalanceAmount));
            Assert.Equal("5000,", sal.GetValue(Elements.AvailableAmount, SubElements.BalanceAmount));
            Assert.Equal("DE02120300000000202051", sal.GetValue(Elements.Account, SubElements.IBAN));

            MibelixStatusSegment rms = new MibelixStatusSegment(nachricht.GetSegment("HIRMS"));
            Assert.Equal(3, rms.BezugsSegment);
            Assert.Equal(2, rms.StatusElemente.Count);
            // 0020 counts as success and 3920 as a warning with parameters "942:946"; IsRelevant
            // is expected false for it.
            Assert.Equal(MibelixHbciStatus.Success, rms.StatusElemente[0].Status);
            MibelixStatusElement w = rms.StatusElemente[1];
            Assert.Equal(3920, w.IntCode);
            Assert.Equal(MibelixHbciStatus.Warning, w.Status);
            Assert.Equal("942:946", w.Params);
            Assert.False(w.IsRelevant);

            // keine Nachricht
            Assert.Null(Globals.DecryptPinTan(Iso.GetBytes("kein FinTS"), Zugang()));
        }

        [Fact]
        public void HbciError_DuplikatVorrangUndHoechsterCode()
        {
            HbciError e = new HbciError();
            e.AddError("Signatur falsch", 9340);
            e.AddFirstError("Anmeldung fehlgeschlagen", 9040);
            // The text argument is matched as a part of the stored message, together with the
            // code.
            Assert.True(e.Contains(9340, "Signatur"));
            Assert.False(e.Contains(9340, "PIN"));
            // MaxErrorCode picks 9340 over 9040 although 9040 was put first; ToString still starts
            // with the error from AddFirstError, its code in brackets.
            Assert.Equal(9340, e.MaxErrorCode);
            Assert.Equal("Signatur falsch", e.MaxErrorText);
            Assert.StartsWith("Anmeldung fehlgeschlagen (9040)", e.ToString());
        }
    }
}
