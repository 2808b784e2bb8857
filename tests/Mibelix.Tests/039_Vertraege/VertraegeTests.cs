/*
 * Tests contract recognition. KategorienVvw takes keyword-to-type pairs, SchreibeUmsaetze groups
 * bookings, and TabelleBanco turns the groups into VertraegeBanCo rows with turnus, contract
 * number and type index. ErmittleTurnus is also checked on its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mibelix.Vvw.Classes;
using Mibelix.Vvw.Handler;
using Mibelix.Vvw.Kategorien;
using Xunit;

namespace Mibelix.Tests
{
    public class VertraegeTests
    {
        /// <summary>
        /// KontoID defaults to 1, so the bookings share an account unless a test says otherwise.
        /// </summary>
        private static BancoHandler.UmsatzObject Ums(string datum, string name, string vwz, double betrag, int konto = 1)
        {
            return new BancoHandler.UmsatzObject { Buchungsdatum = datum, Name = name, Verwendungszweck = vwz, Betrag = betrag, KontoID = konto };
        }

        // Contract recognition: keyword gives the type, the interval of the bookings the turnus, the purpose the number.
        [Fact]
        public void ErkenntMonatlichenVertrag()
        {
            // The bookings below are grouped despite differing case in the payee name, and the
            // keyword match sets the type.
            KategorienVvw kat = new KategorienVvw(new[] { new KeyValuePair<string, MyEnums.EnumItemType>("Stadtwerke", MyEnums.EnumItemType.eSonstigerVersorgungsvertrag) }, "", false);
            List<BancoHandler.UmsatzObject> ums = new List<BancoHandler.UmsatzObject>
            {
                Ums("20240315", "STADTWERKE MUSTERSTADT", "Abschlag Vertragsnr. 4711-08", -85),
                Ums("20240115", "Stadtwerke Musterstadt", "Abschlag Vertragsnr. 4711-08", -80),
                Ums("20240215", "Stadtwerke Musterstadt", "Abschlag Vertragsnr. 4711-08", -80),
                Ums("20240220", "Baeckerei Korn", "Kartenzahlung", -4.2),
            };

            // The input is unsorted. The row takes the newest booking's date and amount, even
            // though that amount differs from the older two.
            List<BancoHandler.VertraegeBanCo> v = kat.TabelleBanco(kat.SchreibeUmsaetze(ums));

            BancoHandler.VertraegeBanCo s = Assert.Single(v);   // a single unknown booking is no contract
            // Monthly bookings give Turnus 12, the number of payments per year.
            Assert.Equal(12, s.Turnus);
            // The number is taken from the purpose text after "Vertragsnr.".
            Assert.Equal("4711-08", s.FoundedNumber);
            Assert.Equal("15.03.2024", s.Buchungsdatum);
            Assert.Equal("-85,00", s.Betrag);
            MyEnums.EnumItemType[] arten = (MyEnums.EnumItemType[])Enum.GetValues(typeof(MyEnums.EnumItemType));
            // Vertragsart is an index into Enum.GetValues order, not the enum value itself.
            Assert.Equal(MyEnums.EnumItemType.eSonstigerVersorgungsvertrag, arten[s.Vertragsart]);
        }

        // Recurring payments without a keyword still count, but carry "no type" (10000).
        [Fact]
        public void WiederkehrendOhneArt()
        {
            KategorienVvw kat = new KategorienVvw(new KeyValuePair<string, MyEnums.EnumItemType>[0], "", false);
            // Two bookings about a year apart give Turnus 1.
            var v = kat.TabelleBanco(kat.SchreibeUmsaetze(new List<BancoHandler.UmsatzObject>
            {
                Ums("20230110", "Fitness Club", "Beitrag", -120), Ums("20240112", "Fitness Club", "Beitrag", -120)
            }));
            Assert.Equal(KategorienVvw.KEINE_VERTRAGSART, Assert.Single(v).Vertragsart);
            Assert.Equal(1, v[0].Turnus);
            // Two dates nine days apart give 0, meaning no recognized interval.
            Assert.Equal(0, KategorienVvw.ErmittleTurnus(new List<DateTime> { new DateTime(2024, 1, 1), new DateTime(2024, 1, 10) }));
        }
    }
}
