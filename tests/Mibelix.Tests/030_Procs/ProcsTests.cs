/*
 * Checks MibelixProcs helpers with fixed inputs: amount text between stored form ("1234,56") and
 * display form, HBCI date and time strings, bank-icon lookup by BLZ, filtering, sorting and lookup
 * in a KategorieDaten tree, and which KontoTyp values count as online. No test shares state with
 * another.
 */
using System;
using System.Collections.Generic;
using Mibelix.Banco.Procs;
using Xunit;

namespace Mibelix.Tests
{
    // 030 Procs: Beträge (Datenbank-Text "1234,56" / Anzeige "1.234,56"), HBCI-Datum, Bank-Logo nach BLZ.
    public class ProcsTests
    {
        [Fact]
        public void BetraegeLesenUndSchreiben()
        {
            // When a comma is present, dots are thousands separators and the comma is the decimal
            // mark.
            Assert.Equal(1234.56, MibelixProcs.BetragWert("1.234,56"), 6);
            Assert.Equal(-12.5, MibelixProcs.BetragWert("-12.5"), 6);   // ohne Komma: Punkt ist Dezimalzeichen
            // Unparsable text yields 0 rather than an exception.
            Assert.Equal(0, MibelixProcs.BetragWert("abc"));
            Assert.Equal("-1234,50", MibelixProcs.Betrag2String(-1234.5));
            // FormatBetrag turns display text into stored form: dots are removed and two decimals
            // are always written. Whitespace-only input gives an empty string.
            Assert.Equal("1234,50", MibelixProcs.FormatBetrag("1.234,5"));
            Assert.Equal("", MibelixProcs.FormatBetrag(" "));
            // The double overload rounds to two decimals (.891 becomes ,89) and groups thousands
            // with dots; the string overload with 3 keeps three decimals.
            Assert.Equal("1.234.567,89", MibelixProcs.FormatBetragOut(1234567.891));
            Assert.Equal("-0,125", MibelixProcs.FormatBetragOut("-0,125", 3));
            // StringToInt reads the leading digits and stops at the first non-digit, so input that
            // starts with a letter gives 0.
            Assert.Equal(12, MibelixProcs.StringToInt("12 Monate"));
            Assert.Equal(0, MibelixProcs.StringToInt("x1"));
        }

        [Fact]
        public void HbciDatumUndZeit()
        {
            Assert.Equal("20240229", MibelixProcs.ConvDate2Hbci(new DateTime(2024, 2, 29)));
            // Digits after the eight date characters are ignored, so the time part does not appear
            // in the DateTime.
            Assert.Equal(new DateTime(2024, 2, 29), MibelixProcs.ConvHbci2Date("20240229123000"));
            // An impossible calendar day and empty input both map to DateTime.MinValue, not an
            // exception.
            Assert.Equal(DateTime.MinValue, MibelixProcs.ConvHbci2Date("20240230"));
            Assert.Equal(DateTime.MinValue, MibelixProcs.ConvHbci2Date(""));
            Assert.Equal("29.02.2024", MibelixProcs.ConvHbci2DateString("20240229"));
            Assert.Equal("", MibelixProcs.ConvHbci2DateString("2024"));
            // Unpadded day and month are accepted and padded to yyyyMMdd.
            Assert.Equal("20240201", MibelixProcs.ConvDateString2Hbci("1.2.2024"));
            Assert.Equal("", MibelixProcs.ConvDateString2Hbci("kein Datum"));
            // Numbering runs Monday = 1 to Sunday = 7, unlike .NET DayOfWeek, where Sunday is 0.
            Assert.Equal(7, MibelixProcs.HbciDayOfWeek("20240303"));    // Sonntag
            Assert.Equal(1, MibelixProcs.HbciDayOfWeek("20240304"));    // Montag
            // HHmmss becomes HH:mm with the seconds dropped; input shorter than that gives "".
            Assert.Equal("09:30", MibelixProcs.ConvTime2String("093015"));
            Assert.Equal("", MibelixProcs.ConvTime2String("9"));
        }

