using System;
using System.Reflection;
using System.Runtime.Serialization;
using Mibelix.Banco.Comm;
using Mibelix.Banco.Procs;
using Xunit;

namespace Mibelix.Tests
{
    // 012 LicFile: its constructor and state check (PruefeZustand) name BralaLia, which Mono can't
    // load; RestTage, which counts the days left of every licence period, is reached on its own.
    public class LicFileTests
    {
        [Fact]
        public void RestTageZaehltAbLastDatum()
        {
            Type t = typeof(UserDaten).Assembly.GetType("Mibelix.Banco.Comm.LicFile");
            object lic = FormatterServices.GetUninitializedObject(t);
            UserDaten user = new UserDaten();
            t.GetField("User", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(lic, user);
            MethodInfo restTage = t.GetMethod("RestTage", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            string start = MibelixProcs.ConvDate2Hbci(DateTime.Today.AddDays(-10));

            Assert.Equal(20, restTage.Invoke(lic, new object[] { start, 30 }));
            // the program last ran 25 days from now: the clock was set back, the trial is over
            user.LastDatum = MibelixProcs.ConvDate2Hbci(DateTime.Today.AddDays(25));
            Assert.Equal(0, restTage.Invoke(lic, new object[] { start, 30 }));
            // a start after today counts as expired, even before LastDatum
            Assert.Equal(0, restTage.Invoke(lic, new object[] { MibelixProcs.ConvDate2Hbci(DateTime.Today.AddDays(5)), 30 }));
            user.LastDatum = MibelixProcs.ConvDate2Hbci(DateTime.Today.AddDays(-3));
            Assert.Equal(20, restTage.Invoke(lic, new object[] { start, 30 }));
        }
    }
}
