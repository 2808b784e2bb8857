/*
 * Builds canned bank reply segments for a few order types and appends them to the order's
 * AntwortSegmente list, so that offline tests get answers without a bank connection. TestSegmente
 * picks a builder from auftr.Kennung. Some builders fill a new segment field by field with
 * SetValue. Others parse a complete raw segment string. Repeated groups are simulated by appending
 * further MibelixSubElement entries to one element's SubElemente list in the same field order as
 * the first group.
 */
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Hbci.Classes
{
    /// <summary>
    /// Gibt simulierte Antwortsegmente auf bestimmte Anfragen im offline-Testmodus zurück.
    /// </summary>
    internal static class clsSimSend
    {
        /// <summary>
        /// There is no default branch, so any other Kennung leaves AntwortSegmente unchanged; each
        /// matching call appends one more segment, so calling it twice for the same order yields
        /// two replies.
        /// </summary>
        public static void TestSegmente(MibelixHbciAuftrag auftr, MibelixBPD bpd)
        {
            switch (auftr.Kennung)
            {
                case "DKBUM":
                    DKBUM(auftr, bpd);
                    break;
                case "DKKKS":
                    DKKKS(auftr, bpd);
                    break;
                case "DKKKU":
                    DKKKU(auftr, bpd);
                    break;
                // Both statement requests share one builder, because Auszug derives the reply
                // segment name from the request Kennung.
                case "HKEKA":
                case "HKEKP":
                    Auszug(auftr, bpd);
                    break;
            }
        }

        private static void Auszug(MibelixHbciAuftrag auftr, MibelixBPD bpd)
        {
            // HI is prefixed to Right(Kennung, 3); taking the last three characters as Right does,
            // HKEKA becomes HIEKA and HKEKP becomes HIEKP.
            string hi = "HI" + MibelixProcs.Right(auftr.Kennung, 3);
            MibelixSegment auszugsSeg = new(hi, bpd);
            auszugsSeg.SetValue(Elements.Secduitiesmarketnameand2, 1);
            auszugsSeg.SetValue(Elements.Ics, "2024");
            auszugsSeg.SetValue(Elements.Ups, "3");
            // The verbatim string keeps its line breaks and leading spaces as part of the value,
            // so reindenting these lines changes the statement text. The balances agree: opening
            // credit 8209,94 minus the debit booking 69,10 gives the closing credit 8140,84.
            auszugsSeg.SetValue(Elements.Filler, @":20:Girokonto
:25:10020030/12345678
:28C:9/1
:60F:C240203EUR8209,94
:61:2402030203D69,10NMSC5678
:86:022?00Ueberweisung?101234?20Stromabrechnung?21EREF+Referenz_I
D 6?22MREF+Mand_Referenz 6?23CRED+GIDXXZZ996?30HYVEDEMMXXX?31DE09
620500005555541100?32EBNW
:62F:C240203EUR8140,84");
            // Two dates go into separate subelements of the same element through the overload that
            // takes a SubElements selector.
            auszugsSeg.SetValue(Elements.Bankcode, SubElements.Startposition, "20240301");
            auszugsSeg.SetValue(Elements.Bankcode, SubElements.Countrycode, "20240309");
            auszugsSeg.SetValue(Elements.Unstructuredaddress, "Rechnungsabschluss-Info xxxxxxxxxxxxxxxx");
            auszugsSeg.SetValue(Elements.AccountIdentification, "Kundenbedingungen-Info yyyyyyyyyyyyyyy");
            auszugsSeg.SetValue(Elements.MemoText, "QuittungsCode zzz");
            auftr.AntwortSegmente.Add(auszugsSeg);
        }

        /// <summary>
        /// Fills one DIBUM segment whose Verwendungszweckinformation element carries three
        /// bookings: the first through SetValue, the other two appended by hand.
        /// </summary>
        private static void DKBUM(MibelixHbciAuftrag auftr, MibelixBPD bpd)
        {
            MibelixSegment bumSeg = new MibelixSegment("DIBUM", bpd);
            bumSeg.SetValue(Elements.Contractnumber, "Vertrag1234");
            bumSeg.SetValue(Elements.Kreditinstitutskennung, "EUR");
            bumSeg.SetValue(Elements.Betrag, SubElements.BetragInhalt, "0,00");
            bumSeg.SetValue(Elements.Betrag, SubElements.Waehrungscode, "EUR");
            bumSeg.SetValue(Elements.Geldbetrag, SubElements.BetragInhalt, "100,00");
            bumSeg.SetValue(Elements.Geldbetrag, SubElements.Waehrungscode, "EUR");
            bumSeg.SetValue(Elements.Geldbetrag, SubElements.Unstrukturierteanschrift, "20240301");
            bumSeg.SetValue(Elements.Verwendungszweckinformation, SubElements.Prozentualerzuschlag, "1,00");
            bumSeg.SetValue(Elements.Verwendungszweckinformation, SubElements.Ruecknahmekennzeichen, "C");
            bumSeg.SetValue(Elements.Verwendungszweckinformation, SubElements.CancellationIndicator, "20240309");
            bumSeg.SetValue(Elements.Verwendungszweckinformation, SubElements.Datetime, "20240310");
            bumSeg.SetValue(Elements.Verwendungszweckinformation, SubElements.Branchcode, "Buchungstext 1");

            // Each appended group must follow the field order used by the SetValue calls above:
            // surcharge amount, C flag, two dates and booking text. Skipping or reordering an Add
            // shifts every later booking's fields.
            MibelixElement subElement = bumSeg.GetElement(Elements.Verwendungszweckinformation);
            MibelixSubElement sub = new();
            sub.Value = "2,00";
            subElement.SubElemente.Add(sub);
            sub = new();
            sub.Value = "C";
            subElement.SubElemente.Add(sub);
            sub = new();
            sub.Value = "20240311";
            subElement.SubElemente.Add(sub);
            sub = new();
            sub.Value = "20240312";
            subElement.SubElemente.Add(sub);
            sub = new();
            sub.Value = "Buchungstext 2";
            subElement.SubElemente.Add(sub);

            sub = new();
            sub.Value = "3,00";
            subElement.SubElemente.Add(sub);
            sub = new();
            sub.Value = "C";
            subElement.SubElemente.Add(sub);
            sub = new();
            sub.Value = "20240313";
            subElement.SubElemente.Add(sub);
            sub = new();
            sub.Value = "20240315";
            subElement.SubElemente.Add(sub);
            sub = new();
            sub.Value = "Buchungstext 3";
            subElement.SubElemente.Add(sub);

            int n = subElement.SubElemente.Count;

            sub = bumSeg.GetSubElementMulti(subElement, Elements.Verwendungszweckinformation, SubElements.Prozentualerzuschlag, 0);
            string s = sub.Value;
            sub = bumSeg.GetSubElementMulti(subElement, Elements.Verwendungszweckinformation, SubElements.Prozentualerzuschlag, 1);
            s = sub.Value;
            s = subElement.GetSubElementValue(SubElements.Prozentualerzuschlag, 0);
            s = subElement.GetSubElementValue(SubElements.Prozentualerzuschlag, 1);
            s = subElement.GetSubElementValue(SubElements.Prozentualerzuschlag, 2);

            // The segment is added only after all three bookings are in place.
            auftr.AntwortSegmente.Add(bumSeg);
        }

        /// <summary>
        /// This reply is parsed from a raw segment string instead of being built with SetValue; the
        /// true argument selects the parsing constructor. In HBCI syntax, + separates elements, :
        /// separates subelements and the apostrophe ends the segment.
        /// </summary>
        private static void DKKKS(MibelixHbciAuftrag auftr, MibelixBPD bpd)
        {
            string raw = "DIKKS:4:1:4+5232001234567890+20010113132445020304225645+D:86950,:EUR:20240113+10000,:EUR:D+556,34:EUR++20240201'";
            MibelixSegment sdSeg = new MibelixSegment(raw, true);
            auftr.AntwortSegmente.Add(sdSeg);
        }

        private static void DKKKU(MibelixHbciAuftrag auftr, MibelixBPD bpd)
        {
            // Parses one DIKKU segment with a single booking, then appends a second booking to the
            // Ums element by hand.
            string raw = "DIKKU:4:1:4+5232001234567890+225645+KUNDEN-NR+D:86950,:EUR:20240113+20240201+20240128+getaetigtVon:20240131:20240203:20240101:25,4:USD:D:2,3337008:45,64:EUR:D:TRADE-DIRECT, 800-200-840:0::::N:20010113132445000100233036::5611::'";
            MibelixSegment seg = new MibelixSegment(raw, true);
            MibelixElement buchungEl = seg.GetElement(Elements.Ums);
            string s = seg.GetValue(Elements.Ums, SubElements.Datetime);
            MibelixSubElement sub = new MibelixSubElement();
            // The empty entry keeps a position ahead of the booking date; removing it would move
            // every following field of the appended booking one place forward.
            sub.Value = "";
            buchungEl.SubElemente.Add(sub);

            sub = new MibelixSubElement();
            sub.Value = "20240301";
            buchungEl.SubElemente.Add(sub);             // Buchungsdatum
            sub = new();
            sub.Value = "20240311";
            buchungEl.SubElemente.Add(sub);             // Valoradatum
            sub = new();
            sub.Value = "20240312";
            buchungEl.SubElemente.Add(sub);             // Originalwertstellungsdatum

            sub = new();
            sub.Value = "50,00";
            buchungEl.SubElemente.Add(sub);             // Ausgangsbetrag
            sub = new();
            sub.Value = "USD";
            buchungEl.SubElemente.Add(sub);             // Währung
            sub = new();
            sub.Value = "D";
            buchungEl.SubElemente.Add(sub);             // Währungskennzeichen "D"
            sub = new();
            sub.Value = "2";
            // The multiplier ties the two amounts together: 50,00 USD times 2 gives the 100,00 EUR
            // set as Betrag below.
            buchungEl.SubElemente.Add(sub);             // Multiplikator = 2

            sub = new();
            sub.Value = "100,00";
            buchungEl.SubElemente.Add(sub);             // Betrag
            sub = new();
            sub.Value = "EUR";
            buchungEl.SubElemente.Add(sub);             // Währung
            sub = new();
            sub.Value = "D";
            buchungEl.SubElemente.Add(sub);             // Währungskennzeichen "D"
            sub = new();
            sub.Value = "Transaktion Grundtext";
            buchungEl.SubElemente.Add(sub);             // Transaktion Grundtext
            sub = new();
            sub.Value = "Transaktion Zusatz";
            buchungEl.SubElemente.Add(sub);             // Zusatzinformation
            // These entries get no Value and only reserve the remaining positions of the booking,
            // so later fields such as Arbeitsablaufnummer keep their offsets.
            sub = new();
            buchungEl.SubElemente.Add(sub);             // Umsatz-ID
            sub = new();
            buchungEl.SubElemente.Add(sub);
            sub = new();
            buchungEl.SubElemente.Add(sub);
            sub = new();
            buchungEl.SubElemente.Add(sub);             // Umsatzart
            sub = new();
            buchungEl.SubElemente.Add(sub);
            sub = new();
            buchungEl.SubElemente.Add(sub);
            sub = new();
            buchungEl.SubElemente.Add(sub);
            sub = new();
            buchungEl.SubElemente.Add(sub);             // Arbeitsablaufnummer

            s = buchungEl.GetSubElementValue(SubElements.Datetime, 0);
            s = buchungEl.GetSubElementValue(SubElements.Datetime, 1);
            // The segment is appended only after the second booking is complete.
            auftr.AntwortSegmente.Add(seg);

        }

    }
}
