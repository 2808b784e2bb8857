using Mibelix.Banco.Archiv;
using Xunit;

namespace Mibelix.Tests
{
    public class ArchivTests
    {
        // Cut-off: only bookings before the chosen day are archived; the day itself and undated rows stay.
        [Fact]
        public void StichtagSchneidetVorDemTag()
        {
            Assert.True(Archiv.IstVor("20231231", "20240101"));
            Assert.False(Archiv.IstVor("20240101", "20240101"));
            Assert.False(Archiv.IstVor("", "20240101"));
            Assert.True(Archiv.IstVor("20231231123000", "20240101"));
        }
    }
}
