using Mibelix.Banco.Login;
using Xunit;

namespace Mibelix.Tests
{
    // Proxy-Passwort: frmproxy legt es mit clsSubCrypt.EncryptToHex in den Optionen ab, BralaLia liest es
    // mit DecryptFromHex für den Proxy zurück.
    public class ProxyPasswortTests
    {
        [Fact]
        public void ProxyPasswort_SpeichernUndZuruecklesen()
        {
            // Tabulator (unter dem Leerzeichen) und Buchstaben außerhalb des Schlüssels bleiben erhalten
            string pwd = "Proxy1\t";
            Assert.Equal(pwd, clsSubCrypt.DecryptFromHex(clsSubCrypt.EncryptToHex(pwd)));
        }
    }
}
