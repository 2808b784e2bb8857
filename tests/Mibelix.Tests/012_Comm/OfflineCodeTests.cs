using System;
using System.Reflection;
using Mibelix.Banco.Comm;
using Xunit;

namespace Mibelix.Tests
{
    // 012 pageDaten.CheckOfflineCode ("offline.txt erstellen") is a WPF page; the code it checks is
    // handed to LicFile.OfflineCode, reached here on its own.
    public class OfflineCodeTests
    {
        [Fact]
        public void SelbstGebildeterOfflineCodeWirdAbgelehnt()
        {
            Type t = typeof(UserDaten).Assembly.GetType("Mibelix.Banco.Comm.LicFile");
            Func<string, string> sha1 = w => (string)t.GetMethod("GetHashSha1", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { w });
            // wie pageDaten.GetHashOffline aus Vorname, Nachname, E-Mail und der Prüfsumme von PC1
            string sys = sha1("PC1|max@example.org").Substring(0, 8);
            string hash = sha1("Max" + "10" + "Muster" + "35" + "max@example.org" + sys).Substring(0, 10).Replace('0', 'H').Replace('1', 'K');
            Assert.Equal("C22786F3BF", hash);

            MethodInfo offline = t.GetMethod("OfflineCode", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.False((bool)offline.Invoke(null, new object[] { "10-35-" + hash }));
        }
    }
}
