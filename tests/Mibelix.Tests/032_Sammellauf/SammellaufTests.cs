using System;
using System.Reflection;
using Mibelix.Banco.Sammellauf;
using Xunit;

namespace Mibelix.Tests
{
    public class SammellaufTests
    {
        // Due date of a monthly payment in the run month; past its last date it is no longer due.
        [Fact]
        public void NaechsterTerminImLaufmonat()
        {
            DateTime termin = new DateTime(2024, 5, 15);
            Assert.Equal(new DateTime(2024, 5, 3), Berechnung.GetNextTermin(termin, new DateTime(2024, 1, 3), new DateTime(2099, 1, 1), 1));
            Assert.Equal(new DateTime(2024, 7, 3), Berechnung.GetNextTermin(termin, new DateTime(2024, 1, 3), new DateTime(2099, 1, 1), 3));
            Assert.Equal(DateTime.MinValue, Berechnung.GetNextTermin(termin, new DateTime(2024, 1, 3), new DateTime(2024, 4, 30), 1));
            Assert.Equal(new DateTime(2024, 5, 6), Berechnung.GetNextTermin(termin, new DateTime(2024, 4, 22), new DateTime(2099, 1, 1), -2));
        }

        // Repeating a run: the last date from Erstmals on that is not after the run date.
        [Fact]
        public void LetzterTerminBeimWiederholen()
        {
            Assert.Equal(new DateTime(2024, 5, 10), Berechnung.GetLastTermin(new DateTime(2024, 5, 15), new DateTime(2024, 6, 10), new DateTime(2023, 11, 10), 1));
            Assert.Equal(new DateTime(2024, 5, 20), Berechnung.GetLastTermin(new DateTime(2024, 5, 15), new DateTime(2024, 5, 20), DateTime.MinValue, 1));
        }

        // After the batch is sent, MultiPayNachSend moves a weekly payment (Turnus -1, as the
        // payment form stores it) one week past the date the run paid it (Zuletzt).
        [Fact]
        public void NachDemSendenWoechentlicheZahlungEineWocheWeiter()
        {
            MethodInfo next = typeof(Berechnung).Assembly.GetType("Mibelix.Banco.Send.clsSammel").GetMethod("GetNextZahlungTermin", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.Equal(new DateTime(2024, 5, 13), next.Invoke(null, new object[] { new DateTime(2024, 4, 22), -1, new DateTime(2024, 5, 6) }));
        }
    }
}
