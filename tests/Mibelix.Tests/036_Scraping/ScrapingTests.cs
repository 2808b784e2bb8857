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
    }
}