        [Fact]
        public void BankLogoNachBlz()
        {
            MibelixKonten konten = new MibelixKonten();
            // The result follows the second BLZ, even though the first BLZ alone maps to a
            // different icon (next line).
            Assert.Equal("Hypovereinsbank", konten.BankIconByBLZ("12030000", "70020270"));  // Zugangs-BLZ zuerst
            Assert.Equal("DKB", konten.BankIconByBLZ("12030000", ""));
            Assert.Equal("SEB", konten.BankIconByBLZ("25010111", ""));
            Assert.Equal("Postbank", konten.BankIconByBLZ("10010010", ""));
            Assert.Equal("Hypovereinsbank", konten.BankIconByBLZ("76020070", ""));
            // Two BLZs with the same first six digits map differently, so the lookup is not a
            // plain prefix rule; a four-digit BLZ gives "".
            Assert.Equal("", konten.BankIconByBLZ("76020090", ""));
            Assert.Equal("Sparkasse", konten.BankIconByBLZ("37050198", ""));
            Assert.Equal("", konten.BankIconByBLZ("1234", ""));
            // MapKontoIcons maps an abbreviated bank name to its icon key.
            Assert.Equal("Deutsche Bank", konten.MapKontoIcons("Deutsche Bk"));
        }
    
        [Fact]
        public void KategorienbaumFiltern()
        {
            // The root has ID 0 and three children. Only Miete is marked used, and Altes is
            // inactive.
            KategorieDaten wurzel = new KategorieDaten { ID = 0, Name = "" };
            KategorieDaten wohnen = new KategorieDaten { ID = 1, Name = "Wohnen", Aktiv = true };
            KategorieDaten miete = new KategorieDaten { ID = 2, Name = "Miete", ParentID = 1, Aktiv = true, HasBeenUsed = true };
            KategorieDaten gehalt = new KategorieDaten { ID = 3, Name = "Gehalt", Aktiv = true, Einnahme = true };
            KategorieDaten alt = new KategorieDaten { ID = 4, Name = "Altes", Aktiv = false, Einnahme = true };
            wohnen.Childs.Add(miete);
            wurzel.Childs.AddRange(new[] { wohnen, gehalt, alt });

            List<KategorieDaten> treffer = new List<KategorieDaten>();
            // Altes is income too but inactive, so only Gehalt (3) passes NurAktive combined with
            // Einnahmen.
            wurzel.Filter(new MibelixKatFilter { NurAktive = true, EinAus = MibelixKatFilter.eEinAus.Einnahmen }, treffer);
            Assert.Equal(new[] { 3 }, treffer.ConvertAll(k => k.ID).ToArray());
            treffer.Clear();
            // "ie" occurs only in "Miete", so nested children are searched as well.
            wurzel.Filter(new MibelixKatFilter { SuchText = "ie" }, treffer);
            Assert.Equal(new[] { 2 }, treffer.ConvertAll(k => k.ID).ToArray());

            // unbenutzt: nur Kategorien ohne benutzten Nachfahren; ein benutztes Kind markiert den Vater
            List<KategorieDaten> unbenutzt = new List<KategorieDaten>();
            // Called per top-level child. Wohnen drops out because its child Miete is used, and
            // the call also sets HasBeenUsed on Wohnen.
            foreach (KategorieDaten k in wurzel.Childs) k.FilterUsedKats(unbenutzt);
            Assert.Equal(new[] { 3, 4 }, unbenutzt.ConvertAll(k => k.ID).ToArray());
            Assert.True(wohnen.HasBeenUsed);

            // Sort orders the children by name, so Altes comes first.
            wurzel.Sort();
            Assert.Equal("Altes", wurzel.Childs[0].Name);
            Assert.Equal(4, wurzel.IdByName("Altes", 0));
        }

        /// <summary>
        /// The type values act as bits (1, 2, 4, 8, 0x20, 0x40, 0x80), and 5 is 1|4. The message
        /// argument makes a failure name the offending value.
        /// </summary>
        [Fact]
        public void IsOnlineKonto_FuerDieAngelegtenKontotypen()
        {
            // online: Giro (1), Depot (4), Konto mit Depot (5, Erststart clsParams), PayPal, Bauspar
            foreach (int typ in new[] { 1, 4, 5, 0x40, 0x80 })
                Assert.True(new KontoDaten { KontoTyp = (mibelixKontoTyp)typ }.IsOnlineKonto, typ.ToString());
            // offline: Offline-Konto, Offline-Depot, Rechnungs-Konto
            foreach (int typ in new[] { 2, 8, 0x20 })
                Assert.False(new KontoDaten { KontoTyp = (mibelixKontoTyp)typ }.IsOnlineKonto, typ.ToString());
        }
    }
}
