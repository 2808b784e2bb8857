/*
 * Checks SepaCheck's static IBAN, BIC and creditor-ID validation and formatting, where a failed
 * combined check leaves a message in ErrorText. Also checks clsGlaeubigerDaten's colon-separated
 * account-ID list.
 */
using Mibelix.Banco.Sepa;
using Mibelix.Banco.WpfControls;
using Xunit;

namespace Mibelix.Tests
{
    public class WpfControlsTests
    {
        [Fact]
        public void IBAN_Pruefziffer_Laenge_und_Format()
        {
            // With true the ISO 13616 mod-97 check digits are verified; with false only country
            // length and format are checked.
            Assert.True(SepaCheck.IsIBAN("DE89370400440532013000", true));
            Assert.True(SepaCheck.IsIBAN("GB82WEST12345698765432", true));
            Assert.True(SepaCheck.IsIBAN("AT611904300234573201", true));
            Assert.False(SepaCheck.IsIBAN("DE89370400440532013001", true));   // Prüfziffer falsch
            Assert.True(SepaCheck.IsIBAN("DE89370400440532013001", false));   // nur Format
            Assert.False(SepaCheck.IsIBAN("DE8937040044053201300", false));   // DE braucht 22 Zeichen
            // A lowercase country code fails even in format-only mode.
            Assert.False(SepaCheck.IsIBAN("de89370400440532013000", false));
            Assert.False(SepaCheck.IsIBAN("", true));
            string bic = "";
            // A wrong check digit fails the combined check and leaves a non-empty ErrorText.
            Assert.False(SepaCheck.CheckIBANBIC("DE89370400440532013001", ref bic));
            Assert.NotEqual("", SepaCheck.ErrorText);
            // Groups of four separated by spaces, with a shorter last group. Input that is not
            // IBAN-shaped comes back unchanged.
            Assert.Equal("DE89 3704 0044 0532 0130 00", SepaCheck.FormatIBAN("DE89370400440532013000", false));
            Assert.Equal("1234567", SepaCheck.FormatIBAN("1234567", false));
        }

        [Fact]
        public void IBAN_aus_Konto_und_zurueck()
        {
            string kto = "", blz = "";
            // For a German IBAN, characters 5 to 12 are the BLZ and 13 to 22 the zero-padded
            // account number; a non-German IBAN returns false.
            Assert.True(SepaCheck.GetKontoNrFromIBAN("DE89370400440532013000", ref kto, ref blz));
            Assert.Equal("0532013000", kto);
            Assert.Equal("37040044", blz);
            Assert.False(SepaCheck.GetKontoNrFromIBAN("AT611904300234573201", ref kto, ref blz));
        }

        [Fact]
        public void BIC_Aufbau_und_Land()
        {
            // Eight or eleven characters are accepted. A ninth character, a digit in the bank code
            // or null fails.
            Assert.True(SepaCheck.IsBIC("COBADEFFXXX"));
            Assert.True(SepaCheck.IsBIC("COBADEFF"));
            Assert.False(SepaCheck.IsBIC("COBADEFF1"));
            Assert.False(SepaCheck.IsBIC("CO1ADEFF"));
            Assert.False(SepaCheck.IsBIC(null));
            string bic = " cobadeff xxx";
            // Spaces are removed and letters upper-cased, and the result is written back. The
            // BIC's country letters must match the IBAN's, so the AT IBAN fails.
            Assert.True(SepaCheck.CheckBIC(ref bic, "DE89370400440532013000"));
            Assert.Equal("COBADEFFXXX", bic);
            Assert.False(SepaCheck.CheckBIC(ref bic, "AT611904300234573201"));
        }

        [Fact]
        public void GlaeubigerID_Pruefziffer_und_Laenge()
        {
            // The three business-code characters are skipped in the check-digit calculation, and a
            // German ID needs 18 characters.
            Assert.True(SepaCheck.CheckGlaubigerID("DE98ZZZ09999999999"));
            Assert.True(SepaCheck.CheckGlaubigerID("DE98ABC09999999999"));    // Geschäftsbereich zählt nicht
            Assert.False(SepaCheck.CheckGlaubigerID("DE97ZZZ09999999999"));
            Assert.False(SepaCheck.CheckGlaubigerID("DE98ZZZ0999999999"));
            Assert.False(SepaCheck.CheckGlaubigerID("de98ZZZ09999999999"));
            Assert.False(SepaCheck.CheckGlaubigerID(""));
        }

        [Fact]
        public void GlaeubigerDaten_Kontenliste()
        {
            clsGlaeubigerDaten d = new clsGlaeubigerDaten();
            d.AddKonto(12);
            d.AddKonto(1);
            // The duplicate 12 is ignored and insertion order is kept.
            d.AddKonto(12);
            Assert.Equal("12:1", d.Konten);
            Assert.True(d.HasKonto(1));
            Assert.False(d.HasKonto(2));
            d.Konten += ":x";
            // Removal rebuilds the list from the numeric entries only, so ":x" disappears too.
            d.RemoveKonto(12);
            Assert.Equal("1", d.Konten);                                       // nicht-numerische Einträge fallen mit weg
            d.RemoveKonto(1);
            Assert.Equal("", d.Konten);
            Assert.False(d.HasKonto(1));
        }
    }
}
