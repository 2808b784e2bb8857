using Mibelix.Banco.Hbci.Einr.de.syrinor.services;
using Xunit;

namespace Mibelix.Tests
{
    /// <summary>
    /// Bankinfo-Dienst (022): ist er nicht erreichbar, liefert die Abfrage null, damit die lokale Suche läuft.
    /// </summary>
    public class BankinfoServiceTests
    {
        [Fact]
        public void DienstNichtErreichbar_Null()
        {
            BancoBankinfoService bs = new BancoBankinfoService { Url = "http://localhost:1/", Timeout = 5000 };
            Assert.Null(bs.getBankinfo("key", Searchmode.eBlz, "100"));
        }
    }
}
