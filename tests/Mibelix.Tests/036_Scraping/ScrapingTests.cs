/*
 * Tests the scraping support list parser, clsSupportedKonten.ParseKonten, and the non-public
 * Procs.GetAmount, which is reached through reflection and sets the signed amount on a
 * MibelixUmsatz.
 */
using System.Reflection;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Scraping;
using Xunit;

namespace Mibelix.Tests
{
    public class ScrapingTests
    {
        /// <summary>Liste der unterstützten Institute vom Dienst: "BLZ:..+Name+GVs+Felder+Kommentar|..."</summary>
        [Fact]
        public void ParseKonten_liest_Institute_mit_Feldern_und_Icon()
        {
            clsSupportedKonten konten = new clsSupportedKonten();
            // Empty and malformed records ("kurz") are skipped, leaving two items. Only the part
            // of the BLZ before ':' is kept. Fields are separated by '#' as "label:name", and the
            // bankicon entry becomes BankIcon without counting as a field.
            konten.ParseKonten("|12030000:1+DKB+HKSAL,HKKAZ+Anmeldename:Benutzer#Passwort:PIN#bankicon:dkb.png+Nur Giro|kurz|10011001:2+N26+HKKAZ|");

            Assert.Equal(2, konten.Count);
            clsSscKonto dkb = konten.Items[0];
            Assert.Equal("12030000", dkb.BLZ);
            Assert.Equal("DKB", dkb.Bankname);
            Assert.Equal("HKSAL,HKKAZ", dkb.GVs);
            Assert.Equal(2, dkb.FieldCount);
            Assert.Equal("Passwort", dkb.Field(1));
            Assert.Equal("PIN", dkb.FieldName(1));
            Assert.Equal("dkb.png", dkb.BankIcon);
            Assert.Equal("Nur Giro", dkb.Kommentar);
            Assert.Equal(0, konten.Items[1].FieldCount);
        }

        /// <summary>Ein kleines "s" kennzeichnet eine Belastung wie ein großes "S".</summary>
        [Fact]
        public void GetAmount_kleines_s_ist_Soll()
        {
            MethodInfo m = typeof(clsSupportedKonten).Assembly.GetType("Mibelix.Banco.Scraping.Procs").GetMethod("GetAmount", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            object[] args = { "12,50 s", new MibelixUmsatz() };
            // args[1] is the booking passed by reference, so the amount set inside the call is
            // visible through the array afterwards.
            m.Invoke(null, args);
            Assert.Equal("-12,50", ((MibelixUmsatz)args[1]).Betrag.Wert);
        }
    }
}
